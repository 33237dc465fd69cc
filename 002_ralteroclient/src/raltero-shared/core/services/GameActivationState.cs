namespace Raltero.Api
{
	/// <summary>
	/// The activation stage of the active game.
	/// </summary>
	public enum GameActivationState
	{
		Loading = 0,
		Loaded = 1,
		Starting = 2,
		Started = 3,
		Unloading = 4
	}
}
