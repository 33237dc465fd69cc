/*
 * Opens or closes a menu panel by replaying a position tween and an overlay fade, then records the
 * result in isOpen. Tweens are looked up on every toggle: index 0 opens and index 1 closes. A
 * missing tween is logged instead of thrown.
 */
using System;
using UnityEngine;
using Raltero.Api;

public class MenuPanel : MonoBehaviour{
	public GameObject darkOverlayPanel;
	public bool isOpen = false;
	
	private TweenPosition[] panelPositionTweens;
	private TweenAlpha[] overlayAlphaTweens;
	
	//========Pressed buttons============================//

	public void TogglePanel(bool openPanel){
		// The overlay is activated first because GetComponentsInChildren skips inactive children
		// by default.
		darkOverlayPanel.SetActive (true);

		// collect any tweens for this panel
		try{
			overlayAlphaTweens = darkOverlayPanel.GetComponentsInChildren<TweenAlpha>();
		}
		catch (Exception e){
			Debug.Log ("MenuPanel.error: " + e);
		}
		
		try{
			panelPositionTweens = gameObject.GetComponentsInChildren<TweenPosition>();
		}
		catch (Exception e){
			Debug.Log ("MenuPanel.error: " + e);
		}
		
		if (openPanel == true){
			try{
				panelPositionTweens[0].Reset();
				panelPositionTweens[0].enabled = true;
				
				overlayAlphaTweens[0].Reset();
				overlayAlphaTweens[0].enabled = true;
			}
			catch(Exception e){
				Debug.Log ("MenuPanel.error: "+ e);
			}
		}else{
			try{
				panelPositionTweens[1].Reset();
				panelPositionTweens[1].enabled = true;
				
				overlayAlphaTweens[1].Reset();
				overlayAlphaTweens[1].enabled = true;
			}
			catch(Exception e){
				Debug.Log ("MenuPanel.error: "+ e);
			}
			
			// The back callback is removed only on closing, and removing it again on repeat closes
			// is harmless to the flow here.
			RalteroApplication.Instance.RemoveHardwareBackEventCallback(HardwareBackPressed);
		}
		
		isOpen = openPanel;
	}
	
	//========Callbacks==================================//
	
	private void HardwareBackPressed(){
		TogglePanel (false);
	}
	
	//========Utility Functions ==========================//
	
	public void DisableOverlay(){
		darkOverlayPanel.SetActive (false);
	}
}
