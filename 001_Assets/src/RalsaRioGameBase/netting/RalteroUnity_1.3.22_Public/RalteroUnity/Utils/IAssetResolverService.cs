using System.Collections;
using Raltero.Utils;
using UnityEngine;

/// <summary>
/// Resolves <see cref="Asset"/>s into loaded Unity objects and keeps the resolved ones.
/// </summary>
public interface IAssetResolverService
{
    void LoadAsset(Asset asset, AsyncResultHandler<Object> assetHandler);

    void LoadAsset<T>(Asset asset, AsyncResultHandler<T> assetHandler) where T : Object;

    void LoadAudioClip(Asset asset, AsyncResultHandler<AudioClip> audioHandler);

    IEnumerator LoadAssetSynch<T>(Asset asset, AsyncResultHandler<T> assetHandler) where T : Object;

    IEnumerator LoadAssetSynch(Asset asset, AsyncResultHandler<Object> assetHandler);

    IEnumerator LoadAudioClipSynch(Asset asset, AsyncResultHandler<AudioClip> audioHandler);

    void AddAsset(Asset asset, Object theAsset);

    void RemoveAsset(Asset asset);

    Object GetAsset(Asset asset);

    void SetAsset(Asset asset, Object theAsset);
}
