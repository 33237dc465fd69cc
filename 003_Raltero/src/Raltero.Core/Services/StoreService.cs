/*
 * Connects game code to a platform store and to the backend proxy service. A repeating timer runs
 * LoadProducts, which asks the proxy for token bundle offers. ProxyGetTokenOffersHandler stores
 * the offers in the in-memory offering and asks the platform store for the matching platform
 * products. The store reports them back to OnGetProducts, which binds them and marks products up
 * to date; each change of that flag fires the loading or updated event. Purchases share a single
 * StoreTransaction that moves through PurchaseProduct, OnVerifyPurchase,
 * ProxyPurchaseTokensHandler and OnPurchaseComplete.
 */
namespace Raltero.Core.Services
{
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Audit;
    using Raltero.Utils.Events;
    using Raltero.Utils.Services;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// An implementation of the IStoreService to provide connection between the proxy and the platform.
    /// </summary>
    public class StoreService : IStoreService, IStoreHelper, IServiceExtender
    {
        /// <summary>
        /// Target name passed to the texture download service together with the sale image URL.
        /// </summary>
        private const string SaleIconTarget = "saleIcon";
        /// <summary>
        /// Name given to the TimerEventService the constructor creates for the periodic product
        /// refresh.
        /// </summary>
        private const string TimerName = "StoreService.LoadProducts";

        /// <summary>
        /// Callers waiting for the sale icon download; DownloadSaleIconHandler calls each of them
        /// with the same result and then swaps in a fresh list.
        /// </summary>
        private IList<AsyncResultHandler<Texture2D>> saleIconHandlers;
        /// <summary>
        /// Platform store from IPlatformProvider; it calls back into this object through the
        /// StoreHelper property set in the constructor.
        /// </summary>
        private IPlatformStore store;
        private IUserSession userSession;
        /// <summary>
        /// Products keyed by id, plus the current token bundle offers; shared by the refresh,
        /// lookup and purchase paths.
        /// </summary>
        private ProductOffering offering;
        /// <summary>
        /// Backing field for ProductsUpToDate; it starts false, so product queries throw until the
        /// first OnGetProducts succeeds.
        /// </summary>
        private bool productsUpToDate;
        private EventHandler<EventArgs> productsUpdatedListeners;
        private EventHandler<EventArgs> productsLoadingListeners;
        private AuditHelper auditHelper;
        /// <summary>
        /// Platform purchases reported while a different product's transaction was in progress;
        /// OnPurchaseComplete takes them out one per completion.
        /// </summary>
        private Queue<IPlatformPurchase> purchasesToBeVerified;
        private ITimerEventItem timerEvent;

        /// <summary>
        /// Instantiate the StoreService using the supplied UserSession.
        /// </summary>
        /// <param name="userSession"></param>
        public StoreService(IUserSession userSession)
        {
            Validation.CheckNotNull(userSession, "userSession");
            this.userSession = userSession;
            store = RalteroApplication.Instance.GetRequiredService<IPlatformProvider>().PlatformStore;
            // Registering as the store helper sends OnGetProducts, OnPurchaseComplete and
            // OnVerifyPurchase to this instance; a refresh only finishes when OnGetProducts
            // arrives here.
            store.StoreHelper = this;
            AuditHelper.AuditDebug("Created", "Store Service", String.Format("Store service created for User={0} with Provider={1}", userSession.Username, store.PaymentContext));
            // The offering exists before the refresh timer is added, because the proxy and store
            // handlers write into it.
            offering = new ProductOffering();
            this.TimerEventService = new TimerEventService(StoreService.TimerName);
            // LoadProducts is added to the timer with TimeSpan.Zero and the configured
            // StoreRefreshInterval as its timing.
            this.TimerEvent = this.TimerEventService.Add(this.LoadProducts, TimeSpan.Zero, RalteroApplication.Instance.RalteroConfiguration.StoreRefreshInterval);
            saleIconHandlers = new List<AsyncResultHandler<Texture2D>>();
        }

        /// <summary>
        /// The one purchase being tracked, or null. PurchaseProduct refuses a second purchase while
        /// it is set, and LoadProducts skips its refresh.
        /// </summary>
        private StoreTransaction TransactionInProgress { get; set; }

        private ITimerEventService TimerEventService { get; set; }

        private ITimerEventItem TimerEvent
        {
            set
            {
                this.timerEvent = value;
            }
        }

        /// <summary>
        /// True from the start of a refresh until ProxyGetTokenOffersHandler finds nothing new or
        /// OnGetProducts finishes; LoadProducts polls it.
        /// </summary>
        private bool RefreshingProducts { get; set; }

