// The world's part of the first scene: the islands and the world map, the world selector and purchase, Poi's Treasure, popups, notifications, cross-promo, rate app.
using UnityEngine;

public static partial class Program
{
    static void LoadWorld()
    {
        LoadWorldMap();
        LoadPoisTreasure();

        // the local notifications the game schedules: the daily bonus (also on leaving the app) and the free coins
        GameObject notificationMgr = Create("LocalNotificationManager", null, typeof(LocalNotificationManager));
        LocalNotificationManager notifications = notificationMgr.GetComponent<LocalNotificationManager>();
        notifications.notifications = new[]
        {
            Notification(notificationMgr, LocalNotificationType.DAILY_BONUS, 1, "notif_daily_bonus", EnumTimeType.Days, 1, true),
            Notification(notificationMgr, LocalNotificationType.FREE_COINS, 2, "notif_free_coins", EnumTimeType.Minutes, 240, false),
        };
        Activate(notificationMgr);

        // the cross-promo of the studio's other game, checked on each resume and map show
        GameObject crossPromoMgr = Create("CrossPromoMgr", null, typeof(CrossPromoMgr));
        CrossPromo promo = Create("CrossPromo", crossPromoMgr.transform, 1, typeof(CrossPromo), typeof(Ixviro.V1_1.EventStates)).GetComponent<CrossPromo>();
        promo.downloadConfirmTitle = "xpromo_title";
        promo.downloadConfirmMsg = "xpromo_msg";
        promo.postDownloadTitle = "xpromo_installed_title";
        promo.postDownloadMsg = "xpromo_installed_msg";
        promo.androidBundleId = "com.ixviro.solitaireblitz";
        promo.androidAppUrl = "market://details?id=com.ixviro.solitaireblitz";
        promo.installedPPKey = "XPROMO_SOLITAIRE_BLITZ_INSTALLED";
        promo.installCheckedPPKey = "XPROMO_SOLITAIRE_BLITZ_INSTALL_CHECKED";
        promo.analyticsAppName = "solitaire_blitz";
        crossPromoMgr.GetComponent<CrossPromoMgr>().crossPromos = new[] { promo };
        Activate(promo.gameObject);
        Activate(crossPromoMgr);

        // the announcements the popup campaigns show, in their default template; a button's On Click also plays the hide the panel's animator would
        AnnouncementController announcements = Create("AnnouncementController", null, typeof(AnnouncementController)).GetComponent<AnnouncementController>();
        GameObject announcementPanel = Create("announcementPanel", announcements.transform, typeof(Canvas));
        var urlImages = new UrlToUIImage[4];
        for (int i = 0; i < urlImages.Length; i++)
        {
            urlImages[i] = Create("urlImage" + i, announcementPanel.transform, typeof(UnityEngine.UI.Image), typeof(UrlToUIImage)).GetComponent<UrlToUIImage>();
            Activate(urlImages[i].gameObject);
        }
        AnnouncementPanel template = announcementPanel.AddComponent<AnnouncementPanel>();
        template.btnUrlToImg = urlImages[0];
        template.titleUrlToImg = urlImages[1];
        template.timerUrlToImg = urlImages[2];
        template.bgUrlToImg = urlImages[3];
        Wire(template, 1);
        foreach (GameObject button in new[] { template.exitBtnObj, template.buttonObj })
        {
            UnityEngine.UI.Button click = button.AddComponent<UnityEngine.UI.Button>();
            OnClick(click, announcements, button == template.buttonObj ? "CallForActionButtonClicked" : "OnClickExit");
            OnClick(click, announcements, "HideDialog");
            OnClick(click, template, "OnEnterHide");
            OnClick(click, template, "OnFinishHide");
        }
        announcements.announcementTemplates = new[] { new AnnouncementController.AnnouncementTemplate { templateId = "DEFAULT", announcementTemplate = template } };
        Activate(announcements.gameObject);

        // the rate-app prompt after a won level, its settings as the scene holds them
        RateTripeaks rate = s_Game.rateTripeaks;
        rate.enableRateApp = true;
        rate.levelThreshold = 1;
        rate.numPrompts = 3;
        rate.numHoursBetweenPrompts = 24;
        rate.rateAppUrlAndroid = "market://details?id=com.ixviro.tripeaks";
        rate.havingFunConfirmTitle = "rate_fun_title";
        rate.havingFunConfirmMsg = "rate_fun_msg";
        rate.rateAppConfirmTitle = "rate_app_title";
        rate.rateAppConfirmMsg = "rate_app_msg";
        rate.feedbackConfirmTitle = "rate_feedback_title";
        rate.feedbackConfirmMsg = "rate_feedback_msg";
    }

