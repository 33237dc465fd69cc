/*
 * Cross-promotion for another Android app. It checks through the Android PackageManager whether a
 * package is installed, caches the result in PlayerPrefs, and shows the promo only while the app
 * is absent. Start records the install state once on first run. Show later compares the live state
 * with the cached one to detect installs, which send analytics and raise the post-download alert,
 * and uninstalls. VisitStore opens the configured store URL, inserting the Google advertising id
 * when the URL has a {0} placeholder.
 */
using UnityEngine;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using EventJunction = Ixviro.V1_1.EventJunction;

public class CrossPromo : Dispatcher
{
	/// <summary>
	/// Set in Awake to the most recently awakened instance.
	/// </summary>
	public static CrossPromo Inst;

	public EventStates promoEventStates;
	public EventJunction promoFontRenderingEJ;

	public int trackId;
	public string downloadConfirmTitle;
	public string downloadConfirmMsg;
	public string postDownloadTitle;
	public string postDownloadMsg;
	public string androidBundleId;
	public string iosUrl;

	public string installedPPKey;
	public string installCheckedPPKey;
	public string debugInstalledPPKey;

	public string iphoneAppUrl;
	public string androidAppUrl;
	public string ipadAppUrl;
	public string amazonAppUrl;
	public string analyticsAppName;

	private bool isInitialized = false;
	private bool isInstalled = false;

	protected override void Awake()
	{
		CrossPromo.Inst = this;
		base.Awake();
	}

	// Use this for initialization
	void Start ()
	{
		// GetInt returns 0 for a missing key, so the first-run branch runs until the key is stored
		// as 1 below.
		int isInstallChecked = PlayerPrefs.GetInt(installCheckedPPKey);
		if (isInstallChecked == 0)
		{
			PlayerPrefs.SetInt(installCheckedPPKey, 1);

			// Check current install status
			isInstalled = IsInstalled();
			PlayerPrefs.SetInt(installedPPKey, (isInstalled == true ? 1 : 0));
			if (isInstalled == true)
			{
				TripeaksAnalyticsV2.SendXpromoEvent("already_installed", analyticsAppName);
			}

			PlayerPrefs.Save();
		}
		else
		{
			// Later launches reuse the cached state without querying PackageManager.
			isInstalled = (PlayerPrefs.GetInt(installedPPKey) == 1);
		}
	}

	public void Show(Dispatcher sender)
	{
		// Check install status just before we show. If installed, don't show.
		CheckInstallation();

		// IsInstalled queries PackageManager again instead of reading the cache that was just
		// updated.
		if (!IsInstalled())
		{
			// Uses the EventStates on this object, which is looked up separately from
			// promoEventStates used by ShowPromo.
			EventStates myEventStates = gameObject.GetComponent<EventStates>();
			if (myEventStates != null)
			{
				myEventStates.ChangeStateTo("show");
			}
		}
	}
	
	public void CheckInstallation()
	{
		// Load current installation status
        bool isAppInstalled = IsInstalled();

		// Only transitions are reported. For example, cached false and live true runs install
		// handling once, then the cache is updated so the next check sees no change.
		if (isInstalled == false && isAppInstalled == true)
		{
			OnInstallDetected();
		}
		else if (isInstalled == true && isAppInstalled == false)
		{
			OnUninstallDetected();
		}

		if (isInstalled != isAppInstalled)
		{
			isInstalled = isAppInstalled;
			PlayerPrefs.SetInt(installedPPKey, (isInstalled == true ? 1 : 0));
			PlayerPrefs.Save();
		}
	}

	private void OnInstallDetected()
	{
		TripeaksAnalyticsV2.SendXpromoEvent("install_detected", analyticsAppName);

		GenericDialog.Inst.Alert(postDownloadTitle, postDownloadMsg, "OK");
	}

	private void OnUninstallDetected()
	{
		TripeaksAnalyticsV2.SendXpromoEvent("uninstall_detected", analyticsAppName);
	}

	public bool IsInstalled()
	{
		// AndroidJavaClass calls work only when running on Android.
		AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject obj_PackageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaClass cls_PackageManager = new AndroidJavaClass("android.content.pm.PackageManager");
		int flag_GetActivities = cls_PackageManager.GetStatic<int>("GET_ACTIVITIES");

		try
		{
			// Check if active
			obj_PackageManager.Call<AndroidJavaObject>("getPackageInfo", androidBundleId, flag_GetActivities);
		}
		catch (System.Exception)
		{
			// We have an exception on unrecognized package, which means the app isn't installed
            return false;
		}
		return true;
	}

	public void ShowPromo()
	{
		promoEventStates.ChangeStateTo("show");
	}

	public void VisitStore(Dispatcher sender)
	{
		string storeUrl = string.Empty;
		storeUrl = androidAppUrl;

		// set GAI dynamically
		if (storeUrl.Contains("{0}"))
		{
			// For example, a URL containing "id={0}" gets the advertising id substituted.
			string gaid = Raltero.Api.RalteroApplication.Instance.PlatformInfo.GetPlatformInfoAsString("googleAdId");
			storeUrl = string.Format(storeUrl, gaid);
		}

		// An empty configured URL opens nothing.
		if (storeUrl != string.Empty)
		{
			Application.OpenURL(storeUrl);
		}
	}

	public void LogCrossPromoGoAnalyticsEvent(Dispatcher sender)
	{
		TriPeaksAnalyticsHelper.savedData.totalTimesCrossPromoGoClicked++;
		TripeaksAnalyticsV2.SendXpromoEvent("go_clicked", analyticsAppName);
	}

	public void LogCrossPromoNoAnalyticsEvent(Dispatcher sender)
	{
		TriPeaksAnalyticsHelper.savedData.totalTimesCrossPromoNoClicked++;
		TripeaksAnalyticsV2.SendXpromoEvent("no_clicked", analyticsAppName);
	}

	public void DisableCrossPromoFontRendering(Dispatcher sender)
	{
		// Rendering is left on while the promo is in its show state.
		if (promoEventStates.currentState == "show")
			return;

		promoFontRenderingEJ.DoJunction("DisableRendering");
	}
}