        /// <summary>
        /// Coroutine run by the timer that drives one product refresh and ends when the refresh
        /// does.
        /// </summary>
        private IEnumerator LoadProducts()
        {
            AuditHelper.AuditDebug("LoadProducts", "Store Service", "Loading Products");
            // A refresh can replace the token products in the offering, while the purchase path
            // still looks up its product there. For that reason the refresh waits for a later
            // tick.
            if (TransactionInProgress != null)
            {
                AuditHelper.AuditDebug("LoadProducts", "Store Service", "Transaction in Progress, aborting LoadProducts");
                yield break;
            }

            // The flag is set before the proxy call because the handlers that clear it may run at
            // any point after the call.
            RefreshingProducts = true;
            RalteroApplication.Instance.GetRequiredService<IRalteroService>().GetTokenOffers(userSession, ProxyGetTokenOffersHandler);

            // Checks the flag every 0.1 seconds, so the coroutine ends within one tick after a
            // handler clears it.
            while (RefreshingProducts)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Audit helper, created on first use.
        /// </summary>
        private AuditHelper AuditHelper
        {
            get
            {
                if (auditHelper == null)
                {
                    auditHelper = new AuditHelper(this);
                }

                return auditHelper;
            }
        }

        /// <summary>
        /// Queue created on first use.
        /// </summary>
        private Queue<IPlatformPurchase> PurchasesToBeVerified
        {
            get
            {
                if (purchasesToBeVerified == null)
                {
                    purchasesToBeVerified = new Queue<IPlatformPurchase>();
                }

                return purchasesToBeVerified;
            }
        }

        /// <summary>
        /// Reports success or failure to the transaction's handler or observer and clears the slot
        /// so a new purchase can start; it does nothing when no transaction is set.
        /// </summary>
        private void CompleteTransactionInProgress(bool success)
        {
            if (TransactionInProgress != null)
            {
                TransactionInProgress.Complete(success);
                TransactionInProgress = null;
            }
        }

        /// <summary>
        /// Reports the exception to the transaction's handler or observer and frees the slot; it
        /// does nothing when no transaction is set.
        /// </summary>
        private void CompleteTransactionInProgress(Exception exception)
        {
            if (TransactionInProgress != null)
            {
                TransactionInProgress.Failed(exception);
                TransactionInProgress = null;
            }
        }

        /// @see IStoreService#ProductsUpToDate
        public bool ProductsUpToDate
        {
            get
            {
                // The read takes the same lock as the setter's write.
                lock (this)
                {
                    return this.productsUpToDate;
                }
            }

            private set
            {
                // Each real change fires one event: true to false fires ProductsLoading, and false
                // to true fires ProductsUpdated. Setting the same value again fires nothing. For
                // example, ProxyGetTokenOffersHandler sets false and fires loading; OnGetProducts
                // later sets true and fires updated.
                bool wasUpToDate = this.productsUpToDate;
                lock (this)
                {
                    this.productsUpToDate = value;
                }

                if (this.productsUpToDate != wasUpToDate)
                {
                    if (wasUpToDate)
                    {
                        this.AuditHelper.AuditDebug("LoadProducts", "Store Service", "Products Loading, Firing event for listeners");
                        this.productsLoadingListeners.FireEvent(this, EventArgs.Empty);
                    }
                    else
                    {
                        this.AuditHelper.AuditDebug("LoadProducts", "Store Service", "Products Updated, Firing event for listeners");
                        this.productsUpdatedListeners.FireEvent(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// @see IStoreService#GetProduct(string, AsyncResultHandler<IStoreProduct>)
        public void GetProduct(string productId, AsyncResultHandler<IRalteroProduct> clientHandler)
        {
            // The indexer returns null for an unknown id. A cached product is returned at once,
            // even if its platform product has not been bound yet.
            IRalteroProduct product = offering[productId];
            if (product == null)
            {
                // For an unknown id, the proxy is asked for the product. ProxyGetProductHandler
                // adds it and requests its platform product, and the coroutine below polls until
                // it appears.
                var ralteroService = RalteroApplication.Instance.GetService<IRalteroService>();
                ralteroService.GetProduct(productId, userSession, ProxyGetProductHandler);

                // In this branch the caller is answered only by WaitForGetProduct, never by this
                // method.
                RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(this.WaitForGetProduct(productId, clientHandler));
            }
            else
            {
                clientHandler(new AsyncCallResult<IRalteroProduct>(product));
            }
        }

        private IEnumerator WaitForGetProduct(string productId, AsyncResultHandler<IRalteroProduct> clientHandler)
        {
            this.AuditHelper.AuditDebug("WaitGetProduct", "Store Service", string.Format("Waiting to Get Product", productId));
            TimeSpan timeout = RalteroApplication.Instance.RalteroConfiguration.StoreGetProductTimeout;
            float timeWaited = 0.0f;
            float increment = 0.5f;
            float limit = Convert.ToSingle(timeout.TotalSeconds);
            // Polls every 0.5 seconds until the product is present and bound to a platform
            // product, or the limit is reached. A 10-second timeout allows at most 20 waits.
            while ((offering[productId] == null || offering[productId].PlatformProduct == null) && timeWaited < limit)
            {
                timeWaited += increment;
                yield return new WaitForSeconds(increment);
            }

            // The exit condition is checked again rather than assumed. If the product is still
            // missing or unbound, the caller receives a StoreServiceTimeoutException instead of a
            // product.
            if (offering[productId] == null || offering[productId].PlatformProduct == null)
            {
                clientHandler(new AsyncCallResult<IRalteroProduct>(new StoreServiceTimeoutException()));
            }
            else
            {
                clientHandler(new AsyncCallResult<IRalteroProduct>(offering[productId]));
            }
        }

        /// @see IStoreService#GetProducts()
        public IEnumerable<IRalteroProduct> GetProducts()
        {
            // The parameterless overload returns only Token products.
            return this.GetProducts(RalteroProductType.Token);
        }

        /// @see IStoreService#GetProducts(RalteroProductType)
        public IEnumerable<IRalteroProduct> GetProducts(RalteroProductType type)
        {
            Validation.CheckNotNull(type, "type");
            // Throws ProductsLoadingException during a refresh rather than returning a partial or
            // stale list.
            if (!ProductsUpToDate)
            {
                AuditHelper.Audit(AuditSeverity.Error, "Purchase", "Get Products", "Get Products request while product list is updating");
                throw new ProductsLoadingException();
            }

            // Returns a fresh collection filtered by type, built by the offering.
            return offering.GetRalteroProducts(type);
        }

        /// @see IStoreService#IsSaleInProgress
        public bool IsSaleInProgress
        {
            get
            {
                // A sale counts as in progress when the bundles carry a sale image URL. Before
                // products are loaded, SaleImageUrl throws StoreServiceException, so this property
                // throws too.
                if (SaleImageUrl != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// @see IStoreService#TokenSaleSecondsRemaining
        public long TokenSaleSecondsRemaining
        {
            get
            {
                // Bundle data is read only once products are up to date; otherwise
                // StoreServiceException is thrown.
                if (!ProductsUpToDate)
                {
                    throw new StoreServiceException("Token Bundles not yet loaded from the proxy");
                }

                return offering.TokenBundles.TokenSaleSecondsRemaining;
            }
        }

        /// @see IStoreService#TokenSaleHasTimer
        public bool TokenSaleHasTimer
        {
            get
            {
                // Bundle data is read only once products are up to date; otherwise
                // StoreServiceException is thrown.
                if (!ProductsUpToDate)
                {
                    throw new StoreServiceException("Token Bundles not yet loaded from the proxy");
                }

                return offering.TokenBundles.HasTimer;
            }
        }

        private string SaleImageUrl
        {
            get
            {
                // Bundle data is read only once products are up to date; otherwise
                // StoreServiceException is thrown.
                if (!ProductsUpToDate)
                {
                    throw new StoreServiceException("Token Bundles not yet loaded from the proxy");
                }

                return offering.TokenBundles.SaleImageUrl;
            }
        }

        /// <summary>
        /// Downloaded sale icon. ProxyGetTokenOffersHandler clears it whenever the bundles are
        /// replaced, so the next request downloads it again.
        /// </summary>
        private Texture2D SaleIcon { get; set; }

        /// <summary>
        /// Set while a download runs, so callers that arrive meanwhile join the wait instead of
        /// starting another download.
        /// </summary>
        private bool SaleIconDownloadInProgress { get; set; }

        /// @see IStoreService#GetSaleIcon(string, AsyncResultHandler)
        public void GetSaleIcon(AsyncResultHandler<Texture2D> clientHandler)
        {
            // A cached icon is returned at once. Otherwise only the first caller starts a
            // download, and every caller is queued for the result.
            if (SaleIcon != null)
            {
                clientHandler(new AsyncCallResult<Texture2D>(SaleIcon));
                return;
            }

            if (!SaleIconDownloadInProgress)
            {
                this.SaleIconDownloadInProgress = true;
                RalteroApplication.Instance.GetService<ITextureDownloadService>().DownloadTexture(SaleImageUrl, SaleIconTarget, DownloadSaleIconHandler);
            }

            // The caller that started the download is queued too, so all callers get their answer
            // from DownloadSaleIconHandler.
            saleIconHandlers.Add(clientHandler);
        }

        private void DownloadSaleIconHandler(AsyncCallResult<Texture2D> result)
        {
            // The flag is cleared before the waiters run, so a request after a failed download
            // starts a new one.
            this.SaleIconDownloadInProgress = false;
            if (result.HasResult)
            {
                // Only a successful result is cached. A failure is passed to the waiters, and the
                // next call downloads again.
                SaleIcon = result.Result;
            }

            foreach (var handler in saleIconHandlers)
            {
                handler(result);
            }

            // A new list replaces the old one, so handlers added later are kept apart from the
            // batch just answered.
            saleIconHandlers = new List<AsyncResultHandler<Texture2D>>();
        }

        /// @see IStoreService#PurchaseProduct(string, string, AsyncResultHandler)
        public void PurchaseProduct(string productId, IGameDescriptor gameDescriptor, string origin, AsyncResultHandler clientHandler)
        {
            Validation.CheckString(productId, "productId");
            Validation.CheckNotNull(clientHandler, "clientHandler");
            // A null game descriptor falls back to the application's game keyword. The keyword
            // travels on the transaction and is later sent to the proxy by OnVerifyPurchase.
            string gameKeyword = gameDescriptor != null ? gameDescriptor.GameId : RalteroApplication.Instance.ApplicationInfo.GameKeyword;
            PurchaseProduct(new StoreTransaction(productId, gameKeyword, origin, clientHandler));
        }

        /// @see IStoreService#PurchaseProduct(string, IPurchaseObserver)
        public void PurchaseProduct(string productId, IGameDescriptor gameDescriptor, IPurchaseObserver observer)
        {
            Validation.CheckString(productId, "productId");
            Validation.CheckNotNull(observer, "observer");
            // Same fallback as the handler overload; this transaction reports through the
            // observer's payment, verify, complete and fail calls.
            string gameKeyword = gameDescriptor != null ? gameDescriptor.GameId : RalteroApplication.Instance.ApplicationInfo.GameKeyword;
            PurchaseProduct(new StoreTransaction(productId, gameKeyword, observer));
        }

        /// <summary>
        /// Shared path for both public overloads. The product must already be in the offering, or
        /// ProductNotAvailableException is thrown.
        /// </summary>
        private void PurchaseProduct(StoreTransaction transaction)
        {
            AuditHelper.Audit(AuditSeverity.Critical, "Purchase", string.Format("Purchase Product '{0}'", transaction.ProductId), string.Format("User='{0}' purchasing Product='{1}'", userSession.Username, transaction.ProductId));
            IRalteroProduct ralteroProduct = offering[transaction.ProductId];
            if (ralteroProduct == null)
            {
                throw new ProductNotAvailableException();
            }

            // Only token products need a finished refresh; item products added through GetProduct
            // can be bought while bundles reload.
            if (ralteroProduct.ProductType == RalteroProductType.Token && !ProductsUpToDate)
            {
                AuditHelper.Audit(AuditSeverity.Error, "Purchase", "PurchaseProduct", "Cannot PurchaseProduct while the products are loading");
                throw new ProductsLoadingException();
            }

            // One transaction at a time; a second call throws PurchaseInProgressException.
            if (TransactionInProgress == null)
            {
                try
                {
                    // The transaction is set before any store call, so callbacks from the store
                    // can find it.
                    TransactionInProgress = transaction;
                    if (ralteroProduct.ProductType == RalteroProductType.Token)
                    {
                        // The start analytic is sent only for token products. It reads the bound
                        // platform product's price and currency code.
                        IAnalyticEvent start = new BundlePurchaseAnalytic(
                            AnalyticEventVerb.Start,
                            RalteroApplication.Instance.ActiveUser.Username,
                            TransactionInProgress.ProductId,
                            ralteroProduct.PlatformProduct.Price,
                            ralteroProduct.Price,
                            ralteroProduct.PlatformProduct.CurrencyCode,
                            null,
                            transaction.Origin,
                            1);
                        RalteroApplication.Instance.SendAnalyticsEvent(start);
                    }

                    // Starts the timeout watcher before the store purchase, so even a store that
                    // never calls back ends the transaction's wait.
                    RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(HandleTransactionTimeout(transaction));
                    store.PurchaseProduct(transaction.ProductId);
                }
                catch (Exception e)
                {
                    // Any failure here is reported to the transaction and clears it. The exception
                    // is then rethrown, so the caller sees it both through its handler or observer
                    // and as an exception.
                    AuditHelper.Audit(AuditSeverity.Critical, "Purchase", string.Format("Error purchasing product '{0}'", transaction.ProductId), e);
                    CompleteTransactionInProgress(e);
                    throw;
                }
            }
            else
            {
                throw new PurchaseInProgressException("A purchase is already in progress");
            }
        }

        /// <summary>
        /// Waits StoreGetProductTimeout, then fails the transaction only if the same object is
        /// still in progress. The reference check leaves a newer transaction untouched.
        /// </summary>
        private IEnumerator HandleTransactionTimeout(StoreTransaction transaction)
        {
            TimeSpan timeout = RalteroApplication.Instance.RalteroConfiguration.StoreGetProductTimeout;
            yield return new WaitForSeconds(Convert.ToSingle(timeout.TotalSeconds));

            AuditHelper.AuditDebug("CheckTransactionTimeout", "Determining if transaction should be completed", "The transaction in progress has been in progress for 2 mins.");
            if (TransactionInProgress != null && transaction == TransactionInProgress)
            {
                AuditHelper.AuditDebug("CheckTransactionTimeout", "Failing transaction", "Failing it with an exception.");
                transaction.Failed(new StoreServiceTimeoutException());
            }
            else
            {
                AuditHelper.AuditDebug("CheckTransactionTimeout", "Not Completing transaction", "The transaction in progress does not match. No completing necessary.");
            }
        }

        public event EventHandler<EventArgs> ProductsUpdated
        {
            add
            {
                // A late subscriber is notified at once if products are already loaded, so it does
                // not wait for the next refresh.
                productsUpdatedListeners += value;
                if (ProductsUpToDate)
                {
                    // Immediately fire the event if we have updated products, otherwise
                    // the event will fire at the next refresh
                    value.FireEvent(this, EventArgs.Empty);
                }
            }

            remove
            {
                productsUpdatedListeners -= value;
            }
        }

        /// @see IStoreService#ProductsLoading
        public event EventHandler<EventArgs> ProductsLoading
        {
            add
            {
                // A subscriber that arrives mid-refresh is told at once, since the transition
                // event has already fired.
                productsLoadingListeners += value;
                if (!ProductsUpToDate)
                {
                    // Fire the event immediately if we are loading updated products
                    value.FireEvent(this, EventArgs.Empty);
                }
            }

            remove
            {
                productsLoadingListeners -= value;
            }
        }

        /// @see IStoreHelper#OnGetProducts(AsyncCallResult<IEnumerable<IPlatformProduct>>)
        public void OnGetProducts(AsyncCallResult<IEnumerable<IPlatformProduct>> result)
        {
            // Called by the platform store with its products. A successful binding flips
            // ProductsUpToDate to true and fires ProductsUpdated.
            try
            {
                IEnumerable<IPlatformProduct> products = result.Result;
                offering.BindPlatformProducts(products, store.PaymentContext);
                ProductsUpToDate = true;
            }
            catch (Exception e)
            {
                // On any exception the error is audited and logged, and ProductsUpToDate keeps its
                // previous value.
                AuditHelper.Audit("Product Binding", "Get Products Request Failed", e);
                RalteroApplication.LogError("Get Products failed", e);
            }
            finally
            {
                // Cleared in every case, so the LoadProducts coroutine stops polling whether the
                // binding worked or not.
                RefreshingProducts = false;
            }
        }

        /// @see IStoreHelper#OnPurchaseComplete(AsyncCallResult<IPlatformPurchase>)
        public void OnPurchaseComplete(AsyncCallResult<IPlatformPurchase> result)
        {
            // Platform store callback that ends the current transaction. Reading the result
            // succeeds or fails, and either way the transaction is completed and cleared.
            try
            {
                IPlatformPurchase purchase = result.Result;
                AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "Complete Purchase", string.Format("Purchase completed successfully for product='{0}' with transactionId='{1}'", purchase.ProductId, purchase.TransactionId));
                CompleteTransactionInProgress(true);
            }
            catch (Exception e)
            {
                AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "Complete Purchase", e);
                RalteroApplication.LogError("Purchase Error", e);
                CompleteTransactionInProgress(e);
            }

            // See if there are any purchases left to verify
            if (PurchasesToBeVerified.Count > 0)
            {
                // One queued purchase is verified per completion; its own completion then takes
                // out the next one.
                IPlatformPurchase purchase = PurchasesToBeVerified.Dequeue();
                AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "OnPurchaseComplete", string.Format("Dequeueing purchase for product='{0}' with transactionId='{1}' to be verified.", purchase.ProductId, purchase.TransactionId));
                OnVerifyPurchase(purchase);
            }
        }

        /// @see IStoreHelper#OnVerifyPurchase(IPlatformPurchase)
        public void OnVerifyPurchase(IPlatformPurchase purchase)
        {
            // Called by the platform store once a purchase has been paid. The purchase is tied to
            // a transaction and sent to the proxy for verification.
            AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "Verify Purchase", string.Format("Verifying purchase for product='{0}' with transactionId='{1}'", purchase.ProductId, purchase.TransactionId));

            // Verify purchase will be where game/application should grant content to the user
            // if the payment server responds to the OnPayment call and not just the rest call
            StoreTransaction transaction;
            // A matching product attaches the purchase to the current transaction. A different
            // product is queued. With no transaction, a new one is built from the purchase; it has
            // no handler or observer, but the rest of the flow has a transaction to use.
            if (TransactionInProgress != null)
            {
                if (TransactionInProgress.ProductId.Equals(purchase.ProductId))
                {
                    TransactionInProgress.PlatformPurchase = purchase;
                }
                else
                {
                    AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "OnVerifyPurchase", string.Format("A purchase is already in progress, queueing purchase for product='{0}' with transactionId='{1}' to be verified.", purchase.ProductId, purchase.TransactionId));
                    PurchasesToBeVerified.Enqueue(purchase);
                }
            }
            else
            {
                transaction = new StoreTransaction(purchase);
                TransactionInProgress = transaction; ////Adding transaction in process to avoid breaking existing purchase calls
            }

            // Paid notifies only an observer. The proxy receives the payment context, the billing
            // version and the game keyword; transactions built from a purchase have no keyword and
            // fall back to the application's.
            TransactionInProgress.Paid();
            var ralteroService = RalteroApplication.Instance.GetService<IRalteroService>();
            ralteroService.PurchaseTokens(userSession, store.PaymentContext, purchase, store.BillingVersion, TransactionInProgress.GameKeyword ?? RalteroApplication.Instance.ApplicationInfo.GameKeyword, ProxyPurchaseTokensHandler);
        }

        /// <summary>
        /// Handles the proxy's verification reply, confirms the matching transaction and hands the
        /// purchase back to the platform store.
        /// </summary>
        private void ProxyPurchaseTokensHandler(AsyncCallResult result)
        {
            // A null reply is ignored and the transaction is left as it is.
            if (result == null)
            {
                return;
            }

            try
            {
                var receipt = result.GetResult<IVerifiedReceipt>();
                var updateUserBalance = true;
                // Looks through the receipt's product ids for the transaction's product. Each id
                // checked before the match is audited as unmatched, and the loop stops at the
                // first match.
                if (TransactionInProgress != null)
                {
                    foreach (var productId in receipt.ProductIds)
                    {
                        if (TransactionInProgress.ProductId == productId)
                        {
                            IPlatformPurchase paymentPurchase = TransactionInProgress.PlatformPurchase;
                            AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "ProxyPurchaseTokensHandler", string.Format("Completing purchase for product='{0}' with transactionId='{1}'", paymentPurchase.ProductId, paymentPurchase.TransactionId));
                            // Sends the end analytic for the product found in the offering; if the
                            // product is missing, the analytic is skipped but the purchase is
                            // still completed.
                            var ralteroProduct = this.offering[TransactionInProgress.ProductId];

                            if (ralteroProduct != null)
                            {
                                if (ralteroProduct.ProductType == RalteroProductType.Token)
                                {
                                    IAnalyticEvent end = new BundlePurchaseAnalytic(
                                     RalteroApplication.Instance.ActiveUser.Username,
                                     TransactionInProgress.ProductId,
                                     ralteroProduct.PlatformProduct.Price,
                                     ralteroProduct.Price,
                                     ralteroProduct.PlatformProduct.CurrencyCode,
                                     paymentPurchase.TransactionId,
                                     TransactionInProgress.Origin,
                                     1);

                                    RalteroApplication.Instance.SendAnalyticsEvent(end);
                                }
                                else if (ralteroProduct.ProductType == RalteroProductType.Item)
                                {
                                    // do not update the balance if an lootpack is purchased.
                                    // the platform store need to calculate the balance
                                    updateUserBalance = false;
                                    IAnalyticEvent itemEndPurchase = new BoostBundlePurchaseAnalytic(
                                    RalteroApplication.Instance.ActiveUser.Username,
                                    TransactionInProgress.ProductId,
                                    ralteroProduct.PlatformProduct.Price,
                                    ralteroProduct.Price,
                                    ralteroProduct.PlatformProduct.CurrencyCode,
                                    paymentPurchase.TransactionId,
                                    1);

                                    RalteroApplication.Instance.SendAnalyticsEvent(itemEndPurchase);
                                }
                            }

                            // Verified notifies an observer, and CompletePurchase returns the
                            // purchase to the platform store. The transaction stays in progress
                            // until CompleteTransactionInProgress runs, as OnPurchaseComplete
                            // does.
                            TransactionInProgress.Verified();
                            store.CompletePurchase(paymentPurchase);
                            break;
                        }
                        else
                        {
                            AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "ProxyPurchaseTokensHandler", string.Format("No Transaction in Progress for product='{0}'. Unable to complete purchases", productId));
                        }
                    }
                }
                else
                {
                    AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "ProxyPurchaseTokensHandler", "No Transaction in Progress. Unable to complete purchases");
                }

                // The receipt's token balance is applied unless a matched item product cleared the
                // flag. It is also applied when no transaction matched.
                if (updateUserBalance)
                {
                    RalteroApplication.Instance.UserService.ActiveUser.SetTokenBalance(receipt.TokenBalance);
                }
            }
            catch (Exception e)
            {
                // A failure while reading or handling the receipt fails and clears the transaction
                // in progress.
                AuditHelper.Audit(AuditSeverity.Critical, "Purchase", "ProxyPurchaseTokensHandler", string.Format("Exception thrown from purchase response {0}", e));
                CompleteTransactionInProgress(e);
            }
        }

        // core proxy handlers
        private void ProxyGetTokenOffersHandler(AsyncCallResult result)
        {
            // New offers replace the bundles when none exist, when they differ by Equals, or when
            // the current bundles lack platform products. The flag then drops to false, and
            // OnGetProducts ends the refresh later. If nothing changed, the refresh ends here and
            // the flag keeps its value.
            ITokenBundleOffers newBundles = result.GetResult<ITokenBundleOffers>();
            if (offering.TokenBundles == null || !newBundles.Equals(offering.TokenBundles) || !offering.TokenBundles.HasPlatformProducts)
            {
                ProductsUpToDate = false;
                offering.SetTokenBundles(newBundles);

                // Requests platform products for every id in the offering, including item products
                // added through GetProduct, not only the new bundles.
                store.GetProducts(offering.ProductIds);

                // When a new sale with an image is available clear the icon so it can be refreshed
                SaleIcon = null;
            }
            else
            {
                RefreshingProducts = false;
            }
        }

        /// <summary>
        /// Handles the proxy's answer to GetProduct: the product is added and its platform product
        /// requested, so WaitForGetProduct can see both.
        /// </summary>
        private void ProxyGetProductHandler(AsyncCallResult result)
        {
            try
            {
                var product = result.GetResult<IRalteroProduct>();
                AuditHelper.Audit(AuditSeverity.Info, "GetProduct", "ProxyGetProductHandler", string.Format("Product returned from the proxy : {0}", product));
                // AddProduct ignores an id already present, but the platform product is requested
                // either way.
                offering.AddProduct(product);
                store.GetProducts(new string[] { product.ProductId });
            }
            catch (Exception e)
            {
                // A failure is only audited, so a waiting WaitForGetProduct ends with its timeout
                // exception.
                AuditHelper.Audit(AuditSeverity.Critical, "GetProduct", "ProxyGetProductHandler", e);
            }
        }

        #region IServiceExtender

        /// <summary>
        /// Nothing to do at start; the constructor has already scheduled the refresh timer.
        /// </summary>
        public void OnStart(IServiceDiscovery serviceProvider)
        {
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            this.AuditHelper.Audit(AuditSeverity.Info, "Removing", "OnStop", "Stopping the Store Service");

            try
            {
                // Clearing the timer service stops further LoadProducts runs; an error here is
                // audited instead of thrown.
                this.TimerEventService.Clear();
            }
            catch (Exception e)
            {
                this.AuditHelper.Audit(AuditSeverity.Error, "Error Removing", "OnStop", e);
            }
        }

        #endregion

        /// <summary>
        /// Store product offering model
        /// </summary>
        private class ProductOffering
        {
            /// <summary>
            /// Products keyed by ProductId, holding token bundles and individually fetched products
            /// alike.
            /// </summary>
            private Dictionary<string, IRalteroProduct> ralteroProducts;

            private AuditHelper auditHelper;

            public ProductOffering()
            {
                ralteroProducts = new Dictionary<string, IRalteroProduct>();
            }

            /// <summary>
            /// The first product stored under an id wins; later duplicates are logged at warning
            /// level and dropped.
            /// </summary>
            public void AddProduct(IRalteroProduct product)
            {
                string storeId = product.ProductId;
                if (!ralteroProducts.ContainsKey(storeId))
                {
                    AuditHelper.AuditDebug("AddProduct", "Adding Product", string.Format("Adding product {0} with product id {1}", product, storeId));
                    ralteroProducts.Add(storeId, product);
                }
                else
                {
                    AuditHelper.Audit(AuditSeverity.Warn, "AddProduct", "ProductOffering", string.Format("Duplicate entry in product list for product='{0}', ignoring", product.ProductId));
                }
            }

            /// <summary>
            /// Replaces all token products and keeps the others. Ids are gathered first, because
            /// removing entries while enumerating the dictionary's values would throw
            /// InvalidOperationException.
            /// </summary>
            public void SetTokenBundles(ITokenBundleOffers tokenBundles)
            {
                TokenBundles = tokenBundles;

                // remove old token bundle products
                IList<string> removeProductIds = new List<string>();
                foreach (var product in ralteroProducts.Values)
                {
                    if (product.ProductType == RalteroProductType.Token)
                    {
                        removeProductIds.Add(product.ProductId);
                    }
                }

                foreach (var productId in removeProductIds)
                {
                    ralteroProducts.Remove(productId);
                }

                // The foreach casts each offer to TokenBundle, so an element of any other type
                // throws InvalidCastException.
                foreach (TokenBundle bundle in tokenBundles)
                {
                    AddProduct(bundle);
                }
            }

            public IRalteroProduct this[string productId]
            {
                get
                {
                    IRalteroProduct product;

                    // TryGetValue leaves product null for a missing id, so callers get null
                    // instead of KeyNotFoundException.
                    ralteroProducts.TryGetValue(productId, out product);
                    return product;
                }
            }

            public string[] ProductIds
            {
                get
                {
                    // Builds a new array on every read, sized to the current product count and in
                    // dictionary enumeration order.
                    string[] productIds = new string[ralteroProducts.Values.Count];
                    int counter = 0;
                    IEnumerator<IRalteroProduct> enumerator = ralteroProducts.Values.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        productIds[counter] = enumerator.Current.ProductId;
                        counter++;
                    }

                    return productIds;
                }
            }

            public ITokenBundleOffers TokenBundles { get; private set; }

            /// <summary>
            /// Get a list of products of a single type. Provides an API object with the information about
            /// a store and platform product in a single object.
            /// </summary>
            /// <param name="type">Product type</param>
            /// <returns></returns>
            public IEnumerable<IRalteroProduct> GetRalteroProducts(RalteroProductType type)
            {
                // Copies matches into a new dictionary, so the caller's collection is unaffected
                // by later changes to the offering's own product set.
                Dictionary<string, IRalteroProduct> products = new Dictionary<string, IRalteroProduct>();
                foreach (var product in ralteroProducts.Values)
                {
                    if (product.ProductType == type)
                    {
                        products.Add(product.ProductId, product);
                    }
                }

                return products.Values;
            }

            /// <summary>
            /// Bind the platform products with the product information around store item costs
            /// </summary>
            /// <param name="products">Platform products</param>
            /// <param name="paymentContext">Payment context for the store</param>
            public void BindPlatformProducts(IEnumerable<IPlatformProduct> products, string paymentContext)
            {
                // Known ids get their platform product set on the shared product object, so
                // products handed out earlier see the binding too. Unknown ids are only logged at
                // warning level.
                foreach (var platform in products)
                {
                    if (ralteroProducts.ContainsKey(platform.ProductId))
                    {
                        var proxy = ralteroProducts[platform.ProductId];
                        proxy.PlatformProduct = platform;
                        AuditHelper.Audit("Product Binding", platform.ProductId, string.Format("Store binding for product '{0}' established with Provider='{1}'", platform.ProductId, paymentContext));
                    }
                    else
                    {
                        AuditHelper.Audit(AuditSeverity.Warn, "Product Binding", platform.ProductId, string.Format("Store binding failed for unknown product '{0}' from Provider='{1}'", platform.ProductId, paymentContext));
                    }
                }
            }

            private AuditHelper AuditHelper
            {
                get
                {
                    if (auditHelper == null)
                    {
                        auditHelper = new AuditHelper(this);
                    }

                    return auditHelper;
                }
            }
        }

