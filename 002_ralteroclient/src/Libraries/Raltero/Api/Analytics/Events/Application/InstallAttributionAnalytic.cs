using System;

namespace Raltero.Api
{
    /// <summary>
    /// Analytic for tracking install attribution events with install attribution information from ADJUST
    /// </summary>
    public class InstallAttributionAnalytic : LaunchTypeAnalytic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallAttributionAnalytic"/> class.
        /// </summary>
        public InstallAttributionAnalytic(Version appVersion)
            : this(appVersion, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallAttributionAnalytic"/> class.
        /// </summary>
        /// <param name="appVersion">The current version of the application.</param>
        /// <param name="installAttribution">The install attribution of this launch, if available.</param>
        public InstallAttributionAnalytic(Version appVersion, string installAttribution)
            : base(ApplicationEventTypes.InstallAttribution, appVersion)
        {
            Attribution = installAttribution;
        }

        /// <summary>
        /// Gets the install attribution.
        /// </summary>
        public string Attribution { get { return GetData("installAttribution", (string)null); } private set { this["installAttribution"] = value; } }
    }
}
