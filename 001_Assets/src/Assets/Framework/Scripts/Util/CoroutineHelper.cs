using System.Collections;
using UnityEngine;

public class CoroutineOptions
{
	public static readonly CoroutineOptions Default = new CoroutineOptions();
}

public static class CoroutineHelper
{
	public static CoroutineHandle StartCoroutine(IEnumerator routine, CoroutineOptions options = null)
	{
		return UpdateMgr.InstGuaranteed.StartSequence(routine);
	}

	// runs the action when the sequence that calls this ends, whether it finishes or is stopped
	public static void RegisterCleanup(Delegates.Action cleanup)
	{
		CoroutineHandle current = UpdateMgr.Current;
		if (current == null)
		{
			Debug.LogWarning("CoroutineHelper.RegisterCleanup called outside of a sequence");
			return;
		}
		if (current.cleanups == null)
		{
			current.cleanups = new System.Collections.Generic.List<Delegates.Action>();
		}
		current.cleanups.Add(cleanup);
	}

	public static void UnregisterCleanup(Delegates.Action cleanup)
	{
		CoroutineHandle current = UpdateMgr.Current;
		if (current != null && current.cleanups != null)
		{
			current.cleanups.Remove(cleanup);
		}
	}

	// runs the action once the yield value (seconds, a handle ...) has been waited for
	public static CoroutineHandle RunAfter(object wait, Delegates.Action action)
	{
		return StartCoroutine(DoRunAfter(wait, action));
	}

	static IEnumerator DoRunAfter(object wait, Delegates.Action action)
	{
		yield return wait;
		action();
	}
}
