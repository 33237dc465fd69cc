/*
 * Covers the helper actions in a TriPeaks round, the undo of the last move, the streak meter
 * display, card movement and saving when the app pauses or quits. The purchase paths run as
 * UpdateMgr sequences. Undo charges coins and then runs DoUndo, which pops the newest UndoInfo,
 * restores the card lists, streak counters and token bonus, and animates the card back through
 * DoMoveCard. DoRunStreakMeterTargetDelay keeps meterTargetAmount in step with meterCardStreak via
 * GetStreakMeterAmount. DoRunStreakMeter eases the visible bar toward it and fires flower effects
 * and bonuses at fixed thresholds. checkInput and moveCardCoro are shared so that undo waits for
 * any card move in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Ixviro.V1_0;
using UnityEngine;

public partial class TriPeaks : Dispatcher
{
	private IEnumerator DoBuyVolcano()
	{
		// A second request while one is running exits here, before StopTimers, so timers are never
		// stopped twice.
		if (buyVolcanoInProgress)
			yield break;

		buyVolcanoInProgress = true;

		StopTimers();

		bool purchaseSuccess = false;
		bool needToWaitForVIP = false;
		// An owned volcano is consumed directly, so this path needs no dialog and no VIP wait.
		if (StoreInventory.Inst.volcanoCount.Data > 0)
		{
			StoreInventory.Inst.ApplyVolcanoDelta(-1, AnalyticsConstants.Inventory.SOURCE_INGAME_USE, true);
			purchaseSuccess = true;
		}
		else
		{
			TriPeaksUpsellVolcanoDialog.Result result = new TriPeaksUpsellVolcanoDialog.Result();
			// Yielding on the sequence waits until the dialog flow ends; the dialog fills in
			// result.success.
			yield return UpdateMgr.Inst.StartSequence(TriPeaksUpsellVolcanoDialog.Inst.BuyVolcano(result), SequenceType.Normal);

			purchaseSuccess = result.success;
			needToWaitForVIP = true;
		}

		if (purchaseSuccess)
		{
			// Only a dialog purchase waits for the VIP confirmation and purchase UI to go away, so
			// the next volcano card flips only after those screens close.
			if (needToWaitForVIP)
			{
				while (VIPManager.IsVIPAvailable() && TriPeaksUpsellVolcanoDialog.Inst.WaitForVIPConfirmationDialog)
					yield return null;

				yield return 0.5f;
				while (VIPPurchaseUIController.Inst)
					yield return null;
			}

			FlipNextVolcanoCard(false);
		}

		// Timers restart and the guard clears whether or not the purchase succeeded.
		StartTimers();
		buyVolcanoInProgress = false;
		yield return null;
	}

	public void StartBuyUndo(Dispatcher sender)
	{
		UpdateMgr.Inst.StartSequence(DoBuyUndo());
	}

	private IEnumerator DoBuyUndo()
	{
		// With the undo button disabled nothing happens, including hiding the end-game button.
		if (TriPeaksWildUI.Inst.disableUndoButton)
			yield break;

		if (HudBottomController.Inst.endGameGrp.IsShowing)
		{
			TriPeaksHUD.Inst.HideEndGameButton();
		}

		// When boosts and IAP are both available, only input is switched off. Otherwise the no-IAP
		// dialog runs as a real-time sequence.
		if (RalteroApplication.Instance.BoostPurchasingAvailable && IsIAPAvailable.Inst.isIAPAvailable)
		{
			checkInput = false;

		}
		else
		{
			yield return UpdateMgr.Inst.StartSequence(null, ShowNoIAP(), SequenceType.RealTime, true, false);
		}

		yield return null;
	}

	public void ShowNoIAPDialog()
	{
		UpdateMgr.Inst.StartSequence(ShowNoIAP());
	}

	public void Undo(Dispatcher sender)
	{
		// The price is read before currentGameUndoUsedCount is incremented. The later
		// GetCurrentUndoPrice calls in the display code run after the increment. The coins charged
		// are always this first value.
		long price = GetCurrentUndoPrice();

		if (!UserCanWager(price, "undo"))
			return;

		if (!UserCanUndo())
			return;

		currentGameUndoUsedCount++;

		// When a MULT_UNDO_COST benefit applies, the UI shows both the normal and the discounted
		// price. The coin change records the benefit id and the amount saved, normalPrice minus
		// price.
		BenefitEffect benefitEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);
		if (benefitEffect != null)
		{
			long normalPrice = GetCurrentUndoPrice(false);

			// percVal is the multiplier that remains. For example, a percVal of 0.75 gives a
			// discount of 0.25 and the label "25% off".
			float decimalPercentageDiscount = 1 - benefitEffect.percVal;

			//Need surround with value with "%" sign
			string benefitBonusValue = string.Format("{0}% off", Mathf.RoundToInt(decimalPercentageDiscount * 100));

			HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(normalPrice), SmartMoney.AbbreviatePrice(GetCurrentUndoPrice()), benefitBonusValue);

			PlayerData.GetPlayerData().ChangeCoins(-price, new PlayerData.TokenAdjustForLevelInfo("undo", -1, -1, "", benefitEffect.benefitId, (int)(normalPrice - price)), false);

			TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_UNDO_COST, (int)normalPrice);
		}
		else
		{
			HudBottomController.Inst.undoGrp.undoCostUI.SetupPrice(SmartMoney.AbbreviatePrice(GetCurrentUndoPrice(false)));

			PlayerData.GetPlayerData().ChangeCoins(-price, new PlayerData.TokenAdjustForLevelInfo("undo", -1, -1, "", "", 0), false);
		}

		UpdateMgr.Inst.StartSequence(DoUndo());
	}

	// takes back the last move: the card goes back where it came from, with the streak (and the coins) it had
	private IEnumerator DoUndo()
	{
		// With no recorded moves, nothing is charged back and input is left as it was.
		if (myUndoInfos.Count == 0)
			yield break;

		// Input stays off until the card has finished moving back at the end of this method.
		checkInput = false;
		lastUndoFlickTime = Time.time;

		// Waits for any earlier card move, so the undo animation never overlaps another move of
		// the piles.
		while (moveCardCoro != null && !moveCardCoro.IsDone)
			yield return null;

		// Undo history is a stack: the newest entry is taken and removed.
		UndoInfo undoInfo = myUndoInfos[myUndoInfos.Count - 1];
		myUndoInfos.RemoveAt(myUndoInfos.Count - 1);
		Card card = undoInfo.undoCard;

		myWastePileCards.Remove(card);
		// The streak and meter counters come from the snapshot, so the streak meter falls back on
		// its next update.
		currentCardStreak = undoInfo.undoCardStreak;
		meterCardStreak = undoInfo.undoCardStreakMeter;

		// A card drawn from the stock goes back to the end of myStockCards, face down, after the
		// remaining stock cards shift back.
		if (undoInfo.undoType == UndoInfo.UndoType.Stock)
		{
			// move the remaining stock cards back
			int index = myStockCards.Count;
			// index runs from Count-1 down to 0 while i runs up. With three stock cards, i=0 uses
			// stockStaggerX[2], i=1 uses [1] and i=2 uses [0].
			for (int i = 0; i < myStockCards.Count; i++)
			{
				index--;
				UpdateMgr.Inst.StartSequence(null,
					DoMoveCardRelative(myStockCards[i], new Vector3(-myPlayField.stockStaggerX[index], 0f, 0f), 20f));
			}

			myStockCards.Add(card);
			card.FlipFromStockReverse();
		}
		else
		{
			// the cards it uncovered are covered again
			for (int i = 0; i < undoInfo.undoCoversCards.Count; ++i)
			{
				Card coveredCard = undoInfo.undoCoversCards[i];
				// The count is checked before this card is re-added. A covered card that had no
				// coverers was playable, so it leaves the playable list and is turned face down
				// again.
				if (coveredCard.coveredByCards.Count == 0)
				{
					myPlayablePFCards.Remove(coveredCard);
					if (coveredCard.FaceUp)
					{
						coveredCard.Flip();
					}
				}
				coveredCard.coveredByCards.Add(card);
			}

			myPFCards.Add(card);
			myPlayablePFCards.Add(card);

			// Tokens won by the move are taken out of both the round's streak bonus and the
			// player's coins, without an analytics event.
			if (undoInfo.undoTokensAdded > 0)
			{
				streakBonus -= undoInfo.undoTokensAdded;
				PlayerData.GetPlayerData().NO_ANALYTIC_ChangeCoins(-undoInfo.undoTokensAdded, false, true, true);
			}

			ClubPerkTributeManager m = ClubPerkTributeManager.Inst;
			if (m != null && m.tributeSessionActive)
			{
				m.BottomCardUndo(card);
			}

			// The negated x offset plays the waste animation in reverse.
			card.PlayPeakToWasteAnim(-undoInfo.undoXDiff);
		}

		// The waste pile is re-sorted before the card starts moving, since the card was removed
		// from it above.
		SortWastePile();

		// Stored in moveCardCoro so the next undo waits on it. The card moves at three times
		// normal speed with a deeper z arc and rotates back to its recorded z angle.
		moveCardCoro = UpdateMgr.Inst.StartSequence(null,
			DoMoveCard(card, undoInfo.undoCardLocalPosition, 3.0f, -0.75f, 0.0f, undoInfo.undoCardLocalRotationZ, false));
		yield return moveCardCoro;

		// The undo UI is hidden only when the history is empty.
		if (myUndoInfos.Count == 0)
		{
			TriPeaksWildUI.Inst.HideUndoUI();
		}

		checkInput = true;
	}

	public void OnClickRedStarBooster(Dispatcher sender)
	{
		StartBuyRedStarBooster();
	}

	private void StartBuyRedStarBooster()
	{
		UpdateMgr.Inst.StartSequence(DoBuyRedStarBooster());
	}

	private IEnumerator DoBuyRedStarBooster()
	{
		// The analytics event is sent before the dialog opens, whatever the outcome.
		TripeaksAnalyticsV2.SendUIEvent("red_star_booster_dialog", "booster_clicked");
		yield return UpdateMgr.Inst.StartSequence(TriPeaksUpsellRedStarBoosterDialog.Inst.BuyRedStarBooster());
	}

	private void OnApplicationPause(bool pause)
	{
		// Save everything, but only flush to disk when app is paused. 
		// This is meant to try to make sure everything is saved in case the app is terminated. (which is not guaranteed)
		if (pause)
		{
			ForceSaveAll();
		}
		else if (IsMapShowing())
		{
			CrossPromoMgr.Inst.CheckInstallations();
		}
		else
		{
			queueCrossPromoCheck = true;
		}
	}

	private void OnApplicationQuit()
	{
		ForceSaveAll();
	}

	private void ForceSaveAll()
	{
		GamePrefs.Save(savedData, false);
		// Analytics data is saved only when its helper instance exists. FlushAll then writes both
		// saves together.
		if (TriPeaksAnalyticsHelper.Inst != null)
			GamePrefs.Save(TriPeaksAnalyticsHelper.savedData, false);

		GamePrefs.FlushAll();
	}

	ScoringTable GetScoringTable()
	{
		ScoringTable scoringTable = null;
		PlayfieldData playfieldData = GetCurrentPlayfieldData();
		// The current playfield's table takes priority; the global table is the fallback.
		if (playfieldData)
			scoringTable = playfieldData.scoringTable;
		if (!scoringTable)
			scoringTable = TripeaksGlobals.Inst.scoringTable;

		return scoringTable;
	}

	/// <summary>
	/// Maps meterCardStreak to a bar position. Each flower is a streak threshold with a fixed
	/// position: flower1Factor, flower2Factor, and 1 for any later flower. Exact thresholds return
	/// that position. Beyond the last flower, the last position is returned.
	/// </summary>
	private float GetStreakMeterAmount()
	{
		ScoringTable.Flower[] flowers = GetScoringTable().flowers;
		if (flowers == null || flowers.Length == 0)
			return MathUtil.RescaleClamped(meterCardStreak, 0, 20, 0, 1);

		int previousStreakCount = 0;
		float lowEnd = 0;
		for (int i = 0; i < flowers.Length; i++)
		{
			ScoringTable.Flower flower = flowers[i];
			float currentStatic;
			switch (i)
			{
				case 0:
					currentStatic = flower1Factor;
					break;
				case 1:
					currentStatic = flower2Factor;
					break;
				default:
					currentStatic = 1;
					break;
			}

			if (meterCardStreak <= flower.streakCount && meterCardStreak >= previousStreakCount)
			{
				// Flowers with the same threshold as the previous one are skipped without changing
				// lowEnd.
				if (previousStreakCount == flower.streakCount)
					continue;
				if (meterCardStreak == previousStreakCount)
					return lowEnd;
				if (meterCardStreak == flower.streakCount)
					return currentStatic;

				// Between thresholds, the first segment runs from lowEnd to 80% of the way to its
				// position. Later segments run from 20% to 87.5% of the way. With lowEnd 0.3 and a
				// position of 0.6, that range is 0.36 to 0.5625.
				float returnLowEnd;
				if (i == 0)
					returnLowEnd = lowEnd;
				else
					returnLowEnd = (lowEnd * (4) + currentStatic) * 0.2f;
				float returnHighEnd;
				if (i == 0)
					returnHighEnd = (lowEnd + currentStatic * (4)) * 0.2f;
				else if (i < 1)
					returnHighEnd = currentStatic;
				else
					returnHighEnd = (lowEnd + currentStatic * (7)) * 0.125f;
				return MathUtil.Rescale(meterCardStreak, previousStreakCount, flower.streakCount,
										 returnLowEnd, returnHighEnd);
			}
			else
			{
				lowEnd = currentStatic;
				previousStreakCount = flower.streakCount;
			}
		}

		return lowEnd;
	}

	private IEnumerator DoRunStreakMeterTargetDelay()
	{
		// When the computed amount changes, the new value waits up to half a second before it is
		// applied. A further change ends the wait early, and that change is picked up on the next
		// pass.
		meterTargetAmount = GetStreakMeterAmount();
		while (true)
		{
			yield return null;
			float newTargetAmount = GetStreakMeterAmount();
			if (newTargetAmount != meterTargetAmount)
			{
				for (float f = 0; f < 0.5f; f += Time.deltaTime)
				{
					yield return null;
					float targetAmount2 = GetStreakMeterAmount();
					if (targetAmount2 != newTargetAmount)
						break;
				}
			}
			meterTargetAmount = newTargetAmount;
		}
	}

	private IEnumerator DoRunStreakMeter()
	{
		// Without an animation player, neither the meter nor its target coroutine runs.
		if (!streakAnimPlayer)
			yield break;

		UpdateMgr.Inst.StartSequence(ref streakMeterInnerCoro, null, DoRunStreakMeterTargetDelay());

		while (!streakMeterScalerRoot)
			yield return null;

		Vector3 scalerScale = streakMeterScalerRoot.localScale;
		// Starting below zero makes the first rise past the first threshold play the two intro
		// sections.
		float amount = -0.1f, maxAmount = amount;
		BlueJuiceFXController fxCtrl = BlueJuiceFXController.Inst;
		while (true)
		{
			float targetAmount = meterTargetAmount;
			float newAmount = Ease.Towards(amount, targetAmount, 0.9995f);

			if (amount < -0.015625f &&
				newAmount >= -0.015625f)
			{
				streakAnimPlayer.Action("Play_Section0");
				for (float f = 0; f < (11f / 15f); f += Time.deltaTime)
					yield return null;
				streakAnimPlayer.Action("Play_Section1");
				for (float f = 0; f < (10f / 15f); f += Time.deltaTime)
					yield return null;
			}
			// maxAmount holds the peak reached, so each threshold effect fires once per climb. It
			// is re-armed only after the bar drops below zero.
			if (maxAmount < 0.274375f &&
				newAmount >= 0.274375f)
			{
				fxCtrl.TriggerBlueJuice(streakBar1Root, lastCardClearedClicked.root,
										 0.75f, 1.25f, new Vector3(-0.03f, 0, -0.1f), new Vector3(-0.12f, 0, -0.1f));
				for (float f = 0; f < 1; f += Time.deltaTime)
					yield return null;

				streakAnimPlayer.Action("Play_Flower1");
				Jukebox.Inst.PlaySFX("SFX_streakMeter1");
				for (float f = 0; f < (4f / 15f); f += Time.deltaTime)
					yield return null;
				streakAnimPlayer.Action("Play_Section2");
				for (float f = 0; f < 2.5f / 15f; f += Time.deltaTime)
					yield return null;
				// Bonus tokens are paid only when the scoring table has at least three flowers;
				// the animations play either way.
				if (GetScoringTable().flowers.Length >= 3)
				{
					streakBonus += WinTokens(GetScoringTable().flowers[0].bonusAmount,
											  streakBar3Root.position + TripeaksGlobals.Inst.streakBonusOffset,
											  Text.Inst["streak_bonus"] + "\n[[tok]] {0:n0} !!");
				}
				for (float f = 0; f < 0.5f; f += Time.deltaTime)
					yield return null;
			}
			if (maxAmount < 0.630375f &&
				newAmount >= 0.630375f)
			{
				fxCtrl.TriggerBlueJuice(streakBar2Root, lastCardClearedClicked.root,
										 0.75f, 1.25f, new Vector3(-0.03f, 0, -0.1f), new Vector3(-0.12f, 0, -0.1f));
				for (float f = 0; f < 1; f += Time.deltaTime)
					yield return null;

				streakAnimPlayer.Action("Play_Flower2");
				Jukebox.Inst.PlaySFX("SFX_streakMeter2");
				for (float f = 0; f < (4f / 15f); f += Time.deltaTime)
					yield return null;
				streakAnimPlayer.Action("Play_Section3");
				for (float f = 0; f < 2.5f / 15f; f += Time.deltaTime)
					yield return null;
				if (GetScoringTable().flowers.Length >= 3)
				{
					streakBonus += WinTokens(GetScoringTable().flowers[1].bonusAmount,
											  streakBar3Root.position + TripeaksGlobals.Inst.streakBonusOffset,
											  Text.Inst["streak_bonus"] + "\n[[tok]]{0:n0} !!");
				}
				for (float f = 0; f < 0.5f; f += Time.deltaTime)
					yield return null;
			}
			if (maxAmount < 0.984375f &&
				newAmount >= 0.984375f)
			{
				fxCtrl.TriggerBlueJuice(streakBar3Root, lastCardClearedClicked.root,
										 0.75f, 1.25f, new Vector3(-0.03f, 0, -0.1f), new Vector3(-0.12f, 0, -0.1f));
				for (float f = 0; f < 1; f += Time.deltaTime)
					yield return null;

				streakAnimPlayer.Action("Play_Star");
				Jukebox.Inst.PlaySFX("SFX_streakCongrats");
				streakStar = true;
				for (float f = 0; f < (4f / 15f); f += Time.deltaTime)
					yield return null;
				for (float f = 0; f < 2.5f / 15f; f += Time.deltaTime)
					yield return null;
				if (GetScoringTable().flowers.Length >= 3)
				{
					streakBonus += WinTokens(GetScoringTable().flowers[2].bonusAmount,
											  streakBar3Root.position + TripeaksGlobals.Inst.streakBonusOffset,
											  Text.Inst["streak_star_bonus"] + "\n[[tok]]{0:n0} !!");
				}
				TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["streak_star_event"],
												  "SFX_perfectGame");
				TriPeaksPoiAnimController.Inst.playPoiJumpAcrossScreen();
				for (float f = 0; f < 0.5f; f += Time.deltaTime)
					yield return null;
			}
			// On a drop below zero, the rollback animations play for each tier the peak reached,
			// highest first. maxAmount still holds the old peak here and is reset below.
			if (amount >= 0 && newAmount < 0)
			{
				if (maxAmount >= 0.984375f)
					for (float f = 0; f < 4f / 15f; f += Time.deltaTime)
						yield return null;
				else
				{
					streakAnimPlayer.Action("Play_Section0to-1");
					for (float f = 0; f < (11f / 15f); f += Time.deltaTime)
						yield return null;
				}

				if (maxAmount >= 0.630375f)
				{
					streakAnimPlayer.Action("Play_Section3to2");
					for (float f = 0; f < (10f / 15f); f += Time.deltaTime)
						yield return null;
					for (float f = 0; f < 4f / 15f; f += Time.deltaTime)
						yield return null;
				}

				if (maxAmount >= 0.274375f)
				{
					streakAnimPlayer.Action("Play_Section2to1");
					for (float f = 0; f < (10f / 15f); f += Time.deltaTime)
						yield return null;
					for (float f = 0; f < 4f / 15f; f += Time.deltaTime)
						yield return null;
				}

				if (maxAmount >= 0)
				{
					streakAnimPlayer.Action("Play_Section1to0");
					for (float f = 0; f < 4f / 15f; f += Time.deltaTime)
						yield return null;
				}
			}
			amount = newAmount;
			if (amount > 0 && amount > maxAmount)
				maxAmount = amount;
			// A negative amount replaces the positive peak, which re-arms every threshold.
			if (amount < 0 && amount < maxAmount)
				maxAmount = amount;
			// Negative amounts show as an empty bar, and the cap is shown only while the bar has
			// width.
			scalerScale.x = MathUtil.Max(0, amount);
			streakMeterScalerRoot.localScale = scalerScale;

			if (scalerScale.x > 0)
			{
				TriPeaksHUD.Inst.streakcap.SetActive(true);
			}
			else
			{
				TriPeaksHUD.Inst.streakcap.SetActive(false);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Eases with sin over 0 to π/2, advanced by deltaTime times speedMod, so a move takes about
	/// 1.57/speedMod seconds, or 0.52 s at speed 3. The arc offset is scaled by sin(2t), which is
	/// zero at both ends. zAngleMod rotates relative to the start; otherwise zAngleReset lerps the
	/// angle to zero.
	/// </summary>
	private IEnumerator DoMoveCard(Card card, Vector3 to, float speedMod = 1, float zMod = -1 / 2.0f, float yMod = 0, float zAngleMod = 0, bool zAngleReset = true)
	{
		card.isMoving = true;
		card.SetVisible(true);
		Transform t = card.root;
		t.parent = cardsRoot;
		Vector3 origCardPosition = t.localPosition;
		Vector3 origEulerAngles = t.localEulerAngles;

		float lerpTime = 0f, lerpTimeEnd = Mathf.PI / 2;
		while (lerpTime < lerpTimeEnd)
		{
			float sinLerpTime = Mathf.Sin(lerpTime);
			Vector3 localPos = MathUtil.Lerp(origCardPosition, to, sinLerpTime) + new Vector3(0, yMod, zMod) * Mathf.Sin(lerpTime * 2f);
			t.localPosition = localPos;
			if (zAngleMod != 0)
				t.localEulerAngles = MathUtil.Lerp(origEulerAngles,
													origEulerAngles + new Vector3(0, 0, zAngleMod), sinLerpTime);
			else if (zAngleReset)
				t.localEulerAngles = MathUtil.Lerp(origEulerAngles,
													new Vector3(0, 0, 0), sinLerpTime);
			lerpTime += Time.deltaTime * speedMod;
			yield return null;

			// If something else moved the card during the frame, the start and the target shift by
			// the same offset, so that offset is kept.
			Vector3 diffFromElsewhere = t.localPosition - localPos;
			if (diffFromElsewhere != Vector3.zero)
			{
				origCardPosition += diffFromElsewhere;
				to += diffFromElsewhere;
			}
		}
		// Snaps exactly to the target, then recalculates renderer bounds before the card is marked
		// as no longer moving.
		t.localPosition = to;

		foreach (PatchRenderer pr in card.GetComponentsInChildren<PatchRenderer>(true))
		{
			if (pr.root)
				pr.RecalculateBounds(false);
		}
		card.isMoving = false;
	}

	private IEnumerator DoMoveCardRelative(Card card, Vector3 by, float speedMod = 1f, float zMod = -0.5f, float yMod = 0, float zAngleMod = 0)
	{
		// The target is fixed from the card's position when the sequence is created. The angle is
		// never reset.
		return DoMoveCard(card, card.root.localPosition + by, speedMod, zMod, yMod, zAngleMod, false);
	}

	public bool WonGame()
	{
		// The game counts as won when no playable field cards remain or when MustClearCardCount
		// reports none left.
		if (myPlayablePFCards.Count <= 0)
			return true;

		return MustClearCardCount() == 0;
	}

	public void EndGame(Dispatcher sender = null)
	{
		TriPeaksActiveGameInfo info = TriPeaksActiveGameInfo.Inst;

		UpdateMgr.Inst.StartSequence(DoGameEnded(false));
	}
}
