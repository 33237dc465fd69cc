/*
 * Wraps a DependencyCheck that is created once a configuration arrives, and forwards cache,
 * download and manifest queries to it, passing itself as the listener for progress callbacks. The
 * configuration handler registered in OnStart creates the checker, or replaces it when the CDN URL
 * changes, and then keeps a repeating timer whose callback starts a tracked download run unless
 * downloads are paused or a run is already active. Checker callbacks are relayed to subscribers of
 * the four custom events. Add-to-cache and download-stats callbacks go through the application's
 * async result dispatch before reaching the platform provider or analytics. Most public members
 * dereference dependencyCheck, so a configuration must have been added before they are used.
 */
using Raltero.Api;
using Raltero.SideLoading;
using Raltero.Utils;
using Raltero.Utils.Events;
using Raltero.Utils.Services;
using System;
using System.Collections;
using System.IO;

namespace Raltero.Core.Services
{
    /// <summary>
    /// The On* methods further down receive state, progress, manifest, cache and stats
    /// notifications from DependencyCheck calls that pass this instance.
    /// </summary>
    public class SideloadingService : ISideloadingService, IDependencyHelper, IServiceExtender
    {
        /// <summary>
        /// Null until the first configuration is added; replaced whenever a new configuration
        /// carries a different CDN URL.
        /// </summary>
        private DependencyCheck dependencyCheck;
        private EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, GameState>> stateChangedListeners;
        private EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, float>> downloadUpdateListeners;
        private EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> manifestUpdatedListeners;
        private EventHandler<ValueChangedEventArgs<bool>> pauseStateChangeListeners;
        /// <summary>
        /// Only read by the timer callback and replayed to new pause subscribers; setting it does
        /// not stop a run already in progress.
        /// </summary>
        private bool pauseDownloads;
        /// <summary>
        /// Repeating timer entry; null when no timer service was found or after OnStop.
        /// </summary>
        private ITimerEventItem refreshEventItem;

        /// <summary>
        /// The optional selector is handed unchanged to every DependencyCheck this service creates.
        /// </summary>
        public SideloadingService(Func<IGameTitle, string> gameVersionSelector = null)
        {
            GameVersionSelector = gameVersionSelector;
        }

        private Func<IGameTitle, string> GameVersionSelector { get; set; }

        /// <summary>
        /// Reads the application settings at call time, so a checker rebuilt after a configuration
        /// change uses the current CDN URL.
        /// </summary>
        private DependencyCheck CreateDependencyCheck()
        {
            return new DependencyCheck(RalteroApplication.Instance.ApplicationInfo.AppPrefixId,
                                       RalteroApplication.Instance.ApplicationInfo.AppVersion,
                                       RalteroApplication.Instance.RalteroConfiguration.CdnUrl,
                                       RalteroApplication.CacheFolder,
                                       RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo,
                                       GameVersionSelector);
        }

