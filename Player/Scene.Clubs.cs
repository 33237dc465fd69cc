// The clubs' part of the first scene: club screens, the club gift shop and the leaderboard event.
using UnityEngine;

public static partial class Program
{
    static void LoadClubs()
    {
    }
}
