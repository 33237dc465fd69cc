using Raltero.Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI Controller for world selector
/// </summary>
public class WorldSelectorController : Ixviro.V1_1.UIBaseController
{
	#region public fields
	public int fromTrackId;
	public int fromIslandId = 2;
	public ScrollRect scrollRect;
	public RectTransform contentRect;
	public WorldSelectorPanel[] worldSelectorPanels;
	#endregion // public fields

	#region singleton pattern
	public static WorldSelectorController Inst;
	#endregion // singleton pattern
	
	#region loading from prefab
	
	public static void LoadAndCall(Delegates.Action<WorldSelectorController> action, bool callOnFailure = false, bool activityIndicator = true) 
	{
		Ixviro.V1_1.PrefabInstance.UseType<WorldSelectorController>(
			() => Inst, 
			() => action(Inst),
			callOnFailure, 
			activityIndicator);
	}
	#endregion // loading from prefab
	
	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		
		GetComponent<Canvas>().worldCamera = Camera.main;

	}

	private void onDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}
	
	/// <summary>
	/// whether WorldSelectorController is now active and showing
	/// </summary>
	public static bool IsShowing
	{
		get
		{
			if (Inst == null)
			{
				return false;
			}
			return Inst.panel.activeSelf;
		}
	}

	/// <summary>
	/// cache the current island stats to go back to in case the player quits world selection instead of changing world
	/// </summary>
	public void CacheFromIsland()
	{
		if(TikiBoardController.Inst != null && TikiBoardController.Inst.curIslandPanel != null)
		{
			fromTrackId = TikiBoardController.Inst.curIslandPanel.trackID;
			fromIslandId = TikiBoardController.Inst.curIslandPanel.islandID;
		}
		else if(IslandController.CurrentController != null)
		{
			fromTrackId = IslandController.CurrentController.trackID;
			fromIslandId = IslandController.CurrentController.islandID;
		}
	}

	/// <summary>
	/// Return to the world that was cahced from
	/// </summary>
	public void OnExitButtonClicked()
	{
		WorldMapController.ShowConfig config = new WorldMapController.ShowConfig();
		config.trackID = fromTrackId;
		config.islandID = fromIslandId; 
		config.zoomType = WorldMapController.ZoomType.START_GAME_ZOOM;
		WorldMapSwitch.Inst.GetActiveWorldMapController().Show(config);

		WaitHide();
		
	}

	/// <summary>
	/// Refresh (reload) the frame
	/// </summary>
	public void Refresh()
	{
		for(int i = 0; i < worldSelectorPanels.Length; ++i)
		{
			var panel = worldSelectorPanels[i];
			if (panel != null)
			{
				panel.Refresh();
				
				// downscroll this one so its in view the next time this panel is shown
				if (fromTrackId == panel.trackId)
				{
					CenterOn(panel);
				}
			}
		}
	}
	
	#region overrides from UIBaseController
	
	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();
		
		Refresh();
		
		// don't pick up any back button events unless/until this Controller is closed
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnDidFinishShow()
	{
		base.OnDidFinishShow();
		
		TripeaksAnalyticsV2.SendUIEvent("world_selector", "show");
		
		HardwareEventsUtils.ResumeBackBtn();
		HardwareEventsUtils.RegisterBackBtnEvent("WorldToWorldSelector", OnExitButtonClicked);
	}
	
	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();

		WorldSelectorButtonController.Inst.TryShow();
		
		HardwareEventsUtils.UnregisterBackBtnEvent("WorldToWorldSelector", OnExitButtonClicked);
	}

	#endregion // overrides from UIBaseController

	#region private methods
	/// <summary>
	/// Move the scrollview to show the given panel centered
	/// </summary>
	private void CenterOn(WorldSelectorPanel panel)
	{
		if (scrollRect == null || contentRect == null || panel == null)
		{
			return;
		}
		
		RectTransform rt = panel.transform.GetComponent<RectTransform>();
		
		if (rt == null)
		{
			return;
		}
		
		contentRect.SetLocalPositionX(-rt.localPosition.x);
	}
	
	#endregion // private methods
}
