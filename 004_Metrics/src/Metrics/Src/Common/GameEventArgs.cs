using System;
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// Event args for a game event: its metric path and a copy of its properties
    /// </summary>
    public class GameEventArgs : EventArgs
    {
        private Dictionary<string, IGameEventProperty> properties;

        public GameEventArgs(IGameEvent gameEvent)
        {
            Validation.CheckNotNull(gameEvent, "gameEvent");

            GameEventMetricPath = gameEvent.GameEventMetricPath;

            properties = new Dictionary<string, IGameEventProperty>();
            foreach (KeyValuePair<string, IGameEventProperty> property in gameEvent.Properties)
            {
                properties.Add(property.Key, property.Value.Copy());
            }
        }

        public string GameEventMetricPath { get; private set; }

        public IEnumerable<string> PropertyNames
        {
            get { return properties.Keys; }
        }

        public IGameEventProperty this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
