/*
 * Defines the configured form of a benefit (BenefitCfg) and the computed, possibly combined form
 * used at runtime (BenefitEffect). Percentage values are multipliers around 1, so 1.25 means +25%
 * and 0.8 means -20%, while counts are flat amounts. BenefitEffect keeps club perk and VIP parts
 * apart and merges them only when percVal or countVal is read.
 */
using System.Linq;
using System;
using UnityEngine;

[Serializable]
public class BenefitCfg : IEquatable<BenefitCfg>
{
    public string benefitId;
    public BenefitType benefitType;
    public string desc;

    public string strVal;
    public float percVal;
    public int countVal;

    public bool isClubBenefit = false;
    public bool isVIPBenefit = false;

    /// <summary>
    /// Picks the number for {0} in the translated text: the distance of percVal from 1 times 100
    /// when percVal is set (1.25 gives 25, 0.8 gives 20), else countVal; a result of 0, as with
    /// percVal exactly 1, returns the text unformatted.
    /// </summary>
    public string GetDescription()
    {
        string zhDesc = Text.Inst.TranslateIfContains(desc);
        int displayVal = 0;

        if (percVal != 0)
        {
            if (percVal > 1)
            {
                displayVal = Convert.ToInt32((percVal - 1) * 100);
            }
            else if (percVal < 1)
            {
                displayVal = Convert.ToInt32((1 - percVal) * 100);
            }
        }
        else if (countVal > 0)
        {
            displayVal = countVal;
        }

        if (displayVal != 0)
        {
            string displayStr = displayVal.ToString();
            return string.Format(zhDesc, displayStr);
        }

        return zhDesc;
    }

    /// <summary>
    /// Compares only type and values; benefitId, desc and the club and VIP flags are ignored.
    /// </summary>
    public bool Equals(BenefitCfg other)
    {
        if (benefitType != other.benefitType ||
            countVal != other.countVal ||
            percVal != other.percVal ||
            strVal != other.strVal) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Scales countVal by a positive percVal and truncates, e.g. 3 × 1.5 = 4.5 gives 4.
    /// </summary>
    public int GetMultipliedAmount()
    {
        float result = 0;
        if(percVal > 0)
        {
            result = countVal * percVal;
        }
        else
        {
            result = countVal;
        }

        return ((int)result);
    }
}

public class BenefitEffect
{
    public float perkPercVal = 1;
    public float vipPercVal = 1;

    /// <summary>
    /// Adds each active source's offset from 1, e.g. VIP 1.2 and perk 1.1 give 1.3, floored at 0;
    /// with neither flag set it stays 1.
    /// </summary>
    public float percVal
    {
        get
        {
            float effectPerc = 1;
            if (isVIPBenefit)
            {
                effectPerc += vipPercVal - 1;
            }
            if (isClubBenefit)
            {
                effectPerc += perkPercVal - 1;
            }
            effectPerc = Mathf.Max(0, effectPerc);
            return effectPerc;
        }
    }

    public int countVal
    {
        get
        {
            int effectAmount = 0;
            if (isVIPBenefit)
            {
                effectAmount += vipCountVal;
            }
            if (isClubBenefit)
            {
                effectAmount += perkCountVal;
            }
            return effectAmount;
        }
    }

    public string benefitId;
    public BenefitType benefitType;
    public string strVal;

    public bool isClubBenefit = false;
    public int perkCountVal;

    public bool isVIPBenefit = false;
    public int vipCountVal;

    public int GetMultipliedAmount()
    {
        float result = 0;
        if (percVal > 0)
        {
            result = countVal * percVal;
        }
        else
        {
            result = countVal;
        }

        return ((int)result);
    }
}
