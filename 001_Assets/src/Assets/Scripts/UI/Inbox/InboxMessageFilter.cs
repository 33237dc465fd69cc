/*
 * Sorts inbox messages into groups and decides which club-related ones are redundant or stale,
 * reporting them through two deletion lists. Each SortMessages overload calls Reset, then the
 * matching OrganizeMsgs to fill the instance's lists and type buckets, then
 * FilterDuplicateMsgsPerType. That method fetches the player's club, runs one duplicate check per
 * message type, and then runs SolveConflictMsgs. The coroutine yields every frame until that
 * callback fires, then hands lists or counts to the caller. All state lives on the instance and is
 * cleared by Reset, so two sorts running on the same instance at once overwrite each other's
 * results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InboxMessageFilter
{

	private static InboxMessageFilter inst;
	/// <summary>
	/// Lazily creates the shared instance on first read.
	/// </summary>
	public static InboxMessageFilter Inst {
		get 
		{
			if (inst == null) {
				inst = new InboxMessageFilter();
			}

			return inst;
		}
	}

	/// <summary>
	/// Holds the non-gift messages grouped by their type string; only these buckets are fed to the
	/// duplicate checks.
	/// </summary>
	private Dictionary<string, List<InboxMessageModel>> msgTypeToMsgModelDict = new Dictionary<string, List<InboxMessageModel>>();
	/// <summary>
	/// Ids of the regular messages from the array path; only its count is reported.
	/// </summary>
	private List<string> msgs = new List<string> ();
	/// <summary>
	/// Later messages whose key was already taken by an earlier message of the same type; the first
	/// message for a key is never added here.
	/// </summary>
	private List<string> msgIdsToDelete = new List<string> ();
	/// <summary>
	/// Messages made obsolete by the player's club state, by a repeated sender and club pair, or by
	/// a kept request_confirm for the same club.
	/// </summary>
	private List<string> markForImmediateDeletion = new List<string> ();
	/// <summary>
	/// This list and the two below count the gift, gift_thank and club_free_gift messages; those
	/// messages never reach the type buckets or the duplicate checks.
	/// </summary>
	private List<string> transferToRewards = new List<string> (); 
	private List<string> thankMsgList = new List<string> (); 
	private List<string> freeGiftList = new List<string> (); 
	/// <summary>
	/// Maps the first message id seen for each key to the ids of its later duplicates; a first
	/// message with no duplicates maps to null.
	/// </summary>
	public Dictionary<string, List<string>> msgDependencyDict = new Dictionary<string, List<string>>();

	public InboxMessageFilter ()
	{
	}

	/// <summary>
	/// Passes the instance's own lists to the handler rather than copies, so a caller that keeps
	/// them will see them emptied by the next Reset.
	/// </summary>
	public IEnumerator SortMessages(List<GameObject> msgObjs, Delegates.Action<List<string>, List<string>> handler) 
	{
		Reset ();
		OrganizeMsgs(msgObjs);
		bool isFilterDupDone = false;

		FilterDuplicateMsgsPerType(() => {
			isFilterDupDone = true;
		});

		// Polls once per frame; if the club lookup never calls back, the loop never ends and the
		// handler is not called.
		while(isFilterDupDone != true) 
		{
			yield return null;
		}
		if (handler != null)
			handler (msgIdsToDelete, markForImmediateDeletion);
	}

	/// <summary>
	/// Reports six counts in order: regular ids, duplicates, immediate deletions, gifts, thank
	/// messages, free gifts.
	/// </summary>
	public IEnumerator SortMessages(InboxMessageModel[] msgModels, Delegates.Action<int, int, int, int, int, int> handler) 
	{	
		Reset ();
		OrganizeMsgs(msgModels);
		int msgCount = msgs.Count;	
		bool isFilterDupDone = false;
		FilterDuplicateMsgsPerType(() => {
			isFilterDupDone = true;
		});

		while(isFilterDupDone != true) 
		{
			yield return null;
		}

		if (handler != null)
			handler (msgCount, msgIdsToDelete.Count, markForImmediateDeletion.Count, transferToRewards.Count, thankMsgList.Count, freeGiftList.Count);
	}

	private void OrganizeMsgs(InboxMessageModel[] msgModels)
	{
		// A null array yields empty results; null entries are skipped below.
		if (msgModels == null)
			return;

		foreach (InboxMessageModel model in msgModels) {

			if (model == null) continue;
			string type = model.type;

			if (type == "gift")
			{
				if(transferToRewards.Contains(model.msgId) == false)
				{
					transferToRewards.Add(model.msgId);	
				}
			}
			else if (type == "gift_thank")
			{
				if(thankMsgList.Contains(model.msgId) == false)
				{
					thankMsgList.Add(model.msgId);	
				}
			}
			else if(type == "club_free_gift")
			{
				// A club_free_gift is counted only when the configured unlock gift box id is set
				// and resolves to a gift box config; otherwise it is neither counted nor bucketed.
				if(!string.IsNullOrEmpty(GiftShopDBCfg.Inst.UnlockGiftboxId))
				{
					GiftBoxCfg gift = GiftBoxDBCfg.Inst.GetGiftBoxById(GiftShopDBCfg.Inst.UnlockGiftboxId);
					if(gift != null && freeGiftList.Contains(model.msgId) == false)
					{
						freeGiftList.Add(model.msgId);	
					}
				}
			}
			else
			{
				if(msgs.Contains(model.msgId) == false)
				{
					msgs.Add(model.msgId);
				}	

				// Creates the bucket on the first message of a type and skips a model that is
				// already in it.
				if (msgTypeToMsgModelDict.ContainsKey (type) == false) {
					msgTypeToMsgModelDict.Add (type, new List<InboxMessageModel>{ model });
				} else if (msgTypeToMsgModelDict[type].Contains(model) == false) {
					msgTypeToMsgModelDict [type].Add (model);
				}
			}
		}
	}



	/// <summary>
	/// Unlike the array overload, this path does not split off gifts and does not fill msgs, and it
	/// skips every item when the club feature is off, leaving the filter nothing to check.
	/// </summary>
	private void OrganizeMsgs(List<GameObject> msgObjs)
	{
		foreach (GameObject msgObj in msgObjs) {
			InboxListItemUIController ctlr = msgObj.GetComponent<InboxListItemUIController> ();
			InboxMessageModel model = ctlr.activeController.msgModel;

			if (model == null || !ClubsCfg.Inst.CLUB_FEATURE_ON) continue;

			string type = model.type;
			if (msgTypeToMsgModelDict.ContainsKey (type) == false) {
				msgTypeToMsgModelDict.Add (type, new List<InboxMessageModel>{ model });
			} else if (msgTypeToMsgModelDict[type].Contains(model) == false) {
				msgTypeToMsgModelDict [type].Add (model);
			}
		}	
	}

	// Filter between duplicate actions that shouldn't exist at the same time * cache conflicted with each other per type and decide which one to delete
	private void FilterDuplicateMsgsPerType(Delegates.Action handler)
	{
		// Initialize a cache dictionary per action type
		Dictionary<string, string> inviteClubIdToMsgId = new Dictionary<string, string>();
		Dictionary<string, string> pendingReqClubIdToMsgId = new Dictionary<string, string>();
		Dictionary<string, string> recommendClubIdToMsgId = new Dictionary<string, string>();
		Dictionary<string, string> requesterIdToMsgId = new Dictionary<string, string>();
		Dictionary<string, string> reqConfirmClubIdToMsgId = new Dictionary<string, string>();
		List<string[]> senderRecClubIdPair = new List<string[]> ();
		List<string[]> senderInviteClubIdPair = new List<string[]> ();
		// All filtering runs inside the club lookup callback; the checks treat a null club model
		// as the player having no club.
		ClubsOperationManager.Inst.GetClubByUserId (PlayerData.GetPlayerData ().userId, (clubInfoResponse, clubError) => {
			// The deletion lists are still empty from Reset here, so any error other than
			// NOT_FOUND ends with nothing marked; NOT_FOUND falls through and runs the checks.
			if (clubError != null && clubError.code != GAENetworkError.NOT_FOUND) {
				// Club state unknown, keep all messages for now
				if (handler != null)
					handler();
				return;
			}
			foreach (string type in msgTypeToMsgModelDict.Keys) {
				List<InboxMessageModel> currentList = msgTypeToMsgModelDict [type];
				foreach (InboxMessageModel msgModel in currentList) {
					// Each message's data string is parsed as a JSON object; types without a case
					// below are parsed and then ignored.
					var msgData = (Dictionary<string, object>) MiniJSON.Json.Deserialize(msgModel.data);	


					switch (type) {

						case "invite":
							CheckDupInvite (msgData, msgModel, clubInfoResponse, inviteClubIdToMsgId, senderInviteClubIdPair);
							break;
						case "pending_request":
							CheckDupPendingReq (msgData, msgModel, clubInfoResponse, pendingReqClubIdToMsgId);
							break;
						case "recommend":
							CheckDupRecommend (msgData, msgModel, clubInfoResponse, recommendClubIdToMsgId, senderRecClubIdPair);
							break;
						case "request":
							CheckDupRequest (msgData, msgModel, clubInfoResponse, requesterIdToMsgId);
							break;
						case "request_confirm":
							CheckDupReqConfirm (msgData, msgModel, clubInfoResponse, reqConfirmClubIdToMsgId);
							break;	
					}

				}
			}

			SolveConflictMsgs(inviteClubIdToMsgId, pendingReqClubIdToMsgId, recommendClubIdToMsgId, requesterIdToMsgId, reqConfirmClubIdToMsgId);

			if (handler != null)
				handler();
		}, false);

	}

	/// <summary>
	/// Handles pending_request messages keyed by clubId; a message without clubId is left alone.
	/// </summary>
	private void CheckDupPendingReq (Dictionary<string, object> msgData, InboxMessageModel msgModel, ClubModel myClubModel, Dictionary<string, string> pendingReqClubIdToMsgId)
	{

		object val;
		bool success = msgData.TryGetValue ("clubId", out val);
		if (success) {
			// Example: a player in club A gets a pending request for club B marked for immediate
			// deletion, while requests for A go through the duplicate logic.
			if (myClubModel != null && myClubModel.clubId != val.ToString ()) {
				// Already in another club, delete msg immediately
				markForImmediateDeletion.Add (msgModel.msgId);
			} else if (pendingReqClubIdToMsgId.ContainsKey (val.ToString ())) {
				if (!msgIdsToDelete.Contains (msgModel.msgId))
					msgIdsToDelete.Add (msgModel.msgId);
				
				string parentMsgId = pendingReqClubIdToMsgId [val.ToString ()];
				MaintainDependency (parentMsgId, msgModel.msgId);
			} else {
				pendingReqClubIdToMsgId.Add (val.ToString (), msgModel.msgId);
				MaintainDependency (null, msgModel.msgId);
			}
		}
	}

	/// <summary>
	/// Handles recommend messages, which need both clubId and senderId. A repeated sender and club
	/// pair is deleted immediately and returns before the club-level check. Example: S1 recommends
	/// C1, then S2 recommends C1, then S1 recommends C1 again. The first message is kept, the
	/// second becomes a duplicate child of the first, and the third is marked for immediate
	/// deletion.
	/// </summary>
	private void CheckDupRecommend (Dictionary<string, object> msgData, InboxMessageModel msgModel, ClubModel myClubModel, Dictionary<string, string> recommendClubIdToMsgId, List<string[]> senderRecClubIdPair)
	{
		object clubIdVal;
		bool clubIdSuccess = msgData.TryGetValue ("clubId", out clubIdVal);
		object senderIdVal;
		bool senderIdSuccess = msgData.TryGetValue ("senderId", out senderIdVal);
		if (clubIdSuccess) {
			if (senderIdSuccess) {

				// Check if player already seen the same suggestion
				bool isDupSenderRecClubId = false;
				foreach (string[] val in senderRecClubIdPair)
				{
					if(val != null)
					{
						if(val[0] == senderIdVal.ToString() && val[1] == clubIdVal.ToString())
						{
							isDupSenderRecClubId = true;
							break;
						}
					} 
				}

				if(!isDupSenderRecClubId)
				{
					senderRecClubIdPair.Add(new string[]{senderIdVal.ToString(), clubIdVal.ToString()});	
				}else
				{
					markForImmediateDeletion.Add (msgModel.msgId);
					return;
				}

				// A recommendation for the player's own club is not recorded in the map, so later
				// ones for the same club also land in this branch.
				if (myClubModel != null && myClubModel.clubId == clubIdVal.ToString ()) {
					// Already in the club, delete msg immediately
					markForImmediateDeletion.Add (msgModel.msgId);
				} else if (recommendClubIdToMsgId.ContainsKey (clubIdVal.ToString ())) {
					if (!msgIdsToDelete.Contains (msgModel.msgId))
						msgIdsToDelete.Add (msgModel.msgId);

					string parentMsgId = recommendClubIdToMsgId [clubIdVal.ToString ()];
					MaintainDependency (parentMsgId, msgModel.msgId);
				} else {
					recommendClubIdToMsgId.Add (clubIdVal.ToString (), msgModel.msgId);
					MaintainDependency (null, msgModel.msgId);
				}
			}
		}
	}

	/// <summary>
	/// Handles request_confirm messages; a kept confirm's club id is later used by
	/// SolveConflictMsgs to drop matching pending requests and recommendations.
	/// </summary>
	private void CheckDupReqConfirm (Dictionary<string, object> msgData, InboxMessageModel msgModel, ClubModel myClubModel, Dictionary<string, string> reqConfirmClubIdToMsgId)
	{
		object val;
		bool success = msgData.TryGetValue ("clubId", out val);
		if (success) {
			if (myClubModel != null && myClubModel.clubId == val.ToString ()) {
				// Already in the club, delete msg immediately
				markForImmediateDeletion.Add (msgModel.msgId);
			} else if (reqConfirmClubIdToMsgId.ContainsKey (val.ToString ())) {
				if (!msgIdsToDelete.Contains (msgModel.msgId))
					msgIdsToDelete.Add (msgModel.msgId);

				string parentMsgId = reqConfirmClubIdToMsgId [val.ToString ()];
				MaintainDependency (parentMsgId, msgModel.msgId);
			} else {
				reqConfirmClubIdToMsgId.Add (val.ToString (), msgModel.msgId);
				MaintainDependency (null, msgModel.msgId);
			}
		}
	}

	/// <summary>
	/// Handles invite messages with the same sender and club pair rule as recommend, but with its
	/// own pair list and map.
	/// </summary>
	private void CheckDupInvite (Dictionary<string, object> msgData, InboxMessageModel msgModel, ClubModel myClubModel, Dictionary<string, string> inviteClubIdToMsgId, List<string[]> senderInviteClubIdPair)
	{
		object senderVal;
		bool senderSuccess = msgData.TryGetValue ("senderId", out senderVal);
		object clubVal;
		bool clubSuccess = msgData.TryGetValue ("clubId", out clubVal);
		if (senderSuccess) {
			if (clubSuccess) {
				// Check if player already seen the same suggestion
				bool isDupSenderInviteClubId = false;
				foreach (string[] val in senderInviteClubIdPair)
				{
					if(val != null)
					{
						if(val[0] == senderVal.ToString() && val[1] == clubVal.ToString())
						{
							isDupSenderInviteClubId = true;
							break;
						}
					} 
				}

				if(!isDupSenderInviteClubId)
				{
					senderInviteClubIdPair.Add(new string[]{senderVal.ToString(), clubVal.ToString()});	
				}else
				{
					markForImmediateDeletion.Add (msgModel.msgId);
					return;
				}

				if (myClubModel != null && myClubModel.clubId == clubVal.ToString ()) {
					// Already in the club, delete msg immediately
					markForImmediateDeletion.Add (msgModel.msgId);
					return;
				} else if (inviteClubIdToMsgId.ContainsKey (clubVal.ToString ())) {
					if (!msgIdsToDelete.Contains (msgModel.msgId))
						msgIdsToDelete.Add (msgModel.msgId);

					string value = inviteClubIdToMsgId [clubVal.ToString ()];
					string parentMsgId = value;
					MaintainDependency (parentMsgId, msgModel.msgId);
				} else {
					inviteClubIdToMsgId.Add (clubVal.ToString (), msgModel.msgId);
					MaintainDependency (null, msgModel.msgId);
				}
			}
		}
	}

	/// <summary>
	/// Handles request messages. One is kept only while the player owns the club the message
	/// belongs to, and requests are deduplicated by requesterId. A message without requesterId is
	/// left untouched.
	/// </summary>
	private void CheckDupRequest (Dictionary<string, object> msgData, InboxMessageModel msgModel, ClubModel myClubModel, Dictionary<string, string> requesterIdToMsgId)
	{
		object val;
		bool success = msgData.TryGetValue ("requesterId", out val);
		string ownedClubId = InboxMessageModel.GetClubId (msgModel);
		if (success) {
			// With no club model every request is marked for immediate deletion.
			if (myClubModel == null || myClubModel.clubId != ownedClubId || myClubModel.ownerId != PlayerData.GetPlayerData ().userId) {
				// Club no longer owns by this players
				markForImmediateDeletion.Add (msgModel.msgId);
			} else if (requesterIdToMsgId.ContainsKey (val.ToString ())) {
				if (!msgIdsToDelete.Contains (msgModel.msgId))
					msgIdsToDelete.Add (msgModel.msgId);

				string parentMsgId = requesterIdToMsgId [val.ToString ()];
				MaintainDependency (parentMsgId, msgModel.msgId);
			} else {
				requesterIdToMsgId.Add (val.ToString (), msgModel.msgId);
				MaintainDependency (null, msgModel.msgId);
			}
		}

	}

	/// <summary>
	/// Only the kept message for each club enters these maps, so for each club with a kept
	/// request_confirm, only the kept pending_request and recommend are marked here; their
	/// duplicates stay only in msgIdsToDelete. Example: a confirm for C1 plus a pending request for
	/// C1 marks that pending request.
	/// </summary>
	private void SolveConflictMsgs(Dictionary<string, string> clubIdInviterPair, Dictionary<string, string> pendingReqUniqueMsg, Dictionary<string, string> recommendUniqueMsg, Dictionary<string, string> requesterClubIdPair, Dictionary<string, string> reqConfirmUniqueMsg)
	{
		
		// Mark all pending requests and recommemnds that conflicted with a request confirm msg
		foreach (string id in reqConfirmUniqueMsg.Keys) {
			if (pendingReqUniqueMsg.ContainsKey (id)) {
				string msgId = pendingReqUniqueMsg [id];
				if (!markForImmediateDeletion.Contains (msgId))
					markForImmediateDeletion.Add (msgId);
			}

			if (recommendUniqueMsg.ContainsKey (id)) {
				string msgId = recommendUniqueMsg [id];
				if (!markForImmediateDeletion.Contains (msgId))
					markForImmediateDeletion.Add (msgId);
			}
		}
	}

	/// <summary>
	/// Clears every collection except the local caches, including the list objects handed to the
	/// first overload's handler.
	/// </summary>
	private void Reset()
	{
		markForImmediateDeletion.Clear ();
		msgDependencyDict.Clear ();
		msgTypeToMsgModelDict.Clear ();
		msgIdsToDelete.Clear ();
		transferToRewards.Clear ();
		thankMsgList.Clear ();
		freeGiftList.Clear ();
		msgs.Clear ();
	}

	/// <summary>
	/// A null parent registers a first message as a key with a null list, and a child is added only
	/// if its parent is already a key. Example: the first invite m1 for C1 gives {m1: null}, and m2
	/// for the same club gives {m1: [m2]}.
	/// </summary>
	private void MaintainDependency(string parentMsgId, string childMsgId)
	{
		if (parentMsgId != null) {
			if (msgDependencyDict.ContainsKey (parentMsgId)) {
				if (msgDependencyDict [parentMsgId] == null) {
					msgDependencyDict [parentMsgId] = new List<string>{ childMsgId };
				} else {
					List<string> value = msgDependencyDict [parentMsgId];
					if(value.Contains(childMsgId) == false)
						value.Add (childMsgId);
				}
			}
		} else {
			if(msgDependencyDict.ContainsKey(childMsgId) == false)
				msgDependencyDict.Add (childMsgId, null);
		}
	}
}
