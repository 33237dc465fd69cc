/*
 * Shows a two-page book of portrait collection goals, either for the local player or for another
 * player whose goal data is fetched from the server first. Showing runs in stages: DoShow waits
 * for the main menu to hide, and OnDidStartShow builds the left and right pages from prefabs and
 * fills them with the current collection's goals. OnDidFinishShow waits for that stage, builds the
 * hidden flipper pages and enables paging. A page turn animates a flipper page whose two faces
 * hold the old and new collection while the real pages underneath are refilled. Hiding reopens the
 * main menu with its cached profile config and destroys the items the pages created.
 */
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Ixviro;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class PortraitCollectionUIController : UIBaseController
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static PortraitCollectionUIController Inst;

    /// <summary>
    /// Left pages hold this many portraits; right pages have one more slot, used for the collection
    /// gift item.
    /// </summary>
    private const int MAX_PORTRAITS_PER_PAGE = 6;

    public Ixviro.V1_1.BetterButton fbResetBtn;
    public GameObject fbBtnDisableImgGO;
    public GameObject fbBtnDisableTxtGO;
    public GameObject loadingGO;
    public GameObject leftDataContainer;
    public GameObject rightDataContainer;
    public GameObject portraitItemPrefab;
    public GameObject collectionGiftPrefab;
    public Ixviro.V1_1.BetterButton pageLeftBtn;
    public Ixviro.V1_1.BetterButton pageRightBtn;
    public GameObject leftPageContainer;
    public GameObject rightPageContainer;
    public Animator boxAnimator;
    public GameObject flipperPage;
    public Animator flipperAnimator;
    public GameObject flipperLeftPageContainer;
    public GameObject flipperRightPageContainer;
    public UnityEngine.UI.Text collectionTitle;
    public UnityEngine.UI.Text flipperCollectionTitle;
    public UnityEngine.UI.Text pageNumber;
    public UnityEngine.UI.Text collectedNumber;
    public GameObject userPortraitPI;
    private UserPortraitUIController userPortrait;
    public UnityEngine.UI.Text userName;
    public UnityEngine.UI.Text portraitTitle;
    public UnityEngine.UI.Text portraitDescription;
    public UnityEngine.UI.Text portraitStatus;
    public RectTransform progressBarXfm;
    public GameObject progressBar;
    public GameObject setPortraitBtn;

    /// <summary>
    /// Left page items, filled with portrait items by PopulatePage; six slots and no gift.
    /// </summary>
    private CollectionItem[] leftPagePortraitItems = new CollectionItem[6];
    /// <summary>
    /// Right page items: indices 0 to 5 hold portrait items and index 6 holds the collection gift
    /// item that PopulatePage creates.
    /// </summary>
    private CollectionItem[] rightPagePortraitItems = new CollectionItem[MAX_PORTRAITS_PER_PAGE + 1];
    /// <summary>
    /// Flipper copies of the two pages, built once showing has finished and filled with disabled
    /// buttons during a page turn.
    /// </summary>
    private CollectionItem[] flipperLeftPagePortraitItems = new CollectionItem[6];
    private CollectionItem[] flipperRightPagePortraitItems = new CollectionItem[MAX_PORTRAITS_PER_PAGE + 1];
    /// <summary>
    /// Item whose details fill the info panel; OnSetPortraitClicked acts on it.
    /// </summary>
    private CollectionItem selectedPortraitItem;
    /// <summary>
    /// Goal ids of the current collection as split by SetupGoalsForCollection: the first six shown
    /// goals go left and the rest go right.
    /// </summary>
    private List<string> leftPageGoals = new List<string>();
    private List<string> rightPageGoals = new List<string>();
    /// <summary>
    /// Index of the shown collection; the page number shows it plus one.
    /// </summary>
    private int currentPageIndex;
    private int numCollections;
    /// <summary>
    /// True from the start of DoTurnPage until it ends; a page click during that time plays the
    /// flipper's exit state instead of starting another turn.
    /// </summary>
    private bool isPageFlipping;
    /// <summary>
    /// Cleared when showing starts and set at the end of DoOnDidStartShow; DoOnDidFinishShow waits
    /// on it and page turns check it.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// "left" for NextPage and "right" for PreviousPage; appended to the flipper animator state
    /// names.
    /// </summary>
    private string pageAnimSuffix;
    /// <summary>
    /// When true, completion comes from otherPlayerGoalCompletion instead of the local data, and
    /// the set-portrait button is hidden.
    /// </summary>
    private bool isOtherPlayer;
    private int otherPlayerCompletedGoals;
    /// <summary>
    /// Goal id to completion for the other player, rebuilt from the fetched data; goals missing
    /// from it count as incomplete.
    /// </summary>
    private Dictionary<string, bool> otherPlayerGoalCompletion;
    private string otherPlayerPicId;
    private string otherPlayerFBId;
    /// <summary>
    /// Main menu profile config saved in DoShow, handed back to the menu when hiding starts and
    /// cleared after hiding.
    /// </summary>
    private RalteroMenuUIController.ProfileShowCfg cachedProfileShowCfg;

    private enum PageType
    {
        Left = 0,
        Right
    }

    private enum FlipType
    {
        RightToLeft = 0,
        LeftToRight
    }

    /// <summary>
    /// Gets the instance through PrefabInstance.UseType and runs the action with Inst once it is
    /// ready, passing callOnFailure and activityIndicator through.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<PortraitCollectionUIController> action, bool callOnFailure = false,
        bool activityIndicator = true)
    {
        PrefabInstance.UseType<PortraitCollectionUIController>(() => Inst, () => { action(Inst); }, callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Coroutine form of LoadAndCall: it waits frames until the load callback has run, then yields
    /// the action's return value as its last item. The action runs only if Inst exists or
    /// callOnFailure is set.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, PortraitCollectionUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        System.Object result = null;

        // Passes true in the slot that LoadAndCall fills with callOnFailure, and checks the
        // caller's flag inside the callback instead.
        PrefabInstance.UseType<PortraitCollectionUIController>(() => Inst, () =>
        {
            loaded = true;

            if (Inst != null || callOnFailure)
            {
                result = action(Inst);
            }

        }, true, activityIndicator);

        // Without this wait the coroutine would finish before the callback runs and would yield a
        // null result.
        while (!loaded)
        {
            yield return null;
        }

        yield return result;
    }

    private void Awake()
    {
        if (Inst == null) Inst = this;
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public static bool IsShowing
    {
        get
        {
            // Returns false before any instance exists.
            if (Inst == null) return false;
            return Inst.panel.activeSelf;
        }
    }

    /// <summary>
    /// Stores the other player's picture and Facebook ids for DoOnDidStartShow and always starts at
    /// the first collection. Showing waits until GetOtherPlayerPortraitData has received the data.
    /// </summary>
    public void ShowOtherPlayerCollection(string playerName, string otherPlayerPicId, string otherPlayerUserId, string otherPlayerFBId)
    {
        this.userName.text = playerName;
        this.otherPlayerPicId = otherPlayerPicId;
        this.otherPlayerFBId = otherPlayerFBId;
        this.isOtherPlayer = true;
        this.currentPageIndex = 0;
        UpdateMgr.Inst.StartSequence(gameObject, GetOtherPlayerPortraitData(otherPlayerUserId), SequenceType.Normal);
    }

    /// <summary>
    /// Opens at the page that CollectionDataDB maps collectionToShow to, and shows at once because
    /// the local data needs no fetch.
    /// </summary>
    public void ShowMyCollection(string playerName, string collectionToShow = null)
    {
        this.userName.text = playerName;
        this.isOtherPlayer = false;
        this.otherPlayerFBId = null;
        this.otherPlayerPicId = null;
        this.currentPageIndex = CollectionDataDB.Inst.GetCollectionDataIndex(collectionToShow);
        this.Show();
    }

    private IEnumerator GetOtherPlayerPortraitData(string userId)
    {
        bool isDataReceived = false;
        // The fetched data goes into this fresh instance, not into CollectionSyncNamespace.Inst,
        // so the local player's goals are not overwritten by it.
        CollectionSyncNamespace collectionSync = new CollectionSyncNamespace();

        bool isCollection;

        List<SyncDataNamespace> dataToFetch = new List<SyncDataNamespace>();
        dataToFetch.Add(CollectionSyncNamespace.Inst);
        SyncDataNetwork.Inst.GetOtherPlayersSyncData(userId, dataToFetch, (error, serverResponses) =>
        {
            if (error != null)
            {
                GenericDialog.Inst.Alert("Error", error, "OK");
            }
            else
            {
                foreach (SyncServerNamespace serverResponse in serverResponses)
                {
                    collectionSync.SyncServerData(serverResponse);

                    // The map and the count are rebuilt from scratch after each response is merged
                    // into collectionSync. Example: goal A complete and goal B not gives A true, B
                    // false and a count of 1.
                    this.otherPlayerGoalCompletion = new Dictionary<string, bool>();
                    otherPlayerCompletedGoals = 0;

                    foreach (var i in collectionSync.GetAllGoals())
                    {
                        isCollection = i.IsComplete();
                        if (isCollection) this.otherPlayerCompletedGoals++;
                        this.otherPlayerGoalCompletion.Add(i.Id, isCollection);
                    }
                }

                isDataReceived = true;
            }
        });

        // The callback may arrive on a later frame, so Show is called only after it has set the
        // flag.
        while (!isDataReceived)
        {
            yield return null;
        }

        this.Show();
    }

    private bool IsOtherPlayerGoalComplete(string goalId)
    {
        // Returns false when no map is loaded or the goal id is not in it, so unknown goals show
        // as incomplete.
        return this.otherPlayerGoalCompletion != null && this.otherPlayerGoalCompletion.ContainsKey(goalId) && this.otherPlayerGoalCompletion[goalId];
    }

    protected override IEnumerator DoShow()
    {
        // Saves the menu's profile config before waiting for the menu to hide, so OnDidStartHide
        // can reopen the menu the same way.
        if (RalteroMenuUIController.Inst != null)
        {
            cachedProfileShowCfg = RalteroMenuUIController.Inst.profileShowCfg;
            yield return RalteroMenuUIController.Inst.WaitHide();
        }

        yield return base.DoShow();
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        // show moving crate animation only once
        if (!PortraitCollectionTracker.isOpenAnimPlayed && !isOtherPlayer)
        {
            // Setting the flag first means later shows play the plain "Show" state; another
            // player's collection always plays it.
            PortraitCollectionTracker.isOpenAnimPlayed = true;

            animator.Play("Show Special");
            // Runs alongside the animation so that any key press cuts it short.
            UpdateMgr.Inst.StartSequence(gameObject, InterruptShowSpecialWhenClicking(), SequenceType.Normal);
        }
        else
        {
            animator.Play("Show");
        }

        // The header portrait stays hidden until its sprite arrives in DoOnDidStartShow.
        userPortraitPI.SetActive(false);
        // DoOnDidFinishShow waits on this flag, so it must be cleared before DoOnDidStartShow
        // starts and sets it again.
        isInitialized = false;

        // Registered under the same key that OnClickCloseButton unregisters.
        HardwareEventsUtils.RegisterBackBtnEvent("PortraitCollection", OnClickCloseButton);

        UpdateMgr.Inst.StartSequence(gameObject, DoOnDidStartShow(), SequenceType.Normal);
    }

    /// <remarks>
    /// For easier QA we are interrupting the "Show Specicial" animation with any user input.
    /// </remarks>
    private IEnumerator InterruptShowSpecialWhenClicking()
    {
        // First waits until the animator is in the state, since it may not be current on the first
        // frames after Play. Both loops also end once the animator is destroyed.
        while (animator && !animator.GetCurrentAnimatorStateInfo(0).IsName("Show Special"))
        {
            yield return null;
        }

        while (animator && animator.GetCurrentAnimatorStateInfo(0).IsName("Show Special"))
        {
            if (Input.anyKey)
            {
                animator.Play("Show");
            }

            yield return null;
        }
    }

    /// <summary>
    /// Builds the two real pages, fills them for currentPageIndex, selects the first left item,
    /// starts loading the shown player's portrait sprite and sets up the Facebook reset button
    /// before it sets isInitialized. The page buttons stay disabled until DoOnDidFinishShow.
    /// </summary>
    private IEnumerator DoOnDidStartShow()
    {
        pageLeftBtn.DisableButton();
        pageRightBtn.DisableButton();

        if (!isOtherPlayer)
        {
            // The local state-based goals are refreshed before any page reads completion.
            yield return CollectionSyncNamespace.Inst.UpdateAllStateBasedGoals();
        }

        this.numCollections = CollectionDataDB.Inst.GetNumAvailableCollections();

        // The pages are built first because SetupGoalsForCollection and InitializePage work on the
        // created items.
        yield return PopulatePage(leftPageContainer, leftPagePortraitItems, PageType.Left);
        yield return PopulatePage(rightPageContainer, rightPagePortraitItems, PageType.Right);

        SetupGoalsForCollection(this.currentPageIndex);

        CollectionData collData = CollectionDataDB.Inst.GetCollectionData(this.currentPageIndex);
        this.collectionTitle.text = Text.Inst.TranslateIfContains(collData.titleStrId);
        // Example: index 2 of 5 collections shows "3/5".
        this.pageNumber.text = (this.currentPageIndex + 1).ToString() + "/" + this.numCollections.ToString();

        // Both pages are filled in their own sequences and are not waited on here, so the right
        // page's gift item may still be initializing when isInitialized is set.
        UpdateMgr.Inst.StartSequence(gameObject, this.InitializePage(this.leftPagePortraitItems,
            this.leftPageGoals, PageType.Left, collData, false), SequenceType.Normal);
        UpdateMgr.Inst.StartSequence(gameObject, this.InitializePage(this.rightPagePortraitItems,
            this.rightPageGoals, PageType.Right, collData, false), SequenceType.Normal);

        this.setPortraitBtn.SetActive(true);
        this.SelectPortraitItem(this.leftPagePortraitItems[0]);

        PlayerData playerData = PlayerData.GetPlayerData();
        this.userPortrait = this.userPortraitPI.GetComponentInChildren<UserPortraitUIController>(true);

        string picId = isOtherPlayer ? this.otherPlayerPicId : playerData.picId;
        string fbId = isOtherPlayer ? this.otherPlayerFBId : playerData.facebookId;

        PortraitCollectionData.Inst.GetSpriteById(picId, (spr) =>
        {
            // The sprite may arrive after the controller is destroyed; the Unity null check skips
            // the update in that case.
            if (!this) return;
            this.userPortrait.SetSprite(spr, picId);
            this.userPortraitPI.SetActive(true);
        }, fbId);

        this.SetupFbResetBtn();
        this.isInitialized = true;

        yield return null;
    }

    protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();

        // Started as a sequence because it has to wait for DoOnDidStartShow to set isInitialized.
        UpdateMgr.Inst.StartSequence(gameObject, DoOnDidFinishShow(), SequenceType.Normal);
        TripeaksAnalyticsV2.SendUIEvent("portrait", "portrait_collection_show");
    }

    /// <summary>
    /// Reveals the page data, builds the flipper pages, enables the page buttons for the current
    /// index and fills the collected count. It then either shows the unlock pop-up first or goes
    /// straight to ShowNewPortrait.
    /// </summary>
    private IEnumerator DoOnDidFinishShow()
    {
        while (!this.isInitialized)
        {
            yield return null;
        }

        this.leftDataContainer.SetActive(true);
        this.rightDataContainer.SetActive(true);
        this.loadingGO.SetActive(false);

        // The flipper pages are built only now, after the real pages are visible.
        yield return this.PopulatePage(this.flipperLeftPageContainer,
            this.flipperLeftPagePortraitItems, PageType.Left);
        yield return this.PopulatePage(this.flipperRightPageContainer,
            this.flipperRightPagePortraitItems, PageType.Right);

        // At index 0 only pageLeftBtn is enabled, at the last index only pageRightBtn, and between
        // them both; DoTurnPage keeps the same pairing.
        if (this.currentPageIndex == 0)
        {
            this.pageLeftBtn.EnableButton();
        }
        else if (this.currentPageIndex > 0 && this.currentPageIndex < this.numCollections - 1)
        {
            this.pageRightBtn.EnableButton();
            this.pageLeftBtn.EnableButton();
        }
        else
        {
            this.pageRightBtn.EnableButton();
        }

        var completedGoals = 0;
        var totalGoals = 0;

        // The totals come from the local collection data even for another player; only the
        // completed count is swapped for the fetched one below.
        for (var i = 0; i < this.numCollections; i++)
        {
            var collData = CollectionDataDB.Inst.GetCollectionData(i);
            completedGoals += collData.GetNumCompletedGoals();
            totalGoals += collData.GetNumTotalGoals();

        }

        if (!isOtherPlayer)
        {
            // The translated string gets the completed count as argument 0 and the total as
            // argument 1, for example 12 and 40.
            this.collectedNumber.text = string.Format(Text.Inst.TranslateIfContains("portrait_collected"), completedGoals, totalGoals);
        }
        else
        {
            this.collectedNumber.text = string.Format(Text.Inst.TranslateIfContains("portrait_collected"), otherPlayerCompletedGoals, totalGoals);
        }

        // Only the local player with the new-portrait flag set sees the unlock pop-up first;
        // ShowNewPortrait then runs after the pop-up's Show has been called.
        if (!isOtherPlayer && FlagInventory.Inst.GetBool(PortraitCollectionData.KEY_NEW_PORTRAIT, false))
        {
            this.ShowUnlockPopUp(() => { this.ShowNewPortrait(); });
        }
        else
        {
            this.ShowNewPortrait();
        }
    }

    /// <summary>
    /// Rebuilds both goal lists as new List objects rather than clearing them, so a list already
    /// handed to a running InitializePage keeps its old goals. Goals that are missing or not shown
    /// in the collection are skipped and take no slot. Example: nine goal ids with the third one
    /// hidden give eight shown goals, the first six on the left and the last two on the right.
    /// </summary>
    private void SetupGoalsForCollection(int index)
    {
        this.leftPageGoals = new List<string>();
        this.rightPageGoals = new List<string>();

        CollectionData collData = CollectionDataDB.Inst.GetCollectionData(index);
        CollectionGoalBaseData goalData = null;

        var itemCount = 0;

        for (var i = 0; i < collData.GoalIds.Length; i++)
        {
            goalData = CollectionDataDB.Inst.GetGoalById(collData.GoalIds[i]);

            if (goalData == null || !goalData.ShouldShowInCollection())
            {
                continue;
            }

            if (itemCount < MAX_PORTRAITS_PER_PAGE)
            {
                this.leftPageGoals.Add(collData.GoalIds[i]);
            }
            else
            {
                this.rightPageGoals.Add(collData.GoalIds[i]);
            }

            itemCount++;
        }
    }

    /// <summary>
    /// Fills one page's items from pageGoals in order. Each active portrait item gets the goal at
    /// its index, or is set empty once the goals run out. On a right page the active gift item is
    /// initialized with the collection itself and waited on. Inactive items are skipped, and
    /// disableButtons is true only for flipper pages during a turn.
    /// </summary>
    private IEnumerator InitializePage(CollectionItem[] pagePortraitItems, List<string> pageGoals,
        PageType pType, CollectionData collData, bool disableButtons)
    {
        // Left pages use six slots; right pages use seven, counting the gift slot.
        var maxPortraitsOnPage = pType == PageType.Left ? MAX_PORTRAITS_PER_PAGE : MAX_PORTRAITS_PER_PAGE + 1;
        var numPortraitItems = Mathf.Min(maxPortraitsOnPage, pagePortraitItems == null ? 0 : pagePortraitItems.Length);

        // The gift is toggled before the loop so the activeSelf checks below see its new state.
        if (pType == PageType.Right)
        {
            CollectionGoalBaseData collection = CollectionDataDB.Inst.GetGoalById(collData.goalId);
            var shouldEnableCollGift = collection.ShouldShowInCollection();
            this.EnableCollectionGift(pagePortraitItems, shouldEnableCollGift);
        }

        for (var i = 0; i < numPortraitItems; i++)
        {
            // Each slot holds either a PortraitItem or a CollectionGiftItem, and these casts pick
            // which branch applies.
            var pItem = pagePortraitItems[i] as PortraitItem;
            var cgItem = pagePortraitItems[i] as CollectionGiftItem;

            if (pItem != null && pItem.gameObject.activeSelf)
            {
                // Example: a right page with two goals and the gift shown fills slots 0 and 1,
                // sets slots 2 and 3 empty, skips the hidden slots 4 and 5 and initializes the
                // gift in slot 6.
                if (i < pageGoals.Count)
                {
                    if (this.isOtherPlayer)
                    {
                        pItem.InitializeForOtherPlayer(pageGoals[i], false, disableButtons, this.IsOtherPlayerGoalComplete(pageGoals[i]));
                    }
                    else
                    {
                        pItem.Initialize(pageGoals[i], false, disableButtons);
                    }
                }
                else
                {
                    pItem.InitializeEmpty();
                }
            }
            else if (cgItem != null && pType == PageType.Right && cgItem.gameObject.activeSelf)
            {
                if (isOtherPlayer)
                {
                    yield return UpdateMgr.Inst.StartSequence(cgItem.gameObject,
                        cgItem.InitializeForOtherPlayer(collData, disableButtons, IsOtherPlayerGoalComplete(collData.goalId)),
                        SequenceType.Normal);
                }
                else
                {
                    yield return UpdateMgr.Inst.StartSequence(cgItem.gameObject,
                        cgItem.Initialize(collData, disableButtons),
                        SequenceType.Normal);
                }
            }
        }
    }

    /// <summary>
    /// Shows the last slot (the gift) and hides the two slots before it when shouldEnable is true,
    /// and does the reverse when it is false. For a right array of seven, slot 6 is the gift and
    /// slots 4 and 5 are the portraits it displaces. The length checks keep short arrays from being
    /// indexed below zero.
    /// </summary>
    private void EnableCollectionGift(CollectionItem[] pagePortraitItems, bool shouldEnable)
    {
        if (pagePortraitItems == null)
        {
            return;
        }

        var arrayLen = pagePortraitItems.Length;

        if (arrayLen > 1)
        {
            var lastItem = pagePortraitItems[arrayLen - 1];

            if (lastItem)
            {
                lastItem.gameObject.SetActive(shouldEnable);
            }
        }

        if (arrayLen > 2)
        {
            var secondLastItem = pagePortraitItems[arrayLen - 2];

            if (secondLastItem)
            {
                secondLastItem.gameObject.SetActive(!shouldEnable);
            }
        }

        if (arrayLen > 3)
        {
            var thirdLastItem = pagePortraitItems[arrayLen - 3];

            if (thirdLastItem)
            {
                thirdLastItem.gameObject.SetActive(!shouldEnable);
            }
        }
    }

    /// <summary>
    /// Instantiates up to six portrait items into pageContainer, one per frame, and stores them in
    /// pItemArray from index 0; a right page then also gets the gift item. A missing portrait
    /// prefab stops creation early, and a missing gift prefab ends the coroutine without a gift.
    /// </summary>
    private IEnumerator PopulatePage(GameObject pageContainer,
        CollectionItem[] pItemArray, PageType pType)
    {
        // Portraits are capped at six for both page types; the seventh right slot is left for the
        // gift.
        var maxPortraitsOnPage = MAX_PORTRAITS_PER_PAGE;
        var numPortraitItems = Mathf.Min(maxPortraitsOnPage, pItemArray == null ? 0 : pItemArray.Length);

        for (var i = 0; i < numPortraitItems; i++)
        {
            if (this.portraitItemPrefab == null)
                break;

            GameObject portraitObj = Instantiate(this.portraitItemPrefab);

            if (pageContainer)
            {
                // Passing false keeps the prefab's local layout under the page instead of its
                // world position.
                portraitObj.transform.SetParent(pageContainer.transform, false);
            }

            pItemArray[i] = portraitObj.GetComponent<PortraitItem>();

            yield return null;
        }

        // we add the gift item at the very end of the collection
        if (pType == PageType.Right && numPortraitItems > 0)
        {
            if (this.collectionGiftPrefab == null)
                yield break;

            GameObject collGiftObj = Instantiate(this.collectionGiftPrefab);

            if (pageContainer)
            {
                collGiftObj.transform.SetParent(pageContainer.transform, false);
            }
            var cgItem = collGiftObj.GetComponent<CollectionGiftItem>();

            // The gift always goes into the array's last slot, index 6 for right arrays.
            pItemArray[pItemArray.Length - 1] = cgItem;
        }

        yield return null;
    }

    /// <summary>
    /// Destroys the game object of each created item, including the gift slot on right pages, and
    /// skips empty slots. The array keeps references to the destroyed objects until PopulatePage
    /// overwrites them.
    /// </summary>
    private void DePopulatePage(CollectionItem[] pItemArray, PageType pType)
    {
        var maxPortraitsOnPage = pType == PageType.Left ? MAX_PORTRAITS_PER_PAGE : MAX_PORTRAITS_PER_PAGE + 1;
        var numPortraitItems = Mathf.Min(maxPortraitsOnPage, pItemArray == null ? 0 : pItemArray.Length);

        for (var i = 0; i < numPortraitItems; i++)
        {
            if (pItemArray[i] == null)
            {
                continue;
            }

            Destroy(pItemArray[i].gameObject);
        }
    }

    /// <summary>
    /// Marks the shown portraits as viewed and flushes the local sync data before hiding, and
    /// unregisters the back button under the key used in OnDidStartShow.
    /// </summary>
    public void OnClickCloseButton()
    {
        MarkPortraitsAsViewedOnPage();
        CollectionSyncNamespace.Inst.Flush();
        HardwareEventsUtils.UnregisterBackBtnEvent("PortraitCollection", OnClickCloseButton);
        this.Hide();
    }

    /// <summary>
    /// Refreshes the animation state of each item on both real pages, gift slot included, and skips
    /// empty slots.
    /// </summary>
    private void UpdatePortraitAnimations()
    {
        foreach (CollectionItem i in this.rightPagePortraitItems)
        {
            if (i)
            {
                i.SetAnimStatus();
            }
        }

        foreach (CollectionItem i in this.leftPagePortraitItems)
        {
            if (i)
            {
                i.SetAnimStatus();
            }
        }
    }

    /// <summary>
    /// Marks items only for the local player; for another player nothing is recorded. Null slots,
    /// for example when closing before the pages were built, log an error and are skipped.
    /// </summary>
    private void MarkPortraitsAsViewedOnPage()
    {
        if (!this.isOtherPlayer)
        {
            if (this.rightPagePortraitItems != null)
            {
                foreach (CollectionItem i in this.rightPagePortraitItems)
                {
                    if (i == null)
                    {
                        TPL.Error("CollectionItem cItem should not be null!");
                        continue;
                    }

                    i.MarkAsViewedOnPage();
                }
            }

            if (this.leftPagePortraitItems != null)
            {
                foreach (CollectionItem i in leftPagePortraitItems)
                {
                    if (i == null)
                    {
                        TPL.Error("CollectionItem cItem should not be null!");
                        continue;
                    }

                    i.MarkAsViewedOnPage();
                }
            }
        }
    }

    /// <summary>
    /// The reset button appears only in the local view when a Facebook id exists. It is disabled,
    /// with its overlay shown, while the picture id is unset or already "facebook".
    /// </summary>
    private void SetupFbResetBtn()
    {
        PlayerData playerData = PlayerData.GetPlayerData();
        var showFBResetBtn = !this.isOtherPlayer && !string.IsNullOrEmpty(playerData.facebookId);

        this.fbResetBtn.gameObject.SetActive(showFBResetBtn);
        if (showFBResetBtn)
        {
            var currentPicId = playerData.picId;
            if (string.IsNullOrEmpty(currentPicId) || currentPicId == "facebook")
            {
                this.fbResetBtn.interactable = false;
                this.fbBtnDisableImgGO.SetActive(true);
                this.fbBtnDisableTxtGO.SetActive(true);
            }
            else
            {
                this.fbResetBtn.interactable = true;
                this.fbBtnDisableImgGO.SetActive(false);
                this.fbBtnDisableTxtGO.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs the pop-up in a sequence so it can wait for the box animator to reach its idle state
    /// first.
    /// </summary>
    private void ShowUnlockPopUp(Delegates.Action handle)
    {
        UpdateMgr.Inst.StartSequence(gameObject, this.DoShowUnlockPopUp(handle), SequenceType.Normal);
    }

    private IEnumerator DoShowUnlockPopUp(Delegates.Action handle)
    {
        while (boxAnimator && !boxAnimator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
        {
            yield return null;
        }

        // The callback skips everything, handle included, if this controller was destroyed while
        // the pop-up was loading.
        PortraitUnlockUIController.LoadAndCall((inst) =>
        {
            if (!this) return;
            inst.Initialize(CollectionSyncNamespace.Inst.GetReadyToPopUpGoals());
            inst.Show();
            if (handle != null) handle();
        });
    }

    private void ShowNewPortrait()
    {
        UpdateMgr.Inst.StartSequence(gameObject, this.DoShowNewPortrait(), SequenceType.Normal);
    }

    /// <summary>
    /// Waits while PortraitUnlockUIController.Inst exists, then refreshes item animations and marks
    /// the shown portraits as viewed. With no pop-up instance the wait ends at once.
    /// </summary>
    private IEnumerator DoShowNewPortrait()
    {
        while (PortraitUnlockUIController.Inst != null)
        {
            yield return null;
        }

        this.UpdatePortraitAnimations();
        this.MarkPortraitsAsViewedOnPage();
    }

    /// <summary>
    /// The menu is reopened as hiding starts, with the config cached in DoShow.
    /// </summary>
    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();

        RalteroMenuUIController.LoadAndCall((inst) =>
        {
            inst.profileShowCfg = cachedProfileShowCfg;
            inst.Show();
        });
    }

    /// <summary>
    /// The objects in all four page arrays are destroyed, so the next show builds fresh items.
    /// </summary>
    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();
        this.DePopulatePage(this.leftPagePortraitItems, PageType.Left);
        this.DePopulatePage(this.rightPagePortraitItems, PageType.Right);
        this.DePopulatePage(this.flipperLeftPagePortraitItems, PageType.Left);
        this.DePopulatePage(this.flipperRightPagePortraitItems, PageType.Right);
        cachedProfileShowCfg = null;
    }

    #region Turning Pages

    /// <summary>
    /// Moves to the next collection unless showing is unfinished or this is the last collection.
    /// During a turn a click leaves the index alone and plays the exit state, which ends
    /// DoTurnPage's wait for it.
    /// </summary>
    public void NextPage()
    {
        if (this.isInitialized && this.currentPageIndex < this.numCollections - 1)
        {
            if (this.isPageFlipping)
            {
                this.flipperAnimator.Play("pageExit_" + this.pageAnimSuffix);
            }
            else
            {
                this.currentPageIndex += 1;
                this.pageAnimSuffix = "left";

                UpdateMgr.Inst.StartSequence(gameObject, this.DoTurnPage(FlipType.RightToLeft), SequenceType.Normal);
            }
        }
    }

    /// <summary>
    /// Mirrors NextPage toward index 0 and uses the "right" animation suffix.
    /// </summary>
    public void PreviousPage()
    {
        if (this.isInitialized && this.currentPageIndex > 0)
        {
            if (this.isPageFlipping)
            {
                this.flipperAnimator.Play("pageExit_" + this.pageAnimSuffix);
            }
            else
            {
                this.currentPageIndex -= 1;
                this.pageAnimSuffix = "right";

                UpdateMgr.Inst.StartSequence(gameObject, this.DoTurnPage(FlipType.LeftToRight), SequenceType.Normal);
            }
        }
    }

    /// <summary>
    /// The caller has already changed currentPageIndex, so the old page is one step back against
    /// the flip direction. A forward flip (RightToLeft) puts the old right goals on the flipper's
    /// front and the new left goals on its back. A backward flip puts the old left goals on the
    /// front and the new right goals on the back. The real page under the flipper is refilled while
    /// it turns, and the other real page is refilled once the exit state is reached.
    /// </summary>
    private IEnumerator DoTurnPage(FlipType flipType)
    {
        // Same button pairing as DoOnDidFinishShow, applied for the new index.
        if (currentPageIndex == numCollections - 1)
        {
            pageLeftBtn.DisableButton();
            pageRightBtn.EnableButton();
        }
        else if (currentPageIndex == 0)
        {
            pageRightBtn.DisableButton();
            pageLeftBtn.EnableButton();
        }
        else
        {
            pageLeftBtn.EnableButton();
            pageRightBtn.EnableButton();
        }

        this.isPageFlipping = true;
        // Marks the old page's portraits as viewed before they are replaced.
        this.MarkPortraitsAsViewedOnPage();

        var rightToLeft = flipType == FlipType.RightToLeft;

        this.pageNumber.text = (this.currentPageIndex + 1).ToString() + "/" + this.numCollections.ToString();

        // Example: NextPage from index 2 to 3 gives prevPageIndex 2; PreviousPage from 3 to 2
        // gives 3.
        int prevPageIndex = flipType == FlipType.LeftToRight ?
            this.currentPageIndex + 1 : this.currentPageIndex - 1;

        CollectionData oldCollData = CollectionDataDB.Inst.GetCollectionData(prevPageIndex);
        CollectionData newCollData = CollectionDataDB.Inst.GetCollectionData(this.currentPageIndex);
        // The flipper's title is the new one when turning forward and the old one when turning
        // back.
        this.flipperCollectionTitle.text = Text.Inst.TranslateIfContains(rightToLeft ? newCollData.titleStrId :
            oldCollData.titleStrId);

        // The flipper is moved far along x while active, so its faces are filled away from its
        // normal place before it is set back to 0.
        this.flipperPage.transform.SetLocalPositionX(5000);
        this.flipperPage.SetActive(true);
        this.flipperAnimator.Play("pageInit_" + this.pageAnimSuffix);

        CoroutineHandle frontFlipCoro = UpdateMgr.Inst.StartSequence(gameObject,
            InitializePage(rightToLeft ? this.flipperRightPagePortraitItems :
                this.flipperLeftPagePortraitItems,
                rightToLeft ? this.rightPageGoals : this.leftPageGoals,
                rightToLeft ? PageType.Right : PageType.Left, oldCollData, true),
            SequenceType.Normal);

        // A forward flip waits for the front face here; a backward flip waits for the back face
        // below instead, and the other face's sequence runs on without being waited on.
        if (rightToLeft)
        {
            yield return frontFlipCoro;
        }

        // Rebuilding the lists here does not change the front face, which already holds the old
        // list objects.
        this.SetupGoalsForCollection(this.currentPageIndex);

        CoroutineHandle backFlipCoro = UpdateMgr.Inst.StartSequence(gameObject,
            InitializePage(rightToLeft ? this.flipperLeftPagePortraitItems :
                this.flipperRightPagePortraitItems,
                rightToLeft ? this.leftPageGoals : this.rightPageGoals,
                rightToLeft ? PageType.Left : PageType.Right, newCollData, true),
            SequenceType.Normal);

        if (!rightToLeft)
        {
            yield return backFlipCoro;
        }

        this.flipperAnimator.Play("pageSet_" + this.pageAnimSuffix);
        this.flipperPage.transform.SetLocalPositionX(0);

        // The real page the flipper covers is refilled now: the right page when turning forward,
        // the left page when turning back.
        UpdateMgr.Inst.StartSequence(gameObject,
            InitializePage(rightToLeft ? this.rightPagePortraitItems :
            this.leftPagePortraitItems, rightToLeft ? this.rightPageGoals :
            this.leftPageGoals, rightToLeft ? PageType.Right : PageType.Left,
            newCollData, false),
            SequenceType.Normal);
        // Turning forward keeps the current title until the flip ends; turning back shows the new
        // title at once.
        this.collectionTitle.text = Text.Inst.TranslateIfContains(rightToLeft ? this.collectionTitle.text :
            newCollData.titleStrId);
        this.flipperAnimator.Play("pageShow_" + this.pageAnimSuffix);

        // Turning forward selects the first item on the flipper's back, which shows the new left
        // goals, until the real left page is refilled below.
        this.SelectPortraitItem(rightToLeft ?
            this.flipperLeftPagePortraitItems[0] : this.leftPagePortraitItems[0]);

        // Waits for the exit state, which the animator reaches on its own or a page click plays
        // during the turn.
        while (this.flipperAnimator && !this.flipperAnimator.GetCurrentAnimatorStateInfo(0).IsName("pageExit_" + this.pageAnimSuffix))
        {
            yield return null;
        }

        // The other real page is refilled only once the exit state is reached.
        UpdateMgr.Inst.StartSequence(gameObject,
            InitializePage(rightToLeft ? this.leftPagePortraitItems :
            this.rightPagePortraitItems, rightToLeft ? this.leftPageGoals :
            this.rightPageGoals, rightToLeft ? PageType.Left : PageType.Right,
            newCollData, false),
            SequenceType.Normal);

        if (rightToLeft)
        {
            this.SelectPortraitItem(this.leftPagePortraitItems[0]);
            this.collectionTitle.text = Text.Inst.TranslateIfContains(newCollData.titleStrId);
        }

        // isPageFlipping is cleared last, so for the whole turn page clicks only play the exit
        // state and OnSetPortraitClicked does nothing.
        this.flipperPage.SetActive(false);
        this.UpdatePortraitAnimations();
        this.isPageFlipping = false;
        TripeaksAnalyticsV2.SendUIEvent("portrait", "portrait_page_shown", newCollData.goalId);
    }

    #endregion

    #region Selecting Portraits

    /// <summary>
    /// Fills the info panel for one item. Other players get no progress bar and no set button, and
    /// a completed own item gets the set button. An incomplete own item gets its status and a
    /// progress bar scaled along x by PercentComplete; for example, 0.25 gives a quarter of its
    /// unit-scale width.
    /// </summary>
    private void SetPortraitTextInfo(CollectionItem portraitItem)
    {
        if (portraitItem == null)
        {
            TPL.Error("CollectionItem cItem should not be null!");
            return;
        }

        this.portraitTitle.text = portraitItem.Title;
        this.portraitDescription.text = portraitItem.Description;
        if (isOtherPlayer)
        {
            this.progressBar.SetActive(false);
            // The set button is moved to x 5000 rather than deactivated, and is shown again by
            // moving it back to 0.
            this.setPortraitBtn.transform.SetLocalPositionX(5000);
        }
        else if (portraitItem.IsComplete)
        {
            this.setPortraitBtn.transform.SetLocalPositionX(0);
            this.progressBar.SetActive(false);
        }
        else
        {
            this.progressBar.SetActive(portraitItem.ShouldShowProgressBar());
            this.setPortraitBtn.transform.SetLocalPositionX(5000);
            this.portraitStatus.text = portraitItem.Status;
            this.progressBarXfm.localScale = new Vector3(portraitItem.PercentComplete, 1, 1);
        }
    }

    /// <summary>
    /// Only a completed item can be set, and not during a page turn. The new picId is written to
    /// the player data before the post; then listeners are told and the header portrait and
    /// Facebook button are refreshed.
    /// </summary>
    public void OnSetPortraitClicked()
    {
        if (selectedPortraitItem == null)
        {
            return;
        }

        if (selectedPortraitItem.IsComplete && !this.isPageFlipping)
        {
            PlayerData playerData = PlayerData.GetPlayerData();
            playerData.picId = selectedPortraitItem.ImageId;

            // set portrait
            PlayerNetwork.Inst.Post(null, true, true, true, false);

            PortraitCollectionTracker.OnSetPortrait?.Invoke(playerData.picId);

            // update user portrait
            userPortrait.SetSprite(selectedPortraitItem.Sprite, playerData.picId, true, true);
            // The picture id is no longer "facebook", so this enables the reset button.
            SetupFbResetBtn();
        }
    }

    /// <summary>
    /// Loads the Facebook picture, then writes "facebook" as the picId, posts the player data and
    /// notifies listeners. These steps run before the check that this controller still exists, so
    /// they happen even after it is destroyed. Only the header portrait and the button refresh need
    /// the controller.
    /// </summary>
    public void OnFbResetButtonClicked()
    {
        PlayerData playerData = PlayerData.GetPlayerData();

        // sanity check
        if (!string.IsNullOrEmpty(playerData.facebookId))
        {
            PortraitCollectionData.Inst.GetSpriteById("facebook", (spr) =>
            {
                // set portrait
                PlayerData data = PlayerData.GetPlayerData();
                data.picId = "facebook";

                PlayerNetwork.Inst.Post(null, true, true, true, false);

                PortraitCollectionTracker.OnSetPortrait?.Invoke("facebook");

                if (!this) return;

                // update user portrait
                userPortrait.SetSprite(spr, data.picId, true, true);
                SetupFbResetBtn();
            }, PlayerData.GetPlayerData().facebookId);
        }
    }

    /// <summary>
    /// Deselects the previously selected item before selecting cItem, so only one item shows as
    /// selected; a null cItem logs an error and changes nothing.
    /// </summary>
    public void SelectPortraitItem(CollectionItem cItem)
    {
        if (cItem == null)
        {
            TPL.Error("CollectionItem cItem should not be null!");
            return;
        }

        if (selectedPortraitItem != null) // set the previous item as unselected
        {
            selectedPortraitItem.SetSelected(false);
        }

        this.SetPortraitTextInfo(cItem);
        cItem.SetSelected(true);
        this.selectedPortraitItem = cItem;
    }

    #endregion
}
