using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using Xunit;

namespace PRIRONOR.Tests.Charting
{
    /// <summary>A chart window as the indicators see it.</summary>
    internal class FakeChartWindow : IChartWindow
    {
        public object TheWindow => this;
        public string ColorSetID { get; set; } = "DEFAULT";
        public Color ChartBackgroundColor => Color.Black;
        public Color ChartTextColor => Color.White;
    }

    /// <summary>Runs indicators the way the chart window does: one series per declared series type.</summary>
    internal static class Run
    {
        static Run() { MTColor.GetSettingsColor = (code, set) => Color.Gray; }

        /// <summary>Candles from (open, high, low, close, volume) rows, one a minute.</summary>
        public static List<ChartCandle> Candles(params double[][] rows)
        {
            var t0 = new DateTime(2024, 1, 2, 14, 30, 0, DateTimeKind.Utc);
            return rows.Select((r, i) => new ChartCandle
            {
                candlenum = i, Open = r[0], High = r[1], Low = r[2], Close = r[3], Volume = r.Length > 4 ? r[4] : 0,
                Timestamp = (t0.AddMinutes(i).Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond,
            }).ToList();
        }

        /// <summary>Candles whose open, high, low and close all equal each close.</summary>
        public static List<ChartCandle> Closes(params double[] closes) =>
            Candles(closes.Select(c => new[] { c, c, c, c, 100 }).ToArray());

        public static List<Series> Series(Indicator ind) => ind.SeriesTypeList.Select(t =>
            t == IndSeriesTypes.Band ? new HighLow() : t == IndSeriesTypes.Bar ? new Bar() : t == IndSeriesTypes.Area ? new Area()
            : t == IndSeriesTypes.Shape ? new Shape() : (Series)new FastLine()).ToList();

        /// <summary>Calculates ind over candles and gives its series; X is the candle number, or with interval 60000 the time in ms.</summary>
        public static List<Series> Calc(Indicator ind, List<ChartCandle> candles, Action<IndParamValueCollection> set = null, long interval = 1)
        {
            ind.Parent = new FakeChartWindow();
            set?.Invoke(ind.ParamValues);
            var series = Series(ind);
            ind.Recalculate(candles, interval, series, true);
            return series;
        }

        public static double[] Y(Series s) => Enumerable.Range(0, s.Count).Select(i => s.YValues[i]).ToArray();
    }

    internal class Tol : IEqualityComparer<double>
    {
        private readonly double eps;
        public Tol(double eps) { this.eps = eps; }
        public bool Equals(double a, double b) => Math.Abs(a - b) <= eps;
        public int GetHashCode(double d) => 0;
    }

    public class IndicatorTests
    {
        [Fact]
        public void SimpleAndExponentialAveragesFollowTheirFormulas()
        {
            var c = Run.Closes(10, 11, 12, 13, 14, 15);
            var sma = Run.Y(Run.Calc(new Ind_SMA(), c, p => p[Ind_SMA.ID_Period].IntValue = 3)[0]);
            // the window fills up first: 10, (10+11)/2, then (10+11+12)/3 ...
            Assert.Equal(new[] { 10, 10.5, 11, 12, 13, 14 }, sma);

            var ema = Run.Y(Run.Calc(new Ind_EMA(), c, p => p[Ind_EMA.ID_Period].FloatValue = 3)[0]);
            // k = 2/(3+1) = 0.5, seeded with the first close: 10, 10.5, 11.25, 12.125, 13.0625, 14.03125
            Assert.Equal(new[] { 10, 10.5, 11.25, 12.125, 13.0625, 14.03125 }, ema);
        }

        // the line style lists' styles 6-9 each plot in a dash pattern of their own
        [Fact]
        public void PlotsTakeTheListsFourCustomLineStyles()
        {
            var pens = new[] { 6, 7, 8, 9 }.Select(style => ((FastLine)Run.Calc(new Ind_SMA(), Run.Closes(1, 2),
                p => p[Ind_SMA.ID_ColorThick].Values[2].Int = style)[0]).LinePen.DrawingPen).ToList();
            Assert.All(pens, pen => Assert.Equal(System.Drawing.Drawing2D.DashStyle.Custom, pen.DashStyle));
            Assert.Equal(4, pens.Select(pen => string.Join(",", pen.DashPattern)).Distinct().Count());
        }

        [Fact]
        public void AverageTrueRangeCountsGapsFromThePreviousClose()
        {
            var c = Run.Candles(new double[] { 10, 11, 9, 10 }, new double[] { 10, 12, 10, 11 }, new double[] { 11, 15, 11, 14 },
                new double[] { 14, 14, 8, 9 }, new double[] { 20, 22, 19, 21 });
            var atr = Run.Y(Run.Calc(new Ind_AverageTrueRange(), c, p => { p[Ind_AverageTrueRange.ID_Period].IntValue = 3; p[Ind_AverageTrueRange.ID_UseEMA].IntValue = 0; })[0]);
            // true ranges 2, 2, 4, 6 and 13 (the gap up from 9 to a high of 22); simple average of 3
            Assert.Equal(new[] { 2, 2, 8 / 3.0, 4, 23 / 3.0 }, atr, new Tol(1e-9));
        }

        [Fact]
        public void AdxUsesWildersSmoothingOfTheDirectionalMoves()
        {
            var c = Run.Candles(new double[] { 10, 11, 9, 10 }, new double[] { 10, 12, 10, 11 }, new double[] { 11, 11, 8, 9 });
            var s = Run.Calc(new Ind_ADX(), c, p => { p[Ind_ADX.ID_Period].IntValue = 2; p[Ind_ADX.ID_ADXPeriod].IntValue = 2; p[Ind_ADX.ID_UseWilder].IntValue = 1; });
            // +DM 1 then 0, -DM 0 then 2, TR 2 then 3: +DI 50, 12.5; -DI 0, 50; DX 100, 60; ADX 50, 55
            Assert.Equal(new[] { 0, 50, 12.5 }, Run.Y(s[0]));
            Assert.Equal(new[] { 0, 0, 50.0 }, Run.Y(s[1]));
            Assert.Equal(new[] { 0, 50, 55.0 }, Run.Y(s[2]));
        }

