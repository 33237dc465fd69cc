/*
 * Drives the splash screen. Start finds the progress bar and two labels and runs Initialize.
 * Initialize creates the Raltero application, registers core services and sideloads game assets,
 * then loads gameScene, or shows the recorded error instead. Coroutines and sideloading event
 * handlers write progress, gameState and lastError. Update copies progress to the slider only when
 * it has changed.
 */
using System;
using System.Collections;
using ContainerScripts;
using Raltero.Api;
using Raltero.Core;
using Raltero.Core.Services;
using Raltero.Core.Settings;
using Raltero.Utils;
using Raltero.Utils.Events;
using UnityEngine;

public class Startup : MonoBehaviour
{
    private float progress;
    private float lastProgress;
	
    private UISlider progressSlider;
    private UILabel actionLabel;
    private UILabel detailLabel;
    
	// Game Specific Settings
	public string productName;
	public string appId;
	/// <summary>
	/// This is parsed with System.Version, so it must have a form like "1.2.3"; an invalid or empty
	/// string makes Initialize throw.
	/// </summary>
	public string appVersion;
	public bool isDebug;
	public string gameScene;			// Scene name that will be loaded into when the splash is complete

	/// <summary>
	/// Set only by OnError. A non-null lastError makes Initialize show the error instead of loading
	/// gameScene.
	/// </summary>
	private string lastErrorTitle;
	private string lastError;
	
	private GameState gameState;
	
    private void Start()
    {
        progressSlider = UnityUtils.FindChild(gameObject, "ProgressBar").GetComponent<UISlider>();
        actionLabel = UnityUtils.FindChild(gameObject, "ActionLabel").GetComponent<UILabel>();
        detailLabel = UnityUtils.FindChild(gameObject, "DetailLabel").GetComponent<UILabel>();

        actionLabel.text = string.Empty;
		
        StartCoroutine(Initialize());
    }
	
    private void Update()
    {
        if (lastProgress != progress)
        {
            lastProgress = progress;
            progressSlider.sliderValue = progress;
        }
    }

	/// <summary>
	/// Shows the error through the message service registered in InitRalteroApplication, and
	/// records it for Initialize to display after sideloading.
	/// </summary>
	private void OnError(string errorTitle, string errorMessage)
	{
		var messageService = RalteroApplication.Instance.GetRequiredService<IMessageService>();
		messageService.ShowError(errorTitle, errorMessage);
		
		lastError = errorMessage;
		lastErrorTitle = errorTitle;
	}
	
	private void OnError(string errorTitle, Exception ex)
	{
		this.OnError(errorTitle, ex.Message);
	}
	
    private IEnumerator Initialize()
    {
		var ralteroApp = new MyRalteroApp
		{
			ProductName = productName,
			AppID = appId,
			AppVersion = new Version(appVersion),
			ManifestId = "RALTEROCasino",
			AppRegKey = "ws_casino",
			IosPlatformId = "123456789",
			GuestUserPrefix = "guest",
			GameKeyword = "classic777"
		};
		// The application must exist before InitRalteroApplication adds services to
		// RalteroApplication.Instance.
		RalteroApplication.Create(NativePlugin.Instance, ralteroApp);

		if (Application.isEditor)
		{
			UnityUtils.EnableChildren(progressSlider.gameObject, true);
		}
		
		// The using block disposes the activity indicator once service setup finishes, before
		// assets download.
		using (new ActivityIndicator())
		{			
			yield return StartCoroutine(InitRalteroApplication());

			UnityUtils.EnableChildren(progressSlider.gameObject, true);
		}

		yield return StartCoroutine(SideloadGameAssets());

		if (lastError == null)
		{
			//Load the Game Scene
			RalteroApplication.Instance.SceneManager.LoadScene(gameScene);
		}
		else
		{
			actionLabel.text = lastErrorTitle;
			detailLabel.text = lastError;

			UnityUtils.EnableChildren(progressSlider.gameObject, false);
		}

    }
	
	private IEnumerator InitRalteroApplication()
	{
		// Wait for Action Label update to occur before heavy lifting starts
		actionLabel.text = "Initializing";
		yield return new WaitForEndOfFrame();
		
		var app = new SimpleCoreApplication
		{
			IsDebug = isDebug
		};
		RalteroApplication.Instance.AddService(typeof(ICoreApplication), app);
		RalteroApplication.Instance.AddService(typeof(ISceneManager), new SceneManager());
		RalteroApplication.Instance.AddService(typeof(IEventService), new EventService());
		RalteroApplication.Instance.AddService(typeof(IMessageService), new DialogMessageService());

		RalteroApplication.Instance.AddService(typeof(IRalteroSettings), new MyRalteroSettings());
		RalteroApplication.Instance.AddService(typeof(IRalteroConfiguration), new MyRalteroConfiguration());
		// The configuration is read back here, so its registration just above must come first. The
		// CDN points at the local streaming assets through a file URL.
		RalteroApplication.Instance.RalteroConfiguration.CdnUrl = string.Format("file://{0}", RalteroApplication.StreamingAssetsPath);
		((MyRalteroSettings)RalteroApplication.Instance.RalteroSettings).GameScene = gameScene;
		
		yield return new WaitForSeconds(0.5f);

	}
	
