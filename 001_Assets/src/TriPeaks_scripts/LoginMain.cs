/*
 * Runs the login startup. CustomStart registers account services, picks either a Facebook
 * auto-login or guest mode, then runs DoLoadDashboard through UpdateMgr, which either loads the
 * login scene or launches the hub's game. The static LoadLoginScene and LoadLoginSceneForUpgrade
 * swap the startup and login roots, and only the upgrade variant goes on to call CustomStart.
 * Cleanup unhooks HandleUserActivated when a user activates or the object is destroyed.
 * HandleLogin is the static callback that installs per-session services once a login result
 * arrives.
 */
using UnityEngine;
using System.Collections;
using System;
using Ixviro.V1_0;
using Ixviro.V1_1;
using Raltero.Utils.Events;

using Raltero.Core;
using Raltero.Utils;
using Raltero.Api;
using Raltero.Core.Services;

public class LoginMain : Dispatcher
{
  public Transform startupSceneRoot;
  public Transform loginSceneRoot;
  /// <summary>
  /// Handed to SameLevelGameService in DoLoadDashboard as the objects to activate, while the next
  /// array lists the ones to deactivate.
  /// </summary>
  public Transform[] gameSceneRoots;
  public Transform[] gameSceneDeactivateRoots;

  public static LoginMain Inst;
  /// <summary>
  /// Set only by the upgrade entry point; while it is true, GetAutoLogin reports no saved login.
  /// </summary>
  public static bool      isUpgradePath;
  /// <summary>
  /// Non-null only after LoadLoginSceneForUpgrade, and IsUpgradeMode tests exactly that.
  /// </summary>
  static string           upgradeBackScene;

  /// <summary>
  /// Makes Cleanup run its work at most once per instance.
  /// </summary>
  bool                    isCleanedUp;
  bool                    stoppedWaiting;

  [NonSerialized]
  public bool connectedToRALTERO;

  [NonSerialized]
  public bool isAutoLoggingIn;
  [NonSerialized]
  public bool currentlyLoggingIn;

  /// <summary>
  /// Passed on to SameLevelGameService, so it is raised there rather than here.
  /// </summary>
  public      event Callback onLoginDone;

  protected override void Awake()
  {
    base.Awake();
    // Only the first awakened instance becomes Inst; later ones keep running but the static
    // helpers never reach them.
    if (!Inst)
    {
      Inst = this;
    }
  }

  void OnDestroy()
  {
    // Runs before Inst is cleared so the UserActivated handler is detached even on an instance
    // that was never Inst.
    Cleanup();
    if (Inst == this)
    {
      Inst = null;
    }
  }

  public void CustomStart()
  {
    // Must come first so account services exist and HandleUserActivated is subscribed before any
    // login can activate a user.
    Initialize();

    isAutoLoggingIn = false;
    bool haveCachedFacebookToken;
    // If Facebook ever held a token or guest auto-login, even an expired cached token counts;
    // otherwise a saved login record of type Dashboard is treated as a cached token.
    if (CDKFacebookLogin.HasEverHadAccessTokenOrGuestAutoLogin())
    {
        haveCachedFacebookToken = CDKFacebookLogin.GetAccessTokenEvenIfExpired() != null;
    }
    else
    {
        ILoginRecord record = GetAutoLogin();
        haveCachedFacebookToken = record != null && record.LoginType == LoginProviderType.Dashboard;
    }
    // A live Facebook session or a cached token starts auto-login with a null callback; anything
    // else falls back to guest mode.
    if (Facebook.Unity.FB.IsLoggedIn || haveCachedFacebookToken)
    {
        isAutoLoggingIn = true;
        CDKFacebookLogin.LoginWithFacebook(null);
    }
    else
    {
        PreLoginEventHandler.Inst.OnGuestMode(this);
    }

    if (!stoppedWaiting)
    {
      StopWaiting();
    }
    connectedToRALTERO = true;
    // The dashboard load starts whichever login branch was taken, without waiting for that login
    // to finish.
    LoadDashboard();
  }

  public void PlayTitleAnims()
  {
    if (TriPeaks.Inst.irisIn)
    {
      TriPeaks.Inst.irisIn.wait = false;
    }
  }

  public void StopWaiting()
  {
    stoppedWaiting = true;
  }

