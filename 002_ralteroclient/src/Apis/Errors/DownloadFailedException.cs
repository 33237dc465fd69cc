/*
 * Serializable exception for failed asset downloads. The parameterless constructor supplies a
 * default message that points the user to the network connection.
 */
using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
    [Serializable]
    public class DownloadFailedException : Exception
    {
        public DownloadFailedException()
            : base("Downloading of required game assets failed. Please check your network connection")
        {
        }

        public DownloadFailedException(string message)
            : base(message)
        {
        }

        public DownloadFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. GetObjectData adds nothing beyond the base, so only the
        /// base exception data round-trips.
        /// </summary>
        protected DownloadFailedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData (info, context);
        }

    }
}
