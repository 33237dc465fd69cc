/*
 * Runs a spinner mini-game as a chain of coroutines: an intro camera animation, a spin that waits
 * for the player to drop balls, a timed spin and a brake, then prize triggers, a reward panel and
 * an exit animation. Each stage starts the next one itself, so StartSpinIntro is the entry point.
 * The prize step resumes only when a SpinMiniGameTrigs trigger calls StartPrizeSequence.
 * Time.fixedDeltaTime is set finer while the spin runs and coarser once it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class SpinMiniGame : MonoBehaviour
{
    public static SpinMiniGame Inst;

    public GameObject spinPanel;
    public GameObject spinnerGO;
    public GameObject spinnerTrigs;
    public GameObject centerOBJ;
    public GameObject centerText;
    public GameObject[] ballGO;
    public GameObject[] resetPositions;
    public Animator camAnim;
    public Button dropButton;

    public Prize[] prizes;

    public int ballsToRelease = 1;
    public float spinTime = 8f;
    public float spinSpeed = 75f;
    public float brakeFactor = 10f;

    /// <summary>
    /// Physics step lengths: 0.02 s gives 50 steps per second during the spin, and 0.18 s gives
    /// about 5.6 per second afterwards.
    /// </summary>
    private float fixedTimeStepForSpin = 0.02f;
    private float fixedTimeStepForGame = 0.18f;

    /// <summary>
    /// Set by DropBalls and cleared by DoStartSpin once seen, so each spin waits for a new drop.
    /// </summary>
    private bool isBallsDropped;

    void Awake()
    {
        if (Inst == null)
        {
            DontDestroyOnLoad(gameObject);
            Inst = this;
        }
    }
    void onDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    void Start()
    {

    }

    public void StartSpinIntro()
    {
        Time.fixedDeltaTime = fixedTimeStepForSpin;
        StartCoroutine(DoStartSpinIntro());
    }

    /// <summary>
    /// Waits a tenth of a second, then polls the camera Animator's base layer every frame until it
    /// reports the idle state, which ends the intro.
    /// </summary>
    IEnumerator DoStartSpinIntro()
    {
        var isIntroDone = false;

        yield return new WaitForSeconds(0.1f);

        spinPanel.SetActive(true);

        Audiobox.Inst.DoPlayMusic("mus_spinIntro");

        camAnim.Play("show");

        while (true)
        {
            if (!isIntroDone)
            {
                isIntroDone = camAnim.GetCurrentAnimatorStateInfo(0).IsName("idle");
            }
            else
                break;

            yield return null;
        }

        StartSpinSequence();
    }

    public void StartSpinSequence()
    {
        StartCoroutine(DoStartSpinSequence());
    }

    IEnumerator DoStartSpinSequence()
    {
        Audiobox.Inst.DoPlayMusic("mus_spin");

        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(DoStartSpin());

        CheckForPrize();
    }

    public void StartPrizeSequence(int prizeID)
    {
        StartCoroutine(DoStartPrizeSequence(prizeID));
    }

    IEnumerator DoStartPrizeSequence(int id)
    {
        int prizeAmt = 0;

        Debug.Log("START PRIZE SEQUENCE: ID = "+id);

        // The first prize with a matching ID wins; with no match the amount stays 0.
        foreach(Prize p in prizes)
        {
            if(id == p.prizeID)
            {
                prizeAmt = p.prizeValue;
                break;
            }
        }

        yield return StartCoroutine(UIControllerSpinReward.Inst.ShowSpinReward(prizeAmt));

        StartSpinEndSequence();
    }

    /// <summary>
    /// Three phases at spinSpeed degrees per second about z: spin until the balls drop, spin for
    /// spinTime more seconds, then slow by brakeFactor per second until the speed goes negative.
    /// With 75 and 10 the brake lasts 7.5 s and turns about 281 degrees.
    /// </summary>
    IEnumerator DoStartSpin()
    {
        var time = 0f;
        var setSpeed = spinSpeed;
    
        SetReadyToDropButton();

        while (true)
        {
            if (isBallsDropped)
            {
                break;
            }

            spinnerGO.transform.Rotate(0, 0, setSpeed * Time.deltaTime);

            yield return null;
        }

        isBallsDropped = false;

        while (true)
        {
            if (time > spinTime)
            {
                break;
            }

            spinnerGO.transform.Rotate(0, 0, setSpeed * Time.deltaTime);
            time += Time.deltaTime;

            yield return null;
        }

        while (true)
        {
            if (setSpeed < 0)
            {
                break;
            }

            spinnerGO.transform.Rotate(0, 0, setSpeed * Time.deltaTime);
            setSpeed -= (brakeFactor * Time.deltaTime);

            yield return null;
        }
    }

    /// <summary>
    /// ballsToRelease must not exceed the length of ballGO, or of resetPositions, which is used on
    /// reset. One reveal sound plays per ball.
    /// </summary>
    void ActivateBalls()
    {
        for(int a = 0; a < ballsToRelease; a++)
        {
            ballGO[a].SetActive(true);
            Audiobox.Inst.DoPlaySFX("sfx_revealBalls");
        }
    }

    void DeactivateBalls()
    {
        for (int a = 0; a < ballsToRelease; a++)
        {
            ballGO[a].SetActive(false);
            ballGO[a].transform.localPosition = resetPositions[a].transform.localPosition;
        }
    }

    void CheckForPrize()
    {
        Debug.Log("Checking for Prize");
        ActivatePrizeTrigs();
    }

    public void ActivatePrizeTrigs()
    {
        spinnerTrigs.SetActive(true);
    }

    public void DeactivatePrizeTrigs()
    {
        spinnerTrigs.SetActive(false);
    }

    void StartSpinEndSequence()
    {
        Time.fixedDeltaTime = fixedTimeStepForGame;

        StartCoroutine(DoStartSpinEndSequence());
    }

    /// <summary>
    /// Fades the music out over 4 s, plays the camera hide animation and waits for its exit state
    /// before showing the base UI and putting the balls back.
    /// </summary>
    IEnumerator DoStartSpinEndSequence()
    {
        var isEnd = false;

        Audiobox.Inst.DoStopMusic(4f);

        camAnim.Play("hide");

        while (true)
        {
            if (!isEnd)
            {
                isEnd = camAnim.GetCurrentAnimatorStateInfo(0).IsName("exit");
            }
            else
                break;

            yield return null;
        }

        DCBaseUIController.LoadAndCall(dcui =>
        {
            dcui.Show();
        }, false, true);

        DeactivateBalls();
    }

    void SetReadyToDropButton()
    {
        centerOBJ.SetActive(false);
        centerText.SetActive(true);

        dropButton.interactable = true;
    }

    public void DropBalls()
    {
        dropButton.interactable = false;
        isBallsDropped = true;

        ActivateBalls();

        centerOBJ.SetActive(true);
        centerText.SetActive(false);
    }
}

[Serializable]
public class Prize
{
    public int prizeID;
    public int prizeValue;
    public UnityEngine.UI.Text prizeText;
}
