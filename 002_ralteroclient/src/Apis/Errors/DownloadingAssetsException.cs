/*
 * Serializable exception for when a game's assets are still downloading. The parameterless
 * constructor supplies a default message saying the game should be available shortly.
 */
using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
    [Serializable]
    public class DownloadingAssetsException : Exception
    {
        public DownloadingAssetsException()
            : base("We are actively downloading assets for this game and it should be available shortly")
        {
        }

        public DownloadingAssetsException(string message)
            : base(message)
        {
        }

        public DownloadingAssetsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. GetObjectData adds nothing beyond the base, so only the
        /// base exception data round-trips.
        /// </summary>
        protected DownloadingAssetsException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData (info, context);
        }

    }
}
