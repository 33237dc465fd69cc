/*
 * Configuration entry for one reward type and optional subtype, looked up by id; it yields a
 * reward of amount 1 and a JSON dictionary that leaves out an empty subtype.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RewardBaseCfg
{
	public string id;
	public RewardType rewardType;
	public string rewardSubtype;

	public RewardItem GetReward()
	{
		RewardItem reward = new RewardItem();
		reward.rewardType = this.rewardType;
		reward.rewardSubtype = this.rewardSubtype;
		reward.amount = 1;
		return reward;
	}

	public void Validate()
	{
		// Only warns; the entry with an empty id stays in place.
		if (string.IsNullOrEmpty(id))
		{
			Debug.LogWarning("RewardBase has an entry with empty id");
		}
	}

	public Dictionary<string, object> GetJsonObj()
	{
		Dictionary<string, object> o = new Dictionary<string, object>();
		o["id"] = id;
		o["rewardType"] = rewardType.ToString();
		if (!string.IsNullOrEmpty(rewardSubtype))
		{
			o["rewardSubtype"] = rewardSubtype;
		}
		return o;
	}
}
