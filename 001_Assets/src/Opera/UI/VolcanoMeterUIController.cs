/*
 * Sizes a meter fill's width from a progress value from 0 to 1, shrinking the fill as progress
 * rises. Setup stores the progress and applies it at once if the RectTransform is already cached.
 * Start waits two frames, caches the transform and a base size taken from the parent's height,
 * then applies any progress stored earlier.
 */
using System.Collections;
using UnityEngine;

public class VolcanoMeterUIController : MonoBehaviour
{
    public float baseSize;
    private RectTransform rectTran;
    private float curProgress = -1;

    private void Start()
    {
        UpdateMgr.Inst.StartSequence(DoWaitOneFrameForStart());
    }

    private IEnumerator DoWaitOneFrameForStart()
    {
        yield return null;
        // Two frames pass before the parent's rect height is read.
        yield return null;
        
        if (rectTran == null)
            InitializeFullChargeSize();
        
        // -1 marks that Setup has not been called yet, so there is nothing to apply.
        if (curProgress != -1)
            RealSetup();
    }
    
    public void Setup(float progress)
    {
        curProgress = progress;

        if (rectTran != null)
        {
            baseSize = rectTran.parent.GetComponent<RectTransform>().rect.height;
            RealSetup();
        }
    }

    #region Private Utility

    private void InitializeFullChargeSize()
    {
        rectTran = GetComponent<RectTransform>();
        baseSize = rectTran.parent.GetComponent<RectTransform>().rect.height;
        Debug.Log("base size is " + rectTran.rect.height);
    }

    private void RealSetup()
    {
        // The width is baseSize times (1 - progress), because Lerp clamps progress to the range 0
        // to 1. Example: base 200 and progress 0.25 give 150.
        rectTran.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(0, baseSize, 1 - curProgress));
    }
    
    #endregion
}