        /// <summary>
        /// Store transaction management to compensate for async awaits.
        /// </summary>
        private class StoreTransaction
        {
            /// <summary>
            /// A transaction carries either a result handler (this constructor), an observer (the
            /// next), or neither (the one built from a platform purchase). Every notification below
            /// catches and discards exceptions from the caller.
            /// </summary>
            public StoreTransaction(string productId, string gameKeyword, string origin, AsyncResultHandler onPurchaseComplete)
            {
                this.ProductId = productId;
                this.GameKeyword = gameKeyword;
                this.OnPurchaseCompleteHandler = onPurchaseComplete;
                this.Origin = origin;
            }

            public StoreTransaction(string productId, string gameKeyword, IPurchaseObserver observer)
            {
                this.ProductId = productId;
                this.GameKeyword = gameKeyword;
                this.TransactionObserver = observer;
            }

            /// <summary>
            /// Built for a purchase that arrived without a transaction; it has no handler,
            /// observer, origin or game keyword, so its notifications do nothing.
            /// </summary>
            public StoreTransaction(IPlatformPurchase purchase)
            {
                this.ProductId = purchase.ProductId;
                this.PlatformPurchase = purchase;
            }

            private AsyncResultHandler OnPurchaseCompleteHandler { get; set; }

            private IPurchaseObserver TransactionObserver { get; set; }

