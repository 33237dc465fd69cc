/*
 * A UI slot for one power-up that maps power-up types to store product IDs and to array indices,
 * shows the matching icon, plus or check button and stock counter, and spends stock when tapped.
 * SetPowerUpType configures the slot and syncs its active flag from TriPeaks.Inst. A tap while
 * inactive, with the upsell dialog state at "ready" or "hideWild", either spends one booster from
 * StoreInventory and activates, or opens the upsell dialog. Activation reports booster use and
 * raises onPowerUpPurchased. The counter badge re-reads StoreInventory on each refresh.
 */
using UnityEngine;
using Ixviro.V1_0;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Raltero.Api;
using Raltero.Core;
using Raltero.Metrics;
using Raltero.Utils;
using UnityEngine.UI;

public class PowerUp : ReloadableMonoBehaviour {

	/// <summary>
	/// Each member is a single bit, so values can be combined; the lookups below match only single
	/// values, so a combined value is treated as unknown.
	/// </summary>
	[System.FlagsAttribute]
	public enum PowerUpType
	{
		None            = (0),
		ShowNTell       = (1 << 0),
		PeekABoo        = (1 << 1),
		MoreTime        = (1 << 2),
		MagicEye        = (1 << 3),
		SneakPeek       = (1 << 4),
		AddTime         = (1 << 5),
		SunShine        = (1 << 6),
		TouristMap      = (1 << 7),
		Hook            = (1 << 8),
		DynamiteDiffuser= (1 << 9),
		WaveBreaker     = (1 << 10),
		ASongOfIceAndFire = (1 << 11)
	}

	public bool powerUpActive;
	public PowerUpType type;
	public GameObject plusButtonGO;
	public GameObject checkButtonGO;
	public GameObject counterBadgeGO;
	public UnityEngine.UI.Text counterText;
	public Image powerUpIcon;
	public Sprite[ ] icons;
	public event Delegates.Action onPowerUpPurchased;

	/// <summary>
	/// Built lazily on the first call and shared by every instance; the two tables are inverses of
	/// each other.
	/// </summary>
	private static Dictionary<PowerUpType, string> productIDLookUp;
	private static Dictionary<string, PowerUpType> typeLookUp;

	public static string GetProductID(PowerUpType type)
	{
		if (productIDLookUp == null)
		{
			productIDLookUp = new Dictionary<PowerUpType, string>()
			{
				{PowerUpType.ShowNTell, "showntell"},
				{PowerUpType.PeekABoo, "peekaboo"},
				{PowerUpType.MoreTime, "moretime"},
				{PowerUpType.MagicEye, "magiceye"},
				{PowerUpType.SneakPeek, "sneakpeek"},
				{PowerUpType.AddTime, "addtime"},
				{PowerUpType.SunShine, "sunshine"},
				{PowerUpType.TouristMap, "touristmap"},
				{PowerUpType.Hook, "hook"},
				{PowerUpType.DynamiteDiffuser, "dynamitediffuser"},
				{PowerUpType.WaveBreaker, "wavebreaker"},
				{PowerUpType.ASongOfIceAndFire, "asongoficeandfire"}
			};
		}

		// On a miss this logs an error and returns null rather than throwing.
		string googleId = string.Empty;
		if (productIDLookUp.TryGetValue(type, out googleId))
		{
			return googleId;
		}
		UnityEngine.Debug.LogError("No IAP product ID found for: " + type.ToString());
		return null;
	}

