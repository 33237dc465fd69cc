using System;
using System.Collections.Generic;
using Raltero.Utils;

/// <summary>
/// Represents any content that can be resolved by the asset resolver service.  
/// </summary>
[Serializable]
public class Asset : IEquatable<Asset>
{
    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="assetType"> The type of the asset.</parameter>
    protected Asset (string name, AssetType assetType) : this (name, null, null, assetType, true)
    {
    }

    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="assetType"> The type of the asset.</parameter>
    /// <parameter name="cache">Indicates whether or not this asset should be cached after it is resolved.</parameter> 
    protected Asset (string name, AssetType assetType, bool cache) : this (name, null, null, assetType, cache)
    {
    }

    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="assetBundleName"> The name of the asset bundle the asset is contained in.</parameter>
    /// <parameter name="assetType"> The type of the asset.</parameter>
    protected Asset (string name, string assetBundleName, AssetType assetType) : this (name, null, assetBundleName, assetType, true)
    {
    }

    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="assetBundleName"> The name of the asset bundle the asset is contained in.</parameter>
    /// <parameter name="assetType"> The type of the asset.</parameter>
    /// <parameter name="cache">Indicates whether or not this asset should be cached after it is resolved.</parameter> 
    protected Asset (string name, string assetBundleName, AssetType assetType, bool cache) : this (name, null, assetBundleName, assetType, cache)
    {
    }

    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="resourcePath">The path to the resource folder the asset is located in.</parameter>
    /// <parameter name="assetBundleName">The name of the asset bundle the asset is contained in.</parameter>
    /// <parameter name="assetType">The type of the asset.</parameter>
    protected Asset (string name, string resourcePath, string assetBundleName, AssetType assetType) : this (name, resourcePath, assetBundleName, assetType, true)
    {
    }

    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="resourcePath">The path to the resource folder the asset is located in.</parameter>
    /// <parameter name="assetBundleName">The name of the asset bundle the asset is contained in.</parameter>
    /// <parameter name="assetType">The type of the asset.</parameter>
    /// <parameter name="cache">Indicates whether or not this asset should be cached after it is resolved.</parameter>
    protected Asset (string name, string resourcePath, string assetBundleName, AssetType assetType, bool cache) 
    {
        // require a name
        Validation.CheckString (name, "name");
        Name = name;
        ResourcePath = resourcePath;
        AssetBundleName = assetBundleName;
        AssetType = assetType;
        Cache = cache;
        
        if (AssetBundleName != null)
        {
            InternalAssetReferences.Add (new AssetReference (AssetRefType.AssetBundle, AssetBundleName));
        }
        
        if (ResourcePath != null)
        {
            InternalAssetReferences.Add (new AssetReference (AssetRefType.Resource, ResourcePath));
        }
    }
    
    /// <summary>
    /// Constructors an asset with the specified parameters.
    /// </summary>
    /// <parameter name="name">The name of the asset, this is cannot be empty or null.</parameter>
    /// <parameter name="assetType">The type of the asset.</parameter>
    /// <parameter name="cache">Indicates whether or not this asset should be cached after it is resolved.</parameter>
    /// <parameter name="assetReferences">An array of asset references.</parameter>
    protected Asset (string name, AssetType assetType, bool cache, params AssetReference[] assetReferences) 
    {
        // require a name
        Validation.CheckString (name, "name");
        Name = name;
        AssetType = assetType;
        Cache = cache;
        
        foreach (AssetReference assetReference in assetReferences)
        {
            Validation.CheckNotNull (assetReference, "assetReference");
            InternalAssetReferences.Add (assetReference);
            
            if (AssetBundleName == null && assetReference.AssetRefType == AssetRefType.AssetBundle)
            {
                AssetBundleName = assetReference.AssetPath;
            }
            else if (ResourcePath == null && assetReference.AssetRefType == AssetRefType.Resource)
            {
                ResourcePath = assetReference.AssetPath;
            }
        }
    }
    
    private IList<AssetReference> assetReferences;
    
