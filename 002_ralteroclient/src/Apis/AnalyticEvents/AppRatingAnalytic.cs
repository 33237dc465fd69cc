/*
 * Records the user's app-rating choice as an Application event of type AppRating with verb
 * Complete.
 */
namespace Raltero.Api
{
    public class AppRatingAnalytic : AnalyticEvent
    {
        public AppRatingAnalytic(AppRatingAction appRatingAction) : base(AnalyticEventClass.Application, ApplicationEventTypes.AppRating, AnalyticEventVerb.Complete)
        {
            this.RatingAction = appRatingAction;
        }

        public AppRatingAction RatingAction
        {
            // Passes MaybeLater to GetData as the default for the "appRatingAction" key.
            get { return this.GetData<AppRatingAction>("appRatingAction", AppRatingAction.MaybeLater); }
            private set { this["appRatingAction"] = value; }
        }
    }
}
