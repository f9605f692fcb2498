/*
 * Plots the average bid-ask spread of each candle from tick data, with an EMA signal line and
 * optional lines for each candle's minimum and maximum spread. Ticks can be skipped at the start
 * of each session by count or by time, so the opening spread is left out. State holds the EMA, the
 * index of the current session offset and the count of ticks seen in the session. SaveState and
 * RestoreState copy that state as a single value.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Steema.TeeChart;
using Steema.TeeChart.Styles;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_BidAskSpread : Indicator
    {
        #region Constants
        public const int ID_Signal = 1;
        public const int ID_OnlyLast = 2;
        public const int ID_MinMax = 3;
        public const int ID_IgnoreTicks = 4;
        public const int ID_IgnoreSeconds = 5;
        public const int ID_Placeholder = 6;

        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        public const int ID_ColorThickMin = 100202;
        public const int ID_ColorThickMax = 100203;
        #endregion

        #region Other Variables
        #region Do Not Serialize
        FastLine Main = null;
        FastLine Signal = null;
        FastLine MinLine = null;
        FastLine MaxLine = null;
        #endregion

        double EmaMult = 0;
        bool OnlyLast = false;
        bool MinMax = false;

        struct State
        {
            public double lastEMA;
            /// <summary>
            /// Because off only moves forward, candles must be processed in time order within a
            /// pass. ClearState resets it to 0 for a new pass.
            /// </summary>
            public int off; //current offset (session) - always keep it going forward in time to speed up search in future
            /// <summary>
            /// Holds the number of ticks already passed in the current session. It is reset when a new
            /// session day starts, so the leading-tick skip is measured from the session start.
            /// </summary>
            public int ticks; //count of ticks passed so far in this session
        }

        State CurrentState;
        State SavedState;
        #endregion

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Head = new IndFileHeader();
                Head.ID = "BAS";
                Head.Name = "Bid Ask Spread";
                Head.ShortName = "BAS";
                Head.CompiledType = typeof(Ind_BidAskSpread);
                Head.Version = new Version(1,0,0, 1);
                Head.ValueNames = new List<string>() { "Line", "Signal", "Min", "Max" };

                return Head;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        public Ind_BidAskSpread()
        {
            IndParamCollection iPar = new IndParamCollection();
            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 9, 1));
            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_IgnoreTicks, "Ignore at start of period (ticks)", 0, 1000, 0, 5, "0000000"));
            iPar.Add(IndParamDef.NewCheckBoxParam(ID_MinMax, "Show Min/Max"));

            iPar.Add(IndParamDef.NewIntegerSpinParam(ID_IgnoreSeconds, "Ignore at start of period (sec)", 0, 5000, 0, 5, "0000000"));
            iPar.Add(IndParamDef.NewCheckBoxParam(ID_OnlyLast, "Use only last tick's spread on new candles"));  

            iPar.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", new MTColor(Color.Empty), 0, DashStyle.Solid));
            iPar.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", new MTColor(Color.Empty), 0, DashStyle.Solid));
            iPar.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMin, "Min", new MTColor(2), 0, DashStyle.Solid));
            iPar.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMax, "Max", new MTColor(1), 0, DashStyle.Solid));

            ParamDefinitions = iPar;
            
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[4];
            ColorForValueToShow = new int[4];

            NeedsTickData = true;
        }
        #region Misc


        /// <summary>
        /// ParamsString reports only the Signal period, which is parameter 1.
        /// </summary>
        public override string LongNameWithParams { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return string.Format("^1{1}(^2{0}^0)", ParamsString(), CurrentIndFileHeaderREF.ShortName); } }
        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[1].IntValue);
        }
        #endregion

        protected override void SetValues()
        {
            Main = (FastLine)PassedSeries[0];
            Signal = (FastLine)PassedSeries[1];
            MinLine = (FastLine)PassedSeries[2];
            MaxLine = (FastLine)PassedSeries[3];

            EmaMult = 2.0 / (ParamValues[ID_Signal].IntValue + 1);
            OnlyLast = (ParamValues[ID_OnlyLast].IntValue == 1);
            MinMax = (ParamValues[ID_MinMax].IntValue == 1);

            MinLine.HiddenByIndividualIndicator = !MinMax;
            MaxLine.HiddenByIndividualIndicator = !MinMax;

            bool IsMainChart = (ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(Main, ID_ColorThickMain, IsMainChart);
            SetColorThicknessStyle(Signal, ID_ColorThickSignal, IsMainChart);
            SetColorThicknessStyle(MinLine, ID_ColorThickMin, IsMainChart);
            SetColorThicknessStyle(MaxLine, ID_ColorThickMax, IsMainChart);

            // The EMA starts from 0 rather than from the first spread. With Signal 9 the
            // multiplier is 0.2, so a constant spread of 2 reads 0.4 after the first candle.
            CurrentState.lastEMA = 0;
        }

        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            CurrentState.off = 0;
            CurrentState.ticks = 0;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        public override int BarsNeededForAccurateValue()
        {
            return 0;
        }

        //works only on tick data
        public static IndicatorHistOrIntraday HistOrIntraREF { get { return IndicatorHistOrIntraday.IntradayOnly; } }
        /// <summary>
        /// Averages Ask−Bid over the candle's ticks that pass every filter. Min and Max are taken
        /// over the same ticks. On the last candle with OnlyLast set, the average is instead the
        /// symbol's live Ask−Bid, while min and max still come from the ticks.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
                                                    bool onCandle, bool FullRecalc)
        {
            int ticknum = 0;
            double total = 0;

            if (OnlyLast && candle.candlenum == PassedCandles.Count - 1)
            {
                ticknum = 1;
                total = ((SymbolPersistentData)PassedSym).Ask -
                          ((SymbolPersistentData)PassedSym).Bid;
            }

            double min = double.MaxValue;
            double max = 0;

            int ff = ParamValues[ID_IgnoreTicks].IntValue;
            // Seconds are converted to DateTime ticks (10^7 per second), so 30 s becomes 300 000
            // 000 for comparison with tick times.
            long ss = ParamValues[ID_IgnoreSeconds].IntValue * 10L * 1000 * 1000;
            //find current dates offsets
            for (int i = CurrentState.off; i < PassedOffsets.Length; i++)
            {
                if (PassedOffsets[i].StartDay)
                {
                    // Candle times are in milliseconds, while ChartTo is in DateTime ticks, so the
                    // candle time is converted before comparing. A candle at or past the end of the
                    // last day is taken as part of it.
                    if (candle.Timestamp * TimeSpan.TicksPerMillisecond >= PassedOffsets[i].ChartTo && i < PassedOffsets.Length - 1)
                    {
                        i++;
                        CurrentState.ticks = 0;
                    } else
                        break;
                }
                // The scan starts at the saved index. Non-StartDay entries move off forward, and
                // the scan ends at the first StartDay entry whose day the candle has not passed,
                // leaving off at the last index assigned before it.
                CurrentState.off = i;
            }
            // Ticks are read only from the session's first candle onward. A start candle of −1
            // means none is set, so every candle is read.
            if (candle.candlenum >= PassedOffsets[CurrentState.off].SessionStartCandle || PassedOffsets[CurrentState.off].SessionStartCandle == -1)
            {
                long SessionStart = PassedOffsets[CurrentState.off].OrigSessionStart;

                for (int i = candle.FirstCandleTick; i <= candle.LastCandleTick; i++)
                {
                    TickQuote tick = VTicks[i];
                    if (tick.Bid == tick.Ask) continue; //skip 0 value ticks as they are considered closing ones (QUIK)
                    // The tick's place in the session counts every tick of earlier candles plus
                    // its index in this candle, whether or not those ticks passed the filters.
                    // With ff = 5 and 3 ticks already seen, the candle's first two ticks are at
                    // places 3 and 4 and are skipped.
                    if (CurrentState.ticks + (i - candle.FirstCandleTick) < ff) continue;
                    if (ss > 0 && tick.QuoteTimeTicks < (SessionStart + ss)) continue;
                    if (tick.IsFilteredOrDeleted) continue;
                    if (tick.IsNonTickData) continue;
                    if (!OnlyLast || candle.candlenum != PassedCandles.Count - 1)
                    {
                        ticknum++;
                        total += tick.Ask - tick.Bid;
                    }

                    min = Math.Min(tick.Ask - tick.Bid, min);
                    max = Math.Max(tick.Ask - tick.Bid, max);
                }

                // The session tick count grows by the candle's full tick range, and only for
                // candles inside the session.
                CurrentState.ticks += candle.LastCandleTick - candle.FirstCandleTick + 1;
            }

            // A candle with no usable ticks plots 0, and the EMA is still pulled toward that 0.
            double val = ticknum > 0 ? total / ticknum : 0;
            CurrentState.lastEMA += EmaMult * (val - CurrentState.lastEMA);
            
            SetLinePoint(Main, xCoord, val);
            SetLinePoint(Signal, xCoord, CurrentState.lastEMA);
            // Min and Max keep their start values when no tick passed, and both are plotted as 0
            // in that case.
            SetLinePoint(MinLine, xCoord, min==double.MaxValue ? 0 : min);
            SetLinePoint(MaxLine, xCoord, max==0 ? 0 : max);
        }
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 
                ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickMain;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickSignal;
            // Hidden Min and Max lines report double.MinValue instead of their last values.
            ValueToShow[2] = series.Count > 2 && series[2].Count > 0 && series[2].Visible
                ? series[2].YValues[series[2].Count - 1] : double.MinValue;
            ColorForValueToShow[2] = ID_ColorThickMin;
            ValueToShow[3] = series.Count > 3 && series[3].Count > 0 && series[3].Visible  
                ? series[3].YValues[series[3].Count - 1] : double.MinValue;
            ColorForValueToShow[3] = ID_ColorThickMax;
        }
    }
}