        [Fact]
        public void InverseFisherRsiAndMoneyFlowReadTheTopOfAStraightRise()
        {
            var ift = Run.Y(Run.Calc(new Ind_InverseFisherTransformRSI(), Run.Closes(10, 11, 12, 11), p =>
            { p[Ind_InverseFisherTransformRSI.ID_Period].IntValue = 3; p[Ind_InverseFisherTransformRSI.ID_IFTPeriod].IntValue = 2; p[Ind_InverseFisherTransformRSI.ID_WildersEMA].IntValue = 0; })[0]);
            // the averages start at 0: no move reads RSI 50, gains alone 100, then up 0.375 / down 0.5 read 42.86;
            // rescaled (0, 5, 5, -0.714) and weighted 1, 2 over the last two: 0, 10/3, 5, 25/21, each through tanh
            Assert.Equal(new[] { 0, Math.Tanh(10 / 3.0), Math.Tanh(5), Math.Tanh(25 / 21.0) }, ift, new Tol(1e-9));

            var mfi = (HighLow)Run.Calc(new Ind_MFI(), Run.Closes(10, 11, 12), p => p[Ind_MFI.ID_Period].IntValue = 3)[0];
            // only positive money flow in the window: the index is at its top
            Assert.Equal(new[] { 100, 100, 100.0 }, Enumerable.Range(0, mfi.Count).Select(i => mfi.HighValues[i]));
        }

        [Fact]
        public void CutlerRsiAveragesGainsAndLossesOverThePeriod()
        {
            var s = Run.Calc(new Ind_RSI(), Run.Closes(10, 11, 12, 11, 13), p => { p[Ind_RSI.ID_Period].IntValue = 3; p[Ind_RSI.ID_RSIType].IntValue = 1; });
            // no moves yet reads 50, gains without losses 100; then gains 1,1,0 / losses 0,0,1 give RS 2 (66.7), gains 1,0,2 / losses 0,1,0 give RS 3 (75)
            Assert.Equal(new[] { 50, 100, 100, 200 / 3.0, 75 }, Run.Y(s[0]), new Tol(1e-9));
        }

        [Fact]
        public void MacdLegendShowsMainThenSignalAndTheSmaHistogramUsesThePlainAverage()
        {
            var c = Run.Closes(1, 2, 4, 8);
            var macd = new Ind_MACD { Parent = new FakeChartWindow(), ChartColors = new ChartColorsBase() };
            var ms = new List<Series> { new HighLow(), new Bar(), new FastLine(), new FastLine() };
            macd.Recalculate(c, 1, ms, true);
            // the header names slot 0 Main (series 3) and slot 1 Signal (series 2)
            Assert.Equal(ms[3].YValues[3], macd.ValueToShow[0]);
            Assert.Equal(ms[2].YValues[3], macd.ValueToShow[1]);
            Assert.NotEqual(macd.ValueToShow[0], macd.ValueToShow[1]);

            var hist = new Ind_MACDHistogram { Parent = new FakeChartWindow(), ChartColors = new ChartColorsBase() };
            hist.ParamValues[Ind_MACDHistogram.ID_MA1].IntValue = 2;
            hist.ParamValues[Ind_MACDHistogram.ID_MA2].IntValue = 3;
            hist.ParamValues[Ind_MACDHistogram.ID_Smooth].IntValue = 2;
            hist.ParamValues[Ind_MACDHistogram.ID_UseSMA].IntValue = (int)MAType.SMA;
            var hs = new List<Series> { new HighLow(), new Bar() };
            hist.Recalculate(c, 1, hs, true);
            // MACD of SMA(2) - SMA(3): 0, 0, 3 - 7/3, 6 - 14/3; the signal is their SMA(2): 0, 0, 1/3, 1
            Assert.Equal(new[] { 0, 0, 1 / 3.0, 1 / 3.0 }, Run.Y(hs[1]), new Tol(1e-9));
        }

        [Fact]
        public void NviStartsAgainFromItsFirstBarOnEveryFullRecalculation()
        {
            var c = Run.Candles(new double[] { 10, 10, 10, 10, 50 }, new double[] { 11, 11, 11, 11, 40 }, new double[] { 12, 12, 12, 12, 80 });
            var nvi = new Ind_NVI();
            // only bar 1 has less volume than the bar before: 1000 * 11 / 10
            Assert.Equal(new[] { 1000, 1100, 1100.0 }, Run.Y(Run.Calc(nvi, c)[0]), new Tol(1e-9));
            // recalculated (say after a settings change), the first bar is not compared with the last one
            Assert.Equal(new[] { 1000, 1100, 1100.0 }, Run.Y(Run.Calc(nvi, c)[0]), new Tol(1e-9));
        }

        [Fact]
        public void ConnorsRsiTakesItsStreakPartFromTheChangesOfTheStreak()
        {
            var s = Run.Calc(new Ind_ConnorsRSI(), Run.Closes(10, 11, 10, 11, 12, 12), p => { p[Ind_ConnorsRSI.ID_RSIPeriod].IntValue = 2; p[Ind_ConnorsRSI.ID_StreakPeriod].IntValue = 2; p[Ind_ConnorsRSI.ID_RankPeriod].IntValue = 1; });
            // streaks 1, 2, -1, 1, 2, 0 change by +1, -3, +2, +1, -2: Wilder's averages 0.53125 up, 1.1875 down give 340/11;
            // the closes' averages (starting at 0) 0.40625 up, 0.0625 down give 260/3; a one-bar rank reads 100
            Assert.Equal((100 + 260 / 3.0 + 340 / 11.0) / 3, Run.Y(s[0])[5], 9);
        }

