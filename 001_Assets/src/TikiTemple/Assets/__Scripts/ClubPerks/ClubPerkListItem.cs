/*
 * Fills one row of the club perk list from a PerkModel and its config. Setup picks the numeral
 * sprite, difficulty label and material, benefit description lines, completion chest, help
 * controls and panel colors, then forwards progress to a child meter controller. Awake must run
 * before Setup, because it records the left panel color and help icon sprite that Setup restores
 * on rows that are neither inactive nor complete. When volcanoErupted is set, inactive materials,
 * colors and sprites replace most of these visuals. HelpButtonClicked passes the stored perk id to
 * the island UI controller, so it relies on an earlier Setup that succeeded.
 */
#region

using System.Collections.Generic;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ClubPerkListItem : MonoBehaviour
{
    public UnityEngine.UI.Text difficultyTextUI;
    public GameObject[] descriptionGOs;
    public UnityEngine.UI.Text[] descriptionTextUIs;
    public Material whiteTextMat;
    public Material grayTextMat;

    public Image panelRightImgUI;
    public Image panelLeftImgUI;
    public Image numeralImgUI;

    public GameObject helpGO;
    public GameObject helpButtonGO;
    public GameObject helpingGO;
    public UnityEngine.UI.Text helpingNumTextUI;

    public BetterButton helpButton;

    public Image helpIconImgUI;
    private Sprite defaultHelpIconSpriteUI;
    public Sprite inactiveHelpIconSpriteUI;

    public GameObject activeGO;
    public Image treasureChestImg;

    public GameObject inactiveGO;
    public GameObject inactiveLockGO;

    public GameObject progressGO;
    private PerkMeterUIController perkMeterUIController;

    private Color defaultBgColor;
    public Color activeBgColor;
    public Color inactiveBgColor;

    /// <summary>
    /// Set by Setup only after the config lookup succeeds; an early return in Setup leaves the
    /// previous value.
    /// </summary>
    [HideInInspector] public PerkModel perk;
    private int helpNum;

    public GameObject highlightRectGo;
    public Material[] difficultyMats;

    private void Awake()
    {
        // Captured once here, so colors that Setup assigns later never become the default.
        defaultBgColor = panelLeftImgUI.color;
        defaultHelpIconSpriteUI = helpIconImgUI.sprite;
    }

    // Use this for initialization
    private void Start()
    {
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// index_ is the row position: it picks the numeral sprite when the config has no override
    /// icon, names the highlight object and is passed to the meter. helping means the player is
    /// already helping this perk; needAnimation goes to the meter unchanged.
    /// </summary>
    public void Setup(PerkModel perkItem_, int helpNum_, int index_, bool helping,
        bool volcanoErupted, bool needAnimation = true)
    {
        PerkCfgData perkCfg = perkItem_.GetCfg();
        // A missing config logs an error and leaves the whole row untouched, including perk and
        // helpNum.
        if (perkCfg == null)
        {
            TPL.Error("Can't find the corresponding perk " + perkItem_.perkId, TPL.Topic.NONE);
            return;
        }

        perk = perkItem_;
        helpNum = helpNum_;
        if (string.IsNullOrEmpty(perkCfg.overrideIcon))
        {
            // The numeral sprite is looked up by the index as text, e.g. index 3 looks up "3".
            numeralImgUI.sprite = PerkNumeralData.Inst.FindSprite(index_.ToString());
        }
        else
        {
            numeralImgUI.sprite = PerkNumeralData.Inst.FindSprite(perkCfg.overrideIcon);
        }

        // Each row's highlight gets a name unique to its index, e.g. index 2 gives
        // highlight_PerkListItemtItem_2.
        highlightRectGo.name = "highlight_PerkListItemtItem_" + index_.ToString();
        difficultyTextUI.text =
            volcanoErupted ? "Inactive" : Text.Inst.TranslateIfContains(ConvertNumToDifficulty(perkCfg.difficulty));
        // Inactive rows use the last difficulty material. Otherwise difficulty maps 1-based into
        // the array with clamping: with five materials, difficulty 7 uses index 4 and difficulty 0
        // uses index 0.
        difficultyTextUI.material = volcanoErupted
            ? difficultyMats[difficultyMats.Length - 1]
            : difficultyMats[Mathf.Clamp(perkCfg.difficulty - 1, 0, difficultyMats.Length - 1)];
        List<string> descList = new List<string>();

        // A non-empty overrideDesc replaces all benefit descriptions with one line.
        PerkCfgData cfg = ClubPerksCfgManager.Inst.GetPerkById(perkItem_.perkId);
        if (cfg != null && !string.IsNullOrEmpty(cfg.overrideDesc))
        {
            descList.Add(cfg.overrideDesc);
        }
        else
        {
            // Benefits with a missing config or an empty desc are skipped, so descList can be
            // shorter than benefitIds.
            foreach (string benefitId in cfg.benefitIds)
            {
                BenefitCfg benefitCfg = BenefitsDBCfg.Inst.GetBenefitCfgById(benefitId);
                if (benefitCfg != null)
                {
                    if (!string.IsNullOrEmpty(benefitCfg.desc))
                    {
                        descList.Add(benefitCfg.GetDescription());
                    }
                }
            }
        }

        int descGosCount = descriptionTextUIs != null ? descriptionTextUIs.Length : 0;
        int descListCount = descList.Count;
        // Shows only as many lines as there are both text slots and descriptions, e.g. 3 slots and
        // 5 descriptions show 3, while 3 slots and 1 description show 1 and hide 2.
        int max = Mathf.Min(descGosCount, descListCount);
        int i = 0;
        for (i = 0; i < max; i++)
        {
            descriptionGOs[i].SetActive(true);
            InlinePicText.DrawLocalizedText(descriptionTextUIs[i], descList[i]);
            if (volcanoErupted)
            {
                descriptionTextUIs[i].material = grayTextMat;
            }
            else
            {
                descriptionTextUIs[i].material = whiteTextMat;
            }
        }

        // i carries on from where the first loop stopped, hiding the unused slots. descriptionGOs
        // must have at least as many entries as descriptionTextUIs.
        for (; i < descGosCount; i++)
        {
            descriptionGOs[i].SetActive(false);
        }

        helpingNumTextUI.text = helpNum.ToString();
        // A complete perk shows the chest and hides the help controls; if the gift box id is not
        // found, the chest keeps its old sprite.
        bool isComplete = perkItem_.IsComplete;
        activeGO.SetActive(isComplete);
        if (isComplete)
        {
            GiftBoxCfg cfg2 = GiftBoxDBCfg.Inst.GetGiftBoxById(perkCfg.giftboxId);
            if (cfg2 != null) treasureChestImg.sprite = GiftBoxRewardData.Inst.GetGiftboxImage(cfg2.giftboxType);
        }

        // The inactive overlay shows only for incomplete perks after an eruption, while the lock
        // shows after any eruption.
        inactiveGO.SetActive(!isComplete && volcanoErupted);
        inactiveLockGO.SetActive(volcanoErupted);
        helpGO.SetActive(!isComplete);
        helpButtonGO.SetActive(!helping && !volcanoErupted);
        helpingGO.SetActive(helping && !volcanoErupted);
        helpIconImgUI.sprite = volcanoErupted ? inactiveHelpIconSpriteUI : defaultHelpIconSpriteUI;
        if (volcanoErupted)
        {
            panelRightImgUI.color = panelLeftImgUI.color = inactiveBgColor;
            numeralImgUI.color = PerkNumeralData.Inst.inactiveNumColor;
        }
        else
        {
            // The right panel lights up when the player is helping or the perk is complete; the
            // left panel and numeral change only on completion.
            panelRightImgUI.color = !helping && !isComplete ? defaultBgColor : activeBgColor;
            panelLeftImgUI.color = !isComplete ? defaultBgColor : activeBgColor;
            numeralImgUI.color = !isComplete
                ? PerkNumeralData.Inst.defaultNumColor
                : PerkNumeralData.Inst.activeNumColor;
        }

        // Fetched again on each Setup; if progressGO has no such child, the meter step is skipped.
        perkMeterUIController = progressGO.FastGetComponentInChildren<PerkMeterUIController>();
        if (perkMeterUIController != null)
            perkMeterUIController.Setup(perkItem_.ProgressInPercentage, volcanoErupted, perkCfg, needAnimation,
                index_);
    }

    public CoroutineHandle HelpButtonClicked()
    {
        return ClubPerkIslandUIController.Inst.OnHelpPerkButtonClicked(perk.perkId);
    }

    /// <summary>
    /// Maps 1 to 4 to their own labels; any other value, including 0 or negatives, falls back to
    /// the level 5 label.
    /// </summary>
    private string ConvertNumToDifficulty(int difficulty)
    {
        if (difficulty == 1)
        {
            return ClubsText.PERK_DIFFICULTY_LEVEL_1;
        }

        if (difficulty == 2)
        {
            return ClubsText.PERK_DIFFICULTY_LEVEL_2;
        }

        if (difficulty == 3)
        {
            return ClubsText.PERK_DIFFICULTY_LEVEL_3;
        }

        if (difficulty == 4)
        {
            return ClubsText.PERK_DIFFICULTY_LEVEL_4;
        }

        return ClubsText.PERK_DIFFICULTY_LEVEL_5;
    }
}
