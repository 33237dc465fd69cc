/*
 * Shows a club rejection notice in the inbox. Initialize wraps the message model and writes the
 * club name into the body; accepting checks the club feature and level limit, then acknowledges
 * through the message object while the activity indicator runs, and removes the entry on reply.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using MiniJSON;

public class InboxRejectUIController : InboxMessageBaseUIController 
{
    public override void Initialize (InboxMessageModel msgModel, InboxListItemUIController uiController_)
	{
        base.Initialize (msgModel, uiController_);
        // Repeated because the base overload returns silently on a null model.
        if (msgModel == null || msgModel.data == null) return;

        msg = new InboxRejectMessage(msgModel);

        object clubName = null;
        msgData.TryGetValue("clubName", out clubName);

        InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_REJECT), clubName));
    }

    public override void OnClickAccept()
    {
        if(!InboxManager.Inst.activeTab.ReadyToRespond())
            return;

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        // Disabled until the reply or a failed check, so repeated taps send nothing more.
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
            

        //show loading when wait callback
        if(msg != null)
        {
            // The callback clears waiting before its destroyed check, so the indicator loop always
            // ends even if this component is gone.
            InitializeClickActivity ();
            UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal);
            InboxRejectMessage RejectMsg = (InboxRejectMessage)msg;
            RejectMsg.OnClickOK( delegate {
                MarkClickActivityFinished();
				//Avoid NullReferenceException
				if(!this)
					return;
                RemoveListItem();
                okBtn.interactable = true;
            }
            );
        }

    }
    
}
