/*
 * Holds designer-set reward data as a Unity asset: reward sequences with an id and a chance, and
 * coin multipliers per track and island pair.
 */
using UnityEngine;

public class PoisTreasureRewardDB : ScriptableObject
{
    [System.Serializable]
    public class PoisTreasureRewardSequence
    {
        public string rewardId;
        public float chance;
        public PoisTreasureCard.PoisTreasureCardReward[] rewardSequence;
    }

    [System.Serializable]
    public class PoisTreasureCoinMultiplier
    {
        public int trackID;
        public int islandID;
        public float multiplier;
    }

    public PoisTreasureRewardSequence[] poisTreasureRewardSequences;
    public PoisTreasureCoinMultiplier[] poisTreasureCoinMultipliers;
}
