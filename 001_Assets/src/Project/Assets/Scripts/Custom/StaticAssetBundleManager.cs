/*
 * Keeps a static cache of loaded Unity AssetBundles, with names matched without regard to case.
 * Loads run as coroutines on a hidden DummyBehavior object that is created when first needed.
 * CacheAssetBundle starts an async file load from a resolved path and records the request in
 * PendingAssets. Overlapping loads of one name share that request. It can publish progress as it
 * goes, then stores the bundle and publishes "AssetBundleLoaded" or an error event. When the dummy
 * object is created, it also subscribes to "SceneDeactivating" so that every cached bundle is
 * unloaded at that point. The two event-args classes carry these notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;


/// <summary>
/// The payload of "AssetBundleLoaded", carrying the name and the bundle just cached.
/// </summary>
public class AssetBundleEventArgs : EventArgs
{
    public AssetBundleEventArgs(string assetBundleName, AssetBundle assetBundle)
    {
        AssetBundleName = assetBundleName;
        AssetBundle = assetBundle;
    }

    public string AssetBundleName { get; private set; }
    public AssetBundle AssetBundle { get; private set; }
}

/// <summary>
/// The payload of "AssetBundleLoadProgress". LoadProgress is the request's progress value at that
/// frame.
/// </summary>
public class AssetBundleLoadProgressEventArgs : EventArgs
{
    public AssetBundleLoadProgressEventArgs(string assetBundleName, float loadProgress)
    {
        AssetBundleName = assetBundleName;
        LoadProgress = loadProgress;
    }

    public string AssetBundleName { get; private set; }
    public float LoadProgress { get; private set; }
}

public static class StaticAssetBundleManager
{
    private static Dictionary<string, AssetBundle> assetBundles;
    private static Dictionary<string, AssetBundleCreateRequest> pendingAssets;
    private static DummyBehavior dummyBehavior;

    #region Public Interface

    /// <summary>
    /// Starts the load and returns at once. A name that is already cached does nothing. A null
    /// resolver falls back to the default path under the cache folder.
    /// </summary>
    public static void LoadAssetBundle(string assetBundleName, ResolvePathDelegate pathResolver, string errorEvent = null)
    {
        Validation.CheckString(assetBundleName, "assetBundleName");
        if (pathResolver == null)
        {
            pathResolver = GetAssetBundlePath;
        }

        if (!AssetBundles.ContainsKey(assetBundleName))
        {
            Dummy.StartCoroutine(CacheAssetBundle(assetBundleName, pathResolver, false, errorEvent));
        }
    }

    public static void LoadAssetBundle(string assetBundleName, string errorEvent = null)
    {
        LoadAssetBundle(assetBundleName, null, errorEvent);
    }

    /// <summary>
    /// Unlike LoadAssetBundle, this yields on the load coroutine, so a caller that runs it as a
    /// coroutine resumes only after the bundle is cached or has failed.
    /// </summary>
    public static IEnumerator LoadAssetBundleSynch(string assetBundleName, ResolvePathDelegate pathResolver, string errorEvent = null)
    {
        Validation.CheckString(assetBundleName, "assetBundleName");
        if (pathResolver == null)
        {
            pathResolver = GetAssetBundlePath;
        }

        if (!AssetBundles.ContainsKey(assetBundleName))
        {
            yield return Dummy.StartCoroutine(CacheAssetBundle(assetBundleName, pathResolver, false, errorEvent));
        }
    }

    public static IEnumerator LoadAssetBundleSynch(string assetBundleName, ResolvePathDelegate pathResolver, bool broadcastProgress, string errorEvent = null)
    {
        Validation.CheckString(assetBundleName, "assetBundleName");
        if (pathResolver == null)
        {
            pathResolver = GetAssetBundlePath;
        }

        if (!AssetBundles.ContainsKey(assetBundleName))
        {
            // Passes broadcastProgress through, so progress events are published every frame while
            // the request is running.
            yield return Dummy.StartCoroutine(CacheAssetBundle(assetBundleName, pathResolver, broadcastProgress, errorEvent));
        }
    }

    public static IEnumerator LoadAssetBundleSynch(string assetBundleName, string errorEvent = null)
    {
        yield return Dummy.StartCoroutine(LoadAssetBundleSynch(assetBundleName, null, errorEvent));
    }

    public static AssetBundle GetAssetBundle(string assetBundleName)
    {
        Validation.CheckString(assetBundleName, "assetBundleName");
        AssetBundle result;
        // An unknown name gives null. So does a load that failed, because that entry was removed.
        AssetBundles.TryGetValue(assetBundleName, out result);
        return result;
    }

    public static void UnloadAssetBundles()
    {
        foreach (AssetBundle assetBundle in AssetBundles.Values)
        {
            // Unload(false) keeps any objects already loaded from the bundles.
            assetBundle.Unload(false);
        }

        AssetBundles.Clear();
    }

    public static void UnloadAssetBundle(string assetBundleName, bool destroyObjects = false)
    {
        AssetBundle assetBundle;
        // An unknown name does nothing. destroyObjects set to true also destroys the objects
        // already loaded from the bundle.
        if (AssetBundles.TryGetValue(assetBundleName, out assetBundle))
        {
            if (AssetBundles.Remove(assetBundleName))
            {
                if (assetBundle != null)
                {
                    assetBundle.Unload(destroyObjects);
                }
            }
        }
    }

    #endregion

    #region Private Methods

    private static string GetAssetBundlePath(string assetName)
    {
        // For example, a cache folder of "/cache" and the name "ui" give "/cache/ui".
        return string.Format("{0}/{1}", RalteroApplication.CacheFolder, assetName);
    }

    private static Dictionary<string, AssetBundle> AssetBundles
    {
        get
        {
            lock (typeof(StaticAssetBundleManager))
            {
                if (assetBundles == null)
                {
                    // The comparer makes "UI" and "ui" the same key.
                    assetBundles = new Dictionary<string, AssetBundle>(StringComparer.InvariantCultureIgnoreCase);
                }
            }

            return assetBundles;
        }
    }

    private static MonoBehaviour Dummy
    {
        get
        {
            lock (typeof(StaticAssetBundleManager))
            {
                if (dummyBehavior == null)
                {
                    // The GameObject is created lazily on first access. If it is destroyed,
                    // Unity's null comparison makes the next access create it again, and that
                    // registers the scene listener again too.
                    dummyBehavior = DummyBehavior.CreateGameObject("staticAssetBundleManager", null);

                    IEventService eventService = RalteroApplication.Instance.GetService<IEventService>();
                    if (eventService != null)
                    {
                        // The listener is added only when the dummy is created. If the event
                        // service is not there at that moment, bundles are not unloaded on scene
                        // change.
                        eventService.AddListener("SceneDeactivating", OnUnloadScene);
                    }
                }
            }

            return dummyBehavior;
        }
    }

    private static void OnUnloadScene(object sender, EventArgs eventArgs)
    {
        UnloadAssetBundles();
    }

    private static Dictionary<string, AssetBundleCreateRequest> PendingAssets
    {
        // Created lazily, without the lock the other lazy members use.
        get { return pendingAssets ?? (pendingAssets = new Dictionary<string, AssetBundleCreateRequest>(StringComparer.InvariantCultureIgnoreCase)); }
    }

    private static bool VerifyAssetBundle(string assetBundleName, AssetBundle assetBundle, string errorEvent)
    {
        if (assetBundle == null)
        {
            string message = "Asset bundle " + assetBundleName + " loaded, but AssetBundle data is null!";
            RalteroApplication.LogError(message);
            // A null result is removed from the cache, so a later load can try again. The caller's
            // errorEvent is published, or "HandleAssetBundleErrors" if it is empty.
            AssetBundles.Remove(assetBundleName);
            if (RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
            {
                RalteroApplication.Instance.EventService.Publish(!string.IsNullOrEmpty(errorEvent) ? errorEvent : "HandleAssetBundleErrors", EventArgs.Empty);
            }

            return false;
        }
        return true;
    }

    // Retrieves asset bundle and broadcasts completion notification.
    //
    // If errorEvent is null, failed to create bundle error is broadcast.
    private static IEnumerator CacheAssetBundle(string assetBundleName, ResolvePathDelegate pathResolver, bool broadcastProgress, string errorEvent)
    {
        // This is just a sanity check if multiple coroutines are executing at the same time.
        if (!AssetBundles.ContainsKey(assetBundleName))
        {
            AssetBundleCreateRequest request;
            // A second coroutine for the same name reuses the request already in flight and waits
            // on it, instead of opening the file again.
            if (!PendingAssets.TryGetValue(assetBundleName, out request))
            {
                var pendingRequest = CreateAssetBundleViaMemory(pathResolver(assetBundleName));
                PendingAssets[assetBundleName] = pendingRequest;
                request = pendingRequest;
            }

            if (request != null)
            {
                while (!request.isDone)
                {
                    if (broadcastProgress && RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
                    {
                        RalteroApplication.Instance.EventService.Publish("AssetBundleLoadProgress", new AssetBundleLoadProgressEventArgs(assetBundleName, request.progress));
                    }

                    // Waits one frame between progress checks.
                    yield return 0;
                }
            }

            // Coroutines that share a request all finish. Only the first one to get here stores
            // the bundle and publishes the result.
            if (!AssetBundles.ContainsKey(assetBundleName))
            {
                // A null request is stored as null, which VerifyAssetBundle then treats as a
                // failure.
                AssetBundles[assetBundleName] = request == null ? null : request.assetBundle;

                if (VerifyAssetBundle(assetBundleName, AssetBundles[assetBundleName], errorEvent))
                {
                    if (RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
                    {
                        RalteroApplication.Instance.EventService.Publish("AssetBundleLoaded", new AssetBundleEventArgs(assetBundleName, AssetBundles[assetBundleName]));
                    }
                }
            }

            // The pending entry is removed on success and on failure alike.
            PendingAssets.Remove(assetBundleName);
        }
    }

    private static AssetBundleCreateRequest CreateAssetBundleViaMemory(string filePath)
    {
        // The file is loaded asynchronously, and the request is polled by CacheAssetBundle.
        return AssetBundle.LoadFromFileAsync(filePath);
    }

    // Use this only when asset bundle can be assumed to NOT be encrypted.
    private static AssetBundle CreateAssetBundleRaw(string filePath)
    {
        return AssetBundle.LoadFromFile(filePath);
    }

    #endregion
}
