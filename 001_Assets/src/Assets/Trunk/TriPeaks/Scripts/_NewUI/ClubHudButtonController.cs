using UnityEngine;
using Ixviro.V1_1;

// The club button of the HUD: opens the club main screen once the player has reached the club level.
public class ClubHudButtonController : UIBaseController
{
	const string FEATURE_UNLOCKED_DIALOG_KEY = "club_feature_unlocked_dialog_shown";

	public static ClubHudButtonController Inst;

	// false when the player's club has to be fetched again (e.g. after a kick)
	[HideInInspector]
	public bool initialized;

	void Awake()
	{
		if (Inst != null)
		{
			Debug.LogError("Multiple instance of ClubHudButtonController ...");
			Destroy(gameObject);
			return;
		}
		Inst = this;
	}

	public bool EverShownFeatureUnlockedDialog
	{
		get { return PlayerPrefs.GetInt(FEATURE_UNLOCKED_DIALOG_KEY, 0) == 1; }
		set { PlayerPrefs.SetInt(FEATURE_UNLOCKED_DIALOG_KEY, value ? 1 : 0); }
	}

	public CoroutineHandle TryShow()
	{
		if (!ClubsCfg.Inst.CLUB_FEATURE_ON || panel.activeInHierarchy)
		{
			return null;
		}
		if (NewUICompatibilityHelper.Inst.IsShowingAnnouncement || NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen()
			|| NewUICompatibilityHelper.Inst.IsPregameScreenOpen())
		{
			return null;
		}
		if (!initialized)
		{
			initialized = true;
			ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, null, true);
		}
		if (TriPeaks.Inst.IsMapShowing())
		{
			return WaitShow();
		}
		return null;
	}

	// true when the player may use clubs: the club level is reached (or the player is in a club already)
	public bool CheckClubLevelLimit()
	{
		IslandManager.IslandInfo maxLevelInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
		return maxLevelInfo.CurrentLevelNum >= ClubsCfg.Inst.levelRequiredToHaveClubFeature
			|| ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall() != null;
	}

	public CoroutineHandle ShowClubLevelLimitDialog()
	{
		return GenericDialog.Inst.Alert(Text.Inst.TranslateIfContains(ClubsText.CLUB_HOUSE_LEVEL_REQ_TITLE),
			string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_HOUSE_LEVEL_REQ_MSG), ClubsCfg.Inst.levelRequiredToHaveClubFeature - 1));
	}

	public CoroutineHandle OnClicked()
	{
		TripeaksAnalyticsV2.SendUIEvent("clubs_hud", "clicked");
		if (!CheckClubLevelLimit())
		{
			return ShowClubLevelLimitDialog();
		}
		// a player without a club gets the club entry (recommended club, search, create); a member, the club's island
		ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (club, error) =>
		{
			if (error != null && error.code == GAENetworkError.NOT_FOUND)
			{
				ClubEntryController.LoadAndCall((ClubEntryController inst) => { inst.Show(); });
			}
			else if (error != null)
			{
				GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
			}
			else
			{
				UpdateMgr.Inst.StartSequence(ClubMainScreenController.DoLoadAndCall(inst => inst.WaitShow(new ClubMainScreenController.ShowCfg())));
			}
		});
		return null;
	}
}
