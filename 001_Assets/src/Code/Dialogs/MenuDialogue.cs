/*
 * Closes the dialogue by restarting the second TweenScale on this object and, if present, the
 * second TweenAlpha under the overlay; OnClose and HardwareBackPressed both route there, and Start
 * hides panel and overlay.
 */
using UnityEngine;
using Raltero.Api;

public class MenuDialogue : MonoBehaviour {
	public GameObject dialogueOverlay;
		
	void Start(){
		DisablePanel ();
	}
	
	public void OnEnable() {
	}
	//========Pressed buttons============================
	// this will be used by multiple panels, each panel will have different close functions.
	public void OnClose() {
		CloseDialoguePanel ();
	}
	//========Close Functions ===========================
	private void CloseDialoguePanel() {
		TweenScale[] serviceTerms_ScaleTweens = gameObject.GetComponents<TweenScale>();
		TweenAlpha[] dialogueOverlayAlphaTweens = dialogueOverlay.GetComponentsInChildren<TweenAlpha>();
		
		// An enabled close tween means a close is already playing, so repeated calls return early.
		if (serviceTerms_ScaleTweens[1].enabled == true)
			return;
		
		serviceTerms_ScaleTweens[1].Reset ();
		serviceTerms_ScaleTweens[1].enabled = true;
		// Index 1 is only touched when the overlay has at least two alpha tweens.
		if (dialogueOverlayAlphaTweens.Length > 1) {
			dialogueOverlayAlphaTweens[1].Reset ();
			dialogueOverlayAlphaTweens[1].enabled = true;
		}
	}
	//========Call Backs==================================
	private void HardwareBackPressed() {
		CloseDialoguePanel ();
	}
	//========Utility Functions ==========================//
	public void DisablePanel(){
		dialogueOverlay.SetActive (false);
		gameObject.SetActive (false);
	}

}
