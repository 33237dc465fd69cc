/*
 * Builds the Raltero application and its services inside the Unity Editor when nothing else has,
 * so scenes such as the token bundles can load without a device. It registers concrete, logging,
 * mock and dummy service implementations. SetupRalteroAPIServices must run after the scene has
 * loaded and only acts when RalteroApplication.Instance is null; it records that it did the setup
 * so IsRunningStandalone can report it. DummyGameService, SimpleRalteroApp and DummyGameDescriptor
 * return fixed values for the game service, app identity and game descriptor. The game service can
 * still launch a level by loading a GameWrapper scene and then the requested level additively.
 */
using Raltero.Api;
using Raltero.Core;
using Raltero.Core.Services;
using Raltero.Core.Settings;
using ContainerScripts;
using Raltero.Metrics;
using Raltero.Network;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UnityEditorUtils {
    /// <summary>
    /// Set only by SetupRalteroAPIServices after it creates the application itself; it stays false
    /// when another entity created the application first.
    /// </summary>
    static private bool setupStandaloneServices = false;
	
	static UnityEditorUtils() {
	}
	
	/// <summary>
	/// Sets up all kinds of testing code to make the RALTERO services available in the Unity Editor.
	/// </summary>
	/// <remarks>
	/// Unfortunately, we should not make this method self-initializing. This is because code in this method talks to
	/// Unity's API which is not available until after the scene has been loaded.
	/// </remarks>
	public static void SetupRalteroAPIServices() {
        if (RalteroApplication.Instance != null) {
            // Then services were already setup by some other entity in the process.
            return;
        }
        
        // Create must run before any AddService call and before IsLowResOrIPad1, which reads
        // PlatformInfo from the new instance.
        RalteroApplication.Create(NativePlugin.Instance, new SimpleRalteroApp());


        // Services are keyed by interface type. The coroutine, game event and metric services are
        // each registered as a wrapper around an inner service instance.
        RalteroApplication.Instance.AddService(typeof(ICoroutineService), new Raltero.Core.Services.AOCoroutineService(new Raltero.Core.Services.CoroutineService()));
        RalteroApplication.Instance.AddService(typeof(IProxyClient), new ProxyClient(new ClientContext()));
        RalteroApplication.Instance.AddService(typeof(IProxyClientPlus), new Raltero.NetworkPlus.Proxy.ProxyClientPlus(new ClientContext()));
        RalteroApplication.Instance.AddService(typeof(ITimerEventService), new Raltero.Core.Services.TimerEventService("timers"));
        RalteroApplication.Instance.AddService(typeof(ISceneManager), new Raltero.Core.Services.SceneManager());
        RalteroApplication.Instance.AddService(typeof(IEventService), new Raltero.Core.Services.EventService());
        RalteroApplication.Instance.AddService(typeof(IRalteroSettings), new Raltero.Core.Settings.RalteroSettings());
        RalteroApplication.Instance.AddService(typeof(ILoginService), new Raltero.Core.Services.LoginService());
        RalteroApplication.Instance.AddService(typeof(IUserService), new Raltero.Core.Services.UserService());
        RalteroApplication.Instance.AddService(typeof(IUserSettings), new Raltero.Core.Settings.UserSettings());
        RalteroApplication.Instance.AddService(typeof(IMessageService), new Raltero.Core.Services.LogMessageService());
        RalteroApplication.Instance.AddService(typeof(ICoreApplication), new SimpleCoreApplication(100000L));
        RalteroApplication.Instance.AddService(typeof(IRalteroConfiguration), new RalteroConfiguration(new Dictionary<string, object>()));
        RalteroApplication.Instance.AddService(typeof(IRalteroService), new Raltero.Core.Services.RalteroService());
        // Supplies the ActiveGame that TokenBundle passes to PurchaseProduct.
        RalteroApplication.Instance.AddService(typeof(IGameService), new DummyGameService());
        RalteroApplication.Instance.AddService(typeof(IGameSettings), new Raltero.Core.Settings.GameSettings("myGame"));
        // TokenBundle and TokenBundleManager receive this instance whenever they ask for
        // IStoreService.
        RalteroApplication.Instance.AddService(typeof(IStoreService), new Raltero.Core.Services.MockStoreService());
        RalteroApplication.Instance.AddService(typeof(IBoostPurchaseService), new Raltero.Core.Services.BoostPurchaseService());
        RalteroApplication.Instance.AddService(typeof(IAnalyticEventService), new Raltero.Core.Services.AnalyticEventService());
        RalteroApplication.Instance.AddService(typeof(ISideloadingService), new DummySideloadingService());
        RalteroApplication.Instance.AddService(typeof(IGameEventService), new Raltero.Metrics.AOGameEventService(new GameEventService()));
        // Metrics are stored in a "metrics" folder under RalteroApplication.UserFolder.
        RalteroApplication.Instance.AddService(typeof(IMetricSystemService), new Raltero.Metrics.AOMetricSystemService(new MetricSystemService(Path.Combine(RalteroApplication.UserFolder,"metrics"))));

        if (IsLowResOrIPad1()) {
            // Registered only if no cache service exists yet, and emptied right after
            // registration. The size 0x2000000 is 33,554,432 bytes, which is 32 × 1024 × 1024.
            if (!RalteroApplication.Instance.HasService(typeof(IUnityCacheService))) {
                // 32 Mb max cache to maintain compatibility with old code
                RalteroApplication.Instance.AddService(typeof(IUnityCacheService), new Raltero.Core.Services.UnityCacheService(true,0x2000000));
                
                var cacheService = RalteroApplication.Instance.GetService<IUnityCacheService>();
                cacheService.ClearCache();
            }
        }
        // Set last, so IsRunningStandalone reports true only after this method has run through to
        // the end.
        setupStandaloneServices = true;
        
    }

    //exposes whether or not the editor is running the standalone
    //used in code paths where we are getting generic information
    //eg, in editor the systemLanguage will never return something 
    //we could parse to a GLanguage
    public static bool IsRunningStandalone()
    {
        // True when no application exists yet or this class built it; false only when another
        // entity created the application.
        return RalteroApplication.Instance == null || setupStandaloneServices;
    }
    static bool IsLowResOrIPad1() {
        // Either condition qualifies: a resolution of Iphone2G, or a device name equal to "iPad1"
        // ignoring case, so "IPAD1" matches. It needs RalteroApplication.Instance to exist.
        return (RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo.Resolution == MobileResolution.Iphone2G || string.Compare(RalteroApplication.Instance.PlatformInfo.Device, "iPad1", System.StringComparison.InvariantCultureIgnoreCase) == 0);
    }

    
}

