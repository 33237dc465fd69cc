/*
 * Runs one social panel whose mode comes from contentType: a Facebook friend invite list, an
 * ask-for-help friend list, or an inbox of incoming app requests. Each enable or value change
 * starts DoRefresh as an UpdateMgr sequence, which destroys the old rows and rebuilds them, while
 * a generation counter makes steps and callbacks from an older refresh stop. SendInvite and
 * AskForHelp read selectedFriends and send app requests tagged with the KEY_ strings. The inbox
 * matches those tags to row types, and HelpAll answers help requests with gifts before deleting
 * them and refreshing. Help and collect timestamps live in the static SocialSavedData, which Awake
 * loads through GamePrefs and which every instance shares.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using MiniJSON;

public partial class SocialContent : MonoBehaviour
{
	#region Variablies
	/// <summary>
	/// GamePrefs key for SocialSavedData, returned by its GetInfo.
	/// </summary>
	public const string SAVE_KEY = "SocialContentData";
	[System.NonSerialized]
	public const string KEY_HELP_ME = "TikiIsland_HelpMe";
	[System.NonSerialized]
	public const string KEY_GIFT = "TikiIsland_Gift";
	[System.NonSerialized]
	public const string KEY_INVITE = "TikiIsland_Invite";
	[System.NonSerialized]
	public const string KEY_ACCEPTED = "TikiIsland_InviteAccepted";
	/// <summary>
	/// Static, so every SocialContent shares one record; each Awake reloads it.
	/// </summary>
	public static SocialSavedData savedData;
	public ContentType contentType;
	public GameObject listItem;
	public ScrollRect scroller;
	public InputField searchBox;
	public Transform contentPage;
	public GameObject loadingText;
	public UnityEngine.UI.Text header;
	public UnityEngine.UI.Text selectionCount;
	public Button sendButton;
	[System.NonSerialized]
	public HashSet<Dictionary<string, object>> selectedFriends = new HashSet<Dictionary<string, object>>();
	[System.NonSerialized]
	public HashSet<Dictionary<string, object>> cooldownFriends = new HashSet<Dictionary<string, object>>();
	/// <summary>
	/// Rows spawned this refresh; its count sets the next row's vertical offset.
	/// </summary>
	private HashSet<Dictionary<string, object>> displayedFriends = new HashSet<Dictionary<string, object>>();
	/// <summary>
	/// Ordered friend dictionaries; in AskHelp mode it is sorted before any row exists, and its
	/// count enables the send button.
	/// </summary>
	private List<object> friends = new List<object>();
	/// <summary>
	/// Maps each friend or inbox request dictionary to its row, so DoRefresh can destroy every row
	/// of the previous build.
	/// </summary>
	private Dictionary<Dictionary<string, object>, GameObject> friendGameObjects = new Dictionary<Dictionary<string, object>, GameObject>();
	private List<string> idsToSend = new List<string>();
	/// <summary>
	/// Bumped by each DoRefresh; captured copies are compared against it to abandon stale work.
	/// </summary>
	private int refreshGeneration;
	#endregion

	public enum ContentType
	{
		Invite,
		AskHelp,
		Inbox,
		None
	}

	public class SocialSavedData : IStorable, IStorableRoot
	{
		void IStorableRoot.GetInfo(out string key)
		{
			key = SAVE_KEY;
		}

		/// <summary>
		/// JSON object mapping a friend key to the ticks of the last help request.
		/// </summary>
		public string json_help = string.Empty;

		/// <summary>
		/// JSON array of tick values, one per collect.
		/// </summary>
		public string json_collects = string.Empty;

		public object Clone()
		{
			return (SocialSavedData) MemberwiseClone();
		}

		/// <summary>
		/// Returns DateTime.MinValue when nothing is stored or the key is absent, so the elapsed
		/// time is huge and the friend counts as available again.
		/// </summary>
		public System.DateTime GetLastHelp(string key)
		{
			if (this.json_help == string.Empty)
				return new System.DateTime(System.DateTime.MinValue.Ticks);

			object obj = Json.Deserialize(this.json_help);
			var dict = (Dictionary<string, object>)obj;
			long ticks = System.DateTime.MinValue.Ticks;
			object jsonObj;
			if (dict.TryGetValue(key, out jsonObj))
			{
				ticks = (System.Int64)jsonObj;
			}
			return new System.DateTime(ticks);
		}

		/// <summary>
		/// Deserializes the map, overwrites this key's time with the current ticks, reserializes,
		/// and saves straight away.
		/// </summary>
		public void MarkHelp(string key)
		{
			var time = CurrentTime.Now().Ticks;

			var dict = new Dictionary<string, object>();
			if (this.json_help != string.Empty)
			{
				var obj = Json.Deserialize(this.json_help);
				dict = (Dictionary<string, object>)obj;
			}

			dict[key] = time;
			this.json_help = Json.Serialize(dict);
			GamePrefs.Save(this);
		}

		/// <summary>
		/// The unit follows askHelpDelayInSeconds: a help sent 90 minutes ago gives 5400 with the
		/// flag set and 1.5 without it.
		/// </summary>
		public double HoursSinceHelp(string key)
		{
			if (SocialUI.Inst.askHelpDelayInSeconds)
				return (CurrentTime.Now() - this.GetLastHelp(key)).TotalSeconds;
			else
				return (CurrentTime.Now() - this.GetLastHelp(key)).TotalHours;
		}

		/// <summary>
		/// Only appends; old entries stay until CollectsToday prunes them.
		/// </summary>
		public void MarkCollect()
		{
			long time = CurrentTime.Now().Ticks;

			var list = new List<object>();
			if (this.json_collects != string.Empty)
			{
				var obj = Json.Deserialize(this.json_collects);
				list = (List<object>)obj;
			}

			list.Add(time);
			this.json_collects = Json.Serialize(list);
			GamePrefs.Save(this);
		}

		/// <summary>
		/// Also prunes and saves, so each call writes. With entries 2 and 30 hours old, only the
		/// first is kept and 1 is returned.
		/// </summary>
		public int CollectsToday()
		{
			if (this.json_collects == string.Empty)
            {
                return 0;
            }

			// Get list of all collects.
			var obj = Json.Deserialize(this.json_collects);
			var list = (List<object>)obj;

			// Filter out ones made more than 24 hours ago.
			List<object> newList = new List<object>();
			// The foreach casts each stored object to long.
			foreach (long ticks in list)
			{
				System.DateTime time = new System.DateTime(ticks);
				if ((CurrentTime.Now() - time).TotalHours < 24)
				{
					newList.Add(ticks);
				}
			}

			// Save new list of collects to memory.
			this.json_collects = Json.Serialize(newList);
			GamePrefs.Save(this);

			// Return number of collects.
			return newList.Count;
		}
	}

	/// <summary>
	/// Loads the shared record, writes the header for the current mode (the invite and ask headers
	/// format in a reward string), and clears the search box; None leaves the header unchanged.
	/// </summary>
	void Awake()
	{
		GamePrefs.Load(ref savedData);

		if (this.contentType == ContentType.Invite)
		{
			InlinePicText.DrawLocalizedText(this.header, string.Format(Text.Inst["socialui_header_invite"], SocialUI.Inst.JoinedRewardString()));
		}
		else if (this.contentType == ContentType.AskHelp)
		{
			InlinePicText.DrawLocalizedText(this.header, string.Format(Text.Inst["socialui_header_ask"], SocialUI.Inst.GiftRewardString()));
		}
		else if (this.contentType == ContentType.Inbox)
		{
			InlinePicText.DrawLocalizedText(this.header, Text.Inst["socialui_header_inbox"]);
		}
		if (this.searchBox != null)
		{
			this.searchBox.text = string.Empty;
		}
	}

	void OnEnable()
	{
		this.Refresh();
	}

	public void MarkCollect()
	{
		savedData.MarkCollect();
	}

	public int CollectsToday()
	{
		return savedData.CollectsToday();
	}

	public void OnValueChangeRefresh()
	{
		this.Refresh();
	}

	/// <summary>
	/// Returns the sequence handle so callers can wait on the rebuild.
	/// </summary>
	public CoroutineHandle Refresh()
	{
		return UpdateMgr.Inst.StartSequence(DoRefresh(), SequenceType.Normal);
	}

	/// <summary>
	/// Invite and AskHelp walk the friend data through InvokeOverTimeWithBreak and wait for it.
	/// Inbox only starts a Graph API call, so the closing count and button update runs before inbox
	/// rows exist, and because friends stays empty there, the send button ends up disabled.
	/// </summary>
	IEnumerator DoRefresh()
	{
		// Every later check compares this captured value, so a newer refresh makes this one stop.
		int generation = ++this.refreshGeneration;
		// Destroy any friends in the displayed list.
		foreach (var friend in this.friendGameObjects.Keys)
		{
			SceneHelper.Destroy(this.friendGameObjects[friend], 0f);
		}

		// Clear various objects.
		this.friendGameObjects.Clear();
		this.friends.Clear();
		this.displayedFriends.Clear();

		#region Invites
		if (this.contentType == ContentType.Invite)
		{
			// Store collections of currently selected/unselected friends.
			this.selectedFriends.Clear();

			this.cooldownFriends.Clear();

			yield return StartCoroutine(PublicMethods.InvokeOverTimeWithBreak(
				SocialManager.Inst.friendsData,
				(friendData, index) =>
				{
					if (generation != this.refreshGeneration) return;
					// Check how long it's been since we last sent an invite to the friend.
					if (UnityEngine.PlayerPrefs.HasKey(friendData.id))
					{
						// PlayerPrefs holds, under the friend id, a DateTime in binary form as a
						// string. With minDelay 60 and the last invite 45 minutes ago, 45 <= 60
						// puts the friend on cooldown. This uses DateTime.Now, not CurrentTime.
						System.DateTime dt = System.DateTime.FromBinary(System.Convert.ToInt64(UnityEngine.PlayerPrefs.GetString(friendData.id, "0")));
						double minDelay = SocialUI.Inst.speedUp ? Const.D_InviteMinDelayOverrideInMinutes : SocialUI.Inst.friendsMinDelay;
						System.TimeSpan duration = System.DateTime.Now - dt;
						if (duration.TotalMinutes <= minDelay)
						{
							this.cooldownFriends.Add(friendData.dict);
						}
					}

					// Every friend gets a row; cooldown only changes its progress value.
					CreateFriendObject(friendData.dict);
				},
				100)); 
		}
		#endregion

		#region Ask for Help
		else if (this.contentType == ContentType.AskHelp)
		{
			this.selectedFriends.Clear();
            // Friends present in the table get a score used for ordering.
            Dictionary<Dictionary<string, object>, int> scoreTable = new Dictionary<Dictionary<string, object>, int>();
            SocialUtils.FillScoreTableForOrderingFriends(scoreTable);
            var col2 = new List<Dictionary<string, object>>();
            var col3 = new List<FriendData>();
            var col4 = new List<FriendData>();
			yield return StartCoroutine(PublicMethods.InvokeOverTimeWithBreak(
				SocialManager.Inst.friendsData,
				delegate(FriendData friendData, int index)
				{
					if (generation != this.refreshGeneration) return;
					// Sort my friends to different listos
					if (savedData.HoursSinceHelp(friendData.id) > (SocialUI.Inst.askHelpDelayInSeconds ? SocialUI.Inst.askHelpMinDelayInSeconds : SocialUI.Inst.askHelpMinDelay))
					{
                        // Scored friends go in col2, unscored friends with an image in col3, and
                        // the rest in col4.
                        if (scoreTable.ContainsKey(friendData.dict))
                            col2.Add(friendData.dict);
                        else if (friendData.HasImage)
                            col3.Add(friendData);
                        else
                            col4.Add(friendData);
					}
				},
                0));

			if (generation != this.refreshGeneration) yield break;

			// Insertion order is col3, then col2, then col4. SortedScoreHelper puts higher scores
			// first and keeps ties in insertion order. Example: A (col3, 0), then B (score 5),
			// gives [B, A]; then C (col4, 0) is appended, giving [B, A, C].
			foreach (FriendData friendData in col3)
            {
                SortedScoreHelper(friendData.dict, scoreTable);
            }
            foreach (Dictionary<string, object> friendData in col2)
            {
                SortedScoreHelper(friendData, scoreTable);
            }
            foreach (FriendData friendData in col4)
            {
                SortedScoreHelper(friendData.dict, scoreTable);
			}

			// Rows are spawned in the sorted order, each below the last.
			yield return StartCoroutine(PublicMethods.InvokeOverTimeWithBreak(
				friends,
				(friend, index) =>
				{
					if (generation != this.refreshGeneration) return;
					var friendData = (Dictionary<string, object>) friend;
					// Spawn the list item.
						CreateFriendObject(friendData);
				},
				100));
		}
		#endregion

		#region Inbox
		else if (this.contentType == ContentType.Inbox)
		{
			// Hidden again only on a successful result; the null and error paths return with it
			// still showing.
			this.loadingText.SetActive(true);

			// Requests the user's app requests, including the sender and data fields.
			FB.API("/me/apprequests?fields=from,data", HttpMethod.GET, delegate(IGraphResult r)
			{
				if (generation != this.refreshGeneration) return;
				if (r == null)
				{
					TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK);
					return;
				}
				if (!string.IsNullOrEmpty(r.Error))
				{
					SocialUI.Log("requests: " + r.Error, 3);
					return;
				}

				this.loadingText.SetActive(false);

				var dict = r.ResultDictionary;

				// The cast assumes the result always has a "data" list.
				var data = (List<object>)dict["data"];
				List<object> filtered = new List<object>();

				// For identifying duplicates. Each requestIDs set is for an item type (gifts, etc)
				// because it's possible for us to receive the same message twice for different things.
				var requestIDs1 = new HashSet<string>();
				var requestIDs2 = new HashSet<string>();
				var requestIDs3 = new HashSet<string>();
				var requestIDs4 = new HashSet<string>();

				// Each type has a set of sender user ids. A second request of the same type from
				// the same sender is deleted on Facebook and not shown, and requests with other
				// data strings are always kept.
				for (int i = 0; i < data.Count; i++)
				{
					var d = (Dictionary<string, object>)data[i];
					if (d.ContainsKey("from"))
					{
						var from = (Dictionary<string, object>)d["from"];

						if (d.ContainsKey("data") && d.ContainsKey("id"))
						{
							var t = (string)d["data"];
							var requestID = (string)d["id"];
							var userID = from["id"].ToString();

							bool deleteRequest = false;
							if (t == KEY_GIFT)
							{
								if (!requestIDs1.Contains(userID))
									requestIDs1.Add(userID);
								else
									deleteRequest = true;
							}
							else if (t == KEY_HELP_ME)
							{
								if (!requestIDs2.Contains(userID))
									requestIDs2.Add(userID);
								else
									deleteRequest = true;
							}
							else if (t == KEY_INVITE)
							{
								if (!requestIDs3.Contains(userID))
									requestIDs3.Add(userID);
								else
									deleteRequest = true;
							}
							else if (t == KEY_ACCEPTED)
							{
								if (!requestIDs4.Contains(userID))
									requestIDs4.Add(userID);
								else
									deleteRequest = true;
							}

							if (deleteRequest)
							{
								// Deletes with no callback, so failures go unnoticed.
								FB.API(requestID, HttpMethod.DELETE, null);
							}
							else
								filtered.Add(d);
						}
					}
					else
					{
						SocialUI.Log("FBResult: from dictionary has no data", 0);
					}
				}

				int n = filtered.Count;

				{
					RectTransform itemRect = this.listItem.GetComponent<RectTransform>();
					// Each row takes its scaled height plus a 10-unit gap, and the page is at
					// least the scroller's height. With rows 100 tall at scale 1 and five items,
					// dy is 110 and the page is 590, so the rows sit at 240, 130, 20, -90 and
					// -200.
					float dy = itemRect.sizeDelta.y * itemRect.localScale.y + 10;
					float pageHeight = Mathf.Max(n * dy + 40, scroller.GetComponent<RectTransform>().sizeDelta.y);
					float sy = (pageHeight / 2) - (dy / 2);
					this.contentPage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pageHeight);

					for (int i = 0; i < n; ++i)
					{
						var d = (Dictionary<string, object>)filtered[i];
						if (d.ContainsKey("from"))
						{
							var f = (Dictionary<string, object>)d["from"];
							if (d.ContainsKey("data") && d.ContainsKey("id"))
							{
								var t = (string)d["data"];
								var requestID = (string)d["id"];

								// A request whose data matches no KEY_ string keeps the prefab's
								// default inboxItemType.
								GameObject newObject = (GameObject)Instantiate(this.listItem);
								newObject.transform.SetParent(this.contentPage);
								newObject.transform.localScale = this.listItem.transform.localScale;
								newObject.transform.localPosition = new Vector3(0, sy, 0);
								var item = newObject.GetComponent<SocialInboxItem>();
                                item.content = this;

								if (t == KEY_HELP_ME)
								{
									item.inboxItemType = SocialInboxItem.InboxItemType.Asked;
								}
								else if (t == KEY_GIFT)
								{
									item.inboxItemType = SocialInboxItem.InboxItemType.Gift;
								}
								else if (t == KEY_INVITE)
								{
									item.inboxItemType = SocialInboxItem.InboxItemType.Invited;
								}
								else if (t == KEY_ACCEPTED)
								{
									item.inboxItemType = SocialInboxItem.InboxItemType.Joined;
								}
                                
								item.SetFriend(f);
								item.requestID = requestID;
								// Keyed by the request dictionary, so the next DoRefresh destroys
								// these rows.
								this.friendGameObjects[d] = newObject;
								sy -= dy;
							}
						}
					}

					// Scrolls to the top after the layout.
					this.scroller.verticalNormalizedPosition = 1.0f;
				}
			});
		}
		#endregion

		if (generation != this.refreshGeneration) yield break;

		// Reset selection count
		this.UpdateSelectionCount();

		// Turn on send button if the # of friends is more than 0.
		this.sendButton.interactable = (this.friends.Count > 0);

		yield return 0;
	}

	// adds a list item for the friend below the ones shown; a friend still cooling down shows a full progress
	void CreateFriendObject(Dictionary<string, object> friend)
	{
		// In AskHelp mode friends is already filled by sorting, so the check keeps it from holding
		// duplicates.
		if (!this.friends.Contains(friend))
		{
			this.friends.Add(friend);
		}

		RectTransform itemRect = this.listItem.GetComponent<RectTransform>();
		float dy = itemRect.sizeDelta.y * itemRect.localScale.y + 10;
		GameObject newObject = (GameObject)Instantiate(this.listItem);
		newObject.transform.SetParent(this.contentPage);
		newObject.transform.localScale = this.listItem.transform.localScale;
		// Rows stack downward from zero; with dy 110 the third row sits at -220.
		newObject.transform.localPosition = new Vector3(0, -dy * this.displayedFriends.Count, 0);
		SocialListItem item = newObject.GetComponent<SocialListItem>();
		item.content = this;
		// Progress is 1 for a friend on cooldown and 0 otherwise.
		item.SetFriend(friend, this.cooldownFriends.Contains(friend) ? 1f : 0f, this.contentType);
		this.friendGameObjects[friend] = newObject;
		this.displayedFriends.Add(friend);
	}

	// puts the friend in the list after the friends that score as high or higher
	void SortedScoreHelper(Dictionary<string, object> friend, Dictionary<Dictionary<string, object>, int> scoreTable)
	{
		int score;
		// A friend missing from the table scores 0.
		scoreTable.TryGetValue(friend, out score);
		int i = 0;
		for (; i < this.friends.Count; i++)
		{
			int otherScore;
			scoreTable.TryGetValue((Dictionary<string, object>)this.friends[i], out otherScore);
			// The strict comparison puts a new friend after all equal scores, so ties keep their
			// arrival order.
			if (score > otherScore)
			{
				break;
			}
		}
		this.friends.Insert(i, friend);
	}

	public void SelectAll()
	{
		UpdateMgr.Inst.StartSequence(DoSelectAll(), SequenceType.Normal);
	}

	IEnumerator DoSelectAll()
	{ 
		// When the child count equals selected plus cooldown plus one, the list is treated as
		// fully selected and cleared; otherwise Select is called on every list item.
		if (this.contentPage.childCount == this.selectedFriends.Count + this.cooldownFriends.Count + 1)
		{
			this.DeselectAll();
		}
		else
		{
			foreach (Transform child in this.contentPage)
			{
				SocialListItem itemInfo = child.GetComponent<SocialListItem>();
				if (itemInfo != null)
				{
					itemInfo.Select();
				}
			}
		}
		yield return null;
	}

	public void DeselectAll()
	{
		// Only items already selected are toggled, so the rest stay unselected.
		foreach (Transform child in this.contentPage)
		{
			SocialListItem itemInfo = child.GetComponent<SocialListItem>();
			if (itemInfo != null)
			{
				if (itemInfo.selected)
				{
					itemInfo.ToggleSelection();
				}
			}
		}
	}

	public void UpdateSelectionCount()
	{
		this.selectionCount.text = string.Format(Text.Inst["socialui_selectioncount"], this.selectedFriends.Count);
	}

	public void RemoveInboxItem(Transform inboxItem)
	{
		// CleanUpInbox waits one frame before it counts the children and lays them out again.
		SceneHelper.Destroy(inboxItem.gameObject, 0f);
		UpdateMgr.Inst.StartSequence(CleanUpInbox(), SequenceType.Normal);
	}

	IEnumerator CleanUpInbox()
	{
		yield return null;
		// Reposition the list items.
		RectTransform itemRect = this.listItem.GetComponent<RectTransform>();
		float dy = itemRect.sizeDelta.y * itemRect.localScale.y + 10;
		// Same layout as the inbox build, but sized by the current child count.
		float pageHeight = Mathf.Max(this.contentPage.childCount * dy + 40, scroller.GetComponent<RectTransform>().sizeDelta.y);
		float y = (pageHeight / 2) - (dy / 2);
		this.contentPage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pageHeight);
		foreach (Transform child in this.contentPage)
		{
			RectTransform rect = child.GetComponent<RectTransform>();
			rect.SetLocalPositionY(y);
			y -= dy;
		}
		yield return null;
	}

	public void SendInvite()
	{
		// Not enabled again here; the next refresh recomputes it.
		this.sendButton.interactable = false;

		this.idsToSend.Clear();
		foreach (var friend in this.selectedFriends)
		{
			this.idsToSend.Add(friend["id"].ToString());
		}

		if (this.idsToSend.Count > 0)
		{
			// Takes the first ids in HashSet enumeration order: with a limit of 50 and 70
			// selected, 50 are sent.
			if (this.idsToSend.Count > SocialUI.Inst.friendsToInviteLimit)
			{
				this.idsToSend = this.idsToSend.GetRange(0, SocialUI.Inst.friendsToInviteLimit);
			}

			// The callback is empty, so the result is not inspected.
			FB.AppRequest(
				message: Text.Inst["socialui_invite_message"],
				to: idsToSend.ToArray(),
				data: KEY_INVITE,
				title: Text.Inst["socialui_invite_title"],
                callback: delegate(IAppRequestResult r)
                {
                });
		}
		else
		{
			GenericDialog.Inst.Alert(Text.Inst["socialui_noselection_title"], Text.Inst["socialui_noselection_message"]);
		}
	}

	public void AskForHelp()
	{
		this.sendButton.interactable = false;
		// Counted on every click, even with nothing selected.
		TriPeaksAnalyticsHelper.savedData.totalTimesFacebookAskHelpClicked++;

        this.idsToSend.Clear();
		foreach (var friend in this.selectedFriends)
		{
			this.idsToSend.Add(friend["id"].ToString());
		}

        // Here the cap is applied before the empty check, unlike SendInvite; neither path calls
        // MarkHelp.
        if (this.idsToSend.Count > SocialUI.Inst.friendsToInviteLimit)
        {
            this.idsToSend = this.idsToSend.GetRange(0, SocialUI.Inst.friendsToInviteLimit);
        }
		
		if (this.idsToSend.Count > 0)
		{
			FB.AppRequest(
				message: Text.Inst["socialui_help_message"],
				to: idsToSend.ToArray(),
				data: KEY_HELP_ME,
				title: Text.Inst["socialui_help_title"],
				callback: delegate(IAppRequestResult r)
				{
				});
		}
		else
		{
			GenericDialog.Inst.Alert(Text.Inst["socialui_noselection_title"], Text.Inst["socialui_noselection_message"]);
		}
	}

	public void HelpAll()
	{
		var ids = new List<string>();
		var requestIDs = new List<string>();

		// Collects the sender ids and request ids of every Asked row, so a single gift request
		// answers them all.
		foreach (Transform child in this.contentPage)
		{
			SocialInboxItem item = child.GetComponent<SocialInboxItem>();
			if (item != null)
			{
				if (item.inboxItemType == SocialInboxItem.InboxItemType.Asked)
				{
					ids.Add(item.friendID);
					requestIDs.Add(item.requestID);
				}
			}
		}

		FB.AppRequest(
			message: Text.Inst["socialui_gift_message"],
			to: ids.ToArray(),
			data: KEY_GIFT,
			title: Text.Inst["socialui_gift_title"],
			callback: delegate(IAppRequestResult r)
			{
				// A null result, an error string, or a raw result containing "error" all count as
				// failure and raise the generic error alert.
				bool done = false;
				if (r == null)
				{
					done = true;
				}
				else if (!string.IsNullOrEmpty(r.Error))
				{
					SocialUI.Log("HelpAll: " + r.Error, 3);
					done = true;
				}
				else if (r.RawResult.Contains("error"))
				{
					done = true;
				}
				else if (!r.Cancelled)
				{
					TriPeaksAnalyticsHelper.savedData.totalTimesFacebookHelpOthersClicked++;

					// parse and send request ids to backend

					try
					{
						var dict = r.ResultDictionary;
						if (dict.ContainsKey("request"))
						{
							// The same request id is logged for each recipient.
							string requestID = r.RequestID;
							foreach (string id in ids)
							{
								// don't care about "to" because we send info to BI indivdually
								TripeaksAnalyticsV2.SendFacebookEvent("help_friend", FacebookAPI.SafeUserId, id, requestID);
							}
						}
					}
					catch (System.Exception ex)
					{
						SocialUI.Log("fb_gift help friend: error in parsing result.Text: " + r.RawResult + " Exception: " + ex, 3);
						done = true;
					}
				}
				else
				{
					return;
				}

				if (!done)
				{
					// delete items only if we don't have error, don't really care if users don't select all
					DeleteRequests(requestIDs);
				}
				else
				{
					GenericDialog.Inst.Alert(Text.Inst["error"], Text.Inst["error_unexpected_msg"]);
				}
			});
	}
	
	/// <summary>
	/// Invited rows are always pressed. Gift rows are pressed until CollectsToday reaches
	/// collectHelpLimit; then an alert shows and break ends the whole loop, so later rows of either
	/// type are skipped.
	/// </summary>
	public void CollectAll()
	{
		foreach (Transform child in this.contentPage)
		{
			SocialInboxItem item = child.GetComponent<SocialInboxItem>();
			if (item != null)
			{
				if (item.inboxItemType == SocialInboxItem.InboxItemType.Invited)
				{
					item.OnButtonPressed();
				}
				else if (item.inboxItemType == SocialInboxItem.InboxItemType.Gift)
				{
					if (this.CollectsToday() >= SocialUI.Inst.collectHelpLimit)
					{
						GenericDialog.Inst.Alert(
							Text.Inst["socialui_collecthelplimit_title"],
							string.Format(Text.Inst["socialui_collecthelplimit_message"], SocialUI.Inst.collectHelpLimit));

						break;
					}
					else
					{
						item.OnButtonPressed();
					}
				}
			}
		}
	}

	void DeleteRequests(List<string> requestIDs)
	{
		UpdateMgr.Inst.StartSequence(DoDeleteRequests(requestIDs), SequenceType.Normal);
	}

	IEnumerator DoDeleteRequests(List<string> requestIDs)
	{
		// Each callback counts one response, whatever its outcome.
		int responseCount = 0;
		foreach (string requestID in requestIDs)
		{
			FB.API(requestID, HttpMethod.DELETE, delegate(IGraphResult r)
			{
				if (r == null)
				{
					TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK);
				}
				else if (!string.IsNullOrEmpty(r.Error))
				{
					SocialUI.Log("DeleteRequests: " + r.Error, 3);
				}
				responseCount++;
			});
		}

		int elapsedFrames = 0;
		// Waits until every delete has answered or 300 frames have passed, then refreshes; if 3
		// are sent and only 2 answer, the refresh comes after 300 frames.
		while (elapsedFrames < 300 && responseCount < requestIDs.Count)
		{
			elapsedFrames++;
			yield return null;
		}
		this.Refresh();
		yield return null;
	}
}
