/*
 * Unloads an asset through Resources.UnloadAsset, skipping null or destroyed objects.
 */
using UnityEngine;

public static class UnloadHelper {
    public static void Unload(Object asset)
    {
        if (asset)
        {
            Resources.UnloadAsset(asset);
        }
    }
}
