using System.IO;
using UnityEngine;

public static class UnityUtils
{
	// the first descendant of that name
	public static GameObject FindChild(GameObject go, string name)
	{
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			if (t != go.transform && t.name == name)
			{
				return t.gameObject;
			}
		}
		return null;
	}

	public static T FindComponent<T>(GameObject go, string childName) where T : Component
	{
		GameObject child = FindChild(go, childName);
		return child != null ? child.GetComponent<T>() : null;
	}

	public static GameObject FindChildByPath(GameObject go, string path)
	{
		Transform t = go.transform.Find(path);
		return t != null ? t.gameObject : null;
	}

	public static void EnableChildren(GameObject go, bool enable)
	{
		foreach (Transform child in go.transform)
		{
			child.gameObject.SetActive(enable);
		}
	}

	public static T GetOrCreateComponent<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	public static byte[] ReadFile(string path)
	{
		return File.ReadAllBytes(path);
	}
}
