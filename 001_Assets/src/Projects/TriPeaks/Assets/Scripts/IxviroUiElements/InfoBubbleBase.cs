using UnityEngine;
using UnityEngine.UI;

// Base of the info bubbles (tooltips) and of the buttons that call them up.
// The anchor names the corner of the bubble where its pointer sits, next to the caller.
public class InfoBubbleBase : MonoBehaviour
{
    public enum anchorPoints
    {
        TopLeft,
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
    }

    public virtual void ShowBubbleInfo()
    {
    }

    // the visible area of the scroll view the caller sits in
    protected RectTransform FindRefRect(ScrollRect scroll)
    {
        if (scroll == null)
        {
            return null;
        }
        return scroll.viewport != null ? scroll.viewport : scroll.GetComponent<RectTransform>();
    }

    protected static bool IsTop(anchorPoints anchor)
    {
        return anchor == anchorPoints.TopLeft || anchor == anchorPoints.TopCenter || anchor == anchorPoints.TopRight;
    }

    // pivots the bubble on its pointer corner and moves the pointer there
    protected void SetAnchorPoint(anchorPoints anchor, RectTransform bubbleRect, RectTransform pointerRect)
    {
        int column = (int)anchor % 3;
        Vector2 pivot = new Vector2(column * 0.5f, IsTop(anchor) ? 1f : 0f);
        bubbleRect.pivot = pivot;
        if (pointerRect != null)
        {
            pointerRect.anchorMin = pivot;
            pointerRect.anchorMax = pivot;
            pointerRect.localScale = new Vector3(1f, IsTop(anchor) ? 1f : -1f, 1f);
        }
    }

    // puts the bubble on the canvas at the caller, moved by the offset
    protected void PositionInfoBubble(GameObject bubbleObj, RectTransform bubbleRect, Transform caller, Transform canvas, Vector3 offset)
    {
        bubbleObj.transform.SetParent(canvas, true);
        bubbleRect.position = caller.position;
        bubbleRect.anchoredPosition3D += offset;
    }

    // a bubble that reaches out of the reference area above or below turns to open the other way
    protected anchorPoints ChangeAnchorBasedOnPosition(anchorPoints anchor, RectTransform bubbleRect, RectTransform refRect)
    {
        Vector3[] bubble = new Vector3[4];
        Vector3[] area = new Vector3[4];
        bubbleRect.GetWorldCorners(bubble);
        refRect.GetWorldCorners(area);
        // corners: 0 bottom left, 1 top left, 2 top right, 3 bottom right
        if (IsTop(anchor) && bubble[0].y < area[0].y)
        {
            return anchor + 3;
        }
        if (!IsTop(anchor) && bubble[1].y > area[1].y)
        {
            return anchor - 3;
        }
        return anchor;
    }

    protected Vector3 FlipAnchorYOffset(Vector3 offset)
    {
        return new Vector3(offset.x, -offset.y, offset.z);
    }

    protected string LocalizeText(string key)
    {
        return Text.Inst != null ? Text.Inst.TranslateIfContains(key) : key;
    }
}
