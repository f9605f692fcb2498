/*
 * Plots a time series forecast. For each bar it fits a least-squares straight line to the recent
 * based-on values and plots that line's value a chosen number of bars ahead. Each bar's x is its
 * distance in intervals from the first bar, and four queues hold x, y, x squared and x times y, so
 * the fit needs only their counts and sums. ClearState creates the queues from the period read in
 * SetValues, SaveState and RestoreState copy them to and from a second set, and Recalculate resets
 * the first-bar origin on a full recalculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using PRIRONOR.Shared;
using PRIRONOR.Util;

using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    [Serializable]
	public class Ind_TimeSeriesForecast : Indicator 
    {
        static public IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "TSF";
                header.Name = "Time Series Forecast";
                header.ShortName = "TSF";
                header.CompiledType = typeof(Ind_TimeSeriesForecast);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "Time Series Forecast - calculates a linear regression trendline and plots its endpoint";
                header.MoreInfoURL = "http://www.metastock.com/Customer/Resources/TAAZ/?c=3&p=109";
                header.ValueNames = new List<string>(new string[] { "Line" });
                return header;
            }
        }

        static public IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMain;
            }
        }

        public const int ID_Period = 1;		//عدد الفترات
        public const int ID_BasedOn = 2;	//مبني على
        public const int ID_Forecast = 3;	//توقع
        public const int ID_ColorThick = 100200;

        public Ind_TimeSeriesForecast()
        {
            IndParamCollection pdc = new IndParamCollection();

            pdc.Add(IndParamDef.NewIntegerSpinParam(Ind_TimeSeriesForecast.ID_Period,       //ID Number
                "Period",
                1, 20000,   //Valid range
                20, 1, "12345678"));                           //Default value, increments

            pdc.Add(IndParamDef.NewIntegerSpinParam(Ind_TimeSeriesForecast.ID_Forecast,     //ID Number
                "Forecast",
                1, 20,      //Valid range
                1, 1, "12345678"));                            //Default value, increments

            // The chosen index tells GetCandleValue which candle field to read in
            // DoCalcAndPlaceValue; the default 0 is the first entry of StandardBasedOnItems.
            pdc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On",
                0, StandardBasedOnItems));

            pdc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_TimeSeriesForecast.ID_ColorThick, "Line",
                (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = pdc;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        override public string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }
        override public string ShortNameWithParams
        {
            get
            {
                return string.Format("^1TSF({0})", ParamsString());
            }
        }

        override public string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[Ind_TimeSeriesForecast.ID_Period].LongValue, ParamValues[Ind_TimeSeriesForecast.ID_Forecast].LongValue);
        }

        protected override void SetValues()
        {
            period = ParamValues[Ind_TimeSeriesForecast.ID_Period].IntValue;
            forecast = ParamValues[Ind_TimeSeriesForecast.ID_Forecast].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            theSeries = (FastLine)PassedSeries[0];

			SetColorThicknessStyle(theSeries, Ind_TimeSeriesForecast.ID_ColorThick, false);
        }

        /// <summary>
        /// The queues are sized from the period field, so SetValues must run before this; both the
        /// working set and the saved set start empty.
        /// </summary>
        override public void ClearState()
        {
            BufX = new FIFOQueue(period);
            BufY = new FIFOQueue(period);
            BufX2 = new FIFOQueue(period);
            BufXY = new FIFOQueue(period);

            SavedBufX = new FIFOQueue(period);
            SavedBufY = new FIFOQueue(period);
            SavedBufX2 = new FIFOQueue(period);
            SavedBufXY = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            SavedBufX.CopyTo(BufX);
            SavedBufY.CopyTo(BufY);
            SavedBufX2.CopyTo(BufX2);
            SavedBufXY.CopyTo(BufXY);
        }

        protected override void SaveState()
        {
            BufX.CopyTo(SavedBufX);
            BufY.CopyTo(SavedBufY);
            BufX2.CopyTo(SavedBufX2);
            BufXY.CopyTo(SavedBufXY);
        }

        public override int  BarsNeededForAccurateValue()
        {
            // The warm-up equals the number of bars in the regression window.
            return (ParamValues[Ind_TimeSeriesForecast.ID_Period].IntValue);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double yValue = GetCandleValue(candle, basedOn);
            // The first bar's xCoord becomes the origin, with 0.0 meaning no origin has been set
            // yet; Recalculate clears it on a full recalculation.
            if(initx == 0.0)
                initx = xCoord;

            // Dividing by interval turns the offset into a bar count; for example, a bar two
            // intervals past the origin gets x = 2.
            double x = (xCoord - initx)/interval;
            BufX.Add(x);
            BufY.Add(yValue);
            BufX2.Add(x*x);
            BufXY.Add(x*yValue);

            // Slope b = (n·Σxy − Σx·Σy) / (n·Σx² − (Σx)²) and intercept a = (Σy − b·Σx) / n. With
            // one point the divisor is x² − x² = 0, so b stays 0 and a is that point's y. For the
            // points (0,10), (1,12) and (2,14): n=3, Σx=3, Σx²=5, Σxy=40, Σy=36, so b =
            // (120−108)/(15−9) = 2 and a = (36−6)/3 = 10.
            double bdiv=(BufX.Count*BufX2.Sum-BufX.Sum*BufX.Sum);
            double b=0.0;
            if(bdiv != 0.0)
                b = (BufX.Count*BufXY.Sum-BufX.Sum*BufY.Sum)/bdiv;
            double a=(BufY.Sum-b*BufX.Sum)/BufX.Count;

            // Evaluates the fitted line forecast bars beyond the current x; in the example with
            // forecast 1, (2 + 1) * 2 + 10 = 16. The point is still plotted at the current bar's
            // xCoord.
            double forecast = (x + this.forecast) * b + a;
            SetLinePoint(theSeries, xCoord, forecast);
        }

        protected double initx = 0.0;
        override public void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            if (FullRecalc)
                initx = 0.0;
            BaseRecalculate(candles, interval, series, FullRecalc);
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count-1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }

        #region TSF_Specific

        protected FIFOQueue BufX;
        protected FIFOQueue BufY;
        protected FIFOQueue BufX2;
        protected FIFOQueue BufXY;

        protected FIFOQueue SavedBufX;
        protected FIFOQueue SavedBufY;
        protected FIFOQueue SavedBufX2;
        protected FIFOQueue SavedBufXY;

        protected FastLine theSeries;

        protected int period;
        protected int forecast;
        protected int basedOn;
        #endregion
    }
}
