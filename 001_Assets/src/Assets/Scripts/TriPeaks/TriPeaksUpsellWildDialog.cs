/*
 * Sells wild cards, either for coins or through a platform boost purchase, and credits pending
 * store purchases. BuyWild starts the purchase and then polls waitingForPurchaseCompleteEvent
 * every frame. ProcessPendingPurchases runs on the IAP manager's pending purchase notification; it
 * clears that flag and marks the shared pendingResult as a success, which ends the wait. A pending
 * purchase that arrives while no buy is in progress goes to inventory as recovered.
 */
using System.Collections;
using UnityEngine;

public class TriPeaksUpsellWildDialog : MonoBehaviour
{
    public static TriPeaksUpsellWildDialog Inst;

    public string wildTitle;
    public string wildDescription;
    public int wildPrice;
    public int wildTokenPrice;
    public int wildTokenSmartPrice;
    public bool useTokenPrice;
    public bool isWild;
    public Texture2D purchaseImage;

    /// <summary>
    /// Raised once for each newly processed pending purchase, with wildPrice.
    /// </summary>
    public event Delegates.ActionWithReturn<int, int> onWildPurchased;

    // BuyWild properties
    bool waitingForPurchaseCompleteEvent = false;
    public int alohaPoints = 90;
    /// <summary>
    /// Product id passed to PurchaseBoost as it stands; being public, it can be changed in the
    /// inspector.
    /// </summary>
    public string wildCardProductId = "wildcards1";
    public string title = "hello";

    /// <summary>
    /// Result of the current BuyWild call; ProcessPendingPurchases sets it to success when the
    /// store reports the purchase.
    /// </summary>
    Result pendingResult;
    float buyStartTime = 0f;
    /// <summary>
    /// BuyWild gives up after this many seconds with success still false; after
    /// purchaseProgressTimeout seconds it shows an in-progress alert once.
    /// </summary>
    float buyTimeout = 30f;
    float purchaseProgressTimeout = 5f;

    public bool PurchaseInProgress
    {
        get { return waitingForPurchaseCompleteEvent; }
    }

    void Awake()
    {
        Inst = this;

        TripeaksIAPManager.onShouldHandlePendingPurchases += this.ProcessPendingPurchases;
    }

    void OnDestroy()
    {
        Inst = null;
        TripeaksIAPManager.onShouldHandlePendingPurchases -= this.ProcessPendingPurchases;
    }

    /// <summary>
    /// Handles each pending purchase tagged wild. Transactions the sync layer rejects as not new
    /// are only consumed; new ones finish a waiting buy or are credited as recovered, then are
    /// counted, recorded and consumed.
    /// </summary>
    private void ProcessPendingPurchases() 
    {
        var purchases = TripeaksIAPManager.GetPendingPurchases("wild");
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

            //if purchase recovery popup is showing, and buy state reset from it
            if (this.waitingForPurchaseCompleteEvent)
            {
                // Finishes a buy in progress: the activity indicator stops and the waiting BuyWild
                // sees success. No card is added to inventory in this branch.
                this.waitingForPurchaseCompleteEvent = false;
                ((Raltero.Api.INativeInterface)Raltero.Api.RalteroApplication.Instance.PlatformProvider).StopActivity();
                if (pendingResult != null)
                    pendingResult.success = true;
            }
            else
            {
                TPL.IAPInfo(purchase.ProductId, "purchase_recovered", string.Empty, purchase.TransactionId);
                // With no buy waiting, the purchase counts as recovered and one card is added to
                // inventory.
                StoreInventory.Inst.ApplyWildDelta(1, AnalyticsConstants.Inventory.SOURCE_RECOVERED);
            }

            TripeaksAnalyticsV2.SendPurchaseEvent("wild", purchase.ProductId, 1, purchase.TransactionId);
            // Spend is counted from the configured wildPrice, not from the store price.
            TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(this.wildPrice);

            if (this.onWildPurchased != null)
                this.onWildPurchased(this.wildPrice);

            int alohaPoints = 0;
            if (VIPManager.IsVIPAvailable())
            {
                alohaPoints = this.alohaPoints;
            }

            TripeaksIAPSyncNamespace.Inst.AddTransaction(
                purchase.TransactionId,
                purchase.ProductId,
                wildPrice, 0, 1,
                null, null, null, alohaPoints);

            TripeaksIAPManager.ConsumePurchase(purchase);
            numSuccess++;
        }

        ShowPurchaseConfirmation(numSuccess);
    }

    public class Result
    {
        public bool success = false;
    }

    /// <summary>
    /// result.success starts false and is set to true by the coin charge or by
    /// ProcessPendingPurchases. In store mode it returns on report, on cancel, or after buyTimeout.
    /// For example, if the store reports nothing, the alert appears after 5 s and the coroutine
    /// gives up after 30 s.
    /// </summary>
    public IEnumerator BuyWild(Result result)
    {
        result.success = false;

        if (useTokenPrice)
        {
            long cost = this.wildTokenPrice;
            if (!TriPeaks.Inst.UserCanWager(cost, "wild"))
            {
                yield break;
            }

            PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(-cost);
            result.success = true;
        }
        else
        {
            if (!Raltero.Api.RalteroApplication.Instance.BoostPurchasingAvailable || !IsIAPAvailable.Inst.isIAPAvailable)
            {
                yield return WaitTimer.Wait(0.2f);
                yield return UpdateMgr.Inst.StartSequence(null, TriPeaks.ShowNoIAP());
                yield break;
            }

            Raltero.Api.RalteroApplication.Instance.PlatformProvider.StartActivity();
            waitingForPurchaseCompleteEvent = true;
            pendingResult = result;

            // On success the callback only triggers DIPS, and the wait goes on until
            // ProcessPendingPurchases reports the purchase. A cancel ends the wait at once.
            Raltero.Api.RalteroApplication.Instance.PurchaseBoost(wildCardProductId, title, purchaseImage, res =>
            {
                if ((bool)res)
                {
                    DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, "wild");
                }
                else
                {
                    DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, "wild");
                    waitingForPurchaseCompleteEvent = false;
                    ((Raltero.Api.INativeInterface)Raltero.Api.RalteroApplication.Instance.PlatformProvider).StopActivity();
                }
            });

            buyStartTime = Time.time;

            bool progressMsgShown = false;
            while (waitingForPurchaseCompleteEvent)
            {
                float timeSoFar = Time.time - buyStartTime;
                if (!progressMsgShown && timeSoFar > purchaseProgressTimeout)
                {
                    GenericDialog.Inst.Alert("purchase_in_progress_title", "purchase_in_progress_msg");
                    progressMsgShown = true;
                }

                if (timeSoFar > buyTimeout)
                {
                    waitingForPurchaseCompleteEvent = false;
                    ((Raltero.Api.INativeInterface)Raltero.Api.RalteroApplication.Instance.PlatformProvider).StopActivity();
                    yield break;
                }

                yield return null;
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
                VIPManager.UpgradeVIPPoints(alohaPoints, "wild");
                VIPPurchaseUIController.LoadAndCall(delegate (VIPPurchaseUIController Inst)
                {
                    Inst.InitializeAndShow(0, amnt, 0, null, alohaPoints * amnt);
                }, false, true);
            }
        }
    }
}
