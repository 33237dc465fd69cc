/*
 * Stores one island's sector setup on one track: which sector is the last enabled one, each
 * sector's level cap, and counts used for a fill bar animation. The debug properties keep
 * per-island overrides in PlayerPrefs, resolved through the config that IslandSectorCfgDB returns
 * for this asset's track and island.
 */
using System;
using UnityEngine;

public class IslandSectorCfg : ScriptableObject {
	public IslandSector[] islandSectors; //TripeaksGlobals.Inst.IslandSectorCfgs
	public int trackId = 5;
	public int islandId = 1;
	public int lastEnabledSectorId = 1;
	//Below used for fill bar animation:
	public int totalSectorCount = 4; 
	public int sectorLevelCount = 15;

	[Serializable]
	public class IslandSector {
		public int sectorId = 2;
		public int lastAvailableLevelId = 30;
	}

	/// <summary>
	/// Returns the cap of the first sector whose ID equals lastEnabledSectorId; with no match,
	/// Int32.MaxValue leaves every level under the cap.
	/// </summary>
	public int LastAvailableLevelNum() {
		for (int i=0; i<islandSectors.Length; i++) {
			IslandSector sector = islandSectors[i];
			if (sector != null && sector.sectorId == lastEnabledSectorId) { //should only have one last enabled sector
				return sector.lastAvailableLevelId;
			}
		}
		return Int32.MaxValue; //fail safe!
	}

	#region Internal Methods (DEBUG)
	//Editor only variables - DEBUG:
	public bool _DEBUG_ENBABLED_SECTOR_OVERRIDE_ {
		get {
			IslandSectorCfg cfg = IslandSectorCfgDB.Inst.GetCfg(trackId, islandId);
			// The key holds only the island ID, so islands with the same ID on different tracks
			// share it; any nonzero value reads as true.
			return (cfg != null && PlayerPrefs.GetInt("_DEBUG_ENBABLED_SECTOR_OVERRIDE_" + cfg.islandId) != 0);
		}
		set {
			IslandSectorCfg cfg = IslandSectorCfgDB.Inst.GetCfg(trackId, islandId);
			if (cfg != null) {
				PlayerPrefs.SetInt("_DEBUG_ENBABLED_SECTOR_OVERRIDE_" + cfg.islandId, (value ? 1 : 0));
			}
		}
	}

	public int _DEBUG_LAST_ENABLED_SECTOR_ID_ {
		get {
			IslandSectorCfg cfg = IslandSectorCfgDB.Inst.GetCfg(trackId, islandId);
			// Gives 1 when no config is found; a key never set reads as 0.
			return (cfg != null ? PlayerPrefs.GetInt("_DEBUG_LAST_ENABLED_SECTOR_ID_" + cfg.islandId) : 1);
		}
		set {
			IslandSectorCfg cfg = IslandSectorCfgDB.Inst.GetCfg(trackId, islandId);
			if (cfg != null) {
				PlayerPrefs.SetInt("_DEBUG_LAST_ENABLED_SECTOR_ID_" + cfg.islandId, value);
			}
		}
	}
	#endregion
}
