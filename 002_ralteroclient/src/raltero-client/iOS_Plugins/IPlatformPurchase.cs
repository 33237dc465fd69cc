using Raltero.Utils.Json;

namespace Raltero.Api
{
	/// <summary>
	/// Platform purchase model.
	/// </summary>
	public interface IPlatformPurchase : IJsonSerialization
	{
		/// <summary>
		/// Gets the product id of the purchased item.
		/// </summary>
		/// <value>The product id.</value>
		string ProductId { get; }

		/// <summary>
		/// Gets the transaction id of the purchased item.
		/// </summary>
		/// <value>The transaction id.</value>
		string TransactionId { get; }

	}
}
