// Stands in for NGUI's UISprite: a widget; no drawing.
public class UISprite : UIWidget
{
}
