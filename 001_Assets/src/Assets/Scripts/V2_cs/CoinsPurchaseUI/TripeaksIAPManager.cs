using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

// Keeps the purchases the device's store has completed (paid, verified by the server and finished by the store)
// until the game has granted them, and tells the game when there are purchases to grant.
public static class TripeaksIAPManager
{
    public static event Action onPurchaseComplete;

    public static event Action onShouldHandlePendingPurchases;

    private static List<IPlatformPurchase> pendingPurchases = new List<IPlatformPurchase>();

    private static int productRequests;

    private static bool storeReady;

    // Set once the store's products are in (CoinsPurchaseUI); the store's answers are watched from then on.
    public static bool StoreReady
    {
        get { return storeReady; }
        set
        {
            storeReady = value;
            if (storeReady)
            {
                WatchStore();
            }
        }
    }

    // The device's store takes one product request at a time.
    public static bool CanGetProduct
    {
        get { return productRequests == 0; }
    }

    public static void GetProduct(IStoreService store, string productId, AsyncResultHandler<IRalteroProduct> clientHandler)
    {
        Validation.CheckNotNull(store, "store");
        Validation.CheckNotNull(clientHandler, "clientHandler");
        WatchStore();
        productRequests++;
        try
        {
            store.GetProduct(productId, result =>
            {
                productRequests--;
                clientHandler(result);
            });
        }
        catch (Exception)
        {
            productRequests--;
            throw;
        }
    }

    // The completed purchases not granted yet whose product id holds the given part (e.g. "token", "wild").
    public static List<IPlatformPurchase> GetPendingPurchases(string productIdPart)
    {
        WatchStore();
        var result = new List<IPlatformPurchase>();
        foreach (var purchase in pendingPurchases)
        {
            if (purchase.ProductId != null && purchase.ProductId.IndexOf(productIdPart, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result.Add(purchase);
            }
        }
        return result;
    }

    // The game has granted the purchase: it is no longer pending.
    public static void ConsumePurchase(IPlatformPurchase purchase)
    {
        pendingPurchases.Remove(purchase);
    }

    public static void StaticCleanUp()
    {
        pendingPurchases = new List<IPlatformPurchase>();
        productRequests = 0;
        storeReady = false;
        onPurchaseComplete = null;
        onShouldHandlePendingPurchases = null;
    }

    // Stands between the device's store and the store service (which sets itself as the store's helper when it
    // is created) to keep each purchase the store completes.
    private static void WatchStore()
    {
        if (RalteroApplication.Instance == null)
        {
            return;
        }
        IPlatformStore platformStore = RalteroApplication.Instance.PlatformProvider.PlatformStore;
        if (platformStore != null && platformStore.StoreHelper != null && !(platformStore.StoreHelper is PendingPurchaseHelper))
        {
            platformStore.StoreHelper = new PendingPurchaseHelper(platformStore.StoreHelper);
        }
    }

    private class PendingPurchaseHelper : IStoreHelper
    {
        private IStoreHelper storeHelper;

        public PendingPurchaseHelper(IStoreHelper storeHelper)
        {
            this.storeHelper = storeHelper;
        }

        public void OnGetProducts(AsyncCallResult<IEnumerable<IPlatformProduct>> result)
        {
            storeHelper.OnGetProducts(result);
        }

        public void OnVerifyPurchase(IPlatformPurchase purchase)
        {
            storeHelper.OnVerifyPurchase(purchase);
        }

        public void OnPurchaseComplete(AsyncCallResult<IPlatformPurchase> result)
        {
            storeHelper.OnPurchaseComplete(result);
            if (result.HasException)
            {
                return;
            }

            pendingPurchases.Add(result.Result);
            if (onPurchaseComplete != null)
            {
                onPurchaseComplete();
            }
            if (onShouldHandlePendingPurchases != null)
            {
                onShouldHandlePendingPurchases();
            }
        }
    }
}
