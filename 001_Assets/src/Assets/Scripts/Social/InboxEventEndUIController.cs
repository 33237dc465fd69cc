/*
 * Shows the event-end inbox entry with a localized title and description. On accept it claims the
 * previous event's rewards through EventEndManager, then removes the entry on success or shows the
 * returned error.
 */
using UnityEngine;
using UnityEngine.UI;
using Raltero;

public class InboxEventEndUIController : InboxMessageBaseUIController
{
	public UnityEngine.UI.Text dailyClubCoinsTxt;
	public GameObject coinImgObj;

	public override void Initialize(InboxListItemUIController uiController_)
	{
		base.Initialize(uiController_);

		// The coin image is hidden and the coin text emptied, since this entry shows no coin
		// amount.
		coinImgObj.SetActive(false);
		dailyClubCoinsTxt.text = string.Empty;

		InlinePicText.DrawLocalizedText(title, Text.Inst.TranslateIfContains(InboxText.EVENTEND_TITLE));
		InlinePicText.DrawLocalizedText(text, Text.Inst.TranslateIfContains(InboxText.EVENTEND_DESC));
	}

	public override void OnClickAccept()
	{	
		// Taps are ignored while the active inbox tab is not ready, so overlapping responses are
		// not started.
		if (!InboxManager.Inst.activeTab.ReadyToRespond())
		{
			return ;
		}
		InboxManager.Inst.activeTab.OnInboxListItemClicked();

		InitializeClickActivity();

		UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());

		EventEndManager.Inst.CheckOrClaimPrevEventRewards(false, (perks, error)=>{
			MarkClickActivityFinished();

			if (error == null)
			{
				RemoveListItem();
			}
			else
			{
				GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
			}
		});

		UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());
	}
}
