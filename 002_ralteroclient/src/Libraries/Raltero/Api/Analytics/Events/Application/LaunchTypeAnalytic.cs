using System;
using Raltero.Utils.Audit;

namespace Raltero.Api
{
    /// <summary>
    /// Base class for analytic events corresponding to Application launches
    /// </summary>
    public class LaunchTypeAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchTypeAnalytic"/> class.
        /// </summary>
        /// <param name="eventType">Analytic event type</param>
        /// <param name="appVersion">The current version of the application.</param>
        public LaunchTypeAnalytic(AnalyticEventType eventType, Version appVersion)
            : base(AnalyticEventClass.Application, eventType)
        {
			Raltero.Utils.Validation.CheckNotNull(appVersion, "appVersion");
            AppVersion = appVersion;
        }

        /// <summary>
        /// Gets the current application version
        /// </summary>
        public Version AppVersion { get { return GetData("appVersion", (Version)null); } private set { this["appVersion"] = value; } }
    }
}
