/*
 * Fills one row of a club member list: name, role, idle time, rank, contribution totals,
 * helping-perk badge and portrait. SetClubMember drives a row and calls UpdatePerkInfo and
 * SetPortrait. A random seed stored per setup lets a late portrait download from an earlier setup
 * be ignored. Other methods toggle the gift check, selection tint and owner tag, or open the
 * member's info bubble or profile.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class ClubMemberEntryV2UI : MonoBehaviour
{
	public UnityEngine.UI.Text nameTextUI;
	public UnityEngine.UI.Text roleTextUI;
	public UnityEngine.UI.Text idleTextUI;
	public UnityEngine.UI.Text rankTextUI;
	public UnityEngine.UI.Text contributionTextUI;
	public GameObject userPortraitGO;
	public Sprite defaultProfileSpr;
	public Image bgWoodImg;
	public GameObject organizerHeaddressGO;

	public Image helpingPerkImgUI;
	public UnityEngine.UI.Text tributeNumTextUI;
	public InfoMemberBubbleUICaller infoButtonMember;

	public ClubMemberModel clubMember;
	public ClubModel curClub;

	public Material userFontMaterial;
	/// <summary>
	/// Captured in Awake so a row reused for another member can go back from the highlight
	/// material.
	/// </summary>
	Material defaultFontMaterial;

    public Color selectedColor;
    Color normalColor;

	public GameObject checkMarkGO;

	public GameObject giftGO;

	/// <summary>
	/// Changed on each SetClubMember; the portrait callback compares against it to drop results
	/// from a previous setup.
	/// </summary>
	int setupSeed = -1;

	void Awake()
	{
		defaultFontMaterial = nameTextUI.material;
		normalColor = bgWoodImg.color;
	}

	public void SetClubMember(ClubMemberModel member, ClubModel club, int rank, bool showGiftContribution = false, ClubPerksModel perks = null)
	{
		//show free gift contribution for nomination type clubs
		giftGO.SetActive(showGiftContribution);

		// A value from 0 to 99, captured as a float by the portrait callback for later comparison.
		setupSeed = UnityEngine.Random.Range(0, 100);
		float setupCode = setupSeed;

		string myUserId = PlayerData.GetPlayerData().userId;
		clubMember = member;
		curClub = club;

		//Time
		System.DateTime lastUpdateTime;
		// Stays -1 when lastUpdate does not parse, which shows "unknown" below.
		long idleTimeInSeconds = -1;
		if (System.DateTime.TryParse(member.lastUpdate, out lastUpdateTime))
		{
			idleTimeInSeconds = (long)(CurrentTime.Now() - lastUpdateTime).TotalSeconds;
		}

		//Name
		nameTextUI.text = member.name != null ? member.name : ProfilePageData.Inst.defaultGuestName;

		//update helping perkId;
		UpdatePerkInfo(perks);

		//Role
		if (member.userId == club.ownerId)
		{
			roleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_OWNER);
			organizerHeaddressGO.SetActive(true);
		}
		else
		{
			roleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_MEMBER);
			organizerHeaddressGO.SetActive(false);
		}

		string idleString = null;
		if(idleTimeInSeconds == -1)
		{
			idleString = "unknown";
		}
		else if(idleTimeInSeconds < 60*2 || clubMember.userId == myUserId)
		{
			idleString = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_ACTIVE));
		}
		else if(idleTimeInSeconds < 60*60*2)
		{
			idleString = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_MINUTES), idleTimeInSeconds/60);
		}
		else if(idleTimeInSeconds < 60*60*24*2)
		{
			idleString = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_HOURS), idleTimeInSeconds/(60*60));
		}
		else
		{
			idleString = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_DAYS), idleTimeInSeconds/(60*60*24));
		}
		idleTextUI.text = idleString;

		//Rank
		rankTextUI.text = rank.ToString();

		//Contrib
		long totalContribution = member.coinContribution + member.tributeContribution;
		// Coin and tribute contributions are summed and shown with group separators.
		contributionTextUI.text = totalContribution.ToString("N0");
		tributeNumTextUI.text = member.tributeNum.ToString();
	
		//Portrait
		SetPortrait(member.picId, member.facebookId, setupCode);

		if(clubMember.userId == myUserId)
		{
			nameTextUI.material = userFontMaterial;
		}
		else
		{
			nameTextUI.material = defaultFontMaterial;
		}
	}

	/// <summary>
	/// Reads clubMember, so it must run after SetClubMember has assigned the member. With no perk
	/// info it returns without touching the current sprite.
	/// </summary>
	public void UpdatePerkInfo(ClubPerksModel perks)
	{
		string myHelpPerkId = clubMember.helpPerkId;

		//update current perks information to uses (if exist)
		if (perks == null || perks.perksInfo == null || perks.perksInfo.Length == 0)
		{
			return;
		}

		//check if he is complete
		if (perks != null && myHelpPerkId != null)
		{
			// A member whose helped perk is already complete is treated as not helping anyone.
			foreach (PerkModel model in perks.perksInfo)
			{

				if (model.perkId == myHelpPerkId)
				{
					if (model.IsComplete)
					{
						myHelpPerkId = null;
					}
					break;
				}
			}
		}

		var eventData = ClubPerksCfgManager.Inst.CurrentEvent;

		//currently, if memberPerk model is not provided, display default perk (the basic perk that doesn't give any reward)
		if (myHelpPerkId == null)
		{
			// Members not helping fall back to the club's default help perk.
			myHelpPerkId = perks == null ? null : perks.DefaultHelpPerkId;
		}

		//if null or currently not helping anything, show NONE perk
		if ((myHelpPerkId == null) || (perks == null))
		{
			helpingPerkImgUI.sprite = PerkNumeralData.Inst.FindSprite(string.Empty);
		}
		else
		{
			var targetPerkModel = perks.GetPerkModelById(myHelpPerkId, true);
			Sprite perkSprite = PerkNumeralData.Inst.FindSprite(targetPerkModel);

			//when this perk has not been upgraded, find matching.
			if (perkSprite != null)
			{
				helpingPerkImgUI.sprite = perkSprite;
			}
			else //when row has been upgraded, match with original id
			{
				bool matchFound = false;
				for (int i = 0; i < perks.perksInfo.Length; i++)
				{
					if (perks.perksInfo[i].perkId == targetPerkModel.perkId)
					{
						// Falls back to the perk's 1-based position as a numeral key. For example,
						// a perk at index 2 looks up "3"; if it is not in the list, the empty key
						// is used.
						helpingPerkImgUI.sprite = PerkNumeralData.Inst.FindSprite((i + 1).ToString());
						matchFound = true;
						break;
					}
				}
				if (matchFound == false)
				{
					helpingPerkImgUI.sprite = PerkNumeralData.Inst.FindSprite(string.Empty);
				}
			}
		}		
	}

	void SetPortrait(string picId, string fbId, float setupCode)
	{
		// Shows the default sprite right away while the real portrait loads.
		UserPortraitUIController.SetSpriteWithGO(userPortraitGO, PortraitCollectionData.Inst.defaultSprite, picId);
		PortraitCollectionData.Inst.GetSpriteById(picId, (spr) =>
		{
			// Skips the update when this row was destroyed before the download finished.
			if(!this) { return; }

			if(setupSeed == setupCode)
			{
				UserPortraitUIController.SetSpriteWithGO(userPortraitGO, spr, picId);
			}
		},
		fbId);
	}

	public void SetFreeGiftMark(bool check)
	{
		giftGO.SetActive(true);
		checkMarkGO.SetActive(check);
	}

	public void RefreshRoleTag(ClubModel club)
	{
		if (clubMember.userId == club.ownerId)
		{
			roleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_OWNER);
		}
		else
		{
			roleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_MEMBER);
		}
		organizerHeaddressGO.SetActive(clubMember.userId == club.ownerId);
	}

	public CoroutineHandle OnClicked()
	{
		return UpdateMgr.Inst.StartSequence(gameObject, DoOnClicked(), SequenceType.Normal, true);
	}

	IEnumerator DoOnClicked()
	{
		// Waits until the portrait object has a child before showing the bubble; it stops waiting
		// if the portrait object is destroyed.
		while (userPortraitGO && userPortraitGO.transform.childCount == 0)
		{
			yield return null;
		}
		GetComponent<InfoMemberBubbleUICaller>().ShowBubbleInfo();
	}

	public void SetSelectedState(bool selected)
	{
		if(selected)
		{
			bgWoodImg.color = selectedColor;
		}
		else
		{
			bgWoodImg.color = normalColor;
		}
	}

	public void OnClickAvatar()
	{
		var fbId = clubMember.facebookId;
		var uuid = clubMember.userId;

		RalteroMenuUIController.LoadAndCall(new Delegates.Action<RalteroMenuUIController>((inst) =>
		{
			RalteroMenuUIController.ProfileType pType = RalteroMenuUIController.ProfileType.OTHER_PROFILE;

			//When I picked up my profile image, display my profile.
			if (PlayerData.GetPlayerData().userId == uuid)
			{
				pType = RalteroMenuUIController.ProfileType.MY_PROFILE;
			}

			// The local player's own row opens their own profile instead of another player's.
			inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(fbId, uuid, null, pType);
			inst.profileShowCfg.sortingLayerName = nameTextUI.canvas.sortingLayerName;
			// Puts the profile one sorting order above this row's canvas so it draws on top.
			inst.profileShowCfg.sortingOrder = nameTextUI.canvas.sortingOrder + 1;
			inst.Show();
		}));
	}
}
