using UnityEngine;

// The legacy mesh text of the Ixviro UI: it shows currentText.
public class TextField : MonoBehaviour
{
	public string currentText;
	public Material material;
	public Color modColor = Color.white;
	public Color tint = Color.white;
	public Transform sortingPivot;
	public MaskPlane mask;

	public string text
	{
		get { return currentText; }
		set { DrawLocalizedText(value); }
	}

	public Transform Root
	{
		get { return transform; }
	}

	// text that is already translated; immediate: the mesh is built now, not at the end of the frame (nothing is drawn here)
	public void DrawLocalizedText(string localizedText, bool immediate = false)
	{
		currentText = localizedText;
	}

	// a string key, translated first
	public void DrawNonLocalizedText(string key)
	{
		DrawLocalizedText(Text.Inst != null ? Text.Inst.TranslateIfContains(key) : key);
	}

	// the mesh is not drawn: nothing to measure or flash
	public void RecalculateBounds()
	{
	}

	public void FlashMaterial()
	{
	}
}
