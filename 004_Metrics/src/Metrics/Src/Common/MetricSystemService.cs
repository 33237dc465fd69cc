/*
 * Connects game events to the metric tree and saves the tree to a file. OnStart builds the root,
 * subscribes to all game events, makes sure the save directory exists, loads saved values in debug
 * runs and starts a repeating save coroutine. Saves also happen when the app goes to the
 * background and in OnStop. Every update sets hasMetricChanges, which lets a save write and is
 * cleared only after a successful write.
 */
using Raltero.Api;
using Raltero.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Raltero.Utils.Services;
using Raltero.Utils.LogWriter;

namespace Raltero.Metrics
{
    public class MetricSystemService : IMetricSystemService, IServiceExtender {

        /// <summary>
        /// When saveTimer is set, each save cycle waits on what it returns instead of the default
        /// delay.
        /// </summary>
        public delegate IEnumerator LocalSaveTimer();
        public LocalSaveTimer saveTimer;

        private const int DefaultSaveDataSeconds = 60;
        private const byte MetricSaveDataDelimiter = (byte) '\n';

        /// <summary>
        /// Set by every update path; cleared after a successful save and at the end of OnStart.
        /// </summary>
        private bool hasMetricChanges;
        private MetricSystemData rootData;

        public MetricSystemService(string metricSystemPath) {
            Validation.CheckString(metricSystemPath, "metricSystemPath");
            MetricSystemPath = metricSystemPath;
        }

        private string MetricSystemPath { get; set; }

        public void OnStart(IServiceDiscovery serviceProvider) {
            rootData = MetricSystemData.CreateRootNode();

            IGameEventService gameEventService = RalteroApplication.Instance.GetRequiredService<IGameEventService>();
            gameEventService.RegisterAllGameEventsHandler(GameEventHandler);

            if (!Directory.Exists(MetricSystemPath)) {
                try {
                    Directory.CreateDirectory(MetricSystemPath);
                }
                catch (Exception e) {
                    RalteroApplication.LogError(string.Format("Unable to create directory for {0}: {1}", GetType().Name, MetricSystemPath), e);
                }
            }

            // Checked again because the creation above may have failed; without the directory both
            // the load and the save timer are skipped.
            if (Directory.Exists(MetricSystemPath)) {
                LoadPlayerGameData();

                var coroutineService = RalteroApplication.Instance.GetService<ICoroutineService>();
                if (coroutineService != null) {
                    coroutineService.StartCoroutine("Metric_System_Save_Timer", SaveDataTimer());
                } else {
                    RalteroApplication.LogWarning("Disabling load/save of metrics because depended service '{0}' is not available", typeof(ICoroutineService).Name);
                }
            } else {
                RalteroApplication.LogWarning("Disabling load/save of metrics because the directory could not be created");
            }
            RalteroApplication.Instance.RalteroBehaviour.ApplicationStateChanged += HandleApplicationStateChanged;
            // Cleared after loading, because loading goes through AddValueToMetric and sets the
            // flag; without this, the values just read would be written back on the first timer
            // tick.
            hasMetricChanges = false;
        }


        public void OnStop(IServiceDiscovery serviceProvider)
        {
            IGameEventService gameEventService = RalteroApplication.Instance.GetRequiredService<IGameEventService>();
            gameEventService.UnregisterAllGameEventsHandler(GameEventHandler);
            RalteroApplication.Instance.RalteroBehaviour.ApplicationStateChanged -= HandleApplicationStateChanged;

            // Runs after unsubscribing, so no game event reaches the tree through the handler
            // during this last save.
            SavePlayerGameData();
        }

        public void AddValueToMetric(MetricId id, MetricValue value) {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(value, "value");
            // Only Current goes into the tree; Base, and with it the value's delta, is dropped.
            var newProperty = new AccumulativeGameEventProperty(value.Current);
            rootData.UpdateProperty(id, newProperty);
            hasMetricChanges = true;
        }

