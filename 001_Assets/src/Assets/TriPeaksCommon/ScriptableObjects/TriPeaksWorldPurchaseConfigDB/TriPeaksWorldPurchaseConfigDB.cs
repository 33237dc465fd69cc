/*
 * Maps a track id to its world purchase config from an inspector-filled array, reached through the
 * global Inst accessor.
 */
using UnityEngine;

public class TriPeaksWorldPurchaseConfigDB : ScriptableObject
{
  public TriPeaksWorldPurchaseConfig[] worldPurchaseConfigs;

  public static TriPeaksWorldPurchaseConfigDB Inst
  {
    get { return TripeaksGlobals.Inst.worldPurchaseConfigDB; }
  }
 
  private TriPeaksWorldPurchaseConfig cachedWConfig;
  /// <summary>
  /// The most recent hit is cached; misses are not cached and return null. Null entries are
  /// skipped, and the first entry with a matching trackId wins.
  /// </summary>
  public TriPeaksWorldPurchaseConfig GetWorldPurchaseConfigByTrack(int trackId = 4)
  {
    if (cachedWConfig != null && cachedWConfig.trackId == trackId)
    {
      return cachedWConfig;
    }
    if (worldPurchaseConfigs != null)
    {
      for (int i = 0; i < worldPurchaseConfigs.Length; i++)
      {
        if (worldPurchaseConfigs[i] != null && worldPurchaseConfigs[i].trackId == trackId)
        {
          cachedWConfig = worldPurchaseConfigs[i];
          return cachedWConfig;
        }
      }
    }
    return null;
  }
}
