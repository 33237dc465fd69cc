/*
 * Configuration asset with two per-world arrays: the enabled island IDs for each world, and the
 * width and starting horizontal scroll position of each world map. Callers read entries by index,
 * and the content width can also be overwritten at runtime.
 */
using UnityEngine;

[System.Serializable]
public class IslandCfg : ScriptableObject
{
    [System.Serializable] public class EnabledIsland
    {
        public int trackID;
        public int[] islandIDs; // IDs of enabled islands.
    }

    [System.Serializable] public class WorldMapScrollRectInfo
    {
        public string worldMapName = string.Empty;
        public float contentSizeX = 9100f;
        public float initialScrollPosX = 4087f;
    }

    public EnabledIsland[] enabledIslands;
    public WorldMapScrollRectInfo[] worldMapScrollRectInfo; 

    public int[] GetEnabledIslandIDs(int trackID = 0)
    {
        // We'll have to do lookup of worldType via track ID.
        WorldMapController.WorldType worldType = WorldMapController.TrackIDToWorldType(trackID);
        // The track ID is turned into a world type, and the enum's integer value is the array
        // index, so enabledIslands must be ordered by world type; an index past the end throws.
        return enabledIslands[(int)worldType].islandIDs;
    }

    public float GetWorldMapContentSize(int worldMapID = 0)
    {
        return worldMapScrollRectInfo[worldMapID].contentSizeX; 
    }
    public void SetWorldMapContentSize( int worldMapID = 0, float contentSizeX = 0f ) {
        worldMapScrollRectInfo[worldMapID].contentSizeX = contentSizeX;
    }

    public float GetWorldMapInitialScrollPosX(int worldMapID = 0)
    {
        return worldMapScrollRectInfo[worldMapID].initialScrollPosX; 
    }
}
