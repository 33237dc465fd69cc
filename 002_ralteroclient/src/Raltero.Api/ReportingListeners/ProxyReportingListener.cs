/*
 * Forwards analytics events from an IAnalyticEventService to the proxy services looked up on
 * RalteroApplication.Instance. The constructor subscribes one handler to AllEvents and
 * class-specific handlers for six event classes, and Stop removes those same handlers.
 * Application, purchase, login, error and announcement events are mapped to dedicated IProxyClient
 * report calls. Game events and unmatched application events go to ReportAnalytic, which
 * serializes the event and prefers IProxyClientPlus over IProxyClient. Services are fetched on
 * every event, so a proxy registered later is picked up, and a missing one makes the handler
 * return without reporting.
 */
using System;
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// This listener will report all incoming analytics to the proxy.
    /// </summary>
    internal class ProxyReportingListener
    {
        #region Private Members

        /// <summary>
        /// Kept so Stop can detach the handlers from the same service the constructor subscribed
        /// to.
        /// </summary>
        private IAnalyticEventService analyticEventService;

        #endregion

        /// <summary>
        /// Creates a new ProxyReportingListener.
        /// </summary>
        /// <param name="analyticEventService">The analytic event service.</param>
        public ProxyReportingListener(IAnalyticEventService analyticEventService)
        {
            // Checked before any subscription, so a null argument leaves nothing attached.
            Validation.CheckNotNull(analyticEventService, "analyticEventService");

            this.analyticEventService = analyticEventService;

            // listen
            analyticEventService.AllEvents += ReportAllAnalytics;
            // Game events have no dedicated proxy call, so they are bound straight to
            // ReportAnalytic and skip the IsSendAnalyticsEnabled check that the AllEvents handler
            // applies.
            analyticEventService.RegisterForClassEvents(AnalyticEventClass.Application, ApplicationEventListener);
            analyticEventService.RegisterForClassEvents(AnalyticEventClass.Purchase, PurchaseEventListener);
            analyticEventService.RegisterForClassEvents(AnalyticEventClass.Login, LoginEventListener);
            analyticEventService.RegisterForClassEvents(AnalyticEventClass.Error, ErrorEventListener);
            analyticEventService.RegisterForClassEvents(AnalyticEventClass.Announcement, AnnouncementEventListener);
            analyticEventService.RegisterForClassEvents(AnalyticEventClass.Game, ReportAnalytic);
        }

        /// <summary>
        /// Delegates built from the same method on the same instance compare equal in C#, so each
        /// removal matches its subscription; until this runs, the AllEvents subscription keeps this
        /// listener referenced and reporting.
        /// </summary>
        public void Stop()
        {
            analyticEventService.AllEvents -= ReportAllAnalytics;
            analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Application, ApplicationEventListener);
            analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Purchase, PurchaseEventListener);
            analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Login, LoginEventListener);
            analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Error, ErrorEventListener);
            analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Announcement, AnnouncementEventListener);
            analyticEventService.UnregisterForClassEvents(AnalyticEventClass.Game, ReportAnalytic);
        }

        #region Listeners

        /// <summary>
        /// Maps Install, Launch and Resume to their own proxy calls; any other application event
        /// type falls back to the generic analytic report.
        /// </summary>
        private void ApplicationEventListener(IAnalyticEvent analyticEvent)
        {
            // Even if the platform info is not complete, this is fine.
            // We are really only guaranteed that this service is available
            var proxyClient = RalteroApplication.Instance.GetService<IProxyClient>();

            // Returning here also skips the fallback to ReportAnalytic, so with no IProxyClient
            // registered no application event is reported, even if an IProxyClientPlus exists.
            if (proxyClient == null)
                return;

            if (analyticEvent.IsEventType(ApplicationEventTypes.Install))
            {
                var installEvent = analyticEvent as InstallAnalytic;

                proxyClient.ReportInstall(installEvent.AppVersion, new Dictionary<string, object> { { "referrer", installEvent.Referrer } }, ConfirmListener);
            }
            else if (analyticEvent.IsEventType(ApplicationEventTypes.Launch))
            {
                var launchEvent = analyticEvent as LaunchAnalytic;

                proxyClient.ReportLaunch(launchEvent.AppVersion, null, ConfirmListener);
            }
            else if (analyticEvent.IsEventType(ApplicationEventTypes.Resume))
            {
                var resumeEvent = analyticEvent as PauseResumeAnalytic;

                // Resume sends the active user session and the reason's string form rather than an
                // app version.
                proxyClient.ReportResume(RalteroApplication.Instance.ActiveUserSession, resumeEvent.Reason.ToString(), ConfirmListener);
            }
            else
            {
                ReportAnalytic(analyticEvent);
            }
        }

        /// <summary>
        /// Only Bundle and Boost purchases are reported; the two calls differ only in the product
        /// type, TokenBundle or Boost, and other purchase types are dropped.
        /// </summary>
        private void PurchaseEventListener(IAnalyticEvent analyticEvent)
        {
            var proxyClient = RalteroApplication.Instance.GetService<IProxyClient>();

            if (proxyClient == null)
                return;

            // Report purchase event
            if (analyticEvent.IsEventType(PurchaseEventTypes.Bundle))
            {
                var purchaseEvent = analyticEvent as BundlePurchaseAnalytic;

                proxyClient.ReportPurchase(
                    RalteroApplication.Instance.ActiveUserSession, purchaseEvent.BundleId, purchaseEvent.Price,
                    purchaseEvent.CurrencyCode, purchaseEvent.TransactionId,
                    purchaseEvent.Origin, purchaseEvent.FullName, RalteroProductType.TokenBundle, ConfirmListener);
            }
            else if (analyticEvent.IsEventType(PurchaseEventTypes.Boost))
            {
                var purchaseEvent = analyticEvent as BoostBundlePurchaseAnalytic;

                proxyClient.ReportPurchase(
                    RalteroApplication.Instance.ActiveUserSession, purchaseEvent.BundleId, purchaseEvent.Price,
                    purchaseEvent.CurrencyCode, purchaseEvent.TransactionId,
                    purchaseEvent.Origin, purchaseEvent.FullName, RalteroProductType.Boost, ConfirmListener);
            }
        }

        /// <summary>
        /// Only the Register type is reported, with the registration key from PlatformInfo; other
        /// login events are ignored.
        /// </summary>
        private void LoginEventListener(IAnalyticEvent analyticEvent)
        {
            // Report registration
            if (analyticEvent.IsEventType(LoginEventTypes.Register))
            {
                var proxyClient = RalteroApplication.Instance.GetService<IProxyClient>();

                if(proxyClient == null)
                    return;

                var platformInfo = RalteroApplication.Instance.PlatformInfo;

                proxyClient.ReportRegistration(
                    RalteroApplication.Instance.ActiveUserSession,
                    platformInfo.RegistrationKey, ConfirmListener);
            }
            
        }

        /// <summary>
        /// Reports any ErrorMessageAnalytic; the exception is attached only when the event is also
        /// an ExceptionAnalytic, otherwise null is sent alongside the message and event data.
        /// </summary>
        private void ErrorEventListener(IAnalyticEvent analyticEvent)
        {
            var errorEvent = analyticEvent as ErrorMessageAnalytic;
            if (errorEvent != null)
            {
                var exceptionEvent = errorEvent as ExceptionAnalytic;

                var proxyClient = RalteroApplication.Instance.GetService<IProxyClient>();
                
                // Even if the platform info is not complete, this is fine.
                // We are really only guaranteed that this service is available
                if(proxyClient == null)
                    return;

                proxyClient.ReportError(RalteroApplication.Instance.ActiveUserSession,
                    errorEvent.Message, exceptionEvent != null ? exceptionEvent.Exception : null, analyticEvent.EventData, ConfirmListener);
            }
        }

        /// <summary>
        /// Sends announcements through the generic ReportEvent call, converting the event class and
        /// type to strings explicitly and adding campaign and label.
        /// </summary>
        private void AnnouncementEventListener(IAnalyticEvent analyticEvent)
        {
            var announcementAnalytic = analyticEvent as AnnouncementAnalytic;
            if (announcementAnalytic != null)
            {
                var proxyClient = RalteroApplication.Instance.GetService<IProxyClient>();

                if(proxyClient == null)
                    return;

                proxyClient.ReportEvent(
                    RalteroApplication.Instance.ActiveUserSession, 
                    (string)announcementAnalytic.EventClass, 
                    (string)announcementAnalytic.EventType,
                    announcementAnalytic.Campaign,
                    announcementAnalytic.Label,
                    announcementAnalytic.EventData, 
                    ConfirmListener);
            }
        }

        /// <summary>
        /// Handles the AllEvents subscription; reporting goes ahead only when a configuration
        /// exists and enables sending, so with no IRalteroConfiguration nothing is sent from here.
        /// </summary>
        private void ReportAllAnalytics(IAnalyticEvent analyticEvent)
        {
            var ralteroConfiguration = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
            if (ralteroConfiguration != null && ralteroConfiguration.IsSendAnalyticsEnabled)
            {
                ReportAnalytic(analyticEvent);
            }
        }

        private void ReportAnalytic(IAnalyticEvent analyticEvent)
        {
            var ralteroConfiguration = RalteroApplication.Instance.GetService<IRalteroConfiguration>();
            // Unlike ReportAllAnalytics, a missing configuration counts as enabled here, so Game
            // events are reported even when no IRalteroConfiguration is registered.
            if (ralteroConfiguration == null || ralteroConfiguration.IsReportAnalyticsEnabled)
            {
                // IProxyClientPlus is preferred; its call takes no callback, so its failures never
                // reach ConfirmListener. Serialize must return a Dictionary<string, object> or the
                // cast throws InvalidCastException.
                var proxyClientPlus = RalteroApplication.Instance.GetService<IProxyClientPlus>();
                if (proxyClientPlus != null)
                {
                    proxyClientPlus.ReportAnalytic(RalteroApplication.Instance.ActiveUserSession, (Dictionary<string, object>)analyticEvent.Serialize());
                }
                else
                {
                    var proxyClient = RalteroApplication.Instance.GetService<IProxyClient>();
                    if (proxyClient != null)
                    {
                        proxyClient.ReportAnalytic(RalteroApplication.Instance.ActiveUserSession, (Dictionary<string, object>)analyticEvent.Serialize(), ConfirmListener);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Shared callback for the proxy reports: failures are logged as warnings and not retried,
        /// successes are ignored.
        /// </summary>
        private void ConfirmListener(AsyncCallResult result)
        {
            if (result.HasException)
            {
                RalteroApplication.LogWarning("Proxy Report Failed", result.Exception);
            }
        }
    }
}
