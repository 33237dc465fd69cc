/*
 * Fills the profile panel from the active user at start: username, email, photo, and whether the
 * register or logout button shows. Guests get placeholder texts and the register button, and a
 * null application instance gets fixed fallback texts. Logout signs out of the FB SDK for both
 * Facebook login types, logs the user out and reloads the login scene.
 */
using System;
using UnityEngine;
using Raltero.Api;
using Raltero.Utils;

public class MenuPanel_Profile : MenuPanel{
	public UILabel usernameLabel;
	public UILabel emailLabel;
	public GameObject registerButton;
	public GameObject logoutButton;

	//========Object Start Function=======================//

	private void Start () {
		UpdateUsernameLabel ();
		UpdateEmailLabel();
		UpdateProfileImage ();
		UpdateRegisterButton ();
	}
	
	//========Pressed Buttons============================//
	
	public void OnLogoutPressed () {
		if (RalteroApplication.Instance != null){
			// logout from facebook
			if (RalteroApplication.Instance.RalteroSettings != null){
				if (RalteroApplication.Instance.RalteroSettings.LastLogin != null){
					// Only FacebookToken and Facebook need an SDK logout. Every other listed
					// provider, and any unlisted value, does nothing here.
					switch (RalteroApplication.Instance.RalteroSettings.LastLogin.LoginType){
						case LoginProviderType.Mac: break;
						case LoginProviderType.Email: break;
						case LoginProviderType.Raltero: break;
						case LoginProviderType.Google: break;
						
						case LoginProviderType.FacebookToken: FB.Logout(); break;
						case LoginProviderType.Facebook: FB.Logout(); break;
						
						case LoginProviderType.PlayStation: break;
					}
				}
			}
			// User logout and the scene load run even when the settings or the last login are
			// null.
			RalteroApplication.Instance.UserService.Logout ();
			LoginMain.LoadLoginScene (null, null);
		}
	}

	public void OnRegisterPressed() {
		if (RalteroApplication.Instance != null){
			// Opens the login scene in upgrade mode with the string dashboard as the first
			// argument.
			LoginMain.LoadLoginSceneForUpgrade("dashboard", null, null);
		}
	}
	
	//========Functions===================================//
	
	private void UpdateUsernameLabel(){
		if (RalteroApplication.Instance != null){
			if (RalteroApplication.Instance.UserService.ActiveUser.IsGuest)
				usernameLabel.text = "Username: Guest";
			else
				usernameLabel.text = "Username: "+ RalteroApplication.Instance.UserService.ActiveUser.Username;
	
		}else{
			usernameLabel.text = "Username: User";
		}
	}
	
	private void UpdateEmailLabel () {
		if (RalteroApplication.Instance != null){
			if (RalteroApplication.Instance.UserService.ActiveUser.IsGuest)
				emailLabel.text = "Email: Unregistered";
			else{ 
				// Only the Facebook login type hides the email label, so FacebookToken logins
				// still show the session email.
				if (IsFacebook())
					emailLabel.gameObject.SetActive(false);
				else
					emailLabel.text = "Email: "+ RalteroApplication.Instance.UserService.ActiveUser.UserSession.Email;
			}
		}else{
			emailLabel.text = "Email: Unavailable";
		}
	}
	
	private bool IsFacebook(){
		// if this was a facebook login then remove the email label
		if (RalteroApplication.Instance != null){
			if (RalteroApplication.Instance.GetService<IRalteroSettings>() != null){
				if (RalteroApplication.Instance.RalteroSettings.LastLogin != null){
					if (RalteroApplication.Instance.RalteroSettings.LastLogin.LoginType == LoginProviderType.Facebook)
						return true;
				}
			}
		}
		return false;
	}
	
	//========Image Functions ============================//

	private void UpdateProfileImage(){
		if (RalteroApplication.Instance != null){
			try{
				// Any exception from starting the photo request is swallowed, and the photo stays
				// as it was.
				RalteroApplication.Instance.UserService.ActiveUser.GetProfilePhoto (UserIconHandler);
			}catch{}
		}
	}
	
	private void UpdateRegisterButton(){
		if (RalteroApplication.Instance != null){
			// Non-guests keep the button states set in the scene, and only guests are switched to
			// the register button.
			if (RalteroApplication.Instance.UserService.ActiveUser.IsGuest == true){
				registerButton.SetActive(true);
				logoutButton.SetActive(false);
			}
		}
	}
	
	private void UserIconHandler(AsyncCallResult<Texture2D> result) {
		// Empty results are ignored. The texture goes to a UITexture on a direct child named
		// UserPhoto, and that component is enabled only once it has a texture.
		Texture2D icon = result.Result;
		if (icon != null){
			Transform p = transform.FindChild("UserPhoto");
			if (p != null ){
				UITexture photo =  p.gameObject.GetComponent<UITexture>();
				if (photo != null ){
					photo.mainTexture = (Texture)icon;
					photo.enabled = true;
				}
			}
		}
	}
}
