using UnityEngine;

public class PoisTreasureRewardDB : ScriptableObject
{
    [System.Serializable]
    public class PoisTreasreRewardSequence
    {
        public string rewardId;
        public float chance;
        public PoisTreasureCard.PoisTreasureCardReward[] rewardSequence;
    }

    [System.Serializable]
    public class PoisTreasreCoinMultiplier
    {
        public int trackID;
        public int islandID;
        public float multiplier;
    }

    public PoisTreasreRewardSequence[] poisTreasureRewardSequences;
    public PoisTreasreCoinMultiplier[] poisTreasureCoinMultipliers;
}
