using System;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the user's token balance as the server holds it.
    /// </summary>
    class GetTokenBalanceRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetTokenBalanceMethod = "getTokenBalance";

        private const string LocalBalanceKey = "local_balance";
        private const string BalanceKey = "balance";

        #region Constructors

        public GetTokenBalanceRequestHandler(IUserSession userSession, long localBalance, AsyncResultHandler clientHandler)
            : base(userSession, RalteroGetTokenBalanceMethod, clientHandler)
        {
            this.AddParameter(LocalBalanceKey, localBalance);
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(Convert.ToInt64(pcr.Result[BalanceKey]));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("User's token balance = {0}", result.Result);
        }

        public override string AuditDescription
        {
            get
            {
                return string.Format("Get Token Balance: user={0}, localBalance={1}", UserSession.Username,
                    GetParameter<long>(LocalBalanceKey, 0L));
            }
        }
    }
}
