/*
 * Shows a club recommendation in the inbox and handles viewing, accepting and rejecting it.
 * Initialize reads the club id from the message data and loads the sender's portrait; SetText
 * builds the title from the sender name, adjusted for dependent messages combined into this entry.
 * Accepting checks the club feature flag and level limit, asks for confirmation when a cached club
 * id shows the player already has a club, and DoJoinClub then sends the request and picks an alert
 * from the error code or the type of the returned message. Both accept and reject show the
 * activity indicator while waiting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using MiniJSON;

public class InboxRecommendUIController : InboxMessageBaseUIController 
{
    private string clubId;
    /// <summary>
    /// Static and created on the first successful join, so every instance shares it; it maps the
    /// returned message type to the alert to show.
    /// </summary>
    private static Dictionary<string, int> _ResultState;

    public override void Initialize (InboxMessageModel msgModel, InboxListItemUIController uiController_)
    {
        base.Initialize (msgModel, uiController_);
		if (msgModel == null || msgModel.data == null) return;

        msg = new InboxRecommendMessage(msgModel);

        object cid = null;
        msgData.TryGetValue("clubId", out cid);
        // clubId is not assigned when the key is missing, and OnClickClubInfo then does nothing.
        if (cid != null)
            clubId = cid.ToString();

        string picId = InboxMessageModel.GetUserPicId(msgModel);
        string fbId = InboxMessageModel.GetUserFbId(msgModel);
        string userId = InboxMessageModel.GetUserId(msgModel);
        // The sprite arrives through a callback and is applied to portraitObj then; the profile
        // helper gets the fbId and userId values at once.
        PortraitCollectionData.Inst.GetSpriteById(picId, delegate(Sprite sprite)
        {
            UserPortraitUIController.SetSpriteWithGO(portraitObj, sprite, picId);
        }, fbId);
        ProfilePageHelper profileHelper = portraitObj.GetComponent<ProfilePageHelper>();
        if(profileHelper != null)
        {
            profileHelper.fbId = fbId;
            profileHelper.uuid = userId;
        }
    }

    /// <summary>
    /// Fetches the club and opens its info panel without a join button, on the Inbox sorting layer,
    /// with no perk and rank -1; a fetch error shows nothing.
    /// </summary>
    public override void OnClickClubInfo()
    {
        if (!string.IsNullOrEmpty(clubId))
        {
            ClubsOperationManager.Inst.GetClubByClubId(clubId, (model, err) =>
            {
                if (err == null)
                {
                    ClubInfoUIController.LoadAndCall((inst) =>
                    {
                        ClubInfoUIController.ShowCfg cfg = new ClubInfoUIController.ShowCfg();
                        cfg.isShowJoinBtn = false;
                        cfg.isShowBgImg = true;
                        cfg.sortingLayerName = "Inbox";
                        inst.showCfg = cfg;
                        
                        inst.showCfg.source = "inbox";

                        inst.m_Club = model;
                        inst.m_Perk = null;
                        inst.m_Rank = -1;
                        inst.Show();
                    });
                }
            }, false);
        }
    }

    public override void OnClickAccept ()
    {
        if(!InboxManager.Inst.activeTab.ReadyToRespond())
            return;

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        okBtn.interactable = false;
        if(!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE, "OK", null);
            okBtn.interactable = true;
            return;
        }
        
        if(!ClubHudButtonController.Inst.CheckClubLevelLimit())
        {
            ClubHudButtonController.Inst.ShowClubLevelLimitDialog();
            okBtn.interactable = true;
            return;
        }

        // With a cached club id, joining first goes through a Yes/No dialog naming the fetched
        // club; answering No, or a fetch error, joins nothing. Without one the join starts at
        // once.
        string myClubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if (!string.IsNullOrEmpty(myClubId))
        {
            ClubsOperationManager.Inst.GetClubByClubId(clubId, (model, err) =>
            {
                if (err == null)
                {
                    GenericDialog.Inst.Confirm(ClubsText.CLUB_LEAVE_JOIN_TITLE,
                                               string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_LEAVE_JOIN_MSG), model.name),
                        "Yes", "No",
                        (r) =>
                        {
                            if (r)
                            {
                                DoJoinClub();
                            }
                        });
                }
            }, false);
        }
        else
        {
            DoJoinClub ();
        }
        okBtn.interactable = true;


    }

    /// <summary>
    /// Runs only when Initialize created msg; the indicator sequence starts before the request so a
    /// slow reply shows it after two seconds.
    /// </summary>
    private void DoJoinClub ()
    {
        //show loading when wait callback
        if (msg != null)
        {
            InitializeClickActivity();
            UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal);
            InboxRecommendMessage recommendMsg = (InboxRecommendMessage)msg;
            recommendMsg.AcceptRecommendation(delegate (InboxMessageModel newMsgModel, ClubsOperationError error)
            {
                MarkClickActivityFinished();
				//Avoid NullReferenceException
				if(!this)
					return;
                // On failure the alert uses the server's alertMessage unless the code has its own
                // text, and the entry stays in the list.
                if (error != null)
                {
                    string msg = error.alertMessage;
                    if (error.code == GAENetworkError.NOT_QUALIFIED)
                    {
                        msg = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
                    }
                    else if (error.code == GAENetworkError.AUTH_FAIL) // already joined 
                    {
                        msg = ClubsText.MEMBER_ALREADY_JOINED;
                    }
                    else if (error.code == GAENetworkError.NOT_FOUND)
                    {
                        msg = ClubsText.CLUB_MGMT_NOT_EXISTS;
                    }
                    else if (error.code == GAENetworkError.CLUB_FULL)
                    {
                        msg = ClubsText.CLUB_MGMT_CLUB_FULL;
                    }
                    else if (error.code == GAENetworkError.INVALID_TARGET)
                    {
                        msg = ClubsText.CLUB_INVITE_ONLY;
                    }
                    GenericDialog.Inst.Alert(error.alertTitle, msg, "OK", null);
                }
                else
                {
                    // The returned data must hold clubName, since the alerts read it with the
                    // indexer.
                    object o = Json.Deserialize(newMsgModel.data);
                    Dictionary<string, object> clubMsgProperty = (Dictionary<string, object>)o;

                    string userId = PlayerData.GetPlayerData().userId;
                    string newMsgType = newMsgModel.type;
					if (null != newMsgType)
					{
                        // A type outside the two mapped ones shows no alert, but the entry is
                        // still removed below.
                        if (null == _ResultState)
                        {
                            _ResultState = new Dictionary<string, int>(2)
                            {
                                {"pending_request",0},
                                {"request_confirm",1}
                            };
                        }

	                    int state;
                        if(_ResultState.TryGetValue(newMsgType, out state))
	                    {
	                        switch (state)
	                        {
                                // State 0, a pending request, reports request_sent with the new
                                // message id.
                                case 0:		//request sent
                                    GenericDialog.Inst.Alert(
                                        ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS,
                                        string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECOMMEND_SUCCESS), clubMsgProperty["clubName"]),
                                        "OK", null);

                                    TripeaksAnalyticsV2.SendUIEvent("clubs_social",
                                        "accept_recommendation", "request_sent",
                                        "inbox", newMsgModel.msgId);
                                    break;
	                            case 1:		//join successfully
	                                GenericDialog.Inst.Alert(
	                                    ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS,
	                                    string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_JOIN_SUCCESS), clubMsgProperty["clubName"]),
	                                    "ok", () =>
	                                    {
											//Avoid NullReferenceException
											if(!this)
												return;
	                                        // Dismissing the alert closes the inbox, shows the
	                                        // club screen or refreshes it if already open, and
	                                        // deletes the returned message through InboxNetwork.
	                                        InboxUIController.Inst.OnCloseButtonClick(true);
	                                        ClubMainScreenController.LoadAndCall((inst) =>
	                                        {
	                                            if (!ClubMainScreenController.IsShowing)
	                                            {
	                                                inst.Show();
	                                            }
	                                            else
	                                            {
	                                                UpdateMgr.Inst.StartSequence(inst.RefreshClubUI(), SequenceType.Normal);
	                                            }
	                                        });
                                            InboxNetwork.Inst.DeleteMsg(userId, newMsgModel.msgId, null);
	                                    });
                                    TripeaksAnalyticsV2.SendUIEvent("clubs_social",
                                        "accept_recommendation", "joined_immediate",
                                        "inbox");
                                    break;
	                        }
						}
					}
                    RemoveListItem();
                }
                okBtn.interactable = true;

            }
            );
            
        }
    }
    
    /// <summary>
    /// Rejecting skips the feature and level checks that accepting applies.
    /// </summary>
    public override void OnClickReject ()
	{
        if(!InboxManager.Inst.activeTab.ReadyToRespond())
            return;

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        cancelBtn.interactable = false;

        if (msg != null)
        {
            InitializeClickActivity();
            InboxRecommendMessage recommendMsg = (InboxRecommendMessage)msg;
            recommendMsg.RejectRecommendation(delegate ()
            {
                MarkClickActivityFinished();
				//Avoid NullReferenceException
				if(!this)
					return;
                RemoveListItem();

                TripeaksAnalyticsV2.SendUIEvent("clubs_social", "reject", null, "reject_request", clubId);

                cancelBtn.interactable =  true;
            }
            );
            // Started after the reject call, so a callback that ran at once has already cleared
            // isWaiting and the loop ends without showing anything.
            UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal);
        }
    }

    public override void SetText()
    {
        base.SetText();
        object senderName = null;
        msgData.TryGetValue("senderName", out senderName);
        object clubName = null;
        msgData.TryGetValue("clubName", out clubName);
        
        object senderId = null;
        msgData.TryGetValue("senderId", out senderId);
        
        object facebookId = null;
        msgData.TryGetValue("facebookId", out facebookId);
        
        // When other messages depend on this one, the title becomes a combined text: one dependent
        // uses CLUB_INBOX_COMBINED_MSG, two or more the B variant, formatted with the sender name
        // and count, for example the name and 3.
        Dictionary<string, List<string>> dict = InboxMessageFilter.Inst.msgDependencyDict;
        if(dict.ContainsKey(msgModel.msgId) && dict[msgModel.msgId] != null && dict[msgModel.msgId].Count > 0)
        {
            string result = null;
            if(dict[msgModel.msgId].Count == 1)
            {
                result = ClubsText.CLUB_INBOX_COMBINED_MSG;
            }
            else
            {
                result = ClubsText.CLUB_INBOX_COMBINED_B_MSG;
            }
            senderName = string.Format(Text.Inst.TranslateIfContains(result), senderName, dict[msgModel.msgId].Count);
        }
        // Only when no name is known is the player name fetched; the title is filled in when that
        // callback returns.
        if (senderName != null)
        {
            title.text = senderName.ToString();
        }
        else
        {
            ProfilePageData.Inst.GetPlayerName(delegate(string username)
            {
                title.text = username; // fetch username
                
            }, facebookId as string, senderId as string);
        }

        InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECTOCLUB_V2), clubName));
    }

}
