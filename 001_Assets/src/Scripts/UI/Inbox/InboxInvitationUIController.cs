/*
 * Drives an inbox row for a club invitation. It shows the sender's portrait, name and club, and
 * lets the player view the club, accept or reject. Initialize wraps the model in an
 * InboxInvitationMessage and caches the club id from the message data, and both OnClickClubInfo
 * and the accept path look the club up by that id with forceFetch set. Accept first checks the
 * club feature flag and level limit, and asks for confirmation when a cached club id exists.
 * DoJoinClub then sends the accept, re-reads the player's club and opens the club screen. Reject
 * sends the rejection and removes the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InboxInvitationUIController : InboxMessageBaseUIController
{
    /// <summary>
    /// Stays null when the message data has no clubId, which makes OnClickClubInfo do nothing.
    /// </summary>
    private string clubId;
    public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_)
    {
        base.Initialize(msgModel, uiController_);
        if(msgModel == null || msgModel.data == null)
        {
            return;
        }

        msg = new InboxInvitationMessage(msgModel);

        object clubIdObj = null;
        // msgData is not declared in this class. A missing key leaves clubIdObj null, and any
        // other value is kept in its ToString form.
        msgData.TryGetValue("clubId", out clubIdObj);
        if(clubIdObj != null)
        {
            clubId = clubIdObj.ToString();
        }

		// init portrait
		string picId = InboxMessageModel.GetUserPicId(msgModel);
		string fbId = InboxMessageModel.GetUserFbId(msgModel);
		string uuid = InboxMessageModel.GetUserId(msgModel);


		// The sprite is applied in a callback, so the portrait may change after Initialize
		// returns. The Facebook id is passed along with the picture id.
		PortraitCollectionData.Inst.GetSpriteById(picId, (Sprite sprite) =>
		{
			UserPortraitUIController.SetSpriteWithGO(portraitObj, sprite, picId, false, true);
		}, fbId);

		// The ids are set only when the portrait object carries a ProfilePageHelper, so that
		// helper refers to this sender.
		ProfilePageHelper ph = portraitObj.GetComponent<ProfilePageHelper>();
		if (ph != null)
		{
			ph.fbId = fbId;
			ph.uuid = uuid;
		}
	}

    public override void OnClickClubInfo()
    {
        if(!string.IsNullOrEmpty(clubId))
        {
            // The lookup is made with forceFetch set. When it reports an error, no club panel is
            // shown.
            ClubsOperationManager.Inst.GetClubByClubId(clubId, (ClubModel club, ClubsOperationError error) =>
            {
                if(error == null)
                {
                    // The info panel is set up for viewing from the inbox: no join button, a
                    // background image and a fixed sorting layer. The rank is -1 and the perk is
                    // null.
                    ClubInfoUIController.LoadAndCall((inst) =>
                    {
                        ClubInfoUIController.ShowCfg cfg = new ClubInfoUIController.ShowCfg();
                        cfg.isShowJoinBtn = false;
                        cfg.isShowBgImg = true;
						cfg.sortingLayerName = "RALTERO Menu";
                        inst.showCfg = cfg;
						inst.showCfg.source = "inbox";
						inst.m_Club = club;
                        inst.m_Perk = null;
                        inst.m_Rank = -1;
                        inst.Show();
                    }, false, true);
                }
            }, forceFetch: true);
        }
    }

    public override void OnClickAccept()
    {
        if(!InboxManager.Inst.activeTab.ReadyToRespond())
        {
            return;
        }

        InboxManager.Inst.activeTab.OnInboxListItemClicked();

        // The button is disabled while the checks run, and each early return below enables it
        // again.
        okBtn.interactable = false;

        if(!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE, "OK");
            okBtn.interactable = true;
            return;
        }

        if(!ClubHudButtonController.Inst.CheckClubLevelLimit())
        {
            ClubHudButtonController.Inst.ShowClubLevelLimitDialog();
            okBtn.interactable = true;
            return;
        }

        // A non-empty cached club id sends the join through a leave-and-join confirmation.
        // Otherwise DoJoinClub runs at once.
        string clubIdInCache = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if(!string.IsNullOrEmpty(clubIdInCache))
        {
            // The confirmation appears only if the lookup by the invitation's clubId succeeds, and
            // it is formatted with that club's name. DoJoinClub runs only when the player answers
            // yes.
            ClubsOperationManager.Inst.GetClubByClubId(clubId, (ClubModel club, ClubsOperationError error) => {
                if(error == null)
                {
                    GenericDialog.Inst.Confirm(              
                          ClubsText.CLUB_LEAVE_JOIN_TITLE,
                          string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_LEAVE_JOIN_MSG), club.name),
                          "Yes",
                          "No",
                          (r) =>
                          {
                               if(r)
                               {
                                    DoJoinClub();
                               }
                          },
                          type_: Ixviro.V1_1.DialogType.DIALOG
                    );
                }
            }, forceFetch: true);
        }
        else
        {
            DoJoinClub();
        }
        
        okBtn.interactable = true;
    }

    /// <summary>
    /// Sends the accept request. On success it fetches the player's club before leaving the inbox
    /// for the club screen. InitializeClickActivity is matched by a MarkClickActivityFinished call
    /// on every exit path of the callbacks: destroyed, error, and the inner lookup.
    /// </summary>
    private void DoJoinClub()
    {
        if (msg != null)
        {
            InitializeClickActivity();
            UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());

            Delegates.Action<ClubModel, ClubsOperationError> onResponse = delegate(ClubModel club, ClubsOperationError error)
            {
                if (!this) // If gameObject destroyed
                {
                    MarkClickActivityFinished();
                    return;
                }

                // Known error codes replace the server's alertMessage with a club-specific text;
                // for example, NOT_FOUND shows CLUB_MGMT_NOT_EXISTS. Any other code keeps
                // alertMessage, and the alert title always comes from the error.
                if (error != null)
                {
                    string errorText = error.alertMessage;
                    if (error.code == GAENetworkError.NOT_QUALIFIED)
                    {
                        errorText = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
                    }
                    else if (error.code == GAENetworkError.AUTH_FAIL)
                    {
                        errorText = ClubsText.MEMBER_ALREADY_JOINED;
                    }
                    else if (error.code == GAENetworkError.NOT_FOUND)
                    {
                        errorText = ClubsText.CLUB_MGMT_NOT_EXISTS;
                    }
                    else if(error.code == GAENetworkError.CLUB_FULL)
                    {
                        errorText = ClubsText.CLUB_MGMT_CLUB_FULL;
                    }
                    else if(error.code == GAENetworkError.INVALID_TARGET)
                    {
                        errorText = ClubsText.CLUB_INVITE_ONLY;
                    }

                    okBtn.interactable = true;

                    MarkClickActivityFinished();
                    GenericDialog.Inst.Alert(error.alertTitle, errorText, "OK");
                    return;
                }

                // After a successful join, the player's club is fetched again with forceFetch. The
                // row is removed and the club screen opened only if this lookup succeeds.
                ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (ClubModel clubModel, ClubsOperationError clubError) =>
                {
                    // Finished before the destroyed check, so the activity is released either way.
                    MarkClickActivityFinished();
                    if(!this) return; // If gameObject destroyed
                    if(clubError != null)
                    {
                        string errorText = ClubsText.UNKNOWN_ERROR_MSG;
                        GenericDialog.Inst.Alert(clubError.alertTitle, errorText, "OK") ;
                        okBtn.interactable = true;
                        return;
                    }

                    RemoveListItem();
                    TripeaksAnalyticsV2.SendUIEvent("clubs_social","accept_invite", null,"inbox");
                    okBtn.interactable = true;
                    // The inbox is closed before the club screen is loaded.
                    InboxUIController.Inst.OnCloseButtonClick(true);

                    ClubMainScreenController.LoadAndCall((inst) =>
                    {
                        // If the club screen is already visible, it is refreshed through a
                        // sequence instead of being shown again.
                        if (!ClubMainScreenController.IsShowing)
                        {
                            inst.Show();
                        }
                        else
                        {
                            UpdateMgr.Inst.StartSequence(inst.RefreshClubUI());
                        }

                    }, false, true);
                }, forceFetch: true);
            };

            InboxInvitationMessage invitationMsg = (InboxInvitationMessage)msg;
            invitationMsg.AcceptInvitation(onResponse);
        }
    }

    public override void OnClickReject()
    {    
        if(!InboxManager.Inst.activeTab.ReadyToRespond())
        {
            return;
        }
        
        InboxManager.Inst.activeTab.OnInboxListItemClicked();

        // Reject does not start the activity indicator sequence. The cancel button is enabled
        // again only inside the rejection callback.
        cancelBtn.interactable = false;
        if(msg != null)
        {
            InitializeClickActivity();

            Delegates.Action onRejectResponse = delegate()
            {
                MarkClickActivityFinished();

                if(!this) return; // Check if gameObject has been destroyed
                
                RemoveListItem();
                // The analytics event carries the club id as its last argument.
                TripeaksAnalyticsV2.SendUIEvent("clubs_social", "reject", null, "reject_request", clubId);
                cancelBtn.interactable = true;
            };

            InboxInvitationMessage invitationMsg = (InboxInvitationMessage)msg;
            invitationMsg.RejectInvitation(onRejectResponse);
        }
    }

    /// <summary>
    /// Fills the title with the sender name, or with a combined line when dependent messages exist.
    /// The body is the invite text formatted with the club name.
    /// </summary>
    public override void SetText()
    {
        base.SetText();
        object userObj = null;
        msgData.TryGetValue("senderName", out userObj);
        object clubObj = null;
        msgData.TryGetValue("clubName", out clubObj);

        object userIdObj = null;
        msgData.TryGetValue("senderId", out userIdObj);
        object fbIdObj = null;
        msgData.TryGetValue("facebookId", out fbIdObj);

        // msgDependencyDict maps a message id to a list of related message ids. One entry selects
        // CLUB_INBOX_COMBINED_MSG, and two or more select the B variant. For example, with three
        // entries the title becomes the B text formatted with the sender name and 3.
        Dictionary<string, List<string> > combinedMsgDict = InboxMessageFilter.Inst.msgDependencyDict;
        if (combinedMsgDict.ContainsKey(msgModel.msgId) && combinedMsgDict[msgModel.msgId] != null && combinedMsgDict[msgModel.msgId].Count > 0)
        {
            string str = null;
            if(combinedMsgDict[msgModel.msgId].Count == 1)
            {
                str = ClubsText.CLUB_INBOX_COMBINED_MSG;
            }
            else
            {
                str = ClubsText.CLUB_INBOX_COMBINED_B_MSG;
            }

            userObj = string.Format(Text.Inst.TranslateIfContains(str), userObj, combinedMsgDict[msgModel.msgId].Count);
        }


        // userObj is null only when senderName is absent and no combined line was built. The name
        // is then looked up asynchronously by Facebook id or user id, and either id becomes null
        // when it is missing or not a string.
        if (userObj != null)
        {
            title.text = userObj.ToString();
        }
        else
        {
            ProfilePageData.Inst.GetPlayerName((string username) =>
            {
                title.text = username;
            }, fbIdObj as string, userIdObj as string);
        }

        // clubObj is null when clubName is absent, and String.Format then inserts an empty string
        // in its place.
        InlinePicText.DrawLocalizedText(text, String.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_INVITE_V2), clubObj));
    }
}
