// A sequence that yields a number waits that many seconds.
public static class WaitTimer
{
	public static object Wait(float seconds)
	{
		return seconds;
	}
}

public static class YieldValues
{
	public static object WaitForSeconds(float seconds)
	{
		return seconds;
	}
}
