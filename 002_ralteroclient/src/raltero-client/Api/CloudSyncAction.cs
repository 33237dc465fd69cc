namespace Raltero.Api
{
	/// <summary>
	/// The direction of a cloud data synchronization.
	/// </summary>
	public enum CloudSyncAction
	{
		GET = 0,
		PUT = 1
	}
}
