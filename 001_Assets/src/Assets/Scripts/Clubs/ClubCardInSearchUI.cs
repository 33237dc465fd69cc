using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The club card shown for the club picked in the club search screen.
/// </summary>
public class ClubCardInSearchUI : MonoBehaviour
{
	public GameObject cardRoot;
	public UnityEngine.UI.Text clubNameTextUI;
	public UnityEngine.UI.Text clubMottoTextUI;
	public UnityEngine.UI.Text clubMemberTextUI;
	public Image clubIconImgUI;

	// displayListening: the tab has clubs listed, so the card shows the one picked there
	public void Setup(ClubModel club, bool displayListening)
	{
		bool show = club != null && displayListening;
		cardRoot.SetActive(show);
		if (!show)
		{
			return;
		}

		clubNameTextUI.text = club.name;
		clubMottoTextUI.text = club.QuotedMotto;
		clubMemberTextUI.text = string.Format("{0}:  {1} / {2}",
			Text.Inst.TranslateIfContains(ClubsText.MEMBER_LABEL),
			club.memberCount,
			ClubModel.MAX_NUM_CLUB_MEMBER);
		clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(club.iconId);
	}
}
