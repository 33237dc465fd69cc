/*
 * Wraps a TriPeaksDependencyCheck that downloads and tracks sideloaded assets, and hands most
 * public calls straight to it. The check is built only when an IRalteroConfiguration is added, and
 * it is rebuilt when the CDN URL changes. The service also implements IDependencyHelper, so the
 * check calls back into it with state, progress, manifest, cache and stats updates. Those
 * callbacks are re-raised as this class's events or sent to the main thread. A timer item repeats
 * every ManifestRefreshInterval and restarts tracking whenever downloads are neither paused nor
 * active. OnStart registers for configuration; OnStop unregisters, removes the timer item and
 * cancels active downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Raltero.Api;
using Raltero.SideLoading;
using Raltero.Utils.Events;
using Raltero.Utils.Services;
using Raltero.Utils;

namespace Raltero.Core.Services
{
    /// <summary>
    /// Class to manage downloading and update of Raltero side-loading assets for the Pig Buckets UI.
    /// This class was created so that we could swap in the old foreground dependency check logic
    /// in order to sequence the sideloaded asset downloads with the app game downloads.
    /// </summary>
    public class TriPeaksSideloadingService : ISideloadingService, IDependencyHelper, IServiceExtender
    {
        /// <summary>
        /// Constructor for the SideLoadingService.
        /// </summary>
        /// <param name="gameVersionSelector">Function to select the game version for a top level assets.
        /// If this is null, then the version is specified by LiveVersion in the games.manifest.</param>
        public TriPeaksSideloadingService(Func<IGameTitle, string> gameVersionSelector = null)
        {
            // Kept so that every dependency check created later, including a rebuild after a CDN
            // change, gets the same selector.
            GameVersionSelector = gameVersionSelector;
        }

        /// <summary>
        /// Event that occurs when state changes for a game being downloaded.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, GameState>> StateChanged
        {
            add { stateChangedListeners += value; }
            remove { stateChangedListeners -= value; }
        }

        /// <summary>
        /// Event that notifies of download updates for a particular asset. Exceedingly useful when
        /// downloading multiple assets concurrently. See the OnDownloadUpdate event of IDependencyHelper.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, float>> DownloadUpdate
        {
            add { downloadUpdateListeners += value; }
            remove { downloadUpdateListeners -= value; }
        }

        /// <summary>
        /// Event that occurs when the games.manifest is updated.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> ManifestUpdated
        {
            add
            {
                manifestUpdatedListeners += value;
                // A new subscriber is handed the manifest already loaded, if there is one, so
                // subscribing late does not miss it. Only the new handler is invoked here, not
                // every listener.
                if (dependencyCheck != null && dependencyCheck.RalteroGamesManifest != null)
                {
                    value(this, new ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>(dependencyCheck.RalteroGamesManifest));
                }
            }
            remove { manifestUpdatedListeners -= value; }
        }

        /// <summary>
        /// Event to signal when Game Downloads are paused or unpaused.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<bool>> GameDownloadPauseStateUpdated
        {
            add
            {
                pauseStateChangeListeners += value;
                // The current pause flag is replayed to the new subscriber as soon as it
                // subscribes, so it starts in step with the service.
                value.FireEvent(this, new ValueChangedEventArgs<bool>(pauseDownloads));
            }
            remove { pauseStateChangeListeners -= value; }
        }

        #region internal_implementation

        private Func<IGameTitle, string> GameVersionSelector { get; set; }

        /// <summary>
        /// Null until the first configuration arrives. Members that use it without a null check
        /// need that to have happened first.
        /// </summary>
        private TriPeaksDependencyCheck dependencyCheck;
        private EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, GameState>> stateChangedListeners;
        private EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, float>> downloadUpdateListeners;
        private EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> manifestUpdatedListeners;
        private EventHandler<ValueChangedEventArgs<bool>> pauseStateChangeListeners;
        /// <summary>
        /// In this class the flag only stops the timer-driven restart in UpdateManifestAndAssets
        /// and is reported to pause listeners. It does not touch downloads already running.
        /// </summary>
        private bool pauseDownloads;
        private ITimerEventItem refreshEventItem;

        private TriPeaksDependencyCheck CreateDependencyCheck()
        {
            // Built from the current application info and configuration; the manifest fetch below
            // passes no result handler.
            var check = new TriPeaksDependencyCheck(RalteroApplication.Instance.ApplicationInfo.AppPrefixId,
                RalteroApplication.Instance.ApplicationInfo.AppVersion, RalteroApplication.Instance.RalteroConfiguration.CdnUrl,
                RalteroApplication.CacheFolder, RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo, GameVersionSelector);

            // fetch the latest manifest
            check.UpdateManifest(this, null);
            return check;
        }

        /// <summary>
        /// Returns null when no ITimerEventService is registered. UpdateRefreshEvent then tries
        /// again on the next configuration change.
        /// </summary>
        private ITimerEventItem CreateRefreshEvent()
        {
            ITimerEventItem eventItem = null;
            var timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
            if (timerService != null)
            {
                // start a timed event to monitor site for new manifest
                eventItem = timerService.Add(UpdateManifestAndAssets, RalteroApplication.Instance.RalteroConfiguration.ManifestRefreshInterval);
            }
            return eventItem;
        }

        private void UpdateRefreshEvent()
        {
            // The timer item is replaced only when the configured interval differs from the one it
            // was created with. For example, a change from 300 to 600 removes the old item and
            // makes a new one, while an unchanged interval keeps the existing item.
            if (refreshEventItem != null && refreshEventItem.RepeatInterval != RalteroApplication.Instance.RalteroConfiguration.ManifestRefreshInterval)
            {
                // refresh interval changed to remove current ITimerEventItem and create a new one
                var timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
                // remove old one
                if (timerService != null)
                {
                    timerService.Remove(refreshEventItem);
                }
                refreshEventItem = null;
            }

            // Also covers the first call, when no item exists yet.
            refreshEventItem = refreshEventItem ?? CreateRefreshEvent();
        }

        private void HandleRalteroConfigurationChanged(IRalteroConfiguration ralteroConfiguration, bool isAdded)
        {
            if (!isAdded)
            {
                // we don't care about removal
                return;
            }

            // The comparison is case-sensitive, so two CDN URLs that differ only in letter case
            // still cause a rebuild.
            if (dependencyCheck != null && (string.Compare(ralteroConfiguration.CdnUrl, dependencyCheck.CdnRoot, false) != 0))
            {
                // this should only occur on cdn change (like Dev vs Prod), so easy to throw away the dependency check object
                dependencyCheck = null;
            }

            // Reuses the existing check when the CDN is unchanged, so later configuration updates
            // only refresh the timer.
            dependencyCheck = dependencyCheck ?? CreateDependencyCheck();
            UpdateRefreshEvent();
        }
        #endregion

        public void OnStart(IServiceDiscovery serviceProvider)
        {
            // Everything else is set up from HandleRalteroConfigurationChanged, which returns
            // early unless a configuration was added.
            RalteroApplication.Instance.AddDependency<IRalteroConfiguration>(HandleRalteroConfigurationChanged);
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            RalteroApplication.Instance.RemoveDependency<IRalteroConfiguration>(HandleRalteroConfigurationChanged);
            RalteroApplication.Instance.CoroutineService.RemoveManager("Sideloading");

            if (refreshEventItem != null)
            {
                var timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
                // remove old one
                if (timerService != null)
                {
                    timerService.Remove(refreshEventItem);
                }
                refreshEventItem = null;
            }

            // The check object is kept after stopping, so a later configuration with the same CDN
            // URL reuses it.
            if (dependencyCheck != null)
            {
                dependencyCheck.CancelAllActiveDownloads();
            }
        }

        public void ClearCache()
        {
            dependencyCheck.ClearCache();
        }

        public void ClearCache(string gameId, string assetName)
        {
            dependencyCheck.ClearCache(gameId, assetName, this);
        }

        public void ClearCache(string gameId)
        {
            dependencyCheck.ClearCache(gameId, this);
        }

        public void SetGameState(string gameId, string state)
        {
            dependencyCheck.SetGameState(gameId, state, this);
        }

        public void SetPauseDownloadState(bool pause)
        {
            pauseDownloads = pause;
            // Every pause listener is told, including those that already saw the previous value.
            pauseStateChangeListeners.FireEvent(this, new ValueChangedEventArgs<bool>(pauseDownloads));
        }

        public void Start(bool trackDownloads)
        {
            // Passing this as the helper routes state and progress callbacks back to this
            // service's events; when trackDownloads is false, null is passed instead.
            dependencyCheck.Start(trackDownloads ? this : null, null);
        }

        public void Start(bool trackDownloads, Predicate<IGameDescriptor> downloadAssetsForGame)
        {
            dependencyCheck.Start(trackDownloads ? this : null, downloadAssetsForGame);
        }

        public void Start(IGameDescriptor gameDescriptor)
        {
            // Always tracks, because this service is passed as the helper.
            dependencyCheck.Start(gameDescriptor.GameId, this);
        }

        public bool RequiresUpdate(IGameDescriptor gameDescriptor, bool requiredAssetsOnly)
        {
            return dependencyCheck.RequiresUpdate(gameDescriptor, requiredAssetsOnly);
        }

        public bool IsAssetBundleAvailable(string bundleId)
        {
            // Unlike IsAssetAvailable, this does not guard against a missing dependency check.
            return dependencyCheck.GetAssetInfo(bundleId) != null;
        }

        public bool IsAssetAvailable(string assetId)
        {
            return dependencyCheck != null && dependencyCheck.GetAssetInfo(assetId) != null;
        }

        public bool IsAssetAvailableAndActiveVersion(string assetId)
        {
            return dependencyCheck != null && dependencyCheck.IsAssetActiveVersion(assetId);
        }

        public FileInfo GetAssetFileInfo(string assetId)
        {
            return dependencyCheck == null ? null : dependencyCheck.GetAssetFileInfo(assetId);
        }

        public void UpdateRalteroManifest(AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler)
        {
            Validation.CheckNotNull(resultHandler, "resultHandler");
            this.dependencyCheck.UpdateManifest(this, resultHandler);
        }

        public IRalteroManifest<IGameDescriptor> RalteroManifest
        {
            get
            {
                // When no manifest has been loaded, an update is requested with no result handler.
                // The getter then returns the field as it stands after that call.
                if (dependencyCheck.RalteroGamesManifest == null)
                {
                    // have to make sure the client has the manifest for dependency checking
                    dependencyCheck.UpdateManifest(this, null);
                }

                return dependencyCheck.RalteroGamesManifest;
            }
        }

        public bool DownloadsActive
        {
            get { return dependencyCheck != null && dependencyCheck.IsActive; }
        }

        public bool ValidateAsset(string assetName)
        {
            // Checks a cached file against the version recorded for it, using the file's MD5 hash.
            // Files whose names end in manifest.xml are skipped and count as valid.
            var assetInfo = dependencyCheck.GetAssetInfo(assetName);
            var cachedFile = dependencyCheck.GetAssetFileInfo(assetName);

            if (!cachedFile.Name.EndsWith("manifest.xml", StringComparison.OrdinalIgnoreCase))
            {
                // calculate md5 of asset
                var hash = string.Empty;
                FileStream stream = File.Open(cachedFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    hash = CryptoUtility.ComputeMd5HashString(stream);
                }
                finally
                {
                    stream.Close();
                }

                // divide as 8 hex digits as the version parts can't handle > 32 bits
                int i1 = Convert.ToInt32(hash.Substring(0, 8), 16) & int.MaxValue;
                int i2 = Convert.ToInt32(hash.Substring(8, 8), 16) & int.MaxValue;
                int i3 = Convert.ToInt32(hash.Substring(16, 8), 16) & int.MaxValue;
                int i4 = Convert.ToInt32(hash.Substring(24, 8), 16) & int.MaxValue;

                // form 4 section version number
                Version version = new Version(i1, i2, i3, i4);

                // Version inequality compares all four components, so a difference in any one hash
                // group counts as a mismatch.
                if (version != assetInfo.Version)
                {
                    // actually no match, so clear cache, so that next time the RALTERO starts up, it will redownload the file
                    ClearCache(RalteroApplication.Instance.ActiveGameId, assetName);
                    return false;
                }
            }

            return true;
        }

        public bool DownloadActive(string gameId)
        {
            var info = dependencyCheck.GetGameInfo(gameId);
            // An unknown game id gives null info and so false. A game at exactly 1.0 complete
            // counts as not downloading.
            return info != null && info.PercentComplete < 1.0f;
        }

        #region IDependencyHelper
        public string GetDefaultManifestPath()
        {
            // Null means no default manifest path is supplied to the dependency check.
            return null;
        }

        public void OnAddToCache(string filePath)
        {
            // this may look weird, but any native code that calls our
            // native implementation needs to run on the main thread.
            // so, do the exact same thing as we did in the iOS code
            RalteroApplication.Instance.DispatchAsyncResult(AddToCacheCallback, new AsyncCallResult(filePath));
        }

        public void OnError(string message, Exception ex)
        {
            // Logs the message alone when there is no exception, otherwise both together.
            if (ex == null)
            {
                RalteroApplication.LogError(message);
            }
            else
            {
                RalteroApplication.LogError(message, ex);
            }
        }

        /// <summary>
        /// Informational messages from the dependency check are discarded.
        /// </summary>
        public void OnMessage(string message)
        {
        }

        public void OnMessage(string formatString, params object[] args)
        {
        }

        public void OnStateChange(IGameDescriptor gameDescriptor, GameState gameState)
        {
            // The event is raised only when someone has subscribed.
            if (stateChangedListeners != null)
            {
                stateChangedListeners.FireEvent(this, new PropertyValueChangedEventArgs<IGameDescriptor, GameState>(gameDescriptor, gameState));
            }
        }

        public void OnDownloadUpdate(IGameDescriptor gameDescriptor, float percentComplete)
        {
            if (downloadUpdateListeners != null)
            {
                downloadUpdateListeners.FireEvent(this, new PropertyValueChangedEventArgs<IGameDescriptor, float>(gameDescriptor, percentComplete));
            }
        }

        public void OnManifestUpdated(IRalteroManifest<IGameDescriptor> ralteroManifest)
        {
            if (manifestUpdatedListeners != null)
            {
                manifestUpdatedListeners.FireEvent(this, new ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>(ralteroManifest));
            }
        }

        public void OnDownloadStats(IDownloadStats downloadStats)
        {
            // Stats are passed through the dispatcher the same way as OnAddToCache, and are turned
            // into an analytics event in DownloadStatsCallback.
            RalteroApplication.Instance.DispatchAsyncResult(DownloadStatsCallback, new AsyncCallResult(downloadStats));
        }
        #endregion

        #region async
        private void AddToCacheCallback(AsyncCallResult asyncCallResult)
        {
            ((INativeInterface)RalteroApplication.Instance.PlatformProvider).OnAddToCache(asyncCallResult.GetResult<string>());
        }

        private void DownloadStatsCallback(AsyncCallResult asyncCallResult)
        {
            RalteroApplication.Instance.SendAnalyticsEvent(DownloadAnalyticEvent.CreateDownloadAnalyticEvent(asyncCallResult.GetResult<IDownloadStats>()));
        }
        #endregion

        /// <summary>
        /// Used to periodically check for new manifests or set updates.
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateManifestAndAssets()
        {
            // Timer callback. It starts a tracked download pass only when a check exists,
            // SetPauseDownloadState has not paused downloads, and no download pass is running, so
            // ticks never stack passes. The yield break makes it a coroutine with a single step.
            if (dependencyCheck != null && !pauseDownloads && !dependencyCheck.IsActive)
            {
                this.Start(trackDownloads: true);
            }
            yield break;
        }

        #region src_changes
        #region extras_used_only_by_the_PigBucketsUI
        
        public bool BumpPriority(string assetName)
        {
            // Per-asset controls pass straight to the check. Without one they report false,
            // meaning nothing was changed.
            return dependencyCheck != null && dependencyCheck.BumpPriority(assetName);
        }

        public bool PauseAsset(string assetName)
        {
            return dependencyCheck != null && dependencyCheck.PauseAsset(assetName);
        }

        public void UnpauseAsset(string assetName)
        {
            if (dependencyCheck != null)
            {
                dependencyCheck.UnpauseAsset(assetName);
            }
        }

        public bool PauseOrUnpauseAsset(string assetName, bool pause)
        {
            return dependencyCheck != null && dependencyCheck.PauseOrUnpauseAsset(assetName, pause);
        }

        public bool IsDoneOrPaused()
        {
            // With no dependency check, nothing is downloading, so this reports true.
            return dependencyCheck == null || dependencyCheck.IsDoneOrPaused();
        }

        public bool IsGameInfoReady()
        {
            // False until a dependency check exists and reports its game info ready.
            return dependencyCheck != null && dependencyCheck.IsGameInfoReady();
        }
        #endregion
        #endregion
    }
}
