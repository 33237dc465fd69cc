/*
 * Names the classes that group analytic events, each static field being one shared instance built
 * when the class is first used. The event constructors in this document pass Announcement,
 * Application, Error or Game to their base.
 */
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    public class AnalyticEventClass : NamedAuditItem
    {
        public AnalyticEventClass(string eventClass) : base(eventClass)
        {
        }

		public static readonly AnalyticEventClass Application = new AnalyticEventClass("Application");
        public static readonly AnalyticEventClass Error = new AnalyticEventClass("Error");
        public static readonly AnalyticEventClass Purchase = new AnalyticEventClass("Purchase");
        public static readonly AnalyticEventClass Login = new AnalyticEventClass("Login");
        public static readonly AnalyticEventClass Game = new AnalyticEventClass("Game");
        public static readonly AnalyticEventClass Announcement = new AnalyticEventClass("Announcement");
    }
}