    /// <summary>
    /// Polls every half second until the sideloading service raises ManifestUpdated, so completion
    /// is noticed up to 0.5 s late.
    /// </summary>
    private IEnumerator DownloadManifest()
    {
		var sideLoadingService = RalteroApplication.Instance.GetService<ISideloadingService>();
		
		var done = false;
		
		// The handler is kept in a variable so the same delegate can be unsubscribed afterwards.
		EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> handler = (sender, e) => { done = true; };
			
		sideLoadingService.ManifestUpdated += handler;

		while(!done)
		{
			yield return new WaitForSeconds(.5f);
		}
		
		sideLoadingService.ManifestUpdated -= handler;
	}

    private IEnumerator SideloadGameAssets()
    {
        // The sideloading service lives only for this step: it is registered, its cache cleared,
        // used by DownloadAssets, then removed.
        RalteroApplication.Instance.AddService(typeof(ISideloadingService), new SideloadingService(null));
		var sideLoadingService = RalteroApplication.Instance.GetService<ISideloadingService>();

        sideLoadingService.ClearCache();

        yield return StartCoroutine(DownloadAssets());

		RalteroApplication.Instance.Remove(typeof(ISideloadingService));
    }
	
    private IEnumerator DownloadAssets()
    {
        actionLabel.text = "Downloading Assets";
        progress = 0;
		var sideLoadingService = RalteroApplication.Instance.GetService<ISideloadingService>();

		if(sideLoadingService.RalteroManifest == null)
		{
			yield return StartCoroutine(DownloadManifest());
		}
		
		var ralteroManifest = sideLoadingService.RalteroManifest;
		
        // If no manifest arrives, no games are downloaded and the completion text is not shown.
        if (ralteroManifest != null)
        {
            foreach (var game in ralteroManifest.Games)
            {
                // Only games the service reports as needing an update are downloaded, one after
                // another.
                if (sideLoadingService.RequiresUpdate(game, true))
                {
                    // First check for game, asset and properties
                    yield return StartCoroutine(DownloadGameAssets(game));
                }
            }
			
            progress = 100;
            detailLabel.text = "Download Complete";
        }

        // slow the game down on main menu by adding a delay.
        yield return new WaitForSeconds(1);
    }
	
	private IEnumerator DownloadGameAssets(IGameDescriptor gameDescriptor)
    {
        var sideLoadingService = RalteroApplication.Instance.GetService<ISideloadingService>();

		// Handlers attach before Start so no early update is lost. They detach after each game so
		// the next game's subscriptions do not double up.
		sideLoadingService.StateChanged += this.HandleSideLoadingServiceStateChanged;
        sideLoadingService.DownloadUpdate += this.HandleSideLoadingServiceDownloadUpdate;

        detailLabel.text = string.Format("Downloading assets for {0}", gameDescriptor.Title);
        progress = 0;

        sideLoadingService.Start(gameDescriptor);

        // While DownloadsActive is polled, progress and gameState change through the handlers.
        while (sideLoadingService.DownloadsActive)
        {
            yield return new WaitForSeconds(.5f);
        }

		sideLoadingService.StateChanged -= this.HandleSideLoadingServiceStateChanged;
        sideLoadingService.DownloadUpdate -= this.HandleSideLoadingServiceDownloadUpdate;

		// gameState is not reset per game, so it holds the last state reported by any download.
		// FailedNetwork sets lastError, which stops the game scene from loading.
		if (this.gameState == GameState.FailedNetwork)
		{
			this.OnError("Download Failed", "Download of Game Assets Failed");
		}
	}

	private void HandleSideLoadingServiceDownloadUpdate(object sender, Raltero.Utils.Events.PropertyValueChangedEventArgs<IGameDescriptor, float> e)
	{
		this.progress = e.Value;
	}

	private void HandleSideLoadingServiceStateChanged(object sender, Raltero.Utils.Events.PropertyValueChangedEventArgs<IGameDescriptor, GameState> e)
	{
		this.gameState = e.Value;
	}
}

public class MyRalteroConfiguration : RalteroConfiguration
{
	/// <summary>
	/// Starts the base configuration from an empty dictionary; CdnUrl is assigned later in
	/// InitRalteroApplication.
	/// </summary>
	public MyRalteroConfiguration() : base(new System.Collections.Generic.Dictionary<string, object>())
	{
	}
}

public class MyRalteroSettings : RalteroSettings
{
	/// <summary>
	/// Filled from Startup.gameScene during InitRalteroApplication.
	/// </summary>
	public string GameScene { get; set; }
}

/// <summary>
/// A plain property bag for app identity; Initialize leaves BoostPrefixId and AppPrefixId unset, so
/// they are null.
/// </summary>
public class MyRalteroApp : IRalteroAppInfo
{
	public string ProductName { get; set; }
	public string AppID { get; set; }
	public Version AppVersion { get; set; }
	public string ManifestId { get; set; }
	public string IosPlatformId { get; set; }
	public string GameKeyword { get; set; }
	public string AppRegKey { get; set; }
	public string GuestUserPrefix { get; set; }
	public string BoostPrefixId { get; set; }
	public string AppPrefixId { get; set; }
}
