using System;
using System.Runtime.Serialization;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Exception that occurs when a queue is empty and cannot remove an item, or if the 
    /// queue is closed.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public sealed class QueueEmptyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueueEmptyException"/> class.
        /// </summary>
        public QueueEmptyException()
            : base("The queue is empty")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueEmptyException"/> class.
        /// </summary>
        /// <param name="message">The message describing the exception.</param>
        public QueueEmptyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueEmptyException"/> class.
        /// </summary>
        /// <param name="message">The message describing the exception.</param>
        /// <param name="innerException">The detailed exception</param>
        public QueueEmptyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private QueueEmptyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
