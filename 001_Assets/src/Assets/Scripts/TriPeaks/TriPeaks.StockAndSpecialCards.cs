/*
 * Moves cards onto the waste pile from the stock, the wild pile, the volcano pile and the hold
 * slot, and keeps the card lists, the streak meter, undo history and on-screen layout in step. The
 * waste list treats index 0 as its top card, while the stock list treats its last element as its
 * top. Every method takes a logicOnly flag that still updates the lists and counters but skips
 * animation, sound, tutorial and HUD work. moveCardCoro is shared state: it holds the latest
 * card-move sequence, acts as a busy flag for stock flips and holds, and is handed to
 * WaitToEnableUndo. Each insertion into the waste pile is followed by SortWastePile, which
 * re-stacks and re-faces the pile once the cards stop moving.
 */
using System.Collections;
using Facebook.Unity;
using Ixviro.V1_0;
using UnityEngine;

public partial class TriPeaks : Dispatcher
{	
	/// <summary>
	/// Flips the top stock card onto the waste pile, fills in a suit and face value for unassigned
	/// cards, records an undo step, sets the streak meter back to a lower tier and starts any tiki
	/// event tied to the card's type.
	/// </summary>
	private void FlipNextStockCard(bool logicOnly = false, bool checkMissedMoves = true, bool playerInitiated = true)
	{
		// Since && binds tighter than ||, the undo/busy check applies only to player-initiated
		// flips, while an empty stock always aborts; DoHoldCard relies on this by passing
		// playerInitiated false while its own move is still running.
		if ((undoing || (moveCardCoro != null && !moveCardCoro.IsDone)) && playerInitiated || myStockCards.Count == 0) return;
		
		Card card = myStockCards[myStockCards.Count - 1];
		// A card with Suit.None has no value yet and copies one from a random waste card; with
		// PeekABoo active the filling is done ten cards deep instead of on the top card.
		if (!IsPowerUpActive(PowerUp.PowerUpType.PeekABoo))
		{
			if (card.suit == Card.Suit.None)
			{
				// Needs at least two waste cards, because index 0, the current top, is never used
				// as a source.
				if ((card.cardType == Card.CardType.Normal || card.cardType == Card.CardType.NormalBonus) && myWastePileCards.Count > 1)
				{
					// Unity's integer Random.Range excludes its upper bound, so with 5 waste cards
					// wasteIndex is 1 to 4.
					int wasteIndex = UnityEngine.Random.Range(1, myWastePileCards.Count); // never select the top card which we need
					// The loop walks forward looking for a Normal card, wrapping from the last
					// index back to 1; tries caps it at Count - 1 steps, after which whatever
					// index it stopped on is used even if that card is not Normal.
					int tries = myWastePileCards.Count;
					while (myWastePileCards[wasteIndex].cardType != Card.CardType.Normal && --tries > 0)
					{
						// fail safe -- make sure we don't infinitely loop
						if (wasteIndex < myWastePileCards.Count - 1)
						{
							wasteIndex++;
						}
						else
						{
							// hmmm, last card got filtered out -- choose first
							wasteIndex = 1;
						}
					}
				
					// Only suit and faceValue are copied; the stock card keeps its own cardType,
					// so a NormalBonus card stays a bonus card.
					card.suit = myWastePileCards[wasteIndex].suit;
					card.faceValue = myWastePileCards[wasteIndex].faceValue;
				
					if (!logicOnly)
						card.Init();
				}
			}
		}
		else
		{
			// With 12 stock cards the target is index 2, ten places below the top at index 11;
			// with fewer than 10 cards nothing is filled in.
			if (myStockCards.Count - 10 >= 0) // peak at the last card to make sure the next few cards are "good", just by selecting from the waste pile again
			{
				Card card1 = myStockCards[myStockCards.Count - 10];
				if (card1.suit == Card.Suit.None)
				{
					if (card1.cardType == Card.CardType.Normal || card1.cardType == Card.CardType.NormalBonus)
					{
						if (myWastePileCards.Count > 1)
						{
							int wasteIndex = UnityEngine.Random.Range(1, myWastePileCards.Count); // never select the top card which we need
							int tries = myWastePileCards.Count;
							while (myWastePileCards[wasteIndex].cardType != Card.CardType.Normal && --tries > 0)
							{
								Debug.Log("wtf1");
								// fail safe -- make sure we don't infinitely loop
								if (wasteIndex < myWastePileCards.Count - 1)
								{
									wasteIndex++;
								}
								else
								{
									// hmmm, last card got filtered out -- choose first
									wasteIndex = 1;
								}
							}
						
							card1.suit = myWastePileCards[wasteIndex].suit;
							card1.faceValue = myWastePileCards[wasteIndex].faceValue;
						
							if (!logicOnly)
								card1.Init();
						}
					}
				}
			}
		}
		
		if (!logicOnly)
		{
			// A flip while a playable move still exists counts as a missed card; the inner
			// checkMissedMoves test repeats the outer one.
			if (checkMissedMoves && AnyMovesLeft())
			{
				if (checkMissedMoves)
				{
					NotifyMissedCards();
					
					missedACard = true;
				}
			}

			TriPeaksTutorial.Inst.waitForActionStockCard = false;
			TriPeaksTutorial.Inst.waitForActionPFCard = false;
			TriPeaksTutorial.Inst.waitForActionWildCard = false;

			// Any stock flip resets the invalid-move count and the assist timer.
			invalidMovesCount = 0;
			assistTimer = 0f;
			
			if (!IsTutorialLevels())
			{
				// Tutorial levels record no undo steps and show no undo price.
				UndoInfo undoInfo = new UndoInfo();


				// The history is capped at 128 entries by dropping the oldest one before
				// appending.
				if (myUndoInfos.Count >= 128)
				{
					myUndoInfos.RemoveAt(0);
				}

				// The card has not yet been inserted into the waste pile, so this checks that a
				// waste card existed before the flip; the very first flip of a game records no
				// undo step.
				if (myWastePileCards.Count > 0)
				{
					myUndoInfos.Add(undoInfo);
					myUndoInfos[myUndoInfos.Count - 1].undoType = UndoInfo.UndoType.Stock;
					myUndoInfos[myUndoInfos.Count - 1].undoCard = card;
					// The position is read before DoMoveCard starts, so undo has the card's spot
					// in the stock.
					myUndoInfos[myUndoInfos.Count - 1].undoCardLocalPosition = card.transform.localPosition;
					myUndoInfos[myUndoInfos.Count - 1].undoCardStreak = currentCardStreak;
					myUndoInfos[myUndoInfos.Count - 1].undoCardStreakMeter = meterCardStreak;
				}

				BenefitEffect undoRatio = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);
				if (undoRatio != null)
				{
					long originalPrice = this.GetCurrentUndoPrice();
					long discountedPrice = this.GetCurrentUndoPrice(true);

					// percVal is the price multiplier, so 0.75 gives 1 - 0.75 = 0.25, shown as
					// "25% off" next to both prices.
					float percentageDiscount = 1 - undoRatio.percVal;
					string discountText = $"{Mathf.RoundToInt(percentageDiscount * 100)}% off";
					HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(originalPrice), SmartMoney.AbbreviatePrice(discountedPrice), discountText);
				}
				else
				{
					HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(this.GetCurrentUndoPrice(true)));
				}