            public string ProductId { get; private set; }

            public string Origin { get; private set; }

            public IPlatformPurchase PlatformPurchase { get; set; }

            public string GameKeyword { get; private set; }

            public void Paid()
            {
                // Payment notice goes only to an observer; a handler-based transaction hears
                // nothing until it completes or fails.
                if (TransactionObserver != null)
                {
                    try
                    {
                        TransactionObserver.OnPayment();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public void Verified()
            {
                // Verification notice goes only to an observer.
                if (TransactionObserver != null)
                {
                    try
                    {
                        TransactionObserver.OnVerify();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public void Complete(bool success)
            {
                // An unsuccessful completion becomes a failure with
                // UnknownPurchaseFailureException and reaches the handler or observer through
                // Failed.
                if (!success)
                {
                    this.Failed(new UnknownPurchaseFailureException());
                    return;
                }

                // On success the handler receives a result built from true, then the observer gets
                // OnComplete.
                if (OnPurchaseCompleteHandler != null)
                {
                    try
                    {
                        OnPurchaseCompleteHandler(new AsyncCallResult(success));
                    }
                    catch (Exception)
                    {
                    }
                }

                if (TransactionObserver != null)
                {
                    try
                    {
                        TransactionObserver.OnComplete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public void Failed(Exception exception)
            {
                // The handler receives the exception as its result, and the observer receives it
                // through OnFail.
                if (OnPurchaseCompleteHandler != null)
                {
                    try
                    {
                        OnPurchaseCompleteHandler(new AsyncCallResult(exception));
                    }
                    catch (Exception)
                    {
                    }
                }

                if (TransactionObserver != null)
                {
                    try
                    {
                        TransactionObserver.OnFail(exception);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
