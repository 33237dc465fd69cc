/*
 * Shows a detail panel for one club, filled from fields set before it is shown: m_Club must be
 * set, while an m_Rank of -1 or a null m_Perk makes the panel fetch the rank or points itself.
 * LoadAndCall or DoLoadAndCall gets the instance through PrefabInstance, the caller sets the
 * fields and shows it, and the show hooks send requests for members, perks, free gift and rank.
 * The callbacks of those requests fill the labels and the pool of member rows as replies arrive.
 * The join button leads, directly or through a confirm dialog, to DoOnJoinButtonClicked, which
 * joins a public club or sends a request to an invite-only one, then hides this panel and the
 * clubhouse. The back button is paused during each show or hide transition and is bound to Hide
 * only while the panel is fully shown.
 */
using Raltero.Api;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class ClubInfoUIController : UIBaseController
{
    /// <summary>
    /// Optional display settings read during show and hide; when it is null the panel keeps its
    /// canvas sorting, shows no background image and allows the join button.
    /// </summary>
    public class ShowCfg
    {
        /// <summary>
        /// Applied to the canvas together with sortingOrder only when this name is non-empty.
        /// </summary>
        public string sortingLayerName;     // A priority is given to the layers that are appearing in the layer name in the order specific to sortingOrder.
        public int sortingOrder = 0;
        /// <summary>
        /// The value "raltero-menu" makes hiding reopen the menu profile screen with
        /// profileShowCfg; the value is also sent as the analytics source.
        /// </summary>
        public string source; // source of showing club info, such as "club entry leaderboard", "members"
        public bool isShowBgImg = false;
        public bool isShowJoinBtn = true;
        /// <summary>
        /// Handed back to the menu controller on hide, with its sorting moved one order below this
        /// canvas.
        /// </summary>
        public RalteroMenuUIController.ProfileShowCfg profileShowCfg;
    }

    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy only by that same instance.
    /// </summary>
    public static ClubInfoUIController Inst;
    /// <summary>
    /// Cached in Start and read on hide to place the reopened menu profile screen beneath this
    /// panel.
    /// </summary>
    Canvas selfCanvas;
    public UnityEngine.UI.Text nameTextUI;
    public UnityEngine.UI.Text  mottoTextUI;
    public UnityEngine.UI.Text rankTextUI;
    public Image clubIconImg;
    public UnityEngine.UI.Text totalPointsTextUI;
    public UnityEngine.UI.Text clubTypeTextUI;
    public UnityEngine.UI.Text memberCountTextUI;
    public UnityEngine.UI.Text clubJoinTextUI;
    public GameObject bgImg;
    public GameObject joinBtn;

    public GameObject membersLoadingGO;
    /// <summary>
    /// Must be set before showing; OnDidStartShow reads it without a null check.
    /// </summary>
    public ClubModel m_Club;
    /// <summary>
    /// When null at show, the points label reads "-" until the perks come back from the server.
    /// </summary>
    public ClubPerksModel m_Perk;
    /// <summary>
    /// -1 means unknown: the label shows "-" and a rank request is sent on show.
    /// </summary>
    public int m_Rank;
    public ClubFreeGiftModel m_FreeGift;
    public GameObject ClubMemberEntryUIPrefab;
    /// <summary>
    /// Pool of member rows, where index i holds the member ranked i+1 after sorting; resized by
    /// UpdateMemberList and set to null when the member list fails to load.
    /// </summary>
    public ClubMemberEntryV2UI[] memberListUI;
    public Transform memberListRootNode;
    public GameObject giftTitleGo;
    public ScrollRect scrollRect;
    public ShowCfg showCfg;

    static Delegates.ActionWithReturn<bool> s_IsLoadedFunc; // not to create new every time

    /// <summary>
    /// Resolves the instance through PrefabInstance, using the existence of Inst as the loaded
    /// test, then passes Inst to the action.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<ClubInfoUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType(() =>
        {
            return (bool)Inst;
        }, () =>
        {
            action(Inst);
        }, callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Coroutine form of LoadAndCall: it passes true for callOnFailure to UseType so the callback
    /// that sets loaded is requested even on failure, applies the caller's callOnFailure itself,
    /// and yields the action's CoroutineHandle as its last value.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubInfoUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;

        PrefabInstance.UseType(() =>
        {
            return (bool)Inst;
        }, () =>
        {
            loaded = true;
            // On a failed load the action runs only if the caller asked for it; otherwise result
            // stays null.
            if (Inst || callOnFailure)
            {
                result = action(Inst);
            }
        }, true, activityIndicator);

        // Polls one frame at a time until the UseType callback has fired.
        while (!loaded)
        {
            yield return null;
        }

        yield return result;
    }

    void Awake()
    {
        // Destroy(this) removes only this component from a duplicate and leaves its GameObject in
        // place, so Inst keeps pointing to the first instance.
        if (Inst == null)
        {
            Inst = this;
        }
        else
        {
            Destroy(this);
            TPL.Warn("Duplicated club house UI controller", TPL.Topic.CLUBS);
        }
    }

    void OnDestroy()
    {
        // Guard so that a destroyed duplicate does not clear the live instance.
        if (Inst == this)
        {
            Inst = null;
        }
    }

    void Start()
    {
        selfCanvas = GetComponent<Canvas>();
        if (selfCanvas != null)
        {
            selfCanvas.worldCamera = Camera.main;
        }
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        // These labels are filled at once from m_Club; member count, points and rank can be
        // refreshed later by the callbacks below.
        clubIconImg.sprite = ClubIconData.Inst.FindSprite(m_Club.iconId);
        nameTextUI.text = m_Club.name;
        mottoTextUI.text = m_Club.QuotedMotto;
        clubTypeTextUI.text = (m_Club.membership == ClubModel.Membership_Invite) ?
            Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_INVITE) :
            Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_PUBLIC);
        clubJoinTextUI.text = ( m_Club.membership == ClubModel.Membership_Invite) ?
            Text.Inst.TranslateIfContains(ClubsText.BTN_REQUEST_CLUB) :
            Text.Inst.TranslateIfContains(ClubsText.BTN_JOIN_CLUB);
        joinBtn.SetActive(false); //avoid the unfriendly UI situation because of updating info, such as membercount text delay for response

        // Gift
        var giftShop = GiftShopDBCfg.Inst.GetGiftShop();
        // The gift title is shown only when a gift shop config exists; UpdateMemberList repeats
        // the same check to decide whether member rows get gift info.
        if (giftShop == null)
        {
            giftTitleGo.SetActive(false);
        }
        else
        {
            giftTitleGo.SetActive(true);
        }

        // The reply can arrive after the panel is destroyed, so the callback exits when the Unity
        // object is gone; on an error the member rows are cleared and the count reads 0 against
        // the cap.
        ClubsOperationManager.Inst.GetMemberList(m_Club.clubId, (members, memberError) =>
                                    {
                                        if (!this)
                                            return;

                                        if(memberError != null)
                                        {
                                            TPL.Error("Fetch club member list..." + m_Club.clubId + " " + memberError.ToString());
                                            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG);
                                            UpdateMemberList(null,null);
                                            if (membersLoadingGO != null)
                                            {
                                                membersLoadingGO.SetActive(false);
                                            }
                                        }
                                        else
                                        {
                                            UpdateMemberList(members, m_Club);
                                            if (membersLoadingGO != null)
                                            {
                                                membersLoadingGO.SetActive(false);
                                                // The join button is revealed only after a
                                                // successful load, only when the loading object is
                                                // assigned, never for the player's own club, and
                                                // only if showCfg is null or allows the button.
                                                if (showCfg == null)
                                                {
                                                    joinBtn.SetActive(m_Club.clubId != ClubsCachedDataCenter.Inst.MyClubId);
                                                }
                                                else if (showCfg != null && showCfg.isShowJoinBtn)
                                                {
                                                    joinBtn.SetActive(m_Club.clubId != ClubsCachedDataCenter.Inst.MyClubId);
                                                }
                                            }
                                        }
                                    }, null, true);
        // Labels show "-" while rank or points are unknown; the requests below fill them in.
        rankTextUI.text = (m_Rank != -1) ? m_Rank.ToString() : "-";
        // N0 formats with group separators and no decimals, e.g. 12345 becomes 12,345 in an
        // English culture.
        totalPointsTextUI.text = m_Perk != null ? m_Perk.totalPoints.ToString("N0") : "-";

        if (m_Perk == null)
        {
            // Fetches points when none were supplied. On an error the label shows 0. On success
            // the perks go into the member rows already built; rows created later get m_Perk
            // through UpdateMemberList.
            ClubsOperationManager.Inst.GetPerkForOtherClub(m_Club.clubId, (perks, perksError) =>
               {
                   if(perksError != null)
                    {
                        totalPointsTextUI.text = "0";
                        return;
                    }
                   m_Perk = perks;
                   if (memberListUI != null && memberListUI.Length > 0)
                   {
                       foreach (var item in memberListUI)
                       {
                           item.UpdatePerkInfo(perks);
                       }
                   }
                   totalPointsTextUI.text = m_Perk != null ? m_Perk.totalPoints.ToString("N0") : "0";
               });
        }

        //free gift
        if (giftTitleGo != null)
        {
            // The gift request runs only when giftTitleGo is assigned; a non-empty clickedUserIds
            // list starts a sequence that marks those members among the rows built so far.
            ClubsOperationManager.Inst.CheckClubFreeGift(m_Club.clubId, (gift, freeError) =>
               {
                   if (freeError != null)
                       return;
                   
                   if (!this)
                       return;

                   m_FreeGift = gift;
                   if (m_FreeGift.clickedUserIds != null && m_FreeGift.clickedUserIds.Length > 0)
                   {
                       UpdateMgr.Inst.StartSequence(DoUpdateMembersFreeGiftTap(m_FreeGift), SequenceType.Normal);
                   }
               });
        }


        // Starts hiding the clubhouse content behind this panel; OnDidFinishShow completes it, and
        // hiding this panel enables the content again.
        if (ClubhouseUIV2Controller.Inst != null)
            ClubhouseUIV2Controller.Inst.StartHideContentPanel();

        if (m_Rank == -1)
        {
            ClubsOperationManager.Inst.GetClubRank(m_Club.clubId, null, (rankModel, rankError) =>
                                {
                                    if (!this)
                                        return;

                                    // A server rank of 0 or less is ignored, so the label keeps
                                    // "-".
                                    if (rankError != null || rankModel.rank <=0)
                                    {
                                        return;
                                    }
                                    m_Rank = rankModel.rank;
                                    rankTextUI.text = m_Rank.ToString();

                                });
        }

        // Overrides the canvas sorting only when a layer name is given, so the panel can be placed
        // above the caller's canvas.
        if(showCfg != null && !string.IsNullOrEmpty(showCfg.sortingLayerName))
        {
            GetComponent<Canvas>().sortingLayerName = showCfg.sortingLayerName;
            GetComponent<Canvas>().sortingOrder = showCfg.sortingOrder;
        }

        // The back button stays paused through the show animation and is resumed, with Hide bound
        // to it, once the show finishes.
        HardwareEventsUtils.PauseBackBtn();
    }


    protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();
        if (ClubhouseUIV2Controller.Inst != null)
            ClubhouseUIV2Controller.Inst.HideContentPanel();

        if (showCfg != null && showCfg.isShowBgImg)
        {
            bgImg.SetActive(true);
        }
        HardwareEventsUtils.ResumeBackBtn();
        // Registered under the "ClubInfo" key and removed in OnDidFinishHide with the same key and
        // handler.
        HardwareEventsUtils.RegisterBackBtnEvent("ClubInfo", Hide);
        // Reports the show with source, club id, rank and member count, falling back to empty text
        // or 0 when showCfg or m_Club is null.
        TripeaksAnalyticsV2.SendUIEvent("club_info", "show", showCfg != null ? showCfg.source : string.Empty, m_Club == null ? string.Empty : m_Club.clubId, string.Empty, m_Rank, m_Club == null ? 0 : m_Club.memberCount);
    }

    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();
        if (ClubhouseUIV2Controller.Inst != null)
            ClubhouseUIV2Controller.Inst.EnableContentPanel();

        if (showCfg != null && showCfg.isShowBgImg)
        {
            bgImg.SetActive(false);
        }
        // Reopens the menu profile screen only when this panel was opened from the menu. Its
        // sorting order is one below this canvas, e.g. 12 becomes 11, so the profile lies behind
        // this panel while it hides.
        if(showCfg != null && showCfg.source == "raltero-menu")
        {
            // Show back the menu profile screen
            RalteroMenuUIController.LoadAndCall(inst => {
                inst.profileShowCfg = showCfg.profileShowCfg;
                if (selfCanvas != null && inst.profileShowCfg != null)
                {
                    inst.profileShowCfg.sortingLayerName = selfCanvas.sortingLayerName;
                    inst.profileShowCfg.sortingOrder = selfCanvas.sortingOrder - 1;
                }
                inst.WaitShow();
            });
        }

        HardwareEventsUtils.PauseBackBtn();
    }

    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();

        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.UnregisterBackBtnEvent("ClubInfo", Hide);
    }

    /// <summary>
    /// After an interrupted hide this panel stays up, so the clubhouse content is hidden again and
    /// the back button is resumed.
    /// </summary>
    protected override void OnInterruptHide()
    {
        base.OnInterruptHide();
        if (ClubhouseUIV2Controller.Inst != null)
            ClubhouseUIV2Controller.Inst.HideContentPanel();

        HardwareEventsUtils.ResumeBackBtn();
    }

    /// <summary>
    /// Resumes the back button that OnDidStartShow paused, since the finish-show hook that normally
    /// resumes it does not run when the show is cut short.
    /// </summary>
    protected override void OnInterruptShow()
    {
        base.OnInterruptShow();
        HardwareEventsUtils.ResumeBackBtn();
    }

    /// <summary>
    /// Scroll handler that deactivates member rows outside the ScrollRect's visible area and
    /// reactivates the rows inside it.
    /// </summary>
    public void OnDragValueChanged()
    {
        if (memberListUI != null && memberListUI.Length > 0)
        {
            foreach (var item in memberListUI)
            {
                RectTransform itemRectTF = item.transform as RectTransform;
                bool bInside = ScrollHelper.IsInside(itemRectTF, scrollRect);
                item.gameObject.SetActive(bInside);
            }
        }
    }

    /// <summary>
    /// Returns null on every path; the work goes on in a dialog callback or a started sequence. A
    /// player already in a club who taps a public club gets a full-club alert or a leave-and-join
    /// confirmation. A player without a club, or any tap on an invite-only club, goes straight to
    /// DoOnJoinButtonClicked.
    /// </summary>
    public CoroutineHandle OnJoinButtonClicked()
    {
        TripeaksAnalyticsV2.SendUIEvent("club_info", "join_clicked", showCfg != null ? showCfg.source : string.Empty, m_Club == null ? string.Empty : m_Club.clubId, string.Empty, m_Rank, m_Club == null ? 0 : m_Club.memberCount);
        if (ClubsCachedDataCenter.Inst.MyClubId != null && m_Club.membership == ClubModel.Membership_Public)
        {
            // A club whose member count has reached ClubModel.MAX_NUM_CLUB_MEMBER is refused here,
            // without sending a request.
            if (m_Club.memberCount >= ClubModel.MAX_NUM_CLUB_MEMBER)
            {
                GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_TO_JOIN_FULL);
                return null;
            }
            else
            {
                string dialogTitle = null;
                string dialogBody = null;
                string negBoxText = "cancel_label";
                string posBoxText = "profile_join";
                // Club owners get their own title and message, each formatted with the club name.
                if (m_Club.ownerId == PlayerData.GetPlayerData().userId)
                {
                    dialogTitle = ClubsText.CLUB_OWNER_LEAVE_TITLE;
                    dialogBody = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_OWNER_LEAVE_JOIN_MSG),m_Club.name);
                }
                else
                {
                    dialogTitle = ClubsText.CLUB_LEAVE_JOIN_TITLE;
                    dialogBody = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_LEAVE_JOIN_MSG),m_Club.name);
                }

                GenericDialog.Inst.Confirm(dialogTitle, dialogBody, posBoxText, negBoxText, (bool answer) =>
                {
                    if (answer)
                    {
                        // Only a yes answer starts the join; cancelling does nothing.
                        UpdateMgr.Inst.StartSequence(DoOnJoinButtonClicked(), SequenceType.Normal);
                        TripeaksAnalyticsV2.SendUIEvent("club_info", "join_yes", showCfg != null ? showCfg.source : string.Empty, m_Club == null ? string.Empty : m_Club.clubId, string.Empty, m_Rank, m_Club == null ? 0 : m_Club.memberCount);
                    }
                });
            }
        }
        else
        {
            TripeaksAnalyticsV2.SendUIEvent("club_info", "request", showCfg != null ? showCfg.source : string.Empty, m_Club == null ? string.Empty : m_Club.clubId, string.Empty, m_Rank, m_Club == null ? 0 : m_Club.memberCount);
            UpdateMgr.Inst.StartSequence(DoOnJoinButtonClicked(), SequenceType.Normal);
        }
        return null;
    }

    /// <summary>
    /// Shows the platform activity indicator and sends a join or a join request. The sequence keeps
    /// running until the callback sets gotResults, then the indicator is stopped.
    /// </summary>
    IEnumerator DoOnJoinButtonClicked()
    {
        RalteroApplication.Instance.PlatformProvider.StartActivity();

        bool gotResults = false;
        if (m_Club.membership == ClubModel.Membership_Public)
        {
            ClubsOperationManager.Inst.JoinClub(m_Club.clubId, null, (ClubModel club, ClubsOperationError error) => {
                gotResults = true;
                if (error != null)
                {
                    // Only these malformed-request codes are logged; every error still ends in an
                    // alert.
                    if(error.code == GAENetworkError.MISS_PARA || error.code == GAENetworkError.WRONG_CMD)
                    {
                        TPL.Error("when join club" + error.ToString());
                    }
                    // Known codes replace the alert message with a club-specific text and keep the
                    // error's title; other codes show the error's own message.
                    if (error.code == GAENetworkError.NOT_FOUND)
                    {
                        error.alertMessage = ClubsText.CLUB_TO_JOIN_NON_EXIST;
                    } else if (error.code == GAENetworkError.CLUB_FULL)
                    {
                        error.alertMessage = ClubsText.CLUB_TO_JOIN_FULL;
                    } else if (error.code == GAENetworkError.AUTH_FAIL) {
                        error.alertMessage = ClubsText.MEMBER_ALREADY_JOINED;
                    }
                    else if (error.code == GAENetworkError.NOT_QUALIFIED)
                    {
                        error.alertMessage = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
                    }
                    else if (error.code == GAENetworkError.INVALID_TARGET)
                    {
                        error.alertMessage = ClubsText.CLUB_INVITE_ONLY;
                    }
                    GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
                }
                else
                {
                    TripeaksAnalyticsV2.SendUIEvent("club_info", "join_success", showCfg != null ? showCfg.source : string.Empty, m_Club == null ? string.Empty : m_Club.clubId, string.Empty, m_Rank, m_Club == null ? 0 : m_Club.memberCount);
                    if (ClubhouseUIV2Controller.Inst != null)
                    {
                        // A fresh HideCfg makes the clubhouse return to the main screen with the
                        // cloud transition after the join.
                        ClubhouseUIV2Controller.Inst.hideCfg = new ClubhouseUIV2Controller.HideCfg();
                        ClubhouseUIV2Controller.Inst.hideCfg.showMainScreen = true;
                        ClubhouseUIV2Controller.Inst.hideCfg.showMainScreenWithCloud = true;
                        // This is a special case which represent you join a club from club explanation UI.
                        //  Return to the island or the active world map if there is one.
                        if (IslandController.CurrentController != null)
                        {
                            ClubhouseUIV2Controller.Inst.hideCfg.mainScreenOverridenFromContext = IslandController.CurrentController;
                        }
                        else if (WorldMapSwitch.Inst.GetActiveWorldMapController() != null)
                        {
                            ClubhouseUIV2Controller.Inst.hideCfg.mainScreenOverridenFromContext = WorldMapSwitch.Inst.GetActiveWorldMapController();
                        } //otherwise show the default one

                        ClubhouseUIV2Controller.Inst.Hide();
                    }
                    //close the club info explanation
                    if (Inst != null)
                    {
                        Inst.Hide();
                    }
                }
            });
        }
        else
        {
            // Invite-only clubs get a join request, and the type of the reply message decides the
            // outcome.
            ClubsOperationManager.Inst.RequestJoinClub(PlayerData.GetPlayerData().playerName, m_Club.clubId, null, "club_infoUI", (InboxMessageModel msg, ClubsOperationError clubError) =>  {
                gotResults = true;
                if (clubError != null)
                {
                    ClubsOperationManager.Inst.ShowClubError(clubError);
                }
                else
                {
                    // show alert
                    Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(msg.data);
                    // msg.data is parsed as a JSON object before the switch; pending_request reads
                    // its clubName for the success alert.
                    switch (msg.type)
                    {
                        case "pending_request":
                            GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECOMMEND_SUCCESS),data["clubName"]));
                            break;
                        // request_confirm means the player is now a member. The panels close as
                        // they do after a public join, but without the island or world map
                        // override, and the inbox message is deleted.
                        case "request_confirm":
                            TripeaksAnalyticsV2.SendUIEvent("club_info", "join_success", showCfg != null ? showCfg.source : string.Empty, m_Club == null ? string.Empty : m_Club.clubId, string.Empty, m_Rank, m_Club == null ? 0 : m_Club.memberCount);
                            if (ClubhouseUIV2Controller.Inst != null)
                            {
                                ClubhouseUIV2Controller.Inst.hideCfg = new ClubhouseUIV2Controller.HideCfg();
                                ClubhouseUIV2Controller.Inst.hideCfg.showMainScreen = true;
                                ClubhouseUIV2Controller.Inst.hideCfg.showMainScreenWithCloud = true;
                                ClubhouseUIV2Controller.Inst.Hide();
                            }

                            //close the club info explanation
                            if (Inst != null)
                            {
                                Inst.Hide();
                            }
                            InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msg.msgId);
                            break;
                        // Other message types return without any alert.
                        default:
                            return;
                    }
                }
            });
        }

        // block
        while (gotResults == false) {
            yield return null;
        }

        // Reached once the callback has fired, on success or error, and matches the StartActivity
        // call above.
        RalteroApplication.Instance.PlatformProvider.StopActivity();
    }

    /// <summary>
    /// Update the free gift sign above the avatar image for members have clicked the free gift prizebox. 
    /// </summary>
    IEnumerator DoUpdateMembersFreeGiftTap(ClubFreeGiftModel curFreeGift)
    {
        // With no rows built, nothing is marked.
        if (memberListUI == null || memberListUI.Length == 0)
        {
            yield break;
        }

        // Each row is reset, then marked if its member's userId appears in clickedUserIds; the
        // body never yields, so all rows are updated in the first step of the sequence.
        foreach (var entry in memberListUI)
        {
            entry.SetFreeGiftMark(false);
            foreach (var clickedId in curFreeGift.clickedUserIds)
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
    /// Sizes the pool of member rows to the member list, reusing existing rows by index and
    /// creating or destroying only the difference.
    /// </summary>
    private void UpdateMemberList(ClubMemberModel[] members, ClubModel club)
    {
        // Without the count label nothing is updated, not even the rows.
        if (memberCountTextUI == null)
        {
            return;
        }

        // Shows the loaded count against the cap, e.g. 7 members gives "7/" followed by the cap; a
        // failed load shows 0.
        memberCountTextUI.text =  (members != null ? members.Length : 0) + "/" + ClubModel.MAX_NUM_CLUB_MEMBER;

        // A null list destroys every row and leaves the pool null.
        if (members == null)
        {
            if(memberListUI != null){
                foreach (var item in memberListUI)
                {
                    Destroy(item.gameObject);
                }
                memberListUI = null;
            }
            return;
        }


        if (ClubMemberEntryUIPrefab == null)
            return;

        // Computed once per update and passed to every row.
        bool isGiftShopExsited = GiftShopDBCfg.Inst.GetGiftShop() != null;

        //sort the members list
        Array.Sort<ClubMemberModel>(members, ClubMemberModel.ClubMemberCompare);

        // Sorting in place with ClubMemberCompare fixes the order, so row i shows members[i] with
        // rank i+1.
        int maxCount = members.Length;
        if (memberListUI == null)
        {
            memberListUI = new ClubMemberEntryV2UI[maxCount];
        }
        else if (memberListUI.Length > maxCount)
        {
            for (int i = maxCount; i < memberListUI.Length; i++)
            {
                Destroy(memberListUI[i].gameObject);
            }
            memberListUI = memberListUI.Sublist(0, maxCount);
        }
        else if (memberListUI.Length < maxCount)
        {
            var expandeArray = new ClubMemberEntryV2UI[maxCount];
            Array.Copy(memberListUI, expandeArray, memberListUI.Length);
            memberListUI = expandeArray;
        }

        //create the entries for club members
        string myUserid = PlayerData.GetPlayerData().userId;
        for (int i = 0; i < members.Length; i++)
        {
            // A null slot gets a new row parented under memberListRootNode, with local z set to 0
            // and unit scale, keeping the x and y it has after parenting.
            if(memberListUI[i] == null)
            {
                GameObject newMember = Instantiate(ClubMemberEntryUIPrefab);
                newMember.transform.SetParent(memberListRootNode);
                var previousPos = newMember.transform.localPosition;
                newMember.transform.localPosition = new Vector3(previousPos.x, previousPos.y, 0);
                newMember.transform.localScale = Vector3.one;
                memberListUI[i] = newMember.GetComponent<ClubMemberEntryV2UI>();
                // A prefab without ClubMemberEntryV2UI leaves the slot null; the error is logged,
                // the slot is skipped, and creation is tried again on the next update.
                if (memberListUI[i] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if (memberListUI[i] != null)
            {
                ClubMemberModel mem = members[i];
                // Both reused and new rows are refreshed with member, rank, gift flag and current
                // perks.
                memberListUI[i].SetClubMember(mem, club, i + 1, isGiftShopExsited, m_Perk);
            }
        }
    }

}
