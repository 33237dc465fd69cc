/*
 * Controls the screen shown before a TriPeaks level starts. It displays the level name, entry
 * price or a free label, power-up slots, earned stars, event red stars and a tribute marker, and
 * it starts the level from the play button. The show and hide hooks pair up around the back
 * button. Starting a show or hide pauses it. Finishing a show resumes it and registers Hide as the
 * back handler. Finishing a hide resumes it and unregisters that handler. The showIslandOnHide
 * flag passes the caller's choice from Hide to OnDidStartHide, which brings back the island view
 * and the clickable briefcases.
 */
using System.Collections;
using Raltero.Api;
using Raltero.Core;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class TriPeaksPreGame : UIBaseController
{
	public UnityEngine.UI.Text levelText;

	public GameObject freeplayTimer;

	public GameObject preGameCompletionStar;

	public GameObject preGameSpeedStar;

	public GameObject preGameStreakStar;

	public GameObject redStarBlockGO;

	public GameObject redPreGameCompletionStar;

	public GameObject redPreGameSpeedStar;

	public GameObject redPreGameStreakStar;

	public PowerUp slot1PowerUpPrefab;

	public PowerUp slot2PowerUpPrefab;

	public PowerUp slot3PowerUpPrefab;

	public PregameEntryCostUI preGameLevelEntryCostUI;

	public Transform preGamePlayBtnLoc;

	public GameObject tributeIndicatorGO;

	public GameObject perkIcon;

	public GameObject vipIcon;

	public GameObject newPriceGrp;

	public Animator benefitAnim;

	public UnityEngine.UI.Text benefitPercText;

	public UnityEngine.UI.Text wasPriceText;

	public UnityEngine.UI.Text benefitPriceText;

	public static TriPeaksPreGame Inst;

	/// <summary>
	/// Set at the start of a hide and cleared at the start of a show, so IsShowing reports false
	/// during the hide animation.
	/// </summary>
	private bool didStartHiding;

	private bool showIslandOnHide = true;

	/// <summary>
	/// Passes a getter for Inst and a callback that calls action with Inst to
	/// PrefabInstance.UseType. The callOnFailure and activityIndicator arguments are passed through
	/// unchanged.
	/// </summary>
	public static void LoadAndCall(Delegates.Action<TriPeaksPreGame> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		PrefabInstance.UseType<TriPeaksPreGame>(() => Inst, delegate
		{
			action(Inst);
		}, callOnFailure, activityIndicator);
	}

	private void Start()
	{
	}

	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		// The canvas renders through whichever camera is tagged main when this instance wakes.
		GetComponent<Canvas>().worldCamera = Camera.main;
	}

	private void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Uses the play-button anchor's active state as the visibility test. If that anchor is not
	/// assigned, it logs a warning and reports false.
	/// </summary>
	public bool IsShowing()
	{
		if (preGamePlayBtnLoc != null)
		{
			return preGamePlayBtnLoc.gameObject.activeInHierarchy && !didStartHiding;
		}
		TPL.Warn("Unexpected error occured in TriPeaksPreGame!", TPL.Topic.NONE);
		return false;
	}

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();
		HardwareEventsUtils.PauseBackBtn();
		didStartHiding = false;
		if ((Object)TriPeaks.Inst != (Object)null)
		{
			TriPeaks.Inst.SetBriefcaseViewsToPassthrough();
		}
		if ((Object)redStarBlockGO != (Object)null)
		{
			redStarBlockGO.SetActive(LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData() != null);
		}
		RalteroHud.Inst.ToggleVIPHud(false);
	}

	protected override void OnDidFinishShow()
	{
		if ((Object)Raycaster != (Object)null)
		{
			Raycaster.enabled = true;
		}
		if ((Object)preGameLevelEntryCostUI != (Object)null)
		{
			preGameLevelEntryCostUI.PlayPerkBenefitsAnimation();
		}
		if ((Object)DCHudButtonUIController.Inst != (Object)null)
		{
			DCHudButtonUIController.Inst.clickEnabled = true;
		}
		base.OnDidFinishShow();
		UpdatePreGameScreen();
		HardwareEventsUtils.ResumeBackBtn();
		HardwareEventsUtils.RegisterBackBtnEvent("TriPeaksPreGame", Hide);
	}

	/// <summary>
	/// The flag must be stored before base.Hide, because OnDidStartHide reads it.
	/// </summary>
	public void Hide(bool showIsland = true)
	{
		showIslandOnHide = showIsland;
		base.Hide();
	}

	protected override void OnDidStartHide()
	{
		base.OnDidStartHide();
		didStartHiding = true;
		if ((Object)FreeTicketUIController.Inst != (Object)null)
		{
			FreeTicketUIController.Inst.Hide();
		}
		freeplayTimer.SetActive(false);
		if ((Object)IslandController.CurrentController != (Object)null && showIslandOnHide)
		{
			// The island is presented at the current level, without the tiki drop.
			IslandController.ShowConfig showConfig = new IslandController.ShowConfig();
			showConfig.alwaysShowTikiDropFromSky = false;
			showConfig.levelNum = TriPeaks.Inst.GetCurrentLevelId();
			ContextSwitch.PresentBaseUI<IslandController>(null, showConfig);
		}
		if ((Object)TriPeaks.Inst != (Object)null && showIslandOnHide)
		{
			TriPeaks.Inst.SetBriefcaseViewsToClickable();
		}
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();
		HardwareEventsUtils.ResumeBackBtn();
		HardwareEventsUtils.UnregisterBackBtnEvent("TriPeaksPreGame", Hide);
	}

	protected override void OnInterruptShow()
	{
		base.OnInterruptShow();
		if ((Object)PeleDialogUIController.Inst != (Object)null)
		{
			PeleDialogUIController.Inst.Hide();
		}
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnInterruptHide()
	{
		base.OnInterruptHide();
		HardwareEventsUtils.ResumeBackBtn();
	}

	public void OnCloseButtonClick()
	{
		UpdateMgr.Inst.StartSequence(base.gameObject, DoCloseButtonClick());
	}

	private IEnumerator DoCloseButtonClick()
	{
		showIslandOnHide = true;
		yield return WaitHide();
	}

	public void OnPlayButtonClick()
	{
		PCDaysInARowSyncData.ReportProgress(PCGoalTaskType.PLAY_GAME);
		PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.PLAY_GAME, 1);
		UpdateMgr.Inst.StartSequence(base.gameObject, DoPlayButtonClick());
	}

	/// <summary>
	/// Input is blocked while the playfield loads. After one second, input comes back if the game
	/// is not starting. Otherwise the HUD is hidden.
	/// </summary>
	private IEnumerator DoPlayButtonClick()
	{
		if ((Object)Raycaster != (Object)null)
		{
			Raycaster.enabled = false;
		}
		TriPeaks triPeaksInst = TriPeaks.Inst;
		TriPeaksLoadPlayfield loadPlayfieldInst = TriPeaksLoadPlayfield.Inst;
		TriPeaksActiveGameInfo gameInfo = TriPeaksActiveGameInfo.Inst;
		if (triPeaksInst != null && loadPlayfieldInst != null && gameInfo != null)
		{
			loadPlayfieldInst.LoadPlayfield(TriPeaksActiveGameInfo.TriPeaksGameType.Normal);
			yield return WaitTimer.Wait(1f);
			if (!gameInfo.IsGameStarting)
			{
				if ((Object)Raycaster != (Object)null)
				{
					Raycaster.enabled = true;
				}
			}
			else
			{
				RalteroHud.Inst.Hide();
			}
		}
	}

	/// <summary>
	/// Refreshes every element from the current TriPeaks state. It returns early when TriPeaks.Inst
	/// is missing, and also after setting the timer, ticket and level name when there is no
	/// playfield data.
	/// </summary>
	public void UpdatePreGameScreen()
	{
		TriPeaks inst = TriPeaks.Inst;
		if (!(inst != null))
		{
			return;
		}
		bool freeplayExpired = TimerSyncData.Inst.IsTimerExpired(TimerSyncData.Inst.freeplayEndTime.Data);
		freeplayTimer.SetActive(!freeplayExpired);
		if (StoreInventory.Inst != null && (Object)FreeTicketUIController.Inst != (Object)null)
		{
			// The free-ticket prompt appears only after freeplay has ended and at least one ticket
			// is held.
			if (freeplayExpired && StoreInventory.Inst.entryTicketCount.Data > 0)
			{
				FreeTicketUIController.Inst.Show(preGamePlayBtnLoc);
			}
			else
			{
				FreeTicketUIController.Inst.Hide();
			}
		}
		levelText.text = inst.GetLevelNameForUI();
		PlayfieldData currentPlayfieldData = inst.GetCurrentPlayfieldData();
		if (currentPlayfieldData == null)
		{
			return;
		}
		// Precedence groups this as (tickets held) || (freeplay still running). Either case makes
		// entry free.
		if (StoreInventory.Inst != null && StoreInventory.Inst.entryTicketCount.Data > 0 || !freeplayExpired)
		{
			wasPriceText.text = Text.Inst.TranslateIfContains("free");
		}
		else
		{
			long entryCost = currentPlayfieldData.GetEntryCost();
			wasPriceText.text = string.Format("{0:n0}", SmartMoney.AbbreviatePrice(entryCost));
			long reducedEntryCost = currentPlayfieldData.GetEntryCost(true);
			BenefitEffect benefitEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_ENTRY_COST);
			if (benefitEffect != null)
			{
				vipIcon.SetActive(benefitEffect.isVIPBenefit);
				perkIcon.SetActive(benefitEffect.isClubBenefit);
				// percVal is the multiplier on cost. For example, 0.8 gives Mathf.RoundToInt(20)
				// and the text "20% off".
				benefitPercText.text = $"{Mathf.RoundToInt((1f - benefitEffect.percVal) * 100f)}% off";
				benefitPriceText.text = $"{string.Format("{0:n0}", SmartMoney.AbbreviatePrice(reducedEntryCost))}";
			}
			// The reduced-price animation plays only when the benefit-adjusted cost is actually
			// lower and the animator is active.
			if (reducedEntryCost < entryCost && (Object)benefitAnim != (Object)null && benefitAnim.gameObject.activeInHierarchy)
			{
				benefitAnim.Play("PerkBonus_reduced_cost_show");
			}
		}
		slot1PowerUpPrefab.SetPowerUpType(currentPlayfieldData.slot1PowerUp);
		slot2PowerUpPrefab.SetPowerUpType(currentPlayfieldData.slot2PowerUp);
		slot3PowerUpPrefab.SetPowerUpType(currentPlayfieldData.slot3PowerUp);
		// Each slot is marked bought or not, based on TriPeaks' record for that power-up type.
		slot1PowerUpPrefab.SetPowerUpPurchasedShow(inst.IsPowerUpPurchased(currentPlayfieldData.slot1PowerUp), true);
		slot2PowerUpPrefab.SetPowerUpPurchasedShow(inst.IsPowerUpPurchased(currentPlayfieldData.slot2PowerUp), true);
		slot3PowerUpPrefab.SetPowerUpPurchasedShow(inst.IsPowerUpPurchased(currentPlayfieldData.slot3PowerUp), true);
		TriPeaks.LevelStatusData currentLSD = inst.GetCurrentLSD();
		preGameCompletionStar.SetActive(currentLSD.completed);
		preGameSpeedStar.SetActive(currentLSD.speeded);
		preGameStreakStar.SetActive(currentLSD.streaked);
		LeaderboardEventPlayerData orCreateCurrentEventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
		if (orCreateCurrentEventPlayerData != null)
		{
			// The red stars are looked up by trackId and current level. A null result means none
			// are earned, so all three are hidden.
			LeaderboardEventPlayerData.RedStarLevel redStarLevel = orCreateCurrentEventPlayerData.GetRedStarLevel(TriPeaks.trackId, inst.GetCurrentLevelId());
			if (redStarLevel != null)
			{
				if ((Object)redPreGameCompletionStar != (Object)null)
				{
					redPreGameCompletionStar.SetActive(redStarLevel.completion);
				}
				if ((Object)redPreGameSpeedStar != (Object)null)
				{
					redPreGameSpeedStar.SetActive(redStarLevel.time);
				}
				if ((Object)redPreGameStreakStar != (Object)null)
				{
					redPreGameStreakStar.SetActive(redStarLevel.streak);
				}
			}
			else
			{
				redPreGameCompletionStar.SetActive(false);
				redPreGameSpeedStar.SetActive(false);
				redPreGameStreakStar.SetActive(false);
			}
		}
		ClubPerkTributeManager tributeManager = ClubPerkTributeManager.Inst;
		if (tributeManager != null && (Object)tributeIndicatorGO != (Object)null)
		{
			tributeIndicatorGO.SetActive(tributeManager.LevelContainTributes(TriPeaks.trackId, inst.GetCurrentLevelId()));
		}
		// Resets the upsell dialog's state machine to "ready" on every refresh.
		TriPeaksUpsellPowerDialog.Inst.upsellPowersEventstates.ChangeStateTo("ready");
	}

	/// <summary>
	/// Plays the "Exit" animation when an animator exists, and hides the freeplay timer as the game
	/// begins.
	/// </summary>
	public void OnEnterGame()
	{
		if ((Object)animator != (Object)null)
		{
			animator.Play("Exit");
		}
		freeplayTimer.SetActive(false);
	}

	public void ResetPowerUps()
	{
		slot1PowerUpPrefab.powerUpActive = false;
		slot2PowerUpPrefab.powerUpActive = false;
		slot3PowerUpPrefab.powerUpActive = false;
	}
}
