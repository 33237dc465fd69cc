using System;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking launch events
    /// </summary>
    public class LaunchAnalytic : LaunchTypeAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchAnalytic"/> class.
        /// </summary>
        public LaunchAnalytic(Version appVersion)
            : this(appVersion, PauseResumeReason.User)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchAnalytic"/> class.
        /// </summary>
        /// <param name="appVersion">The current version of the application.</param>
        /// <param name="reason">The reason for the launch.</param>
        public LaunchAnalytic(Version appVersion, PauseResumeReason reason)
            : base(ApplicationEventTypes.Launch, appVersion)
        {
            Reason = reason;
        }

        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        public PauseResumeReason Reason { get { return GetData("reason", PauseResumeReason.User); } private set { this["reason"] = value; } }
    }
}
