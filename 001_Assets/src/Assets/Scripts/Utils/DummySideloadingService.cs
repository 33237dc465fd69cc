using System;
using System.IO;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;

/// <summary>
/// Dummy version of sideloading service - the standalone game downloads nothing, so no asset is ever available.
/// </summary>
public class DummySideloadingService : ISideloadingService {

    public event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, GameState>> StateChanged;
    public event EventHandler<PropertyValueChangedEventArgs<IGameDescriptor, float>> DownloadUpdate;
    public event EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> ManifestUpdated;

    public void Start(bool trackDownloads) {
    }

    public void Start(bool trackDownloads, Predicate<IGameDescriptor> downloadAssetsForGame) {
    }

    public void Start(IGameDescriptor gameDescriptor) {
    }

    public bool RequiresUpdate(IGameDescriptor gameDescriptor, bool requiredAssetsOnly) {
        return false;
    }

    public bool IsAssetBundleAvailable(string bundleId) {
        return false;
    }

    public bool IsAssetAvailable(string assetName) {
        return false;
    }

    public bool IsAssetAvailableAndActiveVersion(string assetName) {
        return false;
    }

    public FileInfo GetAssetFileInfo(string assetName) {
        return null;
    }

    public void UpdateRalteroManifest(AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler) {
        resultHandler(new AsyncCallResult<IRalteroManifest<IGameTitle>>(new NotSupportedException()));
    }

    public IRalteroManifest<IGameDescriptor> RalteroManifest {
        get { return null; }
    }

    public bool DownloadsActive {
        get { return false; }
    }

    public bool DownloadActive(string gameId) {
        return false;
    }

    public void ClearCache() {
    }

    public void ClearCache(string gameId, string assetName) {
    }

    public void ClearCache(string gameId) {
    }

    public void SetPauseDownloadState(bool pause) {
    }
}
