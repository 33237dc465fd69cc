/*
 * Serialized perk table held on the global TripeaksGlobals object, with a lookup by perk id and a
 * per-tribute perk point estimate.
 */
using UnityEngine;

[System.Serializable]
public class ClubPerksDBCfg : ScriptableObject {
	public static ClubPerksDBCfg Inst{get{return TripeaksGlobals.Inst.clubPerksDBCfg;}}
	
	public PerkCfgData[] perks;

	// perk points one tribute is estimated to give
	public long ESTIMATED_TRIBUTE_PERK_POINTS_AWARD;

	public PerkCfgData GetPerkById(string perkId) {
		foreach(PerkCfgData data in Inst.perks) {
			if(data.perkId == perkId)
				return data;
		}
		TPL.Error("no perk for perk id "+perkId, TPL.Topic.CLUBS);
		return null;
	}
}
