/*
 * Holds per-store debug display switches and text fields, and at Start places a 630 by 430 window
 * 60 pixels from the top.
 */
using UnityEngine;

public class MerchantSystemDebugGui : MonoBehaviour {
    string debugResponseMessage = string.Empty;
    string logString = string.Empty;
    Rect debugWindowRect;
	
	public bool displayDebugUI_IOS = false;
    public bool displayDebugUIGoogleInAppBilling = false;
	public bool displayDebugAmazonInAppBilling = false;
	
	void Start () {
        // 315 is half of the 630 width, so the window is centred: a 1280-pixel screen gives x =
        // 325.
        int centeredXOnScreen = Screen.width / 2 - 315;
		debugWindowRect = new Rect( centeredXOnScreen, 60, 630, 430 );
	}
}
