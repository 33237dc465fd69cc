using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Modal dialog that also answers the popout interface; closing it in either way hides it and
/// reopens the club entry dialog.
/// </summary>
public class ClubSearchUIController : UIBaseModalDialogController, IPopoutDialogController
{
    /// <summary>
    /// Values for curTab. Recommended is the first member, so it is what curTab holds until a tab
    /// switch changes it.
    /// </summary>
    public enum ClubSearchTab
    {
        Recommended,
        Friends,
        Search
    }

    /// <summary>
    /// The single live controller. Awake sets it, and OnDestroy clears it only when the destroyed
    /// object is that same instance.
    /// </summary>
    public static ClubSearchUIController Inst;

    [Header("RecommendUI")]
    public ClubEntryUI[] recommendedClubEntryUIs;
    public GameObject ClubEntryUIPrefab;
    public Transform recommendedClubRootNode;
    public GameObject recLoadingSign;
    public GameObject recReconnectGO;
    public ScrollRect recScrollRect;

    [Header("Middle section")]
    public ClubCardInSearchUI curClubCard;

    [Header("FriendsRecommendUI")]
    public ClubEntryUI[] friendRecClubEntryUIs;
    public Transform friendRecClubRootNode;
    /// <summary>
    /// Set once the friends request has answered, whether it succeeded or failed, so later switches
    /// to the Friends tab reuse the rows already built.
    /// </summary>
    bool friendsRecLoaded;
    public GameObject fndRecLoadingSign;
    public ScrollRect frdRecScrollRect;

    [Header("SearchUI")]
    public ClubEntryUI[] searchClubEntryUIs;
    public InputField searchInputUI;
    public Transform searchClubRootNode;
    public GameObject searchClubLoadingSign;
    public PullableScrollRect srhScrollRect;
    /// <summary>
    /// Paging cursor from the last search reply. While it is non-null, a pull at the bottom fetches
    /// the next page; a NOT_FOUND reply on a later page sets it back to null.
    /// </summary>
    string searchCursorStr;
    public GameObject searchNoResultGo;

    /// <summary>
    /// number of clubs shown at a time, pulling down will load more.
    /// </summary>
    public int defaultNumOfClubsShown = 10;

    public UnityEngine.UI.Text recommendTabTextUI;
    public UnityEngine.UI.Text friendTabTextUI;
    public UnityEngine.UI.Text searchTabTextUI;

    public UnityEngine.UI.Text clubMemberTextUI;
    public UnityEngine.UI.Text clubIslandTextUI;
    public UnityEngine.UI.Text clubMembershipTextUI;
    public UnityEngine.UI.Text clubMembershipChoiceTextUI;
    public UnityEngine.UI.Text btnJoinTextUI;
    public UnityEngine.UI.Text btnJoinDisabledTextUI;
    public UnityEngine.UI.Text btnReconnectTextUI;
    public UnityEngine.UI.Text reconnectTextUI;

    public UnityEngine.UI.Text fbNoClubTextUI;
    public GameObject fbLoginGroup;

    /// <summary>
    /// Upper bound on friend-club rows. With 80 friend clubs returned, only the first 50 get rows.
    /// </summary>
    int maxFriendClubs = 50;

    /// <summary>
    /// Remembered selection for each tab, so switching back to a tab shows the club that was picked
    /// there before.
    /// </summary>
    ClubModel selectedClubOnRec;
    ClubModel selectedClubOnFrd;
    ClubModel selectedClubOnSrh;

    /// <summary>
    /// Tab whose rows SetCurDisplayClub highlights and whose remembered selection it updates.
    /// </summary>
    ClubSearchTab curTab;

    /// <summary>
    /// Explicit interface hook; it goes through the same path as the exit button, including the
    /// close analytics event and reopening the entry dialog.
    /// </summary>
    void IPopoutDialogController.HideDialog()
    {
        OnExitButtonClicked();
    }

