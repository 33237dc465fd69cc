/*
 * Fetches player profiles from the game server by Facebook id or by player uuid, and keeps them in
 * a static dictionary that every instance shares so repeat lookups skip the network. Callers run
 * GetFriendsinfo or GetInfoByPlayerId as coroutines and get results through a callback. That
 * callback can fire at once from the cache or later from a network reply. Both entry points first
 * ask IsStale, which drops the whole cache once ten minutes have passed since the last reset.
 * Friend lookups go through Request, which turns every failed reply into a null callback, and
 * through HandlePlayerInfo, which merges the returned models into the cache.
 */
using Raltero;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

public class ProfilePageNetwork
{

	/// <summary>
	/// Created lazily by the Inst getter; the setter can replace or clear it.
	/// </summary>
	private static ProfilePageNetwork inst;

	/// <summary>
	/// Set only when a whole-friends-list request returns at least one model, which lets a later
	/// call without an id answer straight from the cache.
	/// </summary>
	private bool allInfoRetrieved;

	/// <summary>
	/// Keys are Facebook ids on the friend path but player uuids in GetInfoByPlayerId, so both
	/// kinds of key share this one map.
	/// </summary>
	private static Dictionary<string, PlayerModel> _playerInfo;

	public static ProfilePageNetwork Inst
	{
		get
		{
			if (ProfilePageNetwork.inst == null)
			{
				ProfilePageNetwork.inst = new ProfilePageNetwork();
			}
			return ProfilePageNetwork.inst;
		}
		set
		{
			ProfilePageNetwork.inst = value;
		}
	}

	public ProfilePageNetwork()
	{
	}

	[DebuggerHidden]
	public IEnumerator GetFriendsinfo(Delegates.Action<Dictionary<string, PlayerModel>> handle, string fbId = null, bool forceRefresh = false)
	{
		if (handle == null)
		{
			yield break;
		}
		// IsStale runs first, so its timer restarts even when there is no cache to clear.
		if (this.IsStale() && ProfilePageNetwork._playerInfo != null)
		{
			ProfilePageNetwork._playerInfo.Clear();
			ProfilePageNetwork._playerInfo = null;
			this.allInfoRetrieved = false;
		}
		if (string.IsNullOrEmpty(fbId))
		{
			if (ProfilePageNetwork._playerInfo != null && this.allInfoRetrieved && !forceRefresh)
			{
				handle(ProfilePageNetwork._playerInfo);
			}
			else if (FB.IsLoggedIn)
			{
				// Each friend entry is cast to a dictionary and read by its "id" key, so an entry
				// of another shape, or one without that key, throws here.
				FacebookUtil.Inst.GetInGameFriends((List<object> friends) => {
					List<string> friendIds = new List<string>();
					if (friends != null)
					{
						foreach (object friend in friends)
						{
							Dictionary<string, object> friendData = (Dictionary<string, object>)friend;
							friendIds.Add(friendData["id"].ToString());
						}
					}
					if (friendIds.Count > 0)
					{
						this.Request(this.GetRequestUrl(friendIds.ToArray()), null, (PlayerModel[] playerModels) => {
							// Set before HandlePlayerInfo runs, so that handler sees the cache
							// marked complete.
							this.allInfoRetrieved = playerModels != null && playerModels.Length > 0;
							this.HandlePlayerInfo(playerModels, handle);
						}, this.GetSignature(friendIds.ToArray()));
					}
					else
					{
						handle(null);
					}
				});
			}
			else
			{
				handle(null);
			}
		}
		else if (ProfilePageNetwork._playerInfo != null && ProfilePageNetwork._playerInfo.ContainsKey(fbId) && !forceRefresh)
		{
			handle(ProfilePageNetwork._playerInfo);
		}
		else
		{
			string[] fbIds = new string[] { fbId };
			this.Request(this.GetRequestUrl(fbIds), null, (PlayerModel[] playerModels) => this.HandlePlayerInfo(playerModels, handle), this.GetSignature(fbIds));
		}
	}

	private void HandlePlayerInfo(PlayerModel[] playerModels, Delegates.Action<Dictionary<string, PlayerModel>> handle)
	{
		// An empty or null result leaves the cache untouched and passes null to the caller.
		if (playerModels == null || playerModels.Length == 0)
		{
			TPL.Warn("Error getting friend info", TPL.Topic.PROFILE_PAGE, false, null);
			handle(null);
			return;
		}
		if (ProfilePageNetwork._playerInfo == null)
		{
			ProfilePageNetwork._playerInfo = new Dictionary<string, PlayerModel>();
		}
		for (int i = 0; i < playerModels.Length; i++)
		{
			PlayerModel playerModel = playerModels[i];
			// Models without a facebookId are skipped; new entries overwrite matches, and older
			// entries stay.
			if (playerModel != null && playerModel.facebookId != null)
			{
				ProfilePageNetwork._playerInfo[playerModel.facebookId] = playerModel;
			}
		}
		handle(ProfilePageNetwork._playerInfo);
	}

