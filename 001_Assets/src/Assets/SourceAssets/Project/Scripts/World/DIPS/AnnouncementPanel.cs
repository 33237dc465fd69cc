/*
 * Renders one announcement config into a UI panel. InitializePanel stores the config and starts
 * image downloads, but only when the preload count is zero. It then fills the texts, picks the
 * visible parts and the animation state, and starts a price refresh for offer buttons. Finally it
 * runs optional post-init code and sets isInitializationDone, which the controller's show
 * coroutine waits on. Each image is wrapped in a state object that remembers its original sprite
 * and material, so OnDisable can restore them for the next announcement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Raltero.Api;
using Raltero.Utils;
using Ixviro.V1_0;

public class AnnouncementPanel : MonoBehaviour
{
	public UnityEngine.UI.Text bannerTitleText;
	public UnityEngine.UI.Text timerText;
	public UnityEngine.UI.Text contentText;
	public UnityEngine.UI.Text buttonText;

	public GameObject bannerTitleObj;
	public GameObject timerObj;
	public GameObject contentObj;
	public GameObject buttonObj;
	public GameObject tikiObj;
	public GameObject coinObj;
	public GameObject starburstObj;
	public GameObject exitBtnObj;

	public UrlToUIImage btnUrlToImg;
	public UrlToUIImage titleUrlToImg;
	public UrlToUIImage timerUrlToImg;
	public UrlToUIImage bgUrlToImg;

	public AnimationPlayer tikiPlayer;

	public string animState;
	public bool isInitializationDone = false;

	/// <summary>
	/// Records whether input checking was on when the panel opened, so OnEnterHide re-enables it
	/// only in that case.
	/// </summary>
	private bool checkInputEnabled = false;
	private UrlToImgState[] urlToImgStates;
	private UrlToImgState btnUrlToImgState,
					titleUrlToImgState,
					timerUrlToImgState,
					bgUrlToImgState;

	#region private class UrlToImgState

	/// <summary>
	/// Captures one downloadable image's original look; these are built once per panel, from Awake
	/// or InitializeImages.
	/// </summary>
	private class UrlToImgState
	{
		public UrlToUIImage urlToImg;
		public Image image;
		public Sprite origSprite;
		public Material origMaterial;

		public UrlToImgState(UrlToUIImage urlToImg)
		{
			if (urlToImg != null)
			{
				this.urlToImg = urlToImg;
				image = urlToImg.GetComponent<Image>();
				origSprite = image.sprite;
				origMaterial = image.material;
			}
		}

		public void DownloadOrSetDefault(string url)
		{
			if (!string.IsNullOrEmpty(url))
			{
				// Clears the material once the download finishes; SetDefault later restores the
				// original.
				Delegates.Action onDoneDownloading = delegate ()
				{
					image.material = null;
				};
				urlToImg.onDoneDownloading += onDoneDownloading;
				CoroutineHandle delay =  urlToImg.DownloadImage(url);
				// DoCleanup waits for this download and then removes its handler, so handlers from
				// earlier downloads do not pile up on the component.
				UpdateMgr.InstGuaranteed.StartSequence(DoCleanup(delay, onDoneDownloading), SequenceType.Normal);
			}
			else
			{
				SetDefault();
			}
		}

		public void SetDefault()
		{
			if (image)
			{
				image.sprite = origSprite;
				image.material = origMaterial;
			}
			if (urlToImg)
			{
				urlToImg.url = null;
			}
		}

		private IEnumerator DoCleanup(CoroutineHandle downloadCoro, Delegates.Action onDone)
		{
			// Yielding the handle waits for the download to finish; the urlToImg check skips
			// unsubscribing if the component was destroyed.
			yield return downloadCoro;
			if (urlToImg)
				urlToImg.onDoneDownloading -= onDone;
		}
	}
	#endregion

	#region cfg
	private AnnouncementCfg _cfg;

	private string announcementId;
	/// <summary>
	/// The getter re-fetches the config by the stored id when the cached one is null or has an
	/// empty id, and logs an error if that also fails. The setter reads value.id, so it needs a
	/// non-null value.
	/// </summary>
	public AnnouncementCfg cfg
	{
		get
		{
			if (_cfg == null || string.IsNullOrEmpty(_cfg.id))
			{
				_cfg = AnnouncementCfgCollection.Inst.GetAnnouncementCfgById(announcementId);
			}
			if (_cfg == null || string.IsNullOrEmpty(_cfg.id))
			{
				TPL.Error("Announcement cfg should not be null.", TPL.Topic.ANNOUNCEMENT);
			}
			return _cfg;
		}
		private set
		{
			_cfg = value;
			announcementId = _cfg.id;
		}
	}
	#endregion

	#region dips announcement
	private DIPSCampaignInstanceData dipsCampaign = null;
	private SpecialOfferProductGroup specialProductGroup;
	#endregion

	void Start()
	{
		GetComponent<Canvas>().worldCamera = Camera.main;
	}

	void Awake()
	{
		// InitializeImages repeats this null check in case it runs before Awake.
		if (urlToImgStates == null)
			InitUrlToImgStates();
	}

	private void InitUrlToImgStates()
	{
		btnUrlToImgState = new UrlToImgState(btnUrlToImg);
		titleUrlToImgState = new UrlToImgState(titleUrlToImg);
		timerUrlToImgState = new UrlToImgState(timerUrlToImg);
		bgUrlToImgState = new UrlToImgState(bgUrlToImg);

		urlToImgStates = new UrlToImgState[] { btnUrlToImgState,
				titleUrlToImgState, timerUrlToImgState, bgUrlToImgState };
	}

	public bool InitializePanel(AnnouncementCfg cfg_, DIPSCampaignInstanceData dipsCampaign)
	{
		// Cleared first so DoShow keeps waiting while the panel is rebuilt.
		isInitializationDone = false;
		this.cfg = cfg_;
		this.dipsCampaign = dipsCampaign;
		// Fails while preloaded images are still downloading, after cfg and dipsCampaign have
		// already been stored.
		if (!InitializeImages())
		{
			return false;
		}

		if (bannerTitleText)
		{
			bannerTitleText.text = Text.Inst.TranslateIfContains(cfg.title);
		}

		if (contentText)
		{
			contentText.text = Text.Inst.TranslateIfContains(cfg.content);
		}

		InlinePicText.DrawLocalizedText(buttonText, Text.Inst.TranslateIfContains(cfg.callForActionText));
		// A campaign with time left drives the timer, so timerEndDate is used only when the config
		// asks for a timer and the campaign has none. Example: isShowTimer is false and the
		// campaign has 120 seconds left; hasTimer and shouldHaveTimer are both true, and the
		// end-date branch is skipped.
		bool hasTimer = dipsCampaign != null && dipsCampaign.GetSecondsLeft() > 0;
		var shouldHaveTimer = cfg.isShowTimer || hasTimer;
		if (shouldHaveTimer && !hasTimer)
		{
			if (string.IsNullOrEmpty(cfg.timerEndDate))
			{
				TPL.Warn("announcement id: " + cfg.id + " wants to show timer but has empty timerEndDate",TPL.Topic.ANNOUNCEMENT);
			}
			else
			{
				if (timerText == null)
					TPL.Error("timerText is null! noooo",TPL.Topic.ANNOUNCEMENT);
				else
					timerText.text = getRemainingTimeStr(cfg.timerEndDate);
			}
		}

		if (bannerTitleObj)
		{
			bannerTitleObj.SetActive(cfg.isShowTitle);
		}
		if (timerObj)
		{
			timerObj.SetActive(shouldHaveTimer);
		}
		if (contentObj)
		{
			contentObj.SetActive(cfg.isShowContent);
		}
		if (buttonObj)
		{
			// The button appears for special offers even when isShowButton is false.
			buttonObj.SetActive(cfg.isShowButton || !String.IsNullOrEmpty(cfg.specialOfferGroupId));
		}
		if (coinObj)
		{
			coinObj.SetActive(cfg.isShowCoin);
		}
		if (exitBtnObj)
		{
			exitBtnObj.SetActive(!cfg.isHideExitButton);
		}

		if (cfg.isShowCoinSplash)
		{
			animState = "show";
		}
		else
		{
			// else use an animation without the coins
			animState = "show_noCoins";
		}

		// A blank timer text hides the timer, even if the flags above enabled it.
		if (timerText && timerText.text.Trim() == String.Empty)
		{
			timerObj.SetActive(false);
		}

		#region special offer product group
		if (!string.IsNullOrEmpty(cfg.specialOfferGroupId))
		{
			specialProductGroup = SpecialOfferProductGroups.Inst.GetProductGroupById(cfg.specialOfferGroupId);
			if (specialProductGroup != null)
			{
				// Until the store price text is ready, the button shows the group's default price
				// and an update is requested; DoUpdatePrice replaces it later.
				if (!specialProductGroup.UpdatedPriceText())
				{					
					InlinePicText.DrawLocalizedText(buttonText, specialProductGroup.defaultPriceText);
					specialProductGroup.UpdatePrice();
				}
				UpdateMgr.Inst.StartSequence(DoUpdatePrice(), SequenceType.Normal, /*pausable=*/true);
			}
			else
			{
				TPL.Warn("AnnouncementPanel.InitializePanel: null specialOfferProduct", TPL.Topic.ANNOUNCEMENT);
			}
		}
		#endregion

		if (!String.IsNullOrEmpty(cfg.postInitCode))
		{
			// Runs after every field has been set but before isInitializationDone becomes true.
			Ixviro.V1_1.ReflectionUtil.Eval(cfg.postInitCode, null, null);
		}
		
		isInitializationDone = true;

		return true;
	}

	private IEnumerator DoUpdatePrice()
	{
		// Polls every half second until the price text is ready; the !this check stops if the
		// panel was destroyed in the meantime.
		while (!specialProductGroup.UpdatedPriceText())
			yield return ALittle.Util.SEC_POINT_FIVE;
		if (!this)
			yield break;

		int intPrice;
		// Example: the text 1500 parses and is drawn as 1,500 under an English culture, while the
		// text 1.99 fails to parse and is drawn unchanged.
		if (int.TryParse(specialProductGroup.GetPriceText(), out intPrice))
		{
			// it was able to parse into an int, so use commas format
			InlinePicText.DrawLocalizedText(buttonText, String.Format("{0:n0}", intPrice));
		}
		else
		{
			// keep original price format, otherwise may format as if a decimal place and cents
			InlinePicText.DrawLocalizedText(buttonText, specialProductGroup.GetPriceText());
		}
	}

	public bool InitializeImages()
	{
		// Images are set only once every preloaded download has completed; otherwise
		// initialization is refused.
		if (cfg.imageDownloadCount == 0)
		{
			if (urlToImgStates == null)
				InitUrlToImgStates();
			btnUrlToImgState.DownloadOrSetDefault(cfg.btnImgUrl);
			titleUrlToImgState.DownloadOrSetDefault(cfg.titleImgUrl);
			timerUrlToImgState.DownloadOrSetDefault(cfg.timerImgUrl);
			bgUrlToImgState.DownloadOrSetDefault(cfg.BgImgUrl);

			// if they are using the bg image, disable coins and starburst
			// so everything can fit well in the popup
			if (!String.IsNullOrEmpty(cfg.BgImgUrl))
			{
				if (coinObj)
					coinObj.SetActive(false);
				if (starburstObj)
					starburstObj.SetActive(false);
			}

			return true;
		}
		return false;
	}

	void OnDisable()
	{
		// Restores the original sprites and materials so that a later announcement without an
		// image URL does not show the previous download.
		if (urlToImgStates != null)
			foreach (UrlToImgState state in urlToImgStates)
			{
				state.SetDefault();
			}
	}
	
	public void SetActive(bool isActive)
	{
		gameObject.SetActive(isActive);
	}

	public void OnEnterShow()
	{
		// Saves the input-check state before turning it off, so OnEnterHide can restore it.
		checkInputEnabled = TriPeaks.Inst.isCheckInput();
		RalteroApplication.Instance.ApplicationState = Raltero.Api.RalteroApplicationState.INTERNAL_DIALOG_SHOWING;
		TriPeaks.Inst.checkInputOff(null);
		if(cfg.isShowTiki)
		{
			tikiPlayer.gameObject.SetActive(true);
			tikiPlayer.SetTo("announcement_show");
			// The handler is added on each show; when the show animation ends it switches the tiki
			// to the idle animation.
			tikiPlayer.onAnimEnd += HandleonAnimEnd;
		}
	}

	public void OnEnterHide()
	{
		RalteroApplication.Instance.ApplicationState = Raltero.Api.RalteroApplicationState.IN_GAME;
		if(checkInputEnabled)
			TriPeaks.Inst.checkInputOn(null);
		if(tikiPlayer.gameObject.activeInHierarchy)
			tikiPlayer.BlendTo("announcement_exit");
	}

	public void OnFinishHide()
	{
		tikiPlayer.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs only when isShowTimer is set. The time comes from timerEndDate if one is given, else
	/// from the campaign's seconds left, and the timer is hidden when neither gives a string.
	/// Example: 90 seconds left becomes a TimeSpan of 90 times TicksPerSecond ticks.
	/// </summary>
	public void UpdateTimerText(Dispatcher sender = null)
	{
		if (cfg != null && cfg.isShowTimer)
		{
			string updatedTimeStr = null;
			if (!string.IsNullOrEmpty(cfg.timerEndDate))
			{
				updatedTimeStr = getRemainingTimeStr(cfg.timerEndDate);
			}
			else if (dipsCampaign != null)
			{
				long timeLeft = dipsCampaign.GetSecondsLeft();
				if (timeLeft >= 0)
					updatedTimeStr = TimeUtils.GetTimeString(new TimeSpan(timeLeft * TimeSpan.TicksPerSecond));
			}
			if (updatedTimeStr == null)
			{
				timerObj.SetActive(false);
			}
			else
			{
				timerText.text = updatedTimeStr;
			}
		}
	}

	private string getRemainingTimeStr(string endDateStr)
	{
		// The date is parsed with the Pacific default time zone and the Min default time; a
		// remaining time of zero or less returns null.
		DateTime endDate = TimeUtils.GetDateTimeFromString(endDateStr, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
		TimeSpan remainingTime = endDate - CurrentTime.Now();
		if (remainingTime.Ticks <= 0)
		{
			return null;
		}
		return TimeUtils.GetTimeString(remainingTime);
	}

	private void HandleonAnimEnd (IAnimationState obj)
	{
		tikiPlayer.SetTo("announcement_idle");
	}

}
