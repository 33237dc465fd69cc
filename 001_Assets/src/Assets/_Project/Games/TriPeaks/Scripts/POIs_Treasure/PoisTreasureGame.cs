/*
 * Runs a ten-card treasure mini-game: loading it fades out, hides the map and HUD, loads
 * decorations and then starts play, which picks a weighted reward sequence, runs the character
 * intro alongside the card deal, and then listens for touches. Each touched card is flipped and
 * given the next reward in the sequence, and the touch that reveals an End card, or exhausts the
 * sequence, ends the game. Ending records completion in player data, reveals the remaining cards
 * from the same sequence, grants rewards for cards showing a star burst, and returns to the map.
 * The sequence, currentRewardIdx, isGameOver, the list of untouched cards and the cached coin
 * multiplier are shared by all steps and are reset at each start.
 */
using Raltero.Api;
using Raltero.Core;
using Raltero.Network;
using Raltero.Utils;
using System.Collections;
using UnityEngine;

public class PoisTreasureGame : MonoBehaviour
{
	public const int NUM_TREASURE_CARDS = 10;
	public PoisTreasureGame Inst;
	public PoisTreasureCard[] treasureCards;
	public PoisTreasureRewardDB poisTreasureRewardDB;
	public PlayfieldData poisTreasurePFData;
	public Iris irisPrefab;
	public GameObject poiLocator;
	public AnimationPlayer poiAnimPlayer;
	public ConfettiFX confettiFX;
	private Iris irisIn;
	private bool isGameOver;
	/// <summary>
	/// Cards still face down and touchable; refilled on each deal and shrunk as cards are touched,
	/// so a card is handled at most once.
	/// </summary>
	private FastList<PoisTreasureCard> myPlayablePFCards;
	/// <summary>
	/// Chosen in DetermineRewardSequence and read in order through currentRewardIdx by both the
	/// touch reveals and the end-of-game reveal; cleared only after rewards are granted.
	/// </summary>
	private PoisTreasureRewardDB.PoisTreasureRewardSequence selectedRewardSequence;
	private CoroutineHandle dealCoro;
	private bool checkInput;
	/// <summary>
	/// Index of the next sequence entry to hand out; advanced by every reveal, whether from a touch
	/// or from the end-of-game reveal.
	/// </summary>
	private int currentRewardIdx;

	/// <summary>
	/// The multiplier is searched once per game and then served from here; both fields are reset in
	/// DoStartPoisTreasureGame so a new level gets a fresh lookup.
	/// </summary>
	private bool coinMultiCached = false;
	private float cachedCoinMulti = 1f;


	private void Awake()
	{
		if (Inst == null)
			Inst = this;
		else
			Debug.LogWarning("There is already an instance of Poi Island Controller!");
	}


	#region Load Poi's Treasure Game
	public CoroutineHandle LoadPoisTreasureGame() { return UpdateMgr.Inst.StartSequence(DoLoadPoisTreasureGame()); }
	private IEnumerator DoLoadPoisTreasureGame()
	{
		TriPeaks triPeaksInst = TriPeaks.Inst;
		if (triPeaksInst == null)
			TPL.Error("PoisTreasureGame::DoLoadPoisTreasureGame() TriPeaks.Inst is null.", TPL.Topic.POIS_TREASURE);

		// The integer Random.Range excludes its upper bound, so this yields 0 or 1 and each bark
		// has an even chance.
		string bckDogSFX = Random.Range(0, 2) == 1 ? "SFX_dogBarkSlow" : "SFX_dogBarkFast";
		Jukebox.Inst.PlaySFX(bckDogSFX);

		PlayfieldData currentLevelData = triPeaksInst.GetCurrentPlayfieldData();
		// Without level data the game can't be themed; the alert's only way out logs the user out,
		// and the coroutine stops here.
		if (currentLevelData == null)
		{
			TPL.Warn("GetCurrentPlayfieldData() returned null inside DoLoadPlayfield().");
			GenericDialog.Inst.Alert("error", "error_unexpected_msg", "error_restart",
										delegate ()
										{
											RalteroApplication.Instance.UserService.Logout();
										}
									);
			yield break;
		}

		//NOTE: Iris Out
		if (irisPrefab)
		{
			// The world is only hidden after the fade-out finishes, so the swap happens off
			// screen.
			Iris irisOut = Instantiate(irisPrefab);
			irisOut.type = IrisType.TransitionOut;
			while (!irisOut.done) yield return null;
		}

		HardwareEventsUtils.PauseBackBtn();

		WorldMapController worldMapController = WorldMapSwitch.Inst.GetActiveWorldMapController();
		if (worldMapController && worldMapController.IsShowing())
			worldMapController.Hide(true);

		if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing())
			IslandController.CurrentController.Hide();

