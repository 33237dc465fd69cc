using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for events with no data payload
    /// </summary>
    public class NamedEvent : NamedAuditItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NamedEvent"/> class.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        public NamedEvent(string eventName)
            : base(eventName)
        {
        }
    }
}
