/*
 * Draws two step-like lines from moving averages of highs and lows, showing one side at a time. On
 * each bar DoCalcAndPlaceValue uses the averages as they stood before that bar, either an EMA held
 * in CurrentState or a simple average from the two queues. A close above the high average switches
 * to long, a close below the low average switches to short, and a close in between keeps the last
 * mode. Long mode plots the low average on the long line and short mode plots the high average on
 * the short line, while the idle line gets 0, which the series hide. State and queues are saved
 * and restored together, and ClearState needs the period from SetValues.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable()]
    public class Ind_GannHiLo : Indicator
    {
        /// <summary>
        /// The ValueNames order matches series 0 (short) and series 1 (long), which Recalculate
        /// reads.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader rr = new IndFileHeader();
                rr.ID = "GannHiLo";
                rr.Name = "Gann HiLo";
                rr.ShortName = "GHL";
                rr.CompiledType = typeof(Ind_GannHiLo);
                rr.Version = new Version(1, 0, 0, 0);
                rr.Description = "Gann Hi/Lo - developed by Robert Krausz. Trend-following, shows trend’s direction and helps entry signals.";
                rr.MoreInfoURL = "";
                rr.ValueNames = new List<string>() { "Short", "Long" };
                return rr;
            }
        }
        public static IndicatorShowType ShowTypeREF => IndicatorShowType.OnMain;
        public const int ID_Period = 1;
        public const int ID_MA = 2;
        /// <summary>
        /// ID_ColorTop styles the short line and ID_ColorBot the long line, in SetValues, in the
        /// legend and in the shown values.
        /// </summary>
        public const int ID_ColorTop = 100_200;
        public const int ID_ColorBot = 100_201;

        State SavedState;

        State CurrentState;
        /// <summary>
        /// Rolling windows of the last period highs and lows, used only by the SMA type; both are
        /// created in ClearState.
        /// </summary>
        StateFIFOQueue HighBuffer;
        StateFIFOQueue LowBuffer;

        FastLine ShortSeries;
        FastLine LongSeries;
        int period;
        int whichMA;
        /// <summary>
        /// EMA weight of 2 / (period + 1); the default period 3 gives 0.5.
        /// </summary>
        double fMult;

        public Ind_GannHiLo()
        {
            IndComboItem[] c2 =
            {
                new IndComboItem(0, "EMA"),
                new IndComboItem(1, "SMA"),
            };
            IndParamCollection p1 = new IndParamCollection();
            // Period ranges from 1 to 5000 with a default of 3, and is used by both MA types.
            p1.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 5000, 3, 1));
            p1.Add(IndParamDef.NewComboBoxParam(ID_MA, "MA Type", 0, c2));
            p1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorBot, "Long", Color.Empty));
            p1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTop, "Short", Color.Empty));

            this.ParamDefinitions = p1;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams => string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);

        public override string ShortNameWithParams => string.Format("^^{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);

        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            long value = ParamValues[ID_Period].LongValue;
            return string.Format("{0}", value);
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            whichMA = ParamValues[ID_MA].IntValue;
            fMult = 2.0 / (period + 1.0);

            ShortSeries = (FastLine)PassedSeries[0];
            LongSeries = (FastLine)PassedSeries[1];
            // Hidden zeros let the idle line vanish, because DoCalcAndPlaceValue writes 0 to
            // whichever line is not active.
            ShortSeries.ShowZeros = false;
            LongSeries.ShowZeros = false;

            SetColorThicknessStyle(ShortSeries, ID_ColorTop, false);
            SetColorThicknessStyle(LongSeries, ID_ColorBot, false);
        }

        /// <summary>
        /// prevShort and prevLong hold the value each line got on the last bar, or 0 when that line
        /// was idle. They let a line run one bar past a switch.
        /// </summary>
        struct State
        {
            public double prevEMAH;
            public double prevEMAL;
            public bool GoingLong;
            public double prevShort, prevLong;
        }

        /// <summary>
        /// Starts in long mode and recreates both queues at the current period.
        /// </summary>
        public override void ClearState()
        {
            HighBuffer = new StateFIFOQueue(period);
            LowBuffer = new StateFIFOQueue(period);
            CurrentState.GoingLong = true;
            CurrentState.prevEMAH = 0;
            CurrentState.prevEMAL = 0;
        }

        /// <summary>
        /// Restores the mode, the EMAs and both queues from the last SaveState snapshot as one
        /// unit.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            HighBuffer.RestoreState();
            LowBuffer.RestoreState();
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            HighBuffer.SaveState();
            LowBuffer.SaveState();
        }

        /// <summary>
        /// The EMA warm-up for the period is requested with either MA type.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue);
        }
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double MAHi = 0, MALo = 0, MA;
            switch (whichMA)
            {
                case 0:
                    // The first bar, detected by an empty long series, uses its own high and low
                    // and seeds both EMAs with them.
                    if (LongSeries.Count == 0)
                    {
                        MAHi = candle.High;
                        MALo = candle.Low;
                        CurrentState.prevEMAH = MAHi;
                        CurrentState.prevEMAL = MALo;
                    }
                    else
                    {
                        // The value used is the EMA before this bar's update, so the bar is judged
                        // against averages of earlier bars. Example: with period 3, an EMA high of
                        // 10 and a bar high of 12, the bar uses 10 and the EMA then becomes 11.
                        MAHi = CurrentState.prevEMAH;
                        MALo = CurrentState.prevEMAL;
                        CurrentState.prevEMAH = CurrentState.prevEMAH + fMult * (candle.High - CurrentState.prevEMAH);
                        CurrentState.prevEMAL = CurrentState.prevEMAL + fMult * (candle.Low - CurrentState.prevEMAL);
                    }
                    break;
                case 1:
                    if (LongSeries.Count == 0)
                    {
                        MAHi = candle.High;
                        MALo = candle.Low;
                    }
                    else
                    {
                        // The averages are read before this bar is queued, so the current bar is
                        // again left out.
                        MAHi = HighBuffer.Average;
                        MALo = LowBuffer.Average;
                    }
                    HighBuffer.Add(candle.High);
                    LowBuffer.Add(candle.Low);
                    break;
            }
            // Example: with averages of 12 high and 10 low, a close of 13 goes long, a close of 9
            // goes short, and a close of 11 keeps the current mode.
            if (candle.Close > MAHi)
            {
                CurrentState.GoingLong = true;
                SetLinePoint(LongSeries, xCoord, MALo);
                // On the bar that turns long, the short line receives its previous value once
                // more, so it ends at the switch bar. After that prevShort is 0 and the short line
                // stays hidden.
                SetLinePoint(ShortSeries, xCoord, CurrentState.prevShort);
                CurrentState.prevShort = 0;
                CurrentState.prevLong = MALo;
            }
            else if (candle.Close < MALo)
            {
                CurrentState.GoingLong = false;
                // Mirror of the long switch: on the bar that turns short, the long line gets its
                // last value once more.
                SetLinePoint(LongSeries, xCoord, CurrentState.prevLong);
                SetLinePoint(ShortSeries, xCoord, MAHi);
                CurrentState.prevShort = MAHi;
                CurrentState.prevLong = 0;
            }
            else if (CurrentState.GoingLong)
            {
                // Inside the band the last mode continues, and its line keeps following the
                // average.
                SetLinePoint(LongSeries, xCoord, MALo);
                SetLinePoint(ShortSeries, xCoord, CurrentState.prevShort);
                CurrentState.prevShort = 0;
                CurrentState.prevLong = MALo;
            }
            else
            {
                SetLinePoint(LongSeries, xCoord, CurrentState.prevLong);
                SetLinePoint(ShortSeries, xCoord, MAHi);
                CurrentState.prevShort = MAHi;
                CurrentState.prevLong = 0;
            }
        }

        /// <summary>
        /// Legend swatch: a thin strip at the top in the short color and one at the bottom in the
        /// long color, filled with no outline.
        /// </summary>
        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;
            ParVal v1 = ParamValues[ID_ColorTop];
            g.Brush.Color = v1.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + 1, R.Right, R.Top + 3);
            v1 = ParamValues[ID_ColorBot];
            g.Brush.Color = v1.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 3, R.Right, R.Bottom - 1);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // Series 0 is the short line and series 1 the long line. Each shows its last value,
            // which is 0 while that line is idle, and 0 is also shown when the series is empty.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0);
            ColorForValueToShow[0] = ID_ColorTop;
            ValueToShow[1] = (series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0);
            ColorForValueToShow[1] = ID_ColorBot;
        }
    }
}
