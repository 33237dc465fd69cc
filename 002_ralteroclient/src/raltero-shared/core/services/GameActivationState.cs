/*
 * Game activation stages stored as seven values, 0 to 6. The other names are aliases, some of them
 * chained, such as AVAILABLE = GameActive = Started = 3. SceneAdded is 6, numerically above
 * Unloaded at 5.
 */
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
		Unloading = 4,
		Unloaded = 5,
		SceneAdded = 6,
		NotLoaded = Unloaded,
		Deactivated = Unloaded,
		Activating = Started,
		Activated = Started,
		Closing = Unloading,
		RalteroInitialized = SceneAdded,
		GameLoading = Loading,
		GameActiveUntransitioned = Loaded,
		GameTransitioning = Starting,
		GameActive = Started,
		GameInactive = Unloaded,
		AFTER_CONTAINER_LOAD = GameTransitioning,
		AVAILABLE = GameActive
	}
}
