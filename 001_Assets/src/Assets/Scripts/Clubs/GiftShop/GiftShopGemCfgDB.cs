/*
 * Holds the gift shop's gem exchange configs as an asset reached through TripeaksGlobals.
 * GetGemCfgById scans the array and returns the first entry with a matching id, or null when none
 * matches.
 */
using UnityEngine;

[System.Serializable]
public class GiftShopGemCfgDB : ScriptableObject {
	public GiftShopGemCfg[] gemCfgs;
	
	public static GiftShopGemCfgDB Inst {
		get {
			return TripeaksGlobals.Inst.giftShopGemCfgDB;
		}
	}
	
	public GiftShopGemCfg GetGemCfgById(string id){
		foreach (GiftShopGemCfg gemCfg in gemCfgs){
			if (gemCfg.id == id){
				return gemCfg;
			}
		}
		return null;
	}
}

[System.Serializable]
public class GiftShopGemCfg {
	public string id;
	public string title;
	public string iconId;
	public string iconUrl;
	public string rewardId;
	public int amount;
	public int cost;
	
	public Sprite GetIconById(){
		return null;
	}
}
