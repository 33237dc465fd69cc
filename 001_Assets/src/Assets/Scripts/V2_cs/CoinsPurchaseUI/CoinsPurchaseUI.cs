/*
 * Owns the coin store: it keeps a static instance, chooses between the V1 and V2 store panels, and
 * connects store product updates and pending purchases to the bundle buttons. Once the application
 * instance and store service exist, product updates fill the matching bundle in each panel and
 * hide that panel's loading view. Pending purchases from the IAP manager are confirmed through the
 * current panel's bundles, which grant the coins. The panel chosen at Show is the one later used
 * by Hide, the button checks and ConfirmPurchase.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Raltero.Api;
using Raltero.Utils;
using Ixviro.V1_1;


public class CoinsPurchaseUI : MonoBehaviour
{
    public string purchaseConfirmTitle;
    public string purchaseConfirmMessage;

    public string purchaseInProgressTitle;
    public string purchaseInProgressMsg;

    public string purchaseTimeoutTitle;
    public string purchaseTimeoutMsg;

    public string purchaseUnavailableTitle;
    public string purchaseUnavailableMsg;

    public string purchaseFailTitle;
    public string purchaseFailMsg;

    public TokenStorePanel storeV1;
    public TokenStorePanelV2 storeV2;

    TokenStorePanel storePanel;

    /// <summary>
    /// Static instance set in Awake and cleared in OnDestroy; the bundle buttons reach the store
    /// through it.
    /// </summary>
    public static CoinsPurchaseUI Inst;
    
    [HideInInspector]
    public bool tokenPurchaseTapped;

    void Awake()
    {
        Inst = this;
        TripeaksIAPManager.onShouldHandlePendingPurchases += ProcessPendingPurchases;

        // default to v1
        storePanel = storeV1;
    }

    IEnumerator Start()
    {
        // The store service cannot be looked up until the application instance exists, so Start
        // waits one frame at a time.
        while (RalteroApplication.Instance == null)
        {
            yield return null;
        }

        UpdateMgr.Inst.StartSequence(DoRegisterProductsUpdated(), SequenceType.RealTime);

        yield break;
    }

    IEnumerator DoRegisterProductsUpdated()
    {
        IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
        // Polls once per frame until the store service is available, then subscribes to product
        // updates.
        while (store == null)
        {
            store = RalteroApplication.Instance.GetService<IStoreService>();
            yield return null;
        }

        store.ProductsUpdated += HandleProductsUpdated;
    }

    void OnDestroy()
    {
        Inst = null;
        TripeaksIAPManager.onShouldHandlePendingPurchases -= ProcessPendingPurchases;
        TripeaksIAPManager.StoreReady = false;
        // The unsubscribe is skipped while the app is quitting; otherwise each missing piece is
        // only logged.
        if (!UpdateMgr.isQuitting)
        {
            if (RalteroApplication.Instance != null)
            {
                IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
                if (store != null)
                {
                    store.ProductsUpdated -= this.HandleProductsUpdated;
                }
                else
                {
                    TPL.Warn("CoinPurchaseUI.OnDestroy: IStoreService is null", TPL.Topic.IAP, false, null);
                }
            }
            else
            {
                TPL.Warn("CoinPurchaseUI.OnDestroy: RalteroApplication.Instance is null", TPL.Topic.IAP, false, null);
            }
        }
    }

    void HandleProductsUpdated(object sender, EventArgs e)
    {
        var store = RalteroApplication.Instance.GetService<IStoreService>();

        bool pendingTransactionsExist = false;
        bool storeV2ready = false;
        // Each product is matched to the first bundle in each panel that lists its id. A panel
        // with no match gets an error log, not a failure.
        foreach (var product in store.GetProducts())
        {
            bool bundleExists = false;
            string currentFullProductId = product.ProductId;

            //V1
            foreach (var bundleUI in storeV1.coinBundles)
            {
                if (bundleUI.ContainsProductId(currentFullProductId))
                {
                    bundleExists = true;
                    // pendingTransactionsExist is set when any V1 bundle matched, and it drives
                    // the V1 loading view.
                    pendingTransactionsExist = true;
                    bundleUI.SetBundleInformation(product);
                    break;
                }
            }
            
            if (!bundleExists)
            {
                TPL.Error("didnt find any coin bundle UI for V1" + product.ProductId, TPL.Topic.IAP, null);
            }

            //V2
            bool bundleV2Exists = false;
            foreach (var bundleUIv2 in storeV2.coinBundles)
            {
                if (bundleUIv2.ContainsProductId(currentFullProductId))
                {
                    bundleV2Exists = true;
                    storeV2ready = true;
                    bundleUIv2.SetBundleInformation(product);
                    break;
                }
            }

            if (!bundleV2Exists)
            {
                TPL.Error("didnt find any coin bundle UI for V2 " + product.ProductId, TPL.Topic.IAP, null);
            }
        }
        
        if (pendingTransactionsExist)
        {
            storeV1.loading.SetActive(false);
            // A product reaching either panel marks the store ready.
            TripeaksIAPManager.StoreReady = true;
        }
        if(storeV2ready)
        {
            storeV2.loading.SetActive(false);
            TripeaksIAPManager.StoreReady = true;
        }
    }
    
    void ProcessPendingPurchases()
    {
        var pendingList = TripeaksIAPManager.GetPendingPurchases("token");
        
        if (pendingList == null || pendingList.Count == 0)
        {
            return;
        }
        
        // if any of the consumable puchases are still in pending state (usually because create transaction failed)
        // process them, eventually they should drain out of pending
        foreach (var pendingPurch in pendingList)
        {
            // Transactions the sync layer does not accept as new are skipped. Any of these with a
            // non-empty id are consumed so they leave the pending list.
            if (!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(pendingPurch.TransactionId))
            {
                if (!string.IsNullOrEmpty(pendingPurch.TransactionId))
                {
                    // clean up invalid purchase results that might linger in pending
                    TripeaksIAPManager.ConsumePurchase(pendingPurch);
                }
                continue;
            }
            if (ConfirmPurchase(pendingPurch.ProductId, pendingPurch.TransactionId))
            {
                TripeaksIAPManager.ConsumePurchase(pendingPurch);
                // Only one purchase is confirmed per call; the others stay pending for a later
                // call.
                return;
            }
        }
    }

    public void Show(Ixviro.V1_0.Dispatcher sender = null, string reason = "")
    {
        // The panel is chosen before the IAP check, so it switches even when the no-IAP dialog is
        // shown instead.
        if (VIPManager.IsVIPAvailable())
            storePanel = storeV2;
        else
            storePanel = storeV1;

        if (!IsIAPAvailable.Inst.isIAPAvailable)
        {
            TriPeaks.Inst.ShowNoIAPDialog();
            return;
        }

        storePanel.ShowStore(reason);
    }

    public IEnumerator DoShow()
    {
        ShowStore("announcement");

        // Ends once the panel goes inactive, which lets a caller wait for the store to close.
        while (storePanel.gameObject.activeInHierarchy)
        {
            yield return null;
        }
    }

    public void ShowStore(string reason)
    {
        Show(null, reason);
    }

    public void Hide()
    {
        storePanel.HideStore();
    }

    public void RestartCoinPurchaseUI()
    {
        UpdateMgr.Inst.StartSequence(DoRegisterProductsUpdated(), SequenceType.RealTime);
    }

    public bool ShouldCoinBundleButtonRespond(CoinBundleUI coinBundleUI_)
    {
        if (tokenPurchaseTapped)
        {
            return false;
        }

        // With bundle A tapped, the tap is refused if any other bundle B is in a state other than
        // Idle on layer 0, or if A itself is already in OnClick. Bundles with no Animator are
        // skipped.
        foreach (CoinBundleUI coinBundleUI in storePanel.coinBundles)
        {
            if (coinBundleUI.animator == null)
            {
                continue;
            }

            var ai = coinBundleUI.animator.GetCurrentAnimatorStateInfo(0);
            if (coinBundleUI != coinBundleUI_)
            {
                if (!ai.IsName("Idle"))
                {
                    return false;
                }
            }
            else
            {
                if (ai.IsName("OnClick"))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool ConfirmPurchase(string productId, string transactionId)
    {
        // Only the current panel's bundles are searched, so a purchase for a bundle on the other
        // panel is logged as not found and returns false.
        foreach (var coinBundle in storePanel.coinBundles)
        {
            if (coinBundle.ContainsProductId(productId))
            {
                coinBundle.TokenPurchaseSuccess(productId, transactionId);
                return true;
            }
        }

        TPL.IAPError(productId, "product_id_not_found", "error on confirm purchase", transactionId);
        return false;
    }
    
    public bool IsShowing()
    {
        if (storePanel == null) return false;
        return storePanel.gameObject.activeInHierarchy;
    }
}
