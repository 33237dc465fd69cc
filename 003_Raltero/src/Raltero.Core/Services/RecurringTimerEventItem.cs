/*
 * Makes a timer item repeat: its enumerator runs the base item's coroutine to the end, then, if
 * the item still has an Owner, adds itself back to that owner with RepeatInterval.Value so it runs
 * again.
 */
using System;
using System.Collections;
using Raltero.Api;

namespace Raltero.Core.Services
{
    public class RecurringTimerEventItem : TimerEventItem 
    {
        public RecurringTimerEventItem (CoroutineDelegate enumerator, TimeSpan repeatInterval)
            : base (enumerator)
        {
            RepeatInterval = repeatInterval;
        }
        
        private IEnumerator RepeatEnumerator()
        {
            yield return StartCoroutine (base.GetEnumerator());
    
            if (Owner != null)
            {
                Owner.Add(this, RepeatInterval.Value);
            }
        }
        
        protected internal override IEnumerator GetEnumerator()
        {
            return RepeatEnumerator();
        }
    }
}
