namespace Raltero.Core.Services
{
    using System;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Audit;
    using Raltero.Utils.Events;
    using Raltero.Utils.Services;

    /// <summary>
    /// Implementation of the <see cref="IUserService"/> interface.
    /// </summary>
    public class UserService : IUserService, IServiceExtender
    {
        /// <summary>
        /// The active user.
        /// </summary>
        private IUser activeUser;

        /// <summary>
        /// The user activating listeners.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<IUser>> userActivatingListeners;

        /// <summary>
        /// The user activated listeners.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<IUser>> userActivatedListeners;

        /// <summary>
        /// The user deactivating listeners.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<IUser>> userDeactivatingListeners;

        /// <summary>
        /// The user deactivated listeners.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<IUser>> userDeactivatedListeners;

        /// <summary>
        /// The session timeout listeners.
        /// </summary>
        private EventHandler<EventArgs> sessionTimeoutListeners;

        /// <summary>
        /// The audit helper.
        /// </summary>
        private AuditHelper auditHelper;

        /// <summary>
        /// Initializes a new instance of the UserService class.
        /// </summary>
        public UserService()
        {
        }

        /// <summary>
        /// Occurs when [user activating].
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IUser>> UserActivating
        {
            add
            {
                this.userActivatingListeners += value;
            }

            remove
            {
                this.userActivatingListeners -= value;
            }
        }

        /// <summary>
        /// Occurs when [user activated].
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IUser>> UserActivated
        {
            add
            {
                this.userActivatedListeners += value;
            }

            remove
            {
                this.userActivatedListeners -= value;
            }
        }

        /// <summary>
        /// Occurs when [user deactivating].
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IUser>> UserDeactivating
        {
            add
            {
                this.userDeactivatingListeners += value;
            }

            remove
            {
                this.userDeactivatingListeners -= value;
            }
        }

        /// <summary>
        /// Occurs when [user deactivated].
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<IUser>> UserDeactivated
        {
            add
            {
                this.userDeactivatedListeners += value;
            }

            remove
            {
                this.userDeactivatedListeners -= value;
            }
        }

        /// <summary>
        /// Occurs when [session timeout].
        /// </summary>
        public event EventHandler<EventArgs> SessionTimeout
        {
            add
            {
                this.sessionTimeoutListeners += value;
            }

            remove
            {
                this.sessionTimeoutListeners -= value;
            }
        }

        /// <summary>
        /// Gets or sets the active user.
        /// </summary>
        /// <value>The active user.</value>
        public IUser ActiveUser
        {
            get
            {
                return this.activeUser;
            }

            set
            {
                if (this.activeUser != null && value != this.activeUser)
                {
                    this.SendUserDeactivating(this.activeUser);
                    this.auditHelper.Audit("Logout",  "User Logout",  string.Format("Logout active user '{0}'", this.activeUser.Username));
                    RalteroApplication.Instance.GetRequiredService<IAccountServices>().Logout(this.activeUser.UserSession);

                    this.SendUserDeactivated(this.activeUser);
                }

                if (value != null)
                {
                    this.auditHelper.Audit("Login",  "Activating User",  "Activating user: " + value.Username);
                    this.SendUserActivating(value);
                }

                this.activeUser = value;

                if (this.activeUser != null)
                {
                    this.auditHelper.Audit("Login",  "Active User",  string.Format("Active user '{0}' is activated", this.activeUser.Username));
                    this.SendUserActivated(this.activeUser);
                }
            }
        }

        /// <summary>
        /// Gets or sets the external user data.
        /// </summary>
        /// <value>The external user data.</value>
        public IExternalUserData ExternalUserData { get; set; }

        /// <summary>
        /// Logouts this instance.
        /// </summary>
        public void Logout()
        {
            this.ActiveUser = null;
        }

        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <param name="userSession">The user session.</param>
        /// <returns>User.</returns>
        public IUser CreateUser(IUserSession userSession)
        {
            return new RalteroUser(userSession);
        }

        /// <summary>
        /// Update user token balance.
        /// </summary>
        public void UpdateUserTokenBalance()
        {
            if (this.ActiveUser != null)
            {
                var proxyClient = Raltero.Api.RalteroApplication.Instance.GetRequiredService<IProxyClient>();
                proxyClient.GetTokenBalance(this.ActiveUser.UserSession, this.ActiveUser.TokenBalance, this.OnTokenBalanceUpdated);
            }
        }

        /// <summary>
        /// Called when service is started.
        /// </summary>
        /// <param name="serviceProvider">A provider to query for required serivces.</param>
        public void OnStart(IServiceDiscovery serviceProvider)
        {
            this.auditHelper = new AuditHelper(this);

            this.auditHelper.Audit("Add", "Analytics Dependency", "Adding Service Dependency for " + typeof(IAnalyticEventService).Name);
            Raltero.Api.RalteroApplication.Instance.AddDependency<IAnalyticEventService>(this.OnAnalyticEventService);
        }

