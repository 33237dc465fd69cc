using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// This class builds an Application/Upgrade event with a payload including the prior version and new version.
    /// It is sortable via <see cref="AnalyticEvent.IsEventType(AnalyticEventType)"/> with <see cref="ApplicationEventTypes.Upgrade"/> as the target class.
    /// </summary>
    public class UpgradeAnalytic : LaunchTypeAnalytic
    {
        /// <summary>
        /// Builds upgrade event.
        /// </summary>
        /// <param name="appVersion">The new application version</param>
        /// <param name="priorVersion">The prior application version</param>
        public UpgradeAnalytic(System.Version appVersion, System.Version priorVersion)
            : base(ApplicationEventTypes.Upgrade, appVersion)
        {
            Validation.CheckNotNull(priorVersion, "priorVersion");
            PriorVersion = priorVersion;
        }

        public System.Version PriorVersion {
            get { return GetData<System.Version>("priorVersion", null); }
            private set { this["priorVersion"] = (System.Version)value; }
        }
    }
}
