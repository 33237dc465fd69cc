using System;
using Raltero.Utils;

/// <summary>
/// An asset reference is essentially a pointer to a 128-bit digest that can be used by the asset resolver 
/// service to determine where the bits (i.e: the assets) are actually stored on disk.
/// </summary>
public class AssetReference : IEquatable<AssetReference>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetReference"/> class.
    /// </summary>
    /// <param name="assetRefType">Asset reference type.</param>
    /// <param name="assetPath">Asset path.</param>
    public AssetReference (AssetRefType assetRefType, string assetPath) 
    {
        Validation.CheckNotNull (assetPath, "assetPath");
        AssetRefType = assetRefType;
        AssetPath = assetPath;
    }

    /// <summary>
    /// Gets the asset ref type.
    /// </summary>
    /// <value>The asset ref type.</value>
    public AssetRefType AssetRefType { get; private set; }

    /// <summary>
    /// Gets the asset path.
    /// </summary>
    /// <value>The asset path.</value>
    public string AssetPath { get; private set; }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance..</param>
    /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    public override bool Equals (object obj) 
    { 
        return this == obj as AssetReference; 
    }

    /// <summary>
    /// Serves as a hash function for a particular type. 
    /// </summary>
    /// <returns> A hash code for the current Object. </returns>
    public override int GetHashCode ()
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode (ToString ());
    }

    /// <summary>
    /// Returns a String that represents the current Object. 
    /// </summary>
    /// <returns> A string that represents the current object. </returns>
    public override string ToString ()
    {
        return string.Format ("{0}://{1}", AssetRefType, AssetPath);
    }
    
    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>True if the current object is equal to the other parameter; otherwise, False.</returns>
    public bool Equals (AssetReference other) 
    {
        return this == other;
    }
    
    /// <summary>
    /// Determines equality between two asset objects.  If both are null, then returns true.
    /// </summary>
    /// <returns>true if the assets are equal, false otherwise.</returns>
    public static bool operator == (AssetReference assetRef1, AssetReference assetRef2)
    {
        if (ReferenceEquals (assetRef1, null) || ReferenceEquals (assetRef2, null))
        {
            return ReferenceEquals (assetRef1, assetRef2);
        }

        if (assetRef1.AssetRefType != assetRef2.AssetRefType)
        {
            return false;
        }

        return string.Compare (assetRef1.AssetPath, assetRef2.AssetPath, StringComparison.OrdinalIgnoreCase) == 0;
    }
    
    /// <summary>
    /// Determines inequality between two asset objects.  If both are null, then returns true.
    /// </summary>
    /// <returns>true if the assets are equal, false otherwise.</returns>
    public static bool operator != (AssetReference assetRef1, AssetReference assetRef2)
    {
        return !(assetRef1 == assetRef2);
    }
}
