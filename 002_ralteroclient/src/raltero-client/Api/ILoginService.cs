/*
 * Starts a login as a guest, with credentials, with cached credentials, through a provider or with
 * external user data. Each call returns void and reports its outcome only through the
 * AsyncResultHandler it is given.
 */
using Raltero.Utils;

namespace Raltero.Api
{
	public interface ILoginService
	{
		void LoginGuestUser(AsyncResultHandler clientHandler);
		void Login(string username, string password, AsyncResultHandler clientHandler);
	    void LoginCached(string user, string encryptedPassword, AsyncResultHandler clientHandler);
		void LoginWithProvider(LoginProviderType provider, AsyncResultHandler clientHandler);

		void LoginExternal(IExternalUserData externalUserData, ProxyContextType context, AsyncResultHandler responseHandler);
		void LoginExternal(IExternalUserData externalUserData, AsyncResultHandler responseHandler);
		void LoginExternalLink(string username, string password, IExternalUserData externalUserData, AsyncResultHandler responseHandler);
	}
}
