/*
 * Computes on-balance volume: a running total that adds a trade's volume when it hits the ask or
 * ticks up, and subtracts it when it hits the bid or ticks down, plus an exponential moving
 * average signal line. Intraday charts with tick data enabled classify each tick; otherwise each
 * candle's close is compared with the previous close. Size, dollar and percent-of-average filters
 * decide which trades count. SetValues reads the parameters, with fallbacks for the optional ones,
 * and binds the two line series. CurrentState and a FIFO buffer of recent candle volumes are
 * saved, restored and cleared together. Session boundaries can reset the total.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.StoredData;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_OnBalanceVolume : Indicator
    {
        public const int ID_ZeroStartOfDay = 7;
        public const int ID_Signal = 1;
        public const int ID_MinTrade = 2;
        public const int ID_MaxTrade = 3;
        public const int ID_Percent = 4;
        public const int ID_AveragePeriod = 5;
        public const int ID_UseTickData = 6;
        public const int ID_MinSum = 8;
        public const int ID_MaxSum = 9;
        public const int ID_Almost = 10;
        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorThickSignal = 100201;
        /// <summary>
        /// These hold recent positive candle volumes, sized by AvgPeriod in ClearState; their
        /// average sets the thresholds in percent mode. The saved copy pairs with SavedState.
        /// </summary>
        private FIFOQueue SavedVolBuffer;
        private FIFOQueue VolBuffer;
        private FastLine Main;
        private FastLine Signal;
        private State CurrentState;
        private State SavedState;
        private int minTrade;
        private int maxTrade;
        /// <summary>
        /// Held as doubles, because they are compared directly with volume × price.
        /// </summary>
        private double minSum;
        private double maxSum;
        private bool Almost;
        private bool UsePercent;
        private int AvgPeriod;
        private bool UseTick;
        private bool ZeroStartOfDay;
        /// <summary>
        /// Factor 2 / (signal + 1); for example, a signal period of 9 gives 0.2.
        /// </summary>
        private double EmaMult = 0.0;

        public Ind_OnBalanceVolume()
        {
            var tmp = new IndParamCollection();

            tmp.Add(IndParamDef.NewCheckBoxParam(ID_UseTickData, "Use Tick Data", 0, true));
            tmp[ID_UseTickData].TipText = "For intraday charts, use tick data to calculate OBV. If not, use candle close data.";
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_ZeroStartOfDay, "Reset at Start of Day", 1, true));
            tmp[ID_ZeroStartOfDay].TipText = "Reset the OBV value to 0 at start of session.";
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_Percent, "Use % of Avg. Vol", 0, true));
            tmp[ID_Percent].TipText = "For min/max volume size - use a % of average volume instead of an absolute number.";
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_AveragePeriod, "Avg. Vol. Period", 1.0, 100.0, 10.0, 1.0, "12345678", true));
            tmp[ID_AveragePeriod].TipText = "The averaging period for the average volume calculation.";

            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MinTrade, "Min. Vol. Size", 0.0, 1000000.0, 0.0, 100.0, "12345678"));
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MaxTrade, "Max. Vol. Size", 0.0, 1000000.0, 0.0, 100.0, "12345678"));

            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MinSum, "Min. Trade $", 0.0, 10000000.0, 0.0, 1000.0, "12345678"));
            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_MaxSum, "Max. Trade $", 0.0, 10000000.0, 0.0, 1000.0, "12345678"));

            tmp.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1.0, 5000.0, 9.0, 1.0, "12345678"));
            tmp.Add(IndParamDef.NewCheckBoxParam(ID_Almost, "Relaxed bid/ask comparison", 0));
            tmp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
            tmp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = tmp;

            // Index 0 is the OBV line and index 1 the signal, cast in that order in SetValues.
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];

            // Tick mode reads individual ticks from VTicks.
            NeedsTickData = true;
        }
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                var hdr = new IndFileHeader();
                hdr.ID = "OBV";
                hdr.Name = "On Balance Volume";
                hdr.ShortName = "OBV";
                hdr.CompiledType = typeof(Ind_OnBalanceVolume);
                hdr.Version = new Version(1, 0, 0, 1);
                hdr.ValueNames = new List<string> { "Line", "Signal" };
                return hdr;
            }
        }
        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }
        public override string LongNameWithParams
        {
            get
            {
                // For example, a signal of 9 gives "On Balance Volume(9)".
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("^1{1}(^2{0}^0)", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }

        /// <summary>
        /// Only the signal period appears in the names; the filter limits are not shown.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[ID_Signal].IntValue);
        }
        /// <summary>
        /// Parameters that may have no entry in the collection get fallbacks: the dollar limits
        /// become 0 (no limit), relaxed comparison is off, the session reset is on and tick data is
        /// off.
        /// </summary>
        protected override void SetValues()
        {
            minTrade = ParamValues[ID_MinTrade].IntValue;
            maxTrade = ParamValues[ID_MaxTrade].IntValue;
            minSum = ParamValues[ID_MinSum] != null ? ParamValues[ID_MinSum].IntValue : 0;
            maxSum = ParamValues[ID_MaxSum] != null ? ParamValues[ID_MaxSum].IntValue : 0;
            Almost = ParamValues[ID_Almost] != null ? ParamValues[ID_Almost].IntValue != 0 : false;

            UsePercent = ParamValues[ID_Percent].IntValue != 0;

            ZeroStartOfDay = (ParamValues[ID_ZeroStartOfDay] == null || ParamValues[ID_ZeroStartOfDay].IntValue != 0) ? true : false;

            UseTick = false;
            if (ParamValues[ID_UseTickData] != null)
                UseTick = ParamValues[ID_UseTickData].IntValue != 0;

            AvgPeriod = ParamValues[ID_AveragePeriod].IntValue;

            Main = (FastLine)PassedSeries[0];
            Signal = (FastLine)PassedSeries[1];

            // For example, a signal of 9 gives 2/10 = 0.2.
            EmaMult = 2.0 / (ParamValues[ID_Signal].IntValue + 1.0);
            var IsFaded = ParamValues.OnChart == IndicatorShowType.OnMain;

            SetColorThicknessStyle(Main, ID_ColorThickMain, IsFaded);
            SetColorThicknessStyle(Signal, ID_ColorThickSignal, IsFaded);

            // InOffset -1 makes the next intraday call do a full reset first. prevClose and
            // prevPrice are left as they were.
            CurrentState.lastEMA = 0.0;
            CurrentState.CumVolume = 0.0;
            CurrentState.prevVol = 0.0;
            CurrentState.InOffset = -1;
        }

        /// <summary>
        /// Resets every state field and rebuilds both volume buffers at the current AvgPeriod, so
        /// it must run after SetValues has set AvgPeriod.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMA = 0.0;
            CurrentState.CumVolume = 0.0;
            CurrentState.prevClose = 0.0;
            CurrentState.prevPrice = 0.0;
            CurrentState.prevVol = 0.0;
            CurrentState.InOffset = -1;

            SavedVolBuffer = new FIFOQueue(AvgPeriod);
            VolBuffer = new FIFOQueue(AvgPeriod);
        }
        /// <summary>
        /// Before any ClearState has built the buffers, this falls back to ClearState, which also
        /// resets the state it has just restored. Otherwise, the saved buffer contents are copied
        /// back into the live one.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;

            if (SavedVolBuffer == null)
                ClearState();
            else SavedVolBuffer.CopyTo(VolBuffer);
        }
        /// <summary>
        /// Both buffers must already exist, because CopyTo is called on VolBuffer with
        /// SavedVolBuffer as the target.
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
            VolBuffer.CopyTo(SavedVolBuffer);
        }


        public override int BarsNeededForAccurateValue()
        {
            return -2;                                                                             // called anyhow
        }

        /// <summary>
        /// Adds one point to each line per call. It first handles any session reset, then updates
        /// the volume average, then adjusts CumVolume from ticks or from the candle, and finally
        /// moves the EMA toward it.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            if (Intraday)
            {

                // The first pass, with InOffset at -1, always resets the total, the EMA and the
                // buffer. After that, it stops unless the daily reset is on; in that case, every
                // offset whose ChartTo is at or before xCoord (milliseconds converted to TimeSpan
                // ticks) triggers another reset, not only the day starts.
                while (CurrentState.InOffset < PassedOffsets.Length)
                {
                    if (CurrentState.InOffset < 0)
                    {
                        CurrentState.lastEMA = 0.0;                                              // reset
                        CurrentState.CumVolume = 0.0;
                        ++CurrentState.InOffset;
                        VolBuffer.Clear();                                                       // clear no matter what
                        continue;
                    }

                    if (ZeroStartOfDay == false)
                        break;

                    if ((long)xCoord * TimeSpan.TicksPerMillisecond < PassedOffsets[CurrentState.InOffset].ChartTo)
                        break;

                    CurrentState.lastEMA = 0.0;                                                  // reset
                    CurrentState.CumVolume = 0.0;
                    ++CurrentState.InOffset;
                    VolBuffer.Clear();                                                           // clear no matter what
                }
            }

            // Only positive volumes enter the average, and the current candle is added before
            // filtering, so it counts toward its own percent thresholds.
            if (candle.Volume > 0.0)
                VolBuffer.Add(candle.Volume);


            TickQuote ti;
            if (UseTick && Intraday)
            {
                for (int t = candle.FirstCandleTick; t <= candle.LastCandleTick; ++t)
                {
                    ti = VTicks[t];

                    if (ti.IsFilteredOrDeleted)
                        continue;

                    // These entries update the reference price but carry no trade.
                    if (ti.IsNonTickData)
                    {
                        CurrentState.prevPrice = ti.Price;							            // PG data is weird - fills in gaps with last price, zero vol
                        continue;
                    }

                    double vol = ti.Volume;

                    // A negative volume is skipped without updating prevPrice.
                    if (vol < 0.0)                                                              // seeing some negative vols
                        continue; 

                    if (!UsePercent)
                    {
                        // An upper limit is exclusive here: with maxTrade at 500, a volume of 500
                        // is skipped.
                        if (vol < minTrade || (maxTrade != 0 && vol >= maxTrade))
                        {
                            CurrentState.prevPrice = ti.Price;
                            continue;
                        }
                    }

                    // The minimum dollar value applies only in absolute mode; the maximum applies
                    // in both modes.
                    if ((!UsePercent && vol * ti.Price < minSum) || (maxSum != 0 && (vol * ti.Price) > maxSum))
                    {
                        CurrentState.prevPrice = ti.Price;
                        continue;
                    }

                    if (UsePercent)
                    {
                        // The limits are taken as percentages of the average candle volume. For
                        // example, with an average of 2000, minTrade 50 and maxTrade 200, trades
                        // of 1000 up to (but not including) 4000 are kept. These skips leave
                        // prevPrice unchanged.
                        double min = minTrade * VolBuffer.Average / 100.0;
                        double max = maxTrade * VolBuffer.Average / 100.0;

                        if (vol < min || (maxTrade != 0 && vol >= max))
                            continue;
                    }

                    // Nothing is added until a reference price exists, and zero-volume ticks never
                    // move the total.
                    if (CurrentState.prevPrice != 0.0 && vol > 0)
                    {
                        if (ti.Bid != ti.Ask)
                        {
                            // With a quoted spread, a trade at or above the ask (less the
                            // tolerance) adds its volume, and one at or below the bid (plus the
                            // tolerance) subtracts it; a trade between them changes nothing. For
                            // example, with a bid of 100, an ask of 110 and relaxed mode on, the
                            // tolerance is 1, so a price of 109 adds.
                            var almostpips = Math.Abs(ti.Bid - ti.Ask) / 10.0f;
                            if (!Almost) almostpips = 0; 
                            if (ti.Price >= ti.Ask - almostpips)
                                CurrentState.CumVolume += vol;
                            else if (ti.Price <= ti.Bid + almostpips)
                                CurrentState.CumVolume -= vol;
                        }
                        else if (ti.Price > CurrentState.prevPrice)
                            CurrentState.CumVolume += vol;
                        else if (ti.Price < CurrentState.prevPrice)
                            CurrentState.CumVolume -= vol;
                    }

                    CurrentState.prevPrice = ti.Price;
                }
            }
            else
            {
                // Candle mode uses the same size or percent filters on the whole candle's volume;
                // the dollar limits are not applied here.
                bool ignore = false;

                if (!UsePercent)
                {
                    if (candle.Volume < minTrade || (maxTrade != 0 && candle.Volume >= maxTrade))
                        ignore = true;
                }

                if (UsePercent)
                {
                    double min = minTrade * VolBuffer.Average / 100.0;
                    double max = maxTrade * VolBuffer.Average / 100.0;
                    if (candle.Volume < min || (maxTrade != 0 && candle.Volume >= max))
                        ignore = true;
                }

                if (!ignore)
                {
                    // With no previous close yet, the candle's own open and close decide the sign.
                    if (CurrentState.prevClose == 0.0)
                    {
                        if (candle.Open < candle.Close)
                            CurrentState.CumVolume += candle.Volume;
                        else if (candle.Open > candle.Close)
                            CurrentState.CumVolume -= candle.Volume;
                    }
                    else
                    {
                        if (candle.Close > CurrentState.prevClose)
                            CurrentState.CumVolume += candle.Volume;
                        else if (candle.Close < CurrentState.prevClose)
                            CurrentState.CumVolume -= candle.Volume;
                    }
                }
            }

            // The EMA starts from the reset value of 0 and is updated on every call. For example,
            // a CumVolume of 1000 with a factor of 0.2 gives a first signal value of 200.
            // prevClose is updated even for ignored candles.
            CurrentState.lastEMA += EmaMult * (CurrentState.CumVolume - CurrentState.lastEMA);
            CurrentState.prevClose = candle.Close;
            SetLinePoint(Main, xCoord, CurrentState.CumVolume);
            SetLinePoint(Signal, xCoord, CurrentState.lastEMA);
        }
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {

            BaseRecalculate(candles, interval, series, FullRecalc);

            // Publishes the last OBV and signal values, or 0 when a series is empty, keyed to
            // their line colors.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThickMain;

            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0.0;
            ColorForValueToShow[1] = ID_ColorThickSignal;
        }

        private struct State
        {

            public double lastEMA;
            public double CumVolume;
            public double prevClose;
            public double prevPrice;
            public double prevVol;
            /// <summary>
            /// -1 means that the initial reset in DoCalcAndPlaceValue is still pending; otherwise,
            /// it is the index of the current session offset.
            /// </summary>
            public int InOffset;
        }
    }
}
