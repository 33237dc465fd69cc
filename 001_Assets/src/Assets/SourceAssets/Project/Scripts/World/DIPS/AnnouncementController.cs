/*
 * A singleton component that shows announcement popups through the popout dialog manager.
 * ShowAnnouncementById looks up the config, picks the panel template by templateId and initializes
 * it. It then queues DoShow, which waits for initialization, activates and animates the panel,
 * logs a campaign impression and sets up the back button. The dialog stays open until the panel
 * object goes inactive. Hide undoes the back-button setup and clears the panel references, and the
 * call-to-action button either buys an offer, evaluates a command or opens the coins dialog.
 */
using Raltero.Api;
using Raltero.Utils;
using System.Collections;
using UnityEngine;

public class AnnouncementController : MonoBehaviour, Ixviro.V1_1.IPopoutDialogController
{
	/// <summary>
	/// Pairs a templateId value from AnnouncementCfg with the panel that renders it; serialized so
	/// the array can be filled in on the component.
	/// </summary>
	[System.Serializable]
	public class AnnouncementTemplate
	{
		public string templateId;
		public AnnouncementPanel announcementTemplate;
	}

	public AnnouncementController.AnnouncementTemplate[] announcementTemplates;

	private GameObject announcementPanelObj;

	// singleton instance
	public static AnnouncementController Inst;
	private AnnouncementPanel panel;
	private DIPSCampaignInstanceData dipsCampaign;
	private bool isPauseBackButton;
	private bool isClickedExit;
	private int pauseCounter;

	/// <summary>
	/// The !this check uses Unity's destroyed-object comparison, so a destroyed controller reports
	/// not showing instead of reading its fields.
	/// </summary>
	bool Ixviro.V1_1.IPopoutDialogController.IsShowing
	{
		get
		{
			if (!this)
				return false;
			return IsShowing();
		}
	}


	/// <summary>
	/// Keeps the first instance as Inst; any later instance logs an error and destroys its own game
	/// object.
	/// </summary>
	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			TPL.Error("Multiple instance of announcement controller ...", TPL.Topic.ANNOUNCEMENT);
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		// Clears Inst only when it still points here, so destroying a duplicate does not unset the
		// live instance.
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Returns false without queuing anything when the config, the template or panel initialization
	/// fails. On success the show coroutine is only queued, so true means queued. dipsCampaign is
	/// optional and enables the impression and click analytics.
	/// </summary>
	public bool ShowAnnouncementById(string id, DIPSCampaignInstanceData dipsCampaign = null)
	{
		var cfg = AnnouncementCfgCollection.Inst.GetAnnouncementCfgById(id);
		if (cfg == null)
		{
			TPL.Warn("no announcement cfg found by id: " + id, TPL.Topic.ANNOUNCEMENT);
			return false;
		}
		panel = GetPanel(cfg.templateId);
		if (panel == null)
		{
			TPL.Warn("no announcement template found by id: " + cfg.templateId, TPL.Topic.ANNOUNCEMENT);
			return false;
		}

		announcementPanelObj = panel.gameObject;
		if (!panel.InitializePanel(cfg, dipsCampaign))
		{
			TPL.Warn("failed to initialize announcement " + cfg.id, TPL.Topic.ANNOUNCEMENT);
			return false;
		}

		// Both fields are set before the dialog starts because DoShow and the click handlers read
		// them.
		isClickedExit = false;
		this.dipsCampaign = dipsCampaign;
		PopoutDialogMgr.Inst.StartDialog(DoShow(cfg), SequenceType.RealTime, true, Ixviro.V1_1.DialogType.DIALOG, this);

		TripeaksAnalyticsV2.SendUIEvent("announcement", "show", cfg.id);
		return true;
	}

	private AnnouncementPanel GetPanel(string templateId)
	{
		// A null or empty templateId selects the template registered as DEFAULT; if nothing
		// matches, the result is null.
		if (string.IsNullOrEmpty(templateId))
		{
			templateId = "DEFAULT";
		}
		foreach(AnnouncementController.AnnouncementTemplate t in this.announcementTemplates)
		{
			if (t.templateId == templateId)
			{
				return t.announcementTemplate;
			}
		}
		return null;
	}

	private IEnumerator DoShow(AnnouncementCfg cfg)
	{
		// InitializePanel sets this flag only at its very end.
		while (panel && !panel.isInitializationDone)
			yield return null;

		panel.SetActive(true);

		var animator = panel.GetComponent<Animator>();
		if (animator)
		{
			// The state is show or show_noCoins, as chosen by the panel. It is started only if
			// layer 0 is not already in it, so a running animation is not restarted.
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName(panel.animState))
			{
				animator.Play(panel.animState);
			}
		}

		panel.OnEnterShow();

		if (dipsCampaign != null)
		{
			var campaignCfg = dipsCampaign.GetCampaignData();
			// Missing campaign data is reported as unknown rather than skipping the event.
			string campaignGroup = campaignCfg != null ? campaignCfg.campaignGroup : "unknown";
			string goal = campaignCfg != null ? campaignCfg.goal : "unknown";
			TripeaksAnalyticsV2.SendDIPSEvent("Impression", dipsCampaign.campaignId.Data, campaignGroup, goal, dipsCampaign.campaignInstanceId.Data, null, null, 0, 0);
		}

