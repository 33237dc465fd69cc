using System;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Metrics
{
    /// <summary>
    /// Hands each game event to the handlers registered for all game events (e.g. the metric system).
    /// </summary>
    public class GameEventService : IGameEventService
    {
        private EventHandler<GameEventArgs> allGameEventsHandlers;

        public void HandleGameEvent(IGameEvent gameEvent)
        {
            Validation.CheckNotNull(gameEvent, "gameEvent");

            EventHelpers.FireEvent(allGameEventsHandlers, this, new GameEventArgs(gameEvent));
        }

        public void RegisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            Validation.CheckNotNull(handler, "handler");
            allGameEventsHandlers += handler;
        }

        public void UnregisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            Validation.CheckNotNull(handler, "handler");
            allGameEventsHandlers -= handler;
        }
    }
}
