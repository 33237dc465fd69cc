using System;
using UnityEngine;

/// <summary>
/// The game-wide dynamic balancing: the tiki card tiers a level deals after so many fails (per island level range),
/// and the tiers the bought extra cards follow after so many buys.
/// </summary>
public class DynamicBalancing : ScriptableObject
{
	public DynamicBalancingIsland[] islands;

	public DynamicBalancingTier[] buyMoreCardTiers;
}

[Serializable]
public class DynamicBalancingIsland
{
	public int trackId;

	public int minLevel;

	public int maxLevel;

	// stock cards added to (or taken from) the level's stock
	public int stockDelta;

	public DynamicBalancingTier[] dynamicBalancingTiers;
}
