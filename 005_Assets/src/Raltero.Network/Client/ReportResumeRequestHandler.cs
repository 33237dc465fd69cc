using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report a resume event to the server (i.e. the client application has resumed after being suspended).
    /// This can also be used to report the 'resume' event on initial launch of the client app (i.e. when the user launches the
    /// game).
    /// </summary>
    class ReportResumeRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportResumeMethod = "notifyResume";

        private const string ReasonKey = "reason";
        private const string AckKey = "ack";

        #region Constructors

        public ReportResumeRequestHandler(IUserSession userSession, string reason, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportResumeMethod, clientHandler)
        {
            AddParameter(ReasonKey, reason);
        }

        #endregion

        #region Private Properties

        private string Reason
        {
            get { return GetParameter<string>(ReasonKey, null); }
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return pcr.Result.ContainsKey(AckKey) ? AsyncCallResult.True : AsyncCallResult.False;
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            return result.GetResult<bool>() ? "Succeeded" : "Failed";   
        }

        public override string AuditDescription
        {
            get { return string.Format("reason={0}", Reason); }
        }
    }
}
