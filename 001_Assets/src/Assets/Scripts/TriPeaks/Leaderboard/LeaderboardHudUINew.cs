/*
 * Newer leaderboard HUD built on UIBaseController: a button showing rank, score and time left,
 * shown or hidden through Show and Hide rather than a state machine. UpdateHudState decides
 * visibility from the feature and sync flags, the current event, any unclaimed reward and which
 * screen is up. InitData fills rank and score and reruns on every onRankUpdate. Show and Hide
 * raise onShow and onHide, and OnTransitionBegin and OnTransitionEnd bracket transitions,
 * disabling input in between. Inst holds the first live instance, and LoadAndCall runs an action
 * against it through PrefabInstance.UseType.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UIBaseController = Ixviro.V1_1.UIBaseController;
using BetterButton = Ixviro.V1_1.BetterButton;
using PrefabInstance = Ixviro.V1_1.PrefabInstance;

public class LeaderboardHudUINew : UIBaseController
{
    /// <summary>
    /// Root object of the button; Show activates it, and UpdateHudState checks it before each Hide
    /// call.
    /// </summary>
    public GameObject leaderboardHudButtonGO;
    public UnityEngine.UI.Text myRank;
    public UnityEngine.UI.Text myScore;
    public UnityEngine.UI.Text timeRemainingText;
    public UnityEngine.UI.Text timeRemainingSuffix;
    public BetterButton leaderboardHudButton;
    public BetterButton rsbHudButton;

    public static LeaderboardHudUINew Inst;

    /// <summary>
    /// Raised on each Show that passes its checks and on every Hide call.
    /// </summary>
    public event Action onShow;
    public event Action onHide;
    public event Action onTransitionBegin;
    public event Action onTransitionEnd;

    /// <summary>
    /// Refreshed by UpdateCurrentEvent; null when there is no current event player data.
    /// </summary>
    protected LeaderboardEventStaticData currentEvent;
    /// <summary>
    /// Compared by reference with currentEvent in UpdateHudState to detect a new event.
    /// </summary>
    private LeaderboardEventStaticData prevEvent;

    /// <summary>
    /// Passes Inst to the action through PrefabInstance.UseType, with Inst as the instance getter;
    /// callOnFailure and activityIndicator are forwarded unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<LeaderboardHudUINew> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<LeaderboardHudUINew>(() =>
        {
            return Inst;
        }, () =>
        {
            action(Inst);
        }, callOnFailure, activityIndicator);
    }

    void Start()
    {
        // The event is loaded first because UpdateTimerText reads currentEvent.
        UpdateCurrentEvent();
        UpdateTimerText();
    }

    void Awake()
    {
        // Only the first instance claims Inst; OnDestroy releases it only if this is that
        // instance.
        if (Inst == null)
        {
            Inst = this;
        }
        // The canvas renders through the main camera.
        this.GetComponent<Canvas>().worldCamera = Camera.main;
        LeaderboardEventPlayerDB.Inst.onRankUpdate += UpdateData;
    }

    void OnDestroy()
    {
        LeaderboardEventPlayerDB.Inst.onRankUpdate -= UpdateData;
        if (Inst == this)
        {
            Inst = null;
        }
    }

    /// <summary>
    /// The pushed rank is ignored; rank and score are both reloaded from the player DB.
    /// </summary>
    void UpdateData(int rank)
    {
        InitData();
    }

    public void InitData()
    {
        LeaderboardEventPlayerData showLeaderboardData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
        if (showLeaderboardData != null)
        {
            UpdateRank(showLeaderboardData.rank);
            UpdateScore(showLeaderboardData.score);
        }
        else
        {
            LeaderboardEventPlayerData latestData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
            if (latestData != null)
            {
                // Pending results-screen stars are subtracted and the result is clamped at zero:
                // score 50 with 20 pending shows 30, and with 80 pending shows 0.
                int pendingStars = TriPeaksResults.Inst ? TriPeaksResults.Inst.NumPendingNewStars(latestData.IsRedStarBoosterActive(), TripeaksGlobals.Inst.redstarCfg.rsbMultiplier) : 0; 
                UpdateRank(latestData.rank);
                UpdateScore((int)Mathf.Max(latestData.score - pendingStars, 0));
            }
            else
            {
                // Rank 0 renders as the "unranked" text.
                UpdateRank(0);
                UpdateScore(0);
            }
        }
    }

    public void UpdateHudState()
    {
        // A disabled feature or an unsynced leaderboard hides the button. Hide is only called
        // while the button object is active, so onHide is not raised again on every call.
        if (!LeaderboardEventStaticDB.Inst.leaderboardEnabled || !GAENetworkUtil.Inst.IsLeaderboardSynced)
        {
            if(leaderboardHudButtonGO != null && leaderboardHudButtonGO.activeSelf) Hide();
            return;
        }

        UpdateCurrentEvent();

        // Update leaderboard reward map when there is new event
        if (prevEvent != currentEvent)
        {
            // prevEvent advances only while the map is showing, so a new event re-runs InitData on
            // each call until the map has been refreshed.
            if (TriPeaks.Inst.IsMapShowing())
            {
                if (TriPeaks.Inst.queueCrossPromoCheck == true)
                {
                    CrossPromoMgr.Inst.CheckInstallations();
                    TriPeaks.Inst.queueCrossPromoCheck = false;
                }
                ClubPerkTributeMapUIController clubUI = ClubPerkTributeMapUIController.Inst;
                if (clubUI != null)
                {
                    clubUI.HideAll();
                }
                if (WorldMapSwitch.Inst && WorldMapSwitch.Inst.GetActiveWorldMapController() != null && WorldMapSwitch.Inst.GetActiveWorldMapController().IsShowing())
                {
                    WorldMapSwitch.Inst.GetActiveWorldMapController().Refresh();
                }
                else if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing())
                {
                    IslandController.CurrentController.Refresh();
                }
                prevEvent = currentEvent;
            }

            InitData();
        }

        // A running event or an unclaimed reward makes the HUD eligible. It then shows on the map
        // outside the club screen, on pre-game or on results, and hides whenever the treasure
        // shrine is showing.
        if (ValidEventForHud() || PendingLeaderboardReward())
        {
            if(TreasureShrineUIController.Inst == null || !TreasureShrineUIController.Inst.IsShowing()) 
            { 
                if( ( TriPeaks.Inst.IsMapShowing() && !ClubMainScreenController.IsShowing ) || 
                    ( TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing() ) ||
                    ( TriPeaksResults.Inst != null && TriPeaksResults.Inst.IsShowing() ) )
                {
                    Show();
                }
                else
                {
                    if(leaderboardHudButtonGO != null && leaderboardHudButtonGO.activeSelf) Hide();
                }
            }
            else
            {
                if(leaderboardHudButtonGO != null && leaderboardHudButtonGO.activeSelf) Hide();
            }
        }
        else
        {
            if(leaderboardHudButtonGO != null && leaderboardHudButtonGO.activeSelf) Hide();
        }
    }

    /// <summary>
    /// Unlike LeaderboardHudUI, a finished event counts here only while its reward is unclaimed.
    /// </summary>
    bool ValidEventForHud()
    {
        if (currentEvent != null)
        {
            return true;
        }
        LeaderboardEventPlayerData savedEventPlayerData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
        if (null != savedEventPlayerData && !savedEventPlayerData.rewarded)
        {
            return true;
        }
        return false;
    }

    public override void Show()
    {
        // If it's in a transition, end that transition instead of showing
            // Notes: inTransitioning will be hooked with Transition Sm event. We need to End it because we don't want to lose control 
            // over the UIManager if the transition doesn't finish correctly
        if (inTransitioning)
        {
            OnTransitionEnd();
            return;
        }
        
        // With no valid event Show does nothing, and onShow is not raised.
        if ( ValidEventForHud() )
        {
            if(leaderboardHudButtonGO != null && !leaderboardHudButtonGO.activeSelf) leaderboardHudButtonGO.SetActive(true);
            WaitShow();
            if(onShow != null) onShow();
        }
    }

    public override void Hide()
    {
        // base.Hide runs only when the panel is active in the hierarchy, but onHide is raised
        // either way.
        if(panel.activeInHierarchy) base.Hide();
        if(onHide != null) onHide();
    }

    /// <summary>
    /// The Raycaster is disabled during a transition so taps cannot reach the HUD. OnTransitionEnd
    /// re-enables it, and Show calls OnTransitionEnd if a transition is still open.
    /// </summary>
    public void OnTransitionBegin()
    {
        inTransitioning = true;
        if (Raycaster != null) Raycaster.enabled = false;
        if(onTransitionBegin != null) onTransitionBegin();
    }

    public void OnTransitionEnd()
    {
        inTransitioning = false;
        if (Raycaster != null) Raycaster.enabled = true;
        if(onTransitionEnd != null) onTransitionEnd();
    }

    /// <summary>
    /// Claiming comes first: an unclaimed reward is granted on tap. Otherwise, outside a game, a
    /// new event opens the start popup and an already-seen one opens the leaderboard through
    /// TriPeaks' state machine.
    /// </summary>
    public void ButtonClicked()
    {
        TripeaksAnalyticsV2.SendUIEvent("leaderboard", "hud_clicked");

        LeaderboardEventPlayerData showLeaderboardData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
        if (showLeaderboardData != null && !showLeaderboardData.rewarded)
        {
            LeaderboardEventPlayerDB.Inst.GiveRewards();
        }
        else if (currentEvent != null)
        {
            if (!TriPeaksActiveGameInfo.Inst.IsGameStarting && !TriPeaks.Inst.IsPlayingGame)
            {
                string notifiedId = PlayerPrefs.GetString("notifiedId");
                if (currentEvent.eventId != notifiedId)
                {
                    ShowLeaderboardStart();
                }
                else
                {
                    TriPeaks.Inst.leaderboardEventStates.ChangeStateTo("show");
                }
            }
            else
            {
                Debug.LogWarning("cannot show leaderboard ui when game is starting or ongoing");
            }
        }
    }
    
    public void UpdateRank(int rank)
    {
        if (myRank)
        {
            if (rank > 0)
            {
                // Group separators follow the current culture, e.g. 1234 becomes "# 1,234" where
                // the separator is a comma.
                myRank.text = string.Format("# {0:n0}", rank);
            }
            else
            {
                // Zero or negative ranks show the translated "unranked" text.
                myRank.text = Text.Inst.TranslateIfContains("unranked");
            }    
        }
    }

    public void UpdateScore(long score)
    {
        if (myScore)
        {
            myScore.text = score.ToString();
        }
    }

    /// <summary>
    /// currentEvent becomes null when GetOrCreateCurrentEventPlayerData returns null.
    /// </summary>
    public void UpdateCurrentEvent()
    {
        LeaderboardEventPlayerData newData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
        if (newData == null)
        {
            currentEvent = null;
        }
        else
        {
            currentEvent = newData.GetEventData();
        }
    }

    public void UpdateTimerText()
    {
        // Skipped while the HUD is inactive, so the text is only current after a call made while
        // it is active.
        if ( !this.isActiveAndEnabled ) return;
        if(LeaderboardEventPlayerDB.Inst != null && LeaderboardEventPlayerDB.Inst.savedData != null)
        {
            LeaderboardEventPlayerData showLeaderboardData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
            // An unclaimed reward replaces the countdown with the literal "Claim" and "Reward"
            // labels.
            if (showLeaderboardData != null && !showLeaderboardData.rewarded)
            {
                timeRemainingText.text = "Claim";
                if(timeRemainingSuffix) timeRemainingSuffix.text = "Reward";
                return;
            }
        }
        if (currentEvent != null)
        {
            // The remaining time is formatted by TimeUtils.GetTimeString and followed by the
            // translated "leaderboard_remaining" suffix.
            TimeSpan remainingTime = currentEvent.GetTimeRemaining();
            string timeText = TimeUtils.GetTimeString(remainingTime);
            if (timeRemainingText != null)
            {
                timeRemainingText.text = timeText;
                if (timeRemainingSuffix != null)
                {
                    timeRemainingSuffix.text = Text.Inst.TranslateIfContains("leaderboard_remaining");
                }
            }
        }
    }

    /// <summary>
    /// Same rule as the older HUD: the start popup opens when the stored "notifiedId" differs from
    /// this event's id, which is then saved. Nothing opens while the reward popup is in "display".
    /// </summary>
    void ShowLeaderboardStart()
    {
        if (NewUICompatibilityHelper.Inst.leaderboardRewardES.currentState != "display")
        {
            LeaderboardEventPlayerData newData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
            if (newData != null)
            {
                string notifiedId = PlayerPrefs.GetString("notifiedId");
                if (notifiedId != null)
                {
                    if (notifiedId != newData.eventId)
                    {
                        NewUICompatibilityHelper.Inst.leaderboardEventStartES.ChangeStateTo("show");
                        PlayerPrefs.SetString("notifiedId", newData.eventId);
                    }
                }
                else
                {
                    NewUICompatibilityHelper.Inst.leaderboardEventStartES.ChangeStateTo("show");
                }
            }
            else
            {
                Debug.Log("eventPlayerData is null");
            }
        }
    }

    /// <summary>
    /// True only for rewardable data that has not been rewarded yet.
    /// </summary>
    private bool PendingLeaderboardReward()
    {
        LeaderboardEventPlayerData showLeaderboardData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
        return showLeaderboardData != null && !showLeaderboardData.rewarded; 
    }
}
