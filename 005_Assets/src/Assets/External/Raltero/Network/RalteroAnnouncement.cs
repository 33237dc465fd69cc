using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
    /// <summary>
    /// Provides an implementation of IRalteroAnnouncement.
    /// </summary>
    public class RalteroAnnouncement : IRalteroAnnouncement {
        public Dictionary<string, object> Announcement { get; private set; }

        const string ViewUrlKey = "viewUrl";
        const string CampaignKey = "campaign";
        const string HeaderKey = "header";
        const string SecondaryHeaderKey = "secondaryHeader";
        const string SubheaderKey = "subheader";
        const string SecondarySubheaderKey = "secondarySubheader";
        const string TimerKey = "timer";
        const string ImageUrlKey = "imageUrl";
        const string CloseableKey = "closeable";
        const string PrefabKey = "prefab";
        const string PrimaryButtonKey = "primaryButton";
        const string SecondaryButtonKey = "secondaryButton";
        const string BackgroundColorKey = "backgroundColor";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name='announcement'>
        /// Dictionary representing the announcement.
        /// </param>
        public RalteroAnnouncement(Dictionary<string, object> announcement) {
            Validation.CheckNotNull(announcement, "announcement");

            Announcement = announcement;

            Header = CreateLabel(HeaderKey);
            SecondaryHeader = CreateLabel(SecondaryHeaderKey);
            Subheader = CreateLabel(SubheaderKey);
            SecondarySubheader = CreateLabel(SecondarySubheaderKey);

            var timer = GetDictionary(TimerKey);
            if (timer != null) {
                RalteroTimer = new RalteroTimer(Convert.ToBoolean(timer[Network.RalteroTimer.ShowTimerKey]),
                                                Convert.ToInt64(timer[Network.RalteroTimer.SecondsRemainingKey]),
                                                (timer.ContainsKey(Network.RalteroTimer.TimerLabelKey) ? timer[Network.RalteroTimer.TimerLabelKey] as Dictionary<string, object> : null) ?? new Dictionary<string, object>());
            }

            var primaryButton = GetDictionary(PrimaryButtonKey);
            if (primaryButton != null) {
                PrimaryButton = new RalteroButton(primaryButton);
            }
            var secondaryButton = GetDictionary(SecondaryButtonKey);
            if (secondaryButton != null) {
                SecondaryButton = new RalteroButton(secondaryButton);
            }
        }

        private Dictionary<string, object> GetDictionary(string key) {
            return Announcement.ContainsKey(key) ? Announcement[key] as Dictionary<string, object> : null;
        }

        private IRalteroLabel CreateLabel(string key) {
            return new RalteroLabel(GetDictionary(key) ?? new Dictionary<string, object>());
        }

        public string ViewUrl {
            get { return ValueConversion.ConvertToString(Announcement, ViewUrlKey, null); }
        }

        public string Campaign {
            get { return ValueConversion.ConvertToString(Announcement, CampaignKey, string.Empty); }
        }

        public IRalteroLabel Header { get; private set; }

        public IRalteroLabel SecondaryHeader { get; private set; }

        public IRalteroLabel Subheader { get; private set; }

        public IRalteroLabel SecondarySubheader { get; private set; }

        public IRalteroTimer RalteroTimer { get; private set; }

        public string ImageUrl {
            get { return ValueConversion.ConvertToString(Announcement, ImageUrlKey, null); }
        }

        public bool Closeable {
            get { return Announcement.ContainsKey(CloseableKey) && Convert.ToBoolean(Announcement[CloseableKey]); }
        }

        public string PrefabName {
            get { return ValueConversion.ConvertToString(Announcement, PrefabKey, null); }
        }

        public IRalteroButton PrimaryButton { get; private set; }

        public IRalteroButton SecondaryButton { get; private set; }

        public string BackgroundColor {
            get { return ValueConversion.ConvertToString(Announcement, BackgroundColorKey, "#FFFFFF"); }
        }
    }
}
