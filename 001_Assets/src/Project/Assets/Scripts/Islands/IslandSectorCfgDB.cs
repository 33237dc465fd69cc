/*
 * Lookup over all IslandSectorCfg assets, reached through the instance held by TripeaksGlobals;
 * GetCfg returns the first config matching both track and island, or null.
 */
using UnityEngine;

public class IslandSectorCfgDB : ScriptableObject {
	public IslandSectorCfg[] islandSectorCfgs; //cfg for each island sector

	public static IslandSectorCfgDB Inst {
		get {
			return TripeaksGlobals.Inst.islandSectorCfgDB;
		}
	}
	
	public IslandSectorCfg GetCfg(int trackId, int islandId) {
		foreach (IslandSectorCfg sectorCfg in islandSectorCfgs) {
			if (sectorCfg.islandId == islandId && sectorCfg.trackId == trackId)
				return sectorCfg;
		}
		return null;
	}

	/// <summary>
	/// Counts the levels in sectors past the last enabled one, for TikiSeas by default: 4 sectors
	/// with 2 enabled and 15 levels each give (4 - 2) * 15 = 30.
	/// </summary>
	public int GetNumLockedLevelsByTrack(int trackId = PlayfieldDataDB.TIKISEAS_TRACK_ID) {
		int numLockedLevels = 0;
		foreach (IslandSectorCfg sectorCfg in islandSectorCfgs) {
			if (sectorCfg.trackId == trackId && sectorCfg.lastEnabledSectorId != sectorCfg.totalSectorCount) {
				numLockedLevels += ((sectorCfg.totalSectorCount-sectorCfg.lastEnabledSectorId) * sectorCfg.sectorLevelCount);
			}
		}
		return numLockedLevels;
	}
}
