using UnityEngine;
using Ixviro.V1_1;

/// <summary>
/// The in-game bottom HUD: the undo, more cards, end game, hold card, wild and volcano groups.
/// </summary>
public class HudBottomController : MonoBehaviour
{
    public static HudBottomController Inst;

    public class ButtonGroup : MonoBehaviour
    {
        public BetterButton btn;

        public bool IsShowing
        {
            get { return gameObject.activeSelf; }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void EnableClick()
        {
            if (btn)
            {
                btn.interactable = true;
            }
        }

        public void DisableClick()
        {
            if (btn)
            {
                btn.interactable = false;
            }
        }
    }

    public class UndoGroup : ButtonGroup
    {
        public UndoCostUI undoCostUI;
    }

    public class MoreCardsGroup : ButtonGroup
    {
        public MoreCardsCostUI moreCardsCostUI;
        public UnityEngine.UI.Text moreStockNumCardsText;
    }

    public class VolcanoGroup : ButtonGroup
    {
        public UnityEngine.UI.Text volcanoCountTextUI;

        public void Refresh()
        {
            if (volcanoCountTextUI)
            {
                volcanoCountTextUI.text = StoreInventory.Inst.volcanoCount.Data.ToString();
            }
        }
    }

    public UndoGroup undoGrp;
    public MoreCardsGroup moreCardsGrp;
    public ButtonGroup endGameGrp;
    public HoldCardUIController holdCardGrp;
    public InGameWildButtonController wildGrp;
    public VolcanoGroup volcanoGrp;

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public bool IsShowing
    {
        get { return endGameGrp.IsShowing; }
    }

    public void ShowGameOverGroup()
    {
        endGameGrp.Show();
        endGameGrp.EnableClick();
    }

    public void HideGameOverGroup()
    {
        endGameGrp.Hide();
    }
}
