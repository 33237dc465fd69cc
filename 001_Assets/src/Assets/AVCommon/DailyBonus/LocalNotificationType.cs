/// <summary>
/// The local notifications the game schedules.
/// </summary>
public enum LocalNotificationType
{
	DAILY_BONUS,
	FREE_COINS
}
