/*
 * Defines one reward package. Each reward kind has an amount field and a percent field, and these
 * are gathered lazily into a dictionary of RewardInfo. That dictionary drives a weighted random
 * roll of reward type, limited to kinds whose unlock level has been reached. It also supplies
 * booster names, amounts and display strings for a chosen type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[Serializable]
public class GoalRewardData
{
    /// <summary>
    /// BOOSTER and CHEST get no dictionary entry, so the roll never yields them and the lookup
    /// methods throw KeyNotFoundException for them.
    /// </summary>
    public enum RewardType
    {
        // standard rewards
        COINS = 0,
        WILD,
        RSB,
        BOOSTER,
        FREEPLAY,
        CHEST,

        // boosters - ordered by booster type ordinal id
        DEFUSER,
        DEFROSTER,
        HOOK,
        MAGIC_EYE,
        MORE_TIME,
        SHOW_N_TELL,
        STREAK_DOUBLER,
        TRAP_TORCH,
        WAVE_BREAKER,

        // portraits
        PORTRAIT
    }

    // unlock levels
    public const int            RSB_UNLOCK_LEVEL = 11;
    public const int            DEFUSER_UNLOCK_LEVEL = 28;
    public const int            DEFROSTER_UNLOCK_LEVEL = 181;
    public const int            HOOK_UNLOCK_LEVEL = 19;
    public const int            TORCH_UNLOCK_LEVEL = 10;
    public const int            WAVE_BREAKER_UNLOCK_LEVEL = 91;

    // standard
    public string               id;
    public int                  coins;
    public int                  coinPercent;
    public int                  wilds;
    public int                  wildPercent;
    public int                  portrait;
    public int                  portraitPercent;
    public int                  rsb;
    public int                  rsbPercent;
    public int                  freePlays;
    public int                  freePlayPercent;

    // boosters
    public int                  defuser;
    public int                  defuserPercent;
    public int                  defroster;
    public int                  defrosterPercent;
    public int                  hook;
    public int                  hookPercent;
    public int                  magicEye;
    public int                  magicEyePercent;
    public int                  moreTime;
    public int                  moreTimePercent;
    public int                  showNTell;
    public int                  showNTellPercent;
    public int                  streakDoubler;
    public int                  streakDoublerPercent;
    public int                  trapTorch;
    public int                  trapTorchPercent;
    public int                  waveBreaker;
    public int                  waveBreakerPercent;

    /// <summary>
    /// Built on first access and never rebuilt, so later changes to the amount or percent fields
    /// are not seen.
    /// </summary>
    private Dictionary<RewardType, RewardInfo>  rewardDict;

    private Dictionary<RewardType, RewardInfo> RewardDict
    {
        get
        {
            if (null == this.rewardDict)
            {
                CreateRewardDict();
            }
            return this.rewardDict;
        }
    }

    private void CreateRewardDict()
    {
        this.rewardDict = new Dictionary<RewardType, RewardInfo>();

        // standard
        this.rewardDict[RewardType.COINS] = new RewardInfo(coins, coinPercent, "daily_quests_reward_coins", string.Empty, 1);
        this.rewardDict[RewardType.WILD] = new RewardInfo(wilds, wildPercent, "daily_quests_reward_wilds", string.Empty, 1);
        this.rewardDict[RewardType.RSB] = new RewardInfo(rsb, rsbPercent, "daily_quests_reward_rsb", string.Empty, RSB_UNLOCK_LEVEL);
        this.rewardDict[RewardType.FREEPLAY] = new RewardInfo(freePlays, freePlayPercent, "daily_quests_reward_freeplay", string.Empty, 1);

        // boosters
        this.rewardDict[RewardType.DEFUSER] = new RewardInfo(defuser, defuserPercent, "bomb_diffuser", "DynamiteDiffuser", DEFUSER_UNLOCK_LEVEL);
        this.rewardDict[RewardType.DEFROSTER] = new RewardInfo(defroster, defrosterPercent, "defroster", "ASongOfIceAndFire", DEFROSTER_UNLOCK_LEVEL);
        this.rewardDict[RewardType.HOOK] = new RewardInfo(hook, hookPercent, "shark_hook", "Hook", HOOK_UNLOCK_LEVEL);
        this.rewardDict[RewardType.MAGIC_EYE] = new RewardInfo(magicEye, magicEyePercent, "magic_eye", "MagicEye", 1);
        this.rewardDict[RewardType.MORE_TIME] = new RewardInfo(moreTime, moreTimePercent, "more_time", "MoreTime", 1);
        this.rewardDict[RewardType.SHOW_N_TELL] = new RewardInfo(showNTell, showNTellPercent, "show_tell_booster", "ShowNTell", 1);
        this.rewardDict[RewardType.STREAK_DOUBLER] = new RewardInfo(streakDoubler, streakDoublerPercent, "steak_doubler", "SunShine", 1);
        this.rewardDict[RewardType.TRAP_TORCH] = new RewardInfo(trapTorch, trapTorchPercent, "trap_torch", "TouristMap", TORCH_UNLOCK_LEVEL);
        this.rewardDict[RewardType.WAVE_BREAKER] = new RewardInfo(waveBreaker, waveBreakerPercent, "wave_breaker", "WaveBreaker", WAVE_BREAKER_UNLOCK_LEVEL);

        // portraits
        this.rewardDict[RewardType.PORTRAIT] = new RewardInfo(portrait, portraitPercent, "Portrait Unlock!", string.Empty, 1);
   }

    /// <summary>
    /// Each unlocked kind claims a band of size percent in dictionary enumeration order. For
    /// example, with coins 50 and wilds 30 and all else 0, the roll covers 0 to 79: below 50 gives
    /// COINS and 50 to 79 gives WILD. If nothing is claimed, such as when the total is 0, the
    /// fallback by amount is used.
    /// </summary>
    public int GetRewardType()
    {
        RewardType  rl = (RewardType)(-1);
        int         randVal;
        int         totalVal;

        // adding them all to calculate chance
        randVal = UnityEngine.Random.Range(0, GetMaxRange());
        totalVal = 0;

        // Set to desired reward by percent
        foreach (RewardType r in this.RewardDict.Keys)
        {
            RewardInfo  rInfo = this.RewardDict[r];

            if (rInfo.IsReqLevelUnlocked())
            {
                totalVal += rInfo.percent;
                if (randVal < totalVal)
                {
                    return (int)r;
                }
            }
        }

        // if we got an invalid reward, try valid value
        if (rl == (RewardType)(-1))
        {
           // rl is still -1 whenever the loop finishes without returning, so this branch always
           // runs in that case.
           rl = GetRewardTypeByValue();
        }

        return (int)rl;
    }

    public string GetBoosterType(RewardType rType)
    {
        RewardInfo  rInfo = this.RewardDict[rType];
        return rInfo.boosterType;
    }

    public int GetBoosterAmount(RewardType rType)
    {
        RewardInfo  rInfo = this.RewardDict[rType];
        return rInfo.amount;
    }

    /// <summary>
    /// Sums the percents of unlocked kinds only, giving the exclusive upper bound of the roll.
    /// </summary>
    private int GetMaxRange()
    {
        int         result = 0;

        foreach (RewardType r in this.RewardDict.Keys)
        {
            RewardInfo  rInfo = this.RewardDict[r];
            if(rInfo.IsReqLevelUnlocked())
            {
               result += rInfo.percent;
            }
        }

        return result;
    }

    /// <summary>
    /// Priority is coins, then wilds, then rsb, then free plays. If none has an amount it warns and
    /// falls back to COINS.
    /// </summary>
    RewardType GetRewardTypeByValue()
    {
        if (this.coins != 0)
        {
            return RewardType.COINS;
        }
        if (this.wilds != 0)
        {
            return RewardType.WILD;
        }
        if (this.rsb != 0)
        {
            return RewardType.RSB;
        }
        if (this.freePlays != 0)
        {
            return RewardType.FREEPLAY;
        }

        TPL.Warn("Unknown reward type encountered.", TPL.Topic.NONE);
        return RewardType.COINS;
    }

    public string GetDisplayText(RewardType rType)
    {
        // The translated text is used as a format string, with the amount substituted for {0}.
        string      text = string.Format(Text.Inst.TranslateIfContains(this.RewardDict[rType].localizationKey), this.RewardDict[rType].amount);
        return text;
    }

    public string GetRisingText(RewardType rType)
    {
        // For example, an amount of 5 gives "+5 " followed by the translated label.
        string      text = "+" + this.RewardDict[rType].amount.ToString() + " " + 
                           Text.Inst.TranslateIfContains(this.RewardDict[rType].localizationKey);
        return text;
    }

    public string GetMultiplierText(RewardType rType)
    {
        string      s = "x";
        // Coins and portraits show no multiplier; any other type gives "x" and the amount, for
        // example "x3".
        if (rType == RewardType.COINS || rType == RewardType.PORTRAIT)
        {
            return string.Empty;
        }
        return s + this.RewardDict[rType].amount.ToString();
    }

    private class RewardInfo
    {
        public int amount;
        public int percent;
        public int reqLevel;
        public string localizationKey;
        public string boosterType;

        public RewardInfo(int amt, int pct, string locKey, string bType, int reqLvl = 1)
        {
            this.amount = amt;
            this.percent = pct;
            this.reqLevel = reqLvl;
            this.localizationKey = locKey;
            this.boosterType = bType;
        }

        public bool IsReqLevelUnlocked()
        {
            // Level 1 returns at once without asking IslandManager.
            if (this.reqLevel == 1)
            {
                return true;
            }
            else
            {
                // Always looks the level up on track 0.
                IslandManager.IslandInfo    reqIslandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(
                    0, this.reqLevel, true);
                if (reqIslandInfo != null && reqIslandInfo.IsLevelUnlocked(this.reqLevel))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
