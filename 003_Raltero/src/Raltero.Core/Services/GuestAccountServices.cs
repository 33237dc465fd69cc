using System;
using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;

namespace Raltero.Core.Services
{
    /// <summary>
    /// Guest account services.
    /// </summary>
    public class GuestAccountServices : AccountServices
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Services.GuestAccountServices"/> class.
        /// </summary>
        public GuestAccountServices()
        {
        }

        /// <summary>
        /// Guest registration is not available once a guest is logged in; the handler always receives an error.
        /// </summary>
        /// <param name="clientHandler">Client handler.</param>
        /// <exception cref="ArgumentNullException">If clientHandler is null.</exception>
        public override void RegisterGuestUser(AsyncResultHandler clientHandler)
        {
            Validation.CheckNotNull(clientHandler, "clientHandler");
            clientHandler(new AsyncCallResult(new InvalidOperationException("Cannot Register Guest User: Already logged in")));
        }
        
        /// <summary>
        /// Registers a new RALTERO user by upgrading the active guest account.
        /// </summary>
        /// <param name="username">RALTERO Username</param>
        /// <param name="password">RALTERO Password</param>
        /// <param name="email">Email</param>
        /// <param name="clientHandler">Client handler.</param>
        /// <exception cref="ArgumentNullException">If clientHandler is null.</exception>
        public override void RegisterUser(string username, string password, string email, AsyncResultHandler clientHandler)
        {
            Validation.CheckString(username, "username");
            Validation.CheckString(password, "password");
            Validation.CheckString(email, "email");
            Validation.CheckNotNull(clientHandler, "clientHandler");

            string guestUsername;
            string guestPassword;
            string guestEmail;
            GuestHelpers.GetGuestUserData(out guestUsername, out guestPassword, out guestEmail);

            var userSession = RalteroApplication.Instance.UserService.ActiveUser.UserSession;

            //Report registration only if successful
            var resultHandlerChain = new AsyncResultHandlerChain(clientHandler,
                (asyncCallResult) =>
                {
                    if (asyncCallResult.HasResult)
                    {
                        var authEvent = RalteroApplication.Instance.AnalyticsService;
                        if (authEvent != null)
                        {
                            authEvent.Publish(new RegisterWithUpgradeAnalytic(username, email, userSession.Username, default(LoginProviderType)));
                        }
                    }
                });
            
            var proxy = RalteroApplication.Instance.GetRequiredService<Api.IProxyClient>();
            proxy.UpgradeWithRegister(userSession, username, password, guestPassword, email, null, resultHandlerChain.CallbackProxy);                
        }

        /// <summary>
        /// Registers a new RALTERO user linked to an external user account by upgrading the active guest account.
        /// </summary>
        /// <param name="username">RALTERO Username</param>
        /// <param name="password">RALTERO Password</param>
        /// <param name="email">Email</param>
        /// <param name="externalUserData">External user data</param>
        /// <param name="clientHandler">Client handler.</param>
        /// <exception cref="ArgumentNullException">If externalUserData or clientHandler is null.</exception>
        public override void RegisterExternalUser(string username, string password, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            Validation.CheckString(username, "username");
            Validation.CheckString(password, "password");
            Validation.CheckString(email, "email");
            Validation.CheckNotNull(externalUserData, "externalUserData");
            Validation.CheckNotNull(clientHandler, "clientHandler");

            string guestUsername;
            string guestPassword;
            string guestEmail;
            GuestHelpers.GetGuestUserData(out guestUsername, out guestPassword, out guestEmail);

            var userSession = RalteroApplication.Instance.UserService.ActiveUser.UserSession;

            //Report registration only if successful
            var resultHandlerChain = new AsyncResultHandlerChain(clientHandler,
                (asyncCallResult) =>
                {
                    if (asyncCallResult.HasResult)
                    {
                        var authEvent = RalteroApplication.Instance.AnalyticsService;
                        if (authEvent != null)
                        {
                            authEvent.Publish(new RegisterWithUpgradeAnalytic(username, email, userSession.Username, externalUserData.Provider));
                        }
                    }
                });

            var proxy = RalteroApplication.Instance.GetRequiredService<Api.IProxyClient>();
            proxy.UpgradeWithRegister(userSession, username, password, guestPassword, email, externalUserData, resultHandlerChain.CallbackProxy);  
        }

        /// <summary>
        /// Resets the RALTERO user password and send an email to the given email address.
        /// </summary>
        /// <param name="email">RALTERO e-mail address used to register</param>
        /// <param name="clientHandler">Client handler.</param>
        /// <exception cref="ArgumentNullException">If clientHandler is null.</exception>
        public override void ResetPassword(string email, AsyncResultHandler clientHandler)
        {
            Validation.CheckNotNull(clientHandler, "clientHandler");

            if (GuestHelpers.IsGuestUser(email))
            {
                clientHandler(new AsyncCallResult(new InvalidOperationException("Cannot Reset Password for Guest User")));
                return;
            }

            base.ResetPassword(email, clientHandler);
        }
    }
}