	public static PowerUpType GetTypeFromProductId(string productId)
	{
		if (typeLookUp == null)
		{
			typeLookUp = new Dictionary<string, PowerUpType>()
			{
				{"showntell", PowerUpType.ShowNTell},
				{"peekaboo", PowerUpType.PeekABoo},
				{"moretime", PowerUpType.MoreTime},
				{"magiceye", PowerUpType.MagicEye},
				{"sneakpeek", PowerUpType.SneakPeek},
				{"addtime", PowerUpType.AddTime},
				{"sunshine", PowerUpType.SunShine},
				{"touristmap", PowerUpType.TouristMap},
				{"hook", PowerUpType.Hook},
				{"dynamitediffuser", PowerUpType.DynamiteDiffuser},
				{"wavebreaker", PowerUpType.WaveBreaker},
				{"asongoficeandfire", PowerUpType.ASongOfIceAndFire}
			};
		}


		// Every occurrence of the boost prefix is removed before lookup, so an ID made of that
		// prefix followed by "hook" becomes "hook" and maps to Hook.
		productId = productId.Replace(TriPeaksRalteroApp.GetBoostPrefixId(), string.Empty);

		var product = PowerUpType.None;
		if (typeLookUp.TryGetValue(productId, out product))
		{
			return product;
		}
		// Unknown IDs fall back to None without logging, unlike GetProductID.
		return PowerUpType.None;
	}

	/// <summary>
	/// The index order matches the order of the icons array used in SetPowerUpType; None or a
	/// combined value logs an error and returns -1.
	/// </summary>
	public static int GetPowerUpIndex( PowerUpType pt )
	{
		if (pt == PowerUpType.ShowNTell)
		{
			return 0;
		}
		else if (pt == PowerUpType.PeekABoo)
		{
			return 1;
		}
		else if (pt == PowerUpType.MoreTime)
		{
			return 2;
		}
		else if (pt == PowerUpType.MagicEye)
		{
			return 3;
		}
		else if (pt == PowerUpType.SneakPeek)
		{
			return 4;
		}
		else if(pt == PowerUpType.AddTime)
		{
			return 5;
		}
		else if(pt == PowerUpType.SunShine)
		{
			return 6;
		}
		else if(pt == PowerUpType.TouristMap)
		{
			return 7;
		}
		else if(pt == PowerUpType.Hook)
		{
			return 8;
		}
		else if(pt == PowerUpType.DynamiteDiffuser)
		{
			return 9;
		}
		else if(pt == PowerUpType.WaveBreaker)
		{
			return 10;
		}
		else if(pt == PowerUpType.ASongOfIceAndFire)
		{
			return 11;
		}

		UnityEngine.Debug.LogError("Unknown Power Up");
		return -1;
	}

	public void SetPowerUpType(PowerUpType powerUpType)
	{
		type = powerUpType;

		// Marks each child BezierPatchGrid dirty and re-enables all of its quads before the new
		// icon is shown.
		var grids = gameObject.GetComponentsInChildren<BezierPatchGrid>();
		foreach(var grid in grids)
		{
			grid.dirty = true;
			foreach(var quad in grid.quads)
			{
				quad.disabled = false;
			}
		}

		// The icons array needs at least twelve entries in this order. None or a combined value
		// leaves the current sprite unchanged.
		if(type == PowerUpType.ShowNTell){
			EnableIcon(icons[0]);
		}else if(type == PowerUpType.PeekABoo){
			EnableIcon(icons[1]);
		}else if(type == PowerUpType.MoreTime){
			EnableIcon(icons[2]);
		}else if(type == PowerUpType.MagicEye){
			EnableIcon(icons[3]);
		}else if(type == PowerUpType.SneakPeek){
			EnableIcon(icons[4]);
		
		}else if(type == PowerUpType.AddTime){
			EnableIcon(icons[5]);
		}else if(type == PowerUpType.SunShine){
			EnableIcon(icons[6]);
		}else if(type == PowerUpType.TouristMap){
			EnableIcon(icons[7]);
		}else if(type == PowerUpType.Hook){
			EnableIcon(icons[8]);
		}else if(type == PowerUpType.DynamiteDiffuser){
			EnableIcon(icons[9]);
		}else if(type == PowerUpType.WaveBreaker){
			EnableIcon(icons[10]);
		}else if(type == PowerUpType.ASongOfIceAndFire){
			EnableIcon(icons[11]);
		}

		// forceSyncActiveState makes powerUpActive mirror the game's state for this type, not only
		// the button visuals.
		SetPowerUpPurchasedShow(TriPeaks.Inst.IsPowerUpActive(type), true);
	}

