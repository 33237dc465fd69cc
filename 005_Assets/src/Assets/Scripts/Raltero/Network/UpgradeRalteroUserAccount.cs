/*
 * Login-based upgrade request that sends username and password to "accountUpgradeWithLogin" with
 * no login options, requires both proxy contexts, and names the username in its audit text; other
 * behavior comes from AccountLoginRequestHandler.
 */
using Raltero.Api;
using Raltero.Utils;


namespace Raltero.Network
{
    class UpgradeRalteroUserAccount : AccountLoginRequestHandler
    {
        #region MySql Procedure names

        private const string RalteroUpgradeUserMethod = "accountUpgradeWithLogin";   // stored proc for email login

        #endregion

        public UpgradeRalteroUserAccount(IUserSession userSession, string username, string password, AsyncResultHandler clientHandler)
            : base(userSession, RalteroUpgradeUserMethod, username, password, LoginOptions.None, clientHandler)
        {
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
