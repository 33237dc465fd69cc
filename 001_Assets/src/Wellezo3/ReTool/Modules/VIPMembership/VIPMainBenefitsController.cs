/*
 * Fills the VIP benefit panels by creating one item from benefitsItemPrefab for each benefit
 * string, under one of four containers: current or next level, basic or premium.
 * CreateAndShowBenefitsListItems is the entry point. It may first clear old items, then turns on
 * the containers and creates the current-level items. Unless the main view is at the top VIP
 * level, it then creates the next-level items, each compared against the current list of the same
 * tier. CreateAndSetBenefitItem picks the container by benefit type and passes the name, type and
 * diff to the item's VIPMainBenefitItemCtrl.
 */
using UnityEngine;
using System.Collections.Generic;

public class VIPMainBenefitsController : MonoBehaviour 
{
	public GameObject currentBenefitsRoot;
	public GameObject nextBenefitsRoot;
	
	public GameObject benefitsItemPrefab;
	
	public GameObject currLevelBasicBenefitsObj;
	public GameObject currLevelPremiumBenefitsObj;
	public GameObject nextLevelBasicBenefitsObj;
	public GameObject nextLevelPremiumBenefitsObj;
	
	public void CreateAndShowBenefitsListItems(int level, List<string> currLevelBasicBenefits, List<string> currLevelPremiumBenefits, List<string> nextLevelBasicBenefits, List<string> nextLevelPremiumBenefits, bool isForMain, bool isFromLevelUpgradeMain){
		// Old items are cleared only for the level-upgrade view. Otherwise each call adds new
		// items alongside any already under the containers.
		if(isFromLevelUpgradeMain){
			DestroyAnyExistingBenefits();
		}
		
		ActivateParentPrefabs();
		
		if(currentBenefitsRoot != null){
			currentBenefitsRoot.SetActive(true);
		}
		
		//Create current level-up benefits
		foreach (string currLevelBasicBenefit in currLevelBasicBenefits)
		{
			VIPMainController.BenefitDiff vipDiffData = new VIPMainController.BenefitDiff();
			if(!string.IsNullOrEmpty(currLevelBasicBenefit) && vipDiffData != null){
				// Current-level items get a fresh BenefitDiff and are flagged isNewType only at
				// level 1. For example, list ["A"] at level 1 shows A as new, while at level 2 A
				// is shown unflagged.
				if(level == 1){
					vipDiffData.isNewType = true;
				}
				
				CreateAndSetBenefitItem(currLevelBasicBenefit, VIPMainBenefitType.CURR_LEVEL_BASIC, vipDiffData);
			}
		}
		foreach (string currLevelPremiumBenefit in currLevelPremiumBenefits)
		{
			VIPMainController.BenefitDiff vipDiffData = new VIPMainController.BenefitDiff();
			if(!string.IsNullOrEmpty(currLevelPremiumBenefit) && vipDiffData != null){
				if(level == 1){
					vipDiffData.isNewType = true;
				}
				CreateAndSetBenefitItem(currLevelPremiumBenefit, VIPMainBenefitType.CURR_LEVEL_PREMIUM, vipDiffData);
			}
		}
		
		//Create next level-up benefits
		if (isForMain &&  level == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS) return;
		
		if(isForMain && nextBenefitsRoot != null){
			nextBenefitsRoot.SetActive(true);
		}
		foreach (string nextLevelBasicBenefit in nextLevelBasicBenefits)
		{
			// Each next-level entry is diffed against the current basic list. A null diff or an
			// empty name skips the entry.
			VIPMainController.BenefitDiff vipDiffData = VIPMainController.Inst.IsNewBenefit(currLevelBasicBenefits, nextLevelBasicBenefit);
			
			if(!string.IsNullOrEmpty(nextLevelBasicBenefit) && vipDiffData != null)
				CreateAndSetBenefitItem(nextLevelBasicBenefit, VIPMainBenefitType.NEXT_LEVEL_BASIC, vipDiffData);
		}
		foreach (string nextLevelPremiumBenefit in nextLevelPremiumBenefits)
		{
			VIPMainController.BenefitDiff vipDiffData = VIPMainController.Inst.IsNewBenefit(currLevelPremiumBenefits, nextLevelPremiumBenefit);
			if(!string.IsNullOrEmpty(nextLevelPremiumBenefit) && vipDiffData != null)
				CreateAndSetBenefitItem(nextLevelPremiumBenefit, VIPMainBenefitType.NEXT_LEVEL_PREMIUM, vipDiffData);
		}
	}
	
