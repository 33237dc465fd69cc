/*
 * Holds the single application object for a Unity mobile client, built once by Create and then
 * reached through Instance. It owns a service registry: the constructor registers the platform
 * provider, and most properties resolve services from that registry, some as required lookups and
 * some as optional ones. Analytics events sent before an analytics service exists are queued, then
 * flushed when that service is added. Adding a coroutine service creates the async dispatcher that
 * the dispatch methods use. A counted modal state notifies listeners on its zero/non-zero
 * transitions, and a stack of back handlers routes the hardware back event to the latest one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Events;
using Raltero.Utils.LogWriter;
using Raltero.Utils.Services;
using UnityEngine;

namespace Raltero.Api
{
    /// <summary>
    /// Main entry point for accessing the RALTERO environment.
    /// </summary>
    public class RalteroApplication : IServiceDependency, IServiceDiscovery, IServiceProvider
    {
        // Events
        public delegate void HardwareBackPressedHandler();

        /// <summary>
        /// Holds only the active back handler, which is the last one added;
        /// RemoveHardwareBackEventCallback restores the previous handler from the stack.
        /// </summary>
        private event HardwareBackPressedHandler OnHardwareBackPressed;

        /// <summary>
        /// Created lazily by the ServiceDiscovery property. The first access happens in the
        /// constructor, when the ServiceAdded handler is attached.
        /// </summary>
        private ServiceDiscovery services;

        /// <summary>
        /// Assigned once by Create while holding the type lock; a second call to Create throws
        /// instead of replacing it.
        /// </summary>
        private static RalteroApplication instance = null;
        /// <summary>
        /// Counts outstanding Modal requests. The application reports Modal while this is above
        /// zero and Normal once it returns to zero.
        /// </summary>
        private int modalRefCount = 0;
        /// <summary>
        /// Backing delegate for the StateChange event. It stays null until the first listener
        /// subscribes.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<RalteroApplicationState>> stateChangeListeners = null;
        /// <summary>
        /// Back handlers in the order they were added; the last element is always the one copied
        /// into OnHardwareBackPressed.
        /// </summary>
        private IList<HardwareBackPressedHandler> hardwareBackHandlerStack = null;
        private IRalteroAppInfo appData = null;
        private GameObject ralteroGameObject = null;
        //
        // Deferred Analytics Events
        //
        IList<IAnalyticEvent> analyticsQueue = null;
        /// <summary>
        /// Exists only while an analytics service is registered. It is stopped and cleared when
        /// that service is removed.
        /// </summary>
        private ProxyReportingListener proxyReporting = null;

        /// <summary>
        /// Nesting count for PauseAudioListener and ResumeAudioListener; the listener stays paused
        /// until this returns to zero.
        /// </summary>
        int audioListenerRefCount = 0;

        /// <summary>
        /// Null until an ICoroutineService is added, so the DispatchAsync methods need that service
        /// registered before they are called.
        /// </summary>
        private AsyncMessageDispatcher asyncDispatcher = null;

        /// <summary>
        /// Private constructor to enforce singleton implementation
        /// </summary>
        /// <param name="ralteroAppData">RALTERO Application Data.</param>
        /// <param name="platformProvider">Platform provider.</param>
        private RalteroApplication(IRalteroAppInfo ralteroAppData, IPlatformProvider platformProvider)
        {
            appData = ralteroAppData;
            // The queue must exist before DoInstallCheck runs. No analytics service is registered
            // yet, so the launch and install events land here.
            analyticsQueue = new List<IAnalyticEvent>();
            hardwareBackHandlerStack = new List<HardwareBackPressedHandler>();

            // Hook up audit events        
            AuditLog.Audits += new EventHandler<AuditEventArgs>(HandleAudits);
            // Unhandled exceptions in the app domain go to LogError, which also reports them as
            // analytics events once an instance exists.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleUnhandledException);

            // These handlers are attached before any service is added, so every later addition of
            // an analytics, settings or coroutine service is observed.
            ServiceAdded +=  new EventHandler<ServiceChangeEventArgs>(HandleServiceAdded);
            ServiceRemoved += new EventHandler<ServiceChangeEventArgs>(HandleServiceRemoved);
            // Registered first because DoInstallCheck, PlatformInfo and most device checks resolve
            // the platform provider as a required service.
            AddService<IPlatformProvider>(platformProvider);

            // Runs before the GameObject is created; its analytics events are queued unless an
            // analytics service has already been added.
            DoInstallCheck();
            CreateRalteroGameObject();
        }

        public static RalteroApplication Instance
        {
            get { return RalteroApplication.instance; }
        }

        public static void Create(IPlatformProvider platformProvider, IRalteroAppInfo ralteroAppData)
        {
            // Locks on the type object, which is the same lock the LogWriter property uses for its
            // lazy initialisation.
            lock (typeof(RalteroApplication))
            {
                if (instance != null)
                {
                    // Creation happens only once; Instance keeps the first object for the rest of
                    // the run.
                    throw new InvalidOperationException("RalteroApplication already created");
                }
                // Checked only after the duplicate test, so a null provider throws before instance
                // is assigned.
                Validation.CheckNotNull(platformProvider, "platformProvider");
                instance = new RalteroApplication(ralteroAppData, platformProvider);

                // Reads the platform through the provider the constructor just registered, so
                // PlatformInfo must be available at creation time.
                MobilePlatform x = instance.PlatformInfo.Platform;

                // Subscribing through the StateChange accessor calls the handler once at once with
                // the current state, as well as on later changes.
                instance.StateChange += instance.HandleStateChange;
            }
        }

        /// <summary>
        /// Gets the application info.
        /// </summary>
        public IRalteroAppInfo ApplicationInfo
        {
            get { return appData; }
        }

        /// <summary>
        /// Gets the game product name.
        /// </summary>
        public string ProductName
        {
            get { return appData.ProductName; }
        }

        public bool IsDebug
        {
            get { return CoreApplication.IsDebug; }
        }

        public bool IsModal
        {
            get { return modalRefCount > 0; }
        }

        public bool IsSpinner
        {
            // True while the platform provider shows an activity indicator; SendHardwareBackEvent
            // ignores the back button during that time.
            get { return PlatformProvider.HasActivityIndicator; }
        }

        public bool IsModalOrSpinner
        {
            get { return (IsModal || IsSpinner); }
        }

        public RalteroApplicationState ApplicationState
        {
            // The setter does not store the value. Each Modal increments the counter and each
            // Normal decrements it, so the getter reports Modal while any request is still
            // outstanding.
            get { return IsModal ? RalteroApplicationState.Modal : RalteroApplicationState.Normal; }
            set
            {
                // Example: Modal, Modal, Normal leaves the count at 1 and sends only the first
                // notification. A second Normal takes the count to 0 and sends the second one.
                if (value == RalteroApplicationState.Modal)
                {
                    ++modalRefCount;
                    if (modalRefCount == 1)
                    {
                        SendApplicationStateChange();
                    }
                }
                else if (value == RalteroApplicationState.Normal && modalRefCount > 0)
                {
                    // Reached only when the count is positive. A Normal with the count already at
                    // zero makes no change and sends no notification.
                    --modalRefCount;
                    if (modalRefCount == 0)
                    {
                        SendApplicationStateChange();
                    }
                }
            }
        }

        /// <summary>
        /// Set once in CreateRalteroGameObject from the component attached there; StartCoroutine
        /// and UnloadAssetBundles run their coroutines on it.
        /// </summary>
        public RalteroApplicationBehaviour RalteroBehaviour { get; private set; }

        public GameObject RalteroGameObject
        {
            get { return ralteroGameObject; }
        }

        /// <summary>
        /// Gets the active user.
        /// </summary>
        public IUser ActiveUser
        {
            get { return (UserService != null) ? UserService.ActiveUser : null; }
        }

        public IUserSession ActiveUserSession
        {
            // Null when there is no active user.
            get { return (ActiveUser != null) ? ActiveUser.UserSession : null; }
        }

        public string ActiveGameId
        {
            get
            {
                // "dashboard" is returned when there is no game service or no active game.
                string result = "dashboard";
                var gameService = GameService;
                if (gameService != null && gameService.ActiveGame != null)
                {
                    result = gameService.ActiveGame.GameId;
                }
                return result;
            }
        }

        public string ActiveMetricPath
        {
            get
            {
                // Stays null when no game is active, unlike ActiveGameId, which falls back to a
                // fixed name.
                string result = null;
                var gameService = GameService;
                if (gameService != null && gameService.ActiveGame != null)
                {
                    result = gameService.ActiveMetricPath;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets an async dispatcher instance for safe discpatching to the main thread.
        /// </summary>
        public AsyncMessageDispatcher AsyncDispatch
        {
            get { return asyncDispatcher; }
        }

        /// <summary>
        /// Gets the Unity Application DataPath.
        /// </summary>
        public static string DataPath
        {
            get { return UnityEngine.Application.dataPath; }
        }

        /// <summary>
        /// Gets the Unity Application PersistentDataPath.
        /// </summary>
        public static string PersistentDataPath
        {
            get { return UnityEngine.Application.persistentDataPath; }
        }

        /// <summary>
        /// Gets the Unity Application StreamingAssetsPath.
        /// </summary>
        public static string StreamingAssetsPath
        {
            get { return UnityEngine.Application.streamingAssetsPath; }
        }

        /// <summary>
        /// Gets the RALTERO cache folder.
        /// </summary>
        public static string CacheFolder
        {
            // Example: with a persistent data path of P, this is P combined with "cache"; the user
            // and log folders follow the same pattern with "user" and "logs".
            get { return Path.Combine(PersistentDataPath, "cache"); }
        }

        /// <summary>
        /// Gets the RALTERO user folder.
        /// </summary>
        public static string UserFolder
        {
            // DoInstallCheck passes this folder to the install check.
            get { return Path.Combine(PersistentDataPath, "user"); }
        }

        /// <summary>
        /// Gets the RALTERO log folder.
        /// </summary>
        public static string LogFolder
        {
            get { return Path.Combine(PersistentDataPath, "logs"); }
        }

        public bool CheckDevice(MobilePlatform platform, SimpleDeviceType deviceType)
        {
            // Both the platform and the device type must match; the IsIosPhone, IsIosTablet,
            // IsAndroidPhone and IsAndroidTablet properties are built on this check.
            return platform == PlatformInfo.Platform && deviceType == PlatformInfo.DeviceType;
        }

        /// <summary>
        /// Indicates whether the application is running on a tablet.
        /// </summary>
        public bool IsTablet
        {
            get { return PlatformInfo.DeviceType == SimpleDeviceType.Tablet; }
        }

        /// <summary>
        /// Indicates whether the game is running on a Kindle Fire.
        /// </summary>
        public bool IsKindle
        {
            get
            {
                // The manufacturer entry under "system" is checked first. If it is absent or does
                // not match, the lower-cased device name is checked for a substring instead.
                if (PlatformProvider.SystemInfo.ContainsKey("system")) {
                    Dictionary<string, object> systemInfo = PlatformProvider.SystemInfo["system"] as Dictionary<string, object>;
            
                    if(systemInfo.ContainsKey("manufacturer")) {
                        string manufacturer = systemInfo["manufacturer"] as string;
                        if(manufacturer.ToLower().Contains("amazon")) {
                            return true;
                        }
                    }
                }

                // This is the fallback when the system info gives no matching manufacturer. The
                // device name is lower-cased, so the match ignores case.
                return PlatformInfo.Device.ToLower().Contains("kindle");
            }
        }

        /// <summary>
        /// Indicates whether the application is running on a phone.
        /// </summary>
        public bool IsPhone
        {
            get { return PlatformInfo.DeviceType == SimpleDeviceType.Phone; }
        }

        /// <summary>
        /// Indicates whether the application is running on an iOS platorm.
        /// </summary>
        public bool IsIos
        {
            get { return PlatformInfo.Platform == MobilePlatform.Ios; }
        }

        public bool IsIosPhone
        {
            get { return CheckDevice(MobilePlatform.Ios, SimpleDeviceType.Phone); }
        }

        public bool IsIosTablet
        {
            get { return CheckDevice(MobilePlatform.Ios, SimpleDeviceType.Tablet); }
        }

        /// <summary>
        /// Indicates whether the application is running on an Android platform.
        /// </summary>
        public bool IsAndroid
        {
            get { return PlatformInfo.Platform == MobilePlatform.Android; }
        }

        public bool IsAndroidPhone
        {
            get { return CheckDevice(MobilePlatform.Android, SimpleDeviceType.Phone); }
        }

        public bool IsAndroidTablet
        {
            get { return CheckDevice(MobilePlatform.Android, SimpleDeviceType.Tablet); }
        }

        public int AspectRatio
        {
            get { return PlatformInfo.RalteroDeviceInfo.AspectRatio; }
        }

        public IPlatformInfo PlatformInfo
        {
            get { return PlatformProvider.PlatformInfo; }
        }

        [Obsolete]
        public void ShowUserTokensDepleted()
        {
            // Delegates with a zero wager and a fixed context string.
            ShowPurchaseTokenBundle(0, "TokensDepleted");
        }

        public void ShowPurchaseTokenBundle(long wagerAmount, string context)
        {
            // When a custom buy-tokens prefab is set, it is loaded into the dialogue instead of
            // the built-in one. The context string does not reach that path.
            if (RalteroDialogue.CustomBuyTokensPrefabToLoad != null)
            {
                RalteroDialogue.Instance.customPrefabToLoad = RalteroDialogue.CustomBuyTokensPrefabToLoad;
                RalteroDialogue.Instance.Launch((result) =>
                {
                    if (result.HasException)
                    {
                        LogError("Buy Token Dialog", result.Exception);
                    }
                });
            }
            else
            {
                // The context reaches the built-in dialogue through its data dictionary. Failures
                // from either dialogue are logged through LogError rather than thrown.
                var dialogData = new Dictionary<string, object>();
                dialogData.Add("context", context);
                RalteroDialogue.Instance.Launch ("Need More Tokens?", "Select from the following options:", "More Token Options", "No Thanks", RalteroDialogue.DialogueType.buyTokensInGame, "TokenBundleMoreOptionsDialogue", dialogData, (result) =>
                {
                    if (result.HasException)
                    {
                        LogError("Buy Token Dialog", result.Exception);
                    }
                });
            }
        }

        /// <summary>
        /// Increments or decrements the active user's token balance by the specified amound.
        /// </summary>
        [Obsolete]
        public void AdjustTokenBalance(long amount)
        {
            UserService.ActiveUser.AdjustTokenBalance(amount);
        }

        /// <summary>
        /// Retrieves the active user's token balance.
        /// </summary>
        public long GetTokenBalance()
        {
            // Balance and wager operations all go to the core application, which is looked up as a
            // required service on each call.
            return CoreApplication.GetTokenBalance();
        }

        public void AdjustForWager(long amount)
        {
            CoreApplication.AdjustForWager(amount);
        }

        /// <summary>
        /// Changes the active user's balance by the specified amound.
        /// A single method for all winnings
        /// </summary>
        public void AdjustForWinnings(long amount)
        {
            CoreApplication.AdjustForWinnings(amount);
        }

        public void AdjustForWinnings(long amount, string gameId)
        {
            CoreApplication.AdjustForWinnings(amount, gameId);
        }

        public bool UserCanWager(long amount)
        {
            return CoreApplication.UserCanWager(amount);
        }

        public bool ToggleAudio()
        {
            bool audioEnabled = false;

            // If user settings are available, save the setting there.  This settins are persisted across application sessions.
            if (UserSettings != null)
            {
                // The assignment flips the persisted setting and yields the new value, so the
                // choice carries over to later sessions.
                audioEnabled = (UserSettings.AudioState = !UserSettings.AudioState);
            }
            else
            {
                // Otherwise, toggle Unity's AudioListener.volume property
                audioEnabled = !(AudioListener.volume > 0);
            }

            // Volume becomes 1 or 0 whichever branch decided the state. Example: with no user
            // settings and a volume of 0.5, audioEnabled is false and the volume drops to 0.
            EnableAudio(audioEnabled);
            SendAnalyticsEvent(audioEnabled ? SoundAnalytic.SoundOn() : SoundAnalytic.SoundOff());

            return audioEnabled;
        }

        public void SendAnalyticsEvent(IAnalyticEvent analyticEvent)
        {
            // A null event throws before anything is published or queued.
            Validation.CheckNotNull(analyticEvent, "analyticEvent");
            // Handle deferred analytics by queuing them for later processing
            var analyticsService = AnalyticsService;
            if (analyticsService != null)
            {
                analyticsService.Publish(analyticEvent);
            }
            else if (analyticsQueue != null)
            {
                // Caps the backlog. Once more than 100 events are queued, the oldest is dropped
                // before the new one is added, so the queue holds at most 101 entries.
                if (analyticsQueue.Count > 100)
                {
                    analyticsQueue.RemoveAt(0);
                }
                analyticsQueue.Add(analyticEvent);
            }
        }

        /// <summary>
        /// Publishes the hardware back event to the active callback.
        /// </summary>
        public void SendHardwareBackEvent()
        {
            // Ignored while a spinner is shown or when no handler is registered.
            if (!IsSpinner && OnHardwareBackPressed != null)
            {
                OnHardwareBackPressed();
            }
        }

        /// <summary>
        /// Adds the hardware back event callback that will get fired instead on a hardware backButtonPressed.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void AddHardwareBackEventCallback(HardwareBackPressedHandler callback)
        {
            Validation.CheckNotNull(callback, "callback");
            // The newest callback becomes active at once. Adding the same callback twice puts it
            // on the stack twice.
            hardwareBackHandlerStack.Add(callback);
            OnHardwareBackPressed = callback;
        }

        /// <summary>
        /// Removes the hardware back event callback and adjusts to the previous back event callback if one exists.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void RemoveHardwareBackEventCallback(HardwareBackPressedHandler callback)
        {
            Validation.CheckNotNull(callback, "callback");
            // List.Remove drops only the first match. The active handler then becomes whatever is
            // last, or null when the stack is empty. Example: with [A, B], removing B makes A
            // active.
            hardwareBackHandlerStack.Remove(callback);
            if (hardwareBackHandlerStack.Count > 0)
            {
                OnHardwareBackPressed = hardwareBackHandlerStack[hardwareBackHandlerStack.Count - 1];
            }
            else
            {
                OnHardwareBackPressed = null;
            }
        }

        // BOOSTS

        public bool BoostPurchasingAvailable
        {
            get
            {
                // Looks the service up through the static Instance. Returns false when no boost
                // purchase service is registered.
                var boostService = RalteroApplication.Instance.GetService<IBoostPurchaseService>();
                if (boostService == null)
                {
                    return false;
                }
                return boostService.BoostPurchasingAvailable;
            }
        }

        public void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, AsyncResultHandler<bool> clientHandler)
        {
            var boostService = RalteroApplication.Instance.GetService<IBoostPurchaseService>();
            if (boostService == null)
            {
                // Unlike the availability check, purchasing throws when no boost purchase service
                // is registered.
                throw new BoostPurchasingNotAvailable();
            }
            boostService.PurchaseBoost(productId, confirmTitle, confirmTexture, clientHandler);
        }

        public void UnloadAssetBundles(Dictionary<string, AssetBundle> assetBundles)
        {
            Validation.CheckNotNull(assetBundles, "assetBundles");
            // The unload runs as a coroutine on the persistent behaviour, so the GameObject
            // created in the constructor must still exist.
            RalteroBehaviour.StartCoroutine(DoUnloadAssetBundles(assetBundles));
        }

        public void StartCoroutine(IEnumerator coroutine)
        {
            Validation.CheckNotNull(coroutine, "coroutine");
            RalteroBehaviour.StartCoroutine(coroutine);
        }

        public void LeaveBreadcrumb(string breadcrumb)
        {
            ICrittercismService crittercismService = GetService<ICrittercismService>();
            if (crittercismService != null)
            {
                // Validation and length handling run only when the service is registered;
                // otherwise the breadcrumb is silently dropped.
                Validation.CheckString(breadcrumb, "breadcrumb");
                // A breadcrumb over 140 characters is logged as a warning and cut to its first 139
                // characters before it is sent.
                if (breadcrumb.Length > 140)
                {
                    LogWarning(string.Format("Breadcrumb cannot exceed 140 characters: {0}", breadcrumb));
                    breadcrumb = breadcrumb.Substring(0, 139);
                }
                crittercismService.LeaveBreadcrumb(breadcrumb);
            }
        }

        public bool IsFeatureEnabled(string featureKey)
        {
            return IsFeatureEnabled(featureKey, false);
        }

        public bool IsFeatureEnabled(string featureKey, bool defaultValue)
        {
            // Feature flags come from the required local configuration service, which falls back
            // to the given default.
            return RalteroConfiguration.GetConfigurationEnabled(featureKey, defaultValue);
        }

        public string GetFeatureString(string featureKey, string defaultValue)
        {
            return RalteroConfiguration.GetConfigurationString(featureKey, defaultValue);
        }

        public void DispatchAsyncResult(AsyncResultHandler resultHandler, AsyncCallResult result)
        {
            // AsyncDispatch is null until a coroutine service has been added.
            AsyncDispatch.Dispatch(resultHandler, result);
        }

        public void DispatchAsyncResult<T>(AsyncResultHandler<T> resultHandler, AsyncCallResult<T> result)
        {
            AsyncDispatch.Dispatch(resultHandler, result);
        }

        public void DispatchAsyncMessage(IAsyncMessage asyncMessage)
        {
            AsyncDispatch.Dispatch(asyncMessage);
        }

        public void DispatchAsyncResult(AsyncResultHandlerEx resultHandler, AsyncCallResult callResult, object userData)
        {
            AsyncDispatch.Dispatch(resultHandler, callResult, userData);
        }
        #region Events

        public event EventHandler<ValueChangedEventArgs<long>> TokenBalanceChanged
        {
            add
            {
                // These events forward their accessors: subscribers are attached directly to the
                // core application, so it must be registered when subscribing or unsubscribing.
                CoreApplication.TokenBalanceChanged += value;
            }
            remove
            {
                CoreApplication.TokenBalanceChanged -= value;
            }
        }

        public event EventHandler<EventArgs> ShowHelpScreen
        {
            add
            {
                CoreApplication.ShowHelpScreen += value;
            }
            remove
            {
                CoreApplication.ShowHelpScreen -= value;
            }
        }

        public event EventHandler<ValueChangedEventArgs<string>> GameActivating
        {
            add
            {
                CoreApplication.GameActivating += value;
            }
            remove
            {
                CoreApplication.GameActivating -= value;
            }
        }

        public event EventHandler<ValueChangedEventArgs<string>> GameDeactivating
        {
            add
            {
                CoreApplication.GameDeactivating += value;
            }
            remove
            {
                CoreApplication.GameDeactivating -= value;
            }
        }

        /// <summary>
        /// Event fired when the RALTERO application state changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<RalteroApplicationState>> StateChange
        {
            add
            {
                // The delegate combination keeps listeners in subscription order for
                // SendApplicationStateChange.
                stateChangeListeners += value;
                // Each new subscriber is called at once with the current state, in addition to
                // later changes.
                value(this, new ValueChangedEventArgs<RalteroApplicationState>(ApplicationState));
            }

            remove
            {
                stateChangeListeners -= value;
            }
        }
        #endregion

        #region Platform Provider

        public IPlatformProvider PlatformProvider
        {
            // Required services are resolved through the registry on every access; this object
            // caches no reference to them.
            get { return this.GetRequiredService<IPlatformProvider>(); }
        }

        #endregion

        #region Core Application

        public ICoreApplication CoreApplication
        {
            get { return this.GetRequiredService<ICoreApplication>(); }
        }

        #endregion

        #region Rating Service
        public IRalteroRatingService RalteroRatingService
        {
            // Services fetched with GetService are optional and may be null, so callers check
            // before use.
            get { return this.GetService<IRalteroRatingService>(); }
        }
        #endregion

        #region Settings Service

        public IRalteroSettings RalteroSettings
        {
            get { return this.GetRequiredService<IRalteroSettings>(); }
        }

        #endregion

        #region User Service

        public IUserService UserService
        {
            get { return this.GetRequiredService<IUserService>(); }
        }
        #endregion

        #region Analytic Event Service

        public IAnalyticEventService AnalyticsService
        {
            get { return this.GetService<IAnalyticEventService>(); }
        }
        #endregion

        #region User Settings

        /// <summary>
        /// Gets the persisted user settings for the current user.
        /// </summary>
        public IUserSettings UserSettings
        {
            get { return this.GetService<IUserSettings>(); }
        }

        #endregion

        #region Scene Manager

        public ISceneManager SceneManager
        {
            get { return this.GetRequiredService<ISceneManager>(); }
        }

        #endregion

        #region Message Service

        public IMessageService MessageService
        {
            get { return this.GetRequiredService<IMessageService>(); }
        }

        #endregion

        #region Event Service

        public IEventService EventService
        {
            get { return this.GetService<IEventService>(); }
        }

        #endregion

        #region Local Configuration

        /// <summary>
        /// Gets the <see cref="IConfiguration"/> object to consume local configuration.
        /// </summary>
        public IRalteroConfiguration RalteroConfiguration
        {
            get { return this.GetRequiredService<IRalteroConfiguration>(); }
        }

        #endregion

        #region GameService

        public IGameService GameService
        {
            get { return this.GetRequiredService<IGameService>(); }
        }

        #endregion

        #region In Game Services

        public IInGameServices InGameServices
        {
            get { return this.GetService<IInGameServices>(); }
        }

        #endregion

        #region Coroutine Service

        public ICoroutineService CoroutineService
        {
            get { return this.GetRequiredService<ICoroutineService>(); }
        }

        #endregion

        #region IServiceDiscovery implementation

        private IServiceDiscovery ServiceDiscovery
        {
            get 
            {
                // Lazily creates the registry, which is why the constructor can subscribe to
                // ServiceAdded before any field has been set up.
                if (services == null)
                {
                    services = new ServiceDiscovery();
                }
                return services;
            }
        }

        /// <summary>
        /// Add and remove go through the concrete registry type, so the object created by the
        /// ServiceDiscovery property must remain that type.
        /// </summary>
        public void AddService(Type serviceType, object service)
        {
            ((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).Add(serviceType, service);
        }

        public T AddService<T>(T service) where T : class
        {
            return ((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).Add<T>(service);
        }

        public void Remove(Type serviceType)
        {
            ((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).Remove(serviceType);
        }

        public void RemoveService<T>()
        {
            ((Raltero.Utils.Services.ServiceDiscovery)ServiceDiscovery).RemoveService<T>();
        }

        public TServiceType GetService<TServiceType>() where TServiceType : class
        {
            return ServiceDiscovery.GetService<TServiceType>();
        }

        public TServiceType GetRequiredService<TServiceType>() where TServiceType : class
        {
            return ServiceDiscovery.GetRequiredService<TServiceType>();
        }

        public bool HasService(Type serviceType)
        {
            return ServiceDiscovery.HasService(serviceType);
        }

        public object this[Type serviceType]
        {
            get { return ServiceDiscovery[serviceType]; }
        }

        public IEnumerable<Type> Services
        {
            get { return ServiceDiscovery.Services; }
        }

        public event EventHandler<ServiceChangeEventArgs> ServiceAdded
        {
            // Subscriptions are forwarded to the registry, so the handlers are held there rather
            // than on this object.
            add { ServiceDiscovery.ServiceAdded += value; }
            remove { ServiceDiscovery.ServiceAdded -= value; }
        }

        public event EventHandler<ServiceChangeEventArgs> ServiceRemoved
        {
            add { ServiceDiscovery.ServiceRemoved += value; }
            remove { ServiceDiscovery.ServiceRemoved -= value; }
        }

        /// <summary>
        /// Forwards to the registry's own IServiceProvider implementation.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // Explicitly add this method to satisfy the IServiceProvider interface requirement.
            return ((IServiceProvider)ServiceDiscovery).GetService(serviceType);
        }

        public void AddDependency<T>(ServiceDependencyDelegate<T> callback)
        {
            ((IServiceDependency)ServiceDiscovery).AddDependency<T>(callback);
        }

        public void RemoveDependency<T>(ServiceDependencyDelegate<T> callback)
        {
            ((IServiceDependency)ServiceDiscovery).RemoveDependency<T>(callback);
        }

        #endregion

        #region Private Implementation

        private void DoInstallCheck()
        {
            // A launch event is sent on every creation, before the install state is known.
            SendAnalyticsEvent(new LaunchAnalytic(ApplicationInfo.AppVersion));

            try
            {
                System.Version previousVersion;
                // Takes the user folder and the current version, and yields an install state
                // together with the previous version. Only the Install and Upgrade states send
                // further events.
                switch (RalteroInstallCheck.PerformRalteroInstallCheck(UserFolder, ApplicationInfo.AppVersion, out previousVersion))
                {
                    case RalteroInstallState.Install:
                        SendAnalyticsEvent(new InstallAnalytic(ApplicationInfo.AppVersion, PlatformProvider.Referrer));
                        // Install attribution is requested only on a fresh install, after the
                        // install event has been queued.
                        PlatformProvider.determineInstallAttribution();
                        break;
                    case RalteroInstallState.Upgrade:
                        SendAnalyticsEvent(new UpgradeAnalytic(ApplicationInfo.AppVersion, previousVersion));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the install check is logged, so construction still goes on to
                // create the GameObject.
                LogError("Install Check Error", ex);
            }
        }

        private void DoStartAnalytics(IAnalyticEventService analyticsService)
        {
            if (analyticsService != null && analyticsQueue != null)
            {
                // Events queued before the service existed are published in their original order,
                // and then the queue is emptied.
                foreach (IAnalyticEvent analyticEvent in analyticsQueue)
                {
                    analyticsService.Publish(analyticEvent);
                }
                analyticsQueue.Clear();
            }
        }

        private void CreateRalteroGameObject()
        {
            // The guard keeps a single persistent object for the application.
            if (ralteroGameObject == null)
            {
                // Create the game object and attach the RalteroApplication behaviour.
                ralteroGameObject = new GameObject(GetType().Name, new Type[] { typeof(RalteroApplicationBehaviour) });
                // Keeps the object across scene loads, so the behaviour and its coroutines outlive
                // scene changes.
                UnityEngine.Object.DontDestroyOnLoad(ralteroGameObject);
                // The component was attached by the GameObject constructor above, so this lookup
                // finds it.
                RalteroBehaviour = ralteroGameObject.GetComponent<RalteroApplicationBehaviour>();
            }
        }

        private void PauseAudioListener()
        {
            // Post-increment means only the pause from zero sets the flag. Example: two pauses
            // give a count of 2; one resume leaves it at 1 and still paused; the second resume
            // reaches 0 and unpauses.
            if (audioListenerRefCount++ == 0)
            {
                AudioListener.pause = true;
            }
        }

        private void ResumeAudioListener()
        {
            // Resumes while the count is already zero are ignored, so the count never goes
            // negative.
            if (audioListenerRefCount > 0 && --audioListenerRefCount == 0)
            {
                AudioListener.pause = false;
            }
        }

        private IEnumerator DoUnloadAssetBundles(Dictionary<string, AssetBundle> assetBundles)
        {
            // Waits one second, then unloads each bundle along with its loaded objects. A failure
            // on one bundle is logged as a warning and the remaining bundles are still unloaded.
            yield return new WaitForSeconds(1);
            foreach (var kvp in assetBundles)
            {
                try
                {
                    kvp.Value.Unload(true);
                }
                catch (Exception ex)
                {
                    LogWarning(ex);
                }
            }
        }

        private void EnableAudio(bool audioEnabled)
        {
            AudioListener.volume = audioEnabled ? 1.0f : 0.0f;
        }

        internal void ApplicationExit()
        {
            // Closes the static log writer if it was ever created.
            if (logWriter != null)
            {
                logWriter.Close();
            }
        }

        #endregion

        #region Event handlers
        private void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Routed through LogError, so the exception is also reported as an analytics event.
            LogError("Unhandled Exception: {0}", e.ExceptionObject as Exception);
        }

        private void HandleAudits(object sender, AuditEventArgs e)
        {
            switch (e.Severity)
            {
                case AuditSeverity.Critical:
                case AuditSeverity.Emergency:
                    break;
                case AuditSeverity.Alert:
                case AuditSeverity.Error:
                    break;
            }
        }

        /// <summary>
        /// Handles the framework services added.
        /// </summary>
        private void HandleServiceAdded(object sender, ServiceChangeEventArgs eventArgs)
        {
            // Three service types trigger wiring: an analytics service flushes the queue, user
            // settings apply their stored audio state, and a coroutine service builds the async
            // dispatcher.
            if (eventArgs.ServiceType == typeof(IAnalyticEventService))
            {
                OnAnalyticsServiceAdded(eventArgs.GetService<IAnalyticEventService>());
            }
            else if (eventArgs.ServiceType == typeof(IUserSettings))
            {
                // Applies the persisted audio choice as soon as the settings become available.
                EnableAudio((eventArgs.Service as IUserSettings).AudioState);
            }
            else if (eventArgs.ServiceType == typeof(ICoroutineService))
            {
                asyncDispatcher = new AsyncMessageDispatcher(eventArgs.GetService<ICoroutineService>());
            }
        }

        private void HandleServiceRemoved(object sender, ServiceChangeEventArgs eventArgs)
        {
            if (eventArgs.ServiceType == typeof(IAnalyticEventService))
            {
                OnAnalyticsServiceRemoved(eventArgs.GetService<IAnalyticEventService>());
            }
            else if (eventArgs.ServiceType == typeof(ICoroutineService))
            {
                // Stops the dispatcher that was created when the coroutine service was added.
                asyncDispatcher.Stop();
            }
        }

        private void HandleStateChange(object sender, ValueChangedEventArgs<RalteroApplicationState> e)
        {
        }

        private void HandlePlatformAnalyticEvents(IAnalyticEvent analyticEvent)
        {
            // Receives Application and Purchase class events, registered in
            // OnAnalyticsServiceAdded, and forwards them to the platform provider.
            GetRequiredService<IPlatformProvider>().SendAnalyticsEvent(analyticEvent);
        }

        private void OnAnalyticsServiceAdded(IAnalyticEventService analyticsService)
        {
            analyticsService.AllEvents += HandleAllAnalyticEvents;
            // The proxy listener is kept in a field so it can be stopped when the service is
            // removed.
            proxyReporting = new ProxyReportingListener(analyticsService);
            analyticsService.RegisterForClassEvents(AnalyticEventClass.Application, HandlePlatformAnalyticEvents);
            analyticsService.RegisterForClassEvents(AnalyticEventClass.Purchase, HandlePlatformAnalyticEvents);
            // Flushing comes last, so the queued events are published through the service after
            // its handlers are attached.
            DoStartAnalytics(analyticsService);
        }

        private void OnAnalyticsServiceRemoved(IAnalyticEventService analyticsService)
        {
            if (proxyReporting != null)
            {
                proxyReporting.Stop();
                proxyReporting = null;
            }
            // Undoes each registration made in OnAnalyticsServiceAdded on the same service
            // instance.
            analyticsService.AllEvents -= HandleAllAnalyticEvents;
            analyticsService.UnregisterForClassEvents(AnalyticEventClass.Application, HandlePlatformAnalyticEvents);
            analyticsService.UnregisterForClassEvents(AnalyticEventClass.Purchase, HandlePlatformAnalyticEvents);
        }

        private void HandleAllAnalyticEvents(IAnalyticEvent analyticEvent)
        {
            LoginUserAnalytic loginAnalytic = analyticEvent as LoginUserAnalytic;
            if (loginAnalytic != null && !loginAnalytic.IsGuest)
            {
                // A non-guest login turns off guest mode on the platform provider; guest logins
                // leave it unchanged.
                PlatformProvider.GuestModeEnabled = false;
            }
        }

        private void SendApplicationStateChange()
        {
            // Built once and shared by the local listeners and by the event service, which
            // publishes it under "ApplicationStateChange".
            EventArgs eventArgs = new ValueChangedEventArgs<RalteroApplicationState>(ApplicationState);
            if (stateChangeListeners != null)
            {
                stateChangeListeners.FireEvent(this, eventArgs);
            }
            IEventService eventService = GetService<IEventService>();
            if (eventService != null)
            {
                eventService.Publish("ApplicationStateChange", eventArgs);
            }
        }
        #endregion

        #region Logging implementation

        public static LogSeverity LogSeverity
        {
            // Reading this initialises the log writer. The setters of both severity properties
            // discard the value.
            get { return LogWriter.BaseSeverity; }
            set { }
        }

        public static LogSeverity ConsoleLogSeverity
        {
            get { return AbstractLogWriter.DefaultLogLevel; }
            set { }
        }

        private static ILogWriter logWriter = null;

        private static ILogWriter LogWriter
        {
            get
            {
                // Double-checked lazy creation under the type lock, so concurrent first calls
                // create only one writer.
                if (logWriter == null)
                {
                    lock (typeof(RalteroApplication))
                    {
                        if (logWriter == null)
                        {
                            // A temporary list writer is replayed into the Unity debug writer.
                            // That writer then replaces it and is also handed to component
                            // logging.
                            logWriter = new ListLogWriter("temp");
                            ILogWriter w = new UnityDebugLogWriter("RalteroApplication");
                            (logWriter as ListLogWriter).Replay(w);
                            logWriter = w;
                            ComponentLog.ComponentLogWriter = logWriter;
                        }
                    }
                }
                return logWriter;
            }
        }

        [Conditional("DEBUG")]
        public static void LogDebug(string message)
        {
            // Conditional("DEBUG") removes calls to these methods unless the calling code is
            // compiled with DEBUG defined.
            LogWriter.LogDebug(message);
        }

        [Conditional("DEBUG")]
        public static void LogDebug(object obj)
        {
            try
            {
            }
            catch
            {
                // Swallow exceptions
            }
        }

        [Conditional("DEBUG")]
        public static void LogDebug(string formatString, params object[] args)
        {
            try
            {
            }
            catch
            {
                // Swallow exceptions
            }
        }

        [Conditional("DEBUG")]
        public static void LogInfo(string message)
        {
            // Info messages reach the writer only in DEBUG builds; warnings and errors are logged
            // in all builds.
            LogWriter.Log(message, LogSeverity.Info);
        }

        [Conditional("DEBUG")]
        public static void LogInfo(object obj)
        {
            if (obj != null)
            {
                try
                {
                }
                catch
                {
                    // Swallow exceptions
                }
            }
        }

        [Conditional("DEBUG")]
        public static void LogInfo(string formatString, params object[] args)
        {
            try
            {
            }
            catch
            {
                // Swallow exceptions
            }
        }

        public static void LogWarning(string message)
        {
            LogWriter.LogWarning(message);
        }

        public static void LogWarning(object obj)
        {
            if (obj != null)
            {
                try
                {
                    // The object overload logs the object's string form, logs nothing for null,
                    // and swallows any exception from ToString or logging.
                    LogWarning(obj.ToString());
                }
                catch
                {
                    // Swallow exceptions
                }
            }
        }

        public static void LogWarning(string formatString, params object[] args)
        {
            try
            {
                // Formats with the current culture. A bad format string or argument list is
                // swallowed instead of thrown.
                LogWarning(String.Format(CultureInfo.CurrentCulture, formatString, args));
            }
            catch
            {
                // Swallow exceptions
            }
        }

        private static void InternalLogError(string message)
        {
            LogWriter.LogError(message);
        }

        public static void LogError(string message)
        {
            try
            {
                InternalLogError(message);

                // Send the error to the analytics service
                if (RalteroApplication.Instance != null)
                {
                    // When an application exists, each error also becomes an analytics event,
                    // which is queued if no analytics service is registered yet.
                    RalteroApplication.Instance.SendAnalyticsEvent(new ErrorMessageAnalytic(message));
                }
            }
            catch
            {
                // Swallow exceptions
            }
        }

        public static void LogError(Exception ex)
        {
            try
            {
                // In debug mode the full exception text, including its stack trace, is logged;
                // otherwise only the message is logged.
                if (RalteroApplication.Instance != null && RalteroApplication.Instance.IsDebug)
                {
                    InternalLogError(ex.ToString());
                }
                else
                {
                    InternalLogError(ex.Message);
                }

                // Send the exception to the analytics service
                if (Instance != null)
                {
                    Instance.SendAnalyticsEvent(new ExceptionAnalytic(ex));
                }
            }
            catch
            {
                // Swallow exceptions
            }
        }

        public static void LogError(string message, Exception ex)
        {
            try
            {
                if (RalteroApplication.Instance != null && RalteroApplication.Instance.IsDebug)
                {
                    // Example: outside debug, "Install Check Error" with an exception whose
                    // message is M logs "Install Check Error: M".
                    InternalLogError(string.Format("{0}: {1}", message, ex));
                }
                else
                {
                    InternalLogError(string.Format("{0}: {1}", message, ex.Message));
                }

                // Send the exception to the analytics service
                if (Instance != null)
                {
                    Instance.SendAnalyticsEvent(new ExceptionAnalytic(message, ex));
                }
            }
            catch
            {
                // Swallow exceptions
            }
        }
        #endregion
    }
}
