/*
 * Drives the HUD starter pack button. Its title switches to the second key when the config's
 * NeedChangeTitle is true, and a click opens the starter pack dialog with HUD as the show context.
 * Each heartbeat either hides the button or updates its timer text with the countdown to the
 * stored end time.
 */
using System;
using UnityEngine;
using Ixviro.V1_1;

public class StarterPackButtonController : UIBaseController
{
    /// <summary>
    /// Single instance set in Awake and cleared in OnDestroy only if it still points to this
    /// object.
    /// </summary>
    public static StarterPackButtonController Inst;

    public GameObject starterPackButton;
    public Animator bannerAnimator;
    public Heartbeat heartbeat;
    public UnityEngine.UI.Text timerTextUI;
    public UnityEngine.UI.Text bannerTextUI;
    public UnityEngine.UI.Text buttonTextUI;
    private string buttonTitleKey = "starter_pack_button_title";
    private string buttonTitleKey2 = "boost_pack_button_title";

    void Awake()
    {
        if (Inst == null)
            Inst = this;
        else
        {
            Debug.LogError("Multiple instance of StarterPackButtonController ...");
            Destroy(this.gameObject);
        }
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        string text = Text.Inst.TranslateIfContains(!TripeaksGlobals.Inst.starterPackCfg.NeedChangeTitle ? buttonTitleKey : buttonTitleKey2);
        this.bannerTextUI.text = text;
        this.buttonTextUI.text = text;

        StarterPackCfg.Period period = TripeaksGlobals.Inst.starterPackCfg.CurrentPeriod;
        // Outside the Triggering period there is no countdown, so the banner text is shown, the
        // timer is hidden and the banner animation is stopped.
        if (period == StarterPackCfg.Period.BeforeReTrigger || period == StarterPackCfg.Period.ReTriggering ||
            period == StarterPackCfg.Period.BeforeTrigger)
        {
            this.bannerTextUI.gameObject.SetActive(true);
            this.timerTextUI.gameObject.SetActive(false);
            this.bannerAnimator.enabled = false;
        }
    }

    public void OnClick()
    {
        StarterPackController.Inst.showCfg.showContext = AnalyticsConstants.ShowStoreReason.HUD;
        StarterPackController.Inst.Show();
    }

    /// <summary>
    /// Hides the button once the pack is purchased or while a game is being played. During
    /// retrigger, or when the stored end time is missing or cannot be parsed, the timer shows the
    /// title text instead of a countdown.
    /// </summary>
    public void OnHeartbeat()
    {
        StarterPackInventory inventory = StarterPackInventory.Inst;
        if (inventory.purchased.Enabled)
        {
            Hide();
            return;
        }

        TriPeaks tp = TriPeaks.Inst;
        if (tp.IsPlayingGame)
        {
            Hide();
            return;
        }

        string text = Text.Inst.TranslateIfContains(!TripeaksGlobals.Inst.starterPackCfg.NeedChangeTitle ? buttonTitleKey : buttonTitleKey2);
        
        DateTime endTime = DateTime.MinValue;
        //retrigger time
        if (inventory.retriggerd.Enabled)
        {
            this.timerTextUI.text = text;
            return;
        }
        //first trigger time
        else
        {
            var endTimeString = inventory.endTimeString.Data;
            {
                if (endTimeString == null)
                {
                    this.timerTextUI.text = text;
                    return;
                }

                // The parser is asked to return DateTime.MinValue as its default, and that value
                // is treated as no usable end time.
                endTime = TimeUtils.GetDateTimeFromString(endTimeString, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
                if (endTime == DateTime.MinValue)
                {
                    this.timerTextUI.text = text;
                    return;
                }
            }
        }

        // For example, an end time 90 minutes away shows GetTimeString of 1:30:00. Zero or
        // negative time left hides the button.
        TimeSpan timeLeft = endTime - CurrentTime.Now();
        if (timeLeft.Ticks > 0)
        {
            this.timerTextUI.text = TimeUtils.GetTimeString(timeLeft);
        }
        else
        {
            Hide();
        }
    }
}