        [Fact]
        public void DemarkRatioIndexDrawsTheChosenWeakAndStrongLevels()
        {
            foreach (var (option, low, high) in new[] { (2, 10, 90), (3, 20, 80), (6, 40, 60) })
            {
                var ind = new Ind_DemarkRatioIndex();
                Run.Calc(ind, Run.Closes(10, 11, 12, 11, 13), p => { p[Ind_DemarkRatioIndex.ID_Period].IntValue = 3; p[Ind_DemarkRatioIndex.ID_Levels].IntValue = option; });
                Assert.Equal(new double[] { low, 50, high }, ind.GetYAxisGrid(0, 0, out _));
            }
        }

        [Fact]
        public void HistoricalVwapWeighsEachQuoteByItsVolume()
        {
            var day = new DateTime(2024, 1, 2);
            var quotes = new[] { new HistQuote(100, day, 10, 10, 10, 10), new HistQuote(300, day.AddDays(1), 12, 12, 12, 12), new HistQuote(100, day.AddDays(2), 8, 8, 8, 8) };
            var c = Run.Closes(10, 12, 8);
            for (int i = 0; i < c.Count; i++) { var k = c[i]; k.FirstCandleTick = k.LastCandleTick = i; c[i] = k; }
            var ind = new Ind_VWAPHist { PassedHistQuotes = new Indicator.PassedHistQuotesClass(quotes, false) };
            var s = Run.Calc(ind, c, p => p[Ind_VWAPHist.ID_Period].IntValue = (int)VWAPPeriod.All);
            // (1000) / 100, (1000 + 3600) / 400, (4600 + 800) / 500
            Assert.Equal(new[] { 10, 11.5, 10.8 }, Run.Y(s[0]), new Tol(1e-9));
        }

        // closes 10, 12 and 14 on volumes 100, 300 and 100 (VWAP 10, 11.5, 12): each period below takes in the newest day
        [Fact]
        public void HistoricalVwapPeriodsTakeInTheNewestDay()
        {
            Series[] Calc(Indicator ind, VWAPPeriod period, params DateTime[] days)
            {
                var quotes = days.Select((d, i) => new HistQuote(i == 1 ? 300 : 100, d, 10 + 2 * i, 10 + 2 * i, 10 + 2 * i, 10 + 2 * i)).ToArray();
                var c = Run.Closes(quotes.Select(q => (double)q.Close).ToArray());
                for (int i = 0; i < c.Count; i++) { var k = c[i]; k.FirstCandleTick = k.LastCandleTick = i; c[i] = k; }
                ind.PassedHistQuotes = new Indicator.PassedHistQuotesClass(quotes, false);
                return Run.Calc(ind, c, p => p[Ind_VWAPHist.ID_Period].IntValue = (int)period).ToArray();
            }
            // an expiration period begun after January 2024's third Friday (the 19th) runs to February's
            Assert.Equal(new[] { 10, 11.5 }, Run.Y(Calc(new Ind_VWAPHist(), VWAPPeriod.OptExp, new DateTime(2024, 1, 22), new DateTime(2024, 1, 23))[0]), new Tol(1e-9));
            // and so does the VScore's: (close - VWAP) / deviation, 0 on the first day whose deviation is 0
            Assert.Equal(new[] { 0, 0.5 / Math.Sqrt(0.75), 2 / Math.Sqrt(1.6) }, Run.Y(Calc(new Ind_VScoreHist(), VWAPPeriod.OptExp, new DateTime(2024, 1, 22), new DateTime(2024, 1, 23), new DateTime(2024, 1, 24))[0]), new Tol(1e-9));
            // an anchored period (anchor 0001-01-01) runs to the last quote's day
            Assert.Equal(new[] { 10, 11.5, 12 }, Run.Y(Calc(new Ind_VWAPBandsHist(), VWAPPeriod.Anchored, new DateTime(2024, 1, 2), new DateTime(2024, 1, 3), new DateTime(2024, 1, 4))[1]), new Tol(1e-9));
            // a quote on the week-start day opens a week of its own
            var weekStart = Enumerable.Range(0, 7).Select(i => new DateTime(2024, 1, 8).AddDays(i)).First(d => d.DayOfWeek == Indicator.StartOfWeekFromSettings);
            Assert.Equal(new[] { 10, 12.0 }, Run.Y(Calc(new Ind_VWAPBandsHist(), VWAPPeriod.Weekly, weekStart.AddDays(-3), weekStart)[1]), new Tol(1e-9));
        }

        private class TdReboProbe : Ind_TDREBO
        {
            // the level for day 1 from day 0's range, on an upright or an inverted chart
            public double Level(int pivnum, bool inverted)
            {
                Inverted = IsOnMain = inverted;
                var days = new[] { new TimeOffset { DayHighSingle = 110, DayLowSingle = 100, DayOpenSingle = 104, DayCloseSingle = 108 },
                                   new TimeOffset { DayHighSingle = 206, DayLowSingle = 198, DayOpenSingle = 200, DayCloseSingle = 204 } };
                if (inverted) { days[0].Invert(); days[1].Invert(); }
                RecalcedOffsets = days;
                PreviousDay = 0;
                var line = new PivotLine();
                CalcPivot(ref line, pivnum, 1);
                return line.y;
            }
        }

        // open 200 and a range of 10: L1P 203.82, L2P 206.18, L1N 196.18, L2N 193.82; an inverted chart holds each level negated
        [Fact]
        public void TdReboLevelsOnAnInvertedChartAreTheUprightOnesNegated()
        {
            var probe = new TdReboProbe();
            Assert.Equal(new[] { 203.82, 206.18, 196.18, 193.82 }, Enumerable.Range(0, 4).Select(n => probe.Level(n, false)), new Tol(1e-9));
            Assert.Equal(new[] { -203.82, -206.18, -196.18, -193.82 }, Enumerable.Range(0, 4).Select(n => probe.Level(n, true)), new Tol(1e-9));
        }

