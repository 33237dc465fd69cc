using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Raltero.Api;
using UnityEngine;
using UnityEngine.UI;

public class VIPActivationController : MonoBehaviour
{
	/// <summary>
	/// This is the parent object where the VIP Pass ticket display item prefabs will be added to the scroll view
	/// </summary>
	public GameObject scrollContentObj;
	
	/// <summary>
	/// This is the ticket display widget prefab
	/// </summary>
	public GameObject activationItemPrefab;
	
	/// <summary>
	/// Timer text displaying the time until the VIP is expired
	/// </summary>
	public UnityEngine.UI.Text remainingTimerText;
	
	/// <summary>
	/// CoroutineHandler for managing the seq countdown clock text
	/// </summary>
	public CoroutineHandle endTimerCoroutine;

	/// <summary>
	/// Holds how long the timer will be running before VIP status expires
	/// </summary>
	private DateTime endTimerDateTime;

	/// <summary>
	/// Turns seq coroutine on/off, occurring only while VIP is active
	/// </summary>
	private bool isUpdatingTime;

	private void Awake()
	{
		VIPManager.VipEndTimeUpgradeEvent += VipTimerUpgradeHandler;
	}

	private void OnDestroy()
	{
		VIPManager.VipEndTimeUpgradeEvent -= VipTimerUpgradeHandler;
	}

	/// <summary>
	/// Triggers when the player upgrades their VIP status
	/// </summary>
	private void VipTimerUpgradeHandler()
	{
		if (!this)
		{
			return;
		}
		
		SetupTitleTimer();
	}

	/// <summary>
	/// This function is called when creating the VIP Pass list once the inventory and player level data is returned
	/// </summary>
	/// <param name="currLevelPasses">Player's inventory of VIP passes they have collected/earned</param>
	/// <param name="curLevelPassData">Config data with all the player's level up pass information</param>
	/// <param name="activationPassIAPData">Pass ticketId is the key for the item</param>
	public void CreateAndShowActivationPassItems( List<VIPAccessPass> currLevelPasses,
		Dictionary<string, VIPPasses> curLevelPassData,
		Dictionary<string, VIPMainController.ActivationIAPData> activationPassIAPData)
	{
		if (scrollContentObj != null || activationItemPrefab != null)
		{
			SetupTitleTimer();
			InstantiateItemSeq(currLevelPasses, curLevelPassData, activationPassIAPData);
		}
	}

