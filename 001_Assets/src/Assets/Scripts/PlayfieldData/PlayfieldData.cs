using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayfieldData : ScriptableObject
{
	[Serializable]
	public class CardData
	{
		public Card.CardType cardType;
		public Card.FaceValue cardFaceValue;
		public Card.Suit cardSuit;
		public Vector3 cardPos;
		public Quaternion cardRot = Quaternion.identity;
		// indexes into cardData
		public List<int> coversCards = new List<int>();
		public List<int> coveredByCards = new List<int>();
		public HazardMultiLock.MultiLockSetting multiLockSetting;
		public HazardCrystal.CrystalHazardSetting crystalHazardSetting;
	}

	public CardData[] cardData = new CardData[0];
	// preset stock cards, last one dealt first
	public CardData[] stockData = new CardData[0];
	public int StockCardCount;

	public long entryCost;
	public int timeStarReq;
	public ScoringTable scoringTable;

	public TriPeaksGetAways.NewGetAwayID newGetAwayID;
	public TriPeaksGetAways.TimeOfDay timdOfDay;
	public string[] musicNames = new string[0];

	public TriPeaksTutorial.TutorialState playfieldTutorialState = TriPeaksTutorial.TutorialState.NoTutorial;
	public TriPeaksTutorial.TutorialTikiState playfieldTutorialTikiState = TriPeaksTutorial.TutorialTikiState.NoTutorial;

	public PowerUp.PowerUpType slot1PowerUp;
	public PowerUp.PowerUpType slot2PowerUp;
	public PowerUp.PowerUpType slot3PowerUp;

	// percent chance, shared by the cards that could be a bonus card
	public float bonusCardChance;

	public int tikiRedMin;
	public int tikiRedMax;
	public int tikiRedChance;
	public int tikiBlackMin;
	public int tikiBlackMax;
	public int tikiBlackChance;
	public int tikiGoldenMin;
	public int tikiGoldenMax;
	public int tikiGoldenChance;
	public int tikiBlossomMin;
	public int tikiBlossomMax;
	public int tikiBlossomChance;
	public int tikiVolcanoMin;
	public int tikiVolcanoMax;
	public int tikiVolcanoChance;
	public bool tikiFire;
	public int tikiFireSpawnPosTop;
	public int tikiFireSpawnPosBot;
	public DynamicBalancingTier[] dynamicBalancingTiers;

	public float undoBaseMultiOfLevelCost;
	public float undoAddMultiOfLevelCost;
	public float moreStocksBaseMultiOfLevelCost;
	public float moreStocksAddMultiOfLevelCost;
	public int moreStockCardsCountAdjustment;

	public long GetEntryCost(bool applyPerk = true)
	{
		if (applyPerk)
		{
			BenefitEffect effect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_ENTRY_COST);
			if (effect != null)
			{
				return Mathf.RoundToInt(entryCost * effect.percVal);
			}
		}
		return entryCost;
	}

	public int GetTimeStarReq(bool applyPerk = false)
	{
		if (applyPerk)
		{
			BenefitEffect effect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.ADD_GAME_TIMER);
			if (effect != null)
			{
				return timeStarReq + effect.countVal;
			}
		}
		return timeStarReq;
	}

	public static long GetRepeatableCost(long entryCost, float baseMultiOfLevelCost, float addMultiOfLevelCost, int usedCount)
	{
		return SmartMoney.GetSmartCost(entryCost, baseMultiOfLevelCost, addMultiOfLevelCost, usedCount);
	}
}
