/*
 * Gives access to the text and width of a label inside a clipped panel, and looks both children up
 * by path on every access. Setting LineWidth also sets the panel's clip width (the z of clipRange)
 * to the same value, so the clipped view stays as wide as the wrapped text.
 */
using UnityEngine;

public class ScrollingText : MonoBehaviour
{
    #region Properties

    private UILabelEx TextLabel
    {
        get { return UnityUtils.FindChildByPath(this.gameObject, "ClippedViewPanel/TextLabel").GetComponent<UILabelEx>(); }
    }

    private UIPanel ClippedViewPanel
    {
        get { return UnityUtils.FindChildByPath(this.gameObject, "ClippedViewPanel").GetComponent<UIPanel>(); }
    }

    public string Text
    {
        get { return TextLabel.text; }
        set { TextLabel.text = value; }
    }

    public int LineWidth
    {
        get { return TextLabel.lineWidth; }
        set
        {
            Vector4 clipRange = this.ClippedViewPanel.clipRange;
            ClippedViewPanel.clipRange = new Vector4(clipRange.x, clipRange.y, value, clipRange.w);
            TextLabel.lineWidth = value;
        }
    }

    #endregion
}
