/*
 * Drives the club creation modal. When shown, it localizes the labels, shows the creation cost and
 * builds the list of main-track islands the player has reached; the island arrows page through
 * that list to set the minimum island a member needs. The club type is a second index, kept
 * between 0 and 1 and cast to ClubType. The name and motto fields are re-checked one frame after
 * each edit, which swaps characters the font lacks for '?' and toggles gray or green check marks.
 * Pressing create repeats the checks with alerts, then a coroutine sends the request, charges
 * coins on success and opens the club main screen when the map is showing.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.BadWord;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class ClubCreateController : UIBaseModalDialogController, IPopoutDialogController
{
	/// <summary>
	/// Single live instance, set in Awake and cleared in OnDestroy; LoadAndCall treats the dialog
	/// as ready once this is non-null.
	/// </summary>
	public static ClubCreateController Inst;

    public UnityEngine.UI.Text nameTextUI;
    public UnityEngine.UI.Text mottoTextUI;
    public UnityEngine.UI.Text costTextUI;
    public UnityEngine.UI.Text requiredIslandTextUI;
    public UnityEngine.UI.Text clubTypeTextUI;
    public InputField nameInputField;
    public InputField mottoInputField;
    public Image nameCheckGrayImg;
    public Image nameCheckGreenImg;
    public Image mottoCheckGrayImg;
    public Image mottoCheckGreenImg;
    public BetterButton clubTypeLeftArrowBtn;
    public BetterButton clubTypeRightArrowBtn;
    public BetterButton leftArrowBtn;
    public BetterButton rightArrowBtn;
    public BetterButton createBtn;
    public Image iconImg;
    public Image iconDefaultImg;
    public string iconId;
    public UnityEngine.UI.Text tapBrowseTextUI;
    public UnityEngine.UI.Text clubIconLabelTextUI;
    public UnityEngine.UI.Text clubNameLabelTextUI;
    public UnityEngine.UI.Text clubMottoLabelTextUI;
    public UnityEngine.UI.Text minIslandLabelTextUI;
    public UnityEngine.UI.Text enterNameTextUI;
    public UnityEngine.UI.Text enterMottoTextUI;
    public UnityEngine.UI.Text createBtnTextUI;
    public UnityEngine.UI.Text costLabelTextUI;

    /// <summary>
    /// Holds islands 1 through the latest island's ID and is filled on show; curIdx indexes into
    /// it, so curIdx + 1 is the island ID sent as the requirement.
    /// </summary>
    private IslandManager.IslandInfo[] canPlayIslands;
    private int curIdx;
    /// <summary>
    /// Index of the selected club type; only 0 and 1 are reachable, and the value is cast straight
    /// to ClubType.
    /// </summary>
    private int clubTypeCurIdx;

    /// <summary>
    /// The explicit interface hide goes through the exit sequence, so the close analytics event and
    /// the return to the entry screen also happen.
    /// </summary>
    void IPopoutDialogController.HideDialog()
    {
        ExitButtonClicked();
    }

    /// <summary>
    /// Passes a readiness test of Inst being set to PrefabInstance.UseType, then hands the instance
    /// to action; callOnFailure and activityIndicator are passed through unchanged.
    /// </summary>
    public static void LoadAndCall( Delegates.Action<ClubCreateController> action, bool callOnFailure = false, bool activityIndicator = true )
    {
        PrefabInstance.UseType<ClubCreateController>( () =>
        {
            return Inst != null;
        }, () =>
        {
            action( Inst );
        }, callOnFailure, activityIndicator );
    }
    
    /// <summary>
    /// The first instance registers itself and points its canvas at the main camera; a later
    /// duplicate destroys only this component and logs an error, leaving Inst as it was.
    /// </summary>
    private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
			GetComponent<Canvas>().worldCamera = Camera.main;
		}
		else
		{
			Destroy( this );
			TPL.Error( "Duplicated Club Create Controller", TPL.Topic.NONE );
		}
	}

	/// <summary>
	/// Clears Inst only if it still refers to this object, so destroying a duplicate does not unset
	/// the live instance.
	/// </summary>
	private void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        tapBrowseTextUI.text = Text.Inst.TranslateIfContains( ClubsText.TAP_BROWSE_LABEL );
        clubIconLabelTextUI.text = Text.Inst.TranslateIfContains( ClubsText.CLUB_ICON_LABEL );
        clubNameLabelTextUI.text = Text.Inst.TranslateIfContains( ClubsText.CLUB_NAME_LABEL );
        clubMottoLabelTextUI.text = Text.Inst.TranslateIfContains( ClubsText.CLUB_MOTTO_LABEL );
        minIslandLabelTextUI.text = Text.Inst.TranslateIfContains( ClubsText.MIN_ISLAND_LABEL );
        enterNameTextUI.text = Text.Inst.TranslateIfContains( ClubsText.ENTER_CLUB_NAME );
        enterMottoTextUI.text = Text.Inst.TranslateIfContains( ClubsText.ENTER_CLUB_MOTTO );
        createBtnTextUI.text = Text.Inst.TranslateIfContains( ClubsText.BTN_CREATE_CLUB );
        costLabelTextUI.text = Text.Inst.TranslateIfContains(ClubsText.COST_LABEL);
        int createdCost = TripeaksGlobals.Inst.clubsCfg.costToCreateClub;
        costTextUI.text = createdCost.ToString();
        //generate island array here
        IslandManager.IslandInfo latestIslandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
        if (latestIslandInfo == null)
        {
            latestIslandInfo = IslandManager.Inst.GetIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID, 1);
        }
        if (latestIslandInfo == null)
        {
            return;
        }
        // The island ID doubles as the array length: a latest island of 4 gives entries for
        // islands 1, 2, 3 and 4 at indices 0 to 3.
        int levelCanPlayLength = latestIslandInfo.islandID;
        canPlayIslands = new IslandManager.IslandInfo[levelCanPlayLength];
        for (int i = 0; i < levelCanPlayLength; ++i)
        {
            canPlayIslands[i] = IslandManager.Inst.GetIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID, i + 1);
        }
        setRequiredIslandText();
        RefreshArrowButtons();
        setClubTypeText();
        RefreshClubTypeButtons();
        // Resets the icon ID to the default on each show; the icon images themselves are only
        // changed by UpdateClubIcon.
        iconId = ClubIconData.Inst.DefaultIconId;
    }
    
    /// <summary>
    /// Validates in this order: both fields non-blank after trimming, the name and motto minimum
    /// lengths from ClubsCfg, bad words in the name then the motto, then enough coins for the
    /// creation cost. The first failing check shows an alert and returns null; only when all checks
    /// pass does it start the create sequence and return its handle.
    /// </summary>
    public CoroutineHandle CreateButtonClicked()
    {
        TripeaksAnalyticsV2.SendUIEvent("clubs_create", "create_clicked");
        if (string.IsNullOrEmpty(nameInputField.text.Trim()) || string.IsNullOrEmpty(mottoInputField.text.Trim()))
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CREATE_MISSING_INFO, "OK", null);
            return null;
        }
        if (nameInputField.text.Trim().Length < ClubsCfg.Inst.clubNameMinLength)
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_CREATION_NAME_SHORT), ClubsCfg.Inst.clubNameMinLength.ToString()), "OK", null);
            return null;
        }
        if (mottoInputField.text.Trim().Length < ClubsCfg.Inst.clubMottoMinLength )
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_CREATION_MOTTO_SHORT), ClubsCfg.Inst.clubMottoMinLength.ToString()), "OK", null);
            return null;
        }
        // The bad-word checks use the untrimmed text. A single match is put into the singular
        // message, and several matches are joined with commas into the plural one.
        if (BadWordManager.Contains(nameInputField.text, CustomWordFilters.clubName))
        {
            List<string> badnameList = BadWordManager.GetAll(nameInputField.text, CustomWordFilters.clubName);
            if (badnameList.Count == 1)
            {
                GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_NAME_BAD_WORD_SINGLE), badnameList[0]), "OK", null);
            }
            else
            {
                GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_NAME_BAD_WORD_PLURAL), string.Join(",",badnameList.ToArray())), "OK", null);
            }
            return null;
        }
        if (BadWordManager.Contains(mottoInputField.text, CustomWordFilters.clubMotto))
        {
            List<string> badWordList = BadWordManager.GetAll(mottoInputField.text, CustomWordFilters.clubMotto);
            if (badWordList.Count == 1)
            {
                GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_MOTTO_BAD_WORD_SINGLE), badWordList[0]), "OK", null);
            }
            else
            {
                GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_MOTTO_BAD_WORD_PLURAL), string.Join(",",badWordList.ToArray())), "OK", null);
            }
            return null;
        }
        // Coins are only compared here; the cost is deducted later, in the success branch of the
        // create callback.
        if (PlayerData.GetCoins() < TripeaksGlobals.Inst.clubsCfg.costToCreateClub)
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CREATE_NOT_ENOUGH_COINS, "OK", null);
            return null;
        }
        return UpdateMgr.Inst.StartSequence( DoCreateButtonClicked(), SequenceType.Normal, true );
    }

    public CoroutineHandle ExitButtonClicked()
    {
        return UpdateMgr.Inst.StartSequence( DoExitButtonClicked(), SequenceType.Normal, true );
    }

    /// <summary>
    /// Clamp keeps the index inside the island array, so with 3 islands it stays between 0 and 2;
    /// the arrow buttons are then enabled or disabled to match.
    /// </summary>
    public CoroutineHandle LeftArrowClicked()
    {
        curIdx = Mathf.Clamp(curIdx - 1, 0, canPlayIslands.Length - 1);
        setRequiredIslandText();
        RefreshArrowButtons();
        return null;
    }

    public CoroutineHandle RightArrowClicked()
    {
        curIdx = Mathf.Clamp(curIdx + 1, 0, canPlayIslands.Length - 1);
        setRequiredIslandText();
        RefreshArrowButtons();
        return null;
    }

       
    /// <summary>
    /// Clamped to 0..1, the two states that RefreshClubTypeButtons handles.
    /// </summary>
    public CoroutineHandle ClubTypeLeftArrowClicked()
    {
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

    /// <summary>
    /// Shows the selected island as "ID - name", for example "3 - " followed by island 3's name.
    /// </summary>
    private void setRequiredIslandText()
    {
        requiredIslandTextUI.text = string.Format("{0} - {1}", canPlayIslands[curIdx].islandID, canPlayIslands[curIdx].islandName);
    }

    private void setClubTypeText()
    {
        // The enum name itself is used as the translation key for the displayed type.
        ClubType enumValue = (ClubType)clubTypeCurIdx;
        clubTypeTextUI.text = Text.Inst.TranslateIfContains(enumValue.ToString());
    }

    /// <summary>
    /// Starts the check as a sequence instead of running it inline; the coroutine waits a frame
    /// before reading the field.
    /// </summary>
    public void OnNameInputValueChanged()
    {
        UpdateMgr.Inst.StartSequence(DoOnClubNameValueChanged(), SequenceType.Normal, true);
    }

    /// <summary>
    /// Trims the name and replaces each character the field's font cannot render with '?'; if any
    /// were replaced, it writes the trimmed, filtered text back to the field. The name is not OK if
    /// anything was replaced, if it is empty, if it is shorter than clubNameMinLength, or if it
    /// contains a bad word. The gray check shows when it is not OK and the green check otherwise;
    /// with a minimum of 3, "ab" shows gray.
    /// </summary>
    private IEnumerator DoOnClubNameValueChanged()
    {
        yield return null;
        string candidateText = nameInputField.text.Trim();
        bool hasInvalid = false;
        if (candidateText != null && candidateText.Length > 0)
        {
            char[] filteredText = new char[candidateText.Length];
            for (int i = 0; i < candidateText.Length; i++)
            {
                //check looks for invalid characters not covered by font, do not allow chars the font doesn't have
                char ch = candidateText[i];
                if (!nameInputField.textComponent.font.HasCharacter(ch))
                {
                    filteredText[i] = '?';
                    hasInvalid = true;
                    continue;
                }
                filteredText[i] = candidateText[i];
            }
            if (hasInvalid)
            {
                candidateText = new string(filteredText);
                nameInputField.text = candidateText;
            }
        }
        bool isNotOk = hasInvalid || string.IsNullOrEmpty(candidateText) || candidateText.Length < ClubsCfg.Inst.clubNameMinLength || BadWordManager.Contains(nameInputField.text, CustomWordFilters.clubName);
        nameCheckGrayImg.gameObject.SetActive(isNotOk);
        nameCheckGreenImg.gameObject.SetActive(!isNotOk);
    }

    public void OnMottoInputValueChanged()
    {
        UpdateMgr.Inst.StartSequence(DoOnClubMottoValueChanged(), SequenceType.Normal, true);
    }

    /// <summary>
    /// Same steps as the name check, applied to the motto field with clubMottoMinLength and the
    /// motto word filter.
    /// </summary>
    private IEnumerator DoOnClubMottoValueChanged()
    {
        yield return null;
        string candidateText = mottoInputField.text.Trim();
        bool hasInvalid = false;
        if (candidateText != null && candidateText.Length > 0)
        {
            char[] filteredText = new char[candidateText.Length];
            for (int i = 0; i < candidateText.Length; i++)
            {
                //check looks for invalid characters not covered by font, do not allow chars the font doesn't have
                char ch = candidateText[i];
                if (!mottoInputField.textComponent.font.HasCharacter(ch))
                {
                    filteredText[i] = '?';
                    hasInvalid = true;
                    continue;
                }
                filteredText[i] = candidateText[i];
            }
            if (hasInvalid)
            {
                candidateText = new string(filteredText);
                mottoInputField.text = candidateText;
            }
        }
        bool isNotOk = hasInvalid || string.IsNullOrEmpty(candidateText) || candidateText.Length < ClubsCfg.Inst.clubMottoMinLength || BadWordManager.Contains(mottoInputField.text, CustomWordFilters.clubMotto);
        mottoCheckGrayImg.gameObject.SetActive(isNotOk);
        mottoCheckGreenImg.gameObject.SetActive(!isNotOk);
    }

    /// <summary>
    /// Opens the browse controller and subscribes OnIconSelected to its selectionHandler, so the
    /// chosen icon ID reaches UpdateClubIcon.
    /// </summary>
    public CoroutineHandle OnIconButtonClicked()
    {
        ClubBrowseUIController.LoadAndCall((ClubBrowseUIController inst) =>
        {
            inst.Show();
            inst.selectionHandler += OnIconSelected;
        });
        return null;
    }

    public void OnIconSelected(string iconId_)
    {
        UpdateClubIcon(iconId_);
    }
    
    /// <summary>
    /// Sends the close event and waits for the hide to finish. The entry screen is reopened only if
    /// the map is showing and this dialog is no longer showing after the wait.
    /// </summary>
    IEnumerator DoExitButtonClicked()
    {
        TripeaksAnalyticsV2.SendUIEvent("clubs_create", "close");
        yield return WaitHide();
        if (TriPeaks.Inst.IsMapShowing() && !((IPopoutDialogController)this).IsShowing)
        {
            ClubEntryController.LoadAndCall((ClubEntryController inst) =>
            {
                inst.Show();
            });
        }
    }
    
    /// <summary>
    /// The island requirement is clamped to 1 through the island count, so curIdx 2 sends island 3.
    /// The coroutine polls each frame until the CreateClub callback sets gotResult, so the returned
    /// handle runs until the server answers.
    /// </summary>
    IEnumerator DoCreateButtonClicked()
    {
        bool gotResult = false;
        int requiredIslandId = Mathf.Clamp(curIdx + 1,1,canPlayIslands.Length);
        ClubType membership = (ClubType)clubTypeCurIdx;
        ClubsOperationManager.Inst.CreateClub(nameInputField.text.Trim(), mottoInputField.text.Trim(), iconId, requiredIslandId, membership, (ClubModel club, ClubsOperationError error) =>
        {
            gotResult = true;
            if (error != null)
            {
                // MISS_PARA and WRONG_CMD are logged as errors, and AUTH_FAIL gets the
                // already-joined message; every error then shows an alert and sends a
                // create_failed event.
                if (error.code == GAENetworkError.MISS_PARA || error.code == GAENetworkError.WRONG_CMD)
                {
                    TPL.Error("creating club " + error.ToString(), TPL.Topic.CLUBS);
                }
                if (error.code == GAENetworkError.AUTH_FAIL)
                {
                    error.alertMessage = ClubsText.MEMBER_ALREADY_JOINED;
                }
                GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", null);
                TripeaksAnalyticsV2.SendUIEvent("clubs_create", "create_failed", nameTextUI.text, error.code, string.Empty, requiredIslandId);
            }
            else
            {
                Jukebox.Inst.PlaySFX( "SFX_perfectGame" );
                // The negated cost is passed to ChangeCoins, so the balance drops by
                // costToCreateClub, tagged with the new club's ID.
                long totalCoins = -TripeaksGlobals.Inst.clubsCfg.costToCreateClub;
                PlayerData.GetPlayerData().ChangeCoins( totalCoins, new PlayerData.TokenAdjustInfo("club_create",string.Empty,club.clubId), true, true, true );
                TripeaksAnalyticsV2.SendUIEvent("clubs_create", "create_success", nameTextUI.text, string.Empty, string.Empty, requiredIslandId, 0, membership.ToString());
                // After hiding, the club main screen opens if the map is showing; otherwise a
                // success alert is shown.
                Hide();
                if (TriPeaks.Inst.IsMapShowing())
                {
                    UpdateMgr.Inst.StartSequence(DoCreateShowClubMain(), SequenceType.Normal, true);
                }
                else
                {
                    GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.CREATE_CLUB_SUCCESS_MSG, ClubsText.JOIN_CREATE_CONFIRM_BTN_MSG, null);
                }
            }
        } );
        
        while (gotResult == false)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Loads the club main screen and yields on its WaitShow with a default ShowCfg.
    /// </summary>
    private IEnumerator DoCreateShowClubMain()
    {
        yield return ClubMainScreenController.DoLoadAndCall((inst) =>
        {
            ClubMainScreenController.ShowCfg showCfg = new ClubMainScreenController.ShowCfg();
            return inst.WaitShow(showCfg);
        });
    }
    
    /// <summary>
    /// The left arrow is disabled at the first island and the right arrow at the last; with a
    /// single island, both are disabled.
    /// </summary>
    private void RefreshArrowButtons()
    {
        if (curIdx == 0)
        {
            leftArrowBtn.DisableButton();
        }
        else
        {
            leftArrowBtn.EnableButton();
        }
        if (curIdx == canPlayIslands.Length - 1)
        {
            rightArrowBtn.DisableButton();
        }
        else
        {
            rightArrowBtn.EnableButton();
        }
    }


    /// <summary>
    /// Same rule for the club type arrows, with 1 as the last index.
    /// </summary>
    private void RefreshClubTypeButtons()
    {
        if (clubTypeCurIdx == 0)
        {
            clubTypeLeftArrowBtn.DisableButton();
        }
        else
        {
            clubTypeLeftArrowBtn.EnableButton();
        }
        if (clubTypeCurIdx == 1)
        {
            clubTypeRightArrowBtn.DisableButton();
        }
        else
        {
            clubTypeRightArrowBtn.EnableButton();
        }
    }

    /// <summary>
    /// Stores the ID used by the create request, hides the default image and shows the sprite found
    /// for that ID.
    /// </summary>
    public void UpdateClubIcon(string iconId_)
    {
        iconId = iconId_;
        iconDefaultImg.gameObject.SetActive(false);
        iconImg.sprite = ClubIconData.Inst.FindSprite(iconId_);
        iconImg.gameObject.SetActive(true);
    }
}
