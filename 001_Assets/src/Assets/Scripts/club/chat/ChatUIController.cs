using System;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

// The club chat panel: its rows (ChatEntryItemUI) show the conversation's messages.
public class ChatUIController : UIBaseController
{
    public static ChatUIController Inst;

    public Selectable chatButton;
    public InputField chatInputField;
    public ChatEntryItemUI chatEntryPrefab;
    public Transform chatListRootNode;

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

    // The club's conversation (its id is the club's), latest messages last; the last one is marked read.
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        foreach (ChatEntryItemUI entry in chatListRootNode.GetComponentsInChildren<ChatEntryItemUI>(true))
        {
            Destroy(entry.gameObject);
        }
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if (clubId == null)
        {
            return;
        }
        ChatManager.Inst.GetMessages(clubId, ClubsCfg.Inst.chatMessageFetchSize, null, false, null, (page, error) => {
            if (error != null || page.messages == null || !this)
            {
                return;
            }
            Array.Sort(page.messages, ChatMessageModel.CompareMsg);
            foreach (ChatMessageModel msg in page.messages)
            {
                AddEntry(new ChatMessageSlot { msg = msg });
            }
            if (page.messages.Length > 0)
            {
                ChatManager.Inst.UpdateLastReadMsg(clubId, page.messages[page.messages.Length - 1].messageId, (lastRead, readError) => { });
            }
        });
    }

    // Posts the text typed to the club's conversation; its row shows at once, then the outcome.
    public CoroutineHandle SendButtonClicked()
    {
        string content = chatInputField.text.Trim();
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if (string.IsNullOrEmpty(content) || clubId == null)
        {
            return null;
        }
        chatInputField.text = string.Empty;
        PlayerData player = PlayerData.GetPlayerData();
        ChatMessageModel msg = new ChatMessageModel { conversationId = clubId, userId = player.userId, username = player.playerName, picId = player.picId,
            content = content, clientTmpMsgId = Guid.NewGuid().ToString("N"), lastUpdate = CurrentTime.Now().ToString("o") };
        ResendButtonClicked(AddEntry(new ChatMessageSlot { msg = msg }));
        return null;
    }

    ChatMessageSlot AddEntry(ChatMessageSlot msgSlot)
    {
        ChatEntryItemUI entry = Instantiate(chatEntryPrefab, chatListRootNode);
        msgSlot.useAltBg = chatListRootNode.childCount % 2 == 0;
        entry.Setup(msgSlot);
        return msgSlot;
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
