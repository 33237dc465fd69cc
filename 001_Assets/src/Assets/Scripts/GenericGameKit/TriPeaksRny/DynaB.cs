using UnityEngine;

/// <summary>
/// The log of the dynamic balancing: which tiki card limits a deal chose.
/// </summary>
public static class DynaB
{
	public static void Log(string message)
	{
		Debug.Log("[DynaB] " + message);
	}
}
