using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the application's RALTERO configuration.
    /// </summary>
    class GetConfigurationRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetConfigurationMethod = "getConfiguration";

        private const string ConfigurationKey = "configuration";

        #region Constructors

        public GetConfigurationRequestHandler(AsyncResultHandler clientHandler)
            : base(RalteroGetConfigurationMethod, clientHandler)
        {
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            var configData = pcr.Result[ConfigurationKey] as Dictionary<string, object>;
            if (configData == null)
            {
                throw new System.ArgumentException(string.Format("Expecting response/result to contain field '{0}'",
                    ConfigurationKey));
            }
            return new AsyncCallResult(new RalteroConfiguration(configData));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return result.HasResult ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            get { return "Get RALTERO configuration"; }
        }
    }
}
