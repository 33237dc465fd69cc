/*
 * Checks and downloads the content a device needs for each game in an app manifest fetched from a
 * CDN or file root. A coroutine on UpdateMgr downloads the manifest; if that fails or yields
 * nothing new, the code falls back to the cached manifest and then to a default manifest path from
 * the helper. Once a manifest is set, it is wrapped in a games manifest, listeners are notified
 * and cache files it does not name are pruned. For each selected game a TriPeaksGameInfo is built,
 * expired assets are removed, and missing assets are fetched through a TriPeaksDownloadSet whose
 * events add files to the cache and set the game's state. The fields downloadingManifest,
 * downloadedManifest and activeDownloadSets link the coroutines, the tracker callbacks and the
 * event handlers.
 */
using Raltero.Utils;
using Raltero.Utils.Xml;
using Raltero.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Raltero.SideLoading;
using Raltero.Utils.Net;
using Raltero.Utils.Events;
using Raltero.Network;
using System.Collections;

namespace Raltero.SideLoading
{
    /// <summary>
    /// Holds one manifest and the per-game download state for a single app id and version. Members
    /// that read RalteroGamesManifest, such as ClearCache(gameId) or RequiresUpdate, need Start or
    /// UpdateManifest to have set a manifest first, since it stays null until then.
    /// </summary>
    public class TriPeaksDependencyCheck
    {
        #region Constructors

        /// <summary>
        /// Builds the device description from raw platform and screen values. The string and
        /// version arguments go through Validation checks before use, and the CDN root must parse
        /// as an absolute Uri with scheme http, https, file or jar, or construction throws.
        /// </summary>
        public TriPeaksDependencyCheck(
            string appId,
            Version appVersion,
            string cdnRootUrl,
            string cacheFolder,
            MobilePlatform platform,
            string model,
            string device,
            MobileResolution resolution,
            int screenWidth,
            int screenHeight,
            Version platformVersion,
            Func<IGameTitle, string> gameVersionSelector = null
        )
        {
            Validation.CheckString(appId, "appId");
            Validation.CheckNotNull(appVersion, "appVersion");
            Validation.CheckString(cdnRootUrl, "cdnRootUrl");
            Validation.CheckString(cacheFolder, "cacheFolder");
            this.DeviceInfo = new RalteroDeviceInfo(platform, platformVersion, model, device, screenWidth, screenHeight);
            // With no selector given, every game maps to the fixed string "default", which
            // RalteroGamesManifest receives when a manifest is set.
            GameVersionSelector = gameVersionSelector ?? new Func<IGameTitle, string>(game => "default");

            // new Uri throws UriFormatException for a relative or malformed root, so a value such
            // as "cdn/root" fails here before the scheme test is reached.
            Uri uri = new Uri(cdnRootUrl);
            if (
                uri.Scheme != Uri.UriSchemeHttp &&
                uri.Scheme != Uri.UriSchemeHttps &&
                uri.Scheme != Uri.UriSchemeFile &&
                uri.Scheme != "jar"
            )
            {
                throw new ArgumentException("Expecting HTTP/HTTPS or FILE scheme for CDN URL", "cdnRootUrl");
            }

            AppId = appId;
            AppVersion = appVersion;
            CdnRoot = cdnRootUrl;
            CacheFolder = cacheFolder;
            // The cache is bound to CacheFolder once; every asset and manifest key in this class
            // resolves through this one instance.
            AssetCache = new DependencyFileCache(CacheFolder);
        }

        /// <summary>
        /// Same rules as the raw-value constructor, but takes a ready device description, which
        /// must not be null; it is the DeviceInfo that SelectAssets filters assets by.
        /// </summary>
        public TriPeaksDependencyCheck(
            string appId,
            Version appVersion,
            string cdnRootUrl,
            string cacheFolder,
            RalteroDeviceInfo deviceInfo,
            Func<IGameTitle, string> gameVersionSelector = null
        )
        {
            Validation.CheckString(appId, "appId");
            Validation.CheckNotNull(appVersion, "appVersion");
            Validation.CheckString(cdnRootUrl, "cdnRootUrl");
            Validation.CheckString(cacheFolder, "cacheFolder");
            Validation.CheckNotNull(deviceInfo, "deviceInfo");
            Uri uri = new Uri(cdnRootUrl);
            if (
                uri.Scheme != Uri.UriSchemeHttp &&
                uri.Scheme != Uri.UriSchemeHttps &&
                uri.Scheme != Uri.UriSchemeFile &&
                uri.Scheme != "jar"
            )
            {
                throw new ArgumentException("Expecting HTTP/HTTPS or FILE scheme for CDN URL", "cdnRootUrl");
            }

            AppId = appId;
            AppVersion = appVersion;
            CdnRoot = cdnRootUrl;
            CacheFolder = cacheFolder;
            AssetCache = new DependencyFileCache(CacheFolder);
            this.DeviceInfo = deviceInfo;
            GameVersionSelector = gameVersionSelector ?? new Func<IGameTitle, string>(game => "default");
        }

        #endregion Constructors

        #region Events and Handlers

        /// <summary>
        /// The custom add accessor lets a late subscriber catch up: if a manifest is already set,
        /// the new handler is invoked at once with it, before any later change fires. Remove only
        /// detaches the delegate.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> ManifestChanged
        {
            add
            {
                manifestChangedListeners += value;
                if (RalteroGamesManifest != null)
                {
                    value(this, new ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>(RalteroGamesManifest));
                }
            }
            remove
            {
                manifestChangedListeners -= value;
            }
        }

        /// <summary>
        /// Maps an AsyncCompletedEventArgs onto the tracker stored in UserState. An error is
        /// checked before cancellation, and only a result with neither counts as complete.
        /// UserState must implement IDownloadTrackerEvents, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IDownloadTrackerEvents eventHandler = (IDownloadTrackerEvents)e.UserState;
            if (e.Error != null)
            {
                eventHandler.OnFailed(e.Error);
            }
            else if (e.Cancelled)
            {
                eventHandler.OnFailed(new OperationCanceledException());
            }
            else
            {
                eventHandler.OnComplete();
            }
        }
        
        /// <summary>
        /// Tracks the manifest download and reports its outcome to the owner
        /// </summary>
        public class ManifestTracker : IDownloadTrackerEvents
        {
            /// <summary>
            /// Writes results straight into the owner's private fields. The owner's
            /// DownloadManifestAsync polls downloadingManifest, so each terminal callback must
            /// clear it, or that loop never ends.
            /// </summary>
            private TriPeaksDependencyCheck owner;
            private string downloadName;
            private string manifestUrl;
            private IDependencyHelper dependencyHelper;

