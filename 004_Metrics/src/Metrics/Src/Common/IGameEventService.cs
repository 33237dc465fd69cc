/*
 * Declares a service that takes game events and manages handlers subscribed to every game event.
 */
using System;

namespace Raltero.Metrics
{
    public interface IGameEventService {
        void HandleGameEvent(IGameEvent gameEvent);
        void RegisterAllGameEventsHandler(EventHandler<GameEventArgs> handler);
        void UnregisterAllGameEventsHandler(EventHandler<GameEventArgs> handler);
    }
}
