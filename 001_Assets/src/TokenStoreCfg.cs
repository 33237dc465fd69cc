/*
 * Configures the coin store: per-bundle product IDs and token amounts, layout positions and a sale
 * window given as date strings. Each bundle matches guest and Facebook product IDs across three
 * stores, and the amount it grants depends on whether the global config reports a sale in
 * progress. The banner text and bundle lookup read the same sale dates and bundle array.
 */
using UnityEngine;
using System;

[Serializable]
public class TokenStoreCfg : ScriptableObject
{
	[Serializable]
	public class BundleInfo
	{
		public string guestAndroidProductId;
		public string guestAmazonProductId;
		public string guestIosProductId;
		public string fbAndroidProductId;
		public string fbAmazonProductId;
		public string fbIosProductId;
		public int wasAmount;
		public int amount;
		public int fbWasAmount;
		public int fbAmount;
		public string fbPercentage = string.Empty;
		public string guestPercentage = string.Empty;
		public int alohaPoints;

		public bool containsID(string productID) {
			return 
				productID == guestAmazonProductId ||
				productID == guestAndroidProductId ||
				productID == guestIosProductId ||
				productID == fbAmazonProductId ||
                productID == fbAndroidProductId ||
				productID == fbIosProductId;
		}
		
		public bool IsFacebookProduct(string productID) {
			return 
				productID == fbAmazonProductId ||
                productID == fbAndroidProductId ||
				productID == fbIosProductId;
		}
		
		public int GetAmount(string productID) {
			if ( IsFacebookProduct(productID) ) {
				// Sale state comes from the global config instance, not from the config that holds
				// this bundle; during a sale the current amount is used, otherwise the pre-sale
				// amount.
				if ( TripeaksGlobals.Inst.tokenStoreCfg.isOnCoinSale() ) {
					return fbAmount;
				}
				else {
					return fbWasAmount;
				}
			}
			else {
				if ( TripeaksGlobals.Inst.tokenStoreCfg.isOnCoinSale() ) {
					return amount;
				}
				else {
					return wasAmount;
				}
			}
		}
	}
	
	public bool showWasAmount;
	public bool showPercentage;
	public Vector2 tokenAmountRowPos = new Vector2(-133f, 2f);
	public Vector2 tokenAmountRowPosIfShowWas = new Vector2(-35f, 2f);
	public Vector2 lftBtnTextObjPos = new Vector2(-10f, 0f);
	public Vector2 lftBtnTextObjShowPercentPos = new Vector2(-10f, 11f);

	public string onSaleStartDate;
	public string onSaleEndDate;

	public string storeButtonBannerText1 = "sale";
	public string storeButtonBannerText2 = string.Empty;

	public BundleInfo[] bundleInfos;

	public bool isOnCoinSale() {
		DateTime saleStartTime = TimeUtils.GetDateTimeFromString(onSaleStartDate, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
		DateTime saleEndTime   = TimeUtils.GetDateTimeFromString(onSaleEndDate, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);

		// Both dates are parsed with the same Pacific zone and default-time setting, so start and
		// end are compared on one basis.
		TimeSpan saleStart = saleStartTime - CurrentTime.Now();
		TimeSpan saleEnd = saleEndTime - CurrentTime.Now();
		// True only strictly inside the window: with start 10:00, end 14:00 and now 12:00,
		// saleStart is negative and saleEnd positive; at exactly 10:00 saleStart is zero, so it is
		// false.
		return ( saleEnd.Ticks > 0 && saleStart.Ticks < 0 );
	}

	public string[] getStoreButtonBannerText() {
		string str = storeButtonBannerText2;
		// With no fixed second text, the second entry becomes the time left until the sale ends,
		// untranslated; the first entry is the translated first text either way.
		if( str == null ||str.Equals(string.Empty) ) {
			DateTime saleEndTime = TimeUtils.GetDateTimeFromString(onSaleEndDate, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
			TimeSpan saleEnd = saleEndTime - CurrentTime.Now();
			str = TimeUtils.GetTimeString(saleEnd);

			return new string[] { Text.Inst.TranslateIfContains(storeButtonBannerText1), str };
		}
		else {
			return new string[] { Text.Inst.TranslateIfContains(storeButtonBannerText1), Text.Inst.TranslateIfContains(str) };
		}
	}

	public BundleInfo getBundlePriceInfo(string productID) {
		// Returns the first bundle in array order that lists the ID, or null when none does.
		foreach (var aBundle in bundleInfos) {
			if (aBundle.containsID(productID))
				return aBundle;
		}
		return null;
	}
}
