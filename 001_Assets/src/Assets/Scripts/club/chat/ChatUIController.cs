using Ixviro.V1_1;
using UnityEngine.UI;

// The club chat panel: its rows (ChatEntryItemUI) show the conversation's messages.
public class ChatUIController : UIBaseController
{
    public static ChatUIController Inst;

    public Selectable chatButton;

    public enum ChatMessageSlotStatus
    {
        Default,
        PendingResend,
        Failure
    }

    public class ChatMessageSlot
    {
        public ChatMessageModel msg;
        public ChatMessageSlotStatus status;
        public bool useAltBg;
    }

    private void Awake()
    {
        Inst = this;
    }

    public void ActivateChatButton()
    {
        chatButton.interactable = true;
    }

    public void DeActivateChatButton()
    {
        chatButton.interactable = false;
    }

    // Posts a message that failed to send again; its row shows the outcome.
    public void ResendButtonClicked(ChatMessageSlot msgSlot)
    {
        msgSlot.status = ChatMessageSlotStatus.PendingResend;
        RefreshEntry(msgSlot);

        ChatMessageModel msg = msgSlot.msg;
        ChatManager.Inst.PostMessage(msg.content, msg.conversationId, msg.clientTmpMsgId, (posted, error) => {
            if (error != null)
            {
                msgSlot.status = ChatMessageSlotStatus.Failure;
            }
            else
            {
                msgSlot.msg = posted;
                msgSlot.status = ChatMessageSlotStatus.Default;
            }
            RefreshEntry(msgSlot);
        });
    }

    void RefreshEntry(ChatMessageSlot msgSlot)
    {
        foreach (ChatEntryItemUI entry in panel.GetComponentsInChildren<ChatEntryItemUI>(true))
        {
            if (entry.msgSlot == msgSlot)
            {
                entry.Setup(msgSlot);
            }
        }
    }
}
