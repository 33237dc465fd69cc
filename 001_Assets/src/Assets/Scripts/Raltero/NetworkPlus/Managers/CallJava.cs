using UnityEngine;

// Calls static methods of the game's Android plugin; elsewhere there is no Java side and the calls do nothing.
public static class CallJava
{
	public static AndroidJavaObject CurrentActivity
	{
		get
		{
#if UNITY_ANDROID && !UNITY_EDITOR
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
#else
			return null;
#endif
		}
	}

	public static T CallStatic<T>(string className, string methodName, params object[] args)
	{
#if UNITY_ANDROID && !UNITY_EDITOR
		using (AndroidJavaClass javaClass = new AndroidJavaClass(className))
		{
			return javaClass.CallStatic<T>(methodName, args);
		}
#else
		return default(T);
#endif
	}

	public static void CallStatic(string className, string methodName, params object[] args)
	{
#if UNITY_ANDROID && !UNITY_EDITOR
		using (AndroidJavaClass javaClass = new AndroidJavaClass(className))
		{
			javaClass.CallStatic(methodName, args);
		}
#endif
	}
}
