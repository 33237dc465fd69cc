/*
 * Shows an alert dialog at most once, tracked by a persisted flag. Awake makes the first instance
 * the static Inst and loads the flag; ShowSneakPreviewDialog checks the flag, sets and saves it,
 * then opens the dialog with this component's title, message and image settings.
 */
using UnityEngine;
using Ixviro.V1_1;

public class ClubSneakPreviewController : MonoBehaviour
{
	public const string SAVE_KEY = "ClubSneakPreviewData";

	public static ClubSneakPreviewController Inst;

	[HideInInspector]
	public string dialogTitle;
	[HideInInspector]
	public string dialogMessage;
	public float dialogImgScaleFactor = 1;
	[HideInInspector]
	public float dialogImgPosYDelta;
	[HideInInspector]
	public Sprite dialogImg;
	[HideInInspector]
	public Material dialogImgMat;

	ClubSneakPreviewData saveData;

	private class ClubSneakPreviewData : IStorable, IStorableRoot
	{
		public bool alreadyShown;

		public object Clone ()
		{
			return MemberwiseClone ();
		}

		void IStorableRoot.GetInfo (out string key)
		{
			key = SAVE_KEY;
		}
	}

	void Awake ()
	{
		if (Inst == null)
		{
			Inst = this;
			GamePrefs.Load (ref saveData);
		}
		else
		{
			Debug.LogWarning ("There is already an instance of ClubSneakPreviewController!");
		}
	}

	public CoroutineHandle ShowSneakPreviewDialog ()
	{
		if (saveData.alreadyShown)
		{
			// A null handle means no dialog was opened, so callers must check it before waiting on
			// it.
			return null;
		}

		// The flag is saved before the alert opens, so the preview counts as shown from this call
		// on.
		saveData.alreadyShown = true;
		GamePrefs.Save (saveData, true);

		return GenericDialog.Inst.Alert (dialogTitle, dialogMessage, "OK", null, DialogType.DIALOG, dialogImg, dialogImgScaleFactor, dialogImgPosYDelta, dialogImgMat, null);
	}
}
