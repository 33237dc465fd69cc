namespace Raltero.Api
{
    /// <summary>
    /// Analytic for when a view is opened
    /// </summary>
    public class OpenViewAnalytic : ViewAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenViewAnalytic"/> class.
        /// </summary>
        /// <param name="viewEventId">The view open event id</param>
        public OpenViewAnalytic(ViewEventId viewEventId)
            : base(viewEventId, AnalyticEventVerb.Open)
        {
        }
    }
}
