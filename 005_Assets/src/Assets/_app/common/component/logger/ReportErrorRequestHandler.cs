/*
 * Reports a client-side error. The message goes into the request parameters, and when an exception
 * is given, so do its full text and short type name; any extra pairs are merged in after that.
 * Success is judged by the ack field in the reply. The audit text reads the message and type back
 * out of the stored parameters.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report a client-side exception to the server.
    /// </summary>
    class ReportErrorRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportErrorMethod = "notifyError";

        private const string MessageKey = "errorMessage";
        private const string ExceptionKey = "exception";
        private const string ExceptionTypeKey = "exceptionType";

        private const string AckKey = "ack";

        #region Constructors

        public ReportErrorRequestHandler(IUserSession userSession, string message, Exception exception,
            IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportErrorMethod, clientHandler)
        {
            this.AddParameter(MessageKey, message);
            // With no exception, neither exception key is added, which is why the audit text falls
            // back to "(unspecified)" for the type.
            if (exception != null)
            {
                this.AddParameter(ExceptionKey, exception.ToString());
                // GetType().Name gives the short type name without its namespace, e.g.
                // "NullReferenceException".
                this.AddParameter(ExceptionTypeKey, exception.GetType().Name);
            }
            // Merged last without overwrite, so extra pairs cannot replace errorMessage, exception
            // or exceptionType; a null set is ignored.
            this.AddParameters(extraData);
        }

        #endregion

        #region Private Properties

        private string Message
        {
            get { return GetParameter<string>(MessageKey, null); }
        }

        private string ExceptionType
        {
            get { return GetParameter<string>(ExceptionTypeKey, null); }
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
            get
            {
                // A null message prints as empty text, e.g. "errorMessage=,type=(unspecified)".
                return string.Format("errorMessage={0},type={1}", Message, ExceptionType ?? "(unspecified)");
            }
        }
    }
}
