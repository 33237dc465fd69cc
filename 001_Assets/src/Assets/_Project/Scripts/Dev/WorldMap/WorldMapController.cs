/*
 * Runs one world's scrolling map screen: showing it behind a cloud transition and zoom, centring
 * the scroll view on an island, placing the boats, and leaving it to open an island screen. Show
 * sets the state to SHOWING_TRANSITION and runs DoShow as an UpdateMgr sequence. DoShow waits for
 * Start to finish, refreshes the panels, focuses, zooms, sets IDLE and then brings up the HUD
 * buttons. Island clicks are refused only while hidden or hiding; DoIslandClick waits for IDLE
 * before calling EnterIsland or showing an unlock alert. Each instance adds itself to
 * WorldMapSwitch.WorldMapCtrls in Start and removes itself in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delegates;
using Ixviro.V1_1;
using System.Collections.Generic;
using Facebook.Unity;

[CanUnloadPrefabInstance]
public class WorldMapController : MonoBehaviour {

	/// <summary>
	/// Cast to int as the key for islandCfg content size and scroll lookups and for
	/// PrefabInstance.UnloadInstance; the static converters below map it to and from track IDs.
	/// </summary>
	public enum WorldType
	{
		CLASSIC = 0,
		TIKI_SKIES,
		TIKI_SEAS,
		NONE,
	}

	/// <summary>
	/// Chooses which DoZoomIn parameters DoShow uses; NONE sets the view straight to
	/// defaultViewDist with no animation.
	/// </summary>
	public enum ZoomType
	{
		NONE,
		START_GAME_ZOOM,
		EXIT_ISLAND_ZOOM,
	}

	/// <summary>
	/// Passed to Show and kept in curShowCfg while DoShow runs, so PutBoatsIntoPosition can read
	/// islandID.
	/// </summary>
	public class ShowConfig
	{
		public ZoomType zoomType;
		public int[] notRefreshIslandIDs;
		
		/// <summary>
		/// track to focus at, only valid when islandID is not -1
		/// </summary>
		public int trackID = -1;
		
		/// <summary>
		/// island to focus at, -1 for the latest not finished island
		/// </summary>
		public int islandID = -1;
		
		/// <summary>
		/// Also controls the daily bonus and DIPS checks at the end of DoShow, and is passed to
		/// EnterIsland as needAnim by DoShowAndEnterLevel.
		/// </summary>
		public bool needCloudLoadingAnimation = true;
		/// <summary>
		/// When true, DoShow waits for TikiBoardController to exist and then for its move to the
		/// focused island, before the back button is resumed.
		/// </summary>
		public bool updateTikiBoardPos = true;
        public bool showWorldSelectorButton = true;
	}

	public WorldType worldType;
	
	public GameObject mapViewObj;
	public WorldMapIslandPanel[] islandPanels;
	public WorldMapBoatPanel[] boatPanels;
	public RectTransform contentRectTrans;
	public ScrollRect scrollRect;

	/// <summary>
	/// Distances are z values of mapViewObj's anchoredPosition3D; this is the resting z once any
	/// zoom has finished.
	/// </summary>
	public float defaultViewDist = 60.0f;
	public float farViewDist = 240.0f;
	public float zoomInTime = 1.5f;
	/// <summary>
	/// DoZoomIn stops as soon as |z - target| is below this, so the last stretch of the smooth-damp
	/// curve is cut off.
	/// </summary>
	public float zoomSnapThreshold = 0.5f;

	/// <summary>
	/// Z the view zooms to when entering an island, and the starting z of EXIT_ISLAND_ZOOM.
	/// </summary>
	public float islandClickZoomDist;
	public float islandClickZoomTime = 0.7f;
	public float islandClickZoomSnapThreshold = 5.0f;
	/// <summary>
	/// Only its magnitude is used; DoZoomIn gives it the sign of the zoom direction.
	/// </summary>
	public float islandClickZoomOutStartVel;

	/// <summary>
	/// Indexed by (islandID - 1) / 2 in PutBoatsIntoPosition, so there is one entry for each pair
	/// of islands, and the last entry is also used for one special case.
	/// </summary>
	public Vector3[] boatPositions;
	public RectTransform boatsRectTran;

	/// <summary>
	/// Non-null only while DoShow runs, from the end of its init wait until its last step.
	/// </summary>
	[HideInInspector]
	public ShowConfig curShowCfg;
	private IslandCfg islandCfg;
	/// <summary>
	/// Start sets this only after binding the canvas camera and fetching islandCfg; DoShow yields
	/// each frame until it is true, so Show may be called before Start has run.
	/// </summary>
	private bool isInitialized;

	/// <summary>
	/// Set at the end of DoShow.
	/// </summary>
	public bool didShowAtLeastOnce = false;
	/// <summary>
	/// Stops a second back press from stacking another quit dialog while one is open.
	/// </summary>
	private bool quitDialogShowing = false;
	/// <summary>
	/// Show sets SHOWING_TRANSITION, the end of DoShow's zoom phase sets IDLE, StartToHide sets
	/// HIDE_TRANSITION and Hide sets HIDE; only IDLE allows briefcases and lets a queued island
	/// click proceed.
	/// </summary>
	private enum WorldControllerState
	{
		SHOWING_TRANSITION,
		IDLE,
		HIDE,
		HIDE_TRANSITION
	}
	private WorldControllerState state = WorldControllerState.HIDE;
	
	/// <summary>
	/// Holds at most one click sequence: a new click stops the previous one, and Hide stops it
	/// unless stopCo is false.
	/// </summary>
	private CoroutineHandle islandClickCo;

	/// <summary>
	/// The message text is used as a format string with two arguments: the level number just before
	/// the island's first level, and the island's name.
	/// </summary>
	public string unlockIslandTitleKey = "unlock_island";
	public string unlockIslandMsgKey = "unlock_island_desc";

	public string unexpectedErrorMsg = "Unexpted error occured, force restarting...";

	/// <summary>
	/// Keeps the shared controller list free of destroyed instances.
	/// </summary>
	private void OnDestroy(){
		WorldMapSwitch.WorldMapCtrls.Remove (this);
	}

	/// <summary>
	/// Points the map canvas at the main camera; if mapViewObj is missing it logs, shows the
	/// restart dialog and returns with isInitialized still false.
	/// </summary>
	private void Start(){
		WorldMapSwitch.WorldMapCtrls.Add (this);
		if (mapViewObj != null) {
			Canvas cv = mapViewObj.GetComponent<Canvas>();
			cv.worldCamera = Camera.main;
		} else {
			TPL.Warn (unexpectedErrorMsg, TPL.Topic.RESTART);
			TriPeaks.Inst.ShowErrorRestartDialog(unexpectedErrorMsg, "error_ignore", "error_restart", "error");
			return;
		}


		islandCfg = TripeaksGlobals.Inst.islandCfg;
		isInitialized = true;
	}

	/// <summary>
	/// A default ShowConfig means clouds, focus on the latest island and a tiki board move, plus
	/// the start-of-game zoom from far away.
	/// </summary>
	public void StartMapForNonFirstTimePlayer(){
		ShowConfig showCfg = new ShowConfig ();
		showCfg.zoomType = ZoomType.START_GAME_ZOOM;
		Show (showCfg);
	}

	public bool IsBriefcaseOpenAllowed()
	{
		return state == WorldControllerState.IDLE;
	}

	/// <summary>
	/// Returns false rather than throwing when mapViewObj has been destroyed.
	/// </summary>
	public bool IsShowing()
	{
		if(mapViewObj == null) {
			TPL.Warn ("mapViewObj is null, possibly due to asset unloading", TPL.Topic.MAP);
			return false;
		}

		return mapViewObj.activeSelf;
	}

	public CoroutineHandle Show()
	{
		return Show(new ShowConfig());
	}

	/// <summary>
	/// The state is set before the sequence starts, so clicks made during the transition are
	/// accepted and then held by DoIslandClick until IDLE.
	/// </summary>
	public CoroutineHandle Show(ShowConfig showCfg_)
	{
		state = WorldControllerState.SHOWING_TRANSITION;
		
		return UpdateMgr.Inst.StartSequence(gameObject, 
		                                    DoShow(showCfg_), 
		                                    SequenceType.Normal, 
		                                    true, 
		                                    false);
	}

	private IEnumerator DoShow(ShowConfig showCfg_)
	{
		// The back handler is registered and then paused so it cannot fire mid-transition; both
		// the early exit below and the end of the tiki step resume it.
		HardwareEventsUtils.RegisterBackBtnEvent("ExitGame", ExitGamePopup);
		HardwareEventsUtils.PauseBackBtn();

		while(!isInitialized) {
			yield return null;
		}

		curShowCfg = showCfg_;

		// The clouds cover the screen while the map is rebuilt; the loop waits until their closing
		// animation is over.
		if(showCfg_.needCloudLoadingAnimation && LoadingClouds.Inst) {
			LoadingClouds.Inst.StartLoading(true);
			while(LoadingClouds.Inst.IsCloudClosing) {
				yield return null;
			}
		}
		//Check asset existence because loading clouds could be in Start() and cannot be waited with while(!LoadingClouds.Inst)
		if(mapViewObj == null) {
			TPL.Warn ("mapViewObj is null, possibly due to asset unloading", TPL.Topic.MAP);
			HardwareEventsUtils.ResumeBackBtn();
			yield break;
		}
			
		if (mapViewObj != null) {
			mapViewObj.SetActive(true);
		}
		// Multi-touch stays off while the map is shown; Hide turns it back on.
		Input.multiTouchEnabled = false;
		if (mapViewObj != null && mapViewObj.GetComponent<BetterGraphicRaycaster>() != null) {
			mapViewObj.GetComponent<BetterGraphicRaycaster>().enabled = true;
		}

		SeasonalController.Inst.ClearFX();
		TriPeaksDeco.Inst.HideDeco(false);

		var tributeMapUICtrl = ClubPerkTributeMapUIController.Inst;
		if(tributeMapUICtrl != null) {
			tributeMapUICtrl.HideAll();
		}

		foreach (WorldMapIslandPanel c in islandPanels) {
			c.Refresh();
		}
		foreach (WorldMapBoatPanel c in boatPanels) {
			c.Refresh();
		}
	
		FetchFriendsProgress();

		if(contentRectTrans != null) {
			// Only the content width changes, read from islandCfg for this world; the height is
			// kept.
			contentRectTrans.sizeDelta = new Vector2(islandCfg.GetWorldMapContentSize((int)worldType), contentRectTrans.sizeDelta.y);
		}


        // focus on specific island if needed, the latest island otherwise
		WorldMapIslandPanel focusedIslandPanel = null;
		// If either ID is -1 the latest island is used; otherwise the given panel is looked up.
		// For example trackID 1 with islandID 3 finds that panel, while trackID -1 with islandID 3
		// uses the latest one. A failed lookup gives null, and FocusOnIsland then logs and does
		// nothing.
		if (showCfg_.trackID == -1 || showCfg_.islandID == -1) {
			focusedIslandPanel = GetLatestIsland();
		} else if (showCfg_.islandID >= 0) {
			focusedIslandPanel = GetIslandPanel(showCfg_.trackID, showCfg_.islandID);
		}

		// Snaps the scroll with no animation; PutBoatsIntoPosition must run after curShowCfg is
		// set because it reads islandID from it.
		FocusOnIsland(focusedIslandPanel);
		PutBoatsIntoPosition();

		//Zoom in, in two different ways
		if (showCfg_.zoomType != ZoomType.NONE)
		{
			// The clouds are waited for again because the zoom should only start once the covering
			// animation has finished.
			if (LoadingClouds.Inst) {
				while(LoadingClouds.Inst.IsCloudClosing){
					yield return null;
				}
				LoadingClouds.Inst.waiting = false;
			}

			CoroutineHandle zoomingInCo = null;

            if (showCfg_.showWorldSelectorButton && WorldSelectorButtonController.Inst != null) {
                WorldSelectorButtonController.Inst.TryShow();
            }

			// START_GAME_ZOOM pulls in from farViewDist; EXIT_ISLAND_ZOOM starts at
			// islandClickZoomDist with an initial speed, reversing the zoom EnterIsland makes.
			if (showCfg_.zoomType == ZoomType.START_GAME_ZOOM) {
				zoomingInCo = UpdateMgr.Inst.StartSequence(DoZoomIn (farViewDist, defaultViewDist, zoomInTime, zoomSnapThreshold));
			}else if(showCfg_.zoomType == ZoomType.EXIT_ISLAND_ZOOM){
				zoomingInCo = UpdateMgr.Inst.StartSequence(DoZoomIn(islandClickZoomDist, defaultViewDist, islandClickZoomTime, islandClickZoomSnapThreshold, islandClickZoomOutStartVel));
			}

			while(zoomingInCo != null && !zoomingInCo.IsDone) {
				yield return null;
			}
		}
		else
		{
            if (showCfg_.showWorldSelectorButton && WorldSelectorButtonController.Inst != null) {
                WorldSelectorButtonController.Inst.TryShow();
            }

			// With no zoom, only z is set; x and y of the view are kept.
			if(mapViewObj == null) {
				TPL.Warn ("mapViewObj is null, possibly due to asset unloading", TPL.Topic.MAP);
			} else {
				RectTransform viewRectTrans = mapViewObj.GetComponent<RectTransform>();
				Vector3 viewCurPos = viewRectTrans.anchoredPosition3D;
				viewRectTrans.anchoredPosition3D = new Vector3(viewCurPos.x, viewCurPos.y, defaultViewDist);
			}
		}

		if (LoadingClouds.Inst) {
			LoadingClouds.Inst.waiting = false;
		}

		LeaderboardHudUINew.LoadAndCall(delegate (LeaderboardHudUINew inst) {
			inst.Show();
		});

		// IDLE is set before the tiki move and the HUD buttons, so a click waiting in
		// DoIslandClick can go ahead from here while the back button is still paused.
		state = WorldControllerState.IDLE;

		GoalSyncNamespace.Inst.DailyGoalCheck();
		CrossPromoMgr.Inst.CheckInstallations();

		if (showCfg_.updateTikiBoardPos)
		{
			while(!TikiBoardController.Inst) {
				yield return null;
			}
			CoroutineHandle moveTikiCo = TikiBoardController.Inst.MoveTiki(focusedIslandPanel);
			if(moveTikiCo != null) {
				yield return moveTikiCo;
			}
		}

		HardwareEventsUtils.ResumeBackBtn();

		// The daily bonus and DIPS trigger run only on cloud-animated shows, and DIPS only once
		// the inbox tutorial is done.
		if (showCfg_.needCloudLoadingAnimation)
		{
			DailyBonusNetwork.Inst.CheckDailyBonus(false, null);

			if (FlagInventory.Inst.InboxTutorialDone) {
				DIPSCfg.Inst.Trigger(DIPSTriggerType.WORLD_MAP_LOAD, string.Empty, string.Empty);
			}
		}

		LeaderboardHudUINew.LoadAndCall(delegate (LeaderboardHudUINew inst) {
			inst.OnTransitionEnd();
		});

		ChatManager.Inst.TryShow();
		ClubHudButtonController.Inst.TryShow();
		InboxHudButtonUIController.Inst.TryShow();
		FreeCoinsHUDController.Inst.TryShow();
		DCHudButtonUIController.Inst.TryShow();
		ShareAppHudButtonUICtrl.Inst.TryShow();
		NewUICompatibilityHelper.Inst.ShowExpertLevelButton(null);

		if (VIPMainController.Inst != null && VIPMainController.Inst.isVIPHudInitialized) {
			RalteroHud.Inst.ToggleVIPHud(true);
		}

		TripeaksAnalyticsV2.SendUIEvent("map", "show", worldType.ToString());

		// Cleared so that later PutBoatsIntoPosition calls fall back to the latest island.
		curShowCfg = null;
		didShowAtLeastOnce = true;
	}

	/// <summary>
	/// Unregisters itself while the dialog is open. Cancel re-registers it and clears the flag;
	/// confirm starts the QuitGame.Quit sequence.
	/// </summary>
	private void ExitGamePopup()
	{
		if (quitDialogShowing)
			return;
		
		HardwareEventsUtils.UnregisterBackBtnEvent("ExitGame", ExitGamePopup);
		
		quitDialogShowing = true;
		if (GenericDialog.Inst)
		{
			GenericDialog.Inst.Confirm(string.Empty,	
			                           "quit_msg", "quit_quit", "quit_cancel", 	
			                           (bool quit) => 	
			                           {	
				quitDialogShowing = false;	
				
				if (quit)	
				{	
					if (UpdateMgr.Inst)	
					{	
						UpdateMgr.Inst.StartSequence(QuitGame.Quit());	
					}	
				}	
				else	
				{	
					HardwareEventsUtils.RegisterBackBtnEvent("ExitGame", ExitGamePopup);	
				}
					});
		}
	}

	/// <summary>
	/// Sets z to fromDist_, then moves z toward toDist_ each frame with SmoothDamp, using time_ as
	/// the smoothing time and keeping x and y. It stops inside the snap threshold or when the rect
	/// is destroyed.
	/// </summary>
	private IEnumerator DoZoomIn(float fromDist_, float toDist_, float time_, float snapThreshold_, float startZoomVel_ = 0)
	{
		if(mapViewObj == null) {
			TPL.Warn ("mapViewObj is null, possibly due to asset unloading", TPL.Topic.MAP);
			yield break;
		}

		RectTransform viewRectTrans = mapViewObj.GetComponent<RectTransform>();
		
		Vector3 initialPos = viewRectTrans.anchoredPosition3D;
		viewRectTrans.anchoredPosition3D = new Vector3(initialPos.x, initialPos.y, fromDist_);

		// For example, start velocity -5 going from 60 to 240 becomes +5, and going from 240 to 60
		// it becomes -5; the default 0 starts at rest.
		float zoomVel = fromDist_ < toDist_ ? Mathf.Abs(startZoomVel_) : -Mathf.Abs(startZoomVel_);

		while (true)
		{
			if(viewRectTrans == null) {
				yield break;
			}
			Vector3 curPos = viewRectTrans.anchoredPosition3D;
			if(Mathf.Abs(curPos.z - toDist_) < snapThreshold_){
				yield break;
			}
			float nextDist = Mathf.SmoothDamp(curPos.z, toDist_, ref zoomVel, time_);
			viewRectTrans.anchoredPosition3D = new Vector3(curPos.x, curPos.y, nextDist);
			yield return null;
		}
	}

	/// <summary>
	/// The same panel, friends and content-width refresh that DoShow does, without focusing or
	/// zooming, for a map that is already visible.
	/// </summary>
	public void Refresh()
	{
		foreach (WorldMapIslandPanel c in islandPanels) {
			c.Refresh();
		}
		foreach (WorldMapBoatPanel c in boatPanels) {
			c.Refresh();
		}

		FetchFriendsProgress();

		contentRectTrans.sizeDelta = new Vector2(islandCfg.GetWorldMapContentSize((int)worldType), contentRectTrans.sizeDelta.y);
	}

	/// <summary>
	/// Only changes the state: clicks are refused and briefcases blocked, but the map stays visible
	/// until Hide.
	/// </summary>
	public void StartToHide()
	{
		state = WorldControllerState.HIDE_TRANSITION;
	}

	/// <summary>
	/// EnterIsland calls this with stopCo false, so the click sequence that is waiting on
	/// EnterIsland is left running.
	/// </summary>
	public void Hide(bool stopCo = true, bool unload = false)
	{
		state = WorldControllerState.HIDE;

		if (stopCo && islandClickCo != null) {
			UpdateMgr.Inst.StopSequence(islandClickCo);
			islandClickCo = null;
		}

		if (WorldSelectorButtonController.Inst != null) {
			WorldSelectorButtonController.Inst.Hide();
		}
		if (ClubPerkTributeMapUIController.Inst != null) {
			ClubPerkTributeMapUIController.Inst.HideAll();
		}

		if (mapViewObj != null) {
			mapViewObj.SetActive(false);
		}
		Input.multiTouchEnabled = true;
		HardwareEventsUtils.UnregisterBackBtnEvent("ExitGame", ExitGamePopup);
		
		// Unloads using the world type as the int key.
		if (unload) {
			PrefabInstance.UnloadInstance(this, (int)worldType);
		}
	}

	public CoroutineHandle ShowAndEnterLevel(ShowConfig showCfg_, int levelNum_)
	{
		return UpdateMgr.Inst.StartSequence(DoShowAndEnterLevel(showCfg_, levelNum_));
	}
	
	/// <summary>
	/// Shows the map and then looks up the island holding levelNum_ on showCfg_.trackID. If that
	/// island's unlock animation has not yet played, it updates the content width and enabled
	/// islands and plays the unlock on its panel. It then enters the island at that level.
	/// </summary>
	private IEnumerator DoShowAndEnterLevel(ShowConfig showCfg_, int levelNum_)
	{
		CoroutineHandle showCo = Show(showCfg_);
		if(showCo != null) {
			yield return showCo;
		}
		
		IslandManager.IslandInfo enterIslandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(showCfg_.trackID, levelNum_, true);
		
		if(!enterIslandInfo.IsUnlockedAnimationShowed) {
			foreach (WorldMapIslandPanel c in islandPanels) {
				if (c.IslandInfo == enterIslandInfo) {
					
					// Zero means the island brings no new content width.
					if(enterIslandInfo.newWorldMapScrollRectX != 0){
						islandCfg.SetWorldMapContentSize((int)TrackIDToWorldType(enterIslandInfo.trackID), enterIslandInfo.newWorldMapScrollRectX);
					}
					int[] islandIDs = islandCfg.GetEnabledIslandIDs(enterIslandInfo.trackID);
					// The enabled-ID array is one-based by island ID; for example island 4 is
					// written at index 3.
					islandIDs[enterIslandInfo.islandID - 1] = enterIslandInfo.islandID;
					
					CoroutineHandle unlockCo = c.UnlockForFirstTime();
					if(unlockCo != null) {
						yield return unlockCo;
					}
					break;
				}
			}
		}
		
		yield return UpdateMgr.Inst.StartSequence(EnterIsland(enterIslandInfo.islandID, showCfg_.trackID, levelNum_, showCfg_.needCloudLoadingAnimation));
	}

	/// <summary>
	/// Returns null without starting anything when the map is hidden or hiding, or when a briefcase
	/// or the pre-game screen is open. The sound plays before the briefcase check, so a blocked
	/// click still makes a sound.
	/// </summary>
	public CoroutineHandle OnIslandClick(int trackID_, int islandID_)
	{
		if (state == WorldControllerState.HIDE || state == WorldControllerState.HIDE_TRANSITION) {
			return null;
		}
		
		Jukebox.Inst.PlaySFX("SFX_ralteroOpenQuick", 1f);
		
		if (NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen() ||
		    (TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing())) {
			return null;
		}
		
		if (islandClickCo != null) {
			UpdateMgr.Inst.StopSequence(islandClickCo);
		}
		
		islandClickCo = UpdateMgr.Inst.StartSequence(DoIslandClick(trackID_, islandID_));
		
		return islandClickCo;
	}


	/// <summary>
	/// For a locked island the alert shows startLevelNum - 1; for example an island starting at
	/// level 31 shows 30.
	/// </summary>
	private IEnumerator DoIslandClick(int trackID_, int islandID_)
	{
		while (state != WorldControllerState.IDLE) {
			yield return null;
		}
		
		if (IslandManager.Inst.GetIslandInfo(trackID_, islandID_).IsUnlocked) {
			yield return UpdateMgr.Inst.StartSequence(EnterIsland(islandID_, trackID_));
		}else{
			IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(trackID_, islandID_);
			string msg = string.Format(Text.Inst[unlockIslandMsgKey], (islandInfo.startLevelNum - 1).ToString(), islandInfo.islandName);
			GenericDialog.Inst.Alert(unlockIslandTitleKey, msg, "OK");
		}
	}
	
	/// <summary>
	/// Tracks other than the three map tracks open a briefcase instead. Otherwise it disables map
	/// raycasts, moves the tiki and scroll together, zooms in under the clouds, and presents
	/// IslandController. On failure it reverts to the map.
	/// </summary>
	private IEnumerator EnterIsland(int islandID_, int trackID_ = 0, int levelNum_ = -1, bool needAnim = true)
	{
		if (trackID_ != PlayfieldDataDB.MAIN_TRACK_ID && trackID_ != PlayfieldDataDB.TIKISKIES_TRACK_ID && trackID_ != PlayfieldDataDB.TIKISEAS_TRACK_ID) {
			NewUICompatibilityHelper.Inst.OnClickBriefcase(trackID_);
			yield break;
		}

		if (mapViewObj != null && mapViewObj.GetComponent<BetterGraphicRaycaster>() != null) {
			mapViewObj.GetComponent<BetterGraphicRaycaster>().enabled = false;
		}
		
		LeaderboardHudUINew.LoadAndCall(delegate (LeaderboardHudUINew inst) {
			inst.OnTransitionBegin();
		});
		
		HardwareEventsUtils.PauseBackBtn();

		// Raises background loading priority to High on multi-core devices for the transition; it
		// is set back at the later check only if nothing else changed it in between.
		var oldPrio = Application.backgroundLoadingPriority;
		var newPrio = SystemInfo.processorCount <= 1 ? oldPrio : ThreadPriority.High;
		if(newPrio != oldPrio) {
			Application.backgroundLoadingPriority = newPrio;
		}

		WorldMapIslandPanel islandPanel = GetIslandPanel(trackID_, islandID_);
		
		// The progress tracker is shown only while waiting for TikiBoardController to exist.
		DownloadProgressTracker.Show();
		
		while(TikiBoardController.Inst == null) {
			yield return null;
		}
		DownloadProgressTracker.Hide();
		
		// The scroll animation and the tiki move start together, but only the tiki move is waited
		// for.
		CoroutineHandle moveTikiCo = TikiBoardController.Inst.MoveTiki(islandPanel);
		FocusOnIsland(islandPanel, true);

		if(moveTikiCo != null) {
			yield return moveTikiCo;
		}
		
		CoroutineHandle zoomingInCo = null;
		
		// The zoom-in is not waited for; the clouds cover it. The same handle variable is reused
		// by the zoom-out on the failure path.
		UpdateMgr.Inst.StartSequence(ref zoomingInCo, DoZoomIn (defaultViewDist, islandClickZoomDist, islandClickZoomTime, islandClickZoomSnapThreshold));
		
		//Show Loading Cloud Animation
		DownloadProgressTracker.Show();
		while(LoadingClouds.Inst == null) {
			yield return null;
		}

		LoadingClouds.Inst.StartLoading(true);
		DownloadProgressTracker.Hide();

		if(newPrio != oldPrio && Application.backgroundLoadingPriority == newPrio) {
			Application.backgroundLoadingPriority = oldPrio;
		}
		
		// Forces a collection while the clouds cover the screen, then yields a frame before
		// waiting for the clouds to close.
		System.GC.Collect();
		yield return null;
		
		while(LoadingClouds.Inst.IsCloudClosing)
		{
			yield return null;
		}

		HardwareEventsUtils.ResumeBackBtn();
		
		IslandController.ShowConfig islandShowCfg = new IslandController.ShowConfig();
		if (!needAnim) {
			islandShowCfg.needToShowBackButton = false;
		}
		islandShowCfg.delayForShowingTiki = 1.0f;
		islandShowCfg.withZoomingAnimation = true;
		islandShowCfg.trackId = trackID_;
		islandShowCfg.islandId = islandID_;
		// With a level, the island screen goes straight into that level and skips refreshing that
		// level's entry.
		if(levelNum_ != -1) { // so we can jump to the right level
			islandShowCfg.levelNum = levelNum_;
			islandShowCfg.notRefreshLevelNums = new int[]{levelNum_};
			islandShowCfg.enterLevel = true;
		}
		yield return ContextSwitch.PresentBaseUI<IslandController>(null, islandShowCfg);
		LoadingClouds.Inst.waiting = false;

		//When the island cannot be loaded, zoom back out but keep the world map.
		if(IslandController.CurrentController == null) {
			TPL.Warn ("EnterIsland() failed to load island " + islandID_ + ".", TPL.Topic.MAP);
			LeaderboardHudUINew.LoadAndCall(delegate (LeaderboardHudUINew inst) {
				inst.Show();
			});

			HardwareEventsUtils.ResumeBackBtn();
			if (mapViewObj != null) {
				if (mapViewObj.GetComponent<BetterGraphicRaycaster>() != null) {
					mapViewObj.GetComponent<BetterGraphicRaycaster>().enabled = true;
				}
				RectTransform viewRectTrans = mapViewObj.GetComponent<RectTransform> ();
				UpdateMgr.Inst.StartSequence (ref zoomingInCo, DoZoomIn (viewRectTrans.anchoredPosition3D.z, defaultViewDist, islandClickZoomTime, islandClickZoomSnapThreshold, islandClickZoomOutStartVel));
			}
			TriPeaks.Inst.ShowAssetDownloadErrorRestartDialog("error_cancel", "island" + islandID_);
			yield break;
		}

		if (WorldSelectorButtonController.Inst != null) {
			WorldSelectorButtonController.Inst.Hide();
		}
		// Hides without stopping islandClickCo.
		Hide(false);
	}

	/// <summary>
	/// When logged in through the Facebook SDK, requests friends' info and converts each friend's
	/// best track progress into one level number counted across tracks. For example, with 300 main
	/// and 200 sky levels, level 15 on the seas track becomes 515. Friends at level 0 are skipped.
	/// When logged out, the map is cleared and the panels refresh.
	/// </summary>
	private void FetchFriendsProgress(){
		if (FB.IsLoggedIn) {	
			UpdateMgr.Inst.StartSequence (ProfilePageNetwork.Inst.GetFriendsinfo(delegate(Dictionary<string, PlayerModel> playerInfoDict) {	
				// The callback can arrive after this component is destroyed; Unity's bool check on
				// the object catches that case.
				if(!this) {	
					return;	
				}	
				// An empty or null reply leaves the previous friendsByLevel in place.
				if(playerInfoDict == null || playerInfoDict.Count == 0) {	
					return;	
				}	
				
				Dictionary<int, List<string> > friendsByLevel = new Dictionary<int, List<string> >();	
				foreach(string friendsID in playerInfoDict.Keys) {	
					PlayerModel curPlayerData = playerInfoDict[friendsID];	
					PlayerModelLevelTrack[] trackDatas = curPlayerData.levelData;	
					
					PlayerModelLevelTrack highestTrack = PlayerData.GetHighestTrack(trackDatas, new List<int>{	
						PlayfieldDataDB.MAIN_TRACK_ID, 	
						PlayfieldDataDB.TIKISKIES_TRACK_ID, 	
						PlayfieldDataDB.TIKISEAS_TRACK_ID	
					});	
					
					int highestLevel = 0;	
					if(highestTrack != null) {	
						int trackID = highestTrack.trackId;	
						int levelInTrack = PlayerData.GetHighestLevel(highestTrack.unlocked);	
						if(trackID == PlayfieldDataDB.MAIN_TRACK_ID) {	
							highestLevel = levelInTrack;	
						} else if(trackID == PlayfieldDataDB.TIKISKIES_TRACK_ID) {	
							highestLevel = TripeaksGlobals.Inst.playfieldDataDB.GetTrackLevelCount(PlayfieldDataDB.MAIN_TRACK_ID) + levelInTrack;	
						} else if(trackID == PlayfieldDataDB.TIKISEAS_TRACK_ID) {	
							highestLevel = TripeaksGlobals.Inst.playfieldDataDB.GetTrackLevelCount(PlayfieldDataDB.MAIN_TRACK_ID) +	
								TripeaksGlobals.Inst.playfieldDataDB.GetTrackLevelCount(PlayfieldDataDB.TIKISKIES_TRACK_ID) +	
								levelInTrack;	
						}	
					}	
					
					if(highestLevel == 0) {	
						continue;	
					}	
					
					if(!friendsByLevel.ContainsKey(highestLevel)) {	
						friendsByLevel[highestLevel] = new List<string>{friendsID};	
					}else{	
						friendsByLevel[highestLevel].Add(friendsID);	
					}	
				}	
				
				IslandManager.Inst.friendsByLevel = friendsByLevel;	
				foreach (WorldMapIslandPanel islandPanel in islandPanels)	
				{	
					if (islandPanel != null)	
					{	
						islandPanel.RefreshFacebookFriends(null);	
					}	
				}	
			}));
		} else {
			IslandManager.Inst.friendsByLevel = null;
			foreach (WorldMapIslandPanel islandPanel in islandPanels)
			{
				if (islandPanel != null)
				{
					islandPanel.RefreshFacebookFriends(null);
				}
			}
		}
	}

	/// <summary>
	/// Uses the track of the first panel, so islandPanels must not be empty; returns null if no
	/// panel shows the latest island.
	/// </summary>
	private WorldMapIslandPanel GetLatestIsland()
	{
		int trackID = islandPanels[0].trackID;

		IslandManager.IslandInfo latestIslandInfo = IslandManager.Inst.GetLatestIslandInfo(trackID);
		foreach (WorldMapIslandPanel islandPanel in islandPanels) {
			if (islandPanel.IslandInfo == latestIslandInfo) {
				return islandPanel;
			}
		}

		return null;
	}

	private WorldMapIslandPanel GetIslandPanel(int trackID_, int islandID_)
	{
		foreach (WorldMapIslandPanel islandPanel in islandPanels) {
			if (islandPanel.islandID == islandID_ && islandPanel.trackID == trackID_) {
				return islandPanel;
			}
		}
		return null;
	}
	
	private CoroutineHandle FocusOnIsland(WorldMapIslandPanel islandPanel_)
	{
		return FocusOnIsland (islandPanel_, false);
	}

	/// <summary>
	/// Scrolls so the target panel sits where the first island would sit at the world's initial
	/// scroll. For example, panel x 1200, first panel x 200 and initial -100 give -1100. It returns
	/// a handle only when animated.
	/// </summary>
	private CoroutineHandle FocusOnIsland(WorldMapIslandPanel islandPanel_, bool withAnimation_)
	{
		if (islandPanel_ == null || mapViewObj == null || islandCfg == null) {
			TPL.Error("FocusOnIsland() Island Panel or mapViewObj or islandCfg is null.", TPL.Topic.MAP);
			return null;
		}

		WorldMapIslandPanel firstPanel = GetIslandPanel(islandPanel_.trackID, 1);
		Vector3 panelPos = islandPanel_.gameObject.GetComponent<RectTransform>().anchoredPosition3D;
		Vector3 firstPanelPos = Vector3.zero;

		if (firstPanel != null) {
			firstPanelPos = firstPanel.gameObject.GetComponent<RectTransform>().anchoredPosition3D;
		} else {
			TPL.Error("FocusOnIsland() firstPanel is null.", TPL.Topic.MAP);
			return null;
		}

		ScrollRect scrollRect = SceneHelper.GetComponentInChildrenIncludingDisabled<ScrollRect>(mapViewObj);
		if (scrollRect == null) {
			TPL.Error("FocusOnIsland() world map scroll view is missing...", TPL.Topic.MAP);
			return null;
		}

		float destination = -(panelPos.x) + firstPanelPos.x + islandCfg.GetWorldMapInitialScrollPosX((int)worldType);

		if(!withAnimation_){
			scrollRect.content.anchoredPosition = new Vector2(destination, scrollRect.content.anchoredPosition.y);
			return null;
		}else{
			return UpdateMgr.Inst.StartSequence(gameObject, DoMoveToPosition(destination), SequenceType.Normal, true, false);
		}
	}

	/// <summary>
	/// Smooth-damps content x with a 0.7 second smoothing time until it is within 5 units of the
	/// destination.
	/// </summary>
	private IEnumerator DoMoveToPosition(float destination_)
	{
		if(mapViewObj == null) {
			TPL.Warn ("mapViewObj is null, possibly due to asset unloading", TPL.Topic.MAP);
			yield break;
		}
		ScrollRect scrollRect = SceneHelper.GetComponentInChildrenIncludingDisabled<ScrollRect>(mapViewObj);
		if (scrollRect == null) {
			TPL.Error("world map scroll view is missing...");
			yield break;
		}
		float moveVel = 0.0f;
		while (Mathf.Abs (scrollRect.content.anchoredPosition.x - destination_) > 5.0f) {
			Vector2 nowPos = scrollRect.content.anchoredPosition;
			float newX = Mathf.SmoothDamp(nowPos.x, destination_, ref moveVel, 0.7f);
			scrollRect.content.anchoredPosition = new Vector2(newX, nowPos.y);
			yield return null;
		}
	}

	/// <summary>
	/// Takes the track from the first non-null panel, defaulting to the main track. It uses
	/// curShowCfg.islandID when set, otherwise the latest island. Islands 1 and 2 map to position 0
	/// and island 7 to position 3; track 0 island 10, when not in progress, uses the last position.
	/// </summary>
	private void PutBoatsIntoPosition()
	{
		int trackID = PlayfieldDataDB.MAIN_TRACK_ID;
		foreach (WorldMapIslandPanel islandPanel in islandPanels)
		{
			if (islandPanel != null)
			{
				trackID = islandPanel.trackID;
				break;
			}
		}

		IslandManager.IslandInfo latestIslandInfo = curShowCfg != null && curShowCfg.islandID != -1 ? IslandManager.Inst.GetIslandInfo(trackID, curShowCfg.islandID) : IslandManager.Inst.GetLatestIslandInfo(trackID);

		if (latestIslandInfo != null) {
			if(trackID == 0 && latestIslandInfo.islandID == 10 && !latestIslandInfo.IsInProgress) {
				boatsRectTran.anchoredPosition3D = boatPositions[boatPositions.Length-1];
			}else{
				boatsRectTran.anchoredPosition3D = boatPositions[(latestIslandInfo.islandID - 1) / 2];
			}
		} else {
			TPL.Warn("islandInfo is null!", TPL.Topic.MAP);
		}
	}

	/// <summary>
	/// convert from WorldType(TIKI_SKIES, TIKI_SEAS, CLASSIC) to PlayfieldDataDB's trackID(TIKISKIES_TRACK_ID, TIKISEAS_TRACK_ID, MAIN_TRACK_ID)
	/// </summary>
	/// <returns>The track ID.</returns>
	/// <param name="worldType">World type.</param>
	public static int WorldTypeToTrackID(WorldType worldType)
	{
		if (worldType == WorldType.TIKI_SKIES) {
			return PlayfieldDataDB.TIKISKIES_TRACK_ID;
		}else if (worldType == WorldType.TIKI_SEAS) {
			return PlayfieldDataDB.TIKISEAS_TRACK_ID;
		}else {
			return PlayfieldDataDB.MAIN_TRACK_ID;
		}
	}

	/// <summary>
	/// convert from PlayfieldDataDB's trackID(TIKISKIES_TRACK_ID, TIKISEAS_TRACK_ID, MAIN_TRACK_ID) to WorldType(TIKI_SKIES, TIKI_SEAS, CLASSIC)
	/// </summary>
	/// <returns>The world type.</returns>
	/// <param name="trackID">Track ID.</param>
	public static WorldType TrackIDToWorldType(int trackID)
	{
		if (trackID == PlayfieldDataDB.TIKISKIES_TRACK_ID) {
			return WorldType.TIKI_SKIES;
		}else if (trackID == PlayfieldDataDB.TIKISEAS_TRACK_ID) {
			return WorldType.TIKI_SEAS;
		}else {
			return WorldType.CLASSIC;
		}
	}
}
