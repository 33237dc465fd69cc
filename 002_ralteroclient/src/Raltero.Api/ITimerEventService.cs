/*
 * Schedules coroutine delegates by name, either after a delay in milliseconds or as a TimeSpan, or
 * at a DateTime, and can also re-add an existing item. Each Add returns an item handle that Remove
 * accepts. Items can also be removed by predicate or all cleared, and the whole service can be
 * suspended and resumed.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Raltero.Api
{
    public interface ITimerEventService
    {
        string Name { get; }

        ITimerEventItem Add(CoroutineDelegate timerEvent, long millis);
        ITimerEventItem Add(CoroutineDelegate timerEvent, TimeSpan interval);
        ITimerEventItem Add(CoroutineDelegate timerEvent, DateTime atTime);

        ITimerEventItem Add(ITimerEventItem timerEvent, TimeSpan interval);
        ITimerEventItem Add(ITimerEventItem timerEvent, DateTime atTime);

        /// <summary>
        /// These overloads take a first delay plus a nullable repeat interval, in milliseconds here
        /// and as TimeSpans below.
        /// </summary>
        ITimerEventItem Add(CoroutineDelegate timerEvent, long firstInterval, long? repeatInterval);
        ITimerEventItem Add(CoroutineDelegate timerEvent, TimeSpan firstInterval, TimeSpan? repeatInterval);

        void Remove(ITimerEventItem eventItem);
        void Remove(Predicate<ITimerEventItem> removeHandler);

        void Clear();

        void Suspend();
        void Resume();

        bool Suspended { get; }

        Coroutine StartCoroutine(IEnumerator enumerator);
    }
}
