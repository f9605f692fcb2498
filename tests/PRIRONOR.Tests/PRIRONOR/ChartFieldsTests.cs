using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests.Charts
{
	/// <summary>Chart state the chart code reads: what it is given where the chart sets it up, seen through the chart's own flows.</summary>
	public partial class ChartWindowTests
	{
		static object Field(ChartWindow w, string name) => typeof(ChartWindow).GetField(name, SignedIn.Any).GetValue(w);

		// a layout that shows ZVR opens with the ZVR button there and pressed and its box running; the button turns it off and on
		[Fact]
		public void LayoutWithZVR_ShowsItsButtonAndBox_TheButtonTogglesIt()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 }, Flags = ChartLayoutFlags.ShowZVR });
			var zvr = (RibbonToggleButton)Field(w, "ribZVR");
			Assert.True(SignedIn.Pump(() => zvr.Enabled && zvr.Visible && Field(w, "ZVR") != null), "ZVR button and box");
			Assert.True(zvr.Pressed);
			zvr.Pressed = false;
			Call(w, "ribZVR_Click", zvr, EventArgs.Empty);
			Assert.False(w.ShowZVR);
			Assert.Null(Field(w, "ZVR"));
			zvr.Pressed = true;
			Call(w, "ribZVR_Click", zvr, EventArgs.Empty);
			Assert.NotNull(Field(w, "ZVR"));
		}

		// the X axis settings saved before a reload keep the chart's period with them
		[Fact]
		public void XAxisSettingsSaved_KeepTheChartsPeriod()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 2 } });
			Call(w, "SaveXAxisSettings");
			Assert.Equal(2, ((ChartPeriod)Field(w, "SaveChartPeriod"))?.DaysValue);
		}

		// a daily chart over a month shows the month's first bar whole: its range starts at that bar's left edge
		[Fact]
		public void DailyChartOverAMonth_StartsAtItsFirstBarsEdge()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("IBM"));
			sd.SaveHistQuotes(Enumerable.Range(1, 40).Select(i => new HistQuote(1000, DateTime.UtcNow.Date.AddDays(-i), 10, 12, 9, 11)).ToArray());
			sd.LoadHistQuotes();
			try
			{
				var hist = typeof(ChartWindow).Assembly.GetType("PRIRONOR.ChartWindowHist");
				var layout = new MTLayoutChart { Symbol = new MTSymbol("IBM"), Type = hist, ClassType = hist.FullName, ChartPeriod = new ChartPeriod("1 month") };
				var w = (ChartWindow)Activator.CreateInstance(hist, layout); w.LayoutParams = layout; wins.Add(w);
				w.Show();
				Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count == 40), "chart loaded");
				Assert.Equal(Math.Ceiling(w.Charts.ChartXMin) - 0.5, w.Charts.ChartXMin); // the month's first bar (X its number) from its left edge
			}
			finally { sd.UnloadHistQuotes(); }
		}

		// the mouse leaving the chart gives it back its cross cursor (after a hand over a drawing)
		[Fact]
		public void MouseLeavingTheChart_LeavesItsCrossCursor()
		{
			var w = ShownChart(OneDay());
			var chart = (Control)Field(w, "mainChart");
			chart.Cursor = Cursors.Hand;
			Call(w, "mainChart_MouseLeave", chart, EventArgs.Empty);
			Assert.Same(Cursors.Cross, chart.Cursor);
		}
	}

	public partial class ChartTradingTests
	{
		// a chart showing its position's P&L works the position's figures out (its paid price of the day) and shows the one picked above the position
		[Fact]
		public void PositionWithItsPL_GetsItsCalculations()
		{
			Tick("ribCBTradingEnable");
			AnsweringPrompts(() => Tick("ribCBTradingArm"), () => win.TradeAutoTransmit, "auto-transmit armed");
			double before = Position();
			((MTRibNumericEdit)typeof(ChartWindow).GetField("ribTradeQty", SignedIn.Any).GetValue(win)).Value = 5;
			typeof(ChartWindow).GetMethod("TradeAction", SignedIn.Any).Invoke(win, new object[] { MTShortcuts.Action.Chart_BuyAtAsk, 0, 0.0 });
			Assert.True(SignedIn.Pump(() => Position() == before + 5, ReplayRoundMS), $"position {Position()}");
			foreach (var name in new[] { "ribCBTradingShowPos", "ribCBTradingShowPosPL" })
			{
				var b = (RibbonToggleButton)typeof(ChartWindow).GetField(name, SignedIn.Any).GetValue(win);
				b.Pressed = true;
				typeof(ChartWindow).GetMethod(name + "_Click", SignedIn.Any).Invoke(win, new object[] { b, EventArgs.Empty });
			}
			// the capsules are read as a copy: the chart renews them as the position's fills come in
			Assert.True(SignedIn.Pump(() => win.VTR.PosCapsuleList.ToArray().FirstOrDefault()?.Position?.CalcDayPaid is double paid && paid != 0), "position capsule with its paid price of the day");
			win.Refresh();   // the figure picked in the capsule's menu is drawn above it
			Assert.True(SignedIn.Pump(() => win.VTR.PosCapsuleList.ToArray().Any(c => c != null && !c.RFilled.IsEmpty)), "its figure drawn");
		}

		// on a chart 760 px wide the Trade group folds: Saved Orders clicked in its drop-down opens the saved orders menu,
		// which stays open once the drop-down has closed
		[Fact]
		public void SavedOrdersClickedInTheFoldedTradeGroup_OpensTheMenu()
		{
			Tick("ribCBTradingEnable");
			win.Width = 760;
			var drop = PRIRONOR.Tests.Ribbons.RibbonTests.FoldedGroupDroppedDown(win, "ribBtSavedOrders");
			SignedIn.Pump(() => Form.ActiveForm == drop, 3000);
			Control view = drop.Controls[0];
			var button = typeof(ChartWindow).GetField("ribBtSavedOrders", SignedIn.Any).GetValue(win);
			PRIRONOR.Tests.Ribbons.RibbonTests.Click(view, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(view).shown.Single(s => s.item == button).rect);
			ContextMenuStrip Menu() => ((System.Collections.Generic.List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null))
				.Select(r => r.Target).OfType<ContextMenuStrip>().FirstOrDefault(m => m.Visible && m.Items.OfType<ToolStripMenuItem>().Any(i => i.Text.StartsWith("New saved order")));
			Assert.True(SignedIn.Pump(() => drop.IsDisposed, 3000) & !SignedIn.Pump(() => Menu() == null, 2000));
			Menu().Close();
		}
	}
}

