using UnityEngine;
using System.Collections.Generic;
using Raltero.Api;
/// <summary>
/// Represents a collection of atlases.  Used primarily when instructing 
/// an instance of AtlasReferenceBinding to dynamically load a new set of custom content.
/// </summary>
public class AtlasReferenceList : MonoBehaviour
{
    /// <summary>
    /// Holds the referenced atlases.  Must be bound through the editor.
    /// </summary>
    public List<UIAtlas> referenceAtlases;
}