/// <summary>
/// Dummy version of game service - only present so the token bundles can load.
/// </summary>
public class DummyGameService : IGameService {

	/// <summary>
	/// Raised from HandleSceneAdded with the RalteroInitialized state once the requested level has
	/// been added.
	/// </summary>
	public event System.EventHandler<GameStateEventArgs> GameStateChanged;
    public event System.EventHandler<ActiveGameEventArgs> ActiveGameChanged;

    /// <summary>
    /// Set by LaunchGame(string) and read later in HandleWrapperActivated when the additive load
    /// starts.
    /// </summary>
    private string levelToLoad;

    public void LaunchGame(IGameDescriptor gameDescriptor, bool isAdditive)
	{
		// Only launching by game ID is supported.
		throw new System.NotSupportedException();
	}
	public void LaunchGame(string gameId, bool isAdditive)
	{	
        levelToLoad = gameId;
        StartGameWithWrapper();
	}
	
    public void SetActiveGameState(GameActivationState gameState) {
    }
	public string ActiveMetricPath 
	{
        // Always "DummyType/DummyGameId", read from a freshly built descriptor.
        get { return ActiveGame.GameMetricPath; }
	}

    public IGameDescriptor this[string gameId]
	{
		// The requested ID is ignored; every lookup returns a new DummyGameDescriptor.
		get { return new DummyGameDescriptor(); }
	}
	public System.Collections.Generic.IEnumerable<IGameDescriptor> Games
	{
		get { throw new System.NotSupportedException(); }
	}
	public IGameDescriptor ActiveGame
	{
		get 
		{ 
			// Builds a new descriptor on every access, so two reads never return the same object,
			// though their values match.
			return new DummyGameDescriptor(); 
		}
	}

    private void StartGameWithWrapper()
    {
        // The launch runs in order: load GameWrapper, load the requested level additively once
        // GameWrapper activates, then fire GameStateChanged once that level is added. Each handler
        // removes itself on its first call, so it runs once per launch.
        var manager = RalteroApplication.Instance.GetRequiredService<ISceneManager>();
        manager.SceneActivated += HandleWrapperActivated;
        RalteroApplication.Instance.GetRequiredService<ISceneManager>().LoadScene("GameWrapper");
    }

