/*
 * Computes a two-histogram oscillator from three moving averages of a chosen candle value, each
 * with its own period and forward shift. SetValues reads the parameters and the two Bar series.
 * ClearState then sizes the averaging and shift queues from those values. DoCalcAndPlaceValue runs
 * per candle: it updates each average, pushes it into its shift queue, and plots the absolute gap
 * between the first two averages upward and the gap between the last two downward. SaveState and
 * RestoreState snapshot and roll back the queues, running averages and previous bar heights
 * together, so a candle can be recomputed from the same starting point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Gator Oscillator
    /// </summary>
    [Serializable()]
    public class Ind_GatorOscillator : Indicator
    {
        /// <summary>
        /// Builds a fresh header on every read; the two ValueNames entries line up with the two Bar
        /// series added in the constructor, top first.
        /// </summary>
        new public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader h = new IndFileHeader();

                h.ID = "GatorOsc";
                h.Name = "Gator Oscillator";
                h.ShortName = "GO";
                h.CompiledType = typeof(Ind_GatorOscillator);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = "Gator Oscillator - by Bill Williams.";
                h.MoreInfoURL = "https://www.ifcmarkets.com/pdf_files/forexbook/en/Trading-Indicators-by-Bill-Williams-eBook.pdf";

                h.ValueNames = new List<string>();
                h.ValueNames.Add("Top Bar");
                h.ValueNames.Add("Btm Bar");

                return h;
            }
        }

        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        /// <summary>
        /// Parameter IDs used as keys into ParamValues; the period and shift pairs are read back in
        /// jaw, teeth, lips order into slots 0, 1 and 2 of Period and Shift.
        /// </summary>
        public const int ID_Jaw = 1;
        public const int ID_JawShift = 2;
        public const int ID_Teeth = 3;
        public const int ID_TeethShift = 4;
        public const int ID_Lips = 5;
        public const int ID_LipsShift = 6;
        public const int ID_BasedOn = 7;
        public const int ID_MA = 8;

        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;

        /// <summary>
        /// Previous bar heights used to pick the up or down color; SavedState is the copy taken by
        /// SaveState.
        /// </summary>
        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Running EMA or SMMA value per average, slot 0 jaw, 1 teeth, 2 lips; the SMA and WMA
        /// choices never touch it.
        /// </summary>
        public double[] EMA = new double[3];        // position of EMA for each MA
        public double[] SavedEMA = new double[3];

        #region State Variables

        /// <summary>
        /// Being a struct, assigning it in SaveState and RestoreState copies every field, so the
        /// saved and current copies share nothing.
        /// </summary>
        private struct State
        {
            public double prevval;       // previous value of line

            public double prevtop;       // previous value of line
            public double prevbot;       // previous value of line
        }

        #endregion

        #region Hidden Variables

        private Bar TopBar, BotBar;   // chart series onto which we plot our line

        /// <summary>
        /// Averaging windows of Period[i] values used by the SMA and WMA choices; all are created
        /// in ClearState.
        /// </summary>
        private FIFOQueue[] SavedBuffer = new FIFOQueue[3];
        private FIFOQueue[] Buffer = new FIFOQueue[3];

        private int[] Period = new int[3];
        /// <summary>
        /// Smoothing factor 2/(Period+1) per average; for a period of 13 that is 2/14, about
        /// 0.1429.
        /// </summary>
        private double[] fEMA = new double[3];

        private int basedOn;                         // candle value to base MAs on. 
        private int ma;                            // which MA to use
        private double[] Shift = new double[3];

        private Color ColorUp;
        private Color ColorDn;

        /// <summary>
        /// Delay lines holding Shift+1 averages each, so the entry read as First is treated as the
        /// average from Shift candles back once the queue is full.
        /// </summary>
        private FIFOQueue[] ShiftBuffer = new FIFOQueue[3];
        private FIFOQueue[] SavedShiftBuffer = new FIFOQueue[3];

        #endregion

        /// <summary>
        /// Defaults are periods 13, 8 and 5 with shifts 8, 5 and 3, and MA choice 2 (SMMA). Two Bar
        /// series are requested; SetValues takes the first as TopBar and the second as BotBar.
        /// </summary>
        public Ind_GatorOscillator()
        {
            IndParamCollection p = new IndParamCollection();

            p.Add(IndParamDef.NewIntegerSpinParam(ID_Jaw, "Jaw", 1, 5000, 13, 1, "12345678"));
            p.Add(IndParamDef.NewFloatSpinParam(ID_JawShift, "Jaw Shift", -100, 100, 8, 1, "12345678"));
            p.Add(IndParamDef.NewIntegerSpinParam(ID_Teeth, "Teeth", 1, 5000, 8, 1, "12345678"));
            p.Add(IndParamDef.NewFloatSpinParam(ID_TeethShift, "Teeth Shift", -100, 100, 5, 1, "12345678"));
            p.Add(IndParamDef.NewIntegerSpinParam(ID_Lips, "Lips", 1, 5000, 5, 1, "12345678"));
            p.Add(IndParamDef.NewFloatSpinParam(ID_LipsShift, "Lips Shift", -100, 100, 3, 1, "12345678"));
            p.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 4, StandardBasedOnItems));
            IndComboItem[] items = new IndComboItem[]{ new IndComboItem(0, "SMA"), new IndComboItem(1, "EMA"), new IndComboItem(2, "SMMA"), new IndComboItem(3, "WMA") };
            p.Add(IndParamDef.NewComboBoxParam(ID_MA, "MA to use", 2, items));
            p.Add(IndParamDef.NewColorStyleThicknessParam(Ind_GatorOscillator.ID_ColorUp, "Positive", new MTColor(3), 0, DashStyle.Solid, false));
            p.Add(IndParamDef.NewColorStyleThicknessParam(Ind_GatorOscillator.ID_ColorDown, "Negative", new MTColor(4), 0, DashStyle.Solid, false));

            ParamDefinitions = p;

            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Bar);

            ValueToShow = null;
            ColorForValueToShow = null;
        }

        public override string LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(null), CurrentIndFileHeaderREF.Name); } }
        public override string ShortNameWithParams { get { return String.Format("{1}({0})", ShortParamsString(null), CurrentIndFileHeaderREF.ShortName); } }

        public override string ParamsString(CultureInfo culture = null)
        {
            return ShortParamsString(culture);
        }

        /// <summary>
        /// Builds text such as 13+8,8+5,5+3 from each average's period and shift; the shift is
        /// rounded to an integer by Convert.ToInt32 before formatting.
        /// </summary>
        public string ShortParamsString(CultureInfo culture = null)
        {
            StringBuilder sb = new StringBuilder();
            int[] periodIDs = new int[] { ID_Jaw, ID_Teeth, ID_Lips };
            int[] shiftIDs = new int[] { ID_JawShift, ID_TeethShift, ID_LipsShift };

            for (int i = 0; i < 3; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                int shift = Convert.ToInt32(ParamValues[shiftIDs[i]].FloatValue);
                sb.AppendFormat("{0}{1}{2}", ParamValues[periodIDs[i]].LongValue.ToString(), "+", shift.ToString("##0.###", culture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Must run before ClearState, which sizes its queues from the Period and Shift values
        /// copied here. PassedSeries entries are cast to Bar, so both must be bar series in the
        /// order the constructor added them.
        /// </summary>
        protected override void SetValues()
        {
            basedOn = ParamValues[ID_BasedOn].IntValue;
            Period[0] = ParamValues[ID_Jaw].IntValue;
            Period[1] = ParamValues[Ind_GatorOscillator.ID_Teeth].IntValue;
            Period[2] = ParamValues[ID_Lips].IntValue;
            Shift[0] = ParamValues[ID_JawShift].FloatValue;
            Shift[1] = ParamValues[ID_TeethShift].FloatValue;
            Shift[2] = ParamValues[ID_LipsShift].FloatValue;
            ma = ParamValues[ID_MA].IntValue;

            TopBar = (Bar)PassedSeries[0];
            BotBar = (Bar)PassedSeries[1];

            CurrentState.prevval = 0;

            string styleID = "DEFAULT";
            if (this.Parent != null)
            {
                styleID = Parent.ColorSetID;
            }

            ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(styleID);
            ColorDn = ParamValues[ID_ColorDown].ColorValue.GetColor(styleID);

            // On the main chart both bar colors are faded halfway toward the background color.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorUp = (ColorUp).Fade(ChartColors.Back1, 0.5D);
                ColorDn = (ColorDn).Fade(ChartColors.Back1, 0.5D);
            }
        }


        #region State Functions

        /// <summary>
        /// Recreates every queue and resets the running averages to zero; a shift of 8, for
        /// example, gives a 9-slot shift queue pre-filled with zeros.
        /// </summary>
        public override void ClearState()
        {
            for (int i = 0; i < 3; i++)
            {
                Buffer[i] = new FIFOQueue(Period[i]);
                SavedBuffer[i] = new FIFOQueue(Period[i]);
                ShiftBuffer[i] = new FIFOQueue(Convert.ToInt32(Shift[i]) + 1);
                SavedShiftBuffer[i] = new FIFOQueue(Convert.ToInt32(Shift[i]) + 1);
                ShiftBuffer[i].FillWithZeros();
                SavedShiftBuffer[i].FillWithZeros();

                ShiftBuffer[i].FillWithZeros();
                SavedShiftBuffer[i].FillWithZeros();

                fEMA[i] = 2D / (Period[i] + 1D);
            }

            EMA = new double[3];
            SavedEMA = new double[3];
        }

        /// <summary>
        /// Copies the SaveState snapshot back into the working queues, running averages and
        /// previous heights; the CopyTo direction here is saved to working, the reverse of
        /// SaveState.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            for (int i = 0; i < 3; i++)
            {
                SavedBuffer[i].CopyTo(Buffer[i]);
                SavedShiftBuffer[i].CopyTo(ShiftBuffer[i]);
                EMA[i] = SavedEMA[i];
            }
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            for (int i = 0; i < 3; i++)
            {
                Buffer[i].CopyTo(SavedBuffer[i]);
                ShiftBuffer[i].CopyTo(SavedShiftBuffer[i]);
                SavedEMA[i] = EMA[i];
            }
        }

        #endregion       

        #region Overriding Indicator Funcs

        /// <summary>
        /// Takes the largest of the three periods after each passes through AdjustForEMA; the
        /// shifts are not added.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(AdjustForEMA(ParamValues[ID_Lips].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_Jaw].IntValue), AdjustForEMA(ParamValues[ID_Teeth].IntValue)));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // The switch below tests this.ma because the local array named ma shadows that field.
            double value = GetCandleValue(candle, basedOn);
            double[] ma = new double[3];
            double[] av = new double[4];

            for (int i = 0; i < 3; i++)
            {
                switch (this.ma)
                {
                    case 3:
                        Buffer[i].Add(value);
                        ma[i] = Buffer[i].WeightedAverage;
                        break;
                    case 0:
                        Buffer[i].Add(value);
                        ma[i] = (Buffer[i]).Average;
                        break;
                    case 1:
                        // Seeds the running value with the candle's own value when a full
                        // recalculation starts on an empty series; otherwise the value is blended
                        // in with factor fEMA.
                        if (FullRecalc == true && TopBar.XValues.Count == 0)
                        {
                            EMA[i] = value;
                        }
                        else
                        {
                            EMA[i] = EMA[i] + fEMA[i] * (value - EMA[i]);
                        }
                        ma[i] = EMA[i];
                        break;
                    case 2:
                        if (FullRecalc == true && TopBar.XValues.Count == 0)
                        {
                            EMA[i] = value;
                        }
                        else
                        {
                            // Smoothed average, e.g. with period 5, a previous value of 10 and a
                            // new value of 15: (10*4+15)/5 = 11.
                            EMA[i] = (EMA[i] * (Period[i] - 1) + value) / Period[i];
                        }
                        ma[i] = EMA[i];
                        break;
                }
                // Every average enters its delay line whatever the method, so the plotted gaps
                // come from First rather than from ma[i].
                ShiftBuffer[i].Add(ma[i]);
            }

            // Until all three delay lines report Full, both bars are drawn at zero and the
            // previous heights reset to zero, so the first real bars are compared against zero and
            // take the up color.
            if (!ShiftBuffer[0].Full || !ShiftBuffer[1].Full || !ShiftBuffer[2].Full)
            {
                SetBarPoint(TopBar, xCoord, 0, ColorUp);
                SetBarPoint(BotBar, xCoord, 0, ColorUp);

                CurrentState.prevtop = 0;
                CurrentState.prevbot = 0;
            }
            else
            {
                // Upper bar is the gap between shifted jaw and teeth; lower bar is the gap between
                // teeth and lips, plotted as a negative value below the zero line.
                double top = Math.Abs(ShiftBuffer[0].First - ShiftBuffer[1].First);
                double bot = Math.Abs(ShiftBuffer[1].First - ShiftBuffer[2].First);

                // A bar takes the up color when it is at least as tall as the previous one; e.g.
                // 0.5 after 0.4 is up, 0.3 after 0.4 is down.
                SetBarPoint(TopBar, xCoord, top, (top >= CurrentState.prevtop ? ColorUp : ColorDn));
                SetBarPoint(BotBar, xCoord, -bot, (bot >= CurrentState.prevbot ? ColorUp : ColorDn));

                CurrentState.prevtop = top;
                CurrentState.prevbot = bot;
            }
        }

        /// <summary>
        /// Returns one grid line at zero, labelled with the format "0".
        /// </summary>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            double[] gridarray = new double[1];
            gridarray[0] = 0.0;
            SpecialFormat = "0";
            return gridarray;
        }

        /// <summary>
        /// Defers entirely to BaseRecalculate with the same arguments.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, Boolean FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }

        #endregion
    }
}
