using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRONOR
{
	/// <summary>
	/// A site's own price increment for a symbol (value: the caller's increment, 0 for none).
	/// </summary>
	public delegate double StreamerMinTickSizeHandler(SymbolData symData, double value);
}

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// The Streamer's own core: how it is made and run (its thread, Start/Pause/Resume/Kill), the
	/// subscriptions of its windows (Subscribe, SymbolAdd/Delete/SetList and the counts), the
	/// request loops the thread runs between streaming passes (full quotes, option chains, news
	/// stories, fundamentals, trade commands) and the IBaseStreamer trade members.
	/// One Streamer runs one site script (StreamerScript) for one site or trading login;
	/// StreamerSystem makes and keeps them.
	/// </summary>
	public partial class Streamer
	{
		#region Events types
		public delegate void StateChangedHandler(object sender, StateChangedEventArgs e);
		public delegate void StatusChangedHandler(object sender, StatusChangedEventArgs e);

		public class StateChangedEventArgs : EventArgs
		{
			public StateChangedEventArgs(StreamerStates oldState, StreamerStates newState, bool forced = false)
			{
				OldState = oldState;
				NewState = newState;
				Forced = forced;
			}
			public StreamerStates OldState { get; private set; }
			public StreamerStates NewState { get; private set; }
			public bool Forced { get; private set; }
		}

		public class StatusChangedEventArgs : EventArgs
		{
			public StatusChangedEventArgs(StreamerStatus oldStatus, StreamerStatus newStatus, bool forced = false)
			{
				OldStatus = oldStatus;
				NewStatus = newStatus;
				Forced = forced;
			}
			public StreamerStatus OldStatus { get; private set; }
			public StreamerStatus NewStatus { get; private set; }
			public bool Forced { get; private set; }
		}
		#endregion

		#region Fields
		private static long _lastInstanceID = 0;
		/// <summary>sites whose restriction prompt was already shown in this session</summary>
		private static readonly PRIRONOR.Threaded.TList<string> restrictedPromptedSites = new PRIRONOR.Threaded.TList<string>();

		private readonly long _instanceID;
		private string _name;
		private volatile bool _killit = false;
		/// <summary>set while the thread may run; reset by Pause</summary>
		private readonly ManualResetEventSlim _pauseit = new ManualResetEventSlim(false);
		private bool _boolpauseit = false;
		private StreamerStates _state = StreamerStates.PreLogin;
		private StreamerStatus _status = StreamerStatus.NotStarted;
		private readonly object _statusLock = new object();
		private Thread _thread;
		private readonly object _threadLock = new object();

		private readonly StreamerSubscriberList _sublist = new StreamerSubscriberList();
		private readonly StreamerSymbolList _symlist;

		/// <summary>the primary real-time L1 records (keyed by symbol; null until first asked for)</summary>
		private readonly Dictionary<string, SymbolData> L1SymbolsAndData = new Dictionary<string, SymbolData>();
		/// <summary>the 'other' L1 records (copies not stored in SData); also the lock of both</summary>
		private readonly Dictionary<string, SymbolData> L1OtherSymbolsAndData = new Dictionary<string, SymbolData>();
		/// <summary>sorted symbols of the depth books; L2RecordList runs parallel to it</summary>
		private readonly List<string> L2SymbolList = new List<string>();
		private readonly List<L2FullRecord> L2RecordList = new List<L2FullRecord>();
		private readonly Dictionary<string, object> DOMHistList = new Dictionary<string, object>();

		private readonly List<DateTime> Faults = new List<DateTime>();
		private readonly object _refreshOAuthTokenLock = new object();
		private string _cachedServerID, _cachedSiteKey1, _cachedSiteKey2;
		private LoginFlags? _requiredUserPermissions = null;

		private int _lastSnapSent = 0;
		private long _lastSubChanges = 0;
		private DateTime _lastExceededMaxL1PromptTTL = DateTime.MinValue;
		private long _lastFailedRetryTime = 0;
		private DateTime _backfillSkippedNextLog = DateTime.MinValue;
		private bool backfillRequested = false;
		private bool newsRestrictedPrompted = false;

		/// <summary>trade commands waiting for the thread</summary>
		private readonly List<ITradeCommand> _tradeCommands = new List<ITradeCommand>();
		private List<KeyVal> _accounts = null;
		private readonly object _accountsLock = new object();
		#endregion

		/// <summary>
		/// A streamer of site siteConfig running an instance of scriptClass, logging in with
		/// userSiteInfo. The thread starts with the first Start.
		/// </summary>
		public Streamer(SiteSettingsGeneric siteConfig, SiteSettingsUser userSiteInfo, Type scriptClass, bool forQuotes, bool isTemp = false)
		{
			_instanceID = Interlocked.Increment(ref _lastInstanceID);
			SiteConfig = siteConfig ?? throw new ArgumentNullException(nameof(siteConfig));
			StreamerID = siteConfig.ID;
			ForQuotes = forQuotes;
			IsTemp = isTemp;
			UserSiteInfo = userSiteInfo ?? new SiteSettingsUser() { NodeID = siteConfig.ID };
			ForShare = UserSiteInfo is ShareSettingsUser;
			Username = UserSiteInfo.Username;
			Password = UserSiteInfo.Password;
			ExtraField = UserSiteInfo.ExtraField;
			if (UserSiteInfo is TradeSettingsUser tsu) Name = tsu.Name;

			_symlist = new StreamerSymbolList(this, _sublist);
			_symlist.ListChanged += _symlist_ListChanged;

			ScriptClass = scriptClass ?? throw new ArgumentNullException(nameof(scriptClass));
			StreamerScript = (IStreamerScript)Activator.CreateInstance(scriptClass);
			StreamerScript.Streamer = this;

			supportsFundData = siteConfig.Supports(StreamerSymbolSubType.FundData);
			FundDataRequiresLogin = siteConfig.Supports(StreamerSymbolSubType.FDLoginReq);
		}

		#region Properties
		/// <summary>the site's script object that does the streamer's work</summary>
		public IStreamerScript StreamerScript { get; private set; }
		public SiteSettingsGeneric SiteConfig { get; private set; }
		/// <summary>made for one use (no user settings kept)</summary>
		public bool IsTemp { get; private set; }
		/// <summary>a login made by the app itself (no dialog is resumed into)</summary>
		public bool InAppLogin { get; set; }
		/// <summary>a trading streamer whose script trades</summary>
		public bool IsTrading => ForTrading && StreamerScript is ITradeStreamerScript;
		public bool IsKilled => _killit;
		private bool supportsFundData { get; set; }
		/// <summary>fundamental data needs the login first</summary>
		public bool FundDataRequiresLogin { get; private set; }
		/// <summary>the default name of a login of this site (e.g. for a trade settings record)</summary>
		public string DefaultLoginDesc => string.IsNullOrWhiteSpace(Username) ? SiteConfig.ShortName : $"{SiteConfig.ShortName} ({Username})";

		/// <summary>
		/// More time than the script allows has passed since its last activity, so it needs a new
		/// login before the next request.
		/// </summary>
		public bool InactivityLoginNeeded
		{
			get
			{
				long idle = StreamerScript.InactivityLoginTime;
				if (idle <= 0 || StreamerScript.LastActivityTimeTicks <= 0) return false;
				return DateTime.UtcNow.Ticks - StreamerScript.LastActivityTimeTicks > idle;
			}
		}
		#endregion

		#region Run control
		/// <summary>
		/// Starts the thread (the first time) and lets it run. A streamer that is not logged in and
		/// not logging in is sent to log in, unless noLoginRequired is set and it only needs to run.
		/// </summary>
		public void Start(bool noLoginRequired = false)
		{
			if (_killit) return;
			lock (_threadLock)
			{
				if (_thread == null)
				{
					_thread = new Thread(Main) { IsBackground = true, Name = $"Streamer {StreamerID} #{InstanceID}" };
					_thread.Start();
				}
			}
			// A login aborted by the user stays aborted (the thread waits) until ForceRelogin.
			if (LoginAborted) return;
			if (!noLoginRequired)
			{
				switch (_state)
				{
					case StreamerStates.Stopped:
					case StreamerStates.Paused:
						SetState(StreamerStates.Stopping);
						break;
				}
			}
			Resume();
		}

		/// <summary>Holds the thread at its next pass.</summary>
		public void Pause()
		{
			_boolpauseit = true;
			_pauseit.Reset();
			if (_status != StreamerStatus.Killed) Status = StreamerStatus.Paused;
		}

		/// <summary>Lets a paused thread go on.</summary>
		public void Resume()
		{
			if (_killit) return;
			_pauseit.Set();
			Status = StreamerStatus.Started;
		}

		/// <summary>
		/// Drops the current login and logs in again (with the stored credentials, or as login when
		/// given: an edited login of the streamer).
		/// </summary>
		public void ForceRelogin(SiteSettingsUser login = null)
		{
			if (_killit) return;
			Pause();
			if (login != null) UserSiteInfo = login;
			LoginAborted = false;
			Faults.Clear();
			Username = UserSiteInfo.Username;
			Password = UserSiteInfo.Password;
			ExtraField = UserSiteInfo.ExtraField;
			SetState(StreamerStates.LoginUp);
			Start(false);
		}

		/// <summary>
		/// Ends the thread, drops the script and every notify registration of the streamer.
		/// </summary>
		public void Kill()
		{
			if (_killit) return;
			Status = StreamerStatus.Killing;
			_killit = true;
			_pauseit.Set();
			Thread t;
			lock (_threadLock) t = _thread;
			if (t != null && t != Thread.CurrentThread && !t.Join(3000))
				Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} thread did not end in time", "~INF~");
			SetState(StreamerStates.ShutDown);
			NotifySubManager.Current?.UnregisterStreamer(this);
			if (StreamerScript is IDisposable d)
			{
				try { d.Dispose(); }
				catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, StreamerID); }
			}
			Status = StreamerStatus.Killed;
		}

		public void Dispose()
		{
			Kill();
		}

		/// <summary>one short breath of the thread between passes</summary>
		private void DoEvents()
		{
			Thread.Yield();
		}
		#endregion

		#region Subscriptions
		/// <summary>
		/// Registers a subscriber (a window) that refreshes snapshots every refreshInterval seconds
		/// (0: as fast as the site allows), within the sessions of timeframe
		/// autoRefreshTimeFrameID when one is given. Returns its subscription ID.
		/// </summary>
		public int Subscribe(long refreshInterval = 0, string autoRefreshTimeFrameID = null)
		{
			return _sublist.Add(refreshInterval, autoRefreshTimeFrameID);
		}

		/// <summary>Drops a subscriber and all its symbols.</summary>
		public void Unsubscribe(long subID)
		{
			Unsubscribe(subID, StreamerSymbolSubType.Any);
		}

		/// <summary>Drops the symbols of one kind (Any: all) of a subscriber; with Any the subscriber too.</summary>
		public void Unsubscribe(long subID, StreamerSymbolSubType subType)
		{
			if (subID == 0) return;
			List<StreamerSymbol> syms = _symlist.ToList(subType).FindAll(S => S.SubID == subID && S.Action != StreamerSymbol.ActionType.Removed);
			if (syms.Count > 0) _symlist.Delete(syms.Select(S => S.Copy()).ToList());
			if (subType == StreamerSymbolSubType.Any) _sublist.Remove(subID);
		}

		public void ChangeRefresh(long subID, long refreshInterval, string autoRefreshTimeFrameID = null)
		{
			_sublist.Change(subID, refreshInterval, autoRefreshTimeFrameID);
			_symlist.ForceRefresh(subID);
		}

		public bool SymbolAdd(StreamerSymbol symbol)
		{
			if (symbol == null || _killit) return false;
			if (symbol.Action == StreamerSymbol.ActionType.Sub || symbol.Action == StreamerSymbol.ActionType.REGISTER) symbol.Action = StreamerSymbol.ActionType.Unspecified;
			return _symlist.Add(symbol);
		}

		public bool SymbolAdd(IEnumerable<StreamerSymbol> symbols)
		{
			if (symbols == null || _killit) return false;
			return _symlist.Add(symbols.ToList());
		}

		public bool SymbolAdd(MTSymbol symbol, long subID, StreamerSymbolSubType subType)
		{
			if (symbol == null) return false;
			return SymbolAdd(new MTSymbol[] { symbol }, subID, subType);
		}

		public bool SymbolAdd(IEnumerable<MTSymbol> symbols, long subID, StreamerSymbolSubType subType)
		{
			if (symbols == null || _killit) return false;
			return _symlist.Add(symbols.Where(S => S != null).ToList(), subID, subType);
		}

		public bool SymbolDelete(StreamerSymbol symbol)
		{
			if (symbol == null) return false;
			return _symlist.Delete(symbol);
		}

		public bool SymbolDelete(IEnumerable<StreamerSymbol> symbols)
		{
			if (symbols == null) return false;
			return _symlist.Delete(symbols.ToList());
		}

		public bool SymbolDelete(MTSymbol symbol, long subID, StreamerSymbolSubType subType)
		{
			if (symbol == null) return false;
			return SymbolDelete(new MTSymbol[] { symbol }, subID, subType);
		}

		public bool SymbolDelete(IEnumerable<MTSymbol> symbols, long subID, StreamerSymbolSubType subType)
		{
			if (symbols == null) return false;
			return _symlist.Delete(symbols.Where(S => S != null).ToList(), subID, subType);
		}

		/// <summary>Makes symbols the whole list of one kind of a subscriber.</summary>
		public void SymbolSetList(IEnumerable<MTSymbol> symbols, long subID, StreamerSymbolSubType subType)
		{
			_symlist.SetList(symbols, subID, subType);
		}

		public void SymbolSetList(List<StreamerSymbol> symbols, long subID, StreamerSymbolSubType subType)
		{
			_symlist.SetList(symbols, subID, subType);
		}

		/// <summary>
		/// Drops every request of the kinds given (e.g. the queued intraday backfills) for all
		/// subscribers, and cancels those of them that are running.
		/// </summary>
		public void RemoveSubscriptions(StreamerSymbolSubTypeFlags subTypes)
		{
			foreach (var group in _symlist.ToList(subTypes).GroupBy(S => S.Sub))
				_symlist.Remove(group.Select(S => S.Symbol).Distinct().ToList(), group.Key);
			ActiveBackfillManager.Current.CancelBackfills(InstanceID, subTypes);
		}

		/// <summary>number of distinct symbols subscribed for a kind (Any: all kinds)</summary>
		public int GetSubCount(StreamerSymbolSubType subType) => _symlist.SubCount(subType);
		public int GetSubCount(StreamerSymbolSubTypeFlags subTypes) => _symlist.SubCount(subTypes);
		public bool HasSubSymbol(string symbol, StreamerSymbolSubType subType) => _symlist.HasSubSymbol(symbol, subType);
		public bool HasSubSymbol(string symbol, StreamerSymbolSubTypeFlags subTypes) => _symlist.HasSubSymbol(symbol, subTypes);
		public bool IsSubscribed(string symbol, StreamerSymbolSubType subType) => _symlist.IsSubscribed(symbol, subType);
		/// <summary>the symbols subscribed for a kind</summary>
		public List<string> GetSubSymbols(StreamerSymbolSubType subType) => _symlist.ToStringList(subType);
		#endregion

		#region Services
		/// <summary>
		/// Asks the site for the option chain of symbol; callback is told under "OCHAIN:"+symbol
		/// when the chain is in MTSettings.OptionChains.
		/// </summary>
		public void GetOptionChain(string symbol, SubNotifyHandler callback)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return;
			symbol = symbol.Trim().ToUpper();
			if (callback != null) SubAndNotify.Current.Subscribe(StreamerID, "OCHAIN:" + symbol, callback);
			SymbolAdd(new StreamerSymbol(symbol, 1, StreamerSymbolSubType.OptionChain, StreamerSymbol.ActionType.Sub));
			Start(false);
		}

		/// <summary>
		/// Whether the local API may use this data of the site: the site serves it (Any: any
		/// data) and its script allows the API (its static APIPermittedREF, true when it has
		/// none).
		/// </summary>
		public bool IsAPIPermitted(StreamerSymbolSubType subType)
		{
			return GetScriptStaticBool("APIPermittedREF", true) && (subType == StreamerSymbolSubType.Any || SiteConfig.Supports(subType));
		}

		/// <summary>the site trades (it serves trading and its script is a broker script)</summary>
		public bool CanTrade => SiteConfig.Supports(StreamerSymbolSubType.Trading) && typeof(ITradeStreamerScript).IsAssignableFrom(ScriptClass);

		/// <summary>
		/// The deposit address of a crypto currency in the account, from the script's public
		/// CryptoGetDepositAddress(string currency) when it has one; null otherwise.
		/// </summary>
		public string CryptoGetDepositAddress(string currency)
		{
			MethodInfo mi = StreamerScript?.GetType().GetMethod("CryptoGetDepositAddress", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
			if (mi == null || mi.ReturnType != typeof(string)) return null;
			try { return (string)mi.Invoke(StreamerScript, new object[] { currency }); }
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, $"CryptoGetDepositAddress {StreamerID}");
				return null;
			}
		}

		/// <summary>
		/// The site's own price increment (its script's public GetMinTickSize(SymbolData, double));
		/// null when the script has none, and the symbol's own increment applies.
		/// </summary>
		public StreamerMinTickSizeHandler MinTickSizeHandler => StreamerScript == null ? null :
			(StreamerMinTickSizeHandler)Delegate.CreateDelegate(typeof(StreamerMinTickSizeHandler), StreamerScript, "GetMinTickSize", false, false);

		/// <summary>
		/// The largest quantity the account may trade for amount at price (the script's public
		/// TradeGetMaxQTY(double, Order, double)); without one the broker sets no limit.
		/// </summary>
		public double TradeGetMaxQTY(double amount, Order order, double price)
		{
			MethodInfo mi = StreamerScript?.GetType().GetMethod("TradeGetMaxQTY", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(double), typeof(Order), typeof(double) }, null);
			if (mi == null || mi.ReturnType != typeof(double)) return double.MaxValue;
			return (double)mi.Invoke(StreamerScript, new object[] { amount, order, price });
		}

		/// <summary>whether the site lets its crypto balances be used for arbitrage (the script's CryptoAllowArbitrage, false when it has none)</summary>
		public bool CryptoAllowArbitrage => GetScriptProperty("CryptoAllowArbitrage") is bool b && b;

		/// <summary>the site's research page of a symbol (the script's public GetResearchURL(string)); null when it has none</summary>
		public string GetResearchURL(string symbol)
		{
			MethodInfo mi = StreamerScript?.GetType().GetMethod("GetResearchURL", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
			if (mi == null || mi.ReturnType != typeof(string)) return null;
			return (string)mi.Invoke(StreamerScript, new object[] { symbol });
		}

		/// <summary>the site that serves the quotes of this (trading) streamer: the login's or the site's quote source, else the site itself</summary>
		public string GetQuoteStreamerID()
		{
			if (UserSiteInfo is TradeSettingsUser tsu && !string.IsNullOrWhiteSpace(tsu.QuoteSourceID)) return tsu.QuoteSourceID;
			return string.IsNullOrWhiteSpace(SiteConfig.QuoteSourceID) ? StreamerID : SiteConfig.QuoteSourceID;
		}

		/// <summary>Makes a subscriber's snapshots due again at once.</summary>
		public void ForceRefresh(long subID)
		{
			_symlist.ForceRefresh(subID);
		}

		/// <summary>the connection states callers compare State with</summary>
		public static class StreamerConnState
		{
			/// <summary>the data (or trade) stream is up</summary>
			public const StreamerStates Connected = StreamerStates.Connected;
		}

		/// <summary>the log-in permissions the script class asks of the user</summary>
		LoginFlags GetRequiredUserPermissions() => GetRequiredUserPermissions(StreamerSymbolSubType.Any);

		private bool GetScriptStaticBool(string name, bool defaultValue)
		{
			if (ScriptClass?.GetProperty(name, BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public) is PropertyInfo pi && pi.GetValue(null, null) is bool b)
				return b;
			return defaultValue;
		}

		/// <summary>
		/// A site script loaded by hand (from a file, developers only) is logged so the log shows
		/// which script served the session.
		/// </summary>
		private void CheckCUSTStreamer(string streamerID)
		{
			if (ScriptClass == null) return;
			string loc = null;
			try { loc = ScriptClass.Assembly.IsDynamic ? null : ScriptClass.Assembly.Location; } catch (NotSupportedException) { }
			if (streamerID == MTSettings.LastManualScriptID && MTLogging.Level(1))
				Trace.WriteLine($"StreamerID={streamerID}, InstanceID={InstanceID} runs a script loaded from file: {MTSettings.LastManualScriptFile} ({loc})", "~INF~");
		}

		/// <summary>
		/// Keeps the login that worked in the user's settings of the site (MTSettings.Sites or
		/// TradeSites), password only when SavePassword is set.
		/// </summary>
		public void UpdateValidatedPasswords(bool forTrading = false)
		{
			if (IsTemp || UserSiteInfo == null) return;
			UserSiteInfo.LastUsed = DateTime.UtcNow;
			if (!MTSettings.IsUserLoaded) return;
			try
			{
				if (UserSiteInfo is TradeSettingsUser || forTrading)
				{
					if (UserSiteInfo is TradeSettingsUser tsu && !MTSettings.TradeSites.ContainsKey(tsu.NodeID))
						MTSettings.TradeSites[tsu.NodeID] = tsu;
				}
				else if (!(UserSiteInfo is ShareSettingsUser))
				{
					MTSettings.Sites[StreamerID] = UserSiteInfo;
				}
				UserSiteInfo.OnChanged();
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, $"UpdateValidatedPasswords {StreamerID}");
			}
		}

		/// <summary>
		/// The accounts of the login (account ID, name). refresh asks the script again; otherwise
		/// the last list is returned.
		/// </summary>
		public List<KeyVal> GetAccounts(bool refresh)
		{
			if (!(StreamerScript is ITradeStreamerScript ts)) return _accounts ?? new List<KeyVal>();
			// one caller at a time: two threads asking at the sign-in would both add the accounts to the login
			lock (_accountsLock)
			if (refresh || _accounts == null)
			{
				try { _accounts = ts.GetAccounts() ?? new List<KeyVal>(); }
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"GetAccounts {StreamerID}");
					return _accounts ?? new List<KeyVal>();
				}
				if (UserSiteInfo is TradeSettingsUser tsu) tsu.UpdateAccounts(_accounts);
			}
			return _accounts;
		}
		#endregion

		#region Request loops (run on the streamer's thread)
		/// <summary>Full quotes queued by GetFullQuote go to the script as a snapshot or an L1 subscription.</summary>
		private void DoFullQuotes()
		{
			if (_symlist.GetSubSymbolCount(StreamerSymbolSubType.FullQuote) == 0) return;
			List<StreamerSymbol> reqs = _symlist.GetSubSymbolListAndRemove(StreamerSymbolSubType.FullQuote, Math.Max(1, StreamerScript.GetMaxSymbolsPerRequest(StreamerSymbolSubType.FullQuote)));
			if (reqs.Count == 0) return;
			if (StreamerScript is ISnapshotStreamerScript snap && (snap.SupportedSnapTypes & StreamerSymbolSubTypeFlags.FullQuote) != 0)
				snap.RequestSnapshot(StreamerSymbolSubType.FullQuote, reqs);
			else
				StreamerScript.SymbolsChanged(reqs, new List<StreamerSymbol>());
		}

		/// <summary>Option chain requests queued by GetOptionChain.</summary>
		private void DoChainRequests()
		{
			if (_symlist.GetSubSymbolCount(StreamerSymbolSubType.OptionChain) == 0) return;
			StreamerSymbol req = _symlist.GetOldestSubSymbolAndRemove(StreamerSymbolSubType.OptionChain);
			if (req == null) return;
			if (StreamerScript is IOptionChainStreamerScript oc)
				oc.RequestOptionChain(req.Symbol);
			else
				SubAndNotify.Current.OnSubNotify(StreamerID, "OCHAIN:" + req.Symbol, null);
		}

		/// <summary>News story requests queued by GetNewsStory.</summary>
		private void DoNewsStoryRequests()
		{
			if (!(StreamerScript is INewsStreamerScript)) return;
			if (_symlist.GetSubSymbolCount(StreamerSymbolSubType.NewsStory) == 0) return;
			List<StreamerSymbol> reqs = _symlist.GetSubSymbolListAndRemove(StreamerSymbolSubType.NewsStory, Math.Max(1, StreamerScript.GetMaxSymbolsPerRequest(StreamerSymbolSubType.NewsStory)));
			if (reqs.Count > 0) StreamerScript.SymbolsChanged(reqs, new List<StreamerSymbol>());
		}

		/// <summary>Fundamental data requests queued by GetFundData.</summary>
		private void DoFundDataRequests()
		{
			if (_symlist.GetSubSymbolCount(StreamerSymbolSubType.FundData) == 0) return;
			if (FundDataRequiresLogin && !StreamerScript.LoggedIn) return;
			List<StreamerSymbol> reqs = _symlist.GetSubSymbolListAndRemove(StreamerSymbolSubType.FundData, Math.Max(1, StreamerScript.GetMaxSymbolsPerRequest(StreamerSymbolSubType.FundData)));
			if (reqs.Count > 0) StreamerScript.SymbolsChanged(reqs, new List<StreamerSymbol>());
		}
		#endregion

		#region Trading (IBaseStreamer)
		/// <summary>Text the broker requires on every ticket: the script's TradeMandetoryNotice, or empty.</summary>
		public string TradeMandetoryNotice => GetScriptProperty("TradeMandetoryNotice") as string ?? "";

		/// <summary>
		/// A trade stream (the data connection) is needed for trading: the script says so with its
		/// static TradeStreamRequiredREF (default true), or subscriptions other than account
		/// data need the connection.
		/// </summary>
		private bool TradeStreamRequired(StreamerSymbolSubTypeFlags subTypes)
		{
			return GetScriptStaticBool("TradeStreamRequiredREF", true) || (subTypes & ~StreamerSymbolSubTypeFlags.AccountData) != 0;
		}

		private bool TradeStreamRequired() => TradeStreamRequired(_symlist.GetSubscribedTypes());

		private void TradeCommandLog(string text)
		{
			if (MTLogging.Level(1)) Trace.WriteLine($"TRADE StreamerID={StreamerID}, InstanceID={InstanceID}: {text}", "~INF~");
		}

		/// <summary>
		/// Queues a trade command for the script; the streamer logs in first if it must.
		/// MTTradeManager is told of the result by the script (NotifyCommandCompleted).
		/// </summary>
		public void TradeSendCommand(TradeCommand command)
		{
			if (command == null) return;
			TradeCommandLog($"QUEUED {command.GetLog()}");
			MTTradeManager.Current.AddPendingCommand(StreamerID, command);
			lock (_tradeCommands) _tradeCommands.Add(command);
			Start(false);
		}

		/// <summary>
		/// Takes every queued command off the queue (e.g. when the connection failed) so the
		/// caller can report them. Requests for data (balances, positions, transactions) are
		/// kept unless quote is set.
		/// </summary>
		private List<ITradeCommand> TradeCommandFlush(bool quote)
		{
			List<ITradeCommand> ret;
			lock (_tradeCommands)
			{
				ret = _tradeCommands.FindAll(C => quote || !IsRequestCommand(C.CommandType));
				_tradeCommands.RemoveAll(C => ret.Contains(C));
			}
			return ret;
		}

		private static bool IsRequestCommand(TradeCommandType type)
		{
			return type == TradeCommandType.ReqBalances || type == TradeCommandType.ReqPositions || type == TradeCommandType.ReqTransactions;
		}

		/// <summary>Hands the queued trade commands to the script (in the order they came).</summary>
		private void DoTradeCommands()
		{
			if (!(StreamerScript is ITradeStreamerScript ts)) return;
			List<ITradeCommand> cmds;
			lock (_tradeCommands)
			{
				if (_tradeCommands.Count == 0) return;
				cmds = new List<ITradeCommand>(_tradeCommands);
				_tradeCommands.Clear();
			}
			foreach (ITradeCommand cmd in cmds)
			{
				try
				{
					TradeCommandLog($"SEND {cmd.CommandType} {cmd.TargetAccountID}");
					ts.TradeCommand(cmd);
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"DoTradeCommands {StreamerID}");
					MTTradeManager.Current.NotifyCommandCompleted(StreamerID, new TradeCmdNotifyEventArgs(cmd, false, ex.Message));
				}
			}
		}

		public void TradeAccountStart(string accountID)
		{
			if (string.IsNullOrWhiteSpace(accountID)) return;
			SymbolAdd(new StreamerSymbol(accountID, 1, StreamerSymbolSubType.AccountData, StreamerSymbol.ActionType.Sub));
			(StreamerScript as ITradeStreamerScript)?.TradeAccountStart(accountID);
			TradeReqBalances(accountID, false);
			TradeReqPositions(accountID, false);
			TradeReqTransactions(accountID, false);
		}

		public void TradeAccountStop(string accountID)
		{
			if (string.IsNullOrWhiteSpace(accountID)) return;
			SymbolDelete(new StreamerSymbol(accountID, 1, StreamerSymbolSubType.AccountData, StreamerSymbol.ActionType.Removed));
			(StreamerScript as ITradeStreamerScript)?.TradeAccountStop(accountID);
		}

		public void TradeReqBalances(string accountID, bool manualRefresh)
		{
			TradeSendCommand(new TradeCommand(TradeCommandType.ReqBalances) { TargetAccountID = accountID, ManualRefresh = manualRefresh });
		}

		public void TradeReqPositions(string accountID, bool manualRefresh)
		{
			TradeSendCommand(new TradeCommand(TradeCommandType.ReqPositions) { TargetAccountID = accountID, ManualRefresh = manualRefresh });
		}

		/// <summary>the transactions of an account, asked for by the user</summary>
		public void TradeReqTransactions(string accountID)
		{
			TradeReqTransactions(accountID, true);
		}

		public void TradeReqTransactions(string accountID, bool manualRefresh)
		{
			TradeSendCommand(new TradeCommand(TradeCommandType.ReqTransactions) { TargetAccountID = accountID, ManualRefresh = manualRefresh });
		}

		/// <summary>the transactions of the last numDays days (Payload carries the days)</summary>
		public void TradeReqTransactions(string accountID, int numDays, bool manualRefresh)
		{
			TradeSendCommand(new TradeCommand(TradeCommandType.ReqTransactions) { TargetAccountID = accountID, ManualRefresh = manualRefresh, Payload = numDays.ToString() });
		}

		public List<MTBalancesDisplayColumn> TradeGetBalanceTemplate(string accountID)
		{
			return (StreamerScript as ITradeStreamerScript)?.TradeGetBalanceTemplate(accountID) ?? new List<MTBalancesDisplayColumn>();
		}

		public MTTradeTicketSettings GetTradeTicketSettings(string accountID, SymbolType symbolType)
		{
			return (StreamerScript as ITradeStreamerScript)?.GetTradeTicketSettings(accountID, symbolType) ?? new MTTradeTicketSettings() { SymbolType = symbolType };
		}

		/// <summary>
		/// The order types an open order may be changed to: those of its route (or of the
		/// ticket) when the broker lets the order type be edited, else only its own.
		/// </summary>
		public OrderType GetTradeEditOrderTypes(string accountID, SymbolType symbolType, OrderType initialOrderType, string initialRoute)
		{
			if ((TradeFlags & TradeScriptFlags.TradeEdit_OrderType) == 0) return initialOrderType;
			MTTradeTicketSettings ts = GetTradeTicketSettings(accountID, symbolType);
			if (!string.IsNullOrWhiteSpace(initialRoute) && ts.RoutingOrderTypes != null && ts.RoutingOrderTypes.TryGetValue(initialRoute, out OrderType rt)) return rt;
			return ts.OrderType == OrderType.None ? initialOrderType : ts.OrderType;
		}

		/// <summary>
		/// The times in force an open order may be changed to, as GetTradeEditOrderTypes.
		/// </summary>
		public OrderTimeInForce GetTradeEditOrderTIFs(string accountID, SymbolType symbolType, OrderType initialOrderType, OrderTimeInForce initialTIF, string initialRoute)
		{
			if ((TradeFlags & TradeScriptFlags.TradeEdit_TIF) == 0) return initialTIF;
			MTTradeTicketSettings ts = GetTradeTicketSettings(accountID, symbolType);
			if (!string.IsNullOrWhiteSpace(initialRoute) && ts.RoutingTIFs != null && ts.RoutingTIFs.TryGetValue(initialRoute, out OrderTimeInForce rt)) return rt;
			return ts.TIF == OrderTimeInForce.None ? initialTIF : ts.TIF;
		}
		#endregion
	}
}
