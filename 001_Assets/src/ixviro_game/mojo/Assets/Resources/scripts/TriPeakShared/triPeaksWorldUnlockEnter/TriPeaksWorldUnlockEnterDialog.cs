/*
 * Shows the popup announcing that a new world track has opened. Calling ShowWorldUnlockEnterDialog
 * sets that world's unlock flag right away, stores the config for later steps and queues the
 * dialog coroutine with PopoutDialogMgr. While the dialog is visible, app state is paused and
 * input checking is off, and the shared isShowing flag keeps the coroutine refreshing the message.
 * Hiding clears the flag, restores input, and unlocks the matching world-selector panel. The enter
 * button then leaves the selector and loads the map for the stored track.
 */
using System.Collections;
using Raltero.Api;
using UnityEngine;
using UnityEngine.UI;

using Delegates;
using Ixviro.V1_0;
using Ixviro.V1_1;

public class TriPeaksWorldUnlockEnterDialog : MonoBehaviour, IPopoutDialogController

{
	public static TriPeaksWorldUnlockEnterDialog Inst;

	public TriPeaksWorldPurchaseDialog.WorldPurchaseDialogInfo[] worldPurchaseDialogInfos;

	public Animator unlockNowFreePanelAnim;

	public UnityEngine.UI.Text unlockCongratulations;
	public UnityEngine.UI.Text unlockMsg;
	public UnityEngine.UI.Text btnText;

	private bool isShowing;
	bool IPopoutDialogController.IsShowing
	{
		get
		{
			// A destroyed Unity object compares as false, so a destroyed dialog reports not
			// showing.
			if (!this)
			{
				return false;
			}
			
			return this.isShowing;
		}
	}

	public static void LoadAndCall(Action<TriPeaksWorldUnlockEnterDialog> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		PrefabInstance.UseType<TriPeaksWorldUnlockEnterDialog>(() => Inst, () => action(Inst), callOnFailure, activityIndicator);
	}

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	private bool checkInputEnabled;
	private TriPeaksWorldPurchaseConfig wConfig = null;
	// For progression unlock, we don't want to show this popup in every play session, so we need a player pref to record this.
	public bool EverShownW2ProgressUnlock
	{
		// Keys are prefixed with the player's userId, so each player on the device has their own
		// flag.
		get { return PlayerPrefs.GetInt(PlayerData.GetPlayerData().userId + "EverShownW2ProgressUnlock", 0) != 0; }
		set { PlayerPrefs.SetInt(PlayerData.GetPlayerData().userId + "EverShownW2ProgressUnlock", value ? 1 : 0); }
	}
	public bool EverShownW3ProgressUnlock
	{
		get { return PlayerPrefs.GetInt(PlayerData.GetPlayerData().userId + "EverShownW3ProgressUnlock", 0) != 0; }
		set { PlayerPrefs.SetInt(PlayerData.GetPlayerData().userId + "EverShownW3ProgressUnlock", value ? 1 : 0); }
	}

	public CoroutineHandle ShowWorldUnlockEnterDialog(TriPeaksWorldPurchaseConfig wCfg, bool progressionUnlock = false)
	{
		if (wCfg != null)
		{
			// A second request while visible is rejected with null, so a shown dialog is never
			// replaced by another.
			if (isShowing)
			{
				TPL.Warn("do not show UnlockNowFree dialog bc it's already showing", TPL.Topic.WORLD_PURCHASE);
				return null;
			}

			wConfig = wCfg;
			// The world flag is set as soon as the dialog is requested, before anything is shown.
			UnlockWorld(wConfig.trackId);
			// Set before queueing so the refresh loop in the coroutine runs from its first frame.
			isShowing = true;
			return PopoutDialogMgr.Inst.StartDialog(DoShowWorldUnlockEnterDialog(wCfg, progressionUnlock), SequenceType.Normal, true, DialogType.DIALOG, this);
		}
		return null;
	}

	public void HideDialog()
	{
		HideWorldUnlockEnterDialog();
	}

