using System;
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to report an 'install' event to the server from this client (for the current user).
    /// </summary>
    class ReportInstallRequestHandler : ReportLaunchRequestHandler
    {
        private const string RalteroReportInstallMethod = "notifyDownload";

        public ReportInstallRequestHandler(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
            : base(RalteroReportInstallMethod, appVersion, extraData, clientHandler)
        {
        }
    }
}