				if (myWastePileCards.Count > 0)
				{
					TriPeaksWildUI.Inst.ShowUndoUI();
				}
			}
			
			// Undo stays unclickable until WaitToEnableUndo sees this move finish.
			HudBottomController.Inst.undoGrp.DisableClick();
			
			// Storing the handle in moveCardCoro is what makes later player-initiated flips and
			// holds wait for this move.
			moveCardCoro = UpdateMgr.Inst.StartSequence(null,
				DoMoveCard(card, myPlayField.wastePilePosition, 3.0f, -0.75f, 0.0f, 0.0f, true));

			// Neither PeekABoo nor SneakPeek plays the stock flip animation here.
			if (!IsPowerUpActive(PowerUp.PowerUpType.PeekABoo) && !IsPowerUpActive(PowerUp.PowerUpType.SneakPeek))
			{
				card.FlipFromStock();
			}

			// The flipped card is still in the stock at this point, so Count - 3 is two places
			// below it.
			if (IsPowerUpActive(PowerUp.PowerUpType.SneakPeek) && myStockCards.Count - 3 >= 0)
			{
				myStockCards[myStockCards.Count - 3].FlipToFaceUp();
			}
			
			// Repoints every patch renderer, inactive ones included, at the card root's first
			// child for sorting.
			Transform wastePilePatchPivot = card.root.GetChild(0);
			PatchRenderer[] cardPatchRenderers = card.GetComponentsInChildren<PatchRenderer>(true);
			foreach (PatchRenderer pr in cardPatchRenderers)
			{
				pr.sortingPivot = wastePilePatchPivot;
			}
				
			// Index 0 is still the previous top card here; a golden tiki there is made to vanish
			// as it gets covered.
			if (myWastePileCards.Count > 0 && myWastePileCards[0].cardType == Card.CardType.TikiGolden)
			{
				myWastePileCards[0].PlayTikiGoldenVanish();
			}
		}

		
		// The list changes run in both modes, so logicOnly calls change the game state exactly
		// like visible flips.
		myWastePileCards.Insert(0, card);
		myStockCards.Remove(card);
		
		SortWastePile(logicOnly);
		
		// check for streak in scoring table and advance meter if possible
		currentCardStreak = 0;
		// The meter drops to the largest flower streakCount not above its current value: with
		// flowers at 3, 6 and 9, a meter of 7 becomes 6, 6 stays 6, and 2 becomes 0.
		int nextStreakCount = 0;
		foreach (ScoringTable.Flower f in GetScoringTable().flowers)
		{
			if (f.streakCount <= meterCardStreak && f.streakCount > nextStreakCount)
			{
				nextStreakCount = f.streakCount;
			}
		}
		meterCardStreak = nextStreakCount;
		
		if (!logicOnly)
		{
			// move remaining stock cards forward
			int index = myStockCards.Count;
			// index counts down while i counts up, so stock card i moves by stockStaggerX[Count -
			// 1 - i]; with 4 cards left, card 0 uses entry 3 and card 3 uses entry 0.
			for (int i = 0; i < myStockCards.Count; i++)
			{
				index--;
				UpdateMgr.Inst.StartSequence(null,
					DoMoveCardRelative(myStockCards[i], new Vector3(myPlayField.stockStaggerX[index], 0f, 0f), 20f));
			}

			lastStockFlickTime = Time.time;
		}
		
		// The branches read the flipped card's own cardType; the show sequences start even when
		// logicOnly is set and are passed that flag, so their game effects also run without
		// visuals.
		if (card.cardType == Card.CardType.TikiBlack)
		{
			if (!logicOnly)
			{
				// MagicEye assistance is turned off for Black, Red, Blossom and Volcano tikis, not
				// for Golden or Fire.
				if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
				{
					assistingPlayer = false;
				}

				card.PlayBlackCardDisplay();
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["black_event"], "SFX_powerUpGeneral");
				
				if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial2TikiBlack)
				{
					// The tiki tutorial runs only on the playfield set up for it and only when its
					// level has never been played.
					if (GetCurrentLSD().timesPlayed == 0)
					{
						currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence2BlackTiki());
					}
				}
			}
			UpdateMgr.Inst.StartSequence(DoTikiBlackShow(logicOnly));
		}
		else if (card.cardType == Card.CardType.TikiRed)
		{
			if (!logicOnly)
			{
				if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
				{
					assistingPlayer = false;
				}

				card.PlayRedCardDisplay();
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["red_event"], "SFX_powerUpGeneral");
				
				if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial1TikiRed)
				{
					if (GetCurrentLSD().timesPlayed == 0)
					{
						currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence1RedTiki());
					}
				}
			}
			UpdateMgr.Inst.StartSequence(DoTikiRedShow(logicOnly));
		}
		else if (card.cardType == Card.CardType.TikiGolden)
		{
			if (!logicOnly)
			{
				card.PlayTikiGoldenDisplay();
				
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["golden_tiki_event"], "SFX_powerUpGeneral");

				if (GetCurrentPlayfieldData().playfieldTutorialTikiState ==
				    TriPeaksTutorial.TutorialTikiState.Tutorial3TikiGolden)
				{
					if (GetCurrentLSD().timesPlayed == 0)
					{
						currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence3GoldenTiki());
					}
				}
				
				// A golden tiki starts no show sequence; it clears all undo history, so earlier
				// steps can no longer be undone.
				myUndoInfos.Clear();
				TriPeaksWildUI.Inst.HideUndoUI();
			}
		}
		else if (card.cardType == Card.CardType.TikiBlossom)
		{
			if (!logicOnly)
			{
				if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
				{
					assistingPlayer = false;
				}

				card.PlayFlowerBlossomDisplay();
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["flower_blossom_event"], "SFX_powerUpGeneral");

				if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial4TikiBlossom)
				{
					if (GetCurrentLSD().timesPlayed == 0)
					{
						currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence4FlowerBlossomTiki());
					}
				}
			}

			UpdateMgr.Inst.StartSequence(DoTikiFlowerBlossomShow(logicOnly));
		}
		else if (card.cardType == Card.CardType.TikiVolcano)
		{
			if (!logicOnly)
			{
				if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
				{
					assistingPlayer = false;
				}

				card.PlayVolcanoDisplay();
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["volcano_event"], "SFX_powerUpGeneral");

				if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial5TikiVolcano)
				{
					if (GetCurrentLSD().timesPlayed == 0)
					{
						currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence5VolcanoTiki());
					}
				}
			}

			UpdateMgr.Inst.StartSequence(DoTikiVolcanoShow(logicOnly));
		}
		else if (card.cardType == Card.CardType.TikiFire)
		{
			if (!logicOnly)
			{
				card.PlayFireDisplay();
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["defroster_event"], "SFX_powerUpGeneral");
			}

			UpdateMgr.Inst.StartSequence(DoTikiFireShow(logicOnly));
		}
		
		if (!logicOnly && !simulating)
		{
			// With the stock empty, the end-game button appears unless the last card was a
			// Blossom, Red, Black or Volcano tiki, whose show sequences are still running; Golden
			// and Fire cards do show the button.
			if (myStockCards.Count == 0 &&
			    card.cardType != Card.CardType.TikiBlossom &&
			    card.cardType != Card.CardType.TikiRed &&
			    card.cardType != Card.CardType.TikiBlack &&
			    card.cardType != Card.CardType.TikiVolcano)
			{
				UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
			}
			else
			{
				// Re-enables undo clicks once the stock move in moveCardCoro is done.
				WaitToEnableUndo(moveCardCoro);
			}
		}
	}

	/// <summary>
	/// Flips the top stock card like FlipNextStockCard but runs the tiki event named by
	/// debugTikiCardType, whatever the card really is; any other type returns before anything
	/// changes.
	/// </summary>
	public void FlipDebugTikiCard(Card.CardType debugTikiCardType, bool logicOnly = false, bool checkMissedMoves = true)
    {
         // Unlike FlipNextStockCard, the busy and undoing checks apply to every call.
         if (myStockCards.Count == 0 || undoing || (moveCardCoro != null && !moveCardCoro.IsDone)) return;
        
         if (debugTikiCardType != Card.CardType.TikiRed && debugTikiCardType != Card.CardType.TikiBlack && debugTikiCardType != Card.CardType.TikiGolden &&
             debugTikiCardType != Card.CardType.TikiBlossom && debugTikiCardType != Card.CardType.TikiFire && debugTikiCardType != Card.CardType.TikiVolcano)
         {
	         return;
         }

           Card card = myStockCards[myStockCards.Count - 1];
           if (!IsPowerUpActive(PowerUp.PowerUpType.PeekABoo))
           {
               if (card.suit == Card.Suit.None)
               {
                   if (card.cardType == Card.CardType.Normal || card.cardType == Card.CardType.NormalBonus)
                   {
                       int wasteIndex = UnityEngine.Random.Range(1, myWastePileCards.Count); // never select the top card which we need
                       while (myWastePileCards[wasteIndex].cardType != Card.CardType.Normal)
                       {
                           // fail safe -- make sure we don't infinitely loop
                           if (wasteIndex < myWastePileCards.Count + 1)
                           {
                               wasteIndex++;
                           }
                           else
                           {
                               // hmmm, last card got filtered out -- choose first
                               wasteIndex = 1;
                           }
                       }
                   
                       card.suit = myWastePileCards[wasteIndex].suit;
                       card.faceValue = myWastePileCards[wasteIndex].faceValue;
                   
                       if (!logicOnly)
                           card.Init();
                   }
               }
           }
           else
           {
               if (myStockCards.Count - 10 >= 0) // peak at the last card to make sure the next few cards are "good", just by selecting from the waste pile again
               {
                   Card card1 = myStockCards[myStockCards.Count - 10];
                   if (card1.suit == Card.Suit.None)
                   {
                       if (card1.cardType == Card.CardType.Normal || card1.cardType == Card.CardType.NormalBonus)
                       {
                           if (myWastePileCards.Count > 1)
                           {
                               int wasteIndex = UnityEngine.Random.Range(1, myWastePileCards.Count); // never select the top card which we need
                               while (myWastePileCards[wasteIndex].cardType != Card.CardType.Normal)
                               {
                                   // fail safe -- make sure we don't infinitely loop
                                   if (wasteIndex < myWastePileCards.Count + 1)
                                   {
                                       wasteIndex++;
                                   }
                                   else
                                   {
                                       // hmmm, last card got filtered out -- choose first
                                       wasteIndex = 1;
                                   }
                               }
                           
                               card1.suit = myWastePileCards[wasteIndex].suit;
                               card1.faceValue = myWastePileCards[wasteIndex].faceValue;
                           
                               if (!logicOnly)
                                   card1.Init();
                           }
                       }
                   }
               }
           }
		
		      if (!logicOnly)
		      {
		          if (AnyMovesLeft())
		          {
		              if (checkMissedMoves)
		              {
		                  NotifyMissedCards();
		                
		                  missedACard = true;
		              }
		          }

		          TriPeaksTutorial.Inst.waitForActionStockCard = false;
		          TriPeaksTutorial.Inst.waitForActionPFCard = false;
		          TriPeaksTutorial.Inst.waitForActionWildCard = false;

		          invalidMovesCount = 0;
		          assistTimer = 0f;
		
		          // Unlike FlipNextStockCard, the undo step is recorded on tutorial levels too and
		          // even when the waste pile was empty.
		          UndoInfo undoInfo = new UndoInfo();

		          if (myUndoInfos.Count >= 128)
		          {
		              myUndoInfos.RemoveAt(0);
		          }

		          myUndoInfos.Add(undoInfo);
		          myUndoInfos[myUndoInfos.Count - 1].undoType = UndoInfo.UndoType.Stock;
		          myUndoInfos[myUndoInfos.Count - 1].undoCard = card;
		          myUndoInfos[myUndoInfos.Count - 1].undoCardLocalPosition = card.transform.localPosition;
		          myUndoInfos[myUndoInfos.Count - 1].undoCardStreak = currentCardStreak;
		          myUndoInfos[myUndoInfos.Count - 1].undoCardStreakMeter = meterCardStreak;
		          
		          if (!IsTutorialLevels())
		          {
			          BenefitEffect undoRatio = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);
			          if (undoRatio != null)
			          {
				          long originalPrice = this.GetCurrentUndoPrice();
				          long discountedPrice = this.GetCurrentUndoPrice(true);

				          float percentageDiscount = 1 - undoRatio.percVal;
				          string discountText = $"{Mathf.RoundToInt(percentageDiscount * 100)}% off";
				          HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(originalPrice), SmartMoney.AbbreviatePrice(discountedPrice), discountText);
			          }
			          else
			          {
				          HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(this.GetCurrentUndoPrice(true)));
			          }
			          TriPeaksWildUI.Inst.ShowUndoUI();
		          }
			
		          HudBottomController.Inst.undoGrp.DisableClick();
			
		          moveCardCoro = UpdateMgr.Inst.StartSequence(null,
			          DoMoveCard(card, myPlayField.wastePilePosition, 3.0f, -0.75f, 0.0f, 0.0f, true));

		          if (!IsPowerUpActive(PowerUp.PowerUpType.PeekABoo) && !IsPowerUpActive(PowerUp.PowerUpType.SneakPeek))
		          {
		              card.FlipFromStock();
		          }

		          if (IsPowerUpActive(PowerUp.PowerUpType.SneakPeek) && myStockCards.Count - 3 >= 0)
		          {
		              myStockCards[myStockCards.Count - 3].FlipToFaceUp();
		          }
		
		          Transform wastePilePatchPivot = card.root.GetChild(0);
		          PatchRenderer[] cardPatchRenderers = card.GetComponentsInChildren<PatchRenderer>(true);
		          foreach (PatchRenderer pr in cardPatchRenderers)
		          {
		              pr.sortingPivot = wastePilePatchPivot;
		          }
				
		          if (myWastePileCards[0].cardType == Card.CardType.TikiGolden)
		          {
		              myWastePileCards[0].PlayTikiGoldenVanish();
		          }
		      }
		
		      myWastePileCards.Insert(0, card);
		      myStockCards.Remove(card);
		
		      SortWastePile(logicOnly);
		
		      // check for streak in scoring table and advance meter if possible
		      currentCardStreak = 0;
		      int nextStreakCount = 0;
		      foreach (ScoringTable.Flower f in GetScoringTable().flowers)
		      {
		          if (f.streakCount <= meterCardStreak && f.streakCount > nextStreakCount)
		          {
		              nextStreakCount = f.streakCount;
		          }
		      }
		      meterCardStreak = nextStreakCount;
		
		      if (!logicOnly)
		      {
		          // move remaining stock cards forward
		          int index = myStockCards.Count;
		          for (int i = 0; i < myStockCards.Count; i++)
		          {
		              index--;
		              UpdateMgr.Inst.StartSequence(null,
			              DoMoveCardRelative(myStockCards[i], new Vector3(myPlayField.stockStaggerX[index], 0f, 0f), 20f));
		          }

		          lastStockFlickTime = Time.time;
		      }
		
		      // These branches skip the card's own display animation; only the golden branch
		      // rewrites the card's type, and only when logicOnly is false.
		      if (debugTikiCardType == Card.CardType.TikiBlack)
		      {
		          if (!logicOnly)
		          {	
			          TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["black_event"], "SFX_powerUpGeneral");

		              if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial2TikiBlack)
		              {
		                  if (GetCurrentLSD().timesPlayed == 0)
		                  {
		                      currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence2BlackTiki());
		                  }
		              }
		          }
		          UpdateMgr.Inst.StartSequence(DoTikiBlackShow(logicOnly));
		      }
		      else if (debugTikiCardType == Card.CardType.TikiRed)
		      {
		          if (!logicOnly)
		          {
			          TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["red_event"], "SFX_powerUpGeneral");

		              if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial1TikiRed)
		              {
		                  if (GetCurrentLSD().timesPlayed == 0)
		                  {
		                      currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence1RedTiki());
		                  }
		              }
		          }
		          UpdateMgr.Inst.StartSequence(DoTikiRedShow(logicOnly));
		      }
		      else if (debugTikiCardType == Card.CardType.TikiGolden)
		      {
		          if (!logicOnly)
		          {
		              card.cardType = Card.CardType.TikiGolden;

			          TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["golden_tiki_event"], "SFX_powerUpGeneral");

		              if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial3TikiGolden)
		              {
		                  if (GetCurrentLSD().timesPlayed == 0)
		                  {
		                      currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence3GoldenTiki());
		                  }
		              }
		              myUndoInfos.Clear();
		              TriPeaksWildUI.Inst.HideUndoUI();
		          }
		      }
		      else if (debugTikiCardType == Card.CardType.TikiBlossom)
		      {
		          if (!logicOnly)
		          {
		              // MagicEye assistance is turned off only for the Blossom and Volcano events
		              // here.
		              if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
		              {
		                  assistingPlayer = false;
		              }
			          TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["flower_blossom_event"], "SFX_powerUpGeneral");

		              if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial4TikiBlossom)
		              {
		                  if (GetCurrentLSD().timesPlayed == 0)
		                  {
		                      currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence4FlowerBlossomTiki());
		                  }
		              }
		          }

		          UpdateMgr.Inst.StartSequence(DoTikiFlowerBlossomShow(logicOnly));
		      }
		      else if (debugTikiCardType == Card.CardType.TikiVolcano)
		      {
		          if (!logicOnly)
		          {
		              if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
		              {
		                  assistingPlayer = false;
		              }

		              TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["volcano_event"], "SFX_powerUpGeneral");

		              if (GetCurrentPlayfieldData().playfieldTutorialTikiState == TriPeaksTutorial.TutorialTikiState.Tutorial5TikiVolcano)
		              {
		                  if (GetCurrentLSD().timesPlayed == 0)
		                  {
		                      currentTutorialCoro = UpdateMgr.Inst.StartSequence(DoTutorialSequence5VolcanoTiki());
		                  }
		              }
		          }

		          UpdateMgr.Inst.StartSequence(DoTikiVolcanoShow(logicOnly));
		      }
		      else if (debugTikiCardType == Card.CardType.TikiFire)
		      {
		          if (!logicOnly)
		          {
			          TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["defroster_event"], "SFX_powerUpGeneral");
		          }

		          UpdateMgr.Inst.StartSequence(DoTikiFireShow(logicOnly));
		      }
		
		      if (!logicOnly && !simulating)
		      {
		          // The end-game test reads the card's real cardType, not debugTikiCardType, so a
		          // forced event on an ordinary last card still shows the button.
		          if (myStockCards.Count == 0 &&
		              card.cardType != Card.CardType.TikiBlossom &&
		              card.cardType != Card.CardType.TikiRed &&
		              card.cardType != Card.CardType.TikiBlack &&
		              card.cardType != Card.CardType.TikiVolcano)
		          {
		              UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
		          }
		          else
		          {
		              WaitToEnableUndo(moveCardCoro);
		          }
		      }
	}

	/// <summary>
	/// Stops any sort still running before starting a new one, so two sorts never place the same
	/// cards at once.
	/// </summary>
	private void SortWastePile(bool logicOnly = false)
	{
		if (sortWasteCoro != null && !sortWasteCoro.IsDone)
		{
			UpdateMgr.Inst.StopSequence(sortWasteCoro);
			sortWasteCoro = null;
		}

		sortWasteCoro = UpdateMgr.Inst.StartSequence(DoSortWastePile(logicOnly));
	}

	/// <summary>
	/// Re-stacks the waste pile from its bottom card up to its top card, waiting for moving cards
	/// to land, then shows the top face and hides the faces beneath; with logicOnly it does
	/// nothing.
	/// </summary>
	private IEnumerator DoSortWastePile(bool logicOnly = false)
	{
		if (!logicOnly)
		{
			for (int i = myWastePileCards.Count - 1; i >= 0; i--)
			{
				Card card = myWastePileCards[i];
				
				// The top cards step toward the back by 0.05 each, giving offsets 0, 0.05, 0.10
				// and 0.15 for indices 0 to 3; deeper cards all stay at 0.15.
				float zoffset = 0.15f;
				if (i <= 3)
				{
					zoffset = 0.05f * i;
				}
				
				// Snapping a card that is still flying would cut its move animation short.
				while (card.isMoving) { yield return null; }
				
				card.transform.localPosition = myPlayField.wastePilePosition + new Vector3(0.0f, 0.0f, zoffset);
				card.transform.localEulerAngles = Vector3.zero;
				if (i == 0)
				{
					// A golden tiki on top replays its display only while its golden object is
					// inactive, so it is not restarted while already showing.
					if (card.cardType == Card.CardType.TikiGolden &&
						(bool)card.tikiGoldenGO &&
						!card.tikiGoldenGO.activeSelf)
					{
						card.PlayTikiGoldenDisplay();
					}
					else
					{
						card.ShowFace();
					}
					
				}
				else
				{
					if (i >= 1)
					{
						Card topCard = myWastePileCards[i - 1];

						// The card just under the top, or any card whose upper neighbour is still
						// flying in, keeps its face visible until that neighbour lands, so the
						// pile never shows a blank card mid-move.
						if (i == 1 || topCard.isMoving)
						{
							card.ShowFace();
						}

						while (topCard.isMoving) { yield return null; }
					}
					
					// A covered golden tiki whose golden object is still active plays its vanish
					// instead of a plain face hide.
					if (card.cardType == Card.CardType.TikiGolden &&
					    (bool)card.tikiGoldenGO &&
					    card.tikiGoldenGO.activeSelf)
					{
						card.PlayTikiGoldenVanish();
					}
					else
					{
						card.HideFace();
					}
				}
			}
			
			yield return null; // have to yield at least once or this occasionally doesn't work
		}
	}

	private void WaitToEnableUndo(CoroutineHandle coroInput)
	{
		UpdateMgr.Inst.StartSequence(DoWaitToEnableUndo(coroInput));
	}

	/// <summary>
	/// Waits for the given move to finish, then enables undo clicks only if the undo group is
	/// showing; a null handle leaves undo disabled.
	/// </summary>
	private IEnumerator DoWaitToEnableUndo(CoroutineHandle coroInput)
	{
		if (coroInput != null)
		{
			while (!coroInput.IsDone) { yield return null; }

			if (HudBottomController.Inst.undoGrp.IsShowing)
			{
				HudBottomController.Inst.undoGrp.EnableClick();
			}
		}
	}

	/// <summary>
	/// Plays the first wild card onto the waste pile; it needs at least two wild cards, since index
	/// 1 is shown as the next held wild card.
	/// </summary>
	private void FlipNextWildCard(bool logicOnly = false)
	{
		PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.USE_WILD);
		
		Card card = myWildCards[0];
		if (!logicOnly)
		{
			TriPeaksTutorial.Inst.waitForActionWildCard = false;
			if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
			{
				TriPeaksTutorial.Inst.waitForActionStockCard = false;
				TriPeaksTutorial.Inst.waitForActionPFCard = false;
				invalidMovesCount = 0;
				assistTimer = 0f;
			}
			
			// Using a wild card clears all undo history.
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();
			
			// Removing the card first prevents it from being listed twice when it is inserted at
			// index 0 below.
			if (myWastePileCards.Contains(card))
			{
				myWastePileCards.Remove(card);
			}
			
			card.SetVisible(true);
			// A face-up card is flipped down first so FlipToFaceUp always plays from face down.
			if (card.FaceUp)
			{
				card.Flip();
			}
			card.FlipToFaceUp();
			card.transform.localPosition = myPlayField.wildPilePosition;
			UpdateMgr.Inst.StartSequence(null,
				DoMoveCard(card, myPlayField.wastePilePosition, 3.0f, -0.5f, 0.0f, 0.0f, true));
			
			// The random 0.85 to 1.15 argument gives each use a slightly different sound.
			Jukebox.Inst.PlaySFX("SFX_wildCardUse", UnityEngine.Random.Range(0.85f, 1.15f));

			Card wildCardHold = myWildCards[1];
			wildCardHold.transform.localPosition = myPlayField.wildPilePosition;
			wildCardHold.PlayFaceDownWildHold();

			lastStockFlickTime = Time.time;

			// This flag makes AnyPowerupsUsedThisLevel report true for the rest of the level.
			wildUndoFiveMoreUsedThisLevel = true;
			
			TriPeaksAnalyticsHelper.savedData.totalTimesWildCardUsed++;
			TripeaksAnalyticsV2.SendLevelEvent("wild");
		}
		myWastePileCards.Insert(0, card);
		SortWastePile(logicOnly);
		
		// Analytics data is saved even for logicOnly calls, though the counters only change when
		// logicOnly is false.
		GamePrefs.Save(TriPeaksAnalyticsHelper.savedData);
	}

	/// <summary>
	/// Plays the first volcano card onto the waste pile and starts the volcano show; like the wild
	/// card it needs a second card at index 1 to show as the next one.
	/// </summary>
	private void FlipNextVolcanoCard(bool logicOnly = false)
	{
		PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.USE_VOLCANO);
		
		Card card = myVolcanoCards[0];
		if (!logicOnly)
		{
			if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
			{
				TriPeaksTutorial.Inst.waitForActionStockCard = false;
				TriPeaksTutorial.Inst.waitForActionPFCard = false;
				invalidMovesCount = 0;
				assistTimer = 0f;
			}
			
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();
			
			card.SetVisible(true);
			
			
			card.PlayVolcanoDisplay();
			
			if (card.FaceUp)
			{
				card.Flip();
			}
			
			card.FlipToFaceUp();
			card.transform.localPosition = myPlayField.volcanoCardPosition;
			UpdateMgr.Inst.StartSequence(null,
				DoMoveCard(card, myPlayField.wastePilePosition, 3.0f, -0.5f, 0.0f, 0.0f, true));
			
			Jukebox.Inst.PlaySFX("SFX_wildCardUse", UnityEngine.Random.Range(0.85f, 1.15f));

			// Unlike a volcano tiki from the stock, the show sequence here starts only when
			// logicOnly is false.
			UpdateMgr.Inst.StartSequence(DoTikiVolcanoShow(logicOnly));
			
			Card volcanoCardHold = myVolcanoCards[1];
			volcanoCardHold.transform.localPosition = myPlayField.volcanoCardPosition;
			volcanoCardHold.PlayFaceDownWildHold();

			lastStockFlickTime = Time.time;
			
			TriPeaksAnalyticsHelper.savedData.totalTimesVolcanoCardUsed++;
			TripeaksAnalyticsV2.SendLevelEvent("volcano_card");
		}
		myWastePileCards.Insert(0, card);
		SortWastePile(logicOnly);
		
		GamePrefs.Save(TriPeaksAnalyticsHelper.savedData);
	}

	/// <summary>
	/// Starts a hold or swap and returns its sequence handle, or null when a card move is still
	/// running or when nothing is held yet and stashing would leave no card to play, that is at
	/// most one stock card and fewer than two waste cards.
	/// </summary>
	public CoroutineHandle HoldCard(bool logicOnly = false)
	{
		if ((moveCardCoro != null && !moveCardCoro.IsDone) || (myHoldCard == null && myStockCards.Count <= 1 && myWastePileCards.Count < 2))
		{
			return null;
		}

		return UpdateMgr.Inst.StartSequence(gameObject, DoHoldCard(logicOnly));
	}

	/// <summary>
	/// With no held card, stashes the top waste card; otherwise swaps it with the held card, so
	/// waste [A, B] with held H becomes waste [H, B] with held A.
	/// </summary>
	private IEnumerator DoHoldCard(bool logicOnly = false)
	{
		Card topWasteCard = myWastePileCards[0];
		
		if (!logicOnly)
		{
			if (HudBottomController.Inst.holdCardGrp != null && HudBottomController.Inst.holdCardGrp.IsShowing())
			{
				HudBottomController.Inst.holdCardGrp.PlayFX();
			}

			TriPeaksTutorial.Inst.waitForActionHold = false;
			if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
			{
				TriPeaksTutorial.Inst.waitForActionStockCard = false;
				TriPeaksTutorial.Inst.waitForActionPFCard = false;
				invalidMovesCount = 0;
				assistTimer = 0f;
			}
			
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();
			
			topWasteCard.transform.localPosition = myPlayField.wastePilePosition;
			
			// moveCardCoro now points at the hold animation, which is why the stock flip below
			// passes playerInitiated false to get past the busy check.
			moveCardCoro = UpdateMgr.Inst.StartSequence(null,
				DoMoveCard(topWasteCard, myPlayField.holdCardPosition, 3.0f, -0.5f, 0.0f, 0.0f, true));
		}

		if (myHoldCard == null)
		{
			// awesome, no card yet, stash top card, then update waste top or send the next card to the waste pile
			myHoldCard = topWasteCard;
			myWastePileCards.Remove(myHoldCard);
			
			// When the stashed card was the only waste card, the top stock card is flipped without
			// the missed-move check, so the pile is never left empty.
			if (myWastePileCards.Count < 1)
			{
				FlipNextStockCard(logicOnly, false, false);
			}
			else
			{
				topWasteCard = myWastePileCards[0];
				if (!logicOnly)
				{
					topWasteCard.SetVisible(true);
					topWasteCard.transform.localPosition = myPlayField.wastePilePosition;
					// Reveals the card that was under the stashed one.
					topWasteCard.FaceUpSlideBackThenHideReverse();
				}
			}
		}
		else
		{
			if (!logicOnly)
			{
				myHoldCard.transform.localPosition = myPlayField.holdCardPosition;
				moveCardCoro = UpdateMgr.Inst.StartSequence(null,
					DoMoveCard(myHoldCard, myPlayField.wastePilePosition, 3.0f, -1.0f, 0.0f, 0.0f, true));

				lastStockFlickTime = Time.time;
			}
			
			myWastePileCards.Remove(topWasteCard);
			myWastePileCards.Insert(0, myHoldCard);
			myHoldCard = topWasteCard;
		}

		SortWastePile(logicOnly);

		// Yields whichever move handle was started last, which may be the stock flip's move rather
		// than the hold animation.
		yield return moveCardCoro;
	}
	
	// NASTY HACK for analytics so we don't skew the data vs. runs with no powerups
	private bool AnyPowerupsUsedThisLevel()
	{
		// Returns false only when no powerup flag is active and no wild card, undo or five-more
		// was used this level.
		if (myActivePowerUps == PowerUp.PowerUpType.None && !wildUndoFiveMoreUsedThisLevel)
		{
			return false;
		}

		return true;
	}
}
