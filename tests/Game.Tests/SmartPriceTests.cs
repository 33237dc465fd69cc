using Xunit;

namespace Game.Tests
{
    // Token prices as the store and the pre-game screen show them: two leading figures, rounded to whole K/M/B, abbreviated.
    public class SmartPriceTests
    {
        [Fact]
        public void APriceKeepsTwoLeadingFiguresIsRoundedToWholeThousandsOrMillionsAndIsShownInKMOrB()
        {
            Assert.Equal(57, SmartMoney.ConvertToSmartPrice(57));
            Assert.Equal(98000, SmartMoney.ConvertToSmartPrice(98765));
            Assert.Equal(1200, SmartMoney.ConvertToSmartPrice(1234, true));
            Assert.Equal(2_500_000, SmartMoney.ConvertToSmartPrice(2_567_890, true));
            Assert.Equal(25_000_000, SmartMoney.ConvertToSmartPrice(25_678_901, true));

            Assert.Equal("9999", SmartMoney.AbbreviatePrice(9999));
            Assert.Equal("13K", SmartMoney.AbbreviatePrice(12_500));
            Assert.Equal("25M", SmartMoney.AbbreviatePrice(25_000_000));
            Assert.Equal("12B", SmartMoney.AbbreviatePrice(12_000_000_000));
        }
    }
}
