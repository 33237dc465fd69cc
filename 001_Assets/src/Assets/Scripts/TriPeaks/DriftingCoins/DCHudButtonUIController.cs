/*
 * Drives the HUD button that opens the daily quest screen. TryShow decides whether the button may
 * appear, a click opens the quest base UI, and a "!" badge is toggled on each heartbeat and after
 * showing. The badge appears when any active goal is complete, any timed goal is expired or has no
 * active timer, or the button has never been clicked. The clicked flag and the unlock-dialog flag
 * persist in PlayerPrefs, the latter keyed per user id.
 */
using UnityEngine;
using Raltero.Core;
using Raltero.Api;

public class DCHudButtonUIController : Ixviro.V1_1.UIBaseController {
    public static DCHudButtonUIController Inst; // singleton

    // tooltip part
    public UnityEngine.GameObject badgeObj ; 
    public UnityEngine.UI.Text badgeTextUI;
    public bool clickEnabled = true;

    /// <summary>
    /// Stored once per device rather than per user, unlike EverShownUnlockDialog. An unset key
    /// reads as 0, so a fresh install reports false.
    /// </summary>
    public bool EverClicked{
        set{
            PlayerPrefs.SetInt( "DCHudButtonClicked", value ? 1 : 0 );
        }
        get{
            return PlayerPrefs.GetInt( "DCHudButtonClicked" ) != 0;
        }
    }

    public bool EverShownUnlockDialog{
        set{
            PlayerPrefs.SetInt( PlayerData.GetPlayerData().userId + "EverShownUnlockDialog", value ? 1 : 0 );
        }
        get{
            return PlayerPrefs.GetInt( PlayerData.GetPlayerData().userId + "EverShownUnlockDialog", 0 ) != 0;
        }
    }

    /// <summary>
    /// The first instance wins, and any later duplicate destroys its whole GameObject.
    /// </summary>
    void Awake() {
        if (Inst != null) {
            Debug.LogError("Multiple instance of InboxHudButtonUIController ...");
            Destroy(this.gameObject);
            return;
        }
        Inst = this;
    }

    /// <summary>
    /// Returns null when quests are disabled, an announcement, leaderboard or pregame screen is
    /// open, or the feature level is not reached. Otherwise it shows via WaitShow only while the
    /// map or the club screen is up.
    /// </summary>
    public CoroutineHandle TryShow() {
        if ( ! GoalDataDB.Inst.DAILY_QUESTS_ENABLED  ||
             NewUICompatibilityHelper.Inst.IsShowingAnnouncement ||
             NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen() ||
             NewUICompatibilityHelper.Inst.IsPregameScreenOpen() ) {
            return null;
        }

        if (GoalDataDB.Inst.FeatureLevelRequirementMet() == false) {
            return null;
        }

        // avoid show when visiting player.
        // use IsMapShowing() instead of WorldMapController.instance. The later is null most likely.
        if( TriPeaks.Inst.IsMapShowing() ||
            ClubMainScreenController.IsShowing ) {
            return WaitShow();
        }
        return null;
    }
    
    public void OnClickDCHudButton() {
        OnClickDCHudButtonWithOption( false );
    }

    /// <summary>
    /// ignoreClickable bypasses clickEnabled. The show lambda is cached in a static field, so every
    /// click reuses one delegate. EverClicked is set right away, which removes the never-clicked
    /// reason for the badge.
    /// </summary>
    public void OnClickDCHudButtonWithOption( bool ignoreClickable ) {
        if( clickEnabled || ignoreClickable ) {
            // Analytics
            TripeaksAnalyticsV2.SendUIEvent( "quest", "hud_btn_clicked" );

            if( delShowMainScreen == null ) {
                delShowMainScreen = ( DCBaseUIController inst ) => inst.TryShow();
            }
            DCBaseUIController.LoadAndCall( delShowMainScreen );
            EverClicked = true;
        }
    }

    private static Delegates.Action<DCBaseUIController> delShowMainScreen;

    public void OnHeartBeat(int limit = 100)
    {
        UpdateBadge();
    }
    
    protected override void OnDidFinishShow() {
        base.OnDidFinishShow();
        UpdateBadge();
    }
    
    public void UpdateBadge() {
        bool show = false;
        var m_activeGoals = GoalSyncNamespace.Inst.GetActiveGoals();
        badgeTextUI.text = "!"; //we dont need to show number if you want show number you can comment that line

        bool foundAction = false;

        // The loop stops at the first goal needing attention. For example, with goals [running
        // timed, complete], the badge is decided at index 1.
        for ( int i = 0; i < m_activeGoals.Count; i++ ) {
            if (m_activeGoals[i].IsComplete()) {
                foundAction = true;
                break;
            } else if (m_activeGoals[i] is GoalTimedSyncData) {
                GoalTimedSyncData tm = (GoalTimedSyncData)m_activeGoals[i];
                if (tm.IsExpired() || !tm.IsTimerActive()) {
                    foundAction = true;
                    break;
                }
            }
        }

        //We need show a badge 
        if (foundAction || EverClicked == false) {
            show = true;
        }

        // The badge also shows for a player who has never clicked, even with no goal needing
        // action.
        badgeObj.SetActive(show);
    }

    public bool IsShowing() {
        return panel.activeInHierarchy;
    }
}
