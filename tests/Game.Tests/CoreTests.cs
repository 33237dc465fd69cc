using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Raltero.Api;
using Raltero.Core;
using Raltero.Core.Services;
using Raltero.Core.Settings;
using Raltero.Network;
using Raltero.Utils;
using Raltero.Utils.Events;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // What the device's store hands over for a paid purchase (only a test's own call makes one).
    class PaidPurchase : IPlatformPurchase
    {
        public string ProductId { get; set; }
        public string TransactionId { get; set; }

        public Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object> { { "product_id", ProductId }, { "transaction_id", TransactionId } };
        }

        public void Deserialize(Dictionary<string, object> values)
        {
            ProductId = values["product_id"] as string;
            TransactionId = values["transaction_id"] as string;
        }
    }

    // Boots RalteroApplication on the device stand-in with the core services the jobs run on, as
    // UnityEditorUtils.SetupRalteroAPIServices does, and runs the engine stand-in's loop for them.
    static class CoreRig
    {
        public const string Secret = "core-tests-secret";

        class AppInfo : IRalteroAppInfo
        {
            public string ProductName { get { return "CoreTests"; } }
            public string AppPrefixId { get { return "CoreTests"; } }
            public string BoostPrefixId { get { return "coretests_"; } }
            public Version AppVersion { get { return new Version(1, 0, 0); } }
            public string IosPlatformId { get { return "0"; } }
            public string GameKeyword { get { return "core_tests"; } }
            public string AppRegKey { get { return "core_tests"; } }
            public string GuestUserPrefix { get { return "guest"; } }
        }

        public static void Boot()
        {
            if (RalteroApplication.Instance == null)
            {
                RalteroApplication.Create(NativePlugin.Instance, new AppInfo());
            }
            var app = RalteroApplication.Instance;
            if (!app.HasService(typeof(ICoroutineService)))
            {
                app.AddService(typeof(ICoroutineService), new AOCoroutineService(new CoroutineService()));
            }
            if (!app.HasService(typeof(IRalteroConfiguration)))
            {
                app.AddService(typeof(IRalteroConfiguration), new RalteroConfiguration(new Dictionary<string, object>()));
            }
        }

        // Starts the platform server stand-in and points a proxy client at it (as IProxyClient).
        public static ProxyClient StartServer()
        {
            Boot();
            Environment.SetEnvironmentVariable(ClientContext.SecretKeySetting, Secret);
            CryptoUtility.Certificate = X509CertificateLoader.LoadCertificate(PlatformServer.Certificate);
            Environment.SetEnvironmentVariable(ClientContext.ProxyServerUrlSetting, PlatformServer.Start());
            var proxy = new ProxyClient(new ClientContext());
            RalteroApplication.Instance.AddService(typeof(IProxyClient), proxy);
            return proxy;
        }

        // Runs 20 ms frames (letting wall-clock time pass too) until done; false if it never is.
        public static bool RunUntil(Func<bool> done, int frames = 1500)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(1);
            }
            return done();
        }

        // Runs frames until done; the test fails if it never is.
        public static void AssertRunsUntil(Func<bool> done)
        {
            Assert.True(RunUntil(done, 2000));
        }

        public static AsyncCallResult Call(Action<AsyncResultHandler> call)
        {
            AsyncCallResult result = null;
            call(r => result = r);
            Assert.True(RunUntil(() => result != null));
            return result;
        }
    }

    public class CoreTests
    {
        public CoreTests()
        {
            CoreRig.Boot();
        }

        static IEnumerator Count(List<int> ticks, int times)
        {
            for (int i = 0; i < times; i++)
            {
                ticks.Add(i);
                yield return new WaitForSeconds(0.1f);
            }
        }

        [Fact]
        public void CoroutineServiceRunsNamedManagersHoldsThemWhilePausedAndDisablesThemWhenIdle()
        {
            var coroutines = RalteroApplication.Instance.CoroutineService;
            var ticks = new List<int>();
            coroutines.StartCoroutine("CoreTests.Counter", "count", Count(ticks, 3));
            Transform manager = null;
            foreach (Transform root in RalteroApplication.Instance.RalteroGameObject.transform)
            {
                manager = manager ?? root.Find("CoreTests.Counter");
            }
            Assert.True(manager.gameObject.activeSelf);

            Assert.True(CoreRig.RunUntil(() => ticks.Count == 3));
            // Idle managers are switched off through the dispatch service's timer.
            Assert.True(CoreRig.RunUntil(() => !manager.gameObject.activeSelf));

            coroutines.EnableManager("CoreTests.Counter", false);
            var held = new List<int>();
            coroutines.StartCoroutine("CoreTests.Counter", "held", Count(held, 1));
            PlayerLoop.RunFrames(10, 0.02f);
            Assert.Empty(held);

            coroutines.EnableManager("CoreTests.Counter", true);
            Assert.True(CoreRig.RunUntil(() => held.Count == 1));

            // a pause holds a running coroutine where it is, and the resume carries it on to its end
            var paused = new List<int>();
            coroutines.StartCoroutine("CoreTests.Counter", "paused", Count(paused, 3));
            Assert.True(CoreRig.RunUntil(() => paused.Count > 0));
            coroutines.EnableManager("CoreTests.Counter", false);
            int reached = paused.Count;
            PlayerLoop.RunFrames(20, 0.02f);
            Assert.Equal(reached, paused.Count);
            coroutines.EnableManager("CoreTests.Counter", true);
            Assert.True(CoreRig.RunUntil(() => paused.Count == 3));

            var stopped = new List<int>();
            coroutines.StartCoroutine("CoreTests.Counter", "stopped", Count(stopped, 100));
            Assert.True(CoreRig.RunUntil(() => stopped.Count > 0));
            coroutines.StopCoroutines("CoreTests.Counter");
            int count = stopped.Count;
            PlayerLoop.RunFrames(20, 0.02f);
            Assert.Equal(count, stopped.Count);
        }

        static IEnumerator Tick(List<DateTime> fired)
        {
            fired.Add(DateTime.UtcNow);
            yield break;
        }

        [Fact]
        public void TimerEventServiceRepeatsAnItemUntilRemovedAndHoldsItWhileSuspended()
        {
            var timers = new TimerEventService("CoreTests");
            var fired = new List<DateTime>();
            ITimerEventItem item = timers.Add(() => Tick(fired), TimeSpan.FromMilliseconds(30), TimeSpan.FromMilliseconds(30));

            Assert.True(CoreRig.RunUntil(() => fired.Count >= 3));

            timers.Suspend();
            int count = fired.Count;
            Thread.Sleep(100);
            PlayerLoop.RunFrames(10, 0.02f);
            Assert.Equal(count, fired.Count);

            timers.Resume();
            Assert.True(CoreRig.RunUntil(() => fired.Count > count));

            timers.Remove(item);
            Assert.False(timers.HasItems);
            count = fired.Count;
            Thread.Sleep(100);
            PlayerLoop.RunFrames(10, 0.02f);
            Assert.Equal(count, fired.Count);
        }

        [Fact]
        public void AnalyticEventsAreDeliveredOnALaterFrameExtendersFirstAndPastAFailingListener()
        {
            var app = RalteroApplication.Instance;
            var analytics = new AnalyticEventService();
            app.AddService(typeof(IAnalyticEventService), analytics);
            var sent = new ErrorMessageAnalytic("core test");
            var seen = new List<string>();
            analytics.AllEvents += e => { if (e == sent) seen.Add("watcher"); };
            analytics.RegisterForClassEvents(AnalyticEventClass.Error, e => { if (e == sent) throw new InvalidOperationException("listener failed"); });
            analytics.RegisterForClassEvents(AnalyticEventClass.Error, e => { if (e == sent) seen.Add("listener"); });
            analytics.RegisterExtender(AnalyticEventClass.Error, e => { if (e == sent) seen.Add("class extender"); });
            analytics.AllExtenders += e => { if (e == sent) seen.Add("extender"); };

            app.SendAnalyticsEvent(sent);
            Assert.Empty(seen);

            Assert.True(CoreRig.RunUntil(() => seen.Count == 4));
            Assert.Equal(new[] { "extender", "class extender", "listener", "watcher" }, seen);
        }

        [Fact]
        public void EventServiceDeliversTheApplicationsModalStateToItsListenersUntilRemoved()
        {
            var app = RalteroApplication.Instance;
            var bus = new EventService();
            app.AddService(typeof(IEventService), bus);
            var heard = new List<RalteroApplicationState>();
            EventHandler listener = (s, e) => heard.Add(((ValueChangedEventArgs<RalteroApplicationState>)e).Value);
            bus.AddListener("applicationstatechange", listener);

            app.ApplicationState = RalteroApplicationState.Modal;
            app.ApplicationState = RalteroApplicationState.Normal;
            bus.RemoveListener("ApplicationStateChange", listener);
            app.ApplicationState = RalteroApplicationState.Modal;
            app.ApplicationState = RalteroApplicationState.Normal;

            Assert.Equal(new[] { RalteroApplicationState.Modal, RalteroApplicationState.Normal }, heard);
        }

        [Fact]
        public void TheSoundSettingAndUserPropertiesAreKeptForTheNextSession()
        {
            var app = RalteroApplication.Instance;
            app.AddService(typeof(IUserSettings), new UserSettings());
            bool audioOn = !app.UserSettings.AudioState;
            app.UserSettings.AudioState = audioOn;
            app.UserSettings.SetUserProperty("CoreTests.level", 7);
            app.UserSettings.SetUserProperty("CoreTests.removed", "x");
            app.UserSettings.RemoveUserProperty("CoreTests.removed");

            // The next session reads the settings file and the application applies the sound setting.
            app.AddService(typeof(IUserSettings), new UserSettings());
            Assert.Equal(audioOn, app.UserSettings.AudioState);
            Assert.Equal(audioOn ? 1f : 0f, AudioListener.volume);
            Assert.Equal(7, app.UserSettings.GetPropertyAsInt32("CoreTests.level", 0));
            Assert.False(app.UserSettings.HasUserProperty("CoreTests.removed"));
        }

        [Fact]
        public void RetryPolicyRetriesOnlyALostConnectionWithGrowingWaitsUpTo32Seconds()
        {
            var helper = new RalteroRetryingTaskHelper(r => { });
            TimeSpan? wait;
            var lost = new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.NoResponse, "no response"));

            var waits = new List<double>();
            for (int i = 0; i < 9; i++)
            {
                Assert.False(helper.CanAccept(lost, out wait));
                waits.Add(wait.Value.TotalSeconds);
            }
            Assert.Equal(new double[] { 0.5, 1, 2, 4, 8, 16, 32, 32, 32 }, waits);

            Assert.True(helper.CanAccept(new AsyncCallResult(new ProxyClientException(PlatformServer.InvalidCredentials, "refused")), out wait));
            Assert.Null(wait);
            Assert.True(helper.CanAccept(new AsyncCallResult(new InvalidOperationException()), out wait));
        }

        static Dictionary<string, object> Cohort(string type, string value)
        {
            return new Dictionary<string, object> { { "type", type }, { "value", value } };
        }

        [Fact]
        public void CohortFlagsAreReadFromTheServersCohortsWithABaselineWhenAbsent()
        {
            var cohorts = new Dictionary<string, object>
            {
                { "NewMap", Cohort("boolean", "1") }, { "OldMap", Cohort("boolean", "0") }, { "Theme", Cohort("string", "winter") }
            };
            var service = new RalteroCohortsService(cohorts, RalteroCohortsService.cohortType.VIRARITY);

            Assert.True(service.GetBooleanCohort("NewMap"));
            Assert.False(service.GetBooleanCohort("OldMap"));
            Assert.False(service.GetBooleanCohort("Theme"));
            Assert.Equal("winter", service.GetStringCohort("Theme"));
            Assert.Equal("baseline", service.GetStringCohort("Missing"));

            service.AddCohortData(new Dictionary<string, object> { { "Device", Cohort("string", "tablet") } }, RalteroCohortsService.cohortType.deviceCohort);
            Assert.Equal("tablet", service.GetStringCohort("Device"));
            service.RemoveCohortData(RalteroCohortsService.cohortType.deviceCohort);
            Assert.Equal("baseline", service.GetStringCohort("Device"));
            Assert.Equal("winter", service.GetStringCohort("Theme"));
        }

        [Fact]
        public void GuestCredentialsFollowTheDeviceSeed()
        {
            string user, password, email, user2, password2, email2;
            GuestHelpers.GetGuestUserData("device-seed-1", out user, out password, out email);
            GuestHelpers.GetGuestUserData("device-seed-1", out user2, out password2, out email2);
            Assert.Equal(user, user2);
            Assert.Equal(password, password2);

            GuestHelpers.GetGuestUserData("device-seed-2", out user2, out password2, out email2);
            Assert.NotEqual(user, user2);
            Assert.True(GuestHelpers.IsGuestUser(user));
            Assert.False(GuestHelpers.IsGuestUser("alice"));
            Assert.EndsWith("@donotreply.example", email);
        }

        [Fact]
        public void UnityCacheServiceTakesItsSizeAndKeepsVersionsThatDifferInTheirBuildApart()
        {
            Caching.enabled = true;
            var cache = new UnityCacheService(true, 0x2000000);
            Assert.Equal(0x2000000, cache.Size);
            Assert.NotEqual(UnityCacheService.VersionToInt(new Version(1, 2, 3)), UnityCacheService.VersionToInt(new Version(1, 2, 4)));
        }
    }
}
