/*
 * Computes a choppiness reading for each candle and draws it as a pair of band series against
 * chosen upper and lower levels. Each candle adds its true range, high and low to three rolling
 * buffers sized by period. Over the window, the log of the summed true range divided by the
 * high-low span is scaled by the log of period, giving the value. SetValues must run before
 * ClearState, because ClearState sizes the buffers with the period it sets. SaveState and
 * RestoreState snapshot and roll back the previous close and all three buffers together.
 */
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ChoppinessIndex : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Levels = 2;

        public const int ID_ColorThickMain = 100200;
        public const int ID_ColorPositive = 100202;
        public const int ID_ColorNegative = 100203;

        /// <summary>
        /// Keeps only the previous close, needed for the next candle's true range. ClearState
        /// leaves it as is, but the first candle after a reset does not use it.
        /// </summary>
        struct State
        {
            public double prevClose;
        };
        State SavedState, CurrentState;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "CI";
                header.Name = "Choppiness Index";
                header.ShortName = "CI";
                header.CompiledType = typeof(Ind_ChoppinessIndex);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "ChoppinessIndex - created by E.W. Dreiss.";
                header.MoreInfoURL = "http://www.fxtimes.com/glossary/choppiness-index/";
                header.ValueNames = new List<string>() { "Line" };
                return header;
            }
        }
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

        HighLow Upper, Lower;

        /// <summary>
        /// The three buffers are filled in step, so they always cover the same candles. Each has a
        /// saved twin for rollback.
        /// </summary>
        FIFOQueue BuffHigh;
        FIFOQueue SavedBuffHigh;

        FIFOQueue BuffLow;
        FIFOQueue SavedBuffLow;

        FIFOQueue BuffATR;
        FIFOQueue SavedBuffATR;

        int period;
        double HighLevel, LowLevel;

        //---------------CONSTRUCTOR---------------
        public Ind_ChoppinessIndex()
        {
            //-----> PARAM DEFINITION
            IndParamCollection iParams = new IndParamCollection();

            iParams.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));

            IndComboItem[] Items = {
                new IndComboItem(0, "None" ),
                new IndComboItem(1, "50"),
                new IndComboItem(2, "61.8/38.2"),
                new IndComboItem(3, "76.4/23.6")
            };
            iParams.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Choppy/Trending", 2, Items, false));

            iParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, default(DashStyle), default(bool)));

            iParams.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true, default(bool)));
            iParams.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true, default(bool)));

            ParamDefinitions = iParams;

            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Band);
            HighlightFlag_DetectBand = true;
            SeriesNotToTrace = new List<int>();
            SeriesNotToTrace.Add(1);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        //-------------------------------------------

        public override string LongNameWithParams
        {
            get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("^1{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); }
        }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[1].IntValue.ToString());
        }

        protected override void SetValues()
        {
            // Index 0 ("None") maps both levels to 1000, which is tested as a marker in
            // DoCalcAndPlaceValue and GetYAxisGrid. The other indexes must stay in step with the
            // combo items in the constructor, for example index 2 giving 61.8 and 38.2.
            double[] num = {1000, 50, 61.8, 76.4 };
            HighLevel = num[ParamValues[ID_Levels].IntValue];
            double[] num2 = {1000, 50, 38.2, 23.6 };
            LowLevel = num2[ParamValues[ID_Levels].IntValue];

            period = ParamValues[1].IntValue;

            Upper = (HighLow)PassedSeries[0];
            Lower = (HighLow)PassedSeries[1];

            bool onMain = ParamValues.OnChart == IndicatorShowType.OnMain;
            SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, onMain);
            SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1, ID_ColorNegative, onMain);
        }

        public override void ClearState()
        {
            //MUST REALLOCATE - SOMEHOW THE OPERATION "=" DOES NOT CREATE NEW OBJECT
            BuffHigh = new FIFOQueue(period);
            SavedBuffHigh = new FIFOQueue(period);
            BuffLow = new FIFOQueue(period);
            SavedBuffLow = new FIFOQueue(period);
            BuffATR = new FIFOQueue(period);
            SavedBuffATR = new FIFOQueue(period);
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuffHigh.CopyTo(BuffHigh);
            SavedBuffLow.CopyTo(BuffLow);
            SavedBuffATR.CopyTo(BuffATR);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            BuffHigh.CopyTo(SavedBuffHigh);
            BuffLow.CopyTo(SavedBuffLow);
            BuffATR.CopyTo(SavedBuffATR);
        }

        public override int BarsNeededForAccurateValue()
        {
            // Only the rolling window length matters here, as no EMA is involved.
            return ParamValues[1].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // On the first candle after a reset, BuffHigh is empty, so the candle's own high
            // stands in for the previous close.
            double val = GetTrueRange(candle.High, candle.Low, BuffHigh.Count == 0 ? candle.High : CurrentState.prevClose);
            CurrentState.prevClose = candle.Close;

            BuffATR.Add(val);
            BuffHigh.Add(candle.High);
            BuffLow.Add(candle.Low);

            double maxH, maxL, throwaway;
            // The first output of GetHighLow is taken from the highs buffer and the second from
            // the lows buffer, giving the top and bottom of the window's range.
            BuffHigh.GetHighLow(out maxH, out throwaway);
            BuffLow.GetHighLow(out throwaway, out maxL);

            double res = 0;
            // A window with no range would divide by zero, so its value stays 0.
            if (maxH != maxL)
            {
                // For example, with period 10, a summed true range of 30 and a range of 10, the
                // result is 100*log10(3)/log10(10), about 47.7.
                res = 100 * Math.Log10(BuffATR.Sum / (maxH - maxL)) / Math.Log10(period);
            }

            // With no levels chosen, both band edges are set to the value itself, so neither band
            // gets a gap to shade.
            if (HighLevel == 1000)
            {
                SetBandPoint(Upper, xCoord, res, res);
                SetBandPoint(Lower, xCoord, res, res);
            } else { 
                SetBandPoint(Upper, xCoord, res, HighLevel);
                SetBandPoint(Lower, xCoord, res, LowLevel);
            }
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            min = 0;
            // The axis is fixed to 0..100 regardless of visible data.
            max = 100;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            SpecialFormat = "######0.#";
            // With "None", LowLevel holds the 1000 marker, so only the midline at 50 is drawn.
            if (LowLevel == 1000) return new double[] { 50 };
            else return new double[] { LowLevel, 50, HighLevel };
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            base.BaseRecalculate(candles, interval, series, FullRecalc);
            // The newest upper-band value is shown after the base pass, or 0 when the series is
            // empty.
            ValueToShow[0] = Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0;
            ColorForValueToShow[0] = Ind_ChoppinessIndex.ID_ColorThickMain;
        }
    }
}
