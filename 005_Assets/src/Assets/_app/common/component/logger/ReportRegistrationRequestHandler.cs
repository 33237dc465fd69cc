/*
 * Reports a registration key for the session user under the notifyRegister method. The key is the
 * only parameter, and the private property reads it back for the audit text. A reply containing an
 * ack field is taken as success and anything else as failure.
 */
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report a client registration event to the server.
    /// </summary>
    class ReportRegistrationRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportRegistrationMethod = "notifyRegister";

        private const string RegKey = "regKey";
        private const string AckKey = "ack";

        #region Constructors

        public ReportRegistrationRequestHandler(IUserSession userSession, string registrationKey, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportRegistrationMethod, clientHandler)
        {
            // A null registration key is stored as null and prints as empty text in the audit
            // description.
            this.AddParameter(RegKey, registrationKey);
        }

        #endregion

        #region Private Properties

        private string RegistrationKey
        {
            get { return GetParameter<string>(RegKey, null); }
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
            get { return string.Format("regKey={0}", RegistrationKey); }
        }
    }
}
