using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the RALTERO news feed.
    /// </summary>
    class GetRalteroNewsfeedRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetNewsfeedMethod = "getNewsfeed";

        private const string NewsfeedKey = "newsfeed";

        #region Constructors

        public GetRalteroNewsfeedRequestHandler(IUserSession userSession, AsyncResultHandler clientHandler)
            : base(userSession, RalteroGetNewsfeedMethod, clientHandler)
        {
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(new RalteroNewsfeed(pcr.Result[NewsfeedKey] as IList<object>));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("News feed items = {0}", result.GetResult<RalteroNewsfeed>().Count);
        }

        public override string AuditDescription
        {
            get { return "Get RALTERO news feed"; }
        }
    }
}
