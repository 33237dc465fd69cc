namespace Raltero.Api
{
    using System;
    using System.Collections.Generic;

    using Raltero.Utils;
    
    /// <summary>
    /// Provides access to custom configuration data from the server.
    /// </summary>
    public class RalteroConfiguration : BaseConfiguration, IRalteroConfiguration
    {
        /// <summary>
        /// The CND root address.
        /// </summary>
        private const string CdnUrlKey = "cdn_url";

        /// <summary>
        /// The timeout for the session in milliseconds.
        /// </summary>
        private const string SessionTimeoutKey = "session_timeout";

        /// <summary>
        /// Whether or not we allow registration while in guest mode.
        /// </summary>
        private const string AllowGuestModeRegistrationKey = "guest_mode_register";

        /// <summary>
        /// Whether or not we allow login while in guest mode.
        /// </summary>
        private const string AllowGuestModeLoginKey = "guest_mode_login";

        /// <summary>
        /// Whether or not to enable playhaven promotion.
        /// </summary>
        [Obsolete]
        private const string PlayhavenPromotionKey = "playhaven_promotion";

        /// <summary>
        /// Number of logins before asking to rate the app.
        /// </summary>
        private const string RateAfterLoginsKey = "rate_logins";

        /// <summary>
        /// Days to wait before asking to rate the app again if they already said no thanks.
        /// </summary>
        private const string RateAfterDaysNoThanksKey = "rate_days_nothanks";

        /// <summary>
        /// Days to wait before asking to rate the app again if they didn't respond previously.
        /// </summary>
        private const string RateAfterDaysReminderKey = "rate_days_remind";

        /// <summary>
        /// Allowing for sending analytics events.
        /// </summary>
        private const string SendAnalyticsKey = "send_analytics";

        /// <summary>
        /// Allowing for reporting analytics events.
        /// </summary>
        private const string ReportAnalyticsKey = "report_analytics";

        /// <summary>
        /// Purchase time-out in seconds.
        /// </summary>
        private const string StorePurchaseTimeoutKey = "store_purchase_timeout";

        /// <summary>
        /// Get product time-out in seconds.
        /// </summary>
        private const string StoreGetProductTimeoutKey = "store_getproduct_timeout";

        /// <summary>
        /// Product refresh interval in seconds.
        /// </summary>
        private const string StoreRefreshInvervalKey = "store_refresh_interval";

        /// <summary>
        /// Enable or disable boost player purchasing.
        /// </summary>
        private const string BoostPurchasingAvailableKey = "boost_purchasing_available";

        /// <summary>
        /// The optional download download timeout.
        /// </summary>
        private const string OptionalDownloadTimeoutKey = "optional_download_timeout";

        /// <summary>
        /// Enables the announcements feature.
        /// </summary>
        private const string AnnouncementsFeatureEnabledKey = "announcements_feature_enabled";

        /// <summary>
        /// The assets manifest refresh interval.
        /// </summary>
        private const string ManifestRefreshInvervalKey = "manifest_refresh_interval";

        /// <summary>
        /// The configuration refresh interval (configuration and session data).
        /// </summary>
        private const string ConfigurationRefreshInvervalKey = "configuration_refresh_interval";

        /// <summary>
        /// The use proxy client plus key.
        /// </summary>
        private const string UseProxyClientPlusKey = "use_proxy_client_plus";

        /// <summary>
        /// The gartania mobile index URL key.
        /// </summary>
        private const string GartaniaMobileIndexUrlKey = "gartania_mobile_index_url";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RalteroConfiguration"/> class.
        /// </summary>
        /// <param name="configData">
        /// Configuration data.
        /// </param>
        public RalteroConfiguration(Dictionary<string, object> configData) 
            : base(configData)
        {
        }

        /// <summary>
        /// Gets the underlying configuration dictionary.
        /// </summary>
        public new Dictionary<string, object> ConfigurationData
        {
            get { return base.ConfigurationData; } 
        }

        /// <summary>
        /// Gets or sets the CDN root address.
        /// </summary>
        public string CdnUrl
        {
            get { return this.GetConfigurationString(CdnUrlKey); }
            set
            {
                Validation.CheckString(value, "value");
                SetConfigurationValue(CdnUrlKey, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether playhaven is enabled.
        /// </summary>
        [Obsolete]
        public bool PlayhavenEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the session timeout.
        /// </summary>
        public TimeSpan SessionTimeout
        {
            get
            {
                object value = GetConfigurationValue(SessionTimeoutKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we allow guests to login.
        /// </summary>
        public bool AllowGuestModeLogin
        {
            get { return GetConfigurationEnabled(AllowGuestModeLoginKey); }
        }

        /// <summary>
        /// Gets a value indicating whether we allow guests to register.
        /// </summary>
        public bool AllowGuestModeRegistration
        {
            get { return GetConfigurationEnabled(AllowGuestModeRegistrationKey); }
        }

        /// <summary>
        /// Gets the number of logins before displaying the rate our game dialog.
        /// </summary>
        public int RateAfterLogins
        {
            get
            {
                var value = GetConfigurationValue(RateAfterLoginsKey);
                return value != null ? Convert.ToInt32(value) : int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the timespan we wait before showing the rate dialog again if the user clicks no thanks.
        /// </summary>
        public TimeSpan RateAfterDaysNoThanks
        {
            get
            {
                var value = GetConfigurationValue(RateAfterDaysNoThanksKey);
                return value != null ? TimeSpan.FromDays(Convert.ToInt32(value)) : TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Gets the timespan we wait before showing the rate dialog again if the user clicks the remind me button.
        /// </summary>
        public TimeSpan RateAfterDaysReminder
        {
            get
            {
                var value = GetConfigurationValue(RateAfterDaysReminderKey);
                return value != null ? TimeSpan.FromDays(Convert.ToInt32(value)) : TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the RALTERO sends analytics events or not.
        /// </summary>
        public bool IsSendAnalyticsEnabled
        {
            get { return GetConfigurationEnabled(SendAnalyticsKey); }
        }

        /// <summary>
        /// Gets a value indicating whether the RALTERO reports analytics events or not.
        /// </summary>
        public bool IsReportAnalyticsEnabled
        {
            get { return GetConfigurationEnabled(ReportAnalyticsKey); }
        }

        /// <summary>
        /// Gets the time in milliseconds after which an In-App Purchase attempt (confirming payment and receiving the currency) is considered timed out.
        /// </summary>
        public TimeSpan StorePurchaseTimeout
        {
            get 
            {
                var value = this.GetConfigurationValue(StorePurchaseTimeoutKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.FromMinutes(2);
            }
        }

        /// <summary>
        /// Gets the time in milliseconds after which an AppStore RequestProductData call is considered timed out. 
        /// </summary>
        public TimeSpan StoreGetProductTimeout
        {
            get 
            {
                var value = this.GetConfigurationValue(StoreGetProductTimeoutKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.FromMinutes(2);
            }
        }

        /// <summary>
        /// Gets the time in milliseconds representing when we will reload our product data from the app store.
        /// </summary>
        public TimeSpan StoreRefreshInterval
        {
            get 
            {
                var value = this.GetConfigurationValue(StoreRefreshInvervalKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.FromMinutes(5);
            }
        }

        /// <summary>
        /// Gets a value indicating whether boost player is enabled for purchasing.
        /// </summary>
        public bool BoostPurchasingAvailable
        {
            get { return GetConfigurationEnabled(BoostPurchasingAvailableKey, defaultState: true); }
        }

        /// <summary>
        /// Gets the optional download timeout.
        /// </summary>
        public TimeSpan OptionalDownloadTimeout
        {
            get
            {
                var value = GetConfigurationValue(OptionalDownloadTimeoutKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.FromSeconds(10);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the announcements feature is enabled.
        /// </summary>
        public bool AnnouncementsFeatureEnabled
        {
            get { return GetConfigurationEnabled(AnnouncementsFeatureEnabledKey); }
        }

        /// <summary>
        /// Gets the assets manifest refresh interval.
        /// </summary>
        public TimeSpan ManifestRefreshInterval
        {
            get
            {
                var value = GetConfigurationValue(ManifestRefreshInvervalKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.FromMinutes(60);
            }
        }

        /// <summary>
        /// Gets the configuration refresh interval (configuration and session data).
        /// </summary>
        public TimeSpan ConfigurationRefreshInterval
        {
            get
            {
                var value = GetConfigurationValue(ConfigurationRefreshInvervalKey);
                return value != null ? TimeSpan.FromMilliseconds((double)Convert.ToInt64(value)) : TimeSpan.FromMinutes(60);
            }
        }

        /// <summary>
        /// Gets a value indicating whether clients should use an LtProxyClient+ when limited ot 200 responses
        /// </summary>
        public bool UseProxyClientPlus
        {
            get { return this.GetConfigurationEnabled(UseProxyClientPlusKey); }
        }

        /// <summary>
        /// Gets a string containing the URL for the index for the Gartania Group's Mobile offerwall.
        /// </summary>
        public string GartaniaMobileIndexUrl
        {
            get { return this.GetConfigurationString(GartaniaMobileIndexUrlKey); }
        }
    }
}
