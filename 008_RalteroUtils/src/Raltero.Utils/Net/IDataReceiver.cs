namespace Raltero.Utils.Net
{
    /// <summary>
    /// Callback mechanism for receiving notifications of blocks of received data.
    /// </summary>
    public interface IDataReceiver : IDownloadEvents
    {
        /// <summary>
        /// Callback for receiving a block of data
        /// </summary>
        /// <remarks>
        /// This method can be called multiple times as each block of data becomes available.  For zero-length
        /// buffers, this method may be called once with zero bytes to read.
        /// </remarks>
        /// <param name="data">A block of data</param>
        /// <param name="bytesToRead">Number of bytes to consider</param>
        void OnDataReceived(byte[] data, int bytesToRead);
    }
}
