using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
	/// Standard dialogue view lifecycle representation.
	/// </summary>
	public interface IRalteroDialogueView
	{
		/// <summary>
		/// Occurs when the dialogue view is created.
		/// </summary>
		void OnCreate(Dictionary<string, object> createParams);

		/// <summary>
		/// Occurs when the dialogue view's position is set.
		/// </summary>
		void OnPosition();

		/// <summary>
		/// Occurs when dialogue view is closed.
		/// </summary>
		void OnClose();

		/// <summary>
		/// Occurs when dialogue view is destroyed.
		/// </summary>
		void OnDestroy();
	}
}
