using System;

namespace Raltero.Api {
 /// <summary>
 /// Represents the OS platform info needed for processing
 /// RALTERO services.
 /// </summary>
 public interface IPlatformInfo {
  /// <summary>An enumerated value representing the current platform.</summary>
  MobilePlatform Platform {get;}

  /// <summary>Identifies the OS platform version.</summary>
  Version PlatformVersion {get;}

  /// <summary>Identifies the device model, ex. iPhone 3, 3GS, etc.</summary>
  string Model {get;}

  /// <summary>Identifies the device.</summary>
  string Device {get;}

  /// <summary>Identifies whether this device is a phone, tablet or surpise-me.</summary>
  SimpleDeviceType DeviceType {get;}

  /// <summary>Identifies the device user's language settings.</summary>
  string Language {get;}

  /// <summary>Identifies the device user's country settings.</summary>
  string Country {get;}

  /// <summary>Identifies the device user's time zone id (ex: America/Chicago).</summary>
  string TimeZone {get;}

  /// <summary>Identifies the device user's GMT offset value.</summary>
  int GmtOffset {get;}

  /// <summary>The device id.</summary>
  string DeviceId {get;}

  /// <summary>The device id type.</summary>
  string DeviceIdType {get;}

  /// <summary>The device's UserAgent HTTP Header.</summary>
  string UserAgentHTTPHeader {get;}

  RalteroDeviceInfo RalteroDeviceInfo {get;}

  /// <summary>
  /// The registration key is the last six digits of a device id,
  /// used only for sending push notifications to users, if they are
  /// registered to use it.
  /// </summary>
  string RegistrationKey { get; }

  /// <summary>
  /// Gets a platform property with a default value.
  /// </summary>
  /// <param name="platformKey">Databindable name of property.</param>
  /// <param name="defaultValue">The property's default value.</param>
  /// <returns>The platform property's value or default value.</returns>
  T GetPlatformInfo<T>(string platformKey, T defaultValue);

  /// <summary>Gets a platform property with a default value of <code>default(T)</code>.</summary>
  /// <param name="platformKey">Databindable name of property.</param>
  /// <returns>The platform property's value or default value.</returns>
  T GetPlatformInfo<T>(string platformKey);

  /// <summary>Gets a platform property as a string with a default value.</summary>
  /// <param name="platformKey">Databindable name of property.</param>
  /// <param name="defaultValue">The property's default value or null.</param>
  /// <returns>The platform property's value or default value.</returns>
  string GetPlatformInfoAsString(string platformKey, string defaultValue);

  /// <summary>Gets a platform property as a string with a default value of null.</summary>
  /// <param name="platformKey">Databindable name of property.</param>
  /// <returns>The platform property's value or default value.</returns>
  string GetPlatformInfoAsString(string platformKey);
 }
}
