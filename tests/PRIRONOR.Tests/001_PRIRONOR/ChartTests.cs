using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		static readonly string[] envNames = { "XDG_DATA_HOME", "XDG_CONFIG_HOME" };

		public SignedIn()
		{
			Directory.CreateDirectory(Folder);
			oldEnv = envNames.Select(Environment.GetEnvironmentVariable).ToArray();
			foreach (var n in envNames) Environment.SetEnvironmentVariable(n, Path.Combine(Folder, n));
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			Directory.CreateDirectory(MTSettings.UserLocalDataPath);
			if (MTTradeManager.Current == null) MTTradeManager.Current = new MTTradeManager(); // as App's start
			MTSettings.AppAccount.Username = "tester";
			MTSettings.AccountCryptObj = new CryptoCLEAR { CryptKey = "k" };
			Store = new SData(Folder, "ticks.mmf", false) { AppVersion = new Version(1, 0, 9000, 1) };
			Store.CreateMMF();
		}

		public void Dispose()
		{
			Store.CloseMMF();
			MTSettings.ClearUserConfig();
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
			Assert.Equal(new long[] { 0, 1, 2, 3 }, cdo.ChartCandles.Select(k => k.Timestamp).ToArray());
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
	}
}
