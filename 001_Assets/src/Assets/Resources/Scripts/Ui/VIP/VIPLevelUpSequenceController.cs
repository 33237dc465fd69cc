/*
 * Plays the VIP level-up show as one coroutine that must be started from outside. It hides the
 * pass badge, shows the mini tikis and the Kahuna, then runs the badge, rainbow and badge-upgrade
 * animations strictly one after another by polling each Animator until it reaches the expected
 * state. Only then does it reveal the benefits, refresh the pass badge through VIPMainController
 * and finally enable the exit button. A static Inst keeps one live instance reachable from other
 * code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class VIPLevelUpSequenceController : MonoBehaviour
{
    public Animator levelUpBadge;
    public Animator levelUpRainbow;
    public Animator levelUpBenefits;
    public Animator KahunaAnim;
    public GameObject exitButton;

    public VIPBadgeItemCtrl badgeCtrl;

    public GameObject passBadgeObj;
    public UnityEngine.UI.Text passBadgeText;

    public static VIPLevelUpSequenceController Inst;
    public MiniTikiController[] MiniTikis;


    /// <summary>
    /// The first instance claims Inst; a later duplicate removes only this component, not its
    /// GameObject.
    /// </summary>
    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }

        else
        {
            Destroy(this);
        }

        // Requires a Canvas on the same GameObject.
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    /// <summary>
    /// Clears Inst only when it still points here, so destroying a duplicate does not drop the live
    /// instance.
    /// </summary>
    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public IEnumerator DoStartLevelUpShow(int fromLevel, int toLevel)
    {
        passBadgeObj.SetActive (false);

        Jukebox.Inst.PlaySFX("SFX_perfectGameBigWin");

        yield return 1.15f;
        
        // Player must see benefits
        SetUpMiniTikis();
        
        KahunaAnim.Play("BigKahuna_showUp");

        //swtich out the item text here
        badgeCtrl.SetBadgeText(fromLevel.ToString());

        yield return 0.3f;

        levelUpBadge.Play("Show");
        
        // Polls once per frame until the badge Animator reports Idle on layer 0, so the rainbow
        // never starts before the badge show ends.
        while (true)
        {
            AnimatorStateInfo component = levelUpBadge.GetCurrentAnimatorStateInfo(0);
            if (component.IsName("Idle"))
                break;
            yield return null;
        }

        levelUpRainbow.Play("ShowSpecial");
        while (true)
        {
            AnimatorStateInfo component2 = levelUpRainbow.GetCurrentAnimatorStateInfo(0);
            if (component2.IsName("Idle"))
                break;
            yield return null;
        }

        levelUpBadge.Play("Upgrade");
        Jukebox.Inst.PlaySFX("SFX_streakCongrats");
        badgeCtrl.SetBadgeText(toLevel.ToString());

        while (true)
        {
            AnimatorStateInfo component3 = levelUpBadge.GetCurrentAnimatorStateInfo(0);
            if (component3.IsName("UpgradeIdle"))
                break;
            yield return null;
        }

        passBadgeObj.SetActive (true);
        levelUpBenefits.Play("ShowForUpgrade");

        // fromLevel is what gets passed here, not toLevel.
        VIPMainController.Inst.UpdatePassBadge(fromLevel, passBadgeObj, passBadgeText);

        yield return 0.5f;
        exitButton.SetActive(true);
    }

    private void SetUpMiniTikis()
    {
        for(int i = 0; i < MiniTikis.Length; i++)
        {
            MiniTikis[i].SetPartyOn();
        }
    }
}
