// The island HUD's part of the first scene: inbox and daily bonus, gift boxes, free coins, treasure chest, rewarded ads, daily quests.
using System.Reflection;
using Ixviro.V1_1;
using UnityEngine;

public static partial class Program
{
    // The free coins screen, whose treasureShrineObj holds the place of the Treasure Shrine's button.
    static FreeCoinsUIController s_FreeCoins;

    static void LoadIslandHud()
    {
        // The HUD's buttons, each with its On Click.
        var inboxButton = (InboxHudButtonUIController)HudButton("InboxHudButton", typeof(InboxHudButtonUIController), "OnClickInboxHudButton");
        inboxButton.badgeText.transform.SetParent(inboxButton.badgeObj.transform, false);
        HudButton("FreeCoinsHUD", typeof(FreeCoinsHUDController), "OnClickFreeCoinsButton");
        var questsButton = (DCHudButtonUIController)HudButton("DCHudButton", typeof(DCHudButtonUIController), "OnClickDCHudButton");
        questsButton.badgeTextUI.transform.SetParent(questsButton.badgeObj.transform, false);
        Activate(Create("Inbox", null, 1, typeof(InboxMessagesManager), typeof(InboxFBMsgManager), typeof(InboxDailyRewardsManager), typeof(GiftBoxRewardData)));

        // The inbox: its three tabs, each with its button, and the list item that shows a message of each kind.
        GameObject inbox = Prefab(s_Prefabs, typeof(InboxUIController), typeof(InboxManager));
        InboxUIController inboxScreen = inbox.GetComponent<InboxUIController>();
        InboxManager manager = inbox.GetComponent<InboxManager>();
        ScreenButton(inboxScreen, "closeBtn", "OnCloseButtonClick");
        // each tab's button reloads its tab (forceRefresh)
        OnClick(inboxScreen.rewardBtn, manager, "OnClickRewardTab", true);
        OnClick(inboxScreen.msgBtn, manager, "OnClickMsgTab", true);
        OnClick(inboxScreen.newsBtn, manager, "OnClickNewsTab", true);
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
            // the daily VIP rewards' collect button
            if (message is InboxDailyVIPUIController)
                OnClick(((InboxDailyVIPUIController)message).collectBtn, message, "OnClickAccept");
            f.SetValue(listItem, message);
        }
        Activate(itemPanel);
        Activate(item);
        manager.inboxListItemPrefab = item;
        Holder(inbox);
        // the screen that opens a gift box and shows its rewards
        GameObject giftBoxRewards = Prefab(s_Prefabs, typeof(GiftBoxRewardManager), typeof(BezierPathController));
        GiftBoxRewardManager rewardsScreen = giftBoxRewards.GetComponent<GiftBoxRewardManager>();
        OnClick(rewardsScreen.ExitButtonObj.AddComponent<UnityEngine.UI.Button>(), rewardsScreen, "OnClickCloseButton");
        // each chest shows and then rests idle, as its controller asset would
        foreach (Animator box in new[] { rewardsScreen.kahuna, rewardsScreen.pele, rewardsScreen.woodChest, rewardsScreen.goldChest, rewardsScreen.ancientChest,
            rewardsScreen.specialChest, rewardsScreen.giftbox1, rewardsScreen.giftbox2, rewardsScreen.giftbox3, rewardsScreen.giftboxFree })
            box.runtimeAnimatorController = ShrineAnimations("Show", "Idle");
        // the card that shows a reward, and the places on the panel where the cards are dealt
        Wire(rewardsScreen.cardReward.AddComponent<GiftCardController>(), 1);
        rewardsScreen.cardReward.AddComponent<Animator>();
        rewardsScreen.TreasureListItems = new Transform[3];
        for (int i = 0; i < rewardsScreen.TreasureListItems.Length; i++)
            rewardsScreen.TreasureListItems[i] = Create("TreasureListItem" + i, rewardsScreen.panel.transform).transform;
        Holder(giftBoxRewards);

