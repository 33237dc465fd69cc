/*
 * Runs the free-coins ad button in one of two modes: a regular mode that shows a fixed coin
 * reward, and a meter mode in which a GamificationMeter counts ads toward a final reward drawn by
 * AdViewMeterGroupView. Awake starts a coroutine that waits for network sync, both views and the
 * live-ops config under one shared 40-second budget. Only if that wait succeeds does isIntitalized
 * become true and UpdateViewState pick a mode. PlayVideo shows an ad through SSRewardVideoMgr. In
 * meter mode, the completion callback refreshes the view and opens a confirmation dialog whose OK
 * grants coins, a free play or a wild and then refreshes the view again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Raltero.Core;
using Ixviro.V1_1;

namespace Ads
{
    public class FreeCoinsAdController : UIBaseController
    {
        #region constants

        #region Generic Dialog

        /// <summary>
        /// These are keys looked up in Text.Inst, not display text.
        /// </summary>
        const string AD_VIEW_CONFIRM_TITLE = "watch_thankyou";
        const string AD_VIEW_COINS_CONFIRM_MSG = "watch_message";
        const string AD_VIEW_FREE_PLAY_CONFIRM_MSG = "watch_message_free_play";
        const string AD_VIEW_WILD_CONFIRM_MSG = "watch_message_wild";

        #endregion

        /// <summary>
        /// Lowercase, unlike the meter's capitalised reward type names; it selects the coin group
        /// in UpdateView_RewardGroup.
        /// </summary>
        const string REWARD_TYPE_COINS = "coins";
        const string AWARD_SOURCE = "ads";

        #endregion

        #region fields

        public static FreeCoinsAdController Inst = null;

        GamificationMeter gamificationMeter;

        AdViewMeterGroupView meterView;

        FreeCoinsAdView adView;

        /// <summary>
        /// True from PlayVideo until an ad completion callback clears it; while it is true,
        /// PlayVideo ignores further calls.
        /// </summary>
        bool adsInPlayingState = false;

        bool isIntitalized = false;
        /// <summary>
        /// Tracks whether the meter flow's one-time setup has run. UpdateViewState sets it on
        /// entering meter mode and clears it on leaving, so entering again repeats the setup.
        /// </summary>
        bool controllerIsInGamificationFlow = false;
        /// <summary>
        /// Captured before the ad starts, so the amount granted matches the amount the ad was shown
        /// with.
        /// </summary>
        int lastAdWatchedRewardAmount = 0;

        /// <summary>
        /// Read once in Init; regular mode always shows this amount.
        /// </summary>
        int normalRewardAmount = 0;

        bool depdencyWaitingTimedOut = false;
        AdLogger adLogger;

        /// <summary>
        /// Each wait pass counts as this many seconds toward the timeout, so with 40 seconds the
        /// 161st pass is the first to time out.
        /// </summary>
        float depdencyLoadYeild = 0.25f;
        float depdencyTimeOutAfterSeconds = 40;

        #endregion

		void Awake()
		{
			if (Inst == null)
			{
                Inst = this;
				Init();
			}
		}

		void Destroy()
		{
			if (Inst != null)
			{
                Inst = null;
			}
		}

        /// <summary>
        /// Reads the regular reward amount and starts the dependency wait; meter mode cannot run
        /// until that wait succeeds.
        /// </summary>
        void Init()
        {
            adLogger = AdLogger.Inst;
            InfoLog("Initialization");

            normalRewardAmount = SupersonicManager.Inst.adPopRewardAmount;

            UpdateMgr.Inst.StartSequence(WaitForDepedencies());
        }

        /// <summary>
        /// Waits for each dependency in turn. The counter is shared by all four loops, so the
        /// timeout bounds the total wait rather than each step. Once the wait has timed out, every
        /// later loop and assignment is skipped, which can leave meterView or adView null; the
        /// UpdateView_ wrappers check for that.
        /// </summary>
        IEnumerator WaitForDepedencies()
        {
            InfoLog("WaitForDepedencies");

            int waitCounter = 0;

            while (!GAENetworkUtil.Inst.IsSynced && !depdencyWaitingTimedOut)
            {
                yield return depdencyLoadYeild;
                depdencyWaitingTimedOut = TimeoutCheck((waitCounter += 1));
            }

            if (!depdencyWaitingTimedOut)
            {
                DebugLog("WaitForDepedencies - GANetworkUtil IsSynced");
            }

            while (AdViewMeterGroupView.Inst == null && !depdencyWaitingTimedOut)
            {
                yield return depdencyLoadYeild;
                depdencyWaitingTimedOut = TimeoutCheck((waitCounter += 1));
            }

            if (!depdencyWaitingTimedOut)
            {
                meterView = AdViewMeterGroupView.Inst;
                DebugLog("WaitForDepedencies - AdViewMeterGroupView loaded");
            }

            while (FreeCoinsAdView.Inst == null && !depdencyWaitingTimedOut)
            {
                yield return depdencyLoadYeild;
                depdencyWaitingTimedOut = TimeoutCheck((waitCounter += 1));
            }

            if (!depdencyWaitingTimedOut)
            {
                adView = FreeCoinsAdView.Inst;
                DebugLog("WaitForDepedencies - FreeCoinsAdView loaded");
            }

            bool configLoaded = false;
            // This loop yields before its first check, so it waits at least one pass even when the
            // config is already set.
            while (!configLoaded && !depdencyWaitingTimedOut)
            {
                yield return depdencyLoadYeild;
                depdencyWaitingTimedOut = TimeoutCheck((waitCounter += 1));

                AdsCfg.FreeCoinsGamificationConfig config = TripeaksGlobals.Inst.adsCfg.freeCoinsGamificationConfig;
                configLoaded = config.liveOpsSet;
            }

            if (!depdencyWaitingTimedOut)
            {            
            DebugLog("WaitForDepedencies - FreeCoinsGamificationConfig.liveOpsSet");
            }

            if (!depdencyWaitingTimedOut)
            {
                InfoLog("WaitForDepedencies done");
                isIntitalized = true;
                // This is the first point at which a mode is chosen.
                UpdateViewState();
            }
            else
            {
                DebugLog("WaitForDepedencies - Timed out, remaining in default state.");
            }

        }

        /// <summary>
        /// The comparison is strictly greater: 160 passes give exactly 40 seconds and the wait
        /// continues, while 161 passes give 40.25 and it stops.
        /// </summary>
        bool TimeoutCheck(int waitCounter)
        {
            return (waitCounter * depdencyLoadYeild) > depdencyTimeOutAfterSeconds;
        }


        /// <summary>
        /// Before initialization this does nothing, leaving the scene's default look. In meter mode
        /// the first call does the full setup and later calls only animate. Leaving meter mode
        /// shows regular mode and drops the meter. Exceptions are logged here so that they do not
        /// reach the caller.
        /// </summary>
        public void UpdateViewState()
        {
            try
            {
                if (isIntitalized)
                {
                    if (InGamificationMode())
                    {
                        if (!controllerIsInGamificationFlow)
                        {
                            controllerIsInGamificationFlow = true;
                            ShowInitialViewState_Gamification();
                        }
                        else
                        {
                            UpdateViewState_Gamification();
                        }
                    }
                    else
                    {
                        controllerIsInGamificationFlow = false;
                        UpdateViewState_Regular();
                    }
                }
                else
                {
                    DebugLog("UpdateViewState skipped, controller not initialized.  Remaining in RegularMode");
                }
            }
            catch (Exception e)
            {
                ErrorLog("Exception in FreeCoinsAdController.UpdateViewState: {0}", e, e.Message);
            }
        }

        public void PlayVideo()
        {
            InfoLog("PlayVideo() called");

            if (!adsInPlayingState)
            {
                adsInPlayingState = true;

                // Falls back to the regular ad whenever initialization failed or meter mode is
                // off.
                if (isIntitalized && InGamificationMode())
                {
                    lastAdWatchedRewardAmount = GetGamificationMeter().NextRewardAmount();
                    SSRewardVideoMgr.Inst.ShowGamificationAd("free_coins_gamification", lastAdWatchedRewardAmount, AdWatchCompletedGamificaiton);
                }
                else
                {
                    SSRewardVideoMgr.Inst.ShowFreeCoinsVideo(AdWatchCompletedRegular);
                }
            }
        }

        /// <summary>
        /// The playing flag is cleared whether or not the ad finished. For a watched ad, the meter
        /// animates first and the award dialog opens from its callback, so the bar moves before the
        /// reward appears. The analytic reads the meter's counts after the view update call.
        /// </summary>
        void AdWatchCompletedGamificaiton(bool adWasWatched)
        {
            DebugLog("AdWatchCompletedGamificaiton called");

            adsInPlayingState = false;

            if (adWasWatched)
            {
                UpdateViewState_Gamification(StartAwardDialogAndAwardingFlowGamification);
                var adsConsumed = GetGamificationMeter().AdsConsumed();
                var adsAllowed = GetGamificationMeter().AdsAllowedWithinFlow();
                string dateTimeLocal = CurrentTime.Now().ToLocalTime().ToString();
                TripeaksAnalyticsV2.SendUIEvent(
                    "gamification",
                    "ad_counted",
                    dateTimeLocal,
                    string.Empty,
                    string.Empty,
                    adsConsumed,
                    adsAllowed);
            }
            else
            {
                DebugLog("Ad was not watched, not updating view state");
            }
        }

        /// <summary>
        /// For regular ads this class only refreshes the view; it grants no reward itself.
        /// </summary>
        void AdWatchCompletedRegular()
        {
            DebugLog("AdWatchCompletedRegular called");
            adsInPlayingState = false;
            UpdateViewState_Regular();
        }

        #region GamificationFlow Functionality

        /// <summary>
        /// Builds the tick marks before the bar is moved, because UpdateMeterProgressBar indexes
        /// the offsets that SetupInitialMeter stores.
        /// </summary>
        void ShowInitialViewState_Gamification()
        {
            InfoLog("ShowViewState_Gamification");

            DebugLog("Recoding analytic show");
            TripeaksAnalyticsV2.SendUIEvent("gamification", "show");

            UpdateView_SetupInitialMeter();
            UpdateView_ShowMeter();

            UpdateView_ShowFinalRewardType(GetGamificationMeter().FinalRewardType());


            // A final reward other than tokens replaces the coin display with that reward's group;
            // otherwise coins are shown.
            if (GetGamificationMeter().OnOrConsumedFinalAwardAndItsNotTokens())
            {
                UpdateView_RewardGroup(GetGamificationMeter().FinalRewardType());
            }
            else
            {
                UpdateView_CoinRewardTypeAndAmount();
            }

            meterView.UpdateMeterProgressBar(GetGamificationMeter().AdsConsumed(), GetGamificationMeter().AdsAllowedWithinFlow());
        }

        /// <summary>
        /// Makes the same choice as the initial view, but the reward group changes only in the
        /// progress bar's callback, after the bar has reached its new position. The caller's
        /// callback runs after that.
        /// </summary>
        void UpdateViewState_Gamification(Action postViewAnimationCallback = null)
        {
            InfoLog("UpdateViewState_Gamification");

            postViewAnimationCallback = postViewAnimationCallback ?? Noop();

            UpdateView_ShowMeter();

            UpdateView_ShowFinalRewardType(GetGamificationMeter().FinalRewardType());

            if(GetGamificationMeter().OnOrConsumedFinalAwardAndItsNotTokens())
            {
                 meterView.UpdateMeterProgressBar(GetGamificationMeter().AdsConsumed(), GetGamificationMeter().AdsAllowedWithinFlow(),
                  delegate
                  {
                      UpdateView_RewardGroup(GetGamificationMeter().FinalRewardType());
                      postViewAnimationCallback.Invoke();
                  });
            }
            else
            {
                 meterView.UpdateMeterProgressBar(GetGamificationMeter().AdsConsumed(), GetGamificationMeter().AdsAllowedWithinFlow(),
                  delegate
                  {
                      UpdateView_RewardGroup(REWARD_TYPE_COINS);
                      UpdateView_CoinRewardTypeAndAmount();
                      postViewAnimationCallback.Invoke();
                  });
            }
        }

        void UpdateView_CoinRewardTypeAndAmount()
        {
            UpdateView_RewardGroup(REWARD_TYPE_COINS);

            /*
             * Special Case.  Gamification meter can roll from sparks (final rewards) to coins, so if we are ON/Consumed
             * on a tokenchest, we should show an Up To:<tokenchest amount> instead of the 
             * current 'rollover' to coins reward typem and amount.
             */
            if (GetGamificationMeter().OnOrConsumedFinalAwardAndItIsTokens())
            {
                // Example: a token-chest maximum of 1500 shows the prefix followed by 1,500, using
                // the current culture's group separator.
                UpdateView_CoinRewardAmount("Up To: ", GetGamificationMeter().FinalRewardMaxAmount());
            }
            else
            {
                UpdateView_CoinRewardAmount(GetGamificationMeter().NextRewardAmount());
            }
        }

        #endregion

        #region Regular Functionality

        /// <summary>
        /// Dropping the meter here means the next mode check builds a fresh GamificationMeter from
        /// FlagInventory.
        /// </summary>
        void UpdateViewState_Regular()
        {
            InfoLog("Regular Mode");

            UpdateView_HideMeter();
            UpdateView_RewardGroup(REWARD_TYPE_COINS);
            UpdateView_CoinRewardAmount(normalRewardAmount);

            KillGamificationMeter();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Meter mode needs the meter enabled and one of two cases. Either a flow is in progress
        /// (at least one ad consumed and no cool-down), or a new flow can start (none consumed)
        /// while the user is still under the free_coins ad limit. A consumed flow in cool-down
        /// returns false. Any exception also returns false, which selects regular mode.
        /// </summary>
        bool InGamificationMode()
        {
            bool inGamificationMode = false;
            try
            {
                if(GetGamificationMeter().IsEnabled())
                {
                    var flowHasStarted = GetGamificationMeter().AdsConsumed() > 0;
                    var flowHasCompleted = GetGamificationMeter().IsInCoolDown();
                    var userUnderAdLimit = SSRewardVideoMgr.Inst.IsUserAllowedToWatchAd(
                        "free_coins", false);

                    if(flowHasStarted && !flowHasCompleted)
                    {
                        inGamificationMode = true;
                    }
                    else if(!flowHasStarted)
                    {
                        if(userUnderAdLimit)
                        {
                            inGamificationMode = true;
                        }
                    }

                    DebugLog("flowHasStarted:{0}, flowHasCompleted:{1}, userUnderAdLimit:{2}, inGamificationMode:{3}", flowHasStarted, flowHasCompleted, userUnderAdLimit, inGamificationMode);
                }
                else
                {
                    DebugLog("Gamification is not enabled");
                }
            }
            catch (Exception e)
            {
                ErrorLog("Exception in InGamificationMode (defaulting to non gamification): {0}", e, e.Message);
            }
            return inGamificationMode;
        }

        #region Views and Copy

        /// <summary>
        /// These wrappers skip the call when the dependency wait timed out before the view was
        /// found.
        /// </summary>
        void UpdateView_SetupInitialMeter()
        {
            if (meterView != null)
            {
                meterView.SetupInitialMeter(GetGamificationMeter().AdsAllowedWithinFlow());
            }
        }

        void UpdateView_HideMeter()
        {
            if (meterView != null)
            {
                meterView.HideMeter();
            }
        }

        void UpdateView_ShowMeter()
        {
            if (meterView != null)
            {
                meterView.ShowMeter();
            }
        }

        void UpdateView_ShowFinalRewardType(string finalRewardType)
        {
            if (meterView != null)
            {
                meterView.ShowFinalRewardType(finalRewardType);
            }
        }

        /// <summary>
        /// The prefix is followed by a space and then the amount with group separators.
        /// </summary>
        void UpdateView_CoinRewardAmount(string prefixCopy, int amount)
        {
            if (adView != null)
            {
                adView.SetCoinRewardAmount(string.Format("{0} {1:n0}", prefixCopy, amount));
            }
        }

        void UpdateView_CoinRewardAmount(int amount)
        {
            if (adView != null)
            {
                adView.SetCoinRewardAmount(string.Format("{0:n0}", amount));
            }
        }

        /// <summary>
        /// Shows exactly one of the three groups. Types other than FreePlay, Wild and coins, such
        /// as Tokenchest, leave the groups unchanged.
        /// </summary>
        void UpdateView_RewardGroup(string rewardType)
        {
            if (adView != null)
            {
                switch (rewardType)
                {
                    case "FreePlay":
                        {
                            adView.ShowFreePlayRewardGroup();
                            adView.HideWildRewardGroup();
                            adView.HideCoinRewardGroup();
                            break;
                        }
                    case "Wild":
                        {
                            adView.HideFreePlayRewardGroup();
                            adView.ShowWildRewardGroup();
                            adView.HideCoinRewardGroup();
                            break;
                        }
                    case REWARD_TYPE_COINS:
                        {
                            adView.HideFreePlayRewardGroup();
                            adView.HideWildRewardGroup();
                            adView.ShowCoinRewardGroup();
                            break;
                        }
                }
            }
        }

        #endregion

        #region rewards

        /// <summary>
        /// Created on first use and kept until regular mode clears it.
        /// </summary>
        GamificationMeter GetGamificationMeter()
        {
            if (gamificationMeter == null)
            {
                DebugLog("GetGamificationMeter creating new GamificationMeter");
                gamificationMeter = new GamificationMeter(FlagInventory.Inst, AdLogger.Inst);
            }

            return gamificationMeter;
        }

        void KillGamificationMeter()
        {
            DebugLog("KillGamificationMeter() called");
            gamificationMeter = null;
        }

        Action Noop() { return delegate { DebugLog("Noop"); }; }

        /// <summary>
        /// No ads remaining means this ad completed the flow, so the final reward is granted by
        /// type. Token chests pay out the captured coin amount. The cool_down analytic is sent even
        /// for types that have no case here. Otherwise the ad pays coins.
        /// </summary>
        void StartAwardDialogAndAwardingFlowGamification()
        {
            DebugLog("StartAwardDialogAndAwardingFlowGamification called");

            int numAdsRemaining = GetGamificationMeter().NumOfAdsRemaining();

            if (numAdsRemaining == 0)
            {
                string rewardType = GetGamificationMeter().FinalRewardType();

                switch (rewardType)
                {
                    case "Tokenchest":
                        {
                            AwardCoins(lastAdWatchedRewardAmount, "free_coins_gamification");
                            break;
                        }
                    case "FreePlay":
                        {
                            AwardOneFreePlay();
                            break;
                        }
                    case "Wild":
                        {
                            AwardOneWild();
                            break;
                        }
                }

                DebugLog("Recoding analytic cool_down");
                TripeaksAnalyticsV2.SendUIEvent("gamification", "cool_down");
            }
            else
            {
                AwardCoins(lastAdWatchedRewardAmount, "free_coins_gamification");
            }
        }

        /// <summary>
        /// Amounts of zero or less are logged and dropped. Otherwise the coins are granted only
        /// after the player dismisses the dialog: the view refreshes first, then the grant routine
        /// starts.
        /// </summary>
        void AwardCoins(int amount, string placementName)
        {
            if (amount <= 0)
            {
                ErrorLog("AwardCoins was called with amount:{0}, placementName:{1}.  Ingoring", null, amount, placementName);
                return;
            }

            DebugLog("AwardCoins called for amount:{0}, placement:{1}", amount, placementName);
            GenericDialog.Inst.Alert(
                     Text.Inst[AD_VIEW_CONFIRM_TITLE],
                     string.Format(Text.Inst[AD_VIEW_COINS_CONFIRM_MSG], amount),
                     Text.Inst["ok"],
                     delegate
                     {
                         UpdateViewState();
                         UpdateMgr.Inst.StartSequence(RewardCoinsRoutine(amount, placementName));
                     }
                 );
        }

        /// <summary>
        /// Waits before the flyover, then changes the coin balance with the ad-rewards source and
        /// the placement name.
        /// </summary>
        IEnumerator RewardCoinsRoutine(int amount, string placementName)
        {
            yield return 0.35f;
            if (GenericDialog.Inst.genericDialogFlyover != null)
            {
                GenericDialog.Inst.genericDialogFlyover.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText, true);
            }

            PlayerData.GetPlayerData().ChangeCoins(
                amount,
                new PlayerData.TokenAdjustInfo("ad_video_rewards",
                                               placementName),
                true);
            DebugLog("Supersonic RewardVideo Finished Playing And Rewarded, for placement:{0}, amount:{1} ", placementName, amount.ToString());
        }

    /// <summary>
    /// Grants one entry ticket when the dialog is dismissed, then refreshes so the meter reflects
    /// the new state.
    /// </summary>
    void AwardOneFreePlay()
    {
        GenericDialog.Inst.Alert(
                Text.Inst[AD_VIEW_CONFIRM_TITLE],
                string.Format(Text.Inst[AD_VIEW_FREE_PLAY_CONFIRM_MSG], 1),
                Text.Inst["ok"],
                delegate
                {
                    StoreInventory.Inst.ApplyEntryTicketDelta(1, AWARD_SOURCE);
                    UpdateViewState();
                }
            );
    }

    /// <summary>
    /// Grants one wild when the dialog is dismissed, then refreshes the view.
    /// </summary>
    void AwardOneWild()
    {
        GenericDialog.Inst.Alert(
                Text.Inst[AD_VIEW_CONFIRM_TITLE],
                string.Format(Text.Inst[AD_VIEW_WILD_CONFIRM_MSG], 1),
                Text.Inst["ok"],
                delegate
                {
                    StoreInventory.Inst.ApplyWildDelta(1, AWARD_SOURCE);
                    UpdateViewState();
                }
            );
    }

        #endregion
        void DebugLog(string msg, params object[] formatter)
        {
            if (adLogger != null)
            {
            }
        }

        void InfoLog(string msg, params object[] formatter)
        {
            if (adLogger != null)
            {
                adLogger.InfoLog("FreeCoinsAdController", msg, formatter);
            }
        }

        /// <summary>
        /// Without an AdLogger the message goes to TPL unformatted, and the formatter arguments are
        /// dropped.
        /// </summary>
        void ErrorLog(string msg, Exception ex = null, params object[] formatter)
        {
            if (adLogger != null)
            {
                adLogger.ErrorLog("FreeCoinsAdController", msg, ex, formatter);
            }
            else
            {
                TPL.Error(msg, TPL.Topic.SUPERSONIC_AD, ex);
            }
        }

        #endregion
    }

}
