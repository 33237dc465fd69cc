namespace Raltero.Api
{
 /// <summary>
 /// An async message denotes a message that doesn't return a value.
 /// </summary>
 public interface IAsyncMessage {
	/// <summary>Runs the message Asynchronously.</summary>
	void Dispatch();
 }
}
