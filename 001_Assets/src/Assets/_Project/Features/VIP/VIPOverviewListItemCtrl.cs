/*
 * Configures one VIP level row in the overview. SetListItem creates one benefit entry for each
 * string, marks it as new or changed against the previous level, and places it under the basic or
 * premium container. SetItemTray chooses between the buy-button tray with the current-level frame
 * and the points tray, which can add a pass-days badge and asks VIPMainController to fill in the
 * remaining points. VIPOverviewController calls these methods in order: SetBadgeText, then
 * SetListItem for each benefit type, then DeactivateAllTrays, then SetItemTray. PlayAnimation
 * waits until the badge Animator is ready before playing a state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VIPOverviewListItemCtrl : MonoBehaviour
{
    [SerializeField] public GameObject basicBenefits;
    [SerializeField] public GameObject premiumBenefits;
    [SerializeField] public GameObject benefitItemPrefab;
    [SerializeField] public GameObject vipBadge;
    [SerializeField] public GameObject BuyButtonTray;
    [SerializeField] public GameObject PointsGroupTray;
    [SerializeField] public GameObject currentLevelFrame;
    [SerializeField] public GameObject lauaObj;
    [SerializeField] public UnityEngine.UI.Text pointsLeftText;
    [SerializeField] public UnityEngine.UI.Text lauaBadgeText;
    [SerializeField] public Transform badgePI;

    public void SetListItem(int level,List<string> benefitsList, VIPOverviewBenefitType type, List<string> prevLevelBenefits)
    {
        // Each call hides the current-level frame; only a later SetItemTray with the buy tray
        // turns it back on.
        this.currentLevelFrame.SetActive(false);
        Debug.LogWarning("VIP.SetListItem: " + level + " count: " + (benefitsList == null ? 0 : benefitsList.Count) + " type: " + type );

        foreach (string b in benefitsList)
        {
            var obj = Instantiate(benefitItemPrefab);

            if (obj != null)
            {
                VIPMainController.BenefitDiff diff = new VIPMainController.BenefitDiff();

                // At level 1 every benefit counts as new. At higher levels the diff comes from
                // comparing this benefit against prevLevelBenefits.
                if (level == 1)
                {
                    diff.isNewType = true;
                }
                else 
                {
                    diff = VIPMainController.Inst.IsNewBenefit(prevLevelBenefits, b); // compare the benefit the current list with the previous
                }

                obj.GetComponent<VIPMainBenefitItemCtrl>().SetBenefitsForOverview(b, type,diff);

                if (type == VIPOverviewBenefitType.BASIC_BENEFITS)
                {
                    if (obj != null)
                    {
                        // The entry is parented first and its local transform reset afterwards, so
                        // it sits at the container's origin with unit scale.
                        obj.transform.SetParent(basicBenefits.transform); 
                        obj.transform.localScale = Vector3.one;
                        obj.transform.localRotation = Quaternion.identity;
                        obj.transform.localPosition = Vector3.zero;
                    }
                }
                else if (type == VIPOverviewBenefitType.PREMIUM_BENEFITS)
                {
                    if (obj != null)
                    {
                        obj.transform.SetParent(premiumBenefits.transform);
                        obj.transform.localScale = Vector3.one;
                        obj.transform.localRotation = Quaternion.identity;
                        obj.transform.localPosition = Vector3.zero;
                    }
                }
            }
        }
    }

    public void SetBadgeText(string text)
    {
        vipBadge.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>().SetBadgeText(text);
    }

    public void SetItemTray(int currlevel, int nextLevel, bool isBuyPointsTray)
    {
        // The badge is hidden first, so it shows only when the points-tray branch below finds a
        // positive day count.
        lauaObj.SetActive(false);
        if (isBuyPointsTray)
        {
            BuyButtonTray.SetActive(true);
            PointsGroupTray.SetActive(false);
            // Only the reached level's row gets the highlight frame, alongside the buy tray.
            currentLevelFrame.SetActive(true);
        }
        else
        {
            PointsGroupTray.SetActive(true);
            BuyButtonTray.SetActive(false);

            // LAUA Badge
            if (nextLevel > 1)
            {
                int laua = VIPLevelupCfgDB.Inst.GetDurationInDaysForPassBadge(nextLevel);

                if (laua > 0)
                {
                    lauaObj.SetActive(true);
                    SetLauaBadgeText(laua);
                }
            }
            

            // When VIPMainController is absent, pointsLeftText keeps whatever text it already had.
            if (VIPMainController.Inst != null)
            {
                VIPMainController.Inst.UpdateOverviewRemainingPoints(currlevel,nextLevel,false,this.pointsLeftText);
            }
        }
    }

    public void SetLauaBadgeText(int days)
    {
        // The day count is formatted into the localized template, and a "+" is put in front.
        lauaBadgeText.text = "+" + string.Format(Text.Inst["big-kahuna-pass"],days);
    }

    public void DeactivateAllTrays()
    {
        this.PointsGroupTray.SetActive(false);
        this.BuyButtonTray.SetActive(false);
    }

    public void PlayAnimation(string state)
    {
        // The coroutine runs through UpdateMgr tied to this GameObject, so it can play the state
        // after this call has already returned.
        UpdateMgr.Inst.StartSequence(this.gameObject,this.DoPlayAnimation(state));
    }

    private IEnumerator DoPlayAnimation(string state)
    {
        // Waits one frame per check, in stages: first until the badge holder is active, then until
        // it has a child, then until that child's Animator is initialized.
        while(badgePI && badgePI.gameObject.activeSelf == false)
        {
            yield return null;
        }

        while(badgePI && badgePI.childCount == 0)
        {
            yield return null;
        }

        var badge = badgePI.GetChild(0);
        var anim = badge.GetComponent<Animator>();

        while(anim && !anim.isInitialized)
        {
            yield return null;
        }

        yield return 2f;
        anim.Play(state);
    }
}

/// <summary>
/// Selects which container a benefit entry goes under, and is passed on to the benefit item itself.
/// </summary>
public enum VIPOverviewBenefitType
{
    BASIC_BENEFITS,
    PREMIUM_BENEFITS
}
