using UnityEngine;

// Several handlers may listen to the engine's log: each one added is called for every message.
public static class LogCallbacks
{
	public static void Add(Application.LogCallback callback)
	{
		Application.logMessageReceived += callback;
	}
}
