/*
 * The ...EventTypes classes hold shared instances of this named event type.
 */
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    public class AnalyticEventType : NamedAuditItem
    {
        public AnalyticEventType(string eventType) : base(eventType)
        {
        }
    }
}
