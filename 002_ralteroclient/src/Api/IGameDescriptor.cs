/*
 * Describes one game version: its identifiers, title, primary scene, boost flag and a GameState
 * whose changes are raised through StateChanged. Whether RALTERO is enabled, and the message for
 * when it is not, is asked per RalteroDeviceInfo.
 */
using System;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Api {
 public interface IGameDescriptor : IExtensionSupport {
  event EventHandler<ValueChangedEventArgs<GameState>> StateChanged;

  String GameId { get; }

  String GameMetricPath { get; }

  String VersionId { get; }

  String Title { get; }

  String PrimaryScene { get; }

  /// <summary>
  /// [Deprecated] Use IsRalteroEnabled(RalteroDeviceInfo) instead.
  /// </summary>
  [Obsolete("This property has been deprecated. Use IsRalteroEnabled(RalteroDeviceInfo) instead.", false)]
  bool RalteroEnabled { get; }

  bool IsRalteroEnabled(RalteroDeviceInfo deviceInfo);

  string RalteroDisabledMessage(RalteroDeviceInfo deviceInfo);

  bool RalteroBoostsEnabled { get; }

  GameState State { get; }
 }
}
