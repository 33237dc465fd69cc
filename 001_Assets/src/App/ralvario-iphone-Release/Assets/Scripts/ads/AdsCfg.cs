using System;
using UnityEngine;

[Serializable]
public class AdsCfg : ScriptableObject
{
    [Serializable]
    public class FreeCoinsGamificationConfig
    {
        // set once the live-ops values have arrived
        public bool liveOpsSet = false;
        public bool enabled = false;
        // coins for each ad of the flow; the last ad gives the final reward
        public int[] rewardAmounts = new int[0];
        // Tokenchest, FreePlay, Wild, Woodchest or Spark
        public string finalRewardType = "Tokenchest";
        public int finalRewardMaxAmount = 0;
    }

    public FreeCoinsGamificationConfig freeCoinsGamificationConfig = new FreeCoinsGamificationConfig();
}
