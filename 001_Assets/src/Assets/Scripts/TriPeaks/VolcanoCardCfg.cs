using UnityEngine;

/// <summary>
/// The volcano card feature: whether a level deals the volcano cards, and the product that sells them.
/// </summary>
public class VolcanoCardCfg : ScriptableObject
{
	public bool volcanoCardEnabled = false;
	public string productId;

	public static VolcanoCardCfg Inst
	{
		get
		{
			return TripeaksGlobals.Inst.volcanoCardCfg;
		}
	}

	public bool IsVolcanoCardEnabled()
	{
		return volcanoCardEnabled;
	}
}
