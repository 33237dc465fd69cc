/*
 * Shows the notice that the player was removed from a club, naming the club read from the message
 * model. On accept it clears the stored kick notice and sends the message's OK action through
 * InboxGenericMessage, then removes the row once that succeeds.
 */
using System;
using UnityEngine;

public class InboxKickMsgUIController : InboxMessageBaseUIController
{
	private string clubName;

	public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_)
	{
		base.Initialize(msgModel, uiController_);
		if (msgModel == null || msgModel.data == null)
		{
			return;
		}

		msg = new InboxGenericMessage(msgModel);

		this.clubName = InboxMessageModel.GetClubName(msgModel);
	}

	public override void OnClickAccept()
	{
		if (!InboxManager.Inst.activeTab.ReadyToRespond())
		{
			return;
		}

		InboxManager.Inst.activeTab.OnInboxListItemClicked();

		if (msg != null)
		{
			InitializeClickActivity();
			UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());

			// Both PlayerPrefs keys are cleared before the request is sent, so they are gone even
			// if the request fails.
			PlayerPrefs.DeleteKey(InboxMessagesManager.KICK_MSG_KEY);
			PlayerPrefs.DeleteKey(InboxMessagesManager.KICK_CLUB_NAME);

			Delegates.Action<GAENetworkError> onResponse = delegate (GAENetworkError error)
			{
				MarkClickActivityFinished();

				// The click activity is finished before this check, so it is released even when
				// the row was destroyed in the meantime.
				if (!this) return;  // Check if gameObject has been destroyed

				if (error == null) // if delete completed successfully
				{
					RemoveListItem();
					InboxMessagesManager.Inst.itemObjList.Remove(transform.parent.gameObject);
				}
			};

			InboxGenericMessage genericMsg = (InboxGenericMessage)msg;
			genericMsg.OnClickOK(onResponse);
		}
	}

	public override void SetText()
	{
		base.SetText();
		// A null clubName is formatted as an empty string.
		InlinePicText.DrawLocalizedText(text, String.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_KICK_NOTIFY_CLUBNAME), clubName));
	}
}
