/*
 * Estimates the average rewards of each gift box by drawing its item list sampleCount times,
 * rolling an amount for every item and logging the mean per draw for each reward kind. Run clears
 * the shared rewardDict, then Process draws, Analyze adds into it through AddToDict, and
 * PrintResult divides the sums by sampleCount. RunAll steps through every configured gift box, one
 * box per frame, through a sequence on UpdateMgr.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GiftboxSimulator
{
	/// <summary>
	/// Created on the first read of Inst.
	/// </summary>
	static GiftboxSimulator inst;
    /// <summary>
    /// Number of simulated draws per box, and also the divisor in PrintResult: at 10000 draws, a
    /// total of 3,000,000 coins prints as 300.
    /// </summary>
    public int sampleCount = 10000;

	public static GiftboxSimulator Inst
	{
		get 
		{
			if(inst == null)
			{
				inst = new GiftboxSimulator();
			}
			return inst;
		}
	}

	/// <summary>
	/// Running totals keyed by reward name, summed over all draws of the current box. Run clears it
	/// first so totals from the previous box are not mixed into the next average.
	/// </summary>
	Dictionary<string, long> rewardDict = new Dictionary<string, long>();

    public void Run(string giftboxId)
    {
        rewardDict.Clear();
        Process(giftboxId);
    }

    public void RunAll()
    {
        UpdateMgr.Inst.StartSequence(DoRunAll());
    }

    IEnumerator DoRunAll()
    {
        foreach(var cfg in GiftBoxDBCfg.Inst.giftboxes)
        {
            Run(cfg.giftboxId);
            // Yielding after each box means each frame handles one box's full sampleCount draws.
            yield return null;
        }
    }

    void Process(string giftboxId)
    {
        for (int i = 0; i < sampleCount; i++)
        {
            // A fresh item list is requested on every iteration, so each draw is a separate roll
            // of the box contents.
            var list = GiftBoxRewardData.Inst.GetGiftboxItemIds(giftboxId);
            Analyze(list);
        }
        PrintResult(giftboxId);
    }

    void Analyze(List<string> itemIds)
    {
        long coins = 0;
        foreach (string itemId in itemIds)
        {
            // Empty ids and ids with no item config are skipped and add nothing.
            if(string.IsNullOrEmpty(itemId))
            {
                continue;
            }

            var item = GiftBoxDBCfg.Inst.GetItemById(itemId);
            if(item == null)
            {
                continue;
            }
            
            var rewardType = item.rewardType;
            // With int arguments Random.Range excludes the maximum, so a min of 100 and a max of
            // 500 give a value from 100 to 499.
            long rewardAmount = Random.Range((int)item.amountMin, (int)item.amountMax);
            // Reward types without a case here are rolled but not counted.
            switch (rewardType)
            {
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
                    // Integer division floors to whole hundreds: 250 becomes 200, and 70 becomes
                    // 0, which the next check raises to 100.
                    rewardAmount = (rewardAmount / 100) * 100;
                    if (rewardAmount == 0)
                    {
                        rewardAmount = 100;
                    }
                    coins += rewardAmount;
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
                    var powerupType = item.powerupType;
                    // Boosters are tallied under their powerup type rather than the reward type,
                    // so each powerup gets its own row.
                    AddToDict(powerupType.ToString(), rewardAmount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
                    AddToDict(rewardType.ToString(), rewardAmount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
                    AddToDict(rewardType.ToString(), rewardAmount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay:
                    AddToDict(rewardType.ToString(), rewardAmount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox:
                    AddToDict(rewardType.ToString(), rewardAmount);
                    break;
            }
        }
        // Coins are added once per draw even when the sum is zero, so the Coins key is always
        // present and draws without coins still count toward its average.
        AddToDict("Coins", coins);
    }

    void PrintResult(string giftboxId)
    {
        string log = "Running " + sampleCount + " times.\n";
        log += "================Result : " + giftboxId + "   " + sampleCount + " ================ \n";
        foreach (var key in rewardDict.Keys)
        {
            // Each row is the total divided by sampleCount as a float, which is the mean amount
            // per draw.
            log += key + "\t\t\t\t" + rewardDict[key] / (float)sampleCount + "\n";
        }
        log += "========================================================";
        Debug.Log(log);
    }

    void AddToDict(string key, long amnt)
    {
        // The first amount for a key creates the entry, and later amounts add to it.
        if (rewardDict.ContainsKey(key))
        {
            rewardDict[key] = rewardDict[key] + amnt;
        }
        else
        {
            rewardDict.Add(key, amnt);
        }
    }
}
