/*
 * Plots, for each candle, how many volume-weighted standard deviations its close sits above or
 * below the volume-weighted mean close of all quotes since its period began. ClearState builds the
 * periods as day-number ranges with an inclusive start and an exclusive end, in date order. They
 * come from the visible candle range, an anchor date, or calendar boundaries found by walking the
 * quotes backwards. DoCalcAndPlaceValue walks each candle's quotes, moving to the next period and
 * zeroing the running sums once a quote reaches the current period's end. SetValues must run
 * before ClearState, which reads the period choice and anchor it stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Drawing2D;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Series = Steema.TeeChart.Styles.Series;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_VScoreHist : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Anchored = 3;
        public const int ID_ColorThick = 100200;
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();
                h.ID = "VScoreHist";
                h.Name = "VSCore";
                h.ShortName = "VScore";
                h.CompiledType = typeof(Ind_VScoreHist);
                h.Version = new Version(1, 0, 0, 0);
                h.Description =
                    "VScore - a trading indicator that helps you understand and plot price behavior in relation to its standard deviation, using the VWAP bands.";
                h.ValueNames = new List<string>{"Line"};
                return h;
            }
        }
        /// <summary>
        /// Running totals copied whole by SaveState and RestoreState: TotV sums volume, TotVP
        /// volume times close, TotVV2 volume times close squared, and OffNum is the index in
        /// periods of the period being filled.
        /// </summary>
        private struct State
        {
            public double TotVV2;
            public double TotVP;
            public long TotV;
            public int OffNum;
            public long PrevVol;
        }

        public override Type GetParamEditorType()
        {
            return typeof(Editor_VWAP);
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.HistOnly; }
        }
        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }


        protected bool IsDetailed = true;
        State SavedState;
        State CurrentState;
        FastLine theSeries;
        VWAPPeriod period;
        /// <summary>
        /// Visible candle range found by ClearState for the Visible period, kept as fields so the
        /// error log can report them.
        /// </summary>
        int startviscandle;
        int endviscandle;

        /// <summary>
        /// One averaging window in day numbers (ticks divided by TicksPerDay), start inclusive and
        /// end exclusive, since DoCalcAndPlaceValue leaves a period once a quote's QuoteDate
        /// reaches end.
        /// </summary>
        private class HistPeriod
        {
            public long start;
            public long end;
            public double high;
            public double low;

            public HistPeriod()
            {
            }
        }
        /// <summary>
        /// Periods in ascending date order; an empty list makes DoCalcAndPlaceValue return without
        /// plotting.
        /// </summary>
        List<HistPeriod> periods = new List<HistPeriod>();

        public Ind_VScoreHist()
        {
            IndParamCollection pd = new IndParamCollection();
            IndComboItem[] cbItems =
            {
                new IndComboItem((int)VWAPPeriod.Visible, EnumUtil.GetEnumString(VWAPPeriod.Visible)),
                new IndComboItem((int)VWAPPeriod.All, EnumUtil.GetEnumString(VWAPPeriod.All)),
                new IndComboItem((int)VWAPPeriod.Yearly, EnumUtil.GetEnumString(VWAPPeriod.Yearly)),
                new IndComboItem((int)VWAPPeriod.Quarterly, EnumUtil.GetEnumString(VWAPPeriod.Quarterly)),
                new IndComboItem((int)VWAPPeriod.OptExp, "Option Expiration"),
                new IndComboItem((int)VWAPPeriod.Monthly, EnumUtil.GetEnumString(VWAPPeriod.Monthly)),
                new IndComboItem((int)VWAPPeriod.Weekly, EnumUtil.GetEnumString(VWAPPeriod.Weekly)),
                new IndComboItem((int)VWAPPeriod.Anchored, EnumUtil.GetEnumString(VWAPPeriod.Anchored))
            };
            // Yearly is the same fallback that ParamsString and SetValues use when the stored
            // value is null.
            pd.Add(IndParamDef.NewComboBoxParam(ID_Period, "Period", (int)VWAPPeriod.Yearly, cbItems));
            pd.Add(IndParamDef.NewDateParam(ID_Anchored, "Anchor Date", 0, true));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid));
            ParamDefinitions = pd;
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[1];
            ColorForValueToShow = new Int32[1];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("VScore({0})", ParamsString()); }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("^1VScore({0})", ParamsString()); }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return ((VWAPPeriod)(ParamValues[ID_Period] == null? (int)VWAPPeriod.Yearly : ParamValues[ID_Period].IntValue)).ToString();
        }

        DateTime Anchor;

        protected override void SetValues()
        {
            // PassedSeries[0] must be a FastLine, the single line type registered in the
            // constructor.
            theSeries = (FastLine)PassedSeries[0];
            theSeries.ShowZeros = false;
            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
            period = (VWAPPeriod)(ParamValues[ID_Period] == null ? (int)VWAPPeriod.Yearly : ParamValues[ID_Period].IntValue);
            // Converted whatever the period, but only the Anchored branch of ClearState reads it.
            Anchor = BaseIndEditor.IntToDT(ParamValues[ID_Anchored].IntValue);
        }

        /// <summary>
        /// Returns with an empty period list when no candles or quotes were passed, or for Visible
        /// when the visible range is unusable, so later calculation plots nothing.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.TotVP = 0;
            CurrentState.TotVV2 = 0;
            CurrentState.TotV = 0;
            CurrentState.OffNum = 0;
            CurrentState.PrevVol = 0;

            periods.Clear();
            if (PassedCandles != null && PassedCandles.Count != 0 && PassedHistQuotes != null && PassedHistQuotes.Length != 0)
            {
                int initCandleCount = PassedCandles.Count;
                int initQuotesCount = PassedHistQuotes.Length;
                if (period == VWAPPeriod.Visible)
                {
                    int startQ = -123;
                    int endQ = -123;
                    
                    try
                    {
                        if (BottomMax > PassedCandles.Count + 10)
                            // that means that BottomMax and Min has not been calclulated for this chart yet
                            return;
                        // BottomMin and BottomMax are fractional candle positions, rounded inward
                        // and clamped: 3.4 and 20.7 with 15 candles give candles 4 through 14.
                        startviscandle = Math.Max(Convert.ToInt32(Math.Ceiling(BottomMin)),0);
                        endviscandle = Math.Min(Convert.ToInt32(Math.Floor(BottomMax)),PassedCandles.Count-1);
                        if (startviscandle > endviscandle)
                            return;
                        // FirstCandleTick and LastCandleTick index PassedHistQuotes, so the period
                        // runs from the first quote of the first visible candle to the last quote
                        // of the last one.
                        startQ = PassedCandles[startviscandle].FirstCandleTick;
                        endQ = PassedCandles[endviscandle].LastCandleTick;
                    }
                    catch (Exception e)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                            $"startvis={startviscandle} endvis={endviscandle} PassedC.Count={PassedCandles.Count}, BMin {BottomMin} BMax {BottomMax}, st {startQ} en {endQ}, {e.Message}", null, e,
                            "VWAPClearState");
                        MTError.AddError(err);
                    }
                    // If the try block threw, startQ and endQ stay -123 and no period is built.
                    HistPeriod hp = new HistPeriod();
                    // Indexes outside the quote array are logged and leave the period list empty
                    // instead of being read.
                    if (startQ < 0 || endQ < 0 || PassedHistQuotes.Length <= startQ)
                    {
                        MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $" ****** PROBLEM 1 - PassedHistQuotes.Count()={PassedHistQuotes.Length}, PassedCandles.Count={PassedCandles.Count}, initQuotesCount={initQuotesCount}, initCandleCount={initCandleCount}, startQ={startQ}, endQ={endQ}", null, "VVAPClearState");

                    }
                    else if (PassedHistQuotes.Length <= endQ)
                    {
                        MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $" ****** PROBLEM 2 - PassedHistQuotes.Count()={PassedHistQuotes.Length}, PassedCandles.Count={PassedCandles.Count}, initQuotesCount={initQuotesCount}, initCandleCount={initCandleCount}, startQ={startQ}, endQ={endQ}", null, "VVAPClearState");
                    }
                    else
                    {
                        hp.start = PassedHistQuotes[startQ].QuoteDate;
                        // Adding one day makes the exclusive end still include quotes dated on the
                        // last visible day.
                        hp.end = PassedHistQuotes[endQ].QuoteDate + 1;
                        hp.high = double.MinValue;
                        hp.low = double.MaxValue;
                        periods.Insert(0, hp);
                    }
                }
                else if (period == VWAPPeriod.Anchored)
                {
                    HistPeriod hp = new HistPeriod();
                    // Dividing ticks by TicksPerDay gives the same day numbering compared against
                    // QuoteDate.
                    hp.start = Anchor.Ticks / TimeSpan.TicksPerDay;
                    // Anchored runs from the anchor date up to the last quote. An anchor after the
                    // last quote gives start >= end and no values.
                    hp.end = PassedHistQuotes[PassedHistQuotes.Length - 1].QuoteDate + 1;
                    hp.high = double.MinValue;
                    hp.low = double.MaxValue;
                    periods.Insert(0, hp);
                    
                }
                else
                {
                    // Each pass builds the period containing the quote at offset, then skips every
                    // earlier quote dated on or after that period's start, so the next pass starts
                    // at the newest quote of an earlier period.
                    int offset = PassedHistQuotes.Length - 1;
                    while (offset >= 0)
                    {
                        DateTime end = PassedHistQuotes[offset].QuoteDateTime;
                        long start = 0;
                        switch (period)
                        {
                            case VWAPPeriod.All:
                                // Day 0 as start and a month past today as end put every quote
                                // dated from day 0 on into one period, so the loop runs once.
                                start = new DateTime(1, 1, 1).Ticks / TimeSpan.TicksPerDay;
                                end = DateTime.Now.AddMonths(1);
                                break;
                            case VWAPPeriod.Monthly:
                                start = new DateTime(end.Year, end.Month, 1).Ticks / TimeSpan.TicksPerDay;
                                // The start day number converted back to ticks is midnight on the
                                // 1st, so end is midnight on the 1st of the next month.
                                end = new DateTime(start * TimeSpan.TicksPerDay).AddMonths(1);
                                break;
                            case VWAPPeriod.Quarterly:
                                // Rounds down to the quarter's first month: August (8) gives (7 /
                                // 3 * 3) + 1 = 7, July.
                                var firstMonthOfQuarter = ((end.Month - 1) / 3 * 3) + 1;
                                start = new DateTime(end.Year, firstMonthOfQuarter, 1).Ticks / TimeSpan.TicksPerDay;
                                end = new DateTime(start * TimeSpan.TicksPerDay).AddMonths(3);
                                break;
                            case VWAPPeriod.OptExp:
                                DateTime j = DateTimeHelper.FindDay(end, DayOfWeek.Friday, 3);
                                // After the third Friday, the period starts the day after it and
                                // ends the day after next month's third Friday. On or before it,
                                // the period ends the day after it and starts the
                                // day after the previous month's third Friday.
                                if (end > j)
                                {
                                    start = j.AddDays(1).Ticks / TimeSpan.TicksPerDay;
                                    end = DateTimeHelper.FindDay(j.AddMonths(1), DayOfWeek.Friday, 3).AddDays(1);
                                }
                                else
                                {
                                    end = j.AddDays(1);
                                    j = DateTimeHelper.FindDay(j.AddMonths(-1), DayOfWeek.Friday, 3);
                                    
                                    start = j.AddDays(1).Ticks / TimeSpan.TicksPerDay;
                                }

                                break;
                            case VWAPPeriod.Weekly:
                                int num = (int)end.DayOfWeek;
                                start = end.AddDays(-num).Ticks / TimeSpan.TicksPerDay;
                                start = DateTimeHelper.FindLastDay(end, Indicator.StartOfWeekFromSettings).Ticks /
                                        TimeSpan.TicksPerDay;
                                // One second before day start, plus seven days, is 23:59:59 on day
                                // start + 6, so for start day 1000 the stored end is 1006.
                                end = new DateTime(start * TimeSpan.TicksPerDay - TimeSpan.TicksPerSecond).AddDays(7);
                                break;
                            case VWAPPeriod.Yearly:
                                start = new DateTime(end.Year, 1, 1).Ticks / TimeSpan.TicksPerDay;
                                end = new DateTime(start * TimeSpan.TicksPerDay).AddYears(1);
                                break;
                        }

                        HistPeriod hp = new HistPeriod();
                        hp.start = start;
                        // Truncated to a day number on the same scale as start and QuoteDate.
                        hp.end = end.Ticks / TimeSpan.TicksPerDay;
                        offset--;
                        while (offset >= 0 && PassedHistQuotes[offset].QuoteDate >= start)
                        {
                            offset--;
                        }

                        // Inserting at the front while walking backwards leaves the list in
                        // ascending order.
                        periods.Insert(0, hp);
                    }
                }
            }
        }

       
        protected override void RestoreState()
        {
            // Only the totals and period index come back; periods is rebuilt solely by ClearState.
            CurrentState = SavedState;
        }

        /// <summary>
        /// Indicator is to Save its state
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
        }


        public override int BarsNeededForAccurateValue()
        {
            return -1;
        }


        /// <summary>
        /// Quotes dated before the current period's start are skipped; a quote at or past its end
        /// advances OffNum, across several periods if needed, and zeroes the sums. Running out of
        /// periods or quotes returns before anything is plotted for this candle.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            bool ResetDevs = false;
            for (int index = candle.FirstCandleTick; index <= candle.LastCandleTick; index++)
            {
                if (CurrentState.OffNum >= periods.Count)
                    return;
                if (PassedHistQuotes == null)
                    return;
                if (index >= PassedHistQuotes.Length)
                    return;
                HistQuote q = PassedHistQuotes[index];
                if (q.QuoteDate < periods[CurrentState.OffNum].start)
                    continue;
                while (CurrentState.OffNum < periods.Count && q.QuoteDate >= periods[CurrentState.OffNum].end)
                {
                    CurrentState.OffNum++;
                    CurrentState.TotVP = 0;
                    CurrentState.TotVV2 = 0;
                    CurrentState.TotV = 0;
                    CurrentState.PrevVol = 0;
                    // Marks that a period began inside this candle, which then plots zero even
                    // though its newer quotes went into the fresh sums.
                    ResetDevs = true;
                }
                
                if (CurrentState.OffNum >= periods.Count)
                    return;
                CurrentState.TotV += q.Volume;
                CurrentState.TotVP += q.Volume * q.Close;
                CurrentState.TotVV2 += q.Volume * q.Close * q.Close;
                
            }

            // A zero goes half a candle left when nothing has been summed or a boundary fell
            // inside the candle; SetValues turned ShowZeros off for this series.
            if (CurrentState.TotV == 0 || ResetDevs)
            {
                SetLinePoint(theSeries, xCoord - 0.5, 0);
                return;
            }
            
            double mean = CurrentState.TotVP / CurrentState.TotV;
            // Variance is mean of squares minus squared mean, clamped at zero against rounding:
            // 100 shares at 10 and 100 at 12 give TotV 200, TotVP 2200, TotVV2 24400, mean 11,
            // variance 122 − 121 = 1, std 1.
            double std = Math.Sqrt(Math.Max((CurrentState.TotVV2 / CurrentState.TotV - mean * mean), 0));
            // (mean − close) times −1 is (close − mean), so a close of 12 in that example plots 1;
            // zero spread plots 0 instead of dividing by zero.
            double value = std == 0 ? 0 : ((mean - candle.Close) * -1) / std;
            SetLinePoint(theSeries, xCoord, value);
        }


        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Last plotted Y value, or 0 when the series is missing or empty.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
    }
}
