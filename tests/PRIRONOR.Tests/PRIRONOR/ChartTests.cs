using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Charts
{
	/// <summary>
	/// A signed-in user as the charts read it: the user's folders under a temp folder (XDG paths), a user
	/// name and a crypt key (what sign-in sets), and a tick store (SData) there.
	/// </summary>
	public class SignedIn : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "prironor001_" + Guid.NewGuid().ToString("N"));
		public readonly SData Store;
		readonly string[] oldEnv;
		readonly PRIRONOR.RegWin.IMainApp oldRegApp;
		readonly MTColor.GetColorFromCode oldColors;
		static readonly string[] envNames = { "XDG_DATA_HOME", "XDG_CONFIG_HOME" };
		internal const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;

		/// <summary>Runs the test thread's messages until done holds or ms pass.</summary>
		internal static bool Pump(Func<bool> done, int ms = 10000)
		{
			for (var end = DateTime.UtcNow.AddMilliseconds(ms); !done() && DateTime.UtcNow < end; System.Threading.Thread.Sleep(20))
				Application.DoEvents();
			return done();
		}

		public SignedIn()
		{
			Directory.CreateDirectory(Folder);
			oldEnv = envNames.Select(Environment.GetEnvironmentVariable).ToArray();
			UserKeyStore.Keep();
			SharedUIThread.HoldNotifier();
			foreach (var n in envNames) Environment.SetEnvironmentVariable(n, Path.Combine(Folder, n));
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			Directory.CreateDirectory(MTSettings.UserLocalDataPath);
			Directory.CreateDirectory(MTSettings.AppDataPath);
			oldRegApp = PRIRONOR.RegWin.RegWinManager.App;
			oldColors = MTColor.GetSettingsColor;
			AsAppStart();
			MTSettings.AppAccount.Username = "tester";
			MTSettings.AccountCryptObj = new CryptoCLEAR { CryptKey = "k" };
			Store = new SData(Folder, "ticks.mmf", false) { AppVersion = new Version(1, 0, 9000, 1) };
			Store.CreateMMF();
		}

		/// <summary>What App's start sets up that chart windows use: the window registry (App's too), colours, the default colour set, the trade manager.</summary>
		public static void AsAppStart()
		{
			PRIRONOR.RegWin.RegWinManager.App = MTSettings.CurrentApp;
			if (PRIRONOR.RegWin.MTManagedWindow.RegWinManager == null) new PRIRONOR.RegWin.RegWinManager();
			MTSettings.CurrentApp.RWinManager = PRIRONOR.RegWin.MTManagedWindow.RegWinManager;
			MTColor.GetSettingsColor = MTSettings.CurrentApp.GetColorFromCode;
			var sets = (ChartColorSets)typeof(App).GetProperty("ChartColorSets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MTSettings.CurrentApp);
			if (sets.Count == 0 || sets["DEFAULT"] == null) sets.Items.Add(new ChartColorSet { NodeID = "DEFAULT", Name = "System Default" });
			if (MTTradeManager.Current == null) MTTradeManager.Current = new MTTradeManager();
		}

		public void Dispose()
		{
			SharedUIThread.End();
			Store.CloseMMF();
			MTSettings.ClearUserConfig();
			PRIRONOR.RegWin.RegWinManager.App = oldRegApp;
			MTColor.GetSettingsColor = oldColors;
			MTSettings.AccountCryptObj = null;
			MTSettings.AppAccount.Username = null;
			for (int i = 0; i < envNames.Length; i++) Environment.SetEnvironmentVariable(envNames[i], oldEnv[i]);
			try { Directory.Delete(Folder, true); } catch { }
		}
	}

	[Collection("SData")]
	public class ChartDataTests : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		public void Dispose() => user.Dispose();

		static void Tick(SymbolData sd, long t, float price, double vol = 100) =>
			Assert.True(sd.AddTick(new TickQuote(price, price - 0.01f, price + 0.01f, vol, t)));

		/// <summary>An intraday data object over the symbol's last two sessions, with its sessions worked out.</summary>
		ChartDataObject Intraday(SymbolData sd, MTChartType type, long candleSize)
		{
			var cdo = new ChartDataObject("T", sd, true) { NumDays = 2, ChartType = type, CandleSize = candleSize };
			cdo.FullRecalc(false);
			Assert.Equal(2, cdo.Offsets.Length);
			return cdo;
		}

		[Fact]
		public void OneMinuteCandles_FromTicks_CloseTheGapBetweenSessions_AndFollowNewTicks()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			var cdo = Intraday(sd, MTChartType.Candlestick, TimeSpan.TicksPerMinute);
			long a = cdo.Offsets[0].OrigFrom, b = cdo.Offsets[1].OrigFrom, s = TimeSpan.TicksPerSecond;
			Tick(sd, a + 10 * s, 10); Tick(sd, a + 20 * s, 12); Tick(sd, a + 30 * s, 9); Tick(sd, a + 70 * s, 11);
			Tick(sd, b + 5 * s, 20);
			int updates = 0; bool full = false;
			cdo.Updated += (f, d) => { updates++; full = f; };
			cdo.FullRecalc();

			var c = cdo.ChartCandles;
			Assert.Equal(3, c.Count);
			Assert.Equal(new double[] { 10, 12, 9, 9 }, new[] { c[0].Open, c[0].High, c[0].Low, c[0].Close });
			Assert.Equal(11, c[1].Close);
			Assert.Equal(c[0].Timestamp + 60000, c[1].Timestamp);
			// the second session's first candle starts where the first session ended on the chart
			Assert.Equal(cdo.Offsets[0].ChartTo / 10000, c[2].Timestamp);
			Assert.Equal(b, c[2].OrigTimestamp);
			Assert.True(c[2].IsFirstInOffset);
			Assert.Equal((1, true), (updates, full));

			// a new tick in the last minute moves the last candle only
			Tick(sd, b + 40 * s, 25);
			cdo.UpdateRecalc();
			Assert.Equal(3, cdo.ChartCandles.Count);
			Assert.Equal(new double[] { 20, 25, 25 }, new[] { cdo.ChartCandles[2].Open, cdo.ChartCandles[2].High, cdo.ChartCandles[2].Close });
			Assert.Equal((2, false), (updates, full));
		}

		// live ticks drawn, then the feed's backfill merges the last session's ticks in front of them: the chart shows them, each tick once
		[Fact]
		public void LiveCandle_ThenBackfill_ShowsTheEarlierCandles_LiveVolumeOnce()
		{
			user.Store.MaxStoredDays = 120; // as App.OpenSDATA sets it on a new store
			var sd = user.Store.AddSymbolItem(new MTSymbol("BFILL"));
			var cdo = new ChartDataObject("T", sd) { NumDays = 2, CandleSize = 30 * TimeSpan.TicksPerMinute };
			cdo.FullRecalc(false);
			long a = cdo.Offsets[0].OrigFrom, s = TimeSpan.TicksPerSecond;
			Tick(sd, cdo.Offsets[1].OrigFrom + 5 * s, 20); Tick(sd, cdo.Offsets[1].OrigFrom + 9 * s, 21);
			sd.Notify();
			var earlier = new List<TickQuote> { new TickQuote(10, 0, 0, 100, a + 10 * s), new TickQuote(11, 0, 0, 100, a + 2400 * s) };
			sd.MergeBackfill(MTUtil.GetTimeFrameOrDefault(sd.TimeFrameID), earlier, 2, System.Threading.CancellationToken.None,
				new PRIRONOR.RScriptBase.StreamerSymbol(sd.Symbol, null, 0, MTSettings.DefaultBackfillType, PRIRONOR.RScriptBase.StreamerSymbol.ActionType.Added, new DateTime(a)));
			Assert.Equal(new[] { (10.0, 100.0), (11, 100), (21, 200) }, cdo.ChartCandles.Select(c => (c.Close, c.Volume)));
		}

		[Fact]
		public void RenkoBricks_OneBoxEach_TurnOnlyAfterTwoBoxes()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("MSFT"));
			var cdo = Intraday(sd, MTChartType.Renko, ChartDataObject.FromRangeSizeToLong(1.0));
			long a = cdo.Offsets[1].OrigFrom, s = TimeSpan.TicksPerSecond;
			float[] prices = { 10f, 11.2f, 13.1f, 11.5f, 10.9f };
			for (int i = 0; i < prices.Length; i++) Tick(sd, a + (i + 1) * s, prices[i]);
			cdo.FullRecalc(false);

			Assert.False(cdo.ChartIsTimeBased);
			// up 10-11, 11-12, 12-13; 11.5 is not two boxes down; 10.9 is: a down brick 12-11
			Assert.Equal(new[] { (10.0, 11.0), (11, 12), (12, 13), (12, 11) }, cdo.ChartCandles.Select(k => (k.Open, k.Close)).ToArray());
			Assert.Equal(new long[] { 2, 3, 3, 5 }.Select(i => (a + i * s + cdo.Offsets[1].Offset) / 10000), cdo.ChartCandles.Select(k => k.Timestamp));

			// no box size chosen for renko yet: the chart window gives a candle size of 1, the bricks are a hundredth
			cdo.CandleSize = 1;
			cdo.FullRecalc(false);
			Assert.Equal(0.01, cdo.ChartCandles[0].Boxsize, 6);
			Assert.InRange(cdo.ChartCandles.Count, 300, 700);
		}

		[Fact]
		public void HistoricalChart_DailyBarsFromHistQuotes_LastBarFollowsTheQuote()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("IBM"));
			var today = DateTime.UtcNow.Date;
			sd.SaveHistQuotes(new[] {
				new HistQuote(1000, today.AddDays(-3), 10, 12, 9, 11),
				new HistQuote(2000, today.AddDays(-2), 11, 13, 10, 12),
				new HistQuote(3000, today.AddDays(-1), 12, 14, 11, 13) });
			sd.LoadHistQuotes();
			try
			{
				var cdo = new ChartDataObject("H", sd, true) { Intraday = false, NumDays = 30 };
				cdo.FullRecalc(false);
				Assert.Equal(new[] { 11.0, 12, 13 }, cdo.ChartCandles.Select(k => k.Close).ToArray());
				Assert.Equal(today.AddDays(-1).Ticks, cdo.ChartCandles[2].OrigTimestamp);
				Assert.Equal(3000, cdo.ChartCandles[2].Volume);
				// the chart plots daily bars by their number: the third bar is at X 2
				Assert.Equal(2, cdo.ChartOrigToX(cdo.ChartCandles[2].OrigTimestamp));

				// today's first quote opens a new daily bar, the next ones move it
				sd.TradeTimeStamp = DateTime.UtcNow;
				sd.Last = 14;
				cdo.UpdateRecalc();
				sd.Last = 16;
				cdo.UpdateRecalc();
				sd.Last = 15;
				cdo.UpdateRecalc();
				var last = cdo.ChartCandles.Last();
				Assert.Equal(4, cdo.ChartCandles.Count);
				Assert.Equal(today.Ticks, last.OrigTimestamp);
				Assert.Equal(new double[] { 14, 16, 14, 15 }, new[] { last.Open, last.High, last.Low, last.Close });
			}
			finally { sd.UnloadHistQuotes(); }
		}

		[Fact]
		public void HistoricalChart_MonthlyVwap_WeighsEachDayOfTheMonthByItsVolume()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("IBM"));
			var jan = new DateTime(2024, 1, 2);
			(long v, float c)[] days = { (100, 10), (300, 12), (600, 11), (200, 13) };
			sd.SaveHistQuotes(days.Select((d, i) => new HistQuote(d.v, jan.AddDays(i), d.c, d.c, d.c, d.c))
				.Concat(new[] { new HistQuote(500, new DateTime(2024, 2, 1), 20, 20, 20, 20), new HistQuote(100, new DateTime(2024, 2, 2), 14, 14, 14, 14) }).ToArray());
			sd.LoadHistQuotes();
			try
			{
				var cdo = new ChartDataObject("H", sd, true) { Intraday = false, NumDays = 99999 };
				cdo.FullRecalc(false);
				// passed to the indicator as the chart window passes them
				var ind = new Ind_VWAPHist { PassedHistQuotes = new Indicator.PassedHistQuotesClass(cdo.HistQuotes, false) };
				var s = PRIRONOR.Tests.Charting.Run.Calc(ind, cdo.ChartCandles, p => p[Ind_VWAPHist.ID_Period].IntValue = (int)VWAPPeriod.Monthly)[0];
				Func<int, double> at = x => Enumerable.Range(0, s.Count).Where(i => s.XValues[i] == x).Select(i => s.YValues[i]).Single();
				// Jan 4: (100 x 10 + 300 x 12 + 600 x 11) / 1000; Feb 2: (500 x 20 + 100 x 14) / 600
				Assert.Equal(11.2, at(2), 9);
				Assert.Equal(19.0, at(5), 9);
			}
			finally { sd.UnloadHistQuotes(); }
		}
	}

	[Collection("SData")]
	public partial class ChartWindowTests : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		readonly List<Form> wins = new List<Form>();
		public void Dispose()
		{
			foreach (var w in wins) if (!w.IsDisposed) w.Dispose();
			MTSettings.SDRAWClose();
			user.Dispose();
		}

		static List<ChartCandle> Candles(int n) => Enumerable.Range(0, n).Select(i =>
		{
			double c = 100 + 5 * Math.Sin(i / 3.0) + i * 0.1;
			return new ChartCandle { candlenum = i, Timestamp = i, Open = c - 0.5, High = c + 1, Low = c - 1, Close = c, PreHAClose = c, Volume = 1000 + 10 * i };
		}).ToList();

		// an indicator gets a series of each kind it declares (Band and Area as a HighLow, Bar as a Bar), and they hold values once it is calculated
		[Theory]
		[InlineData(typeof(PRIRONOR.Charting.Ind_PriceChannels), typeof(HighLow), typeof(FastLine))] // Band, Line
		[InlineData(typeof(PRIRONOR.Charting.Ind_MACDHistogram), typeof(HighLow), typeof(Bar))] // Band, Bar
		[InlineData(typeof(PRIRONOR.Charting.Ind_TwiggsMoneyFlow), typeof(HighLow), null)] // Area
		public void IndicatorOfEachSeriesKind_GetsSeries_WithValuesAfterRecalc(Type ind, Type first, Type second)
		{
			var ci = new ChartIndicator(ind, 0, true) { IsForScan = true };
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL") };
			var w = new ChartWindowIntraday(layout); wins.Add(w);
			w.LayoutParams = layout;
			ci.ConnectToChart(w, null, null, 0, false);
			ci.Indicator.ChartColors = w.ChartColors.Core; // as the chart window does after connecting
			Assert.Equal(new[] { first, second }.Where(t => t != null), ci.SeriesList.Select(x => x.GetType()));

			ci.Recalculate("T", 1, Candles(60), 1, ci.SeriesList, true);
			Assert.All(ci.SeriesList, x => Assert.True(x.Count > 20, ind.Name + " " + x.GetType().Name + " " + x.Count));
		}

		// an intraday chart's caption shows its symbol and quote; a Renko chart's legend its box size
		[Fact]
		public void IntradayCaption_ShowsTheSymbol_RenkoLegendTheBoxSize()
		{
			user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = typeof(ChartWindowIntraday), ClassType = typeof(ChartWindowIntraday).FullName, ChartPeriod = new ChartPeriod { DaysValue = 1 } };
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData != null), "chart loaded");
			w._setCaption();
			Assert.StartsWith("AAPL ", w.Text);
			Assert.Contains("Bid", w.Text);
			w.ChartType = MTChartType.Renko;
			Assert.Equal("0.25", w.ChartFreq.ToString());
		}

		// Copy on one chart then Paste on another: the second takes the first one's symbol, twice with two symbols
		[Fact]
		public void CopyOnAChart_PasteOnAnother_TakesItsSymbol()
		{
			ChartWindowIntraday Open(string sym)
			{
				user.Store.AddSymbolItem(new MTSymbol(sym));
				var layout = new MTLayoutChart { Symbol = new MTSymbol(sym), Type = typeof(ChartWindowIntraday), ClassType = typeof(ChartWindowIntraday).FullName, ChartPeriod = new ChartPeriod { DaysValue = 1 } };
				var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
				w.Show();
				Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData != null), sym + " chart loaded");
				return w;
			}
			var a = Open("SYNA"); var b = Open("SYNB"); var c = Open("SYNC");
			foreach (var (from, to, sym) in new[] { (a, b, "SYNA"), (c, a, "SYNC") })
			{
				Clipboard.Clear();
				from.Copy();
				Assert.True(SignedIn.Pump(() => Clipboard.ContainsImage()), "copied");
				Assert.True(to.Paste());
				Assert.True(SignedIn.Pump(() => to.StrSymbol == sym), to.StrSymbol);
			}
		}

		// drawings stored under their other spellings come back from the stored data as the right chart items
		[Fact]
		public void DrawingsSaved_AreFoundAgainAfterReopen_AsTheirChartItems()
		{
			var kinds = new[] { DrawType.Trendline, DrawType.Pitchfork, DrawType.FibonacciTrace, DrawType.Rectangle };
			foreach (var k in kinds)
			{
				var d = new DrawItem { DrawType = k };
				d.Coords[0].Y = 100; d.Coords[1].Y = 110;
				MTSettings.SDRAW.AddDrawItem("AAPL", d, 0);
			}
			MTSettings.SDRAWClose();

			var found = MTSettings.SDRAW.GetDrawItemsForSymbol("AAPL");
			Assert.Equal(string.Join(",", kinds), string.Join(",", found.Select(d => d.DrawType).OrderBy(t => Array.IndexOf(kinds, t))));
			var info = new ChartInfo(null, new MTChart(), new Transparency());
			info.GetDrawItems(found);
			Assert.Equal(new[] { typeof(ChartDrawItem_Line), typeof(ChartDrawItem_Pitchfork), typeof(ChartDrawItem_FibTrace), typeof(ChartDrawItem_Box) },
				info.ChartDrawItems.Select(i => i.GetType()).OrderBy(t => t.Name == "ChartDrawItem_Line" ? 0 : t.Name == "ChartDrawItem_Pitchfork" ? 1 : t.Name == "ChartDrawItem_FibTrace" ? 2 : 3));
			Assert.Equal(110, info.ChartDrawItems[0].Coords[1].Y);
		}

		static object Call(object o, string name, params object[] args) => typeof(ChartWindow).GetMethod(name, SignedIn.Any).Invoke(o, args);

		/// <summary>An intraday chart of AAPL over ticks of its last session, shown once it has candles.</summary>
		ChartWindowIntraday ShownChart(PRIRONOR.Config.MTLayoutBase layout)
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			var session = new ChartDataObject("T", sd, true);
			session.FullRecalc(false);
			for (int i = 0; i < 30; i++) sd.AddTick(new TickQuote(100 + i % 7, 99.9f, 100.1f, 100, session.Offsets.Last().OrigFrom + i * TimeSpan.TicksPerMinute));
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count > 0), "chart loaded");
			return w;
		}

		// an SMA 5 added in the indicator dialog goes on the price pane with its colour and the average of the last 5 closes; the dialog lists
		// indicators by name, and the separate pane of one removed there is gone with its chart
		[Fact]
		public void IndicatorDialog_AddsSMAOnThePricePane_RemovesAPane()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var dlg = new ChartIndSelection(true, "AAPL") { ParentChart = w };
			typeof(ChartWindow).GetField("DlgIndSelection", SignedIn.Any).SetValue(w, dlg); // as EditIndicators opens it
			var volume = new ChartIndicator(typeof(Ind_Volume), 1, true);
			volume.AssignColors(2000);
			dlg.ChartIndicators = new List<ChartIndicator> { volume }; // the chart's volume pane
			dlg.ParameterChanged += (s, e) => Call(w, "IndSelection_ParameterChanged", s, e);
			Call(w, "IndSelection_ParameterChanged", dlg, new System.ComponentModel.PropertyChangedEventArgs("Add"));
			dlg.Show(w); // not modal: its buttons work while the test goes on
			var lists = dlg.Controls.OfType<ListBox>().ToList();
			ChartInfo volumePane = w.Charts[1];
			Assert.Equal("Volume", lists[1].GetItemText(lists[1].Items[0]));

			// the list shows every item, so the pick needs no scroll: in the test host the windows have UI threads of their own,
			// and a list that scrolls there waits for an X event another thread's loop may take
			lists[0].Height = lists[0].ItemHeight * (lists[0].Items.Count + 2);
			lists[0].SelectedItem = lists[0].Items.OfType<IndicatorListMember>().First(m => m.IndicatorClass == typeof(Ind_SMA));
			dlg.Controls.OfType<Button>().First(b => b.Text == "Add >").PerformClick();
			var sma = w.Charts[0].Indicators.Single(ci => ci.Indicator is Ind_SMA);
			Assert.False(sma.ParamValues[Ind_SMA.ID_ColorThick].ColorValue.IsEmpty);
			Assert.Equal(new[] { "SMA(20)", "Volume" }, lists[1].Items.Cast<object>().Select(lists[1].GetItemText));
			sma.ParamValues[Ind_SMA.ID_Period].IntValue = 5;
			Call(w, "IndSelection_ParameterChanged", dlg, new System.ComponentModel.PropertyChangedEventArgs("Edit"));
			var closes = w.ChartData.ChartCandles.Select(c => c.Close).ToList();
			Assert.True(SignedIn.Pump(() => sma.SeriesList[0].Count > 0));
			Assert.Equal(closes.Skip(closes.Count - 5).Average(), sma.SeriesList[0].YValues[sma.SeriesList[0].Count - 1], 3);

			lists[1].SelectedIndex = 1; // Volume
			dlg.Controls.OfType<Button>().First(b => b.Text == "< Remove").PerformClick();
			Assert.Null(w.Charts[1]);
			Assert.True(volumePane.TheChart.IsDisposed);
			dlg.Dispose();
		}

		// a user's paintbar is listed in the indicator dialog; added there, it is on the price pane as a Paintbar indicator showing it and
		// marks the candles that close above their open and no others
		[Fact]
		public void IndicatorDialog_AddsAUsersPaintbar_ItMarksTheCandlesClosingAboveTheirOpen()
		{
			Directory.CreateDirectory(MTSettings.PaintbarDefPath);
			new ChartPaintbarDefinition { ID = "CLOSEUP", Name = "Close above open", Code = "if (Close[0] > Open[0]) SetColor(System.Drawing.Color.Lime);\r\n" }.Save(false);
			MTSettings.CurrentApp.InitPaintbars();
			MTSettings.CurrentApp.InitPaintbarsWait();
			var sd = user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			var session = new ChartDataObject("T", sd, true);
			session.FullRecalc(false);
			for (int i = 0; i < 30; i++)   // each minute opens at 100 and closes above it every third minute, below it otherwise
			{
				long t = session.Offsets.Last().OrigFrom + i * TimeSpan.TicksPerMinute;
				sd.AddTick(new TickQuote(100, 99.9f, 100.1f, 100, t));
				sd.AddTick(new TickQuote(i % 3 == 0 ? 101 : 99, 99.9f, 100.1f, 100, t + 30 * TimeSpan.TicksPerSecond));
			}
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } };
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count > 0), "chart loaded");
			var dlg = new ChartIndSelection(true, "AAPL") { ParentChart = w };
			typeof(ChartWindow).GetField("DlgIndSelection", SignedIn.Any).SetValue(w, dlg); // as EditIndicators opens it
			dlg.ChartIndicators = new List<ChartIndicator>();
			dlg.ParameterChanged += (s, e) => Call(w, "IndSelection_ParameterChanged", s, e);
			dlg.Show(w);
			var lists = dlg.Controls.OfType<ListBox>().ToList();
			lists[0].Height = lists[0].ItemHeight * (lists[0].Items.Count + 2);   // no scroll for the pick, as above
			lists[0].SelectedItem = lists[0].Items.OfType<PaintbarFileHeader>().Single(p => p.ID == "CLOSEUP");
			dlg.Controls.OfType<Button>().First(b => b.Text == "Add >").PerformClick();
			var pb = w.Charts[0].Indicators.Single(ci => ci.Indicator is Ind_Paintbar);
			Assert.Equal("CLOSEUP", pb.PaintbarID);
			var up = w.ChartData.ChartCandles.Where(c => c.Close > c.Open).Select(c => c.candlenum).ToList();
			Func<List<int>> marked = () => ((Ind_Paintbar)pb.Indicator).ThePaintbar?.PaintbarValues.Select(v => v.candlenum).ToList() ?? new List<int>();
			Assert.True(SignedIn.Pump(() => up.Count == 10 && marked().SequenceEqual(up)), $"{up.Count} up candles, marked: {string.Join(",", marked())}");
			dlg.Dispose();
		}

		// in the modal indicator dialog, the indicator editor's OK closes it with the edit kept, its Cancel closes it with the edit dropped
		[Fact]
		public void IndicatorDialogEditor_OKKeepsTheEdit_CancelDropsIt_BothClose()
		{
			var sma = new ChartIndicator(typeof(Ind_SMA), 0, true);
			var dlg = new ChartIndSelection(true, "AAPL") { ChartIndicators = new List<ChartIndicator> { sma } };
			var closed = new List<bool>();
			dlg.Shown += (s, e) =>
			{
				try
				{
					foreach (int period in new[] { 5, 8 })
					{
						dlg.Controls.OfType<ListBox>().Last().SelectedIndex = 0;
						dlg.Controls.OfType<Button>().First(b => b.Text == "Edit...").PerformClick();
						var host = (IndEditorHost)typeof(ChartIndSelection).GetField("_host", SignedIn.Any).GetValue(dlg);
						SignedIn.Pump(() => host.Visible);
						host.Editor.ParamValues[Ind_SMA.ID_Period].IntValue = period;
						typeof(IndEditorHost).GetMethod(period == 5 ? "OK" : "Cancel", SignedIn.Any).Invoke(host, null);
						closed.Add(SignedIn.Pump(() => host.IsDisposed));
					}
				}
				finally { dlg.Close(); }
			};
			dlg.ShowDialog();
			dlg.Dispose();
			Assert.Equal(new[] { true, true }, closed);
			Assert.Equal(5, sma.ParamValues[Ind_SMA.ID_Period].IntValue);
		}

		// in the modal indicator dialog, the VWAP histogram's editor shows its Period box above its OK and Cancel row, not behind it
		[Fact]
		public void IndicatorDialogVWAPEditor_PeriodBoxIsAboveTheButtonRow()
		{
			var vwap = new ChartIndicator(typeof(Ind_VWAPHist), 0, true);
			var dlg = new ChartIndSelection(true, "AAPL") { ChartIndicators = new List<ChartIndicator> { vwap } };
			int periodBottom = 0, rowTop = -1;
			dlg.Shown += (s, e) =>
			{
				try
				{
					dlg.Controls.OfType<ListBox>().Last().SelectedIndex = 0;
					dlg.Controls.OfType<Button>().First(b => b.Text == "Edit...").PerformClick();
					var host = (IndEditorHost)typeof(ChartIndSelection).GetField("_host", SignedIn.Any).GetValue(dlg);
					SignedIn.Pump(() => host.Visible);
					var period = host.Editor.Controls.OfType<C1.Win.C1List.C1Combo>().Single();
					var row = host.Controls.Find("btOK", true).Single().Parent;
					periodBottom = period.PointToScreen(new System.Drawing.Point(0, period.Height)).Y;
					rowTop = row.PointToScreen(System.Drawing.Point.Empty).Y;
				}
				finally { dlg.Close(); }
			};
			dlg.ShowDialog();
			dlg.Dispose();
			Assert.True(periodBottom <= rowTop, $"Period box bottom {periodBottom}, button row top {rowTop}");
		}

		// in the modal indicator dialog, a paintbar picked in the Paintbar indicator's editor builds its fields with the OK button still in its
		// row, and that OK closes the editor with the pick kept and the dialog still running
		[Fact]
		public void IndicatorDialogPaintbarEditor_PickAndOK_KeepsThePick_DialogRuns()
		{
			Directory.CreateDirectory(MTSettings.PaintbarDefPath);
			new ChartPaintbarDefinition { ID = "CLOSEUP", Name = "Close above open", Code = "if (Close[0] > Open[0]) SetColor(System.Drawing.Color.Lime);\r\n" }.Save(false);
			MTSettings.CurrentApp.InitPaintbars();
			MTSettings.CurrentApp.InitPaintbarsWait();
			var pb = new ChartIndicator(typeof(Ind_Paintbar), 0, true);
			var dlg = new ChartIndSelection(true, "AAPL") { ChartIndicators = new List<ChartIndicator> { pb } };
			bool inRow = false, closed = false, running = false;
			dlg.Shown += (s, e) =>
			{
				try
				{
					dlg.Controls.OfType<ListBox>().Last().SelectedIndex = 0;
					dlg.Controls.OfType<Button>().First(b => b.Text == "Edit...").PerformClick();
					var host = (IndEditorHost)typeof(ChartIndSelection).GetField("_host", SignedIn.Any).GetValue(dlg);
					SignedIn.Pump(() => host.Visible);
					host.Editor.Controls.Find("PBCombo", true).OfType<ComboBox>().Single().SelectedItem = "CLOSEUP";
					SignedIn.Pump(() => false, 3000);
					var ok = (Button)host.Controls.Find("btOK", true).Single();
					inRow = ok.Right <= ok.Parent.Width;
					ok.PerformClick();
					closed = SignedIn.Pump(() => host.IsDisposed);
					SignedIn.Pump(() => false, 1000);
					running = dlg.Visible;
				}
				finally { dlg.Close(); }
			};
			dlg.ShowDialog();
			dlg.Dispose();
			Assert.True(inRow && closed && running);
			Assert.Equal("CLOSEUP", pb.PaintbarID);
		}

		// a paintbar's two parameters swapped (10 and 20 become 20 and 10) give another hash, so the chart stops the alerts the old values raised
		[Fact]
		public void PaintbarParametersSwapped_GiveAnotherHash()
		{
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL") };
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			var pb = new ChartIndicator(typeof(Ind_Paintbar), 0, true);
			long Hash(int first, int second)
			{
				pb.ParamValues[Ind_Paintbar.PB_FIRST_PARAM].IntValue = first;
				pb.ParamValues[Ind_Paintbar.PB_FIRST_PARAM + 1].IntValue = second;
				return (long)Call(w, "GetHashForPaintbar", pb);
			}
			Assert.NotEqual(Hash(10, 20), Hash(20, 10));
		}

		// VScore added in the dialog to an intraday chart of two days gets its values: the last is the close less the last session's VWAP
		// in its volume-weighted SDs
		[Fact]
		public void IndicatorDialog_VScoreOnAnIntradayChart_IsTheCloseFromTheSessionsVWAPInSDs()
		{
			var days = new ChartDataObject("T", user.Store.AddSymbolItem(new MTSymbol("AAPL")), true) { NumDays = 2 };
			days.FullRecalc(false);
			for (int i = 0; i < 30; i++) days.Symbol.AddTick(new TickQuote(90 + i % 3, 89.9f, 90.1f, 100, days.Offsets[0].OrigFrom + i * TimeSpan.TicksPerMinute));
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 2 } });
			var dlg = new ChartIndSelection(true, "AAPL") { ParentChart = w };
			typeof(ChartWindow).GetField("DlgIndSelection", SignedIn.Any).SetValue(w, dlg); // as EditIndicators opens it
			var added = new ChartIndicator(typeof(Ind_VScore), 1, true); // as the dialog's Add makes it
			added.AssignColors(2000);
			dlg.ChartIndicators = new List<ChartIndicator> { added };
			Call(w, "IndSelection_ParameterChanged", dlg, new System.ComponentModel.PropertyChangedEventArgs("Add"));
			var vscore = w.Charts[1].Indicators.Single(ci => ci.Indicator is Ind_VScore);
			Assert.True(SignedIn.Pump(() => vscore.SeriesList[0].Count > 0), "VScore has values");
			double[] p = Enumerable.Range(0, 30).Select(i => 100.0 + i % 7).ToArray();
			double vwap = p.Average(), sd = Math.Sqrt(p.Average(x => x * x) - vwap * vwap);
			Assert.Equal((p.Last() - vwap) / sd, vscore.SeriesList[0].YValues[vscore.SeriesList[0].Count - 1], 3);
			Assert.Null(vscore.Indicator.IndicatorExecutionError);
			dlg.Dispose();
		}

		// VScore added in the dialog (its window disabled meanwhile) to a daily chart of 60 days opens its pane with no error: the new
		// pane's chart is drawn before its panel lays it out, at the size a new chart has
		[Fact]
		public void IndicatorDialog_VScoreOnADailyChart_OpensItsPaneWithNoError()
		{
			var days = Enumerable.Range(0, 90).Select(i => DateTime.UtcNow.Date.AddDays(i - 90)).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).Take(60);
			user.Store.AddSymbolItem(new MTSymbol("AAPL")).SaveHistQuotes(days.Select((d, i) => new HistQuote(1000, d, 100 + i % 7, 101 + i % 7, 99 + i % 7, 100 + i % 7)).ToArray());
			var hist = typeof(ChartWindow).Assembly.GetType("PRIRONOR.ChartWindowHist");
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = hist, ClassType = hist.FullName, ChartFreq = new List<ChartFrequency> { new ChartFrequency(1, MTChartFreqType.Day) },
				ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars) { BarsValue = 150 } };
			var w = (ChartWindow)Activator.CreateInstance(hist, layout); w.LayoutParams = layout; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count == 60), "chart loaded");
			var dlg = new ChartIndSelection(false, "AAPL") { ParentChart = w };
			typeof(ChartWindow).GetField("DlgIndSelection", SignedIn.Any).SetValue(w, dlg); // as EditIndicators opens it
			dlg.ChartIndicators = new List<ChartIndicator> { new ChartIndicator(typeof(Ind_VScore), 1, false) }; // as the dialog's Add makes it
			var errors = new List<string>();
			MTError.OnErrorHandler onError = e => { if (e.Code == "DrawXL") errors.Add(e.Exception?.Message); };
			MTError.OnError += onError;
			try
			{
				w.Enabled = false;
				Call(w, "IndSelection_ParameterChanged", dlg, new System.ComponentModel.PropertyChangedEventArgs("Add"));
				w.Enabled = true;
				SignedIn.Pump(() => false, 1000);
			}
			finally { MTError.OnError -= onError; }
			Assert.NotNull(w.Charts[1]);
			Assert.Empty(errors);
			dlg.Dispose();
		}

		// RSI added in the dialog to a daily chart that rises, falls, then goes sideways: its pane is shaded with the positive colour only
		// where RSI is above 70 and with the negative colour where it is under 30, not between the line and 70 elsewhere
		[Fact]
		public void IndicatorDialog_RsiPane_IsShadedOnlyAboveItsHighAndUnderItsLowLevel()
		{
			var days = Enumerable.Range(0, 200).Select(i => DateTime.UtcNow.Date.AddDays(i - 200)).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).Take(120).ToList();
			double c = 100; var closes = days.Select((d, i) => c += i % 2 == 0 ? (i < 40 ? 4 : i < 80 ? -4 : 1) : (i < 40 ? -1 : i < 80 ? 1 : -1)).ToList();
			user.Store.AddSymbolItem(new MTSymbol("AAPL")).SaveHistQuotes(days.Select((d, i) => new HistQuote(1000, d, (float)closes[i], (float)closes[i], (float)closes[i], (float)closes[i])).ToArray());
			var hist = typeof(ChartWindow).Assembly.GetType("PRIRONOR.ChartWindowHist");
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = hist, ClassType = hist.FullName, ChartFreq = new List<ChartFrequency> { new ChartFrequency(1, MTChartFreqType.Day) },
				ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars) { BarsValue = 150 } };
			var w = (ChartWindow)Activator.CreateInstance(hist, layout); w.LayoutParams = layout; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count == 120), "chart loaded");
			var dlg = new ChartIndSelection(false, "AAPL") { ParentChart = w };
			typeof(ChartWindow).GetField("DlgIndSelection", SignedIn.Any).SetValue(w, dlg); // as EditIndicators opens it
			var added = new ChartIndicator(typeof(Ind_RSI), 1, false); // as the dialog's Add makes it
			added.AssignColors(2000);
			added.ParamValues[Ind_RSI.ID_Period].IntValue = 5;
			dlg.ChartIndicators = new List<ChartIndicator> { added };
			Call(w, "IndSelection_ParameterChanged", dlg, new System.ComponentModel.PropertyChangedEventArgs("Add"));
			var rsi = w.Charts[1].Indicators.Single(ci => ci.Indicator is Ind_RSI);
			HighLow upper = (HighLow)rsi.SeriesList[0], lower = (HighLow)rsi.SeriesList[1];
			Assert.True(SignedIn.Pump(() => upper.Count == 120), "RSI has values");
			SignedIn.Pump(() => false, 1000); // the new pane laid out and drawn
			var chart = w.Charts[1].TheChart;
			using (var bmp = new System.Drawing.Bitmap(chart.Width, chart.Height))
			{
				chart.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height));
				Func<HighLow, int, System.Drawing.Color> between = (band, i) => bmp.GetPixel(band.CalcXPos(i), band.CalcYPosValue((band.HighValues[i] + band.LowValues[i]) / 2));
				int mid = Enumerable.Range(90, 30).First(i => upper.HighValues[i] > 35 && upper.HighValues[i] < 65), low = Enumerable.Range(60, 20).First(i => lower.HighValues[i] < 20);
				Assert.NotEqual(upper.HighBrush.Color.ToArgb(), between(upper, mid).ToArgb());
				Assert.Equal(lower.LowBrush.Color.ToArgb(), between(lower, low).ToArgb());
			}
			dlg.Dispose();
		}

		// a narrow daily chart of six months with its axis labels widened all the way draws its month grid with no error
		[Fact]
		public void DailyChart_NarrowWithWidestLabels_DrawsItsMonthGridWithNoError()
		{
			var days = Enumerable.Range(0, 200).Select(i => DateTime.UtcNow.Date.AddDays(i - 200)).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).Take(120);
			user.Store.AddSymbolItem(new MTSymbol("AAPL")).SaveHistQuotes(days.Select((d, i) => new HistQuote(1000, d, 100 + i % 7, 101 + i % 7, 99 + i % 7, 100 + i % 7)).ToArray());
			var hist = typeof(ChartWindow).Assembly.GetType("PRIRONOR.ChartWindowHist");
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = hist, ClassType = hist.FullName, ChartFreq = new List<ChartFrequency> { new ChartFrequency(1, MTChartFreqType.Day) },
				ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars) { BarsValue = 150 }, LabelAxisWidthAdjustment = 10 };
			var errors = new List<string>();
			MTError.OnErrorHandler onError = e => { if (e.Code == "DrawXL") errors.Add(e.Exception?.Message); };
			MTError.OnError += onError;
			try
			{
				var w = (ChartWindow)Activator.CreateInstance(hist, layout); w.LayoutParams = layout; wins.Add(w);
				w.Size = new System.Drawing.Size(260, 300);
				w.Show();
				Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count == 120), "chart loaded");
				SignedIn.Pump(() => false, 1000); // laid out and drawn
			}
			finally { MTError.OnError -= onError; }
			Assert.Empty(errors);
		}

		// the dialog lists for a chart only the indicators it can take, each name once: no daily-only one for an intraday chart, no intraday-only one for a daily chart
		[Fact]
		public void IndicatorDialog_ListsWhatItsChartCanTake_EachNameOnce()
		{
			foreach (bool intraday in new[] { true, false })
				using (var dlg = new ChartIndSelection(intraday, "AAPL"))
				{
					var listed = dlg.Controls.OfType<ListBox>().First().Items.OfType<IndicatorListMember>().ToList();
					Assert.Equal(listed.Count, listed.Select(m => m.Name).Distinct().Count());
					Assert.DoesNotContain(listed, m => m.HistOrIntraday == (intraday ? IndicatorHistOrIntraday.HistOnly : IndicatorHistOrIntraday.IntradayOnly));
					Assert.Contains(listed, m => m.IndicatorClass == (intraday ? typeof(Ind_VWAPBands) : typeof(Ind_VWAPBandsHist)));
				}
		}

		// a chart opened from a menu (from no layout of its own) starts with candles over 5 days, and its overlay paints past the chart's picture
		[Fact]
		public void ChartFromAMenu_StartsWithCandlesOverFiveDays_AndItsOverlayPaints()
		{
			var w = ShownChart(new PRIRONOR.Config.MTLayoutBase { Symbol = new MTSymbol("AAPL"), Type = typeof(ChartWindowIntraday), ClassType = typeof(ChartWindowIntraday).FullName });
			Assert.Equal(MTChartType.Candlestick, w.ChartType);
			Assert.Equal(5, w.ChartPeriod.DaysValue);
			var field = typeof(ChartWindow).GetField("VertAxisRectangle", SignedIn.Any);
			Assert.True(SignedIn.Pump(() => !((System.Drawing.Rectangle)field.GetValue(w)).IsEmpty), "overlay painted");
		}

		// the first-run layout's intraday chart opens over the last 500 candles, a period its title names
		[Fact]
		public void FirstRunLayoutChart_OpensOverARealPeriod()
		{
			var layout = MTSettings.CurrentApp.Layout_BuildInitial(new PRIRONOR.Config.MTConfigList<PRIRONOR.Config.MTLayoutBase>()).OfType<MTLayoutChart>().Single(l => l.Type == typeof(ChartWindowIntraday));
			layout.Symbol = new MTSymbol("AAPL"); // the link group's symbol
			layout.SymbolLinkColor = MTLinkColor.None;
			var w = ShownChart(layout);
			w._setCaption();
			Assert.Contains("(500 bars/1 min)", w.Text);
		}

		// a chart switched to Renko on the ribbon names its box size where its frequency was
		[Fact]
		public void RibbonRenko_LabelsTheBoxSize()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibChartTypes");
			C1.Win.C1Ribbon.RibbonMenu Menu(string name) => (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField(name, SignedIn.Any).GetValue(w);
			Menu("ribChartType").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Renko)).PerformClick();
			Assert.Equal("Chart Type: Renko", Menu("ribChartType").Text);
			Assert.Equal("Box Size: 0.25", Menu("ribFreq").Text);
		}

		// a chart type picked in the ribbon's list fills the main series with its candles: Tick OHLC as bars, and VbP Candles (plotted
		// by number), whose indicators end so the chart answers again
		[Fact]
		public void RibbonChartType_TickOHLCAndVbP_DrawTheirCandles()
		{
			var layout = MTSettings.CurrentApp.Layout_BuildInitial(new PRIRONOR.Config.MTConfigList<PRIRONOR.Config.MTLayoutBase>()).OfType<MTLayoutChart>().Single(l => l.Type == typeof(ChartWindowIntraday));
			layout.Symbol = new MTSymbol("AAPL");
			layout.SymbolLinkColor = MTLinkColor.None;
			var w = ShownChart(layout);
			Call(w, "PopulateRibChartTypes");
			var list = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribChartType", SignedIn.Any).GetValue(w);
			var main = (Candle)typeof(ChartWindow).GetField("MainCandle", SignedIn.Any).GetValue(w);
			foreach (var type in new[] { MTChartType.Tick_OHLC, MTChartType.VbP_Candles })
			{
				list.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, type)).PerformClick();
				Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == type && main.Count > 0 && main.Count == w.ChartData.ChartCandles.Count), type + " drawn");
				Assert.Equal(CandleStyles.CandleBar, main.Style);
			}
			bool answered = false;
			w.BeginInvoke((Action)(() => answered = true));
			Assert.True(SignedIn.Pump(() => answered), "the chart answers");
		}

		// a daily chart's Chart Type list offers no tick kinds (they have no daily frequency), and Renko picked there makes bricks of its
		// 0.25 box from the daily rows: 60 days rising 0.5 a day make some 120 up bricks, not 60 daily bars
		[Fact]
		public void HistoricalChartType_OffersNoTickKinds_RenkoMakesBricksFromTheDays()
		{
			var days = Enumerable.Range(0, 100).Select(i => DateTime.UtcNow.Date.AddDays(i - 100)).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).Take(60);
			user.Store.AddSymbolItem(new MTSymbol("AAPL")).SaveHistQuotes(days.Select((d, i) => new HistQuote(1000, d, 100 + i * 0.5f, 100.2f + i * 0.5f, 99.9f + i * 0.5f, 100.1f + i * 0.5f)).ToArray());
			var hist = typeof(ChartWindow).Assembly.GetType("PRIRONOR.ChartWindowHist");
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = hist, ClassType = hist.FullName, ChartFreq = new List<ChartFrequency> { new ChartFrequency(1, MTChartFreqType.Day) },
				ChartPeriod = new ChartPeriod(ChartPeriod.PeriodCategory.Last, ChartPeriod.PeriodUnit.Bars) { BarsValue = 150 } };
			var w = (ChartWindow)Activator.CreateInstance(hist, layout); w.LayoutParams = layout; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count == 60), "chart loaded");
			Call(w, "PopulateRibChartTypes");
			var list = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribChartType", SignedIn.Any).GetValue(w);
			var types = list.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Select(b => b.Tag).ToList();
			Assert.Contains(MTChartType.Renko, types);
			Assert.DoesNotContain(MTChartType.Tick_Candlestick, types);
			Assert.DoesNotContain(MTChartType.Tick_OHLC, types);
			list.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Renko)).PerformClick();
			Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == MTChartType.Renko && w.ChartData.ChartCandles.Count > 60), w.ChartData.ChartCandles.Count + " candles");
			Assert.All(w.ChartData.ChartCandles, c => Assert.Equal(0.25, c.Close - c.Open, 4));
		}

		// a chart switched to Renko on the ribbon gives its bricks the volume of the ticks that made them, for its volume pane
		[Fact]
		public void RibbonRenko_BricksCarryTheTicksVolume()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibChartTypes");
			var list = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribChartType", SignedIn.Any).GetValue(w);
			var main = (Candle)typeof(ChartWindow).GetField("MainCandle", SignedIn.Any).GetValue(w);
			list.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Renko)).PerformClick();
			Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == MTChartType.Renko && main.Count > 0 && main.Count == w.ChartData.ChartCandles.Count), "bricks drawn");
			Assert.Equal(30 * 100, w.ChartData.ChartCandles.Sum(c => c.Volume)); // the 30 ticks of 100, the last making a brick
		}

		// a Tick Candle chart of 10 ticks a candle, picked in the ribbon's lists, makes its 30 ticks 3 candles and counts down the ticks of the last
		[Fact]
		public void RibbonTickCandle_CountsItsTicksPerCandle()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibChartTypes");
			C1.Win.C1Ribbon.RibbonMenu Menu(string name) => (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField(name, SignedIn.Any).GetValue(w);
			Menu("ribChartType").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Tick_Candlestick)).PerformClick();
			Assert.True(SignedIn.Pump(() => Menu("ribFreq").Items.Cast<C1.Win.C1Ribbon.RibbonItem>().Any(i => i.Text == "10 ticks")), "tick counts listed");
			Menu("ribFreq").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(i => i.Text == "10 ticks").PerformClick();
			Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == MTChartType.Tick_Candlestick && w.ChartData.ChartCandles.Count == 3), "3 candles of 10 ticks");
			var countdown = ((ChartBoxBase[])typeof(ChartWindow).GetField("DragBoxes", SignedIn.Any).GetValue(w)).OfType<ChartBoxCountdown>().Single();
			typeof(ChartBoxCountdown).GetMethod("DoBoxStrings", SignedIn.Any).Invoke(countdown, null);
			Assert.Equal("0 / 10t", ((string[,])typeof(ChartBoxBase).GetField("BoxString", SignedIn.Any).GetValue(countdown))[0, 1]);
		}

		// a Quote box drawn on a crypto symbol leaves the price format of all other prices as it was
		[Fact]
		public void QuoteBox_OnACryptoSymbol_LeavesThePriceFormat()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			string before = MTSettings.PriceFormat;
			Assert.NotEqual(MTSettings.PriceCryptoFormat, before);
			w.ChartData.Symbol.SymbolFlags |= SymbolDataFlag.IsCryptoCurrency;
			var box = ((ChartBoxBase[])typeof(ChartWindow).GetField("DragBoxes", SignedIn.Any).GetValue(w)).OfType<ChartBoxQuote>().Single();
			try
			{
				typeof(ChartBoxQuote).GetMethod("DoBoxStrings", SignedIn.Any).Invoke(box, null);
				Assert.Equal(before, MTSettings.PriceFormat);
			}
			finally
			{
				MTSettings.PriceFormat = before;
			}
		}

		// a Period picked in the ribbon's list is the one its label names
		[Fact]
		public void RibbonPeriod_LabelsThePick()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibPeriod");
			var menu = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribPeriod", SignedIn.Any).GetValue(w);
			menu.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => b.Text == "50 bars").PerformClick();
			Assert.True(SignedIn.Pump(() => menu.Text.EndsWith(": 50 bars")), menu.Text);
		}

		// a chart switched to Tick Candle on the ribbon lists tick counts in its Frequency list, not the minutes of its candles before
		[Fact]
		public void RibbonTickCandle_ListsTickFrequencies()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibChartTypes");
			Call(w, "PopulateRibFreq");
			C1.Win.C1Ribbon.RibbonMenu Menu(string name) => (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField(name, SignedIn.Any).GetValue(w);
			Assert.Contains(Menu("ribFreq").Items.Cast<C1.Win.C1Ribbon.RibbonItem>(), i => i.Text == "15 min");
			Menu("ribChartType").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Tick_Candlestick)).PerformClick();
			Assert.True(SignedIn.Pump(() => Menu("ribFreq").Items.Cast<C1.Win.C1Ribbon.RibbonItem>().Any(i => i.Text.Contains("tick"))), "tick counts listed");
			Assert.DoesNotContain(Menu("ribFreq").Items.Cast<C1.Win.C1Ribbon.RibbonItem>(), i => i.Text.EndsWith(" min"));
		}

		// a Line Tick chart of two days given the 1 day period on the ribbon shows the last day's ticks, with time labels
		[Fact]
		public void RibbonLineTick_OneDayPeriod_ShowsTheLastDay_WithTimeLabels()
		{
			var days = new ChartDataObject("T", user.Store.AddSymbolItem(new MTSymbol("AAPL")), true) { NumDays = 2 };
			days.FullRecalc(false);
			for (int i = 0; i < 30; i++) days.Symbol.AddTick(new TickQuote(90 + i % 3, 89.9f, 90.1f, 100, days.Offsets[0].OrigFrom + i * TimeSpan.TicksPerMinute));
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 2 } });
			Call(w, "PopulateRibChartTypes");
			C1.Win.C1Ribbon.RibbonMenu Menu(string name) => (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField(name, SignedIn.Any).GetValue(w);
			Menu("ribChartType").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Line_Tick)).PerformClick();
			Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == MTChartType.Line_Tick && w.ChartData.ChartCandles.Count == 60), "Line Tick candles");
			Call(w, "PopulateRibPeriod");
			Menu("ribPeriod").Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().First(b => (b.Tag as ChartPeriod)?.DaysValue == 1).PerformClick();
			var grid = (System.Collections.IList)typeof(ChartWindow).GetField("GridLines", SignedIn.Any).GetValue(w);
			Assert.True(SignedIn.Pump(() => { w.Charts[0].TheChart.Refresh(); return Math.Round(w.Charts.ChartXMin) == 30 && grid.Count > 0; }), w.Charts.ChartXMin + ".." + w.Charts.ChartXMax + ", labels " + grid.Count);
			Assert.Equal(59, Math.Round(w.Charts.ChartXMax));
		}

		// a Line Tick chart traced (Always Trace) with the mouse over a tick fills the Trace box with that tick's price
		[Fact]
		public void RibbonLineTick_TraceBox_ShowsTheTickUnderTheMouse()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibChartTypes");
			var list = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribChartType", SignedIn.Any).GetValue(w);
			list.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.Line_Tick)).PerformClick();
			Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == MTChartType.Line_Tick && w.Charts.MainSeries.Count == 30), "Line Tick drawn");
			w.TraceShowAlways = true;
			Call(w, "mainChart_MouseMove", w.Charts[0].TheChart, new MouseEventArgs(MouseButtons.None, 0, w.Charts.MainSeries.CalcXPos(12), w.Charts[0].TheChart.Chart.AdjustedChartRect.Top + 20, 0));
			var box = ((ChartBoxBase[])typeof(ChartWindow).GetField("DragBoxes", SignedIn.Any).GetValue(w)).OfType<ChartBoxTrace>().Single();
			typeof(ChartBoxTrace).GetMethod("DoBoxStrings", SignedIn.Any).Invoke(box, null);
			var rows = (string[,])typeof(ChartBoxBase).GetField("BoxString", SignedIn.Any).GetValue(box);
			Assert.Equal("C:105", string.Join("|", Enumerable.Range(0, 8).Select(r => rows[r, 0] + rows[r, 1]).Where(r => r.StartsWith("C:") || r.StartsWith("Price:")))); // 100 + 12 % 7
		}

		// a line drawn with the mouse is on the chart again after its layout is saved to a file and opened
		[Fact]
		public void Drawing_SurvivesLayoutSaveAndReopen()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			var session = new ChartDataObject("T", sd, true);
			session.FullRecalc(false);
			for (int i = 0; i < 30; i++) sd.AddTick(new TickQuote(100 + i % 7, 99.9f, 100.1f, 100, session.Offsets.Last().OrigFrom + i * TimeSpan.TicksPerMinute));
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = typeof(ChartWindowIntraday), ClassType = typeof(ChartWindowIntraday).FullName, ChartPeriod = new ChartPeriod { DaysValue = 1 } };
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count > 0), "chart loaded");

			// a line drawn from one point of the chart to another
			Call(w, "SetDrawingType", DrawType.Line);
			var chart = w.Charts[0].TheChart;
			var r = chart.Chart.AdjustedChartRect;
			Call(w, "mainChart_MouseDown", chart, new MouseEventArgs(MouseButtons.Left, 1, r.Left + 20, r.Bottom - 20, 0));
			Call(w, "mainChart_MouseMove", chart, new MouseEventArgs(MouseButtons.Left, 0, r.Right - 20, r.Top + 20, 0));
			Call(w, "mainChart_MouseUp", chart, new MouseEventArgs(MouseButtons.Left, 0, r.Right - 20, r.Top + 20, 0));
			Assert.Single(w.Charts[0].ChartDrawItems);

			string file = Path.Combine(user.Folder, "charts.layout");
			Assert.True(MTSettings.CurrentApp.SaveLayout(file));
			w.Close();
			MTSettings.SDRAWClose();

			var saved = MTSettings.CurrentApp.LoadLayoutConfig(file).CurrentLayout.OfType<MTLayoutChart>().Single();
			SharedUIThread.Share();
			Assert.True(MTContentWindow.CreateInThread(saved.Type, null, true, null, saved));
			ChartWindowIntraday again = null;
			Assert.True(SignedIn.Pump(() => (again = PRIRONOR.RegWin.MTManagedWindow.RegWinManager.RegWin.Select(x => x.Win).OfType<ChartWindowIntraday>().FirstOrDefault(x => x != w))?.IsLoaded == true), "reopened");
			Func<string> onChart = () => string.Join(",", again.Charts?[0]?.ChartDrawItems.Where(d => d.PixelCoord[0].X > 0).Select(d => d.GetType().Name) ?? new string[0]); // placed on the chart
			Assert.True(SignedIn.Pump(() => (string)again.Invoke(onChart) == "ChartDrawItem_Line"), (string)again.Invoke(onChart));
			again.Invoke((Action)again.Close);
		}

		/// <summary>Draws a new drawing of the type with the chart's mouse code, pressed at from and let go at to.</summary>
		static ChartDrawItem DrawWithMouse(ChartWindow w, DrawType type, System.Drawing.Point from, System.Drawing.Point to)
		{
			Call(w, "SetDrawingType", type);
			var chart = w.Charts[0].TheChart;
			Call(w, "mainChart_MouseDown", chart, new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
			Call(w, "mainChart_MouseMove", chart, new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
			Call(w, "mainChart_MouseUp", chart, new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
			return w.Charts[0].ChartDrawItems.LastOrDefault();
		}

		// two words typed into a text drawing's editor become its text on the chart
		[Fact]
		public void TextDrawing_WordsTypedInItsEditor_AreItsText()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var r = w.Charts[0].TheChart.Chart.AdjustedChartRect;
			var text = DrawWithMouse(w, DrawType.Text, new System.Drawing.Point(r.Left + 20, r.Top + 20), new System.Drawing.Point(r.Left + 150, r.Top + 60));
			Call(w, "EditCurrentlySelectedDrawItem", null, r.Left + 20, r.Top + 80);
			var host = (IndEditorHost)typeof(AnnotationParamEditor).GetField("_host", SignedIn.Any).GetValue(typeof(ChartWindow).GetField("DrawEditor", SignedIn.Any).GetValue(w));
			try
			{
				Func<Control, IEnumerable<Control>> all = null;
				all = c => c.Controls.Cast<Control>().SelectMany(x => all(x).Concat(new[] { x }));
				var box = all(host.Editor).OfType<C1.Win.C1Input.C1TextBox>().Single(t => (t.Tag as ParVal)?.ID == (int)KnownID.Text);
				box.Text = "Hello world"; // typed, then Return commits it
				typeof(Control).GetMethod("OnKeyDown", SignedIn.Any).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
				Assert.True(SignedIn.Pump(() => text.Text == "Hello world"), text.Text);
			}
			finally { host.Close(); }
		}

		// a trend line's width and colour changed in its editor show on the line at once, and Cancel puts the line back as it was
		[Fact]
		public void TrendLineEditor_CancelPutsBackTheLineAsItWas()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var r = w.Charts[0].TheChart.Chart.AdjustedChartRect;
			var line = DrawWithMouse(w, DrawType.Line, new System.Drawing.Point(r.Left + 20, r.Bottom - 20), new System.Drawing.Point(r.Right - 20, r.Top + 20));
			int width = line.LineWidth, color = line.LineColor.GetColor(w.ColorSetID).ToArgb();
			Call(w, "EditCurrentlySelectedDrawItem", null, r.Left + 20, r.Top + 80);
			var host = (IndEditorHost)typeof(AnnotationParamEditor).GetField("_host", SignedIn.Any).GetValue(typeof(ChartWindow).GetField("DrawEditor", SignedIn.Any).GetValue(w));
			var picker = host.Editor.Controls.OfType<MTColorPicker>().Single(p => (p.Tag as ParVal)?.ID == (int)KnownID.Color);
			picker.ValueColor = new MTColor(System.Drawing.Color.Cyan);
			picker.ValueThickness = width + 1;
			Assert.True(SignedIn.Pump(() => line.LineWidth == width + 1), "shown while editing");
			typeof(IndEditorHost).GetMethod("Cancel", SignedIn.Any).Invoke(host, null);
			Assert.True(SignedIn.Pump(() => host.IsDisposed), "closed");
			Assert.Equal(width, line.LineWidth);
			Assert.Equal(color, line.LineColor.GetColor(w.ColorSetID).ToArgb());
		}

		/// <summary>The Text tool's box, opened by a click on the chart.</summary>
		static TextBox TextBoxOpenedByAClick(ChartWindow w)
		{
			var r = w.Charts[0].TheChart.Chart.AdjustedChartRect;
			var at = new System.Drawing.Point(r.Left + 60, r.Top + 60);
			Cursor.Position = w.Charts[0].TheChart.PointToScreen(at); // the box opens where the mouse was pressed
			DrawWithMouse(w, DrawType.Text, at, at);
			return (TextBox)typeof(ChartWindow).GetField("txtFixed", SignedIn.Any).GetValue(w);
		}

		// a click with the Text tool opens the box its words are typed in, and Return places a text drawing that holds them in a box of their size
		[Fact]
		public void TextDrawing_PlacedByAClick_ShowsItsWords()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var box = TextBoxOpenedByAClick(w);
			box.Text = "Hi there"; // typed, then Return places it
			typeof(Control).GetMethod("OnKeyPress", SignedIn.Any).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
			var text = w.Charts[0].ChartDrawItems.Last();
			Assert.Equal("Hi there", text.Text);
			Assert.True(text.PixelCoord[1].X - text.PixelCoord[0].X > 10 && text.PixelCoord[1].Y - text.PixelCoord[0].Y > 5, $"{text.PixelCoord[0]} {text.PixelCoord[1]}");
		}

		// words typed in the Text tool's box become a text drawing when the box loses the focus, as to a click elsewhere
		[Fact]
		public void TextDrawing_BoxLosingTheFocus_PlacesItsWords()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var box = TextBoxOpenedByAClick(w);
			box.Text = "Hi1";
			typeof(Control).GetMethod("OnLostFocus", SignedIn.Any).Invoke(box, new object[] { EventArgs.Empty });
			Assert.False(box.Visible);
			Assert.Equal("Hi1", w.Charts[0].ChartDrawItems.Last().Text);
		}

		// a historical chart's Historical Data window scrolled to its oldest day stays there while live ticks come; a backfill's new days are listed
		[Fact]
		public void HistoricalDataWindow_StaysScrolledWhileTicksCome_ListsABackfillsNewDays()
		{
			var sdata = typeof(App).GetField("SDATA", SignedIn.Any);
			var oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, user.Store); // as App's start opens it: the window subscribes through it
			try
			{
				var sd = user.Store.AddSymbolItem(new MTSymbol("HDQA"));
				var days = Enumerable.Range(0, 82).Select(i => new DateTime(2026, 7, 6).AddDays(i)).Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).ToList();
				Func<IEnumerable<DateTime>, List<HistQuote>> bars = ds => ds.Select((d, i) => new HistQuote(1000 + i, d, 30, 31, 29, 30 + i % 5 * 0.1f)).ToList();
				sd.SaveHistQuotes(bars(days.Skip(20)).ToArray());
				var monday = days.Last().AddDays(3).AddHours(15); // the next Monday, trading: its live row on top
				sd.Last = 31; sd.Volume = 100; sd.TimeStamp = monday;
				var layout = new PRIRONOR.MTLayoutRawData { Symbol = new MTSymbol("HDQA") };
				var w = (RawDataWindowBase)Activator.CreateInstance(typeof(RawDataWindowBase).Assembly.GetType("PRIRONOR.HistDataWindow"), layout); wins.Add(w);
				w.Show();
				var grid = w.Grid;
				Assert.True(SignedIn.Pump(() => grid.Rows.Count == grid.Rows.Fixed + days.Count - 20 + 1), "history and today listed");
				grid.TopRow = grid.Rows.Count - 3;
				int top = grid.TopRow;
				Assert.True(top > grid.Rows.Fixed);
				for (int i = 0; i < 6; i++)
				{
					var t = monday.AddSeconds(i + 1);
					sd.Last = 31 + i * 0.1; sd.Volume += 100; sd.TimeStamp = t;
					sd.AddTick(new TickQuote((float)sd.Last, 0, 0, 100, t.Ticks));
					sd.Notify();
					SignedIn.Pump(() => false, 300);
					Assert.Equal(top, grid.TopRow);
				}
				sd.MergeHistBackfill(bars(days.Take(20)), System.Threading.CancellationToken.None, out _);
				Assert.True(SignedIn.Pump(() => grid.Rows.Count == grid.Rows.Fixed + days.Count + 1), "the backfill's days listed");
			}
			finally { sdata.SetValue(MTSettings.CurrentApp, oldStore); }
		}

		// a chart scrolled back is left there while in use, and comes back to its latest bar once left alone for the setting's 30 seconds
		[Fact]
		public void ChartScrolledBack_ComesBackToItsLatestBar_AfterThirtyIdleSeconds()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var idle = typeof(ChartWindow).GetField("LastKeyboardOrMouseAction_ForAutoScroll", SignedIn.Any);
			double min = 0, max = 0;
			w.Charts.GetWholeRange(ref min, ref max, (ChartAxisParams)typeof(ChartWindow).GetField("AxisParams", SignedIn.Any).GetValue(w));
			double back = max - 10;
			w.Charts.ChartXMin = back - 10;
			w.Charts.ChartXMax = back;
			idle.SetValue(w, MTUtil.UtcNowSynced.AddSeconds(-10));
			SignedIn.Pump(() => false, 1500);
			Assert.Equal(back, w.Charts.ChartXMax);
			idle.SetValue(w, MTUtil.UtcNowSynced.AddSeconds(-31));
			Assert.True(SignedIn.Pump(() => w.Charts.ChartXMax == max), w.Charts.ChartXMax + " of " + max);
			Assert.Equal(max - 10, w.Charts.ChartXMin);
		}

		// a key pressed on the chart counts as its use, so the chart's idle time before it comes back to its latest bar starts again
		[Fact]
		public void KeyPressedOnTheChart_StartsItsIdleTimeAgain()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var idle = typeof(ChartWindow).GetField("LastKeyboardOrMouseAction_ForAutoScroll", SignedIn.Any);
			idle.SetValue(w, MTUtil.UtcNowSynced.AddSeconds(-60));
			var chart = w.Charts[0].TheChart;
			typeof(Control).GetMethod("WndProc", SignedIn.Any).Invoke(chart, new object[] { Message.Create(chart.Handle, 0x100, (IntPtr)Keys.ShiftKey, IntPtr.Zero) }); // WM_KEYDOWN
			Assert.InRange((DateTime)idle.GetValue(w), MTUtil.UtcNowSynced.AddSeconds(-5), MTUtil.UtcNowSynced);
		}

		// a VbP Candles chart stepped to another number of levels in the ribbon's Levels box is loaded again with that many levels
		[Fact]
		public void RibbonVbPLevels_StepReloadsTheChartWithThatManyLevels()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			Call(w, "PopulateRibChartTypes");
			var list = (C1.Win.C1Ribbon.RibbonMenu)typeof(ChartWindow).GetField("ribChartType", SignedIn.Any).GetValue(w);
			list.Items.OfType<C1.Win.C1Ribbon.RibbonToggleButton>().Single(b => Equals(b.Tag, MTChartType.VbP_Candles)).PerformClick();
			Assert.True(SignedIn.Pump(() => w.ChartData.ChartType == MTChartType.VbP_Candles), "VbP Candles");
			var levels = (MTRibNumericEdit)typeof(ChartWindow).GetField("ribVbPLevels", SignedIn.Any).GetValue(w);
			levels.SpinUp();
			Assert.NotEqual(24, levels.Value);
			Assert.True(SignedIn.Pump(() => w.ChartData.VbPLevels == levels.Value), w.ChartData.VbPLevels + " levels, the box " + levels.Value);
			Assert.Equal(levels.Value, w.ChartVbPLevels);
		}

		// a triangle drawn with the mouse has its third corner where the mouse code puts it (at the second's time, the first's price), not at the chart's corner
		[Fact]
		public void Triangle_DrawnWithTheMouse_HasItsThirdCorner()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var r = w.Charts[0].TheChart.Chart.AdjustedChartRect;
			var triangle = DrawWithMouse(w, DrawType.Triangle, new System.Drawing.Point(r.Left + 20, r.Bottom - 20), new System.Drawing.Point(r.Right - 20, r.Top + 20));
			Assert.IsType<ChartDrawItem_Triangle>(triangle);
			Assert.Equal(triangle.Coords[0].Y, triangle.Coords[2].Y, 6);
			Assert.Equal(triangle.Coords[1].XDT, triangle.Coords[2].XDT);
		}

		// a risk/reward tool with its stop below the entry whose price has since risen, with neither level hit, shows the open result
		// on the target's side: the same box a hit of its target shows, not the stop's
		[Fact]
		public void RiskRewardWithItsStopBelow_PriceAboveTheEntry_ShowsTheTargetsSide()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var candles = w.ChartData.ChartCandles;
			var first = candles[0]; var last = candles[candles.Count - 1];
			Assert.True(last.Low > first.Close, "the price ends above the entry");
			ChartDrawItem_RiskReward Tool(double target)
			{
				var axes = w.Charts[0].TheChart.Chart.Axes;
				var rr = new ChartDrawItem_RiskReward { VAxis = axes.Left.Visible ? axes.Left : axes.Right, HAxis = axes.Bottom };
				rr.Coords[0].Y = first.Close;   // entry
				rr.Coords[1].Y = first.Close - 50;   // stop, below the entry and never reached
				rr.Coords[2].Y = target;
				rr.ChartCoord[0] = first.Timestamp; rr.ChartCoord[1] = last.Timestamp; rr.ChartCoord[2] = last.Timestamp;
				Call(w, "RecalcProfitLossRectangles", rr, -1);
				return rr;
			}
			var hit = Tool(candles.Skip(1).Max(c => c.High));   // a target the price reaches
			Assert.True(hit.ProfitR.IsEmpty && !hit.LossR.IsEmpty, "target hit");
			var open = Tool(first.Close + 50);   // a target never reached
			Assert.True(open.ProfitR.IsEmpty, "the stop's box shown");
			Assert.False(open.LossR.IsEmpty);
		}

		// an alert line deleted with Yes to the box is gone from the chart and the stored drawings along with its alert
		[Fact]
		public void AlertLine_DeletedWithYes_LeavesTheChartWithItsAlert()
		{
			var w = ShownChart(new MTLayoutChart { Symbol = new MTSymbol("AAPL"), ChartPeriod = new ChartPeriod { DaysValue = 1 } });
			var r = w.Charts[0].TheChart.Chart.AdjustedChartRect;
			var line = DrawWithMouse(w, DrawType.Alert, new System.Drawing.Point(r.Left + 20, r.Bottom - 20), new System.Drawing.Point(r.Right - 20, r.Top + 20));
			Assert.NotNull(MTSettings.Alerts[line.AlertID]);
			var stored = w.GetDrawingSymbol(true).Item1;
			Assert.Single(MTSettings.SDRAW.GetDrawItemsForSymbol(stored));
			using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					if (Application.OpenForms.OfType<PRIRONOR.TaskDialog.frmTaskDialog>().FirstOrDefault() is Form box)
						box.Controls[0].Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.Yes).PerformClick();
				};
				timer.Start();
				Call(w, "DeleteDrawingItem", -1); // what the Delete key calls; the box is modal
			}
			Assert.Null(MTSettings.Alerts[line.AlertID]);
			Assert.Empty(w.Charts[0].ChartDrawItems);
			Assert.Null(MTSettings.SDRAW.GetDrawItemsForSymbol(stored)); // none stored
		}

		// painting a chart (its legend sets the axis font bold and larger for a title and back) reads the same fonts again: no font is made per paint
		[Fact]
		public void ChartPaint_ReadsTheSameFonts()
		{
			var sd = user.Store.AddSymbolItem(new MTSymbol("AAPL"));
			var session = new ChartDataObject("T", sd, true);
			session.FullRecalc(false);
			for (int i = 0; i < 30; i++) sd.AddTick(new TickQuote(100 + i % 7, 99.9f, 100.1f, 100, session.Offsets.Last().OrigFrom + i * TimeSpan.TicksPerMinute));
			var layout = new MTLayoutChart { Symbol = new MTSymbol("AAPL"), Type = typeof(ChartWindowIntraday), ClassType = typeof(ChartWindowIntraday).FullName, ChartPeriod = new ChartPeriod { DaysValue = 1 } };
			var w = new ChartWindowIntraday(layout) { LayoutParams = layout }; wins.Add(w);
			w.Show();
			Assert.True(SignedIn.Pump(() => w.IsLoaded && w.ChartData?.ChartCandles.Count > 0), "chart loaded");

			var chart = w.Charts[0].TheChart;
			var axisFont = chart.Axes.Left.Visible ? chart.Axes.Left.Labels.Font : chart.Axes.Right.Labels.Font;
			var font = axisFont.DrawingFont;
			using (var bmp = new System.Drawing.Bitmap(chart.Width, chart.Height))
				chart.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height));
			Assert.Same(font, axisFont.DrawingFont);
		}

		// a new quantity for the entry of a one-triggers-another order reaches its exit, whose unsent change it brings back to the
		// quantity sent: the exit's modify is dropped
		[Fact]
		public void QuantityOfAnEntry_ReachesItsExit_AndDropsAModifyItUndoes()
		{
			var w = ShownChart(OneDay());
			var entry = new MTTradeTransaction { OrderID = "E1", ConditionalType = OrderConditionalType.OTA, StatusID = OrderStatus.Open, Editable = true, OrderType = OrderType.Limit, QTY = 50, LimitPrice = 90 };
			var exit = new MTTradeTransaction { OrderID = "X1", ParentOrder = entry, StatusID = OrderStatus.Open, Editable = true, OrderType = OrderType.Limit, QTY = 100, LimitPrice = 110 };
			var a = new TradeCapsule { TheTransaction = entry, OrderID = "E1", Action = OrderAction.Buy, Qty = 50, RemainingQty = 50, Price = 90 };
			var sent = new TradeCapsule { TheTransaction = exit, OrderID = "X1", Action = OrderAction.Sell, Qty = 100, RemainingQty = 100, Price = 110 };
			var b = sent.MakeModifyCopy();
			b.Qty = b.RemainingQty = 50;
			sent.MakeOldCopy();
			w.VTR.TradeCapsuleList.AddRange(new[] { a, sent, b });
			Call(w, "TradeCapModifyOrderQtyOrPrice", 100.0, double.MinValue, double.MinValue, "E1", null);
			Assert.Equal(100, b.Qty);
			Assert.DoesNotContain(sent, w.VTR.TradeCapsuleList);
		}
	}

	/// <summary>Chart trading on the stand-in feed and its simulated broker, through a chart window made from a layout.</summary>
	[Collection("SData")]
	public partial class ChartTradingTests : IClassFixture<PRIRONOR.Tests.Streams.FeedFixture>, IDisposable
	{
		readonly TradeAccount account;
		readonly object oldStore;
		readonly bool oldNotice = MTSettings.TRADE_ShowSuccessSubmit;
		static readonly System.Reflection.FieldInfo sdata = typeof(App).GetField("SDATA", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		readonly ChartWindowIntraday win;
		readonly PRIRONOR.Streamer.Streamer quotes;
		/// <summary>An order at the ask of the moment fills once a later ask comes to its price: the feed replays ACME's day
		/// (24 rows, one each 500 ms), so each ask comes round again within 12 s; the wait gives it two rounds.</summary>
		internal const int ReplayRoundMS = 30000;

		public ChartTradingTests(PRIRONOR.Tests.Streams.FeedFixture feed)
		{
			SignedIn.AsAppStart();
			MTSettings.TRADE_ShowSuccessSubmit = false; // the user ticked "Do not prompt again" on the order notice
			oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, feed.Store); // as App's start opens it: windows subscribe through it
			var login = MTSettings.TradeSites.Values.FirstOrDefault(u => u.SiteID == "FEED");
			if (login == null)
			{
				login = new TradeSettingsUser { SiteID = "FEED", Username = "demo", Password = "demo123" };
				login.Accounts.Add(new TradeAccount { Parent = login, AccountID = "DEMO1" });
				MTSettings.TradeSites.Add(login);
			}
			account = login.Accounts[0];
			quotes = feed.Sys.GetStreamer("FEED", new SiteSettingsUser { NodeID = "FEED", Username = "demo", Password = "demo123" }); // the data site the user signed in to
			Assert.True(SignedIn.Pump(() => quotes.State == StreamerStates.IdleOrStreaming));
			var layout = new MTLayoutChart { Symbol = new MTSymbol("ACME"), AccountKey = account.AccountKey, ChartPeriod = new ChartPeriod { DaysValue = 5 } };
			win = new ChartWindowIntraday(layout) { LayoutParams = layout };
			win.Show();
			Assert.True(SignedIn.Pump(() => win.ChartData?.Symbol?.Ask > 0), "ACME quote on the chart");
		}

		public void Dispose()
		{
			win.Close();
			sdata.SetValue(MTSettings.CurrentApp, oldStore);
			MTSettings.TRADE_ShowSuccessSubmit = oldNotice;
		}

		/// <summary>Ticks a ribbon check box as the user does.</summary>
		void Tick(string box)
		{
			var cb = (C1.Win.C1Ribbon.RibbonCheckBox)typeof(ChartWindow).GetField(box, SignedIn.Any).GetValue(win);
			cb.Checked = true;
			typeof(ChartWindow).GetMethod(box + "_Click", SignedIn.Any).Invoke(win, new object[] { cb, EventArgs.Empty });
		}

		static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));

		double Position() => MTTradeManager.Current.GetPositions(account.AccountKey).Items.ToList().Where(p => p.Symbol == "ACME").Sum(p => p.QTY);

		/// <summary>Does what asks for the trading password (typing it) and for a Yes (answering it), until done holds.</summary>
		void AnsweringPrompts(Action act, Func<bool> done, string what)
		{
			MTSettings.TradingAuthFreq = SecurityAuthFreq.PerSessionPerAccount;
			TradingAuthPrompt.ClearAuth(null);
			using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
						if (f.Controls.Find("txtPassword", true).FirstOrDefault() is Control box && box.Text == "")
						{ box.Text = PRIRONOR.Tests.Streams.FeedFixture.AppPassword; ((Button)f.Controls.Find("btOK", true)[0]).PerformClick(); }
						else if (f != win && All(f).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.Yes) is Button yes)
							yes.PerformClick();
				};
				timer.Start();
				act();
				Assert.True(SignedIn.Pump(done), what);
			}
		}

		[Fact]
		public void BuyAtAsk_Armed_ShowsItsCapsule_AndFillsAtTheBroker()
		{
			Tick("ribCBTradingEnable");
			// the user types the trading password and agrees to auto-transmit
			AnsweringPrompts(() => Tick("ribCBTradingArm"), () => win.TradeAutoTransmit, "auto-transmit armed");
			double before = Position();
			((MTRibNumericEdit)typeof(ChartWindow).GetField("ribTradeQty", SignedIn.Any).GetValue(win)).Value = 20;
			typeof(ChartWindow).GetMethod("TradeAction", SignedIn.Any).Invoke(win, new object[] { MTShortcuts.Action.Chart_BuyAtAsk, 0, 0.0 });

			Assert.Contains(win.VTR.TradeCapsuleList, c => c.BuySide && c.Qty == 20);
			Assert.True(SignedIn.Pump(() => Position() == before + 20, ReplayRoundMS), $"position {Position()}");
		}

		[Fact]
		public void BuyThenAClickOnTheChart_PlacesTheCapsuleAtThatPrice_AndItsSendButtonFills()
		{
			Tick("ribCBTradingEnable");
			((MTRibNumericEdit)typeof(ChartWindow).GetField("ribTradeQty", SignedIn.Any).GetValue(win)).Value = 1;
			double before = Position();
			var chart = (Control)typeof(ChartWindow).GetField("mainChart", SignedIn.Any).GetValue(win);
			void Mouse(string handler, int x, int y) => typeof(ChartWindow).GetMethod(handler, SignedIn.Any).Invoke(win, new object[] { chart, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
			var r = ((Steema.TeeChart.TChart)chart).Chart.AdjustedChartRect;
			typeof(ChartWindow).GetMethod("TradeAction", SignedIn.Any).Invoke(win, new object[] { MTShortcuts.Action.Chart_Buy, r.Left + r.Width / 2, 0.0 });
			// the capsule follows the mouse to a row of the chart and is dropped there with a click: low, under the
			// feed's prices, so this buy stop fills at once (left working, it would fill during a later test of the class)
			int y = r.Bottom - r.Height / 10;
			Mouse("mainChart_MouseMove", r.Left + r.Width / 2, y);
			Mouse("mainChart_MouseDown", r.Left + r.Width / 2, y);
			Mouse("mainChart_MouseUp", r.Left + r.Width / 2, y);
			var cap = win.VTR.TradeCapsuleList.Single(c => c.BuySide && c.IsClientOnly);
			Assert.Contains(cap.Price.ToString("0.00"), cap.GetCapsuleDescription());
			win.Refresh();   // its pill and send button are drawn
			Assert.True(SignedIn.Pump(() => !cap.RTransmit.IsEmpty), "send button drawn");
			System.Threading.Thread.Sleep(MTSettings.CapsuleSubmitClickCheck + 50);
			AnsweringPrompts(() => Mouse("mainChart_MouseDown", cap.RTransmit.X + 2, cap.RTransmit.Y + 2), () => MTTradeManager.Current.GetTransactions(account.AccountKey).GetItemsBySymbol("ACME").Any(t => Math.Abs(t.StopPrice - cap.Price) < 1e-6), "order sent at the capsule's price");
			Assert.True(SignedIn.Pump(() => !cap.IsClientOnly && cap.IsFilled), "the capsule follows its order's fill");
		}

		[Fact]
		public void HotkeySavedForTheChart_RunsOnItsKey_AndFills()
		{
			PRIRONOR.Tests.Trading.TicketTests.GrantHotkeys();
			Tick("ribCBTradingEnable");   // not armed: the hotkey's Send transmits
			// as the hotkey editor saves it: its key in a Hotkey command, the Chart (Intraday) box ticked
			var rec = new MTHotkeyRec(null, "Buy 15 on F9", Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Command"": [ { ""Hotkey"": { ""Enabled"": ""true"", ""Hotkey"": ""F9"" } },
				{ ""Order"": { ""Drop"": ""true"", ""Send"": ""true"", ""Legs"": [ { ""OrderType"": ""Limit"", ""Action"": ""Buy"", ""Quantity"": ""15"", ""LimitPrice"": ""1000"" } ] } } ] }"))
				{ ActiveWinType = MTHotkeyWinType.IntraChart };
			MTSettings.Hotkeys.AddItem(rec, true);
			MTSettings.Hotkeys.RecalcActiveKeys();
			try
			{
				double before = Position();
				// F9 as Windows Forms delivers a key: to the focused control, up to the window
				Control to = win.ActiveControl ?? win;
				var key = Message.Create(to.Handle, 0x100, (IntPtr)Keys.F9, IntPtr.Zero);
				AnsweringPrompts(() => Assert.True(to.PreProcessMessage(ref key)), () => Position() == before + 15, $"position {Position()}");
			}
			finally { MTSettings.Hotkeys.Remove(rec.UniqueID); }
		}

		// a hotkey's Buy Limit at Ask on a chart is sent at the ask as worked out, on the tick, and fills
		[Fact]
		public void HotkeyBuyLimitAtAsk_IsSentOnTheTick_AndFills()
		{
			PRIRONOR.Tests.Trading.TicketTests.GrantHotkeys();
			Tick("ribCBTradingEnable");
			double before = Position();
			var trans = MTTradeManager.Current.GetTransactions(account.AccountKey);
			int orders = trans.GetItemsBySymbol("ACME").Count;
			SymbolData sd = win.ChartData.Symbol;
			var asks = new System.Collections.Concurrent.ConcurrentBag<double> { sd.Ask };   // each ask the chart's quote has had
			DataChangedHandler seen = (d, e) => asks.Add(sd.Ask);
			sd.DataChangedSync += seen;
			AnsweringPrompts(() => Assert.Null(win.JSONPaste(@"{ ""Command"": [ { ""Order"": { ""Send"": ""true"",
				""Legs"": [ { ""Action"": ""Buy"", ""OrderType"": ""Limit"", ""Quantity"": ""2"", ""LimitPrice"": ""Ask"" } ] } } ] }", false, false, "hk-ask")),
				() => trans.GetItemsBySymbol("ACME").Count > orders, "order sent");
			sd.DataChangedSync -= seen;
			double limit = trans.GetItemsBySymbol("ACME").Last().LimitPrice;
			Assert.Equal(Math.Round(limit, 2).ToString("R"), limit.ToString("R"));
			Assert.Contains(asks, a => Math.Abs(a - limit) < 0.005);
			Assert.True(SignedIn.Pump(() => Position() == before + 2, ReplayRoundMS), $"position {Position()} limit {limit:R} ask {win.ChartData.Symbol.Ask:R}");
		}

		/// <summary>A saved order as the ticket makes it (Drop, not Send), with one leg (a limit one unless said); stop, when given, is its stop price (on a limit leg, the ticket's stop price it carries too).</summary>
		MTHotkeyRec SavedOrder(string action, decimal qty, decimal limit, decimal stop = 0, string type = "Limit")
		{
			PRIRONOR.Tests.Trading.TicketTests.GrantHotkeys();
			Tick("ribCBTradingEnable");
			var rec = new MTHotkeyRec(null, "Saved " + action, Newtonsoft.Json.Linq.JObject.Parse(@"{ ""Command"": { ""Order"": { ""Account"": ""Default"", ""Symbol"": ""Default"", ""Send"": ""false"", ""Drop"": ""true"",
				""Legs"": [ { ""Action"": """ + action + @""", ""OrderType"": """ + type + @""", ""Quantity"": """ + qty + @""", ""LimitPrice"": """ + limit + @"""" + (stop == 0 ? "" : @", ""StopPrice"": """ + stop + @"""") + @", ""TIF"": ""Day"" } ] } } }")) { IsSavedOrder = true };
			MTSettings.Hotkeys.AddItem(rec, true);
			return rec;
		}

		void RunSaved(StoredOrderDropdownActions action, MTHotkeyRec rec) => typeof(ChartWindow).GetMethod("DoSavedOrders", SignedIn.Any).Invoke(win, new object[] { action, rec.UniqueID });

		// Saved Orders > an order > Drop: its capsule starts at the order's price, then follows the mouse as a BUY button's does
		[Fact]
		public void SavedOrderDropped_ItsCapsuleStartsAtItsPrice_ThenFollowsTheMouse()
		{
			decimal limit = Math.Round((decimal)win.ChartData.Symbol.Last, 2);
			var rec = SavedOrder("Sell", 10, limit);
			try
			{
				RunSaved(StoredOrderDropdownActions.Drop, rec);
				Assert.True(SignedIn.Pump(() => win.VTR.TradeCapsuleList.Any(c => c.IsClientOnly)), "capsule staged");
				var cap = win.VTR.TradeCapsuleList.Single(c => c.IsClientOnly);
				Assert.Equal((double)limit, cap.Price);
				var chart = (Steema.TeeChart.TChart)typeof(ChartWindow).GetField("mainChart", SignedIn.Any).GetValue(win);
				var r = chart.Chart.AdjustedChartRect;
				int y = r.Top + r.Height / 4;
				typeof(ChartWindow).GetMethod("mainChart_MouseMove", SignedIn.Any).Invoke(win, new object[] { chart, new MouseEventArgs(MouseButtons.None, 0, r.Left + r.Width / 2, y, 0) });
				double atMouse = (chart.Axes.Left.Visible ? chart.Axes.Left : chart.Axes.Right).CalcPosPoint(y);
				Assert.InRange(cap.Price, atMouse - 0.01, atMouse + 0.01);
			}
			finally { MTSettings.Hotkeys.Remove(rec.UniqueID); }
		}

		// a saved limit order made from the ticket carries the ticket's stop price as well: sent from the chart it goes at its limit
		[Fact]
		public void SavedLimitOrderCarryingAStopPrice_SentFromTheChart_GoesAtItsLimit()
		{
			decimal limit = Math.Round((decimal)win.ChartData.Symbol.Ask, 2) + 1;   // over the ask: fills at once
			var rec = SavedOrder("Buy", 3, limit, limit - 3);
			try
			{
				var trans = MTTradeManager.Current.GetTransactions(account.AccountKey);
				int orders = trans.GetItemsBySymbol("ACME").Count;
				AnsweringPrompts(() => RunSaved(StoredOrderDropdownActions.Send, rec), () => trans.GetItemsBySymbol("ACME").Count > orders, "order sent");
				Assert.Equal((double)limit, trans.GetItemsBySymbol("ACME").Last().LimitPrice, 6);
			}
			finally { MTSettings.Hotkeys.Remove(rec.UniqueID); }
		}

		// a dropped saved order placed with a click and sent with its send button goes once
		[Fact]
		public void SavedOrderDroppedPlacedAndSent_GoesAsOneOrder()
		{
			var rec = SavedOrder("Buy", 3, 0, (decimal)win.ChartData.Symbol.Last, "StopMarket");   // a buy stop: placed low, under the feed's prices, it fills at once
			try
			{
				double before = Position();
				RunSaved(StoredOrderDropdownActions.Drop, rec);
				Assert.True(SignedIn.Pump(() => win.VTR.TradeCapsuleList.Any(c => c.IsClientOnly)), "capsule staged");
				var chart = (Control)typeof(ChartWindow).GetField("mainChart", SignedIn.Any).GetValue(win);
				void Mouse(string handler, int x, int y) => typeof(ChartWindow).GetMethod(handler, SignedIn.Any).Invoke(win, new object[] { chart, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
				var r = ((Steema.TeeChart.TChart)chart).Chart.AdjustedChartRect;
				Mouse("mainChart_MouseMove", r.Left + r.Width / 2, r.Bottom - r.Height / 5);
				Mouse("mainChart_MouseDown", r.Left + r.Width / 2, r.Bottom - r.Height / 5);
				Mouse("mainChart_MouseUp", r.Left + r.Width / 2, r.Bottom - r.Height / 5);
				var cap = win.VTR.TradeCapsuleList.Single(c => c.IsClientOnly);
				win.Refresh();
				Assert.True(SignedIn.Pump(() => !cap.RTransmit.IsEmpty), "send button drawn");
				System.Threading.Thread.Sleep(MTSettings.CapsuleSubmitClickCheck + 50);
				AnsweringPrompts(() => Mouse("mainChart_MouseDown", cap.RTransmit.X + 2, cap.RTransmit.Y + 2), () => Position() >= before + 3, "order sent and filled");
				Assert.False(SignedIn.Pump(() => Position() > before + 3, 1500), $"position {Position()}");
			}
			finally { MTSettings.Hotkeys.Remove(rec.UniqueID); }
		}

		// the chart streams its own symbol's quotes; a symbol typed in its place is streamed instead
		[Fact]
		public void ChartStreamsItsSymbol_AndATypedSymbolInItsPlace()
		{
			Assert.True(SignedIn.Pump(() => quotes.IsSubscribed("ACME", StreamerSymbolSubType.StreamingQuotes)), "ACME streamed");
			win.ChangeSymbol("GLOBX");
			Assert.True(SignedIn.Pump(() => quotes.IsSubscribed("GLOBX", StreamerSymbolSubType.StreamingQuotes) && !quotes.IsSubscribed("ACME", StreamerSymbolSubType.StreamingQuotes)), "GLOBX streamed in ACME's place");
		}

		[Fact]
		public void PeriodTheSettingsRefuse_LeavesThePeriod_AGoodOneIsTaken()
		{
			void Paste(string period) => win.JSONPasteCommand(null, Newtonsoft.Json.Linq.JObject.Parse("{ \"ChartParameter\": { \"Period\": \"" + period + "\" } }"), false);
			Paste("7 fortnights");
			Assert.Equal(5, win.ChartPeriod.DaysValue);
			Paste("2 days");
			Assert.Equal(2, win.ChartPeriod.DaysValue);
		}
	}

	public class TraceLinkTests
	{
		[Fact]
		public void GroupValue_ReachesTheOtherSubscribedWindow_NotOtherGroups()
		{
			var mgr = new TraceLinkManager();
			var got = new List<(string who, long value, string sym)>();
			TraceLinkChangedEventHandler a = (s, e) => got.Add(("a", e.NewValue, e.Symbol));
			TraceLinkChangedEventHandler b = (s, e) => got.Add(("b", e.NewValue, e.Symbol));
			mgr.Subscribe(MTLinkColor.None, MTLinkColor.Blue, a);
			mgr.Subscribe(MTLinkColor.None, MTLinkColor.Blue, b);
			mgr.SetGroupValue(MTLinkColor.Blue, 42, true, "AAPL");
			mgr.SetGroupValue(MTLinkColor.Blue, 42, true, "AAPL"); // unchanged: not passed on again
			mgr.SetGroupValue(MTLinkColor.None, 7, true);             // None links nothing
			Assert.Equal(new[] { ("a", 42L, "AAPL"), ("b", 42L, "AAPL") }, got);

			mgr.Subscribe(MTLinkColor.Blue, MTLinkColor.Red, b);       // b moves to red
			mgr.SetGroupValue(MTLinkColor.Blue, 43, false);
			Assert.Equal(("a", 43L, (string)null), got.Last());
			Assert.Equal(3, got.Count);
			Assert.Equal(43, mgr.GetGroupValue(MTLinkColor.Blue));
			Assert.Equal(0, mgr.GetGroupValue(MTLinkColor.Green));
		}
	}
}
