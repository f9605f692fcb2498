/*
 * Draws a band around a rolling least-squares regression line of the chosen candle value. For each
 * bar, DoCalcAndPlaceValue pushes the bar's offset from the first bar and its price into
 * running-sum queues sized by the period. It fits slope and intercept from those sums, places the
 * fitted value as the center line, and puts the upper and lower edges at Width times an error term
 * built from squared residuals. SetValues must run before ClearState, since the queues take their
 * size from the period field it fills. SaveState and RestoreState copy the five live queues to and
 * from five saved twins, and Recalculate resets the x origin on a full pass and publishes the last
 * upper, lower and center values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_StandardErrorBand : Indicator
    {

        /// <summary>
        /// Builds a fresh header on each read; the three ValueNames line up with the three
        /// ValueToShow slots that Recalculate fills in the same order.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader Retval = new IndFileHeader();
                Retval.ID = "SEB";
                Retval.Name = "Standard Error Band";
                Retval.ShortName = "SEB";
                Retval.CompiledType = typeof(Ind_StandardErrorBand);
                Retval.Version = new System.Version(1, 0, 0, 0); ;
                Retval.Description = "Standard Error Band -  shows trend direction and price volatility around the trend. The mid line is the linear regression curve.";
                Retval.MoreInfoURL = "http://www.onlinetradingconcepts.com/TechnicalAnalysis/StandardErrorBands.html";
                Retval.ValueNames = new List<string> { "Upper", "Lower", "Center" };
                return Retval;
            }
        }

        /// <summary>
        /// Reports only the band-fill parameter as a color ID; the three color-style-thickness IDs
        /// return false.
        /// </summary>
        public static bool IsColorIDREF(int ID)
        {
            return ID == ID_ShadeBand;
        }


        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        /// <summary>
        /// Keys into ParamDefinitions and ParamValues; every lookup in this class goes through
        /// these, so each key must match the one used when the parameter was added in the
        /// constructor.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_WidthPercent = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ShadeBand = 4;
        public const int ID_ShowCenterLine = 5;
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickCent = 100202;

        /// <summary>
        /// Queues whose Count and Sum feed the least-squares fit: x, price, x squared and x times
        /// price, plus the squared residual of each bar.
        /// </summary>
        protected FIFOQueue BufX;
        protected FIFOQueue BufY;
        protected FIFOQueue BufX2;
        protected FIFOQueue BufXY;
        protected FIFOQueue BufDiff;

        /// <summary>
        /// Snapshots of the five live queues, written by SaveState and copied back by RestoreState.
        /// </summary>
        protected FIFOQueue SavedBufX;
        protected FIFOQueue SavedBufY;
        protected FIFOQueue SavedBufX2;
        protected FIFOQueue SavedBufXY;
        protected FIFOQueue SavedBufDiff;

        private HighLow TheSeries;
        private FastLine CenterSeries;

        protected int period;
        protected int basedOn;
        private bool showAsBand = false;
        private bool showCenterLine = false;
        /// <summary>
        /// Chart x of the first bar, used as the origin so x counts bars from zero; zero means
        /// unset, and Recalculate clears it on a full pass.
        /// </summary>
        protected double initx = 0;

        /// <summary>
        /// Band half-width multiplier taken from the Width parameter.
        /// </summary>
        private double PerWidth;


        // -----------
        public Ind_StandardErrorBand() : base()
        {
            IndParamCollection par = new IndParamCollection();
            // the params know what series they need and populate the client Parent's series list

            par.Add(IndParamDef.NewIntegerSpinParam(Ind_StandardErrorBand.ID_Period, "Period", 1, 20000, 20));
            // Width ranges 0.1 to 100, default 2, and multiplies the error term on each side of
            // the center line.
            par.Add(IndParamDef.NewFloatSpinParam(Ind_StandardErrorBand.ID_WidthPercent, "Width", 0.1, 100, 2, 0.01));
            par.Add(IndParamDef.NewComboBoxParam(Ind_StandardErrorBand.ID_BasedOn, "Based On", 0, StandardBasedOnItems, null));
            par.Add(IndParamDef.NewColorShadingParam(Ind_StandardErrorBand.ID_ShadeBand, "Fill Band", (MTColor)Color.Empty, 30, true, false));
            par.Add(IndParamDef.NewCheckBoxParam(Ind_StandardErrorBand.ID_ShowCenterLine, "Show Center Line", 0, false));
            par.Add(IndParamDef.NewColorStyleThicknessParam(Ind_StandardErrorBand.ID_ColorThickTop, "Upper", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
            par.Add(IndParamDef.NewColorStyleThicknessParam(Ind_StandardErrorBand.ID_ColorThickBot, "Lower", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
            par.Add(IndParamDef.NewColorStyleThicknessParam(Ind_StandardErrorBand.ID_ColorThickCent, "Center", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));

            this.ParamDefinitions = par;
            // SetValues casts PassedSeries[0] to HighLow and PassedSeries[1] to FastLine, so this
            // Band-then-Line order must be kept.
            this.SeriesTypeList.Add(IndSeriesTypes.Band); // thick up-down
            this.SeriesTypeList.Add(IndSeriesTypes.Line);  // thick center

            // Three slots for Upper, Lower and Center; Recalculate fills both the values and the
            // matching color parameter IDs.
            ValueToShow = new double[3];
            ColorForValueToShow = new int[3];
        } // end constructor

        // -------
        public override string LongNameWithParams
        {
            get
            {
                // With period 20 and width 2 this gives Standard Error Band(20,2).
                return string.Format("{1}({0})", ParamsString(), Ind_StandardErrorBand.CurrentIndFileHeaderREF.Name);
            }
        }
        public override string ShortNameWithParams
        {
            get { return string.Format("^^SEB({0})", ParamsString()); }
        }


        // -------
        public override string ParamsString(CultureInfo culture = null)
        {
            // The culture only affects the width, formatted with up to three decimals; period 20
            // and width 2.5 in the invariant culture give 20,2.5.
            culture = culture ?? CultureInfo.CurrentCulture;
            return string.Format("{0},{1}", this.ParamValues[Ind_StandardErrorBand.ID_Period].LongValue.ToString(),
                this.ParamValues[Ind_StandardErrorBand.ID_WidthPercent].FloatValue.ToString("##0.###", culture));
        }

        // ---------
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            // The legend swatch is drawn from filled rectangles only, so the pen is hidden.
            g.Pen.Visible = false; ;
            ParVal pt;
            if (ParamValues[ID_ShadeBand].Values[2].Boolean)
            {
                pt = ParamValues[ID_ShadeBand];
                // Fade receives 1 minus the shading opacity as a fraction, so an opacity of 30
                // passes 0.7.
                g.Brush.Color = System.Drawing.ColorExtensions.Fade(pt.Values[0].Color.GetColor(this.Parent.ColorSetID),
                                                 Parent.ChartBackgroundColor, 1.0 - pt.Values[1].Double / 100.0);
                g.Rectangle(R);
            }
            int yOffset = 3;
            // Edges are drawn 2 pixels thick, inset 3 pixels from the top and bottom, or 2 when a
            // fill or a center line shares the swatch.
            if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue != 0) yOffset = 2;
            pt = ParamValues[ID_ColorThickTop];
            g.Brush.Color = pt.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + yOffset, R.Right, R.Top + 2 + yOffset);
            pt = ParamValues[ID_ColorThickBot];
            g.Brush.Color = pt.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - yOffset, R.Right, R.Bottom - yOffset);

            if (ParamValues[ID_ShowCenterLine].IntValue != 0)
            {
                pt = ParamValues[ID_ColorThickCent];
                // The center line is a 2-pixel strip around the vertical middle of R.
                int y = (R.Top + R.Bottom) / 2;
                g.Brush.Color = pt.ColorValue.GetColor(Parent.ColorSetID);
                g.Rectangle(R.Left, y - 1, R.Right, y + 1);
            }
        } // end method

        // ------------
        protected override void SetValues()
        { // only way to get client's property effects for this Indicator are to do this here
            // Caches parameters into fields that DoCalcAndPlaceValue reads on each bar; ClearState
            // also sizes its queues from period, so this must run first.
            period = ParamValues[ID_Period].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;
            PerWidth = ParamValues[ID_WidthPercent].FloatValue;
            showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
            showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;

            TheSeries = (HighLow)PassedSeries[0];
            SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand);

            CenterSeries = (FastLine)PassedSeries[1];
            SetColorThicknessStyle(CenterSeries,
                        ID_ColorThickCent);
            // The center series is still calculated on every bar; the checkbox only hides it.
            CenterSeries.HiddenByIndividualIndicator = !showCenterLine;
        }

        // ------- Call this for Onscreen Clear
        public override void ClearState()
        {
            // Allocates all ten queues anew, dropping any sums from an earlier pass.
            BufX = new FIFOQueue(period);
            BufY = new FIFOQueue(period);
            BufX2 = new FIFOQueue(period);
            BufXY = new FIFOQueue(period);
            BufDiff = new FIFOQueue(period);

            SavedBufX = new FIFOQueue(period);
            SavedBufY = new FIFOQueue(period);
            SavedBufX2 = new FIFOQueue(period);
            SavedBufXY = new FIFOQueue(period);
            SavedBufDiff = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            // Copies the saved snapshot back into the live queues, undoing any bars added since
            // the last SaveState.
            SavedBufX.CopyTo(this.BufX);
            SavedBufY.CopyTo(this.BufY);
            SavedBufX2.CopyTo(this.BufX2);
            SavedBufXY.CopyTo(this.BufXY);
            SavedBufDiff.CopyTo(this.BufDiff);
        }


        // ----- set savestate for next time
        protected override void SaveState()
        {
            // Snapshots all five live queues; RestoreState copies in the other direction.
            BufX.CopyTo(SavedBufX);
            BufY.CopyTo(SavedBufY);
            BufX2.CopyTo(SavedBufX2);
            BufXY.CopyTo(SavedBufXY);
            BufDiff.CopyTo(SavedBufDiff);
        }

        // ------
        public override int BarsNeededForAccurateValue()
        {
            // One full period of bars is needed before the queues hold a complete set of values.
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double price = GetCandleValue(candle, basedOn);
            if (initx == 0) initx = xCoord;
            // x is the bar number counted from initx, so an xCoord three intervals after the first
            // bar gives x = 3.
            double x = (double)(xCoord - initx) / (double)interval;
            BufX.Add(x);
            BufY.Add(price);
            BufX2.Add(x * x);
            BufXY.Add(x * price);
            // bot is n·Σx² − (Σx)², the slope denominator; it is zero when every x in the queues
            // is equal, as on the first bar, and the slope then stays 0 so the fit is flat at the
            // mean price.
            double bot = (BufX.Count * BufX2.Sum - BufX.Sum * BufX.Sum);
            double Slope = 0;
            // Example with x 0,1,2 and prices 10,12,14: n=3, Σx=3, Σx²=5, Σxy=40, Σy=36, bot=6,
            // slope=(120−108)/6=2, offset=(36−6)/3=10, and yvalue at x=2 is 14.
            if (bot != 0) Slope = (BufX.Count * BufXY.Sum - BufX.Sum * BufY.Sum) / bot;
            double Offset = (BufY.Sum - Slope * BufX.Sum) / BufX.Count;

            double yvalue = x * Slope + Offset;

            // Only the current bar's residual against the current fit is stored, so older entries
            // keep the residual from the fit they were measured against.
            BufDiff.Add((yvalue - price) * (yvalue - price));
            // Dividing the sum by n squared equals sqrt(Σ)/n; stored residuals 4 and 0 give
            // sqrt(4/4)=1, and with Width 2 the band spans yvalue ± 2.
            double StdDev = Math.Sqrt(BufDiff.Sum / (BufDiff.Count * BufDiff.Count));

            SetBandPoint(TheSeries, xCoord, yvalue + PerWidth * StdDev, yvalue - PerWidth * StdDev);
            SetLinePoint(CenterSeries, xCoord, yvalue);
        } // end method


        // -----------
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            // Resetting initx makes the first bar of a full pass x = 0 again.
            if (FullRecalc) initx = 0;
            BaseRecalculate(candles, interval, series, FullRecalc);
            TheSeries = (HighLow)series[0];

            // Band values fall back to 0 when the series is empty, while Center uses
            // double.MinValue whenever the center series is missing, empty or hidden.
            ValueToShow[0] = TheSeries.Count > 0 ? (double)TheSeries.HighValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThickTop;
            ValueToShow[1] = TheSeries.Count > 0 ? (double)TheSeries.LowValues[TheSeries.Count - 1] : 0;
            ColorForValueToShow[1] = ID_ColorThickBot;
            ValueToShow[2] = series.Count > 1 && series[1].Count > 0 && series[1].Visible == true ?
                 (double)series[1].YValues[series[1].Count - 1]
                                                    : double.MinValue;
            ColorForValueToShow[2] = ID_ColorThickCent;
        }
    } // end class
} // end namespace
