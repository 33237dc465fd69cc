using System;
using System.Collections.Generic;

namespace Raltero.Api {
 /// <summary>
 /// The production application implements this interface.
 /// </summary>
 public interface INativeInterface {
  /// <summary>Gets the platform information.</summary>
  IPlatformInfo PlatformInfo {get;}

  /// <summary>Gets the platform store interface that manages IAP.</summary>
  IPlatformStore PlatformStore {get; }

  Dictionary<string, object> SystemInfo { get; }

  void LoginWithProvider(String providerId, String responderName);

  void LogoutWithProvider();

  void ShowAlert(String title, String body, String buttonText);

  void SendAnalyticsEvent(IAnalyticEvent analyticEvent);

  UInt64 GetFreeDiskspace(String filePath);

  void OnAddToCache(String filePath);

  void StartActivity(float x, float y);

  void StopActivity();

  bool GuestModeEnabled { set; get; }

  string GuestModeSeed { get; }

  string Referrer { get; }

   bool UpgradeBonus3xAwarded {
      get;
      set;
   }

  /// <summary>
  /// Launches a web view of the specified url.
  /// </summary>
  /// <param name="url">The url to launch.</param>
  void LaunchWebView(string url);

   
  Int64? GetRealMemoryUsed();
  


  void determineInstallAttribution();
 }
}
