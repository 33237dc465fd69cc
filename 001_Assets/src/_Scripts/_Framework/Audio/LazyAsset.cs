using System.Collections.Generic;
using UnityEngine;

// An asset named now and loaded on first use (from Resources, by its asset name), until unloaded.
public class LazyAsset : ScriptableObject
{
	public string assetBundleName;
	public string assetName;

	static readonly List<LazyAsset> loaded = new List<LazyAsset>();

	Object asset;

	public T GetAsset<T>() where T : Object
	{
		if (asset == null)
		{
			asset = Resources.Load<T>(assetName);
			if (asset != null)
			{
				loaded.Add(this);
			}
		}
		return asset as T;
	}

	public void Unload()
	{
		asset = null;
		loaded.Remove(this);
	}

	public static void UnloadAll()
	{
		foreach (LazyAsset a in loaded.ToArray())
		{
			a.Unload();
		}
	}
}