		// With the exit button hidden, the back button is paused so it cannot close the popup.
		// isPauseBackButton tells Hide which of the two setups to undo.
		if (cfg != null && cfg.isHideExitButton)
		{
			HardwareEventsUtils.PauseBackBtn();
			isPauseBackButton = true;
		}
		else
		{
			HardwareEventsUtils.RegisterBackBtnEvent("Announcement",
				   new RalteroApplication.HardwareBackPressedHandler(Hide));
		}

		// Hide sets announcementPanelObj to null, which also ends this wait.
		while (announcementPanelObj && announcementPanelObj.activeInHierarchy)
			yield return null;
	}

	public bool IsShowing()
	{
		// Checks activeSelf, whereas DoShow waits on activeInHierarchy.
		return announcementPanelObj != null && announcementPanelObj.activeSelf;
	}

	public void Hide()
	{
		if (isPauseBackButton)
		{
			isPauseBackButton = false;
			HardwareEventsUtils.ResumeBackBtn();
		}
		else
		{
			HardwareEventsUtils.UnregisterBackBtnEvent("Announcement", new RalteroApplication.HardwareBackPressedHandler(Hide));
		}

		if (panel != null)
		{
			Animator animat = panel.GetComponent<Animator>();
			if (animat != null)
			{
				animat.SetTrigger("show");
			}
		}
		// Clearing these ends the DoShow loop and makes IsShowing return false.
		announcementPanelObj = null;
		panel = null;

	}

	public void HideDialog()
	{
		Hide();
	}

	public void OnClickExit()
	{
		// Sends the close event once per show; ShowAnnouncementById resets the flag.
		if(!isClickedExit)
		{
			if(panel != null && panel.cfg!=null)
				TripeaksAnalyticsV2.SendUIEvent("announcement", "close", panel.cfg.id);
		}
		isClickedExit = true;
	}

	public bool IsExitClicked
	{
		get
		{
			return isClickedExit;
		}
	}

	public void CallForActionButtonClicked()
	{
		if (panel != null)
		{
			AnnouncementCfg cfg = panel.cfg;
			if (cfg != null)
			{
				TripeaksAnalyticsV2.SendUIEvent("announcement", "enter", cfg.id);

				// Order of precedence: a special-offer group comes before btnCommand, which comes
				// before the coins dialog. Only the last two call Hide here.
				if (!string.IsNullOrEmpty(cfg.specialOfferGroupId))
				{
					// do purchase
					UpdateMgr.Inst.StartSequence(DoPurchase(), SequenceType.Normal, /*pausable*/ true);
				}
				else if (!string.IsNullOrEmpty(cfg.btnCommand))
				{
					Ixviro.V1_1.ReflectionUtil.Eval(cfg.btnCommand, null, null);
					Hide();
				}
				else
				{
					PopoutDialogMgr.Inst.StartDialog(CoinsPurchaseUI.Inst.DoShow(), SequenceType.RealTime, true, Ixviro.V1_1.DialogType.DIALOG, this);
					Hide();
				}
			}
		}
	}

	private IEnumerator DoPurchase()
	{
		// The in-progress flag lives on ThreeOffersPopupPurchase.Inst; if it is already set, no
		// second purchase is started.
		if (ThreeOffersPopupPurchase.Inst.purchaseInProgress)
		{
			yield break;
		}
		ThreeOffersPopupPurchase.Inst.purchaseInProgress = true;
		// This reads panel.cfg, so panel must still be set when the coroutine runs.
		AnnouncementCfg cfg = panel.cfg;
		SpecialOfferProductGroup group = SpecialOfferProductGroups.Inst.GetProductGroupById(cfg.specialOfferGroupId);

		if (dipsCampaign != null)
		{
			var campaignCfg = dipsCampaign.GetCampaignData();
			string campaignGroup = campaignCfg != null ? campaignCfg.campaignGroup : "UNKNOWN";
			string goal = campaignCfg != null ? campaignCfg.goal : "UNKNOWN";
			TripeaksAnalyticsV2.SendDIPSEvent("Clicked", dipsCampaign.campaignId.Data, campaignGroup, goal, dipsCampaign.campaignInstanceId.Data, null, /*dipsOfferItem=*/cfg.specialOfferGroupId, 0, 0);
		}

		bool confirmed = false, canceled = false;
		string productId = group.productId;
		RalteroApplication.Instance.PurchaseBoost(productId, "specialoffer",
			TriPeaksUpsellWildDialog.Inst.purchaseImage,
			delegate (AsyncCallResult<bool> res)
			{
				if ((bool)res)
				{
					confirmed = true;
				}
				else
				{
					canceled = true;
				}
			});

		// Polls every frame until the callback reports either outcome; the callback reads the
		// outcome by casting the AsyncCallResult to bool.
		while(!confirmed && !canceled)
		{
			yield return null;
		}

		// On cancel, the flag is cleared and a PAYMENT_CANCEL trigger is raised with the offer
		// group id; on confirm, nothing more happens here.
		if (canceled)
		{
			ThreeOffersPopupPurchase.Inst.purchaseInProgress = false;
			DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, cfg.specialOfferGroupId);
		}
	}

	public void PauseAnnouncements()
	{
		pauseCounter++;
	}

	public void UnpauseAnnouncements()
	{
		pauseCounter--;
	}
}
