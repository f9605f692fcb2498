/*
 * Computes, for each candle, the candle's high-low range divided by its volume and scaled by
 * 100000. It draws that value as a coloured bar histogram and smooths it with an exponential
 * moving average drawn as a signal line. SetValues must run first: it caches the EMA factor, the
 * two target series and the bar colours that DoCalcAndPlaceValue then reads. CurrentState carries
 * the running EMA and the previous candle's value and volume from one call to the next, and
 * SaveState and RestoreState copy it whole.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using Steema.TeeChart;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_MarketFacilitationIndex : Indicator
    {
        #region Private Definitions

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                // A new header object is built on every read, so the name properties below get a
                // fresh instance each time they format a label.
                IndFileHeader fh = new IndFileHeader();
                fh.ID = "MktFI";
                fh.Name = "Market Facilitation Index";
                fh.ShortName = "MktFI";
                fh.CompiledType = typeof(Ind_MarketFacilitationIndex);
                fh.Version = new System.Version(1, 0, 0, 0);
                fh.Description = "Market Facilitation Index - created by Bill Williams. Shows price change per volume unit.";
                fh.MoreInfoURL = "http://en.wikipedia.org/wiki/Market_facilitation_index";
                fh.ValueNames = new List<string>() { "Line", "Signal" };
                return fh;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }
        #endregion
        public Ind_MarketFacilitationIndex()
        {
            IndParamCollection newParams = new IndParamCollection();
            newParams.Add(IndParamDef.NewIntegerSpinParam(ID_EMA, "Signal Period", 1, 5000, 3, 1, "12345678"));
            newParams.Add(IndParamDef.NewColorParam(ID_ColorGreen, "Green", new MTColor(3)));
            newParams.Add(IndParamDef.NewColorParam(ID_ColorFade,"Fade",(MTColor)Color.SaddleBrown));
            newParams.Add(IndParamDef.NewColorParam(ID_ColorFake, "Fake", (MTColor)Color.Blue));
            newParams.Add(IndParamDef.NewColorParam(ID_ColorSquat, "Squat", (MTColor)Color.Pink));
            newParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal,"Signal"));
            ParamDefinitions = newParams;
            // The order of series types matters: SetValues casts PassedSeries[0] to Bar and
            // PassedSeries[1] to FastLine, so the histogram must stay first and the signal line
            // second.
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = null;
            ColorForValueToShow = null;
            SeriesNotToTrace = new List<int>() { 0, 1 };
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
                return string.Format("^1{1}(^2{0}^1)", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[ID_EMA].LongValue.ToString());
        }

        #region Recalculate
        public const int ID_EMA = 1;

        //Color of bars
        public const int ID_ColorGreen = 100200;
        public const int ID_ColorFade = 100201;
        public const int ID_ColorFake = 100202;
        public const int ID_ColorSquat = 100203;

        public const int ID_ColorThickSignal = 100204;

        protected override void SetValues()
        {
            int intEMA = ParamValues[ID_EMA].IntValue;
            // Standard EMA weight 2/(n+1), for example a period of 3 gives 2/4 = 0.5, so each new
            // value moves the average halfway toward it.
            fEMA = 2.0 / (intEMA + 1.0);
            theSeries = (Steema.TeeChart.Styles.Bar)PassedSeries[0];
            sigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

            SetColorThicknessStyle(sigSeries, ID_ColorThickSignal, false);

            //Color
            string strColorSetID = "DEFAULT";
            // Bar colours are reloaded only when a parent is attached, and then use its colour
            // set; otherwise the colour fields keep whatever values they already held.
            if (Parent != null)
            {
                strColorSetID = Parent.ColorSetID;
                ColorGreen = ParamValues[ID_ColorGreen].ColorValue.GetColor(strColorSetID);
                ColorFake = ParamValues[ID_ColorFake].ColorValue.GetColor(strColorSetID);
                ColorFade = ParamValues[ID_ColorFade].ColorValue.GetColor(strColorSetID);
                ColorSquat = ParamValues[ID_ColorSquat].ColorValue.GetColor(strColorSetID);
            }

            Faded = false;
            // When drawn on the main price pane, every bar colour is blended halfway toward the
            // chart background so the histogram stays behind the candles.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorGreen = ColorExtensions.Fade(ColorGreen, ChartColors.Back1, 0.5F);
                ColorFake = ColorExtensions.Fade(ColorFake, ChartColors.Back1, 0.5F);
                ColorFade = ColorExtensions.Fade(ColorFade, ChartColors.Back1, 0.5F);
                ColorSquat = ColorExtensions.Fade(ColorSquat, ChartColors.Back1, 0.5F);
                Faded = true;
            }
        }

        public override void ClearState()
        { CurrentState.lastEMA = 0; CurrentState.prevVolume = 0; CurrentState.prevVal = 0; }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Kept as a struct so that the assignments in SaveState and RestoreState copy every field
        /// instead of sharing one object.
        /// </summary>
        private struct State
        {
            public double lastEMA;
            public double prevVolume, prevVal;
        };
        State SavedState, CurrentState;

        Bar theSeries;
        FastLine sigSeries;
        private double fEMA = 0;
        private Color ColorGreen, ColorFake, ColorFade, ColorSquat;
        private bool Faded = false;

        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_EMA].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // For example, high 1.1050, low 1.1000 and volume 500 give 0.005 * 100000 / 500 = 1. A
            // zero or negative volume yields 0 instead of a division.
            double dPosition = (candle.Volume > 0) ? ((candle.High - candle.Low) * 100000) / candle.Volume : 0;
            //Calc EMA
            if (FullRecalc && theSeries.XValues.Count == 0)
            {
                // On the first point of a full rebuild the average is seeded with the raw value,
                // so the signal line starts on the bar instead of rising from zero.
                CurrentState.lastEMA = dPosition;
            }
            else
            {
                // Incremental EMA step: with factor 0.5, a previous average of 2 and a new value
                // of 4, the result is 2 + 0.5 * (4 - 2) = 3.
                CurrentState.lastEMA = CurrentState.lastEMA + fEMA * (dPosition - CurrentState.lastEMA);
            }
            Color eColor = Color.Empty;
            // Each bar is coloured by comparing it with the previous candle: value and volume both
            // up or equal is green, both down is fade, value up with volume down is fake, and
            // value down with volume up is squat.
            bool UpVal = CurrentState.prevVal <= dPosition;
            bool UpVol = CurrentState.prevVolume <= candle.Volume;
            if (UpVal && UpVol) eColor = ColorGreen;
            else if (!UpVal && !UpVol) eColor = ColorFade;
            else if (UpVal && !UpVol) eColor = ColorFake;
            else eColor = ColorSquat;

            SetBarPoint(theSeries, xCoord, dPosition, eColor);
            SetLinePoint(sigSeries, xCoord, CurrentState.lastEMA);

            // Stored after plotting so the next candle's colour test compares against this one.
            CurrentState.prevVal = dPosition;
            CurrentState.prevVolume = candle.Volume;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
        #endregion
    }
}
