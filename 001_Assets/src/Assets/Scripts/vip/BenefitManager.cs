/*
 * Collects the benefits of one BenefitType that apply to the player now, from two sources:
 * completed perks of the player's current club while its volcano has not erupted, and active VIP
 * benefits. Each source becomes a dictionary keyed by benefit id whose BenefitEffect values fill
 * either the perk or the VIP fields; CombineDict merges the two and GetBenefitEffectFromDict
 * flattens the result to an array. CheckTotalBenefits then folds that array into a single
 * BenefitEffect. Club data is read from cache only, values come from BenefitsDBCfg, and absent
 * results are returned as null rather than empty arrays.
 */
using System.Linq;
using System;
using UnityEngine;
using System.Collections.Generic;

public class BenefitManager
{
    private static BenefitManager inst;

    /// <summary>
    /// Lazily created shared instance.
    /// </summary>
    public static BenefitManager Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new BenefitManager();
            }
            return inst;
        }
    }

    /// <summary>
    /// Looks through both perks and vip and returns combine effect of both. It will also combine all duplicate benefits.
    /// So if you are looking at check your boosters, you want to use CheckTotalBenefits, which will combine the two booster effects.
    /// If you want the separate benefits without combining them, you want to use CheckBenefitsList.
    /// </summary>
    /// <param name="benefitType"></param>
    /// <returns></returns>
    public BenefitEffect CheckTotalBenefits(BenefitType benefitType)
    {
        BenefitEffect[] benefitsArr = CheckBenefitsList(benefitType);

        // No matching perk or VIP benefit yields null, not a neutral effect.
        if(benefitsArr == null || benefitsArr.Length == 0)
        {
            return null;
        }

        return CombineBenefitsWithSameType(benefitsArr);
    }

    /// <summary>
    /// Folds several effects into one: counts are summed and percentages combined by adding each
    /// offset from 1, e.g. 1.2 and 1.1 give 1.3, clamped at 0 after each step. Flags are OR'ed,
    /// strVal and benefitType come from the last element, and the id is each distinct id prefixed
    /// by "+", so ids a and b give "+a+b".
    /// </summary>
    public BenefitEffect CombineBenefitsWithSameType(BenefitEffect[] effects)
    {
        if (effects == null || effects.Length == 0)
        {
            return null;
        }

        BenefitEffect effect = new BenefitEffect();
        // Both multipliers start at the neutral 1 so the offsets can be added onto them.
        effect.perkPercVal = 1;
        effect.vipPercVal = 1;

        List<string> ids = new List<string>();

        foreach (BenefitEffect bonus in effects)
        {
            if (bonus.isClubBenefit)
            {
                effect.isClubBenefit = true;
            }
            if (bonus.isVIPBenefit)
            {
                effect.isVIPBenefit = true;
            }

            if (!ids.Contains(bonus.benefitId))
            {
                ids.Add(bonus.benefitId);
            }

            effect.strVal = bonus.strVal;
            effect.benefitType = bonus.benefitType;

            effect.perkCountVal += bonus.perkCountVal;
            // we combine them the two percentage boosts by getting percenatge from 1.XXXXX -> X
            effect.perkPercVal += (bonus.perkPercVal - 1);
            effect.perkPercVal = Mathf.Max(0, effect.perkPercVal);

            effect.vipCountVal += bonus.vipCountVal;
            // we combine them the two percentage boosts by getting percenatge from 1.XXXXX -> X
            effect.vipPercVal += (bonus.vipPercVal - 1);
            effect.vipPercVal = Mathf.Max(0, effect.vipPercVal);
        }

        if (ids.Count == 0)
        {
            return null;
        }

        foreach (string s in ids)
        {
            effect.benefitId += "+" + s;
        }
        effect.benefitId.Remove(0);

        return effect;
    }

    /// <summary>
    /// Builds per-id effects for one type: perk benefits from every completed perk when the player
    /// is eligible, then VIP benefits, merging ids present in both through CombineDict. VIP
    /// benefits are read whether or not perks apply.
    /// </summary>
    public BenefitEffect[] CheckBenefitsList(BenefitType benefitType)
    {
        Dictionary<string, BenefitEffect> perkBenefit = null;
        Dictionary<string, BenefitEffect> vipBenefit = null;

        // IsPerkEligible(false) ensures a non-null perk model for the player's own club, which the
        // loop below reads without a null check.
        if (IsPerkEligible(false))
        {
            ClubPerksModel perk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
            foreach (PerkModel perkModel in perk.perksInfo)
            {
                if (perkModel.IsComplete)
                {
                    PerkCfgData perkCfgData = perkModel.GetCfg();
                    foreach (string id in perkCfgData.benefitIds)
                    {
                        BenefitCfg benefitCfg = BenefitsDBCfg.Inst.GetBenefitCfgById(id);
                        if (benefitCfg != null && benefitCfg.benefitType == benefitType)
                        {
                            if (perkBenefit == null)
                            {
                                perkBenefit = new Dictionary<string, BenefitEffect>();
                            }

                            // One benefit id can come from several completed perks; a repeat adds
                            // to the existing entry instead of making a second one.
                            if (perkBenefit.ContainsKey(id))
                            {
                                perkBenefit[id].perkCountVal += benefitCfg.countVal;
                                perkBenefit[id].perkPercVal += (benefitCfg.percVal - 1);
                                perkBenefit[id].perkPercVal = Mathf.Max(0, perkBenefit[id].percVal);
                                perkBenefit[id].isClubBenefit = true;
                                continue;
                            }
                            else
                            {
                                BenefitEffect benefit = new BenefitEffect();
                                benefit.benefitId = id;
                                benefit.benefitType = benefitType;
                                benefit.perkCountVal = benefitCfg.countVal;
                                // A percVal of 0 in config means no percentage part and is stored
                                // as the neutral multiplier 1.
                                benefit.perkPercVal = (benefitCfg.percVal != 0) ? benefitCfg.percVal : 1;
                                benefit.strVal = benefitCfg.strVal;
                                benefit.isClubBenefit = true;
                                perkBenefit.Add(id, benefit);
                            }
                        }
                    }
                }
            }
        }

        vipBenefit = GetAllVIPBenefitsByType(benefitType);

        // no perks or vip benefits
        if(vipBenefit == null && perkBenefit == null)
        {
            return null;
        }

        // With matches in only one source, that dictionary is flattened directly and no merge
        // happens.
        if (vipBenefit != null && perkBenefit == null)
        {
            return GetBenefitEffectFromDict(vipBenefit);
        }
        else if (perkBenefit != null && vipBenefit == null)
        {
            return GetBenefitEffectFromDict(perkBenefit);
        }

        return GetBenefitEffectFromDict(CombineDict(vipBenefit, perkBenefit));
    }

    /// <summary>
    /// Same flattening as CheckBenefitsList but over basic VIP benefits only, with no perk part.
    /// </summary>
    public BenefitEffect[] CheckBasicVIPBenefitsList(BenefitType benefitType)
    {
        Dictionary<string, BenefitEffect> vipBenefit = GetBasicVIPBenefitsByType(benefitType);

        if (vipBenefit == null || vipBenefit.Count == 0)
        {
            return null;
        }

        return GetBenefitEffectFromDict(vipBenefit);
    }

    /// <summary>
    /// checkActive false widens the list to premium benefits that are not active.
    /// </summary>
    public BenefitEffect[] CheckPremiumVIPBenefitsList(BenefitType benefitType, bool checkActive = true)
    {
        Dictionary<string, BenefitEffect> vipBenefit = GetPremiumVIPBenefitsByType(benefitType, checkActive);

        if (vipBenefit == null || vipBenefit.Count == 0)
        {
            return null;
        }

        return GetBenefitEffectFromDict(vipBenefit);
    }

    /// <summary>
    /// Merges by benefit id: an id in both gets a new effect with summed counts, added percentage
    /// offsets (1.2 and 1.1 give 1.3, floored at 0) and OR'ed flags; an id in one dictionary only
    /// is added as that same object, not a copy. The unused side of each effect is count 0 and
    /// multiplier 1, so it adds nothing.
    /// </summary>
    Dictionary<string, BenefitEffect> CombineDict(Dictionary<string, BenefitEffect> dict1, Dictionary<string, BenefitEffect> dict2)
    {
        Dictionary<string, BenefitEffect> combineDict = new Dictionary<string, BenefitEffect>();
        foreach (string s in dict1.Keys)
        {
            if (dict2.ContainsKey(s))
            {
                BenefitEffect effect = new BenefitEffect();
                effect.isClubBenefit = (dict1[s].isClubBenefit || dict2[s].isClubBenefit);
                effect.isVIPBenefit = (dict1[s].isVIPBenefit || dict2[s].isVIPBenefit);
                effect.benefitId = s;
                effect.strVal = dict1[s].strVal;
                effect.benefitType = dict1[s].benefitType;

                effect.perkPercVal = 1;
                effect.perkCountVal = dict1[s].perkCountVal + dict2[s].perkCountVal;

                // we combine them the two percentage boosts by getting percenatge from 1.XXXXX -> X
                effect.perkPercVal += (dict1[s].perkPercVal - 1) + (dict2[s].perkPercVal - 1);
                effect.perkPercVal = Mathf.Max(0, effect.perkPercVal);

                effect.vipPercVal = 1;
                effect.vipCountVal = dict1[s].vipCountVal + dict2[s].vipCountVal;

                // we combine them the two percentage boosts by getting percenatge from 1.XXXXX -> X
                effect.vipPercVal += (dict1[s].vipPercVal - 1) + (dict2[s].vipPercVal - 1);
                effect.vipPercVal = Mathf.Max(0, effect.vipPercVal);

                combineDict.Add(s, effect);
            }
            else
            {
                combineDict.Add(s, dict1[s]);
            }
        }
        foreach (string s in dict2.Keys)
        {
            if (!combineDict.ContainsKey(s))
            {
                combineDict.Add(s, dict2[s]);
            }
        }

        return combineDict;
    }

    /// <summary>
    /// Returns the club's always-on benefits of every type from ClubsCfg.activeBenefitIds, needing
    /// club membership and no erupted volcano but not a perk model; blank ids and ids missing from
    /// BenefitsDBCfg are skipped, and null comes back when none remain.
    /// </summary>
    public BenefitEffect[] CheckDailyClubAlwaysOnBenefits()
    {
        if (!IsPerkEligible(true))
        {
            return null;
        }

        Dictionary<string, BenefitEffect> clubBenefits = new Dictionary<string, BenefitEffect>();
        foreach (string benefitId in ClubsCfg.Inst.activeBenefitIds)
        {
            if (string.IsNullOrEmpty(benefitId))
            {
                continue;
            }

            BenefitCfg benefitCfg = BenefitsDBCfg.Inst.GetBenefitCfgById(benefitId);
            if (benefitCfg != null)
            {
                if (clubBenefits.ContainsKey(benefitId))
                {
                    clubBenefits[benefitId].perkCountVal += benefitCfg.countVal;
                    clubBenefits[benefitId].perkPercVal += (benefitCfg.percVal - 1);
                    clubBenefits[benefitId].perkPercVal = Mathf.Max(0, clubBenefits[benefitId].percVal);
                    continue;
                }

                BenefitEffect benefit = new BenefitEffect();
                benefit.benefitId = benefitId;
                benefit.benefitType = benefitCfg.benefitType;
                benefit.perkCountVal = benefitCfg.countVal;
                benefit.perkPercVal = (benefitCfg.percVal != 0) ? benefitCfg.percVal : 1;
                benefit.strVal = benefitCfg.strVal;
                benefit.isClubBenefit = true;

                clubBenefits.Add(benefitId, benefit);
            }
        }
        if (clubBenefits.Count > 0)
        {
            BenefitEffect[] clubBenefitArr = new BenefitEffect[clubBenefits.Count];
            int i = 0;
            foreach (string key in clubBenefits.Keys)
            {
                clubBenefitArr[i] = clubBenefits[key];
                ++i;
            }
            return clubBenefitArr;
        }


        return null;
    }

    /// <summary>
    /// Requires a cached club id, so an empty id means the player is not in a club. Unless
    /// isIgnoreEvent is set, the cached perk model must exist and belong to that club; an erupted
    /// volcano disqualifies in both cases, while a missing perk model does not when events are
    /// ignored.
    /// </summary>
    bool IsPerkEligible(bool isIgnoreEvent = false)
    {
        string inClubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if (string.IsNullOrEmpty(inClubId))
        {
            return false;
        }

        ClubPerksModel perk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        if (isIgnoreEvent == false)
        {
            if (perk == null)
            {
                return false;
            }

            if (inClubId != perk.clubId)
            {
                return false;
            }
        }

        // don't apply perk benefits when it's expired (voclano erupted)
        if (perk != null && perk.IsVolcanoErupted())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The VIP sources return null when the controller is missing, VIP is unavailable or no benefit
    /// id is active; this one takes all active ids, the basic and premium variants narrower lists.
    /// </summary>
    Dictionary<string, BenefitEffect> GetAllVIPBenefitsByType(BenefitType benefitType)
    {
        if (VIPMainController.Inst == null || !VIPManager.IsVIPAvailable())
        {
            return null;
        }

        List<string> vipBenefits = VIPMainController.Inst.GetAllActiveBenefits();

        if (vipBenefits == null || vipBenefits.Count == 0)
        {
            return null;
        }

        return GetVIPBenefitsDict(benefitType, vipBenefits.ToArray());
    }

    Dictionary<string, BenefitEffect> GetBasicVIPBenefitsByType(BenefitType benefitType)
    {
        if (VIPMainController.Inst == null || !VIPManager.IsVIPAvailable())
        {
            return null;
        }

        List<string> vipBenefits = VIPMainController.Inst.GetBasicActiveBenefits();

        if (vipBenefits == null || vipBenefits.Count == 0)
        {
            return null;
        }

        return GetVIPBenefitsDict(benefitType, vipBenefits.ToArray());
    }

    Dictionary<string, BenefitEffect> GetPremiumVIPBenefitsByType(BenefitType benefitType, bool checkActive=true)
    {
        if (VIPMainController.Inst == null || !VIPManager.IsVIPAvailable())
        {
            return null;
        }

        List<string> vipBenefits = null;

        if (checkActive)
        {
            vipBenefits = VIPMainController.Inst.GetPremiumActiveBenefits();
        }
        else
        {
            vipBenefits = VIPMainController.Inst.GetPremiumBenefitsIncludeInactive();
        }
        if (vipBenefits == null || vipBenefits.Count == 0)
        {
            return null;
        }

        return GetVIPBenefitsDict(benefitType, vipBenefits.ToArray());
    }

    /// <summary>
    /// As in the perk loop, repeated ids add into one entry; only ids whose config matches
    /// benefitType are kept, and an empty result is returned as null.
    /// </summary>
    Dictionary<string, BenefitEffect> GetVIPBenefitsDict(BenefitType benefitType, string[] benefitIds)
    {
        Dictionary<string, BenefitEffect> vipBenefit = new Dictionary<string, BenefitEffect>();

        if (benefitIds != null)
        {
            foreach (string id in benefitIds)
            {
                BenefitCfg benefitCfg = BenefitsDBCfg.Inst.GetBenefitCfgById(id);
                if (benefitCfg != null && benefitCfg.benefitType == benefitType)
                {
                    if (vipBenefit.ContainsKey(id))
                    {
                        vipBenefit[id].vipCountVal += benefitCfg.countVal;
                        vipBenefit[id].vipPercVal += (benefitCfg.percVal - 1);
                        vipBenefit[id].vipPercVal = Mathf.Max(0, vipBenefit[id].percVal);
                        vipBenefit[id].isVIPBenefit = true;
                        continue;
                    }

                    BenefitEffect benefit = new BenefitEffect();
                    benefit.benefitId = id;
                    benefit.benefitType = benefitType;
                    benefit.vipCountVal = benefitCfg.countVal;
                    benefit.vipPercVal = (benefitCfg.percVal != 0) ? benefitCfg.percVal : 1;
                    benefit.strVal = benefitCfg.strVal;
                    benefit.isVIPBenefit = true;
                    vipBenefit.Add(id, benefit);
                }
            }
        }

        if (vipBenefit != null && vipBenefit.Count > 0)
        {
            return vipBenefit;
        }

        return null;
    }

    /// <summary>
    /// Copies the values in the dictionary's enumeration order; null or empty input gives null.
    /// </summary>
    BenefitEffect[] GetBenefitEffectFromDict(Dictionary<string, BenefitEffect> benefitDict)
    {
        if (benefitDict != null && benefitDict.Count > 0)
        {
            BenefitEffect[] benefitBonusArr = new BenefitEffect[benefitDict.Count];
            int i = 0;
            foreach (string key in benefitDict.Keys)
            {
                benefitBonusArr[i] = benefitDict[key];
                ++i;
            }
            return benefitBonusArr;
        }

        return null;
    }
}
