using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using Ixviro.V1_1;
using System.Linq;

[RequireComponent(typeof(BetterButton))]
public class InfoMemberBubbleUICaller : InfoBubbleBase {

    public anchorPoints anchor;
    public Vector3 anchorOffset;
    public RectTransform referenceRect;

    float waitTime = 1f;

    Transform canvas;
    BetterButton bubbleButton;
    RectTransform bubbleRect;

    Vector3 origAnchorOffset;
    anchorPoints origAnchor;

    ClubMemberModel memberInfo;
    ClubModel    clubInfo;

	void Start () {
        bubbleButton = GetComponent<BetterButton>();
        bubbleRect = GetComponent<RectTransform> ();

        origAnchorOffset = anchorOffset;
        origAnchor = anchor;

        ScrollRect scroll = GetComponentInParent<ScrollRect>();
        referenceRect = FindRefRect( scroll );
	}

    public override void ShowBubbleInfo() {
        base.ShowBubbleInfo();

        // Disable the button while the tooltip is shown;
        // it is re-enabled after a short delay.
        bubbleButton.interactable = false;
        canvas = GetComponentInParent< Canvas >().transform;

        // If bubble position is not within the scrollers visible area,
        // then prevent tooltip from showing
        if( referenceRect != null && 
            !Ixviro.V1_1.ScrollHelper.IsInside( bubbleRect, referenceRect ) ) {
            // Slight delay and then call below to re-enable button
            UpdateMgr.Inst.StartSequence(gameObject, DoWaitToReactivateButton());

            return;
        }

        if( GetComponent< ClubMemberEntryV2UI >() != null ) {
            memberInfo = GetComponent< ClubMemberEntryV2UI >().clubMember;
            clubInfo = GetComponent<ClubMemberEntryV2UI>().curClub;
        }

        UpdateMgr.Inst.StartSequence(gameObject, DoShowBubbleInfo());     
    }

    IEnumerator DoShowBubbleInfo() {
        InfoBubbleUIController.Inst.DisplayClubMemberBubble(transform, canvas, anchorOffset, anchor, memberInfo, clubInfo, referenceRect);

        yield return waitTime; 

        // reset
        anchorOffset = origAnchorOffset;
        anchor = origAnchor;

        bubbleButton.interactable = true;
    }

    IEnumerator DoWaitToReactivateButton() {
        // Slight delay before interactable again
        yield return waitTime; 

        // reset
        anchorOffset = origAnchorOffset;
        anchor = origAnchor;

        bubbleButton.interactable = true;
    }
}
