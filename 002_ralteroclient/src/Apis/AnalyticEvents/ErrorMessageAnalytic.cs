/*
 * Records an error message as an Error event with verb Complete, storing the text under the
 * "message" key.
 */
using Raltero.Utils;

namespace Raltero.Api
{
    public class ErrorMessageAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Chains to the protected constructor with type Message, so the message is checked and
        /// stored before this body runs.
        /// </summary>
        public ErrorMessageAnalytic(string message) : this(ErrorEventTypes.Message, message)
        {
            message.CheckString("message");
            Message = message;
        }

        /// <summary>
        /// Lets derived events supply their own event type while keeping the Error class and the
        /// Complete verb.
        /// </summary>
        protected ErrorMessageAnalytic(AnalyticEventType eventType, string message)
            : base(AnalyticEventClass.Error, eventType, AnalyticEventVerb.Complete)
        {
            message.CheckString("message");
            Message = message;
        }

        /// <summary>
        /// Returns The This event's error Message
        /// </summary>
        public string Message 
        {
            get { return this.GetData<string>("message", null); }
            private set { this["message"] = value; }
        }
    }
}
