namespace Raltero.Api
{
	/// <summary>
	/// A representation of a timer to be displayed in a RALTERO announcement.
	/// </summary>
	public interface IRalteroTimer
	{
		/// <summary>
		/// The label object describing how the timer will be displayed.
		/// </summary>
		IRalteroLabel TimerLabel { get; }

		/// <summary>
		/// The number of seconds remaining with which to start the timer.
		/// </summary>
		long SecondsRemaining { get;}

		/// <summary>
		/// A flag indicating whether the timer will be shown.
		/// </summary>
		bool ShowTimer { get; }
	}
}
