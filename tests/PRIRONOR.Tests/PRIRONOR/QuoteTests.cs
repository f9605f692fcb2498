using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Quotes
{
	/// <summary>
	/// The state a sign-in leaves (as App.Application_Startup and AppAccount.Authenticate set it):
	/// a user name and password, the account key the user's files are encrypted with and the trade
	/// manager. The program's folders are pointed at a temp folder (Mono reads them from the XDG
	/// variables). Put back on dispose.
	/// </summary>
	public sealed class UserFixture : IDisposable
	{
		public const string User = "tester", Password = "s3cret-pw";
		public readonly string Root = Path.Combine(Path.GetTempPath(), "prironor001q_" + Guid.NewGuid().ToString("N"));
		private readonly string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

		public UserFixture()
		{
			MTSettings.ClearUserConfig();
			UserKeyStore.Keep();
			SharedUIThread.HoldNotifier();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "roaming"));
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			MTSettings.AccountCryptObj = new CryptoAES();
			MTSettings.AccountCryptObj.CryptKey = "AEK:test-account-key";
			MTSettings.AppAccount.Username = User;
			MTSettings.AppAccount.Password = Password;
			if (PRIRONOR.Trading.MTTradeManager.Current == null) PRIRONOR.Trading.MTTradeManager.Current = new PRIRONOR.Trading.MTTradeManager();
		}

		public void Dispose()
		{
			MTSettings.ClearUserConfig();
			MTSettings.AppAccount.Username = null;
			MTSettings.AppAccount.Password = null;
			MTSettings.AccountCryptObj = null;
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
			try { Directory.Delete(Root, true); } catch { }
		}
	}

	[Collection("SData")]
	public class QuoteTests : IClassFixture<UserFixture>
	{
		readonly UserFixture user;
		public QuoteTests(UserFixture user) { this.user = user; }

		[Fact]
		public void Portfolio_EditsAndLots_SurviveSaveAndReload()
		{
			var port = new PortfolioSimple("Holdings") { Consolidate = true };
			MTSettings.Portfolios.Add(port);
			int changes = 0;
			port.ItemsChanged += (s, e) => changes++;

			port.AddSymbol(new PortItem("AAPL") { QTY = 10, Paid = 100 }, true);
			port.AddSymbols("msft, ibm", true);
			var lot = new PortItem("AAPL") { QTY = 30, Paid = 200 };
			port.AddSymbol(lot, true);
			port.AddSymbol(lot, true);                      // the same ItemID again: a copy with a new ID
			Assert.Equal(5, port.GetSymbols(false).Select(i => i.ItemID).Distinct().Count());

			port.RemoveSymbols("IBM", true);
			var rows = port.GetSymbols(false);
			rows.Reverse();
			port.SetReorderList(rows, true);
			Assert.Equal(new[] { "AAPL", "AAPL", "MSFT", "AAPL" }, port.GetSymbols(false).Select(i => i.Symbol));
			Assert.Equal(6, changes);

			// lots of one symbol are one holding: quantities summed, the price paid averaged
			var held = port.GetSymbols();
			Assert.Equal(new[] { "AAPL", "MSFT" }, held.Select(i => i.Symbol));
			Assert.Equal(70, held[0].QTY);
			Assert.Equal((10 * 100 + 60 * 200) / 70.0, held[0].Paid, 6);

			// saved with the user's settings and read back from the user's file after a sign-in
			MTSettings.Save(true);
			MTSettings.ClearUserConfig();
			var again = Assert.IsType<PortfolioSimple>(MTSettings.Portfolios[port.PortID]);
			Assert.NotSame(port, again);
			Assert.True(again.Consolidate);
			Assert.Equal("Holdings", again.Name);
			Assert.Equal(new[] { "AAPL", "AAPL", "MSFT", "AAPL" }, again.GetSymbols(false).Select(i => i.Symbol));
			Assert.Equal(70, again.GetSymbol("aapl").QTY);
			Assert.True(File.Exists(Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(UserFixture.User) + "_Portfolios.config")));
		}

		// the popup under a symbol box: symbols holding the typed text, the exact one first, then those
		// starting with it (shorter first), then the others; a name match alone counts too
		[Fact]
		public void Lookup_ListsMatchesOfTheTypedText_BestFirst()
		{
			var list = LookupSymbols.LookupList[(int)LookupSymbols.Source.Default];
			lock (LookupSymbols.LookupList)
			{
				list.Clear();
				foreach (var (sym, name) in new[] { ("ACME", "Acme Corp"), ("MACE", "Mace Security"), ("AC", "Air Canada"), ("IBM", "Big Blue"), ("XYZ", "Acorn Holdings") })
					list.Add(new LookupSymbols.SymbolItem(sym, "NYSE", name));
			}
			using (var form = new System.Windows.Forms.Form())
			{
				var box = new System.Windows.Forms.TextBox();
				form.Controls.Add(box);
				var popup = new PRIRONOR.MTLookup.MTSymbolPopup(box, s => { });
				popup.PopulateLookupList("ac", LookupSymbols.Source.Default);
				var shown = Enumerable.Range(0, popup.AutoList.ListCount).Select(i => popup.AutoList.GetItemText(i, 0)).ToArray();
				Assert.Equal(new[] { "AC", "ACME", "MACE", "XYZ" }, shown);
				Assert.Equal(0, popup.PopulateLookupList("1a", LookupSymbols.Source.Default));    // text starting with a digit looks up nothing
				Assert.Equal(0, popup.AutoList.ListCount);

				// the pointer leaves a hovered row as the popup closes on a click (Mono still sends the move to the list)
				popup.PopulateLookupList("ac", LookupSymbols.Source.Default);
				popup.prevrow = 3;
				popup.Close();
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				typeof(PRIRONOR.MTLookup.MTSymbolPopup).GetField("MouseWhenPopped", flags).SetValue(popup, new System.Drawing.Point(-10000, -10000));
				typeof(PRIRONOR.MTLookup.MTSymbolPopup).GetMethod("AutoList_MouseMove", flags).Invoke(popup, new object[] { popup.AutoList, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 5, 5, 0) });
			}
			lock (LookupSymbols.LookupList) list.Clear();
		}

		// a click on the row under the pointer picks its symbol (the hover selected it; the click keeps it)
		[Fact]
		public void Lookup_ClickOnTheHoveredRow_PicksItsSymbol()
		{
			var list = LookupSymbols.LookupList[(int)LookupSymbols.Source.Default];
			lock (LookupSymbols.LookupList)
			{
				list.Clear();
				foreach (var sym in new[] { "AC", "ACME" }) list.Add(new LookupSymbols.SymbolItem(sym, "NYSE", sym));
			}
			using (var form = new System.Windows.Forms.Form())
			{
				var box = new System.Windows.Forms.TextBox();
				form.Controls.Add(box);
				string picked = null;
				var popup = new PRIRONOR.MTLookup.MTSymbolPopup(box, s => picked = s);
				popup.PopulateLookupList("ac", LookupSymbols.Source.Default);
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				typeof(PRIRONOR.MTLookup.MTSymbolPopup).GetField("MouseWhenPopped", flags).SetValue(popup, new System.Drawing.Point(-10000, -10000));
				var handle = popup.AutoList.Handle;   // as the popup shows it
				var r = popup.AutoList.GetItemRectangle(1);
				var at = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0);
				typeof(PRIRONOR.MTLookup.MTSymbolPopup).GetMethod("AutoList_MouseMove", flags).Invoke(popup, new object[] { popup.AutoList, at });
				typeof(System.Windows.Forms.Control).GetMethod("OnMouseDown", flags).Invoke(popup.AutoList, new object[] { at });
				typeof(System.Windows.Forms.Control).GetMethod("OnClick", flags).Invoke(popup.AutoList, new object[] { EventArgs.Empty });
				Assert.Equal("ACME", picked);
				popup.Close();
			}
			lock (LookupSymbols.LookupList) list.Clear();
		}

		// Return in a symbol box takes the typed symbol: the lookup its last key asked for, due just
		// after the Return, puts no list over the box
		[Fact]
		public void Lookup_DueAfterReturn_ShowsNoList()
		{
			var list = LookupSymbols.LookupList[(int)LookupSymbols.Source.Default];
			lock (LookupSymbols.LookupList) { list.Clear(); list.Add(new LookupSymbols.SymbolItem("INITK", "NYSE", "Initk")); }
			using (var form = new System.Windows.Forms.Form())
			{
				var box = new PRIRONOR.MTLookup.MTSymbolC1TextBox { LookupSource = LookupSymbols.Source.Default, SuppressInitialTextChanged = false };
				form.Controls.Add(box);
				form.Show();
				box.Text = "INITK";
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				typeof(PRIRONOR.MTLookup.MTSymbolC1TextBox).GetMethod("OnKeyDown", flags).Invoke(box, new object[] { new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Return) });
				box.AcceptsReturn = true;    // as the Return it sends on comes back to the box
				typeof(PRIRONOR.MTLookup.MTSymbolC1TextBox).GetMethod("ShowLookupPopup", flags).Invoke(box, null);
				Assert.False(box.PopupShowing);
			}
			lock (LookupSymbols.LookupList) list.Clear();
		}

		// the lookup list opens under the word typed, the box stays in sight
		[Fact]
		public void Lookup_OpensUnderTheBox()
		{
			var list = LookupSymbols.LookupList[(int)LookupSymbols.Source.Default];
			lock (LookupSymbols.LookupList) { list.Clear(); list.Add(new LookupSymbols.SymbolItem("INITK", "NYSE", "Initk")); }
			using (var form = new System.Windows.Forms.Form { StartPosition = System.Windows.Forms.FormStartPosition.Manual, Location = new System.Drawing.Point(100, 100) })
			{
				var box = new PRIRONOR.MTLookup.MTSymbolC1TextBox { LookupSource = LookupSymbols.Source.Default, SuppressInitialTextChanged = false };
				form.Controls.Add(box);
				form.Show();
				box.Text = "INI";
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				typeof(PRIRONOR.MTLookup.MTSymbolC1TextBox).GetMethod("ShowLookupPopup", flags).Invoke(box, null);
				var popup = (PRIRONOR.MTLookup.MTSymbolPopup)typeof(PRIRONOR.MTLookup.MTSymbolC1TextBox).GetField("popup", flags).GetValue(box);
				Assert.True(box.PopupShowing);
				Assert.True(popup.pop.Top >= box.PointToScreen(System.Drawing.Point.Empty).Y + box.Height / 2, $"list at {popup.pop.Top}, box at {box.PointToScreen(System.Drawing.Point.Empty).Y}");
				popup.Close();
			}
			lock (LookupSymbols.LookupList) list.Clear();
		}

		[Fact]
		public void HistFilter_FindsHighLowBadSequenceAndDates_VolumeFilterKeepsBlocks()
		{
			var d0 = new DateTime(2024, 3, 4);
			var bars = new List<HistQuote>
			{
				new HistQuote(500, d0, 10, 12, 9, 11),
				new HistQuote(5000, d0.AddDays(1), 11, 15, 10, 14),
				new HistQuote(800, d0.AddDays(3), 14, 14, 8, 9),
				new HistQuote(9000, d0.AddDays(2), 9, 10, 8.5f, 10),
			};
			var all = new HistFilter(bars);
			Assert.Equal(1, all.FindHighest());
			Assert.Equal(2, all.FindLowest());
			Assert.Equal(3, all.FindBadSequence());
			var sorted = new HistFilter(bars.Take(3).ToList());
			Assert.Equal(-1, sorted.FindBadSequence());
			long day2 = d0.AddDays(2).Ticks;                 // no bar on day 2 of the sorted three
			Assert.Equal(1, sorted.FindDateTime(day2, -1));
			Assert.Equal(2, sorted.FindDateTime(day2, 1));
			Assert.Equal(0, sorted.FindDateTime(d0.AddDays(-5).Ticks));

			var blocks = new HistFilterVolume(bars, 1000);
			Assert.Equal(2, blocks.Count);
			Assert.Equal(9000, blocks[1].Volume);
			Assert.Equal(1, blocks.FindLowest());
		}

		[Fact]
		public void SpikeFilter_MarksOneTradeSpike_KeepsTheRest()
		{
			string folder = Path.Combine(user.Root, "sdata-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			var store = new SData(folder, "ticks.mmf", false) { AppVersion = new Version(1, 0, 9000, 1) };
			store.CreateMMF();
			try
			{
				var sd = store.AddSymbolItem(new MTSymbol("SPKE"));
				long t0 = DateTime.UtcNow.AddMinutes(-5).Ticks;
				float[] prices = { 20f, 20.01f, 30f, 20.02f, 20.03f };
				for (int i = 0; i < prices.Length; i++)
					Assert.True(sd.AddTick(new TickQuote(prices[i], 19.99f, 20.04f, 100, t0 + i * TimeSpan.TicksPerSecond)));

				var filtered = new ManualResetEventSlim();
				var spikes = new MTSpikeFilterManager();
				Assert.True(spikes.Enabled);                 // the user setting's default
				EventHandler handler = (s, e) => filtered.Set();
				spikes.Subscribe(new MTSymbol("SPKE"), handler, true);
				Assert.True(filtered.Wait(5000));
				Assert.Equal(new[] { false, false, true, false, false }, sd.GetTicks(0, 4).Select(t => t.IsFiltered));
				spikes.Unsubscribe(new MTSymbol("SPKE"), handler, true);
			}
			finally
			{
				store.CloseMMF();
			}
		}
	}
	/// <summary>The portfolio window on a portfolio of the signed-in user, streaming from the stand-in feed.</summary>
	[Collection("SData")]
	public partial class PortfolioWindowTests : IClassFixture<PRIRONOR.Tests.Streams.FeedFixture>, IDisposable
	{
		PortfolioWindow win;
		readonly PRIRONOR.Tests.Streams.FeedFixture feed;
		public PortfolioWindowTests(PRIRONOR.Tests.Streams.FeedFixture feed)
		{
			this.feed = feed;
			PRIRONOR.RegWin.RegWinManager.App = MTSettings.CurrentApp;        // as App's start
			if (PRIRONOR.RegWin.MTManagedWindow.RegWinManager == null) new PRIRONOR.RegWin.RegWinManager();
			MTSettings.CurrentApp.RWinManager = PRIRONOR.RegWin.MTManagedWindow.RegWinManager;
		}
		public void Dispose()
		{
			try { win?.Invoke((Action)win.Close); } catch (ObjectDisposedException) { }
			SharedUIThread.End();
			MTSettings.CurrentApp.RWinManager = null;
		}

		static bool Pump(Func<bool> done)
		{
			var until = DateTime.UtcNow.AddSeconds(15);
			while (!done()) { if (DateTime.UtcNow > until) return false; System.Windows.Forms.Application.DoEvents(); Thread.Sleep(10); }
			return true;
		}

		/// <summary>the portfolio's window opened from a layout as App.ApplyLayout opens a layout's windows, then told the layout is loaded; its grid</summary>
		BaseQuoteGridUC Open(PortfolioBase port, bool totalRow)
		{
			var layout = new MTLayoutPortfolio { Type = typeof(PortfolioWindow), ClassType = typeof(PortfolioWindow).FullName, Symbol = new MTSymbol(port.PortID), ShowTotalRow = totalRow };
			MTSettings.CurrentApp.InLayoutReload = true;
			try
			{
				SharedUIThread.Share();
				Assert.True(MTContentWindow.CreateInThread(typeof(PortfolioWindow), null, true, null, layout));
				Assert.True(Pump(() => (win = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.ToList().Select(r => r.Win).OfType<PortfolioWindow>().FirstOrDefault(w => !w.IsClosed))?.IsLoaded == true), "window opened");
			}
			finally { MTSettings.CurrentApp.InLayoutReload = false; }
			typeof(App).GetMethod("OnLayoutLoadCompleted", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(MTSettings.CurrentApp, null);
			return (BaseQuoteGridUC)typeof(PortfolioWindow).GetField("QuoteGrid", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(win);
		}

		/// <summary>the grid's row managers, read on the window's thread</summary>
		Func<List<QuoteRowManager>> Rows(BaseQuoteGridUC grid) => () => (List<QuoteRowManager>)win.Invoke((Func<List<QuoteRowManager>>)(() =>
			grid.Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Select(r => r.UserData as QuoteRowManager).Where(q => q != null).ToList()));

		[Fact]
		public void Rows_TakeTheFeedsQuotes_TotalRowSumsTheHoldings()
		{
			var port = new PortfolioSimple("Live") { StreamerID = "YAHOO", QuotesActive = true };   // quotes started (the window's Start button)
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem("ACME") { QTY = 10, Paid = 50 }, true);
			port.AddSymbol(new PortItem("GLOBX") { QTY = 5, Paid = 20 }, true);
			var grid = Open(port, true);
			var rows = Rows(grid);
			Func<string, QuoteRowManager> row = sym => rows().FirstOrDefault(q => !(q is TotalQuoteRowManager) && q.GridSymbol.Symbol == sym);
			Assert.True(Pump(() => row("ACME") != null && row("GLOBX") != null), "a row per symbol");

			// the quotes the feed streams for the grid's subscription
			Assert.True(Pump(() => row("ACME").SymbolData.Last > 0 && row("GLOBX").SymbolData.Last > 0), "quotes in both rows");
			int last = grid.Grid.Cols["LAST"].Index;
			Assert.True(Pump(() => (string)win.Invoke((Func<string>)(() => grid.Grid.GetDataDisplay(row("ACME").Row.Index, last))) == row("ACME").SymbolData.Last.ToString("0.00")), "ACME's Last shown");
			int chg = grid.Grid.Cols["CHANGE"].Index;     // Last less the feed's previous close, signed
			Assert.True(Pump(() => row("ACME").SymbolData.Change != 0 && (string)win.Invoke((Func<string>)(() => grid.Grid.GetDataDisplay(row("ACME").Row.Index, chg))) == row("ACME").SymbolData.Change.ToString("+0.00;-0.00")), "ACME's Change shown");
			Assert.Equal("+1.50", 1.5.ToString(grid.Grid.Cols[chg].Format, System.Globalization.CultureInfo.InvariantCulture));     // a rise signed once
			var total = rows().OfType<TotalQuoteRowManager>().Single();
			Func<double> held = () => 10 * row("ACME").SymbolData.Last + 5 * row("GLOBX").SymbolData.Last;
			Assert.True(Pump(() => Math.Abs(total.SymbolData.Last - held()) < 0.01), $"the totals row holds the holdings' value: {total.SymbolData.Last} vs {held()}");
			Assert.Equal(10 * 50 + 5 * 20, total.PortItemSymbol.Paid, 3);
		}

		// the portfolio shown as chart tiles: each symbol's tile is laid out by its tile definition and paints its chart at the definition's size, with no error
		[Fact]
		public void ChartTiles_PaintEachSymbolsChart()
		{
			var port = new PortfolioSimple("Charted") { StreamerID = "YAHOO", QuotesActive = true };
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem("ACME"), true);
			port.AddSymbol(new PortItem("GLOBX"), true);
			var grid = Open(port, false);
			Assert.True(Pump(() => Rows(grid)().Count(q => q.SymbolData?.Last > 0) == 2), "quotes in both rows");
			win.Invoke((Action)(() => grid.SetDisplayType(BaseQuoteGridDisplayType.TileSimpleChart, true)));   // as the Display Type menu's pick
			Func<List<QuoteTile>> tiles = () => (List<QuoteTile>)win.Invoke((Func<List<QuoteTile>>)(() => grid.TileControl.Groups.SelectMany(g => g.Tiles).OfType<QuoteTile>().ToList()));
			Assert.True(Pump(() => tiles().Count == 2), "a tile per symbol");
			Assert.All(tiles(), t => Assert.NotNull(t.Template));

			int thread = (int)win.Invoke((Func<int>)(() => Thread.CurrentThread.ManagedThreadId));
			var errors = new List<string>();
			MTError.OnErrorHandler onError = e => { if (Thread.CurrentThread.ManagedThreadId == thread) lock (errors) errors.Add(e.Details); };
			MTError.OnError += onError;
			try
			{
				win.Invoke((Action)(() => { var tc = grid.TileControl; using (var bmp = new System.Drawing.Bitmap(tc.Width, tc.Height))
					tc.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height)); }));
			}
			finally { MTError.OnError -= onError; }
			Assert.Empty(errors);
			Assert.All(tiles(), t => Assert.Equal(new System.Drawing.Size(147, 64), ((QuoteRowManager)t.Tag).Chart.ChartSize));
			Assert.True(Pump(() => tiles().All(t => ((QuoteRowManager)t.Tag).Chart.ChartImage != null)), "each tile's chart drawn");
		}

		// START and chart tiles, then the portfolio's Backfill brings the session's earlier ticks (as the feed merges them): the tile's chart is made again, its bars in time order
		[Fact]
		public void ChartTiles_Backfilled_DrawTheirBarsInTimeOrder()
		{
			var chart = InlineChart("BFORD", BaseQuoteGridDisplayType.TileSimpleChart, out var sd, out var from);
			Func<string> bars = () => Bars(chart, from);
			Assert.True(Pump(() => bars() == "20 21 22 23 24 25 26 27 28 29"), $"the bars of the ticks since START: {bars()}");
			var earlier = Enumerable.Range(0, 10).Select(m => new TickQuote(45 + 0.5f * m, 0, 0, 100, from.AddMinutes(m).Ticks)).ToList();
			SymbolDataNotificationQueue.Start();      // as App's start: data changes reach the rows from the queue's thread
			try
			{
				sd.MergeBackfill(MTUtil.GetTimeFrameOrDefault(sd.TimeFrameID), earlier, 1, CancellationToken.None,
					new PRIRONOR.RScriptBase.StreamerSymbol(sd.Symbol, null, 0, MTSettings.DefaultBackfillType, PRIRONOR.RScriptBase.StreamerSymbol.ActionType.Added, from));
				sd.Notify();                          // the feed's quote after its merge
				Assert.True(Pump(() => { PaintShown(); return bars() == "0 1 2 3 4 5 6 7 8 9 20 21 22 23 24 25 26 27 28 29"; }), $"the bars in time order: {bars()}");
			}
			finally { SymbolDataNotificationQueue.Stop(); }
		}

		// Chart Period 1 month, then 30 minutes again: the tile's chart makes one-minute candles again, a later tick joining its minute's candle
		[Fact]
		public void ChartTiles_PeriodBackFromHistorical_MakeMinuteCandles()
		{
			var chart = InlineChart("PBACK", BaseQuoteGridDisplayType.TileSimpleChart, out var sd, out var from);
			var grid = (BaseQuoteGridUC)Field(win, "QuoteGrid");
			win.Invoke((Action)(() => { grid.SetInlineChartPeriod(true, 1); grid.SetInlineChartPeriod(false, 30L * TimeSpan.TicksPerMinute); }));   // as the Chart Period menu's picks
			sd.AddTick(new TickQuote(65, 0, 0, 100, from.AddMinutes(29.5).Ticks));
			sd.Notify();
			Func<string> bars = () => Bars(chart, from);
			Assert.True(Pump(() => { PaintShown(); return bars() == "20 21 22 23 24 25 26 27 28 29"; }), $"a candle a minute: {bars()}");
		}

		// Display Type Grid with the Inline Chart column: the row's cell shows its chart as the chart draws it, not the "-" the column is measured with
		[Fact]
		public void Grid_InlineChartColumn_ShowsTheRowsChart()
		{
			var chart = InlineChart("GCHRT", BaseQuoteGridDisplayType.Grid, out _, out _);
			var grid = (BaseQuoteGridUC)Field(win, "QuoteGrid");
			win.Invoke((Action)(() => grid.SetInlineChartPeriod(false, -2)));   // the Chart Period menu's two days: the ticks' session is shown while the market is open too
			// of the pixels the chart's image draws (other than its back), the share the grid's cell shows
			Func<double> shown = () => (double)win.Invoke((Func<double>)(() =>
			{
				using (var bmp = new System.Drawing.Bitmap(grid.Grid.Width, grid.Grid.Height))
				{
					grid.Grid.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
					var cell = grid.Grid.GetCellRect(grid.Grid.Rows.Fixed, grid.Grid.Cols["CHART"].Index);
					lock (chart.ChartImageLock)
					{
						var img = chart.ChartImage as System.Drawing.Bitmap;
						if (img == null) return 0;
						int drawn = 0, same = 0;
						for (int x = 0; x < img.Width; x++)
							for (int y = 0; y < img.Height; y++)
								if (img.GetPixel(x, y) != img.GetPixel(0, 0)) { drawn++; if (bmp.GetPixel(cell.X + x, cell.Y + y) == img.GetPixel(x, y)) same++; }
						return drawn < 100 ? 0 : (double)same / drawn;
					}
				}
			}));
			Assert.True(Pump(() => shown() > 0.9), $"the chart shown in its cell: {shown():P0} of its pixels");
		}

		/// <summary>the chart's candles, as minutes from from</summary>
		static string Bars(ChartInlineChart chart, DateTime from) { lock (chart.ChartRecalcLock) return string.Join(" ", chart.ChartCandles.Select(c => (c.OrigTimestamp - from.Ticks) / TimeSpan.TicksPerMinute)); }

		/// <summary>the grid or tiles InlineChart shows, painted (as when on screen: a cell or tile painted hands its chart to the chart manager)</summary>
		System.Windows.Forms.Control shown;
		void PaintShown() => win.Invoke((Action)(() => { using (var bmp = new System.Drawing.Bitmap(shown.Width, shown.Height)) shown.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height)); }));

		/// <summary>a started portfolio of one symbol the feed does not stream, shown as displayType; its row's inline chart once made, with ticks
		/// a minute apart from 20 minutes after the start of the chart's last whole session (from) streamed into it</summary>
		ChartInlineChart InlineChart(string symbol, BaseQuoteGridDisplayType displayType, out SymbolData sd, out DateTime from)
		{
			var port = new PortfolioSimple(symbol) { StreamerID = "YAHOO", QuotesActive = true };
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem(symbol), true);
			var data = sd = feed.Store.AddSymbolItem(new MTSymbol(symbol));
			var grid = Open(port, false);
			QuoteRowManager qrm = null;
			Assert.True(Pump(() => Rows(grid)().Any(q => q.GridSymbol.Symbol == symbol)), "the symbol's row");
			win.Invoke((Action)(() => { if (displayType == BaseQuoteGridDisplayType.Grid) grid.InsertColumn(grid.AllColumns["CHART"], C1.Win.C1FlexGrid.C1FlexGridExtensions.GetColsFixed(grid.Grid));   // the column chooser's pick dropped in front
				else grid.SetDisplayType(displayType, true); }));
			shown = displayType == BaseQuoteGridDisplayType.Grid ? (System.Windows.Forms.Control)grid.Grid : grid.TileControl;
			Assert.True(Pump(() => { PaintShown(); return (qrm = Rows(grid)().FirstOrDefault(q => q.GridSymbol.Symbol == symbol))?.Chart?.Offsets.Length > 0; }), "the row's chart made");
			var session = qrm.Chart.Offsets.Last(o => o.OrigTo <= DateTime.UtcNow.Ticks && o.OrigTo - o.OrigFrom >= TimeSpan.TicksPerHour);
			var start = from = new DateTime(session.OrigFrom, DateTimeKind.Utc);
			foreach (int m in Enumerable.Range(20, 10))
			{
				data.AddTick(new TickQuote(50 + 0.5f * m, 0, 0, 100, start.AddMinutes(m).Ticks));     // as the feed streams a trade
				data.Notify();
			}
			return qrm.Chart;
		}

		// the standard colour scheme: a symbol down on its previous close has its Change drawn in the negative style's red
		[Fact]
		public void Grid_StandardScheme_DrawsAFallInTheNegativeStyle()
		{
			var port = new PortfolioSimple("Fallen") { StreamerID = "YAHOO", QuotesActive = true };
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem("FALLN"), true);
			var sd = feed.Store.AddSymbolItem(new MTSymbol("FALLN"));
			sd.PrevClose = 52;
			sd.Last = 51;     // as the feed's quote
			var grid = Open(port, false);
			Assert.True(Pump(() => Rows(grid)().Any(q => q.GridSymbol.Symbol == "FALLN")), "the symbol's row");
			C1.Win.C1FlexGrid.CellStyle drawn = null;
			win.Invoke((Action)(() => { int chg = grid.Grid.Cols["CHANGE"].Index;
				grid.Grid.OwnerDrawCell += (o, e) => { if (e.Col == chg && e.Row >= grid.Grid.Rows.Fixed) drawn = e.Style; };   // after the grid's own handler
				using (var bmp = new System.Drawing.Bitmap(grid.Grid.Width, grid.Grid.Height)) grid.Grid.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height)); }));
			Assert.Equal(System.Drawing.Color.Red.ToArgb(), drawn?.ForeColor.ToArgb());
		}

		// another window's thread ending (its exit frees the pens, brushes and fonts Paintbox handed out) leaves this grid's styles whole: its live rows paint without errors
		[Fact]
		public void Grid_PaintsItsLiveRows_AfterAnotherWindowsThreadEnds()
		{
			var port = new PortfolioSimple("Painted") { StreamerID = "YAHOO", QuotesActive = true };
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem("ACME") { QTY = 10, Paid = 50 }, true);
			var grid = Open(port, true);
			Assert.True(Pump(() => Rows(grid)().Any(q => !(q is TotalQuoteRowManager) && q.SymbolData?.Last > 0)), "a live row");
			var other = new Thread(Paintbox.StaticDispose);        // as MTManagedWindow.OnThreadExit on a closed window's thread
			other.Start();
			other.Join();

			int thread = (int)win.Invoke((Func<int>)(() => Thread.CurrentThread.ManagedThreadId));
			var errors = new List<string>();
			MTError.OnErrorHandler onError = e => { if (Thread.CurrentThread.ManagedThreadId == thread) lock (errors) errors.Add(e.Details); };
			MTError.OnError += onError;
			try
			{
				win.Invoke((Action)(() => { using (var bmp = new System.Drawing.Bitmap(grid.Grid.Width, grid.Grid.Height))
					grid.Grid.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height)); }));
			}
			finally { MTError.OnError -= onError; }
			Assert.Empty(errors);
		}

		// a saved paintbar run as a scan over the portfolio on the daily history its symbols hold: the result column per row
		[Fact]
		public void Scan_RunsThePaintbarOnEachRowsHistory_FillsItsResultColumn()
		{
			var result = StartUpScan(new PortfolioSimple("Scanned") { StreamerID = "YAHOO" }, "RISE", "FALL", out var grid);
			Assert.True(Pump(() => result("RISE") == "1.75"), $"RISE's last close is up 1.75: '{result("RISE")}'");
			Assert.True(Pump(() => string.IsNullOrEmpty(result("FALL"))), $"FALL's last close is down: '{result("FALL")}'");
			// each row's paintbar gets the definition's started and notify texts, each its own
			var paintbar = Rows(grid)().First(q => q.GridSymbol.Symbol == "RISE").Scan.PB.ThePaintbar;
			Assert.Equal((grid.ScanManager.ScanStartedString, grid.ScanManager.ScanNotifyString), (paintbar.ScanStarted, paintbar.ScanNotifyJSON));
		}

		// a scan running in a watchlist, Display Type Tiles and back to Grid: the scan's result column shows again, with its values
		[Fact]
		public void Scan_TilesThenGrid_KeepsTheResultColumn()
		{
			var result = StartUpScan(new PortfolioWatchlist("ScannedTiles") { StreamerID = "YAHOO" }, "TRISE", "TFALL", out var grid);
			Assert.True(Pump(() => result("TRISE") == "1.75"), $"TRISE's result: '{result("TRISE")}'");
			foreach (var type in new[] { BaseQuoteGridDisplayType.TileSimple, BaseQuoteGridDisplayType.Grid })
				win.Invoke((Action)(() => grid.SetDisplayType(type, true)));      // as the Display Type list's pick
			Func<bool> shown = () => (bool)win.Invoke((Func<bool>)(() => grid.Grid.Cols.Contains(MTColumns.idScanResult(0, 0)) && grid.Grid.Cols[MTColumns.idScanResult(0, 0)].Visible));
			Assert.True(Pump(() => shown() && result("TRISE") == "1.75"), $"the result column shown ({shown()}) with TRISE's result: '{result("TRISE")}'");
		}

		/// <summary>the paintbar UPSCAN (the last close's rise) started as a scan over the port's rows, one rising and one falling over 4 days of history; the result column's text by symbol</summary>
		Func<string, string> StartUpScan(PortfolioBase port, string rise, string fall, out BaseQuoteGridUC grid)
		{
			var def = new ChartPaintbarDefinition { ID = "UPSCAN", Name = "Up close", NumScanResults = 1, NeedsCandles = true,
				Code = "if (Close[0] > Close[1]) SetScanResult(Close[0] - Close[1]);\r\n" };
			Directory.CreateDirectory(MTSettings.PaintbarDefPath);
			def.Save(false);
			PRIRONOR.Tests.Charts.SignedIn.AsAppStart();                 // the default colour set the scan's paintbar takes
			MTSettings.CurrentApp.InitPaintbars();                       // as App's start: the paintbar folder read into Indicator.AvailablePaintbars
			MTSettings.CurrentApp.InitPaintbarsWait();
			MTSettings.Portfolios.Add(port);
			var day = DateTime.UtcNow.Date.AddDays(-5);
			foreach (var s in new[] { (rise, new[] { 10f, 11, 10.5f, 12.25f }), (fall, new[] { 10f, 12, 13, 12.5f }) })
			{
				port.AddSymbol(new PortItem(s.Item1), true);
				var sd = feed.Store.AddSymbolItem(new MTSymbol(s.Item1));
				sd.SaveHistQuotes(s.Item2.Select((c, i) => new HistQuote(1000, day.AddDays(i), c, c + 1, c - 1, c)).ToArray());
				sd.LoadHistQuotes();
			}
			var g = grid = Open(port, false);
			var rows = Rows(g);
			Func<string, QuoteRowManager> row = sym => rows().FirstOrDefault(q => q.GridSymbol.Symbol == sym);
			Assert.True(Pump(() => row(rise) != null && row(fall) != null), "a row per symbol");

			g.ScanManager.IsHistorical = true;
			Assert.True(g.ScanManager.Start("UPSCAN", MTScanDisplayType.Display, autoBackfill: false));
			Assert.True(Pump(() => g.ScanManager.StartFinished), "scan started");
			return sym => (string)win.Invoke((Func<string>)(() => row(sym)?.Row is C1.Win.C1FlexGrid.Row r && r.Index >= 0 ?
				g.Grid.GetDataDisplay(r.Index, g.Grid.Cols.IndexOf(MTColumns.idScanResult(0, 0))) : null));
		}

		// the vendor's built-in scans (as the quiet update brings them) on an intraday portfolio when the feed has no bar since the
		// last day's: each compares that day's close with the day before's, a bar each, and shows the rise or fall in percent
		[Fact]
		public void BuiltInDayScans_WithoutTodaysBars_CompareTheLastDayWithTheDayBefore()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "PRIRONOR.sln"))) root = Path.GetDirectoryName(root);
			Directory.CreateDirectory(MTSettings.PaintbarGlobalDefPath);
			foreach (var f in Directory.GetFiles(Path.Combine(root, "stubs", "VendorServices", "updates", "Paintbars")))
				File.Copy(f, Path.Combine(MTSettings.PaintbarGlobalDefPath, Path.GetFileName(f)), true);
			PRIRONOR.Tests.Charts.SignedIn.AsAppStart();
			MTSettings.CurrentApp.InitPaintbars();
			MTSettings.CurrentApp.InitPaintbarsWait();
			var port = new PortfolioSimple("DayScans") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			foreach (var (sym, close) in new[] { ("DAYUP", 21f), ("DAYDN", 19f) })
			{
				port.AddSymbol(new PortItem(sym), true);
				var sd = feed.Store.AddSymbolItem(new MTSymbol(sym));
				var days = new PRIRONOR.Charting.ChartDataObject("T", sd, true) { NumDays = 2, ShowExtendedHours = MTSettings.CHART_ShowExtendedHours };
				days.FullRecalc(false);                                  // the last two sessions begun, as the scan's chart counts them
				sd.AddTick(new TickQuote(20, 19.99f, 20.01f, 100, days.Offsets.First().OrigFrom));
				sd.AddTick(new TickQuote(close, close - 0.01f, close + 0.01f, 100, days.Offsets.Last().OrigFrom));
			}
			var grid = Open(port, false);
			var rows = Rows(grid);
			Func<string, string> result = sym => (string)win.Invoke((Func<string>)(() =>
				grid.Grid.GetDataDisplay(rows().First(q => q.GridSymbol.Symbol == sym).Row.Index, grid.Grid.Cols.IndexOf(MTColumns.idScanResult(0, 0)))));
			Assert.True(Pump(() => rows().Count(q => q.GridSymbol.Symbol.StartsWith("DAY")) == 2), "a row per symbol");
			grid.ScanManager.BackfillSourceID = "YAHOO";                  // as the window's START picks it
			foreach (var (scan, sym) in new[] { ("CPT_UpDay", "DAYUP"), ("CPT_DownDay", "DAYDN") })
			{
				Assert.True(grid.ScanManager.Start(scan, MTScanDisplayType.Display, autoBackfill: true));
				Assert.True(Pump(() => grid.ScanManager.StartFinished && result(sym) == "5.00"), $"{scan}: {sym} moved 5%: '{result(sym)}'");
				grid.ScanManager.Stop();
			}
		}
		static object Field(object o, string name) => typeof(PortfolioWindow).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

		// the scan's Intraday/Daily switch shows on the ribbon, and a click on Daily turns the scan to daily data
		[Fact]
		public void ScanDailyClickedOnTheRibbon_ScansDailyData()
		{
			var port = new PortfolioSimple("ScanDaily") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			Open(port, false);
			win.Invoke((Action)(() =>
			{
				win.Width = 3000;
				var ribbon = (C1.Win.C1Ribbon.C1Ribbon)PRIRONOR.Tests.Depth.DepthTests.Get(win, "Ribbon");
				var daily = Field(win, "ribScanDataHist");
				ribbon.Minimized = false;
				ribbon.SelectedTab = ((C1.Win.C1Ribbon.RibbonItem)daily).Tab;
				PRIRONOR.Tests.Ribbons.RibbonTests.Click(ribbon, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(ribbon).shown.Single(s => s.item == daily).rect);
			}));
			Assert.True((bool)Field(win, "ScanHistorical"));
		}

		// Flip's Link list picked to a colour, then Flip's Start: that colour's link group is sent the portfolio's symbols in turn
		[Fact]
		public void Flip_LinkPickedThenStarted_SendsThePortfoliosSymbolsInTurn()
		{
			var port = new PortfolioSimple("Flipped") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			foreach (var sym in new[] { "FLIPA", "FLIPB" }) port.AddSymbol(new PortItem(sym), true);
			Open(port, false);
			var link = (C1.Win.C1Ribbon.RibbonSplitButton)Field(win, "ribFlipColor");
			Assert.True(Pump(() => (int)win.Invoke((Func<int>)(() => link.Items.Count)) > 0), "Flip's colours listed (as the layout has loaded)");
			var sent = new List<string>();
			SymbolLinkChangedEventHandler linked = (s, e) => { lock (sent) sent.Add(e.NewSymbol.Symbol); };      // a window linked Red
			MTSettings.SymbolLinkMgr.Subscribe(MTLinkColor.Red, linked);
			var flip = (C1.Win.C1Ribbon.RibbonToggleButton)Field(win, "ribFlip");
			try
			{
				win.Invoke((Action)(() =>
				{
					win.Width = 3000;
					var ribbon = (C1.Win.C1Ribbon.C1Ribbon)PRIRONOR.Tests.Depth.DepthTests.Get(win, "Ribbon");
					ribbon.Minimized = false;
					ribbon.SelectedTab = link.Tab;
					PRIRONOR.Tests.Ribbons.RibbonTests.Click(ribbon, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(ribbon).shown.Single(s => s.item == link).rect);   // its arrow
					var list = ((List<WeakReference>)typeof(System.Windows.Forms.ToolStripManager).GetField("toolstrips", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null))
						.Select(r => r.Target).OfType<System.Windows.Forms.ContextMenuStrip>().SingleOrDefault(m => m.Visible);
					list?.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(i => i.Text == "Red").PerformClick();
					list?.Close();
					((C1.Win.C1Ribbon.RibbonNumericBox)Field(win, "ribFlipSeconds")).Value = 1;
					flip.Pressed = true;                                 // Start
				}));
				Assert.True(Pump(() => { lock (sent) return sent.Take(2).SequenceEqual(new[] { "FLIPA", "FLIPB" }); }), "sent: " + string.Join(",", sent));
			}
			finally
			{
				win.Invoke((Action)(() => flip.Pressed = false));        // Stop
				MTSettings.SymbolLinkMgr.Unsubscribe(MTLinkColor.Red, linked);
			}
		}

		// START pressed in the window: the portfolio keeps it (its settings are saved with it), so a restart opens it started
		[Fact]
		public void Start_IsKeptWithThePortfolio()
		{
			var port = new PortfolioSimple("Started") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem("ACME"), true);
			Open(port, false);
			win.Invoke((Action)(() =>
			{
				((C1.Win.C1Ribbon.RibbonToggleButton)Field(win, "ribToggleStart")).Pressed = true;
				typeof(PortfolioWindow).GetMethod("ribToggleStart_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(win, new object[] { null, EventArgs.Empty });
			}));
			Assert.True(port.QuotesActive);
		}

		// Index Panel ticked: the panel shows its tiles with the default columns, no error
		[Fact]
		public void IndexPanel_Ticked_ShowsItsColumns()
		{
			var port = new PortfolioSimple("Indexed") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			port.AddSymbol(new PortItem("ACME"), true);
			Open(port, false);
			var errors = new List<string>();
			MTError.OnErrorHandler onError = e => { if (e.Exception != null) lock (errors) errors.Add(e.Exception.ToString()); };
			MTError.OnError += onError;
			try
			{
				win.Invoke((Action)(() => typeof(PortfolioWindow).GetMethod("SetShowIndexPanel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(win, new object[] { true })));
				Assert.True(Pump(() => ((MTIndexPanelUC)Field(win, "_indexPanelUC"))?.Grid.Cols.Count > 1), "the panel's columns");
			}
			finally { MTError.OnError -= onError; }
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}

		// Dashboard > Alerts > Imbalances: the window opens on the imbalances' own portfolio, no error
		[Fact]
		public void Imbalances_FromTheDashboard_OpensOnItsPortfolio()
		{
			var errors = new List<string>();
			MTError.OnErrorHandler onError = e => { if (e.Exception != null) lock (errors) errors.Add(e.Exception.ToString()); };
			MTError.OnError += onError;
			MTUtil._getTimeFrame = id => new TimeFrame(id);                                      // as App's start: the US market hours the imbalance sessions follow
			try
			{
				SharedUIThread.Share();
				Assert.True(MTContentWindow.CreateInThread(typeof(PRIRONOR.Trading.ImbalanceWindow), new MTSymbol("**NA**"), storedLayout: false));     // as MTSettings.ShowImbalanceWindow, from the type's default layout
				Assert.True(Pump(() => (win = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.ToList().Select(r => r.Win).OfType<PRIRONOR.Trading.ImbalanceWindow>().FirstOrDefault(w => !w.IsClosed))?.IsLoaded == true || errors.Count > 0), "window opened");
			}
			finally { MTError.OnError -= onError; MTUtil._getTimeFrame = null; }
			Assert.True(errors.Count == 0, string.Join("\n", errors));
			Assert.Same(((PRIRONOR.Trading.ImbalanceWindow)win).ImbalancePortfolio, win.Portfolio);
		}

		/// <summary>a portfolio's window opened as the dashboard opens it; its status bar</summary>
		MTStatusBar OpenedFromTheDashboard(string name)
		{
			var port = new PortfolioSimple(name) { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(port.PortID), storedLayout: false));     // as the dashboard's Open Portfolio, from the type's default layout
			Assert.True(Pump(() => (win = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.ToList().Select(r => r.Win).OfType<PortfolioWindow>().FirstOrDefault(w => !w.IsClosed))?.IsLoaded == true), "window opened");
			return (MTStatusBar)Field(win, "StatusBar");
		}

		/// <summary>the status bar painted at its size: the items it shows and where</summary>
		List<(C1.Win.C1Ribbon.RibbonItem item, System.Drawing.Rectangle rect)> Shown(MTStatusBar bar) => (List<(C1.Win.C1Ribbon.RibbonItem, System.Drawing.Rectangle)>)win.Invoke((Func<object>)(() =>
		{
			using (var bmp = new System.Drawing.Bitmap(bar.Width, bar.Height))
			using (var g = System.Drawing.Graphics.FromImage(bmp))
				typeof(System.Windows.Forms.Control).GetMethod("OnPaint", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(bar, new object[] { new System.Windows.Forms.PaintEventArgs(g, bar.ClientRectangle) });
			return ((List<(C1.Win.C1Ribbon.RibbonItem, System.Drawing.Rectangle)>)PRIRONOR.Tests.Depth.DepthTests.Get(bar, "shown")).ToList();
		}));

		// opened as the dashboard opens a portfolio: its status bar shows the alert system's button
		[Fact]
		public void StatusBar_ShowsTheAlertButton()
		{
			var bar = OpenedFromTheDashboard("Alerted");
			Assert.True(Pump(() => bar.StatusAlertSystem.Visible), "the alert button");
		}

		// its status bar shows the market countdown and, after "Now:", the time
		[Fact]
		public void StatusBar_ShowsTheCountdownAndTheTime()
		{
			var bar = OpenedFromTheDashboard("Clocked");
			Assert.True(Pump(() => bar.StatusCurrentTime.Text.Length > 0), "the clock ticked");
			var shown = Shown(bar).Select(s => s.item).ToList();
			Assert.Contains(bar.StatusMarketCountdown, shown);
			Assert.Contains(bar.StatusCurrentTime, shown);
		}

		// a click on the status bar's countdown opens the menu of the timeframe it counts down by
		[Fact]
		public void StatusBar_CountdownClicked_OpensTheTimeframeMenu()
		{
			var bar = OpenedFromTheDashboard("Counted");
			Assert.True(Pump(() => bar.StatusMarketCountdown.Text.Length > 0), "the clock ticked");
			var countdown = Shown(bar).Single(s => s.item == bar.StatusMarketCountdown).rect;
			win.Invoke((Action)(() => PRIRONOR.Tests.Ribbons.RibbonTests.Click(bar, countdown)));
			Assert.True(Pump(() => (bool)win.Invoke((Func<bool>)(() => win.TimeframeMenu.Visible))), "the timeframe menu");
			win.Invoke((Action)win.TimeframeMenu.Close);
		}

		// a layout with the index panel shown (a restart): the panel shows its symbols' tiles
		[Fact]
		public void IndexPanel_FromALayout_ShowsItsTiles()
		{
			var port = new PortfolioSimple("IndexedLayout") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			var layout = new MTLayoutPortfolio { Type = typeof(PortfolioWindow), ClassType = typeof(PortfolioWindow).FullName, Symbol = new MTSymbol(port.PortID), ShowIndexPanel = true, IndexPanelLayout = new MTIndexPanelLayout { Symbols = "ACME", StreamerID = "YAHOO" } };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(PortfolioWindow), null, true, null, layout));
			Assert.True(Pump(() => (win = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.ToList().Select(r => r.Win).OfType<PortfolioWindow>().FirstOrDefault(w => !w.IsClosed))?.IsLoaded == true), "window opened");
			Assert.True(Pump(() => (string)win.Invoke((Func<string>)(() => ((MTIndexPanelUC)Field(win, "_indexPanelUC"))?.GetTileSymbols())) == "ACME"), "ACME's tile");
		}

		// a row picked, the Portfolio group's launcher opens the portfolio editor on the window's portfolio with that row's symbol picked
		[Fact]
		public void PortfolioLauncherClicked_OpensTheEditorOnThePickedRow()
		{
			var port = new PortfolioSimple("Edited") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			foreach (var sym in new[] { "EDITA", "EDITB" }) port.AddSymbol(new PortItem(sym), true);
			var grid = Open(port, false);
			Assert.True(Pump(() => Rows(grid)().Count(q => q.GridSymbol.Symbol.StartsWith("EDIT")) == 2), "a row per symbol");
			try
			{
				win.Width = 3000;
				grid.Grid.Row = Rows(grid)().Single(q => q.GridSymbol.Symbol == "EDITB").Row.Index;
				var ribbon = (C1.Win.C1Ribbon.C1Ribbon)PRIRONOR.Tests.Depth.DepthTests.Get(win, "Ribbon");
				var group = Field(win, "ribGroupPortfolio");
				ribbon.Minimized = false;
				PRIRONOR.Tests.Ribbons.RibbonTests.Click(ribbon, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(ribbon).shown.Single(s => s.item == group).rect);
				Assert.True(Pump(() => MTSettings.CurrentPortEditor?.IsHandleCreated == true), "the editor opened");
				var rows = (System.Windows.Forms.DataGridView)PRIRONOR.Tests.Depth.DepthTests.Get(MTSettings.CurrentPortEditor, "gridItems");
				Assert.Same(port, PRIRONOR.Tests.Depth.DepthTests.Get(MTSettings.CurrentPortEditor, "Editing"));
				Assert.Equal("EDITB", rows.SelectedRows.Cast<System.Windows.Forms.DataGridViewRow>().Single().Cells["SYMBOL"].Value);
			}
			finally { MTSettings.CurrentPortEditor?.Close(); }
		}

		// the ribbon's Chart Period > Custom ... opens the grid's custom period editor
		[Fact]
		public void RibbonChartPeriodCustomClicked_OpensTheCustomPeriodEditor()
		{
			var port = new PortfolioSimple("CustomPeriod") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			var grid = Open(port, false);
			var menu = (C1.Win.C1Ribbon.RibbonMenu)Field(win, "ribChartPeriod");
			Assert.True(Pump(() => menu.Items.Any(i => i.Text == "Custom ...")), "the menu populated");
			win.Invoke((Action)(() => menu.Items.Single(i => i.Text == "Custom ...").PerformClick()));
			var host = (System.Windows.Forms.Form)PRIRONOR.Tests.Depth.DepthTests.Get(grid, "custPeriodHost");
			Assert.NotNull(host);
			win.Invoke((Action)host.Close);
		}

		// the custom period editor's Daily unit is the one the grid applies: 3 typed there reads "3 months" on the ribbon
		[Fact]
		public void CustomPeriodDaily_ShowsTheUnitTheGridApplies()
		{
			var port = new PortfolioSimple("CustomPeriodDaily") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			var grid = Open(port, false);
			var menu = (C1.Win.C1Ribbon.RibbonMenu)Field(win, "ribChartPeriod");
			Assert.True(Pump(() => menu.Items.Any(i => i.Text == "Custom ...")), "the menu populated");
			win.Invoke((Action)(() => menu.Items.Single(i => i.Text == "Custom ...").PerformClick()));
			var host = (WinHost)PRIRONOR.Tests.Depth.DepthTests.Get(grid, "custPeriodHost");
			string unit = (string)win.Invoke((Func<string>)(() =>
			{
				var editor = (ChartPeriodInlineCustSelector)host.Editor;
				((System.Windows.Forms.RadioButton)PRIRONOR.Tests.Depth.DepthTests.Get(editor, "_rbHist")).PerformClick();
				((System.Windows.Forms.NumericUpDown)PRIRONOR.Tests.Depth.DepthTests.Get(editor, "_value")).Value = 3;
				string u = ((System.Windows.Forms.Label)PRIRONOR.Tests.Depth.DepthTests.Get(editor, "_unit")).Text;
				((System.Windows.Forms.IButtonControl)host.btOK).PerformClick();
				return u;
			}));
			Assert.True(Pump(() => menu.Text == "Chart Period: 3 " + unit), menu.Text + " after 3 " + unit);
		}

		// the scan chart's Custom frequency box closed with OK, nothing changed, sets the scan frequency the box shows
		[Fact]
		public void ScanCustomFrequencyClosedUnchanged_AppliesTheValueItShows()
		{
			var port = new PortfolioSimple("ScanCustomFreq") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			Open(port, false);
			var host = (WinHost)win.Invoke((Func<object>)(() =>
			{
				typeof(PortfolioWindow).GetMethod("ShowCustFrequency", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(win, null);
				return Field(win, "custFreqHost");
			}));
			decimal shown = (decimal)win.Invoke((Func<object>)(() => ((System.Windows.Forms.NumericUpDown)host.Editor.Controls[0]).Value));
			win.Invoke((Action)(() => ((System.Windows.Forms.IButtonControl)host.btOK).PerformClick()));
			Assert.True(Pump(() => ((ChartFrequency)Field(win, "ScanChartFreq")).Value == (double)shown), shown + " shown");
		}

		// in a narrow window the Data group's launcher, in the group dropped down from its fold, closes the drop-down and opens the Sources
		// settings on the grid's source; the Index Panel tab's Source launcher then on the index panel's
		[Fact]
		public void DataAndIndexSourceLaunchersClicked_OpenTheSourcesOnTheirSources()
		{
			var port = new PortfolioSimple("Sourced") { StreamerID = "FEED" };
			MTSettings.Portfolios.Add(port);
			var layout = new MTLayoutPortfolio { Type = typeof(PortfolioWindow), ClassType = typeof(PortfolioWindow).FullName, Symbol = new MTSymbol(port.PortID), ShowIndexPanel = true, IndexPanelLayout = new MTIndexPanelLayout { Symbols = "ACME", StreamerID = "YAHOO" } };
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(typeof(PortfolioWindow), null, true, null, layout));
			Assert.True(Pump(() => (win = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.ToList().Select(r => r.Win).OfType<PortfolioWindow>().FirstOrDefault(w => !w.IsClosed))?.IsLoaded == true), "window opened");
			var ribbon = (C1.Win.C1Ribbon.C1Ribbon)PRIRONOR.Tests.Depth.DepthTests.Get(win, "Ribbon");
			ribbon.Minimized = false;
			Func<string> site = () => MTSettings.CurrentSettingsWindow != null && PRIRONOR.Tests.Depth.DepthTests.Get(MTSettings.CurrentSettingsWindow, "CurrentPage") is PRIRONOR.SettingsUI.SettingsSourcesConfigure page
				? (PRIRONOR.Tests.Depth.DepthTests.Get(page, "SelectedSite") as PRIRONOR.RScriptBase.SiteSettingsGeneric)?.ID : null;
			try
			{
				win.Width = 500;
				var data = (C1.Win.C1Ribbon.RibbonGroup)Field(win, "ribGroupData");
				PRIRONOR.Tests.Ribbons.RibbonTests.Click(ribbon, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(ribbon).folded.Single(f => f.group == data).rect);
				var drop = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().SelectMany(f => f.Controls.Cast<System.Windows.Forms.Control>()).Single(c => c.GetType().Name == "RibbonGroupsDropDown");
				PRIRONOR.Tests.Ribbons.RibbonTests.Click(drop, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(drop).shown.Single(s => s.item == data).rect);
				Assert.True(drop.IsDisposed, "the drop-down closed");
				Assert.True(Pump(() => MTSettings.CurrentSettingsWindow?.IsHandleCreated == true && site() == "FEED"), "the grid's source: " + site());
				win.Width = 3000;
				var index = Field(win, "ribGroupIndexSource");
				ribbon.SelectedTab = (C1.Win.C1Ribbon.RibbonTab)Field(win, "ribbonTabIndex");
				PRIRONOR.Tests.Ribbons.RibbonTests.Click(ribbon, PRIRONOR.Tests.Ribbons.RibbonTests.Paint(ribbon).shown.Single(s => s.item == index).rect);
				Assert.True(Pump(() => site() == "YAHOO"), "the index panel's source: " + site());
			}
			finally { MTSettings.CurrentSettingsWindow?.Close(); }
		}

		// the dashboard's Windows tab lists the open windows
		[Fact]
		public void DashboardWindowsTab_ListsTheOpenWindows()
		{
			var port = new PortfolioSimple("Listed") { StreamerID = "YAHOO" };
			MTSettings.Portfolios.Add(port);
			Open(port, false);
			using (var dash = new MTDashboard(null, null))
			{
				var list = AllControls(dash).OfType<C1.Win.C1FlexGrid.C1FlexGrid>().First(g => g.GetType().Name == "WindowListGrid");
				Assert.True(Pump(() => list.Rows.Count > list.Rows.Fixed), "a row per window");
			}
		}

		// a logo hidden from its menu comes back by the dashboard's View > Show Floating Logo
		[Fact]
		public void HiddenLogo_ShownAgainFromTheDashboardsViewMenu()
		{
			var logo = new FloatingLogo();   // as App's start makes it, with its dashboard
			try
			{
				Assert.True(Pump(() => logo.IsReady), "logo and dashboard made");
				var logoWin = logo.GetLogoWin();
				MTSettings.ShowFloatingLogo = false;    // as the logo's Hide Floating Logo
				logo.Visible = false;
				Assert.True(Pump(() => !(bool)logoWin.Invoke((Func<bool>)(() => logoWin.Visible))), "logo hidden");
				var item = (System.Windows.Forms.ToolStripMenuItem)typeof(DashboardUC).GetField("showFloatingLogoToolStripMenuItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(logo.Dashboard.dashboardUC);
				logo.Dashboard.Invoke((Action)item.PerformClick);
				Assert.True(Pump(() => (bool)logoWin.Invoke((Func<bool>)(() => logoWin.Visible))), "logo shown again");
			}
			finally { logo.Close(); }
		}

		// a right click on the logo opens its menu
		[Fact]
		public void Logo_RightClicked_OpensItsMenu()
		{
			Assert.NotNull(MTSettings.StoredWindows);	// the user's settings read, as the sign-in leaves them
			var logo = new FloatingLogo();
			try
			{
				Assert.True(Pump(() => logo.IsReady), "logo and dashboard made");
				var logoWin = logo.GetLogoWin();
				logoWin.Invoke((Action)(() => typeof(System.Windows.Forms.Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.Invoke(logoWin, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, 10, 10, 0) })));
				var menu = typeof(FloatingLogo).GetField("_notifyPopupMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				Assert.True(Pump(() => (bool)logoWin.Invoke((Func<bool>)(() => (menu.GetValue(logo) as System.Windows.Forms.ToolStripDropDown)?.Visible == true))), "the logo's menu opened");
			}
			finally { logo.Close(); }
		}

		// a right-click on a dashboard tile offers to hide it, and the offer hides the tile
		[Fact]
		public void DashboardTile_RightClicked_OffersToHideIt()
		{
			using (var dash = new MTDashboard(null, null))
			{
				dash.Show();
				var tiles = AllControls(dash).OfType<C1.Win.C1Tile.C1TileControl>().First();
				var tile = tiles.Groups.SelectMany(g => g.Tiles).First(t => t.Visible && t.Tag is string);
				var at = tiles.PointToClient(dash.PointToScreen(C1.Win.C1Tile.C1TileExtensions.GetTileLocation(tile)));
				typeof(System.Windows.Forms.Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.Invoke(tiles, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, at.X + 4, at.Y + 4, 0) });
				var menu = (System.Windows.Forms.ContextMenuStrip)typeof(DashboardUC).GetField("_hideTileMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dash.dashboardUC);
				Assert.True(menu != null && menu.Visible, "the tile's menu opened");
				menu.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(i => i.Text == "Hide Tile: " + tile.Text).PerformClick();
				Assert.False(tile.Visible);
			}
		}

		// the dashboard's View > Small Tiles shrinks its tiles at once, and a second click gives them back their size
		[Fact]
		public void DashboardSmallTiles_ResizeTheTilesAtOnce()
		{
			using (var dash = new MTDashboard(null, null))
			{
				dash.Show();
				var tile = AllControls(dash).OfType<C1.Win.C1Tile.C1TileControl>().First().Groups.SelectMany(g => g.Tiles).First(t => t.Visible);
				var large = new System.Drawing.Size(tile.Width, tile.Height);
				var item = (System.Windows.Forms.ToolStripMenuItem)typeof(DashboardUC).GetField("useSmallTilesToolStripMenuItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dash.dashboardUC);
				item.PerformClick();
				Assert.True(tile.Width < large.Width && tile.Height < large.Height, $"small tiles: {tile.Width}x{tile.Height}, large {large}");
				item.PerformClick();
				Assert.Equal(large, new System.Drawing.Size(tile.Width, tile.Height));
			}
		}

		static IEnumerable<System.Windows.Forms.Control> AllControls(System.Windows.Forms.Control c) =>
			c.Controls.Cast<System.Windows.Forms.Control>().SelectMany(x => new[] { x }.Concat(AllControls(x)));

		// a layout loaded again while its window is open: the window is reused, not opened twice
		[Fact]
		public void LayoutLoadedTwice_KeepsOneWindow()
		{
			var news = new MTLayoutNews { Type = typeof(NewsWindow), ClassType = typeof(NewsWindow).FullName, Symbol = new MTSymbol("*ALL*"), InstanceID = 1 };
			Func<List<NewsWindow>> open = () => PRIRONOR.RegWin.MTManagedWindow.RegWinManager.ToList().Select(r => r.Win).OfType<NewsWindow>().Where(w => !w.IsClosed).ToList();
			SharedUIThread.Share();
			try
			{
				for (int i = 0; i < 2; i++)
				{
					Assert.True(MTContentWindow.CreateInThread(typeof(NewsWindow), null, true, null, news));     // as App opens a layout's windows
					Assert.True(Pump(() => open().Count > 0 && open().All(w => w.IsLoaded)), "news opened");
				}
				Thread.Sleep(500);
				Assert.Single(open());
			}
			finally { foreach (var w in open()) w.Invoke((Action)w.Close); }
		}
	}
}
