/*
 * Records an announcement click as type Click with verb Complete, passing the campaign, label and
 * view URL to the base.
 */
namespace Raltero.Api
{
    public class AnnouncementClickedAnalytic : AnnouncementAnalytic
    {
        public AnnouncementClickedAnalytic(string campaign, string clickLabel, string viewUrl)
            : base(AnnouncementEventTypes.Click, AnalyticEventVerb.Complete, campaign, clickLabel, viewUrl)
        {   
        }
    }
}
