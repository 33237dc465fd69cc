namespace Raltero.Api
{
	/// <summary>
	/// RALTERO Product object
	/// </summary>
	public interface IRalteroProduct
	{
		/// <summary>
		/// Gets product id.
		/// </summary>
		string ProductId { get; }

		/// <summary>
		/// Gets the price.
		/// </summary>
		float Price { get; }

		/// <summary>
		/// Gets description.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Gets boost warning message.
		/// </summary>
		string WarningCopy { get; }

		/// <summary>
		/// Gets RALTERO product type value.
		/// </summary>
		RalteroProductType ProductType { get; }

		/// <summary>
		/// Gets platform product object.
		/// </summary>
		IPlatformProduct PlatformProduct { get; set; }

        /// <summary>
        /// Gets purchased boost message.
        /// </summary>
        string PurchasedMessage { get; }

        /// <summary>
        /// Is this product purchaseable
        /// </summary>
        bool IsPurchaseable { get; }
    }
}
