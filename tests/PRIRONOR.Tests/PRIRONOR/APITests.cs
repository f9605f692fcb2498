/*
 * Integration tests of the local request API over HTTP and WebSocket, answered from the feed
 * reached through FeedFixture. The constructor points the API settings at two free loopback ports
 * and enables both servers, and Dispose clears the enabled flags. Get sends one "/REQ?" query and
 * returns its status and body; Feed returns the "FEED" streamer once it is idle or streaming. Each
 * WebSocket test queues the parsed replies and takes from the queue until the expected command
 * arrives, so every step waits on the reply before it. Tests in the "SData" collection run one at
 * a time, and these tests change global settings and the shared store.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Tests.Streams;
using Xunit;

namespace PRIRONOR.Tests.API
{
	/// <summary>
	/// The local API as the settings start it (App.API_HTTPStart / API_WSStart) for a user whose
	/// plan includes it, on free loopback ports, answering from the stand-in feed.
	/// </summary>
	[Collection("SData")]
	public class APITests : IClassFixture<FeedFixture>, IDisposable
	{
		/// <summary>
		/// This fixture is shared by every test in the class.
		/// </summary>
		private readonly FeedFixture feed;
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own pair of ports.
		/// </summary>
		private readonly int httpPort = FeedFixture.FreePort(), wsPort = FeedFixture.FreePort();

		public APITests(FeedFixture feed)
		{
			this.feed = feed;
			MTSettings.APIHTTPPort = (ushort)httpPort;
			MTSettings.APIHTTPEnabled = true;
			MTSettings.APIWSPort = (ushort)wsPort;
			MTSettings.APIWSEnabled = true;
		}

		/// <summary>
		/// The next test's constructor sets both flags again, with its own ports.
		/// </summary>
		public void Dispose()
		{
			MTSettings.APIHTTPEnabled = false;
			MTSettings.APIWSEnabled = false;
		}

		private (int code, string body) Get(string query)
		{
			var req = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{httpPort}/REQ?{query}");
			// Each request may take at most eight seconds.
			req.Timeout = 8000;
			HttpWebResponse resp;
			// HttpWebRequest throws on error statuses. When the exception carries a response, its
			// status and body are read like any other reply; a refused connection or a timeout
			// still propagates and fails the test.
			try { resp = (HttpWebResponse)req.GetResponse(); }
			catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
			using (resp)
			using (var r = new StreamReader(resp.GetResponseStream()))
				return ((int)resp.StatusCode, r.ReadToEnd());
		}

		private Streamer.Streamer Feed()
		{
			var s = feed.Sys.GetStreamer("FEED", new SiteSettingsUser { NodeID = "FEED", Username = "demo", Password = "demo123" });
			// WaitUntil returns false on timeout, and the failure message shows the streamer's
			// state and error.
			Assert.True(FeedFixture.WaitUntil(() => s.State == StreamerStates.IdleOrStreaming), $"state {s.State} {s.ErrorMsg}");
			return s;
		}

		private static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

		[Fact]
		public void LastQuoteAndHistoryOfAStreamedSymbol()
		{
			var s = Feed();
			s.SymbolAdd(new MTSymbol("ACME"), s.Subscribe(), StreamerSymbolSubType.L1);
			Assert.True(FeedFixture.WaitUntil(() => (s.GetSymbolDataForL1("ACME", false)?.Last ?? 0) > 0));
			// The feed's price file, split on commas: column 1 is the symbol, 2 the last price,
			// and 4 and 5 the bid and ask.
			var file = File.ReadLines(Path.Combine(MTSettings.AppDataPath, "feed_prices.csv")).Select(l => l.Split(',')).ToList();

			// The reply is "OK" followed by one comma-separated quote line, with the symbol at 0,
			// last at 3, bid at 4 and ask at 5.
			var (code, body) = Get("GETLASTQUOTE,ACME");
			Assert.Equal(200, code);
			string[] lines = body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			Assert.Equal("OK", lines[0]);
			string[] q = lines[1].Split(',');
			Assert.Equal("ACME", q[0]);
			var acme = file.Where(f => f[1] == "ACME").ToList();
			// Which file row is current depends on timing, so any row for the symbol may match.
			Assert.Contains(acme, f => Num(f[2]) == Num(q[3])); // last
			Assert.Contains(acme, f => Num(f[4]) == Num(q[4])); // bid
			Assert.Contains(acme, f => Num(f[5]) == Num(q[5])); // ask

			// This requests one year of daily history, and the wait needs 15 stored bars before
			// the query.
			s.Backfill("UMBRL", StreamerSymbolSubType.BackfillHIST, DateTime.UtcNow.AddYears(-1));
			Assert.True(FeedFixture.WaitUntil(() => (SData.Current.FindSymbolItem(new MTSymbol("UMBRL"), true)?.NumHistQuotes ?? 0) >= 15));
			(code, body) = Get("GETHISTORY,UMBRL,0,0,1D");
			Assert.Equal(200, code);
			lines = body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal("OK", lines[0]);
			// Each line after "OK" is one daily bar, 15 are expected, and the last bar's field 4
			// must equal the final file price to four decimals.
			Assert.Equal(15, lines.Length - 1);
			Assert.Equal(Num(file.Last(f => f[1] == "UMBRL")[2]), Num(lines.Last().Split(',')[4]), 4);
		}

		[Fact]
		public void SymbolsAddedToANewPortfolioAreEnumerated()
		{
			// "%20" puts a space in the new portfolio's name. The reply's second line starts with
			// the new portfolio's ID, followed by a space.
			var (code, body) = Get("ADDSTOCKSTOPORT,NEW:API%20Test,ACME,GLOBX");
			Assert.Equal(200, code);
			string id = body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)[1].Trim().Split(' ')[0];
			try
			{
				(code, body) = Get("ENUMPORTSYMBOLS," + id);
				Assert.Equal(200, code);
				Assert.StartsWith("OK", body);
				Assert.Contains("ACME", body);
				Assert.Contains("GLOBX", body);
				// An unknown portfolio ID is answered with "*NOID*" in the body.
				Assert.Contains("*NOID*", Get("ENUMPORTSYMBOLS,NOSUCHPORT").body);
			}
			finally { MTSettings.Portfolios.Remove(id); }
		}

		// a time-sales request whose start is a date alone lists the trades from that day's midnight in New York
		[Fact]
		public void TimeSalesFromADateAlone_StartsAtThatDaysMidnight()
		{
			// The factory takes the Windows zone ID, and the reply's times are compared in this
			// zone.
			var tz = PRIRONOR.Util.TimeConverterFactory.GetTimeConverter("Eastern Standard Time");
			int? hint = null;
			// Going two days back places all three ticks in the past.
			DateTime day = tz.UTCToLocal(DateTime.UtcNow, ref hint).Date.AddDays(-2);
			var sd = SData.Current.AddSymbolItem(new MTSymbol("TSDAY"));
			// The ticks fall at 01:00 and 12:00 on that day and at 12:00 the next day (hour 36),
			// each converted from New York time to UTC ticks.
			foreach (var t in new[] { day.AddHours(1), day.AddHours(12), day.AddHours(36) })
				Assert.True(sd.AddTick(new TickQuote(10, 9.99f, 10.01f, 100, tz.LocalToUTC(t, ref hint).Ticks)));

			// The start is a date in M/d/yyyy form with no time, and the end is 0.
			var (code, body) = Get("GETTIMESALES,TSDAY," + day.ToString("M/d/yyyy", CultureInfo.InvariantCulture) + ",0");
			Assert.Equal(200, code);
			string[] lines = body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			// "OK" plus all three ticks, including the next day's, and the first tick is reported
			// in New York time.
			Assert.Equal(4, lines.Length);
			Assert.StartsWith(day.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + ",01:00:00", lines[1]);
		}

		// a symbol set without a color goes to the blue link group, as the request's syntax lets the color out
		[Fact]
		public void LinkedSymbolSetWithoutAColor_IsTheBlueGroupsSymbol()
		{
			// A do-nothing handler is subscribed to both colours, so each group has a listener.
			SymbolLinkChangedEventHandler linked = (o, e) => { }; // a window linked to each group
			MTSettings.SymbolLinkMgr.Subscribe(PRIRONOR.Util.MTLinkColor.Blue, linked);
			MTSettings.SymbolLinkMgr.Subscribe(PRIRONOR.Util.MTLinkColor.Red, linked);
			try
			{
				Assert.Equal(200, Get("SETLINKEDSYMBOL,GLOBX").code);
				// A reply is "OK" with the symbol on the next line.
				Assert.Equal(new[] { "OK", "GLOBX" }, Get("GETLINKEDSYMBOL,BLUE").body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
				Assert.Equal(200, Get("SETLINKEDSYMBOL,ACME,RED").code);
				Assert.Equal(new[] { "OK", "ACME" }, Get("GETLINKEDSYMBOL,RED").body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
			}
			finally { MTSettings.SymbolLinkMgr.Unsubscribe(linked); }
		}

		/// <summary>
		/// An unknown command gets 404 and too few parameters get 400; both bodies start with
		/// "Error:".
		/// </summary>
		[Theory]
		[InlineData("NOSUCHCMD,1", 404, "Error: Command")]
		[InlineData("GETHISTORY,ACME", 400, "Error: Four parameters are required")]
		public void MistakenRequestsAreRefused(string query, int code, string text)
		{
			var r = Get(query);
			Assert.Equal(code, r.code);
			Assert.StartsWith(text, r.body);
		}

		[Fact]
		public void WebSocketSignInIsRefusedWhenThePlanLacksTheAPI()
		{
			var http = new PRIRONOR.HTTPHandler.HTTPConnection();
			// The admin call leaves the account with the RESTWS flag alone. The sign-in that
			// follows reloads the flags, after which WebSocket use is refused.
			http.GET(MTSettings.VendorServicesURL + "admin/flags?uid=tester&flags=RESTWS");
			try
			{
				Assert.True(MTSettings.AppAccount.Authenticate());
				Assert.False(MTSettings.APIPermittedWS);
				using (var ws = new WebSocketSharp.WebSocket($"ws://127.0.0.1:{wsPort}/"))
				{
					var got = new BlockingCollection<string>();
					ws.OnMessage += (o, e) => got.Add(e.Data);
					ws.Connect();
					ws.Send($"{{\"cmd\":\"connect\",\"pwd\":\"{FeedFixture.AppPassword}\"}}");
					string reply = null;
					// Each take waits up to eight seconds, and messages for other commands are
					// skipped until the connect reply.
					while (got.TryTake(out string m, 8000)) if (m.Contains("\"connect\"")) { reply = m; break; }
					Assert.Contains("\"code\":403", reply);
				}
			}
			finally
			{
				// Both flags are put back and the user signs in again, so the permission returns
				// for later tests, as the check after this block confirms.
				http.GET(MTSettings.VendorServicesURL + "admin/flags?uid=tester&flags=RESTWS%20RESTWS_MAIN");
				MTSettings.AppAccount.Authenticate();
			}
			Assert.True(MTSettings.APIPermittedWS);
		}

		[Fact]
		public void WebSocketSessionGetsL1UpdatesCandlesAndTradeUpdates()
		{
			// the user's own settings of the feed and of the broker login the API uses
			MTSettings.Sites["FEED"] = new SiteSettingsUser { NodeID = "FEED", Name = "Stand-in Feed", Username = "demo", Password = "demo123" };
			// The account key used below joins the site ID and the account ID with a colon, as in
			// "FEED:TRD2".
			var login = new TradeSettingsUser { SiteID = "FEED", Username = "trader", Password = "trader456" };
			login.Accounts.Add(new TradeAccount { Parent = login, AccountID = "TRD2" });
			MTSettings.TradeSites[login.NodeID] = login;
			var got = new BlockingCollection<JObject>();
			using (var ws = new WebSocketSharp.WebSocket($"ws://127.0.0.1:{wsPort}/"))
			{
				var seen = new ConcurrentQueue<string>();
				// Every raw message is kept in seen for the failure text, and only messages
				// starting with "{" are parsed and queued.
				ws.OnMessage += (o, e) => { seen.Enqueue(e.Data); if (e.Data.StartsWith("{")) got.Add(JObject.Parse(e.Data)); };
				ws.Connect();
				// Sends the JSON unless it is empty, in which case it only waits for a pushed
				// message. It then drops replies until one matches cmd, ignoring case, and passes
				// match. The ten-second deadline covers all takes together, and each take waits at
				// least 1 ms.
				JObject Ask(string json, string cmd, Func<JObject, bool> match = null)
				{
					if (json.Length > 0) ws.Send(json);
					var until = DateTime.UtcNow.AddSeconds(10);
					while (got.TryTake(out JObject m, Math.Max(1, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
						if (string.Equals((string)m["cmd"], cmd, StringComparison.OrdinalIgnoreCase) && (match == null || match(m))) return m;
					Assert.Fail(cmd + " not answered; got: " + string.Join(" | ", seen));
					return null;
				}

				// Order matters: streaming is refused before a successful connect, and a wrong
				// password is refused too.
				Assert.Equal("fail", (string)Ask("{\"cmd\":\"startDataStreamer\",\"streamerID\":\"FEED\"}", "startDataStreamer")?["status"]); // not signed in yet
				Assert.Equal("fail", (string)Ask("{\"cmd\":\"connect\",\"pwd\":\"wrong\"}", "connect")?["status"]);
				Assert.Equal("OK", (string)Ask($"{{\"cmd\":\"connect\",\"pwd\":\"{FeedFixture.AppPassword}\"}}", "connect")?["status"]);
				Assert.Equal("OK", (string)Ask("{\"cmd\":\"startDataStreamer\",\"streamerID\":\"FEED\",\"reqID\":\"s1\"}", "startDataStreamer")?["status"]);
				Assert.Equal("OK", (string)Ask("{\"cmd\":\"subscribeL1\",\"streamerID\":\"FEED\",\"sym\":\"INITK\"}", "subscribeL1")?["status"]);
				JObject l1 = Ask("", "L1Update");
				Assert.NotNull(l1);
				Assert.Contains("INITK", l1.ToString());
				// The reply to backfillAndGetCandles arrives as getCandles and echoes the reqID.
				JObject candles = Ask("{\"cmd\":\"backfillAndGetCandles\",\"reqID\":\"b1\",\"streamerID\":\"FEED\",\"sym\":\"UMBRL\",\"type\":\"hist\",\"candleSize\":\"1D\"}", "getCandles");
				Assert.Equal("b1", (string)candles["reqID"]);
				Assert.NotEmpty((JArray)candles["payload"]["data"]);

				Assert.Equal("OK", (string)Ask("{\"cmd\":\"startTradingAccount\",\"accountKey\":\"FEED:TRD2\"}", "startTradingAccount")?["status"]);
				// sendTrade answers with a lowercase "ok", while the other commands answer "OK".
				Assert.Equal("ok", (string)Ask("{\"cmd\":\"sendTrade\",\"reqID\":\"t1\",\"accountKey\":\"FEED:TRD2\",\"order\":{\"Legs\":[{\"Symbol\":\"INITK\",\"Quantity\":5,\"Action\":\"Buy\",\"OrderType\":\"Market\"}]}}", "sendTrade")?["status"]);
				JObject update = Ask("", "tradeCommandUpdate");
				Assert.NotNull(update);
				Assert.Equal("OK", (string)update["status"]);
				Assert.Equal("t1", (string)update["reqID"]);
				Assert.Equal("INITK", (string)update["payload"]?["order"]?["Legs"]?[0]?["Symbol"]);
				// the order's enum values by their declared names
				var leg = update["payload"]["order"]["Legs"][0];
				Assert.Equal(("Buy", "Market"), ((string)leg["Action"], (string)leg["OrderType"]));

				// a limit far below the market stays open at the broker until it is cancelled
				Func<string, Func<JObject, bool>> status = st => m => m["payload"]["transactions"].Any(t => (string)t["StatusID"] == st);
				ws.Send("{\"cmd\":\"sendTrade\",\"reqID\":\"t2\",\"accountKey\":\"FEED:TRD2\",\"order\":{\"Legs\":[{\"Symbol\":\"INITK\",\"Quantity\":5,\"Action\":\"Buy\",\"OrderType\":\"Limit\",\"LimitPrice\":1}]}}");
				// A limit price of 1 keeps the order open, and the OrderID is taken from the last
				// Open transaction.
				string orderID = (string)Ask("", "transactionsUpdate", status("Open"))["payload"]["transactions"].Last(t => (string)t["StatusID"] == "Open")["OrderID"];
				ws.Send($"{{\"cmd\":\"cancelTrade\",\"reqID\":\"c1\",\"accountKey\":\"FEED:TRD2\",\"orderID\":\"{orderID}\"}}");
				// Waits for an update in which this same order is Canceled.
				Assert.Contains(Ask("", "transactionsUpdate", status("Canceled"))["payload"]["transactions"], t => (string)t["OrderID"] == orderID && (string)t["StatusID"] == "Canceled");
			}
		}

		[Fact]
		public void WebSocketIntradayBackfillFinishesWithCandles()
		{
			MTSettings.Sites["FEED"] = new SiteSettingsUser { NodeID = "FEED", Name = "Stand-in Feed", Username = "demo", Password = "demo123" };
			var got = new BlockingCollection<JObject>();
			using (var ws = new WebSocketSharp.WebSocket($"ws://127.0.0.1:{wsPort}/"))
			{
				ws.OnMessage += (o, e) => { if (e.Data.StartsWith("{")) got.Add(JObject.Parse(e.Data)); };
				ws.Connect();
				// Unlike the helper in the previous test, cmd must match exactly and action, when
				// given, is read from the payload. Each take waits up to 15 seconds afresh, and a
				// timeout returns null.
				JObject Ask(string json, string cmd, string action = null)
				{
					ws.Send(json);
					while (got.TryTake(out JObject m, 15000))
						if ((string)m["cmd"] == cmd && (action == null || (string)m["payload"]?["action"] == action)) return m;
					return null;
				}
				// The replies to connect and startDataStreamer are not checked; a failure shows up
				// in the later asserts.
				Ask($"{{\"cmd\":\"connect\",\"pwd\":\"{FeedFixture.AppPassword}\"}}", "connect");
				Ask("{\"cmd\":\"startDataStreamer\",\"streamerID\":\"FEED\"}", "startDataStreamer");
				Feed(); // active before the backfill is asked
				// The backfill counts as done only when a reply with the action "finished"
				// arrives.
				Assert.NotNull(Ask("{\"cmd\":\"backfill\",\"streamerID\":\"FEED\",\"sym\":\"GLOBX\",\"type\":\"intra\"}", "backfill", "finished"));
				JObject candles = Ask("{\"cmd\":\"backfillAndGetCandles\",\"streamerID\":\"FEED\",\"sym\":\"ACME\",\"type\":\"intra\",\"candleSize\":\"5\"}", "getCandles");
				Assert.NotEmpty((JArray)candles?["payload"]?["data"]);
				// the feed moves its rows onto the weekdays before today: the ticks keep the rows' times of day and prices
				string[] row = File.ReadLines(Path.Combine(MTSettings.AppDataPath, "feed_prices.csv")).Last(l => l.Contains(",ACME,")).Split(',');
				// The time is parsed as UTC so that its time of day compares with the ticks' "t"
				// values.
				DateTime rowT = DateTime.Parse(row[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
				JArray ticks = (JArray)Ask("{\"cmd\":\"backfillAndGetTicks\",\"streamerID\":\"FEED\",\"sym\":\"ACME\",\"type\":\"intra\"}", "getTicks")?["payload"]?["data"];
				// The price is compared exactly, as a float.
				Assert.Contains(ticks, t => ((DateTime)t["t"]).TimeOfDay == rowT.TimeOfDay && (float)t["p"] == (float)Num(row[2]));
			}
		}
	}
}
