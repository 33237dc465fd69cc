/*
 * Wraps the CrittercismAndroid plugin as the application's crash-reporting service.
 * RegisterCrittercism, unless live ops disables it, registers a configuration and then this
 * service. OnStart initializes the plugin from that configuration and hooks the user, scene and
 * analytics services through AddDependency, so logins, logouts, scene changes and pause or resume
 * leave breadcrumbs. OnStop removes those dependencies, and the static helpers report errors and
 * set the username straight on the plugin.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Raltero.Api;
using IRaltero = Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Services;
using Raltero.Utils.Events;
using Raltero.Core.Services;

public class RalteroCrittercismService : ICrittercismService, IServiceExtender
{
  public static void RegisterCrittercism()
  {
    // LiveOps override: Should Crittercism start?
    if ((CrittercismLiveops.Inst != null) && (CrittercismLiveops.Inst.disableCrittercism))
    {
      Debug.LogError("Crittercism is disabled by liveops");
      return;
    }

    // The configuration is added before the service, which reads it back in OnStart; once
    // registered, later calls only refresh the username.
    if (!RalteroApplication.Instance.HasService(typeof(ICrittercismService)))
    {
      // config overrides
      Dictionary<string, object> config = new Dictionary<string, object> { { "app_id", "YOUR_CRITTERCISM_APP_ID" }, { "enabled", "true" } };
      // The settings are nested under a "crittercism" key before being handed to the configuration
      // service.
      Dictionary<string, object> crittercism = new Dictionary<string, object> { { "crittercism", config } };

      CrittercismConfigurationsService configService = new CrittercismConfigurationsService(crittercism);
      RalteroApplication.Instance.AddService(typeof(ICrittercismConfigurationsService), configService);
      RalteroApplication.Instance.AddService(typeof(ICrittercismService), new RalteroCrittercismService());
    }
    else
    {
      SetDefaultUsername();
    }
  }
  public void OnStart(IServiceDiscovery serviceProvider)
  {
    // Failures during init or the dependency hookup are logged rather than propagated.
    try
    {
      ICrittercismConfigurationsService configuration = RalteroApplication.Instance.GetService<ICrittercismConfigurationsService>();
      Init(configuration);

      RalteroApplication.Instance.AddDependency<IUserService>(HandleUserServiceChanged);
      RalteroApplication.Instance.AddDependency<ISceneManager>(HandleSceneManagerChanged);
      RalteroApplication.Instance.AddDependency<IAnalyticEventService>(HandleAnalyticEventServiceChanged);
    }
    catch (Exception e)
    {
      RalteroApplication.LogError(e);
    }
  }

  public void OnStop(IServiceDiscovery serviceProvider)
  {
      RalteroApplication.Instance.RemoveDependency<IUserService>(HandleUserServiceChanged);
      RalteroApplication.Instance.RemoveDependency<ISceneManager>(HandleSceneManagerChanged);
      RalteroApplication.Instance.RemoveDependency<IAnalyticEventService>(HandleAnalyticEventServiceChanged);
  }

  public void LeaveBreadcrumb(string breadcrumb)
  {
    try
    {
      // Prefixes the active game id while a game service exists and the game isn't "dashboard";
      // game "g1" with breadcrumb "x" gives "g1 : x".
      if (RalteroApplication.Instance.GetService<IGameService>() != null && !"dashboard".Equals(RalteroApplication.Instance.ActiveGameId))
      {
        CrittercismAndroid.LeaveBreadcrumb(RalteroApplication.Instance.ActiveGameId + " : " + breadcrumb);
      }
      else
      {
        CrittercismAndroid.LeaveBreadcrumb(breadcrumb);
      }
    }
    catch (Exception e)
    {
      RalteroApplication.LogError(e);
    }
  }

  public void Init(ICrittercismConfigurationsService configuration)
  {
    // When disabled, the plugin isn't initialized, but the status breadcrumb below is still left.
    bool enabled = configuration.Enabled;
    if (enabled)
    {
      // Pass the version number to Crittercism so we can set it as a context property.  Otherwise it will pick it up from PackageVersion, which is wrong
      string version = TriPeaksRalteroApp.GetAppVersion().ToString();

      // Enable the context property in the Crittercism Init
      CrittercismConfig config = new CrittercismConfig();
      config.SetCustomVersionName(version);
      Application.LogCallback logHandler = CrittercismAndroid.Init(configuration.CrittercismAppID, config);
      // The plugin's log callback is kept only when it returns one.
      if (logHandler != null)
      {
        LogCallbacks.Add(logHandler);
      }
      SetDefaultUsername();
      SetDefaultMetadata();
    }

    // Enabled, with live ops and build settings present, this gives "Crittercism Started. branch:
    // <branch>. version: <version>".
    string installstate = (enabled)? "Crittercism Started" : "Crittercism Inactive";
    Ixviro.V1_1.LiveOps liveOpsInst = Ixviro.V1_1.LiveOps.sInst;
    if (liveOpsInst)
    {
      if (liveOpsInst.gameEnvironment)
      {
        Ixviro.V1_1.BuildSettingsInfoAsset buildSettingsAsset = liveOpsInst.gameEnvironment.buildSettings;
        if (buildSettingsAsset)
        {
          installstate += ". branch: " + buildSettingsAsset.svnBranch;
        }
      }
      installstate += ". version: " + liveOpsInst.GetCurrentVersion();
    }
    LeaveBreadcrumb(installstate);
  }

  public static void ReportError(string msg)
  {
    try
    {
      // Throwing before catching gives the exception a stack trace ahead of logging it as handled.
      throw new CrittercismException(msg);
    }
    catch (CrittercismException ex)
    {
      CrittercismAndroid.LogHandledException(ex);
    }
  }

  public static void ReportException(Exception e)
  {
    CrittercismAndroid.LogHandledException(e);
  }

  public static void SetUsernameStatic(string username)
  {
    // A null username is ignored.
    if (username != null)
    {
      CrittercismAndroid.SetUsername(username);
    }
  }

  // Required interface members (not useful)
  [System.Obsolete("SetUsername does nothing; use SetUsernameStatic instead.", true)]
  public void SetUsername(string name)
  {
  }

  /// <summary>
  /// Obsolete as an error, so any call to this fails to compile.
  /// </summary>
  [System.Obsolete("SetMetadata does nothing; don't use it.", true)]
  public void SetMetadata(Dictionary<string, object> metaData)
  {
  }

  /// <summary>
  /// Reads the configuration on every access and is false when none is registered.
  /// </summary>
  public bool Enabled
  {
    get
    {
      ICrittercismConfigurationsService configuration = RalteroApplication.Instance.GetService<ICrittercismConfigurationsService>();
      return configuration != null && configuration.Enabled;
    }
  }

  /// <summary>
  /// Flattens the system info into parallel key and value arrays, with nested dictionaries turned
  /// into "outer.inner" keys. Null top-level entries are skipped and not counted. Since count
  /// starts at 1, at most 9 non-null top-level entries are taken, though a nested one can add
  /// several keys.
  /// </summary>
  public void SetDefaultMetadata()
  {
    IDictionary<string, object> systemInfo = (Dictionary<string, object>)RalteroApplication.Instance.PlatformProvider.SystemInfo;
    List<string> keys = new List<string>();
    List<string> values = new List<string>();
    int count = 1;
    foreach (KeyValuePair<string, object> entry in systemInfo)
    {
      if (count > 9)
      {
        break;
      }
      if (entry.Value != null)
      {
        count++;
        Dictionary<string, object> nested = entry.Value as Dictionary<string, object>;
        if (nested != null)
        {
          foreach (KeyValuePair<string, object> nestedEntry in nested)
          {
            keys.Add(entry.Key + "." + nestedEntry.Key);
            values.Add(nestedEntry.Value.ToString());
          }
        }
        else
        {
          keys.Add(entry.Key);
          values.Add(entry.Value.ToString());
        }
      }
    }
    CrittercismAndroid.SetMetadata(keys.ToArray(), values.ToArray());
  }

  public static void SetDefaultUsername()
  {
    // The username is set only when player data exists with a non-empty user id.
    PlayerData playerData = PlayerData.GetPlayerData();
    if (playerData != null && !string.IsNullOrEmpty(playerData.userId))
    {
      SetUsernameStatic(playerData.userId);
    }
  }

  /// <summary>
  /// Subscribes when the scene manager is added and unsubscribes the same handlers when it is
  /// removed.
  /// </summary>
  private void HandleSceneManagerChanged(ISceneManager sceneManager, bool isAdded)
  {
    if (isAdded)
    {
      sceneManager.SceneActivated += HandleSceneActivated;
      sceneManager.SceneAdded += HandleSceneAdded;
    }
    else
    {
      sceneManager.SceneActivated -= HandleSceneActivated;
      sceneManager.SceneAdded -= HandleSceneAdded;
    }
  }
  private void HandleSceneActivated(object sender, ValueChangedEventArgs<string> e)
  {
    LeaveBreadcrumb(string.Format("{0} scene loaded", e.Value));
  }
  private void HandleSceneAdded(object sender, ValueChangedEventArgs<string> e)
  {
    LeaveBreadcrumb(string.Format("{0} scene added", e.Value));
  }

  /// <summary>
  /// Subscribes when the user service is added and unsubscribes the same handlers when it is
  /// removed.
  /// </summary>
  private void HandleUserServiceChanged(IUserService userService, bool isAdded)
  {
    if (isAdded)
    {
      userService.UserActivated += HandleUserActivated;
      userService.UserDeactivated += HandleUserDeactivated;
    }
    else
    {
      userService.UserActivated -= HandleUserActivated;
      userService.UserDeactivated -= HandleUserDeactivated;
    }
  }
  private void HandleUserActivated(object sender, ValueChangedEventArgs<IUser> e)
  {
    // The breadcrumb uses the username from the user's session.
    LeaveBreadcrumb(string.Format("Login by {0}", e.Value.UserSession.Username));
  }
  private void HandleUserDeactivated(object sender, ValueChangedEventArgs<IUser> e)
  {
    LeaveBreadcrumb(string.Format("Logout by {0}", e.Value.UserSession.Username));
  }


  /// <summary>
  /// Listens only to Application-class analytics events.
  /// </summary>
  private void HandleAnalyticEventServiceChanged(IAnalyticEventService analyticEventService, bool isAdded)
  {
    if (isAdded)
    {
      analyticEventService.RegisterForClassEvents(AnalyticEventClass.Application, ApplicationEventListener);
    }
    else
    {
      analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Application, ApplicationEventListener);
    }
  }

  private void ApplicationEventListener(IRaltero.IAnalyticEvent analyticEvent)
  {
    // Only pause and resume events leave a breadcrumb; other event types are ignored.
    if (analyticEvent.IsEventType(ApplicationEventTypes.Pause))
    {
      LeaveBreadcrumb("Pausing application");
    }
    else if (analyticEvent.IsEventType(ApplicationEventTypes.Resume))
    {
      LeaveBreadcrumb("Resuming application");
    }
  }
}
