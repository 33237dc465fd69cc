/*
 * Implements each kind of login. Most methods wrap the caller's handler in an
 * AsyncResultHandlerChain with HandleLoginUser and then call the IProxyClient service.
 * HandleLoginUser publishes a login analytics event when a session comes back. Provider logins go
 * through a LoginResponder, which on success calls the two-argument LoginExternal. The
 * LoginExternal overloads store the external user data on the user service before logging in.
 */
using Raltero.Api;
using Raltero.Core;
using Raltero.Utils;

namespace Raltero.Core.Services {
    public class LoginService : ILoginService {
        public void LoginGuestUser(AsyncResultHandler clientHandler) {
            // Only the guest path validates the handler before starting.
            Validation.CheckNotNull(clientHandler, "clientHandler");

            string guestUsername, guestUserPassword, guestUserEmail;
            GuestHelpers.GetGuestUserData(out guestUsername, out guestUserPassword, out guestUserEmail);
            // The chain pairs the caller's handler with HandleLoginUser, so a successful session
            // also reaches analytics.
            AsyncResultHandlerChain chain = new AsyncResultHandlerChain(clientHandler, HandleLoginUser);
            IProxyClient proxyClient = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            // On Android the login also passes gamer and device ids derived from the platform's
            // GuestModeSeed. The guest email is not sent in either branch.
            if (RalteroApplication.Instance.IsAndroid) {
                string guestGamerUuid, guestDeviceUuid, guestMacAddress;
                GuestHelpers.GetNonIosGuestUserData(RalteroApplication.Instance.PlatformProvider.GuestModeSeed, out guestGamerUuid, out guestDeviceUuid, out guestMacAddress);
                proxyClient.Login(guestUsername, guestUserPassword, guestGamerUuid, guestDeviceUuid,
                    LoginOptions.AutoCreate | LoginOptions.Guest, chain.CallbackProxy);
            } else {
                proxyClient.Login(guestUsername, guestUserPassword,
                    LoginOptions.AutoCreate | LoginOptions.Guest, chain.CallbackProxy);
            }
        }

        public void Login(string username, string password, AsyncResultHandler clientHandler) {
            AsyncResultHandlerChain chain = new AsyncResultHandlerChain(clientHandler, HandleLoginUser);
            IProxyClient proxyClient = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            // No arguments are validated here; they go straight to the proxy client.
            proxyClient.Login(username, password, chain.CallbackProxy);
        }

        public void LoginCached(string username, string encryptedPassword, AsyncResultHandler clientHandler) {
            AsyncResultHandlerChain chain = new AsyncResultHandlerChain(clientHandler, HandleLoginUser);
            IProxyClient proxyClient = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            // LoginOptions.Cached goes with the stored encrypted password instead of a plain one.
            proxyClient.Login(username, encryptedPassword, LoginOptions.Cached, chain.CallbackProxy);
        }

        public void LoginWithProvider(LoginProviderType provider, AsyncResultHandler clientHandler) {
            // The wrapper's proxy becomes the responder's callback. If Create throws, the wrapper
            // is cancelled and the exception is rethrown to the caller.
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper(clientHandler);
            try {
                LoginResponder.Create(provider, wrapper.CallbackProxy);
            } catch {
                wrapper.Cancel();
                throw;
            }
        }

        public void LoginExternal(IExternalUserData externalUserData, ProxyContextType context,
                                  AsyncResultHandler clientHandler) {
            IUserService userService = RalteroApplication.Instance.GetRequiredService<IUserService>();
            // The external user data is stored on the user service before the proxy call starts.
            userService.ExternalUserData = externalUserData;
            AsyncResultHandlerChain chain = new AsyncResultHandlerChain(clientHandler, HandleLoginUser);
            IProxyClient proxyClient = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxyClient.LoginExternal(externalUserData, context, chain.CallbackProxy);
        }

        public void LoginExternal(IExternalUserData externalUserData, AsyncResultHandler clientHandler) {
            IUserService userService = RalteroApplication.Instance.GetRequiredService<IUserService>();
            userService.ExternalUserData = externalUserData;
            AsyncResultHandlerChain chain = new AsyncResultHandlerChain(clientHandler, HandleLoginUser);
            IProxyClient proxyClient = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            proxyClient.LoginExternal(externalUserData, chain.CallbackProxy);
        }

        public void LoginExternalLink(string username, string password, IExternalUserData externalUserData,
                                      AsyncResultHandler clientHandler) {
            AsyncResultHandlerChain chain = new AsyncResultHandlerChain(clientHandler, HandleLoginUser);
            IProxyClient proxyClient = RalteroApplication.Instance.GetRequiredService<IProxyClient>();
            // Unlike LoginExternal, linking does not store the external user data on the user
            // service.
            proxyClient.LoginExternalLink(username, password, externalUserData, chain.CallbackProxy);
        }

        private void HandleLoginUser(AsyncCallResult asyncCallResult) {
            // Failed results are ignored here. Analytics is skipped when no analytics service is
            // registered.
            if (asyncCallResult.HasResult) {
                IAnalyticEventService analytics = RalteroApplication.Instance.AnalyticsService;
                IUserSession session = asyncCallResult.GetResult<IUserSession>();
                if (analytics != null) {
                    analytics.Publish(new LoginUserAnalytic(session.Username, session.Email, session.LoginProvider));
                }
            }
        }
    }
}
