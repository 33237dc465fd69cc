/*
 * Serializable cached leaderboard profile: Facebook id, name defaulting to "Guest", picture id,
 * version.
 */
using UnityEngine;

[System.Serializable]
public class LeaderboardPlayerInfo
{
    public string facebookId;
    public string name = "Guest";
    public string picId;
    public int version = 1;
}
