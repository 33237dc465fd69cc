/*
 * Drives the VIP rainbow meter by rotating rainbowProgressionObj around z, counting the "points /
 * target" text up, and setting the current and next level badges. The meter's empty position is z
 * = 160 and its full position is z = 0; SetRainbowMeterToAngle measures from 160, and the
 * last-level sweep ends at 0. SetProgression starts the rotation sequence, which in turn starts
 * the text counter in its own sequence. isRainbowProgressing is true while a rotation runs, so
 * callers can yield on WaitForRainbowProgressionToComplete. The three handles are kept so
 * StopAllCoroutineHandles can stop every sequence this class starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VIPRainbowController : MonoBehaviour
{
    [SerializeField] 
    public Transform rainbowEndIndicator;

    [SerializeField] 
    public GameObject rainbowProgressionObj;

    [SerializeField] 
    public GameObject lastLevelCloudsCover; // cloud gameobject

    [SerializeField] 
    public GameObject nextLevelCloudsCover;

    [SerializeField] 
    public UnityEngine.UI.Text statusText;

    [SerializeField] 
    public GameObject currLevelVIPBadge;

    [SerializeField] 
    public GameObject nextLevelVIPBadge;

    /// <summary>
    /// Set to true only by UpdateProgression when its angle is positive, and by
    /// LastLevelRainbowProgression; each clears it when it finishes.
    /// </summary>
    [SerializeField]
    public bool isRainbowProgressing;

    [SerializeField]
    public ParticleSystem smallRainbow1, smallRainbow2; // using particle because of the lil bit of extra trail like particles

    [SerializeField]
    public ParticleSystem largeRainbow1, largeRainbow2;

    /// <summary>
    /// Multiplies the per-frame Lerp factor in UpdateProgression, so a higher value closes the gap
    /// faster.
    /// </summary>
    public float progressionSpeed = 1f;

    /// <summary>
    /// Passed by ref into UpdateMgr.StartSequence, which can write the running handle back here for
    /// StopAllCoroutineHandles.
    /// </summary>
    public CoroutineHandle rainbowVisualProgressionHandle = null;
    public CoroutineHandle rainbowTextProgressionHandle = null;
    public CoroutineHandle rainbowLastLevelProgressionHandle= null;

    public void SetRainbowProgressIndicatorSize(bool showLargeScale = true)
    {
        if (showLargeScale)
        {
            largeRainbow1.gameObject.SetActive(true);
            largeRainbow2.gameObject.SetActive(true);
            smallRainbow1.gameObject.SetActive(false);
            smallRainbow2.gameObject.SetActive(false);
        }
        else
        {
            largeRainbow1.gameObject.SetActive(false);
            largeRainbow2.gameObject.SetActive(false);
            smallRainbow1.gameObject.SetActive(true);
            smallRainbow2.gameObject.SetActive(true);
        }
    }

    public void SetInitialStatus(int targetDelta)
    {
        // The count always starts at 0: a targetDelta of 500 shows "0 / 500". Nothing is written
        // unless both the meter object and the text are assigned.
        int currVIPPt = 0;
        if (rainbowProgressionObj != null && statusText != null)
        {
            statusText.text = currVIPPt.ToString() + " / " + targetDelta.ToString();
        }
    }

    public void ToggleTextStatus(bool toggle)
    {
        statusText.enabled = toggle;
    }

    /// <summary>
    /// Both badges are activated. When canSetNextLevel is false, the next badge keeps its previous
    /// label; otherwise currLevel 4 gives labels "4" and "5".
    /// </summary>
    public void SetVIPLevelStatus(int currLevel, bool canSetNextLevel)
    {
        if (!currLevelVIPBadge.activeSelf)
        {
            currLevelVIPBadge.SetActive(true);
        }

        if (!nextLevelVIPBadge.activeSelf)
        {
            nextLevelVIPBadge.SetActive(true);
        }
        
        var curVBC = currLevelVIPBadge.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>();

        if (curVBC != null)
        {
            curVBC.SetBadgeText(currLevel.ToString());
        }

        if (canSetNextLevel)
        {
            var nVBC = nextLevelVIPBadge.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>();

            if (nVBC != null)
            {
                nVBC.SetBadgeText((currLevel + 1).ToString());
            }
        }
    }

    public void DeactivateVIPBadge()
    {
        this.currLevelVIPBadge.SetActive(false);

        if (this.nextLevelVIPBadge != null)
        {
            this.nextLevelVIPBadge.SetActive(false);
        }
    }

    public void PlayRiseUp()
    {
        var nVBC = nextLevelVIPBadge.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>();

        if (nVBC != null)
        {
            nVBC.PlayRisingText();
        }
    }

    public void PlayScaleAnim()
    {
        var cVBC = currLevelVIPBadge.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>();

        if(cVBC != null)
        {
            cVBC.PlayScaleAnim();
        }
            
        var nVBC = nextLevelVIPBadge.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>();

        if (nVBC != null)
        {
            nVBC.PlayScaleAnim();
        }
    }

    /// <summary>
    /// Sets the auto rainbow progress
    /// </summary>
    public void SetProgression(float angle, int targetDeltaPts, int currentProgressionPoints, int pointsToAdd)
    {
        // With no meter object nothing starts at all, including the text counter, because that
        // counter is launched from inside UpdateProgression.
        if (rainbowProgressionObj != null)
        {
            UpdateMgr.Inst.StartSequence(ref this.rainbowVisualProgressionHandle, gameObject, UpdateProgression(angle, currentProgressionPoints, pointsToAdd, targetDeltaPts));
        }
    }

    private IEnumerator UpdateProgression(float targetAngle, int currentProgressionPoints, int pointsToAdd, int targetDelta)
    {
        // The text counter starts before the angle check, so it runs even when the meter does not
        // move, and it runs independently of the rotation.
        UpdateMgr.Inst.StartSequence(ref this.rainbowTextProgressionHandle,
            this.gameObject, this.UpdateMainRainbowStatusText(currentProgressionPoints, pointsToAdd, targetDelta));

        // A targetAngle of 0 or below leaves the rotation and isRainbowProgressing unchanged.
        if (targetAngle > 0f)
        {
            Vector3 curr = rainbowProgressionObj.transform.eulerAngles;
            // The goal z is the gap between the current z and targetAngle: with current z 160 and
            // targetAngle 40, the meter rotates toward z = 120.
            float angleChange = Mathf.Abs(curr.z - targetAngle);
            // Zeroes x and y while keeping z, so the distance check below compares only the z
            // rotation.
            rainbowProgressionObj.transform.eulerAngles = new Vector3(0f, 0f, rainbowProgressionObj.transform.eulerAngles.z);

       
            Vector3 target = new Vector3(0f, 0f, angleChange);

            isRainbowProgressing = true;
            float zAngle = rainbowProgressionObj.transform.eulerAngles.z;

            while (true)
            {
                rainbowProgressionObj.transform.eulerAngles = new Vector3(0f, 0f, zAngle);

                // lerp to the target progressively by the frame
                if (Vector3.Distance(rainbowProgressionObj.transform.eulerAngles, target) > 0.1f)
                {
                    rainbowProgressionObj.transform.eulerAngles = Vector3.Lerp(rainbowProgressionObj.transform.eulerAngles, target, Time.smoothDeltaTime * progressionSpeed);
                }
                else
                {
                    rainbowProgressionObj.transform.eulerAngles = target;
                    break;
                }

                zAngle = rainbowProgressionObj.transform.eulerAngles.z;
                yield return null;
            }

            isRainbowProgressing = false; 
        }
    }

    private IEnumerator UpdateMainRainbowStatusText(int currentProgressionPoints, int pointsToAdd, int targetDeltaPts)
    {
        // The timer advances at twice the frame time against a 2-second duration, so the count
        // takes about one second. With current 100 and 50 to add, halfway through the text shows
        // "125 / target".
        int target = (currentProgressionPoints + pointsToAdd);

        float duration = 2f;
        int increment = 0;
        for (float timer = 0f; timer < duration; timer += Time.deltaTime * 2f)
        {
            float progress = timer / duration;
            increment = (int)Mathf.Lerp((float)currentProgressionPoints, (float)target, progress);
            statusText.text = increment.ToString() + " / " + targetDeltaPts.ToString();
            yield return null;
        }

        // The loop ends before progress reaches 1, and the cast truncates, so the exact final
        // total is written here.
        statusText.text = target.ToString() + " / " + targetDeltaPts.ToString();
    }

    public void ResetRainbowMeter()
    {
        // z = 160 is the meter's empty position.
        this.rainbowProgressionObj.transform.eulerAngles = new Vector3(0f, 0f, 160f);
    }

    public void SetRainbowMeterToAngle(float angle)
    {
        // The angle is measured from empty: 40 gives z = 120.
        this.rainbowProgressionObj.transform.eulerAngles = new Vector3(0f, 0f, 160f - angle);
    }

    public void SetRainbowMeterStatusText(int points, int target)
    {
        this.statusText.text = points + " / " + target;
    }

    /// <summary>
    /// Returns on the first step when no progression is running.
    /// </summary>
    public IEnumerator WaitForRainbowProgressionToComplete()
    {
        while (this.isRainbowProgressing)
        {
            yield return null;
        }
    }

    public IEnumerator LastLevelRainbowProgression()
    {
        // The flag is raised before the reset, so waiters block for the whole sweep.
        this.isRainbowProgressing = true;

       
        this.ResetRainbowMeter();

        Vector3 target = new Vector3(0f, 0f, 0f);
        this.rainbowProgressionObj.transform.eulerAngles = new Vector3(0f, 0f, this.rainbowProgressionObj.transform.eulerAngles.z);

        float duration = 3f;

        // Lerp the transform into place to target
        for (float timer = 0f; timer < duration; timer += Time.deltaTime)
        {
            float progress = timer / duration;
            this.rainbowProgressionObj.transform.eulerAngles = Vector3.Lerp(this.rainbowProgressionObj.transform.eulerAngles, target, progress);
            yield return null;
        }

        this.rainbowProgressionObj.transform.eulerAngles = new Vector3(0f, 0f, 0f);

        this.isRainbowProgressing = false;
        yield return null;
    }

    /// <summary>
    /// Swaps the cloud covers and hides the text before starting the sweep, whose handle is stored
    /// for StopAllCoroutineHandles.
    /// </summary>
    public void SetLastLevelRainbowState()
    {
        this.lastLevelCloudsCover.SetActive(true);
        this.nextLevelCloudsCover.SetActive(false);
        this.ToggleTextStatus(false);

        UpdateMgr.Inst.StartSequence(
            ref this.rainbowLastLevelProgressionHandle,
            this.gameObject, 
            this.LastLevelRainbowProgression()
        );
    }

    public void StopAllCoroutineHandles()
    {
        // isRainbowProgressing is not changed here, so it keeps whatever value a stopped sequence
        // last set.
        UpdateMgr.Inst.StopSequence(this.rainbowVisualProgressionHandle);
        this.rainbowVisualProgressionHandle = null;

        UpdateMgr.Inst.StopSequence(this.rainbowTextProgressionHandle);
        this.rainbowTextProgressionHandle = null;

        UpdateMgr.Inst.StopSequence(this.rainbowLastLevelProgressionHandle);
        this.rainbowLastLevelProgressionHandle = null;
    }
}
