/*
 * A reusable row for one friend in the club invite list. Initialize clears any leftover state,
 * fills the name and id from a friend dictionary and loads a portrait. In ask-for-help mode with a
 * positive progress it shows a progress bar instead of the check boxes, and that row then refuses
 * selection. ToggleSelection flips the row's state and reports it to the manager's active tab,
 * which keeps the selected list and count. OnClickAvatar opens the friend's profile screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ClubInviteListItem : MonoBehaviour
{
	public UnityEngine.UI.Text friendName;
	public GameObject userPortraitGO;
	public Button profileButton;
	public GameObject checkmark;
	public GameObject uncheckmark;
	public GameObject progressBase;
	public Image progressImage;

	public Dictionary<string, object> friendData;
	public string friendID;

	private CoroutineHandle downloadPic;

	public bool selected;

	/// <summary>
	/// The friend dictionary must hold "name", "id" and a nested "picture" → "data" → "url" string,
	/// or the casts and lookups throw. The method yields once, so it is run as a sequence.
	/// </summary>
	public IEnumerator Initialize (Dictionary<string, object> friend, float progress = 0)
	{
		ResetListItem();

		// A positive progress only matters in ask-for-help mode; fillAmount then stays non-zero,
		// which ToggleSelection and the manager's select-all helpers use to skip this row.
		if (ClubInviteUIController.Inst.isAskForHelp && progress > 0)
		{
			checkmark.SetActive(false);
			uncheckmark.SetActive(false);
			progressBase.SetActive(true);
			progressImage.fillAmount = progress;
		}

		// Only rows on the in-game tab get a clickable profile button and a looked-up portrait.
		bool inGameFriend_ = ClubInviteManager.Inst.activeTab == ClubInviteManager.Inst.inGameTab;
		profileButton.enabled = inGameFriend_;

		friendData = friend;

		friendName.text = friend["name"].ToString();
		friendID = friend["id"].ToString();

		Dictionary<string, object> picture = (Dictionary<string, object>)friend["picture"];
		Dictionary<string, object> data = (Dictionary<string, object>)picture["data"];
		string picId = null;

		ProfilePageNetwork profileNetwork = ProfilePageNetwork.Inst;
		ProfilePageData profileData = ProfilePageData.Inst;

		if (inGameFriend_)
		{
			// The lookup starts only while the row is active in the hierarchy; its handle is kept
			// so ResetListItem can stop it when the row is reused for another friend.
			if (profileNetwork != null && profileData != null && gameObject && gameObject.activeInHierarchy)
			{
				downloadPic = UpdateMgr.Inst.StartSequence(
					profileNetwork.GetFriendsinfo(friendsInfo =>
				{
					// With no friends info, or an entry with an empty picId, the portrait falls
					// back to the URL from the friend dictionary.
					if (friendsInfo == null)
					{
						UserPortraitUIController.SetSpriteWithGO(userPortraitGO, (string)data["url"]);
					}
					else
					{
						if (!string.IsNullOrEmpty(friendID) && friendsInfo.ContainsKey(friendID))
						{
							picId = friendsInfo[friendID].picId;
							if (string.IsNullOrEmpty(picId))
							{
								UserPortraitUIController.SetSpriteWithGO(userPortraitGO, (string)data["url"]);
							}
							else
							{
								// A non-empty picId is resolved to a sprite through the portrait
								// collection, and the sprite is applied together with that id.
								PortraitCollectionData.Inst.GetSpriteById(picId, delegate (Sprite sprite)
								{
									UserPortraitUIController.SetSpriteWithGO(userPortraitGO, sprite, picId);
								}, friendID);
							}
						}
					}
				}, friendID, false)
				);
			}
		}
		else
		{
			UserPortraitUIController.SetSpriteWithGO(userPortraitGO, (string)data["url"]);
		}

		yield return null;
	}

	public void OnClickAvatar ()
	{
		if (string.IsNullOrEmpty(friendID))
		{
			return;
		}

		RalteroMenuUIController.LoadAndCall(inst =>
		{
			RalteroMenuUIController.ProfileType profileType = RalteroMenuUIController.ProfileType.OTHER_PROFILE;

			string fbID = PlayerData.GetPlayerData().facebookId;
			// The player's own row opens as MY_PROFILE only when the stored Facebook id is
			// non-empty and equals this row's id; every other row opens as OTHER_PROFILE.
			if (friendID == fbID && !string.IsNullOrEmpty(fbID))
			{
				profileType = RalteroMenuUIController.ProfileType.MY_PROFILE;
			}

			inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(friendID, null, null, profileType);
			inst.Show();
		});
	}

	public void ToggleSelection ()
	{
		// In ask-for-help mode, rows showing progress are locked and cannot be toggled.
		if (ClubInviteUIController.Inst.isAskForHelp && progressImage.fillAmount != 0)
		{
			return;
		}

		selected = !selected;
		checkmark.SetActive(selected);
		uncheckmark.SetActive(!selected);

		ClubInviteTabController activeTab = ClubInviteManager.Inst.activeTab;

		if (selected)
		{
			activeTab.AddSelectedFriend(this);
		}
		else
		{
			activeTab.RemoveSelectedFriend(this);
		}

		// The count is refreshed after the add or remove, so it reflects this toggle.
		activeTab.UpdateSelectedFriendsCount();
	}

	/// <summary>
	/// Stops the previous portrait sequence first, then returns the row to unselected, with the
	/// empty box shown and no progress bar.
	/// </summary>
	public void ResetListItem ()
	{
		UpdateMgr.Inst.StopSequence(downloadPic, true);
		friendData = null;
		friendID = null;
		selected = false;
		checkmark.SetActive(false);
		uncheckmark.SetActive(true);
		progressBase.SetActive(false);
		progressImage.fillAmount = 0;
	}
}
