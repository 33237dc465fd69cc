/*
 * Modal dialog presenting the starter pack offer. Each show sends an analytics event tagged with
 * the current period and updates the persisted countdown state in StarterPackInventory: the first
 * countdown starts on the first display, and the retrigger is marked once that countdown expires.
 * While the dialog is up, game timers are stopped, and each hide or interrupted show restarts
 * them. Closing it can bring back the HUD button from StarterPackButtonController.
 */
using System;
using Ixviro.V1_1;

public class StarterPackController : UIBaseModalDialogController
{
    public static StarterPackController Inst;

    public StarterPackPanel starterPackPanel;
    /// <summary>
    /// Blocks a second purchase tap. It is cleared each time the object is enabled.
    /// </summary>
    public bool purchaseTapped;

    void Awake()
    {
        if (Inst != null)
        {
            UnityEngine.Debug.LogError("Multiple instance of StarterPackController ...");
            Destroy(this.gameObject);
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

    private void OnEnable()
    {
        purchaseTapped = false;
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        string tabState = null;
        // Maps each period to an analytics status: BeforeTrigger is activate, Triggering is
        // countdown, BeforeReTrigger is reactivate, and ReTriggering is after countdown.
        StarterPackCfg.Period period = TripeaksGlobals.Inst.starterPackCfg.CurrentPeriod;
        if (period == StarterPackCfg.Period.BeforeTrigger)
        {
            tabState = AnalyticsConstants.StarterPack.STATUS_ACTIVATE;
        }
        else if (period == StarterPackCfg.Period.Triggering)
        {
            tabState = AnalyticsConstants.StarterPack.STATUS_COUNTDOWN;
        }
        else if (period == StarterPackCfg.Period.BeforeReTrigger)
        {
            tabState = AnalyticsConstants.StarterPack.STATUS_REACTIVATE;
        }
        else
        {
            tabState = AnalyticsConstants.StarterPack.STATUS_AFTER_COUNTDOWN;
        }

        TripeaksAnalyticsV2.SendUIEvent(AnalyticsConstants.UIEvent.STARTER_PACK,
            AnalyticsConstants.UIEvent.DIALOG_SHOW,
            tabState,
            this.showCfg.showContext,
            string.Empty,
            (int) Ixviro.V1_1.RalteroUserInfo.DaysSinceInstall());

        StarterPackInventory inventory = StarterPackInventory.Inst;
        // The first display starts the countdown. It sets the displayed flag and stores now plus
        // durationInSeconds as the end time, which by default is 48 hours from now, and then
        // flushes so the state persists.
        if (!inventory.displayed.Enabled)
        {
            inventory.displayed.Enabled = true;
            DateTime now = CurrentTime.Now();
            DateTime endTime = now.AddSeconds(TripeaksGlobals.Inst.starterPackCfg.durationInSeconds);
            inventory.endTimeString.Data = endTime.ToString();
            inventory.Flush();
        }
        else
        {
            var endTimeString = inventory.endTimeString.Data;
            // Already displayed but with no end time stored: a fresh countdown starts from now so
            // the parse below has a value.
            if (endTimeString == null)
            {
                inventory.endTimeString.Data = CurrentTime.Now().AddSeconds(TripeaksGlobals.Inst.starterPackCfg.durationInSeconds).ToString();
                endTimeString = inventory.endTimeString.Data;
                inventory.Flush();

            }
            DateTime endTime = TimeUtils.GetDateTimeFromString(endTimeString, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
            // arrived at time to trigger reTriggering
            if ((endTime - CurrentTime.Now()).Ticks < 0 &&
                !inventory.retriggerd.Enabled &&
                inventory.retriggerTimeString.Data == null)
            {
                inventory.retriggerd.Enabled = true;
                inventory.retriggerTimeString.Data = CurrentTime.Now().ToString();
                inventory.Flush();
            }
        }

        starterPackPanel.Refresh();
        starterPackPanel.OnEnterShow();
        if (!string.IsNullOrEmpty(StarterPackPurchase.price))
        {
            SetPrice(StarterPackPurchase.price);
        }

        // Timers stay stopped while the dialog is up. An interrupted show or the start of a hide
        // restarts them, and an interrupted hide stops them again because the dialog stays open.
        TriPeaks.Inst.StopTimers();
    }

    protected override void OnInterruptShow()
    {
        base.OnInterruptShow();

        TriPeaks.Inst.StartTimers();
    }

    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();

        TriPeaks.Inst.StartTimers();
        TriPeaks.Inst.OnDismissTokenStore();
        starterPackPanel.OnEnterHide();
    }

    protected override void OnInterruptHide()
    {
        base.OnInterruptHide();

        TriPeaks.Inst.StopTimers();
    }

    public void SetPrice(string price_)
    {
        // "N/A" is shown as "Loading"; any other price string is displayed unchanged.
        if (price_ == "N/A")
        {
            price_ = "Loading";
        }

        this.starterPackPanel.priceTextUI.text = price_;
    }

    /// <summary>
    /// False once the panel is missing or inactive, and also as soon as the exit animation is
    /// playing, so dismissal counts from the start of the hide animation.
    /// </summary>
    public bool IsVisible
    {
        get
        {
            if (panel == null || panel.activeSelf == false)
                return false;

            if (PanelAnimator.GetCurrentAnimatorStateInfo(0).IsName(showCfg.exitAnimName))
                return false;

            return true;
        }
    }


    public CoroutineHandle WaitShowUntilDismiss()
    {
        return UpdateMgr.Inst.StartSequence(DoWaitShowUntilDismiss());
    }

    /// <summary>
    /// Completes after the show finishes and the dialog is then no longer visible, polling once per
    /// frame.
    /// </summary>
    private System.Collections.IEnumerator DoWaitShowUntilDismiss()
    {
        yield return WaitShow();
        while (IsVisible)
            yield return null;
    }

    public static CoroutineHandle LoadAndShowAndWaitUntilDismiss(string showContext)
    {
        return UpdateMgr.Inst.StartSequence(DoWaitShowUntilDismiss(showContext));
    }

    /// <summary>
    /// Instantiates the dialog with an activity indicator if needed. If there is still no instance
    /// afterwards, it ends without showing anything.
    /// </summary>
    static System.Collections.IEnumerator DoWaitShowUntilDismiss(string showContext)
    {
        if (!Inst)
        {
            yield return PrefabInstance.DoInstantiateTypeWithActivityIndicator<StarterPackController>();
        }

        if ((bool)Inst)
        {
            Inst.showCfg.showContext = showContext;
            yield return Inst.WaitShowUntilDismiss();
        }
    }

    public void OnPurchaseButtonClick()
    {
        if (purchaseTapped)
            return;

        purchaseTapped = true;
        StarterPackPurchase.Inst.BuyStarterPack();
    }

    public void OnCloseButtonClick()
    {
        UpdateMgr.Inst.StartSequence(DoCloseButtonClick());
    }

    /// <summary>
    /// IsVisible is checked again after the hide, so the HUD button is not shown when the dialog
    /// has been reopened in the meantime, or when the config no longer allows it.
    /// </summary>
    private System.Collections.IEnumerator DoCloseButtonClick()
    {
        yield return WaitHide();
        if (!IsVisible && TripeaksGlobals.Inst.starterPackCfg.ShouldShowStarterButton)
        {
            StarterPackButtonController.Inst.Show();
        }
    }
}
