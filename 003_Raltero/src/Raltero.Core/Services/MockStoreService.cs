/*
 * Answers store calls from fixed in-memory data and timed coroutines instead of real purchases.
 * The constructor stores one token bundle under the key "fake". GetProduct returns that bundle for
 * "faketokens" and builds a Boost for any other id. Results reach handlers after delays run on
 * RalteroBehaviour. Purchases succeed unless the id equals
 * BoostPurchaseService.TestPurchaseFailure. The two events are never raised, and several members
 * throw NotImplementedException.
 */
using System;
using Raltero.Api;
using Raltero.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Raltero.Core.Services {
    public class MockStoreService : IStoreService {

        /// <summary>
        /// The dictionary key is "fake" while the bundle's product_id is "faketokens", so
        /// GetProduct maps the id to the key itself.
        /// </summary>
        private Dictionary<string, IRalteroProduct> fakeProducts;

        public MockStoreService() {
            var attributesToken = new Dictionary<string, object>();
            attributesToken.Add("product_id", "faketokens");
            attributesToken.Add("purchase_amount", 0.99);
            attributesToken.Add("paid_tokens", 10000);
            attributesToken.Add("free_tokens", 0);
            attributesToken.Add("total_tokens", 10000);
            attributesToken.Add("display_description", "Offline Tokens");
            var fakeToken = new Raltero.Api.TokenBundle(attributesToken);

            fakeProducts = new Dictionary<string, IRalteroProduct>();
            fakeProducts.Add("fake", fakeToken);
        }

        /// <summary>
        /// The sale values are constant: 30 seconds remaining with no timer.
        /// </summary>
        public long TokenSaleSecondsRemaining { get { return 30; } }
        public bool TokenSaleHasTimer { get { return false; } }

        public event EventHandler<EventArgs> ProductsUpdated;
        public event EventHandler<EventArgs> ProductsLoading;

        /// <summary>
        /// The type filter is ignored and every product is returned.
        /// </summary>
        public IEnumerable<IRalteroProduct> GetProducts(RalteroProductType type) {
            return GetProducts();
        }

        public IEnumerable<IRalteroProduct> GetProducts() {
            // The values are copied into a new array, so changes to the returned array do not
            // touch the dictionary.
            IRalteroProduct[] products = new IRalteroProduct[fakeProducts.Values.Count];
            fakeProducts.Values.CopyTo(products, 0);
            return products;
        }

        public void GetProduct(string productId, AsyncResultHandler<IRalteroProduct> clientHandler) {
            IRalteroProduct product;
            if (productId == "faketokens")
                product = fakeProducts["fake"];
            else
            {
                // Every other id gets a fresh Boost on each call, carrying the requested id and
                // fixed attributes. Its price is the string "1.99", whereas the token bundle uses
                // the number 0.99.
                var attributesBoost = new Dictionary<string, object>();
                attributesBoost.Add("product_id", productId);
                attributesBoost.Add("tbm_id", "2001");
                attributesBoost.Add("purchase_amount", "1.99");
                attributesBoost.Add("display_description", "Extra Balls Boost!");
                product = new Boost(attributesBoost);
            }
            // GetProduct returns at once, and the handler receives the product 5 seconds later.
            RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(DelayResponse(clientHandler, product));
        }

        public void GetSaleIcon(AsyncResultHandler<Texture2D> clientHandler) {
            throw new NotImplementedException();
        }

        public void PurchaseProduct(string productId, IGameDescriptor gameDescriptor, string origin,
            AsyncResultHandler clientHandler) {
            bool purchaseResult = true;

            // A null productId throws here before any coroutine starts.
            if (productId.Equals(BoostPurchaseService.TestPurchaseFailure))
                purchaseResult = false;

            RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(DelayResponse(clientHandler, purchaseResult));

            // "faketokens" credits 10000 immediately, while the success result reaches the handler
            // only 5 seconds later.
            if(productId == "faketokens")
                RalteroApplication.Instance.AdjustForWinnings(10000);
        }

        public void PurchaseProduct(string productId, IGameDescriptor gameDescriptor, IPurchaseObserver observer) {
            bool purchaseResult = true;

            if (productId.Equals(BoostPurchaseService.TestPurchaseFailure))
                purchaseResult = false;

            // This observer overload never credits tokens, even for "faketokens".
            RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(DelayResponse(observer, purchaseResult));
        }



        public bool ProductsUpToDate {
            get { throw new NotImplementedException(); }
        }

        public bool IsSaleInProgress {
            get { throw new NotImplementedException(); }
        }

        #region Support Functions

        /// <summary>
        /// The result is passed as a plain object inside a non-generic AsyncCallResult.
        /// </summary>
        private IEnumerator DelayResponse(AsyncResultHandler handler, object result) {
            yield return new WaitForSeconds(5.0f);
            handler(new AsyncCallResult(result));
        }

        private IEnumerator DelayResponse<T>(AsyncResultHandler<T> handler, T result) {
            yield return new WaitForSeconds(5.0f);
            handler(new AsyncCallResult<T>(result));
        }

        /// <summary>
        /// OnPayment runs at once, OnVerify after 2.5 seconds, and OnComplete or OnFail after 5
        /// seconds in total.
        /// </summary>
        private IEnumerator DelayResponse(IPurchaseObserver observer, bool result) {
            observer.OnPayment();
            yield return new WaitForSeconds(2.5f);
            observer.OnVerify();
            yield return new WaitForSeconds(2.5f);

            if (result)
                observer.OnComplete();
            else
                observer.OnFail(new UnknownPurchaseFailureException());
        }
        #endregion
    }
}