namespace PRIRONOR.Tests.Quotes
{
	public partial class PortfolioWindowTests
	{
		// a free plan's portfolio found with more symbols than the plan shows asks for the upgrade once, not again when its symbols change
		[Fact]
		public void PortfolioOverThePlansLimit_AsksOnce()
		{
			var acct = MTSettings.AppAccount;
			var flags = typeof(AppAccountSettingsClass).GetField("_accountLoginFlags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			var limit = typeof(AppAccountSettingsClass).GetProperty("RESTRICT_SymbolsInPorts");
			var asked = typeof(MTSettings).GetField("_lastAccountAccessPrompt", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
			var oldFlags = acct.Flags;
			flags.SetValue(acct, oldFlags | PRIRONOR.Util.ServerShared.LoginFlags.SymbolsInPortfolio);   // the plan shows 2 symbols a portfolio
			limit.SetValue(acct, 2);
			try
			{
				var port = new PortfolioSimple("OverLimit") { StreamerID = "YAHOO" };
				MTSettings.Portfolios.Add(port);
				foreach (var s in new[] { "ACME", "GLOBX", "INIT" }) port.AddSymbol(new PortItem(s), true);
				var grid = Open(port, false);   // found over the limit as it opens (no prompt while a layout loads)
				Assert.True(Pump(() => grid.SymbolsOverLimit), "over the limit");
				asked.SetValue(null, DateTime.MinValue);   // the prompts' 5 seconds gone by
				win.Invoke((Action)(() => port.AddSymbol(new PortItem("ZED"), true)));
				Thread.Sleep(1000);
				Assert.Equal(DateTime.MinValue, (DateTime)asked.GetValue(null));
			}
			finally
			{
				flags.SetValue(acct, oldFlags);
				limit.SetValue(acct, 0);
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Text.Contains("Account Restriction")).ToList()) f.Invoke((Action)f.Close);
			}
		}
	}
}
