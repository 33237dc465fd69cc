using System;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking install events
    /// </summary>
    public class InstallAnalytic : LaunchTypeAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallAnalytic"/> class.
        /// </summary>
        public InstallAnalytic(Version appVersion)
            : this(appVersion, null)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallAnalytic"/> class.
        /// </summary>
        /// <param name="appVersion">The current version of the application.</param>
        /// <param name="referrer">The referrer, if available.</param>
        public InstallAnalytic(Version appVersion, string referrer)
            : base(ApplicationEventTypes.Install, appVersion)
        {
            Referrer = referrer;
        }

        /// <summary>
        /// Gets the referrer.
        /// </summary>
        /// <value>
        /// The referrer.
        /// </value>
        public string Referrer { get { return GetData("referrer", (string)null); } private set { this["referrer"] = value; } }
    }
}
