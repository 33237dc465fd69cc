/*
 * Keeps a local cache of an app's game assets in step with a per-app, per-platform manifest
 * fetched from a CDN root. Start and UpdateManifest run the PerformUpdateManifest coroutine on a
 * persistent hidden Unity object. That coroutine downloads the manifest to a temp file, checks it
 * against AppId and AppVersion, and caches it when its MD5 changed. If that fails it falls back to
 * the cached copy, then to the helper's default manifest. For each chosen game, CreateGameInfo
 * drops expired assets and starts a DownloadSet of missing active assets, whose event handlers add
 * finished files to the cache, report progress and stats, and set the game's state. The manifest
 * properties stay null until a manifest loads, so the per-game calls need one loaded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Raltero.Api;
using Raltero.Utils.Events;
using Raltero.Utils.Net;
using Raltero.Utils.Xml;
using UnityEngine;
namespace Raltero.SideLoading {
   using Raltero.Utils;

   [DefaultMemberAttribute("Item")]
   public class DependencyCheck {
      /// <summary>
      /// Checks every argument and accepts only http, https, file or jar CDN roots; a string that
      /// is not an absolute URI already fails in the Uri constructor. No manifest is loaded here;
      /// the asset cache is created over the cache folder right away.
      /// </summary>
      public DependencyCheck(string appId, Version appVersion, string cdnRootUrl, string cacheFolder, RalteroDeviceInfo deviceInfo, Func<IGameTitle,string> gameVersionSelector=null) {
         // Check Parameters
         Validation.CheckString(appId, "appId");
         Validation.CheckNotNull(appVersion, "appVersion");
         Validation.CheckString(cdnRootUrl, "cdnRootUrl");
         Validation.CheckString(cacheFolder, "cacheFolder");
         Validation.CheckNotNull(deviceInfo, "deviceInfo");
         Uri urlRoot = new Uri(cdnRootUrl);
         // Only the jar scheme is read through Unity's WWW in DownloadManifest; every other
         // accepted scheme goes through WebClient.
         if (urlRoot.Scheme != Uri.UriSchemeHttp
            && urlRoot.Scheme != Uri.UriSchemeHttps
            && urlRoot.Scheme != Uri.UriSchemeFile
            && urlRoot.Scheme != "jar")
         {
           throw new ArgumentException("Expecting HTTP/HTTPS or FILE scheme for CDN URL", "cdnRootUrl");
         }

         // Set Fields
         this.AppId = appId;
         this.AppVersion = appVersion;
         this.CdnRoot = cdnRootUrl;
         this.CacheFolder = cacheFolder;
         this.AssetCache = new DependencyFileCache(this.CacheFolder);
         this.DeviceInfo = deviceInfo;

         // Without a selector, every game resolves to the version set named "default" when
         // RalteroGamesManifest is built.
         this.GameVersionSelector = gameVersionSelector ?? (game => "default");
      }

      /// <summary>
      /// Delegates to the cache's Clear; the manifest file is kept in this same cache under
      /// ManifestKey.
      /// </summary>
      public void ClearCache() {
         this.AssetCache.Clear();
      }

      /// <summary>
      /// Needs a loaded manifest for the gameId lookup. Only the device-selected assets whose Name
      /// equals assetName are removed, while the log shows their TargetPath.
      /// </summary>
      public void ClearCache(string gameId, string assetName, IDependencyHelper dependencyHelper) {
         RalteroGame game = this.RalteroGamesManifest[gameId] as RalteroGame;
         var assets = game.SelectAssets(this.DeviceInfo);
         this.RemoveAssets(assets, assetName, dependencyHelper);
      }

      /// <summary>
      /// Removes every asset the game selects for this device, whatever its expiry or version
      /// state.
      /// </summary>
      public void ClearCache(string gameId, IDependencyHelper dependencyHelper) {
         RalteroGame game = this.RalteroGamesManifest[gameId] as RalteroGame;
         var assets = game.SelectAssets(this.DeviceInfo);
         this.RemoveAssets(assets, dependencyHelper);
      }
      #region SideLoading

      /// <summary>
      /// Start Downloading
      /// </summary>
      public void Start(IDependencyHelper dependencyHelper, Predicate<IGameDescriptor> downloadAssetsForGame) {
         // Fix up Default Helper
         dependencyHelper = dependencyHelper ?? new NullDependencyHelper();
         // A null predicate means every game in the manifest gets a dependency check.
         downloadAssetsForGame = downloadAssetsForGame ?? (_ => true);

         // Dropping the aggregate lets DownloadStats build a fresh one, so the totals reported
         // when all sets finish cover only this run.
         this.downloadStats = null;

         // Start Coroutine
         this.Dummy.StartCoroutine(this.PerformUpdateManifest(dependencyHelper, true, downloadAssetsForGame, null));
      }

      /// <summary>
      /// Start Downloading
      /// </summary>
      public void Start(string gameId, IDependencyHelper dependencyHelper) {
         // Check Parameters
         Validation.CheckString(gameId, "gameId");

         // Fix up Default Helper
         dependencyHelper = dependencyHelper ?? new NullDependencyHelper();

         // Before any manifest exists, the gameId is remembered and PerformUpdateManifest sets up
         // only that game once it loads. The id is never cleared, so later runs of the other Start
         // also set up only this game. With a manifest already loaded, the game is checked at once
         // without fetching the manifest again.
         if (this.RalteroGamesManifest == null) { // No Manifest Loaded Yet
           this.gameToUseId = gameId;
           // Start Coroutine without setting up game infos
           this.Dummy.StartCoroutine(this.PerformUpdateManifest(dependencyHelper, true, _ => true, null));
         } else {
           IGameDescriptor game = this.RalteroGamesManifest[gameId];
           this.CreateGameInfo(game as RalteroGame, dependencyHelper);
         }
      }

      /// <summary>
      /// Refreshes the manifest without creating GameInfos or downloads. The handler gets the app
      /// manifest on success, or the last download or update exception when no manifest could be
      /// acquired.
      /// </summary>
      public void UpdateManifest(IDependencyHelper dependencyHelper, AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler) {
        dependencyHelper = dependencyHelper ?? new NullDependencyHelper();
        this.Dummy.StartCoroutine(this.PerformUpdateManifest(dependencyHelper, false, _ => true, resultHandler));
      }

      /// <summary>
      /// Returns true when at least one asset still needs fetching, and also sets the game's State
      /// as a side effect. A game that is not enabled for the platform's device returns false with
      /// its state untouched. A game id missing from the loaded manifest throws.
      /// </summary>
      public bool RequiresUpdate(IGameDescriptor gameDescriptor, bool requiredAssetsOnly) {
         // Check Parameters
         Validation.CheckNotNull(gameDescriptor, "gameDescriptor");

         RalteroGame ralteroGame = this.RalteroGamesManifest[gameDescriptor.GameId] as RalteroGame;
         if (ralteroGame == null) {
            throw new ArgumentException(string.Format("Unknown Game '{0}'", gameDescriptor.GameId), "gameDescriptor");
         }

         // Enablement is judged from the application's platform device info, while asset selection
         // below uses the DeviceInfo passed to the constructor.
         if (!ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo)) {
            return false;
         }

         var assets = ralteroGame.SelectAssets(this.DeviceInfo);
         bool result = this.GetDownloadAssets(assets, requiredAssetsOnly).Count > 0;
         if (!result) {
            ralteroGame.State = ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo) ? GameState.Downloaded : GameState.None;
         } else {
            ralteroGame.State = GameState.None;
         }
         return result;
      }

      /// <summary>
      /// AssetCache is set in the constructor, so the null branch only guards a cache that was
      /// never created.
      /// </summary>
      public DependencyKey GetAssetInfo(string assetTargetName) {
         if (AssetCache == null) {
           return null;
         }

         return AssetCache.GetContentByName(assetTargetName);
      }

      /// <summary>
      /// Whether the cached asset is the version the manifest makes active for this device.
      /// </summary>
      public bool IsAssetActiveVersion(DependencyKey assetInfo) {
         // Scans every enabled game's device-selected assets and returns true on the first asset
         // whose TargetPath matches the cached name and whose ActiveVersion equals the cached
         // version. It returns false for a null key, before any manifest loads, or when no
         // IPlatformProvider service is registered, since PlatformInfo is read inside the loop.
         if (assetInfo != null && this.RalteroGamesManifest != null) {
            if (RalteroApplication.Instance != null && RalteroApplication.Instance.HasService(typeof(IPlatformProvider))) {
               foreach (var content in this.RalteroGamesManifest.Games) {
                  RalteroGame ralteroGame = content as RalteroGame;
                  if (ralteroGame != null && ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo)) {
                     foreach (RalteroAsset asset in ralteroGame.SelectAssets(this.DeviceInfo)) {
                        if (asset.TargetPath == assetInfo.Name && asset.ActiveVersion == assetInfo.Version) {
                           return true;
                        }
                     }
                  }
               }
            }
         }
         return false;
      }

      public bool IsAssetActiveVersion(string assetTargetName) {
         return this.IsAssetActiveVersion(this.GetAssetInfo(assetTargetName));
      }

      /// <summary>
      /// Resolves the name to its cached key first, then indexes the cache with that key to get the
      /// file.
      /// </summary>
      public FileInfo GetAssetFileInfo(string assetName) {
         if (AssetCache == null) {
            return null;
         }

         var layer = AssetCache.GetContentByName(assetName);
         if (layer == null) {
            return null;
         }

         return AssetCache[layer];
      }
      #endregion // SideLoading

      #region Fields
      /// <summary>
      /// Maps GameId to the GameInfo built by CreateGameInfo; a repeat check of the same game
      /// replaces the entry.
      /// </summary>
      private Dictionary<string, GameInfo> games;
      private DependencyKey manifestKey;
      /// <summary>
      /// Counts started DownloadSets not yet reported complete; HandleDownloadComplete reports the
      /// aggregate stats when it returns to zero, and IsActive reads it.
      /// </summary>
      private int activeDownloadSets = 0;
      /// <summary>
      /// DownloadManifest passes its outcome back through this field and downloadedManifest,
      /// because an iterator coroutine cannot return a value to PerformUpdateManifest.
      /// </summary>
      private Exception downloadException;
      /// <summary>
      /// Temp file of the freshly downloaded manifest, or null when the last download failed.
      /// </summary>
      private FileInfo downloadedManifest;
      private string gameToUseId;

      /// <summary>
      /// Lazily created host object that runs every coroutine; see Dummy.
      /// </summary>
      private DummyBehavior monoDummy;
      /// <summary>
      /// Aggregate of all DownloadSet stats for one run; Start nulls it and DownloadStats recreates
      /// it.
      /// </summary>
      private IDownloadStats downloadStats;
      /// <summary>
      /// Raised by SetRalteroManifest each time a different manifest is applied.
      /// </summary>
      private EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> manifestChangedListeners;
      #endregion // Fields

      #region Properties
      private Dictionary<string, GameInfo> Games {
         get {
            if (this.games == null) {
               this.games = new Dictionary<string, GameInfo>();
            }

            return this.games;
         }
      }

      private Func<IGameTitle,string> GameVersionSelector {
         get;
         set;
      }
      #endregion

      #region MemberVariables
      public RalteroGamesManifest RalteroGamesManifest {
         get;
         private set;
      }

      public RalteroAppManifest RalteroAppManifest {
         get;
         private set;
      }
      private string CacheFolder {
         get;
         set;
      }

      /// <summary>
      /// Cache key for the manifest, built once from AppId and AppVersion. For AppId "demo" and
      /// version 1.2 the key is "demo.manifest.xml" at version 1.2, so cached manifests of other
      /// app versions are kept apart.
      /// </summary>
      private DependencyKey ManifestKey {
         get {
            if (this.manifestKey == null) {
               this.manifestKey = new DependencyKey(string.Format("{0}.manifest.xml", this.AppId), this.AppVersion);
            }

            return this.manifestKey;
         }
      }

      // Asset Caching
      private IDependencyCacheManager AssetCache {
         get;
         set;
      }
      #endregion

      #region Methods
      /// <summary>
      /// Parses the file and rejects a manifest whose AppId or AppVersion differs from this
      /// instance's, so a manifest for another app or version is never applied.
      /// </summary>
      private RalteroAppManifest ValidateManifest(FileInfo manifestInfo, IDependencyHelper dependencyHelper) {
         // Validate the Manifest
         this.OnMessage(dependencyHelper, "Validating Manifest");
         XmlDocumentNode document = XmlParser.ParseFile(manifestInfo.FullName);
         RalteroAppManifest newFileManifest = RalteroAppManifest.FromXml(document.RootNode) as RalteroAppManifest;
         if (newFileManifest.AppId != this.AppId || newFileManifest.AppVersion != this.AppVersion) {
            throw new Exception("Mismatched Manifest");
         }
         return newFileManifest;
      }

      /// <summary>
      /// Turns a downloaded temp file into the manifest to apply. It validates the file, deleting
      /// it and rethrowing on failure. It then computes its MD5 and either caches it under
      /// ManifestKey when it is new or changed, or deletes it and returns the instance already in
      /// use.
      /// </summary>
      private RalteroAppManifest UpdateDownloadManifest(FileInfo manifestInfo, IDependencyHelper dependencyHelper) {
         RalteroAppManifest updatedManifest = null;
         try {
            updatedManifest = this.ValidateManifest(manifestInfo, dependencyHelper);
         } catch (Exception ex) {
            this.OnError(dependencyHelper, "Manifest Validation Failed", ex);

            // remove bad manifest
            try {
              File.Delete(manifestInfo.FullName);
            } catch { /* ignored */}

            // The bare throw keeps the original stack trace for the catch in
            // PerformUpdateManifest.
            throw;
         }
         updatedManifest.Md5 = CryptoUtility.ComputeMd5HashStringOfFile(manifestInfo.FullName);
                
         // Update Local Copy of the Correct Manifest, Overwriting if Necessary
         if (this.RalteroAppManifest == null || updatedManifest.Md5 != this.RalteroAppManifest.Md5) {
           this.OnMessage(dependencyHelper, "Caching Manifest");
           this.AssetCache.Add(this.ManifestKey, manifestInfo);
         } else {
           this.OnMessage(dependencyHelper, "Ignoring Downloaded Manifest: No changes");
           try {
             File.Delete(manifestInfo.FullName);
           } catch { /* ignored */}
           // Returning the current instance makes SetRalteroManifest stop at its reference check,
           // so no listener is told about an unchanged manifest.
           updatedManifest = this.RalteroAppManifest;
         }

         return updatedManifest;
      }

      /// <summary>
      /// Applies a manifest only if it differs from the current one, first by reference and then by
      /// MD5. Manifests from the cached or default fallback arrive without an MD5, so it is
      /// computed here from manifestInfo.
      /// </summary>
      private void SetRalteroManifest(RalteroAppManifest appManifest, FileInfo manifestInfo, IDependencyHelper dependencyHelper) {
         // Only Handle New RalteroManifest or the Updated Manifest
         if (this.RalteroAppManifest == appManifest) {
            return;
         }
                
         if (appManifest.Md5 == null) {
            appManifest.Md5 = CryptoUtility.ComputeMd5HashStringOfFile(manifestInfo.FullName);
         }

         if (this.RalteroAppManifest != null && appManifest != null && this.RalteroAppManifest.Md5 == appManifest.Md5) {
            return; // Already Updated
         }

         // Get Manifests
         this.RalteroAppManifest = appManifest;
         // The games view is rebuilt from the app manifest with GameVersionSelector, which decides
         // each game's version set.
         this.RalteroGamesManifest = new RalteroGamesManifest(appManifest, this.GameVersionSelector);
         dependencyHelper.OnManifestUpdated(this.RalteroGamesManifest);
         if (this.manifestChangedListeners != null && appManifest != null) {
            EventHelpers.FireEvent(this.manifestChangedListeners, this, new ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>(this.RalteroGamesManifest));
         }
      }

      /// <summary>
      /// Runs download, apply, fallback to cached, fallback to default, game setup and result
      /// report, in that order. Each fallback runs only while RalteroGamesManifest is still null,
      /// so the first source that validates wins.
      /// </summary>
      private IEnumerator PerformUpdateManifest(
                IDependencyHelper dependencyHelper, bool setupGameInfo, 
                Predicate<IGameDescriptor> downloadAssetsForGame,
                AsyncResultHandler<IRalteroManifest<IGameTitle>> resultHandler)
      {
        // Report Cache Location
        this.OnMessage(dependencyHelper, "Asset Cache at '{0}'", new DirectoryInfo(this.CacheFolder).FullName);
                
        Exception updateException = null;
        FileInfo updatedManifest = null;

        // Download an Updated Manifest
        yield return this.Dummy.StartCoroutine(this.DownloadManifest(dependencyHelper));
        // The nested yield waits for DownloadManifest to finish, so both fields now hold its
        // result.
        updatedManifest = this.downloadedManifest;
        updateException = this.downloadException;

        // Get a Local Manifest Copy
        if (updatedManifest != null) {
            try {
                // Arguments run left to right, so UpdateDownloadManifest has already put the file
                // into the cache before AssetCache[ManifestKey] is read for it.
                this.SetRalteroManifest(this.UpdateDownloadManifest(this.downloadedManifest, dependencyHelper), this.AssetCache[this.ManifestKey], dependencyHelper);
                                    
            } catch (Exception ex) {
                this.OnError(dependencyHelper, "Updating Manifest", ex);
                // Kept so the final error report carries it if every fallback also fails.
                updateException = ex;
            }
        }
        

        // Fall Back to Cached Manifest
        if (this.RalteroGamesManifest == null) {
            // Reached on the first run after a failed download or update, or when validation
            // rejected the new file.
            updatedManifest = this.AssetCache[this.ManifestKey];
            if (updatedManifest != null) {
                this.OnMessage(dependencyHelper, "Falling back to cached manifest");
                try {
                    this.SetRalteroManifest(this.ValidateManifest(updatedManifest, dependencyHelper), updatedManifest, dependencyHelper);
                } catch (Exception ex) {
                    this.OnError(dependencyHelper, "Unable to Validate Cached Manifest", ex);
                }
            }

            // Fall Back to Default Manifest
            if (this.RalteroGamesManifest == null) {
               string defaultManifestPath = dependencyHelper.GetDefaultManifestPath();
               // Without a default manifest the run ends here: the helper gets the error, the
               // handler gets the exception and no game is set up.
               if (defaultManifestPath == null) {
                  dependencyHelper.OnError(string.Format("Unable to acquire manifest for {0} {1}", this.AppId, this.AppVersion),
                     updateException);
                  if (resultHandler != null) {
                      resultHandler(new AsyncCallResult<IRalteroManifest<IGameTitle>>(updateException));
                  }
                  yield break;
               }

               // Validate Default Manifest
               this.OnMessage(dependencyHelper, "Falling back to Default Manifest");
               updatedManifest = new FileInfo(defaultManifestPath);
               // Unlike the cached fallback, this call has no try block around it inside this
               // method.
               this.SetRalteroManifest(this.ValidateManifest(updatedManifest, dependencyHelper), updatedManifest, dependencyHelper);
            }
         }

        // Create GameInfos and DownloadSets
        if (setupGameInfo) {
          // A remembered game id takes precedence over the predicate; see Start(gameId).
          if (!string.IsNullOrEmpty(this.gameToUseId)) {
            IGameDescriptor game = this.RalteroGamesManifest[this.gameToUseId];
            this.CreateGameInfo(game as RalteroGame, dependencyHelper);
          } else {
            // Every entry is cast to RalteroGame, and only games the predicate accepts get a
            // GameInfo and possible downloads.
            foreach (RalteroGame game in this.RalteroGamesManifest.Games) {
              if (downloadAssetsForGame(game)) {
                this.CreateGameInfo(game, dependencyHelper);
              }
            }
          }
        }

        if (resultHandler != null) {
            resultHandler(new AsyncCallResult<IRalteroManifest<IGameTitle>>(this.RalteroAppManifest));
        }
      }


      /// <summary>
      /// Lists assets to fetch. A cached asset is skipped unless a bundled copy also exists under
      /// StreamingAssets, in which case it is listed again and served from that file by
      /// GetContentUri. With requiredAssetsOnly true, an uncached required asset is listed but an
      /// uncached optional one is not. With false, any uncached active asset is listed.
      /// </summary>
      private IList<RalteroAsset> GetDownloadAssets(IEnumerable<RalteroAsset> assets, bool requiredAssetsOnly) {
         // Look For Missing Assets
         IList<RalteroAsset> assetList = new List<RalteroAsset>();
         foreach (RalteroAsset asset in assets) {
            // Skip Cached Assets Unless a Local Copy Exists
            if (this.AssetCache.Contains(asset.DependencyKey) && !this.HasLocalAsset(asset)) {
                continue;
            }

            // Legacy asset mode - only download required assets
            // If requiredAssetsOnly is false, also start downloading any cache misses that don't meet the game version requirements
            if (requiredAssetsOnly && asset.IsRequired) {
               assetList.Add(asset);
            } else if (!requiredAssetsOnly && asset.IsActive) {
               assetList.Add(asset);
            }
         }
         return assetList;
      }
      /// <summary>
      /// Variant used by CreateDownloadSet: the same cache rule, then every active asset.
      /// </summary>
      private IList<RalteroAsset> GetDownloadAssets(IEnumerable<RalteroAsset> assets) {
         // Look For Missing Assets
         IList<RalteroAsset> assetList = new List<RalteroAsset>();
         foreach (RalteroAsset asset in assets) {
            // Skip Cached Assets Unless a Local Copy Exists
            if (this.AssetCache.Contains(asset.DependencyKey) && !this.HasLocalAsset(asset)) {
               continue;
            }

            // Add All Assets of Assets that Apply to Game's Version Set
            if (asset.IsActive) {
               assetList.Add(asset);
            }
         }

         return assetList;
      }

      /// <summary>
      /// Expired assets are dropped from the cache by key; whether they are fetched again is left
      /// to the later cache check.
      /// </summary>
      private void RemoveExpiredAssets(IEnumerable<RalteroAsset> assets, IDependencyHelper dependencyHelper) {
         foreach (RalteroAsset asset in assets) {
            if (asset.IsExpired) {
               this.OnMessage(dependencyHelper, "Removing expired asset '{0}'", asset.TargetPath);
               this.AssetCache.Remove(asset.DependencyKey);
            }
         }
      }

      private void RemoveAssets(IEnumerable<RalteroAsset> assets, string assetName, IDependencyHelper dependencyHelper) {
      foreach (RalteroAsset asset in assets) {
         if (asset.Name.Equals(assetName)) {
            this.OnMessage(dependencyHelper, "Removing asset '{0}'", asset.TargetPath);
            this.AssetCache.Remove(asset.DependencyKey);
         }
      }
    }

    private void RemoveAssets(IEnumerable<RalteroAsset> assets, IDependencyHelper dependencyHelper) {
       foreach (RalteroAsset asset in assets) {
         this.OnMessage(dependencyHelper, "Removing asset '{0}'", asset.TargetPath);
         this.AssetCache.Remove(asset.DependencyKey);
       }
    }

      /// <summary>
      /// Decides Downloaded versus Error after a set ends. A required asset missing under its exact
      /// key is still accepted if the cache holds some version under the same target path at or
      /// above MinimumVersion. For example, with minimum 2, a cached version 2 passes while version
      /// 1 or no entry fails.
      /// </summary>
      private bool CheckRequiredAssets(IEnumerable<RalteroAsset> assets) {
        DependencyKey layer;
        foreach (RalteroAsset asset in assets) {
            if (!this.AssetCache.Contains(asset.DependencyKey) && asset.IsRequired) {
                // find an alternative asset that might be sufficient
                layer = AssetCache.GetContentByName(asset.TargetPath);
                if (layer == null || layer.Version < asset.MinimumVersion) {
                  return false;
                }
            }
        }
        return true;
      }

      /// <summary>
      /// The result is read from gameInfo.DownloadSet, which this method assigns only when at least
      /// one asset is listed.
      /// </summary>
      private bool CreateDownloadSet(GameInfo gameInfo, IEnumerable<RalteroAsset> assets, IDependencyHelper dependencyHelper) {
         // Check for Needed Assets
         IList<RalteroAsset> assetList = this.GetDownloadAssets(assets);
         if (assetList.Count > 0) {
            this.OnMessage(dependencyHelper, "Creating DownloadSet for '{0}'", gameInfo.GameId);
            gameInfo.DownloadSet = new DownloadSet(gameInfo);
            gameInfo.DownloadSet.ItemComplete += this.HandleItemComplete;
            gameInfo.DownloadSet.DownloadComplete += this.HandleDownloadComplete;
            gameInfo.DownloadSet.Update += this.HandleUpdate;

            // Build Up Download Set
            foreach (RalteroAsset asset in assetList) {
               // Each file downloads to the cache folder path plus ".tmp", so "a/b.bundle" under
               // folder "Cache" goes to "Cache/a/b.bundle.tmp". The context carries the asset and
               // helper to HandleItemComplete.
               DownloadItem item = gameInfo.DownloadSet.Add(this.GetContentUri(asset), Path.Combine(this.CacheFolder, asset.TargetPath) + ".tmp", new DownloadItemContext(asset, dependencyHelper));
               item.ExpectedSize = (long)asset.Size;
            }
         }

         // Return if Download Set Was Created
         return gameInfo.DownloadSet != null;
      }

      /// <summary>
      /// StreamingAssetsPath and ContentPath are joined by plain concatenation, so ContentPath must
      /// start with its own separator.
      /// </summary>
      private bool HasLocalAsset(RalteroAsset asset) {
         string localPath = RalteroApplication.StreamingAssetsPath + asset.ContentPath;
         return File.Exists(localPath);
      }

      /// <summary>
      /// Prefers a bundled StreamingAssets copy through a file URI; otherwise appends ContentPath
      /// to CdnRoot directly, so root "R" and path "/p" give "R/p".
      /// </summary>
      private string GetContentUri(RalteroAsset asset) {
         // Check for Local Content
         string localPath = RalteroApplication.StreamingAssetsPath + asset.ContentPath;
         if (File.Exists(localPath)) {
            return string.Format("file://{0}", localPath);
         }

         // Default to Non-Local Version
         return string.Format("{0}{1}", this.CdnRoot, asset.ContentPath);
      }

      /// <summary>
      /// Builds, runs and registers one game's check. Expired assets are removed before the
      /// download list is built, so an expired asset that is still active counts as missing. The
      /// state is set to Downloading before the set starts, and the set joins the helper's pause
      /// events until HandleDownloadComplete unsubscribes it.
      /// </summary>
      private void CreateGameInfo(RalteroGame ralteroGame, IDependencyHelper dependencyHelper) {
         // Create and Register Game Info
         GameInfo gameInfo = new GameInfo(ralteroGame, dependencyHelper);
         this.OnMessage(dependencyHelper, "Performing Dependency Check for '{0}'", ralteroGame.GameId);

         // Look For Missing Assets
         var assets = ralteroGame.SelectAssets(this.DeviceInfo);
         this.RemoveExpiredAssets(assets, dependencyHelper);

         if (ralteroGame.IsRalteroEnabled(RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo)) {
            if (this.CreateDownloadSet(gameInfo, assets, dependencyHelper)) {
               this.SetGameState(gameInfo, GameState.Downloading, dependencyHelper);
               this.OnMessage(dependencyHelper, "Starting Download Set for '{0}'", gameInfo.GameId);
               gameInfo.DownloadSet.Start();
               this.activeDownloadSets++;
               // Download Pausing for Dependencies
               dependencyHelper.GameDownloadPauseStateUpdated +=
                  gameInfo.DownloadSet.HandleGameDownloadPauseStateUpdated;
            } else {
               this.OnMessage(dependencyHelper, "No assets required for '{0}'", gameInfo.GameId);
               this.SetGameState(gameInfo, GameState.Downloaded, dependencyHelper);
            }
         } else {
           this.SetGameState(gameInfo, GameState.None, dependencyHelper);
            this.OnMessage(dependencyHelper, "Game Disabled '{0}'", gameInfo.GameId);
         }
         this.Games[ralteroGame.GameId] = gameInfo;
      }

      /// <summary>
      /// Updates the game's State, then tells the helper, so the helper already sees the new value.
      /// </summary>
      private void SetGameState(GameInfo gameInfo, GameState state, IDependencyHelper dependencyHelper) {
        gameInfo.RalteroGame.State = state;
        dependencyHelper.OnStateChange(gameInfo.RalteroGame, state);
      }

      /// <summary>
      /// Fetches "{AppId}_Manifest_{platform}_{AppVersion}.xml" from CdnRoot/AppId into a temp file
      /// named after ManifestKey. For AppId "demo", a platform named Android and version 1.0, the
      /// file is "demo_Manifest_android_1.0.xml".
      /// </summary>
      private IEnumerator DownloadManifest(IDependencyHelper dependencyHelper) {
         // Report Dependency Server
         string manifestName = string.Format("{0}_Manifest_{1}_{2}.xml", this.AppId, this.DeviceInfo.Platform.ToString().ToLower(), this.AppVersion);
         var path = string.Format("{0}/{1}/{2}", this.CdnRoot, this.AppId, manifestName) ;
         this.OnMessage(dependencyHelper, "Downloading Manifest from '{0}'", path);

         Uri urlRoot = new Uri(this.CdnRoot);

         // Create Path to Temp File Cache
         string localTempPath = Path.Combine(this.CacheFolder, this.ManifestKey.Name) + ".tmp";

         // Reset Downloaded Manifest
         this.downloadedManifest = null;

         switch (urlRoot.Scheme) {
         // Jar Files
         case "jar":
            // The jar response bytes are decoded as UTF-8 and written as text to the temp file.
            using (WWW unity = new WWW(path)) {
               yield return unity;
               if (string.IsNullOrEmpty(unity.error)) {
                  StreamWriter writer = null;
                  try {
                     writer = File.CreateText(localTempPath);
                     writer.Write(Encoding.UTF8.GetString(unity.bytes));
                  } finally {
                     if (writer != null) {
                        writer.Close();
                     }
                  }
                  this.downloadedManifest = new FileInfo(localTempPath);
               } else {
                  this.downloadException = new Exception("Exception downloading manifest from jar: " + unity.error);
                  this.OnError(dependencyHelper, unity.error, this.downloadException);
               }
            }
             break;

         // Web Based Files
         default:
           // The download runs asynchronously with this instance as UserState, and the completion
           // handler ignores other callers' events and unsubscribes itself. A cancellation without
           // an error becomes an OperationCanceledException.
           using (WebClient webClient = new WebClient()) {
             bool done = false;
             Exception error = null;
             try {
               webClient.Encoding = Encoding.UTF8;
               AsyncCompletedEventHandler onDownloaded = null;
               onDownloaded = (sender, e) => {
                                if (e.UserState == this) {
                                   done = true;
                                   error = e.Error;
                                   if (error == null && e.Cancelled) {
                                      error = new System.OperationCanceledException();
                                   }
                                   webClient.DownloadFileCompleted -= onDownloaded;
                                }
               };
               webClient.DownloadFileCompleted += onDownloaded; 
               webClient.DownloadFileAsync(new Uri(path), localTempPath, this);
             } catch (Exception e) {
               this.downloadException = e;
               dependencyHelper.OnError("Unable to download manifest from '" + path + "'", e);
               yield break;
             }

             // C# forbids yield return inside a try block that has a catch, so the per-frame wait
             // sits between the two try blocks.
             while (!done) {
               yield return null;
             }

             try {
               if (error != null) {
                 // Rethrowing the stored error lets one catch record it and report it to the
                 // helper.
                 throw error;
               }

               this.downloadedManifest = new FileInfo(localTempPath);
             } catch (Exception e) {
               this.downloadException = e;
               dependencyHelper.OnError("Unable to download manifest from '" + path + "'", e);
             }
           }

            break;
         }
      }

      private IDownloadStats DownloadStats {
         get {
            return this.downloadStats ?? (this.downloadStats = new DownloadStats());
         }
      }

      /// <summary>
      /// The host object is created on first use and marked DontDestroyOnLoad, so running
      /// coroutines and downloads survive scene changes.
      /// </summary>
      private DummyBehavior Dummy {
         get {
            if (this.monoDummy == null) {
               this.monoDummy = DummyBehavior.CreateGameObject("dependencyCheck");
               UnityEngine.Object.DontDestroyOnLoad(this.monoDummy.transform.gameObject);
            }
            return this.monoDummy;
         }
      }
      #endregion // Methods

      #region Helpers
      /// <summary>
      /// These wrappers swallow any exception the helper's callbacks throw, so a faulty helper
      /// cannot stop a manifest update.
      /// </summary>
      private void OnError(IDependencyHelper dependencyHelper, string message, Exception ex) {
        try {
          dependencyHelper.OnError(message, ex);
        } catch (Exception) {}
      }

      private void OnMessage(IDependencyHelper dependencyHelper, string message) {
        try {
          dependencyHelper.OnMessage(message);
        } catch (Exception) {}
      }

      private void OnMessage(IDependencyHelper dependencyHelper, string formatString, params object[] args) {
        try {
          dependencyHelper.OnMessage(formatString, args);
        } catch (Exception) {}
      }
      #endregion // Helpers

      #region Event_Handlers
      /// <summary>
      /// Detaches from the finished set, decrements the active count, reports the set's stats and
      /// sets the game's state. Because the state comes from CheckRequiredAssets, failed optional
      /// assets still give Downloaded. When the last set finishes, the aggregate stats get a
      /// timestamp and the app id and version, and go to this last set's helper.
      /// </summary>
      private void HandleDownloadComplete(object sender, EventArgs e) {
         DownloadSet completeDownloadSet = sender as DownloadSet;
         completeDownloadSet.DownloadComplete -= this.HandleDownloadComplete;
         completeDownloadSet.ItemComplete -= this.HandleItemComplete;
         completeDownloadSet.Update -= this.HandleUpdate;
         this.activeDownloadSets--;

         GameInfo gameInfo = completeDownloadSet.GetUserData<GameInfo>();
         // Stop Listening for Download Pausing Requests
         gameInfo.DependencyHelper.GameDownloadPauseStateUpdated -=
            completeDownloadSet.HandleGameDownloadPauseStateUpdated;
         gameInfo.DependencyHelper.OnMessage("Download Set Complete for '{0}'", gameInfo.GameId);
         completeDownloadSet.DownloadStats.UserData = gameInfo.GameId;
                
         gameInfo.DependencyHelper.OnDownloadStats(completeDownloadSet.DownloadStats);

         // Ensure All Assets Available Before Setting State to Downloaded
         var currentAssetList = gameInfo.RalteroGame.SelectAssets(this.DeviceInfo);
         this.SetGameState(gameInfo, this.CheckRequiredAssets(currentAssetList) ? GameState.Downloaded : GameState.Error, gameInfo.DependencyHelper);
            
         // Get Download Stats
         this.DownloadStats.Add(completeDownloadSet.DownloadStats);

         // Done When All Download Sets Complete
         if (this.activeDownloadSets == 0) {
            this.DownloadStats.WhenCompleted = DateTime.UtcNow;
            this.DownloadStats.UserData = string.Format("{0}/{1}", this.AppId, this.AppVersion);
            gameInfo.DependencyHelper.OnDownloadStats(this.DownloadStats);
         }
      }

      /// <summary>
      /// Only items whose tracker reports Complete are cached; the downloaded temp file is
      /// registered under the asset's key, and the helper gets the path the cache reports for it.
      /// </summary>
      private void HandleItemComplete(object sender, EventArgs e) {
         DownloadItem downloadItem = sender as DownloadItem;
         if (downloadItem.DownloadTracker.State == DownloadTracker.DownloadState.Complete) {
            // Report Stats
            DownloadItemContext context = downloadItem.GetUserData<DownloadItemContext>();
            RalteroAsset asset = context.RalteroAsset;
                    
            downloadItem.DownloadStats.UserData = string.Format("{0} ({1})", asset.TargetPath, asset.MD5Hash);
            context.DependencyHelper.OnDownloadStats(downloadItem.DownloadStats);

            // Save as Completed in Cache
            this.AssetCache.Add(asset.DependencyKey, new FileInfo(downloadItem.TargetPath));
            context.DependencyHelper.OnAddToCache(this.AssetCache[asset.DependencyKey].FullName);
         }
      }

      /// <summary>
      /// Forwards each set's progress to its own game's helper as a percentage.
      /// </summary>
      private void HandleUpdate(object sender, EventArgs e) {
         DownloadSet downloadSet = sender as DownloadSet;
         GameInfo gameInfo = downloadSet.GetUserData<GameInfo>();
         gameInfo.DependencyHelper.OnDownloadUpdate(gameInfo.RalteroGame, downloadSet.PercentComplete);
      }

      public RalteroDeviceInfo DeviceInfo { get; private set; }

      public bool IsActive { get { return this.activeDownloadSets > 0; } }
      #endregion // Event_Handlers

      #region Accessors
      /// <summary>
      /// Returns null for a game that has not had a dependency check in this instance.
      /// </summary>
      public GameInfo GetGameInfo(string gameId) {
         GameInfo gameInfo;
         this.Games.TryGetValue(gameId, out gameInfo);
         return gameInfo;
      }

      public string AppId { get; private set; }

      public Version AppVersion { get; private set; }

      public string CdnRoot { get; private set; }
      #endregion // Accessors
   }
  
}
