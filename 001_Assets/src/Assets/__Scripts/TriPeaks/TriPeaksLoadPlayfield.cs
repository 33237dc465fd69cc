/*
 * Moves the game from the map or menus into a TriPeaks level, running each step as an UpdateMgr
 * sequence on one registered instance. DoLoadPlayfield checks the level data and refuses entry
 * when the player has no ticket and cannot wager the cost. It then hides other screens and settles
 * payment through free play, an entry ticket or coins. Next it runs iris transitions around the
 * deco scene load, plays any unlock cutscene, and initialises and deals the deck. DoStartPlayfield
 * is a separate start path that sets up scenery, timer, cutscene and deal without charging
 * anything. Both paths read level data through GetPlayfieldDataByGameType.
 */
using System;
using System.Collections;
using UnityEngine;
using Raltero.Api;

public class TriPeaksLoadPlayfield : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake. Later copies only log a warning and stay unregistered, and OnDestroy
	/// clears the field only for the instance that holds it.
	/// </summary>
	public static TriPeaksLoadPlayfield Inst;
	public Iris irisPrefab;
	private TriPeaksCutSceneLoader cutSceneLoader;
    
    // Temporary entry cost modifier based on perk until we can get a better process going with the 
    // benefit manager. So the entry cost string will say one thing, but the output of bonusetc will be what we want.
    private long minEntryCostToModify = 1500;   // placeholder number until we can get a better process with benefit manager
    /// <summary>
    /// Multiplies EntryCostForCoinCalc when the entry cost is at least minEntryCostToModify. At 1
    /// the result equals the entry cost, so 2000 stays 2000 after the long cast.
    /// </summary>
    private float bonusCalcEntryCostPerc = 1f;

	
	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
			if (cutSceneLoader == null)
			{
				// Taken from the same GameObject; DoLoadPlayfield skips the cutscene step when it
				// is missing.
				cutSceneLoader = base.gameObject.GetComponent<TriPeaksCutSceneLoader>();
			}
		}
		else
		{
			Debug.LogWarning("There is already an instance of TriPeaksLoadPlayfield!");
		}
	}
	
	private void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}
	
	public CoroutineHandle LoadPlayfield(TriPeaksActiveGameInfo.TriPeaksGameType activeGameType = TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
	{
		return UpdateMgr.Inst.StartSequence(this.DoLoadPlayfield(activeGameType), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Does nothing when TriPeaks.Inst or the active game info is missing. IsGameStarting stays
	/// true from here until the deal finishes, except on the unaffordable-entry exit, which clears
	/// it early.
	/// </summary>
	private IEnumerator DoLoadPlayfield(TriPeaksActiveGameInfo.TriPeaksGameType activeGameType = TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
	{
		TriPeaks TriPeaksInst = TriPeaks.Inst;
		TriPeaksActiveGameInfo gameInfo = TriPeaksActiveGameInfo.Inst;
		if (TriPeaksInst != null && gameInfo != null)
		{
			gameInfo.ActiveGameType = activeGameType;
			gameInfo.IsGameStarting = true;

			// hide briefcase view for user
			if (PlayfieldDataDB.IsMapTrack(TriPeaks.trackId) && TriPeaksInst.currentBriefcaseEventStates != null)
				TriPeaksInst.currentBriefcaseEventStates.ChangeStateTo("hide");

			PlayfieldData currentLevelData = GetPlayfieldDataByGameType(activeGameType);
			// Missing level data ends the load, and the alert's callback logs the user out.
			if(currentLevelData == null)
			{
				TPL.Warn(string.Format("GetPlayfieldDataByGameType({0}) returned null inside DoLoadPlayfield().", activeGameType), TPL.Topic.NONE);
				GenericDialog.Inst.Alert("error", "error_unexpected_msg", "error_restart", delegate
				{
					RalteroApplication.Instance.UserService.Logout();
				});
				yield break;
			}
			// EntryCostForCoinCalc starts equal to EntryCost and may be rescaled once payment is
			// settled below.
			TriPeaksInst.EntryCost = currentLevelData.GetEntryCost();
			TriPeaksInst.EntryCostForCoinCalc = TriPeaksInst.EntryCost;
			// Entry is refused only when the player has no tickets and cannot wager the cost, so a
			// ticket holder passes even without coins.
			if (StoreInventory.Inst != null && StoreInventory.Inst.entryTicketCount.Data == 0 && !TriPeaksInst.UserCanWager(TriPeaksInst.EntryCost, "entry"))
			{
				gameInfo.IsGameStarting = false;
				
				// First wait for a moment, give the player a moment to realize that they don't have
				// enough money
				yield return 0.5f;
				
				// The player cannot pay for this level, so hide it and don't play it
				TriPeaksDeco.Inst.HideDeco(false);
				
				yield break;
			}
			
			// The back button stays paused until the deco scene, power-ups and timer are ready,
			// and is resumed further down.
			TriPeaksInst.hudEventStates.ChangeStateTo("showingInGame");
			HardwareEventsUtils.PauseBackBtn();

			// Hide the worldMap if it's showing.
			if (WorldMapSwitch.Inst.GetActiveWorldMapController() &&
				WorldMapSwitch.Inst.GetActiveWorldMapController().IsShowing())
			{
				WorldMapSwitch.Inst.GetActiveWorldMapController().Hide(true);			
			}

			if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing())
			{
				IslandController.CurrentController.Hide();
			}

			if (ClubMainScreenController.IsShowing)
			{
				ClubMainScreenController.HideCfg cfg = new ClubMainScreenController.HideCfg();
				cfg.needLoadingClouds = false;
				cfg.exitAndClearPrecontext = false;
				ClubMainScreenController.SafeHide(cfg);
			}
			
			if (currentLevelData.musicNames.Length != 0)
			{
				// Integer Random.Range excludes its upper bound, so any listed track can be
				// picked. An empty name plays nothing.
				string musicName = currentLevelData.musicNames[UnityEngine.Random.Range(0, currentLevelData.musicNames.Length)];
				if (musicName != string.Empty)
				{
					Jukebox.Inst.PlayMusic(musicName, 1f);
				}
			}
			
			SeasonalController.Inst.CheckSeasonal();

			// Seasonal object 2 is tinted to match the level's time of day, falling back to the
			// day colour.
			GameObject christmasTikiHat = SeasonalController.Inst.christmasTikiGOs[2];
			if (christmasTikiHat != null && christmasTikiHat.activeSelf)
			{
				string timeOfDay = currentLevelData.timdOfDay.ToString();
				Color col = SeasonalController.Inst.santaHatDayColor;
				if (timeOfDay == "night")
				{ col = SeasonalController.Inst.santaHatNightColor; }
				else if (timeOfDay == "sunset")
				{ col = SeasonalController.Inst.santaHatSunsetColor; }

				Debug.Log("Setting santa hat color to: "+col);
				christmasTikiHat.GetComponent<Renderer>().material.SetColor("_Color", col);
			}

			TripeaksAnalyticsV2.SetLevelNewLevelSessionId();
			ClubPerkTributeManager.Inst.tributeFoundInLevel = 0;
			
			// The first matching case settles payment. Active free play charges nothing; otherwise
			// one entry ticket is spent if there is one, and otherwise coins are deducted.
			if (!TimerSyncData.Inst.IsTimerExpired(TimerSyncData.Inst.freeplayEndTime.Data))
			{
				if(TriPeaksInst.EntryCost >= minEntryCostToModify)
				{
					TriPeaksInst.EntryCostForCoinCalc = (long)((float)TriPeaksInst.EntryCost*bonusCalcEntryCostPerc);
				}
				else
				{
					TriPeaksInst.EntryCostForCoinCalc = TriPeaksInst.EntryCost;
				}
			}
			else if (StoreInventory.Inst != null && FreeTicketUIController.Inst != null && StoreInventory.Inst.entryTicketCount.Data > 0)
			{
				// Only the ticket count changes on this branch; no coins are taken.
				StoreInventory.Inst.ApplyEntryTicketDelta(-1, AnalyticsConstants.Inventory.SOURCE_INGAME_USE); 
			
				// No playerdata adjustment, so the Credits are not double-counted in analytics
				
				if(TriPeaksInst.EntryCost >= minEntryCostToModify)
				{
					TriPeaksInst.EntryCostForCoinCalc = (long)((float)TriPeaksInst.EntryCost*bonusCalcEntryCostPerc);
				}
				else
				{
					TriPeaksInst.EntryCostForCoinCalc = TriPeaksInst.EntryCost;
				}
			
				FreeTicketUIController.Inst.Flip();
			}
			else
			{
				// check benefitsEffects
				BenefitEffect benefitEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_ENTRY_COST);
				// With an entry-cost multiplier benefit, the coin change also records the
				// discount: GetEntryCost(false) minus the charged cost, so 1000 minus 800 records
				// 200.
				if(benefitEffect != null)
				{
					long entryBeforePerk = currentLevelData.GetEntryCost(false);
					PlayerData.GetPlayerData().ChangeCoins(-TriPeaksInst.EntryCost, new PlayerData.TokenAdjustForLevelInfo("entry", -1, -1, string.Empty, benefitEffect.benefitId, (int)(entryBeforePerk-TriPeaksInst.EntryCost)));
			
					TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_ENTRY_COST, (int)entryBeforePerk);

				}
				else
				{
					PlayerData.GetPlayerData().ChangeCoins(-TriPeaksInst.EntryCost, new PlayerData.TokenAdjustForLevelInfo("entry", -1, -1, string.Empty, string.Empty, 0));
				}
			}
	
			// The outgoing iris is awaited until done. The incoming one is created held (wait =
			// true) so it covers the deco load, and it is released only after the scene, power-ups
			// and timer are set.
			Iris irisOut = (this.irisPrefab == null) ? null : UnityEngine.Object.Instantiate<Iris>(this.irisPrefab);
			if (irisOut)
			{
				irisOut.type = IrisType.TransitionOut;
				while (!irisOut.done)
				{
					yield return null;
				}
			}
			
			Iris irisIn = (this.irisPrefab == null) ? null : UnityEngine.Object.Instantiate<Iris>(this.irisPrefab);
			if (irisIn)
			{
				irisIn.type = IrisType.TransitionIn;
				irisIn.wait = true;
			}
			
			HideNonGameUIs(activeGameType);
			yield return TriPeaksDeco.Inst.LoadDecoScene(currentLevelData.newGetAwayID.ToString(), true);
			
			if (SceneryChanger.Inst != null)
			{
				SceneryChanger.Inst.Action(currentLevelData.timdOfDay.ToString());
			}
			
			TriPeaksInst.ActivatePowerUps();
			SetupGameTimerByGameType(currentLevelData, activeGameType);
			
			BlueJuiceFXController.Inst.InitPrefab();
			System.GC.Collect();
			
			yield return 0.1f;

			HardwareEventsUtils.ResumeBackBtn();

			if (irisIn)
			{
				irisIn.wait = false;
			}

			if (cutSceneLoader)
			{
				CoroutineHandle playLevelUnlockCoroutine = null;
				if (PlayfieldDataDB.IsMapTrack(TriPeaks.trackId))
				{
					playLevelUnlockCoroutine = cutSceneLoader.PlayCutScene(TriPeaks.trackId, TriPeaksInst.GetCurrentLevelId());
				}

				// Cutscene objects are hidden while a cutscene plays and until it is cleaned up,
				// and shown when none plays.
				if(playLevelUnlockCoroutine != null)
				{
					yield return null; //give one update frame to spawn the cutscene before deactivating
					TriPeaksCutSceneLoader.ToggleCutSceneObjects(false);
					yield return playLevelUnlockCoroutine;
					cutSceneLoader.CleanUpCutscene();
				}
				else
				{
					TriPeaksCutSceneLoader.ToggleCutSceneObjects(true);
				}
			} 

			TriPeaks.LevelStatusData lsd = TriPeaksInst.GetCurrentLSD();
			if (lsd != null)
			{
				// The FTUE end event fires only on the first play of main-track level 3, while
				// timesStarted counts every start.
				if (TriPeaks.trackId == PlayfieldDataDB.MAIN_TRACK_ID && TriPeaksInst.GetCurrentLevelId() == 3 && lsd.timesPlayed == 0)
				{ 
					TripeaksAnalyticsV2.SentFtueEvent("end");
				}
				lsd.timesStarted += 1;
			}

			// InitDeck must finish before IsInGame is set and the deck is dealt.
			yield return TriPeaksInst.InitDeck();
			TriPeaksInst.IsInGame = true;
			yield return TriPeaksInst.DealWithNormalDeck(currentLevelData);
			gameInfo.IsGameStarting = false;
		}
	}
	
	public void StartPlayfield()
	{
		UpdateMgr.Inst.StartSequence(this.DoStartPlayfield(), SequenceType.Normal, true);
	}
	
	/// <summary>
	/// Unlike DoLoadPlayfield, this path charges no entry cost and creates no iris. It releases
	/// TriPeaks.irisIn, and it waits for any modal or spinner to close before starting the
	/// brightness fade.
	/// </summary>
	private IEnumerator DoStartPlayfield()
	{
		yield return null;
		
		TriPeaks TriPeaksInst = TriPeaks.Inst;
		if (TriPeaksInst != null)
		{
			FlareMgr.Inst.SetBrightness(0.5f);
			yield return TriPeaksInst.InitDeck();
			
			yield return null;
			
			TriPeaksInst.IsGamePaused = false;
			GamePrefs.Load<TriPeaks.SavedData>(ref TriPeaks.savedData);
			
			SeasonalController.Inst.CheckSeasonal();
			TriPeaksInst.undosTotal = int.MaxValue;
			FlareMgr.Inst.SetBrightness(1f);
			while (RalteroApplication.Instance.IsModalOrSpinner)
			{
				yield return null;
			}
			FlareMgr.Inst.FadeToBrightness(0f, 1f);
			TriPeaksInst.IsInGame = true;
			BlueJuiceFXController.Inst.InitPrefab();
			
			yield return null;
			
			PlayfieldData currentLevelData = GetPlayfieldDataByGameType(TriPeaksActiveGameInfo.TriPeaksGameType.Normal);
			
			if (SceneryChanger.Inst != null)
			{
				SceneryChanger.Inst.Action(currentLevelData.timdOfDay.ToString());
			}
				
			TriPeaksInst.ActivatePowerUps();
			
			TriPeaksInst.currentResultsTime = currentLevelData.GetTimeStarReq( true );
			int beforePerkResultTime = currentLevelData.GetTimeStarReq();
			string effectText = string.Format("+{0}s",(TriPeaksInst.currentResultsTime-beforePerkResultTime));
			TriPeaksInst.starTimerUI.Setup(UIHelper.FormatTime(beforePerkResultTime), UIHelper.FormatTime((int)TriPeaksInst.currentResultsTime), effectText);
			
			TriPeaksInst.EntryCost = currentLevelData.GetEntryCost();
			TriPeaksInst.EntryCostForCoinCalc = TriPeaksInst.EntryCost;
			
			TriPeaksInst.hudEventStates.ChangeStateTo("showingInGame");

			// This path hides the briefcase view on non-map tracks, the opposite condition from
			// DoLoadPlayfield.
			if(!PlayfieldDataDB.IsMapTrack(TriPeaks.trackId) && TriPeaksInst.currentBriefcaseEventStates)
				TriPeaksInst.currentBriefcaseEventStates.ChangeStateTo("hide");

			if (TriPeaksInst.irisIn)
			{
				TriPeaksInst.irisIn.wait = false;
			}
			
			CoroutineHandle playLevelUnlockCoroutine = null;
			if (PlayfieldDataDB.IsMapTrack(TriPeaks.trackId))
			{
				playLevelUnlockCoroutine = cutSceneLoader.PlayCutScene(TriPeaks.trackId, TriPeaksInst.GetCurrentLevelId());
			}
			else if(TriPeaks.trackId == PlayfieldDataDB.EXPERT_TRACK_ID && TriPeaks.bonusLevelId == 341)
			{
				// Expert-track bonus level 341 plays the cutscene for level id 91.
				playLevelUnlockCoroutine = cutSceneLoader.PlayCutScene(TriPeaks.trackId, 91);
			}

			if(playLevelUnlockCoroutine != null)
			{
				// isPlayingCutScene is true only while the cutscene coroutine is awaited.
				TriPeaksInst.isPlayingCutScene = true;
				TriPeaksCutSceneLoader.ToggleCutSceneObjects(false);
				yield return playLevelUnlockCoroutine;
				TriPeaksInst.isPlayingCutScene = false;
				cutSceneLoader.CleanUpCutscene();
			}
			else
			{
				TriPeaksCutSceneLoader.ToggleCutSceneObjects(true);
			}

			// Unlike DoLoadPlayfield, this fires the FTUE end event on every start of main-track
			// level 3, without checking timesPlayed.
			if (TriPeaks.trackId == PlayfieldDataDB.MAIN_TRACK_ID && TriPeaksInst.GetCurrentLevelId() == 3)
			{ 
				TripeaksAnalyticsV2.SentFtueEvent("end");
			}

			TriPeaks.LevelStatusData lsd = TriPeaksInst.GetCurrentLSD();
			lsd.timesStarted += 1;

			TriPeaksInst.DealWithNormalDeck(currentLevelData);
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// The pre-game and leaderboard screens are closed only for the Normal game type. The briefcase
	/// passthrough and the HUD button hiding happen for every type.
	/// </summary>
	public void HideNonGameUIs(TriPeaksActiveGameInfo.TriPeaksGameType activeGameType = TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
	{
		//Make UI elements go away so they don't interfere with gameplay
		if (activeGameType == TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
		{
			TriPeaksPreGame.LoadAndCall(delegate(TriPeaksPreGame inst)
			{
				inst.OnEnterGame();
			}, false, false);

			if (LeaderboardEventStaticDB.Inst.leaderboardEnabled && LeaderboardHudUINew.Inst != null)
			{
				LeaderboardHudUINew.LoadAndCall(delegate(LeaderboardHudUINew inst)
				{
					inst.Hide();
				}, false, false);
			}

		}
		if(TriPeaks.Inst!=null)
			TriPeaks.Inst.SetBriefcaseViewsToPassthrough(null);
		InboxHudButtonUIController.Inst.Hide();
		ClubHudButtonController.Inst.Hide();
		FreeCoinsHUDController.Inst.Hide();
		DCHudButtonUIController.Inst.Hide();
		ShareAppHudButtonUICtrl.Inst.Hide();
		IslandBackButtonController.Inst.Hide();
	}

	/// <summary>
	/// Both branches are identical. Every game type gets the current level's data; when
	/// TriPeaks.Inst is missing, the method logs an error, restarts the app and returns null.
	/// </summary>
	public PlayfieldData GetPlayfieldDataByGameType(TriPeaksActiveGameInfo.TriPeaksGameType activeGameType = TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
	{
		TriPeaks TriPeaksInst = TriPeaks.Inst;
		switch (activeGameType)
		{
		    case TriPeaksActiveGameInfo.TriPeaksGameType.Normal:
				if (TriPeaksInst != null)
				{
					return TriPeaksInst.GetCurrentPlayfieldData();
				}
				else
				{
					TPL.Error("TriPeaks.Inst is null!", TPL.Topic.NONE);
					TriPeaks.RestartApp();
					return null;
				}
		   default:
				if (TriPeaksInst != null)
				{
					return TriPeaksInst.GetCurrentPlayfieldData();
				}
				else
				{
					TPL.Error("TriPeaks.Inst is null!", TPL.Topic.NONE);
					TriPeaks.RestartApp();
					return null;
				}
		}
		
	}

	/// <summary>
	/// Runs only for Normal games with data present. The GetTimeStarReq(true) time goes to
	/// currentResultsTime, and its gain over the plain time becomes the effect label. A plain 120
	/// and an adjusted 150 show as the two formatted times with "+30s".
	/// </summary>
	void SetupGameTimerByGameType(PlayfieldData pfd, TriPeaksActiveGameInfo.TriPeaksGameType activeGameType = TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
	{
		if (pfd == null)
		{
			return;
		}
		
		TriPeaks TriPeaksInst = TriPeaks.Inst;
		
		if (TriPeaksInst != null && activeGameType == TriPeaksActiveGameInfo.TriPeaksGameType.Normal)
		{
			int originalTime = pfd.GetTimeStarReq();
			TriPeaksInst.currentResultsTime = pfd.GetTimeStarReq( true );
			string effectText = string.Format("+{0}s",(TriPeaksInst.currentResultsTime-originalTime));
			TriPeaksInst.starTimerUI.Setup(UIHelper.FormatTime(originalTime), UIHelper.FormatTime((int)TriPeaksInst.currentResultsTime), effectText);
		}
	}
}
