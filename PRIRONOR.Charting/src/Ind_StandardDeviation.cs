/*
 * Plots a rolling standard deviation of a chosen candle value over the last period candles as a
 * single line series. Each DoCalcAndPlaceValue adds the candle value to the FIFO Buffer and places
 * GetStDev of that buffer at the candle's x. SaveState and RestoreState copy Buffer to and from
 * SavedBuffer, so a pass can be rolled back. Recalculate runs the base pass, then shows the
 * series' last y.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_StandardDeviation : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Unbiased = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorThick = 100200;

        FIFOQueue SavedBuffer;
        FIFOQueue Buffer;
        /// <summary>
        /// Bound to the first passed series in SetValues, so SetValues must run before any point is
        /// placed.
        /// </summary>
        FastLine theSeries;

        int period;
        bool unbiased;
        int basedOn;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader result = new IndFileHeader();
                result.ID = "StDev";
                result.Name = "Standard Deviation";
                result.ShortName = "StDev";
                result.CompiledType = typeof(Ind_StandardDeviation);
                result.Version = new Version(1, 0, 0, 0);
                result.ValueNames = new List<string>(new string[] { "Line" });
                return result;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        public Ind_StandardDeviation()
        {
            IndParamCollection paramDefs = new IndParamCollection();
            // Period also sets the capacity of both buffers in ClearState.
            paramDefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
            paramDefs.Add(IndParamDef.NewCheckBoxParam(ID_Unbiased, "Unbiased", 0));
            paramDefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            paramDefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));


            ParamDefinitions = paramDefs;

            // Requests the one line series that SetValues later casts to FastLine.
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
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
                return string.Format("^1StDev({0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            // Only the period appears in the name, as in StDev(20); Unbiased and Based On are left
            // out.
            return string.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            // Any nonzero checkbox value counts as unbiased.
            unbiased = ParamValues[ID_Unbiased].IntValue != 0;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            theSeries = (FastLine)PassedSeries[0];
            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
        }

        public override void ClearState()
        {
            // Both buffers are created with capacity period, discarding any earlier window.
            Buffer = new FIFOQueue(period);
            SavedBuffer = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            SavedBuffer.CopyTo(Buffer);
        }

        protected override void SaveState()
        {
            Buffer.CopyTo(SavedBuffer);
        }

        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double val = GetCandleValue(candle, basedOn);

            // The current candle enters the window before the deviation is taken.
            Buffer.Add(val);

            // GetStDev receives the negation of the Unbiased setting.
            SetLinePoint(theSeries, xCoord, Buffer.GetStDev(!unbiased));
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Falls back to 0.0 when there is no series or the series has no points. The color
            // slot holds the parameter ID.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
    }
}
