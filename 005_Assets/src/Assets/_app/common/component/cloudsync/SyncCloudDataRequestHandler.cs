/*
 * Sends a cloud-sync call for the session user with a key, a JSON payload and an action, and
 * returns the text the server sends back under the response-payload field. The constructor turns
 * the three inputs into request parameters. The base class then builds the request and calls
 * CreateResultHelper when a result arrives.
 */
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    class SyncCloudDataRequestHandler : ProxyRequestHandler
    {
        private const string GetSyncCloudDataMethod = "syncCloudData";

        private const string KeyKey = "key";
        private const string ActionKey = "action";
        private const string PayloadKey = "payload";
        private const string ResponsePayloadKey = "responsepayload";

        #region Constructors

        public SyncCloudDataRequestHandler(IUserSession userSession, string key, string jsonPayload, CloudSyncAction action,
            AsyncResultHandler clientHandler)
            : base(userSession, GetSyncCloudDataMethod, clientHandler)
        {
            this.AddParameter(KeyKey, key);
            this.AddParameter(PayloadKey, jsonPayload);
            // The action is sent as its enum member name, not its numeric value.
            this.AddParameter(ActionKey, action.ToString());
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            // A null value under the response-payload key becomes an empty string, so the result
            // holds a string rather than null.
            var result = (string)pcr.Result[ResponsePayloadKey] ?? string.Empty;
            return new AsyncCallResult(result);
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            return result.HasResult ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            get { return "Sync cloud data for user."; }
        }

    }
}
