/*
 * Manages a popup that, each time it is enabled, uses the V2 panel when VIP is available and V1
 * otherwise, then forwards show and hide events to that panel's ThreeOffersPopupPanel. Only one
 * instance is kept; later instances log an error and destroy themselves.
 */
using UnityEngine;

/**
 * Manage UI for ThreeOffersPopup UI (MU30)
 */
public class ThreeOffersPopupUIController : Ixviro.V1_1.UIBaseController, IDIPSPanel
{
	public static ThreeOffersPopupUIController 	Inst;
	public GameObject							panelV1; // V1 popup
	public GameObject							panelV2; // V2 popup
	public bool									exitClicked;
	[HideInInspector] public ThreeOffersPopupPanel	threeOffersPopupPanel;
	
	void Awake ()
	{
		if (Inst != null) {
			Debug.LogError("Multiple instance of ThreeOffersPopupUI ...");
			Object.Destroy(gameObject);
			return;
		}
		Inst = this;
		GetComponent<Canvas> ().worldCamera = Camera.main;
	}

	void OnEnable() 
	{
		// Chosen on every enable, so the panel and animator follow the current VIP state.
		if (VIPManager.IsVIPAvailable()) {
			panel = panelV2;
		} else {
			panel = panelV1;
		}

		threeOffersPopupPanel = panel.GetComponent<ThreeOffersPopupPanel>();
		animator = panel.GetComponent<Animator>();
	}

	protected override void OnDidStartShow ()
	{
		base.OnDidStartShow ();
		exitClicked = false;

		if (threeOffersPopupPanel != null) {
			threeOffersPopupPanel.OnDidStartShow();
		}
	}

	protected override void OnDidStartHide ()
	{
		base.OnDidStartHide ();
	}

	protected override void OnDidFinishHide ()
	{
		base.OnDidFinishHide ();
		if (threeOffersPopupPanel != null) {
			threeOffersPopupPanel.OnDidFinishHide();
		}
	}

	protected override void OnInterruptShow ()
	{
		base.OnInterruptShow ();
		// An interrupted show is cleaned up the same way as a finished hide.
		if (threeOffersPopupPanel != null) {
			threeOffersPopupPanel.OnDidFinishHide();
		}
	}


	protected override void OnInterruptHide ()
	{
		base.OnInterruptHide();
	}

	public void OnCloseButtonClick() {
		// Set before Hide and cleared at each show, so it records whether the last show was closed
		// by this button.
		exitClicked = true;
		Hide ();
	}

	public bool IsShowing() {
		return panel.activeInHierarchy;
	}
}
