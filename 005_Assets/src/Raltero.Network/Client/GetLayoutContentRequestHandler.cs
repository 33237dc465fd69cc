using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for the layout content of a given type.
    /// Returns the content as the server sends it.
    /// </summary>
    class GetLayoutContentRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetLayoutContentMethod = "getLayoutContent";

        private const string TypeKey = "type";
        private const string ContentKey = "content";

        #region Constructors

        public GetLayoutContentRequestHandler(string type, AsyncResultHandler clientHandler)
            : base(RalteroGetLayoutContentMethod, clientHandler)
        {
            this.AddParameter(TypeKey, type);
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return new AsyncCallResult(pcr.Result[ContentKey]);
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return result.HasResult ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            get { return string.Format("Get Layout Content: type={0}", GetParameter<string>(TypeKey, null)); }
        }
    }
}
