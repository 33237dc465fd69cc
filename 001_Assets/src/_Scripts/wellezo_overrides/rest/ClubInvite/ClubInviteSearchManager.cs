/*
 * Filters the active invite tab by a case-insensitive substring of the search field. FindMatch
 * destroys all rows, lets the tab rebuild them through Initialize, and hides those whose name does
 * not match. It then scans the tab's cached friendData for matching friends not already shown and
 * adds rows for them. Reset clears the field and the scratch lists, and the manager calls it on
 * each tab switch.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ClubInviteSearchManager : MonoBehaviour
{
	public InputField searchField;

	public static ClubInviteSearchManager Inst;
	private CoroutineHandle searchInGameFbFriends;

	/// <summary>
	/// Scratch lists for one search, cleared at the start of every FindMatch; matchedExistedFriends
	/// holds the ids of visible matches for de-duplication.
	/// </summary>
	private List<Transform> items = new List<Transform>();
	private List<string> matchedExistedFriends = new List<string>();
	private List<string> matchedOtherFriends = new List<string>();
	private List<object> friendsToCreate = new List<object>();

	void Awake ()
	{
		if (Inst != null)
		{
			Debug.LogError("Multiple instance of ClubInviteSearchManager ...");
			Destroy(gameObject);
		}
		else
		{
			Inst = this;
		}
	}

	public void FindMatch ()
	{
		TripeaksAnalyticsV2.SendUIEvent("searchFriend_button", "clicked");
		ClubInviteManager clubInvite = ClubInviteManager.Inst;

		// The count is taken before the loop and child 0 is always taken. SetParent(null) detaches
		// it at once, because Destroy only acts at the end of the frame; without it GetChild(0)
		// would keep returning the same row and Initialize would build beside old rows.
		for (int i = clubInvite.activeTab.content.childCount, j = 0; j < i; ++j)
		{
			Transform child = clubInvite.activeTab.content.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		clubInvite.activeTab.Initialize();

		items.Clear();
		matchedExistedFriends.Clear();
		matchedOtherFriends.Clear();
		friendsToCreate.Clear();

		if (items.Count == 0)
		{
			foreach (Transform item in ClubInviteManager.Inst.activeTab.content)
			{
				items.Add(item);
			}
		}

		// With an empty search the rebuilt list stays fully visible.
		if (!string.IsNullOrEmpty(searchField.text))
		{
			foreach (Transform item in items)
			{
				ClubInviteListItem clubInviteListItem = item.GetComponent<ClubInviteListItem>();
				if (clubInviteListItem != null)
				{
					string title = clubInviteListItem.friendName.text;
					// Both sides are lowercased, so "ann" matches "Joanna".
					if (title.ToLower().Contains(searchField.text.ToLower()))
					{
						item.gameObject.SetActive(true);
						matchedExistedFriends.Add(clubInviteListItem.friendID);
					}
					else
					{
						item.gameObject.SetActive(false);
					}
				}
			}

			if (ClubInviteManager.Inst.activeTab == ClubInviteManager.Inst.invitableTab)
			{
				SearchInvitableFbFriends();
			}
			else if (ClubInviteManager.Inst.activeTab == ClubInviteManager.Inst.inGameTab)
			{
				SearchInGameFbFriends();
			}

			CreateOtherFriends();
		}
	}

	private void SearchInvitableFbFriends ()
	{
		ClubInviteManager clubInvite = ClubInviteManager.Inst;

		if (clubInvite == null)
		{
			return;
		}

		List<object> invitableFriendsData = clubInvite.invitableTab.friendData;
		if (invitableFriendsData == null)
		{
			return;
		}

		foreach (Dictionary<string, object> friendData in invitableFriendsData)
		{
			string id = friendData["id"].ToString();
			// Ids already shown are skipped, so a friend never gets two rows.
			if (matchedExistedFriends.Contains(id)) // in matched results already
			{
				continue;
			}

			string title = friendData["name"].ToString();
			if (title.ToLower().Contains(searchField.text.ToLower()))
			{
				matchedOtherFriends.Add(id);
				friendsToCreate.Add(friendData);
			}
		}
	}

	private void CreateOtherFriends ()
	{
		foreach (object friend in friendsToCreate)
		{
			ClubInviteManager.Inst.activeTab.CreateAndInitializeFriendItem(friend);
		}
	}

	private void SearchInGameFbFriends ()
	{
		ClubInviteManager clubInvite = ClubInviteManager.Inst;

		if (clubInvite == null)
		{
			return;
		}

		List<object> inGameFriendsData = clubInvite.inGameTab.friendData;
		if (inGameFriendsData == null)
		{
			return;
		}

		foreach (Dictionary<string, object> friendData in inGameFriendsData)
		{
			string id = friendData["id"].ToString();
			if (matchedExistedFriends.Contains(id)) // in matched results already
			{
				continue;
			}

			string title = friendData["name"].ToString();
			if (title.ToLower().Contains(searchField.text.ToLower()))
			{
				matchedOtherFriends.Add(id);
				friendsToCreate.Add(friendData);
			}
		}
	}

	/// <summary>
	/// Clears only the text and lists; rows hidden by an earlier search stay hidden until the list
	/// is rebuilt.
	/// </summary>
	public void Reset ()
	{
		searchField.text = string.Empty;
		items.Clear();
		matchedExistedFriends.Clear();
		matchedOtherFriends.Clear();
		friendsToCreate.Clear();
	}
}
