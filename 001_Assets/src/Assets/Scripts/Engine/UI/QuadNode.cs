using UnityEngine;

// One textured quad of a QuadNode: its uv corners.
[System.Serializable]
public class QuadNodeQuad
{
	public Vector2 uv00;
	public Vector2 uv01;
	public Vector2 uv10;
	public Vector2 uv11;
}

// A set of quads drawn as one mesh; set dirty after changing them.
public class QuadNode : MonoBehaviour
{
	public QuadNodeQuad[] quads = new QuadNodeQuad[0];
	public bool dirty;
}
