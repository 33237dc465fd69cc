using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Utils;
using Xunit;

namespace Game.Tests
{
    // The game's purchases (TripeaksIAPManager) over the Raltero store service and the device's store.
    public class TripeaksIAPTests : IDisposable
    {
        readonly StoreService store;

        public TripeaksIAPTests()
        {
            CoreRig.StartServer();
            RalteroApplication.Instance.AddService(typeof(IRalteroService), new RalteroService());
            var session = CoreRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();
            store = new StoreService(session);
            RalteroApplication.Instance.AddService(typeof(IStoreService), store);
        }

        public void Dispose()
        {
            TripeaksIAPManager.StaticCleanUp();
            RalteroApplication.Instance.RemoveService<IStoreService>();
            RalteroApplication.Instance.RemoveService<IRalteroService>();
            PlatformServer.Stop();
        }

        [Fact]
        public void APurchaseTheDevicesStoreRefusesUnpaidIsNeverPendingAndACompletedOneWaitsToBeGrantedOnce()
        {
            int told = 0, completed = 0;
            TripeaksIAPManager.onShouldHandlePendingPurchases += () => told++;
            TripeaksIAPManager.onPurchaseComplete += () => completed++;
            TripeaksIAPManager.StoreReady = true;
            IPlatformStore deviceStore = RalteroApplication.Instance.PlatformProvider.PlatformStore;

            deviceStore.PurchaseProduct("tripeaks_wild_1");
            CoreRig.RunUntil(() => false, 20);
            Assert.Empty(TripeaksIAPManager.GetPendingPurchases("wild"));
            Assert.Equal(0, told + completed);

            deviceStore.CompletePurchase(new PaidPurchase { ProductId = "tripeaks_wild_1", TransactionId = "T-1" });
            var pending = TripeaksIAPManager.GetPendingPurchases("WILD");
            Assert.Single(pending);
            Assert.Equal("T-1", pending[0].TransactionId);
            Assert.Empty(TripeaksIAPManager.GetPendingPurchases("token"));
            Assert.Equal(1, told);
            Assert.Equal(1, completed);

            TripeaksIAPManager.ConsumePurchase(pending[0]);
            Assert.Empty(TripeaksIAPManager.GetPendingPurchases("wild"));
        }

        [Fact]
        public void ProductRequestsGoToTheStoreOneAtATime()
        {
            RalteroApplication.Instance.AddService(typeof(IRalteroConfiguration), new RalteroConfiguration(new Dictionary<string, object>
            {
                { "store_getproduct_timeout", 1000L }, { "cdn_url", "http://127.0.0.1:1/cdn" }
            }));
            string productId = (RalteroApplication.Instance.ApplicationInfo.BoostPrefixId + "extra_moves").ToLower();
            PlatformServer.AddTokenOffer(new Dictionary<string, object> { { "product_id", productId }, { "display_description", "Extra Moves" } });
            Assert.True(TripeaksIAPManager.CanGetProduct);

            AsyncCallResult<IRalteroProduct> answer = null;
            TripeaksIAPManager.GetProduct(store, productId, r => answer = r);
            Assert.False(TripeaksIAPManager.CanGetProduct);

            Assert.True(CoreRig.RunUntil(() => answer != null));
            Assert.True(TripeaksIAPManager.CanGetProduct);
        }

        [Fact]
        public void PriceTextsGiveTheirAmountInCents()
        {
            Assert.Equal(299, PriceHelper.GetPriceInCentsFromText("$2.99"));
            Assert.Equal(299, PriceHelper.GetPriceInCentsFromText("2,99 €"));
            Assert.Equal(100099, PriceHelper.GetPriceInCentsFromText("$1,000.99"));
            Assert.Equal(500, PriceHelper.GetPriceInCentsFromText("¥5"));
            Assert.Equal(0, PriceHelper.GetPriceInCentsFromText("[[tok]]"));
        }
    }
}
