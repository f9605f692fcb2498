/*
 * Handles the trade requests of the API: reading transactions and positions, sending new or
 * modified orders, sending hotkey-style commands, cancelling orders and starting trading accounts.
 * Most handlers follow the same path. They resolve the caller's session with GetServerSession,
 * check parameters, look up the account's streamer through MTTradeManager, and then test the
 * session's TradingStreamers under a lock on the session object. Replies are queued on
 * APICommQueue.OutMessage as CommQueueItem objects built by JSONResponse, and cached data goes out
 * through session callbacks such as TransactionsChanged. An account must first go through
 * ProcessStartTradingAccount, which adds it to TradingStreamers; until then the transaction,
 * position, order and cancel handlers answer Unauthorized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase;

namespace PRIRONOR.APIServer
{
    using Streamer = PRIRONOR.Streamer.Streamer;

    public partial class APIServer : APIBaseServer
    {
        /// <summary>
        /// Answers a transactions request for one started account. With forceRefresh set, it asks
        /// the streamer to fetch transactions again and only acknowledges. Otherwise it pushes the
        /// cached transactions through the session's TransactionsChanged, passing the mode
        /// "changes" when changesOnly is true and "all" when it is false.
        /// </summary>
        private void ProcessGetTransactions(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            APIServerSession serverSession = null;
            // When no session is found, nothing is queued for the client. GetServerSession has
            // already logged or traced the reason.
            if (GetServerSession("ProcessGetTransactions", item.SessionID, JSON, out serverSession) == false)
                return;
            string Errors;

            // HasParameters returns null when every named parameter is present; any other value is
            // the error text sent back with status 400.
            if ((Errors = HasParameters("accountKey", JSON)) != null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, Errors, reqID, null, null), false));
                return;
            };

            string accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey");
            bool changesOnly = JSONUtil.GetJPropertyBoolean(JSON, "changesOnly", false);
            // A null streamer means the trade manager does not know the key. This is checked
            // before the session lock, so an unknown key gets 404 whether or not the account was
            // started.
            Streamer streamer = (Streamer)MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (streamer == null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID, null, null), false));
                return;
            }
            // Locking the session object keeps this TradingStreamers lookup and the queued reply
            // in step with other handlers that lock the same session, such as
            // ProcessStartTradingAccount when it adds the key.
            lock (serverSession) {
                if (serverSession.TradingStreamers.ContainsKey(accountKey)) {
                    if (JSONUtil.GetJPropertyBoolean(JSON, "forceRefresh", false)) {
                        streamer.TradeReqTransactions(MTTradeManager.GetAccountIDFromKey(accountKey), true);
                        // Example: forceRefresh true with changesOnly true gives "Requesting
                        // transactions from account K the changesOnly setting is ignored because
                        // of the forceRefresh". With changesOnly false, the suffix is empty.
                        string tmp = changesOnly == false ? "" : " the changesOnly setting is ignored because of the forceRefresh";
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                            "OK", HttpStatusCode.OK, "Requesting transactions from account " + accountKey + tmp,
                            reqID, null, null), false));
                    } else {
                        MTTradeTransactions trans = MTTradeManager.Current.GetTransactions(accountKey);
                        // When the manager has no cached transactions for the key, no reply at all
                        // is queued for this request.
                        if (trans != null)
                            serverSession.TransactionsChanged(trans, new APIServerSession.EventArgsWithReqID(reqID, changesOnly == true ? "changes" : "all"));
                    }
                    // Leaving here skips the Unauthorized reply below. That reply is reached only
                    // when the key is not in this session's TradingStreamers.
                    return;
                }
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started",
                reqID, null, null), false));
        }
        /// <summary>
        /// Same flow as ProcessGetTransactions but for positions. There is no changesOnly option,
        /// and the cached positions go out through PositionsChanged with a null mode.
        /// </summary>
        private void ProcessGetPositions(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            APIServerSession serverSession = null;
            if (GetServerSession("ProcessGetPositions", item.SessionID, JSON, out serverSession) == false)
                return;
            string Errors;

            if ((Errors = HasParameters("accountKey", JSON)) != null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, Errors, reqID, null, null), false));
                return;
            };

            string accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey");
            Streamer streamer = (Streamer)MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if(streamer == null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID, null, null), false));
                return;
            }
            lock (serverSession) {
                if (serverSession.TradingStreamers.ContainsKey(accountKey)) {
                    if (JSONUtil.GetJPropertyBoolean(JSON, "forceRefresh", false)) {
                        streamer.TradeReqPositions(MTTradeManager.GetAccountIDFromKey(accountKey), true);
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                            "OK", HttpStatusCode.OK, "Requesting positions from account " + accountKey,
                            reqID, null, null), false));
                    } else {
                        MTTradePositions pos = MTTradeManager.Current.GetPositions(accountKey);
                        // When no cached positions exist, the request gets no reply.
                        if (pos != null)
                            serverSession.PositionsChanged(pos, new APIServerSession.EventArgsWithReqID(reqID, null));
                    }
                    return;
                }
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started",
                reqID, null, null), false));
        }
        /// <summary>
        /// Sends a new order (IsNew true) or a modification of an existing one (IsNew false). The
        /// order JSON is stamped with the account ID taken from the key and deserialized into an
        /// Order. Its first leg is then filled from a matching cached transaction wherever the
        /// request left a field out. Only after all of this is it handed to the streamer and
        /// acknowledged.
        /// </summary>
        private void ProcessSendTrade(string cmd, string reqID, CommQueueItem item, JObject JSON, bool IsNew)
        {
            APIServerSession serverSession = null;
            if (GetServerSession("ProcessSendTrade", item.SessionID, JSON, out serverSession) == false)
                return;
            string Errors;

            if ((Errors = HasParameters("accountKey", JSON)) != null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, Errors, reqID, null, null), false));
                return;
            };

            string accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey");
            Streamer streamer = (Streamer)MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (streamer == null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID, null, null), false));
                return;
            }
            string accountID = MTTradeManager.GetAccountIDFromKey(accountKey);
            try {
                // This assignment throws when "order" is missing or is not a container, and the
                // catch turns that into "invalid order format". It runs before the started-account
                // check, so a malformed order on an unstarted account gets 400 rather than 401.
                JSON["order"]["targetAccountID"] = accountID;
            } catch (Exception) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, "invalid order format", reqID, null, null), false));
                return;
            }
            Order order;
            lock (serverSession) {
                if (!serverSession.TradingStreamers.ContainsKey(accountKey)) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started",
                        reqID, null, null), false));
                    return;
                }
                // The "as" cast yields null for any token that is not a JSON object, which ends in
                // the "Have to specify order" reply.
                JObject jorder = JSON["order"] as JObject;
                if (jorder == null) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "Have to specify order", reqID, null, null), false));
                    return;
                }
                // An empty OrderID is accepted only for new orders. A modify request without one
                // is rejected here.
                string sOrderID = JSONUtil.GetJPropertyString(jorder, "OrderID", "");
                if (string.IsNullOrEmpty(sOrderID) && !IsNew) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "Have to specify OrderID to modify", reqID, null, null), false));
                    return;
                }

                // Legs must be a non-empty array, because the merge below reads its first element.
                JArray jarr = jorder["Legs"] as JArray;
                if (jarr == null || jarr.Count == 0) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "order must have Legs, at least one", reqID, null, null), false));
                    return;
                }

                if (string.IsNullOrEmpty(sOrderID) && !IsNew) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "Have to specify OrderID to modify", reqID, null, null), false));
                    return;
                }
                try {
                    // Deserialization works from the text of the order object. A
                    // JsonSerializationException is reported with the offending value and path;
                    // any other exception is reported as an invalid format.
                    order = (Order)JsonConvert.DeserializeObject(jorder.ToString(), typeof(Order));
                    // The null-conditional operator makes items null when the account has no
                    // transaction cache, in which case no merge happens. ToList gives a separate
                    // list to iterate.
                    List<MTTradeTransaction> items = MTTradeManager.Current.GetTransactions(accountKey)?.Items.ToList();
                    if (items != null) {
                        foreach (MTTradeTransaction item2 in items) {
                            // Only the first transaction whose OrderID equals the requested one is
                            // used, and the loop stops after it.
                            if (item2.OrderID == sOrderID) {
                                // Symbol and Action always come from the existing transaction and
                                // override whatever the request carried. The fields below are
                                // copied only when the request's first leg lacks that key.
                                order.SetSymbol(item2.Symbol);
                                TradeLeg leg1 = order.GetLeg(0);
                                // If the first Legs element is not an object, jleg is null and
                                // ContainsKey throws. The general catch below then reports the
                                // invalid format.
                                JObject jleg = jarr.First as JObject;
                                leg1.Symbol = item2.Symbol;
                                leg1.Action = item2.Action;
                                // Example: a modify request whose leg holds only "LimitPrice":
                                // 10.5 keeps that price. Quantity becomes the transaction's
                                // RemainingQTY, and OrderType, StopPrice, TIF and the other fields
                                // come from the transaction.
                                if (!jleg.ContainsKey("Quantity")) leg1.Quantity = Convert.ToDecimal(item2.RemainingQTY);
                                if (!jleg.ContainsKey("OrderType")) leg1.OrderType = item2.OrderType;
                                if (!jleg.ContainsKey("LimitPrice")) leg1.LimitPrice = Convert.ToDecimal(item2.LimitPrice);
                                if (!jleg.ContainsKey("LimitPriceType")) leg1.LimitPriceType = item2.LimitPriceType;
                                if (!jleg.ContainsKey("StopPrice")) leg1.StopPrice = Convert.ToDecimal(item2.StopPrice);
                                if (!jleg.ContainsKey("StopPriceType")) leg1.StopPriceType = item2.StopBasis;
                                if (!jleg.ContainsKey("Routing")) leg1.Routing = item2.Routing;
                                if (!jleg.ContainsKey("DisplaySize")) leg1.DisplaySize = Convert.ToDecimal(item2.DisplaySize);
								if (!jleg.ContainsKey("TIF")) leg1.TIF = item2.TIF;
								if (!jleg.ContainsKey("TIFDate")) leg1.TIFDate = item2.TIFDT;
								if (!jleg.ContainsKey("SpInstructions")) leg1.SpInstructions = item2.SpInstructions;
                                break;
                            }
                        }
                    }
                } catch (JsonSerializationException JSEx) {
                    // The exception message is cut with SubstringAfter and SubstringBefore on a
                    // double quote. The piece left over, together with JSEx.Path, forms the 400
                    // message.
                    string value = JSEx.Message.SubstringAfter("\"").SubstringBefore("\"");
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "order invalid value \"" + value + "\" in " + JSEx.Path, reqID, null, null),
                        false));
                    return;
                } catch (Exception Ex) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "order invalid format " + Ex.Message, reqID, null, null), false));
                    return;
                }
                // CommandType and APIReqID are set after deserialization, so they replace any
                // values the request JSON supplied.
                order.CommandType = IsNew ? TradeCommandType.New : TradeCommandType.Modify;
                order.APIReqID = reqID;
            }

            // The send happens after the lock is released, so the session is not held during the
            // streamer call. The "order sent" reply only means the order was handed to the
            // streamer.
            streamer.TradeSendCommand(order);
            lock (serverSession) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "ok", HttpStatusCode.OK, (IsNew ? "new" : "modify") + " order sent", reqID, null, null), false));
            }
        }

        /// <summary>
        /// Validates a hotkey command document and prepares it in place. It returns null on success
        /// or an error text on failure. "Command" may be a single object or an array of objects;
        /// any other token type leaves the list empty and returns null. Each command gets PassID as
        /// its reqID and loses any "Disabled" key. The method stops at the first bad command, so
        /// commands checked before it may already have been changed.
        /// </summary>
        private string CheckKeyJSON(JObject JSON, string PassID)
        {
            if (!JSON.ContainsKey("Command"))
                return "no Command parameter";
            else {
                string strPassID = PassID;
                List<JObject> Commands = new List<JObject>();
                // An array item that is not an object rejects the whole document before any
                // command is modified.
                if (JSON["Command"] is JArray) {
                    JArray commandArray = (JArray)JSON["Command"];
                    foreach (JToken jtCommad in commandArray) {
                        if (jtCommad is JObject)
                            Commands.Add(jtCommad as JObject);
                        else
                            return "Invalid Command sub-item";
                    }
                } else if (JSON["Command"] is JObject)
                    Commands.Add(JSON["Command"] as JObject);
                foreach (JObject command in Commands) {
                    // The reqID is written only when PassID is non-empty. It goes on the command
                    // itself and, below, on its Order or Cancel object.
                    if (!string.IsNullOrEmpty(strPassID))
                        command["reqID"] = strPassID;
                    if (command.ContainsKey("Disabled"))
                        command.Remove("Disabled");
                    // A command must hold an Order object or a Cancel object. Order takes
                    // precedence when both are present.
                    if (command.ContainsKey("Order") && command["Order"] is JObject) {
                        JObject Order = command["Order"] as JObject;
                        if (!string.IsNullOrEmpty(strPassID))
                            Order["reqID"] = strPassID;
                        // Account and Symbol must exist and must not be objects. The literal
                        // values "Default" for Account and "Symbol" for Symbol are rejected by the
                        // checks that follow.
                        if (!Order.ContainsKey("Account") || Order["Account"] is JObject)
                            return "Order must have Account";
                        if (!Order.ContainsKey("Symbol") || Order["Symbol"] is JObject)
                            return "Order must have Symbol";
                        if (JSONUtil.GetJPropertyString(Order, "Account") == "Default")
                            return "Order must have non-Default Account";
                        if (JSONUtil.GetJPropertyString(Order, "Symbol") == "Symbol")
                            return "Order must have non-Default Symbol";
                    } else if (command.ContainsKey("Cancel") && command["Cancel"] is JObject) {
                        JObject Cancel = command["Cancel"] as JObject;
                        if (!string.IsNullOrEmpty(strPassID))
                            Cancel["reqID"] = strPassID;
                        if (!Cancel.ContainsKey("Account") || Cancel["Account"] is JObject)
                            return "Cancel must have Account";
                        if (!Cancel.ContainsKey("Symbol") || Cancel["Symbol"] is JObject)
                            return "Cancel must have Symbol";
                        if (JSONUtil.GetJPropertyString(Cancel, "Account") == "Default")
                            return "Cancel must have non-Default Account";
                        if (JSONUtil.GetJPropertyString(Cancel, "Symbol") == "Symbol")
                            return "Cancel must have non-Default Symbol";
                    } else
                        return "Command has to contain Order or Cancel";
                }
                return null;
            }
        }

        /// <summary>
        /// Submits a hotkey-style command document taken from the "hotkeyJSON" object. The top
        /// level gets the request's reqID, and each command is checked and stamped by CheckKeyJSON.
        /// The document is then passed as text to the hotkey window's JSONPaste. Unlike the other
        /// trade handlers, this one does not look at accountKey or TradingStreamers; the accounts
        /// named in the document are what count.
        /// </summary>
        private void ProcessSendTradeFromHotkey(string cmd, string reqID, CommQueueItem item, JObject JSON, bool IsNew)
        {
            APIServerSession serverSession = null;
            if (GetServerSession("ProcessSendTradeFromHotkey", item.SessionID, JSON, out serverSession) == false)
                return;
            JObject hotkeyJSON = JSON["hotkeyJSON"] as JObject;
            if (hotkeyJSON == null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, "Required parameter: hotKeyJSON", reqID, null, null), false));
                return;
            }
            if (!string.IsNullOrEmpty(reqID))
                hotkeyJSON["reqID"] = reqID;
            // PassID joins the session ID and reqID with "//". Example: session "s1" and reqID "7"
            // stamp "s1//7" on each command. An empty reqID still gives the non-empty "s1//", so
            // commands are always stamped.
            string Result = CheckKeyJSON(hotkeyJSON, item.SessionID + "//" + reqID);
            if (!string.IsNullOrEmpty(Result)) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, "Invalid hotKeyJSON: " + Result, reqID, null, null), false));
                return;
            }

            lock (serverSession) {
                // A missing hotkey window is reported with status 400 rather than a server error.
                // The paste itself runs outside the lock.
                if (MTSettings.HotkeyWin == null) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.BadRequest, "Internal error: hotkeywin has not been started", reqID, null, null), false));
                    return;
                }
            }
            MTSettings.HotkeyWin.JSONPaste(hotkeyJSON.ToString(), false, false, null);
            lock (serverSession) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "ok", HttpStatusCode.OK, "Attempting to submit new 'hotkey' command", reqID, null, null), false));
            }
        }
        /// <summary>
        /// Cancels one or more orders on a started account. orderID is read into a list through
        /// GetJArrayOrCSV. A single CancelOrder carries every ID together with the account ID
        /// derived from the key, and it is sent to the streamer only after the started check
        /// passes.
        /// </summary>
        private void ProcessCancelTrade(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            APIServerSession serverSession = null;
            if (GetServerSession("ProcessCancelTrade", item.SessionID, JSON, out serverSession) == false)
                return;
            string Errors;

            // Both names are passed to HasParameters in one comma-separated string, so a missing
            // accountKey or a missing orderID gives 400.
            if ((Errors = HasParameters("accountKey, orderID", JSON)) != null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, Errors, reqID, null, null), false));
                return;
            };

            List<string> OrderIDS = JSONUtil.GetJArrayOrCSV(JSON, "orderID");
            string accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey");
            Streamer streamer = (Streamer)MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (streamer == null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID, null, null), false));
                return;
            }
            // The cancel object is built before the started check. When the account has not been
            // started, it is simply discarded.
            CancelOrder order = new CancelOrder();
            order.CancelOrderIDList.AddRange(OrderIDS);
            order.TargetAccountID = MTTradeManager.GetAccountIDFromKey(accountKey);
            lock (serverSession) {
                if (!serverSession.TradingStreamers.ContainsKey(accountKey)) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started",
                        reqID, null, null), false));
                    return;
                }
            }
            order.APIReqID = reqID;
            streamer.TradeSendCommand(order);
            lock (serverSession) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "ok", HttpStatusCode.OK, "cancel sent", reqID, null, null), false));
            }
        }
        /// <summary>
        /// Looks up the main session for SessionID and returns true only when a non-null session
        /// was found. An exception from the lookup is recorded as a high-severity error shown to
        /// the user, including the request JSON or "-" when the JSON is null. A missing session is
        /// only written to the trace. Callers return without queuing a reply in both cases.
        /// </summary>
        private bool GetServerSession(string From, string SessionID, JObject JSON, out APIServerSession session)
        {
            session = null;
            try {
                session = APISessions.GetMainServerSession(SessionID);
            } catch (Exception Ex) {
                string JSON3 = JSON == null ? "-" : JSON.ToString();
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser,
                     "Exception " + Ex.Message + " in " + From + ". JSON: " + JSON3, null, Ex));
                return false;
            }
            if (session == null) {
                Trace.WriteLine("GetServerSession FAILED 2 (MISSING SESSION " + SessionID + ")", LOG_CATEGORY);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Registers an account with the session, or, with OnlyGetSettings, returns the settings of
        /// an account already registered. For an account that is already active, it resends the
        /// current status, state, transactions, balances and positions instead of starting it
        /// again. For a new account, it adds the streamer, subscribes the session's handlers and
        /// starts trading. On failure it undoes the registration; on success it subscribes to later
        /// changes.
        /// </summary>
        private void ProcessStartTradingAccount(string cmd, string reqID, CommQueueItem item, JObject JSON,
            bool OnlyGetSettings = false)
        {
            APIServerSession serverSession = null;
            if (GetServerSession("ProcessStartTradingAccount", item.SessionID, JSON, out serverSession) == false)
                return;
            string Errors;

            if ((Errors = HasParameters("accountKey", JSON)) != null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.BadRequest, Errors, reqID, null, null), false));
                return;
            };

            string accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey");
            Streamer streamer = (Streamer)MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (streamer == null) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID, null, null), false));
                return;
            }
            // The permission check comes before any change to the session, so a refused account
            // leaves TradingStreamers untouched.
            if (!streamer.IsAPIPermitted(StreamerSymbolSubType.MTTradingEnabled)) {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                    "fail", HttpStatusCode.Forbidden, "Trading via API is not permitted for " + streamer.StreamerIDDisplay,
                    reqID, null, null), false));
                return;
            }
            lock (serverSession) {
                if (serverSession.TradingStreamers.ContainsKey(accountKey)) {
                    // With OnlyGetSettings, an active account returns its settings through the
                    // session, and nothing else is replayed.
                    if (OnlyGetSettings) {
                        serverSession.ReturnTradingAccountSettings(accountKey);
                        return;
                    }
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "OK", HttpStatusCode.OK, "Trading account " + accountKey + " already active", reqID, null, null), false));
                    // Passing the current status as both old and new value replays it to this
                    // client. The same applies to the state on the next line.
                    serverSession.StreamerStatusChanged(streamer, new Streamer.StatusChangedEventArgs(streamer.Status, streamer.Status, true));
                    serverSession.StreamerStateChanged(streamer, new Streamer.StateChangedEventArgs(streamer.State, streamer.State, true));
                    MTTradeTransactions Transactions = MTTradeManager.Current.GetTransactions(accountKey);
                    if (Transactions != null)
                        serverSession.TransactionsChanged(Transactions, new EventArgs());
                    MTTradeBalances Balances = MTTradeManager.Current.GetBalances(accountKey);
                    // Balances are sent only when at least one item exists. Transactions and
                    // positions are sent whenever the collection is non-null, even when empty.
                    if (Balances != null && Balances.Items.Count > 0)
                        serverSession.BalancesChanged(Balances, new EventArgs());
                    MTTradePositions Positions = MTTradeManager.Current.GetPositions(accountKey);
                    if (Positions != null)
                        serverSession.PositionsChanged(Positions, new APIServerSession.EventArgsWithReqID(reqID, null));
                    return;
                } else if (OnlyGetSettings) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started",
                        reqID, null, null), false));
                    return;
                }
                // The session's transaction hashes for this key are cleared before the account is
                // registered again.
                serverSession.ClearTransactionHashes(accountKey);
                serverSession.TradingStreamers.Add(accountKey, streamer);
                // The handlers are attached before TradeAccountStart, so state and status changes
                // during start-up already reach this session. They are detached again when the
                // start fails.
                streamer.StateChanged += serverSession.StreamerStateChanged;
                streamer.StatusChanged += serverSession.StreamerStatusChanged;
                // A failed start is still answered with status OK, and the message text says the
                // account failed to start. The key is then removed, so a later request can try
                // again.
                if (MTTradeManager.Current.TradeAccountStart(accountKey) == false) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "OK", HttpStatusCode.OK, "Trading account " + accountKey + " failed to start", reqID, null, null), false));
                    streamer.StateChanged -= serverSession.StreamerStateChanged;
                    streamer.StatusChanged -= serverSession.StreamerStatusChanged;
                    serverSession.TradingStreamers.Remove(accountKey);
                    return;
                }
                // When TradeAccountCount returns 1, only "starting" is reported. For any other
                // count, the account is reported as started and its current data is replayed at
                // once, as in the already-active branch.
                if (MTTradeManager.Current.TradeAccountCount(accountKey) == 1) {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "OK", HttpStatusCode.OK, "Trading account " + accountKey + " starting", reqID, null, null), false));
                } else {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd,
                        "OK", HttpStatusCode.OK, "Trading account " + accountKey + " has started", reqID, null, null), false));
                    serverSession.StreamerStatusChanged(streamer, new Streamer.StatusChangedEventArgs(streamer.Status, streamer.Status, true));
                    serverSession.StreamerStateChanged(streamer, new Streamer.StateChangedEventArgs(streamer.State, streamer.State, true));
                    MTTradeTransactions Transactions = MTTradeManager.Current.GetTransactions(accountKey);
                    if (Transactions != null)
                        serverSession.TransactionsChanged(Transactions, new EventArgs());
                    MTTradeBalances Balances = MTTradeManager.Current.GetBalances(accountKey);
                    if (Balances != null && Balances.Items.Count > 0)
                        serverSession.BalancesChanged(Balances, new EventArgs());
                    MTTradePositions Positions = MTTradeManager.Current.GetPositions(accountKey);
                    if (Positions != null)
                        serverSession.PositionsChanged(Positions, new APIServerSession.EventArgsWithReqID(reqID, null));
                }
                // The collections are fetched again after the start. A handler is attached only to
                // a collection that exists at this point; a null collection gets none here.
                MTTradeTransactions transactions = MTTradeManager.Current.GetTransactions(accountKey);
                if (transactions != null)
                    transactions.ItemsChanged += serverSession.TransactionsChanged;
                MTTradeBalances Balances2 = MTTradeManager.Current.GetBalances(accountKey);
                if (Balances2 != null)
                    Balances2.ItemsChanged += serverSession.BalancesChanged;
                MTTradePositions Positions2 = MTTradeManager.Current.GetPositions(accountKey);
                if (Positions2 != null)
                    Positions2.ItemsChangedDetailed += serverSession.PositionsChanged;
                // The count includes the key added above. A count of 1 means this is the session's
                // first account, so CommandCompleted is attached once rather than again for every
                // further account.
                if (serverSession.TradingStreamers.Count == 1)
                    MTTradeManager.Current.CommandCompleted += serverSession.Current_CommandCompleted;
            }
        }
    }
}
