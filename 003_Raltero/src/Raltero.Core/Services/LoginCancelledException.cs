/*
 * Exception reported to login handlers when a provider login is cancelled. It carries
 * ProxyClientErrorCode.LoginCancelled and the message "Login Cancelled".
 */
using System;
using Raltero.Network;
using System.Runtime.Serialization;

namespace Raltero.Core.Services {
    [Serializable]
    public class LoginCancelledException : ProxyClientException {
        public LoginCancelledException() : base(ProxyClientErrorCode.LoginCancelled, "Login Cancelled") {
        }

        /// <summary>
        /// Serialization constructor, so the exception can be rebuilt from SerializationInfo by the
        /// base type.
        /// </summary>
        protected LoginCancelledException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
        }
    }
}
