// Stands in for NGUI's UIWidget: a widget holding its colour alpha; no drawing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    UIPanel mPanel;

    public float alpha = 1f;

    public Transform cachedTransform { get { return transform; } }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            return mPanel;
        }
    }

    // Nothing is culled: a widget is visible while it is drawn at all.
    public bool isVisible { get { return true; } }

    // Size in the widget's local units, as NGUI's base widget has it.
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    // Centre pivot.
    public Vector2 pivotOffset { get { return new Vector2(-0.5f, 0.5f); } }
}
