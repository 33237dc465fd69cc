// The Raltero menu's and the store's part of the first scene: profile, portraits, settings, Facebook, VIP, coin store, starter pack, offers.
using UnityEngine;

public static partial class Program
{
    static void LoadMenu()
    {
    }
}