    void HandleWrapperActivated(object sender, Raltero.Utils.Events.ValueChangedEventArgs<string> e)
    {
        RalteroApplication.Instance.SceneManager.SceneActivated -= HandleWrapperActivated;
        RalteroApplication.Instance.SceneManager.SceneAdded += HandleSceneAdded;
        RalteroApplication.Instance.SceneManager.LoadSceneAdditive(levelToLoad,1.5f);
    }

    void HandleSceneAdded(object sender, Raltero.Utils.Events.ValueChangedEventArgs<string> e)
    {
        RalteroApplication.Instance.SceneManager.SceneAdded -= HandleSceneAdded;
        GameActivationState newState = GameActivationState.RalteroInitialized;
        // FireEvent receives the event field directly, along with the active descriptor and
        // RalteroInitialized.
        Raltero.Utils.Events.EventHelpers.FireEvent(GameStateChanged, this, new GameStateEventArgs(ActiveGame, newState));
    }
	
	public System.Collections.Generic.Dictionary<string, string> GetProperties(string game_id)
	{
		// No properties are known: the lookups return null, and every typed getter returns the
		// default it was given.
		return null;
	}
	
	public string GetProperty(string key, string game_id)
	{
		return null;
	}
	
	public bool GetPropertyAsBoolean(string key, bool default_value, string game_id = null)
	{
		return default_value;
	}
	public int GetPropertyAsInt32(string key, int default_value, string game_id = null)
	{
		return default_value;
	}
	public long GetPropertyAsInt64(string key, long default_value, string game_id = null)
	{
		return default_value;
	}
	public float GetPropertyAsFloat(string key, float default_value, string game_id = null)
	{
		return default_value;
	}
	public double GetPropertyAsDouble(string key, double default_value, string game_id = null)
	{
		return default_value;
	}
	public DateTime GetPropertyAsDateTime(string key, DateTime default_value, string game_id = null)
	{
		return default_value;
	}
}

public class SimpleRalteroApp : IRalteroAppInfo
{
    /// <summary>
    /// Every identity value is a fixed constant; AppVersion builds a new 1.0.0 Version on each
    /// read.
    /// </summary>
    public string AppPrefixId
    {
        get
        {
            return "Standalone";
        }
    }

    public string BoostPrefixId
    {
        get
        {
            return "Standalone";
        }
    }

    public string ProductName
    {
        get
        {
            return "Standalone";
        }
    }

    public Version AppVersion
    {
        get
        {
            return new Version(1, 0, 0);
        }
    }

    public string IosPlatformId
    {
        get
        {
            return "00000000000";
        }
    }

    public string GameKeyword
    {
        get
        {
            return "stand_alone";
        }
    }

    public string AppRegKey
    {
        get
        {
            return "ws_standalone";
        }
    }

    public string GuestUserPrefix
    {
        get
        {
            return "guest";
        }
    }
}

/// <summary>
/// Dummy game descriptor.
/// </summary>
public class DummyGameDescriptor : IGameDescriptor, Raltero.Utils.IExtensionSupport
{
    /// <summary>
    /// All values are fixed: VersionId is null, State throws NotSupportedException, and the
    /// descriptor reports itself enabled for every device and has no extensions.
    /// </summary>
    public string GameId
    {
        get
        {
            return "DummyGameId";
        }
    }

    public string GameMetricPath
    {
        get
        {
            return "DummyType/DummyGameId";
        }
    }

    public string VersionId
    {
        get { return null; }
    }

    public string Title
    {
        get
        {
            return "DummyTitle";
        }
    }

    public string PrimaryScene
    {
        get
        {
            return "DummyPrimaryScene";
        }
    }

    public bool RalteroEnabled
    {
        get
        {
            return true;
        }
    }

    public bool IsRalteroEnabled(RalteroDeviceInfo deviceInfo)
    {
        return true;
    }

    public string RalteroDisabledMessage(RalteroDeviceInfo deviceInfo)
    {
        return "Sorry, this game isn't working.";
    }

    public bool RalteroBoostsEnabled
    {
        get { return true; }
    }

    public GameState State
    {
        get { throw new NotSupportedException(); }
    }

    public event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<GameState>> StateChanged;

    public bool HasExtension(string extensionName)
    {
        return false;
    }

    public T GetExtension<T>(string extensionName) where T : class
    {
        return null;
    }

    public bool HasExtensions
    {
        get { return false; }
    }
}
