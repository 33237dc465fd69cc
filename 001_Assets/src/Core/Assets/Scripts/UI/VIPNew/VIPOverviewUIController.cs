using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Ixviro.V1_1;

/// <summary>
/// Controller used to control the main VIP Overview
/// </summary>
public class VIPOverviewUIController : UIBaseController {
    // Singleton
    public static VIPOverviewUIController Inst;

    //Reference to VIPPerksController
    public VIPOverviewController overviewController;
    public RectTransform content;
    public ScrollRect rect;
    public Canvas canvas;

	public float speed = 1.2f;
    
	public static void LoadAndCall(Delegates.Action<VIPOverviewUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<VIPOverviewUIController>(
            () => { return Inst != null; },
            () => { action(Inst); },
            callOnFailure,
            activityIndicator);
    }
		        
	void Awake() {
        if (Inst == null) {
			Inst = this;
		} else {
			Destroy(this);
		}
        gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
    }
	
	void OnDestroy() {
		if (Inst == this) {
			Inst = null;
		}
	}

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        if(VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing())
        {
            // Stops VIPMainUIController from initializing the main UI again (since it's just showing Overview)
            VIPMainUIController.HideVIPMainCfg.initializeMainGame = false;
            VIPMainUIController.Inst.Hide();
        }

        // Send Tripeaks analytics for UI screen showing
        TripeaksAnalyticsV2.SendUIEvent("vip", "overview_show");
        HardwareEventsUtils.PauseBackBtn();
    }

    protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();

        ProcessVIPOverviewBenefits();

        UpdateMgr.InstGuaranteed.StartSequence(gameObject, CenteringBenefitsSeq(), SequenceType.Normal);

        HardwareEventsUtils.ResumeBackBtn();
        HardwareEventsUtils.RegisterBackBtnEvent(typeof(VIPOverviewUIController).Name, OnExitClick);
    }

    IEnumerator CenteringBenefitsSeq()
    {
        int level = VIPSyncNamespace.Inst.GetVIPLevel();
        int targetIndex = Mathf.Max(0,level - 1);

        yield return 0.5f;

        if(targetIndex < content.childCount)
        {
            var target = content.GetChild(targetIndex);

            float curPos = GetCurrentNormalizedScreenPos(target);
            if(curPos > 0 && curPos < 0.5f)
            {
                yield break;
            }

            float targetPos = (target.GetComponent<RectTransform>().anchoredPosition.x - rect.GetComponent<RectTransform>().rect.width / 2) / (content.rect.width - rect.GetComponent<RectTransform>().rect.width);

            float step = 0;
            float x = 1;
            while (Mathf.Abs(step - 1) > 0.01f && step < 1)
            {
                x++;
                float pos = Mathf.Lerp(0.0f, targetPos, step);
                rect.horizontalNormalizedPosition = pos;
                step += (1 / x * speed);
                yield return null;
            }

            rect.horizontalNormalizedPosition = targetPos;
        }
    }

    float GetCurrentNormalizedScreenPos(Transform target)
    {
        return RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, target.position).x / canvas.worldCamera.pixelWidth;
    }

    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();
    }

    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();

        HardwareEventsUtils.UnregisterBackBtnEvent(typeof(VIPOverviewUIController).Name, OnExitClick);
    }

	/// <summary>
    /// Go back to main when done.
    /// </summary>
	public void OnExitClick() {
		// Start the HideSequence coroutine to set the proper hide sequence order, as changing VIPMainUIController Gameobject's
		// active state will end up making this script dis-parented and not able to call it's code in proper order (acitve
		// gameobject will show first before it executes other code it's involved in.
		UpdateMgr.Inst.StartSequence(HideSequence());
	}

	/// <summary>
	/// Coroutine used to execute code in OnExitClick in the proper sequence.
	/// </summary>
	IEnumerator HideSequence()
	{
        // Load up VIPMainUIController, so it's ready to show when this screen is exiting.
        if (VIPMainUIController.Inst == null)
        {
            VIPMainUIController.LoadAndCall(inst => { }, true);
        }

        while (VIPMainUIController.Inst == null)
        {
            yield return null;
        }

        Raltero.Api.RalteroApplication.Instance.PlatformProvider.StartActivity();

        VIPMainUIController.Inst.showCfg.withAnimation = false;
        VIPMainUIController.Inst.showCfg.showAnimName = "Idle";

        yield return VIPMainUIController.Inst.WaitShow();

        yield return new WaitForSeconds(1.25f);

        Raltero.Api.RalteroApplication.Instance.PlatformProvider.StopActivity();

        Hide();

        // Play Kahuna animation state depending whether VIP has expired or not
        if(VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing())
        {
            if(VIPMainController.Inst.HasVIPTimerExpired())
                VIPMainUIController.Inst.PlayKahunaExit();
            else
                VIPMainUIController.Inst.PlayKahunaIdle();
        }
	}

    /// <summary>
    /// Whether the panel is showing
    /// </summary>
    public bool IsShowing()
    {
        return this.panel != null && this.panel.activeSelf;
    }

    /// <summary>
    /// Actually does the VIP Benefits, etc. setup.
    /// </summary>
    void ProcessVIPOverviewBenefits()
    {
        if(overviewController != null && VIPMainController.Inst != null)
        {
            // Show Overview Info.
            VIPMainController.Inst.SetupOverviewBenefits(overviewController);
        }

        overviewController.CreateFAQListItems();
    }

    /// <summary>
    /// Show the Learn More dialog
    /// </summary>
    public void OnLearnMore()
    {
        GenericDialog.Inst.Alert(
            "KAHUNA VIP",
            "vip_tip_02",
            "OK",
            () => {},
            DialogType.ALERT,
            null,
            1f);
    }
}
