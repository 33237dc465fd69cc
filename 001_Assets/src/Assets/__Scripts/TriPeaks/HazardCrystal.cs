/*
 * Tracks a crystal hazard on a TriPeaks card with four per-suit flags. SetCrystalHazard resets the
 * flags to false and shows the crystal. PlayClearCrystalHazardSingle then sets them to true one
 * suit at a time, or UnlockAllLocksLogicOnly sets all four at once. IsCrystalHazardUnlocked
 * reports whether one flag or every flag is true. EnableCrystalHazardGOs swaps the card's number
 * and suit art for the crystal and a reward prop. The show-up, vanish and complete animations run
 * as UpdateMgr sequences.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HazardCrystal : MonoBehaviour
{
	public Card card;
	
	public GameObject hazardCrystalGO; // HazardCrystal
	public GameObject hazardCrystalPropGO; // the prop and animation etc
	public GameObject rewardWildGO; // the wild card object
	public GameObject rewardCoinPileGO; // reward coin pile
	public GameObject rewardCoinBagGO; // reward coin bag
	public GameObject rewardCoinChestGO; // reward coin chest
	
	public Animator hazardCrystalAnimator; // the root animator
	public Animator spadeAnimator; // the sidebar animator
	public Animator heartAnimator; // the sidebar animator
	public Animator diamondAnimator; // the sidebar animator
	public Animator clubAnimator; // the sidebar animator

	/// <summary>
	/// Filled with the suit values cast from 1 to 4. False means that suit's corner is still
	/// uncleared and true means it has been filled.
	/// </summary>
	private Dictionary<Card.Suit, bool> crystalSuitLockDict = new Dictionary<Card.Suit, bool>();
	
	public CrystalHazardSetting crystalHazardSetting;
	
	[System.Serializable]
	public class CrystalHazardSetting
	{
		public CrystalHazardReward rewardSettings;

		public CrystalHazardSetting(CrystalHazardReward.CrystalRewardType rewardType = CrystalHazardReward.CrystalRewardType.PercentageOfEntryCost)
		{
			rewardSettings = new CrystalHazardReward(rewardType);
		}
	}
	
	[System.Serializable]
	public class CrystalHazardReward
	{
		public enum CrystalRewardType
		{
			PercentageOfEntryCost,
			WildCard,
			RandomReward,
		}
		
		public CrystalRewardType rewardType;
		public float percentageOfEntryCost = 15f;
		/// <summary>
		/// These are running-total weights out of 100. GetLevelRewardType reads only the first two,
		/// with index 0 mapping to PercentageOfEntryCost and index 1 to WildCard.
		/// </summary>
		public float[] randomRewardTypeChance;
		
		// For speed, if you have an RNG type reward, we'll figure it out and store the final value to avoid
		// figuring out again when you need it later
		private bool levelRewardTypeSet = false;
		private CrystalRewardType levelRewardType;

		/// <summary>
		/// Splits 100 evenly over two slots, so each chance starts at 50.
		/// </summary>
		public CrystalHazardReward(CrystalRewardType rType = CrystalRewardType.PercentageOfEntryCost)
		{
			rewardType = rType;
			percentageOfEntryCost = 15;
			int rewardCount = 2;
			randomRewardTypeChance = new float[rewardCount];
			for (int i = 0; i < randomRewardTypeChance.Length; i++)
			{
				randomRewardTypeChance[i] = 100f / rewardCount;
			}
		}

		/// <summary>
		/// Clears the cached choice so the next GetLevelRewardType call resolves it again and, for
		/// RandomReward, draws again.
		/// </summary>
		public void Reset()
		{
			levelRewardTypeSet = false;
		}

		/// <summary>
		/// Returns the cached type once one is set. For RandomReward it draws from 0 to 100 and
		/// walks the running total of the chances. With 50/50 and a draw of 62.3, slot 0 reaches
		/// 50, which is too low, and slot 1 reaches 100, so WildCard is chosen and cached. If the
		/// draw exceeds every total, nothing is cached and the field's earlier value is returned.
		/// </summary>
		public CrystalRewardType GetLevelRewardType()
		{
			if(levelRewardTypeSet)
				return levelRewardType;

			if (rewardType == CrystalRewardType.RandomReward)
			{
				float chancePercent = 0;
				int rewardCount = 2;
				float random = UnityEngine.Random.Range(0f, 100f);
				for (int i = 0; i < rewardCount; i++)
				{
					chancePercent += randomRewardTypeChance[i];
					if (random <= chancePercent)
					{
						levelRewardType = (CrystalRewardType)i;
						levelRewardTypeSet = true;
						break;
					}
				}
			}
			else
			{
				levelRewardType = rewardType;
				levelRewardTypeSet = true;
			}
			return levelRewardType;
		}
	}
	
	/// <summary>
	/// Sets all four suit flags to false, rebuilding the dictionary when it does not hold exactly
	/// four entries, then shows the crystal visuals.
	/// </summary>
	public void SetCrystalHazard(bool isTutorial = false)
	{
		if(null!=crystalSuitLockDict)
		{
			if (crystalSuitLockDict.Count != 4)
			{
				crystalSuitLockDict.Clear();

				for (int i = 1; i <= 4; i++)
				{
					Card.Suit suit = (Card.Suit)i;
					bool isLock = false;
					crystalSuitLockDict.Add(suit, isLock);
				}
			}
			else
			{
				for (int i = 1; i <= crystalSuitLockDict.Count; i++)
				{
					Card.Suit suit = (Card.Suit)i;
					crystalSuitLockDict[suit] = false;
				}
			}
		}

		EnableCrystalHazardGOs(true);
	}

	/// <summary>
	/// With a suit, returns that suit's flag, so SetCrystalHazard must have filled the dictionary
	/// first. With None, returns true only when every flag is true, and an empty dictionary also
	/// yields true.
	/// </summary>
	public bool IsCrystalHazardUnlocked(Card.Suit suit = Card.Suit.None)
	{
		if (null == crystalSuitLockDict)
			return false;

		if(null!=crystalSuitLockDict && suit != Card.Suit.None)
			return crystalSuitLockDict[suit];

		foreach(KeyValuePair<Card.Suit,bool> kvp in crystalSuitLockDict)
		{
			if(!kvp.Value)
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Enabling hides the card's number and suit renderers and activates the crystal's parent and
	/// grandparent; disabling reverses both. The reward prop follows the serialized rewardType
	/// rather than GetLevelRewardType, so RandomReward shows neither the coin pile nor the wild.
	/// </summary>
	public void EnableCrystalHazardGOs(bool enable = true)
	{
		if (!card)
		{
			card = GetComponentInParent<Card>();
		}

		if (card)
		{
			if (card.numberRendererGO)
			{
				card.numberRendererGO.SetActive(!enable);
			}
			
			if (card.suitRendererGO)
			{
				card.suitRendererGO.SetActive(!enable);
			}
		}
		
		if (hazardCrystalGO)
		{
			hazardCrystalGO.transform.parent.parent.gameObject.SetActive(enable);
			hazardCrystalGO.transform.parent.gameObject.SetActive(enable);
		}
			
		switch (crystalHazardSetting.rewardSettings.rewardType)
		{
			case HazardCrystal.CrystalHazardReward.CrystalRewardType.WildCard:
				if (rewardWildGO)
				{
					rewardWildGO.SetActive(enable);
				}
				break;
			case HazardCrystal.CrystalHazardReward.CrystalRewardType.PercentageOfEntryCost:
				if (rewardCoinPileGO)
				{
					rewardCoinPileGO.SetActive(enable);
				}
				break;
		}
	}
	
	public void PlayCrystalHazardDisplay()
	{
		UpdateMgr.Inst.StartSequence(DoPlayCrystalHazardDisplay(), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Waits a quarter second, then shows the prop. The show-up clip plays only if the crystal is
	/// active in the hierarchy, which EnableCrystalHazardGOs(true) arranges.
	/// </summary>
	private IEnumerator DoPlayCrystalHazardDisplay()
	{
		yield return WaitTimer.Wait(0.25f);

		if (hazardCrystalPropGO != null)
		{
			hazardCrystalPropGO.SetActive(true);
		}

		if (hazardCrystalAnimator != null && hazardCrystalGO != null
				&& hazardCrystalGO.activeInHierarchy)
		{
			hazardCrystalAnimator.Play("crystalCard_showUp");
		}
		
		yield return null;
	}

	public void PlayCrystalHazardVanish()
	{
		UpdateMgr.Inst.StartSequence(DoPlayCrystalHazardVanish(), SequenceType.Normal, true);
	}
	
	private IEnumerator DoPlayCrystalHazardVanish()
	{
		PlayClearCrystalHazardComplete();
		yield return WaitTimer.Wait(0.5f);
		card.PlayDropTopWasteAnim();

		yield return null;
	}
	
	/// <summary>
	/// Marks a suit cleared only if its flag is still false and its sidebar animator exists and is
	/// active, so repeat calls for a suit do nothing. logicOnly skips the CornerFilled clip but
	/// still sets the flag. An unknown suit only logs a warning, and input is re-enabled in every
	/// case.
	/// </summary>
	public void PlayClearCrystalHazardSingle(Card.Suit suit, bool logicOnly = false)
	{
		switch (suit)
		{
			case Card.Suit.Spade:
				if (crystalSuitLockDict[suit] == false
					&& spadeAnimator != null && spadeAnimator.gameObject.activeInHierarchy)
				{
					if(!logicOnly)
					{
						spadeAnimator.Play("CornerFilled");
					}
					crystalSuitLockDict[suit] = true;
				}
				break;
			case Card.Suit.Heart:
				if (crystalSuitLockDict[suit] == false
					&& heartAnimator != null && heartAnimator.gameObject.activeInHierarchy)
				{
					if(!logicOnly)
					{
						heartAnimator.Play("CornerFilled");
					}
					crystalSuitLockDict[suit] = true;
				}
				break;
			case Card.Suit.Diamond:
				if (crystalSuitLockDict[suit] == false
					&& diamondAnimator != null && diamondAnimator.gameObject.activeInHierarchy)
				{
					if(!logicOnly)
					{
						diamondAnimator.Play("CornerFilled");
					}
					crystalSuitLockDict[suit] = true;
				}
				break;
			case Card.Suit.Club:
				if (crystalSuitLockDict[suit] == false
					&& clubAnimator != null && clubAnimator.gameObject.activeInHierarchy)
				{
					if(!logicOnly)
					{
						clubAnimator.Play("CornerFilled");
					}
					crystalSuitLockDict[suit] = true;
				}
				break;
			default:
				TPL.Warn("Crystal Hazard input suit is not matching. Input: " + suit, TPL.Topic.NONE, false);
				break;
		}
		// reinforce that the input is not locked
		TriPeaks.Inst.checkInputOn();
	}

	/// <summary>
	/// Sets every suit to true without animation; the indexer adds any key that is missing.
	/// </summary>
	public void UnlockAllLocksLogicOnly()
	{
		if(null==crystalSuitLockDict)
			return;

		if(null!=crystalSuitLockDict)
		{
			crystalSuitLockDict[Card.Suit.Spade] = true;
			crystalSuitLockDict[Card.Suit.Heart] = true;
			crystalSuitLockDict[Card.Suit.Club] = true;
			crystalSuitLockDict[Card.Suit.Diamond] = true;
		}
	}

	public void PlayClearCrystalHazardComplete()
	{
		UpdateMgr.Inst.StartSequence(DoPlayClearCrystalHazardComplete(), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Plays the completion clip only when its animator is active, but re-enables input either way.
	/// </summary>
	private IEnumerator DoPlayClearCrystalHazardComplete()
	{
		if (hazardCrystalAnimator != null && hazardCrystalAnimator.gameObject.activeInHierarchy)
		{
			hazardCrystalAnimator.Play("crystalCard_complete");
		}
		
		TriPeaks.Inst.checkInputOn();
		
		yield return null;
	}
}
