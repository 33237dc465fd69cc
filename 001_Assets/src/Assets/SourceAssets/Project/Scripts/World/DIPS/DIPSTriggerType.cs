/// <summary>
/// The game moments at which a DIPS campaign may show its popup.
/// </summary>
public enum DIPSTriggerType
{
	NONE,
	PAYMENT_SUCCESS,
	PAYMENT_CANCEL,
	WORLD_MAP_LOAD,
	ISLAND_MAP_LOAD,
	CLUB_MAIN,
	ON_SYNC_PLAYER,
	ON_LEVEL_COMPLETE,
	ON_LEVEL_LOST,
	AFTER_LEVEL,
	AFTER_RESULTS_WIN,
	AFTER_RESULTS_LOSE,
	DEEPLINK
}
