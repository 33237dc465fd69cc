using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// Base class for pause/resume analytics events
    /// </summary>
    public class PauseResumeAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PauseResumeAnalytic"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="reason">The reason.</param>
        public PauseResumeAnalytic(AnalyticEventType eventType, PauseResumeReason reason)
            : base(AnalyticEventClass.Application, eventType)
        {
            Reason = reason;
        }

        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        public PauseResumeReason Reason { get { return GetData("reason", PauseResumeReason.User); } private set { this["reason"] = value; } }
    }
}
