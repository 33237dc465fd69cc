/*
 * Coordinates the club invite panel's two tabs: invitable friends and in-game friends. A tab click
 * stops the other tab's pending sequence, clears the search and all rows, and sets activeTab. It
 * then rebuilds from the tab's cached friendData or fetches through FacebookUtil and rebuilds in a
 * callback. Per-tab loading flags let only one fetch per tab run; a later request waits in its
 * sequence until the flag clears. Outside ask-for-help mode, the in-game list drops friends
 * already in the player's own club. The nested SocialSavedData stores, per key, the time help was
 * last asked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Ixviro.V1_1;
using MiniJSON;

public class ClubInviteManager : MonoBehaviour {

	/// <summary>
	/// Storage key under which SocialSavedData is loaded and saved.
	/// </summary>
	public const string SAVE_KEY = "SocialContent";

	public ClubInviteTabController invitableTab;
	public ClubInviteTabController inGameTab;
	public GameObject checkmark;
	public GameObject nofriendsMsg;

	public BetterButton selectAllButton;

	public GameObject socialListItemPrefab;
	/// <summary>
	/// Parent-less holder created in Awake; GetClubInviteListItem takes rows from its children.
	/// </summary>
	private Transform socialListItemPool;

	public ClubInviteTabController activeTab;

	/// <summary>
	/// Set by the first Awake; later instances log an error and destroy themselves.
	/// </summary>
	public static ClubInviteManager Inst;

	public readonly int friendsLimit = 50;

	//Maximum number of friends that can be invited in one batch
	public int friendsToInviteLimit = 50;

	public float hoursPerAskHelp = 24; // 24hours per asking for help

	/// <summary>
	/// True while an invitable-friends request is in flight; DoGetInvitableFriends waits on it, and
	/// every completion path sets it back to false.
	/// </summary>
	private bool loadingInvitableFriends;

	/// <summary>
	/// The same guard for in-game friend requests, cleared on each success, error and cached path
	/// of DoGetInGameFriends.
	/// </summary>
	private bool loadingInGameFriends;

	private CoroutineHandle onclickAllFriendsHandler;
	private CoroutineHandle onclickTripeaksFriendsHandler;
	private CoroutineHandle hideAllFriendsHandler;

	/// <summary>
	/// Static, so every instance shares the saved data loaded in Awake.
	/// </summary>
	public static SocialSavedData savedData;

	void Awake ()
	{
		if (Inst != null)
		{
			Debug.LogError("Multiple instance of ClubInviteManager ...");
			Destroy(gameObject);
			return;
		}

		Inst = this;

		if (socialListItemPool == null)
		{
			socialListItemPool = new GameObject().transform;
			socialListItemPool.name = "ClubInviteListItemPool";
		}

		// A duplicate returns above this point, so the pool and the saved data are set up only
		// once.
		GamePrefs.Load(ref savedData);
	}

	/// <summary>
	/// Runs only when logged in to Facebook, fetching for whichever tab is active; when logged out
	/// the select-all button is hidden and handle is never called.
	/// </summary>
	public void RefreshFriends (bool forceRefresh = false, bool isAskForHelp = true, Delegates.Action handle = null)
	{
		if (FB.IsLoggedIn)
		{
			if (activeTab == inGameTab)
			{
				GetInGameFriends(forceRefresh, isAskForHelp, handle);
			}
			else if (activeTab == invitableTab)
			{
				GetInvitableFriends(forceRefresh, handle);
			}

			selectAllButton.gameObject.SetActive(true);
		}
		else
		{
			selectAllButton.gameObject.SetActive(false);
		}
	}

	private void GetInvitableFriends (bool forceRefresh = false, Delegates.Action handle = null)
	{
		if (FB.IsLoggedIn)
		{
			UpdateMgr.Inst.StartSequence(DoGetInvitableFriends(forceRefresh, handle));
		}
	}

	private IEnumerator DoGetInvitableFriends (bool forceRefresh = false, Delegates.Action handle = null)
	{
		invitableTab.loadingObj.SetActive(true);
		// Waits for a fetch already in flight, so a second request can reuse that result instead
		// of sending another.
		while (loadingInvitableFriends)
		{
			yield return null;
		}
		// Unity's destroyed-object check; handle is still called so the caller's continuation
		// runs.
		if (!this)
		{
			if (handle != null)
			{
				handle();
			}

			yield break;
		}
		// A request goes out only when forced or when nothing is cached; otherwise the spinner is
		// hidden and handle runs at once.
		if (forceRefresh
			|| invitableTab.friendData == null)
		{
			loadingInvitableFriends = true;
			FacebookUtil.Inst.GetInvitableFriends(invitableFriends_ =>
			{
				loadingInvitableFriends = false;
				// The tab is checked again because it may have been destroyed while the request
				// was pending.
				if (invitableTab)
				{
					invitableTab.loadingObj.SetActive(false);
					invitableTab.friendData = invitableFriends_;
				}
				if (handle != null)
				{
					handle();
				}
			});
		}
		else
		{
			loadingInvitableFriends = false;
			if (invitableTab)
			{
				invitableTab.loadingObj.SetActive(false);
			}
			if (handle != null)
			{
				handle();
			}
		}
	}

	private void GetInGameFriends (bool forceRefresh = false, bool isAskForHelp = true, Delegates.Action handle = null)
	{
		if (this && FB.IsLoggedIn)
		{
			UpdateMgr.Inst.StartSequence(DoGetInGameFriends(forceRefresh, isAskForHelp, handle));
		}
	}

	private IEnumerator DoGetInGameFriends (bool forceRefresh = false, bool isAskForHelp = true, Delegates.Action handle = null)
	{
		inGameTab.loadingObj.SetActive(true);
		while (loadingInGameFriends)
		{
			yield return null;
		}
		if (!this)
		{
			if (handle != null)
			{
				handle();
			}

			yield break;
		}
		if (forceRefresh
			|| inGameTab.friendData == null)
		{
			loadingInGameFriends = true;
			// A null result leaves the cached friendData as it was and only clears the loading
			// state.
			FacebookUtil.Inst.GetInGameFriends(friends =>
			{
				if (friends == null)
				{
					loadingInGameFriends = false;
					if (inGameTab)
					{
						inGameTab.loadingObj.SetActive(false);
					}

					if (handle != null)
					{
						handle();
					}
				}
				else
				{
					// Ask-for-help mode uses the list as returned; invite mode first filters it
					// with two club requests.
					if (isAskForHelp)
					{
						loadingInGameFriends = false;
						if (inGameTab)
						{
							inGameTab.friendData = friends;
							inGameTab.loadingObj.SetActive(false);
						}

						if (handle != null)
						{
							handle();
						}
					}
					else
					{
						// A friend is removed when its id appears in friendFBIds of a club model
						// whose clubId equals the player's own club. Example: the player is in
						// club A, a model for A lists ids x and y, and friends are x, y, z; only z
						// remains.
						ClubsOperationManager.Inst.GetFBFriendClubs((friendsClubModels, clubError) =>
							{
								if (clubError == null)
								{
									ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (myClubModel, error) =>
									{
										if (error == null)
										{
											List<object> friendsToRemove = new List<object>();
											for (int i = 0; i < friendsClubModels.Length; ++i)
											{
												FriendsClubModel friendsClubModel = friendsClubModels[i];
												if (myClubModel.clubId == friendsClubModel.club.clubId)
												{
													for (int j = 0, cnt = friends.Count; j < cnt; ++j)
													{
														Dictionary<string, object> friend = (Dictionary<string, object>)friends[j];
														// Entries without an "id" are skipped and therefore
														// kept.
														if (friend == null || !friend.ContainsKey("id"))
														{
															continue;
														}
														string friendId = (string)friend["id"];
														string[] friendIds = friendsClubModel.friendFBIds;
														bool shouldRemove = false;
														for (int k = 0; k < friendIds.Length; ++k)
														{
															if (friendIds[k] == friendId)
															{
																shouldRemove = true;
															}
														}
														if (shouldRemove)
														{
															friendsToRemove.Add(friends[j]);
														}
													}
												}
											}
											// Matches are collected first and removed afterwards,
											// so friends is not changed while the loops walk it.
											foreach (var friendToRemove in friendsToRemove)
											{
												friends.Remove(friendToRemove);
											}
											// On a club error, friendData is not replaced, and the
											// earlier cache, possibly null, stays.
											if (inGameTab)
											{
												inGameTab.friendData = friends;
											}
										}

										loadingInGameFriends = false;
										if (inGameTab)
										{
											inGameTab.loadingObj.SetActive(false);
										}

										if (handle != null)
										{
											handle();
										}
									}, false);
								}
								else
								{
									loadingInGameFriends = false;
									if (inGameTab)
									{
										inGameTab.loadingObj.SetActive(false);
									}

									if (handle != null)
									{
										handle();
									}
								}
							}, false);
					}
				}
			});
		}
		else
		{
			loadingInGameFriends = false;
			if (inGameTab)
			{
				inGameTab.loadingObj.SetActive(false);
			}
			if (handle != null)
			{
				handle();
			}
		}
	}

	public void ClearPool ()
	{
		Destroy(socialListItemPool.gameObject);
	}

	/// <summary>
	/// Prefers a pooled row already bound to this exact dictionary object, compared by reference
	/// rather than by id. Otherwise it uses the first pooled child or, failing that, a new prefab
	/// instance. Returns null when neither exists.
	/// </summary>
	public GameObject GetClubInviteListItem (Dictionary<string, object> friend = null)
	{
		if (!this)
		{
			return null;
		}

		if (friend != null)
		{
			foreach (Transform child in socialListItemPool)
			{
				if (friend == child.GetComponent<ClubInviteListItem>().friendData)
				{
					child.gameObject.SetActive(true);
					return child.gameObject;
				}
			}
		}

		GameObject go = null;

		if (socialListItemPool.transform.childCount > 0)
		{
			go = socialListItemPool.transform.GetChild(0).gameObject;
		}
		else if (socialListItemPrefab)
		{
			go = Instantiate(socialListItemPrefab);
		}

		if (go)
		{
			go.SetActive(true);
		}

		return go;
	}

	public void RemoveClubInviteListItem (GameObject clubInviteListItem)
	{
		Destroy(clubInviteListItem);
	}

	/// <summary>
	/// Stopping the in-game sequence keeps a quick tab switch from letting the earlier tab rebuild
	/// into the list.
	/// </summary>
	public void OnClickAllFriends (bool forceRefresh = false)
	{
		TripeaksAnalyticsV2.SendUIEvent("allFriends_tab", "clicked");
		UpdateMgr.Inst.StopSequence(onclickTripeaksFriendsHandler, true);
		onclickAllFriendsHandler = UpdateMgr.Inst.StartSequence(DoOnClickAllFriends(forceRefresh));
	}

	private IEnumerator DoOnClickAllFriends (bool forceRefresh = false)
	{
		// Clicking the tab that is already active does nothing unless a refresh is forced.
		if (activeTab == invitableTab && !forceRefresh)
		{
			yield break;
		}
		ResetNoFriendsMsg();
		ResetCheckMark();
		ClubInviteSearchManager.Inst.Reset();
		activeTab = invitableTab;
		// Rows of both tabs are destroyed before the new tab is built.
		HideInvitableFriendsList();
		HideInGameFriendsList();
		if (activeTab == invitableTab)
		{
			if (invitableTab.friendData != null
				&& !forceRefresh)
			{
				invitableTab.Initialize();
			}
			else
			{
				GetInvitableFriends(forceRefresh, () =>
				{
					if (!this)
					{
						return;
					}

					// The tab may have changed while the fetch was pending, so rows are built only
					// if this tab is still active.
					if (activeTab == invitableTab)
					{
						invitableTab.Initialize();
					}
				});
			}
		}

		yield return null;
	}

	public void OnClickTripeaksFriends (bool forceRefresh = false)
	{
		TripeaksAnalyticsV2.SendUIEvent("inGameFriends_tab", "clicked");
		UpdateMgr.Inst.StopSequence(onclickAllFriendsHandler, true);
		onclickTripeaksFriendsHandler = UpdateMgr.Inst.StartSequence(DoOnClickTripeaksFriends(forceRefresh));
	}

	private IEnumerator DoOnClickTripeaksFriends (bool forceRefresh = false)
	{
		if (activeTab == inGameTab && !forceRefresh)
		{
			yield break;
		}
		ResetNoFriendsMsg();
		ResetCheckMark();
		ClubInviteSearchManager.Inst.Reset();
		activeTab = inGameTab;
		HideInGameFriendsList();
		HideInvitableFriendsList();
		if (activeTab == inGameTab)
		{
			if (inGameTab.friendData != null
				&& !forceRefresh)
			{
				inGameTab.Initialize();
			}
			else
			{
				// Passes the current ask-for-help flag, so the club-member filtering matches the
				// mode.
				GetInGameFriends(forceRefresh, ClubInviteUIController.Inst.isAskForHelp, () =>
				{
					if (!this)
					{
						return;
					}

					if (activeTab == inGameTab)
					{
						inGameTab.Initialize();
					}
				});
			}
		}

		yield return null;
	}

	private void ResetNoFriendsMsg ()
	{
		if (nofriendsMsg)
		{
			nofriendsMsg.SetActive(false);
		}
	}

	private void ResetCheckMark ()
	{
		if (checkmark)
		{
			checkmark.SetActive(false);
		}
	}

	public void HideClubInvite ()
	{
		HideInvitableFriendsList();
		HideInGameFriendsList();
		inGameTab.Reset();
		invitableTab.Reset();
	}

	public void HideInvitableFriendsList ()
	{
		foreach (Transform child in invitableTab.content)
		{
			RemoveClubInviteListItem(child.gameObject);
		}
	}

	public void HideInGameFriendsList ()
	{
		foreach (Transform child in inGameTab.content)
		{
			RemoveClubInviteListItem(child.gameObject);
		}
	}

	/// <summary>
	/// Deselects when every visible, selectable row is already selected, and also when no row
	/// qualifies. Otherwise it selects all. Example: three visible rows with two selected leads to
	/// SelectAll.
	/// </summary>
	public void ToggleSelectAll ()
	{
		bool selectAll = true;

		foreach (Transform child in activeTab.content)
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}

			ClubInviteListItem clubInviteListItem = child.GetComponent<ClubInviteListItem>();
			if (ClubInviteUIController.Inst.isAskForHelp && clubInviteListItem.progressImage.fillAmount != 0)
			{
				continue;
			}

			if (!clubInviteListItem.selected)
			{
				selectAll = false;
			}
		}

		if (selectAll)
		{
			DeselectAll();
		}
		else
		{
			SelectAll();
		}
	}

	/// <summary>
	/// Goes through ToggleSelection, not the field, so the tab's selected list and count stay in
	/// step; locked and hidden rows are left alone.
	/// </summary>
	public void SelectAll ()
	{
		for (var i = 0; i < activeTab.content.childCount; i++)
		{
			ClubInviteListItem clubInviteListItem = activeTab.content.GetChild(i).GetComponent<ClubInviteListItem>();
			if (ClubInviteUIController.Inst.isAskForHelp && clubInviteListItem.progressImage.fillAmount != 0)
			{
				continue;
			}
			if (!clubInviteListItem.gameObject.activeSelf)
			{
				continue;
			}

			if (!clubInviteListItem.selected)
			{
				clubInviteListItem.ToggleSelection();
			}
		}

		checkmark.SetActive(true);
	}

	private void DeselectAll ()
	{
		for (var i = 0; i < activeTab.content.childCount; i++)
		{
			ClubInviteListItem clubInviteListItem = activeTab.content.GetChild(i).GetComponent<ClubInviteListItem>();
			if (ClubInviteUIController.Inst.isAskForHelp && clubInviteListItem.progressImage.fillAmount != 0)
			{
				continue;
			}
			if (!clubInviteListItem.gameObject.activeSelf)
			{
				continue;
			}

			if (clubInviteListItem.selected)
			{
				clubInviteListItem.ToggleSelection();
			}
		}

		checkmark.SetActive(false);
	}

	/// <summary>
	/// Counts every child, hidden ones included. Example: 10 rows with 7 selected and 3 on cooldown
	/// shows the checkmark, and an empty list never does.
	/// </summary>
	public void UpdateSelectAllText ()
	{
		if (activeTab.content.childCount != 0 && activeTab.content.childCount == activeTab.SelectedFriendCount() + activeTab.CoolDownFriendCount())
		{
			checkmark.SetActive(true);
		}
		else
		{
			checkmark.SetActive(false);
		}
	}

	/// <summary>
	/// json_help is a JSON object mapping each key to the tick count of its last help.
	/// </summary>
	public class SocialSavedData : IStorable, IStorableRoot
	{
		void IStorableRoot.GetInfo (out string key)
		{
			key = SAVE_KEY;
		}

		public string json_help = string.Empty;

		public string json_collects = string.Empty;

		public object Clone ()
		{
			return this.MemberwiseClone();
		}

		public DateTime GetLastHelp(string key)
		{
			if (this.json_help == string.Empty)
			{
				// Nothing stored means never helped, so HoursSinceHelp measures from
				// DateTime.MinValue and is very large.
				return new DateTime(DateTime.MinValue.Ticks);
			}
			var json = Json.Deserialize(this.json_help);
			var dic = (Dictionary<string, object>)json;
			long ticks = DateTime.MinValue.Ticks;
			object val;
			if (dic.TryGetValue(key, out val))
			{
				// MiniJSON reads whole numbers as long, which this cast relies on.
				ticks = (long)val;
			}
			return new DateTime(ticks);
		}

		/// <summary>
		/// Read-modify-write of the whole map, then saved straight away so the time survives a
		/// restart.
		/// </summary>
		public void MarkHelp(string key)
		{
			var now = CurrentTime.Now().Ticks;
			Dictionary<string,object> dic = new Dictionary<string, object>();
			if (this.json_help != string.Empty)
			{
				var json = Json.Deserialize(this.json_help);
				dic = (Dictionary<string, object>)json;
			}
			dic[key] = now;
			this.json_help = Json.Serialize(dic);
			GamePrefs.Save(this, false);
		}

		public double HoursSinceHelp(string key)
		{
			return (CurrentTime.Now() - this.GetLastHelp(key)).TotalHours;
		}
	}
}
