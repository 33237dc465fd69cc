/*
 * Serializable exception for a game under maintenance. The parameterless constructor supplies a
 * default message saying the game should be available shortly.
 */
using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
    [Serializable]
    public class GameMaintenanceException : Exception
    {
        public GameMaintenanceException()
            : base("This game is currently undergoing system maintenance and should be available shortly")
        {
        }

        public GameMaintenanceException(string message)
            : base(message)
        {
        }

        public GameMaintenanceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. GetObjectData adds nothing beyond the base, so only the
        /// base exception data round-trips.
        /// </summary>
        protected GameMaintenanceException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData (info, context);
        }
    }
}
