/*
 * Named event domain item, built on the same NamedAuditItem base as the event classes.
 */
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    public class EventDomain : NamedAuditItem
    {
        public EventDomain(string eventDomain) : base(eventDomain)
        {
        }
    }
}
