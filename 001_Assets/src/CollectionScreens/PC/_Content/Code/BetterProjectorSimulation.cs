using UnityEngine;
using UnityEngine.UI;

// The shine of a gold portrait: projects the portrait's sprite onto the shine image.
public class BetterProjectorSimulation : MonoBehaviour
{
	public Image projectedImage;

	public void Initialize(Sprite sprite)
	{
		projectedImage.sprite = sprite;
	}
}
