using System;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to adjust the user's token balance (a wager or winnings) on the server.
    /// Returns the user's new token balance.
    /// </summary>
    class AdjustTokenBalanceRequestHandler : ProxyRequestHandler
    {
        private const string RalteroAdjustTokenBalanceMethod = "adjustTokenBalance";

        private const string AdjustmentKey = "adjustment";
        private const string GameKeywordKey = "game_keyword";
        private const string BalanceKey = "balance";

        #region Constructors

        public AdjustTokenBalanceRequestHandler(IUserSession userSession, long adjustment, string gameKeyword,
            AsyncResultHandler clientHandler)
            : base(userSession, RalteroAdjustTokenBalanceMethod, clientHandler)
        {
            this.AddParameter(AdjustmentKey, adjustment);
            this.AddParameter(GameKeywordKey, gameKeyword);
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(Convert.ToInt64(pcr.Result[BalanceKey]));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("User's new token balance = {0}", result.Result);
        }

        public override string AuditDescription
        {
            get
            {
                return string.Format("Adjust Token Balance: user={0}, adjustment={1}, game={2}", UserSession.Username,
                    GetParameter<long>(AdjustmentKey, 0L), GetParameter<string>(GameKeywordKey, null));
            }
        }
    }
}
