using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Raltero.Api;
using Raltero.SideLoading;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Xml;
using Xunit;

namespace Game.Tests
{
    public class SideLoadingTests : IDisposable
    {
        private const string AppId = "TriPeaksTest";
        private static readonly Version AppVersion = new Version(1, 0, 0);

        private readonly string cacheFolder = Path.Combine(Path.GetTempPath(), "sideloading-tests-" + Guid.NewGuid().ToString("N"));
        private readonly RalteroDeviceInfo deviceInfo;
        private readonly Cdn cdn = new Cdn();
        private readonly Progress progress = new Progress();

        public SideLoadingTests()
        {
            if (RalteroApplication.Instance == null)
            {
                UnityEngine.Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
                RalteroApplication.Create(NativePlugin.Instance, new TestAppInfo());
            }
            deviceInfo = RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo;
        }

        public void Dispose()
        {
            cdn.Dispose();
            if (Directory.Exists(cacheFolder))
            {
                Directory.Delete(cacheFolder, true);
            }
        }

        private string ManifestPath
        {
            get { return string.Format("/{0}/{0}_Manifest_{1}_{2}.xml", AppId, deviceInfo.Platform.ToString().ToLower(), AppVersion); }
        }

        private string Manifest(string appId, string assetVersion, byte[] asset)
        {
            return string.Format(
                "<manifest appId=\"{0}\" appVersion=\"{1}\">" +
                "<gameTitle name=\"tripeaks\"><game gameId=\"tripeaks\" gameMetricPath=\"Cards/TriPeaks\" title=\"TriPeaks\" versionId=\"default\">" +
                "<profiles><profile platform=\"{2}\">" +
                "<asset name=\"levels\" description=\"Level layouts\" type=\"json\" required=\"true\" url=\"/{3}/assets/levels.json\" " +
                "targetName=\"levels.json\" md5Hash=\"{4}\" fileSize=\"{5}\" activeVersion=\"{6}\"/>" +
                "</profile></profiles></game></gameTitle></manifest>",
                appId, AppVersion, deviceInfo.Platform, AppId, Convert.ToHexString(MD5.HashData(asset)).ToLowerInvariant(), asset.Length, assetVersion);
        }

        private void Publish(string appId, string assetVersion, string levels)
        {
            byte[] asset = Encoding.UTF8.GetBytes(levels);
            cdn.Put(ManifestPath, Encoding.UTF8.GetBytes(Manifest(appId, assetVersion, asset)));
            cdn.Put("/" + AppId + "/assets/levels.json", asset);
        }

        private DependencyCheck StartDependencyCheck()
        {
            var check = new DependencyCheck(AppId, AppVersion, cdn.Url, cacheFolder, deviceInfo);
            check.Start(progress, null);
            RunUntil(() => progress.LastState == GameState.Downloaded || progress.LastState == GameState.Error || progress.Errors.Contains("Unable to acquire manifest for TriPeaksTest 1.0.0"));
            return check;
        }

        private static void RunUntil(Func<bool> done)
        {
            DateTime timeout = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < timeout)
            {
                UnityEngine.PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(5);
            }
            Assert.True(done(), "timed out");
        }

        private static string Read(FileInfo file)
        {
            return File.ReadAllText(file.FullName);
        }

        [Fact]
        public void ManifestAndAssetAreDownloadedAndASecondStartIsServedFromTheCache()
        {
            Publish(AppId, "1.0", "{\"levels\":[1,2,3]}");

            DependencyCheck first = StartDependencyCheck();
            Assert.Equal(GameState.Downloaded, progress.LastState);
            Assert.Equal("{\"levels\":[1,2,3]}", Read(first.GetAssetFileInfo("levels.json")));
            Assert.Equal(1, cdn.RequestCount("/" + AppId + "/assets/levels.json"));

            cdn.Dispose();
            progress.States.Clear();
            DependencyCheck second = StartDependencyCheck();

            Assert.Equal(GameState.Downloaded, progress.LastState);
            Assert.Contains(progress.Errors, e => e.StartsWith("Unable to download manifest"));
            Assert.Equal("tripeaks", second.RalteroGamesManifest["tripeaks"].GameId);
            Assert.Equal("{\"levels\":[1,2,3]}", Read(second.GetAssetFileInfo("levels.json")));
        }

        [Fact]
        public void AFailedAssetDownloadLeavesTheGameInErrorWithNothingCached()
        {
            Publish(AppId, "1.0", "{}");
            cdn.Remove("/" + AppId + "/assets/levels.json");

            DependencyCheck check = StartDependencyCheck();

            Assert.Equal(new[] { GameState.Downloading, GameState.Error }, progress.States);
            Assert.Null(check.GetAssetFileInfo("levels.json"));
            Assert.Empty(Directory.GetFiles(cacheFolder, "*.tmp"));
        }

        [Fact]
        public void AManifestForAnotherAppIsRejectedAndNotCached()
        {
            Publish("SomeOtherApp", "1.0", "{}");

            DependencyCheck check = StartDependencyCheck();

            Assert.Contains("Manifest Validation Failed", progress.Errors);
            Assert.Contains("Unable to acquire manifest for TriPeaksTest 1.0.0", progress.Errors);
            Assert.Null(check.RalteroGamesManifest);
            Assert.Empty(progress.States);
            Assert.Empty(Directory.GetFiles(cacheFolder));
        }

