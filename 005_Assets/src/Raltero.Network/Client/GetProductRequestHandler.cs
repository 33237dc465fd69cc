using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request for one RALTERO product (a token bundle or a boost).
    /// </summary>
    class GetProductRequestHandler : ProxyRequestHandler
    {
        private const string RalteroGetProductMethod = "getProduct";

        private const string ProductIdKey = "product_id";
        private const string ProductKey = "product";
        private const string ProductTypeKey = "product_type";

        #region Constructors

        public GetProductRequestHandler(string productId, IUserSession userSession, AsyncResultHandler clientHandler)
            : base(userSession, RalteroGetProductMethod, clientHandler)
        {
            this.AddParameter(ProductIdKey, productId);
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            var product = pcr.Result[ProductKey] as Dictionary<string, object>;
            if (product == null)
            {
                throw new ArgumentException(string.Format("Expecting response/result to contain field '{0}'", ProductKey));
            }
            var productType = (RalteroProductType)Enum.Parse(typeof(RalteroProductType), (string)pcr.Result[ProductTypeKey], true);
            if (productType == RalteroProductType.Boost)
            {
                return new AsyncCallResult(new Boost(product));
            }
            return new AsyncCallResult(new Api.TokenBundle(product));
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("Product = {0}", result.GetResult<IRalteroProduct>().ProductId);
        }

        public override string AuditDescription
        {
            get { return string.Format("Get Product: productId={0}", GetParameter<string>(ProductIdKey, null)); }
        }
    }
}
