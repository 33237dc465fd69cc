/*
 * Decides whether the hold-card feature is on for a track and island. An active HOLD_CARD benefit
 * turns it on everywhere. Otherwise the global flag must be set, and the first matching per-island
 * entry supplies the answer.
 */
using System;
using UnityEngine;

public class HoldCardConfig : ScriptableObject
{
    [Serializable]
    public class HoldCardIslandConfig
    {
        public int trackId = 0;
        public bool enabled = false;
        public int islandId = 1;
    }

    public bool                 holdCardFeatureEnabled = false;
    public HoldCardIslandConfig[] holdCardIslandConfig = null;

    public static HoldCardConfig Inst
    {
        get
        {
            return TripeaksGlobals.Inst.holdCardConfig;
        }
    }

    public bool IsHoldCardEnabled(int trackId = 0, int islandId = 1)
    {
        BenefitEffect be = BenefitManager.Inst.CheckTotalBenefits(BenefitType.HOLD_CARD);
        if (be != null)
        {
            return true;
        }

        if (holdCardFeatureEnabled && holdCardIslandConfig != null)
        {
            for (int i = 0; i < holdCardIslandConfig.Length; i++)
            {
                HoldCardIslandConfig hcic = holdCardIslandConfig[i];
                // Null entries are skipped instead of ending the search.
                if (hcic == null) continue;

                if (hcic.islandId == islandId && hcic.trackId == trackId)
                {
                    // The first matching entry wins; if no entry matches, the result is false.
                    return hcic.enabled;
                }
            }
        }
        return false;
    }
}
