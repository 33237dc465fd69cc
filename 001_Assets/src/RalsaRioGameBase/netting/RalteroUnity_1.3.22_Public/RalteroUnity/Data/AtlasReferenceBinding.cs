using System;
using UnityEngine;
using System.Collections;
using Raltero.Api;

/// <summary>
/// Used in conjunction w/ AtlasReferenceList class to instruct a widget
/// with the list of atlases specified by referenceAtlases to use replacementAtlas dependent upon
/// a resolution condition
/// </summary>
public class AtlasReferenceBinding : MonoBehaviour 
{
    /// <summary>
    /// Holds the atlas that removing when being inserted.
    /// </summary>
    public string referenceAtlasName;
    
    /// <summary>
    /// Holds the atlas that will replace the atlas identified by ReferenceAtlasName.
    /// </summary>
    public UIAtlas replacementAtlas;

    /// <summary>
    /// Finds all instances of AtlasReferenceList and replaces their referenced atlases 
    /// that match the given ReferenceAtlasName with ReplacementAtlas
    /// </summary>
    private void Start() 
    {
        UnityEngine.Object[] allObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        foreach (UnityEngine.Object goObject in allObjects) {
            GameObject go = (GameObject)goObject;
            AtlasReferenceList rl = go.GetComponent<AtlasReferenceList>();
            
            if (rl != null) 
            {
                foreach (UIAtlas atlas in rl.referenceAtlases) 
                {
                    if (atlas.name == referenceAtlasName) 
                    {
                        UIAtlas oldAtlas = atlas.replacement;
                        atlas.replacement = replacementAtlas;
                        
                        if (oldAtlas != null && oldAtlas.texture != null) 
                        {
                            StartCoroutine(ReleaseResource(oldAtlas.texture, 0.1f));
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Releases the resource. By default call the texture does not have the correct dispose() method.
    /// So we need to call the parent asset to release the memory correctly.
    /// </summary>
    /// <returns>The coroutine.</returns>
    /// <param name="texture">Texture that contains the resource to dispose of.</param>
    /// <param name="delay">Delay in seconds before the resource is released.</param>
    private IEnumerator ReleaseResource(Texture texture, float delay) 
    {
        if (texture != null)
        {
            yield return new WaitForSeconds(delay);
            Resources.UnloadAsset(texture);			
        }
    }
}
