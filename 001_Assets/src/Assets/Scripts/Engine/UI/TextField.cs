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

	// text that is already translated
	public void DrawLocalizedText(string localizedText)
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
