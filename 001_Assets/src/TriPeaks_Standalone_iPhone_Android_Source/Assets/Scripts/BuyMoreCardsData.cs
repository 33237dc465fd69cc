// the tiki cards dealt by the "buy more cards" purchases of one level
public class BuyMoreCardsData
{
	public int buyCount;
	public int tikiIndex;
	public int blackCount;
	public int redCount;
	public int goldenCount;
	public int blossomCount;
	public int volcanoCount;

	// the per-purchase tiki counts start again with each purchase
	public void Reset()
	{
		blackCount = 0;
		redCount = 0;
		goldenCount = 0;
		blossomCount = 0;
		volcanoCount = 0;
	}
}
