/*
 * Serves news feed, token purchase, token offer and product requests through the proxy client, and
 * keeps the configuration refreshed on a timer. The news feed is fetched once and cached, and
 * callers who arrive before it exists are queued and answered together when the proxy replies.
 * Purchase, offer and product calls pack their arguments into an object array and pass a private
 * worker to RetryingTask, which unpacks them by position and calls the proxy. OnStart creates the
 * refresh timer, timer runs fetch configuration and may rebuild the timer, and OnStop removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Services;
namespace Raltero.Core.Services
{
    public class RalteroService : IRalteroService, IServiceExtender
    {
        /// <summary>
        /// Handlers waiting for the news feed; the list is swapped for an empty one once they have
        /// all been called.
        /// </summary>
        private IList<AsyncResultHandler> newsFeedClientHandlers;

        private IRalteroNewsfeed NewsFeed { get; set; }

        private ITimerEventItem refreshConfiguration;

        public RalteroService()
        {
            this.newsFeedClientHandlers = new List<AsyncResultHandler>();
        }

        /// <summary>
        /// Every call made while no feed is cached queues its handler and sends its own proxy
        /// request. The first reply caches the feed and answers all queued handlers, so later
        /// replies find an empty list.
        /// </summary>
        public void GetNewsFeed(AsyncResultHandler clientHandler)
        {
            if (NewsFeed == null)
            {
                this.newsFeedClientHandlers.Add(clientHandler);
                RalteroApplication.Instance.GetService<IProxyClient>().GetNewsFeed(RalteroApplication.Instance.ActiveUser.UserSession, ProxyGetNewsFeedHandler);
            }
            else
            {
                clientHandler(new AsyncCallResult(NewsFeed));
            }
        }

        private void ProxyGetNewsFeedHandler(AsyncCallResult result)
        {
            this.NewsFeed = result.GetResult<IRalteroNewsfeed>();
            foreach (var asyncResultHandler in this.newsFeedClientHandlers)
            {
                asyncResultHandler(result);
            }
            // Emptying the queue stops the same handlers from being called again by a later reply.
            this.newsFeedClientHandlers = new List<AsyncResultHandler>();
        }

        public void PurchaseTokens(IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, AsyncResultHandler clientHandler)
        {
            // Perform the lookup using the generic service retrying task handler
           RetryingTask.RunRetryingTask(this.PurchaseTokens, 
                            new RalteroRetryingTaskHelper(clientHandler),
                            new object[] { userSession, paymentContext, purchase, inAppBillingVersion, gameKeyword} );
        }

        /// <summary>
        /// Argument positions must match the array built by the public overload: session, context,
        /// purchase, billing version, keyword. Index 3 is unboxed with a cast, so it must hold an
        /// int.
        /// </summary>
        private void PurchaseTokens(AsyncResultHandler resultHandler, object[] args)
        {
            var userSession = args[0] as IUserSession;
            var paymentContext = args[1] as string;
            var purchase = args[2] as IPlatformPurchase;
            var inAppBillingVersion = (int) args[3];
            var gameKeyword = args[4] as string;
            RalteroApplication.Instance.GetService<IProxyClient>().PurchaseTokens(userSession, paymentContext, purchase, inAppBillingVersion, gameKeyword, resultHandler);
        }


        public void GetTokenOffers(IUserSession userSession, AsyncResultHandler clientHandler)
        {
            // Perform the lookup using the generic service retrying task handler
            RetryingTask.RunRetryingTask(this.GetTokenOffers,
                            new RalteroRetryingTaskHelper(clientHandler),
                            new object[] { userSession} );
        }

        /// <summary>
        /// Expects the session at index 0, as packed by the public overload.
        /// </summary>
        private void GetTokenOffers(AsyncResultHandler resultHandler, object[] args)
        {
            var userSession = args[0] as IUserSession;
            RalteroApplication.Instance.GetRequiredService<IProxyClient>().GetTokenOffers(userSession, resultHandler);
        }

        public void GetProduct(string productId, IUserSession userSession, AsyncResultHandler clientHandler)
        {
            RetryingTask.RunRetryingTask(this.GetProduct,
                            new RalteroRetryingTaskHelper(clientHandler),
                            new object[] { productId, userSession });
        }
    

        /// <summary>
        /// Expects the product id at index 0 and the session at index 1, matching the public
        /// overload.
        /// </summary>
        private void GetProduct(AsyncResultHandler resultHandler, object[] args)
        {
            var productId = args[0] as string;
            var userSession = args[1] as IUserSession;
            RalteroApplication.Instance.GetRequiredService<IProxyClient>().GetProduct(productId, userSession, resultHandler);
        }

        /// <summary>
        /// The first step yields null, so the configuration request is made only when the
        /// enumerator is advanced a second time.
        /// </summary>
        private IEnumerator UpdateRalteroConfiguration()
        {
            yield return null;
            RalteroApplication.Instance.GetService<IProxyClient>().GetConfiguration(HandleRalteroConfiguration);
        }

        private ITimerEventItem CreateConfigurationRefreshTimer()
        {
            ITimerEventItem configRefreshTimer = null;
            var timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
            if (timerService != null)
            {
                configRefreshTimer = timerService.Add(UpdateRalteroConfiguration, RalteroApplication.Instance.RalteroConfiguration.ConfigurationRefreshInterval);
            }
            return configRefreshTimer;
        }

        /// <summary>
        /// Keeps the timer only if its repeat interval equals the configured one. For example, a 60
        /// timer with a newly configured 120 is removed and recreated at 120. A timer with no
        /// repeat interval is always replaced.
        /// </summary>
        private void UpdateRefreshTimer()
        {
            if (this.refreshConfiguration != null)
            {
                if (!this.refreshConfiguration.RepeatInterval.HasValue ||
                    this.refreshConfiguration.RepeatInterval.Value != RalteroApplication.Instance.RalteroConfiguration.ConfigurationRefreshInterval)
                {
                    var timerService = RalteroApplication.Instance.GetService<ITimerEventService>();
                    if (timerService != null)
                    {
                        timerService.Remove(this.refreshConfiguration);
                    }
                    this.refreshConfiguration = null;
                }
            }
            // Also retries creation when OnStart left the field null because no timer service
            // existed.
            this.refreshConfiguration = this.refreshConfiguration ?? CreateConfigurationRefreshTimer();
        }

        private void HandleRalteroConfiguration(AsyncCallResult configResult)
        {
            // Any failure, including in reading the result, is only logged, and the existing timer
            // is left as it is.
            try
            {
                var ralteroConfiguration = configResult.GetResult<IRalteroConfiguration>();
                RalteroApplication.Instance.AddService(ralteroConfiguration);
                UpdateRefreshTimer();
            }
            catch (Exception ex)
            {
                RalteroApplication.LogWarning("Error updating RALTERO configuration: {0}",ex.Message);
            }
        }

        public void OnStart(IServiceDiscovery serviceProvider)
        {
            // Stays null when no timer service is registered.
            this.refreshConfiguration = CreateConfigurationRefreshTimer();
        }
 
        public void OnStop(IServiceDiscovery serviceProvider)
        {
            // Uses the provider passed in rather than the application instance. The field is not
            // cleared, so it still holds the removed timer afterwards.
            if (this.refreshConfiguration != null)
            {
                var timerService = serviceProvider.GetService<ITimerEventService>();
                if (timerService != null)
                {
                    timerService.Remove(this.refreshConfiguration);
                }
            }
        }

    }
}
