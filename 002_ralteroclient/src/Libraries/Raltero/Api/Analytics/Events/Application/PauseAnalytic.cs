namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking pause events
    /// </summary>
    public class PauseAnalytic : PauseResumeAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PauseAnalytic"/> class.
        /// </summary>
        /// <param name="reason">The reason.</param>
        public PauseAnalytic(PauseResumeReason reason)
            : base(ApplicationEventTypes.Pause, reason)
        {
        }
    }
}