	public IEnumerator GetInfoByPlayerId(string playerId, Delegates.Action<PlayerModel> handle = null)
	{
		PlayerModel playerModel = null;
		if (this.IsStale() && ProfilePageNetwork._playerInfo != null)
		{
			ProfilePageNetwork._playerInfo.Clear();
			ProfilePageNetwork._playerInfo = null;
			this.allInfoRetrieved = false;
		}
		// A null entry stored under this key is removed, and the player is fetched again.
		if (ProfilePageNetwork._playerInfo != null && ProfilePageNetwork._playerInfo.ContainsKey(playerId))
		{
			if (ProfilePageNetwork._playerInfo[playerId] != null)
			{
				if (handle != null)
				{
					handle(ProfilePageNetwork._playerInfo[playerId]);
				}
				yield break;
			}
			ProfilePageNetwork._playerInfo.Remove(playerId);
		}
		string paramType = "uuid";
		string paramValue = playerId;
		string url = string.Format("player/v1?paramType={0}&paramValue={1}", paramType, paramValue);
		GAENetwork.Inst.NetworkRequest<PlayerModel[]>(url, null, (BaseNetworkResponse response) => {
			if (response.success)
			{
				PlayerModel[] players = (PlayerModel[])response.response;
				if (players != null && players.Length > 0 && players[0] != null)
				{
					playerModel = players[0];
					if (!string.IsNullOrEmpty(playerModel.error))
					{
						PlayerData.Log(string.Format("server player error on get request url: {0} serverPlayer.error: {1}", url, playerModel.error), 0);
						if (handle != null)
						{
							handle(null);
						}
						return;
					}
					// The cache is written only when a handle was given, so calls without a
					// callback never fill it.
					if (handle != null && playerModel != null)
					{
						if (ProfilePageNetwork._playerInfo == null)
						{
							ProfilePageNetwork._playerInfo = new Dictionary<string, PlayerModel>();
						}
						if (!ProfilePageNetwork._playerInfo.ContainsKey(playerId))
						{
							ProfilePageNetwork._playerInfo.Add(playerId, playerModel);
						}
						else
						{
							ProfilePageNetwork._playerInfo[playerId] = playerModel;
						}
						handle(playerModel);
						return;
					}
				}
			}
			// Reached on a failed reply, an empty array or a null first element.
			if (handle != null)
			{
				handle(null);
			}
		}, string.Concat(paramType, paramValue));
	}

	private string GetRequestUrl(string[] fbIds)
	{
		// The query carries the same comma-joined id list that serves as the request signature.
		return "player/facebook/friends?ids=" + this.GetSignature(fbIds);
	}

	private string GetSignature(string[] fbIds)
	{
		string signature = string.Empty;
		// For example, {"12","34"} builds "12,34," and the trailing comma is then cut to give
		// "12,34"; an empty array yields an empty string.
		if (fbIds.Length > 0)
		{
			for (int i = 0; i < fbIds.Length; i++)
			{
				string fbId = fbIds[i];
				signature = string.Concat(signature, fbId, ",");
			}
			signature = signature.Remove(signature.Length - 1);
		}
		return signature;
	}

	private void Request(string url, Dictionary<string, object> body, Delegates.Action<PlayerModel[]> handler, string signature)
	{
		// The handler gets null when the reply is missing, unsuccessful or has no payload, so
		// callers only need to check for null.
		GAENetwork.Inst.NetworkRequest<PlayerModel[]>(url, body, (BaseNetworkResponse response) => {
			if (response == null)
			{
				TPL.Warn("ProfilePageFriendsInfo.Request response is null. ", TPL.Topic.PROFILE_PAGE, true, null);
				if (handler != null)
				{
					handler(null);
				}
			}
			else if (!response.success)
			{
				TPL.Warn(string.Concat("ProfilePageFriendsInfo.Request response has error: ", response.error), TPL.Topic.PROFILE_PAGE, true, null);
				if (handler != null)
				{
					handler(null);
				}
			}
			else
			{
				PlayerModel[] response1 = (PlayerModel[])response.response;
				if (response1 == null)
				{
					TPL.Warn("ProfilePageFriendsInfo.Request friends is null. ", TPL.Topic.PROFILE_PAGE, true, null);
					if (handler != null)
					{
						handler(null);
					}
				}
				else if (handler != null)
				{
					handler(response1);
				}
			}
		}, signature);
	}

	private bool IsStale()
	{
		DateTime now = CurrentTime.Now();
		// The age must be strictly over ten minutes, and the timer restarts only when it reports
		// stale.
		if (TimeSpan.Compare(now.Subtract(ProfilePageNetwork.lastCacheTime), ProfilePageNetwork.timeToRefresh) > 0)
		{
			ProfilePageNetwork.lastCacheTime = now;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Zero hours, ten minutes, zero seconds.
	/// </summary>
	private static TimeSpan timeToRefresh = new TimeSpan(0, 10, 0);

	private static DateTime lastCacheTime = CurrentTime.Now();
}
