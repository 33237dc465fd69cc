using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Api;

namespace Raltero.Network {
    /// <summary>
    /// Provides implementation of IRalteroTimer.
    /// </summary>
    public class RalteroTimer : IRalteroTimer {
        public Dictionary<string, object> TimerDictionary { get; private set; }

        public const string SecondsRemainingKey = "secondsRemaining";
        public const string ShowTimerKey = "showTimer";
        public const string TimerLabelKey = "timerLabel";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name='showTimer'>
        /// Whether the timer should be shown.
        /// </param>
        /// <param name='secondsRemaining'>
        /// The seconds remaining until next Daily Bonus is available.
        /// </param>
        /// <param name='label'>
        /// Dictionary representing the timer label.
        /// </param>
        public RalteroTimer(bool showTimer, long secondsRemaining, Dictionary<string, object> label) {
            TimerDictionary = new Dictionary<string, object>();

            TimerDictionary.Add(ShowTimerKey, showTimer);
            TimerDictionary.Add(SecondsRemainingKey, secondsRemaining);
            TimerDictionary.Add(TimerLabelKey, label);

            TimerLabel = new RalteroLabel((Dictionary<string, object>)TimerDictionary[TimerLabelKey]);
        }

        /// <summary>
        /// Gets an IRalteroLabel instance representing the message to be displayed
        /// along with the timer, if any message is available.
        /// </summary>
        /// <returns>
        /// The IRalteroLabel instance, or an IRalteroLabel instance with an empty Text property value 
        /// and a Color property value or white hex if no message is available.
        /// </returns>
        /// <value>
        /// The IRalteroLabel instance, or an IRalteroLabel instance with an empty Text property value 
        /// and a Color property value or white hex if no message is available.
        /// </value>
        public IRalteroLabel TimerLabel { get; private set; }

        /// <summary>
        /// Gets the seconds remaining until next Daily Bonus is available.
        /// </summary>
        /// <returns>
        /// The seconds remaining until next Daily Bonus is available.
        /// </returns>
        /// <value>
        /// The seconds remaining until next Daily Bonus is available.
        /// </value>
        public long SecondsRemaining { 
            get {
                if (TimerDictionary.ContainsKey(SecondsRemainingKey)) {
                    try {
                        return (long)TimerDictionary[SecondsRemainingKey];
                    } catch (System.Exception) {
                        return 0;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets value indicating whether timer should be shown.
        /// </summary>
        /// <returns><c>true</c> if the timer should be shown; otherwise, <c>false</c>.</returns>
        /// <value><c>true</c> if the timer should be shown; otherwise, <c>false</c>.</value>
        public bool ShowTimer {
            get {
                if (TimerDictionary.ContainsKey(ShowTimerKey)) {
                    try {
                        return (bool)TimerDictionary[ShowTimerKey];
                    } catch (System.Exception) {
                        return false;
                    }
                }
                return false;
            }
        }
    }
}
