/*
 * Runs the same directional-movement steps as Ind_ADX up to the smoothed ADX and plots that as one
 * line. A second Trail line averages the current ADX with an older ADX value held in a FIFOQueue.
 * SetValues caches the parameters and has to precede ClearState, because ClearState sizes both
 * queues from trailperiod. Per-candle state is split between CurrentState and Buffer, and
 * SaveState/RestoreState copy both to and from SavedState and SavedBuffer.
 */
using System;
using Steema.TeeChart.Styles;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ADXR : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_ADXPeriod = 2;
        public const int ID_TrailPeriod = 3;
        public const int ID_UseWilder = 4;
        public const int ID_ColorADX = 100200;
        public const int ID_ColorTrail = 100201;

        private FastLine ADXSeries;
        private FastLine TrailSeries;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                return new IndFileHeader()
                {
                    ID = "ADXR",
                    Name = "ADXR",
                    ShortName = "ADXR",
                    CompiledType = typeof(Ind_ADXR),
                    Version = new Version(1, 0, 0, 0),
                    Description =
                        "Average Directional Movement Rating - a moving average of ADX. Thought " +
                        "by some people to reflect trends better than ADX.",
                    MoreInfoURL = "http://www.trendsoft.com/tasc/ADX.htm",
                    ValueNames = new List<string> { "ADX", "Trail" }
                };
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        /// <summary>
        /// Trail Period defaults to 7 within the same 1 to 5000 range. The two Line entries match
        /// ADXSeries and TrailSeries as read in SetValues.
        /// </summary>
        public Ind_ADXR()
        {
            IndParamCollection parameters = new IndParamCollection();

            parameters.Add(IndParamDef.NewIntegerSpinParam(
                ID_Period,
                "DMI Period",
                1, 5000, 14, 1,
                "12345678",
                null));

            parameters.Add(IndParamDef.NewIntegerSpinParam(
                ID_ADXPeriod,
                "ADX Period",
                1, 5000, 14, 1,
                "12345678",
                null));

            parameters.Add(IndParamDef.NewIntegerSpinParam(
                ID_TrailPeriod,
                "Trail Period",
                1, 5000, 7, 1,
                "12345678",
                null));

            parameters.Add(IndParamDef.NewCheckBoxParam(
                ID_UseWilder,
                "Wilder EMA",
                1, //checked by default
                null
            ));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorADX,
                "ADX", Color.Empty, 0, DashStyle.Solid, false));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTrail,
                "Trail", Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = parameters;

            // draw as a line
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2]; ;
            ColorForValueToShow = new int[2];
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
                // Uses ColorParamsString, so with the defaults the text is "ADXR(^114,14,^27)".
                return string.Format("ADXR({0})", ColorParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2}",
                ParamValues[ID_Period].LongValue.ToString(),
                ParamValues[ID_ADXPeriod].LongValue.ToString(),
                ParamValues[ID_TrailPeriod].LongValue.ToString()
            );
        }

        /// <summary>
        /// Formats the same three numbers as ParamsString, with ^1 placed before the first and ^2
        /// before the last.
        /// </summary>
        public string ColorParamsString(CultureInfo culture = null)
        {
            return string.Format("^1{0},{1},^2{2}",
                ParamValues[ID_Period].LongValue.ToString(),
                ParamValues[ID_ADXPeriod].LongValue.ToString(),
                ParamValues[ID_TrailPeriod].LongValue.ToString()
            );
        }

        private int period;
        private int ADXRperiod;
        private int trailperiod;
        private bool UseWilder;
        private double fEMA;
        private double fEMAADXR;

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            ADXRperiod = ParamValues[ID_ADXPeriod].IntValue;
            trailperiod = ParamValues[ID_TrailPeriod].IntValue;
            // A Trail Period of 0 falls back to the DMI Period.
            if (trailperiod == 0) trailperiod = period;
            fEMA = 2.0 / (period + 1);
            // EMA weight 2/(n+1) for the ADX average; 2/15 with the default 14.
            fEMAADXR = 2.0 / (ADXRperiod + 1);
            UseWilder = ParamValues[ID_UseWilder].IntValue != 0;

            ADXSeries = (FastLine)PassedSeries[0];
            TrailSeries = (FastLine)PassedSeries[1];

            SetColorThicknessStyle(ADXSeries, ID_ColorADX, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(TrailSeries, ID_ColorTrail, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        private struct State
        {
            public double prevEMAUp;
            public double prevEMADn;
            public double prevEMAADX;
            public double prevEMATR;
            public ChartCandle prevCandle;
        }

        /// <summary>
        /// Buffer receives one smoothed ADX value per processed candle, and SavedBuffer is its
        /// snapshot. ClearState creates both, so SaveState and RestoreState depend on ClearState
        /// having run.
        /// </summary>
        private FIFOQueue SavedBuffer;
        private FIFOQueue Buffer; // most recent at the end, first at index0!
        private State SavedState;
        private State CurrentState;

        public override void ClearState()
        {
            CurrentState.prevEMAUp = 0;
            CurrentState.prevEMADn = 0;
            CurrentState.prevEMAADX = 0;
            CurrentState.prevEMATR = 0;
            CurrentState.prevCandle = new ChartCandle();
            // The size argument is the trailperiod value last set by SetValues.
            Buffer = new FIFOQueue(trailperiod);
            SavedBuffer = new FIFOQueue(trailperiod);
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            // Restores the queue together with the struct, so the Trail line resumes from the same
            // ADX history.
            SavedBuffer.CopyTo(Buffer);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
        }

        public override int BarsNeededForAccurateValue()
        {
            // The Trail line needs trailperiod bars of ADX, and the ADX part needs the longer of
            // the two periods run through AdjustForEMA; the larger requirement wins. With the
            // defaults that is max(7, AdjustForEMA(14)).
            return Math.Max(ParamValues[ID_TrailPeriod].IntValue, AdjustForEMA(Math.Max(ParamValues[ID_Period].IntValue, ParamValues[ID_ADXPeriod].IntValue)));
        }

        /// <summary>
        /// Follows the same steps as Ind_ADX.DoCalcAndPlaceValue, except that the ADX average uses
        /// fEMAADXR and ADXRperiod. The DMI percentages are computed here but not plotted.
        /// </summary>
        protected override void DoCalcAndPlaceValue(
            double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            double plusDM = 0, minusDM = 0, trueRange = 0, DX = 0;

            // A zero previous Close means there is no previous candle, so DM and true range stay
            // zero for this bar.
            if (CurrentState.prevCandle.Close != 0)
            {
                double upMove = candle.High - CurrentState.prevCandle.High;
                double downMove = CurrentState.prevCandle.Low - candle.Low;

                // Keeps only the larger move; two negative moves, or nearly equal ones, count as
                // no movement.
                if (upMove < 0 && downMove < 0 || Math.Abs(upMove - downMove) < 0.0000001)
                {
                    plusDM = 0;
                    minusDM = 0;
                }
                else if (upMove > downMove)
                {
                    plusDM = upMove;
                    minusDM = 0;
                }
                else
                {
                    plusDM = 0;
                    minusDM = downMove;
                }
                trueRange = GetTrueRange(candle.High, candle.Low, CurrentState.prevCandle.Close);
            }

            CurrentState.prevCandle = candle;

            if (!UseWilder)
            {
                CurrentState.prevEMAUp += fEMA * (plusDM - CurrentState.prevEMAUp);
                CurrentState.prevEMADn += fEMA * (minusDM - CurrentState.prevEMADn);
                CurrentState.prevEMATR += fEMA * (trueRange - CurrentState.prevEMATR);
            }
            else
            {
                CurrentState.prevEMAUp = (CurrentState.prevEMAUp * (period - 1) + plusDM) / period;
                CurrentState.prevEMADn = (CurrentState.prevEMADn * (period - 1) + minusDM) / period;
                CurrentState.prevEMATR = (CurrentState.prevEMATR * (period - 1) + trueRange) / period;
            }

            // A zero smoothed true range gives zero DMI instead of a division by zero.
            if (CurrentState.prevEMATR == 0)
            {
                plusDM = 0;
                minusDM = 0;
            }
            else
            {
                plusDM = CurrentState.prevEMAUp * 100 / CurrentState.prevEMATR;
                minusDM = CurrentState.prevEMADn * 100 / CurrentState.prevEMATR;
            }

            DX = (plusDM + minusDM) == 0 ? 0 : Math.Abs(plusDM - minusDM) * 100 / (plusDM + minusDM);

            if (!UseWilder)
            {
                CurrentState.prevEMAADX += fEMAADXR * (DX - CurrentState.prevEMAADX);
            }
            else
            {
                CurrentState.prevEMAADX = (CurrentState.prevEMAADX * (ADXRperiod - 1) + DX) / ADXRperiod;
            }

            // The current ADX is queued before First is read, so First is taken from the queue
            // after this add.
            Buffer.Add(CurrentState.prevEMAADX);

            SetLinePoint(ADXSeries, xCoord, CurrentState.prevEMAADX);
            // Trail is the mean of the current ADX and Buffer.First, which the Buffer field
            // comment places at index 0 (the oldest entry). Example: a current ADX of 30 and an
            // oldest entry of 20 give 25.
            SetLinePoint(TrailSeries, xCoord, (CurrentState.prevEMAADX + Buffer.First) / 2);
        }

        public override void Recalculate(
          List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Last Y value of each series, or 0 when that series is missing or empty.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;

            ColorForValueToShow[0] = ID_ColorADX;
            ColorForValueToShow[1] = ID_ColorTrail;
        }
    }
}
