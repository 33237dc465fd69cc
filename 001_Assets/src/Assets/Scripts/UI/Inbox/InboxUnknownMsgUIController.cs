using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class InboxUnknownMsgUIController : InboxMessageBaseUIController 
{
    private string oriText; 

    public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_) 
    {
        base.Initialize(msgModel, uiController_);
        if (msgModel == null || msgModel.data == null)
            return;
    }

    public override void OnClickAccept() 
    {
        // The base handler runs before the readiness check, so it runs even when the tab is not
        // ready.
        base.OnClickAccept();

        if (!InboxManager.Inst.activeTab.ReadyToRespond())
            return;

        InboxManager.Inst.activeTab.OnInboxListItemClicked();

        InitializeClickActivity();
        UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal, true);
        OnUpgradeClicked();
        MarkClickActivityFinished(); 
   }

	void OnUpgradeClicked()
	{
		string url = "https://play.google.com/store/apps/details?id=com.example.cardgame";
		Application.OpenURL(url);
	}

    public override void SetText() 
    {
        base.SetText();         
        // The saved label is what ResetListItem restores.
        oriText = okBtnText.text; 
        InlinePicText.DrawLocalizedText(okBtnText, Text.Inst.TranslateIfContains(InboxText.UPGRADE));
        InlinePicText.DrawLocalizedText(text, Text.Inst.TranslateIfContains(InboxText.INBOX_UPGRADE_CLIENT));
        UpdateMgr.Inst.StartSequence(TriggerAutoShrink(), SequenceType.Normal, true);
    }  

    /// <summary>
    /// Hides the button label for one frame and then shows it again, so whatever runs on its
    /// activation handles the new text.
    /// </summary>
    private IEnumerator TriggerAutoShrink()
    {
        okBtnText.gameObject.SetActive(false);
        yield return null;
        okBtnText.gameObject.SetActive(true);
    }  

    public override void ResetListItem() 
    {
        base.ResetListItem();
        okBtnText.text = oriText;
        oriText = null;
        text.text = string.Empty;
    } 
}
