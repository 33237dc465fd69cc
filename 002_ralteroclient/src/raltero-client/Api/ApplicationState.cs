namespace Raltero.Api
{
	/// <summary>
	/// The application's run state.
	/// </summary>
	public enum ApplicationState
	{
		Suspended = 0,
		Resumed = 1,
		Background = Suspended,
		Active = Resumed
	}
}
