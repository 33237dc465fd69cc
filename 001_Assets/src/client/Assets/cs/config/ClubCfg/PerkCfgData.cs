/*
 * Serialized settings for one perk: speed, difficulty tier, a cap, gift box and benefit ids, and
 * optional description and icon overrides.
 */
using UnityEngine;

[System.Serializable]
public class PerkCfgData {
	public string perkId;
	public float speedModifier;
	/*
	 * Slow = 0,
	 * Medium = 1,
	 * Fast = 2
	 * */
	public int difficulty;

	//Mvp number
	public float max;

	public string giftboxId;
	
	public string[] benefitIds;

	public string overrideDesc;
	public string overrideIcon;

}
