/*
 * Holds one reward table, named by rewardId, of rewards for rank ranges, and makes deep copies of
 * it.
 */
using System;

[System.Serializable]
public class LeaderboardEventRewardData
{
    public string rewardId;
    public LeaderboardRewardData[] rewards;

    /// <summary>
    /// Entries are checked in array order, so with overlapping ranges the earlier one wins; maxRank
    /// -1 means no upper bound. With no match the last entry is returned.
    /// </summary>
    public LeaderboardRewardData GetReward(int rank)
    {
        foreach(LeaderboardRewardData reward in rewards)
        {
            if(rank >= reward.minRank && (rank <= reward.maxRank || reward.maxRank == -1))
            {
                return reward;
            }
        }

        //return backup for last on list. Data validation should prevent this.
        return rewards[rewards.Length - 1];
    }

    public LeaderboardEventRewardData DeepCopy()
    {
        LeaderboardEventRewardData data = new LeaderboardEventRewardData();

        data.rewardId = rewardId;
        
        data.rewards = new LeaderboardRewardData[rewards.Length];
        for(int i = 0; i < rewards.Length; ++i)
        {
            data.rewards[i] = rewards[i].DeepCopy();
        }

        return data;
    }

}
