/// <summary>
/// An offer a DIPS campaign can present (a special offer group, an announcement).
/// </summary>
public interface IDIPSOfferItem
{
	string GetOfferId();
}
