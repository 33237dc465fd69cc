namespace Raltero.Core.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using Raltero.Api;
    using Raltero.Utils;
    using UnityEngine;

    /// <summary>
    /// Implementation of the <see cref="ITimerEventService"/> interface.
    /// </summary>
    public class TimerEventService : ITimerEventService
    {
        /// <summary>
        /// The first
        /// </summary>
        private TimerEventItem first;

        /// <summary>
        /// The last
        /// </summary>
        private TimerEventItem last;

        /// <summary>
        /// The suspend count
        /// </summary>
        private int suspendCount;

        /// <summary>
        /// The timer coroutine
        /// </summary>
        private TimerEventCoroutine timerCoroutine;

        /// <summary>
        /// Initializes a new instance of the TimerEventService class.
        /// </summary>
        public TimerEventService(string name)
        {
            Validation.CheckString(name, "name");

            this.Name = name;
        }

        /// <summary>
        /// Gets the Name of the TimerEventService.
        /// </summary>
        /// <value>Name of the TimerEventService.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has items.
        /// </summary>
        /// <value><c>true</c> if this instance has items; otherwise, <c>false</c>.</value>
        public bool HasItems
        {
            get { return this.First != null; }
        }

        /// <summary>
        /// Adds the timer event using a delegate.
        /// </summary>
        /// <param name="timerEvent">The timer event.</param>
        /// <param name="millis">The millisecond interval.</param>
        /// <returns></returns>
        public ITimerEventItem Add(CoroutineDelegate timerEvent, long millis)
        {
            return this.Add(timerEvent, millis, true, (TimeSpan?)null);
        }

        /// <summary>
        /// Adds the timer event using a delegate.
        /// </summary>
        /// <param name="timerEvent">The timer event.</param>
        /// <param name="interval">The time interval.</param>
        /// <returns></returns>
        public ITimerEventItem Add(CoroutineDelegate timerEvent, TimeSpan interval)
        {
            return this.Add(timerEvent, (int)interval.TotalMilliseconds, true, (TimeSpan?)null);
        }

        /// <summary>
        /// Adds the timer event using a delegate.
        /// </summary>
        /// <param name="timerEvent">The timer event.</param>
        /// <param name="atTime">At time.</param>
        /// <returns></returns>
        public ITimerEventItem Add(CoroutineDelegate timerEvent, DateTime atTime)
        {
            return this.Add(timerEvent, atTime.ToUniversalTime().Ticks, false, (TimeSpan?)null);
        }

        /// <summary>
        /// Adds the timer event using a timer event item.
        /// </summary>
        /// <param name="timerEventItem">The timer event item.</param>
        /// <param name="interval">The time interval.</param>
        /// <returns></returns>
        public ITimerEventItem Add(ITimerEventItem timerEventItem, TimeSpan interval)
        {
            return this.Add(timerEventItem as TimerEventItem, (int)interval.TotalMilliseconds, true, (TimeSpan?)null);
        }

        /// <summary>
        /// Adds the timer event using a timer event item.
        /// </summary>
        /// <param name="timerEventItem">The timer event item.</param>
        /// <param name="atTime">The at time.</param>
        /// <returns></returns>
        public ITimerEventItem Add(ITimerEventItem timerEventItem, DateTime atTime)
        {
            return this.Add(timerEventItem as TimerEventItem, atTime.ToUniversalTime().Ticks, false, (TimeSpan?)null);
        }

        /// <summary>
        /// Adds the timer event using milliseconds.
        /// </summary>
        /// <param name="timerEvent">The timer event.</param>
        /// <param name="firstInterval">The first millisecond interval.</param>
        /// <param name="repeatInterval">The millisecond interval.</param>
        /// <returns></returns>
        public ITimerEventItem Add(CoroutineDelegate timerEvent, long firstInterval, long? repeatInterval)
        {
            TimeSpan? repeatTimeSpan = new TimeSpan?(repeatInterval.HasValue ? TimeSpan.FromMilliseconds(repeatInterval.Value) : TimeSpan.FromMilliseconds(firstInterval));
            return this.Add(timerEvent, firstInterval, true, repeatTimeSpan);
        }

        /// <summary>
        /// Adds the timer event using time spans.
        /// </summary>
        /// <param name="timerEvent">The timer event.</param>
        /// <param name="firstInterval">The first time span interval.</param>
        /// <param name="repeatInterval">The time span interval.</param>
        /// <returns></returns>
        public ITimerEventItem Add(CoroutineDelegate timerEvent, TimeSpan firstInterval, TimeSpan? repeatInterval)
        {
            return this.Add(timerEvent, (int)firstInterval.TotalMilliseconds, true, new TimeSpan?(repeatInterval ?? firstInterval));
        }

        /// <summary>
        /// Removes the specified timer event item.
        /// </summary>
        /// <param name="timerEventItem">The timer event item.</param>
        public void Remove(ITimerEventItem timerEventItem)
        {
            Validation.CheckNotNull(timerEventItem, "timerEventItem");
            if (timerEventItem.Owner == null)
            {
                return;
            }

            if (timerEventItem.Owner != this)
            {
                throw new InvalidOperationException("Item does not belong to TimerEventService");
            }

            var item = timerEventItem as TimerEventItem;
            lock (this)
            {
                item.Owner = null;
                if (item.Previous != null)
                {
                    item.Previous.Next = item.Next;
                }
                else
                {
                    this.First = item.Next;
                }

                if (item.Next != null)
                {
                    item.Next.Previous = item.Previous;
                }
                else
                {
                    this.Last = item.Previous;
                }
            }
        }

        /// <summary>
        /// Removes timer events based on a predicate handler.  If removeHandler returns true, remove that ITimerEventItem from the collection.
        /// </summary>
        /// <param name="removeHandler">The remove handler.</param>
        public void Remove(Predicate<ITimerEventItem> removeHandler)
        {
            Validation.CheckNotNull(removeHandler, "removeHandler");

            TimerEventItem t = this.First;
            while (t != null)
            {
                if (removeHandler(t))
                {
                    var removed = t;
                    t = t.Next;
                    this.FastRemove(removed);
                }
                else
                {
                    t = t.Next;
                }
            }
        }

        /// <summary>
        /// Clears all events from the TimerEventService.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                var t = this.first;
                while (t != null)
                {
                    var next = t.Next;
                    t.Owner = null;
                    t.Previous = null;
                    t.Next = null;
                    t = next;
                }

                this.First = this.Last = null;
            }
        }

        /// <summary>
        /// Increments suspendCount variable.
        /// </summary>
        public void Suspend()
        {
            lock (this)
            {
                ++this.suspendCount;
            }
        }

        /// <summary>
        /// Decrements the suspendCount variable and updates timer if we're resuming timers.
        /// </summary>
        public void Resume()
        {
            lock (this)
            {
                if (this.suspendCount > 0)
                {
                    if (--this.suspendCount == 0)
                    {
                        this.UpdateTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is suspended.
        /// </summary>
        /// <value><c>true</c> if suspended; otherwise, <c>false</c>.</value>
        public bool Suspended
        {
            get { return this.suspendCount > 0; }
        }

        /// <summary>
        /// Starts the coroutine.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        /// <returns></returns>
        public Coroutine StartCoroutine(IEnumerator enumerator)
        {
            return this.TimerCoroutine.StartCoroutine(enumerator);
        }

        /// <summary>
        /// Adds the specified event delegate.
        /// </summary>
        /// <param name="timerEvent">The event delegate.</param>
        /// <param name="atTime">The at time.</param>
        /// <param name="isRelative">if set to <c>true</c> [is relative].</param>
        /// <returns></returns>
        private ITimerEventItem Add(CoroutineDelegate timerEvent, long atTime, bool isRelative, TimeSpan? repeatInterval)
        {
            Validation.CheckNotNull(timerEvent, "timerEvent");

            TimerEventItem result = null;
            if (repeatInterval.HasValue)
            {
                result = new RecurringTimerEventItem(timerEvent, repeatInterval.Value);
            }
            else
            {
                result = new TimerEventItem(timerEvent);
            }

            return this.Add(result, atTime, isRelative, repeatInterval);
        }

        /// <summary>
        /// Adds the specified TimerEventItem.
        /// </summary>
        /// <param name="eventItem">The EventItem.</param>
        /// <param name="atTime">The at time.</param>
        /// <param name="isRelative">if set to <c>true</c> [is relative].</param>
        /// <returns></returns>
        private ITimerEventItem Add(TimerEventItem eventItem, long atTime, bool isRelative, TimeSpan? repeatInterval)
        {
            Validation.CheckNotNull(eventItem, "eventItem");

            if (isRelative)
            {
                Validation.CheckNotNegative(atTime, "atTime");
            }
            else
            {
                if (atTime < DateTime.UtcNow.Ticks)
                {
                    throw new ArgumentOutOfRangeException("atTime", "The event occurs in the past");
                }
            }

            // If there is a current owner, remove it.
            if (eventItem.Owner != null)
            {
                eventItem.Owner.Remove(eventItem);
            }

            eventItem.Owner = this;

            TimeSpan addedTime;
            if (isRelative)
            {
                addedTime = TimeSpan.FromMilliseconds(atTime);
                eventItem.When = DateTime.UtcNow + addedTime;
            }
            else
            {
                eventItem.When = new DateTime(atTime);
            }

            TimerEventItem placeAfter;
            eventItem.Next = this.FindNext(eventItem, out placeAfter);

            // Do this before setting the new Previous and First, because if the Next is null, we set Last = Previous, so we'll lose the correct reference
            if (eventItem.Next != null)
            {
                eventItem.Next.Previous = eventItem;
            }
            else
            {
                this.Last = eventItem;
            }

            eventItem.Previous = placeAfter;
            if (eventItem.Previous != null)
            {
                eventItem.Previous.Next = eventItem;
            }
            else
            {
                this.First = eventItem;
            }

            return eventItem;
        }

        /// <summary>
        /// Gets or sets the first.
        /// </summary>
        /// <value>The first.</value>
        private TimerEventItem First
        {
            get
            {
                return this.first;
            }

            set
            {
                if (this.first != value)
                {
                    var existingTimerEvent = (DateTime?)null;

                    if (this.first != null)
                    {
                        existingTimerEvent = this.first.When;
                    }

                    this.first = value;
                    if (this.first == null)
                    {
                        this.Last = null;
                    }

                    if (this.first == null || existingTimerEvent != this.first.When)
                    {
                        this.UpdateTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Sets Last.
        /// </summary>
        /// <value>Last.</value>
        private TimerEventItem Last
        {
            set { this.last = value; }
        }

        /// <summary>
        /// Finds the next timer event item.
        /// </summary>
        /// <param name="eventItem">The event item.</param>
        /// <param name="prev">The prev.</param>
        /// <returns></returns>
        private TimerEventItem FindNext(ITimerEventItem eventItem, out TimerEventItem prev)
        {
            prev = null;

            TimerEventItem t = this.First;
            while (t != null)
            {
                if (t.When > eventItem.When)
                {
                    break;
                }

                prev = t;
                t = t.Next;
            }

            return t;
        }

        /// <summary>
        /// Removes a timer event from the linked list without checking if it's in the list.
        /// </summary>
        /// <param name="eventItem">The event item.</param>
        private void FastRemove(TimerEventItem eventItem)
        {
            if (eventItem.Previous != null)
            {
                eventItem.Previous.Next = eventItem.Next;
            }
            else
            {
                this.first = eventItem.Next;
            }

            if (eventItem.Next != null)
            {
                eventItem.Next.Previous = eventItem.Previous;
            }
            else
            {
                this.Last = eventItem.Previous;
            }
        }

        /// <summary>
        /// Gets or sets the next trigger.
        /// </summary>
        /// <value>The next trigger.</value>
        internal TimeSpan NextTrigger { get; set; }

        /// <summary>
        /// Boolean for whether Timer is disabled so UpdateTimer can be called only once after.
        /// </summary>
        internal bool UpdateTimerDisabled { get; set; }

        /// <summary>
        /// Updates the timer from the first event.
        /// </summary>
        internal void UpdateTimer()
        {
            if (this.UpdateTimerDisabled)
            {
                this.UpdateTimerGently();
            }
            else
            {
                this.TimerCoroutine.StopCoroutine("TimerRoutine");
                if (this.First != null)
                {
                    var next = this.First.When - DateTime.UtcNow;
                    this.NextTrigger = next >= TimeSpan.Zero ? next : TimeSpan.Zero;
                    this.TimerCoroutine.StartCoroutine("TimerRoutine", this);
                }
                else
                {
                    this.NextTrigger = TimeSpan.MinValue;
                }
            }
        }

        /// <summary>
        /// Updates the timer gently.
        /// </summary>
        internal void UpdateTimerGently()
        {
            var eventItem = this.First;
            if (eventItem != null)
            {
                var next = eventItem.When - DateTime.UtcNow;
                this.NextTrigger = next >= TimeSpan.Zero ? next : TimeSpan.Zero;
            }
            else
            {
                this.NextTrigger = TimeSpan.MinValue;
            }
        }

        /// <summary>
        /// Gets TimerCoroutine.
        /// </summary>
        /// <value>TimerCoroutine.</value>
        private MonoBehaviour TimerCoroutine
        {
            get
            {
                lock (this)
                {
                    if (this.timerCoroutine == null)
                    {
                        var go = new GameObject("TimerEventService - " + this.Name, typeof(TimerEventCoroutine));
                        go.transform.parent = Raltero.Api.RalteroApplication.Instance.RalteroGameObject.transform;
                        this.timerCoroutine = go.GetComponent<TimerEventCoroutine>();
                        GameObject.DontDestroyOnLoad(go);
                    }
                }

                return this.timerCoroutine;
            }
        }

        /// <summary>
        /// Gets the active event list.  
        /// These are the timers that are active and need to run now.  The CurrentTimeMillis 
        /// doesn't need to be exact, since on some platforms eventually CoroutineDelegate event types will be async calls, similar to an iPhone timer event
        /// that fires at an approximately correct system time.  Given that, try to calculate timers that expire in the next 10 ms (Estimated time to complete list)
        /// and run those as well.
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<TimerEventItem> GetActiveEventList()
        {
            IList<TimerEventItem> result = new List<TimerEventItem>();
            TimerEventItem t;
            DateTime currentTime = DateTime.UtcNow;

            // Make sure we allow at least 10 milliseconds of buffer
            long processEventThresholdMillis = 10;

            if (this.First != null)
            {
                processEventThresholdMillis = Math.Max(10, (int)(currentTime - this.First.When).TotalMilliseconds);
            }

            while ((t = this.First) != null && (long)(t.When - currentTime).TotalMilliseconds <= processEventThresholdMillis)
            {
                this.FastRemove(t);
                result.Add(t);
            }

            return result;
        }
    }
}
