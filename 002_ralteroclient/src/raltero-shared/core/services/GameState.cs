/*
 * Game availability held as seven values, 0 to 6, under 22 names. Aliases chain, so Unavailable =
 * NotInstalled = Unknown = 4, and default(GameState) is 0, which is both Disabled and None.
 */
namespace Raltero.Api
{
	/// <summary>
	/// The availability state of a game.
	/// </summary>
	public enum GameState
	{
		Disabled = 0,
		Downloading = 1,
		DownloadFailed = 2,
		Enabled = 3,
		Unknown = 4,
		Latest = 5,
		ConnectedToInternet = 6,
		NotStarted = Unknown,
		NotInstalled = Unknown,
		Idle = Unknown,
		Unavailable = NotInstalled,
		None = Disabled,
		DependencyNotMet = DownloadFailed,
		Error = DownloadFailed,
		FailedNetwork = DownloadFailed,
		DownloadingAssets = Downloading,
		Downloaded = Enabled,
		Ready = Enabled,
		PlayGame = Enabled,
		FilesReady = Enabled,
		Installed = Enabled,
		Cached = Enabled
	}
}
