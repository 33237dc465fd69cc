using UnityEngine;

/// <summary>
/// The kind of content an <see cref="Asset"/> is.
/// </summary>
public enum AssetType
{
}

/// <summary>
/// Where an <see cref="AssetReference"/> points: into an asset bundle or the resources folder.
/// </summary>
public enum AssetRefType
{
    AssetBundle,
    Resource,
}

/// <summary>
/// Gives the file path of a named asset bundle.
/// </summary>
public delegate string ResolvePathDelegate(string assetName);

/// <summary>
/// Called with an asset once it has been resolved.
/// </summary>
public delegate void AssetResolved<T>(Asset asset, T resolvedAsset);

/// <summary>
/// Called with a loaded audio clip (null when it could not be loaded).
/// </summary>
public delegate void LoadAudioComplete(AudioClip audioClip);

/// <summary>
/// Called with a loaded texture (null when it could not be loaded).
/// </summary>
public delegate void LoadTextureComplete(Texture texture);
