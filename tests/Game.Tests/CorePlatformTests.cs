using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Core.Settings;
using Raltero.Network;
using Raltero.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The core services' jobs against the platform server stand-in and the device stand-in.
    public class CorePlatformTests : IDisposable
    {
        readonly ProxyClient proxy;
        readonly List<Type> added = new List<Type>();

        public CorePlatformTests()
        {
            proxy = CoreRig.StartServer();
        }

        public void Dispose()
        {
            foreach (var type in added)
            {
                RalteroApplication.Instance.Remove(type);
            }
            PlatformServer.Stop();
        }

        // Adds a service for this test; it goes again when the test ends.
        T Add<T>(T service) where T : class
        {
            RalteroApplication.Instance.AddService(typeof(T), service);
            added.Add(typeof(T));
            return service;
        }

        static IUserSession GuestLogin()
        {
            return CoreRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();
        }

        [Fact]
        public void RalteroServiceRetriesACallThatGotNoResponseAndPassesOtherFailuresOn()
        {
            var app = RalteroApplication.Instance;
            var session = GuestLogin();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string serverUrl = Environment.GetEnvironmentVariable(ClientContext.ProxyServerUrlSetting);
            Environment.SetEnvironmentVariable(ClientContext.ProxyServerUrlSetting, string.Format("http://127.0.0.1:{0}/", closedPort));
            app.AddService(typeof(IProxyClient), new ProxyClient(new ClientContext()));
            Environment.SetEnvironmentVariable(ClientContext.ProxyServerUrlSetting, serverUrl);

            var service = new RalteroService();
            var results = new List<AsyncCallResult>();
            service.GetTokenOffers(session, results.Add);
            CoreRig.RunUntil(() => false, 50);
            Assert.Empty(results);

            // The server is reachable again: the retry gets the offers.
            app.AddService(typeof(IProxyClient), proxy);
            Assert.True(CoreRig.RunUntil(() => results.Count > 0));
            Assert.True(results[0].HasResult);
            Assert.IsAssignableFrom<ITokenBundleOffers>(results[0].Result);
            Assert.Single(PlatformServer.Posted("getTokenOffers", session.Username));

            // A refusal by the server is handed on at once, not retried.
            results.Clear();
            service.GetProduct("coretests_unknown", session, results.Add);
            Assert.True(CoreRig.RunUntil(() => results.Count > 0));
            Assert.Equal(PlatformServer.NotFound, Assert.IsAssignableFrom<ProxyClientException>(results[0].Exception).ErrorCode);
            CoreRig.RunUntil(() => false, 150);
            Assert.Single(results);
            Assert.Single(PlatformServer.Posted("getProduct", session.Username));
        }

        [Fact]
        public void GuestLoginActivatesTheUserAndItsLastLoginIsKeptUntilLogout()
        {
            var app = RalteroApplication.Instance;
            var analytics = Add<IAnalyticEventService>(new AnalyticEventService());
            var heard = new List<IAnalyticEvent>();
            analytics.AllEvents += heard.Add;
            Add<IUserService>(new UserService());
            Add<IRalteroSettings>(new RalteroSettings());
            Add<IAccountServices>(new GuestAccountServices());

            var session = GuestLogin();
            var users = app.UserService;
            users.ActiveUser = users.CreateUser(session);

            Assert.True(app.ActiveUser.IsGuest);
            Assert.True(CoreRig.RunUntil(() => heard.Exists(e => e is LoginUserAnalytic)));
            ILoginRecord lastLogin = new RalteroSettings().LastLogin;
            Assert.Equal(session.Username, lastLogin.Username);
            Assert.Equal(session.SessionId, lastLogin.RalteroSessionId);
            Assert.Equal(session.LoginProvider, lastLogin.LoginType);

            users.Logout();
            Assert.Null(app.ActiveUser);
            Assert.Null(new RalteroSettings().LastLogin);
            Assert.True(CoreRig.RunUntil(() => PlatformServer.Posted("accountLogout", session.Username).Count == 1));
        }

        [Fact]
        public void AGuestRegistersByUpgradingItsAccountWhichAGuestCanLaterLogInToByUpgrade()
        {
            var app = RalteroApplication.Instance;
            var analytics = Add<IAnalyticEventService>(new AnalyticEventService());
            var heard = new List<IAnalyticEvent>();
            analytics.AllEvents += heard.Add;
            Add<IUserService>(new UserService());
            Add<IAccountServices>(new GuestAccountServices());
            var users = app.UserService;
            var accounts = app.GetRequiredService<IAccountServices>();
            var guest = GuestLogin();
            users.ActiveUser = users.CreateUser(guest);

            var registered = CoreRig.Call(h => accounts.RegisterUser("core_alice", "alice-password", "alice@example.com", h)).GetResult<IUserSession>();
            Assert.Equal("core_alice", registered.Username);
            Assert.Equal(guest.Session["user_id"], registered.Session["user_id"]);
            Assert.IsType<InvalidOperationException>(CoreRig.Call(accounts.RegisterGuestUser).Exception);

            // Back as a new guest on this device, logging in to the registered account goes through the upgrade.
            users.ActiveUser = users.CreateUser(GuestLogin());
            var guestLogin = new GuestLoginService();
            var upgraded = CoreRig.Call(h => guestLogin.Login("core_alice", "alice-password", h)).GetResult<IUserSession>();
            Assert.Equal(registered.Session["user_id"], upgraded.Session["user_id"]);
            Assert.IsType<InvalidOperationException>(CoreRig.Call(guestLogin.LoginGuestUser).Exception);
            Assert.True(CoreRig.RunUntil(() => heard.Exists(e => e is RegisterWithUpgradeAnalytic) && heard.Exists(e => e is LoginWithUpgradeAnalytic)));
        }

        [Fact]
        public void WinningsAreSyncedToTheServersBalanceAndAWagerBeyondTheBalanceIsRefused()
        {
            var app = RalteroApplication.Instance;
            Add<IUserService>(new UserService());
            Add<IAccountServices>(new GuestAccountServices());
            var users = app.UserService;
            users.ActiveUser = users.CreateUser(GuestLogin());
            IUser user = app.ActiveUser;
            var balances = new List<long>();
            user.TokenBalanceChanged += (s, e) => balances.Add(e.Value);

            Assert.Equal(150L, user.AdjustForWinnings(150, "core_bonus"));
            Assert.Throws<InsufficientFundsException>(() => user.AdjustForWager(1000));
            Assert.True(CoreRig.RunUntil(() => PlatformServer.Posted("adjustTokenBalance", user.Username).Count == 1));

            // The balance changed on the server (another device): the user service brings it in.
            CoreRig.Call(h => proxy.AdjustPlayerTokenBalance(user.UserSession, 50, "core_tests", h));
            users.UpdateUserTokenBalance();
            Assert.True(CoreRig.RunUntil(() => user.TokenBalance == 200));
            Assert.Equal(new long[] { 0, 150, 200 }, balances);
        }

        [Fact]
        public void ProviderLoginOnADeviceWithoutAProviderAccountIsReportedAsCancelled()
        {
            var result = CoreRig.Call(h => new LoginService().LoginWithProvider(LoginProviderType.Facebook, h));

            var cancelled = Assert.IsType<LoginCancelledException>(result.Exception);
            Assert.Equal((int)ProxyClientException.ProxyClientErrorCode.LoginCancelled, cancelled.ErrorCode);
        }

        [Fact]
        public void TokenPurchaseIsRefusedWhileTheDevicesBillingOffersNoProducts()
        {
            var app = RalteroApplication.Instance;
            Add<IRalteroService>(new RalteroService());
            const string productId = "coretests_tokens_1000";
            PlatformServer.AddTokenOffer(new Dictionary<string, object>
            {
                { "product_id", productId }, { "purchase_amount", 0.99 }, { "paid_tokens", 1000L },
                { "free_tokens", 0L }, { "total_tokens", 1000L }, { "display_description", "1000 Tokens" }
            });
            var session = GuestLogin();

            var store = new StoreService(session);
            var paid = new List<AsyncCallResult>();
            ProductsLoadingException refused = null;
            Assert.True(CoreRig.RunUntil(() =>
            {
                try
                {
                    store.PurchaseProduct(productId, null, "CoreTests", paid.Add);
                }
                catch (ProductsLoadingException e)
                {
                    refused = e;
                }
                catch (ProductNotAvailableException)
                {
                }
                return refused != null;
            }));

            Assert.Throws<ProductsLoadingException>(() => store.GetProducts());
            CoreRig.RunUntil(() => false, 50);
            Assert.Empty(paid);
            Assert.Empty(PlatformServer.Posted("purchaseTokens", session.Username));
            store.OnStop(app);
        }
    
        [Fact]
        public void APaidPurchaseIsNotCreditedWhenTheServerCannotVerifyItsReceipt()
        {
            var app = RalteroApplication.Instance;
            Add<IRalteroService>(new RalteroService());
            Add<IUserService>(new UserService());
            Add<IAccountServices>(new GuestAccountServices());
            var users = app.UserService;
            var session = GuestLogin();
            users.ActiveUser = users.CreateUser(session);
            var store = new StoreService(session);

            store.OnVerifyPurchase(new PaidPurchase { ProductId = "coretests_tokens_1000", TransactionId = "T-1" });

            Assert.True(CoreRig.RunUntil(() => PlatformServer.Posted("purchaseTokens", session.Username).Count == 1));
            CoreRig.RunUntil(() => false, 100);
            Assert.Single(PlatformServer.Posted("purchaseTokens", session.Username));
            Assert.Equal(0L, app.ActiveUser.TokenBalance);
            Assert.Equal(0L, CoreRig.Call(h => proxy.GetTokenBalance(session, 0, h)).Result);
            store.OnStop(app);
        }
    
        [Fact]
        public void ABoostPurchaseIsReportedFailedWhenTheDevicesBillingCannotPriceIt()
        {
            var app = RalteroApplication.Instance;
            app.AddService(typeof(IRalteroConfiguration), new RalteroConfiguration(new Dictionary<string, object>
            {
                { "store_getproduct_timeout", 1000L }, { "cdn_url", "http://127.0.0.1:1/cdn" }
            }));
            string productId = (app.ApplicationInfo.BoostPrefixId + "extra_moves").ToLower();
            PlatformServer.AddTokenOffer(new Dictionary<string, object>
            {
                { "product_id", productId }, { "purchase_amount", 0.99 }, { "display_description", "Extra Moves" }
            });
            Add<IMessageService>(new LogMessageService());
            bool hadSideloading = app.HasService(typeof(ISideloadingService));
            Add<IGameService>(new GameService());
            if (!hadSideloading)
            {
                added.Add(typeof(ISideloadingService));
            }
            Add<IRalteroService>(new RalteroService());
            var session = GuestLogin();
            var store = Add<IStoreService>(new StoreService(session));
            Add<IBoostPurchaseService>(new BoostPurchaseService());

            Assert.True(app.BoostPurchasingAvailable);
            bool? bought = null;
            app.PurchaseBoost("Extra_Moves", "Extra Moves", new Texture2D(1, 1), r => bought = r.Result);

            Assert.True(CoreRig.RunUntil(() => bought.HasValue));
            Assert.False(bought.Value);
            Assert.Empty(PlatformServer.Posted("purchaseTokens", session.Username));

            // The store knows the server's product; the device's billing never priced it.
            IRalteroProduct known = null;
            store.GetProduct(productId, r => known = r.Result);
            Assert.Equal(productId, known.ProductId);
            Assert.Null(known.PlatformProduct);
            Assert.Single(PlatformServer.Posted("getProduct", session.Username));
        }
    }
}