	public void ResetOnPowerUpPurchased()
	{
		// Drops every subscriber at once, including those added by other code.
		onPowerUpPurchased = null;
	}


	public void EnableIcon(Sprite icon){

		if(powerUpIcon != null && icon != null){
			
			powerUpIcon.sprite = icon;
		}
	}

	public void OnClickPowerUpButton(Dispatcher sender)
	{
		string currentState = TriPeaksUpsellPowerDialog.Inst.upsellPowersEventstates.currentState;
		// A slot that is already active ignores taps, so one tap cannot spend two boosters.
		if(!powerUpActive 
			&& ( currentState == "ready"
				|| currentState == "hideWild"))
		{
			// Only toggle the power up if you have a power up in the counter, if not show the upsell dialog
			int count = StoreInventory.Inst.GetBoosterCount(type.ToString());
			if(count > 0)
			{
				// Stock drops by one before activation; the following SetPowerUpPurchasedShow call
				// refreshes the badge with the new count.
				StoreInventory.Inst.ApplyBoosterDelta(type.ToString(), -1, null, true, String.Empty, null);
				SetPowerUpActive(type);
				SetPowerUpPurchasedShow(type);
			}
			else
			{
				SetUpsellPowerDialog();
			}
		}
	}

	private void SetUpsellPowerDialog()
	{
		string currentState = TriPeaksUpsellPowerDialog.Inst.upsellPowersEventstates.currentState;
		if(!powerUpActive && ( currentState == "ready"
			|| currentState == "hideWild"))
		{
			// The dialog receives this slot so it can act on it after a purchase.
			TriPeaksUpsellBoosterUIController.LoadAndCall(inst => 
				{
					inst.DoSetupPowerDialog(type, this);
					inst.Show();
				}, false, true);
		}
	}

	public void SetPowerUpActive(PowerUpType currentType)
	{
		type = currentType;
		powerUpActive = true;

		// Progress is reported on every activation, including calls made from outside this class.
		PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.USE_BOOSTER, 1);

		if(onPowerUpPurchased != null)
		{
			onPowerUpPurchased();
		}
	}

	/// <summary>
	/// Only clears the flag; the plus, check and badge visuals stay as they are until the next
	/// SetPowerUpPurchasedShow.
	/// </summary>
	public void SetPowerUpInactive(Dispatcher sender)
	{
		powerUpActive = false;
	}

	public void SetPowerUpPurchasedShow(PowerUpType powerUpType, bool forceSyncActiveState = false)
	{
		// Compares against the slot's own type. For example, a Hook slot given Hook shows the
		// check button, and given MagicEye shows the plus button.
		if(type == powerUpType)
		{
			SetPlusButtonToPurchased(true);
			if(forceSyncActiveState)
			{
				powerUpActive = true;
			}
		}
		else
		{
			SetPlusButtonToPurchased(false);

			if(forceSyncActiveState)
			{
				powerUpActive = false;
			}
		}

		UpdateBoosterCounter();
	}

	/// <summary>
	/// Overload for callers that already know the purchased state as a bool.
	/// </summary>
	public void SetPowerUpPurchasedShow(bool purchased, bool forceSyncActiveState = false)
	{
		SetPlusButtonToPurchased(purchased);

		if(forceSyncActiveState)
		{
			powerUpActive = purchased;
		}

		UpdateBoosterCounter();
	}

	private void UpdateBoosterCounter()
	{
		var count = StoreInventory.Inst.GetBoosterCount(type.ToString());
		if(count > 0)
		{
			// counterText is optional; the badge object itself is toggled without a null check.
			counterBadgeGO.SetActive(true);
			if(counterText != null)
			{
				counterText.text = count.ToString();
			}
		}
		else
		{
			counterBadgeGO.SetActive(false);
		}
	}

	private void SetPlusButtonToPurchased(bool purchased)
	{
		if(plusButtonGO != null)
		{
			// The plus and check buttons are always set to opposite visibility.
			plusButtonGO.SetActive(!purchased);
		}

		if(checkButtonGO != null)
		{
			checkButtonGO.SetActive(purchased);
		}
	}
}
