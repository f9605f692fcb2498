/*
 * Computes, for intraday charts built from tick data, how many volume-weighted standard deviations
 * each candle's close sits from a running VWAP, and plots that score as one line.
 * DoCalcAndPlaceValue walks the session segments in PassedOffsets to find the one the candle
 * belongs to, and zeroes the running sums whenever it enters a segment marked as a day start. It
 * then adds each accepted tick's volume, volume times price, and volume times price squared. Ticks
 * can be dropped by the trade-size bounds and, with the regular-hours option, by the segment's
 * session times. The sums live in a State struct that SaveState and RestoreState copy out and
 * back, and Recalculate publishes the last plotted point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.ComponentModel;




namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_VScore : PRIRONOR.Charting.Indicator
    {
        /// <summary>
        /// Running sums for the current day: TotV is volume, TotVP is volume times price, and
        /// TotVV2 is volume times price squared. off is the index of the current segment in
        /// PassedOffsets, and PrevNonZero holds the last nonzero VWAP. Every field is a value type,
        /// so assigning the struct copies it whole.
        /// </summary>
        private struct State
        {
            public Double TotVV2, TotVP, TotV;
            public Int32 off;
            public Double PrevVol, PrevNonZero;
        }

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Header = new IndFileHeader();
                Header.ID = "VScore";
                Header.Name = "VScore";
                Header.ShortName = "VScore";
                Header.CompiledType = typeof(Ind_VScore);
                Header.Version = new Version(1, 0, 0, 0);
                Header.Description = "VScore - a trading indicator that helps you understand and plot price behavior in relation to its standard deviation, using the VWAP bands.";
                Header.ValueNames = new List<string>() { "Line" };
                return Header;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }
        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.IntradayOnly; }
        }

        /// <summary>
        /// Parameter ids used to read ParamValues. ID_ColorThick identifies the line's color, style
        /// and thickness parameter, and also serves as the color id of the displayed value.
        /// </summary>
        public const int ID_MinTrade = 1;
        public const int ID_MaxTrade = 2;
        public const int ID_RegHours = 3;
        public const int ID_ColorThick = 100200;

        /// <summary>
        /// SavedState is the snapshot SaveState takes and RestoreState brings back; CurrentState is
        /// what DoCalcAndPlaceValue updates.
        /// </summary>
        private State SavedState, CurrentState;
        Steema.TeeChart.Styles.FastLine theSeries;

        /// <summary>
        /// Copies of the parameters, loaded by SetValues before calculation. A MaxTrade of 0 means
        /// there is no upper size bound.
        /// </summary>
        int MinTrade, MaxTrade;
        Boolean RegOnly;


        /// <summary>
        /// Registers min and max trade size spinners (0 to 1000000), a regular-hours checkbox and
        /// the line style, and declares one line series and one displayed value. It also marks the
        /// indicator as needing tick data, which DoCalcAndPlaceValue reads through VTicks.
        /// </summary>
        public Ind_VScore() : base()
        {
            IndParamCollection P = new IndParamCollection();
            P.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Trade Size", 0,  1000000, 0, 100));
            P.Add(IndParamDef.NewCheckBoxParam(ID_RegHours, "Only for Regular Hours", 0, true));
            P.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Trade Size", 0, 1000000, 0, 100));
            P.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid, false));
            ParamDefinitions = P;
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new Double[1];
            ColorForValueToShow = new int[1];
            this.NeedsTickData = true;
        }

        public override string LongNameWithParams
        {
            get
            {
                int MinTrade = ParamValues[ID_MinTrade].IntValue;
                int MaxTrade = ParamValues[ID_MaxTrade].IntValue;
                int RegOnly = ParamValues[ID_RegHours].IntValue;
                // The suffix depends on whether any size bound is set and whether regular hours is
                // on. For example, Min 100, Max 0 with regular hours on gives VScore(>=100,reg).
                if (MinTrade + MaxTrade == 0 && RegOnly == 0)
                    return string.Format("{0}", CurrentIndFileHeaderREF.Name);
                else if (MinTrade + MaxTrade == 0 && RegOnly != 0)
                    return string.Format("{0}(reg)", CurrentIndFileHeaderREF.Name);
                else if (MinTrade + MaxTrade != 0 && RegOnly == 0)
                    return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
                else
                    return string.Format("{1}({0},reg)", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                int MinTrade = ParamValues[ID_MinTrade].IntValue;
                int MaxTrade = ParamValues[ID_MaxTrade].IntValue;
                if (MinTrade + MaxTrade == 0)
                    return string.Format("^1{0}",CurrentIndFileHeaderREF.ShortName);
                else
                {
                    // A minimum above a nonzero maximum rejects every tick, since any volume at or
                    // above MinTrade then exceeds MaxTrade, so the short name shows ERROR instead
                    // of the bounds.
                    if (MinTrade > MaxTrade && MaxTrade > 0)
                        return string.Format("^1{0}(ERROR)", CurrentIndFileHeaderREF.ShortName);
                    else
                        return string.Format("^1{0}({1})", CurrentIndFileHeaderREF.ShortName, ParamsString());
                }
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            int MinTrade = ParamValues[ID_MinTrade].IntValue;
            int MaxTrade = ParamValues[ID_MaxTrade].IntValue;
            // Describes the trade-size filter: Min 0 and Max 500 give <=500; Min 100 and Max 0
            // give >=100; Min 100 and Max 500 give 100-500; and neither set gives an empty string.
            if (MinTrade==0 && MaxTrade != 0)
                return string.Format("<={0}", MaxTrade);
            else if (MaxTrade == 0 && MinTrade != 0)
                return string.Format(">={0}", MinTrade);
            else if (MaxTrade != 0 && MinTrade != 0)
                return string.Format("{0}-{1}", MinTrade, MaxTrade);
            else
                return "";
        }

        protected override void SetValues()
        {
            MinTrade = ParamValues[ID_MinTrade].IntValue;
            MaxTrade = ParamValues[ID_MaxTrade].IntValue;
            RegOnly = ParamValues[ID_RegHours].IntValue != 0;
            // The first passed series must be a FastLine; the cast throws otherwise.
            theSeries = (Steema.TeeChart.Styles.FastLine)(PassedSeries[0]);
            theSeries.ShowZeros = false;
            SetColorThicknessStyle(theSeries, Ind_VScore.ID_ColorThick, false);
        }

        /// <summary>
        /// Resets every running sum and restarts the segment search from the first entry of
        /// PassedOffsets.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.TotVP = 0;
            CurrentState.TotV = 0;
            CurrentState.TotVV2 = 0;
            CurrentState.off = 0;
            CurrentState.PrevVol = 0;
            CurrentState.PrevNonZero = 0;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Requests no extra earlier bars before the first plotted value.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return 0;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Off-candle calls leave the sums untouched and decrement seriesIndex instead of
            // placing a point.
            if (!onCandle)
            {
                seriesIndex--;
                return;
            }
            double TotalVol=0;
            

            if (Intraday)
            {
                // Without tick data there is nothing to add, so no point is placed.
                if (VTicks == null)
                    return;

                // Advances off past each segment whose ChartTo is not after the candle timestamp
                // scaled by 10000. Entering a segment marked StartDay zeroes the volume sums, so
                // the VWAP restarts each day. PrevNonZero is not cleared, so it carries over until
                // the new day yields a nonzero VWAP.
                while (CurrentState.off < PassedOffsets.Length)
                {
                    if (candle.Timestamp * 10000 < PassedOffsets[CurrentState.off].ChartTo)
                        break;
                    CurrentState.off++;
                    if (CurrentState.off < PassedOffsets.Length)
                        if (PassedOffsets[CurrentState.off].StartDay)
                        {
                            CurrentState.TotVP = 0;
                            CurrentState.TotV = 0;
                            CurrentState.TotVV2 = 0;
                            CurrentState.PrevVol = 0;
                        }
                }
                // With no segments there are no session bounds to read, so nothing is plotted.
                if (PassedOffsets.Length == 0)
                    return;
                TickQuote T = new TickQuote();
                // The session bounds are read from the current segment, or from the last segment
                // when the candle is past its end.
                int seg = Math.Min(CurrentState.off, PassedOffsets.Length - 1);
                Int64 sessionStart = PassedOffsets[seg].OrigSessionStart;
                Int64 sessionEnd = PassedOffsets[seg].OrigSessionEnd;
                // Each tick in the candle's range is checked before it reaches the sums. Filtered
                // or deleted ticks are skipped, as are ticks outside the session when RegOnly is
                // set, and trades below MinTrade or above a nonzero MaxTrade.
                for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
                {
                    T = VTicks[i];
                    if (T.IsFilteredOrDeleted)
                        continue;
                    if (RegOnly && T.QuoteTimeTicks < sessionStart)
                    {
                        CurrentState.TotV = 1;
                        CurrentState.TotVP = 0;
                        continue;
                    }
                    // Ticks at or after the session end are dropped, so the end bound is
                    // exclusive.
                    if (RegOnly && T.QuoteTimeTicks >= sessionEnd)
                        continue;
                    double V = T.Volume;
                    if (V < MinTrade || (MaxTrade != 0 && V > MaxTrade))
                        continue;
                    CurrentState.TotV += V;
                    CurrentState.TotVP += V * T.Price;
                    CurrentState.TotVV2 += V * T.Price * T.Price;
                    TotalVol += V;
                }
            }
            // If no volume has been accepted yet today, the divisions below would be by zero, so
            // nothing is plotted.
            if (CurrentState.TotV == 0)
                return;
            // The VWAP is cached only when nonzero, so a zero ratio reuses the last nonzero one.
            if (CurrentState.TotVP / CurrentState.TotV != 0)
                CurrentState.PrevNonZero = CurrentState.TotVP / CurrentState.TotV;
            Double VWAP = CurrentState.PrevNonZero;
            // Variance is the volume-weighted mean of price squared minus VWAP squared, clamped at
            // 0 so the square root never gets a negative input. For example, ticks of 100 at 10
            // and 100 at 12 give TotV 200, TotVP 2200 and TotVV2 24400. That makes the VWAP 11,
            // the variance 122 - 121 = 1, and the SD 1.
            Double SD = Math.Sqrt(Math.Max(CurrentState.TotVV2 / CurrentState.TotV - VWAP * VWAP, 0));
            // The score is (Close - VWAP) / SD, written as the negated difference; with the
            // numbers above, a close of 12 scores 1. A zero SD, as when all accepted prices are
            // equal, plots 0 instead of dividing by zero.
            Double LinePrice = SD==0 ? 0 : ((VWAP - candle.Close) * -1D) / SD;
            SetLinePoint(theSeries, xCoord, LinePrice);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Publishes the last Y value of the first series as the displayed value, or 0 when
            // there is none, colored by the line's parameter.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
    }
}
