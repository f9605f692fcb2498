/*
 * Builds and styles the TeeChart panes of the chart window, and turns scroll bar moves into chart
 * periods. MakeNewTChart creates an MTChart with fixed axis ranges, hooks its draw, mouse and key
 * handlers, puts it at the front of Controls and then calls SetupTChart. SetupTChart can be run
 * again on an existing chart to apply the current ChartColors and MTSettings: Y axis side, panel
 * margins, gradient, series colors, grid and fonts. Chart number 0 also gets its main series,
 * bottom axis and bottom margin set up. ScrollBarChange stores the new visible X range, may
 * rewrite ChartPeriod through ChangeToCustom, and then queues a repaint of all charts.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Steema.TeeChart.Drawing;
using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1Themes;

using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

using Graphics3D = Steema.TeeChart.Drawing.Graphics3D;

namespace PRIRONOR
{
	public partial class ChartWindow 
	{
		#region Setup

		/// <summary>
		/// The chart's Tag must already hold a boxed int, because the cast below throws otherwise.
		/// The number is copied to chart.Chart.Tag so code that only sees the inner chart can tell
		/// which pane it is.
		/// </summary>
		public void SetupTChart(Steema.TeeChart.TChart chart)
		{
			ClearOverlays();
			MainContainer.SplitterColor = ChartColors.Text.Fade(ChartColors.Back, 0.5);
			MainContainer.SplitterMovingColor = MainContainer.SplitterColor;
			MainContainer.SplitterMovingOpacity = 0.7;
			MainContainer.SplitterWidth = 3;
			int ChartNumber = (int)chart.Tag;
			chart.Chart.Tag = ChartNumber;
			// The old side is read before the new one is applied. If the side has changed, both
			// margins are reset to 0 so a label width kept for the old side is not left on the
			// wrong edge.
			bool PriorYAxisOnLeft = chart.Axes.Left.Visible;
			chart.Axes.Left.Visible = MTSettings.CHART_YAxisOnLeft;
			chart.Axes.Right.Visible = !MTSettings.CHART_YAxisOnLeft;
			if (ChartNumber == 0)
			{
				if (PriorYAxisOnLeft != chart.Axes.Left.Visible)
				{
					chart.Panel.MarginLeft = 0;
					chart.Panel.MarginRight = 0;
					if (MTLogging.Level(100))System.Diagnostics.Trace.WriteLine(String.Format("Setting MarginRight 1 to {0}", chart.Panel.MarginRight));
					if (Charts != null) Charts.NewYAxisLabelWidth = 0;
				}
				// MainTick and MainCandle are bound to whichever vertical axis was just made
				// visible, so they scale against the axis that shows labels.
				MainTick.AutoRepaint = false;
				if (chart.Axes.Left.Visible) MainTick.VertAxis = Steema.TeeChart.Styles.VerticalAxis.Left; else MainTick.VertAxis = Steema.TeeChart.Styles.VerticalAxis.Right;
				if (chart.Axes.Left.Visible) MainCandle.VertAxis = Steema.TeeChart.Styles.VerticalAxis.Left; else MainCandle.VertAxis = Steema.TeeChart.Styles.VerticalAxis.Right;
			}
			else
			{
				if (PriorYAxisOnLeft != chart.Axes.Left.Visible)
				{
					chart.Panel.MarginLeft = 0;
					chart.Panel.MarginRight = 0;
					if (MTLogging.Level(100))System.Diagnostics.Trace.WriteLine(String.Format("Setting MarginRight 2 to {0}", chart.Panel.MarginRight));
				}
			}

            // Color.Empty in ChartColors.Watermark means no color was chosen, so one is computed
            // instead.
            WMColor = (ChartColors.Watermark == Color.Empty ? ChartColors.CalcWatermarkColor() : ChartColors.Watermark);
            BackBrightness = -1;
			chart.AutoRepaint = false;
			chart.Chart.Graphics3D.SmoothingMode = SmoothingMode.None;
			chart.Chart.Graphics3D.DisableRotation();
            chart.Chart.AutoRepaint = false;

			chart.Panel.Brush.Color = ChartColors.Back;
			MainPanel.BackColor = ChartColors.Back;
			MainContainer.BackColor = ChartColors.Back;

			// When GradientReverseOnInd is set, every pane other than chart 0 swaps its gradient's
			// start and end colors.
			if (ChartColors.GradientReverseOnInd && ChartNumber != 0)
			{
				chart.Panel.Brush.Gradient.EndColor = ChartColors.Back1;
				chart.Panel.Brush.Gradient.StartColor = ChartColors.Back2;
			}
			else
			{
                chart.Panel.Brush.Gradient.EndColor = ChartColors.Back2;
                chart.Panel.Brush.Gradient.StartColor = ChartColors.Back1;
            }
			chart.Panel.Brush.Gradient.Visible = ChartColors.Gradient;
            chart.Panel.Brush.Gradient.UseMiddle = false;
            chart.Panel.Brush.Gradient.GammaCorrection = false;

			chart.Graphics3D.BufferStyle = BufferStyle.OptimizedBuffer;
			chart.Axes.Left.Visible = MTSettings.CHART_YAxisOnLeft;
			chart.Axes.Right.Visible = !MTSettings.CHART_YAxisOnLeft;
			chart.Axes.Right.Labels.CustomSize = 210;
			chart.Axes.Right.Labels.Visible = false;

			Font F = Paintbox.Font(MTSettings.CHART_LabelFont, FontStyle.Bold);
			chart.Axes.Top.Labels.Font = new Steema.TeeChart.Drawing.ChartFont(chart.Chart, F);
            // Margins are only recomputed here when a previous label width is known or trade beads
            // are shown; otherwise they keep their current values. Math.Abs means the sign of
            // OldYAxisLabelWidth is ignored. For example, a width of -40 with beads shown and
            // TradeBeadsPadding 60 gives MarginRight = 60 + PAD_ON_THE_RIGHT + PAD_FOR_BEADS. A
            // left-side axis gets only the width, with no padding. A null Charts counts as width
            // 0.
            if ((Charts != null && Charts.OldYAxisLabelWidth != 0) || ShowTradeBeadsOnAxis)
            {
                if (chart.Axes.Left.Visible)
					chart.Panel.MarginLeft = Charts == null ? 0 : Math.Abs(Charts.OldYAxisLabelWidth);
                else
                {
					int OldYAxisLabelWidth = Charts == null? 0: Charts.OldYAxisLabelWidth;
					if (ShowTradeBeadsOnAxis)
						chart.Panel.MarginRight = Math.Max(Math.Abs(OldYAxisLabelWidth), TradeBeadsPadding) + chart.Chart.PAD_ON_THE_RIGHT + chart.Chart.PAD_FOR_BEADS;
					else
						chart.Panel.MarginRight = Math.Abs(OldYAxisLabelWidth) + chart.Chart.PAD_ON_THE_RIGHT + chart.Chart.PAD_FOR_BEADS;
					if (MTLogging.Level(100))System.Diagnostics.Trace.WriteLine(String.Format("Setting MarginRight 3 to {0} oldwidth = {1}", chart.Panel.MarginRight, OldYAxisLabelWidth));
				}
            }

			// Candle colors are set only for chart 0, and bid and ask only when those series
			// exist. The tick series colors are set on every call.
			if (ChartNumber == 0)
			{
				MainCandle.BackColor = ChartColors.Back;
                MainCandle.UpCloseColor = ChartColors.CandleUp;
                MainCandle.DownCloseColor = ChartColors.CandleDown;
                MainCandle.HighLowPen.Color = ChartColors.CandleOutline;
                MainCandle.Pen.Color = ChartColors.CandleOutline;
                MainCandle.Pointer.Pen.Color = ChartColors.CandleOutline;
            }
            if (MainBid != null)
            {
                MainBid.Color = ChartColors.Bid;
                MainBid.LinePen.Color = ChartColors.Bid;
            }
            if (MainAsk != null)
            {
                MainAsk.Color = ChartColors.Ask;
                MainAsk.LinePen.Color = ChartColors.Ask;
            }
            MainTick.Color = ChartColors.Last;
            MainTick.UpColor = ChartColors.CandleUp;
            MainTick.DownColor = ChartColors.CandleDown;
			MainTick.ColorEach = LineColorCode;

			// Styles the left, right and bottom axes in turn. Panes other than chart 0 stop at the
			// bottom axis (i == 2). The starting value of theAxis is replaced in every case.
			for (int i = 0; i < 3; i++)
			{
				if (ChartNumber != 0 && i == 2) break;

				Steema.TeeChart.Axis theAxis = mainChart.Axes.Left;
				switch (i)
				{
					case 0:
						theAxis = chart.Axes.Left;
						break;
					case 1:
						theAxis = chart.Axes.Right;
						break;
					case 2:
						theAxis = chart.Axes.Bottom;
						break;
				}

				theAxis.Grid.Color = ChartColors.Grid;
				theAxis.Grid.DrawingPen.Color = theAxis.Grid.Color;
				theAxis.Ticks.Color = ChartColors.Grid;
				theAxis.Labels.Font.Name = MTSettings.CHART_LabelFont.Name;
				theAxis.Labels.Font.SizeFloat = MTSettings.CHART_LabelFont.Size;
				theAxis.Labels.Font.Brush.Color = ChartColors.Text;
			}

			SizeIt.Font = MTSettings.CHART_LabelFont;
			TradeSizeIt.Font = new Font(SizeIt.Font.FontFamily, MTSettings.TRADE_CapsuleFontSize);
			if (ChartNumber == 0)
			{
				// The bottom margin holds one line of label text plus 3 pixels, or two lines when
				// the tick interval is shown. For example, a label height of 14 gives 17 or 31.
				// MaxDOWWidth is cleared so CalcVariousGraphicSizes can measure it again.
				mainChart.Panel.MarginBottom = ShouldShowTickInterval ? (SizeIt.Height * 2) + 3 : SizeIt.Height + 3;
				MaxDOWWidth = 0;
			}

			chart.Chart.Graphics3D.SmoothingMode = SmoothingMode.None;
			MainCandle.SolidAndHollow = ChartTypeHollow;
			// Hollow is only set when the solid-and-hollow style is off, so the two styles are
			// never on together.
			MainCandle.Hollow = !ChartTypeHollow && MTSettings.CHART_CandleHollow;
			MainCandle.ThickerWicks = MTSettings.CHART_CandleThickWicks;
			MainCandle.WicksSameColor = MTSettings.CHART_CandleSameColorWicks;
			MainCandle.TicksSameColor = MTSettings.CHART_CandleSameColorTicks;
			MainCandle.OHLCMaxWidth = MTSettings.CHART_OHLCMaxWidth;
			MainCandle.OHLCMinWidth = MTSettings.CHART_OHLCMinWidth;
			// ShowOutlineLimit is 0 for a narrow outline, 2 for a normal one and 100 when outlines
			// are turned off.
			if (MTSettings.CHART_CandleOutline)
			{
				if (MTSettings.CHART_CandleOutlineNarrow) MainCandle.ShowOutlineLimit = 0;
				else MainCandle.ShowOutlineLimit = 2;
			}
			else MainCandle.ShowOutlineLimit = 100;

		}

		/// <summary>
		/// Creates a Transparency control for the given chart number, painted by Overlay_Paint and
		/// tagged with that number. Moving it to child index 0 puts it in front of every other
		/// control in the window.
		/// </summary>
		public Transparency MakeNewOverlay(int ChartNumber)
		{
			Transparency Overlay = new Transparency();
			Overlay.Name = "Overlay" + ChartNumber.ToString();
			Overlay.Visible = true;
			Overlay.Paint += new PaintEventHandler(Overlay_Paint);
			Overlay.Tag = ChartNumber;
			Controls.Add(Overlay);
			Controls.SetChildIndex(Overlay, 0);
			return Overlay;
		}

		/// <summary>
		/// Creates a chart pane with handlers, fixed axes and a plain panel, adds it to Controls
		/// and styles it through SetupTChart. Panes other than number 0 use a different
		/// double-click handler.
		/// </summary>
		public Steema.TeeChart.TChart MakeNewTChart(int ChartNumber)
		{
			MTChart chart = new MTChart();
			chart.Name = String.Format("MTChart-{0}", ChartNumber);
			chart.BeforeDrawSeries += new Steema.TeeChart.PaintChartEventHandler(Chart_BeforeDrawSeries);
			chart.BeforeDraw += new Steema.TeeChart.PaintChartEventHandler(Chart_BeforeDraw);
			chart.AfterDraw += new Steema.TeeChart.PaintChartEventHandler(Chart_AfterDraw);
			chart.MouseLeave += new EventHandler(Chart_MouseLeave);
			chart.CustProcessCmdKey = new PRIRONOR.Shared.CustProcessCmdKeyHandler(CustProcessCmdKey);
			if (ChartNumber == 0) chart.MouseDoubleClick += MainChart_MouseDoubleClick;
			else chart.MouseDoubleClick += SeparateChart_MouseDoubleClick;
			chart.MouseClick += new MouseEventHandler(Chart_MouseClick);

			// Create the chart itself
			chart.Aspect.ColorPaletteIndex = 0;
			chart.Aspect.Orthogonal = false;
			chart.Aspect.View3D = false;
			chart.Zoom.Allow = false;

			// Every axis is set to non-automatic with fixed ranges (bottom 0 to 24, left and right
			// 287 to 771), so none of them rescales on its own from series data.
			chart.Axes.Bottom.Automatic = false;
			chart.Axes.Bottom.AutomaticMaximum = false;
			chart.Axes.Bottom.AutomaticMinimum = false;
			chart.Axes.Bottom.AxisPen.Color = Color.FromArgb(255, 255, 255);
			chart.Axes.Bottom.AxisPen.Visible = false;
			chart.Axes.Bottom.AxisPen.Width = 0;
			chart.Axes.Bottom.Grid.Style = MTSettings.CHART_GridLineStyle;
			chart.Axes.Bottom.Labels.Visible = false;
			chart.Axes.Bottom.Ticks.Visible = false;
			chart.Axes.Bottom.Title.Visible = false;
			chart.Axes.Bottom.Maximum = 24;
			chart.Axes.Bottom.Minimum = 0;
			chart.Axes.Bottom.MinorTickCount = 0;

			chart.Axes.Depth.Automatic = false;
			chart.Axes.Depth.AutomaticMaximum = false;
			chart.Axes.Depth.AutomaticMinimum = false;
			chart.Axes.Depth.Labels.Visible = false;
			chart.Axes.Depth.LabelsAsSeriesTitles = true;
			chart.Axes.Depth.Maximum = 0.5;
			chart.Axes.Depth.Minimum = -0.5;

			chart.Axes.DepthTop.Automatic = false;
			chart.Axes.DepthTop.AutomaticMaximum = false;
			chart.Axes.DepthTop.AutomaticMinimum = false;
			chart.Axes.DepthTop.Labels.Visible = false;
			chart.Axes.DepthTop.LabelsAsSeriesTitles = true;
			chart.Axes.DepthTop.Maximum = 0.5;
			chart.Axes.DepthTop.Minimum = -0.5;

			chart.Axes.Left.Automatic = false;
			chart.Axes.Left.AutomaticMaximum = false;
			chart.Axes.Left.AutomaticMinimum = false;
			chart.Axes.Left.Grid.Style = MTSettings.CHART_GridLineStyle;
			chart.Axes.Left.AxisPen.Color = Color.FromArgb(255, 255, 255);
			chart.Axes.Left.AxisPen.Visible = false;
			chart.Axes.Left.AxisPen.Width = 0;
			chart.Axes.Left.Maximum = 771;
			chart.Axes.Left.Minimum = 287;
			chart.Axes.Left.Title.Visible = false;
			chart.Axes.Left.Labels.Visible = false;
			chart.Axes.Left.Ticks.Visible = false;
			chart.Axes.Left.MinorTicks.Length = 0;
			chart.Axes.Left.MinorTickCount = 0;

			chart.Axes.Right.Automatic = false;
			chart.Axes.Right.AutomaticMaximum = false;
			chart.Axes.Right.AutomaticMinimum = false;
			chart.Axes.Right.Grid.Style = MTSettings.CHART_GridLineStyle;
			chart.Axes.Right.Maximum = 771;
			chart.Axes.Right.Minimum = 287;
			chart.Axes.Right.AxisPen.Visible = false;
			chart.Axes.Right.AxisPen.Width = 0;
			chart.Axes.Right.Labels.Visible = false;
			chart.Axes.Right.Ticks.Visible = false;
			chart.Axes.Right.MinorTicks.Length = 0;
			chart.Axes.Right.MinorTickCount = 0;

			chart.Axes.Top.Automatic = false;
			chart.Axes.Top.AutomaticMaximum = false;
			chart.Axes.Top.AutomaticMinimum = false;
			chart.Axes.Top.Visible = false;
			chart.BackColor = System.Drawing.Color.Transparent;
			chart.Dock = DockStyle.None;
			chart.Header.Visible = false;
			chart.Legend.Visible = false;
			chart.Location = new System.Drawing.Point(0, 156);
			chart.Page.ScaleLastPage = false;
			chart.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
			// These panel brush and gradient values are all overwritten by SetupTChart below.
			chart.Panel.Brush.Color = Color.FromArgb(0, 0, 255);
			chart.Panel.Brush.Gradient.EndColor = Color.SlateBlue;
			chart.Panel.Brush.Gradient.GammaCorrection = false;
			chart.Panel.Brush.Gradient.StartColor = Color.FromArgb(0, 0, 192);
			chart.Panel.Brush.Gradient.UseMiddle = false;
			chart.Panel.MarginBottom = 0;
			chart.Panel.MarginLeft = 0;
			chart.Panel.MarginRight = 0;
			if (MTLogging.Level(100))System.Diagnostics.Trace.WriteLine(String.Format("Setting MarginRight 11 to {0}", chart.Panel.MarginRight));
			chart.Panel.MarginTop = 0;
			// Margins are in pixels, so the widths and paddings SetupTChart adds to them are pixel
			// counts.
			chart.Panel.MarginUnits = Steema.TeeChart.PanelMarginUnits.Pixels;
			chart.Panning.Allow = Steema.TeeChart.ScrollModes.None;
			chart.Walls.Back.Visible = false;
			chart.Walls.Left.Visible = false;
			// Tag must be set before SetupTChart, which reads it as an int.
			chart.Tag = ChartNumber;
			Controls.Add(chart);
			Controls.SetChildIndex(chart, 0);

			// SetupTChart runs before PAD_ON_THE_RIGHT is assigned below. Any right margin
			// computed in this first call uses the MTChart's starting pad value.
			SetupTChart(chart);
			chart.MouseDown += new MouseEventHandler(mainChart_MouseDown);
			chart.MouseUp += new MouseEventHandler(mainChart_MouseUp);
			chart.MouseMove += new MouseEventHandler(mainChart_MouseMove);
			chart.MouseHover += new EventHandler(mainChart_MouseHover);
			// MouseLeave now has two handlers: Chart_MouseLeave hides the tooltip, and
			// mainChart_MouseLeave also runs.
			chart.MouseLeave += new EventHandler(mainChart_MouseLeave);
			chart.Resize += new EventHandler(topChart_Resize);
			chart.Chart.PAD_ON_THE_RIGHT = InterestTreePaddingOnRight;

			return chart;
		}

		private void Chart_MouseLeave(object sender, EventArgs e)
		{
			ChartTooltipHide();
		}

		/// <summary>
		/// Measures the label sizes used for the time axis, using the bottom axis label font.
		/// Widths are rounded to whole pixels by Convert.ToInt32. Month and weekday widths take the
		/// maximum over all 12 abbreviated month names and all 7 shortest day names of AppCulture.
		/// </summary>
		private void CalcVariousGraphicSizes(Graphics3D g)
		{
			g.Font = mainChart.Axes.Bottom.Labels.Font;
			TimeLabelWidth = Convert.ToInt32(g.TextWidth("00:00"));
			LabelHeight = Convert.ToInt32(g.TextHeight("0"));

			YearWidth = Convert.ToInt32(g.TextWidth("'00"));

			MaxMonthWidth = 0;
			for (int i = 1; i < 13; i++)
			{
				int Width = Convert.ToInt32(g.TextWidth(MTSettings.AppCulture.DateTimeFormat.GetAbbreviatedMonthName(i)));
				MaxMonthWidth = Math.Max(MaxMonthWidth, Width);
			}

			// ShortDateWidth uses ShortDateFormat as it stands when this method starts, so it
			// reflects the format from the previous call, not the one rebuilt below.
			ShortDateWidth = Convert.ToInt32(g.TextWidth(new DateTime(2066, 12, 22).ToString(ShortDateFormat)));

			MaxDOWWidth = 0;
			for (int i = 0; i < 7; i++)
			{
				string DOW = MTSettings.AppCulture.DateTimeFormat.GetShortestDayName((DayOfWeek)i);
				MaxDOWWidth = Math.Max(MaxDOWWidth, (Convert.ToInt32(g.TextWidth(DOW))));
			}

			ShortDateFormat = MTSettings.AppCulture.DateTimeFormat.ShortDatePattern;
			// Removes the year part together with the date separator on either side of it. For
			// example, "M/d/yyyy" with "/" loses "/yyyy" in the second replace and becomes "M/d".
			ShortDateFormat = Regex.Replace(ShortDateFormat, "y+" + MTSettings.AppCulture.DateTimeFormat.DateSeparator, "", RegexOptions.IgnoreCase);
			ShortDateFormat = Regex.Replace(ShortDateFormat, MTSettings.AppCulture.DateTimeFormat.DateSeparator + "y+", "", RegexOptions.IgnoreCase);
			// The sample date has a two-digit month and day, so the measured width covers the
			// widest month and day numbers in the year-free format.
			MaxShortDateWidth = Convert.ToInt32(g.TextWidth(new DateTime(2001, 12, 31).ToString(ShortDateFormat)));
		}

		/// <summary>
		/// Marks CP as Custom and stores the span from xmin to xmax in it. On time-based charts the
		/// X values are milliseconds. A span of 3,600,000 becomes a one-hour TimeSpan for the Time
		/// unit. With a CandleSize of 60,000 it becomes 60 bars for the Bars unit. Any other unit
		/// only changes PeriodType. On other charts the X values are bar indexes.
		/// </summary>
		public void ChangeToCustom(PRIRONOR.Shared.ChartPeriod CP, bool IsTimeBased, Int64 CandleSize, double xmin, double xmax)
		{
			CP.PeriodType = PRIRONOR.Shared.ChartPeriod.PeriodCategory.Custom;
			if (IsTimeBased)
			{
				if (CP.Unit == PRIRONOR.Shared.ChartPeriod.PeriodUnit.Time)
				{
					CP.TimeSpanValue = new TimeSpan(Convert.ToInt64((xmax - xmin) * TimeSpan.TicksPerMillisecond));
					CP.DaysValue = 0;
					CP.BarsValue = 0;
					CP.TimeValue = new DateTime(0);
				}
				else if (CP.Unit == PRIRONOR.Shared.ChartPeriod.PeriodUnit.Bars)
				{
					CP.BarsValue = Convert.ToInt32((xmax - xmin) / CandleSize);
					CP.DaysValue = 0;
					CP.TimeSpanValue = new TimeSpan(0);
					CP.TimeValue = new DateTime(0);
				}
			}
			else
			{
				if ((Historical) && (CP.Unit == PRIRONOR.Shared.ChartPeriod.PeriodUnit.Time))
				{
					// Indexes are rounded up and clamped to the candle list. For example, xmin
					// -2.3 gives 0 and xmax 10.4 gives 11, or Count - 1 if that is smaller. If the
					// whole range lies outside the list, the method returns with only PeriodType
					// changed.
					xmin = Math.Max(0, Math.Ceiling(xmin));
					xmax = Math.Min(ChartData.ChartCandles.Count - 1, Math.Ceiling(xmax));
					if (xmin > ChartData.ChartCandles.Count - 1) return;
					if (xmax < 0) return;
					DateTime d1 = new DateTime(Convert.ToInt64(ChartData.ChartCandles[Convert.ToInt32(xmin)].Timestamp * TimeSpan.TicksPerMillisecond));
					DateTime d2 = new DateTime(Convert.ToInt64(ChartData.ChartCandles[Convert.ToInt32(xmax)].Timestamp * TimeSpan.TicksPerMillisecond));
					// The visible range is stored as whole years, months and days, and any time
					// span is cleared. It is also kept as its bar count, in Bars, as DoPeriod
					// keeps a custom period by its bars.
					DateDifference Diff = new DateDifference(d1, d2);
					CP.YearsValue = Diff.Years;
					CP.MonthsValue = Diff.Months;
					CP.DaysValue = Diff.Days;
					CP.TimeSpanValue = new TimeSpan(0);
					CP.Unit = PRIRONOR.Shared.ChartPeriod.PeriodUnit.Bars;
					CP.BarsValue = Convert.ToInt32(xmax - xmin);
				}
				else
				{
					CP.Unit = PRIRONOR.Shared.ChartPeriod.PeriodUnit.Bars;
					// The caller passes a CandleSize of 1 for charts that are not time-based, so
					// here the bar count is simply the index span, rounded to the nearest whole
					// number.
					CP.BarsValue = Convert.ToInt32((xmax - xmin) / CandleSize);
					CP.DaysValue = 0;
					CP.TimeSpanValue = new TimeSpan(0);
					CP.TimeValue = new DateTime(0);
				}
			}

		}

		/// <summary>
		/// Stores the new visible range in Charts, then updates ChartPeriod in these cases: the
		/// span was dragged; the bar came back flush right while a flush-right period is saved; the
		/// period belongs on the right but the bar has left that edge; or a chart that is not
		/// time-based has a Time period.
		/// </summary>
		private void ScrollBarChange(double newPos, double newSpan, bool SpanDraggedLeft, bool SpanDraggedRight)
		{
			Charts.ChartXMin = newPos;
			Charts.ChartXMax = newPos + newSpan;
			bool SpanDragged = SpanDraggedLeft || SpanDraggedRight;
			if ((SpanDragged) ||
				((MainScrollBar.IsFlushRight) && (FlushRightPeriod != null)) ||
				((ChartPeriodShouldBeOnTheRight(ChartPeriod)) && (!MainScrollBar.IsFlushRight)) ||
				(!ChartData.ChartIsTimeBased && (ChartPeriod.Unit == PRIRONOR.Shared.ChartPeriod.PeriodUnit.Time)))
			{
				if (SpanDragged) FlushRightPeriod = null;
				// Returning to the right edge restores the period saved when the bar left it, and
				// clears the saved period so it is restored only once.
				if (MainScrollBar.IsFlushRight && (FlushRightPeriod != null))
				{
					ChartPeriod = FlushRightPeriod.Copy(null);
					FlushRightPeriod = null;
				}
				else
				{
					if (ChartPeriodShouldBeOnTheRight(ChartPeriod)) FlushRightPeriod = ChartPeriod.Copy(null);
					PRIRONOR.Shared.ChartPeriod CP = ChartPeriod.Copy(null);
					// Historical charts whose period is not a Time/Minute one keep an unchanged
					// copy when only scrolled. Every other case is converted to a custom span.
					if ((Historical) && (!SpanDragged) &&
						((ChartPeriod.Unit != PRIRONOR.Shared.ChartPeriod.PeriodUnit.Time) ||
						 (ChartPeriod.PeriodType != PRIRONOR.Shared.ChartPeriod.PeriodCategory.Minute)))
					{
					}
					else ChangeToCustom(CP, ChartData.ChartIsTimeBased, ChartData.ChartIsTimeBased ? ChartData.CandleSize / TimeSpan.TicksPerMillisecond : 1,
						Charts.ChartXMin, Charts.ChartXMax + (MainScrollBar.IsFlushRight ? Charts.BarXCoordWidth / 2 : 0));
					ChartPeriod = CP;
				}
				SaveXAxisSettings();
			}
            // Runs on every scroll, whether or not the period changed. The repaint is posted
            // rather than done inline.
            ScrollBarCounter++;
            UIPost(RecalcAndPaintAllCharts, 1);
			LastKeyboardOrMouseAction_ForAutoScroll = PRIRONOR.Shared.MTUtil.UtcNowSynced;
		}

		/// <summary>
		/// Returns true when chart data exists and its symbol text does not start with
		/// "SymbolLink". The cast throws if Symbol is not an MTSymbol.
		/// </summary>
		private bool FilledOutSymbolLink()
		{
			return ChartData != null && !((MTSymbol)ChartData.Symbol).Symbol.StartsWith("SymbolLink");
		}
		#endregion
	}
}
