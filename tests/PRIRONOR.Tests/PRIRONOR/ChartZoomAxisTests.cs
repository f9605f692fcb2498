using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Charts
{
	/// <summary>The chart's zoom and its axis menus and axis editor, on the chart ShownChart opens.</summary>
	public partial class ChartWindowTests
	{
		MTLayoutChart OneDay() => new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } };

		static WinHost AxisEditor(ChartWindow w) => (WinHost)typeof(ChartWindow).GetField("axisParamHost", SignedIn.Any).GetValue(w);

		/// <summary>The axis editor Axis Settings... of the X axis menu opens.</summary>
		static WinHost AxisSettingsOfTheXAxisMenu(ChartWindow w)
		{
			w.XAxisMenu.Show(w.Charts[0].TheChart, System.Drawing.Point.Empty);
			w.XAxisMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Axis Settings...").PerformClick();
			return AxisEditor(w);
		}

		// each Zoom In on the ribbon shows a tenth fewer bars (a range of 110 becomes 100), Zoom Out a tenth more, give or take the
		// half-candle pads (30000 ms for one-minute candles) the chart keeps at the right
		[Fact]
		public void RibbonZoomIn_ShowsFewerBars_ZoomOutMore()
		{
			var w = ShownChart(OneDay());
			Func<double> range = () => w.Charts.ChartXMax - w.Charts.ChartXMin;
			double before = range();
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			double once = range();
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			double twice = range();
			Assert.InRange(once - before / 1.1, -30000, 30000);
			Assert.InRange(twice - once / 1.1, -30000, 30000);
			Call(w, "ribZoomOut_Click", null, EventArgs.Empty);
			Assert.InRange(range() - twice * 1.1, -30000, 60000);
		}

		// on a zoomed-in chart scrolled a little to the left, Zoom In at the right keeps the left edge (as Zoom In at the left keeps the
		// right one), give or take the half-candle pad (30000 ms), and shows fewer bars
		[Fact]
		public void ZoomInRight_KeepsTheLeftEdge_ShowsFewerBars()
		{
			var w = ShownChart(OneDay());
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			var bar = typeof(ChartWindow).GetField("MainScrollBar", SignedIn.Any).GetValue(w);
			Func<string, object> scroll = name => bar.GetType().GetProperty(name).GetValue(bar);
			Func<bool> set = () => (double)scroll("CurrentPos") == w.Charts.ChartXMin && (double)scroll("CurrentSpan") == w.Charts.ChartXMax - w.Charts.ChartXMin;
			Assert.True(SignedIn.Pump(set), "scroll bar set");
			w.ScrollLeft(1);
			Assert.True(SignedIn.Pump(() => set() && !(bool)scroll("IsFlushRight")), "scrolled left");
			double min = w.Charts.ChartXMin, max = w.Charts.ChartXMax;
			w.ZoomInRight(1);
			Assert.InRange(w.Charts.ChartXMin, min - 30000, min);
			Assert.InRange(w.Charts.ChartXMax, min + 1, max - 1);
		}

		// the plain wheel (scroll, the default) over a zoomed-in chart's plot scrolls it: a notch up shows earlier bars, a notch down later again
		[Fact]
		public void PlainWheelOverThePlot_ScrollsTheChartLeftAndRight()
		{
			var w = ShownChart(OneDay());
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			var bar = typeof(ChartWindow).GetField("MainScrollBar", SignedIn.Any).GetValue(w);
			Assert.True(SignedIn.Pump(() => (double)bar.GetType().GetProperty("CurrentSpan").GetValue(bar) == w.Charts.ChartXMax - w.Charts.ChartXMin), "scroll bar set");
			double latest = w.Charts.ChartXMax;
			var mid = w.PointToClient(w.Charts[0].TheChart.PointToScreen(new System.Drawing.Point(w.Charts[0].TheChart.Width / 2, w.Charts[0].TheChart.Height / 2)));
			Call(w, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, mid.X, mid.Y, 120));
			Assert.True(SignedIn.Pump(() => w.Charts.ChartXMax < latest), "scrolled left");
			Call(w, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, mid.X, mid.Y, -120));
			Assert.True(SignedIn.Pump(() => w.Charts.ChartXMax == latest), "scrolled back right");
		}

		// the wheel over the time axis, with Shift or (here) the wheel-on-axis setting, widens its label spacing; Mono measures the
		// wheel's point from the window under the cursor (the chart), so the cursor is put there
		[Fact]
		public void WheelOverTheTimeAxis_WidensItsLabelSpacing()
		{
			var w = ShownChart(OneDay());
			var axis = typeof(ChartWindow).GetField("BottomAxisRectangle", SignedIn.Any);
			Assert.True(SignedIn.Pump(() => ((System.Drawing.Rectangle)axis.GetValue(w)).Height > 0), "time axis");
			var r = (System.Drawing.Rectangle)axis.GetValue(w);
			var at = new System.Drawing.Point(r.Left + r.Width / 3, r.Top + r.Height / 2);
			Cursor.Position = w.Charts[0].TheChart.PointToScreen(at);
			MTSettings.CHART_WheelOnAxis = true;
			try { Call(w, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 120)); }
			finally { MTSettings.CHART_WheelOnAxis = false; }
			Assert.Equal(1, typeof(ChartWindow).GetField("LabelAxisWidthAdjustment", SignedIn.Any).GetValue(w));
		}

		// on a daily chart of 60 days showing all its data, Zoom In on the ribbon shows fewer bars ending at the latest, again fewer, and
		// Zoom Out more, each range kept by the recalculation new data brings; scrolled to the left end, Zoom In shows fewer bars there
		[Fact]
		public void DailyChart_RibbonZoom_ShowsFewerBarsEndingAtTheLatest_AndAtTheLeftEnd()
		{
			var days = Enumerable.Range(0, 90).Select(i => DateTime.UtcNow.Date.AddDays(i - 90)).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).Take(60);
			user.Store.AddSymbolItem(new MTSymbol("AAPL")).SaveHistQuotes(days.Select((d, i) => new HistQuote(1000, d, 100 + i % 7, 101 + i % 7, 99 + i % 7, 100 + i % 7)).ToArray());
			var hist = typeof(ChartWindow).Assembly.GetType("PRIRONOR.ChartWindowHist");
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = hist, ClassType = hist.FullName, ChartFreq = new System.Collections.Generic.List<ChartFrequency> { new ChartFrequency(1, MTChartFreqType.Day) },
				ChartPeriod = new ChartPeriod("all") };
			var w = (ChartWindow)Activator.CreateInstance(hist, layout); w.LayoutParams = layout; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count == 60), "chart loaded");
			var bar = typeof(ChartWindow).GetField("MainScrollBar", SignedIn.Any).GetValue(w);
			Func<string, object> scroll = name => bar.GetType().GetProperty(name).GetValue(bar);
			// the range shown, once the scroll bar shows it too (as before a user's next click)
			Func<double> range = () =>
			{
				Assert.True(SignedIn.Pump(() => (double)scroll("CurrentPos") == w.Charts.ChartXMin && (double)scroll("CurrentSpan") == w.Charts.ChartXMax - w.Charts.ChartXMin), "scroll bar set");
				return w.Charts.ChartXMax - w.Charts.ChartXMin;
			};
			double all = range(), latest = w.Charts.ChartXMax;
			var shown = new[] { "ribZoomIn_Click", "ribZoomIn_Click", "ribZoomOut_Click" }.Select(zoom =>
			{
				Call(w, zoom, null, EventArgs.Empty);
				w.ChartData.FullRecalc();
				Assert.Equal(latest, w.Charts.ChartXMax);
				return range();
			}).ToList();
			Assert.InRange(shown[0], all / 1.2, all - 1);
			Assert.InRange(shown[1], shown[0] / 1.2, shown[0] - 1);
			Assert.InRange(shown[2], shown[1] + 1, all);

			w.ScrollStart();
			double left = range(), start = w.Charts.ChartXMin;
			Assert.True((bool)scroll("IsFlushLeft"), "scrolled to the left end");
			Call(w, "ribZoomIn_Click", null, EventArgs.Empty);
			Assert.InRange(range(), left / 1.2, left - 1);
			Assert.Equal(start, w.Charts.ChartXMin);
		}

		// a right click on the price axis opens its menu, whose Axis Settings... opens the axis editor in its drop-down, which stays open
		[Fact]
		public void RightClickOnThePriceAxis_OpensItsMenu_AxisSettingsOpensTheEditor()
		{
			var w = ShownChart(OneDay());
			var chart = w.Charts[0].TheChart;
			var r = chart.Chart.AdjustedChartRect;
			Call(w, "Chart_MouseClick", chart, new MouseEventArgs(MouseButtons.Right, 1, chart.Axes.Right.Visible ? r.Right + 10 : r.Left - 10, r.Top + r.Height / 2, 0));
			Assert.True(SignedIn.Pump(() => w.YAxisMenu.Visible), "menu shown");
			w.YAxisMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Axis Settings...").PerformClick();
			Assert.False(SignedIn.Pump(() => AxisEditor(w) == null, 1000), "the editor stays open");
			Assert.IsType<ChartAxisSelector>(AxisEditor(w).Editor);
			AxisEditor(w).Close();
		}

		// Axis Settings... of the X axis menu opens the editor on the chart's price range; a fixed range set there is the chart's after OK
		[Fact]
		public void AxisSettings_OpensTheEditorOnThePriceRange_AFixedRangeIsApplied()
		{
			var w = ShownChart(OneDay());
			var host = AxisSettingsOfTheXAxisMenu(w);
			var p = (ChartAxisParams)host.Params[0];
			Assert.Equal(w.Charts[0].ChartAxes[0].ChartYMax, p.NowAbsTo);
			p.AxisType = ChartAxisParams.AxisTypeEnum.Absolute; p.AbsFrom = 90; p.AbsTo = 120; // as typed in its grid
			Call(w, "axisParamHost_ParameterChanged", host, new PropertyChangedEventArgs("AbsTo"));
			typeof(WinHost).GetMethod("OK", SignedIn.Any).Invoke(host, null);
			Assert.True(SignedIn.Pump(() => w.Charts[0].ChartAxes[0].ChartYMin == 90 && w.Charts[0].ChartAxes[0].ChartYMax == 120),
				w.Charts[0].ChartAxes[0].ChartYMin + " " + w.Charts[0].ChartAxes[0].ChartYMax);
		}

		// a press on the axis editor's caption drags the editor with the mouse; let go, it stays where it was let go
		[Fact]
		public void AxisEditorCaptionPressed_TheEditorFollowsTheMouseUntilLetGo()
		{
			var host = AxisSettingsOfTheXAxisMenu(ShownChart(OneDay()));
			var from = host.tsdd.Location;
			Func<int, int, int, System.Drawing.Point> mouse = (msg, x, y) =>
			{
				Cursor.Position = new System.Drawing.Point(from.X + x, from.Y + y);
				var m = Message.Create(host.tsdd.Handle, msg, IntPtr.Zero, IntPtr.Zero);
				Application.FilterMessage(ref m); // as Mono's message loop does with each message
				return host.tsdd.Location;
			};
			mouse(0x200, 20, 8);
			typeof(WinHost).GetMethod("control_MouseDown", SignedIn.Any).Invoke(host, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 20, 8, 0) });
			Assert.Equal(new System.Drawing.Point(from.X + 40, from.Y + 30), mouse(0x200, 60, 38));
			mouse(0x202, 60, 38);
			Assert.Equal(new System.Drawing.Point(from.X + 40, from.Y + 30), mouse(0x200, 90, 60));
			host.Close();
		}

		// Custom Freq... closed with OK, with no change made, applies the frequency its box opened with
		[Fact]
		public void CustomFrequencyClosedUnchanged_AppliesTheValueItShows()
		{
			var w = ShownChart(OneDay());
			typeof(ChartWindow).GetField("LastCustFrequency", SignedIn.Any).SetValue(w, new ChartFrequency(3));
			Call(w, "ShowCustFrequency");
			var host = (WinHost)typeof(ChartWindow).GetField("custFreqHost", SignedIn.Any).GetValue(w);
			Assert.Equal(3m, ((NumericUpDown)host.Editor.Controls[0]).Value);
			typeof(WinHost).GetMethod("OK", SignedIn.Any).Invoke(host, null);
			Assert.True(SignedIn.Pump(() => w.ChartFreq.Value == 3), w.ChartFreq.ToString());
		}

		// a range typed and cancelled is not applied by a later editor closed with no change
		[Fact]
		public void AxisEditorCancelled_ItsRangeIsNotAppliedByTheNextClose()
		{
			var w = ShownChart(OneDay());
			double max = w.Charts[0].ChartAxes[0].ChartYMax;
			var host = AxisSettingsOfTheXAxisMenu(w);
			var p = (ChartAxisParams)host.Params[0];
			p.AxisType = ChartAxisParams.AxisTypeEnum.Absolute; p.AbsFrom = 90; p.AbsTo = 120;
			Call(w, "axisParamHost_ParameterChanged", host, new PropertyChangedEventArgs("AbsTo"));
			typeof(WinHost).GetMethod("Cancel", SignedIn.Any).Invoke(host, null);
			Assert.True(SignedIn.Pump(() => AxisEditor(w) == null));
			AxisSettingsOfTheXAxisMenu(w).Close();
			Assert.False(SignedIn.Pump(() => w.Charts[0].ChartAxes[0].ChartYMax != max, 2000), "the cancelled range is applied");
		}

		// Return after a range typed in the axis editor's grid: on Mono the open drop-down takes the key first and clicks its item, the
		// editor under the mouse, which closes it; the range typed is the chart's after that close
		[Fact]
		public void ReturnInTheAxisEditor_AppliesTheTypedRange()
		{
			var w = ShownChart(OneDay());
			var host = AxisSettingsOfTheXAxisMenu(w);
			var p = (ChartAxisParams)host.Params[0];
			p.AxisType = ChartAxisParams.AxisTypeEnum.Absolute; p.AbsFrom = 90; // as picked in its grid
			var grid = host.Editor.Controls.OfType<PropertyGrid>().Single();
			grid.SelectedGridItem = grid.SelectedGridItem.Parent.GridItems.Cast<GridItem>().Single(g => g.Label == "AbsTo");
			var edit = Edits(grid).OfType<TextBox>().Single(t => t.Visible);
			edit.Focus();
			edit.Text = "120";
			host.tsch.Select(); // the mouse is over it
			var m = Message.Create(host.tsdd.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
			host.tsdd.PreProcessMessage(ref m); // Return, as Mono's message loop hands it to the open drop-down
			Assert.True(SignedIn.Pump(() => AxisEditor(w) == null && w.Charts[0].ChartAxes[0].ChartYMax == 120, 3000),
				w.Charts[0].ChartAxes[0].ChartYMin + " " + w.Charts[0].ChartAxes[0].ChartYMax);
			Assert.Equal(90, w.Charts[0].ChartAxes[0].ChartYMin);
		}

		// a blank AbsFrom taken by Return is refused in the grid's error box, whose coming closes the drop-down a second time inside
		// its own close on Mono; after the box's OK the editor is closed once, with nothing applied to it after, and opens again
		[Fact]
		public void BlankAbsFromRefusedOnReturn_TheEditorClosesOnce_AndOpensAgain()
		{
			var w = ShownChart(OneDay());
			var host = AxisSettingsOfTheXAxisMenu(w);
			var grid = host.Editor.Controls.OfType<PropertyGrid>().Single();
			grid.SelectedGridItem = grid.SelectedGridItem.Parent.GridItems.Cast<GridItem>().Single(g => g.Label == "AbsFrom");
			var edit = Edits(grid).OfType<TextBox>().Single(t => t.Visible);
			edit.Focus();
			edit.Text = "";
			host.tsch.Select();
			var errors = new System.Collections.Generic.List<string>();
			MTError.OnErrorHandler onError = e => errors.Add(e.Details + e.Exception);
			bool refused = false;
			MTError.OnError += onError;
			try
			{
				using (var timer = new Timer { Interval = 50 })
				{
					timer.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Properties Window").ToList()) { refused = true; box.AcceptButton.PerformClick(); } };
					timer.Start();
					var m = Message.Create(host.tsdd.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
					host.tsdd.PreProcessMessage(ref m);
					Assert.True(SignedIn.Pump(() => refused && AxisEditor(w) == null), "refused and closed");
				}
			}
			finally { MTError.OnError -= onError; }
			Assert.Empty(errors);
			AxisSettingsOfTheXAxisMenu(w).Close();
		}

		// a Period preset picked in the ribbon's list shows its own span at once, time labels too: after "30 minutes" the labels of the
		// last 10 minutes, the pick before, are not kept (on 30 one-minute bars)
		[Fact]
		public void PeriodPicked_ShowsItsOwnSpanAndLabels()
		{
			var w = ShownChart(OneDay());
			Call(w, "PopulateRibPeriod");
			var menu = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribPeriod", SignedIn.Any).GetValue(w);
			var grid = (System.Collections.IList)typeof(ChartWindow).GetField("GridLines", SignedIn.Any).GetValue(w);
			foreach (var minutes in new[] { 10, 30 })
			{
				Call(w, "RibPeriod_Click", menu.Items.Cast<C1.Win.C1Ribbon.RibbonItem>().Single(b => b.Text == minutes + " minutes"), EventArgs.Empty);
				var axis = w.Charts[0].TheChart.Axes.Bottom;
				double labelled() // minutes between the first and the last time label
				{
					var d = grid.Cast<object>().Select(g => (DateTime)g.GetType().GetField("date").GetValue(g)).ToList();
					return d.Count == 0 ? 0 : (d.Max() - d.Min()).TotalMinutes;
				}
				Assert.True(SignedIn.Pump(() => Math.Abs(axis.Maximum - axis.Minimum - minutes * 60000) < 60000 && labelled() >= minutes / 2 && labelled() <= minutes),
					$"{minutes}: span {(axis.Maximum - axis.Minimum) / 60000} min, labels over {labelled()} min");
			}
		}

		static System.Collections.Generic.IEnumerable<Control> Edits(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Edits(x)));
	}
}
