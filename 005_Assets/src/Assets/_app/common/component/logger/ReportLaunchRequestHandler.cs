/*
 * Reports an app-launch event without any user session, sending the app version and optional extra
 * pairs. The public constructor fixes the server method name, while the protected one lets a
 * derived handler send the same parameters under another method. A reply containing an ack field
 * counts as success.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report a 'launch' event to the server from this client (for
    /// the current user).
    /// </summary>
    class ReportLaunchRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportLaunchMethod = "notifyFirstLaunch";

        private const string AppVersionKey = "appVersion";
        private const string AckKey = "ack";

        #region Constructors

        public ReportLaunchRequestHandler(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler) 
           :this(RalteroReportLaunchMethod, appVersion, extraData, clientHandler)
        {
        }

        /// <summary>
        /// Uses the session-less base constructor, so GetProxyRequest takes its no-session branch
        /// with the context defaulting to None.
        /// </summary>
        protected ReportLaunchRequestHandler(string method, Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, 
            AsyncResultHandler clientHandler) : base(method, clientHandler)
        {
            if (extraData != null)
            {
                this.AddParameters(extraData);
            }
            // Set after the extra data with a direct assignment, so an appVersion entry in
            // extraData is replaced by this Version object.
            this.AddParameter(AppVersionKey, appVersion);
        }

        #endregion

        #region Private Properties

        private Version AppVersion
        {
            // Stored as a Version, so it must be read back with that type; a null default is
            // returned if nothing was stored.
            get { return GetParameter<Version>(AppVersionKey, null); }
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
            get { return string.Format("appVersion={0}", AppVersion); }
        }
    }
}
