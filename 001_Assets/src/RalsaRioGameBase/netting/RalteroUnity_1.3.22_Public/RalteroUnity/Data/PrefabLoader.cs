using System;
using System.Collections;
using Raltero.Api;
using UnityEngine;

/// <summary>
/// Uses WWW class to load AssetBundles at runtime in-place
/// of editor default bundle loading system
/// </summary>
public class PrefabLoader : MonoBehaviour 
{
    /// <summary>
    /// Holds the default asset-bundle to be loaded for this prefab.
    /// </summary>
    public string prefabAssetBundle = string.Empty;
    
    /// <summary>
    /// Holds the override asset-bundle to be loaded for this prefab.  Currently only used
    /// with room and prize layout packages, but this is additional logic added to the master bundle.
    /// </summary>
    public string prefabAssetBundleOverride = string.Empty;
    
    /// <summary>
    /// Holds the ma of the prefab to load from the asset-bundle.
    /// </summary>
    [HideInInspector]
    public string prefabName = string.Empty;
    /// <summary>
    /// Event name to broadcast if a failure occurs on download.  If this is empty the event will default to "HandleAssetBundleErrors"
    /// </summary>
    public string prefabAssetBundleErrorEvent;
    private bool creatingPrefab;
    
    private void Start() 
    {
        // Listen for events coming in from the prefab loader manager
        RalteroApplication.Instance.EventService.AddListener ("AssetBundleLoaded", AssetBundleLoaded);
        
        // Kick off the actual loading of the asset-bundle
		StartCoroutine (RequestAssetBundle ());
    }
    
    private IEnumerator RequestAssetBundle() 
    {
        // give it a chance to update
        yield return null;
        
        // used to keep track of what the outcome of the request to the prefab loader manager
        AssetBundle assetBundle = null;
        
        // Check the override first, many rooms have overrides but sometimes we get exceptions
        if (!string.IsNullOrEmpty (prefabAssetBundleOverride) && PrefabLoaderManager.Instance.AssetBundleExists (prefabAssetBundleOverride))
        {
            // Holds the result of having requested that SyraNo load the asset-bundle at runtime
            assetBundle = PrefabLoaderManager.Instance.LoadAssetBundle (prefabAssetBundleOverride, prefabAssetBundleErrorEvent);
        } 
        else if (!string.IsNullOrEmpty (prefabAssetBundle) && PrefabLoaderManager.Instance.AssetBundleExists (prefabAssetBundle))
        {
            // Holds the result of having requested that SyraNo load the asset-bundle at runtime
            assetBundle = PrefabLoaderManager.Instance.LoadAssetBundle (prefabAssetBundle, prefabAssetBundleErrorEvent);
        }
        else 
        {
            RalteroApplication.Instance.EventService.RemoveListener ("AssetBundleLoaded", AssetBundleLoaded);
        }

        if (assetBundle != null)
        {
            CreatePrefab (assetBundle);
        }
    }
    
    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    private void OnDestroy () 
    {
        RalteroApplication.Instance.EventService.RemoveListener ("AssetBundleLoaded", AssetBundleLoaded);
    }
    
    private IEnumerator DoCreatePrefab(AssetBundle assetBundle)
    {
        // give it a chance to update
        yield return null;
        GameObject prefab = assetBundle.LoadAsset (prefabName, typeof (GameObject)) as GameObject;
        // give it a chance to update
        yield return null;

        if (!ReferenceEquals (prefab, null))
        {
            GameObject newPrefab = Instantiate (prefab) as GameObject;
            UIRoot parentRoot = null;
            Transform parent = gameObject.transform;
            while (parent != null) {
                parentRoot = parent.gameObject.GetComponent <UIRoot>();
                if (parentRoot != null) {
                    break;
                }
                
                parent = parent.parent;
            }
            
            newPrefab.transform.parent = gameObject.transform;
            newPrefab.transform.localPosition = new Vector3 (0,0,0);
            if (parentRoot != null) {
                newPrefab.transform.localScale = Vector3.one;
            }
        }
        else 
        {
            string gameId = RalteroApplication.Instance.ActiveGameId;
            
            string errorText = "Asset bundle " + assetBundle.name + " loaded, but AssetBundle data is null!" + "gameId = " + gameId;
            
            RalteroApplication.LogError (errorText);
            
            // Try to show something to the user
            if (RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
            {
                RalteroApplication.Instance.EventService.Publish (string.IsNullOrEmpty (prefabAssetBundleErrorEvent) ? "HandleAssetBundleErrors" : prefabAssetBundleErrorEvent, EventArgs.Empty);
            }
        }
    }
 
    private void CreatePrefab (AssetBundle assetBundle)
    {
        if (!creatingPrefab) 
        {
            creatingPrefab = true;
            StartCoroutine (DoCreatePrefab (assetBundle));
        }
    }
    
    /// <summary>
    /// Event handler for receiving an incoming asset-bundle
    /// </summary>
    /// <param name="sender">sender.</param>
    /// <param name="eventArgs">Event arguments.</param>
    private void AssetBundleLoaded(object sender, EventArgs eventArgs) 
    {
        AssetBundleEventArgs args = eventArgs as AssetBundleEventArgs;
        if (args.AssetBundleName == prefabAssetBundle || 
            args.AssetBundleName == prefabAssetBundleOverride)                 
        {
            AssetBundle assetBundle = args.AssetBundle;
            CreatePrefab (assetBundle);
            PrefabLoaderManager.Instance.PrefabFinishedLoading ();
            RalteroApplication.Instance.EventService.RemoveListener ("AssetBundleLoaded", AssetBundleLoaded);
        }
    }
}
