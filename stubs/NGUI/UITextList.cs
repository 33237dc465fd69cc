// Stands in for NGUI's UITextList: keeps its lines and shows those from the scroll offset on in its label.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public float maxWidth = 0f;
    public float maxHeight = 0f;

    protected List<string> mLines = new List<string>();
    protected float mScroll = 0f;

    public void Clear()
    {
        mLines.Clear();
        UpdateVisibleText();
    }

    public void Add(string text)
    {
        mLines.AddRange(text.Split('\n'));
        UpdateVisibleText();
    }

    protected void UpdateVisibleText()
    {
        if (textLabel == null) return;
        int maxLines = maxHeight > 0f ? Mathf.FloorToInt(maxHeight / textLabel.cachedTransform.localScale.y) : 100000;
        int offset = Mathf.RoundToInt(mScroll);
        if (maxLines + offset > mLines.Count) offset = Mathf.Max(0, mLines.Count - maxLines);

        StringBuilder final = new StringBuilder();
        for (int i = offset; i < mLines.Count && i - offset < maxLines; ++i)
        {
            if (final.Length > 0) final.Append("\n");
            final.Append(mLines[i]);
        }
        textLabel.text = final.ToString();
    }
}
