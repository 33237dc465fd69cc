namespace Raltero.Core.Services
{
    using System;
    using System.Collections;
    using Raltero.Api;
    using Raltero.Utils;
    using UnityEngine;

    /// <summary>
    /// Implementation of the <see cref="ITimerEventItem"/> interface.
    /// </summary>
    public class TimerEventItem : ITimerEventItem
    {
        /// <summary>
        /// Initializes a new instance of the TimerEventItem class.
        /// </summary>
        protected TimerEventItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the TimerEventItem class.
        /// </summary>
        public TimerEventItem(CoroutineDelegate timerEvent)
        {
            Validation.CheckNotNull(timerEvent, "timerEvent");

            this.TimerEvent = timerEvent;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        protected internal virtual IEnumerator GetEnumerator()
        {
            return this.TimerEvent();
        }

        /// <summary>
        /// Starts the coroutine.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        /// <returns></returns>
        protected Coroutine StartCoroutine(IEnumerator enumerator)
        {
            return this.Owner.StartCoroutine(enumerator);
        }

        /// <summary>
        /// Gets the TimerEvent of the TimerEventItem.
        /// </summary>
        /// <value>TimerEvent of the TimerEventItem.</value>
        public CoroutineDelegate TimerEvent { get; protected set; }

        /// <summary>
        /// Gets the RepeatInterval of the TimerEventItem.
        /// </summary>
        /// <value>RepeatInterval of the TimerEventItem.</value>
        public TimeSpan? RepeatInterval { get; protected set; }

        /// <summary>
        /// Gets the Owner of the TimerEventItem.
        /// </summary>
        /// <value>Owner of the TimerEventItem.</value>
        public ITimerEventService Owner { get; internal set; }

        /// <summary>
        /// Gets or sets the next.
        /// </summary>
        /// <value>The next.</value>
        internal TimerEventItem Next { get; set; }

        /// <summary>
        /// Gets or sets the previous.
        /// </summary>
        /// <value>The previous.</value>
        internal TimerEventItem Previous { get; set; }

        /// <summary>
        /// Gets the when.
        /// </summary>
        /// <value>The when.</value>
        public DateTime When { get; internal set; }
    }
}
