/*
 * Links each listed view back to this group on Start. A press, direct or through CoolDown, then
 * starts the same cooldown on every non-null view when the time is positive.
 */
using UnityEngine;
using Ixviro.V1_0;
using Delegates;

public class euButtonGroup : MonoBehaviour
{
    public float clickCoolDownTimeInSec;
    public euView[] buttons;

    void Start()
    {
        foreach(euView button in buttons)
        {
            if (button) button.buttonGroup = this;
        }
    }

    public void CoolDown(Dispatcher sender)
    {
        ButtonPressed();
    }

    public void ButtonPressed()
    {
        if(clickCoolDownTimeInSec > 0)
        {
            foreach (euView button in buttons)
            {
                if (button) button.StartCoolDown(clickCoolDownTimeInSec);
            }
        }
    }
}