  /// <summary>
  /// Returns the lock coroutine so a caller can yield on it; with no Inst it returns a boxed 0f, so
  /// callers still get a non-null object.
  /// </summary>
  public static object AcquireLoginLock()
  {
    object coroutine = null;
    if (Inst)
    {
      coroutine = CoroutineHelper.StartCoroutine(Inst.DoAcquireLoginLock());
    }
    return coroutine ?? (object)0f;
  }
  /// <summary>
  /// Checks once per frame until no other login holds the flag, then takes it; the flag is released
  /// through a CoroutineHelper cleanup, which skips the reset once this component has been
  /// destroyed.
  /// </summary>
  IEnumerator DoAcquireLoginLock()
  {
    while (currentlyLoggingIn)
    {
      yield return null;
    }

    currentlyLoggingIn = true;
    CoroutineHelper.RegisterCleanup(delegate {
      if (this)
      {
        currentlyLoggingIn = false;
      }
    });
  }
	
  /// <summary>
  /// Returns null on the upgrade path, when settings are missing, or when no last login was saved.
  /// </summary>
  public static ILoginRecord GetAutoLogin()
  {
    if (!isUpgradePath)
    {
      IRalteroSettings ralteroSettings = RalteroApplication.Instance.RalteroSettings;
      if (ralteroSettings != null)
      {
        ILoginRecord loginRecord = ralteroSettings.LastLogin;
        if (loginRecord != null)
        {
          return loginRecord;
        }
      }
    }

    return null;
  }

  void Initialize()
  {
    // Account services are added when no user is active or when none are registered yet.
    if (RalteroApplication.Instance.ActiveUser == null || !RalteroApplication.Instance.HasService(typeof(IAccountServices)))
    {
      RalteroApplication.Instance.AddService(typeof(IAccountServices), new AccountServices());
    }

    RalteroApplication.Instance.UserService.UserActivated += HandleUserActivated;
  }

  void Cleanup()
  {
    if (!isCleanedUp)
    {
      isCleanedUp = true;
      if (RalteroApplication.Instance != null)
      {
        RalteroApplication.Instance.UserService.UserActivated -= HandleUserActivated;
        // Drops the login service registration along with the handler.
        RalteroApplication.Instance.Remove(typeof(ILoginService));
      }
    }
  }

  /// <summary>
  /// Cached guest credentials log in directly, the three social providers go through
  /// LoginWithProvider, and the remaining listed types do nothing; both calls report to
  /// HandleLogin.
  /// </summary>
  void PerformAutoLogin(ILoginRecord loginRecord)
  {
    switch (loginRecord.LoginType)
    {
      case LoginProviderType.RalteroGuest:
        RalteroApplication.Instance.GetRequiredService<ILoginService>().LoginCached(loginRecord.Username, loginRecord.Password, HandleLogin);
        break;
      case LoginProviderType.Facebook:
      case LoginProviderType.GooglePlus:
      case LoginProviderType.Amazon:
        RalteroApplication.Instance.GetRequiredService<ILoginService>().LoginWithProvider(loginRecord.LoginType, HandleLogin);
        break;
      case LoginProviderType.IntuitIapGuest:
          break;
      case LoginProviderType.Dashboard:
        // The active game id is dashboard, but load dashboard anyway
        break;
      case LoginProviderType.SwordAndSupplyGuest:
        break;
    }
  }

  void HandleUserActivated(object sender, ValueChangedEventArgs<IUser> e)
  {
    // During a guest upgrade the upgrade handler takes over and Cleanup is skipped, so this
    // handler stays subscribed.
    if (CDKFacebookLogin.isUpgrading)
    {
      CDKFacebookLogin.OnUpgradeGuestLogin();
      return;
    }
    TripeaksAnalyticsV2.SentFtueEvent("logged_in", 0);

    Cleanup();
  }

  void LoadDashboard()
  {
    UpdateMgr.Inst.StartSequence(null, DoLoadDashboard());
  }

