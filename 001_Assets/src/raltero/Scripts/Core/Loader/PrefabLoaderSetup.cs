/*
 * On Awake, replaces every ${GAMEID} token in the asset bundle names of each active PrefabLoader
 * with the active game's ID.
 */
using System;

using UnityEngine;

using Raltero;
using Raltero.Api;


public class PrefabLoaderSetup : MonoBehaviour
{
    #region fields

    private const string GameIdToken = "${GAMEID}";

    #endregion fields

    #region methods

    private void Awake()
    {
        PrefabLoader[] loaders = NGUITools.FindActive<PrefabLoader>();
        foreach (var p in loaders)
        {
            // The override is rewritten only when it is non-empty, while the main bundle path is
            // always rewritten.
            if (!string.IsNullOrEmpty(p.prefabAssetBundleOverride))
            {
                p.prefabAssetBundleOverride = p.prefabAssetBundleOverride.Replace(GameIdToken, Raltero.Api.RalteroApplication.Instance.GameService.ActiveGame.GameId);
            }

            // Tokenize the prefab asset bundle path.
            p.prefabAssetBundle = p.prefabAssetBundle.Replace(GameIdToken, Raltero.Api.RalteroApplication.Instance.GameService.ActiveGame.GameId);
        }
    }
    #endregion methods
}