            public ManifestTracker(TriPeaksDependencyCheck owner, string downloadName, string manifestUrl, IDependencyHelper dependencyHelper)
            {
                this.owner = owner;
                this.downloadName = downloadName;
                this.manifestUrl = manifestUrl;
                this.dependencyHelper = dependencyHelper;
            }

            public void OnCancel()
            {
                owner.downloadingManifest = false;
                owner.downloadException = new OperationCanceledException();
                dependencyHelper.OnMessage("Cancelled download manifest from '" + manifestUrl + "'");
            }

            /// <summary>
            /// Success records the temp file path given at construction, which
            /// PerformUpdateManifest later reads as the downloaded manifest; downloadException is
            /// not touched here.
            /// </summary>
            public void OnComplete()
            {
                owner.downloadingManifest = false;
                owner.downloadedManifest = new FileInfo(downloadName);
            }

            /// <summary>
            /// The error is kept on the owner so PerformUpdateManifest can report it if no fallback
            /// manifest can be loaded.
            /// </summary>
            public void OnFailed(Exception error)
            {
                owner.downloadingManifest = false;
                owner.downloadException = error;
                dependencyHelper.OnError("Unable to download manifest from '" + manifestUrl + "'", owner.downloadException);
            }

            /// <summary>
            /// Progress, pause and start notifications carry nothing the owner needs for the
            /// manifest, so these three callbacks are empty.
            /// </summary>
            public void OnPaused()
            {
                //Do nothing.
            }

            public void OnActive(ulong totalBytesReceived, float percentComplete)
            {
                //Do nothing.
            }

            public void OnStart(string url, long expectedSize)
            {
                //Do nothing.
            }
        }

        /// <summary>
        /// Iterator methods cannot take ref or out parameters, so DownloadManifestAsync reports
        /// back through this shared object. alreadySetAndValidated tells PerformUpdateManifest that
        /// a concurrent run has already handled the file.
        /// </summary>
        private class DownloadManifestResult
        {
            public bool alreadySetAndValidated;
        }
        #endregion Events

        #region Property Implementations

        /// <summary>
        /// Answer a new collection of assets to download
        /// </summary>
        private Dictionary<string, TriPeaksGameInfo> Games
        {
            // Created on first access and keyed by game id; CreateGameInfo replaces any earlier
            // entry for the same id.
            get
            {
                if (games == null)
                {
                    games = new Dictionary<string, TriPeaksGameInfo>();
                }
                return games;
            }
        }

        public RalteroDeviceInfo DeviceInfo { get; private set; }

        public string AppId { get; private set; }

        public Version AppVersion { get; private set; }

        public string CdnRoot { get; private set; }
        
        private Func<IGameTitle, string> GameVersionSelector { get; set; }

        public RalteroGamesManifest RalteroGamesManifest { get; private set; }

        public TriPeaksRalteroAppManifest RalteroAppManifest { get; private set; }

        private string CacheFolder { get; set; }

        private DependencyKey ManifestKey
        {
            get
            {
                // Built once from AppId and AppVersion, e.g. AppId "app" gives the name
                // "app.manifest.xml". The key names the cached manifest and the temp download
                // file, and GetAssetManifestKeys always keeps it when pruning.
                if (manifestKey == null)
                {
                    manifestKey = new DependencyKey(string.Format("{0}.manifest.xml", AppId), AppVersion);
                }
                return manifestKey;
            }
        }

        private IDependencyCacheManager AssetCache { get; set; }

        /// <summary>
        /// Answer whether there are any TriPeaksDownloadSets currently in progress.
        /// </summary>
        public bool IsActive
        {
            // activeDownloadSets rises in CreateGameInfo when a set starts and falls in
            // HandleDownloadComplete.
            get { return activeDownloadSets > 0; }
        }

        /// <summary>
        /// Answers the TriPeaksGameInfo for the game or null
        /// </summary>
        /// <param name="gameId"></param>
        /// <returns></returns>
        public TriPeaksGameInfo this[string gameId]
        {
            get
            {
                return GetGameInfo(gameId);
            }
        }

