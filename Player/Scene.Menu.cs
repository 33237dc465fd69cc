// The Raltero menu's and the store's part of the first scene: profile, portraits, settings, Facebook, VIP, coin store, starter pack, offers.
using UnityEngine;

public static partial class Program
{
    static void LoadMenu()
    {
        GameObject prefabs = s_Prefabs;

        // the HUD bar: the menu button opens the Raltero menu, the buy button the coin store, the VIP button the VIP screen
        RalteroHud hud = Create("RalteroHud", null, 1, typeof(RalteroHud)).GetComponent<RalteroHud>();
        OnClick(hud.ralteroButton, hud, "OnRalteroButtonClick");
        OnClick(hud.buyButton, GameObject.Find("HUD").GetComponent<TriPeaksRalteroButtons>(), "ShowBuyTokensDialog");
        OnClick(hud.vipHudButton.AddComponent<UnityEngine.UI.Button>(), hud, "OnVIPHudButtonClick");
        Activate(hud.gameObject);

        // the scene's singletons the menu reads: club icons, the debug menu flag, portraits and the profile's data
        ClubIconData clubIcons = Create("ClubIconData", null, typeof(ClubIconData)).GetComponent<ClubIconData>();
        clubIcons.icons = new[] { new ClubIconData.ClubIcon { id = "1", sprite = NamedSprite("club_1") } };
        Activate(clubIcons.gameObject);
        GameObject debug = Create("TriPeaksDebug", null, typeof(TriPeaksDebug));
        debug.GetComponent<TriPeaksDebug>().tripeaks = s_Game;
        Activate(debug);
        PortraitCollectionData portraits = Create("PortraitCollectionData", null, 1, typeof(PortraitCollectionData)).GetComponent<PortraitCollectionData>();
        portraits.defaultSprite = NamedSprite(PortraitCollectionData.DefaultPicId);
        portraits.defaultSprites = new[] { portraits.defaultSprite, NamedSprite("default_2"), NamedSprite("default_3") };
        portraits.portraitSprites = new[] { NamedSprite("portrait_first_game"), NamedSprite("portrait_level_1"), NamedSprite("portrait_level_3") };
        Activate(portraits.gameObject);
        ProfilePageData profile = Create("ProfilePageData", null, 1, typeof(ProfilePageData)).GetComponent<ProfilePageData>();
        profile.defaultSprite = portraits.defaultSprite;
        profile.pics = new[] { new ProfilePageData.ProfilePic { id = PortraitCollectionData.DefaultPicId, sprite = portraits.defaultSprite } };
        Activate(profile.gameObject);
        Activate(Create("PortraitCollectionTracker", null, typeof(PortraitCollectionTracker)));

        // (the leaderboard's row of the player, which the menu updates after a change, is set when the ranks are shown)
        UnityEngine.Object.DestroyImmediate(s_Game.leaderboardRankView.currentPlayerRank);
        s_Game.leaderboardRankView.currentPlayerRank = null;

        // the Raltero menu: profile (portrait, name), settings (sound, home, feedback, Facebook) and its close button
        RalteroMenuUIController menu = Prefab(prefabs, typeof(RalteroMenuUIController)).GetComponent<RalteroMenuUIController>();
        Portrait(menu.protraitBtnRoot.transform);
        OnClick(menu.portraitBtn, menu, "OnClickPortraitButton");
        OnClick(menu.soundBtn, menu, "OnClickSoundButton");
        menu.soundOnGO.AddComponent<UnityEngine.UI.Text>().text = "Sound On";
        menu.soundOffGO.AddComponent<UnityEngine.UI.Text>().text = "Sound Off";
        OnClick(menu.exitBtn, menu, "OnClickHomeButton");
        OnClick(menu.fbBtn, menu, "OnClickFBButton");
        OnClick(menu.socialBtn, menu, "OnClickSocialButton");
        OnClick(menu.editNameGO.AddComponent<UnityEngine.UI.Button>(), menu, "OnPlayerNameEditButtonClicked");
        menu.nameInputField.textComponent = Create("nameText", menu.nameInputField.transform, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
        menu.nameInputField.textComponent.font = new Font();
        Activate(menu.nameInputField.textComponent.gameObject);
        OnEndEdit(menu.nameInputField, menu, "DoEditPlayerName");
        ScreenButton(menu, "feedbackBtn", "OnFeedbackButtonClicked");
        ScreenButton(menu, "closeBtn", "Hide");
        Holder(menu.gameObject);

        // the portrait collection: its pages of portraits (one a goal, shown when complete), the chosen one set as the player's
        PortraitCollectionUIController collection = Prefab(prefabs, typeof(PortraitCollectionUIController)).GetComponent<PortraitCollectionUIController>();
        PortraitItem portraitItem = Create("PortraitItem", prefabs.transform, 1, typeof(PortraitItem)).GetComponent<PortraitItem>();
        OnClick(portraitItem.button, portraitItem, "OnClick");
        Activate(Create("PortraitIcon", portraitItem.portraitIconPI.transform, 1, typeof(PortraitIcon)));
        Activate(portraitItem.gameObject);
        collection.portraitItemPrefab = portraitItem.gameObject;
        CollectionGiftItem gift = Create("CollectionGiftItem", prefabs.transform, 1, typeof(CollectionGiftItem)).GetComponent<CollectionGiftItem>();
        Activate(gift.gameObject);
        collection.collectionGiftPrefab = gift.gameObject;
        Portrait(collection.userPortraitPI.transform);
        foreach (GameObject page in new[] { collection.leftPageContainer, collection.rightPageContainer, collection.leftDataContainer, collection.rightDataContainer })
            Activate(page);
        OnClick(collection.setPortraitBtn.AddComponent<UnityEngine.UI.Button>(), collection, "OnSetPortraitClicked");
        OnClick(collection.fbResetBtn, collection, "OnFbResetButtonClicked");
        OnClick(collection.pageLeftBtn, collection, "NextPage");
        OnClick(collection.pageRightBtn, collection, "PreviousPage");
        ScreenButton(collection, "closeBtn", "OnClickCloseButton");
        Holder(collection.gameObject);

        // VIP: its entry set up once the player is synced (the main controller is the initialization's child), its FTUE
        // and progression, the VIP screen (level, points, benefits, time left), its overview of the levels (and FAQ), its
        // activation and pass purchase screens
        // (the VIP screen hides the HUD's buttons, the world selector's among them: it stands in the world's part of the scene)
        GameObject vip = Create("VIPInitialization", null, typeof(VIPInitialization));
        Activate(Create("VIPMainController", vip.transform, 1, typeof(VIPMainController)));
        vip.transform.GetChild(0).gameObject.SetActive(false);
        Activate(vip);
        Activate(Create("VIPFtueController", null, typeof(VIPFtueController)));
        Activate(Create("VIPProgressionController", null, typeof(VIPProgressionController)));
        VIPMainUIController vipMain = Prefab(prefabs, typeof(VIPMainUIController), typeof(VIPMainSceneController)).GetComponent<VIPMainUIController>();
        vipMain.animator = vipMain.panel.AddComponent<Animator>();
        VIPMainBenefitItemCtrl benefit = Create("VIPMainBenefitItem", prefabs.transform, 1, typeof(VIPMainBenefitItemCtrl)).GetComponent<VIPMainBenefitItemCtrl>();
        Activate(benefit.gameObject);
        vipMain.benefitsController.benefitsItemPrefab = benefit.gameObject;
        var rainbowAnimations = new RuntimeAnimatorController { name = "Rainbow" };
        rainbowAnimations.exitTransitions.Add(string.Empty, "Idle");
        foreach (GameObject meter in new[] { vipMain.mainRainbowMeterPrefab, vipMain.GetComponent<VIPMainSceneController>().rainbowMeterObj })
        {
            GameObject rainbow = Create("Rainbow", meter.transform, 1, typeof(Animator), typeof(VIPRainbowController));
            rainbow.GetComponent<Animator>().runtimeAnimatorController = rainbowAnimations;
            VIPRainbowController rainbowController = rainbow.GetComponent<VIPRainbowController>();
            foreach (GameObject badge in new[] { rainbowController.currLevelVIPBadge, rainbowController.nextLevelVIPBadge })
                Activate(Create("Badge", badge.transform, 1, typeof(VIPBadgeItemCtrl)));
            Activate(rainbow);
            Activate(meter);
        }
        Activate(Create("Kahuna", vipMain.GetComponent<VIPMainSceneController>().kahunaObj.transform, typeof(Animator)));
        Activate(Create("timer", vipMain.panel.transform, 1, typeof(VIPTimerController)));
        OnClick(vipMain.exitButton, vipMain, "OnExitButtonClick");
        OnClick(vipMain.timerButton, vipMain, "OnActivationButtonClick");
        OnClick(vipMain.buyButton, vipMain, "OnActivationButtonClick");
        OnClick(vipMain.moreInfoButton, vipMain, "OnOverviewButtonClick");
        Holder(vipMain.gameObject);
        VIPOverviewUIController overview = Prefab(prefabs, typeof(VIPOverviewUIController)).GetComponent<VIPOverviewUIController>();
        VIPOverviewListItemCtrl levelItem = Create("VIPOverviewListItem", prefabs.transform, typeof(VIPOverviewListItemCtrl)).GetComponent<VIPOverviewListItemCtrl>();
        levelItem.benefitItemPrefab = benefit.gameObject;
        Activate(Create("Badge", levelItem.vipBadge.transform, 1, typeof(VIPBadgeItemCtrl)));
        Activate(levelItem.vipBadge);
        Activate(Create("Badge", levelItem.badgePI, typeof(Animator)));
        Activate(levelItem.basicBenefits);
        Activate(levelItem.premiumBenefits);
        Activate(levelItem.gameObject);
        overview.overviewController.listItemPrefab = levelItem.gameObject;
        GameObject faq = Create("VIPFaqListItem", prefabs.transform, 1, typeof(VIPFaqListItemController));
        Activate(faq);
        overview.overviewController.faqPrefab = faq;
        Activate(overview.overviewController.scrollContentObj);
        ScreenButton(overview, "exitBtn", "OnExitClick");
        Holder(overview.gameObject);
        Activate(Create("VIPActivationPurchaseCtrl", null, typeof(VIPActivationPurchaseCtrl)));
        VIPActivationUIController activation = Prefab(prefabs, typeof(VIPActivationUIController)).GetComponent<VIPActivationUIController>();
        VIPActivationItemCtrl pass = Create("VIPActivationItem", prefabs.transform, 1, typeof(VIPActivationItemCtrl)).GetComponent<VIPActivationItemCtrl>();
        OnClick(pass.useButton, pass, "OnActivateButtonClick");
        pass.costTextObj.AddComponent<RectTransform>();
        Activate(pass.gameObject);
        activation.activationController.activationItemPrefab = pass.gameObject;
        Activate(activation.activationController.scrollContentObj);
        activation.activationController.remainingTimerText.material = new Material((Shader)null) { name = "UI" };
        ScreenButton(activation, "exitBtn", "OnClickExit");
        Holder(activation.gameObject);
        VIPPurchaseUIController purchase = Prefab(prefabs, typeof(VIPPurchaseUIController)).GetComponent<VIPPurchaseUIController>();
        ScreenButton(purchase, "closeBtn", "OnClickClose");
        Holder(purchase.gameObject);

        // the coin store, its panels hidden until shown
        CoinsPurchaseUI coins = Create("CoinsPurchaseUI", null, 2, typeof(CoinsPurchaseUI)).GetComponent<CoinsPurchaseUI>();
        coins.storeV1.gameObject.SetActive(false);
        coins.storeV2.gameObject.SetActive(false);
        Activate(coins.gameObject);

        // the starter pack: its HUD button, shown on the map (the results' Exit leads there) while the offer holds (its
        // heartbeat hides it in a level and once bought), and its dialog
        StarterPackButtonController starterButton = Create("StarterPackButton", null, 1, typeof(StarterPackButtonController)).GetComponent<StarterPackButtonController>();
        OnClick(starterButton.starterPackButton.AddComponent<UnityEngine.UI.Button>(), starterButton, "OnClick");
        Activate(starterButton.starterPackButton);
        starterButton.heartbeat.onHeartbeatCallback = new Ixviro.V1_1.EventCallback { calls = new[] { Call(starterButton, "OnHeartbeat") } };
        starterButton.panel.SetActive(true);
        OnClick(prefabs.transform.Find("TriPeaksResults").GetComponent<TriPeaksResults>().exitBtn, starterButton, "Show");
        Activate(starterButton.gameObject);
        StarterPackController starterPack = Create("StarterPack", null, 1, typeof(Canvas), typeof(StarterPackController)).GetComponent<StarterPackController>();
        ScreenButton(starterPack, "purchaseBtn", "OnPurchaseButtonClick");
        ScreenButton(starterPack, "closeBtn", "OnCloseButtonClick");
        Activate(starterPack.gameObject);

        // special offers: the three offers popup an offer campaign shows (one panel without VIP, one with), its HUD
        // button with the campaign's time left, and the offers' purchase handler
        Activate(Create("ThreeOffersPopupPurchase", null, typeof(ThreeOffersPopupPurchase)));
        ThreeOffersPopupUIController offers = Prefab(prefabs, typeof(ThreeOffersPopupUIController)).GetComponent<ThreeOffersPopupUIController>();
        foreach (GameObject offersPanel in new[] { offers.panelV1, offers.panelV2 })
        {
            offersPanel.AddComponent<Animator>();
            ThreeOffersPopupPanel panel = offersPanel.AddComponent<ThreeOffersPopupPanel>();
            Wire(panel, 1);
            panel.threeOffersItems = new ThreeOffersItem[3];
            for (int i = 0; i < panel.threeOffersItems.Length; i++)
            {
                ThreeOffersItem item = panel.threeOffersItems[i] = Create("offer" + (i + 1), offersPanel.transform, 1, typeof(UnityEngine.UI.Button), typeof(ThreeOffersItem)).GetComponent<ThreeOffersItem>();
                OnClick(item.GetComponent<UnityEngine.UI.Button>(), item, "Purchase");
                Activate(item.gameObject);
            }
            GameObject close = Create("closeBtn", offersPanel.transform, typeof(UnityEngine.UI.Button));
            OnClick(close.GetComponent<UnityEngine.UI.Button>(), offers, "OnCloseButtonClick");
            Activate(close);
        }
        offers.panel.SetActive(true);
        Holder(offers.gameObject);
        ThreeOffersPopupButtonController offersButton = Create("ThreeOffersPopupButton", null, 1, typeof(ThreeOffersPopupButtonController), typeof(UnityEngine.UI.Button)).GetComponent<ThreeOffersPopupButtonController>();
        OnClick(offersButton.GetComponent<UnityEngine.UI.Button>(), offersButton, "OnClick");
        Activate(offersButton.gameObject);
    }

    // A portrait slot: its portrait controller, whose icon stands under it.
    static void Portrait(Transform root)
    {
        UserPortraitUIController portrait = Create("UserPortrait", root, 1, typeof(UserPortraitUIController)).GetComponent<UserPortraitUIController>();
        GameObject icon = Create("PortraitIcon", portrait.portraitIconPI.transform, 1, typeof(PortraitIcon));
        Activate(icon);
        Activate(portrait.portraitIconPI);
        Activate(portrait.gameObject);
    }

    // A serialized call of the scene: that method of the component, without arguments.
    static Ixviro.V1_1.SerializedCall Call(Component target, string method)
    {
        return new Ixviro.V1_1.SerializedCall
        {
            target = new Ixviro.V1_1.ObjectByPath { obj = target, componentName = target.GetType().Name },
            methodName = method,
            args = new Ixviro.V1_1.SerializablePrimitive[0],
        };
    }

    static Sprite NamedSprite(string name)
    {
        Sprite sprite = BlankSprites(1)[0];
        sprite.name = name;
        return sprite;
    }

    // An input field's On End Edit entry in a prefab: the method of a component there, which each copy keeps.
    static void OnEndEdit(UnityEngine.UI.InputField field, Component target, string method)
    {
        OnEndEditCall call = field.gameObject.AddComponent<OnEndEditCall>();
        call.target = target;
        call.method = method;
    }

    public class OnEndEditCall : MonoBehaviour
    {
        public Component target;
        public string method;

        void Awake()
        {
            GetComponent<UnityEngine.UI.InputField>().onEndEdit.AddListener(text => target.SendMessage(method));
        }
    }
}
