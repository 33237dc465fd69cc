/*
 * Wraps the Supersonic rewarded-video SDK: it subscribes to the SDK's events, tracks whether video
 * is initialized and available, and runs each placement's flow of checks, button locking,
 * playback, dialogs and coin grants, sending analytics at each step. A flow first stores its
 * reward details, then PlayVideo_Async arms shared state (the post-close continuation, the
 * placement and the opened flag) before asking the SDK to show the ad. The SDK's opened, closed
 * and rewarded events then funnel into CheckAndProcessForRewardFlow, which runs the stored
 * continuation once. Because that state lives in single fields, a second PlayVideo_Async call
 * replaces the first call's continuation. An opened ad also leaves a flag in PlayerPrefs, so if
 * the app dies mid-ad the stored reward is granted after the next successful init.
 */
using UnityEngine;
using System.Collections;

//should only have filters for statistics analytical purposes, and various ease of use booleans.
public class SSRewardVideoMgr : MonoBehaviour {

	public const bool SERIALIZATION_ON  = true;
	public const bool SERIALIZATION_OFF = false;
	public const bool DONT_RECORD_ANALYTIC = false;
	public const bool AD_WAS_WATCHED        = true;
	public const bool AD_WAS_NOT_WATCHED    = false;
	/// <summary>
	/// Analytics UI name used by every SendUIEvent here; the event constants below supply the
	/// second argument.
	/// </summary>
	private const string ANALYTIC_UI_NAME = "reward_ads";
	private const string ANALYTIC_UI_DATA_EVENT_AD_WATCHED = "ad_watched";
	private const string ANALYTIC_UI_DATA_EVENT_AD_SHOW    = "show";
	private const string ANALYTIC_UI_DATA_EVENT_AD_RECOVERY = "adrecovery";
	private const string ANALYTIC_UI_DATA_EVENT_AD_REQUEST = "request";
	private const string ANALYTIC_UI_DATA_EVENT_UNAVAILABLE = "unavailable";
	private const string ANALYTIC_UI_DATA_EVENT_INIT_SUCCESS= "init_success";
	private const string ANALYTIC_UI_DATA_EVENT_INIT_FAILED = "init_failed";
	private const string ANALYTIC_UI_DATA_EVENT_OPENED     = "opened";
	private const string ANALYTIC_UI_DATA_EVENT_CLOSED     = "closed";
	private const string ANALYTIC_UI_DATA_EVENT_REWARD_CALLBACK = "reward_callback";
	private const string ANALYTIC_UI_DATA_EVENT_AVAILABILITY_CALLBACK = "availability_callback";
	private const string ANALYTIC_UI_DATA_EVENT2_SUPERSONIC = "supersonic";
	/// <summary>
	/// These three keys persist the crash-recovery state across app restarts: the opened flag, the
	/// reward amount and the placement.
	/// </summary>
	private const string PLAYER_PREFS_KEY_AD_CRASH = "SSAdOpened";
	private const string PLAYER_PREFS_KEY_AD_CRASH_REWARD_AMOUNT = "SSAdRewardAmount";
	private const string PLAYER_PREFS_KEY_AD_CRASH_PLACEMENT = "SSAdPlacement";
	/// <summary>
	/// Placement names passed both to Supersonic.Agent.showRewardedVideo and to the analytics
	/// events.
	/// </summary>
	public const string PLACEMENT_FREE_COINS = "free_coins";
	public const string PLACEMENT_FREE_COINS_GAMIFICATION = "free_coins_gamification";
	public const string PLACEMENT_POPUP = "popup";
	public const string PLACEMENT_INBOX = "inbox";
	public const string AD_WATCHED_COUNT_FREE_COINS_GAMIFICATION = "ad_watched_free_coins_gamification";
	public const string AD_WATCHED_COUNT_INBOX = "ad_watched_inbox";