        /// <summary>
        /// Called when service is asked to stop.
        /// </summary>
        /// <param name="serviceProvider">A provider to query for required serivces.</param>
        public void OnStop(IServiceDiscovery serviceProvider)
        {
            this.auditHelper.Audit("Remove", "Analytics Dependency", "Removing Service Dependency for " + typeof(IAnalyticEventService).Name);
            Raltero.Api.RalteroApplication.Instance.RemoveDependency<IAnalyticEventService>(this.OnAnalyticEventService);
        }

        /// <summary>
        /// Sends the user activating.
        /// </summary>
        /// <param name="user">The user.</param>
        private void SendUserActivating(IUser user)
        {
            if (this.userActivatingListeners != null)
            {
                this.userActivatingListeners.FireEvent(this, new ValueChangedEventArgs<IUser>(user));
            }
        }

        /// <summary>
        /// Sends the user activated.
        /// </summary>
        /// <param name="user">The user.</param>
        private void SendUserActivated(IUser user)
        {
            if (this.userActivatedListeners != null)
            {
                this.userActivatedListeners.FireEvent(this, new ValueChangedEventArgs<IUser>(user));
            }
        }

        /// <summary>
        /// Sends the user deactivated.
        /// </summary>
        /// <param name="user">The user.</param>
        private void SendUserDeactivated(IUser user)
        {
            if (this.userDeactivatedListeners != null)
            {
                this.userDeactivatedListeners.FireEvent(this, new ValueChangedEventArgs<IUser>(user));
            }
        }

        /// <summary>
        /// Sends the user deactivating.
        /// </summary>
        /// <param name="user">The user.</param>
        private void SendUserDeactivating(IUser user)
        {
            if (this.userDeactivatingListeners != null)
            {
                this.userDeactivatingListeners.FireEvent(this, new ValueChangedEventArgs<IUser>(user));
            }
        }

        /// <summary>
        /// Checks for session timeout.
        /// </summary>
        /// <param name="analyticEvent"></param>
        private void CheckResumeAnalytic(IAnalyticEvent analyticEvent)
        {
            if (analyticEvent.IsEventType(ApplicationEventTypes.Resume))
            {
                // User has resumed the game from the background.  Check if we've timed out for session token timeout needs.
                if (RalteroApplication.Instance.ActiveUser != null && DateTime.UtcNow > RalteroApplication.Instance.ActiveUser.UserSession.LastRequestTime + RalteroApplication.Instance.RalteroConfiguration.SessionTimeout)
                {
                    // NOTE: We're directly checking for the session timeout here, as opposed to letting the API throw an exception later
                    // when next accessing the API.
                    this.auditHelper.Audit("Logout", "Auto Logout", string.Format("Auto-logout active user '{0}' due to Session Timeout", this.activeUser.Username));

                    if (this.sessionTimeoutListeners != null)
                    {
                        this.sessionTimeoutListeners.FireEvent(this, EventArgs.Empty);
                    }

                    var lastLogin = RalteroApplication.Instance.RalteroSettings.LastLogin;

                    this.Logout();

                    RalteroApplication.Instance.RalteroSettings.LastLogin = lastLogin;
                }
            }
        }

        /// <summary>
        /// Called when analytic event service is added or removed to the service registry. Used so that we can auto-log the user out when session timeouts.
        /// </summary>
        /// <param name="analyticService">The event service.</param>
        /// <param name="isAdded">Set to true if added, false if removed.</param>
        private void OnAnalyticEventService(IAnalyticEventService analyticService, bool isAdded)
        {
            if (isAdded)
            {
                this.auditHelper.Audit("Add", "Application Analytics", "Registering for Application analytic events");
                analyticService.RegisterForClassEvents(AnalyticEventClass.Application, this.CheckResumeAnalytic);
            }
            else
            {
                this.auditHelper.Audit("Remove", "Application Analytics", "Unregistering for Application analytic events");
                analyticService.UnregisterForClassEvents(AnalyticEventClass.Application, this.CheckResumeAnalytic);
            }
        }

        /// <summary>
        /// Called when token balance updated.
        /// </summary>
        /// <param name="tokenBalanceUpdate">The result.</param>
        private void OnTokenBalanceUpdated(AsyncCallResult tokenBalanceUpdate)
        {
            if (tokenBalanceUpdate.HasResult)
            {
                this.ActiveUser.SetTokenBalance((long)tokenBalanceUpdate.Result);
            }
        }
    }
}
