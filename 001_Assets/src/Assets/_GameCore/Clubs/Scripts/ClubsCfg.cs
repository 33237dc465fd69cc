/*
 * Club feature switches and tuning values kept as an asset, reached through Inst.
 */
using UnityEngine;

[System.Serializable]
public class ClubsCfg : ScriptableObject
{
	public bool CLUB_FEATURE_ON = true;
	public bool PERK_FEATURE_ON = false;
    public string[] activeBenefitIds;
    public bool defaultOpenMemberTray;
    public bool TOP_CLUBS_ON = false;
    
	public int costToCreateClub = 2000;
	public int levelRequiredToCreateClub = 9;
	public int levelRequiredToHaveClubFeature = 6;
	public int clubNameMinLength = 3;
	public int clubMottoMinLength = 3;
	public int chatMessageFetchSize = 25;

	public int minClubPointsPerGame = 5;
	public int kickLimit = 24;
	public int maxBoosterDuration = 60;
	public float maxBoosterEffect = 1;
	public int boosterBaseTime = 30;

	/// <summary>
	/// Returns null when TripeaksGlobals.Inst tests false, so callers must check the result before
	/// reading fields.
	/// </summary>
	public static ClubsCfg Inst
	{
		get
		{
			return TripeaksGlobals.Inst ? TripeaksGlobals.Inst.clubsCfg : null;
		}
	}
}
