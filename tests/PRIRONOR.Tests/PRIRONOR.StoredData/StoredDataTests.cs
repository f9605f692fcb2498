/*
 * Exercises the stores behind market data. SData keeps symbols with their ticks and history in a
 * memory-mapped file, SDraw keeps chart drawings per symbol, and SNews keeps news items with
 * symbol and time lookups. NewsIndex keeps sorted values paired with IDs. TempFolderTest gives
 * each test instance a fresh temp folder and deletes it on Dispose. SDataTests creates the mapped
 * file in its constructor and closes it in Dispose before the folder goes, and the "SData"
 * collection keeps those tests from running alongside each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using Xunit;

namespace PRIRONOR.Tests.StoredDataPart
{
	/// <summary>
	/// A fresh folder under the temp path for each test, removed afterwards.
	/// </summary>
	public abstract class TempFolderTest : IDisposable
	{
		/// <summary>
		/// A GUID in the name keeps test instances running side by side from sharing a folder.
		/// </summary>
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "prironor009_" + Guid.NewGuid().ToString("N"));
		protected TempFolderTest() { Directory.CreateDirectory(Folder); }
		/// <summary>
		/// Deletion errors are swallowed, so a file still held open does not fail the run.
		/// </summary>
		public virtual void Dispose() { try { Directory.Delete(Folder, true); } catch { } }
	}

	[Collection("SData")] // SData.Current is one per process
	public class SDataTests : TempFolderTest
	{
		private readonly SData store;

		public SDataTests()
		{
			store = new SData(Folder, "ticks.mmf", false) { AppVersion = new Version(1, 0, 9000, 1) };
			store.CreateMMF();
		}

		public override void Dispose() { store.CloseMMF(); base.Dispose(); }

		[Fact]
		public void AddedSymbolsAreFoundByNameAndByID()
		{
			var aapl = store.AddSymbolItem(new MTSymbol("AAPL"));
			var msft = store.AddSymbolItem(new MTSymbol("msft "));

			// Lookup ignores case and surrounding spaces: a name added lower-case with a trailing
			// space is found by its trimmed upper-case form.
			Assert.Same(aapl, store.FindSymbolItem("aapl"));
			Assert.Same(msft, store.FindSymbolItem("MSFT"));
			// IDs follow insertion order, starting at 0.
			Assert.Same(aapl, store.GetSymbolItem(0));
			Assert.Same(msft, store.GetSymbolItem(1));
			// Adding an existing name returns the stored item instead of a copy, so the count
			// stays at 2.
			Assert.Same(aapl, store.AddSymbolItem(new MTSymbol("AAPL"))); // no second copy
			Assert.Equal(2, store.NumSymbols);
		}

		[Fact]
		public void UnknownSymbolOrEmptyNameIsRefused()
		{
			store.AddSymbolItem(new MTSymbol("IBM"));
			Assert.Null(store.FindSymbolItem("NOPE"));
			// A blank name throws instead of returning null, and the ID past the last one is out
			// of range.
			Assert.Throws<ArgumentNullException>(() => store.FindSymbolItem("  "));
			Assert.Throws<ArgumentOutOfRangeException>(() => store.GetSymbolItem(1));
		}

		[Fact]
		public void TicksWrittenAreReadBackThroughVirtualTicksAndFilter()
		{
			var sd = store.AddSymbolItem(new MTSymbol("AAPL"));
			// in the last weekday's session (10:00 New York): the filter keeps ticks of the sessions only
			var day = DateTime.UtcNow.Date;
			while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday || day.AddHours(15) > DateTime.UtcNow) day = day.AddDays(-1);
			// 15:00 UTC on that weekday. The loop also steps back while that hour is still ahead
			// today, so no tick lies in the future.
			var t0 = day.AddHours(15).Ticks;
			float[] prices = { 10f, 11f, 12f, 13f };
			double[] sizes = { 100, 5000, 200, 7000 };
			for (int i = 0; i < prices.Length; i++)
				Assert.True(sd.AddTick(new TickQuote(prices[i], prices[i] - 0.01f, prices[i] + 0.01f, sizes[i], t0 + i * TimeSpan.TicksPerSecond)));

			var ticks = new VirtualTicks(sd, store.TicksPerPage);
			Assert.Equal(4, ticks.Count);
			Assert.Equal(prices, ticks.Select(t => t.Price).ToArray());
			// Reading past the end throws. GetBaseException returning the exception itself shows
			// it wraps no inner exception.
			var past = Assert.Throws<VirtualTicksException>(() => ticks[4]);
			Assert.Same(past, past.GetBaseException());

			// only trades of 1000 shares or more pass
			var big = new TickFilterTrades(ticks, 1000);
			// Update with Added fills the filter. It then holds only the 5000 and 7000 trades,
			// priced 11 and 13.
			big.Update(SymbolDataChangeType.Added);
			Assert.Equal(2, big.Count);
			Assert.Equal(11f, big[0].Price);
			Assert.Equal(13f, big[1].Price);
		}

		[Fact]
		public void ConsolidatedMinutesKeepEveryTicksVolume_AndInvertedCopiesAreNegated()
		{
			var sd = store.AddSymbolItem(new MTSymbol("AAPL"));
			// a tick a second over more than three pages, then a last minute of three ticks an hour later
			var t0 = DateTime.UtcNow.Date.AddDays(-2).AddHours(13).Ticks;
			double volume = 0;
			int n = 0;
			for (; n < 3 * store.TicksPerPage + 1; n++)
			{
				// Prices cycle from 10 to 16 and sizes from 100 to 112, and the expected volume is
				// summed tick by tick.
				Assert.True(sd.AddTick(new TickQuote(10f + n % 7, 0, 0, 100 + n % 13, t0 + n * TimeSpan.TicksPerSecond)));
				volume += 100 + n % 13;
			}
			// The last three ticks start an hour after the run ends, so they share a minute of
			// their own.
			var last = t0 + n * TimeSpan.TicksPerSecond + TimeSpan.TicksPerHour;
			for (int k = 0; k < 3; k++)
			{
				Assert.True(sd.AddTick(new TickQuote(20f + k, 19.99f + k, 20.01f + k, 1000 * (k + 1), last + k * TimeSpan.TicksPerSecond)));
				volume += 1000 * (k + 1);
			}

			Assert.True(sd.ConsolidateToOneMinuteData(0));
			var ticks = new VirtualTicks(sd, store.TicksPerPage);
			// After consolidation a fresh view must still sum to every tick's volume, and the last
			// minute's three ticks remain three rows at 20, 21 and 22.
			Assert.Equal(volume, ticks.Sum(t => t.Volume));
			Assert.Equal(new[] { 20f, 21f, 22f }, ticks.Skip(ticks.Count - 3).Select(t => t.Price).ToArray());

			// an inverted view copied to a list (through CopyTo) is negated like its indexer
			var inverted = new VirtualTicks(sd, store.TicksPerPage, false, Inverted: true);
			// List<T>'s constructor copies an ICollection<T> through CopyTo, so this checks that
			// CopyTo negates prices the way the indexer does.
			var copied = new List<TickQuote>(inverted);
			Assert.Equal(ticks.Count, copied.Count);
			Assert.Equal(new[] { -20f, -21f, -22f }, copied.Skip(copied.Count - 3).Select(t => t.Price).ToArray());
			// Ask and bid of the copied last row must match the indexer's last row, whatever the
			// inversion does to them.
			Assert.Equal(inverted[ticks.Count - 1].Ask, copied[ticks.Count - 1].Ask);
			Assert.Equal(inverted[ticks.Count - 1].Bid, copied[ticks.Count - 1].Bid);
		}

		[Fact]
		public void SymbolsWithDataSurviveReopenAndEmptyOnesAreDropped()
		{
			var aapl = store.AddSymbolItem(new MTSymbol("AAPL"));
			aapl.CompanyName = "Apple";
			var day = new DateTime(2024, 3, 4);
			// Each bar gives volume first and close last, matching what is read back: the second
			// has volume 2000 and close 2.5.
			aapl.SaveHistQuotes(new[] { new HistQuote(1000, day, 1, 2, 0.5f, 1.5f), new HistQuote(2000, day.AddDays(1), 1.5f, 3, 1, 2.5f) });
			store.AddSymbolItem(new MTSymbol("SPY")); // no data
			// The second symbol gets no quotes, so after close and reopen it is gone while the
			// first keeps its company name and bars.
			store.CloseMMF();

			store.OpenMMF();
			Assert.Equal(1, store.NumSymbols);
			Assert.Null(store.FindSymbolItem("SPY"));
			aapl = store.FindSymbolItem("AAPL");
			Assert.Equal("Apple", aapl.CompanyName);
			aapl.LoadHistQuotes();
			try
			{
				// History is loaded on demand, and the finally unloads it whether or not the
				// checks pass.
				Assert.Equal(2, aapl.HistQuotes.Count);
				Assert.Equal(day, aapl.HistQuotes[0].QuoteDateTime);
				Assert.Equal(2000, aapl.HistQuotes[1].Volume);
				Assert.Equal(2.5f, aapl.HistQuotes[1].Close);
			}
			finally { aapl.UnloadHistQuotes(); }
		}

		[Fact]
		public void BareFileNameIsCreatedInTheWorkingFolder()
		{
			string name = "prironor009_" + Guid.NewGuid().ToString("N") + ".mmf";
			var bare = new SData(true) { AppVersion = new Version(1, 0, 9000, 1) };
			try
			{
				// No folder was given, so the bare name resolves against the working directory,
				// and the file is deleted from there afterwards.
				bare.CreateMMF(name);
				Assert.True(File.Exists(Path.GetFullPath(name)));
			}
			finally { bare.CloseMMF(); File.Delete(name); }
		}

		[Fact]
		public void ScanListIsReplacedBeforeItsChangeIsAnnounced()
		{
			var hose = new SData.FireHoseManager();
			List<string> seen = null;
			// The handler reads the list inside the event, so it sees "gap" only if ScansSet
			// stores the list before raising AvailableScansChanged.
			hose.AvailableScansChanged += (s, e) => seen = hose.ScanGetAvailable().Select(d => d.ScanID).ToList();
			hose.ScansSet(new List<SData.FireHoseManager.ScanDescription> { new SData.FireHoseManager.ScanDescription { ScanID = "gap", ColumnNames = new string[0] } });
			Assert.Equal(new[] { "gap" }, seen);
		}
	}

	public class SDrawTests : TempFolderTest
	{
		[Fact]
		public void DrawingsAreSavedAndLoadedPerSymbol()
		{
			// Open gets only a file name, so the folder comes from DataFolder, which is set first.
			var draw = new SDraw { DataFolder = Folder };
			draw.Open("draw.db");
			try
			{
				var line = new DrawItem { DrawType = DrawType.Line, Text = "support", LineWidth = 2, WhichChart = 1 };
				// Coords is indexed at 0 and 1 without being filled, so a new DrawItem already has
				// at least two points.
				line.Coords[0].Y = 101.5;
				line.Coords[1].Y = 99.25;
				// An ID of 0 adds a new row, and the returned ID is what FilePage holds when the
				// item is read back.
				int id1 = draw.AddDrawItem("AAPL", line, 0);
				int id2 = draw.AddDrawItem("AAPL", new DrawItem { DrawType = DrawType.Text, Text = "note" }, 0);
				draw.AddDrawItem("MSFT", new DrawItem { DrawType = DrawType.Text, Text = "other" }, 0);

				var items = draw.GetDrawItemsForSymbol("AAPL");
				Assert.Equal(new[] { id1, id2 }, items.Select(i => i.FilePage).OrderBy(i => i).ToArray());
				var back = items.Single(i => i.FilePage == id1);
				Assert.Equal("support", back.Text);
				Assert.Equal(DrawType.Line, back.DrawType);
				Assert.Equal(99.25, back.Coords[1].Y);
				Assert.Equal(2, back.LineWidth);

				// saving under an existing id updates the row
				back.Text = "moved";
				// Passing an existing ID returns that same ID and overwrites the row in place.
				Assert.Equal(id1, draw.AddDrawItem("AAPL", back, id1));
				Assert.Equal("moved", draw.GetDrawItem(id1).Text);

				draw.RemoveDrawItem(id2);
				// The removed ID is reported as removed, and the symbol keeps only its other
				// drawing. A symbol with no drawings gives null, not an empty list.
				Assert.True(draw.ItemHasBeenRemoved(id2));
				Assert.Single(draw.GetDrawItemsForSymbol("AAPL"));
				Assert.Null(draw.GetDrawItemsForSymbol("UNKNOWN"));
			}
			finally { draw.Dispose(); }
		}
	}

	public class SNewsTests : TempFolderTest
	{
		[Fact]
		public void NewsIsQueriedBySymbolAndTime()
		{
			var news = new SNews { DataFolder = Folder };
			news.Open("news.db");
			try
			{
				var now = DateTime.UtcNow;
				// parseTitleForSymbols false keeps the title from adding symbols, so each item is
				// indexed only under the symbols given.
				Assert.True(news.AddNewsItem(now.AddHours(-1), now, "Apple earnings", "wire", "http://127.0.0.1/a", new[] { "AAPL" }, parseTitleForSymbols: false));
				Assert.True(news.AddNewsItem(now.AddHours(-3), now, "Chip news", "wire", "http://127.0.0.1/b", new[] { "AAPL", "NVDA" }, parseTitleForSymbols: false));
				Assert.True(news.AddNewsItem(now.AddHours(-2), now, "Cars", "wire", "http://127.0.0.1/c", new[] { "TSLA" }, parseTitleForSymbols: false));

				// oldest first
				var aapl = news.GetSymbolIndex("AAPL");
				// IDs come back in time order whatever the insertion order: the item from three
				// hours ago precedes the one from one hour ago. The time index interleaves all
				// three items.
				Assert.Equal(new[] { "Chip news", "Apple earnings" }, aapl.Select(id => news.GetNewsItem(id).Title).ToArray());
				Assert.Equal(new[] { "Chip news", "Cars", "Apple earnings" }, news.GetDateTimeIndex().Select(id => news.GetNewsItem(id).Title).ToArray());
				// An unknown symbol gives null rather than an empty list.
				Assert.Null(news.GetSymbolIndex("NOPE"));

				// no title, or older than the retention window: not stored
				Assert.False(news.AddNewsItem(now, now, "", "wire", null, new[] { "AAPL" }, parseTitleForSymbols: false));
				// An item one day older than NumDaysToKeep is refused, so the count stays at the
				// three stored earlier.
				Assert.False(news.AddNewsItem(now.AddDays(-news.NumDaysToKeep - 1), now, "old", "wire", null, new[] { "AAPL" }, parseTitleForSymbols: false));
				Assert.Equal(3, news.NewsItemsCount);
			}
			finally { news.Close(); }
		}

		[Fact]
		public void MergeFromKeepsOneRowForAStoryAlreadyStored()
		{
			var old = new SNews { DataFolder = Folder };
			old.Open("old.db");
			var news = new SNews { DataFolder = Folder };
			news.Open("news.db");
			try
			{
				var now = DateTime.UtcNow;
				Assert.True(old.AddNewsItem(now.AddHours(-2), now, "Apple earnings", "wire", "http://127.0.0.1/a", new[] { "AAPL" }, parseTitleForSymbols: false));
				Assert.True(old.AddNewsItem(now.AddHours(-1), now, "Chip news", "wire", "http://127.0.0.1/b", new[] { "NVDA" }, parseTitleForSymbols: false));
				Assert.True(news.AddNewsItem(now.AddHours(-2), now, "Apple earnings", "wire", "http://127.0.0.1/a", new[] { "AAPL" }, parseTitleForSymbols: false));

				// The story already in news is not added again, so of the old store's two items
				// only the other is copied, leaving two rows in time order.
				news.MergeFrom(old);
				Assert.Equal(2, news.NewsItemsCount);
				Assert.Equal(new[] { "Apple earnings", "Chip news" }, news.GetDateTimeIndex().Select(id => news.GetNewsItem(id).Title).ToArray());
				// an item without symbols shows an empty list on the grids
				Assert.Equal("", new NewsItem().SymbolsStrForDisplay);
			}
			finally { old.Close(); news.Close(); }
		}

		[Fact]
		public void NewsIndexKeepsValuesSortedWithTheirIDs()
		{
			var index = new NewsIndex<long>(2);
			foreach (var (time, id) in new[] { (300L, 3), (100L, 1), (200L, 2) })
				index.Insert(index.Find(time), time, id);

			Assert.Equal(new[] { 1, 2, 3 }, index.GetIndex());
			// GetIndex with a value returns that value's ID, or −1 when the value is not present.
			Assert.Equal(2, index.GetIndex(200L));
			Assert.Equal(-1, index.GetIndex(250L));
			// Delete takes the value and its ID together and removes only that pair.
			index.Delete(200L, 2);
			Assert.Equal(new[] { 1, 3 }, index.GetIndex());
		}
	}
}
