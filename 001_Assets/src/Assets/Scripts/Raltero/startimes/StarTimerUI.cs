/*
 * Shows a game timer that can switch between a base value and a perk-boosted value. OnEnable
 * checks once whether an ADD_GAME_TIMER benefit exists. After that, Setup, SetTime and
 * SwitchPerkTimer pick which stored string to show, partly by whether the animator's layer 0 is in
 * the "PerkBonus_more_time_streak" state. PlayPerkAnimation fires the "show" trigger only from the
 * hide state.
 */
using UnityEngine;
using UnityEngine.UI;


public class StarTimerUI : MonoBehaviour
{
    public UnityEngine.UI.Text timerTextUI;
    public UnityEngine.UI.Text perkEffectTextUI;

    public Animator anim;

    private string beforePerkTimer;
    private string afterPerkTimer;

    bool hasBenefits;

    void OnEnable()
    {
        // Checked only when the object is enabled, so a benefit gained while it is active has no
        // effect until the next enable.
        hasBenefits = BenefitManager.Inst.CheckTotalBenefits(BenefitType.ADD_GAME_TIMER) != null;
    }

    public void Setup(string timerText, string perkTimerText, string effectText)
    {
        beforePerkTimer = timerText;
        afterPerkTimer = perkTimerText;

        perkEffectTextUI.text = effectText;

        if(gameObject.activeInHierarchy &&
           hasBenefits &&
           anim.GetCurrentAnimatorStateInfo(0).IsName("PerkBonus_more_time_streak"))
            timerTextUI.text = perkTimerText;
        else
            timerTextUI.text = beforePerkTimer;
    }

    public void SetTime(string time)
    {
        afterPerkTimer = time;

        if(!hasBenefits)
        {
            timerTextUI.text = time;
        }
        else
        {
            afterPerkTimer = time;
            if(anim.GetCurrentAnimatorStateInfo(0).IsName("PerkBonus_more_time_streak"))
                timerTextUI.text = time;
        }
    }

    public void PlayPerkAnimation(Ixviro.V1_0.Dispatcher sender = null)
    {
        if(hasBenefits &&
           anim.GetCurrentAnimatorStateInfo(0).IsName("PerkBonus_indicator_hide"))
            anim.SetTrigger("show");
    }

    public void SwitchPerkTimer()
    {
        timerTextUI.text = afterPerkTimer;
    }

}
