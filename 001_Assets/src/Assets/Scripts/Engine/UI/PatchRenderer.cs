using UnityEngine;

// Draws a bent quad patch (a card's face) in the order of its sorting pivot. The stand-in draws nothing.
public class PatchRenderer : MonoBehaviour
{
	public Transform sortingPivot;

	public Transform root
	{
		get { return transform; }
	}

	// the mesh is not drawn: nothing to measure
	public void RecalculateBounds(bool includeChildren)
	{
	}
}
