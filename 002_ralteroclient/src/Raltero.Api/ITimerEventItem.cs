/*
 * Describes one scheduled timer event: its owning service, its coroutine delegate, its due time
 * and an optional repeat interval.
 */
using System;

namespace Raltero.Api
{
    public interface ITimerEventItem
    {
        ITimerEventService Owner { get; }

        CoroutineDelegate TimerEvent { get; }

        DateTime When { get; }

        TimeSpan? RepeatInterval { get; }
    }
}