        [Fact]
        public void AnUnchangedManifestIsKeptAndAChangedOneReplacesItAndCallsForTheNewAssetVersion()
        {
            Publish(AppId, "1.0", "{\"levels\":[1]}");
            DependencyCheck check = StartDependencyCheck();
            IGameDescriptor game = check.RalteroGamesManifest["tripeaks"];
            Assert.True(check.IsAssetActiveVersion("levels.json"));

            UpdateManifest(check);
            Assert.Equal(1, progress.ManifestUpdates);
            Assert.False(check.RequiresUpdate(game, true));

            Publish(AppId, "1.1", "{\"levels\":[1,2]}");
            UpdateManifest(check);
            Assert.Equal(2, progress.ManifestUpdates);
            Assert.True(check.RequiresUpdate(check.RalteroGamesManifest["tripeaks"], true));
            Assert.False(check.IsAssetActiveVersion("levels.json"));
        }

        [Fact]
        public void AManifestWrittenBackToXmlReadsTheSame()
        {
            Directory.CreateDirectory(cacheFolder);
            string file = Path.Combine(cacheFolder, "manifest.xml");
            File.WriteAllText(file, Manifest(AppId, "1.2", Encoding.UTF8.GetBytes("{}")));
            var read = (TriPeaksRalteroAppManifest)TriPeaksRalteroAppManifest.FromXml(XmlParser.ParseFile(file).RootNode);

            var again = (TriPeaksRalteroAppManifest)TriPeaksRalteroAppManifest.FromXml(read.ToXml());

            Assert.Equal(AppVersion, again.AppVersion);
            var game = (RalteroGame)again["tripeaks"]["default"];
            Assert.Equal("Cards/TriPeaks", game.GameMetricPath);
            RalteroAsset asset = Assert.Single(game.SelectAssets(deviceInfo));
            Assert.Equal(new DependencyKey("levels.json", new Version(1, 2)), asset.DependencyKey);
            Assert.Equal("/" + AppId + "/assets/levels.json", asset.ContentPath);
            Assert.True(asset.IsRequired && asset.IsActive);
            Assert.Equal(2ul, asset.Size);
        }

        private void UpdateManifest(DependencyCheck check)
        {
            AsyncCallResult<IRalteroManifest<IGameTitle>> result = null;
            check.UpdateManifest(progress, r => result = r);
            RunUntil(() => result != null);
            Assert.False(result.HasException);
        }

        // The CDN, on loopback: serves what the test puts, 404 otherwise, and counts requests.
        private sealed class Cdn : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            private readonly List<string> requests = new List<string>();

            public Cdn()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                Url = "http://127.0.0.1:" + port;
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; private set; }

            public void Put(string path, byte[] body)
            {
                lock (files) files[path] = body;
            }

            public void Remove(string path)
            {
                lock (files) files.Remove(path);
            }

            public int RequestCount(string path)
            {
                lock (requests) return requests.FindAll(p => p == path).Count;
            }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    string path = context.Request.Url.AbsolutePath;
                    byte[] body;
                    lock (requests) requests.Add(path);
                    lock (files) files.TryGetValue(path, out body);
                    if (body == null)
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                if (listener.IsListening)
                {
                    listener.Close();
                }
            }
        }

        private class Progress : IDependencyHelper
        {
            public readonly List<GameState> States = new List<GameState>();
            public readonly List<string> Errors = new List<string>();
            public int ManifestUpdates;

            public GameState? LastState
            {
                get { lock (States) return States.Count > 0 ? States[States.Count - 1] : (GameState?)null; }
            }

            public event EventHandler<ValueChangedEventArgs<bool>> GameDownloadPauseStateUpdated { add { } remove { } }

            public string GetDefaultManifestPath() { return null; }
            public void OnAddToCache(string filePath) { }
            public void OnManifestUpdated(IRalteroManifest<IGameDescriptor> ralteroManifest) { ManifestUpdates++; }
            public void OnError(string message, Exception ex) { lock (Errors) Errors.Add(message); }
            public void OnMessage(string message) { }
            public void OnMessage(string formatString, params object[] args) { }
            public void OnStateChange(IGameDescriptor gameDescriptor, GameState gameState) { lock (States) States.Add(gameState); }
            public void OnDownloadUpdate(IGameDescriptor gameDescriptor, float percentComplete) { }
            public void OnDownloadStats(IDownloadStats downloadStats) { }
        }

        private class TestAppInfo : IRalteroAppInfo
        {
            public string ProductName { get { return "TriPeaks"; } }
            public string AppPrefixId { get { return AppId; } }
            public string BoostPrefixId { get { return AppId; } }
            public Version AppVersion { get { return SideLoadingTests.AppVersion; } }
            public string IosPlatformId { get { return "00000000000"; } }
            public string GameKeyword { get { return "tripeaks"; } }
            public string AppRegKey { get { return "tripeaks"; } }
            public string GuestUserPrefix { get { return "guest"; } }
        }
    }
}
