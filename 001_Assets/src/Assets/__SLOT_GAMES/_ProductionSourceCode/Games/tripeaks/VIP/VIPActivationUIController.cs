/*
 * Drives the VIP activation screen as a single-instance UI panel. When showing starts, it hides
 * the VIP main panel if that panel is up, sends an analytics event, fills the coin label and
 * pauses the back button. When the show finishes, it starts loading the activation passes and
 * binds the back button to OnClickExit; that binding is removed after the hide. Exiting picks a
 * return screen from the two click-source flags: the overview, the inbox, or otherwise the VIP
 * main panel. The overview and main-panel returns show the target without animation behind an
 * activity indicator, then hide this panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Ixviro.V1_1;
using Raltero.Api;

public class VIPActivationUIController : UIBaseController {

	public static VIPActivationUIController Inst;

	public VIPActivationController activationController;
	public UnityEngine.UI.Text coinText;

	public bool isClickedFromOverview;
	public bool isClickedFromKahunaUpsell;

	/// <summary>
	/// Hands the live instance to action: the first delegate tells PrefabInstance.UseType when the
	/// instance exists, and the second passes Inst to the callback; callOnFailure and
	/// activityIndicator are passed through unchanged.
	/// </summary>
	public static void LoadAndCall( Delegates.Action<VIPActivationUIController> action, bool callOnFailure=false, bool activityIndicator=true ) {
		PrefabInstance.UseType<VIPActivationUIController>( delegate() { return VIPActivationUIController.Inst != null; }, 
		                                                                           delegate() { action( VIPActivationUIController.Inst ); }, callOnFailure, activityIndicator, 0 );
	}

	/// <summary>
	/// The first instance becomes Inst; a later one destroys only this component, not its
	/// GameObject, and still runs the camera assignment below.
	/// </summary>
	void Awake() {
		if (Inst == null){
			Inst = this;
				
		} else {
			Destroy(this);
		}
        
		this.gameObject.GetComponent<Canvas> ().worldCamera = Camera.main;
	}

	/// <summary>
	/// Clears Inst only when it points at this object, so destroying a duplicate leaves the live
	/// instance registered.
	/// </summary>
	void OnDestroy() {
		if (Inst == this) {
			Inst = null;
		}
	}

	protected override void OnDidStartShow () {
		base.OnDidStartShow ();

		// Clears the main panel's initializeMainGame hide setting before hiding it, so that hide
		// runs with the flag off.
		if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing ()) {
			VIPMainUIController.HideVIPMainCfg.initializeMainGame = false;
			VIPMainUIController.Inst.Hide();
		}


		TripeaksAnalyticsV2.SendUIEvent ("vip","activate_show");

		SetUserCoinText ();


		// The back button stays paused for the show animation; it is resumed and bound to
		// OnClickExit only in OnDidFinishShow.
		HardwareEventsUtils.PauseBackBtn ();
	}
	
	protected override void OnDidFinishShow () {
		base.OnDidFinishShow ();

		UpdateMgr.Inst.StartSequence(VIPMainController.Inst.LoadupActivationPasses ());

		HardwareEventsUtils.ResumeBackBtn ();
		HardwareEventsUtils.RegisterBackBtnEvent("VIPActivationUIController", OnClickExit);

	}
	
	protected override void OnDidStartHide () {
		base.OnDidStartHide ();
	}
	
	protected override void OnDidFinishHide () {
		base.OnDidFinishHide ();
		
		HardwareEventsUtils.UnregisterBackBtnEvent("VIPActivationUIController", OnClickExit);
	}

	public void OnClickExit() {
		UpdateMgr.InstGuaranteed.StartSequence(ExitSequence());
	}

	IEnumerator ExitSequence() {

		// isClickedFromOverview wins when both flags are set; each of the first two branches
		// clears its own flag before hiding, so the next exit falls through to the main-panel
		// branch unless a flag is set again.
		if (isClickedFromOverview ) {
			//show overview, then activation

			if(VIPOverviewUIController.Inst == null) {
				VIPOverviewUIController.LoadAndCall(delegate(VIPOverviewUIController inst) { inst.Show(); });
			}
			// Waits a frame at a time until the overview instance exists, whether it was already
			// loaded or is being loaded above.
			while(VIPOverviewUIController.Inst == null) {
				yield return null;
			}

			RalteroApplication.Instance.PlatformProvider.StartActivity();

			// Shows the overview on its Idle animation with no transition, then keeps the platform
			// activity indicator up for 1.25 seconds more before stopping it.
			VIPOverviewUIController.Inst.showCfg.withAnimation = false;
			VIPOverviewUIController.Inst.showCfg.showAnimName = "Idle";
			yield return VIPOverviewUIController.Inst.WaitShow();

			yield return new WaitForSeconds(1.25f);

			((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();

			isClickedFromOverview = false;

			Hide();
		} else if (isClickedFromKahunaUpsell ) {

			// Opens the inbox only if it isn't loaded yet; this branch hides at once without
			// waiting for the inbox to appear.
			if (InboxUIController.Inst == null) {
				InboxUIController.LoadAndCall (delegate(InboxUIController inst) { inst.Show(); });
			}
			isClickedFromKahunaUpsell = false;
			Hide ();

		} else {

			if (VIPMainUIController.Inst == null) {				
				// The callback is empty and callOnFailure is true, so this call only loads the
				// main panel; the loop below waits for its instance.
				VIPMainUIController.LoadAndCall (delegate(VIPMainUIController inst) {}, true);
			}
			while (VIPMainUIController.Inst == null) {
				yield return null;
			}


			RalteroApplication.Instance.PlatformProvider.StartActivity ();

			VIPMainUIController.Inst.showCfg.withAnimation = false;
			VIPMainUIController.Inst.showCfg.showAnimName = "Idle";
			yield return VIPMainUIController.Inst.WaitShow ();

			yield return new WaitForSeconds (1.25f);

			((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity ();

			Hide ();

			// After hiding, the Kahuna character plays its exit animation when the VIP timer has
			// expired and its idle animation otherwise.
			if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing ()) {

				if (VIPMainController.Inst.HasVIPTimerExpired ()) {
					VIPMainUIController.Inst.PlayKahunaExit ();
				} else {
					VIPMainUIController.Inst.PlayKahunaIdle ();
				}
					
			}
		}
	}

	public bool IsShowing() {
		return panel != null && panel.activeSelf;
	}

	/// <summary>
	/// Does nothing when activationController is unset; otherwise VIPMainController fills it with
	/// the activation passes.
	/// </summary>
	public void ProcessVIPActivationPasses(){
		if(activationController!=null) {		

			VIPMainController.Inst.SetupActivationPasses(activationController);
			
		}
	}

	/// <summary>
	/// The n0 format adds group separators and drops decimals, e.g. 1234567 coins shows as
	/// 1,234,567 under an en-US culture.
	/// </summary>
	public void SetUserCoinText() {
		coinText.text = string.Format("{0:n0}", PlayerData.GetCoins());
	}
	
}