	/// <summary>
	/// Handles instantiating the VIP Passes from the current level tickets list, inventory, vip level
	/// </summary>
	/// <param name="currLevelPasses">Player's inventory of VIP passes they have collected/earned</param>
	/// <param name="curLevelPassData">Config data with all the player's level up pass information</param>
	/// <param name="activationPassIAPData">Pass ticketId is the key for the item</param>
	private void InstantiateItemSeq( List<VIPAccessPass> currLevelPasses,
		Dictionary<string, VIPPasses> curLevelPassData,
		Dictionary<string, VIPMainController.ActivationIAPData> activationPassIAPData)
	{
		List<string> distinctPassList = GetDistinctPassesFromInventory(currLevelPasses);
		distinctPassList.Sort(CompareStrings);
		
		// Create all the tickets from the player's inventory that do not have dupes in the level up list for current
		foreach (string pass in distinctPassList)
		{
			VIPAccessPass createdAccessPass = new VIPAccessPass(pass, false);
			if (createdAccessPass != null)
			{
				VIPPasses createdConfigPassData = VIPLevelupCfgDB.Inst.GetVIPPassDurationData(createdAccessPass);
				if (createdConfigPassData != null)
				{
					GameObject itemGO = Instantiate(activationItemPrefab, scrollContentObj.transform) as GameObject;

					if (itemGO != null)
					{
						itemGO.transform.localScale = Vector3.one;
						itemGO.transform.localRotation = Quaternion.identity;
						itemGO.transform.localPosition = Vector3.zero;

						VIPActivationItemCtrl itemActivationCtrl = itemGO.GetComponent<VIPActivationItemCtrl>();
						if (itemActivationCtrl != null)
						{
							// Create ticket from inventory
							itemActivationCtrl.SetActivationItem(createdAccessPass, createdConfigPassData, null, true);
							if (currLevelPasses.IndexOf(createdAccessPass) == currLevelPasses.Count - 1)
							{
								// If this is the last ticket, update the animation only
								itemActivationCtrl.anim.Play("ActivateItem_idle_special");
							}
						}
					}
				}
			}
		}
		
		// Create the VIP Pass's from the current level tickets list
		foreach (VIPAccessPass currPass in currLevelPasses)
		{
			if (currPass != null)
			{
				VIPPasses levelUpPassData = null;
				VIPMainController.ActivationIAPData levelUpIAPData = null;
				if (!string.IsNullOrEmpty(currPass.ticketId))
				{
					if (curLevelPassData != null && curLevelPassData.Count > 0 && curLevelPassData.ContainsKey(currPass.ticketId))
					{
						levelUpPassData = curLevelPassData[currPass.ticketId];
					}
					if (activationPassIAPData != null && activationPassIAPData.Count > 0 && activationPassIAPData.ContainsKey(currPass.ticketId))
					{
						levelUpIAPData = activationPassIAPData[currPass.ticketId];
					}
				}
				
				if (levelUpPassData != null)
				{
					GameObject itemGO = Instantiate (activationItemPrefab, scrollContentObj.transform ) as GameObject;
				
					if (itemGO != null) {
						
						itemGO.transform.localScale = Vector3.one;
						itemGO.transform.localRotation = Quaternion.identity;
						itemGO.transform.localPosition = Vector3.zero;
						
						VIPActivationItemCtrl itemActivationCtrl = itemGO.GetComponent<VIPActivationItemCtrl>();
						if (itemActivationCtrl != null) {
							
							itemActivationCtrl.SetActivationItem(currPass, levelUpPassData, levelUpIAPData, false);
							if (currLevelPasses.IndexOf(currPass) == currLevelPasses.Count - 1)
							{
								itemActivationCtrl.anim.Play("ActivateItem_idle_special");
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Locate vip pass tickets from the player's inventory that not on the current level
	/// Previous level upgrades, special event passes, etc.
	/// </summary>
	/// <param name="currLevelPasses">List of pass ticketIds that are for the current level</param>
	/// <returns>Unique ticket ids in the player's inventory</returns>
	private List<string> GetDistinctPassesFromInventory(List<VIPAccessPass> currLevelPasses)
	{
		List<string> inventoryPasses = new List<string>();
		int currVipLevel = VIPSyncNamespace.Inst.GetVIPLevel();
		foreach (string s in StoreInventory.Inst.vipPasses.Keys)
		{
			if (!string.IsNullOrEmpty(s) && StoreInventory.Inst.GetVIPPassesCount(s) > 0)
			{
				inventoryPasses.Add(s);
			}
		}

		List<string> currentPasses = new List<string>();
		foreach (VIPAccessPass pass in currLevelPasses)
		{
			if (currVipLevel > 0 && currVipLevel <= 3)
			{
				// for the first levels, a purchased pass counts as well
				if (pass.isBenefitType || pass.cost > 0)
				{
					currentPasses.Add(pass.ticketId);
				}
			}
			else if (pass.isBenefitType)
			{
				currentPasses.Add(pass.ticketId);
			}
		}

		return inventoryPasses.Except(currentPasses).ToList();
	}

	/// <summary>
	/// Compares the number order of the item pass in the linq list
	/// </summary>
	/// <param name="s1">PassId from list</param>
	/// <param name="s2">PassId from list next</param>
	/// <returns>if this item is bigger/smaller/equal to it's order</returns>
	private static int CompareStrings(string s1, string s2)
	{
		VIPPasses pass1 = VIPLevelupCfgDB.Inst.GetVIPPassById(s1);
		VIPPasses pass2 = VIPLevelupCfgDB.Inst.GetVIPPassById(s2);

		if (pass1 != null && pass2 != null)
		{
			if (pass1.duration > pass2.duration)
			{
				return 1;
			}
			if (pass1.duration < pass2.duration)
			{
				return -1;
			}
			if (pass1.duration == pass2.duration)
			{
				return 0;
			}
		}
		
		return 0;
	}

	/// <summary>
	/// This is the countdown timer for the header item for the remaining VIP left on the attached VIPSync's token
	/// </summary>
	private void SetupTitleTimer()
	{
		if (endTimerCoroutine != null)
		{
			// Kill the current timer before starting a new one
			UpdateMgr.InstGuaranteed.StopSequence(endTimerCoroutine, true);
			endTimerCoroutine = null;
		}
		
		ChangeTimerStatus(VIPTimerStates.TIMER_RUNNING);
		endTimerCoroutine = UpdateMgr.InstGuaranteed.StartSequence(gameObject, UpdateTimer(), SequenceType.RealTime, true, false);
	}

	/// <summary>
	/// Handles the calculation for setting the countdown timer
	/// </summary>
	private IEnumerator UpdateTimer()
	{
		while (isUpdatingTime)
		{
			TimeSpan diff = endTimerDateTime - CurrentTime.Now();

			if (diff.TotalSeconds > 0.0)
			{
				// More than 1 whole day remaining, round up the days remaining into whole number
				if (diff.TotalHours > 24.0)
				{
					// Round up to be able to display the number of days remaining as an integer
					remainingTimerText.text = ((int)Math.Ceiling(diff.TotalDays)) + " days ";
				}
				else
				{
					// Within last day, display as a countdown timer
					remainingTimerText.text = string.Format("{0:0}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
				}
			}
			else
			{
				ChangeTimerStatus(VIPTimerStates.TIMER_EXPIRED);
			}
			
			yield return 0.5f;
		}
	}

	/// <summary>
	/// TIMER_RUNNING will start the countdown coroutine for expiration time to automatically update the header to expired
	/// TIMER_EXPIRED will kill the coroutine from running and update the header to expired
	/// </summary>
	/// <param name="state">Pass status of the time to change the text</param>
	private void ChangeTimerStatus(VIPTimerStates state)
	{
		switch (state) {
			case VIPTimerStates.TIMER_RUNNING:
				// Starting or forced refresh from seq
				isUpdatingTime = true;
				// Forced refresh from seq - reset the timer
				endTimerDateTime = VIPSyncNamespace.Inst.GetVIPExpirationTime;
				if (remainingTimerText != null && remainingTimerText.material.color != Color.white)
				{
					Material timerUpdated = new Material(remainingTimerText.material);
					timerUpdated.color = Color.white;
					remainingTimerText.material = timerUpdated;
				}
				break;
			case VIPTimerStates.TIMER_EXPIRED:
				if (endTimerCoroutine != null)
				{
					UpdateMgr.InstGuaranteed.StopSequence(endTimerCoroutine, true);
					endTimerCoroutine = null;
				}

				isUpdatingTime = false;
				
				if (remainingTimerText != null)
				{
					remainingTimerText.text = Text.Inst["vip_benefits_off"];
				}
				
				if (remainingTimerText != null && remainingTimerText.material.color != Color.red)
				{
					Material timerUpdated = new Material(remainingTimerText.material);
					timerUpdated.color = Color.red;
					remainingTimerText.material = timerUpdated;
				}
				break;
		}
	}
	
}
