/*
 * Tracks whether the daily coin bonus, the club perk bonus and the daily ad reward can be
 * collected, by asking the server and caching the answer in one shared, lazily created instance.
 * CheckDailyBonus limits how often it runs, posts a DailyBonusModel, sets the ready flags from the
 * reply, raises an alert and a local notification, and on failure calls itself again through
 * RetryDailyBonus up to maxNumRetries times. ClaimDailyCoins and ClaimDailyPerks clear the
 * matching flag, stamp the claim time that this limit reads, and drop the cache-bust token so the
 * next check sends a new one. Request wraps the network call so that callers get data or an error.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

    public class DailyBonusNetwork
    {
        public string  rewardTitle = "daily_return_bonus_title";
        public string  rewardMsg = "daily_bonus_combo_message";
        public string rewardTitleBtn = "collect_text";
        public string localNotificationMsg = "localnotification_dailybonus";
        public int rewardAmt = 3000;

        /// <summary>
        /// Stamped with Time.time, which counts seconds since the app started, so it is 0 after
        /// each launch until a claim succeeds; CheckDailyBonus treats 0 as never claimed.
        /// </summary>
        private float lastDailyCoinsRewardedTime; // time at which the last daily coins was claimed
        private float lastDailyClubBonusRewardedTime;
        private float lastCheckTime; // time of last check (checks constantly timeout so that this is not a once per session function)
        /// <summary>
        /// In seconds. With lastCheckTime 100 and Time.time 500 the gap is 400, which is under 900,
        /// so an unforced check is skipped.
        /// </summary>
        private float checkTimeout = 900; // after 15 min check is allowed to happen again
        private bool inProgress;

        private static DailyBonusNetwork inst;
        /// <summary>
        /// Generated when empty and sent in the request's error field; it is kept across retries
        /// and cleared after a successful claim, so the next check sends a fresh value.
        /// </summary>
        private string networkCacheBust;
        /// <summary>
        /// Counts consecutive failed checks; it is zeroed when the limit is passed or when a claim
        /// succeeds.
        /// </summary>
        private int numRetries;
        public int maxNumRetries = 3;

        private bool isBonusCoinsReady;
        private bool isPerksReady;
        
        /// <summary>
        /// Created on first access; every caller shares its flags and timestamps for the session.
        /// </summary>
        public static DailyBonusNetwork Inst
        {
            get
            {
                if (inst == null)
                {
                    inst = new DailyBonusNetwork();
                }
                return inst;
            }
        }

        public bool IsDailyBonusReady
        {
            get
            {
                return isBonusCoinsReady;
            }
        }
		
		/// <summary>
		/// True when the flag inventory holds any ad_watched_inbox event; a read failure is logged
		/// and reported as false, meaning not in cooldown.
		/// </summary>
		public bool IsDailyAdBonusInCoolDown {
            get {
                
                bool result = false;
                try
                {
                    result = FlagInventory.Inst.GetTotalNumEvents("ad_watched_inbox", 0, 0) != 0;
                }

                catch (System.Exception e)
                {
                    AdLogger.Inst.ErrorLog("DailyBonusNetwork", "Error reading daily inbox watch count", e);
                }
                return result;
            }
        }

        /// <summary>
        /// The threshold check sets true first, and then the day gap since the last dismissal can
        /// override it. With threshold 3, single cooldown 1 and max cooldown 7: a dismissal today
        /// gives a gap of 0, so the result is true; 3 clicks with a gap of 3 days stays true from
        /// the threshold; a gap of 10 days resets the clicks and returns false. Reading this getter
        /// can therefore clear the dismiss count.
        /// </summary>
        public bool IsDailyAdInDismissedCooldown
        {
            get
            {
                bool result = false;
                try
                {
                    if (InboxSyncData.Inst.dismissClicks.Data >= InboxCfg.Inst.dailyAdDismissThreshold)
                    {
                        result = true;
                    }

                    DateTime lastDismissTime = InboxSyncData.Inst.GetDailyVideoLastDismissedTime();

                    // Both sides are truncated to dates, so the gap counts calendar days rather
                    // than elapsed hours.
                    if ((CurrentTime.Now().ToLocalTime().Date - lastDismissTime.Date).Days < InboxCfg.Inst.dailyAdDismissSingleCoolDownDays)
                    {
                        result = true;
                    }
                    else if ((CurrentTime.Now().ToLocalTime().Date - lastDismissTime.Date).Days > InboxCfg.Inst.dailyAdDismissMaxCoolDownDays)
                    {
                        // reset
                        result = false;
                        InboxSyncData.Inst.ResetDismissClicks();
                    }
                }

                catch (System.Exception e)
                {
                    AdLogger.Inst.ErrorLog("DailyBonusNetwork", "Error reading inbox ad dismissed", e);
                }
                return result;
            }
        }

        public bool IsPerksReady
        {
            get
            {
                return isPerksReady;
            }
        }
		
        // checks the daily bonus status for two specific dailies, coins and perks
        public void CheckDailyBonus(bool forceCheck = false, Delegates.Action handle = null)
        {
            // Unless forced, the request is skipped in three cases: a check is already running;
            // both bonuses were claimed less than 86400 seconds (one day) ago while the ad bonus
            // is not in cooldown; or the last check was less than checkTimeout ago. The handle
            // still runs, so callers are not left waiting.
            if (!forceCheck)
            {
                if (inProgress ||
                    ((lastDailyCoinsRewardedTime > 0 && Time.time - lastDailyCoinsRewardedTime < 86400) &&
                     (lastDailyClubBonusRewardedTime > 0 && Time.time - lastDailyClubBonusRewardedTime < 86400) &&
                     !IsDailyAdBonusInCoolDown) ||
                    (lastCheckTime > 0 && Time.time - lastCheckTime < checkTimeout))
                {
                     if (handle != null)
                         handle();
                    return;
                }
            }
		    
            PlayerData.Log("Checking Daily Bonus");

            // Both are set before the request, so overlapping calls hit the gate above until the
            // callback clears inProgress.
            inProgress = true;
            lastCheckTime = Time.time;

            DailyBonusModel model = new DailyBonusModel();
            model.dailyBonusTimeZone = TimeZone.CurrentTimeZone.StandardName;

            PlayerData playerData = PlayerData.GetPlayerData();
            model.uuid = playerData.userId;
            if (string.IsNullOrEmpty(networkCacheBust))
                networkCacheBust = Guid.NewGuid().ToString();
            // The token travels in the model's error field; reusing it across retries keeps the
            // same value until a claim clears it.
            model.error = networkCacheBust;
            
            GAENetwork.Inst.NetworkRequest<DailyBonusModel>("player/dailybonus?ver=3_X", model, (response) =>
            {
                inProgress = false;
			    
                if(response.success)
                {
                    DailyBonusModel dailyBonusModel = (DailyBonusModel)response.response;
				    
                    // handle bonus coins event
                    string displayMsg = null;
                    bool displayMarquee = false;
                    // The flags are reset before each reply is read, so a bonus the server reports
                    // as claimed does not stay marked ready.
                    isBonusCoinsReady = false;
                    if (!dailyBonusModel.dailyCoinClaimed)
                    {
                        isBonusCoinsReady = true;
                        displayMsg = rewardMsg;
                        displayMarquee = true;
                    }


                    // handle perks
                    isPerksReady = false;
                    if (!dailyBonusModel.dailyPerkClaimed)
                    {
                        isPerksReady = true;
                        displayMsg = rewardMsg;
                        displayMarquee = true;
                    }

                    // handle daily ad
                    if (!IsDailyAdBonusInCoolDown && !IsDailyAdInDismissedCooldown)
                    {
                        // Reached only when neither ad cooldown applies; evaluating the
                        // dismissed-cooldown getter in that condition may reset the dismiss
                        // clicks.
                        displayMsg = rewardMsg;
                        displayMarquee = true;
                    }
		        
                    // show marquee
                    if (displayMsg != null)
                    {
                        // displayMsg is non-null exactly when one of the three ready cases
                        // matched. The inbox count refresh and the alert happen only while the
                        // inbox tutorial is not done; the notification below is sent either way.
                        if (displayMarquee && !FlagInventory.Inst.InboxTutorialDone)
                        {
                            UpdateMgr.Inst.StartSequence(InboxHudButtonUIController.Inst.UpdateInboxMsgCount(null), SequenceType.Normal, wantsDisable: true);
                            GenericDialog.Inst.Alert (
                                rewardTitle,
                                displayMsg,
                                rewardTitleBtn,
                                delegate
                                {
                                    InboxHudButtonUIController.Inst.EnableGreenArrow();
                                },
                                Ixviro.V1_1.DialogType.ALERT,
                                null,
                                1,
                                0,
                                null);
                        }
				        
                        LocalNotificationManager.Inst.SendNotificationByType(LocalNotificationType.DAILY_BONUS);
                    }
                }
                else
                {
                    // The retry starts before the handle below runs, and the handle is not passed
                    // on, so callers hear only about this attempt.
                    Debug.LogWarning("daily bonus request failed");
                    // Data check failed retry. This should not happen often.
                    RetryDailyBonus();
                }

                // Runs after both the success path and the failure path.
                if (handle != null)
                    handle();

            }, null);
        }
		
        /// <summary>
        /// With maxNumRetries 3, failures 1 to 3 each trigger another check, and the fourth failure
        /// resets the counter and stops. Clearing lastCheckTime lets the check pass the 900 second
        /// gate; it can still be skipped if both claim times fall within the last day while the ad
        /// bonus is off cooldown.
        /// </summary>
        private void RetryDailyBonus()
        {
            numRetries++;
            if (numRetries > maxNumRetries)
            {
                numRetries = 0;
                Debug.LogWarning("daily bonus retry stopped");
                return;
            }

            lastCheckTime = 0;
            CheckDailyBonus();
        }

        public void ClaimDailyCoins(Delegates.Action<GAENetworkError> handler)
        {
            string playerId = PlayerData.GetPlayerData().userId;
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("userId", playerId);
            body.Add("timezone", TimeZone.CurrentTimeZone.StandardName);
            // On success the ready flag drops and the claim time is stamped, so CheckDailyBonus
            // can skip for a day; the handler gets null on success or the error.
            Request<GAEMetaDataModel>("player/dailybonus/claim", body, delegate (GAEMetaDataModel data, GAENetworkError error)
            {
                if (error == null)
                {
                    this.isBonusCoinsReady = false;
                    this.lastDailyCoinsRewardedTime = Time.time;
                    this.networkCacheBust = null;
                    this.numRetries = 0;
                }
                if (handler != null)
                {
                    handler(error);
                }
			
            });

        }
        
        public void ClaimDailyPerks(Delegates.Action<ClubsOperationError> handler)
        {
            // Uses the club id cached locally rather than fetching it over the network.
            string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();

            ClubsOperationManager.Inst.ClaimDailyPerkReward(clubId, delegate(ClubPerksModel perkModel, ClubsOperationError error)
            {
                if (error == null)
                {
                    this.isPerksReady = false;
                    this.lastDailyClubBonusRewardedTime = Time.time;
                    this.networkCacheBust = null;
                    this.numRetries = 0;
                }
			
                if (handler != null)
                {
                    handler(error);
                }
            });
        }
		
        public void DEBUG_ResetDailyCoins(bool resetCoins, bool resetPerks, bool resetAds, Delegates.Action<GAENetworkError> handler)
        {
            string playerId = PlayerData.GetPlayerData().userId;
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("userId", playerId);
            // The flags are sent as yes or no strings, and each call sends a new GUID as its
            // signature.
            body.Add("resetPerk", resetPerks ? "yes" : "no");
            body.Add("resetCoin", resetCoins ? "yes" : "no");
            body.Add("resetAds", resetAds ? "yes" : "no");
		    
            Request<GAEMetaDataModel>("player/dailybonus/debug/reset", body, delegate (GAEMetaDataModel data, GAENetworkError error)
            {
                if (handler != null)
                {
                    handler(error);
                }
            
            },signature:Guid.NewGuid().ToString());   
        }

        /// <summary>
        /// In every path the handler receives at least one null argument, so data and error never
        /// both arrive; with a null handler the outcome is dropped.
        /// </summary>
        public void Request<T>(string url, Dictionary<string, object> body, Delegates.Action<T, GAENetworkError> handler = null, string signature = null) where T : GAEMetaDataModel
        {
            // With no connectivity the call fails at once with NO_INTERNET and nothing is sent.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                GAENetworkError error = new GAENetworkError(GAENetworkError.NO_INTERNET);
                if (handler != null)
                {
                    handler(null, error);
                }
                else
                {
                    //NO OP
                }
                return;
            }
            GAENetwork.Inst.NetworkRequestV2<T>(url, body, delegate (BaseNetworkResponse response)
            {
                if (!response.success)
                {
                    // The error keeps the raw response text when there is one, and it is reported
                    // before the handler sees it.
                    GAENetworkError networkError = new GAENetworkError(response.error, (response.response == null) ? null : response.response.ToString());
                    networkError.Report();
                    if (handler != null)
                    {
                        handler(null, networkError);
                    }
                    else
                    {
                        // NO OP
                    }
                }
                else
                {
                    T t = (T)((object)response.response);
                    // A successful transport can still carry a server error in its meta info; that
                    // case is passed on as an error with no data.
                    GAENetworkError parsedError = GAENetworkError.TryCreateFromMetaInfo(t);
                    if (parsedError != null)
                    {
                        if (handler != null)
                        {
                            handler(null, parsedError);
                        }
                        else
                        {
                            // NO OP
                        }
                        return;
                    }
                    if (handler != null)
                    {
                        handler(t, null);
                    }
                    else
                    {
                        // NO OP
                    }
                }
            }, null, signature);
        }
    }

    /// <summary>
    /// Sent as the check request body and read back as its reply: the client fills uuid, the time
    /// zone and the cache-bust value in error, and the server's claimed flags drive the ready
    /// states.
    /// </summary>
    public class DailyBonusModel
    {
        public string uuid;
        public string lastDailyBonus;
        public string dailyBonusTimeZone;
        public int dailyBonusStreak;
        public string overrideDateTime;
        public bool reward;
        public string error;
        public bool dailyPerkClaimed;
        public bool dailyCoinClaimed;
        public bool dailyAdBonusClaimed;
    }
