using UnityEngine;

// Values kept for the device (a keychain on the phone): null when never stored.
public static class PermanentStorage
{
	const string PREFIX = "PermanentStorage.";

	public static string Get(string key)
	{
		return PlayerPrefs.HasKey(PREFIX + key) ? PlayerPrefs.GetString(PREFIX + key) : null;
	}

	public static void Store(string key, string value)
	{
		PlayerPrefs.SetString(PREFIX + key, value);
		PlayerPrefs.Save();
	}
}
