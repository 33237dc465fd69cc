namespace Raltero.Api
{
	/// <summary>
	/// A factory for providing prefab names to instantiate for announcement content.
	/// </summary>
	public interface IRalteroAnnouncementPrefabFactory
	{
		/// <summary>
		/// The prefab for a standard announcement.
		/// </summary>
		string Standard { get; }

		/// <summary>
		/// The prefab for the Pick Your Promotion game.
		/// </summary>
		string PickYourPromotion { get; }
	}
}
