using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Services;

/// <summary>
/// An service implementation that is used to resolve static resources.  Primarily built for the SyraNo game.  
/// This isn't guaranteed to work for anything else. 
/// </summary>
public class AssetResolverService : IAssetResolverService, IServiceExtender 
{
    private IDictionary<Asset, UnityEngine.Object> assetMapping;
    private DummyBehavior behavior;
    
    IDictionary<Asset, UnityEngine.Object> AssetMapping
    {
        get
        {
            if (assetMapping == null)
            {
                assetMapping = new Dictionary<Asset, UnityEngine.Object> ();
            }
            
            return assetMapping;
        }
    }

    private IEnumerator ResolveAsset<T> (Asset asset, AsyncResultHandler<T> assetHandler) where T : UnityEngine.Object
    {
        assetHandler (new AsyncCallResult<T> (GetAsset (asset) as T));
        yield break;
    }

    /// <summary>
    /// Gets the DummyBehavior Object that is used to resovle asseets.
    /// </summary>
    /// <value>The Behavior Object.</value>
    private MonoBehaviour Behavior
    {
        get
        {
            if (behavior == null)
            {
                behavior = DummyBehavior.CreateGameObject (typeof (AssetResolverService).Name);
                GameObject.DontDestroyOnLoad (behavior);

                GameObject gameObject = GameObject.Find ("Coroutines");
                if (gameObject != null)
                {
                    behavior.gameObject.transform.parent = gameObject.transform;
                }
            }
            
            return behavior;
        }
    }
    /// <summary>
    /// Load the named asset asynchronously
    /// </summary>
    /// <param name="asset">the asset to access.</param>
    /// <param name="assetHandler">The handler to process the result.</param>
    public void LoadAsset (Asset asset, AsyncResultHandler<UnityEngine.Object> assetHandler)
    {
        Validation.CheckNotNull (assetHandler, "assetHandler");
        assetHandler (new AsyncCallResult<UnityEngine.Object> (GetAsset (asset)));
    }
    
    public void LoadAsset<T> (Asset asset, AsyncResultHandler<T> assetHandler) where T : UnityEngine.Object
    {
        Validation.CheckNotNull (assetHandler, "assetHandler");
        assetHandler (new AsyncCallResult<T> (GetAsset (asset) as T));
    }
    
    public void LoadAudioClip (Asset asset, AsyncResultHandler<AudioClip> audioHandler)
    {
        Validation.CheckNotNull (audioHandler, "audioHandler");
        audioHandler (new AsyncCallResult<AudioClip> (GetAsset (asset) as AudioClip));
    }
    
    /// <summary>
    /// Loads the asset synch.
    /// </summary>
    /// <param name="asset">Asset.</param>
    /// <param name="assetHandler">Asset handler.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public IEnumerator LoadAssetSynch<T> (Asset asset, AsyncResultHandler<T> assetHandler) where T : UnityEngine.Object
    {
        Validation.CheckNotNull (assetHandler, "assetHandler");
        yield return Behavior.StartCoroutine (ResolveAsset (asset, assetHandler));
    }
    
    /// <summary>
    /// Loads the asset synch.
    /// </summary>
    /// <param name="asset">Asset.</param>
    /// <param name="assetHandler">Asset handler.</param>
    public IEnumerator LoadAssetSynch (Asset asset, AsyncResultHandler<UnityEngine.Object> assetHandler)
    {
        Validation.CheckNotNull (assetHandler, "assetHandler");
        yield return Behavior.StartCoroutine (ResolveAsset (asset, assetHandler));
    }
    
    public IEnumerator LoadAudioClipSynch (Asset asset, AsyncResultHandler<AudioClip> audioHandler)
    {
        Validation.CheckNotNull (audioHandler, "audioHandler");
        yield return Behavior.StartCoroutine (ResolveAsset (asset, audioHandler));
    }
    
    /// <summary>
    /// Adds the given asset to the resolver.
    /// </summary>
    /// <param name="asset">The asset key. It must be unique within the resolver.</param>
    /// <param name="theAsset">The asset to add.</param>
    public void AddAsset (Asset asset, UnityEngine.Object theAsset)
    {
        AssetMapping.Add (asset, theAsset);
    }

    /// <summary>
    /// Removes the specified asset from the asset resolver.
    /// </summary>
    /// <parameter name="asset">The asset to remove.</parameter>
    public void RemoveAsset (Asset asset)
    {
        AssetMapping.Remove (asset);
    }
    
    /// <summary>
    /// Gets the given asset from the asset resolver.
    /// </summary>
    /// <remarks>This call presumes the that the asset has been cached.</remarks>
    /// <returns>null if the asset was not found.</returns>
    /// <param name="asset">The asset key.</param>
    public UnityEngine.Object GetAsset (Asset asset) 
    { 
        UnityEngine.Object theAsset;
        Validation.CheckNotNull (asset, "asset");
        AssetMapping.TryGetValue (asset, out theAsset);
        return theAsset;
    }

    /// <summary>
    /// Sets the given asset, replacing any asset already stored for it.
    /// </summary>
    /// <param name="asset">The asset key.</param>
    /// <param name="theAsset">The asset to set.</param>    
    public void SetAsset (Asset asset, UnityEngine.Object theAsset)
    {
        AssetMapping [asset] = theAsset;
    }
    #region IServiceExtender implementation
    /// <summary>
    /// Called when the specified service has been started.
    /// </summary>
    /// <param name="serviceProvider">Service provider.</param>
    public void OnStart (IServiceDiscovery serviceProvider)
    {
    }
    /// <summary>
    /// Called when the service being extended has been stopped.
    /// </summary>
    /// <param name="serviceProvider">Service provider.</param>
    public void OnStop (IServiceDiscovery serviceProvider)
    {
        if (assetMapping != null)
        {
            assetMapping.Clear ();
            assetMapping = null;
        }
    }
    #endregion
}
