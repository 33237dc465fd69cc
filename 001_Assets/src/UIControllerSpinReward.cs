/*
 * Shows the spin prize amount in a panel for five seconds with a win sound; SpinMiniGame waits on
 * ShowSpinReward before its end sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class UIControllerSpinReward : MonoBehaviour
{
    public static UIControllerSpinReward Inst;

    public GameObject spinRewardPanel;
    public UnityEngine.UI.Text spinRewardText;

    void Awake()
    {
        if (Inst == null)
        {
            DontDestroyOnLoad(gameObject);
            Inst = this;
        }
    }
    void onDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public IEnumerator ShowSpinReward(int i)
    {
        // The #,# format adds culture group separators, so 12500 shows as 12,500 where commas are
        // used, and it renders 0 as an empty string.
        spinRewardText.text = string.Format("{0:#,#}", i);

        spinRewardPanel.SetActive(true);
        Audiobox.Inst.DoPlaySFX("sfx_bigWin");

        yield return new WaitForSeconds(5f);

        spinRewardPanel.SetActive(false);
    }
}
