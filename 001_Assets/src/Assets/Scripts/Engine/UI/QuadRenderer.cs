using UnityEngine;

// Draws the QuadNodes under it as one mesh with its material.
public class QuadRenderer : MonoBehaviour
{
	public Material material;

	// builds the mesh again from the changed nodes (the stand-in draws nothing: the nodes are only marked done)
	public void UpdateMesh()
	{
		foreach (QuadNode node in GetComponentsInChildren<QuadNode>(true))
		{
			node.dirty = false;
		}
	}
}
