/*
 * Slides the in-game toolbar between two local y positions, fades a dark overlay, and pauses or
 * resumes the application to match. Awake registers the in-game service, the back-key callback and
 * a state-change handler, then hides the object; OnDestroy removes all three. Button presses and
 * the back key go through ToggleToolbarSlide, which acts only from a settled state and marks the
 * toolbar Busy. The SpringPanel onFinished callback then settles it again by reading which tab
 * button is active.
 */
using System.Collections;
using UnityEngine;
using Raltero.Api;
using Raltero.Core.Services; 

public class ToolbarController_InGame : ToolbarController {
	public GameObject darkOverlayPanel;
	public GameObject tabButtonOpen;
	public GameObject tabButtonClosed;
	public UIButton tabButtonScript;
	
	private float closedPositionY = 130f;
	/// <summary>
	/// This field is private and nothing in this class writes it, so it keeps the float default 0
	/// and the open toolbar springs to local y 0.
	/// </summary>
	private float openPositionY;
	private Transform cachedTransform;
	/// <summary>
	/// Busy covers the spring animation, and ToggleToolbarSlide ignores it, so a tap during a slide
	/// does nothing.
	/// </summary>
	private enum ToolbarStates {
		Open = 0,
		Closed,
		Busy
	}
	private ToolbarStates currentToolbarState;
	
	private void Awake () {
		cachedTransform = gameObject.transform;
		currentToolbarState = ToolbarStates.Closed;
		RalteroApplication.Instance.AddService(typeof(IInGameServices), new InGameServices());
		RalteroApplication.Instance.AddHardwareBackEventCallback (HardwareBackCallback);
		RalteroApplication.Instance.StateChange += HandleRalteroApplicationInstanceStateChange;
		// Registration happens before hiding, so the back key and the exit service still work
		// while the toolbar is inactive.
		gameObject.SetActive (false);
	}
	
	public void HandleRalteroApplicationInstanceStateChange(object sender, Raltero.Utils.Events.ValueChangedEventArgs<RalteroApplicationState> e){
		// Only a toolbar settled open is closed. If CloseToolbar's own assignment of Resumed
		// raises this event again, the state is already Busy and nothing happens.
		if (e.Value == RalteroApplicationState.Resumed && currentToolbarState == ToolbarStates.Open){
			ToggleToolbarSlide();
		}
	}
	
	private void OnDestroy() {
		RalteroApplication.Instance.Remove(typeof(IInGameServices));
		RalteroApplication.Instance.RemoveHardwareBackEventCallback (HardwareBackCallback);
		RalteroApplication.Instance.StateChange -= HandleRalteroApplicationInstanceStateChange;
	}
	
	//===========Callbacks==========================//
	
	private void HardwareBackCallback() {
		// The back key acts like the home button and asks the service registered in Awake to query
		// exiting the game.
		OnHomePressed ();
	}

	//========Pressed Buttons============================//
	
	public void OnTabReleased() {
		ToggleToolbarSlide ();
	}
	
	public void OnHomePressed() {
		RalteroApplication.Instance.GetService<IInGameServices>().QueryExitGame ();
	}
	
	public void OnHelpPressed() {
		// Toggling before help closes an open toolbar, which also resumes the application. From a
		// closed state it opens the toolbar instead.
		ToggleToolbarSlide ();
		Debug.Log ("RalteroApplication.Instance.CoreApplication.ShowHelp();");
		RalteroApplication.Instance.CoreApplication.ShowHelp ();
	}
	
	//========Functions ==================================//
	
	public void ToggleToolbarSlide(){
		if (currentToolbarState == ToolbarStates.Closed){
			OpenToolbar();
		}else if (currentToolbarState == ToolbarStates.Open){
			CloseToolbar();
		}
	}
	
	private void OpenToolbar() {
		darkOverlayPanel.SetActive (true);

		// Overlay tweens are picked by child order: index 1 fades in on open and index 0 fades out
		// on close, so at least two TweenAlpha components must keep that order.
		TweenAlpha[] overlayAlphaTweens = darkOverlayPanel.GetComponentsInChildren<TweenAlpha>();

		tabButtonOpen.SetActive (true);
		tabButtonClosed.SetActive (false);
		SpringPanel.Begin(gameObject, new Vector3(cachedTransform.localPosition.x, openPositionY, cachedTransform.localPosition.z), 8f);
		// SpringPanel.Begin adds the component if it is missing, so it is fetched only after the
		// call, and onFinished is reset on each slide to end the Busy state.
		gameObject.GetComponent<SpringPanel>().onFinished = ToolbarFinishedTweening;
		
		overlayAlphaTweens[1].Reset ();
		overlayAlphaTweens[1].enabled = true;
		
		currentToolbarState = ToolbarStates.Busy;
		tabButtonScript.isEnabled = false;
		// The overlay collider is on only while the toolbar is open, so outside taps land on the
		// overlay. CloseToolbar turns it off before the fade-out.
		darkOverlayPanel.GetComponentInChildren<Collider> ().enabled = true;
        RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Paused;
	}
	
	private void CloseToolbar() {
		darkOverlayPanel.SetActive (true);
		darkOverlayPanel.GetComponentInChildren<Collider> ().enabled = false;
		TweenAlpha[] overlayAlphaTweens = darkOverlayPanel.GetComponentsInChildren<TweenAlpha>();
		
		tabButtonOpen.SetActive (false);
		tabButtonClosed.SetActive (true);
		SpringPanel.Begin(gameObject, new Vector3(cachedTransform.localPosition.x, closedPositionY, cachedTransform.localPosition.z), 8f);
		gameObject.GetComponent<SpringPanel>().onFinished = ToolbarFinishedTweening;
		tabButtonScript.isEnabled = false;
		
		overlayAlphaTweens[0].Reset ();
		overlayAlphaTweens[0].enabled = true;
		
		currentToolbarState = ToolbarStates.Busy;
        RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Resumed;
	}
	
	private void ToolbarFinishedTweening() {
		// The last open or close decides the settled state. For example, after CloseToolbar
		// tabButtonOpen is inactive, so the state becomes Closed.
		currentToolbarState = tabButtonOpen.activeSelf ? ToolbarStates.Open : ToolbarStates.Closed;
		tabButtonScript.isEnabled = true;
	}
	
	public void DisableOverlay() {
		darkOverlayPanel.SetActive (false);
	}
	
	/// <summary>
	/// Starts a half-second button lockout and reports whether y is within 1 unit of a resting
	/// position. For example, 129.5 is near the closed 130 and returns true, while 60 returns
	/// false.
	/// </summary>
	private bool IsTap() {
		StartCoroutine (DisableButton ());
		if ( cachedTransform.localPosition.y > openPositionY-1 && cachedTransform.localPosition.y < openPositionY+1 ||
		    cachedTransform.localPosition.y > closedPositionY-1 && cachedTransform.localPosition.y < closedPositionY+1 ) {
			return true;
		}
		return false;	
	}
	
	/// <summary>
	/// After the lockout, y snaps to the resting value of the settled state. While Busy, the spring
	/// keeps control.
	/// </summary>
	private IEnumerator DisableButton() {
		tabButtonScript.isEnabled = false;
		yield return new WaitForSeconds(0.5f);
		tabButtonScript.isEnabled = true;
		if (currentToolbarState == ToolbarStates.Closed){
			cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, closedPositionY, cachedTransform.localPosition.z);
		}else if (currentToolbarState == ToolbarStates.Open){
			cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, openPositionY, cachedTransform.localPosition.z);
		}
		yield return 0;
	}
}
