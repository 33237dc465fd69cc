/*
 * Loads a named asset out of an AssetBundle fetched with WWW from a URL that PathResolver builds
 * from the bundle name. LoadAsset starts the DownloadAssetBundle coroutine, which waits on
 * CreateAssetBundleViaWWW. That coroutine hands the bundle or an error to a callback, which saves
 * it in a local result. The asset is then loaded, passed to resultHandler, and its bundle
 * unloaded. Failures publish HandleAssetBundleErrors and pass an exception result to
 * resultHandler.
 */
using System;
using System.Collections;
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;

/// <summary>
/// Uses WWW class to load AssetBundles at runtime in-place
/// of editor default asset loading system
/// </summary>
public class DynamicAssetLoader : MonoBehaviour 
{
    private ResolvePathDelegate pathResolver;

	/// <value>Gets or sets the path resolver, if one hasn't been specified then it uses a default implementation.</value>
	public ResolvePathDelegate PathResolver 
	{ 
		// Falls back to GetAssetBundlePath when no resolver has been set or it was set to null.
		get { return pathResolver ?? GetAssetBundlePath; }
		set { pathResolver = value; }
	} 
    
	/// <summary>
	/// Loads the asset async.
	/// </summary>
	/// <param name="asset">Asset.</param>
	public void LoadAsset(Asset asset, AsyncResultHandler<UnityEngine.Object> resultHandler) 
	{
       	StartCoroutine(DownloadAssetBundle(asset, resultHandler));
	}
	
	private IEnumerator DownloadAssetBundle (Asset asset, AsyncResultHandler<UnityEngine.Object> resultHandler) 
	{
	    AsyncCallResult<AssetBundle> result = null;
	    
		if (asset != null) 
		{
			   // The inner coroutine finishes before this one resumes, so its callback has already
			   // set result when it is read below.
			   yield return StartCoroutine (CreateAssetBundleViaWWW (PathResolver (asset.AssetBundleName),
		                                                             delegate(AsyncCallResult<AssetBundle> asyncCallResult) 
                                                                     {
                                                                            result = asyncCallResult;
                                                                     }));

		    try 
            {
				AssetBundle assetBundle = result.Result;
			    if (!ReferenceEquals (assetBundle, null)) 
                {
				    UnityEngine.Object theAsset = assetBundle.LoadAsset (asset.Name);
				    resultHandler (new AsyncCallResult<UnityEngine.Object> (theAsset));
				    // Unload(false) frees the bundle's data but keeps the already loaded asset
				    // usable by the handler.
				    assetBundle.Unload (false);
				} 
                else 
                {
				    if (RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
				    {
					    RalteroApplication.Instance.EventService.Publish ("HandleAssetBundleErrors", EventArgs.Empty);	    
					}
				    resultHandler (new AsyncCallResult<UnityEngine.Object> (new Exception (string.Format ("Asset bundle '{0}' could not be loaded", asset.AssetBundleName))));
				}
			} 
            catch (Exception e) 
            {
    			// Any exception thrown while reading the result or loading the asset raises the
    			// same error event and goes to resultHandler.
    			if (RalteroApplication.Instance != null && RalteroApplication.Instance.EventService != null)
		    	{
			    	RalteroApplication.Instance.EventService.Publish ("HandleAssetBundleErrors", EventArgs.Empty);	    
				}
                    
               resultHandler (new AsyncCallResult<UnityEngine.Object> (e));
            }
		} 
        else 
        {
			// A null asset only logs, and resultHandler is not called.
			RalteroApplication.LogError (" Asset in DownloadAssetBundle is null");
		}
	}
    
	private string GetAssetBundlePath (string assetName)
	{
		return string.Format ("file://{0}/{1}", RalteroApplication.CacheFolder, assetName);
	}
    
	private IEnumerator CreateAssetBundleViaWWW (string url, AsyncResultHandler<AssetBundle> resultHandler) 
	{
        using (WWW www = new WWW (url)) 
        {
    		yield return www;
    		// A non-null WWW error yields an exception result, and otherwise the downloaded bundle
    		// is passed on.
    		if (www.error != null) 
            {
    			resultHandler (new AsyncCallResult<AssetBundle> (new Exception (string.Format ("Error creating asset bundle '{0}': {1}", url,
    			                                         www.error))));
			} 
            else 
            {
    				resultHandler (new AsyncCallResult<AssetBundle> (www.assetBundle));
			}	
		}
	}
}