        private class PivotProbe : Ind_MyPivots
        {
            public (double y, string label) Level(int id, float high, float low, float close)
            {
                RecalcedOffsets = new[] { new TimeOffset { DayHighSingle = high, DayLowSingle = low, DayCloseSingle = close } };
                PreviousDay = 0;
                var line = new PivotLine();
                CalcPivot(ref line, id, 0);
                return (line.y, line.label);
            }
        }

        [Theory]
        [InlineData(Ind_MyPivots.ID_P, 20, "P")]   // (24 + 16 + 20) / 3
        [InlineData(Ind_MyPivots.ID_R1, 24, "R1")] // 2P - L
        [InlineData(Ind_MyPivots.ID_S1, 16, "S1")] // 2P - H
        [InlineData(Ind_MyPivots.ID_R2, 28, "R2")] // P + (H - L)
        [InlineData(Ind_MyPivots.ID_S3, 4, "S3")]  // P - 2 (H - L)
        public void FloorPivotsComeFromThePreviousDay(int id, double expected, string label)
        {
            var (y, l) = new PivotProbe().Level(id, 24, 16, 20);
            Assert.Equal(expected, y, 9);
            Assert.Equal(label, l);
        }

        // each probe gives the pivot scale of an inverted chart over candles 0 and 1, every line shown adjusting it
        private static (double min, double max) InvertedScale(Indicator ind, Action set)
        {
            ind.Inverted = ind.IsOnMain = true;
            for (int i = 0; i < 14; i++) if (ind.ParamValues[40 + i] != null) ind.ParamValues[40 + i].IntValue = 1;
            set();
            double min = double.MaxValue, max = double.MinValue;
            ind.GetMinMaxY(null, ref min, ref max, 0, 2);
            return (min, max);
        }

        private class InvertedPivots : Ind_PivotPoints
        {
            // high 110, low 90, close 100, upright as the full recalculation leaves them: the lines shown, S2 .. R2, run 80 .. 120
            public (double, double) Scale() => InvertedScale(this, () =>
            {
                RecalcedOffsets = new[] { new TimeOffset { DayHighSingle = 110, DayLowSingle = 90, DayCloseSingle = 100, StartCandle = 0, EndCandle = 1 } };
                totalNumDays = 1;
                lines = new PivotLine[2, NumberOfPivotLines];
                Recalculate(Run.Closes(100, 100), 1, null, false);
            });
        }

        private class InvertedPivotsHist : Ind_PivotPointsHist
        {
            public (double, double) Scale() => InvertedScale(this, () =>
            {
                periods.Add(new HistPeriod());
                lines = new PivotLine[1, NumberOfPivotLines];
                for (int i = 0; i < NumberOfPivotLines; i++) lines[0, i] = new PivotLine { xLeft = -0.49, xRight = 1.49, y = 80 + i };
            });
        }

        private class InvertedTdRebo : Ind_TDREBO
        {
            // the levels of the probe above, from day 0's range and day 1's open
            public (double, double) Scale() => InvertedScale(this, () =>
            {
                var days = new[] { new TimeOffset { DayHighSingle = 110, DayLowSingle = 100, DayOpenSingle = 104, DayCloseSingle = 108 },
                                   new TimeOffset { DayHighSingle = 206, DayLowSingle = 198, DayOpenSingle = 200, DayCloseSingle = 204, StartCandle = 0, EndCandle = 1 } };
                days[0].Invert(); days[1].Invert();
                RecalcedOffsets = days;
                totalNumDays = 2;
                lines = new PivotLine[3, NumberOfPivotLines];
                Recalculate(Run.Closes(200, 200), 1, null, false);
            });
        }

        private class InvertedTdReboHist : Ind_TDREBOHist
        {
            public (double, double) Scale() => InvertedScale(this, () =>
            {
                periods.Add(new HistPeriod());
                lines = new PivotLine[1, NumberOfPivotLines];
                for (int i = 0; i < NumberOfPivotLines; i++) lines[0, i] = new PivotLine { xLeft = -0.49, xRight = 1.49, y = 80 + i };
            });
        }

        // an inverted chart holds negated prices: the pivot levels that adjust its scale stay negated, none is raised to zero
        [Fact]
        public void PivotScalesOnAnInvertedChartReachTheNegatedLevels()
        {
            Assert.Equal((-120.0, -80.0), new InvertedPivots().Scale());
            Assert.Equal((-86.0, -80.0), new InvertedPivotsHist().Scale()); // P, R1, R2, S1, S2 shown
            var (min, max) = new InvertedTdRebo().Scale();
            Assert.Equal(-206.18, min, 9);
            Assert.Equal(-193.82, max, 9);
            Assert.Equal((-83.0, -80.0), new InvertedTdReboHist().Scale());
        }

        [Fact]
        public void BollingerBandsAreTheAveragePlusAndMinusPopulationDeviations()
        {
            var s = Run.Calc(new Ind_BollingerBands(), Run.Closes(1, 2, 3), p => { p[Ind_BollingerBands.ID_Period].IntValue = 3; p[Ind_BollingerBands.ID_StDev].FloatValue = 2; p[Ind_BollingerBands.ID_UseEMA].IntValue = 0; });
            var band = (HighLow)s[0];
            double sd = Math.Sqrt(2 / 3.0);
            Assert.Equal(2, s[1].YValues[2], 9);
            Assert.Equal(2 + 2 * sd, band.HighValues[2], 9);
            Assert.Equal(2 - 2 * sd, band.LowValues[2], 9);
        }

