/*
 * Keeps the player's leaderboard state in memory and persists it as JSON in PlayerPrefs, reporting
 * score changes and fetching ranks through LeaderboardNetwork. The lazy Inst getter creates the
 * single instance, loads saved data and relays Facebook logins to onFacebookInfoUpdate.
 * ReportPlayerProgress raises scores after each game and announces new ranks through onRankUpdate;
 * GiveRewards runs a coroutine that first pays any pending coins, then claims the reward of a
 * finished event. Load and Save are static and act on the shared instance.
 */
using System;
using LitJson;
using UnityEngine;
using Facebook.Unity;
using System.Collections;

public class LeaderboardEventPlayerDB
{
	private static readonly string LEADERBOARD_SAVED_DATA_PP_KEY = "TripeaksLeaderboardSavedData";

	private static LeaderboardEventPlayerDB inst = null;

	public event System.Action onFacebookInfoUpdate;
	/// <summary>
	/// Invoked with the event player's rank after a score update reaches the server;
	/// LeaderboardContainerUI subscribes to it to redraw its rank.
	/// </summary>
	public Delegates.Action<int> onRankUpdate;

	/// <summary>
	/// Set by DoGiveRewards so that ApplyPendingReward can tag the coin change with that event's
	/// id, rank and score.
	/// </summary>
	private LeaderboardEventPlayerData eventPlayerDataForReward;
	public LeaderboardSavedData savedData;

	public static LeaderboardEventPlayerDB Inst {
		get {
			// inst is assigned before Load because Load writes inst.savedData; the Facebook
			// handler is added only once, when the instance is created.
			if (inst == null) {
				inst = new LeaderboardEventPlayerDB ();
				Load ();
				FacebookLogin.onFacebookLogin += () => {
					if (inst.onFacebookInfoUpdate != null) {
						inst.onFacebookInfoUpdate ();
					}
				};
			}

			return inst;
		}
	}

	/// <summary>
	/// Credits savedData.pendingTokenReward coins, with empty or zero analytics fields when no
	/// reward event was recorded, then zeroes the pending amount and saves so the coins are not
	/// credited again after a restart.
	/// </summary>
	public void ApplyPendingReward ()
	{
		int pendingTokenReward = savedData.pendingTokenReward;
		string evtId = string.Empty;
		int evtRank = 0;
		long evtScore = 0;
		if(eventPlayerDataForReward != null) {
			evtId = eventPlayerDataForReward.eventId;
			evtRank = eventPlayerDataForReward.rank;
			evtScore = eventPlayerDataForReward.score;
		}
		PlayerData.GetPlayerData().ChangeCoins(pendingTokenReward, new PlayerData.TokenAdjustInfo("leaderboard_reward", evtId, evtRank.ToString(), evtScore.ToString()));
		savedData.pendingTokenReward = 0;
		Save ();
	}

	public void GiveRewards ()
	{
		UpdateMgr.Inst.StartSequence ( null, DoGiveRewards());
	}

	/// <summary>
	/// Waits for time sync, then pays any pending coins through an alert whose callback applies
	/// them. Next it looks up a rewardable event; if one exists it asks the server for the player's
	/// latest rank, stores it, calls GiveReward and, on success, shows the reward screen and saves.
	/// Failures to fetch the player or to build a reward are only logged.
	/// </summary>
	IEnumerator DoGiveRewards ()
	{
		yield return CurrentTime.Inst.WaitForSync ();

		int pendingTokenReward = LeaderboardEventPlayerDB.Inst.savedData.pendingTokenReward;
		if (pendingTokenReward > 0)
		{
			yield return GenericDialog.Inst.Alert ("Leaderboard Reward", "You got [[tok]]" + pendingTokenReward +" coins" , "OK", () => {
				LeaderboardEventPlayerDB.Inst.ApplyPendingReward();
			});
		}

		LeaderboardEventPlayerData eventPlayerData = savedData.GetRewardableEventPlayerData (true);
		if (eventPlayerData == null) {
			// No reward for this user.
			yield break;
		}

		eventPlayerDataForReward = eventPlayerData;

		// send network request to get my latest rank
		LeaderboardNetwork.GetMyPlayer (eventPlayerData, delegate(LeaderboardServerPlayer me) {
			if (me != null) {
				eventPlayerData.rank = me.rank;

				LeaderboardRewardData rewardData = eventPlayerData.GiveReward ();
				if (rewardData == null) {
					Debug.LogWarning ("cannot apply leaderboard event reward for eventId: " + eventPlayerData.eventId);
				} else {
					
					LeaderboardRewardUI.Inst.ShowReward (eventPlayerData.rank, rewardData.rewardAmount);
					Save ();
				}

			} else {
				Debug.LogWarning ("failed to get leaderboard player info before giving reward");
			}
		});
	}

