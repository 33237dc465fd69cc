namespace Raltero.Api
{
	/// <summary>
	/// A representation of a RALTERO announcement.
	/// </summary>
	public interface IRalteroAnnouncement
	{
		/// <summary>
		/// The web URL associated with the announcement.
		/// </summary>
		string ViewUrl { get; }

		/// <summary>
		/// The campaign associated with the announcement.
		/// </summary>
		string Campaign { get; }

		/// <summary>
		/// An object describing the style and content of the primary header label.
		/// </summary>
		IRalteroLabel Header { get; }

		/// <summary>
		/// An object describing the style and content of the secondary header label.
		/// </summary>
		IRalteroLabel SecondaryHeader { get; }

		/// <summary>
		/// An object describing the style and content of the subheader label.
		/// </summary>
		IRalteroLabel Subheader { get; }

		/// <summary>
		/// An object describing the style and content of the secondary subheader label.
		/// </summary>
		IRalteroLabel SecondarySubheader { get; }

		/// <summary>
		/// An object representing the timer to be shown in the dialog.
		/// </summary>
		IRalteroTimer RalteroTimer { get; }

		/// <summary>
		/// The image associated with the announcement.
		/// </summary>
		string ImageUrl { get; }

		/// <summary>
		/// A flag indicating whether the dialog may be closed by the player.
		/// </summary>
		bool Closeable { get; }

		/// <summary>
		/// The panel prefab where the announcement content will be rendered.
		/// This should be the name of a resource relative to the Resources folder.
		/// If no prefab is given, the announcement's view URL will be launched in a webview.
		/// </summary>
		string PrefabName { get; }

		/// <summary>
		/// A button to be shown, if present.
		/// </summary>
		IRalteroButton PrimaryButton { get; }

		/// <summary>
		/// A second button to be shown, if present.
		/// </summary>
		IRalteroButton SecondaryButton { get; }

		/// <summary>
		/// The color of the background of all labels in this announcement.
		/// </summary>
		string BackgroundColor { get; }
	}
}
