/// <summary>
/// Where the club event cycle stands.
/// </summary>
public enum ClubEventStatus
{
	NO_EVENT,
	NEXT_EVENT_SCHEDULED,
	EVENT_ONGOING,
	EVENT_ENDS
}
