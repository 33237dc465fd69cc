#if !SILVERLIGHT
using System.Runtime.Serialization;
#endif
using Exception = System.Exception;

namespace Raltero.Utils.Queue {
	/// <summary>
	/// The exception that is thrown when an operation is perform on a queue that has been closed
	/// </summary>
#if !SILVERLIGHT 
	[System.Serializable]
#endif 
	public sealed class QueueClosedException : Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="QueueClosedException"/> class.
		/// </summary>
		public QueueClosedException() : base("The queue is closed for insert/get operations") {}
		#region Non Silverlight Code
#if !SILVERLIGHT
		/// <summary>
		/// Initializes a new instance of the <see cref="QueueClosedException"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		QueueClosedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}
#endif
		#endregion
	}
}
