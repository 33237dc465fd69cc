/*
 * Keeps a booster panel and its PowerUp buttons, publishes the first instance to wake as Inst, and
 * shows or hides the panel root on request.
 */
using UnityEngine;
using Ixviro.V1_1;

public class BoosterHUD : MonoBehaviour 
{
	public GameObject BoosterHUDGO = null;
	public PowerUp[] boosterButtons;

	public static BoosterHUD Inst = null;

	public static void LoadAndCall(Delegates.Action<BoosterHUD> action, bool callOnFailure=false, bool activityIndicator=true)
	{
		PrefabInstance.UseType<BoosterHUD>(
			() => Inst,
			() => action(Inst),
			callOnFailure, activityIndicator);
	}

	void Start()
	{

	}

	void Awake ()
	{
		if (Inst == null)
		{
			Inst = this;
		}

		// Needs a Canvas on this GameObject, which then renders with the main camera.
		this.GetComponent<Canvas>().worldCamera = Camera.main;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void Show()
	{
		if ((null != BoosterHUDGO) && (false == BoosterHUDGO.activeSelf))
		{
			BoosterHUDGO.SetActive(true);
		}
	}

	public void Hide()
	{
		if ((null != BoosterHUDGO) && (BoosterHUDGO.activeSelf))
		{
			BoosterHUDGO.SetActive(false);
		}
	}
}
