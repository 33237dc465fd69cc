namespace Raltero.Api
{
	/// <summary>
	/// The user's response to an app rating request.
	/// </summary>
	public enum AppRatingAction
	{
		MaybeLater = 0,
		NoThanks = 1,
		Rated = 2,
		RATED = Rated,
		NORATES = NoThanks,
		REMINDLATER = MaybeLater
	}
}
