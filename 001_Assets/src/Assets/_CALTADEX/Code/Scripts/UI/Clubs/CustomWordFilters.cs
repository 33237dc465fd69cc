// The bad-word sources each kind of player text is checked against (none named: all of them).
public static class CustomWordFilters
{
	public static string[] playerName = new string[0];
	public static string[] clubName = new string[0];
	public static string[] clubMotto = new string[0];
}
