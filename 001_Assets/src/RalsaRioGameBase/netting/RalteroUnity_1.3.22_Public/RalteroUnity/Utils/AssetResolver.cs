using System.Collections;
using System.IO;
using Raltero.Utils;
using UnityEngine;

/// <summary>
/// Resolves assets either from downloaded asset bundles or from the resources folder.
/// </summary>
public class AssetResolver : MonoBehaviour
{
    /// <value>Gets or sets the path resolver used to locate asset bundles.</value>
    public ResolvePathDelegate PathResolver
    {
        get { return AssetBundleManager.PathResolver; }
        set { AssetBundleManager.PathResolver = value; }
    }

    /// <summary>
    /// Loads the asset as the given type, preferring its asset bundle and falling back to the resources folder.
    /// </summary>
    /// <param name="asset">The asset to load.</param>
    /// <param name="loadComplete">Called with the loaded asset.</param>
    public IEnumerator LoadAssetAsType<T> (Asset asset, AssetResolved<T> loadComplete) where T : UnityEngine.Object
    {
        Validation.CheckNotNull (asset, "asset");
        Validation.CheckNotNull (loadComplete, "loadComplete");

        if (asset.AssetBundleName != null)
        {
            string assetBundlePath = AssetBundleManager.PathResolver (asset.AssetBundleName);
            if (File.Exists (assetBundlePath))
            {
                T foundAsset = null;
                yield return StartCoroutine (LoadResourceFromAssetBundle (asset, delegate (Asset assetId, UnityEngine.Object resolvedAsset)
                                                                                  {
                                                                                      foundAsset = resolvedAsset as T;
                                                                                  }));

                if (foundAsset != null || asset.ResourcePath == null)
                {
                    loadComplete (asset, foundAsset);
                    yield break;
                }
            }
        }

        loadComplete (asset, asset.ResourcePath != null ? LoadResource (asset) as T : null);
    }

    /// <summary>
    /// Loads the asset asynchronously.
    /// </summary>
    /// <param name="asset">The asset to load.</param>
    /// <param name="loadComplete">Called with the loaded asset.</param>
    public void LoadAsset (Asset asset, AssetResolved<UnityEngine.Object> loadComplete)
    {
        Validation.CheckNotNull (asset, "asset");
        Validation.CheckNotNull (loadComplete, "loadComplete");
        StartCoroutine (LoadAssetAsType<UnityEngine.Object> (asset, loadComplete));
    }

    private UnityEngine.Object LoadResource (Asset asset)
    {
        string resourcePath = Path.Combine (asset.ResourcePath, asset.Name);
        UnityEngine.Object resource = Resources.Load (resourcePath);
        return resource;
    }

    private AssetBundleManager AssetBundleManager
    {
        get
        {
            AssetBundleManager assetBundleManager = gameObject.GetComponent<AssetBundleManager> ();
            if (assetBundleManager == null)
            {
                assetBundleManager = gameObject.AddComponent<AssetBundleManager> ();
            }

            return assetBundleManager;
        }
    }

    private IEnumerator LoadResourceFromAssetBundle (Asset asset, AssetResolved<UnityEngine.Object> loadComplete)
    {
        yield return StartCoroutine (AssetBundleManager.LoadAssetBundleSynch (asset.AssetBundleName, null));

        AssetBundle assetBundle = AssetBundleManager.GetAssetBundle (asset.AssetBundleName);
        UnityEngine.Object result = assetBundle != null ? assetBundle.LoadAsset (asset.Name) : null;
        loadComplete (asset, result);
    }
}
