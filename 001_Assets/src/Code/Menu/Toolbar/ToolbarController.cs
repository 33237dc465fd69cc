/*
 * Drives the shared toolbar: a token label kept in step with the balance-changed event, a sound
 * toggle whose sprites mirror the stored audio state, and info and profile buttons. isPhone
 * chooses which pair of panels those buttons use, and opening one panel closes the other.
 */
using UnityEngine;
using Raltero.Api;

public class ToolbarController : MonoBehaviour{
	public UILabel tokenBalanceLabel;
	public GameObject soundButtonOn;
	public GameObject soundButtonOff;
	public MenuPanel_Info infoPanel_Phone;
	public MenuPanel_Info infoPanel_Tablet;
	public MenuPanel_Profile profilePanel_Phone;
	public MenuPanel_Profile profilePanel_Tablet;
	public bool isPhone = false;
	
	private void Start () {
		// Sets the dialog prefab that the token-purchase dialogue loads, before any buy press can
		// happen.
		RalteroDialogue.CustomBuyTokensPrefabToLoad = "Dialogs/NeedMoreTokens";
		UpdateTokenLabel();
		UpdateAudioSprites (RalteroApplication.Instance.UserSettings.AudioState);

		RalteroApplication.Instance.TokenBalanceChanged += HandleRalteroApplicationInstanceTokenBalanceChanged;
	}
	
	private void OnDestroy() {
		RalteroApplication.Instance.TokenBalanceChanged -= HandleRalteroApplicationInstanceTokenBalanceChanged;
	}
	
	//========Pressed Buttons============================//
	
	public void OnInfoPressed() {
		if (isPhone){
			// Passing the negation of isOpen lets one button both open and close. The other panel
			// is closed only if it is open, so its fade and back-callback removal run only when
			// needed.
			infoPanel_Phone.TogglePanel (!infoPanel_Phone.isOpen);

			if (profilePanel_Phone.isOpen){
				profilePanel_Phone.TogglePanel (false);
			}
		}else{
			infoPanel_Tablet.TogglePanel (!infoPanel_Tablet.isOpen);

			if (profilePanel_Tablet.isOpen){
				profilePanel_Tablet.TogglePanel (false);
			}
		}
	}
	
	public void OnProfilePressed() {
		if (isPhone){
			profilePanel_Phone.TogglePanel (!profilePanel_Phone.isOpen);

			if (infoPanel_Phone.isOpen){
				infoPanel_Phone.TogglePanel (false);
			}
		}else{
			profilePanel_Tablet.TogglePanel (!profilePanel_Tablet.isOpen);

			if (infoPanel_Tablet.isOpen){
				infoPanel_Tablet.TogglePanel (false);
			}
		}
	}

	public void OnSoundPressed() {
		ToggleAudio();
	}

	public void OnBuyPressed() {
		Raltero.Api.RalteroApplication.Instance.ShowPurchaseTokenBundle(0,"ToolbarControllerOnBuyPressed");
		
		// Unlike the info and profile buttons, this checks every panel regardless of isPhone,
		// skips null ones, and closes at most the first open panel found.
		if (infoPanel_Phone && infoPanel_Phone.isOpen == true){
			infoPanel_Phone.TogglePanel (false);
		}else if (infoPanel_Tablet && infoPanel_Tablet.isOpen == true){
			infoPanel_Tablet.TogglePanel (false);
		}else if (profilePanel_Phone && profilePanel_Phone.isOpen == true){
			profilePanel_Phone.TogglePanel (false);
		}else if (profilePanel_Tablet && profilePanel_Tablet.isOpen == true){
			profilePanel_Tablet.TogglePanel (false);
		}
	}
	
	//========Called Functions ===========================//

	private void ToggleAudio(){
		RalteroApplication.Instance.ToggleAudio ();
		UpdateAudioSprites (RalteroApplication.Instance.UserSettings.AudioState);
	}
	
	private void UpdateAudioSprites(bool audioState){
		if (audioState == true){
			soundButtonOn.SetActive (true);
			soundButtonOff.SetActive (false);
		}else{
			soundButtonOn.SetActive (false);
			soundButtonOff.SetActive (true);
		}
	}

	private void UpdateTokenLabel(){
		// The n0 format adds group separators and drops decimals, so 1234567 shows as 1,234,567 in
		// an English culture.
		tokenBalanceLabel.text = string.Format ("{0:n0}", RalteroApplication.Instance.GetTokenBalance ());
	}

	private void HandleRalteroApplicationInstanceTokenBalanceChanged (object sender, Raltero.Utils.Events.ValueChangedEventArgs<long> e)
	{
		UpdateTokenLabel();
	}
}
