/*
 * Describes one serializable announcement popup: its texts, visibility flags, image URLs with
 * per-language backgrounds, an optional special-offer group and post-init code. Preload counts
 * each non-empty image URL as a pending download and decrements the count in the cache callback.
 * The count is zero again only after every started request reports back, and the panel refuses to
 * build images while it is above zero.
 */
using System;

[Serializable]
public class AnnouncementCfg : IDIPSOfferItem, IDIPSPopupConfig
{
	/// <summary>
	/// Passed as the expiration argument of each pre-cache request; it is static, so all configs
	/// share it.
	/// </summary>
	public static int cacheExpiration = 7;

	public string id;

	public string btnCommand;
	public string title;
	public string content;
	public string callForActionText;

	public string timerEndDate;

	public bool isShowButton;
	public bool isHideExitButton;
	public bool isShowContent;
	public bool isShowTitle;
	public bool isShowTimer;
	public bool isShowCoin;
	public bool isShowCoinSplash;
	public bool isShowTiki;

	public string btnImgUrl;
	public string titleImgUrl;
	public string timerImgUrl;
	public string bgImgUrl;
	public string bgImgUrl_French;
	public string bgImgUrl_Italian;
	public string bgImgUrl_German;
	public string bgImgUrl_Spanish;

	public string specialOfferGroupId;
	public string rewardId;
	public int alohaPoints;

	public string bundleName;
	public string templateId;

	// Code that will be evaluated (see ReflectionUtil.Eval) after the panel has been
	// initialized.
	public string postInitCode;

	// makes sure the popup is loaded with all the right images
	public int imageDownloadCount;

	public string BgImgUrl
	{
		get
		{
			// Until the text system is ready the language is unknown. After that, a localized URL
			// is used only when its language matches and it is non-empty; otherwise bgImgUrl is
			// returned.
			if (Text.Inst == null || !Text.Inst.isReady)
			{
				TPL.Warn("defaulting to english announcement bg image bc lang is not known yet.", TPL.Topic.ANNOUNCEMENT);
				return bgImgUrl;
			}

			Language lang = Text.Inst.currentLanguage;
			if (lang == Language.French && !String.IsNullOrEmpty(bgImgUrl_French))
				return bgImgUrl_French;
			if (lang == Language.Italian && !String.IsNullOrEmpty(bgImgUrl_Italian))
				return bgImgUrl_Italian;
			if (lang == Language.German && !String.IsNullOrEmpty(bgImgUrl_German))
				return bgImgUrl_German;
			if (lang == Language.Spanish && !String.IsNullOrEmpty(bgImgUrl_Spanish))
				return bgImgUrl_Spanish;

			return bgImgUrl;
		}
	}

	/// <summary>
	/// Returns the token store's sale end date, not this config's timerEndDate.
	/// </summary>
	public string GetEndDate()
	{
		return TripeaksGlobals.Inst.tokenStoreCfg.onSaleEndDate;
	}

	public override string ToString()
	{
		return String.Format("[AnnouncementCfg: id={0}, title={1}]", id, title);
	}

	#region Preload

	public void Preload()
	{
		// Reset first so that a repeated Preload does not add to an earlier count.
		imageDownloadCount = 0;
		PreloadImage(BgImgUrl);
		PreloadImage(btnImgUrl);
		PreloadImage(timerImgUrl);
		PreloadImage(titleImgUrl);
	}

	private void PreloadImage(string url)
	{
		if (string.IsNullOrEmpty(url))
			return;
		++imageDownloadCount;
		UrlToUIImage.PreCacheImage(url, delegate ()
		{
			--imageDownloadCount;
		}, cacheExpiration);
	}

	#endregion

	#region implementation of IDIPSOfferItem

	public IDIPSOfferItem GetOfferByProductId(string productId)
	{
		var group = SpecialOfferProductGroups.Inst.GetProductGroupById(specialOfferGroupId);
		// Matches only when the group exists and its full product id equals productId; otherwise
		// returns null.
		if (group != null && group.GetFullProductId() == productId)
		{
			return this;
		}
		return null;
	}

	public string GetOfferId()
	{
		return specialOfferGroupId;
	}

	#endregion
}
