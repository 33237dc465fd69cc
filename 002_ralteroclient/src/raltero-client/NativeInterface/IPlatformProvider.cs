namespace Raltero.Api
{
	public interface IPlatformProvider : INativeInterface
	{
		/// <summary>
		/// Starts the device activity indicator.
		/// </summary>
		void StartActivity();

		/// <summary>
		/// Returns true if the device provides an activity indicator like "spinner man".
		/// </summary>
		bool HasActivityIndicator { get; }

		string GuestModeSeed { get; set; }
	}
}