        [Fact]
        public void StarcBandsAndCentreOfGravityUseTheWholeWindow()
        {
            var s = Run.Calc(new Ind_STARCBands(), Run.Closes(10, 12, 14), p => { p[Ind_STARCBands.ID_Period].IntValue = 2; p[Ind_STARCBands.ID_Width].FloatValue = 1; });
            // centre: the average of the last two closes; bands one average true range (0, 1, 2) either side
            Assert.Equal(new[] { 10, 11, 13.0 }, Run.Y(s[1]), new Tol(1e-9));
            Assert.Equal(new[] { 10, 12, 15.0 }, Enumerable.Range(0, s[0].Count).Select(i => ((HighLow)s[0]).HighValues[i]), new Tol(1e-9));

            var cog = Run.Y(Run.Calc(new Ind_CenterOfGravity(), Run.Closes(1, 2, 3, 4), p => p[Ind_CenterOfGravity.ID_Period].IntValue = 3)[0]);
            // -(3+1)/2 until the window fills; then the newest close weighs 1, the one before 2, the oldest 3:
            // -(3*1 + 2*2 + 1*3) / 6 and -(4*1 + 3*2 + 2*3) / 9
            Assert.Equal(new[] { -2, -2, -10 / 6.0, -16 / 9.0 }, cog, new Tol(1e-9));
        }

        [Fact]
        public void RateOfChangeComparesWithTheOldestCloseInTheWindow()
        {
            var s = Run.Calc(new Ind_ROC(), Run.Closes(10, 11, 12, 15), p => p[Ind_ROC.ID_Period].IntValue = 3);
            Assert.Equal(new[] { 0, 10, 20, 400 / 11.0 }, Run.Y(s[0]), new Tol(1e-9));
        }

        // the first close starts each line: a steady fall of 1 a bar reads -100 from the second bar on, a flat run reads 0,
        // and TRIX's signal starts at 0, not at the close
        [Fact]
        public void MomentumLinesStartFromTheFirstClose()
        {
            var falling = Run.Closes(12, 11, 10, 9);
            Assert.Equal(new[] { 0, -100, -100, -100.0 }, Run.Y(Run.Calc(new Ind_TSI(), falling)[0]), new Tol(1e-9));
            Assert.Equal(new[] { 0, -100, -100, -100.0 }, Run.Y(Run.Calc(new Ind_WeightedTSI(), falling)[0]), new Tol(1e-9));
            Assert.Equal(new[] { 0, 0, 0, 0.0 }, Run.Y(Run.Calc(new Ind_WeightedTSI(), Run.Closes(10, 10, 10, 10))[0]));
            Assert.Equal(new[] { 0, 0, 0, 0.0 }, Run.Y(Run.Calc(new Ind_TRIX(), Run.Closes(10, 10, 10, 10))[1]));
        }

        [Fact]
        public void ParabolicSarStaysAboveTheHighsOfBothPreviousBarsInADowntrend()
        {
            var c = Run.Candles(new double[] { 10, 10, 9, 9.5 }, new double[] { 9, 9, 8, 8.5 }, new double[] { 8, 8, 7, 7.5 });
            var sar = new Ind_ParabolicSAR();
            Run.Calc(sar, c, p => { p[Ind_ParabolicSAR.ID_Increment].FloatValue = 0.2; p[Ind_ParabolicSAR.ID_Maximum].FloatValue = 1; });
            // bar 0 turns the trend down at its high 10; on bar 2 the SAR (10 - 0.6 * 3 = 8.2) is lifted
            // past bar 1's high (9) to bar 0's high (10)
            Assert.Equal(10, sar.GetTraceValues(2, 0)[0].value, 9);
        }

        [Fact]
        public void NLineBreakTracesTheBoxUnderTheCursorAndKeepsTheFirstBox()
        {
            // box 0 is bar 0 (9 - 11); bar 1 closes above it and opens a rising box (11 - 12) that bars 2 and 3 extend
            var c = Run.Candles(new double[] { 10, 11, 9, 10 }, new double[] { 11, 12, 11, 12 },
                new double[] { 12, 12, 11.5, 11.5 }, new double[] { 11.5, 12, 11.5, 11.8 });
            var nlb = new Ind_NLineBreak();
            Run.Calc(nlb, c, p => p[100002].IntValue = 1);
            // at the last box's start and inside it: top, bottom, rising
            Assert.Equal(new[] { 12, 11, 1.0 }, nlb.GetTraceValues(1, 0).Select(t => t.value));
            Assert.Equal(new[] { 12, 11, 1.0 }, nlb.GetTraceValues(2, 0).Select(t => t.value));
            // the first box keeps its range, so the scale runs from 9 to 12
            double min = double.MaxValue, max = double.MinValue;
            nlb.GetMinMaxY(null, ref min, ref max, -1, 10);
            Assert.Equal(new[] { 9, 12.0 }, new[] { min, max });
        }

        [Fact]
        public void DetrendedOscillatorComparesWithTheAverageHalfAPeriodPlusOneBack()
        {
            var s = Run.Calc(new Ind_DetrendedOscillator(), Run.Closes(1, 2, 3, 4, 5, 6, 7), p => p[Ind_DetrendedOscillator.ID_Period].IntValue = 4);
            // 4-bar averages 1, 1.5, 2, 2.5, 3.5, 4.5, 5.5; each close less the average from 4/2+1 = 3 bars back (the oldest while fewer)
            Assert.Equal(new[] { 0, 1, 2, 3, 3.5, 4, 4.5 }, Run.Y(s[0]), new Tol(1e-9));
        }

