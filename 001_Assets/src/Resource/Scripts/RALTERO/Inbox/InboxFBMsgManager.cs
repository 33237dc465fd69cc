/*
 * Turns the player's pending Facebook app requests, fetched from the Graph API's /me/apprequests,
 * into inbox list items and counts. Each fetch first passes the raw request list through
 * FilterDuplicate, which keeps one request per sender and type and deletes the rest on Facebook.
 * Initialize then routes each kept request by its data key to the message tab (help, invite) or
 * the rewards tab (gift, accepted). Help and gift requests are grouped: the first one seen becomes
 * a parent shown in the list, and later ones are recorded as children in the parent-child
 * dictionaries. The created GameObjects are cached, so a later call without a forced refresh
 * rebuilds the tab from them instead of fetching again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;

public class InboxFBMsgManager : MonoBehaviour {
	/// <summary>
	/// Each request's data field is compared against these four keys. A request with any other
	/// value survives the filter but gets no list item and is not counted.
	/// </summary>
	public const string KEY_HELP_ME = "TikiIsland_HelpMe";
	public const string KEY_GIFT = "TikiIsland_Gift";
	public const string KEY_INVITE = "TikiIsland_Invite";
	public const string KEY_ACCEPTED = "TikiIsland_InviteAccepted";
	/// <summary>
	/// Set in Awake. Other code reaches the manager through it.
	/// </summary>
	public static InboxFBMsgManager Inst = null;
	public readonly int giftReward = 3000;
	public readonly int collectHelpLimit = 10;
	public readonly int joinedReward = 15000;
	/// <summary>
	/// Counts consecutive null ResultDictionary replies in UpdateInboxFBRequest. It is reset to 0
	/// after the third such reply or when a callback completes.
	/// </summary>
	private int updateinboxRetry = 0;
	private bool isUpdating = false;
	/// <summary>
	/// The same counter, kept separately for GetFBReqCount.
	/// </summary>
	private int fbreqRetry = 0;

	/// <summary>
	/// Item GameObjects built for the message tab. LoadFriendItem reuses them, and while the list
	/// is non-empty it stops UpdateInboxFBRequest from forcing a fetch.
	/// </summary>
	public List<GameObject> fbMsgList = new List<GameObject>();
	public List<GameObject> fbRewardsList = new List<GameObject>();

	// master is help me, so the dict key is the 'help me' fb post id
	public Dictionary< string, List<string[]> > helpParentChildPair = new Dictionary<string, List<string[]>>();
	// master is the gift, so the dict key is the 'gift' fb post id
	public Dictionary< string, List<string[]> > giftParentChildPair = new Dictionary<string, List<string[]>>();

	void Awake() {
		// A second copy destroys its own GameObject and leaves the first registered instance in
		// place.
		if (Inst != null) {
			Debug.LogError("Multiple instance of InboxTabUIController ...");
			UnityEngine.Object.Destroy(this.gameObject);
			return;
		}
		Inst = this;
	}

	public string GiftRewardString(int factor = 1) {
		// N0 formats with group separators and no decimals in the current culture. For example,
		// factor 2 gives 6000, shown as "6,000" under an English culture.
		return (giftReward * factor).ToString("N0");
	}

	public string JoinedRewardString() {
		return joinedReward.ToString("N0");
	}

	// get fb messages
	public void UpdateInboxFBRequest(Delegates.Action handler = null, bool forceRefresh = false, int limit = 25) {
		// The handler still runs when the player is not logged in, so callers waiting on it can
		// continue.
		if (!FB.IsLoggedIn) {
			if (handler != null) {
				handler();
			}
			return;
		}

		// A tab whose cached list is empty always fetches, whatever forceRefresh says.
		if (InboxManager.Inst.activeTab == InboxManager.Inst.msgTab) {
			if (fbMsgList.Count == 0) {
				forceRefresh = true;
			}
		} else if ((InboxManager.Inst.activeTab == InboxManager.Inst.rewardsTab) && fbRewardsList.Count == 0) {
			forceRefresh = true;
		}

		if (forceRefresh) {
			this.isUpdating = true;
			// The callback runs later, so the handler is invoked from inside it, either directly
			// or through the retried call, rather than after FB.API returns.
			FB.API("/me/apprequests?access_token=" + FacebookAPI.SafeTokenString, HttpMethod.GET, delegate(IGraphResult r) {

				this.isUpdating = false;
				// because GetFBReqCount use the same API,
				// still need to continue when there's no singleton created
				if (InboxUIController.Inst == null) {
					if (handler != null) {
						handler();
					}
					return;
				}
				if (r == null) {
					TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
				}
				else if (!string.IsNullOrEmpty(r.Error)) {
					TPL.Warn("requests: " + r.Error);
				}
				else {
					var result = r.ResultDictionary;
					if (result == null) {
						// The first and second null dictionaries each start a new request with the
						// same arguments. The third resets the counter and calls the handler. The
						// return keeps the handler from firing more than once.
						this.updateinboxRetry++;
						if (this.updateinboxRetry < 3) {
							this.UpdateInboxFBRequest(handler, forceRefresh, limit);
						}
						else {
							this.updateinboxRetry = 0;
							if (handler != null) {
								handler();
							}
						}
						return;
					}

					if (!result.ContainsKey("data")) {
						if (handler != null) {
							handler();
						}
						return;
					}

					List<System.Object> data = (List<System.Object>)result["data"];
					// Duplicates are removed, and deleted on Facebook, before any item is built,
					// so the limit counts only kept requests. With limit 25 and 30 kept requests,
					// the last 5 get no item.
					var validData = this.FilterDuplicate(data);
					if (!this.isUpdating) {
						for (int i = 0; i < Mathf.Min(validData.Count, limit); i++) {
							System.Object item = validData[i];
							Dictionary<string, System.Object> request = (Dictionary<string,System.Object>)item;
							this.CreateFBItem(request);
						}
					}

				}

				this.updateinboxRetry = 0;
				if (handler != null) {
					handler();
				}

			}, null);
		} else {
			this.LoadFriendItem();
			if (handler != null) {
				handler();
			}
		}

	}

	/// <summary>
	/// Requests lacking from, data or id are skipped without an item.
	/// </summary>
	private void CreateFBItem(Dictionary<string, System.Object> request) {

		if (request.ContainsKey("from")) {
			Dictionary<string, System.Object> friend = (Dictionary<string, System.Object>)request["from"];
			if (request.ContainsKey("data") && request.ContainsKey("id")) {
				string data1 = (string)request["data"];
				string requestID = (string)request["id"];
				this.Initialize(data1, requestID, friend);
			}
		}
	}

	/// <summary>
	/// Rebuilds the active tab from the cached GameObjects, passing each one back so Initialize
	/// reuses it instead of taking a new list item.
	/// </summary>
	private void LoadFriendItem() {
		if (InboxManager.Inst.activeTab == InboxManager.Inst.msgTab) {
			foreach (var fbMsg in this.fbMsgList) {
				GameObject g = InboxManager.Inst.GetInboxListItem(fbMsg);
				var gUI = g.GetComponent<InboxListItemUIController>();
				var fUI = gUI.fbMsgUIController;
				this.Initialize(fUI.requestKey, fUI.requestID, fUI.friend, g);
			}
		} else if (InboxManager.Inst.activeTab == InboxManager.Inst.rewardsTab) {
			foreach (var fbMsg in this.fbRewardsList) {
				GameObject g = InboxManager.Inst.GetInboxListItem(fbMsg);
				var gUI = g.GetComponent<InboxListItemUIController>();
				var fUI = gUI.fbCoinUIController;
				this.Initialize(fUI.requestKey, fUI.requestID, fUI.friend, g);
			}
		}
	}

	/// <summary>
	/// Help and invite requests act only while the message tab is active, and gift and accepted
	/// only on the rewards tab; otherwise the request is ignored. For help and gift, only the
	/// request that arrives while the matching dictionary is empty becomes a parent with an item.
	/// Later ones go to AddUniqueRequestData and return without an item.
	/// </summary>
	private void Initialize(string requestKey, string requestID, Dictionary<string, System.Object> friend, GameObject msgGO = null) {
		string fbId = friend["id"].ToString();
		switch (requestKey) {
			case KEY_HELP_ME:
				if (InboxManager.Inst.activeTab == InboxManager.Inst.msgTab) {
					// With help requests A then B, A is added as the parent with an empty child
					// list and shown. B then lands in A's child list as {key, B, sender id}.
					if (this.helpParentChildPair.Count == 0) {
						this.helpParentChildPair.Add(requestID, new List<string[]>());
					} else {
						AddUniqueRequestData(this.helpParentChildPair, requestKey, requestID, fbId);
						return;
					}
					// A null msgGO means a fresh item from InboxManager. LoadFriendItem passes in
					// an existing one.
					if (msgGO == null) {
						msgGO = InboxManager.Inst.GetInboxListItem();
					}
					InitializeFBMsgController(msgGO, requestKey, requestID, friend);
					// The Contains check keeps a reused GameObject from being listed twice.
					if (!this.fbMsgList.Contains(msgGO)) {
						this.fbMsgList.Add(msgGO);
					}
				}
				break;
			case KEY_INVITE:
				if (InboxManager.Inst.activeTab == InboxManager.Inst.msgTab) {
					if (msgGO == null) {
						msgGO = InboxManager.Inst.GetInboxListItem();
					}
					InitializeFBMsgController(msgGO, requestKey, requestID, friend);
					if (!this.fbMsgList.Contains(msgGO)) {
						this.fbMsgList.Add(msgGO);
					}
				}
				break;
			case KEY_GIFT:
				if (InboxManager.Inst.activeTab == InboxManager.Inst.rewardsTab) {
					if (this.giftParentChildPair.Count == 0) {
						this.giftParentChildPair.Add(requestID, new List<string[]>());
					} else {
						AddUniqueRequestData(this.giftParentChildPair, requestKey, requestID, fbId);
						return;
					}
					if (msgGO == null) {
						msgGO = InboxManager.Inst.GetInboxListItem();
					}
					InitializeFBRewardsController(msgGO, requestKey, requestID, friend);
					if (!this.fbRewardsList.Contains(msgGO)) {
						this.fbRewardsList.Add(msgGO);
					}
				}
				break;
			case KEY_ACCEPTED:
				if (InboxManager.Inst.activeTab == InboxManager.Inst.rewardsTab) {
					if (msgGO == null) {
						msgGO = InboxManager.Inst.GetInboxListItem();
					}
					InitializeFBRewardsController(msgGO, requestKey, requestID, friend);
					if (!this.fbRewardsList.Contains(msgGO)) {
						this.fbRewardsList.Add(msgGO);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Enables the message sub-controller on the item, then passes it the request data and the
	/// owning item controller.
	/// </summary>
	private void InitializeFBMsgController(GameObject msgGO, string requestKey, string requestID, Dictionary<string, System.Object> friend) {
		InboxListItemUIController itemUIController = msgGO.GetComponent<InboxListItemUIController>();
		var fbMsg = itemUIController.fbMsgUIController;
		itemUIController.EnableUIController(fbMsg);
		fbMsg.Initialize(requestKey, requestID, friend, itemUIController);
	}

	private void InitializeFBRewardsController(GameObject msgGO, string requestKey, string requestID, Dictionary<string, System.Object> friend) {
		InboxListItemUIController itemUIController = msgGO.GetComponent<InboxListItemUIController>();
		var fbCoin = itemUIController.fbCoinUIController;
		itemUIController.EnableUIController(fbCoin);
		fbCoin.Initialize(requestKey, requestID, friend, itemUIController);
	}

	/// <summary>
	/// Keeps the first request per sender within each of the four types and drops later ones,
	/// issuing a Graph API DELETE on each dropped request's id. For example, gifts from one sender
	/// with ids 1 then 2 keep 1 and delete 2, while a gift and a help from that sender are both
	/// kept. Requests without from are logged and dropped; those with from but lacking data or id
	/// are dropped silently.
	/// </summary>
	private List<System.Object> FilterDuplicate(List<System.Object> data) {
		List<System.Object> validData = new List<object>();

		var giftUniqueMsg = new List<String>();
		var helpUniqueMsg = new List<String>();
		var inviteUniqueMsg = new List<String>();
		var inviteAcceptedUniqueMsg = new List<string>();

		for (int i = 0; i < data.Count; i++) {
			System.Object item = data[i];
			Dictionary<string, System.Object> request = (Dictionary<string,System.Object>)item;
			if (request.ContainsKey("from")) {
				Dictionary<string, System.Object> friend = (Dictionary<string, System.Object>)request["from"];
				if (request.ContainsKey("data") && request.ContainsKey("id")) {
					string fbId = friend["id"].ToString();
					bool isDuplicate = false;
					string data1 = (string)request["data"];
					string requestID = (string)request["id"];
					switch (data1) {
						case KEY_GIFT:
							if (!giftUniqueMsg.Contains(fbId)) {
								giftUniqueMsg.Add(fbId);
							} else {
								isDuplicate = true;
							}
							break;
						case KEY_HELP_ME:
							if (!helpUniqueMsg.Contains(fbId)) {
								helpUniqueMsg.Add(fbId);
							} else {
								isDuplicate = true;
							}
							break;
						case KEY_INVITE:
							if (!inviteUniqueMsg.Contains(fbId)) {
								inviteUniqueMsg.Add(fbId);
							} else {
								isDuplicate = true;
							}
							break;
						case KEY_ACCEPTED:
							if (!inviteAcceptedUniqueMsg.Contains(fbId)) {
								inviteAcceptedUniqueMsg.Add(fbId);
							} else {
								isDuplicate = true;
							}
							break;

					}
					// The delete is sent with no callback, so its outcome is not checked and the
					// item is dropped either way.
					if (isDuplicate) {
						FB.API(requestID, HttpMethod.DELETE, null);
					} else {
						validData.Add(item);
					}
				}
			} else {
				TPL.Error("FBResult: from dictionary has no data");
			}
		}
		return validData;
	}

	/// <summary>
	/// Runs its own Graph API fetch and reports (non-gift count, gift-group count) to the handler.
	/// It reports (0, 0) when not logged in, on a null or error result, after three null
	/// dictionaries, or when there is no data.
	/// </summary>
	public void GetFBReqCount(Delegates.Action<int, int> handler) {
		if (!FB.IsLoggedIn) {
			if (handler != null) {
				handler(0, 0);
			}
			return;
		}

		// Created once per call and captured by the callback. A retry builds a fresh pair in its
		// own call.
		var helpUniqueMsg = new Dictionary<string, List<string[]>>();
		var giftUniqueMsg = new Dictionary<string, List<string[]>>();

		FB.API("/me/apprequests?access_token=" + FacebookAPI.SafeTokenString, HttpMethod.GET, delegate(IGraphResult r) {
			int totalMsg = 0;
			if (r == null) {
				TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
			}
			else if (!string.IsNullOrEmpty(r.Error)) {
				TPL.Warn("requests: " + r.Error);
			}
			else {
				var result = r.ResultDictionary;
				if (result == null) {
					this.fbreqRetry++;
					if (this.fbreqRetry < 3) {
						this.GetFBReqCount(handler);
					}
					else {
						this.fbreqRetry = 0;
						if (handler != null) {
							handler(0, 0);
						}
					}
					return;
				}

				if (!result.ContainsKey("data")) {
					if (handler != null) {
						handler(0, 0);
					}
					return;
				}

				List<System.Object> data = (List<System.Object>)result["data"];
				var validData = this.FilterDuplicate(data);
				// Example: two help requests from different senders, three invites, one gift and
				// one accepted give totalMsg 5 (the first help, three invites and the gift) and
				// one gift-group key, so the handler gets (4, 1).
				for (int i = 0; i < validData.Count; i++) {
					System.Object item = validData[i];
					Dictionary<string, System.Object> request = (Dictionary<string,System.Object>)item;
					if (this.IsUniqueRequest(request, helpUniqueMsg, giftUniqueMsg)) {
							totalMsg++;
					}
				}
			}
			this.fbreqRetry = 0;
			if (handler != null) {
				handler(totalMsg - giftUniqueMsg.Count, giftUniqueMsg.Count);
			}
		}, null);
	}

	/// <summary>
	/// Records requestID as a child under every parent key whose child list does not already hold a
	/// pair with that id at index 1. Each child is stored as {requestKey, requestID, fbId}. A
	/// requestID that is itself a parent is ignored.
	/// </summary>
	private void AddUniqueRequestData(Dictionary< string, List<string[]> > dataDict, string requestKey, string requestID, string fbId) {
		if (dataDict.ContainsKey(requestID)) {
			return;
		}
		foreach (var key in dataDict.Keys) { // parent id
			var childPairList = dataDict[key];
			var foundDuplicate = true;
			foreach (var childPair in childPairList) {
				if (null != childPair) {
					var id = childPair[1];
					if (id == requestID) {
						foundDuplicate = false;
					}
				}
			}
			if (foundDuplicate) {
				var newPair = new String[3] { requestKey, requestID, fbId};
				dataDict[key].Add(newPair);
			}
		}
	}

	/// <summary>
	/// Returns true only for requests that count: every invite, the first help, and the first gift
	/// or accepted. Gift and accepted share one dictionary, so an accepted that arrives after a
	/// gift is grouped as its child. Other requests become children via AddUniqueRequestData, and
	/// requests with missing fields or unknown keys return false.
	/// </summary>
	private bool IsUniqueRequest(Dictionary<string, System.Object> request, Dictionary< string, List<string[]> > helpUniqueMsg, Dictionary< string, List<string[]> > giftUniqueMsg) {
		if (!request.ContainsKey("from") || !request.ContainsKey("data") || !request.ContainsKey("id")) {
			return false;
		}
		Dictionary<string, System.Object> friend = (Dictionary<string, System.Object>)request["from"];
		string fbId = friend["id"].ToString();
		string data = (string)request["data"];
		string requestID = (string)request["id"];

		switch (data) {
			case KEY_HELP_ME:
				if (helpUniqueMsg.Count == 0) {
					helpUniqueMsg.Add(requestID, new List<string[]>());
					return true;
				} else {
					AddUniqueRequestData(helpUniqueMsg, data, requestID, fbId);
					return false;
				}
			case KEY_INVITE:
				return true;
			case KEY_GIFT:
			case KEY_ACCEPTED:
				if (giftUniqueMsg.Count == 0) {
					giftUniqueMsg.Add(requestID, new List<string[]>());
					return true;
				} else {
					AddUniqueRequestData(giftUniqueMsg, data, requestID, fbId);
					return false;
				}
		}

		return false;
	}

}
