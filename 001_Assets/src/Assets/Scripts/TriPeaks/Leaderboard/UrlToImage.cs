using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads an image from a url as a texture, for the quad-drawn (V1_0) UI.
/// </summary>
public class UrlToImage : MonoBehaviour
{
	public string url;

	public event Delegates.Action onDoneDownloading;

	// hands on the downloaded texture, or null when the download fails
	public void GetTexture(string url, Delegates.Action<Texture> onTexture)
	{
		this.url = url;
		UpdateMgr.Inst.StartSequence(gameObject, DoGetTexture(url, onTexture));
	}

	IEnumerator DoGetTexture(string url, Delegates.Action<Texture> onTexture)
	{
		Texture tex = null;
		using (WWW www = new WWW(url))
		{
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				tex = www.texture;
			}
		}

		if (onTexture != null)
		{
			onTexture(tex);
		}
		if (onDoneDownloading != null)
		{
			onDoneDownloading();
		}
	}
}