	/// <summary>
	/// Builds or refreshes the stored player info from PlayerData whenever both PlayerData and
	/// ProfilePageData exist, raising version to at least 1. The name falls back to the Facebook
	/// first name when logged in and the current name is empty or the default guest name; otherwise
	/// an empty name becomes the default guest name. A custom name is kept in both cases.
	/// </summary>
	public LeaderboardPlayerInfo GetPlayerInfo ()
	{
		if (savedData.playerInfo == null) {
			savedData.playerInfo = new LeaderboardPlayerInfo ();
		}

		if (savedData.playerInfo.version < 1) {
			savedData.playerInfo.version = 1;
		}

		ProfilePageData profilePageData = ProfilePageData.Inst;
		PlayerData playerData = PlayerData.GetPlayerData ();

		if (playerData != null && profilePageData != null) {
			savedData.playerInfo.name = playerData.playerName;
			savedData.playerInfo.picId = playerData.picId;
			savedData.playerInfo.facebookId = playerData.facebookId;
			
			if (FB.IsLoggedIn && FacebookLogin.me != null && !string.IsNullOrEmpty (FacebookLogin.me.firstName)) {
				if (string.IsNullOrEmpty (savedData.playerInfo.name) || savedData.playerInfo.name == profilePageData.defaultGuestName) {
					savedData.playerInfo.name = FacebookLogin.me.firstName;
				}
			} else if (string.IsNullOrEmpty (savedData.playerInfo.name)) {
				savedData.playerInfo.name = profilePageData.defaultGuestName;
			}
		}

		return savedData.playerInfo;
	}

	public LeaderboardEventPlayerData GetOrCreateCurrentEventPlayerData ()
	{
		if (savedData == null) {
			TPL.Warn ("Unexpected Error: LeaderboardEventPlayerData.savedData is null.", TPL.Topic.LOCALDATA);
			return null;
		}

		LeaderboardEventPlayerData eventPlayerData = savedData.GetOrCreateCurrentEventPlayerData ();

		return eventPlayerData;
	}

	/// <summary>
	/// Adds to the event score by score type: NUM_TOKENS_EARNED adds tokensWon (250 tokens adds
	/// 250), NUM_WINS adds 1 only for a win, STARS adds the count of newly earned red stars; score
	/// and scoreDelta always change together. On a change, data is saved before the network call
	/// and again after a successful reply, and the method returns true; otherwise it returns false
	/// and nothing is sent.
	/// </summary>
	public bool ReportPlayerProgress (int trackId, int level, bool wonGame, long tokensWon, bool completedStar, bool timerStar, bool streakStar)
	{
		LeaderboardEventPlayerData eventPlayerData = Inst.GetOrCreateCurrentEventPlayerData ();
		if (eventPlayerData == null) {
			return false;
		}

		LeaderboardEventStaticData studEventData = eventPlayerData.GetEventData ();

		if (studEventData == null) {
			Debug.LogWarning ("ReportPlayerProgress: missing leaderboard event: " + eventPlayerData.eventId);
			return false;
		}

		bool updateScore = false;
		if (studEventData.scoreType == LeaderboardEventStaticData.LeaderboardEventScoreType.NUM_TOKENS_EARNED) {
			eventPlayerData.score += tokensWon;
			eventPlayerData.scoreDelta += tokensWon;
			updateScore = true;
		} else if (studEventData.scoreType == LeaderboardEventStaticData.LeaderboardEventScoreType.NUM_WINS) {
			if (wonGame) {
				eventPlayerData.score++;
				eventPlayerData.scoreDelta++;
				updateScore = true;
			}
		} else if (studEventData.scoreType == LeaderboardEventStaticData.LeaderboardEventScoreType.STARS) {
			int starUpdateCount = eventPlayerData.UpdateRedStars (trackId, level, completedStar, timerStar, streakStar);
			if (starUpdateCount > 0) {
				eventPlayerData.score+=starUpdateCount;
				eventPlayerData.scoreDelta+=starUpdateCount;
				updateScore = true;
				TripeaksAnalyticsV2.SendUIEvent("leaderboard", "red_stars_gained", eventPlayerData.eventId, string.Empty, string.Empty, starUpdateCount, eventPlayerData.rank);
			}
		}

		if (updateScore) {
			Save ();

			// send network request
			LeaderboardNetwork.UpdateScore (studEventData.eventId, eventPlayerData, delegate (LeaderboardServerPlayer serverPlayer) {
				if (serverPlayer != null) {
					if (onRankUpdate != null) {
						onRankUpdate (eventPlayerData.rank);
					}

					Save ();
				}
			});
		}

		return updateScore;
	}

	/// <summary>
	/// A missing or unparsable saved string gives fresh empty data; parse errors are logged
	/// together with the raw string.
	/// </summary>
	public static void Load ()
	{
		string savedDataString = PlayerPrefs.GetString (LEADERBOARD_SAVED_DATA_PP_KEY);

		if (!string.IsNullOrEmpty (savedDataString)) {
			LeaderboardSavedData newSavedData = null;

			try {
				newSavedData = JsonMapper.ToObject<LeaderboardSavedData> (savedDataString);
				inst.savedData = newSavedData;
			} catch (Exception e) {
				Debug.LogError (e.ToString () + " " + savedDataString);
				inst.savedData = new LeaderboardSavedData ();
			}
		}
		else {
			inst.savedData = new LeaderboardSavedData ();
		}
	}

	public static void Save ()
	{
		string savedDataString = JsonMapper.ToJson (inst.savedData);
		PlayerPrefs.SetString (LEADERBOARD_SAVED_DATA_PP_KEY, savedDataString);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Going through Inst creates and loads the instance first if needed, then replaces its data
	/// with an empty set after the key is removed.
	/// </summary>
	public static void ClearData ()
	{
		PlayerPrefs.DeleteKey (LEADERBOARD_SAVED_DATA_PP_KEY);
		PlayerPrefs.Save ();
		Inst.savedData = new LeaderboardSavedData ();
	}
}
