using System;
using System.Collections.Generic;
using System.IO;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The Raltero platform facade (002) as the game boots it: RalteroApplication.Create over the device stand-in,
    // with the core's coroutine and analytics services where a job runs through them.
    public class ApiTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "api-tests-" + Guid.NewGuid().ToString("N"));

        public ApiTests()
        {
            if (RalteroApplication.Instance == null)
            {
                RalteroApplication.Create(NativePlugin.Instance, new TestAppInfo());
            }
            if (!RalteroApplication.Instance.HasService(typeof(ICoreApplication)))
            {
                RalteroApplication.Instance.AddService(typeof(ICoreApplication), new Raltero.Core.CoreApplication());
            }
            RalteroApplication.Instance.AddService(typeof(ICoroutineService), new CoroutineService());
        }

        public void Dispose()
        {
            RalteroApplication.Instance.RemoveService<IAnalyticEventService>();
            RalteroApplication.Instance.RemoveService<ICrittercismService>();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        // Adds the core's analytics service and collects what it hands its listeners, one event a frame.
        private static List<IAnalyticEvent> StartAnalytics()
        {
            var published = new List<IAnalyticEvent>();
            var service = new AnalyticEventService();
            service.AllEvents += published.Add;
            RalteroApplication.Instance.AddService(typeof(IAnalyticEventService), service);
            PlayerLoop.RunFrames(102);      // what was sent while there was none (up to 101 events) is handed on first
            return published;
        }

        // The events of the given kind among those published (other parts of the program publish too).
        private static List<T> Only<T>(List<IAnalyticEvent> published, Predicate<T> mine) where T : class, IAnalyticEvent
        {
            var result = new List<T>();
            foreach (var analyticEvent in published)
            {
                var match = analyticEvent as T;
                if (match != null && mine(match))
                {
                    result.Add(match);
                }
            }
            return result;
        }

        [Fact]
        public void ServicesAreFoundByTypeAndDependentsHearOfThemComingAndGoing()
        {
            var app = RalteroApplication.Instance;
            var crittercism = new Crittercism();
            var heard = new List<string>();
            ServiceDependencyDelegate<ICrittercismService> dependent = (service, isAdded) => heard.Add((isAdded ? "added " : "removed ") + (service == crittercism));

            app.AddDependency(dependent);
            app.AddService(typeof(ICrittercismService), crittercism);
            Assert.Same(crittercism, app.GetService<ICrittercismService>());
            Assert.True(app.HasService(typeof(ICrittercismService)));
            app.RemoveService<ICrittercismService>();
            app.RemoveDependency(dependent);

            Assert.Equal(new[] { "added True", "removed True" }, heard);
            Assert.Null(app.GetService<ICrittercismService>());
            Assert.Throws<ServiceNotAvailableException>(() => app.GetRequiredService<ICrittercismService>());
        }

        [Fact]
        public void BreadcrumbsReachCrashReportingCutTo139Characters()
        {
            var crittercism = new Crittercism();
            RalteroApplication.Instance.AddService(typeof(ICrittercismService), crittercism);

            RalteroApplication.Instance.LeaveBreadcrumb("Purchasing product tokens_1");
            RalteroApplication.Instance.LeaveBreadcrumb(new string('x', 150));

            Assert.Equal("Purchasing product tokens_1", crittercism.Breadcrumbs[0]);
            Assert.Equal(139, crittercism.Breadcrumbs[1].Length);
        }

        [Fact]
        public void DeviceInfoIsTakenInLandscapeWithItsAspectBucketAndResolutionClass()
        {
            var phone = new RalteroDeviceInfo(MobilePlatform.Android, new Version(10, 0), "phone", "generic", 1080, 1920);
            var tablet = new RalteroDeviceInfo(MobilePlatform.Ios, new Version(9, 3), "ipad", "ipad2", 1024, 768);
            var wide = new RalteroDeviceInfo(MobilePlatform.Android, new Version(10, 0), "tablet", "generic", 1280, 800);

            Assert.Equal(new[] { 1920, 1080, 177 }, new[] { phone.ScreenWidth, phone.ScreenHeight, phone.AspectRatio });
            Assert.Equal(MobileResolution.High, phone.Resolution);
            Assert.Equal(133, tablet.AspectRatio);
            Assert.Equal(MobileResolution.Standard, tablet.Resolution);
            Assert.Equal(160, wide.EffectiveAspectRatio);
            Assert.Equal(150, wide.AspectRatio);

            var app = RalteroApplication.Instance;
            Assert.True(app.IsAndroid && app.IsPhone && app.IsAndroidPhone);
            Assert.False(app.IsIos || app.IsTablet || app.IsKindle);
        }

        [Fact]
        public void ProfilesAreSelectedFromTheMostGeneralToTheDeviceAndByPlatformVersion()
        {
            var profiles = new List<RalteroProfileBase>
            {
                new RalteroProfileBase(MobilePlatform.Ios, null, null, null, null, null),
                new RalteroProfileBase(MobilePlatform.Ios, null, null, MobileResolution.Standard, null, null),
                new RalteroProfileBase(MobilePlatform.Ios, "ipad", "ipad2", null, null, VersionExpression.Parse(">=9.0")),
                new RalteroProfileBase(MobilePlatform.Ios, "ipad", null, null, null, VersionExpression.Parse("<9.0")),
                new RalteroProfileBase(MobilePlatform.Android, null, null, null, null, null),
            };

            var selected = new List<string>();
            foreach (var profile in RalteroProfileBase.SelectProfiles(profiles, MobilePlatform.Ios, new Version(9, 3), "ipad", "ipad2", MobileResolution.Standard, 133))
            {
                selected.Add(profile.ProfileKey);
            }

            Assert.Equal(new[] { "/Ios", "/Ios/Standard", "/Ios/ipad/ipad2" }, selected);
        }

        [Fact]
        public void AProfileIsReadFromTheManifestsXmlAndNeedsAPlatform()
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "profile.xml");
            File.WriteAllText(file, "<profile platform=\"Ios\" model=\"ipad\" device=\"ipad2\" resolution=\"Standard\" aspectRatio=\"133\" platformVersion=\"&gt;=9.0\"/>");

            var profile = RalteroProfileBase.Deserialize(Raltero.Utils.Xml.XmlParser.ParseFile(file).RootNode);

            Assert.Equal("/Ios/ipad/ipad2/Standard/133", profile.ProfileKey);
            Assert.True(profile.PlatformVersion.MeetsVersion(new Version(9, 3)));
            Assert.False(profile.PlatformVersion.MeetsVersion(new Version(8, 1)));
            Assert.Throws<FormatException>(() => RalteroProfileBase.Deserialize(new Raltero.Utils.Xml.XmlNode("profile", "")));
        }

        [Fact]
        public void ServerConfigurationIsReadAsTypedSettingsWithDefaultsAndFeatureFlags()
        {
            var config = new RalteroConfiguration(new Dictionary<string, object>
            {
                { "cdn_url", "http://127.0.0.1:1/cdn" },
                { "session_timeout", 1800000L },
                { "store_refresh_interval", 60000L },
                { "new_lobby", "true" },
            });
            RalteroApplication.Instance.AddService(typeof(IRalteroConfiguration), config);

            Assert.Equal("http://127.0.0.1:1/cdn", config.CdnUrl);
            Assert.Equal(TimeSpan.FromMinutes(30), config.SessionTimeout);
            Assert.Equal(TimeSpan.FromMinutes(1), config.StoreRefreshInterval);
            Assert.Equal(TimeSpan.FromMinutes(2), config.StorePurchaseTimeout);
            Assert.True(config.BoostPurchasingAvailable);
            Assert.False(config.AllowGuestModeLogin);
            Assert.True(RalteroApplication.Instance.IsFeatureEnabled("new_lobby"));
            Assert.False(RalteroApplication.Instance.IsFeatureEnabled("old_lobby"));
            Assert.True(RalteroApplication.Instance.IsFeatureEnabled("old_lobby", true));
        }

        [Fact]
        public void AnalyticsSentBeforeTheServiceIsThereAreKeptUpToTheLast101AndHandedOnWhenItComes()
        {
            RalteroApplication.Instance.RemoveService<IAnalyticEventService>();
            for (int i = 0; i < 105; i++)
            {
                RalteroApplication.Instance.SendAnalyticsEvent(new ErrorMessageAnalytic("queued error " + i));
            }

            var all = StartAnalytics();
            PlayerLoop.RunFrames(120);
            var published = Only<ErrorMessageAnalytic>(all, e => e.Message.StartsWith("queued error "));

            Assert.Equal(101, published.Count);
            Assert.Equal("queued error 4", published[0].Message);
            Assert.Equal("queued error 104", published[100].Message);
        }

        [Fact]
        public void AnAnalyticEventKeepsItsClassTypeVerbAndDataThroughItsJsonForm()
        {
            var install = new InstallAnalytic(new Version(1, 2), "campaign");
            string json = MiniJSON.Json.Serialize(install.Serialize());

            var copy = new AnalyticEvent(AnalyticEventClass.Error, ErrorEventTypes.Message);
            copy.Deserialize(MiniJSON.Json.Deserialize(json) as Dictionary<string, object>);

            Assert.Equal("Application/Install/Open", copy.FullName);
            Assert.Equal(AnalyticEventClass.Application, copy.EventClass);
            Assert.True(copy.IsEventType(ApplicationEventTypes.Install));
            Assert.Equal("campaign", copy["referrer", null]);
        }

        [Fact]
        public void LoggedErrorsAreReportedAsErrorAnalytics()
        {
            var all = StartAnalytics();

            RalteroApplication.LogError("api tests: purchase error");
            RalteroApplication.LogError(new InvalidOperationException("api tests: no store"));
            PlayerLoop.RunFrames(10);

            var message = Only<ErrorMessageAnalytic>(all, e => e.Message == "api tests: purchase error");
            var exception = Only<ExceptionAnalytic>(all, e => e.Exception.Message == "api tests: no store");
            Assert.Single(message);
            Assert.Equal(AnalyticEventClass.Error, message[0].EventClass);
            Assert.Single(exception);
            Assert.Equal(AnalyticEventClass.Error, exception[0].EventClass);
        }

        [Fact]
        public void ARegisteredUsersLoginTurnsGuestModeOffAndAGuestLoginLeavesItOn()
        {
            var all = StartAnalytics();
            var device = RalteroApplication.Instance.PlatformProvider;
            device.GuestModeEnabled = true;
            try
            {
                RalteroApplication.Instance.SendAnalyticsEvent(new LoginUserAnalytic("guest_abc", "abc_@donotreply.example", LoginProviderType.None));
                PlayerLoop.RunFrames(3);
                Assert.True(device.GuestModeEnabled);

                RalteroApplication.Instance.SendAnalyticsEvent(new LoginUserAnalytic("sam", "sam@example.com", LoginProviderType.Facebook));
                PlayerLoop.RunFrames(3);
                Assert.False(device.GuestModeEnabled);
                Assert.Equal(2, Only<LoginUserAnalytic>(all, e => e.Username == "guest_abc" || e.Username == "sam").Count);
            }
            finally
            {
                device.GuestModeEnabled = true;
            }
        }

        [Fact]
        public void TheInstallFileTellsAFirstInstallFromARelaunchAndAnUpgrade()
        {
            Version prior;

            Assert.Equal(RalteroInstallState.Install, RalteroInstallCheck.PerformRalteroInstallCheck(folder, new Version(1, 0), out prior));
            Assert.Null(prior);
            Assert.Equal(RalteroInstallState.Normal, RalteroInstallCheck.PerformRalteroInstallCheck(folder, new Version(1, 0), out prior));
            Assert.Equal(new Version(1, 0), prior);
            Assert.Equal(RalteroInstallState.Upgrade, RalteroInstallCheck.PerformRalteroInstallCheck(folder, new Version(1, 1), out prior));
            Assert.Equal(new Version(1, 0), prior);
            Assert.Equal(new Version(1, 1), RalteroInstallCheck.ReadInstallFile(Path.Combine(folder, RalteroInstallCheck.InstallFileName)));
        }

        [Fact]
        public void PausingAndResumingTheAppIsAnnouncedAndReported()
        {
            var all = StartAnalytics();
            var states = new List<ApplicationState>();
            EventHandler<ApplicationStateEventArgs> listener = (sender, e) => states.Add(e.ApplicationState);
            RalteroApplication.Instance.RalteroBehaviour.ApplicationStateChanged += listener;
            try
            {
                PlayerLoop.Pause(true);
                PlayerLoop.Pause(false);
                PlayerLoop.RunFrames(3);
            }
            finally
            {
                RalteroApplication.Instance.RalteroBehaviour.ApplicationStateChanged -= listener;
            }

            Assert.Equal(new[] { ApplicationState.Background, ApplicationState.Active }, states);
            var reported = Only<PauseResumeAnalytic>(all, e => true);
            Assert.Equal(new[] { ApplicationEventTypes.Pause, ApplicationEventTypes.Resume }, reported.ConvertAll(e => e.EventType));
        }

        [Fact]
        public void NestedModalStatesEndOnlyWhenTheLastOneIsCleared()
        {
            var app = RalteroApplication.Instance;
            var changes = new List<RalteroApplicationState>();
            EventHandler<ValueChangedEventArgs<RalteroApplicationState>> listener = (sender, e) => changes.Add(e.Value);
            app.StateChange += listener;
            try
            {
                app.ApplicationState = RalteroApplicationState.Modal;
                app.ApplicationState = RalteroApplicationState.Modal;
                app.ApplicationState = RalteroApplicationState.Active;
                Assert.True(app.IsModal);
                app.ApplicationState = RalteroApplicationState.Active;
                app.ApplicationState = RalteroApplicationState.Active;
            }
            finally
            {
                app.StateChange -= listener;
            }

            Assert.False(app.IsModal);
            Assert.Equal(new[] { RalteroApplicationState.Active, RalteroApplicationState.Modal, RalteroApplicationState.Active }, changes);
        }

        [Fact]
        public void TheHardwareBackKeyGoesToTheLatestHandlerStillRegistered()
        {
            var app = RalteroApplication.Instance;
            var pressed = new List<string>();
            RalteroApplication.HardwareBackPressedHandler map = () => pressed.Add("map");
            RalteroApplication.HardwareBackPressedHandler dialog = () => pressed.Add("dialog");

            app.AddHardwareBackEventCallback(map);
            app.AddHardwareBackEventCallback(dialog);
            app.SendHardwareBackEvent();
            app.RemoveHardwareBackEventCallback(dialog);
            app.SendHardwareBackEvent();
            app.RemoveHardwareBackEventCallback(map);
            app.SendHardwareBackEvent();

            Assert.Equal(new[] { "dialog", "map" }, pressed);
        }

        [Fact]
        public void ResultsFromOtherThreadsAreHandedToTheirHandlersOnALaterFrame()
        {
            var results = new List<object>();
            var worker = new System.Threading.Thread(() =>
            {
                RalteroApplication.Instance.DispatchAsyncResult(r => results.Add(r.Result), new AsyncCallResult("sent"));
                RalteroApplication.Instance.DispatchAsyncResult((r, userData) => results.Add(userData), new AsyncCallResult(true), "user data");
            });
            worker.Start();
            worker.Join();
            Assert.Empty(results);

            PlayerLoop.RunFrames(5);

            Assert.Equal(new object[] { "sent", "user data" }, results);
        }

        [Fact]
        public void BoostsCannotBeBoughtWithoutTheBoostPurchaseService()
        {
            RalteroApplication.Instance.RemoveService<IBoostPurchaseService>();

            Assert.False(RalteroApplication.Instance.BoostPurchasingAvailable);
            Assert.Throws<BoostPurchasingNotAvailable>(() => RalteroApplication.Instance.PurchaseBoost("boost_wild", "Wild Card", null, r => { }));
        }

        [Fact]
        public void AHelperObjectReportsWhenItIsSwitchedOff()
        {
            int expired = 0;
            var dummy = DummyBehavior.CreateGameObject("AudioLoader", (sender, e) => expired++);
            PlayerLoop.RunFrames(1);

            dummy.gameObject.SetActive(false);

            Assert.Equal(1, expired);
            UnityEngine.Object.Destroy(dummy.gameObject);
        }

        [Fact]
        public void TokenBundlesAreReadFromTheServersJson()
        {
            var data = MiniJSON.Json.Deserialize("{\"product_id\":\"tokens_1\",\"tbm_id\":12,\"purchase_amount\":4.99,\"paid_tokens\":1000,\"free_tokens\":250,\"total_tokens\":1250,\"display_description\":\"1,250 coins\"}") as Dictionary<string, object>;

            var bundle = new Raltero.Api.TokenBundle(data);

            Assert.Equal("tokens_1", bundle.ProductId);
            Assert.Equal(12, bundle.Id);
            Assert.Equal(4.99f, bundle.Price);
            Assert.Equal(new[] { 1000, 250, 1250 }, new[] { bundle.PaidTokens, bundle.FreeTokens, bundle.TotalTokens });
            Assert.Equal("1,250 coins", bundle.Description);
            Assert.Equal(RalteroProductType.TokenBundle, bundle.ProductType);
            Assert.False(bundle.IsPurchaseable);
        }

        private class Crittercism : ICrittercismService
        {
            public readonly List<string> Breadcrumbs = new List<string>();

            public bool Enabled { get { return true; } }

            public void LeaveBreadcrumb(string breadcrumb)
            {
                Breadcrumbs.Add(breadcrumb);
            }

            public void Init(ICrittercismConfigurationsService configuration)
            {
            }

            public void SetMetadata(Dictionary<string, object> metaData)
            {
            }

            public void SetUsername(string username)
            {
            }
        }

        private class TestAppInfo : IRalteroAppInfo
        {
            public string ProductName { get { return "TriPeaks"; } }
            public string AppPrefixId { get { return "TriPeaksTest"; } }
            public string BoostPrefixId { get { return "TriPeaksTest"; } }
            public Version AppVersion { get { return new Version(1, 0, 0); } }
            public string IosPlatformId { get { return "00000000000"; } }
            public string GameKeyword { get { return "tripeaks"; } }
            public string AppRegKey { get { return "tripeaks"; } }
            public string GuestUserPrefix { get { return "guest"; } }
        }
    }
}
