/*
 * Asset holding four arrays of reward configurations that share one id space, plus the lookups
 * over them. Inst resolves the asset from TripeaksGlobals, otherwise from any loaded RewardCfgDB,
 * and caches it once found. GetRewards collects matches from every array, while GetJsonObj and
 * RewardIdExists stop at the first match, searching base, quantity, collection, then random
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardCfgDB : ScriptableObject 
{
	public RewardBaseCfg[] rewardBases;
	public RewardQuantityCfg[] rewardQuantities;
	public RewardCollectionCfg[] rewardCollections;
	public RewardRandomCfg[] rewardRandoms;

	private static RewardCfgDB inst;

	public static RewardCfgDB Inst 
	{
		get {
			// Stays uncached while neither source yields an asset, so each access retries the
			// lookup.
			if (inst == null)
			{ 
				if (TripeaksGlobals.Inst != null)
				{
					inst = TripeaksGlobals.Inst.rewardCfg;
				}
				if (inst == null)
				{
					// When several assets are loaded, the first one returned is used.
					RewardCfgDB[] list = Resources.FindObjectsOfTypeAll<RewardCfgDB>();
					if (list != null && list.Length > 0)
					{
						inst = list[0];
					}
				}
			}
			return inst;
		}
	}

	public List<RewardItem> GetRewards(string rewardId)
	{
		// Every matching entry in every array contributes, so an id reused across arrays gives the
		// union of their rewards; no match gives an empty list, not null.
		List<RewardItem> rewards = new List<RewardItem>();
		foreach (RewardBaseCfg baseCfg in rewardBases)
		{
			if (baseCfg.id == rewardId)
			{
				rewards.Add(baseCfg.GetReward());
			}
		}
		foreach (RewardQuantityCfg quantityCfg in rewardQuantities)
		{
			if (quantityCfg.id == rewardId)
			{
				rewards.AddRange(quantityCfg.GetReward());
			}
		}
		foreach (RewardCollectionCfg collectionCfg in rewardCollections)
		{
			if (collectionCfg.id == rewardId)
			{
				List<RewardItem> collectionRewards = collectionCfg.GetRewards();
				rewards.AddRange(collectionRewards);
			}
		}
		foreach (RewardRandomCfg randomCfg in rewardRandoms)
		{
			if (randomCfg.id == rewardId)
			{
				List<RewardItem> randomRewards = randomCfg.GetRewards();
				rewards.AddRange(randomRewards);
			}
		}
		return rewards;
	}

	public object GetJsonObj(string rewardId)
	{
		// Returns the first match only, so a base entry shadows a later entry with the same id.
		foreach (RewardBaseCfg baseCfg in rewardBases)
		{
			if (baseCfg.id == rewardId)
			{
				return baseCfg.GetJsonObj();
			}
		}
		foreach (RewardQuantityCfg quantityCfg in rewardQuantities)
		{
			if (quantityCfg.id == rewardId)
			{
				return quantityCfg.GetJsonObj();
			}
		}
		foreach (RewardCollectionCfg collectionCfg in rewardCollections)
		{
			if (collectionCfg.id == rewardId)
			{
				return collectionCfg.GetJsonObj();
			}
		}
		foreach (RewardRandomCfg randomCfg in rewardRandoms)
		{
			if (randomCfg.id == rewardId)
			{
				return randomCfg.GetJsonObj();
			}
		}
		// Null means no array contains the id.
		return null;
	}

	public bool RewardIdExists(string rewardId)
	{
		foreach (RewardBaseCfg baseCfg in rewardBases)
		{
			if (baseCfg.id == rewardId)
			{
				return true;
			}
		}
		foreach (RewardQuantityCfg quantityCfg in rewardQuantities)
		{
			if (quantityCfg.id == rewardId)
			{
				return true;
			}
		}
		foreach (RewardCollectionCfg collectionCfg in rewardCollections)
		{
			if (collectionCfg.id == rewardId)
			{
				return true;
			}
		}
		foreach (RewardRandomCfg randomCfg in rewardRandoms)
		{
			if (randomCfg.id == rewardId)
			{
				return true;
			}
		}
		return false;
	}

	public static string GetListString(List<RewardItem> rewards)
	{
		// Example: a list holding one reward and one null gives that reward's ToString followed by
		// ",null"; an empty list gives an empty string, and a null list gives the text "null".
		if (rewards == null) return "null";
		int count = rewards.Count;
		string[] array = new string[count];
		for (int i = 0; i < count; i++)
		{
			string item = string.Empty;
			RewardItem reward = rewards[i];
			if (reward == null)
			{
				item = "null";
			}
			else
			{
				item = reward.ToString();
			}
			array[i] = item;
		}
		return string.Join(",", array);
	}
}
