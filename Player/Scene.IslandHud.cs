// The island HUD's part of the first scene: inbox and daily bonus, gift boxes, free coins, treasure chest, rewarded ads, daily quests.
using UnityEngine;

public static partial class Program
{
    static void LoadIslandHud()
    {
    }
}
