/*
 * Upgrades an account through an external provider login: the base handler receives the external
 * user data, both proxy contexts and the "accountUpgradeWithProvider" method, and the provider
 * name is stored as a request parameter. The audit description reads that parameter back rather
 * than keeping a separate field.
 */
using Raltero.Api;
using Raltero.Utils;




namespace Raltero.Network
{
    class UpgradeWithProviderLoginRequestHandler : AccountLoginExternalRequestHandler
    {
        #region MySql Procedure names

        private const string RalteroProviderUpgradeUserMethod = "accountUpgradeWithProvider";
        private const string ProviderKey = "provider";

        #endregion

        #region Constructor

        public UpgradeWithProviderLoginRequestHandler(IUserSession userSession,
                                               string provider,
                                               IExternalUserData externalUserData,
                                               AsyncResultHandler clientHandler)
            : base(userSession, RalteroProviderUpgradeUserMethod, externalUserData, ProxyContextType.Both, clientHandler)
        {
            this.AddParameter(ProviderKey, provider);
        }

        #endregion

        /// <summary>Returns the provider used for login.</summary>
        private string Provider
        {
            get
            {
                // Reads back the value the constructor added under "provider"; the default null
                // applies only if that parameter is absent.
                return this.GetParameter<string>(ProviderKey, null);
            }
        }

        public override string AuditDescription
        {
            get
            {
                return string.Format("Upgrade With Provider={0}", Provider);
            }
        }
    }
}
