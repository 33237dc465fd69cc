/*
 * Loads an image by file name from the application cache folder. When loading returns a texture,
 * it is put on this object's UITexture; otherwise the existing texture stays.
 */
using System.IO;
using UnityEngine;

using Raltero.Api;

public class ReplaceUITextureFromCache : MonoBehaviour
{
	public string customTexture = "dashboard.loadingscreen.jpg";

	void Start ()
	{
		string textureFilename = Path.Combine(RalteroApplication.CacheFolder, customTexture);

		TextureLoader.LoadTexture(textureFilename, LoadTextureComplete);
	}

	private void LoadTextureComplete (Texture texture)
	{
		if(texture != null)
		{
			UITexture uiTexture = GetComponent<UITexture>();
			if(uiTexture != null)
				uiTexture.mainTexture = texture;
		}
	}
}