	/// <summary>
	/// Singleton reference set by the first instance to awake.
	/// </summary>
	public static SSRewardVideoMgr Inst;
	public string adViewConfirmTitle;
	public string adViewConfirmMsg;
	public string adLoopConfirmMsg;
	public string adLoopConfirmButtonMsg;
	/// <summary>
	/// Continuation for the ad now playing. PlayVideo_Async replaces it on each call, and
	/// CheckAndProcessForRewardFlow invokes it.
	/// </summary>
	private System.Action postSupersonicAdClosedCallback;
	/// <summary>
	/// Set by the init success event and cleared by the init fail event; IsVideoAvailable also
	/// needs rewardedVideoAvailability to be true.
	/// </summary>
	private bool isInitialized;
	private bool rewardedVideoAvailability;
	private bool adRewardEventFired;
	private bool adClosedEventFired;
	/// <summary>
	/// Set by the opened event and consumed by CheckAndProcessForRewardFlow. It is the debounce
	/// gate that lets only one of the closed or rewarded events finish the flow.
	/// </summary>
	private bool adOpenendEventFired;
	/// <summary>
	/// Placement of the ad now playing. It is reported in the ad_watched analytic and reset to
	/// empty afterwards.
	/// </summary>
	private string placementAdPlaying = string.Empty;

	/// <summary>
	/// Selects which coin flyover animation RewardCoins plays.
	/// </summary>
	private enum AdFlowType {
		ADPOP,
		DAILYINBOX,
		NORMAL,
		ADLOOP,
		ADRECOVERY
	}
		
	/// <summary>
	/// Every instance subscribes to the SDK events, even when another instance already holds Inst.
	/// </summary>
	void Awake() {
		if (Inst == null) Inst = this;
		RegisterSupersonicEvents();
	}

	/// <summary>
	/// Clears the singleton only when it points at this instance, and unsubscribes so SDK events
	/// stop reaching a destroyed object.
	/// </summary>
	void OnDestroy() {
		if (Inst == this) Inst = null;
		UnRegisterVideoEvents();
	}

	/// <summary>
	/// Subscription failures are logged rather than thrown, so Awake still completes.
	/// </summary>
	private void RegisterSupersonicEvents() {
		try {
			SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
			SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
			SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
			SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
			SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
			DebugLog("Subscribed to SupersonicEvents");
		} catch (System.Exception ex) {
			AdLogger.Inst.ErrorLog("SSRewardVideoMgr", "Unable to subscribe to SupersonicEvents", ex);
		}
	}
	private void UnRegisterVideoEvents() {
		try {
			SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
			SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
			SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
			SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
			SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
			SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
			DebugLog("Unsubscribed to SupersonicEvents");
		} catch (System.Exception ex) {
			AdLogger.Inst.ErrorLog("SSRewardVideoMgr", "Unable to un-subscribe from SupersonicEvents", ex);
		}
	}
		
