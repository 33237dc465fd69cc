using System.Collections;
using UnityEngine;

/// <summary>
/// The asset bundles of a game object's loaders: <see cref="StaticAssetBundleManager"/> with the path resolver of its own.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
    /// <value>Gets or sets where asset bundles are found; null uses the default place.</value>
    public ResolvePathDelegate PathResolver { get; set; }

    public void LoadAssetBundle(string assetBundleName, string errorEvent)
    {
        StaticAssetBundleManager.LoadAssetBundle(assetBundleName, PathResolver, errorEvent);
    }

    public IEnumerator LoadAssetBundleSynch(string assetBundleName, string errorEvent)
    {
        return StaticAssetBundleManager.LoadAssetBundleSynch(assetBundleName, PathResolver, errorEvent);
    }

    public AssetBundle GetAssetBundle(string assetBundleName)
    {
        return StaticAssetBundleManager.GetAssetBundle(assetBundleName);
    }

    public void Unload(string assetBundleName, bool unloadAllLoadedObjects)
    {
        StaticAssetBundleManager.UnloadAssetBundle(assetBundleName, unloadAllLoadedObjects);
    }

    public void UnloadAll()
    {
        StaticAssetBundleManager.UnloadAssetBundles();
    }
}
