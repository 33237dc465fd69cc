using UnityEngine;

// Tells when the app goes to the background (true) and comes back (false).
public class SystemPause : MonoBehaviour
{
	static SystemPause inst;

	public event System.Action<bool> onPause;

	public static SystemPause Inst
	{
		get
		{
			if (inst == null)
			{
				GameObject go = new GameObject("SystemPause");
				DontDestroyOnLoad(go);
				inst = go.AddComponent<SystemPause>();
			}
			return inst;
		}
	}

	void OnApplicationPause(bool paused)
	{
		if (onPause != null)
		{
			onPause(paused);
		}
	}
}