    // The island maps of the main track: island 1 holds levels 1-2, island 2 the rest the playfield DB ships; each a
    // prefab with a node for each of its levels.
    static void LoadIslands()
    {
        int levels = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB.Length;
        GameObject islandManager = Create("IslandManager", null, typeof(IslandManager));
        islandManager.GetComponent<IslandManager>().islandInfos = new[]
        {
            new IslandManager.IslandInfo { islandName = "Tiki Beach", trackID = PlayfieldDataDB.MAIN_TRACK_ID, islandID = 1, startLevelNum = 1, endLevelNum = 2 },
            new IslandManager.IslandInfo { islandName = "Coconut Cove", trackID = PlayfieldDataDB.MAIN_TRACK_ID, islandID = 2, startLevelNum = 3, endLevelNum = levels },
            new IslandManager.IslandInfo { islandName = "Sky Harbor", trackID = PlayfieldDataDB.TIKISKIES_TRACK_ID, islandID = 1, startLevelNum = 1, endLevelNum = PlayfieldDataDB.TIKISKIES_TRACK_LEVEL_COUNT },
        };
        Activate(islandManager);
        var nodeAnimations = new RuntimeAnimatorController { name = "LevelNode" };
        nodeAnimations.exitTransitions.Add("LevelNode_unlock", "LevelNode_idle");
        GameObject islands = Create("Islands", null, typeof(IslandInitializerHelper));
        islands.GetComponent<IslandInitializerHelper>().islandInstantiators = new[] { Island(1, 1, 2, nodeAnimations), Island(2, 3, levels, nodeAnimations) };
        // Tiki Skies (world 2): one island with the levels its track ships
        islands.GetComponent<IslandInitializerHelper>().tikiSkiesIslandInstantiators = new[] { Island(1, 1, PlayfieldDataDB.TIKISKIES_TRACK_LEVEL_COUNT, nodeAnimations, PlayfieldDataDB.TIKISKIES_TRACK_ID) };
        Activate(islands);
    }

    static Ixviro.V1_1.PrefabInstance Island(int islandID, int firstLevel, int lastLevel, RuntimeAnimatorController nodeAnimations, int trackID = PlayfieldDataDB.MAIN_TRACK_ID)
    {
        GameObject island = Prefab(s_Prefabs, typeof(IslandController));
        if (trackID != PlayfieldDataDB.MAIN_TRACK_ID)
            island.name += "_Track" + trackID;
        if (islandID > 1)
            island.name += "_" + islandID;
        var islandController = island.GetComponent<IslandController>();
        islandController.trackID = trackID;
        islandController.islandID = islandID;
        islandController.islandSectorCtrl = null;
        islandController.islandPanel.gameObject.AddComponent<Canvas>();
        islandController.islandPanel.gameObject.AddComponent<ZoomableScrollRect>();
        Transform panel = islandController.islandPanel.transform;
        for (int level = firstLevel; level <= lastLevel; level++)
        {
            GameObject node = Create("Node", Create("Level_" + level, panel, typeof(RectTransform)).transform, 1, typeof(RectTransform), typeof(Animator), typeof(TikiLevelNode));
            node.GetComponent<Animator>().runtimeAnimatorController = nodeAnimations;
            Activate(node);
        }
        foreach (Transform t in panel)
            Activate(t.gameObject);
        return Holder(island);
    }

