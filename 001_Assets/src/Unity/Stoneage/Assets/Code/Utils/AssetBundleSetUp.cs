using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// requires a correspondingly sized array with matching order
/// to provide replacement atlases for the <see cref="UIAtlas"/> references
/// </summary>
public class AssetBundleSetup : MonoBehaviour
{
    public List<UIAtlas> referenceAtlases;

    public void ReplaceAtlases(UIAtlasReference[] assetBundleReferences)
    {
        var i = 0;
        foreach (var atlas in referenceAtlases)
        {
            atlas.replacement = assetBundleReferences[i].replacementAtlas;
            i++;
        }
    }
}
