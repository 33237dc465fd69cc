/*
 * Works out token prices and turns them into rounded display values. GetSmartCost grows an entry
 * cost linearly with the action count. GetSmartCostFromControlPoints adds a configured tax on the
 * player's coins above a start point, and never returns less than the base cost. Both pass their
 * raw value through ConvertToSmartPrice, which keeps two leading digits and then rounds to
 * thousands, millions or billions. AbbreviatePrice formats a value with a K, M or B suffix using
 * the same thresholds.
 */
using System;
using UnityEngine;

public static class SmartMoney {

    /// <summary>
    /// 根据传入配置参数获取实际价格
    /// </summary>
    public static long GetSmartCost(long entryCost, float baseMultiplierForAction, float addMultiplierForAction, int currentActionCount) {
        //计算原价
        long actualCost = (long)(entryCost * baseMultiplierForAction + entryCost * addMultiplierForAction * currentActionCount);
        //优化显示价格
        return ConvertToSmartPrice(actualCost, true);
    }

    /// <summary>
    /// 根据定点配置文件的参数，获取当前显示价格
    /// </summary>
    public static long GetSmartCostFromControlPoints(int baseCost) {
        //获取定点配置信息
        PlayfieldDataDB playfieldDataDB = TripeaksGlobals.Inst.playfieldDataDB;
        //获取当前玩家token数量
        long tokenCount = PlayerData.GetCoins();
        //计算玩家当前token需额外支付的token数量
        long BaseCoinCost = Math.Max(0, tokenCount - playfieldDataDB.getRightSmartEntryCostConfig().smartEntryCostStartPoint);
        //根据需额外支付的token数量计算 显示用token花费数量
        long rightCost = baseCost + (long)(BaseCoinCost * playfieldDataDB.getRightSmartEntryCostConfig().smartEntryCostTaxRate);
        //优化显示价格
        rightCost = ConvertToSmartPrice(Math.Max(rightCost, baseCost), true);
        return rightCost;
    }

    public static long ConvertToSmartPrice(long input, bool returnRoundedPrice = false)
    {
        // Values below 100 come back unchanged. This includes zero and negative input, which never
        // reach the string code.
        if (input < 100)
            return (int)input;

        string valueString = System.Math.Round((double)input).ToString();
        
            // Keeps the first two digits and zeroes the rest, so 123456 becomes "12" followed by
            // "0000", which is 120000.
            string output = valueString[0] + valueString[1].ToString();
            for (int i = 0; i < (valueString.Length - 2); i++)
                output += "0";
            long result = long.Parse(output);
        
            if (!returnRoundedPrice)
                return result;
        
            // Results under 10000 stop at two significant digits. For example, 1234 becomes 1200.
            if((result < 10000))
                return (result);
                    
            // The thresholds here test the original input, not the two-digit result. For example,
            // 45678 gives 45000, and (45000 + 500) / 1000 * 1000 is still 45000.
            if ((input < 10000000))
                return ((long)(result + 500) / 1000) * 1000;
            
                    
            // For inputs from 10000000 up to 10000000000, the value is rounded to the nearest
            // million. For example, 12345678 gives 12000000.
            if ((input < 10000000000))
                return ( (long)(result+500000) / 1000000) *1000000;
                
            // Larger inputs are rounded to the nearest billion.
            return ((long)(result+500000000) / 1000000000) *1000000000;
    }

    public static string AbbreviatePrice(long input) {
        
        // Values under 10000 are shown in full with no suffix.
        if((input<10000))
            return input.ToString();
        
        else if ((input < 10000000)) {
				// Adding 500 before the integer division rounds half up. For example, 12500 gives
				// 13000 / 1000 = 13, shown as "13K".
				long thousandsPrice = ((long)(input + 500) / 1000);
				return thousandsPrice.ToString() + "K";
		}

        else if ((input < 10000000000)) {
				// For example, 25400000 gives 25900000 / 1000000 = 25, shown as "25M".
				long MPrice = ((long)(input + 500000) / 1000000);
				return MPrice.ToString() + "M";
		} else{
            // Inputs of 10000000000 and above are rounded to whole billions and shown with "B".
            long BPrice = ((long)(input + 500000000) / 1000000000);
				return BPrice.ToString() + "B";
        }
    
    }


}