  /// <summary>
  /// Runs as an UpdateMgr sequence so it can yield while the manifest downloads or a game launch is
  /// retried.
  /// </summary>
  IEnumerator DoLoadDashboard()
  {
    // Load next scene
    IHubLevelDescriptorService hubDesc = RalteroApplication.Instance.GetService<IHubLevelDescriptorService>();
    ISceneManager sceneManager = RalteroApplication.Instance.GetRequiredService<ISceneManager>();
    // With no hub descriptor, or a hub that stays on the dashboard, only the login scene loads.
    if (hubDesc == null || hubDesc.sceneAfterLogin == "dashboard")
    {
      sceneManager.LoadLogin();
    }
    else
    {
      // If we have the scene cached, continue
      // If not, wait while the manifest downloads - display downloading
      ISideloadingService sideLoadingService = RalteroApplication.Instance.GetService<ISideloadingService>();
      if (sideLoadingService != null)
      {
        // Quick check if the manifest is present, this is the same way the downloader checks it.
        bool USE_LOCAL_ASSETS = RalteroApplication.Instance.RalteroConfiguration.CdnUrl == RalteroApplication.StreamingAssetsPath;
        string AppId = RalteroApplication.Instance.ApplicationInfo.AppPrefixId;
        Version AppVersion = RalteroApplication.Instance.ApplicationInfo.AppVersion;
        string CdnRoot = RalteroApplication.Instance.RalteroConfiguration.CdnUrl;
        string DeviceInfoPlatformToStringToLower = RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo.Platform.ToString().ToLower();
        // For example AppId "tp", platform Android and version 1.2 give
        // "tp_Manifest_android_1.2.xml" under "<CdnUrl>/tp/".
        string manifestName = string.Format("{0}_Manifest_{1}_{2}.xml", AppId, DeviceInfoPlatformToStringToLower, AppVersion);
        string manifestUrl = string.Format("{0}/{1}/{2}", CdnRoot, AppId, manifestName);
        // With local assets and no manifest file on disk there is nothing to wait for; otherwise a
        // manifest not yet in memory makes this sequence wait on DownloadManifest.
        if ( USE_LOCAL_ASSETS && ! System.IO.File.Exists(manifestUrl ) )
        {
        }
        else if (sideLoadingService.RalteroManifest == null)
        {
          yield return UpdateMgr.Inst.StartSequence(null, DownloadManifest());
        }
      }
      else
      {
        UnityEngine.Debug.LogError("SideloadingService is null, manifest may be missing");
      }

      IGameDescriptor gameDesc = null;
      // If several games match the hub's scene, the last one in the list wins.
      foreach (IGameDescriptor desc in RalteroApplication.Instance.GameService.Games)
      {
        if (desc.PrimaryScene == hubDesc.sceneAfterLogin)
        {
          gameDesc = desc;
        }
      }
      
      SameLevelGameService slgs = RalteroApplication.Instance.GameService as SameLevelGameService;
      if (slgs != null)
      {
        slgs.objectsToActivate = gameSceneRoots;
        slgs.objectsToDeactivate = gameSceneDeactivateRoots;
        slgs.onLoginDone = onLoginDone;
      }

      // LaunchGame is retried every frame while it throws DownloadingAssetsException, for up to 15
      // seconds of frame time; success or a maintenance error, shown to the user, ends the loop.
      if (gameDesc != null)
      {
        bool stillWaiting = true;
        float timeLeft = 15f;
        while (timeLeft > 0f)
        {
          try
          {
            RalteroApplication.Instance.GameService.LaunchGame(gameDesc, true);
            stillWaiting = false;
          }
          catch (GameMaintenanceException gmex)
          {
            RalteroApplication.Instance.MessageService.ShowMessage("Sorry!", gmex.Message);
            stillWaiting = false;
          }
          catch (DownloadingAssetsException)
          {
          }

          if (!stillWaiting)
          {
            break;
          }
          yield return null;
          timeLeft -= Time.deltaTime;
        }

        // Only a timeout leaves the flag set here.
        if (stillWaiting)
        {
          RalteroApplication.Instance.MessageService.ShowMessage("Sorry!", "This game isn't quite ready yet.\nMake sure your connection works and try again later.");
        }
      }
      else if (slgs != null)
      {
        // With no matching descriptor, a same-level game service launches with a null descriptor;
        // otherwise the scene is loaded by name.
        slgs.LaunchGame((IGameDescriptor)null, true);
      }
      else
      {
        sceneManager.LoadScene(hubDesc.sceneAfterLogin);
      }
    }
  }

  /// <summary>
  /// Checks every half second until ManifestUpdated has fired once, then unsubscribes.
  /// </summary>
  IEnumerator DownloadManifest()
  {
    Debug.Log("Waiting for manifest to download...");
    ISideloadingService sideLoadingService = RalteroApplication.Instance.GetService<ISideloadingService>();
    bool done = false;
    EventHandler<ValueChangedEventArgs<IRalteroManifest<IGameDescriptor>>> handler = delegate { done = true; };

    sideLoadingService.ManifestUpdated += handler;
    while (!done)
    {
      yield return WaitTimer.Wait(0.5f);
    }

    sideLoadingService.ManifestUpdated -= handler;
    Debug.Log("Manifest acquired");
  }

