/*
 * Computes the +DMI and -DMI directional lines and their ADX average from successive candles, and
 * plots them as three line series. SetValues reads the periods, the smoothing mode and the three
 * FastLine series passed in. DoCalcAndPlaceValue then runs once per candle and carries smoothed
 * directional movement, true range and ADX from one call to the next in CurrentState. ClearState
 * resets that state, and SaveState/RestoreState copy it to and from SavedState as whole struct
 * values. Recalculate calls BaseRecalculate, then copies the last point of each series into
 * ValueToShow and pairs each value with its color parameter ID.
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
    public class Ind_ADX : Indicator
    {
        /// <summary>
        /// IDs 1 to 3 are the numeric and checkbox settings; the three 1002xx IDs are the per-line
        /// color/style/thickness settings, and ColorForValueToShow also stores them.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_ADXPeriod = 2;
        public const int ID_UseWilder = 3;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDown = 100201;
        public const int ID_ColorADX = 100202;

        /// <summary>
        /// Assigned from PassedSeries 0, 1 and 2 in SetValues. DoCalcAndPlaceValue writes to them,
        /// so SetValues has to run first.
        /// </summary>
        private FastLine UpSeries;
        private FastLine DownSeries;
        private FastLine ADXSeries;

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                return new IndFileHeader()
                {
                    ID = "ADX",
                    Name = "ADX",
                    ShortName = "ADX",
                    CompiledType = typeof(Ind_ADX),
                    Version = new Version(1, 0, 0, 0),
                    Description =
                        "Average Direction Index - developed by Welles Wilder. Shows the strength " +
                        "of the trend, whether the trend is positive or negative - the higher the value, " +
                        "the stronger the trend.\r\n\r\nThe two Directional Movement Indicators (DMIs) show " +
                        "whether the trend is positive or negative - that is, if DMI+ is higher than DMI-, " +
                        "the trend is positive, otherwise negative.",
                    MoreInfoURL =
                        "http://www.investopedia.com/articles/trading/07/adx-trend-indicator.asp",
                    ValueNames = new List<string> { "PlusDMI", "MinusDMI", "ADX" }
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
        /// Both periods range from 1 to 5000 and default to 14, and the smoothing checkbox is on by
        /// default. The three Line entries in SeriesTypeList match the three series that SetValues
        /// reads from PassedSeries.
        /// </summary>
        public Ind_ADX()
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

            parameters.Add(IndParamDef.NewCheckBoxParam(
                ID_UseWilder,
                "Wilder EMA",
                1, //checked by default
                null
            ));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorUp,
                "+DMI", Color.Empty, 0, DashStyle.Solid, false));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorDown,
                "-DMI", Color.Empty, 0, DashStyle.Solid, false));

            parameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorADX,
                "ADX", Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = parameters;

            // draw as a line
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[3]; ;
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
                return string.Format("^^ADX({0})", ParamsString());
            }
        }

        /// <summary>
        /// Draws a legend swatch of three filled 2-pixel bars in the +DMI, -DMI and ADX colors: one
        /// 3 pixels below the top, one centred, and one 3 pixels above the bottom. The pen is
        /// hidden, so only the brush fill shows.
        /// </summary>
        public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;

            int hoffs = 3;
            ParVal pv;

            // Up
            pv = ParamValues[ID_ColorUp];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + hoffs, R.Right, R.Top + 2 + hoffs);

            // Dn
            pv = ParamValues[ID_ColorDown];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + R.Height / 2 - 1, R.Right, R.Top + R.Height / 2 + 1);

            // ADX
            pv = ParamValues[ID_ColorADX];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - hoffs, R.Right, R.Bottom - hoffs);
        }

        /// <summary>
        /// Only the two periods appear, so with the defaults LongNameWithParams gives "ADX(14,14)".
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}",
                ParamValues[ID_Period].LongValue.ToString(),
                ParamValues[ID_ADXPeriod].LongValue.ToString()
            );
        }

        /// <summary>
        /// SetValues caches these from ParamValues and every DoCalcAndPlaceValue call reads them.
        /// fEMA and fEMAADX are EMA weights 2/(n+1); a period of 14 gives 2/15, about 0.133.
        /// </summary>
        private int period;
        private int ADXperiod;
        private bool UseWilder;
        private double fEMA;
        private double fEMAADX;

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            ADXperiod = ParamValues[ID_ADXPeriod].IntValue;
            fEMA = 2.0 / (period + 1);
            fEMAADX = 2.0 / (ADXperiod + 1);
            // Any non-zero checkbox value selects the (n-1)/n smoothing branches in
            // DoCalcAndPlaceValue.
            UseWilder = ParamValues[ID_UseWilder].IntValue != 0;

            UpSeries = (FastLine)PassedSeries[0];
            DownSeries = (FastLine)PassedSeries[1];
            ADXSeries = (FastLine)PassedSeries[2];

            SetColorThicknessStyle(UpSeries, ID_ColorUp, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(DownSeries, ID_ColorDown, ParamValues.OnChart == IndicatorShowType.OnMain);
            SetColorThicknessStyle(ADXSeries, ID_ColorADX, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        /// <summary>
        /// Holds every value carried between candles. Because it is a struct, SaveState and
        /// RestoreState copy its fields by plain assignment.
        /// </summary>
        private struct State
        {
            public double prevEMAUp;
            public double prevEMADn;
            public double prevEMAADX;
            public double prevEMATR;
            public ChartCandle prevCandle;
        }

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Zeroes every running average. The new ChartCandle becomes the previous candle that the
        /// first DoCalcAndPlaceValue call compares against.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.prevEMAUp = 0;
            CurrentState.prevEMADn = 0;
            CurrentState.prevEMAADX = 0;
            CurrentState.prevEMATR = 0;
            CurrentState.prevCandle = new ChartCandle();
        }
        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        /// <summary>
        /// Passes the sum of both periods (28 with the defaults) to AdjustForEMA, because ADX
        /// smooths DX, which is itself built from smoothed values.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return AdjustForEMA(ParamValues[ID_Period].IntValue + ParamValues[ID_ADXPeriod].IntValue);
        }

        /// <summary>
        /// For each candle: take +DM, -DM and true range from this candle and the previous one, and
        /// smooth them. Turn the smoothed DM values into percentages of the smoothed true range,
        /// form DX from those, smooth DX into ADX, and plot all three at xCoord. interval, onCandle
        /// and FullRecalc are not read here.
        /// </summary>
        protected override void DoCalcAndPlaceValue(
            double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            double plusDM = 0, minusDM = 0, trueRange = 0, DX = 0;

            // A previous Close of 0 counts as no previous candle, so this bar adds zero movement
            // and zero true range to the averages.
            if (CurrentState.prevCandle.Close != 0)
            {
                double upMove = candle.High - CurrentState.prevCandle.High;
                double downMove = CurrentState.prevCandle.Low - candle.Low;

                // Only the larger move counts; two negative moves, or moves within 1e-7 of each
                // other, give zero for both. Example: previous High 10 and Low 8 with current High
                // 11 and Low 7.5 give upMove 1 and downMove 0.5, so +DM is 1 and -DM is 0.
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

            // Stored before smoothing, so the next call compares against this candle.
            CurrentState.prevCandle = candle;

            if (!UseWilder)
            {
                CurrentState.prevEMAUp += fEMA * (plusDM - CurrentState.prevEMAUp);
                CurrentState.prevEMADn += fEMA * (minusDM - CurrentState.prevEMADn);
                CurrentState.prevEMATR += fEMA * (trueRange - CurrentState.prevEMATR);
            }
            else
            {
                // Weights the old average by (period-1)/period. With period 14, an old value of
                // 1.4 and an input of 2.8 give (1.4*13+2.8)/14 = 1.5. A period of 1 makes both
                // branches return the raw input.
                CurrentState.prevEMAUp = (CurrentState.prevEMAUp * (period - 1) + plusDM) / period;
                CurrentState.prevEMADn = (CurrentState.prevEMADn * (period - 1) + minusDM) / period;
                CurrentState.prevEMATR = (CurrentState.prevEMATR * (period - 1) + trueRange) / period;
            }

            // plusDM and minusDM now hold the +DMI and -DMI percentages. A zero smoothed true
            // range, as on the first bar, yields 0 instead of a division by zero.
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

            // DX is the spread of the two percentages relative to their sum: +DMI 30 and -DMI 10
            // give 20*100/40 = 50. A zero sum gives 0.
            DX = (plusDM + minusDM) == 0 ? 0 : Math.Abs(plusDM - minusDM) * 100 / (plusDM + minusDM);

            if (!UseWilder)
            {
                CurrentState.prevEMAADX += fEMAADX * (DX - CurrentState.prevEMAADX);
            }
            else
            {
                CurrentState.prevEMAADX = (CurrentState.prevEMAADX * (ADXperiod - 1) + DX) / ADXperiod;
            }

            SetLinePoint(UpSeries, xCoord, plusDM);
            SetLinePoint(DownSeries, xCoord, minusDM);
            SetLinePoint(ADXSeries, xCoord, CurrentState.prevEMAADX);
        }

        /// <summary>
        /// One horizontal grid line at 25, labelled without decimals.
        /// </summary>
        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            double[] result = new double[1] { 25.0 };
            SpecialFormat = "0";
            return result;
        }

        public override void Recalculate(
          List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Each slot takes the last Y value of its series, or 0 when that series is missing or
            // empty.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
            ValueToShow[2] = series.Count > 2 && series[2].Count > 0 ? series[2].YValues[series[2].Count - 1] : 0;

            ColorForValueToShow[0] = ID_ColorUp;
            ColorForValueToShow[1] = ID_ColorDown;
            ColorForValueToShow[2] = ID_ColorADX;
        }
    }
}