        [Fact]
        public void EfficiencyRatioOfASteadyTrendIsOne()
        {
            var s = Run.Calc(new Ind_EfficiencyRatio(), Run.Closes(10, 11, 12, 13, 14, 13), p => p[Ind_EfficiencyRatio.ID_Period].IntValue = 3);
            // net move over the last 3 changes / their sum: 3/3 while rising, then |13 - 12| / 3
            Assert.Equal(new[] { 0, 1, 1, 1, 1, 1 / 3.0 }, Run.Y(s[0]), new Tol(1e-9));
        }

        [Fact]
        public void RegressionTrendlineFitsAStraightSeriesExactly()
        {
            var ind = new Ind_SingleRegressionChannel();
            Run.Calc(ind, Run.Closes(1, 2, 3, 4, 5), p => p[Ind_SingleRegressionChannel.ID_Period].IntValue = 5, 60000);
            // the line is fitted to the finished bars (1 to 4) and carried to the last one; with no residuals the channel has no width
            Assert.Equal(new[] { 5.0, 5.0, 5.0 }, ind.ValueToShow, new Tol(1e-9));
        }

        public class TwoParamSets { public IndParamValueCollection First; public IndParamValueCollection Second; public string After; }

        [Fact]
        public void ParameterValuesCompareTheirTextAndReadBackWithWhatFollows()
        {
            Assert.NotEqual(new ParVal(1) { StringValue = "AAPL" }, new ParVal(1) { StringValue = "MSFT" });
            Assert.Equal(new ParVal(1) { StringValue = "AAPL" }, new ParVal(1) { StringValue = "AAPL" });

            var sets = new TwoParamSets { First = new Ind_SMA().ParamValues, Second = new Ind_SMA().ParamValues, After = "end" };
            sets.First[Ind_SMA.ID_Period].IntValue = 7;
            sets.Second[Ind_SMA.ID_Period].IntValue = 9;
            var ser = new System.Xml.Serialization.XmlSerializer(typeof(TwoParamSets));
            var w = new System.IO.StringWriter();
            ser.Serialize(w, sets);
            var back = (TwoParamSets)ser.Deserialize(new System.IO.StringReader(w.ToString()));
            Assert.Equal(7, back.First[Ind_SMA.ID_Period].IntValue);
            Assert.Equal(9, back.Second?[Ind_SMA.ID_Period].IntValue);
            Assert.Equal("end", back.After);
        }

        [Fact]
        public void EngulfingIsFoundOnlyWhenTheBodyCoversThePreviousOne()
        {
            var cp = new CandlePatternsBase(new Ind_Patterns());
            // a falling run of bear candles (close 10 + ago, open one higher) ...
            for (int ago = 1; ago < 10; ago++) cp.SetAgo(ago, 11 + ago, 11.2 + ago, 9.8 + ago, 10 + ago);
            // ... ended by a bull candle whose body (10.5 - 12.5) covers the last bear body (11 - 12)
            cp.SetAgo(0, 10.5, 13, 10.4, 12.5);
            Assert.Equal(1, cp.Engulfing(0));
            cp.SetAgo(0, 11.2, 12, 11, 11.8);
            Assert.Equal(0, cp.Engulfing(0));
        }

        [Fact]
        public void CandlePatternsFireAfterTheirTrendWithTheirDirection()
        {
            // each bar as (open, close), index = bars ago; highs and lows at the body ends; an average range of 2;
            // Trend gives the newest bars, then the older ones from bar(from) to bar(9)
            CandlePatternsBase Bars(params double[][] oc)
            {
                var pb = new Ind_Patterns();
                pb.Ranges.Add(2.0);
                var cp = new CandlePatternsBase(pb);
                for (int a = 0; a < oc.Length; a++) cp.SetAgo(a, oc[a][0], Math.Max(oc[a][0], oc[a][1]), Math.Min(oc[a][0], oc[a][1]), oc[a][1]);
                return cp;
            }
            double[][] Trend(int from, Func<int, double[]> bar, params double[][] newest) =>
                newest.Concat(Enumerable.Range(from, 10 - from).Select(bar)).ToArray();

            // rising bull bars, a long bear bar, then a long bull bar from the same open: bullish separating lines
            Assert.Equal(1, Bars(Trend(2, a => new double[] { 19 - a, 20 - a }, new double[] { 20, 23 }, new double[] { 20, 17 })).SeparatingLines());
            // falling bear bars, then two like white bars after a gap down: bearish side-by-side white lines
            Assert.Equal(-1, Bars(Trend(2, a => new double[] { 11 + a, 10 + a }, new double[] { 10, 11 }, new double[] { 10, 11 })).SideBySideWhiteLines());
            // a white bar between two black bars that close at the same price
            Assert.True(Bars(Trend(2, a => new double[] { 11 + a, 10 + a }, new double[] { 15, 12 }, new double[] { 12.5, 14 })).StickSandwich());
            // a long black bar, then a white bar opening below its low and closing just above its close
            Assert.True(Bars(Trend(2, a => new double[] { 11 + a, 10 + a }, new double[] { 10.5, 11.05 }, new double[] { 14, 11 })).InNeck());
            // in an uptrend a long white bar, three small bars drifting down inside it, then another long white bar
            Assert.True(Bars(Trend(5, a => new double[] { 23 - a, 24 - a }, new double[] { 22, 26 }, new double[] { 22.4, 22 }, new double[] { 22.9, 22.5 },
                new double[] { 23.4, 23 }, new double[] { 20, 24 })).RisingThreeMethods());
        }

