namespace Raltero.Api
{
	/// <summary>
	/// RALTERO's rating API.
	/// </summary>
	public interface IRalteroRatingService
	{
	    string CancelText { get; set; }

	    string Message { get; set; }
        string MessageTitle { get; set; }

	    /// <summary>
		/// Gets or sets the name of the prefab.
		/// </summary>
		/// <value>The name of the prefab.</value>
		string PrefabName { get; set; }

        string RateText { get; set; }
        string RateLaterText { get; set; }

		/// <summary>
		/// Gets the rate after days no thanks.
		/// </summary>
		/// <value>The rate after days no thanks.</value>
		long RateAfterDaysNoThanks { get; set; }
		long RateAfterDaysRemind { get; set; }

		/// <summary>
		/// Gets the rate after logins.
		/// </summary>
		/// <value>The rate after logins.</value>
		long RateAfterLogins { get; set; }
        bool useMinutesToRepresentDays { get; set; }

		string getDatesForNextAlertAsString();

		/// <summary>
		/// Initialize the specified rateAfterLogins, rateAfterDaysNoThanks and rateAfterDaysRemind.
		/// </summary>
		/// <param name="rateAfterDaysRemind">Rate after days remind.</param>
		/// <param name="rateAfterLogins">Rate after logins.</param>
		/// <param name="rateAfterDaysNoThanks">Rate after days no thanks.</param>
		void initialize(int rateAfterDaysRemind, int rateAfterLogins, int rateAfterDaysNoThanks);

		/// <summary>
		/// Shows the plain rating alert.
		/// </summary>
		void ShowRatingAlert(string prefab);

		/// <summary>
		/// Shows the rating dialog if user have played enough, usually called from Awake.
		/// </summary>
		/// <returns> True if the alertView is shown, false otherwise</returns>
		bool ShowRatingDialogIfConditionsHaveBeenMet(string prefab);
	}
}
