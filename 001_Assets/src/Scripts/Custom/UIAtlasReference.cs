using Raltero.Api;
using UnityEngine;

/// <summary>
/// Script that allows for the dynamic swapping of theme uiAtlases and widgets, while preserving UiAtlasReferences from the original.
/// </summary>
public class UIAtlasReference : MonoBehaviour
{
    public UIAtlas referenceAtlas; // Reference to the original UiAtlas
    public UIAtlas replacementAtlas; // Replacement UiAtlas
    
    void Awake()
    {
        // Set the referenceAtlas[referenceAtlas] to instead point to the referenceAtlas[replacementAtlas]
        if (referenceAtlas && referenceAtlas != null && replacementAtlas != null)
        {
            referenceAtlas.replacement = replacementAtlas;
        }
    }
    
    /**
     * Assume I want to remove this altas reference. 
     */
    void OnDestroy()
    {
        // Removes the replacementAtlas's reference
        if (referenceAtlas != null)
        {
            referenceAtlas.replacement = null;
        }
    }
}