	private IEnumerator DoShowWorldUnlockEnterDialog(TriPeaksWorldPurchaseConfig wCfg, bool progressionUnlock = false)
	{
		if (wCfg != null)
		{
			OnEnterShow();
			unlockCongratulations.text = Text.Inst.TranslateIfContains("congratulations");
			unlockMsg.text = Text.Inst.TranslateIfContains(wCfg.worldUnlockEnterMsg);
			btnText.text = Text.Inst.TranslateIfContains("world_2_btn_enter_now");
			// Only the entry for this track has its objects enabled and its show animation played;
			// the rest are hidden.
			if (worldPurchaseDialogInfos != null)
			{
				for (int i = 0; i < worldPurchaseDialogInfos.Length; i++)
				{
					TriPeaksWorldPurchaseDialog.WorldPurchaseDialogInfo info = worldPurchaseDialogInfos[i];
					if (info != null)
					{
						if (info.trackId == wCfg.trackId)
						{
							info.EnableGOs(true);
							if (unlockNowFreePanelAnim != null)
							{
								unlockNowFreePanelAnim.Play(info.showAnimKey);
							}
						}
						else
						{
							info.EnableGOs(false);
						}
					}
				}
			}
			// The message is re-translated every 0.1 s until HideWorldUnlockEnterDialog clears
			// isShowing, which also ends the coroutine.
			while(isShowing)
			{
				unlockMsg.text = Text.Inst.TranslateIfContains(wCfg.worldUnlockEnterMsg);
				yield return WaitTimer.Wait(0.1f);
			}
		}
	}

	public void HideWorldUnlockEnterDialog()
	{
		// Clearing the flag stops the refresh loop; the previous input state is restored last.
		isShowing = false;
		unlockNowFreePanelAnim.Play("unlockNow_hide");
		ShowUnlockAnimIfWorldSelector();
		OnEnterHide();
	}

	public void EnterNewWorldClicked()
	{
		UpdateMgr.Inst.StartSequence(DoEnterNewWorldClicked());
	}

	public IEnumerator DoEnterNewWorldClicked()
	{
		HideWorldUnlockEnterDialog();
		// Waits for the world-selector unlock animation before closing the selector and switching
		// maps.
		yield return ShowUnlockAnimIfWorldSelector();
		if (WorldSelectorController.Inst)
		{
			WorldSelectorController.Inst.OnExitButtonClicked();
		}
		if (WorldMapSwitch.Inst)
		{
			// The map is loaded from wConfig, so this depends on ShowWorldUnlockEnterDialog having
			// run first.
			if (wConfig != null)
			{
				WorldMapSwitch.Inst.LoadWorldMap(WorldMapController.TrackIDToWorldType(wConfig.trackId));
			}
			if (IslandBackButtonController.Inst != null)
			{
				if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing())
				{
					IslandBackButtonController.Inst.ExitToWorldMap();
				}
			}
		}
		yield return null;
	}

	public void OnEnterShow()
	{
		// The input state is remembered so OnEnterHide turns input back on only if it was on
		// before.
		this.checkInputEnabled = TriPeaks.Inst.isCheckInput();
		RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Paused;
		TriPeaks.Inst.checkInputOff();
	}

	public void OnEnterHide()
	{
		RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Started;
		if (this.checkInputEnabled)
		{
			TriPeaks.Inst.checkInputOn();
		}
    }

	private CoroutineHandle ShowUnlockAnimIfWorldSelector()
	{
		return UpdateMgr.Inst.StartSequence(base.gameObject, DoShowUnlockAnimIfWorldSelector(), SequenceType.Normal, true, false);
	}

	private IEnumerator DoShowUnlockAnimIfWorldSelector()
	{
		WorldSelectorController wsc = WorldSelectorController.Inst;
		// Runs only when the world selector is showing and a config is stored; each panel whose
		// track matches is unlocked, followed by a one-second wait.
		if (WorldSelectorController.IsShowing && wsc != null && wsc.worldSelectorPanels != null && wsc.worldSelectorPanels.Length > 0 && wConfig!=null)
		{
			for (int i = 0; i < wsc.worldSelectorPanels.Length; i++)
			{
				if (wsc.worldSelectorPanels[i].trackId == wConfig.trackId)
				{ 
					wsc.worldSelectorPanels[i].Unlock(true);
					yield return WaitTimer.Wait(1.0f);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first entry for the track, or null when none match.
	/// </summary>
	public TriPeaksWorldPurchaseDialog.WorldPurchaseDialogInfo GetWorldPurchaseDialogInfoByTrack(int trackId)
	{
		if (worldPurchaseDialogInfos != null)
		{
			for (int i = 0 ; i < worldPurchaseDialogInfos.Length; i++)
			{
				TriPeaksWorldPurchaseDialog.WorldPurchaseDialogInfo info = worldPurchaseDialogInfos[i];
				if (info != null)
				{
					if (info.trackId == trackId)
					{
						return info;
					}
				}
			}
		}
		return null;
	}

	private void UnlockWorld(int trackId)
	{
		// Only the sky and sea track IDs set a flag; any other ID is ignored.
		if (trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID)
		{
			FlagInventory.Inst.World2Unlock = true;
		}
		else if (trackId == PlayfieldDataDB.TIKISEAS_TRACK_ID)
		{
			FlagInventory.Inst.World3Unlock = true;
		}
	}
}
