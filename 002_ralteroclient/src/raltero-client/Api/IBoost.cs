namespace Raltero.Api
{
	/// <summary>
	/// A boost within the RALTERO system.
	/// </summary>
	public interface IBoost
	{
		/// <summary>
		/// Gets the product identifier required by the app store.
		/// </summary>
		/// <value>The product id.</value>
		string ProductId { get; }

		/// <summary>
		/// Gets the boost id required by RALTERO.
		/// </summary>
		/// <value>The boost id.</value>
		int Id { get; }

		/// <summary>
		/// The approximate equivalent purchase amount, as reported by the app store.
		/// </summary>
		float PurchaseAmount { get; }

		/// <summary>
		/// The boost description to be displayed on the purchase confirmation dialog.
		/// </summary>
		string Description { get; }
	}
}
