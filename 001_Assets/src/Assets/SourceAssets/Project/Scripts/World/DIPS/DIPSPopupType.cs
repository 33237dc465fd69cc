/// <summary>
/// The kinds of popup a DIPS campaign shows.
/// </summary>
public enum DIPSPopupType
{
	ANNOUNCEMENT,
	THREE_OFFERS,
	GENERIC_DIALOG,
	DAILY_QUEST,
	DAILY_INTERSTITIAL,
	SOCIAL_INVITE,
	SWRVE_MAP_LOAD,
	CUSTOM_CODE
}
