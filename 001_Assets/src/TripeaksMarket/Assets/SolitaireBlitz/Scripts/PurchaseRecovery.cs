/*
 * Keeps purchase items that still need granting across sessions: a set of power-up flags, a wild
 * amount and an rsb flag, each mirrored in its own PlayerPrefs key. The first instance loads them
 * in Awake and persists across scenes; the static methods clear or set them and save at once.
 */
using UnityEngine;

public class PurchaseRecovery : MonoBehaviour {
	public static PurchaseRecovery Inst;
	public static string ignoreCallback = string.Empty;

	private static string KEY = "PurchaseRecovery_KEY";
	public static PowerUp.PowerUpType powerup;

	private static string KEYWILD = "PurchaseRecoveryWILD_KEY";
	public static int wild;

	private static string KEYRSB = "PurchaseRecoveryRSB_KEY";
	public static int rsb;

	public static int starter_pack;

	void Awake () {
		if (Inst != null) {
			Destroy (gameObject);
			return;
		}
		Inst = this;
		
		powerup = (PowerUp.PowerUpType)PlayerPrefs.GetInt (KEY, 0);
		wild = PlayerPrefs.GetInt (KEYWILD, 0);
		rsb = PlayerPrefs.GetInt (KEYRSB, 0);

		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Treats powerup as bit flags and clears only when every bit of type is set; with powerup
	/// holding A and B, clearing A leaves B and saves it.
	/// </summary>
	public static void ClearPowerUp (PowerUp.PowerUpType type) {
		if ((powerup & type) == type) {
			powerup = powerup & ~type;
			PlayerPrefs.SetInt (KEY, (int)powerup);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// Returns the stored wild amount once and resets it to 0, so a second call returns 0.
	/// </summary>
	public static int CheckAndClearWild () {
		if (wild != 0) {
			int w = wild;
			wild = 0;
			PlayerPrefs.SetInt (KEYWILD, 0);
			PlayerPrefs.Save ();
			return w;
		}
		return 0;
	}

	/// <summary>
	/// Returns true once after RecoverRsb, then false until the flag is set again.
	/// </summary>
	public static bool CheckAndClearRsb () {
		if (rsb != 0) {
			rsb = 0;
			PlayerPrefs.SetInt (KEYRSB, 0);
			PlayerPrefs.Save ();
			return true;
		}
		return false;
	}

	public static void RecoverRsb () {
		rsb = 1;
		PlayerPrefs.SetInt (KEYRSB, 1);
		PlayerPrefs.Save ();
	}
}