    /// <summary>
    /// Hands PrefabInstance.UseType a readiness test (Inst is set) and a callback that runs action
    /// on Inst. callOnFailure and activityIndicator are passed through unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<ClubSearchUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<ClubSearchUIController>(() => Inst != null, () =>
        {
            action(Inst);
        }, callOnFailure, activityIndicator);
    }

    /// <summary>
    /// The first instance claims Inst and subscribes to the search list's bottom-pull event. A
    /// later instance removes this component and logs a warning, so Inst keeps pointing at the
    /// first.
    /// </summary>
    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;

            srhScrollRect.onPullBottom += OnPullBottomOnSearch;
        }
        else
        {
            Destroy(this);
            TPL.Warn("Duplicated club house UI controller", TPL.Topic.CLUBS);
        }
    }

    /// <summary>
    /// Unsubscribes only for the instance that subscribed in Awake, which is the one held in Inst.
    /// </summary>
    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
            srhScrollRect.onPullBottom -= OnPullBottomOnSearch;
        }
    }

    void Start()
    {
        // Points the canvas at the main camera so a screen-space-camera or world canvas renders
        // through it. Without a Canvas component nothing changes.
        Canvas cam = GetComponent<Canvas>();
        if (cam != null)
        {
            cam.worldCamera = Camera.main;
        }
    }

    /// <summary>
    /// Runs on every show. It refreshes the translated labels, then either restores the Friends tab
    /// or requests recommendations.
    /// </summary>
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        // initialization
        btnReconnectTextUI.text = Text.Inst.TranslateIfContains(ClubsText.RECONNECT_LABEL);
        reconnectTextUI.text = Text.Inst.TranslateIfContains(ClubsText.NO_INTERNET_MSG);
        recommendTabTextUI.text = Text.Inst.TranslateIfContains(ClubsText.TAB_RECOMMEND_LABEL);
        friendTabTextUI.text = Text.Inst.TranslateIfContains(ClubsText.TAB_FRIEND_LABEL);
        searchTabTextUI.text = Text.Inst.TranslateIfContains(ClubsText.TAB_SEARCH_LABEL);

        clubMemberTextUI.text = (string.Format("{0}:", Text.Inst.TranslateIfContains(ClubsText.MEMBER_LABEL)));
        clubIslandTextUI.text = (string.Format("{0}:", Text.Inst.TranslateIfContains(ClubsText.ISLAND_LABEL)));
        clubMembershipTextUI.text = (string.Format("{0}:", Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_LABEL)));
        btnJoinTextUI.text = Text.Inst.TranslateIfContains(ClubsText.BTN_JOIN_CLUB);
        btnJoinDisabledTextUI.text = btnJoinTextUI.text;

        // Clears leftovers from a previous showing before any new reply can switch these back on.
        fbNoClubTextUI.gameObject.SetActive(false);
        recReconnectGO.SetActive(false);

        // On the Friends tab, OnTabSwitched restores that tab's selection and loads friend clubs
        // if needed. Recommendations are then not re-requested on this show.
        if (curTab == ClubSearchTab.Friends)
        {
            OnTabSwitched(curTab);
        }
        else
        {
            // Clears the current tab's selection and the middle card while the request is in
            // flight.
            SetCurDisplayClub(null);
            recLoadingSign.SetActive(true);
            ClubsOperationManager.Inst.GetRecommendedClubs(defaultNumOfClubsShown, (clubRec, error) =>
            {
                // A destroyed Unity object compares equal to null. This stops the reply from
                // touching the dialog after it has been torn down.
                if (recLoadingSign == null) return;
                recLoadingSign.SetActive(false);
                // NOT_FOUND is not treated as a failure and falls through to the update below.
                // Other errors show an alert and leave the rows unchanged.
                if (error != null && error.code != GAENetworkError.NOT_FOUND)
                {
                    TPL.Error("Error fetching recommended clubs!", TPL.Topic.CLUBS);
                    GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                    if (error.code == GAENetworkError.NO_INTERNET)
                    {
                        // The reconnect panel appears only when there is no internet and nothing
                        // was returned to show.
                        if (clubRec == null || clubRec.clubs == null || clubRec.clubs.Length == 0)
                        {
                            recReconnectGO.SetActive(true);
                        }
                    }
                    return;
                }

                UpdateRecommendedClubs(clubRec.clubs, clubRec.perks);
                // The first club is selected only if the user is still on the Recommended tab when
                // the reply arrives. Otherwise the rows update without touching the selection.
                if (curTab == ClubSearchTab.Recommended)
                {
                    SetCurDisplayClub(clubRec.clubs == null || clubRec.clubs.Length <= 0 ? null : clubRec.clubs[0]);
                }
            });
        }

        TripeaksAnalyticsV2.SendUIEvent("clubs_find", "show");
    }

    /// <summary>
    /// A null cursor means either no search has run or the last page was reached, so the pull is
    /// ignored.
    /// </summary>
    public void OnPullBottomOnSearch()
    {
        if (searchCursorStr != null)
            SearchWithText(false);
    }

    /// <summary>
    /// Hides rows that are scrolled more than 20 units outside the viewport and shows the rest. For
    /// example, with content offset 250, a row at y -100 and height 80 gives 150 &gt; 100, so it is
    /// hidden above the top. A row at y -900 with offset 100 and a viewport of 600 gives 800 &gt;
    /// 620, so it is hidden below the bottom.
    /// </summary>
    public void OnDragRecValueChanged()
    {
        if (recommendedClubEntryUIs != null && recommendedClubEntryUIs.Length > 0)
        {
            RectTransform rTransform;
            Vector2 uiPosition;
            float posY = recScrollRect.content.anchoredPosition.y;
            foreach (ClubEntryUI clubEntryUI in recommendedClubEntryUIs)
            {
                rTransform = (RectTransform)clubEntryUI.transform;
                uiPosition = rTransform.anchoredPosition;
                if ((uiPosition.y + posY) > rTransform.sizeDelta.y + 20 ||
                    -rTransform.anchoredPosition.y - posY > ((RectTransform)recScrollRect.transform).rect.height + 20)
                {
                    clubEntryUI.gameObject.SetActive(false);
                }
                else
                {
                    clubEntryUI.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Same visibility culling as OnDragRecValueChanged, applied to the friends list and its scroll
    /// rect.
    /// </summary>
    public void OnDragFriendValueChanged()
    {
        if (friendRecClubEntryUIs != null && friendRecClubEntryUIs.Length > 0)
        {
            RectTransform rTransform;
            Vector2 uiPosition;
            float posY = frdRecScrollRect.content.anchoredPosition.y;
            foreach (ClubEntryUI clubEntryUI in friendRecClubEntryUIs)
            {
                rTransform = (RectTransform)clubEntryUI.transform;
                uiPosition = rTransform.anchoredPosition;
                if ((uiPosition.y + posY) > rTransform.sizeDelta.y + 20 ||
                    -rTransform.anchoredPosition.y - posY > ((RectTransform)frdRecScrollRect.transform).rect.height + 20)
                {
                    clubEntryUI.gameObject.SetActive(false);
                }
                else
                {
                    clubEntryUI.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Repeats the recommendation request behind the reconnect panel. It returns null because the
    /// work runs in the callback, not in a coroutine.
    /// </summary>
    public CoroutineHandle OnRetryButtonClicked()
    {
        recLoadingSign.SetActive(true);
        recReconnectGO.SetActive(false);
        ClubsOperationManager.Inst.GetRecommendedClubs(defaultNumOfClubsShown, (clubRec, error) =>
        {
            // Unity's overloaded bool check is false once this component is destroyed, so the
            // reply is dropped.
            if (!this)
            {
                return;
            }
            recLoadingSign.SetActive(false);
            if (error != null && error.code != GAENetworkError.NOT_FOUND)
            {
                TPL.Error("Error fetching recommended clubs!", TPL.Topic.CLUBS);
                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                if (error.code == GAENetworkError.NO_INTERNET)
                {
                    if (clubRec == null || clubRec.clubs == null || clubRec.clubs.Length == 0)
                    {
                        recReconnectGO.SetActive(true);
                    }
                }
                return;
            }

            UpdateRecommendedClubs(clubRec.clubs, clubRec.perks);
            // Unlike the first load in OnDidStartShow, this selects the first club on the Search
            // tab as well as the Recommended tab; only the Friends tab keeps its selection.
            if (curTab != ClubSearchTab.Friends)
            {
                SetCurDisplayClub(clubRec.clubs == null || clubRec.clubs.Length <= 0 ? null : clubRec.clubs[0]);
            }
        });

        return null;
    }

    /// <summary>
    /// Hides this dialog before asking for the club entry dialog, so the two are not shown
    /// together. Returns null because nothing needs to be awaited.
    /// </summary>
    public CoroutineHandle OnExitButtonClicked()
    {
        TripeaksAnalyticsV2.SendUIEvent("clubs_find", "close");

        Hide();
        ClubEntryController.LoadAndCall((inst) =>
        {
            inst.Show();
        });

        return null;
    }

    /// <summary>
    /// Stores club as the current tab's selection and highlights rows whose curClub equals it under
    /// ==. Null clears the highlight. It then fills the middle card and relabels the join button.
    /// </summary>
    public void SetCurDisplayClub(ClubModel club)
    {
        // True only when the current tab has at least one row. It is passed to the card setup
        // together with the club.
        bool displayListening = false;
        if (curTab == ClubSearchTab.Friends)
        {
            selectedClubOnFrd = club;
            if (friendRecClubEntryUIs != null && friendRecClubEntryUIs.Length > 0)
            {
                foreach (ClubEntryUI clubEntryUi in friendRecClubEntryUIs)
                {
                    clubEntryUi.SetSelectionState(clubEntryUi.curClub == selectedClubOnFrd);
                }
                displayListening = true;
            }

        }
        else if (curTab == ClubSearchTab.Recommended)
        {
            selectedClubOnRec = club;
            if (recommendedClubEntryUIs != null && recommendedClubEntryUIs.Length > 0)
            {
                foreach (ClubEntryUI clubEntryUi in recommendedClubEntryUIs)
                {
                    clubEntryUi.SetSelectionState(clubEntryUi.curClub == selectedClubOnRec);
                }
                displayListening = true;
            }

        }
        else
        {
            selectedClubOnSrh = club;
            if (searchClubEntryUIs != null && searchClubEntryUIs.Length > 0)
            {
                foreach (ClubEntryUI clubEntryUi in searchClubEntryUIs)
                {
                    clubEntryUi.SetSelectionState(clubEntryUi.curClub == selectedClubOnSrh);
                }
                displayListening = true;
            }
        }

        curClubCard.Setup(club, displayListening);

        // With a null club, both button labels keep their previous text.
        if (club != null)
        {
            // Invite-only clubs get the request label instead of join. The disabled button mirrors
            // the same text so the label stays the same when the button cannot be pressed.
            if (club.membership == ClubModel.Membership_Invite)
            {
                btnJoinTextUI.text = Text.Inst.TranslateIfContains(ClubsText.BTN_REQUEST_CLUB);
            }
            else
            {
                btnJoinTextUI.text = Text.Inst.TranslateIfContains(ClubsText.BTN_JOIN_CLUB);
            }
            btnJoinDisabledTextUI.text = btnJoinTextUI.text;
        }
    }

    /// <summary>
    /// Sets curTab first, because SetCurDisplayClub picks which selection and rows to update from
    /// it. It then restores that tab's remembered club.
    /// </summary>
    public void OnTabSwitched(ClubSearchTab tab)
    {
        curTab = tab;
        ClubModel toChange = null;
        if (curTab == ClubSearchTab.Friends)
        {
            toChange = selectedClubOnFrd;
        }
        else if (curTab == ClubSearchTab.Recommended)
        {
            toChange = selectedClubOnRec;
        }
        else
        {
            toChange = selectedClubOnSrh;
        }

        SetCurDisplayClub(toChange);

        if (curTab == ClubSearchTab.Friends)
        {
            // Without a Facebook login, the tab shows only the login group and makes no request.
            if (!FB.IsLoggedIn)
            {
                fbLoginGroup.SetActive(true);
            }
            else
            {
                fbLoginGroup.SetActive(false);
                if (!friendsRecLoaded)
                {
                    fndRecLoadingSign.SetActive(true);
                    // Requested only once per controller. Later switches rely on
                    // friendRecClubEntryUIs and show the no-club text when it is empty.
                    ClubsOperationManager.Inst.GetFBFriendClubs((friendClubs, error) =>
                    {
                        if (fndRecLoadingSign == null) return;
                        fndRecLoadingSign.SetActive(false);
                        friendsRecLoaded = true;
                        if (error != null)
                        {
                            if (error.code != GAENetworkError.NOT_FOUND)
                            {
                                TPL.Error("Fetching fb friends club error " + error.message, TPL.Topic.CLUBS);
                                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                            }
                            else
                            {
                                // NOT_FOUND here means no friend belongs to a club, so the
                                // empty-state text is shown instead of an alert.
                                fbNoClubTextUI.gameObject.SetActive(true);
                            }
                            return;
                        }

                        UpdateFriendsRecommendedClubs(friendClubs);
                        // Selects the first friend club. SetCurDisplayClub applies it to whichever
                        // tab is current when the reply arrives.
                        SetCurDisplayClub(friendClubs == null || friendClubs.Length <= 0 ? null : friendClubs[0].club);
                    });
                }
                else
                {
                    if (friendRecClubEntryUIs == null || friendRecClubEntryUIs.Length == 0)
                        fbNoClubTextUI.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Runs the login wait as a real-time sequence and returns its handle so the caller can track
    /// it.
    /// </summary>
    public CoroutineHandle OnFacebookLoginButtonClicked()
    {
        return UpdateMgr.Inst.StartSequence(DoOnFbButtonClicked(), SequenceType.RealTime);
    }

    /// <summary>
    /// Called when a recommended row's club is no longer valid. It drops every row with that
    /// clubId, rebuilds the list from the survivors, then requests recommendations again and
    /// appends one club that is not already listed.
    /// </summary>
    public void OnRecClubEntryInvalid(ClubModel clubModel)
    {
        bool contains = false;
        ClubModel[] filteredClubs = null;
        ClubPerksModel[] filteredPerks = null;

        if (recommendedClubEntryUIs != null && recommendedClubEntryUIs.Length > 0)
        {
            List<ClubModel> tempClubs = new List<ClubModel>();
            List<ClubPerksModel> tempPerks = new List<ClubPerksModel>();
            foreach (ClubEntryUI clubEntryUi in recommendedClubEntryUIs)
            {
                // Matching is by clubId, not by reference. Perks are kept only for survivors that
                // have one, so tempPerks can be shorter than tempClubs.
                if (clubEntryUi.curClub.clubId == clubModel.clubId)
                {
                    contains = true;
                }
                else
                {
                    tempClubs.Add(clubEntryUi.curClub);
                    if (clubEntryUi.curPerk != null)
                        tempPerks.Add(clubEntryUi.curPerk);
                }
            }

            filteredClubs = tempClubs.ToArray();
            filteredPerks = tempPerks.ToArray();
        }

        // If the club was not in the list, or there were no rows at all, nothing is rebuilt or
        // requested.
        if (contains)
        {
            // The surviving clubs reuse the first rows in order, and the last row is destroyed.
            // For example, removing the second of five leaves rows 0 to 3 showing clubs 1, 3, 4
            // and 5.
            UpdateRecommendedClubs(filteredClubs, filteredPerks);
            if (curTab != ClubSearchTab.Friends)
            {
                Inst.SetCurDisplayClub(null);
            }

            //search for another club to fill in
            ClubsOperationManager.Inst.GetRecommendedClubs(defaultNumOfClubsShown, (clubRec, error) =>
            {
                // Errors in this refill are only logged, with no alert. The list then stays one
                // row shorter.
                if (error != null && error.code != GAENetworkError.NOT_FOUND)
                {
                    TPL.Error("Error fetching recommended clubs!", TPL.Topic.CLUBS);
                    return;
                }

                ClubModel selectedClub = null;
                if (clubRec.clubs == null)
                    return;
                // Takes the first returned club whose clubId is not already shown, so a reply made
                // entirely of listed clubs adds nothing.
                foreach (ClubModel club in clubRec.clubs)
                {
                    if (!IsClubAlreadyRecommending(club))
                    {
                        selectedClub = club;
                        break;
                    }
                }

                if (selectedClub != null)
                    AddRecommendedClub(selectedClub, FindPerkThroughClubId(clubRec.perks, selectedClub.clubId));
            }, true);
        }
    }

    /// <summary>
    /// Yields one frame at a time until the login callback fires. The success flag is not read, so
    /// the sequence ends the same way on failure.
    /// </summary>
    IEnumerator DoOnFbButtonClicked()
    {
        bool process = true;
        CDKFacebookLogin.LoginWithFacebook((success) =>
        {
            process = false;
        });
        while (process)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs a fresh search when editing ends, unless the input field reports the edit as cancelled.
    /// </summary>
    public void OnSearchEndEdit()
    {
        if (!searchInputUI.wasCanceled)
            SearchWithText();
    }

    /// <summary>
    /// freshSearch true replaces the result list. False appends the next page using
    /// searchCursorStr.
    /// </summary>
    void SearchWithText(bool freshSearch = true)
    {
        UpdateMgr.Inst.StartSequence(DoSearchWithText(freshSearch));
    }

    IEnumerator DoSearchWithText(bool freshSearch)
    {
        // Leading and trailing spaces are trimmed. Blank input ends the sequence before the
        // loading sign or the no-result marker change.
        string msg = searchInputUI.text.Trim();
        if (string.IsNullOrEmpty(msg))
        {
            yield break;
        }

        searchClubLoadingSign.SetActive(true);
        searchNoResultGo.SetActive(false);

        // A fresh search sends no cursor, and the reply replaces all search rows.
        if (freshSearch)
        {
            ClubsOperationManager.Inst.SearchClubs(msg, (clubSearch, error) =>
            {
                if (searchClubLoadingSign == null) return;
                searchClubLoadingSign.SetActive(false);
                if (error != null)
                {
                    // NOT_FOUND on a fresh search means zero matches: the no-result marker is
                    // shown and all rows and the selection are cleared.
                    if (error.code == GAENetworkError.NOT_FOUND)
                    {
                        searchNoResultGo.SetActive(true);
                        UpdateSearchClubResult(null, null);
                        SetCurDisplayClub(null);
                    }
                    else
                    {
                        GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                    }
                    return;
                }

                // For a signed-in Facebook user, friend clubs are fetched too, so matching results
                // can be drawn as friend-club rows. The cursor and rows are then set only inside
                // that nested reply.
                if (!FB.IsLoggedIn)
                {
                    searchCursorStr = clubSearch.cursor;
                    UpdateSearchClubResult(clubSearch, null);
                    // As with recommendations, the first result is selected only if the Search tab
                    // is still current.
                    if (curTab == ClubSearchTab.Search)
                    {
                        SetCurDisplayClub(clubSearch.clubs == null || clubSearch.clubs.Length <= 0 ? null : clubSearch.clubs[0]);
                    }
                }
                else
                {
                    ClubsOperationManager.Inst.GetFBFriendClubs((friendClubs, clubError) =>
                    {
                        if (error != null && error.code != GAENetworkError.NOT_FOUND)
                        {
                            TPL.Error("Fetching fb friends club error " + error.message, TPL.Topic.CLUBS);
                            GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                            return;
                        }

                        searchCursorStr = clubSearch.cursor;
                        UpdateSearchClubResult(clubSearch, friendClubs);
                        if (curTab == ClubSearchTab.Search)
                        {
                            SetCurDisplayClub(clubSearch.clubs == null || clubSearch.clubs.Length <= 0 ? null : clubSearch.clubs[0]);
                        }
                    });
                }
            });
        }
        else
        {
            // The next page is requested with the stored cursor. With no cursor there is nothing
            // more to fetch.
            if (searchCursorStr != null)
            {
                ClubsOperationManager.Inst.SearchClubs(msg, (clubSearch, error) =>
                {
                    if (searchClubLoadingSign == null) return;
                    searchClubLoadingSign.SetActive(false);
                    if (error != null)
                    {
                        // NOT_FOUND on a later page marks the end of results. The no-result marker
                        // appears only if no earlier page produced rows.
                        if (error.code == GAENetworkError.NOT_FOUND)
                        {
                            searchCursorStr = null;
                            if (searchClubEntryUIs == null || searchClubEntryUIs.Length == 0)
                            {
                                searchNoResultGo.SetActive(true);
                                UpdateSearchClubResult(null, null);
                            }
                        }
                        else
                        {
                            GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                        }
                        return;
                    }

                    if (!FB.IsLoggedIn)
                    {
                        // The cursor is advanced before appending, so the next bottom pull asks
                        // for the page after this one.
                        searchCursorStr = clubSearch.cursor;
                        AddSearchResult(clubSearch, null);
                    }
                    else
                    {
                        ClubsOperationManager.Inst.GetFBFriendClubs((friendClubs, clubError) =>
                        {
                            if (error != null && error.code != GAENetworkError.NOT_FOUND)
                            {
                                TPL.Error("Fetching fb friends club error " + error.message, TPL.Topic.CLUBS);
                                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");
                                return;
                            }

                            searchCursorStr = clubSearch.cursor;
                            AddSearchResult(clubSearch, friendClubs);
                        });
                    }
                }, searchCursorStr);
            }
        }

    }

    /// <summary>
    /// Compares by clubId against every recommended row. Returns false when the list is null or
    /// empty.
    /// </summary>
    bool IsClubAlreadyRecommending(ClubModel club)
    {
        if (recommendedClubEntryUIs == null || recommendedClubEntryUIs.Length < 1)
            return false;

        foreach (ClubEntryUI clubEntryUI in recommendedClubEntryUIs)
        {
            if (clubEntryUI.curClub.clubId == club.clubId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Grows the recommended array by one and fills the new last slot with a fresh row. A null club
    /// changes nothing.
    /// </summary>
    void AddRecommendedClub(ClubModel club, ClubPerksModel perk)
    {
        if (club == null)
            return;

        int oldCnt = 0;
        if (recommendedClubEntryUIs == null)
        {
            // With no list yet, oldCnt stays 0, so the new row becomes index 0 and has its
            // connector hidden below.
            recommendedClubEntryUIs = new ClubEntryUI[1];
        }
        else
        {
            oldCnt = recommendedClubEntryUIs.Length;
            ClubEntryUI[] temp = new ClubEntryUI[oldCnt + 1];
            Array.Copy(recommendedClubEntryUIs, temp, oldCnt);
            recommendedClubEntryUIs = temp;
        }

        GameObject go = Instantiate(ClubEntryUIPrefab);
        // Parented under the list root so the layout places it. z, scale and rotation are reset
        // because instantiation can bring the prefab's own values into the parent's space.
        go.transform.SetParent(recommendedClubRootNode);
        Vector3 loc = go.transform.localPosition;
        go.transform.localPosition = new Vector3(loc.x, loc.y, 0);
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        recommendedClubEntryUIs[oldCnt] = go.GetComponent<ClubEntryUI>();
        // If the prefab lacks a ClubEntryUI, the error is logged and the new slot is left null.
        if (recommendedClubEntryUIs[oldCnt] == null)
        {
            TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
            return;
        }
        recommendedClubEntryUIs[oldCnt].SetClub(club, perk);

        if (oldCnt == 0)
        {
            recommendedClubEntryUIs[oldCnt].HideConnector();
        }
    }

    /// <summary>
    /// Makes the recommended rows match clubs, reusing existing rows by index. Passing null
    /// destroys every row and leaves the array null.
    /// </summary>
    void UpdateRecommendedClubs(ClubModel[] clubs, ClubPerksModel[] perks = null)
    {
        if (clubs == null)
        {
            if (recommendedClubEntryUIs != null && recommendedClubEntryUIs.Length > 0)
            {
                foreach (ClubEntryUI clubEntryUi in recommendedClubEntryUIs)
                {
                    Destroy(clubEntryUi.gameObject);
                }
            }
            recommendedClubEntryUIs = null;
        }
        else
        {
            TriPeaksAnalyticsHelper.Inst.lastFindClubOption = TriPeaksAnalyticsHelper.RECOMMENDED;
			int cnt = clubs.Length;
            string clubsLogList = string.Empty;
            // Resizes the array to cnt. Extra rows from index cnt on are destroyed and the array
            // is cut with Sublist(0, cnt). When growing, the copy leaves the new tail slots null,
            // and the loop fills those by instantiating. For example, 7 rows and 10 clubs gives
            // slots 7 to 9 new rows.
            if (recommendedClubEntryUIs == null)
            {
                recommendedClubEntryUIs = new ClubEntryUI[cnt];
            }
            else if (recommendedClubEntryUIs.Length > cnt)
            { 
                for(int i = cnt; i < recommendedClubEntryUIs.Length; i++)
                {
                    Destroy(recommendedClubEntryUIs[i].gameObject);
                }
                recommendedClubEntryUIs = recommendedClubEntryUIs.Sublist(0, cnt);
            }
            else if (recommendedClubEntryUIs.Length < cnt)
            {
                ClubEntryUI[] temp = new ClubEntryUI[cnt];
                Array.Copy(recommendedClubEntryUIs, temp, recommendedClubEntryUIs.Length);
                recommendedClubEntryUIs = temp;
            }
            for (int i = 0; i < clubs.Length; i++)
            {
                if (recommendedClubEntryUIs[i] == null)
                {
                    GameObject go = Instantiate(ClubEntryUIPrefab);
                    go.transform.SetParent(recommendedClubRootNode);
                    Vector3 loc = go.transform.localPosition;
                    go.transform.localPosition = new Vector3(loc.x, loc.y, 0);
                    go.transform.localScale = Vector3.one;
                    go.transform.localRotation = Quaternion.identity;
                    recommendedClubEntryUIs[i] = go.GetComponent<ClubEntryUI>();
                    if (recommendedClubEntryUIs[i] == null)
                    {
                        TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                    }
                }

                if (recommendedClubEntryUIs[i] != null)
                {
                    // Each club gets the perk with its own clubId, or null when perks is null or
                    // holds no match.
                    recommendedClubEntryUIs[i].SetClub(clubs[i], FindPerkThroughClubId(perks, clubs[i].clubId));
                    if (i == 0)
                    {
                        recommendedClubEntryUIs[i].HideConnector();
                    }
                    // Builds a comma-separated id list for the analytics event. With ids a, b and
                    // c it becomes "a, b, c", because the first id has no separator.
                    clubsLogList += (clubsLogList == string.Empty ? string.Empty : ", ") + clubs[i].clubId;
                }
            }
            TripeaksAnalyticsV2.SendUIEvent("clubs_find", "recommended_tab", clubsLogList);
        }
    }

    /// <summary>
    /// Linear scan that returns the first perk with a matching clubId, or null.
    /// </summary>
    ClubPerksModel FindPerkThroughClubId(ClubPerksModel[] perks, string clubId)
    {
        if (perks == null)
            return null;
        foreach (ClubPerksModel perk in perks)
        {
            if (perk.clubId == clubId)
                return perk;
        }
        return null;
    }

    /// <summary>
    /// Returns the first friend-club entry whose club has clubId. Entries with a null club are
    /// skipped, and null arguments give null.
    /// </summary>
    FriendsClubModel FindFriendClubThroughClubId(FriendsClubModel[] clubs, string clubId)
    {
        if (clubs == null || clubId == null)
            return null;
        foreach (FriendsClubModel friendClub in clubs)
        {
            if (friendClub.club != null && friendClub.club.clubId == clubId)
                return friendClub;
        }
        return null;
    }

    /// <summary>
    /// Same resize-and-reuse scheme as UpdateRecommendedClubs, for the friends tab, but capped at
    /// maxFriendClubs. Null destroys every friend row.
    /// </summary>
    void UpdateFriendsRecommendedClubs(FriendsClubModel[] friendClubs)
    {
        if (friendClubs == null)
        {
            if (friendRecClubEntryUIs != null && friendRecClubEntryUIs.Length > 0)
            {
                foreach (ClubEntryUI clubEntryUi in friendRecClubEntryUIs)
                {
                    Destroy(clubEntryUi.gameObject);
                }
            }
            friendRecClubEntryUIs = null;
        }
        else
        {
            TriPeaksAnalyticsHelper.Inst.lastFindClubOption = TriPeaksAnalyticsHelper.FRIENDS;
            int cnt = Math.Min(friendClubs.Length, maxFriendClubs);
            string clubsLogList = string.Empty;
            if (friendRecClubEntryUIs == null)
            {
                friendRecClubEntryUIs = new ClubEntryUI[cnt];
            }
            else if (friendRecClubEntryUIs.Length > cnt)
            {
                for (int i = cnt; i < friendRecClubEntryUIs.Length; i++)
                {
                    Destroy(friendRecClubEntryUIs[i].gameObject);
                }
                friendRecClubEntryUIs = friendRecClubEntryUIs.Sublist(0, cnt);
            }
            else if (friendRecClubEntryUIs.Length < cnt)
            {
                ClubEntryUI[] temp = new ClubEntryUI[cnt];
                Array.Copy(friendRecClubEntryUIs, temp, friendRecClubEntryUIs.Length);
                friendRecClubEntryUIs = temp;
            }
            // The loop uses the same cap as cnt, so it never indexes past the resized array.
            for (int i = 0; i < friendClubs.Length && i < maxFriendClubs; i++)
            {
                if (friendRecClubEntryUIs[i] == null)
                {
                    GameObject go = Instantiate(ClubEntryUIPrefab);
                    go.transform.SetParent(friendRecClubRootNode);
                    Vector3 loc = go.transform.localPosition;
                    go.transform.localPosition = new Vector3(loc.x, loc.y, 0);
                    go.transform.localScale = Vector3.one;
                    go.transform.localRotation = Quaternion.identity;
                    friendRecClubEntryUIs[i] = go.GetComponent<ClubEntryUI>();
                    if (friendRecClubEntryUIs[i] == null)
                    {
                        TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                    }
                }

                if (friendRecClubEntryUIs[i] != null)
                {
                    friendRecClubEntryUIs[i].SetFriendClub(friendClubs[i]);
                    if (i == 0)
                    {
                        friendRecClubEntryUIs[i].HideConnector();
                    }
                    clubsLogList += (clubsLogList == string.Empty ? string.Empty : ", ") + friendClubs[i].club.clubId;
                }
            }
            TripeaksAnalyticsV2.SendUIEvent("clubs_find", "friends_tab", clubsLogList);
        }
    }

    /// <summary>
    /// Replaces the search rows with one page of results. A null model or null club array destroys
    /// all search rows, which is the no-result path.
    /// </summary>
    void UpdateSearchClubResult(ClubSearchModel clubSearch, FriendsClubModel[] friendClubs)
    {
        if (clubSearch == null || clubSearch.clubs == null)
        {
            if (searchClubEntryUIs != null && searchClubEntryUIs.Length > 0)
            {
                foreach (ClubEntryUI clubEntryUi in searchClubEntryUIs)
                {
                    Destroy(clubEntryUi.gameObject);
                }
            }
            searchClubEntryUIs = null;
        }
        else
        {
            TriPeaksAnalyticsHelper.Inst.lastFindClubOption = TriPeaksAnalyticsHelper.SEARCH;
			ClubModel[] clubs = clubSearch.clubs;
            int cnt = clubs.Length;
            string clubsLogList = string.Empty;
            if (searchClubEntryUIs == null)
            {
                searchClubEntryUIs = new ClubEntryUI[cnt];
            }
            else if (searchClubEntryUIs.Length > cnt)
            {
                for (int i = cnt; i < searchClubEntryUIs.Length; i++)
                {
                    Destroy(searchClubEntryUIs[i].gameObject);
                }
                searchClubEntryUIs = searchClubEntryUIs.Sublist(0, cnt);
            }
            else if (searchClubEntryUIs.Length < cnt)
            {
                ClubEntryUI[] temp = new ClubEntryUI[cnt];
                Array.Copy(searchClubEntryUIs, temp, searchClubEntryUIs.Length);
                searchClubEntryUIs = temp;
            }
            for (int i = 0; i < clubs.Length; i++)
            {
                if (searchClubEntryUIs[i] == null)
                {
                    GameObject go = Instantiate(ClubEntryUIPrefab);
                    go.transform.SetParent(searchClubRootNode);
                    Vector3 loc = go.transform.localPosition;
                    go.transform.localPosition = new Vector3(loc.x, loc.y, 0);
                    go.transform.localScale = Vector3.one;
                    go.transform.localRotation = Quaternion.identity;
                    searchClubEntryUIs[i] = go.GetComponent<ClubEntryUI>();
                    if (searchClubEntryUIs[i] == null)
                    {
                        TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                    }
                }

                if (searchClubEntryUIs[i] != null)
                {
                    // A result that is also a friend's club is drawn with the friend-club view.
                    // Otherwise it is drawn as a plain club with its perk from the same reply.
                    FriendsClubModel friendClub = FindFriendClubThroughClubId(friendClubs, clubs[i].clubId);
                    if (friendClub == null)
                    {
                        searchClubEntryUIs[i].SetClub(clubs[i], FindPerkThroughClubId(clubSearch.perks, clubs[i].clubId));
                    }
                    else
                    {
                        searchClubEntryUIs[i].SetFriendClub(friendClub);
                    }
                    if (i == 0)
                    {
                        searchClubEntryUIs[i].HideConnector();
                    }
                    clubsLogList += (clubsLogList == string.Empty ? string.Empty : ", ") + clubs[i].clubId;
                }
            }
            TripeaksAnalyticsV2.SendUIEvent("clubs_find", "search_tab", clubsLogList);
        }
    }

    /// <summary>
    /// Appends one page of search results after the existing rows. It never reuses or removes rows,
    /// and does nothing for a null page.
    /// </summary>
    void AddSearchResult(ClubSearchModel clubSearch, FriendsClubModel[] friendClubs)
    {
        if (clubSearch == null || clubSearch.clubs == null)
        {
            return;
        }

        TriPeaksAnalyticsHelper.Inst.lastFindClubOption = TriPeaksAnalyticsHelper.SEARCH;
		ClubModel[] clubs = clubSearch.clubs;
        int cnt = clubs.Length;
        string clubsLogList = string.Empty;

        // oldCnt is the number of rows before this page. New rows go in slots oldCnt to oldCnt +
        // cnt - 1. For example, 10 existing rows and an 8-club page fill slots 10 to 17.
        int oldCnt = searchClubEntryUIs != null ? searchClubEntryUIs.Length : 0;
        if (searchClubEntryUIs == null)
        {
            searchClubEntryUIs = new ClubEntryUI[cnt];
        }
        else
        {
            ClubEntryUI[] temp = new ClubEntryUI[cnt + searchClubEntryUIs.Length];
            Array.Copy(searchClubEntryUIs, temp, searchClubEntryUIs.Length);
            searchClubEntryUIs = temp;
        }

        for (int i = 0; i < clubs.Length; i++)
        {
            if (searchClubEntryUIs[i + oldCnt] == null)
            {
                GameObject go = Instantiate(ClubEntryUIPrefab);
                go.transform.SetParent(searchClubRootNode);
                Vector3 loc = go.transform.localPosition;
                go.transform.localPosition = new Vector3(loc.x, loc.y, 0);
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                searchClubEntryUIs[i + oldCnt] = go.GetComponent<ClubEntryUI>();
                if (searchClubEntryUIs[i + oldCnt] == null)
                {
                    TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
                }
            }

            if (searchClubEntryUIs[i + oldCnt] != null)
            {
                FriendsClubModel friendClub = FindFriendClubThroughClubId(friendClubs, clubs[i].clubId);
                if (friendClub == null)
                {
                    searchClubEntryUIs[i + oldCnt].SetClub(clubs[i], FindPerkThroughClubId(clubSearch.perks, clubs[i].clubId));
                }
                else
                {
                    searchClubEntryUIs[i + oldCnt].SetFriendClub(friendClub);
                }
                // i counts within the page, so the first row of every appended page has its
                // connector hidden, not only the overall first row.
                if (i == 0)
                {
                    searchClubEntryUIs[i + oldCnt].HideConnector();
                }
                clubsLogList += (clubsLogList == string.Empty ? string.Empty : ", ") + clubs[i].clubId;
            }
        }

        // Only the ids from this page are sent in the analytics event.
        TripeaksAnalyticsV2.SendUIEvent("clubs_find", "search_tab", clubsLogList);
    }
}
