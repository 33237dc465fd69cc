/*
 * Runs VIP ftue steps through one shared instance. PlayFtueSequence starts FtueBegin, which waits
 * for the screen the step needs, locks the VIP main UI and shows the step's dialog with
 * FtueClickHandler as its callback. A click runs FtueClickHandlingSequence, which carries out the
 * action for the step's tag and then hands off to FtueFlow. FtueFlow shows the next pending step
 * of the same category from PerkFtueDataMgr or, when none is left, finishes the category and
 * restores the UI. Cooldown times for two kinds of steps are loaded once VIP is available and kept
 * in GamePrefs through VIPFtueStorage.
 */
using System.Collections;
using UnityEngine;

public class VIPFtueController : MonoBehaviour { 

	/// <summary>
	/// Handle of the running FtueBegin sequence. PlayFtueSequence replaces it and ExitFtueVariables
	/// clears it.
	/// </summary>
	public CoroutineHandle ftueSeqHandle;

	/// <summary>
	/// The first instance to run Awake keeps this slot, and any later instance removes its own
	/// component.
	/// </summary>
	public static VIPFtueController Inst = null;
	/// <summary>
	/// Set true just before a step is shown, and set false again in ExitFtueVariables.
	/// </summary>
	public bool ftueSequenceOn = false;

	//used to keep track of what calling object used to activate the FTUE since we need to pass it along when doing benefit activation
	private GameObject currentCaller;

	/// <summary>
	/// Non-null while a click is being handled, and FtueClickHandler ignores new clicks until it is
	/// cleared. Each branch of the handling sequence clears it before moving on.
	/// </summary>
	private CoroutineHandle clickHandle;

	/// <summary>
	/// Stays null until LoadSavedData succeeds. The cooldown checks and AlohaFtueReset read it
	/// directly, so they rely on loading having finished.
	/// </summary>
	public VIPFtueStorage savedData = null;

	void Awake() {
		if (Inst == null) {
			Inst = this;
		} else {
			Destroy(this);
		}

		// Loading starts only when no storage object is assigned yet.
		if (savedData == null) {
			UpdateMgr.InstGuaranteed.StartSequence(this.gameObject, LoadSavedData(), SequenceType.Normal, true, false);
		}
	}

	void Destroy() {
		if (Inst != null) {
			Inst = null;
		}
	}

	/// <summary>
	/// Waits for sync and VIP availability, then retries GamePrefs.Load every 0.1 seconds until it
	/// produces a non-null object.
	/// </summary>
	IEnumerator LoadSavedData() {
		while (!GAENetworkUtil.Inst.IsSynced)
			yield return 1f;


		while (!VIPManager.IsVIPAvailable()) 
			yield return 1f;

		while (true) {
			GamePrefs.Load<VIPFtueStorage>(ref savedData);
			if (savedData != null) {
				yield break;
			}
			yield return new WaitForSeconds(0.1f);	
		}		
	}

	/// <summary>
	/// A category counts as complete when CheckShow has no pending cfg left for it.
	/// </summary>
	public bool IsFtueSeqCompleteOfType(PerkFtueCfgDB.Category category) {
		bool result = false;

		PerkFtueCfgDB.PerkFtueCfg cfg = PerkFtueDataMgr.Inst.CheckShow(category);

		if (cfg == null) {
			result = true;
		}

		return result;
	}

	//this function is used when we are viewing a UI that has a ftue trigger attached to it but not at start.
	//If the ftue is not finished and the UI is loading then we will invoke this function in the UI controller while passing the 
	//current ftue cfg
	public void CheckAndFinishCfgWithTag(PerkFtueCfgDB.Category category, string tag) {
		PerkFtueCfgDB.PerkFtueCfg localCfg = PerkFtueDataMgr.Inst.CheckShow(category);

		// Acts only when the pending cfg carries the tag and is not yet finished; in every other
		// case nothing happens.
		if (localCfg != null && localCfg.HasTag(tag) && !PerkFtueDataMgr.Inst.IsCfgFinished(localCfg)) {
			PerkFtueDataMgr.Inst.Finish(localCfg);
		}
	}

	void CheckHandle(CoroutineHandle handle) {
		if (handle != null) {
			UpdateMgr.Inst.StopSequence(handle, true);
			handle = null;
		}
	}

	/// <summary>
	/// Stops any earlier sequence first. It also records the caller so that later steps shown by
	/// FtueFlow pass the same object along.
	/// </summary>
	public IEnumerator PlayFtueSequence(PerkFtueCfgDB.Category category, GameObject caller) {
		CheckHandle(ftueSeqHandle);
		currentCaller = caller;
		ftueSeqHandle = UpdateMgr.Inst.StartSequence(this.gameObject, FtueBegin(category, caller), SequenceType.Normal, true, false);

		yield return ftueSeqHandle;
	}

