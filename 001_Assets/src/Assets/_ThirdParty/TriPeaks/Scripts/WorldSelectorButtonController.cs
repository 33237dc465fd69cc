using Ixviro.V1_1;
using UnityEngine;

// class for the map button that opens the world selector
public class WorldSelectorButtonController : UIBaseController
{
	public static WorldSelectorButtonController Inst;
	
	/// <summary>
	/// the exclamation point badge indicating the player has seen new content
	/// </summary>
	public GameObject notifyBadgeGO;
	
	/// <summary>
	/// whehter this button has ever been clicked
	/// </summary>
	public bool EverClicked
	{
		get
		{
			return(PlayerPrefs.GetInt("WorldSelectorButtonClicked") == 0) ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt("WorldSelectorButtonClicked", value ? 1 : 0);
		}
	}

	/// <summary>
	/// whether the unlock dialog has ever been shown for this player
	/// </summary>
	public bool EverShownUnlockDialog
	{
		get
		{
			return (PlayerPrefs.GetInt(PlayerData.GetPlayerData().userId + "EverShownWorldSelectorButton", 0) == 0) ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt(PlayerData.GetPlayerData().userId + "EverShownWorldSelectorButton", value ? 1 : 0);
		}
	}

	private void Awake()
	{
		if(Inst == null)
		{
			Inst = this;
		}
		else
		{
			Debug.LogWarning("There is already an instance of WorldSelectorButtonController!");
		}
	}

	private void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
		}
	}
	
	/// <summary>
	/// Block conditions that should not cause the button to show
	/// </summary>
	public bool CanShow
	{
		get
		{
			if (!TikiSkiesCanBeUnlocked() && !TikiSeasCanBeUnlocked())
			{
				return false;
			}

			if (NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen())
			{
				return false;
			}

			if(NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen())
			{
				return false;
			}

			if (NewUICompatibilityHelper.Inst.IsShowingAnnouncement)
			{
				return false;
			}

			if (NewUICompatibilityHelper.Inst.IsPregameScreenOpen())
			{
				return false;
			}

			if (ClubMainScreenController.IsShowing)
			{
				return false;
			}
			
			if (IslandController.CurrentController != null)
			{
				if (IslandController.CurrentController.IsShowing())
				{
					return false;
				}
			}

			if (DCBaseUIController.IsShowing)
			{
				return false;
			}

			if (WorldSelectorController.IsShowing)
			{
				return false;
			}

			return true;
		}
	}

	
	/// <summary>
	/// whether WorldSelectorButtonController is now active and showing
	/// </summary>
	public bool IsShowing
	{
		get
		{
			if (Inst == null)
			{
				return false;
			}
			return Inst.panel.activeInHierarchy;
		}
	}

	/// <summary>
	/// Called in OnDidFinishHide in all controllers that use the button as a base layer to show the button once they are done
	/// </summary>
	public CoroutineHandle TryShow()
	{
		if (!CanShow)
		{
			return null;
		}

		notifyBadgeGO.SetActive(!EverClicked);

		return WaitShow();
	}

	/// <summary>
	/// Called from the button to transition to worldSelector
	/// </summary>
	public void ExitToWorldSelector()
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoExitToWorldSelector());
	}

	/// <summary>
	/// Coroutine for the transition itself, splitting it up so the analytics are called at the correct time
	/// </summary>
	private System.Collections.IEnumerator DoExitToWorldSelector()
	{
		bool hideProgress = false;

		CoroutineHelper.RegisterCleanup(() =>
		{
			if (hideProgress)
			{
				DownloadProgressTracker.Hide();
			}
		});
		
		DownloadProgressTracker.Show();
		hideProgress = true;
		
		// Wait until we can call on the LoadingClouds
		while (!LoadingClouds.Inst) { yield return null; }
		
		// Start the loading sequence
		LoadingClouds.Inst.StartLoading(true);
		while (LoadingClouds.Inst.IsCloudClosing) { yield return null; }

		// this one's always true once the player is in world selector (also analytics are weird)
		EverClicked = true;
		
		// Show the world selector
		bool loading = true;
		WorldSelectorController.LoadAndCall(inst =>
		{
			if (inst)
			{
				inst.CacheFromIsland();
				inst.WaitShow();
			}
			loading = false;
		}, true);

		// Hide island/boardcontroller
		Hide();
		NewUICompatibilityHelper.Inst.HideUIElements();
		
		WorldMapSwitch.Inst.GetActiveWorldMapController().Hide(true, false);
		
		// Wait until the UI elements have finished hiding
		while (loading) { yield return null; }
		
		// Wait until the clouds finish opening
		LoadingClouds.Inst.waiting = false;
		while (LoadingClouds.Inst.IsCloudClosing) { yield return null; }
	}

	/// <summary>
	/// Condition for the sky world being available to unlock
	/// </summary>
	/// <returns>Whether all conditions have been met to show the unlock end card</returns>
	private bool TikiSkiesCanBeUnlocked() {
		var purchaseConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISKIES_TRACK_ID);
		if (purchaseConfig != null)
		{
            TriPeaks.LevelStatusData levelStatus =
                TriPeaks.savedData.GetExistingLevelStatus(purchaseConfig.worldPurchasableTrackId,
                    purchaseConfig.worldPurchasableLevel);
			
			return FlagInventory.Inst.World2Unlock
				|| (purchaseConfig.worldPurchasableTrackId == PlayfieldDataDB.MAIN_TRACK_ID && purchaseConfig.worldPurchasableLevel == 0)
				|| (levelStatus != null && levelStatus.completed && purchaseConfig.worldEnabled);
		}

		return false;
	}
	
	/// <summary>
	/// Condition for the sea world being available to unlock
	/// </summary>
	/// <returns>Whether all conditions have been met to show the unlock end card</returns>
	private bool TikiSeasCanBeUnlocked() {
		var purchaseConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISEAS_TRACK_ID);
		if (purchaseConfig != null)
		{
            TriPeaks.LevelStatusData levelStatus =
                TriPeaks.savedData.GetExistingLevelStatus(purchaseConfig.worldPurchasableTrackId,
                    purchaseConfig.worldPurchasableLevel);

			return FlagInventory.Inst.World3Unlock
				|| (purchaseConfig.worldPurchasableTrackId == PlayfieldDataDB.MAIN_TRACK_ID && purchaseConfig.worldPurchasableLevel == 0)
				|| (levelStatus != null && levelStatus.completed && purchaseConfig.worldEnabled);
		}

		return false;
	}
}
