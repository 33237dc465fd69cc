/*
 * Configuration asset for the starter pack offer, reached through TripeaksGlobals. It derives the
 * offer's current period from the flags and time strings persisted in StarterPackInventory, and
 * exposes gating properties that combine that period with payer status, active campaigns and HUD
 * state.
 */
using System;
using UnityEngine;
using Ixviro.V1_1;

[Serializable]
public class StarterPackCfg : ScriptableObject
{
    public bool _HACK_FOR_APPLE_REVIEW_ = false;

    /// <summary>
    /// Null whenever TripeaksGlobals.Inst is not available.
    /// </summary>
    public static StarterPackCfg Inst
    {
        get
        {
            if (TripeaksGlobals.Inst != null)
            {
                return TripeaksGlobals.Inst.starterPackCfg;
            }

            return null;
        }
    }

    /// <summary>
    /// True in either retrigger period. Otherwise it compares the main track's current level with
    /// titleChangingLevel; with the default of 30, level 31 gives true and level 30 gives false.
    /// </summary>
    public bool NeedChangeTitle
    {
        get
        {
            if (CurrentPeriod == Period.BeforeReTrigger || CurrentPeriod == Period.ReTriggering)
            {
                return true;
            }
            IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
            return islandInfo.CurrentLevelNum > titleChangingLevel;
        }
    }

    public bool useTriggeringCoinBalance = false;
    public bool enabled = true;
    public int triggeringLevel = 2;
    public int triggeringCoinBalance = 1000;
    public float triggeringDay = 7.0f;
    /// <summary>
    /// Measured in days: 0.05 days is 72 minutes after the first countdown ends.
    /// </summary>
    public float reTriggeringDeltaDay = 0.05f;
    public int packageCoinBalance = 50000;
    public int packageCoinReTriggeringBalance = 10000;
    public int packageWildCount = 2;
    public int packageWildReTriggeringCount = 1;
    public string packageBannerString = "starter_banner";
    public string packageBannerRetriggerString = "starter_banner_expired";
    /// <summary>
    /// Length of the first countdown: 48 × 60 × 60 = 172800 seconds, which is 48 hours.
    /// </summary>
    public int durationInSeconds = 48 * 60 * 60;
    public int titleChangingLevel = 30;

    public string productID = "starterpack";
    public int starterPackCents = 99;
    public int alohaPoints = 90;

    /// <summary>
    /// Checks are evaluated in order, and the first field's flag returns true before any of the
    /// others. Otherwise the button is allowed only when the offer is enabled, no campaign is
    /// active, the HUD is not in the "showingInGame" state, the pre-game dialog is not showing,
    /// nothing was purchased, and the period is Triggering or ReTriggering.
    /// </summary>
    public bool ShouldShowStarterButton
    {
        get
        {
            if (_HACK_FOR_APPLE_REVIEW_)
            {
                return true;
            }

            if (!this.enabled)
            {
                return false;
            }

            if (DIPSCampaignPlayerData.Inst.GetActiveCampaign() != null)
            {
                return false;
            }

            if (TriPeaks.Inst.hudEventStates.currentState == "showingInGame")
            {
                return false;
            }

            if (TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing())
            {
                return false;
            }

            if (StarterPackInventory.Inst.purchased.Enabled)
            {
                return false;
            }

            Period period = CurrentPeriod;
            return period == Period.Triggering || period == Period.ReTriggering;
        }
    }

    /// <summary>
    /// True when either stored time is missing, or when the purchase time is strictly earlier than
    /// the countdown end. For example, a purchase one hour before the end gives true, and a
    /// purchase at or after the end gives false. A purchase string that cannot be parsed becomes
    /// DateTime.MinValue, so the result is true.
    /// </summary>
    public bool IsPurchaseBeforeRetriggering
    {
        get
        {
            var beginTimeString = StarterPackInventory.Inst.purchaseTimeString.Data;
            if (beginTimeString == null)
            {
                return true;
            }
            DateTime beginTime = TimeUtils.GetDateTimeFromString(beginTimeString, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
            
            var endTimeString = StarterPackInventory.Inst.endTimeString.Data;
            if (endTimeString == null)
            {
                return true;
            }
            DateTime endTime = TimeUtils.GetDateTimeFromString(endTimeString, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
            
            if ((endTime - beginTime).Ticks > 0)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Lifecycle stages of the offer in the order it passes through them.
    /// </summary>
    public enum Period
    {
        BeforeTrigger,
        Triggering,
        BeforeReTrigger,
        ReTriggering
    }

    /// <summary>
    /// Not yet displayed, or no stored end time, gives BeforeTrigger. An end time still in the
    /// future gives Triggering. Once it has passed, the result is BeforeReTrigger until the
    /// retrigger flag is set, and ReTriggering after that. An end string that cannot be parsed
    /// becomes DateTime.MinValue, which counts as already passed.
    /// </summary>
    public Period CurrentPeriod
    {
        get
        {
            StarterPackInventory inventory = StarterPackInventory.Inst;
            if (!inventory.displayed.Enabled)
            {
                return Period.BeforeTrigger;
            }
            
            DateTime now = CurrentTime.Now();
            
            var endTimeString = inventory.endTimeString.Data;
            if (endTimeString == null)
            {
                return Period.BeforeTrigger;
            }
            DateTime endTime = TimeUtils.GetDateTimeFromString(endTimeString, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
            
            if ((endTime - now).Ticks > 0)
                return Period.Triggering;

            if (!inventory.retriggerd.Enabled)
            {
                return Period.BeforeReTrigger;
            }

            return Period.ReTriggering;
        }
    }

    /// <summary>
    /// Payers, a disabled offer, an active campaign or a completed purchase all give false. In
    /// BeforeReTrigger the offer waits reTriggeringDeltaDay after the end time. With an end at time
    /// T and the default of 0.05, it returns true only after T plus 72 minutes, or immediately if
    /// EndTime is DateTime.MinValue. Every other period gives true.
    /// </summary>
    public bool ShouldShowWhenUserCantWager
    {
        get
        {
            if (RalteroUserInfo.IsPayer())
            {
                return false;
            }

            if (!this.enabled)
            {
                return false;
            }

            StarterPackInventory inventory = StarterPackInventory.Inst;
            if (DIPSCampaignPlayerData.Inst.GetActiveCampaign() != null)
            {
                return false;
            }

            if (inventory.purchased.Enabled)
            {
                return false;
            }
            
            Period period = CurrentPeriod;
            if (period == Period.BeforeReTrigger)
            {
                DateTime endTime = inventory.EndTime;
                if (endTime == DateTime.MinValue)
                {
                    return true;
                }

                DateTime retriggeringTime = endTime.AddDays(reTriggeringDeltaDay);
                return (retriggeringTime - CurrentTime.Now()).Ticks < 0;
            }

            return true;
        }
    }

    /// <summary>
    /// Reads the enabled flag through TripeaksGlobals.Inst.starterPackCfg rather than this
    /// instance, and ignores the current period.
    /// </summary>
    public bool IsEligibleForStarterPack
    {
        get
        {
            return TripeaksGlobals.Inst.starterPackCfg.enabled &&
                   !RalteroUserInfo.IsPayer() && 
                   !StarterPackInventory.Inst.purchased.Enabled &&
                   DIPSCampaignPlayerData.Inst.GetActiveCampaign() == null;
        }
    }
}
