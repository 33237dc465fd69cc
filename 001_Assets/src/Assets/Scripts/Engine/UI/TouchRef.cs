using UnityEngine;

// A touch on the screen, seen through the camera that drew what was touched.
public class TouchRef
{
	public Vector2 screenPos;
	public Camera camera;

	// where the touch meets the plane of the given point (facing the camera)
	public Vector3 GetWorldPos(Vector3 reference)
	{
		Camera cam = camera != null ? camera : Camera.main;
		float depth = cam.WorldToScreenPoint(reference).z;
		return cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, depth));
	}
}
