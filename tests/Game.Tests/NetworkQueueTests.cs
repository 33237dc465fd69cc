using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Network;
using Raltero.NetworkPlus;
using Raltero.NetworkPlus.Proxy;
using Raltero.Utils;
using Raltero.Utils.Queue;
using Xunit;

namespace Game.Tests
{
    public class NetworkQueueTests : IDisposable
    {
        class SerialPolicy : IOperationQueuePolicy
        {
            public int MaxItems { get { return 10; } }
            public bool IsSerial { get { return true; } }
            public int MaxProcessors { get { return 1; } }
            public ThreadPriority Priority { get { return ThreadPriority.Normal; } }
            public RetryWaitSemantics RetryWait { get { return RetryWaitSemantics.Queued; } }
            public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation) { return null; }
        }

        // A loopback server that answers the first failures requests with HTTP 500, then with a proxy result.
        class FlakyServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            int hits;

            public FlakyServer(int failures)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        bool fail = Interlocked.Increment(ref hits) <= failures;
                        byte[] body = Encoding.UTF8.GetBytes("{\"result\":{\"restresponse\":\"kept\"}}");
                        context.Response.StatusCode = fail ? 500 : 200;
                        context.Response.OutputStream.Write(body, 0, fail ? 0 : body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public string Url { get; private set; }
            public int Hits { get { return hits; } }
            public void Dispose() { listener.Close(); }
        }

        static readonly UserSession Session = new UserSession(new Dictionary<string, object>
        {
            { "result", new Dictionary<string, object>
                {
                    { "user", new Dictionary<string, object> { { "username", "guest_queue" } } },
                    { "session", new Dictionary<string, object> { { "id", "queue-session" } } }
                }
            }
        });

        public NetworkQueueTests()
        {
            NetRig.StartServer();
        }

        public void Dispose()
        {
            if (RalteroApplication.Instance.HasService(typeof(IProxyClientPlus)))
            {
                RalteroApplication.Instance.RemoveService<IProxyClientPlus>();
            }
            PlatformServer.Stop();
        }

        [Fact]
        public void SerialQueueDeliversSignedRequestsInOrder()
        {
            var context = new ClientContext();
            var queue = new NetworkQueue("netTests", new SerialPolicy());
            var sent = new List<RalteroProxyFormRequest>();
            for (int i = 0; i < 5; i++)
            {
                var data = new Dictionary<string, object> { { "class", "net" }, { "type", "queue" }, { "verb", "send" }, { "seq", (long)i } };
                var request = new RalteroProxyFormRequest(context, new ReportAnalyticRequestHandler(null, data, null), null);
                sent.Add(request);
                queue.SendRequest(request);
            }

            foreach (var request in sent)
            {
                var response = (RalteroProxyFormRequest)queue.ReadResponse(TimeSpan.FromSeconds(10));
                Assert.Same(request, response);
                Assert.True(response.ProxyResponse.HasResult);
            }
            var posted = PlatformServer.Posted("reportAnalyticEvent", "");
            Assert.Equal(new object[] { 0L, 1L, 2L, 3L, 4L }, new List<Dictionary<string, object>>(posted).ConvertAll(p => p["seq"]));
            queue.Close(false);
        }

        [Fact]
        public void AnalyticsReachTheServerForTheSessionsUser()
        {
            RalteroApplication.Instance.AddService(typeof(IProxyClient), new ProxyClient(new ClientContext()));
            var session = NetRig.Call(h => new LoginService().LoginGuestUser(h)).GetResult<IUserSession>();
            var plus = new ProxyClientPlus(new ClientContext());
            RalteroApplication.Instance.AddService(typeof(IProxyClientPlus), plus);

            plus.ReportAnalytic(session, new Dictionary<string, object> { { "class", "Game" }, { "type", "Level" }, { "verb", "Start" } });
            for (int i = 0; i < 2000 && PlatformServer.Posted("reportAnalyticEvent", session.Username).Count == 0; i++)
            {
                Thread.Sleep(2);
            }

            Assert.Equal("Start", PlatformServer.Posted("reportAnalyticEvent", session.Username)[0]["verb"]);
        }

        [Fact]
        public void ProxyQueueRetriesAFailedRequestUntilItGoesThrough()
        {
            using (var server = new FlakyServer(1))
            {
                Environment.SetEnvironmentVariable(ClientContext.ProxyServerUrlSetting, server.Url);
                var plus = new ProxyClientPlus(new ClientContext());
                RalteroApplication.Instance.AddService(typeof(IProxyClientPlus), plus);

                var result = NetRig.Call(h => plus.RestPostRequest("scores", Session, new Dictionary<string, object> { { "score", 5L } }, h));

                Assert.Equal("kept", result.Result);
                Assert.Equal(2, server.Hits);
            }
        }

        [Fact]
        public void ARequestSentWithATimeoutEndsWhenItRunsOut()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var request = new GenericHttpNetworkRequest(new Uri(string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)silent.LocalEndpoint).Port)));
                var clock = System.Diagnostics.Stopwatch.StartNew();
                AsyncCallResult result = request.Send(TimeSpan.FromMilliseconds(300));
                Assert.NotNull(result.Exception);
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void ProxyQueueGivesUpAfterThreeFailures()
        {
            using (var server = new FlakyServer(int.MaxValue))
            {
                Environment.SetEnvironmentVariable(ClientContext.ProxyServerUrlSetting, server.Url);
                var plus = new ProxyClientPlus(new ClientContext());
                RalteroApplication.Instance.AddService(typeof(IProxyClientPlus), plus);

                var result = NetRig.Call(h => plus.RestGetRequest("scores", Session, h));

                Assert.IsAssignableFrom<ProxyClientException>(result.Exception);
                Assert.Equal(3, server.Hits);
            }
        }
    }
}
