using System;
using System.Collections;
using UnityEngine;

public class StarterPackPanel : MonoBehaviour
{
    public UnityEngine.UI.Text priceTextUI;
    public UnityEngine.UI.Text coinsTextUI;
    public UnityEngine.UI.Text wildsTextUI;
    public UnityEngine.UI.Text bannerTextUI;
    public UnityEngine.UI.Text timerTextUI;
    public Texture2D purchaseTexture;

    private bool isShowing;

    public void Refresh()
    {
        StarterPackCfg cfg = TripeaksGlobals.Inst.starterPackCfg;
        bool retriggered = StarterPackInventory.Inst.retriggerd.Enabled;
        this.coinsTextUI.text = string.Format("{0:n0}", retriggered ? cfg.packageCoinReTriggeringBalance : cfg.packageCoinBalance);
        this.wildsTextUI.text = (retriggered ? cfg.packageWildReTriggeringCount : cfg.packageWildCount).ToString();
        this.bannerTextUI.text = Text.Inst.TranslateIfContains(retriggered ? cfg.packageBannerRetriggerString : cfg.packageBannerString);
    }

    public void OnEnterShow()
    {
        isShowing = true;
        UpdateMgr.Inst.StartSequence(gameObject, DoUpdateTimer());
    }

    public void OnEnterHide()
    {
        isShowing = false;
    }

    private IEnumerator DoUpdateTimer()
    {
        while (isShowing)
        {
            DateTime endTime = StarterPackInventory.Inst.EndTime;
            TimeSpan timeLeft = endTime - CurrentTime.Now();
            this.timerTextUI.gameObject.SetActive(timeLeft.Ticks > 0);
            if (timeLeft.Ticks > 0)
            {
                this.timerTextUI.text = TimeUtils.GetTimeString(timeLeft);
            }
            yield return 1.0f;
        }
    }
}
