using Raltero.Api;
using Raltero.Utils;

public class StarterPackPurchase
{
    public static string price;

    private static StarterPackPurchase inst;
    public static StarterPackPurchase Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new StarterPackPurchase();
            }
            return inst;
        }
    }

    public void BuyStarterPack()
    {
        StarterPackCfg cfg = TripeaksGlobals.Inst.starterPackCfg;
        if (!RalteroApplication.Instance.BoostPurchasingAvailable || !IsIAPAvailable.Inst.isIAPAvailable)
        {
            UpdateMgr.Inst.StartSequence(TriPeaks.ShowNoIAP());
            StarterPackController.Inst.purchaseTapped = false;
            return;
        }

        RalteroApplication.Instance.PurchaseBoost(cfg.productID, "Starter Pack", StarterPackController.Inst.starterPackPanel.purchaseTexture, (AsyncCallResult<bool> res) =>
        {
            if ((bool)res)
            {
                GiveReward(cfg);
            }

            if (StarterPackController.Inst != null)
            {
                StarterPackController.Inst.purchaseTapped = false;
            }
        });
    }

    private void GiveReward(StarterPackCfg cfg)
    {
        StarterPackInventory inventory = StarterPackInventory.Inst;
        bool retriggered = inventory.retriggerd.Enabled;
        int coins = retriggered ? cfg.packageCoinReTriggeringBalance : cfg.packageCoinBalance;
        int wilds = retriggered ? cfg.packageWildReTriggeringCount : cfg.packageWildCount;

        inventory.purchased.Enabled = true;
        inventory.purchaseTimeString.Data = CurrentTime.Now().ToString();
        inventory.Flush();

        PlayerData.GetPlayerData().ChangeCoins(coins, new PlayerData.TokenAdjustInfo("tokens_purchased", cfg.productID, string.Empty, string.Empty));
        if (wilds > 0)
        {
            StoreInventory.Inst.ApplyWildDelta(wilds, AnalyticsConstants.Inventory.SOURCE_SPECIAL_OFFER, true);
        }
        if (cfg.alohaPoints > 0)
        {
            VIPManager.UpgradeVIPPoints(cfg.alohaPoints, "starterpack");
        }

        if (StarterPackController.Inst != null)
        {
            StarterPackController.Inst.Hide();
        }
    }
}