        // The free coins screen in the scene: the treasure chest's collect button, the rewarded ad's button and its views.
        GameObject freeCoins = Create("FreeCoinsUIController", null, 1, typeof(Canvas), typeof(FreeCoinsUIController));
        FreeCoinsUIController freeCoinsScreen = s_FreeCoins = freeCoins.GetComponent<FreeCoinsUIController>();
        OnClick(freeCoinsScreen.exitButton, freeCoinsScreen, "OnCloseButtonClick");
        GameObject ads = Create("FreeCoinsAdController", freeCoinsScreen.panel.transform, 1, typeof(Ads.FreeCoinsAdController));
        OnClick(freeCoinsScreen.adWatchButton, ads.GetComponent<Ads.FreeCoinsAdController>(), "PlayVideo");
        Activate(ads);
        Activate(Create("FreeCoinsAdView", freeCoinsScreen.panel.transform, 1, typeof(Ads.FreeCoinsAdView)));
        var meter = Create("AdViewMeterGroupView", freeCoinsScreen.panel.transform, 1, typeof(Ads.AdViewMeterGroupView)).GetComponent<Ads.AdViewMeterGroupView>();
        meter.meter.AddComponent<RectTransform>();
        meter.meterTick.AddComponent<RectTransform>();
        Activate(meter.gameObject);
        GameObject chest = Create("TreasureChest", null);
        TreasureChestManager chestManager = chest.AddComponent<TreasureChestManager>();
        chestManager.CollectButton = freeCoinsScreen.treasureChestButton;
        Wire(chestManager, 1);
        OnClick(chestManager.CollectButton, chestManager, "CollectCoins");
        Activate(chest);
        Activate(freeCoins);
        Activate(Create("SSRewardVideoMgr", null, typeof(SSRewardVideoMgr)));

        // The daily quests: a slot and a totem prefab for each of the six places, each totem showing its quest.
        GameObject quests = Prefab(s_Prefabs, typeof(DCBaseUIController), typeof(Heartbeat));
        DCBaseUIController questsScreen = quests.GetComponent<DCBaseUIController>();
        OnClick(questsScreen.exitButton.AddComponent<UnityEngine.UI.Button>(), questsScreen, "Hide");
        Activate(questsScreen.questContainer);
        DCTotemDisplayController totem = Create("Totem", quests.transform, 1, typeof(DCTotemDisplayController)).GetComponent<DCTotemDisplayController>();
        QuestDisplay(totem.questDisplayPrefabInst);
        Activate(totem.gameObject);
        for (int i = 0; i < DCBaseUIController.NUM_TOTEMS; i++)
            questsScreen.totemPrefabs[i] = totem.gameObject;
        questsScreen.slotPrefab = Create("Slot", quests.transform);
        Activate(questsScreen.slotPrefab);
        Holder(quests);
        // the quests' progress shown after a level, where a finished quest's reward is collected
        GameObject progress = Prefab(s_Prefabs, typeof(DCProgressUIController), typeof(Heartbeat));
        DCProgressUIController progressScreen = progress.GetComponent<DCProgressUIController>();
        OnClick(progressScreen.exitButton.AddComponent<UnityEngine.UI.Button>(), progressScreen, "Hide");
        Activate(progressScreen.questContainer);
        DCProgressItemController progressItem = Create("Quest", progress.transform, 1, typeof(DCProgressItemController)).GetComponent<DCProgressItemController>();
        QuestDisplay(progressItem.questDisplayPrefabInst);
        Activate(progressItem.gameObject);
        progressScreen.questPrefab = progressItem.gameObject;
        Holder(progress);

        // The clouds that cover a change of screen (the daily quests, the clubs, the shrine).
        Activate(Create("LoadingClouds", null, typeof(Canvas), typeof(LoadingClouds)));
    }

    // A quest's display (title, reward, progress) in its place on a totem or a progress item.
    static void QuestDisplay(GameObject place)
    {
        DCQuestDisplayItem questDisplay = Create("questDisplay", place.transform, 1, typeof(DCQuestDisplayItem), typeof(TokenFlyOver)).GetComponent<DCQuestDisplayItem>();
        questDisplay.progressBar.progressBarGo.AddComponent<RectTransform>();
        Activate(questDisplay.gameObject);
        Activate(place);
    }

    // A HUD button: the controller's object, whose On Click calls that handler.
    static Component HudButton(string name, System.Type controller, string method)
    {
        GameObject button = Create(name, null, 1, controller);
        OnClick(button.AddComponent<UnityEngine.UI.Button>(), button.GetComponent(controller), method);
        Activate(button);
        return button.GetComponent(controller);
    }
}