	IEnumerator FtueBegin(PerkFtueCfgDB.Category category, GameObject caller) {
		PerkFtueCfgDB.PerkFtueCfg localCfg = PerkFtueDataMgr.Inst.CheckShow(category);
        
		// With no pending cfg for the category, the sequence ends without showing anything.
		if (localCfg != null)
		{
			// Disabling scrolling and the main buttons leaves only the dialog usable; ExitSequence
			// turns them back on.
			if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
				VIPMainUIController.Inst.parentScrollRect.enabled = false;
				VIPMainUIController.Inst.ToggleAllMainUIButtons(false);
			}

			ftueSequenceOn = true;

			// vip_entry steps wait for the HUD panel. vip_main steps wait until the main UI is
			// idle, no activation or overview popup is open and the scroll view is centered.
			if (localCfg.HasTag("vip_entry")) {
				while (!RalteroHud.Inst.panel.activeSelf) {
					yield return null;
				}
			} else if (localCfg.HasTag("vip_main")) {
				yield return WaitForVIPMainLoad(category);

				while (
					(VIPActivationUIController.Inst != null && VIPActivationUIController.Inst.IsShowing()) ||
					(VIPOverviewUIController.Inst != null && VIPOverviewUIController.Inst.IsShowing()) ||
					!VIPMainScrollViewController.IsCentered()
					) {
					yield return null;
				}
			}

			PeleDialogUIController.LoadAndCall(delegate(PeleDialogUIController inst) { 
				// caller.name is read here, so the caller passed to PlayFtueSequence must not be
				// null.
				TripeaksAnalyticsV2.SendUIEvent("vip", "ftue_show", category.ToString(), localCfg.id, caller.name);
				inst.ShowWithCfg(localCfg, new Delegates.Action<PerkFtueCfgDB.PerkFtueCfg, System.Object>(FtueClickHandler), caller);
			}, false, true);

			yield return null;
		}