		Jukebox.Inst.PlayMusic("Music_volcanoFoot");

		// Update santa hat colors (if it is visible) so that it matches the music at the beginning 
		GameObject hat = SeasonalController.Inst.christmasTikiGOs.Length > 2 ? SeasonalController.Inst.christmasTikiGOs[2] : null;
		if (hat != null && hat.activeSelf)
		{
			string newTimeOfDay = currentLevelData.timdOfDay.ToString();
			Color color = SeasonalController.Inst.santaHatDayColor;
			if (newTimeOfDay == "night")
				color = SeasonalController.Inst.santaHatNightColor;
			else if (newTimeOfDay == "sunset")
				color = SeasonalController.Inst.santaHatSunsetColor;

			Debug.Log("Setting santa hat color to: " + color.ToString());
			hat.GetComponent<Renderer>().material.SetColor("_Color", color);
		}

		triPeaksInst.SetBriefcaseViewsToPassthrough(null);

		LeaderboardHudUINew.LoadAndCall((uiLeaderboardHud) =>
		{
			uiLeaderboardHud.Hide();
		}, false, false);

		InboxHudButtonUIController.Inst.Hide();
		ClubHudButtonController.Inst.Hide();
		FreeCoinsHUDController.Inst.Hide();
		DCHudButtonUIController.Inst.Hide();
		ShareAppHudButtonUICtrl.Inst.Hide();
		RalteroHud.Inst.ToggleVIPHud(false);

		//NOTE: Decorations
		yield return TriPeaksDeco.Inst.LoadDecoScene(currentLevelData.newGetAwayID.ToString(), true);

		//NOTE: POI Tiki
		if (SceneryChanger.Inst != null)
			SceneryChanger.Inst.Action(currentLevelData.timdOfDay.ToString());

		SeasonalController.Inst.CheckSeasonal();

		//NOTE: Iris In
		if (irisPrefab)
		{
			irisIn = Instantiate(irisPrefab);
			irisIn.type = IrisType.TransitionIn;
		}

