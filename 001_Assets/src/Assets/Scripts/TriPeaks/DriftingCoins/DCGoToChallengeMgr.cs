/*
 * Sends the player from a quest to the place where it can be progressed. GoToChallenge logs an
 * analytics event and starts DoGoToChallenge as an UpdateMgr sequence. That coroutine waits for
 * LoadingClouds to exist and finish closing, then dismisses the quest screen the call came from.
 * For the joinClub-global goal with no cached club, it opens the club screen over the world map.
 * Otherwise it resolves the goal's latest available track and level to an island, loads that world
 * map hidden and presents the island at the level. Every path clears LoadingClouds.Inst.waiting
 * before the coroutine ends.
 */
using UnityEngine;
using Raltero.Core;
using Raltero.Api;

public class DCGoToChallengeMgr  {
    /// <summary>
    /// Lazily created on the first read of Inst. It is a plain class, so the static reference keeps
    /// the one instance for the rest of the run.
    /// </summary>
    private static DCGoToChallengeMgr inst;
    public static DCGoToChallengeMgr Inst {
        get {
            if ( inst == null ) {
                inst = new DCGoToChallengeMgr();
            }
            return inst;
        }
    }

    /// <summary>
    /// goalId keys both the synced goal, used here for analytics, and GoalDataDB, used inside the
    /// coroutine. The runtime type of fromContext decides which screen gets closed. When no synced
    /// goal exists, the analytics event is skipped but navigation still starts.
    /// </summary>
    public void GoToChallenge( string goalId, object fromContext ) {
        GoalSyncBaseData goal = GoalSyncNamespace.Inst.GetGoalForId( goalId );
        if( goal != null ) {
            // Analytics
            TripeaksAnalyticsV2.SendUIEvent( "quest", "go_to", goalId, goal.GetGuid( false ), string.Empty, goal.Current, goal.Target );
        }

        // Navigation runs as a sequence, so this method returns before any loading has happened.
        UpdateMgr.Inst.StartSequence( DoGoToChallenge( goalId, fromContext ), SequenceType.Normal, true );
    }

    private System.Collections.IEnumerator DoGoToChallenge( string goalId, object fromContext ) {
        while( ! LoadingClouds.Inst ) {
            yield return null;
        }

        // The screen swaps below happen only after the cloud closing animation ends.
        LoadingClouds.Inst.StartLoading( true );

        // Wait until cloud closing animation is done
        while( LoadingClouds.Inst.IsCloudClosing ) {
            yield return null;
        }

        // Force closing quest screen
        if( fromContext is DCTotemDisplayController && DCBaseUIController.Inst != null ) {
            // A totem display closes the quest base UI and a progress item hides the progress
            // dialog. Any other context leaves screens untouched.
            DCBaseUIController.Inst.GetReadyToExit();
        }
        else if( fromContext is DCProgressItemController && DCProgressUIController.Inst != null ) {
            DCProgressUIController.Inst.Hide();
        }

        // Check if joining clubs
        if( goalId == "joinClub-global" && 
           ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall() == null ) {
            // Go to club main screen
            if( ! ClubHudButtonController.Inst ) {
                // Without the club HUD button there is no route to the club screen, so the
                // sequence ends early after clearing the clouds' wait flag.
                TPL.Warn("DoGoToChallenge: ClubHudButtonController.Inst null");
                LoadingClouds.Inst.waiting = false;
                yield break;
            }

            // Load world map to prepare if not yet
            yield return LoadWorldMapAndShow();

            // Invoke click on club hud button to show club main screen
            ClubHudButtonController.Inst.OnClicked();
        }
        else {
            // Figure out specific island
            int challengeTrackId = 0;
            int challengeLevelNum = 1;
            // A goal that exists but is not a GoalDataExclusive also gives null here and aborts
            // like a missing goal.
            GoalDataExclusive goalBD = !GoalDataDB.Inst
                ? null
                    : ( GoalDataDB.Inst.GetGoalById( goalId ) as GoalDataExclusive );

            if( goalBD == null ) {
                TPL.Warn( !GoalDataDB.Inst
                         ? "DoGoToChallenge: GoalDataDB.Inst null"
                             : "DoGoToChallenge: GoalId " + goalId + " not found" );
                LoadingClouds.Inst.waiting = false;
                yield break;
            }

            // Fills in the track and level to send the player to, for example track 2 level 37.
            // That pair then picks the island containing that level.
            goalBD.GetLatestAvailableLevel( out challengeTrackId, out challengeLevelNum );

            IslandManager.IslandInfo islandInfo = !IslandManager.Inst
                ? null
                    : IslandManager.Inst.GetIslandInfoThroughLevelNum( challengeTrackId, challengeLevelNum, true );

            if( islandInfo == null ) {
                TPL.Warn( !IslandManager.Inst
                         ? "DoGoToChallenge: IslandManager.Inst null"
                             : "DoGoToChallenge: track " + challengeTrackId + " level " + challengeLevelNum + " not found" );
                LoadingClouds.Inst.waiting = false;
                yield break;
            }

            // Navigate directly to the correct island including world maps, then to the level
            yield return LoadWorldAndHide( islandInfo.trackID );
            yield return LoadIslandAtLevel( islandInfo, challengeLevelNum );
        }

        // Reached after either branch completes. The loop below then holds the sequence until
        // LoadingClouds stops animating.
        LoadingClouds.Inst.waiting = false;

        while( LoadingClouds.Inst.IsAnimating ) {
            yield return null;
        }
    }

