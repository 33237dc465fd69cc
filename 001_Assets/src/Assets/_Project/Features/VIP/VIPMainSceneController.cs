/*
 * Singleton that drives the VIP main scene's visuals by playing named Animator states on the
 * clock, the benefits panel, and the first child of the rainbow meter and kahuna objects, and by
 * switching the scene between day and night. PlayMiniTikiStates asks VIPMainController whether the
 * VIP timer has expired: while it has not, the scene goes to day, and once it has, to night. Each
 * switch sets the time-of-day objects, day and night roots, music and every mini tiki's party
 * state together. The Play*Anim methods ignore a null or empty state id, and the Play*Idle methods
 * play the "Idle" state.
 */
using UnityEngine;

public class VIPMainSceneController : MonoBehaviour
{
    public Animator clockAnim;
    public Animator benefitsAnim;
    public GameObject rainbowMeterObj;
    public GameObject kahunaObj;
    public GameObject[] TimeOfDayObjs;
    public GameObject vipNightObj;
    public GameObject vipDayObj;

    /// <summary>
    /// Claimed by the first instance to run Awake. A later instance destroys only this component,
    /// not its GameObject.
    /// </summary>
    public static VIPMainSceneController Inst; //singleton
    private void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
        else
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        // After this runs, Inst stays null until another instance runs Awake.
        if (Inst != null) Inst = null;
    }


    private enum TimeOfDay
    {

        Day,
        Night
    }

    public MiniTikiController[] miniTikis;

    public bool IsPlayingRainbowAnimation()
    {
        // Reads layer 0 of the Animator on the rainbow meter's first child, so it returns true
        // only while that layer's current state is named "Show"; Idle or any other state gives
        // false.
        return (rainbowMeterObj.transform.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Show"));
    }

    public void PlayEntrySound()
    {
        Jukebox.Inst.PlaySFX("SFX_perfectGameBigWin", 1f);
    }

    public void PlayKahunaAnim(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // The Animator is looked up again on every call, so kahunaObj must keep a first child that
        // carries an Animator.
        Animator kahunaAnim = kahunaObj.transform.GetChild(0).GetComponent<Animator>();
        kahunaAnim.Play(id);
    }

    public void PlayKahunaIdle()
    {
        Animator kahunaAnim = kahunaObj.transform.GetChild(0).GetComponent<Animator>();
        kahunaAnim.Play("Idle");
    }

    public void PlayRainbowAnim(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        Animator rainbowAnim = rainbowMeterObj.transform.GetChild(0).GetComponent<Animator>();
        rainbowAnim.Play(id);
    }

    public void PlayRainbowIdle()
    {
        Animator rainbowAnim = rainbowMeterObj.transform.GetChild(0).GetComponent<Animator>();
        rainbowAnim.Play("Idle");
    }

    public void PlayBenefitsAnim(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        benefitsAnim.Play(id);
    }

    public void PlayBenefitsIdle()
    {
        benefitsAnim.Play("Idle");
    }

    public void PlayClockAnim(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        clockAnim.Play(id);
    }

    public void PlayClockIdle()
    {
        clockAnim.Play("Idle");
    }

    public void PlayMiniTikiStates()
    {
        // A timer that has not expired means day (party on); an expired timer means night (party
        // off).
        if (!VIPMainController.Inst.HasVIPTimerExpired())
        {
            UpdateSceneToDay();
        }
        else
        {
            UpdateSceneToNight();
        }
    }

    public void UpdateSceneToDay()
    {
        // Passing false hides every TimeOfDayObjs entry, so those objects appear only in the night
        // scene.
        UpdateTimeOfDayObjs(false);
        vipDayObj.SetActive(true);
        vipNightObj.SetActive(false);
        Jukebox.Inst.PlayMusic("Music_vipDay", 1.2f);

        // Every mini tiki is switched on, so each entry in miniTikis must be assigned.
        for (int i = 0; i < miniTikis.Length; i++)
        {
            miniTikis[i].SetPartyOn();
        }
    }

    public void UpdateSceneToNight()
    {
        UpdateTimeOfDayObjs(true);
        vipDayObj.SetActive(false);
        vipNightObj.SetActive(true);
        Jukebox.Inst.PlayMusic("Music_vipNight", 1.2f);

        for (int i = 0; i < miniTikis.Length; i++)
        {
            miniTikis[i].SetPartyOff();
        }
    }

    /// <summary>
    /// Switch between day {false} and night {true}
    /// </summary>
    private void UpdateTimeOfDayObjs(bool isNight)
    {
        // Each object's active state is set to isNight, so the whole array is either all shown
        // (night) or all hidden (day).
        for (int i = 0; i < TimeOfDayObjs.Length; i++)
        {
            if (isNight)
            {
                TimeOfDayObjs[i].SetActive(true);
            }
            else
            {
                TimeOfDayObjs[i].SetActive(false);
            }
        }
    }
}
