using UnityEngine;

/// <summary>
/// The red star booster offer: while it runs (rsbDuration minutes) a won level's stars count rsbMultiplier times.
/// </summary>
public class RedStarBoosterConfig : ScriptableObject
{
	public bool rsbEnabled = false;
	public int rsbMultiplier = 2;
	public int rsbDuration = 60;
	public string rsbProductId;
	public int cents;

	public static RedStarBoosterConfig Inst
	{
		get
		{
			return TripeaksGlobals.Inst.redstarCfg;
		}
	}
}
