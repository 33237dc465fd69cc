using System;
using System.Runtime.Serialization;

namespace Raltero.Network
{
    /// <summary>
    /// Represents an exception that is raised by the ProxyClient class for a particular callback request.
    /// </summary>
    [Serializable]
    public class SocialLinkNotFoundException : ProxyClientException
    {
        public SocialLinkNotFoundException()
        {
        }

        public SocialLinkNotFoundException(int errorCode, string message)
            : base(errorCode, message, null)
        {
        }

        protected SocialLinkNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
