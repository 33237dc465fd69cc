// The round's part of the first scene: the bottom bar and its buttons, boosters, upsells and the tutorial.
using UnityEngine;

public static partial class Program
{
    static void LoadRound()
    {
        GameObject hudBottom = Create("HudBottom", null, 2, typeof(HudBottomController));
        HudBottomController hud = s_HudBottom = hudBottom.GetComponent<HudBottomController>();
        TriPeaks triPeaks = s_Game;
        hud.moreCardsGrp.btn.onClick.AddListener(() => triPeaks.BuyMoreStockCards(null));
        hud.wildGrp = Create("wildGrp", hudBottom.transform, 1, typeof(InGameWildButtonController)).GetComponent<InGameWildButtonController>();
        Activate(hud.wildGrp.gameObject);
        Activate(hudBottom);
    }
}
