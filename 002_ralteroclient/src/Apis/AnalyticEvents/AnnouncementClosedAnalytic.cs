/*
 * Records an announcement close as type Close with verb Cancel, passing the campaign, label and
 * view URL to the base.
 */
namespace Raltero.Api
{
    public class AnnouncementClosedAnalytic : AnnouncementAnalytic
    {
        public AnnouncementClosedAnalytic(string campaign, string closeLabel, string viewUrl)
            : base(AnnouncementEventTypes.Close, AnalyticEventVerb.Cancel, campaign, closeLabel, viewUrl)
        {   
        }
    }
}
