using System.Collections.Generic;
using Raltero.Utils.Json;

namespace Raltero.Api {
 public interface IExternalUserData : IJsonSerialization {
  /// <summary>
  /// Gets the login provider type associated with the external user data.
  /// </summary>
  LoginProviderType Provider { get; }

  /// <summary>
  /// Gets the email address of the external user.
  /// </summary>
  string Email { get; }

  /// <summary>
  /// Dictionary of assorted labels/values for this provider's external user data.
  /// </summary>
  Dictionary<string, object> Data { get; }
 }
}
