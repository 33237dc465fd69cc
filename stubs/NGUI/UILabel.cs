// Stands in for NGUI's UILabel: holds its text and settings; no drawing.
using UnityEngine;

public class UILabel : UIWidget
{
    public string text { get; set; } = "";
    public UIFont font;
    public int lineWidth;
    public int maxLineCount;
    public bool supportEncoding = true;
    public UIFont.SymbolStyle symbolStyle = UIFont.SymbolStyle.Uncolored;
}
