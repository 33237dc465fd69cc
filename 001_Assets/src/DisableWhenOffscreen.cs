using UnityEngine;

// Shows or hides a map object that the map keeps inactive while it is off screen.
public static class DisableWhenOffscreen
{
	// hidden whether or not it is on screen
	public static void SetInactiveEvenIfOnscreen(GameObject go)
	{
		go.SetActive(false);
	}

	// shown again (off screen the map hides it)
	public static void SetActiveIfOnscreen(GameObject go)
	{
		go.SetActive(true);
	}
}
