using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The table's geometry: the 4 x 21 card grid, and where the stock, waste, wild, hold and volcano piles lie below it.
    public class PlayFieldTests
    {
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " but was " + actual);
        }

        [Fact]
        public void TheGridStepsRightAndDown_ThePilesSitOnTheBottomRow_AndAHoldCardShiftsStockAndWasteLeft()
        {
            PlayField field = new PlayField();
            Assert.Equal(4, field.cardPositions.GetLength(0));
            Assert.Equal(21, field.cardPositions.GetLength(1));
            Vector3 topLeft = field.cardPositions[0, 0];
            Near(topLeft + new Vector3(0.3f * 20, -0.5f * 3, -0.2f * 3), field.cardPositions[3, 20]);

            Vector3 offset = new Vector3(-0.5f, -1f, 0f);
            Near(field.cardPositions[3, 12] + offset, field.wastePilePosition);
            Near(field.cardPositions[3, 9] + offset + new Vector3(0, 0, 0.1225f), field.stockPilePosition);
            Near(field.cardPositions[3, 20] + offset, field.wildPilePosition);
            Near(field.cardPositions[3, 18] + offset, field.volcanoCardPosition);

            // with a hold card, it takes the waste's place and stock and waste move three columns left
            PlayField held = new PlayField(true);
            Near(field.wastePilePosition, held.holdCardPosition);
            Near(field.wastePilePosition + new Vector3(-0.9f, 0, 0), held.wastePilePosition);
            Near(field.stockPilePosition + new Vector3(-0.9f, 0, 0), held.stockPilePosition);
            Near(field.wildPilePosition, held.wildPilePosition);

            // the stock's stagger: tight by default, wide for Peek a Boo, the top card alone raised for Sneak Peek
            Assert.All(field.stockStaggerX, x => Assert.Equal(0.1f, x));
            field.SetStaggerType(PlayField.StockStaggerType.PeekABoo);
            Assert.All(field.stockStaggerX, x => Assert.Equal(0.5f, x));
            field.SetStaggerType(PlayField.StockStaggerType.SneakPeek);
            Assert.Equal(0.5f, field.stockStaggerX[0]);
            Assert.All(field.stockStaggerX.Skip(1), x => Assert.Equal(0.1f, x));
        }
    }
}
