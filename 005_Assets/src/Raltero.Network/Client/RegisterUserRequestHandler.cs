/*
 * Registers a new account without an existing session. The constructor sets the required context
 * and any external user data, then adds the email, the encrypted password, the username and fixed
 * registration and terms values. On a result, the base class builds a UserSession from the
 * response, and the audit text reads its username. The protected constructor lets a derived
 * handler send all this under another method.
 */
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    class RegisterUserRequestHandler : ProxyRequestHandler
    {
        private const string RalteroRegisterMethod = "accountRegister";

        private const string UsernameKey = "username";
        private const string PasswordKey = "password";
        private const string EmailKey = "email";
        private const string TermsKey = "tc";

        #region Constructors

        public RegisterUserRequestHandler(string username, string password, string email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler) 
            : this(null, RalteroRegisterMethod, username, password, email, context, externalUserData, clientHandler)
        {
        }

        protected RegisterUserRequestHandler(IUserSession userSession, string method, string username, string password, 
            string email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
            : base(userSession, method, clientHandler)
        {
            this.RequiredContext = context;
            // Set before the explicit parameters, so email, password, username, reg_key and tc
            // below replace any same-named fields from the external data.
            this.ExternalUserData = externalUserData;

            this.AddParameter(EmailKey, email);
            // The stored password is the return value of EncryptWithCertificate, and
            // CreateUserSession copies this stored value onto the new session.
            this.AddParameter(PasswordKey, CryptoUtility.EncryptWithCertificate(password));
            this.AddParameter(UsernameKey, username);
            // A constant value is sent on every registration, independent of the arguments.
            this.AddParameter("reg_key", "melsarex");
            // Terms acceptance is sent as the string "1".
            this.AddParameter(TermsKey, "1");
        }

        #endregion

        #region Private Properties

        protected string Username
        {
            get { return GetParameter<string>(UsernameKey, null); }
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(CreateUserSession(pcr));
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            // The result holds the UserSession built by CreateUserSession, so this cast matches
            // what CreateResultHelper stores.
            return string.Format("Registered User={0}", result.GetResult<UserSession>().Username);
        }


        /// <summary>
        /// Registration is audited as Critical rather than the base Information level.
        /// </summary>
        public override AuditSeverity AuditSeverity
        {
            get { return AuditSeverity.Critical; }
        }

        public override string AuditDescription
        {
            get { return string.Format("Register a new RALTERO User Account: user={0}", this.Username); }
        }
    }
   
}