        [Fact]
        public void VolumeByPriceFindsTheValueAreaMidpointAndPointOfControl()
        {
            // daily closes 10 .. 14 with their volumes; price increment 1 gives bars 10-11, 11-12, 12-13 and 13-14 (14 joins the top bar)
            double[] closes = { 10, 11, 12, 13, 14 }, vols = { 100, 100, 300, 200, 300 };
            var quotes = closes.Select((p, i) => new HistQuote((long)vols[i], new DateTime(2024, 1, 2).AddDays(i), (float)p, (float)p, (float)p, (float)p)).ToArray();
            var c = Run.Closes(closes);
            for (int i = 0; i < c.Count; i++) { var k = c[i]; k.FirstCandleTick = k.LastCandleTick = i; c[i] = k; }
            var ind = new Ind_VolumeByPriceHist { PassedHistQuotes = new Indicator.PassedHistQuotesClass(quotes, false) };
            Run.Calc(ind, c, p => { p[Ind_VolumeByPriceDetailed.ID_Period].IntValue = (int)VbPPeriodType.Yearly; p[Ind_VolumeByPriceDetailed.ID_UseNumBars].IntValue = 0; p[Ind_VolumeByPriceDetailed.ID_Increment].FloatValue = 1; });
            // bar volumes 100, 100, 300, 500 of 1000; with a 70% range the cuts fall at 150 (bar 1), 500 (bar 2) and 850 (bar 3);
            // the busiest bar is bar 3; values are bar centres: top, bottom, mid, POC
            Assert.Equal(new[] { 13.5, 11.5, 12.5, 13.5 }, ind.GetTraceValues(0, 0).Select(t => t.value), new Tol(1e-9));
        }

        // with a 1-point swing size: 10 starts, 12 turns the wave up, 14 carries it on and 13.5 stays within the swing
        [Fact]
        public void WeisWaveAddsEveryBarOfTheSwingToItsVolume()
        {
            var s = Run.Calc(new Ind_WeisWaveVolume(), Run.Closes(10, 12, 14, 13.5), p => { p[Ind_WeisWaveVolume.ID_PointPercent].IntValue = 1; p[Ind_WeisWaveVolume.ID_Value].FloatValue = 1; });
            Assert.Equal(new[] { 100, 100, 200, 300.0 }, Run.Y(s[0]));
        }

        [Fact]
        public void SamplePaintbarColoursThreeRisingHighsThatReachTheTenBarsBefore()
        {
            // highs falling from 12 to 10.9 over twelve bars, then 12, 12.5, 13, 13.5 and 13.2
            var highs = Enumerable.Range(0, 12).Select(i => 12 - 0.1 * i).Concat(new[] { 12, 12.5, 13, 13.5, 13.2 });
            var pb = new Paintbar_Sample();
            Run.Calc(pb, Run.Candles(highs.Select(h => new[] { h - 1, h, h - 2, h - 0.5 }).ToArray()));
            // bar 14: 12 reaches the highest of bars 2-11 (11.8) and 12.5, 13 rise; bar 15 likewise; bar 16 falls back;
            // the first bar has nothing before it to beat
            Assert.Equal(new[] { 0, 14, 15 }, pb.PaintbarValues.Select(v => v.candlenum));
            Assert.All(pb.PaintbarValues, v => Assert.Equal(Color.Green.ToArgb() & 0xFFFFFF, ((Color)v.PBColor).ToArgb() & 0xFFFFFF));
        }

        // a steady fall keeps the CCI under zero: from its sixth bar the trend reads -1, a steady rise +1
        [Fact]
        public void WoodiesCciReadsADowntrendAsMinusOne()
        {
            foreach (var (closes, trend) in new[] { (Enumerable.Range(0, 10).Select(i => 20.0 - i), -1), (Enumerable.Range(0, 10).Select(i => 10.0 + i), 1) })
            {
                var ind = new Ind_WoodiesCCI { ChartColors = new ChartColorsBase() };
                Run.Calc(ind, Run.Closes(closes.ToArray()), p => p[Ind_WoodiesCCI.ID_TrendPeriod].IntValue = 3);
                Assert.Equal(trend, ind.ValueToShow[2]);
            }
        }

        [Fact]
        public void APeriodLongerThanTheDataAveragesWhatThereIs()
        {
            var sma = Run.Y(Run.Calc(new Ind_SMA(), Run.Closes(10, 11, 12), p => p[Ind_SMA.ID_Period].IntValue = 50)[0]);
            Assert.Equal(new[] { 10, 10.5, 11 }, sma);
            var roc = Run.Y(Run.Calc(new Ind_ROC(), Run.Closes(10, 11, 12), p => p[Ind_ROC.ID_Period].IntValue = 50)[0]);
            Assert.Equal(new[] { 0, 10, 20.0 }, roc, new Tol(1e-9));
        }

        // ranking the newest value (as the percent-rank indicators do) leaves the high and low over every value
        [Fact]
        public void HighAndLowAfterAPercentRankTakeInTheNewestValue()
        {
            var q = new FIFOQueue(5);
            q.Add(3); q.Add(1); q.Add(7);
            Assert.Equal(100, q.GetPercentRank(7));
            q.GetHighLow(out double high, out double low);
            Assert.Equal((7.0, 1.0), (high, low));

            var one = new FIFOQueue(3);
            one.Add(5);
            one.GetPercentRank(5);
            one.GetHighLow(out high, out low);
            Assert.Equal((5.0, 5.0), (high, low));
        }
    }
}

namespace PRIRONOR.Tests.Charting
{
    /// <summary>Indicators that read the ticks of a symbol in the stored data.</summary>
    [Collection("SData")] // SData.Current is one per process
    public class TickIndicatorTests : PRIRONOR.Tests.StoredDataPart.TempFolderTest
    {
        // runs ind over one candle of 10 at the end of the chart's only day, which holds one tick (bid 9.99, ask 10.01) in its session
        private List<Series> CalcOverTheLastDaysEnd(Indicator ind, bool startDay)
        {
            var store = new PRIRONOR.StoredData.SData(Folder, "ticks.mmf", false) { AppVersion = new Version(1, 0, 9000, 1) };
            store.CreateMMF();
            try
            {
                var sd = store.AddSymbolItem(new MTSymbol("AAPL"));
                long t = DateTime.UtcNow.Date.AddDays(-2).AddHours(15).Ticks;
                Assert.True(sd.AddTick(new PRIRONOR.StoredData.TickQuote(10f, 9.99f, 10.01f, 100, t)));
                var c = Run.Closes(10);
                var day = new TimeOffset(0, t - TimeSpan.TicksPerHour, t + TimeSpan.TicksPerHour) { ChartTo = c[0].Timestamp * 10000L };
                if (startDay) { day.StartDay = true; day.SessionStartCandle = -1; }
                ind.Intraday = true;
                ind.PassedSym = sd;
                ind.VTicks = new PRIRONOR.StoredData.VirtualTicks(sd, store.TicksPerPage);
                ind.PassedOffsets = new[] { day };
                return Run.Calc(ind, c);
            }
            finally { store.CloseMMF(); }
        }

