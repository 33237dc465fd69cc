/*
 * Fills the pregame entry-cost texts and plays the perk animation when the entry-cost benefit
 * applies.
 */
using UnityEngine;
using UnityEngine.UI;

public class PregameEntryCostUI : MonoBehaviour 
{	
	public UnityEngine.UI.Text priceTextUI;
	public UnityEngine.UI.Text perkPriceTextUI;
	public UnityEngine.UI.Text perkEffectTextUI;
	public Animator anim;
	
	public void SetupPrice (string price)
	{
		priceTextUI.text = price;
	}

	public void SetupPerkPrice (string price, string effectText)
	{
		perkPriceTextUI.text = price;
		perkEffectTextUI.text = effectText;
	}

	public void PlayPerkBenefitsAnimation ()
	{
		// Plays only when the player has no entry tickets and an entry-cost multiplier benefit is
		// active.
		if (StoreInventory.Inst.entryTicketCount.Data <= 0 && BenefitManager.Inst.CheckTotalBenefits (BenefitType.MULT_ENTRY_COST) != null)
			anim.SetTrigger ("show");
	}
}
