/*
 * Shows a portrait event info bubble anchored to this object, on the canvas above its enclosing
 * scroll view. The button is disabled when the bubble opens. After a wait, it is enabled again and
 * the anchor and offset go back to the values captured in Start. Start must have run before
 * ShowBubbleInfo, because it fetches the button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Ixviro.V1_1;

public class InfoPortraitEventBubbleUICaller : InfoBubbleBase {

    public anchorPoints anchor;
    public Vector3 anchorOffset;
    public RectTransform referenceRect;

    Transform           canvas;
    BetterButton        bubbleButton;
    RectTransform       bubbleRect;

    float waitTime = 1f;

    Vector3             origAnchorOffset;
    anchorPoints        origAnchor;

    void Start() {
        bubbleButton = GetComponent<BetterButton>();
        bubbleRect = GetComponent<RectTransform> ();

        // These snapshots are what each reset step restores anchor and anchorOffset to.
        origAnchorOffset = anchorOffset;
        origAnchor = anchor;
    }

    public override void ShowBubbleInfo() {
        base.ShowBubbleInfo();

        // Disable the button while the tooltip is shown;
        // it is re-enabled after a short delay.
        bubbleButton.interactable = false;
        // The canvas is searched for above the ScrollRect, so without a ScrollRect parent this
        // line throws.
        canvas = GetComponentInParent<ScrollRect>()
                    .GetComponentInParent<Canvas>().transform;

        UpdateMgr.Inst.StartSequence(gameObject, DoShowBubbleInfo());
    }

    IEnumerator DoShowBubbleInfo() {
        InfoBubbleUIController.Inst.DisplayPortraitEventBubble(transform, canvas, anchorOffset, anchor, referenceRect);

        yield return waitTime;

        // reset
        anchorOffset = origAnchorOffset;
        anchor = origAnchor;

        bubbleButton.interactable = true;

        yield return null;
    }

    IEnumerator DoWaitToReactivateButton() {
        // Slight delay before interactable again
        yield return waitTime;

        // reset
        anchorOffset = origAnchorOffset;
        anchor = origAnchor;

        bubbleButton.interactable = true;

        yield return null;
    }
}
