using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to have the server send a password reset to the user's email address.
    /// </summary>
    class ForgotPasswordRequestHandler : ProxyRequestHandler
    {
        private const string RalteroForgotPasswordMethod = "forgotPassword";

        private const string EmailKey = "email";
        private const string AckKey = "ack";

        #region Constructors

        public ForgotPasswordRequestHandler(string email, AsyncResultHandler clientHandler)
            : base(RalteroForgotPasswordMethod, clientHandler)
        {
            this.AddParameter(EmailKey, email);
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
            get { return string.Format("Forgot password: email={0}", GetParameter<string>(EmailKey, null)); }
        }
    }
}
