/*
 * Displays a Facebook request (invite, accepted invite, help request or gift) as an inbox entry
 * and handles accepting it. Initialize loads the sender's portrait and hides the extra friend
 * avatars. SetText builds the message from requestKey, folding in any child requests that
 * InboxFBMsgManager has grouped under this request ID. Accepting disables the button and runs
 * DoOnClickAccept as a sequence, which may send a reply app request, waits for the click activity,
 * deletes the handled requests on Facebook, credits coins for each successful deletion and removes
 * the entry. Child entries are string arrays read at index 1 as a request ID and index 2 as a
 * Facebook user ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Raltero;
using Facebook.Unity;

public class InboxFBMsgUIController : InboxMessageBaseUIController
{
	public UnityEngine.UI.Text coinAmount;
	public TokenFlyOver tokens;
	public string requestKey;
	public string requestID;
	/// <summary>
	/// Friend dictionary from the request; its "id" and "name" entries are read with ToString, so
	/// both must be present.
	/// </summary>
	public Dictionary<string, object> friend;
	public GameObject[] fbPicObjs;

	/// <summary>
	/// Loaded from GamePrefs on the first accept only, while it is still null.
	/// </summary>
	private ClubInviteManager.SocialSavedData savedData;
	private string message;

	public override void Initialize(string requestKey_, string requestID_, Dictionary<string, object> friend_, InboxListItemUIController uiController_)
	{
		base.Initialize(requestKey_, requestID_, friend_, uiController_);
		requestKey = requestKey_;
		friend = friend_;
		requestID = requestID_;

		// The id is captured before the async portrait request so the callback can tag
		// ProfilePageHelper with it.
		string fbId = friend["id"].ToString();
		PortraitCollectionData.Inst.GetSpriteById("facebook", delegate(Sprite sprite) {
			// This is Unity's destroyed-object check: the sprite may arrive after this list item
			// is gone, so the callback stops there.
			if (!this)
			{
				return;
			}
			UserPortraitUIController.SetSpriteWithGO(portraitObj, sprite, "facebook", false, true, false);
			var p = portraitObj.GetComponent<ProfilePageHelper>();
			if(p != null)
			{
				p.fbId = fbId;
			}
		}, fbId);
		// Every extra avatar slot starts hidden and cleared, and SetAvatar re-enables only as many
		// slots as there are child requests.
		ResetAllFriendsAvatar();
	}

	public override void OnClickAccept()
	{
		if (!InboxManager.Inst.activeTab.ReadyToRespond())
		{
			return;
		}
		InboxManager.Inst.activeTab.OnInboxListItemClicked();

		// The button stays disabled unless the gift limit blocks the claim, in which case
		// DoOnClickAccept enables it again.
		okBtn.interactable = false;

		UpdateMgr.Inst.StartSequence(DoOnClickAccept(requestKey, requestID, friend["id"].ToString()), SequenceType.Normal, true);
	}

	/// <summary>
	/// Handles one accept. It gathers the request IDs to delete and the friend IDs to message, acts
	/// on requestKey, and after the click activity ends either re-enables the button or deletes the
	/// requests and removes the entry. handler, when given, runs at the end in both outcomes.
	/// </summary>
	private IEnumerator DoOnClickAccept(string requestKey_, string requestId_, string fbId_, Delegates.Action handler = null)
	{
		InitializeClickActivity();

		// Set to false only when the gift limit is already reached, which keeps both the request
		// and the entry.
		bool shouldDeleteRequest = true;
		List<string> requestsToDelete = new List<string>();
		List<string> friendIdList = new List<string>();
		friendIdList.Add(fbId_);
		requestsToDelete.Add(requestId_);
		if (savedData == null)
		{
			GamePrefs.Load(ref savedData);
		}
		long rewardAmount = 0;
		string dataChannel = null;
		int totalHelpRequested = 0;
		// totalHelpRequested starts from the count of events logged under the fb_rewards analytics
		// keys. With no config or empty keys it stays 0.
		DailyAnalyticsCfg rewardsAnalytics = DailyAnalyticsTrackerDB.Inst.GetDailyAnalyticsCfg("token_adjust", "fb_rewards");
		if (rewardsAnalytics != null && !string.IsNullOrEmpty(rewardsAnalytics.keys)) {
			totalHelpRequested = FlagInventory.Inst.GetTotalNumEvents(rewardsAnalytics.keys);
		}

		switch (requestKey_)
		{
			case "TikiIsland_InviteAccepted":
				rewardAmount = InboxFBMsgManager.Inst.joinedReward;
				// No coins are granted here; the delete callback further down credits joinedReward
				// once the single request is deleted.
				dataChannel = "fb_rewards_invite";
				MarkClickActivityFinished();
				break;

			case "TikiIsland_HelpMe":
				{
					// Every grouped child request is also queued for deletion and its sender added
					// as a recipient, so one tap answers all of them.
					var parentChildPair = InboxFBMsgManager.Inst.helpParentChildPair;
					if (parentChildPair != null && parentChildPair.ContainsKey(requestId_) && parentChildPair[requestId_].Count > 0)
					{
						List<string[]> childList = parentChildPair[requestId_];
						foreach (var childObj in childList)
						{
							requestsToDelete.Add(childObj[1]);
							friendIdList.Add(childObj[2]);
						}
					}
					// dataChannel is never set in this case, so neither a successful send nor the
					// deletions below credit any coins.
					FB.AppRequest(
						message: Text.Inst["socialui_gift_message"],
						to: friendIdList.ToArray(),
						filters: null,
						excludeIds: null,
						maxRecipients: null,
						data: "TikiIsland_Gift",
						title: Text.Inst["socialui_gift_title"],
						callback: r =>
						{
							if (!this)
							{
								return;
							}
							if (r == null)
							{
								GenericDialog.Inst.Alert(Text.Inst["error"], Text.Inst["unknown_error_msg_label"]);
							}
							else if (!string.IsNullOrEmpty(r.Error))
							{
								GenericDialog.Inst.Alert(Text.Inst["error"], r.Error);
							}
							else if (dataChannel != null)
							{
								PlayerData.GetPlayerData().ChangeCoins(rewardAmount, new PlayerData.TokenAdjustInfo(dataChannel));
							}
						}
					);
					break;
				}
			case "TikiIsland_Gift":
				// Example with collectHelpLimit 5: a starting total of 5 or more refuses the claim
				// outright and keeps the request.
				if (totalHelpRequested >= InboxFBMsgManager.Inst.collectHelpLimit)
				{
					GenericDialog.Inst.Alert(Text.Inst["socialui_collecthelplimit_title"], string.Format(Text.Inst["socialui_collecthelplimit_message"], InboxFBMsgManager.Inst.collectHelpLimit));
					shouldDeleteRequest = false;
					MarkClickActivityFinished();
					break;
				}
				rewardAmount = InboxFBMsgManager.Inst.giftReward;
				dataChannel = "fb_rewards";
				// The parent gift counts toward the limit before any child is considered.
				totalHelpRequested++;

				var giftParentChildPair = InboxFBMsgManager.Inst.giftParentChildPair;
				if (giftParentChildPair != null && giftParentChildPair.ContainsKey(requestId_) && giftParentChildPair[requestId_].Count > 0)
				{
					List<string[]> giftChildList = giftParentChildPair[requestId_];
					foreach (var childObj in giftChildList)
					{
						// Trace with limit 5 and a starting total of 3: the parent makes 4, the
						// first child makes 5 and is queued, and the second child hits the limit,
						// shows the alert and stops the loop, so two requests get deleted.
						if (totalHelpRequested >= InboxFBMsgManager.Inst.collectHelpLimit)
						{
							// Closing the alert restarts UpdateInbox on the active tab, unless
							// this item has been destroyed by then.
							GenericDialog.Inst.Alert(Text.Inst["socialui_collecthelplimit_title"], string.Format(Text.Inst["socialui_collecthelplimit_message"], InboxFBMsgManager.Inst.collectHelpLimit), "OK", delegate ()
							{
								if (!this)
								{
									return;
								}
								UpdateMgr.Inst.StartSequence(InboxManager.Inst.activeTab.gameObject, InboxManager.Inst.activeTab.UpdateInbox(true, 50));
							});
							MarkClickActivityFinished();
							break;
						}
						rewardAmount = InboxFBMsgManager.Inst.giftReward;
						dataChannel = "fb_rewards";
						totalHelpRequested++;
						requestsToDelete.Add(childObj[1]);
					}
				}
				MarkClickActivityFinished();
				break;
			case "TikiIsland_Invite":
				// Replies to an invite with an app request whose data marks it as an accepted
				// invite. dataChannel is null here, so no coins are credited.
				FB.AppRequest(
					Text.Inst["socialui_joined_message"],
					new[] { fbId_ },
					null,
					null,
					null,
					"TikiIsland_InviteAccepted",
					Text.Inst["socialui_joined_title"],
					r =>
					{
						if (!this)
						{
							return;
						}
						if (r == null)
						{
							GenericDialog.Inst.Alert(Text.Inst["error"], Text.Inst["unknown_error_msg_label"]);
						}
						else if (!string.IsNullOrEmpty(r.Error))
						{
							GenericDialog.Inst.Alert(Text.Inst["error"], r.Error);
						}
						else if (dataChannel != null)
						{
							PlayerData.GetPlayerData().ChangeCoins(rewardAmount, new PlayerData.TokenAdjustInfo(dataChannel));
						}
					}
				);
				break;
		}
		// The activity indicator runs alongside, and the loop below yields once per frame until
		// isWaiting clears.
		UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator(), SequenceType.Normal, true);
		while (isWaiting)
		{
			yield return null;
		}
		// Only the gift-limit path reaches here with the request kept, so the entry stays and can
		// be tapped again.
		if (!shouldDeleteRequest)
		{
			okBtn.interactable = true;
		}
		else
		{
			if (tokens != null)
			{
				// Coins fly to the HUD balance, and the two-second wait below lets that play
				// before the entry is removed.
				tokens.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText);
			}
			foreach (var item in requestsToDelete)
			{
				// Each successful deletion credits rewardAmount on dataChannel, so a gift with two
				// queued children grants three times giftReward. Each callback runs when Facebook
				// replies.
				FB.API(item, Facebook.Unity.HttpMethod.DELETE, r =>
				{
					if (!this)
					{
						return;
					}
					if (r == null)
					{
						GenericDialog.Inst.Alert(Text.Inst["error"], Text.Inst["unknown_error_msg_label"]);
					}
					else if (!string.IsNullOrEmpty(r.Error))
					{
						GenericDialog.Inst.Alert(Text.Inst["error"], r.Error);
					}
					else if (dataChannel != null)
					{
						PlayerData.GetPlayerData().ChangeCoins(rewardAmount, new PlayerData.TokenAdjustInfo(dataChannel));
					}
				});
			}
			if (tokens != null)
			{
				yield return new WaitForSeconds(2f);
			}
			RemoveListItem();
		}
		if (handler != null)
		{
			handler.Invoke();
		}
		InboxManager.Inst.rewardsTab.UpdateInbox(true, 50);
	}

	/// <summary>
	/// Builds the message from requestKey. For help and gift requests with grouped children, the
	/// sender's name and the child count fill a combined phrase (one key for a single child,
	/// another for more), and that phrase then takes the name's place in the usual template.
	/// </summary>
	public override void SetText()
	{
		base.SetText();
		var friendName = friend["name"].ToString();
		switch (requestKey)
		{
			case "TikiIsland_InviteAccepted":
				message = string.Format(Text.Inst["socialui_inbox_joined_new"], friendName);
				InlinePicText.DrawLocalizedText(coinAmount, InboxFBMsgManager.Inst.JoinedRewardString());
				break;
			case "TikiIsland_HelpMe":
				message = string.Format(Text.Inst["socialui_inbox_asked_new"], friendName);
				var parentChildPair = InboxFBMsgManager.Inst.helpParentChildPair;
				if (parentChildPair != null && parentChildPair.ContainsKey(requestID) && parentChildPair[requestID].Count > 0)
				{
					string keyStr = null;
					if (parentChildPair[requestID].Count == 1)
					{
						keyStr = ClubsText.CLUB_INBOX_COMBINED_MSG;
					}
					else
					{
						keyStr = ClubsText.CLUB_INBOX_COMBINED_B_MSG;
					}
					var combinedMessage = string.Format(Text.Inst.TranslateIfContains(keyStr), friendName, InboxFBMsgManager.Inst.helpParentChildPair[requestID].Count);
					message = string.Format(Text.Inst.TranslateIfContains("socialui_inbox_asked_new"), combinedMessage);
					SetAvatar(parentChildPair);
				}
				break;
			case "TikiIsland_Invite":
				message = string.Format(Text.Inst["socialui_inbox_invited_new"], friendName);
				break;
			case "TikiIsland_Gift":
				message = string.Format(Text.Inst["socialui_inbox_sent_new"], friendName);
				// The parent counts as one gift, so with two children the reward string is built
				// for 3.
				int totalGifts = 1;
				var giftParentChildPair = InboxFBMsgManager.Inst.giftParentChildPair;
				if (giftParentChildPair != null && giftParentChildPair.ContainsKey(requestID) && giftParentChildPair[requestID].Count > 0)
				{
					string keyStr = null;
					if (giftParentChildPair[requestID].Count == 1)
					{
						keyStr = ClubsText.CLUB_INBOX_COMBINED_MSG;
					}
					else
					{
						keyStr = ClubsText.CLUB_INBOX_COMBINED_B_MSG;
					}
					var combinedMessage = string.Format(Text.Inst.TranslateIfContains(keyStr), friendName, InboxFBMsgManager.Inst.giftParentChildPair[requestID].Count);
					message = string.Format(Text.Inst.TranslateIfContains("socialui_inbox_sent_new"), combinedMessage);
					totalGifts += InboxFBMsgManager.Inst.giftParentChildPair[requestID].Count;
					SetAvatar(giftParentChildPair);
				}
				if (coinAmount != null)
				{
					InlinePicText.DrawLocalizedText(coinAmount, InboxFBMsgManager.Inst.GiftRewardString(totalGifts));
				}
				break;
		}
		InlinePicText.DrawLocalizedText(text, message);
	}

	/// <summary>
	/// Shows at most fbPicObjs.Length child avatars, in child-list order; any further children get
	/// no picture.
	/// </summary>
	private void SetAvatar(Dictionary<string, List<string[]>> parentChildPair)
	{
		if (parentChildPair != null && parentChildPair.ContainsKey(requestID) && parentChildPair[requestID].Count > 0)
		{
			List<string[]> childList = parentChildPair[requestID];
			for (int i = 0; i < childList.Count; i++)
			{
				if (i >= fbPicObjs.Length)
				{
					break;
				}
				var child = childList[i];
				// Index 2 of a child entry is its Facebook user ID.
				var childFBId = child[2];
				fbPicObjs[i].SetActive(true);
				UpdateMgr.Inst.StartSequence(gameObject, DoSetAvatar(fbPicObjs[i], childFBId));
				var p = fbPicObjs[i].GetComponent<ProfilePageHelper>();
				if(p != null)
				{
					p.fbId = childFBId;
				}
			}
		}
	}

	/// <summary>
	/// Waits a frame at a time until the slot has a child portrait object, then downloads the
	/// profile image into it. If the slot is destroyed first, nothing is downloaded.
	/// </summary>
	private IEnumerator DoSetAvatar(GameObject avatarObj, string fbId)
	{
		while (avatarObj && avatarObj.transform.childCount==0)
		{
			yield return null;
		}
		if (avatarObj)
		{
			avatarObj.transform.GetChild(0).GetComponent<UserPortraitUIController>().DownloadImage(FacebookUtil.GetProfileImgUrl(fbId));
		}
	}

	private void ResetAllFriendsAvatar()
	{
		foreach(GameObject o in fbPicObjs)
		{
			o.SetActive(false);
			if(o.transform.childCount > 0)
			{
				o.transform.GetChild(0).GetComponent<UserPortraitUIController>().Clear();
			}
		}
	}
}
