/*
 * Button component that opens the shared chest info bubble for the perk it belongs to. Start
 * caches its rects and its original anchor settings and takes a reference rect from an enclosing
 * ScrollRect. ShowBubbleInfo disables the button, skips the bubble when the button lies outside
 * that rect, and otherwise looks up the gift box through a parent PerkMeterUIController or
 * ClubPerkListItem and hands it to InfoBubbleUIController.Inst. Both paths re-enable the button
 * after waitTime seconds and restore the anchor and offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(Button))]
public class InfoChestBubbleUICaller : InfoBubbleBase
{
    public anchorPoints anchor;
    public Vector3 anchorOffset;
    public RectTransform referenceRect;

    private Transform canvas;
    private Button bubbleButton;
    private RectTransform bubbleRect;
    /// <summary>
    /// Saved in Start and written back after each display, so the inspector anchor and offset take
    /// effect again.
    /// </summary>
    private Vector3 origAnchorOffset;
    private anchorPoints origAnchor;
    private PerkModel perk;
    private PerkCfgData perkCfg;
    private GiftBoxCfg giftbox;
    /// <summary>
    /// Button cooldown in seconds; it is separate from how long the bubble itself stays open.
    /// </summary>
    private float waitTime = 1.0f;

    void Start()
    {
        bubbleButton = GetComponent<Button>();
        bubbleRect = GetComponent<RectTransform>();
        origAnchorOffset = anchorOffset;
        origAnchor = anchor;

        ScrollRect refScrollRect = GetComponentInParent<ScrollRect>();
        referenceRect = FindRefRect(refScrollRect);
    }

    public override void ShowBubbleInfo()
    {
        base.ShowBubbleInfo();

        bubbleButton.interactable = false;
        // The canvas is looked up on every call rather than cached.
        canvas = GetComponentInParent<Canvas>().transform;

        if (referenceRect != null)
        {
            // A button scrolled outside the reference rect shows no bubble, but still waits out
            // the cooldown before becoming interactable again.
            if (!Ixviro.V1_1.ScrollHelper.IsInside(bubbleRect, referenceRect, false))
            {
                UpdateMgr.Inst.StartSequence(DoWaitToReactivateButton());
                return;
            }
        }

        // The PerkMeterUIController parent is checked first, so it wins when both parents are
        // present.
        if (GetComponentInParent<PerkMeterUIController>() != null)
        {
            perkCfg = GetComponentInParent<PerkMeterUIController>().perkCfg;
            giftbox = GiftBoxDBCfg.Inst.GetGiftBoxById(perkCfg.giftboxId);
        }
        else if (GetComponentInParent<ClubPerkListItem>() != null)
        {
            perk = GetComponentInParent<ClubPerkListItem>().perk;
            perkCfg = perk.GetCfg();
            giftbox = GiftBoxDBCfg.Inst.GetGiftBoxById(perkCfg.giftboxId);
        }
        else
        {
            // With neither parent there is no gift box to show, so the button is re-enabled at
            // once.
            Debug.Log("No Club Perk List Item available");
            bubbleButton.interactable = true;
            return;
        }

        UpdateMgr.Inst.StartSequence(DoShowBubbleInfo());
    }

    IEnumerator DoShowBubbleInfo()
    {
        InfoBubbleUIController.Inst.DisplayInfoChestBubble(this.transform, canvas, giftbox, anchorOffset, anchor, referenceRect);

        yield return new WaitForSeconds(waitTime);

        anchorOffset = origAnchorOffset;
        anchor = origAnchor;
        bubbleButton.interactable = true;

        yield return null;
    }
    IEnumerator DoWaitToReactivateButton()
    {
        yield return new WaitForSeconds(waitTime);

        anchorOffset = origAnchorOffset;
        anchor = origAnchor;
        bubbleButton.interactable = true;

        yield return null;
    }

}
