using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to log a user in with a user name and password.
    /// </summary>
    class AccountLoginRequestHandler : ProxyRequestHandler
    {
        private const string RalteroLoginMethod = "accountLogin";

        private const string UsernameKey = "username";
        private const string PasswordKey = "password";
        private const string OldUsernameKey = "old_username";
        private const string OldPasswordKey = "old_password";
        private const string AutoCreateKey = "auto_create";

        #region Constructors

        public AccountLoginRequestHandler(string username, string password, LoginOptions options, AsyncResultHandler clientHandler)
            : this((IUserSession)null, RalteroLoginMethod, username, password, options, clientHandler)
        {
        }

        public AccountLoginRequestHandler(string username, string password, string oldUsername, string oldPassword,
            LoginOptions options, AsyncResultHandler clientHandler)
            : this((IUserSession)null, RalteroLoginMethod, username, password, options, clientHandler)
        {
            this.AddParameter(OldUsernameKey, oldUsername);
            this.AddParameter(OldPasswordKey, oldPassword);
        }

        protected AccountLoginRequestHandler(IUserSession userSession, string method, string username, string password,
            LoginOptions options, AsyncResultHandler clientHandler)
            : base(userSession, method, clientHandler)
        {
            if ((options & (LoginOptions.Guest | LoginOptions.GuestContext)) != 0)
            {
                this.RequiredContext = ProxyContextType.Guest;
            }

            this.AddParameter(UsernameKey, username);
            // a cached password was already encrypted when it was first sent
            this.AddParameter(PasswordKey, (options & (LoginOptions.NoPasswordEncryption | LoginOptions.Cached)) != 0
                ? password
                : CryptoUtility.EncryptWithCertificate(password));
            if ((options & LoginOptions.AutoCreate) != 0)
            {
                this.AddParameter(AutoCreateKey, "1");
            }
        }

        #endregion

        #region Protected Properties

        protected string Username
        {
            get { return GetParameter<string>(UsernameKey, null); }
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(CreateUserSession(pcr));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("Logged in User={0}", result.GetResult<UserSession>().Username);
        }

        public override AuditSeverity AuditSeverity
        {
            get { return AuditSeverity.Critical; }
        }

        public override string AuditDescription
        {
            get { return string.Format("Login RALTERO User: user={0}", this.Username); }
        }
    }
}
