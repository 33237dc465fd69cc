/*
 * Describes one leaderboard reward tier: a rank range, a reward type and an amount. ApplyReward
 * adds a coin reward to the saved pending token reward, and DeepCopy returns a field-by-field
 * copy.
 */
using Facebook.Unity;
using Ixviro.V1_0;
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LeaderboardRewardData
{
    public enum RewardType
    {
        COINS = 0,
        POWERUPS = 1,
    }

    public int minRank;
    public int maxRank;
    public RewardType rewardType;
    public int rewardAmount;

    public LeaderboardRewardData() { }

    /// <summary>
    /// rewardType keeps its default value, COINS.
    /// </summary>
    public LeaderboardRewardData(int minRank, int maxRank, int rewardAmount)
    {
        this.minRank = minRank;
        this.maxRank = maxRank;
        this.rewardAmount = rewardAmount;
    }

    public void ApplyReward()
    {
        if(rewardType == RewardType.COINS)
        {
            // Rewards accumulate: applying two 100-coin tiers adds 200.
            LeaderboardEventPlayerDB.Inst.savedData.pendingTokenReward += rewardAmount;
        }
        else if(rewardType == RewardType.POWERUPS)
        {
        }
    }

    public LeaderboardRewardData DeepCopy()
    {
        LeaderboardRewardData newData = new LeaderboardRewardData();
        newData.minRank = minRank;
        newData.maxRank = maxRank;
        newData.rewardType = rewardType;
        newData.rewardAmount = rewardAmount;
        return newData;
    }
}
