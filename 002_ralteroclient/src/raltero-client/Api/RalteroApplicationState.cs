namespace Raltero.Api
{
	/// <summary>
	/// The interaction state of the application.
	/// </summary>
	public enum RalteroApplicationState
	{
		Active = 0,
		Modal = 1
	}
}
