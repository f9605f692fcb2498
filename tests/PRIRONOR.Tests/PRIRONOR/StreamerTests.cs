/*
 * Runs the streaming layer end to end against a local feed site and a vendor sign-in service, each
 * started as a child process. FeedFixture builds this setup once for each test class. It points
 * the XDG data and config folders at a temp folder, installs the feed site's files, starts the
 * sign-in service on a free loopback port and signs the app user in. It then opens a symbol store
 * and takes the StreamerSystem out of App by reflection, and Dispose undoes these steps.
 * StreamerTests and TwoSourceTests share that fixture and its StreamerSystem, so a streamer one
 * test signs in can still be running, with its subscriptions, in the next. Both are in the "SData"
 * collection, so xUnit runs them one after another, and they poll with WaitUntil, or with Pump
 * where a window needs its message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PRIRONOR.Config;
using PRIRONOR.HTTPHandler;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Xunit;
using WinForms = System.Windows.Forms;

namespace PRIRONOR.Tests.Streams
{
	/// <summary>
	/// The program's data folders under a temp folder, a user signed in to the app through the
	/// vendor-services stand-in (plan flags set by its admin call), the stand-in feed installed
	/// by its own install step, the sites read by App as at start, a symbol store and the trade
	/// manager as App makes them. Put back on dispose.
	/// </summary>
	public sealed class FeedFixture : IDisposable
	{
		/// <summary>
		/// The app account's password, also sent to the sign-in service's user call and typed by
		/// the ticket tests into the trading password prompt.
		/// </summary>
		public const string AppPassword = "app-pw-1";
		/// <summary>
		/// A new GUID in "N" form (32 hex digits, no dashes) gives each fixture its own folder,
		/// which Dispose deletes.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "prironor001s_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Read before the constructor overwrites them so Dispose can put them back; when a
		/// variable was unset this is null, and setting null removes it again.
		/// </summary>
		private readonly string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		/// <summary>
		/// The sign-in service process, killed in the constructor if sign-in fails, otherwise in
		/// Dispose.
		/// </summary>
		private readonly Process vendor;
		/// <summary>
		/// The trade manager's handler from before the fixture pointed it at Sys, handed back in
		/// Dispose.
		/// </summary>
		private readonly GetTradeStreamerHandler oldGetTradeStreamer;
		public readonly SData Store;
		public readonly StreamerSystem Sys;

		public FeedFixture()
		{
			Directory.CreateDirectory(Folder);
			UserKeyStore.Keep();
			SharedUIThread.HoldNotifier();
			// The XDG variables are set before the install step, which is given
			// MTSettings.AppDataPath as its target folder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "PRIRONOR.sln"))) root = Path.GetDirectoryName(root);
			// Both paths are quoted so folders with spaces pass as single arguments; Run waits at
			// most 30 s and does not read the exit code.
			Run("sh", $"\"{Path.Combine(root, "stubs", "FeedSite", "install.sh")}\" \"{MTSettings.AppDataPath}\"");

			// the vendor's sign-in service: a user whose plan the admin call gives the API
			int port = FreePort();
			// its output is read here, so it holds no handle of the test run's own output
			vendor = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "VendorServices.exe")}\" --port {port} --data \"{Path.Combine(Folder, "vendor")}\"")
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			// The handlers discard each line, but reading both pipes asynchronously keeps them
			// drained, so the service never blocks on a full output buffer.
			vendor.OutputDataReceived += (o, e) => { };
			vendor.ErrorDataReceived += (o, e) => { };
			vendor.BeginOutputReadLine();
			vendor.BeginErrorReadLine();
			// If any step below throws, the constructor fails and xUnit never calls Dispose, so
			// the service process is killed here instead.
			try
			{
				// Ends in a slash, so the admin paths below are appended directly.
				MTSettings.VendorServicesURL = $"http://127.0.0.1:{port}/";
				var http = new HTTPConnection();
				// Polls for up to 15 s: any exception counts as "not listening yet", and the first
				// answered call has also passed the user id and AppPassword.
				Assert.True(WaitUntil(() => { try { http.GET(MTSettings.VendorServicesURL + $"admin/user?uid=tester&pwd={AppPassword}"); return true; } catch { return false; } }, 15000));
				// Two flags separated by a URL-encoded space, giving the user's plan the API.
				http.GET(MTSettings.VendorServicesURL + "admin/flags?uid=tester&flags=RESTWS%20RESTWS_MAIN");
				MTSettings.ClearUserConfig();
				// One CryptoAES object is handed to all three holders so settings, serialized data
				// and config records share the same key.
				MTSettings.AccountCryptObj = new CryptoAES();
				Serializer.CryptoObj = MTSettings.AccountCryptObj;
				MTConfigRecBase.CryptoObj = MTSettings.AccountCryptObj;
				MTSettings.AppAccount.Username = "PRIRONOR:tester";
				MTSettings.AppAccount.Password = AppPassword;
				Assert.True(MTSettings.AppAccount.Authenticate(), "app sign-in");
			}
			catch
			{
				vendor.Kill();
				throw;
			}

			Directory.CreateDirectory(MTSettings.UserLocalDataPath);
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			Store = new SData(Folder, "sdata.mmf", false);
			Store.CreateMMF();
			Store.MaxStoredDays = 120; // as App.OpenSDATA sets it on a new store
			// Keeps a trade manager that already exists and creates one only when none is set.
			if (MTTradeManager.Current == null) MTTradeManager.Current = new MTTradeManager();
			App app = MTSettings.CurrentApp;
			// InitSites is private, so it is found by name; if it were renamed, GetMethod would
			// return null and Invoke would throw.
			typeof(App).GetMethod("InitSites", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, null);
			// Read after InitSites, which is what fills the StreamSys field.
			Sys = (StreamerSystem)typeof(App).GetField("StreamSys", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app);
			oldGetTradeStreamer = MTTradeManager.Current.GetTradeStreamer;
			// From here, trade streamers asked of the trade manager come from the same
			// StreamerSystem the tests use.
			MTTradeManager.Current.GetTradeStreamer = Sys.GetTradeStreamer;
			SetInStartup(false); // as at the end of App's start: backfills wait for it
		}

		/// <summary>
		/// InStartup is public, so the default GetProperty lookup finds it.
		/// </summary>
		private static void SetInStartup(bool value) => typeof(App).GetProperty("InStartup").SetValue(MTSettings.CurrentApp, value);

		private static void Run(string file, string args)
		{
			// Standard output is read to the end before waiting, so the script cannot block on a
			// full pipe; after 30 s the test moves on whether or not it has exited.
			using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				p.StandardOutput.ReadToEnd();
				p.WaitForExit(30000);
			}
		}

		public static int FreePort()
		{
			// Port 0 asks the system for any free loopback port; the listener is stopped at once
			// so the sign-in service can bind that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Checks cond, then sleeps 50 ms between checks; the deadline is tested only after a
		/// failed check, so with ms = 100 cond runs about three times before false is returned.
		/// </summary>
		public static bool WaitUntil(Func<bool> cond, int ms = 8000)
		{
			var until = DateTime.UtcNow.AddMilliseconds(ms);
			while (!cond()) { if (DateTime.UtcNow > until) return false; Thread.Sleep(50); }
			return true;
		}

		public void Dispose()
		{
			// Streamers are stopped first so none keeps writing to the store or reading the
			// settings being cleared below.
			Sys.KillAll();
			SetInStartup(true);
			MTTradeManager.Current.GetTradeStreamer = oldGetTradeStreamer;
			// The three sites the tests connect to are removed from the app.
			foreach (string id in new[] { "FEED", "YAHOO", "CBOESNAP" }) MTSettings.CurrentApp.RemoveSite(id);
			Store.CloseMMF();
			MTSettings.AppAccount.Username = null;
			MTSettings.AppAccount.Password = null;
			MTSettings.ClearUserConfig();
			MTSettings.VendorServicesURL = null;
			// Errors from killing an already exited process are ignored so the rest of the cleanup
			// still runs.
			try { vendor.Kill(); vendor.WaitForExit(5000); } catch { }
			vendor.Dispose();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
			// A file still held open makes Delete throw; that is ignored and the folder is left
			// behind.
			try { Directory.Delete(Folder, true); } catch { }
		}
	}

	[Collection("SData")] // SData.Current is one per process
	public class StreamerTests : IClassFixture<FeedFixture>
	{
		private readonly FeedFixture feed;
		public StreamerTests(FeedFixture feed) { this.feed = feed; }

		/// <summary>the stand-in site's quote streamer, made and started by StreamerSystem, signed in</summary>
		private Streamer.Streamer Feed()
		{
			// Returns the system's streamer for FEED signed in as demo, then waits up to 8 s for
			// it to be idle or streaming, reporting its state and error text on failure.
			var s = feed.Sys.GetStreamer("FEED", new SiteSettingsUser { NodeID = "FEED", Username = "demo", Password = "demo123" });
			Assert.NotNull(s);
			Assert.True(FeedFixture.WaitUntil(() => s.State == StreamerStates.IdleOrStreaming), $"state {s.State} {s.ErrorMsg}");
			return s;
		}

		/// <summary>the rows of a symbol in the installed price file (time, symbol, price, size, bid, ask)</summary>
		private static List<string[]> Prices(string symbol) =>
			File.ReadLines(Path.Combine(MTSettings.AppDataPath, "feed_prices.csv")).Select(l => l.Split(',')).Where(f => f[1] == symbol).ToList();
		/// <summary>
		/// Invariant culture so the file's decimal points parse the same on any machine locale.
		/// </summary>
		private static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

		/// <summary>
		/// Returns the first non-null value get gives within WaitUntil's 8 s, or null; the class
		/// constraint lets null mean "not yet".
		/// </summary>
		private static T Wait<T>(Func<T> get) where T : class
		{
			T v = null;
			FeedFixture.WaitUntil(() => (v = get()) != null);
			return v;
		}

		[Fact]
		public void SignedInStreamerSendsL1QuotesOfThePriceFile()
		{
			var s = Feed();
			// Asked by id alone, the system returns the streamer Feed already made.
			Assert.Same(s, feed.Sys.GetStreamer("FEED"));
			// The subscription id returned here is what SymbolAdd files the symbol under.
			int sub = s.Subscribe();
			s.SymbolAdd(new MTSymbol("GLOBX"), sub, StreamerSymbolSubType.L1);
			var prices = Prices("GLOBX").Select(f => Num(f[2])).ToList();
			SymbolData sd = Wait(() => s.GetSymbolDataForL1("GLOBX", false));
			// Waits for a last price and a positive spread, then the last must equal a price from
			// the file's third column.
			Assert.True(FeedFixture.WaitUntil(() => sd.Last > 0 && sd.Ask > sd.Bid));
			Assert.Contains(sd.Last, prices);
			Assert.True(s.IsSubscribed("GLOBX", StreamerSymbolSubType.L1));
		}

		// the quote's VWAP: the volume-weighted average of the day's trades, each trade moving it; a quote of yesterday starts again
		[Fact]
		public void L1QuoteKeepsTheDaysVWAPOfItsTrades()
		{
			var s = Feed();
			SymbolData sd = SData.Current.AddSymbolItem(new MTSymbol("UMBRL"));
			// The record looks like yesterday's day with a VWAP of 99; a new day's quote must drop
			// that, so the VWAP is worked out from the new ticks alone.
			sd.Open = 50; sd.Volume = 1000; sd.VWAP = 99; sd.TimeStamp = DateTime.UtcNow.AddDays(-1);
			// Ticks from before the subscription are left out of every expected value below.
			int first = sd.NumTicks;
			var seen = new List<(float vwap, int ticks)>();
			// Raised on the streamer's thread, so the list is locked on both sides.
			sd.DataChangedSync += (o, e) => { lock (seen) seen.Add((sd.VWAP, sd.NumTicks)); };
			s.SymbolAdd(new MTSymbol("UMBRL"), s.Subscribe(), StreamerSymbolSubType.L1);
			Assert.True(FeedFixture.WaitUntil(() => { lock (seen) return seen.Count(v => v.ticks > first) >= 3; }));
			List<(float vwap, int ticks)> trades;
			lock (seen) trades = seen.Where(v => v.ticks > first).ToList();
			var ticks = sd.GetTicks(first, sd.NumTicks - 1);
			foreach (var (vwap, n) in trades)
				Assert.Equal(ticks.Take(n - first).Sum(t => t.Price * t.Volume) / ticks.Take(n - first).Sum(t => t.Volume), vwap, 0.001);
		}

		// part of a feed symbol typed in a symbol box offers it: the connected site fills its source's lookup list
		[Fact]
		public void ConnectedSite_OffersItsSymbolsToTheLookup()
		{
			// Closed so Feed makes a new streamer and the site connects again within this test.
			feed.Sys.CloseOne("FEED");
			Feed();
			var box = new System.Windows.Forms.TextBox();
			var popup = new PRIRONOR.MTLookup.MTSymbolPopup(box, x => { });
			// A lower-case "glo" is enough for GLOBX to head the list.
			popup.PopulateLookupList("glo", LookupSymbols.LookupSourceFromStreamerID("FEED"));
			Assert.Equal("GLOBX", popup.AutoList.GetItemText(0, 0));
			popup.PopulateLookupList("initk", LookupSymbols.Source.Any);    // the trade ticket's box
			Assert.Equal("INITK", popup.AutoList.GetItemText(0, 0));
		}

		[Fact]
		public void WrongPasswordIsReportedAsAFailedLogin()
		{
			// Closed first so GetStreamer makes a new streamer with the wrong password instead of
			// returning the signed-in one.
			feed.Sys.CloseOne("FEED");
			var s = feed.Sys.GetStreamer("FEED", new SiteSettingsUser { NodeID = "FEED", Username = "demo", Password = "wrong" });
			// The finally closes the failed streamer by its InstanceID so later tests do not get
			// it.
			try
			{
				Assert.True(FeedFixture.WaitUntil(() => s.LoginAborted), $"state {s.State}");
				Assert.Equal("Failed login: Invalid user name or password", s.ErrorMsg);
				Assert.NotEqual(StreamerStates.IdleOrStreaming, s.State);
			}
			finally { feed.Sys.CloseOne(s.InstanceID); }
		}

		// the site's login dialog as the streamer shows it: Login with a blank user name keeps it open with its message,
		// Login with a user name then closes it as OK with that name for the site
		[Fact]
		public void LoginDialog_BlankUserName_StaysOpenWithItsMessage()
		{
			// The dialog writes the name it accepts back into this object, as the last assertion
			// checks.
			var user = new SiteSettingsUser { NodeID = "FEED", Username = "", Password = "demo123" };
			using (var dlg = new SiteLogin(Feed(), user))
			{
				bool closed = false, keptOpen = false;
				string error = null;
				dlg.FormClosed += (o, e) => closed = true;
				// Runs inside ShowDialog's loop: the first click, with a blank name, must leave
				// the dialog open with its Error text; the first TextBox then gets "demo" and the
				// second click closes it with OK.
				dlg.Shown += (o, e) =>
				{
					var login = (System.Windows.Forms.Button)dlg.AcceptButton;
					login.PerformClick();
					keptOpen = !closed;
					error = dlg.Error;
					dlg.Controls.OfType<System.Windows.Forms.TextBox>().First().Text = "demo";
					login.PerformClick();
				};
				Assert.Equal(System.Windows.Forms.DialogResult.OK, dlg.ShowDialog());
				Assert.True(keptOpen, "kept open after Login with a blank user name");
				Assert.Equal("Please enter a user name.", error);
				Assert.Equal("demo", user.Username);
			}
		}

		[Fact]
		public void DailyBackfillIsMergedIntoTheSymbolsData()
		{
			var s = Feed();
			// Asks for a year of daily history; the quotes are merged into the store's record for
			// UMBRL.
			s.Backfill("UMBRL", StreamerSymbolSubType.BackfillHIST, DateTime.UtcNow.AddYears(-1));
			SymbolData sd = null;
			// Waits until the record exists and holds at least 15 daily quotes.
			Assert.True(FeedFixture.WaitUntil(() => (sd = SData.Current.FindSymbolItem(new MTSymbol("UMBRL"), true)) != null && sd.NumHistQuotes >= 15));
			sd.LoadHistQuotes();
			// Close is a float, so the file's last price is cast to float before comparing; the
			// finally unloads the quotes the line above loaded.
			try { Assert.Equal((float)Num(Prices("UMBRL").Last()[2]), sd.HistQuotes.OrderBy(h => h.QuoteDate).Last().Close); }
			finally { sd.UnloadHistQuotes(); }
		}

		[Fact]
		public void DepthSubscriptionFillsTheBookAroundTheQuote()
		{
			var s = Feed();
			s.SymbolAdd(new MTSymbol("INITK"), s.Subscribe(), StreamerSymbolSubType.L2);
			L2FullRecord live = null, rec = null;
			Assert.True(FeedFixture.WaitUntil(() => (live = s.GetL2Record("INITK", false, false)) != null));
			// The copy is taken inside the change handler, so it holds the book as each update
			// left it rather than one the streamer is still writing.
			DataChangedHandler copy = (d, e) => rec = new L2FullRecord("INITK", live);   // the book as each update has finished it
			live.DataChangedSync += copy;
			Assert.True(FeedFixture.WaitUntil(() => rec != null && rec.BidItems.Length == 10 && rec.AskItems.Length == 10));
			live.DataChangedSync -= copy;
			var quotes = Prices("INITK").Select(f => (bid: Num(f[4]), ask: Num(f[5]))).ToList();
			double bestBid = rec.BidItems.Max(e => e.Price), bestAsk = rec.AskItems.Min(e => e.Price);
			// The best bid and ask together must match the bid and ask columns of one row of the
			// price file.
			Assert.Contains((bestBid, bestAsk), quotes);
			// The ten bid levels span 0.09 from best to lowest, e.g. 25.00 down to 24.91.
			Assert.Equal(bestBid - 0.09, rec.BidItems.Min(e => e.Price), 6);
		}

		[Theory]
		[InlineData("N1003", "Initek will supply components")]
		[InlineData("N9999", "Story N9999 not found")]
		public void NewsStoryIsAnsweredById(string id, string text)
		{
			var s = Feed();
			string story = null;
			var got = new ManualResetEventSlim();
			// The callback sets the event from the streamer's thread; a missing story still gets
			// an answer, its "not found" text.
			s.GetNewsStory(id, (sender, e) => { story = e.Data as string; got.Set(); });
			Assert.True(got.Wait(8000));
			Assert.Contains(text, story);
		}

		// a price alert on a symbol no window shows asks the quote source for it, triggers on its quotes, and lets go of it when removed
		[Fact]
		public void PriceAlertOnASymbolNoWindowShows_GetsItsQuotesFromTheSource()
		{
			var s = Feed();
			// App's private SDATA field is pointed at the fixture's store for this test and
			// restored in the finally.
			var sdata = typeof(App).GetField("SDATA", BindingFlags.Instance | BindingFlags.NonPublic);
			var oldStore = sdata.GetValue(MTSettings.CurrentApp);
			sdata.SetValue(MTSettings.CurrentApp, feed.Store); // as App's start opens it
			MTSettings.LastL1SourceID = "FEED";
			var alerts = MTSettings.Alerts;
			alerts.AlertManager.Start();
			// With a threshold of 1, the first INITK quote over it logs the alert.
			var a = new MTAlertBase { AlertCategory = MTAlertCategory.SingleSymbol, AlertType = MTAlertType.PriceUp, internalSymbols = "INITK", MainPrice = 1 };
			// The finally removes the alert and stops the manager even when an assertion fails.
			try
			{
				alerts.Update(a);
				Assert.True(FeedFixture.WaitUntil(() => alerts.AlertLog.GetItems("INITK").Count > 0), "alert logged");
				Assert.True(s.IsSubscribed("INITK", StreamerSymbolSubType.L1));
				alerts.Remove(a.ID);
				Assert.True(FeedFixture.WaitUntil(() => !s.IsSubscribed("INITK", StreamerSymbolSubType.L1)), "released");
			}
			finally { alerts.Remove(a.ID); alerts.AlertManager.Stop(); sdata.SetValue(MTSettings.CurrentApp, oldStore); }
		}

		[Fact]
		public void OptionChainIsBuiltAroundTheUnderlying()
		{
			var s = Feed();
			OptionChain chain = null;
			var got = new ManualResetEventSlim();
			// A lower-case symbol is accepted.
			s.GetOptionChain("acme", (sender, e) => { chain = e.Data as OptionChain; got.Set(); });
			Assert.True(got.Wait(8000));
			Assert.NotNull(chain);
			Assert.Equal(4, chain.ExpireDates.Count);
			// Four expiries × 17 strikes × a call and a put = 136 options.
			Assert.Equal(4 * 17 * 2, chain.Count);
			// The strikes lie within 9 of the underlying's price on each side.
			Assert.InRange((double)chain.Strikes.Min(), chain.UnderlyingPrice - 9, chain.UnderlyingPrice);
			Assert.InRange((double)chain.Strikes.Max(), chain.UnderlyingPrice, chain.UnderlyingPrice + 9);
		}

		/// <summary>the dashboard's Sources grid (StreamerListGrid) shown, with the state text of a site's row</summary>
		[Fact]
		public void SourcesGridListsTheStreamersAndItsMenuLogsOneInAgain()
		{
			var s = Feed();
			using (var form = new System.Windows.Forms.Form())
			{
				// The grid type is not public, so it is looked up by name in App's assembly and
				// created by reflection.
				var grid = (C1.Win.C1FlexGrid.C1FlexGrid)Activator.CreateInstance(typeof(App).Assembly.GetType("PRIRONOR.StreamerListGrid"));
				form.Controls.Add(grid);
				form.Show();
				// Scans the rows below the fixed ones for the one whose UserData is the streamer
				// with this id; -1 when it has none.
				int Row(string id) { for (int r = grid.Rows.Fixed; r < grid.Rows.Count; r++) if ((grid.Rows[r].UserData as Streamer.Streamer)?.StreamerID == id) return r; return -1; }
				string State(string id) => Row(id) < 0 ? null : $"{grid[Row(id), "State"]}|{grid[Row(id), "Status"]}";
				// Idle without subscriptions, Streaming with the other tests' ones
				Assert.True(Pump(() => State("FEED") == (s.GetSubCount(StreamerSymbolSubType.Any) > 0 ? "Streaming|Running" : "Idle|Running")), State("FEED"));
				// a streamer made later reaches the grid through StreamersChanged
				feed.Sys.GetStreamer("YAHOO");
				Assert.True(Pump(() => State("YAHOO") == "Idle|Running"), State("YAHOO"));

				var states = new List<StreamerStates>();
				// States arrive from the streamer's thread, so the list is locked on both sides.
				s.StateChanged += (o, e) => { lock (states) states.Add(e.NewState); };
				// Selecting FEED's row makes the context menu act on that streamer.
				grid.Row = Row("FEED");
				var menu = grid.ContextMenuStrip;
				menu.Show(grid, 0, 0);
				var relogin = menu.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(i => i.Text == "Force Re-Login");
				Assert.True(relogin.Enabled);
				relogin.PerformClick();
				menu.Close();
				// The re-login must pass through LoggingIn and end idle or streaming.
				Assert.True(Pump(() => { lock (states) return states.Contains(StreamerStates.LoggingIn) && states.Last() == StreamerStates.IdleOrStreaming; }), string.Join(",", states));
			}
		}

		/// <summary>the Sources grid stopped (its handle gone) and started and unpaused again (shown again) still follows a site's status</summary>
		[Fact]
		public void SourcesGridStoppedAndShownAgain_StillShowsAStatusChange()
		{
			var s = Feed();
			using (var form = new System.Windows.Forms.Form())
			{
				var grid = (C1.Win.C1FlexGrid.C1FlexGrid)Activator.CreateInstance(typeof(App).Assembly.GetType("PRIRONOR.StreamerListGrid"));
				form.Controls.Add(grid);
				form.Show();
				int Row(string id) { for (int r = grid.Rows.Fixed; r < grid.Rows.Count; r++) if ((grid.Rows[r].UserData as Streamer.Streamer)?.StreamerID == id) return r; return -1; }
				string Status(string id) => Row(id) < 0 ? null : $"{grid[Row(id), "Status"]}";
				Assert.True(Pump(() => Status("FEED") == "Running"), Status("FEED"));
				// Calls a public grid method by name, as the grid's type is not known at compile
				// time.
				void Call(string name, params object[] args) => grid.GetType().GetMethod(name).Invoke(grid, args);
				Call("Stop");           // as the grid's handle going does
				Call("Start");          // and the grid shown again
				Call("Pause", false);
				// The finally resumes the streamer so later tests get one that is running.
				s.Pause();
				try
				{
					Assert.True(Pump(() => Status("FEED") != null && Status("FEED") != "Running"), Status("FEED"));
				}
				finally { s.Resume(); }
			}
		}

		/// <summary>
		/// Runs DoEvents every 20 ms so grid updates posted to the UI thread take effect, and
		/// checks done once more when time runs out; 10 s by default.
		/// </summary>
		private static bool Pump(Func<bool> done, int ms = 10000)
		{
			for (var end = DateTime.UtcNow.AddMilliseconds(ms); !done() && DateTime.UtcNow < end; Thread.Sleep(20))
				System.Windows.Forms.Application.DoEvents();
			return done();
		}

		[Fact]
		public void PausedStreamersBackfillsAreCancelledAndAnAliasBackfillRunsOnResume()
		{
			var s = Feed();
			var seen = new List<BackfillActiveEventArgs>();
			// Only this streamer's events are kept, by its InstanceID.
			ActiveBackfillManager.BackfillActiveHandler h = (o, e) => { if (e.InstanceID == s.InstanceID) lock (seen) seen.Add(e); };
			ActiveBackfillManager.Current.BackfillActive += h;
			s.Pause();
			try
			{
				Thread.Sleep(300); // the thread stops at the pause gate of its next pass
				s.Backfill("GLOBX", StreamerSymbolSubType.BackfillOHLC);
				s.Backfill("INITK", StreamerSymbolSubType.BackfillTICK);
				// Both requests are queued while the thread waits at the pause gate.
				Assert.Equal(2, s.GetSubCount(StreamerSymbolSubTypeFlags.Backfill));
				s.RemoveSubscriptions(StreamerSymbolSubTypeFlags.Backfill); // the Sources grid's "Cancel All Intraday Backfills"
				Assert.Equal(0, s.GetSubCount(StreamerSymbolSubTypeFlags.Backfill));

				// An alias backfill: the data is fetched as ACME and stored under MYACME.
				s.Backfill("MYACME", "ACME", StreamerSymbolSubType.BackfillOHLC);
				Thread.Sleep(500);
				// While paused, no backfill may start.
				lock (seen) Assert.Empty(seen);
				s.Resume();
				Assert.True(FeedFixture.WaitUntil(() => { lock (seen) return seen.Count == 2; }));
				// Resuming gives exactly one start and one finish, both naming symbol and alias.
				Assert.Equal(new[] { "True ACME MYACME", "False ACME MYACME" }, seen.Select(e => $"{e.Started} {e.Symbol} {e.Alias}"));
				Assert.Equal("ACME", MTSettings.BackfillSymbolLookup.GetBFSymbol("FEED", "MYACME"));
				SymbolData sd = SData.Current.FindSymbolItem(new MTSymbol("MYACME"), true);
				// The ticks land in the alias's record.
				Assert.True(sd?.NumTicks > 0, $"{sd?.NumTicks} {sd?.LastBackfillDataDate}");
			}
			finally
			{
				ActiveBackfillManager.Current.BackfillActive -= h;
				s.Resume();
			}
		}

		// a broker login switched to another user on Settings > Trading - Accounts, its streamer signed in before, lists that user's accounts alone at Get Accounts
		[Fact]
		public void TradingAccountsPage_LoginSwitchedToAnotherUser_GetAccountsListsItsAccountsAlone()
		{
			var login = new TradeSettingsUser { SiteID = "FEED", Username = "demo", Password = "demo123" };
			login.Accounts.Add(new TradeAccount { Parent = login, AccountID = "DEMO1" });
			// The broker login is registered as the settings page keeps it, so the page lists it.
			MTSettings.TradeSites[login.NodeID] = login;
			var ts = (Streamer.Streamer)feed.Sys.GetTradeStreamer(login.Accounts[0], login);
			Assert.True(FeedFixture.WaitUntil(() => ts.State == StreamerStates.IdleOrStreaming), $"state {ts.State} {ts.ErrorMsg}");
			using (var page = new PRIRONOR.SettingsUI.SettingsTradingAccounts())
			{
				object F(string name) => page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
				var logins = (WinForms.ListBox)F("lstLogins");
				// The list shows each login as "site: user", which is how this one is picked.
				logins.SelectedIndex = logins.Items.IndexOf("FEED: demo");
				((WinForms.TextBox)F("txtUser")).Text = "trader";
				((WinForms.TextBox)F("txtPassword")).Text = "trader456";
				// The click handler is private and is called directly, with a null sender.
				page.GetType().GetMethod("BtGetAccounts_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
				// The second column of each row must list only the trader's account.
				Assert.Equal(new[] { "TRD2" }, ((WinForms.ListView)F("lvAccounts")).Items.Cast<WinForms.ListViewItem>().Select(i => i.SubItems[1].Text));
			}
			MTSettings.TradeSites.Remove(login.NodeID);
		}

		[Fact]
		public void MarketAndLimitOrdersFillAndShowInPositionsAndTransactions()
		{
			var login = new TradeSettingsUser { SiteID = "FEED", Username = "trader", Password = "trader456" };
			var account = new TradeAccount { Parent = login, AccountID = "TRD2" };
			var ts = (Streamer.Streamer)feed.Sys.GetTradeStreamer(account, login);
			Assert.NotNull(ts);
			Assert.True(FeedFixture.WaitUntil(() => ts.State == StreamerStates.IdleOrStreaming), $"state {ts.State} {ts.ErrorMsg}");
			// Starts the account so its orders, transactions and positions flow into the trade
			// manager.
			ts.TradeAccountStart("TRD2");
			string key = account.AccountKey;

			// Sends a one-leg day order to buy 100 ACME.
			Order Send(OrderType type, decimal limit)
			{
				var o = new Order(TradeCommandType.NewOrder) { TargetAccountID = "TRD2" };
				TradeLeg leg = o.AddLeg();
				leg.Symbol = "ACME"; leg.Quantity = 100; leg.Action = OrderAction.Buy; leg.OrderType = type; leg.LimitPrice = limit; leg.TIF = OrderTimeInForce.Day;
				ts.TradeSendCommand(o);
				return o;
			}
			// Null until the broker has given the order an id and its transaction has arrived.
			MTTradeTransaction Trans(Order o) => MTTradeManager.Current.GetTransactions(key).Items.ToList().FirstOrDefault(t => o.OrderID != null && t.OrderID == o.OrderID);

			Order market = Send(OrderType.Market, 0);
			Order limit = Send(OrderType.Limit, 1000m); // at or over the ask: fills at the ask
			Order resting = Send(OrderType.Limit, 1m);  // far under the ask: stays open
			Assert.True(FeedFixture.WaitUntil(() => Trans(market) != null && Trans(limit) != null && Trans(resting) != null));
			Assert.Equal(OrderStatus.Filled, Trans(market).StatusID);
			Assert.Equal(OrderStatus.Filled, Trans(limit).StatusID);
			Assert.Equal(OrderStatus.Open, Trans(resting).StatusID);
			// A fill under 1000 shows the limit filled at the ask, not at its limit.
			Assert.True(Trans(limit).Fills.Single().Price < 1000);
			// The market and marketable limit orders add 100 each; the resting order adds none.
			Assert.True(FeedFixture.WaitUntil(() => MTTradeManager.Current.GetPositions(key).Items.ToList().Any(p => p.Symbol == "ACME" && p.QTY == 200)));
		}
	}

	// a symbol on the feed (a chart's level I) and on its depth source (a Level II's level I and depth): both replay the
	// same trades into its one record, which stores each once; its day, begun before midnight New York, starts again
	[Collection("SData")]
	public class TwoSourceTests : IClassFixture<FeedFixture>
	{
		private readonly FeedFixture feed;
		public TwoSourceTests(FeedFixture feed) { this.feed = feed; }

		[Fact]
		public void TradeOnTwoSourcesIsStoredOnce_InTheNewYorkDay()
		{
			var ny = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
			SymbolData sd = SData.Current.AddSymbolItem(new MTSymbol("GLOBX"));
			// Sets the record's time one minute before today's New York midnight: at 15:00 UTC in
			// summer, New York is 11:00, its midnight is 04:00 UTC, so the time is 03:59 UTC.
			sd.Open = 50; sd.Volume = 1000000; sd.TimeStamp = TimeZoneInfo.ConvertTimeToUtc(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ny).Date, ny).AddMinutes(-1);
			var chart = feed.Sys.GetStreamer("FEED", new SiteSettingsUser { NodeID = "FEED", Username = "demo", Password = "demo123" });
			var depth = feed.Sys.GetStreamer("CBOESNAP");
			Assert.True(FeedFixture.WaitUntil(() => chart.State == StreamerStates.IdleOrStreaming && depth.State == StreamerStates.IdleOrStreaming));
			// Only ticks from here on are checked, not ones stored before the subscriptions.
			long start = DateTime.UtcNow.Ticks;
			chart.SymbolAdd(new MTSymbol("GLOBX"), chart.Subscribe(), StreamerSymbolSubType.L1);
			int sub = depth.Subscribe();
			depth.SymbolAdd(new MTSymbol("GLOBX"), sub, StreamerSymbolSubType.L1);
			depth.SymbolAdd(new MTSymbol("GLOBX"), sub, StreamerSymbolSubType.L2);
			// Waits for six ticks in the one record both sources write to.
			Assert.True(FeedFixture.WaitUntil(() => sd.NumTicks >= 6));
			TickQuote[] ticks;
			double volume;
			// Locked so the ticks and the volume are read as one consistent state.
			lock (sd) { ticks = sd.GetTicks(0, sd.NumTicks - 1).Where(t => t.QuoteTimeTicks >= start).ToArray(); volume = sd.Volume; }
			// 500 ms is 5,000,000 ticks, so no two stored trades may share a 500 ms slot.
			Assert.Equal(ticks.Length, ticks.Select(t => t.QuoteTimeTicks / (TimeSpan.TicksPerMillisecond * 500)).Distinct().Count());   // one a replay step
			// The volume must be just the sum of the new ticks, so the 1,000,000 set before
			// midnight was dropped and no trade was counted twice.
			Assert.Equal(ticks.Sum(t => t.Volume), volume, 3);
		}
	}
}
