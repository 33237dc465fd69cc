/*
 * Deals a new TriPeaks level as a coroutine: it resets every card and per-level counter, shuffles
 * the deck (or uses a queued fixed order once), lays out the playfield cards from PlayfieldData,
 * picks stock slots for tiki cards from level or dynamic-balancing tiers, then builds the stock
 * and opening waste card. After that it places wild and volcano cards, rebuilds the cover links
 * between playfield cards and opens hazards that start uncovered. In its last phase it hooks up
 * input, tutorials and HUD pricing. With logicOnly set, every visual step is skipped and every
 * yield sits behind a !logicOnly check, so the whole deal runs in a single step. The dealing flag
 * stays true from the start of the deal until its last lines.
 */
using UnityEngine;
using System.Collections.Generic;



using Raltero;
using Raltero.Api;
using Raltero.Core;
using Raltero.Network;
using Raltero.SideLoading;
using Raltero.Utils;
using Newtonsoft.Json;
using System.Collections;
using System.Linq;

public partial class TriPeaks : Ixviro.V1_0.Dispatcher
{
	IEnumerator DoDeal(CachedCards deck, PlayfieldData playfieldData, bool logicOnly = false)
	{
		// The back button stays paused for the whole deal and is resumed only after input is
		// hooked up near the end of a visual deal.
		HardwareEventsUtils.PauseBackBtn();
		TriPeaksAnalyticsHelper.levelInSessionCounter++;
		buyMoreCardsData = new BuyMoreCardsData();
		
		if (!logicOnly) {
			//Tell the smart UIStates container to activiate
			uiRoot.gameObject.SetActive(true);
		}
		
		dealing = true;
		checkInput = false;
		if (!logicOnly) Jukebox.Inst.PlaySFX("SFX_unDeal_lose", 1.0f);

		// Clears bonus and special marks from the first numCards regular cards so nothing carries
		// over from the previous level.
		for(int i=0;i<numCards;++i)
		{				
			Card card = myDeckOfCards.cards[i];
			if (!logicOnly) {
				card.ResetSpecialCardAnim();
				card.ResetHazardCardFront();
			}
			card.SetBonusCard(false, logicOnly);
			card.cardType = Card.CardType.Normal;
		}

		// The hazard and tiki pools are walked with a fixed count of 16 each, so each pool must
		// hold at least 16 cards.
		for(int i=0;i<16;++i)
		{
			Card card = myDeckOfCards.hazardCards[i];
			if (card.cardType != Card.CardType.Normal)
			{
				if (!logicOnly) card.ResetSpecialCardAnim();
				card.cardType = Card.CardType.Normal;
			}
		}
		
		for(int i = 0; i < 16; ++i)
		{
			Card card = myDeckOfCards.tikiCards[i];
			if (card.cardType != Card.CardType.Normal)
			{
				if (!logicOnly) card.ResetSpecialCardAnim();
				card.cardType = Card.CardType.Normal;
			}
		}

		// A queued fixed order is used for exactly one deal and then dropped, so the following
		// deal is shuffled again.
		if(fixedShuffleOrderForNextDeal!= null && fixedShuffleOrderForNextDeal.Length > 0)
		{
			deck.cards = fixedShuffleOrderForNextDeal;
			fixedShuffleOrderForNextDeal = null;
		}
		else
			MathUtil.Shuffle<Card>(deck.cards);
        
		float stockStaggerX = 0.0f;
		float stockStaggerZ = 0.0f;
		
		// A visual deal gets a new list, which is later handed to FlipOpenPlayableCards. A
		// logic-only deal reuses the cached m_myCardsToFlip to avoid allocating a new list each
		// time.
		FastList<Card> myCardsToFlip;
		if(!logicOnly)
			myCardsToFlip = new FastList<Card>(64);
		else
		{
			if(m_myCardsToFlip == null)
				m_myCardsToFlip = new FastList<Card>(64);
			else
				m_myCardsToFlip.Clear();
			myCardsToFlip = m_myCardsToFlip;
		}

		// An index of -1 marks a card as not yet placed on the playfield grid.
		foreach(Card card in deck.cards)
		{
			card.playFieldX = -1;
			card.playFieldY = -1;
		}

		// The lists are allocated on the first deal and only cleared on later deals. myBonusCards
		// and myTikiCards are cleared further down in both cases.
		if(myPlayablePFCards == null)
		{
			myPlayablePFCards	= new FastList<Card>(32);
			myPFCards			= new FastList<Card>(64);
			myStockCards		= new FastList<Card>(32);
			myWastePileCards	= new FastList<Card>(64);
			myPlus5Cards		= new FastList<Card>(12);
			myWildCards			= new FastList<Card>(2);
            myVolcanoCards      = new FastList<Card>(2);
			myBonusCards		= new FastList<Card>(16);
			myTikiCards			= new FastList<Card>(16);
			myExtraCards		= new FastList<Card>(16);
			myfiveMoreDealt		= new FastList<Card.FaceValue>(16);
			myUndoInfos			= new FastList<UndoInfo>(64);
		}
		else
		{
			myPlayablePFCards.Clear();
			myPFCards.Clear();
			myStockCards.Clear();
			myWastePileCards.Clear();
			myPlus5Cards.Clear();
			myWildCards.Clear();
            myVolcanoCards.Clear();
			myExtraCards.Clear();
			myfiveMoreDealt.Clear();
			myUndoInfos.Clear();
		}
		
		// Tiki always need to be cleared correctly no matter if we are in logic only or not. The fact is, many of these values
		// store in the tiki card should eventually being loaded from logic, and stored in newly generated TikiCardData. We will
		// replace tiki card with TikiCardData eventually.
		myBonusCards.Clear();
		// Each tiki card has its tiki state removed before the list is emptied; otherwise the card
		// objects would keep tiki settings into the next level.
		foreach (Card c in myTikiCards)
		{
			c.SetTikiCard(false, Card.CardType.Normal, logicOnly);
		}
		myTikiCards.Clear();
        
		// Per-level scoring, streak, purchase and assist state starts from zero for every deal.
		myHoldCard = null;
		
		currentCardStreak = 0;
		meterCardStreak = 0;
		bestCardStreak = 0;
		wildCardPurchased = 0;
		currentGameUndoUsedCount = 0;
		currentGameMoreStockUsedCount = 0;
		fiveMoreCardsClicked = 0;
		completionBonus = 0;
		completionBonusBenefit = 0;
		stockBonus = 0;
		streakBonus = 0;
		streakBonusBenefit = 0;
		timeBonus = 0;
		streakStar = false;
		invalidMovesCount = 0;
		
		assistTimer = 0.0f;
		
		currentCollectibleUnlocked = false;
		
		wildUndoFiveMoreUsedThisLevel = false;

		Transform tCard = null;
		
		PlayfieldData currentLevelPFData = playfieldData;
		LevelStatusData lsd = GetCurrentLSD();
		
		int playfieldCardCount = currentLevelPFData.cardData.Length;
		int playfieldHazardCount = 0;
		int playfieldExtraUnassignedCount = 0;
		int playfieldStockStaggerXIndex = 0;
		
		// The hold, waste and wild pivots are created once, then reparented and repositioned on
		// each visual deal to match the chosen play field.
		if(!logicOnly)
		{
			// Create the starting pivots
			if(holdPileTrans == null)
				holdPileTrans = new GameObject("Hold_Pile_Transform");
			if(wastePileTrans == null)
				wastePileTrans = new GameObject("Waste_Pile_Transform");
			if(wildPileTrans == null)
				wildPileTrans = new GameObject("Wild_Pile_Transform");

			// Parent the pivots to the cards root
			holdPileTrans.transform.parent = cardsRoot;
			wastePileTrans.transform.parent = cardsRoot;
			wildPileTrans.transform.parent = cardsRoot;

			// If the hold card group, the config or the island manager is missing, myPlayField
			// keeps whatever layout it had before.
			if (HudBottomController.Inst.holdCardGrp != null && HoldCardConfig.Inst != null && IslandManager.Inst != null)
			{
				//We have a valid hold card config and the holdcard grp in the ui, with an island manager to check which island we are on
				bool enableHoldCard = HoldCardConfig.Inst.IsHoldCardEnabled(trackId, IslandManager.Inst.GetIslandInfoThroughLevelNum(trackId, GetCurrentLevelId()).islandID);

				if (enableHoldCard && !IsTutorialLevels(false))
                {
                    myPlayField = holdCardPlayField;
					TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.HOLD_CARD, 0);
                }
                else
                {
                    myPlayField = normalPlayField;
                }
			}

            // HoldPile transform is used to position the hold card and so needs to move on
			// a per play field basis also.
			holdPileTrans.transform.localPosition = myPlayField.holdCardPosition;
			wastePileTrans.transform.localPosition = myPlayField.wastePilePosition;
			wildPileTrans.transform.localPosition = myPlayField.wildPilePosition;

			// Reset the Rotations - We only rotate the cards.
			holdPileTrans.transform.localRotation = Quaternion.identity;
			wastePileTrans.transform.localRotation = Quaternion.identity;
			wildPileTrans.transform.localRotation = Quaternion.identity;
		}
		
