public enum VIPTimerStates
{
	TIMER_RUNNING,
	TIMER_EXPIRED
}
