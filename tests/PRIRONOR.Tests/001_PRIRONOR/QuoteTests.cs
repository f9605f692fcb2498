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
}
