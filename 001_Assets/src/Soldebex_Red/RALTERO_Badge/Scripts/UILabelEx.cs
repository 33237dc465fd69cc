// The game's NGUI label (ScrollingText's text line).
public class UILabelEx : UILabel
{
}
