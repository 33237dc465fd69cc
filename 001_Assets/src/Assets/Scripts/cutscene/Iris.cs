using System.Collections;
using UnityEngine;

public enum IrisType
{
	TransitionIn,
	TransitionOut,
}

// The circle wipe between scenes: TransitionOut closes to black, TransitionIn opens from it.
// It waits waitAfterFrames frames, stays unseen for waitBeforeVisible seconds, shows for waitBefore seconds,
// holds while 'wait' is set, then wipes for 'duration' and is done. Times are real time; the stand-in draws nothing.
public class Iris : MonoBehaviour
{
	public IrisType type = IrisType.TransitionOut;
	public float duration = 0.5f;
	public int waitAfterFrames;
	public float waitBefore;
	public float waitBeforeVisible;
	public bool wait;
	public bool destroyOnComplete = true;
	public bool done;

	IEnumerator Start()
	{
		for (int i = 0; i < waitAfterFrames; i++)
		{
			yield return null;
		}
		for (float t = 0f; t < waitBeforeVisible + waitBefore; t += RealTime.DeltaTime)
		{
			yield return null;
		}
		while (wait)
		{
			yield return null;
		}
		for (float t = 0f; t < duration; t += RealTime.DeltaTime)
		{
			yield return null;
		}
		done = true;
		if (destroyOnComplete)
		{
			Destroy(gameObject);
		}
	}
}
