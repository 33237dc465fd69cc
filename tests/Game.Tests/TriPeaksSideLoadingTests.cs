using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Raltero.Api;
using Raltero.SideLoading;
using Raltero.Utils.Events;
using Xunit;

namespace Game.Tests
{
    // The game's own dependency check (TriPeaksDependencyCheck, what its side-loading service runs): the app's manifest read
    // from the CDN, the game's assets fetched into the cache, served from it while their version stands, replaced by a new one.
    public class TriPeaksSideLoadingTests : IDisposable
    {
        const string AppId = "TriPeaksT5";
        static readonly Version AppVersion = new Version(1, 0, 0);
        readonly string root = Path.Combine(Path.GetTempPath(), "tripeaks-sideloading-" + Guid.NewGuid().ToString("N"));
        readonly RalteroDeviceInfo device;
        readonly Progress progress = new Progress();

        public TriPeaksSideLoadingTests()
        {
            if (RalteroApplication.Instance == null)
            {
                UnityEngine.Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
                RalteroApplication.Create(NativePlugin.Instance, new AppInfo());
            }
            device = RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        string Cdn { get { return Path.Combine(root, "cdn"); } }

        void Publish(string levels, string version)
        {
            byte[] asset = Encoding.UTF8.GetBytes(levels);
            Directory.CreateDirectory(Path.Combine(Cdn, AppId, "assets"));
            File.WriteAllBytes(Path.Combine(Cdn, AppId, "assets", "levels.json"), asset);
            File.WriteAllText(Path.Combine(Cdn, AppId, AppId + "_Manifest_" + device.Platform.ToString().ToLower() + "_" + AppVersion + ".xml"), string.Format(
                "<manifest appId=\"{0}\" appVersion=\"{1}\"><gameTitle name=\"tripeaks\">" +
                "<game gameId=\"tripeaks\" gameMetricPath=\"Cards/TriPeaks\" title=\"TriPeaks\" versionId=\"default\"><profiles><profile platform=\"{4}\">" +
                "<asset name=\"levels\" description=\"Level layouts\" type=\"json\" required=\"true\" url=\"/{0}/assets/levels.json\" targetName=\"levels.json\" md5Hash=\"{2}\" fileSize=\"{3}\" activeVersion=\"{5}\"/>" +
                "</profile></profiles></game></gameTitle></manifest>",
                AppId, AppVersion, Convert.ToHexString(MD5.HashData(asset)).ToLowerInvariant(), asset.Length, device.Platform, version));
        }

        TriPeaksDependencyCheck Check()
        {
            var check = new TriPeaksDependencyCheck(AppId, AppVersion, new Uri(Cdn).AbsoluteUri, Path.Combine(root, "cache"), device);
            check.Start(progress);
            DateTime timeout = DateTime.UtcNow.AddSeconds(20);
            while (progress.Last != GameState.Downloaded && progress.Last != GameState.Ready && progress.Last != GameState.Error && DateTime.UtcNow < timeout)
            {
                UnityEngine.PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(5);
            }
            return check;
        }

        [Fact]
        public void TheAssetsAreFetchedIntoTheCacheKeptWhileTheirVersionStandsAndReplacedByANewOne()
        {
            Publish("{\"levels\":[1,2,3]}", "1.0");

            TriPeaksDependencyCheck first = Check();
            Assert.Equal(GameState.Downloaded, progress.Last);
            Assert.Equal("tripeaks", first.RalteroGamesManifest["tripeaks"].GameId);
            Assert.Equal("{\"levels\":[1,2,3]}", File.ReadAllText(first.GetAssetFileInfo("levels.json").FullName));

            // the same version again: nothing to fetch, the cached file serves (the CDN's copy is gone)
            File.Delete(Path.Combine(Cdn, AppId, "assets", "levels.json"));
            progress.States.Clear();
            TriPeaksDependencyCheck second = Check();
            Assert.Equal(GameState.Ready, progress.Last);
            Assert.Equal("{\"levels\":[1,2,3]}", File.ReadAllText(second.GetAssetFileInfo("levels.json").FullName));

            // a new version on the CDN replaces it
            Publish("{\"levels\":[1,2,3,4]}", "1.1");
            progress.States.Clear();
            TriPeaksDependencyCheck third = Check();
            Assert.Equal(GameState.Downloaded, progress.Last);
            Assert.Equal("{\"levels\":[1,2,3,4]}", File.ReadAllText(third.GetAssetFileInfo("levels.json").FullName));
            Assert.Equal(new Version(1, 1), third.GetAssetInfo("levels.json").Version);
            Assert.True(third.IsAssetActiveVersion("levels.json"));
        }

        class AppInfo : IRalteroAppInfo
        {
            public string ProductName { get { return "TriPeaks"; } }
            public string AppPrefixId { get { return AppId; } }
            public string BoostPrefixId { get { return AppId; } }
            public Version AppVersion { get { return TriPeaksSideLoadingTests.AppVersion; } }
            public string IosPlatformId { get { return "00000000000"; } }
            public string GameKeyword { get { return "tripeaks"; } }
            public string AppRegKey { get { return "tripeaks"; } }
            public string GuestUserPrefix { get { return "guest"; } }
        }

        class Progress : IDependencyHelper
        {
            public readonly List<GameState> States = new List<GameState>();

            public GameState? Last
            {
                get { lock (States) return States.Count > 0 ? States[States.Count - 1] : (GameState?)null; }
            }

            public event EventHandler<ValueChangedEventArgs<bool>> GameDownloadPauseStateUpdated { add { } remove { } }

            public string GetDefaultManifestPath() { return null; }
            public void OnAddToCache(string filePath) { }
            public void OnManifestUpdated(IRalteroManifest<IGameDescriptor> ralteroManifest) { }
            public void OnError(string message, Exception ex) { }
            public void OnMessage(string message) { }
            public void OnMessage(string formatString, params object[] args) { }
            public void OnStateChange(IGameDescriptor gameDescriptor, GameState gameState) { lock (States) States.Add(gameState); }
            public void OnDownloadUpdate(IGameDescriptor gameDescriptor, float percentComplete) { }
            public void OnDownloadStats(IDownloadStats downloadStats) { }
        }
    }
}
