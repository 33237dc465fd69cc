/*
 * One row in the social inbox, showing a friend's request by type and acting on it. SetFriend sets
 * the label texts for inboxItemType and stores friendID. It then asks ProfilePageNetwork for
 * friend info and uses a portrait sprite when the friend has a picId, otherwise the Facebook
 * picture. OnButtonPressed disables the button, grants coins or sends a Facebook app request
 * according to the type, then deletes requestID through the Graph API. The row is removed from
 * content only after Facebook confirms the deletion. requestID and content are assigned from
 * outside and must be set before the button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Facebook.Unity;
using Raltero.Api;

public class SocialInboxItem : MonoBehaviour
{
	public enum InboxItemType
	{
		Joined,
		Asked,
		Gift,
		Invited
	}

	/// <summary>
	/// Chooses both the texts in SetFriend and the action in OnButtonPressed, so it must be set
	/// before SetFriend runs.
	/// </summary>
	public InboxItemType inboxItemType;

	public UrlToUIImage fbPic;
	public UnityEngine.UI.Text messageText;
	public UnityEngine.UI.Text buttonText;
	public UnityEngine.UI.Text coinText;

	public Button button;
	public GameObject buttonBlue;
	public GameObject buttonGreen;

	public Ixviro.V1_1.BetterButton avatarBtn;
	public Image avatar;

	[System.NonSerialized]
	public string friendID;
	[System.NonSerialized]
	public string requestID;
	[System.NonSerialized]
	public SocialContent content;

	void Start ()
	{
	}

	public void SetFriend(Dictionary<string, object> friend)
	{
		string messageExtraText = string.Empty;
		// Joined and Gift show a coin amount and a collect label; Asked and Invited hide the coin
		// text and swap the green button for the blue one.
		if(inboxItemType == InboxItemType.Joined)
		{
			messageExtraText = " " + Text.Inst["socialui_inbox_joined"];
		    coinText.text = SocialUI.Inst.JoinedRewardString();
		    buttonText.text = Text.Inst["socialui_inbox_collect"];
		}
		else if(inboxItemType == InboxItemType.Asked)
		{
			messageExtraText = " " + Text.Inst["socialui_inbox_asked"];
		    coinText.gameObject.SetActive(false);
		    buttonText.text = Text.Inst["socialui_inbox_sendcoins"];
		    buttonGreen.SetActive(false);
		    buttonBlue.SetActive(true);
		}
		else if(inboxItemType == InboxItemType.Invited)
		{
			messageExtraText = " " + Text.Inst["socialui_inbox_invited"];
		    coinText.gameObject.SetActive(false);
		    buttonText.text = Text.Inst["socialui_inbox_sendcoins"];
		    buttonGreen.SetActive(false);
		    buttonBlue.SetActive(true);
		}
		else if(inboxItemType == InboxItemType.Gift)
		{
			messageExtraText = " " + Text.Inst["socialui_inbox_sent"];
			coinText.text = SocialUI.Inst.GiftRewardString();
		    buttonText.text = Text.Inst["socialui_inbox_collect"];
		}
		
		// The friend dictionary must hold "name" and "id"; a missing key throws
		// KeyNotFoundException before any avatar work starts.
		messageText.text = friend["name"].ToString() + messageExtraText;
		friendID = friend["id"].ToString();

		string picId = null;
		ProfilePageNetwork gp = ProfilePageNetwork.Inst;
		ProfilePageData profileData = ProfilePageData.Inst;
        if (gp != null && profileData != null)
        {
            // A null friendsInfo means the Facebook picture is used. A listed friend with an empty
            // picId also gets the Facebook picture, and one with a picId gets a portrait sprite. A
            // non-null result that lacks this friend loads no picture at all.
            UpdateMgr.Inst.StartSequence(gp.GetFriendsinfo(delegate (Dictionary<string, PlayerModel> friendsInfo)
            {
                if(friendsInfo == null)
                {
				    GetFbPic();
                }
                else
                {
                    if (friendsInfo.ContainsKey(friendID))
                    {
                        picId = friendsInfo[friendID].picId;
                        if (string.IsNullOrEmpty(picId))
                        {
                            GetFbPic();
                        }
                        else
                        {
                            PortraitCollectionData.Inst.GetSpriteById(picId, (Sprite sprite) =>
                            {
                                // The row may be destroyed before the sprite arrives; the Unity
                                // null check skips the assignment then.
                                if (avatar != null)
                                {
                                    avatar.sprite = sprite;
                                    avatar.material = profileData.GetMaterial(avatar.sprite);
                                }
                            }, friendID);
                        }
                    }
                }
            }, friendID), SequenceType.Normal, true);
        }
	}

	private void GetFbPic()
	{
		// redirect=false makes the Graph picture endpoint return JSON with data.url instead of
		// image bytes; that url is then downloaded by fbPic.
		FB.API("/" + friendID + "/picture?redirect=false&width=200&height=200&type=square", HttpMethod.GET, delegate(IGraphResult r)
        {
            if (r == null)
            {
                TPL.Error("Failed to reteive result from Facebook.", TPL.Topic.NONE);
                return;
            }
            if (!string.IsNullOrEmpty(r.Error))
            {
                TPL.Error("Cannot get picture: " + r.Error, TPL.Topic.NONE);
                return;
            }
            // The row may have been hidden or destroyed while the request was in flight, so the
            // result is dropped.
            if(!gameObject || !gameObject.activeInHierarchy)
			{
				return;
			}

			IDictionary<string, object> resultObject = r.ResultDictionary;
			if(resultObject != null)
			{
				IDictionary<string, object> resultObj = resultObject;
				if(resultObj != null && resultObj.ContainsKey("data"))
				{
					Dictionary<string, object> jsonObj = (Dictionary<string, object>)resultObj["data"];
					if(jsonObj != null && jsonObj.ContainsKey("url"))
					{
						string url = (string)jsonObj["url"];
						if(fbPic != null)
						{
							fbPic.DownloadImage(url);
						}
					}
					else
					{
						TPL.Error("jsonObj does not contain url", TPL.Topic.NONE);
					}
				}
				else
				{
					TPL.Error("jsonObj does not contain data", TPL.Topic.NONE);
				}
			}
			else
			{
				TPL.Error("Can not get Facebook result date while setting friend.", TPL.Topic.NONE);
			}
        }, null);
	}

	public void OnButtonPressed()
	{
		// set button to not interactable to prevent multiple rewards and id deletion before facebook deletion
		button.interactable = false;
		// Stays true unless a gift collection hits the limit; when false, the request is kept so
		// it can be collected later.
		bool shouldDeleteId = true;

		if(inboxItemType == InboxItemType.Joined)
		{
		    // Grants joinedReward coins (15000 by default) and refetches both friend lists.
		    PlayerData.GetPlayerData().ChangeCoins(SocialUI.Inst.joinedReward, new PlayerData.TokenAdjustInfo("fb_rewards_invite"));
            SocialUI.Inst.RefreshAskHelp();
            SocialUI.Inst.RefreshInvite();
		}
		else if(inboxItemType == InboxItemType.Asked)
		{
			// Sends a gift app request back to just this friend.
			FB.AppRequest(Text.Inst["socialui_gift_message"],
	            new string[]{friendID},
	            null,
	            null,
	            null,
	            "TikiIsland_Gift",
				Text.Inst["socialui_gift_title"], null);
		}
		else if(inboxItemType == InboxItemType.Gift)
		{
            // Example: with a limit of 500 and 500 already collected today, an alert is shown, the
            // button is re-enabled and nothing is granted.
            if (content.CollectsToday() >= SocialUI.Inst.collectHelpLimit)
            {
                GenericDialog.Inst.Alert(Text.Inst["socialui_collecthelplimit_title"], string.Format(Text.Inst["socialui_collecthelplimit_message"], SocialUI.Inst.collectHelpLimit), "OK", null, Ixviro.V1_1.DialogType.ALERT);
                shouldDeleteId = false;
                button.interactable = true;
            }
            else
            {
                PlayerData.GetPlayerData().ChangeCoins(SocialUI.Inst.giftReward, new PlayerData.TokenAdjustInfo("fb_rewards"));
                content.MarkCollect();
            }
		}
        else if (inboxItemType == InboxItemType.Invited)
        {
            FB.AppRequest(Text.Inst["socialui_joined_message"],
                        new string[] { friendID },
                        null,
                        null,
                        null,
                        "TikiIsland_InviteAccepted",
                        Text.Inst["socialui_joined_title"], null);
        }

		if(shouldDeleteId)
		{
			// The row is removed only when the raw result is exactly "true"; on an error or
			// another result the button stays disabled and the row stays.
			FB.API(requestID, HttpMethod.DELETE, delegate(IGraphResult r)
            {
                if (r == null)
                {
                    TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, fallback: true);
                    return;
                }
                if (!string.IsNullOrEmpty(r.Error))
                {
                    SocialUI.Log("delete: " + r.Error, 3);
                    return;
                }
                if (r.RawResult == "true")
                {
                    content.RemoveInboxItem(transform);
                }
            }, null);
		}
	}
}
