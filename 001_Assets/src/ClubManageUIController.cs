/*
 * Runs the modal where a club owner edits the club's motto, icon, required island and membership
 * type, then submits the changes. On show it fetches the player's club over the network and fills
 * the widgets only if the player owns it. The apply button stays disabled until that fill
 * completes. Arrow handlers step the island and type indexes. A chosen icon comes back through
 * OnIconSelected. ApplyButtonClicked checks the motto locally before DoApplyButtonClicked sends
 * everything and waits for the server reply.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using Crosstales.BadWord;

public class ClubManageUIController : UIBaseModalDialogController
{
	public static ClubManageUIController Inst;

	public Image clubIconImgUI;
	public UnityEngine.UI.Text clubNameTextUI;
	public UnityEngine.UI.Text mottoTextUI;
	public InputField mottoInputFieldUI;
	public UnityEngine.UI.Text islandNameTextUI;
	public UnityEngine.UI.Text clubTypeTextUI;
	public BetterButton clubTypeLeftArrowBtn;
	public BetterButton clubTypeRightArrowBtn;
	public BetterButton leftArrowBtn;
	public BetterButton rightArrowBtn;
	public BetterButton applyBtn;

	public Image mottoCheckGrayImg;
	public Image mottoCheckGreenImg;

	/// <summary>
	/// Islands 1..N of the main track, where N is the player's latest island ID; index i holds
	/// island i + 1.
	/// </summary>
	IslandManager.IslandInfo[] canPlayIslands;
	/// <summary>
	/// Index into canPlayIslands of the island currently shown as the join requirement.
	/// </summary>
	int curIdx;

	/// <summary>
	/// 0 maps to public membership and 1 to invite membership; it is cast straight to ClubType when
	/// displayed and when applied.
	/// </summary>
	int clubTypeCurIdx;

	/// <summary>
	/// Non-null only after a successful load in OnDidStartShow; the apply path reads its clubId.
	/// </summary>
	ClubModel curDisplayClub;

	/// <summary>
	/// Icon picked so far, starting from the club's own icon; it is sent on apply.
	/// </summary>
	string curIconId;

	public static void LoadAndCall(Delegates.Action<ClubManageUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		// The first delegate reports whether the instance already exists; the second runs the
		// action once it is available.
		PrefabInstance.UseType<ClubManageUIController>(() => { return Inst; }, () => { action(Inst); }, callOnFailure, activityIndicator);
    }

	void Awake()
	{
		if (ClubManageUIController.Inst == null)
		{
			ClubManageUIController.Inst = this;
		}
		else
		{
			TPL.Warn("Duplicated ClubMainScreenController", TPL.Topic.CLUBS, false, null);
			// Removes only this component, leaving the first registered instance in Inst.
			Destroy(this);
		}
	}

	void OnDestroy()
	{
		if (ClubManageUIController.Inst == this)
		{
			ClubManageUIController.Inst = null;
		}
	}

	void Start()
	{
		Canvas thisCanvas = GetComponent<Canvas>();
		if (thisCanvas != null)
		{
			thisCanvas.worldCamera = Camera.main;
		}
	}

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();

		// Cleared so a previous show's club is not reused while the new request is pending.
		curDisplayClub = null;

		// Kept disabled until the callback below has filled every field, so apply cannot send
		// half-loaded data.
		applyBtn.DisableButton();

		mottoCheckGrayImg.gameObject.SetActive(false);
		mottoCheckGreenImg.gameObject.SetActive(true);

		string userId = PlayerData.GetPlayerData().userId;

		Delegates.Action<ClubModel, ClubsOperationError> getClubCallback = (club, error) =>
		{
			if (error != null)
			{
				TPL.Error("Getting club for user : " + userId + " " + error.message, TPL.Topic.CLUBS);
				GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG, "OK");
				return;
			}

			// Only the owner may manage; in that case the fields stay empty and apply stays
			// disabled.
			if (userId != club.ownerId)
			{
				TPL.Error("This user opened manage page but he is not an owner, userId :" + userId + " clubId : " + club.clubId + " owner Id : " + club.ownerId, TPL.Topic.CLUBS);
				GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG, "OK");
				return;
			}

			//////////////
			// Set Data Up
			clubNameTextUI.text = club.name;
			curIconId = club.iconId;
			clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(curIconId);

			mottoInputFieldUI.text = club.motto != null ? club.motto : string.Empty;

			// Falls back to island 1 when the player has no latest island. If both lookups fail,
			// setup stops here and apply stays disabled.
			IslandManager.IslandInfo maxUserIsland = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
			if (maxUserIsland == null)
			{
				maxUserIsland = IslandManager.Inst.GetIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID, 1);
			}
			if (maxUserIsland == null) { return; }

			int maxPlayableIslandId = maxUserIsland.islandID;
			canPlayIslands = new IslandManager.IslandInfo[maxPlayableIslandId];
			for (int i = 0; i < maxPlayableIslandId; i++)
			{
				canPlayIslands[i] = IslandManager.Inst.GetIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID, i + 1);
			}
			// Maps the club's 1-based requirement onto the array. For example, with 5 playable
			// islands, requiredIslandId 7 gives index 4 and 0 gives index 0.
			curIdx = Mathf.Clamp(club.requiredIslandId - 1, 0, canPlayIslands.Length - 1);
			islandNameTextUI.text = canPlayIslands[curIdx].islandName;
			RefreshArrowButtons();

			// Any other membership value leaves clubTypeCurIdx as it was before.
			if (club.membership == ClubModel.Membership_Public)
			{
				clubTypeCurIdx = 0;
			}
			else if (club.membership == ClubModel.Membership_Invite)
			{
				clubTypeCurIdx = 1;
			}
			setClubTypeText();
			RefreshClubTypeButtons();

			curDisplayClub = club;
			applyBtn.EnableButton();

			TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui",
				"manage_show", string.Empty,
				string.Empty, curDisplayClub.clubId);
		};

		//Call Network!
		ClubsOperationManager.Inst.GetClubByUserId(userId, getClubCallback, true);
	}

	public CoroutineHandle ApplyButtonClicked()
	{
		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui",
			"apply_clicked", string.Empty,
			string.Empty, curDisplayClub.clubId);

		// Checks run in order: empty, too short, then filtered words; the first failure shows an
		// alert and returns a null handle without calling the server.
		if(string.IsNullOrEmpty(mottoInputFieldUI.text.Trim()) == true)
		{
			GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CREATE_MISSING_INFO, "OK");
			return null;
		}

		if(mottoInputFieldUI.text.Trim().Length < ClubsCfg.Inst.clubMottoMinLength)
		{
			GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_CREATION_MOTTO_SHORT), ClubsCfg.Inst.clubMottoMinLength.ToString()), "OK");
			return null;
		}

		if(BadWordManager.Contains(mottoInputFieldUI.text, CustomWordFilters.clubMotto))
		{
			List<string> bannedWords = BadWordManager.GetAll(mottoInputFieldUI.text, CustomWordFilters.clubMotto);
			// One banned word uses the singular message; several are joined with commas into the
			// plural message.
			if(bannedWords.Count == 1)
				GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_MOTTO_BAD_WORD_SINGLE), bannedWords[0]), "OK");
			else
				GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_MOTTO_BAD_WORD_PLURAL), string.Join(",", bannedWords.ToArray())), "OK");
			return null;
		}

		return UpdateMgr.Inst.StartSequence(DoApplyButtonClicked(), SequenceType.Normal, true);
	}

	public CoroutineHandle leftArrowClicked()
	{
		// The clamp keeps the index in range when the button is pressed at an end.
		// RefreshArrowButtons also disables the button at that end.
		curIdx = Mathf.Clamp(curIdx - 1, 0, canPlayIslands.Length - 1);
		islandNameTextUI.text = canPlayIslands[curIdx].islandName;
		RefreshArrowButtons();
		return null;
	}

	public CoroutineHandle rightArrowClicked()
	{
		curIdx = Mathf.Clamp(curIdx + 1, 0, canPlayIslands.Length - 1);
		islandNameTextUI.text = canPlayIslands[curIdx].islandName;
		RefreshArrowButtons();
		return null;
	}

	public CoroutineHandle ClubTypeLeftArrowClicked()
	{
		// Only two types exist, so the index is clamped to 0..1.
		clubTypeCurIdx = Mathf.Clamp(clubTypeCurIdx - 1, 0, 1);
		setClubTypeText();
		RefreshClubTypeButtons();
		return null;
	}

	public CoroutineHandle ClubTypeRightArrowClicked()
	{
		clubTypeCurIdx = Mathf.Clamp(clubTypeCurIdx + 1, 0, 1);
		setClubTypeText();
		RefreshClubTypeButtons();
		return null;
	}

	void setClubTypeText()
	{
		ClubType theType = (ClubType)clubTypeCurIdx;
		clubTypeTextUI.text = Text.Inst.TranslateIfContains(theType.ToString());
	}

	public CoroutineHandle ExitButtonClicked()
	{
		Hide();

		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui",
			"manage_close", string.Empty,
			string.Empty, curDisplayClub != null ? curDisplayClub.clubId : string.Empty);

		return null;
	}

	public CoroutineHandle ClubIconClicked()
	{
		ClubBrowseUIController.LoadAndCall((inst) =>
		{
			inst.Show();
			// Subscribes this dialog's handler each time the icon picker is opened.
			inst.selectionHandler += OnIconSelected;
		});
		return null;
	}

	public void OnIconSelected(string curId_)
	{
		curIconId = curId_;
		clubIconImgUI.sprite = ClubIconData.Inst.FindSprite(curIconId);
	}

	public void OnMottoInputValueChanged()
	{
		UpdateMgr.Inst.StartSequence(DoOnClubMottoValueChanged(), SequenceType.Normal, true);
	}

	/// <summary>
	/// Waits one frame and then re-checks the motto to switch between the gray and green check
	/// marks.
	/// </summary>
	IEnumerator DoOnClubMottoValueChanged()
	{
		yield return null;

		string candidateText = mottoInputFieldUI.text.Trim();

		bool hasInvalid = false;
		if(string.IsNullOrEmpty(candidateText) == false)
		{
			Char[] filteredText = new char[candidateText.Length];

			for(int i=0; i< candidateText.Length; i++)
			{
				char ch = candidateText[i];
				// Any character the input's font cannot draw becomes '?'. For example, a glyph
				// missing from the font in "Hi✓" yields "Hi?", and the field is rewritten with
				// that text.
				if (!mottoInputFieldUI.textComponent.font.HasCharacter(ch))
				{
					filteredText[i] = '?';
					hasInvalid = true;
				}
				else
					filteredText[i] = candidateText[i];
			}

			if(hasInvalid)
			{
				candidateText = new string(filteredText);
				mottoInputFieldUI.text = candidateText;
			}
		}

		// A replaced character alone makes the motto invalid, even when the rest is fine.
		bool isNotOk = hasInvalid || string.IsNullOrEmpty(candidateText) || candidateText.Length < ClubsCfg.Inst.clubMottoMinLength
			|| BadWordManager.Contains(mottoInputFieldUI.text, CustomWordFilters.clubMotto);

		mottoCheckGrayImg.gameObject.SetActive(isNotOk);
		mottoCheckGreenImg.gameObject.SetActive(!isNotOk);
	}

	IEnumerator DoApplyButtonClicked()
	{
		bool finishProcess = false;
		// Converts the 0-based index back to a 1-based island ID. Index 0 sends island 1.
		int requiredIsland = Mathf.Clamp(curIdx + 1, 1, canPlayIslands.Length);
		ClubType membership = (ClubType)clubTypeCurIdx;

		ClubsOperationManager.Inst.ManageClub(curDisplayClub.clubId, mottoInputFieldUI.text, curIconId, requiredIsland, membership,
			(club, error) =>
			{
				finishProcess = true;

				if (error != null)
				{
					// Swaps in club-specific messages for not-found and auth failures; other codes
					// keep the server-provided alert text.
					if (error.code == GAENetworkError.NOT_FOUND)
					{
						error.alertMessage = ClubsText.CLUB_NOT_FOUND;
					}
					else if(error.code == GAENetworkError.AUTH_FAIL)
					{
						error.alertMessage = ClubsText.CLUB_AUTH_FAIL_MANAGE;
					}
					
					// Busy-server failures still alert and send analytics but are not logged as
					// errors.
					if (error.code != GAENetworkError.SERVER_BUSY)
					{
						TPL.Error("Failed managing club : " + curDisplayClub.clubId + " userId : " + PlayerData.GetPlayerData().userId, TPL.Topic.NONE);
					}

					GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK");

					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui",
						"apply_failed", string.Empty,
						error.code, curDisplayClub.clubId);
					return;
				}

				// The dialog closes and the clubhouse gets the updated club only after the player
				// confirms the success alert.
				Delegates.Action callOnConfirm = () =>
				{
					Hide();
					ClubhouseUIV2Controller.Inst.AfterManageApply(club);
				};

				GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.CLUB_MANAGE_SUCCESS, "OK", callOnConfirm);

				TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui",
					"apply_success", mottoTextUI.text,
					requiredIsland.ToString(),
					string.Empty, 0, 0, membership.ToString());
			});

		// Keeps the coroutine, and so the handle ApplyButtonClicked returns, running until the
		// server callback fires on either path.
		while (finishProcess == false)
		{
			yield return null;
		}
	}

	void RefreshArrowButtons()
	{
		// Disables each arrow at its end of the island list; with a single island both arrows are
		// disabled.
		if (curIdx == 0) { leftArrowBtn.DisableButton(); }
		else { leftArrowBtn.EnableButton(); }

		if (curIdx == (canPlayIslands.Length - 1)) { rightArrowBtn.DisableButton(); }
		else { rightArrowBtn.EnableButton(); }
	}

	void RefreshClubTypeButtons()
	{
		if (clubTypeCurIdx == 0) { clubTypeLeftArrowBtn.DisableButton(); }
		else { clubTypeLeftArrowBtn.EnableButton(); }

		if (clubTypeCurIdx == 1) { clubTypeRightArrowBtn.DisableButton(); }
		else { clubTypeRightArrowBtn.EnableButton(); }
	}
}
