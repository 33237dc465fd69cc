/*
 * Shows the undo price texts and then, in a sequence, reveals or hides a perk badge depending on
 * whether an undo-cost benefit is active.
 */
using Ixviro.V1_1;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UndoCostUI : MonoBehaviour
{
    public GameObject vipIcon, perkIcon;
    public UnityEngine.UI.Text priceTextUI;
    public UnityEngine.UI.Text perkEffectTextUI;
    public UnityEngine.UI.Text perkPriceTextUI;
    public Animator anim;

    public void SetupPrice(string price_, string perkPrice_ = null, string perkEffect_ = null)
    {
        priceTextUI.text = price_;
        perkPriceTextUI.text = perkPrice_;
        perkEffectTextUI.text = perkEffect_;
        UpdateMgr.Inst.StartSequence(SetupBenefitsAnimation(), SequenceType.Normal);
    }

    IEnumerator SetupBenefitsAnimation()
    {
        // The benefit is read once, before waiting, so the later branches act on this snapshot.
        var benefit = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_UNDO_COST);
        // The wait ends either when the animator is initialized or when it is destroyed; the next
        // line exits in the destroyed case.
        while (anim && !anim.isInitialized)
        {
            yield return null;
        }
        if (!anim) { yield break; }
        if (benefit != null)
        {
            // Each icon is toggled by the benefit's source, so both can be visible at once.
            vipIcon.SetActive(benefit.isVIPBenefit);
            perkIcon.SetActive(benefit.isClubBenefit);
            anim.SetTrigger("show");
        }
        else if (anim != null && anim.gameObject.activeInHierarchy)
        {
            anim.Play("PerkBonus_reduced_undo_hide");
        }
    }
}
