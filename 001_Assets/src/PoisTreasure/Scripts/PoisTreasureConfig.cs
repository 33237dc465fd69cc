/*
 * Holds Poi's treasure settings as a ScriptableObject: runtime flags that PoisTreasure and the
 * island controller read and write, first-show thresholds, per-track spawn settings and a table of
 * relocation odds. The lookups fall back to defaults instead of failing.
 */
using UnityEngine;

public class PoisTreasureConfig : ScriptableObject {


 public bool PoisTreasureFeatureEnabled;
 public bool PoisTreasureActiveOnMap;
 public bool CoolingDown;
 public int LevelBeforeFirstShow = 14;
 public int LevelsAheadFirstTime = 2;
 public int TrackBeforeFirstShow;

/// <summary>
/// Poi is shown only while the feature is on, Poi is placed on the map and no cooldown is running.
/// </summary>
public bool ShouldShowPoiOnMap() {
  return (this.PoisTreasureFeatureEnabled && this.PoisTreasureActiveOnMap && !this.CoolingDown);

 }
 [System.Serializable]
 public class PoiTreasureSpawnConfig 
 {
  public int TrackId;
  public int CooldownInMinutes;
  public int IslandId = 1;
  public int MoveTimeInMinutes = 720;
  public int LevelsAheadLoBound = 3;
  public int LevelsAheadHiBound = 4;
  public int LevelDeadZoneBeforeEnd = 5;
 }
 public PoiTreasureSpawnConfig[] PoiTreasureSpawnConfigTable;

 /// <summary>
 /// Compares both parsed ids with each table row and returns the first match. If either string does
 /// not parse, or no row matches (including an empty table), a fresh default config is returned
 /// instead of null.
 /// </summary>
 public PoiTreasureSpawnConfig GetPoiTreasureSpawnConfig(string trackIdStr = "0",string islandIdStr = "1") {
  int trackId = 0;
  int islandId = 1;
  for (int i = 0; i < PoiTreasureSpawnConfigTable.Length; i++){
   if (int.TryParse(trackIdStr, out trackId) 
    && int.TryParse(islandIdStr, out islandId) 
    && islandId == PoiTreasureSpawnConfigTable[i].IslandId 
    && trackId == PoiTreasureSpawnConfigTable[i].TrackId)
   {
    return PoiTreasureSpawnConfigTable[i];
   }
  }
  return new PoiTreasureSpawnConfig();
 }

 [System.Serializable]
 public class PoiTreasureRelocationDistance{
  public int minusOneLevel;
  public int zeroLevel;
  public int plusOneLevel;
 }
 public PoiTreasureRelocationDistance[] PoisTreasureRelocationTable;

 /// <summary>
 /// Returns a level offset of -1, 0 or 1, drawn from cumulative percentages in the row for
 /// distFromTiki. Non-positive distances give 0, and distances past the end of the table use row 0.
 /// E.g. a row of 20/50/30 with a roll of 60 passes 20, stops under 70 and returns 0. The roll
 /// covers 0 to 100 inclusive, so a roll at or beyond the row's total also returns 0.
 /// </summary>
 public int GetPoisRelocationDistance(int distFromTiki = 0) {
  if(this.PoisTreasureRelocationTable == null || distFromTiki <= 0) {
   return 0;
  }
  if(distFromTiki >= this.PoisTreasureRelocationTable.Length) {
   distFromTiki = 0;
  }
  Debug.Log(distFromTiki);
  PoiTreasureRelocationDistance Rtable = this.PoisTreasureRelocationTable[distFromTiki];
  int floorChance = 0;
  int randNum = UnityEngine.Random.Range(0, 101);
  floorChance += Rtable.minusOneLevel;
  if(randNum < floorChance) {
   return -1;
  }
  floorChance += Rtable.zeroLevel;
  if(randNum < floorChance) {
   return 0;
  }
  floorChance += Rtable.plusOneLevel;
  if(randNum < floorChance) {
   return 1;
  }
  return 0;
 }
}
