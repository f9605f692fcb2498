using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Tests.Charts;
using Xunit;

namespace PRIRONOR.Tests.Options
{
	[Collection("SData")]
	public class OptionChainWindowTests : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		readonly List<Form> wins = new List<Form>();
		public void Dispose()
		{
			foreach (var w in wins) w.Dispose();
			user.Dispose();
		}

		static object Get(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(o);
				var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (p != null) return p.GetValue(o);
			}
			throw new MissingMemberException(name);
		}

		/// <summary>A chain window on the symbol, handed a chain notification as the chain source does; waits for its posted work.</summary>
		OptionChainWindow Received(string symbol, OptionChainType type, DateTime lastRefreshed, Func<OptionChainWindow, bool> done)
		{
			var layout = new MTLayoutOptionChain { Symbol = new MTSymbol(symbol), ChainType = type };
			var w = new OptionChainWindow(layout); wins.Add(w);
			w.LayoutParams = layout;
			var h = w.Handle;
			typeof(OptionChainWindow).GetMethod("OnReceivedOptionChain", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(w, new object[] { new OptionChainNotifyEventArgs(symbol, lastRefreshed) });
			var until = DateTime.UtcNow.AddSeconds(5);
			while (!done(w) && DateTime.UtcNow < until) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
			return w;
		}

		static string Status(OptionChainWindow w) => (string)Get(Get(w, "ribStatusText"), "Text") ?? "";

		static string Opt(DateTime exp, char cp, int strike) => $".AAPL_{exp:yyMMdd}{cp}{strike}";

		/// <summary>A two-expiry chain (strikes 140, 150, 160, calls and puts) for AAPL, as the chain source caches it.</summary>
		static OptionChain Chain(out DateTime e1)
		{
			e1 = DateTime.UtcNow.Date.AddDays(30); var e2 = e1.AddDays(28);
			var chain = new OptionChain("AAPL", "SMART") { LastRefreshed = DateTime.UtcNow, UnderlyingPrice = 150 };
			foreach (var e in new[] { e1, e2 })
				foreach (int k in new[] { 140, 150, 160 })
					foreach (char cp in "CP")
						chain.Options.Add(new MTSymbolContract(Opt(e, cp, k)));
			chain.CalcStrikesDates();
			MTSettings.OptionChains.AddOptionChain(chain);
			return chain;
		}

		[Theory]
		[InlineData(OptionChainType.ListByCalendar, 2)] // a group per expiry
		[InlineData(OptionChainType.ListByStrike, 3)]   // a group per strike
		public void ReceivedChain_RowsAreGroupedByExpiryOrStrike(OptionChainType type, int groups)
		{
			var chain = Chain(out _);
			var w = Received("AAPL", type, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			var strategy = (OptionChainStrategy)Get(w, "CurrentChainStrategy");
			Assert.NotNull(strategy);
			Assert.Same(chain, Get(w, "CurrentChain"));
			var calls = strategy.GetOptionsLeft();
			Assert.Equal(groups, calls.Count);
			Assert.Equal(6, calls.Sum(g => g.Options.Count));
			Assert.All(calls.SelectMany(g => g.Options), o => Assert.True(o.CallPut));
		}

		// a vertical call spread 10 wide: each strike's call bought against the call 10 above (left and
		// right grid rows), and the legs sent to option risk, which opens on them
		[Fact]
		public void VerticalSpread_LegsPairAStrikeWithTheOneAWidthAbove_AndOpenInOptionRisk()
		{
			var chain = Chain(out var e1);
			var w = Received("AAPL", OptionChainType.VerticalSpreads, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			var strategy = (OptionChainStrategy)Get(w, "CurrentChainStrategy");
			strategy.SpreadValue = 10;
			strategy.Recalc();
			var buy = strategy.GetOptionsLeft()[0].Options;
			var sell = strategy.GetOptionsRight()[0].Options;
			Assert.Equal(new[] { (140m, 150m), (150m, 160m) }, buy.Zip(sell, (b, s) => (b.StrikePrice, s.StrikePrice)));
			Assert.All(buy.Concat(sell), o => Assert.True(o.CallPut && o.ExpireDate == e1));

			// the legs dragged from the chain onto the option risk window the Tools menu opens (the drop as the window takes it)
			SharedUIThread.Share();
			MTSettings.ShowOptionRiskWindow();
			OptionRiskWindow risk = null;
			Assert.True(Pump(() => (risk = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(r => r.Win).OfType<OptionRiskWindow>().FirstOrDefault())?.IsLoaded == true), "option risk opened");
			var data = new DataObject("PRIRONOR.MTSymbols", new List<MTSymbol> { new MTSymbol(buy[0].GetSystemSymbol()), new MTSymbol(sell[0].GetSystemSymbol()) });
			risk.Invoke((Action)(() => typeof(OptionRiskWindow).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(risk, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) })));
			Func<List<(bool, double)>> legs = () => (List<(bool, double)>)risk.Invoke((Func<List<(bool, double)>>)(() => ((List<OptionRiskInfo>)Get(risk, "Opt")).Select(o => (o.BuySell, o.Strike)).ToList()));
			Assert.True(Pump(() => legs().Count == 2), "legs dropped");
			Assert.Equal("AAPL", risk.StrSymbol);
			Assert.Equal(new[] { (true, 140.0), (true, 150.0) }, legs());
			risk.Invoke((Action)risk.Close);
		}

		// a chain's call dropped on option risk: the greek panel's P&L line shows the chart's P/L (the
		// panel drawn again with that P/L zeroed differs)
		[Fact]
		public void DroppedLeg_GreekPanelShowsItsPL()
		{
			Chain(out var e1);
			SharedUIThread.Share();
			MTSettings.ShowOptionRiskWindow();
			OptionRiskWindow risk = null;
			Assert.True(Pump(() => (risk = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(r => r.Win).OfType<OptionRiskWindow>().FirstOrDefault())?.IsLoaded == true), "option risk opened");
			var data = new DataObject("PRIRONOR.MTSymbols", new List<MTSymbol> { new MTSymbol(Opt(e1, 'C', 150)) });
			risk.Invoke((Action)(() => typeof(OptionRiskWindow).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(risk, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) })));
			Assert.True(Pump(() => ((List<OptionRiskInfo>)Get(risk, "Opt")).Count == 1), "leg dropped");
			var chart = Get(risk, "Chart");
			var series = (System.Collections.IList)Get(chart, "Series");
			Func<object, List<double>> yp = x => (List<double>)Get(x, "YP");
			// the underlying's last and the leg's quote, as the feed gives them
			var leg = user.Store.AddSymbolItem(new MTSymbol(Opt(e1, 'C', 150)));
			leg.Last = leg.Bid = leg.Ask = 5; leg.TimeStamp = DateTime.UtcNow;
			risk.Invoke((Action)(() =>
			{
				typeof(OptionRiskWindow).GetField("ChartLastPrice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(risk, 150.0);
				((List<OptionRiskInfo>)Get(risk, "Opt"))[0].SymData = leg;
				typeof(OptionRiskWindow).GetMethod("ResetTheChart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(risk, null);
			}));
			Assert.True(Pump(() => (bool)risk.Invoke((Func<bool>)(() => (int)Get(chart, "NumXLabels") > 0 && series.Count > 0 && yp(series[0]).Any(v => v != 0)))), "P/L charted");
			Func<byte[]> panel = () => (byte[])risk.Invoke((Func<byte[]>)(() =>
			{
				using (var bm = risk.GetGreeksBM) using (var ms = new System.IO.MemoryStream()) { bm.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp); return ms.ToArray(); }
			}));
			var shown = panel();
			risk.Invoke((Action)(() => { foreach (var x in series) { var v = yp(x); for (int i = 0; i < v.Count; i++) v[i] = 0; } }));
			Assert.NotEqual(shown, panel());
			risk.Invoke((Action)risk.Close);
		}

		// the chain's Delta and Gamma columns: each option's greeks worked out from its quote and the underlying's last, anew when that moves
		[Fact]
		public void GreekColumns_FollowTheUnderlying()
		{
			var under = user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			under.Last = 150;
			var chain = Chain(out var e1);
			var w = Received("AAPL", OptionChainType.ListByCalendar, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			w.Show();
			var uc = (BaseQuoteGridUC)Get(w, "LeftGridUC");
			QuoteRowManager row = null;
			Assert.True(Pump(() => (row = uc.Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Select(r => r.UserData as QuoteRowManager)
				.FirstOrDefault(q => q?.SymbolData?.Symbol == Opt(e1, 'C', 150))) != null), string.Join(",", uc.Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Select(r => (r.UserData as QuoteRowManager)?.SymbolData?.Symbol)));
			// the Delta and Gamma columns added to the calls' view
			uc.CurrentView.Columns.Add(new ColParams("DELTA", 50));
			uc.CurrentView.Columns.Add(new ColParams("GAMMA", 50));
			uc.RepopulateEverything();
			Assert.True(Pump(() => uc.Grid.Cols.Contains("DELTA") && (row = uc.Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Select(r => r.UserData as QuoteRowManager)
				.FirstOrDefault(q => q?.SymbolData?.Symbol == Opt(e1, 'C', 150))) != null), "the columns");
			row.SymbolData.Bid = 5; row.SymbolData.Ask = 5.2;
			uc.ResetOptionGreekData();
			uc.UpdateRow(new List<QuoteRowManager> { row });
			double delta = row.SymbolData.Delta;
			Assert.InRange(delta, 0.4, 0.8);
			Assert.True(row.SymbolData.Gamma > 0);
			Assert.Equal(delta, (double)uc.Grid[row.Row.Index, "DELTA"]);

			under.Last = 160;
			uc.ResetOptionGreekData();
			uc.UpdateRow(new List<QuoteRowManager> { row });
			Assert.True(row.SymbolData.Delta > delta);
		}

		static bool Pump(Func<bool> done)
		{
			var until = DateTime.UtcNow.AddSeconds(15);
			while (!done()) { if (DateTime.UtcNow > until) return false; Application.DoEvents(); System.Threading.Thread.Sleep(10); }
			return true;
		}

		// a restart saves the chain's layout at exit and opens the window from it at start: the columns
		// saved the second time are those saved the first time (the catalog's default view)
		[Fact]
		public void Columns_SurviveTheLayoutSavedAndReloaded()
		{
			Chain(out _);
			var xml = new System.Xml.Serialization.XmlSerializer(typeof(MTLayoutOptionChain));
			var layout = new MTLayoutOptionChain { Symbol = new MTSymbol("AAPL") };
			var saved = new List<string>();
			for (int i = 0; i < 2; i++)
			{
				var w = new OptionChainWindow(layout); wins.Add(w);
				w.LayoutParams = layout;
				w.Show();
				var grid = ((BaseQuoteGridUC)Get(w, "LeftGridUC")).Grid;
				Assert.True(Pump(() => grid.Cols.Count > 3), "columns shown");
				var text = new System.IO.StringWriter();
				xml.Serialize(text, w.LayoutParams);
				layout = (MTLayoutOptionChain)xml.Deserialize(new System.IO.StringReader(text.ToString()));
				saved.Add(layout.CurrentView.GetLogDesc());
			}
			Assert.Equal(saved[0], saved[1]);
		}

		// Add Option's picker: the strike picked and OK hand back that option's own symbol, not its root
		[Fact]
		public void OptionPicker_HandsBackThePickedOptionsSymbol()
		{
			Chain(out var e1);
			MTSettings.OPTSELECT_LastPutCall = true;
			MTSettings.OPTSELECT_LastStrikeRange = OptionStrikeRange.All;
			string picked = null;
			var sel = OptionSymbolSelector.Show(null, System.Drawing.Point.Empty, "AAPL", (sym, res) => picked = sym); wins.Add(sel);
			var strikes = (ListBox)Get(sel, "lstStrikes");
			Assert.True(Pump(() => strikes.Items.Count == 3), "strikes listed");
			strikes.SelectedIndex = 0;
			((Button)Get(sel, "btOK")).PerformClick();
			Assert.Equal(Opt(e1, 'C', 140), picked);
		}

		// the portfolio's Add Option: the underlying typed and Return, as the message loop hands the key
		// to the box, loads its chain's expiries
		[Fact]
		public void OptionPicker_UnderlyingAndReturn_ListsItsExpiries()
		{
			Chain(out var e1);
			var sel = OptionSymbolSelector.Show(null, System.Drawing.Point.Empty, null, (sym, res) => { }); wins.Add(sel);
			var box = (TextBox)Get(sel, "txtUnderlying");
			box.Text = "AAPL";
			box.Focus();
			var msg = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);   // WM_KEYDOWN
			if (box.PreProcessControlMessage(ref msg) != PreProcessControlState.MessageProcessed)
				typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { msg });
			var expiries = (ComboBox)Get(sel, "cmbExpire");
			Assert.True(Pump(() => expiries.Items.Count == 2), "expiries listed");
			Assert.Equal(e1.ToString("yyyy-MM-dd"), expiries.Items[0]);
		}

		// a chain listed by strike with calls of a second root as well: each call shows once
		[Theory]
		[InlineData("AAPL1")]   // non-standard
		[InlineData("AAPW")]    // standard, as AAPL's own
		public void ListByStrike_WithASecondRoot_ListsEachContractOnce(string root)
		{
			var chain = Chain(out var e1);
			foreach (int k in new[] { 140, 150, 160 }) chain.Options.Add(new MTSymbolContract($".{root}_{e1:yyMMdd}C{k}"));
			var w = Received("AAPL", OptionChainType.ListByStrike, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			w.ChainIncludeNSOptions = true;
			var strategy = (OptionChainStrategy)Get(w, "CurrentChainStrategy");
			strategy.Recalc();
			var calls = strategy.GetOptionsLeft().SelectMany(g => g.Options).ToList();
			Assert.Equal(9, calls.Count);
			Assert.Equal(9, calls.Distinct().Count());
		}

		// a strangle's combined quote: bid the call's bid plus the put's, ask the asks
		[Fact]
		public void Strangles_BidAndAskAreTheLegsSums()
		{
			var chain = Chain(out var e1);
			var strategy = new OptionChainStrategy(chain) { ChainType = OptionChainType.Strangles };
			var call = user.Store.AddSymbolItem(new MTSymbol(Opt(e1, 'C', 160)));
			call.Bid = 1.40; call.Ask = 1.50;
			var put = user.Store.AddSymbolItem(new MTSymbol(Opt(e1, 'P', 140)));
			put.Bid = 1.30; put.Ask = 1.45;
			Assert.Equal(2.70, strategy.GetCenterDynamicValue(1, call, put), 6);
			Assert.Equal(2.95, strategy.GetCenterDynamicValue(2, call, put), 6);
		}

		// a calendar spread's quote: bid the near leg's bid less the far leg's ask, ask the near's ask less the far's bid
		[Fact]
		public void CalendarSpreads_BidIsBelowAsk()
		{
			var chain = Chain(out var e1);
			var strategy = new OptionChainStrategy(chain) { ChainType = OptionChainType.CalendarSpreads };
			var near = user.Store.AddSymbolItem(new MTSymbol(Opt(e1, 'C', 150)));
			near.Bid = 4.95; near.Ask = 5.05;
			var far = user.Store.AddSymbolItem(new MTSymbol(Opt(e1.AddDays(28), 'C', 150)));
			far.Bid = 4.96; far.Ask = 5.06;
			Assert.Equal(-0.11, strategy.GetCenterDynamicValue(2, near, far), 6);
			Assert.Equal(0.09, strategy.GetCenterDynamicValue(3, near, far), 6);
		}

		// the chain's out-of-the-money call (strike 160, over the underlying's 150) shows its Last, Bid and Ask
		// as the in-the-money call (140) does: the cells drawn hold dark text pixels
		[Fact]
		public void OutOfTheMoneyRow_ShowsItsQuote()
		{
			var chain = Chain(out var e1);
			foreach (int k in new[] { 140, 160 })
			{
				var sd = user.Store.AddSymbolItem(new MTSymbol(Opt(e1, 'C', k)));
				sd.Last = 1.25; sd.Bid = 1.20; sd.Ask = 1.30;
			}
			var style = PRIRONOR.RegWin.MTRibbonForm.AppVisualStyle;
			PRIRONOR.RegWin.MTRibbonForm.AppVisualStyle = MTSettings.VisualStyle;   // as the program's start sets it: the window takes it on load
			var w = Received("AAPL", OptionChainType.ListByCalendar, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			try { w.Show(); }
			finally { PRIRONOR.RegWin.MTRibbonForm.AppVisualStyle = style; }
			var grid = ((BaseQuoteGridUC)Get(w, "LeftGridUC")).Grid;
			Func<int, string, int> inked = (strike, col) =>
			{
				var row = grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().FirstOrDefault(r => (r.UserData as QuoteRowManager)?.GridSymbol.Symbol == Opt(e1, 'C', strike));
				if (row == null) return 0;
				var cell = grid.GetCellRect(row.Index, grid.Cols[col].Index);
				using (var bmp = new System.Drawing.Bitmap(grid.Width, grid.Height))
				{
					grid.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
					int n = 0;
					for (int x = cell.Left; x < cell.Right; x++)
						for (int y = cell.Top; y < cell.Bottom; y++)
							if (bmp.GetPixel(x, y).GetBrightness() < 0.5) n++;
					return n;
				}
			};
			Assert.True(Pump(() => inked(140, "LAST") > 0), "the in-the-money call's Last drawn");
			Assert.All(new[] { "LAST", "BID", "ASK" }, col => Assert.True(inked(160, col) > 0, $"the out-of-the-money call's {col} drawn"));
		}

		// with the underlying at 150 the 140 call is in the money and takes the in-the-money style; the
		// 160 call is out of the money and does not
		[Fact]
		public void InTheMoneyRow_TakesTheInTheMoneyStyle()
		{
			var chain = Chain(out var e1);
			var w = Received("AAPL", OptionChainType.ListByCalendar, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			w.Show();
			var grid = ((BaseQuoteGridUC)Get(w, "LeftGridUC")).Grid;
			Func<int, C1.Win.C1FlexGrid.Row> row = strike => grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().FirstOrDefault(r => (r.UserData as QuoteRowManager)?.GridSymbol.Symbol == Opt(e1, 'C', strike));
			Assert.True(Pump(() => row(140) != null && row(160) != null), "the calls' rows");
			Assert.Same(grid.StyleAlternate, row(140).Style);
			Assert.NotSame(grid.StyleAlternate, row(160).Style);
		}

		// a new window's TYPE changed on the ribbon from the list to Strangles: the centre shows Strikes, Bid
		// and Ask, and its panel is as wide as they are
		[Fact]
		public void TypeChangedToStrangles_CentreShowsItsColumnsWhole()
		{
			var chain = Chain(out _);
			var w = Received("AAPL", OptionChainType.ListByCalendar, chain.LastRefreshed, x => Get(x, "CurrentChain") != null);
			w.Show();
			var types = (C1.Win.C1Ribbon.RibbonMenu)Get(w, "ribChainType");
			Assert.True(Pump(() => types.Items.Count > 0), "types listed");
			types.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, OptionChainType.Strangles)).PerformClick();
			var grid = ((BaseQuoteGridUC)Get(w, "CenterGridUC")).Grid;
			Assert.True(Pump(() => grid.Cols[0].Caption == "Strikes"), "strangles' columns made");
			var shown = grid.Cols.Cast<C1.Win.C1FlexGrid.Column>().Where(c => c.Visible).ToList();
			Assert.Equal(new[] { "Strikes", "Bid", "Ask" }, shown.Select(c => c.Caption));
			Assert.True(((Control)Get(w, "splitPanelCenter")).Width >= shown.Sum(c => c.Width), "centre panel fits its columns");
		}

		// a click on an option leg's row reads the row back as Populate wrote it, the leg unchanged
		[Fact]
		public void LegRowClicked_LeavesTheLegAsItWas()
		{
			Chain(out var e1);
			SharedUIThread.Share();
			MTSettings.ShowOptionRiskWindow();
			OptionRiskWindow risk = null;
			Assert.True(Pump(() => (risk = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(r => r.Win).OfType<OptionRiskWindow>().FirstOrDefault())?.IsLoaded == true), "option risk opened");
			var data = new DataObject("PRIRONOR.MTSymbols", new List<MTSymbol> { new MTSymbol(Opt(e1, 'P', 150)) });
			risk.Invoke((Action)(() => typeof(OptionRiskWindow).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(risk, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) })));
			Assert.True(Pump(() => ((List<OptionRiskInfo>)Get(risk, "Opt")).Count == 1), "leg dropped");
			var leg = ((List<OptionRiskInfo>)Get(risk, "Opt"))[0];
			var grid = (C1.Win.C1FlexGrid.C1FlexGrid)Get(risk, "Grid");
			risk.Invoke((Action)(() =>
			{
				grid.Select(1, 1);
				typeof(OptionRiskWindow).GetMethod("Grid_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(risk, new object[] { grid, EventArgs.Empty });
			}));
			Assert.Equal((false, 150.0, e1), (leg.Call, leg.Strike, leg.Exp));
			risk.Invoke((Action)risk.Close);
		}

		[Fact]
		public void NoChain_ShowsTheStatusMessage()
		{
			var w = Received("ZZZQ", OptionChainType.ListByCalendar, DateTime.MinValue,
				x => Status(x).Contains("ZZZQ"));
			Assert.Equal("No Option Chain for ZZZQ", Status(w));
			Assert.Null(Get(w, "CurrentChain"));
		}
	}

	public class OptionRiskTests
	{
		// S=100, K=100, r=5%, one year, volatility 20%: d1 = 0.35, d2 = 0.15,
		// call = 100 N(0.35) - 100 e^-0.05 N(0.15) = 10.4506, delta N(0.35) = 0.6368, put delta -0.3632,
		// gamma phi(0.35)/(100*0.2) = 0.018762, vega 100 phi(0.35) = 37.524
		[Fact]
		public void Greeks_MatchHandWorkedFigures()
		{
			Assert.Equal(10.4506, OptionRiskInfo.blsCall(100, 100, 0.05, 1, 0.2, 0), 3);
			Assert.Equal(0.63683, OptionRiskInfo.blsdeltaCall(100, 100, 0.05, 1, 0.2, 0), 4);
			Assert.Equal(-0.36317, OptionRiskInfo.blsdeltaPut(100, 100, 0.05, 1, 0.2, 0), 4);
			Assert.Equal(0.018762, OptionRiskInfo.blsgamma(100, 100, 0.05, 1, 0.2, 0), 5);
			Assert.Equal(37.524, OptionRiskInfo.blsvega(100, 100, 0.05, 1, 0.2, 0), 2);
		}

		// With a 3% yield: put delta = call delta - e^-qT, put charm = call charm + q e^-qT, color is
		// the change of gamma per year of time left; the inverse normal is negative below 0.5.
		[Fact]
		public void Greeks_WithAYield_AndTheInverseNormalsLowTail()
		{
			double q = 0.03, h = 1e-4;
			Assert.Equal(OptionRiskInfo.blsdeltaCall(100, 100, 0.05, 1, 0.2, q) - Math.Exp(-q), OptionRiskInfo.blsdeltaPut(100, 100, 0.05, 1, 0.2, q), 6);
			Assert.Equal(OptionRiskInfo.blscharmCall(100, 100, 0.05, 1, 0.2, q) + q * Math.Exp(-q), OptionRiskInfo.blscharmPut(100, 100, 0.05, 1, 0.2, q), 6);
			double dGamma = (OptionRiskInfo.blsgamma(100, 100, 0.05, 1 + h, 0.2, q) - OptionRiskInfo.blsgamma(100, 100, 0.05, 1 - h, 0.2, q)) / (2 * h);
			Assert.Equal(dGamma, OptionRiskInfo.blscolor(100, 100, 0.05, 1, 0.2, q), 5);
			Assert.Equal(-1.95996, OptionRiskInfo.NORMSINV(0.025), 3);
			Assert.Equal(1.95996, OptionRiskInfo.NORMSINV(0.975), 3);
			Assert.Equal(100 - 1.95996 * 10, OptionRiskInfo.NORMINV(0.025, 100, 10), 2);
		}

		// legs as the option risk window adds them: BuySell from the sign, Qty the size
		[Theory]
		[InlineData(120, 1700, 900)]  // both in the money
		[InlineData(105, 200, -100)]  // long in, short out
		[InlineData(95, -300, -100)]  // both out: premiums
		public void PLAtExpiry_PerLeg(double under, double longPL, double shortPL)
		{
			var exp = DateTime.UtcNow.Date.AddDays(30);
			var lng = new OptionRiskInfo(true, true, 100, exp, 1, 3);
			var sht = new OptionRiskInfo(false, true, 110, exp, 1, 1);
			Assert.Equal(longPL, lng.GetPL(under, exp, 0.05), 6);
			Assert.Equal(shortPL, sht.GetPL(under, exp, 0.05), 6);
			Assert.Equal(longPL, lng.ExpirationPL(under), 6);
			// a year before expiry the leg is priced by Black-Scholes: 100 x (10.4506 - 10)
			var atm = new OptionRiskInfo(true, true, 100, exp, 1, 10) { Volatility = 0.2 };
			Assert.Equal(45.06, atm.GetPL(100, exp.AddDays(-365), 0.05), 1);
		}
	}

	/// <summary>Option risk's leg quotes from the stand-in feed.</summary>
	[Collection("SData")]
	public class OptionRiskQuoteTests : IClassFixture<PRIRONOR.Tests.Streams.FeedFixture>
	{
		readonly PRIRONOR.Tests.Streams.FeedFixture feed;
		public OptionRiskQuoteTests(PRIRONOR.Tests.Streams.FeedFixture feed) { this.feed = feed; }

		// a leg subscribed as the window subscribes its legs (OptionRiskWindow.StreamSubscribe) gets its
		// quote, which its P/L chart waits for
		[Fact]
		public void LegSubscription_GetsTheOptionsQuote()
		{
			var s = feed.Sys.GetStreamer("YAHOO");
			Assert.True(PRIRONOR.Tests.Streams.FeedFixture.WaitUntil(() => s.State == StreamerStates.IdleOrStreaming), s.State.ToString());
			var leg = new MTSymbol($".ACME_{DateTime.UtcNow.Date.AddDays(30):yyMMdd}C55");
			PRIRONOR.StoredData.SymbolData quote = null;
			PRIRONOR.Streamer.NotifySubManager.Current.Subscribe(s, leg, typeof(PRIRONOR.StoredData.SymbolData), (d, e) => quote = d as PRIRONOR.StoredData.SymbolData);
			s.SymbolAdd(new List<MTSymbol> { leg }, s.Subscribe(1, null), StreamerSymbolSubType.OptionRisk);
			Assert.True(PRIRONOR.Tests.Streams.FeedFixture.WaitUntil(() => quote?.Last > 0 && quote.Ask > quote.Bid), "the leg's quote");
		}
	}
}
