/*
 * A list row that shows one club: its name, its icon, its member count against the maximum, and
 * how many of its perks are complete. SetClub fills the row for a plain club. SetFriendClub also
 * shows profile pictures of friends who belong to the club, plus a line of text about them. Both
 * setters store the club and perks in curClub and curPerk. OnClicked later passes curClub to the
 * club search screen, so a setter must run before a click.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubEntryUI : MonoBehaviour
{
	public UnityEngine.UI.Text clubNameTextUI;
	public Image clubIconImgUI;
	public Image bgWoodImg;
	public Color selectedColor;
	public Color normalColor;
	public GameObject connectorImg;
	public GameObject frdGroupGO;
	public UrlToUIImage[] frdProfiles;
	
	public UnityEngine.UI.Text clubMemberTextUI;
	public UnityEngine.UI.Text frdTextUI;
	public UnityEngine.UI.Text perkNumTextUI;

	public ClubModel curClub;
	public ClubPerksModel curPerk;

	/// <summary>
	/// The club is shown inside the LoadAndCall callback, after the search screen has loaded, and
	/// the method itself always returns null.
	/// </summary>
	public CoroutineHandle OnClicked()
	{
		ClubSearchUIController.LoadAndCall(inst => 
		{
			inst.SetCurDisplayClub(curClub);
		}, true, true);
		return null;
	}

	public void SetSelectionState(bool selected)
	{
		if (selected)
		{
			bgWoodImg.color = selectedColor;
		}
		else
		{
			bgWoodImg.color = normalColor;
		}
	}

	public void SetClub(ClubModel club, ClubPerksModel perks = null)
	{
		curClub = club;
		curPerk = perks;

		clubMemberTextUI.text = string.Format("{0}:  {1} / {2}",
			Text.Inst.TranslateIfContains(ClubsText.MEMBER_LABEL),
			curClub.memberCount,
			ClubModel.MAX_NUM_CLUB_MEMBER);

		clubNameTextUI.text = curClub.name;
		clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);

		connectorImg.SetActive(true);
		// The connector stays on here, so HideConnector has to be called after SetClub to remove
		// it.
		frdGroupGO.SetActive(false);

		// Completed perks are counted; when perks is null the count is 0.
		int numPerkCompleted = 0;
		if (perks != null)
		{
			foreach (var perk in perks.perksInfo)
			{
				if (perk.IsComplete)
				{
					numPerkCompleted++;
				}
			}
		}

		perkNumTextUI.text = numPerkCompleted.ToString();
	}

	public void SetFriendClub(FriendsClubModel friendClub)
	{
		curClub = friendClub.club;
		curPerk = friendClub.perks;

		clubMemberTextUI.text = string.Format("{0}:  {1} / {2}",
			Text.Inst.TranslateIfContains(ClubsText.MEMBER_LABEL),
			curClub.memberCount,
			ClubModel.MAX_NUM_CLUB_MEMBER);

		clubNameTextUI.text = curClub.name;
		clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);

		string[] friendFBIds = friendClub.friendFBIds;

		// With no friend ids the method returns early, so the connector, friend group and perk
		// count text keep whatever an earlier call set.
		if (friendFBIds == null || friendFBIds.Length == 0) return;

		connectorImg.SetActive(true);
		frdGroupGO.SetActive(true);

		// Every slot is hidden first, so a reused row does not keep pictures from a previous club
		// in slots beyond the new friend count.
		foreach (var item in frdProfiles)
		{
			item.gameObject.SetActive(false);
		}

		int friendLen = friendFBIds.Length;
		int totalNum = frdProfiles.Length;
		// The number of pictures is capped by the slots, e.g. 5 friends and 3 slots show the first
		// 3.
		for (int i = 0; i < friendLen && i < totalNum; ++i)
		{
			frdProfiles[i].gameObject.SetActive(true);
			frdProfiles[i].DownloadImage(FacebookUtil.GetProfileImgUrl(friendFBIds[i], "square"));
		}

		// The message is picked by friend count, and the name always comes from friends[0]. With
		// more than two friends the second argument counts the others, e.g. 4 friends gives "3".
		if (friendLen == 1)
		{
			frdTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_FB_REC_ONE_FRD), friendClub.friends[0].name);
		}
		else if (friendLen == 2)
		{
			frdTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_FB_REC_TWO_FRD), friendClub.friends[0].name);
		}
		else
		{
			frdTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_FB_REC_MORE_FRD),
				friendClub.friends[0].name,
				(friendLen - 1).ToString());
		}
		// count the perk
		int numPerkCompleted = 0;
		if (curPerk != null)
		{
			foreach (var perk in curPerk.perksInfo)
			{
				if (perk.IsComplete)
				{
					numPerkCompleted++;
				}
			}
		}

		perkNumTextUI.text = numPerkCompleted.ToString();
	}

	public void HideConnector()
	{
		connectorImg.SetActive(false);
	}
}
