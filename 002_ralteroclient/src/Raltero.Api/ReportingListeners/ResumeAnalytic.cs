namespace Raltero.Api
{
    /// <summary>
    /// This class builds an Application/Resume event with a payload indicating the reason for pausing.
    /// It is sortable via <see cref="AnalyticEvent.IsEventType(AnalyticEventType)"/> with <see cref="ApplicationEventTypes.Resume"/>
    /// </summary>
    public class ResumeAnalytic : PauseResumeAnalytic
    {
        /// <summary>
        /// Constructs a ResumeAnalytic AnalyticEvent.
        /// </summary>
        /// <param name="reason"></param>
        public ResumeAnalytic(PauseResumeReason reason)
        :base(ApplicationEventTypes.Resume, reason) { }
    }
}