		yield return null;
	}

	void FtueClickHandler(PerkFtueCfgDB.PerkFtueCfg cfg, object extraData = null) {
		// A second click that arrives while one is being handled is dropped instead of starting a
		// parallel sequence.
		if (clickHandle == null) {
			clickHandle = UpdateMgr.Inst.StartSequence(FtueClickHandlingSequence(cfg, extraData));
		}
	}

	IEnumerator FtueClickHandlingSequence(PerkFtueCfgDB.PerkFtueCfg cfg, object extraData = null) {
		// The vip_entry action runs only when the click data equals the cfg's clickException. It
		// opens VIP main through the HUD button, closes the dialog and waits for the main UI to
		// settle before advancing.
		if (cfg.HasTag("vip_entry") && extraData != null && extraData.Equals(cfg.clickException)) {
			if (RalteroHud.Inst != null) {
				RalteroHud.Inst.OnVIPHudButtonClick();
				PeleDialogUIController.Inst.FinishShow();
				PeleDialogUIController.Inst.Hide();
			}

			yield return WaitForVIPMainLoad(cfg.category);

			yield return new WaitForSeconds(0.2f);
			
			clickHandle = null;
			CheckForNextCfg(cfg);
		} else if (cfg.HasTag("rainbow_progress")) {
			//if this is in the seq, it means the ftue already checks for centeredness, so we don't need to worry about that
			//we need to check just to see if vipmain UI is showing since the ftue can be triggered on the hud button too
			if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {

				// Points come from the VIP level: level 1 gives nothing and skips the upgrade,
				// levels 2 and 3 give FTUE_LEVELTWO_REWARD, and level 4 or higher gives
				// FTUE_LEVELFOUR_REWARD.
				int extraPoints = 0;
				int level = VIPSyncNamespace.Inst.GetVIPLevel();
				if (level > 1) {
					if (level < 4) {
						extraPoints = VIPLevelupCfgDB.Inst.FTUE_LEVELTWO_REWARD;
					} else if (level >= 4) {
						extraPoints = VIPLevelupCfgDB.Inst.FTUE_LEVELFOUR_REWARD;
					}
						VIPManager.UpgradeVIPPoints(extraPoints, "ftue");

					VIPRainbowController controller = VIPMainUIController.Inst.GetMainRainbowController();
					if (controller != null) {
						// Waits for the rainbow progression on the main UI to finish before the
						// next step is shown.
						yield return VIPProgressionController.Inst.
						ProcessMainEntryRainbowProgression(VIPMainController.Inst.isLastLevel, controller);
					}
				}

			}
			
			yield return new WaitForSeconds(0.1f);
			
			clickHandle = null;
			CheckForNextCfg(cfg);
		} else if (cfg.HasTag("vip_benefit_activation") && extraData != null && extraData.Equals(cfg.clickException)) {
			if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
				VIPMainUIController.Inst.OnActivationButtonClick(false);
			}

			yield return new WaitForSeconds(0.2f);
			
			clickHandle = null;
			CheckForNextCfg(cfg);
		} else if (cfg.HasTag("vip_overview") && extraData != null && extraData.Equals(cfg.clickException)) {
			if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
				VIPMainUIController.Inst.OnOverviewButtonClick();
			}

			clickHandle = null;
			CheckForNextCfg(cfg);
		}
		else {
			yield return new WaitForSeconds(0.2f);

			clickHandle = null;
			CheckForNextCfg(cfg);
		}
	}

	/// <summary>
	/// Two phases: first the VIP main UI must exist and be showing, then layer 0 of its panel
	/// animator must be in the state named "Idle".
	/// </summary>
	IEnumerator WaitForVIPMainLoad(PerkFtueCfgDB.Category category) {
		while ((VIPMainUIController.Inst == null || !VIPMainUIController.Inst.IsShowing())) {
			yield return null;
		}

		while (!VIPMainUIController.Inst.panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
			yield return null;
		}
	}

	void CheckForNextCfg(PerkFtueCfgDB.PerkFtueCfg cfg) { 
		UpdateMgr.Inst.StartSequence(FtueFlow(cfg));
	}

	IEnumerator FtueFlow(PerkFtueCfgDB.PerkFtueCfg cfg) {		
		// Asks for the next pending cfg in the same category as the step that was just clicked.
		PerkFtueCfgDB.PerkFtueCfg nextCfg = PerkFtueDataMgr.Inst.CheckShow(cfg.category);

		//destroy the current ftue and invoke the next if there's another one
		if (nextCfg != null && nextCfg.HasTag("rainbow_progress") && VIPSyncNamespace.Inst.GetVIPLevel() == 1) {
			PerkFtueDataMgr.Inst.Finish(nextCfg);
			nextCfg = PerkFtueDataMgr.Inst.CheckShow(nextCfg.category);
		}

		if (nextCfg != null) {
			if (nextCfg.HasTag("vip_main")) {
				// A vip_main step cannot be shown before the main UI exists, so the dialog is
				// hidden until the main UI shows.
				if (VIPMainUIController.Inst == null) {
					PeleDialogUIController.Inst.Hide();
					while (true) {
						if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
							break;
						} 
						yield return null;
					}
				}
			}
			// The next dialog reuses the caller from PlayFtueSequence and the same click handler.
			PeleDialogUIController.LoadAndCall(delegate (PeleDialogUIController inst) { inst.ShowWithCfg(nextCfg, FtueClickHandler, currentCaller); }, false, true);
		} else {
			// Once no step is left, the four listed categories are finished as a whole and any
			// other category only exits. VIP_BENEFITS_OFF and VIP_ALOHA also clear their
			// notify-badge flags, and VIP_ALOHA restarts its cooldown.
			ExitFtueVariables();

			if (cfg.category == PerkFtueCfgDB.Category.VIP_INTRO_1) {
				PerkFtueDataMgr.Inst.FinishCategory(cfg.category);
			} else if (cfg.category == PerkFtueCfgDB.Category.VIP_INTRO_2) {
				PerkFtueDataMgr.Inst.FinishCategory(cfg.category);
			} else if (cfg.category == PerkFtueCfgDB.Category.VIP_BENEFITS_OFF) {
				PerkFtueDataMgr.Inst.FinishCategory(cfg.category);
				VIPMainController.Inst.canTriggerTimerOffFtueNotifyBadge = false;
			} else if (cfg.category == PerkFtueCfgDB.Category.VIP_ALOHA) {
				PerkFtueDataMgr.Inst.FinishCategory(cfg.category);

				AlohaFtueReset();
				VIPMainController.Inst.canTriggerAlohaFtueNotifyBadge = false;
			}
		}
	}

	/// <summary>
	/// Stamps the current time and the lifetime VIP points, then saves the storage at once.
	/// </summary>
	public void AlohaFtueReset() {
		savedData.SetLastTriggeredTime();
		savedData.SetLastLevelPoints(VIPSyncNamespace.Inst.GetLifeTimeVIPPoints());
		GamePrefs.Save<VIPFtueStorage>(savedData, true);
	}

	/// <summary>
	/// Hides the dialog right away, while ExitSequence restores the main UI once the dialog
	/// instance is gone.
	/// </summary>
	void ExitFtueVariables() {
		UpdateMgr.Inst.StartSequence(ExitSequence());

		if (PeleDialogUIController.Inst != null) {
			PeleDialogUIController.Inst.Hide();
		} 
				
		ftueSequenceOn = false;
		clickHandle = null;
		ftueSeqHandle = null;
	}

	IEnumerator ExitSequence() {
		// Polls until PeleDialogUIController.Inst becomes null.
		while (PeleDialogUIController.Inst != null) {
			yield return null;
		}

		if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
			VIPMainUIController.Inst.parentScrollRect.enabled = true;
			VIPMainUIController.Inst.ToggleAllMainUIButtons(true);
		}
	}

	/// <summary>
	/// Returns false while time is not synced. On the first check with no stored time it stamps now
	/// and saves, so the cooldown starts counting from that check.
	/// </summary>
	public bool IsAlohaCooldownOver() {
		if (CurrentTime.IsSynched()) {
			//finish variable setting if last trigger time is null (if this is the first time triggering)
			if (string.IsNullOrEmpty(savedData.lastTriggeredFtueTime))
            {
                savedData.SetLastTriggeredTime();
                GamePrefs.Save<VIPFtueStorage>(savedData, true);
            }
			return savedData.CanTriggerAlohaPointsFtue();
		}
		return false;
	}

	/// <summary>
	/// Same rule as IsAlohaCooldownOver, but it uses the timer-off timestamp and cooldown.
	/// </summary>
	public bool IsTimerCooldownOver() {
		if (CurrentTime.IsSynched()) {
			//finish variable setting if last trigger time is null (if this is the first time triggering)
			if (string.IsNullOrEmpty(savedData.lastTimerOffTriggerTime))
            {
                savedData.SetTimerOffTriggerTime();
                GamePrefs.Save<VIPFtueStorage>(savedData, true);
            }
			return savedData.CanTriggerTimerOffFtue();
		}
		return false; 
	}

	[System.Serializable]
	public class VIPFtueStorage:IStorable, IStorableRoot {
		public string lastTriggeredFtueTime;
		public string lastTimerOffTriggerTime;
		public int lastVIPPoints;

		void IStorableRoot.GetInfo(out string key) {
			key = "VIPFtueSavedData";
		}

		object IStorable.Clone() {
			VIPFtueStorage result = (VIPFtueStorage)this.MemberwiseClone();
			return result;
		}

		/// <summary>
		/// The comparison is strict. With ALOHA_FTUE_COOLDOWN at 60, a trigger 90 minutes ago gives
		/// true and one exactly 60 minutes ago gives false.
		/// </summary>
		public bool CanTriggerAlohaPointsFtue() {
			System.DateTime currTime = CurrentTime.Now();
			System.DateTime triggeredTime = TimeUtils.GetDateTimeFromString(lastTriggeredFtueTime, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);

			return ((currTime - triggeredTime).TotalMinutes > VIPLevelupCfgDB.Inst.ALOHA_FTUE_COOLDOWN);
		}

		/// <summary>
		/// Returns the minutes elapsed since the last aloha trigger, not the time that remains.
		/// </summary>
		public double GetAlohaCooldown() {
			System.DateTime currTime = CurrentTime.Now();
			System.DateTime triggeredTime = TimeUtils.GetDateTimeFromString(lastTriggeredFtueTime, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
			return (currTime - triggeredTime).TotalMinutes; 
		}

		public double GetTimerOffCooldown() {
			System.DateTime currTime = CurrentTime.Now();
			System.DateTime triggeredTime = TimeUtils.GetDateTimeFromString(lastTimerOffTriggerTime, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
			return (currTime - triggeredTime).TotalMinutes; 
		}

		/// <summary>
		/// Uses the same strict comparison as the aloha check, but against TIMEROFF_FTUE_COOLDOWN.
		/// </summary>
		public bool CanTriggerTimerOffFtue() {
			System.DateTime currTime = CurrentTime.Now();
			System.DateTime triggeredTime = TimeUtils.GetDateTimeFromString(lastTimerOffTriggerTime, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);

			return ((currTime - triggeredTime).TotalMinutes > VIPLevelupCfgDB.Inst.TIMEROFF_FTUE_COOLDOWN);
		}

		public void SetLastTriggeredTime() {
			lastTriggeredFtueTime = CurrentTime.Now().ToString();
		}

		public void SetTimerOffTriggerTime() {
			lastTimerOffTriggerTime = CurrentTime.Now().ToString();
		}

		public void SetLastLevelPoints(int points) {
			lastVIPPoints = points;
		}
	}

}
