/// <summary>
/// Who may join a club.
/// </summary>
public enum ClubType
{
	public_club,
	invite_only
}
