/*
 * Adds info actions to the slide-in panel: privacy, terms and help dialogs chosen by isPhone, plus
 * a rating prompt. Each dialog opens through OpenInfoPanel, which activates a shared dialogue
 * overlay and replays the first scale tween on the panel and the first fade on the overlay. It
 * then shows the panel. HandleDialogue is a static result callback that reports only failed
 * dialogue calls.
 */
using System;
using UnityEngine;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Utils;

public class MenuPanel_Info : MenuPanel {
	public GameObject privacyPanel_Tablet;
	public GameObject privacyPanel_Phone;
	public GameObject termsPanel_Tablet;
	public GameObject termsPanel_Phone;
	public GameObject helpPanel_Tablet;
	public GameObject helpPanel_Phone;
	public GameObject dialogueOverlay;
	
	private TweenScale[] infoPanelScaleTweens;
	private TweenAlpha[] dialogueOverlayAlphaTweens;
	public bool isPhone = false;
	
	//========Public Functions===========================//
	//========Pressed Buttons============================//

	public void OnPrivacyOpen() {
		// isPhone picks the phone or tablet variant of each dialog, and the terms and help
		// handlers repeat the same choice.
		if (isPhone)
			OpenInfoPanel (privacyPanel_Phone);
		else
			OpenInfoPanel (privacyPanel_Tablet);
	}

	public void OnTermsOpen() {
		if (isPhone)
			OpenInfoPanel (termsPanel_Phone);
		else
			OpenInfoPanel (termsPanel_Tablet);
	}

	public void OnHelpOpen() {
		if (isPhone)
			OpenInfoPanel (helpPanel_Phone);
		else
			OpenInfoPanel (helpPanel_Tablet);
	}
	
    public void OnRatePressed()
    {
        RalteroApplication.Instance.RalteroRatingService.MessageTitle = "We measure love in ratings";
        RalteroApplication.Instance.RalteroRatingService.Message = "Rate our app and show us how much you love Starlight Halls!";
        RalteroApplication.Instance.RalteroRatingService.RateText = "Rate It!";
        RalteroApplication.Instance.RalteroRatingService.CancelText = "No Thanks";
        
        // add service
        if (!RalteroApplication.Instance.HasService(typeof(IRalteroRatingService)))
        {
            RalteroApplication.Instance.AddService(typeof(IRalteroRatingService), new RalteroRatingService());
        }
        
        // The configured TimeSpans are cut to whole days before being passed with the login count,
        // so 2.9 days becomes 2.
        int daysToShowDialogReminder = (int)RalteroApplication.Instance.RalteroConfiguration.RateAfterDaysReminder.TotalDays;
        int numOfSessionsTorate = RalteroApplication.Instance.RalteroConfiguration.RateAfterLogins;
        int daysTillShowDialogAgain = (int)RalteroApplication.Instance.RalteroConfiguration.RateAfterDaysNoThanks.TotalDays;
        
        RalteroApplication.Instance.RalteroRatingService.initialize(daysToShowDialogReminder, numOfSessionsTorate, daysTillShowDialogAgain);
        RalteroApplication.Instance.RalteroRatingService.ShowRatingAlert("Dialogs/RateThisApp");
    }
	
	//========Called Functions ===========================//

	private void OpenInfoPanel (GameObject panel){
		dialogueOverlay.SetActive (true);

		// GetComponents reads only the panel object itself, so the scale tween must sit on it. The
		// overlay fade is searched in children after the overlay is activated.
		infoPanelScaleTweens = panel.GetComponents<TweenScale>();
		dialogueOverlayAlphaTweens = dialogueOverlay.GetComponentsInChildren<TweenAlpha>();
		
		infoPanelScaleTweens[0].Reset ();
		infoPanelScaleTweens[0].enabled = true;
		dialogueOverlayAlphaTweens[0].Reset ();
		dialogueOverlayAlphaTweens[0].enabled = true;
		
		panel.SetActive (true);
	}
	
	public static void HandleDialogue(AsyncCallResult<RalteroDialogue.DialogueResult> result){
		// A result means success and nothing is shown. Otherwise the exception is shown as an
		// error and logged.
		if (result.HasResult){
			return;
		}
		RalteroApplication.Instance.GetRequiredService<IMessageService>().ShowError("Login Error", result.Exception);
		Debug.Log ("TestDialogue.HandleLogin.error: "+ result.Exception);
	}
}
