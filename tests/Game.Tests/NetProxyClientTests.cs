using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Network;
using Raltero.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Boots what the proxy clients run on (RalteroApplication with its coroutine service) and points them
    // at the platform server stand-in through the client's settings.
    static class NetRig
    {
        public const string Secret = "net-tests-secret";

        class AppInfo : IRalteroAppInfo
        {
            public string ProductName { get { return "NetTests"; } }
            public string AppPrefixId { get { return "NetTests"; } }
            public string BoostPrefixId { get { return "NetTests"; } }
            public Version AppVersion { get { return new Version(1, 0, 0); } }
            public string IosPlatformId { get { return "0"; } }
            public string GameKeyword { get { return "net_tests"; } }
            public string AppRegKey { get { return "net_tests"; } }
            public string GuestUserPrefix { get { return "guest"; } }
        }

        public static string StartServer()
        {
            Environment.SetEnvironmentVariable(ClientContext.SecretKeySetting, Secret);
            string url = PlatformServer.Start();
            Environment.SetEnvironmentVariable(ClientContext.ProxyServerUrlSetting, url);
            CryptoUtility.Certificate = X509CertificateLoader.LoadCertificate(PlatformServer.Certificate);
            if (RalteroApplication.Instance == null)
            {
                RalteroApplication.Create(NativePlugin.Instance, new AppInfo());
            }
            if (!RalteroApplication.Instance.HasService(typeof(ICoroutineService)))
            {
                RalteroApplication.Instance.AddService(typeof(ICoroutineService), new CoroutineService());
            }
            return url;
        }

        // Runs frames until the call's handler has been called.
        public static AsyncCallResult Call(Action<AsyncResultHandler> call)
        {
            AsyncCallResult result = null;
            call(r => result = r);
            for (int i = 0; i < 2000 && result == null; i++)
            {
                PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(2);
            }
            Assert.NotNull(result);
            return result;
        }

        public static int ErrorCode(AsyncCallResult result)
        {
            Assert.False(result.HasResult);
            return Assert.IsAssignableFrom<ProxyClientException>(result.Exception).ErrorCode;
        }
    }

    public class NetProxyClientTests : IDisposable
    {
        readonly ProxyClient proxy;

        public NetProxyClientTests()
        {
            NetRig.StartServer();
            proxy = new ProxyClient(new ClientContext());
            RalteroApplication.Instance.AddService(typeof(IProxyClient), proxy);
        }

        public void Dispose()
        {
            PlatformServer.Stop();
        }

        [Fact]
        public void SignedRequestIsCheckedByTheServerAndAWrongKeyIsRefused()
        {
            var config = NetRig.Call(h => proxy.GetConfiguration(h));
            Assert.IsAssignableFrom<IRalteroConfiguration>(config.Result);

            Environment.SetEnvironmentVariable(ClientContext.SecretKeySetting, "not-the-secret");
            var forged = new ProxyClient(new ClientContext());
            Environment.SetEnvironmentVariable(ClientContext.SecretKeySetting, NetRig.Secret);

            Assert.Equal(PlatformServer.InvalidSignature, NetRig.ErrorCode(NetRig.Call(h => forged.GetConfiguration(h))));
            Assert.Single(PlatformServer.Posted("getConfiguration", ""));
        }

        [Fact]
        public void GuestLoginCreatesTheAccountOnceAndAWrongPasswordIsReported()
        {
            var login = new LoginService();
            var first = NetRig.Call(h => login.LoginGuestUser(h)).GetResult<IUserSession>();
            var again = NetRig.Call(h => login.LoginGuestUser(h)).GetResult<IUserSession>();

            Assert.StartsWith(RalteroApplication.Instance.ApplicationInfo.GuestUserPrefix, first.Username);
            Assert.Equal(ProxyContextType.Guest, first.UserProxyContext);
            Assert.Equal(0L, first.TokenBalance);
            Assert.NotEqual(first.SessionId, again.SessionId);
            Assert.Equal(first.Session["user_id"], again.Session["user_id"]);

            var wrong = NetRig.Call(h => login.Login(first.Username, "wrong-password", h));
            Assert.Equal(PlatformServer.InvalidCredentials, NetRig.ErrorCode(wrong));
            var unknown = NetRig.Call(h => login.Login("nobody", "password", h));
            Assert.Equal(PlatformServer.InvalidCredentials, NetRig.ErrorCode(unknown));
        }

        [Fact]
        public void RegistrationRefusesATakenNameAndTheNewAccountLogsIn()
        {
            var registered = NetRig.Call(h => proxy.RegisterUser("player1", "pass-1", "player1@example.com", h)).GetResult<IUserSession>();
            Assert.Equal("player1@example.com", registered.Email);
            Assert.Equal(ProxyContextType.Raltero, registered.UserProxyContext);

            var taken = NetRig.Call(h => proxy.RegisterUser("player1", "other", "other@example.com", h));
            Assert.Equal(PlatformServer.UsernameTaken, NetRig.ErrorCode(taken));
            var login = NetRig.Call(h => proxy.Login("player1", "pass-1", h)).GetResult<IUserSession>();
            Assert.Equal(registered.Session["user_id"], login.Session["user_id"]);
        }

        [Fact]
        public void TokenBalanceFollowsAdjustmentsAndRefusesAnOverdraw()
        {
            var session = NetRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();

            Assert.Equal(250L, NetRig.Call(h => proxy.AdjustPlayerTokenBalance(session, 250, "net_tests", h)).Result);
            Assert.Equal(PlatformServer.InsufficientFunds,
                NetRig.ErrorCode(NetRig.Call(h => proxy.AdjustPlayerTokenBalance(session, -300, "net_tests", h))));
            Assert.Equal(250L, NetRig.Call(h => proxy.GetTokenBalance(session, 0, h)).Result);
        }

        [Fact]
        public void SessionCallsParseTheServersAnswersAndAnEndedSessionIsRefused()
        {
            var session = NetRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();

            Assert.Empty(NetRig.Call(h => proxy.GetTokenOffers(session, h)).GetResult<ITokenBundleOffers>());
            Assert.Empty(NetRig.Call(h => proxy.GetNewsFeed(session, h)).GetResult<IRalteroNewsfeed>());
            Assert.Empty(NetRig.Call(h => proxy.GetPromoStatus(session, h)).GetResult<IRalteroPromoTracker>());
            Assert.Empty(NetRig.Call(h => proxy.GetAnnouncements(session, h)).GetResult<IList<IRalteroAnnouncement>>());

            proxy.Logout(session);
            for (int i = 0; i < 2000 && PlatformServer.Posted("accountLogout", session.Username).Count == 0; i++)
            {
                PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(2);
            }
            var afterLogout = NetRig.Call(h => proxy.GetTokenOffers(session, h));
            Assert.Equal(PlatformServer.InvalidSession, NetRig.ErrorCode(afterLogout));
        }

        [Fact]
        public void ReportedEventsAreKeptPerUserInOrder()
        {
            var session = NetRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();

            Assert.True(NetRig.Call(h => proxy.ReportEvent(session, "game", "start", null, "first", null, h)).GetResult<bool>());
            Assert.True(NetRig.Call(h => proxy.ReportEvent(session, "game", "end", null, "second", null, h)).GetResult<bool>());

            var events = PlatformServer.Posted("notifyEvent", session.Username);
            Assert.Equal(new[] { "start", "end" }, new[] { (string)events[0]["action"], (string)events[1]["action"] });
            Assert.Empty(PlatformServer.Posted("notifyEvent", "someone_else"));
        }
    }
}
