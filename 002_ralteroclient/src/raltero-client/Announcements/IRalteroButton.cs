using System;
using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
	/// A representation of an action button.
	/// </summary>
	public interface IRalteroButton
	{
		/// <summary>
		/// The label of the button to be presented to the user.
		/// </summary>
		IRalteroLabel Label { get; }

		/// <summary>
		/// The action to be invoked when the user presses the button.
		/// </summary>
		string Action { get; }

		/// <summary>
		/// Parameters to be passed to the action invoked when the button is pressed.
		/// </summary>
		Dictionary<string, object> Params { get; }
	}
}
