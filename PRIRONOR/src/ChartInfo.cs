/*
 * Holds the state of one chart panel: a TeeChart control, the transparent overlay drawn above it,
 * its Y axes, its indicators and its user drawing items. Drawing items flow in both directions.
 * GetDrawItems selects this panel's items. SetDrawingItem turns their pixel positions into x
 * percentages, values and stored times through SetDrawItemChartCoord. PrecalcDrawItems turns
 * stored times back into x percentages through GetDrawItemChartCoord, and CalcDrawItemPixels turns
 * those into pixels. Y scaling is also staged: CalculateMinMaxY computes a range for each
 * ChartAxis, optionally anchoring compare axes and merging sub-chart axes with MergeAxes, then
 * Adjust writes the ranges into TeeChart and RefreshChart repaints with optional clipping.
 * CalcValues, ShowValues and ShowValue build and lay out the value labels on the vertical axis,
 * and DrawLegends draws status icons and indicator legends across the top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System.Diagnostics;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System.Text.RegularExpressions;

namespace PRIRONOR
{
    // A ChartInfo class encapsulates a chart and its associated transparency overlay.
    public class ChartInfo : IDisposable
    {
        /// <summary>
        /// Static, so a single value is shared by every ChartInfo instance.
        /// </summary>
        public static bool IndependentPBOffsets = false;
        /// <summary>
        /// The TeeChart control for this panel; nearly every method reads its axes or its
        /// AdjustedChartRect.
        /// </summary>
        public TChart TheChart;
        /// <summary>
        /// Transparent control above the chart; the constructor links it to TheChart and
        /// ResetOverlaySize keeps it the same size and position.
        /// </summary>
        public Transparency Overlay;
        /// <summary>
        /// Static and shared by all panels; DrawLegends adds an entry under a lock each time GDI+
        /// throws an ExternalException while drawing legends.
        /// </summary>
        private static BandwidthQueue _gdiErrorQueue = new BandwidthQueue(60, false);

        public Indicator.PaintbarDrawingOffsets PBOffsetsFore = new Indicator.PaintbarDrawingOffsets();
        public Indicator.PaintbarDrawingOffsets PBOffsetsBack = new Indicator.PaintbarDrawingOffsets();

        /// <summary>
        /// When true, MergeAxes only groups axes whose ranges are exactly equal, so differently
        /// scaled sub-chart axes stay separate.
        /// </summary>
        public bool DoNotSyncScales = false;

        /// <summary>
        /// GetDrawItems keeps only the DrawItems whose WhichChart equals this value.
        /// </summary>
        public long DrawingID = 0;
        /// <summary>
        /// Rebuilt by GetDrawItems; PrecalcDrawItems, CalcDrawItemPixels and SetDrawingItem fill in
        /// the coordinate arrays of its items.
        /// </summary>
        public TList<ChartDrawItem> ChartDrawItems = new TList<ChartDrawItem>();

        /// <summary>
        /// Entry 0 is always the primary axis wrapped by the constructor; later entries are custom
        /// axes, which RemoveAllIndicators deletes while keeping entry 0.
        /// </summary>
        public List<ChartAxis> ChartAxes = new List<ChartAxis>();

        /// <summary>
        /// Lets Adjust apply its one-time rendering settings only on its first call.
        /// </summary>
        private bool ChartOptimized = false;

        // The min and max candle points found when the y extents were last calculated
        public PointDouble[] MinMaxCandlePoints;

        /// <summary>
        /// Backing field for HideIndicators; the setter also pushes the value into every current
        /// indicator.
        /// </summary>
        private bool _hideIndicators;

        /// <summary>
        /// Wraps a TeeChart Axis together with the range computed for it. CalculateMinMaxY and
        /// MergeAxes write ChartYMin/ChartYMax, Adjust copies them into the axis, and the
        /// prevYMin/prevYMax snapshot lets RefreshChart detect whether the axis moved since the
        /// last repaint.
        /// </summary>
        public class ChartAxis
        {
            public Axis axis;
            /// <summary>
            /// 0 for the axis created from an existing TeeChart axis; set from the caller's
            /// argument for custom axes.
            /// </summary>
            public int BelongsToIndicator;
            private double _chartYMin;

            public double ChartYMin
            {
                get { return _chartYMin; }
                set
                {
                    _chartYMin = value;
                }
            }

            /// <summary>
            /// CalculateMinMaxY sets this at the start of every pass and clears it once a visible
            /// series is found on the axis; MergeAxes copies the range of the first non-hidden axis
            /// into hidden ones.
            /// </summary>
            public bool IsHidden;
            /// <summary>
            /// Computed upper bound, applied to the TeeChart axis by Adjust; -1 together with
            /// ChartYMin -1 marks a secondary axis with no data.
            /// </summary>
            public double ChartYMax;
            /// <summary>
            /// Axis minimum and maximum at the last RefreshChart, compared by MinMaxYChanged.
            /// </summary>
            public double prevYMin;
            public double prevYMax;
            /// <summary>
            /// Anchor values of the main series and of the compare series; ranges are rescaled as
            /// fractional distances from them so both axes show the same percentage move.
            /// </summary>
            public double AnchorMainY;
            public double AnchorIndY;
            /// <summary>
            /// When true and the axis type is Dynamic or DynamicPadded, the anchoring step widens
            /// both axes to the union of their fractional ranges instead of forcing the compare
            /// axis onto the main one.
            /// </summary>
            public bool Adjust;
            public string IndicatorID;
            /// <summary>
            /// -2 marks an axis that MergeAxes may group, -1 one it leaves alone, and 0 or more is
            /// the group number MergeAxes assigned.
            /// </summary>
            public int AxisGroup;

            /// <summary>
            /// Both constructors start the snapshot at MaxValue/MinValue, so a new axis always
            /// reports a change until RefreshChart saves real values.
            /// </summary>
            public bool MinMaxYChanged
            {
                get { return prevYMin != axis.Minimum || prevYMax != axis.Maximum; }
            }

            /// <summary>
            /// Called by RefreshChart for every axis right after the chart repaints.
            /// </summary>
            public void SavePreviousMinMaxY()
            {
                prevYMin = axis.Minimum;
                prevYMax = axis.Maximum;
            }

            /// <summary>
            /// MergeAxes sets this true only for the first axis of each group it forms and false
            /// for the others.
            /// </summary>
            public bool FirstInGroup = true;
            public string AxisValueFormat = null;
            /// <summary>
            /// Cleared for a compare symbol whose scaling parameter is non-zero; the anchoring loop
            /// in CalculateMinMaxY skips axes with this false.
            /// </summary>
            public bool DoAnchor = true;

            /// <summary>
            /// Static counter shared by all ChartAxis objects; each constructor takes the next
            /// value as its DebugNumber.
            /// </summary>
            public static int DebugCounter;
            public int DebugNumber = 0;

            /// <summary>
            /// Wraps an axis that already exists on the chart, such as the primary left or right
            /// axis, and puts it in group 0, which MergeAxes leaves alone unless reset.
            /// </summary>
            public ChartAxis(Axis existingAxis)
            {
                axis = existingAxis;
                prevYMin = double.MaxValue;
                prevYMax = double.MinValue;
                AxisGroup = 0;
                BelongsToIndicator = 0;
                DebugNumber = DebugCounter++;
            }

            /// <summary>
            /// Creates a hidden custom axis and registers it on the chart. AxisGroup defaults to
            /// -2, so MergeAxes may merge it with other axes.
            /// </summary>
            public ChartAxis(TChart tchart, int belongs, string indID, int axisgroup = -2)
            {
                axis = new Axis(false, false, tchart.Chart);
                tchart.Chart.Axes.Custom.Add(axis);
                axis.Visible = false;
                prevYMin = double.MaxValue;
                prevYMax = double.MinValue;
                AxisGroup = axisgroup;
                BelongsToIndicator = belongs;
                IndicatorID = indID;
                DebugNumber = DebugCounter++;
            }
        } // class ChartAxis

        /// <summary>
        /// Order matters: legend index, SpecialGrid slot and value-label matching all follow this
        /// list's order.
        /// </summary>
        public List<ChartIndicator> Indicators = new List<ChartIndicator>();

        // This is an optimization to prevent drawing legend and area of interest (time and price lines) if the chart doesn't need its legend and this mouse
        // event which needs the AOI drawn (as in mouse move) doesn't need it
        private bool _needsTimeUpdates = false;

        // The time and main series value on the chart when "Freeze X" is active.  0 if the state is inactive.
        public double AnchorMainY = 0;
        /// <summary>
        /// Anchor of the compare indicator's axis; CalculateMinMaxY copies it into each compare
        /// ChartAxis, and GetLabel uses AnchorMainY as its default percent base.
        /// </summary>
        public double AnchorIndY = 0;
        /// <summary>
        /// Set by CalculateMinMaxY from the main series' rightmost maximum and passed to
        /// AxisParams.Adjust.
        /// </summary>
        public double RightMostValue = 0;

        // Indicators like Stochastics need a fixed y axis of 0-100, this stores that
        public double[][] SpecialGrid = null;
        /// <summary>
        /// Filled as the out value of GetYAxisGrid when CalculateMinMaxY asks a sub-chart's first
        /// active indicator for its grid.
        /// </summary>
        public string SpecialFormat = "###.###";

        // If the chart contains an alert indicator rather than a normal one
        public bool HasAlertIndicators = false;

        // Newly added, it may have an alert log display
        public bool HasAlertLogIndicator = false;
        /// <summary>
        /// CheckForAlertIndicators adds and initializes one entry for each active alert-log
        /// indicator it finds.
        /// </summary>
        public List<DisplayAlertLogOnChart> DisplayedAlertLog = new List<DisplayAlertLogOnChart>();

        // min and max values before adjusting for capsule window
        public double PreCapsuleMin = double.MaxValue, PreCapsuleMax = double.MinValue;

        // How much to adjust price up and down when freezing scale.
        public double WasFreezeY = 0;

        private int lastXPixMin = 0;
        private int lastXPixMax = 0;

        /// <summary>
        /// Set by Adjust whenever it changes the bottom axis range; nothing in this class clears
        /// it.
        /// </summary>
        public bool XAxisHasBeenSet = false;

        /// <summary>
        /// RefreshChart's snapshot of the last painted x range; if the next refresh sees the same
        /// range, axis ranges and chart size, it repaints with clipping.
        /// </summary>
        private double prevXMin = 0, prevXMax = 0;
        private Rectangle prevChartRect = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Forces the next RefreshChart to repaint without clipping; RefreshChart clears it.
        /// </summary>
        public bool PatternsFullRecalced = false;

        /// <summary>
        /// 0 is the main price panel. Inversion, snapping, trade-cap scaling, the last-price label
        /// and the news icons apply only there, and MergeAxes runs only for non-zero panels.
        /// </summary>
        public int ChartNumber { get; set; }

        public double SizeRatio { get; set; }

        private double _hpercent = 0;

        public double HeightPercent
        {
            get { return _hpercent; }
            set { _hpercent = value; }
        }

        /// <summary>
        /// Holds the rectangle of the value label drawn on top; ShowValue sets it and ShowValues
        /// parks it off screen before laying out labels.
        /// </summary>
        public struct ValOnTopStruct
        {
            public Rectangle Rect;
        }

        public ValOnTopStruct ValOnTop = new ValOnTopStruct();

        /// <summary>
        /// Owning window; supplies candle data, colors, modifier-key state and the shared X mapping
        /// through Parent.Charts.
        /// </summary>
        public ChartWindow Parent { get; private set; }

        /// <summary>
        /// Switches GetLabel from plain price formatting to the CompareScale modes.
        /// </summary>
        public bool NeedsAnchor = false;

        public bool HasCompare = false;
        /// <summary>
        /// Chooses price, percent or both in GetLabel when NeedsAnchor is set.
        /// </summary>
        public ChartAxisParams.CompareShow CompareScale = ChartAxisParams.CompareShow.Price;

        /// <summary>
        /// These three settings are copied once in the constructor, so later changes to MTSettings
        /// do not reach an existing ChartInfo.
        /// </summary>
        private bool SETTINGS_AllowPriceLabelsOverlap { get; set; }
        private bool SETTINGS_ShowNewsBulbs { get; set; }
        private CultureInfo SETTINGS_AppCulture { get; set; }

        /// <summary>
        /// Format string handed to ChartWindow.FormatLabel for every label this panel formats.
        /// </summary>
        public string ChartValueFormatString = "";

        // For daily high and daily low
        public bool IsDailyHigh = false;
        public bool IsDailyLow = false;

        public bool NeedsTimeUpdates
        {
            get { return _needsTimeUpdates; }
            set { _needsTimeUpdates = value; }
        }

        // Hiding indicators sets the hidden state on every indicator of this chart
        public bool HideIndicators
        {
            get { return _hideIndicators; }
            set
            {
                // Parameter 100006 is one of the two flags (with 100001) that
                // CheckForAlertIndicators, CalculateMinMaxY and DrawLegends read as "off".
                // Indicators added after this setter runs are not updated by it.
                _hideIndicators = value;
                foreach (ChartIndicator ci in Indicators)
                    ci.Indicator.ParamValues[100006].BooleanValue = value;
            }
        }

        /// <summary>
        /// List of value labels this panel shows on its vertical axis, using the IndValueShown
        /// records that CalcValues builds.
        /// </summary>
        public List<IndValueShown> VertAxisValues = new List<IndValueShown>();

        /// <summary>
        /// Reused pool of trade-cap extents: NumTradeCapValues counts the live entries, so clearing
        /// only resets the count and AddTradeCapValue overwrites old slots before growing the list.
        /// </summary>
        private List<CapValueCoords> TradeCapValues = new List<CapValueCoords>();
        private Int32 NumTradeCapValues = 0;

        // Extent of the legends drawn on this chart
        public int maxLegendY = 0;
        /// <summary>
        /// Both reset to 0 by DrawLegends and grown to the right and bottom edges of the icons and
        /// legends it draws; CalculateMinMaxY passes them to the events indicator as its legend
        /// rectangle.
        /// </summary>
        public int maxLegendX = 0;

        /// <summary>
        /// Set once by the protected Dispose(bool).
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Top and bottom pixel rows of one trade-cap value, stored in TradeCapValues.
        /// </summary>
        public struct CapValueCoords
        {
            public int top;
            public int bot;

            public CapValueCoords(int _top, int _bot)
            {
                top = _top;
                bot = _bot;
            }

        }

        /// <summary>
        /// The primary ChartAxis wraps the left axis if it is visible and the right one otherwise,
        /// the same choice most methods here make when reading the main scale.
        /// </summary>
        public ChartInfo(ChartWindow parent, TChart chart, Transparency overlay)
        {
            Parent = parent;
            TheChart = chart;
            Overlay = overlay;
            Overlay.chart = TheChart;
            ChartAxes.Add(new ChartAxis(TheChart.Axes.Left.Visible ? TheChart.Axes.Left : TheChart.Axes.Right));
            SETTINGS_AllowPriceLabelsOverlap = MTSettings.CHART_AllowPriceLabelsOverlap;
            SETTINGS_ShowNewsBulbs = MTSettings.CHARTS_ShowNewsBulbs;
            SETTINGS_AppCulture = MTSettings.AppCulture;
        }

        // Method to pull draw objects into draw item list
        public void GetDrawItems(IEnumerable<DrawItem> Full)
        {
            // Cleared before the null check, so a null source leaves the panel with no drawing
            // items rather than stale ones.
            ChartDrawItems.Clear();
            if (Full == null)
                return;
            foreach (DrawItem d in Full)
            {
                // Items whose WhichChart belongs to another panel of the window are skipped.
                if (d.WhichChart == DrawingID)
                {
                    ChartDrawItem item = null;
                    // Maps each drawing type to its ChartDrawItem subclass, each built from the
                    // source DrawItem.
                    switch (d.DrawType)
                    {
                        case DrawType.Line:
                            item = new ChartDrawItem_Line(d);
                            break;
                        case DrawType.HLine:
                            item = new ChartDrawItem_HLine(d);
                            break;
                        case DrawType.Fork:
                            item = new ChartDrawItem_Pitchfork(d);
                            break;
                        case DrawType.Channel:
                            item = new ChartDrawItem_Channel(d);
                            break;
                        case DrawType.Triangle:
                            item = new ChartDrawItem_Triangle(d);
                            break;
                        case DrawType.RiskReward:
                            item = new ChartDrawItem_RiskReward(d);
                            break;
                        case DrawType.Box:
                            item = new ChartDrawItem_Box(d);
                            break;
                        case DrawType.Text:
                            item = new ChartDrawItem_Text(d);
                            break;
                        case DrawType.Oval:
                            item = new ChartDrawItem_Oval(d);
                            break;
                        case DrawType.Circle:
                            item = new ChartDrawItem_Circle(d);
                            break;
                        case DrawType.Spiral:
                            item = new ChartDrawItem_Spiral(d);
                            break;
                        case DrawType.FibRet:
                            item = new ChartDrawItem_FibTrace(d);
                            break;
                        case DrawType.FibExp:
                            item = new ChartDrawItem_FibExpansion(d);
                            break;
                        case DrawType.FibFan:
                            item = new ChartDrawItem_FibFan(d);
                            break;
                        case DrawType.FibTime:
                            item = new ChartDrawItem_FibTime(d);
                            break;
                        // Unknown types skip the Add, so the list never gets a null entry from
                        // here.
                        default:
                            continue;
                    }

                    ChartDrawItems.Add(item);
                }
            }
        }




        // This is needed when the panel alow size changes, since the chart coord values of 
        // the drawing items have not changed (they only change when the items are drawn or dragged)
        public void CalcDrawItemPixels()
        {
            // Turns each item's x percentage and value into pixels; needed whenever the axes
            // rescale, since only ChartCoord and Coords survive such changes.
            foreach (ChartDrawItem item in ChartDrawItems)
            {
                // Skipped defensively; GetDrawItems itself never adds nulls.
                if (item == null)
                    continue;
                for (int i = 0; i < item.RelevantCoords; ++i)
                {
                    // ChartCoord is the x position in candle-index units (or time units on
                    // time-based intraday charts), and Coords[i].Y is the value on the price
                    // scale.
                    double percent = item.ChartCoord[i];
                    double ypercent = item.Coords[i].Y;
                    // The inverted main panel plots negated values, so the stored value is negated
                    // before it is converted to a pixel.
                    if (Parent.IsInverted && ChartNumber == 0)
                        item.PixelCoord[i].Y = System.Convert.ToSingle(TheChart.Axes.Right.Visible ? TheChart.Axes.Right.GetYPixelValue(-ypercent) : TheChart.Axes.Left.GetYPixelValue(-ypercent));
                    else
                        item.PixelCoord[i].Y = System.Convert.ToSingle(TheChart.Axes.Right.Visible ? TheChart.Axes.Right.GetYPixelValue(ypercent) : TheChart.Axes.Left.GetYPixelValue(ypercent));
                    // -1 is the marker for an x position that could not be resolved; such points
                    // are put at pixel 0.
                    if (percent == -1)
                        item.PixelCoord[i].X = 0;
                    else
                    {
                        // The NoLimits variant lets points left or right of the visible range get
                        // off-screen pixel values instead of being clamped.
                        item.PixelCoord[i].X = Convert.ToSingle(TheChart.Axes.Bottom.GetXPixelValueNoLimits(percent));

                    }
                }

                // If the line is entirely off screen, then recalc the ends of the line so
                // that it will show
                if (item is ChartDrawItem_Line)
                {
                    // Pixel X beyond ±32000 cannot be held in a signed 16-bit GDI coordinate. When
                    // the first endpoint's X is that far out, both endpoints are replaced by two
                    // points on the same line that lie within range, so the visible part is still
                    // drawn correctly.
                    if (Math.Abs(item.PixelCoord[0].X) > 32000.0 || Math.Abs(item.PixelCoord[0].X) > 32000.0) // signed 16-bit int is -32768 to 32767
                    {
                        // Get the chart coords of the ends of the line segment
                        double xpercenta, ypercenta, xpercentb, ypercentb;

                        // Orders the endpoints so that a is the one with the smaller x.
                        if (item.ChartCoord[0] <= item.ChartCoord[1])
                        {
                            xpercenta = item.ChartCoord[0];
                            ypercenta = item.Coords[0].Y;
                            xpercentb = item.ChartCoord[1];
                            ypercentb = item.Coords[1].Y;
                        }
                        else
                        {
                            xpercenta = item.ChartCoord[1];
                            ypercenta = item.Coords[1].Y;
                            xpercentb = item.ChartCoord[0];
                            ypercentb = item.Coords[0].Y;
                        }

                        // A vertical line has no slope, so it is left as it is.
                        if (xpercenta != xpercentb)
                        {
                            // Determine this pencil line segment in real value coordinates
                            double m = (ypercentb - ypercenta) / (xpercentb - xpercenta);
                            double b = ypercenta - (xpercenta * m);

                            double xperca, xpercb;
                            // Left-side overflow uses pixels -1000 and -500, right-side overflow
                            // uses 5000 and 10000. CalcPosPoint turns these pixels into x values,
                            // and the line equation gives their y values.
                            if (item.PixelCoord[0].X < 0)
                            {
                                xperca = TheChart.Axes.Bottom.CalcPosPoint(-1000);
                                xpercb = TheChart.Axes.Bottom.CalcPosPoint(-500);
                            }
                            else
                            {
                                xperca = TheChart.Axes.Bottom.CalcPosPoint(5000);
                                xpercb = TheChart.Axes.Bottom.CalcPosPoint(10000);
                            }
                            double yperca = m * xperca + b;
                            double ypercb = m * xpercb + b;

                            item.PixelCoord[0].X = Convert.ToSingle(TheChart.Axes.Bottom.GetXPixelValue(xperca));
                            item.PixelCoord[1].X = Convert.ToSingle(TheChart.Axes.Bottom.GetXPixelValue(xpercb));

                            // Same sign rule as above: the inverted main panel converts negated
                            // values.
                            if (Parent.IsInverted && ChartNumber == 0)
                            {
                                item.PixelCoord[0].Y = System.Convert.ToSingle(TheChart.Axes.Right.Visible ? TheChart.Axes.Right.GetYPixelValue(-yperca) : TheChart.Axes.Left.GetYPixelValue(-yperca));
                                item.PixelCoord[1].Y = System.Convert.ToSingle(TheChart.Axes.Right.Visible ? TheChart.Axes.Right.GetYPixelValue(-ypercb) : TheChart.Axes.Left.GetYPixelValue(-ypercb));
                            }
                            else
                            {
                                item.PixelCoord[0].Y = System.Convert.ToSingle(TheChart.Axes.Right.Visible ? TheChart.Axes.Right.GetYPixelValue(yperca) : TheChart.Axes.Left.GetYPixelValue(yperca));
                                item.PixelCoord[1].Y = System.Convert.ToSingle(TheChart.Axes.Right.Visible ? TheChart.Axes.Right.GetYPixelValue(ypercb) : TheChart.Axes.Left.GetYPixelValue(ypercb));
                            }
                        }
                    }
                }

                // Clamps runaway X in all four coordinate slots, not only the relevant ones, so
                // later drawing never sees values beyond ±1,000,000.
                for (int i = 0; i < 4; ++i)
                {
                    if (item.PixelCoord[i].X < -1000000)
                        item.PixelCoord[i].X = -10000;
                    if (item.PixelCoord[i].X > 1000000)
                        item.PixelCoord[i].X = 10000;
                }
                // Coinciding endpoints are moved one pixel apart, so the two points differ before
                // CalcRotation runs.
                if (item.PixelCoord[0].X == item.PixelCoord[1].X && item.PixelCoord[0].Y == item.PixelCoord[1].Y)
                    item.PixelCoord[1].X += 1;
                item.CalcRotation();
                // The rotated pixel copies are refreshed after every recalculation so they match
                // PixelCoord.
                for (int i = 0; i < item.RelevantCoords; ++i)
                {
                    item.RotatedPixelCoord[i] = item.RotatePoint(item.PixelCoord[i]);
                }
            }
        }

        // This is called from three places
        // 1) It's called by precalcdrawitems for an item that was restored from permadata, to determine where it drawn on the chart
        // 2) It's called from setdrawingitems in the course of drawing an item on the chart to generate the x percentages of its end points
        // 3) It's called by the drawing for drawing any item that needs adjustment, like for now bars or type-in coordinates
        public double GetDrawItemChartCoord(ChartDrawItem item, int CoordNum, int Method)
        {
            //Method:
            // 0 start of candle
            // 1 end of candle by date
            // 2 start of candle by date
            if (Parent == null || Parent.ChartData == null || Parent.ChartData.ChartCandles == null || (Parent.Intraday && (Parent.ChartData.Offsets == null || Parent.ChartData.Offsets.Length == 0)))
                return -1;

            // Only DivideByZeroException is caught; it arises when two candle timestamps used as a
            // divisor are equal, and it ends in the -1 result.
            try
            {
                Int64 tempOrigTime = 0;
                double tempOrigOffset = 0;

                // Method 0 uses the start time XDT, Method 1 the end-referenced time XDTEnd plus
                // its offset, Method 2 the start-referenced XDTStart plus its offset. Stored times
                // are scaled by 10000 to match OrigTimestamp and the Offsets bounds.
                switch (Method)
                {
                    case 0:
                        tempOrigTime = Convert.ToInt64(item.Coords[CoordNum].XDT) * 10000;
                        tempOrigOffset = 0;
                        break;
                    case 1:
                        tempOrigTime = Convert.ToInt64(item.Coords[CoordNum].XDTEnd) * 10000;
                        tempOrigOffset = item.Coords[CoordNum].XDTEndOffset;
                        break;
                    case 2:
                        tempOrigTime = Convert.ToInt64(item.Coords[CoordNum].XDTStart) * 10000;
                        tempOrigOffset = item.Coords[CoordNum].XDTStartOffset;
                        break;
                }

                // SetDrawItemChartCoord leaves XDT at -1 when it cannot place a point, which shows
                // up here as a negative time.
                if (tempOrigTime < 0)
                    return -1; // okay if drawn for draw snap-back algorithm

                // On time-based intraday charts, times inside the mapped Offsets span are
                // converted directly with OrigToChart. CurrOff is reset first because the time has
                // no offset of its own. Times outside the span fall through to the final -1.
                if (Parent.Intraday && Parent.ChartData.ChartIsTimeBased)
                {
                    if (tempOrigTime >= Parent.ChartData.Offsets[0].OrigFrom && (tempOrigTime <= Parent.ChartData.Offsets[Parent.ChartData.Offsets.Length - 1].OrigTo))
                    {
                        Parent.ChartData.CurrOff = 0;
                        tempOrigTime = Parent.ChartData.OrigToChart(tempOrigTime);
                        return Math.Abs(tempOrigTime) / 10000 + tempOrigOffset;
                    }
                }
                else
                {
                    double xpercent = 0;
                    int curr = 0;

                    // Repeats the entry guard inside the candle branch.
                    if (Parent == null || Parent.ChartData == null || Parent.ChartData.ChartCandles == null || (Parent.Intraday && (Parent.ChartData.Offsets == null || Parent.ChartData.Offsets.Length == 0)))
                        return -1;

                    List<ChartCandle> listCandles = Parent.ChartData.ChartCandles;
                    // count is the index of the last candle; -1 means there are no candles.
                    int count = listCandles.Count - 1;
                    if (count == -1)
                        return -1;

                    // Linear search for the candle i whose start is at or before the time and
                    // whose successor starts after it; curr stays 0 if no pair matches.
                    for (int i = 0; i < count; i++)
                        if (tempOrigTime >= listCandles[i].OrigTimestamp && tempOrigTime < listCandles[i + 1].OrigTimestamp)
                        {
                            curr = i;
                            break;
                        }

                    // Times after the end of the last candle cannot be placed by index.
                    if (tempOrigTime > listCandles[count].OrigTimestampEnd)
                        return -1; // Off right side of chart

                    // A zero-length last candle cannot be divided, so the time maps to its index
                    // exactly; otherwise the position inside the last candle is its fraction of
                    // that candle's duration.
                    if (tempOrigTime >= listCandles[count].OrigTimestamp && listCandles[count].OrigTimestampEnd == listCandles[count].OrigTimestamp)
                        xpercent = count;// last one on the right
                    else if (tempOrigTime >= listCandles[count].OrigTimestamp) // off right side of chart - in the last candle
                        xpercent = count + (tempOrigTime - listCandles[count].OrigTimestamp) / (listCandles[count].OrigTimestampEnd - listCandles[count].OrigTimestamp);
                    else
                    {
                        // Between two candles the position is linear. Candles starting at 1000 and
                        // 2000 with time 1250 and curr = 3 give 3.25. Equal start times give the
                        // plain index to avoid dividing by zero.
                        if (tempOrigTime < listCandles[0].OrigTimestamp)
                            return -1; // Off left side of chart - before first candle
                        else if (listCandles[curr + 1].OrigTimestamp == listCandles[curr].OrigTimestamp)
                            xpercent = curr;
                        else
                            xpercent = curr + (1.0 * (tempOrigTime - listCandles[curr].OrigTimestamp) / (listCandles[curr + 1].OrigTimestamp - listCandles[curr].OrigTimestamp));
                    }

                    // Method 0 returns the raw position. Methods 1 and 2 add the stored offset
                    // converted to candles: an offset of 120 with CandleSize 60 adds 2.
                    if (Method == 0)
                        return xpercent;

                    xpercent += tempOrigOffset / Parent.ChartData.CandleSize;

                    return xpercent;
                }
            }
            catch (System.DivideByZeroException)
            {
            }
            // Also reached when a time-based intraday time lies outside the Offsets span, or after
            // the caught division by zero.
            return -1; // Off left side of chart
        }

        // Indicators like paintbar, when in multi timeframe, need to draw on a history timestamp, which can't easily be found for daily
        // historical; to mitigate that we allow the shiftDays and shiftMonths in the indicator coordinates to define where the drawing 
        // should end up on a historical chart and XDT for a historical day is the turnover time for that day
        // XDTStart and XDTEnd are given for day or time in a intraday chart
        public void SetDrawItemChartCoord(ChartDrawItem item, int CoordNum, int Method, out double XDT, out double Off, bool ForAlertLine)
        {
            // Outputs default to "unplaced" (-1, 0), so every early return below reports failure
            // to the caller.
            XDT = -1;
            Off = 0;
            double _XDT, _OFF;
            int JJ;

            // Only the candle check is guarded. A null Parent or ChartData throws here and is
            // logged with which link was null, and the method returns with the default outputs.
            try
            {
                if (Parent.ChartData.ChartCandles == null || Parent.ChartData.ChartCandles.Count < 1)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                var e = new MTErrorObj(
                       MTErrorObj.ErrorTypes.Error,
                       MTErrorObj.Severities.Medium,
                       MTErrorObj.Actions.Log,
                       null,
                       null,
                       ex,
                       string.Format("SetDrawItemChartCoord parentnull={0}, chartdatanull={1}, chartcandles={2}, ",
                            Parent == null, Parent?.ChartData == null, Parent?.ChartData?.ChartCandles == null
                            ));
                MTError.AddError(e);
                return;
            }

            // Pixel X converted to an x percentage on the bottom axis.
            _XDT = TheChart.Axes.Bottom.DoubleCalcPosPoint((double)item.PixelCoord[CoordNum].X);

            // allow drawing alert lines beyond the last candle e.g., when until-when == indefinite turns
            if ((ForAlertLine || item.IsAlertLine) && Parent.Historical && _XDT > Parent.ChartData.ChartCandles.Count - 1)
            {
                // Only a non-vertical segment can be extended. The point is moved onto the same
                // line at the pixel of the last candle. Its y pixel comes from the pixel-space
                // line, its value is read back from the visible left or right axis, and its x
                // percentage is recomputed.
                if (item.PixelCoord[1].X != item.PixelCoord[0].X)
                {
                    _XDT = TheChart.Axes.Bottom.CalcPosValue((double)(Parent.ChartData.ChartCandles.Count - 1));
                    double m = (item.PixelCoord[1].Y - item.PixelCoord[0].Y) / ((double)item.PixelCoord[1].X - (double)item.PixelCoord[0].X);
                    double b = item.PixelCoord[0].Y - m * (double)item.PixelCoord[0].X;
                    float y = Convert.ToSingle(m * _XDT + b);

                    item.PixelCoord[CoordNum].X = (float)_XDT;
                    item.PixelCoord[CoordNum].Y = y;
                    item.Coords[CoordNum].Y = TheChart.Axes.Left.Visible ? TheChart.Axes.Left.DoubleCalcPosPoint((double)item.PixelCoord[CoordNum].Y) : TheChart.Axes.Right.DoubleCalcPosPoint((double)item.PixelCoord[CoordNum].Y);
                    _XDT = TheChart.Axes.Bottom.DoubleCalcPosPoint((double)item.PixelCoord[CoordNum].X);
                    item.ChartCoord[CoordNum] = _XDT; // Needed for paintbar drawingtoprojections
                }
            }

            // Method 0 gives up, leaving XDT at -1, when the point lies outside the candles or
            // outside the mapped time span.
            if (Method == 0)
            {
                if (Parent.Intraday && Parent.ChartData.ChartIsTimeBased)
                {
                    Int64 tempOrigTime = Convert.ToInt64(_XDT) * 10000;
                    if (tempOrigTime > Parent.ChartData.Offsets[Parent.ChartData.Offsets.Length - 1].ChartTo)
                        return;
                    if (tempOrigTime < Parent.ChartData.Offsets[0].ChartFrom)
                        return;
                }
                else
                {
                    if (_XDT >= Parent.ChartData.ChartCandles.Count)
                        return; // okay to return since drawn for draw snap-back process
                    if (_XDT < 0)
                        return; // okay to return since drawn for draw snap-back process
                }
            }

            // _OFF keeps the x percentage; _XDT is then replaced by a time.
            _OFF = _XDT;
            JJ = 0;
            // Methods 1 and 2 express the point relative to a reference candle: the last candle
            // for Method 1, the one a tenth of the way in for Method 2. With 100 candles JJ is 99
            // or 9. On candle charts x = 101.5, JJ = 99 and CandleSize 60 give Off = 150.
            if (Method > 0)
            {
                if (Method == 1)
                    JJ = Math.Max(0, Parent.ChartData.ChartCandles.Count - 1);
                else if (Method == 2)
                    JJ = (Parent.ChartData.ChartCandles.Count - 1) / 10;

                _XDT = Parent.ChartData.ChartCandles[JJ].OrigTimestamp / 10000;
                Off = _OFF - _XDT;

                // On time-based intraday charts the x percentage is itself a scaled time, so the
                // offset is a plain difference of the two.
                if (Parent.Intraday && Parent.ChartData.ChartIsTimeBased)
                {
                    Off = _OFF - _XDT;
                }
                else
                    Off = (_OFF - JJ) * Parent.ChartData.CandleSize;
            }
            else if (Method == 0 && Parent.Intraday)
            {
                // On time-based intraday charts the scaled chart time maps straight back to an
                // original time with ChartToOrig.
                if (Parent.ChartData.ChartIsTimeBased)
                {
                    // By definition the timestamp's offset value is zero
                    Parent.ChartData.CurrOff = 0;
                    _XDT = Parent.ChartData.ChartToOrig(Convert.ToInt64(_XDT) * 10000) / 10000d;
                }
                else
                {
                    // If this x percentage is exactly equal to integer, then by that index, is no fraction, and the fraction is what indicates the xtime is not zero
                    int origparent = (int)Math.Floor(_OFF);
                    // Interpolates inside the candle: within the last candle up to its end time,
                    // otherwise up to the next candle's start. x = 3.25 with candle 3 at 3000 and
                    // candle 4 at 4000 gives 3250, stored as 0.325.
                    if (origparent == Parent.ChartData.ChartCandles.Count - 1)
                        _XDT = Parent.ChartData.ChartCandles[origparent].OrigTimestamp + (Parent.ChartData.ChartCandles[origparent].OrigTimestampEnd - Parent.ChartData.ChartCandles[origparent].OrigTimestamp) * (_OFF - origparent);
                    else
                        _XDT = Parent.ChartData.ChartCandles[origparent].OrigTimestamp + (Parent.ChartData.ChartCandles[origparent + 1].OrigTimestamp - Parent.ChartData.ChartCandles[origparent].OrigTimestamp) * (_OFF - origparent);
                    _XDT = _XDT / 10000;
                }
            }
            else if (Method == 0 & Parent.Historical)
            {
                // Historical charts use the same interpolation between candle timestamps.
                int origparent = (int)Math.Floor(_OFF);
                if (origparent == Parent.ChartData.ChartCandles.Count - 1)
                    _XDT = Parent.ChartData.ChartCandles[origparent].OrigTimestamp + (Parent.ChartData.ChartCandles[origparent].OrigTimestampEnd - Parent.ChartData.ChartCandles[origparent].OrigTimestamp) * (_OFF - origparent);
                else
                    _XDT = Parent.ChartData.ChartCandles[origparent].OrigTimestamp + (Parent.ChartData.ChartCandles[origparent + 1].OrigTimestamp - Parent.ChartData.ChartCandles[origparent].OrigTimestamp) * (_OFF - origparent);
                _XDT = _XDT / 10000;
            }

            // Only a point that was placed reaches this assignment.
            XDT = _XDT;
        }

        /// <summary>
        /// Converts each drawing item's stored times back into x percentages in ChartCoord, which
        /// CalcDrawItemPixels then turns into pixels. Each point first tries the start time and
        /// then the end-referenced time (Method 0 then 1); -1 remains when neither resolves.
        /// </summary>
        public void PrecalcDrawItems()
        {
            // Shared with SetDrawingItem: both use the same number of methods, so every stored
            // time has a matching lookup.
            int numtries = 2;

            if (Parent.ChartType == MTChartType.PandF || Parent.ChartType == MTChartType.Renko)
                numtries = 1;

            foreach (ChartDrawItem item in ChartDrawItems)
            {
                for (int i = 0; i < item.RelevantCoords; ++i)
                {
                    item.ChartCoord[i] = -1; // Anything other than valid must be exactly -1
                    // Try 0 places by the candle start time and try 1 falls back to the
                    // end-of-chart reference. Point-and-figure (box) and renko (brick) charts use only the first.
                    for (int j = 0; j < numtries; j++) // the tries are method 0 and 1
                    {
                        item.ChartCoord[i] = GetDrawItemChartCoord(item, i, j);
                        if (item.ChartCoord[i] != -1)
                        {
                            break;
                        }
                    }

                    // Horizontal drawing items can't be validly drawn if the two x values are the same, so we add .00001 to #2 to spread them apart
                    if (item.ChartCoord[0] == item.ChartCoord[1] && item.IsHorizontal)
                    {
                        item.ChartCoord[1] += 0.00001;
                    }
                    if (item.ChartCoord[i] == -1)
                    {
                        item.ChartCoord[i] = -1;
                    }
                }
            }
        }

        // This function converts a click location on the current ChartWindow into a chart x percentage (according to the chart in question)
        // and a chart y value (according to the chart in question - like the ask), setting it as a drawing item's endpoint
        public void SetDrawingItem(ChartDrawItem item, bool DoSnapIfNeeded = true, bool IgnoreShiftPressed = false, bool SetTextBounds = true, bool ForAlertLine = false)
        {
            int numtries = 2;

            if (Parent.ChartType == MTChartType.PandF || Parent.ChartType == MTChartType.Renko)
                numtries = 1;

            // Items fixed to the window keep their location as fractions of the chart rectangle
            if (item.CanFixToWindow)
            {
                // Items fixed to the window also store their endpoints as fractions of the chart
                // rectangle in the spare XDTStart fields of coordinates 2 and 3. Pixel X 150 in a
                // rectangle with left 50 and width 400 gives 0.25.
                Rectangle cr = TheChart.Chart.AdjustedChartRect;
                item.Coords[2].XDTStart = (item.PixelCoord[0].X - cr.Left + 0d) / cr.Width;
                item.Coords[2].XDTStartOffset = (item.PixelCoord[0].Y - cr.Top + 0d) / cr.Height;
                item.Coords[3].XDTStart = (item.PixelCoord[1].X - cr.Left + 0d) / cr.Width;
                item.Coords[3].XDTStartOffset = (item.PixelCoord[1].Y - cr.Top + 0d) / cr.Height;
            }

            // Default text size
            if (item.DrawType == DrawType.Text && SetTextBounds)
            {
                // Text items keep their box width and height in pixels in the XDTStart fields of
                // coordinates 0 and 1, unless the caller passes SetTextBounds false.
                item.Coords[0].XDTStart = Math.Abs(item.PixelCoord[1].X - item.PixelCoord[0].X);
                item.Coords[1].XDTStart = Math.Abs(item.PixelCoord[1].Y - item.PixelCoord[0].Y);
            }

            for (int i = 0; i < item.RelevantCoords; ++i)
            {
                // Each relevant point stores its x percentage and its value read from the visible
                // left or right axis.
                double percent = TheChart.Axes.Bottom.DoubleCalcPosPoint((double)item.PixelCoord[i].X);
                item.ChartCoord[i] = percent;
                item.Coords[i].Y = TheChart.Axes.Left.Visible ? TheChart.Axes.Left.DoubleCalcPosPoint((double)item.PixelCoord[i].Y) : TheChart.Axes.Right.DoubleCalcPosPoint((double)item.PixelCoord[i].Y);
                // Snapping applies only on the main panel, never to circles, ovals or spirals, and
                // not when DrawingItemPoint is 5. SnapDrawToCandles returns the snapped value in
                // High, and 0 means nothing was snapped.
                if (DoSnapIfNeeded && Parent.DrawSnapToCandles && Parent.DrawingItemPoint != 5 && ChartNumber == 0
                    && item.DrawType != DrawType.Circle && item.DrawType != DrawType.Oval && item.DrawType != DrawType.Spiral)
                {
                    double High = 0;
                    int X = Convert.ToInt32(item.PixelCoord[i].X);
                    int Y = Convert.ToInt32(item.PixelCoord[i].Y);
                    Parent.SnapDrawToCandles(ref X, ref Y, out High);
                    if (High != 0)
                    {
                        item.Coords[i].Y = High;
                    }
                }
                // Stored negated on the inverted main panel, matching the negation
                // CalcDrawItemPixels applies when converting back.
                if (ChartNumber == 0 && Parent.IsInverted)
                    item.Coords[i].Y = -item.Coords[i].Y;

                // j = 0 records the start time (Method 0), and j = 1 the end-referenced time with
                // its offset (Method 1). These are the two forms PrecalcDrawItems tries when it
                // restores the item.
                for (int j = 0; j < numtries; j++)
                {
                    double XDT, Off;
                    SetDrawItemChartCoord(item, i, j, out XDT, out Off, ForAlertLine);
                    if (j == 0)
                        item.Coords[i].XDT = XDT;
                    else if (j == 1)
                    {
                        item.Coords[i].XDTEnd = XDT;
                        item.Coords[i].XDTEndOffset = Off;
                    }
                    else if (j == 2)
                    {
                        item.Coords[i].XDTStart = XDT;
                        item.Coords[i].XDTStartOffset = Off;
                    }
                }
            }

            // Horizontal lines when shift pressed
            if ((item.DrawType == DrawType.Line || item.DrawType == DrawType.Channel) && (Parent.ShiftPressed && !Parent.ControlPressed) && !IgnoreShiftPressed)
            {
                // Shift without Ctrl makes a line or channel exactly horizontal when the drag
                // moved more horizontally than vertically, by giving the second point the first
                // point's value.
                if (Math.Abs(item.PixelCoord[0].X - item.PixelCoord[1].X) > Math.Abs(item.PixelCoord[0].Y - item.PixelCoord[1].Y)) // if horizontal more than vertical, make it exactly horizontal
                    item.Coords[1].Y = item.Coords[0].Y;
            }
        }

        // This is an optimization because the legend isn't needed so often
        public void CheckForAlertIndicators()
        {
            // Both flags are recomputed from scratch on every call.
            HasAlertIndicators = false;
            HasAlertLogIndicator = false;
            foreach (ChartIndicator ci in Indicators)
            {
                // Parameters 100001 and 100006 are the two "off" flags; an indicator with either
                // set does not count.
                bool Off = ci.Indicator.ParamValues[100001].BooleanValue || ci.Indicator.ParamValues[100006].BooleanValue;
                if (Off)
                    continue;
                if (ci.Indicator is Ind_PriceAlerts)
                    HasAlertIndicators = true;
                if (ci.Indicator is Ind_AlertLog)
                {
                    HasAlertLogIndicator = true;
                    // A new entry is initialized for the chart's symbol and the current color set.
                    DisplayedAlertLog.Add(new DisplayAlertLogOnChart());
                    DisplayedAlertLog[DisplayedAlertLog.Count - 1].Initialize(Parent.Symbol.Symbol, Parent, ci.Indicator as Ind_AlertLog, Parent.ColorSetID, 0, true);
                }
            }
        }

        // This function re-calculates the y axisboundaries of all the indicators on this chart,
        // with the time boundaries of the chart as parameters.
        // Use Y axis scaling in Compare can use anchored Y axis scaling
        public void CalculateMinMaxY(double xmin, double xmax, ChartAxisParams AxisParams)
        {
            // Up to three attempts: any exception is logged, the thread sleeps 10 ms and the whole
            // calculation restarts; a successful pass exits through the break at the end.
            for (int ttttttttt = 0; ttttttttt < 3; ttttttttt++) // if an exception happens, retry a few times
            {
                try
                {
                    // Indices of compare-symbol axes, which later take part in inversion and
                    // anchoring.
                    List<int> OtherAxes = new List<int>();

                    // Current extents of the visible TeeChart axis, read before any change and
                    // passed to AxisParams.Adjust for the main panel.
                    double ChartYMax = TheChart.Axes.Left.Visible ? TheChart.Axes.Left.Maximum : TheChart.Axes.Right.Maximum; // These will be used to make sure the y extents don't exceed them
                    double ChartYMin = TheChart.Axes.Left.Visible ? TheChart.Axes.Left.Minimum : TheChart.Axes.Right.Minimum; // These will be used to make sure the y extents don't exceed them

                    for (int i = 0; i < ChartAxes.Count; i++)
                    {
                        // Assume the axis is hidden until a visible series is found on it.
                        ChartAxes[i].IsHidden = true;
                        // MaxValue/MinValue mean "nothing found"; the ymin check further down
                        // relies on this.
                        double ymin = Double.MaxValue;
                        double ymax = Double.MinValue;
                        PointDouble[] points = new PointDouble[2];
                        double rightmostminy = Double.MinValue;
                        double rightmostmaxy = Double.MinValue;

                        // The main panel's primary axis starts from the main series range;
                        // points[0] carries the minimum and points[1] the maximum.
                        if (i == 0 && ChartNumber == 0)
                        {
                            // Bars, CandleStick, mountain and line for main series
                            Indicator.GetCandleMinMaxY(Parent.Charts.MainSeries, ref rightmostminy, ref rightmostmaxy, ref points, xmin, xmax);

                            // Bid/ask lines
                            ymin = points[0].Y;
                            ymax = points[1].Y;
                            MinMaxCandlePoints = points;

                            {
                                RightMostValue = rightmostmaxy;
                                // With a years-back compare anchor, the main series is anchored at
                                // its rightmost minimum.
                                if (Parent.CompareAnchor.PeriodType == ChartPeriod.PeriodCategory.YearsBack)
                                    AnchorMainY = rightmostminy;

                                // Bid and ask lines widen the range so they stay visible.
                                if (Parent.ShowBidAsk && Parent.MainBid != null)
                                {
                                    Indicator.GetSeriesMinMaxY(Parent.MainBid, ref ymin, ref ymax, xmin, xmax, true, 1);
                                    Indicator.GetSeriesMinMaxY(Parent.MainAsk, ref ymin, ref ymax, xmin, xmax, true, 1);
                                }


                                // Point-and-figure charts with a fixed box size are padded by one
                                // box above and below; percent boxes get no padding.
                                if (Parent.ChartType == MTChartType.PandF)
                                {
                                    if (Parent.ChartFreq.IsPercent)
                                    {

                                    }
                                    else
                                    {
                                        ymin -= Parent.ChartFreq.Value;
                                        ymax += Parent.ChartFreq.Value;
                                    }
                                }
                            }
                        }

                        // first picks the first active indicator for the sub-chart grid. atr
                        // counts active indicators and indexes SpecialGrid, which must hold an
                        // entry for each of them or the resulting exception triggers a retry.
                        // belowmax and abovemin are extra pixel room some indicators request at
                        // the top and bottom.
                        bool first = true;
                        int atr = -1, bandwidth = -1;
                        double belowmax = 0, abovemin = 0;
                        foreach (ChartIndicator ci in Indicators)
                        {
                            bool IndOff = ci.Indicator.ParamValues[100001].BooleanValue || ci.Indicator.ParamValues[100006].BooleanValue;
                            if (IndOff)
                            {
                            }
                            else
                            {
                                ++atr;

                                // A compare symbol (but not a price-relative one) whose first
                                // series uses this axis sets the axis range from its own data
                                // alone and records the anchors used for rescaling.
                                if (ChartNumber == 0 && ci.Indicator is Ind_CompareSymbol && !(ci.Indicator is Ind_PriceRelative) && ci.SeriesList[0].CustomVertAxis == ChartAxes[i].axis)
                                {
                                    double ymina = Double.MaxValue, ymaxa = Double.MinValue;
                                    Indicator.GetSeriesMinMaxY(ci.SeriesList[0], ref rightmostminy, ref rightmostmaxy, ref ymina, ref ymaxa, xmin, xmax, true, 0);

                                    // Years-back mode anchors the compare series at its rightmost
                                    // minimum. Otherwise the indicator's own anchors are used, and
                                    // a main anchor of 0 falls back to the window's AnchorYCoord.
                                    if (Parent.CompareAnchor.PeriodType == ChartPeriod.PeriodCategory.YearsBack)
                                    {
                                        AnchorIndY = rightmostminy;
                                    }
                                    else
                                    {
                                        AnchorMainY = ci.AnchorCandleY;
                                        AnchorIndY = ci.AnchorIndicatorY;
                                        if (AnchorMainY == 0.0)
                                        {
                                            AnchorMainY = Parent.AnchorYCoord;
                                        }
                                    }
                                    ChartAxes[i].ChartYMin = ymina;
                                    ChartAxes[i].ChartYMax = ymaxa;
                                    ymin = ymina;
                                    ymax = ymaxa;
                                    ChartAxes[i].AnchorMainY = AnchorMainY;
                                    ChartAxes[i].AnchorIndY = AnchorIndY;
                                    // Joint widening needs parameter 100002 on, the indicator
                                    // active and compare data loaded.
                                    ChartAxes[i].Adjust = ci.Indicator.ParamValues[100002].BooleanValue && !ci.Indicator.ParamValues[100001].BooleanValue && !ci.Indicator.ParamValues[100006].BooleanValue;
                                    if (ci.CompareSymData == null)
                                        ChartAxes[i].Adjust = false;
                                    OtherAxes.Add(i);
                                    // A compare symbol with a non-zero scaling mode keeps its own
                                    // range and is skipped by the anchoring step.
                                    if (ci.Indicator is Ind_CompareSymbol && ci.Indicator.ParamValues[Ind_CompareSymbol.ID_Scaling].IntValue != 0)
                                        ChartAxes[i].DoAnchor = false;
                                }
                                else
                                {
                                    // A lower-third indicator on the main panel always takes part
                                    // in scaling; parameter 100002 is forced on and hidden from
                                    // the user.
                                    if (ci.ShowType == IndicatorShowType.OnMainLowerThird && ci.Indicator.ParamValues.OnChart == IndicatorShowType.OnMain)
                                    {
                                        ci.Indicator.ParamDefinitions[100002].HideParam = true;
                                        ci.Indicator.ParamValues[100002].IntValue = 1;
                                    }

                                    // Each active indicator's grid slot is cleared; only the first
                                    // one on a sub-chart gets a fresh grid.
                                    SpecialGrid[atr] = null;
                                    if (!IndOff && first)
                                    {
                                        if (ChartNumber != 0) // ChartNumbers are 1, 2, or 3 for drawing, otherwise 0
                                        {
                                            SpecialGrid[atr] = ci.Indicator.GetYAxisGrid(xmin, xmax, out SpecialFormat);
                                        }
                                        first = false;
                                    }

                                    // An indicator affects the range when it is on a sub-chart,
                                    // has no series, or has parameter 100002 set.
                                    if ((ChartNumber != 0 || ci.SeriesList.Count == 0 || ci.Indicator.ParamValues[100002].IntValue != 0) && !IndOff)
                                    {
                                        double ycmin = Double.MaxValue;
                                        double ycmax = Double.MinValue;
                                        if (ci.SeriesList.Count > 0)
                                        {
                                            // Multi-axis indicators add each visible series on
                                            // this axis: axis 0 takes series without a custom
                                            // axis, other axes take series whose custom axis is
                                            // this one.
                                            if (ci.Indicator.MultiAxis)
                                            {
                                                foreach (Series s in ci.SeriesList)
                                                {
                                                    if (!s.Visible)
                                                        continue;
                                                    if (i == 0 && s.CustomVertAxis != null)
                                                        continue;
                                                    if (i != 0 && s.CustomVertAxis != ChartAxes[i].axis)
                                                        continue;
                                                    Indicator.GetSeriesMinMaxY(s, ref ycmin, ref ycmax, xmin, xmax, false, 0);
                                                    ChartAxes[i].IsHidden = false;
                                                }
                                            }
                                            else
                                            {
                                                // For single-axis indicators the first series
                                                // decides the axis, and continue skips the whole
                                                // indicator for other axes.
                                                if (i == 0 && ci.SeriesList[0].CustomVertAxis != null)
                                                    continue;
                                                if (i != 0 && ci.SeriesList[0].CustomVertAxis != ChartAxes[i].axis)
                                                    continue;
                                                ChartAxes[i].IsHidden = false;
                                                ci.Indicator.GetMinMaxY(ci.SeriesList, ref ycmin, ref ycmax, xmin, xmax);
                                            }
                                            // Triples the range upward so the data fills the
                                            // bottom third: a range of 10..20 becomes 10..40.
                                            if (ycmin != Double.MaxValue && ci.ShowType == IndicatorShowType.OnMainLowerThird && ci.Indicator.ParamValues.OnChart == IndicatorShowType.OnMain)
                                            {
                                                ycmax = ycmin + (ycmax - ycmin) * 3;
                                            }
                                        }
                                        else if (i == 0)
                                        {
                                            // Indicators without series only matter for the
                                            // primary axis.
                                            if (ChartNumber != 0 && (ci.Indicator is Ind_HorizontalLine || ci.Indicator is Ind_HorizontalLineHist))
                                                ci.Indicator.ParamValues[100002].IntValue = 1;
                                            // The events indicator reports pixel extents, which
                                            // CalcPosPoint turns into values. Placements 2 and 3
                                            // ask instead for extra pixel room below the top
                                            // (belowmax) or above the bottom (abovemin).
                                            if (ci.Indicator is Ind_Events)
                                            {
                                                (ci.Indicator as Ind_Events).PassedFont = TheChart.Graphics3D.Font.DrawingFont;
                                                (ci.Indicator as Ind_Events).LegendRect = new Rectangle(0, 0, maxLegendX, maxLegendY);
                                                int where = (ci.Indicator as Ind_Events).Where;
                                                double ycmina = double.MaxValue, ycmaxa = double.MinValue;
                                                ci.Indicator.GetMinMaxY(ci.SeriesList, ref ycmina, ref ycmaxa, xmin, xmax);
                                                Axis axis = ChartAxes[i].axis;
                                                if (ycmaxa > ycmina && where != 2 && where != 3) // has been expanded to fit
                                                {
                                                    ycmax = axis.CalcPosPoint(Convert.ToInt32(ycmina));
                                                    ycmin = axis.CalcPosPoint(Convert.ToInt32(ycmaxa));
                                                    // don't let it mess up the axes, e.g., if drawn on XCM volume indicator
                                                    if (ycmax > ymax * 1.1)
                                                        ycmin = Double.MaxValue;
                                                }
                                                else if (ycmaxa > ycmina)
                                                {
                                                    if (where == 2)
                                                        belowmax = Math.Abs(ycmaxa - ycmina);
                                                    if (where == 3)
                                                        abovemin = Math.Abs(ycmaxa - ycmina);
                                                }
                                            }
                                            else if (ci.Indicator is Ind_DeltaDivergence)
                                            {

                                                double pricemax = 0;
                                                belowmax = 0;
                                                ci.Indicator.GetMinMaxY(ci.SeriesList, ref belowmax, ref pricemax, xmin, xmax);
                                                abovemin = belowmax;
                                            }
                                            else
                                                ci.Indicator.GetMinMaxY(ci.SeriesList, ref ycmin, ref ycmax, xmin, xmax);
                                        }

                                        // Comparing against the Single range filters out the
                                        // MaxValue/MinValue sentinels before merging into the axis
                                        // range.
                                        if (ycmin < Single.MaxValue && ycmax > Single.MinValue)
                                        {
                                            ymin = Math.Min(ycmin, ymin);
                                            ymax = Math.Max(ycmax, ymax);
                                        }
                                    }
                                }
                            } // if not Off or paused
                        }
                        // Keeps a usable main anchor even when no compare indicator supplied one.
                        if (AnchorMainY == 0.0)
                        {
                            AnchorMainY = Parent.AnchorYCoord;
                        }

                        if (ymin != Double.MaxValue)
                        {
                            // Pads the found range by a few pixels' worth of value so data does
                            // not touch the chart edges, or by the room that indicators requested.
                            System.Drawing.Rectangle R = TheChart.Chart.AdjustedChartRect;

                            // You have to SetMinMax to get the min and max to be the right value (so drawing positions will match while recalc flag is true)
                            // Then you have to call InternCalcRange to reset min and max to what they should be in the long run if the recalc flag is false
                            if (ChartAxes[i].axis.Logarithmic)
                            {
                                // On a log axis the padding is measured with the axis's own
                                // pixel-to-value mapping: the value span of max(5, belowmax)
                                // pixels at the top and max(7, abovemin) pixels at the bottom. The
                                // top padding is dropped when the axis maximum is over three times
                                // the data maximum.
                                Axis axis = ChartAxes[i].axis;
                                axis.SetMinMax(ymin, ymax);
                                axis.InternalCalcRange();
                                double pixeltoadd = 0;
                                if (R.Height == 0)
                                    pixeltoadd = 0;
                                if (axis.Maximum > 3 * ymax)
                                    pixeltoadd = 0; // Big price range, we don't need the extent
                                else if (axis.CalcPosPoint(1) == 0)
                                    pixeltoadd = 0; // bug - calcpos doesn't work
                                else
                                    pixeltoadd = axis.CalcPosPoint(0) - axis.CalcPosPoint(Convert.ToInt32(Math.Max(5, belowmax))); // This moves the axes to leave place for pink above/below the actual chart 
                                ChartAxes[i].ChartYMax = ymax + pixeltoadd;
                                if (R.Height == 0)
                                    pixeltoadd = 0;
                                else
                                    pixeltoadd = axis.CalcPosPoint(R.Height - Convert.ToInt32(Math.Max(7, abovemin))) - axis.CalcPosPoint(R.Height - 1); // Allow extra of 7 pixels on bottom
                                // ChartYMin still holds the previous result here, or the compare
                                // range stored above. While it is exactly 0, as on a new
                                // ChartAxis, no bottom padding is applied. Otherwise the minimum
                                // is kept at 1e-08 or higher so the log scale stays valid.
                                if (ChartAxes[i].ChartYMin != 0.0)
                                    ChartAxes[i].ChartYMin = Math.Max(1e-08, ymin - pixeltoadd);
                                else
                                    ChartAxes[i].ChartYMin = ymin;
                            }
                            else
                            {
                                // Linear padding is max(6, belowmax) pixels converted at
                                // range/height: 100..200 on a 400-pixel chart gives 6*100/400 =
                                // 1.5. Without requested room it is capped at 5% of the range, so
                                // on a 100-pixel chart 6 becomes 5.
                                double pixeltoadd = 0, pixeltoadd2 = 0;
                                if (R.Height == 0)
                                    pixeltoadd = 6 * (ymax - ymin) / 300; // For a chart without height assume 300 pixels
                                else
                                    pixeltoadd = Math.Max(6, belowmax) * (ymax - ymin) / R.Height;
                                if (belowmax == 0 && pixeltoadd > 0.05 * (ymax - ymin))
                                    pixeltoadd = 0.05 * (ymax - ymin); // this was getting to be very big


                                if (R.Height == 0)
                                    pixeltoadd2 = 6 * (ymax - ymin) / 300; // For a chart without height assume 300 pixels
                                else
                                    pixeltoadd2 = Math.Max(6, abovemin) * (ymax - ymin) / R.Height;
                                if (abovemin == 0 && pixeltoadd2 > 0.05 * (ymax - ymin))
                                    pixeltoadd2 = 0.05 * (ymax - ymin); // this was getting to be very big

                                if (ChartAxes[i].ChartYMin != 0.0)
                                    ChartAxes[i].ChartYMin = ymin - pixeltoadd2;
                                else
                                    ChartAxes[i].ChartYMin = ymin;
                                ChartAxes[i].ChartYMax = ymax + pixeltoadd; // This moves the axes to leave place for pink above/below the actual chart 
                            }
                        }
                        else
                        {
                            // An empty secondary axis gets -1..-1; the primary gets 1..2 so a log
                            // scale never gets a zero or empty range.
                            if (i != 0)
                            {
                                ChartAxes[i].ChartYMin = -1.0;
                                ChartAxes[i].ChartYMax = -1.0;
                            }
                            else
                            {
                                // To prevent Y axis going to Infinity
                                ChartAxes[i].ChartYMin = 1.0;
                                ChartAxes[i].ChartYMax = 2.0;
                            }

                        }

                    } // for (int i = 0; i < ChartAxes.Count; i++)
                    // For the main panel the axis-mode settings get the final say on the primary
                    // range, receiving the rightmost value and the extents read at the start.
                    if (ChartNumber == 0)
                    {
                        double ivz = ChartAxes[0].ChartYMin;
                        double ivw = ChartAxes[0].ChartYMax;
                        AxisParams.Logarithmic = ChartAxes[0].axis.Logarithmic;
                        AxisParams.Adjust(RightMostValue, ref ivz, ref ivw, ChartYMin, ChartYMax, ChartAxes[0].axis.Logarithmic); // this may have adjusted the minimum, leaving the maximum alone
                        ChartAxes[0].ChartYMin = ivz;
                        ChartAxes[0].ChartYMax = ivw;
                    }
                    // On inverted charts the ranges and anchors are negated and swapped so the
                    // anchoring arithmetic works on positive values; -120..-100 becomes 100..120.
                    // The same block further down restores them.
                    if (Parent.IsInverted)
                    {
                        ChartAxis yaxis = ChartAxes[0];
                        var temp = yaxis.ChartYMax;
                        yaxis.ChartYMax = -yaxis.ChartYMin;
                        yaxis.ChartYMin = -temp;
                        yaxis.AnchorIndY = -yaxis.AnchorIndY;
                        yaxis.AnchorMainY = -yaxis.AnchorMainY;
                        foreach (int j in OtherAxes)
                        {
                            yaxis = ChartAxes[j];
                            var temp3 = yaxis.ChartYMax;
                            yaxis.ChartYMax = -yaxis.ChartYMin;
                            yaxis.ChartYMin = -temp3;
                            yaxis.AnchorIndY = -yaxis.AnchorIndY;
                            yaxis.AnchorMainY = -yaxis.AnchorMainY;
                        }
                    }
                    // adjust y min-max for comparison charts.
                    {
                        var anyadjusted = true;
                        var numiters = 0;
                        // At most two widening passes, since widening one axis can require
                        // widening another.
                        while (anyadjusted && numiters <= 1) // this handles the case where increasing the min leads to needing to decrease the max and so on
                        {
                            anyadjusted = false;
                            foreach (int i in OtherAxes)
                            {
                                ChartAxis yaxis = ChartAxes[i];
                                ChartAxis prim = ChartAxes[0];
                                if (yaxis.DoAnchor)
                                {
                                    try
                                    {
                                        // The compare axis follows the primary axis's log setting.
                                        // If the switch throws, the axis is reset to 0.1..1, which
                                        // is valid for a log scale, and the switch is tried again.
                                        yaxis.axis.Logarithmic = prim.axis.Logarithmic;
                                    }
                                    catch (Exception e)
                                    {
                                        MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e,
                                                            string.Format("SetAxisLog min={0}, max={1}, ", yaxis.axis.Minimum, yaxis.axis.Maximum));
                                        MTError.AddError(er);
                                        yaxis.axis.Maximum = 1;
                                        yaxis.axis.Minimum = 0.1;
                                        yaxis.axis.Logarithmic = prim.axis.Logarithmic;
                                    }
                                    // Zero anchors would divide by zero, so such axes are skipped.
                                    if (yaxis.AnchorIndY == 0.0 || yaxis.AnchorMainY == 0.0)
                                    {
                                        continue;
                                    }
                                    // Ranges become fractional moves from each anchor. A compare
                                    // anchor of 50 with range 45..60 gives -0.1..0.2; a main
                                    // anchor of 100 with range 95..110 gives -0.05..0.1. Joint
                                    // widening turns them into 45..60 and 90..120; otherwise the
                                    // compare axis becomes 47.5..55 and the main axis keeps
                                    // 95..110.
                                    double fracyminind = (yaxis.ChartYMin - yaxis.AnchorIndY) / yaxis.AnchorIndY;
                                    double fracymaxind = (yaxis.ChartYMax - yaxis.AnchorIndY) / yaxis.AnchorIndY;
                                    double fracyminmain = (prim.ChartYMin - yaxis.AnchorMainY) / yaxis.AnchorMainY; // This is the Y axis minimum of the main chart nomralized to the Y axis minimum value at the right hand edge
                                    double fracymaxmain = (prim.ChartYMax - yaxis.AnchorMainY) / yaxis.AnchorMainY;
                                    // With Adjust on and an axis that follows the data (dynamic), both axes
                                    // widen to the union of their fractional ranges; otherwise the
                                    // comparison axis takes the main axis fractions and the main
                                    // axis keeps its own.
                                    if (yaxis.Adjust && (AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.Dynamic || AxisParams.AxisType == ChartAxisParams.AxisTypeEnum.DynamicPadded))
                                    {
                                        if (fracymaxind > fracymaxmain || fracyminind < fracyminmain)
                                        {
                                            if (!anyadjusted)
                                                numiters++;
                                            anyadjusted = true;
                                        }
                                        fracymaxind = fracymaxmain = Math.Max(fracymaxind, fracymaxmain);
                                        fracyminind = fracyminmain = Math.Min(fracyminind, fracyminmain);
                                    }
                                    else
                                    {
                                        fracymaxind = fracymaxmain;
                                        fracyminind = fracyminmain;
                                    }

                                    yaxis.ChartYMin = fracyminind * yaxis.AnchorIndY + yaxis.AnchorIndY;
                                    yaxis.ChartYMax = fracymaxind * yaxis.AnchorIndY + yaxis.AnchorIndY;
                                    {
                                        prim.ChartYMin = fracyminmain * yaxis.AnchorMainY + yaxis.AnchorMainY;
                                        prim.ChartYMax = fracymaxmain * yaxis.AnchorMainY + yaxis.AnchorMainY;
                                    }
                                }
                            }
                        }
                    }
                    // Undoes the negation applied before anchoring.
                    if (Parent.IsInverted)
                    {
                        ChartAxis yaxis = ChartAxes[0];
                        var temp = yaxis.ChartYMax;
                        yaxis.ChartYMax = -yaxis.ChartYMin;
                        yaxis.ChartYMin = -temp;
                        yaxis.AnchorIndY = -yaxis.AnchorIndY;
                        yaxis.AnchorMainY = -yaxis.AnchorMainY;
                        foreach (int j in OtherAxes)
                        {
                            yaxis = ChartAxes[j];
                            var temp3 = yaxis.ChartYMax;
                            yaxis.ChartYMax = -yaxis.ChartYMin;
                            yaxis.ChartYMin = -temp3;
                            yaxis.AnchorIndY = -yaxis.AnchorIndY;
                            yaxis.AnchorMainY = -yaxis.AnchorMainY;
                        }
                    }
                    // Only sub-chart panels group their axes.
                    if (ChartNumber != 0)
                    {
                        MergeAxes();
                    }
                }
                catch (Exception e)
                {
                    // Seems to be occurring during shutdown, but overall lost control of the threads. 
                    MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e,
                                                    "CalculateMinMax exception - retrying (should be rare)" + ttttttttt.ToString());
                    MTError.AddError(er);
                    Thread.Sleep(10); // hopefully Tchart will be done by then. Hopefully this doesn't cause deadlock.
                    continue;
                }
                break;
            } // Try several times on thread exceptions

        } // CalculateMinMaxY

        // MergeAxes looks through the axes to make it easier to identify when they can be consilidated.
        public void MergeAxes()
        {
            // more post-process Y axis anchoring
            // With the advent of a more general custom axis concept, drawing indicators can now have custom y axes of their own.
            foreach (var ax in ChartAxes)
            {
                // Every axis except those fixed at -1 becomes a merge candidate again.
                if (ax.AxisGroup != -1)
                    ax.AxisGroup = -2;
            }
            // A lone axis has nothing to merge with.
            if (ChartAxes.Count <= 1)
                return;
            List<int> safestrigger = new List<int>();
            int currentaxisgroup = 0;
            // Hidden axes take the range of the first visible axis, so they do not skew the
            // comparisons below.
            for (int i = 0; i < ChartAxes.Count; ++i)
            {
                ChartAxis yaxis = ChartAxes[i];
                if (yaxis.IsHidden)
                {
                    for (int j = 0; j < ChartAxes.Count; j++)
                    {
                        if (ChartAxes[j].IsHidden)
                            continue;
                        yaxis.ChartYMin = ChartAxes[j].ChartYMin;
                        yaxis.ChartYMax = ChartAxes[j].ChartYMax;
                        break;
                    }
                }
            }

            for (int i = 0; i < ChartAxes.Count; ++i)
            {
                ChartAxis yaxis = ChartAxes[i];
                if (yaxis.IsHidden)
                {
                    for (int j = 0; j < ChartAxes.Count; j++)
                    {
                        if (ChartAxes[j].IsHidden)
                            continue;
                        yaxis.ChartYMin = ChartAxes[j].ChartYMin;
                        yaxis.ChartYMax = ChartAxes[j].ChartYMax;
                        break;
                    }
                }
                if (yaxis.AxisGroup == -2) // Only examine those that can and need to be consolidated
                {
                    double origymin = yaxis.ChartYMin;
                    double origymax = yaxis.ChartYMax;
                    double newymin = origymin;
                    double newymax = origymax;
                    // Each candidate j is compared with the original range of axis i, not with any
                    // union built from earlier candidates.
                    double orirange = origymax - origymin;

                    safestrigger.Clear();
                    safestrigger.Add(i);
                    for (int j = i + 1; j < ChartAxes.Count; ++j)
                    {
                        ChartAxis otheraxis = ChartAxes[j];
                        if (otheraxis.AxisGroup == -2)
                        {
                            double newrange = otheraxis.ChartYMax - otheraxis.ChartYMin;
                            // A zero range is treated as equal to the other range, so an axis with
                            // flat data can still join a group.
                            if (newrange == 0)
                                newrange = orirange;
                            else if (orirange == 0)
                                orirange = newrange; // special case for comparing to paintbar only


                            // They can be merged if syncing is allowed and they belong to the same indicator or the range is within a factor of four
                            if ((!DoNotSyncScales || orirange == newrange)
                                && (yaxis.IndicatorID == otheraxis.IndicatorID || newrange < 4 * orirange && newrange > 0.25 * orirange))
                            {
                                // Equal ranges are unioned even when they do not overlap.
                                if (orirange == newrange)
                                {
                                    newymin = Math.Min(origymin, otheraxis.ChartYMin);
                                    newymax = Math.Max(origymax, otheraxis.ChartYMax);
                                    safestrigger.Add(j);
                                }
                                else if (origymin <= otheraxis.ChartYMax && origymax >= otheraxis.ChartYMin) // true intersect test
                                {
                                    double newtestymin = Math.Min(origymin, otheraxis.ChartYMin);
                                    double newtestymax = Math.Max(origymax, otheraxis.ChartYMax);
                                    newrange = newtestymax - newtestymin;

                                    // For overlapping ranges the union itself must still be within
                                    // a factor of four of the original unless both belong to the
                                    // same indicator.
                                    if (yaxis.IndicatorID == otheraxis.IndicatorID
                                        || newrange < 4 * orirange && newrange > 0.25 * orirange)
                                    {
                                        newymin = newtestymin;
                                        newymax = newtestymax;
                                        safestrigger.Add(j);
                                    }
                                }
                            }
                        }
                    }

                    // Every member of the group gets the shared range and group number;
                    // FirstInGroup ends true only on axis i.
                    foreach (var i2 in safestrigger) // propagate calculated ranged back to originals.
                    {
                        ChartAxes[i2].FirstInGroup = false; // first is true in the constructor/initializer
                        ChartAxes[i2].AxisGroup = currentaxisgroup;
                        ChartAxes[i2].ChartYMin = newymin;
                        ChartAxes[i2].ChartYMax = newymax;
                    }
                    ChartAxes[safestrigger[0]].FirstInGroup = true;
                    ++currentaxisgroup; // increment group number
                }
            }
        } // MergeAxes


        // This is the function that makes changes to a chart, that a Screen refresh can show, but the screen refresh hasn't shown yet
        public void Adjust(double xmin, double xmax, ChartAxisParams AxisParams, double FreezePrice = 0, double FreezeY = 0)
        {
            // The bottom axis is touched only when its range actually changed.
            if (TheChart.Axes.Bottom.Minimum != xmin || TheChart.Axes.Bottom.Maximum != xmax)
            {
                TheChart.Axes.Bottom.SetMinMax(xmin, xmax);
                XAxisHasBeenSet = true;
            }

            // ChartAxes is a list of all yaxes in the chart, of which there can be any number including none.  The primary Y axis for the chart is [0].
            for (int i = 0; i < ChartAxes.Count; ++i)
            {
                double min = ChartAxes[i].ChartYMin;
                double max = ChartAxes[i].ChartYMax;

                // Fudge for logarithmic charts
                if (i == 0 && ChartAxes[i].axis.Logarithmic)
                {
                    // Log scales need a positive minimum and a maximum above it.
                    if (min <= 0.0) // can also break if min = 0.0
                        min = 0.0000000001;
                    if (max <= min)
                        max = min + 1.0;
                }

                // An empty range is widened by 1e-6 on each side; the trade-cap adjustment below
                // is then skipped.
                bool NeedsHack = max == min;
                if (NeedsHack)
                {
                    // The axis can't have an empty range, so we spread it symmetrically around the min.
                    {
                        min -= 0.000001;
                        max += 0.000001;
                    }
                }

                if (i == 0) // If the axis being adjusted is the left hand (main) one
                {
                    // Records the range before the trade-cap adjustments, then lets the parent's
                    // two trade-cap methods change min and max by reference.
                    if (ChartNumber == 0)
                    {
                        PreCapsuleMin = min;
                        PreCapsuleMax = max;
                        if (!NeedsHack)
                        {
                            Parent.TradeCapAdjustScaleMinMax(Parent.TradeAdjustScaleTrans, Parent.TradeAdjustScalePos, TheChart.Chart.AdjustedChartRect,
                                                             new Rectangle(0, 0, Overlay.Width, Overlay.Height), ref min, ref max);
                            Parent.DraggedTradeCapAdjustScaleMinMax(ref min, ref max);
                        }
                    }
                    // The primary range goes to whichever of left or right is visible, the same
                    // axis ChartAxes[0] wrapped in the constructor.
                    Axis axis = TheChart.Axes.Left.Visible ? TheChart.Axes.Left : TheChart.Axes.Right;
                    if (axis.Minimum != min || axis.Maximum != max)
                        axis.SetMinMax(min, max);
                }
                else
                { // Let's optimize for the case where it hasn't changed

                    if (ChartAxes[i].axis.Minimum != min || ChartAxes[i].axis.Maximum != max)
                        ChartAxes[i].axis.SetMinMax(min, max);
                }

                // Set on the first call: automatic repaint is turned off, so later changes become
                // visible only through RefreshChart. The high-speed, no-rotation settings stay in
                // effect for the life of the chart.
                if (!ChartOptimized)
                {
                    // For optimization.
                    ChartOptimized = true;
                    TheChart.AutoRepaint = false;
                    TheChart.Chart.Graphics3D.SmoothingMode = SmoothingMode.HighSpeed;
                    TheChart.Chart.Graphics3D.DisableRotation();
                    TheChart.Chart.AutoRepaint = false;
                    TheChart.Graphics3D.BufferStyle = BufferStyle.OptimizedBuffer;
                    TheChart.Graphics3D.Supports3DText = false;
                    TheChart.Graphics3D.SupportsID = false;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the axis range is empty. For axis 0 the visible right axis is preferred
        /// here, while most other methods prefer the visible left axis.
        /// </summary>
        public int GetChartY(double Y, int AxisNum = 0)
        {
            // CalcYPos is a private function missing from the API so we have to use the CalcPosValue overloaded with a y value, because subtracting the return of CalcPosValue with a single parameter gives the effect of CalcY
            if (ChartAxes[AxisNum].ChartYMax != ChartAxes[AxisNum].ChartYMin)
            {
                if (AxisNum == 0)
                    return TheChart.Axes.Right.Visible ? TheChart.Axes.Right.CalcYPosValue(Y) : TheChart.Axes.Left.CalcYPosValue(Y);
                else
                    return ChartAxes[AxisNum].axis.CalcYPosValue(Y);
            }
            else
            {
                return 0; // We don't want Infinity in possible calculations from this value
            }
        }

        /// <summary>
        /// Linear inverse of the axis mapping, ignoring log scales. Range 100..200, bottom 400,
        /// height 400 and Y = 100 give 100 + 300*100/400 = 175.
        /// </summary>
        public double GetChartYFromPixel(int Y, int AxisNum = 0)
        {
            if (ChartAxes[AxisNum].ChartYMax != ChartAxes[AxisNum].ChartYMin)
            {
                Rectangle R = TheChart.Chart.AdjustedChartRect;
                return ChartAxes[AxisNum].ChartYMin + (R.Bottom - Y) * (ChartAxes[AxisNum].ChartYMax - ChartAxes[AxisNum].ChartYMin) / R.Height;
            }
            else
                return 0;
        }

        /// <summary>
        /// R is used only for the X conversion through Parent.Charts; Y always uses the primary
        /// axis.
        /// </summary>
        public Point ChartToPixel(Rectangle R, double X, double Y)
        {
            return new Point(Parent.Charts.GetChartX(R, X), GetChartY(Y, 0));
        }

        /// <summary>
        /// X comes from the window's shared mapping and Y from this panel's primary axis.
        /// </summary>
        public PointDouble PixelToChart(int X, int Y)
        {
            double nextx = Parent.Charts.GetChartXFromPixel(X);
            double nexty = GetChartYFromPixel(Y);
            return new PointDouble(nextx, nexty);
        }

        // This is used by timed stuff to change the chart directly but without refreshing it, so the chart needs to be forced to refresh later
        public void NoClippingOnNextPlot()
        {
            // Makes the next RefreshChart see a changed x range, so it repaints without clipping.
            prevXMax = Double.MaxValue; // Wait for repainting to do the clipping of paintbar
        }

        // Updates the chart to reflect any y axis changes in recalcminpanddy.
        // This is the function that makes changes to a chart, that a Screen refresh can show, but the screen refresh hasn't shown yet
        public void RefreshChart(bool ForceIt = false)
        {
            // True when any axis range changed since the last refresh.
            bool match = false;
            foreach (var ax in ChartAxes)
            {
                if (ax.MinMaxYChanged)
                {
                    match = true;
                    break;
                }
            }
            Rectangle cr = TheChart.Chart.AdjustedChartRect;
            if (PatternsFullRecalced)
                ForceIt = true;
            PatternsFullRecalced = false;
            // With nothing changed, the chart is repainted with the window's clip point for this
            // panel type; any change sets the clip point to 0, which turns clipping off.
            if (!ForceIt && TheChart.Axes.Bottom.Minimum == prevXMin && TheChart.Axes.Bottom.Maximum == prevXMax && !match && cr.Width == prevChartRect.Width && cr.Height == prevChartRect.Height)
            {
                // Don't recalc whole screen, so save calcing time
                if (ChartNumber == 0)
                    TheChart.Chart.XClipPoint = Parent.XClipPointMain;
                else
                    TheChart.Chart.XClipPoint = Parent.XClipPointOther;
            }
            else
                TheChart.Chart.XClipPoint = 0; // don't do clipping at all

            TheChart.Refresh();
            // The clip point is reset right after the repaint so later repaints are not clipped by
            // accident.
            TheChart.Chart.XClipPoint = 0;
            // Snapshot of x range, y ranges and size used by the next call's comparison.
            prevXMin = TheChart.Axes.Bottom.Minimum;
            prevXMax = TheChart.Axes.Bottom.Maximum;
            foreach (ChartAxis yaxis in ChartAxes)
                yaxis.SavePreviousMinMaxY();
            prevChartRect = cr;
        }



        /// <summary>
        /// Sizes the overlay to the chart and moves it to the chart's location, converted through
        /// screen coordinates into the parent window's client coordinates. Each property is
        /// assigned only when it differs.
        /// </summary>
        public void ResetOverlaySize()
        {
            if (TheChart.IsDisposed)
                return;
            if (Overlay.Width != TheChart.Width)
                Overlay.Width = TheChart.Width;
            if (Overlay.Height != TheChart.Height)
                Overlay.Height = TheChart.Height;

            Point t = TheChart.Location;
            t = TheChart.PointToScreen(t);
            t = Parent.PointToClient(t);
            if (Overlay.Left != t.X)
                Overlay.Left = t.X;
            if (Overlay.Top != t.Y)
                Overlay.Top = t.Y;
        }

        // This is used to erase the pink and xorcursor and anything else shown on the Transparency overlay
        public void RefreshOverlay(bool MoveOnly = false)
        {
            // MoveOnly repositions and resizes the overlay without repainting it.
            ResetOverlaySize();
            if (!MoveOnly)
            {
                Overlay.Refresh();
            }
        }

        public void RemoveAllIndicators()
        {
            // Iterates over a copy, so the loop is not affected if DisconnectFromChart changes
            // Indicators.
            List<ChartIndicator> toRemove = Indicators.ToList(); // clone
            foreach (ChartIndicator ci in toRemove)
            {
                ci.DisconnectFromChart();
            }
            Indicators.Clear();
            // Removes every custom axis from both TeeChart and the list, keeping the primary at
            // index 0.
            for (int i = ChartAxes.Count - 1; i >= 1; --i)
            {
                TheChart.Axes.Custom.Remove(ChartAxes[i].axis);
                ChartAxes.RemoveAt(i);
            }
        }

        /// <summary>
        /// Built once on first use and shared: 1, 2, 2.5 and 5 times each power of ten from 1e-11
        /// while below 1e12.
        /// </summary>
        static double[] IncrementArray;

        /// <summary>
        /// Plain lookup with no extra steps and no gridline check.
        /// </summary>
        public static double AdjustIncrement(double Inc, double smallestInc)
        {
            int x = 0;
            return AdjustIncrement(Inc, smallestInc, ref x, 0);
        }

        /// <summary>
        /// Rounds Inc up to the next value in IncrementArray, within a 1e-6 tolerance, then moves
        /// More entries further. If that leaves fewer than two steps in range, More is reduced and
        /// the lookup repeats. Inc 0.37 gives 0.5; with More = 1 it gives 1, but a range of 1.5
        /// fits only 1.5 steps, so More drops to 0 and 0.5 is returned.
        /// </summary>
        public static double AdjustIncrement(double Inc, double smallestInc, ref int More, double range) // 0 is default
        {
            double startinc = Inc;
            while (true)
            {
                Inc = Math.Abs(Inc);
                if (Inc < smallestInc)
                    Inc = smallestInc;
                if (IncrementArray == null)
                {
                    double increment = 0.00000000001;
                    List<double> Incs = new List<double>();
                    while (increment < 1000000000000.0)
                    {
                        Incs.Add(1 * increment);
                        Incs.Add(2 * increment);
                        Incs.Add(2.5 * increment);
                        Incs.Add(5 * increment);
                        increment *= 10;
                    }
                    IncrementArray = Incs.ToArray();
                }

                // Inc above the largest table entry is returned unchanged.
                for (int i = 0; i < IncrementArray.Length; i++)
                {
                    // Don't want more than expected
                    if (Inc < IncrementArray[i] * 1.000001)
                    {
                        Inc = IncrementArray[Math.Min(IncrementArray.Length - 1, i + More)];
                        break; // don't go too far, e.g., to 10000 in some situations
                    }
                }

                // Here we do some post-processing to make sure that we don't have insufficient number of gridlines
                if (More == 0)
                    return Inc;
                if ((range / Inc) < 2) // can't be two, can be three
                {
                    Inc = startinc;
                    More--;
                }
                else
                    return Inc;
            }
        }

        /// <summary>
        /// Measures a legend's width without its markup: a caret followed by another caret or a
        /// digit is removed before measuring.
        /// </summary>
        private int CalcStringPixelLength(string S)
        {
            // Compensates the color markers
            S = Regex.Replace(S, "\\^[\\^0-9]", "");
            return Convert.ToInt32(Math.Round(S.Measure(TheChart.Graphics3D.Font.DrawingFont).Width));
        }

        // ShowValue places a value vertical box at (xx, yy) on the chart
        public Rectangle ShowValue(Graphics3D g, // The graphics3D for drawing on
                            bool IsOnTop,       // Whether to do the trace line for price to chart on this candidate(the highst or highest freq one should be on top)
                            int yorig,          // Anything for trace to chart
                            int yy,             // Position of label along the axis, the point where the cursor is at
                            Chart chart,        // The chart for which this label is being drawn, relative to which the label should be drawn, e.g., RHS or LHS depending on whether the axis is visible
                            string ValueString, // Value to display in this box
                            Color BrushCol,     // Border color of the label box (same as the color of compare indicator or price candle color)
                            Color PenCol,       // Color of the pen
                            int BeadX = 0,      // The beginning of the bead
                            bool ForBeads = false)
        {
            // The brush color is restored in the finally block even on the early return below.
            Color c = g.Brush.Color;
            Rectangle R;
            R = new Rectangle();

            try
            {
                // Labels go on the same side as the visible axis; beads always use the right-side
                // shape.
                Axis theAxis = chart.Axes.Left.Visible ? chart.Axes.Left : chart.Axes.Right;
                bool IsRightAxis = theAxis == chart.Axes.Right;

                Rectangle r = chart.AdjustedChartRect;

                String valstring = ValueString;
                // Remembers the longest label text shown, on the parent.
                if (!ForBeads)
                    if (valstring.Length > Parent.maxlabel.Length)
                        Parent.maxlabel = valstring;

                // Labels more than 10 pixels outside the plot area are not drawn, and an empty
                // rectangle is returned.
                if (yy < r.Top - 10 || yy > r.Bottom + 10)
                    return R;


                // Remember the stuff we're changing before we change it
                System.Drawing.Color oldcolor = g.Font.Color;
                g.Font = theAxis.Labels.Font;
                Color cc = Parent.ChartColors.Back;

                // Set the color and outline for this label to this axis
                g.Brush.Color = BrushCol;
                g.Pen.Visible = false;
                g.Font.Color = PenCol;
                try
                {
                    // Make the location, width, and height of the vertical box				
                    SizeF size, sizeadded;
                    sizeadded = new SizeF();
                    string firstpart = ValueString, secondpart = null;
                    // Bead text must contain ':'; the part before it goes in a contrasting handle
                    // and the part after it beside it. Without a ':' the Substring call throws and
                    // the inner catch logs it.
                    if (ForBeads)
                    {
                        int dotindex = ValueString.IndexOf(":");
                        firstpart = ValueString.Substring(0, dotindex);
                        secondpart = ValueString.Substring(dotindex + 1, ValueString.Length - (dotindex + 1));
                        size = g.MeasureString(g.Font, firstpart);
                        sizeadded = g.MeasureString(g.Font, secondpart);
                    }
                    else
                    {
                        size = g.MeasureString(g.Font, valstring);
                    }

                    // fllen is half the text height, rounded up, minus one, and sets the arrow
                    // length and box half-height. Text 15 pixels high gives fllen = 7. Small fonts
                    // get one more pixel and two extra width.
                    int width = Convert.ToInt32(Math.Round(size.Width + sizeadded.Width)) - 2; // For some reason, the numbers have a space after them
                    int width2 = Convert.ToInt32(size.Width);

                    int fllen1 = Convert.ToInt32(Math.Round(size.Height));
                    int fllen = Convert.ToInt32(Math.Ceiling(fllen1 / 2.0 - 1.0));

                    if (g.Font.Size < 8)
                    {
                        ++fllen;
                        width += 2;
                    }

                    // The polygon starts at the tip (x, yorig) on the plot edge and widens into a
                    // box at x + fllen, so the label points at its true value even when moved.
                    if (IsRightAxis || ForBeads)
                    { // Indicator values tag off to the right
                        int x = r.Right + 3;
                        if (ForBeads)
                            x = BeadX;
                        Point[] points;
                        Point[] handle = null;
                        if (ForBeads)
                        {
                            // Draw at right side
                            points = new Point[] { new Point(x, yorig), new Point(x + fllen, yy - fllen), new Point(x + fllen + width - 2, yy - fllen), new Point(x + fllen + width, yy - fllen + 2), new Point(x + fllen + width, yy + fllen - 2), new Point(x + fllen + width - 2, yy + fllen), new Point(x + fllen, yy + fllen), new Point(x, yorig) };
                            handle = new Point[] { new Point(x, yorig), new Point(x + fllen, yy - fllen), new Point(x + fllen + width2 - 2, yy - fllen), new Point(x + fllen + width2 - 2, yy + fllen), new Point(x + fllen, yy + fllen), new Point(x, yorig) };
                        }
                        else
                            points = new Point[] { new Point(x, yorig), new Point(x + fllen, yy - fllen), new Point(x + fllen + width - 1, yy - fllen), new Point(x + fllen + width, yy - fllen + 1),
                                new Point(x + fllen + width, yy + fllen + 1 - 2), new Point(x + fllen + width - 2, yy + fllen + 1), new Point(x + fllen + 1, yy + fllen + 1) };
                        if (IsOnTop)
                        {
                            ValOnTop.Rect = new Rectangle(x + fllen, yy - fllen, width, fllen * 2); // to prevent Curve from drawing on top of this box
                        }

                        // If the point goes off the chart, adjust so it's on the chart
                        int adj = 0;
                        if (points[1].Y < r.Top - 3)
                            adj = (r.Top - 3) - (points[1].Y);
                        else if (points[5].Y > r.Bottom + 3)
                            adj = (r.Bottom + 3) - (points[5].Y);
                        if (adj != 0)
                        {
                            for (int i = 1; i < points.Length; ++i)
                            {
                                Point pp = points[i];
                                pp.Y += adj;
                                points[i] = pp;
                            }
                        }

                        // The returned rectangle covers the arrow and box and is stored in
                        // IndValueShown.Touch.
                        R = new Rectangle(x, yy - (fllen1 / 2) + adj, fllen + width, fllen1);

                        // Beads are filled with the background color and outlined in the label
                        // color, and the handle polygon is filled in the label color.
                        if (ForBeads)
                        {
                            g.Pen.Visible = true;
                            g.Pen.Color = g.Brush.Color;
                            g.Pen.Width = 1;
                            g.Brush.Color = cc;
                            g.Polygon(points);
                            g.Brush.Color = BrushCol;
                            g.Polygon(handle);
                            g.Polyline(points);
                        }
                        else
                        {
                            g.Polygon(points);
                        }
                        if (!ForBeads)
                        {
                            g.TextOut(x + fllen - 1, points[1].Y + ((fllen * 2 + 1 - fllen1) / 2), valstring);
                            // A label wider than the current Y-axis label width widens it.
                            if (fllen + width + 4 > Parent.Charts.NewYAxisLabelWidth)
                            {
                                Parent.Charts.NewYAxisLabelWidth = fllen + width + 4;
                                if (MTLogging.Level(20))
                                    Trace.WriteLine(string.Format("ChartInfo: widen Y axis SHV: {0} {1} {2}", valstring, Parent.Charts.NewYAxisLabelWidth, Parent.Charts.OldYAxisLabelWidth));
                            }
                        }
                        else
                        {
                            // The first part is drawn in a color that contrasts with the handle
                            // fill.
                            Color oldc = g.Font.Color;
                            Color newc = oldc.GetContrastColor();
                            g.Font.Color = newc;
                            g.TextOut(x + fllen - 1, points[1].Y + ((fllen * 2 + 1 - fllen1) / 2), firstpart);
                            g.Font.Color = oldc;
                            g.TextOut(x + fllen - 2 + Convert.ToInt32(size.Width), points[1].Y + ((fllen * 2 + 1 - fllen1) / 2), secondpart);
                        }

                    }
                    else
                    { // Value tags off to the left
                        // Mirror image of the right-side shape, pointing right from the left plot
                        // edge.
                        int x = r.Left - 3;

                        Point[] points = new Point[] { new Point(x, yorig), new Point(x - fllen, yy - fllen), new Point(x - fllen - width + 1, yy - fllen), new Point(x - fllen - width, yy - fllen + 1), new Point(x - fllen - width, yy + fllen + 1 - 2), new Point(x - fllen - width + 2, yy + fllen + 1), new Point(x - fllen - 1, yy + fllen + 1) };
                        if (IsOnTop)
                        {
                            ValOnTop.Rect = new Rectangle(x - fllen - width, yy - fllen, width, fllen * 2); // prevent shadow from drawing on top of these boxes (price value showing on left)
                        }
                        // If the point goes off the chart, adjust so it's on the chart
                        int adj = 0;
                        if (points[1].Y < r.Top - 3)
                            adj = (r.Top - 3) - (points[1].Y);
                        else if (points[5].Y > r.Bottom + 3)
                            adj = (r.Bottom + 3) - (points[5].Y);
                        if (adj != 0)
                        {
                            for (int i = 1; i < points.Length; ++i)
                            {
                                Point pp = points[i];
                                pp.Y += adj;
                                points[i] = pp;
                            }
                        }

                        R = new Rectangle(x - fllen - 2, yy - (fllen1 / 2) + adj, width + fllen, fllen1);

                        g.Polygon(points);
                        g.TextOut(x - fllen - width + 1, points[1].Y - 1, valstring);
                        if (fllen + width + 4 > Parent.Charts.NewYAxisLabelWidth)
                        {
                            Parent.Charts.NewYAxisLabelWidth = fllen + width + 4;
                            if (MTLogging.Level(100))
                                Trace.WriteLine(string.Format("ChartInfo: widen Y axis SHV: {0} {1} {2}", valstring, Parent.Charts.NewYAxisLabelWidth, Parent.Charts.OldYAxisLabelWidth));
                        }
                    }

                }
                catch (System.Exception E)
                {
                    MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, E, "DrawHorizString");
                    MTError.AddError(e);
                }

                // Return to the values we changed prior to the change 
                g.Pen.Visible = true;
                g.Font.Color = oldcolor;
                return R;
            }
            finally // make sure we clean up reentrancy
            {
                g.Brush.Color = c;
            }
        }

        // ShowValue places a value string at (xx, yy) on the given graphics
        public void ShowValue(System.Drawing.Graphics g, // The graphics for drawing on
                            Font font,          // font to use
                            int xx,              // Final x position of the value box
                            int yy,              // final y position of the value box
                            String ValueString, // Value to display in this box
                            Color Col          // Color of the fill
                            )
        {
            try
            {
                String valstring = ValueString;

                try
                {
                    // Make the location, width, and height of the vertical box				
                    SizeF size = valstring.Measure(font);
                    int width = Convert.ToInt32(Math.Round(size.Width)) - 2; // For some reason, the numbers have a space after them
                    int fllen1 = Convert.ToInt32(Math.Round(size.Height));
                    int fllen = Convert.ToInt32(Math.Ceiling(fllen1 / 2.0));
                    if (font.Size < 8)
                    {
                        ++fllen;
                        width += 2;
                    }

                    Point[] points = new Point[] { new Point(xx, yy), new Point(xx + fllen, yy - fllen), new Point(xx + fllen + width - 2, yy - fllen), new Point(xx + fllen + width, yy - fllen + 2), new Point(xx + fllen + width, yy + fllen - 2), new Point(xx + fllen + width - 2, yy + fllen), new Point(xx + fllen, yy + fllen), new Point(xx, yy) };

                    // Both brushes are disposed after drawing; the text uses the color that
                    // contrasts with the fill.
                    using (SolidBrush sb = new SolidBrush(Col))
                    {
                        using (SolidBrush sold = new SolidBrush(Col.GetContrastColor()))
                        {
                            g.FillPolygon(sb, points);
                            g.DrawString(ValueString, font, sold, xx + fllen - 1, yy - fllen1 / 2);
                        }
                    }
                }
                catch (System.Exception E)
                {
                    MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, E, "ShowValueG");
                    MTError.AddError(e);
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Formats an axis or value label. Without NeedsAnchor it is the plain price string.
        /// Otherwise CompareScale picks price, percent change from anchY (AnchorMainY by default),
        /// or both. Anchor 50 and value 55 give "10". Any other CompareScale gives an empty string.
        /// </summary>
        public string GetLabel(double value, double anchY = double.MinValue, bool onlyIntegers = false)
        {
            if (!NeedsAnchor)
                return ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, value, value,
                            ChartValueFormatString, ChartNumber == 0, false, 0, onlyIntegers, Parent.ChartData.Symbol.MinTickSize);
            else
            {
                if (anchY == double.MinValue)
                    anchY = AnchorMainY;
                double percnum;
                switch (CompareScale)
                {
                    case ChartAxisParams.CompareShow.Price:
                        return ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, value, value,
                            ChartValueFormatString, ChartNumber == 0, false, 0, false, Parent.ChartData.Symbol.MinTickSize);
                    case ChartAxisParams.CompareShow.Percent:
                        // On inverted charts values are stored negated. Dividing by -anchY, or
                        // negating the value in the next case, gives the same ratio, so the
                        // percent keeps its sign.
                        percnum = Parent.IsInverted ? 100 * value / -anchY - 100.0 : 100 * value / anchY - 100.0;
                        return percnum.ToString("##0.##", SETTINGS_AppCulture);
                    case ChartAxisParams.CompareShow.PriceAndPercent:
                        percnum = Parent.IsInverted ? 100 * -value / anchY - 100.0 : 100 * value / anchY - 100.0;
                        return String.Format("{0} {1}", ChartWindow.FormatLabel(Parent.ChartData.Symbol.IsCryptoCurrency, Parent.ChartData.IsBTC, value, value, ChartValueFormatString,
                            true, false, 0, onlyIntegers, Parent.ChartData.Symbol.MinTickSize), percnum.ToString("##0.##", SETTINGS_AppCulture));
                }
                return "";
            }
        }

        /// <summary>
        /// One label candidate: the value and its text, the pixel it points to, the preferred label
        /// rectangle, colors, and the rectangle actually drawn (Touch), filled in by ShowValues.
        /// </summary>
        public class IndValueShown
        {
            public double Value;
            public string sValue;
            public Point ValuePos;
            public Rectangle LabelPos;
            public Color IndColor;
            public Color TextColor;
            public bool MakeVisible;
            public long dist;
            public bool ShowLast;
            public bool IsOnTop;
            public Rectangle Touch;
            public int Index;

            public IndValueShown()
            {
            }

            /// <summary>
            /// ShowLast and MakeVisible start false; LabelPos width is a placeholder that drawing
            /// replaces.
            /// </summary>
            public IndValueShown(double val, string sval, Point vpos, Rectangle lpos, Color col, Color tcol)
            {
                Value = val;
                sValue = sval;
                ValuePos = vpos;
                LabelPos = lpos;
                IndColor = col;
                TextColor = tcol;
                MakeVisible = false;
                ShowLast = false;
            }
        }

        public void CalcValues(Graphics3D g, ref List<IndValueShown> values)
        {
            Color oldcolor = g.Brush.Color;
            try
            {
                if (Parent.ChartData != null)
                {
                    // One line height of the current font, used to test visibility and to size
                    // label rectangles.
                    SizeF size = g.MeasureString(g.Font, "0");
                    int FontSize = Convert.ToInt32(size.Height);
                    Rectangle Rr = TheChart.Chart.AdjustedChartRect;
                    int IndNum = 0;
                    foreach (ChartIndicator Ind in Indicators)
                    {
                        // Parameter 100003 turns value labels on; indicators created by paintbars
                        // never show them.
                        if (!Ind.IsCreatedByPaintbar && Ind.ParamValues[100003].IntValue != 0)
                        {
                            if (Ind.Indicator.ValueToShow == null)
                                continue;
                            for (int i = 0; i < Ind.Indicator.ValueToShow.Length; ++i)
                            {
                                Color commoncolor;
                                {
                                    // MinValue marks a slot with nothing to show.
                                    if (Ind.Indicator.ValueToShow[i] == Double.MinValue)
                                        continue;

                                    // Without a paintbar color, a color index of -2 hides the
                                    // value and any other index except -1 must name an existing
                                    // parameter.
                                    if (Ind.Indicator.PBCOLORTOSHOW == null || Ind.Indicator.PBCOLORTOSHOW.IsEmpty)
                                    {
                                        if (Ind.Indicator.ColorForValueToShow[i] == -2)
                                            continue;
                                        if (Ind.Indicator.ColorForValueToShow[i] != -1 && Ind.ParamValues[Ind.Indicator.ColorForValueToShow[i]] == null)
                                            continue;
                                    }
                                    int loc;
                                    if (Ind.Indicator.SeriesForShow != null)
                                        loc = Ind.Indicator.SeriesForShow[i].CalcYPosValue(Ind.Indicator.ValueToShow[i]);
                                    else
                                        loc = Ind.Indicator.YAxis.CalcYPosValue(Ind.Indicator.ValueToShow[i]);

                                    // Values more than half a line outside the plot are skipped.
                                    if (loc < Rr.Top - FontSize / 2 || loc > Rr.Bottom + FontSize / 2) // they're all potentially transient valuestoshow
                                        continue;

                                    // Color comes first from the paintbar color, then text color
                                    // for index -1, then the named color parameter; fully
                                    // transparent colors hide the label.
                                    if (Ind.Indicator.PBCOLORTOSHOW != null && !Ind.Indicator.PBCOLORTOSHOW.IsEmpty)
                                        commoncolor = Ind.Indicator.PBCOLORTOSHOW.GetColor(Parent.ColorSetID);
                                    else if (Ind.Indicator.ColorForValueToShow[i] == -1)
                                        commoncolor = Parent.ChartColors.Text;
                                    else
                                        commoncolor = Ind.ParamValues[Ind.Indicator.ColorForValueToShow[i]].ColorValue.GetColor(Parent.ColorSetID);
                                    if (commoncolor.A == 0)
                                        continue;
                                    // On the main panel, values not on the primary axis are faded
                                    // halfway toward the background, except compare symbols.
                                    if (ChartNumber == 0 && Ind.Indicator.ID != "CompareSymbol" && Ind.Indicator.YAxis != ChartAxes[0].axis)
                                        commoncolor = commoncolor.Fade(Parent.ChartColors.Back, 0.5);
                                    Color txonlycolor = commoncolor.GetContrastColor();

                                    string LabelString = "";

                                    double valtoshow = Ind.Indicator.ShouldInvert ? -Ind.Indicator.ValueToShow[i] : Ind.Indicator.ValueToShow[i];
                                    IndValueShown value;


                                    // Compare symbols search for their own axis, from index 1 when
                                    // secondary axes exist. With a zero anchor the label is
                                    // formatted against itself when only one axis exists, and
                                    // "***" is shown otherwise.
                                    if (Ind.Indicator.ID == "CompareSymbol")
                                    {
                                        int sta = ChartAxes.Count == 1 ? 0 : 1;
                                        for (int num = sta; num < ChartAxes.Count; num++)
                                        {
                                            if (Ind.Indicator.YAxis == ChartAxes[num].axis)
                                            {
                                                if (ChartAxes[num].AnchorIndY == 0)
                                                    LabelString = sta == 0 ? GetLabel(valtoshow, valtoshow, Ind.Indicator.OnlyIntegers) : "***";
                                                else
                                                    LabelString = GetLabel(valtoshow, ChartAxes[num].AnchorIndY, Ind.Indicator.OnlyIntegers);
                                            }
                                        }

                                    }
                                    else if (Ind.Indicator.YAxis == ChartAxes[0].axis)
                                    {
                                        LabelString = GetLabel(valtoshow, double.MinValue, Ind.Indicator.OnlyIntegers);
                                    }
                                    else
                                        LabelString = GetLabel(valtoshow, double.MinValue, Ind.Indicator.OnlyIntegers);

                                    // The stored Value stays un-negated even when the label text
                                    // is for the inverted value.
                                    value = new IndValueShown(Ind.Indicator.ValueToShow[i], LabelString, new Point(0, loc), new Rectangle(0, loc - FontSize / 2, 10, FontSize), commoncolor, txonlycolor); // width will be set by drawing code to fit the value

                                    // The value of the indicator whose legend is under the mouse
                                    // is marked to be drawn last.
                                    if (Parent.MouseOverLegend >= 0 && ChartNumber == Parent.MouseOverLegendChartNum && Parent.MouseOverLegend < Indicators.Count)
                                        value.ShowLast = IndNum == Parent.MouseOverLegend;

                                    // ZVR values are left out while the window shows ZVR itself.
                                    if (Ind.Indicator is Ind_ZVR && Parent.ShowZVR)
                                    {
                                    }
                                    else
                                        values.Add(value);
                                } // not when it's off
                            } //foreach VTS within an indicator
                        }
                        // Counted for every indicator, including skipped ones, so the number
                        // matches the legend position used in MouseOverLegend.
                        ++IndNum;
                    } // foreach indicator
                    // The main panel adds the current value at the right edge. Its label is added
                    // last, so ShowValues makes it the one drawn on top.
                    if (ChartNumber == 0)
                    {
                        int loc = ChartToPixel(Rr, Parent.Charts.ChartXMax, Parent.ChartData.ShownValue).Y;
                        if (loc >= Rr.Top - FontSize / 2 && loc < Rr.Bottom + FontSize / 2)
                        {
                            Color commoncolor;
                            // With the daily-high/low setting, the label shows whether the value
                            // is the day's high or low. Otherwise it follows the direction of the
                            // last candle, and an equal open and close uses the Last color.
                            if (MTSettings.CHART_LastHighLowOfDay)
                            {
                                if (IsDailyHigh)
                                    commoncolor = this.Parent.ChartColors.Positive;
                                else if (IsDailyLow)
                                    commoncolor = this.Parent.ChartColors.Negative;
                                else
                                    commoncolor = Parent.ChartColors.Last;
                            }
                            else
                            {
                                if (Parent.ChartData != null && Parent.ChartData.ChartCandles != null && Parent.ChartData.ChartCandles.Count > 0)
                                {
                                    var clast = Parent.ChartData.ChartCandles[Parent.ChartData.ChartCandles.Count - 1];
                                    if (clast.Open < clast.Close)
                                        commoncolor = Parent.ChartColors.CandleUp;
                                    else if (clast.Open > clast.Close)
                                        commoncolor = Parent.ChartColors.CandleDown;
                                    else
                                        commoncolor = Parent.ChartColors.Last;
                                }
                                else
                                    commoncolor = Parent.ChartColors.Last;
                            }
                            string LabelString = GetLabel(Parent.IsInverted ? -Parent.ChartData.ShownValue : Parent.ChartData.ShownValue);
                            Color txonlycolor = commoncolor.GetContrastColor();
                            IndValueShown val = new IndValueShown(Parent.ChartData.ShownValue, LabelString, new Point(0, loc), new Rectangle(0, loc - FontSize / 2, 10, FontSize), commoncolor, txonlycolor); // width will be set by drawing code to fit the value
                            values.Add(val);
                        }
                    }
                }
            }
            catch (System.Exception E)
            {
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, E, "CalcValues exception ");
                MTError.AddError(e);
            }
            finally
            {
                g.Brush.Color = oldcolor;
            }
        }

        public void ClearTradeCapValues()
        {
            // Resets only the count; the pooled entries are overwritten by later AddTradeCapValue
            // calls.
            NumTradeCapValues = 0;
        }

        public void AddTradeCapValue(Int32 _top, Int32 _bot)
        {
            // Locks the pool so concurrent adds do not share a slot.
            lock (TradeCapValues)
            {
                if (NumTradeCapValues < TradeCapValues.Count)
                {
                    TradeCapValues[NumTradeCapValues] = new CapValueCoords(_top, _bot);
                }
                else
                {
                    TradeCapValues.Add(new CapValueCoords(_top, _bot));
                }
                NumTradeCapValues++;
            }
        }

        /// <summary>
        /// Created by DrawLegends for the main panel in the current text color, and released by
        /// ResetNewsBulbs and Dispose.
        /// </summary>
        private ImageList _newsBulbs = null;
        /// <summary>
        /// Where DrawLegends last drew the news, halt and borrow icons; each is Rectangle.Empty
        /// when its icon was not drawn.
        /// </summary>
        public Rectangle NewsRect = new Rectangle(), HaltRect = new Rectangle(), BorrowRect = new Rectangle();

        /// <summary>
        /// Draws the value labels collected by CalcValues. If overlap is allowed, each label is
        /// drawn at its own place and hovered values last. Otherwise labels are sorted top to
        /// bottom, and layout starts from the label on top (or the middle one) and spirals outward,
        /// pushing each label past the previous one in its direction so none overlap.
        /// </summary>
        public void ShowValues(Graphics3D g, ref List<IndValueShown> values, int TradeBeadsXX = 0, bool ForTradeBeads = false)
        {
            // Draws the value boxes on the vertical axis, moving them so they don't overlap unless overlapping is allowed
            if (SETTINGS_AllowPriceLabelsOverlap && !ForTradeBeads)
            {
                foreach (IndValueShown Value in values)
                {
                    // Values beyond ±1e10 are treated as invalid and not drawn.
                    if (Value.Value > -1e10 && Value.Value < 1e10)
                    if (!Value.ShowLast)
                        Value.Touch = ShowValue(g, false, Value.ValuePos.Y, Value.LabelPos.Top + Value.LabelPos.Height / 2, TheChart.Chart, Value.sValue, Value.IndColor, Value.TextColor);
                }
                // Draws current price value last
                foreach (var Value in values)
                {
                    if (Value.Value > -1e10 && Value.Value < 1e10)
                    if (Value.ShowLast)
                    {
                        Value.Touch = ShowValue(g, false, Value.ValuePos.Y, Value.LabelPos.Top + Value.LabelPos.Height / 2, TheChart.Chart, Value.sValue, Value.IndColor, Value.TextColor);
                    }
                }
            }
            else
            {
                // The last label added, which on the main panel is the current value, is the one
                // whose rectangle ValOnTop records.
                if (values.Count > 0 && !ForTradeBeads)
                    values[values.Count - 1].IsOnTop = true;

                // Sort by height of where the value will end up (the label height is recorded) for label integrity
                if (values.Count > 1)
                {
                    // Sorted by label top, so higher indices are lower on the screen.
                    values.Sort(
                        delegate(IndValueShown a, IndValueShown b)
                        {
                            return a.LabelPos.Top.CompareTo(b.LabelPos.Top);
                        }
                        );
                }

                // The pointer to the record we're about to show
                int show = (values.Count) / 2;

                // Now if one of the records needs to be drawn last, do that
                for (int i = 0; i < values.Count; ++i)
                {
                    // Layout starts from the top label's position after sorting.
                    if (values[i].IsOnTop)
                        show = i;
                }

                int adj = 0;
                // As long as we're showing values, show them going in an expanding spiral - first down, then up, then down, spiral outward
                string[] lastshown = new string[2];
                // Index 0 tracks the bottom edge reached going down the screen, index 1 the top
                // edge reached going up.
                int[] lastbottomtop = new int[2];
                // Parked off screen until a top label is drawn this time.
                ValOnTop.Rect = new Rectangle(-100, -100, 0, 0);
                // Each round adj grows by one: direction 0 handles show + adj (down the screen)
                // and direction 1 handles show - adj (up), and the loop ends when both run past
                // the list.
                while (show + adj <= values.Count - 1 || (show - adj >= 0))
                {
                    for (int direction = 0; direction < 2; ++direction)
                    {
                        if (direction == 0 && show + adj > values.Count - 1)
                            continue;
                        if (direction == 1 && (adj == 0 || show - adj < 0))
                            continue;
                        if (adj == 0 && direction == 1)
                            continue;

                        {
                            IndValueShown value = direction == 0 ? values[show + adj] : values[show - adj];
                            int loc = 0;
                            if (value.Value > -1e10 && value.Value < 1e10)
                            {
                                int valuetop = value.LabelPos.Top;
                                int valuebot = value.LabelPos.Top + value.LabelPos.Height;

                                // The starting label is drawn at its own place and seeds both
                                // edges.
                                if (adj == 0 && direction == 0) // #21
                                {
                                    loc = value.LabelPos.Top;
                                    value.Touch = ShowValue(g, value.IsOnTop, value.ValuePos.Y, loc + value.LabelPos.Height / 2,
                                    TheChart.Chart, value.sValue, value.IndColor, value.TextColor, value.LabelPos.X, ForTradeBeads);
                                    lastshown[0] = value.sValue;
                                    lastshown[1] = value.sValue;
                                    lastbottomtop[0] = valuebot;
                                    lastbottomtop[1] = valuetop;
                                }
                                else if (adj != 0 && direction == 0 && (valuetop > lastbottomtop[0] || value.sValue == lastshown[direction])) // #22
                                {
                                    if (value.sValue == lastshown[direction])
                                        loc = lastbottomtop[direction] - (valuebot - valuetop);
                                    else
                                        loc = value.LabelPos.Top;
                                    value.Touch = ShowValue(g, value.IsOnTop, value.ValuePos.Y, loc + value.LabelPos.Height / 2,
                                        TheChart.Chart, value.sValue, value.IndColor, value.TextColor, value.LabelPos.X, ForTradeBeads);
                                    lastbottomtop[direction] = valuebot;
                                }
                                else if (adj != 0 && direction == 1 && (valuebot < lastbottomtop[1] || value.sValue == lastshown[direction])) // #23
                                {
                                    if (value.sValue == lastshown[direction])
                                        loc = lastbottomtop[direction];
                                    else
                                        loc = value.LabelPos.Top;
                                    value.Touch = ShowValue(g, value.IsOnTop, value.ValuePos.Y, loc + value.LabelPos.Height / 2,
                                        TheChart.Chart, value.sValue, value.IndColor, value.TextColor, value.LabelPos.X, ForTradeBeads);
                                    lastbottomtop[direction] = valuetop;
                                }
                                else if (adj != 0 && direction == 0) // #24
                                {
                                    loc = lastbottomtop[direction];
                                    value.Touch = ShowValue(g, value.IsOnTop, value.ValuePos.Y, loc + value.LabelPos.Height / 2,
                                        TheChart.Chart, value.sValue, value.IndColor, value.TextColor, value.LabelPos.X, ForTradeBeads);
                                    lastbottomtop[direction] = loc + valuebot - valuetop;
                                }
                                else if (adj != 0 && direction == 1) // #25
                                {
                                    loc = lastbottomtop[direction] - (valuebot - valuetop);
                                    value.Touch = ShowValue(g, value.IsOnTop, value.ValuePos.Y, loc + value.LabelPos.Height / 2,
                                        TheChart.Chart, value.sValue, value.IndColor, value.TextColor, value.LabelPos.X, ForTradeBeads);
                                    lastbottomtop[direction] = loc;
                                }

                                // Remembered per direction so a repeated text can stack onto the
                                // label before it.
                                lastshown[direction] = value.sValue;

                            } // not when it's off
                        }
                    }
                    ++adj;
                }

            }
        } // ShowValues

        public void RemoveLegends()
        {
            // Clears every indicator's legend rectangle.
            foreach (ChartIndicator ci in Indicators)
                ci.LegendRect = Rectangle.Empty;
        }

        public void DrawVolume()
        {
            // Draws only a volume legend, and only when volume is the panel's sole indicator.
            DrawLegends(true, false);
        }

        public void ResetNewsBulbs()
        {
            // The next DrawLegends builds the images again in the current text color.
            if (_newsBulbs != null)
                _newsBulbs.Dispose();
            _newsBulbs = null;
        }

        public void Dispose()
        {
            // Releases only the news bulb images; the chart and overlay are not disposed here.
            if (_newsBulbs != null)
                _newsBulbs.Dispose();
            _newsBulbs = null;
        }

        // Draws the halt, borrow and news icons, the symbol and the legends of the indicators along the top of the chart
        public void DrawLegends(bool VolumeOnly = false, bool NewsOnly = false)
        {
            if (ChartNumber == 0)
            {
                // Images are created once and reused until ResetNewsBulbs or Dispose.
                if (_newsBulbs == null)
                    _newsBulbs = MTUtil.GetLightBulbs(Parent.ChartColors.Text);
            }
            // Legends are drawn straight onto the chart's Graphics3D; the brush color is saved and
            // restored in the finally block.
            Graphics3D g = TheChart.Graphics3D;
            Color oldcolor = g.Brush.Color;
            try
            {
                try
                {
                    Rectangle r = TheChart.Chart.AdjustedChartRect;
                    int x = r.Left + 2;
                    int y = 1;
                    // Recomputed from scratch on each call as icons and legends are placed.
                    maxLegendY = 0;
                    maxLegendX = 0;
                    // Legends use the axis label font; textHeight is one line and the row step
                    // when legends wrap.
                    g.Font = TheChart.Axes.Left.Visible ? TheChart.Axes.Left.Labels.Font : TheChart.Axes.Right.Labels.Font;
                    g.Font.Bold = false;
                    int textHeight = Convert.ToInt32(g.TextHeight("A"));
                    FontFamily family = g.Font.DrawingFont.FontFamily;
                    float lineSpacing = family.GetLineSpacing(g.Font.DrawingFont.Style);
                    float ascent = family.GetCellAscent(g.Font.DrawingFont.Style);
                    // Pixel depth of the part of a line below the ascent, used to set alert icons
                    // on the text baseline.
                    float descent = g.Font.DrawingFont.GetHeight(g.GDIplusCanvas) * (lineSpacing - ascent) / lineSpacing;
                    int newsAge = -1;
                    if (ChartNumber == 0)
                    {
                        HaltRect = Rectangle.Empty;
                        // The halt icon has priority; the short-sale icon is shown only when the
                        // symbol is not halted.
                        if (Parent.ChartData != null && Parent.ChartData.Symbol.HaltedFlag != 0)
                        {
                            Bitmap stop = Properties.Resources.redstop;
                            g.Draw(new Rectangle(x, 2, 16, 16), stop, true);
                            HaltRect = new Rectangle(x, 2, stop.Width, stop.Height);
                            x += stop.Width + 3;
                        }
                        else if (Parent.ChartData != null && Parent.ChartData.Symbol.SSRI)
                        {
                            Bitmap ssri = Properties.Resources.SSRI;
                            g.Draw(new Rectangle(x, 2, 16, 16), ssri, true);
                            HaltRect = new Rectangle(x, 2, ssri.Width, ssri.Height);
                            x += ssri.Width + 3;
                        }
                        else
                            HaltRect = Rectangle.Empty;

                        BorrowRect = Rectangle.Empty;
                        // The borrow picture comes from the window and is drawn at its natural
                        // size.
                        Image borrowPic = Parent.Borrow?.Pic;
                        if (borrowPic != null)
                        {
                            g.Draw(x, 1, borrowPic);
                            BorrowRect = new Rectangle(x, 1, borrowPic.Width, borrowPic.Height);
                            maxLegendX = BorrowRect.Right + 1;
                            maxLegendY = BorrowRect.Bottom;
                            x += borrowPic.Width;
                        }

                        // GetNewsAgeGroup's result selects which bulb image to draw; -1 means no
                        // news and no icon.
                        DateTime? lastNews = null;
                        if (SETTINGS_ShowNewsBulbs)
                            lastNews = MTSettings.CurrentApp.SNEWS.GetLastNewsDateForSymbol(Parent.Symbol.Symbol);
                        if (lastNews.HasValue)
                        {
                            newsAge = MTUtil.GetNewsAgeGroup(lastNews.Value);
                        }
                        if (newsAge >= 0)
                        {
                            g.Draw(x, 2, _newsBulbs.Images[newsAge]);
                            NewsRect = new Rectangle(x, 2, _newsBulbs.Images[newsAge].Width, _newsBulbs.Images[newsAge].Height);
                            x += _newsBulbs.Images[newsAge].Width + 3;
                            maxLegendX = NewsRect.Right + 1;
                            maxLegendY = NewsRect.Bottom;
                        }
                        else
                            NewsRect = Rectangle.Empty;
                    }

                    // Symbol and frequency in a larger bold font
                    if (MTSettings.CHART_ShowSymbolInLegends && ChartNumber == 0)
                    {
                        // Symbol and frequency are drawn 1.5 times larger in bold on a
                        // half-transparent box, with integer scaling so size 8 becomes 12. The
                        // font and smoothing are restored afterwards.
                        string symbolText = Parent.Symbol?.ToString() + " " + Parent.ChartFreq.ToString();
                        int fontSize = g.Font.Size;
                        g.GDIplusCanvas.SmoothingMode = SmoothingMode.HighQuality;
                        g.Font.Size = fontSize * 3 / 2;
                        g.Font.Color = Parent.ChartColors.Text;
                        g.Font.Bold = true;
                        g.Brush.Color = Parent.ChartColors.Back1;
                        g.Brush.Transparency = 50;
                        g.Pen.Color = g.Brush.Color;
                        g.Pen.Transparency = 50;
                        g.Pen.Width = 2;
                        int len = CalcStringPixelLength(symbolText);
                        g.Rectangle(x, y, x + len + 4, y + textHeight);
                        g.Brush.Transparency = 0;
                        g.Pen.Transparency = 0;
                        g.TextOut(x, y, symbolText);
                        x = x + len + 4;
                        g.Font.Bold = false;
                        g.Font.Size = fontSize;
                        g.GDIplusCanvas.SmoothingMode = SmoothingMode.None;
                    }
                    // NewsOnly stops after the icons and symbol text.
                    if (NewsOnly)
                        return;

                    foreach (ChartIndicator ci in Indicators)
                    {
                        string legend = null;
                        try
                        {
                            // Turned-off indicators are shown struck through.
                            bool off = ci.Indicator.ParamValues[100001].BooleanValue || ci.Indicator.ParamValues[100006].BooleanValue;
                            g.Font.Strikeout = off;
                            // In VolumeOnly mode, legends are drawn only for a volume indicator
                            // that is the only indicator.
                            if (VolumeOnly && !(ci.Indicator is Ind_Volume))
                                continue;
                            if (VolumeOnly && Indicators.Count > 1)
                                continue;
                            if (ci.IsCreatedByPaintbar)
                                continue;
                            ci.LegendRect = Rectangle.Empty;
                            // Panels shorter than two and a half text lines show no legends, and
                            // their legend rectangles stay empty.
                            if (r.Height < textHeight * 2.5)
                                continue;
                            legend = ci.ShortNameWithParams;
                            // The volume-only legend drops its first five characters and its last
                            // one: a 12-character legend keeps characters 5 to 10.
                            if (VolumeOnly && legend.Length > 6)
                                legend = legend.Substring(5, legend.Length - 6);
                            int len = CalcStringPixelLength(legend);
                            // A legend that would pass the right edge wraps to a new row.
                            if (x + len > r.Right)
                            {
                                // Wrap to the next legend line
                                x = r.Left + 3;
                                y += textHeight;
                            }
                            int startx = x;
                            g.Brush.Color = Parent.ChartColors.Back1;
                            // Volume legends get a nearly opaque box, others a half-transparent
                            // one; the "^^" form reserves 12 extra pixels for line samples.
                            g.Brush.Transparency = ci.Indicator is Ind_Volume ? 10 : 50;
                            g.Pen.Color = g.Brush.Color;
                            g.Pen.Transparency = 50;
                            g.Pen.Width = 2;
                            if (legend.Length >= 2 && legend.Substring(0, 2) == "^^")
                                g.Rectangle(x, y, x + len + 12 + 4, y + textHeight);
                            else
                                g.Rectangle(x, y, x + len + 4, y + textHeight);
                            g.Brush.Transparency = 0;
                            g.Pen.Transparency = 0;

                            // Paintbars get an error mark after compile or run errors and a
                            // leading "!" or "¡" when alerts are set, "!" meaning one has fired.
                            // Unauthorized indicators get the error mark.
                            if (ci.Indicator is Ind_Paintbar)
                            {
                                if (!string.IsNullOrEmpty(ci.HasCompileErrors) || ci.HasExecutionErrors)
                                    legend += "\u2715";
                                if (ci.HasActivePBAlerts)
                                {
                                    if (ci.HasATriggeredPBAlert)
                                        legend = "!" + legend;
                                    else
                                        legend = "\u00A1" + legend;
                                }
                            }
                            else if (!ci.IsAuthorized)
                                legend += "\u2715";

                            // A leading "^^" draws the indicator's line samples in a 10-pixel
                            // cell, then the rest in plain text color.
                            if (legend.Length >= 2 && legend.Substring(0, 2) == "^^")
                            {
                                // Legend starts with the indicator's line samples
                                legend = legend.Remove(0, 2);
                                ci.Indicator.DrawLegendLines(g, new Rectangle(x, y, 10, textHeight));
                                x += 12;
                                g.Font.Color = Parent.ChartColors.Text;
                                g.TextOut(x, y, legend);
                                x = x + Convert.ToInt32(Math.Round(g.TextWidth(legend))) + 4;
                            }
                            else
                            {
                                // "^n" switches the text color to the indicator's n-th color, error marks are drawn in the error color
                                Color textColor = Parent.ChartColors.Text;
                                StringBuilder part = new StringBuilder();
                                bool afterCaret = false;
                                // A trailing caret makes the loop flush the last text run.
                                legend += "^";
                                bool seenText = false;
                                for (int n = 0; n < legend.Length; n++)
                                {
                                    char ch = legend[n];
                                    // Error marks flush the pending text in the current color and
                                    // are drawn in the error color.
                                    if (ch == '\u26D2' || ch == '\u2715')
                                    {
                                        string text = part.ToString();
                                        string mark = ch.ToString();
                                        part.Clear();
                                        g.Font.Color = textColor;
                                        g.TextOut(x, y, text);
                                        x += Convert.ToInt32(Math.Round(text.Measure(g.Font.DrawingFont).Width)) - 2;
                                        g.Font.Color = Parent.ChartColors.ErrorColor;
                                        g.TextOut(x, y, mark);
                                        x += Convert.ToInt32(Math.Round(mark.Measure(g.Font.DrawingFont).Width)) - 2;
                                    }
                                    else if ((ch == '!' || ch == '\u00A1') && !seenText)
                                    {
                                        Image alert = MTUtil.GetAlertIndicator(ch == '!', 0);
                                        float alertSize = textHeight - descent;
                                        if (alertSize > alert.Height + 3)
                                        {
                                            alert = alert.Resize(Convert.ToInt32(alertSize), Convert.ToInt32(alertSize));
                                        }
                                        g.Draw(x, Math.Max(y, y + textHeight - Convert.ToInt32(descent + alert.Height)), alert);
                                        x += alert.Width;
                                    }
                                    else if (ch == '^')
                                    {
                                        string text = part.ToString();
                                        part.Clear();
                                        g.Font.Color = textColor;
                                        g.TextOut(x, y, text);
                                        x += Convert.ToInt32(Math.Round(text.Measure(g.Font.DrawingFont).Width)) - 2;
                                        afterCaret = true;
                                    }
                                    else if ((ch >= '0' && ch <= '9') && afterCaret)
                                    {
                                        seenText = true;
                                        afterCaret = false;
                                        if (ch == '0')
                                            textColor = Parent.ChartColors.Text;
                                        else
                                            textColor = ci.ParamValues[100200 + ch - '1']?.ColorValue.GetColor(Parent.ColorSetID) ?? textColor;
                                        if (textColor.A == 0)
                                            textColor = Parent.ChartColors.Text;
                                    }
                                    else
                                    {
                                        seenText = true;
                                        part.Append(ch);
                                    }
                                }
                                x += 4;
                            }
                            // The hit rectangle spans from the legend's start to the final x, and
                            // the legend extents grow to include it.
                            ci.LegendRect = new Rectangle(startx, y, x - 2 - startx + 1, textHeight);
                            maxLegendY = Math.Max(maxLegendY, ci.LegendRect.Bottom);
                            maxLegendX = Math.Max(maxLegendX, ci.LegendRect.Right);
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                                string.Format("DrawLegends {0} sLegend={1}, ColorSetID={2}, WinID={3}, WindowText={4}", ci.Indicator?.ID, legend, Parent.ColorSetID, Parent.WinID, Parent.SafeText));
                            MTError.AddError(e);
                            return;
                        }
                    }
                    // Restores font color, strikeout and the bottom axis font for later chart
                    // drawing.
                    g.Font.Color = Parent.ChartColors.Text;
                    g.Font.Strikeout = false;
                    g.Font = TheChart.Axes.Bottom.Labels.Font;
                }
                catch (Exception ex)
                {
                    // Frequent GDI errors get reported more loudly
                    MTErrorObj.Actions action = MTErrorObj.Actions.Log;
                    // GDI+ failures are recorded in the shared queue under its lock before being
                    // logged.
                    if (ex is System.Runtime.InteropServices.ExternalException)
                    {
                        lock (_gdiErrorQueue)
                        {
                            _gdiErrorQueue.Add(60);
                            if (_gdiErrorQueue.GetBandwidth() > 5)
                                action |= MTErrorObj.Actions.Log;
                        }
                    }
                    MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, action, null, null, ex, "General exception in DrawLegends");
                    MTError.AddError(e);
                    return;
                }
            }
            finally
            {
                // Runs on every exit, including the early returns.
                g.Brush.Color = oldcolor;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing branch does nothing; the method only records that it ran.
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                disposedValue = true;
            }
        }

    }
}
