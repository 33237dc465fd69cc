/*
 * Runs the VIP main screen's show and hide lifecycle through a single live instance held in Inst.
 * When the panel starts showing, it locks its buttons and hides the club, quest or world map, the
 * chat and the HUD. It then fills the benefits display and starts a real-time entry coroutine,
 * which waits for the panel and rainbow animators to reach "Idle" before unlocking the buttons,
 * HUD and scrolling, running FTUE and rainbow progression, and restoring chat. Exiting sets a
 * static flag that makes the start of hiding restore the other screens, and back-button handling
 * is registered when showing finishes and unregistered when hiding finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Ixviro.V1_1;

/// <summary>
/// Controller for the main VIP UI
/// </summary>
public class VIPMainUIController : UIBaseController {
    // Singleton instance
    public static VIPMainUIController Inst;

    /// <summary>
    /// Static flag shared by every instance; this class only sets it to true, in HideSequence
    /// before Hide, so OnDidStartHide then shows the club, world map, quest and UI elements again.
    /// </summary>
    public class HideVIPMainCfg
    {
        public static bool initializeMainGame = false;
    }

    // Reference to VIPMainBenefitsController
    public VIPMainBenefitsController benefitsController;

    // Reference to Next Level Benefits
    public GameObject nextLevelBenefitsObj;

    // Buttons
    public BetterButton moreInfoButton, timerButton, buyButton, exitButton;

    //Text references
    public UnityEngine.UI.Text ptsNextLevelText;

    // Big Rainbow
    public GameObject mainRainbowMeterPrefab;
    /// <summary>
    /// Found in OnDidStartShow on the first child of mainRainbowMeterPrefab; it stays null when
    /// that prefab is unset, which makes IsRainbowIdle report idle and skips rainbow progression.
    /// </summary>
    private VIPRainbowController rainbowController;

    //ScrollRect 
    public ScrollRect parentScrollRect;

    //Text references
    public UnityEngine.UI.Text passBadgeText;

    //Game object references
    public GameObject passBadgeObj;
    public GameObject sneakPreview;

    //Big Kahuna animator
    public Animator BigKahunAnimator;
    
    private CoroutineHandle ftueSequence;
    /// <summary>
    /// Records whether chat was open at show time so EntryMainSequence reopens it only in that
    /// case.
    /// </summary>
    private bool hideClubChat = false;

    /// <summary>
    /// PrefabInstance.UseType gets a readiness test (Inst non-null) and a callback that runs the
    /// action on Inst; callOnFailure and activityIndicator pass through unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<VIPMainUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<VIPMainUIController>(
            () => { return Inst != null; },
            () => { action(Inst); },
            callOnFailure,
            activityIndicator);
    }

    /// <summary>
    /// The first instance claims Inst; a later one destroys only this component, not its
    /// GameObject, yet still sets the canvas camera below.
    /// </summary>
    void Awake() {
        if (Inst == null) {
            Inst = this;
        } else {
            Destroy(this);
        }
        gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    /// <summary>
    /// Clears Inst only when it points here, so a destroyed duplicate does not null out the live
    /// instance.
    /// </summary>
    void OnDestroy() {
        if (Inst == this) {
            Inst = null;
        }
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        VIPMainSceneController.Inst.PlayEntrySound();

        // Buttons stay locked until EntryMainSequence finishes waiting for the intro animations.
        ToggleAllMainUIButtons(false);

        // During a special entry, a skip coroutine lets a click jump the panel animator straight
        // to Idle.
        if(VIPMainController.Inst.isShowingSpecialEntry)
            UpdateMgr.Inst.StartSequence(CheckSpecialSkipSequence(), SequenceType.Normal);
        
        // Send Tripeaks analytics for UI screen showing
        TripeaksAnalyticsV2.SendUIEvent("vip", "main_show", string.Empty, string.Empty, string.Empty, VIPSyncNamespace.Inst.GetVIPLevel(), VIPSyncNamespace.Inst.GetLifeTimeVIPPoints());

        // Hide worldMap and club/quest so we can show the VIP panel
        if (ClubMainScreenController.IsShowing)
            NewUICompatibilityHelper.Inst.HideClub();
        else if (DCBaseUIController.IsShowing)
            NewUICompatibilityHelper.Inst.HideQuest();
        else
            NewUICompatibilityHelper.Inst.HideWorldMap();

        // Only one of club, quest or world map is hidden above, in that priority order, but the
        // shared UI elements are always hidden.
        NewUICompatibilityHelper.Inst.HideUIElements();

        // Scrolling stays off during the entry animation and is turned back on in
        // EntryMainSequence.
        if(parentScrollRect != null)
            parentScrollRect.enabled = false;

        if(VIPLevelupCfgDB.Inst.SNEAK_PREVIEW_ON && sneakPreview != null)
            sneakPreview.SetActive(true);

        // Hide club chat
        this.hideClubChat = false;
        if(ChatUIController.Inst != null && ChatUIController.Inst.panel.activeSelf)
        {
            this.hideClubChat = true;
            ChatUIController.Inst.Hide();
        }

        // Hide HUD
        if (RalteroHud.Inst != null)
        {
            // A pending VIP notification is consumed here: the flag is cleared and the HUD
            // indicator switched off.
            if(VIPMainController.Inst.isNotificationOn)
            {
                VIPMainController.Inst.isNotificationOn = false;
                RalteroHud.Inst.ToggleVIPNotify(false);
            }

            RalteroHud.Inst.ToggleVIPHud(false);
            RalteroHud.Inst.Hide();
        }

        // False because this setup comes from opening the screen rather than from a level upgrade.
        ProcessVIPMainBenefits(false);

        if (VIPTimerController.Inst != null)
            VIPTimerController.Inst.StartTimer();

        // This lookup must happen before EntryMainSequence starts, because IsRainbowIdle and
        // GetMainRainbowController read the field it sets.
        if (mainRainbowMeterPrefab != null)
        {
            GameObject controllerRainbowObj = mainRainbowMeterPrefab.transform.GetChild(0).gameObject;
            rainbowController = controllerRainbowObj.GetComponent<VIPRainbowController>();
        }
        
        UpdateMgr.InstGuaranteed.StartSequence(gameObject, EntryMainSequence(), SequenceType.RealTime);
        
        // Back is paused for the whole entry, then resumed and bound to OnExitButtonClick once
        // showing finishes.
        HardwareEventsUtils.PauseBackBtn();
    }

    protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();

        HardwareEventsUtils.ResumeBackBtn();
        // Keyed by the type name; OnDidFinishHide unregisters with the same key and handler.
        HardwareEventsUtils.RegisterBackBtnEvent(typeof(VIPMainUIController).Name, OnExitButtonClick);
    }

    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();
        
        if(HideVIPMainCfg.initializeMainGame)
        {
            NewUICompatibilityHelper.Inst.ShowClub();
            NewUICompatibilityHelper.Inst.ShowWorldMap();
            NewUICompatibilityHelper.Inst.ShowQuest();
            NewUICompatibilityHelper.Inst.ShowUIElements();
        }
    }

    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();

        HardwareEventsUtils.UnregisterBackBtnEvent(typeof(VIPMainUIController).Name, OnExitButtonClick);
    }

    //-------------------------------START OF MAIN-----------------------------------
    /// <summary>
    /// Coroutine for the main entry sequence
    /// </summary>
    IEnumerator EntryMainSequence()
    {
        // Polls once per frame; the special-entry flag is cleared only after the panel animator's
        // layer 0 reaches "Idle", naturally or through the skip sequence.
        while(!IsPanelIdle())
            yield return null;

        // Disable Special Entry Sequence
        if(VIPMainController.Inst.isShowingSpecialEntry)
            VIPMainController.Inst.isShowingSpecialEntry = false;

        while(!IsRainbowIdle())
            yield return null;

        CheckAndPlayKahunaShow();

        RalteroHud.Inst.Show();
        ToggleAllMainUIButtons(true);

        if(parentScrollRect != null)
            parentScrollRect.enabled = true;

        VIPMainController.Inst.CheckAndTriggerFtue(true);

        VIPRainbowController controller = this.GetMainRainbowController();

        if (controller != null)
        {
            // Yielding here delays the chat restore and the level-goal check until rainbow
            // progression completes.
            yield return VIPMainController.Inst.ProcessMainEntryRainbowProgression(controller);
        }

        if(hideClubChat)
            ChatUIController.Inst.Show();
        
        // Start LevelGoal progress
        VIPLevelGoalData.CheckProgress();
    }

    bool IsPanelIdle()
    {
        // Uses Unity's destroyed-object test, so a destroyed controller never counts as idle.
        if(!this)
            return false;
        
        return this.panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle");
    }

    bool IsRainbowIdle()
    {
        // With no rainbow found, this reports idle so the entry sequence does not wait on it.
        if(!this.rainbowController)
            return true;
        
        return this.rainbowController.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle");
    }

    /// <summary>
    /// Actually does the VIP Benefits, etc. setup.
    /// </summary>
    public void ProcessVIPMainBenefits(bool isFromLevelUpgrade)
    {
        if(benefitsController != null && VIPMainController.Inst != null)
        {
            // Show Main Overview information.
            VIPMainController.Inst.SetupMainBenefits(benefitsController, ptsNextLevelText, passBadgeText, passBadgeObj, true, isFromLevelUpgrade, false);
        }
    }
    
    /// <summary>
    /// Go back to main when exit/back button is pressed on Activation/Overview
    /// </summary>
    public void OnExitButtonClick()
    {
        // Unlike the entry sequence, this passes null instead of gameObject as the owner when
        // starting the coroutine.
        UpdateMgr.InstGuaranteed.StartSequence(null, HideSequence(), SequenceType.RealTime);
    }
    
    /// <summary>
    /// Coroutine used to execute code in OnExitButtonClick in the proper sequence.
    /// </summary>
    IEnumerator HideSequence()
    {
        // Must be set before Hide so OnDidStartHide sees it and restores the other screens.
        HideVIPMainCfg.initializeMainGame = true;

        Hide();

        Jukebox.Inst.PlayNoMusic(0.75f);

        // The 0.75 s wait matches the music fade above, so the VIP HUD and menu music come back
        // only after it ends.
        yield return new WaitForSeconds(.75f);

        if (RalteroHud.Inst != null)
        {
            RalteroHud.Inst.ToggleVIPHud(true);
        }

        // Return to TK menu music
        Jukebox.Inst.PlayMusic("Music_tikiMenu", 1.2f);
    }
    //-------------------------------END OF MAIN-----------------------------------

    //-------------------------------START OF ACTIVATION-----------------------------------

    /// <summary>
    /// Load up the VIP activation UI
    /// </summary>
    public void OnActivationButtonClick(bool isClickedFromOverview)
    {
        // Ignores repeat clicks while activation is already showing.
        if (VIPActivationUIController.Inst != null && VIPActivationUIController.Inst.IsShowing())
        {
            return;
        }

        ToggleAllMainUIButtons(false);
        VIPActivationUIController.LoadAndCall(inst =>
        {
            inst.Show();

            // The flag is only ever set to true here, never reset to false.
            if (isClickedFromOverview)
            {
                inst.isClickedFromOverview = true;
            }
        });

        if(isClickedFromOverview)
        {
            // The overview is hidden only once an activation instance exists, so there is never a
            // moment with neither panel loaded.
            UpdateMgr.Inst.StartSequence(HideActivationSequence());
        }
    }

    IEnumerator HideActivationSequence()
    {
        // Waits frame by frame for LoadAndCall to create the activation instance.
        while(VIPActivationUIController.Inst == null)
        {
            yield return null;
        }

        if (VIPOverviewUIController.Inst != null && VIPOverviewUIController.Inst.IsShowing())
            VIPOverviewUIController.Inst.Hide();
    }
    //-------------------------------END OF ACTIVATION-----------------------------------

    //-------------------------------START OF OVERVIEW-----------------------------------
    /// <summary>
    /// Load up the VIP overview UI
    /// </summary>
    public void OnOverviewButtonClick()
    {
        // Tests the overview panel's active state directly rather than calling IsShowing.
        if (VIPOverviewUIController.Inst != null && VIPOverviewUIController.Inst.panel.activeSelf)
            return;

        ToggleAllMainUIButtons(false);

        VIPOverviewUIController.LoadAndCall(inst =>
        {
            inst.Show();
        });
    }
    //-------------------------------END OF OVERVIEW-----------------------------------

    /// <summary>
    /// Toggles the VIPMain buttons on/off.
    /// </summary>
    /// <param name="toggle"></param>
    public void ToggleAllMainUIButtons(bool toggle)
    {
        // The fields are already BetterButtons; GetComponent fetches the BetterButton on the same
        // GameObject.
        moreInfoButton.GetComponent<BetterButton>().interactable = toggle;
        timerButton.GetComponent<BetterButton>().interactable = toggle;
        exitButton.GetComponent<BetterButton>().interactable = toggle;
        buyButton.GetComponent<BetterButton>().interactable = toggle;

        // The HUD's buy and main buttons follow the same lock so nothing can open another screen
        // mid-transition.
        if(RalteroHud.Inst != null)
        {
            RalteroHud.Inst.buyButton.interactable = toggle;
            RalteroHud.Inst.ralteroButton.interactable = toggle;
        }
    }

    /// <summary>
    /// Returns the main rainbow controller
    /// </summary>
    /// <returns></returns>
    public VIPRainbowController GetMainRainbowController()
    {
        // Returns the cached controller, or null when OnDidStartShow found none.
        return this.rainbowController != null ? this.rainbowController : null;
    }

    /// <summary>
    /// Toggles the next level benefit object.
    /// </summary>
    /// <param name="toggle"></param>
    public void ToggleNextLevelBenefitsObj(bool toggle)
    {
        nextLevelBenefitsObj.SetActive(toggle);
    }

    /// <summary>
    /// Whether the panel is showing
    /// </summary>
    public bool IsShowing()
    {
        return this.panel != null && this.panel.activeSelf;
    }

    /// <summary>
    /// Check and trigger the Kahuna animation fadeIn
    /// </summary>
    public void CheckAndPlayKahunaShow()
    {
        // No show-up animation plays once the VIP timer has expired.
        if(VIPMainController.Inst.HasVIPTimerExpired())
            return;

        AnimatorStateInfo currentInfo = this.BigKahunAnimator.GetCurrentAnimatorStateInfo(0);
        // Skips replaying the show-up animation when the animator is already in either idle state.
        if(currentInfo.IsName("idle_1") ||
           this.BigKahunAnimator.GetCurrentAnimatorStateInfo(0).IsName("BigKahuna_idle2"))
            return;

        this.BigKahunAnimator.Play("BigKahuna_showUp");
    }

    /// <summary>
    /// Triggers the Kahuna animation for exit
    /// </summary>
    public void PlayKahunaExit()
    {
        this.BigKahunAnimator.Play("Exit");
    }

    public void CheckAndPlayKahunaHide()
    {
        AnimatorStateInfo currentInfo = this.BigKahunAnimator.GetCurrentAnimatorStateInfo(0);
        // Never interrupts an exit in progress, and does not restart "down" if it is already
        // playing.
        if(currentInfo.IsName("Exit"))
            return;

        if(!this.BigKahunAnimator.GetCurrentAnimatorStateInfo(0).IsName("down"))
            this.BigKahunAnimator.Play("down");
    }

    public void PlayKahunaIdle()
    {
        this.BigKahunAnimator.Play("idle_1");
    }

    /// <summary>
    /// Wait for input when doing special entry
    /// </summary>
    IEnumerator CheckSpecialSkipSequence()
    {
        // The 1 s delay keeps the click that opened the screen from also skipping its entry.
        Animator anim = this.panel.GetComponent<Animator>();
        yield return new WaitForSeconds(1f);

        while(true)
        {
            // The first left click or touch after that forces the panel animator to Idle and ends
            // the special entry, which lets EntryMainSequence continue.
            if(Input.GetMouseButtonDown(0))
            {
                anim.Play("Idle");
                VIPMainController.Inst.isShowingSpecialEntry = false;
                break;
            }
            yield return null;
        }
    }

    public IEnumerator PlayFtue(PerkFtueCfgDB.Category category)
    {
        // Runs the FTUE for the category with this controller's GameObject as its target and
        // finishes only when that sequence ends.
        yield return VIPFtueController.Inst.PlayFtueSequence(category, transform.gameObject);
    }
}
