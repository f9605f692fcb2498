/*
 * Computes a least-squares moving average. Each candle's value and its x position, counted in
 * intervals, are added to the inherited sum buffers. A regression line is fitted from their sums,
 * and the line's value at the current x is plotted. The header property supplies the indicator's
 * identity and description.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart;

using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable()]
    public class Ind_LSMA: Ind_TimeSeriesForecast
    {
        #region Static Properties

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();

                hdr.ID = "LSMA";
                hdr.Name = "LSMA";
                hdr.ShortName = "LSMA";
                hdr.CompiledType = typeof(Ind_LSMA);
                hdr.Version = new System.Version(1, 0, 0, 0);
                hdr.ValueNames = new List<String>()
                {
                    "Line"
                };

                hdr.Description = "Also called \"moving linear regression\" or \"regression oscillator\". This indicator displays the statistical trend of a security's price over a specified time period by doing linear regression analysis. The indicator is constructed by plotting the last point a linear regression trendline for each period point. ";

                return hdr;
            }
        }
        #endregion

        public Ind_LSMA()
        {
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
                return string.Format("^1LSMA({0})", ParamsString());
            }
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double valueY = GetCandleValue(candle, basedOn);

            if (initx == 0)
                initx = xCoord;

            // x is counted in intervals from the first coordinate seen, so xCoord = initx +
            // 3*interval gives valueX = 3.
            double valueX = (xCoord - initx) / interval;

            BufX.Add(valueX);
            BufY.Add(valueY);
            BufX2.Add(valueX * valueX);
            BufXY.Add(valueX * valueY);

            // The slope b and intercept a are the least-squares fit from n, Σx, Σx², Σy and Σxy.
            // For entries (0,1), (1,2) and (2,3) the sums are 3, 5, 6 and 8, so denom = 6, b = 1,
            // a = 1 and v = 3.
            double denom = BufX.Count * BufX2.Sum - BufX.Sum * BufX.Sum;
            double b = 0;
            // denom is 0 when all x values are equal, for example with a single entry. b then
            // stays 0, and v is the mean of the y values.
            if (denom != 0)
                b = (BufX.Count * BufXY.Sum - BufX.Sum * BufY.Sum) / denom;

            double a = (BufY.Sum - b * BufX.Sum) / BufX.Count;
            double v = valueX * b + a;
            SetLinePoint(theSeries, xCoord, v);
        }
    }
}
