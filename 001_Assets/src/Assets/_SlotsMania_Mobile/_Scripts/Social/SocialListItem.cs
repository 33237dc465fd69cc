/*
 * One friend row in a selectable social list. It shows the friend's name, picture, cooldown
 * progress and checkmark, and keeps the owning content's selectedFriends and cooldownFriends sets
 * in step with its friend dictionary. content must be assigned and SetFriend called before the
 * selection methods, which update the row and the sets and then call content.UpdateSelectionCount.
 * Clicking the avatar opens a profile view for friendID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;
using Facebook.Unity;
using Raltero.Api;

public class SocialListItem : MonoBehaviour
{
	public UnityEngine.UI.Text playerText;
	public UrlToUIImage fbPic;
	public bool selected;
	public GameObject checkmark;
	public GameObject uncheckmark;

	public GameObject progressBase;
	public Image progressImage;
	public GameObject noTabBtn;

	public Button avatarBtn;
	public Image avatar;

	[System.NonSerialized]
	public string friendID;
	[System.NonSerialized]
	public SocialContent content;
	/// <summary>
	/// The same dictionary instance is stored in content's HashSets; Dictionary does not override
	/// Equals, so membership is by reference.
	/// </summary>
	private Dictionary<string, object> friendObject;

	void Start ()
	{
	}

	public void OnClickAvatar()//点击头像回调
	{
		if( string.IsNullOrEmpty(friendID) )//friendID为空，找不到id不响应点击事件
		{
			return;
		}

		RalteroMenuUIController.LoadAndCall(delegate(RalteroMenuUIController inst)
		{
			//profileShowCfg属性设置show的参数
			RalteroMenuUIController.ProfileType showType = RalteroMenuUIController.ProfileType.OTHER_PROFILE;
			string RA_ID = PlayerData.GetPlayerData().facebookId;//facebook ID
			// Opens the player's own profile only when friendID equals a non-empty stored Facebook
			// id.
			if( friendID == RA_ID && !string.IsNullOrEmpty(RA_ID) )
				showType = RalteroMenuUIController.ProfileType.MY_PROFILE;

			inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(friendID, null, null, showType);

			inst.Show();					//展示场景
		});
	}//头像点击回调部分结束

	public void ToggleSelection()
	{
		// Any fill above zero marks the friend as on cooldown, so the toggle is refused with an
		// alert.
		if(progressImage.fillAmount > 0f)
		{
			GenericDialog.Inst.Alert(Text.Inst["socialui_helplimit_title"], Text.Inst["socialui_helplimit_message"], "OK", null, Ixviro.V1_1.DialogType.ALERT);
			return;
		}

		selected = !selected;

		if(selected)
		{
			Select();
		}
		else
		{
			Deselect();
		}
	}
	
	public void Select()
	{
		// Rechecked here so a caller selecting rows directly skips those on cooldown, e.g. a
		// fillAmount of 0.3 leaves the row unchanged.
		if(progressImage.fillAmount == 0f)
		{
			checkmark.SetActive(true);
			uncheckmark.SetActive(false);
			selected = true;
			if(friendObject != null && content.selectedFriends != null && !content.selectedFriends.Contains(friendObject))
			{
				content.selectedFriends.Add(friendObject);
			}
			content.UpdateSelectionCount();
		}
	}

	public void Deselect()
	{
		checkmark.SetActive(false);
		uncheckmark.SetActive(true);
		selected = false;
		// Removal is by the stored friendObject reference, so it only matches the dictionary this
		// row was given in SetFriend.
		if(content.selectedFriends.Contains(friendObject))
		{
			content.selectedFriends.Remove(friendObject);
		}
		content.UpdateSelectionCount();
	}

	public void SetFriend(Dictionary<string, object> friend, float progress = 0f, SocialContent.ContentType contentType = SocialContent.ContentType.None)
	{
		friendObject = friend;
		playerText.text = friend["name"].ToString();
		friendID = friend["id"].ToString();

		// Expects friend["picture"]["data"]["url"] as nested dictionaries; the casts throw if that
		// shape differs.
		Dictionary<string, object> pic1 = (Dictionary<string, object>)friend["picture"];
		Dictionary<string, object> data = (Dictionary<string, object>)pic1["data"];
				
		// Only the AskHelp and Inbox lists look up portrait sprites; every other type downloads
		// the Facebook url directly.
		if (contentType == SocialContent.ContentType.AskHelp || contentType == SocialContent.ContentType.Inbox)
        {
            string picId = null;
            ProfilePageNetwork gp = ProfilePageNetwork.Inst;
            ProfilePageData profileData = ProfilePageData.Inst;
            if (gp != null && profileData != null)
            {
                UpdateMgr.Inst.StartSequence(gp.GetFriendsinfo(delegate (Dictionary<string, PlayerModel> friendsInfo)
                {
                    if (friendsInfo == null)
                    {
                        fbPic.DownloadImage((string)data["url"]);
                    }
                    else
                    {
                        if (friendsInfo.ContainsKey(friendID))
                        {
                            picId = friendsInfo[friendID].picId;
                            if (string.IsNullOrEmpty(picId))
                            {
                                fbPic.DownloadImage((string)data["url"]);
                            }
                            else
                            {
                                PortraitCollectionData.Inst.GetSpriteById(picId, (Sprite sprite) =>
                                {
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
        else
        {
            fbPic.DownloadImage((string)data["url"]);
        }

		// A positive progress shows the cooldown bar in place of the empty checkbox and records
		// the friend in cooldownFriends; zero or negative removes it from that set.
		if(progress > 0f)
		{
			uncheckmark.SetActive(false);
			progressBase.SetActive(true);
			progressImage.fillAmount = progress;
			if(!content.cooldownFriends.Contains(friendObject))
			{
				content.cooldownFriends.Add(friendObject);
			}
		}
		else
		{
			if(content.cooldownFriends.Contains(friendObject))
			{
				content.cooldownFriends.Remove(friendObject);
			}
		}
	}
}
