/*
 * Holds the configured benefit table as a Unity ScriptableObject reached through TripeaksGlobals,
 * with a linear lookup by id.
 */
using System;
using UnityEngine;

[Serializable]
public class BenefitsDBCfg : ScriptableObject
{
    public BenefitCfg[] benefits;

    #region static Accessors
    public static BenefitsDBCfg Inst
    {
        get
        {
            return TripeaksGlobals.Inst.benefitsDBCfg;
        }
    }
    #endregion

    /// <summary>
    /// Returns the first entry whose id matches, or null when none does.
    /// </summary>
    public BenefitCfg GetBenefitCfgById(string benefitId)
    {
        foreach (BenefitCfg benefit in benefits)
        {
            if(benefit.benefitId == benefitId)
            {
                return benefit;
            }
        }

        return null;
    }
}
