/*
 * Shows an inbox message asking the player to confirm joining a club, and handles the join.
 * Initialize caches the message and club ids, then starts two lookups: the player's current club
 * decides the text and which buttons show, and the target club's record supplies the icon. Accept
 * checks the feature and level gates, then looks up membership again. A player with no club joins
 * at once through ShowJoinNow. A member of this club is acknowledged through ShowAlreadyJoined. A
 * member of another club first sees a leave-and-join confirmation. On success, both join paths
 * remove the row, close the inbox and open or refresh the club main screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;
using Raltero.Metrics;
using Raltero;

public class InboxReqConfirmUIController : InboxMessageBaseUIController
{
    public UnityEngine.UI.Text okBtnTxt;
    public Image clubHut;

    /// <summary>
    /// msgId, clubId and clubName are cached by Initialize. clubId drives every later lookup and
    /// the join request, and msgId is passed to JoinClub.
    /// </summary>
    string msgId;
    string clubId;
    string clubName;

    public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_)
    {
        base.Initialize(msgModel, uiController_);

        // base.Initialize has already run at this point. With missing data, the early return
        // leaves the ids unset, and OnClickClubInfo then exits on the empty club id.
        if (msgModel == null || msgModel.data == null)
        {
            return;
        }

        msg = new InboxReqConfirmMessage(msgModel);
        msgId = msgModel.msgId;
        clubName = InboxMessageModel.GetClubName(msgModel);
        clubId = InboxMessageModel.GetClubId(msgModel);

        // Picks text and buttons from the player's membership. A NOT_FOUND error means no club, so
        // the invite text shows with both buttons. The same club shows the success text with only
        // an "ok" button. Another club shows the invite text with both buttons. Any other error
        // leaves text and buttons untouched.
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (club, error) =>
        {
            // A destroyed Unity object compares false, so the callback does nothing if the row was
            // torn down while the request was pending.
            if (!this) {
                return;
            }
            if (error != null)
            {
                if (error.code == GAENetworkError.NOT_FOUND)
                {
                    InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECCONFIRM), clubName));
                    okBtn.gameObject.SetActive(true);
                    cancelBtn.gameObject.SetActive(true);
                }
            }
            else
            {
                if (club.clubId == clubId)
                {
                    InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_JOIN_SUCCESS), clubName));
                    okBtnTxt.text = "ok";
                    okBtn.gameObject.SetActive(true);
                    cancelBtn.gameObject.SetActive(false);
                }
                else
                {
                    InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECCONFIRM), clubName));
                    okBtn.gameObject.SetActive(true);
                    cancelBtn.gameObject.SetActive(true);
                }
            }
        }, false);

        // Hides the portrait in favour of the club icon, and shows the cached name at once, before
        // the icon lookup returns.
        portraitObj.SetActive(false);
        clubHut.gameObject.SetActive(true);
        title.text = clubName;
        ClubsOperationManager.Inst.GetClubByClubId(clubId, (newClub, error_) =>
        {
            if (!this) {
                return;
            }
            // The sprite is replaced only on success; on error the icon keeps whatever sprite it
            // had.
            if (error_ == null) {
                string iconId = newClub.iconId;
                clubHut.sprite = ClubIconData.Inst.FindSprite(iconId);
            }
        }, false);
    }

    public override void OnClickAccept()
    {
        // Every early exit after okBtn is disabled turns it back on, so a refused click never
        // leaves the button dead.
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
        // Three-way branch on membership: NOT_FOUND joins directly, the same club acknowledges,
        // and another club asks to leave first. Errors other than NOT_FOUND do nothing.
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (club, error) =>
                                                   {
                                                       if (error != null) {
                                                           if (error.code == GAENetworkError.NOT_FOUND) {
                                                               ShowJoinNow();
                                                           }
                                                       }
                                                       else {
                                                           if (club.clubId == clubId) {
                                                               ShowAlreadyJoined();
                                                           }
                                                           else {
                                                               // Fetches the target club so the dialog can show its
                                                               // current name. If that lookup fails, no dialog
                                                               // appears, and answering "No" ends the flow.
                                                               ClubsOperationManager.Inst.GetClubByClubId(clubId, (club_, error_) => {
                                                                   if (error_ == null) {
                                                                       GenericDialog.Inst.Confirm(ClubsText.CLUB_LEAVE_JOIN_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_LEAVE_JOIN_MSG), club_.name), "Yes", "No", (r) => {
                                                                           if (r) {
                                                                               ShowJoinNow();
                                                                           }
                                                                       });
                                                                   }
                                                               }, false);
                                                           }
                                                       }
                                                   }, false);
        okBtn.interactable = true;
    }

    /// <summary>
    /// Removes the row before acknowledging, and passes no callback, so nothing follows the
    /// acknowledgement.
    /// </summary>
    public override void OnClickReject()
    {
        cancelBtn.interactable = false;
        InboxReqConfirmMessage message = (InboxReqConfirmMessage)msg;
        RemoveListItem();
        message.OnClickOK(null);
    }

    public override void OnClickClubInfo()
    {
	    if (string.IsNullOrEmpty (clubId)) {
	        return;
	    }
	    ClubsOperationManager.Inst.GetClubByClubId(clubId, (club, error) => {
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

	/// <summary>
	/// Acknowledges the message first, and only then re-fetches the player's club to decide between
	/// an error alert and opening the club screen.
	/// </summary>
	private void ShowAlreadyJoined()
	{
		if (msg != null)
		{
            InitializeClickActivity();
            UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());

            InboxReqConfirmMessage message = (InboxReqConfirmMessage)msg;
			message.OnClickOK(() => {
			    // Even when the row is gone, the activity is still marked finished, so the
			    // activity started above is closed on this exit too.
			    if (!this) {
                    MarkClickActivityFinished();
                    return;
			    }
			    ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (clubModel, clubError) =>
			                                               {
			        MarkClickActivityFinished();
			        if (!this) {
			            return;
			        }
			        if (clubError != null)
			        {
			            string errorMsg = ClubsText.UNKNOWN_ERROR_MSG;
			            // Maps server codes to text. For example, CLUB_FULL gives
			            // CLUB_MGMT_CLUB_FULL, and any code not listed falls back to
			            // UNKNOWN_ERROR_MSG. The alert title comes from the error itself.
			            if (clubError.code == GAENetworkError.NOT_QUALIFIED)
			            {
			                errorMsg = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
			            }
			            else if (clubError.code == GAENetworkError.AUTH_FAIL)
			            {
			                errorMsg = ClubsText.MEMBER_ALREADY_JOINED;
			            }
			            else if (clubError.code == GAENetworkError.NOT_FOUND)
			            {
			                errorMsg = ClubsText.CLUB_MGMT_NOT_EXISTS;
			            }
			            else if (clubError.code == GAENetworkError.CLUB_FULL)
			            {
			                errorMsg = ClubsText.CLUB_MGMT_CLUB_FULL;
			            }
			            else if (clubError.code == GAENetworkError.INVALID_TARGET)
			            {
			                errorMsg = ClubsText.CLUB_INVITE_ONLY;
			            }
			            GenericDialog.Inst.Alert(clubError.alertTitle, errorMsg, "OK", null, DialogType.ALERT);
                        okBtn.interactable = true;
			        }
			        else
			        {
			            RemoveListItem();
			            okBtn.interactable = true;
			            InboxUIController.Inst.OnCloseButtonClick(true);

			            // Shows the club screen if it is not already up; otherwise runs its
			            // refresh as a sequence so the open screen reflects the new membership.
			            ClubMainScreenController.LoadAndCall(inst => {
			                if (!ClubMainScreenController.IsShowing) {
			                    inst.Show();
			                }
			                else {
			                    UpdateMgr.Inst.StartSequence(inst.RefreshClubUI());
			                }
			            }, false, true);
			        }
			    }, false);
			});
		}
	}

    /// <summary>
    /// Sends the join with both the club id and this message id. Failures use the same code-to-text
    /// mapping as ShowAlreadyJoined. On success, the message is acknowledged before the row is
    /// removed and the inbox closed.
    /// </summary>
    private void ShowJoinNow() {
        InitializeClickActivity();
        UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());

        ClubsOperationManager.Inst.JoinClub(clubId, msgId, (club_, error_) =>
                                            {
            if (!this) {
                MarkClickActivityFinished();
                return;
            }
            // Reached after the destroyed check, so the activity is marked finished on both paths.
            MarkClickActivityFinished();
            if (error_ != null) {
                string errorMsg = ClubsText.UNKNOWN_ERROR_MSG;
                if (error_.code == GAENetworkError.NOT_QUALIFIED) {
                    errorMsg = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
                }
                else if (error_.code == GAENetworkError.AUTH_FAIL) {
                    errorMsg = ClubsText.MEMBER_ALREADY_JOINED;
                }
                else if (error_.code == GAENetworkError.NOT_FOUND) {
                    errorMsg = ClubsText.CLUB_MGMT_NOT_EXISTS;
                }
                else if (error_.code == GAENetworkError.CLUB_FULL) {
                    errorMsg = ClubsText.CLUB_MGMT_CLUB_FULL;
                }
                else if (error_.code == GAENetworkError.INVALID_TARGET) {
                    errorMsg = ClubsText.CLUB_INVITE_ONLY;
                }
                GenericDialog.Inst.Alert(error_.alertTitle, errorMsg, "OK", null, DialogType.ALERT);
                okBtn.interactable = true;
            }
            else {
                InboxReqConfirmMessage message = (InboxReqConfirmMessage)msg;
                message.OnClickOK(null);
                RemoveListItem();
                okBtn.interactable = true;
                InboxUIController.Inst.OnCloseButtonClick(true);

                ClubMainScreenController.LoadAndCall(inst => {
                    if (!ClubMainScreenController.IsShowing) {
                        inst.Show();
                    } else {
                        UpdateMgr.Inst.StartSequence(inst.RefreshClubUI());
                    }
                }, false, true);
            }
        });
    }
}
