/*
 * Records an announcement impression as type Impression with verb Open, using the base constructor
 * that takes no label.
 */
namespace Raltero.Api
{
    public class AnnouncementImpressionAnalytic : AnnouncementAnalytic
    {
        public AnnouncementImpressionAnalytic(string campaign, string viewUrl)
            : base (AnnouncementEventTypes.Impression, AnalyticEventVerb.Open, campaign, viewUrl)
        {   
        }   
    }
}
