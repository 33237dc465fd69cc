/*
 * Survives scene loads so it can receive notification-open messages, and reports each as an
 * analytics event with a stable id derived from the message text.
 */
using UnityEngine;

public class LocalNotificationAnalytics : MonoBehaviour
{
	private void Awake()
	{
		DontDestroyOnLoad(gameObject);

	}

	public void OnLocalNotificationOpen(string msg)
	{
		string guid = "id_" + LocalNotificationAnalytics.GetDeterministicHashCode (msg);
		Debug.Log ("qa local opened: " + msg + " guid: " + guid);
		TripeaksAnalyticsV2.SendUIEvent ("local_notification", "opened", msg, guid);
	}

	/// <summary>
	/// Runs two djb2-style hashes (start 5381, multiply by 33, xor the character) over alternating
	/// characters, the last odd character going to hash1, and combines them with wrapping int
	/// arithmetic, so the same text gives the same value on every run.
	/// </summary>
	public static int GetDeterministicHashCode(string s){
		int hash1 = 5381;
		int hash2 = hash1;

		for (int i = 0, n = s.Length; i < n; i++){
			if (i == n - 1){
				hash1 = ((hash1 << 5) + hash1) ^  s[i];
				break;
			} else {
				hash1 = ((hash1 << 5) + hash1) ^  s[i];
				hash2 = ((hash2 << 5) + hash2) ^ s[++i];
			}
		}
		return hash1 + (hash2 * 1566083941);
	}

}
