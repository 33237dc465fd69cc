using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to log a user in with a user name and password and to link the
    /// external (provider) user data to that account.
    /// </summary>
    class AccountLoginExternalLinkRequestHandler : AccountLoginRequestHandler
    {
        private const string RalteroLoginExternalLinkMethod = "accountLoginExternalLink";

        #region Constructors

        public AccountLoginExternalLinkRequestHandler(string username, string password, IExternalUserData externalUserData,
            AsyncResultHandler clientHandler)
            : this(null, RalteroLoginExternalLinkMethod, username, password, LoginOptions.None, clientHandler)
        {
            this.ExternalUserData = externalUserData;
        }

        protected AccountLoginExternalLinkRequestHandler(IUserSession userSession, string method, string username, string password,
            LoginOptions options, AsyncResultHandler clientHandler)
            : base(userSession, method, username, password, options, clientHandler)
        {
        }

        #endregion

        public override string AuditDescription
        {
            get
            {
                return string.Format("Login RALTERO User={0} and link Provider={1}", this.Username,
                    this.ExternalUserData != null ? this.ExternalUserData.Provider.ToString() : null);
            }
        }
    }
}
