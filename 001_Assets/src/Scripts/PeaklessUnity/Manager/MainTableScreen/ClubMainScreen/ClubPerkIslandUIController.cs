/*
 * Drives the club perk island screen: a scrollable list of perk meters, a volcano with its meter,
 * event countdowns, a tribute button and a series of first-time Pele dialogs. The first instance
 * becomes the static Inst and subscribes to perk sync and volcano timer events, which call
 * RefreshFromServer or update the countdown labels. A show calls RefreshFromServer, which loads
 * the player's member record, then the club's perks, then the member list, storing curPerks and
 * curMembers and redrawing through UpdatePerkInfo. UpdatePerkInfo either draws fake FTUE data or
 * counts member help per perk and passes it to SetupPerkAndVolcano. On hide, the club main screen
 * is shown again unless hideCfg turns that off, as the tribute trip does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class ClubPerkIslandUIController : Ixviro.V1_1.UIBaseController {
    /// <summary>
    /// Options for the next hide: whether the club main screen is shown again when this panel
    /// starts hiding, and which context object that screen gets as its override. It is cleared to
    /// null after each hide finishes or is interrupted.
    /// </summary>
    public class HideCfg
    {
        public object mainScreenOverridenFromContext;
        public bool showMainScreen = true;
    }

    /// <summary>
    /// Analytics location passed with each FTUE Pele dialog shown from this controller.
    /// </summary>
    private string ftue_analytics_location = "perk_main";

    /// <summary>
    /// Set in Awake by the first controller only, and cleared in OnDestroy only by that same
    /// controller; the static helpers reach the panel through it.
    /// </summary>
    public static ClubPerkIslandUIController Inst;

    // members
    public GameObject scrollViewRootNode;
    public ScrollRect scrollRect;
    public GameObject loadingGO;
    public GameObject listItemPrefab; 
    public GameObject nextEventCountdownGo; // The nextEvent countdown object to set active when need show
    public GameObject curEventCountdownGo; // The curEvent countdown object to set active when need show
    public UnityEngine.UI.Text nextEventDescTextUI; // planned event part
    public UnityEngine.UI.Text nextEventCountdownTextUI; // planned event part
    public UnityEngine.UI.Text curEventCountdownTextUI; // the timer for current event end
    public UnityEngine.UI.Text curEventCountdownLabelUI; // the label for event end, represent a text like "expires in"
    public GameObject lavaGO;
    public GameObject tributeButtonLocGo;
    public AudioMixerSnapshot volcanoInSnapshot;
    public AudioMixerSnapshot volcanoOutSnapshot;

    [SerializeField] public ClubPerkTreasureButtonController perkTreasureBtn;

    public HideCfg hideCfg;

    public GameObject volcanoProgressGo;
    public GameObject volcanoGo;
    public VolcanoUI volcanoUI;

    /// <summary>
    /// Latest perks data, set by sync events and by RefreshFromServer. It is nulled when a refresh
    /// starts, so UpdatePerkInfo draws the empty state until new data arrives.
    /// </summary>
    private ClubPerksModel curPerks;
    /// <summary>
    /// One list item per perk, at the same index as the perk in perksInfo. SetupPerkAndVolcano
    /// resizes it, and UpdatePerkInfo destroys and nulls it when data is missing.
    /// </summary>
    private ClubPerkListItem[] perkListItems;
    /// <summary>
    /// Members whose helpPerkId values give the help counts; null while a refresh is running.
    /// </summary>
    private ClubMemberModel[] curMembers;
    private ClubPerkTributeButtonController tributeButton;

    /// <summary>
    /// True from the start of a show until the first full setup. It lets the perk meters animate
    /// and triggers the one-time scroll to the player's perk, then SetupPerkAndVolcano clears it.
    /// </summary>
    private bool firstTimeLoading;

    // ftue fake data
    private CoroutineHandle perkAnimCo;
    /// <summary>
    /// These handles stop the same FTUE animation from starting twice; each completion callback
    /// clears its own handle.
    /// </summary>
    private CoroutineHandle volcanoAnimCo;
    private CoroutineHandle volcanoDownAnimCo;
    /// <summary>
    /// A deep copy of the configured fake FTUE data, made the first time it is needed, so the
    /// animations can change its progress and meter values without touching the configured source.
    /// </summary>
    private PerkFtueCfgDB.PerkFtueFakeData ftueFakeData;

    public static bool IsShowing
    {
        // False when no instance exists; otherwise it reflects whether the panel GameObject is
        // active, not whether the show animation has finished.
        get {if (Inst == null) return false; return Inst.panel.activeSelf;}
    }
    //make sure result ClubPerkIslandUIController is not null before using it
    public static void LoadAndCall(Delegates.Action<ClubPerkIslandUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        // The first lambda lets the loader check for an existing instance. The second reads Inst
        // only when the loader calls back, so the action gets whatever instance exists at that
        // moment.
        Ixviro.V1_1.PrefabInstance.UseType<ClubPerkIslandUIController>(
            () => { return Inst; },
            () => { action(Inst); }, callOnFailure, activityIndicator
        );
    }

    /// <summary>
    /// Coroutine form of LoadAndCall. It polls each frame until the load callback has run, then
    /// yields the action's result as its last value, so an enclosing sequence can wait on the
    /// handle the action returns.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubPerkIslandUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;
        Ixviro.V1_1.PrefabInstance.UseType<ClubPerkIslandUIController>(
            () => { return Inst; },
            () => { 
                loaded = true;
                if (Inst || callOnFailure) {
                    result = action(Inst);
                }
            }, true, activityIndicator
        );

        while (!loaded) { 
            yield return null;
        }
        // Stays null when the action did not run.
        yield return result;
    }


    /// <summary>
    /// Only the first instance subscribes to perk sync. A later duplicate destroys this component,
    /// not its GameObject, and logs a warning.
    /// </summary>
    private void Awake() {
        if (Inst == null) {
            Inst = this;
            ClubsOperationManager.Inst.onClubPerksSynced += OnPerkSynced;
        }
        else {
            Destroy(this);
            TPL.Warn("Duplicated perk island UI controller", TPL.Topic.CLUBS);
        }
    }

    // Use this for initialization   
    private  void  Start () {
        // Both event end and next-event start trigger a full server refresh. The no-event phase
        // shows the waiting text, and the two tick events update the countdown labels.
        ClubPerkVolcanoTimer.Inst.onCurEventEnd += OnCurEventEnd;
        ClubPerkVolcanoTimer.Inst.onNextEventStart += RefreshFromServer;
        ClubPerkVolcanoTimer.Inst.onNoCurAndNextEvent += SetNoEventMsg;
        ClubPerkVolcanoTimer.Inst.onNextEventPlanned += UpdateNextTimer;
        ClubPerkVolcanoTimer.Inst.onCurEventOngoing += UpdateCurTimer;

        curEventCountdownLabelUI.text = Text.Inst.TranslateIfContains("perks_expire_in");

        Canvas canvas = GetComponent<Canvas>();
        // The canvas renders with the main camera; a GameObject without a Canvas is left
        // unchanged.
        if (canvas != null) canvas.worldCamera = Camera.main;

        // Finding the tribute button waits a frame, inside a sequence tied to this GameObject.
        UpdateMgr.Inst.StartSequence(gameObject, DoDelayFindTributeButton());
    }
    
    /// <summary>
    /// Waits one frame, then finds the tribute controller under its location object, sets its
    /// context to the perk main screen and refreshes its state. The location object stays hidden
    /// while no perks are loaded or the volcano is not ignited; SetupPerkAndVolcano later sets it
    /// from IsVolcanoIgnited. This also runs after a paid tribute refresh.
    /// </summary>
    IEnumerator DoDelayFindTributeButton() {
      yield return null;

      // find Tribute Button go
      if (tributeButtonLocGo != null) {
          tributeButton = tributeButtonLocGo.FastGetComponentInChildren<ClubPerkTributeButtonController>();
      }
      if (tributeButton != null) {
          tributeButton.context = ClubPerkTributeButtonController.CONTEXT_PERK_MAIN;
          tributeButton.RefreshButtonState();
      }
      if (curPerks == null || !curPerks.IsVolcanoIgnited) {
          tributeButtonLocGo.SetActive(false);
      }
        }
    
        /// <summary>
        /// Only the registered instance unsubscribes and clears Inst, so destroying a duplicate
        /// leaves the live instance's hooks in place. The timer may already be gone at teardown,
        /// hence its check.
        /// </summary>
        private void OnDestroy() {
            if (Inst == this) {
                ClubsOperationManager.Inst.onClubPerksSynced -= OnPerkSynced;
                if (ClubPerkVolcanoTimer.Inst) {
                    ClubPerkVolcanoTimer.Inst.onCurEventEnd -= OnCurEventEnd;
                    ClubPerkVolcanoTimer.Inst.onNextEventStart -= RefreshFromServer;
                    ClubPerkVolcanoTimer.Inst.onNoCurAndNextEvent -= SetNoEventMsg;
                    ClubPerkVolcanoTimer.Inst.onNextEventPlanned -= UpdateNextTimer;
                    ClubPerkVolcanoTimer.Inst.onCurEventOngoing -= UpdateCurTimer;
                }
                Inst = null;
            }
        }

                /// <summary>
                /// Idle means the panel is active and animator layer 0 is in the configured idle
                /// state or in one of the two extra idle states. FTUE dialogs wait for this before
                /// they appear.
                /// </summary>
                public override bool IsAlreadyIdle {
        get {
            if (!panel.activeSelf) {
                return false;
            }
            AnimatorStateInfo state = PanelAnimator.GetCurrentAnimatorStateInfo(0);
            return state.IsName(showCfg.idleAnimName) || state.IsName("idle_eruption") || state.IsName("idle_alert");
        }
    }

    /// <summary>
    /// Looks up the player's club first. On error, an alert shows and the panel is not loaded; on
    /// success, the panel is loaded and its announcement show sequence starts.
    /// </summary>
    public static void ShowFromAnnouncement()
    {
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (ClubModel club, ClubsOperationError error) =>
        {
            if (error != null)
            {
                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
            }
            else
            {
                LoadAndCall((ClubPerkIslandUIController uiController) =>
                {
                    UpdateMgr.Inst.StartSequence(uiController.DoShowFromAnnouncement());
                });
            }
        });
    }

    /// <summary>
    /// Hides other main-table UI and switches the music before showing, then waits for the show to
    /// finish before hiding the map context.
    /// </summary>
    private IEnumerator DoShowFromAnnouncement() {
        if (NewUICompatibilityHelper.Inst.IsFreeCoinPanelShowing) {
            NewUICompatibilityHelper.Inst.HideFreeCoinPanel();
        }
        if (NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen()) {
            NewUICompatibilityHelper.Inst.CloseAllBriefcases();
        }
        NewUICompatibilityHelper.Inst.HideExpertLevelButton(null);
        Jukebox.Inst.PlayMusic("Music_happyDays", 0.5f);
        SeasonalController.Inst.ClearFX();
        TriPeaksDeco.Inst.HideDeco();
        ClubHudButtonController.Inst.Hide();
        WorldSelectorButtonController.Inst.Hide();

        yield return WaitShow();

        // hide world map if visible
        WorldMapController worldMapCtrl = WorldMapSwitch.Inst.GetActiveWorldMapController();
        if (worldMapCtrl != null && worldMapCtrl.IsShowing()) {
            worldMapCtrl.Hide(true);
            if (hideCfg == null) {
                hideCfg = new HideCfg();
            }
            hideCfg.mainScreenOverridenFromContext = worldMapCtrl;
        }
        else {
            IslandController islandCtrl = IslandController.CurrentController;
            if (islandCtrl != null && islandCtrl.IsShowing()) {
                islandCtrl.Hide();
                if (hideCfg == null) {
                    hideCfg = new HideCfg();
                }
                hideCfg.mainScreenOverridenFromContext = islandCtrl;
            }
        }
    }

    /// <summary>
    /// The back button stays paused during the show animation and resumes in OnDidFinishShow or
    /// OnInterruptShow. firstTimeLoading is set before RefreshFromServer so the first setup can
    /// animate and scroll.
    /// </summary>
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        HardwareEventsUtils.PauseBackBtn();
        lavaGO.SetActive(true);
        volcanoInSnapshot.TransitionTo(0.5f);

        firstTimeLoading = true;
        RefreshFromServer();
    }

    protected override void OnInterruptShow() {
        base.OnInterruptShow();

        // Clearing the flag stops a later setup from animating or scrolling as if the panel had
        // just opened.
        firstTimeLoading = false;
        // prevent Pele to show up after some other UI popup, while context switch
        if (PeleDialogUIController.Inst != null) {
            PeleDialogUIController.Inst.Hide();
        }

        HardwareEventsUtils.ResumeBackBtn();
    }

    protected override void OnDidFinishShow() {
        base.OnDidFinishShow();

        // Once the panel is fully shown, the club main screen is hidden without loading clouds and
        // keeps its precontext, so OnDidStartHide can bring it back.
        ClubMainScreenController.SafeHide(new ClubMainScreenController.HideCfg {
            needLoadingClouds = false,
            exitAndClearPrecontext = false,
        });

        HardwareEventsUtils.ResumeBackBtn();
        // The back button hides this panel. OnDidFinishHide unregisters the same key and handler.
        HardwareEventsUtils.RegisterBackBtnEvent("PopoutDialogMgr", Hide);

        // Reads cached perks without a network call. With no perks, the event id stays null and no
        // perks analytics report is sent.
        ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        string eventId = null;
        if (perks != null) {
            eventId = perks.eventId;
            perks.PerksAnalyticsReport();
        }
        TripeaksAnalyticsV2.SendUIEvent("clubs_perk_ui", "show", eventId);
    }

    protected override void OnDidStartHide() {
        base.OnDidStartHide();

        // Audio switches back from the volcano snapshot over half a second, mirroring the snapshot
        // change made at show start.
        volcanoOutSnapshot.TransitionTo(0.5f);

        // prevent Pele to show up after some other UI popup, while context switch
        if (PeleDialogUIController.Inst != null) {
            PeleDialogUIController.Inst.Hide();
        }

        // The main screen comes back unless hideCfg explicitly sets showMainScreen to false. With
        // no hideCfg, it is shown with no override and told to exit and clear its precontext.
        if (hideCfg == null || hideCfg.showMainScreen) {
            ClubMainScreenController.ShowCfg cfg = new ClubMainScreenController.ShowCfg();
            cfg.needLoadingClouds = false;
            cfg.updateFromContext = false;
            ClubMainScreenController.LoadAndCall((ClubMainScreenController inst) => {
                inst.Show(cfg);
                inst.m_HideCfg = new ClubMainScreenController.HideCfg {
                    overridenFromContext = hideCfg == null ? null : hideCfg.mainScreenOverridenFromContext,
                    exitAndClearPrecontext = true,
                };
            });
        }

        // Stays paused through the hide animation; OnDidFinishHide or OnInterruptHide resumes it.
        HardwareEventsUtils.PauseBackBtn();
    }

    protected override void OnDidFinishHide() {
        base.OnDidFinishHide();

        // With hideCfg cleared, the next hide restores the main screen without an override unless
        // something sets hideCfg again.
        hideCfg = null;

        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.UnregisterBackBtnEvent("PopoutDialogMgr", Hide);

        firstTimeLoading = false;
    }

    protected override void OnInterruptHide() {
        base.OnInterruptHide();

        hideCfg = null;
         
        HardwareEventsUtils.ResumeBackBtn();
    }

    /// <summary>
    /// With a pending tribute location, the player travels there; otherwise the paid refresh dialog
    /// is offered. Either way, the started sequence handle is returned.
    /// </summary>
    public CoroutineHandle OnTributeButtonClicked() {
        ClubPerkTributeManager tributeMgr = ClubPerkTributeManager.Inst;
        if (tributeMgr != null && tributeMgr.NextTributeLocation != null) {
            return UpdateMgr.Inst.StartSequence(DoOnTributeButtonClicked());
        } else {
            return UpdateMgr.Inst.StartSequence(DoBuyTributeRefreshButtonClick());
        }
    }

    /// <summary>
    /// Closes the clouds, hides this panel without bringing back the main screen, clears the main
    /// screen precontext, loads the track's world map and hides it, presents the island zoomed to
    /// the tribute level, then opens the clouds. It ends quietly if there is no current event,
    /// island manager, tribute location or island info.
    /// </summary>
    private IEnumerator DoOnTributeButtonClicked() {
        if (ClubPerksCfgManager.Inst == null || ClubPerksCfgManager.Inst.CurrentEvent == null
            || IslandManager.Inst == null) {
            yield break;
        }

        // get the destination
        ClubPerkTributeManager.TributeLocation tributeLoc = ClubPerkTributeManager.Inst.NextTributeLocation;
        if (tributeLoc == null) {
            yield break;
        }
        IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(tributeLoc.trackId, tributeLoc.levelNum, true);
        if (islandInfo == null) {
            yield break;
        }

        // wait for loading clouds
        while (!LoadingClouds.Inst) {
            yield return null;
        }

        // hide (lose focus) from the current context
        // hide the lava
        if (lavaGO) {
            lavaGO.SetActive(false);
        }
        // closing in cloud
        if (LoadingClouds.Inst) {
            LoadingClouds.Inst.StartLoading(true, null);
            // The context switch must happen behind fully closed clouds, so this waits until
            // closing ends.
            while (LoadingClouds.Inst.IsCloudClosing) {
                yield return null;
            }
        }

        // during the loading cloud, led switch context switch to worldmap or island directly
        hideCfg = new HideCfg {
            showMainScreen = false
        };
        yield return WaitHide();

        if (ClubMainScreenController.Inst != null) {
            ClubMainScreenController.Inst.ClearPreContext();
        }

        CoroutineHandle worldMapCoro = null;
        if (WorldMapSwitch.Inst) {
            // The world map for the island's track is loaded, then every world map is hidden so
            // the island is shown alone. If no handle comes back, the hide step is skipped.
            worldMapCoro = WorldMapSwitch.Inst.LoadWorldMapAndHide(WorldMapController.TrackIDToWorldType(islandInfo.trackID));
            if (worldMapCoro != null) {
                while (!worldMapCoro.IsDone) {
                    yield return null;
                }
                WorldMapSwitch.Inst.HideAllWorldMap();
            }
        }

        IslandController.ShowConfig islandShowCfg = new IslandController.ShowConfig();
        islandShowCfg.withZoomingAnimation = true;
        islandShowCfg.alwaysShowTikiDropFromSky = true;
        islandShowCfg.levelNum = tributeLoc.levelNum;
        islandShowCfg.trackId = islandInfo.trackID;
        islandShowCfg.islandId = islandInfo.islandID;
        yield return Ixviro.V1_1.ContextSwitch.PresentBaseUI<IslandController>(null, islandShowCfg);

        // open the loading in cloud
        if (LoadingClouds.Inst) {
            // Clearing waiting lets the clouds open; the loop waits for the opening animation.
            LoadingClouds.Inst.waiting = false;
            while (LoadingClouds.Inst.IsAnimating) {
                yield return null;
            }
        }

    }

    /// <summary>
    /// A negative refresh price means no refresh is offered, and the coroutine ends without a
    /// dialog. Analytics records "ask" when the dialog opens and "yes" or "no" when it is answered.
    /// </summary>
    private IEnumerator DoBuyTributeRefreshButtonClick() {
        ClubPerkTributeManager tributeMgr = ClubPerkTributeManager.Inst;
        if (tributeMgr == null) {
            yield break;
        }
        long tributeRefreshPrice = tributeMgr.GetTributeRefreshPrice();
        if (tributeRefreshPrice < 0) {
            yield break;
        }

        ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        TripeaksAnalyticsV2.SendUIEvent("tribute", "refresh", "ask",
            perks == null ? "unknown" : perks.eventId, "club_perks");

        CoroutineHandle confirmCo = null;
        // confirmCo is assigned here so the countdown callback can close this exact dialog.
        confirmCo = GenericDialog.Inst.Confirm("perk_tribute_refresh_dialog_title", "perk_tribute_refresh_dialog_msg",
            string.Format(Text.Inst.TranslateIfContains("perk_tribute_refresh_dialog_btn"), tributeRefreshPrice), string.Empty,
            (bool buy) => {
                TripeaksAnalyticsV2.SendUIEvent("tribute", "refresh", buy ? "yes" : "no",
                    perks == null ? "unknown" : perks.eventId, "club_perks");

                if (!buy) {
                    return;
                }

                // Coins are deducted only after UserCanWager accepts the price. The locations are
                // then force-regenerated, the button is found and refreshed again next frame, and
                // the click handler runs again: a new location leads to travel, otherwise the
                // dialog appears again.
                if (!TriPeaks.Inst.UserCanWager(tributeRefreshPrice, "tribute_refresh")) {
                    return;
                }

                // deduct money
                PlayerData.GetPlayerData().ChangeCoins(-tributeRefreshPrice, 
                    new PlayerData.TokenAdjustInfo("tribute_refresh"));
                tributeMgr.GenerateNewTributeLocationsIfShould(true);
                UpdateMgr.Inst.StartSequence(DoDelayFindTributeButton());
                OnTributeButtonClicked();
            },
            true, Ixviro.V1_1.DialogType.DIALOG, null, 1f, 0, null, () => {
                ClubPerksEventsCfg.EventData eventData = ClubPerksCfgManager.Inst.CurrentEvent;
                if (eventData == null) {
                    return null;
                }
                int alreadyCoolingSec = ClubPerksTributeData.Inst.SecondsSinceComplete;
                int leftSec = eventData.tributeCfg.SecsToRefreshOnComplete - alreadyCoolingSec;
                if (leftSec <= 0) {
                    GenericDialog.Inst.HideSpecificDialog(confirmCo);
                    tributeButton.RefreshButtonState();
                }
                leftSec = Mathf.Max(0, leftSec);
                TimeSpan interval = new TimeSpan(0, 0, leftSec);
                return TimeUtils.GetTimeString(interval);
            });
        yield return null;      // wait 1 frame to make sure dialog has been init'ed
    }


    /// <summary>
    /// Exit only hides; the club main screen comes back through OnDidStartHide unless hideCfg turns
    /// that off.
    /// </summary>
    public CoroutineHandle OnExitButtonClicked() {
        return WaitHide();
    }
    
    public CoroutineHandle OnHelpPerkButtonClicked(string helpPerkId)
    {
        // Optimistic update: the player's helpPerkId is changed locally and the UI redrawn before
        // the server call. On a non-auth error, the previous id is restored and the UI redrawn
        // again. An auth failure shows the kicked alert and closes both screens. It returns null
        // in every case.
        string playerUid = PlayerData.GetPlayerData().userId;
        ClubMemberModel playerMember = null;
        string preHelpId = null;

        // optimistic update
        foreach (ClubMemberModel member in curMembers)
        {
            if (member.userId == playerUid)
            {
                preHelpId = member.helpPerkId;
                member.helpPerkId = helpPerkId;
                playerMember = member;
                break;
            }
        }

        // When the player is not in the list or the choice is unchanged, nothing is sent; the
        // write in the loop stored the same value, so there is nothing to undo.
        if (playerMember == null || preHelpId == helpPerkId)
            return null;

        ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        if (perks != null) {
            TripeaksAnalyticsV2.SendUIEvent("clubs_perk_ui", "help_clicked", helpPerkId,
                perks.eventId, string.Empty, 0, perks.HoursIntoEvent);
        }

        // Redraws with the new choice so the help counts and highlighted perk change at once.
        UpdatePerkInfo();

        // send server request
        ClubsOperationManager.Inst.UpdateHelpPerkId(playerMember.clubId, helpPerkId, 
            (ClubMemberModel serverMember, ClubsOperationError error) => 
            {   
                if (error != null)
                {      
                    if (error.code == GAENetworkError.AUTH_FAIL)
                    {  
                        GenericDialog.Inst.Alert(ClubsText.FACEBOOK_GETNAME_ERROR_MSG, ClubsText.CLUB_KICK_NOTIFY, "OK", delegate
                        {
                            Hide();
                            ClubMainScreenController.SafeHide();
                        });
                    }
                    else
                    {
                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);

                        if (playerMember != null)
                        {
                            playerMember.helpPerkId = preHelpId;
                            UpdatePerkInfo();
                        }
                    }
                }
            });

        return null;
    }

    // timer
    private void UpdateNextTimer(TimeSpan interval)
    {
        // Next-event countdown tick. It is ignored while the feature is off or while any FTUE Pele
        // dialog is pending; the first tick shown makes the label visible again after
        // SetNoEventMsg hid it.
        if (!ClubsCfg.Inst.PERK_FEATURE_ON)
            return;

        // no timer during ftue
        if (IsPeleDialogUsingForFtue()) {
            return;
        }
        
        if (!nextEventCountdownTextUI.gameObject.activeSelf)
        {
            nextEventCountdownTextUI.gameObject.SetActive(true);
        }
        nextEventCountdownTextUI.text = TimeUtils.GetTimeString(interval);
    }

    private void UpdateCurTimer(TimeSpan interval)
    {
        // Current-event countdown tick. Only a pending EARN_INTRO suppresses it, unlike the
        // next-event timer, which checks every FTUE category.
        if (!ClubsCfg.Inst.PERK_FEATURE_ON)
            return;

        // no timer during ftue
        if (PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.EARN_INTRO, null) != null) {
            return;
        }

        if (!curEventCountdownTextUI.gameObject.activeSelf)
        {
            curEventCountdownTextUI.gameObject.SetActive(true);
        }
        curEventCountdownTextUI.text = TimeUtils.GetTimeString(interval);
    }

    private void SetNoEventMsg()
    {
        // No-event state: shows the waiting text in the next-event block and hides both countdown
        // labels until a timer tick turns one back on.
        nextEventCountdownGo.SetActive(true);
        curEventCountdownGo.SetActive(false);

        nextEventDescTextUI.text = Text.Inst.TranslateIfContains(ClubsText.PERK_WAIT_NEXT_EVENT);
        if (nextEventCountdownTextUI.gameObject.activeSelf)
        {
            nextEventCountdownTextUI.gameObject.SetActive(false);
        }
        if (curEventCountdownTextUI.gameObject.activeSelf)
        {
            curEventCountdownTextUI.gameObject.SetActive(false);
        }
    }
    // refresh UI with new data

    public void OnPerkSynced(ClubPerksModel perk)
    {
        // A sync replaces only the perks and keeps curMembers. If members are not loaded yet, the
        // redraw ends in the empty state.
        curPerks = perk;
        UpdatePerkInfo();
    }

    public void DEBUG_ResetPerkFTUEData() {
        // Clears the perk and volcano-rise handles and the fake data, so the next FTUE pass makes
        // a fresh deep copy and can start those animations again.
        perkAnimCo = null;
        volcanoAnimCo = null;
        ftueFakeData = null;
    }

    // FTUE flow handler of Pele Dialog
    private void PeleDialogClickHandler(PerkFtueCfgDB.PerkFtueCfg cfg, object extraData = null) {
        // Runs when an FTUE Pele dialog is clicked. It shows the next dialog in the chain, or
        // leaves the FTUE for the real perk view, then starts any meter animation tagged on the
        // next dialog.
        if (cfg == null) {
            return;
        }

        // check next dialog
        object checkValue = null;
        // These four categories check their next step against curPerks; every other category
        // passes null.
        switch (cfg.category) {
            case PerkFtueCfgDB.Category.VOLCANO_INTRO:
                checkValue = curPerks;
                break;
            case PerkFtueCfgDB.Category.VOLCANO_COOL:
                checkValue = curPerks;
                break;
            case PerkFtueCfgDB.Category.VOLCANO_ERUPTION:
                checkValue = curPerks;
                break;
            case PerkFtueCfgDB.Category.TRIBUTE_INTRO:
                checkValue = curPerks;
                break;
        }
        PerkFtueCfgDB.PerkFtueCfg nextCfg = PerkFtueDataMgr.Inst.CheckShow(cfg.category, checkValue);

        // should show next pele dialog
        if (nextCfg != null) {
            // Configs with manual finish are marked done here, before the next dialog opens; other
            // configs are finished by other code, such as the animation callbacks below.
            if (cfg.finishMethod == PerkFtueCfgDB.FINISH_METHOD.MANUAL) {
                PerkFtueDataMgr.Inst.Finish(cfg);
            }

            PeleDialogUIController.LoadAndCall((PeleDialogUIController inst) => {
                inst.ShowWithCfg(nextCfg, PeleDialogClickHandler, gameObject, ftue_analytics_location);
            });
        }
        // should show actual situation
        else if (cfg.category == PerkFtueCfgDB.Category.EARN_INTRO) {
            // The end of EARN_INTRO leaves the fake data: clouds close, real data is drawn, clouds
            // open.
            UpdateMgr.Inst.StartSequence(DoShowActualPerkSituation());
        }
        // close Pele Dialog and show actual situation
        else if (cfg.category == PerkFtueCfgDB.Category.VOLCANO_ERUPTION 
            || cfg.category == PerkFtueCfgDB.Category.VOLCANO_INTRO
            || cfg.category == PerkFtueCfgDB.Category.NO_EVENT
            || cfg.category == PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO
            || cfg.category == PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO_PERK_FULL
            || cfg.category == PerkFtueCfgDB.Category.VOLCANO_COOL
            || cfg.category == PerkFtueCfgDB.Category.TRIBUTE_INTRO
            ) {
            // When the click hit the configured exception target, the tribute button's press
            // feedback is played and the tribute action runs, as if the player had pressed it. The
            // same applies to VOLCANO_ERUPTION and VOLCANO_INTRO below.
            if (cfg.category == PerkFtueCfgDB.Category.TRIBUTE_INTRO && cfg.clickException != null
                && extraData is string && ((string)extraData) == cfg.clickException) {
                // NOTE: to animate the click on button as well, get hard code here...
                Ixviro.V1_1.BetterButton btn = tributeButton.GetComponent<Ixviro.V1_1.BetterButton>();
                btn.onClickStarted.Invoke();
                OnTributeButtonClicked();
            }
            else if (cfg.category == PerkFtueCfgDB.Category.VOLCANO_ERUPTION
                && cfg.clickException != null
                && extraData is string && ((string)extraData) == cfg.clickException) {
                Ixviro.V1_1.BetterButton eruptionBtn = tributeButton.GetComponent<Ixviro.V1_1.BetterButton>();
                eruptionBtn.onClickStarted.Invoke();
                OnTributeButtonClicked();
            }
            else if (cfg.category == PerkFtueCfgDB.Category.VOLCANO_INTRO
                && cfg.clickException != null && extraData is string && ((string)extraData) == cfg.clickException) {
                Ixviro.V1_1.BetterButton introBtn = tributeButton.GetComponent<Ixviro.V1_1.BetterButton>();
                introBtn.onClickStarted.Invoke();
                OnTributeButtonClicked();
            }
            // The dialog is hidden for every category in this group, whether or not the tribute
            // action ran.
            if (PeleDialogUIController.Inst != null) {
                PeleDialogUIController.Inst.Hide();
            }
            // update the actual situation
            if (curPerks != null && curPerks.IsVolcanoErupted()) {
                UpdatePerkInfo();
            }
        }
        
        // check pele dialog data that could be fake
        bool isNextPeleDialogSuppose = nextCfg != null && !PerkFtueDataMgr.Inst.IsCfgFinished(nextCfg);

        // should animate perk/volcano UI
        if (isNextPeleDialogSuppose) {
            // start animate perk meter
            if (nextCfg.HasTag("animatePerk") && perkAnimCo == null) {
                perkAnimCo = UpdateMgr.Inst.StartSequence(DoAnimatePerkMeter(1f, 1f, () => {
                    PerkFtueDataMgr.Inst.Finish(nextCfg);
                    perkAnimCo = null;
                }));
            }
            // start animate volcano meter
            if (nextCfg.HasTag("animateVolcano") && volcanoAnimCo == null) {
                // The volcano rises from the fake progress to full in one second.
                volcanoAnimCo = UpdateMgr.Inst.StartSequence(DoAnimateVolcano(
                    ftueFakeData.ftueFakePerks.VolcanoProgressInPercentage,
                    1f, 1f, () => {
                    PerkFtueDataMgr.Inst.Finish(nextCfg);
                    volcanoAnimCo = null;
                }));
            }
            // Volcano going down: any running rise is stopped, then the meter moves from full to
            // half in one second.
            if (nextCfg.HasTag("animateVolcanoDown")) {
                if (volcanoAnimCo != null && !volcanoAnimCo.IsDone) {
                    UpdateMgr.Inst.StopSequence(volcanoAnimCo);
                }
                if (volcanoDownAnimCo == null) {
                    volcanoDownAnimCo = UpdateMgr.Inst.StartSequence(DoAnimateVolcano(1f, 0.5f, 1f, () => {
                        PerkFtueDataMgr.Inst.Finish(nextCfg);
                        volcanoDownAnimCo = null;
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Redraws while the clouds are closed so the change from fake FTUE values to real ones stays
    /// hidden, then releases the clouds and waits for them to open.
    /// </summary>
    private IEnumerator DoShowActualPerkSituation() {
        LoadingClouds.Inst.StartLoading(true, null);
        while (LoadingClouds.Inst.IsCloudClosing) {
            yield return null;
        }
        UpdatePerkInfo();
        LoadingClouds.Inst.waiting = false;
        while (LoadingClouds.Inst.IsAnimating) {
            yield return null;
        }
    }

    /// <summary>
    /// Moves the first fake perk's progress from its current value to max * target over the given
    /// seconds, redrawing the first list item each frame. Mathf.Lerp clamps its fraction at 1, so
    /// the loop reaches targetPoint and ends. Example: max 10, progress 4, target 1, time 1 gives
    /// progress 7 at half a second.
    /// </summary>
    private IEnumerator DoAnimatePerkMeter(float target, float time, Delegates.Action handler) {
        PerkModel perkModel = ftueFakeData.ftueFakePerks.perksInfo[0];
        ClubPerkListItem perkMeter = perkListItems[0];
        float startPoint = perkModel.progress;
        float targetPoint = perkModel.max * target;
        float passedTime = 0;
        while (true) {
            float current = Mathf.Lerp(startPoint, targetPoint, passedTime / time);
            perkModel.progress = current;
            perkMeter.Setup(perkModel, 1, 1, true, false);
            if (current >= targetPoint) {
                break;
            }
            passedTime += Time.deltaTime;
            yield return null;
        }
        if (handler != null) {
            handler();
        }
    }

    /// <summary>
    /// The direction comes from start versus target. Example: start 1, target 0.5 runs downward and
    /// stops once current is at most 0.5. Afterwards, the fake volcanoMeter is set to volcanoMax *
    /// target (max 200 gives 100) and the whole screen is redrawn. With no meter controller, it
    /// ends without calling the handler.
    /// </summary>
    private IEnumerator DoAnimateVolcano(float start, float target, float time, Delegates.Action handler) {
        
        VolcanoMeterUIController volMeterCtrl = volcanoProgressGo.FastGetComponentInChildren<VolcanoMeterUIController>();
        if (volMeterCtrl == null) {
            yield break;
        }

        float passedTime = 0;
        while (true) {
            float current = Mathf.Lerp(start, target, passedTime / time);
            volMeterCtrl.Setup(current);
            if ((current >= target && start < target) || (current <= target && start > target)) {
                break;
            }
            passedTime += Time.deltaTime;
            yield return null;
        }
        ftueFakeData.ftueFakePerks.volcanoMeter = ftueFakeData.ftueFakePerks.volcanoSetting.volcanoMax * target;
        UpdatePerkInfo();
        if (handler != null) {
            handler();
        }
    }

    /// <summary>
    /// Main redraw. It does nothing while the panel is exiting. With a current event and EARN_INTRO
    /// pending, it draws fake data and returns. Otherwise it schedules the first pending FTUE
    /// dialog, sets the countdown blocks, and draws the real perks, or clears the meters if any
    /// data is missing.
    /// </summary>
    public void UpdatePerkInfo()
    {
        if(IsGoingExit || IsAlreadyExit)
        {
            return;
        }
        
        ClubPerksEventsCfg.EventData eventData = ClubPerksCfgManager.Inst.CurrentEvent;
        PerkFtueCfgDB.PerkFtueCfg ftuePeleCfg = null;

        // for earn coin FTUE, will fake several values, ignore actual situation
        if (eventData != null) {
            ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.EARN_INTRO, null);
            if (ftuePeleCfg != null) {
                if (ftueFakeData == null) {
                    ftueFakeData = PerkFtueCfgDB.Inst.fakeFtuePerkData.DeepCopy;
                }
                // In the fake state, the loading indicator, both countdown blocks and the tribute
                // location are hidden.
                loadingGO.SetActive(false);
                nextEventCountdownGo.SetActive(false);
                curEventCountdownGo.SetActive(false);
                curEventCountdownTextUI.gameObject.SetActive(false);
                // Fake help counts: one helper on the first fake perk, marked as the player's own.
                // Neither the perk meters nor the volcano animate.
                Dictionary<string, int> fakeIconsDict = new Dictionary<string, int>();
                fakeIconsDict.Add(ftueFakeData.ftueFakePerks.perksInfo[0].perkId, 1);
                SetupPerkAndVolcano(ftueFakeData.ftueFakePerks, fakeIconsDict, 
                    ftueFakeData.ftueFakePerks.perksInfo[0].perkId, ftueFakeData.volcanoCooldownMax, false, false);
                tributeButtonLocGo.SetActive(false);
                UpdateMgr.Inst.StartSequence(gameObject, DoShowPerkFTUEWhenPanelIsIdle(ftuePeleCfg));
                return;
            } else {
                // In this branch ftuePeleCfg is null; the checks run in priority order, and the
                // first pending category wins.
                if (ftuePeleCfg == null) {
                    // show bridging cost animation of earning perk ftue for testflight version only
                    ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO, curPerks);
                }
                if (ftuePeleCfg == null) {
                    // show bridging cost animation of earning perk ftue if club perk is full for testflight version only
                    ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO_PERK_FULL, curPerks);
                }
                if (ftuePeleCfg == null) {
                    ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.VOLCANO_ERUPTION, curPerks);
                }
                if (ftuePeleCfg == null) {
                    ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.VOLCANO_INTRO, curPerks);
                }
                if (ftuePeleCfg == null) {
                    ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.VOLCANO_COOL, curPerks);
                }
                if (ftuePeleCfg == null) {
                    ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.TRIBUTE_INTRO, curPerks);
                }
            }
        } else {
            // With no current event, only the NO_EVENT dialog can be scheduled.
            ftuePeleCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.NO_EVENT, null);
        }
        if (ftuePeleCfg != null) {
            UpdateMgr.Inst.StartSequence(gameObject, DoShowPerkFTUEWhenPanelIsIdle(ftuePeleCfg));
        }

        if (eventData != null)
        {
            curEventCountdownTextUI.gameObject.SetActive(true);
            nextEventCountdownGo.SetActive(false);
            curEventCountdownGo.SetActive(true);
        }
        else
        {
            nextEventCountdownGo.SetActive(true);
            curEventCountdownGo.SetActive(false);
            curEventCountdownTextUI.gameObject.SetActive(false);
        }

        // If any of these is missing, the empty state is drawn: list items are destroyed, the
        // volcano meter is set to zero, and any non-FTUE Pele dialog is hidden. RefreshFromServer
        // relies on this after nulling its data.
        if (eventData == null || curPerks == null || curMembers == null ||curPerks.perksInfo == null)
        {
            // clear up the perk meters
            if (perkListItems != null) {
                foreach (ClubPerkListItem model in perkListItems)
                {
                    Destroy(model.gameObject);
                }
                perkListItems = null;   
            }

            VolcanoMeterUIController mainMeter = volcanoProgressGo.FastGetComponentInChildren<VolcanoMeterUIController>();
            if (mainMeter != null) 
            {
                mainMeter.Setup(0);
            }
            // hide pele dialog
            if (PeleDialogUIController.Inst != null && !IsPeleDialogUsingForFtue()) {
                PeleDialogUIController.Inst.Hide();
            }
            
            return;
        }
           
        // key -> perk id, value -> help member count
        Dictionary<string, int> dict = new Dictionary<string, int>();
        {
            string localHelpPerkId = null;
            foreach (ClubMemberModel member in curMembers)
            {
                string helpPerkId = GetHelpPerkId(curPerks.perksInfo, member.helpPerkId);
                if (helpPerkId == null)     // club owner, had rainbow
                {
                    continue;
                }

                if (localHelpPerkId == null && member.userId == PlayerData.GetPlayerData().userId)
                {
                    localHelpPerkId = helpPerkId;
                }
                if (!dict.ContainsKey(helpPerkId))
                {
                    dict.Add(helpPerkId, 1);
                }
                else
                {
                    dict[helpPerkId] = dict[helpPerkId] + 1;
                }
            }

            // Real data asks for perk meter animation; the volcano animates by default.
            SetupPerkAndVolcano(curPerks, dict, localHelpPerkId, eventData.volcanoCoolDownMax, true);
        }
    }

    /// <summary>
    /// Waits until the panel is idle, then loads the Pele dialog. It checks idle again in the
    /// callback, because the panel may have left idle while loading, and hides the dialog in that
    /// case.
    /// </summary>
    private IEnumerator DoShowPerkFTUEWhenPanelIsIdle(PerkFtueCfgDB.PerkFtueCfg ftueCfg) {
        while (!IsAlreadyIdle) {
            yield return null;
        }
        PeleDialogUIController.LoadAndCall((PeleDialogUIController inst) => {
            if (IsAlreadyIdle) {
                inst.ShowWithCfg(ftueCfg, PeleDialogClickHandler, gameObject, ftue_analytics_location);
            } else {
                inst.Hide();
            }
        });
    }

    /// <summary>
    /// Fits the list to the perk count first. Example: five items and three perks destroys items 3
    /// and 4 and keeps 0 to 2; three items and five perks copies them into a new array whose slots
    /// 3 and 4 are filled by the loop.
    /// </summary>
    private void SetupPerkAndVolcano(ClubPerksModel setupPerks, Dictionary<string, int> helpDict, string curHelpId, int volcanoCoolDownMax, 
        bool needAnimationForPerkMeter = false, bool needAnimationForVolcano = true) {
        
        PerkModel[] perks = setupPerks.perksInfo;
        // update or create perkListItems
        int length = perks.Length;
        // clean up
        if (perkListItems == null) {
            perkListItems = new ClubPerkListItem[length];
        } else if (perkListItems.Length > length) {
            for (int i = length; i < perkListItems.Length; i++) {
                Destroy(perkListItems[i].gameObject);
            }
            perkListItems = perkListItems.Sublist(0, length);
        } else if (perkListItems.Length < length) {
            ClubPerkListItem[] newPerkListItems = new ClubPerkListItem[length];
            Array.Copy(perkListItems, newPerkListItems, perkListItems.Length);
            perkListItems = newPerkListItems;
        }

        int focusIndex = 0;
        bool isVolcanoErupted = setupPerks.IsVolcanoErupted();
        // setup Perk Meter
        for (int i = 0; i < length; i++)
        {
            // create if necessary
            if (perkListItems[i] == null) {
                // With no prefab, creation stops, and the remaining null slots are skipped on
                // later setups too.
                if (listItemPrefab == null) {       // prefab not assigned
                    break;
                }
                GameObject listItemGO = Instantiate(listItemPrefab);
                listItemGO.transform.SetParent(scrollViewRootNode.transform);

                Vector3 lp = listItemGO.transform.localPosition;
                // After reparenting, z is reset to zero and the scale to one, so the item sits
                // flat in the list.
                listItemGO.transform.localPosition = new Vector3(lp.x, lp.y, 0);
                listItemGO.transform.localScale = Vector3.one;
                                
                perkListItems[i] = listItemGO.GetComponent<ClubPerkListItem>();
                if (perkListItems[i] == null) {
                    TPL.Error("Instantiate perk list error!", TPL.Topic.CLUBS);
                }
            } 
            // if exists, update
            if (perkListItems[i] != null) {
                int index = i;

                PerkModel perkInfo = perks[index];
                int helpCount = helpDict.ContainsKey(perkInfo.perkId) ? helpDict[perkInfo.perkId] : 0;
                // The item gets its help count, its 1-based position, whether the player helps it,
                // and the eruption state. The meter animates only when not erupted, when animation
                // was requested and on the first load.
                perkListItems[index].Setup(perkInfo, helpCount, index + 1, 
                    (curHelpId == perkInfo.perkId), isVolcanoErupted ,!isVolcanoErupted && needAnimationForPerkMeter && firstTimeLoading);

                // The focus goes to the player's perk; it stays 0 when the player helps none.
                if (curHelpId == perkInfo.perkId) {
                    focusIndex = index;
                }
            }
        }

        // update volcano state and animation
        volcanoUI = volcanoGo.FastGetComponentInChildren<VolcanoUI>();
        if (volcanoUI != null) {
            volcanoUI.SetState(setupPerks, needAnimationForVolcano);
            UpdateMgr.Inst.StartSequence(DoWaitOneFrameToUpdateVolcanoMeter(setupPerks.VolcanoProgressInPercentage));
        } else {
            TPL.Error("volcano UI is null????!!!", TPL.Topic.NONE);
        }

        // hide/show pele dialog indicating volcano counter, without ftue
        if (isVolcanoErupted) {
            if (!IsPeleDialogUsingForFtue()) {
                string counterMsg = string.Format(
                    Text.Inst.TranslateIfContains(ClubsText.PERK_VOLCANO_COUNTER),
                    volcanoCoolDownMax, setupPerks.volcanoCoolDownCounter);
                PeleDialogUIController.LoadAndCall((PeleDialogUIController inst) => {
                    inst.ShowWithString(counterMsg);
                });
            }
        } else { 
            if (PeleDialogUIController.Inst != null && !IsPeleDialogUsingForFtue()) {
                PeleDialogUIController.Inst.Hide();
            }
        }

        // The tribute location is visible only while the volcano is ignited.
        tributeButtonLocGo.SetActive(setupPerks.IsVolcanoIgnited);
        
        // animate in
        if (firstTimeLoading) {
            UpdateMgr.Inst.StartSequence(DoFocusOnPerk(focusIndex));
            firstTimeLoading = false;
        }
    }

    /// <summary>
    /// Waits as many frames as needed until volcanoUI exists and is not small, then sets the main
    /// meter.
    /// </summary>
    private IEnumerator DoWaitOneFrameToUpdateVolcanoMeter(float level) {
        while (volcanoUI == null || volcanoUI.IsSmallStatus) {
            yield return null;
        }
        VolcanoMeterUIController mainMeter = volcanoProgressGo.FastGetComponentInChildren<VolcanoMeterUIController>();
        if (mainMeter != null) {
            mainMeter.Setup(level);
        }
    }

    /// <summary>
    /// Example: five items and index 2 give 1 - 2/4 = 0.5. Index 0 gives 1 (top), index 4 gives 0
    /// (bottom), and a single item stays at 1.
    /// </summary>
    private IEnumerator DoFocusOnPerk(int index)
    {
        // NOTE, has to delay two frames to make sure the size of panel is set up, so the vertial normalized position
        // here can work
        yield return null;
        yield return null;

        if (perkListItems == null) {
            yield break;
        }

        float verticalNormalizedPos = 1f;
        if (perkListItems.Length > 1) {
            verticalNormalizedPos = 1 - index / (perkListItems.Length - (float)1);
        }
        scrollRect.verticalNormalizedPosition = verticalNormalizedPos;
   }

    /// <summary>
    /// True when any of eight FTUE categories is pending. Callers use it to avoid replacing or
    /// hiding an FTUE Pele dialog with the counter message, and to stop the next-event timer.
    /// </summary>
    private bool IsPeleDialogUsingForFtue() {
        if (PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.EARN_INTRO, null) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.VOLCANO_ERUPTION, curPerks) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.NO_EVENT, null) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.VOLCANO_INTRO, curPerks) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.VOLCANO_COOL, curPerks) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.TRIBUTE_INTRO, curPerks) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO, curPerks) != null
            || PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO_PERK_FULL, curPerks) != null
            ) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the member's chosen perk if it exists and is incomplete, otherwise the first
    /// incomplete perk, or null when every perk is complete. Example: perks A (complete), B and C;
    /// helpId A, null or an unknown id all give B.
    /// </summary>
    public string GetHelpPerkId(PerkModel[] perks, string helpId)
    {
        if (helpId == null)
        {
            for (int i = 0; i < perks.Length; i++)
            {
                if (!perks[i].IsComplete)
                    return perks[i].perkId;
            }
            return null;
        }

        foreach (PerkModel perk in perks)
        {
            if (helpId == perk.perkId)
            {
                if (!perk.IsComplete)
                    return helpId;
                // A completed choice stops the search and falls through to the first incomplete
                // perk.
                break;
            }
        }

        for (int i = 0; i < perks.Length; i++)
        {
            if (!perks[i].IsComplete)
                return perks[i].perkId;
        }

        return null;
    }

    private void OnCurEventEnd()
    {
        // Event end triggers a full reload, just as the next event starting does.
        RefreshFromServer();
    }

    private void RefreshFromServer()
    {
        // Reloads member, perks and members in order, each step inside the previous callback. Data
        // is cleared and the empty state drawn first, with the loading indicator on; the null
        // checks on loadingGO in the callbacks stop work once the panel is gone.
        if (loadingGO == null)
        {   // already destroyed
            return;
        }
        loadingGO.SetActive(true);

        curMembers = null;
        curPerks = null;
        UpdatePerkInfo();

        ClubsOperationManager.Inst.GetMember(PlayerData.GetPlayerData().userId,
            true, true, delegate(ClubMemberModel member, ClubsOperationError error)
        {
            if (loadingGO == null)
            {   // already destroyed
                return;
            }
            if (error != null)
            {
                // NOT_FOUND is treated as the player no longer being in the club: the alert closes
                // this panel and the club main screen.
                if (error.code == GAENetworkError.NOT_FOUND)
                {
                    GenericDialog.Inst.Alert(ClubsText.FACEBOOK_GETNAME_ERROR_MSG, ClubsText.CLUB_KICK_NOTIFY, "OK", delegate 
                    {
                        Hide();
                        ClubMainScreenController.SafeHide(); 
                    });
                }
                else
                {
                    GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                }

                loadingGO.SetActive(false);
                return;
            }

            ClubsOperationManager.Inst.GetCurrentPerk(member.clubId, delegate(ClubPerksModel perks, ClubsOperationError perkError)
            {
                if (perkError != null)
                {
                    if (loadingGO != null)
                    {
                        loadingGO.SetActive(false);
                    }

                    // CLUB_NO_EVENT_ERROR is not shown as an error; it leads to the no-event state
                    // instead.
                    if (perkError.code != ClubsOperationError.CLUB_NO_EVENT_ERROR)     // gets exception, need prompt error
                    {
                        GenericDialog.Inst.Alert(perkError.alertTitle, perkError.alertMessage);
                    }
                    else 
                    {
                        // no event error, simulated show up no event state
                        curPerks = null;
                        UpdatePerkInfo();
                    }
                    return;
                }
                curPerks = perks;
                // Members are requested only after the perks load without error.
                ClubsOperationManager.Inst.GetMemberList(member.clubId, delegate(ClubMemberModel[] members, ClubsOperationError membersError)
                {
                    if (loadingGO != null)
                    {
                        loadingGO.SetActive(false);
                    }
                
                    if (membersError != null)
                    {
                        GenericDialog.Inst.Alert(membersError.alertTitle, membersError.alertMessage);
                    }
                    // Assigned even after an error alert, so the redraw uses whatever list came
                    // back and falls back to the empty state if it is null.
                    curMembers = members;
                    UpdatePerkInfo();
                });
            }, false);
        });
    }
}
