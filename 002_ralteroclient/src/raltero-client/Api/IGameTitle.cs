/*
 * Groups the versions of one game, each reachable by its version id.
 */
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Api {
 public interface IGameTitle {
  string Name {get;}
  IEnumerable<IGameDescriptor> GameVersions {get;}
  IGameDescriptor this[string versionId] {get;}
 }
}
