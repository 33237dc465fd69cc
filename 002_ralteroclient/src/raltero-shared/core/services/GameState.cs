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
		Enabled = 3
	}
}
