using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Raltero.Api;
using Raltero.Core.Services;
using ContainerScripts;
using Raltero.Metrics;
using Raltero.Utils;
using Xunit;

namespace Game.Tests
{
    public class MetricsTests : IDisposable
    {
        private readonly string metricsFolder = Path.Combine(Path.GetTempPath(), "metrics-tests-" + Guid.NewGuid().ToString("N"));
        private readonly SimpleCoreApplication coreApplication = new SimpleCoreApplication(100000L);

        public MetricsTests()
        {
            if (RalteroApplication.Instance == null)
            {
                UnityEngine.Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
                RalteroApplication.Create(NativePlugin.Instance, new TestAppInfo());
            }
            // As UnityEditorUtils.SetupRalteroAPIServices registers them.
            RalteroApplication.Instance.AddService(typeof(ICoreApplication), coreApplication);
            RalteroApplication.Instance.AddService(typeof(IGameEventService), new AOGameEventService(new GameEventService()));
        }

        public void Dispose()
        {
            RalteroApplication.Instance.RemoveService<IMetricSystemService>();
            if (Directory.Exists(metricsFolder))
            {
                Directory.Delete(metricsFolder, true);
            }
        }

        private void StartMetrics()
        {
            RalteroApplication.Instance.AddService(typeof(IMetricSystemService), new AOMetricSystemService(new MetricSystemService(metricsFolder)));
        }

        private static void StopMetrics()
        {
            RalteroApplication.Instance.RemoveService<IMetricSystemService>();
        }

        private static void Play(string metricPath, string property, ulong value)
        {
            RalteroApplication.Instance.GetRequiredService<IGameEventService>().HandleGameEvent(new HandEvent(metricPath, property, value));
        }

        private string SaveFile
        {
            get { return Path.Combine(metricsFolder, "metrics.save"); }
        }

        // The metrics file ends in an MD5 checksum of its content: read it as the game does.
        private string SavedMetrics
        {
            get { return Encoding.UTF8.GetString(FileIOHelper.ReadFile(SaveFile)); }
        }

        [Fact]
        public void GameEventsAccumulateIntoAMetricThatIsSavedAndLoadedBackOnTheNextStart()
        {
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 2);
            Play("Cards/TriPeaks", "handsWon", 3);
            StopMetrics();
            Assert.Equal("Cards/TriPeaks[handsWon]|5|\n", SavedMetrics);

            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 1);
            StopMetrics();
            Assert.Equal("Cards/TriPeaks[handsWon]|6|\n", SavedMetrics);
        }

        [Fact]
        public void ASaveFileIsLoadedOnlyInADebugApplication()
        {
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 5);
            StopMetrics();

            coreApplication.IsDebug = false;
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 1);
            StopMetrics();

            Assert.Equal("Cards/TriPeaks[handsWon]|1|\n", SavedMetrics);
        }

        [Fact]
        public void EachPathKeepsItsOwnTotals()
        {
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 2);
            Play("Cards/Golf", "handsWon", 4);
            Play("Daily", "handsWon", 1);
            Play("Bonus", "handsWon", 7);
            Play("Bonus", "streak", 3);
            StopMetrics();

            var lines = new List<string>(SavedMetrics.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            lines.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "Bonus[handsWon]|7|", "Bonus[streak]|3|", "Cards/Golf[handsWon]|4|", "Cards/TriPeaks[handsWon]|2|", "Daily[handsWon]|1|" }, lines);
        }

        [Fact]
        public void ASaveFileThatFailsItsChecksumOrDoesNotParseIsSkippedAndReplaced()
        {
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 5);
            StopMetrics();
            byte[] saved = File.ReadAllBytes(SaveFile);
            saved[Array.IndexOf(saved, (byte)'5')] = (byte)'7';
            File.WriteAllBytes(SaveFile, saved);

            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 2);
            StopMetrics();
            Assert.Equal("Cards/TriPeaks[handsWon]|2|\n", SavedMetrics);

            FileIOHelper.WriteFile(SaveFile, Encoding.UTF8.GetBytes("Cards/TriPeaks[handsWon]|many|\n"));
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 1);
            StopMetrics();
            Assert.Equal("Cards/TriPeaks[handsWon]|1|\n", SavedMetrics);
        }

        [Fact]
        public void MetricsAreSavedWhenTheAppGoesToTheBackground()
        {
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 3);

            UnityEngine.PlayerLoop.Pause(true);
            UnityEngine.PlayerLoop.Pause(false);

            Assert.Equal("Cards/TriPeaks[handsWon]|3|\n", SavedMetrics);
        }

        [Fact]
        public void MetricsAreSavedEveryMinuteWhileTheGameRuns()
        {
            if (!RalteroApplication.Instance.HasService(typeof(ICoroutineService)))
            {
                RalteroApplication.Instance.AddService(typeof(ICoroutineService), new AOCoroutineService(new CoroutineService()));
            }
            StartMetrics();
            Play("Cards/TriPeaks", "handsWon", 4);

            UnityEngine.PlayerLoop.RunFrames(236, 0.25f);
            Assert.False(File.Exists(SaveFile));
            UnityEngine.PlayerLoop.RunFrames(8, 0.25f);
            Assert.Equal("Cards/TriPeaks[handsWon]|4|\n", SavedMetrics);
        }

        private class HandEvent : IGameEvent
        {
            public HandEvent(string metricPath, string property, ulong value)
            {
                GameEventMetricPath = metricPath;
                Properties = new Dictionary<string, IGameEventProperty> { { property, new AccumulativeGameEventProperty(value) } };
            }

            public string GameEventMetricPath { get; private set; }

            public string EventName
            {
                get { return "HandEnded"; }
            }

            public Dictionary<string, IGameEventProperty> Properties { get; private set; }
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
