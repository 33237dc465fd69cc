using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the token bundles offered to the user.
    /// </summary>
    class GetTokenOffersRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetTokenOffersMethod = "getTokenOffers";

        #region Constructors

        public GetTokenOffersRequestHandler(IUserSession userSession, AsyncResultHandler clientHandler)
            : base(userSession, RalteroGetTokenOffersMethod, clientHandler)
        {
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(new TokenBundleOffers(pcr));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return result.HasResult ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            get { return string.Format("Get Token Offers: user={0}", UserSession.Username); }
        }
    }
}
