using UnityEngine;

// The game is paused while its clock stands (Time.timeScale 0); UnpausedTimeScale is the pace it runs at otherwise.
public class PauseManager
{
	public static readonly PauseManager Inst = new PauseManager();

	public float UnpausedTimeScale = 1f;

	public bool IsPaused()
	{
		return Time.timeScale == 0f;
	}
}
