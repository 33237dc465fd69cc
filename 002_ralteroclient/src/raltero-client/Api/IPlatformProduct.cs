namespace Raltero.Api
{
	/// <summary>
	/// Platform Product object.
	/// </summary>
	public interface IPlatformProduct
	{
		/// <summary>
		/// Gets the product id.
		/// </summary>
		string ProductId { get; }

		/// <summary>
		/// Gets the title.
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Gets the price.
		/// </summary>
		float Price { get; }

		/// <summary>
		/// Gets the currency code.
		/// </summary>
		string CurrencyCode { get; }

		/// <summary>
		/// Gets the currency symbol.
		/// </summary>
		string CurrencySymbol { get; }
	}
}
