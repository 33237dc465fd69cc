namespace Raltero.Api
{
	/// <summary>
	/// A representation of a label shown in the RALTERO announcement.
	/// </summary>
	public interface IRalteroLabel
	{
		/// <summary>
		/// The text of the label.
		/// </summary>
		string Text { get; }

		/// <summary>
		/// The color of the text.
		/// </summary>
		string Color { get; }
	}
}
