using System;
using UnityEngine;

public class ScoringTable : ScriptableObject
{
	[Serializable]
	public class Flower
	{
		public int streakCount;
		public float bonusAmount;
	}

	// bonuses are in percent of the entry cost
	public Flower[] flowers = new Flower[0];
	public float[] streakBonuses = new float[0];
	public float[] stockBonuses = new float[0];
	public float BonusCardBonus;
	public float WinningBonus;
	public float timeBonusFactor;
	public float timeBonusCap;

	public float GetStreakBonus(int streak, bool logicOnly = false)
	{
		return GetBonus(streakBonuses, streak);
	}

	public float GetStockBonus(int stockIndex, bool logicOnly = false)
	{
		return GetBonus(stockBonuses, stockIndex);
	}

	static float GetBonus(float[] bonuses, int index)
	{
		if (bonuses == null || bonuses.Length == 0)
		{
			return 0f;
		}
		return bonuses[Mathf.Clamp(index, 0, bonuses.Length - 1)];
	}
}
