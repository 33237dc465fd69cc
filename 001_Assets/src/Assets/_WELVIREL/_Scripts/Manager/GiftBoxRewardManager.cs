/*
 * Runs the modal that opens a gift box or chest and deals its reward cards, as one scene-wide
 * instance reached through Inst. InitializedAndShow stores the coin total, rewards, box type,
 * thank ids and options, then calls Show. The base dialog's OnDidStartShow callback swaps the
 * music and starts the reveal, which animates one chest until its Idle state and then deals one
 * GiftCardController card per reward along a Bezier path. Only then do the exit and thank controls
 * appear. Closing flies the cards out, hides chest and dialog, restores the music and may reopen
 * the inbox. A key or mouse press switches dealing to fast reveals.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;

[CanUnloadPrefabInstance]
public class GiftBoxRewardManager : UIBaseModalDialogController
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. GiftCardController reads coinImgTran, totalCoins,
    /// kahunaUpsell and the power-up sprites through it, so cards need this instance to exist while
    /// they are set up.
    /// </summary>
    public static GiftBoxRewardManager Inst;

    public KahunaUpsellController kahunaUpsell;
    /// <summary>
    /// Hidden from the Inspector. Initialize runs only when showCfg asks for Luau activation, but
    /// Hide is called on every close.
    /// </summary>
    [HideInInspector]
    public LuauUpsellController luauUpsell;

    public GameObject ExitButtonObj;
    public GameObject thankGroupObj;
    /// <summary>
    /// Starts at the coin total passed to InitializedAndShow and is handed to each coin card's
    /// fly-over as its target text.
    /// </summary>
    public UnityEngine.UI.Text totalCoins;
    public Transform totalCoinIconTran;
    public Transform coinImgTran;
    /// <summary>
    /// Slot i receives reward i. Rewards past the last slot are not dealt, and slots past the last
    /// reward stay inactive.
    /// </summary>
    public Transform[] TreasureListItems;
    public Transform cardRewardPool;
    public GameObject cardReward;
    public GameObject kahunaGrpObj;

    [Header("Chest")]
    public Animator kahuna;
    public Animator pele;
    public Animator woodChest;
    public Animator goldChest;
    public Animator ancientChest;
    public Animator specialChest;
    public Animator giftbox1;
    public Animator giftbox2;
    public Animator giftbox3;
    public Animator giftboxFree;
    /// <summary>
    /// Chosen by EnableTreasureChest during the reveal and reused by the close sequence to play
    /// "Hide".
    /// </summary>
    Animator curChest;

    List<RewardShowCfg> rewardCfgList;
    GiftBoxType giftboxType;

    [Header("PowerUps")]
    public Sprite deactivator;
    public Sprite defroster;
    public Sprite fire;
    public Sprite hook;
    public Sprite magicEye;
    public Sprite moreTime;
    public Sprite peekABoo;
    public Sprite showNTell;
    public Sprite streakDouble;
    public Sprite unTrapped;
    public Sprite waveBreaker;
    public Sprite freeplay;
    public Sprite coinPile;
    public Sprite coinBag;
    public Sprite coinChest;

    [Header("Bezier Curve")]
    public Transform ctrlPoint1;
    public Transform ctrlPoint2;
    public Transform exitCtrlPoint;
    public Transform cardStartPos;
    public Transform cardExitPos;
    /// <summary>
    /// Taken from the same GameObject in Awake. It drives both the dealing flights (speed1/factor1)
    /// and the exit flights (speed2/factor2).
    /// </summary>
    BezierPathController bezierCurve;

    public ParticleSystem puff;
    /// <summary>
    /// Applied once a card has been reparented into its slot, after its flight ends.
    /// </summary>
    public Vector3 cardScale;

    /// <summary>
    /// Captured when the dialog starts showing, before the chest music replaces it, and played
    /// again on close.
    /// </summary>
    string lastPlayedMusic;

    #region Thank Variables
    string thankId;
    string senderId;
    string iapId;
    #endregion

    #region Show Cfg Variables
    /// <summary>
    /// Display options. When the whole object is null, Luau activation is skipped and the inbox is
    /// still brought back on close. The object is also passed as-is to the Kahuna upsell setup.
    /// </summary>
    public class ShowCfg {
        public bool isShowUpsellGroup;
        public bool isShowLuaoActivation;
        public bool isAlohaPointsValid;
        /// <summary>
        /// When false, closing stops right after restoring the music and the inbox is not reopened.
        /// </summary>
        public bool isBringbackInbox = true;
    }
    ShowCfg showCfg;
    #endregion

    #region State Variables
    /// <summary>
    /// Set before the thank request is sent, so that the close sequence that follows does not also
    /// log a thank_dismiss event.
    /// </summary>
    bool isThankBtnClicked;
    /// <summary>
    /// Raised by Update on any key or mouse press. ResetSkipping clears it again after a fast
    /// reveal.
    /// </summary>
    bool isSkipping;
    #endregion

    #region Loading Codes
    /// <summary>
    /// Loads the prefab if no instance exists yet (isLoaded reports this through Inst) and then
    /// calls action with the live instance. callOnFailure is forwarded unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<GiftBoxRewardManager> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<GiftBoxRewardManager>(
            isLoaded: () => Inst != null,
            onReady: () => action(Inst),
            callOnFailure: callOnFailure,
            activityIndicator: activityIndicator
        );
    }

    /// <summary>
    /// Coroutine form of LoadAndCall. callOnFailure is forced to true for UseType, and the caller's
    /// flag is checked inside onReady instead: action runs when Inst exists or the caller allowed
    /// failure. loaded is set in either case, so the wait loop below can finish.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, GiftBoxRewardManager> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;
        PrefabInstance.UseType<GiftBoxRewardManager>(
            isLoaded: () => Inst != null,
            onReady: () => {
                loaded = true;
                if (Inst != null || callOnFailure) {
                    result = action(Inst);
                }
            },
            callOnFailure: true,
            activityIndicator: activityIndicator
        );
        while (!loaded) yield return null;
        yield return result; //Returns a CoroutineHandle or null. Null does nothing in the calling coroutine
    }
    #endregion

    #region Monobehaviour Callbacks
    /// <summary>
    /// Keeps a single instance. A duplicate logs, destroys itself and returns before it can
    /// overwrite Inst. The canvas is then bound to the main camera, and the Bezier controller is
    /// fetched from this object.
    /// </summary>
    void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of GiftBoxRewardManager ...");
            Destroy(gameObject);
            return;
        }

        Inst = this;
        this.GetComponent<Canvas>().worldCamera = Camera.main;
        bezierCurve = this.GetComponent<BezierPathController>();
    }

    void OnDestroy()
    {
        // The identity check keeps a destroyed duplicate from clearing the live instance's
        // reference.
        if (Inst == this) {
            Inst = null;
        }
    }
    #endregion

    /// <summary>
    /// Every field must be stored before Show, because the show callback reads showCfg at once and
    /// the reveal sequence reads rewardCfgList and giftboxType. The thank ids and showCfg_ may be
    /// null.
    /// </summary>
    public void InitializedAndShow(long prevCoins, List<RewardShowCfg> rewardCfgList_, GiftBoxType giftboxType_, 
                                   string thankId_ = null, string senderId_ = null, string iapId_ = null, ShowCfg showCfg_ = null) 
    {
        showCfg = showCfg_;

        // Formats with group separators. For example, 12345 becomes "12,345" under an English
        // culture.
        totalCoins.text = prevCoins.ToString("N0");

        rewardCfgList = rewardCfgList_;
        giftboxType = giftboxType_;

        thankId = thankId_;
        senderId = senderId_;
        iapId = iapId_;

        Show();
    }

    /// <summary>
    /// Saves the current track before switching to the chest music, starts the reveal sequence on
    /// this object, and then sets up the Kahuna upsell with showCfg, which may be null.
    /// </summary>
    protected override void OnDidStartShow() 
    {
        lastPlayedMusic = Jukebox.Inst.LastPlayedMusic;
        Jukebox.Inst.PlayMusic("Music_chestCollect", 0.5f);

        base.OnDidStartShow();

        UpdateMgr.Inst.StartSequence(gameObject, DoStartGiftRewardSequence());

        kahunaUpsell.SetupKahunaUpsell(showCfg);
    }

    IEnumerator DoStartGiftRewardSequence() 
    {
        // Activates min(rewards, slots) slots. For example, 3 rewards with 6 slots activate slots
        // 0 to 2.
        for (int i = 0; i < Mathf.Min(rewardCfgList.Count, TreasureListItems.Length); i++) 
            TreasureListItems[i].gameObject.SetActive(true);

        yield return 0.5f;
        // Yielding the returned handle makes this sequence wait for the reveal to finish.
        yield return UpdateMgr.Inst.StartSequence(gameObject, DoRevealRewards());
    }

    //Animate and reveal all gift rewards
    IEnumerator DoRevealRewards() 
    {
        EnableTreasureChest();
        curChest.gameObject.SetActive(true);
        curChest.Play("Show");

        UpdateMgr.Inst.StartSequence(gameObject, PlayPuff(.28f));
        // The Unity null check on curChest also ends the wait if the chest object is destroyed.
        while (curChest && !curChest.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            yield return null;

        yield return UpdateMgr.Inst.StartSequence(gameObject, DoRevealTreasureListItems());

        ExitButtonObj.SetActive(true);
        //enable thank button group if valid
        if (!string.IsNullOrEmpty(thankId))
            thankGroupObj.SetActive(true);

        if (showCfg != null && showCfg.isShowLuaoActivation)
            luauUpsell.Initialize();
    }

    /// <summary>
    /// Pele boxes get no puff. The default fallback also shows the pele chest, but its giftboxType
    /// differs, so the puff still plays there.
    /// </summary>
    IEnumerator PlayPuff(float delay) 
    {
        if (giftboxType == GiftBoxType.pele) {
            yield break;
        }

        yield return delay;
        // Simulate with time 0 and restart true rewinds the system before emission is turned on,
        // so each show starts a fresh burst.
        puff.Simulate(0, true, true);
        var puffemit = puff.emission;
        puffemit.enabled = true;
        puff.Play();
    }

    /// <summary>
    /// Spawns an activity indicator from Resources and hides the thank group so it cannot be
    /// pressed again while the request runs. The callback ignores the error value: it removes the
    /// indicator, logs thank_send and starts the close sequence either way.
    /// </summary>
    public void OnClickThankButton() 
    {
        isThankBtnClicked = true;

        GameObject activityIndicator = Instantiate(Resources.Load("ActivityIndicator")) as GameObject;
        thankGroupObj.SetActive(false);
        ClubsOperationManager.Inst.GiveThanks(thankId, true, false, (ClubsOperationError error) => {
            if (activityIndicator != null) Destroy(activityIndicator);

            TripeaksAnalyticsV2.SendUIEvent("club_shop", "thank_send", iapId, senderId, thankId);
            UpdateMgr.Inst.StartSequence(gameObject, OnClickCloseButton());
        });
    }

    /// <summary>
    /// Logs thank_dismiss only when a thank was offered but not sent. It then hides the upsells and
    /// controls, flies the cards out, plays the chest's "Hide", and closes the dialog after the
    /// pause. The music is restored before the inbox check, so it is restored even when the inbox
    /// is not brought back.
    /// </summary>
    public IEnumerator OnClickCloseButton() 
    {
        if (!string.IsNullOrEmpty(thankId) && !isThankBtnClicked)
            TripeaksAnalyticsV2.SendUIEvent("club_shop", "thank_dismiss", iapId, senderId, thankId);

        kahunaUpsell.Hide();
        luauUpsell.Hide();

        ExitButtonObj.SetActive(false);
        thankGroupObj.SetActive(false);
        HideTreasureListItems();
        curChest.Play("Hide");

        yield return 0.8f;

        Hide();

        Jukebox.Inst.PlayMusic(lastPlayedMusic, 0.25f);
        if (showCfg != null && !showCfg.isBringbackInbox)
            yield break;

        // Reopens the inbox and, if a tab is active, refreshes it with UpdateInbox(true, 50) on
        // that tab's object.
        InboxUIController.LoadAndCall((InboxUIController inst) => {
            inst.Show();
            if(InboxManager.Inst.activeTab != null)
                UpdateMgr.Inst.StartSequence(InboxManager.Inst.activeTab.gameObject, InboxManager.Inst.activeTab.UpdateInbox(true, 50));
        });
    }

    //Initiate the card flow
    IEnumerator DoRevealTreasureListItems() 
    {
        for (int i = 0; i < TreasureListItems.Length; i++) 
        {
            if (i >= rewardCfgList.Count) 
                yield break;

            GameObject goCard = GetCard();
            GiftCardController giftCard = goCard.GetComponent<GiftCardController>();
            RewardShowCfg rewardCfg = rewardCfgList[i];
            // A null entry is skipped, so its slot receives no card.
            if (rewardCfg == null) 
                continue;

            //Hide Card
            goCard.SetActive(true);
            Animator cardAnimator = goCard.GetComponent<Animator>();
            cardAnimator.Play("Hide");

            //Initialize Card Content
            PoisTreasureCard.PoisTreasureCardReward treasureCardReward = new PoisTreasureCard.PoisTreasureCardReward(rewardCfg.item.rewardType);

            GiftboxItemCfg rewardItem = rewardCfg.item;

            treasureCardReward.rewardType = rewardItem.rewardType;
            PowerUp.PowerUpType powerupType = PowerUp.PowerUpType.None;

            Sprite rewardIcon = coinPile; //default
            Sprite giftboxIcon = null;

            switch (rewardItem.rewardType) 
            {
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
                    // Boundaries are inclusive: 500 gives a pile, 501 to 1000 a bag, and 1500 a
                    // chest.
                    if (rewardCfg.amnt <= 500) {
                        rewardIcon = coinPile;
                    } else if (rewardCfg.amnt <= 1000) {
                        rewardIcon = coinBag;
                    } else {
                        rewardIcon = coinChest;
                    }
                    break;
   
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
                    powerupType = rewardItem.powerupType;
                    break;

                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox:

                    GiftBoxCfg childGiftboxCfg = GiftBoxDBCfg.Inst.GetGiftBoxById(rewardItem.giftboxInGiftboxId);
                    if (childGiftboxCfg != null) 
                    {
                        giftboxIcon = GiftBoxRewardData.Inst.GetGiftboxImage(childGiftboxCfg.giftboxType);
                    }
                break;
            }

            treasureCardReward.coinRewardAmount = rewardCfg.amnt;

            // cardStartPos is passed as the card's parent reference, which the card hands to its
            // fly-over effects.
            giftCard.SetupGiftCard(treasureCardReward, powerupType, rewardIcon, giftboxIcon, cardStartPos, rewardCfg.isActive, rewardCfg.isPremiumVIP);
            // Not awaited: the flight from the pool to slot i runs alongside the next cards.
            UpdateMgr.Inst.StartSequence(MoveCard(goCard.transform, goCard.transform.position, TreasureListItems[i]));

            //Play SFX
            yield return 0.1f;

            Jukebox.Inst.PlaySFX("SFX_cardDeal", 1.0f);
            if (!isSkipping) 
            {
                if (treasureCardReward.rewardType != PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins) {
                    cardAnimator.Play("Reveal");
                    giftCard.PlayCardRevealSFX();
                    yield return 0.4f;
                }
            } 
            else 
            {
                cardAnimator.Play("RevealFast");
                giftCard.PlayCardRevealSFX();
                // Clears the flag after a delay, so a single press can speed up several
                // consecutive cards.
                UpdateMgr.Inst.StartSequence(ResetSkipping());
                yield return 0.15f;
            }
        }
    }

    IEnumerator ResetSkipping() 
    {
        yield return 0.5f;
        isSkipping = false;
    }

    /// <summary>
    /// The card stays under cardRewardPool for the whole flight and is moved into the slot only
    /// when it lands. Its local position is then set to Vector3.one and its scale to cardScale.
    /// </summary>
    IEnumerator MoveCard(Transform card, Vector3 startPos, Transform parent) 
    {
        yield return UpdateMgr.Inst.StartSequence(bezierCurve.gameObject, 
                                                bezierCurve.Move(
                                                card.transform, // (Transform) a card game object
                                                startPos, // (Vector3) start card position
                                                ctrlPoint1.position, // (Vector3) control point 1 location
                                                ctrlPoint2.position, // (Vector3) control point 2 location
                                                parent.position, // (Vector3) end card position
                                                bezierCurve.speed1, // (float) speed of first bezier curve
                                                bezierCurve.factor1), // (float) factor of first bezier curve
                                                SequenceType.Normal, true, false);

        card.SetParent(parent);
        card.localPosition = Vector3.one;
        card.localScale = cardScale;
    }

    /// <summary>
    /// Each call instantiates a new card. The scale is reset after SetParent, because reparenting
    /// keeps the world scale and would otherwise alter the local scale.
    /// </summary>
    GameObject GetCard() 
    {
        GameObject card = Instantiate(cardReward);
        card.transform.SetParent(cardRewardPool);
        card.transform.localScale = Vector3.one;

        return card;
    }

    /*
	 * Hide Cards - cards disappear
	 */

    void HideTreasureListItems() 
    {
        Jukebox.Inst.PlaySFX("SFX_cardDeal", 1.0f);
        for (int i = 0; i < TreasureListItems.Length; i++) 
        {
            foreach (Transform card in TreasureListItems[i]) 
            {
                card.SetParent(cardExitPos);
                card.GetComponent<Animator>().Play("Hide");

                UpdateMgr.Inst.StartSequence(HideCard(card));
            }
        }
    }

    /// <summary>
    /// Uses exitCtrlPoint for both control points. The card is destroyed only after it reaches
    /// cardExitPos.
    /// </summary>
    IEnumerator HideCard(Transform card) 
    {
        yield return UpdateMgr.Inst.StartSequence(bezierCurve.gameObject, 
                                                  bezierCurve.Move(card, 
                                                                  card.position, 
                                                                  exitCtrlPoint.position, 
                                                                  exitCtrlPoint.position, 
                                                                  cardExitPos.position, 
                                                                  bezierCurve.speed2, 
                                                                  bezierCurve.factor2),
                                                                  SequenceType.Normal, true, false);

        Destroy(card.gameObject);
    }

    /// <summary>
    /// Builds a card face with the same icon rules as the dealing loop, but takes the amount from
    /// amnt instead of rewardCfg and passes it to the two-argument reward constructor. A null
    /// rewardCfg leaves the card untouched.
    /// </summary>
    void InitializeItem(GiftCardController card, RewardShowCfg rewardCfg, int amnt, Transform parent) 
    {
        if (rewardCfg == null) {
            return;
        }

        Sprite rewardIcon = coinPile; //default
        Sprite giftboxIcon = null;
        GiftboxItemCfg rewardItem = rewardCfg.item;
        PoisTreasureCard.PoisTreasureCardReward.RewardType rewardType = rewardItem.rewardType;
        PowerUp.PowerUpType powerupType = PowerUp.PowerUpType.None;
        switch (rewardType)
        {
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
                if (amnt <= 500) {
                  rewardIcon = coinPile;
                } else if (amnt <= 1000) {
                    rewardIcon = coinBag;
                } else {
                    rewardIcon = coinChest;
                }
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
                powerupType = rewardItem.powerupType;
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox:
            GiftBoxCfg childGiftboxCfg = GiftBoxDBCfg.Inst.GetGiftBoxById(rewardItem.giftboxInGiftboxId);
                if (childGiftboxCfg != null) {
                    giftboxIcon = GiftBoxRewardData.Inst.GetGiftboxImage(childGiftboxCfg.giftboxType);
                }
                break;
        }

        //Initialize Card Content
        PoisTreasureCard.PoisTreasureCardReward treasureCardReward = new PoisTreasureCard.PoisTreasureCardReward(rewardType, amnt);

        card.SetupGiftCard(treasureCardReward, powerupType, rewardIcon, giftboxIcon, parent, rewardCfg.isActive, rewardCfg.isPremiumVIP);
    }

    /// <summary>
    /// Switches off all ten chest objects and then switches on exactly one, which becomes curChest.
    /// Unlisted box types fall back to the pele chest. kahunaGrpObj is switched on for kahuna but
    /// is not among the objects switched off here.
    /// </summary>
    void EnableTreasureChest() 
    {
        woodChest.gameObject.SetActive(false);
        goldChest.gameObject.SetActive(false);
        ancientChest.gameObject.SetActive(false);
        specialChest.gameObject.SetActive(false);
        giftbox1.gameObject.SetActive(false);
        giftbox2.gameObject.SetActive(false);
        giftbox3.gameObject.SetActive(false);
        giftboxFree.gameObject.SetActive(false);
        pele.gameObject.SetActive(false);
        kahuna.gameObject.SetActive(false);

        switch (giftboxType) 
        {
            case GiftBoxType.wood_box:
                woodChest.gameObject.SetActive(true);
                curChest = woodChest;
                break;
            case GiftBoxType.gold_box:
                goldChest.gameObject.SetActive(true);
                curChest = goldChest;
                break;
            case GiftBoxType.ancient_box:
                ancientChest.gameObject.SetActive(true);
                curChest = ancientChest;
                break;
            case GiftBoxType.event_chest:
                specialChest.gameObject.SetActive(true);
                curChest = specialChest;
                break;
            case GiftBoxType.pele:
                pele.gameObject.SetActive(true);
                curChest = pele;
                break;
            case GiftBoxType.kahuna:
                kahuna.gameObject.SetActive(true);
                kahunaGrpObj.gameObject.SetActive(true);
                curChest = kahuna;
                break;
            case GiftBoxType.giftbox_1:
                giftbox1.gameObject.SetActive(true);
                curChest = giftbox1;
                break;
            case GiftBoxType.giftbox_2:
                giftbox2.gameObject.SetActive(true);
                curChest = giftbox2;
                break;
            case GiftBoxType.giftbox_3:
                giftbox3.gameObject.SetActive(true);
                curChest = giftbox3;
                break;
            case GiftBoxType.giftbox_free:
                giftboxFree.gameObject.SetActive(true);
                curChest = giftboxFree;
                break;
            default:
                pele.gameObject.SetActive(true);
                curChest = pele;
                break;
        }
    }

    public bool IsShowing() 
    {
        // panel is the dialog root from the base controller.
        return panel.activeInHierarchy;
    }

    void Update()
    {
        // anyKeyDown includes mouse buttons, so a tap during dealing also triggers the fast
        // reveal.
        if (Input.anyKeyDown)
            isSkipping = true;
    }
}
