// Stand-in for a market-data feed and broker site; no real feed or broker is reached. This is the
// script section of FEED.site (make_site.py packs it): the program compiles it at run time and
// runs it in a Streamer like any site script. It reads its prices, news and users from files of
// the app data folder (feed_prices.csv, feed_news.csv, feed_users.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace StandInFeedScript
{
	/// <summary>
	/// Serves, from a price file of ticks (time, symbol, price, size, bid, ask): level I quotes and
	/// ticks replayed as time moves on through the file's last day, intraday bars, ticks and daily
	/// bars for backfill (the file's days moved up to the last market days), a depth book around
	/// the current quote, news headlines and stories from a news file, option chains built around
	/// the underlying's price, and a simulated broker account: market orders fill at the ask (buy)
	/// or bid (sell), limit and stop orders when the quotes reach them; cancel and modify work;
	/// positions, balances and transactions follow from the fills. It signs in with a user and
	/// password of its users file (SHA-256 of the password) and refuses a wrong one; a site whose
	/// header says LoginType None serves its data without a login.
	/// </summary>
	public class FeedScript : IBackfillStreamerScript, IL1StreamerScript, IL2StreamerScript, INewsStreamerScript,
		IOptionChainStreamerScript, ITradeStreamerScript, IDisposable
	{
		public const string PriceFile = "feed_prices.csv";
		public const string NewsFile = "feed_news.csv";
		public const string UsersFile = "feed_users.txt";
		/// <summary>milliseconds between two replayed ticks of a symbol</summary>
		public const int ReplayStepMS = 500;
		public const double TickSize = 0.01;
		/// <summary>the rows' sessions are New York's: so is the day a quote's open, high, low, volume and VWAP count in</summary>
		private static readonly TimeConverter NewYork = TimeConverterFactory.GetTimeConverter("Eastern Standard Time");

		public static TradeScriptFlags TradeFlagsREF
		{
			get { return TradeScriptFlags.TradeEdit_QTY | TradeScriptFlags.TradeEdit_OrderType | TradeScriptFlags.TradeEdit_LimitPrice | TradeScriptFlags.TradeEdit_StopPrice | TradeScriptFlags.TradeEdit_TIF; }
		}
		TradeScriptFlags ITradeStreamerScript.TradeFlagsREF { get { return TradeFlagsREF; } }

		private class Tick
		{
			public DateTime Time;
			public string Symbol;
			public double Price, Size, Bid, Ask;
		}

		private class Account
		{
			public string ID;
			public double Cash;
			public double Realized;
			public Dictionary<string, double> Qty = new Dictionary<string, double>();
			public Dictionary<string, double> AvgPrice = new Dictionary<string, double>();
			public List<MTTradeTransaction> Orders = new List<MTTradeTransaction>();
			public Dictionary<string, string> Parent = new Dictionary<string, string>(); // a child order: the order whose fill starts it
			public HashSet<string> Oca = new HashSet<string>(); // the orders of one-cancels-another groups (a group: one ClientOrderID)
		}

		private readonly object _lock = new object();
		private readonly Dictionary<string, List<Tick>> _history = new Dictionary<string, List<Tick>>();
		private readonly Dictionary<string, List<Tick>> _replay = new Dictionary<string, List<Tick>>();
		private readonly Dictionary<string, double> _prevClose = new Dictionary<string, double>(); // the last price before the replayed day
		private readonly Dictionary<string, double[]> _range52 = new Dictionary<string, double[]>(); // the highest and lowest price of the rows held
		private readonly Dictionary<string, int> _cursor = new Dictionary<string, int>();
		private readonly Dictionary<string, Tick> _quote = new Dictionary<string, Tick>();
		private readonly Dictionary<string, double> _lastPrice = new Dictionary<string, double>();
		private readonly HashSet<string> _l1 = new HashSet<string>();
		private readonly HashSet<string> _l2 = new HashSet<string>();
		private readonly HashSet<string> _news = new HashSet<string>();
		private readonly Dictionary<string, string[]> _stories = new Dictionary<string, string[]>();
		private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
		private DateTime _lastStep = DateTime.MinValue;
		private DateTime _newsStart; // the news file's ages count from here
		private long _orderSeq = 0;
		private int _activeBackfills = 0;
		private long _bytes = 0;
		private long _lastActivity = 0;
		private string _account; // the account of the user signed in
		private bool _loaded;

		public IStreamer Streamer { get; set; }

		public bool LoggedIn { get; private set; }
		public bool Connected { get; private set; }
		public string ErrorMessage { get; private set; }
		public bool LoginLockedOut { get { return false; } }
		public long LastActivityTimeTicks { get { return _lastActivity; } }
		public long InactivityLoginTime { get { return 0; } }
		public TimeFrame StreamerTimeframe { get { return Streamer == null ? null : Streamer.GetTimeframe(null); } }
		public int NumActiveControlRequests { get { return 0; } }
		public int MaxConcurrentControlRequests { get { return 4; } }
		public int NumActiveBackfills { get { return _activeBackfills; } }
		public int GetMaxConcurrentBackfills() { return 2; }
		public int GetMaxConcurrentSymbols(StreamerSymbolSubType subType) { return 500; }
		public int GetMaxSymbolsPerRequest(StreamerSymbolSubType subType) { return 50; }
		public bool Throttle(StreamerSymbolSubType subType) { return false; }
		public MTIndexSiteSupportedList IndexSiteSupportedList { get { return null; } }
		public bool UseSeparateL1SubWithL2 { get { return true; } }
		public bool AllowDOMCustPriceInc { get { return true; } }
		public int GetBandwidth() { return (int)Interlocked.Exchange(ref _bytes, 0); }
		public string GetStreamerStats() { return string.Format("symbols={0} depth={1} news={2}", _l1.Count, _l2.Count, _news.Count); }
		public bool CopyAuth(IStreamerScript targetScript) { return false; }
		public bool DEBUG_InjectStreamRecord(byte[] value) { return false; }
		public void DEBUG_Break() { }
		public List<string> GetCustNewsSymbols() { return _stories.Values.SelectMany(s => s[2].Split(',')).Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList(); }

		private string ID { get { return Streamer.StreamerID; } }

		#region Files
		/// <summary>Reads the price and news files once.</summary>
		private void Load()
		{
			lock (_lock)
			{
				if (_loaded) return;
				List<Tick> all = new List<Tick>();
				foreach (string line in Streamer.LoadStringFile(PriceFile))
				{
					string[] f = line.Split(',');
					if (f.Length < 6) continue;
					DateTime t;
					if (!DateTime.TryParse(f[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t)) continue;
					Tick k = new Tick() { Time = t, Symbol = f[1].Trim().ToUpperInvariant(), Price = D(f[2]), Size = D(f[3]), Bid = D(f[4]), Ask = D(f[5]) };
					if (k.Price > 0) all.Add(k);
				}
				if (all.Count > 0)
				{
					// The file's days move, newest first, onto the weekdays before today (New York's), so
					// that its history ends the day before, as a live feed's does.
					DateTime lastDay = all.Max(k => k.Time).Date;
					Dictionary<DateTime, DateTime> moved = new Dictionary<DateTime, DateTime>();
					DateTime to = Day(DateTime.UtcNow);
					foreach (DateTime d in all.Select(k => k.Time.Date).Distinct().OrderByDescending(d => d))
					{
						do to = to.AddDays(-1); while (to.DayOfWeek == DayOfWeek.Saturday || to.DayOfWeek == DayOfWeek.Sunday);
						moved[d] = to;
					}
					foreach (var g in all.GroupBy(k => k.Symbol))
					{
						List<Tick> ticks = g.OrderBy(k => k.Time).ToList();
						_replay[g.Key] = ticks.Where(k => k.Time.Date == lastDay).ToList();
						Tick before = ticks.LastOrDefault(k => k.Time.Date < lastDay);
						if (before != null) _prevClose[g.Key] = before.Price;
						foreach (Tick k in ticks) k.Time = moved[k.Time.Date] + k.Time.TimeOfDay;
						_history[g.Key] = ticks;
						_range52[g.Key] = new[] { ticks.Max(k => k.Price), ticks.Min(k => k.Price) };
						_quote[g.Key] = ticks[ticks.Count - 1];
					}
				}
				foreach (string line in Streamer.LoadStringFile(NewsFile))
				{
					// id|minutes old (below zero: minutes after the start)|symbols|headline|story
					string[] f = line.Split('|');
					if (f.Length < 5 || f[0].StartsWith("#")) continue;
					_stories[f[0].Trim()] = f;
				}
				_newsStart = DateTime.UtcNow;
				_loaded = true;
			}
		}

		private static double D(string s)
		{
			double d;
			return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		private static string Hash(string password)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
				return string.Concat(h.Select(b => b.ToString("x2")));
			}
		}

		/// <summary>
		/// The users file: user:sha256(password):accountID:starting cash, one a line.
		/// </summary>
		private string[] FindUser(string user)
		{
			foreach (string line in Streamer.LoadStringFile(UsersFile))
			{
				string[] f = line.Split(':');
				if (f.Length >= 2 && !line.StartsWith("#") && string.Equals(f[0].Trim(), user, StringComparison.OrdinalIgnoreCase)) return f;
			}
			return null;
		}
		#endregion

		#region Login and connection
		public void StartLogin(string username, string password, string extraField)
		{
			_lastActivity = DateTime.UtcNow.Ticks;
			SiteLoginType type = Streamer.SiteConfig.GetLoginType(Streamer.ForTrading);
			if (type != SiteLoginType.None)
			{
				string[] u = string.IsNullOrWhiteSpace(username) ? null : FindUser(username.Trim());
				if (u == null || u[1].Trim() != Hash(password))
				{
					LoggedIn = false;
					ErrorMessage = string.IsNullOrWhiteSpace(username) ? "" : "Invalid user name or password";
					Streamer.ScriptNotify(StreamerNotify.LoginNeeded);
					return;
				}
				_account = u.Length >= 3 ? u[2].Trim() : null;
				lock (_lock)
				{
					if (u.Length >= 3 && !_accounts.ContainsKey(u[2].Trim()))
						_accounts[u[2].Trim()] = new Account() { ID = u[2].Trim(), Cash = u.Length >= 4 ? D(u[3]) : 100000 };
				}
			}
			ErrorMessage = "";
			LoggedIn = true;
			Streamer.ScriptNotify(StreamerNotify.LoginOK);
			Streamer.ScriptNotify(StreamerNotify.LoginRealUp);
		}

		public bool SetUpConnection()
		{
			Load();
			Connected = _history.Count > 0;
			if (!Connected)
			{
				ErrorMessage = "No prices in " + PriceFile;
				return false;
			}
			// the symbol lookup of this site's source offers its symbols
			LookupSymbols.Source source = LookupSymbols.LookupSourceFromStreamerID(ID);
			lock (LookupSymbols.LookupList)
			{
				List<LookupSymbols.SymbolItem> list = LookupSymbols.LookupList[(int)source];
				foreach (string sym in _history.Keys)
					if (!list.Any(i => i.Symbol == sym)) list.Add(new LookupSymbols.SymbolItem(sym, ID, sym + " (" + Streamer.SiteConfig.Name + ")"));
				LookupSymbols.LookupLastReceived[(int)source] = DateTime.UtcNow;
				// and so does the lookup of any source (the trade ticket's symbol box)
				List<LookupSymbols.SymbolItem> any = LookupSymbols.LookupList[(int)LookupSymbols.Source.Any];
				any.AddRange(list.Where(i => !any.Any(a => a.Symbol == i.Symbol)).ToList());
			}
			// headlines only from a site that serves news (the same feed under other IDs serves less)
			if (Streamer.SiteConfig.Supports(StreamerSymbolSubType.News)) PostHeadlines(null);
			return true;
		}

		public void StreamIn()
		{
			if (!Connected) return;
			DateTime now = DateTime.UtcNow;
			if ((now - _lastStep).TotalMilliseconds < ReplayStepMS) return;
			// the headlines whose time came since the last step
			if (Streamer.SiteConfig.Supports(StreamerSymbolSubType.News)) PostHeadlines(null, _lastStep);
			_lastStep = now;
			List<string> syms;
			lock (_lock)
			{
				// the subscribed symbols, and those with open orders (the broker side watches them)
				syms = _l1.Union(_l2).Union(_accounts.Values.SelectMany(a => a.Orders).Where(o => (o.StatusID & OrderStatus.AllOpen) != 0).Select(o => o.Symbol)).ToList();
			}
			foreach (string sym in syms)
			{
				int step;
				Tick live = ReplayTick(sym, now, out step);
				if (live == null) continue;
				int last;
				if (_cursor.TryGetValue(sym, out last) && last == step) continue;
				_cursor[sym] = step;
				lock (_lock) _quote[sym] = live;
				Publish(sym, live, true);
				CheckOrders(sym, live);
			}
		}

		/// <summary>
		/// The tick of the file's last day that plays at this moment (the day plays in a loop, one
		/// tick every ReplayStepMS, the same for every streamer of the site), stamped with now.
		/// </summary>
		private Tick ReplayTick(string sym, DateTime now, out int step)
		{
			List<Tick> day;
			step = -1;
			if (!_replay.TryGetValue(sym, out day) || day.Count == 0) return OptionTick(sym, now, out step);
			long n = now.Ticks / (TimeSpan.TicksPerMillisecond * ReplayStepMS);
			step = (int)(n % day.Count);
			Tick src = day[step];
			return new Tick() { Time = now, Symbol = sym, Price = src.Price, Size = src.Size, Bid = src.Bid, Ask = src.Ask };
		}

		public void SymbolsChanged(List<StreamerSymbol> addList, List<StreamerSymbol> deleteList)
		{
			_lastActivity = DateTime.UtcNow.Ticks;
			foreach (StreamerSymbol s in deleteList)
			{
				lock (_lock)
				{
					if (s.Sub == StreamerSymbolSubType.L2) _l2.Remove(s.Symbol);
					else if (s.Sub == StreamerSymbolSubType.News) _news.Remove(s.Symbol);
					else if (s.Sub == StreamerSymbolSubType.L1 || s.Sub == StreamerSymbolSubType.L1NoStore) _l1.Remove(s.Symbol);
				}
			}
			foreach (StreamerSymbol s in addList)
			{
				string sym = s.Symbol;
				if (s.Sub == StreamerSymbolSubType.NewsStory)
				{
					SendStory(s.Alias);
				}
				else if (s.Sub == StreamerSymbolSubType.News)
				{
					lock (_lock) _news.Add(sym);
					PostHeadlines(sym);
				}
				else if (s.Sub == StreamerSymbolSubType.FullQuote)
				{
					Tick q = GetQuote(sym);
					if (q != null) Publish(sym, q, false);
				}
				else if (s.Sub == StreamerSymbolSubType.L1 || s.Sub == StreamerSymbolSubType.L1NoStore || s.Sub == StreamerSymbolSubType.L2)
				{
					lock (_lock)
					{
						// depth alone from a site that serves no level I (the level II default)
						if (s.Sub != StreamerSymbolSubType.L2 || Streamer.SiteConfig.Supports(StreamerSymbolSubType.L1)) _l1.Add(sym);
						if (s.Sub == StreamerSymbolSubType.L2) _l2.Add(sym);
					}
					Tick q = GetQuote(sym);
					if (q != null) Publish(sym, q, false);
				}
			}
		}

		/// <summary>the quote of a symbol now: the replayed tick of this moment, else its last tick</summary>
		private Tick GetQuote(string sym)
		{
			int step;
			Tick live = Connected ? ReplayTick(sym, DateTime.UtcNow, out step) : null;
			if (live != null) return live;
			Tick q;
			lock (_lock) return _quote.TryGetValue(sym, out q) ? q : null;
		}

		/// <summary>
		/// Writes a quote into the symbol's level I record (a tick when it is a trade) and, when
		/// the depth book is subscribed, a book of ten levels each side around it (the inside levels hold the row's size).
		/// </summary>
		private void Publish(string sym, Tick q, bool isTrade)
		{
			Interlocked.Add(ref _bytes, 48);
			_lastActivity = DateTime.UtcNow.Ticks;
			bool depthOnly;
			lock (_lock) depthOnly = _l2.Contains(sym) && !_l1.Contains(sym);
			SymbolData sd = depthOnly ? null : Streamer.GetSymbolDataForL1(sym, true, true);
			if (sd != null)
			{
				if (sd.Open == 0 || Day(sd.TimeStamp) != Day(q.Time)) { sd.Open = q.Price; sd.High = q.Price; sd.Low = q.Price; sd.Volume = 0; sd.VWAP = 0; sd.HighLowCount = sd.HighTotalCount = sd.LowTotalCount = 0; }
				double pc;
				if (sd.PrevClose == 0 && _prevClose.TryGetValue(sym, out pc)) sd.PrevClose = pc;
				sd.Bid = q.Bid;
				sd.Ask = q.Ask;
				sd.BidSize = (float)Math.Max(100, Math.Round(q.Size / 2, 0));
				sd.AskSize = (float)Math.Max(100, Math.Round(q.Size / 3, 0));
				sd.Last = q.Price;
				bool newHigh = q.Price > sd.High, newLow = q.Price < sd.Low && sd.Low != 0;
				if (newHigh) sd.High = q.Price;
				if (q.Price < sd.Low || sd.Low == 0) sd.Low = q.Price;
				double[] range;           // the 52 weeks' high and low: of the rows held for the symbol and the day's
				if (_range52.TryGetValue(sym, out range)) { sd.High52 = Math.Max(sd.High, range[0]); sd.Low52 = Math.Min(sd.Low, range[1]); }
				if (isTrade)
					lock (sd)   // every streamer of the site replays the same trade into this one record: the first of them stores it
						if (isTrade = sd.NumTicks == 0 || sd.GetLastTick().QuoteTimeTicks / StepTicks < q.Time.Ticks / StepTicks)
						{
							if (q.Size > 0) sd.VWAP = (float)((sd.VWAP * sd.Volume + q.Price * q.Size) / (sd.Volume + q.Size)); // the day's volume-weighted average
							sd.Volume += q.Size;
							sd.AddTick(new TickQuote((float)q.Price, (float)q.Bid, (float)q.Ask, q.Size, q.Time.Ticks));
						}
				sd.TimeStamp = q.Time;
				if (isTrade && (newHigh || newLow)) NewHighLow(sd, q, newHigh);
				sd.Notify();
			}
			bool depth;
			lock (_lock) depth = _l2.Contains(sym);
			if (depth)
			{
				L2FullRecord rec = Streamer.GetL2Record(sym, true, true);
				double prev;
				TickChange dir = !_lastPrice.TryGetValue(sym, out prev) || prev == q.Price ? TickChange.NoChange : q.Price > prev ? TickChange.Up : TickChange.Down;
				_lastPrice[sym] = q.Price;
				int tickCode = ((int)dir << 4) | (int)dir;
				rec.ClearAll();
				int seed = sym.GetHashCode() & 0xFFFF;
				for (int i = 0; i < 10; i++)
				{
					double bs = i == 0 ? q.Size : 100 * (1 + ((seed + i * 7 + (int)(q.Price * 100)) % 9));
					double asz = i == 0 ? q.Size : 100 * (1 + ((seed + i * 5 + (int)(q.Price * 100)) % 9));
					rec.AddItem((int)L2RecordType.Bid, "B" + i, "MM" + (i % 4), bs, Math.Round(q.Bid - i * TickSize, 2), 1 + i % 3, q.Time, i, false, null, false, i == 0 ? tickCode : 0);
					rec.AddItem((int)L2RecordType.Ask, "A" + i, "MM" + ((i + 2) % 4), asz, Math.Round(q.Ask + i * TickSize, 2), 1 + i % 3, q.Time, i, false, null, false, i == 0 ? tickCode : 0);
				}
				rec.SortIt((int)L2RecordType.Bid);
				rec.SortIt((int)L2RecordType.Ask);
				rec.Notify();
			}
		}

		private const long StepTicks = TimeSpan.TicksPerMillisecond * ReplayStepMS;

		/// <summary>the New York day of a time</summary>
		private static DateTime Day(DateTime utc)
		{
			int? index = null;
			return NewYork.UTCToLocal(utc, ref index).Date;
		}

		/// <summary>
		/// A trade made a new day high (or low): the symbol's high/low counts (HighLowCount: the
		/// run of new highs, negative for lows) and the program's new high/low hook.
		/// </summary>
		private void NewHighLow(SymbolData sd, Tick q, bool high)
		{
			sd.HighLowCount = high ? Math.Max(0, sd.HighLowCount) + 1 : Math.Min(0, sd.HighLowCount) - 1;
			if (high) sd.HighTotalCount = Math.Max(0, sd.HighTotalCount) + 1;
			else sd.LowTotalCount = Math.Max(0, sd.LowTotalCount) + 1;
			Action<SymbolData, DateTime, double?, double?> hook = TORREREN_SharedData.ALERTHILO_Triggered;
			if (hook != null) hook(sd, q.Time, high ? q.Price : (double?)null, high ? null : (double?)q.Price);
		}
		#endregion

		#region News
		/// <summary>Adds the headlines (of one symbol, or all) whose time has come (after since) to the news store.</summary>
		private void PostHeadlines(string symbol, DateTime since = default(DateTime))
		{
			SNews news = SNews.Current;
			if (news == null) return;
			DateTime now = DateTime.UtcNow;
			foreach (string[] f in _stories.Values)
			{
				List<string> syms = f[2].Split(',').Select(s => s.Trim().ToUpperInvariant()).Where(s => s.Length > 0).ToList();
				if (symbol != null && !syms.Contains(symbol)) continue;
				DateTime ts = _newsStart.AddMinutes(-D(f[1]));
				if (ts > now || ts <= since) continue;
				news.AddNewsItem(ts, now, f[3].Trim(), Streamer.SiteConfig.ShortName, ID + "::" + f[0].Trim(), syms, NewsFlags.None, false);
			}
		}

		/// <summary>Answers a story request: the story as a page, under "NEWSSTORY:"+id.</summary>
		private void SendStory(string id)
		{
			string[] f;
			string html;
			if (_stories.TryGetValue(id ?? "", out f))
				html = "<HTML><title>" + System.Net.WebUtility.HtmlEncode(f[3]) + "</title><BODY><H3>" + System.Net.WebUtility.HtmlEncode(f[3]) +
					"</H3><P>" + System.Net.WebUtility.HtmlEncode(f[4]) + "</P></BODY></HTML>";
			else
				html = "<HTML><BODY>Story " + System.Net.WebUtility.HtmlEncode(id ?? "") + " not found.</BODY></HTML>";
			SubAndNotify.Current.OnSubNotify(ID, "NEWSSTORY:" + id, html);
		}
		#endregion

		#region Backfill
		/// <summary>
		/// Merges the file's history of the symbol from startDate into its stored data: daily
		/// bars for the daily kinds, ticks for the tick kinds, one-minute bars otherwise.
		/// </summary>
		public Task DoBackfills(StreamerSymbol bf, DateTime startDate, CancellationToken cancelToken)
		{
			Interlocked.Increment(ref _activeBackfills);
			return Task.Factory.StartNew(() =>
			{
				try
				{
					Load();
					List<Tick> hist;
					if (!_history.TryGetValue(bf.Symbol.ToUpperInvariant(), out hist)) return;
					List<Tick> ticks = hist.Where(k => k.Time >= startDate).ToList();
					if (ticks.Count == 0) return;
					SymbolData sd = SData.Current.FindSymbolItem(new MTSymbol(bf.Alias), true) ?? SData.Current.AddSymbolItem(new MTSymbol(bf.Alias));
					if (sd == null) return;
					if (StreamerSymbol.IsHistBackfillSub(bf.Sub))
					{
						List<HistQuote> days = ticks.GroupBy(k => k.Time.Date).OrderBy(g => g.Key)
							.Select(g => new HistQuote((long)g.Sum(k => k.Size), g.Key, (float)g.First().Price, (float)g.Max(k => k.Price), (float)g.Min(k => k.Price), (float)g.Last().Price)).ToList();
						DateTime newStart;
						sd.MergeHistBackfill(days, cancelToken, out newStart);
					}
					else
					{
						List<TickQuote> data = new List<TickQuote>();
						if (StreamerSymbol.IsTickBackfillSub(bf.Sub))
						{
							foreach (Tick k in ticks) data.Add(new TickQuote((float)k.Price, (float)k.Bid, (float)k.Ask, k.Size, k.Time.Ticks));
						}
						else
						{
							foreach (var g in ticks.GroupBy(k => new DateTime(k.Time.Year, k.Time.Month, k.Time.Day, k.Time.Hour, k.Time.Minute, 0, DateTimeKind.Utc)).OrderBy(g => g.Key))
							{
								long t = g.Key.Ticks;
								Tick last = g.Last();
								data.Add(new TickQuote((float)g.First().Price, (float)last.Bid, (float)last.Ask, 0, t, TickFlags.BackfilledOHLC, TickQuote.BackfillO));
								data.Add(new TickQuote((float)g.Max(k => k.Price), (float)last.Bid, (float)last.Ask, 0, t, TickFlags.BackfilledOHLC, TickQuote.BackfillH));
								data.Add(new TickQuote((float)g.Min(k => k.Price), (float)last.Bid, (float)last.Ask, 0, t, TickFlags.BackfilledOHLC, TickQuote.BackfillL));
								data.Add(new TickQuote((float)last.Price, (float)last.Bid, (float)last.Ask, g.Sum(k => k.Size), t, TickFlags.BackfilledOHLC, TickQuote.BackfillC));
							}
						}
						int numDays = ticks.Select(k => k.Time.Date).Distinct().Count();
						TimeFrame tf = Streamer.GetTimeframe(sd.TimeFrameID);
						sd.MergeBackfill(tf, data, numDays, cancelToken, bf);
					}
					sd.Notify();
				}
				finally
				{
					Interlocked.Decrement(ref _activeBackfills);
				}
			}, cancelToken);
		}
		#endregion

		#region Option chains
		/// <summary>
		/// Builds the chain of an underlying: the next four Friday expirations, strikes around its
		/// price; each contract's quote and open interest are set in the stored data.
		/// </summary>
		public void RequestOptionChain(string symbol)
		{
			Load();
			Tick q = GetQuote(symbol);
			if (q == null)
			{
				SubAndNotify.Current.OnSubNotify(ID, "OCHAIN:" + symbol, null);
				return;
			}
			OptionChain chain = new OptionChain(symbol, ID) { UnderlyingPrice = q.Price, UnderlyingBid = q.Bid, UnderlyingAsk = q.Ask, UnderlyingPriceDate = q.Time };
			double step = q.Price < 25 ? 0.5 : q.Price < 100 ? 1 : q.Price < 250 ? 2.5 : 5;
			double atm = Math.Round(q.Price / step) * step;
			DateTime exp = DateTime.UtcNow.Date.AddDays(1);
			while (exp.DayOfWeek != DayOfWeek.Friday) exp = exp.AddDays(1);
			for (int e = 0; e < 4; e++, exp = exp.AddDays(7))
			{
				double years = Math.Max(1, (exp - DateTime.UtcNow.Date).TotalDays) / 365.0;
				for (int i = -8; i <= 8; i++)
				{
					double strike = Math.Round(atm + i * step, 2);
					if (strike <= 0) continue;
					foreach (bool call in new bool[] { true, false })
					{
						MTSymbolContract c = new MTSymbolContract() { Symbol = symbol, SymbolType = SymbolType.Option, Year = exp.Year, Month = exp.Month, Day = exp.Day, StrikePrice = (decimal)strike, CallPut = call };
						chain.Options.Add(c);
						double value = Math.Max(0.01, Math.Round(BlackScholes(call, q.Price, strike, years, 0.30), 2));
						SymbolData sd = SData.Current.FindSymbolItem(new MTSymbol(c.GetSystemSymbol()), true) ?? SData.Current.AddSymbolItem(new MTSymbol(c.GetSystemSymbol()));
						if (sd == null) continue;
						sd.Last = value;
						sd.Bid = Math.Max(0, Math.Round(value - 0.05, 2));
						sd.Ask = Math.Round(value + 0.05, 2);
						sd.OpenInterest = 100 * (1 + (Math.Abs((symbol + strike + e + call).GetHashCode()) % 50)) / (1 + Math.Abs(i));
						sd.TimeStamp = q.Time;
					}
				}
			}
			chain.CalcStrikesDates();
			Streamer.AddOptionChain(chain);
			SubAndNotify.Current.OnSubNotify(ID, "OCHAIN:" + symbol, chain);
		}

		/// <summary>An option contract's quote: its value (volatility 30%) on the underlying's tick of this moment.</summary>
		private Tick OptionTick(string sym, DateTime now, out int step)
		{
			step = -1;
			MTSymbolContract c = new MTSymbolContract();
			c.SetSystemSymbol(sym);
			Tick u = c.SymbolType == SymbolType.Option && c.Symbol != sym ? ReplayTick(c.Symbol, now, out step) : null;
			if (u == null) return null;
			double years = Math.Max(1, (c.ExpireDate - now.Date).TotalDays) / 365.0;
			double value = Math.Max(0.01, Math.Round(BlackScholes(c.CallPut, u.Price, (double)c.StrikePrice, years, 0.30), 2));
			return new Tick() { Time = now, Symbol = sym, Price = value, Size = 1, Bid = Math.Max(0, Math.Round(value - 0.05, 2)), Ask = Math.Round(value + 0.05, 2) };
		}

		private static double BlackScholes(bool call, double s, double k, double t, double vol)
		{
			double d1 = (Math.Log(s / k) + 0.5 * vol * vol * t) / (vol * Math.Sqrt(t));
			double d2 = d1 - vol * Math.Sqrt(t);
			return call ? s * N(d1) - k * N(d2) : k * N(-d2) - s * N(-d1);
		}

		private static double N(double x)
		{
			// Abramowitz and Stegun 26.2.17
			double t = 1 / (1 + 0.2316419 * Math.Abs(x));
			double d = 0.3989423 * Math.Exp(-x * x / 2);
			double p = d * t * (0.3193815 + t * (-0.3565638 + t * (1.781478 + t * (-1.821256 + t * 1.330274))));
			return x > 0 ? 1 - p : p;
		}
		#endregion

		#region Broker
		public List<KeyVal> GetAccounts()
		{
			lock (_lock) return _accounts.Values.Where(a => a.ID == _account).Select(a => new KeyVal(a.ID, "Stand-in " + a.ID)).ToList();
		}

		private Account GetAccount(string accountID)
		{
			Account a;
			lock (_lock) return accountID != null && _accounts.TryGetValue(accountID, out a) ? a : null;
		}

		private string Key(Account a) { return MTTradeManager.GetAccountKey(ID, a.ID); }

		public void TradeAccountStart(string accountID)
		{
			Account a = GetAccount(accountID);
			if (a != null) PushAll(a);
		}

		public void TradeAccountStop(string accountID)
		{
		}

		public void TradeCommand(ITradeCommand cmd)
		{
			_lastActivity = DateTime.UtcNow.Ticks;
			Account a = GetAccount(cmd.TargetAccountID);
			if (a == null)
			{
				Done(cmd, false, "Unknown account " + cmd.TargetAccountID);
				return;
			}
			switch (cmd.CommandType)
			{
				case TradeCommandType.NewOrder:
					NewOrder(a, cmd as Order, cmd);
					break;
				case TradeCommandType.ModifyOrder:
					ModifyOrder(a, cmd as Order, cmd);
					break;
				case TradeCommandType.CancelOrder:
					CancelOrders(a, cmd);
					break;
				case TradeCommandType.Flatten:
				case TradeCommandType.Reverse:
					FlattenReverse(a, cmd);
					break;
				case TradeCommandType.ReqTransactions:
					MTTradeManager.Current.GetTransactions(Key(a)).SetItems(SnapshotOrders(a));
					Done(cmd, true, "Transactions");
					break;
				case TradeCommandType.ReqPositions:
					MTTradeManager.Current.GetPositions(Key(a)).SetItems(GetPositions(a));
					Done(cmd, true, "Positions");
					break;
				case TradeCommandType.ReqBalances:
					MTTradeManager.Current.GetBalances(Key(a)).SetItems(GetBalances(a));
					Done(cmd, true, "Balances");
					break;
				default:
					Done(cmd, false, "Not supported by this broker: " + cmd.CommandType);
					break;
			}
		}

		private void Done(ITradeCommand cmd, bool ok, string text)
		{
			MTTradeManager.Current.NotifyCommandCompleted(ID, new TradeCmdNotifyEventArgs(cmd, ok, text));
		}

		private static bool IsBuy(OrderAction action) { return (action & OrderAction.AllBuys) != 0; }

		/// <summary>
		/// Places an order, each leg an order of its own. The legs of a conditional order: a child
		/// (OTA, OTT, OTOCA: of the first leg; OTOTA: of the leg before) waits (Pending) until its
		/// parent fills; in a one-cancels-another group (OCA: all legs; OTOCA: the children) one
		/// filled cancels the others (Push).
		/// </summary>
		private void NewOrder(Account a, Order order, ITradeCommand cmd)
		{
			List<TradeLeg> legs = order == null ? new List<TradeLeg>() : order.GetLegs();
			if (legs.Count == 0 || legs.Any(leg => string.IsNullOrWhiteSpace(leg.Symbol) || leg.Quantity <= 0))
			{
				Done(cmd, false, "Order rejected: no symbol or quantity");
				return;
			}
			OrderConditionalType ct = order.ConditionalType;
			// the ticket's plus legs give their prices as offsets from the main leg's price (of its quote for a market order)
			Tick mq = GetQuote(legs[0].Symbol.ToUpperInvariant());
			double main = (double)(legs[0].LimitPrice != 0 ? legs[0].LimitPrice : legs[0].StopPrice);
			if (main == 0 && mq != null) main = mq.Price;
			List<MTTradeTransaction> made = new List<MTTradeTransaction>();
			foreach (TradeLeg leg in legs)
			{
				MTTradeTransaction t = new MTTradeTransaction()
				{
					SiteID = ID, AccountID = a.ID, OrderID = ID + "-" + Interlocked.Increment(ref _orderSeq), ClientOrderID = order.ClientOrderID,
					Symbol = leg.Symbol.ToUpperInvariant(), QTY = (double)leg.Quantity, RemainingQTY = (double)leg.Quantity, Action = leg.Action,
					LimitPrice = Price(leg.LimitPrice, leg.LimitPriceType, main), StopPrice = Price(leg.StopPrice, leg.StopPriceType, main), TIF = leg.TIF, OrderDT = DateTime.UtcNow,
					StatusID = OrderStatus.Open, Cancelable = true, Editable = true, Fills = new List<MTTradeTransactionsFill>(), ConditionalType = ct
				};
				t.OrderType = leg.OrderType == OrderType.None ? OrderType.Market : leg.OrderType;
				int parent = made.Count == 0 ? -1 : ct == OrderConditionalType.OTOTA ? made.Count - 1 : (ct & (OrderConditionalType.OTA | OrderConditionalType.OTT | OrderConditionalType.OTOCA)) != 0 ? 0 : -1;
				lock (_lock)
				{
					if (parent >= 0) { a.Parent[t.OrderID] = made[parent].OrderID; t.StatusID = OrderStatus.Pending; }
					if (ct == OrderConditionalType.OCA || (ct == OrderConditionalType.OTOCA && made.Count > 0)) a.Oca.Add(t.OrderID);
					a.Orders.Add(t);
				}
				made.Add(t);
			}
			order.OrderID = made[0].OrderID;
			foreach (MTTradeTransaction t in made)
			{
				Tick q = GetQuote(t.Symbol);
				if (q != null) TryFill(a, t, q);
				Push(a, t);
			}
			Done(cmd, true, "Order " + order.OrderID + " accepted");
		}

		/// <summary>A leg's price: given as it is, or as an offset from the main price (OffsetPercent in money, OffsetPoints in percent, as the ticket's legs send them).</summary>
		private static double Price(decimal price, OrderPriceType type, double main)
		{
			return type == OrderPriceType.OffsetPercent ? Math.Round(main + (double)price, 2) : type == OrderPriceType.OffsetPoints ? Math.Round(main * (1 + (double)price / 100), 2) : (double)price;
		}

		private void ModifyOrder(Account a, Order order, ITradeCommand cmd)
		{
			TradeLeg leg = order == null ? null : order.GetLeg(0);
			MTTradeTransaction t;
			lock (_lock) t = order == null ? null : a.Orders.FirstOrDefault(o => o.OrderID == order.OrderID);
			if (t == null || leg == null || (t.StatusID & OrderStatus.AllOpen) == 0)
			{
				Done(cmd, false, "Order " + (order == null ? "" : order.OrderID) + " is not open");
				return;
			}
			lock (_lock)
			{
				double filled = t.FilledQTY;
				if (leg.Quantity > 0) { t.QTY = (double)leg.Quantity; t.RemainingQTY = Math.Max(0, t.QTY - filled); }
				if (leg.OrderType != OrderType.None) t.OrderType = leg.OrderType;
				t.LimitPrice = (double)leg.LimitPrice;
				t.StopPrice = (double)leg.StopPrice;
				if (leg.TIF != OrderTimeInForce.None) t.TIF = leg.TIF;
				t.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
			Tick q = GetQuote(t.Symbol);
			if (q != null) TryFill(a, t, q);
			Push(a, t);
			Done(cmd, true, "Order " + t.OrderID + " modified");
		}

		private void CancelOrders(Account a, ITradeCommand cmd)
		{
			CancelOrder c = cmd as CancelOrder;
			List<string> ids = c == null ? new List<string>() : c.CancelOrderIDList.ToList();
			bool any = false;
			foreach (string id in ids)
			{
				MTTradeTransaction t;
				lock (_lock) t = a.Orders.FirstOrDefault(o => o.OrderID == id && (o.StatusID & OrderStatus.AllOpen) != 0);
				if (t == null) continue;
				lock (_lock)
				{
					t.StatusID = OrderStatus.Canceled;
					t.CanceledDT = DateTime.UtcNow;
					t.Cancelable = t.Editable = false;
				}
				Push(a, t);
				any = true;
			}
			Done(cmd, any, any ? "Canceled" : "No open order to cancel");
		}

		private void FlattenReverse(Account a, ITradeCommand cmd)
		{
			FlattenReverseOrder fr = cmd as FlattenReverseOrder;
			string sym = fr == null ? null : fr.Symbol;
			double qty;
			lock (_lock) qty = sym != null && a.Qty.ContainsKey(sym) ? a.Qty[sym] : 0;
			Tick q = sym == null ? null : GetQuote(sym);
			if (qty == 0 || q == null)
			{
				Done(cmd, false, "No position in " + sym);
				return;
			}
			double size = Math.Abs(qty) * (cmd.CommandType == TradeCommandType.Reverse ? 2 : 1);
			MTTradeTransaction t = new MTTradeTransaction()
			{
				SiteID = ID, AccountID = a.ID, OrderID = ID + "-" + Interlocked.Increment(ref _orderSeq), Symbol = sym, QTY = size, RemainingQTY = size,
				Action = qty > 0 ? OrderAction.Sell : OrderAction.Buy, TIF = OrderTimeInForce.Day, OrderDT = DateTime.UtcNow, StatusID = OrderStatus.Open,
				Fills = new List<MTTradeTransactionsFill>()
			};
			t.OrderType = OrderType.Market;
			lock (_lock) a.Orders.Add(t);
			TryFill(a, t, q);
			Push(a, t);
			Done(cmd, true, cmd.CommandType + " " + sym);
		}

		/// <summary>Fills the open orders of a symbol that the new quote reaches.</summary>
		private void CheckOrders(string sym, Tick q)
		{
			List<Account> accounts;
			lock (_lock) accounts = _accounts.Values.ToList();
			foreach (Account a in accounts)
			{
				List<MTTradeTransaction> open;
				lock (_lock) open = a.Orders.Where(o => o.Symbol == sym && (o.StatusID & OrderStatus.AllOpen) != 0).ToList();
				foreach (MTTradeTransaction t in open)
					if (TryFill(a, t, q)) Push(a, t);
			}
		}

		/// <summary>
		/// Fills an open order when the quote allows: a market order at the ask (buy) or bid
		/// (sell); a limit order when the ask is at or under a buy limit (bid at or over a sell
		/// limit); a stop once the ask rises to a buy stop (bid falls to a sell stop), as a market
		/// order, or for a stop limit as a limit order from then on.
		/// </summary>
		private bool TryFill(Account a, MTTradeTransaction t, Tick q)
		{
			if (t.StatusID != OrderStatus.Open) return false;   // a child waiting for its parent, or done
			bool buy = IsBuy(t.Action);
			double touch = buy ? q.Ask : q.Bid;
			if (touch <= 0) return false;
			OrderType type = t.OrderType;
			bool triggered = (type & (OrderType.StopMarket | OrderType.StopLimit)) == 0 || (buy ? touch >= t.StopPrice : touch <= t.StopPrice);
			if (!triggered) return false;
			bool limit = (type & (OrderType.Limit | OrderType.StopLimit)) != 0;
			if (limit && (buy ? touch > t.LimitPrice : touch < t.LimitPrice)) return false;
			double qty = t.RemainingQTY;
			if (qty <= 0) return false;
			DateTime now = DateTime.UtcNow;
			lock (_lock)
			{
				if (t.Fills == null) t.Fills = new List<MTTradeTransactionsFill>();
				t.Fills.Add(new MTTradeTransactionsFill() { FillID = t.OrderID + "." + (t.Fills.Count + 1), QTY = qty, Price = touch, FillDT = now });
				t.RemainingQTY = 0;
				t.StatusID = OrderStatus.Filled;
				t.Cancelable = t.Editable = false;
				t.LastUpdatedTicks = now.Ticks;

				double signed = buy ? qty : -qty;
				double pos = a.Qty.ContainsKey(t.Symbol) ? a.Qty[t.Symbol] : 0;
				double avg = a.AvgPrice.ContainsKey(t.Symbol) ? a.AvgPrice[t.Symbol] : 0;
				a.Cash -= signed * touch;
				if (pos == 0 || Math.Sign(pos) == Math.Sign(signed))
				{
					avg = (Math.Abs(pos) * avg + qty * touch) / (Math.Abs(pos) + qty);
					pos += signed;
				}
				else
				{
					double closing = Math.Min(Math.Abs(pos), qty);
					a.Realized += closing * (touch - avg) * Math.Sign(pos);
					pos += signed;
					if (Math.Sign(pos) == Math.Sign(signed) && pos != 0) avg = touch;
				}
				if (pos == 0) { a.Qty.Remove(t.Symbol); a.AvgPrice.Remove(t.Symbol); }
				else { a.Qty[t.Symbol] = pos; a.AvgPrice[t.Symbol] = avg; }
			}
			return true;
		}

		private List<MTTradeTransaction> SnapshotOrders(Account a)
		{
			lock (_lock) return a.Orders.Select(o => o.Copy()).ToList();
		}

		private List<MTTradePosition> GetPositions(Account a)
		{
			List<MTTradePosition> list = new List<MTTradePosition>();
			lock (_lock)
			{
				foreach (var kv in a.Qty)
				{
					MTTradePosition p = new MTTradePosition() { SiteID = ID, AccountID = a.ID, PositionID = kv.Key, Symbol = kv.Key, SymbolType = MTSymbolContract.GetSymbolType(kv.Key), QTY = kv.Value, IsShort = kv.Value < 0, Currency = "USD" };
					p.Paid = a.AvgPrice[kv.Key];
					list.Add(p);
				}
			}
			return list;
		}

		private List<MTTradeBalanceField> GetBalances(Account a)
		{
			double cash, realized, value = 0, unrealized = 0;
			lock (_lock)
			{
				cash = a.Cash;
				realized = a.Realized;
				foreach (var kv in a.Qty)
				{
					Tick q = GetQuote(kv.Key);
					double price = q == null ? a.AvgPrice[kv.Key] : q.Price;
					value += kv.Value * price;
					unrealized += kv.Value * (price - a.AvgPrice[kv.Key]);
				}
			}
			return new List<MTTradeBalanceField>()
			{
				new MTTradeBalanceField("CASH", "Cash", Math.Round(cash, 2)),
				new MTTradeBalanceField("EQUITY", "Equity", Math.Round(cash + value, 2)),
				new MTTradeBalanceField("BUYINGPOWER", "Buying Power", Math.Round(Math.Max(0, cash + value), 2)),
				new MTTradeBalanceField("MARKETVALUE", "Market Value", Math.Round(value, 2)),
				new MTTradeBalanceField("REALIZEDPL", "Realized P/L", Math.Round(realized, 2)),
				new MTTradeBalanceField("UNREALIZEDPL", "Unrealized P/L", Math.Round(unrealized, 2)),
			};
		}

		/// <summary>Hands a changed order, and the positions and balances after it, to the trade manager.</summary>
		private void Push(Account a, MTTradeTransaction t)
		{
			string key = Key(a);
			MTTradeTransaction copy;
			lock (_lock) copy = t.Copy();
			// fills are raised and logged by the transactions (NotifyLog); placed and canceled orders by LogOrder
			MTTradeManager.Current.GetTransactions(key).UpdateItems(new[] { copy }, MTTradeTransactions.FillHandling.NotifyLog, true, true, LogOrder);
			MTTradeManager.Current.GetPositions(key).SetItems(GetPositions(a));
			MTTradeManager.Current.GetBalances(key).SetItems(GetBalances(a));
			// a filled order starts its waiting children and cancels the others of its one-cancels-another group
			List<MTTradeTransaction> next;
			lock (_lock) next = t.StatusID != OrderStatus.Filled ? new List<MTTradeTransaction>() : a.Orders.Where(o => (o.StatusID == OrderStatus.Pending && a.Parent.ContainsKey(o.OrderID) && a.Parent[o.OrderID] == t.OrderID)
				|| (o != t && (o.StatusID & OrderStatus.AllOpen) != 0 && o.ClientOrderID == t.ClientOrderID && a.Oca.Contains(o.OrderID) && a.Oca.Contains(t.OrderID))).ToList();
			foreach (MTTradeTransaction o in next)
			{
				lock (_lock)
				{
					if (o.StatusID == OrderStatus.Pending) o.StatusID = OrderStatus.Open;
					else { o.StatusID = OrderStatus.Canceled; o.CanceledDT = DateTime.UtcNow; o.Cancelable = o.Editable = false; }
				}
				Push(a, o);
			}
		}

		/// <summary>Writes a placed (no earlier record) or newly canceled order to the program's trade log.</summary>
		private void LogOrder(MTTradeTransaction existing, MTTradeTransaction order, string rejectionText, bool ignoreModify, bool useOrderDate, bool? addOriginal)
		{
			ActivityType act = existing == null ? ActivityType.OrderEntryRequest
				: order.StatusID == OrderStatus.Canceled && existing.StatusID != OrderStatus.Canceled ? ActivityType.UROUT : ActivityType.None;
			if (act == ActivityType.None) return;
			MTTradeManager.Current.TradeLog.AddItem(new MTTradeLogRec(order.SiteID, order.AccountID)
				{ OrderID = order.OrderID, Action = order.Action, Activity = act, Symbol = order.Symbol, Desc = act.GetEnumString() + ": " + order.GetDescription() });
		}

		private void PushAll(Account a)
		{
			string key = Key(a);
			MTTradeManager.Current.GetTransactions(key).SetItems(SnapshotOrders(a));
			MTTradeManager.Current.GetPositions(key).SetItems(GetPositions(a));
			MTTradeManager.Current.GetBalances(key).SetItems(GetBalances(a));
		}

		public List<MTBalancesDisplayColumn> TradeGetBalanceTemplate(string accountID)
		{
			MTBalancesDisplayColumn col = new MTBalancesDisplayColumn("Balances", "Value", null, null, 1);
			string[][] fields = { new[] { "CASH", "Cash" }, new[] { "EQUITY", "Equity" }, new[] { "BUYINGPOWER", "Buying Power" }, new[] { "MARKETVALUE", "Market Value" }, new[] { "REALIZEDPL", "Realized P/L" }, new[] { "UNREALIZEDPL", "Unrealized P/L" } };
			foreach (string[] f in fields)
			{
				MTBalancesDisplayGroup g = new MTBalancesDisplayGroup(f[1], 1);
				g.Key[0] = f[0];
				g.Flags[0] = f[0].EndsWith("PL") ? MTBalancesGroupFlag.Price | MTBalancesGroupFlag.ColorValue : MTBalancesGroupFlag.Price;   // the P/L rows coloured by their sign
				col.Groups.Add(g);
			}
			return new List<MTBalancesDisplayColumn>() { col };
		}

		public MTTradeTicketSettings GetTradeTicketSettings(string accountID, SymbolType symbolType)
		{
			return new MTTradeTicketSettings()
			{
				SymbolType = symbolType, SettingsSymbolType = SymbolType.Stock | SymbolType.Option, CurrentSymbolType = symbolType,
				OrderType = OrderType.Market | OrderType.Limit | OrderType.StopMarket | OrderType.StopLimit,
				TIF = OrderTimeInForce.Day | OrderTimeInForce.GTC, Action = OrderAction.AllBuys | OrderAction.AllSells,
				AllowRouting = false, AllowReversal = true, SupportsOptions = true,
				CommandType = TradeCommandType.Flatten | TradeCommandType.Reverse,   // carried out in TradeCommand
				ConditionalType = OrderConditionalType.OCA | OrderConditionalType.OTA | OrderConditionalType.OTT | OrderConditionalType.OTOCA | OrderConditionalType.OTOTA   // carried out in NewOrder and Push
			};
		}
		#endregion

		public void Dispose()
		{
			Connected = false;
			LoggedIn = false;
		}
	}
}
