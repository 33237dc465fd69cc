/*
 * Names the verb of an analytic event, the action paired with a class and a type, as shared static
 * instances. Subclasses in this document fix their verb: announcement impressions use Open, clicks
 * Complete and closes Cancel, game exits End, view closes Close, and stats, errors and app ratings
 * Complete.
 */
using Raltero.Api;
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    public class AnalyticEventVerb : NamedAuditItem
    {
        public AnalyticEventVerb(string eventType)
            : base(eventType)
        {
        }

		//Different Event Verb names                 
		public static readonly AnalyticEventVerb Open = new AnalyticEventVerb("Open");
		public static readonly AnalyticEventVerb Start = new AnalyticEventVerb("Start");
        public static readonly AnalyticEventVerb On = new AnalyticEventVerb("On");
        public static readonly AnalyticEventVerb Close = new AnalyticEventVerb("Close");
        public static readonly AnalyticEventVerb Complete = new AnalyticEventVerb("Complete");
        public static readonly AnalyticEventVerb End = new AnalyticEventVerb("End");
        public static readonly AnalyticEventVerb Success = new AnalyticEventVerb("Success");
        public static readonly AnalyticEventVerb Off = new AnalyticEventVerb("Off");
        public static readonly AnalyticEventVerb Cancel = new AnalyticEventVerb("Cancel");
        public static readonly AnalyticEventVerb Error = new AnalyticEventVerb("Error");
        public static readonly AnalyticEventVerb Failed = new AnalyticEventVerb("Failed");

        /// <summary>
        /// The fields from here on carry a Verb suffix in their C# names but not in the name they
        /// are given, so PauseVerb reports "Pause". ApplicationEventTypes.Pause also uses "Pause"
        /// but is an AnalyticEventType, so the two are separate objects of different types and
        /// cannot stand in for each other.
        /// </summary>
        public static readonly AnalyticEventVerb PauseVerb = new AnalyticEventVerb("Pause");
        public static readonly AnalyticEventVerb ResumeVerb = new AnalyticEventVerb("Resume");
        public static readonly AnalyticEventVerb ActivateVerb = new AnalyticEventVerb("Activate");
        public static readonly AnalyticEventVerb DisableVerb = new AnalyticEventVerb("Disable");
        public static readonly AnalyticEventVerb AddVerb = new AnalyticEventVerb("Add");
        public static readonly AnalyticEventVerb RemoveVerb = new AnalyticEventVerb("Remove");
        public static readonly AnalyticEventVerb CreateVerb = new AnalyticEventVerb("Create");
        public static readonly AnalyticEventVerb DestroyVerb = new AnalyticEventVerb("Destroy");
	}
}
