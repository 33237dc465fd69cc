/*
 * Sets the UI up for phone or tablet at start, and removes the loading preloader when the game is
 * ready. On a phone it sets the manual heights of this UIRoot and the UI_Dashboard root, marks the
 * child ToolbarController as phone, and activates only the phone panels; otherwise only the tablet
 * panels are activated. Game state events remove the preloader either at once or after a delay,
 * and removal also activates the game toolbar. A deactivated user sends the app back to login.
 */
using UnityEngine;
using System.Collections;
using Raltero.Api;

public class ToolbarSetup : MonoBehaviour {
	public Camera uiCamera;
	public GameObject profilePanel_Phone;
	public GameObject profilePanel_Tablet;
	public GameObject infoPanel_Phone;
	public GameObject infoPanel_Tablet;
	public GameObject gameToolbar;
    public int phoneManualHeight_Toolbar = 768;
    public int phoneManualHeight_Dashboard = 1650;
	
	void Start () {
		RalteroApplication.Instance.GameService.GameStateChanged += GameStateChanged;
		RalteroApplication.Instance.UserService.UserDeactivated += OnUserDeactivated;

		EnableToolbar (IsPhoneToolbar);
	}

	void OnDestroy(){
		RalteroApplication.Instance.GameService.GameStateChanged -= GameStateChanged;
		RalteroApplication.Instance.UserService.UserDeactivated -= OnUserDeactivated;
	}

	void GameStateChanged (object sender, GameStateEventArgs e)
	{
		// Activated removes the preloader now and cancels any pending delayed removal. SceneAdded
		// schedules removal 4 seconds later, so if Activated came first, the delayed call finds no
		// preloader and does nothing.
		if (e.GameState == GameActivationState.Activated) {
			StartGame();
		} else if (e.GameState == GameActivationState.SceneAdded) {
            StartGame(4f);
			Debug.Log ("ToolbarSetup.SceneAdded");

			if (uiCamera != null) {
				uiCamera.GetComponent<AudioListener>().enabled = false;
			}
		}
	}
	
	private static void OnUserDeactivated (object sender, Raltero.Utils.Events.ValueChangedEventArgs<IUser> eventArgs){
		RalteroApplication.Instance.SceneManager.LoadLogin();
	}

    private void StartGame(){
        // Stopping by name works only because the delayed removal is started with the same string
        // in the other overload.
        StopCoroutine("DestroyPreloaderAfterWaitTime");
        DoDestroyPreloader(); 
    }
    
    private void StartGame(float waitTime){
        StartCoroutine("DestroyPreloaderAfterWaitTime", waitTime);
    }

	private void EnableGameToolbar(){
		if (gameToolbar != null) {
			gameToolbar.SetActive (true);
		}
	}
	
	//========Preloader Functions ==================//
	//==============================================//

	private void DoDestroyPreloader(){ // turn off the preloader system
		GameObject g = GameObject.Find("Loading");
		// Assets are unloaded and the toolbar enabled only when Loading is found, so a second call
		// changes nothing.
		if( g != null ) { // make sure it is there (someone can accidently delete it)
			Destroy (g); // it's no longer needed
			g = null;
			Resources.UnloadUnusedAssets(); // flag unused resources for deletion
			EnableGameToolbar();
		}
	}

	public IEnumerator DestroyPreloaderAfterWaitTime(float waitTime){
		yield return new WaitForSeconds(waitTime);
        
		DoDestroyPreloader();
	}
	
	//========Toolbar Functions ====================//
	//==============================================//
	
	bool IsPhoneToolbar{ 
		get { 
			if (RalteroApplication.Instance.IsPhone){
				return(true);
			}
			return(false);
		}
	}
	
	void EnableToolbar (bool isPhoneToolbar){
		if (isPhoneToolbar == true){
			UIRoot r = gameObject.GetComponent<UIRoot>();
			if (r != null){
                r.manualHeight = phoneManualHeight_Toolbar;
			}
			
			GameObject dashboard = GameObject.Find ("UI_Dashboard");
			if (dashboard != null){
				r = dashboard.GetComponent <UIRoot>();
				if (r != null){
                    r.manualHeight = phoneManualHeight_Dashboard;
				}
			}
			
			// GetComponentInChildren also checks this object and returns the first active match,
			// including a derived in-game controller.
			ToolbarController t = gameObject.GetComponentInChildren<ToolbarController>();
			if (t != null){
				t.isPhone = true;
			}

			if (profilePanel_Phone != null){
				profilePanel_Phone.SetActive (true);
			}
			if (infoPanel_Phone != null){
				infoPanel_Phone.SetActive (true);
			}
			
			if (profilePanel_Tablet != null){
				profilePanel_Tablet.SetActive (false);
			}
			if (infoPanel_Tablet != null){
				infoPanel_Tablet.SetActive (false);
			}
		}else{
			if (profilePanel_Phone != null){
				profilePanel_Phone.SetActive (false);
			}
			if (infoPanel_Phone != null){
				infoPanel_Phone.SetActive (false);
			}

			if (profilePanel_Tablet != null){
				profilePanel_Tablet.SetActive (true);
			}
			if (infoPanel_Tablet != null){
				infoPanel_Tablet.SetActive (true);
			}
		}
	}
}
