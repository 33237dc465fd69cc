using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to end a user's session.
    /// </summary>
    class AccountLogoutRequestHandler : ProxyRequestHandler
    {
        private const string RalteroLogoutMethod = "accountLogout";

        private const string AckKey = "ack";

        #region Constructors

        public AccountLogoutRequestHandler(IUserSession userSession)
            : base(userSession, RalteroLogoutMethod)
        {
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return pcr.Result.ContainsKey(AckKey) ? AsyncCallResult.True : AsyncCallResult.False;
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return result.GetResult<bool>() ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            get { return string.Format("Logout user={0}", UserSession.Username); }
        }
    }
}