		// Powerups for this level
		if (IsPowerUpActive(PowerUp.PowerUpType.PeekABoo))
		{
			PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.PeekABoo);
			if (IsPowerUpPurchased(PowerUp.PowerUpType.PeekABoo))
			{
				// Remove powerup from purchased list after loading from save
				savedData.powerUpPurchased &= ~PowerUp.PowerUpType.PeekABoo;
				TripeaksAnalyticsV2.SendLevelEvent("PeekABoo");
			}
			myPlayField.SetStaggerType(PlayField.StockStaggerType.PeekABoo);
		}
		else if (IsPowerUpActive(PowerUp.PowerUpType.SneakPeek))
		{
			myPlayField.SetStaggerType(PlayField.StockStaggerType.SneakPeek);
		}
		else
		{
			myPlayField.SetStaggerType(PlayField.StockStaggerType.Default);
		}
		
		// ShowNTell is removed from the purchased set here. Later in the deal, IsPowerUpActive is
		// still used to show the cover cards face up.
		PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.ShowNTell);
		if (IsPowerUpPurchased(PowerUp.PowerUpType.ShowNTell))
		{
			// Remove powerup from purchased list after loading from save
			savedData.powerUpPurchased &= ~PowerUp.PowerUpType.ShowNTell;
			TripeaksAnalyticsV2.SendLevelEvent("ShowNTell");
		}
		
		if (!logicOnly) foreach (Card c in myDeckOfCards.cards)
		{
			c.Init();
		}
		if (!logicOnly) foreach (Card c in myDeckOfCards.tikiCards)
		{
			c.Init();
		}

		// A potential bonus card is a normal card that covers nothing and is covered by at least
		// one card.
		int numPotentialBonusCards = 0;
		for(int i=0;i<playfieldCardCount;++i)
		{
			PlayfieldData.CardData data = currentLevelPFData.cardData[i];
			if( data.cardType == Card.CardType.Normal
				&& data.coversCards.Count == 0
				&& data.coveredByCards.Count > 0
				)
			{
				++numPotentialBonusCards;
			}
		}
		// The level's bonus chance is a percent spread across the candidates. For example, a
		// chance of 50 with 5 candidates gives each candidate 0.5 × 0.2 = 0.1, or about half a
		// bonus card per deal on average. The Max with 1 prevents a division by zero when there
		// are no candidates.
		float inverseNumPotentialBonusCards = 1.0f / Mathf.Max(numPotentialBonusCards,1);
		
		// The tutorial flag reaches SetHazardCard only on a visual deal of an uncompleted Totem
		// tutorial level.
		bool tutorial = !logicOnly && currentLevelPFData.playfieldTutorialState == TriPeaksTutorial.TutorialState.Tutorial3Totem && !lsd.completed;

		if (!logicOnly && IsPowerUpActive(PowerUp.PowerUpType.ShowNTell))
            TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["show_tell_event"], "SFX_perfectGame");

		for (int i = 0; i < playfieldCardCount; ++i)
		{
			if (!logicOnly)
			{
				// Each playfield card yields 0.05 for the first 30 cards and 0.03 after that;
				// these waits occur only in visual deals.
				if (i < 30)
					yield return 0.05f;
				else
					yield return 0.03f;
			}
			
			Card card = null;
			Card.CardType cardType = currentLevelPFData.cardData[i].cardType;

			// Shark and bait cards come from the hazard pool, and all other cards come from
			// deck.cards shifted back by the number of hazards used so far, so the regular cards
			// stay contiguous. For example, with slots normal, normal, shark, normal, slot 3 takes
			// deck.cards[2].
			if(cardType == Card.CardType.HazardShark || cardType == Card.CardType.HazardSharkBait)
				card = deck.hazardCards[playfieldHazardCount];
			else if(i < playfieldCardCount)
				card = deck.cards[i - playfieldHazardCount];
			
			// If this card is not a hazard, do an extra random roll for the Ninja Star Bonus Card
			if(cardType == Card.CardType.Normal)
			{
				bool isBonus = false;
				PlayfieldData.CardData data = currentLevelPFData.cardData[i]; 
				if( data.coversCards.Count == 0 && data.coveredByCards.Count > 0 && Random.value < currentLevelPFData.bonusCardChance * 0.01f * inverseNumPotentialBonusCards )
				{
					isBonus = true;
				}
				
				card.SetBonusCard(isBonus, logicOnly);
			}
			else if (cardType == Card.CardType.NormalBonus)
			{
				// We preassigned it as a bonus card previously in the context of hazards (aka "Dragon Skin"). Do it again, as a Normal Bonus
				card.SetBonusCard(true, logicOnly);
			}
					 
			// A card with no covering cards starts out playable. In a logic-only deal, only big
			// waves are queued to flip, and they are opened at the end of the method.
			if(currentLevelPFData.cardData[i].coveredByCards.Count == 0)
			{
				if(!logicOnly)
				{
					card.SetVisible(true);
					card.PlayFaceDownIntro2();
					myCardsToFlip.Add(card);
				}
				else
				{
					if(cardType == Card.CardType.HazardBigWave) 
						myCardsToFlip.Add(card);
				}
				
				// myPFCards receives exactly one card per cardData entry, in order. The cover-link
				// pass below relies on this, because it looks up myPFCards by cardData index.
				myPlayablePFCards.Add(card);
				myPFCards.Add(card);
			}
			else
			{
				if(!logicOnly)
				{
					card.SetVisible(true);
					if(IsPowerUpActive(PowerUp.PowerUpType.ShowNTell))
						card.PlayFaceUpIntro();
					else
						card.PlayFaceDownIntro();
				}
				
				myPFCards.Add(card);
			}
			
			// Check if opened card was hazard card
			if (cardType != Card.CardType.Normal)
			{
				bool isHazard = true;
				switch (cardType)
				{
					case Card.CardType.HazardShark:
					case Card.CardType.HazardSharkBait:
					{
						// The hazard count is incremented only after the card is taken, so the
						// next shark takes the following hazard slot and later regular cards shift
						// back by one more.
						playfieldHazardCount++;
						break;
					}

					case Card.CardType.HazardMultiLock:
						if(!logicOnly)
							card.hazardMultiLock.multiLockSetting = currentLevelPFData.cardData[i].multiLockSetting;
						break;

					case Card.CardType.HazardCrystal:
						if(!logicOnly)
							card.hazardCrystal.crystalHazardSetting = currentLevelPFData.cardData[i].crystalHazardSetting;
						break;

					case Card.CardType.HazardTrap:
					case Card.CardType.HazardDynamite:
					case Card.CardType.HazardBigWave:
					case Card.CardType.HazardIce:
						break;

					default:
						isHazard = false;
						break;
				}
				
				// Card types that are neither Normal nor a listed hazard (for example NormalBonus)
				// are not turned into hazard cards here.
				if (isHazard)
					card.SetHazardCard(true, cardType, logicOnly, tutorial);
			}

			if(!logicOnly)
			{
				tCard = card.root;
				tCard.parent = cardsRoot;
				
				tCard.localScale = Vector3.one;
				tCard.localRotation = Quaternion.identity;
				tCard.localPosition = currentLevelPFData.cardData[i].cardPos;
				tCard.localRotation = currentLevelPFData.cardData[i].cardRot;
				
				if (currentLevelPFData.cardData[i].cardFaceValue != Card.FaceValue.None &&
					currentLevelPFData.cardData[i].cardSuit != Card.Suit.None)
				{
					// A preset face value and suit from the level data are applied only if the
					// level has never been played or has not yet been completed. Otherwise the
					// card keeps its shuffled value.
					if (lsd.timesPlayed == 0 || (lsd.timesPlayed > 0 && !lsd.completed))
					{
						card.faceValue = currentLevelPFData.cardData[i].cardFaceValue;
						card.suit = currentLevelPFData.cardData[i].cardSuit;
						card.Init();
					}
				}
				
				// Assign sorting pivot to patch renderes
				PatchRenderer[] patchRenderers = tCard.GetComponentsInChildren<PatchRenderer>(true);
				for(int j=0; j < patchRenderers.Length; ++j)
				{
					patchRenderers[j].sortingPivot = tCard.GetChild(0);
				}
			}
		}
		
        List<KeyValuePair<int,Card.CardType>> tikiIndexTypeInfo = new List<KeyValuePair<int, Card.CardType>>();
		
		DynamicBalancingIsland islandToUse = null;
		DynamicBalancing globalBalancing = TripeaksGlobals.Inst.globalDynamicBalancing;
		
		DynamicBalancingTier tierToUse = null;
		
		int stockTikiRedCount = 0;
		int stockTikiBlackCount = 0;
		int stockTikiGoldenCount = 0;
		int stockTikiBlossomCount = 0;
		int stockTikiVolcanoCount = 0;
		int stockTikiFireCount = 0;


		int tikiRedMin = currentLevelPFData.tikiRedMin;
		int tikiRedMax = currentLevelPFData.tikiRedMax;
		int tikiRedChance = currentLevelPFData.tikiRedChance;
		int tikiBlackMin = currentLevelPFData.tikiBlackMin;
		int tikiBlackMax = currentLevelPFData.tikiBlackMax;
		int tikiBlackChance = currentLevelPFData.tikiBlackChance;
		int tikiGoldenMin = currentLevelPFData.tikiGoldenMin;
		int tikiGoldenMax = currentLevelPFData.tikiGoldenMax;
		int tikiGoldenChance = currentLevelPFData.tikiGoldenChance;
		int tikiBlossomMin = currentLevelPFData.tikiBlossomMin;
		int tikiBlossomMax = currentLevelPFData.tikiBlossomMax;
		int tikiBlossomChance = currentLevelPFData.tikiBlossomChance;
		int tikiVolcanoMin = currentLevelPFData.tikiVolcanoMin;
		int tikiVolcanoMax = currentLevelPFData.tikiVolcanoMax;
		int tikiVolcanoChance = currentLevelPFData.tikiVolcanoChance;
		int tikiFireSpawnPosTop = currentLevelPFData.tikiFireSpawnPosTop;
		int tikiFireSpawnPosBot = currentLevelPFData.tikiFireSpawnPosBot;
		bool tikiFire = currentLevelPFData.tikiFire;

		// When several islands match the track and level range, the last one in the list wins.
		// Within an island, the tier used is the last one whose fails threshold is met. For
		// example, tiers with fails 0, 2 and 4 and timesFailed 3 select the tier with fails 2.
		if(globalBalancing.islands != null)
		{
			foreach (DynamicBalancingIsland island in globalBalancing.islands)
			{
				if (trackId == island.trackId && currentLevelText >= island.minLevel && currentLevelText <= island.maxLevel)
				{
					islandToUse = island;
					
					foreach (DynamicBalancingTier tier in island.dynamicBalancingTiers)
					{
						if (lsd.timesFailed >= tier.fails)
							tierToUse = tier;
					}
				}
			}
		}

		// Tiers defined on the level are checked after the island tiers, so any level tier that
		// matches replaces the island's choice.
		if(currentLevelPFData.dynamicBalancingTiers != null)
		{
			foreach (DynamicBalancingTier tier in currentLevelPFData.dynamicBalancingTiers)
			{
				if (lsd.timesFailed >= tier.fails)
					tierToUse = tier;
			}
		}

		// A tier replaces only the min, max and chance values. Tiki fire spawn positions always
		// come from the level data.
		if(tierToUse != null)
		{
			tikiRedMin = tierToUse.tikiRedMin;
			tikiRedMax = tierToUse.tikiRedMax;
			tikiRedChance = tierToUse.tikiRedChance;
			tikiBlackMin = tierToUse.tikiBlackMin;
			tikiBlackMax = tierToUse.tikiBlackMax;
			tikiBlackChance = tierToUse.tikiBlackChance;
			tikiGoldenMin = tierToUse.tikiGoldenMin;
			tikiGoldenMax = tierToUse.tikiGoldenMax;
			tikiGoldenChance = tierToUse.tikiGoldenChance;
			tikiBlossomMin = tierToUse.tikiBlossomMin;
			tikiBlossomMax = tierToUse.tikiBlossomMax;
			tikiBlossomChance = tierToUse.tikiBlossomChance;
			tikiVolcanoMin = tierToUse.tikiVolcanoMin;
			tikiVolcanoMax = tierToUse.tikiVolcanoMax;
			tikiVolcanoChance = tierToUse.tikiVolcanoChance;
		}

		// The island's stock delta adjusts the stock size, but never below 3. For example, 10 with
		// a delta of -9 gives 3. The same value is computed again further down as cardCount.
		int dealtStockCount = currentLevelPFData.StockCardCount;
		if (islandToUse != null)
			dealtStockCount = UnityEngine.Mathf.Max(dealtStockCount + islandToUse.stockDelta, 3);

		DynaB.Log("timesFailed: " + lsd.timesFailed);
		DynaB.Log("redMin: " + tikiRedMin + " redMax: " + tikiRedMax + " redChance: " + tikiRedChance);
		DynaB.Log("blackMin: " + tikiBlackMin + " blackMax: " + tikiBlackMax + " blackChance: " + tikiBlackChance);
		DynaB.Log("GoldenMin: " + tikiGoldenMin + " GoldenMax: " + tikiGoldenMax + " GoldenChance: " + tikiGoldenChance);
		DynaB.Log("BlossomMin: " + tikiBlossomMin + " BlossomMax: " + tikiBlossomMax + " BlossomChance: " + tikiBlossomChance);
		DynaB.Log("VolcanoMin: " + tikiVolcanoMin + " VolcanoMax: " + tikiVolcanoMax + " VolcanoChance: " + tikiVolcanoChance);

		//TIKI FIRE
		if(tikiFire)
		{
			// Random.Range with int arguments excludes the upper bound. For example, a stock of 24
			// with bottom 6 and top 2 picks an index from 18 to 21. If the index is already taken,
			// the loop tries again until one fire tiki is placed.
			while (stockTikiFireCount < 1)
			{
				int tikiIndex = Random.Range(dealtStockCount - tikiFireSpawnPosBot, dealtStockCount - tikiFireSpawnPosTop);

				bool repeat = false;

				for (int i = 0; i < tikiIndexTypeInfo.Count; i++)
				{
					if (tikiIndex == tikiIndexTypeInfo[i].Key)
					{
						repeat = true;
						break;
					}
				}

				if (!repeat)
				{
					tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType>(tikiIndex, Card.CardType.TikiFire));
					++stockTikiFireCount;
				}

				if (!logicOnly)
				{
					yield return null;
				}
			}
		}
		
		// Golden Tiki event benefit
		BenefitEffect goldenTikiBenefit = BenefitManager.Inst.CheckTotalBenefits(BenefitType.GOLDEN_TIKI_FIRST);
		// Index dealtStockCount is the last iteration of the stock loop, which becomes the opening
		// waste card. With ASongOfIceAndFire active, the golden tiki moves to the last stock slot
		// laid instead.
		if (goldenTikiBenefit != null)
		{
			int tikiIndex;
			if (IsPowerUpActive(PowerUp.PowerUpType.ASongOfIceAndFire))
			{
				tikiIndex = dealtStockCount - 1;
			}
			else
			{
				tikiIndex = dealtStockCount;
			}
			tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType>(tikiIndex, Card.CardType.TikiGolden));
			++stockTikiGoldenCount;
			TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.GOLDEN_TIKI_FIRST);
			TripeaksAnalyticsV2.SendUIEvent("golden_tiki_benefit", "show", goldenTikiBenefit.benefitId);
		}

		//TIKI RED
		if (tikiRedMin != 0 || tikiRedMax != 0 || (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial1TikiRed && lsd.timesPlayed == 0))
		{
			// On a first play of this tutorial level, the values are forced to min 1, max 0 and
			// chance 0, which places exactly one red tiki.
			if (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial1TikiRed && lsd.timesPlayed == 0)
			{
				tikiRedMin = 1;
				tikiRedMax = 0;
				tikiRedChance = 0;
			}

			// The minimum count is always reached. After that, each extra tiki up to the max is
			// added only while repeated rolls keep passing. For example, min 1, max 3 and chance
			// 50 gives a second tiki with probability 0.5 and a third with 0.25. A roll that lands
			// on an index already taken is not counted, and the loop tries again.
			while (stockTikiRedCount < tikiRedMin || (tikiRedMax > tikiRedMin && (stockTikiRedCount < tikiRedMax && Random.Range(0, 100) < tikiRedChance)))
			{
				int tikiIndex = Random.Range(0, dealtStockCount);
				
				bool repeat = false;

				for (int i = 0; i < tikiIndexTypeInfo.Count; i++)
				{
					if (tikiIndex == tikiIndexTypeInfo[i].Key)
					{
						repeat = true;
						break;
					}
				}

				if (!repeat)
				{
					tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType> (tikiIndex, Card.CardType.TikiRed));
					++stockTikiRedCount;
				}

				if (!logicOnly)
				{
					yield return null;
				}
			}
		}

		//TIKI BLACK
		if (tikiBlackMin != 0 || tikiBlackMax != 0 || (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial2TikiBlack && lsd.timesPlayed == 0))
		{
			// As with red, a first play of this tutorial level forces exactly one black tiki.
			if (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial2TikiBlack && lsd.timesPlayed == 0)
			{
				tikiBlackMin = 1;
				tikiBlackMax = 0;
				tikiBlackChance = 0;
			}

			while (stockTikiBlackCount < tikiBlackMin || (tikiBlackMax > tikiBlackMin && (stockTikiBlackCount < tikiBlackMax && Random.Range(0, 100) < tikiBlackChance)))
			{
				int tikiIndex = Random.Range(0, dealtStockCount);
				
				bool repeat = false;

				for (int i = 0; i < tikiIndexTypeInfo.Count; i++)
				{
					if (tikiIndex == tikiIndexTypeInfo[i].Key)
					{
						repeat = true;
						break;
					}
				}

				if (!repeat)
				{
					tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType> (tikiIndex, Card.CardType.TikiBlack));
					++stockTikiBlackCount;
				}

				if (!logicOnly)
				{
					yield return null;
				}
			}
		}
		
		//TIKI GOLD
		if (tikiGoldenMin != 0 || tikiGoldenMax != 0 || (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial3TikiGolden && lsd.timesPlayed == 0))
		{
			// Golden tikis can share this pass with one already placed by the golden tiki benefit,
			// since stockTikiGoldenCount may already be 1 when this loop starts.
			if (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial3TikiGolden && lsd.timesPlayed == 0)
			{
				tikiGoldenMin = 1;
				tikiGoldenMax = 0;
				tikiGoldenChance = 0;
			}

			while (stockTikiGoldenCount < tikiGoldenMin || (tikiGoldenMax > tikiGoldenMin && (stockTikiGoldenCount < tikiGoldenMax && Random.Range(0, 100) < tikiGoldenChance)))
			{
				int tikiIndex = Random.Range(0, dealtStockCount);
				
				bool repeat = false;

				for (int i = 0; i < tikiIndexTypeInfo.Count; i++)
				{
					if (tikiIndex == tikiIndexTypeInfo[i].Key)
					{
						repeat = true;
						break;
					}
				}

				if (!repeat)
				{
					tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType> (tikiIndex, Card.CardType.TikiGolden));
					++stockTikiGoldenCount;
				}

				if (!logicOnly)
				{
					yield return null;
				}
			}
		}

		//TIKI BLOSSOM
        if (tikiBlossomMin != 0 || tikiBlossomMax != 0 || (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial4TikiBlossom && lsd.timesPlayed == 0))
        {
            if (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial4TikiBlossom && lsd.timesPlayed == 0)
            {
                tikiBlossomMin = 1;
                tikiBlossomMax = 0;
                tikiBlossomChance = 0;
            }

            while (stockTikiBlossomCount < tikiBlossomMin || (tikiBlossomMax > tikiBlossomMin && (stockTikiBlossomCount < tikiBlossomMax && Random.Range(0, 100) < tikiBlossomChance)))
            {
                // Blossom tikis leave out the last four stock indices. For example, a stock of 24
                // gives indices 0 to 19.
                int tikiIndex = Random.Range(0, dealtStockCount - 4);
                bool repeat = false;

                for (int i = 0; i < tikiIndexTypeInfo.Count; i++)
                {
                    if (tikiIndex == tikiIndexTypeInfo[i].Key)
                    {
                        repeat = true;
                        break;
                    }
                }

                if (!repeat)
                {
                    tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType>(tikiIndex, Card.CardType.TikiBlossom));
                    ++stockTikiBlossomCount;
                }

                if (!logicOnly)
                {
                    yield return null;
                }
            }
        }

		//TIKI VOLCANO

		if (tikiVolcanoMin != 0 || tikiVolcanoMax != 0 || (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial5TikiVolcano && lsd.timesPlayed == 0))
		{
			// As with the others, a first play of this tutorial level forces exactly one volcano
			// tiki.
			if (currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial5TikiVolcano && lsd.timesPlayed == 0)
			{
				tikiVolcanoMin = 1;
				tikiVolcanoMax = 0;
				tikiVolcanoChance = 0;
			}

			while (stockTikiVolcanoCount < tikiVolcanoMin || (tikiVolcanoMax > tikiVolcanoMin && (stockTikiVolcanoCount < tikiVolcanoMax && Random.Range(0, 100) < tikiVolcanoChance)))
			{
				int tikiIndex = Random.Range(0, dealtStockCount);
				
				bool repeat = false;

				for (int i = 0; i < tikiIndexTypeInfo.Count; i++)
				{
					if (tikiIndex == tikiIndexTypeInfo[i].Key)
					{
						repeat = true;
						break;
					}
				}

				if (!repeat)
				{
					tikiIndexTypeInfo.Add(new KeyValuePair<int, Card.CardType> (tikiIndex, Card.CardType.TikiVolcano));
					++stockTikiVolcanoCount;
				}

				if (!logicOnly)
				{
					yield return null;
				}
			}
		}
		
		CoroutineHandle flipOpenCoro = null;
		if (!logicOnly)
		{
			// The flip coroutine runs alongside the stock deal, and the method waits for it to
			// finish after the stock is laid.
			flipOpenCoro = UpdateMgr.Inst.StartSequence(FlipOpenPlayableCards(logicOnly, myCardsToFlip));
		}
		
		int cardCount = currentLevelPFData.StockCardCount;
		
		if (islandToUse != null)
			cardCount = UnityEngine.Mathf.Max(cardCount + islandToUse.stockDelta, 3);
		if (!logicOnly)
		{
			// The number of stagger steps is the smallest of the stock size, the length of the
			// stagger table and the cards left after the playfield. The starting x offset is the
			// negative sum of those steps, so adding them back one card at a time returns the pile
			// to its base x.
			playfieldStockStaggerXIndex = MathUtil.Min(cardCount, MathUtil.Min((int)myPlayField.stockStaggerX.Length, deck.extraCards.Length + deck.cards.Length - (playfieldCardCount - playfieldHazardCount)));
			for(int i=0;i<playfieldStockStaggerXIndex;++i)
			{
				stockStaggerX -= myPlayField.stockStaggerX[i];
			}

			if (IsPowerUpActive(PowerUp.PowerUpType.PeekABoo))
			{
                TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["peekaboo_event"], "SFX_powerUpGeneral");
				yield return WaitTimer.Wait(0.5f);
			}
		}

		// Preset stock data is ignored for logic-only deals and for completed non-tutorial levels.
		// Because && binds tighter than ||, logicOnly alone is enough to force 0.
		int stockDataLength = (!IsTutorialLevels(false) && lsd.completed || logicOnly) ? 0 : currentLevelPFData.stockData.Length;
		//index for the images we already know what to use
		int presetStockStartingIndex = stockDataLength - (cardCount + 1);
		int presetStockIndex = cardCount < stockDataLength - 1 ? cardCount - 1 : stockDataLength - 1;

		// The loop runs cardCount + 1 times: indices 0 to cardCount - 1 go to the stock, and index
		// cardCount becomes the opening waste card.
		for (int i = 0; i < cardCount + 1; ++i)
		{
			if (!logicOnly)
			{
				if (i < 30)
					yield return 0.05f;
				else
					yield return 0.03f;
			}
			
			Card card = null;
			// The deck index counts down from the regular-card position just past the playfield.
			// For example, 28 regular playfield cards and cardCount 23 give 51 at i = 0 and 28 at
			// i = 23.
			int deckCardIndex = playfieldCardCount - playfieldHazardCount + (cardCount - i);
			
			bool tikiIndexMatched = false;
			// Tiki cards replace stock slots only when no preset stock data is in use. They are
			// taken from the tiki pool in order, and placement stops once the pool runs out.
			if (stockDataLength == 0)
			{
				for (int j = 0; j < tikiIndexTypeInfo.Count; ++j)
				{
					if (i == tikiIndexTypeInfo[j].Key)
					{
						if(myTikiCards.Count >= deck.tikiCards.Length) break;
						card = deck.tikiCards[myTikiCards.Count];
						card.SetTikiCard(true, tikiIndexTypeInfo[j].Value, logicOnly);
						myTikiCards.Add(card);
						tikiIndexMatched = true;
						break;
					}
				}
			}
			
			if  (!tikiIndexMatched)
			{
				if (stockDataLength > 0 && presetStockStartingIndex == i && presetStockIndex >= 0)
				{
					card = deck.cards[deckCardIndex];
					card.faceValue = currentLevelPFData.stockData[presetStockIndex].cardFaceValue;
					card.suit = currentLevelPFData.stockData[presetStockIndex].cardSuit;
					if (!logicOnly)
						card.Init();
					presetStockIndex--;
					presetStockStartingIndex++;
				}
	            else if (deckCardIndex < numCards)
				{
					card = deck.cards[deckCardIndex];
				}
				else
				{
					if (playfieldExtraUnassignedCount >= deck.extraCards.Length) continue;
					card = deck.extraCards[playfieldExtraUnassignedCount];
					card.suit = Card.Suit.None;
					card.faceValue = Card.FaceValue.Ace;
					if (!logicOnly)
						card.Init();
					
					myExtraCards.Add(card);
					++playfieldExtraUnassignedCount;
				}
			}

			// The waste card is always shown face up. A golden tiki there also plays its display
			// and banner.
			if (i >= cardCount)
			{
				if (!logicOnly)
				{
					// Play some fancy intros/sfx for golden card
					card.SetVisible(true);
					card.PlayFaceUpIntro();
					if (card.cardType == Card.CardType.TikiGolden)
					{
						card.PlayTikiGoldenDisplay();
                        TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["golden_tiki_event"], "SFX_powerUpGeneral");
					}
				}

				myWastePileCards.Add (card);
			}
			else
			{
				if (!logicOnly)
				{
					card.SetVisible(true);
					if (IsPowerUpActive(PowerUp.PowerUpType.PeekABoo))
						card.PlayFaceUpIntro();
					else
						card.PlayFaceDownIntro();
				}

				myStockCards.Add(card);
			}

			if (!logicOnly)
			{
				tCard = card.root;
				tCard.parent = cardsRoot;
				
				tCard.localScale = Vector3.one;
				tCard.localRotation = Quaternion.identity;

				bool isStock = false;
				// The waste card goes to the waste pile position and resets the z stagger. Each
				// stock card steps x by the next stagger entry and moves 0.01 further back in z,
				// which layers the pile.
				if (i == cardCount)
				{
					stockStaggerX += 1.0f;
					stockStaggerZ = 0.0f;
					
					tCard.localPosition = myPlayField.wastePilePosition;
				}
				else
				{
					playfieldStockStaggerXIndex--;
					// Past the end of the stagger table, the spacing continues linearly using the
					// difference between its first two entries. This lets a stock larger than the
					// table still fan out.
					if(playfieldStockStaggerXIndex >= 0)
					{
						stockStaggerX += myPlayField.stockStaggerX[playfieldStockStaggerXIndex];
					}
					else
					{
						// allow less cards to be left in the stock 
						stockStaggerX += myPlayField.stockStaggerX[0] + (myPlayField.stockStaggerX[0] - myPlayField.stockStaggerX[1]) * -playfieldStockStaggerXIndex;
					}
					stockStaggerZ -= 0.01f;
					tCard.localPosition = myPlayField.stockPilePosition + new Vector3(stockStaggerX, 0.0f, stockStaggerZ);
					isStock = true;
				}

				// All stock cards share one sorting pivot, while the waste card sorts against its
				// own child.
				Transform sortingPivot = !isStock ? tCard.GetChild(0) : stockPivotMarkerTransform;

				PatchRenderer[] patchRenderers = tCard.GetComponentsInChildren<PatchRenderer>(true);
				for(int j=0; j < patchRenderers.Length; ++j)
				{
					patchRenderers[j].sortingPivot = sortingPivot;
				}
			}
		}

		if (flipOpenCoro != null) yield return flipOpenCoro;

		if (!logicOnly && SceneryChanger.Inst != null)
			SceneryChanger.Inst.ReapplyScene();
		
		if(!logicOnly && !IsTutorialLevels(false))
		{
			// Both wild cards are placed hidden at the wild pile, face down in their hold
			// animation, with index 1 handled before index 0.
			for(int i=1;i>=0;--i)
			{
				Card card = deck.wildCards[i];
				card.cardType = Card.CardType.Wild;
				tCard = card.root;
				tCard.parent = cardsRoot;
				
				tCard.localScale = Vector3.one;
				tCard.localRotation = Quaternion.identity;
				tCard.localPosition = myPlayField.wildPilePosition;
				
				card.SetWildAvailable(true);
				card.PlayFaceDownWildHold();
				card.SetVisible(false);
			}

            if (deck.wildCards.Length > 0)
			    HudBottomController.Inst.wildGrp.WaitShow();
			
			yield return null;
			
			// The midpoint between the waste and wild piles is converted to UI space of 1214 by
			// 768 with y measured down from the top. For example, viewport (0.5, 0.25) becomes
			// (607, -576).
			Vector3 viewPos = Camera.main.WorldToViewportPoint(wastePileTrans.transform.position + (wildPileTrans.transform.position - wastePileTrans.transform.position) / 2f);
			viewPos.x *= 1214f;
			viewPos.y = (viewPos.y - 1f) * 768f;
			viewPos.z = 0.0f;
			
			TriPeaksWildUI.Inst.uiAnchorPosition = viewPos;
			
			// store the dealt camera's forward vector for comparison in the update
			lastCamForward = camTrans.forward;
		}
		if (!logicOnly)
		{
			// Both wild cards are registered as available on every visual deal, including tutorial
			// levels where they were not placed above. This loop assumes the deck holds at least
			// two wild cards.
			for(int i=0; i < 2; ++i)
			{
				Card wildCard = deck.wildCards[i];
				wildCard.SetWildAvailable(true);
				myWildCards.Add(wildCard); 
			}
		}

        // The volcano cards follow the same steps as the wild cards, at their own play field
        // position. The UI anchor is again taken from the waste–wild midpoint.
        if (VolcanoCardCfg.Inst.IsVolcanoCardEnabled())
        {
            // Add extra volcano cards here if we have them on.
            if (!logicOnly && !IsTutorialLevels(false))
            {
                for (int i = 1; i >= 0; --i)
                {
                    Card card = deck.volcanoCards[i];
                    card.cardType = Card.CardType.Volcano;
                    tCard = card.root;
                    tCard.parent = cardsRoot;

                    tCard.localScale = Vector3.one;
                    tCard.localRotation = Quaternion.identity;
                    tCard.localPosition = myPlayField.volcanoCardPosition;

                    card.SetVolcanoAvailable(true);
                    card.PlayFaceDownWildHold();
                    card.SetVisible(false);
                }

                if (deck.volcanoCards.Length > 0)
                    HudBottomController.Inst.volcanoGrp.Show();

                yield return null;

                Vector3 viewPos = Camera.main.WorldToViewportPoint(wastePileTrans.transform.position + (wildPileTrans.transform.position - wastePileTrans.transform.position) / 2f);
                viewPos.x *= 1214f;
                viewPos.y = (viewPos.y - 1f) * 768f;
                viewPos.z = 0.0f;

                TriPeaksWildUI.Inst.uiAnchorPosition = viewPos;

                // store the dealt camera's forward vector for comparison in the update
                lastCamForward = camTrans.forward;
            }
            if (!logicOnly)
            {
                for (int i = 0; i < 2; ++i)
                {
                    Card volcanoCard = deck.volcanoCards[i];
                    volcanoCard.SetVolcanoAvailable(true);
                    myVolcanoCards.Add(volcanoCard);
                }
            }
        }

		// Old cover links are cleared on all hazard and regular cards before being rebuilt, so no
		// link from the previous level survives.
		foreach(Card card in deck.hazardCards)
		{
			card.coversCards.Clear();
			card.coveredByCards.Clear();
		}
		foreach(Card card in deck.cards)
		{
			card.coversCards.Clear();
			card.coveredByCards.Clear();
		}
		
		// The indices in the cover data refer to cardData order, which matches myPFCards order
		// because the layout loop added one card per entry.
		for(int i = 0; i < playfieldCardCount; ++i)
		{
			Card card = myPFCards[i];
			PlayfieldData.CardData cardData = currentLevelPFData.cardData[i];
			
			for(int j = 0; j < cardData.coversCards.Count; ++j)
			{
				card.coversCards.Add(myPFCards[cardData.coversCards[j]]);
			}
			
			for(int j = 0; j < cardData.coveredByCards.Count; ++j)
			{
				card.coveredByCards.Add(myPFCards[cardData.coveredByCards[j]]);
			}
		}
		
        if(!logicOnly)
        {
            // Setting tribute amounts and static cooldown amounts on deal so they are not volatile until after not in play.
            ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
            if(perks != null)
            {
                ClubPerkTributeManager tributeMgr = ClubPerkTributeManager.Inst;

                // Bottom cards are playfield cards that cover nothing, with multi-lock hazards
                // left out. That count and the perk's starting volcano state are stored before
                // play begins.
                if(tributeMgr.LevelContainTributes(trackId, GetCurrentLevelId()) && perks.IsVolcanoIgnited)
                {
                    int bottomCardCount = 0;

                    for(int i = 0; i < playfieldCardCount; ++i)
                    {
                        PlayfieldData.CardData cardData = currentLevelPFData.cardData[i];

                        if(cardData.coversCards.Count == 0 && cardData.cardType != Card.CardType.HazardMultiLock)
                            bottomCardCount += 1;
                    }

                    tributeMgr.bottomCardCount = bottomCardCount;
                    tributeMgr.tributesFound = 0;
                    tributeMgr.levelStartVolcanoErupted = perks.IsVolcanoErupted();
                    tributeMgr.levelStartTributeCount = perks.volcanoCoolDownCounter;
                    tributeMgr.tributeSessionActive = true;
                    tributeMgr.TributeLevelEntered(trackId, GetCurrentLevelId());
                    UnityEngine.Debug.LogFormat("Playfield Bottom Cards Count: {0}, trackId: {1}, levelId: {2}", bottomCardCount, trackId, GetCurrentLevelId());
                }
                else
                {
                    tributeMgr.levelStartVolcanoErupted = perks.IsVolcanoErupted();
                    tributeMgr.levelStartTributeCount = perks.volcanoCoolDownCounter;
                }

                TriPeaksResultsManager.Inst.CachePregamePerkStatus();
            }
        }

		// Hazards that start uncovered are opened right away. Sharks and bait are handled only
		// when Hook is active, and big waves only when WaveBreaker is active.
		if(!logicOnly && myCardsToFlip.Count > 0)
		{
			foreach(Card c in myCardsToFlip)
			{
				if (c.cardType == Card.CardType.HazardTrap || c.cardType == Card.CardType.HazardDynamite || c.cardType == Card.CardType.HazardIce)
				{
					FlipOpenHazardCard(c, logicOnly, true);
				}
				else if(c.cardType == Card.CardType.HazardShark)
				{
					if(IsPowerUpActive(PowerUp.PowerUpType.Hook))
					{
						UpdateMgr.Inst.StartSequence((GameObject)null, DoHook(c, logicOnly));
					}
				}
				else if(c.cardType == Card.CardType.HazardSharkBait)
				{
					if(IsPowerUpActive(PowerUp.PowerUpType.Hook))
					{
						UpdateMgr.Inst.StartSequence((GameObject)null, DoHook(c, logicOnly));
					}
				}
				else if(c.cardType == Card.CardType.HazardBigWave)
				{
					if(IsPowerUpActive(PowerUp.PowerUpType.WaveBreaker))
					{
						UpdateMgr.Inst.StartSequence((GameObject)null, DoWaveBreaker(c, logicOnly));
					}
				}
			}
			myCardsToFlip.Clear();
		}
		
		redealing = false;

		if(!logicOnly)
		{
			checkInput = true;
			isPlayingGame = true;

			gameDuration = 0.0f;
			HardwareEventsUtils.RegisterBackBtnEvent("TriPeaks", OnBackButton);
			HardwareEventsUtils.ResumeBackBtn();
			
			// Normal input is used when the level has no tutorial of either kind or is already
			// completed. Otherwise the matching tutorial sequence starts, and touches go through
			// CheckTutorialInput.
			if ((currentLevelPFData.playfieldTutorialState == TriPeaksTutorial.TutorialState.NoTutorial && currentLevelPFData.playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.NoTutorial) || lsd.completed)
			{
				InputMgr.Inst.onTouchBegin.Subscribe(CheckInput); 
			}
			else
			{
				if (currentLevelPFData.playfieldTutorialState == TriPeaksTutorial.TutorialState.Tutorial1Basic)
					currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence1Basic());
				else if (currentLevelPFData.playfieldTutorialState == TriPeaksTutorial.TutorialState.Tutorial2Streak)
					currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence2Streak());
				else if (currentLevelPFData.playfieldTutorialState == TriPeaksTutorial.TutorialState.Tutorial3Totem)
					currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequenceTotem());
					
				InputMgr.Inst.onTouchBegin.Subscribe(CheckTutorialInput); 
			}
			
			TriPeaksUpsellPowerDialog.Inst.upsellPowersEventstates.ChangeStateTo ("ready");
			
			TriPeaksHUD.Inst.SetInGameBoosters();
			
			// 1.25f works for all cards, no need to have delays for bigger screens.
			// Check sorting groups in their respective animation for the delays used: DacardPrime_DAC_FaceDown
			// IF WE EVER NEED TO REDUCE THIS DELAY, CHECK THE ANIMATIONS FOR THE CARDS AND REDUCE TIME
			if (currentLevelPFData.playfieldTutorialState == TriPeaksTutorial.TutorialState.NoTutorial)
			{
				yield return 1.25f;
				showBuyWildCard = true;
			}
			
			// Input is blocked for one second while the SunShine banner and streak doubler text
			// appear, and the power-up is taken out of the purchased set.
			if (IsPowerUpActive(PowerUp.PowerUpType.SunShine))
			{
				checkInput = false;
				PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.SunShine);
				if (IsPowerUpPurchased(PowerUp.PowerUpType.SunShine))
				{
					savedData.powerUpPurchased &= ~PowerUp.PowerUpType.SunShine;
					TripeaksAnalyticsV2.SendLevelEvent("SunShine");
				}
                TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["streak_doubler_event"], "SFX_powerUpGeneral");
					
				streakDoublerText.SetActive(true);

				yield return 1.0f;
				checkInput = true;
			}
			
			// Input is also blocked for one second while MagicEye starts running in real time.
			if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
			{
				checkInput = false;
				UpdateMgr.Inst.StartSequence((GameObject)null, DoMagicEye(true), SequenceType.RealTime);
				yield return 1.0f;
				checkInput = true;
			}
			
			currentLevelTimerCoro = UpdateMgr.Inst.StartSequence(DoLevelStarTimer());
			
			levelStartTime = CurrentTime.Now();
			
			// Check for multiple undo discount
			BenefitEffect benEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);
			// The discount label is built from the benefit value. For example, a percVal of 0.75
			// gives a percentage of 0.25, shown as "25% off" next to the before and after prices.
			if (benEffect != null)
			{
				// Get before and after prices
				long beforePerkPrice = GetCurrentUndoPrice(false);
				long afterPerkPrice = GetCurrentUndoPrice(true);
				float percentage = 1.0f - benEffect.percVal;
				string effect = string.Format("{0}% off", Mathf.RoundToInt(percentage * 100f));
				HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(
					SmartMoney.AbbreviatePrice(beforePerkPrice),
					SmartMoney.AbbreviatePrice(afterPerkPrice),
					effect);
			}
			// Set the current undo price in the hud
			else
			{
				HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(GetCurrentUndoPrice(true)), null, null);
			}
		}
		
		// The same hold card check as at the start of the deal decides whether the hold card group
		// is shown at the hold pile's position.
		if(!logicOnly && HudBottomController.Inst.holdCardGrp != null && HoldCardConfig.Inst != null  && IslandManager.Inst != null)
		{
			bool enableHoldCard = HoldCardConfig.Inst.IsHoldCardEnabled(trackId, IslandManager.Inst.GetIslandInfoThroughLevelNum(trackId, GetCurrentLevelId()).islandID);
			if(enableHoldCard && !IsTutorialLevels(false))
			{
				HudBottomController.Inst.holdCardGrp.Show(holdPileTrans.transform.localPosition);
			}
		}

		// In a logic-only deal the queued list holds only big waves, and they are opened here
		// without the visual flag.
		if(logicOnly)
		{
			foreach(Card c in myCardsToFlip)
			{
				FlipOpenHazardCard(c, logicOnly, false);
			}
		}
		
		dealing = false;
		
		if (!RalteroHud.Inst.IsShowing)
		{
			RalteroHud.Inst.Show();
		}
	}
}
