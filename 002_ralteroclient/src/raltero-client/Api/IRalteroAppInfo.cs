using System;

namespace Raltero.Api {
 /// <summary>Defines the application's configuration information.</summary>
 /// <remarks>Used primarily to provide settings for initializing the RALTERO client.</remarks>
 public interface IRalteroAppInfo {
  /// <summary>String that represents the App's name, this is a display label for native components, like crash reports</summary>
  string ProductName {get;}

  /// <summary>String used to identify App in RALTERO Services</summary>
  string AppPrefixId {get;}

  /// <summary>String used to identify app version of Boost in RALTERO Services.
  /// Same as AppPrefixId unless the native app requires a distinct identifier.</summary>
  string BoostPrefixId {get;}

  /// <summary>Represents the numeric version of the App.</summary>
  Version AppVersion {get;}

  /// <summary>String used to identify platform type for RALTERO Services</summary>
  string IosPlatformId {get;}

  /// <summary>
  /// GameKeyword used by exchange account for mantra token balance management.
  /// Defaults to AppPrefixId.
  /// </summary>
  string GameKeyword {get;}

  /// <summary>
  /// Key used to register v2 apps with RALTERO services
  /// </summary>
  string AppRegKey {get;}

  /// <summary>
  /// The User name prefix for guest users
  /// </summary>
  string GuestUserPrefix {get;}
 }
}
