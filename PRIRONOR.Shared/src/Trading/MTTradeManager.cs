/*
 * Keeps per-account trade state (transactions, balances and positions) in thread-safe dictionaries
 * keyed by "streamerID:accountID", creating each collection on first request. It reference-counts
 * trade-account starts so the streamer resolved through GetTradeStreamer is told to start an
 * account only for the first caller and to stop it when the count returns to zero. Command results
 * reported by streamers are recorded per account and command type, so callers such as
 * TradeAccountStartSync can poll until balances or positions have arrived. Change and fill
 * notifications are queued by producers and delivered by two worker threads that each wake on an
 * AutoResetEvent, drain their queue and loop until the stop flags are set. Static properties hold
 * shared display formats, culture and time zone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    public class MTTradeManager : IDisposable
    {
        #region STATIC FIELDS
        /// <summary>
        /// Crypto price format: always two decimals and up to eight, so 1234.5 shows as "1,234.50"
        /// and 0.000123456789 rounds to "0.00012346".
        /// </summary>
        public static string CRYPTOPRICE_FORMAT = "#,###,###,##0.00######";
        /// <summary>
        /// Crypto quantity format: always five decimals and up to eight, so 2.5 shows as "2.50000".
        /// </summary>
        public static string CRYPTOQTY_FORMAT = "#,###,###,##0.00000###";

        /// <summary>
        /// Read once from the local machine zone when the type loads; the setter stores any string
        /// without checking that it names a real zone.
        /// </summary>
        private static string _displayTimeZoneID = TimeZoneInfo.Local.Id;

        /// <summary>
        /// Left null until assigned; the CurrentCulture getter substitutes InvariantCulture while
        /// it is null.
        /// </summary>
        private static CultureInfo _currentCulture;

        /// <summary>
        /// Default price format: two to five decimals with thousands separators, so 1234.5 shows as
        /// "1,234.50" and 0.123456 rounds to "0.12346".
        /// </summary>
        private static string _priceFormat = "#,##0.00###";
        /// <summary>
        /// Default quantity format: no fixed decimals and up to eight, so 100 shows as "100" and
        /// 1500.25 as "1,500.25".
        /// </summary>
        private static string _qtyFormat = "#,###,##0.########";
        /// <summary>
        /// "g" is the standard general short date and short time pattern, so its output depends on
        /// the culture used for formatting.
        /// </summary>
        private static string _dateFormat = "g";
        /// <summary>
        /// Uses "HH", the 24-hour clock, so 3 PM shows as 15.
        /// </summary>
        private static string _longTimeFormat = "HH:mm:ss";

        public static string DISPLAY_TIMEZONE_ID
        {
            get { return _displayTimeZoneID; }
            set { _displayTimeZoneID = value; }
        }

        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture ?? CultureInfo.InvariantCulture; }
            set { _currentCulture = value; }
        }

        public static string PRICE_FORMAT
        {
            get { return _priceFormat; }
            set { _priceFormat = value; }
        }

        public static string QTY_FORMAT
        {
            get { return _qtyFormat; }
            set { _qtyFormat = value; }
        }

        public static string DATE_FORMAT
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }

        public static string LONGTIME_FORMAT
        {
            get { return _longTimeFormat; }
            set { _longTimeFormat = value; }
        }
        #endregion

        #region RUNTIME



        /// <summary>
        /// Owned by this manager: StopNotifications stops its notifications and Dispose disposes
        /// it.
        /// </summary>
        public MTTradeLog TradeLog = new MTTradeLog();
        /// <summary>
        /// Starts null and nothing in this class assigns it.
        /// </summary>
        public static MTTradeManager Current = null;
        
        /// <summary>
        /// Start reference count per account key. It is guarded by locking the dictionary itself;
        /// TradeAccountStart increments it and TradeAccountStop decrements it, never below zero.
        /// </summary>
        private Dictionary<string, int> TradeAccountStartCount = new Dictionary<string, int>();
        
        
        /// <summary>
        /// Resolves the streamer for an account key. It is called with (AccountKey, false, false)
        /// when starting an account and with (AccountKey, true, false) elsewhere. It must be
        /// assigned before balance values are read, because _getBalanceValue invokes it directly.
        /// </summary>
        public GetTradeStreamerHandler GetTradeStreamer;

        /// <summary>
        /// This holds thread-safe list of commonly-used BALANCE FIELD DATA that we automatically maintain. 
        /// These are the most commonly used fields - so we key them by the common MTBalanceFlags that protocol can use
        /// to make their calcs: Cash, (Overnight) Margin, Intraday Margin (or Cash if Cash only account), Equity (Net Liq), coming from protocol.
        /// This dictionary here is keyed by balance column GROUP name, as well as Tag Flag identifiers, and includes the KeyField value and flag
        /// We then save the account name -> extra balance field we need to track. Hopefully they flags give us all the values
        /// that we need. We can always add another key/collection columns and protocols should feed in off their Channel Template File for Balances
        /// </summary>
        private TDictionary<string, string> _balValueGroups = new TDictionary<string, string>();

        /// <summary>
        /// this is keyed by account key which is streamerID + ':' + accountID
        /// </summary>
        private TDictionary<string, MTTradeTransactions> Transactions = new TDictionary<string, MTTradeTransactions>();

        /// <summary>
        /// this is keyed by account key which is streamerID + ':' + accountID
        /// </summary>
        private TDictionary<string, MTTradeBalances> Balances = new TDictionary<string, MTTradeBalances>();

        /// <summary>
        /// this is keyed by account key which is streamerID + ':' + accountID
        /// </summary>
        private TDictionary<string, MTTradePositions> Positions = new TDictionary<string, MTTradePositions>();

        /// <summary>
        /// When we submit functions to broker workers, we are entirely unsure of what will complete the request
        /// so we have to add a tracking mechanism. This is keyed by streamerID:accountID:TradeCommandType.
        /// </summary>
        private TDictionary<string, bool> AccountCommandsCompleted = new TDictionary<string, bool>();

        /// <summary>
        /// When we ask brokers to place orders, we keep track of them until ACKED or rejected
        /// </summary>
        private MTTradeCommandList PendingCommands { get; } = new MTTradeCommandList();

        #region ORDER FILLED NOTIFICATION THREAD WAIT
        /// <summary>
        /// Fill subscriptions keyed by account key, plus the key "GLOBAL", which receives every
        /// fill.
        /// </summary>
        private TDictionary<string, FillSubRec> _orderFilled = new TDictionary<string, FillSubRec>();
        /// <summary>
        /// Checked by the main notification loop on each pass, so a stop takes effect within one
        /// 100 ms wait.
        /// </summary>
        private bool _notifyThreadSTOP = false;
        /// <summary>
        /// Each Set releases one wait. Because a woken loop drains both queues, several Sets before
        /// it wakes cost a single pass.
        /// </summary>
        private AutoResetEvent _notifyWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Fills waiting to be handed to subscribers on the notification thread.
        /// </summary>
        private TQueue<OrderFilledEventArgs> _orderFillNotifyQueue = new TQueue<OrderFilledEventArgs>();
        /// <summary>
        /// Collections whose lightweight change notification is pending; NotifyItemsChanged adds
        /// each notifier at most once while it waits.
        /// </summary>
        private TQueue<ITradeItemsChangedNotifier> _itemChangedNotifyQueue = new TQueue<ITradeItemsChangedNotifier>();
        #endregion

        #region ITEM DETAILED CHANGES NOTIFICATION THREAD WAIT
        /// <summary>
        /// Stop flag for the detailed loop; it is set together with _notifyThreadSTOP.
        /// </summary>
        private bool _notifyDetailedThreadSTOP = false;
        private AutoResetEvent _notifyDetailedWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Pending detailed change IDs built by ItemChangedDetailedArgs.GetItemChangedID; an ID
        /// already queued is not added again.
        /// </summary>
        private TQueue<string> _itemChangedNotifyDetailedQueue = new TQueue<string>();
        #endregion

        #endregion

        #region INIT/SHUTDOWN

        /// <summary>
        /// There are two types of notifications: Lightweight and with detailed list of fields changed.
        /// The lightweight notifications are sent to the UI. The more detailed notifications are used
        /// for when we want Triggers needed to be notified by WHICH fields changed.
        /// </summary>
        public MTTradeManager()
        {
            // Both worker threads start here and run until StopNotifications or Dispose. Threads
            // made with new Thread are foreground by default, so the process keeps running until
            // they are stopped.
            StartNotificationThread();
        }

        #endregion
        #region MTTRADEITEMS MANAGEMENT

        /// <summary>
        /// The AccountKey for all internal MTTradeTransactions objects is a universal unique ID representing the
        /// streamerID and AccountID
        /// </summary>
        /// <param name="siteID"></param>
        /// <param name="accountID"></param>
        /// <returns></returns>
        public static string GetAccountKey(string siteID, string accountID)
        {
            // With siteID "S1" and accountID "A1" the result is "S1:A1"; a null part is formatted
            // as empty text, so a null siteID gives ":A1".
            return String.Format("{0}:{1}", siteID, accountID);
        }

        /// <summary>
        /// Returns the text before the first colon, so "S1:A1" gives "S1". A key with no colon is
        /// returned whole, as if it were only a site ID.
        /// </summary>
        public static string GetSiteIDFromKey(string key)
        {
            if (key == null) return null;
            int n = key.IndexOf(':');
            if (n < 0) return key;
            return key.Substring(0, n);
        }
        /// <summary>
        /// Splits at the first colon, so "S1:A:1" gives "A:1"; a key with no colon gives null.
        /// </summary>
        public static string GetAccountIDFromKey(string key)
        {
            if (key == null) return null;
            int n = key.IndexOf(':');
            if (n < 0) return null;
            return key.Substring(n + 1, key.Length - n - 1);
        }
        /// <summary>
        /// Compares the part after the first colon with acc using ordinal, case-sensitive string
        /// equality; a null argument or a key with no colon gives false.
        /// </summary>
        public static bool KeyHasAccount(string key, string acc)
        {
            if ((null == acc) || (null == key)) return false;
            int n = key.IndexOf(':');
            if (n < 0) return false;
            return key.Substring(n + 1, key.Length - n - 1) == acc;
        }

        /// <summary>
        /// Returns None when TradeAccountStart fails. Otherwise it counts as one start, so the
        /// caller should pair it with TradeAccountStop. It first polls the login state without any
        /// deadline, then optionally waits for balances and positions. A timeout of 0 makes those
        /// later waits unbounded.
        /// </summary>
        public StreamerNotify TradeAccountStartSync(string AccountKey, bool waitForBal = false, bool waitForPos = false, long timeout = 0)
        {
            StreamerNotify retValue = StreamerNotify.None;
            if (TradeAccountStart(AccountKey))
            {
                IBaseStreamer tStreamer = GetTradeStreamer?.Invoke(AccountKey, true, false);
                // Default result while waiting; Login_Failed leaves it unchanged.
                retValue = StreamerNotify.FailedLogin;
                bool bDidConnect = false;
                // States not handled by the switch keep the loop polling. This loop has no
                // deadline; the timeout only applies after login.
                while (true)
                {
                    // Login_Failed ends the wait but leaves the result at FailedLogin. Faulted_Out
                    // gives FailedConnect. Just_Logged_In, Connecting and IdleOrStreaming count as
                    // LoggedIn.
                    switch (tStreamer.State)
                    {
                        case StreamerStates.Pre_Login:
                        case StreamerStates.Logging_In:
                            break;
                        case StreamerStates.Login_Failed:
                            bDidConnect = true;
                            break;
                        case StreamerStates.Faulted_Out:
                            retValue = StreamerNotify.FailedConnect;
                            bDidConnect = true;
                            break;
                        case StreamerStates.Just_Logged_In:
                            retValue = StreamerNotify.LoggedIn;
                            bDidConnect = true;
                            break;
                        case StreamerStates.Connecting:
                        case StreamerStates.IdleOrStreaming:
                            retValue = StreamerNotify.LoggedIn;
                            bDidConnect = true;
                            break;
                    }

                    if (bDidConnect) break;
                    // Polls every 100 ms until a state ends the wait.
                    Thread.Sleep(100);
                }

                // One deadline is shared by both waits and starts after login. With timeout 5000,
                // if balances take 4 s, positions get only the remaining second.
                DateTime dtTimeOut = timeout == 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeout);
                if (waitForBal)
                {
                    while (true)
                    {
                        // Any recorded result ends the wait, failure included. A failed balance
                        // request therefore does not change the result.
                        if (IsCommandCompleted(AccountKey, TradeCommandType.ReqBalances) >= 0) break;
                        if (DateTime.UtcNow > dtTimeOut)
                        {
                            if (MTLogging.Level(10))
                                Trace.WriteLine($"MTTradeManager.TradeAccountStartSync FAILED to get BALANCES for {AccountKey} in {timeout} ms");
                            // The login may have succeeded, but running out of time still reports
                            // FailedConnect. The positions wait that follows finds the deadline
                            // already passed unless positions are already recorded.
                            retValue = StreamerNotify.FailedConnect;
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }

                if (waitForPos)
                {
                    while (true)
                    {
                        // Same check as for balances, using the ReqPositions record that
                        // RecordCommandCompleted keeps per account.
                        if (IsCommandCompleted(AccountKey, TradeCommandType.ReqPositions) >= 0) break;
                        if (DateTime.UtcNow > dtTimeOut)
                        {
                            if (MTLogging.Level(10))
                                Trace.WriteLine($"MTTradeManager.TradeAccountStartSync FAILED to get POSITIONS for {AccountKey} in {timeout} ms");
                            retValue = StreamerNotify.FailedConnect;
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }

                return retValue;
            }
            return retValue;
        }

        /// <summary>
        /// Returns if accountKey has a trade stream worker and it successfully
        /// started. This can be used to help script programmers for other things.
        /// The first caller makes the streamer start the trade account.
        /// </summary>
        /// <param name="AccountKey"></param>
        /// <returns></returns>
        public bool TradeAccountStart(string AccountKey)
        {
            // Nothing is counted when there is no resolver, the key is blank or no streamer is
            // found, so only a true result needs a matching TradeAccountStop.
            if ((null == GetTradeStreamer) || (String.IsNullOrWhiteSpace(AccountKey))) return false;
            IBaseStreamer streamer = GetTradeStreamer?.Invoke(AccountKey, false, false);
            if (streamer == null) return false;
            // Start(false) runs on every call, not only the first; only the account start below
            // depends on the count.
            streamer.Start(false);
            int n = 0;
            // Read and increment happen under one lock, so concurrent callers each see a distinct
            // previous count.
            lock (TradeAccountStartCount)
            {
                if (!TradeAccountStartCount.ContainsKey(AccountKey)) TradeAccountStartCount.Add(AccountKey, 0);
                n = TradeAccountStartCount[AccountKey];
                TradeAccountStartCount[AccountKey] = n + 1;
            }
            if (MTLogging.Level(10))
                Trace.WriteLine(
                    $"MTTradeManager.TradeAccountStart for {AccountKey} count changed from {n} to {n + 1} {((n == 0) ? "STARTING!!!" : "")}\r\n{MiscUtil.GetStackTrace(3)}");
            // Only the caller that moves the count from 0 to 1 starts the account. Three calls
            // give 0→1 (start), 1→2 and 2→3.
            if (n == 0) streamer.TradeAccountStart(GetAccountIDFromKey(AccountKey));
            return true;
        }

        /// <summary>
        /// Returns if AccountKey has a trade stream worker and it successfully
        /// Stopped. This can be used to help script programmers for other things.
        /// </summary>
        /// <param name="AccountKey"></param>
        /// <returns></returns>
        public bool TradeAccountStop(string AccountKey)
        {
            if ((null == GetTradeStreamer) || (String.IsNullOrWhiteSpace(AccountKey))) return false;
            // The streamer is resolved before the count is checked, so a missing streamer returns
            // false without touching the count.
            IBaseStreamer streamer = GetTradeStreamer?.Invoke(AccountKey, true, false);
            if (streamer == null) return false;
            int n = 0, n2 = 0;
            lock (TradeAccountStartCount)
            {
                // An account that was never started returns false and is not added to the counts.
                if (!TradeAccountStartCount.ContainsKey(AccountKey)) return false;
                n = TradeAccountStartCount[AccountKey];
                // The count is clamped at zero. From 2 it goes to 1 and the account keeps running;
                // from 1 it goes to 0 and TradeAccountStop is sent. A further stop at 0 stays at 0
                // and sends TradeAccountStop again.
                n2 = Math.Max(0, n - 1);
                TradeAccountStartCount[AccountKey] = n2;
            }
            if (MTLogging.Level(10))
                Trace.WriteLine(
                    $"MTTradeManager.TradeAccountStop for {AccountKey} count changed from {n} to {n2} {((n2 == 0) ? "STOPPING!!!" : "")}\r\n{MiscUtil.GetStackTrace(3)}");
            if (n2 == 0) streamer.TradeAccountStop(GetAccountIDFromKey(AccountKey));
            return true;
        }

        /// <summary>
        /// Gives 0 for a blank key or one never started, the same as for an account started and
        /// stopped an equal number of times.
        /// </summary>
        public int TradeAccountCount(string AccountKey)
        {
            if (String.IsNullOrWhiteSpace(AccountKey)) return 0;
            lock (TradeAccountStartCount)
            {
                if (!TradeAccountStartCount.ContainsKey(AccountKey)) return 0;
                return TradeAccountStartCount[AccountKey];
            }
        }

        /// <summary>
        /// Empties the existing collections but leaves them in their dictionaries, so references
        /// held elsewhere stay valid. Start counts and recorded command results are not reset.
        /// </summary>
        public void ClearAccount(string AccountKey)
        {
            if (String.IsNullOrWhiteSpace(AccountKey)) return;
            if (Balances.ContainsKey(AccountKey)) Balances[AccountKey].Clear();
            if (Positions.ContainsKey(AccountKey)) Positions[AccountKey].Clear();
            if (Transactions.ContainsKey(AccountKey)) Transactions[AccountKey].Clear(true);
        }

        /// <summary>
        /// Gets the trade items for any account key from our collection, lazy-creat
        /// </summary>
        /// <param name="AccountKey"></param>
        /// <returns></returns>
        public MTTradeTransactions GetTransactions(string AccountKey)
        {
            if (String.IsNullOrWhiteSpace(AccountKey)) { return null; }
            // Any non-blank key creates an entry on first use, even for an unknown account. SiteID
            // and AccountID are split from the key, so a key with no colon gives a null AccountID.
            return Transactions.GetValueAddIfNotExist(AccountKey, () => new MTTradeTransactions() { AccountKey = AccountKey, SiteID = GetSiteIDFromKey(AccountKey), AccountID = GetAccountIDFromKey(AccountKey) });
        }

        public List<string> GetOpenTransAccounts()
        {
            List<string> retValue = new List<string>();
            // Each key is fetched again through GetTransactions, which would recreate an entry
            // removed in the meantime.
            List<string> tList = Transactions.KeyList;
            foreach (string key in tList)
            {
                MTTradeTransactions tPos = GetTransactions(key);
                if (tPos.HasOpen) retValue.Add(key);
            }
            return retValue;
        }

        public List<string> GetIntradayPosAccounts()
        {
            List<string> retValue = new List<string>();
            // Same pattern as GetOpenTransAccounts, keeping accounts whose positions report
            // HasIntraday.
            List<string> tList = Positions.KeyList;
            foreach (string key in tList)
            {
                MTTradePositions tPos = GetPositions(key);
                if (tPos.HasIntraday) retValue.Add(key);
            }

            return retValue;
        }

        /// <summary>
        /// Gets the trade items for any account key from our collection, lazy-creat
        /// </summary>
        /// <param name="AccountKey"></param>
        /// <returns></returns>
        public MTTradeBalances GetBalances(string AccountKey)
        {
            if (String.IsNullOrWhiteSpace(AccountKey)) { return null; }

            return Balances.GetValueAddIfNotExist(AccountKey, () => new MTTradeBalances() { AccountKey = AccountKey, SiteID = GetSiteIDFromKey(AccountKey), AccountID = GetAccountIDFromKey(AccountKey) });
        }

        /// <summary>
        /// Buying-power values fall back to broader ones when zero. For example, DaytradingBP 0,
        /// OvernightBP 0 and CashBP 2500 returns 2500. A real zero cannot be told apart from a
        /// missing field.
        /// </summary>
        public double GetBalanceValue(string AccountKey, MTBalancesGroupFlag flags)
        {
            double value = 0;
            switch (flags)
            {
                case MTBalancesGroupFlag.AccountValue:
                    value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.AccountValue);
                    break;
                case MTBalancesGroupFlag.CashBP:
                    value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.CashBP);
                    break;
                case MTBalancesGroupFlag.OvernightBP:
                    value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.OvernightBP);
                    if (value == 0) value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.CashBP);
                    break;
                case MTBalancesGroupFlag.DaytradingBP:
                    value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.DaytradingBP);
                    if (value == 0) value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.OvernightBP);
                    if (value == 0) value = _getBalanceValue(AccountKey, MTBalancesGroupFlag.CashBP);
                    break;
                default:
                    // Other flags have no fallback and go straight to the template lookup.
                    value = _getBalanceValue(AccountKey, flags);
                    break;
            }

            return value;
        }


        /// <summary>
        /// Uses the Balances channel Template from the protocol to track what fields contain values that should be returned from MTBalancesGroupFlag. When this function
        /// is called it returns immediately. If you need the value, because protocol can take a little while to return the data, it is up to scripting language thread
        /// to wait for some amount of time.
        /// </summary>
        /// <param name="AccountKey"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        private double _getBalanceValue(string AccountKey, MTBalancesGroupFlag flags)
        {
            // Finds which balance field carries the flag through the streamer's balance template.
            // The field key is cached under "AccountKey!Flag", e.g. "S1:A1!CashBP", and the
            // current value is read from the account's balances.
            string key = null;
            string keyGroup = AccountKey + "!" + flags.ToString();
            // On a cache hit the template is not consulted. Entries are never removed here, so the
            // first key found stays in use for that account and flag.
            if (!_balValueGroups.TryGetValue(keyGroup, out key))
            {
                // No null check on the resolver here, unlike the start and stop methods.
                IBaseStreamer streamer = GetTradeStreamer.Invoke(AccountKey, true, false);

                if (streamer != null)
                {
                    List<MTBalancesDisplayColumn> templateData = streamer.TradeGetBalanceTemplate(GetAccountIDFromKey(AccountKey));
                    // No template yet gives 0 and caches nothing, so the next call asks again.
                    if (templateData == null) return 0;
                    foreach (MTBalancesDisplayColumn col in templateData)
                    {
                        foreach (MTBalancesDisplayGroup Group in col.Groups)
                        {
                            for (int i = 0; i < Group.NumKeys; i++)
                            {
                                // Matches when the group's flags contain every requested bit. A
                                // flags value of zero matches the first key scanned.
                                if ((Group.Flags[i] & flags) == flags)
                                {
                                    key = Group.Key[i];
                                    _balValueGroups[keyGroup] = key;
                                    // This break only leaves the key loop; the two checks below
                                    // end the group and column loops once a key is found.
                                    break;
                                }
                            }
                            if (key != null) { break; }
                        }
                        if (key != null) { break; }
                    }
                }

                // A key is cached only when found. If nothing matches, 0 is returned and the
                // template is scanned again on the next call.
                if (key == null) { return 0; }
            }

            MTTradeBalances balances = GetBalances(AccountKey);
            // The cached key may name a field that has not arrived yet; that case also returns 0.
            if (balances.Items.TryGetValue(key, out MTTradeBalanceField field))
            {
                return field.ValueDouble;
            }

            return 0;
        }

        /// <summary>
        /// Gets the trade items for any account key from our collection, lazy-create
        /// </summary>
        /// <param name="AccountKey"></param>
        /// <returns></returns>
        public MTTradePositions GetPositions(string AccountKey)
        {
            if (String.IsNullOrWhiteSpace(AccountKey)) { return null; }

            // Lazy-creates the same way as GetTransactions, so blank keys give null and any other
            // key gets a collection.
            return Positions.GetValueAddIfNotExist(AccountKey, () => new MTTradePositions() { AccountKey = AccountKey, SiteID = GetSiteIDFromKey(AccountKey), AccountID = GetAccountIDFromKey(AccountKey) });
        }

        /// <summary>
        /// This returns THREE states: not recorded (-1), completed unsuccessfully (0) and completed successfully (1)
        /// </summary>
        /// <param name="accountKey"></param>
        /// <param name="commandType"></param>
        /// <returns></returns>
        public int IsCommandCompleted(string accountKey, TradeCommandType commandType)
        {
            // Key format matches RecordCommandCompleted, e.g. "S1:A1:ReqBalances". It returns -1
            // when nothing has been recorded, 0 for a recorded failure and 1 for a recorded
            // success.
            string key = accountKey + ":" + commandType.ToString();
            bool pCompleted = false;
            return AccountCommandsCompleted.TryGetValue(key, out pCompleted) ? (pCompleted ? 1 : 0) : -1;
        }

        #endregion
        #region COMMAND COMPLETED

        public event MTTradeCmdNotifyHandler CommandCompleted;

        protected void OnCommandCompleted(TradeCmdNotifyEventArgs args)
        {
            //we normally handle this BEFORE we send to any listeners. We do this so the order of completion
            //is accurate between the two collections and any code listening for that event.
            this.RecordCommandCompleted(args);

            //now handle notifications
            MTTradeCmdNotifyHandler tRaiseEvent = CommandCompleted;
            // The delegate is copied to a local so a handler removed between the null check and
            // the call cannot cause a null reference.
            tRaiseEvent?.Invoke(this, args);
        }

        public void RecordCommandCompleted(TradeCmdNotifyEventArgs args)
        {
            // A missing args or command is ignored.
            if (args?.Command == null) return;

            switch (args.Command.CommandType)
            {
                case TradeCommandType.ReqTransactions:
                    break;
                case TradeCommandType.ReqBalances:
                    break;
                case TradeCommandType.ReqPositions:
                    break;
            }

            switch (args.Command.CommandType)
            {
                case TradeCommandType.ReqTransactions:
                case TradeCommandType.ReqBalances:
                case TradeCommandType.ReqPositions:
                case TradeCommandType.GetHTB: //is not account specific, we just use ourselves for the account for convenience
                    // The key is built from the streamer and the command's target account, so a
                    // later IsCommandCompleted on "streamer:account" finds it.
                    string tCommandKey = GetAccountKey(args.StreamerID, args.Command.TargetAccountID) + ":" + args.Command.CommandType.ToString();
                    // Failures are recorded too, which is what lets TradeAccountStartSync's waits
                    // end on a failed request. The update predicate is true only when the stored
                    // value is false and this result succeeds.
                    AccountCommandsCompleted.AddIfNotExistsElseCompareUpdate(tCommandKey, args.IsSuccess, (currentValue) => !currentValue && args.IsSuccess);
                    break;
                default:
                    // Only failed Order commands are handled here, and only while commands are
                    // pending. Successes and other command types pass through without effect.
                    if ((!args.IsSuccess) && (args.Command is Order) && (PendingCommands.Count > 0))
                    {
                        //we try by client order id then we try by order id
                        ITradeCommand tCommand = PendingCommands.GetByOrderID(((Order)args.Command).ClientOrderID, true) ??
                                                 PendingCommands.GetByOrderID(((Order)args.Command).OrderID, true);
                        if (tCommand != null)
                        {
                            // The matched command is marked as prompted before the message is
                            // shown.
                            PendingCommands.MarkPrompted(tCommand.CommandID);
                            string msg = args.EventText;
                            // The title is the account's display name followed by ": Problem
                            // placing order", and the body is the event text from the streamer.
                            ShowNotifyMessage("TRADEMNG_OrderError", args.StreamerID, ScriptPrompt.GetDisplayNameFromAccountKey(GetAccountKey(args.StreamerID, tCommand.TargetAccountID)) + ": Problem placing order", msg);
                        }

                    }
                    break;
            }
        }


        public void ShowNotifyMessage(string eventID, string streamerID, string title, string message)
        {
            // A null eventID becomes "TRADEMNG_Notification". DelayStaying is fixed at 7000 for
            // every message sent through here.
            ScriptPrompt.NotificationEventRec rec = new ScriptPrompt.NotificationEventRec()
            {
                EventID = eventID ?? "TRADEMNG_Notification",
                StreamerID = streamerID,
                Title = title,
                Message = message,
                DelayStaying = 7000
            };
            ScriptPrompt.NotifyEvent(rec);
        }

        /// <summary>
        /// Any streamer after completing command should call this method
        /// </summary>
        /// <param name="StreamerID"></param>
        /// <param name="args"></param>
        public void NotifyCommandCompleted(string StreamerID, TradeCmdNotifyEventArgs args)
        {
            try
            {
                // The streamer ID is stamped onto args first because RecordCommandCompleted builds
                // its keys from args.StreamerID.
                args.StreamerID = StreamerID;
                this.OnCommandCompleted(args);
            }
            catch (Exception TheException)
            {
                // Any exception from recording or from CommandCompleted subscribers is logged and
                // not rethrown, so the reporting streamer's call does not fail. A null args ends
                // up here as well.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, TheException, null);
            }
        }
        #endregion

        public void AddPendingCommand(string StreamerID, ITradeCommand command)
        {
            // The streamer ID is passed only as a "StreamerID=..." text tag alongside the command.
            PendingCommands.Add(command, "StreamerID=" + StreamerID);
        }

        /// <summary>
        /// Connect up or two calls since we often don't know the account number. Should probably build a dictionary of these
        /// in the future to make faster. If orderID is empty, returns nothing.
        /// </summary>
        /// <param name="StreamerID"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public MTTradeTransaction GetTransactionItem(string StreamerID, string orderID)
        {
            // A blank streamer or order ID returns null at once.
            if (String.IsNullOrWhiteSpace(StreamerID) || String.IsNullOrWhiteSpace(orderID)) return null;
            MTTradeTransaction retValue = null;
            // Scans every account belonging to this streamer and returns the first match, so which
            // account wins if two hold the same order ID depends on the dictionary's enumeration
            // order.
            foreach (KeyValuePair<string, MTTradeTransactions> kvp in Transactions)
            {
                if (GetSiteIDFromKey(kvp.Key) == StreamerID)
                {
                    retValue = kvp.Value.GetItem(orderID);
                    if (retValue != null) break;
                }
            }

            return retValue;
        }




        #region FILL ORDER THREAD

        public void OrderFilledSubscribe(string accountKey, MTOrderFillEventHandler handler)
        {
            // A blank key subscribes to "GLOBAL", which the notification thread calls for every
            // fill regardless of account.
            if (string.IsNullOrWhiteSpace(accountKey)) accountKey = "GLOBAL";
            FillSubRec tRec = _orderFilled.GetValueAddIfNotExist(accountKey, () => new FillSubRec(accountKey));
            // Handlers combine with +=, so subscribing the same handler twice makes it run twice
            // per fill.
            tRec.OrderFilled += handler;
        }
        public void OrderFilledUnsubscribe(string accountKey, MTOrderFillEventHandler handler)
        {
            if (string.IsNullOrWhiteSpace(accountKey)) accountKey = "GLOBAL";
            FillSubRec tRec = null;
            // Unsubscribing from a key with no record does nothing.
            if (_orderFilled.TryGetValue(accountKey, out tRec)) tRec.OrderFilled -= handler;
        }

        public void OnOrderFilled(OrderFilledEventArgs args)
        {
            // Both checks run on the caller's thread. The notification thread later reads
            // Transaction.SiteID and AccountID, so Transaction must be set.
            if (args == null) throw new ArgumentNullException("args");
            if (args.Transaction == null) throw new ArgumentNullException("args.Transaction");
            // Delivery is asynchronous: handlers run later on the notification thread, not on the
            // thread that reports the fill.
            _orderFillNotifyQueue.Enqueue(args);
            _notifyWaitHandle.Set();
        }


        /// <summary>
        /// This fucntion does NULL condition return
        /// </summary>
        /// <param name="currency"></param>
        /// <param name="accountKey"></param>
        /// <returns></returns>
        public CryptoBalanceResult CryptoGetBalance(string currency, string accountKey)
        {
            // Blank input returns null; otherwise GetBalances creates the account's collection if
            // missing.
            if (String.IsNullOrWhiteSpace(currency) || String.IsNullOrWhiteSpace(accountKey)) return null;
            MTTradeBalances acctBalances = GetBalances(accountKey);
            return this.CryptoGetBalance(currency, acctBalances);
        }
        public CryptoBalanceResult CryptoGetBalance(string currency, MTTradeBalances acctBalances)
        {
            if (acctBalances == null) return null;

            TDictionary<string, MTTradeBalanceField> bals = acctBalances.Items;
            // For currency "X" the fields read are "X-balance", "X-available" and "X-hold". A
            // missing field leaves that member at the value CryptoBalanceResult was constructed
            // with.
            string key1 = string.Format("{0}-balance", currency);
            string key2 = string.Format("{0}-available", currency);
            string key3 = string.Format("{0}-hold", currency);
            MTTradeBalanceField tField = null;
            CryptoBalanceResult res = new CryptoBalanceResult(currency);
            // Each value found passes through MTUtil.MTTruncate with 8.
            if (bals.TryGetValue(key1, out tField)) res.Total = MTUtil.MTTruncate(tField.ValueDouble, 8);
            if (bals.TryGetValue(key2, out tField)) res.Available = MTUtil.MTTruncate(tField.ValueDouble, 8);
            if (bals.TryGetValue(key3, out tField)) res.Hold = MTUtil.MTTruncate(tField.ValueDouble, 8);
            return res;
        }

        /// <summary>
        /// This fucntion does NULL condition return
        /// </summary>
        /// <param name="accountKey"></param>
        /// <returns></returns>
        public Dictionary<string, double> CryptoGetPositions(string accountKey)
        {
            if (String.IsNullOrWhiteSpace(accountKey)) return null;

            // GetPositions lazily creates the collection for any non-blank key.
            MTTradePositions acctPos = GetPositions(accountKey);
            if (acctPos == null) return null;
            return this._cryptoGetPositions(acctPos);
        }

        /// <summary>
        /// Builds a symbol-to-quantity map from positions whose contract is Cash or Crypto; other
        /// symbol types are skipped.
        /// </summary>
        private Dictionary<string, double> _cryptoGetPositions(MTTradePositions positions)
        {
            TList<MTTradePosition> qList = positions?.Items;
            if (qList == null) return null;

            Dictionary<string, double> poss = new Dictionary<string, double>();
            foreach (MTTradePosition q in qList)
            {
                MTSymbolContract tContract = new MTSymbolContract(q.Symbol);
                switch (tContract.SymbolType)
                {
                    case SymbolType.Cash:
                    case SymbolType.Crypto:
                        // Dictionary.Add throws ArgumentException if two positions resolve to the
                        // same symbol.
                        poss.Add(tContract.Symbol, q.QTY);
                        break;
                }
            }

            return poss;
        }



        #region NOTIFICATION THREAD
        /// <summary>
        /// Called once from the constructor; no thread references are kept, so StopNotifications
        /// can only end the threads through their flags.
        /// </summary>
        private void StartNotificationThread()
        {
            Thread _thisThread = new Thread(_notifyThreadMain);
            _thisThread.Start();

            Thread _thisThreadDetailed = new Thread(_notifyDetailedThreadMain);
            _thisThreadDetailed.Start();
        }

        /// <summary>
        /// Only sets the flags; it neither signals the wait handles nor waits for the threads. Each
        /// loop notices within its 100 ms wait, and items still queued are not delivered.
        /// </summary>
        public void StopNotifications()
        {
            _notifyThreadSTOP = true;
            _notifyDetailedThreadSTOP = true;
            TradeLog?.StopNotifications();
        }

        /// <summary>
        /// Wakes when signalled or every 100 ms to recheck the stop flag. On a signal it drains
        /// item-changed notifiers first and then fills, so collections are notified of changes
        /// before fill handlers run.
        /// </summary>
        private void _notifyThreadMain(object threadParam)
        {
            try { if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "MTTradeManager._notifyThreadMain"; }
            catch (Exception) { }
            if (MTLogging.Level(10)) Trace.WriteLine("MTTradeManager THREAD START ThreadName=" + Thread.CurrentThread.Name, "TRADE MANAGER");
            while (!_notifyThreadSTOP)
            {
                // A timeout just rechecks the stop flag. A Set that happens while a pass is
                // running leaves the event signalled, so the next wait returns immediately.
                if (!_notifyWaitHandle.WaitOne(100)) continue;
                try
                {
                    //First the account/trans/positions items that changed
                    while (_itemChangedNotifyQueue.Count > 0)
                    {
                        // One pending notifier runs inline; with more, Parallel.For runs as many
                        // iterations as are queued, each dequeuing one. They then run concurrently
                        // and in no fixed order.
                        if (_itemChangedNotifyQueue.Count == 1)
                        {
                            try
                            {
                                ITradeItemsChangedNotifier rec = _itemChangedNotifyQueue.Dequeue();
                                rec._onItemsChanged();
                            }
                            catch (Exception TheException)
                            {
                                MTErrorObj.Actions m = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                                string mStr = "MTTradeManager - NOTIFICATION THREAD ThreadName=" + Thread.CurrentThread.Name + ": MTTradeTransactions NOTIFICATIONS";
                                // Errors are logged per notifier so one failing collection does
                                // not stop the others.
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, m, null, null, TheException, mStr);
                            }
                        }
                        else Parallel.For(0, _itemChangedNotifyQueue.Count, i =>
                        {
                            try
                            {
                                ITradeItemsChangedNotifier rec = _itemChangedNotifyQueue.Dequeue();
                                rec._onItemsChanged();
                            }
                            catch (Exception TheException)
                            {
                                MTErrorObj.Actions m = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                                string mStr = "MTTradeManager - NOTIFICATION THREAD ThreadName=" + Thread.CurrentThread.Name + ": MTTradeTransactions NOTIFICATIONS";
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, m, null, null, TheException, mStr);
                            }
                        });
                    }

                    //then the fill notifications
                    while (_orderFillNotifyQueue.Count > 0)
                    {
                        OrderFilledEventArgs notifyArg = _orderFillNotifyQueue.Dequeue();
                        FillSubRec tSub = null;
                        string tAcctKey = null;
                        // The account key is rebuilt from the transaction, so subscribers to that
                        // exact "site:account" key are called first, then "GLOBAL" subscribers.
                        tAcctKey = GetAccountKey(notifyArg.Transaction.SiteID, notifyArg.Transaction.AccountID);
                        if (_orderFilled.TryGetValue(tAcctKey, out tSub))
                        {
                            // Handlers run on this thread. An exception skips the remaining fills
                            // in this pass and is logged by the outer catch. The rest stay queued
                            // until the handle is set again.
                            tSub.OnOrderFilled(this, notifyArg);
                        }

                        tAcctKey = "GLOBAL";
                        if (_orderFilled.TryGetValue(tAcctKey, out tSub))
                        {
                            tSub.OnOrderFilled(this, notifyArg);
                        }
                    }


                }
                catch (Exception TheException)
                {
                    MTErrorObj.Actions m = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                    string mStr = "MTTradeManager - NOTIFICATION THREAD ThreadName=" + Thread.CurrentThread.Name + ": Probably FILL NOTIFICATIONS";
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, m, null, null, TheException, mStr);
                }

            } //end while
        } //end function

        /// <summary>
        /// Same loop shape as _notifyThreadMain, but for detailed change IDs. They are resolved
        /// through _sendNotifyDetailed, with per-item error logging that includes the ID.
        /// </summary>
        private void _notifyDetailedThreadMain(object threadParam)
        {
            try { if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "MTTradeManager._notifyDetailedThreadMain"; }
            catch (Exception) { }
            if (MTLogging.Level(10)) Trace.WriteLine("MTTradeManager THREAD START ThreadName=" + Thread.CurrentThread.Name, "TRADE MANAGER");
            while (!_notifyDetailedThreadSTOP)
            {
                if (!_notifyDetailedWaitHandle.WaitOne(100)) continue;
                try
                {
                    //First the account/trans/positions items that changed
                    while (_itemChangedNotifyDetailedQueue.Count > 0)
                    {
                        // One ID runs inline; several are dequeued and dispatched concurrently by
                        // Parallel.For, one per iteration.
                        if (_itemChangedNotifyDetailedQueue.Count == 1)
                        {
                            string notifyArgKey = null;
                            try
                            {
                                notifyArgKey = _itemChangedNotifyDetailedQueue.Dequeue();
                                _sendNotifyDetailed(notifyArgKey);
                            }
                            catch (Exception TheException)
                            {
                                MTErrorObj.Actions m = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                                string mStr = "MTTradeManager - NOTIFICATION THREAD ThreadName=" + Thread.CurrentThread.Name + ": itemID=" + notifyArgKey;
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, m, null, null, TheException, mStr);
                            }
                        }
                        else Parallel.For(0, _itemChangedNotifyDetailedQueue.Count, i =>
                        {
                            string notifyArgKey = null;
                            try
                            {
                                notifyArgKey = _itemChangedNotifyDetailedQueue.Dequeue();
                                _sendNotifyDetailed(notifyArgKey);
                            }
                            catch (Exception TheException)
                            {
                                MTErrorObj.Actions m = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                                string mStr = "MTTradeManager - NOTIFICATION THREAD ThreadName=" + Thread.CurrentThread.Name + ": itemID=" + notifyArgKey;
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, m, null, null, TheException, mStr);
                            }
                        });
                    }
                }
                catch (Exception TheException)
                {
                    MTErrorObj.Actions m = MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                    string mStr = "MTTradeManager - NOTIFICATION THREAD ThreadName=" + Thread.CurrentThread.Name + ": Probably FILL NOTIFICATIONS";
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, m, null, null, TheException, mStr);
                }

            } //end while
        } //end function
        private void _sendNotifyDetailed(string itemID)
        {
            // Parses the ID back into type, account key and item. Pos goes to that account's
            // positions and Trans to its transactions; any other type is ignored.
            ItemChangedDetailedArgs notifyArg = ItemChangedDetailedArgs.GetItemChangedArgs(itemID);
            switch (notifyArg.ItemType)
            {
                case ItemChangedType.Pos:
                    // Lazy creation means an ID naming an unseen account gets an empty collection
                    // rather than a null.
                    MTTradePositions tPos = GetPositions(notifyArg.AccountKey);
                    tPos._onItemsChangedDetailed(notifyArg);
                    break;
                case ItemChangedType.Trans:
                    MTTradeTransactions tTrans = GetTransactions(notifyArg.AccountKey);
                    tTrans._onItemsChangedDetailed(notifyArg);
                    break;
            }
        }

        internal void NotifyItemsChanged(ITradeItemsChangedNotifier item)
        {
            // A notifier already waiting is not queued again, so several changes before the thread
            // runs produce one _onItemsChanged call.
            _itemChangedNotifyQueue.EnqueueIfNotExist(item);
            _notifyWaitHandle.Set();
        }

        internal void NotifyItemsChangedDetailed(MTTradeTransaction trans)
        {
            if (trans == null) return;
            // The ID combines type, account key, root order ID and symbol, so repeated changes to
            // the same transaction collapse into one queued entry. RootOrder must be set.
            string tStr = ItemChangedDetailedArgs.GetItemChangedID(ItemChangedType.Trans, GetAccountKey(trans.SiteID, trans.AccountID), trans.RootOrder.OrderID, trans.Symbol);
            this._itemChangedNotifyDetailedQueue.EnqueueIfNotExist(tStr);
            this._notifyDetailedWaitHandle.Set();
        }

        internal void NotifyItemsChangedDetailedMultiTrans(string _accountKey, string updateType)
        {
            // Bulk changes put the update type in the item slot and "**NA**" as the symbol, so
            // each account and update type queues at most one entry at a time.
            string tStr = ItemChangedDetailedArgs.GetItemChangedID(ItemChangedType.Trans, _accountKey, updateType, "**NA**");
            this._itemChangedNotifyDetailedQueue.EnqueueIfNotExist(tStr);
            this._notifyDetailedWaitHandle.Set();
        }
        internal void NotifyItemsChangedDetailedMultiPos(string _accountKey, string updateType)
        {
            // The positions counterpart of NotifyItemsChangedDetailedMultiTrans, using the same
            // "**NA**" placeholder.
            string tStr = ItemChangedDetailedArgs.GetItemChangedID(ItemChangedType.Pos, _accountKey, updateType, "**NA**");
            this._itemChangedNotifyDetailedQueue.EnqueueIfNotExist(tStr);
            this._notifyDetailedWaitHandle.Set();
        }

        internal void NotifyItemsChangedDetailed(MTTradePosition pos)
        {
            if (pos == null) return;
            // Positions are identified by ItemID rather than an order ID; duplicates collapse the
            // same way as for transactions.
            string tStr = ItemChangedDetailedArgs.GetItemChangedID(ItemChangedType.Pos, GetAccountKey(pos.SiteID, pos.AccountID), pos.ItemID, pos.Symbol);
            this._itemChangedNotifyDetailedQueue.EnqueueIfNotExist(tStr);
            this._notifyDetailedWaitHandle.Set();
        }

        #endregion

        #endregion

        #region IDisposable Support
        // To detect redundant calls
        private bool disposedValue = false;

        /// <summary>
        /// Dispose sets the stop flags through StopNotifications, so the notification
        /// loops end within about 100 ms.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Notifications are stopped before the collections are disposed. Threads can
                    // still be inside a pass for up to one wait period while disposal proceeds.
                    StopNotifications();
                    Transactions.Dispose();
                    Balances.Dispose();
                    Positions.Dispose();
                    _orderFilled.Dispose();
                    TradeLog?.Dispose();
                }

                // Set even when disposing is false, so a later Dispose(true) will not release the
                // collections.
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

    }
}
