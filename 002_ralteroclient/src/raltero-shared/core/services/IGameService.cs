/*
 * Looks up games by id and tracks the active game and its metric path. Games are launched by
 * descriptor or by id, the service takes activation-stage updates, and properties are read per
 * game or with game_id left null.
 */
using System;
using System.Collections.Generic;

namespace Raltero.Api {
 public interface IGameService {
  event EventHandler<GameStateEventArgs> GameStateChanged;
  event EventHandler<ActiveGameEventArgs> ActiveGameChanged;

  IGameDescriptor this[string gameId] {get;}

  IEnumerable<IGameDescriptor> Games {get;}

  IGameDescriptor ActiveGame {get;}
  string ActiveMetricPath { get; }


  void LaunchGame(IGameDescriptor gameDescriptor, bool isAdditive);

  void LaunchGame(string gameId, bool isAdditive);

  void SetActiveGameState(GameActivationState gameState);
  Dictionary<string, String> GetProperties(string game_id = null);
  string GetProperty(string key, string game_id = null);
  /// <summary>
  /// Each typed getter takes a caller-supplied default_value. The optional game_id = null is
  /// compiled into every call site, so GetPropertyAsBoolean("k", false) passes null for it.
  /// </summary>
  bool GetPropertyAsBoolean(string key, bool default_value, string game_id = null);
  Int32 GetPropertyAsInt32(string key, Int32 default_value, string game_id = null);
  Int64 GetPropertyAsInt64(string key, Int64 default_value, string game_id = null);
  float GetPropertyAsFloat(string key, float default_value, string game_id = null);
  double GetPropertyAsDouble(string key, double default_value, string game_id = null);
  DateTime GetPropertyAsDateTime(string key, DateTime default_value, string game_id = null);
 }
}
