// The clubs' part of the first scene: club screens, the club gift shop and the leaderboard event.
using System;
using System.Linq;
using UnityEngine;

public static partial class Program
{
    static void LoadClubs()
    {
        GameObject prefabs = s_Prefabs;
        ClubHudButtonController clubHud = Create("ClubHudButton", null, 1, typeof(ClubHudButtonController)).GetComponent<ClubHudButtonController>();
        ScreenButton(clubHud, "clubBtn", "OnClicked");
        Activate(clubHud.gameObject);
        Activate(Create("ClubPerkVolcanoTimer", null, typeof(ClubPerkVolcanoTimer)));
        // shared with the island HUD's part of the scene: made here when that has not made it
        if (LoadingClouds.Inst == null)
            Activate(Create("LoadingClouds", null, typeof(LoadingClouds), typeof(Canvas)));

        // the player without a club: recommended club, search, create
        ClubEntryController entry = Prefab(prefabs, typeof(ClubEntryController)).GetComponent<ClubEntryController>();
        OnClick(entry.joinBtn, entry, "JoinButtonClicked");
        OnClick(entry.createBtn, entry, "CreateButtonClicked");
        ScreenButton(entry, "findBtn", "SearchButtonClicked");
        ScreenButton(entry, "exitBtn", "ExitButtonClicked");
        entry.creationLockAnimator.runtimeAnimatorController = new RuntimeAnimatorController { name = "ClubCreationLock" };
        entry.creationLockAnimator.runtimeAnimatorController.triggerTransitions.Add("unlock", "lock_unlock");
        entry.creationLockAnimator.runtimeAnimatorController.exitTransitions.Add("lock_unlock", "lock_unlockedidle");
        Holder(entry.gameObject);

        ClubCreateController create = Prefab(prefabs, typeof(ClubCreateController)).GetComponent<ClubCreateController>();
        create.nameInputField.textComponent = create.nameTextUI;
        create.mottoInputField.textComponent = create.mottoTextUI;
        OnClick(create.createBtn, create, "CreateButtonClicked");
        OnClick(create.leftArrowBtn, create, "LeftArrowClicked");
        OnClick(create.rightArrowBtn, create, "RightArrowClicked");
        OnClick(create.clubTypeLeftArrowBtn, create, "ClubTypeLeftArrowClicked");
        OnClick(create.clubTypeRightArrowBtn, create, "ClubTypeRightArrowClicked");
        ScreenButton(create, "iconBtn", "OnIconButtonClicked");
        ScreenButton(create, "exitBtn", "ExitButtonClicked");
        Holder(create.gameObject);

        ClubBrowseUIController browse = Prefab(prefabs, typeof(ClubBrowseUIController)).GetComponent<ClubBrowseUIController>();
        Holder(browse.gameObject);

        // the club's island: clubhouse, perk island, gift shop
        ClubMainScreenController main = Prefab(prefabs, typeof(ClubMainScreenController)).GetComponent<ClubMainScreenController>();
        // its parts stand under the panel it shows and hides
        foreach (Transform part in main.transform.Cast<Transform>().ToArray())
            if (part.gameObject != main.panel)
                part.SetParent(main.panel.transform, false);
        OnClick(main.clubhouseButton, main, "ClubHouseButtonClicked");
        OnClick(main.perkIslandButton, main, "PerkIslandButtonClicked");
        GameObject exit = Create("exitBtn", main.panel.transform, typeof(UnityEngine.UI.Button));
        OnClick(exit.GetComponent<UnityEngine.UI.Button>(), main, "ExitButtonClicked");
        Activate(exit);
        main.islandPerkIcons = new[] { new PerkNumeralData.PerkNumIcon { id = "1", sprite = BlankSprites(1)[0] }, new PerkNumeralData.PerkNumIcon { id = "2", sprite = BlankSprites(1)[0] } };
        main.specialIcons = new PerkNumeralData.PerkNumIcon[0];
        // the perk island's stones, one for each of the event's perks
        main.perkStones = new ClubMainScreenController.PerkStone[2];
        for (int i = 0; i < main.perkStones.Length; i++)
        {
            GameObject stone = Create("perkStone" + (i + 1), main.panel.transform, typeof(Animator), typeof(UnityEngine.UI.Image));
            Activate(stone);
            main.perkStones[i] = new ClubMainScreenController.PerkStone { stoneAnimator = stone.GetComponent<Animator>(), perkStoneImg = stone.GetComponent<UnityEngine.UI.Image>(), glowGo = Create("glow", stone.transform) };
        }
        GiftshopIslandButtonController giftshopIsland = main.giftshopIslandGO.AddComponent<GiftshopIslandButtonController>();
        Wire(giftshopIsland, 1);
        OnClick(giftshopIsland.giftshopIslandButton, giftshopIsland, "GiftShopButtonClicked");
        Holder(main.gameObject);

        // the perk island: a row for each of the event's perks (its help button), the volcano, the tribute button, the count of perks won
        ClubPerkIslandUIController perkIsland = Prefab(prefabs, typeof(ClubPerkIslandUIController)).GetComponent<ClubPerkIslandUIController>();
        ScreenButton(perkIsland, "exitBtn", "OnExitButtonClicked");
        perkIsland.volcanoInSnapshot = new UnityEngine.Audio.AudioMixerSnapshot();
        perkIsland.volcanoOutSnapshot = new UnityEngine.Audio.AudioMixerSnapshot();
        perkIsland.volcanoUI.transform.SetParent(perkIsland.volcanoGo.transform, false);
        Activate(perkIsland.volcanoGo);
        Activate(perkIsland.scrollViewRootNode);
        GameObject tribute = Create("tributeButton", perkIsland.tributeButtonLocGo.transform, 1, typeof(ClubPerkTributeButtonController), typeof(UnityEngine.UI.Button));
        tribute.GetComponent<ClubPerkTributeButtonController>().context = ClubPerkTributeButtonController.CONTEXT_PERK_MAIN;     // the perk island's, as its prefab sets
        OnClick(tribute.GetComponent<UnityEngine.UI.Button>(), tribute.GetComponent<ClubPerkTributeButtonController>(), "OnClicked");
        Activate(tribute);
        ClubPerkListItem perkRow = Create("ClubPerkListItem", prefabs.transform, 1, typeof(ClubPerkListItem)).GetComponent<ClubPerkListItem>();
        perkRow.difficultyMats = new[] { perkRow.whiteTextMat };
        GameObject perkDesc = Create("description", perkRow.transform, typeof(UnityEngine.UI.Text));
        perkRow.descriptionGOs = new[] { perkDesc };
        perkRow.descriptionTextUIs = new[] { perkDesc.GetComponent<UnityEngine.UI.Text>() };
        perkRow.helpButton.transform.SetParent(perkRow.helpButtonGO.transform, false);
        OnClick(perkRow.helpButton, perkRow, "HelpButtonClicked");
        Activate(perkRow.gameObject);
        perkIsland.listItemPrefab = perkRow.gameObject;
        // the perk treasure: its button opens the list of the event's chests, a chest for each perk; a chest's row tells what it holds
        OnClick(perkIsland.perkTreasureBtn.gameObject.AddComponent<UnityEngine.UI.Button>(), perkIsland.perkTreasureBtn, "OnClicked");
        Holder(perkIsland.gameObject);
        TreasureRewardsOpenUIController treasure = Prefab(prefabs, typeof(TreasureRewardsOpenUIController)).GetComponent<TreasureRewardsOpenUIController>();
        ScreenButton(treasure, "closeBtn", "Hide");
        GameObject chestRow = Row(prefabs, typeof(TreasureRewardListItemController), "OnClickListItem");
        chestRow.GetComponent<TreasureRewardListItemController>().stoneSprites = BlankSprites(2);
        TreasureRewardsOpenManager chest = Prefab(prefabs, typeof(TreasureRewardsOpenManager)).GetComponent<TreasureRewardsOpenManager>();
        ScreenButton(chest, "closeBtn", "Hide");
        chest.defaultDialogType = Ixviro.V1_1.DialogType.SUB_DIALOG;     // shown over the list it is opened from
        Activate(chest.gameObject);
        chestRow.GetComponent<TreasureRewardListItemController>().treasureRewardOpenPrefab = chest.gameObject;
        treasure.treasureRewardListItem = chestRow;
        Holder(treasure.gameObject);

        // the tribute button's map: a tribute's indicator on its island of the world map and on its level of the island
        GameObject tributeIndicator = Create("tributeIndicator", prefabs.transform, typeof(RectTransform));
        Activate(tributeIndicator);
        ClubPerkTributeIslandUIController islandTributes = Create("ClubPerkTributeIsland", null, typeof(ClubPerkTributeIslandUIController)).GetComponent<ClubPerkTributeIslandUIController>();
        islandTributes.tributeIndicatorPrefab = tributeIndicator;
        Activate(islandTributes.gameObject);
        ClubPerkTributeMapUIController mapTributes = Create("ClubPerkTributeMap", null, typeof(ClubPerkTributeMapUIController)).GetComponent<ClubPerkTributeMapUIController>();
        mapTributes.tributeIndicatorPrefab = tributeIndicator;
        Activate(mapTributes.gameObject);

        // the club's gift shop: a card for each bundle, bought through the store
        GiftShopUIController giftShop = Prefab(prefabs, typeof(GiftShopUIController)).GetComponent<GiftShopUIController>();
        OnClick(giftShop.closeButton, giftShop, "OnClickCloseButton");
        GameObject giftCard = Create("GiftShopListItem", prefabs.transform, 1, typeof(GiftShopListItemController));
        GameObject buy = Create("buyBtn", giftCard.transform, typeof(UnityEngine.UI.Button));
        OnClick(buy.GetComponent<UnityEngine.UI.Button>(), giftCard.GetComponent<GiftShopListItemController>(), "Purchase");
        Activate(buy);
        Activate(giftCard);
        giftShop.giftShopListItemPrefab = giftCard;
        // its gem tab: a row for each gem exchange
        GameObject gemRow = Create("GiftShopGemListItem", prefabs.transform, 1, typeof(GiftShopExchangeListItem));
        GiftShopExchangeListItem gemItem = gemRow.GetComponent<GiftShopExchangeListItem>();
        OnClick(gemItem.button, gemItem, "OnClickBuy");
        Activate(gemItem.button.gameObject);
        Activate(gemRow);
        giftShop.gemTab.gemListItemPrefab = gemRow;
        Activate(Create("TotalGem", giftShop.gemTotalAmount.transform, typeof(TotalGemController)));
        Activate(giftShop.gemTab.gameObject);
        Activate(Create("GiftShopIconData", null, typeof(GiftShopIconData)));
        Holder(giftShop.gameObject);

        ClubhouseUIV2Controller clubhouse = Prefab(prefabs, typeof(ClubhouseUIV2Controller)).GetComponent<ClubhouseUIV2Controller>();
        OnClick(clubhouse.myClubBtn, clubhouse, "SwitchToMyClub");
        OnClick(clubhouse.topClubBtn, clubhouse, "SwitchToTopTab");
        OnClick(clubhouse.browseClubBtn, clubhouse, "SwitchToBrowseTab");
        OnClick(clubhouse.manageButtonGO.AddComponent<UnityEngine.UI.Button>(), clubhouse, "OnManageButtonClicked");
        ScreenButton(clubhouse, "leaveBtn", "OnLeaveButtonClicked");
        ScreenButton(clubhouse, "inviteBtn", "OnInviteButtonClicked");
        ScreenButton(clubhouse, "exitBtn", "OnExitButtonClicked");
        OnEndEdit(clubhouse.searchInputUI, clubhouse, "OnSearchEndEdit");
        clubhouse.inTheClubSnapshot = new UnityEngine.Audio.AudioMixerSnapshot();
        clubhouse.outTheClubSnapshot = new UnityEngine.Audio.AudioMixerSnapshot();
        clubhouse.ClubMemberEntryUIPrefab = Create("ClubMemberEntry", prefabs.transform, 1, typeof(ClubMemberEntryV2UI));
        Activate(clubhouse.ClubMemberEntryUIPrefab);
        clubhouse.ClubEntryUIPrefab = Row(prefabs, typeof(ClubEntryV2UI), "OnClicked");
        Activate(clubhouse.browseTabListRootNode);
        Holder(clubhouse.gameObject);

        ClubInfoUIController info = Prefab(prefabs, typeof(ClubInfoUIController)).GetComponent<ClubInfoUIController>();
        OnClick(info.joinBtn.AddComponent<UnityEngine.UI.Button>(), info, "OnJoinButtonClicked");
        ScreenButton(info, "exitBtn", "Hide");
        info.ClubMemberEntryUIPrefab = clubhouse.ClubMemberEntryUIPrefab;
        Holder(info.gameObject);

        ClubManageUIController manage = Prefab(prefabs, typeof(ClubManageUIController)).GetComponent<ClubManageUIController>();
        manage.mottoInputFieldUI.textComponent = manage.mottoTextUI;
        OnClick(manage.applyBtn, manage, "ApplyButtonClicked");
        OnClick(manage.leftArrowBtn, manage, "leftArrowClicked");
        OnClick(manage.rightArrowBtn, manage, "rightArrowClicked");
        OnClick(manage.clubTypeLeftArrowBtn, manage, "ClubTypeLeftArrowClicked");
        OnClick(manage.clubTypeRightArrowBtn, manage, "ClubTypeRightArrowClicked");
        ScreenButton(manage, "iconBtn", "ClubIconClicked");
        ScreenButton(manage, "exitBtn", "ExitButtonClicked");
        Holder(manage.gameObject);

        // its friends' lists are the invite manager's, beside it on the screen
        ClubInviteUIController invite = Prefab(prefabs, typeof(ClubInviteUIController), typeof(ClubInviteManager)).GetComponent<ClubInviteUIController>();
        ScreenButton(invite, "facebookLoginBtn", "OnFacebookLoginButtonClicked");
        ScreenButton(invite, "closeBtn", "OnCloseButtonClick");
        ClubInviteManager friends = invite.GetComponent<ClubInviteManager>();
        UnityEngine.Object.DestroyImmediate(friends.activeTab.gameObject);     // no tab is active until one is chosen
        friends.activeTab = null;
        foreach (ClubInviteTabController tab in new[] { friends.invitableTab, friends.inGameTab })
            tab.inviteButton = Create("inviteButton", tab.transform, typeof(Ixviro.V1_1.BetterButton)).GetComponent<Ixviro.V1_1.BetterButton>();
        Holder(invite.gameObject);

        // the club's chat beside its island
        ChatUIController chat = Create("ChatUI", null, 1, typeof(ChatUIController)).GetComponent<ChatUIController>();
        ScreenButton(chat, "sendBtn", "SendButtonClicked");
        chat.chatEntryPrefab.transform.SetParent(prefabs.transform, false);
        Activate(chat.gameObject);

        LoadLeaderboard(prefabs);
    }

