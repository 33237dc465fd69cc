using System;

namespace Ads
{
    public class GamificationMeter
    {
        const string ADS_CONSUMED_KEY = "free_coins_gamification_ads_consumed";
        const string FINAL_REWARD_TOKENS = "Tokenchest";

        FlagInventory flagInventory;
        AdLogger adLogger;
        AdsCfg.FreeCoinsGamificationConfig config;

        public GamificationMeter(FlagInventory flagInventory, AdLogger adLogger)
        {
            this.flagInventory = flagInventory;
            this.adLogger = adLogger;
            this.config = TripeaksGlobals.Inst.adsCfg.freeCoinsGamificationConfig;
        }

        public bool IsEnabled()
        {
            return config.liveOpsSet && config.enabled && AdsAllowedWithinFlow() > 0;
        }

        public int AdsConsumed()
        {
            return flagInventory.GetInt(ADS_CONSUMED_KEY);
        }

        public int AdsAllowedWithinFlow()
        {
            return config.rewardAmounts.Length;
        }

        public int NumOfAdsRemaining()
        {
            return Math.Max(0, AdsAllowedWithinFlow() - AdsConsumed());
        }

        public bool IsInCoolDown()
        {
            return NumOfAdsRemaining() == 0;
        }

        public int NextRewardAmount()
        {
            if (AdsAllowedWithinFlow() == 0)
            {
                return 0;
            }
            return config.rewardAmounts[Math.Min(AdsConsumed(), AdsAllowedWithinFlow() - 1)];
        }

        public string FinalRewardType()
        {
            return config.finalRewardType;
        }

        public int FinalRewardMaxAmount()
        {
            return config.finalRewardMaxAmount;
        }

        public bool OnOrConsumedFinalAwardAndItsNotTokens()
        {
            return NumOfAdsRemaining() <= 1 && FinalRewardType() != FINAL_REWARD_TOKENS;
        }

        public bool OnOrConsumedFinalAwardAndItIsTokens()
        {
            return NumOfAdsRemaining() <= 1 && FinalRewardType() == FINAL_REWARD_TOKENS;
        }
    }
}
