/*
 * Runs the end-of-level results screen. When the screen is shown it resets the panel, then a
 * coroutine counts up the completion, speed and streak bonuses, plays the star and red-star
 * animations, and animates the club contribution, perk meter and volcano/tribute progress before
 * it reveals the retry, next and exit buttons. Callers must pass the bonus values through
 * NotifyResultsValue and set the newRedStar flags before the show starts, because DoNewResultsShow
 * reads them. Perk and volcano state comes from TriPeaksResultsManager's cached before/after
 * snapshots. Onboarding dialogs shown through PeleDialogUIController can hold back the buttons
 * until PeleDialogClickHandler runs out of dialogs to chain.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_1;

public class TriPeaksResults : UIBaseController
{

	//Ui elements
	public BetterButton retryBtn;
	public BetterButton nextBtn;
	public BetterButton exitBtn;
	public GameObject contributionBlockGO;
	public GameObject redStarsBlockGO;
	public GameObject volcanoProgressGO;

	public GameObject nextTributeButtonGO;

	public GameObject tributeCard;

	public Animator perkTributeAnim;
	public Animator completionBonusAnim;
	public Animator streakBonusAnim;

	public UnityEngine.UI.Text tributeTotalText;
	public UnityEngine.UI.Text clubPoinsText;
	public UnityEngine.UI.Image perkStoneIcon;

	public UnityEngine.UI.Text resultsTitleText;
	public UnityEngine.UI.Text completionTotalText;
	public UnityEngine.UI.Text speedTotalText;
	public UnityEngine.UI.Text streakTotalText;
	public UnityEngine.UI.Text totalAmountText;
	public UnityEngine.UI.Text contributionText;
	public Animator resultsAnim;

	public Animator star1;
	public Animator star2;
	public Animator star3;
	public Animator cat1;
	public Animator cat2;
	public Animator cat3;

	public Animator redStar1;
	public Animator redStar2;
	public Animator redStar3;
	public GameObject redStar1X2GO;
	public GameObject redStar2X2GO;
	public GameObject redStar3X2GO;
	
	//Not serialized
	[System.NonSerialized]public bool newRedStar1 = false;
	/// <summary>
	/// Each flag marks a red star earned in the game just played. Unity does not serialize these
	/// flags. DoNewResultsShow clears a flag to false once it has played that star, and
	/// UpdateObtainedRedStars skips flagged stars so they are not shown as already owned.
	/// </summary>
	[System.NonSerialized]public bool newRedStar2 = false;
	[System.NonSerialized]public bool newRedStar3 = false;

	//Code
	private string ftue_analytics_location = "results_ui";
	/// <summary>
	/// Cached from the contribution block by ShowContributionsBlockIfInClub and looked up again in
	/// UpdateContributionProgressBar.
	/// </summary>
	private PerkMeterUIController perkMeterUIController;
	
	/// <summary>
	/// The bonus values below are copied in by NotifyResultsValue. A completionVal above zero is
	/// what DoNewResultsShow and ShowResultsButtons treat as a won game.
	/// </summary>
	long completionVal = 0; //tri or hex
	long stockVal = 0;
	long streakVal = 0;
	long timeStarVal = 0;
	long perkCompletionVal = 0;
	long perkStreakVal = 0;
	/// <summary>
	/// This flag, not streakVal, decides whether the third star animates and whether the next
	/// button appears for a streak-only result.
	/// </summary>
	bool streakStar = false;
	bool forTributeBtn = false;
	/// <summary>
	/// Set to the first instance that wakes and cleared only by that same instance on destroy.
	/// </summary>
	public static TriPeaksResults Inst = null;
	
	/// <summary>
	/// Set when ShowResultsButtons defers the buttons for an onboarding dialog.
	/// PeleDialogClickHandler checks it to show them later, and OnDidStartShow resets it.
	/// </summary>
	bool hackDelayShowResultsButtons = false;

	/// <summary>
	/// Runs the action with Inst once the results prefab is available, through
	/// PrefabInstance.UseType. The readiness check is whether Inst is a live Unity object.
	/// </summary>
	public static void LoadAndCall(Delegates.Action<TriPeaksResults> action, bool callOnFailure = false, bool activityIndicator = true)
	{ PrefabInstance.UseType<TriPeaksResults>(delegate { return (bool)Inst; }, delegate { action(Inst); }, callOnFailure, activityIndicator); }

	/// <summary>
	/// Counts the red-star points pending from the three new-star flags. Each set flag adds
	/// redStarMulti when the booster is on, otherwise 1. For example, with the booster on, multi 2
	/// and flags 1 and 3 set, the result is 2 + 2 = 4.
	/// </summary>
	public int NumPendingNewStars(bool redStarBooster = false, int redStarMulti = 2)
	{
		int numNewStars = 0;
		if (newRedStar1)
		{
			if (redStarBooster)
			{
				numNewStars += redStarMulti;
			}
			else 
			{
				numNewStars++;
			}
		}

		if (newRedStar2)
		{
			if (redStarBooster)
			{
				numNewStars += redStarMulti;
			}
			else 
			{
				numNewStars++;
			}
		}

		if (newRedStar3)
		{
			if (redStarBooster)
			{
				numNewStars += redStarMulti;
			}
			else 
			{
				numNewStars++;
			}
		}

		return numNewStars;
	}

	void Start()
	{
	}
	
	void Awake()
	{
		// A second instance does not replace an existing Inst. It still sets up its own canvas.
		if (Inst == null) Inst = this;
		// Assumes a Canvas on the same object. Pointing its world camera at the main camera lets
		// the camera-space UI and the particle effects spawned in front of Camera.main share one
		// view.
		Canvas c = this.GetComponent<Canvas>();
		c.worldCamera = Camera.main;
	}
	
	void OnDestroy()
	{
		// The reference is cleared only when it is this object, so destroying a duplicate leaves
		// the live instance registered.
		if (Inst == this) Inst = null;
	}

	/// <summary>
	/// Must run before the screen is shown. DoNewResultsShow starts from OnDidStartShow and reads
	/// these fields to choose which stars and count-ups to play.
	/// </summary>
	public void NotifyResultsValue(long completionBonus, long stockBonus, long streakBonus, long timeBonus, bool streakStarEarned, long perkCompletionBonus, long perkStreakBonus)
	{
		completionVal = completionBonus;
		perkCompletionVal = perkCompletionBonus;
		stockVal = stockBonus;
		timeStarVal = timeBonus;
		streakStar = streakStarEarned;
		streakVal = streakBonus;
		perkStreakVal = perkStreakBonus;
	}

	public bool IsShowing()
	{
		// True only while the results animator is active and layer 0 sits in the "Idle" state. Any
		// other state, including transitions into or out of the screen, returns false.
		return resultsAnim.isActiveAndEnabled && resultsAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle");
	}

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow ();
		// Back is paused for the whole show animation. OnDidFinishShow resumes it and registers
		// Hide as the back action.
		HardwareEventsUtils.PauseBackBtn();

		// The button-deferral flag is cleared here so an earlier round's deferred state cannot
		// show the buttons early.
		hackDelayShowResultsButtons = false;

		//Turn off buttons
		retryBtn.gameObject.SetActive(false);
		// The buttons stay hidden until ShowResultsButtons runs at the end of DoNewResultsShow.
		nextBtn.gameObject.SetActive(false);
		exitBtn.gameObject.SetActive(false);

		//Reset Text
		completionTotalText.text = "0";
		// Every counter starts from zero because the count-up loops interpolate from these values.
		speedTotalText.text = "0";
		streakTotalText.text = "0";
		totalAmountText.text = "0";
		contributionText.text = "0";
		tributeTotalText.text = string.Empty;
		
		//NEW: Level Name
		resultsTitleText.text = TriPeaks.Inst.GetLevelNameForUI();

		// The x2 booster badges are hidden here. DoNewResultsShow turns each one on only for a
		// newly earned red star while the booster is active.
		if(redStar1X2GO)
		{
			redStar1X2GO.SetActive(false);
		}
		if(redStar2X2GO)
		{
			redStar2X2GO.SetActive(false);
		}
		if(redStar3X2GO)
		{
			redStar3X2GO.SetActive(false);
		}

		forTributeBtn = false;
		// The perk bonus badges go back to their reset state so DoNewResultsShow can play
		// "PerkBonus_show" again.
		completionBonusAnim.Play("PerkBonus_reset");
		streakBonusAnim.Play("PerkBonus_reset");
		if (tributeCard != null) 
		{
			tributeCard.SetActive (false);
		}

		// These two calls set which blocks are visible and the starting meter, icon and star state
		// before the count-up coroutine reads them.
		ShowContributionsBlockIfInClub ();
		ShowRedStarsBlockIfLeaderboardEventActive ();

		// The sequence is started with this gameObject, so it is tied to the results screen
		// object.
		UpdateMgr.Inst.StartSequence(this.gameObject, DoNewResultsShow());
	}

	protected override void OnDidFinishShow ()
	{
		base.OnDidFinishShow ();
		HardwareEventsUtils.ResumeBackBtn();
		HardwareEventsUtils.RegisterBackBtnEvent("TriPeaksResults", Hide);
	}

	protected override void OnDidStartHide ()
	{
		base.OnDidStartHide ();

		if(PeleDialogUIController.Inst != null)
		{
			PeleDialogUIController.Inst.Hide();
		}

		// Clearing tributesFound here stops the next round's tribute card, counter and onboarding
		// checks from seeing this round's tributes.
		ClubPerkTributeManager.Inst.tributesFound = 0;
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide ();
		HardwareEventsUtils.ResumeBackBtn();
		HardwareEventsUtils.UnregisterBackBtnEvent("TriPeaksResults", Hide);
	}

	protected override void OnInterruptShow()
	{
		base.OnInterruptShow ();

		if(PeleDialogUIController.Inst != null)
		{
			PeleDialogUIController.Inst.Hide();
		}

		HardwareEventsUtils.ResumeBackBtn();
	}

	protected override void OnInterruptHide ()
	{
		base.OnInterruptHide ();
		HardwareEventsUtils.ResumeBackBtn();
	}
	
	public void OnCloseButtonClick()
	{
		// Exits the results without starting another level. The same exit sequence is awaited
		// before tribute navigation.
		UpdateMgr.Inst.StartSequence(TriPeaks.Inst.OnExitResults(false));
	}
	
	public void OnNextButtonClick()
	{
		TriPeaks.Inst.onNextButtonClicked();
	}
	
	public void OnRetryButtonClick()
	{
		TriPeaks.Inst.OnRetryButtonClicked();
	}

	/// <summary>
	/// If a next tribute location exists, this leaves the results and travels there. Otherwise it
	/// offers a paid refresh of tribute locations. The returned handle is always null, so callers
	/// cannot wait on it.
	/// </summary>
	public CoroutineHandle OnFindTributeButtonClick()
	{
		ClubPerkTributeManager tributeMgr = ClubPerkTributeManager.Inst;
		if (tributeMgr != null && tributeMgr.NextTributeLocation != null) {
			UpdateMgr.Inst.StartSequence ((GameObject)null, DoOnFindTributeButtonClick ());
		} else {
			UpdateMgr.Inst.StartSequence ((GameObject)null, DoBuyTributeRefreshButtonClick ());
		}
		return null;
	}

	IEnumerator DoOnFindTributeButtonClick()
	{
		// Waits until the results have fully exited before starting the trip, so the island is not
		// presented while the results screen is still closing.
		yield return UpdateMgr.Inst.StartSequence(TriPeaks.Inst.OnExitResults(false));
		UpdateMgr.Inst.StartSequence((GameObject)null, DoGoToTribute ());
	}

	IEnumerator DoGoToTribute()
	{
		// Gives up quietly when there is no location or its track and level map to no island. Both
		// checks run before back is paused, so no early exit leaves back paused.
		ClubPerkTributeManager.TributeLocation tributeLoc = ClubPerkTributeManager.Inst.NextTributeLocation;
		if (tributeLoc == null)
		{
			yield break;
		}
		IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum (tributeLoc.trackId, tributeLoc.levelNum, true);
		if (islandInfo == null)
		{
			yield break;
		}

		// NOTE: 
		// 1. Show cloud.
		while (LoadingClouds.Inst == null)
		{
			// The cloud overlay may not exist yet, so the loop polls each frame until it does.
			yield return null;
		}
		LoadingClouds.Inst.StartLoading(true, null);
		if(PeleDialogUIController.Inst != null)
		{
			PeleDialogUIController.Inst.Hide();
		}
		// Back stays paused from here through the island presentation and is resumed only after
		// the clouds finish animating.
		HardwareEventsUtils.PauseBackBtn();
		// Waits for the clouds to fully cover the screen so the map and island swaps below happen
		// out of view.
		while (LoadingClouds.Inst.IsCloudClosing)
		{
			yield return null;
		}

		// 2. wait for the target worldmap to load
		// route to alpha or beta world map depends on track number
		CoroutineHandle worldMapCoro = null;
		// The track id picks which world-map type loads. When a load coroutine is returned, the
		// code waits for it and then hides every world map so the island shows on its own.
		worldMapCoro = WorldMapSwitch.Inst.LoadWorldMapAndHide (WorldMapController.TrackIDToWorldType(islandInfo.trackID));
		if (worldMapCoro != null)
		{
			while (!worldMapCoro.IsDone)
			{
				yield return null;
			}
			WorldMapSwitch.Inst.HideAllWorldMap ();
		}

		// 3. wait for the target island to load
		IslandController islandCtrl = IslandController.CurrentController;
		// A visible island is hidden first so the target island is shown fresh, with the zoom
		// animation and the tiki drop from the config below.
		if (islandCtrl != null && islandCtrl.IsShowing())
		{
			islandCtrl.Hide ();
		}
		IslandController.ShowConfig islandShowCfg = new IslandController.ShowConfig();
		islandShowCfg.withZoomingAnimation = true;
		islandShowCfg.alwaysShowTikiDropFromSky = true;
		islandShowCfg.levelNum = tributeLoc.levelNum;
		islandShowCfg.trackId = islandInfo.trackID;
		islandShowCfg.islandId = islandInfo.islandID;
		// Waits until the island has been presented before the clouds are released.
		yield return ContextSwitch.PresentBaseUI<IslandController>(null, islandShowCfg);

		// 4. hide cloud and clean up
		LoadingClouds.Inst.waiting = false;
		// Clearing waiting lets the clouds open. The loop then waits for that animation to end
		// before back input returns.
		while (LoadingClouds.Inst.IsAnimating)
		{
			yield return null;
		}
		HardwareEventsUtils.ResumeBackBtn();

	}

	IEnumerator DoBuyTributeRefreshButtonClick()
	{
		// invalid actions
		ClubPerkTributeManager tributeMgr = ClubPerkTributeManager.Inst;
		// The refresh is skipped when there is no tribute manager or the price is reported as -1.
		if (tributeMgr == null)
		{
			yield break;
		}
		long tributeRefreshPrice = tributeMgr.GetTributeRefreshPrice ();
		if (tributeRefreshPrice == -1)
		{
			yield break;
		}

		// The perk snapshot is read without a network call and supplies only the event id for
		// analytics. If it is null, "unknown" is sent.
		ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall ();
		TripeaksAnalyticsV2.SendUIEvent ("tribute", "refresh", "ask", (perks == null) ? "unknown" : perks.eventId, "results");

		// Runs when the player answers the dialog. Both answers are logged. A yes is still dropped
		// if UserCanWager rejects the price for "tribute_refresh"; otherwise the price is deducted
		// from coins.
		Delegates.Action<bool> onComplete = delegate(bool buy) {
			TripeaksAnalyticsV2.SendUIEvent ("tribute", "refresh", (buy == false) ? "no" : "yes", (perks == null) ? "unknown" : perks.eventId, "results");
			if (buy) 
			{
				if (!TriPeaks.Inst.UserCanWager (tributeRefreshPrice, "tribute_refresh"))
				{
					return;
				}
				// charge
				PlayerData.GetPlayerData().ChangeCoins(-(tributeRefreshPrice), 
				                                       new PlayerData.TokenAdjustInfo("tribute_refresh", string.Empty, string.Empty, string.Empty, 0));
				// generate new tribute and re-paint
				tributeMgr.GenerateNewTributeLocationsIfShould (true);
				// After the forced regeneration the tribute button is shown clickable and the find
				// handler runs again. If a location now exists the player travels to it; if not,
				// the refresh dialog is offered again.
				ShowNextTributeButtonIfAvailable (true);

				// invoke to find tribute button
				OnFindTributeButtonClick ();
			}
		};
		CoroutineHandle confirmCo = null;
		// The dialog button text formats the refresh price into a translated template, and the
		// dialog reports its answer to onComplete.
		confirmCo = GenericDialog.Inst.Confirm ("perk_tribute_refresh_dialog_title",
		                                        "perk_tribute_refresh_dialog_msg",
		                                        string.Format (Text.Inst.TranslateIfContains ("perk_tribute_refresh_dialog_btn"), tributeRefreshPrice),
		                                        string.Empty,
		                                        onComplete,
		                                        true,
		                                        callbackTimer_:delegate() {
			// The timer callback supplies the countdown text for the dialog. It returns null when
			// no club perk event is active.
			ClubPerksEventsCfg.EventData currentEvent = ClubPerksCfgManager.Inst.CurrentEvent;
			if (currentEvent == null)
			{
				return null;
			}
			// The remaining time is the event's refresh window minus the seconds since completion.
			// For example, 3600 - 3500 gives a 100-second TimeSpan.
			int secPassed = ClubPerksTributeData.Inst.SecondsSinceComplete;
			int remainingSec = currentEvent.tributeCfg.SecsToRefreshOnComplete - secPassed;
			// When the window has already run out, the dialog closes itself through confirmCo. The
			// lambda captures the variable, so it reads the handle assigned after Confirm
			// returned.
			if(remainingSec <= 0) {
				// must have done this already
				GenericDialog.Inst.HideSpecificDialog (confirmCo);
			}
			// Clamped to zero so the TimeSpan is never negative.
			remainingSec = Mathf.Max(0, remainingSec);
			System.TimeSpan diff = new System.TimeSpan (0, 0, remainingSec);
			return TimeUtils.GetTimeString (diff);
		});
		// The coroutine ends as soon as the dialog is open. Everything after that happens in the
		// callbacks.
		yield return null;
	}


	/// <summary>
	/// Plays the results in a fixed order: a 1 s pause, the completion row if won, the speed row if
	/// timeStarVal &gt; 0, the streak row if streakVal &gt; 0, the final contribution, the perk and
	/// tribute animations, onboarding dialogs, and finally the buttons. Each row counts up over 0.5
	/// s of unscaled time and leaves totalBonus as a running sum that the next row continues from.
	/// </summary>
	IEnumerator DoNewResultsShow()
	{
		yield return WaitTimer.Wait(1f);
		
		float timeToChange = 0.5f;
		float timer = 0.0f;
		
		// A game counts as won only when completionVal is positive. The other two rows do not
		// depend on winning.
		bool wonGame = (completionVal > 0);
		
		bool redStarBoosterActive = false;
		// Stays 1 when there is no leaderboard event data. It is replaced by the configured
		// multiplier only when event data exists, and that data also decides whether the
		// leaderboard HUD is shown.
		int redStarBoosterMulti = 1;
		LeaderboardEventPlayerData eventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
		if(eventPlayerData != null)
		{
			redStarBoosterActive = eventPlayerData.IsRedStarBoosterActive();
			redStarBoosterMulti = TripeaksGlobals.Inst.redstarCfg.rsbMultiplier;
			LeaderboardHudUINew.LoadAndCall (delegate(LeaderboardHudUINew inst) {
				inst.Show();
			}, false, false);
		}
		
		// A null event means no club perk event, so every contribution text update below is
		// skipped.
		ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
		
		long totalBonus = 0;
		if (wonGame)
		{
			if (star1 != null)
			{ star1.Play("Play_won"); }
			else { TPL.Warn("star1 == null"); }
			
			if (cat1 != null)
			{ cat1.Play("Play_won"); }
			else { TPL.Warn("cat1 == null"); }
			
			// A new red star adds to the leaderboard HUD score and plays its animation. The x2
			// badge follows whether the booster is active, and the flag is cleared so the star is
			// counted once.
			if (newRedStar1)
			{
				IncrementRedStarScore();
				
				if (redStar1 != null)
				{ redStar1.Play("Play_won"); }
				else { TPL.Warn("redStar1 == null"); }
				
				if(redStarBoosterActive) 
				{
					if(redStar1X2GO != null)
					{ redStar1X2GO.SetActive(true); }
					else { TPL.Warn("redStar1X2GO == null"); }
				}
				else
				{
					if(redStar1X2GO != null)
					{ redStar1X2GO.SetActive(false); }
				}
				
				newRedStar1 = false;
			}
			
			Jukebox.Inst.PlaySFX("SFX_star1");	
			
			//Adding this up as a separate points for particle sys
			totalBonus += (completionVal + stockVal + perkCompletionVal);
			// One token burst is spawned for the whole row, 10 units in front of the camera and 1
			// unit to its right. The y offset (0.4, 0, -0.4) lines each row's burst up with its
			// row.
			ParticleSystem pFX = TripeaksGlobals.Inst.tokenFXTable.InstantiateParticleSystem(totalBonus, 0, Camera.main.transform.position + (Camera.main.transform.forward*10.0f) + Camera.main.transform.right + new Vector3(0.0f, 0.4f, 0.0f), 0.625f);
			if(pFX != null)
			{
				// Raising the material's render queue by 2500 makes the particles render after
				// materials in lower queues.
				pFX.GetComponent<Renderer>().material.renderQueue = pFX.GetComponent<Renderer>().material.renderQueue + 2500;
			}
			
			// Five increment sounds 0.1 s apart span about 0.5 s, the same as timeToChange.
			DingDingDingSFX("SFX_TokenIncrement", 5, 0.1f);
			
			// Contribution is the coin total times the event rate, truncated. For example, 1000 +
			// 200 + 100 = 1300 coins at a rate of 0.01 gives 13.
			long totalContribution = 0;
			if(curEvent != null)
			{
				totalContribution = (long)((float)totalBonus*curEvent.coinToContribution);
			}
			
			// t runs from 0 toward 1 but never reaches it, so the exact final values are written
			// after the loop. Unscaled delta time keeps the count running even when time scale is
			// zero.
			while (timer < timeToChange)
			{
				float t = timer / timeToChange;
				if (totalAmountText != null)
				{
					totalAmountText.text = string.Format("{0:n0}", (long)Mathf.Lerp(0, totalBonus, t) );
				}
				else { TPL.Warn("totalAmountText == null A"); }
				
				if (completionTotalText != null )
				{
					completionTotalText.text = string.Format("{0:n0}", (long)Mathf.Lerp(0, totalBonus, t) );
				}
				else { TPL.Warn("completionTotalText == null A"); }
				
				if(contributionText != null && curEvent != null)
				{
					contributionText.text = string.Format("+{0:n0}", (long)Mathf.Lerp(0, totalContribution, t) );
				}
				
				timer += RealTime.DeltaTime;
				yield return null;
			}
			
			// The completion row shows the same sum as the total, including stock and perk
			// completion, not completionVal alone.
			if (totalAmountText != null)
			{
				totalAmountText.text = string.Format("{0:n0}", (long)totalBonus );
			}
			else { TPL.Warn("totalAmountText == null B"); }
			
			if (completionTotalText != null)
			{
				completionTotalText.text = string.Format("{0:n0}", (long)totalBonus );
			}
			else { TPL.Warn("completionTotalText == null B"); }
			
			if(contributionText != null && curEvent != null)
			{
				contributionText.text = string.Format("+{0:n0}", totalContribution);
			}

			// Play +Perk_Complete_Value
			if (perkCompletionVal > 0) 
			{
				// The perk share pops up as rising text 125 units left of the completion total,
				// and the perk badge animation plays.
				PerkRisingTextFXController.LoadAndShow ("+ " + perkCompletionVal, completionTotalText.transform, 2f, new Vector3(-125f, 0, 0));
				completionBonusAnim.Play ("PerkBonus_show");
			}

			// The analytics value is 1 unless the booster is active with event data present, in
			// which case it is the booster multiplier.
			TripeaksAnalyticsV2.SendLevelEvent("completion_star", (!redStarBoosterActive || eventPlayerData == null) ? 1 : redStarBoosterMulti);
		}
		
		if (timeStarVal > 0)
		{
			
			if (star2 != null)
			{ star2.Play("Play_won"); }
			else { TPL.Warn("star2 == null"); }
			
			if (cat2 != null)
			{ cat2.Play("Play_won"); }
			else { TPL.Warn("cat2 == null"); }
			
			// Same red-star handling as the completion row, applied to the second star.
			if (newRedStar2)
			{
				IncrementRedStarScore();
				
				if (redStar2 != null)
				{ redStar2.Play("Play_won"); }
				else { TPL.Warn("redStar2 == null"); }
				
				if(redStarBoosterActive) 
				{
					if(redStar2X2GO != null)
					{ redStar2X2GO.SetActive(true); }
					else { TPL.Warn("redStar2X2GO == null"); }
				}
				else
				{
					if(redStar2X2GO != null)
					{ redStar2X2GO.SetActive(false); }
				}
			
				newRedStar2 = false;
			}
			
			Jukebox.Inst.PlaySFX("SFX_star2");
			
			
			// prevBonus holds the running total so that the total and contribution counters
			// continue from where the completion row stopped, while the speed counter starts from
			// 0.
			long prevBonus = totalBonus;
			totalBonus += timeStarVal;
			ParticleSystem pFX = TripeaksGlobals.Inst.tokenFXTable.InstantiateParticleSystem((int)(timeStarVal), 0, Camera.main.transform.position + (Camera.main.transform.forward*10.0f) + Camera.main.transform.right + new Vector3(0.0f, 0.0f, 0.0f), 0.625f);
			if(pFX != null)
			{
				pFX.GetComponent<Renderer>().material.renderQueue = pFX.GetComponent<Renderer>().material.renderQueue + 2500;
			}
			DingDingDingSFX("SFX_TokenIncrement", 5, 0.1f);
			
			
			timer = 0.0f;
			
			// Both contribution ends are recomputed from coin totals rather than carried over. For
			// example, 1300 to 1800 coins at 0.01 counts from 13 to 18.
			long prevContribution = 0;
			long totalContribution = 0;
			if(curEvent != null)
			{
				prevContribution = (long)((float)prevBonus*curEvent.coinToContribution);
				totalContribution = (long)((float)totalBonus*curEvent.coinToContribution);
			}
			
			while (timer < timeToChange)
			{
				float t = timer / timeToChange;
				if (speedTotalText != null)
				{
					speedTotalText.text = string.Format("{0:n0}", (long)Mathf.Lerp(0, timeStarVal, t) );
				}
				else { TPL.Warn("speedTotalText == null C"); }
				
				if (totalAmountText != null)
				{
					totalAmountText.text = string.Format("{0:n0}", (long)Mathf.Lerp(prevBonus, totalBonus, t) );
				}
				else { TPL.Warn("totalAmountText == null C"); }
				
				if(contributionText != null && curEvent != null)
				{
					contributionText.text = string.Format("+{0:n0}", (long)Mathf.Lerp(prevContribution, totalContribution, t) );
				}
				
				timer += RealTime.DeltaTime;
				yield return null;
			}
			
			if (speedTotalText != null)
			{
				speedTotalText.text = string.Format("{0:n0}", timeStarVal );
			}
			else { TPL.Warn("speedTotalText == null D"); }
			
			if (totalAmountText != null)
			{
				totalAmountText.text = string.Format("{0:n0}", (long)totalBonus );
			}
			else { TPL.Warn("totalAmountText == null D"); }
			
			if(contributionText != null && curEvent != null)
			{
				contributionText.text = string.Format("+{0:n0}", totalContribution);
			}
			
			TripeaksAnalyticsV2.SendLevelEvent("speed_star", (!redStarBoosterActive || eventPlayerData == null) ? 1 : redStarBoosterMulti);
		}

		// The streak row runs whenever streakVal is positive. The star, cat, red star, particles,
		// star sound and analytics event play only when streakStar is also set.
		if (streakVal > 0)
		{
			
			if (streakStar)
			{
				if (star3 != null)
				{ star3.Play("Play_won"); }
				else { TPL.Warn("star3 == null"); }
				
				if (cat3 != null)
				{ cat3.Play("Play_won"); }
				else { TPL.Warn("cat3 == null"); }
				
				if (newRedStar3)
				{
					IncrementRedStarScore();
					
					if (redStar3 != null)
					{ redStar3.Play("Play_won"); }
					else { TPL.Warn("redStar3 == null"); }
					
					if(redStarBoosterActive) 
					{
						if(redStar3X2GO != null)
						{ redStar3X2GO.SetActive(true); }
						else { TPL.Warn("redStar3X2GO == null"); }
					}
					else
					{
						if(redStar3X2GO != null)
						{ redStar3X2GO.SetActive(false); }
					}
				
					newRedStar3 = false;
				}
			
				Jukebox.Inst.PlaySFX("SFX_star3");
				
				ParticleSystem pFX = TripeaksGlobals.Inst.tokenFXTable.InstantiateParticleSystem(streakVal, 0, Camera.main.transform.position + (Camera.main.transform.forward*10.0f) + Camera.main.transform.right + new Vector3(0.0f, -0.4f, 0.0f), 0.625f);
				if(pFX != null)
				{
					pFX.GetComponent<Renderer>().material.renderQueue = pFX.GetComponent<Renderer>().material.renderQueue + 2500;
				}
				
				TripeaksAnalyticsV2.SendLevelEvent("streak_star", (!redStarBoosterActive || eventPlayerData == null) ? 1 : redStarBoosterMulti);
			}
			// The increment sounds play whether or not the streak star was earned.
			DingDingDingSFX("SFX_TokenIncrement", 5, 0.1f);
			
			timer = 0.0f;
			
			long prevBonus = totalBonus;
			// The streak counter shows streakVal plus the perk streak bonus. For example, 300 + 50
			// counts from 0 to 350 while the total moves up by 350.
			long newBonus = streakVal + perkStreakVal;
			totalBonus += newBonus;
			
			long prevContribution = 0;
			long totalContribution = 0;
			if(curEvent != null)
			{
				prevContribution = (long)((float)prevBonus*curEvent.coinToContribution);
				totalContribution = (long)((float)totalBonus*curEvent.coinToContribution);
			}
			
			while (timer < timeToChange)
			{
				float t = timer / timeToChange;
				if (totalAmountText != null)
				{
					totalAmountText.text = string.Format("{0:n0}", (long)Mathf.Lerp(prevBonus, totalBonus, t) );
				}
				else { TPL.Warn("totalAmountText == null E"); }
				
				if (streakTotalText != null)
				{
					streakTotalText.text = string.Format("{0:n0}", (long)Mathf.Lerp(0, newBonus, t) );
				}
				else { TPL.Warn("streakTotalText == null E"); }
				
				if(contributionText != null && curEvent != null)
				{
					contributionText.text = string.Format("+{0:n0}", (long)Mathf.Lerp(prevContribution, totalContribution, t) );
				}
				
				
				timer += RealTime.DeltaTime;
				yield return null;
			}	
			
			if (streakTotalText != null)
			{
				streakTotalText.text = string.Format("{0:n0}", (newBonus));
			}
			else { TPL.Warn("streakTotalText == null F"); }
			
			if (totalAmountText != null)
			{
				totalAmountText.text = string.Format("{0:n0}", (long)totalBonus );
			}
			else { TPL.Warn("totalAmountText == null F"); }
			
			if(contributionText != null && curEvent != null)
			{
				contributionText.text = string.Format("+{0:n0}", totalContribution);
			}
			
			// Play +Perk_Streak_Value
			if (perkStreakVal > 0)
			{
				PerkRisingTextFXController.LoadAndShow ("+ " + perkStreakVal, streakTotalText.transform, 2f, new Vector3 (-125f, 0, 0));
				streakBonusAnim.Play ("PerkBonus_show");
			}
		}
		
		if(contributionText != null && curEvent != null)
		{
			// The final contribution is floored at the club's per-game minimum, unless no coins
			// were earned at all, in which case it is 0. For example, 50 coins at 0.01 gives 0.5,
			// which becomes 5 with a minimum of 5.
			long displayContribution = (totalBonus != 0) ? (long)Mathf.Max(ClubsCfg.Inst.minClubPointsPerGame, (totalBonus*curEvent.coinToContribution)) : (long)0;
			contributionText.text = string.Format("+{0:n0}", displayContribution);
		}
		
		// Waits for the perk meter and tribute animations, which themselves wait for the pending
		// network update, before any onboarding dialog or button appears.
		yield return PlayPerkAnimation();
		
		yield return WaitTimer.Wait(0.125f);

		if (curEvent != null)
		{
			// NOTE: show completion/speed/streak achievement
			if ((completionVal+stockVal+streakVal+timeStarVal)*curEvent.coinToContribution >= 1.0f)
			{
				// The result intro dialog is requested only when the four base bonuses, without
				// the perk shares, are worth at least one contribution point.
				PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow (PerkFtueCfgDB.Category.RESULT_INTRO);
				if (ftueCfg != null)
				{
					PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
						inst.ShowWithCfg (ftueCfg, PeleDialogClickHandler, gameObject, this.ftue_analytics_location);
					}, false, true);
				}
			}

			// NOTE: show tribute to find out intro. on Round 1.5
			if (nextTributeButtonGO.activeSelf)
			{
				// The tribute intro follows when the tribute button is visible. CheckShow decides
				// whether this category still has a dialog to show.
				PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow (PerkFtueCfgDB.Category.TRIBUTE_INTRO);
				if (ftueCfg != null)
				{
					PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
						inst.ShowWithCfg (ftueCfg, PeleDialogClickHandler, gameObject, this.ftue_analytics_location);
					}, false, true);
				}
			}

			// NOTE: displaying volcano fill ftue
			ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall ();
			// The volcano intro and the eruption dialog are requested on their own conditions, so
			// more than one onboarding request can be made in this pass.
			if (perks != null && perks.IsVolcanoIgnited)
			{
				// NOTE: first play volcano intro!!
				PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow (PerkFtueCfgDB.Category.VOLCANO_INTRO);
				if (ftueCfg != null) 
				{
					// NOTE: display dialog
					PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
						inst.ShowWithCfg (ftueCfg, PeleDialogClickHandler, gameObject, this.ftue_analytics_location);
					}, false, true);
				}
			}

			// NOTE: displaying erupt ftue
			if (perks != null && perks.IsVolcanoErupted())
			{
				PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow (PerkFtueCfgDB.Category.VOLCANO_ERUPTION);
				if (ftueCfg != null) 
				{
					// NOTE: display dialog
					PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
						inst.ShowWithCfg (ftueCfg, PeleDialogClickHandler, gameObject, this.ftue_analytics_location);
					}, false, true);
				}
			}
		}

		yield return null;

		// Waits one frame before the buttons are revealed. The tribute button is clickable only if
		// no dialog is showing; otherwise PeleDialogClickHandler makes it clickable when the
		// dialog chain ends.
		ShowResultsButtons ();
		SetNextTributeButtonClickable (PeleDialogUIController.Inst == null || !PeleDialogUIController.Inst.IsShowing ());

		yield break;
	}
	
	CoroutineHandle DingDingDingSFX(string sfxID, int timesToPlay, float pauseInBetween)
	{
		// The count-up sound sequence runs in real time and is tied to this gameObject.
		return UpdateMgr.Inst.StartSequence (this.gameObject, DoDingDingDingSFX(sfxID, timesToPlay, pauseInBetween), SequenceType.RealTime);
	}
	
	IEnumerator DoDingDingDingSFX(string sfxID, int timesToPlay, float pauseInBetween)
	{
		Jukebox jukeBox = Jukebox.Inst;
		// Plays the sound timesToPlay times with a pause after each play. A count of zero or less
		// plays nothing.
		for(int x = 0; x < timesToPlay; x++)
		{
			jukeBox.PlaySFX(sfxID);
			yield return WaitTimer.Wait(pauseInBetween);
		}
	}

	/// <summary>
	/// Reveals the end-of-results buttons, unless a tribute-result onboarding dialog has to come
	/// first.
	/// </summary>
	void ShowResultsButtons()
	{
		PerkFtueCfgDB.PerkFtueCfg ftueCfg;
		// NOTE: check if we have tribute(s) and Tribute find out dialog haven't been shown in this round. 
		// NOTE: 1. dialog 'x1 Tribute Earned' was shown. 2. dialog 'Tribute Find Out' is visible.
		// NOTE: Also, this dialog shouldn't be shown if we have 'Catch Up' dialog on the screen.
		if (ClubPerksCfgManager.Inst != null && 
		    ClubPerksCfgManager.Inst.CurrentEvent != null && 
		    ClubPerkTributeManager.Inst != null &&
		    ClubPerkTributeManager.Inst.tributesFound > 0 &&
		    PeleDialogUIController.Inst != null &&
		    !PeleDialogUIController.Inst.IsShowing () &&
		    PerkFtueDataMgr.Inst != null) {
			// The buttons are deferred only when an event is running, tributes were found, a
			// dialog controller exists but is idle, and CheckShow returns a config for this
			// category. The dialog itself is requested at the end of DoTributeAnimations.
			ftueCfg = PerkFtueDataMgr.Inst.CheckShow (PerkFtueCfgDB.Category.TRIBUTE_INTRO_RESULT);
			if (ftueCfg != null)
			{
				// NOTE: we will hide result screen as FTUE shows. as soon as FTUE button is clicked, we will show results buttons again.
				hackDelayShowResultsButtons = true;
				// Returns before any button is shown. PeleDialogClickHandler calls this method
				// again once the dialog chain ends.
				return;
			}
		}		
		TriPeaks.LevelStatusData levelStatusData = TriPeaks.Inst.GetCurrentLSD();
		// Next is offered when any star value was earned this game or the level was completed
		// before. Otherwise only retry and exit appear, so a failed new level cannot be skipped
		// from here.
		if(completionVal > 0 || timeStarVal > 0 || streakStar || (levelStatusData != null && levelStatusData.completed))
		{
			if (retryBtn != null && retryBtn.gameObject != null)
			{
				retryBtn.gameObject.SetActive(true);
			}
			if (nextBtn != null && nextBtn.gameObject != null)
			{
				nextBtn.gameObject.SetActive(true);
			}
		}
		else
		{
			if (retryBtn != null && retryBtn.gameObject != null)
			{
				retryBtn.gameObject.SetActive(true);
			}
		}	
		// Exit is always shown.
		if (exitBtn != null && exitBtn.gameObject != null)
		{
			exitBtn.gameObject.SetActive(true);
		}

		// The tribute button is shown here non-clickable by default. DoNewResultsShow then sets
		// its clickability from the dialog state.
		ShowNextTributeButtonIfAvailable ();
	}

	/// <summary>
	/// Adds one star's worth to the leaderboard HUD by reading back the score text it displays.
	/// Text that int.TryParse cannot read, such as a number with group separators, leaves the score
	/// unchanged.
	/// </summary>
	public void IncrementRedStarScore()
	{
		LeaderboardHudUINew leaderboardHud = LeaderboardHudUINew.Inst;
		if(leaderboardHud == null)
		{
			return;
		}
		
		UnityEngine.UI.Text leaderboardScoreText = leaderboardHud.myScore;
		int leaderboardScore;
		bool success = int.TryParse(leaderboardScoreText.text, out leaderboardScore);
		if(success)
		{
			LeaderboardEventPlayerData eventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
			if(eventPlayerData != null && eventPlayerData.IsRedStarBoosterActive())
			{
				// With the booster active, each star adds the configured multiplier instead of 1.
				// For example, a multiplier of 2 turns 10 into 12.
				leaderboardScore += TripeaksGlobals.Inst.redstarCfg.rsbMultiplier;
			}
			else
			{
				leaderboardScore += 1;
			}
			leaderboardHud.UpdateScore(leaderboardScore);
		}
	}
	
	/// <summary>
	/// Shows, without delay, the red stars this level already held before the game. Stars flagged
	/// as new are skipped so DoNewResultsShow can animate them later.
	/// </summary>
	void UpdateObtainedRedStars()
	{
		LeaderboardEventPlayerData eventPlayerData = LeaderboardEventPlayerDB.Inst == null ? null : LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();

		if(eventPlayerData != null)
		{
			LeaderboardEventPlayerData.RedStarLevel redStarLvl = eventPlayerData.GetRedStarLevel(TriPeaks.trackId, TriPeaks.Inst.GetCurrentLevelId ());
			if(redStarLvl != null)
			{
				if(redStarLvl.completion && (!newRedStar1)  && redStar1 != null)
				{
					redStar1.Play("Play_won");
				}
				if(redStarLvl.time && (!newRedStar2)  && redStar2 != null)
				{
					redStar2.Play("Play_won");
				}
				if(redStarLvl.streak && (!newRedStar3)  && redStar3 != null)
				{
					redStar3.Play("Play_won");
				}
			}
		}
	}

	/// <summary>
	/// Sets up the club contribution block, the perk stone icon and the volcano meter from the
	/// cached pre-game perk snapshot.
	/// </summary>
	void ShowContributionsBlockIfInClub()
	{
		ClubPerksEventsCfg.EventData currentEvent = ClubPerksCfgManager.Inst.CurrentEvent;
		ClubPerksModel perk = TriPeaksResultsManager.Inst.cachedPerk;
		// The contribution block appears only when an event is active and a cached perk exists. In
		// that case the tribute button is also hidden until ShowResultsButtons runs.
		if (currentEvent != null && perk != null)
		{
			clubPoinsText.text = Text.Inst.TranslateIfContains("club_points");
			contributionBlockGO.SetActive(true);
			perkMeterUIController = SceneHelper.FastGetComponentInChildren<PerkMeterUIController>(contributionBlockGO);
			if(perkMeterUIController == null)
			{
				TPL.Warn("perkMeterUIController is null.", TPL.Topic.CLUBS);
				// A missing meter controller returns from the whole method, which also skips the
				// icon and volcano setup below.
				return;
			}
			perkMeterUIController.Reset();
			nextTributeButtonGO.SetActive (false);
		}
		else
		{
			contributionBlockGO.SetActive(false);
		}

		if(perkStoneIcon != null) 
		{
			// The icon first uses the numeral sprite for the helping perk's numeral data plus one,
			// or "1" with no perk. A perk-specific sprite replaces it when one is found.
			int levelForSetImage = perk == null ? 1 : 
				(perk.GetNumeralDataForPerkId (TriPeaksResultsManager.Inst.helpingPerkId) + 1);

			perkStoneIcon.sprite = PerkNumeralData.Inst.FindSprite (levelForSetImage.ToString());

			if (perk != null)
			{
				PerkModel helpingPerk = perk.GetPerkModelById (TriPeaksResultsManager.Inst.helpingPerkId, false);
				Sprite icon = PerkNumeralData.Inst.FindSprite (helpingPerk);
				if (icon != null)
				{
					perkStoneIcon.sprite = icon;
				}
			}
		}
		else
		{
			TPL.Warn ("set perkStoneIcon.sprite error", TPL.Topic.PERKS);
		}

		// setup 1 volcano + update meter here
		ClubPerksModel perkAfter = TriPeaksResultsManager.Inst.cachedPerk;
		VolcanoUI volcanoUI = SceneHelper.FastGetComponentInChildren<VolcanoUI> (volcanoProgressGO);
		if (volcanoUI != null) 
		{
			// The volcano visuals start from the pre-game snapshot. DoTributeAnimations later
			// moves them to the post-game state.
			volcanoUI.SetState (perkAfter, true);
			volcanoUI.SetOutline ();
		}

		if (volcanoProgressGO != null)
		{
			VolcanoMeterUIController volcanoMeterCtrl = SceneHelper.FastGetComponentInChildren <VolcanoMeterUIController>(volcanoProgressGO);
			if (volcanoMeterCtrl != null)
			{
				// An erupted volcano shows a full meter. Otherwise the meter shows the cached
				// progress.
				if (perkAfter != null && perkAfter.IsVolcanoErupted())
				{
					volcanoMeterCtrl.Setup(1.0f);
				}
				else
				{
					volcanoMeterCtrl.Setup (TriPeaksResultsManager.Inst.CachedVolcanoProgress);
				}
			}
		}
		else
		{
			TPL.Warn("volcanoProgressGO is null when is shouldn't be.", TPL.Topic.PERKS);
		}
	}
	
	void ShowRedStarsBlockIfLeaderboardEventActive()
	{
		LeaderboardEventPlayerData eventPlayer = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
		if(eventPlayer != null)
		{
			// The red star block is shown only when there is event player data for the current
			// leaderboard event, and its already-owned stars are filled in.
			redStarsBlockGO.SetActive(true);
			UpdateObtainedRedStars();
		}
		else
		{
			redStarsBlockGO.SetActive(false);
		}
	}

	void ShowNextTributeButtonIfAvailable(bool clickable = false)
	{
		if (nextTributeButtonGO != null)
		{
			ClubPerkTributeButtonController btnCtrler = SceneHelper.GetComponentInChildrenIncludingDisabled<ClubPerkTributeButtonController>(nextTributeButtonGO);
			if (btnCtrler != null)
			{
				ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall ();
				// A loaded perk state with an unignited volcano hides the button. With no perk
				// state at all, the button is still shown.
				if (perks != null && !perks.IsVolcanoIgnited)
				{
					nextTributeButtonGO.SetActive(false);
					return;
				}
				nextTributeButtonGO.SetActive (true);
				// Setting the results context before the refresh lets the button controller draw
				// the state for this screen.
				btnCtrler.context = ClubPerkTributeButtonController.CONTEXT_RESULTS;
				btnCtrler.RefreshButtonState ();
				SetNextTributeButtonClickable (clickable);
			}
		}
	}

	void SetNextTributeButtonClickable(bool clickable = true)
	{
		if (nextTributeButtonGO != null)
		{
			// The controller is looked up including disabled children, so clickability can be set
			// while the button object is inactive.
			ClubPerkTributeButtonController btnCtrler = SceneHelper.GetComponentInChildrenIncludingDisabled<ClubPerkTributeButtonController>(nextTributeButtonGO);
			if (btnCtrler != null)
			{
				btnCtrler.SetClickable (clickable);
			}
		}
	}

	CoroutineHandle PlayPerkAnimation()
	{
		// Returns the sequence handle so DoNewResultsShow can wait for the perk and tribute
		// animations.
		return UpdateMgr.Inst.StartSequence (DoPlayPerkAnimation ());
	}

	IEnumerator DoPlayPerkAnimation()
	{
		// NOTE: if we are not in perk (when this is null?)
		if (ClubPerksCfgManager.Inst.CurrentEvent == null)
		{
			// With no event active, the perk meter, volcano and tribute steps are all skipped.
			yield break;
		}
		// NOTE: wait until network access done before we continue!
		while (TriPeaksResultsManager.Inst.waitAfterPerk)
		{
			// Polls each frame until the results manager clears waitAfterPerk, so the post-game
			// snapshot read below is current.
			yield return null;
		}

		// The pre-game snapshot sets the volcano meter's starting point. The post-game snapshot
		// supplies the helping perk's progress and the tribute animation target.
		ClubPerksModel prePerks = TriPeaksResultsManager.Inst.cachedPerk;
		ClubPerksModel afterPerks = TriPeaksResultsManager.Inst.cachedAfterPerk;
		string helpingPerkId = TriPeaksResultsManager.Inst.helpingPerkId;

		if (afterPerks == null)
		{
			yield break;
		}

		// After an eruption the perk meter is set without animation in its erupted mode. Otherwise
		// it animates to the helping perk's new progress. Both branches refresh the stone icon the
		// same way.
		if (afterPerks.IsVolcanoErupted())
		{
			PerkModel helpingPerk = afterPerks.GetPerkModelById (helpingPerkId, true);
			if(perkStoneIcon != null)
			{
				perkStoneIcon.sprite = PerkNumeralData.Inst.FindSprite ((afterPerks.GetNumeralDataForPerkId (helpingPerk.perkId) + 1).ToString());
				Sprite helpingPerkIcon = PerkNumeralData.Inst.FindSprite (helpingPerk);
				if (helpingPerkIcon != null)
				{
					perkStoneIcon.sprite = helpingPerkIcon;
				}
			}
			else
			{
				TPL.Warn ("set perkStoneIcon.sprite error", TPL.Topic.PERKS);
			}

			UpdateContributionProgressBar (helpingPerk.GetCfg(), helpingPerk.ProgressInPercentage, false, true);
		}
		else
		{
			PerkModel helpingPerk = afterPerks.GetPerkModelById (helpingPerkId, true);
			if(perkStoneIcon != null)
			{
				perkStoneIcon.sprite = PerkNumeralData.Inst.FindSprite ((afterPerks.GetNumeralDataForPerkId (helpingPerk.perkId) + 1).ToString());
				Sprite helpingPerkIcon = PerkNumeralData.Inst.FindSprite (helpingPerk);
				if (helpingPerkIcon != null)
				{
					perkStoneIcon.sprite = helpingPerkIcon;
				}
			}
			else
			{
				TPL.Warn ("set perkStoneIcon.sprite error", TPL.Topic.PERKS);
			}
			UpdateContributionProgressBar (helpingPerk.GetCfg(), helpingPerk.ProgressInPercentage, true, false);
		}

		ClubPerkTributeManager tributeMgr = ClubPerkTributeManager.Inst;


		if (volcanoProgressGO != null)
		{
			VolcanoMeterUIController volcanoMeterCtrl = SceneHelper.FastGetComponentInChildren <VolcanoMeterUIController>(volcanoProgressGO);
			if (volcanoMeterCtrl != null)
			{
				// The meter is put back to its pre-game value so that DoTributeAnimations can
				// animate from it.
				if (prePerks != null && prePerks.IsVolcanoErupted())
				{
					volcanoMeterCtrl.Setup(1.0f);
				}
				else
				{
					volcanoMeterCtrl.Setup (TriPeaksResultsManager.Inst.CachedVolcanoProgress);
				}
			}
		}
		else
		{
			TPL.Warn("volcanoProgressGO is null when is shouldn't be.", TPL.Topic.PERKS);
		}	

		// The tribute card shows this round's tribute count, for example "x2".
		if (tributeMgr.tributesFound > 0)
		{
			tributeCard.SetActive (true);
			UnityEngine.UI.Text tributeEarnedText = SceneHelper.FastGetComponentInChildren <UnityEngine.UI.Text> (tributeCard);
			if (tributeEarnedText != null) 
			{
				tributeEarnedText.text = string.Format ("x{0}", tributeMgr.tributesFound);
			}
		}

		// Waits for the tribute sequence, so everything chained behind PlayPerkAnimation also
		// waits for it.
		yield return TributeAnimations (afterPerks, tributeMgr);
	}

	CoroutineHandle TributeAnimations(ClubPerksModel perks, ClubPerkTributeManager tributeMgr)
	{
		return UpdateMgr.Inst.StartSequence (gameObject, DoTributeAnimations (perks, tributeMgr));
	}

	/// <summary>
	/// After a 1 s pause, animates the contribution gained from tributes, the tribute counter or
	/// volcano meter, and the volcano tribute animation, then requests the tribute-result
	/// onboarding dialog. It stops early if the volcano meter or volcano UI cannot be found.
	/// </summary>
	IEnumerator DoTributeAnimations(ClubPerksModel perks, ClubPerkTributeManager tributeMgr)
	{
		yield return WaitTimer.Wait (1f);
		VolcanoMeterUIController volcanoMeterUICtrl = null;
		if (volcanoProgressGO != null)
		{
			volcanoMeterUICtrl = SceneHelper.FastGetComponentInChildren <VolcanoMeterUIController>(volcanoProgressGO);
		}
		else 
		{
			TPL.Warn("volcanoProgressGO is null when it shouldn't be.", TPL.Topic.PERKS);
			yield break;
		}
		if (volcanoMeterUICtrl == null)
		{
			yield break;
		}
		
		VolcanoUI volcanoUI = SceneHelper.FastGetComponentInChildren<VolcanoUI> (volcanoProgressGO);
		if (volcanoUI == null) 
		{
			yield break;
		}
		
		ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
		if (curEvent != null) 
		{
			ClubPerksModel cachedPerks = TriPeaksResultsManager.Inst.cachedPerk;
			// The volcano state before and after the game chooses one of four counter cases.
			// Missing snapshots count as not erupted with zero progress.
			float cachedVolcanoProgress = (cachedPerks == null) ? 0f : cachedPerks.VolcanoProgressInPercentage;
			int cachedCoolDownCounter = (cachedPerks == null) ? 0 : cachedPerks.volcanoCoolDownCounter;
			bool volcanoWasErupted = (cachedPerks == null) ? false : cachedPerks.IsVolcanoErupted();
			bool volcanoIsErupted = (perks == null) ? false : perks.IsVolcanoErupted();
			int tributeCountStart = 0;
			int tributeCountEnd = 0;
			if (volcanoWasErupted) 
			{
				if (volcanoIsErupted) 
				{
					// Erupted before and after: the counter climbs by this level's tributes. For
					// example, counter 3 with 1 found counts from 2 to 3.
					tributeCountStart = perks.volcanoCoolDownCounter - tributeMgr.tributeFoundInLevel;
					tributeCountEnd = perks.volcanoCoolDownCounter;
				} 
				else 
				{
					// The eruption ended during the game: the counter rises to the maximum from
					// the higher of max minus found and the cached counter. For example, max 5, 2
					// found and cached 4 count from 4 to 5.
					tributeCountStart = Mathf.Max (curEvent.volcanoCoolDownMax - tributeMgr.tributeFoundInLevel, cachedCoolDownCounter);
					tributeCountEnd = curEvent.volcanoCoolDownMax;
				}
			} 
			else if (volcanoIsErupted) 
			{
				// The eruption began during the game: the counter rises from counter minus found,
				// clamped at 0, to the current counter.
				tributeCountStart = Mathf.Max (0, perks.volcanoCoolDownCounter - tributeMgr.tributeFoundInLevel);
				tributeCountEnd = perks.volcanoCoolDownCounter;
			} 
			else 
			{
				// Without any eruption the counter text is cleared, and the volcano meter animates
				// instead in the loop below.
				if (tributeTotalText != null) 
				{
					tributeTotalText.text = string.Empty;
				}
			}
			if (tributeMgr.tributesFound > 0)  
			{
				tributeCard.SetActive (true);
				UnityEngine.UI.Text tributeEarnedText = SceneHelper.FastGetComponentInChildren<UnityEngine.UI.Text>(tributeCard);
				if (tributeEarnedText != null)
				{
					tributeEarnedText.text = string.Format ("x{0}", tributeMgr.tributesFound);
				}

				if (perkTributeAnim != null)
				{
					perkTributeAnim.Play ("sacrifice");
				}
				
				// NOTE: Contribution text fix!!! -.-
				long totalCoinContribution = (long)((completionVal+stockVal+timeStarVal+streakVal+perkCompletionVal+perkStreakVal)*curEvent.coinToContribution);
				// The combined contribution adds tributes times the event's tribute rate to the
				// coin contribution. For example, 13 coin points plus 2 tributes at 10 gives a
				// count from 13 to 33.
				long totalTributeContribution = (long)((tributeMgr.tributesFound) * curEvent.tributeToContribution);
				long totalCombinedContribution = totalCoinContribution + totalTributeContribution;
				
				float timeToChange = 0.5f;
				float timer = 0.0f;
				while (timer < timeToChange)
				{
					float t = timer / timeToChange;
					if (contributionText != null)
					{
						contributionText.text = string.Format("+{0:n0}", (long)Mathf.Lerp(totalCoinContribution, totalCombinedContribution, t));	
					}
					// This count-up uses scaled delta time, unlike the unscaled timing in
					// DoNewResultsShow.
					timer += Time.deltaTime; 
					yield return null;
				}
				
				if (contributionText != null)
				{
					contributionText.text = string.Format("+{0:n0}", (long)Mathf.Lerp( totalCoinContribution, totalCombinedContribution, 1f));
				}
			}
			// NOTE: Following up where it should have been following mission code.
			// NOTE: 1. Update meter only there is valid perk to increment (which means the earned tribute == 0) and volcano is not erupted.
			// NOTE: 2. Update tribute earned when it is not normal progress (ie, volcano overheating).
			for(float t = 0; t < 1; t += Time.deltaTime) 
			{
				// Each frame of this roughly one-second loop moves either the tribute counter, in
				// the eruption cases, or the volcano meter, from cached progress to new progress,
				// in the no-eruption case. The values after the loop land exactly on the end
				// points.
				if(contributionText != null) 
				{
					if(volcanoIsErupted || volcanoWasErupted) 
					{
						tributeTotalText.text = string.Format ("{0}/{1}",
						                                       ((int)Mathf.Lerp(tributeCountStart, tributeCountEnd, t)).ToString(),
						                                       curEvent.volcanoCoolDownMax);
					}
				}
				
				if (!volcanoWasErupted && !volcanoIsErupted && volcanoMeterUICtrl != null)
				{
					volcanoMeterUICtrl.Setup(Mathf.Lerp(cachedVolcanoProgress, perks.VolcanoProgressInPercentage, t));
				}
				yield return null;
			}
			
			if(contributionText != null) {
				if (volcanoIsErupted || volcanoWasErupted)
				{
					tributeTotalText.text = string.Format ("{0}/{1}",
					                                       ((int)Mathf.Lerp(tributeCountStart, tributeCountEnd, 1)).ToString(),
					                                       curEvent.volcanoCoolDownMax);
				}
			}
			
			if (!volcanoWasErupted && !volcanoIsErupted && volcanoMeterUICtrl != null) {
				volcanoMeterUICtrl.Setup(Mathf.Lerp(cachedVolcanoProgress, perks.VolcanoProgressInPercentage, 1));
			}
			
			// When the eruption ended during the game, the meter drains from full to the new
			// progress over about one more second.
			if(volcanoWasErupted && !volcanoIsErupted && volcanoMeterUICtrl != null) {
				for(float t = 0; t < 1; t += Time.deltaTime) 
				{
					volcanoMeterUICtrl.Setup(Mathf.Lerp(1, perks.VolcanoProgressInPercentage, t));
					
					yield return null;
				}
				volcanoMeterUICtrl.Setup(Mathf.Lerp(1, perks.VolcanoProgressInPercentage, 1));
			}
			// The volcano plays its tribute animation with the post-game snapshot and this round's
			// tribute count.
			volcanoUI.PlayTributeAnimation(perks, tributeMgr.tributesFound);
		}
	
		// This is the dialog ShowResultsButtons deferred the buttons for. It is requested only if
		// no other dialog is showing, and its click handler later reveals the buttons.
		if (ClubPerksCfgManager.Inst.CurrentEvent != null &&
		    ClubPerkTributeManager.Inst != null &&
		    ClubPerkTributeManager.Inst.tributesFound > 0)
		{
			if((PeleDialogUIController.Inst == null || !PeleDialogUIController.Inst.IsShowing ()))
			{
				PerkFtueCfgDB.PerkFtueCfg ftueCfg = PerkFtueDataMgr.Inst.CheckShow (PerkFtueCfgDB.Category.TRIBUTE_INTRO_RESULT);
				if (ftueCfg != null)
				{
					// NOTE: show popup with ftue
					PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
						inst.ShowWithCfg (ftueCfg, PeleDialogClickHandler, gameObject, this.ftue_analytics_location);
					}, false, true);
				}
			}
		}
	}

	/// <summary>
	/// Sends the chosen helping perk to the server for the player's club. A null member does
	/// nothing.
	/// </summary>
	void UpdateHelpPerkId(ClubMemberModel playerMember, string helpPerkId)
	{
		if (playerMember == null) {
			return;
		}
		// checking whether current perk meter contains this helpPerkId, client side checking for bandwidth
		ClubPerksModel perk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
		// The server call is skipped when the current perk list lacks that id. If no perk state is
		// cached, the call still goes ahead.
		if (perk != null) {
			bool hasHelpPerkInCurrentPerk = false;
			foreach (PerkModel p in perk.perksInfo) {
				if (helpPerkId == p.perkId) {
					hasHelpPerkInCurrentPerk = true;
					break;
				}
			}

			if (!hasHelpPerkInCurrentPerk) 
			{
				return;
			}
		}
		ClubsOperationManager.Inst.UpdateHelpPerkId(
			playerMember.clubId,
			helpPerkId,
			delegate(ClubMemberModel serverMember, ClubsOperationError error) {
				if (error != null) {
					// An auth failure shows the kick notice, and its button hides both the results
					// and the club main screen. Any other error shows the error's own title and
					// message.
					if (error.code == GAENetworkError.AUTH_FAIL) {
						GenericDialog.Inst.Alert(
							ClubsText.FACEBOOK_GETNAME_ERROR_MSG,
							ClubsText.CLUB_KICK_NOTIFY,
							"OK",
							delegate() {
								Hide ();
								ClubMainScreenController.SafeHide ();
							},
							DialogType.ALERT);
					} else {
						GenericDialog.Inst.Alert(
							error.alertTitle,
							error.alertMessage,
							"OK",
							null,
							DialogType.ALERT);
					}
				}
			});
	}
	
	void UpdateContributionProgressBar(PerkCfgData cfg, float progress = 0.0f, bool animate = false, bool isVolcanoErupted = false)
	{
		if(contributionBlockGO == null)
		{
			TPL.Warn("contributionBlockGO is null.", TPL.Topic.PERKS);
			return;
		}
		
		// The meter controller is looked up again each call, so the cached field always follows
		// the current contribution block.
		perkMeterUIController = SceneHelper.FastGetComponentInChildren<PerkMeterUIController>(contributionBlockGO);
		if(perkMeterUIController == null)
		{
			TPL.Warn("perkMeterUIController is null.", TPL.Topic.PERKS);
			return;
		}

		if (isVolcanoErupted)
		{
			// An erupted meter is always set without animation, whatever animate says.
			animate = false;
		}
		perkMeterUIController.Setup(progress, isVolcanoErupted, cfg, animate);

		return;
	}

	void PeleDialogClickHandler(PerkFtueCfgDB.PerkFtueCfg cfg, object extraData = null)
	{
		// Chains dialogs of the same category while CheckShow keeps returning configs. When none
		// remain, the dialog is hidden, the tribute button becomes clickable, and any buttons
		// ShowResultsButtons deferred are shown.
		PerkFtueCfgDB.PerkFtueCfg nextCfg = PerkFtueDataMgr.Inst.CheckShow (cfg.category);
		if (nextCfg != null)
		{
			PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
				inst.ShowWithCfg (nextCfg, PeleDialogClickHandler, gameObject, this.ftue_analytics_location);
			}, false, true);
		}
		else
		{
			PeleDialogUIController.LoadAndCall (delegate(PeleDialogUIController inst) {
				inst.Hide ();
				inst.FinishShow ();
			}, false, true);
			SetNextTributeButtonClickable (true);
			if (hackDelayShowResultsButtons)
			{
				ShowResultsButtons ();
			}
		}
	}
}
