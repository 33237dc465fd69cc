using UnityEngine;

// Time that runs on while the game is paused or slowed.
public static class RealTime
{
	public static double TimeNow
	{
		get { return Time.realtimeSinceStartup; }
	}

	public static float DeltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}

	public static float DeltaFor(TimeCategory category)
	{
		return category == TimeCategory.Game ? Time.deltaTime : DeltaTime;
	}
}
