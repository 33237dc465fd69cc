using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the user's promotion status (the promo tracker).
    /// </summary>
    class GetRalteroPromoStatusRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetPromoStatusMethod = "getPromoStatus";

        #region Constructors

        public GetRalteroPromoStatusRequestHandler(IUserSession userSession, AsyncResultHandler clientHandler)
            : base(userSession, RalteroGetPromoStatusMethod, clientHandler)
        {
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(new RalteroPromoTracker(pcr.Result));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("Promo tracker: {0}", result.GetResult<RalteroPromoTracker>().Title);
        }

        public override string AuditDescription
        {
            get { return string.Format("Get Promo Status: user={0}", UserSession.Username); }
        }
    }
}
