/*
 * Each Start overload takes either a download-tracking flag, optionally with a predicate selecting
 * games by descriptor, or a single game descriptor. The service raises events for per-game state
 * changes, per-game float download updates and manifest replacement. Callers can ask whether a
 * descriptor needs an update, check asset availability or active version, get an asset's FileInfo,
 * and refresh the manifest through a result handler. They can also watch overall or per-game
 * download activity, clear the cache wholly or per game or asset, and pause or unpause downloads.
 */
using System;
using System.IO;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Api
{
    /// <summary>
    /// Interface provides methods to support sideloading mechanisms when loading game assets.
    /// </summary>
    public interface ISideloadingService
    {
        event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, GameState>> StateChanged;
        event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, float>> DownloadUpdate;
        event EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> ManifestUpdated;

        void Start(bool trackDownloads);

        void Start(bool trackDownloads, Predicate<IGameDescriptor> downloadAssetsForGame);

        void Start(IGameDescriptor gameDescriptor);

        bool RequiresUpdate(IGameDescriptor gameDescriptor, bool requiredAssetsOnly);
        
        /// <summary>
        /// Obsolete, so callers get a compiler warning directing them to IsAssetAvailable.
        /// </summary>
        [Obsolete("Use IsAssetAvailable(string) for equivalent functionality")]
        bool IsAssetBundleAvailable(string bundleId);
        bool IsAssetAvailable(string assetName);
        bool IsAssetAvailableAndActiveVersion(string assetName);

        FileInfo GetAssetFileInfo(string assetName);
        
        /// <summary>
        /// The handler receives a manifest typed on IGameTitle, while the RalteroManifest property
        /// is typed on IGameDescriptor.
        /// </summary>
        void UpdateRalteroManifest(AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler);

        IRalteroManifest<IGameDescriptor> RalteroManifest { get; }

        bool DownloadsActive { get; }

        bool DownloadActive(string gameId);

        void ClearCache();
        void ClearCache(string gameId, string assetName);
        void ClearCache(string gameId);

        void SetPauseDownloadState(bool pause);

    }

 
}
