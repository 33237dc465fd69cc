/*
 * Keeps where Poi's treasure is (track, island and level number) in one shared instance, refreshed
 * from persisted player data. PoiLevelNodeFromCurrentIsland first lets ShouldRecalculatePoiNode
 * move Poi if the feature is on, Poi is not already on the map and the cooldown is over. It then
 * reloads the location and starts the controller's tutorial when the given island matches.
 */
using System;
using UnityEngine;

using Ixviro.V1_1;

public class PoisTreasure : MonoBehaviour {

 public static PoisTreasure Inst;

 private void Awake(){
  if(Inst == null){
   Inst = this;
  }else{
   Debug.LogWarning("There is already an instance of PoisTreasure!");
  }
 }

 public PoisTreasureGame poisTreasureGame;

 private int trackID;
 private int islandID;
 private int levelNum;

 public int GetPoisTreasureTrackID() {
  return this.trackID;
 }
 public int GetPoisTreasureIslandID() {
  return this.islandID;
 }
 public int GetPoisTreasureLevelNum() {
  return this.levelNum;
 }

 public bool PoiLevelNodeFromCurrentIsland(IslandManager.IslandInfo islandInfo) {
  this.ShouldRecalculatePoiNode(true);
  this.GetPoisLatestLocation();
  if (islandInfo.trackID == this.trackID && islandInfo.islandID == this.islandID){
   PoiIslandController.Inst.ShowFtue();
   return true;
  }
  return false;
 }

 /// <summary>
 /// As a side effect, this writes the cooldown state into the shared config. It returns true only
 /// when a recalculation actually ran, so a call with the default argument always returns false.
 /// </summary>
 public bool ShouldRecalculatePoiNode(bool recalcIfShould = false) {
  PoisTreasureConfig config = TripeaksGlobals.Inst.poisTreasureConfig;
  PoisTreasurePlayerData pData = PoisTreasurePlayerData.Inst;

  if(pData != null)
  {
   config.CoolingDown = !pData.IsCooldownUp();
  }
    
  bool shouldRecalculate = config.PoisTreasureFeatureEnabled && !config.PoisTreasureActiveOnMap && !config.CoolingDown;
  if (shouldRecalculate){
   if(recalcIfShould) {
    PoisTreasurePlayerData.Inst.RecalculatePoiLocation();
   }
  }
  return shouldRecalculate && recalcIfShould;
 }

 private void GetPoisLatestLocation() {
  var pData = PoisTreasurePlayerData.Inst;
  // TryParse leaves 0 in the field when the stored string is not a number.
  Int32.TryParse(pData.currentPoisTreasureTrackID.Data, out this.trackID);
  Int32.TryParse(pData.currentPoisTreasureIslandID.Data, out this.islandID);
  Int32.TryParse(pData.currentPoisTreasureLevelNum.Data, out this.levelNum);
 }
}
