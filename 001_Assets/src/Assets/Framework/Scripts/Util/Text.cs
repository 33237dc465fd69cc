using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public enum Language
{
	English,
	French,
	Italian,
	German,
	Spanish,
}

// The game's localised strings: Resources/Text/<Language> holds a JSON object of key -> text.
public class Text : MonoBehaviour
{
	public static Text Inst;

	public Language currentLanguage = Language.English;
	public bool isReady;

	Dictionary<string, string> strings = new Dictionary<string, string>();

	void Awake()
	{
		Inst = this;
		Load(currentLanguage);
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	void Load(Language language)
	{
		TextAsset asset = Resources.Load<TextAsset>("Text/" + language);
		if (asset == null)
		{
			Debug.LogWarning("Text: no strings for " + language);
			strings = new Dictionary<string, string>();
		}
		else
		{
			strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
		}
		isReady = true;
	}

	public string this[string key]
	{
		get
		{
			string value;
			if (key != null && strings.TryGetValue(key, out value))
			{
				return value;
			}
			Debug.LogWarning("Text: missing string " + key);
			return key;
		}
	}

	public bool Contains(string key)
	{
		return key != null && strings.ContainsKey(key);
	}

	public string TranslateIfContains(string key)
	{
		return Contains(key) ? strings[key] : key;
	}

	public string TranslateWithFallback(string key, string fallback)
	{
		return Contains(key) ? strings[key] : fallback;
	}
}
