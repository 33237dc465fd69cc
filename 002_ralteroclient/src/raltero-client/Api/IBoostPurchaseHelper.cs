using Raltero.Utils;
using UnityEngine;

namespace Raltero.Api
{
	/// <summary>
	/// Helper to display boost purchase confirmation, success, and error messages.
	/// </summary>
	public interface IBoostPurchaseHelper
	{
		/// <summary>
		/// Shows the boost purchase confirmation.
		/// </summary>
		/// <param name="title">Title to be displayed on the confirmation dialog.</param>
		/// <param name="product">Boost product object containing properties to be displayed.</param>
		/// <param name="texture">Boost graphic to be displayed on the confirmation dialog.</param>
		/// <param name="clientHandler">Callback containing user choice of Purchase or Cancel.</param>
		void ShowConfirmation(string title, IRalteroProduct product, Texture2D texture, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);

		/// <summary>
		/// Shows the boost purchase success.
		/// </summary>
		/// <param name="title">Title to be displayed on the purchase success dialog.</param>
		/// <param name="product">Boost product object containing properties to be displayed.</param>
		/// <param name="clientHandler">Callback containing user choice of Dismiss.</param>
		void ShowSuccess(string title, IRalteroProduct product, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);

		/// <summary>
		/// Shows the boost purchase error.
		/// </summary>
		/// <param name="title">Title to be displayed on the purchase error dialog.</param>
		/// <param name="product">Boost product object containing properties to be displayed.</param>
		/// <param name="exception">Exception object that reflects reason for failure.</param>
		/// <param name="clientHandler">Callback containing user choice of Dismiss.</param>
		void ShowError(string title, IRalteroProduct product, System.Exception exception, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);

	}
}