    // A world's map: a scroll view with a panel per island of its track.
    static Ixviro.V1_1.PrefabInstance WorldMap(WorldMapController.WorldType worldType, int trackID, int islands)
    {
        GameObject map = Create("WorldMapController", s_Prefabs.transform, typeof(Canvas));
        if (worldType != WorldMapController.WorldType.CLASSIC)
            map.name += "_" + worldType;
        GameObject mapView = Create("mapView", map.transform, typeof(RectTransform), typeof(Canvas));
        var scroll = Create("scrollView", mapView.transform, typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect)).GetComponent<UnityEngine.UI.ScrollRect>();
        scroll.content = Create("content", scroll.transform, typeof(RectTransform)).GetComponent<RectTransform>();
        var islandAnimations = new RuntimeAnimatorController { name = "WorldMapIsland" };
        islandAnimations.exitTransitions.Add("arrows_showUp", "Idle_showup");
        islandAnimations.exitTransitions.Add("lock_unlocked", "lock_unlockedidle");
        islandAnimations.exitTransitions.Add("unlocked", "idle");
        var panels = new WorldMapIslandPanel[islands];
        for (int i = 0; i < panels.Length; i++)
        {
            GameObject islandPanel = Create("Island_" + (i + 1), scroll.content, typeof(RectTransform));
            panels[i] = islandPanel.AddComponent<WorldMapIslandPanel>();
            panels[i].trackID = trackID;
            panels[i].islandID = i + 1;
            panels[i].islandButton = Create("islandButton", islandPanel.transform, typeof(Ixviro.V1_1.BetterButton)).GetComponent<Ixviro.V1_1.BetterButton>();
            OnClick(panels[i].islandButton, panels[i], "OnClick");
            panels[i].tikiBoardLocator = Create("tikiBoardLocator", islandPanel.transform, typeof(RectTransform));
            panels[i].tributeIconLocator = Create("tributeIconLocator", islandPanel.transform, typeof(RectTransform));
            Wire(panels[i], 0);
            // the island's first unlock plays the path's, the lock banner's and the island's clips, each on to its idle
            panels[i].pathAnimator.runtimeAnimatorController = islandAnimations;
            panels[i].lockBannerAnimator.runtimeAnimatorController = islandAnimations;
            panels[i].islandAnimator.runtimeAnimatorController = islandAnimations;
            foreach (Transform t in islandPanel.transform)
                Activate(t.gameObject);
            Activate(islandPanel);
        }
        WorldMapController controller = map.AddComponent<WorldMapController>();
        controller.worldType = worldType;
        controller.mapViewObj = mapView;
        controller.scrollRect = scroll;
        controller.contentRectTrans = scroll.content;
        controller.islandPanels = panels;
        controller.boatsRectTran = Create("boats", scroll.content, typeof(RectTransform)).GetComponent<RectTransform>();
        controller.boatPositions = new[] { Vector3.zero };
        Wire(controller, 0);
        Activate(controller.boatsRectTran.gameObject);
        Activate(scroll.content.gameObject);
        Activate(scroll.gameObject);
        Activate(mapView);
        return Holder(map);
    }

    // The world maps (the classic world's, Tiki Skies'), the tiki board that jumps between the islands; the island's back
    // button leads to the map.
    static void LoadWorldMap()
    {
        GameObject worldMapSwitch = Create("WorldMapSwitch", null, typeof(WorldMapSwitch));
        // a map for each world, in the order of WorldMapController.WorldType: the classic world's two islands, Tiki Skies' one
        worldMapSwitch.GetComponent<WorldMapSwitch>().PrefabInstances = new[]
        {
            WorldMap(WorldMapController.WorldType.CLASSIC, PlayfieldDataDB.MAIN_TRACK_ID, 2),
            WorldMap(WorldMapController.WorldType.TIKI_SKIES, PlayfieldDataDB.TIKISKIES_TRACK_ID, 1),
        };
        Activate(worldMapSwitch);

        GameObject tikiBoard = Create("TikiBoard", null, typeof(RectTransform), typeof(TikiBoardController));
        Activate(tikiBoard.GetComponent<TikiBoardController>().tikiBoardPanel);
        Activate(tikiBoard);
        WorldSelectorButtonController worldSelectorButton = Create("WorldSelectorButton", null, 1, typeof(WorldSelectorButtonController)).GetComponent<WorldSelectorButtonController>();
        ScreenButton(worldSelectorButton, "button", "ExitToWorldSelector");
        Activate(worldSelectorButton.gameObject);

        // the world selector: a panel per world (the classic one and Tiki Skies), a locked one opens the world purchase
        WorldSelectorController selector = Prefab(s_Prefabs, typeof(WorldSelectorController)).GetComponent<WorldSelectorController>();
        ScreenButton(selector, "exitBtn", "OnExitButtonClicked");
        int[] worldTracks = { PlayfieldDataDB.MAIN_TRACK_ID, PlayfieldDataDB.TIKISKIES_TRACK_ID };
        selector.worldSelectorPanels = new WorldSelectorPanel[worldTracks.Length];
        for (int i = 0; i < worldTracks.Length; i++)
        {
            WorldSelectorPanel world = Create("World_" + (i + 1), selector.panel.transform, 0, typeof(WorldSelectorPanel)).GetComponent<WorldSelectorPanel>();
            world.trackId = worldTracks[i];
            OnClick(world.gameObject.AddComponent<UnityEngine.UI.Button>(), world, "OnButtonClick");
            Activate(world.gameObject);
            selector.worldSelectorPanels[i] = world;
        }
        Holder(selector.gameObject);
        TriPeaksWorldPurchaseDialog purchase = Prefab(s_Prefabs, typeof(TriPeaksWorldPurchaseDialog)).GetComponent<TriPeaksWorldPurchaseDialog>();
        foreach (string button in new[] { "buyBtn", "closeBtn" })
        {
            GameObject purchaseButton = Create(button, purchase.transform, typeof(UnityEngine.UI.Button));
            OnClick(purchaseButton.GetComponent<UnityEngine.UI.Button>(), purchase, button == "buyBtn" ? "BuyWorldClicked" : "HideDialog");
            Activate(purchaseButton);
        }
        Holder(purchase.gameObject);
        // the world unlocked for free at its level: its panel (hidden by its hide clip) with the button that enters the new world
        TriPeaksWorldUnlockEnterDialog unlockEnter = Prefab(s_Prefabs, typeof(TriPeaksWorldUnlockEnterDialog)).GetComponent<TriPeaksWorldUnlockEnterDialog>();
        GameObject unlockPanel = unlockEnter.unlockNowFreePanelAnim.gameObject;
        unlockEnter.unlockNowFreePanelAnim.runtimeAnimatorController = new RuntimeAnimatorController { name = "UnlockNowFree" };
        unlockEnter.unlockNowFreePanelAnim.runtimeAnimatorController.deactivatingClips.Add("unlockNow_hide", 0.5f);
        GameObject enterButton = Create("enterBtn", unlockPanel.transform, typeof(UnityEngine.UI.Button));
        OnClick(enterButton.GetComponent<UnityEngine.UI.Button>(), unlockEnter, "EnterNewWorldClicked");
        Activate(enterButton);
        foreach (UnityEngine.UI.Text text in new[] { unlockEnter.unlockCongratulations, unlockEnter.unlockMsg, unlockEnter.btnText })
            text.transform.SetParent(text == unlockEnter.btnText ? enterButton.transform : unlockPanel.transform, false);
        Holder(unlockEnter.gameObject);
        IslandBackButtonController back = Create("IslandBackButton", null, typeof(IslandBackButtonController)).GetComponent<IslandBackButtonController>();
        ScreenButton(back, "backBtn", "ExitToWorldMap");
        Activate(back.gameObject);
    }

    // Poi's Treasure: ten face-down treasure cards laid out in two rows, the sequence of prizes they hide
    static void LoadPoisTreasure()
    {
        GameObject poi = Create("PoisTreasure", null, typeof(PoisTreasure));
        GameObject poiGame = Create("PoisTreasureGame", poi.transform);
        var layout = ScriptableObject.CreateInstance<PlayfieldData>();
        layout.cardData = new PlayfieldData.CardData[PoisTreasureGame.NUM_TREASURE_CARDS];
        var cards = new PoisTreasureCard[PoisTreasureGame.NUM_TREASURE_CARDS];
        for (int i = 0; i < cards.Length; i++)
        {
            layout.cardData[i] = new PlayfieldData.CardData { cardPos = new Vector3(-2f + (i % 5), i < 5 ? 0.75f : -0.25f, 0f) };
            GameObject card = Create("TreasureCard" + (i + 1), poiGame.transform);
            var coins = new GameObject[3];
            for (int c = 0; c < coins.Length; c++)
                coins[c] = Create("coins" + c, card.transform);
            var boosters = new GameObject[9];
            for (int b = 0; b < boosters.Length; b++)
                boosters[b] = Create("booster" + b, card.transform);
            cards[i] = card.AddComponent<PoisTreasureCard>();
            cards[i].coinsGOs = coins;
            cards[i].boosterGOs = boosters;
            cards[i].poisTreasureCardReward = new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins);
            Wire(cards[i], 1);
        }
        var rewards = ScriptableObject.CreateInstance<PoisTreasureRewardDB>();
        rewards.poisTreasureRewardSequences = new[]
        {
            new PoisTreasureRewardDB.PoisTreasureRewardSequence
            {
                rewardId = "poi_treasure_1", chance = 100f,
                rewardSequence = new[]
                {
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 500),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 1000),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.End),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 2000),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 500),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 1000),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 500),
                    new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins, 5000),
                },
            },
        };
        rewards.poisTreasureCoinMultipliers = new[]
        {
            new PoisTreasureRewardDB.PoisTreasureCoinMultiplier { trackID = PlayfieldDataDB.MAIN_TRACK_ID, islandID = 1, multiplier = 1f },
            new PoisTreasureRewardDB.PoisTreasureCoinMultiplier { trackID = PlayfieldDataDB.MAIN_TRACK_ID, islandID = 2, multiplier = 1.5f },
        };
        PoisTreasureGame game = poiGame.AddComponent<PoisTreasureGame>();
        game.treasureCards = cards;
        game.poisTreasureRewardDB = rewards;
        game.poisTreasurePFData = layout;
        game.irisPrefab = s_Game.irisPrefab;
        game.poiAnimPlayer = Create("poiAnimPlayer", poiGame.transform, typeof(AnimationPlayer)).GetComponent<AnimationPlayer>();
        game.confettiFX = Create("confettiFX", poiGame.transform, typeof(ConfettiFX)).GetComponent<ConfettiFX>();
        Activate(game.poiAnimPlayer.gameObject);
        Wire(game, 0);
        poi.GetComponent<PoisTreasure>().poisTreasureGame = game;
        Activate(poiGame);
        Activate(poi);
    }

    static LNotification Notification(GameObject manager, LocalNotificationType type, int id, string message, EnumTimeType unit, int delay, bool onClose)
    {
        LNotification notification = Create(type.ToString(), manager.transform, typeof(LNotification)).GetComponent<LNotification>();
        notification.notificationType = type;
        notification.ID = id;
        notification.msgArray = new[] { message };
        notification.delayTypeTime = unit;
        notification.delay = delay;
        notification.sendOnClose = onClose;
        notification.isUnique = true;
        Activate(notification.gameObject);
        return notification;
    }
}
