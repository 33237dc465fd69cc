/*
 * Drives the tutorial banner and card-highlight arrows, and holds the saved tutorial stage. The
 * public Show, Hide, ChangeTutorialText and arrow methods each start a coroutine through
 * UpdateMgr. Showing and hiding coordinate through mShowing, mHiding and mVisible: DoShow waits
 * out a hide and any open menu or coin-purchase UI, and DoHide waits out a show. Every arrow
 * coroutine runs until the shared showArrow flag is cleared, so HideArrow ends all of them at
 * once. Start loads the tutorial stage from GamePrefs, and the tutorialState property reads and
 * writes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TriPeaksTutorial : ReloadableMonoBehaviour {

    //tutorial saved data
    public const String KEY = "TutorialSavedData";

    public SavedData savedData;

    /// <summary>
    /// Stored under KEY, which GetInfo reports. Clone is a shallow MemberwiseClone; the only field
    /// is an enum, so the copy is independent.
    /// </summary>
    public class SavedData : IStorable, IStorableRoot {
        public TutorialState tutorialState;

        void IStorableRoot.GetInfo(out string key) {
            key = KEY;
        }

        public object Clone() {
            return MemberwiseClone();
        }
    }

    // tutorial data
    [Serializable]
    public class TutorialDeckInfo
    {
        public Card.FaceValue faceValue;
        public Card.Suit suit;
    }

    /// <summary>
    /// The initializer only fixes the array length at TriPeaks.numCards; the entries are null in
    /// code until filled.
    /// </summary>
    public TutorialDeckInfo[] tutorialDeck = new TutorialDeckInfo[TriPeaks.numCards];
    public TutorialDeckInfo[] tutorialDeck2 = new TutorialDeckInfo[TriPeaks.numCards];

    public enum TutorialState {
        Tutorial1Basic, // start from this tutorial stage
        Tutorial2Streak, // start from this tutorial stage
        Tutorial3Totem, // start from this tutorial stage
        Tutorial4Undo, // start from this tutorial stage
        NoTutorial, // no tutorial state needed
    }

    public enum TutorialTikiState {
        NoTutorial,

        Tutorial1TikiRed,
        Tutorial2TikiBlack,
        Tutorial3TikiGolden,
        Tutorial4TikiBlossom,
        Tutorial5TikiVolcano,
    }

    public Ixviro.V1_1.EventStates tutorialEventStates;
    public TextField tutorialTextField;
    public Anim2dPlayer tutorialBannerPrefab;
    public Anim2dPlayer greenIndicatorPrefab;
    public Anim2dPlayer redIndicatorPrefab;

    public static TriPeaksTutorial Inst;

    /// <summary>
    /// Reads and writes go straight to savedData, so this depends on savedData already being set,
    /// which Start does through GamePrefs.Load.
    /// </summary>
    public TutorialState tutorialState
    {
        get
        {
            return savedData.tutorialState;
        }
        set
        {
            savedData.tutorialState = value;
        }
    }

    /// <summary>
    /// NonSerialized keeps these input-gating flags runtime-only, so no inspector value carries
    /// into a session.
    /// </summary>
    [NonSerialized]
    public bool waitForActionPFCard = false;
    [NonSerialized]
    public bool waitForActionStockCard = false;
    [NonSerialized]
    public bool waitForActionWildCard = false;
    [NonSerialized]
    public bool waitForActionPlusSign = false;
    [NonSerialized]
    public bool waitForActionDeal = false;
    [NonSerialized]
    public bool waitForActionUndo = false;
    [NonSerialized]
    public bool waitForActionHold = false;
    [NonSerialized]
    public bool checkPlayablePFCardInput = true;
    [NonSerialized]
    public bool checkStockCardInput = true;
    [NonSerialized]
    public bool checkWildCardInput = true;
    [NonSerialized]
    public bool checkUndoInput = true;
    [NonSerialized]
    private bool mVisible = false;
    public bool IsVisible
    {
        get
        {
            return mVisible;
        }
    }
    [NonSerialized]
    private bool mShowing = false;
    private bool stopCheckingForTouches = false;
    private bool showArrow;
    private bool mHiding;

    const int kTrackAppear = 0;
    const int kTrackDisappear = 1;

    const int kTrackArrowAppear = 0;
    const int kTrackArrowLoop = 1;
    const int kTrackArrowDisappear = 2;

    public void MoveTutorialPosition(Vector3 movePosition) {
        tutorialBannerPrefab.transform.localPosition += movePosition;
    }

    /// <summary>
    /// The first instance becomes Inst and later ones leave it alone. OnDestroy clears Inst only
    /// when the destroyed object is that instance.
    /// </summary>
    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    /// <summary>
    /// Show and Hide run as SequenceType.RealTime sequences, while text changes and arrows use the
    /// shorter StartSequence overload.
    /// </summary>
    public CoroutineHandle Show(string tutorialText = "")
    {   
        return UpdateMgr.Inst.StartSequence(null, DoShow(tutorialText), SequenceType.RealTime, true);
    }

    public CoroutineHandle Hide()
    {   
        return UpdateMgr.Inst.StartSequence(null, DoHide(), SequenceType.RealTime, true);
    }

    public CoroutineHandle ChangeTutorialText(string tutorialText = "")
    {   
        return UpdateMgr.Inst.StartSequence(null, DoChangeTutorialText(tutorialText));
    }

    public CoroutineHandle ShowArrow(Card card, bool greenSelector = true, bool arrow = true) {
        return UpdateMgr.Inst.StartSequence(null, DoShowArrow(card, greenSelector, arrow));
    }

    public CoroutineHandle ShowArbitraryArrow(Vector3 screenPos) {
        return UpdateMgr.Inst.StartSequence(null, DoShowArbitraryArrow(screenPos, null));
    }

    public CoroutineHandle ShowArbitraryArrowLocalPos(Transform parent, Vector3 localOffset, Quaternion localRotation = default(Quaternion), Vector3 localScaleOverride = default(Vector3)) {
        return UpdateMgr.Inst.StartSequence(null, DoShowArbitraryArrow(localOffset, parent, localRotation, localScaleOverride));
    }

    public void HideArrow() {
        showArrow = false;
    }

    public IEnumerator DoShow(string tutorialText)
    {   
        // Waits for a running hide to finish, then does nothing if already visible. It then waits
        // until neither the menu panel nor the coin purchase UI is showing.
        while (mHiding)
        {
            yield return null;
        }
        if (mVisible == true)
        {
            yield break;
        }

        while (RalteroMenuUIController.Inst && RalteroMenuUIController.Inst.panel.activeInHierarchy) {
            yield return null;
        }

        while(CoinsPurchaseUI.Inst && CoinsPurchaseUI.Inst.IsShowing()) {
			yield return null;
		}

        // mShowing stays true across one frame after the "show" state change, so a DoHide started
        // in between waits rather than hiding mid-transition.
        mVisible = true;
        mShowing = true;
        tutorialEventStates.ChangeStateTo("show");
        yield return null;
        // The touch loop runs as its own sequence, so DoShow finishes without waiting for it.
        UpdateMgr.Inst.StartSequence(null, CheckForTouches(tutorialText), SequenceType.RealTime, true);
        mShowing = false;     
    }

    /// <summary>
    /// Draws the text, then idles until DoHide or ImmediateHide sets stopCheckingForTouches. The
    /// default text is used when ImmediateShow restarts the loop.
    /// </summary>
    IEnumerator CheckForTouches(string tutorialText = "Welcome to Tiki Island!") {
        stopCheckingForTouches = false;
        
        tutorialTextField.DrawLocalizedText(tutorialText);
        while (!stopCheckingForTouches) {
            yield return null;
        }
    }

    IEnumerator DoChangeTutorialText(string tutorialText)
    {
        // Plays the text animation in reverse, waits 0.25 s for it, swaps the text, then plays it
        // forward.
        tutorialBannerPrefab.Action("Play_textDisplayReverse");
        yield return WaitTimer.Wait(0.25f);
        tutorialTextField.DrawLocalizedText(tutorialText);
        tutorialBannerPrefab.Action("Play_textDisplay");
    }

    IEnumerator DoShowArrow(Card card, bool greenSelector = true, bool arrow = true) {
        // greenSelector false picks the red indicator. The coroutine ends at once if that prefab
        // or the card is null, leaving showArrow untouched.
        Anim2dPlayer indicatorPrefab = !greenSelector? redIndicatorPrefab : greenIndicatorPrefab;
        if (indicatorPrefab == null || card == null) {
            yield break;
        }

        showArrow = true;

        // The indicator is parented to card.root with an identity local transform, so it sits on
        // and moves with the card.
        Anim2dPlayer animCardArrow = SceneHelper.DuplicateOrReuseOnReload(indicatorPrefab);

        var animCardTransform = animCardArrow.transform;

        // Hide arrow if we're not highlighting an actual card.
        if (!arrow) {
            var arrowGroup = animCardTransform.Find("group/loc_layer/arrowgroup");
            if (arrowGroup) {
                arrowGroup.gameObject.SetActive(false);
            }
        }

        animCardTransform.parent = card.root;
        animCardTransform.localPosition = Vector3.zero;
        animCardTransform.localRotation = Quaternion.identity;
        animCardTransform.localScale = Vector3.one;

        // Lifecycle: "display" plays until it ends or showArrow is cleared, "pulse" runs while
        // showArrow holds, then "hide" plays to its end and the object is destroyed.
        animCardArrow.Action("Play_display");
        while (showArrow && animCardArrow.isPlaying) {
            yield return null;
        }

        animCardArrow.Action("Play_pulse");
        while (showArrow) {
            yield return null;
        }

        // The hide animation always plays to completion, even when HideArrow was called during
        // display.
        animCardArrow.Action("Play_hide");
        while (animCardArrow.isPlaying) {
            yield return null;
        }

        GameObject.Destroy(animCardArrow.gameObject);

        yield return null;
    }

    IEnumerator DoShowArbitraryArrow(Vector3 screenPos, Transform worldTransform, Quaternion localRotation = default(Quaternion), Vector3 localScaleOverride = default(Vector3)) {
        var indicatorPrefab = greenIndicatorPrefab;

        if (indicatorPrefab == null) {
            yield break;
        }

        showArrow = true;

        Anim2dPlayer animCardArrow = SceneHelper.DuplicateOrReuseOnReload(indicatorPrefab);

        var animCardTransform = animCardArrow.transform;

        var borderGroup = animCardTransform.Find("group/loc_layer/bordergroup");
        if (borderGroup) {
            borderGroup.gameObject.SetActive(false);
        }

        // With no parent, screenPos is a viewport point (x and y in 0..1) and z is the distance
        // from the camera. A z outside 2..20 becomes 5; for example, (0.5, 0.5, 0) places the
        // arrow at screen centre, 5 units in front of the camera for its layer.
        if(worldTransform == null) {
            if (screenPos.z < 2f || screenPos.z > 20f) {
                screenPos.z = 5f;
            }
            animCardTransform.parent = null; // reseting the parent 
            animCardTransform.localPosition = SceneHelper.GetMainCamera(animCardArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
            animCardTransform.localScale = Vector3.one;
        }else {
            animCardTransform.parent = worldTransform;
            animCardTransform.localPosition = screenPos;
            animCardTransform.localScale = localScaleOverride;
        }

        animCardTransform.localRotation = localRotation;

        // One frame passes after placement before the display animation starts.
        yield return null;

        animCardArrow.Action("Play_display");
        while (showArrow && animCardArrow.isPlaying) {
            yield return null;
        }

        animCardArrow.Action("Play_pulse");
        while (showArrow) {
            yield return null;
        }

        animCardArrow.Action("Play_hide");
        while (animCardArrow.isPlaying) {
            yield return null;
        }

        GameObject.Destroy(animCardArrow.gameObject);

        yield return null;
    }
    /// <summary>
    /// Flips visibility and ends the touch loop at once, with no "hide" state change or vignette
    /// change.
    /// </summary>
    public void ImmediateHide()
    {
        mVisible = false;
        stopCheckingForTouches = true;
    }

    /// <summary>
    /// The touch loop is restarted only if it had been stopped, and it runs as a Normal sequence
    /// with the default text.
    /// </summary>
    public void ImmediateShow() {
        mVisible = true;
        if (stopCheckingForTouches) {
            stopCheckingForTouches = false;
            UpdateMgr.Inst.StartSequence(null, CheckForTouches(), SequenceType.Normal, true);
        }
    }

    /// <summary>
    /// Waits for a pending show, and does nothing if the banner is not visible. It sets mHiding so
    /// a DoShow arriving during the hide waits.
    /// </summary>
    public IEnumerator DoHide()
    {
        while(mShowing)
        {
            yield return null;
        }
        if( mVisible == false )
        {
            yield break;
        }
        mHiding = true;
        stopCheckingForTouches = true;
        mVisible = false;
        tutorialEventStates.ChangeStateTo("hide");
        VignetteFX.Enable(false);
        mHiding = false;      
    }

    /// <summary>
    /// 0.001 nearly freezes gameplay, and false restores PauseManager's unpaused scale. Nothing
    /// changes while PauseManager reports a pause, so a real pause is never overridden.
    /// </summary>
    void StallGame(bool yes)
    {
        if (!PauseManager.Inst.IsPaused()) {
            Time.timeScale = yes ? 0.001f : PauseManager.Inst.UnpausedTimeScale;
        }
    }

    /// <summary>
    /// savedData is filled here, so tutorialState must not be used before Start runs.
    /// </summary>
    void Start() {
        GamePrefs.Load(ref savedData);
    }
}