    // The leaderboard event: the HUD button (rank and score), the board of ranks, the event's start and its reward.
    static void LoadLeaderboard(GameObject prefabs)
    {
        LeaderboardHudUINew hud = Prefab(prefabs, typeof(LeaderboardHudUINew)).GetComponent<LeaderboardHudUINew>();
        OnClick(hud.leaderboardHudButton, hud, "ButtonClicked");
        OnClick(hud.rsbHudButton, s_Game, "OnClickRedStarBooster");
        // a HUD button: made with the scene, so that the map's HUD state finds it
        Holder(hud.gameObject).instantiateOnStart = true;

        // the board: the player's rank and score, and a row for each player around that rank
        LeaderboardContainerUI board = Create("Leaderboard", null, 1, typeof(LeaderboardContainerUI), typeof(Ixviro.V1_1.EventStates), typeof(ProfilePageHelper)).GetComponent<LeaderboardContainerUI>();
        // its eu canvas stands before the camera, and passes touches on to the scroll view, whose rows take them
        board.transform.position = new Vector3(0f, 0f, 10f);
        LeaderboardRankView ranks = Create("rankView", board.panel.transform, 1, typeof(LeaderboardRankView), typeof(Ixviro.V1_0.euCanvas)).GetComponent<LeaderboardRankView>();
        ranks.maxNumRows = 25;
        ranks.GetComponent<Ixviro.V1_0.euCanvas>().clickBehavior = Ixviro.V1_0.euClickBehavior.PassThrough;
        ranks.GetComponent<Ixviro.V1_0.euCanvas>()._cam = ranks.GetComponent<Ixviro.V1_0.euCanvas>().camForLayout = Camera.main;     // it fills the scene camera's screen
        EuViewSize(ranks.scrollView, 100f, 100f);
        ranks.scrollView.renderNeighbor = (int)(100f / ranks.heightPercent);     // a page of rows, from the one at its top, is rendered
        ranks.mask.gameObject.AddComponent<MeshRenderer>();     // the canvas's skin mesh
        GameObject row = Create("LeaderboardRankRow", prefabs.transform, 1, typeof(LeaderboardRankRow), typeof(Ixviro.V1_0.euView), typeof(ProfilePageHelper));
        // a row opens that player's profile
        EuViewSize(row.GetComponent<Ixviro.V1_0.euView>(), 100f, ranks.heightPercent);
        row.GetComponent<Ixviro.V1_0.euView>().anchor.type = Ixviro.V1_0.euAnchorType.Top;     // the rows stand from the view's top down
        EuOnClicked(row.GetComponent<Ixviro.V1_0.euView>(), row.GetComponent<ProfilePageHelper>(), "ShowFriendProfileForLeaderboard");
        LeaderboardRankRow rowParts = row.GetComponent<LeaderboardRankRow>();
        rowParts.urlToImage.gameObject.AddComponent<QuadRenderer>();
        Activate(Create("quad", rowParts.urlToImage.transform, typeof(QuadNode)));
        Activate(row);
        ranks.rowTemplate = row;
        Activate(ranks.gameObject);
        var boardStates = board.GetComponent<Ixviro.V1_1.EventStates>();
        boardStates.states = new[] { State("hide", () => board.Hide()), State("show", () => { board.Show(); board.UpdateLeaderboard(); ranks.ShowRanks(null); }) };
        // its close button hides it through its states, as the HUD's button shows it
        GameObject close = Create("closeBtn", board.panel.transform, typeof(UnityEngine.UI.Button));
        OnClick(close.GetComponent<UnityEngine.UI.Button>(), boardStates, "ChangeStateTo", "hide");
        Activate(close);
        boardStates.transitions = new Ixviro.V1_1.EventStates.Transition[0];
        board.uiEventStates = boardStates;
        Activate(board.gameObject);
        s_Game.leaderboardEventStates = boardStates;
        NewUICompatibilityHelper.Inst.leaderboardES = boardStates;

        // the event's start, told once per event; at its end the board opens
        // (its cutscene's screens, each ended by the eu next button; its fourth tap, on "Exit", aborts to the board)
        LeaderboardEventStart start = Create("LeaderboardEventStart", null, 1, typeof(LeaderboardEventStart), typeof(Ixviro.V1_1.EventStates), typeof(Ixviro.V1_0.euCanvas)).GetComponent<LeaderboardEventStart>();
        start.transform.position = new Vector3(0f, 0f, 10f);
        start.GetComponent<Ixviro.V1_0.euCanvas>().clickBehavior = Ixviro.V1_0.euClickBehavior.PassThrough;
        start.cscene.screens = Enumerable.Range(0, 4).Select(i => new Cutscene.DialogScreen { name = "Idle" + i, characterActions = new Cutscene.CharacterAction[0], transition = new Cutscene.TransitionSettings() }).ToArray();
        Ixviro.V1_0.euView next = start.nextButton.AddComponent<Ixviro.V1_0.euView>();
        start.nextButton.AddComponent<MeshRenderer>();
        EuViewSize(next, 20f, 10f);
        EuOnClicked(next, start, "NextButtonClicked");
        Activate(start.nextButton);
        Activate(start.buttonText.gameObject);
        var startStates = start.eventStartStates = start.GetComponent<Ixviro.V1_1.EventStates>();
        startStates.states = new[] { State("hide", () => start.gameObject.SetActive(false)), State("show", () => { start.gameObject.SetActive(true); start.cscene.Show(); }),
            State("abort", () => { start.gameObject.SetActive(false); boardStates.ChangeStateTo("show"); }) };
        startStates.transitions = new Ixviro.V1_1.EventStates.Transition[0];
        startStates.currentState = "hide";
        NewUICompatibilityHelper.Inst.leaderboardEventStartES = startStates;

        // the reward of an ended event (ShowReward shows its panel), whose collect button hides it and pays the coins it holds
        LeaderboardRewardUI reward = Create("LeaderboardReward", null, 1, typeof(LeaderboardRewardUI), typeof(Ixviro.V1_1.EventStates)).GetComponent<LeaderboardRewardUI>();
        var rewardStates = reward.GetComponent<Ixviro.V1_1.EventStates>();
        rewardStates.states = new[] { State("hide", () => reward.panel.SetActive(false)), State("display", () => reward.panel.SetActive(true)) };
        rewardStates.transitions = new Ixviro.V1_1.EventStates.Transition[0];
        reward.rankText.transform.SetParent(reward.panel.transform, false);
        reward.rewardText.transform.SetParent(reward.panel.transform, false);
        GameObject collect = Create("collectBtn", reward.panel.transform, typeof(UnityEngine.UI.Button));
        collect.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { reward.panel.SetActive(false); LeaderboardEventPlayerDB.Inst.ApplyPendingReward(); });
        Activate(collect);
        Activate(reward.gameObject);
        NewUICompatibilityHelper.Inst.leaderboardRewardES = rewardStates;
    }

    // The HUD's map state shows the leaderboard event's HUD button (through the compatibility helper).
    static void LeaderboardHudOnMap(Ixviro.V1_1.EventStates.State map)
    {
        map.onEnter.Add(new Ixviro.V1_1.SerializedCall
        {
            target = new Ixviro.V1_1.ObjectByPath { obj = NewUICompatibilityHelper.Inst, componentName = "NewUICompatibilityHelper" },
            methodName = "ShowLeaderboardHudButton",
            args = new[] { new Ixviro.V1_1.SerializablePrimitive { type = Ixviro.V1_1.SerializablePrimitive.Type.Object } },     // no sender
        });
    }

    // An eu view that takes touches, its size in percent of its parent's width and height.
    static void EuViewSize(Ixviro.V1_0.euView view, float width, float height)
    {
        view.clickBehavior = Ixviro.V1_0.euClickBehavior.Clickable;
        view.size.width = new euWidth((int)Ixviro.V1_0.euSizeType.PercentParentWidth, width);
        view.size.height = new euHeight((int)Ixviro.V1_0.euSizeType.PercentParentHeight, height);
    }

    // An eu view's onClicked handler in a prefab: the method of a component there, which each copy keeps.
    static void EuOnClicked(Ixviro.V1_0.euView view, Component target, string method)
    {
        EuClickCall call = view.gameObject.AddComponent<EuClickCall>();
        call.target = target;
        call.method = method;
    }

    public class EuClickCall : MonoBehaviour
    {
        public Component target;
        public string method;

        void Awake()
        {
            GetComponent<Ixviro.V1_0.euView>().onClicked += sender => target.SendMessage(method, sender);
        }
    }

    // A state of a scene's EventStates, with what its entry does.
    static Ixviro.V1_1.EventStates.State State(string name, Action onEnter)
    {
        return new Ixviro.V1_1.EventStates.State { state = name, onEnter = new Ixviro.V1_1.EventCallback { calls = new Ixviro.V1_1.SerializedCall[] { onEnter } } };
    }

    // A list row's prefab: its component, and a button whose On Click calls that method of the row.
    static GameObject Row(GameObject prefabs, Type row, string method)
    {
        GameObject go = Create(row.Name, prefabs.transform, 1, row, typeof(UnityEngine.UI.Button));
        OnClick(go.GetComponent<UnityEngine.UI.Button>(), go.GetComponent(row), method);
        Activate(go);
        return go;
    }
}
