/*
 * Leaderboard panel that adds the player's own score, name and rank to the base portrait and timer
 * display, and hides itself through uiEventStates when leaderboards are disabled. Awake and
 * OnDestroy call the base versions explicitly, then add or remove UpdateRank on the rank update
 * delegate, so server rank replies redraw the rank.
 */
using UnityEngine;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;

public class LeaderboardContainerUI : LeaderboardBaseUI
{
	public TextField myScore;
	public TextField myName;
	public TextField myRank;
	public EventStates uiEventStates;

	private LeaderboardEventStaticData prevEvent;

	/// <summary>
	/// Hides the base Awake rather than overriding it, so base.Awake must stay called here to keep
	/// the Facebook subscription.
	/// </summary>
	void Awake ()
	{
		base.Awake ();
		LeaderboardEventPlayerDB.Inst.onRankUpdate += UpdateRank;
	}
	void OnDestroy() {
		base.OnDestroy ();
		LeaderboardEventPlayerDB.Inst.onRankUpdate -= UpdateRank;
	}

	// Use this for initialization
	void Start ()
	{		
		base.Start ();
		UpdateLeaderboard ();
		InitRank ();
	}

	/// <summary>
	/// Refreshes currentEvent, then redraws score and rank only when it differs from prevEvent.
	/// </summary>
	public void UpdateContainerUIState (Dispatcher sender = null)
	{
		if(!LeaderboardEventStaticDB.Inst.leaderboardEnabled) {
			if(uiEventStates) {
				uiEventStates.ChangeStateTo ("hide");
			}
			return;
		}
		
		UpdateCurrentEvent ();

		if (prevEvent != currentEvent)
		{
			UpdateLeaderboard(sender);
		}
	}

	/// <summary>
	/// Without event player data, shows score 0 and rank "-".
	/// </summary>
	public void UpdateLeaderboard (Dispatcher sender = null)
	{
		LeaderboardEventPlayerData eventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData ();
		if (eventPlayerData == null) {
			myScore.DrawLocalizedText ("0");
			UpdateRank (0);
			return;
		}

		UpdateRank (eventPlayerData.rank);
		myScore.DrawLocalizedText (eventPlayerData.score.ToString ());
	}

	/// <summary>
	/// Points the ProfilePageHelper at the Facebook id when there is one, otherwise at the local
	/// user id. The name from player info is drawn first and replaced by playerData.playerName
	/// whenever PlayerData exists, which also runs the base portrait update.
	/// </summary>
	public override void UpdateFacebookInfo ()
	{
        // used for leaderboard OnClick
        LeaderboardPlayerInfo playerInfo = LeaderboardEventPlayerDB.Inst.GetPlayerInfo ();
        PlayerData playerData = PlayerData.GetPlayerData ();

        if (playerInfo != null) {
			// load name into text
			myName.DrawLocalizedText (playerInfo.name);
            if (!string.IsNullOrEmpty(playerInfo.facebookId)) {
                // hook up leaderboard entry onClick to profile page
                ProfilePageHelper clickHelper = GetComponent<ProfilePageHelper>();
				clickHelper.fbId = playerInfo.facebookId;
			} else if (playerData != null) {
				// for GUEST accounts
				ProfilePageHelper clickHelper = GetComponent<ProfilePageHelper>();
				clickHelper.uuid = playerData.userId;
			}
		}

		if (playerData != null) {
			myName.DrawLocalizedText (playerData.playerName);
			base.UpdateFacebookInfo ();
		}

	}

	public void InitRank () {
		LeaderboardEventPlayerData eventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData ();
		if (eventPlayerData != null) {
			UpdateRank (eventPlayerData.rank);
		}
	}

	/// <summary>
	/// Ranks below 1, such as the 0 used when no data exists, are shown as "-".
	/// </summary>
	public void UpdateRank (int rank)
	{
		if (rank < 1) {
			myRank.DrawLocalizedText ("-");
		} else {
			myRank.DrawLocalizedText(rank.ToString());
		}
	}

	public void OnHelpShow (Dispatcher sender)
	{
		TripeaksAnalyticsV2.SendUIEvent ("leaderboard", "leaderboard_main", "help", "show");
	}
}
