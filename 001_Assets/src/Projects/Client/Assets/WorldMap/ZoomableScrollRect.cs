using UnityEngine;
using UnityEngine.UI;

// a scroll rect whose content can be zoomed; RestoreDefault puts the zoom back as it was at start.
public class ZoomableScrollRect : ScrollRect
{
    private Vector3 defaultScale = Vector3.one;

    protected override void Awake()
    {
        base.Awake();
        if (content != null) {
            defaultScale = content.localScale;
        }
    }

    public void RestoreDefault()
    {
        if (content != null) {
            content.localScale = defaultScale;
        }
    }
}
