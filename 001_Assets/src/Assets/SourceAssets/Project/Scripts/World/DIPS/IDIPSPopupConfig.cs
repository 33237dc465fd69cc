/// <summary>
/// The configuration of a DIPS popup: finds the offer it holds for a product.
/// </summary>
public interface IDIPSPopupConfig
{
	IDIPSOfferItem GetOfferByProductId(string productId);
}
