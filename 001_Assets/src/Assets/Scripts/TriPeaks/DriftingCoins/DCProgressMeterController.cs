using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DCProgressMeterController : MonoBehaviour
{
    // RectTransform - Container - The width of this is replaced with the anchors below (X) and the actual width is used as the full progress meter charge point
    public RectTransform progressBarParentRectTran;
    // Game Object - Progress Bar - Height and Rights shouldn't need to be changed here.  Update Fade prefab instead
    private RectTransform progressBarTran;
    
    // Game Object - Progress Bar
    public GameObject progressBarGo;
    public GameObject glowTipGo;
    public GameObject glowBarFaintGo;
    public GameObject glowBarBrightGo;
    public Image meterImgUI;

    public Color disabledMeterColor;
    public Color activeMeterColor;
    public UnityEngine.UI.Text status;
    public float fullRight;
    public float left;
    
    private float curCharge = -1f;
    
    private void Start()
    {
        if (progressBarTran == null)
        {
            InitializeFullChargeSize();
        }

        // Progress Meter data has been sent.
        if (curCharge != -1f)
        {
            RealSetup();
        }
    }
    
    public float GetCurCharge()
    {
        return curCharge;
    }

    public void Setup(float progress)
    {
        curCharge = progress;

        if (progressBarTran != null)
        {
            RealSetup();
        }
    }
    
    public void EnableMeterFX(bool enable = true)
    {
        if (glowTipGo && glowBarFaintGo)
        {
            glowTipGo.SetActive (enable);
            glowBarFaintGo.SetActive (enable);
        }
    }

    private void InitializeFullChargeSize()
    {
        progressBarTran = progressBarGo.GetComponent<RectTransform>();

        // These will need to be set at runtime, as the anchor will change
        // the width of the progress meter, so the right point when
        // charging will change and thus the full right will change
        fullRight = 0f;
        left = 0f;

        progressBarTran.gameObject.SetActive(false);
    }

    private void RealSetup()
    {
        UpdateMgr.Inst.StartSequence(DoRealSetup(), SequenceType.Normal, false);
    }

    private System.Collections.IEnumerator DoRealSetup()
    {
        yield return null;

        if (progressBarTran != null)
        {
            // Turn on the Progress Bar on a Real Setup
            progressBarTran.gameObject.SetActive(true);

            // Currently this shows a meter that starts from Right to Left
            float curRight = Mathf.Lerp(progressBarParentRectTran.rect.width, fullRight, curCharge);
            float sizeDeltaX = -curRight - left;
            float posX = left;

            progressBarTran.sizeDelta = new Vector2(sizeDeltaX, progressBarTran.sizeDelta.y);
            progressBarTran.anchoredPosition = new Vector2(posX, progressBarTran.anchoredPosition.y);
        }
        else
        {
            TPL.Warn("DCProgressMeterController:DoRealSetup: progressBarTran should not be NULL");
        }
    }
    
    public CoroutineHandle AnimateProgressBar(int currentVal, int targetVal)
    {
        return UpdateMgr.Inst.StartSequence(this.gameObject, DoAnimateProgressBar(currentVal, targetVal), SequenceType.Normal, true, false);
    }

    private System.Collections.IEnumerator DoAnimateProgressBar(int currentVal, int targetVal)
    {
        if (currentVal > targetVal)
        {
            currentVal = targetVal;
        }

        float currProg = ((float)currentVal) / ((float)targetVal);

        EnableMeterFX(true);
        Jukebox.Inst.PlaySFX("SFX_bongo");

        if (status != null)
        {
            int counterVal = 0;

            for (float t = 0; t < 1; t += Time.deltaTime)
            {
                Setup(Mathf.Lerp(0f, currProg, t));

                counterVal = Mathf.RoundToInt(targetVal * Mathf.Lerp(0f, currProg, t));

                if (status != null)
                {
                    status.text = counterVal.ToString("N0") + "/" + targetVal.ToString("N0");
                }
                else
                {
                    yield break;
                }

                yield return null;
            }

            Setup(Mathf.Lerp(0f, currProg, 1f));

            counterVal = currentVal;

            if (status != null)
            {
                status.text = counterVal.ToString("N0") + "/" + targetVal.ToString("N0");
            }
            else
            {
                yield break;
            }
        }
        else
        {
            TPL.Warn("DCProgressMeterController:AnimateProgressBar: status should not be NULL");
        }

        yield return null;

        EnableMeterFX(false);
        Jukebox.Inst.FadeOutSFX("SFX_bongo");
        Jukebox.Inst.PlaySFX("SFX_bongo_end");
    }
}