        // a candle at the end of the chart's last day gets the bands of that day round its price
        [Fact]
        public void LuldTakesACandleAtTheEndOfTheLastDayAsPartOfIt()
        {
            var s = CalcOverTheLastDaysEnd(new Ind_LULD(), false);
            Assert.Equal(10, s[2].YValues[0], 6);
            Assert.InRange(s[0].YValues[0], 10.5, 11);
            Assert.InRange(s[1].YValues[0], 9, 9.5);
        }

        // the same for the bid/ask spread, whose last day starts in the morning: the candle's spread of 0.02
        [Fact]
        public void BidAskSpreadTakesACandleAtTheEndOfTheLastDayAsPartOfIt()
        {
            var s = CalcOverTheLastDaysEnd(new Ind_BidAskSpread(), true);
            Assert.Equal(0.02, s[0].YValues[0], 4);
        }
    }

    [Collection("WinForms")]
    public class EditorTests
    {
        [Fact]
        public void EditingThePeriodRecalculatesTheIndicator()
        {
            var sma = new Ind_SMA();
            var candles = Run.Closes(10, 11, 12, 13, 14, 15);
            var series = Run.Calc(sma, candles, p => p[Ind_SMA.ID_Period].IntValue = 3);
            Assert.Equal(14, series[0].YValues[5]);

            using (var form = new System.Windows.Forms.Form())
            {
                var editor = (BaseIndEditor)Activator.CreateInstance(sma.GetParamEditorType());
                form.Controls.Add(editor);
                editor.Params = sma.ParamDefinitions;
                editor.ParamValues = sma.ParamValues;
                form.Show();
                Assert.True(editor.NeededHeight > 0 && editor.NeededWidth > 0);

                var changed = new List<string>();
                editor.ParameterChanged += (s, e) => { changed.Add(e.PropertyName); sma.Recalculate(candles, 1, series, true); };
                var box = editor.Controls.OfType<C1.Win.C1Input.C1NumericEdit>().Single(c => ((ParVal)c.Tag).ID == Ind_SMA.ID_Period);
                box.Value = 2m;
                Assert.Equal(new[] { Ind_SMA.ID_Period.ToString() }, changed);
                Assert.Equal(2, sma.ParamValues[Ind_SMA.ID_Period].IntValue);
                Assert.Equal(14.5, series[0].YValues[5]);   // (14 + 15) / 2

                // a value outside the definition's range is not taken
                box.Value = 0m;
                Assert.Equal(2, sma.ParamValues[Ind_SMA.ID_Period].IntValue);
            }
        }

        // the editor in its drop-down shows each plot's colour, width and line style above its OK and Cancel row
        [Fact]
        public void PlotSettingsShowAboveTheButtonRow()
        {
            using (var form = new System.Windows.Forms.Form())
            {
                form.Show();
                var host = IndEditorHost.OpenDropDown(form, new Point(100, 100), System.Windows.Forms.ToolStripDropDownDirection.BelowRight, "DEFAULT", Color.Black,
                    new Ind_BollingerBands(), false, IndEditorHost.DialogButtons.OkCancel);
                var row = host.Controls.Find("btOK", true).Single().Parent;
                int rowTop = row.PointToScreen(Point.Empty).Y;
                var bottoms = host.Editor.Controls.OfType<MTColorPicker>().Select(cp => cp.PointToScreen(new Point(0, cp.Height)).Y).ToList();
                host.Close();
                Assert.Equal(3, bottoms.Count);
                Assert.All(bottoms, b => Assert.True(b <= rowTop, $"plot settings bottom {b}, button row top {rowTop}"));
            }
        }

        // ADX's editor opened at the screen's right edge shows whole, each picker's label row full height, and so does a colour list
        [Fact]
        public void EditorAndColourListAtTheRightEdgeShowWholeWithTheirLabels()
        {
            using (var form = new System.Windows.Forms.Form())
            {
                form.Show();
                var screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                var at = new Point(screen.Right - 20, 100);
                var host = IndEditorHost.OpenDropDown(form, at, System.Windows.Forms.ToolStripDropDownDirection.BelowRight, "DEFAULT", Color.Black,
                    new Ind_ADX(), false, IndEditorHost.DialogButtons.OkCancel);
                var labels = host.Editor.Controls.OfType<MTColorPicker>().Select(cp => cp.Label.Height).ToList();
                var editor = host.Parent.Bounds;
                host.Close();
                var list = ColorPickHost.OpenDropDown(form, at, System.Windows.Forms.ToolStripDropDownDirection.BelowRight, null, "DEFAULT");
                var colours = list.Parent.Bounds;
                list.Close();
                Assert.Equal(new[] { MTColorPickerBase.LabelHeight, MTColorPickerBase.LabelHeight, MTColorPickerBase.LabelHeight }, labels);
                Assert.True(screen.Contains(editor), $"editor {editor}, screen {screen}");
                Assert.True(screen.Contains(colours), $"colour list {colours}, screen {screen}");
            }
        }
    }
}
