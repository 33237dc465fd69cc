/*
 * Serializable records give each shrine a coin cost, six weighted reward slots and icon and text
 * for five slots; the asset holds an array of them. Callers reach the active record through
 * GetCfgById with REWARD_CFG_ID. Reward ids are resolved to RewardItem lists by RewardCfgDB, and
 * slot 5 supplies the jackpot shown by GetJackpotAmount.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TreasureShrineCfg
{
	public string id;
	
	public int coinCost;
	
	public float chance_0;
	public float chance_1;
	public float chance_2;
	public float chance_3;
	public float chance_4;
	public float chance_5;
	
	public string reward_0;
	public string reward_1;
	public string reward_2;
	public string reward_3;
	public string reward_4;
	public string reward_5;
	
	public string icon_0;
	public string icon_1;
	public string icon_2;
	public string icon_3;
	public string icon_4;
	
	public string text_0;
	public string text_1;
	public string text_2;
	public string text_3;
	public string text_4;
	
	public List<RewardItem> GetRewards(string rewardId)
	{
		return RewardCfgDB.Inst.GetRewards(rewardId);
	}
	
	/// <summary>
	/// Returns the first item of the slot's reward list, or null when that list is null or empty.
	/// </summary>
	public RewardItem GetRewardItem(int rewardIndex)
	{
		string rewardId = GetRewardIdForIndex(rewardIndex);
		List<RewardItem> result = GetRewards(rewardId);
		if ( result != null &&
			result.Count > 0 )
		{
			return result[0];
		}
		
		return null;
	}
	
	/// <summary>
	/// Indices 0–5 map to reward_0..reward_5; any other index yields null.
	/// </summary>
	public string GetRewardIdForIndex(int	index)
	{
		switch (index)
		{
			case 0: return reward_0;
			case 1: return reward_1;
			case 2: return reward_2;
			case 3: return reward_3;
			case 4: return reward_4;
			case 5: return reward_5;
		}
		
		return null;
	}
	
	/// <summary>
	/// Icons and prize texts cover only indices 0–4, so index 5 returns null here and in
	/// GetPrizeTextForIndex.
	/// </summary>
	public string GetIconIdForIndex(int index)
	{
		switch (index)
		{
			case 0: return icon_0;
			case 1: return icon_1;
			case 2: return icon_2;
			case 3: return icon_3;
			case 4: return icon_4;
		}
		
		return null;
	}
	
	public string GetPrizeTextForIndex(int index)
	{
		switch (index)
		{
			case 0: return text_0;
			case 1: return text_1;
			case 2: return text_2;
			case 3: return text_3;
			case 4: return text_4;
		}
		
		return null;
	}
	
	/// <summary>
	/// Position i in the array matches reward slot i.
	/// </summary>
	public float[] GetChances()
	{
		return new float[]{chance_0, chance_1, chance_2, chance_3, chance_4, chance_5};
	}
}

public class TreasureShrineCfgDB : ScriptableObject
{
	public string REWARD_CFG_ID = "shrine-1";
	public bool TREASURE_SHRINE_ENABLED;
	public TreasureShrineCfg[] shrineCfgs;

	public TreasureShrineCfg GetCfgById(string id)
	{
		// Linear search: the first matching id wins, later duplicates are never reached, and no
		// match gives null.
		for ( int i = 0; i < shrineCfgs.Length; ++i )
		{
			if ( shrineCfgs[i].id == id )
			{
				return shrineCfgs[i];
			}
		}
		
		return null;
	}
	
	public int GetCoinCost()
	{
		TreasureShrineCfg cfg = GetCfgById(REWARD_CFG_ID);
		return cfg.coinCost;
	}
	
	/// <summary>
	/// A missing config gives an empty string, but a config whose jackpot reward list is null or
	/// empty gives null.
	/// </summary>
	public string GetJackpotAmount()
	{
		TreasureShrineCfg cfg = GetCfgById(REWARD_CFG_ID);
		if (cfg != null)
		{
			List<RewardItem> rItemList = cfg.GetRewards(cfg.reward_5);
			if ( rItemList != null &&
				rItemList.Count > 0)
			{
				return rItemList[0].DisplayText();
			}
			else
				return null;
		}
		else
			return string.Empty;
	}
	
	public int	AvailableMedallions
	{
		get
		{
			return StoreInventory.Inst.tsMedallionCount.Data;
		}
	}

	/// <summary>
	/// Read through TripeaksGlobals on every access, not cached here.
	/// </summary>
	public static TreasureShrineCfgDB Inst
	{
		get
		{
			return TripeaksGlobals.Inst.treasureShrineCgfDB;
		}
	}
}
