/*
 * Controls the island screen's back button, a single static instance that returns the player to
 * the world map. TryShow displays it only when no briefcase, pre-game, leaderboard, announcement
 * or club screen is open. Exiting hides the button and tells the current island to exit. It then
 * shows the world map zoomed out from that island, loading the map first if none is active.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_1;

public class IslandBackButtonController : UIBaseController 
{

	public static IslandBackButtonController Inst;

    public GameObject notifyBadgeGO; 

	void Awake()
	{
		// The first instance wins; later ones only log a warning and leave Inst unchanged.
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			Debug.LogWarning("There is already an instance of IslandBackButtonController!");
		}
	}

	void OnDestroy() 
	{
		// Inst is cleared only if it points here, so destroying a duplicate doesn't unset the live
		// instance.
		if (Inst == this) 
		{
			Inst = null;
		}
	}

    public bool CanShow {
        get {
            if (NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen()) {
                return false;
            }

            if (TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing()) {
                return false;
            }

            if ( NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen() ||
                 NewUICompatibilityHelper.Inst.IsShowingAnnouncement ||
                 ClubMainScreenController.IsShowing ) {
                return false;
            }

            return true;
        }
    }

    protected override void OnDidStartShow() {
        base.OnDidStartShow();

        // The badge is updated only when the world selector button exists and can show, and it
        // stays visible until that selector has ever been clicked. Otherwise it keeps its last
        // state.
        if (WorldSelectorButtonController.Inst && WorldSelectorButtonController.Inst.CanShow){
            bool hasClicked = WorldSelectorButtonController.Inst.EverClicked;
            notifyBadgeGO.SetActive(!hasClicked);
        }
    }

    public void TryShow() {
        if (CanShow) {
            Show();
        }
    }

    public void ExitToWorldMap() {
        DoExitToWorldMap();
    }

	public CoroutineHandle DoExitToWorldMap()
	{
        this.Hide();

		if (IslandController.CurrentController != null)
		{
			int newWorldIndex = IslandController.CurrentController.islandID;
			int newTrackId = IslandController.CurrentController.trackID;

			WorldMapController.ShowConfig showCfg = new WorldMapController.ShowConfig();
			showCfg.trackID = newTrackId;
			showCfg.islandID = newWorldIndex;
            showCfg.zoomType = WorldMapController.ZoomType.EXIT_ISLAND_ZOOM;

			WorldMapController worldMap = WorldMapSwitch.Inst.GetActiveWorldMapController ();
			if(worldMap)
            {
                IslandController.CurrentController.ExitToWorldMap(true);
				return worldMap.Show(showCfg);
			}
			else
			{
				return CoroutineHelper.StartCoroutine(LoadAndShowWorldMap(showCfg));
			}
		}

        // Returns null when no island is current, although the button has already been hidden.
        return null; 
	}

	static IEnumerator LoadAndShowWorldMap(WorldMapController.ShowConfig showCfg)
	{
        IslandController.CurrentController.ExitToWorldMap(true);
        WorldMapController.WorldType worldType = WorldMapController.TrackIDToWorldType(showCfg.trackID);
        bool failed = false;
        // The failure callback sets failed, so the wait loop below stops instead of polling every
        // frame for a map that will never appear.
        WorldMapSwitch.Inst.InstantiateWorldMapIfNeeded(worldType, () => { failed = true; });
        while (!failed && WorldMapSwitch.Inst.GetWorldMapController(worldType) == null)
        {
            yield return null;
        }
        if (!failed)
        {
            yield return WorldMapSwitch.Inst.GetWorldMapController(worldType).Show(showCfg);
        }
	}
}
