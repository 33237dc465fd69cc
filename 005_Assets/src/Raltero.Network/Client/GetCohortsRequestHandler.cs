using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the audience cohorts a user belongs to.
    /// Returns the cohorts by name.
    /// </summary>
    class GetCohortsRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetCohortsMethod = "getCohorts";

        private const string UsernameKey = "username";
        private const string CohortsKey = "cohorts";

        #region Constructors

        public GetCohortsRequestHandler(string userName, AsyncResultHandler clientHandler)
            : base(RalteroGetCohortsMethod, clientHandler)
        {
            this.AddParameter(UsernameKey, userName);
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            var cohorts = pcr.Result[CohortsKey] as Dictionary<string, object>;
            if (cohorts == null)
            {
                throw new System.ArgumentException(string.Format("Expecting response/result to contain field '{0}'",
                    CohortsKey));
            }
            return new AsyncCallResult(cohorts);
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("Cohorts = {0}", result.GetResult<Dictionary<string, object>>().Count);
        }

        public override string AuditDescription
        {
            get { return string.Format("Get Cohorts: user={0}", GetParameter<string>(UsernameKey, null)); }
        }
    }
}
