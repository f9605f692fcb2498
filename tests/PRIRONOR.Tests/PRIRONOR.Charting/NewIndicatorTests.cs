/*
 * Checks two chart indicators against hand-worked values: an elastic volume-weighted moving
 * average over candles, and a percentage trend that outputs separate long and short lines. Each
 * test builds its input with the Run helpers, sets one parameter through the indicator's ID
 * constant, and compares an output series within a 1e-9 tolerance.
 */
using PRIRONOR.Charting;
using Xunit;

namespace PRIRONOR.Tests.Charting
{
    public class NewIndicatorTests
    {
        [Fact]
        public void ElasticVwmaMovesByEachBarsShareOfTheWindowVolume()
        {
            var c = Run.Candles(new double[] { 10, 10, 10, 10, 100 }, new double[] { 12, 12, 12, 12, 100 },
                                new double[] { 11, 11, 11, 11, 200 }, new double[] { 13, 13, 13, 13, 100 });
            var s = Run.Calc(new Ind_EVWMA(), c, p => p[Ind_EVWMA.ID_Period].IntValue = 3);
            // seed 10; (100*10 + 100*12)/200; (200*11 + 200*11)/400; the 100 of bar 1 has left the window: (300*11 + 100*13)/400
            Assert.Equal(new[] { 10, 11, 11, 11.5 }, Run.Y(s[0]), new Tol(1e-9));
        }

        [Fact]
        public void PercentageTrendTrailsTheExtremeAndFlipsWhenCrossed()
        {
            var s = Run.Calc(new Ind_PercentageTrend(), Run.Closes(100, 110, 105, 98, 95, 100, 106),
                p => p[Ind_PercentageTrend.ID_Percent].FloatValue = 10);
            // long: 10% under the highest close (100, then 110); 98 < 99 turns it short at 98 * 1.1,
            // lowered to 95 * 1.1; 106 > 104.5 turns it long again at 106 * 0.9
            Assert.Equal(new[] { 90, 99, 99, 0, 0, 0, 95.4 }, Run.Y(s[1]), new Tol(1e-9));
            // Series 0 is the short line: it is non-zero only on bars where the trend is short,
            // the mirror image of the zeros in series 1.
            Assert.Equal(new[] { 0, 0, 0, 107.8, 104.5, 104.5, 0 }, Run.Y(s[0]), new Tol(1e-9));
        }
    }
}
