/*
 * Shows the player's entry-ticket count and the count left after spending one, as a HUD overlay.
 * The first instance is kept in a static field until destroyed. Show(Transform) parents and places
 * it before the inherited Show, whose start hook fills the texts from StoreInventory.
 */
using System.Collections;
using Ixviro.V1_1;
using UnityEngine;

using UnityEngine.UI;

public class FreeTicketUIController : UIBaseController {
    public static FreeTicketUIController Inst;

    public UnityEngine.UI.Text freeTicketNumTextUI;
    public UnityEngine.UI.Text freeTicketNumTextUI2;
    public UnityEngine.UI.Text afterFreeTicketNumTextUI;
    public UnityEngine.UI.Text afterFreeTicketNumTextUI2;

    /// <summary>
    /// A second instance logs an error and destroys only this component, not its GameObject.
    /// </summary>
    private void Awake() {
        if (Inst == null) {
            Inst = this;
        }
        else {
            TPL.Error("Duplicated Free ticket UI controller");
            Destroy(this);
        }
    }

    void OnDestroy() {
        if (Inst == this) {
            Inst = null;
        }
    }

    void Start()
    {
        gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    /// <summary>
    /// With zero or fewer tickets the overlay hides itself on enable.
    /// </summary>
    void OnEnable() {
        if (StoreInventory.Inst.entryTicketCount.Data <= 0) {
            Hide();
        }
    }

    public void Show(Transform tran) {
        gameObject.transform.SetParent(tran);
        RectTransform rectTran = GetComponent<RectTransform>();
        rectTran.anchoredPosition3D = new Vector3(-50, 248, 1000);
        Show();
    }

    protected override void OnDidStartShow() {
        base.OnDidStartShow();
        int ticketCount = StoreInventory.Inst.entryTicketCount.Data;
        freeTicketNumTextUI.text = ticketCount.ToString();
        freeTicketNumTextUI2.text = ticketCount.ToString();
        
        // Clamped at zero: 3 tickets show 2, and 0 tickets show 0 rather than -1.
        afterFreeTicketNumTextUI.text = Mathf.Max(0, ticketCount - 1).ToString();
        afterFreeTicketNumTextUI2.text = Mathf.Max(0, ticketCount - 1).ToString();
    }

    public void Flip()
    {
        PanelAnimator.Play("perksFreePlay_flip", 1);
    }

    /// <summary>
    /// Hides at once with no animation, deactivating the panel between the start and finish hooks.
    /// </summary>
    protected override IEnumerator DoHide() {
        OnDidStartHide();
        panel.gameObject.SetActive(false);
        OnDidFinishHide();
        yield break;
    }

}//end controller
