/*
 * Places a small wild offer or counter next to a card. Show reparents this object under the card's
 * parent, puts it just below the card, refreshes the sale-or-count display from StoreInventory and
 * turns the panel on. Hide only turns the panel off. Inst holds the first live instance, and any
 * later duplicate destroys its own GameObject.
 */
using UnityEngine;
using Ixviro.V1_1;
using UnityEngine.UI;
using Raltero.Api;

/// <summary>
/// Controls the In-game Wild button as card nearby
/// </summary>
public class InGameWildHudController : MonoBehaviour
{
    public static InGameWildHudController Inst;

    public GameObject panel;

    public UnityEngine.UI.Text wildCountTextUI;
    public UnityEngine.UI.Text priceTextUI;

    public GameObject priceObj;
    public GameObject counterObj;
    public GameObject saleBannerObj;

    void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of InGameWildHudController ...");
            Destroy(gameObject);
            return;
        }
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public void Refresh()
    {
        int wildCount = StoreInventory.Inst.wildCount.Data;
        if (wildCount == 0) 
        {
            saleBannerObj.SetActive(true);
            priceObj.SetActive(true);
            counterObj.SetActive(false);
        }
        else
        {
            saleBannerObj.SetActive(false);
            priceObj.SetActive(false);
            counterObj.SetActive(true);

            wildCountTextUI.text = wildCount.ToString();
        }
    }

    public void Show(Card card_)
    {
        panel.SetActive(true);
        // Using the card's parent means the offset below is measured in the card's own local
        // space; the position carried over by the reparent is overwritten on the next line.
        this.transform.parent = card_.transform.parent;
        // The HUD sits 0.3 below the card and shifted -0.05 on z, at a fixed 0.34 scale.
        this.transform.localPosition = card_.transform.localPosition + new Vector3(0f,-0.3f,-0.05f);
        this.transform.localRotation = Quaternion.identity;
        this.transform.localScale = new Vector3(0.34f,0.34f,1f);

        Refresh();
    }

    public void Hide()
    {
        // The transform stays under the last card's parent until the next Show moves it.
        panel.SetActive(false);
    }

    public void UpdatePrice(string price_)
    {
        priceTextUI.text = price_;
    }
}
