/*
 * Runs the in-level power-up and hazard effects as coroutines on the partial TriPeaks class. The
 * power-up handlers follow one pattern: clear the PurchaseRecovery entry, clear the purchased bit
 * in savedData and send an analytics event, show a banner, wait, and then change the card lists.
 * The hazard and tiki routines work mainly on shared lists: myWastePileCards (index 0 is treated
 * as the top), myStockCards (the last element is the next card off the stock), myPlayablePFCards
 * and myPFCards. A logicOnly flag skips the animation, sound and UI while keeping the list
 * changes, so the same routine can run without presentation. Most effects set checkInput to false
 * while they run and clear myUndoInfos afterwards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_0;
using Raltero;
using Random = UnityEngine.Random;

public partial class TriPeaks : Dispatcher {

	#region PowerUps

	/// <summary>
	/// Consumes the MoreTime power-up, restarts the level star timer, and after the banner delay
	/// resets the matching booster button's purchased display.
	/// </summary>
	private IEnumerator GiveMoreTime()
	{
		// The recovery entry is cleared whether or not the power-up was bought in this session;
		// only a purchased power-up also loses its saved bit and sends the analytics event.
		PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.MoreTime);
		if(IsPowerUpPurchased(PowerUp.PowerUpType.MoreTime))
		{
			// The AND with the complement removes only the MoreTime flag and leaves any other
			// purchased power-up bits set.
			savedData.powerUpPurchased &= ~PowerUp.PowerUpType.MoreTime;
			TripeaksAnalyticsV2.SendLevelEvent("MoreTime");
		}
		
		TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["more_time_event"], "SFX_powerUpTime");
		
		if(currentLevelTimerCoro!=null)
		{
			// Stop and restart the timer
			UpdateMgr.Inst.StopSequence(currentLevelTimerCoro);
			// The timer only restarts when a timer sequence is already running, so a level without
			// an active timer gets no timer from this power-up.
			currentLevelTimerCoro = UpdateMgr.Inst.StartSequence(DoLevelStarTimer());
		}

		yield return WaitTimer.Wait(1.2f);

		if (BoosterHUD.Inst != null)
		{
			// Only the first button whose type is MoreTime is updated, because the loop breaks on
			// the first match.
			foreach (var btn in BoosterHUD.Inst.boosterButtons)
			{
				if(btn.type == PowerUp.PowerUpType.MoreTime)
				{
					btn.SetPowerUpPurchasedShow(false, true);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Removes one card from the waste pile. With logicOnly false it plays the drop animation,
	/// reveals the new top card and starts any tiki effect on it, then waits for res.done before
	/// calling onContinue.
	/// </summary>
	private IEnumerator DoGetRidOfWastePileCard(bool logicOnly, Card towardVictimCard=null, Card.PlayDropTopWasteAnimResults res=null, Delegates.Action onContinue=null)
	{	
		// The count is taken before any flip, so the removal branch below always matches the
		// branch that picked the animated card.
		int wastePileCardCount = myWastePileCards.Count;		
		
		if (!logicOnly)
		{
			// if there is only one card left in the waste pile, don't deal another one to
			// cover it.  Instead, flip the one remaining stock card to the waste pile.
			if (wastePileCardCount > 1)
			{
				moveCardCoro = myWastePileCards[0].PlayDropTopWasteAnim(towardVictimCard, res);
			}
			else
			{
				FlipNextStockCard(logicOnly);
				// After FlipNextStockCard the code animates and removes index 1, not index 0, as
				// the lone card it means to drop.
				moveCardCoro = myWastePileCards[1].PlayDropTopWasteAnim(towardVictimCard, res);
			}
		}
		else if (res != null)
		{
			// With logicOnly true no animation will ever set res.done, so it is set here to
			// release any caller waiting on it.
			res.done = true;
		}

		if (wastePileCardCount > 1)
		{
			myWastePileCards.Remove(myWastePileCards[0]);
		}
		else
		{
			myWastePileCards.Remove(myWastePileCards[1]);
		}
		
		if (!logicOnly && myWastePileCards.Count > 0)
		{
			SortWastePile(logicOnly);					
			// After sorting, index 0 is treated as the new top card: it is turned face up and
			// checked for a tiki type.
			Card myNewTopWastePileCard = myWastePileCards[0];		
			myNewTopWastePileCard.ShowFace();
			
			if (myNewTopWastePileCard.cardType == Card.CardType.TikiGolden)
			{
				myNewTopWastePileCard.PlayTikiGoldenDisplay();	
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["golden_tiki_event"], "SFX_powerUpGeneral");
			}
			else if (myNewTopWastePileCard.cardType == Card.CardType.TikiRed)
			{
				myNewTopWastePileCard.PlayRedCardDisplay();		
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["red_event"], "SFX_powerUpGeneral");

				UpdateMgr.Inst.StartSequence(DoTikiRedShow(logicOnly));
			}
			else if (myNewTopWastePileCard.cardType == Card.CardType.TikiBlack)
			{
				myNewTopWastePileCard.PlayBlackCardDisplay();	
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["black_event"], "SFX_powerUpGeneral");

				UpdateMgr.Inst.StartSequence(DoTikiBlackShow(logicOnly));
			}
			else if (myNewTopWastePileCard.cardType == Card.CardType.TikiVolcano)
			{
				myNewTopWastePileCard.PlayVolcanoDisplay();	
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["tiki_volcano_event"], "SFX_powerUpGeneral");

				UpdateMgr.Inst.StartSequence(DoTikiVolcanoShow(logicOnly));
			}
			else if (myNewTopWastePileCard.cardType == Card.CardType.TikiBlossom)
			{
				myNewTopWastePileCard.PlayFlowerBlossomDisplay();	
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["flower_blossom_event"], "SFX_powerUpGeneral");

				UpdateMgr.Inst.StartSequence(DoTikiFlowerBlossomShow(logicOnly));
			}
		}

		// Undo history is cleared, so an undo cannot step back past this removal.
		myUndoInfos.Clear();
		if (!logicOnly)
		{
			TriPeaksWildUI.Inst.HideUndoUI();

			// Holds this coroutine until the drop animation reports completion through the shared
			// result object.
			while (!res.done)
				yield return null;
		}
		
		if (onContinue != null)
		{
			onContinue();
		}
	}

	/// <summary>
	/// Counts down 30 seconds of unpaused time on a dynamite card and then ends the game unless
	/// DynamiteDiffuser is active. In logicOnly mode it does nothing.
	/// </summary>
	private IEnumerator DoIgniteDynamite(Card dynamiteCard, bool logicOnly)
	{
		if (logicOnly)
			yield break;

		if (myUndoInfos != null)
			myUndoInfos.Clear();

		TriPeaksWildUI.Inst.HideUndoUI();
		
		if(dynamiteCard == null) TPL.Warn("TriPeaks.DoIgniteDynamite dynamiteCard is null. A");
		else if(dynamiteCard.isActiveAndEnabled) dynamiteCard.PlayDynamiteCountdown();
		else TPL.Warn("TriPeaks.DoIgniteDynamite dynamiteCard.isActiveAndEnabled = false. A");

		// The paused loop yields without adding to t, so paused time does not count. For example,
		// a 5-second pause makes the explosion come about 35 seconds after ignition.
		for (float t = 0; t < 30; t += Time.deltaTime)
		{
			while(isGamePaused) yield return null;

			yield return null;
		}

		// The diffuser is checked only once, when the countdown runs out; if it is active then,
		// the coroutine ends without ending the game.
		if (IsPowerUpActive(PowerUp.PowerUpType.DynamiteDiffuser))
			yield break;

		EndGame();
		Jukebox.Inst.PlaySFX("SFX_bombExplode");
		
		if(dynamiteCard == null) TPL.Warn("TriPeaks.DoIgniteDynamite dynamiteCard is null. B");
		else if(dynamiteCard.isActiveAndEnabled)
		{
			// The explosion effect is looked up among the dynamite card's children and spawned
			// after EndGame and the explosion sound.
			Spawner explosionFX = dynamiteCard.gameObject.FastGetComponentInChildren<Spawner>();
			
			if(explosionFX == null)
			{
				TPL.Warn("TriPeaks.DoIgniteDynamite explosionFX is null");
				yield break;
			}

			explosionFX.Spawn();
		}
		else TPL.Warn("TriPeaks.DoIgniteDynamite dynamiteCard.isActiveAndEnabled = false. B");
	}

	/// <summary>
	/// Consumes the DynamiteDiffuser power-up and clears the dynamite card as a power-up clear. It
	/// then ends the game if no moves remain.
	/// </summary>
	private IEnumerator DoDynamiteDefuser(Card dynamiteCard, bool logicOnly)
	{
		if (!logicOnly)
		{
			// put on "freeze" any begin operations waiting to start their animations, including move card to waste
			checkInput = false;
			
			PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.DynamiteDiffuser);

			if (IsPowerUpPurchased(PowerUp.PowerUpType.DynamiteDiffuser))
			{
				savedData.powerUpPurchased &= ~PowerUp.PowerUpType.DynamiteDiffuser;
				TripeaksAnalyticsV2.SendLevelEvent("DynamiteDiffuser");
			}

			Jukebox.Inst.PlaySFX("SFX_powerUpRemove");
			TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["bomb_defuser_event"], "SFX_powerUpRemove");

			yield return WaitTimer.Wait(1.2f);
		}
		
		// The last argument marks this as a power-up clear; GetUnlockableMultiLockSingleIndexes
		// returns an empty list for such clears.
		CheckCardClearable(dynamiteCard, true, logicOnly, true);
		
		myUndoInfos.Clear();
		if (!logicOnly)
		{
			TriPeaksWildUI.Inst.HideUndoUI();

			if(IsGameOver(true, false))
			{
				showBuyWildCard = false;
				TriPeaksWildUI.Inst.Hide();
				TriPeaksHUD.Inst.HideEndGameButton();
				EndGame();
			}
		}

		// Input is turned back on in both modes, although only the logicOnly-false path turned it
		// off.
		checkInput = true;
	}

	/// <summary>
	/// Consumes the TouristMap power-up and removes the given trap card by playing its vanish
	/// sequence, then checks for game over.
	/// </summary>
	private IEnumerator DoTouristMap(Card trapCard, bool logicOnly)
	{
		if (!logicOnly)
		{
			// put on "freeze" any begin operations waiting to start their animations, including move card to waste
			checkInput = false;

			PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.TouristMap);

			if (IsPowerUpPurchased(PowerUp.PowerUpType.TouristMap))
			{
				savedData.powerUpPurchased &= ~PowerUp.PowerUpType.TouristMap;
				TripeaksAnalyticsV2.SendLevelEvent("TouristMap");
			}

			Jukebox.Inst.PlaySFX("SFX_powerUpRemove");
			TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["trap_torch_event"], "SFX_powerUpRemove");

			yield return WaitTimer.Wait(1.2f);
		}

		// The vanish coroutine is waited on in both modes, so even a logicOnly call yields frames
		// here.
		var coro = trapCard.PlayTrapVanish();
		while(!coro.IsDone) yield return null;
		
		myUndoInfos.Clear();
		if (!logicOnly)
		{
			TriPeaksWildUI.Inst.HideUndoUI();

			if(IsGameOver(true, false))
			{
				showBuyWildCard = false;
				TriPeaksWildUI.Inst.Hide();
				TriPeaksHUD.Inst.HideEndGameButton();
				EndGame();
			}
		}
		checkInput = true;
	}

	/// <summary>
	/// Consumes the Hook power-up to pull a shark or bait card off the playfield, opening any cards
	/// it covered and re-running player assist if MagicEye is on.
	/// </summary>
	private IEnumerator DoHook(Card sharkOrBaitCard, bool logicOnly)
	{
		if (!logicOnly)
		{
			// put on "freeze" any begin operations waiting to start their animations, including move card to waste
			checkInput = false;
			
			PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.Hook);

			if (IsPowerUpPurchased(PowerUp.PowerUpType.Hook))
			{
				savedData.powerUpPurchased &= ~PowerUp.PowerUpType.Hook;
				TripeaksAnalyticsV2.SendLevelEvent("Hook");
			}

			Jukebox.Inst.PlaySFX("SFX_powerUpRemove");
			TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["shark_hook_event"], "SFX_powerUpRemove");

			yield return WaitTimer.Wait(1.2f);

			sharkOrBaitCard.PlayPeakToWasteAnim(1, true);
			// Random.Range with int arguments returns 0 or 1 here, so the card is flung 10 units
			// left or right at random and 3 units up.
			UpdateMgr.Inst.StartSequence(null, DoMoveCard(sharkOrBaitCard, sharkOrBaitCard.transform.localPosition + new Vector3(Random.Range(0, 2) == 1 ? 10 : -10, 3, 0), 1f, -0.75f, 1.5f, 0, true));

			yield return WaitTimer.Wait(0.2f);
		}
			
		// By passing a card, the function will figure out if this card, or any hidden partner, is part of a special multi reveal, and act accordingly.
		FlipOpenCoveredCards(sharkOrBaitCard, logicOnly);

		// The card is removed from both playfield lists only after FlipOpenCoveredCards has used
		// it to find the cards it was covering.
		myPlayablePFCards.Remove(sharkOrBaitCard);
		myPFCards.Remove(sharkOrBaitCard);
			
		if (!logicOnly)
		{
			if (IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
			{
				// Assist state and the tutorial arrow are reset before PlayerAssist runs again on
				// the changed playfield.
				assistingPlayer = false;
				TriPeaksTutorial.Inst.HideArrow();
				// 1 frame delay for multi layer cards to get cleared and underneath revealed:
				yield return null;
				PlayerAssist(int.MaxValue, 0, 0.5f);
			}
		}
		myUndoInfos.Clear();
		if (!logicOnly)
		{
			TriPeaksWildUI.Inst.HideUndoUI();

			if(IsGameOver(true, false))
			{
				showBuyWildCard = false;
				TriPeaksWildUI.Inst.Hide();
				TriPeaksHUD.Inst.HideEndGameButton();
				EndGame();
			}
		}
		checkInput = true;
	}

	/// <summary>
	/// Consumes the MagicEye power-up, optionally shows its banner, and after half a second calls
	/// PlayerAssist.
	/// </summary>
	private IEnumerator DoMagicEye(bool showHugeWin = true)
	{
		PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.MagicEye);

		if (IsPowerUpPurchased(PowerUp.PowerUpType.MagicEye))
		{
			savedData.powerUpPurchased &= ~PowerUp.PowerUpType.MagicEye;
			TripeaksAnalyticsV2.SendLevelEvent("MagicEye");
		}

		if(showHugeWin)
		{
			TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["magic_eye_event"], "SFX_powerUpGeneral");
		}

		yield return WaitTimer.Wait(0.5f);

		PlayerAssist(int.MaxValue, 0, 0.5f);
	}

	#endregion

	#region Hazards

	/// <summary>
	/// Linear scan of the playable cards for a shark. When none is found it logs a warning, because
	/// a bait with no shark is left.
	/// </summary>
	private bool IsThereSharkInPlayfield()
	{
		bool result = false;
		foreach (Card pfCard in myPlayablePFCards)
		{
			if ((pfCard.cardType == Card.CardType.HazardShark))
			{
				result = true;
				break;
			}
		}
		if (!result)
			Debug.LogWarning("===LONE BAIT WARNING!!!===");
		return result;
	}

	/// <summary>
	/// Linear scan of the playable cards for a shark bait card; it returns false on an empty list.
	/// </summary>
	private bool IsThereSharkBaitInPlayfield()
	{
		bool result = false;
		foreach (Card pfCard in myPlayablePFCards)
		{
			if ((pfCard.cardType == Card.CardType.HazardSharkBait))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Resolves a shark and bait pair. Both cards are removed from the playfield lists before any
	/// animation, so the game state is already updated while the animation plays.
	/// </summary>
	private IEnumerator DoSharkHazardClear(Card sharkCard, Card sharkBaitCard, bool logicOnly)
	{
		myPlayablePFCards.Remove(sharkCard);
		myPlayablePFCards.Remove(sharkBaitCard);
		myPFCards.Remove(sharkCard);
		myPFCards.Remove(sharkBaitCard);

		if (!logicOnly)
		{
			checkInput = false;
			
			Jukebox.Inst.PlaySFX("SFX_sharkMatch");
			
			// The shark moves onto the bait's position, offset 0.1 toward the camera in z so it
			// draws in front, and the coroutine waits for it to arrive.
			var coro = UpdateMgr.Inst.StartSequence(null, DoMoveCard(sharkCard, sharkBaitCard.transform.localPosition + new Vector3(0, 0, -0.1f), 3f, -0.75f, 1.5f, 0, true));

			while(!coro.IsDone) yield return null;
			
			GlobalEmitters.Inst.EmitAt(GlobalEmitters.Inst.splash, sharkBaitCard.transform.position);

			yield return WaitTimer.Wait(0.3f);
			// The opposite signs and the opposite x offsets below send the two cards off in
			// different directions.
			sharkCard.PlayPeakToWasteAnim(-1, true);
			sharkBaitCard.PlayPeakToWasteAnim(1, true);
			UpdateMgr.Inst.StartSequence(null, DoMoveCard(sharkCard, sharkCard.transform.localPosition + new Vector3(-10, 10, 0), 0.3f, -0.75f, 1.5f, 0, true));
			UpdateMgr.Inst.StartSequence(null, DoMoveCard(sharkBaitCard, sharkBaitCard.transform.localPosition + new Vector3(10, 10, 0), 0.3f, -0.75f, 1.5f, 0, true));
			yield return WaitTimer.Wait(0.1f);
		}
		// By passing a card, the function will figure out if this card, or any hidden partner, is part of a special multi reveal, and act accordingly.
		FlipOpenCoveredCards(sharkCard, logicOnly);
		FlipOpenCoveredCards(sharkBaitCard, logicOnly);
		checkInput = true;
	}
	
	/// <summary>
	/// Lists the indexes of still-locked sub-locks that the top waste card opens. Face-value locks
	/// are checked first and suit-only locks (faceValue None) second; wild matches every locked
	/// entry.
	/// </summary>
	private FastList<int> GetUnlockableMultiLockSingleIndexes(Card multiLockCard, bool wild=false, bool logicOnly=false, bool powerUpClear=false)
	{
		FastList<int> result = new FastList<int>(3);
		// Returns an empty list for non-multilock cards, missing or already unlocked lock lists,
		// logicOnly calls and power-up clears.
		if (multiLockCard.cardType != Card.CardType.HazardMultiLock || multiLockCard.hazardMultiLock.multiLockList == null || multiLockCard.hazardMultiLock.IsMultiLockUnlocked() || logicOnly || powerUpClear )
		{
			return result;
		}
		// Matching is always against the current top waste card at index 0.
		Card wastePileCard = myWastePileCards[0];
		// Find number matches.
		for (int i = 0; i < multiLockCard.hazardMultiLock.multiLockList.Length; i++)
		{
			HazardMultiLock.MultiLockSingle mlc = multiLockCard.hazardMultiLock.multiLockList[i];
			if (mlc.locked && mlc.faceValue != Card.FaceValue.None)
			{
				if (mlc.faceValue == wastePileCard.faceValue || wild)
				{
					result.Add(i);
				}
			}
		}
		// Find suit matches.
		for (int i2 = 0; i2 < multiLockCard.hazardMultiLock.multiLockList.Length; i2++)
		{
			HazardMultiLock.MultiLockSingle mlc2 = multiLockCard.hazardMultiLock.multiLockList[i2];
			if (mlc2.locked && mlc2.faceValue == Card.FaceValue.None)
			{
				if (mlc2.suit == wastePileCard.suit || wild)
				{
					result.Add(i2);
				}
			}
		}
		// Example: with locks [5 locked, None/Heart locked, King unlocked] and a 5 of Hearts on
		// top, the first pass adds 0 and the second adds 1, giving [0, 1]; index 2 is skipped
		// because it is unlocked.
		return result;
	}

	/// <summary>
	/// Speed passed to DoMoveCard when the big wave carries a stock card to the waste pile.
	/// </summary>
	private const float bigWaveSpeed = 3f;

	/// <summary>
	/// Runs a big-wave hazard: until the hazard card is cleared, it washes the top stock card onto
	/// the waste pile and then waits bigWaveTimeout seconds of unpaused time before the next wave.
	/// </summary>
	private IEnumerator DoBigWave(Card bigWaveCard, bool logicOnly)
	{
		// Waits for any deal in progress; DoTikiFlowerBlossomShow sets dealing while it moves
		// cards.
		if(!logicOnly)
			while(dealing) yield return null;

		GameObject fxGO = null;
		Anim2dPlayer fxAnim2dPlayer = null;
		
		if (!logicOnly)
		{
			fxGO = bigWavePrefab.Duplicate();
			fxAnim2dPlayer = fxGO.FastGetComponentInChildren<Anim2dPlayer>();
		}
		
		int numWashedAway = 0;
		// The loop only ends when something else marks the card's hazardCleared.
		while (!bigWaveCard.hazardCleared)
		{
			if (myStockCards.Count > 0)
			{
				if (!logicOnly)
				{
					Jukebox.Inst.PlaySFX("SFX_bigwave");
					
					checkInput = false;
					myUndoInfos.Clear();
					TriPeaksWildUI.Inst.HideUndoUI();
				}

				// The last element of myStockCards is the card washed away.
				Card nextStockPileCard = myStockCards[myStockCards.Count - 1];
				// Logic for clearing the next extra card. If it's a wild card and Peek a Boo is active.
				if (IsPowerUpActive(PowerUp.PowerUpType.PeekABoo) && myStockCards.Count - 10 >= 0)	// Stock pile needs at least 10 cards remaining, if there's less, then continue.
				{
					// With PeekABoo active, the card 10 places from the end is the one being
					// previewed, so at least 10 stock cards are needed.
					Card nextExtraCard = myStockCards[myStockCards.Count - 10]; // next hidden star or overlay card
					if (nextExtraCard.suit == Card.Suit.Wild && (nextExtraCard.cardType == Card.CardType.Normal || nextExtraCard.cardType == Card.CardType.NormalBonus))
					{
						if (myWastePileCards.Count > 1)
						{
							// pick someone else in the waste pile that's not part of the power ups. do not include first card up. (where big wave was) random card needs to be ideally a non-booster card
							int randomWastePileIndex = Random.Range(1, myWastePileCards.Count);
							int checkedCount = 0;
							while (myWastePileCards[randomWastePileIndex].cardType != Card.CardType.Normal && checkedCount++ < myWastePileCards.Count)
							{
								if (randomWastePileIndex < myWastePileCards.Count - 1)
								{
									randomWastePileIndex++;
								}
								else
								{
									randomWastePileIndex = 1;
								}
							}
							// The wild preview card takes the suit and face value of the chosen
							// waste card, so it is no longer wild.
							nextExtraCard.suit = myWastePileCards[randomWastePileIndex].suit;
							nextExtraCard.faceValue = myWastePileCards[randomWastePileIndex].faceValue;
							
							if (!logicOnly)
							{
								nextExtraCard.Init();
							}
						}
					}
				}

				myStockCards.Remove(nextStockPileCard);
				numWashedAway++;

				if (!logicOnly)
				{
					GlobalEmitters.Inst.EmitAt(GlobalEmitters.Inst.splash, nextStockPileCard.transform.position);

					var coro = UpdateMgr.Inst.StartSequence(null, DoMoveCard(nextStockPileCard, myPlayField.wastePilePosition + new Vector3(0, 0, -2.5f), bigWaveSpeed, -0.75f, 1.5f, 0, true));

					nextStockPileCard.PlayPeakToWasteAnim(0.3f, true);

					fxAnim2dPlayer.Action("Play_wave");

					yield return WaitTimer.Wait(0.5f);

					GlobalEmitters.Inst.EmitAt(GlobalEmitters.Inst.splash, nextStockPileCard.transform.position);

					checkInput = true;
					// Remaining stock cards are restaggered in reverse: with 3 cards, index 0 gets
					// stockStaggerX[2] and index 2 gets stockStaggerX[0].
					int stockStaggerIndex = myStockCards.Count;
					for (int i = 0; i < myStockCards.Count; i++)
					{
						stockStaggerIndex--;
						UpdateMgr.Inst.StartSequence(null, DoMoveCardRelative(myStockCards[i], new Vector3(myPlayField.stockStaggerX[stockStaggerIndex],0, 0), 20f, 0f, 0, 0));
					}
					lastStockFlickTime = Time.time;
					
					nextStockPileCard.SetVisible(true);

					if(ShouldShowEndGameButton())
					{
						UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
					}

					// Animate the card moving towards the camera to appear to be in the waste deck while keeping it synced with the wave
					Transform t = nextStockPileCard.root;
					t.parent = cardsRoot; // apparently animators don't work with local position of object's that's a child of a parent of the object that has the animator...
					float speedMod = 10;
					float lerpTime = 0;
					// lerpTime rises by 10 times deltaTime up to 12π (about 37.7), so the bobbing
					// lasts about 3.8 seconds, drifting left 3 units per second with a 0.04 sine
					// wobble.
					float lerpTimeEnd = 2 * Mathf.PI * 6;

					while(lerpTime < lerpTimeEnd)
					{
						// A card turned face down stops the whole coroutine here, before it is
						// added to the waste pile.
						if(!nextStockPileCard.FaceUp)
						{
							// just in case it's a switch tutorial card, the tutorial will kill the target flip
							yield break;
						}

						float sinLerpTime = Mathf.Sin(lerpTime);
						Vector3 localPos = t.localPosition + new Vector3(-Time.deltaTime * 3, sinLerpTime * 0.04f, 0);

						t.localPosition = localPos;
						lerpTime += (Time.deltaTime * speedMod);

						yield return null;
					}
					nextStockPileCard.SetVisible(false);
					// Added at the end of the waste list, after it has been hidden.
					myWastePileCards.Add(nextStockPileCard);
				}
				if (logicOnly)
				{
					// In logicOnly mode the wave stops after n washes with chance n/(n+1): 1/2
					// after the first, 2/3 after the second; otherwise it continues at once
					// without the timeout.
					if (Random.value < 1 - 1f/(1 + numWashedAway) )
					{
						break;
					}
					continue;
				}
			}

			// Paused frames do not advance t, so only unpaused time counts toward bigWaveTimeout.
			for (float t = 0; t < bigWaveTimeout; t += Time.deltaTime)
			{
				while(isGamePaused) yield return null;
				
				yield return null;
			}

			// A pending buy-more-stock sequence finishes before the next wave checks the stock.
			if (buyMoreStockCardsCoro != null)
			{
				while (!buyMoreStockCardsCoro.IsDone)
					yield return null;
			}
		}
		if(!logicOnly && fxGO != null)
		{
			DestroyImmediate(fxGO);
		}
	}

	/// <summary>
	/// Consumes the WaveBreaker power-up and clears the big-wave card as a power-up clear, which
	/// can end the waves in DoBigWave.
	/// </summary>
	private IEnumerator DoWaveBreaker(Card bigWaveCard, bool logicOnly)
	{
		if (!logicOnly)
		{
			// put on "freeze" any begin operations waiting to start their animations, including move card to waste
			checkInput = false;
			
			PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.WaveBreaker);

			if (IsPowerUpPurchased(PowerUp.PowerUpType.WaveBreaker))
			{
				savedData.powerUpPurchased &= ~PowerUp.PowerUpType.WaveBreaker;
				TripeaksAnalyticsV2.SendLevelEvent("WaveBreaker");
			}

			TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["wave_breaker_event"], "SFX_powerUpRemove");

			yield return WaitTimer.Wait(1.2f);

			GlobalEmitters.Inst.EmitAt(GlobalEmitters.Inst.splash, bigWaveCard.transform.position);
		}

		CheckCardClearable(bigWaveCard, true, logicOnly, true);
		// The undo and end-game UI updates are skipped in both logicOnly and simulating runs.
		if (!logicOnly && !simulating)
		{
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();

			if (ShouldShowEndGameButton())
			{
				UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
			}
		}
		
		checkInput = true;
	}

	/// <summary>
	/// Consumes the ASongOfIceAndFire power-up and clears the given ice card as a power-up clear,
	/// then updates the end-game button.
	/// </summary>
	private IEnumerator DoASongOfIceAndFire(Card iceCard, bool logicOnly)
	{
		if (!logicOnly)
		{
			// put on "freeze" any begin operations waiting to start their animations, including move card to waste
			checkInput = false;
			
			PurchaseRecovery.ClearPowerUp(PowerUp.PowerUpType.ASongOfIceAndFire);

			if (IsPowerUpPurchased(PowerUp.PowerUpType.ASongOfIceAndFire))
			{
				savedData.powerUpPurchased &= ~PowerUp.PowerUpType.ASongOfIceAndFire;
				TripeaksAnalyticsV2.SendLevelEvent("ASongOfIceAndFire");
			}

			TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["defroster_event"], "SFX_powerUpRemove");

			yield return WaitTimer.Wait(1.2f);
		}

		CheckCardClearable(iceCard, true, logicOnly, true);
		if (!logicOnly && !simulating)
		{
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();

			if (ShouldShowEndGameButton())
			{
				UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
			}
		}
		
		checkInput = true;
	}
	#endregion

	#region Tikis
	/// <summary>
	/// Flower blossom tiki: moves three cards from the waste pile back to the stock, removes the
	/// blossom card from the top of the waste, and then checks for game over.
	/// </summary>
	private IEnumerator DoTikiFlowerBlossomShow(bool logicOnly = false)
	{ 
		// dealing stays true until the end so that DoBigWave waits instead of washing cards away
		// during the move.
		dealing = true;

		if (!logicOnly)
		{
			checkInput = false;
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();
			yield return WaitTimer.Wait(2f); // adding wait before animations start b/c they start too fast to comprehend.
		}
		for (int i = 0; i < 3; i++)
		{
			// AddOneStockFromWaste is called exactly three times, with a 0.1-second gap when
			// animating.
			AddOneStockFromWaste(logicOnly);
			if (!logicOnly)
			{
				yield return WaitTimer.Wait(0.1f);
			}
		}

		if (!logicOnly)
		{
			myWastePileCards[0].PlayFlowerBlossomVanish();
			
			yield return null;
		}

		// Index 0 is taken as the blossom card itself, after the three moves.
		myWastePileCards.Remove(myWastePileCards[0]);

		if (!logicOnly && !simulating)
		{
			myWastePileCards[0].FaceUpSlideBackThenHideReverse();
			yield return null;
			
			if(IsPowerUpActive(PowerUp.PowerUpType.MagicEye))
			{
				PlayerAssist(int.MaxValue, 0, 0.5f);
			}

			if(IsGameOver(true, false))
			{
				showBuyWildCard = false;
				TriPeaksWildUI.Inst.Hide();
				TriPeaksHUD.Inst.HideEndGameButton();
				EndGame();
			}
			else if(myStockCards.Count == 0)
			{
				UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
			}
			
			checkInput = true;
		}
		// The waste pile is sorted in both modes before dealing is released.
		SortWastePile(logicOnly);

		dealing = false;
	}

	/// <summary>
	/// Shakes the main camera with random position and rotation offsets that fade linearly to zero
	/// over duration seconds, then puts the camera back at local zero.
	/// </summary>
	private IEnumerator DoCameraShake(float duration)
	{
		var pp = seasonalParticles.parent;
		
		// The seasonal particles move with the camera during the shake; their original parent is
		// restored at the end.
		seasonalParticles.parent = Camera.main.transform;
		
		float timer = 0;
		
		while (timer < duration)
		{
			timer += Time.deltaTime;

			// Amplitude scales with the remaining fraction. With duration 3 and timer 1.5, the
			// position offset is up to 0.1 and the rotation up to 0.25 degrees per axis.
			var pa = 0.2f * (duration - timer) / duration;
			var ra = 0.5f * (duration - timer) / duration;
			var px = Random.Range(-pa, pa);
			var py = Random.Range(-pa, pa);
			var pz = Random.Range(-pa, pa);

			var rx = Random.Range(-ra, ra);
			var ry = Random.Range(-ra, ra);
			var rz = Random.Range(-ra, ra);

			Camera.main.transform.localPosition = new Vector3(px, py, pz);
			Camera.main.transform.localEulerAngles = new Vector3(rx, ry, rz);
			
			yield return null;
		}

		Camera.main.transform.localPosition = Vector3.zero;
		Camera.main.transform.localEulerAngles = Vector3.zero;
		seasonalParticles.parent = pp;
	}
	
	private IEnumerator DoTikiVolcanoShow(bool logicOnly = false)
	{
		if (!logicOnly)
		{
			checkInput = false;
			yield return WaitTimer.Wait(1.75f);
			Jukebox.Inst.PlaySFX("SFX_volcano");
			// The 3-second shake runs in its own sequence and is not waited on.
			UpdateMgr.Inst.StartSequence(DoCameraShake(3));
		}

		// Clear all volcanoes in waste.
		foreach (Card card in myWastePileCards)
		{
			if (card.cardType == Card.CardType.TikiVolcano || card.cardType == Card.CardType.Volcano)
			{
				myWastePileCards.Remove(card);
				
				if (!logicOnly)
				{
					card.PlayDropTopWasteAnim();
				}
			}
		}

		// Clears random playable cards until 5 clears succeed or MustClearCardCount() returns 0;
		// only calls where CheckCardClearable returns true count toward the 5.
		int cleared=0;
		// Clear random cards while there are still cards to clear.
		while(cleared < 5 && MustClearCardCount() != 0)
		{
			// The card is picked at random from the whole playable list, so a pick that cannot be
			// cleared just uses up an iteration.
			if(CheckCardClearable(myPlayablePFCards[Random.Range(0, myPlayablePFCards.Count)], true, logicOnly, true))
				cleared++;
			
			SortWastePile(logicOnly);

			if (!logicOnly)
			{
				yield return WaitTimer.Wait(0.4f);
			}
		}

		if (!logicOnly && !simulating)
		{
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();

			// assist if player has magic eye active
			if(IsPowerUpActive(PowerUp.PowerUpType.MagicEye)) 
			{
				PlayerAssist(int.MaxValue, 0, 0.5f);
			}

			if(IsGameOver(true, false))
			{
				showBuyWildCard = false;
				TriPeaksWildUI.Inst.Hide();
				TriPeaksHUD.Inst.HideEndGameButton();
				EndGame();
			}
			else if(myStockCards.Count == 0)
			{
				UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
			}
			
			checkInput = true;
		}
		else if (myWastePileCards.Count > 0 && (myWastePileCards[0].cardType == Card.CardType.TikiVolcano || myWastePileCards[0].cardType == Card.CardType.Volcano)) // < remove the volcano on logic only sims
		{
			// In logicOnly or simulating runs, a volcano still on top of the waste pile is removed
			// here.
			myWastePileCards.Remove(myWastePileCards[0]);
		}
	}
	
	/// <summary>
	/// Red tiki: removes TikiRed cards from the waste pile, then clears every playable Diamond or
	/// Heart card that is not a crystal hazard, and checks for game over.
	/// </summary>
	private IEnumerator DoTikiRedShow(bool logicOnly = false)
	{
		if (!logicOnly)
		{
			checkInput = false;
			yield return WaitTimer.Wait(2f);
		}

		// Clear the current card and all other red cards from the waste pile.
		foreach (Card card in myWastePileCards)
		{			
			if(card.cardType == Card.CardType.TikiRed)
			{
				myWastePileCards.Remove(card);
				
				if (!logicOnly)
				{
					card.PlayDropTopWasteAnim();
				}
			}
		}
		SortWastePile(logicOnly);

		if (!logicOnly)
		{
			yield return null;
		}

		// Get a list of all red cards in the playfield.
		List<Card> cardsToClear = new List<Card>();
		// Targets are collected into a separate list first, because clearing cards changes
		// myPlayablePFCards.
		foreach (Card card in myPlayablePFCards)
		{
			if(card.suit == Card.Suit.Diamond || card.suit == Card.Suit.Heart)
			{
				if(card.cardType != Card.CardType.HazardCrystal)
				{
					cardsToClear.Add(card);
				}
			}
		}
		
		// Clear each red card from the playfield.
		for(int i = cardsToClear.Count - 1; i >= 0; i--)
		{
			// Cards are cleared from the end of the collected list, with the waste pile sorted
			// after each one.
			CheckCardClearable(cardsToClear[i], true, logicOnly, true);
			SortWastePile(logicOnly);
			
			if (!logicOnly)
			{
				yield return WaitTimer.Wait(0.3f);
			}
		}
		
		if (!logicOnly && !simulating)
		{
			myUndoInfos.Clear();
			TriPeaksWildUI.Inst.HideUndoUI();
			
			if(IsGameOver(true, false))
			{
				showBuyWildCard = false;
				TriPeaksWildUI.Inst.Hide();
				TriPeaksHUD.Inst.HideEndGameButton();
				EndGame();
			}
			else if(myStockCards.Count == 0)
			{
				UpdateMgr.Inst.StartSequence(DoShowEndGameButton(0.5f));
			}
			
			checkInput = true;
		}
	}
	#endregion

}
