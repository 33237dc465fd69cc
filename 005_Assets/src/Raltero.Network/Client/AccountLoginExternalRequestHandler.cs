using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to log a user in with the user data of an external login provider (e.g. Facebook).
    /// </summary>
    class AccountLoginExternalRequestHandler : ProxyRequestHandler
    {
        private const string RalteroLoginExternalMethod = "accountLoginExternal";

        #region Constructors

        public AccountLoginExternalRequestHandler(IExternalUserData externalUserData, ProxyContextType context,
            AsyncResultHandler clientHandler)
            : this(null, RalteroLoginExternalMethod, externalUserData, context, clientHandler)
        {
        }

        protected AccountLoginExternalRequestHandler(IUserSession userSession, string method, IExternalUserData externalUserData,
            ProxyContextType context, AsyncResultHandler clientHandler)
            : base(userSession, method, clientHandler)
        {
            this.RequiredContext = context;
            this.ExternalUserData = externalUserData;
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
            get { return string.Format("Login with Provider={0}", this.ExternalUserData.Provider); }
        }
    }
}
