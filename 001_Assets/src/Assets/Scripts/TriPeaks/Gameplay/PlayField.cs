using UnityEngine;

public class PlayField
{
    public enum StockStaggerType
    {
        Default,
        PeekABoo,   // a mod for the "peek a boo" powerup
		SneakPeek,  // a mod for the "sneak peek" effect in 64
    }
    
	public int			totalRow;
	public int			totalColumn;
	
	public Vector3[,]	cardPositions;
	public Vector3[,]	cardSlots;
	public Vector3		stockPilePosition;
	public Vector3		wastePilePosition;
    public Vector3      wildPilePosition;
    public Vector3      holdCardPosition;  // between flip deck and pick/waste
    
    public Vector3      volcanoCardPosition;

    public float[]      stockStaggerX = new float[64];
    
	public PlayField(bool holdCard = false){
		// Top Left corner of the play field
		Vector3	topLeftPosition = new Vector3(-2.70675f, 1.305159f, 0.5f);

        SetStaggerType();
		GenerateFieldPositions(
			4, 21,
			topLeftPosition,
			new Vector3(-0.5f, -1f, 0f),
            holdCard
		);
	}
    
    public void GenerateFieldPositions(int row, int column, Vector3 topLeftPosition, Vector3 nonPlayFieldPileOffset, bool holdCard = false)
    {
		totalRow = row;
		totalColumn = column;
		
		cardPositions = new Vector3[totalRow, totalColumn];

		for (int r = 0; r < totalRow; r++)
		{
			for (int c = 0; c < totalColumn; c++)
			{
				// calculate x,y,z
				float	xPos = topLeftPosition.x + (c * 0.3f);
				float	yPos = topLeftPosition.y - (r * 0.5f);
				float	zPos = topLeftPosition.z - (r * 0.2f);
				
				cardPositions[r, c] = new Vector3(xPos, yPos, zPos);
			}
		}

        // assign the position of waste cards position to the bottom right off the play field
        wildPilePosition    = cardPositions[3, 20]  + nonPlayFieldPileOffset;
        wastePilePosition   = (!holdCard ? cardPositions[3, 12] : cardPositions[3, 9])  + nonPlayFieldPileOffset;
        stockPilePosition   = (!holdCard ? cardPositions[3, 9] : cardPositions[3, 6])   + nonPlayFieldPileOffset + new Vector3(0, 0, 0.1225f); // add the max stock length so that they won't overlap anything
        holdCardPosition    = cardPositions[3, 12]  + nonPlayFieldPileOffset;

        // new volcano biome
        volcanoCardPosition = cardPositions[3, 18]  + nonPlayFieldPileOffset;
    }
    
    public void SetStaggerType(StockStaggerType staggerType = StockStaggerType.Default)
    {
        switch(staggerType)
        {
            case StockStaggerType.Default:
                for (int i = 0; i < this.stockStaggerX.Length; ++i)
                {
                    this.stockStaggerX[i] = 0.1f;
                }
                break;

            case StockStaggerType.PeekABoo:
                for (int i = 0; i < this.stockStaggerX.Length; ++i)
                {
                    this.stockStaggerX[i] = 0.5f;
                }
                break;

            case StockStaggerType.SneakPeek:
                for (int i = 0; i < this.stockStaggerX.Length; ++i)
                {
                    this.stockStaggerX[i] = 0.1f; // length lower in vertical
                }
                this.stockStaggerX[0] = 0.5f;     // first card is higher
                break;

            default:
                for (int i = 0; i < this.stockStaggerX.Length; ++i)
                {
                    this.stockStaggerX[i] = 0.1f;
                }
                break;
        }
    }
}
