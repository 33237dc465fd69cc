// The island HUD's part of the first scene: inbox and daily bonus, gift boxes, free coins, treasure chest, rewarded ads, daily quests.
using System.Reflection;
using Ixviro.V1_1;
using UnityEngine;

public static partial class Program
{
    static void LoadIslandHud()
    {
        // The HUD's buttons, each with its On Click.
        HudButton("InboxHudButton", typeof(InboxHudButtonUIController), "OnClickInboxHudButton");
        HudButton("FreeCoinsHUD", typeof(FreeCoinsHUDController), "OnClickFreeCoinsButton");
        HudButton("DCHudButton", typeof(DCHudButtonUIController), "OnClickDCHudButton");
        Activate(Create("Inbox", null, 1, typeof(InboxMessagesManager), typeof(InboxFBMsgManager), typeof(InboxDailyRewardsManager), typeof(GiftBoxRewardData)));

        // The inbox: its three tabs, each with its button, and the list item that shows a message of each kind.
        GameObject inbox = Prefab(s_Prefabs, typeof(InboxUIController), typeof(InboxManager));
        InboxUIController inboxScreen = inbox.GetComponent<InboxUIController>();
        InboxManager manager = inbox.GetComponent<InboxManager>();
        ScreenButton(inboxScreen, "closeBtn", "OnCloseButtonClick");
        OnClick(inboxScreen.rewardBtn, manager, "OnClickRewardTab");
        OnClick(inboxScreen.msgBtn, manager, "OnClickMsgTab");
        OnClick(inboxScreen.newsBtn, manager, "OnClickNewsTab");
        foreach (InboxTabManager tab in new[] { manager.rewardsTab, manager.msgTab, manager.newsTab })
        {
            tab.transform.SetParent(inboxScreen.panel.transform, false);
            // the tab's count stands on a badge, which hides when there is nothing
            tab.itemCountText.transform.SetParent(Create("badge", tab.transform).transform, false);
            Activate(tab.itemCountText.transform.parent.gameObject);
            tab.noItemTextObj.AddComponent<UnityEngine.UI.Text>();
            tab.noItemTextId = "inbox_no_item";
        }
        Object.Destroy(manager.inboxListItemPrefab);
        GameObject item = Create("InboxListItem", inbox.transform);
        GameObject itemPanel = Create("panel", item.transform);
        var listItem = item.AddComponent<InboxListItemUIController>();
        listItem.root = itemPanel.transform;
        foreach (FieldInfo f in typeof(InboxListItemUIController).GetFields())
        {
            if (!f.FieldType.IsSubclassOf(typeof(InboxMessageBaseUIController)))
                continue;
            var message = (InboxMessageBaseUIController)Create(f.Name, itemPanel.transform, 1, f.FieldType).GetComponent(f.FieldType);
            if (message.okBtn != null)
                OnClick(message.okBtn, message, "OnClickAccept");
            if (message.cancelBtn != null)
                OnClick(message.cancelBtn, message, "OnClickReject");
            f.SetValue(listItem, message);
        }
        Activate(itemPanel);
        Activate(item);
        manager.inboxListItemPrefab = item;
        Holder(inbox);
    }

    // A HUD button: the controller's object, whose On Click calls that handler.
    static void HudButton(string name, System.Type controller, string method)
    {
        GameObject button = Create(name, null, 1, controller);
        OnClick(button.AddComponent<UnityEngine.UI.Button>(), button.GetComponent(controller), method);
        Activate(button);
    }
}
