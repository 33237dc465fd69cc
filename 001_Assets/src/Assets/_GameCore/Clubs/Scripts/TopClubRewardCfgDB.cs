/*
 * Asset listing top-club reward entries looked up by id. TopClubRewardTier maps a rank range to a
 * reward id.
 */
using UnityEngine;

public class TopClubRewardCfgDB : ScriptableObject
{
    public TopClubRewardCfg[] topClubRewardCfgs;

    public int specialFrameForTopClubs = 3;
    public int topMemberInClub = 10;

    public static TopClubRewardCfgDB Inst
    {
        get
        {
            return TripeaksGlobals.Inst == null ? null : TripeaksGlobals.Inst.topClubRewardCfgDB;
        }
    }

    /// <summary>
    /// Linear search by exact id. The first match wins, and the result is null when none matches.
    /// </summary>
    public TopClubRewardCfg GetTopClubRewardCfgById(string id)
    {
        for (int i = 0; i < topClubRewardCfgs.Length; ++i)
        {
            if (topClubRewardCfgs[i].id == id)
            {
                return topClubRewardCfgs[i];
            }
        }

        return null;
    }
}

[System.Serializable]
public class TopClubRewardCfg
{
	public string id;
    public string title;

    public string rewardId;
}


[System.Serializable]
public class TopClubRewardTier
{
    public int minRank;
    public int maxRank;
    public string rewardId;


    public TopClubRewardTier()
    {

    }
    public TopClubRewardTier(int minRank_, int maxRank_, string rewardId_)
    {
        minRank = minRank_;
        maxRank = maxRank_;
        rewardId = rewardId_;
    }
    /// <summary>
    /// Both bounds are inclusive: a tier of 1..3 holds ranks 1, 2 and 3. A tier with minRank above
    /// maxRank holds no rank.
    /// </summary>
    public bool IsInTier(int rank)
    {
        if (rank >= minRank && rank <= maxRank) return true;
        return false;
    }
}
