/*
 * Describes a game event: its metric path, its name and its named properties.
 */
using System.Collections.Generic;

namespace Raltero.Metrics
{
    public interface IGameEvent
    {
        string GameEventMetricPath { get; }
        string EventName { get; }
        Dictionary<string, IGameEventProperty> Properties { get; }
    }
}
