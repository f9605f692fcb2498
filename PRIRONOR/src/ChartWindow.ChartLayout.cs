/*
 * Part of the chart window that keeps one splitter panel per chart in the chart list, sizes those
 * panels and shows only the ones with an indicator to draw. It also builds the main price series
 * (bid, ask, candle and tick lines), records the visible x-range before a refresh, recalculates
 * the pace indicator and derives the chart frequency from the current candle size. ArrangeCharts
 * raises InArrangeCharts while it rebuilds the panels and calls ShowHideChartPanels once layout
 * resumes. SaveXAxisSettings and RecalcPace both run under ChartWindowLock, so they never overlap
 * each other on the same window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Steema.TeeChart;
using Steema.TeeChart.Styles;
using C1.Win.C1SplitContainer;

using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

using RegWin;


using Series = Steema.TeeChart.Styles.Series;


namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        public double XClipPointMain
        {
            get { return _xclippointmain; }
            set { _xclippointmain = value; }
        }

        /// <summary>
        /// Clip point for the non-main data. A first non-zero value is accepted only while
        /// CanSetXClipPointOther is true, and resetting to zero clears that flag again.
        /// </summary>
        public double XClipPointOther
        {
            get { return _xclippointother; }
            set
            {
                // Special case! Grabbing historical data | intraday data - can be set once to earliest Timestamp
                // if intraday interval consume (enhanced server) then don't worry
                if(value != 0 && _xclippointother == 0 && !CanSetXClipPointOther)
                    return;
                _xclippointother = value;
                if(value == 0) CanSetXClipPointOther = false;
            }
        }

        /// <summary>
        /// Makes the splitter panels match the chart numbers from the first to the last entry of
        /// Charts.ChartList, with each panel's Tag holding its chart number. Panels outside that
        /// range are removed, and missing panels are added at either end.
        /// </summary>
        private void ArrangeCharts()
        {
            InArrangeCharts = true;


            // Tags are later cast to int, so MainPanel needs a numeric tag. Zero also makes it
            // stand for chart 0 if it has to be re-added below.
            MainPanel.Tag = 0;
            MainContainer.SuspendLayout();
            int Save_Low = Charts.ChartList[0].ChartNumber;
            int Save_High = Charts.ChartList[Charts.Count - 1].ChartNumber;
            int numPan = MainContainer.Panels.Count;
            // Walking backwards keeps RemoveAt from shifting panels that have not been checked
            // yet.
            for (int i = MainContainer.Panels.Count - 1; i >= 0; i--)
            {
                if ((int) MainContainer.Panels[i].Tag < Save_Low ||
                    (int) MainContainer.Panels[i].Tag > Save_High)
                    MainContainer.Panels.RemoveAt(i);
            }

            // If every panel was removed, the main panel is put back so the first and last tags
            // below can still be read.
            if (MainContainer.Panels.Count == 0)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("ERROR: Arrange Charts Panels Count is ZERO! Old numpan={0}, ChartsFrom={1}, ChartsTo={2}",numPan, Save_Low, Save_High));
                MainContainer.Panels.Add(MainPanel);
            }
            int Save_1stPan = (int) MainContainer.Panels[0].Tag;
            int Save_LastPan = (int) MainContainer.Panels[MainContainer.Panels.Count - 1].Tag;

            // Example: charts 0..3 and remaining panels tagged 1..2. This loop inserts panel 0 at
            // the front, and the next loop appends panel 3. Counting down while inserting at index
            // 0 keeps the panels in ascending order when more than one is added.
            for (int i = Save_1stPan - 1; i >= Save_Low; i--)
            {
                C1SplitterPanel Pan = new C1SplitterPanel();
                Pan.SizeChanged += pan_SizeChanged;

                Pan.AutoScroll = false;
                Pan.AutoSize = true;
                Pan.MinHeight = 5;
                Pan.Tag = i;
                MainContainer.Panels.Insert(0, Pan);
                Charts[i].TheChart.Parent = Pan;
                Charts[i].TheChart.Dock = DockStyle.Fill;
                Charts[i].Overlay.Visible = true;
            }
            for (int i = Save_LastPan + 1; i <= Save_High; i++)
            {
                C1SplitterPanel Pan = new C1SplitterPanel();
                Pan.SizeChanged += pan_SizeChanged;

                Pan.AutoScroll = false;
                Pan.AutoSize = true;
                Pan.MinHeight = 5;
                Pan.Tag = i;
                MainContainer.Panels.Add(Pan);
                Charts[i].TheChart.Parent = Pan;
                Charts[i].TheChart.Dock = DockStyle.Fill;
                Charts[i].Overlay.Visible = true;
            }

            // Size ratios are copied in panel order, so panel j gets the ratio of chart
            // LowChartNum + j. The loop stops at the first null chart.
            int j = 0;
            for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
            {
                ChartInfo C = Charts[i];
                if (C == null) break;

                MainContainer.Panels[j++].SizeRatio = C.SizeRatio;
            }

            MainContainer.ResumeLayout();

            // The flag is cleared before visibility is updated, so handlers reached from
            // ShowHideChartPanels see the arrangement as finished.
            InArrangeCharts = false;
            ShowHideChartPanels();
        }

        /// <summary>
        /// Chart 0 is never touched here. Every other chart's panel and overlay are shown only if
        /// at least one of its indicators has both parameter 100001 and parameter 100006 false. A
        /// chart with no indicators is hidden, and the loop ends at the first null chart.
        /// </summary>
        protected void ShowHideChartPanels()
        {
            for (int i = Charts.LowChartNum; i < Charts.HighChartNum; i++)
            {
                ChartInfo ci = Charts[i];
                if (ci == null) return;
                
                if (ci.ChartNumber == 0) continue;

                bool NewVis = false;
                foreach (ChartIndicator CI in ci.Indicators)
                {
                    if (!CI.ParamValues[100001].BooleanValue &&
                        !CI.ParamValues[100006].BooleanValue)
                    {
                        NewVis = true;
                        break;
                    }
                }

                ci.TheChart.Parent.Visible = NewVis;
                ci.Overlay.Visible = NewVis;
            }
        }

        /// <summary>
        /// Creates the bid and ask lines on the main chart's top axis. They use the left vertical
        /// axis when it is visible and the right one otherwise, so they share a scale with the
        /// candle and tick series built in AddMainSeries.
        /// </summary>
        protected virtual void AddBidAsk()
        {
            MainBid = new FastLine();
            mainChart.Series.Add(MainBid);
            // Zero values are not drawn, and TreatNulls set to DontPaint leaves gaps where points
            // are null instead of joining across them.
            MainBid.ShowZeros = false;
            MainBid.Color = ChartColors.Bid;
            MainBid.ColorEach = false;
            MainBid.HorizAxis = HorizontalAxis.Top;
            MainBid.LinePen.Color = MainBid.Color;
            MainBid.Marks.Visible = false;
            MainBid.ShowInLegend = false;
            MainBid.Title = "MainBid";
            MainBid.TreatNulls = TreatNullsStyle.DontPaint;
            if (mainChart.Axes.Left.Visible)
                MainBid.VertAxis = VerticalAxis.Left;
            else
                MainBid.VertAxis = VerticalAxis.Right;
            MainBid.Visible = true;

            MainAsk = new FastLine();
            mainChart.Series.Add(MainAsk);
            MainAsk.ShowZeros = false;
            MainAsk.Color = ChartColors.Ask;
            MainAsk.ColorEach = false;
            MainAsk.HorizAxis = HorizontalAxis.Top;
            MainAsk.LinePen.Color = MainAsk.Color;
            MainAsk.Marks.Visible = false;
            MainAsk.ShowInLegend = false;
            MainAsk.Title = "MainBid";
            MainAsk.TreatNulls = TreatNullsStyle.DontPaint;
            if (mainChart.Axes.Left.Visible)
                MainAsk.VertAxis = VerticalAxis.Left;
            else
                MainAsk.VertAxis = VerticalAxis.Right;
            MainAsk.Visible = true;
        }

        /// <summary>
        /// Adds the candle and tick series to the main chart, both hidden at first. Other code
        /// decides which one to show, while the axis choices here match the bid and ask lines.
        /// </summary>
        private void AddMainSeries()
        {
            // Chart created programmatically
            //
            // You can also create charts at run-time:
            // See http://www.steema.com/support/tchart.NET/csharp/examples/howtocreatechart
            //

            MainCandle = new Candle();
            mainChart.Series.Add(MainCandle);
            MainCandle.Inverted = IsInverted;
            MainCandle.Brush.Color = System.Drawing.Color.FromArgb(0, 128, 0);
            MainCandle.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.CandleWidth = 3;
            MainCandle.MaxCandleWidth = 3;
            // Close values and dates reuse the series' own Y and X lists, so data added as X/Y
            // fills the candle's date and close fields.
            MainCandle.CloseValues = MainCandle.YValues;
            MainCandle.Color = ChartColors.CandleOutline;
            MainCandle.ColorEach = false;
            MainCandle.DateValues = MainCandle.XValues;
            MainCandle.HighLowPen.Color = ChartColors.CandleOutline;
            MainCandle.HorizAxis = HorizontalAxis.Top;
            MainCandle.LinePen.Color = ChartColors.CandleOutline;
            MainCandle.Marks.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.Font.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.Font.Shadow.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.ImageBevel.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.Shadow.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.Symbol.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.Symbol.ImageBevel.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Marks.Symbol.Shadow.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Pointer.Brush.Gradient.ExtendedColorPositions = null;
            MainCandle.Pointer.Draw3D = false;
            MainCandle.Pointer.Pen.Color = System.Drawing.Color.FromArgb(255, 255, 255);
            MainCandle.ShowInLegend = false;
            MainCandle.Title = "MainCandle";
            MainCandle.UpCloseColor = System.Drawing.Color.FromArgb(0, 192, 0);
            if (mainChart.Axes.Left.Visible)
                MainCandle.VertAxis = VerticalAxis.Left;
            else
                MainCandle.VertAxis = VerticalAxis.Right;
            MainCandle.Visible = false;
            MainCandle.XValues.DataMember = "Date";
            // X values are dates kept in ascending order. The data members name the Date and Close
            // fields when the series is bound to a source.
            MainCandle.XValues.DateTime = true;
            MainCandle.XValues.Order = ValueListOrder.Ascending;
            MainCandle.YValues.DataMember = "Close";
            //
            MainTick = new FastLine();
            mainChart.Series.Add(MainTick);
            // Whether each tick point gets its own colour follows LineColorCode at the time this
            // series is created.
            MainTick.ColorEach = LineColorCode;
            MainTick.ShowZeros = false;
            MainTick.HorizAxis = HorizontalAxis.Top;
            MainTick.LinePen.Color = System.Drawing.Color.FromArgb(255, 255, 255);
            MainTick.Marks.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.Font.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.Font.Shadow.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.ImageBevel.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.Shadow.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.Shadow.Visible = false;
            MainTick.Marks.Symbol.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.Symbol.ImageBevel.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.Marks.Symbol.Shadow.Brush.Gradient.ExtendedColorPositions = null;
            MainTick.ShowInLegend = false;
            MainTick.Title = "MainTick";
            MainTick.TreatNulls = TreatNullsStyle.DontPaint;
            if (mainChart.Axes.Left.Visible)
                MainTick.VertAxis = VerticalAxis.Left;
            else
                MainTick.VertAxis = VerticalAxis.Right;
            MainTick.Visible = false;
            MainTick.XValues.DataMember = "X";
            MainTick.XValues.Order = ValueListOrder.Ascending;
            MainTick.YValues.DataMember = "Y";
        }

        /// <summary>
        /// Takes a snapshot of the visible x-range, the scroll state and the period, so the view
        /// can be restored after a refresh. With no chart data, SaveChartXMin is set to -999.0 as a
        /// marker and the other saved fields are left unchanged.
        /// </summary>
        protected void SaveXAxisSettings()
        {
            lock (ChartWindowLock)
            {
                if (ChartData == null || Charts == null || ChartData.ChartCandles == null)
                {
                    SaveChartXMin = -999.0;
                    return;
                }

                ChartPeriod.Copy(SaveChartPeriod);

                SaveIsTimeBased = ChartData.ChartIsTimeBased;
                SaveFlushRight = MainScrollBar.IsFlushRight;
                SaveFlushLeft = MainScrollBar.IsFlushLeft;
                SaveChartXMin = Charts.ChartXMin;
                SaveChartXMax = Charts.ChartXMax;
                SaveChartXFrom = Charts.ChartXFrom;
                SaveChartXTo = Charts.ChartXTo;

                // Save the CANDLES displayed on the screen (use these as the priority bars in StreamChartDataToClient after a refresh)
                if (ChartData.ChartIsTimeBased)
                {
                    // For time-based charts X is in time units, so the span is scaled by 10000 and
                    // divided by CandleSize. Example: a span of 30 with CandleSize 10000 gives 30
                    // bars. Otherwise X is already a bar index.
                    SaveNumBars = (Charts.ChartXMax - Charts.ChartXMin) * 10000.0 / ChartData.CandleSize;
                }
                else
                {
                    SaveNumBars = Charts.ChartXMax - Charts.ChartXMin;
                }

                if (Historical && ChartData != null && ChartData.ChartCandles != null &&
                    ChartData.ChartCandles.Count > 0)
                {
                    // Rounded axis ends are clamped to valid candle indexes before their
                    // timestamps are read. Example: with 100 candles, XMin -3.4 maps to candle 0
                    // and XMax 120.6 maps to candle 99.
                    int nBar = Convert.ToInt32(Math.Min(ChartData.ChartCandles.Count - 1, Math.Max(0.0, Math.Round(Charts.ChartXMin))));
                    if (nBar <= ChartData.ChartCandles.Count - 1) 
                        SaveFromTimestamp = ChartData.ChartCandles[nBar].Timestamp;

                    nBar = Convert.ToInt32(Math.Min(ChartData.ChartCandles.Count - 1, Math.Max(0.0, Math.Round(Charts.ChartXMax))));
                    if (nBar <= ChartData.ChartCandles.Count - 1)
                        SaveToTimestamp = ChartData.ChartCandles[nBar].Timestamp;
                }
                else
                {
                    // Outside historical mode, or with no candles, the saved range is open: from 0
                    // to long.MaxValue.
                    SaveFromTimestamp = 0;
                    SaveToTimestamp = long.MaxValue;
                }
            }
        }

        /// <summary>
        /// Recomputes the pace series from the current candles. It only does so on intraday charts
        /// that have a pace indicator; otherwise nothing changes, including PaceValue.
        /// </summary>
        private void RecalcPace(bool FullRecalc)
        {
            lock (ChartWindowLock)
            {
                if (PaceIndicator == null) return;

                if (!Intraday) return;
                PaceIndicator.PassedOffsets = ChartData.Offsets;
                // The step is CandleSize / 10000 for time-based charts, using integer division on
                // a long (600000 gives 60), and 1 bar otherwise.
                PaceIndicator.Recalculate(
                    ChartData.ChartCandles, 
                    ChartData.ChartIsTimeBased
                        ? ChartData.CandleSize / 10000L
                        : 1L, 
                    PaceSeries, 
                    FullRecalc);
                // The value to display is taken from the first entry of the indicator's
                // ValueToShow.
                PaceValue = PaceIndicator.ValueToShow[0];
            }
        }

        /// <summary>
        /// Builds the new frequency on a copy and assigns it at the end, so ChartFreq is replaced
        /// in a single step. Bar types, and any type not listed, keep the current frequency
        /// unchanged.
        /// </summary>
        private void SetChartFreqFromCandleSize()
        {
            ChartFrequency ChartFreqTemp = ChartFreq.Copy();

            if((ChartType==MTChartType.Bar1Min) || (ChartType==MTChartType.BarXMin) || 
                (ChartType==MTChartType.BarXMinXBars)||(ChartType==MTChartType.BarManX) || (ChartType==MTChartType.BarEQX))
            {}
            else if((ChartType==MTChartType.Auto1Min)||(ChartType==MTChartType.AutoXMin))
            {
                // Auto types take the raw candle size directly, whether or not the chart is
                // intraday.
                ChartFreqTemp.Value = (double)ChartData.CandleSize;
                
            }
            else if((ChartType==MTChartType.AutoXMinXBars)||(ChartType==MTChartType.AutoManX))
            {
                // For the remaining types, intraday charts derive the value from CandleSize, while
                // other charts copy the historical candle size as a whole.
                if(Intraday) ChartFreqTemp.Value = (double)ChartData.CandleSize;
                else ChartFreqTemp = ChartData.HistCandleSize.Copy();
            }
            else if((ChartType==MTChartType.TickXTicks1)||(ChartType==MTChartType.TickXTicks2))
            {            
                // Tick and range charts both convert the stored long through FromLongToRangeSize.
                if(Intraday) ChartFreqTemp.Value = ChartDataObject.FromLongToRangeSize(ChartData.CandleSize);
                else ChartFreqTemp = ChartData.HistCandleSize.Copy();
            }
            else if((ChartType==MTChartType.RangeXPips1)||(ChartType==MTChartType.RangeXPips2))
            {            
                if(Intraday) ChartFreqTemp.Value = ChartDataObject.FromLongToRangeSize(ChartData.CandleSize);
                else ChartFreqTemp = ChartData.HistCandleSize.Copy();
            }
            else if(ChartType==MTChartType.SecXSecBars)
            {            
                // Seconds and minutes charts divide by 1e6. Example: CandleSize 5000000 gives 5.
                if(Intraday) ChartFreqTemp.Value = ((double)ChartData.CandleSize)/1e6;
                else ChartFreqTemp = ChartData.HistCandleSize.Copy();       
            }
            else if(ChartType==MTChartType.MinXMinBars)
            {            
                if(Intraday) ChartFreqTemp.Value = ((double)ChartData.CandleSize)/1e6;
                else ChartFreqTemp = ChartData.HistCandleSize.Copy();         
            }
            ChartFreq = ChartFreqTemp;

        }

    }
}