	/// <summary>
	/// Marks the SDK ready. On each successful init, when recovery is switched on, it checks for
	/// the PlayerPrefs flag left by an ad that opened but never finished.
	/// </summary>
	private void RewardedVideoInitSuccessEvent() {
		this.isInitialized = true;
		DebugLog("Recording Analytic:{0}", ANALYTIC_UI_DATA_EVENT_INIT_SUCCESS);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_INIT_SUCCESS, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC);
		if (SupersonicManager.Inst.adRecoveryOn) {
			RecoverAdCrashReward();
		}
	}

	/// <summary>
	/// After a failed init, IsSupersonicAdAvailable reports supersonic_not_initialized until a
	/// later success event.
	/// </summary>
	private void RewardedVideoInitFailEvent(SupersonicError error) {
		this.isInitialized = false;
		DebugLog("Init of supersonic reward video failed, error:{0}", error.getDescription());
		DebugLog("Recording Analytic:{0}, error:{1}", ANALYTIC_UI_DATA_EVENT_INIT_FAILED, error.getDescription());
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_INIT_FAILED, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC, error.getDescription(), string.Empty, error.getErrorCode());
	}

	/// <summary>
	/// Mutes the game's audio for the ad, arms the debounce flag and writes the crash flag to disk.
	/// </summary>
	private void RewardedVideoAdOpenedEvent() {
		DebugLog("Supersonic RewardVideo Started");
		Jukebox.Inst.GlobalMute(true);
		DebugLog("Recording Analytic:{0}", ANALYTIC_UI_DATA_EVENT_OPENED);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_OPENED, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC);
		adOpenendEventFired = true;
		SetAdCrashRecoverFlag(1);

	}
		
	/// <summary>
	/// Unmutes audio and tries to finish the flow. If the rewarded event has already done so, the
	/// call is skipped.
	/// </summary>
	private void RewardedVideoAdClosedEvent() {
		Jukebox.Inst.GlobalMute(false);
		DebugLog("Supersonic RewardVideo Closed");
		DebugLog("Recording Analytic:{0}", ANALYTIC_UI_DATA_EVENT_CLOSED);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_CLOSED, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC);
		adClosedEventFired = true;
		CheckAndProcessForRewardFlow("RewardedVideoAdClosedEvent");
	}

	/// <summary>
	/// The SDK's placement is only logged; the ad_watched analytic uses placementAdPlaying instead.
	/// </summary>
	private void RewardedVideoAdRewardedEvent(SupersonicPlacement placement) {
		adRewardEventFired = true;
		DebugLog("Recording Analytic:{0}, placement:{1}", ANALYTIC_UI_DATA_EVENT_REWARD_CALLBACK, placement.getPlacementName());
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_REWARD_CALLBACK, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC);
		CheckAndProcessForRewardFlow("RewardedVideoAdRewardedEvent");
	}

	/// <summary>
	/// Availability changes only through this callback; IsSupersonicAdAvailable reads the last
	/// value it stored.
	/// </summary>
	private void VideoAvailabilityChangedEvent(bool available) {
		DebugLog("Recording Analytic:{0}, available:{1}", ANALYTIC_UI_DATA_EVENT_AVAILABILITY_CALLBACK, available);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_AVAILABILITY_CALLBACK, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC, available.ToString());
		this.rewardedVideoAvailability = available;
	}
		
	/// <summary>
	/// Plays one ad for a gamification placement and reports the outcome through finalCallback:
	/// true after the ad finishes, false if it is unavailable. No coins are granted here;
	/// rewardAmount is only stored for crash recovery. Unlike the popup and free-coins flows, it
	/// skips the ad-limit check.
	/// </summary>
	public void ShowGamificationAd(string placementName, int rewardAmount, System.Action<bool> finalCallback = null) {
		InfoLog("ShowGamificationAd called for: {0}", placementName);
		var gamificationMeter = new Ads.GamificationMeter(FlagInventory.Inst, AdLogger.Inst);
		finalCallback = finalCallback ?? NoopBool();
		var finalCallbackFired = false;
		// Guards the caller's callback so it runs at most once per call, whichever path reaches
		// it.
		var finalCallbackHandler = new System.Action<bool> ((adWasWatched) => {
			if (!finalCallbackFired) {
				finalCallbackFired = true;
				InfoLog("Firing final callback");
				finalCallback(adWasWatched);
			}
		});

		// The request analytic is recorded here because IsSupersonicAdAvailable, unlike
		// IsUserAllowedToWatchAd, does not record one.
		RecordRequestAnalytic(placementName);
		System.Action videoFlow = null;
		if (IsSupersonicAdAvailable(placementName)) {
			(videoFlow = delegate() {
				ToggleUIButtonsOff()
				.StoreAdDetailsIncaseOfRecovery(rewardAmount, placementName)
				.PlayVideo_Async(placementName, delegate() {
					ToggleUIButtonsOn();
					finalCallbackHandler(true);
				});
			}) ();
		} else {
			InfoLog("Superconic Ad Not Available");
			ShowAdUnavailable();
			finalCallbackHandler(false);
			return;
		}
	}
		
	/// <summary>
	/// Plays the inbox placement with the daily reward amount, shows the reward dialog, and passes
	/// true to callback after OK is tapped; it passes false if the ad is unavailable. No coins are
	/// granted here, and there is no ad-limit check.
	/// </summary>
	public void ShowDailyAdInboxVideo(System.Action<bool> callback) {
		InfoLog("ShowDailyAdInboxVideoBelvatix called");
		callback = callback ?? NoopBool();
		var rewardAmount = SupersonicManager.Inst.dailyAdRewardAmount;
		var finalCallbackFired = false;
		var finalCallbackHandler = new System.Action<bool>((adWasWatched) => {
			if (!finalCallbackFired) {
				finalCallbackFired = true;
				InfoLog("Firing final callback");
				callback(adWasWatched);
			}
		});
		new System.Action(delegate() {
			if (IsSupersonicAdAvailable(PLACEMENT_INBOX)) {
				// Details are stored before playback, so when the opened event sets the crash
				// flag, the matching amount and placement are already on disk.
				StoreAdDetailsIncaseOfRecovery(rewardAmount, PLACEMENT_INBOX)
				.ToggleUIButtonsOff()
				.PlayVideo_Async(PLACEMENT_INBOX, delegate() {
					ShowFinalDialog_Async(rewardAmount, delegate() {
						ToggleUIButtonsOn();
						finalCallbackHandler(true);
					});
				});
			} else {
				ShowAdUnavailable();
				finalCallbackHandler(false);
			}
		})();
	}
		
	/// <summary>
	/// Popup flow. Each finished ad increments watchedCount. With adLoopOn the player may keep
	/// looping, and the total is granted once on decline: a reward of 50 with three ads watched
	/// gives 150. If an ad becomes unavailable mid-loop, the ads already watched are still paid:
	/// after two ads at 50, the unavailable alert is followed by a grant of 100.
	/// </summary>
	public void ShowDailyAdVideo() {
		InfoLog("ShowDailyAdVideo called");
		var rewardAmount = SupersonicManager.Inst.adPopRewardAmount;
		int watchedCount = 0;
		System.Action videoFlow = null;
		(videoFlow = delegate() {
			// The ad limit and availability are rechecked on every loop pass, so either one can
			// end a loop.
			if (IsUserAllowedAndIsAdAvailable(PLACEMENT_POPUP)) {
				StoreAdDetailsIncaseOfRecovery(rewardAmount, PLACEMENT_POPUP)
				.ToggleUIButtonsOff()
				.PlayVideo_Async(PLACEMENT_POPUP, delegate() {
					watchedCount++;
					if (SupersonicManager.Inst.adLoopOn) {
						ShowOptInForAnotherVideoDialog_Async(rewardAmount, delegate(bool another) {
							if (another) {
								videoFlow();
							} else {
								ToggleUIButtonsOn()
								.RewardUser_Async(PLACEMENT_POPUP, watchedCount * rewardAmount, AdFlowType.ADPOP);
							}
						});
					} else {
						// Without looping, watchedCount is 1 here, so the amount in the dialog
						// equals the rewardAmount granted.
						ShowFinalDialog_Async(watchedCount * rewardAmount, delegate() {
							ToggleUIButtonsOn()
							.RewardUser_Async(PLACEMENT_POPUP, rewardAmount, AdFlowType.ADPOP);
						});
					}
				});
			} else {
				ShowAdUnavailable();
				if (watchedCount > 0) {
					ToggleUIButtonsOn()
					.RewardUser_Async(PLACEMENT_POPUP, watchedCount * rewardAmount, AdFlowType.ADPOP);
				}
				return;
			}
		})();
	}
		
	/// <summary>
	/// Applies the same loop and payout rules as ShowDailyAdVideo to the free-coins placement,
	/// using the NORMAL flow type. It adds finalCallback, which runs once on decline, on finish, or
	/// when the ad is unavailable, including on the very first pass.
	/// </summary>
	public void ShowFreeCoinsVideo(System.Action finalCallback = null) {
		InfoLog("ShowFreeCoinsVideo called");
		var rewardAmount = SupersonicManager.Inst.adPopRewardAmount;
		int watchedCount = 0;
		finalCallback = finalCallback ?? Noop();
		var finalCallbackFired = false;
		var finalCallbackHandler = new System.Action(() => {
			if (!finalCallbackFired) {
				finalCallbackFired = true;
				InfoLog("Firing final callback");
				finalCallback();
			}
		});

		System.Action videoFlow = null;
		(videoFlow = delegate() {
			if (IsUserAllowedAndIsAdAvailable(PLACEMENT_FREE_COINS)) {
				StoreAdDetailsIncaseOfRecovery(rewardAmount, PLACEMENT_FREE_COINS)
				.ToggleUIButtonsOff()
				.PlayVideo_Async(PLACEMENT_FREE_COINS, delegate() {
					watchedCount++;
					if (SupersonicManager.Inst.adLoopOn) {
						ShowOptInForAnotherVideoDialog_Async(rewardAmount, delegate(bool another) {
							if (another) {
								InfoLog("User Opt in to another ad");
								videoFlow();
							} else {
								InfoLog("User Opt out of another ad");
								ToggleUIButtonsOn()
								.RewardUser_Async(PLACEMENT_FREE_COINS, watchedCount * rewardAmount, AdFlowType.NORMAL);
								finalCallbackHandler();
							}
						});
					} else {
						ShowFinalDialog_Async(watchedCount * rewardAmount, delegate() {
							InfoLog("Ad finished");
							ToggleUIButtonsOn()
							.RewardUser_Async(PLACEMENT_FREE_COINS, rewardAmount, AdFlowType.NORMAL);
							finalCallbackHandler();
						});
					}
				});
			}
			else {
				InfoLog("Superconic Ad Not Available");
				ShowAdUnavailable();
				if (watchedCount > 0) {
					ToggleUIButtonsOn()
					.RewardUser_Async(PLACEMENT_FREE_COINS, watchedCount * rewardAmount, AdFlowType.NORMAL);
				}
				finalCallbackHandler();
			}
		})();
	}

	/// <summary>
	/// True only when init has succeeded and the last availability callback reported inventory.
	/// Unlike IsSupersonicAdAvailable, it records no analytics and ignores reachability.
	/// </summary>
	public bool IsVideoAvailable() {
		return this.isInitialized && this.rewardedVideoAvailability;
	}

	/// <summary>
	/// Locks or unlocks the free-coins screen's three buttons. Does nothing when that screen has no
	/// instance.
	/// </summary>
	public void ToggleAllButtons(bool toggle) {
		if (FreeCoinsUIController.Inst != null) {
			FreeCoinsUIController.Inst.exitButton.interactable = toggle;
			FreeCoinsUIController.Inst.adWatchButton.interactable = toggle;
			FreeCoinsUIController.Inst.treasureShrineButton.interactable = toggle;
		}
	}

	public bool IsSSRewardVidoeMgrInitialized {
		get {
			return this.isInitialized;
		}
	}

	/// <summary>
	/// Both the closed and rewarded events call this. The first call after an opened event clears
	/// the flag, marks the ad finished on disk, logs ad_watched and runs the stored continuation.
	/// The second call finds adOpenendEventFired false and returns. A closed or rewarded event with
	/// no opened event before it also finds the flag false, so the continuation does not run for
	/// that ad.
	/// </summary>
	private void CheckAndProcessForRewardFlow(string source) {
		DebugLog("CheckAndProcessForRewardFlow called from:{0}", source);
		if(adOpenendEventFired) {
			adOpenendEventFired = false;
			// The crash flag is cleared before the continuation runs, so a crash inside the reward
			// dialog does not grant the ad again after a restart.
			SetAdCrashRecoverFlag(0);
			RecordAdWatched(placementAdPlaying);
			placementAdPlaying = string.Empty;
			if (this.postSupersonicAdClosedCallback != null) {
				this.postSupersonicAdClosedCallback();
			}
			return;
		} else {
			DebugLog("CheckAndProcessForRewardFlow skipped, debounced");
			return;
		}
	}

	private void RecordAdWatched(string placement) {
		DebugLog("Recording Analytic:{0}, placement:{1}", ANALYTIC_UI_DATA_EVENT_AD_WATCHED, placement);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_AD_WATCHED, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC, placement);
	}

	/// <summary>
	/// Runs after a successful init when the previous session left the opened flag at 1. The flag
	/// is cleared before the alert is shown, so recovery is offered once even if the player never
	/// taps OK. A stored amount of zero or less, including a missing key, falls back to 1000.
	/// </summary>
	private void RecoverAdCrashReward() {
		var adOpenedFlag = PlayerPrefs.GetInt(PLAYER_PREFS_KEY_AD_CRASH);
		if (adOpenedFlag == 1) {
			InfoLog("Reward video ad crash recovery");
			var rewardAmount = PlayerPrefs.GetInt(PLAYER_PREFS_KEY_AD_CRASH_REWARD_AMOUNT);
			// For example, a stored 0 gives an alert and grant of 1000, while a stored 75 gives
			// 75.
			rewardAmount = rewardAmount <= 0 ? 1000 : rewardAmount;
			SetAdCrashRecoverFlag(0);
			GenericDialog.Inst.Alert(Text.Inst[this.adViewConfirmTitle], string.Format(Text.Inst[this.adViewConfirmMsg], rewardAmount), Text.Inst["ok"], delegate() {
				// The placement passed here is the supersonic label, not the stored placement, so
				// the coin adjustment records that as its source.
				RewardCoins(ANALYTIC_UI_DATA_EVENT2_SUPERSONIC, rewardAmount, AdFlowType.ADRECOVERY);
			});
			RecordAdWatched(PlayerPrefs.GetString(PLAYER_PREFS_KEY_AD_CRASH_PLACEMENT));
			DebugLog("Recording Analytic:{0}", ANALYTIC_UI_DATA_EVENT_AD_RECOVERY);
			TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_AD_RECOVERY, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC);
		} else {
			DebugLog("Reward video ad crash recovery not needed");
		}
	}

	/// <summary>
	/// Saved immediately so the value survives a crash that follows.
	/// </summary>
	private void SetAdCrashRecoverFlag(int val) {
		DebugLog("SetAdCrashRecoverFlag with: {0}", val);
		PlayerPrefs.SetInt(PLAYER_PREFS_KEY_AD_CRASH, val);
		PlayerPrefs.Save();
		DebugLog("SetAdCrashRecoverFlag done");
	}

	/// <summary>
	/// Returns this so the flows can chain calls. Saves at once so the values are on disk before
	/// the ad opens.
	/// </summary>
	private SSRewardVideoMgr StoreAdDetailsIncaseOfRecovery(int rewardAmount, string placement) {
		PlayerPrefs.SetInt(PLAYER_PREFS_KEY_AD_CRASH_REWARD_AMOUNT, rewardAmount);
		PlayerPrefs.SetString(PLAYER_PREFS_KEY_AD_CRASH_PLACEMENT, placement);
		PlayerPrefs.Save();
		return this;
	}

	private IEnumerator ButtonInteractivityFlow() {
		ToggleAllButtons(false);
		yield return 4.0f;
		ToggleAllButtons(true);
	}

	/// <summary>
	/// Short-circuits: when the limit denies the user, availability is not checked, so only the
	/// ad_limited reason is logged.
	/// </summary>
	public bool IsUserAllowedAndIsAdAvailable(string placement) {
		return IsUserAllowedToWatchAd(placement) && IsSupersonicAdAvailable(placement);
	}

	/// <summary>
	/// Without an AdVideo instance, the user is treated as not allowed.
	/// </summary>
	public bool IsUserAllowedToWatchAd(string placement, bool recordAnalytic = true) {
		if (recordAnalytic) {
			RecordRequestAnalytic(placement);
		}
		var isUserAllowed = false;
		if (AdVideo.Inst) {
			isUserAllowed = AdVideo.Inst.IsUserUnderAdLimit();
			if (!isUserAllowed) {
				if (recordAnalytic) {
					RecordAdUnavailableAnalytic("ad_limited", placement);
				}
			}
		} else if(recordAnalytic) {
			RecordAdUnavailableAnalytic("ad_limited_instance_not_available", placement);
		}
		return isUserAllowed;
	}

	/// <summary>
	/// Checks in order: init, then inventory, then network reachability when the manager enables
	/// that check. When recordAnalytic is true, it records the first failing reason as an
	/// unavailable analytic. Any failure returns false.
	/// </summary>
	public bool IsSupersonicAdAvailable(string placement, bool recordAnalytic = true) {
		bool available = false;
		if (IsSSRewardVidoeMgrInitialized) {
			available = this.rewardedVideoAvailability;
			if (available) {
				if (SupersonicManager.Inst.internetReachabilityCheck) {
					available = Application.internetReachability != NetworkReachability.NotReachable;
					DebugLog("Application.internetReachability was:{0}", available);
					if (!available) {
						if (recordAnalytic) {
							RecordAdUnavailableAnalytic("network_unavailable", placement);
						}
					}
				} else {
					DebugLog("Application.internetReachability skipped");
				}
			} else {
				if (recordAnalytic) {
					RecordAdUnavailableAnalytic("inventory_unavailable", placement);
				}
			}
		} else {
			if (recordAnalytic) {
				RecordAdUnavailableAnalytic("supersonic_not_initialized", placement);
			}
		}
		return available;
	}


	/// <summary>
	/// Shows nothing when no dialog instance exists; the callers still continue down their false or
	/// payout paths.
	/// </summary>
	private void ShowAdUnavailable() {
		if (!GenericDialog.Inst) {
			return;
		}
		var msg = Text.Inst[ "ad_unavailable_msg"  ];
		GenericDialog.Inst.Alert( "sorry", msg, "OK", null );
	}

	private SSRewardVideoMgr RecordRequestAnalytic(string placement) {
		DebugLog("Recording Analytic:{0}, placement:{1}", ANALYTIC_UI_DATA_EVENT_AD_REQUEST, placement);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_AD_REQUEST, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC, placement);
		return this;
	}

	private SSRewardVideoMgr RecordAdUnavailableAnalytic(string reason, string placement) {
		DebugLog("Recording Analytic:{0}, placement:{1}, reason:{2}", ANALYTIC_UI_DATA_EVENT_UNAVAILABLE, placement, reason);
		// The reason goes in the slot where the other events put the supersonic label.
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_UNAVAILABLE, reason, placement);
		return this;
	}

	private SSRewardVideoMgr ToggleUIButtonsOff() {
		DebugLog("ToggleUIButtonsOff called");
		ToggleAllButtons(false);
		return this;
	}

	/// <summary>
	/// Arms shared state before calling the SDK: the continuation, cleared event flags and the
	/// placement. Clearing the flags here stops leftover events from a previous ad from finishing
	/// this flow early. A null callback becomes a no-op so CheckAndProcessForRewardFlow can always
	/// invoke it.
	/// </summary>
	private void PlayVideo_Async(string placement, System.Action callback) {
		DebugLog("PlayVideo_Async called");
		callback = callback ?? Noop();
		this.postSupersonicAdClosedCallback = callback;
		adOpenendEventFired = false;
		adClosedEventFired = false;
		adRewardEventFired = false;
		placementAdPlaying = placement;
		DebugLog("Recording Analytic:{0}, placement:{1}", ANALYTIC_UI_DATA_EVENT_AD_SHOW, placement);
		TripeaksAnalyticsV2.SendUIEvent(ANALYTIC_UI_NAME, ANALYTIC_UI_DATA_EVENT_AD_SHOW, ANALYTIC_UI_DATA_EVENT2_SUPERSONIC, placement);
		InfoLog("Calling Supersonic.Agent.showRewardedVideo async with placement:{0}", placement);
		Supersonic.Agent.showRewardedVideo(placement);
	}

	/// <summary>
	/// Shows the reward alert with the amount formatted into the localized message; callback runs
	/// when OK is tapped.
	/// </summary>
	private void ShowFinalDialog_Async(int rewardAmount, System.Action callback) {
		DebugLog("ShowFinalDialog_Async called");
		callback = callback ?? Noop();
		DebugLog("Calling dialog async");
		GenericDialog.Inst.Alert(Text.Inst[this.adViewConfirmTitle], string.Format(Text.Inst[this.adViewConfirmMsg], rewardAmount), Text.Inst[ "ok"  ], delegate() {
			callback();
		});

	}

	/// <summary>
	/// callback receives the dialog's confirm result; in the loop flows, true starts another ad.
	/// </summary>
	private void ShowOptInForAnotherVideoDialog_Async(int rewardAmount, System.Action<bool> callback) {
		GenericDialog.Inst.Confirm(Text.Inst[this.adViewConfirmTitle], string.Format(Text.Inst[this.adLoopConfirmMsg], rewardAmount), Text.Inst[this.adLoopConfirmButtonMsg], " OK ", delegate(bool confirmed) {
			callback(confirmed);
		});
	}

	private void ShowOptInForAnotherGamificationVideoDialog_Async(int rewardAmountJustReceived, int nextRewardAmount, System.Action<bool> callback) {
		GenericDialog.Inst.Confirm(Text.Inst[this.adViewConfirmTitle], string.Format("You just won {0:n0} coins, watch again for another: {1}", rewardAmountJustReceived, nextRewardAmount), Text.Inst[this.adLoopConfirmButtonMsg], " OK ", delegate(bool confirmed) {
			callback(confirmed);
		});
	}

	private SSRewardVideoMgr ToggleUIButtonsOn() {
		DebugLog("ToggleUIButtonsOn called");
		ToggleAllButtons(true);
		return this;
	}

	/// <summary>
	/// Hands RewardCoinsRoutine to UpdateMgr's StartSequence; the routine yields 0.35f before
	/// granting the coins.
	/// </summary>
	private void RewardUser_Async(string placement, int amount, AdFlowType flowType) {
		DebugLog("RewardUser_Async called for placement:{0}, with amount of: {1}", placement, amount.ToString());
		UpdateMgr.Inst.StartSequence(RewardCoinsRoutine (placement, amount, flowType));
	}

	private IEnumerator RewardCoinsRoutine(string type, int amount, AdFlowType flowType) {
		yield return 0.35f;
		RewardCoins (type, amount, flowType);
	}

	/// <summary>
	/// Plays the coin flyover chosen by flowType: the generic dialog flyover for ADPOP, DAILYINBOX,
	/// ADRECOVERY and NORMAL, or the free-coins screen's flyover for ADLOOP. It then adds amount to
	/// the player's coins, tagged ad_video_rewards with placement as the source.
	/// </summary>
	private void RewardCoins(string placement, int amount, AdFlowType flowType) {
		if (flowType == AdFlowType.ADPOP || flowType == AdFlowType.DAILYINBOX || flowType == AdFlowType.ADRECOVERY || flowType == AdFlowType.NORMAL) {
			if (GenericDialog.Inst.genericDialogFlyover != null) {
				GenericDialog.Inst.genericDialogFlyover.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText, true);
			}
		}
		else if (flowType == AdFlowType.ADLOOP) {
			FreeCoinsUIController.Inst.adVideoFlyOver.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText, true);
		}
		PlayerData.GetPlayerData().ChangeCoins(amount, new PlayerData.TokenAdjustInfo("ad_video_rewards", placement, string.Empty, string.Empty, 0));
		DebugLog("Supersonic RewardVideo Finished Playing And Rewarded, for placement:{0}, amount:{1} ", placement, amount.ToString());
	}

	/// <summary>
	/// Fallback for null callbacks, so they can be invoked without null checks.
	/// </summary>
	private System.Action Noop() {
		return delegate() {
			DebugLog("Noop");
		};
	}

	private System.Action<bool> NoopBool() {
		return delegate(bool var) {
			DebugLog("Noop2");
		};
	}

	public void DebugLog(string msg, params object[] formatter) {
	}
	public void InfoLog(string msg, params object[] formatter) {
		AdLogger.Inst.InfoLog("SSRewardVideoMgr", msg, formatter);
	}
	public void ErrorLog(string msg, System.Exception ex = null, params object[] formatter) {
		AdLogger.Inst.ErrorLog("SSRewardVideoMgr", msg, ex, formatter);
	}
}
