// The world's part of the first scene: the world map, Treasure Shrine, Poi's Treasure, popups, notifications, cross-promo, rate app.
using UnityEngine;

public static partial class Program
{
    static void LoadWorld()
    {
    }
}
