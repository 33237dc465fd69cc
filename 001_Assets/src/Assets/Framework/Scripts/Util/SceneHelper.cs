using UnityEngine;

public static class SceneHelper
{
	// a restart of the game: the helpers keep nothing static
	public static void StaticCleanup()
	{
	}

	// a Transform stands for its GameObject
	public static void Destroy(Object obj, float delay = 0f)
	{
		if (obj is Transform)
		{
			obj = ((Transform)obj).gameObject;
		}
		Object.Destroy(obj, delay);
	}

	public static T Duplicate<T>(this T original) where T : Object
	{
		return (T)Object.Instantiate(original);
	}

	public static T DuplicateOrReuseOnReload<T>(T original) where T : Object
	{
		return Duplicate(original);
	}

	// makes an inactive object run its Awake
	public static void EnsureInitialized(GameObject go)
	{
		if (!go.activeSelf)
		{
			go.SetActive(true);
			go.SetActive(false);
		}
	}

	public static void EnableRenderersRecursively(Transform root, bool enable)
	{
		foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = enable;
		}
	}

	public static void ToggleRenderersRecursively(Transform root)
	{
		foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = !r.enabled;
		}
	}

	public static T FastGetComponentInChildren<T>(this GameObject go) where T : Component
	{
		return go.GetComponentInChildren<T>();
	}

	public static T GetComponentInChildrenIncludingDisabled<T>(this GameObject go) where T : Component
	{
		T[] all = go.GetComponentsInChildren<T>(true);
		return all.Length > 0 ? all[0] : null;
	}

	public static T GetComponentInChildrenIncludingDisabled<T>(Component root) where T : Component
	{
		return GetComponentInChildrenIncludingDisabled<T>(root.gameObject);
	}

	public static T GetOrAddComponent<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	// the camera that draws the layer (activeOnly: an enabled one on an active object)
	public static Camera GetMainCamera(int layer, bool activeOnly = false)
	{
		foreach (Camera cam in Camera.allCameras)
		{
			if ((cam.cullingMask & (1 << layer)) != 0 && (!activeOnly || cam.isActiveAndEnabled))
			{
				return cam;
			}
		}
		return Camera.main;
	}

	// the object survives scene loads
	public static void Immortalize(GameObject go)
	{
		go.transform.SetParent(null, true);
		Object.DontDestroyOnLoad(go);
	}

	public static T SearchUpwardsFor<T>(Transform start, Transform stop = null) where T : Component
	{
		for (Transform t = start; t != null && t != stop; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null)
			{
				return c;
			}
		}
		return null;
	}
}
