using com.prideren.omne.om;
using com.prideren.rapi;
using Xunit;

namespace PRIRONOR.Tests.RApi
{
    public class QuoteInfoTests
    {
        // A best ask and a market depth ask are read from their own fields; the price is scaled
        // by FtoqPrice and a side without a price reads as NaN.
        [Theory]
        [InlineData(false, FieldIds.MNM_ASK_PRICE, FieldIds.MNM_ASK_SIZE)]
        [InlineData(true, FieldIds.MNM_MARKET_DEPTH_ASK_PRICE, FieldIds.MNM_MARKET_DEPTH_ASK_SIZE)]
        public void AskIsReadFromItsOwnFieldsAndScaled(bool bQuote, int iPriceFld, int iSizeFld)
        {
            OMNM oNm = new OMNM();
            oNm.OMaddData(FieldIds.MNM_EXCHANGE, "CME");
            oNm.OMaddData(FieldIds.MNM_SYMBOL, "ESZ6");
            oNm.OMaddData(iPriceFld, "1234");
            oNm.OMaddData(iSizeFld, "7");
            oNm.OMaddData(FieldIds.MNM_SECONDS_SINCE_BOE, "1700000000");
            PriceRefData oPrd = new PriceRefData("CME", "ESZ6");
            oPrd.PRO_dFtoqPrice = 0.25;

            OMNM oRead = new OMNM(oNm.OMwriteMsg());
            Assert.True(AskInfo.isMatch(oRead, bQuote));
            Assert.False(AskInfo.isMatch(oRead, !bQuote));
            AskInfo oAsk = new AskInfo(oRead, oPrd, bQuote);

            Assert.Equal("CME", oAsk.Exchange);
            Assert.Equal("ESZ6", oAsk.Symbol);
            Assert.Equal(308.5, oAsk.Price);
            Assert.Equal(7, oAsk.Size);
            Assert.Equal(1700000000, oAsk.Ssboe);
            Assert.True(double.IsNaN(new BidInfo(oRead, oPrd, bQuote).Price));
        }
    }
}