        private void GameEventHandler(object sender, GameEventArgs args) {
            string path = args.GameEventMetricPath;
            MetricPath metricPath = new MetricPath(path);

            // Each named property becomes its own metric under the event's path, e.g. properties x
            // and y update two ids that share that path.
            foreach (string propertyName in args.PropertyNames) {
                MetricId propertyId = new MetricId(metricPath, new MetricName(propertyName));
                rootData.UpdateProperty(propertyId, args[propertyName]);
            }

            hasMetricChanges = true;
        }

        private IEnumerator SaveDataTimer() {
            // Loops for the life of the coroutine: wait, then save, which writes only when
            // hasMetricChanges is set.
            while (true) {
                if (saveTimer != null) {
                    yield return saveTimer();
                }else {
                    yield return new UnityEngine.WaitForSeconds(DefaultSaveDataSeconds);
                }

                SavePlayerGameData();
            }
        }

        private void SavePlayerGameData() {
            if (hasMetricChanges) {
                try {
                    SavePlayerGameDataLocally();

                    // Cleared only after the write succeeds, so a failed save is tried again on
                    // the next tick, background change or stop.
                    hasMetricChanges = false;
                }
                catch (Exception e) {
                    RalteroApplication.LogError("Saving player Metric data", e);
                }
            }
        }

        /// <summary>
        /// Save the metric data to a file so that way we can retrieve it on same device
        /// </summary>
        private void SavePlayerGameDataLocally() {
            string metricSavePath = Path.Combine(MetricSystemPath, "metrics.save");
            // Removed first so no records from an earlier save remain in the new file.
            if (File.Exists(metricSavePath)) {
                File.Delete(metricSavePath);
            }

            var dataLogWriter = new DataLogWriter("writer", metricSavePath, MetricSaveDataDelimiter, false);
            try {
                IList<IMetricSystemDataProperty> allProperties = new List<IMetricSystemDataProperty>();
                // Collects every stored, non-placeholder property depth-first; each one's ToString
                // becomes one record.
                rootData.GetAllChildrenProperties(ref allProperties);
                foreach (IMetricSystemDataProperty property in allProperties) {
                    dataLogWriter.WriteData(property.ToString());
                }
            }
            finally {
                // Runs even when writing throws, so the writer is flushed and closed either way.
                dataLogWriter.Flush();
                dataLogWriter.Close();
            }
        }

        private void LoadPlayerGameData() {
            // Saved data is read back only in debug runs; otherwise the tree starts empty on each
            // launch.
            if (RalteroApplication.Instance.IsDebug) {
                try {
                    LoadLocalPlayerGameData();
                } catch (Exception e) {
                    // A read or parse failure ends loading with a warning; records applied before
                    // it stay in the tree.
                    RalteroApplication.LogWarning("Failed to load local player metric data: {0}", e.Message);
                }
            }
        }

        private void LoadLocalPlayerGameData() {
            string playerDataPath = Path.Combine(MetricSystemPath, "metrics.save");
            var dataLogReader = new DataLogReader(playerDataPath, MetricSaveDataDelimiter);
            char[] separators = new char[] { '[', ']', '|' };
            while (dataLogReader.HasMoreData()) {
                string data = dataLogReader.Read();
                // Brackets and pipes split a record and empty pieces are dropped, e.g. "[p]|n|42"
                // gives p, n and 42, which become path, name and starting value.
                string[] parts = data.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                var path = new MetricPath(parts[0]);
                var propertyName = new MetricName(parts[1]);
                ulong initialValue = ulong.Parse(parts[2]);
                AddValueToMetric(new MetricId(path, propertyName), new MetricValue(initialValue));
            }
        }

        private void HandleApplicationStateChanged(object sender, ApplicationStateEventArgs e) {
            // Only the move to the background triggers a save here.
            if (e.ApplicationState == ApplicationState.Background) {
                SavePlayerGameData();
            }
        }
    }
}
