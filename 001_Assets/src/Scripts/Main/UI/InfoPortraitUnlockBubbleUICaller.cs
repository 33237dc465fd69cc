/*
 * Shows a portrait unlock info bubble anchored to this object on its nearest parent canvas, with
 * no reference rect and no change to any button state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class InfoPortraitUnlockBubbleUICaller : InfoBubbleBase {

    public anchorPoints anchor;
    public Vector3 anchorOffset;

    Transform canvas;

    public override void ShowBubbleInfo() {
        base.ShowBubbleInfo();

        canvas = GetComponentInParent< Canvas >().transform;

        UpdateMgr.Inst.StartSequence(DoShowBubbleInfo());
    }

    IEnumerator DoShowBubbleInfo() {
        InfoBubbleUIController.Inst.DisplayPortraitUnlockBubble(transform, canvas, anchorOffset, anchor, null);
        yield return null;
    }
}
