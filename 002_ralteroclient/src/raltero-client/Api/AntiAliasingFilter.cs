namespace Raltero.Api
{
	/// <summary>
	/// Anti-aliasing sample counts.
	/// </summary>
	public enum AntiAliasingFilter
	{
		Disabled = 0,
		TwoTimes = 2,
		FourTimes = 4,
		EightTimes = 8,
		None = Disabled
	}
}
