using UnityEngine;
using UnityEngine.UI;

// As of V2, this class has expanded to also work in the club list for the friends tab, and acts as a general container for displaying club info for any context. A separate version was not created for friends because we do not want multiple copies of nearly identical codes. There may come a time where this gets separated out. 
public class ClubEntryV2UI : MonoBehaviour {
	public UnityEngine.UI.Text clubNameTextUI;
	public Image clubIconImgUI;


	public Color selectedColor;
	public Color normalColor;
	public Color BgColor {
		get {
			// V2, it's possible to turn this off server side through ClubsCfg.
			if (ClubsCfg.Inst.TOP_CLUBS_ON) {
				int index = curRank-1;
				if (index >= 0 && index < Mathf.Min (TopClubRewardCfgDB.Inst.specialFrameForTopClubs, topClubBgColors.Length)) {
					return topClubBgColors [index];
				}
			}
			return normalColor;
		}
	}

	public Material selfNameColorMat;
	public Material defaultFontMaterial;
	
	public GameObject frdGroupGO;
	public UrlToUIImage[] frdProfiles ;
	public UnityEngine.UI.Text clubMemberTextUI;
	public UnityEngine.UI.Text frdTextUI;
	public UnityEngine.UI.Text perkNumTextUI;

	// V2, rank. 
	public UnityEngine.UI.Text clubRankTextUI;
	public UnityEngine.UI.Text totalPointsTextUI;
	public Image topClubFrameImg;
	public Image bgWoodImg;
	public Color[] topClubFrameColors;
	public Color[] topClubBgColors;
	public Color frameColor {
		get {
			if (ClubsCfg.Inst.TOP_CLUBS_ON) {
				int index = curRank-1;
				if (index >= 0 && index < Mathf.Min (TopClubRewardCfgDB.Inst.specialFrameForTopClubs, topClubFrameColors.Length)) {
					return topClubFrameColors [index];
				}
			}
			return Color.white;
		}
	}

	public GameObject rankTextObj ;
	
	public ClubModel curClub;
	public ClubPerksModel curPerk;
	public int curRank;

	// A way for us to refer back to context of where this came from, so we can log the events properly. V2.
	public string context;
	
	public CoroutineHandle OnClicked() {
		// No need to pop the clubinfo if the current club matches our mine
		if( curClub == null ) {
			return null;
		}
		if( ClubsCachedDataCenter.Inst.MyClubId != curClub.clubId ) {
			ClubInfoUIController.LoadAndCall ( delegate( ClubInfoUIController inst ) {
				inst.m_Club = curClub;
				inst.m_Perk = curPerk;
				inst.m_Rank = curRank;
				inst.showCfg = new ClubInfoUIController.ShowCfg();
				inst.showCfg.source = context;
				inst.Show ();
			});
		}
		return null;
	}

	public void SetSelectionState(bool selected) {
		if (selected) {
			bgWoodImg.color = selectedColor;
		} else {
			bgWoodImg.color = BgColor;
		}
	}

	public void SetClub(ClubModel club, ClubPerksModel perks = null, int rank = -1, string noRankText = "", string context_ = "") {
		context = context_;
		curClub = club;
		curPerk = perks;
		curRank = rank;
		
		string memberText = string.Format ("{0}:  {1} / {2}", Text.Inst.TranslateIfContains(ClubsText.MEMBER_LABEL), curClub.memberCount, ClubModel.MAX_NUM_CLUB_MEMBER);
		memberText += " - ";
		memberText += club.membership == ClubModel.Membership_Invite ? Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_INVITE) : Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_PUBLIC);
		clubMemberTextUI.text = memberText;

		clubNameTextUI.text = curClub.name;
		clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);

		frdGroupGO.SetActive(false);
		if (ClubsCfg.Inst.TOP_CLUBS_ON) {
			if (curRank-1 >= 0 && curRank-1 < TopClubRewardCfgDB.Inst.specialFrameForTopClubs) {
				topClubFrameImg.transform.parent.gameObject.SetActive(true);
				topClubFrameImg.color = frameColor;
			} else {
				topClubFrameImg.transform.parent.gameObject.SetActive(false);
			}
		} 
		bgWoodImg.color = BgColor;
		totalPointsTextUI.text = perks != null ? curPerk.totalPoints.ToString("N0") : "0";
		perkNumTextUI.text = perks != null ? curPerk.NumFinishedPerks.ToString() : "0";

		if (string.IsNullOrEmpty(noRankText) && rank == -1) {
			this.rankTextObj.SetActive (false);
		}
		else {
			this.rankTextObj.SetActive (true);
			clubRankTextUI.text = (rank != -1 && rank != 0) ? rank.ToString () : noRankText;
		}

		
		// V2 new color for 
		if( curClub.clubId == ClubsCachedDataCenter.Inst.MyClubId ) {
			clubNameTextUI.material = selfNameColorMat;
		}
		else {
			clubNameTextUI.material = defaultFontMaterial;
		}
	}
	
	public void SetFriendClub(FriendsClubModel friendClub) {
		context = "friends";
		curClub = friendClub.club;
		curPerk = friendClub.perks;
		curRank = -1;
		
		string memberText = string.Format ("{0}:  {1} / {2}", Text.Inst.TranslateIfContains(ClubsText.MEMBER_LABEL), curClub.memberCount, ClubModel.MAX_NUM_CLUB_MEMBER);
		memberText += " - ";
		memberText += curClub.membership == ClubModel.Membership_Invite ? Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_INVITE) : Text.Inst.TranslateIfContains(ClubsText.MEMBERSHIP_PUBLIC);
		clubMemberTextUI.text = memberText;

		clubNameTextUI.text = curClub.name;
		clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);

		// V2 in the Friends list, no no one will ever see this. keep for filter being re-used.
		rankTextObj.SetActive(false);

		// V2
		string[] ids = friendClub.friendFBIds;
		if ( ids == null || ids.Length == 0 ) {
			return;
		}

		// V2, show on anykind of layout
		frdGroupGO.SetActive (true);
		if (ClubsCfg.Inst.TOP_CLUBS_ON) {
			if (curRank-1 >= 0 && curRank-1 < TopClubRewardCfgDB.Inst.specialFrameForTopClubs) {
				topClubFrameImg.transform.parent.gameObject.SetActive(true);
				topClubFrameImg.color = frameColor;
			} else {
				topClubFrameImg.transform.parent.gameObject.SetActive(false);
			}
		} 
		bgWoodImg.color = BgColor;
		
		foreach( UrlToUIImage frdLogo in frdProfiles ) {
			frdLogo.gameObject.SetActive(false);
		}

		int numOfFrds = ids.Length;
		int numOfLogos = frdProfiles.Length;
		for( int i = 0; i < numOfFrds && i < numOfLogos; i++ ) {
			frdProfiles[i].gameObject.SetActive(true);
			frdProfiles[i].DownloadImage( FacebookUtil.GetProfileImgUrl(ids[i], "square") );
		}
		
		if( numOfFrds == 1 ) {
			frdTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_FB_REC_ONE_FRD), friendClub.friends[0].name );
		}
		else if ( numOfFrds == 2 ) {
			frdTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_FB_REC_TWO_FRD), friendClub.friends[0].name );
		}
		else {
			frdTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_FB_REC_MORE_FRD), friendClub.friends[0].name, (numOfFrds-1).ToString() );
		}

		totalPointsTextUI.text = (curPerk != null) ? curPerk.totalPoints.ToString("N0") : "0";
		perkNumTextUI.text = curPerk != null ? curPerk.NumFinishedPerks.ToString() : "0";
		
	}
}