    /// <summary>
    /// Acts only when there is an active world map that is not already showing. It waits on the
    /// Show handle until it is done, and a null handle means there is nothing to wait for.
    /// </summary>
    private System.Collections.IEnumerator LoadWorldMapAndShow() {
        WorldMapController worldMapCtrl = WorldMapSwitch.Inst.GetActiveWorldMapController();

        if( worldMapCtrl != null &&
           ! worldMapCtrl.IsShowing() ) {
            WorldMapController.ShowConfig worldShowCfg = new WorldMapController.ShowConfig();
            worldShowCfg.needCloudLoadingAnimation = false;
            CoroutineHandle worldMapCoro = null;
            worldMapCoro = worldMapCtrl.Show();
            if( worldMapCoro != null ) {
                while( ! worldMapCoro.IsDone ) {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Loads the world type mapped from trackId in its hidden state and waits for that to finish.
    /// It then hides every world map and the current island, so LoadIslandAtLevel presents onto a
    /// cleared stage.
    /// </summary>
    private System.Collections.IEnumerator LoadWorldAndHide( int trackId ) {
        // Pre-load world map
        CoroutineHandle worldMapCoro = null;
        worldMapCoro = WorldMapSwitch.Inst.LoadWorldMapAndHide( WorldMapController.TrackIDToWorldType( trackId ) );
        if( worldMapCoro != null ) {
            while( ! worldMapCoro.IsDone ) {
                yield return null;
            }
        }

        // Switch back to island
        WorldMapSwitch.Inst.HideAllWorldMap();

        // Hide multi-purpose island controller
        IslandController islandCtrl = IslandController.CurrentController;
        if( islandCtrl != null && islandCtrl.IsShowing() ) {
            islandCtrl.Hide();
        }
    }

    private System.Collections.IEnumerator LoadIslandAtLevel(
        IslandManager.IslandInfo islandInfo, int levelNum ) {
        // Targets the island by track, island id and level, with the zoom and tiki-drop
        // animations. The ContextSwitch result is yielded so the sequence continues only after it.
        IslandController.ShowConfig islandShowCfg = new IslandController.ShowConfig();
        islandShowCfg.withZoomingAnimation = true;
        islandShowCfg.alwaysShowTikiDropFromSky = true;
        islandShowCfg.levelNum = levelNum;
        islandShowCfg.trackId = islandInfo.trackID;
        islandShowCfg.islandId = islandInfo.islandID;
        yield return Ixviro.V1_1.ContextSwitch.PresentBaseUI<IslandController>(
            null, islandShowCfg );
    }
}
