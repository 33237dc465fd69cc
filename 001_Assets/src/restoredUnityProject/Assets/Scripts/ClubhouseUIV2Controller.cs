/*
 * Runs a single clubs screen with three tabs: the player's own club (header, member list, rank and
 * free-gift marks), a ranking tab (top clubs or clubs around the player's club), and a browse tab
 * that mixes Facebook friends' clubs, tailored recommendations and paged text search. Callers
 * reach the instance through LoadAndCall or DoLoadAndCall, which go through PrefabInstance.UseType
 * and then act on the static Inst. Show and hide hooks read clubhouseShowCfg and hideCfg to pick
 * the opening tab and the screen that follows. Data arrives in ClubsOperationManager callbacks,
 * which first check that the component still exists and that topTabIdx or browseTabIdx still
 * match, and only then write into the reused entry arrays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Facebook.Unity;
using Raltero.Api;
using UnityEngine.SocialPlatforms.Impl;
using Ixviro.V1_1;

public class ClubhouseUIV2Controller : UIBaseController
{
    /// <summary>
    /// Used twice: as the count requested for the top-clubs ranking, and as an upper bound on how
    /// many friend-club entries UpdateFriendsClubs fills in one pass.
    /// </summary>
    const int MaxFriendClubs = 50;
    /// <summary>
    /// Singleton slot. It is claimed by the first Awake and released only by that same instance in
    /// OnDestroy, so duplicates never overwrite it.
    /// </summary>
    public static ClubhouseUIV2Controller Inst = null;

    /// <summary>
    /// Read only in OnDidStartShow. A showTabIdx of 0 clicks the my-club tab, 1 the ranking tab and
    /// 2 the browse tab; any other value clicks none. Setting showMyClub to false hides the my-club
    /// button and the ranking sub-tab buttons.
    /// </summary>
    public class ClubhouseShowCfg
    {
        public int showTabIdx = 0;
        public bool showMyClub = true;
    }
    public ClubhouseShowCfg clubhouseShowCfg = new ClubhouseUIV2Controller.ClubhouseShowCfg();

    /// <summary>
    /// Read in OnDidStartHide. When showMainScreen is true (the default), the club main screen is
    /// reopened with optional loading clouds and the context object. Otherwise the entry UI opens
    /// if showEntryUI is set, and if neither flag is set no follow-up screen opens.
    /// DoShowFromAnnouncement fills mainScreenOverridenFromContext with the world map or island
    /// controller it hid.
    /// </summary>
    public class HideCfg
    {
        public bool showMainScreenWithCloud = false;
        public object mainScreenOverridenFromContext = null;
        public bool showEntryUI = false;
        public bool showMainScreen = true;
    }
    public HideCfg hideCfg = new HideCfg();

    public event Action<TimeSpan> onCurEventOngoing;

    /// <summary>
    /// Passes UseType a getter for Inst and a wrapper that calls action with Inst, forwarding
    /// callOnFailure and activityIndicator unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<ClubhouseUIV2Controller> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<ClubhouseUIV2Controller>(() => Inst, () => action(Inst), callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Coroutine variant of LoadAndCall that can return the action's CoroutineHandle to the caller.
    /// UseType always gets true for its failure flag, so the completion callback that sets loaded
    /// is requested on failure too. The caller's own callOnFailure decides only whether action runs
    /// when no instance exists.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubhouseUIV2Controller> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;

        PrefabInstance.UseType<ClubhouseUIV2Controller>(
            () => Inst,
            () =>
            {
                loaded = true;
                // Inst is a UnityEngine.Object, so this test is also false for an instance that
                // has been destroyed, not only for null.
                if (Inst || callOnFailure)
                {
                    result = action(Inst);
                }
            },
            true,
            activityIndicator) ;

        // Polls one frame at a time until the UseType callback has fired.
        while (!loaded)
        {
            yield return null;
        }

        // The final yielded value is the handle returned by action, or null when action was
        // skipped because there was no instance and callOnFailure was false.
        yield return result;
    }

    /// <summary>
    /// Only the first instance registers itself and subscribes to the club-left and club-updated
    /// events and to the search list's pull-to-bottom. A later instance removes only this
    /// component, not its GameObject, and logs a warning.
    /// </summary>
    void Awake()
    {

        if (Inst == null)
        {
            Inst = this;
            ClubsOperationManager.Inst.onSuccessfullyLeftClub += OnLeftClub;
			ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub += OnSuccessfullyUpdatedClub;
            srhScrollRect.onPullBottom += OnPullBottomOnSearch;
        }
        else
        {
			Destroy(this);
			TPL.Warn("Duplicated club house UI controller", TPL.Topic.CLUBS);
        }
    }

    /// <summary>
    /// Unsubscribing only when this is the registered instance mirrors Awake. A destroyed duplicate
    /// therefore cannot remove the singleton's handlers or clear Inst.
    /// </summary>
    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
            ClubsOperationManager.Inst.onSuccessfullyLeftClub -= OnLeftClub;
			ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub -= OnSuccessfullyUpdatedClub;
            srhScrollRect.onPullBottom -= OnPullBottomOnSearch;
        }
    }

    /// <summary>
    /// Binds the canvas to the main camera when this GameObject has a Canvas. Without a canvas,
    /// nothing is changed.
    /// </summary>
    void Start()
    {


        Canvas canvas = GetComponent<Canvas>();


        if(canvas != null)
        {
            canvas.worldCamera = UnityEngine.Camera.main ;
        }
    }

    /// <summary>
    /// Reports the base-class panel's activeInHierarchy, so it is false whenever any parent of the
    /// panel is inactive.
    /// </summary>
    public bool IsShowing
    {
        get { return panel.activeInHierarchy; }
    }

    /// <summary>
    /// Fetches the player's club, allowing a cached value. On error it shows the error's own alert
    /// and does not open the screen. On success it loads the controller and starts
    /// DoShowFromAnnouncement; the fetched club itself is not passed on, so the call only gates the
    /// opening.
    /// </summary>
    public static void ShowFromAnnouncement()
    {
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (ClubModel club,ClubsOperationError error) =>{
            if(error != null)
            {
                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
            }
            else
            {
                LoadAndCall(delegate(ClubhouseUIV2Controller inst){
                    UpdateMgr.Inst.StartSequence(
                        inst.DoShowFromAnnouncement()
                    );
                });
            }
        }, forceFetch:false);
    }

    /// <summary>
    /// Clears UI that would overlap the clubhouse before showing it: the free-coin panel, open
    /// briefcases, the expert level button, seasonal effects, the deco and the HUD buttons. It also
    /// switches the music. The world map, or else the island, is hidden only after WaitShow yields
    /// back, and the hidden controller is remembered in hideCfg so OnDidStartHide can hand it to
    /// the club main screen.
    /// </summary>
    IEnumerator DoShowFromAnnouncement()
    {
        if(NewUICompatibilityHelper.Inst.IsFreeCoinPanelShowing)
        {
            NewUICompatibilityHelper.Inst.HideFreeCoinPanel();
        }

        if(NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen())
        {
            NewUICompatibilityHelper.Inst.CloseAllBriefcases();
        }

        NewUICompatibilityHelper.Inst.HideExpertLevelButton();

        Jukebox.Inst.PlayMusic("Music_happyDays", 0.5f);
        SeasonalController.Inst.ClearFX();
        TriPeaksDeco.Inst.HideDeco(false);
        ClubHudButtonController.Inst.Hide();
        WorldSelectorButtonController.Inst.Hide();

        yield return WaitShow();

        // hide all the on top UI
        WorldMapController worldMapCtrl = WorldMapSwitch.Inst.GetActiveWorldMapController();
        // The world map takes priority. The island is checked only when there is no showing world
        // map, so at most one of the two is hidden and recorded.
        if (worldMapCtrl != null && worldMapCtrl.IsShowing())
        {
            worldMapCtrl.Hide(true, false);
            hideCfg.mainScreenOverridenFromContext = worldMapCtrl;
        }
        else
        {
            IslandController islandCtrl = IslandController.CurrentController;
            if (islandCtrl != null && islandCtrl.IsShowing())
            {
                islandCtrl.Hide();
                hideCfg.mainScreenOverridenFromContext = islandCtrl;
            }
        }
    }

    /// <summary>
    /// Starts the in-club audio snapshot over 0.25 seconds. In my-club mode it resets the header
    /// and member list to empty placeholders (default sprite from FindSprite(null), cleared texts,
    /// hidden manage button) before a tab handler refills them. In the other mode it hides the
    /// my-club button and the ranking sub-tab buttons and relabels the ranking tab.
    /// </summary>
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        inTheClubSnapshot.TransitionTo(0.25f);

        if (clubhouseShowCfg.showMyClub)
        {
            btnManageTextUI.text = Text.Inst.TranslateIfContains(ClubsText.MANAGE_LABEL);
            btnLeaveTextUI.text = Text.Inst.TranslateIfContains(ClubsText.LEAVE_LABEL);
            manageButtonGO.SetActive(false);
            UpdateMemberList(null, null);

            clubIconImg.sprite = ClubIconData.Inst.FindSprite(null);
            clubNameTextUI.text = null;
            clubMottoTextUI.text = null;
        }
        else
        {
            myClubBtn.gameObject.SetActive(false);
            topTabButtons.SetActive(false);
            topTabButtonTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_TOP5_BTN);
        }

        // Resets the ranking tab to sub-tab 1, the top-clubs list, so SwitchToTopTab requests the
        // top ranking unless the player later picks the around-my-club view.
        topTabIdx = 1;
        if (clubhouseShowCfg.showTabIdx == 0)
        {
            myClubBtn.onClicked();
        }
        else if (clubhouseShowCfg.showTabIdx == 1)
        {
            topClubBtn.onClicked();
        }
        else if (clubhouseShowCfg.showTabIdx == 2)
        {
            browseClubBtn.onClicked();
        }

        // The back button stays paused during the show transition. OnDidFinishShow or
        // OnInterruptShow resumes it.
        HardwareEventsUtils.PauseBackBtn();
    }

    /// <summary>
    /// The free-gift response can arrive before the member list has been built, so this waits frame
    /// by frame until entries exist. It gives up when there is no member prefab, because
    /// UpdateMemberList never builds entries without one. Each entry's mark is first cleared and
    /// then set when its member's userId is in clickedUserIds. For example, clicks from users a and
    /// c over members a, b and c mark a and c and leave b unmarked.
    /// </summary>
    IEnumerator DoUpdateMembersFreeGiftTap(ClubFreeGiftModel curFreeGift)
    {
        while (memberListUI == null || memberListUI.Length == 0)
        {
            yield return null;

            if (ClubMemberEntryUIPrefab == null)
            {
                yield break;
            }
        }

        foreach (ClubMemberEntryV2UI entry in memberListUI)
        {
            entry.SetFreeGiftMark(false);

            foreach (string clickedId in curFreeGift.clickedUserIds)
            {
                if (entry.clubMember.userId == clickedId)
                {
                    entry.SetFreeGiftMark(true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resumes the back button that OnDidStartShow paused, because an interrupted show never
    /// reaches OnDidFinishShow.
    /// </summary>
    protected override void OnInterruptShow()
    {
        base.OnInterruptShow();
        HardwareEventsUtils.ResumeBackBtn();
    }

    /// <summary>
    /// Once the clubhouse is fully shown, the club main screen beneath it is hidden without loading
    /// clouds and without clearing its pre-context. Hide is then registered as the back-button
    /// action under the "PopoutDialogMgr" key. OnDidFinishHide removes it.
    /// </summary>
    protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();

        ClubMainScreenController.HideCfg clubMainHideCfg = new ClubMainScreenController.HideCfg();
        clubMainHideCfg.needLoadingClouds = false;
        clubMainHideCfg.exitAndClearPrecontext = false;
        ClubMainScreenController.SafeHide(clubMainHideCfg);

        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.RegisterBackBtnEvent("PopoutDialogMgr", Hide);
    }


    /// <summary>
    /// Chooses the next screen from hideCfg, and a null hideCfg is treated like the default of
    /// reopening the main screen without clouds. The main screen receives a fresh HideCfg that
    /// carries the recorded context object and asks it to exit and clear its pre-context. The
    /// delegate reads hideCfg when LoadAndCall runs it, not when this method starts.
    /// </summary>
    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();

        if (hideCfg == null || hideCfg.showMainScreen)
        {
            ClubMainScreenController.ShowCfg showCfg = new ClubMainScreenController.ShowCfg();
            showCfg.needLoadingClouds = hideCfg != null ? hideCfg.showMainScreenWithCloud : false;
            showCfg.updateFromContext = true;
            ClubMainScreenController.LoadAndCall(delegate (ClubMainScreenController inst) {
                inst.Show(showCfg);
                inst.m_HideCfg = new ClubMainScreenController.HideCfg();
                inst.m_HideCfg.overridenFromContext = hideCfg == null ? null : hideCfg.mainScreenOverridenFromContext;
                inst.m_HideCfg.exitAndClearPrecontext = true;
            });
        }
        else if (hideCfg.showEntryUI)
        {
            ClubEntryController.LoadAndCall((ClubEntryController inst) => { inst.Show(); });
        }

        // Switches back to the out-of-club audio snapshot. The back button is paused here until
        // OnDidFinishHide or OnInterruptHide resumes it.
        outTheClubSnapshot.TransitionTo(0.25f);

        HardwareEventsUtils.PauseBackBtn();

        // The close event carries the current club id, or null when no club has been loaded or the
        // player has left.
        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "close", string.Empty, string.Empty, curClub == null ? null : curClub.clubId);
    }

    /// <summary>
    /// Undoes OnDidFinishShow's back-button registration and resumes the button paused in
    /// OnDidStartHide.
    /// </summary>
    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();
        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.UnregisterBackBtnEvent("PopoutDialogMgr", Hide);
    }

    /// <summary>
    /// Resumes the back button paused in OnDidStartHide, because an interrupted hide never reaches
    /// OnDidFinishHide.
    /// </summary>
    protected override void OnInterruptHide()
    {
        base.OnInterruptHide();
        HardwareEventsUtils.ResumeBackBtn();
    }

    /// <summary>
    /// Plays only the "Hide" state on tabButtonAnim. The content panel stays active until
    /// HideContentPanel is called.
    /// </summary>
    public void StartHideContentPanel()
    {
        tabButtonAnim.Play("Hide");
    }

    public void HideContentPanel()
    {
        contentPanel.SetActive(false);
    }

    /// <summary>
    /// Reactivates the content panel before playing "Show" on the tab animator, reversing
    /// StartHideContentPanel plus HideContentPanel.
    /// </summary>
    public void EnableContentPanel()
    {
        contentPanel.SetActive(true);
        tabButtonAnim.Play("Show");
    }

    /// <summary>
    /// Culls member entries on every scroll change. Each entry is active only while
    /// ScrollHelper.IsInside reports its rect inside scrollRect, so entries scrolled back into view
    /// are reactivated.
    /// </summary>
    public void OnDragValueChanged()
    {
        if (memberListUI != null && memberListUI.Length > 0)
        {
            foreach (ClubMemberEntryV2UI memberUI in memberListUI)
            {
                RectTransform rt = (RectTransform)memberUI.transform;
                memberUI.gameObject.SetActive(ScrollHelper.IsInside(rt, scrollRect));
            }
        }
    }

	/// <summary>
	/// Handles the manager's club-updated event by refreshing the icon, name and motto. A null club
	/// clears both texts and shows the default sprite. curClub and the membership-type text are not
	/// touched here.
	/// </summary>
	private void OnSuccessfullyUpdatedClub(ClubModel club)
    {
		clubIconImg.sprite = ClubIconData.Inst.FindSprite(club == null? null : club.iconId);
        clubNameTextUI.text = club == null? null : club.name;
		clubMottoTextUI.text = club == null? null : club.QuotedMotto;
    }

    /// <summary>
    /// Handles the manager's club-left event. It starts hiding this screen and replaces hideCfg
    /// with one whose showMainScreen and showEntryUI are both false, so a hide step that reads it
    /// opens neither screen. The entry UI is opened directly at the end instead. The HUD buttons
    /// are re-shown when an island controller exists or the world map is showing.
    /// </summary>
    public void OnLeftClub(ClubModel clubModel)
    {
        OnExitButtonClicked();
		hideCfg = new HideCfg();
        hideCfg.showMainScreen = false;
		curClub = null;
		ClubMainScreenController.SafeHide();

        if(IslandController.CurrentController != null)
        {
            ClubHudButtonController.Inst.TryShow();
            IslandBackButtonController.Inst.TryShow();
        }
        else if(WorldMapSwitch.Inst.GetActiveWorldMapController() != null && WorldMapSwitch.Inst.GetActiveWorldMapController().IsShowing())
        {
            ClubHudButtonController.Inst.TryShow();
            IslandBackButtonController.Inst.TryShow();
        }
        ClubEntryController.LoadAndCall((ClubEntryController inst) => { inst.Show(); });
    }

    /// <summary>
    /// Opens the invite screen in plain invite mode, with isAskForHelp set to false. It returns
    /// null because there is nothing for the caller to wait on.
    /// </summary>
    public CoroutineHandle OnInviteButtonClicked()
    {
        ClubInviteUIController.LoadAndCall(delegate(ClubInviteUIController inst){
			inst.isAskForHelp = false;
            inst.Show();
        });
		
		return null;
    }

    /// <summary>
    /// Returns the hide handle so a caller can wait for the hide to finish.
    /// </summary>
    public CoroutineHandle OnExitButtonClicked()
    {   
        return WaitHide();
    }

    /// <summary>
    /// Opens the manage screen. The analytics call reads curClub.clubId, so curClub must already
    /// have been set, normally by SwitchToMyClub.
    /// </summary>
    public CoroutineHandle OnManageButtonClicked()
    {
        ClubManageUIController.LoadAndCall(delegate(ClubManageUIController inst){
            inst.Show();
        });

        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "manage_clicked", string.Empty, string.Empty, curClub.clubId);

        return null;
    }

    /// <summary>
    /// The leave flow runs as a sequence bound to this GameObject. The returned handle completes
    /// once the confirmation dialog is up or the flow stops, not when the server has processed the
    /// leave.
    /// </summary>
    public CoroutineHandle OnLeaveButtonClicked()
    {
        return UpdateMgr.Inst.StartSequence(this.gameObject, DoLeaveButtonClicked());
    }

    public CoroutineHandle OnAvatarClicked()
    {
        return null;
    }

    /// <summary>
    /// Selects the ranking sub-view: 0 is clubs around the player's club and 1 is the top-clubs
    /// list. Every ranking callback compares against it and drops its result if the player has
    /// switched since the request was made.
    /// </summary>
    public int topTabIdx = 0;
    public GameObject topTabLoadingGo = null;
    public UnityEngine.UI.Text topTabButtonTextUI = null;
    public GameObject topTabButtons = null;
    /// <summary>
    /// Set once a Facebook friend-club fetch has returned. Search code uses it to skip refetching
    /// friend clubs before showing results.
    /// </summary>
    public bool friendsRecLoaded = false;

    /// <summary>
    /// The friend-club list after the player's own club has been removed, or whatever the last
    /// fetch returned, which can be null. It is used to drop recommendations that duplicate friend
    /// clubs and to show search hits as friend entries.
    /// </summary>
    FriendsClubModel[] friendClubs;

    /// <summary>
    /// Loads only while myClubLoaded is false. It fetches the player's club, allowing a cached
    /// value, then fills the header and fires three independent requests for the member list, the
    /// rank and the free gift. Their callbacks may complete in any order.
    /// </summary>
    public void SwitchToMyClub()
    {
        if (myClubLoaded)
        {
            return;
        }

        membersLoadingGO.SetActive(true);

        string playerId = PlayerData.GetPlayerData().userId;

        ClubsOperationManager.Inst.GetClubByUserId(playerId, delegate (ClubModel club, ClubsOperationError clubError)
        {
            if (membersLoadingGO == null || clubIconImg == null || clubNameTextUI == null || clubMottoTextUI == null)
            {
                // this could happen, if the deep link came before ClubhouseUIV2Controller Start
                return;
            }

			// On a failed club fetch, the method returns before myClubLoaded is set. A later call
			// therefore tries again instead of keeping the empty state.
			if (clubError != null)
			{
                TPL.Error("Fetch club information for myself failed..." + PlayerData.GetPlayerData().userId + " " + clubError.ToString());
                GenericDialog.Inst.Alert(clubError.alertTitle, clubError.alertMessage);

                noMemberTextUI.gameObject.SetActive(true);
                UpdateMemberList(null,null);
                membersLoadingGO.SetActive(false);
                
				return;
			}
			else
			{
                noMemberTextUI.gameObject.SetActive(false);
				
			}
			curClub = club;

            // The membership-type label reads invite-only when membership equals Membership_Invite
            // and public for every other value.
            clubIconImg.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);
			clubNameTextUI.text = curClub.name;
			clubMottoTextUI.text = curClub.QuotedMotto;
            clubTypeTextUI.text = curClub.membership == ClubModel.Membership_Invite? Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_INVITE) : Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_PUBLIC);

            // The manage button is shown only to the club owner, by comparing the owner id with
            // the local player's id.
            manageButtonGO.SetActive(club.ownerId == PlayerData.GetPlayerData().userId);

            // Either outcome hides the loading spinner, and a failed member fetch leaves an empty
            // list. The spinner reference is re-checked because it may be gone by the time the
            // callback arrives.
            ClubsOperationManager.Inst.GetMemberList(club.clubId, delegate (ClubMemberModel[] members, ClubsOperationError memberError)
            {
                // Unity's overloaded bool makes this false once the component has been destroyed,
                // so late callbacks stop before touching destroyed UI.
                if (!this)
                {
                    return;
                }

                if (memberError != null)
                {
                    UpdateMemberList(null, null);
                    if (membersLoadingGO != null)
                    {
                        membersLoadingGO.SetActive(false);
                    }
                }
                else
                {
                    UpdateMemberList(members, club);
                    if (membersLoadingGO != null)
                    {
                        membersLoadingGO.SetActive(false);
                    }
                }
            }, forceFetch  : false);

            // Rank errors split two ways. NOT_FOUND or the no-event code shows a dash with zero
            // points, as the existing note says. Any other code is logged and alerted, and the
            // previous rank text is kept.
            ClubsOperationManager.Inst.GetClubRank(club.clubId, null, delegate (ClubPerkRankModel rank, ClubsOperationError rankError)
            {
                if (!this)
                {
                    return;
                }

                if(rankError != null)
                {
                    if(rankError.code == GAENetworkError.NOT_FOUND || rankError.code == ClubsOperationError.CLUB_NO_EVENT_ERROR)
                    {
                        // show dash as rank if player is not in top 50 or there is no cur event
                        rankTextUI.text = "-";
                        totalPointsTextUI.text = "0";
                    }
                    else
                    {
                        TPL.Error("Get Club Rank Error" + club.clubId + " " + rankError.ToString());
                        GenericDialog.Inst.Alert(rankError.alertTitle, rankError.alertMessage);
                    }
                }
                else
                {
                    rankTextUI.text = rank.rank.ToString();
                    // "N0" formats with group separators and no decimals, so 12345 becomes 12,345
                    // under an English culture. A rank without perk data shows 0.
                    totalPointsTextUI.text = rank.perk == null ? "0" : rank.perk.totalPoints.ToString("N0");

                    // send analytics here because we don't use dialog to view cosmetics anymore
                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "show", string.Empty, string.Empty, rank.club == null? null : rank.club.clubId, rank.club == null? 0 : rank.club.memberCount, rank.club == null? 0: rank.rank);
                }
            }, true);
            
			// The free-gift check runs only when a gift shop is configured, matching
			// showFreeGiftUI in UpdateMemberList. A failed check leaves curFreeGift unchanged. The
			// marking coroutine starts only when at least one user has clicked the gift.
			if(GiftShopDBCfg.Inst.GetGiftShop() != null)
			{
                ClubsOperationManager.Inst.CheckClubFreeGift(club.clubId, delegate (ClubFreeGiftModel gift, ClubsOperationError freeError)
                {
                    if (!this)
                    {
                        return;
                    }

					if (freeError != null)
					{
						return;
					}

					curFreeGift = gift;
	                if(curFreeGift.clickedUserIds != null && curFreeGift.clickedUserIds.Length > 0)
					{
						UpdateMgr.Inst.StartSequence(this.gameObject, DoUpdateMembersFreeGiftTap(curFreeGift));
					}
					
                });
			}

            // Set right after the three requests are dispatched, not after they complete, so
            // switching back to this tab does not send them again.
            myClubLoaded = true;
        },forceFetch  : false);
    }

    /// <summary>
    /// Destroys every existing ranking entry before loading, so UpdateTopClubs and
    /// RefreshWithClubsAroundMe build the list from an empty one. The event banner is hidden when
    /// there is no current event. With an event, it is shown when TOP_CLUBS_ON is set and the
    /// current time is strictly between the parsed start and end times.
    /// </summary>
    public void SwitchToTopTab()
    {
        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "all_clubs", "btn_clicked", string.Empty, string.Empty);

        if(clubListUI != null && clubListUI.Length > 0)
        {
            for(int i = 0; i < clubListUI.Length; i++)
            {
                Destroy(clubListUI[i].gameObject);
            }
        }

        clubListUI = null;

        topTabLoadingGo.SetActive(true);

        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        if(curEvent != null)
        {
            DateTime startTime = ClubPerksCfgManager.Inst.ParseEventTime(curEvent.startTime);
            DateTime endTime = ClubPerksCfgManager.Inst.ParseEventTime(curEvent.endTime);

            if(ClubsCfg.Inst.TOP_CLUBS_ON && startTime < CurrentTime.Now() && endTime > CurrentTime.Now())
            {
                clubBannerPI.gameObject.SetActive(true);
            }
        }
        else
        {
            clubBannerPI.gameObject.SetActive(false);
        }

        if(topTabIdx == 0)
        {
            if(curClub == null)
            {
                // Without a known club, the player's club is fetched with forceFetch true. Three
                // conditions each drop the result: the component is gone, the sub-tab has changed,
                // or the spinner reference is missing.
                ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (ClubModel club, ClubsOperationError clubError) =>
                {
                    if (!this)
                    {
                        return;
                    }

                    if(topTabIdx != 0)
                    {
                        return;
                    }

                    if(topTabLoadingGo == null)
                    {
                        return;
                    }

                    if(clubError != null)
                    {
                        TPL.Error("Something wrong with getting club id, maybe this user has been kicked out? ", TPL.Topic.CLUBS);
                        return;
                    }

                    curClub = club;
                    RefreshWithClubsAroundMe(curClub.clubId);
                }, forceFetch:true);
            }
            else
            {
                RefreshWithClubsAroundMe(curClub.clubId);
            }
        }
        else if(topTabIdx == 1)
        {
            // Asks for up to MaxFriendClubs (50) top clubs. The spinner is hidden before the error
            // check, so a failed request leaves an empty list with no spinner.
            ClubsOperationManager.Inst.GetTopClubRanks((ClubPerkRankModel[] ranks, ClubsOperationError error) =>
            {
                if (!this)
                {
                    return;
                }

                if(topTabIdx != 1)
                {
                    return;
                }

                if(topTabLoadingGo == null)
                {
                    return;
                }

                topTabLoadingGo.SetActive(false);

                if(error != null)
                {
                    TPL.Error(error.message);
                    return;
                }

                UpdateTopClubs(ranks);
            }, MaxFriendClubs, false);
        }
    }

    /// <summary>
    /// Ignored while search results are shown (browseTabIdx 1). SearchWithText sets the index back
    /// to 0 when the search box is cleared. The friend-club request, made only when logged into
    /// Facebook, and the recommendation request run in parallel and share one spinner, which the
    /// first callback to finish hides.
    /// </summary>
    public void SwitchToBrowseTab()
    {
        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "discover", "btn_clicked", string.Empty, string.Empty);

        if(browseTabIdx != 0)
        {
            return;
        }

        browseNoResultTextUI.gameObject.SetActive(false);
        browseLoadingGo.SetActive(true);

        if(Facebook.Unity.FB.IsLoggedIn)
        {
            ClubsOperationManager.Inst.GetFBFriendClubs((FriendsClubModel[] friendClubs_, ClubsOperationError error) =>
            {
                if (!this)
                {
                    return;
                }

                // leave out the player's own club
                if(friendClubs_ != null && friendClubs_.Length > 0 && curClub != null)
                {
                    // Removes only the first entry whose club id matches the player's club. For
                    // example, friend clubs A, Me, B, C give an index of 1. The first copy moves A
                    // and the second moves B and C into slots 1 and 2, giving A, B, C.
                    int myClubIdx = -1;
                    for(int i = 0; i < friendClubs_.Length; i++)
                    {
                        if(curClub.clubId == friendClubs_[i].club.clubId)
                        {
                            myClubIdx = i;
                            break;
                        }
                    }

                    if(myClubIdx != -1)
                    {
                        FriendsClubModel[] others = new FriendsClubModel[friendClubs_.Length - 1];
                        if(myClubIdx > 0)
                        {
                            Array.Copy(friendClubs_, 0, others, 0, myClubIdx);
                        }
                        if(myClubIdx < friendClubs_.Length - 1)
                        {
                            Array.Copy(friendClubs_, myClubIdx + 1, others, myClubIdx, friendClubs_.Length - myClubIdx - 1);
                        }
                        friendClubs_ = others;
                    }
                }

                // Stored and flagged as loaded before the spinner and error checks, so a failed
                // fetch still records its possibly null list. The search code then will not fetch
                // it again.
                friendClubs = friendClubs_;
                friendsRecLoaded = true;

                if(browseLoadingGo == null)
                {
                    return;
                }

                browseLoadingGo.SetActive(false);

                // NOT_FOUND is treated as having no friend clubs and returns quietly. In both
                // error cases the method returns before UpdateFriendsClubs, so existing friend
                // entries stay as they are.
                if(error != null)
                {
                    if(error.code != GAENetworkError.NOT_FOUND)
                    {
                        TPL.Error("Fetching fb friends club error " + error.message, TPL.Topic.CLUBS);
                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                    }
                    return;
                }

                if(friendClubs_ != null && friendClubs_.Length > 0)
                {
                    for(int i = 0; i < friendClubs_.Length; i++)
                    {
                        // Sends one discover_result event per friend club, each carrying the total
                        // count. Three clubs therefore produce three events with a count of 3.
                        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "discover", "discover_result", "friends", friendClubs_[i].club == null? null : friendClubs_[i].club.clubId, friendClubs_.Length, 0);
                    }
                }

                // Besides filling friend entries, this also removes recommendation entries that
                // already appear as friend clubs.
                UpdateFriendsClubs();
            }, forceFetch:true);
        }

        ClubsOperationManager.Inst.GetTailoredRecommendedClubs(10, 3, (ClubRecommendationModel clubRec, ClubsOperationError error) =>
        {
            if (!this)
            {
                return;
            }

            // Unlike the friend-club callback, this one gives way to a search started while it was
            // in flight, so a late recommendation result never overwrites search results.
            if(browseTabIdx != 0 || browseLoadingGo == null)
            {
                return;
            }

            browseLoadingGo.SetActive(false);

            // A NOT_FOUND error falls through. clubRec is then typically null, and
            // UpdateRecommendedClubs(null) clears the browse list.
            if(error != null && error.code != GAENetworkError.NOT_FOUND)
            {
                TPL.Error("Error fetching recommended clubs!", TPL.Topic.CLUBS);
                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                return;
            }

            // Removes the player's own club the same way as for friend clubs and sends one
            // analytics event per remaining club. Both steps happen only when curClub is known.
            if(clubRec != null && clubRec.clubs != null && curClub != null)
            {
                // leave out the player's own club
                int myClubIdx = -1;
                for(int i = 0; i < clubRec.clubs.Length; i++)
                {
                    if(curClub.clubId == clubRec.clubs[i].clubId)
                    {
                        myClubIdx = i;
                        break;
                    }
                }

                if(myClubIdx != -1)
                {
                    ClubModel[] others = new ClubModel[clubRec.clubs.Length - 1];
                    if(myClubIdx > 0)
                    {
                        Array.Copy(clubRec.clubs, 0, others, 0, myClubIdx);
                    }
                    if(myClubIdx < clubRec.clubs.Length - 1)
                    {
                        Array.Copy(clubRec.clubs, myClubIdx + 1, others, myClubIdx, clubRec.clubs.Length - myClubIdx - 1);
                    }
                    clubRec.clubs = others;
                }

                for(int i = 0; i < clubRec.clubs.Length; i++)
                {
                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "discover", "discover_result", clubRec.clubs[i].recommendedResultType, clubRec.clubs[i].clubId, clubRec.clubs.Length, 0);
                }
            }

            UpdateRecommendedClubs(clubRec == null ? null : clubRec.clubs, clubRec == null ? null : clubRec.perks);
        }, false);
    }

    /// <summary>
    /// Sends the sub-tab analytics event on every click, but reloads only when the index actually
    /// changes. Re-clicking the active sub-tab keeps the current list.
    /// </summary>
    public void OnTopTabSubSectionButtonClicked(int idx_)
    {
        if(idx_ == 1)
        {
            TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "all_clubs", "top_50", string.Empty, string.Empty);
        }
        else if(idx_ == 0)
        {
            TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "all_clubs", "my_club_rank", string.Empty, string.Empty);
        }

        if(topTabIdx != idx_)
        {
            topTabIdx = idx_;
            SwitchToTopTab();
        }
    }

    /// <summary>
    /// Rebuilds the ranking list by reusing existing entries. A null ranks argument destroys every
    /// entry. Otherwise the first min(old, new) entries are reused, missing ones are created under
    /// clubListRootNode and surplus ones are destroyed. For example, 5 old entries and 3 ranks
    /// reuse 0 to 2 and destroy 3 and 4, while 2 old entries and 4 ranks reuse 0 and 1 and create 2
    /// and 3.
    /// </summary>
    void UpdateTopClubs(ClubPerkRankModel[] ranks)
    {
        if(ranks == null)
        {
            if(clubListUI != null && clubListUI.Length > 0)
            {
                int i = 0;
                for(i = 0; i < clubListUI.Length; i++)
                {
                    Destroy(clubListUI[i].gameObject);
                }
            }
            
            clubListUI = null;

            return;
        }

        int res = ranks.Length;

        ClubEntryV2UI[] newClubEntriesList = new ClubEntryV2UI[res];

        int oldLen = clubListUI == null || clubListUI.Length <= 0? 0 : clubListUI.Length;

        for(int i = 0; i < newClubEntriesList.Length; i ++)
        {
            if(i < oldLen)
            {
                newClubEntriesList[i] = clubListUI[i];
            }
            else
            {
                // New entries are parented without a parent argument to Instantiate, so local
                // scale and position are reset to keep the prefab's size and place inside the list
                // root.
                GameObject clubEntryGO = Instantiate(ClubEntryUIPrefab);
                clubEntryGO.transform.SetParent(clubListRootNode);
                clubEntryGO.transform.localScale = Vector3.one;
                clubEntryGO.transform.localPosition = Vector3.zero;
                newClubEntriesList[i] = clubEntryGO.GetComponent<ClubEntryV2UI>();
            }

            // Top-club entries get an empty fallback text and the "top_clubs" source tag, while
            // the around-my-club view uses "-" and "my_club_rank".
            newClubEntriesList[i].SetClub(ranks[i].club, ranks[i].perk, ranks[i].rank, string.Empty, "top_clubs");
        }

        if(oldLen > newClubEntriesList.Length)
        {
            for(int i = newClubEntriesList.Length; i < oldLen; i ++)
            {
                Destroy(clubListUI[i].gameObject);
            }
        }

        clubListUI = newClubEntriesList;
    }

    /// <summary>
    /// Requests the ranking window around clubId_, with 10 and 10 as the range arguments, and
    /// rebuilds the list with the same reuse rule as UpdateTopClubs. The row whose club matches
    /// MyClubId in the cached data center becomes the scroll target. If no row matches, myClubIdx
    /// stays 0 and the list scrolls to the top.
    /// </summary>
    private void RefreshWithClubsAroundMe(string clubId_)
    {
        if(topTabIdx != 0)
        {
            return;
        }

        topTabLoadingGo.SetActive(true);
        ClubsOperationManager.Inst.GetClubsAroundMe(clubId_, delegate (ClubPerkRankModel[] ranks, ClubsOperationError error)
        {
            if (!this)
            {
                return;
            }

            if(topTabIdx != 0)
            {
                return;
            }

            topTabLoadingGo.SetActive(false);

            // On error the spinner is already hidden, and the list emptied by SwitchToTopTab is
            // left as it is.
            if(error != null)
            {
                return;
            }

            if(ranks == null)
            {
                if(clubListUI != null && clubListUI.Length > 0)
                {
                    int i = 0;
                    for(i = 0; i < clubListUI.Length; i++)
                    {
                        Destroy(clubListUI[i].gameObject);
                    }
                }
                
                clubListUI = null;

                return;
            }
            int myClubIdx = 0;

            int res = ranks.Length;

            ClubEntryV2UI[] newClubEntriesList = new ClubEntryV2UI[res];

            int oldLen = clubListUI == null || clubListUI.Length <= 0? 0 : clubListUI.Length;

            for(int i = 0; i < newClubEntriesList.Length; i ++)
            {
                if(i < oldLen)
                {
                    newClubEntriesList[i] = clubListUI[i];
                }
                else
                {
                    GameObject clubEntryGO = Instantiate(ClubEntryUIPrefab);
                    clubEntryGO.transform.SetParent(clubListRootNode);
                    clubEntryGO.transform.localScale = Vector3.one;
                    clubEntryGO.transform.localPosition = Vector3.zero;
                    newClubEntriesList[i] = clubEntryGO.GetComponent<ClubEntryV2UI>();
                }
				
                newClubEntriesList[i].SetClub(ranks[i].club, ranks[i].perk, ranks[i].rank, "-", "my_club_rank");

                if(ranks[i].club.clubId == ClubsCachedDataCenter.Inst.MyClubId)
                {
                    myClubIdx = i;
                }
            }

            if(oldLen > newClubEntriesList.Length)
            {
                for(int i = newClubEntriesList.Length; i < oldLen; i ++)
                {
                    Destroy(clubListUI[i].gameObject);
                }
            }

            clubListUI = newClubEntriesList;

            // Passes the full entry count as the length, so a last row of count minus one scrolls
            // to the bottom.
            UpdateMgr.Inst.StartSequence(this.gameObject, DoScrollToListItem(myClubIdx, topClubScrollRect, clubListUI.Length));
        }, 10, 10);
    }

    /// <summary>
    /// Shows recommendations minus any club already in friendClubs, so clubs A, B, C with friend
    /// club B display A and C. If nothing is left, the method returns and the existing browse
    /// entries are kept. Otherwise browseListUI is resized: shrinking destroys the tail, and
    /// growing pads with empty slots that the loop instantiates. Each entry gets rank -1, the perk
    /// with the matching club id, and the club's recommendedResultType as its source tag.
    /// </summary>
    void UpdateRecommendedClubs(ClubModel[] clubs, ClubPerksModel[] perks = null)
    {
        if(clubs == null)
        {
            if(browseListUI != null && browseListUI.Length > 0)
            {
                foreach(ClubEntryV2UI clubEntryUI in browseListUI)
                {
                    Destroy(clubEntryUI.gameObject);
                }
            }

            browseListUI = null;

            return;
        }

        List<ClubModel> clubsLeftList = new List<ClubModel>(clubs);
        // start diff if there are friends within
        if(friendClubs != null && friendClubs.Length > 0)
        {
            // Collects matches before removing them so clubsLeftList is not modified while it is
            // being enumerated. Each friend club removes at most its first matching
            // recommendation.
            List<ClubModel> toBeRemoved = new List<ClubModel>();

            foreach(FriendsClubModel f_c in friendClubs)
            {
                foreach(ClubModel c in clubsLeftList)
                {
                    if(c.clubId == f_c.club.clubId)
                    {
                        toBeRemoved.Add(c);
                        break;
                    }
                }
            }

            if(toBeRemoved.Count > 0)
            {
                foreach(ClubModel c in toBeRemoved)
                {
                    clubsLeftList.Remove(c);
                }
            }

        }

        if(clubsLeftList.Count == 0)
        {
            return;
        }

        int len = clubsLeftList.Count;

        if(browseListUI == null)
        {
            browseListUI = new ClubEntryV2UI[len];
        }
        else if(browseListUI.Length > len)
        {
            for(int i = len; i < browseListUI.Length; i++)
            {
                Destroy(browseListUI[i].gameObject);
            }

            browseListUI = browseListUI.Sublist(0, len);
        }
        else if(browseListUI.Length < len)
        {
            ClubEntryV2UI[] newBrowElementUIs = new ClubEntryV2UI[len];
            Array.Copy(browseListUI, newBrowElementUIs, browseListUI.Length);
            browseListUI = newBrowElementUIs;
        }

        for(int i = 0; i < clubsLeftList.Count; i++)
        {
            // instantiate new UI if required
            if(browseListUI[i] == null)
            {
                // Entries are instantiated directly under the browse root. The local z, scale and
                // rotation are normalised so the new row lies flat in the list.
                GameObject go = Instantiate(ClubEntryUIPrefab, browseTabListRootNode.transform) as GameObject;
                Vector3 p = go.transform.localPosition;
                go.transform.localPosition = new Vector3(p.x, p.y, 0);
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                browseListUI[i] = go.GetComponent<ClubEntryV2UI>();

                if(browseListUI[i] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if(browseListUI[i] != null)
            {
                browseListUI[i].SetClub(clubsLeftList[i], FindPerkThroughClubId(perks,clubsLeftList[i].clubId), -1, string.Empty, clubsLeftList[i].recommendedResultType); // not from search yet
            }
        }

    }

    void UpdateFriendsClubs()
    {

		// don't refresh the ui if we are in the browse search mode
		if(browseTabIdx == 1)
		{
			// Friend-club entries are not refreshed while search results are shown, because
			// UpdateSearchClubResult has already destroyed them.
			return;
		}

        // A null friend list destroys all friend entries. Otherwise friendClubListUI is resized
        // with the same shrink-and-destroy or grow-and-pad rule used for the other lists.
        if(friendClubs == null)
        {
            if(friendClubListUI != null && friendClubListUI.Length > 0)
            {
                foreach(ClubEntryV2UI clubEntryUI in friendClubListUI)
                {
                    Destroy(clubEntryUI.gameObject);
                }
            }

            friendClubListUI = null;

            return;
        }

        var clubCount = friendClubs.Length;

    
        if(friendClubListUI == null)
        {
            friendClubListUI = new ClubEntryV2UI[clubCount];
        }
        else if(friendClubListUI.Length > clubCount)
        {
            for(var i = clubCount; i < friendClubListUI.Length; i++)
            {
                Destroy(friendClubListUI[i].gameObject);
            }

            friendClubListUI = friendClubListUI.Sublist(0, clubCount);
        }
        else if(friendClubListUI.Length < clubCount)
        {
            ClubEntryV2UI[] newClubEntries = new ClubEntryV2UI[clubCount];
            Array.Copy(friendClubListUI, newClubEntries, friendClubListUI.Length);
            friendClubListUI = newClubEntries;
        }
        
        // Stops at MaxFriendClubs as well as the list length, so at most 50 friend entries are
        // filled in one pass.
        for(var i = 0; i < friendClubs.Length && i < MaxFriendClubs; i++)
        {
            // instantiate new UI if required
            if(friendClubListUI[i] == null)
            {
                // Each newly created friend entry is moved to the top of the browse root, so
                // friend entries sit above the recommendation entries that share the same parent.
                GameObject go = Instantiate(ClubEntryUIPrefab, browseTabListRootNode.transform) as GameObject;

                    // if we are in the fb friend club section, the subtitle needs to be on top of the recommended UI
                    go.transform.SetAsFirstSibling();

                Vector3 p = go.transform.localPosition;
                go.transform.localPosition = new Vector3(p.x, p.y, 0);
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                friendClubListUI[i] = go.GetComponent<ClubEntryV2UI>();

                if(friendClubListUI[i] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if(friendClubListUI[i] != null)
            {
                friendClubListUI[i].SetFriendClub(friendClubs[i]);
            }
        }

        // update the browse UIs below
        // this means some of the recommendation are duplicated with the friend's club
        if(browseListUI != null && browseListUI.Length > 0)
        {
            var indexListToBeRemoved = new List<ClubEntryV2UI>();

            for(var i=  0; i < browseListUI.Length; i++)
            {
                // Finds browse entries whose displayed club is also a friend club. For example,
                // browse A, B, C with friend club B marks B. The list then shrinks to A and C, and
                // B's GameObject is destroyed.
                var curClubId = browseListUI[i].curClub.clubId;
                
                    // compare the ID
                    for(var k = 0; k < friendClubs.Length; k++)
                    {
                        if(friendClubs[k].club.clubId == curClubId)
                        {
                            indexListToBeRemoved.Add(browseListUI[i]);
                            break;
                        }
                    }

            }

            if(indexListToBeRemoved.Count > 0)
            {
                var newCount = browseListUI.Length - indexListToBeRemoved.Count;
                // If every browse entry duplicates a friend club, all of them are destroyed and
                // the array becomes null instead of an empty array.
                if(newCount == 0)
                {
                    foreach(ClubEntryV2UI c in browseListUI)
                    {
                        Destroy(c.gameObject);
                    }
                    
                    browseListUI = null;
                }
                else
                {
                    ClubEntryV2UI[] td = new ClubEntryV2UI[browseListUI.Length - indexListToBeRemoved.Count];
                    List<ClubEntryV2UI> oldList = new List<ClubEntryV2UI>(browseListUI);

                    foreach(ClubEntryV2UI i in indexListToBeRemoved)
                    {
                        oldList.Remove(i);
                        Destroy(i.gameObject);
                    }
                    
                    // copy to new browseList
                    oldList.CopyTo(td);

                    // The compacted array keeps the surviving entries in their original order.
                    browseListUI = td;
                }
            }
        }
    }

    /// <summary>
    /// Browse mode: 0 shows friend clubs and recommendations, 1 shows search results. Callbacks
    /// compare it to drop results that belong to the other mode.
    /// </summary>
    public int browseTabIdx = 0;
    public GameObject browseTabListRootNode = null;
    public ClubEntryV2UI[] browseListUI;
    public ClubEntryV2UI[] friendClubListUI;
    public GameObject browseLoadingGo = null;
    public InputField searchInputUI;
    public PullableScrollRect srhScrollRect = null;

    public UnityEngine.UI.Text browseNoResultTextUI = null;

    // club entries
    string searchCursorStr = null;
    /// <summary>
    /// Together with searchCursorStr, holds the paging state from the last search response. Both
    /// are sent back with the next-page request, and a null cursor means no further page is
    /// requested.
    /// </summary>
    bool exactSearch = false;

    

    /// <summary>
    /// Starts a search when editing ends, unless the input field reports the edit was cancelled.
    /// </summary>
    public void OnSearchEndEdit()
    {
        if(!searchInputUI.wasCanceled)
        {
            SearchWithText();
        }
    }

    /// <summary>
    /// Pulling the search list to its bottom loads the next page, but only in search mode and only
    /// after a response has provided a cursor.
    /// </summary>
    public void OnPullBottomOnSearch()
    {
        if(browseTabIdx == 1 && searchCursorStr != null)
        {
            SearchWithText(freshSearch: false);
        }
    }

    /// <summary>
    /// Called when ownership changes. It toggles the manage button through Inst, not through this,
    /// and re-tags member roles, which requires memberListUI to be non-null.
    /// </summary>
    public void UpdateOwner(ClubModel club)
    {
        curClub = club;
        Inst.manageButtonGO.SetActive(club.ownerId == PlayerData.GetPlayerData().userId);
        RefreshMemberRoleTag();
    }

    /// <summary>
    /// An empty trimmed query returns to browse mode and reloads it. Otherwise search mode starts
    /// with the spinner shown. A fresh search sends no cursor and true for the exact flag. A
    /// continuation sends the stored cursor and exactSearch. A fresh result replaces the list
    /// through UpdateSearchClubResult, and a continuation is appended through AddSearchResult.
    /// </summary>
    void SearchWithText(bool freshSearch = true)
    {
        string msg = searchInputUI.text.Trim();

        if (string.IsNullOrEmpty(msg))
        {
            browseTabIdx = 0;
            SwitchToBrowseTab();
            return;
        }

        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "discover", "search", msg, string.Empty);

        browseLoadingGo.SetActive(true);
        browseNoResultTextUI.gameObject.SetActive(false);

        browseTabIdx = 1;

        if (freshSearch)
        {
            ClubsOperationManager.Inst.SearchClubs(msg, (clubSearch, error) =>
            {
                if (!this)
                {
                    return;
                }

                if (browseTabIdx != 1 || browseLoadingGo == null)
                {
                    return;
                }

				TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "discover", "search_result", msg, string.Empty, clubSearch == null || clubSearch.clubs == null? 0 : clubSearch.clubs.Length);
                browseLoadingGo.SetActive(false);

                // NOT_FOUND is treated as zero results and shows the no-result text. Any other
                // error keeps the current list and shows an alert.
                if (error != null)
                {
                    if (error.code == GAENetworkError.NOT_FOUND)
                    {
                        UpdateSearchClubResult(null);
                    }
                    else
                    {
                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                    }
                }
                else if (!Facebook.Unity.FB.IsLoggedIn)
                {
                    // Without a Facebook login, no friend data is needed, so the paging state is
                    // stored and results are shown at once.
                    searchCursorStr = clubSearch.cursor;
                    exactSearch = clubSearch.exactSearch;
                    UpdateSearchClubResult(clubSearch);
                }
                // search the friends club (if user is logged in with fb)
                else
                {
                    // only fresh goes here
                    if(friendsRecLoaded)
                    {
                        // Friend clubs are already known, so results show right away and search
                        // hits that are friend clubs appear as friend entries.
                        UpdateSearchClubResult(clubSearch);
                    }
                    else
                    {
                        // only needed if user is logged in w/ FB
                        ClubsOperationManager.Inst.GetFBFriendClubs((FriendsClubModel[] friendClubs_, ClubsOperationError clubError) =>
                        {
                            // Friend clubs are fetched with forceFetch true before the first
                            // results are shown, so search hits can be matched against them. The
                            // friend list is stored even if search mode has ended in the meantime.
                            if (!this)
                            {
                                return;
                            }

                            friendClubs = friendClubs_;

                            friendsRecLoaded = true;
                            
                            if (browseTabIdx != 1)
                            {
                                return;
                            }
                
                            if (error != null && error.code != GAENetworkError.NOT_FOUND)
                            {
                                TPL.Error("Fetching fb friends club error " + error.message, TPL.Topic.CLUBS);
                                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                                return;
                            }

                            searchCursorStr = clubSearch.cursor;
                            exactSearch = clubSearch.exactSearch;
                            UpdateSearchClubResult(clubSearch);
                        },forceFetch:true);
                    }

                }

            }, null, true);
        }
        else if (searchCursorStr != null)
        {
            // Continuation request for the next page, using the stored cursor and exact flag. It
            // follows the same login and friend-club branching as the fresh search, but appends
            // instead of replacing.
            ClubsOperationManager.Inst.SearchClubs(msg, (clubSearch, error) =>
            {
                if (!this)
                {
                    return;
                }

                if (browseTabIdx != 1 || browseLoadingGo == null)
                {
                    return;
                }

                browseLoadingGo.SetActive(false);
                if (error != null)
                {
                    if (error.code == GAENetworkError.NOT_FOUND)
                    {
                        UpdateSearchClubResult(null);
                    }
                    else
                    {
                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                    }
                }
                else if (!Facebook.Unity.FB.IsLoggedIn)
                {
                    searchCursorStr = clubSearch.cursor;
                    exactSearch = clubSearch.exactSearch;
                    AddSearchResult(clubSearch);
                }
                else
                {
                    if(friendsRecLoaded)
                    {
                        AddSearchResult(clubSearch);
                    }
                    else
                    {
                        // only needed if user is logged in w/ FB
                        ClubsOperationManager.Inst.GetFBFriendClubs((FriendsClubModel[] friendClubs_,ClubsOperationError clubError) =>
                        {
                            if (!this)
                            {
                                return;
                            }

                            friendClubs = friendClubs_;
                            
                            friendsRecLoaded = true;

                            if (browseTabIdx != 1)
                            {
                                return;
                            }
                
                            if (error != null && error.code != GAENetworkError.NOT_FOUND)
                            {
                                TPL.Error("Fetching fb friends club error " + error.message, TPL.Topic.CLUBS);
                                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                                return;
                            }

                            searchCursorStr = clubSearch.cursor;
                            exactSearch = clubSearch.exactSearch;
                            AddSearchResult(clubSearch);
                        },forceFetch:true);
                    }

                }

            }, searchCursorStr, exactSearch);

        }
    }

    /// <summary>
    /// Switches the browse area to search results. Friend entries are always destroyed first. A
    /// null result also clears the browse entries and shows the no-result text. Otherwise
    /// browseListUI is resized to the result count, and each hit is shown as a friend entry when it
    /// matches a club in friendClubs, or as a plain "search_result" entry with rank -1 and its
    /// matching perk.
    /// </summary>
    void UpdateSearchClubResult(ClubSearchModel clubSearch)
    {
        // clean up the friendResult part
        if(friendClubListUI != null && friendClubListUI.Length > 0)
        {
            foreach(ClubEntryV2UI clubEntryUI in friendClubListUI)
            {
                Destroy(clubEntryUI.gameObject);
            }
        }
        friendClubListUI = null;

        if(clubSearch == null || clubSearch.clubs == null)
        {
            if(browseListUI != null && browseListUI.Length > 0)
            {
                foreach(ClubEntryV2UI c in browseListUI)
                {
                    Destroy(c.gameObject);
                }
            }

            browseListUI = null;

            browseNoResultTextUI.gameObject.SetActive(true);
            return;
        }

        browseNoResultTextUI.gameObject.SetActive(false);

        // analytics
        TriPeaksAnalyticsHelper.Inst.lastFindClubOption = TriPeaksAnalyticsHelper.SEARCH;

        ClubModel[] clubs = clubSearch.clubs;
        int res = clubs.Length;
        string clubIdListing = String.Empty;

        if(browseListUI == null)
        {
            browseListUI = new ClubEntryV2UI[res];
        }
        else if(browseListUI.Length > res)
        {
            for(int i = res; i < browseListUI.Length; i++)
            {
                Destroy(browseListUI[i].gameObject);
            }

            browseListUI = browseListUI.Sublist(0, res);
        }
        else if(browseListUI.Length < res)
        {
            ClubEntryV2UI[] newClubEntriesList = new ClubEntryV2UI[res];
            // must be the friend cache list against the other list, just copy over to new mem space 
            Array.Copy(browseListUI, newClubEntriesList, browseListUI.Length);
            browseListUI = newClubEntriesList;
        }

        for(int i = 0 ; i < clubs.Length; i++)
        {
            // instantiate new UI if required
            if(browseListUI[i] == null)
            {
                GameObject go = Instantiate(ClubEntryUIPrefab, browseTabListRootNode.transform) as GameObject;
                Vector3 p = go.transform.localPosition;
                go.transform.localPosition = new Vector3(p.x, p.y, 0);
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                browseListUI[i] = go.GetComponent<ClubEntryV2UI>();

                if(browseListUI[i] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if(browseListUI[i] != null)
            {
                // found in the cache, save the order
                FriendsClubModel friendsClubEntry = FindFriendClubThroughClubId(friendClubs, clubs[i].clubId);
                if(friendsClubEntry == null)
                {
                    browseListUI[i].SetClub(clubs[i], FindPerkThroughClubId(clubSearch.perks,clubs[i].clubId), -1, string.Empty, "search_result");
                }
                else
                {
                    // update the friends order
                    browseListUI[i].SetFriendClub(friendsClubEntry);
                }

                clubIdListing += (clubIdListing == string.Empty? string.Empty : ", ") + clubs[i].clubId;

            }
        }
    }

    /// <summary>
    /// Linear scan that returns the first perk with an equal clubId. It returns null for a null
    /// array or no match, and callers pass that null on to SetClub.
    /// </summary>
    ClubPerksModel FindPerkThroughClubId(ClubPerksModel[] perks, string clubId)
    {
        if(perks == null )
        {
            return null;
        }

        foreach(ClubPerksModel p in perks)
        {
            if(p.clubId == clubId)
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear scan for the first friend entry whose club id equals clubId. It skips entries without
    /// a club and returns null for a null array, a null id or no match.
    /// </summary>
    FriendsClubModel FindFriendClubThroughClubId(FriendsClubModel[] clubs, string clubId)
    {
        if(clubs == null  || clubId == null)
        {
            return null;
        }

        foreach(FriendsClubModel c in clubs)
        {
            if(c.club != null && c.club.clubId == clubId)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Appends a search page after the existing entries. With 20 entries shown and a page of 10,
    /// offset is 20, the array grows to 30 with the old 20 copied over, and slots 20 to 29 are
    /// instantiated and filled. A null page changes nothing.
    /// </summary>
    void AddSearchResult(ClubSearchModel clubSearch)
    {
        if(clubSearch == null || clubSearch.clubs == null)
        {
            return;
        }

        // analytics
        TriPeaksAnalyticsHelper.Inst.lastFindClubOption = TriPeaksAnalyticsHelper.SEARCH;

        ClubModel[] clubs = clubSearch.clubs;
        int newResultCount = clubs.Length;
        string clubIdListing = String.Empty;

        int offset = browseListUI != null ? browseListUI.Length : 0;

        if(browseListUI == null)
        {
            browseListUI = new ClubEntryV2UI[newResultCount];
        }else{
            ClubEntryV2UI[] newClubEntriesList = new ClubEntryV2UI[newResultCount + browseListUI.Length];
            Array.Copy(browseListUI, newClubEntriesList, browseListUI.Length);
            browseListUI = newClubEntriesList;
        }

        for(int i = 0 ; i < clubs.Length; i++)
        {
            // instantiate new UI if required
            if(browseListUI[i + offset] == null)
            {
                GameObject go = Instantiate(ClubEntryUIPrefab, browseTabListRootNode.transform) as GameObject;
                Vector3 p = go.transform.localPosition;
                go.transform.localPosition = new Vector3(p.x, p.y, 0);
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                browseListUI[i + offset] = go.GetComponent<ClubEntryV2UI>();

                if(browseListUI[i + offset] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if(browseListUI[i + offset] != null)
            {
                // found in the cache, save the order
                FriendsClubModel friendsClubEntry = FindFriendClubThroughClubId(friendClubs, clubs[i].clubId);
                if(friendsClubEntry == null)
                {
                    browseListUI[i + offset].SetClub(clubs[i], FindPerkThroughClubId(clubSearch.perks,clubs[i].clubId), -1, string.Empty, "search_result");
                }
                else
                {
                    // update the friends order
                    browseListUI[i + offset].SetFriendClub(friendsClubEntry);
                }

                clubIdListing += (clubIdListing == string.Empty? string.Empty : ", ") + clubs[i].clubId;
            }
        }

        // Sends the ids of this page's entries as one comma-separated string, for example "c1,
        // c2".
        TripeaksAnalyticsV2.SendUIEvent("clubs_find", "search_tab", clubIdListing);
    }

    /// <summary>
    /// Re-reads the player's club (a cached value is allowed) before confirming a leave. NOT_FOUND
    /// means the player is already out of a club: a success alert is shown, and its OK closes this
    /// screen and the club main screen. The flag that ends the coroutine is set before the confirm
    /// dialog opens, so the coroutine does not wait for the player's answer or the leave request.
    /// </summary>
    IEnumerator DoLeaveButtonClicked()
    {
        string playerId = PlayerData.GetPlayerData().userId;
        bool finishOrStopLeaveProcess = false;

        ClubsOperationManager.Inst.GetClubByUserId(playerId, (ClubModel club, ClubsOperationError error) =>
        {
            if (error != null)
            {
                finishOrStopLeaveProcess = true;
                if (error.code != GAENetworkError.NOT_FOUND)
                {
                    TPL.Error("Fetch club information for myself failed..." + PlayerData.GetPlayerData().userId + " " + error.ToString());
                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG);
                }
                else
                {
                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.LEAVE_SUCCESS_MSG, "OK",
                    delegate()
                    {
                        Hide();
                        ClubMainScreenController.SafeHide();
                    });
                }
            }
            else
            {

                TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_clicked", playerId, string.Empty, club.clubId, club.memberCount);

                string confirmMsg = null;
                bool owner = club.ownerId == playerId;

                // The owner-specific warning applies only when others remain. An owner alone in a
                // club, with a memberCount of 1, gets the plain leave message.
                if (owner && club.memberCount > 1)
                {
                    confirmMsg = ClubsText.CLUB_OWNER_LEAVE_MSG;

                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_owner_dialog", playerId, string.Empty, club.clubId, club.memberCount);
                }
                else
                {
                    confirmMsg = ClubsText.CLUB_LEAVE_MSG;
                }
                finishOrStopLeaveProcess = true;

                GenericDialog.Inst.Confirm(ClubsText.CLUB_LEAVE_TITLE, confirmMsg, "leave_label", "cancel_label", delegate (bool result)
                {
                    if (result)
                    {
                        TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_yes", playerId, string.Empty, club.clubId, club.memberCount);
                        ClubsOperationManager.Inst.LeaveClub((ClubModel clubLeft, ClubsOperationError leaveError) =>
                        {
                            // failed.
                            if (leaveError != null && leaveError.code != GAENetworkError.NOT_FOUND)
                            {
                                // Any leave error other than NOT_FOUND counts as failure:
                                // SERVER_BUSY gets its own message, and other codes get a generic
                                // one and are logged. NOT_FOUND and success are both treated as
                                // success, and only analytics are sent here, with no UI change.
                                if(leaveError.code == GAENetworkError.SERVER_BUSY)
                                {
                                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.SERVER_BUSY_MSG);
                                }
                                else
                                {
                                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG);
                                    TPL.Error("Leave club : " + club.clubId + " userId : " + playerId + " " + leaveError.message, TPL.Topic.CLUBS);
                                }
                                TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_failed", playerId, leaveError.code, club.clubId, club.memberCount);
                            }
                            else
                            {
                                if(owner)
                                {
                                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_owner_promote_auto", playerId, string.Empty, club.clubId, club.memberCount);
                                }
                                else
                                {
                                    TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_success", playerId, string.Empty, club.clubId, club.memberCount);
                                }
                            }
                        });
                    }
                    else
                    {
                        if(owner)
                        {
                            TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_owner_promote_cancel", playerId, string.Empty, club.clubId, club.memberCount);
                        }
                        else
                        {
                            TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_no", playerId, string.Empty, club.clubId, club.memberCount);
                        }
                    }
                },
                false);
            }
        }
        ,forceFetch : false);

        // Keeps the sequence alive until the club fetch has either stopped the flow or opened the
        // confirm dialog.
        while (!finishOrStopLeaveProcess)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Guards SwitchToMyClub. It is set once the my-club requests are dispatched and is never reset
    /// here.
    /// </summary>
    public bool myClubLoaded = false;
    /// <summary>
    /// The club the UI currently shows. SwitchToMyClub, SwitchToTopTab, UpdateOwner and
    /// AfterManageApply set it, and OnLeftClub clears it. Browse code uses its id to leave the
    /// player's own club out of results.
    /// </summary>
    private ClubModel curClub;
    /// <summary>
    /// The latest free-gift state from CheckClubFreeGift. Only its clickedUserIds are used here,
    /// for member marks.
    /// </summary>
    public ClubFreeGiftModel curFreeGift = null;
    public GameObject manageButtonGO;

    public UnityEngine.UI.Text btnManageTextUI;
    public UnityEngine.UI.Text btnLeaveTextUI;

    // club customized display
    public Image clubIconImg = null;
    public UnityEngine.UI.Text clubNameTextUI = null;
    public UnityEngine.UI.Text clubMottoTextUI = null;
	public UnityEngine.UI.Text rankTextUI = null;
    public UnityEngine.UI.Text totalPointsTextUI = null;
    public UnityEngine.UI.Text clubTypeTextUI = null;

    public GameObject contentPanel;
    public GameObject clubBannerPI;
    public BetterButton myClubBtn;
    public BetterButton topClubBtn;
    public BetterButton browseClubBtn;
    public Animator tabButtonAnim;
    // member list
    public ClubMemberEntryV2UI[] memberListUI = null;
    public GameObject ClubMemberEntryUIPrefab = null;
    public Transform memberListRootNode = null;
    public ScrollRect scrollRect = null;
    public RectTransform scrollViewRectTran = null;
	
	public GameObject giftTitleGo;
    public UnityEngine.UI.Text noMemberTextUI = null;
    public GameObject membersLoadingGO = null;

    // club ranking
    public ScrollRect topClubScrollRect = null;
    public ClubEntryV2UI[] clubListUI = null;
    public GameObject ClubEntryUIPrefab = null;
    public Transform clubListRootNode = null;

    // sounds and music
    public UnityEngine.Audio.AudioMixerSnapshot inTheClubSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot outTheClubSnapshot;

    /// <summary>
    /// Lets two frames pass after a list rebuild before moving the scroll position. Index 0 maps to
    /// 1 (the top), index maxLength_ - 1 maps to 0 (the bottom), and anything between is
    /// interpolated linearly. For example, index 2 with a length of 5 gives 1 - 2/4 = 0.5. A scroll
    /// rect destroyed meanwhile ends the routine.
    /// </summary>
    IEnumerator DoScrollToListItem(int index_, ScrollRect scrollRect_, int maxLength_)
    {
        yield return null;
        yield return null;

        if(scrollRect_ == null)
        {
            yield break;
        }

        float verNormalizedPos = 1f;
        if(index_ == 0)
        {
            verNormalizedPos = 1f;
        }
        else if(index_ == maxLength_ -1)
        {
            verNormalizedPos = 0f;
        }
        else
        {
            verNormalizedPos = 1f - (index_/(float)(maxLength_ - 1f));
        }

        scrollRect_.verticalNormalizedPosition = verNormalizedPos;
    }

    /// <summary>
    /// A null members argument destroys every member entry and nulls the array. When no prefab is
    /// set, the existing list is left untouched. Otherwise members are sorted, entries are reused,
    /// trimmed or padded to match, and each entry receives its member, the club, a 1-based
    /// position, the gift-shop flag and the current perk. Finally the list scrolls to the local
    /// player's row.
    /// </summary>
    void UpdateMemberList(ClubMemberModel[] members, ClubModel club)
    {
        if(members == null)
        {
            if(memberListUI != null)
            {
                foreach(ClubMemberEntryV2UI m in memberListUI)
                {
                    Destroy(m.gameObject);
                }

                memberListUI = null;
            }
            return;
        }

        if (ClubMemberEntryUIPrefab == null)
            return;
        
        // Array.Sort reorders the caller's array in place, so the sorted order is also visible in
        // the array the callback passed in.
        System.Array.Sort(members, ClubMemberModel.ClubMemberCompare);


        // oldCount holds the incoming member count and is used as the new list length.
        int oldCount = members.Length;


        if(memberListUI == null)
        {
            memberListUI = new ClubMemberEntryV2UI[oldCount];
        }
        else if(memberListUI.Length > oldCount)
        {
            for(int i = oldCount; i < memberListUI.Length;i++)
            {
                Destroy(memberListUI[i].gameObject);
            }

            memberListUI = memberListUI.Sublist(0, oldCount);
        }
        else if(memberListUI.Length < oldCount)
        {
            ClubMemberEntryV2UI[] newMemberEntries = new ClubMemberEntryV2UI[oldCount];
            Array.Copy(memberListUI, newMemberEntries, memberListUI.Length);
            memberListUI = newMemberEntries;
        }

        bool showFreeGiftUI = (GiftShopDBCfg.Inst.GetGiftShop() != null);

        int myIndex = 0;
        string myId = PlayerData.GetPlayerData().userId;
        for(int i = 0; i < members.Length; i++)
        {
            // instantiate new UI if required
            if(memberListUI[i] == null)
            {
                // Instantiated without a parent and attached with SetParent, so only the local z
                // is reset, and scale is forced back to one.
                GameObject go = Instantiate(ClubMemberEntryUIPrefab) as GameObject;
                go.transform.SetParent(memberListRootNode);
                Vector3 p = go.transform.localPosition;
                go.transform.localPosition = new Vector3(p.x, p.y, 0);

                go.transform.localScale = Vector3.one;

                memberListUI[i] = go.GetComponent<ClubMemberEntryV2UI>();

                if(memberListUI[i] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if(members[i].userId == myId)
            {
                myIndex = i;
            }

            if(memberListUI[i] != null)
            {
				ClubMemberModel clubMember = members[i];
                // Position numbers start at 1, so after sorting the first member is shown as 1.
                memberListUI[i].SetClubMember(clubMember, club, (i + 1),showFreeGiftUI, ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall());
            }
        }

        // Passes count minus one as the length here, so with 5 members the length is 4 and index 3
        // maps to the bottom. If the player is not found, myIndex stays 0 and the list scrolls to
        // the top.
        UpdateMgr.Inst.StartSequence(this.gameObject, DoScrollToListItem(myIndex, scrollRect, memberListUI.Length - 1));
    }

    void RefreshMemberRoleTag()
    {
        // Re-tags each entry against curClub, for example after an ownership change. memberListUI
        // must have been built, because a null array throws here.
        foreach (ClubMemberEntryV2UI user in memberListUI)
        {
            user.RefreshRoleTag(curClub);
        }
    }

    #region UI callbacks
    /// <summary>
    /// A null member list closes this screen and the club main screen. Otherwise the list is
    /// rebuilt against curClub, which keeps the previous club data.
    /// </summary>
    public void AfterKickMember(ClubMemberModel[] members)
    {
        if(members == null)
        {
            Hide();
            ClubMainScreenController.SafeHide();
        }
        else
        {
            UpdateMemberList(members, curClub);
        }
    }
    
    // this is just for refresh
    public void AfterManageApply(ClubModel club)
    {
        // Unlike OnSuccessfullyUpdatedClub, this also stores the club as curClub and refreshes the
        // membership-type label, and it assumes a non-null club.
        curClub = club;

        clubIconImg.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);
        clubNameTextUI.text = curClub.name;
        clubMottoTextUI.text = curClub.QuotedMotto;
        clubTypeTextUI.text = curClub.membership == ClubModel.Membership_Invite ? Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_INVITE) : Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_PUBLIC);
    }

    /// <summary>
    /// Does nothing until the member list exists. It finds the local player's row, writes the
    /// current name and requests the portrait by picture id, passing the Facebook id as a further
    /// argument. The sprite callback writes into that row's portrait object whenever it completes,
    /// and only the first matching row is updated.
    /// </summary>
    public void RefreshPlayerProfile()
    {
        if(memberListUI == null)
        {
            return;
        }

        string playerId = PlayerData.GetPlayerData().userId;
        string playerPicId = PlayerData.GetPlayerData().picId;
        string playerFbId = PlayerData.GetPlayerData().facebookId;

        foreach (ClubMemberEntryV2UI memberUI in memberListUI)
        {
            if(memberUI.clubMember.userId == playerId)
            {
                memberUI.nameTextUI.text = PlayerData.GetPlayerData().playerName;

                PortraitCollectionData.Inst.GetSpriteById(playerPicId, (sprite) =>
                {
                    UserPortraitUIController.SetSpriteWithGO(memberUI.userPortraitGO, sprite, playerPicId);
                }, playerFbId);

                break;
            }
        }
    }

    #endregion
}
