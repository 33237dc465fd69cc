using System;
using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;

namespace Raltero.Core.Services
{
    /// <summary>
    /// Resource class for providing login for automatic guest user login
    /// </summary>
    public class GuestLoginService : ILoginService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GuestLoginService"/> class.
        /// </summary>
        public GuestLoginService()
        {
        }

        /// <summary>
        /// A guest is already logged in; the handler always receives an error.
        /// </summary>
        /// <param name="clientHandler">The callback function for RALTERO platform result</param>
        public void LoginGuestUser(AsyncResultHandler clientHandler)
        {
            clientHandler(new AsyncCallResult(new InvalidOperationException("Cannot login Guest user: Already logged in")));
        }

        /// <summary>
        /// Guests are not relogged in
        /// </summary>
        /// <param name="user">The username of the cached login</param>
        /// <param name="encryptedPassword">The encrypted password of the cached login</param>
        /// <param name="clientHandler">The callback handler</param>
        public void LoginCached(string user, string encryptedPassword, AsyncResultHandler clientHandler)
        {
            clientHandler(new AsyncCallResult(new InvalidOperationException("Cannot auto-login Guest User")));
        }

        /// <summary>
        /// Upgrade a guest user account to a RALTERO account.
        /// To get the username and password of guest user account use GuestHelpers.GetGuestUserData
        /// </summary>
        /// <param name='username'>Username.</param>
        /// <param name='password'>Password.</param>
        /// <param name="clientHandler">The callback function for RALTERO platform result</param>
        public void Login(string username, string password, AsyncResultHandler clientHandler)
        {
            var userSession = RalteroApplication.Instance.UserService.ActiveUser.UserSession;

            //Report login only if successful
            var resultHandlerChain = new AsyncResultHandlerChain(clientHandler,
                (asyncCallResult) =>
                {
                    if (asyncCallResult.HasResult)
                    {
                        var authEvent = RalteroApplication.Instance.AnalyticsService;
                        IUserSession session = asyncCallResult.GetResult<IUserSession>();
                        if (authEvent != null)
                        {
                            authEvent.Publish(new LoginWithUpgradeAnalytic(session.Username, session.Email, userSession.Username, session.LoginProvider));
                        }
                    }
                });

            var proxy = RalteroApplication.Instance.GetRequiredService<Api.IProxyClient>();
            proxy.UpgradeRalteroUserAccount(userSession, username, password, resultHandlerChain.CallbackProxy);
        }

        /// <summary>
        /// Logs in the specified user using a pre-authenticated provider.
        /// </summary>
        /// <param name="provider">The external login provider</param>
        /// <param name="clientHandler"></param>
        public void LoginWithProvider(Api.LoginProviderType provider, AsyncResultHandler clientHandler)
        {
            LoginResponder.Create(provider, clientHandler);
        }

        /// <summary>
        /// Upgrades a guest user to a user linked with an external account.
        /// </summary>
        /// <param name="externalUserData">External user data.</param>
        /// <param name="context">The login context</param>
        /// <param name="clientHandler">Client handler.</param>
        public void LoginExternal(IExternalUserData externalUserData, ProxyContextType context, AsyncResultHandler clientHandler)
        {
            var userSession = RalteroApplication.Instance.UserService.ActiveUser.UserSession;
            
            var user = RalteroApplication.Instance.GetRequiredService<IUserService>();
            user.ExternalUserData = externalUserData;

            //Report login only if successful
            var resultHandlerChain = new AsyncResultHandlerChain(clientHandler, 
				(asyncCallResult) =>
                {
                    if (asyncCallResult.HasResult)
                    {
                        var authEvent = RalteroApplication.Instance.AnalyticsService;
                        IUserSession session = asyncCallResult.GetResult<IUserSession>();
                        if (authEvent != null)
                        {
                            authEvent.Publish(new LoginWithUpgradeAnalytic(session.Username, session.Email, userSession.Username, externalUserData.Provider));
                        }
                    }
                });

            var providerType = context == ProxyContextType.FACEBOOK ? "facebook" : ProxyClientHelpers.MapProxyContextType(context);
            
            var proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.UpgradeProviderUserAccount(userSession, providerType, externalUserData, resultHandlerChain.CallbackProxy);            
        }

        /// <summary>
        /// Upgrades a guest user to a user linked with Gigya user.
        /// </summary>
        /// <param name="externalUserData">GIGYA External user data.</param>
        /// <param name="clientHandler">Client handler.</param>
        public void LoginExternal(IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            var user = RalteroApplication.Instance.GetRequiredService<IUserService>();
            user.ExternalUserData = externalUserData;

            var userSession = RalteroApplication.Instance.UserService.ActiveUser.UserSession;

            //Report login only if successful
            var resultHandlerChain = new AsyncResultHandlerChain(clientHandler,
                (asyncCallResult) =>
                {
                    if (asyncCallResult.HasResult)
                    {
                        var authEvent = RalteroApplication.Instance.AnalyticsService;
                        IUserSession session = asyncCallResult.GetResult<IUserSession>();
                        if (authEvent != null)
                        {
                            authEvent.Publish(new LoginWithUpgradeAnalytic(session.Username, session.Email, userSession.Username, externalUserData.Provider));
                        }
                    }
                });
            
            var proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxy.UpgradeProviderUserAccount(userSession, "gigya", externalUserData, resultHandlerChain.CallbackProxy);            
        }

        /// <summary>
        /// Upgrades a guest user by linking a RALTERO user account to an external user account using a secure server-side method.
        /// </summary>
        /// <param name="username">RALTERO Username</param>
        /// <param name="password">RALTERO Password</param>
        /// <param name="externalUserData">External user data.</param>
        /// <param name="clientHandler">Client handler.</param>
        public void LoginExternalLink(string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            var userSession = RalteroApplication.Instance.UserService.ActiveUser.UserSession;
            
            //Report login only if successful
            var resultHandlerChain = new AsyncResultHandlerChain(clientHandler,
                (asyncCallResult) =>
                {
                    if (asyncCallResult.HasResult)
                    {
                        var authEvent = RalteroApplication.Instance.AnalyticsService;
                        IUserSession session = asyncCallResult.GetResult<IUserSession>();
                        if (authEvent != null)
                        {
                            authEvent.Publish(new LoginWithUpgradeAnalytic(session.Username, session.Email, userSession.Username, externalUserData.Provider));
                        }
                    }
                });
                
            var proxy = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
			proxy.UpgradeRalteroUserAccountWithExternalLink(userSession, username, password, externalUserData, resultHandlerChain.CallbackProxy);   
        }
    }
}
