/*
 * Keeps a single WorldMapSwitch and a static list of every loaded WorldMapController, and uses
 * them to find, load and switch between the game's world maps. GetActiveWorldMapController caches
 * the controller it settles on, and that cache changes only when DoLoadWorldMap switches worlds. A
 * switch runs as a coroutine: it hides the current map, waits half a second, instantiates the
 * target world's prefab if needed, polls the list until the new controller appears, then shows it
 * or keeps it hidden. It also stores the last played track and level in PlayerPrefs under keys
 * that start with the user ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;

using Object = UnityEngine.Object;

public class WorldMapSwitch : MonoBehaviour
{
	/// <summary>
	/// Only the first instance to wake claims this, and it is cleared on destroy only by that same
	/// instance.
	/// </summary>
	public static WorldMapSwitch Inst;

	public PrefabInstance[] PrefabInstances;

	public TriPeaksWorldPurchaseConfig world2Config
	{
		get { return TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISKIES_TRACK_ID); }
	}

	private WorldMapController cachedActiveController;
	private WorldMapController.WorldType curWorldType = WorldMapController.WorldType.NONE;
	private WorldMapController.WorldType initialWorldType = WorldMapController.WorldType.NONE;

	/// <summary>
	/// Static, so it outlives scene reloads until OnDestroy clears it; this class only reads and
	/// clears it.
	/// </summary>
	public static List<WorldMapController> WorldMapCtrls = new List<WorldMapController>();

	public WorldMapController GetWorldMapController(WorldMapController.WorldType worldType)
	{
		for(int i = WorldMapCtrls.Count, j = 0; j < i; j++)
		{
			var wmc = WorldMapCtrls[j];
			if(wmc.worldType == worldType)
			{
				return wmc;
			}
		}
		return null;
	}

	public WorldMapController GetActiveWorldMapController()
	{
		// Once cached, the controller is returned even if its map has since been deactivated.
		if(cachedActiveController != null)
		{
			return cachedActiveController;
		}

		for(int i = WorldMapCtrls.Count, j = 0; j < i; j++)
		{
			var wmc = WorldMapCtrls[j];
			// The first controller whose object and map view are both active wins; if none is,
			// CLASSIC is returned, which may be null.
			if(wmc.gameObject.activeSelf && wmc.mapViewObj.activeSelf)
			{
				cachedActiveController = wmc;
				return cachedActiveController;
			}
		}

		return GetWorldMapController(WorldMapController.WorldType.CLASSIC);
	}

	public int GetLastLoadedWorldMapTrackId()
	{
		var activeType = GetActiveWorldMapController().worldType;

		if(activeType == WorldMapController.WorldType.TIKI_SEAS)
		{
			return PlayfieldDataDB.TIKISEAS_TRACK_ID;
		}
		else if(activeType == WorldMapController.WorldType.TIKI_SKIES)
		{
			return PlayfieldDataDB.TIKISKIES_TRACK_ID;
		}
		else
		{
			return PlayfieldDataDB.MAIN_TRACK_ID;
		}
	}

	public int LastPlayedTrack
	{
		get
		{
			var ret = PlayerPrefs.GetInt(PlayerData.GetPlayerData().userId + "LastPlayedTrack", -1);
			// -1 marks a value never stored for this user, so the current progress from
			// IslandManager is used instead.
			if(ret == -1)
			{
				ret = IslandManager.Inst.LatestTrackID;
			}
			return ret;
		}
		set
		{
			PlayerPrefs.SetInt(PlayerData.GetPlayerData().userId + "LastPlayedTrack", value);
		}
	}

	public int LastPlayedLevel
	{
		get
		{
			var ret = PlayerPrefs.GetInt(PlayerData.GetPlayerData().userId + "LastPlayedLevel", -1);
			if(ret == -1)
			{
				ret = IslandManager.Inst.GetLatestIslandInfo(LastPlayedTrack).CurrentLevelNum;
			}
			return ret;
		}
		set
		{
			PlayerPrefs.SetInt(PlayerData.GetPlayerData().userId + "LastPlayedLevel", value);
		}
	}

	void Awake()
	{
		if(Inst == null)
		{
			Inst = this;
		}
	}

	void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
		}
		WorldMapCtrls.Clear();
	}

	public CoroutineHandle LoadWorldMap(WorldMapController.WorldType worldType)
	{
		// Asking for the world already shown just shows it again, without the cloud loading
		// sequence.
		if(worldType == curWorldType)
		{
			return GetActiveWorldMapController().Show();
		}

		return UpdateMgr.Inst.StartSequence(DoLoadWorldMapPart0(worldType));
	}

	public CoroutineHandle LoadWorldMapAndHide(WorldMapController.WorldType worldType)
	{
		if(worldType == curWorldType)
		{
			// Null tells the caller nothing was loaded because the world is already current.
			return null;
		}

		return UpdateMgr.Inst.StartSequence(DoLoadWorldMap(worldType, true));
	}

	public void InstantiateWorldMapIfNeeded(WorldMapController.WorldType worldType, Delegates.Action onFailure)
	{
		var oldPrio = Application.backgroundLoadingPriority;
		// Background loading is raised to high priority only on multi-core devices.
		var newPrio = SystemInfo.processorCount > 1 ? ThreadPriority.High : oldPrio;
		if(newPrio != oldPrio)
		{
			Application.backgroundLoadingPriority = newPrio;
		}

		// Prefab slots are indexed by the WorldType value, so the array order must follow the
		// enum.
		var instance = PrefabInstances[(int) worldType];
		Delegates.Action<Transform> onDone = t =>
		{
			if(!t && onFailure != null)
			{
				onFailure();
			}

			// The old priority is restored only if nothing else changed it while the prefab
			// loaded.
			if(newPrio != oldPrio && Application.backgroundLoadingPriority == newPrio)
			{
				Application.backgroundLoadingPriority = oldPrio;
			}
		};

		if(instance)
		{
			instance.Instantiate(onDone);
		}
		else
		{
			// A missing prefab entry is reported through onDone as a failed instantiation.
			onDone(null);
		}
	}

	private IEnumerator DoLoadWorldMapPart0(WorldMapController.WorldType worldType)
	{
		// The load starts at once; the clouds are handed its handle once they exist.
		var coro = UpdateMgr.Inst.StartSequence(DoLoadWorldMap(worldType, false));

		while(!LoadingClouds.Inst)
		{
			yield return null;
		}

		LoadingClouds.Inst.StartLoading(/*andKillExisting=*/true, coro);
	}

	private IEnumerator DoLoadWorldMap(WorldMapController.WorldType worldType, bool andHide)
	{
		// Hide any active download dialog if we've moved between worlds.
		var hideAssetDownloadProgress = false;
		// The cleanup hides the download dialog if the coroutine ends early while the dialog is
		// still shown.
		CoroutineHelper.RegisterCleanup(() =>
		{
			if(hideAssetDownloadProgress)
			{
				DownloadProgressTracker.Hide();
				hideAssetDownloadProgress = false;
			}
		});

		var prevWorldMapController = GetActiveWorldMapController();
		if(prevWorldMapController)
		{
			prevWorldMapController.StartToHide();

			// Gives the previous map's hide animation time to play before it is hidden.
			yield return new WaitForSeconds(0.5f);
		}

		// close world purchase dialog
		if(TriPeaksWorldPurchaseDialog.Inst)
			TriPeaksWorldPurchaseDialog.Inst.CloseWorldPurchaseDialog();

		var prevWorldType = WorldMapController.WorldType.NONE;
		if(prevWorldMapController)
		{
			prevWorldType = prevWorldMapController.worldType;
			prevWorldMapController.Hide();
			if(initialWorldType == WorldMapController.WorldType.NONE)
			{
				// Records the first world the player switched away from, and only the first.
				initialWorldType = prevWorldMapController.worldType;
			}
		}

		var nextWorldMapController = GetWorldMapController(worldType);
		if(!nextWorldMapController)
		{
			DownloadProgressTracker.Show();
			hideAssetDownloadProgress = true;

			bool failed = false;
			InstantiateWorldMapIfNeeded(worldType, () => { failed = true; });
			// The new controller appears in WorldMapCtrls some frames after instantiation, so the
			// list is polled until it shows up or the failure callback fires.
			while(!nextWorldMapController && !failed)
			{
				yield return null;

				nextWorldMapController = GetWorldMapController(worldType);
			}

			if(failed)
			{
				TriPeaks.Inst.ShowAssetDownloadErrorRestartDialog("error_cancel", "InstantiateWorldMap(" + worldType + ") failed");
				if(prevWorldType != WorldMapController.WorldType.NONE && prevWorldMapController.worldType != worldType)
				{
					// Revert back to previous world.
					yield return DoLoadWorldMap(prevWorldType, andHide);
				}

				yield break;
			}

			DownloadProgressTracker.Hide();
			hideAssetDownloadProgress = false;
		}

		curWorldType = nextWorldMapController.worldType;

		nextWorldMapController.gameObject.SetActive(true);
		// Setting the cache here makes every later lookup return the new world's controller.
		cachedActiveController = nextWorldMapController;

		var switchShowConfig = new WorldMapController.ShowConfig();
		switchShowConfig.needCloudLoadingAnimation = false;
		if(andHide)
		{
			switchShowConfig.updateTikiBoardPos = true;
			switchShowConfig.showWorldSelectorButton = false;
			// In hide mode the map is activated but kept hidden, with settings prepared for the
			// tiki board position and no world selector button.
			nextWorldMapController.Hide();
			yield return null;
		}
		else
		{
			switchShowConfig.zoomType = WorldMapController.ZoomType.START_GAME_ZOOM;
			nextWorldMapController.Show(switchShowConfig);
		}
	}

	public bool HasWorldMapLoadedBefore()
	{
		foreach(var wmc in WorldMapCtrls)
		{
			if(wmc.didShowAtLeastOnce)
			{
				return true;
			}
		}
		return false;
	}

	public void HideAllWorldMap()
	{
		foreach(var wmc in WorldMapCtrls)
		{
			wmc.Hide();
		}
	}
}
