/*
 * Two chart indicators live here, each fed one candle at a time through DoCalcAndPlaceValue after
 * Recalculate hands the candles to BaseRecalculate. The Schaff Trend Cycle takes a fast and a slow
 * EMA of the chosen price, takes their difference, and passes it twice through a min/max scaling
 * over a rolling queue followed by half-weight smoothing, plotting the result on a FastLine
 * series. The Single Regression Channel collects (bar index, price) pairs in rolling queues, fits
 * a least-squares line only when its dirty flag is set, and draws the middle, upper and lower
 * lines itself, keeping their pixel segments for hit testing. Each class keeps its running values
 * in a State struct plus queues that SaveState copies aside and RestoreState copies back.
 * ClearState sizes the queues from parameters that SetValues reads, so SetValues has to run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Steema.TeeChart;
using System.Diagnostics;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using PRIRONOR.Shared;
using System.ComponentModel;
using PRIRONOR.Util;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Globalization;
using RegWin;


namespace PRIRONOR.Charting
{
    #region Schaff Trend Cycle

    /// <summary>
    /// Schaff Trend Cycle oscillator: an EMA difference scaled twice by a stochastic-style step,
    /// giving a line kept inside the 0 to 100 band that GetMinMaxY and GetYAxisGrid assume.
    /// </summary>
    [Serializable]
    public class Ind_SchaffTrendCycle : Indicator
    {
        public const int ID_FastPeriod = 1;
        public const int ID_SlowPeriod = 2;
        public const int ID_Cycle = 3;
        public const int ID_BasedOn = 4;
        public const int ID_LineColor = 100200;

        private FastLine TheSeries;

        /// <summary>
        /// Running EMA values carried from one candle to the next; being a struct, assigning it to
        /// SavedState or CurrentState copies every field at once.
        /// </summary>
        private struct State
        {
            public double lastEMAfast;
            public double lastEMAslow;
            public double lastEMAD;
            public double lastEMAPFF;
        }

        private int fast, slow, cycle;
        /// <summary>
        /// Smoothing factors derived from the periods in SetValues, not stored parameters.
        /// </summary>
        private double fEMAfast, fEMAslow;
        private int basedOn;

        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Buffer1 holds MACD values and Buffer2 holds the smoothed first-stage values; both are
        /// created with size cycle, and the Saved copies are snapshots used by SaveState and
        /// RestoreState.
        /// </summary>
        private FIFOQueue Buffer1, SavedBuffer1;
        private FIFOQueue Buffer2, SavedBuffer2;

        // INTERFACE ELEMENTS

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader f = new IndFileHeader();
                f.ID = "SCT";
                f.Name = "Schaff Trend Cycle";
                f.ShortName = "STC";
                f.CompiledType = typeof(Ind_SchaffTrendCycle);
                f.Version = new Version(1, 0, 0, 0);
                f.Description = "Schaff Trend Cycle - Combines Slow Stochastics and the MACD. The improved signal line gives the STC better ability to act as an early warning sign to detect trends.";
                f.MoreInfoURL = "http://www.investopedia.com/articles/forex/10/schaff-trend-cycle-indicator.asp";
                // Add valid value names for ScanController
                f.ValueNames = new List<string> { "Line" };
                return f;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        public Ind_SchaffTrendCycle()
        {
            // MACD Fast
            // MACD Slow
            // Cycle
            // Based On
            // Line Color

            IndParamCollection pd = new IndParamCollection();

            // Defaults are 13 fast, 26 slow and a cycle of 10, each limited to the range 1 to
            // 5000.
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_FastPeriod, "MACD Fast", 1, 5000, 13, 1, "12345678", null));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_SlowPeriod, "MACD Slow", 1, 5000, 26, 1, "12345678", null));
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Cycle, "Cycle", 1, 5000, 10, 1, "12345678", null));

            pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems, null));

            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_LineColor, "Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = pd;

            SeriesTypeList.Add(IndSeriesTypes.Line);

            // Single slot, refreshed at the end of Recalculate with the last plotted value.
            ValueToShow = new double[1]; // 0 = Line
            ColorForValueToShow = new int[1]; // 0 = ID_LineColor
        }

        public override string LongNameWithParams
        {
            get
            {
                // With the defaults this yields "Schaff Trend Cycle(13,26,10)".
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return String.Format("^1STC({0})", ColorParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            // Only the three periods appear; the Based On choice and the colour are not part of
            // the string.
            return String.Format("{0},{1},{2}",
                    ParamValues[ID_FastPeriod].LongValue.ToString(),
                    ParamValues[ID_SlowPeriod].LongValue.ToString(),
                    ParamValues[ID_Cycle].LongValue.ToString());
        }

        public string ColorParamsString(CultureInfo culture = null)
        {
            return ParamsString(culture);
        }

        protected override void SetValues()
        {
            fast = ParamValues[ID_FastPeriod].IntValue;
            slow = ParamValues[ID_SlowPeriod].IntValue;
            cycle = ParamValues[ID_Cycle].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            // Standard EMA weight 2/(n+1); the 1e0 forces floating-point division, so fast 13
            // gives 2/14 ≈ 0.1429 and slow 26 gives 2/27 ≈ 0.0741.
            fEMAfast = 2 / (fast + 1e0);
            fEMAslow = 2 / (slow + 1e0);

            // Assumes the first passed series was created as a FastLine, matching the Line type
            // registered in the constructor.
            TheSeries = (FastLine)PassedSeries[0];

            SetColorThicknessStyle(TheSeries, ID_LineColor, ParamValues.OnChart == IndicatorShowType.OnMain);
        }

        /// <summary>
        /// Queue sizes come from cycle, so this must follow SetValues; the saved queues are
        /// recreated too, so a later RestoreState starts from empty buffers.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMAfast = 0;
            CurrentState.lastEMAslow = 0;
            CurrentState.lastEMAD = 0;
            CurrentState.lastEMAPFF = 0;

            Buffer1 = new FIFOQueue(cycle);
            SavedBuffer1 = new FIFOQueue(cycle);
            Buffer2 = new FIFOQueue(cycle);
            SavedBuffer2 = new FIFOQueue(cycle);
        }

        protected override void RestoreState()
        {
            // Copies the snapshot back into the live buffers rather than swapping references, so
            // the saved copies stay intact for repeated restores.
            CurrentState = SavedState;
            SavedBuffer1.CopyTo(Buffer1);
            SavedBuffer2.CopyTo(Buffer2);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer1.CopyTo(SavedBuffer1);
            Buffer2.CopyTo(SavedBuffer2);
        }

        public override int BarsNeededForAccurateValue()
        {
            // The larger of the EMA warm-up for either period, as given by AdjustForEMA, and the
            // cycle window.
            return Math.Max(
                    AdjustForEMA(ParamValues[ID_SlowPeriod].IntValue),
                    Math.Max(AdjustForEMA(ParamValues[ID_FastPeriod].IntValue),
                    ParamValues[ID_Cycle].IntValue));
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // The price field picked by the Based On combo, passed as basedOn.
            double dfy = GetCandleValue(candle, basedOn);

            // On the first point of a full recalculation both EMAs are seeded with the price, so
            // MACD starts at exactly 0 instead of ramping up from 0.
            if (FullRecalc && TheSeries.XValues.Count == 0)
            {
                CurrentState.lastEMAfast = dfy;
                CurrentState.lastEMAslow = dfy;
            }
            else
            {
                // Incremental EMA: new = old + alpha × (price − old); with alpha 0.1429, old 100
                // and price 107 the fast EMA becomes 101.
                CurrentState.lastEMAfast = CurrentState.lastEMAfast + fEMAfast * (dfy - CurrentState.lastEMAfast);
                CurrentState.lastEMAslow = CurrentState.lastEMAslow + fEMAslow * (dfy - CurrentState.lastEMAslow);
            }

            double MACD = CurrentState.lastEMAfast - CurrentState.lastEMAslow;

            // Buffer1 only ever receives MACD values, so its high and low bound the stochastic
            // step below.
            Buffer1.Add(MACD);

            double highest, lowest;

            Buffer1.GetHighLow(out highest, out lowest);

            // Position of MACD within the queue's range, 0 to 100; e.g. MACD 1.5 with low 1 and
            // high 3 gives 25. A flat range, including the single-value queue on the first bar,
            // yields 0 and avoids dividing by zero.
            double v2 = (highest == lowest) ? 0 : ((MACD - lowest) * 100 / (highest - lowest));

            // Seeded directly on the first point, then smoothed by half; e.g. previous 40 and new
            // 25 gives 32.5.
            if (FullRecalc && TheSeries.XValues.Count == 0)
                CurrentState.lastEMAD = v2;
            else
                CurrentState.lastEMAD = CurrentState.lastEMAD + 0.5 * (v2 - CurrentState.lastEMAD);

            // The second stage repeats the same scaling on the smoothed values, using Buffer2's
            // own high and low.
            Buffer2.Add(CurrentState.lastEMAD);

            Buffer2.GetHighLow(out highest, out lowest);

            // get the highest/lowest fast %D

            double v3 = (highest == lowest) ? 0 : ((CurrentState.lastEMAD - lowest) * 100 / (highest - lowest));

            // Final half-weight smoothing; this value is the plotted STC, and it starts at 0 on
            // the first bar because both stages see a flat range there.
            if (FullRecalc && TheSeries.XValues.Count == 0)
                CurrentState.lastEMAPFF = v3;
            else
                CurrentState.lastEMAPFF = CurrentState.lastEMAPFF + 0.5 * (v3 - CurrentState.lastEMAPFF);

            // Places the point at xCoord on the line series; CurrentState now holds this bar's
            // values for the next call.
            SetLinePoint(TheSeries, xCoord, CurrentState.lastEMAPFF);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // Fixed range with one unit of margin around the 0 to 100 band, whatever the data.
            min = -1;
            max = 101;
        }

        public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
        {
            // Grid lines at the quarter levels, labelled with whole numbers.
            double[] gs = { 25, 50, 75 };

            SpecialFormat = "0";

            return gs;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Reports the last Y of the first series, or 0 when there is no series or it has no
            // points.
            ValueToShow[0] = (series.Count > 0) && (series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_LineColor;
        }
    }

    #endregion

    #region Single Regression Channel

    /// <summary>
    /// Least-squares channel over the most recent candles, drawn directly on the overlay as three
    /// straight segments rather than as chart series.
    /// </summary>
    [Serializable]
    public class Ind_SingleRegressionChannel : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Width = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ColorThickTop = 100200;
        public const int ID_ColorThickBot = 100201;
        public const int ID_ColorThickMid = 100202;

        /// <summary>
        /// prevX, prevY and prevCoord hold the newest candle, which enters the queues only on the
        /// next call; B, A and RCOff are the fit that GetTraceValues reads.
        /// </summary>
        private struct State
        {
            public double prevX;
            public double prevY;
            public double prevCoord;
            public double B;
            public double A;
            public double RCOff;
        }

        private State SavedState;
        private State CurrentState;

        // public to access them while drawing the trace element
        public FIFOQueue Coords;
        /// <summary>
        /// Each queue holds one term per candle (x, y, x², x·y), so the queue's Sum gives the
        /// running total a regression needs.
        /// </summary>
        public FIFOQueue SumX;
        public FIFOQueue SumY;
        public FIFOQueue SumXX;
        public FIFOQueue SumXY;
        public FIFOQueue SavedCoords;
        public FIFOQueue SavedSumX;
        public FIFOQueue SavedSumY;
        public FIFOQueue SavedSumXX;
        public FIFOQueue SavedSumXY;

        // the calcs get awful without a constant to subtract off
        const double sub = 60000000000000;

        private int period;
        private double width;
        private int basedon;

        /// <summary>
        /// Set by every new candle and cleared by DoLineRecalc, so the fit is redone only when
        /// needed.
        /// </summary>
        private bool dirty = true;
        /// <summary>
        /// InitX is the x coordinate of the first candle and Inter the bar interval; Adjust uses
        /// them to turn x coordinates into bar counts. InitX of 0 means not yet set.
        /// </summary>
        private double InitX = 0;
        private double Inter = 1;
        /// <summary>
        /// Latest fit plus its end values: leftX and rightX are adjusted x values, and valLeft and
        /// valRight are the middle line at those ends.
        /// </summary>
        private double A, B, RCOff;
        private double valLeft, valRight, leftX, rightX;

        private PointF[] P1 = new PointF[3];
        private PointF[] P2 = new PointF[3];

        struct Line
        {
            public int x1, y1, x2, y2;
            public Line(int _x1, int _y1, int _x2, int _y2) { x1 = _x1; y1 = _y1; x2 = _x2; y2 = _y2; }
        }

        /// <summary>
        /// Pixel segments from the last DrawCustomOnOverlay, in middle, upper, lower order, used by
        /// Detect.
        /// </summary>
        private List<Line> Lines = new List<Line>();

        // INTERFACE ELEMENTS
        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader f = new IndFileHeader();
                f.ID = "SingleRegChannel";
                f.Name = "Single Regression Channel";
                f.ShortName = "SRC";
                f.CompiledType = typeof(Ind_SingleRegressionChannel);
                f.Version = new Version(1, 0, 0, 0);
                f.Description = "Single Regression Channel - calculates a regression channel line for the period and shows the channel on it based on standard deviation.";
                // Add valid value names for ScanController
                f.ValueNames = new List<string> { "Middle", "Upper", "Lower" };
                return f;
            }
        }


        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnlyOnMain;
            }
        }

        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get
            {
                return IndicatorHistOrIntraday.IntradayOnly;
            }
        }

        public Ind_SingleRegressionChannel()
        {
            // Period
            // Width
            // Based On
            // Line Color

            IndParamCollection pd = new IndParamCollection();

            // Period defaults to 50 and is bounded only by int.MaxValue; width defaults to 2
            // standard deviations, from 0.1 to 15.
            pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1d, 2147483647d, 50, 1, "12345678", null));
            pd.Add(IndParamDef.NewFloatSpinParam(ID_Width, "Width", 0.1, 15, 2, 0.1, "12345678", null));

            pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems, null));

            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMid, "Mid Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Upper Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));
            pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Lower Line", (MTColor)Color.Empty, 0, DashStyle.Solid, false));

            ParamDefinitions = pd;

            ValueToShow = new double[3]; // 0 = Mid, 1 = Top, 2 = Bot
            ColorForValueToShow = new int[3]; // 0 = ID_ColorThickMid, 1 = ID_ColorThickTop, 2 = ID_ColorThickBot
        }

        public override string LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return String.Format("^^SRC({0})", ParamsString());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            // Indexes 1 and 2 are ID_Period and ID_Width; the width is formatted in the given or
            // current culture with up to two decimals, so 2 shows as "2" and 2.5 as "2.5".
            culture = culture ?? CultureInfo.CurrentCulture;
            return String.Format("{0},{1}",
                    ParamValues[1].IntValue.ToString(),
                    ParamValues[2].FloatValue.ToString("##0.##", culture));
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            width = ParamValues[ID_Width].FloatValue;
            basedon = ParamValues[ID_BasedOn].IntValue;
        }

        public override void ClearState()
        {
            // Sizes every queue from period, which SetValues must have set; a prevX of -1 marks
            // that no candle has been seen yet.
            SumX = new FIFOQueue(period);
            SumY = new FIFOQueue(period);
            SumXX = new FIFOQueue(period);
            SumXY = new FIFOQueue(period);
            Coords = new FIFOQueue(period);
            SavedSumX = new FIFOQueue(period);
            SavedSumY = new FIFOQueue(period);
            SavedSumXX = new FIFOQueue(period);
            SavedSumXY = new FIFOQueue(period);
            SavedCoords = new FIFOQueue(period);
            CurrentState.prevX = -1; // initial value
            CurrentState.prevY = -1;
        }

        protected override void RestoreState()
        {
            SavedSumX.CopyTo(SumX);
            SavedSumY.CopyTo(SumY);
            SavedSumXX.CopyTo(SumXX);
            SavedSumXY.CopyTo(SumXY);
            SavedCoords.CopyTo(Coords);
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SumX.CopyTo(SavedSumX);
            SumY.CopyTo(SavedSumY);
            SumXX.CopyTo(SavedSumXX);
            SumXY.CopyTo(SavedSumXY);
            Coords.CopyTo(SavedCoords);
            SavedState = CurrentState;
        }

        private double Adjust(double x)
        {
            // Maps an x coordinate to bars since the first candle; e.g. InitX 1000, interval 60
            // and x 1180 give 3. Keeping x small keeps the squared sums from growing huge.
            return (x - InitX) / Inter;
        }

        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // The first candle after a full recalculation fixes the origin and scale for Adjust.
            if (InitX == 0)
            {
                InitX = xCoord;
                Inter = interval;
            }

            // The queues receive the previous candle, not the current one, so after n calls they
            // hold n−1 points up to the queue size; the newest candle stays in CurrentState.
            if (CurrentState.prevX > -1)
            {
                // i.e. not the first pass through
                Coords.Add(CurrentState.prevCoord);
                SumX.Add(CurrentState.prevX);
                SumY.Add(CurrentState.prevY);

                // Compound formulas cause problem with time so separate them out
                SumXX.Add(CurrentState.prevX * CurrentState.prevX);
                SumXY.Add(CurrentState.prevX * CurrentState.prevY);
            }

            // Stores the current candle for the next call; prevCoord keeps the raw x coordinate
            // used for drawing and range checks.
            CurrentState.prevX = Adjust(xCoord);
            CurrentState.prevY = GetCandleValue(candle, basedon);
            CurrentState.prevCoord = xCoord;
            dirty = true;
        }

        private void DoLineRecalc()
        {
            // Nothing has been cleared yet, or no point has reached the queues, so the previous
            // fit is kept.
            if (SumX == null) return;
            int N = SumX.Count;

            if (N == 0) return;

            // Ordinary least squares: B = (NΣxy − ΣxΣy) / (NΣx² − (Σx)²). A zero denominator, as
            // with a single point, gives a flat slope.
            double d = N * SumXX.Sum - SumX.Sum * SumX.Sum;
            B = (d == 0) ? 0 : (N * SumXY.Sum - SumX.Sum * SumY.Sum) / d;

            // A = (Σy − BΣx) / N. For points (0,10), (1,12), (2,14): Σx 3, Σy 36, Σx² 5, Σxy 40,
            // so B = 12/6 = 2 and A = 10.
            A = (SumY.Sum - B * SumX.Sum) / N;

            double SDTot = 0;

            // Sums squared residuals over the queued points; the points in the example lie on the
            // line, so the total is 0.
            for (int i = 0; i < N; ++i)
            {
                d = SumY[i] - (SumX[i] * B + A);
                SDTot += d * d;
            }

            // Channel half-width is width times the root-mean-square residual, dividing by N
            // rather than N−1.
            RCOff = width * Math.Sqrt(SDTot / N);

            // The line starts at the oldest queued x but ends at the newest candle, which is not
            // part of the fit.
            leftX = SumX.First;
            rightX = CurrentState.prevX;
            valLeft = leftX * B + A;
            valRight = rightX * B + A;

            CurrentState.B = B;
            CurrentState.A = A;
            CurrentState.RCOff = RCOff;

            dirty = false;
        }

        private void ClipPixels(ref int X1, ref int Y1, ref int X2, ref int Y2, Rectangle R)
        {
            // Clips a segment only horizontally to R; Y is recomputed from the line equation at
            // the cut and never clipped vertically.
            if (X1 == X2) // vertical, won't show but just don't want divide by zero error
                return;

            // Both ends lie on the same outer side, so the segment is pushed 400 pixels further
            // out instead of being clipped.
            if (X1 > R.Right && X2 > R.Right)
            {
                X1 = X1 + 400;
                X2 = X2 + 400;
                return; // off the image
            }

            if (X1 < R.Left && X2 < R.Left)
            {
                X1 = X1 - 400;
                X2 = X2 - 400;
                return; // off the image
            }

            // Slope and intercept in pixels; e.g. (−50,100) to (50,200) with R.Left 0 gives m 1
            // and C 150, so the left end becomes (0,150).
            double m = (Y2 - Y1 + 0.0) / (X2 - X1);
            double C = Y1 - X1 * m;

            if (X1 < R.Left)
            {
                X1 = R.Left;
                Y1 = Convert.ToInt32(m * R.Left + C);
            }

            if (X2 > R.Right)
            {
                X2 = R.Right;
                Y2 = Convert.ToInt32(m * R.Right + C);
            }
        }

        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            // If this is used in an expression plot and we don't show it, return null
            if ((!ForPaintbar) && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue))
                return null;

            // Recomputes the fit lazily, so trace values match the candles added since the last
            // draw.
            if (this.dirty)
            {
                DoLineRecalc();
            }

            if (SumX == null || SumX.Count == 0)
                return null;

            // Outside the span from the oldest queued candle to the newest, the channel has no
            // value.
            if (XCoord < Coords.First || XCoord > CurrentState.prevCoord)
                return null;

            List<TraceValue> Vals = new List<TraceValue>();

            ParVal pv = ParamValues[ID_ColorThickMid];

            // Middle line at this x, with upper and lower offset by RCOff; scans get black instead
            // of the configured colours.
            double Line = Adjust(XCoord) * CurrentState.B + CurrentState.A;

            Vals.Add(new TraceValue(Line, IsForScan ? Color.Black : pv.ColorValue.GetColor(Parent.ColorSetID)));

            pv = ParamValues[ID_ColorThickTop];

            Vals.Add(new TraceValue(Line + CurrentState.RCOff, IsForScan ? Color.Black : pv.ColorValue.GetColor(Parent.ColorSetID)));

            pv = ParamValues[ID_ColorThickBot];

            Vals.Add(new TraceValue(Line - CurrentState.RCOff, IsForScan ? Color.Black : pv.ColorValue.GetColor(Parent.ColorSetID)));

            return Vals.ToArray();
        }

        public override bool Detect(Indicator.Layer layer, List<Series> series, int x, int y)
        {
            // Detects the point at x,y. X and Y are in Screen Form.

            if (layer != Indicator.Layer.Line)
            {
                return false;
            }

            try
            {
                // Hit test against the segments from the last draw: cheap rejection by x span and
                // by the y bounds widened by 9 pixels, then an exact distance of at most 9 pixels.
                // Any exception counts as a miss.
                foreach (Line l in Lines)
                {
                    if (x < l.x1 || x > l.x2)
                    {
                        continue; // not close horizontally
                    }

                    if (y > Math.Max(l.y1, l.y2) + 9 || y < Math.Min(l.y1, l.y2) - 9)
                    {
                        continue;
                    }

                    double d = MTUtil.DistanceFromPointToLine(x, y, l.x1, l.y1, l.x2, l.y2, true);
                    if (d <= 9)
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public override void DrawCustomOnOverlay(Graphics g, Rectangle R)
        {
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)
                return;

            if (this.dirty)
            {
                DoLineRecalc();
            }

            if (SumX == null || SumX.Count == 0)
                return;

            try
            {
                // Segments are rebuilt on every draw, so Detect always matches what was painted
                // last.
                Lines.Clear();

                int X1, Y1, X2, Y2;
                X1 = XAxis.CalcXPosValue(Coords.First);
                Y1 = YAxis.CalcYPosValue(valLeft);
                X2 = XAxis.CalcXPosValue(CurrentState.prevCoord);
                Y2 = YAxis.CalcYPosValue(valRight);

                ParVal pv = ParamValues[ID_ColorThickMid];
                // ClipPixels changes X1 and X2 by reference, so the unclipped ends are saved and
                // restored before each of the next two lines.
                int SaveX1 = X1;
                int SaveX2 = X2;

                using (Pen p = new Pen(UseColorHighlight ? SettingsSelectedColor : pv.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(pv.ExtraIntValue)))
                {
                    MTUtil.SetLineStyle(p, (DashStyle)pv.Values[2].Int);

                    // Clipping happens before drawing, and the clipped coordinates are the ones
                    // recorded for Detect.
                    ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                    g.DrawLine(p, X1, Y1, X2, Y2);
                }
                Lines.Add(new Line(X1, Y1, X2, Y2) { });

                X1 = SaveX1;
                X2 = SaveX2;
                // The upper line is the middle line shifted by RCOff in price, converted to pixels
                // at both ends.
                Y1 = YAxis.CalcYPosValue(valLeft + RCOff);
                Y2 = YAxis.CalcYPosValue(valRight + RCOff);
                pv = ParamValues[ID_ColorThickTop];

                using (Pen p = new Pen(UseColorHighlight ? SettingsSelectedColor : pv.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(pv.ExtraIntValue)))
                {
                    MTUtil.SetLineStyle(p, (DashStyle)pv.Values[2].Int);

                    ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                    g.DrawLine(p, X1, Y1, X2, Y2);
                }
                Lines.Add(new Line(X1, Y1, X2, Y2) { });

                X1 = SaveX1;
                X2 = SaveX2;
                Y1 = YAxis.CalcYPosValue(valLeft - RCOff);
                Y2 = YAxis.CalcYPosValue(valRight - RCOff);
                pv = ParamValues[ID_ColorThickBot];

                using (Pen p = new Pen(UseColorHighlight ? SettingsSelectedColor : pv.ColorValue.GetColor(Parent.ColorSetID), highlightwidth(pv.ExtraIntValue)))
                {
                    MTUtil.SetLineStyle(p, (DashStyle)pv.Values[2].Int);

                    ClipPixels(ref X1, ref Y1, ref X2, ref Y2, R);

                    g.DrawLine(p, X1, Y1, X2, Y2);
                }

                Lines.Add(new Line(X1, Y1, X2, Y2) { });
            }
            catch (Exception E)
            {
                MTErrorObj t1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, E, null);
                MTError.AddError(t1);
            }
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // A full recalculation clears InitX, so the next candle sets a new origin for Adjust.
            if (FullRecalc)
                InitX = 0;

            BaseRecalculate(candles, interval, series, FullRecalc);

            // Ensure DoLineRecalc is not performed in next paintbar; Therefore used in Chart Anno Values/Chart Thumbtrace
            DoLineRecalc();

            // The fit has just been redone, so the reported values are the channel at the newest
            // candle: middle, upper and lower.
            ValueToShow[0] = valRight;
            ColorForValueToShow[0] = ID_ColorThickMid;
            ValueToShow[1] = valRight + RCOff;
            ColorForValueToShow[1] = ID_ColorThickTop;
            ValueToShow[2] = valRight - RCOff;
            ColorForValueToShow[2] = ID_ColorThickBot;
        }

        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            // Legend sample made of filled bars only: with the pen hidden, each Rectangle call
            // draws just the brush colour.
            g.Pen.Visible = false;

            ParVal pv;

            // With R.Top 0 and R.Bottom 20, the upper bar spans 2 to 4, the lower 16 to 18 and the
            // middle 9 to 11.
            int off = 2;

            pv = ParamValues[ID_ColorThickTop];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + off, R.Right, R.Top + 2 + off);

            pv = ParamValues[ID_ColorThickBot];
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 2 - off, R.Right, R.Bottom - off);

            pv = ParamValues[ID_ColorThickMid];
            int m = (R.Top + R.Bottom) / 2;
            g.Brush.Color = pv.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, m - 1, R.Right, m + 1);
        }

        public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
        {
            // When this parameter is 0 the channel does not widen the axis range, and min and max
            // come back unchanged.
            if (ParamValues[100002].IntValue == 0)
                return;

            if (this.dirty) DoLineRecalc();

            // Since the lines are straight, checking the channel at both ends of the visible
            // range, clamped to the fitted span, covers its extremes.
            double xmin1 = Adjust(xmin);

            xmin1 = Math.Max(xmin1, leftX);

            // Skipped when the visible range starts after the channel ends.
            if (xmin1 <= rightX)
            {
                double y1 = xmin1 * B + A;
                min = Math.Min(y1 - RCOff, min);
                max = Math.Max(y1 + RCOff, max);
            }

            double xmax1 = Adjust(xmax);

            xmax1 = Math.Min(xmax1, rightX);

            // Skipped when the visible range ends before the channel starts.
            if (xmax1 >= leftX)
            {
                double y2 = xmax1 * B + A;
                min = Math.Min(y2 - RCOff, min);
                max = Math.Max(y2 + RCOff, max);
            }
        }
    }

    #endregion
}
