namespace Raltero.Api
{
	/// <summary>
	/// Indicates whether the current launch is an install, an upgrade or a normal launch.
	/// </summary>
	public enum RalteroInstallState
	{
		Install = 0,
		Upgrade = 1,
		Normal = 2
	}
}
