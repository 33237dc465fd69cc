/*
 * A row for one club member that shows their name, role tag with the organizer headdress, idle
 * time, rank, total contribution and portrait. The portrait loads asynchronously. A random
 * setupSeed, drawn on each SetClubMember, lets a late callback tell whether the row has been set
 * up again since. The load callback can also make the current player the clubhouse's selected
 * member and copy the portrait to the clubhouse panel. A click on the row opens the member in the
 * clubhouse and copies the portrait again once it exists. A click on the avatar opens the profile
 * menu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ClubMemberEntryUI : MonoBehaviour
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

	public ClubMemberModel clubMember;
	public GameObject connectorImg;
	public Material userFontMaterial;
	/// <summary>
	/// Awake captures this and normalColor from the prefab, so they hold the original font material
	/// and background color.
	/// </summary>
	private Material defaultFontMaterial;

	public Color selectedColor;
	private Color normalColor;
	private int setupSeed = -1;

	void Awake()
	{
		defaultFontMaterial = nameTextUI.material;
		normalColor = bgWoodImg.color;
	}

	public void SetClubMember(ClubMemberModel member, ClubModel club, int rank)
	{
		setupSeed = Random.Range(0, 100);
		float seedForSetup = setupSeed;
		string userId = PlayerData.GetPlayerData().userId;
		clubMember = member;
		System.DateTime parsedDatetime;
		// Stays -1 when lastUpdate fails to parse, which is shown as "unknown".
		long secIdle = -1;
		if (System.DateTime.TryParse(member.lastUpdate, out parsedDatetime))
		{
			secIdle = (long)(CurrentTime.Now() - parsedDatetime).TotalSeconds;
		}

		// set club member basic info
		nameTextUI.text = member.name != null ? member.name : ProfilePageData.Inst.defaultGuestName;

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

		connectorImg.SetActive(true);

		string idleTime = null;
		if (secIdle == -1)
		{
			idleTime = "unknown";
		}
		else if (secIdle < 120 || clubMember.userId == userId)
		{
			idleTime = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_ACTIVE));
		}
		else if (secIdle < 3600 * 2)
		{
			idleTime = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_MINUTES), secIdle / 60);
		}
		else if (secIdle < 3600 * 24 * 2)
		{
			idleTime = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_HOURS), secIdle / 3600);
		}
		else
		{
			idleTime = string.Format(Text.Inst.TranslateIfContains(ClubsText.IDLE_TIME_DAYS), secIdle / (3600 * 24));
		}

		idleTextUI.text = idleTime;
		rankTextUI.text = rank.ToString();

		// Coin and tribute contributions are summed and shown with group separators from the
		// current culture, e.g. 1234567 as "1,234,567".
		long coinContribution = member.coinContribution + member.tributeContribution;
		contributionTextUI.text = coinContribution.ToString("N0");


		SetPortrait(member.picId, member.facebookId, seedForSetup);
		if (clubMember.userId == userId)
		{
			nameTextUI.material = userFontMaterial;
		}
		else
		{
			nameTextUI.material = defaultFontMaterial;
		}
	}

	private void SetPortrait(string picId, string fbId, float setupCode)
	{
		// The default sprite shows at once and is replaced when GetSpriteById calls back.
		UserPortraitUIController.SetSpriteWithGO(userPortraitGO, PortraitCollectionData.Inst.defaultSprite, picId);
		PortraitCollectionData.Inst.GetSpriteById(picId, spr =>
		{
			// The callback can arrive after the clubhouse or this row has been destroyed; !this
			// uses Unity's destroyed-object check.
			if (ClubhouseUIController.Inst == null) return;
			if (!this) return;

			// The sprite is applied only if no later SetClubMember has drawn a new seed.
			if (setupSeed == setupCode)
			{
				UserPortraitUIController.SetSpriteWithGO(userPortraitGO, spr, picId);
			}

			// If nothing is selected yet, the current player's own entry becomes the selected
			// member.
			if (ClubhouseUIController.Inst.curSelectedMember == null)
			{
				if (clubMember.userId == PlayerData.GetPlayerData().userId)
				{
					ClubhouseUIController.Inst.curSelectedMember = clubMember;
				}
			}

			if (ClubhouseUIController.Inst.curSelectedMember == this.clubMember)
			{
				// The sprite is read from the portrait's first child.
				var uc = userPortraitGO.transform.GetChild(0).GetComponent<UserPortraitUIController>();
				SetClubhousePanelPic(uc.GetSprite(), picId);
			}

		}, fbId);
	}

	private void SetClubhousePanelPic(Sprite sprite, string picId)
	{
		// A null sprite leaves the clubhouse panel portrait unchanged.
		if (sprite != null)
		{
			UserPortraitUIController.SetSpriteWithGO(ClubhouseUIController.Inst.selectedMemberPortraitGO, sprite, picId);
		}
	}

	public void RefreshRoleTag(ClubModel club)
	{
		roleTextUI.text = clubMember.userId == club.ownerId ?
			Text.Inst.TranslateIfContains(ClubsText.CLUB_OWNER) : Text.Inst.TranslateIfContains(ClubsText.CLUB_MEMBER);
		organizerHeaddressGO.SetActive(clubMember.userId == club.ownerId);
	}

	public CoroutineHandle OnClicked()
	{
		return UpdateMgr.Inst.StartSequence(DoOnClicked());
	}

	private IEnumerator DoOnClicked()
	{
		yield return ClubhouseUIController.DoLoadAndCall(inst =>
		{
			return ClubhouseUIController.Inst.OnMemberEntryClicked(clubMember);
		});

		// Waits frame by frame until the portrait has a child, or until the portrait object is
		// destroyed.
		while (userPortraitGO && userPortraitGO.transform.childCount == 0)
			yield return null;

		if (!this) yield break;

		var portait = userPortraitGO.transform.GetChild(0).GetComponent<UserPortraitUIController>();

		SetClubhousePanelPic(portait.GetSprite(), portait.GetPicId());
	}

	public void SetSelectedState(bool selected)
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

	public void HideConnector()
	{
		connectorImg.SetActive(false);
	}

	public void OnClickAvatar()
	{
		// The ids are copied to locals before the async load, so the callback uses the member as
		// it was at click time.
		string fbId = clubMember.facebookId;
		string uuid = clubMember.userId;

		RalteroMenuUIController.LoadAndCall(inst =>
		{
			var profileType = RalteroMenuUIController.ProfileType.OTHER_PROFILE;
			// The own-profile view is used when either the player id or the Facebook id matches.
			if (PlayerData.GetPlayerData().userId == uuid || FB.UserId == fbId)
			{
				profileType = RalteroMenuUIController.ProfileType.MY_PROFILE;
			}

			inst.profileShowCfg = new RalteroMenuUIController.ProfileShowCfg(fbId, uuid, null, profileType);
			inst.Show();
		});
	}
}
