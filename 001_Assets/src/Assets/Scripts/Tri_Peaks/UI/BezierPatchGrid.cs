using UnityEngine;

// One quad of a BezierPatchGrid; a disabled quad is not drawn.
[System.Serializable]
public class BezierPatchQuad
{
	public bool disabled;
}

// A grid of quads bent over a bezier patch; set dirty after changing them. The stand-in draws nothing.
public class BezierPatchGrid : MonoBehaviour
{
	public BezierPatchQuad[] quads = new BezierPatchQuad[0];
	public bool dirty;
}
