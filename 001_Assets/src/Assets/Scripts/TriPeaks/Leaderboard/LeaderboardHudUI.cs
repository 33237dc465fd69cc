/*
 * Drives the leaderboard HUD widget through named states of the uiEventStates machine. It shows
 * the player's rank and score, and sends taps to reward claiming, the event-start popup or the
 * full leaderboard. UpdateHudState is the central refresh: it re-reads the current event,
 * refreshes the map and data when the event changes, and picks a state from
 * GetLeaderboardHudState. It then forces "off" while an announcement or a pre-game briefcase is
 * up. InitData fills rank and score from saved rewardable data or the current event's data, and
 * rank pushes arrive through the onRankUpdate subscription held between Awake and OnDestroy.
 */
using Facebook.Unity;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardHudUI : LeaderboardBaseUI
{
    public TextField myRank;
    public TextField myScore;
    public TextField playToRank;
    public TextField redStarMultiText;
    public TextField redStarBtnText;
    public Anim2dPlayer star1;
    public Anim2dPlayer star2;
    public Anim2dPlayer star3;

    /// <summary>
    /// Deactivated from OnEnable whenever the leaderboard feature is disabled.
    /// </summary>
    public Ixviro.V1_0.Activator canvas_wizard;

    /// <summary>
    /// Main HUD state machine; the code moves it between "off", "show", "hide" and "extend".
    /// </summary>
    public EventStates uiEventStates;
    /// <summary>
    /// Event-start popup states; while this is in "show", GetLeaderboardHudState returns "off".
    /// </summary>
    public EventStates eventStartStates;
    /// <summary>
    /// Reward popup states: "show" turns the HUD off, and "display" stops ShowLeaderboardStart from
    /// opening the start popup.
    /// </summary>
    public EventStates rewardStates;
    public EventStates leaderboardStates;
    /// <summary>
    /// If any of these objects is active, ButtonClicked ignores the tap, so a second leaderboard
    /// panel is not opened over one already up.
    /// </summary>
    public GameObject[] leaderboardCanvases;

    public static LeaderboardHudUI Inst;

    /// <summary>
    /// Event last seen while the map was showing; compared by reference with currentEvent to detect
    /// a new event.
    /// </summary>
    private LeaderboardEventStaticData prevEvent;
    

    private void Awake()
    {
        Inst = this;
        base.Awake();
        // Rank pushes from the player DB redraw the rank text directly; OnDestroy removes this
        // handler.
        LeaderboardEventPlayerDB.Inst.onRankUpdate += UpdateRank;
    }

    // Use this for initialization
    void Start()
    {
        base.Start();
        InitData();
    }
        
    private void OnDestroy()
    {
        base.OnDestroy();
        LeaderboardEventPlayerDB.Inst.onRankUpdate -= UpdateRank;
        Inst = null;
    }

    public void InitData()
    {
        // A finished event awaiting its reward takes priority, so its stored score and rank are
        // shown unchanged.
        LeaderboardEventPlayerData savedEventPlayerData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
        if (null != savedEventPlayerData)
        {
            UpdateScore(savedEventPlayerData.score);
            UpdateRank(savedEventPlayerData.rank);
        }
        else
        {
            LeaderboardEventPlayerData latestData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
            if (latestData != null)
            {
                // Stars that the results screen reports as pending, given the red-star booster
                // state and multiplier, are subtracted from the displayed score; with no results
                // screen nothing is subtracted.
                int pendingStars = TriPeaksResults.Inst ? TriPeaksResults.Inst.NumPendingNewStars(latestData.IsRedStarBoosterActive(), TripeaksGlobals.Inst.redstarCfg.rsbMultiplier) : 0; 
                UpdateRank(latestData.rank);
                // Clamped at zero: score 120 with 30 pending shows 90, while score 10 with 30
                // pending shows 0.
                int displayScore = (int)Mathf.Max(latestData.score - pendingStars, 0);
                UpdateScore(displayScore);
            }
            else
            {
                // With no event data at all, rank 0 renders as "unranked" and the score as 0.
                UpdateRank(0);
                UpdateScore(0);
            }
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (!LeaderboardEventStaticDB.Inst.leaderboardEnabled)
        {
            canvas_wizard.DeactivateTarget(null);
            uiEventStates.ChangeStateTo("off");
        }
    }

    /// <summary>
    /// The sender argument is not read.
    /// </summary>
    public void UpdateHudState(Dispatcher sender = null)
    {
        if (LeaderboardEventStaticDB.Inst.leaderboardEnabled == false)
        {
            uiEventStates.ChangeStateTo("off");
            return;
        }

        UpdateCurrentEvent();

        //Update leaderboard reward map when there is new event
        if (prevEvent != currentEvent)
        {
            // prevEvent only advances while the map is visible, so a new event re-runs this block
            // and InitData on each call until the map is showing and has been refreshed.
            if (TriPeaks.Inst.IsMapShowing())
            {
                if ( TriPeaks.Inst.queueCrossPromoCheck == true)
                {
                    CrossPromoMgr.Inst.CheckInstallations();
                    TriPeaks.Inst.queueCrossPromoCheck = false;
                }
                ClubPerkTributeMapUIController clubUI = ClubPerkTributeMapUIController.Inst;
                if (clubUI != null)
                {
                    clubUI.HideAll();
                }
                WorldMapController worldMapController = WorldMapSwitch.Inst.GetActiveWorldMapController();
                if(worldMapController && worldMapController.IsShowing())
                {
                    worldMapController.Refresh();
                }
                else if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing())
                {
                    IslandController.CurrentController.Refresh();
                }
                prevEvent = currentEvent;
            }
            InitData();
        }

        if (ValidEventForHud())
        {
            // An "off" result leaves uiEventStates untouched rather than switching it off, so the
            // current state persists.
            string state = GetLeaderboardHudState();
            if (state != "off")
            {
                uiEventStates.ChangeStateTo(state);
                if (currentEvent != null && leaderboardName != null)
                {
                    // The generic event name uses the fixed title key; any other name is drawn as
                    // localized text.
                    if (currentEvent.eventName == "LEADERBOARD")
                    {
                        leaderboardName.DrawNonLocalizedText("leaderboard_title");
                    }
                    else
                    {
                        leaderboardName.DrawLocalizedText(currentEvent.eventName, false);
                    }
                }
            }
        }
        else
        {
            uiEventStates.ChangeStateTo("off");
        }

        // Runs last so it overrides any state chosen above: the HUD is forced off under an
        // announcement, or while a briefcase is open on the pre-game screen.
        if((AnnouncementController.Inst && AnnouncementController.Inst.IsShowing()) ||
            (NewUICompatibilityHelper.Inst && NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen() &&
            TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing()))
        {
            uiEventStates.ChangeStateTo("off");
        }
    }

    void ShowLeaderboardStart()
    {
        // Skipped while the reward popup is in "display". The start popup opens when the stored
        // "notifiedId" pref differs from this event's id, and that id is then saved.
        if (rewardStates.currentState != "display")
        {
            LeaderboardEventPlayerData newData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
            if (newData != null)
            {
                string notifiedId = PlayerPrefs.GetString("notifiedId");
                if (notifiedId != null)
                {
                    if (notifiedId != newData.eventId)
                    {
                        eventStartStates.ChangeStateTo("show");
                        PlayerPrefs.SetString("notifiedId", newData.eventId);
                    }
                }
                else
                {
                    eventStartStates.ChangeStateTo("show");
                }
            }
            else
            {
                Debug.Log("eventPlayerData is null");
            }
        }
    }

    /// <summary>
    /// A running event, or a finished event that still has rewardable data (rewarded or not),
    /// warrants a HUD.
    /// </summary>
    private bool ValidEventForHud()
    {
        if (currentEvent != null)
        {
            return true;
        }
        LeaderboardEventPlayerData savedEventPlayerData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
        if (null != savedEventPlayerData)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rules in order: "off" with no valid event or while a start or reward popup shows. On the
    /// map, "extend" collapses to "hide" and "off" becomes "show". On the club main screen, "off"
    /// becomes "show". On results with no rewardable data it extends. Anything else returns "off",
    /// which the caller treats as no change.
    /// </summary>
    private string GetLeaderboardHudState()
    {
        if (!ValidEventForHud())
        {
            return "off";
        }
        if (eventStartStates.currentState == "show" || rewardStates.currentState == "show")
        {
            return "off";
        }

        if(TriPeaks.Inst.IsMapShowing())
        {
            if(uiEventStates.currentState == "extend")
            {
                return "hide";
            }
            else if (uiEventStates.currentState == "off")
            {
                return "show";
            }
        }
        if (ClubMainScreenController.IsShowing && uiEventStates.currentState == "off")
        {
            return "show";
        }

        if(TriPeaksResults.Inst != null && TriPeaksResults.Inst.IsShowing())
        {
            var showLeaderboardData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
            if (showLeaderboardData == null)
            {
                return "extend";
            }
        }
        return "off";
    }

    /// <summary>
    /// Positive ranks are drawn as numbers; 0 or below shows the "unranked" text.
    /// </summary>
    public void UpdateRank(int rank)
    {
        if (myRank)
        {
            if (rank > 0)
            {
                myRank.DrawLocalizedText(rank.ToString(), false);
            }
            else
            {
                myRank.DrawNonLocalizedText("unranked");
            }
        }
    }

    public void UpdateScore(long score)
    {
        if (myScore)
        {
            myScore.DrawLocalizedText(score.ToString(), false);
        }
    }

    /// <summary>
    /// An empty canvas list lets the tap through.
    /// </summary>
    public void ButtonClicked(Dispatcher sender)
    {
        bool canShow = true;
        foreach (GameObject go in leaderboardCanvases)
        {
            if (go.activeSelf)
            {
                canShow = false;
            }
        }

        if(canShow)
        {
            LeaderboardEventPlayerData showLeaderboardData = LeaderboardEventPlayerDB.Inst.savedData.GetRewardableEventPlayerData(false);
            // An unclaimed reward wins over everything else: the tap claims it.
            if (showLeaderboardData != null && !showLeaderboardData.rewarded)
            {
                LeaderboardEventPlayerDB.Inst.GiveRewards();
            }
            else if (currentEvent != null)
            {
                if (!TriPeaksActiveGameInfo.Inst.IsGameStarting && !TriPeaks.Inst.IsPlayingGame)
                {
                    // The first tap for a new event opens the start popup, which records the id;
                    // later taps open the leaderboard itself.
                    string notifiedId = PlayerPrefs.GetString("notifiedId");
                    if (currentEvent.eventId != notifiedId)
                    {
                        ShowLeaderboardStart();
                    }
                    else
                    {
                        leaderboardStates.ChangeStateTo("show");
                    }
                }
                else
                {
                    Debug.LogWarning("cannot show leaderboard ui when game is starting or ongoing");
                }
            }
        }
    }

    /// <summary>
    /// Only a visible HUD extends, and DoHide only collapses an extended one, so neither call can
    /// turn on an "off" HUD.
    /// </summary>
    public void DoExtend(Ixviro.V1_0.Dispatcher sender)
    {
        if(uiEventStates.currentState != "off")
        {
            uiEventStates.ChangeStateTo("extend");
        }
    }

    public void DoHide(Ixviro.V1_0.Dispatcher sender)
    {
        if(uiEventStates.currentState == "extend")
        {
            uiEventStates.ChangeStateTo("hide");
        }
    }
}
