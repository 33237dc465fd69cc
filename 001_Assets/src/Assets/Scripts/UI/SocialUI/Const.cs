/// <summary>
/// Fixed values of the social panels.
/// </summary>
public static class Const
{
	// the invite cooldown while SocialUI.speedUp is on (for testing)
	public const double D_InviteMinDelayOverrideInMinutes = 1;
}
