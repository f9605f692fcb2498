/*
 * Turns trading, market-data, alert, news and streamer events into JSON messages for one API
 * client connection and queues them on APICommQueue.OutMessage, tagged with this session's ID and
 * its XMLFormat value. The constructor attaches the session to the global alert-trigger and
 * backfill-active events and builds two shared static serializer settings on first use, one of
 * which drops default values to keep payloads small. Trading handlers send only for account keys
 * present in TradingStreamers. Market-data handlers find per-streamer subscription records in
 * SessSymbolsSubbed, keyed as kind and symbol joined by '|', which AddSymSub and the Remove
 * methods maintain. The depth and L1 handlers keep state in those records between calls, so later
 * messages can carry only the differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DynamicExpresso;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using RegWin;

namespace PRIRONOR.APIServer
{
    /// <summary>
    /// Per-connection state and event handlers. An instance can hold either a SuperWebSocket
    /// session or a WebSocketSharp behavior, or both, and stores each exactly as passed to the
    /// constructor. TradingStreamers and TradingPositionsSubbed are read under lock(this) in the
    /// handlers, TransactionHashes and TransactionOrderIDs under lock(TransactionHashes), and the
    /// symbol subscription map under lock(SessSymbolsSubbed).
    /// </summary>
    public class APIServerSession
    {

        #region class

        // session ID, associated Streamer and info to unsubscribe to.. streamer ID
        public string SessionID;
        /// <summary>
        /// WebSocketSharp connection for this session, stored from the constructor argument and not
        /// used by the handlers here, which address the client only through SessionID in each
        /// queued item.
        /// </summary>
        public WebSocketSharp.Server.WebSocketBehavior SharpSession;

        // does this session accept XML back?
        public bool? XMLFormat;

        /// <summary>
        /// SuperWebSocket connection for this session, also stored straight from the constructor
        /// argument.
        /// </summary>
        public SuperWebSocket.WebSocketSession session;

        /// <summary>
        /// Shared by every session and built by the first constructor call that finds it null:
        /// enums are written as strings, the custom colour and timespan converters are added, and
        /// dates are parsed as DateTime and written as ISO in UTC. Used where full objects are
        /// wanted, such as trade commands and alerts.
        /// </summary>
        public static JsonSerializerSettings jsonSerializerSettings;
        /// <summary>
        /// Same configuration as jsonSerializerSettings plus DefaultValueHandling.Ignore, so
        /// members that still hold their default value are left out of the JSON. Used for
        /// transactions, positions and trade-ticket settings, where many fields are usually unset.
        /// </summary>
        public static JsonSerializerSettings jsonSerializerSettingsIgnoreDefaults;

        /// <summary>
        /// XMLFormat starts null and is passed unchanged into every queued message and every
        /// JSONResponse call until something else sets it.
        /// </summary>
        public APIServerSession(APIServer _server, string _sessid, SuperWebSocket.WebSocketSession _session, WebSocketSharp.Server.WebSocketBehavior _sharpsession)
        {
            MainServer = _server;
            SessionID = _sessid;
            session = _session;
            SharpSession = _sharpsession;
            XMLFormat = null;

            // Both sources are global, so every live session receives each event and filters it:
            // Alerts_AlertTriggered returns early unless SubbedToAlerts is set, and
            // BackfillStartedEnded returns unless this session holds a matching subscription
            // record.
            MTSettings.Alerts.AlertTriggered += Alerts_AlertTriggered;
            ActiveBackfillManager.Current.BackfillActive += BackfillStartedEnded;

            // Only the first session builds the settings object; later sessions reuse the same
            // static instance.
            if (jsonSerializerSettings == null)
            {
                jsonSerializerSettings = new JsonSerializerSettings();
                jsonSerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                jsonSerializerSettings.Converters.Add(new MTJSONColorConverter());
                jsonSerializerSettings.Converters.Add(new MTJSONColorLongConverter());
                jsonSerializerSettings.Converters.Add(new MTJSONTimespanTicksConverter());
                jsonSerializerSettings.DateParseHandling = DateParseHandling.DateTime;
                jsonSerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                jsonSerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
            }

            {
                // The ignore-defaults variant is checked and built separately, so each of the two
                // statics is created whenever it is found null.
                if (jsonSerializerSettingsIgnoreDefaults == null)
                {
                    jsonSerializerSettingsIgnoreDefaults = new JsonSerializerSettings();
                    jsonSerializerSettingsIgnoreDefaults.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                    jsonSerializerSettingsIgnoreDefaults.Converters.Add(new MTJSONColorConverter());
                    jsonSerializerSettingsIgnoreDefaults.Converters.Add(new MTJSONColorLongConverter());
                    jsonSerializerSettingsIgnoreDefaults.Converters.Add(new MTJSONTimespanTicksConverter());
                    jsonSerializerSettingsIgnoreDefaults.DateParseHandling = DateParseHandling.DateTime;
                    jsonSerializerSettingsIgnoreDefaults.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                    jsonSerializerSettingsIgnoreDefaults.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                    // This line is the only difference from jsonSerializerSettings.
                    jsonSerializerSettingsIgnoreDefaults.DefaultValueHandling = DefaultValueHandling.Ignore;
                }
            }
        }

        public bool WasConnected = false;

        public List<Streamer.Streamer> ActiveStreamers = new List<Streamer.Streamer>();

        /// <summary>
        /// all trading accounts live on server
        /// </summary>
        public Dictionary<string, Streamer.Streamer> TradingStreamers = new Dictionary<string, Streamer.Streamer>();

        /// <summary>
        /// Maps an account key to a mode string. PositionsChanged sends single-symbol updates only
        /// when the value for the account is "changes"; any other value, or no entry, means full
        /// position lists.
        /// </summary>
        public Dictionary<string, string> TradingPositionsSubbed = new Dictionary<string, string>();

        public Dictionary<string, string> TradingTransactionsSubbed = new Dictionary<string, string>();

        /// <summary>
        /// While false, NewNews drops every item.
        /// </summary>
        public bool SubbedToNews = false;

        /// <summary>
        /// While false, both Alerts_AlertTriggered and Alerts_Changed return without queuing
        /// anything.
        /// </summary>
        public bool SubbedToAlerts = false;

        public List<int> StreamerSubscribeID = new List<int>();

        /// <summary>
        /// Used by BackfillStartedEnded to rerun a deferred history request once a backfill
        /// finishes.
        /// </summary>
        public APIServer MainServer = null;

        /// <summary>
        /// HashSet used to check received transactions for dupes since for now MC sends all transactions on connect which API
        /// will not be interested in after it's initial payload 
        /// </summary>
        public Dictionary<string, HashSet<int>> TransactionHashes = new Dictionary<string, HashSet<int>>();

        /// <summary>
        /// Per account key, the order IDs already reported. A failed HashSet.Add marks a
        /// transaction as not new. Guarded by the TransactionHashes lock and created and removed
        /// together with it.
        /// </summary>
        public Dictionary<string, HashSet<string>> TransactionOrderIDs = new Dictionary<string, HashSet<string>>();


        /// <summary>
        /// Dropping both sets for an account makes the next TransactionsChanged call for it send a
        /// full "set" instead of a "change", because a missing entry forces set mode.
        /// </summary>
        public void ClearTransactionHashes(string sKey)
        {
            lock (TransactionHashes)
            {
                TransactionHashes.Remove(sKey);
                TransactionOrderIDs.Remove(sKey);
            }
        }

        /// <summary>
        /// Sends the account's top-level transactions, either all of them as a "set" or only those
        /// whose hash has not been sent before as a "change". The event args choose the mode: an
        /// EventArgsWithReqID with PassParam "changes" asks for changes, any other
        /// EventArgsWithReqID asks for a set, and plain EventArgs default to changes. Any mode
        /// turns into a set when the account has no hash set yet, or an empty one. Example: three
        /// transactions already sent and one modified; only the modified one produces a new hash,
        /// so it is the only entry sent.
        /// </summary>
        public void TransactionsChanged(object sender, EventArgs e)
        {
            // we get transactions as streaming changes are reported, the transaction object does not get cleared inbetween
            // nor can we create a new instances because order objects "orders" within the object keep reference to their
            // parent transaction.. so we will strip dupes out manually
            MTTradeTransactions trans = sender as MTTradeTransactions;

            // lock(this) guards TradingStreamers in this and the other handlers; events for
            // accounts not registered there are ignored.
            lock (this)
            {
                if (!TradingStreamers.ContainsKey(trans.AccountKey))
                {
                    return;
                }
            }

            JObject payload = new JObject();
            payload["accountKey"] = trans.AccountKey;

            // Only EventArgsWithReqID carries a request ID; other args produce an unsolicited
            // update with a null request ID.
            string reqID = (e is EventArgsWithReqID) ? (e as EventArgsWithReqID).ReqID : null;
            bool changesOnly = (e is EventArgsWithReqID) ? (e as EventArgsWithReqID).PassParam == "changes" : true;

            // The first sight of an account creates both sets and forces set mode, so the client
            // receives the full initial payload before any change-only updates.
            lock (this.TransactionHashes)
            {
                HashSet<int> hashes;
                if (!TransactionHashes.TryGetValue(trans.AccountKey, out hashes))
                {
                    changesOnly = false;
                    TransactionHashes[trans.AccountKey] = new HashSet<int>();
                    TransactionOrderIDs[trans.AccountKey] = new HashSet<string>();
                }
                else
                {
                    if (hashes.Count == 0)
                        changesOnly = false; // first etc
                }
            }

            JArray transArray = new JArray();

            List<MTTradeTransaction> alltrans = trans.GetItems(0);

            foreach (MTTradeTransaction k in alltrans)
            {
                // Only transactions without a ParentOrder are listed; entries that have one are
                // skipped.
                if (k.ParentOrder != null)
                    continue;

                // Hashes are recorded in set mode as well, so the next change-mode call can skip
                // everything already delivered in the set.
                int hash = k.GetHash();
                bool isNew;

                lock (TransactionHashes)
                {
                    if (changesOnly && TransactionHashes[trans.AccountKey].Contains(hash))
                    {
                        // not new and we don't want previously sent ones, ie we just want changes or additions
                        continue;
                    }

                    TransactionHashes[trans.AccountKey].Add(hash);
                    // isNew is true only the first time an order ID is seen for the account, so in
                    // change mode a modified order arrives with New false and a newly placed one
                    // with New true.
                    isNew = TransactionOrderIDs[trans.AccountKey].Add(k.OrderID);
                }

                // Serialized with defaults dropped and then reparsed into a JObject so the New
                // flag can be added to the object.
                object json = JsonConvert.SerializeObject(k, jsonSerializerSettingsIgnoreDefaults);

                JObject jobj = JSONUtil.JObjectParse(json.ToString());
                // In a set every entry is flagged new; in change mode only entries whose order ID
                // had not been seen.
                jobj["New"] = !changesOnly || isNew;

                transArray.Add(jobj);
            }


            payload["setOrChange"] = changesOnly ? "change" : "set";
            payload["transactions"] = transArray;

            // The last CommQueueItem argument is false here, whereas the L1 and depth updates pass
            // true and are marked overflowable.
            APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                "transactionsUpdate", "OK", HttpStatusCode.OK, payload, reqID), false));
        }


        /// <summary>
        /// Reports the completion of new-order, modify and cancel commands as "tradeCommandUpdate"
        /// for accounts in TradingStreamers; other command types produce nothing. The command is
        /// serialized with the full settings, internal fields are stripped, and the result is
        /// wrapped in an object holding accountKey and action. An error event gives status "fail"
        /// with HTTP 401 and the event text under "error"; any other event type gives "OK" with
        /// 200. Both replies carry the command's API request ID.
        /// </summary>
        public void Current_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
        {
            ITradeCommand cmd = args.Command;

            if (cmd == null)
                return;

            if (cmd.CommandType == TradeCommandType.NewOrder || cmd.CommandType == TradeCommandType.ModifyOrder ||
                cmd.CommandType == TradeCommandType.Cancel)
            {
                string strmID = args.StreamerID;
                // The account key is built from the reporting streamer's ID and the command's
                // target account, matching the keys used in TradingStreamers.
                string accountKey = MTTradeManager.GetAccountKey(strmID, cmd.TargetAccountID);

                lock (this)
                {
                    if (!TradingStreamers.ContainsKey(accountKey))
                    {
                        return;
                    }
                }

                // These command fields are stripped before the command is sent out. For a new
                // order, OrderID is also removed.
                List<string> removes = "NotifyOnErrorsOnly,TargetAccountID".SplitCSV().ToList();

                if (cmd.CommandType == TradeCommandType.NewOrder)
                    removes.Add("OrderID");

                // Serialized and reparsed so fields can be removed by name before sending.
                object json = JsonConvert.SerializeObject(cmd, jsonSerializerSettings);

                JObject jobj = JSONUtil.JObjectParse(json.ToString());


                // For orders with no complex option type, the three complex-option fields are
                // removed, and each leg object loses the listed helper fields before the order is
                // sent.
                if (cmd is Order)
                {
                    // remove default based stuff
                    if ((cmd as Order).ComplexOptType == OrderComplexOptionType.None)
                    {
                        removes.Add("ComplexOptTIF");
                        removes.Add("ComplexOptOrderType");
                        removes.Add("ComplexOptPrice");
                    }

                    JArray aLegs = jobj["Legs"] as JArray;
                    if (aLegs != null)
                    {
                        foreach (JObject jJSON in aLegs)
                        {
                            jJSON.Remove("LimitPriceStringFromJSON");
                            jJSON.Remove("StopPriceStringFromJSON");
                            jJSON.Remove("XOnChart");
                            jJSON.Remove("OldestLastTransactionDT");
                            jJSON.Remove("IsTStop");
                        }
                    }
                }


                // CommandType is read and removed before the generic strip loop so it can go out
                // as the top-level action instead.
                string CommandType = JSONUtil.GetJPropertyString(jobj, "CommandType");
                jobj.Remove("CommandType");

                foreach (string removeProp in removes)
                    jobj.Remove(removeProp);

                // next bit just to add an outer object layer to the command, not just to look more appropriate but also to resolve the issue of the odd
                // way the flex parses a JSON array only
                JObject payload = new JObject();
                // The wrapper keeps the account and the action on the outer object, and either the
                // order or the cancel ID list inside it.
                payload["accountKey"] = accountKey;
                payload["action"] = CommandType;

                if (cmd.CommandType == TradeCommandType.Cancel)
                {  // so this ia bit more than a mod, cancels you can cancel multies, so the payload is quite different
                    payload["orderID"] = jobj["CancelOrderIDList"];
                }
                else
                    payload["order"] = jobj;

                payload.Remove("ClientOrderID");
                if (args.EventType == MTErrorObj.ErrorTypes.Error)
                    APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                        "tradeCommandUpdate", "fail", HttpStatusCode.Unauthorized, payload,
                        args.Command.getAPIReqID(), new[] { "error" }, new object[] { args.EventText })));
                else
                    APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "tradeCommandUpdate", "OK", HttpStatusCode.OK, payload, args.Command.getAPIReqID())));
            }
        }

        /// <summary>
        /// Sends positions for a registered account in one of two shapes. A full list with
        /// changesOnly false goes out unless the account is in "changes" mode and the args are an
        /// ItemChangedDetailedArgs for a single item; only then is just that symbol sent, with
        /// changesOnly true. Example: in "changes" mode, an event for one symbol sends that one
        /// position, while a multi-item event in the same mode still sends the whole list. Any
        /// request ID comes from EventArgsWithReqID.
        /// </summary>
        public void PositionsChanged(object sender, EventArgs args)
        {
            EventArgsWithReqID ewi = args as EventArgsWithReqID;
            ItemChangedDetailedArgs detArgs = args as ItemChangedDetailedArgs;

            MTTradePositions poss = sender as MTTradePositions;

            lock (this)
            {
                if (!TradingStreamers.ContainsKey(poss.AccountKey))
                {
                    return;
                }
            }

            JObject payload = new JObject();
            payload["accountKey"] = poss.AccountKey;

            string reqID = (ewi == null) ? null : ewi.ReqID;

            bool changesOnly = false;
            lock (this)
            {
                // The mode is read under lock(this), the same lock that guards TradingStreamers.
                if (TradingPositionsSubbed.ContainsKey(poss.AccountKey) && TradingPositionsSubbed[poss.AccountKey] == "changes")
                    changesOnly = true;
            }

            // Args that are not ItemChangedDetailedArgs carry no symbol, so they always fall back
            // to the full list.
            if (!changesOnly || detArgs == null || detArgs.IsMultiItem)
            {

                JArray posArray = new JArray();

                List<MTTradePosition> allposs = poss.GetItems(0);

                foreach (MTTradePosition k in allposs)
                {
                    // so we need to remove defaults and force through JSON otherwise many many items are sent
                    object json = JsonConvert.SerializeObject(k, jsonSerializerSettingsIgnoreDefaults);

                    JObject jobj = JSONUtil.JObjectParse(json.ToString());

                    posArray.Add(jobj);
                }


                payload["changesOnly"] = false;
                payload["positions"] = posArray;

                APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                    "positionsUpdate", "OK", HttpStatusCode.OK, payload, reqID)));
            }
            else
            {
                JArray posArray = new JArray();

                // When the symbol no longer has a position, a new MTTradePosition carrying only
                // the symbol and a zero quantity is sent for it instead.
                MTTradePosition pos = poss.GetItemBySymbol(detArgs.Symbol);

                if (pos != null)
                {
                    object json = JsonConvert.SerializeObject(pos, jsonSerializerSettingsIgnoreDefaults);

                    JObject jobj = JSONUtil.JObjectParse(json.ToString());

                    posArray.Add(jobj);
                }
                else
                {
                    MTTradePosition sentPos = new MTTradePosition();
                    sentPos.Symbol = detArgs.Symbol;
                    sentPos.QTY = 0.0;

                    // so we need to remove defaults and force through JSON otherwise many many items are sent
                    object json = JsonConvert.SerializeObject(sentPos, jsonSerializerSettingsIgnoreDefaults);

                    JObject jobj = JSONUtil.JObjectParse(json.ToString());

                    // QTY is set again after serialization because 0 is the default value and the
                    // ignore-defaults settings leave it out of the JSON.
                    jobj["QTY"] = 0;
                    posArray.Add(jobj);
                }

                payload["changesOnly"] = true;
                payload["positions"] = posArray;

                APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                    "positionsUpdate", "OK", HttpStatusCode.OK, payload, reqID)));
            }
        }

        /// <summary>
        /// Sends every balance field of a registered account, plus a KeyValues object with four
        /// summary values fetched from MTTradeManager.Current. Strings and bools are copied as they
        /// are; any other value is read through ValueDouble and narrowed to float, which keeps
        /// about seven significant digits.
        /// </summary>
        public void BalancesChanged(object sender, EventArgs e)
        {
            MTTradeBalances bals = sender as MTTradeBalances;

            lock (this)
            {
                if (!TradingStreamers.ContainsKey(bals.AccountKey))
                {
                    return;
                }
            }

            JObject payload = new JObject();
            payload["accountKey"] = bals.AccountKey;

            string reqID = (e is EventArgsWithReqID) ? (e as EventArgsWithReqID).ReqID : null;

            foreach (KeyValuePair<string, MTTradeBalanceField> kvp in bals.Items)
            {
                // Hyphens, spaces and colons become underscores; for example "Cash Balance: USD"
                // becomes "Cash_Balance__USD".
                string skey = kvp.Key.ReplaceAll("-", "_").ReplaceAll(" ", "_").ReplaceAll(":", "_");
                if (kvp.Value.Value is string)
                    payload[skey] = (string)kvp.Value.Value;
                else if (kvp.Value.Value is bool)
                    payload[skey] = (bool)kvp.Value.Value;
                else
                    payload[skey] = Convert.ToSingle(kvp.Value.ValueDouble);
            }

            JObject kvpmin = new JObject();
            kvpmin["AccountValue"] = Convert.ToSingle(MTTradeManager.Current.GetBalanceValue(bals.AccountKey, MTBalancesGroupFlag.AccountValue));
            kvpmin["OvernightBP"] = Convert.ToSingle(MTTradeManager.Current.GetBalanceValue(bals.AccountKey, MTBalancesGroupFlag.OvernightBP));
            kvpmin["DaytradingBP"] = Convert.ToSingle(MTTradeManager.Current.GetBalanceValue(bals.AccountKey, MTBalancesGroupFlag.DaytradingBP));
            kvpmin["CashBP"] = Convert.ToSingle(MTTradeManager.Current.GetBalanceValue(bals.AccountKey, MTBalancesGroupFlag.CashBP));

            payload["KeyValues"] = kvpmin;
            double netLiq1 = MTTradeManager.Current.GetBalanceValue(bals.AccountKey, MTBalancesGroupFlag.NetLiquidation);

            APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                "balancesUpdate", "OK", HttpStatusCode.OK, payload, reqID)));
        }

        /// <summary>
        /// Carries a client request ID through to the reply, plus a mode string;
        /// TransactionsChanged reads a PassParam of "changes" as a request for changes only.
        /// </summary>
        public class EventArgsWithReqID : EventArgs
        {
            public string ReqID;
            public string PassParam;

            public EventArgsWithReqID(string _reqID, string _passParam)
            {
                ReqID = _reqID;
                PassParam = _passParam;
            }
        }

        /// <summary>
        /// Only triggered events are forwarded; the payload comes from the trigger object's own
        /// ToJSON and is sent without a request ID.
        /// </summary>
        public void Alerts_AlertTriggered(object sender, AlertTriggeredEventArgs e)
        {
            if (!SubbedToAlerts)
                return;

            if (e.Triggered)
            {
                JObject payload = e.TriggeredPayload.ToJSON();

                APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "alertTriggerUpdate",
                    "OK", HttpStatusCode.OK, payload)));
            }
        }

        /// <summary>
        /// Reports a status move unless it repeats the same status and is not forced. A streamer
        /// found among the TradingStreamers values is reported as a trading account together with
        /// its account key; any other streamer is reported as a data streamer.
        /// </summary>
        public void StreamerStatusChanged(object sender, Streamer.Streamer.StatusChangedEventArgs e)
        {
            string MessageType = "dataStreamerStatusUpdate";

            Streamer.Streamer str = sender as Streamer.Streamer;

            if (!e.Forced && e.OldStatus == e.NewStatus)
                return;

            JObject payload = new JObject();

            payload["streamerID"] = str.StreamerID;

            lock (this)
            {
                // FirstOrDefault returns a default pair with a null Value when nothing matches, so
                // comparing Value with str separates a match from no match without a second
                // lookup.
                KeyValuePair<string, Streamer.Streamer> kvp = TradingStreamers.FirstOrDefault(a => a.Value == str);
                if (kvp.Value == str)
                {
                    payload["accountKey"] = kvp.Key;
                    MessageType = "tradingAccountStatusUpdate";
                }
            }

            payload["fromStatus"] = e.OldStatus.ToString();
            payload["status"] = e.NewStatus.ToString();


            APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, MessageType,
                "OK", HttpStatusCode.OK, payload)));
        }

        /// <summary>
        /// Works like StreamerStatusChanged but for state. In addition, a trading account that
        /// reaches State_LoggedIn is followed by its trade-ticket settings, which are queued after
        /// the state message.
        /// </summary>
        public void StreamerStateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e)
        {
            string MessageType = "dataStreamerStateUpdate";

            Streamer.Streamer str = sender as Streamer.Streamer;

            if (!e.Forced && e.OldState == e.NewState)
                return;

            JObject payload = new JObject();

            payload["streamerID"] = str.StreamerID;

            lock (this)
            {
                KeyValuePair<string, Streamer.Streamer> kvp = TradingStreamers.FirstOrDefault(a => a.Value == str);
                if (kvp.Value == str)
                {
                    payload["accountKey"] = kvp.Key;
                    MessageType = "tradingAccountStateUpdate";
                }
            }

            payload["fromState"] = e.OldState.ToString();
            payload["state"] = e.NewState.ToString();


            APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, MessageType,
                "OK", HttpStatusCode.OK, payload)));

            if (MessageType == "tradingAccountStateUpdate")
            {
                if (e.NewState == Shared.StreamerStates.State_LoggedIn)
                {
                    ReturnTradingAccountSettings(str);
                }
            }
        }


        /// <summary>
        /// Looks up the streamer by account key; an unknown key sends nothing.
        /// </summary>
        public void ReturnTradingAccountSettings(string sKey)
        {
            Streamer.Streamer str;
            if (TradingStreamers.TryGetValue(sKey, out str))
            {
                ReturnTradingAccountSettings(str);
            }
        }

        /// <summary>
        /// Sends one entry per SymbolType value whose returned settings report that same type, each
        /// entry holding the instrument name and its parameters with defaults removed. If str is
        /// not among the TradingStreamers values, no accountKey field is added to the payload.
        /// </summary>
        public void ReturnTradingAccountSettings(Streamer.Streamer str)
        {
            JObject payload = new JObject();

            payload["streamerID"] = str.StreamerID;
            string accountKey = "";

            lock (this)
            {
                KeyValuePair<string, Streamer.Streamer> kvp = TradingStreamers.FirstOrDefault(a => a.Value == str);
                if (kvp.Value == str)
                {
                    payload["accountKey"] = kvp.Key;
                    accountKey = kvp.Key;
                }
            }

            Array types = Enum.GetValues(typeof(SymbolType));

            JArray settings = new JArray();

            foreach (SymbolType st in types)
            {
                MTTradeTicketSettings tradsett = str.GetTradeTicketSettings(MTTradeManager.GetAccountIDFromKey(accountKey), st);

                // Types whose returned settings report a different CurrentSymbolType are left out
                // of tradingInstruments.
                if (tradsett.CurrentSymbolType == st)
                {
                    object json = JsonConvert.SerializeObject(tradsett, jsonSerializerSettingsIgnoreDefaults);

                    JObject jobj = JSONUtil.JObjectParse(json.ToString());
                    JObject objRoot = new JObject();
                    objRoot["instrument"] = tradsett.CurrentSymbolType.ToString();
                    objRoot["parameters"] = jobj;
                    settings.Add(objRoot);
                }
            }

            payload["tradingInstruments"] = settings;

            APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "tradingAccountSettings",
                "OK", HttpStatusCode.OK, payload)));
        }


        /// <summary>
        /// Subscription record stored in SessSymbolsSubbed. Depth updates keep the last sorted book
        /// in prevL2, and L1 updates keep the last cumulative volume in lastVol. Backfill handling
        /// uses ReqID, Param1, PassedJSON and PassedQueueItem to complete a deferred history
        /// request.
        /// </summary>
        public class SessionSymbolSub
        {
            public L2FullRecord prevL2;
            public string ReqID;
            public string Param1;
            public string Param2;
            public bool First = true;
            public int LastTick = -1;
            public double lastVol = 0.0;
            /// <summary>
            /// For depth subscriptions, true makes every update a full snapshot instead of a diff.
            /// </summary>
            public bool NoStoreOrL2Full = false;
            /// <summary>
            /// Snapshot rows per side; 0 means no limit.
            /// </summary>
            public int MaxL2Rows = 0;
            public JObject PassedJSON = null;
            public CommQueueItem PassedQueueItem = null;

            public SessionSymbolSub(bool _nostore, string _reqID = null, string _param1 = null, string _param2 = null, JObject JSON = null, CommQueueItem QueueItem = null, int MaxRows = 0)
            {
                NoStoreOrL2Full = _nostore;
                ReqID = _reqID;
                Param1 = _param1;
                Param2 = _param2;
                PassedJSON = JSON;
                PassedQueueItem = QueueItem;
                MaxL2Rows = MaxRows;
            }
        }


        /// <summary>
        /// Streamer ID to that streamer's subscriptions. Each inner key is the kind and the symbol
        /// joined by '|', for example "l2|XYZ". Both levels are guarded by locking this outer
        /// dictionary.
        /// </summary>
        private Dictionary<string, Dictionary<string, SessionSymbolSub>> SessSymbolsSubbed = new Dictionary<string, Dictionary<string, SessionSymbolSub>>();


        /// <summary>
        /// Takes no lock itself; every caller in this class calls it inside
        /// lock(SessSymbolsSubbed).
        /// </summary>
        public Dictionary<string, SessionSymbolSub> GetSubbedList(string StreamerID)
        {
            Dictionary<string, SessionSymbolSub> list;
            if (SessSymbolsSubbed.TryGetValue(StreamerID, out list))
                return list;
            else
                return null;
        }

        // sub is l2 or l1 etc
        public bool IsSubbed(string StreamerID, string Sym, string sub)
        {
            // Example: IsSubbed("s1", "XYZ", "l1") looks for the key "l1|XYZ"; a streamer with no
            // list gives false.
            lock (SessSymbolsSubbed)
            {
                Dictionary<string, SessionSymbolSub> list = GetSubbedList(StreamerID);
                if (list != null)
                    return list.ContainsKey(sub + "|" + Sym);
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the bare symbols of one kind for one streamer, or null when the streamer has no
        /// list. Example: keys "l1|A", "l2|B" and "l1|C" with sub "l1" give ["A", "C"]. The copied
        /// key list is walked backwards so RemoveAt does not shift entries that have not been
        /// visited yet.
        /// </summary>
        public List<string> GetSubs(string StreamerID, string sub)
        {
            lock (SessSymbolsSubbed)
            {
                Dictionary<string, SessionSymbolSub> list = GetSubbedList(StreamerID);
                if (list == null)
                    return null;

                List<string> ret = list.Keys.ToList();

                if (ret == null)
                    return ret;

                string s = sub + "|";

                for (int i = ret.Count - 1; i >= 0; i--)
                {
                    string l = ret[i];
                    if (l.StartsWith(s))
                    {
                        // return just the symbol for back compat
                        l = l.Substring(s.Length);
                        ret[i] = l;
                    }
                    else
                        ret.RemoveAt(i);
                }

                return ret;
            }
        }

        /// <summary>
        /// Returns symbol-to-record pairs for keys that start with sub1 or sub2. With StreamerID
        /// "*" every streamer's list is merged; otherwise only that streamer's list is scanned, and
        /// the loop stops after one pass. An unknown streamer, or an empty map, gives an empty
        /// dictionary. Entries are added with Dictionary.Add, so a symbol found twice raises
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, SessionSymbolSub> GetSubsWithSubRecord(string StreamerID, string sub1, string sub2 = null)
        {
            lock (SessSymbolsSubbed)
            {
                Dictionary<string, Dictionary<string, SessionSymbolSub>>.ValueCollection vals = SessSymbolsSubbed.Values;

                Dictionary<string, SessionSymbolSub> list = null;
                if (StreamerID != "*")
                    list = GetSubbedList(StreamerID);

                Dictionary<string, SessionSymbolSub> ret = new Dictionary<string, SessionSymbolSub>();
                foreach (Dictionary<string, SessionSymbolSub> ll2 in vals)
                {
                    Dictionary<string, SessionSymbolSub> d = ll2;

                    // For a single streamer the outer loop only runs the body once, with d
                    // replaced by that streamer's list.
                    if (StreamerID != "*")
                        d = list;

                    // A null list ends the whole search and returns what has been collected so
                    // far.
                    if (d == null)
                        return ret;

                    List<string> retk = d.Keys.ToList();

                    if (retk == null)
                        return ret;

                    string s = sub1 + "|";
                    string s2 = string.IsNullOrEmpty(sub2) ? null : sub2 + "|";

                    for (int i = retk.Count - 1; i >= 0; i--)
                    {
                        string l = retk[i];
                        if (l.StartsWith(s))
                        {
                            ret.Add(l.Substring(s.Length), d[l]);
                        }
                        if (!string.IsNullOrEmpty(s2) && l.StartsWith(s2))
                        {
                            ret.Add(l.Substring(s2.Length), d[l]);
                        }
                    }

                    if (StreamerID != "*")
                    {
                        break;
                    }
                }

                return ret;
            }
        }


        /// <summary>
        /// Creates the streamer's inner dictionary on first use. Returns true when a new record is
        /// stored and false when the key already exists; in that case the existing record and its
        /// state are kept, and the new arguments are ignored.
        /// </summary>
        public bool AddSymSub(string StreamerID, string Sym, string Sub,
            bool NoStoreOrL2Full, string ReqID = null, string Param1 = null,
            string Param2 = null, JObject JSON = null, CommQueueItem QueueItem = null, int MaxRows = 0)
        {
            lock (SessSymbolsSubbed)
            {
                Dictionary<string, SessionSymbolSub> list = GetSubbedList(StreamerID);
                if (list == null)
                {
                    list = new Dictionary<string, SessionSymbolSub>();
                    SessSymbolsSubbed.Add(StreamerID, list);
                }

                string key = Sub + "|" + Sym;

                if (!list.ContainsKey(key))
                {
                    list.Add(key, new SessionSymbolSub(NoStoreOrL2Full,
                        ReqID, Param1, Param2, JSON, QueueItem, MaxRows));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing when the streamer or the key is absent.
        /// </summary>
        public void RemoveSymSub(string StreamerID, string Sym, string Sub)
        {
            lock (SessSymbolsSubbed)
            {
                Dictionary<string, SessionSymbolSub> list = GetSubbedList(StreamerID);
                if (list == null)
                    return;
                string key = Sub + "|" + Sym;
                if (list.ContainsKey(key))
                {
                    list.Remove(key);
                }
            }
        }

        /// <summary>
        /// Removes one kind-and-symbol key from every streamer's list.
        /// </summary>
        public void RemoveAllSymSubs(string Sym, string Sub)
        {
            lock (SessSymbolsSubbed)
            {
                foreach (Dictionary<string, SessionSymbolSub> list in SessSymbolsSubbed.Values)
                {
                    string key = Sub + "|" + Sym;
                    if (list.ContainsKey(key))
                    {
                        list.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Drops every subscription of one streamer at once.
        /// </summary>
        public void RemoveAllSubs(string StreamerID)
        {
            lock (SessSymbolsSubbed)
            {
                SessSymbolsSubbed.Remove(StreamerID);
            }
        }


        /// <summary>
        /// Running call count and total elapsed Stopwatch ticks for Data_DepthChanged, updated
        /// after each call, including calls that failed.
        /// </summary>
        int totnum = 0;
        long totticks = 0;

        /// <summary>
        /// as depth is normalised we compare to last record to see if anything has changed before sending
        /// NOTE only if the symbol we have L2 subbed for is in our slot so only incredibly efficient in conjunction 
        /// with symbol based streamer stuff, well more efficient than sending everything anyway
        /// </summary>
        public void Data_DepthChanged(IMTData dataSource, EventArgs e)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                L2FullRecord l2 = (dataSource as L2FullRecord);
                string sym = l2.Symbol;

                // A new L2FullRecord is built from the source and sorted with SortIt(0) and
                // SortIt(1). The sorted record is the one diffed below and then kept as prevL2.
                l2 = new L2FullRecord(sym, l2);

                l2.SortIt(0);
                l2.SortIt(1);

                SessionSymbolSub symb = null;

                List<string> keys;
                lock (SessSymbolsSubbed)
                {
                    // Streamer keys are copied under the lock, and each list is then looked up
                    // under a fresh lock, so the map can change between streamers; the diff and
                    // the send run outside the lock.
                    keys = SessSymbolsSubbed.Keys.ToList();
                }
                foreach (string k in keys)
                {
                    bool isSnap;
                    int maxrows;


                    lock (SessSymbolsSubbed)
                    {
                        Dictionary<string, SessionSymbolSub> list = SessSymbolsSubbed[k];
                        if (list == null || !list.TryGetValue("l2|" + sym, out symb))
                        {
                            continue;
                        }
                    }

                    // we will process sym and send if anything in l2 depth changes, skipping to bottom of each list

                    isSnap = symb.NoStoreOrL2Full;
                    maxrows = symb.MaxL2Rows;
                    // Without a previous book there is nothing to diff against, so the first
                    // update is always a full snapshot.
                    if (symb.prevL2 == null)
                        isSnap = true;

                    JObject payload = new JObject();
                    payload["sym"] = sym;
                    int changes = 0;
                    if (!isSnap)
                    {
                        payload["type"] = "changes";

                        // Side 0 is bids and side 1 is asks. Both sorted lists are walked together
                        // like a merge: the same price and MMID with a different size gives "m",
                        // an entry found only in the previous book gives "d", and one found only
                        // in the new book gives "a". Whatever is left at the end of either list
                        // becomes all deletes or all adds.
                        for (int i = 0; i < 2; i++)
                        {
                            JArray changesArray = new JArray();

                            L2Element[] prevlist = (i == 0) ? symb.prevL2.GetBidItems() : symb.prevL2.GetAskItems();

                            int itemCountPrev = symb.prevL2._L2Item[i].Count;

                            L2Element[] newlist = (i == 0) ? l2.GetBidItems() : l2.GetAskItems();

                            int itemCountnew = l2._L2Item[i].Count;

                            int prevloc = 0;
                            int newloc = 0;

                            // iterate through both lists, until both are + for changes or new **
                            while (prevloc < itemCountPrev || newloc < itemCountnew)
                            {
                                if (!(prevloc < itemCountPrev))
                                {
                                    changesArray.Add(newlist[newloc].ToJSon("a"));
                                    changes++;
                                    newloc++;
                                }
                                else if (!(newloc < itemCountnew))
                                {
                                    changesArray.Add(prevlist[prevloc].ToJSon("d"));
                                    changes++;
                                    prevloc++;
                                }
                                else
                                {
                                    L2Element pl = prevlist[prevloc];
                                    L2Element nw = newlist[newloc];

                                    // if prev price is in new list or change or if new in prev ...
                                    double prevp = pl.Price;
                                    double newp = nw.Price;

                                    // Ties on price are ordered by MMID, so the string comparison
                                    // decides which list holds the entry the other lacks.
                                    if (prevp == newp)
                                    {
                                        string prevmm = pl.MMID;
                                        string newmm = nw.MMID;

                                        if (prevmm == newmm)
                                        {
                                            // move on both sizes - maybe added but may be a mod
                                            if (pl.Size != nw.Size)
                                            {
                                                changesArray.Add(nw.ToJSon("m"));
                                                changes++;
                                            }
                                            prevloc++; newloc++;
                                        }
                                        else if (prevmm.CompareTo(newmm) == 1 && i == 0 || prevmm.CompareTo(newmm) == -1 && i == 1)
                                        {
                                            // mmid in new so must have been repositioned for greater MMID
                                            changesArray.Add(pl.ToJSon("d"));
                                            changes++;
                                            prevloc++;
                                        }
                                        else
                                        {
                                            changesArray.Add(newlist[newloc].ToJSon("a"));
                                            changes++;
                                            newloc++;
                                        }
                                    }
                                    else if (prevp > newp && i == 0 || prevp < newp && i == 1)
                                    {
                                        changesArray.Add(pl.ToJSon("d"));
                                        changes++;
                                        prevloc++;
                                    }
                                    else
                                    {
                                        changesArray.Add(newlist[newloc].ToJSon("a"));
                                        changes++;
                                        newloc++;
                                    }
                                }
                            }

                            payload[i == 0 ? "bids" : "asks"] = changesArray;
                        }
                    }
                    else
                    {
                        payload["type"] = "snap";

                        // A MaxL2Rows of 0 means every row is sent.
                        if (maxrows == 0)
                            maxrows = 999999;

                        for (int i = 0; i < 2; i++)
                        {
                            JArray changesArray = new JArray();

                            L2Element[] newlist = (i == 0) ? l2.GetBidItems() : l2.GetAskItems();

                            for (int j = 0; j < Math.Min(maxrows, newlist.Length); j++)
                            {
                                changesArray.Add(newlist[j].ToJSon("a"));
                                changes++;
                            }
                            payload[i == 0 ? "bids" : "asks"] = changesArray;
                        }
                    }

                    // The new book is stored even when nothing changed, so the next diff compares
                    // against it; the record is written outside the lock.
                    symb.prevL2 = l2;

                    // An empty diff sends nothing, and so does a snapshot with no rows on either
                    // side, because changes also counts snapshot rows. Messages that go out are
                    // marked overflowable.
                    if (changes > 0)
                        APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                           "L2Update", "OK", HttpStatusCode.OK, payload), true));

                }
            }
            catch (Exception ex)
            {
                // Any failure stops processing of the remaining streamers for this update and is
                // reported as a critical error shown to the user.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                    MTErrorObj.Actions.ShowToUser, null, null, ex,
                    "API_WS");
                MTError.AddError(err);
            }

            sw.Stop();
            totticks += sw.Elapsed.Ticks;
            totnum++;
        }


        /// <summary>
        /// Handles the start and end of a backfill for a symbol. It takes the record from the first
        /// streamer holding a matching subscription: intra, else tick, for intraday or tick
        /// backfills, and hist for end-of-day ones. On the end event it removes those kinds for the
        /// symbol from every streamer, sends "backfill" finished with the record's request ID and
        /// Param1 as the type, and reruns the stored history request through
        /// MainServer.ProcessGetHistory. A start event queues nothing.
        /// </summary>
        public void BackfillStartedEnded(object sender, BackfillActiveEventArgs e)
        {
            try
            {
                string Sym = e.Symbol;

                SessionSymbolSub subIntra = null;
                SessionSymbolSub subTick = null;
                SessionSymbolSub symb = null;

                StreamerSymbolSubType st = e.SubType;

                List<string> keys;
                lock (SessSymbolsSubbed)
                {
                    keys = SessSymbolsSubbed.Keys.ToList();
                }

                // Sub types other than the three handled in the switch leave symb null for every
                // streamer, so the handler returns.
                lock (SessSymbolsSubbed)
                {
                    foreach (string k in keys)
                    {
                        Dictionary<string, SessionSymbolSub> bfs = SessSymbolsSubbed[k];

                        if (bfs == null)
                            continue;

                        switch (st)
                        {
                            case StreamerSymbolSubType.IntraOrTickData:
                            case StreamerSymbolSubType.TickData:

                                // The tick key is only tried when no intra subscription exists.
                                // A streamer without either key is skipped and the later
                                // streamers are still searched.
                                if (!bfs.TryGetValue("intra|" + Sym, out subIntra) && !bfs.TryGetValue("tick|" + Sym, out subTick))
                                    continue;

                                // A failed TryGetValue sets its out variable to null, so subIntra
                                // is non-null exactly when the intra lookup has just succeeded.
                                if (subIntra != null)
                                    symb = subIntra;
                                else
                                    symb = subTick;
                                break;

                            case StreamerSymbolSubType.Hist_EOD_Data:
                                if (!bfs.TryGetValue("hist|" + Sym, out symb))
                                    continue;
                                break;
                        }

                        // The first streamer with a match ends the search; records on later
                        // streamers do not feed the reply.
                        if (symb != null)
                            break;
                    }
                }

                if (symb == null)
                    return;

                // Removal happens before the reply and the replay, which makes these subscriptions
                // one-shot: a later backfill of the same symbol finds no record.
                if (!e.Started)
                {
                    foreach (string k in keys)
                    {
                        switch (st)
                        {
                            case StreamerSymbolSubType.IntraOrTickData:
                            case StreamerSymbolSubType.TickData:
                                RemoveSymSub(k, Sym, "intra");
                                RemoveSymSub(k, Sym, "tick");
                                break;
                            case StreamerSymbolSubType.Hist_EOD_Data:
                                RemoveSymSub(k, Sym, "hist");
                                break;
                        }
                    }
                }

                JObject payload = new JObject();
                payload["action"] = e.Started ? "started" : "finished";
                payload["type"] = symb.Param1;
                payload["sym"] = Sym;

                if (!e.Started)
                    APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat,
                        "backfill", "OK", HttpStatusCode.OK, payload, symb.ReqID)));

                string cmd = JSONUtil.GetJPropertyString(symb.PassedJSON, "cmd");
                // end of backfill so do original request
                if (!e.Started && symb.PassedJSON != null)
                {
                    // The stored request JSON is copied before sym is set, so the kept record's
                    // JObject is not modified.
                    JObject JSON = new JObject(symb.PassedJSON);

                    JSON["sym"] = Sym;

                    // The last argument is true when the command name contains "ticks", ignoring
                    // case.
                    MainServer.ProcessGetHistory(cmd, symb.ReqID, symb.PassedQueueItem, JSON, cmd.ToLower().Contains("ticks"));
                }
            }
            catch (Exception ex)
            {
                // Errors are recorded only when MTLogging.Level(10) returns true; otherwise they
                // are dropped.
                if (MTLogging.Level(10))
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
                         "L1Changed API server", null, ex);
            }
        }

        /// <summary>
        /// Sends "alertUpdate" for added, changed or removed alerts while SubbedToAlerts is set.
        /// Added and changed alerts are looked up in MTSettings.Alerts.Items, serialized with the
        /// full settings and sent without NodeID, while a removal carries only the ID and the
        /// action. If the lookup or serialization throws, the message goes out with status "fail",
        /// HTTP 417 and no alert body.
        /// </summary>
        public void Alerts_Changed(object sender, ValueChangedEventArgs<string> e)
        {
            string alertid = e.ChangedValue;
            ValueChangeType changeType = e.ChangeType;

            if (!SubbedToAlerts)
                return;

            JObject payload = new JObject();
            JArray eclArray = new JArray();
            payload["alertID"] = alertid;
            // A change type outside these three leaves action unset, but the message is still
            // sent.
            switch (changeType)
            {
                case ValueChangeType.Added: payload["action"] = "added"; break;
                case ValueChangeType.Removed: payload["action"] = "removed"; break;
                case ValueChangeType.Changed: payload["action"] = "changed"; break;
            }

            if (changeType != ValueChangeType.Removed)
            {
                try
                {
                    MTAlertBase alert = MTSettings.Alerts.Items[alertid];
                    object json = JsonConvert.SerializeObject(alert, jsonSerializerSettings);

                    JObject jobj = JSONUtil.JObjectParse(json.ToString());

                    jobj.Remove("NodeID");

                    payload["alert"] = jobj;

                }
                catch (Exception)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "alertUpdate",
                        "fail", HttpStatusCode.ExpectationFailed, payload)));
                    return;
                }

                APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "alertUpdate",
                    "OK", HttpStatusCode.OK, payload)));
            }
            else
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "alertUpdate",
                    "OK", HttpStatusCode.OK, payload)));
            }


        }




        /// <summary>
        /// Ignores item ID 0 and sessions not subscribed to news. Otherwise it fetches the item
        /// from the SNews sender and sends its title, timestamps, source and URL, plus "syms" only
        /// when the symbol list is non-empty.
        /// </summary>
        public void NewNews(object sender, NewsChangedEventArgs e)
        {
            if (e.NewsItemID == 0)
                return;

            if (!SubbedToNews)
                return;

            SNews news = sender as SNews;
            NewsItem nitem = news.GetNewsItem(e.NewsItemID);


            JObject payload = new JObject();

            List<string> lSyms = nitem.SymbolsList;
            if (lSyms != null && lSyms.Count > 0)
            {
                payload["syms"] = new JArray(lSyms);
            }
            payload["title"] = nitem.Title;
            payload["timeStamp"] = nitem.TimeStamp;
            payload["received"] = nitem.Fetched;
            payload["source"] = nitem.Source;
            payload["URL"] = nitem.URL;


            APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "newsUpdate",
                 "OK", HttpStatusCode.OK, payload)));
        }

        /// <summary>
        /// Sends one "L1Update" for the first streamer whose list holds an "l1|" key for the
        /// symbol. Size is the trade size on the first update, and afterwards the growth in
        /// cumulative volume since the previous update. Example: a first call with LastVol 100 and
        /// Volume 5000 sends size 100, and a next call with Volume 5300 sends 300. Updates with no
        /// timestamp or a zero last price are not queued, but lastVol is still advanced.
        /// </summary>
        public void L1DataChanged(IMTData dataSource, EventArgs e)
        {
            try
            {
                SymbolData d = (dataSource as SymbolData);
                if (d == null)
                    return;

                string Sym = d.Symbol;

                SessionSymbolSub symb;

                List<string> keys;
                lock (SessSymbolsSubbed)
                {
                    keys = SessSymbolsSubbed.Keys.ToList();
                }

                foreach (string k in keys)
                {
                    lock (SessSymbolsSubbed)
                    {
                        Dictionary<string, SessionSymbolSub> bfs = SessSymbolsSubbed[k];

                        if (bfs == null)
                            continue;

                        if (!bfs.TryGetValue("l1|" + Sym, out symb))
                        {
                            // not subbed via this key so try next client..
                            continue;
                        }
                    }

                    JObject payload = new JObject();
                    payload["sym"] = Sym;
                    payload["timeStamp"] = d.TimeStamp;
                    payload["price"] = d.Last;

                    // lastVol 0 also stands for "no previous update", so while a symbol's volume
                    // stays zero each update reports LastVol.
                    if (symb.lastVol == 0)
                        payload["size"] = d.LastVol;
                    else
                        payload["size"] = d.Volume - symb.lastVol;

                    symb.lastVol = d.Volume;

                    payload["volume"] = d.Volume;

                    payload["bid"] = d.Bid;
                    payload["ask"] = d.Ask;

                    if (d.TimeStamp.Ticks != 0 && d.Last != 0)
                        APICommQueue.OutMessage.Add(new CommQueueItem(XMLFormat, SessionID, APIServer.JSONResponse(XMLFormat, "L1Update",
                            "OK", HttpStatusCode.OK, payload), true)); // overflowable

                    // The loop stops after the first matching streamer, whether or not a message
                    // was queued, so later streamers with the same subscription get nothing for
                    // this update.
                    break;
                }

            }
            catch (Exception ex)
            {
                // As in the backfill handler, errors are recorded only when MTLogging.Level(10)
                // returns true.
                if (MTLogging.Level(10))
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
                         "L1Changed API server", null, ex);
            }
        }
        #endregion

    }
}
