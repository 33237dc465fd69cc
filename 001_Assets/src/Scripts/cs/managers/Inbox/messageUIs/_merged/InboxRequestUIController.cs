/*
 * Shows a player's request to join a club and lets the viewer accept or deny it. Initialize wraps
 * the model and stores the club id carried by the message. SetText looks up the viewer's own club
 * and records its id, reads the requester and referrer fields from the message data, and fills
 * body and title, fetching names from profile data when they are absent. SetImage loads the
 * requester's portrait. Accept depends on requesterId and myClubId, which are set only once
 * SetText's lookup has succeeded. It deletes the request if the requester is already in the
 * viewer's club and accepts it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;
using Raltero.Metrics;
using Raltero;

public class InboxRequestUIController : InboxMessageBaseUIController
{
    /// <summary>
    /// requesterName and requesterId come from the message data in SetText. myClubId is the
    /// viewer's club from the same lookup. newClubId is read in Initialize.
    /// </summary>
    string requesterName;
    string requesterId;
    string myClubId;
    string newClubId;

    public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_)
    {
        base.Initialize(msgModel, uiController_);

        if (msgModel == null || msgModel.data == null)
        {
            return;
        }

        msg = new InboxRequestMessage(msgModel);
        newClubId = InboxMessageModel.GetClubId(msgModel);
    }

    /// <summary>
    /// Exits on an empty id or a failed lookup. Otherwise it opens the club info panel on the
    /// "Inbox" sorting layer without a join button.
    /// </summary>
    public override void OnClickClubInfo()
    {
        if (string.IsNullOrEmpty(newClubId)) {
            return;
        }
        ClubsOperationManager.Inst.GetClubByClubId(newClubId, (club, error) => {
            if (error != null) {
                return;
            }
            ClubInfoUIController.LoadAndCall(delegate(ClubInfoUIController inst) {
                var showCfg = new ClubInfoUIController.ShowCfg ();
                showCfg.isShowJoinBtn = false;
                showCfg.isShowBgImg = true;
                showCfg.sortingLayerName = "Inbox";
                inst.showCfg = showCfg;
                inst.showCfg.source = "inbox";
                inst.m_Club = club;
                inst.m_Perk = null;
                inst.m_Rank = -1;
                inst.Show ();
            }, false, true);
        }, false);
    }

    public override void OnClickAccept()
    {
        // Same gates as other accept handlers. Each refusal after okBtn is disabled re-enables it.
        if (!InboxManager.Inst.activeTab.ReadyToRespond()) {
            return;
        }
        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        okBtn.interactable = false;

        if (!ClubsCfg.Inst.CLUB_FEATURE_ON) {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE, "OK", null, DialogType.ALERT);
            okBtn.interactable = true;
            return;
        }
        if (!ClubHudButtonController.Inst.CheckClubLevelLimit()) {
            ClubHudButtonController.Inst.ShowClubLevelLimitDialog();
            okBtn.interactable = true;
            return;
        }

        if (msg != null)
        {
            InitializeClickActivity();
            UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());
            InboxRequestMessage reqMsg = (InboxRequestMessage)msg;
            // Looks up the requester's club. The callback checks only the model, so a failed
            // lookup with a null model falls through to the accept branch.
            ClubsOperationManager.Inst.GetClubByUserId(requesterId, delegate (ClubModel requesterClubModel, ClubsOperationError requesterClubError) {
                if (!this) {
                    MarkClickActivityFinished();
                    return;
                }

                // A requester already in the viewer's club needs no acceptance, so the pending
                // request is deleted instead.
                if (requesterClubModel != null && requesterClubModel.clubId == myClubId)
                {
                    reqMsg.DeleteRequest(delegate (GAENetworkError gaeError) {
                        MarkClickActivityFinished();
                        if (gaeError != null) {
                            string errorMsg = ClubsText.UNKNOWN_ERROR_MSG;
                            // The NOT_QUALIFIED text is formatted with requesterName. If the
                            // profile name fetch in SetText has not returned yet, that slot
                            // receives null.
                            if (gaeError.code == GAENetworkError.NOT_QUALIFIED) {
                                errorMsg = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_MGMT_REQ_ERROR3), requesterName);
                            }
                            else if (gaeError.code == GAENetworkError.AUTH_FAIL) {
                                errorMsg = ClubsText.CLUB_MGMT_MGR_ERROR;
                            }
                            else if (gaeError.code == GAENetworkError.NOT_FOUND) {
                                errorMsg = ClubsText.CLUB_MGMT_NOT_EXISTS;
                            }
                            else if (gaeError.code == GAENetworkError.CLUB_FULL) {
                                errorMsg = ClubsText.CLUB_MGMT_CLUB_FULL;
                            }
                            else if (gaeError.code == GAENetworkError.INVALID_TARGET) {
                                errorMsg = ClubsText.CLUB_INVITE_ONLY;
                            }
                            GenericDialog.Inst.Alert(gaeError.code, errorMsg, "OK", null, DialogType.ALERT);
                        }
                        else {
                            RemoveListItem();
                        }
                        okBtn.interactable = true;
                    });
                }
                else {
                    // On success, logs an "accept_request" event with the requester id and removes
                    // the row. okBtn is re-enabled on both outcomes.
                    reqMsg.AcceptRequest(delegate (string clubId, ClubsOperationError clubError) {
                        MarkClickActivityFinished();
                        if (!this) {
                            return;
                        }

                        if (clubError != null)
                        {
                            string errorMsg = ClubsText.UNKNOWN_ERROR_MSG;
                            if (clubError.code == GAENetworkError.NOT_QUALIFIED) {
                                errorMsg = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_MGMT_REQ_ERROR3), requesterName);
                            }
                            else if (clubError.code == GAENetworkError.AUTH_FAIL) {
                                errorMsg = ClubsText.CLUB_MGMT_MGR_ERROR;
                            }
                            else if (clubError.code == GAENetworkError.NOT_FOUND) {
                                errorMsg = ClubsText.CLUB_MGMT_NOT_EXISTS;
                            }
                            else if (clubError.code == GAENetworkError.CLUB_FULL) {
                                errorMsg = ClubsText.CLUB_MGMT_CLUB_FULL;
                            }
                            else if (clubError.code == GAENetworkError.INVALID_TARGET) {
                                errorMsg = ClubsText.CLUB_INVITE_ONLY;
                            }
                            GenericDialog.Inst.Alert(clubError.alertTitle, errorMsg, "OK", null, DialogType.ALERT);
                        }
                        else
                        {
                            TripeaksAnalyticsV2.SendUIEvent("clubs_social", "accept_request", requesterId, "inbox");
                            RemoveListItem();
                        }
                        okBtn.interactable = true;
                    });
                }
            }, false);
        }
    }

    /// <summary>
    /// Uses the same readiness gate as accept. The deny callback takes no error, so it always
    /// removes the row and logs "reject_request".
    /// </summary>
    public override void OnClickReject()
    {
        if (!InboxManager.Inst.activeTab.ReadyToRespond()) {
            return;
        }
        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        cancelBtn.interactable = false;

        if (msg != null)
        {
            InitializeClickActivity();
            InboxRequestMessage message = (InboxRequestMessage)msg;
            message.DenyRequest(delegate {
                MarkClickActivityFinished();
                if (!this) {
                    return;
                }
                RemoveListItem();
                TripeaksAnalyticsV2.SendUIEvent("clubs_social", "reject_request", requesterId, "inbox");
                cancelBtn.interactable = true;
            });

            // The indicator sequence starts after DenyRequest has been issued, whereas accept
            // starts it before its lookup.
            UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());
        }
    }

    public override void SetText()
    {
        base.SetText();
        // On error, shows the server's own alert title and message, and leaves text, title and
        // myClubId unset.
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (clubModel, error) =>
        {
            if (!this) {
                return;
            }
            if (error != null) {
                if (error != null) {
                    GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", null, DialogType.ALERT);
                }
            }
            else {
                myClubId = clubModel.clubId;
                object requesterNameObj = null;
                object requesterIdObj = null;
                object referUidObj = null;
                object referUnameObj = null;
                object fbIdObj = null;
                object referFbIdObj = null;

                msgData.TryGetValue("requesterName", out requesterNameObj);
                msgData.TryGetValue("requesterId", out requesterIdObj);
                msgData.TryGetValue("facebookId", out fbIdObj);
                msgData.TryGetValue("referFacebookId", out referFbIdObj);
                msgData.TryGetValue("refererName", out referUnameObj);
                // isRefSource is true whenever the "referUserId" key exists, even with a null
                // value. That selects the referral layout: the body names the requester and the
                // club, and the title names the referrer.
                bool isRefSource = msgData.TryGetValue("referUserId", out referUidObj);

                if (requesterIdObj != null)
                {
                    requesterId = requesterIdObj.ToString();
                }
                // The club slot in both layouts is filled with the viewer's club name from this
                // lookup.
                string newClubName = clubModel.name;

                if (isRefSource) {
                    if (requesterNameObj != null) {
                        InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_REQUEST_JOIN_WITH_REF_V2), requesterNameObj, newClubName));
                        // The "as" cast leaves requesterName null if the stored value is not a
                        // string, though the body text above still shows it.
                        requesterName = requesterNameObj as string;
                    }
                    else {
                        // requesterName is set only when this async name fetch returns, so an
                        // accept clicked earlier formats errors without it.
                        ProfilePageData.Inst.GetPlayerName((string username) => {
                            requesterName = username;
                            InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_REQUEST_JOIN_WITH_REF_V2), username, newClubName));
                        }, fbIdObj as string, requesterIdObj as string);
                    }

                    if (referUnameObj != null)
                    {
                        title.text = referUnameObj.ToString();
                    }
                    else
                    {
                        ProfilePageData.Inst.GetPlayerName((string username) => {
                            title.text = username;
                        }, referFbIdObj as string, referUidObj as string);
                    }
                }
                else {
                    // Non-referral layout: the body names only the club, and the title shows the
                    // requester's name, either from the data or fetched.
                    InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_REQUEST_JOIN_V2), newClubName));
                    if (requesterNameObj != null) {
                        title.text = requesterNameObj.ToString();
                    }
                    else {
                        ProfilePageData.Inst.GetPlayerName((string username) => {
                            title.text = username;
                        }, fbIdObj as string, requesterId);
                    }
                }
            }
        }, false);
    }

    public override void SetImage()
    {
        base.SetImage();

        // The portrait is looked up by picture id, with the Facebook id passed alongside. Any
        // ProfilePageHelper on the portrait receives both ids.
        string picId = InboxMessageModel.GetUserPicId(msgModel);
        string fbId = InboxMessageModel.GetUserFbId(msgModel);
        string uuid = InboxMessageModel.GetUserId(msgModel);

        PortraitCollectionData.Inst.GetSpriteById(picId, (sprite) =>
        {
            UserPortraitUIController.SetSpriteWithGO(portraitObj, sprite, picId, false, true);
        }, fbId);

        ProfilePageHelper profilePageHelper = portraitObj.GetComponent<ProfilePageHelper>();
        if (profilePageHelper != null) {
            profilePageHelper.fbId = fbId;
            profilePageHelper.uuid = uuid;
        }
    }
}
