using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an image downloaded from a url on the UI Image of its object. Downloaded sprites are kept for reuse.
/// </summary>
public class UrlToUIImage : MonoBehaviour
{
	public string url;

	public event Delegates.Action onDoneDownloading;

	class CachedSprite
	{
		public Sprite sprite;
		public DateTime expires;
	}

	static readonly Dictionary<string, CachedSprite> cache = new Dictionary<string, CachedSprite>();

	public CoroutineHandle DownloadImage(string url)
	{
		this.url = url;
		return UpdateMgr.Inst.StartSequence(gameObject, DoDownloadImage(url));
	}

	public void GetSprite(string url, Delegates.Action<Sprite> onSprite)
	{
		UpdateMgr.Inst.StartSequence(gameObject, DoGetSprite(url, onSprite));
	}

	// cacheExpiration: days the image is kept
	public static void PreCacheImage(string url, Delegates.Action onDone, int cacheExpiration)
	{
		UpdateMgr.InstGuaranteed.StartSequence(DoLoad(url, DateTime.Now.AddDays(cacheExpiration), null, onDone));
	}

	IEnumerator DoDownloadImage(string url)
	{
		yield return DoLoad(url, DateTime.MaxValue, delegate (Sprite sprite)
		{
			if (sprite != null && this.url == url)
			{
				Image image = GetComponent<Image>();
				if (image != null)
				{
					image.sprite = sprite;
				}
			}
		}, null);

		if (onDoneDownloading != null)
		{
			onDoneDownloading();
		}
	}

	IEnumerator DoGetSprite(string url, Delegates.Action<Sprite> onSprite)
	{
		yield return DoLoad(url, DateTime.MaxValue, onSprite, null);
	}

	// Hands on the cached sprite, or downloads it first; a failed download hands on null.
	static IEnumerator DoLoad(string url, DateTime expires, Delegates.Action<Sprite> onSprite, Delegates.Action onDone)
	{
		Sprite sprite = null;
		CachedSprite cached;
		if (!string.IsNullOrEmpty(url) && cache.TryGetValue(url, out cached) && cached.expires > DateTime.Now)
		{
			sprite = cached.sprite;
		}
		else if (!string.IsNullOrEmpty(url))
		{
			using (WWW www = new WWW(url))
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					Texture2D texture = www.texture;
					sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					cache[url] = new CachedSprite { sprite = sprite, expires = expires };
				}
				else
				{
					TPL.Warn(string.Format("Image download failed for {0}: {1}", url, www.error));
				}
			}
		}

		if (onSprite != null)
		{
			onSprite(sprite);
		}
		if (onDone != null)
		{
			onDone();
		}
	}
}
