/// <summary>
/// Manages Prefab assetbundle load requests, allowing the user to pre-load bundles
/// For example the casino scene would want to pre-load all prefabs in the entire game
/// during splash, so it would want the pre-loader to wait for the game specific prefab
/// to finish loading before it proceeds so all prefabs are loaded at the same time
/// </summary>
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;

public class PrefabLoaderManager : MonoBehaviour
{
    #region fields
    private const string PrefabFactoryName = "preFabLoaderManager";
    #endregion

    #region properties


    /// <summary>
    /// Gets the manager, creating it in the scene if it doesn't exist yet
    /// </summary>
    public static PrefabLoaderManager Instance
    {
        get
        {
            if (GameObject.Find(PrefabFactoryName) == null)
            {
                var prefabFactoryGameObject = new GameObject();
                prefabFactoryGameObject.name = PrefabFactoryName;
                PrefabLoaderManager prefabLoaderManager = prefabFactoryGameObject.AddComponent<PrefabLoaderManager>();
                prefabLoaderManager.bundleManager = prefabFactoryGameObject.AddComponent<AssetBundleManager>();
                prefabLoaderManager.SetBundlePath();
            }
            return GameObject.Find(PrefabFactoryName).GetComponent<PrefabLoaderManager>();
        }
    }

    /// <summary>
    /// Checks the scene to determine if the asset manage has been created yet
    /// </summary>
    /// <returns>
    /// True if the asset manger is in the scene, false if not created yet
    /// </returns>
    public static bool HasInstance()
    {
        GameObject prefabFactoryGameObject = GameObject.Find(PrefabFactoryName);
        return (prefabFactoryGameObject != null) && (prefabFactoryGameObject.GetComponent<PrefabLoaderManager>() != null);
    }
    #endregion properties

    #region members

    private string streamingAssetExtension = string.Empty;
    private AssetBundleManager bundleManager;
    private int prefabLoadRequests;

    public void SetBundlePath()
    {
        this.bundleManager.PathResolver = this.GetAssetBundlePath;
    }

    public void SetStreamingAssetsPathExtension(string extension)
    {
        this.streamingAssetExtension = extension;
    }

    public void Unload(string assetBundleName, bool unloadAllLoadedObjects = false)
    {
        bundleManager.Unload(assetBundleName, unloadAllLoadedObjects);
    }

    public AssetBundle LoadAssetBundle(string assetBundleName, string errorEvent)
    {
        AssetBundle assetBundle = bundleManager.GetAssetBundle(assetBundleName);
        if (assetBundle == null)
        {
            bundleManager.LoadAssetBundle(assetBundleName, errorEvent);
            prefabLoadRequests++;
        }
        return assetBundle;
    }

    /// <summary>
    /// Checks to see if the file the asset bundle name resolves to exists
    /// </summary>
    /// <param name="assetBundleName">
    /// The asset bundle name
    /// </param>
    /// <returns>
    /// True if this asset bundle exists
    /// </returns>
    public bool AssetBundleExists(string assetBundleName)
    {
        string assetBundlePath = bundleManager.PathResolver(assetBundleName);
        return File.Exists(assetBundlePath);
    }

    private string GetAssetBundlePath(string assetName)
    {
        string basePath = RalteroApplication.StreamingAssetsPath;
        string deviceOS = (RalteroApplication.Instance.IsAndroid) ? "android" : "ios";
        
        streamingAssetExtension = "/RALTEROCasino/games/unity4";


        string binaryFolder = assetName.Substring(0, assetName.IndexOf('.'));
        string assetPath = string.Format("{0}{1}/{2}/{3}/{4}", basePath, streamingAssetExtension, binaryFolder, deviceOS, assetName);

        // Get the iPad/iPhone version string
        string platformSuffix = GetPlatformSuffix();

        // Combine the asset path with the platform specific suffix
        if (File.Exists(assetPath + platformSuffix))
        {
            return assetPath + platformSuffix;
        }

        // If no iPad/iPhone specific data is found - just grab the generic extension
        assetPath = string.Format("{0}{1}", assetPath, (RalteroApplication.Instance.IsAndroid) ? "_Android" : "_Ios");

        // Test the path - use it if the file exists
        if (File.Exists(assetPath))
        {
            return assetPath;
        }

        // We didn't find the game in Streaming Assets, grab it from the cache folder
        return string.Format("{0}/{1}", RalteroApplication.CacheFolder, assetName);
    }

    /// <summary>
    /// Detemines the device suffix based on iPhone/iPad to push the proper binaries up
    /// </summary>
    /// <returns>
    /// The suffix to place on the name of the binary.  "_Android" if not iOS.
    /// </returns>
    private string GetPlatformSuffix()
    {
        // Push android bundles up with the Android suffix
        if (!RalteroApplication.Instance.IsIos)
        {
            return "_Android";
        }

        // Push iOS with an extension for the platform
        string platformSuffix = "_Ios";

        // Determine the platform identifier to push the bundle up
        // ipad1, ipad2, and ipad3 assets will be shared
        // iphone1, iphone2, iphone3 will be shared
        // iphone4, iphone5 will be shared
        // Note all bundles need to be built under new device templates!
        string device = RalteroApplication.Instance.PlatformInfo.Device;
        if (device != null)
        {
            // Get the suffix for the current device
            switch (device)
            {
                case "iPad1":
                    platformSuffix = "_Ios_Low";
                    break;

                case "iPad2":
                    platformSuffix = "_Ios";
                    break;

                case "iPad3":
                    platformSuffix = "_Ios_High_Ipad";
                    break;

                case "iPad4":
                    platformSuffix = "_Ios_High_Ipad";
                    break;

                case "iPhone1":
                    platformSuffix = "_Ios_Low";
                    break;

                case "iPhone2":
                    platformSuffix = "_Ios_Low";
                    break;

                case "iPhone3":
                    platformSuffix = "_Ios_Low";
                    break;

                case "iPhone4":
                    platformSuffix = "_Ios_High";
                    break;

                case "iPhone5":
                    platformSuffix = "_Ios_High";
                    break;

                case "iPhone6":
                    platformSuffix = "_Ios_High";
                    break;
            }
        }

        return platformSuffix;
    }

    /// <summary>
    /// Helper function to manage loading status for splash screen to the asset bundle manager
    /// </summary>
    public void PrefabFinishedLoading()
    {
        if (prefabLoadRequests == 0)
        {
            RalteroApplication.LogWarning("PrefabLoaderManager: Prefab finished that didn't register to load!");
        }
        else
        {
            prefabLoadRequests--;

            // Once all prefabs have been loaded - we can finish
            if (prefabLoadRequests == 0)
            {
                // Finish by removing all assetBundle references
                if (RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
                {
                    RalteroApplication.Instance.EventService.Publish("PrefabsLoaded", EventArgs.Empty);
                }
                
                StartCoroutine(UnloadDelay());
            }
        }
    }

    private IEnumerator UnloadDelay()
    {
        yield return new WaitForSeconds(1.0f);
        bundleManager.UnloadAll();
    }

    #endregion members
}
