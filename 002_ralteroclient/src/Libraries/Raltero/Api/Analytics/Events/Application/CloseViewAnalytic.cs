/*
 * Records closing a view as a view event with verb Close.
 */
namespace Raltero.Api
{
    public class CloseViewAnalytic : ViewAnalytic
    {
        public CloseViewAnalytic(ViewEventId viewEventId) : base(viewEventId, AnalyticEventVerb.Close)
        {
        }
    }
}
