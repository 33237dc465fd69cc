namespace Raltero.Api
{
	/// <summary>
	/// Keys of RALTERO settings.
	/// </summary>
	public enum RalteroSetting
	{
		LastLogin = 0
	}
}
