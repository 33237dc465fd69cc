using Raltero.Utils;
using UnityEngine;

namespace Raltero.Api
{
	/// <summary>
	/// A boost purchase asset unbundling service.
	/// </summary>
	public interface IBoostPurchaseService
	{
		/// <summary>Returns whether boosts are purchasable given the current store.</summary>
		bool BoostPurchasingAvailable { get; }

		/// <summary>
		/// A boost purchase/confirmation helper service responsible for
		/// confirming the boost purchase and displaying success/error messages.
		/// <para/>
		/// Note: The purchase helper is required and exceptions will be thrown if one
		/// is not provided.
		/// </summary>
		IBoostPurchaseHelper PurchaseHelper { get; set; }

		/// <summary>
		/// Purchases the boost identified by productId.
		/// </summary>
		/// <param name="productId">Product identifier.</param>
		/// <param name="confirmTitle">Title of product confirmation.</param>
		/// <param name="confirmTexture">A texture to display during product confirmation.</param>
		/// <param name="clientHandler">Callback containing a boolean value reflecting whether the boost was purchased [true] or no [false].</param>
		void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, AsyncResultHandler<bool> clientHandler);
	}
}
