/*
 * Holds one configured campaign and decides, when something triggers it, whether it may fire and
 * which popup to open. DIPSCfg.Trigger walks the campaigns in priority order and calls Trigger.
 * Trigger first matches the trigger type and value, then runs CheckEligible's chain of checks:
 * config, schedule, player, segment and per-player history kept in DIPSCampaignPlayerData. If the
 * campaign passes, TriggerPopup records the activation, persists it and opens one of several popup
 * kinds. The returned DipsHandle lets the caller wait until that popup has finished loading and
 * showing, and learn whether it was cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixviro.V1_1;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Serializable so the campaigns array on the DIPSCfg asset can hold these as serialized data.
/// CompareTo orders by ascending priority, so a lower number is tried first.
/// </summary>
[Serializable]
public class DIPSCampaign : IComparable<DIPSCampaign>
{
	public string campaignId;
	
	/// <summary>
	/// A free form string indicating the campaign group.
	/// </summary>
	public string campaignGroup;
	
	/// <summary>
	/// A free form string indicating the campaigns goal.
	/// </summary>
	public string goal;
	
	public DIPSTriggerType[] triggers;
	public string triggerValue;
	/// <summary>
	/// Seconds that must pass after the offer end time (activation time plus duration) before the
	/// campaign can fire again; see GetCampaignCooldown.
	/// </summary>
	public int cooldown;
	public int priority;
	/// <summary>
	/// Zero or less means no lifetime cap on activations.
	/// </summary>
	public int maxNumActivations;
	/// <summary>
	/// Zero or less means no per-day cap.
	/// </summary>
	public int dailyActivationCap;
	/// <summary>
	/// Zero or less turns off the every-Nth-level check in IsValidLevelInSession.
	/// </summary>
	public int sessionLevelCounter;
	/// <summary>
	/// Schedule bounds parsed with the Pacific time zone; an empty string leaves that side of the
	/// window open.
	/// </summary>
	public string validFrom;
	public string validTo;
	/// <summary>
	/// Seconds the offer stays active after activation. A nonzero value blocks eligibility while
	/// any other timed campaign is still active.
	/// </summary>
	public int duration;
	public DIPSLevelTriggerCondition[] levelTriggerConditions;
	public long minCoins;
	/// <summary>
	/// Zero means no upper coin bound.
	/// </summary>
	public long maxCoins;
	public bool excludeGuest;
	public bool excludeFb;
	/// <summary>
	/// Expression evaluated through ReflectionUtil.Eval; the campaign is ineligible unless it
	/// yields true.
	/// </summary>
	public string customEligibilityCodeCheck;
	public DIPSPopupType popupType;
	public string popupId;
	/// <summary>
	/// Alternative popup used once maxNumActivations is reached. Leaving activationMaxedPopupId
	/// empty makes a maxed campaign plainly ineligible.
	/// </summary>
	public DIPSPopupType activationMaxedPopupType;
	public string activationMaxedPopupId;
	public bool showInInbox;
	public string inboxTitle;
	public string inboxMsg;
	public string iconId;
	public string iconUrl;
	/// <summary>
	/// These three hide flags matter only for inbox checks. For triggered popups, the cooldown,
	/// lifetime cap and daily cap checks all run.
	/// </summary>
	public bool hideOnCooldown;
	public bool hideOnMaxImpressions;
	public bool hideOnDailyCap;
	public bool showViewBtn;
	public string viewBtnText;
	/// <summary>
	/// segmentValue is a comma-separated list matched case-insensitively against the player's value
	/// for segmentType; an empty segmentValue skips the check.
	/// </summary>
	public string segmentType;
	public string segmentValue;

	public enum Eligibility
	{
		Eligible,
		EligibleForActivationMaxed,
		NotEligible
	}
	
	/// <summary>
	/// Returns at the first failing check, so config checks run before lookups of player state.
	/// History checks run only once the player has an instance record for this campaign, so a
	/// never-activated campaign skips cooldown and caps. With forInbox, each history check is
	/// skipped unless its hide flag is set.
	/// </summary>
	public Eligibility CheckEligible(string triggeredValue, string customCampaignId, bool forInbox)
	{
		if (!DIPSCfg.Inst.IsActiveCampaign(campaignId))
		{
			return Eligibility.NotEligible;
		}

		// A nonempty customCampaignId restricts the call to that one campaign, as the deep link
		// path does.
		if (!string.IsNullOrEmpty(customCampaignId) && campaignId != customCampaignId)
		{
			return Eligibility.NotEligible;
		}

		if (!IsValidSchedule())
		{
			return Eligibility.NotEligible;
		}
		
		if (!string.IsNullOrEmpty(customEligibilityCodeCheck))
		{
			var eligible = ReflectionUtil.Eval<bool>(customEligibilityCodeCheck);
			if (!eligible)
			{
				return Eligibility.NotEligible;
			}
		}

		// Guest means no Facebook id. excludeFb rejects linked players, excludeGuest rejects
		// guests, and with both set every player is rejected. Missing player data rejects either
		// way.
		if (excludeFb || excludeGuest)
		{
			var playerData = PlayerData.GetPlayerData();
			if (playerData == null)
			{
				return Eligibility.NotEligible;
			}

			var isGuest = string.IsNullOrEmpty(playerData.facebookId);
			if (excludeFb && !isGuest)
			{
				return Eligibility.NotEligible;
			}
			
			if (excludeGuest)
			{
				if (isGuest)
				{
					return Eligibility.NotEligible;
				}
			}
		}
		
		// Only one timed offer can run at a time: a campaign with a duration waits while any
		// stored instance reports IsActive. GetActiveCampaign returns null before the network
		// sync, so this check passes then.
		if (duration != 0)
		{
			var activeCampaign = DIPSCampaignPlayerData.Inst.GetActiveCampaign();
			if (activeCampaign != null)
			{
				return Eligibility.NotEligible;
			}
		}
		
		if (!IsValidCoinAmount())
		{
			return Eligibility.NotEligible;
		}
		
		if (!IsValidLevelCondition())
		{
			return Eligibility.NotEligible;
		}
		
		if (!IsValidLevelInSession())
		{
			return Eligibility.NotEligible;
		}

		if (!IsValidSegment())
		{
			return Eligibility.NotEligible;
		}

		var campaignInstance = DIPSCampaignPlayerData.Inst.GetByCampaignId(campaignId);
		
		if (campaignInstance != null)
		{
			// Positive while cooling down. Example: activated at second 1000 with duration 3600
			// gives an end of 4600. With cooldown 86400, at second 5000 this is 86400 - 400 =
			// 86000, so the campaign is blocked.
			long secondsSinceLastTimeCampaignStartedShowing = campaignInstance.GetCampaignCooldown();
			if ((forInbox && hideOnCooldown) || !forInbox)
			{
				if (secondsSinceLastTimeCampaignStartedShowing > 0)
				{
					return Eligibility.NotEligible;
				}
			}
	
			if ((forInbox && hideOnMaxImpressions) || !forInbox)
			{
				// Example: maxNumActivations 3 with three recorded activations is maxed. The
				// campaign can then still fire with the maxed popup if one is set, and that return
				// skips the daily cap check below.
				var isMaxed = maxNumActivations > 0 && campaignInstance.numActivations.Data >= maxNumActivations;
				if (isMaxed)
				{
					// Return alternative eligibility status if there's activation maxed popup to render
					if (!string.IsNullOrEmpty(activationMaxedPopupId))
					{
						return Eligibility.EligibleForActivationMaxed;
					}
					
					return Eligibility.NotEligible;
				}
			}
			
			if ((forInbox && hideOnDailyCap) || !forInbox)
			{
				var hasReachedDailyCap = dailyActivationCap > 0 && campaignInstance.HasReachedDailyCap(dailyActivationCap);
				if (hasReachedDailyCap)
				{
					return Eligibility.NotEligible;
				}
			}
		}
		
		return Eligibility.Eligible;
	}
	

	/// <summary>
	/// Returns null when the trigger does not match, the campaign is ineligible, or the popup could
	/// not be opened. The maxed status routes to the alternative popup.
	/// </summary>
	public DipsHandle Trigger(DIPSTriggerType triggerType, string triggeredValue, string customCampaignId)
	{
		if (!IsValidTriggerType(triggerType, triggeredValue))
		{
			return null;
		}
		
		var eligibility = CheckEligible(triggeredValue, customCampaignId, false);
		if (eligibility == Eligibility.Eligible)
		{
			return TriggerPopup(triggerType);
		}
		else if (eligibility == Eligibility.EligibleForActivationMaxed)
		{
			return TriggerPopup(triggerType, true);
		}

		return null;
	}

	/// <summary>
	/// A null triggers array accepts every trigger type and also skips the value match. The value
	/// must match only when both the configured and the incoming value are nonempty, and it is
	/// tested before the type list.
	/// </summary>
	private bool IsValidTriggerType(DIPSTriggerType triggerType, string triggeredValue)
	{
		if (triggers == null)
		{
			return true;
		}

		if (!string.IsNullOrEmpty(triggerValue) && !string.IsNullOrEmpty(triggeredValue) && triggeredValue != triggerValue)
		{
			return false;
		}
			
		foreach (var trigger in triggers)
		{
			if (trigger == triggerType)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Both bounds are inclusive. Each is parsed with the Pacific time zone and DefaultTime.Min,
	/// and a missing bound becomes DateTime.MinValue or MaxValue so that side stays open.
	/// </summary>
	private bool IsValidSchedule()
	{
		var dtValidFrom = !string.IsNullOrEmpty(validFrom)
			? TimeUtils.GetDateTimeFromString(validFrom, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min)
			: DateTime.MinValue;
            
		var dtValidTo = !string.IsNullOrEmpty(validTo)
			? TimeUtils.GetDateTimeFromString(validTo, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min)
			: DateTime.MaxValue;
			
		var dtNow = CurrentTime.Now();

		if (dtNow < dtValidFrom || dtNow > dtValidTo)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Fails without player data even when no conditions exist. Every condition must hold, and
	/// maxLevel 0 means no upper bound. Example: min 10, max 20 rejects unlocked level 25, while
	/// min 10, max 0 accepts level 50.
	/// </summary>
	private bool IsValidLevelCondition()
	{
		var playerData = PlayerData.GetPlayerData();
		if (playerData == null)
		{
			return false;
		}

		if (levelTriggerConditions == null)
		{
			return true;
		}
		
		foreach (var condition in levelTriggerConditions)
		{
			var unlockedLevel = TriPeaks.Inst.GetUnlockedLevel(condition.trackId);
			if (condition.minLevel > unlockedLevel || (unlockedLevel > condition.maxLevel && condition.maxLevel != 0))
			{
				return false;
			}
		}

		return true;	
	}
	
	/// <summary>
	/// Entries are split on commas without trimming, so a space after a comma becomes part of the
	/// entry. Example: "VIP,whale" matches a player segment of "vip". A player with no value for
	/// the type fails.
	/// </summary>
	private bool IsValidSegment()
	{
		if (string.IsNullOrEmpty(segmentValue))
		{
			return true;
		}

		var segmentValueText = SegmentDB.Inst.GetSegmentValueByType(segmentType);
		if (string.IsNullOrEmpty(segmentValueText))
		{
			return false;
		}

		var segmentValues = segmentValue.Split(',');
		foreach (var sVal in segmentValues)
		{
			if (segmentValueText.ToLower() == sVal.ToLower())
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Passes on every Nth level of the session. Example: sessionLevelCounter 3 passes when the
	/// counter is 0, 3 or 6, and fails at 1, 2 or 4.
	/// </summary>
	private bool IsValidLevelInSession()
	{
		if (sessionLevelCounter <= 0)
		{
			return true;
		}

		return (TriPeaksAnalyticsHelper.levelInSessionCounter % sessionLevelCounter == 0);
	}		
	
	/// <summary>
	/// Example: minCoins 1000 with maxCoins 0 accepts any balance of 1000 or more.
	/// </summary>
	private bool IsValidCoinAmount()
	{
		var playerCoins = PlayerData.GetCoins();
		return playerCoins >= minCoins && (playerCoins <= maxCoins || maxCoins == 0);
	}
	
	private static bool shouldWaitForCustomCode;

    /// <summary>
    /// The activation is recorded and flushed before the popup kind is resolved. So a null return
    /// further down still counts toward the caps and updates the global cooldown timestamp.
    /// </summary>
    public DipsHandle TriggerPopup(DIPSTriggerType triggerType, bool useActivationCap = false)
	{
		var campaignInstance = DIPSCampaignPlayerData.Inst.GetByCampaignId(campaignId);
		if (campaignInstance == null)
		{
			campaignInstance = DIPSCampaignPlayerData.Inst.CreateCampaign(campaignId);
		}
		
		// Read by DIPSCfg.GetSecondsSinceLastActivation for the global cooldown.
		DIPSCampaignPlayerData.Inst.lastCampaignActivationTime.Data = CurrentTime.CurrentSecond;
		campaignInstance.Activate(duration, useActivationCap);
		DIPSCampaignPlayerData.Inst.Flush();

		TripeaksAnalyticsV2.SendDIPSEvent("Trigger", campaignId, campaignGroup, goal, campaignInstance.campaignInstanceId.Data, "activate", triggerType.ToString());
		
		var dipsHandle = new DipsHandle();
		// useActivationCap switches both the popup type and the id to the maxed alternatives.
		var finalPopupType = !useActivationCap ? popupType : activationMaxedPopupType;
		var finalPopupId = !useActivationCap ? popupId : activationMaxedPopupId;
		
		if (finalPopupType == DIPSPopupType.THREE_OFFERS)
		{
			// The prefab may need loading, so isLoading holds the handle's wait until the callback
			// runs. The showing check is attached only once the controller exists.
			dipsHandle.isLoading = true;
			PrefabInstance.UseType<ThreeOffersPopupUIController>(()=>ThreeOffersPopupUIController.Inst, () =>
			{
				if (ThreeOffersPopupUIController.Inst)
				{
					ThreeOffersPopupUIController.Inst.threeOffersPopupPanel.ConfigurePopupPanel(campaignInstance);
					ThreeOffersPopupUIController.Inst.Show();
					dipsHandle.isLoadingOrShowingFunc = ThreeOffersPopupUIController.Inst.IsShowing;
				}

				dipsHandle.isLoading = false;
			});
			// Read only after the wait in DoWaitForDips ends, which is after the load callback has
			// run.
			dipsHandle.isCancelClickedFunc = () => ThreeOffersPopupUIController.Inst.exitClicked;
		}
		else if (finalPopupType == DIPSPopupType.SOCIAL_INVITE)
		{
			dipsHandle.isLoading = true;
			PrefabInstance.UseType<ClubInviteUIController>(()=>ClubInviteUIController.Inst, () =>
			{
				if (ClubInviteUIController.Inst)
				{
					ClubInviteUIController.Inst.Show();
					dipsHandle.isLoadingOrShowingFunc = ClubInviteUIController.Inst.IsShowing;
				}
				dipsHandle.isLoading = false;
			});
		}
		else if (finalPopupType == DIPSPopupType.ANNOUNCEMENT)
		{
			// Returns null when no announcement matches the id, which lets DIPSCfg.Trigger move on
			// to the next campaign.
			bool announcementFound = AnnouncementController.Inst.ShowAnnouncementById(finalPopupId, campaignInstance);
			if (!announcementFound)
			{
				return null;
			}			
			
			dipsHandle.isLoadingOrShowingFunc = AnnouncementController.Inst.IsShowing;
			dipsHandle.isCancelClickedFunc = () => AnnouncementController.Inst.IsExitClicked;
		}
		else if (finalPopupType == DIPSPopupType.GENERIC_DIALOG)
		{
			//send impression event
			TripeaksAnalyticsV2.SendDIPSEvent("Impression", campaignId, campaignGroup, goal,
				campaignInstance.campaignInstanceId.Data, finalPopupId, useActivationCap.ToString());
			
			var co = GenericDialogCfgDb.Inst.Trigger(finalPopupId, triggerType);
			if (co == null)
			{
				return null;
			}

			// Setting the coroutine makes the handle wait on the dialog sequence itself instead of
			// DoWaitForDips, so userClickedCancel stays false.
			dipsHandle.coroutine = co;
		}
		else if(finalPopupType == DIPSPopupType.SWRVE_MAP_LOAD)
        {
            var swrveCampaign = SwrveDriver.SwrveCampaign(finalPopupId, true);
            if (swrveCampaign == null)
            {
                return null;
            }

			//send impression event
			TripeaksAnalyticsV2.SendUIEvent("swrve_map_load", "show", swrveCampaign.Name, swrveCampaign.Id.ToString());
			
            dipsHandle.isLoadingOrShowingFunc = SwrveComponent.Instance.SDK.IsMessageDispaying;
        }
        else if (finalPopupType == DIPSPopupType.DAILY_QUEST)
        {
            var isShown = DCProgressUIManager.Inst.TryShow(true, "dips");
            if (!isShown)
            {
                return null;
            }

			dipsHandle.isLoadingOrShowingFunc = ()=> DCProgressUIManager.Inst.isLoadingInst || (DCProgressUIController.Inst != null && DCProgressUIController.Inst.isDisplaying);            
        }
        else if (finalPopupType == DIPSPopupType.DAILY_INTERSTITIAL)
        {
            SSInterstitialMgr.Inst.StartInterstitialFlow("dips_daily_interstitial");
            dipsHandle.isLoadingOrShowingFunc = () => SSInterstitialMgr.Inst.interstitialLoopOn;
        }
        else if (finalPopupType == DIPSPopupType.CUSTOM_CODE)
        {
            // finalPopupId holds an expression evaluated through ReflectionUtil.Eval; a false
            // result counts as not shown.
            var shown = ReflectionUtil.Eval<bool>(finalPopupId);
            if (!shown)
            {
                return null;
            }
            
            dipsHandle.isLoadingOrShowingFunc = () => shouldWaitForCustomCode || GenericDialog.Inst.IsShowing;
        }
		else
		{
			TPL.Warn("Cannot find popup configuration for campaign " + campaignId);
			return null;
		}

		return dipsHandle;
	}

	/// <summary>
	/// Only the three-offer and announcement types have a config. The type tested is popupType;
	/// isActivationCapped only selects the id. The three-offer case falls back to popupId when the
	/// chosen id is empty.
	/// </summary>
	public IDIPSPopupConfig GetPopupCfg(bool isActivationCapped)
	{
		if (popupType == DIPSPopupType.THREE_OFFERS)
		{
			var finalPopupId = !isActivationCapped ? popupId : activationMaxedPopupId;
			if (string.IsNullOrEmpty(finalPopupId))
			{
				TPL.Warn("DIPSCampaign.GetPopupCfg is pointing to empty threeOffersPopupId", TPL.Topic.DIPS);
				finalPopupId = popupId;
			}
			
			return ThreeOffersPopupCfgs.Inst.GetPopupCfgById(finalPopupId);
		}

		if (popupType == DIPSPopupType.ANNOUNCEMENT)
		{
			var finalPopupId = !isActivationCapped ? popupId : activationMaxedPopupId;
			return AnnouncementCfgCollection.Inst.GetAnnouncementCfgById(finalPopupId);
		}

		return null;
	}

	/// <summary>
	/// Ascending by priority: List.Sort puts priority 1 before priority 5.
	/// </summary>
	public int CompareTo(DIPSCampaign other)
	{
		return priority - other.priority;
	}
	
	 /// <summary>
	 /// Returned to callers so they can await a triggered popup. A null handle converts to false
	 /// and to a null coroutine, so callers can test or yield it directly.
	 /// </summary>
	 public class DipsHandle
    {
        public bool userClickedCancel;

        internal bool isLoading;
        internal Func<bool> isLoadingOrShowingFunc;
        private CoroutineHandle mCoroutine;
        internal Func<bool> isCancelClickedFunc;
        
        /// <summary>
        /// Started lazily on first read, so nothing runs until someone asks for it. The
        /// GENERIC_DIALOG branch supplies its own coroutine instead.
        /// </summary>
        public CoroutineHandle coroutine
        {
            get
            {
                if (mCoroutine == null)
                {
                    mCoroutine = UpdateMgr.InstGuaranteed.StartSequence(DoWaitForDips());
                }
                return mCoroutine;
            }
            internal set { mCoroutine = value; }
        }

        /// <summary>
        /// Waits in order: first for the prefab load flag, then while the popup reports loading or
        /// showing. It then samples the cancel flag once.
        /// </summary>
        private IEnumerator DoWaitForDips()
        {
            while (isLoading)
            {
                yield return null;
            }
            
            if (isLoadingOrShowingFunc != null)
            {
                while (isLoadingOrShowingFunc())
                {
                    yield return null;
                }
            }

            if (isCancelClickedFunc != null)
            {
                userClickedCancel = isCancelClickedFunc();
            }
        }

        public static implicit operator bool(DipsHandle handle)
        {
            return handle != null;
        }
        
        public static implicit operator CoroutineHandle(DipsHandle handle)
        {
            return handle == null ? null : handle.coroutine;
        }
       
    }
}
