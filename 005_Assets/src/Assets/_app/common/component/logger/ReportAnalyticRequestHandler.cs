/*
 * Reports one analytic event by copying the caller's key/value pairs straight into the request
 * parameters. A class/type/verb label is built from those pairs for the audit text. A reply that
 * carries an ack field counts as success, and that boolean drives the per-result audit line.
 */
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report an analytic event to the server.
    /// </summary>
    public class ReportAnalyticRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportAnalyticMethod = "reportAnalyticEvent";

        private const string AnalyticNameKey = "analytic";
        private const string AckKey = "ack";

        #region Constructors

        public ReportAnalyticRequestHandler(IUserSession userSession, IEnumerable<KeyValuePair<string, object>> analyticData, 
            AsyncResultHandler clientHandler) : base(userSession, RalteroReportAnalyticMethod, clientHandler)
        {
            this.AddParameters(analyticData);
            // A missing entry falls back to its own key name, so data with class="menu" and
            // type="tap" but no verb gives "menu/tap/verb". A non-string value under any of these
            // keys makes the cast in GetParameter throw.
            this.AnalyticName = string.Format("{0}/{1}/{2}", 
                GetParameter<string>("class","class"), 
                GetParameter<string>("type", "type"), 
                GetParameter<string>("verb", "verb"));

        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Computed once in the constructor, so parameters added later do not change the label.
        /// </summary>
        private string AnalyticName { get; set; }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return pcr.Result.ContainsKey(AckKey) ? AsyncCallResult.True : AsyncCallResult.False;
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            // Reads the boolean stored by CreateResultHelper, e.g. "menu/tap/verb Succeeded".
            return string.Format("{0} {1}", AnalyticName, result.GetResult<bool>() ? "Succeeded" : "Failed");
        }

        public override string AuditDescription
        {
            get { return string.Format("analytic={0}", AnalyticName); }
        }
    }
}