        /// <summary>
        /// Answers the TriPeaksGameInfo for the game or null
        /// </summary>
        /// <param name="gameId"></param>
        /// <returns></returns>
        public TriPeaksGameInfo GetGameInfo(string gameId)
        {
            // TryGetValue leaves result null for an unknown id, so callers get null rather than an
            // exception; a null gameId still throws ArgumentNullException from the dictionary.
            TriPeaksGameInfo result = null;
            Games.TryGetValue(gameId, out result);
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Parses the file and checks that its AppId and AppVersion equal this instance's, throwing
        /// for a manifest of another app or version. The throw is caught further up for the
        /// downloaded and cached manifests, but not for the default manifest.
        /// </summary>
        private TriPeaksRalteroAppManifest ValidateManifest(FileInfo manifestInfo, IDependencyHelper dependencyHelper)
        {
            OnMessage(dependencyHelper, "Validating Manifest");
            XmlDocumentNode document = XmlParser.ParseFile(manifestInfo.FullName);
            TriPeaksRalteroAppManifest appManifest = TriPeaksRalteroAppManifest.FromXml(document.RootNode) as TriPeaksRalteroAppManifest;
            if (appManifest.AppId != AppId || appManifest.AppVersion != AppVersion)
            {
                throw new System.Exception("Mismatched Manifest - Result/Expected AppId = " + appManifest.AppId + ", " + AppId + "; result/expected version = " + appManifest.AppVersion + ", " + AppVersion);
            }
            return appManifest;
        }
        
        /// <summary>
        /// Validates the downloaded temp file and decides whether it replaces the current manifest.
        /// A failed validation deletes the file and rethrows so the caller can fall back. The
        /// file's MD5 is then compared with the current manifest's: if nothing is loaded or the
        /// hashes differ, the file goes into the cache under ManifestKey; if they match, the temp
        /// file is deleted and the current manifest object is returned.
        /// </summary>
        private TriPeaksRalteroAppManifest UpdateDownloadManifest(FileInfo manifestInfo, IDependencyHelper dependencyHelper)
        {
            TriPeaksRalteroAppManifest downloaded = null;
            try
            {
                downloaded = ValidateManifest(manifestInfo, dependencyHelper);
            }
            catch (System.Exception ex)
            {
                OnError(dependencyHelper, "Manifest Validation Failed", ex);
                try
                {
                    // Deletion errors are ignored so the original validation exception is the one
                    // rethrown.
                    System.IO.File.Delete(manifestInfo.FullName);
                }
                catch { }
                throw;
            }

            downloaded.Md5 = CryptoUtility.ComputeMd5HashStringOfFile(manifestInfo.FullName);
            if ((this.RalteroAppManifest == null) || (downloaded.Md5 != this.RalteroAppManifest.Md5))
            {
                OnMessage(dependencyHelper, "Caching Manifest");
                AssetCache.Add(this.ManifestKey, manifestInfo);
            }
            else
            {
                OnMessage(dependencyHelper, "Ignoring Downloaded Manifest: No changes");
                try
                {
                    System.IO.File.Delete(manifestInfo.FullName);
                }
                catch { }
                // Returning the same instance makes SetRalteroManifest exit at its reference
                // check, so an unchanged manifest fires no listeners and runs no pruning.
                downloaded = this.RalteroAppManifest;
            }

            return downloaded;
        }
        
        /// <summary>
        /// Deletes each cached file whose key is neither the manifest key nor an asset key of some
        /// game for this device; RalteroGamesManifest must be set first.
        /// </summary>
        private void RemoveUnusedCachedFiles()
        {
            DependencyCacheUtils.RemoveFilesInCacheNotInList(AssetCache, GetAssetManifestKeys());
        }

        /// <summary>
        /// Builds the keep-list for pruning: the manifest key first, then, for each game, the keys
        /// of the assets SelectAssets returns for DeviceInfo. Assets for other device variants are
        /// left out, so a different DeviceInfo changes which files survive.
        /// </summary>
        private IList<DependencyKey> GetAssetManifestKeys()
        {
            IList<DependencyKey> result = new List<DependencyKey>();
            IEnumerable<IGameDescriptor> games = this.RalteroGamesManifest.Games;
            result.Add(ManifestKey);
            foreach (IGameDescriptor game in games)
            {
                RalteroGame ralteroGame = this.RalteroGamesManifest[game.GameId] as RalteroGame;
                IEnumerable<RalteroAsset> assets = ralteroGame.SelectAssets(DeviceInfo);
                foreach (RalteroAsset asset in assets)
                {
                    result.Add(asset.DependencyKey);
                }
            }
            return result;
        }

        /// <summary>
        /// Installs a manifest and spreads it to listeners. It returns early when given the current
        /// object or when the MD5 matches the current manifest's; the MD5 is computed from
        /// manifestInfo only if the manifest lacks one. Otherwise it replaces both manifests,
        /// builds the games view with GameVersionSelector, tells the helper, fires ManifestChanged
        /// and then prunes the cache. Pruning comes after the games view is replaced, so it works
        /// from the new asset list.
        /// </summary>
        private void SetRalteroManifest(TriPeaksRalteroAppManifest appManifest, FileInfo manifestInfo, IDependencyHelper dependencyHelper)
        {
            if (this.RalteroAppManifest == appManifest)
            {
                return;
            }

            if (appManifest.Md5 == null)
            {
                appManifest.Md5 = CryptoUtility.ComputeMd5HashStringOfFile(manifestInfo.FullName);
            }

            if ((this.RalteroAppManifest != null) && (appManifest != null) && (this.RalteroAppManifest.Md5 == appManifest.Md5))
            {
                return;
            }

            RalteroAppManifest = appManifest;
            RalteroGamesManifest = new RalteroGamesManifest(appManifest, GameVersionSelector);

            dependencyHelper.OnManifestUpdated(RalteroGamesManifest);

            if ((manifestChangedListeners != null) && (appManifest != null))
            {
                EventHelpers.FireEvent(manifestChangedListeners, this, new ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>(this.RalteroGamesManifest));
            }

            if (this.RalteroAppManifest != null)
            {
                RemoveUnusedCachedFiles();
            }
        }

        /// <summary>
        /// Coroutine for one manifest update. Unless another run already handled the download, it
        /// tries the downloaded file, then the cached manifest, then the helper's default manifest
        /// path, stopping once RalteroGamesManifest is set. With no manifest at all it reports
        /// downloadEx to the helper and handler and ends. When setupGameInfo is true it builds game
        /// info for gameToUseId alone if that is set, else for each game the predicate accepts, and
        /// finally hands the app manifest to the handler.
        /// </summary>
        private IEnumerator PerformUpdateManifest(IDependencyHelper dependencyHelper, bool setupGameInfo, Predicate<IGameDescriptor> downloadAssetsForGame, AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler)
        {
            OnMessage(dependencyHelper, "Asset Cache at '{0}'", new DirectoryInfo(CacheFolder).FullName);

            Exception downloadEx = null;
            FileInfo manifestInfo = null;

            DownloadManifestResult result = new DownloadManifestResult();
            // The download sequence is yielded, and the code after it reads the shared
            // downloadedManifest and downloadException fields that the download's tracker writes.
            yield return UpdateMgr.InstGuaranteed.StartSequence(DownloadManifestAsync(dependencyHelper, result), SequenceType.Normal, true);

            if (!result.alreadySetAndValidated)
            {
                // The local copy of downloadException becomes the error reported if every fallback
                // fails; later errors replace it only where noted below.
                manifestInfo = downloadedManifest;
                downloadEx = downloadException;
                if (manifestInfo != null)
                {
                    try
                    {
                        // The second argument is the cached manifest file. SetRalteroManifest uses
                        // it only when the manifest has no MD5, and UpdateDownloadManifest has
                        // already set one here.
                        SetRalteroManifest(UpdateDownloadManifest(downloadedManifest, dependencyHelper), AssetCache[ManifestKey], dependencyHelper);
                    }
                    catch (System.Exception ex)
                    {
                        OnError(dependencyHelper, "Updating Manifest", ex);
                        // An update failure replaces the download error, so the handler sees the
                        // more recent cause.
                        downloadEx = ex;
                    }
                }

                // A manifest set by an earlier run also counts here, so the cached and default
                // fallbacks run only when no manifest has ever been set.
                if (this.RalteroGamesManifest == null)
                {
                    manifestInfo = AssetCache[ManifestKey];
                    if (manifestInfo != null)
                    {
                        OnMessage(dependencyHelper, "Falling back to cached manifest");
                        try
                        {
                            SetRalteroManifest(ValidateManifest(manifestInfo, dependencyHelper), manifestInfo, dependencyHelper);
                        }
                        catch (System.Exception ex)
                        {
                            // Validate Cached Failed
                            OnError(dependencyHelper, "Unable to Validate Cached Manifest", ex);
                            // A cache failure is kept only when there is no earlier error, so the
                            // download error takes priority in the final report.
                            if (downloadEx == null)
                            {
                                downloadEx = ex;
                            }
                        }
                    }

                    if (this.RalteroGamesManifest == null)
                    {
                        // A null path from the helper means no default manifest is available, and
                        // the update ends in failure.
                        string defaultManifest = dependencyHelper.GetDefaultManifestPath();
                        if (defaultManifest == null)
                        {
                            dependencyHelper.OnError("Unable to acquire manifest for " + AppId + " " + AppVersion, downloadEx);
                            if (resultHandler != null) resultHandler(new AsyncCallResult<IRalteroManifest<IGameTitle>>(downloadEx));
                            yield break;
                        }

                        OnMessage(dependencyHelper, "Falling back to Default Manifest");
                        manifestInfo = new FileInfo(defaultManifest);
                        // Unlike the two attempts above, a validation failure here is not caught
                        // inside this method.
                        SetRalteroManifest(ValidateManifest(manifestInfo, dependencyHelper), manifestInfo, dependencyHelper);
                    }
                }
            }

            if (setupGameInfo)
            {
                // gameToUseId is set only by Start(string, ...) and is never cleared in this
                // class, so once set it limits every later run to that one game.
                if (!string.IsNullOrEmpty(gameToUseId))
                {
                    IGameDescriptor ralteroGame = this.RalteroGamesManifest[gameToUseId];
                    CreateGameInfo(ralteroGame as RalteroGame, dependencyHelper);
                }
                else
                {
                    // Each listed game is cast to RalteroGame; the predicate decides which games
                    // get a dependency check, and the rest only take part in the manifest update.
                    foreach (RalteroGame ralteroGame in this.RalteroGamesManifest.Games)
                    {
                        if (downloadAssetsForGame(ralteroGame))
                        {
                            CreateGameInfo(ralteroGame, dependencyHelper);
                        }
                    }
                }
            }

            // On success the handler receives the app manifest, not the games view held in
            // RalteroGamesManifest.
            if (resultHandler != null) resultHandler(new AsyncCallResult<IRalteroManifest<IGameTitle>>(this.RalteroAppManifest));
        }

        /// <summary>
        /// Answer the collection of assets that require downloading, if any
        /// </summary>
        /// <param name="assets"></param>
        /// <returns></returns>
        private IList<RalteroAsset> GetDownloadAssets(IEnumerable<RalteroAsset> assets, bool requiredAssetsOnly)
        {
            // An asset is a candidate when its key is not in the cache or a copy exists under
            // StreamingAssetsPath. Required-only mode keeps candidates flagged IsRequired; the
            // other mode keeps those flagged IsActive. Example: an uncached asset with IsRequired
            // true and IsActive false counts only in required-only mode, while a cached asset with
            // no local copy never counts.
            IList<RalteroAsset> downloadAssets = new List<RalteroAsset>();
            foreach (RalteroAsset asset in assets)
            {
                if (!AssetCache.Contains(asset.DependencyKey) || HasLocalAsset(asset))
                {
                    if (requiredAssetsOnly && asset.IsRequired)
                    {
                        downloadAssets.Add(asset);
                    }
                    else if (!requiredAssetsOnly && asset.IsActive)
                    {
                        downloadAssets.Add(asset);
                    }
                }
            }
            return downloadAssets;
        }

        private IList<RalteroAsset> GetDownloadAssets(IEnumerable<RalteroAsset> assets)
        {
            // Same candidate test as the overload above, keeping only IsActive assets;
            // CreateDownloadSet uses this one.
            IList<RalteroAsset> downloadAssets = new List<RalteroAsset>();
            foreach (RalteroAsset asset in assets)
            {
                if (!AssetCache.Contains(asset.DependencyKey) || HasLocalAsset(asset))
                {
                    if (asset.IsActive)
                    {
                        downloadAssets.Add(asset);
                    }
                }
            }
            return downloadAssets;
        }

        /// <summary>
        /// Removes any Expired assets from the cache
        /// </summary>
        private void RemoveExpiredAssets(IEnumerable<RalteroAsset> assets, IDependencyHelper dependencyHelper)
        {
            // Expired keys are removed from the cache before the download set is built, so
            // GetDownloadAssets then treats those assets as candidates again.
            foreach(RalteroAsset asset in assets)
            {
                if (asset.IsExpired)
                {
                    OnMessage(dependencyHelper, "Removing expired asset '{0}'", asset.TargetPath);
                    AssetCache.Remove(asset.DependencyKey);
                }
            }
        }

        private void RemoveAssets(IEnumerable<RalteroAsset> assets, string assetName, IDependencyHelper dependencyHelper)
        {
            foreach (RalteroAsset asset in assets)
            {
                // Matches assets by Name while the log shows TargetPath; every asset with that
                // name is removed, not just the first.
                if (asset.Name.Equals(assetName))
                {
                    OnMessage(dependencyHelper, "Removing asset '{0}'", asset.TargetPath);
                    AssetCache.Remove(asset.DependencyKey);
                }
            }
        }

        private void RemoveAssets(IEnumerable<RalteroAsset> assets, IDependencyHelper dependencyHelper)
        {
            // Removes the key of every given asset without first checking whether it is cached.
            foreach (RalteroAsset asset in assets)
            {
                OnMessage(dependencyHelper, "Removing asset '{0}'", asset.TargetPath);
                AssetCache.Remove(asset.DependencyKey);
            }
        }

        /// <summary>
        /// Answer whether all assets that are required are ready
        /// </summary>
        /// <param name="assets"></param>
        /// <returns></returns>
        private bool CheckRequiredAssets(IEnumerable<RalteroAsset> assets)
        {
            // Returns false at the first required asset that has neither its exact key cached nor
            // any cached content under its TargetPath at MinimumVersion or above. Example: an
            // asset needing minimum version 2 passes if version 3 of that path is cached and fails
            // if only version 1 is. Optional assets never fail the check.
            foreach (RalteroAsset asset in assets)
            {
                if (!AssetCache.Contains(asset.DependencyKey) && asset.IsRequired)
                {
                    DependencyKey content = this.AssetCache.GetContentByName(asset.TargetPath);
                    if (content == null || content.Version < asset.MinimumVersion)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a download set only when some active asset is missing; the game info then holds
        /// the set, and this class listens to its item, completion and progress events. The return
        /// value tells whether the game info has a set, and stays true even when every item was
        /// skipped by the cache-folder test.
        /// </summary>
        private bool CreateDownloadSet(TriPeaksGameInfo gameInfo, IEnumerable<RalteroAsset> assets, IDependencyHelper dependencyHelper)
        {
            // Build Download Set for Game
            IList<RalteroAsset> assetsToDownload = GetDownloadAssets(assets);
            if (assetsToDownload.Count > 0)
            {
                OnMessage(dependencyHelper, "Creating TriPeaksDownloadSet for '{0}'", gameInfo.GameId);
                gameInfo.DownloadSet = new TriPeaksDownloadSet(gameInfo);
                gameInfo.DownloadSet.ItemComplete += new EventHandler<EventArgs>(HandleItemComplete);
                gameInfo.DownloadSet.DownloadComplete += new EventHandler<EventArgs>(HandleDownloadComplete);
                gameInfo.DownloadSet.Update += new EventHandler<EventArgs>(HandleUpdate);

                foreach (RalteroAsset asset in assetsToDownload)
                {
                    string contentUri = GetContentUri(asset);
                    // Items download to a ".tmp" path inside the cache. For example, CacheFolder
                    // "/c" and TargetPath "a/b.bin" give "/c/a/b.bin.tmp", and HandleItemComplete
                    // hands that file to the cache.
                    string targetPath = Path.Combine(CacheFolder, asset.TargetPath) + ".tmp";
                    // A TargetPath from the manifest such as "../x", or an absolute path, resolves
                    // outside CacheFolder; such assets are skipped rather than written.
                    if (!IsInsideCacheFolder(targetPath))
                    {
                        OnMessage(dependencyHelper, "Skipping asset '{0}': target path is outside the asset cache", asset.TargetPath);
                        continue;
                    }
                    TriPeaksDownloadItem downloadItem = gameInfo.DownloadSet.Add(contentUri, targetPath, new DownloadItemContext(asset, dependencyHelper));
                    downloadItem.ExpectedSize = (long)asset.Size;
                }
            }
            return gameInfo.DownloadSet != null;
        }

        /// <summary>
        /// Resolves both paths and requires the full target to start with the cache root plus one
        /// separator. Example: root "/data/cache" becomes "/data/cache/", so "/data/cache/x.tmp"
        /// passes while "/data/cache2/x.tmp" fails even though it shares the prefix. The ordinal
        /// comparison is case-sensitive, and any path error counts as outside.
        /// </summary>
        private bool IsInsideCacheFolder(string path)
        {
            try
            {
                string root = Path.GetFullPath(CacheFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool HasLocalAsset(RalteroAsset asset)
        {
            // ContentPath is appended to StreamingAssetsPath as is, with no separator inserted, so
            // the path's own leading separator decides the result.
            string localPath = RalteroApplication.StreamingAssetsPath + asset.ContentPath;
            return File.Exists(localPath);
        }

        private string GetContentUri(RalteroAsset asset)
        {
            string localPath = RalteroApplication.StreamingAssetsPath + asset.ContentPath;
            if (File.Exists(localPath))
            {
                return string.Format("file://{0}", localPath);
            }

            return string.Format("{0}{1}", CdnRoot, asset.ContentPath);
        }

        /// <summary>
        /// Runs the dependency check for one game. Expired assets are removed first, and the
        /// enabled test uses the device info from RalteroApplication rather than this.DeviceInfo.
        /// An enabled game with missing assets moves to Downloading, starts its set, raises
        /// activeDownloadSets and follows the helper's pause events; HandleDownloadComplete later
        /// undoes the counter and the subscription. The game info is stored last, replacing any
        /// earlier one for the same id.
        /// </summary>
        private void CreateGameInfo(RalteroGame ralteroGame, IDependencyHelper dependencyHelper)
        {
            TriPeaksGameInfo gameInfo = new TriPeaksGameInfo(ralteroGame, dependencyHelper);

            OnMessage(dependencyHelper, "Performing Dependency Check for '{0}'", ralteroGame.GameId);

            IEnumerable<RalteroAsset> assets = ralteroGame.SelectAssets(this.DeviceInfo);
            RemoveExpiredAssets(assets, dependencyHelper);

            if (ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo))
            {
                if (CreateDownloadSet(gameInfo, assets, dependencyHelper))
                {
                    SetGameState(gameInfo, GameState.Downloading, dependencyHelper);

                    OnMessage(dependencyHelper, "Starting Download Set for '{0}'", gameInfo.GameId);
                    gameInfo.DownloadSet.Start();
                    ++activeDownloadSets;

                    dependencyHelper.GameDownloadPauseStateUpdated += gameInfo.DownloadSet.HandleGameDownloadPauseStateUpdated;
                }
                else
                {
                    OnMessage(dependencyHelper, "No assets required for '{0}'", gameInfo.GameId);
                    SetGameState(gameInfo, GameState.Ready, dependencyHelper);
                }
            }
            else
            {
                SetGameState(gameInfo, GameState.Disabled, dependencyHelper);
                OnMessage(dependencyHelper, "Game Disabled '{0}'", gameInfo.GameId);
            }

            Games[ralteroGame.GameId] = gameInfo;
        }

        private void SetGameState(TriPeaksGameInfo gameInfo, GameState state, IDependencyHelper dependencyHelper)
        {
            // The state lives on the RalteroGame object itself, so every game info that wraps that
            // game sees it; the helper is told after the change.
            gameInfo.RalteroGame.State = state;
            dependencyHelper.OnStateChange(gameInfo.RalteroGame, state);
        }

        /// <summary>
        /// Downloads the manifest, or waits for a download already in progress.
        /// </summary>
        private IEnumerator DownloadManifestAsync(IDependencyHelper dependencyHelper, DownloadManifestResult result)
        {
            // If another run is downloading, this one waits for it instead of starting a second
            // request. When that run stored a new file and, one frame later, the temp file is gone
            // while the same path without ".tmp" exists, the file is taken as already handled and
            // alreadySetAndValidated is set. If a new file was stored but that test fails, this
            // run ends and its caller processes downloadedManifest itself; if no new file
            // appeared, a fresh download starts.
            if (downloadingManifest)
            {
                FileInfo prevDownloadedManifest = this.downloadedManifest;
                while (downloadingManifest)
                {
                    yield return null;
                }

                if (this.downloadedManifest != prevDownloadedManifest)
                {
                    yield return null;

                    // Replace removes every ".tmp" occurrence in the full path, not only the
                    // suffix.
                    if (!File.Exists(downloadedManifest.FullName) && File.Exists(downloadedManifest.FullName.Replace(".tmp", string.Empty)))
                    {
                        result.alreadySetAndValidated = true;
                    }
                    yield break;
                }
            }
            // Set before any yield so a concurrent caller sees the download as in progress;
            // ManifestTracker clears it on completion, failure or cancel.
            downloadingManifest = true;

            // Store the asset to an expected filename so it can be used later
            string manifestName = string.Format("{0}_Manifest_{1}_{2}.xml", this.AppId, this.DeviceInfo.Platform.ToString().ToLower(), this.AppVersion);
            string manifestUrl = string.Format("{0}/{1}/{2}", this.CdnRoot, this.AppId, manifestName);
            OnMessage(dependencyHelper, "Downloading Manifest from '{0}'", manifestUrl);

            // The temp name derives from the manifest key, e.g. "app.manifest.xml.tmp". Clearing
            // downloadedManifest gives waiting runs a reference to compare against when a new
            // result arrives.
            string downloadName = Path.Combine(CacheFolder, ManifestKey.Name) + ".tmp";
            this.downloadedManifest = null;

            ManifestTracker manifestTracker = new ManifestTracker(this, downloadName, manifestUrl, dependencyHelper);
            TriPeaksDownloadItem downloadItem = new TriPeaksDownloadItem(manifestUrl, null, downloadName, null);

            string url = manifestUrl;
            var dataReceiver = new TriPeaksDownloadSet.BetterFileReceiver(downloadName);
            var tracker = new TriPeaksDownloadSet.RetryingDownloadTracker(Int32.MaxValue, manifestTracker, downloadItem);
            IWebRequestState requestState;

            var requestUri = new Uri(downloadItem.Url);
            // A jar URL goes through UnityWebRequestState; any other scheme goes through
            // TripeaksHttpWebRequestState.
            if (requestUri.Scheme == "jar") requestState = new UnityWebRequestState();
            else requestState = new TripeaksHttpWebRequestState();

            HttpDownloadClient.Download(url, dataReceiver, tracker, requestState);

            // Polls once per frame until ManifestTracker clears the flag.
            while (downloadingManifest)
            {
                yield return null;
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Access to the stats is created on demand as it is only useful if there is a handler to 
        /// deal with it
        /// </summary>
        private IDownloadStats DownloadStats
        {
            get
            {
                // Created on first use; Start sets the field back to null, so each run aggregates
                // from empty.
                return this.downloadStats ?? (this.downloadStats = new DownloadStats());
            }
        }

        /// <summary>
        /// Helper callbacks are wrapped so an exception thrown by logging code cannot break the
        /// download flow that called it; both OnMessage overloads follow the same rule.
        /// </summary>
        private void OnError(IDependencyHelper dependencyHelper, string message, Exception ex)
        {
            try { dependencyHelper.OnError(message, ex); }
            catch (Exception) { }
        }

        private void OnMessage(IDependencyHelper dependencyHelper, string message)
        {
            try
            {
                dependencyHelper.OnMessage(message);
            }
            catch (Exception)
            { }
        }

        private void OnMessage(IDependencyHelper dependencyHelper, string formatString, params object[] args)
        {
            try
            {
                // Format string and arguments are passed through as they are, leaving the
                // formatting to the helper.
                dependencyHelper.OnMessage(formatString, args);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs once per finished download set. It detaches this class's handlers and the pause
        /// subscription made in CreateGameInfo, lowers activeDownloadSets and reports the set's
        /// stats tagged with the game id. The game becomes Ready only if CheckRequiredAssets passes
        /// for the current asset selection, else Error. When the last active set finishes, the
        /// combined stats are stamped with the UTC completion time, tagged e.g. "app/1.2.0", and
        /// sent to this game's helper.
        /// </summary>
        private void HandleDownloadComplete(object sender, EventArgs e)
        {
            TriPeaksDownloadSet downloadSet = sender as TriPeaksDownloadSet;

            downloadSet.DownloadComplete -= HandleDownloadComplete;
            downloadSet.ItemComplete -= HandleItemComplete;
            downloadSet.Update -= HandleUpdate;

            --activeDownloadSets;

            TriPeaksGameInfo gameInfo = downloadSet.GetUserData<TriPeaksGameInfo>();

            gameInfo.DependencyHelper.GameDownloadPauseStateUpdated -= downloadSet.HandleGameDownloadPauseStateUpdated;

            gameInfo.DependencyHelper.OnMessage("Download Set Complete for '{0}'", gameInfo.GameId);

            // Aggregate Stats
            downloadSet.DownloadStats.UserData = gameInfo.GameId;
            gameInfo.DependencyHelper.OnDownloadStats(downloadSet.DownloadStats);

            IEnumerable<RalteroAsset> assets = gameInfo.RalteroGame.SelectAssets(this.DeviceInfo);
            SetGameState(gameInfo, CheckRequiredAssets(assets) ? GameState.Ready : GameState.Error, gameInfo.DependencyHelper);

            this.DownloadStats.Add(downloadSet.DownloadStats);

            if (activeDownloadSets == 0)
            {
                this.DownloadStats.WhenCompleted = DateTime.UtcNow;
                this.DownloadStats.UserData = AppId + "/" + AppVersion;
                gameInfo.DependencyHelper.OnDownloadStats(this.DownloadStats);
            }
        }

        private void HandleItemComplete(object sender, EventArgs e)
        {
            TriPeaksDownloadItem downloadItem = sender as TriPeaksDownloadItem;
            // Only items whose tracker reached Complete are cached; other outcomes leave the cache
            // as it is. The temp file is added under the asset's key, and the helper is given the
            // path the cache reports for that key.
            if (downloadItem.DownloadTracker.State == DownloadTracker.DownloadState.Complete)
            {
                DownloadItemContext context = downloadItem.GetUserData<DownloadItemContext>();
                RalteroAsset asset = context.RalteroAsset;
                downloadItem.DownloadStats.UserData = asset.TargetPath + " (" + asset.MD5Hash + ")";
                context.DependencyHelper.OnDownloadStats(downloadItem.DownloadStats);
                AssetCache.Add(asset.DependencyKey, new FileInfo(downloadItem.TargetPath));
                context.DependencyHelper.OnAddToCache(AssetCache[asset.DependencyKey].FullName);
            }
        }

        private void HandleUpdate(object sender, EventArgs e)
        {
            TriPeaksDownloadSet downloadSet = sender as TriPeaksDownloadSet;
            TriPeaksGameInfo gameInfo = downloadSet.GetUserData<TriPeaksGameInfo>();
            // Forwards the set's overall percent complete to the helper of the game that owns the
            // set.
            gameInfo.DependencyHelper.OnDownloadUpdate(gameInfo.RalteroGame, downloadSet.PercentComplete);
        }

        /// <summary>
        /// Answer whether an assetInfo is the current active version on this device
        /// 
        /// The assetInfo might not be active because:
        /// 
        /// The user moved from a device on which the asset was active to one that no longer 
        /// requires the asset, such as a smaller screen size.
        /// 
        /// The CDN was guaranteed to have the asset on the device, but the user moved to a device where it
        /// is optional, and they chose not to download it.
        /// 
        /// The user previous chose not to download optional content, and the CDN is subsequently updated to
        /// required content.
        /// </summary>
        /// <param name="assetInfo"></param>
        /// <returns></returns>
        public bool IsAssetActiveVersion(DependencyKey assetInfo)
        {
            // Returns true only when a manifest is loaded, an IPlatformProvider service is
            // registered, and some enabled game selects for DeviceInfo an asset whose TargetPath
            // equals the key's Name and whose ActiveVersion equals its Version. A null key gives
            // false.
            if ((assetInfo != null) && (this.RalteroGamesManifest != null))
            {
                if (RalteroApplication.Instance != null && RalteroApplication.Instance.HasService(typeof(IPlatformProvider)))
                {
                    // As this is called by non-game code, use the manifest
                    foreach (var content in RalteroGamesManifest.Games)
                    {
                        RalteroGame ralteroGame = content as RalteroGame;
                        if ((ralteroGame != null) && ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo))
                        {
                            IEnumerable<RalteroAsset> assets = ralteroGame.SelectAssets(DeviceInfo);
                            if (assets != null)
                            {
                                foreach (RalteroAsset asset in assets)
                                {
                                    if (asset != null && asset.TargetPath == assetInfo.Name && asset.ActiveVersion == assetInfo.Version)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool IsAssetActiveVersion(string assetTargetName)
        {
            // Looks the name up in the cache first, so a name with no cached file yields a null
            // key and therefore false.
            return IsAssetActiveVersion(GetAssetInfo(assetTargetName));
        }

        public DependencyKey GetAssetInfo(string assetTargetName)
        {
            if (AssetCache == null)
            {
                return null;
            }
            return AssetCache.GetContentByName(assetTargetName);
        }

        public void SetGameState(string gameId, string state, IDependencyHelper dependencyHelper)
        {
            IGameDescriptor ralteroGame = this.RalteroGamesManifest[gameId];
            // Builds a throwaway game info only to reach SetGameState; it is not stored in Games.
            TriPeaksGameInfo gameInfo = new TriPeaksGameInfo(ralteroGame as RalteroGame, dependencyHelper);

            // The comparison is exact and case-sensitive: "enabled" gives Ready, any other text
            // gives Disabled, and a null state throws NullReferenceException.
            GameState gameState = state.Equals("enabled") ? GameState.Ready : GameState.Disabled;
            SetGameState(gameInfo, gameState, dependencyHelper);
        }

        public FileInfo GetAssetFileInfo(string assetName)
        {
            if (AssetCache == null)
            {
                return null;
            }

            // Resolves a target name to the cached key of that name, then to its file; the result
            // is null when nothing is cached under the name.
            DependencyKey content = this.AssetCache.GetContentByName(assetName);
            FileInfo fileInfo = content != null ? this.AssetCache[content] : null;
            return fileInfo;
        }

        public void ClearCache()
        {
            // Clears the whole cache, manifest included; the entries in Games and the loaded
            // manifest objects are left as they are.
            AssetCache.Clear();
        }

        public void ClearCache(string gameId, string assetName, IDependencyHelper dependencyHelper)
        {
            // A game missing from the manifest is ignored; otherwise only the assets selected for
            // DeviceInfo are checked by name.
            RalteroGame ralteroGame = this.RalteroGamesManifest[gameId] as RalteroGame;
            if (ralteroGame == null)
            {
                return;
            }

            IEnumerable<RalteroAsset> assets = ralteroGame.SelectAssets(DeviceInfo);
            RemoveAssets(assets, assetName, dependencyHelper);
        }

        /// <summary>
        /// Cleans (removes) all files for <paramref name="gameId"/>
        /// </summary>
        public void ClearCache(string gameId, IDependencyHelper dependencyHelper)
        {
            RalteroGame ralteroGame = this.RalteroGamesManifest[gameId] as RalteroGame;
            if (ralteroGame == null)
            {
                return;
            }

            IEnumerable<RalteroAsset> assets = ralteroGame.SelectAssets(DeviceInfo);
            RemoveAssets(assets, dependencyHelper);
        }

        public bool BumpPriority(string assetName)
        {
            bool bumped = CallMethodOnAsset(assetName, delegate(TriPeaksDownloadSet s, string assetTargetName)
            {
                s.BumpPriority(assetTargetName);
            });
            return bumped;
        }

        public bool PauseAsset(string assetName)
        {
            bool paused = CallMethodOnAsset(assetName, delegate(TriPeaksDownloadSet s, string assetTargetName)
            {
                s.PauseAsset(assetTargetName);
            });
            return paused;
        }

        public bool UnpauseAsset(string assetName)
        {
            bool unpaused = CallMethodOnAsset(assetName, delegate(TriPeaksDownloadSet s, string assetTargetName)
            {
                s.UnpauseAsset(assetTargetName);
            });
            return unpaused;
        }

        public bool PauseOrUnpauseAsset(string assetName, bool pause)
        {
            // One branch is typed as Action so the conditional expression has a type, since an
            // anonymous method alone has none.
            bool result = CallMethodOnAsset(assetName,
                pause ?
                    delegate(TriPeaksDownloadSet s, string assetTargetName) { s.PauseAsset(assetTargetName); } :
                    new Action<TriPeaksDownloadSet, string>(delegate(TriPeaksDownloadSet s, string assetTargetName) { s.UnpauseAsset(assetTargetName); })
            );
            return result;
        }

        /// <summary>
        /// Applies the action to every game that has a download set, whatever asset it holds. The
        /// result is true when at least one set exists, not when the named asset was found.
        /// </summary>
        protected bool CallMethodOnAsset(string assetName, Action<TriPeaksDownloadSet, string> method)
        {
            bool success = false;

            foreach (KeyValuePair<string, TriPeaksGameInfo> pair in this.Games)
            {
                TriPeaksGameInfo gameInfo = pair.Value;
                TriPeaksDownloadSet downloadSet = gameInfo.DownloadSet;
                if (downloadSet != null)
                {
                    method(downloadSet, assetName);
                    success = true;
                }
            }

            return success;
        }

        public bool IsDoneOrPaused()
        {
            // True when no game has a download set or every existing set reports done or paused;
            // an empty Games also gives true.
            foreach (var pair in Games)
            {
                TriPeaksGameInfo gameInfo = pair.Value;
                TriPeaksDownloadSet downloadSet = gameInfo.DownloadSet;
                if (downloadSet != null)
                {
                    if (!downloadSet.IsDoneOrPaused())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// returns true if gameinfo is ready for summary
        /// </summary>
        /// <returns></returns>
        public bool IsGameInfoReady()
        {
            // True as soon as any game has a download set, even a finished one.
            foreach (var pair in Games)
            {
                TriPeaksGameInfo gameInfo = pair.Value;
                TriPeaksDownloadSet downloadSet = gameInfo.DownloadSet;
                if (downloadSet != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Start a sequence to download the manifest for the specified device.
        /// </summary>
        /// <param name="dependencyHelper">the class that handles updates</param>
        /// <param name="downloadAssetsForGame">a delegate that determines for which games we will check assets; returning 'false' will cause only the
        /// manifest to be updated for the corresponding game</param>
        public void Start(IDependencyHelper dependencyHelper, Predicate<IGameDescriptor> downloadAssetsForGame)
        {
            // Null arguments become a helper that does nothing and a predicate that accepts every
            // game; clearing downloadStats starts a fresh aggregate for this run.
            dependencyHelper = dependencyHelper ?? new NullDependencyHelper();
            downloadAssetsForGame = downloadAssetsForGame ?? new Predicate<IGameDescriptor>(game => true);
            downloadStats = null;
            UpdateMgr.InstGuaranteed.StartSequence(PerformUpdateManifest(dependencyHelper, true, downloadAssetsForGame, null), SequenceType.Normal, true);
        }

        /// <summary>
        /// Start a sequence to download the manifest for the specified device.
        /// </summary>
        /// <param name="dependencyHelper">the class that handles updates</param>
        public void Start(IDependencyHelper dependencyHelper)
        {
            this.Start(dependencyHelper, null);
        }

        /// <summary>
        /// Start a sequence to download the manifest for the specified device.
        /// </summary>
        public void Start()
        {
            this.Start((IDependencyHelper)null, null);
        }

        /// <summary>
        /// Start a sequence to download the manifest for the specified device.
        /// </summary>
        /// <param name="gameDescriptor">the gameDescriptor for the game needing it's manifest downloaded</param>
        /// <param name="dependencyHelper">the class that handles updates</param>
        public void Start(IGameDescriptor gameDescriptor, IDependencyHelper dependencyHelper)
        {
            Validation.CheckNotNull(gameDescriptor, "gameDescriptor");
            this.Start(gameDescriptor.GameId, dependencyHelper);
        }

        /// <summary>
        /// Start a sequence to download the manifest for the specified device.
        /// </summary>
        /// <param name="gameId">the game to focus on. note that all games are updated, but the game's files download are checked.</param>
        /// <param name="dependencyHelper">the class that handles updates</param>
        public void Start(string gameId, IDependencyHelper dependencyHelper)
        {
            Validation.CheckString(gameId, "gameId");
            dependencyHelper = dependencyHelper ?? new NullDependencyHelper();

            // If no manifest is loaded yet, the id is remembered so the update sequence builds
            // game info for this game alone. Otherwise the check runs at once on the loaded
            // manifest, without refreshing it.
            if (this.RalteroGamesManifest == null)
            {
                gameToUseId = gameId;
                UpdateMgr.InstGuaranteed.StartSequence(PerformUpdateManifest(dependencyHelper, true, game => true, null), SequenceType.Normal, true);
            }
            else
            {
                IGameDescriptor ralteroGame = this.RalteroGamesManifest[gameId];
                CreateGameInfo(ralteroGame as RalteroGame, dependencyHelper);
            }
        }

        /// <summary>
        /// Start the sequence of updating the manifest
        /// </summary>
        /// <param name="dependencyHelper">the class that handles updates</param>
        public void UpdateManifest(IDependencyHelper dependencyHelper, AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler)
        {
            // setupGameInfo is false, so this refreshes the manifest and reports it to
            // resultHandler without checking or downloading any game's assets.
            UpdateMgr.InstGuaranteed.StartSequence(PerformUpdateManifest(dependencyHelper ?? new NullDependencyHelper(), false, game => true, resultHandler), SequenceType.Normal, true);
        }

        /// <summary>
        /// Answer whether the specified gameDescriptor requires an update
        /// </summary>
        /// <param name="gameDescriptor">the game to check</param>
        /// <param name="requiredAssetsOnly">answer whether updates are required, or all assets indicates</param>
        /// <returns></returns>
        public bool RequiresUpdate(IGameDescriptor gameDescriptor, bool requiredAssetsOnly)
        {
            // Throws for a game missing from the manifest. A disabled game answers false and its
            // state is left untouched. Otherwise the answer comes from GetDownloadAssets, and the
            // state becomes Disabled while an update is needed; when none is needed, the repeated
            // enabled test has already passed once, so the state becomes Ready.
            Validation.CheckNotNull(gameDescriptor, "gameDescriptor");
            RalteroGame ralteroGame = this.RalteroGamesManifest[gameDescriptor.GameId] as RalteroGame;
            if (ralteroGame == null)
            {
                throw new System.ArgumentException(string.Format("Unknown Game '{0}'", gameDescriptor.GameId), "gameDescriptor");
            }

            if (!ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo))
            {
                return false;
            }

            IEnumerable<RalteroAsset> assets = ralteroGame.SelectAssets(DeviceInfo);
            bool requiresUpdate = GetDownloadAssets(assets, requiredAssetsOnly).Count > 0;
            if (!requiresUpdate)
            {
                ralteroGame.State = ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo) ? GameState.Ready : GameState.Disabled;
            }
            else
            {
                ralteroGame.State = GameState.Disabled;
            }

            return requiresUpdate;
        }

        #region Download Helpers

        /// <summary>
        /// True while a manifest request is in flight; every run of DownloadManifestAsync reads it,
        /// and only ManifestTracker clears it.
        /// </summary>
        private bool downloadingManifest;
        /// <summary>
        /// When non-empty, PerformUpdateManifest builds game info for this id only.
        /// </summary>
        private string gameToUseId;
        private System.Collections.Generic.Dictionary<string, TriPeaksGameInfo> games;
        private DependencyKey manifestKey;
        /// <summary>
        /// Count of download sets started but not yet completed; IsActive reads it.
        /// </summary>
        private int activeDownloadSets;
        /// <summary>
        /// Last manifest download error or cancellation recorded by ManifestTracker.
        /// </summary>
        private Exception downloadException;
        /// <summary>
        /// Temp manifest file from the last successful download; set to null when a new download
        /// starts.
        /// </summary>
        private FileInfo downloadedManifest;

        private IDownloadStats downloadStats;

        internal void CancelAllActiveDownloads()
        {
            // Calls Cancel on each game's download set; the name passed in plays no part in the
            // delegate.
            CallMethodOnAsset(string.Empty, delegate(TriPeaksDownloadSet s, string assetTargetName)
            {
                s.Cancel();
            });
        }

        /// <summary>
        /// Listeners notified when the manifest changes.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> manifestChangedListeners;

        #endregion
    }
}