        /// <summary>
        /// Returns null if no ITimerEventService is registered; UpdateRefreshEvent then tries again
        /// on the next configuration change.
        /// </summary>
        private ITimerEventItem CreateRefreshEvent()
        {
            ITimerEventItem result = null;
            ITimerEventService timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
            if (timerService != null)
            {
                result = timerService.Add(UpdateManifestAndAssets, RalteroApplication.Instance.RalteroConfiguration.ManifestRefreshInterval);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the timer only when the interval changed. For example, going from 300 to 600
        /// removes the old item and adds a new one, while an unchanged 300 keeps the existing item.
        /// </summary>
        private void UpdateRefreshEvent()
        {
            if (refreshEventItem != null)
            {
                if (refreshEventItem.RepeatInterval != RalteroApplication.Instance.RalteroConfiguration.ManifestRefreshInterval)
                {
                    ITimerEventService timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
                    if (timerService != null)
                    {
                        timerService.Remove(refreshEventItem);
                    }

                    refreshEventItem = null;
                }
            }

            // Also covers the first call and the case where an earlier creation returned null.
            refreshEventItem = refreshEventItem ?? CreateRefreshEvent();
        }

        private void HandleRalteroConfigurationChanged(IRalteroConfiguration ralteroConfiguration, bool isAdded)
        {
            // Removal notifications are ignored, so the existing checker and timer stay in place.
            if (!isAdded)
            {
                return;
            }

            // The comparison is case-sensitive; any difference drops the old checker and whatever
            // it held, and a fresh one is built below.
            if (dependencyCheck != null && string.Compare(ralteroConfiguration.CdnUrl, dependencyCheck.CdnRoot, false) != 0)
            {
                dependencyCheck = null;
            }

            dependencyCheck = dependencyCheck ?? CreateDependencyCheck();
            UpdateRefreshEvent();
        }

        public void OnStart(IServiceDiscovery serviceProvider)
        {
            // Everything that needs dependencyCheck or the refresh timer waits on this handler
            // being called with an added configuration.
            RalteroApplication.Instance.AddDependency<IRalteroConfiguration>(HandleRalteroConfigurationChanged);
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            RalteroApplication.Instance.RemoveDependency<IRalteroConfiguration>(HandleRalteroConfigurationChanged);

            RalteroApplication.Instance.CoroutineService.RemoveManager("Sideloading");
            if (refreshEventItem != null)
            {
                ITimerEventService timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
                if (timerService != null)
                {
                    timerService.Remove(refreshEventItem);
                }

                // Cleared so that a later configuration change creates a fresh timer instead of
                // reusing the removed one.
                refreshEventItem = null;
            }
        }

        /// <summary>
        /// Custom accessors keep handlers in private delegates so the On* callbacks below can raise
        /// them.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, GameState>> StateChanged
        {
            add
            {
                stateChangedListeners += value;
            }
            remove
            {
                stateChangedListeners -= value;
            }
        }

        public event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, float>> DownloadUpdate
        {
            add
            {
                downloadUpdateListeners += value;
            }
            remove
            {
                downloadUpdateListeners -= value;
            }
        }

        public event EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> ManifestUpdated
        {
            add
            {
                manifestUpdatedListeners += value;

                // A new subscriber immediately receives the current manifest if one is loaded.
                // This needs dependencyCheck to exist already.
                if (dependencyCheck.RalteroGamesManifest != null)
                {
                    value(this, new ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>(dependencyCheck.RalteroGamesManifest));
                }
            }
            remove
            {
                manifestUpdatedListeners -= value;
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

        //if no assets are specified on a per game basis, will clear the cache for the entire game
        public void ClearCache(string gameId)
        {
            dependencyCheck.ClearCache(gameId, this);
        }

        public void SetPauseDownloadState(bool pause)
        {
            pauseDownloads = pause;
            // The flag is stored before firing so listeners reading the state see the new value.
            // It only blocks the next timer-triggered Start.
            pauseStateChangeListeners.FireEvent(this, new ValueChangedEventArgs<bool>(pauseDownloads));
        }

        public void Start(bool trackDownloads)
        {
            // With trackDownloads false the checker gets no listener, so StateChanged and
            // DownloadUpdate receive nothing from that run.
            dependencyCheck.Start(trackDownloads ? this : null, null);
        }

        public void Start(bool trackDownloads, Predicate<IGameDescriptor> downloadAssetsForGame)
        {
            dependencyCheck.Start(trackDownloads ? this : null, downloadAssetsForGame);
        }

        public void Start(IGameDescriptor gameDescriptor)
        {
            // Runs the checker for a single game id, always with this service as listener.
            dependencyCheck.Start(gameDescriptor.GameId, this);
        }

        public bool RequiresUpdate(IGameDescriptor gameDescriptor, bool requiredAssetsOnly)
        {
            return dependencyCheck.RequiresUpdate(gameDescriptor, requiredAssetsOnly);
        }

        public bool IsAssetBundleAvailable(string bundleId)
        {
            // Bundle and asset checks use the same GetAssetInfo lookup.
            return dependencyCheck.GetAssetInfo(bundleId) != null;
        }

        public bool IsAssetAvailable(string assetId)
        {
            return dependencyCheck.GetAssetInfo(assetId) != null;
        }

        public bool IsAssetAvailableAndActiveVersion(string assetId)
        {
            return dependencyCheck.IsAssetActiveVersion(assetId);
        }

        public FileInfo GetAssetFileInfo(string assetId)
        {
            return dependencyCheck.GetAssetFileInfo(assetId);
        }

        public void UpdateRalteroManifest(AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler)
        {
            // Unlike the RalteroManifest getter, an explicit update requires a result handler.
            Validation.CheckNotNull(resultHandler, "resultHandler");
            dependencyCheck.UpdateManifest(this, resultHandler);
        }

        public IRalteroManifest<IGameDescriptor> RalteroManifest
        {
            get
            {
                // Lazily asks the checker for a manifest and returns whatever it holds afterwards,
                // which can still be null.
                if (dependencyCheck.RalteroGamesManifest == null)
                {
                    dependencyCheck.UpdateManifest(this, null);
                }

                return dependencyCheck.RalteroGamesManifest;
            }
        }

        public bool DownloadsActive
        {
            get
            {
                return dependencyCheck.IsActive;
            }
        }

        public bool DownloadActive(string gameId)
        {
            GameInfo gameInfo = dependencyCheck.GetGameInfo(gameId);
            // An unknown game gives false. A PercentComplete of 0.4 gives true, and 1.0 gives
            // false.
            return gameInfo != null ? gameInfo.PercentComplete < 1f : false;
        }

        public string GetDefaultManifestPath()
        {
            return null;
        }

        public void OnAddToCache(string filePath)
        {
            // The file path is wrapped and dispatched so the platform provider is notified through
            // the application's async dispatch rather than inside the checker callback.
            RalteroApplication.Instance.DispatchAsyncResult(AddToCacheCallback, new AsyncCallResult(filePath));
        }

        public void OnError(string message, Exception ex)
        {
            RalteroApplication.LogError(message, ex);
        }

        /// <summary>
        /// Informational messages are discarded; only OnError reaches the log.
        /// </summary>
        public void OnMessage(string message)
        {
        }

        public void OnMessage(string formatString, params object[] args)
        {
        }

        public void OnStateChange(IGameDescriptor gameDescriptor, GameState gameState)
        {
            // Skips building event args when nobody is subscribed.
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
            // Stats are dispatched the same way as cache additions and turned into an analytics
            // event in DownloadStatsCallback.
            RalteroApplication.Instance.DispatchAsyncResult(DownloadStatsCallback, new AsyncCallResult(downloadStats));
        }

        public event EventHandler<ValueChangedEventArgs<bool>> GameDownloadPauseStateUpdated
        {
            add
            {
                pauseStateChangeListeners += value;
                // Only the newly added handler receives the current pause state, not existing
                // subscribers.
                value.FireEvent(this, new ValueChangedEventArgs<bool>(pauseDownloads));
            }
            remove
            {
                pauseStateChangeListeners -= value;
            }
        }

        private void AddToCacheCallback(AsyncCallResult asyncCallResult)
        {
            RalteroApplication.Instance.PlatformProvider.OnAddToCache((string)asyncCallResult.GetResult<string>());
        }

        private void DownloadStatsCallback(AsyncCallResult asyncCallResult)
        {
            RalteroApplication.Instance.SendAnalyticsEvent(DownloadAnalyticEvent.CreateDownloadAnalyticEvent((IDownloadStats)asyncCallResult.GetResult<IDownloadStats>()));
        }

        /// <summary>
        /// Timer callback. It starts a tracked run for all games only when a checker exists,
        /// downloads are not paused and no run is active, then ends at once without yielding a
        /// value.
        /// </summary>
        private IEnumerator UpdateManifestAndAssets()
        {
            if (dependencyCheck != null && !pauseDownloads && !dependencyCheck.IsActive)
            {
                Start(true);
            }

            yield break;
        }
    }
}
