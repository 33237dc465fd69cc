/*
 * Builds announcement analytics under the Announcement class. It stores the campaign, the action
 * URL and an optional label as keyed event data, which the read-only properties read back.
 */
using Raltero.Utils;

namespace Raltero.Api
{
    public class AnnouncementAnalytic : AnalyticEvent
    {
        /// <summary>
        /// campaign goes through CheckString but actionUrl does not, so ViewUrl holds whatever is
        /// passed, including null.
        /// </summary>
        public AnnouncementAnalytic(AnalyticEventType eventType, AnalyticEventVerb verb, string campaign, string actionUrl) : base(AnalyticEventClass.Announcement, eventType, verb)
        {
            campaign.CheckString("campaign");
            Campaign = campaign;
            ViewUrl = actionUrl;
        }

        /// <summary>
        /// Runs the four-argument constructor first, so the campaign and URL are stored before the
        /// label is checked.
        /// </summary>
        public AnnouncementAnalytic(AnalyticEventType eventType, AnalyticEventVerb verb, string campaign, string label, string actionUrl) : this(eventType, verb, campaign, actionUrl)
        {
            label.CheckString("label");
            Label = label;
        }

        public string Campaign
        {
            get { return this.GetData<string>("campaign", null); }
            private set { this["campaign"] = value; }
        }

        public string ViewUrl
        {
            get { return this.GetData<string>("viewUrl", null); }
            private set { this["viewUrl"] = value; }
        }

        public string Label
        {
            get { return this.GetData<string>("label", null); }
            private set { this["label"] = value; }
        }
    }
}
