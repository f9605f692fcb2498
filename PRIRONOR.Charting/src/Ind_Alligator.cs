/*
 * Computes three moving averages of one candle value, named jaw, teeth and lips, each with its own
 * period and bar shift, and draws them as three lines on the main chart. The constructor declares
 * the parameters and three line series. SetValues copies parameter values and the passed series
 * into per-line arrays, and ClearState must run after it because it sizes the buffers from those
 * periods and shifts. DoCalcAndPlaceValue advances all three averages for each candle, while
 * SaveState and RestoreState copy buffers and running averages to and from their saved twins so
 * the base class can compute a bar again. Recalculate runs the base pass and then takes the last
 * point of each series for display.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using System.Text;
using PRIRONOR.Shared;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_Alligator : Indicator
    {

        // Indicator identifiers

        public const int ID_Jaw = 1;

        public const int ID_JawShift = 2;

        public const int ID_Teeth = 3;

        public const int ID_TeethShift = 4;

        public const int ID_Lips = 5;

        public const int ID_LipsShift = 6;

        public const int ID_BasedOn = 7;

        public const int ID_MA = 8;

        /// <summary>
        /// Color/style IDs sit in their own range apart from the numeric parameter IDs; Recalculate
        /// also stores them in ColorForValueToShow to tag each displayed value.
        /// </summary>
        public const int ID_ColorJaw = 100200;

        public const int ID_ColorTeeth = 100201;

        public const int ID_ColorLips = 100202;

        // Indicator specific structures

        private struct State
        {
        }


        // Variables for current state and state save/restore

        private State SavedState, CurrentState;

        /// <summary>
        /// Running EMA or SMMA per line. Like every per-line array here it is indexed 0 = jaw, 1 =
        /// teeth, 2 = lips, and SavedEMA is its snapshot for SaveState/RestoreState.
        /// </summary>
        public double[] EMA = new double[3];
        public double[] SavedEMA = new double[3];

        // Indicator buffers

        FIFOQueue[] SavedBuffer = new FIFOQueue[3];
        /// <summary>
        /// Period-sized windows, read only in the SMA (ma 0) and WMA (ma 3) modes.
        /// </summary>
        FIFOQueue[] Buffer = new FIFOQueue[3];
        private FastLine[] Line = new FastLine[3];
        int[] Period = new int[3];
        /// <summary>
        /// Smoothing factor 2/(n+1), set in ClearState. For example, jaw period 13 gives 2/14 ≈
        /// 0.1429.
        /// </summary>
        double[] fEMA = new double[3];
        /// <summary>
        /// Bar shift per line, converted from a float parameter with Convert.ToInt32, which rounds
        /// to the nearest integer with ties to even, so 7.5 becomes 8.
        /// </summary>
        int[] Shift = new int[3];
        /// <summary>
        /// Delay queues holding Shift+1 values. Each line is plotted from the front of its queue
        /// rather than from the value just computed.
        /// </summary>
        FIFOQueue[] ShiftBuffer = new FIFOQueue[3];
        FIFOQueue[] SavedShiftBuffer = new FIFOQueue[3];

        /// <summary>
        /// basedOn selects the candle field through GetCandleValue. ma selects the average using
        /// the combo order 0 SMA, 1 EMA, 2 SMMA, 3 WMA.
        /// </summary>
        private int basedOn, ma;

        /// <summary>
        /// A new header is built on every read. The ValueNames order matches the line indices 0, 1,
        /// 2.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader FH1 = new IndFileHeader();
                FH1.ID = "Alligator";
                FH1.Name = "Alligator";
                FH1.ShortName = "Algtr";
                FH1.CompiledType = typeof(Ind_Alligator);
                FH1.Version = new Version(1, 0, 0, 0);
                FH1.Description = "Alligator - by Bill Williams.";
                FH1.MoreInfoURL = "https://www.forextraders.com/forex-education/forex-indicators/alligator-indicator-explained/";
                FH1.ValueNames = new List<string>() { "Jaw", "Teeth", "Lips" };

                return FH1;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMain;
            }
        }

        /// <summary>
        /// Defaults are period/shift 13/8 for jaw, 8/5 for teeth and 5/3 for lips. The three Line
        /// series are added in jaw, teeth, lips order, which is the order SetValues reads back from
        /// PassedSeries.
        /// </summary>
        public Ind_Alligator()
            : base()
        {
            IndParamCollection Params1 = new IndParamCollection();
            Params1.Add(IndParamDef.NewIntegerSpinParam(ID_Jaw, "Jaw", 1, 5000, 13, 1, "12345678"));
            Params1.Add(IndParamDef.NewFloatSpinParam(ID_JawShift, "Jaw Shift", -100, 100, 8, 1, "12345678"));
            Params1.Add(IndParamDef.NewIntegerSpinParam(ID_Teeth, "Teeth", 1, 5000, 8, 1, "12345678"));
            Params1.Add(IndParamDef.NewFloatSpinParam(ID_TeethShift, "Teeth Shift", -100, 100, 5, 1, "12345678"));
            Params1.Add(IndParamDef.NewIntegerSpinParam(ID_Lips, "Lips", 1, 5000, 5, 1, "12345678"));
            Params1.Add(IndParamDef.NewFloatSpinParam(ID_LipsShift, "Lips Shift", -100, 100, 3, 1, "12345678"));
            Params1.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 4, StandardBasedOnItems));
            IndComboItem[] cbMAType = new IndComboItem[]
            {
                new IndComboItem(0, "SMA"),
                new IndComboItem(1, "EMA"),
                new IndComboItem(2, "SMMA"),
                new IndComboItem(3, "WMA"),
            };
            Params1.Add(IndParamDef.NewComboBoxParam(ID_MA, "MA to use", 2, cbMAType));
            Params1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorJaw, "Jaw"));
            Params1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTeeth, "Teeth"));
            Params1.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLips, "Lips"));
            this.ParamDefinitions = Params1;


            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);
            this.SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
        }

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
                return (string.Format("{1}({0})", ShortParamsString(), CurrentIndFileHeaderREF.ShortName));
            }
        }

        /// <summary>
        /// Builds "period+shift" for each line, separated by commas. The shift is rounded to an int
        /// first, so the "##0.###" format never shows decimals. Defaults give "13+8,8+5,5+3", and a
        /// jaw shift of -2 gives "13+-2". A null culture formats with the current culture.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            StringBuilder sb = new StringBuilder();
            int value;

            value = Convert.ToInt32(ParamValues[ID_JawShift].FloatValue);
            sb.AppendFormat("{0}{1}{2}", ParamValues[ID_Jaw].LongValue.ToString(), "+", value.ToString("##0.###", culture));
            sb.Append(",");
            value = Convert.ToInt32(ParamValues[ID_TeethShift].FloatValue);
            sb.AppendFormat("{0}{1}{2}", ParamValues[ID_Teeth].LongValue.ToString(), "+", value.ToString("##0.###", culture));
            sb.Append(",");
            value = Convert.ToInt32(ParamValues[ID_LipsShift].FloatValue);
            sb.AppendFormat("{0}{1}{2}", ParamValues[ID_Lips].LongValue.ToString(), "+", value.ToString("##0.###", culture));
            return sb.ToString();
        }

        /// <summary>
        /// Same text as ParamsString, but each group is prefixed with a ^1, ^2 or ^3 marker in jaw,
        /// teeth, lips order.
        /// </summary>
        public string ShortParamsString(CultureInfo culture = null)
        {
            StringBuilder sb = new StringBuilder();
            int value;

            value = Convert.ToInt32(ParamValues[ID_JawShift].FloatValue);
            sb.AppendFormat("^1{0}{1}{2}", ParamValues[ID_Jaw].LongValue.ToString(), "+", value.ToString("##0.###", culture));
            sb.Append(",");
            value = Convert.ToInt32(ParamValues[ID_TeethShift].FloatValue);
            sb.AppendFormat("^2{0}{1}{2}", ParamValues[ID_Teeth].LongValue.ToString(), "+", value.ToString("##0.###", culture));
            sb.Append(",");
            value = Convert.ToInt32(ParamValues[ID_LipsShift].FloatValue);
            sb.AppendFormat("^3{0}{1}{2}", ParamValues[ID_Lips].LongValue.ToString(), "+", value.ToString("##0.###", culture));

            return sb.ToString();
        }

        /// <summary>
        /// Must run before ClearState, because ClearState sizes every queue and computes fEMA from
        /// the Period and Shift values set here.
        /// </summary>
        protected override void SetValues()
        {
            basedOn = ParamValues[ID_BasedOn].IntValue;
            Period[0] = ParamValues[ID_Jaw].IntValue;
            Period[1] = ParamValues[ID_Teeth].IntValue;
            Period[2] = ParamValues[ID_Lips].IntValue;
            Shift[0] = Convert.ToInt32(ParamValues[ID_JawShift].FloatValue);
            Shift[1] = Convert.ToInt32(ParamValues[ID_TeethShift].FloatValue);
            Shift[2] = Convert.ToInt32(ParamValues[ID_LipsShift].FloatValue);
            ma = ParamValues[ID_MA].IntValue;

            // The casts throw InvalidCastException unless the passed series are FastLine
            // instances.
            Line[0] = (FastLine)PassedSeries[0];
            Line[1] = (FastLine)PassedSeries[1];
            Line[2] = (FastLine)PassedSeries[2];

            SetColorThicknessStyle(Line[0], Ind_Alligator.ID_ColorJaw, false);
            SetColorThicknessStyle(Line[1], Ind_Alligator.ID_ColorTeeth, false);
            SetColorThicknessStyle(Line[2], Ind_Alligator.ID_ColorLips, false);
        }

        /// <summary>
        /// Rebuilds all queues from the current periods and shifts. The shift queues get Shift+1
        /// slots filled with zeros, so the default jaw shift of 8 gives 9 slots. The running EMA
        /// values start again at zero.
        /// </summary>
        public override void ClearState()
        {
            for (int i = 0; i < 3; i++)
            {
                Buffer[i] = new FIFOQueue(this.Period[i]);
                SavedBuffer[i] = new FIFOQueue(this.Period[i]);
                ShiftBuffer[i] = new FIFOQueue(Convert.ToInt32(Shift[i]) + 1);
                SavedShiftBuffer[i] = new FIFOQueue(Convert.ToInt32(Shift[i]) + 1);
                ShiftBuffer[i].FillWithZeros();
                SavedShiftBuffer[i].FillWithZeros();
                fEMA[i] = 2.0 / (Period[i] + 1.0);
            }
            EMA = new double[3];
            SavedEMA = new double[3];
        }


        /// <summary>
        /// Returns to the last snapshot by copying the saved queues and EMA values back into the
        /// working ones. The live queue objects are kept, so references held elsewhere stay valid.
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

        /// <summary>
        /// Mirrors RestoreState in the opposite direction. It needs the queues built by ClearState
        /// to exist.
        /// </summary>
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

        /// <summary>
        /// Reads the parameter values directly rather than the Period array, so it does not depend
        /// on SetValues having run. The result is the largest of the three AdjustForEMA counts, and
        /// the shifts do not add to it.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(AdjustForEMA(ParamValues[ID_Lips].IntValue), Math.Max(AdjustForEMA(ParamValues[ID_Jaw].IntValue), AdjustForEMA(ParamValues[ID_Teeth].IntValue)));
        }


        /// <summary>
        /// For each candle, one input value feeds all three lines. Each line updates its own
        /// average and then pushes the result through its shift queue before plotting.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double data = GetCandleValue(candle, basedOn);
            double[] value = new double[3];

            for (int i = 0; i < 3; i++)
            {
                switch (ma)
                {
                    case 3:
                        Buffer[i].Add(data);
                        value[i] = Buffer[i].WeightedAverage;
                        break;
                    case 0:
                        Buffer[i].Add(data);
                        value[i] = Buffer[i].Average;
                        break;
                    case 1:
                        // The EMA is seeded with the first input only during a full recalculation
                        // while the line has no points yet. Otherwise it continues from the stored
                        // or restored EMA value.
                        if ((FullRecalc) && (Line[i].XValues.Count == 0))
                        {
                            EMA[i] = data;
                        }
                        else
                        {
                            // Example: with EMA 100, data 107 and jaw factor 2/14, the result is
                            // 100 + 0.1429 × 7 = 101.
                            EMA[i] = EMA[i] + fEMA[i] * (data - EMA[i]);
                        }
                        value[i] = EMA[i];
                        break;
                    case 2:
                        if ((FullRecalc) && (Line[i].XValues.Count == 0))
                        {
                            EMA[i] = data;
                        }
                        else
                        {
                            // Example: with period 13, previous value 100 and data 113, the result
                            // is (100 × 12 + 113) / 13 = 101. This mode shares the EMA array with
                            // case 1, which works because ma stays fixed between SetValues calls.
                            EMA[i] = (EMA[i] * (Period[i] - 1) + data) / Period[i]; // Previous * (n-1) + Curr / n
                        }
                        value[i] = EMA[i];
                        break;
                }
                // Apply the shift
                ShiftBuffer[i].Add(value[i]);
                // The plotted value is the front element of the shift queue, not value[i]. This is
                // how the shift is applied, and the zeros placed by ClearState are read first.
                SetLinePoint(Line[i], xCoord, ShiftBuffer[i].First);
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Interval is in seconds
            // series is the list of TeeChart series that the indicator needs to draw
            // each series is a Line series
            // The function needs to create the apropriate points in the series (XValues, YValues and Marks)
            // It could need to recalculate the candles, but it should not change them

            BaseRecalculate(candles, interval, series, FullRecalc);

            for (int i = 0; i < 3; i++)
            {
                // Shows the last Y value of each series, or 0 when that series is missing or has
                // no points.
                ValueToShow[i] = (series.Count <= i) || (series[i].Count <= 0) ? 0.0 : series[i].YValues[series[i].Count - 1];
            }
            ColorForValueToShow[0] = Ind_Alligator.ID_ColorJaw;
            ColorForValueToShow[1] = Ind_Alligator.ID_ColorTeeth;
            ColorForValueToShow[2] = Ind_Alligator.ID_ColorLips;
        }
    }
}
