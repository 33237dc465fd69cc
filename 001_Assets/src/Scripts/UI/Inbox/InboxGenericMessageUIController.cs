/*
 * Shows a generic inbox message whose body comes from the serialized preset_message field instead
 * of the model's data. On accept it sends the message's OK action and removes the row once that
 * succeeds. Initialize builds the InboxGenericMessage that OnClickAccept later casts and uses.
 * When the model or its data is null, no message object is created here.
 */
using UnityEngine;

public class InboxGenericMsgUIController : InboxMessageBaseUIController
{
    public string preset_message;

    public override void Initialize(InboxMessageModel msgModel, InboxListItemUIController uiController_)
    {
        base.Initialize(msgModel, uiController_);
        if(msgModel == null || msgModel.data == null)
        {
            return;
        }

        msg = new InboxGenericMessage(msgModel);
    }

    public override void OnClickAccept() 
    {
        if(!InboxManager.Inst.activeTab.ReadyToRespond())
        {
            return;
        }

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        if (msg != null)
        {
            InitializeClickActivity();
            UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator());

            Delegates.Action<GAENetworkError> onResponse = delegate(GAENetworkError error)
            {
                // The click activity is finished before the destroyed check, so it is released
                // even when the row was destroyed while the request was pending.
                MarkClickActivityFinished();

                if (!this) return;  // Check if gameObject has been destroyed

                if(error == null) // if delete completed successfully
                {
                    RemoveListItem();
                    // The row's parent object is also dropped from the manager's item list, so the
                    // list stops referencing it after removal.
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
        // The body is the inspector-set preset_message after translation, not text from the
        // message data.
        InlinePicText.DrawLocalizedText(text, Text.Inst.TranslateIfContains(preset_message));
    }
}
