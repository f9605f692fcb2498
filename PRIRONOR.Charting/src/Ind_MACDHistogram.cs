/*
 * Plots the MACD histogram. Two moving averages of a chosen candle value are subtracted to give
 * macd, and a smoothed signal of macd is subtracted from it in turn. The result is drawn both as
 * an area series and as a bar series, and the Bar Histogram parameter picks which one is visible.
 * The averages are simple buffer averages, exponential, or a zero-lag form that feeds 2*value -
 * Buffer.First into an EMA step. SetValues reads parameters and series, and ClearState sizes the
 * buffers from the periods it set. DoCalcAndPlaceValue advances the state once per candle, and
 * Recalculate publishes the last histogram value.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Globalization;
using Steema.TeeChart.Styles;
using System.Windows.Forms;

using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable()]
    public class Ind_MACDHistogram : Indicator
    {
        #region Static Properties

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();

                hdr.ID = "MACDHIST";
                hdr.Name = "MACD Histogram";
                hdr.ShortName = "MACDh";
                hdr.CompiledType = typeof(Ind_MACDHistogram);
                hdr.Version = new System.Version(1, 0, 0, 0);
                hdr.ValueNames = new List<String>()
                {
                     "Histogram"
                };

                return hdr;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        #endregion

        /// <summary>
        /// Area form of the histogram, taken from PassedSeries[0]; its high and low fills carry the
        /// positive and negative colors.
        /// </summary>
        private HighLow BandLine;
        /// <summary>
        /// Bar form of the histogram, taken from PassedSeries[1]; each bar gets its color from the
        /// sign of its value.
        /// </summary>
        private Bar Bars;
        private int MA1period;
        private int MA2period;
        private int SmoothPeriod;
        /// <summary>
        /// EMA weights, set to 2/(period+1) in SetValues.
        /// </summary>
        private double EmaMult1;
        private double EmaMult2;
        private double EmaSmooth;
        /// <summary>
        /// Holds the MA Type combo value, which is compared with MAType values to choose the
        /// averaging arithmetic.
        /// </summary>
        private int UseSMA;
        private int basedOn;

        #region local variables
        /// <summary>
        /// Copies of Buffer1–3 kept for SaveState and RestoreState. Buffer1 and Buffer2 hold candle
        /// values for the two averages, and Buffer3 holds macd values for the signal.
        /// </summary>
        private FIFOQueue SavedBuffer1;
        private FIFOQueue SavedBuffer2;
        private FIFOQueue SavedBuffer3;
        private FIFOQueue Buffer1;
        private FIFOQueue Buffer2;
        private FIFOQueue Buffer3;
        /// <summary>
        /// Because State is a struct, assigning between these copies all three doubles, so
        /// SavedState is a true snapshot.
        /// </summary>
        private State SavedState, CurrentState;
        private Color PosColor;
        private Color NegColor;
        #endregion

        public Ind_MACDHistogram()
        {
            // Parameters are looked up later by the ID constants below. Periods range from 1 to
            // 10000, with defaults 12, 26 and 9.
            IndParamCollection HLParamDef = new IndParamCollection();
            HLParamDef.Add(IndParamDef.NewIntegerSpinParam(ID_MA1, "MA1", 1, 10000, 12, 1, "12345678"));
            HLParamDef.Add(IndParamDef.NewIntegerSpinParam(ID_MA2, "MA2", 1, 10000, 26, 1, "12345678"));
            HLParamDef.Add(IndParamDef.NewIntegerSpinParam(ID_Smooth, "Smooth", 1, 10000, 9, 1, "12345678"));
            HLParamDef.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

            IndComboItem[] MATypeDef = new IndComboItem[]
            {
                new IndComboItem((int)MAType.EMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.EMA)),
                new IndComboItem((int)MAType.SMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.SMA)),
                new IndComboItem((int)MAType.ZLMA, PRIRONOR.Util.EnumUtil.GetEnumString(MAType.ZLMA))
            };
            HLParamDef.Add(IndParamDef.NewCheckBoxParam(ID_BarHistogram, "Bar Histogram", 0, false));
            HLParamDef.Add(IndParamDef.NewComboBoxParam(ID_UseSMA, "MA Type", 0, MATypeDef));

            // The two colors are stored under IDs 100200 and 100201, which Recalculate also
            // reports through ColorForValueToShow.
            HLParamDef.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive Hist.", new MTColor(1), false));
            HLParamDef.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative Hist.", new MTColor(2), false));

            this.ParamDefinitions = HLParamDef;

            SeriesTypeList.Add(IndSeriesTypes.Area);
            SeriesTypeList.Add(IndSeriesTypes.Bar);

            HighlightFlag_DetectBand = true;

            // One slot each, matching the single value name "Histogram".
            this.ValueToShow = new double[1];
            this.ColorForValueToShow = new int[1];
        }


        public const int ID_MA1 = 1;
        public const int ID_MA2 = 2;
        public const int ID_Smooth = 3;
        public const int ID_UseSMA = 4;
        public const int ID_BasedOn = 5;
        public const int ID_BarHistogram = 6;

        public const int ID_ColorPositive = 100200;
        public const int ID_ColorNegative = 100201;

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("MACDh({0})", ParamsStringWithColors());
            }
        }

        /// <summary>
        /// Produces "MA1,MA2,Smooth", for example "12,26,9" with defaults. The literal indices 2
        /// and 3 equal ID_MA2 and ID_Smooth.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2}", ParamValues[ID_MA1].LongValue.ToString(), ParamValues[2].LongValue.ToString(), ParamValues[3].LongValue.ToString());
        }

        private string ParamsStringWithColors(CultureInfo culture = null)
        {
            return string.Format("^1{0},{1},^2{2}^0", ParamValues[ID_MA1].LongValue.ToString(), ParamValues[2].LongValue.ToString(), ParamValues[3].LongValue.ToString());
        }

        protected override void SetValues()
        {
            // Periods are clamped to at least 1, so the EMA weights stay at or below 1 and the
            // buffer sizes stay positive.
            MA1period = Math.Max(ParamValues[ID_MA1].IntValue, 1);
            MA2period = Math.Max(ParamValues[2].IntValue, 1);
            SmoothPeriod = Math.Max(ParamValues[3].IntValue, 1);
            this.basedOn = ParamValues[5].IntValue;
            this.UseSMA = ParamValues[4].IntValue;
            BandLine = (HighLow)PassedSeries[0];
            Bars = (Bar)PassedSeries[1];

            // With defaults: 12 gives 2/13 ≈ 0.154, 26 gives 2/27 ≈ 0.074, and 9 gives 0.2.
            EmaMult1 = 2.0 / (MA1period + 1);
            EmaMult2 = 2.0 / (MA2period + 1);
            EmaSmooth = 2.0 / (SmoothPeriod + 1);

            // The highlight-band color wins first, then black when scanning, and otherwise the
            // parameter color for the chart's color set.
            NegColor = UseColorHighlightBand ? SettingsSelectedColor : 
                       IsForScan ? Color.Black :
                       ParamValues[100201].ColorValue.GetColor(Parent.ColorSetID);

            PosColor = UseColorHighlightBand ? SettingsSelectedColor : 
                       IsForScan ? Color.Black :
                       ParamValues[100200].ColorValue.GetColor(Parent.ColorSetID);

            Color fl = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;

            // On the main chart, all three colors are faded halfway toward the background.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                NegColor = NegColor.Fade(ChartColors.Back1, 0.5);
                PosColor = PosColor.Fade(ChartColors.Back1, 0.5);
                fl = fl.Fade(ChartColors.Back1, 0.5);
            }

            // With the checkbox at 0 the area shows and the bars are hidden; at 1 it is the
            // reverse.
            BandLine.HiddenByIndividualIndicator = ParamValues[6].IntValue != 0;
            Bars.HiddenByIndividualIndicator = !(ParamValues[6].IntValue == 1);

            if (BandLine != null && this.Parent != null)
            {                
                BandLine.Pen.Visible = false;
                BandLine.HighBrush.Visible = true;

                BandLine.HighPen.Color = fl;
                BandLine.HighPen.Width = highlightwidth();
                BandLine.LowPen.Color = fl;
                BandLine.LowPen.Width = highlightwidth();
                BandLine.LowPen.Visible = false;

                ParVal colorpos = ParamValues[100200];
                BandLine.HighBrush.Color = PosColor;
                BandLine.HighBrush.Visible = true;

                ParVal colorneg = ParamValues[100201];
                BandLine.LowBrush.Color = NegColor;
                BandLine.LowBrush.Visible = true;
            }
        }

        public override void ClearState()
        {
            // Buffers are created only for UseSMA 1 or ZLMA. The EMA arithmetic never reads them,
            // and the save and restore methods check for null before copying.
            if (UseSMA == 1)
            {
                Buffer1 = new FIFOQueue(MA1period);
                Buffer2 = new FIFOQueue(MA2period);
                Buffer3 = new FIFOQueue(SmoothPeriod);

                SavedBuffer1 = new FIFOQueue(MA1period);
                SavedBuffer2 = new FIFOQueue(MA2period);
                SavedBuffer3 = new FIFOQueue(SmoothPeriod);
            }
            else
                if (UseSMA == (int)MAType.ZLMA)
                {
                // Zero-lag buffers hold (period-1)/2+1 values using integer division, so 12 gives
                // 6, 26 gives 13 and 9 gives 5.
                Buffer1 = new FIFOQueue((MA1period - 1) / 2 + 1);
                Buffer2 = new FIFOQueue((MA2period - 1) / 2 + 1);
                Buffer3 = new FIFOQueue((SmoothPeriod - 1) / 2 + 1);

                SavedBuffer1 = new FIFOQueue((MA1period - 1) / 2 + 1);
                SavedBuffer2 = new FIFOQueue((MA2period - 1) / 2 + 1);
                SavedBuffer3 = new FIFOQueue((SmoothPeriod - 1) / 2 + 1);
            }
        }

        /// <summary>
        /// Copies run from the saved queues into the working ones, the reverse direction of
        /// SaveState.
        /// </summary>
        protected override void RestoreState()
        {
            if (SavedBuffer1 != null)
                SavedBuffer1.CopyTo(Buffer1);
            if (SavedBuffer2 != null)
                SavedBuffer2.CopyTo(Buffer2);
            if (SavedBuffer3 != null)
                SavedBuffer3.CopyTo(Buffer3);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            if (Buffer1 != null)
                Buffer1.CopyTo(SavedBuffer1);
            if (Buffer2 != null)
                Buffer2.CopyTo(SavedBuffer2);
            if (Buffer3 != null)
                Buffer3.CopyTo(SavedBuffer3);
            SavedState = CurrentState;
        }

        /// <summary>
        /// Takes the largest AdjustForEMA result over the three raw, unclamped period parameters.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(
                Math.Max(AdjustForEMA(ParamValues[ID_MA1].IntValue), AdjustForEMA(ParamValues[2].IntValue)),
                AdjustForEMA(ParamValues[3].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double value = GetCandleValue(candle, basedOn);
            double ema1;
            double ema2;
            double sig;

            // SMA mode stores rolling buffer averages in the lastEMA fields, so the later code
            // treats all modes alike.
            if (UseSMA == (int)MAType.SMA)
            {
                Buffer1.Add(value);
                Buffer2.Add(value);
                CurrentState.lastEMA1 = Buffer1.Average;
                CurrentState.lastEMA2 = Buffer2.Average;
            }
            else
                if (UseSMA == (int)MAType.EMA)
            {
                // A full recalculation with both series still empty marks the first point. Both
                // averages are seeded with the value, so macd starts at 0.
                if (FullRecalc &&
                    BandLine.XValues.Count == 0 && Bars.XValues.Count == 0)
                {
                    CurrentState.lastEMA1 = value;
                    CurrentState.lastEMA2 = value;
                }
                else
                {
                    // Standard EMA step. For example, with lastEMA1 = 100, value = 113 and weight
                    // 2/13, the new value is 100 + 13*2/13 = 102.
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (value - CurrentState.lastEMA1);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * (value - CurrentState.lastEMA2);
                }
            }
            else
                if (UseSMA == (int)MAType.ZLMA)
            {
                Buffer1.Add(value);
                Buffer2.Add(value);
                if (FullRecalc &&
                    BandLine.XValues.Count == 0 && Bars.XValues.Count == 0)
                {
                    CurrentState.lastEMA1 = value;
                    CurrentState.lastEMA2 = value;
                }
                else
                {
                    // The zero-lag step moves toward 2*value - Buffer1.First instead of value
                    // alone.
                    CurrentState.lastEMA1 = CurrentState.lastEMA1 + EmaMult1 * (2 * value - Buffer1.First - CurrentState.lastEMA1);
                    CurrentState.lastEMA2 = CurrentState.lastEMA2 + EmaMult2 * (2 * value - Buffer2.First - CurrentState.lastEMA2);
                }
            }

            ema1 = CurrentState.lastEMA1;
            ema2 = CurrentState.lastEMA2;

            // macd is the first average minus the second, so with defaults it is the 12-period
            // average minus the 26-period one.
            double macd = ema1 - ema2;

            // In SMA mode, the buffer average set here is the signal; the EMA step below is
            // skipped.
            if (UseSMA == (int)MAType.SMA)
            {
                Buffer3.Add(macd);

                if (FullRecalc &&
                    BandLine.XValues.Count == 0 && Bars.XValues.Count == 0)
                    CurrentState.lastSig = macd;
                else
                    CurrentState.lastSig = Buffer3.Average;
            }

            // Only EMA reaches this step; at the first point the signal starts equal to
            // macd, which gives a histogram of 0.
            else if (UseSMA != (int)MAType.ZLMA)
            {
                if (FullRecalc &&
                    BandLine.XValues.Count == 0 && Bars.XValues.Count == 0)
                    CurrentState.lastSig = macd;
                else
                    CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (macd - CurrentState.lastSig);
            }
            else
            {
                // The zero-lag signal applies the same 2*x - First form to macd using Buffer3.
                Buffer3.Add(macd);
                if (FullRecalc &&
                    BandLine.XValues.Count == 0 && Bars.XValues.Count == 0)
                    CurrentState.lastSig = macd;
                else
                    CurrentState.lastSig = CurrentState.lastSig + EmaSmooth * (2 * macd - Buffer3.First - CurrentState.lastSig);
            }

            sig = CurrentState.lastSig;

            // The histogram is macd - sig. It is written to both series every time, and only their
            // visibility differs.
            SetAreaPoint(BandLine,xCoord, macd - sig);
            // Bars at zero or above get PosColor, and bars below zero get NegColor.
            SetBarPoint(Bars, xCoord, macd - sig, macd - sig >= 0 ? PosColor : NegColor);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, System.Collections.Generic.List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Reports the last Y value of the area series if it is active, otherwise that of the
            // bar series, or 0 when the chosen series is empty.
            if (series[0].Active)
                this.ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            else
                this.ValueToShow[0] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            // Stores the color parameter ID, not a color value, selected by the sign of the
            // reported value.
            this.ColorForValueToShow[0] = this.ValueToShow[0] >= 0 ? ID_ColorPositive : ID_ColorNegative;
        }
        /// <summary>
        /// Running values carried from one candle to the next: the two averages and the signal.
        /// </summary>
        private struct State
        {
            public double lastEMA1;
            public double lastEMA2;
            public double lastSig;
        }
    }
}
