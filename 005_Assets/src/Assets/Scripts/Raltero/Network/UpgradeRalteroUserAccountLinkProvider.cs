/*
 * Sends the same login upgrade call as the plain account upgrade, but through the external-link
 * handler, so the supplied external user data is attached to the request. It requires both proxy
 * contexts and uses no login options, and its audit text names only the username.
 */
using Raltero.Utils;
using Raltero.Api;

namespace Raltero.Network
{
    /// <summary>
    /// Upgrades the current account with local account credentials and links
    /// the external user data to it.
    /// </summary>
    class UpgradeRalteroUserAccountLinkProvider : AccountLoginExternalLinkRequestHandler
    {
        #region MySql Procedure names

        private const string RalteroUpgradeUserMethod = "accountUpgradeWithLogin";

        #endregion

        public UpgradeRalteroUserAccountLinkProvider(IUserSession userSession, string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
            : base(userSession, RalteroUpgradeUserMethod, username, password, LoginOptions.None, clientHandler)
        {
            // Assigned after the base constructor has run, so code in the base constructor cannot
            // see this data.
            this.ExternalUserData = externalUserData;
            this.RequiredContext = ProxyContextType.Both;
        }

        public override string AuditDescription
        {
            get
            {
                return string.Format("Upgrade RALTERO User={0}", Username);
            }
        }

    }
}
