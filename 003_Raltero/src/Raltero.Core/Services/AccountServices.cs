using System;
using Raltero.Api;
using Raltero.Utils;


namespace Raltero.Core.Services
{
    public class AccountServices : IAccountServices
    {
        public AccountServices()
            : base()
        {
        }

        public virtual void RegisterUser(string username, string password, string email, AsyncResultHandler clientHandler)
        {
            Validation.CheckString(username, "username");
            Validation.CheckString(password, "password");
            Validation.CheckString(email, "email");
            Validation.CheckNotNull(clientHandler, "clientHandler");

            //Wrap the client's handler up in an AsyncResultHandlerChain, chaining the
            //handler so we can also call our own results handler first
            AsyncResultHandlerChain resultChain = new AsyncResultHandlerChain(
                    clientHandler, this.HandleRegisterUser);

            //Do RALTERO register via the Proxy client
            IProxyClient proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.RegisterUser(username, password, email, ProxyContextType.Registered, null, resultChain.CallbackProxy);
        }

        public virtual void RegisterExternalUser(string username, string password, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            Validation.CheckString(username, "username");
            Validation.CheckString(password, "password");
            Validation.CheckString(email, "email");
            Validation.CheckNotNull(externalUserData, "externalUserData");

            //Wrap the client's handler up in an AsyncResultHandlerChain, chaining the
            //handler so we can also call our own results handler first
            AsyncResultHandlerChain resultChain = new AsyncResultHandlerChain(
                clientHandler, this.HandleRegisterUser);

            //Do RALTERO register via the Proxy client
            IProxyClient proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.RegisterUser(username, password, email, externalUserData, resultChain.CallbackProxy);
        }

        public virtual void RegisterGuestUser(AsyncResultHandler clientHandler)
        {
            Validation.CheckNotNull(clientHandler, "clientHandler");

            //GuestHelpers make use of player prefs which could be null
            string guestUserName, guestPassword, guestEmail;
            GuestHelpers.GetGuestUserData(out guestUserName, out guestPassword, out guestEmail);

            //Wrap the client's handler up in an AsyncResultHandlerChain, chaining the
            //handler so we can also call our own results handler first
            AsyncResultHandlerChain resultChain = new AsyncResultHandlerChain(
                clientHandler, this.HandleRegisterUser);

            //Do RALTERO register via the Proxy client
            IProxyClient proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.RegisterUser(guestUserName, guestPassword, guestEmail, ProxyContextType.Anonymous, null, resultChain.CallbackProxy);
        }

        public virtual void ResetPassword(string email, AsyncResultHandler clientHandler)
        {
            Validation.CheckString(email, "email");
            Validation.CheckNotNull(clientHandler, "clientHandler");

            IProxyClient proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.ResetPassword(email, clientHandler);
        }

        public virtual void AdjustPlayerTokenBalance(IUserSession userSession, long adjustment, IGameDescriptor gameDescriptor, AsyncResultHandler clientHandler)
        {
            Validation.CheckNotNull(userSession, "userSession");

            IProxyClient proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.AdjustPlayerTokenBalance(userSession, adjustment, gameDescriptor != null ? gameDescriptor.GameId : RalteroApplication.Instance.ApplicationInfo.GameKeyword, clientHandler);
        }

        public void Logout(IUserSession userSession)
        {
            try
            {
                IProxyClient proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
                proxy.Logout(userSession);
            }
            finally
            {
                try
                {
                    switch (userSession.LoginProvider)
                    {
                        case LoginProviderType.GameCenter:
                        case LoginProviderType.PlayService:
                        case LoginProviderType.Facebook:
                            RalteroApplication.Instance.PlatformProvider.LogoutWithProvider();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    RalteroApplication.LogError("Error logging out of platform provider", ex);
                }
            }
        }

        /// <summary>
        /// Handles the register user and sends the appropriate analytics event if AnalyticsService is available
        /// </summary>
        /// <param name="asyncCallResult">The result of the call</param>
        private void HandleRegisterUser(AsyncCallResult asyncCallResult)
        {
            if (asyncCallResult.HasResult)
            {
                IAnalyticEventService analyticsService = RalteroApplication.Instance.AnalyticsService;
                IUserSession session = asyncCallResult.GetResult<IUserSession>();
                if (analyticsService != null)
                {
                    analyticsService.Publish(new RegisterUserAnalytic(session.Username, session.Email, session.LoginProvider));
                }
            }
        }
    }
}