  /// <summary>
  /// Builds the active user from the session and registers guest or full account services, a core
  /// service if none exists, the store and boost services, then restarts the coin UI and asks the
  /// proxy for promo status and token balance. StopActivity runs in the finally block even if a
  /// step throws, and the exception is then logged, not rethrown.
  /// </summary>
  public static void HandleLogin(AsyncCallResult result)
  {
    try
    {
      try
      {
        IUserSession userSession = result.GetResult<IUserSession>();

        IUserService userService = RalteroApplication.Instance.GetRequiredService<IUserService>();
        userService.ActiveUser = userService.CreateUser(userSession);

        if (userService.ActiveUser.IsGuest)
        {
          RalteroApplication.Instance.AddService(typeof(IAccountServices), new GuestAccountServices());
        }
        else
        {
          RalteroApplication.Instance.AddService(typeof(IAccountServices), new AccountServices());
        }

        if (!RalteroApplication.Instance.HasService(typeof(IRalteroService)))
      {
          RalteroApplication.Instance.AddService(typeof(IRalteroService), new RalteroService());
        }

        RalteroApplication.Instance.AddService(typeof(IStoreService), new StoreService(userSession));
        if (CoinsPurchaseUI.Inst)
        {
          CoinsPurchaseUI.Inst.RestartCoinPurchaseUI();
        }
        IBoostPurchaseService boostService = new BoostPurchaseService();
        boostService.PurchaseHelper = new BoostPurchaseHelper();
        RalteroApplication.Instance.AddService(typeof(IBoostPurchaseService), boostService);
        
        // Both requests use GetPromoStatusHandler, whose body is empty, so their replies are not
        // acted on here.
        RalteroApplication.Instance.GetService<IProxyClient>().GetPromoStatus(userService.ActiveUser.UserSession, GetPromoStatusHandler);
        RalteroApplication.Instance.GetService<IProxyClient>().GetTokenBalance(userService.ActiveUser.UserSession, userService.ActiveUser.TokenBalance, GetPromoStatusHandler);
      }
      finally
      {
        RalteroApplication.Instance.PlatformProvider.StopActivity();
      }
    }
    catch (Exception ex)
    {
      Debug.LogException(ex);
    }
  }

  public static void GetPromoStatusHandler( AsyncCallResult result)
  {
  }

  public static bool IsUpgradeMode
  {
    get { return upgradeBackScene != null; }
  }
  /// <summary>
  /// Clears upgrade state, hides the startup root and shows the login root. With no Inst, only the
  /// roots passed in are toggled.
  /// </summary>
  public static void LoadLoginScene(Transform startupSceneRoot = null, Transform loginSceneRoot = null)
  {
    upgradeBackScene = null;
    isUpgradePath = false;
    TripeaksAnalyticsV2.SentFtueEvent("login_screen",0);
    if (Inst)
    {
      // Example: called with no arguments while Inst holds both roots, the nulls differ from them,
      // so Cleanup runs and the nulls are replaced by Inst's roots, which are then toggled.
      if ((Inst.startupSceneRoot != startupSceneRoot) || (Inst.loginSceneRoot != loginSceneRoot))
      {
        Inst.Cleanup();
        if (startupSceneRoot)
        {
          Inst.startupSceneRoot = startupSceneRoot;
        }
        else
        {
          startupSceneRoot = Inst.startupSceneRoot;
        }
        if (loginSceneRoot)
        {
          Inst.loginSceneRoot = loginSceneRoot;
        }
        else
        {
          loginSceneRoot = Inst.loginSceneRoot;
        }
      }
    }
    if (startupSceneRoot)
    {
      startupSceneRoot.gameObject.SetActive(false);
    }
    if (loginSceneRoot)
    {
      loginSceneRoot.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Handles the roots the same way as LoadLoginScene, but records the back scene and sets the
  /// upgrade path so GetAutoLogin returns null. It then restarts the login flow through
  /// CustomStart.
  /// </summary>
  public static void LoadLoginSceneForUpgrade(string backScene, Transform startupSceneRoot = null,
      Transform loginSceneRoot = null)
  {
    upgradeBackScene = backScene;
    isUpgradePath = true;
    if (Inst)
    {
      if ((Inst.startupSceneRoot != startupSceneRoot) || (Inst.loginSceneRoot != loginSceneRoot))
      {
        Inst.Cleanup();
        if (startupSceneRoot)
        {
          Inst.startupSceneRoot = startupSceneRoot;
        }
        else
        {
          startupSceneRoot = Inst.startupSceneRoot;
        }
        if (loginSceneRoot)
        {
          Inst.loginSceneRoot = loginSceneRoot;
        }
        else
        {
          loginSceneRoot = Inst.loginSceneRoot;
        }
      }
    }
    if (startupSceneRoot)
    {
      startupSceneRoot.gameObject.SetActive(false);
    }
    if (loginSceneRoot)
    {
      loginSceneRoot.gameObject.SetActive(true);
    }
    if (Inst)
    {
      Inst.CustomStart();
    }
  }
}
