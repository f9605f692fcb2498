using PRIRONOR.Shared;
using Steema.TeeChart;
using Steema.TeeChart.Functions;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Complete implementation of TRADE TREND MASTER 3 Wave indicator
	/// </summary>
	[Serializable]
    public class Ind_TTM3Wave : Indicator
	{
        #region Parameters related constants

        /// <summary>
        /// Parameter IDs are the keys into ParamValues, so changing a value here changes which
        /// stored parameter each wave reads.
        /// </summary>
        public const Int32 ID_BasePeriod = 1;
        public const Int32 ID_AFast = 2;
        public const Int32 ID_ASlow = 3;
        public const Int32 ID_BFast = 4;
        public const Int32 ID_BSlow = 5;
        public const Int32 ID_CFast = 6;
        public const Int32 ID_CSlow = 7;
        public const Int32 ID_BasedOn = 8;
        public const Int32 ID_ShowA = 9;
        public const Int32 ID_ShowB = 10;
        public const Int32 ID_ShowC = 11;
        public const Int32 ID_Misc = 12;
        public const Int32 ID_Lines = 13;
        /// <summary>
        /// The six color IDs must stay consecutive from ID_ColorA1, because SetValues and
        /// Recalculate reach them as ID_ColorA1 + i for waves 0 to 5.
        /// </summary>
        public const Int32 ID_ColorA1 = 100200;
        public const Int32 ID_ColorA2 = 100201;
        public const Int32 ID_ColorB1 = 100202;
        public const Int32 ID_ColorB2 = 100203;
        public const Int32 ID_ColorC1 = 100204;
        public const Int32 ID_ColorC2 = 100205;
        #endregion

        #region Private fields
        private Int32 Base;
        private Int32[] Fast = new Int32[3];
        private Int32[] Slow = new Int32[3];
        /// <summary>
        /// Bars are slots rather than fixed waves: each candle, the visible waves are packed into
        /// Bars[0..] in drawing order, so Bars[i] can hold a different wave on every candle.
        /// </summary>
        private Bar[] Bars = new Bar[6];
        /// <summary>
        /// Lines[i] always holds the same wave, in the order A1, A2, B1, B2, C1, C2.
        /// </summary>
        private FastLine[] Lines = new FastLine[6];
        private Double BaseMult;
        private Double[] EmaMultFast = new Double[3];
        private Double[] EmaMultSlow = new Double[3];
        private Int32 basedOn;
        private Boolean ShowBars = true;
        private Color[] BColor = new Color[6];
        private Double[] BarValue = new double[6];
        /// <summary>
        /// Holds 0 to 5 for a wave's color index, or -1 for a wave whose group is switched off.
        /// This array is sorted together with BarValue, so it is refilled on every candle.
        /// </summary>
        private Int32[] BarColor = new Int32[6]; // Index of the color of bar to show
        private Int32[] BarColorToShow = new Int32[6]; // Which of the 6 bar "rectangles" will be painted with color

        /// <summary>
        /// State is a struct, so assigning it copies every field. Save and Restore need no deep
        /// copy.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        #endregion

        #region Own constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public Ind_TTM3Wave()
		{
            IndParamCollection Params = new IndParamCollection();

            Params.Add(IndParamDef.NewIntegerSpinParam(ID_BasePeriod, "Base Period",
                                                       1, 10000, 8, 1, "12345678"));
            Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On",
                                                    0, StandardBasedOnItems));
            IndComboItem[] DigitColpaletteItems =
							{
								new IndComboItem(0, "Histogram"),
								new IndComboItem(1, "Line")
							};
            // 0 draws the six Bar series as a histogram and 1 draws the six FastLine series. The
            // lines are filled in both modes.
            Params.Add(IndParamDef.NewComboBoxParam(ID_Lines, "Show as", 0, DigitColpaletteItems));

            Params.Add(IndParamDef.NewIntegerSpinParam(ID_AFast, "A Fast",
                                           1, 10000, 34, 1, "12345678"));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_ASlow, "A Slow",
                                                       1, 10000, 55, 1, "12345678"));
            Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowA, "Show A", 1, false));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_BFast, "B Fast",
                                           1, 10000, 89, 1, "12345678"));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_BSlow, "B Slow",
                                                       1, 10000, 144, 1, "12345678"));
            Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowB, "Show B", 1, false));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_CFast, "C Fast",
                                           1, 10000, 233, 1, "12345678"));
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_CSlow, "C Slow",
                                                       1, 10000, 377, 1, "12345678"));
            Params.Add(IndParamDef.NewCheckBoxParam(ID_ShowC, "Show C", 1, false));

            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorA1, "Wave A1", Color.Green, 0, DashStyle.Solid));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorA2, "Wave A2", Color.Goldenrod, 0, DashStyle.Solid));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorB1, "Wave B1", Color.Magenta, 0, DashStyle.Solid));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorB2, "Wave B2", Color.Blue, 0, DashStyle.Solid));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorC1, "Wave C1", Color.Red, 0, DashStyle.Solid));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorC2, "Wave C2", Color.DarkOrange, 0, DashStyle.Solid));

            ParamDefinitions = Params;

            #region Series Types

            // Series order is fixed: PassedSeries 0 to 5 are the bars and 6 to 11 are the lines.
            // SetValues and Recalculate index them that way.
            SeriesTypeList.Add(IndSeriesTypes.Bar);     //Wave A1
            SeriesTypeList.Add(IndSeriesTypes.Bar);     //Wave A2
            SeriesTypeList.Add(IndSeriesTypes.Bar);     //Wave B1
            SeriesTypeList.Add(IndSeriesTypes.Bar);     //Wave B2
            SeriesTypeList.Add(IndSeriesTypes.Bar);     //Wave C1
            SeriesTypeList.Add(IndSeriesTypes.Bar);     //Wave C2
            SeriesTypeList.Add(IndSeriesTypes.Line);    //Wave A1
            SeriesTypeList.Add(IndSeriesTypes.Line);    //Wave A2
            SeriesTypeList.Add(IndSeriesTypes.Line);    //Wave B1
            SeriesTypeList.Add(IndSeriesTypes.Line);    //Wave B2
            SeriesTypeList.Add(IndSeriesTypes.Line);    //Wave C1
            SeriesTypeList.Add(IndSeriesTypes.Line);    //Wave C2

            #endregion

            HighlightFlag_DetectBand = true;
            ValueToShow = new Double[6]; // Value that will be shown in legend - one value array per indicator
            ColorForValueToShow = new int[6]; // Index of the color to use when indicator is in legend - one array per indicator
            // Bar slots change wave from candle to candle, so the legend does not trace series 0
            // to 5 for color. It takes the value and color from ValueToShow and
            // ColorForValueToShow instead.
            SeriesNotToTrace = new List<int> { 0, 1, 2, 3, 4, 5 }; // I have black in legend for each of 6 wave series, but real color is used on the chart
        }
        #endregion

        #region Overridden properties      
        /// <summary>
        /// Long name of indicator with its values of parameters added, e.g. SMA(12).
        /// </summary>
        public override String LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        /// <summary>
        /// Short name of indicator with its values of parameters added, e.g. SMA(12).
        /// Using "^c" for data series identification in legend.
        /// DON'T USE "^:" sequence in this string
        /// </summary>
        public override String ShortNameWithParams
        {
            get
            {
                return String.Format("TTM3W({0})", ParamsStringWithColors());
            }
        }

        /// <summary>
        /// Returns string with values of indicator parameters only, e.g. "14" for SMA.
        /// </summary>
        public override String ParamsString(CultureInfo culture = null)
        {
            // Only enabled groups are listed. With the defaults and all groups on, this gives "8,
            // A:34,55 B:89,144 C:233,377".
            StringBuilder retSB = new StringBuilder();
            retSB.Append(ParamValues[ID_BasePeriod].LongValue.ToString()).Append(",");
            if (ParamValues[ID_ShowA].LongValue != 0) retSB.Append(" A:").Append(ParamValues[ID_AFast].LongValue.ToString()).Append(",").Append(ParamValues[ID_ASlow].LongValue.ToString());
            if (ParamValues[ID_ShowB].LongValue != 0) retSB.Append(" B:").Append(ParamValues[ID_BFast].LongValue.ToString()).Append(",").Append(ParamValues[ID_BSlow].LongValue.ToString());
            if (ParamValues[ID_ShowC].LongValue != 0) retSB.Append(" C:").Append(ParamValues[ID_CFast].LongValue.ToString()).Append(",").Append(ParamValues[ID_CSlow].LongValue.ToString());
            // Colors not needed, line colors are not shown in the names of indicators (so parameter strings) on chart to the user
            return retSB.ToString();
        }

        /// <summary>
        /// Returns string with indicator parameters for the short name; colors are not included
        /// </summary>
        private String ParamsStringWithColors(CultureInfo culture = null)
        {
            return ParamsString();
        }
        #endregion

        #region Overridden and new methods

        /// <summary>
        /// Sets needed values after instantiation and param value changes
        /// </summary>
        protected override void SetValues()
        {
            // A missing "Show as" value falls back to histogram mode.
            ShowBars = (ParamValues[ID_Lines]==null) ? true : (ParamValues[ID_Lines].IntValue == 0);
            if (ShowBars)
            {
                for (int i = 0; i < 6; i++) Bars[i] = (Bar)PassedSeries[i];
                // Hide bars
                int noneToShow = 0;
                if (ParamValues[ID_ShowA].IntValue == 0) noneToShow += 2;
                if (ParamValues[ID_ShowB].IntValue == 0) noneToShow += 2;
                if (ParamValues[ID_ShowC].IntValue == 0) noneToShow += 2;
                for (int i = 5; i >= 0; i--)
                {
                    if (i >= (6 - noneToShow)) Bars[i].HiddenByIndividualIndicator = true;
                    else Bars[i].HiddenByIndividualIndicator = false;
                }
            }
            for (int i = 0; i < 6; i++) Lines[i] = (FastLine)PassedSeries[i + 6];
            // Hide lines
            Lines[0].HiddenByIndividualIndicator = (ParamValues[ID_ShowA].IntValue == 0);
            Lines[1].HiddenByIndividualIndicator = (ParamValues[ID_ShowA].IntValue == 0);
            Lines[2].HiddenByIndividualIndicator = (ParamValues[ID_ShowB].IntValue == 0);
            Lines[3].HiddenByIndividualIndicator = (ParamValues[ID_ShowB].IntValue == 0);
            Lines[4].HiddenByIndividualIndicator = (ParamValues[ID_ShowC].IntValue == 0);
            Lines[5].HiddenByIndividualIndicator = (ParamValues[ID_ShowC].IntValue == 0);
            // Colors and style
            SetColorThicknessStyle(Lines[0], ID_ColorA1);
            SetColorThicknessStyle(Lines[1], ID_ColorA2);
            SetColorThicknessStyle(Lines[2], ID_ColorB1);
            SetColorThicknessStyle(Lines[3], ID_ColorB2);
            SetColorThicknessStyle(Lines[4], ID_ColorC1);
            SetColorThicknessStyle(Lines[5], ID_ColorC2);
            // Remaining params
            Base = ParamValues[ID_BasePeriod].IntValue;
            Fast[0] = ParamValues[ID_AFast].IntValue;
            Fast[1] = ParamValues[ID_BFast].IntValue;
            Fast[2] = ParamValues[ID_CFast].IntValue;
            Slow[0] = ParamValues[ID_ASlow].IntValue;
            Slow[1] = ParamValues[ID_BSlow].IntValue;
            Slow[2] = ParamValues[ID_CSlow].IntValue;
            // Standard EMA multiplier 2/(N+1). For the default base of 8 this is 2/9 ≈ 0.222, and
            // for A Fast 34 it is 2/35 ≈ 0.057.
            BaseMult = 2.0 / ((Double)Base + 1.0);
            for (int i = 0; i < 3; i++)
            {
                EmaMultFast[i] = 2.0 / ((Double)Fast[i] + 1.0);
                EmaMultSlow[i] = 2.0 / ((Double)Slow[i] + 1.0);
            }
            basedOn = ParamValues[ID_BasedOn].IntValue;
            // When scanning, every wave color is black. Otherwise the colors are resolved for the
            // parent chart's color set.
            for (int i = 0; i < 6; i++) BColor[i] = IsForScan ? Color.Black : ParamValues[ID_ColorA1 + i].ColorValue.GetColor(Parent.ColorSetID);
        }

        /// <summary>
        /// Clears private state (output values) of an indicator after finished recalculating.
        /// This is opportunity for an indicator to clear some private fields...
        /// Normally should be overriden, because in most cases some variables have to be cleared.
        /// Be sure to call this base method after clearing those variables ;)
        /// </summary>
        public override void ClearState()
        {
            CurrentState.EMA8 = 0;
            CurrentState.slowMA1 = 0;
            CurrentState.slowMA2 = 0;
            CurrentState.slowMA3 = 0;
            CurrentState.slowMA4 = 0;
            CurrentState.slowMA5 = 0;
            CurrentState.slowMA6 = 0;
            CurrentState.signal1 = 0;
            CurrentState.signal2 = 0;
            CurrentState.signal3 = 0;
            CurrentState.signal4 = 0;
            CurrentState.signal5 = 0;
            CurrentState.signal6 = 0;
        }

        /// <summary>
        /// Restore the last saved state
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        /// <summary>
        /// Saves last state in some private variable. Be sure to call this base method also!!
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Returns the number of bars from "the future" (to the left) of a bar that is needed for complete and correct calculations.
        /// E.g. Parabolic needs some bars from "the past" (to the right) to calculate its correct value.
        /// Used in backtesting, to disallow trading from the second bar of chart.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            // Warm-up length is the longest of the seven EMA periods, adjusted for EMA settling.
            // With the defaults this is based on 377.
            Int32 m = ParamValues[ID_BasePeriod].IntValue;
            m = Math.Max(m, ParamValues[ID_AFast].IntValue);
            m = Math.Max(m, ParamValues[ID_BFast].IntValue);
            m = Math.Max(m, ParamValues[ID_CFast].IntValue);
            m = Math.Max(m, ParamValues[ID_ASlow].IntValue);
            m = Math.Max(m, ParamValues[ID_BSlow].IntValue);
            m = Math.Max(m, ParamValues[ID_CSlow].IntValue);
            return AdjustForEMA(m);
        }

        /// <summary>
        /// Calculates the value of the indicator, happens only after new candle is generated, because only closes are considered
        /// Colorings of line indicators based on colorpalette are handled in base SetValue method. Bars colors are calculated here.  
        /// </summary>
        /// <param name="xCoord">Back for how many bars to place the point</param>
        /// <param name="candle">Candle from which the value is calculated</param>
        /// <param name="onCandle">true if called directly after new candle, false if called when last candle has to be updated</param>
        protected override void DoCalcAndPlaceValue(Double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Each of the six waves has the same shape: momentum is the base EMA minus a slower
            // EMA of price. The signal is an EMA of that momentum with the same multiplier, and
            // the wave is momentum minus signal.
            double Value=GetCandleValue(candle,basedOn);
            Double WaveAS=0.0;
            Double WaveA1S=0.0;
            Double WaveBS=0.0;
            Double WaveB2S=0.0;
            Double WaveCS=0.0;
            Double WaveC2S=0.0;

            // Seeding happens only on a full recalculation into an empty target series. All EMAs
            // start at the first price and all signals start at 0, so the first candle plots every
            // wave as 0.
            if (FullRecalc && ((ShowBars && Bars[0].XValues.Count == 0) || (!ShowBars && Lines[0].XValues.Count == 0)))      // Recalculate everything (if Lines[0] series is empty, all are empty)
            {
                CurrentState.EMA8 = Value;
                CurrentState.slowMA1 = Value;
                CurrentState.slowMA2 = Value;
                CurrentState.slowMA3 = Value;
                CurrentState.slowMA4 = Value;
                CurrentState.slowMA5 = Value;
                CurrentState.slowMA6 = Value;
                CurrentState.signal1 = 0.0;
                CurrentState.signal2 = 0.0;
                CurrentState.signal3 = 0.0;
                CurrentState.signal4 = 0.0;
                CurrentState.signal5 = 0.0;
                CurrentState.signal6 = 0.0;
            }
            else
            {
                // Continuing calculations after restoring state (calculations inside a candle and after new candle)
                CurrentState.EMA8 += BaseMult * (Value - CurrentState.EMA8);    //Base MA
                CurrentState.slowMA1 += EmaMultFast[0] * (Value - CurrentState.slowMA1);
                Double Momentum = CurrentState.EMA8 - CurrentState.slowMA1;
                CurrentState.signal1 += EmaMultFast[0] * (Momentum - CurrentState.signal1);
                WaveAS = Momentum - CurrentState.signal1;
                // The "A1" value uses the slow multiplier and the "A2" value uses the fast one.
                // Lines and colors follow the BarValue order below, not the variable names.
                CurrentState.slowMA2 += EmaMultSlow[0] * (Value - CurrentState.slowMA2);
                Double Momentum1 = CurrentState.EMA8 - CurrentState.slowMA2;
                CurrentState.signal2 += EmaMultSlow[0] * (Momentum1 - CurrentState.signal2);
                WaveA1S = Momentum1 - CurrentState.signal2;

                CurrentState.slowMA3 += EmaMultFast[1] * (Value - CurrentState.slowMA3);
                Double Momentum2 = CurrentState.EMA8 - CurrentState.slowMA3;
                CurrentState.signal3 += EmaMultFast[1] * (Momentum2 - CurrentState.signal3);
                WaveBS = Momentum2 - CurrentState.signal3;
                CurrentState.slowMA4 += EmaMultSlow[1] * (Value - CurrentState.slowMA4);
                Double Momentum3 = CurrentState.EMA8 - CurrentState.slowMA4;
                CurrentState.signal4 += EmaMultSlow[1] * (Momentum3 - CurrentState.signal4);
                WaveB2S = Momentum3 - CurrentState.signal4;

                CurrentState.slowMA5 += EmaMultFast[2] * (Value - CurrentState.slowMA5);
                Double Momentum4 = CurrentState.EMA8 - CurrentState.slowMA5;
                CurrentState.signal5 += EmaMultFast[2] * (Momentum4 - CurrentState.signal5);
                WaveCS = Momentum4 - CurrentState.signal5;
                CurrentState.slowMA6 += EmaMultSlow[2] * (Value - CurrentState.slowMA6);
                Double Momentum5 = CurrentState.EMA8 - CurrentState.slowMA6;
                CurrentState.signal6 += EmaMultSlow[2] * (Momentum5 - CurrentState.signal6);
                WaveC2S = Momentum5 - CurrentState.signal6;
            }
            // For showing
            BarValue[0] = WaveA1S;   //Actual series(or jus part of it since it is negative part) painted on bar
            BarValue[1] = WaveAS;
            BarValue[2] = WaveB2S;
            BarValue[3] = WaveBS;
            BarValue[4] = WaveC2S;
            BarValue[5] = WaveCS;
            // Color index -1 marks a switched-off wave. The packing loops skip it, so it never
            // takes a bar slot.
            BarColor[0] = 0;
            if (ParamValues[ID_ShowA].IntValue == 0) BarColor[0] = -1;
            BarColor[1] = 1;
            if (ParamValues[ID_ShowA].IntValue == 0) BarColor[1] = -1;
            BarColor[2] = 2;
            if (ParamValues[ID_ShowB].IntValue == 0) BarColor[2] = -1;
            BarColor[3] = 3;
            if (ParamValues[ID_ShowB].IntValue == 0) BarColor[3] = -1;
            BarColor[4] = 4;
            if (ParamValues[ID_ShowC].IntValue == 0) BarColor[4] = -1;
            BarColor[5] = 5;
            if (ParamValues[ID_ShowC].IntValue == 0) BarColor[5] = -1;
            // Show lines
            SetLinePoint(Lines[0], xCoord, WaveA1S);
            SetLinePoint(Lines[1], xCoord, WaveAS);
            SetLinePoint(Lines[2], xCoord, WaveB2S);
            SetLinePoint(Lines[3], xCoord, WaveBS);
            SetLinePoint(Lines[4], xCoord, WaveC2S);
            SetLinePoint(Lines[5], xCoord, WaveCS);
            // Color and show bars
            if (ShowBars)
            {
                // Sorts the values ascending and moves the color indices with them. Negative
                // values end up first, most negative first, and positive values last.
                Array.Sort(BarValue, BarColor);   // Sort by values, so that bars are always painted as we need (red ones under goldenrod, blue under magenta etc.)
                int ctr = 0;
                // Negative waves go into the lowest slots, largest magnitude first. Each smaller
                // bar therefore lands in a later slot than the larger one it sits inside.
                for (int i = 0; i < 6; i++)       // Negative first
                {
                    if (BarValue[i] >= 0.0) break;  // Stop when encounter the first not negative value
                    if (BarColor[i] != -1)          // Ignore "don't show" waves
                    {
                        Color setterColor=BColor[BarColor[i]];
                        SetBarPoint(Bars[ctr], xCoord, BarValue[i], setterColor);
                        BarColorToShow[ctr] = BarColor[i];
                        ctr++;
                    }
                }
                // Positive waves continue from where the negatives stopped, walking from the
                // largest value down. A value of exactly 0 counts as positive here.
                for (int i = 5; i >= 0; i--)       // Positive part ;)
                {
                    if (BarValue[i] < 0.0) break;  // Stop when encounter the first negative value
                    if (BarColor[i] != -1)    // Ignore "don't show" waves
                    {
                        Color setterColor = BColor[BarColor[i]];
                        // ctr only reaches the number of shown waves, which matches the slots left
                        // unhidden in SetValues. The hidden slots receive no point.
                        SetBarPoint(Bars[ctr], xCoord, BarValue[i], setterColor); 
                        BarColorToShow[ctr] = BarColor[i];
                        ctr++;
                    }
                }
            }
        }
        #endregion

        #region Methods for recalculate and GUI click

        /// <summary>
        /// Recalculate with array of candles without need for chart
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
            BaseRecalculate(candles, interval, series, FullRecalc);
            for (int i = 0; i < 6; i++)
            {
                if (ParamValues[ID_ShowA + i / 2].IntValue != 0)
                {
                    // Legend values come from the line series (i + 6), because line i always holds
                    // wave i while bar slot i does not. Any missing or empty line shows 0.
                    ValueToShow[i] = (series.Count > 6 && series[i + 6].Count > 0) ? (Double)series[i + 6].YValues[series[i + 6].Count - 1] : 0.0;
                    // Legend color for wave i is its color parameter, relying on the consecutive
                    // color IDs.
                    ColorForValueToShow[i] = ID_ColorA1 + i;
                }
            }
        }
        #endregion

        /// <summary>
        /// State of the indicator
        /// </summary>
        private struct State
        {
            public Double EMA8;
            public Double slowMA1;
            public Double slowMA2;
            public Double slowMA3;
            public Double slowMA4;
            public Double slowMA5;
            public Double slowMA6;
            public Double signal1;
            public Double signal2;
            public Double signal3;
            public Double signal4;
            public Double signal5;
            public Double signal6;
        }

        #region Static members
        /// <summary>
        /// Description of this indicator (read-only).
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                // A new header is built on every read, including each time LongNameWithParams is
                // read.
                IndFileHeader H = new IndFileHeader();

                H.ID = "TTM3W";
                H.Name = "TTM 3 Wave";
                H.ShortName = "TTM3W";

                H.CompiledType = typeof(Ind_TTM3Wave);
                H.Version = new Version(1, 0, 0, 0);

                H.ValueNames = new List<string>{"A1", "A2", "B1", "B2", "C1", "C2"};

                return H;
            }
        }

        /// <summary>
        /// ShowType of this indicator (read only)
        /// </summary>
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnlyOnSeparate; } }
        #endregion

        #region Obsolete members
        public override int GetParamEditorNumColumns() { return 3; }

        #endregion

    }
}