		//Start the game
		StartPoisTreasureGame();
	}
	#endregion


	#region Start Poi's Treasure Game
	public CoroutineHandle StartPoisTreasureGame() { return UpdateMgr.Inst.StartSequence(DoStartPoisTreasureGame()); }
	private IEnumerator DoStartPoisTreasureGame()
	{
		TriPeaks triPeaksInst = TriPeaks.Inst;
		if (triPeaksInst == null)
			TPL.Error("PoisTreasureGame::DoStartPoisTreasureGame() TriPeaks.Inst is null.", TPL.Topic.POIS_TREASURE);

		// Brightness is forced to full and held until no modal or spinner is up, and only then
		// faded.
		FlareMgr.Inst.SetBrightness(1f);
		while (RalteroApplication.Instance.IsModalOrSpinner)
			yield return null;

		FlareMgr.Inst.FadeToBrightness();

		//NOTE: Start in-game HUD state
		triPeaksInst.hudEventStates.ChangeStateTo("showingInGame");

		TriPeaksDeco.Inst.ShowDeco();

		if (triPeaksInst.irisIn)
			triPeaksInst.irisIn.wait = false;

		triPeaksInst.CutsceneCamLookDown(null);

		// Per-game state is reset before the sequence is chosen, because both reveal paths index
		// the sequence from currentRewardIdx.
		currentRewardIdx = 0;
		isGameOver = false;

		coinMultiCached = false;
		cachedCoinMulti = 1f;

		DetermineRewardSequence();

		// The intro and the deal run in parallel with the tutorial text; only the deal is awaited,
		// after the four-second message.
		PoiIntro();

		dealCoro = Deal();

		TriPeaksTutorial.Inst.Show(Text.Inst.TranslateIfContains("poi_tutorial_msg"));
		yield return WaitTimer.Wait(4.0f);
		TriPeaksTutorial.Inst.Hide();

		if (dealCoro != null) while (!dealCoro.IsDone) yield return null;

		// Touches are wired up only after every card is placed, so no card can be hit mid-deal.
		InputMgr.Inst.onTouchBegin.Subscribe(CheckInput);

		checkInput = true;
	}
	#endregion


	#region Scout Motion Intro
	public CoroutineHandle PoiIntro() { return UpdateMgr.Inst.StartSequence(DoPoiIntro()); }
	private IEnumerator DoPoiIntro()
	{
		if (poiAnimPlayer == null)
			TPL.Error("Poi's AnimtionPlayer is null!", TPL.Topic.POIS_TREASURE);
		
		poiLocator.SetActive(true);

		//Set Poi's intial start properties
		poiAnimPlayer.BlendTo("run");
		// The model is turned a quarter turn to face its run direction and turned back at the end
		// of the run.
		poiAnimPlayer.transform.Rotate(new Vector3(0, -90));
		poiLocator.transform.localPosition = GetPoiLocatorPosition();

		//Poi run onto screen
		Vector3 poiIntroStartPos = poiLocator.transform.localPosition + new Vector3(-5f, 0, 0);
		Vector3 poiIntroEndPos = poiLocator.transform.localPosition;

		Transform poiLocatorTransform = poiLocator.transform;
		for (float introTime = 0; introTime < 1.0f; introTime += Time.deltaTime * 0.5f)
		{
			poiLocatorTransform.localPosition = Vector3.Lerp(poiIntroStartPos, poiIntroEndPos, introTime);
			yield return null;
		}
		// The loop stops before reaching exactly 1, so the final position is set directly.
		poiLocatorTransform.localPosition = poiIntroEndPos;
			
		poiAnimPlayer.BlendTo("idle1");
		poiAnimPlayer.transform.Rotate(new Vector3(0, 90));
	}
	#endregion


	#region Deal
	public CoroutineHandle Deal() { return UpdateMgr.Inst.StartSequence(DoDeal()); }
	private IEnumerator DoDeal()
	{
		int playfieldCardCount = 0;
		// Missing playfield data or a count that differs from the card prefabs stops the deal,
		// leaving the card list empty.
		if (poisTreasurePFData != null)
		{
			playfieldCardCount = poisTreasurePFData.cardData.Length;
		} 
		else
		{
			TPL.Error("Poi's Treasure playfield data is missing!", TPL.Topic.POIS_TREASURE);
			yield break;
		}

		if (playfieldCardCount != treasureCards.Length)
		{
			TPL.Error("Poi's Treasure card prefab count playfield data card count mismatched!", TPL.Topic.POIS_TREASURE);
			yield break;
		}

		// The list is reused across games and just cleared, with room for the ten cards.
		if (myPlayablePFCards == null) 
			myPlayablePFCards = new FastList<PoisTreasureCard>(NUM_TREASURE_CARDS); 
		else
			myPlayablePFCards.Clear();

		TriPeaks triPeaksInst = TriPeaks.Inst;
		if (triPeaksInst == null)
			TPL.Error("PoisTreasureGame::DoDeal() TriPeaks.Inst is null.", TPL.Topic.POIS_TREASURE);

		//NOTE: Playfield card setup
		if (!triPeaksInst.cardsRoot.parent.gameObject.activeSelf)
			triPeaksInst.cardsRoot.parent.gameObject.SetActive(true);

		TriPeaksGetAways.TimeOfDay currentTOD = triPeaksInst.GetCurrentPlayfieldData().timdOfDay;
		Transform tCard = null;

		float timeAccum = 0f;
		for (int i = 0; i < playfieldCardCount; i++)
		{
			// Cards up to the thirtieth are spaced 0.05 seconds apart and later ones 0.03, so a
			// ten-card deal always uses 0.05.
			float waitTimeBetween = i < 30 ? 0.05f : 0.03f;

			// Leftover time carries over so pacing doesn't drift with frame rate: at 0.033-second
			// frames, two frames reach 0.066, the card is placed, and 0.016 counts toward the next
			// one.
			while (timeAccum < waitTimeBetween)
			{
				yield return null;
				timeAccum += Time.deltaTime;
			}
			timeAccum -= waitTimeBetween;

			PoisTreasureCard card = null;
			card = treasureCards[i];

			PlayfieldData.CardData cardData = poisTreasurePFData.cardData[i];

			//NOTE: Precard setup
			card.ResetCard();
			card.gameObject.SetActive(true);
			card.ColorTimeOfDay(currentTOD);
			
			card.PlayFaceDownIntro2();

			myPlayablePFCards.Add(card);
			tCard = card.gameObject.transform;

			//NOTE: Playfield card setup
			tCard.parent = triPeaksInst.cardsRoot;
			tCard.localScale = Vector3.one;
			tCard.localRotation = Quaternion.identity;
			tCard.localPosition = cardData.cardPos; 
			tCard.localRotation = cardData.cardRot;

			// Every patch renderer, inactive ones included, sorts around the card's first child so
			// the whole card layers as one unit.
			PatchRenderer[] prs = tCard.GetComponentsInChildren<PatchRenderer>(true);
			foreach (PatchRenderer pr in prs)
				pr.sortingPivot = tCard.GetChild(0);
		}
	}
	#endregion



	#region Check User Input
	/// <summary>
	/// Only the first untouched card hit in list order is handled per touch; returns false only
	/// while paused.
	/// </summary>
	private bool CheckInput(TouchRef touch)
	{
		if (PauseManager.Inst.IsPaused())
			return false;

		bool cardTouched = false;

		if (checkInput)
		{
			if (myPlayablePFCards.Count > 0)
			{
				foreach (PoisTreasureCard tCard in myPlayablePFCards)
				{
					if (tCard.DidTouchHitCard(touch))
					{
						CheckCardClearable(tCard);
						cardTouched = true;
						break;
					}
				}
			}

			// The touch that sets isGameOver also starts the ending right away.
			if (cardTouched && isGameOver)
				EndGame();
		}
		return true;
	}
		
	/// <summary>
	/// Flips the card and either ends the game or reveals the next reward; the card leaves the
	/// untouched list in both cases.
	/// </summary>
	private bool CheckCardClearable(PoisTreasureCard card)
	{
		//Flip the card up
		card.FlipToFaceUp(); 

		// The game ends on a card already marked End, or once the index reaches the last sequence
		// entry; with six entries, index 5 ends it, so touches reveal at most five rewards.
		if (card.poisTreasureCardReward.rewardType == PoisTreasureCard.PoisTreasureCardReward.RewardType.End || 
			currentRewardIdx >= selectedRewardSequence.rewardSequence.Length - 1) //OR across-the-board no rewards left
		{
			// An End card is shown with a multiplier of 1, since it carries no coins.
			card.SetupTreasureCard(new PoisTreasureCard.PoisTreasureCardReward(PoisTreasureCard.PoisTreasureCardReward.RewardType.End, 0), false, 1.0f);
			isGameOver = true;
		}
		else
		{
			//Proceed to reward reveal sequence
			RevealTreasureCardReward(card);
		}

		myPlayablePFCards.Remove(card); //Un-hook the card
		return true;
	}
	#endregion


	public void EndGame()
	{
		UpdateMgr.Inst.StartSequence(DoGameEnded());
	}

	private IEnumerator DoGameEnded()
	{
		TriPeaks triPeaksInst = TriPeaks.Inst;
		if (triPeaksInst == null)
		{
			TPL.Error("PoisTreasureGame::DoGameEnded() TriPeaks.Inst is null!", TPL.Topic.POIS_TREASURE);
			yield break;
		}

		if (poiAnimPlayer == null)
			TPL.Error("Poi's AnimtionPlayer is null!", TPL.Topic.POIS_TREASURE);

		//NOTE: Remove sequence states
		InputMgr.Inst.onTouchBegin.Unsubscribe(CheckInput);

		PoisTreasurePlayerData pData = PoisTreasurePlayerData.Inst;

		//NOTE: Update completion and move time
		string now = CurrentTime.Now().ToString();
		pData.lastCompletionTimeString.Data = now;
		pData.lastMoveTimeString.Data = now;

		pData.timesPoisTreasureCompleted.ApplyDelta(1);

		//NOTE: Hide Poi and set him back to home location
		pData.ResetPoiLocation();

		pData.Flush();

		PoisTreasureConfig pConfig = TripeaksGlobals.Inst.poisTreasureConfig;
		// Puts the mini-game into cooldown and takes it off the map.
		pConfig.CoolingDown = true;
		pConfig.PoisTreasureActiveOnMap = false;

		Jukebox.Inst.PlaySFX("SFX_skullReveal");

		poiAnimPlayer.BlendTo("scare1b");

		// The reveal must finish before rewards are granted, since it fills in the remaining
		// cards.
		CoroutineHandle revealCoro = RevealUnopenedCards();
		while (!revealCoro.IsDone)
			yield return null;

		Jukebox.Inst.PlayMusic("Music_tikiMenu");

		TriPeaksHugeWin.Inst.showHugeWin(Text.Inst.TranslateIfContains("poi_collect_treasure"), "SFX_categoryWin");
		yield return WaitTimer.Wait(0.2f);
		Jukebox.Inst.PlaySFX("SFX_dogBarkFast");
		yield return WaitTimer.Wait(0.8f);

		CoroutineHandle giveRewardCoro = GiveTreasureCardRewards();
		while (!giveRewardCoro.IsDone)
			yield return null;

		// Cleared only here because both the reveal and the reward step read it.
		selectedRewardSequence = null; 

		yield return WaitTimer.Wait(0.5f);
		Jukebox.Inst.PlaySFX("SFX_audienceApplause");

		TriPeaks.Inst.RisingText(0, Camera.main.transform.position + Camera.main.transform.forward * 3 + new Vector3(0, -0.15f, 0), Text.Inst.TranslateIfContains("awesome")+"!!!");
		if (confettiFX != null)
			confettiFX.gameObject.SetActive(true);

		yield return WaitTimer.Wait(2.5f);
		
		PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.COLLECT_POIS_TREASURE);

		//NOTE: Exit Pois Treasure
		if (irisPrefab) //NOTE: Iris Out
		{
			// The coroutine waits only for the fade duration, not for the fade to finish.
			Iris irisOut = Instantiate(irisPrefab);
			irisOut.type = IrisType.TransitionOut;
			irisOut.duration = 0.5f;
			irisOut.waitAfterFrames = 4;
			yield return WaitTimer.Wait(irisOut.duration);
		}

		// The confetti is stopped, given one frame, and then deactivated.
		if (confettiFX != null && confettiFX.gameObject.activeSelf)
		{
			confettiFX.Stop();
			yield return null;
			confettiFX.gameObject.SetActive(false);
		}

		triPeaksInst.CutsceneCamLookUp(null);

		TriPeaksPreGame.LoadAndCall((TriPeaksPreGame inst) =>
		{
			inst.UpdatePreGameScreen();
			inst.Show();
		});

		triPeaksInst.hudEventStates.ChangeStateTo("showingMap");

		foreach (PoisTreasureCard card in treasureCards) card.gameObject.SetActive(false);
		poiLocator.SetActive(false);

		//NOTE: Iris In
		irisIn = Instantiate(irisPrefab);
		irisIn.type = IrisType.TransitionIn;

		if (SeasonalController.Inst != null)
			SeasonalController.Inst.ClearFX();
	}


	#region Reveal and Display Reward Cards
	private CoroutineHandle RevealUnopenedCards() { return UpdateMgr.Inst.StartSequence(DoRevealUnopenedCards()); }
	/// <summary>
	/// Walks the cards from last to first; each face-down card is flipped and given the next
	/// sequence entry, so the player sees what the rest of the sequence held.
	/// </summary>
	private IEnumerator DoRevealUnopenedCards()
	{
		yield return WaitTimer.Wait(1.0f);

		FastList<PoisTreasureCard> cardsToDrop = new FastList<PoisTreasureCard>(NUM_TREASURE_CARDS - 1);
		for (int i = NUM_TREASURE_CARDS - 1; i >= 0; i--)
		{
			PoisTreasureCard card = treasureCards[i];
			if (!card.faceUp)
			{
				card.FlipToFaceUp();

				PoisTreasureCard.PoisTreasureCardReward reward = selectedRewardSequence.rewardSequence[currentRewardIdx];
				if (reward.rewardType == PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster)
					card.SetLevelBooster(GetRandomCurrentLevelBooster());

				// The boolean argument is false for every card revealed here, unlike a reward
				// revealed by touch.
				card.SetupTreasureCard(new PoisTreasureCard.PoisTreasureCardReward(reward.rewardType, reward.coinRewardAmount), false, GetCoinRewardMultiplier());
				currentRewardIdx++;
				cardsToDrop.Add(card);
			}
			else if (card.poisTreasureCardReward.rewardType == PoisTreasureCard.PoisTreasureCardReward.RewardType.End)
			{
				cardsToDrop.Add(card);
			}

			yield return null;
		}

		yield return WaitTimer.Wait(1.2f);
		if(poiAnimPlayer != null)
			poiAnimPlayer.BlendTo("idle1");

		yield return WaitTimer.Wait(0.7f);
		// Drop animations play 0.1 seconds apart; the Unity null check skips any card that has
		// been destroyed.
		for (int i = 0; i < cardsToDrop.Count; i++)
		{
			PoisTreasureCard card = cardsToDrop[i];
			if (card)
			{
				card.PlayGameEndAnim();
				yield return WaitTimer.Wait(0.1f);
			}
		}
		cardsToDrop.Clear();
	}

	/// <summary>
	/// Reads the entry at currentRewardIdx, adjusts it by type, shows it on the card and advances
	/// the index.
	/// </summary>
	private void RevealTreasureCardReward(PoisTreasureCard card)
	{
		if (card == null || selectedRewardSequence == null)
		{
			TPL.Error("Poi's Treasure Card reward error!", TPL.Topic.POIS_TREASURE);
			return;
		}

		bool gameOverCheck = true;
		PoisTreasureCard.PoisTreasureCardReward reward = selectedRewardSequence.rewardSequence[currentRewardIdx];
		switch (reward.rewardType)
		{
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
				break;
			// Picks one of the current level's three power-up slots for the card to show and later
			// grant.
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
				card.SetLevelBooster(GetRandomCurrentLevelBooster());
				break;
			case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
				//NOTE: No Red Star Boosters in Esoteric - Give coins instead.
				if (LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData() == null)
				{
					reward.rewardType = PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins;
					reward.coinRewardAmount = 1000;
				}
				break;
			// End or any unlisted type shows the skull, marks the game over and passes false
			// instead of true to the card setup.
			default:
				reward.rewardType = PoisTreasureCard.PoisTreasureCardReward.RewardType.End;
				gameOverCheck = false;
				isGameOver = true;
				card.PlaySkullDisplay();
				break;
		}

		// Pitch rises by 1/64 per reward: index 0 gives 0.85 and index 25 gives 1.240625; index 26
		// would give 1.25625, which is capped at 1.25.
		float pitch = 0.85f + (currentRewardIdx * 0.015625f); //(0.0625 * 0.25)
		if (pitch > 1.240625f)
		{
			//NOTE: No pitch warbling
			pitch = 1.25f;
		}

		//NOTE: Don't play this on the final card.
		if(!isGameOver)
			Jukebox.Inst.PlaySFX("SFX_streakIncrement", pitch);

		card.SetupTreasureCard(new PoisTreasureCard.PoisTreasureCardReward(reward.rewardType, reward.coinRewardAmount), gameOverCheck, GetCoinRewardMultiplier());
		currentRewardIdx++;
	}

	private CoroutineHandle GiveTreasureCardRewards() { return UpdateMgr.Inst.StartSequence(DoGiveTreasureCardRewards()); }
	/// <summary>
	/// Sends one analytics event, then walks the cards from last to first and grants the reward of
	/// each card showing a star burst, one second apart.
	/// </summary>
	private IEnumerator DoGiveTreasureCardRewards()
	{
		PoisTreasurePlayerData pData = PoisTreasurePlayerData.Inst;

		// Log UI Event for analytics
		TripeaksAnalyticsV2.SendUIEvent("poi_treasure", "poi_reward_activate", pData.poisTreasureSessionId.Data, selectedRewardSequence.rewardId);

		for (int i = NUM_TREASURE_CARDS - 1; i >= 0; i--)
		{
			PoisTreasureCard card = treasureCards[i];
			if (card.starBurstGO && card.starBurstGO.activeSelf)
			{
				string risingText = string.Empty;
				PoisTreasureCard.PoisTreasureCardReward reward = card.poisTreasureCardReward;
				// The stored amount is scaled by the multiplier and rounded; 1000 coins at 1.5
				// gives 1500.
				int coinAmtAfterMulti = Mathf.RoundToInt(reward.coinRewardAmount * GetCoinRewardMultiplier());
				switch (reward.rewardType)
				{
					case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
						risingText = string.Format("\n[[tok]] {0:n0} !!", coinAmtAfterMulti);
						break;
					case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
						if(StoreInventory.Inst != null)
							StoreInventory.Inst.ApplyWildDelta(1, AnalyticsConstants.Inventory.SOURCE_POIS_TREASURE, true, pData.poisTreasureSessionId.Data);

						risingText = Text.Inst.TranslateIfContains("wildcard") + " !!";
						break;
					case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
						// The booster's number is cast to PowerUpType and its name is passed to
						// the inventory.
						StoreInventory.Inst.ApplyBoosterDelta(((PowerUp.PowerUpType)card.GetLevelBooster()).ToString(), 1, AnalyticsConstants.Inventory.SOURCE_POIS_TREASURE, true, pData.poisTreasureSessionId.Data);
						risingText = Text.Inst.TranslateIfContains("rsb_dialog_tutorial_title") + " !!";
						break;
					case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
						StoreInventory.Inst.ApplyRsbDelta(1, AnalyticsConstants.Inventory.SOURCE_POIS_TREASURE, true, pData.poisTreasureSessionId.Data);
						risingText = Text.Inst.TranslateIfContains("redstarbooster") + " !!";
						break;
					default:
						reward.rewardType = PoisTreasureCard.PoisTreasureCardReward.RewardType.End;
						isGameOver = true;
						break;
				}

				// Any card with a positive scaled amount grants coins with a coin burst, whatever
				// its type; otherwise only the text is shown.
				if (coinAmtAfterMulti > 0)
				{
					Jukebox.Inst.PlaySFX("SFX_stockBonus");
					PlayerData.GetPlayerData().ChangeCoins(coinAmtAfterMulti, new PlayerData.TokenAdjustInfo(
						"poi_treasure", string.Empty, pData.poisTreasureSessionId.Data));

					WinTokensInt(coinAmtAfterMulti, Camera.main.transform.position + Camera.main.transform.forward * 4 + new Vector3(0, -0.55f, 0), risingText);
				}
				else
				{
					Jukebox.Inst.PlaySFX("SFX_wildCardPurchase");
					TriPeaks.Inst.RisingText(0, Camera.main.transform.position + Camera.main.transform.forward * 4 + new Vector3(0, -0.55f, 0), risingText);
				}

				card.PuffUp();
				yield return WaitTimer.Wait(1.0f);
			}
		}
		yield return null;
	}
	#endregion


	#region Helpers
	/// <summary>
	/// Weighted pick: a number from 0 to 100 is compared with the running total of chances. With
	/// chances 60, 30 and 10, a pick of 75 passes 60 and falls under 90, so the second sequence is
	/// chosen. If the chances total less than the pick, nothing is selected.
	/// </summary>
	private void DetermineRewardSequence()
	{
		if (poisTreasureRewardDB == null)
		{
			TPL.Error("Poi's Treasure Reward DB is null!", TPL.Topic.POIS_TREASURE);
			TriPeaks.Inst.ShowErrorRestartDialog("Poi's Treasure Reward DB is null!");
			return;
		}

		selectedRewardSequence = null;
		float sumChanceProbStates = 0f;
		float randomChancePick = Random.Range(0f, 100f);
		for (int i = 0; i < poisTreasureRewardDB.poisTreasureRewardSequences.Length; i++)
		{
			PoisTreasureRewardDB.PoisTreasureRewardSequence tRewardSequence = poisTreasureRewardDB.poisTreasureRewardSequences[i];
			sumChanceProbStates += tRewardSequence.chance;
			if (randomChancePick <= sumChanceProbStates)
			{
				selectedRewardSequence = tRewardSequence;
				break;
			}
		}
	}

	/// <summary>
	/// The multiplier comes from the entry matching the current track and island. Only a match is
	/// cached, so when none is found each call searches again, logs an error and returns 1.
	/// </summary>
	private float GetCoinRewardMultiplier()
	{
		if (coinMultiCached)
			return cachedCoinMulti;

		cachedCoinMulti = 1.0f;
		if (poisTreasureRewardDB == null)
		{
			TPL.Error("Poi's Treasure Reward DB is null!", TPL.Topic.POIS_TREASURE);
			TriPeaks.Inst.ShowErrorRestartDialog("Poi's Treasure Reward DB is null!");
			return cachedCoinMulti;
		}

		if (TriPeaks.Inst != null)
		{
			int selectedTrackId = TriPeaks.trackId;
			int selectedLevelId = TriPeaks.Inst.GetCurrentLevelId();
			// Island 1 and the global track id are used when the level doesn't map to an island.
			int selectedIslandId = 1;
			if (IslandManager.Inst != null)
			{
				IslandManager.IslandInfo info = IslandManager.Inst.GetIslandInfoThroughLevelNum(selectedTrackId, selectedLevelId);
				if (info != null)
				{
					selectedTrackId = info.trackID;
					selectedIslandId = info.islandID;
				}
			}

			for (int i = 0; i < poisTreasureRewardDB.poisTreasureCoinMultipliers.Length; i++)
			{
				PoisTreasureRewardDB.PoisTreasureCoinMultiplier tCoinMultiplier = poisTreasureRewardDB.poisTreasureCoinMultipliers[i];
				if (tCoinMultiplier.trackID == selectedTrackId && tCoinMultiplier.islandID == selectedIslandId)
				{
					cachedCoinMulti = tCoinMultiplier.multiplier;

					if (cachedCoinMulti < 1.0f)
						TPL.Warn("Poi's Treasure coin reward multiplier is less than 1.0f", TPL.Topic.POIS_TREASURE);

					coinMultiCached = true;
					return cachedCoinMulti;
				}
			}
		}

		TPL.Error("GetCoinRewardMultiplier() could not locate a matching multiplier entry!", TPL.Topic.POIS_TREASURE);
		return cachedCoinMulti;
	}

	private PowerUp.PowerUpType GetRandomCurrentLevelBooster()
	{
		PlayfieldData currentPFData = TriPeaks.Inst.GetCurrentPlayfieldData();
		// The integer range gives 0, 1 or 2, so each of the level's three slots has an equal
		// chance.
		int randomPowerupSlot = Random.Range(0, 3);
		return randomPowerupSlot == 0 ? currentPFData.slot1PowerUp : (randomPowerupSlot == 1 ? currentPFData.slot2PowerUp : currentPFData.slot3PowerUp);
	}

	private Vector3 GetPoiLocatorPosition()
	{
		Vector3 poiLocalPos = poiLocator.transform.localPosition;
		Camera cam = Camera.main;
		// Only x changes: it comes from viewport x 1.7, past the right edge of the main camera's
		// view, so the character starts off screen; y and z stay as they were.
		Vector3 newPos = new Vector3(cam.ViewportToWorldPoint(new Vector3(1.7f, 0.5f, cam.nearClipPlane)).x, poiLocalPos.y, poiLocalPos.z);
		return newPos;
	}

	/// <summary>
	/// Spawns a coin burst sized by the amount and shows rising text only for a positive amount
	/// with TriPeaks present; returns the amount unchanged.
	/// </summary>
	private long WinTokensInt(long tokensWon, Vector3 position, string text = null)
	{
		if (tokensWon > 0 && TriPeaks.Inst != null)
		{
			TripeaksGlobals.Inst.tokenFXTable.InstantiateParticleSystem(-1f, (int)tokensWon, position, TriPeaks.Inst.uiRoot.localScale.z, 7);
			TriPeaks.Inst.RisingText(tokensWon, position, text);
		}
		return tokensWon;
	}
	#endregion
}
