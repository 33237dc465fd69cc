/*
 * Sells and grants the red star booster for the current leaderboard event in one of four ways: a
 * store purchase, a coin charge, a free first use, or an owned inventory item. BuyRedStarBooster
 * is a coroutine that picks the case and, when a paid price is needed, fetches it through
 * DoUpdatePrice. It then shows a confirmation dialog and starts the platform boost purchase. Store
 * purchases that the IAP manager reports as pending are granted in ProcessPendingPurchases, which
 * runs on TripeaksIAPManager.onShouldHandlePendingPurchases and ends with a VIP points dialog.
 * rsbPrice is shared state: the price lookup writes it, and the dialog and the spend tracking read
 * it.
 */
using System.Collections;

public class TriPeaksUpsellRedStarBoosterDialog : Ixviro.V1_0.Dispatcher
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no instance is alive.
    /// </summary>
    public static TriPeaksUpsellRedStarBoosterDialog Inst;
    public string rsbTitle;
    public string rsbTutorialTitle;
    public string rsbDescription;
    public string rsbTutorialDescription;
    public string rsbAddonDescription;
    /// <summary>
    /// Price text shown on the confirm button. DoUpdatePrice fills it with the store price or a
    /// token price, and BuyRedStarBooster sets it to FREE or USE for the free cases. The purchase
    /// callback parses it back into cents for spend tracking.
    /// </summary>
    public string rsbPrice;
    public string rsbPriceErrorTitle;
    public string rsbPriceErrorDesc;
    public string rsbPurchaseRecoveryTitle;
    public string rsbPurchaseRecoveryMsg;
    /// <summary>
    /// Coins charged when useTokenPrice is set; DoUpdatePrice also shows it, abbreviated, as the
    /// price text.
    /// </summary>
    public int rsbTokenPrice;
    public int rsbTokenSmartPrice;
    /// <summary>
    /// When set, BuyRedStarBooster charges coins through rsbTokenPrice instead of showing the
    /// dialog and starting a store purchase.
    /// </summary>
    public bool useTokenPrice;
    public UnityEngine.Texture2D boostConfirmTexture;

    /// <summary>
    /// Raised only from a successful store purchase callback in BuyRedStarBooster, with the cents
    /// parsed from rsbPrice.
    /// </summary>
    public event Delegates.ActionWithReturn<int, int> onRsbPurchased;

    /// <summary>
    /// VIP points per purchase. The confirmation dialog shows this value times the purchase count,
    /// e.g. 3 × 90 = 270 with the default.
    /// </summary>
    public int alohaPoints = 90;



    /// <summary>
    /// Registers the singleton and subscribes to pending purchase notifications; OnDestroy undoes
    /// both, so a destroyed dialog gets no callbacks.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Inst = this;
        TripeaksIAPManager.onShouldHandlePendingPurchases += this.ProcessPendingPurchases;
    }

    private void OnDestroy()
    {
        Inst = null;
        TripeaksIAPManager.onShouldHandlePendingPurchases -= this.ProcessPendingPurchases;
    }

    /// <summary>
    /// Grants each pending purchase tagged redstar. Each new transaction adds booster time to the
    /// current event, is sent to analytics and recorded with the IAP sync layer, and is then
    /// consumed. Transactions the sync layer rejects as not new are only consumed, so a purchase
    /// reported twice is granted once. The count of granted purchases drives the VIP confirmation
    /// at the end.
    /// </summary>
    private void ProcessPendingPurchases() 
    {
        var purchases = TripeaksIAPManager.GetPendingPurchases("redstar");
        if (purchases == null || purchases.Count == 0)
            return;

        int numSuccess = 0;
        foreach(Raltero.Api.IPlatformPurchase purchase in purchases)
        {
            // ignore already processed purchases.
            if (!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(purchase.TransactionId))
            {
                // A purchase with no transaction id is skipped without being consumed.
                if (!string.IsNullOrEmpty(purchase.TransactionId))
                    TripeaksIAPManager.ConsumePurchase(purchase);
                continue;
            }

            // apply RSB to LEvent

            LeaderboardEventPlayerData lbPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
            // With no current event, the booster cannot be applied, so it is flagged through
            // PurchaseRecovery.RecoverRsb. BuyRedStarBooster checks
            // PurchaseRecovery.CheckAndClearRsb first and shows a recovery alert when that returns
            // true.
            if (lbPlayerData != null)
            {
                lbPlayerData.AddRedStarBoosterTime();
            }
            else
            {
                TPL.IAPWarn(purchase.ProductId, "could not give rsb bc no event", string.Empty, purchase.TransactionId);
                PurchaseRecovery.RecoverRsb();        
            }

            TripeaksAnalyticsV2.SendPurchaseEvent("redstarbooster", purchase.ProductId, 1, purchase.TransactionId);

            // Local that shadows the field. It stays zero unless VIP is available, so non-VIP
            // transactions record no points.
            int alohaPoints = 0;
            if (VIPManager.IsVIPAvailable())
            {
                alohaPoints = this.alohaPoints;
            }

            // Recorded with the configured price in cents and the points above before the purchase
            // is consumed.
            TripeaksIAPSyncNamespace.Inst.AddTransaction(
                purchase.TransactionId,
                purchase.ProductId,
                RedStarBoosterConfig.Inst.cents, 0, 0,
                null, null, null, alohaPoints);
            TripeaksIAPManager.ConsumePurchase(purchase);
            numSuccess++;
        }

        ShowPurchaseConfirmation(numSuccess);
    }

    /// <summary>
    /// Carries a result out of coroutines, which cannot return values. DoUpdatePrice sets success,
    /// and the caller reads it after the sequence finishes.
    /// </summary>
    public class Result
    {
        public bool success;
    }

    /// <summary>
    /// Fills rsbPrice. In store mode it waits one frame at a time for the store service, for
    /// RedStarBooster.Inst and for TripeaksIAPManager.CanGetProduct, then requests the prefixed
    /// product and waits for the callback. success is set to false when no product comes back. In
    /// token mode it only formats the token price and leaves success as it was.
    /// </summary>
    private IEnumerator DoUpdatePrice(Result getPriceResult)
    {
        if (!useTokenPrice)
        {
            Raltero.Api.IStoreService store = Raltero.Api.RalteroApplication.Instance.GetService<Raltero.Api.IStoreService>();
            // None of these waits has a timeout; the coroutine keeps yielding until each
            // dependency appears.
            while (store == null)
            {
                yield return null;
                store = Raltero.Api.RalteroApplication.Instance.GetService<Raltero.Api.IStoreService>();
            }

            Raltero.Api.IRalteroProduct product = null;
            bool isDone = false;

            while (RedStarBooster.Inst == null)
            {
                yield return null;
            }

            // The store product id is the platform boost prefix plus the configured id, while
            // PurchaseBoost later receives the id without the prefix.
            string productId = TriPeaksRalteroApp.GetBoostPrefixId() + TripeaksGlobals.Inst.redstarCfg.rsbProductId;
            RedStarBooster.Log($"Attempt to use IStoreService to update price for product ID: {productId}");

            while (!TripeaksIAPManager.CanGetProduct)
            {
                yield return null;
            }

            TripeaksIAPManager.GetProduct(store, productId, (result) =>
            {
                isDone = true;
                if (result.HasResult)
                {
                    product = result.Result;
                }
            });

            // The callback sets isDone whether or not a product came back, so this loop also ends
            // on failure.
            while (!isDone)
            {
                yield return null;
            }

            if (product == null)
            {
                getPriceResult.success = false;
                RedStarBooster.Log($"No price found matching product ID: {productId}", 2);
                yield break;
            }

            // If we've made it this far, we have the product and everything we need to use it.
            // Let's update the price.

            Raltero.Api.IPlatformProduct platformProduct = product.PlatformProduct;

            // A product with no platform product still reports success and keeps the earlier
            // rsbPrice text.
            if (platformProduct != null)
            {
                this.rsbPrice = PriceHelper.GetPriceTextFromProduct(platformProduct);
                RedStarBooster.Log($"Price found for product ID: {productId}, price: {this.rsbPrice}");
            }

            getPriceResult.success = true;
        }
        else
        {
            // Token prices are shown as the [[tok]] marker followed by the abbreviated amount.
            this.rsbPrice = "[[tok]]" + SmartMoney.AbbreviatePrice(this.rsbTokenPrice);
        }
    }

    /// <summary>
    /// Runs the whole flow for the booster button, in this order: recovered purchase alert, event
    /// check, description text, price source, price failure exit, then either a coin charge or the
    /// dialog and purchase. The first use is free and sets the tutorial flag. An owned inventory
    /// item is spent instead of buying. Otherwise a store purchase is started and awaited until its
    /// callback reports success or cancel.
    /// </summary>
    public IEnumerator BuyRedStarBooster()
    {
        if (PurchaseRecovery.CheckAndClearRsb())
        {
            GenericDialog.Inst.Alert(this.rsbPurchaseRecoveryTitle, this.rsbPurchaseRecoveryMsg, "OK");
            RedStarBooster.Log("Red Star Booster purchase recovered upon clicking RSB Button.");
            yield break;
        }

        // With no current event there is nothing to boost, so the flow ends without a message.
        LeaderboardEventPlayerData leaderboardPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
        if (leaderboardPlayerData == null)
        {
            yield break;
        }

        // Set up main strings
        RedStarBoosterConfig rsbConfig = TripeaksGlobals.Inst.redstarCfg;

        bool rsbActive = leaderboardPlayerData.IsRedStarBoosterActive();

        // The configured duration is in minutes; 60 or more is shown in whole hours by integer
        // division. For example, 45 stays 45 minutes, 90 shows 1 hour and 120 shows 2 hours.
        int durationTime = rsbConfig.rsbDuration;
        string durationText = "minutes";
        if (rsbConfig.rsbDuration > 59)
        {
            durationTime = rsbConfig.rsbDuration / 60;
            if (rsbConfig.rsbDuration > 119)
            {
                durationText = "hours";
            }
            else
            {
                durationText = "hour";
            }
        }

        // rsbDescription is a format string: {0} gets the multiplier, such as 2x, and {1} gets the
        // duration, such as 2 hours.
        string descriptionText = string.Format(Text.Inst.TranslateIfContains(this.rsbDescription), rsbConfig.rsbMultiplier + "x", durationTime + " " + Text.Inst.TranslateIfContains(durationText));

        // Is this the user's first time playing RSB? //
        PlayerData pData = PlayerData.GetPlayerData();
        var getPriceResult = new Result();
        bool freebee = false;
        bool isUseInventory = false;

        // A first-time player gets the tutorial text and a free booster; the tutorial flag is set
        // only after they confirm.
        if (!pData.redStarBoosterTutorial)
        {
            freebee = true;
            descriptionText = string.Format(Text.Inst.TranslateIfContains(this.rsbTutorialDescription), rsbConfig.rsbMultiplier + "x", durationTime + " " + Text.Inst.TranslateIfContains(durationText));
            this.rsbPrice = "FREE";
            getPriceResult.success = true;
        }
        else if (StoreInventory.Inst.GetRsbCount() > 0)
        { 
            isUseInventory = true;
            freebee = true;
            descriptionText = string.Format(Text.Inst.TranslateIfContains(this.rsbTutorialDescription), rsbConfig.rsbMultiplier + "x", durationTime + " " + Text.Inst.TranslateIfContains(durationText));
            this.rsbPrice = "USE";
            getPriceResult.success = true;
        }
        else if (rsbActive)
        {
            descriptionText = string.Format(Text.Inst.TranslateIfContains(this.rsbAddonDescription), rsbConfig.rsbMultiplier + "x", durationTime + " " + Text.Inst.TranslateIfContains(durationText));

            using (new Raltero.Core.ActivityIndicator())
            {
                yield return UpdateMgr.Inst.StartSequence(DoUpdatePrice(getPriceResult));
            }
        }
        else
        {
            using (new Raltero.Core.ActivityIndicator())
            {
                yield return UpdateMgr.Inst.StartSequence(DoUpdatePrice(getPriceResult));
            }
        }

        // If attempts to get the price fail, let the user know and exit gracefully.
        if (!getPriceResult.success || string.IsNullOrEmpty(this.rsbPrice))
        {
            // Shown both when the lookup fails and when rsbPrice is still empty after a lookup
            // that reported success.
            GenericDialog.Inst.Alert(this.rsbPriceErrorTitle, this.rsbPriceErrorDesc, "OK");
            TripeaksAnalyticsV2.SendUIEvent("red_star_booster_dialog", "getprice_failed");
            yield break;
        }

        // Token mode charges the coins at once, with no dialog or store purchase, and this method
        // adds no booster time on that path.
        if (useTokenPrice)
        {
            long cost = this.rsbTokenPrice;
            if (!TriPeaks.Inst.UserCanWager(cost, "rsb"))
            {
                yield break;
            }

            PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(-cost);
        }
        else
        {
            // Yes, we are going to ask for money!
            euInput.ignoreAllInputs = true;
            // Input stays blocked while the dialog is up; the dialog callback turns it back on.
            bool dialogResult = false;

            // The free cases, first use and inventory, title the dialog with the tutorial button
            // text.
            string title = (!freebee) ? this.rsbTitle : RedStarBooster.Inst.rsbTutorialBtnText;
            var purchaseCoro = GenericDialog.Inst.Confirm(title, descriptionText, rsbPrice, string.Empty, (res) => { dialogResult = res; euInput.ignoreAllInputs = false; },
                true);

            TripeaksAnalyticsV2.SendUIEvent("red_star_booster_dialog", "show");
            while (!purchaseCoro.IsDone)
            {
                yield return null;
            }

            if (!dialogResult)
            {
                TripeaksAnalyticsV2.SendUIEvent("red_star_booster_dialog", "no_clicked");
                yield break;
            }

            // ok, we will see if this should get applied to event , or, just be cleared out anyways.
            if (!pData.redStarBoosterTutorial)
            {
                // First use adds booster time as soon as the player confirms; the branch further
                // down only marks the tutorial done.
                TripeaksAnalyticsV2.SendUIEvent("red_star_booster_dialog", "free_clicked");

                LeaderboardEventPlayerData lbPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
                if (lbPlayerData != null)
                {
                    lbPlayerData.AddRedStarBoosterTime();
                }

            }
            else
                TripeaksAnalyticsV2.SendUIEvent("red_star_booster_dialog", "buy_clicked");

            // This check comes after confirmation, so the free and inventory cases also stop here
            // with the no-IAP screen when store purchasing is unavailable.
            if (!Raltero.Api.RalteroApplication.Instance.BoostPurchasingAvailable || !IsIAPAvailable.Inst.isIAPAvailable)
            {
                yield return WaitTimer.Wait(0.2f);
                yield return UpdateMgr.Inst.StartSequence(null, TriPeaks.ShowNoIAP());
                yield break;
            }

            bool confirmed = false;
            bool canceled = false;

            // Just in case. It's not good to show UI panels and IAP popups simultaneously!
            yield return WaitTimer.Wait(0.2f);

            string productIdNoPrefix = TripeaksGlobals.Inst.redstarCfg.rsbProductId;
            string productId = TriPeaksRalteroApp.GetBoostPrefixId() + productIdNoPrefix;

            // setting this value does not persist but is only a memory thing, an indicator of whether RSB has been used this
            // particular session (since we always reload game when coming back from background). therefore
            // failing to purchase /consume or whatever should get caught on pending store recovery.
            // and honestly...this check will really only be doing anything if the save hasnt happened yet, so, pretty rock solid.
            if (!pData.redStarBoosterTutorial)
            {
                // confirmed is read only by the wait loop in the store branch below.
                confirmed = true;

                // The flag is saved and posted right away; once it is set, later taps skip the
                // free branch.
                pData.redStarBoosterTutorial = true;
                PlayerData.Save();
                PlayerNetwork.Inst.Post(null, true, true, true);
            }
            else if (isUseInventory)
            {
                // apply RST directly and add time
                StoreInventory.Inst.ApplyRsbDelta(-1);

                LeaderboardEventPlayerData lbPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
                if (lbPlayerData != null)
                {
                    lbPlayerData.AddRedStarBoosterTime();
                }
            }
            else
            {
                PurchaseRecovery.ignoreCallback = productId; //do nothing for iap updates that match this
                RedStarBooster.Log($"Initiating Boost purchase with product ID: {productId}");
                // PurchaseBoost gets the id without the prefix. On success the callback triggers
                // DIPS, adds the parsed cents to total spend and raises onRsbPurchased; this
                // branch adds no booster time itself.
                Raltero.Api.RalteroApplication.Instance.PurchaseBoost(productIdNoPrefix, this.rsbTitle, boostConfirmTexture, (res) =>
                {
                    if ((bool)res)
                    {
                        confirmed = true;

                        DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, "redstarbooster");

                        RedStarBooster.Log($"Successful Boost purchase with product ID: {productId}");
                        if (!useTokenPrice)
                        {
                            int cents = PriceHelper.GetPriceInCentsFromText(rsbPrice);
                            TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(cents);

                            if (onRsbPurchased != null)
                                onRsbPurchased(cents);
                        }
                    }
                    else
                    {
                        canceled = true;
                        DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, "redstarbooster");
                        RedStarBooster.Log($"Unsuccessful Boost purchase with product ID: {productId}");
                    }
                });

                // This wait has no timeout; it ends only when the callback sets one of the two
                // flags.
                while (!confirmed && !canceled)
                {
                    yield return null;
                }
            }

        }
    }


    /// <summary>
    /// When at least one purchase was granted and VIP is available, it calls UpgradeVIPPoints once
    /// and shows the VIP dialog with the count and alohaPoints times the count; otherwise it does
    /// nothing.
    /// </summary>
    private void ShowPurchaseConfirmation(int amnt)
    {
        if (amnt > 0)
        {
            if (VIPManager.IsVIPAvailable())
            {
                VIPManager.UpgradeVIPPoints(alohaPoints, "redstarbooster");
                VIPPurchaseUIController.LoadAndCall(delegate (VIPPurchaseUIController Inst)
                {
                    Inst.InitializeAndShow(0, 0, amnt, null, alohaPoints * amnt);
                }, false, true);
            }
        }
    }
}
