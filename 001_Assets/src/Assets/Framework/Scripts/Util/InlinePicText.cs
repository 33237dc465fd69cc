// Draws already translated text that may hold inline pictures written [[name]] (e.g. [[tok]], the coin).
public static class InlinePicText
{
	public static void DrawLocalizedText(this UnityEngine.UI.Text label, string text)
	{
		label.text = text;
	}
}
