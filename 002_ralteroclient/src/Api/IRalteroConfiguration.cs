using System;
using System.Collections.Generic;

using Raltero.Utils;

namespace Raltero.Api {
 public interface IRalteroConfiguration : IEnumerable<KeyValuePair<string, object>>, IConfiguration {
  String CdnUrl {
   get;
   set;
  }
  /// <summary>
  /// Gets the session timeout, which the number of seconds the login session remains
  /// active from a successful login service call.
  /// </summary>
  /// <value>
  /// The session timeout.
  /// </value>
  TimeSpan SessionTimeout {
   get;
  }

  /// <summary>
  /// A flag indicating whether guest mode login is permitted.
  /// </summary>
  bool AllowGuestModeLogin {
   get;
  }

  /// <summary>
  /// A flag indicating whether guest mode registration is permitted.
  /// </summary>
  bool AllowGuestModeRegistration {
   get;
  }
  
  /// <summary>
  /// The number of logins before the client can present a rate request.
  /// </summary>
  /// <value>
  /// The number of logins.
  /// </value>
  int RateAfterLogins {
   get;
  }

  /// <summary>
  /// The number of days after the user clicks "No, thanks" that the client can
  /// present a rate request dialog.
  /// </summary>
  /// <value>
  /// The rate after days no thanks.
  /// </value>
  TimeSpan RateAfterDaysNoThanks {
   get;
  }
  TimeSpan RateAfterDaysReminder {
   get;
  }

  /// <summary>
  /// A flag indicating whether the client should enable playhaven ads.
  /// </summary>
  /// <value>
  ///   <c>true</c> if playhaven is enabled; otherwise, <c>false</c>.
  /// </value>
  bool PlayhavenEnabled {
   get;
  }

  /// <summary>
  /// A flag indicating whether the client should send analytic reports to the server.
  /// </summary>
  bool IsSendAnalyticsEnabled {
   get;
  }

  /// <summary>
  /// A flag indicating whether the server should report analytics of any type.
  /// </summary>
  bool IsReportAnalyticsEnabled {
   get;
  }

  /// <summary>
  /// Gets the store purchase timeout, which is the number of seconds allowed for the purchase
  /// transaction to be completed.
  /// </summary>
  TimeSpan StorePurchaseTimeout {
   get;
  }

  /// <summary>
  /// Gets the store get product timeout, which is the number of seconds allowed for the
  /// request to retrieve product information from the store.
  /// </summary>
  TimeSpan StoreGetProductTimeout {
   get;
  }

  /// <summary>
  /// Gets the store product info refresh interval, which is the number of seconds before the
  /// client should refresh product information from the store.
  /// </summary>
  TimeSpan StoreRefreshInterval {
   get;
  }

  /// <summary>
  /// A flag indicating whether boosts are purchasable.
  /// </summary>
  bool BoostPurchasingAvailable {
   get;
  }

  /// <summary>
  /// The timeout for optional downloads.
  /// </summary>
  TimeSpan OptionalDownloadTimeout {
   get;
  }

  /// <summary>
  /// A flag indicating whether the announcements featrue is enabled.
  /// </summary>
  bool AnnouncementsFeatureEnabled {
   get;
  }

  /// <summary>
  /// The interval between checking manifest for updates.
  /// </summary>
  TimeSpan ManifestRefreshInterval {
   get;
  }

  /// <summary>
  /// The interval between checking for updated RALTERO configuration.
  /// </summary>
  TimeSpan ConfigurationRefreshInterval {
   get;
  }

  /// <summary>
  /// Use Proxy Client Plus to connect with Gartania
  /// </summary>
  bool UseProxyClientPlus { get; }

  /// <summary>
  /// Gets the configuration service's information
  /// </summary>
  Dictionary<string, object> ConfigurationData { get; }

  /// <summary>
  /// URL to read/write data from Gartania Service
  /// </summary>
  string GartaniaMobileIndexUrl { get; }
 }
}
