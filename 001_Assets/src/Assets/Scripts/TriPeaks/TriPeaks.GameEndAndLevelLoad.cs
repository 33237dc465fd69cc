/*
 * Runs the end of a TriPeaks game and picks which level loads next. DoGameEnded is a coroutine.
 * With logicOnly false it shuts down input, timers, the tutorial and the HUD, and updates level
 * status and goals. It then clears the playfield through ClearPlayfield, shows the completion,
 * time, streak and perk bonuses, reports to clubs, analytics and the leaderboard, and waits for
 * the results screen before saving prefs. With logicOnly true it only works out the token bonuses.
 * The level-selection methods write the static trackId, currentLevelText and bonusLevelId, and
 * GetCurrentPlayfieldData reads them as 1-based indices into the playfield database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Ixviro.V1_0;
using UnityEngine;

public partial class TriPeaks : Dispatcher
{
	/// <summary>
	/// Called with this instance after a win, but only when the leaderboard accepts the reported
	/// progress; null means no listener.
	/// </summary>
	private Delegates.Action<TriPeaks> onLeaderboardProgressReported;

	/// <summary>
	/// Made on the first call of SetLevelToBeLoaded(int, int, bool, bool) and kept, so later calls
	/// pass the same delegate to LoadAndCall.
	/// </summary>
	private Delegates.Action<TriPeaksPreGame> updatePreGameAction;

	/// <summary>
	/// Cached the same way as updatePreGameAction; it only shows the pre-game screen.
	/// </summary>
	private Delegates.Action<TriPeaksPreGame> showPreGameAction;

	/// <summary>
	/// Cached by SetLevelToBeLoaded(Dispatcher); it updates and then shows the pre-game screen in
	/// one call.
	/// </summary>
	private Delegates.Action<TriPeaksPreGame> updateAndShowPreGameAction;

	/// <summary>
	/// Cached by SetNextLevelToBeLoaded; it only updates the pre-game screen.
	/// </summary>
	private Delegates.Action<TriPeaksPreGame> updateNextLevelPreGameAction;

	/// <summary>
	/// With logicOnly true, every presentation, input, analytics and save step is skipped and only
	/// bonus fields change. The simulating flag also skips the first teardown block, the level
	/// completion and star block, and the animated bonus texts. The method yields nested sequences
	/// and timings, so it must run as a sequence.
	/// </summary>
	private IEnumerator DoGameEnded(bool logicOnly = false)
	{
		// The cast truncates, so 95.6 s played gives 95; this value feeds the time-limited win
		// goal below.
		int secondsPlayed = (int)(CurrentTime.Now() - this.levelStartTime).TotalSeconds;
		bool won = this.WonGame();
		// The star cleared here is checked again in the completion block, so a loss can never mark
		// the level as streaked.
		if (!won)
		{
			this.streakStar = false;
		}
		this.wonLastGame = won;
		this.showTikiCheer = won;
		if (!logicOnly && !this.simulating)
		{
			// redealing is set true further down in this block, so a second call during the same
			// teardown returns here before any counter changes.
			if (this.redealing)
			{
				yield break;
			}
			HardwareEventsUtils.UnregisterBackBtnEvent("TriPeaks", this.OnBackButton);
			// Only the timer sequence stops; currentResultsTime keeps its last value and later
			// drives the time bonus and the speeded star.
			UpdateMgr.Inst.StopSequence(this.currentLevelTimerCoro, true);
			this.currentLevelTimerCoro = null;
			if (this.currentResultsTime > 0f)
			{
				if (won)
				{
					this.streakAnimPlayer.Action("Play_starDisplay");
					TriPeaksPoiAnimController.Inst.playPoiJumpVert(null);
				}
			}
			if (HudBottomController.Inst != null)
			{
				HudBottomController.Inst.wildGrp.Hide();
				HudBottomController.Inst.volcanoGrp.Hide();
			}
            if (BoosterHUD.Inst != null)
            {
                BoosterHUD.Inst.Hide();
            }
            // timesPlayed grows on every game, while timesFailed counts losses in a row and resets
            // on a win: lose, lose, win gives 1, 2, 0.
            TriPeaks.LevelStatusData currentLSD = this.GetCurrentLSD();
			currentLSD.timesPlayed++;
			if (won)
			{
				currentLSD.timesFailed = 0;
			}
			else
			{
				currentLSD.timesFailed++;
			}
			LeaderboardEventPlayerData leaderboardEventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
			if (leaderboardEventPlayerData != null)
			{
				leaderboardEventPlayerData.numGamesPlayed++;
			}
			this.streakDoublerText.SetActive(false);
			this.assistingPlayer = false;
			this.isInGame = false;
			this.gamesPlayed++;
			this.redealing = true;
			// A tutorial still running has its four input-check flags set back to true before it
			// is hidden and its sequence stopped.
			if (this.currentTutorialCoro != null && !this.currentTutorialCoro.IsDone)
			{
				TriPeaksTutorial inst = TriPeaksTutorial.Inst;
				inst.checkPlayablePFCardInput = true;
				inst.checkStockCardInput = true;
				inst.checkUndoInput = true;
				inst.checkWildCardInput = true;
				inst.Hide();
				UpdateMgr.Inst.StopSequence(this.currentTutorialCoro, true);
				this.currentTutorialCoro = null;
			}
		}
		// In a logic-only win each streak-meter threshold passed adds its flower's bonus, and only
		// when the table has at least three flowers. A meter of 0.7 passes the first two
		// thresholds and adds flowers[0] and flowers[1]. isPlayingGame is forced true while
		// WinTokensLogicOnly runs and is restored afterwards.
		if (logicOnly && won)
		{
			bool wasPlayingGame = this.isPlayingGame;
			this.isPlayingGame = true;
			float streakMeterAmount = this.GetStreakMeterAmount();
			ScoringTable.Flower[] flowers = this.GetScoringTable().flowers;
			if (streakMeterAmount >= 0.274375f && flowers.Length >= 3)
			{
				this.streakBonus += this.WinTokensLogicOnly(flowers[0].bonusAmount);
			}
			if (streakMeterAmount >= 0.630375f && flowers.Length >= 3)
			{
				this.streakBonus += this.WinTokensLogicOnly(flowers[1].bonusAmount);
			}
			if (streakMeterAmount >= 0.984375f && flowers.Length >= 3)
			{
				this.streakBonus += this.WinTokensLogicOnly(flowers[2].bonusAmount);
			}
			this.isPlayingGame = wasPlayingGame;
		}
		if (!logicOnly)
		{
			TriPeaksHUD.Inst.HideEndGameButton();
			this.isPlayingGame = false;
			this.checkInput = false;
			InputMgr.Inst.onTouchBegin.Unsubscribe(this.CheckTutorialInput);
			InputMgr.Inst.onTouchBegin.Unsubscribe(this.CheckInput);
			TriPeaksWildUI.Inst.Hide();
			this.showBuyWildCard = false;
			// The power-up reset is handed to LoadAndCall, so it runs whenever the pre-game
			// instance becomes available.
			TriPeaksPreGame.LoadAndCall(delegate(TriPeaksPreGame inst)
			{
				inst.ResetPowerUps();
			}, false, false);
			yield return null;
		}
		// Both modes score and clear the stock cards here, and the won flag is passed through.
		yield return this.CalculateAndClearMyStockCards(won, logicOnly);
		// Only in a shown win with optional cards: each multi-lock hazard card that reports
		// unlocked gets a banner, a vanish animation and then its reward.
		if (!logicOnly && won && this.OptionalCardCount() > 0)
		{
			foreach (Card card in this.myPFCards)
			{
				if (card.cardType == Card.CardType.HazardMultiLock && card.hazardMultiLock.IsMultiLockUnlocked())
				{
					TriPeaksHugeWin.Inst.showHugeWin(Text.Inst["totem_unlocked"], "SFX_perfectGame");
					yield return WaitTimer.Wait(1.25f);
					card.PlayMultiLockVanish();
					yield return WaitTimer.Wait(0.35f);
					// Reward text appears 4 units in front of the main camera and 0.1 below it.
					Vector3 vector = Camera.main.transform.position + Camera.main.transform.forward * 4f + new Vector3(0f, -0.1f, 0f);
					// A coin reward uses the setting's percentage of the entry cost through
					// WinTokens; a wild card reward adds one wild to the inventory and shows fixed
					// text.
					if (card.hazardMultiLock.multiLockSetting.rewardSettings.GetLevelRewardType() == HazardMultiLock.MultiLockReward.MultiLockRewardType.CoinsAndStars)
					{
						this.completionBonus += this.WinTokens(card.hazardMultiLock.multiLockSetting.rewardSettings.percentageOfEntryCost, vector, Text.Inst["totem_bonus"] + "\n[[tok]] {0:n0}\u3000!!");
					}
					else if (card.hazardMultiLock.multiLockSetting.rewardSettings.GetLevelRewardType() == HazardMultiLock.MultiLockReward.MultiLockRewardType.WildCard)
					{
						StoreInventory.Inst.ApplyWildDelta(1, AnalyticsConstants.Inventory.SOURCE_TOTEM, true, string.Empty, null);
						this.RisingText(0L, vector, "WILD CARD!", -1f);
					}
					yield return WaitTimer.Wait(1f);
				}
			}
		}
		// Counts only the streak and stock bonuses, because completion and time bonuses are not
		// added yet. With entry cost 500, streak 600 and stock 500 give 1100 > 1000, so the game
		// counts as awesome.
		bool isAwesomeGame = this.streakBonus + this.stockBonus > this.entryCostForCoinCalc * 2L;
		// Becomes true only the first time this level is completed, and it later adds the
		// "unlocked" analytics event.
		bool nextLevelUnlocked = false;
		if (!logicOnly)
		{
			// Cards left is reported as the playfield card count minus the stock card count.
			TripeaksAnalyticsV2.SendCardsLeftEvent("game_end", this.fiveMoreCardsClicked, this.myPFCards.Count - this.myStockCards.Count);
			Jukebox.Inst.PlayMusic("Music_tikiMenu", 1f);
			TriPeaksTutorial.Inst.HideArrow();
			TriPeaks.LevelStatusData currentLSD = this.GetCurrentLSD();
			if (won && !this.simulating)
			{
				if (!currentLSD.completed)
				{
					currentLSD.completed = true;
					PCCompleteLevelsData.CheckProgress();
					TriPeaks.savedData.lastCompletedTrackId = TriPeaks.trackId;
					TriPeaks.savedData.lastCompletedLevelId = this.GetCurrentLevelId();
					nextLevelUnlocked = true;
				}
				if (this.streakStar)
				{
					currentLSD.streaked = true;
					GoalStreakStarData.ReportProgress();
				}
				if (this.currentResultsTime > 0f)
				{
					currentLSD.speeded = true;
					GoalTimeStarData.ReportProgress();
				}
				GoalAllStarData.CheckProgress();
				// Random.Range with ints leaves out the upper bound, so the animation is one of
				// dance1 to dance9.
				this.MoveTiki("dance" + UnityEngine.Random.Range(1, 10).ToString(), 9f, false, SequenceType.Normal, 0f, 0f);
				if (SceneryChanger.Inst != null && SceneryChanger.Inst.GetCurrentSceneName() != "tiki_torch_corner")
				{
					this.CamLookDown(null);
				}
				else
				{
					this.CamLookUp(null);
				}
			}
			// Play-count goals report on every shown game end, win or loss; the win goals inside
			// the next branch report only on a win.
			GoalPlayGamesData.ReportProgress();
			GoalSpecialEventData.ReportProgress(GoalSpecialEventData.ProgressType.PLAY_GAMES, null);
			GoalWinStreakData.ReportProgress(won);
			PCDummyGoalSyncData.ReportProgress();
			if (won)
			{
				GoalWinGamesData.ReportProgress();
				PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.WIN_GAME, 1);
				GoalSpecialEventData.ReportProgress(GoalSpecialEventData.ProgressType.WIN_GAMES, null);
				PCConditionalGoalSyncData.ReportProgress(PCGoalTaskType.WIN_GAME_TIME_LIMIT, secondsPlayed, 1);
			}
			PCConditionalGoalSyncData.ReportProgress(PCGoalTaskType.CARD_STREAK, this.bestCardStreak, 1);
			// The streak meter is reset only after the playfield clear sequence has finished.
			yield return this.ClearPlayfield();
			if (this.streakMeterCoro != null)
			{
				UpdateMgr.Inst.StopSequence(this.streakMeterCoro, true);
				this.streakMeterCoro = null;
			}
			// The meter is collapsed by setting its x scale to zero; y and z are kept.
			this.streakMeterScalerRoot.localScale = new Vector3(0f, this.streakMeterScalerRoot.localScale.y, this.streakMeterScalerRoot.localScale.z);
			if (this.streakAnimPlayer)
			{
				this.streakAnimPlayer.Action("Play_meterWither");
				TriPeaksHUD.Inst.newStreakMeter.SetActive(false);
			}
		}
		// Runs in both modes whenever the application instance and its user settings exist.
		if (Raltero.Api.RalteroApplication.Instance != null && Raltero.Api.RalteroApplication.Instance.UserSettings != null)
		{
			Raltero.Api.RalteroApplication.Instance.UserSettings.SetUserProperty("TriPeaksLuck", this.luckiness);
		}
		// Rising texts stack downward: each one shown lowers the offset by 0.3 from the 0.1 start,
		// and the offset resets between groups.
		float textYOffset = 0.1f;
		if (won)
		{
			// The carried fractional tokens are set aside as zero while the completion and time
			// bonuses are awarded, then added back at the end of this branch.
			float savedLeftoverTokens = this.leftoverFractionalTokens;
			this.leftoverFractionalTokens = 0f;
			ScoringTable scoringTable = this.GetScoringTable();
			float winningBonus = scoringTable.WinningBonus;
			// The truncated results time is multiplied by the factor and capped. For example, 40.7
			// s with factor 0.5 and cap 15 gives min(20, 15) = 15.
			float timeBonusPercent = MathUtil.Min((int)this.currentResultsTime * scoringTable.timeBonusFactor, scoringTable.timeBonusCap);
			if (!logicOnly && !this.simulating)
			{
				// The text key and the sound are both picked by isAwesomeGame.
				string text = (!isAwesomeGame) ? "good_game" : "perfect_game";
				string eventName = (!isAwesomeGame) ? "SFX_perfectGameBigWin" : "SFX_perfectGame";
				Jukebox.Inst.PlaySFX(eventName, 1f);
				Jukebox.Inst.PlaySFX("SFX_stockBonus", 1f);
				// Text position is the camera position, raised by the stack offset, plus 10 units
				// forward scaled by the UI root's z scale.
				long completionWon = this.WinTokens(winningBonus, this.camTrans.position + new Vector3(0f, textYOffset, 0f) + this.camTrans.forward * 10f * this.uiRoot.localScale.z, Text.Inst[text] + "\n[[tok]] {0:n0}\u3000!!");
				textYOffset -= 0.3f;
				this.completionBonus += completionWon;
				// The perk delta is worked out from the whole completionBonus, which includes any
				// coins from a totem reward earlier in this run.
				this.completionBonusBenefit += this.GetCompletionBonusBenefitDelta(this.completionBonus);
				TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_COMPLETION_BONUS, (int)this.completionBonus);
				yield return 0.5f;
				this.timeBonus = this.WinTokens(timeBonusPercent, this.camTrans.position + new Vector3(0f, textYOffset, 0f) + this.camTrans.forward * 10f * this.uiRoot.localScale.z, Text.Inst["time_bonus"] + "\n[[tok]] {0:n0}\u3000!!");
				textYOffset = 0.1f;
				// The perk text shows only when the completion benefit is positive; it has its own
				// offset group starting at 0.1.
				if (this.completionBonusBenefit > 0L)
				{
					yield return 0.5f;
					this.WinTokensInt(this.completionBonusBenefit, this.camTrans.position + new Vector3(0f, textYOffset, 0f) + this.camTrans.forward * 10f * this.uiRoot.localScale.z, "Perk Completion Bonus!!\n[[tok]] {0:n0}\u3000!!", -1f, false);
					textYOffset -= 0.3f;
				}
			}
			else
			{
				// The logic-only path adds the same two bonuses through WinTokensLogicOnly and
				// shows nothing.
				this.completionBonus += this.WinTokensLogicOnly(winningBonus);
				this.timeBonus = this.WinTokensLogicOnly(timeBonusPercent);
			}
			this.leftoverFractionalTokens += savedLeftoverTokens;
		}
		// Runs in both modes and accumulates with +=. In logic-only runs streakBonus already holds
		// any flower bonuses added above.
		this.streakBonusBenefit += this.GetStreakBonusBenefit(this.streakBonus);
		if (this.streakBonus > 0L)
		{
			TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_STREAK_BONUS, (int)this.streakBonus);
		}
		if (!logicOnly)
		{
			if (this.streakBonusBenefit > 0L)
			{
				yield return 0.5f;
				this.WinTokensInt(this.streakBonusBenefit, this.camTrans.position + new Vector3(0f, textYOffset, 0f) + this.camTrans.forward * 10f * this.uiRoot.localScale.z, "Perk Streak Bonus!!\n[[tok]] {0:n0}\u3000!!", -1f, false);
			}
			yield return 0.25f;
			if (won)
			{
				this.MoveTiki("idle3", 9f, true, SequenceType.Normal, 0f, 0f);
				yield return 1.1f;
			}
		}
		if (!logicOnly)
		{
			// Coins are flushed before totals are reported. On a loss the results time drops to
			// zero and the start time restarts from now.
			PlayerData.FlushCoins();
			if (!won)
			{
				this.currentResultsTime = 0f;
				this.levelStartTime = CurrentTime.Now();
			}
			yield return null;
			// This sum of all six bonus parts is used for the coin goal, the club contribution and
			// the leaderboard report.
			long totalWon = this.completionBonus + this.stockBonus + this.timeBonus + this.streakBonus + this.completionBonusBenefit + this.streakBonusBenefit;
			GoalCollectCoinsData.ReportProgress(totalWon);
			// A club contribution is sent only while a perks event is current.
			ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
			if (curEvent != null)
			{
				bool tributeSessionActive = ClubPerkTributeManager.Inst.tributeSessionActive;
				int tributeFoundInLevel = ClubPerkTributeManager.Inst.tributeFoundInLevel;
				// Values of 0 or 1 pass through; anything above 1 is replaced by the event's
				// winLevelTributeTimes, so 3 becomes that setting.
				tributeFoundInLevel = ((tributeFoundInLevel <= 1) ? tributeFoundInLevel : curEvent.winLevelTributeTimes);
				// The callbacks run asynchronously and may fire after this sequence has moved on.
				// They close over curEvent, tributeSessionActive and totalWon as captured here.
				ClubsOperationManager.Inst.GetMember(PlayerData.GetPlayerData().userId, true, true, delegate(ClubMemberModel member, ClubsOperationError error)
				{
					if (error != null)
					{
						// A NOT_FOUND error is not logged. Any error clears waitAfterPerk, so the
						// results screen stops waiting for perk data.
						if (error.code != GAENetworkError.NOT_FOUND)
						{
							TPL.Error("Getting club member error " + error.message, TPL.Topic.CLUBS, null);
						}
						if (TriPeaksResultsManager.Inst != null)
						{
							TriPeaksResultsManager.Inst.waitAfterPerk = false;
						}
					}
					else if (curEvent != null && curEvent.coinToContribution > 0f)
					{
						// The contribution is 0 when nothing was won, otherwise the ceiling of
						// max(minClubPointsPerGame / coinToContribution, totalWon). With a minimum
						// of 100, a rate of 2 and 30 won, that gives max(50, 30) = 50.
						ClubsOperationManager.Inst.SyncClubPerks(member.clubId, member.helpPerkId, delegate(ClubPerksModel perks, ClubsOperationError perkError)
						{
							// The perk status is cached before the error check, so it is stored
							// even when the sync reports an error.
							TriPeaksResultsManager.Inst.CacheAfterGamePerkStatus(perks);
							if (perkError != null)
							{
								GenericDialog.Inst.Alert(perkError.alertTitle, perkError.alertMessage, "OK", null, Ixviro.V1_1.DialogType.ALERT, null, 1f, 0f, null, null);
							}
							else
							{
								perks.PerksAnalyticsReport();
							}
						}, tributeFoundInLevel, (totalWon != 0L) ? Mathf.CeilToInt(Mathf.Max(ClubsCfg.Inst.minClubPointsPerGame / curEvent.coinToContribution, (float)totalWon)) : 0L, tributeSessionActive, false);
					}
				}, false);
			}
			// Cleared right after its value was captured above, so the pending callback still sees
			// the session state of this game.
			ClubPerkTributeManager.Inst.tributeSessionActive = false;
			if (won)
			{
				TripeaksAnalyticsV2.SendLevelEvent("won", (int)this.gameDuration, -1, -1);
				if (nextLevelUnlocked)
				{
					int currentLevelId = this.GetCurrentLevelId();
					// The unlocked event names the next level, current id + 1, on the same track.
					TripeaksAnalyticsV2.SendLevelEvent("unlocked", 0, TriPeaks.trackId, currentLevelId + 1);
				}
			}
			else
			{
				TripeaksAnalyticsV2.SendLevelEvent("lost", (int)this.gameDuration, -1, -1);
			}
			// When a completion benefit is active, the reported amount includes the perk part and
			// names the benefit; otherwise only the base bonus is sent.
			BenefitEffect benefitEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_COMPLETION_BONUS);
			if (benefitEffect != null)
			{
				TripeaksAnalyticsV2.SendTokenAdjustEventForLevel("completion_bonus", this.completionBonus + this.completionBonusBenefit, -1, -1, string.Empty, benefitEffect.benefitId, (int)this.completionBonusBenefit);
			}
			else
			{
				TripeaksAnalyticsV2.SendTokenAdjustEventForLevel("completion_bonus", this.completionBonus, -1, -1, string.Empty, string.Empty, 0);
			}
			TripeaksAnalyticsV2.SendTokenAdjustEventForLevel("speed_bonus", this.timeBonus, -1, -1, string.Empty, string.Empty, 0);
			benefitEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_STREAK_BONUS);
			if (benefitEffect != null)
			{
				TripeaksAnalyticsV2.SendTokenAdjustEventForLevel("streak_bonus", this.streakBonus + this.streakBonusBenefit, -1, -1, string.Empty, benefitEffect.benefitId, (int)this.streakBonusBenefit);
			}
			else
			{
				TripeaksAnalyticsV2.SendTokenAdjustEventForLevel("streak_bonus", this.streakBonus, -1, -1, string.Empty, string.Empty, 0);
			}
			TripeaksAnalyticsV2.SendTokenAdjustEventForLevel("stock_bonus", this.stockBonus, -1, -1, string.Empty, string.Empty, 0);
			// The load callback flips resultsLoaded, and the loop yields one frame at a time until
			// the results prefab is ready.
			bool resultsLoaded = false;
			Ixviro.V1_1.PrefabInstance.UseType<TriPeaksResults>(() => TriPeaksResults.Inst, delegate()
			{
				resultsLoaded = true;
			}, false, true, 0);
			while (!resultsLoaded)
			{
				yield return null;
			}
			if (won)
			{
				// On a win the completion star is always earned, the time star when results time
				// is above zero, and the streak star from streakStar.
				bool completionRedStar = true;
				bool timeRedStar = this.currentResultsTime > 0f;
				bool streakRedStar = this.streakStar;
				if (LeaderboardEventPlayerDB.Inst.ReportPlayerProgress(TriPeaks.trackId, this.GetCurrentLevelId(), won, totalWon, completionRedStar, timeRedStar, streakRedStar) && this.onLeaderboardProgressReported != null)
				{
					this.onLeaderboardProgressReported(this);
				}
				LeaderboardEventPlayerData eventData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
				if (eventData != null && TriPeaksResults.Inst)
				{
					GoalCollectRedStarsData.ReportProgress(TriPeaksResults.Inst.NumPendingNewStars(eventData.IsRedStarBoosterActive(), TripeaksGlobals.Inst.redstarCfg.rsbMultiplier));
				}
			}
			// Results run in their own sequence, and this loop waits until that sequence clears
			// showResults.
			UpdateMgr.Inst.StartSequence(base.gameObject, this.DoShowResults(true), SequenceType.Normal, true, false);
			while (this.showResults)
			{
				yield return null;
			}
			// Analytics helper data is saved first, then after one frame the main saved data, then
			// every pref is flushed.
			GamePrefs.Save<TriPeaksAnalyticsHelper.SavedData>(TriPeaksAnalyticsHelper.savedData, false);
			yield return null;
			GamePrefs.Save<TriPeaks.SavedData>(TriPeaks.savedData, false);
			GamePrefs.FlushAll();
			this.uiRoot.gameObject.SetActive(false);
			if (SeasonalController.Inst != null)
			{
				SeasonalController.Inst.ClearFX();
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Waits the given delay, then moves the star timer's state machine to "hiding".
	/// </summary>
	private IEnumerator DoHideStarTimer(float delay)
	{
		yield return WaitTimer.Wait(delay);
		this.starTimerEventStates.ChangeStateTo("hiding");
		yield break;
	}

	/// <summary>
	/// Returns the handle so DoGameEnded can yield on it and wait for the clear to finish.
	/// </summary>
	public CoroutineHandle ClearPlayfield()
	{
		return UpdateMgr.Inst.StartSequence(base.gameObject, this.DoClearPlayfield(), SequenceType.Normal, true, false);
	}

	private IEnumerator DoClearPlayfield()
	{
		// Here a win means no playable playfield cards are left; this is worked out on its own and
		// does not call WonGame.
		bool won = this.myPlayablePFCards.Count <= 0;
		if (won)
		{
			// Waste cards are stacked on the waste pile position, each 0.06 deeper in z than the
			// last (0.06, 0.12, ...) and face up.
			float z = 0f;
			foreach (Card card in this.myWastePileCards)
			{
				z += 0.06f;
				card.transform.localPosition = this.myPlayField.wastePilePosition + new Vector3(0f, 0f, z);
				card.ShowFace();
			}
			if (!this.simulating)
			{
				TriPeaksPoiAnimController.Inst.playPoiRunAround(null);
			}
			int curPlayWinCards = 0;
			float time = 0f;
			float desiredTime = 0f;
			// Only the first 30 cards, plus any face-up card after them, play the win animation;
			// the rest are hidden. Start times are spaced 0.015 apart, and each animation is
			// stepped by time - desiredTime to catch up when frames run long. If time is 0.033
			// when the third card starts at 0.03, it steps 0.003.
			foreach (Card card2 in this.myWastePileCards)
			{
				if (curPlayWinCards < 30 || card2.FaceUp)
				{
					curPlayWinCards++;
					card2.PlayGameEndAnim(true, false);
					card2.animPlayer.Step(time - desiredTime);
				}
				else
				{
					card2.SetVisible(false);
				}
				// Any dynamite sequence on the card is stopped whether or not it animated.
				if (card2.dynamiteCoro != null)
				{
					UpdateMgr.Inst.StopSequence(card2.dynamiteCoro, true);
					card2.dynamiteCoro = null;
				}
				desiredTime += 0.015f;
				while (time < desiredTime)
				{
					time += Time.deltaTime;
					yield return null;
				}
			}
		}
		else
		{
			// On a loss, big-wave hazards are marked cleared and dynamite stopped. Then every
			// playfield, stock and waste card plays the losing animation one after another.
			foreach (Card card3 in this.myPFCards)
			{
				if (card3.cardType == Card.CardType.HazardBigWave)
				{
					card3.hazardCleared = true;
				}
				if (card3.dynamiteCoro != null)
				{
					UpdateMgr.Inst.StopSequence(card3.dynamiteCoro, true);
					card3.dynamiteCoro = null;
				}
				card3.PlayGameEndAnim(false, false);
				yield return 0.015f;
			}
			foreach (Card card4 in this.myStockCards)
			{
				card4.PlayGameEndAnim(false, false);
				yield return 0.015f;
			}
			foreach (Card card5 in this.myWastePileCards)
			{
				card5.PlayGameEndAnim(false, false);
				yield return 0.015f;
			}
		}
		// The hold card, the hold card HUD group and the wild cards are handled the same way after
		// both win and loss.
		if (this.myHoldCard != null)
		{
			this.myHoldCard.PlayGameEndAnim(false, false);
			yield return 0.015f;
		}
		if (HudBottomController.Inst.holdCardGrp && HudBottomController.Inst.holdCardGrp.IsShowing())
		{
			HudBottomController.Inst.holdCardGrp.Hide();
		}
		foreach (Card card6 in this.myWildCards)
		{
			card6.PlayGameEndAnim(false, false);
			yield return 0.015f;
		}
		// After the final wait, the animations of the whole deck and of the wild, tiki, extra and
		// hold cards are aborted and the cards hidden.
		yield return 2.25f;
		foreach (Card card7 in this.myDeckOfCards.cards)
		{
			card7.animPlayer.Action("Abort");
			card7.SetVisible(false);
		}
		foreach (Card card8 in this.myWildCards)
		{
			card8.animPlayer.Action("Abort");
			card8.SetVisible(false);
		}
		foreach (Card card9 in this.myTikiCards)
		{
			card9.animPlayer.Action("Abort");
			card9.SetVisible(false);
		}
		foreach (Card card10 in this.myExtraCards)
		{
			card10.animPlayer.Action("Abort");
			card10.SetVisible(false);
		}
		if (this.myHoldCard != null)
		{
			this.myHoldCard.animPlayer.Action("Abort");
			this.myHoldCard.SetVisible(false);
		}
		yield break;
	}

	/// <summary>
	/// Moves to the next level only when it exists in the database and is available on the island
	/// map. The main track counts with currentLevelText and other tracks with bonusLevelId.
	/// onResultsExitToMap(false) is always called at the end. For example, main level 12 with 40 in
	/// the database and 15 available becomes 13.
	/// </summary>
	public void onNextButtonClicked(Dispatcher sender = null)
	{
		if (TriPeaks.trackId == TriPeaks.MAIN_TRACK_ID)
		{
			if (TriPeaks.currentLevelText < TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB.Length && TriPeaks.currentLevelText < IslandManager.Inst.LastAvailableLevelNum(TriPeaks.trackId))
			{
				TriPeaks.currentLevelText++;
				this.nextButtonClicked = true;
			}
		}
		else if (TriPeaks.trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID)
		{
			if (TriPeaks.bonusLevelId < TripeaksGlobals.Inst.playfieldDataDB.GetTrack(TriPeaks.trackId).playfieldDatas.Length && TriPeaks.bonusLevelId < IslandManager.Inst.LastAvailableLevelNum(TriPeaks.trackId))
			{
				TriPeaks.bonusLevelId++;
				this.nextButtonClicked = true;
			}
		}
		else if (TriPeaks.trackId == PlayfieldDataDB.TIKISEAS_TRACK_ID)
		{
			// On this track the last available level starts the ending cut scene. The last
			// available level of the current island sector, when it is not the island's end level,
			// starts the more-levels cut scene. Any other level advances like the other tracks.
			if (TriPeaks.bonusLevelId == IslandManager.Inst.LastAvailableLevelNum(TriPeaks.trackId))
			{
				this.endCutSceneIndex = IslandManager.Inst.GetIslandInfoThroughLevelNum(TriPeaks.trackId, TriPeaks.bonusLevelId, true).endCutSceneIndex;
				this.doEndCutScene = true;
			}
			else if (IslandController.CurrentController != null && IslandController.CurrentController.islandSectorCtrl != null && TriPeaks.bonusLevelId == IslandSectorCfgDB.Inst.GetCfg(PlayfieldDataDB.TIKISEAS_TRACK_ID, IslandController.CurrentController.islandID).LastAvailableLevelNum() && TriPeaks.bonusLevelId != IslandController.CurrentController.IslandInfo.endLevelNum)
			{
				this.doMoreLevelCutScene = true;
			}
			else if (TriPeaks.bonusLevelId < TripeaksGlobals.Inst.playfieldDataDB.GetTrack(TriPeaks.trackId).playfieldDatas.Length && TriPeaks.bonusLevelId < IslandManager.Inst.LastAvailableLevelNum(TriPeaks.trackId))
			{
				TriPeaks.bonusLevelId++;
				this.nextButtonClicked = true;
			}
		}
		else
		{
			// Other tracks are limited only by the track's available level count.
			PlayfieldTrack track = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(TriPeaks.trackId);
			if (TriPeaks.bonusLevelId < track.NumAvailableLevels)
			{
				this.nextButtonClicked = true;
				TriPeaks.bonusLevelId++;
			}
		}
		this.onResultsExitToMap(false);
	}

	/// <summary>
	/// Plays a transition-out iris until it reports done, then makes a transition-in iris.
	/// </summary>
	private IEnumerator DoIris()
	{
		Iris iris = UnityEngine.Object.Instantiate<Iris>(this.irisPrefab);
		iris.type = IrisType.TransitionOut;
		while (!iris.done)
		{
			yield return null;
		}
		Iris newIris = UnityEngine.Object.Instantiate<Iris>(this.irisPrefab);
		newIris.type = IrisType.TransitionIn;
		newIris.wait = true;
		if (newIris)
		{
			newIris.wait = false;
		}
		yield break;
	}

	/// <summary>
	/// Waits one second, then plays the ending cut scene at the given index and waits for it to
	/// finish.
	/// </summary>
	private IEnumerator DoPlayEndingCutScene(int index = 0)
	{
		yield return WaitTimer.Wait(1f);
		yield return this.cutSceneLoader.PlayEndingCutScene(index);
		yield break;
	}

	/// <summary>
	/// Same as DoPlayEndingCutScene, but for the more-levels cut scene.
	/// </summary>
	private IEnumerator DoPlayMoreLevelCutScene()
	{
		yield return WaitTimer.Wait(1f);
		yield return this.cutSceneLoader.PlayMoreLevelsCutscene();
		yield break;
	}

	/// <summary>
	/// Passes the sender to HideBriefcase on every briefcase.
	/// </summary>
	public void SetBriefcaseViewsToPassthrough(Dispatcher sender = null)
	{
		foreach (Briefcase briefcase in this.briefcases)
		{
			briefcase.HideBriefcase(sender);
		}
	}

	/// <summary>
	/// Passes the sender to ShowBriefcase on every briefcase.
	/// </summary>
	public void SetBriefcaseViewsToClickable(Dispatcher sender = null)
	{
		foreach (Briefcase briefcase in this.briefcases)
		{
			briefcase.ShowBriefcase(sender);
		}
	}

	public void SetToMainTrack(Dispatcher sender)
	{
		TriPeaks.trackId = 0;
	}

	/// <summary>
	/// The level number goes into both currentLevelText and bonusLevelId, so
	/// GetCurrentPlayfieldData finds it whatever the track.
	/// </summary>
	public void SetLevelToBeLoaded(int trackID_, int levelNum_, bool showPreGame_, bool preload_)
	{
		TriPeaks.trackId = trackID_;
		TriPeaks.currentLevelText = levelNum_;
		TriPeaks.bonusLevelId = levelNum_;
		if (TriPeaksTutorial.Inst)
		{
			TriPeaksTutorial.Inst.HideArrow();
		}
		// Preloading loads the deco scene named by the level's newGetAwayID when the deco instance
		// exists.
		if (preload_ && TriPeaksDeco.Inst != null)
		{
			PlayfieldData currentPlayfieldData = this.GetCurrentPlayfieldData();
			if (currentPlayfieldData != null)
			{
				TriPeaksDeco.Inst.LoadDecoScene(currentPlayfieldData.newGetAwayID.ToString(), false);
			}
		}
		// preload false updates the pre-game screen; preload true with show false does nothing
		// more; show true updates and also shows it.
		if (!preload_ || showPreGame_)
		{
			if (this.updatePreGameAction == null)
			{
                this.updatePreGameAction = new Delegates.Action<TriPeaksPreGame>(delegate (TriPeaksPreGame inst)
                {
                    inst.UpdatePreGameScreen();
                });
			}
			TriPeaksPreGame.LoadAndCall(this.updatePreGameAction, false, false);
			if (showPreGame_)
			{
				if (this.showPreGameAction == null)
				{
					this.showPreGameAction = new Delegates.Action<TriPeaksPreGame>(delegate (TriPeaksPreGame inst)
					{
						inst.Show();
					});
				}
				TriPeaksPreGame.LoadAndCall(this.showPreGameAction, false, true);
				PerkFtueDataMgr instance = PerkFtueDataMgr.Inst;
				// The tribute pre-game dialog shows only if the level has tributes, the tribute
				// intro category is finished and CheckShow returns a config.
				if (ClubPerkTributeManager.Inst.LevelContainTributes(TriPeaks.trackId, this.GetCurrentLevelId()) && instance != null && instance.IsCategoryFinished(PerkFtueCfgDB.Category.TRIBUTE_INTRO))
				{
					PerkFtueCfgDB.PerkFtueCfg perkFtueCfg = instance.CheckShow(PerkFtueCfgDB.Category.TRIBUTE_INTRO_PREGAME, null);
					if (perkFtueCfg != null)
					{
						PeleDialogUIController.LoadAndCall(delegate (PeleDialogUIController inst)
						{
                            inst.ShowWithCfg(perkFtueCfg, PeleDialogClickHandler, base.gameObject, "pregame");
						}, false, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// A Component sender gives the level number from the text after the last "lvl" in its name, or
	/// in its parent's name when its own does not start with "lvl". "lvl12" gives 12, and a button
	/// named "btn" under "lvl7" gives 7. Other senders keep the current static level.
	/// </summary>
	public bool SetLevelToBeLoaded(Dispatcher sender)
	{
		if (sender is Component)
		{
			Component component = (Component)sender;
			string name = component.name;
			if (!name.StartsWith("lvl"))
			{
				name = component.transform.parent.name;
			}
			if (name.Contains("lvl"))
			{
				string[] array = name.Split(new string[]
				{
					"lvl"
				}, StringSplitOptions.RemoveEmptyEntries);
				// Track 0 writes currentLevelText and other tracks write bonusLevelId. TryParse
				// sets its out value to 0 on failure, so a failed parse leaves 0 there.
				if (TriPeaks.trackId == 0)
				{
					if (!int.TryParse(array[array.Length - 1], out TriPeaks.currentLevelText))
					{
						Debug.LogError("could not parse level name: " + name, sender);
						return false;
					}
				}
				else if (!int.TryParse(array[array.Length - 1], out TriPeaks.bonusLevelId))
				{
					Debug.LogError("could not parse level name: " + name, sender);
					return false;
				}
			}
			else
			{
				Debug.LogError("could not find level name", sender);
				return false;
			}
		}
		TriPeaks.LevelStatusData currentLSD = this.GetCurrentLSD();
		// Refuses when a previous level exists and neither it nor the current level is completed.
		if (this.GetPreviousLevelIndex() >= 0 && !this.GetPrevLSD().completed && !currentLSD.completed)
		{
			return false;
		}
		TriPeaksTutorial.Inst.HideArrow();
		if (this.updateAndShowPreGameAction == null)
		{
			this.updateAndShowPreGameAction = new Delegates.Action<TriPeaksPreGame>(delegate (TriPeaksPreGame inst)
			{
				inst.UpdatePreGameScreen();
				inst.Show();
			});
		}
		TriPeaksPreGame.LoadAndCall(this.updateAndShowPreGameAction, false, false);
		return true;
	}

	public void SetNextLevelToBeLoaded(Dispatcher sender)
	{
		if (this.updateNextLevelPreGameAction == null)
		{
            this.updateNextLevelPreGameAction = new Delegates.Action<TriPeaksPreGame>(delegate (TriPeaksPreGame inst)
            {
                inst.UpdatePreGameScreen();
            });
		}
		TriPeaksPreGame.LoadAndCall(this.updateNextLevelPreGameAction, false, false);
	}

	/// <summary>
	/// Levels are 1-based: currentLevelText 1 maps to index 0. A value of 0, or one past the
	/// database length, logs a warning and returns null.
	/// </summary>
	public PlayfieldData GetCurrentPlayfieldData()
	{
		PlayfieldDataDB playfieldDataDB = (!(TripeaksGlobals.Inst != null)) ? null : TripeaksGlobals.Inst.playfieldDataDB;
		if (playfieldDataDB != null && playfieldDataDB.playfieldDataDB != null)
		{
			if (TriPeaks.trackId == TriPeaks.MAIN_TRACK_ID)
			{
				int mainTrackLevelIdx = TriPeaks.currentLevelText - 1;
				int levelCount = playfieldDataDB.playfieldDataDB.Length;
				if (mainTrackLevelIdx >= 0 && mainTrackLevelIdx < levelCount)
				{
					return playfieldDataDB.playfieldDataDB[mainTrackLevelIdx];
				}
				TPL.Warn("mainTrackLevelId: " + TriPeaks.currentLevelText + " is invalid", TPL.Topic.NONE, true, null);
				return null;
			}
			else
			{
				PlayfieldTrack track = playfieldDataDB.GetTrack(TriPeaks.trackId);
				if (track == null || track.playfieldDatas == null)
				{
					TPL.Warn("Could not find PlayfieldTrack with trackId: " + TriPeaks.trackId + ", or track.playfieldDatas is null!", TPL.Topic.NONE, true, null);
					return null;
				}
				// Bonus tracks use the same 1-based rule with bonusLevelId. A null entry at a
				// valid index is warned about but still returned as null.
				int bonusLevelIdx = TriPeaks.bonusLevelId - 1;
				if (bonusLevelIdx < 0 || bonusLevelIdx >= track.playfieldDatas.Length)
				{
					TPL.Warn("bonusLevelIdx: " + bonusLevelIdx + " is invalid when checking (bonusLevelIdx < 0 || bonusLevelIdx >= track.playfieldDatas.Length)", TPL.Topic.NONE, true, null);
					return null;
				}
				PlayfieldData playfieldData = track.playfieldDatas[bonusLevelIdx];
				if (playfieldData == null)
				{
					TPL.Warn("playfieldData is null from track.playfieldDatas[bonusLevelIdx] where bonusLevelIdx = " + TriPeaks.bonusLevelId, TPL.Topic.NONE, true, null);
				}
				return playfieldData;
			}
		}
		else
		{
			TPL.Warn("TripeaksGlobals or it's playfieldDataDB is null!", TPL.Topic.NONE, true, null);
		}
		return null;
	}
}
