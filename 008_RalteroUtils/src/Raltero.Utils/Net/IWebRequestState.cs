using System;

namespace Raltero.Utils.Net
{
    /// <summary>
    /// Represents an operation to request data from an address
    /// </summary>
    public interface IWebRequestState
    {
        /// <summary>
        /// Configures the request operation
        /// </summary>
        void Init(string url, IDataReceiver dataReceiver, long bufferSize);

        /// <summary>
        /// Configures the request operation.
        /// </summary>
        void Init(string url, IDataReceiver dataReceiver);

        /// <summary>
        /// Configures the request operation.
        /// </summary>
        void Init(string url, IDataReceiver dataReceiver, DateTime ifModifiedSince);

        /// <summary>
        /// Starts the request operation.
        /// </summary>
        void Start();

        /// <summary>
        /// Cancels the active request operation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Pauses/unpauses the active request operation
        /// </summary>
        void Pause(bool pause);

        Uri Uri { get; }

        /// <summary>
        /// Number of bytes read off the stream.
        /// </summary>
        ulong BytesRead { get; }

        long TotalBytes { get; }

        float PercentComplete { get; }

        float DataRate { get; }
    }
}
