// The round's part of the first scene: the bottom bar and its buttons, boosters, upsells and the tutorial.
using System;
using UnityEngine;

public static partial class Program
{
    static void LoadRound()
    {
        TriPeaks triPeaks = s_Game;
        // the cards scene's two volcano cards, copies of the card prefab
        CachedCards cards = CachedCards.Inst;
        cards.volcanoCards = new Card[2];
        for (int i = 0; i < 2; i++)
        {
            cards.volcanoCards[i] = UnityEngine.Object.Instantiate(triPeaks.cardPrefab, cards.transform);
            cards.volcanoCards[i].autoInitialize = true;
            cards.volcanoCards[i].name = "volcanoCard";
        }

        // the bottom bar: each button with the handler the game has for it
        GameObject hudBottom = Create("HudBottom", null, 2, typeof(HudBottomController));
        HudBottomController hud = s_HudBottom = hudBottom.GetComponent<HudBottomController>();
        hud.moreCardsGrp.btn.onClick.AddListener(() => triPeaks.BuyMoreStockCards(null));
        OnClick(hud.undoGrp.btn, triPeaks, "Undo");
        OnClick(hud.endGameGrp.btn, triPeaks, "EndGame");
        // shown by the game: undo after a move, end game when the stock is out, volcano when its cards are dealt
        foreach (HudBottomController.ButtonGroup group in new HudBottomController.ButtonGroup[] { hud.undoGrp, hud.endGameGrp, hud.volcanoGrp })
            group.gameObject.SetActive(false);
        OnClick(hud.volcanoGrp.btn, triPeaks, "StartBuyVolcano");
        OnClick(hud.holdCardGrp.btn, hud.holdCardGrp, "OnButtonClicked");
        // the hold card's animator: its show and hide clips show and hide its button
        UnityEngine.Object.DestroyImmediate(hud.holdCardGrp.animator.gameObject);
        hud.holdCardGrp.animator = hud.holdCardGrp.gameObject.AddComponent<Animator>();
        hud.holdCardGrp.animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "HoldCard" };
        hud.holdCardGrp.animator.runtimeAnimatorController.childActivations.Add("holdCard_show", new System.Collections.Generic.KeyValuePair<string, bool>("btn", true));
        hud.holdCardGrp.animator.runtimeAnimatorController.childActivations.Add("holdCard_hide", new System.Collections.Generic.KeyValuePair<string, bool>("btn", false));
        ScreenButton(hud.wildGrp, "btn", "OnWildButtonClicked");
        Activate(hudBottom);

        // the upsells: power-ups (priced in coins), volcano cards and the red star booster (billing)
        var powers = TriPeaksUpsellPowerDialog.Inst;
        powers.powerTitles = new[] { "Show 'n' Tell", "Peek-a-Boo", "More Time", "Magic Eye", "Sneak Peek", "Add Time", "Sunshine", "Tourist Map", "Hook", "Dynamite Diffuser", "Wave Breaker", "Defroster" };
        powers.powerDescription = new[] { "Shows the cards under the top row.", "Deals cards that play on the open card.", "More time for the time star.", "Shows every face-down card.", "Peeks at the next stock card.", "Adds time to the star timer.", "Doubles your streak.", "Shows the traps.", "Hooks a card off the peaks.", "Defuses the dynamite.", "Breaks the waves.", "Thaws the frozen cards." };
        powers.powerPrices = new[] { 99, 99, 99, 199, 99, 99, 199, 99, 199, 99, 99, 99 };
        powers.powerTokenPrices = new[] { 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200, 210 };
        powers.useTokenPrice = true;
        GameObject upsells = Create("UpsellDialogs", null, typeof(TriPeaksUpsellVolcanoDialog), typeof(TriPeaksUpsellRedStarBoosterDialog));
        TriPeaksUpsellVolcanoDialog volcano = upsells.GetComponent<TriPeaksUpsellVolcanoDialog>();
        volcano.volcanoTitle = volcano.title = "Volcano Card";
        volcano.volcanoPrice = 99;
        TriPeaksUpsellRedStarBoosterDialog redStars = upsells.GetComponent<TriPeaksUpsellRedStarBoosterDialog>();
        redStars.rsbTitle = "rsb_dialog_title";
        redStars.rsbTutorialTitle = "rsb_dialog_tutorial_title";
        redStars.rsbDescription = redStars.rsbTutorialDescription = redStars.rsbAddonDescription = "rsb_dialog_msg";
        redStars.rsbPrice = "rsb_buy";
        redStars.rsbPriceErrorTitle = redStars.rsbPurchaseRecoveryTitle = "rsb_dialog_title";
        redStars.rsbPriceErrorDesc = redStars.rsbPurchaseRecoveryMsg = "rsb_price_error";
        Activate(upsells);
        GameObject upsell = Prefab(s_Prefabs, typeof(TriPeaksUpsellBoosterUIController));
        TriPeaksUpsellBoosterUIController upsellScreen = upsell.GetComponent<TriPeaksUpsellBoosterUIController>();
        OnClick(upsellScreen.buyBtn, upsellScreen, "BuyPowerUp");
        ScreenButton(upsellScreen, "closeBtn", "Hide");
        Holder(upsell);

        // the in-game boosters and the red star booster, loaded with the scene
        GameObject boosters = Prefab(s_Prefabs, typeof(BoosterHUD));
        BoosterHUD boosterHud = boosters.GetComponent<BoosterHUD>();
        boosterHud.boosterButtons = new PowerUp[3];
        for (int i = 0; i < 3; i++)
        {
            PowerUp button = boosterHud.boosterButtons[i] = Create("booster" + (i + 1), boosterHud.BoosterHUDGO.transform, typeof(UnityEngine.UI.Button), typeof(PowerUp)).GetComponent<PowerUp>();
            button.icons = BlankSprites(Enum.GetValues(typeof(PowerUp.PowerUpType)).Length);
            OnClick(button, button, "OnClickPowerUpButton");
            Activate(button.gameObject);
        }
        Holder(boosters).instantiateOnStart = true;
        GameObject redStar = Prefab(s_Prefabs, typeof(RedStarBooster));
        RedStarBooster redStarBooster = redStar.GetComponent<RedStarBooster>();
        OnClick(redStarBooster.rsbButtonGO.AddComponent<UnityEngine.UI.Button>(), redStarBooster, "OnButtonClicked");
        redStarBooster.showCfg.destroyAfterHide = false;      // kept in the scene: the leaderboard HUD hides and shows it again
        Holder(redStar).instantiateOnStart = true;

        // the tutorial's banner with its text, shown and hidden by its states, and the card indicators
        TriPeaksTutorial tutorial = TriPeaksTutorial.Inst;
        Wire(tutorial, 1);
        GameObject banner = tutorial.tutorialBannerPrefab.gameObject;
        tutorial.tutorialTextField.transform.SetParent(banner.transform, false);
        banner.SetActive(false);
        tutorial.tutorialEventStates.states = new[] { HudState("show", banner, null), HudState("hide", null, banner) };
        tutorial.greenIndicatorPrefab.transform.SetParent(s_Prefabs.transform, false);
        tutorial.redIndicatorPrefab.transform.SetParent(s_Prefabs.transform, false);
    }
}
