/*
 * Deactivates its GameObject delay seconds after Start, by way of MonoBehaviour.Invoke.
 */
using UnityEngine;

public class HideAfterDelay : MonoBehaviour
{
  public float delay;

	// Use this for initialization
	void Start ()
	{
    Invoke("Hide",delay);
	}

  private void Hide()
  {
    gameObject.SetActive(false);
  }
}
