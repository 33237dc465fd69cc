/*
 * Fills the more-cards cost texts. Setting the perk price also starts a sequence that waits for
 * the animator to initialise. If a more-cards cost benefit is active, that sequence shows the club
 * or VIP icon to match the benefit and triggers "show".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MoreCardsCostUI : MonoBehaviour 
{	
	public UnityEngine.UI.Text priceTextUI;
	public UnityEngine.UI.Text perkPriceTextUI;
	public UnityEngine.UI.Text perkEffectTextUI;
	public Animator anim;
	public GameObject vipIcon;
	public GameObject perkIcon;
	
	public void SetupPrice (string price)
	{
		priceTextUI.text = price;
	}

	public void SetupPerkPrice (string price, string effect)
	{
		perkPriceTextUI.text = price;
		perkEffectTextUI.text = effect;
		UpdateMgr.Inst.StartSequence (SetupBenefitsAnimation ());
	}

	IEnumerator SetupBenefitsAnimation ()
	{
		BenefitEffect benefit = BenefitManager.Inst.CheckTotalBenefits (BenefitType.MULT_MORE_CARDS_COST);
		// Waits while the animator exists but is not ready. If it has been destroyed, the sequence
		// stops without showing anything.
		while (anim && !anim.isInitialized)
			yield return null;
		if (!anim)
			yield break;

		if (benefit != null)
		{
			perkIcon.SetActive(benefit.isClubBenefit);
			vipIcon.SetActive(benefit.isVIPBenefit);
			anim.SetTrigger ("show");
		}
	}
}