    /// <summary>
    /// Gets the name of the asset.
    /// </summary>
    /// <value>The name of the asset.</value>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the name of the asset bundle the asset is contained within.
    /// </summary>
    /// <value>The name of the asset bundle the asset is contained within.</value>
    /// <remarks>This information will not be set if the asset was not constructed with an asset bundle name.</remarks>
    public string AssetBundleName { get; private set; }

    /// <summary>
    /// Gets the path for this asset in the resources directory.
    /// </summary>
    /// <value>The path for this asset.</value>
    public string ResourcePath { get; private set; }

    /// <summary>
    /// Gets the type of this asset.
    /// </summary>
    /// <value>The type of this asset.</value>
    public AssetType AssetType { get; private set; }
    
    /// <summary>
    /// Indicates whether or not this asset has any references.
    /// </summary>
    /// <value>The custom.</value>
    public bool IsCustom { get { return AssetBundleName == null && ResourcePath == null; } }

    /// <summary>
    /// Indicates whether or not this asset should be cached after it is resolved.
    /// </summary>
    /// <value>Whether or not this asset should be cached.</value>
    public bool Cache { get; private set; }
    
    /// <summary>
    /// Gets the asset references associated with this asset.  Asset references are used by the asset resolver
    /// to determine where the bits (i.e: the asset) of the resource is actually stored on device.
    /// </summary>
    /// <value>The asset references.</value>
    public IEnumerable<AssetReference> AssetReferences { get { return InternalAssetReferences; } }

    /// <summary>
    /// Gets the internal asset references.
    /// </summary>
    /// <value>The internal asset references.</value>
    public IList<AssetReference> InternalAssetReferences
    {
        get
        {
            if (assetReferences == null)
            {
                assetReferences = new List<AssetReference> ();
            }
            
            return assetReferences;
        }
    }
    
    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>True if the current object is equal to the other parameter; otherwise, False.</returns>
    public bool Equals (Asset other) 
    {
        return this == other;
    } 
    
    /// <summary>
    /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance..</param>
    /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    public override bool Equals (Object obj) 
    { 
        return this == obj as Asset; 
    }

    /// <summary>
    /// Determines equality between two asset objects.  If both are null, then returns true.
    /// </summary>
    /// <returns>true if the assets are equal, false otherwise.</returns>
    public static bool operator == (Asset asset1, Asset asset2)
    {
        if (ReferenceEquals (asset1, null) || ReferenceEquals (asset2, null))
        {
            return ReferenceEquals (asset1, asset2);
        }

        if (asset1.AssetType != asset2.AssetType || string.Compare (asset1.Name, asset2.Name, StringComparison.OrdinalIgnoreCase) != 0)
        {
            return false;
        }
        
        // if either of the lists is null then check if they're both null
        if (asset1.assetReferences == null || asset2.assetReferences == null)
        {
            return asset1.assetReferences == asset2.assetReferences;
        }
        
        if (asset1.assetReferences.Count != asset2.assetReferences.Count)
        {
            return false;
        }
        
        for (int uriCounter = 0; uriCounter < asset1.assetReferences.Count; uriCounter++)
        {
            if (asset1.assetReferences[uriCounter] != asset2.assetReferences[uriCounter])
            {
                return false;
            }
        }
        
        return true;          
    }
    
    /// <summary>
    /// Determines inequality between two asset objects.  If both are null, then returns true.
    /// </summary>
    /// <returns>true if the assets are equal, false otherwise.</returns>
    public static bool operator != (Asset asset1, Asset asset2)
    {
        return !(asset1 == asset2);
    }

    /// <summary>
    /// Serves as a hash function for a particular type. 
    /// </summary>
    /// <returns> A hash code for the current Object. </returns>
    public override int GetHashCode ()
    {
        return ToString().GetHashCode ();
    }
    
    /// <summary>
    /// Returns a String that represents the current Object. 
    /// </summary>
    /// <returns> A string that represents the current object. </returns>
    public override string ToString ()
    {
        return string.Format ("{0}://{1}/{2}/{3}", AssetBundleName == null ? "resource" : "asset", AssetBundleName ?? ResourcePath,
                              AssetType, Name);
    }
}
