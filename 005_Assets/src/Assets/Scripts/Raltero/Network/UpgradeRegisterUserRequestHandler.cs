/*
 * Performs a registration-based upgrade by passing username, password, email and external data to
 * the registration handler under "accountUpgradeWithRegister" with both proxy contexts, then
 * adding the old password as an extra parameter. The audit text carries the username only.
 */
using Raltero.Api;
using Raltero.Utils;


namespace Raltero.Network
{
    class UpgradeRegisterUserRequestHandler : RegisterUserRequestHandler
    {
        #region MySql Procedure names

        private const string RalteroUpgradeWithRegisterMethod = "accountUpgradeWithRegister";
        private const string OldPasswordKey = "old_password";

        #endregion

        public UpgradeRegisterUserRequestHandler(IUserSession userSession, 
                                                 string username, 
                                                 string password, 
                                                 string oldPassword, 
                                                 string email, 
                                                 IExternalUserData externalUserData, 
                                                 AsyncResultHandler clientHandler)
            : base(userSession, RalteroUpgradeWithRegisterMethod, username, password, email, ProxyContextType.Both, externalUserData, clientHandler)
        {
            // The old password is added under "old_password" only in the form returned by
            // CryptoUtility.EncryptWithCertificate, not as given.
            AddParameter(OldPasswordKey, CryptoUtility.EncryptWithCertificate(oldPassword));
        }

        public override string AuditDescription
        {
            get
            {
                return string.Format("Upgrade user with RALTERO Registration: user={0}", Username);
            }
        }
    }
}
