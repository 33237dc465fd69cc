using UnityEngine;

public enum ThoughtDataType
{
    Coin
}

// Pops up what the player just got (e.g. "+500" coins) over the HUD.
public class ThoughtDataShower : MonoBehaviour
{
    public static ThoughtDataShower Inst;

    public GameObject coinPopUp;
    public UnityEngine.UI.Text coinPopUpText;

    void Awake()
    {
        Inst = this;
    }

    public void PopUpDataIncrement(ThoughtDataType type, long amount, string fromAmount, bool isNegative)
    {
        if (type == ThoughtDataType.Coin)
        {
            coinPopUpText.text = (isNegative ? "-" : "+") + amount.ToString("N0");
            coinPopUp.SetActive(true);
        }
    }
}
