/*
 * Holds the VIP configuration assets: entry seeding bands, FAQ entries, and the level-up table
 * with its passes. Each database's Inst reads its asset from TripeaksGlobals.Inst. The level-up
 * database answers lookups by VIP level number by scanning vipLevels in order. It resolves passes
 * in two steps: a level's accessTickets give a product id and price, and the VIPPasses entry with
 * the matching trimmed ticketId gives the duration in minutes. Depending on the method, a miss
 * returns null, 0, -1 or an empty list, so callers must check the result.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// VIP enters seedings cfg db.
/// </summary>
[Serializable]
public class VIPEntrySeedingsCfgDB : ScriptableObject {

	public KahunaSeeding[] seedings;

	public static VIPEntrySeedingsCfgDB Inst{
		get { return TripeaksGlobals.Inst.vipEntrySeedingsCfg; }
	}

	/// <summary>
	/// Returns the levelIncrement of the first seeding, in array order, whose band holds spendCap.
	/// The lower limit is inclusive, and so is the upper one unless ignoreUpperCap is set.
	/// Overlapping bands resolve to the earlier entry: with [0,10]→1 then [10, uncapped]→2, a cap
	/// of 10 returns 1. No match returns 0.
	/// </summary>
	public int GetLevelIncrementForSeedingCap(float spendCap){
		foreach (KahunaSeeding seeding in seedings) {
			if(spendCap >= seeding.lowerLimitSpendCap){
				if(seeding.ignoreUpperCap || (!seeding.ignoreUpperCap && spendCap <= seeding.upperLimitSpendCap)){
					return seeding.levelIncrement;
				}
			}
		}

		return 0;
	}


}


/// <summary>
/// One spend band read by GetLevelIncrementForSeedingCap.
/// </summary>
[Serializable]
public class KahunaSeeding{
	public float lowerLimitSpendCap;
	public float upperLimitSpendCap;
	public bool ignoreUpperCap;
	public int levelIncrement;
}


/// <summary>
/// vip frequently asked question cfgs.
/// </summary>
[Serializable]
public class VIPFaqCfgDB : ScriptableObject {

	public VIPFaq[] vipFaqs;

	public static VIPFaqCfgDB Inst{
		get { return TripeaksGlobals.Inst.vipFaqCfg; }
	}

}

[Serializable]
public class VIPFaq{
	public string faqId;
	public string questionId;
	public string answerId;
}

/// <summary>
/// vip levelup cfg db.
/// </summary>
[Serializable]
public class VIPLevelupCfgDB : ScriptableObject {

	public bool VIP_FEATURE_ON = true;
	private bool vipFeatureOn;

	private bool vipOn;
	public bool VIP_ON;

	public bool SNEAK_PREVIEW_ON;

	/// <summary>
	/// Equals vipLevels.Length; VIPSyncNamespace.AddToVIPLevel uses this count as the highest level
	/// a player may reach.
	/// </summary>
	public int MAX_VIP_LEVELS {
		get { 
			if(vipLevels.Length>0)
				return vipLevels.Length;
			else
				return 0;
		} 
	}

	public int MIN_LEVEL_FOR_ACTIVATION = 4;
	public int ALOHA_FTUE_COOLDOWN = 1440; //param in mins
	public int TIMEROFF_FTUE_COOLDOWN = 1; //param in mins

	public double DEFAULT_VIP_ACTIVATION_TIME = 4320f; //param in mins, 3days

	public VIPLevelupCfg[] vipLevels;

	public VIPPasses[] vipPasses;

	public int FTUE_LEVELTWO_REWARD = 300;
	public int FTUE_LEVELFOUR_REWARD = 1500;

	/// <summary>
	/// Returns null instead of throwing while TripeaksGlobals.Inst is unavailable, so callers must
	/// null-check.
	/// </summary>
	public static VIPLevelupCfgDB Inst{
		get { 
			if (!TripeaksGlobals.Inst)
				return null; 
			return TripeaksGlobals.Inst.vipLevelUpCfg; 
		}
	}

	/// <summary>
	/// Returns the first entry whose vipLevelNo equals levelno, skipping null slots; the array
	/// index is not the level number.
	/// </summary>
	public VIPLevelupCfg GetVIPCfgForLevel(int levelno) {
		if (vipLevels.Length > 0) {
			foreach(VIPLevelupCfg cfg in vipLevels) {
				if(cfg!=null && cfg.vipLevelNo == levelno)
					return cfg;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps only the benefit ids that BenefitsDBCfg can resolve, in config order. If
	/// BenefitsDBCfg.Inst is null, every id is dropped and the list comes back empty.
	/// </summary>
	public List<string> GetBasicBenefitsForLevel(int levelno) {
		VIPLevelupCfg levelCfg = GetVIPCfgForLevel (levelno);
		List<string> basicList = new List<string> ();
		if (levelCfg != null) {
			if (levelCfg.basicLevelBenefits != null) {
				BenefitsDBCfg benCfgDB = BenefitsDBCfg.Inst;
				foreach (string ben in levelCfg.basicLevelBenefits) {
					BenefitCfg benCfg = null;
					if(benCfgDB != null){
						benCfg = benCfgDB.GetBenefitCfgById(ben);
					}
					if (benCfg != null){
						basicList.Add(ben);								
					}
				}
			}
		}
		return basicList;
	}

	/// <summary>
	/// Filters the same way as the basic list, reading premuimLevelBenefits instead.
	/// </summary>
	public List<string> GetPremiumBenefitsForLevel(int levelno) {
		VIPLevelupCfg levelCfg = GetVIPCfgForLevel (levelno);
		List<string> premiumList = new List<string> ();
		if (levelCfg != null) {
			BenefitsDBCfg benCfgDB = BenefitsDBCfg.Inst;
			if (levelCfg.premuimLevelBenefits != null) {
				foreach (string ben in levelCfg.premuimLevelBenefits) {
					BenefitCfg benCfg = null;
					if(benCfgDB!=null){
						benCfg = benCfgDB.GetBenefitCfgById(ben);
					}
					if(benCfg != null)
						premiumList.Add(ben);					
				}
			}
		}
		return premiumList;
	}


	/// <summary>
	/// Returns -1 for any level number that has no config, not only for numbers past the top.
	/// </summary>
	public int GetCurrentVIPLevelUpTarget(int level) {
		VIPLevelupCfg levelCfg = GetVIPCfgForLevel (level);
		if (levelCfg != null) {
			return levelCfg.levelUpgradeTarget;
		}
		return -1; //this is max VIP level
	}

	public int GetCurrentVIPLevelUpDelta(int level) {
		// Works like GetCurrentVIPLevelUpTarget but reads levelUpDelta.
		VIPLevelupCfg levelCfg = GetVIPCfgForLevel (level);
		if (levelCfg != null) {
			return levelCfg.levelUpDelta;
		}
		return -1; //this is max VIP level
	}

	/// <summary>
	/// Copies accessTickets into a new list, so callers can change it without touching the asset;
	/// returns null when the level is missing.
	/// </summary>
	public List<VIPAccessPass> GetVIPAccessPassesForLevel(int levelno) {
		foreach (VIPLevelupCfg cfg in vipLevels) {
			if(cfg!=null && cfg.vipLevelNo == levelno){
				return new List<VIPAccessPass>(cfg.accessTickets);
			}
		}
		return null;
	}
		
	/// <summary>
	/// Both ticket ids have surrounding whitespace trimmed before the comparison.
	/// </summary>
	public VIPPasses GetVIPPassDurationData(VIPAccessPass passData) {
		if (vipPasses.Length > 0 && passData!=null) {
			foreach(VIPPasses cfg in vipPasses){
				if(cfg!=null)
					if(passData.ticketId.Trim().Equals(cfg.ticketId.Trim())){
						return cfg;
					}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null for an empty passId and skips entries with an empty ticketId.
	/// </summary>
	public VIPPasses GetVIPPassById(string passId) {
		if (vipPasses.Length > 0 && !string.IsNullOrEmpty (passId)) {
			foreach(VIPPasses cfg in vipPasses){
				if(cfg!=null && !string.IsNullOrEmpty(cfg.ticketId) && cfg.ticketId.Trim().Equals(passId.Trim())){
					return cfg;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the level's first access pass whose productId is a substring of fullProductId, so a
	/// store id with extra prefix or suffix still matches, then maps that pass to its duration
	/// entry.
	/// </summary>
	public VIPPasses GetPassDataFromProductId(int levelno, string fullProductId) {
		if (levelno > 0 && !string.IsNullOrEmpty (fullProductId)) {
			List<VIPAccessPass> passes = GetVIPAccessPassesForLevel(levelno);
			if(passes!=null){
				foreach(VIPAccessPass pass in passes){
					if(!string.IsNullOrEmpty(pass.productId) && fullProductId.Contains(pass.productId)){
						return GetVIPPassDurationData(pass);
					}
				}
			}
		}
		return null;
		
	}

	/// <summary>
	/// Turns the matching pass's dollar price into cents, e.g. "$4.99" → 4.99 × 100 → 499.
	/// </summary>
	public int GetCentsFromProductId(int levelno, string fullProductId) {
		if (levelno > 0 && !string.IsNullOrEmpty (fullProductId)) {
			List<VIPAccessPass> passes = GetVIPAccessPassesForLevel(levelno);
			if(passes!=null){
				foreach(VIPAccessPass pass in passes){
					if(!string.IsNullOrEmpty(pass.productId) && fullProductId.Contains(pass.productId) && !string.IsNullOrEmpty(pass.productPrice)){
						string priceStr = string.Empty;
						// The first character is stripped only when the price contains "$";
						// otherwise priceStr stays empty, TryParse fails and the method returns
						// -1.
						if(pass.productPrice.Contains("$")){
							priceStr = pass.productPrice.Substring(1);
						}

						decimal priceDecimalVal = 0;
						if(decimal.TryParse(priceStr, out priceDecimalVal)){
							decimal priceVal = priceDecimalVal * 100;
							return System.Convert.ToInt32(priceVal);
						} else {
							Debug.LogError("Could not convert price string: " + priceStr + " to decimal");
							return -1;
						}
					}
				}
			}
		}
		// Reached when levelno is not positive, the id is empty, or no pass with a price matches.
		Debug.LogError("No pass found for: " + levelno + " and fullprodid: " + fullProductId);
		return -1;
	}

	public string GetPriceInStringFromProductId(int levelno, string fullProductId) {
		if (levelno > 0 && !string.IsNullOrEmpty (fullProductId)) {
			List<VIPAccessPass> passes = GetVIPAccessPassesForLevel(levelno);
			if(passes!=null){
				foreach(VIPAccessPass pass in passes){
					if(!string.IsNullOrEmpty(pass.productId) && fullProductId.Contains(pass.productId) && !string.IsNullOrEmpty(pass.productPrice)){
						return pass.productPrice;
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Gives whole days of the level's badge pass, rounded down: 4320 minutes / 1440 gives 3, and
	/// 2000 gives 1.
	/// </summary>
	public int GetDurationInDaysForPassBadge(int levelno) {
		VIPLevelupCfg cfg = GetVIPCfgForLevel (levelno);
		if (cfg != null) {
			string passBadge = cfg.levelBadgePass;
			if (!string.IsNullOrEmpty(passBadge)) {
				VIPPasses pass = GetVIPPassById(passBadge);
				if(pass!=null){
					double duration = pass.duration;
					return (int)(duration/(24*60));
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the first pass found in array order with that duration, or null.
	/// </summary>
	public VIPPasses Get1DayPass() {
		foreach (VIPPasses pass in vipPasses) {
			if(pass.duration == 1440) //1 days == 1 day * 24 hrs * 60 mins
				return pass;
		}
		return null;
	}

}

/// <summary>
/// levelup cfg data.
/// </summary>
[Serializable]
public class VIPLevelupCfg {
	
	public string vipLevelId;
	public int vipLevelNo;
	public int levelUpgradeTarget;
	public int levelUpDelta;

	public string[] basicLevelBenefits;
	public string[] premuimLevelBenefits;

	public VIPAccessPass[] accessTickets;

	/// <summary>
	/// A ticketId that GetDurationInDaysForPassBadge looks up in vipPasses.
	/// </summary>
	public string levelBadgePass;
}

[Serializable]
public class VIPPasses {

	public string ticketId;
	public double duration; //param in mins
	public string desc;
}


[Serializable]
public class VIPAccessPass {
	
	/// <summary>
	/// Compared with VIPPasses.ticketId after trimming.
	/// </summary>
	public string ticketId;
	public bool isBenefitType;
	public int cost;

	/// <summary>
	/// Matched as a substring of the full store product id.
	/// </summary>
	public string productId;
	/// <summary>
	/// Display price; GetCentsFromProductId parses it only when it contains "$".
	/// </summary>
	public string productPrice;

	public VIPAccessPass(string tickId, bool isBenefitType, int cost = 0, string prodId = null, string productPrice = null) {
		this.ticketId = tickId;
		this.isBenefitType = isBenefitType;
		this.cost = cost;

		this.productId = prodId;
		this.productPrice = productPrice;

	}

    public VIPAccessPass()
    {
    }
}
