using UnityEngine;

namespace Ixviro.V1_0
{
	// Keeps an object where it looks from the main camera while moving it nearer:
	// Apply puts it at zFactor of the way from the camera to its parent's origin, scaled by zFactor.
	public class euLocator : MonoBehaviour
	{
		public float zFactor = 1f;

		public void Apply()
		{
			Transform cam = Camera.main.transform;
			Vector3 origin = transform.parent != null ? transform.parent.position : Vector3.zero;
			transform.position = cam.position + (origin - cam.position) * zFactor;
			transform.localScale = Vector3.one * zFactor;
		}
	}
}
