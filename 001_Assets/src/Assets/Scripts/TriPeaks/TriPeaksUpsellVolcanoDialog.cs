/*
 * Sells volcano cards, either for coins or through a platform boost purchase, and credits pending
 * store purchases. BuyVolcano starts the purchase and then polls waitingForPurchaseCompleteEvent
 * every frame. ProcessPendingPurchases runs on the IAP manager's pending purchase notification; it
 * clears that flag and marks the shared pendingResult as a success, which ends the wait. A pending
 * purchase that arrives while no buy is in progress goes to inventory as recovered.
 * waitingForVIPDialog lets callers wait for the VIP points dialog that follows a purchase.
 */
using System.Collections;
using UnityEngine;

public class TriPeaksUpsellVolcanoDialog : MonoBehaviour
{
    public static TriPeaksUpsellVolcanoDialog Inst;

    public string volcanoTitle;
    public string volcanoDescription;
    public int volcanoPrice;
    public int volcanoTokenPrice;
    public int volcanoTokenSmartPrice;
    public bool useTokenPrice;
    public bool isVolcano;
    public Texture2D purchaseImage;

    /// <summary>
    /// Raised once for each newly processed pending purchase, with volcanoPrice.
    /// </summary>
    public event Delegates.ActionWithReturn<int, int> onVolcanoPurchased;

    // BuyVolcano properties
    bool waitingForPurchaseCompleteEvent = false;
    public int alohaPoints = 90;
    public string title = "hello";

    /// <summary>
    /// Result of the current BuyVolcano call; ProcessPendingPurchases sets it to success when the
    /// store reports the purchase.
    /// </summary>
    Result pendingResult;
    float buyStartTime = 0f;
    /// <summary>
    /// BuyVolcano gives up after this many seconds with success still false; after
    /// purchaseProgressTimeout seconds it shows an in-progress alert once.
    /// </summary>
    float buyTimeout = 30f;
    float purchaseProgressTimeout = 5f;

    /// <summary>
    /// Starts true. BuyVolcano sets it from VIP availability, and ShowPurchaseConfirmation clears
    /// it.
    /// </summary>
    bool waitingForVIPDialog = true;

    public string volcanoCardProductId
    {
        get { return TripeaksGlobals.Inst.volcanoCardCfg.productId; }
    }

    public bool PurchaseInProgress
    {
        get { return waitingForPurchaseCompleteEvent; }
    }

    public bool WaitForVIPConfirmationDialog
    {
        get { return waitingForVIPDialog; }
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
    /// Handles each pending purchase tagged volcano. Transactions the sync layer rejects as not new
    /// are only consumed; new ones finish a waiting buy or are credited as recovered, then are
    /// counted, recorded and consumed.
    /// </summary>
    private void ProcessPendingPurchases() 
    {
        var purchases = TripeaksIAPManager.GetPendingPurchases("volcano");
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
                // Finishes a buy in progress: the activity indicator stops and the waiting
                // BuyVolcano sees success. No card is added to inventory in this branch.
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
                StoreInventory.Inst.ApplyVolcanoDelta(1, AnalyticsConstants.Inventory.SOURCE_RECOVERED);
            }

            TripeaksAnalyticsV2.SendPurchaseEvent("volcano", purchase.ProductId, 1, purchase.TransactionId);
            // Spend is counted from the configured volcanoPrice, not from the store price.
            TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(this.volcanoPrice);

            if (this.onVolcanoPurchased != null)
                this.onVolcanoPurchased(this.volcanoPrice);

            int alohaPoints = 0;
            if (VIPManager.IsVIPAvailable())
            {
                alohaPoints = this.alohaPoints;
            }

            // Recorded with volcanoPrice and the VIP points above before the purchase is consumed.
            TripeaksIAPSyncNamespace.Inst.AddTransaction(
                purchase.TransactionId,
                purchase.ProductId,
                this.volcanoPrice, 0, 1,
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
    public IEnumerator BuyVolcano(Result result)
    {
        result.success = false;

        if (useTokenPrice)
        {
            long cost = this.volcanoTokenPrice;
            if (!TriPeaks.Inst.UserCanWager(cost, "volcano"))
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

            if (VIPManager.IsVIPAvailable())
            {
                // Callers can poll WaitForVIPConfirmationDialog until ShowPurchaseConfirmation
                // clears it.
                waitingForVIPDialog = true;
            }
            else
            {
                waitingForVIPDialog = false;
            }

            // On success the callback only triggers DIPS, and the wait goes on until
            // ProcessPendingPurchases reports the purchase. A cancel ends the wait at once.
            Raltero.Api.RalteroApplication.Instance.PurchaseBoost(this.volcanoCardProductId, title, purchaseImage, res =>
            {
                if ((bool)res)
                {
                    DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, "volcano");
                }
                else
                {
                    DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, "volcano");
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


    private void ShowPurchaseConfirmation(int amnt)
    {
        // Clears waitingForVIPDialog inside the loader callback, or right away when nothing was
        // purchased or VIP is unavailable.
        if (amnt > 0 && VIPManager.IsVIPAvailable())
        {
            VIPManager.UpgradeVIPPoints(alohaPoints, "volcano");
            VIPPurchaseUIController.LoadAndCall(delegate (VIPPurchaseUIController Inst)
            {
                Inst.InitializeAndShow(0, 0, 0, null, alohaPoints * amnt, null, amnt);
                waitingForVIPDialog = false;
            }, false, true);
        }
        else
        {
            waitingForVIPDialog = false;
        }
    }
}
