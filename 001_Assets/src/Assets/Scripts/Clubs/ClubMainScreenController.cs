/*
 * Runs the club island screen. It shows and hides a panel inside UpdateMgr sequences, optionally
 * behind the loading clouds, and remembers in fromContext the world map or island it covered so
 * hiding can bring that screen back. Show and hide interrupt each other: starting one stops the
 * other's running sequence and calls OnInterruptHide or OnInterruptShow to undo its partial work.
 * While shown, Refresh fetches the player's club and then its current perk, and OnPerksSynced
 * turns a perk model into the remaining-time board, tribute badge, volcano meter and animator
 * states. A single instance lives in the static Inst; only that instance subscribes to the club
 * and volcano timer events, and it unsubscribes on destroy. FTUE dialogs shown from here report
 * clicks back through PerkFtueClickHandler, which can chain the next dialog or press the clubhouse
 * or perk island button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Ixviro.V1_1;

[CanUnloadPrefabInstance]
public class ClubMainScreenController : BaseController {
    /// <summary>
    /// Scene references for one perk stone. Index i is paired with perksInfo[i] in OnPerksSynced
    /// and UpdateMedallion.
    /// </summary>
    [Serializable]
    public class PerkStone {
        public Animator stoneAnimator;
        public Image perkStoneImg;
        public GameObject glowGo;
    }

    /// <summary>
    /// Chosen by OnPerksSynced. NO_EVENT covers no perk data, the feature turned off, no current
    /// event, an unparsable end time or an elapsed end time. ERUPTION means the volcano has
    /// erupted, ALERT means progress is above 0.5, IDLE_NOT_IGNITED means the volcano is not
    /// ignited, and IDLE covers everything else.
    /// </summary>
    public enum PerkState
    {
        NO_EVENT,
        IDLE,
        ALERT,
        ERUPTION,
        IDLE_NOT_IGNITED
    }

    /// <summary>
    /// Options for DoHide. A non-null overridenFromContext is restored instead of the remembered
    /// fromContext. When exitAndClearPrecontext is false, no previous screen is restored and the
    /// prefab instance is not unloaded.
    /// </summary>
    [Serializable]
    public class HideCfg {
        public object overridenFromContext;

        public bool needLoadingClouds = true;

        public bool exitAndClearPrecontext = true;
    }

    /// <summary>
    /// Options for DoShow. When updateFromContext is true, OnDidStartShow hides whichever world map
    /// or island is showing and records it in fromContext.
    /// </summary>
    public class ShowCfg {
        public bool needLoadingClouds = true;

        public bool updateFromContext = true;
    }

    /// <summary>
    /// Set by the first Awake and cleared by that instance's OnDestroy. The static helpers treat
    /// null as "not loaded" and do nothing.
    /// </summary>
    public static ClubMainScreenController Inst;
    public GameObject panel;
    public UnityEngine.UI.Text clubNameTextUI;
    public Image clubIconImgUI;
    public Image clubIconImgUI2;
    public BetterButton clubhouseButton;
    public BetterButton perkIslandButton;
    public GameObject giftshopIslandGO;
    /// <summary>
    /// Searched first by FindSprite. Element 0 is the fallback sprite, so this array must not be
    /// empty.
    /// </summary>
    public PerkNumeralData.PerkNumIcon[] islandPerkIcons;
    public PerkNumeralData.PerkNumIcon[] specialIcons;
    /// <summary>
    /// The number of stones caps how many perks the island can show. Stones past the current perk
    /// count are deactivated by SetPerkAnimationState.
    /// </summary>
    public PerkStone[] perkStones;
    public UnityEngine.UI.Text remainingTimeTitleTextUI;
    public UnityEngine.UI.Text remainingTimeTextUI;
    public UnityEngine.UI.Text tributedNeededNumTextUI;
    public UnityEngine.UI.Text tributeTextUI;
    public GameObject tributeBadgeGo;
    public GameObject tributeGo;

    public GameObject perkIslandTimeBoardGO;
    public GameObject tributeNeededBoardGo;

    public Color perkActivatedColor;
    public Color perkDeactivatedColor;

    public Animator perkAnimator;
    public Animator volcanoAnimator;

    public GameObject perkProgressGo;

    /// <summary>
    /// Used by the parameterless WaitHide. When it is null, a default HideCfg is used, which means
    /// clouds on and the previous screen restored.
    /// </summary>
    public HideCfg m_HideCfg;

    private string ftue_analytics_location = "club_island";
    /// <summary>
    /// Holds the WorldMapController or IslandController that was hidden when this screen opened, or
    /// null. It is read by the hide and interrupt paths and is cleared whenever that screen is
    /// restored.
    /// </summary>
    private object fromContext;
    /// <summary>
    /// Handle of the running DoShow sequence. WaitShow starts a new one only when this is null or
    /// done.
    /// </summary>
    protected CoroutineHandle showCo;
    /// <summary>
    /// Handle of the running DoHide sequence. It follows the same rule as showCo, via WaitHide.
    /// </summary>
    protected CoroutineHandle hideCo;

    /// <summary>
    /// Set true when Refresh passes its guard, and cleared on every exit of the club fetch callback
    /// and the perk fetch callback. RefreshClubUI polls it so the clouds stay closed until both
    /// fetches have answered.
    /// </summary>
    private bool isRefreshing = false; //temp solution to fix ui's weired behaviours (setup before server responses)
    /// <summary>
    /// Makes sure the prefab instance is loaded through PrefabInstance.UseType, then passes Inst to
    /// action. callOnFailure is forwarded, so whether action runs without an instance is decided by
    /// UseType.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<ClubMainScreenController> action, bool callOnFailure = false, bool activityIndicator = true) {
        PrefabInstance.UseType<ClubMainScreenController>(() => Inst, () => {
            action(Inst);
        }, callOnFailure, activityIndicator);
    }
    /// <summary>
    /// Coroutine form of LoadAndCall. It always passes true for callOnFailure to UseType, so the
    /// callback also runs on failure and flips loaded. The caller's own callOnFailure then decides
    /// whether action runs when Inst is null. The last yield hands back the CoroutineHandle
    /// returned by action, or null when action was skipped.
    /// </summary>
    public static System.Collections.IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubMainScreenController> action, bool callOnFailure = false, bool activityIndicator = true) {
        bool loaded = false;
        object result = null;
        PrefabInstance.UseType<ClubMainScreenController>(() => Inst, () => {
            loaded = true;
            if (Inst || callOnFailure) {
                result = action(Inst);
            }
        }, true, activityIndicator);
        // Polls once per frame until the load callback has run.
        while (!loaded) {
            yield return null;
        }
        yield return result;
    }


    /// <summary>
    /// The first instance becomes Inst and subscribes to the club manager events. A later instance
    /// logs a warning and destroys itself without subscribing, so each handler is registered once.
    /// </summary>
    private void Awake()
    {

        if (Inst == null)
        {
            Inst = this;
            ClubsOperationManager.Inst.onSuccessfullyLeftClub += OnLeftClub;
            ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub += OnSuccessfullyUpdatedClub;
            ClubsOperationManager.Inst.onClubPerksSynced += OnPerksSynced;
        }
        else
        {
            TPL.Warn("Duplicated ClubMainScreenController", TPL.Topic.CLUBS);
            Destroy(this);
        }
    }

    /// <summary>
    /// Refresh runs when the current volcano event ends or the next one starts. Timer ticks for a
    /// planned or ongoing event rewrite the countdown text through UpdateTimer. The canvas is
    /// pointed at the main camera so world-space or camera-space UI renders.
    /// </summary>
    private void Start()
    {
        ClubPerkVolcanoTimer.Inst.onCurEventEnd += Refresh;
        ClubPerkVolcanoTimer.Inst.onNextEventStart += Refresh;
        ClubPerkVolcanoTimer.Inst.onNextEventPlanned += UpdateTimer;
        ClubPerkVolcanoTimer.Inst.onCurEventOngoing += UpdateTimer;

        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.worldCamera = Camera.main;
        }
    }

    /// <summary>
    /// Only the instance stored in Inst unsubscribes, because duplicates never subscribed. The
    /// timer check uses Unity's object bool operator, which is false for an already destroyed timer
    /// during teardown.
    /// </summary>
    private void OnDestroy()
    {
        if (Inst == this)
        {
            ClubsOperationManager.Inst.onSuccessfullyLeftClub -= OnLeftClub;
            ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub -= OnSuccessfullyUpdatedClub;
            ClubsOperationManager.Inst.onClubPerksSynced -= OnPerksSynced;

            if (ClubPerkVolcanoTimer.Inst)
            {
                ClubPerkVolcanoTimer.Inst.onCurEventEnd -= Refresh;
                ClubPerkVolcanoTimer.Inst.onNextEventStart -= Refresh;
                ClubPerkVolcanoTimer.Inst.onNextEventPlanned -= UpdateTimer;
                ClubPerkVolcanoTimer.Inst.onCurEventOngoing -= UpdateTimer;
            }

            Inst = null;
        }
    }


    /// <summary>
    /// True while a previous world map or island is remembered. WaitHide uses this to still run a
    /// hide when the panel is already inactive, so the previous screen gets restored.
    /// </summary>
    public static bool HasPreContext {
        get {
            if (Inst == null) {
                return false;
            }
            return Inst.fromContext != null;
        }
    }

    /// <summary>
    /// Undoes a hide that was stopped part way. It reactivates the panel and hides the remembered
    /// world map or island again if fromContext is still set. It also resumes the back button,
    /// which OnDidStartHide pauses.
    /// </summary>
    protected override void OnInterruptHide()
    {
        panel.SetActive(true);
        if (fromContext != null)
        {
            if (fromContext is WorldMapController)
            {
                ((WorldMapController)fromContext).Hide();
            }

            else if (fromContext is IslandController)
            {
                ((IslandController)fromContext).Hide();
            }
        }
        HardwareEventsUtils.ResumeBackBtn();
    }

    /// <summary>
    /// Undoes a show that was stopped part way. It deactivates the panel, shows the remembered
    /// world map again without its cloud animation or re-presents the island UI, then forgets the
    /// context.
    /// </summary>
    protected override void OnInterruptShow()
    {
        panel.SetActive(false);
        if (fromContext != null)
        {
            if (fromContext is WorldMapController)
            {
                ((WorldMapController)fromContext).Show(new WorldMapController.ShowConfig() {
                    needCloudLoadingAnimation = false
                });
            }
            else if (fromContext is IslandController)
            {
                ContextSwitch.PresentBaseUI<IslandController>(null, null);
            }
            fromContext = null;
        }
        HardwareEventsUtils.ResumeBackBtn();
    }

    public void Show(ShowCfg cfg)
    {
        WaitShow(cfg);
    }

    /// <summary>
    /// Stops any running hide before showing. DoShow starts only when the panel is inactive and no
    /// show is running. When the panel is already active, the current showCo is returned, which can
    /// be null.
    /// </summary>
    public CoroutineHandle WaitShow(ShowCfg cfg)
    {
        if (hideCo != null && !hideCo.IsDone)
        {
            OnInterruptHide();
            UpdateMgr.Inst.StopSequence(hideCo);
        }
        hideCo = null;
        if (!panel.activeSelf)
        {
            if (showCo == null || showCo.IsDone)
            {
                showCo = UpdateMgr.Inst.StartSequence(DoShow(cfg));
            }
        }

        return showCo;
    }

    /// <summary>
    /// Shows with default options, which means clouds on and the covered screen recorded.
    /// </summary>
    public override CoroutineHandle WaitShow()
    {
        return WaitShow(new ShowCfg());
    }    

    /// <summary>
    /// Static entry point that does nothing when no instance is loaded.
    /// </summary>
    public static void SafeHide()
    {
        if (Inst == null)
        {
            return;
        }
        Inst.Hide();
    }

    public static void SafeHide(HideCfg cfg)
    {
        if (Inst == null) {
            return;
        }
        Inst.WaitHide(cfg);
    }

    public void Hide(HideCfg cfg)
    {
        WaitHide(cfg);
    }

    /// <summary>
    /// Mirror of WaitShow: any running show is stopped and undone first. The hide runs when the
    /// panel is active, or when it is inactive but a previous context is still remembered. The
    /// returned handle is whatever hideCo holds afterwards.
    /// </summary>
    public CoroutineHandle WaitHide(HideCfg cfg)
    {
        if (showCo != null && !showCo.IsDone)
        {
            OnInterruptShow();
            UpdateMgr.Inst.StopSequence(showCo);
        }
        showCo = null;
        // Nothing needs hiding when the panel reference is missing, or when the panel is inactive
        // and no previous screen is remembered.
        if (panel == null || (!panel.activeSelf && !HasPreContext))
        {
        }
        else
        {
            if (hideCo == null || hideCo.IsDone)
            {
                hideCo = UpdateMgr.Inst.StartSequence(DoHide(cfg));
            }
        }

        return hideCo;
    }

    public override CoroutineHandle WaitHide()
    {
        return WaitHide((m_HideCfg != null) ? m_HideCfg : new HideCfg());
    }
    
    /// <summary>
    /// Reports panel visibility, which is not the same as whether a show or hide sequence is still
    /// running.
    /// </summary>
    public static bool IsShowing {
        get {
            if (Inst == null) {
                return false;
            }
            return Inst.panel.activeSelf;
        }
    }

    /// <summary>
    /// Switches the music first, then hides with m_HideCfg or the defaults.
    /// </summary>
    public CoroutineHandle ExitButtonClicked()
    {
        Jukebox.Inst.PlayMusic("Music_tikiMenu", 1.2f);
        return WaitHide();
    }

    /// <summary>
    /// Marks the CLUB_HOUSE FTUE category finished before opening the clubhouse, so its dialog will
    /// not be offered again from OnDidStartShow.
    /// </summary>
    public CoroutineHandle ClubHouseButtonClicked() {

        PerkFtueDataMgr.Inst.FinishCategory(PerkFtueCfgDB.Category.CLUB_HOUSE);
        return UpdateMgr.Inst.StartSequence(DoClubhouseButtonClicked());
    }

    /// <summary>
    /// Loads the clubhouse controller if needed and yields the handle of its show sequence.
    /// </summary>
    System.Collections.IEnumerator DoClubhouseButtonClicked() {
        yield return ClubhouseUIV2Controller.DoLoadAndCall((ClubhouseUIV2Controller inst) => inst.WaitShow());
    }

    /// <summary>
    /// A null club writes a null name and passes a null icon id to ClubIconData. Both icon images
    /// always share one sprite.
    /// </summary>
    private void OnSuccessfullyUpdatedClub(ClubModel club)
    {
        clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(club?.iconId);
        clubIconImgUI2.sprite = clubIconImgUI.sprite;
        clubNameTextUI.text = club?.name;
    }

    public void OnLeftClub(ClubModel clubModel)
    {
        Hide();
    }

    /// <summary>
    /// Rebuilds the perk island view from a perk model. A null model means "no perk data" and is
    /// used as a baseline by OnDidStartShow and by Refresh on the no-event error. The meter is
    /// reset to 0 first, so each early exit leaves it empty; only the eruption branch fills it to
    /// 1.
    /// </summary>
    public void OnPerksSynced(ClubPerksModel perks)
    {
        VolcanoMeterUIController meter = SceneHelper.FastGetComponentInChildren<VolcanoMeterUIController>(perkProgressGo);
        if(meter!=null)
        {
            meter.Setup(0);
        }

        //check if there's available perk event
        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        ClubPerksEventsCfg.EventData nextEvent = ClubPerksCfgManager.Inst.NextEvent;
        // Without perk data, or with the feature off, the time board shows only when no event is
        // running but a next one exists. This is the "starts in" countdown.
        if (perks == null || !ClubsCfg.Inst.PERK_FEATURE_ON)
        {
            SetPerkAnimationState(PerkState.NO_EVENT);
            if(curEvent == null && nextEvent != null)
            {
                perkIslandTimeBoardGO.SetActive(true);
            }
            else
            {
                perkIslandTimeBoardGO.SetActive(false);
            }
            
            this.tributeNeededBoardGo.SetActive(false);
            UpdateTributeBadge(null);
            return;
        }

        // Perk data with no current event is unexpected. The island falls back to the inactive
        // look with the board visible.
        if (curEvent == null)
        {
            TPL.Warn("current event should not be null ", TPL.Topic.NONE);
            SetPerkAnimationState(PerkState.NO_EVENT);
            perkIslandTimeBoardGO.SetActive(true);
            UpdateTributeBadge(null);
            this.tributeNeededBoardGo.SetActive(false);
            return;
        }
        DateTime endTime = ClubPerksCfgManager.Inst.ParseEventTime(curEvent.endTime);
        // DateTime.MaxValue is what this check treats as a failed parse of the event end time.
        if (endTime == DateTime.MaxValue)
        {
            TPL.Error("parsing time error " + curEvent.endTime, TPL.Topic.NONE);
            SetPerkAnimationState(PerkState.NO_EVENT);
            perkIslandTimeBoardGO.SetActive(true);
            this.tributeNeededBoardGo.SetActive(false);
            UpdateTributeBadge(null);
            return;
        }

        DateTime now = CurrentTime.Now();
        TimeSpan remainingTime = endTime - now;

        // An end time already in the past gives the inactive look. The tribute board and badge are
        // left as an earlier call set them.
        if (remainingTime.Ticks < 0)
        {
            TPL.Warn("remaining time is less than 1 second! " + curEvent.endTime, TPL.Topic.NONE);
            SetPerkAnimationState(PerkState.NO_EVENT);
            perkIslandTimeBoardGO.SetActive(true);
            return;
        }

        perkIslandTimeBoardGO.SetActive(true);
        remainingTimeTextUI.text = TimeUtils.GetTimeString(remainingTime);

        // An erupted volcano takes priority over the perk list. When the list is empty and the
        // volcano has not erupted, this returns without changing the animation state set by an
        // earlier call.
        if (perks.perksInfo == null || perks.perksInfo.Length==0 || perks.IsVolcanoErupted())
        {
            //show erupt
            if (perks.IsVolcanoErupted())
            {
                this.tributeNeededBoardGo.SetActive(true);
                UpdateTributeBadge(perks);
                // For example, a cooldown counter of 3 and a configured max of 10 display as
                // "3/10".
                tributedNeededNumTextUI.text = perks.volcanoCoolDownCounter.ToString()+"/"+ ClubPerksCfgManager.Inst.CurrentEvent.volcanoCoolDownMax;
                // A null perk list passes -1, so every stone is deactivated.
                SetPerkAnimationState(PerkState.ERUPTION, perks.perksInfo==null? -1:perks.perksInfo.Length);
                perkIslandTimeBoardGO.SetActive(true);

                if (meter != null)
                {
                    meter.Setup(1f);
                }
            }
            return;
        }

        tributeNeededBoardGo.SetActive(false);
        UpdateTributeBadge(perks);
        UpdateMedallion(perks);

        // lgh stones are activated by SetPerkAnimationState and the rest are hidden. The loop
        // below then only touches the first lgh stones.
        int lgh = perks.perksInfo.Length;
        int maxLgh = perkStones.Length;
        // Example: progress 0.6 gives ALERT even if the volcano is not ignited. Exactly 0.5 falls
        // through to the ignition check.
        if(perks.VolcanoProgressInPercentage>0.5f)
        {
            SetPerkAnimationState(PerkState.ALERT, lgh);
        }
        else if(perks.IsVolcanoIgnited == false)
        {
            SetPerkAnimationState(PerkState.IDLE_NOT_IGNITED, lgh);
        }
        else
        {
            SetPerkAnimationState(PerkState.IDLE, lgh);
        }
        
        for (int i=0;i< maxLgh;i++)
        {
            if(i<lgh)
            {
                // Completed perks play the activate clip. Incomplete ones go back to the normal
                // show clip.
                if(perks.perksInfo[i].IsComplete)
                {
                    SetPerkActiveStatus(i, true);
                }
                else
                {
                    SetPerkActiveStatus(i, false);
                }
            }
        }

        if(meter != null)
        {
            meter.Setup(perks.VolcanoProgressInPercentage);
        }
    }

    /// <summary>
    /// An ENTRY FTUE dialog takes precedence. When one is shown, the island is not opened;
    /// PerkFtueClickHandler can press this button again once the dialog chain ends. Otherwise the
    /// player's club is fetched before opening the perk island, and a fetch error shows an alert
    /// whose OK hides this screen. It returns null in every case.
    /// </summary>
    public CoroutineHandle PerkIslandButtonClicked()
    {
        PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.ENTRY, ftue_analytics_location);
        if (ftueCfg != null)
        {
            PeleDialogUIController.LoadAndCall((PeleDialogUIController inst) =>
            {
                inst.ShowWithCfg(ftueCfg, this.PerkFtueClickHandler);
            }, false);
            return null;
        }

        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (club, error) => {
            if (error != null)
            {      
                        TPL.Error("Fetch club information for myself failed..." + PlayerData.GetPlayerData().userId + " " + error.ToString(), TPL.Topic.NONE);

                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", () => {
                            Hide();
                        },
                            DialogType.ALERT);

            }
            else
            {
                ClubPerkIslandUIController.LoadAndCall(inst =>
                {
                    inst.Show();
                }, false);
            }
        }, false);

        return null;
    }

    /// <summary>
    /// After this, hiding restores no previous screen unless the HideCfg overrides the context.
    /// Because a context is what triggers PrefabInstance.UnloadInstance, the instance also stays
    /// loaded.
    /// </summary>
    public void ClearPreContext() {
        fromContext = null;
    }

    /// <summary>
    /// Writes to Inst's countdown text. TimeUtils.GetTimeString decides the format of the interval.
    /// </summary>
    private void UpdateTimer(TimeSpan interval)
    {
        if (Inst != null)
        {
            Inst.remainingTimeTextUI.text = TimeUtils.GetTimeString(interval);
        }
    }

    /// <summary>
    /// Closes the clouds, runs Refresh under them, waits for both fetches to clear isRefreshing,
    /// then lets the clouds open. If Refresh returns at its null-reference guard, the wait depends
    /// only on the value isRefreshing already had.
    /// </summary>
    public IEnumerator RefreshClubUI()
    {
        while (!LoadingClouds.Inst) {
            yield return null;
        }
        LoadingClouds.Inst.StartLoading(true);
        while (LoadingClouds.Inst.IsCloudClosing) {
            yield return null;
        }
        Refresh();
        while (isRefreshing)
        {
            yield return null;
        }
        LoadingClouds.Inst.waiting = false;
    }

    /// <summary>
    /// Clears and rebuilds the header synchronously, then fetches the club and, on success, the
    /// current perk. The fetches answer through callbacks that may run later, which is why they
    /// check the UI references again.
    /// </summary>
    private void Refresh()
    {
        if (clubNameTextUI == null || clubIconImgUI == null || clubIconImgUI2==null
            || remainingTimeTextUI == null || perkIslandTimeBoardGO == null)
        {
            return;
        }

        isRefreshing = true;
        GiftShopCfg giftShopCfg;
        // The gift shop island is visible only when the feature is on and a gift shop config
        // exists.
        if (GiftShopDBCfg.Inst.GIFTSHOP_FEATURE_ON)
        {
            giftShopCfg = GiftShopDBCfg.Inst.GetGiftShop();
            if (giftShopCfg == null)
            {
                this.giftshopIslandGO.SetActive(false);
            }
            else
            {
                this.giftshopIslandGO.SetActive(true);
            }
        }
        else
        {
            this.giftshopIslandGO.SetActive(false);
        }

        string userId = PlayerData.GetPlayerData().userId;
        // Clears the old club name, icon and countdown before the fetch, so stale values are not
        // shown while it is pending.
        clubNameTextUI.text = null;
        clubIconImgUI.sprite = null;
        clubIconImgUI2.sprite = null;
        remainingTimeTextUI.text = string.Empty;
        perkIslandTimeBoardGO.SetActive(false);
        // The title reads "time remaining" during an event and "starts in" otherwise, matching the
        // countdown that UpdateTimer or OnPerksSynced writes.
        if(ClubPerksCfgManager.Inst.CurrentEvent != null)
        {
            remainingTimeTitleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.EVENT_TIME_REMAINING);
        }
        else
        {
            remainingTimeTitleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.EVENT_START_IN);
        }
        
        UpdateTributeBadge(null);

        //club info
        ClubsOperationManager.Inst.GetClubByUserId(userId, (club, error) =>
        {
            if (error != null)
            {
                TPL.Error("Fetch club information for myself failed..." + PlayerData.GetPlayerData().userId + " " + error.ToString(), TPL.Topic.NONE);
                // NOT_FOUND gets the member-already-left message instead of the server's. Both
                // alerts hide this screen on OK.
                if (error.code == GAENetworkError.NOT_FOUND)
                {
                    GenericDialog.Inst.Alert(
                        error.alertTitle,
                        ClubsText.MEMBER_ALREADY_LEFT,                        
                        "OK", () => {
                            Hide();
                        },
                        DialogType.ALERT);
                }
                else
                {
                    GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", () => {
                        Hide();
                    },
                                DialogType.ALERT);
                }

                isRefreshing = false;
            }
            else
            {
                // The callback can arrive after the screen's objects are destroyed. Unity's null
                // check is then true, and the callback stops here.
                if (clubNameTextUI == null || clubIconImgUI == null || clubIconImgUI2 == null)
                {
                    isRefreshing = false;
                    return;
                }

                clubNameTextUI.text = club.name;
                clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(club.iconId);
                clubIconImgUI2.sprite = clubIconImgUI.sprite;

                TripeaksAnalyticsV2.SendUIEvent("clubs_island", "show", string.Empty, string.Empty, club.clubId);

                //perks info
                ClubsOperationManager.Inst.GetCurrentPerk(club.clubId, (perks, perkError) =>
               {
                   if (perkError != null)
                   {
                       if (perkError.code != ClubsOperationError.CLUB_NO_EVENT_ERROR)
                       {
                           TPL.Error(perkError.ToString(), TPL.Topic.PERKS);
                       }
                       else
                       {
                           OnPerksSynced(null);
                       }
                       isRefreshing = false;
                    }
                   else
                   {
                       isRefreshing = false;
                   }
               }, false);
            }
        });
    }

    /// <summary>
    /// Sequence order: wait for LoadingClouds to exist, close the clouds and wait until they have
    /// closed, build the screen under them, release the clouds and wait for their animation, then
    /// finish. Without clouds, OnDidStartShow and OnDidFinishShow run in the same frame.
    /// </summary>
    protected IEnumerator DoShow(ShowCfg cfg) {
        if (cfg.needLoadingClouds) {
            while (!LoadingClouds.Inst) {
                yield return null;
            }
            LoadingClouds.Inst.StartLoading(true);
            while (LoadingClouds.Inst.IsCloudClosing) {
                yield return null;
            }
        }

        // Runs while the screen is covered, so hiding the previous context and rebuilding the UI
        // are not seen.
        OnDidStartShow(cfg);
        
        // close clouds
        if (cfg.needLoadingClouds) {
            LoadingClouds.Inst.waiting = false;
            while(LoadingClouds.Inst.IsAnimating) {
                yield return null;
            }
        }

        OnDidFinishShow();

    }

    /// <summary>
    /// The panel is activated before OnPerksSynced and Refresh. SetPerkAnimationState skips
    /// animators that are not active in the hierarchy. The back button stays paused from here until
    /// OnDidFinishShow.
    /// </summary>
    protected void OnDidStartShow(ShowCfg cfg) {
        if (NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen())
        {
            NewUICompatibilityHelper.Inst.CloseAllBriefcases();
        }

        if (cfg.updateFromContext) {
            // The world map is checked first. An island is recorded only when no world map is
            // showing. If neither is showing, fromContext keeps its earlier value.
            WorldMapController oldWorldMapController = WorldMapSwitch.Inst.GetActiveWorldMapController();
            if (oldWorldMapController != null && oldWorldMapController.IsShowing()) {
                oldWorldMapController.Hide();
                fromContext = oldWorldMapController;
            } else {
                IslandController currentIsland = IslandController.CurrentController;
                if (currentIsland != null && currentIsland.IsShowing()) {
                    currentIsland.Hide();
                    fromContext = currentIsland;
                }
            }
        }

        NewUICompatibilityHelper.Inst.HideExpertLevelButton(null);
        panel.SetActive(true);
        // OnPerksSynced(null) sets the inactive island as a baseline. The fetches started by
        // Refresh can then replace it.
        OnPerksSynced(null);//initialize, refresh with old cache
        Refresh();
        Jukebox.Inst.PlayMusic("Music_happyDays", 0.5f);
        SeasonalController.Inst.ClearFX();
        TriPeaksDeco.Inst.HideDeco(false);
        ClubHudButtonController.Inst.Hide();
        IslandBackButtonController.Inst.Hide();
        WorldSelectorButtonController.Inst.Hide();
        HardwareEventsUtils.PauseBackBtn();

        if (ClubPerksCfgManager.Inst.CurrentEvent != null)
        {
            remainingTimeTitleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.EVENT_TIME_REMAINING);
        }
        else
        {
            remainingTimeTitleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.EVENT_START_IN);
        }
     
        // FTUE priority is CLUB_HOUSE, then ENTRY, then PERK_EXPIRATION, and the last only while
        // an event is running. The DIPS trigger fires only when no FTUE dialog is shown.
        PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.CLUB_HOUSE, null);
        if (ftueCfg == null)
        {
            ftueCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.ENTRY, null);
        }
        if (ftueCfg == null && ClubPerksCfgManager.Inst.CurrentEvent != null)
        {
            ftueCfg = PerkFtueDataMgr.Inst.CheckShow(PerkFtueCfgDB.Category.PERK_EXPIRATION, null);
        }
        if (ftueCfg != null)
        {
                PeleDialogUIController.LoadAndCall((PeleDialogUIController inst) => 
                {
                    inst.ShowWithCfg(ftueCfg, this.PerkFtueClickHandler, this.gameObject, ftue_analytics_location);
                });
        }
        else
        {
            DIPSCfg.Inst.Trigger(DIPSTriggerType.CLUB_MAIN);     
        }
    }

    /// <summary>
    /// Resumes the back button paused in OnDidStartShow and binds it to Hide under a key that
    /// OnDidFinishHide unregisters with the same string. The EverJoinedClub flag is set on each
    /// completed show.
    /// </summary>
    protected void OnDidFinishShow() {
        ChatManager.Inst.TryShow();
        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.RegisterBackBtnEvent("Club Main Screen", Hide);
        FlagInventory.Inst.EverJoinedClub = true;
    }

    /// <summary>
    /// Same cloud pattern as DoShow. The close analytics event uses the cached club id and is sent
    /// after the clouds have opened.
    /// </summary>
    protected IEnumerator DoHide(HideCfg cfg) {
        if (cfg.needLoadingClouds) {
            while (!LoadingClouds.Inst) {
                yield return null;
            }
            LoadingClouds.Inst.StartLoading(true);
            while (LoadingClouds.Inst.IsCloudClosing) {
                yield return null;
            }
        }

        OnDidStartHide(cfg);

        // close clouds
        if (cfg.needLoadingClouds) {
            LoadingClouds.Inst.waiting = false;
            while (LoadingClouds.Inst.IsAnimating) {
                yield return null;
            }
        }

        TripeaksAnalyticsV2.SendUIEvent("clubs_island", "close", string.Empty, string.Empty, ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall());
        OnDidFinishHide();

    }

    /// <summary>
    /// The panel is deactivated before any previous screen is restored. Example: with fromContext
    /// set to an island and overridenFromContext set to a world map, the world map is shown and
    /// fromContext is still cleared.
    /// </summary>
    protected void OnDidStartHide(HideCfg cfg) {
        if(panel!=null)
        {
            panel.SetActive(false);
        }

        if (cfg.exitAndClearPrecontext) {
            if (fromContext != null || cfg.overridenFromContext != null) {
                object ctx = cfg.overridenFromContext != null? cfg.overridenFromContext : fromContext;
                if (ctx is WorldMapController) {
                    ((WorldMapController)ctx).Show(new WorldMapController.ShowConfig() {
                        needCloudLoadingAnimation = false
                    });
                }
                else if (ctx is IslandController)
                {
                        ContextSwitch.PresentBaseUI<IslandController>(null, null);
                }
                fromContext = null;
                // The prefab instance is unloaded only when a previous screen was restored. A hide
                // with no context, or with exitAndClearPrecontext false, keeps the instance
                // loaded.
                PrefabInstance.UnloadInstance(this);
            }
        }

        // Paused until OnDidFinishHide, so the back button cannot fire Hide again while the hide
        // sequence runs.
        HardwareEventsUtils.PauseBackBtn();

        // Closes an FTUE dialog that belongs to this screen, meaning the CLUB_HOUSE or ENTRY
        // categories.
        if (IsPeleShowingForFTUE() && PeleDialogUIController.Inst != null)
        {
            PeleDialogUIController.Inst.Hide();
        }

    }

    protected void OnDidFinishHide() {
        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.UnregisterBackBtnEvent("Club Main Screen", Hide);
    }

    /// <summary>
    /// The first perkLgh stones are activated and the rest deactivated, so the default of -1 hides
    /// all of them. The rest of the method returns early unless both island animators are active in
    /// the hierarchy. Each state plays layer 0 clips only when the animator is not already in that
    /// clip or its follow-up idle. This keeps repeated calls from refreshes and timer events from
    /// restarting animations.
    /// </summary>
    private void SetPerkAnimationState(PerkState state, int perkLgh =-1)
    {
        int i = 0;
        for (; i < perkLgh; i++)
        {
            perkStones[i].stoneAnimator.gameObject.SetActive(true);
        }
        for (; i < perkStones.Length; i++)
        {
            perkStones[i].stoneAnimator.gameObject.SetActive(false);
        }

        if (!perkAnimator.gameObject.activeInHierarchy || !volcanoAnimator.gameObject.activeInHierarchy)
        {
            return;
        }
        AnimatorStateInfo perkAnimatorState = perkAnimator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo volcanoAnimatorState = volcanoAnimator.GetCurrentAnimatorStateInfo(0);

        if (state == PerkState.NO_EVENT)
        {
            if (!perkAnimatorState.IsName("perksIsland_inactivate"))
            {
                perkAnimator.Play("perksIsland_inactivate", 0);
            }
            if(!volcanoAnimatorState.IsName("volcano_inactivate"))
            {
                volcanoAnimator.Play("volcano_inactivate", 0);
            }
            
            foreach (PerkStone stone in perkStones)
            {
                if(stone.stoneAnimator.gameObject.activeInHierarchy)
                {
                    AnimatorStateInfo stoneInfo = stone.stoneAnimator.GetCurrentAnimatorStateInfo(0);
                    if (!stoneInfo.IsName("perksIslandStone_hide"))
                    {
                        stone.stoneAnimator.Play("perksIslandStone_hide");
                    }
                }                
            }
        }
        else if (state == PerkState.IDLE)
        {
            // IDLE returns early when the island is already in its show or idle clip and the
            // volcano is in its show clip. In that case the stones are not touched either.
            if ((perkAnimatorState.IsName("perksIsland_perksShow") || perkAnimatorState.IsName("perksIsland_idle"))
                && (volcanoAnimatorState.IsName("volcano_perksShow") || volcanoAnimatorState.IsName("volcano_perksShow")))
            {
                return;
            }
            if (!perkAnimatorState.IsName("perksIsland_perksShow") && !perkAnimatorState.IsName("perksIsland_idle"))
            {
                perkAnimator.Play("perksIsland_perksShow", 0);
            }
            if (!volcanoAnimatorState.IsName("volcano_perksShow") && !volcanoAnimatorState.IsName("volcano_perksShow"))
            {
                volcanoAnimator.Play("volcano_perksShow", 0);
            }

            foreach (PerkStone stone in perkStones)
            {
                if (stone.stoneAnimator.gameObject.activeInHierarchy)
                {
                    AnimatorStateInfo stoneInfo = stone.stoneAnimator.GetCurrentAnimatorStateInfo(0);
                    // Any active stone not in its normal idle clip is sent to the show clip.
                    if (!stoneInfo.IsName("perksIslandStone_idleNormal"))
                    {
                        stone.stoneAnimator.Play("perksIslandStone_show");
                    }
                }
            }
        }
        else if (state == PerkState.IDLE_NOT_IGNITED)
        {
            if(perkAnimator.gameObject.activeInHierarchy && !perkAnimatorState.IsName("perksIsland_inactivate"))
            {
                perkAnimator.Play("perksIsland_inactivate", 0);
            }

            if(volcanoAnimator.gameObject.activeInHierarchy && !volcanoAnimatorState.IsName("volcano_inactivate"))
            {
                volcanoAnimator.Play("volcano_inactivate");
            }
            
            foreach (PerkStone stone in perkStones)
            {
                if (stone.stoneAnimator.gameObject.activeInHierarchy)
                {
                    AnimatorStateInfo stoneInfo = stone.stoneAnimator.GetCurrentAnimatorStateInfo(0);
                    if (!stoneInfo.IsName("perksIslandStone_idleNormal"))
                    {
                        stone.stoneAnimator.Play("perksIslandStone_show");
                    }
                }
            }
        }
        else if (state == PerkState.ALERT)
        {
            if (!perkAnimatorState.IsName("perksIsland_grumpy"))
            {
                perkAnimator.Play("perksIsland_grumpy", 0);
            }
            if(!volcanoAnimatorState.IsName("volcano_grumpy"))
            {
                volcanoAnimator.Play("volcano_grumpy");
            }
            
            foreach (PerkStone stone in perkStones)
            {
                if (stone.stoneAnimator.gameObject.activeInHierarchy)
                {
                    AnimatorStateInfo stoneInfo = stone.stoneAnimator.GetCurrentAnimatorStateInfo(0);
                    if (!stoneInfo.IsName("perksIslandStone_idleNormal"))
                    {
                        stone.stoneAnimator.Play("perksIslandStone_show");
                    }
                }
            }
        }
        else if (state == PerkState.ERUPTION)
        {
            // ERUPTION starts from the explode clip. It is skipped when the animator is already in
            // explode or eruption, so the explosion does not replay.
            if (perkAnimator.gameObject.activeInHierarchy && !perkAnimatorState.IsName("perksIsland_explode") && !perkAnimatorState.IsName("perksIsland_eruption"))
            {
                perkAnimator.Play("perksIsland_explode", 0);
            }
            if (volcanoAnimator.gameObject.activeInHierarchy && !volcanoAnimatorState.IsName("volcano_explode") && !volcanoAnimatorState.IsName("volcano_eruption"))
            {
                volcanoAnimator.Play("volcano_explode", 0);
            }

            foreach (PerkStone stone in perkStones)
            {
                if (stone.stoneAnimator.gameObject.activeInHierarchy)
                {
                    AnimatorStateInfo stoneInfo = stone.stoneAnimator.GetCurrentAnimatorStateInfo(0);
                    if (!stoneInfo.IsName("perksIslandStone_eruption"))
                    {
                        stone.stoneAnimator.Play("perksIslandStone_eruption");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Complete perks play activate unless the stone is already in activate or idleActivate.
    /// Incomplete perks play show unless the stone is already in show or idleNormal. Inactive
    /// stones are skipped.
    /// </summary>
    private void SetPerkActiveStatus(int perkIdx, bool active)
    {
        Animator stoneAnim = perkStones[perkIdx].stoneAnimator;
        if(!stoneAnim.gameObject.activeInHierarchy)
        {
            return;
        }
        AnimatorStateInfo stoneInfo = stoneAnim.GetCurrentAnimatorStateInfo(0);
        if (active)
        {
            if (!stoneInfo.IsName("perksIslandStone_activate") && !stoneInfo.IsName("perksIslandStone_idleActivate"))
            {
                stoneAnim.Play("perksIslandStone_activate");
            }
        }
        else
        {
            if (!stoneInfo.IsName("perksIslandStone_show") && !stoneInfo.IsName("perksIslandStone_idleNormal"))
            {
                stoneAnim.Play("perksIslandStone_show");
            }
        }
    }

    /// <summary>
    /// Each dialog click first asks for the next FTUE step in the same category and shows it with
    /// this handler. After the last step, a string extraData equal to the config's clickException
    /// simulates the matching button: it invokes the button's click-start event, then the handler.
    /// The dialog is hidden when no next step is shown.
    /// </summary>
    private void PerkFtueClickHandler(PerkFtueCfgDB.PerkFtueCfg cfg, object extraData = null)
    {
        PerkFtueCfgDB.PerkFtueCfg nextCfg = PerkFtueDataMgr.Inst.CheckShow(cfg.category, this.ftue_analytics_location);
        if (nextCfg != null)
        {
            PeleDialogUIController.LoadAndCall((PeleDialogUIController inst) =>
            {
                inst.ShowWithCfg(nextCfg, this.PerkFtueClickHandler, this.gameObject);
            }, false);
        }
        else
        {
            if (cfg.category == PerkFtueCfgDB.Category.CLUB_HOUSE && cfg.clickException != null && extraData is string && (string)extraData == cfg.clickException)
            {
                if (clubhouseButton != null)
                {
                    clubhouseButton.onClickStarted.Invoke();
                    ClubHouseButtonClicked();
                }

            }
            if (cfg.category == PerkFtueCfgDB.Category.ENTRY && cfg.clickException != null && extraData is string && (string)extraData == cfg.clickException)
            {
                if (perkIslandButton != null)
                {
                    perkIslandButton.onClickStarted.Invoke();
                    PerkIslandButtonClicked();
                }

            }
            if (PeleDialogUIController.Inst != null)
            {
                PeleDialogUIController.Inst.Hide();
            }
        }
    }

    /// <summary>
    /// True only while the dialog is showing a CLUB_HOUSE or ENTRY FTUE config. Other dialog uses
    /// return false and are left open by OnDidStartHide.
    /// </summary>
    private bool IsPeleShowingForFTUE()
    {
        if(PeleDialogUIController.Inst == null || !PeleDialogUIController.Inst.IsShowing())
        {
            return false;
        }
        PerkFtueCfgDB.PerkFtueCfg curCfg = PeleDialogUIController.Inst.cfg;
        if(curCfg == null)
        {
            return false;
        }

        if(curCfg.category == PerkFtueCfgDB.Category.CLUB_HOUSE || curCfg.category == PerkFtueCfgDB.Category.ENTRY)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A null model hides the whole tribute element. Otherwise the element shows when tributes are
    /// available or the volcano has erupted, and the count badge shows only for a positive count.
    /// Example: 0 tributes after an eruption shows the element without a badge; 2 tributes shows a
    /// badge reading "2".
    /// </summary>
    private void UpdateTributeBadge(ClubPerksModel perkInfo)
    {
        if(perkInfo == null)
        {
            tributeGo.SetActive(false);
            return;
        }

        int cnt = ClubPerkTributeManager.Inst.AvailableTributeCount;
        if(cnt> 0 || perkInfo.IsVolcanoErupted())
        {
            tributeGo.SetActive(true);
            if(cnt>0)
            {
                tributeBadgeGo.SetActive(true);
                tributeTextUI.text = cnt.ToString();
            }
            else
            {
                tributeBadgeGo.SetActive(false);
            }
        }
        else
        {
            tributeGo.SetActive(false);
        }
        
    }

    /// <summary>
    /// Stone i gets the numeral icon whose id is i + 1, so index 0 uses "1", unless its perk config
    /// names an overrideIcon. Null perks and perks without a config keep their current sprite.
    /// </summary>
    private void UpdateMedallion(ClubPerksModel perkInfo)
    {
        if(perkInfo == null || perkInfo.perksInfo == null)
        {
            return;
        }

        PerkModel[] perks = perkInfo.perksInfo;
        for(int i=0;i<perks.Length;i++)
        {
            PerkModel perk = perks[i];
            if(perk==null)
            {
                continue;
            }
            PerkCfgData cfg = perk.GetCfg();
            if(cfg!=null)
            {
                if(string.IsNullOrEmpty(cfg.overrideIcon))
                {
                    perkStones[i].perkStoneImg.sprite = FindSprite((i + 1).ToString());
                }               
                else
                {
                    perkStones[i].perkStoneImg.sprite = FindSprite(cfg.overrideIcon);
                }
            }            
        }
    }

    /// <summary>
    /// The first id match in islandPerkIcons wins, then specialIcons is searched. A null or
    /// unmatched id returns islandPerkIcons[0].
    /// </summary>
    private Sprite FindSprite(string iconId)
    {
        if(iconId != null)
        {
            foreach (PerkNumeralData.PerkNumIcon icon in islandPerkIcons)
            {
                if (icon.id == iconId)
                {
                    return icon.sprite;
                }
            }
            foreach (PerkNumeralData.PerkNumIcon icon in specialIcons)
            {
                if (icon.id == iconId)
                {
                    return icon.sprite;
                }
            }
        }

        return islandPerkIcons[0].sprite;
    }
}