	/// <summary>
	/// Activates each of the four containers whose reference is set. It runs before any item is
	/// instantiated under them.
	/// </summary>
	void ActivateParentPrefabs(){
		if(currLevelBasicBenefitsObj != null){
			currLevelBasicBenefitsObj.SetActive(true);
		}
		if(currLevelPremiumBenefitsObj != null){
			currLevelPremiumBenefitsObj.SetActive(true);
		}
		if(nextLevelBasicBenefitsObj != null){
			nextLevelBasicBenefitsObj.SetActive(true);
		}
		if(nextLevelPremiumBenefitsObj != null){
			nextLevelPremiumBenefitsObj.SetActive(true);
		}
	}
	public void DestroyAnyExistingBenefits(){
		// Finds every active object in the scene tagged "vipperkitem", not only children of these
		// containers. Destroy takes effect after the current frame's update.
		GameObject[] perkobjs = GameObject.FindGameObjectsWithTag("vipperkitem");
		foreach(GameObject g in perkobjs){
			GameObject.Destroy(g);
		}
	}
	
	
	void CreateAndSetBenefitItem(string benefitName, VIPMainBenefitType type, VIPMainController.BenefitDiff diff){
		// With no prefab assigned, no benefit item is created at all.
		if(benefitsItemPrefab == null){
			return;
		}
		
		GameObject benefitsObj = null;
		
		switch(type){
		case VIPMainBenefitType.CURR_LEVEL_BASIC:
			if(currLevelBasicBenefitsObj != null){
				benefitsObj = GameObject.Instantiate(benefitsItemPrefab, currLevelBasicBenefitsObj.transform) as GameObject;
				
				// Resets the local transform so the item sits at its container's origin with unit
				// scale, whatever values the prefab was saved with.
				benefitsObj.transform.localScale = Vector3.one;
				benefitsObj.transform.localRotation = Quaternion.identity;
				benefitsObj.transform.localPosition = Vector3.zero;
			}
			break;
		case VIPMainBenefitType.CURR_LEVEL_PREMIUM:
			if(currLevelPremiumBenefitsObj != null){
				benefitsObj = GameObject.Instantiate(benefitsItemPrefab, currLevelPremiumBenefitsObj.transform) as GameObject;
				
				benefitsObj.transform.localScale = Vector3.one;
				benefitsObj.transform.localRotation = Quaternion.identity;
				benefitsObj.transform.localPosition = Vector3.zero;
			}
			break;
		case VIPMainBenefitType.NEXT_LEVEL_BASIC:
			if(nextLevelBasicBenefitsObj != null){
				benefitsObj = GameObject.Instantiate(benefitsItemPrefab, nextLevelBasicBenefitsObj.transform) as GameObject;
				
				benefitsObj.transform.localScale = Vector3.one;
				benefitsObj.transform.localRotation = Quaternion.identity;
				benefitsObj.transform.localPosition = Vector3.zero;
			}
			break;
		case VIPMainBenefitType.NEXT_LEVEL_PREMIUM:
			if(nextLevelPremiumBenefitsObj != null){
				benefitsObj = GameObject.Instantiate(benefitsItemPrefab, nextLevelPremiumBenefitsObj.transform) as GameObject;
				
				benefitsObj.transform.localScale = Vector3.one;
				benefitsObj.transform.localRotation = Quaternion.identity;
				benefitsObj.transform.localPosition = Vector3.zero;
			}
			break;
		}
		
		// When the container for this type is unset, benefitsObj stays null and the benefit is
		// skipped. An item without VIPMainBenefitItemCtrl is created but left unfilled.
		if(benefitsObj != null){
			VIPMainBenefitItemCtrl item = null;
			
			item = benefitsObj.GetComponent<VIPMainBenefitItemCtrl>();
			if(item != null){
				item.SetBenefitPrefabItem(benefitName, type, diff);
			}
		}
	}
}
