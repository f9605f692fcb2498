/*
 * Routes each API command by its lower-cased name to a Process handler, and handles the subscribe
 * commands for quotes, depth, news and alerts. Handlers do not send replies directly: each reply
 * or push is a CommQueueItem built by JSONResponse and added to APICommQueue.OutMessage. Quote and
 * depth subscriptions need a streamer that the session has already started. They use the session's
 * ActiveStreamers list and its StreamerSubscribeID list at the same index. Session state is read
 * and changed under a lock on the session object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using SuperSocket.SocketBase;

namespace PRIRONOR.APIServer
{
    public partial class APIServer : APIBaseServer
    {
        /// <summary>Listen through WebSocketSharp's own server, with SharpCalls sessions, instead of SuperWebSocket's.</summary>
        public static bool UseNewServer = false;

        public APIServer()
        {
            // The most recently constructed instance becomes CurrentServer, replacing any earlier
            // one.
            CurrentServer = this;
        }

        /// <summary>
        /// Reads the static flag, so every instance makes the same choice.
        /// </summary>
        protected override bool UseSharpServer => UseNewServer;

        protected override void AddSharpService(WebSocketSharp.Server.WebSocketServer server)
        {
            // SharpCalls is registered at the root path, so clients of the new server connect at
            // "/".
            server.AddWebSocketService<SharpCalls>("/");
        }

        /// <summary>
        /// A session of any other type gives null from the as cast, and then the message is not
        /// sent.
        /// </summary>
        protected override void SendSharp(WebSocketSharp.Server.WebSocketBehavior session, string message)
        {
            (session as SharpCalls)?.SendStr(message);
        }

        /// <summary>
        /// Sends info (a window's, or a scan's as "ScanNotify") to every signed-in session, as a
        /// push named cmd ("windowInfo" when none is given).
        /// </summary>
        public void SendInfoToAPI(JObject info, string cmd = null, string reqID = null)
        {
            // Each session gets its own queue item, formatted by that session's XMLFormat, and the
            // same info goes to all of them.
            foreach (APIServerSession session in APISessions.GetAllSessions())
            {
                // Sessions that are not yet connected are skipped, so they miss this push.
                if (!session.WasConnected) continue;
                APICommQueue.OutMessage.Add(new CommQueueItem(session.XMLFormat, session.SessionID,
                    JSONResponse(session.XMLFormat, cmd ?? "windowInfo", "OK", HttpStatusCode.OK, info, reqID), false));
            }
        }

        /// <summary>Drops the stored results of a scan that stopped.</summary>
        public static void RemoveAllScanResultsForScanID(string scanID)
        {
            // The lock keeps other users of StoredScanResults from changing it during the scan and
            // removal.
            lock (StoredScanResults)
            {
                // ToList collects the keys first, so entries are not removed while the query is
                // still enumerating the collection. An entry with a null value gets a null ScanID
                // here, so it is removed only when scanID is also null.
                foreach (string key in StoredScanResults.Where(X => X.Value?.ScanID == scanID).Select(X => X.Key).ToList())
                    StoredScanResults.Remove(key);
            }
        }

        /// <summary>The connections admitted: the /WSAPILIST allow list when one is given, else this machine and the local network.</summary>
        protected override IEnumerable<IConnectionFilter> GetConnectionFilters()
        {
            // A list that holds only whitespace counts as no list, so the local filter applies.
            if (!string.IsNullOrWhiteSpace(MTSettings.WSAPI_Allow_List))
                return new IConnectionFilter[] { new ConnectionFilterList() };
            return new IConnectionFilter[] { new ConnectionFilterLocal() };
        }

        /// <summary>Hands a command to its Process method (names are not case sensitive).</summary>
        protected override bool DispatchCommand(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            // ToLowerInvariant makes matching independent of culture. For example, "SubscribeL2"
            // becomes "subscribel2" and reaches ProcessSubscribeL1 with sub "l2".
            switch (cmd.ToLowerInvariant())
            {
                case "startdatastreamer": ProcessStartDataStreamer(cmd, reqID, item, JSON); return true;
                case "stopdatastreamer": ProcessStopDataStreamer(cmd, reqID, item, JSON); return true;
                case "subscribel1": ProcessSubscribeL1(cmd, reqID, item, JSON, true); return true;
                case "unsubscribel1": ProcessSubscribeL1(cmd, reqID, item, JSON, false); return true;
                case "subscribel2": ProcessSubscribeL1(cmd, reqID, item, JSON, true, "l2"); return true;
                case "unsubscribel2": ProcessSubscribeL1(cmd, reqID, item, JSON, false, "l2"); return true;
                case "subscribenews": ProcessSubscribeNews(cmd, reqID, item, JSON, true); return true;
                case "unsubscribenews": ProcessSubscribeNews(cmd, reqID, item, JSON, false); return true;
                case "subscribealerts": ProcessSubscribeAlerts(cmd, reqID, item, JSON, true); return true;
                case "unsubscribealerts": ProcessSubscribeAlerts(cmd, reqID, item, JSON, false); return true;
                // The first flag is set only for the two variants that also return data, and the
                // last flag only for the ticks variant.
                case "backfill": ProcessBackfill(false, cmd, reqID, item, JSON, false); return true;
                case "backfillandgetcandles": ProcessBackfill(true, cmd, reqID, item, JSON, false); return true;
                case "backfillandgetticks": ProcessBackfill(true, cmd, reqID, item, JSON, true); return true;
                // Both the full and "lastfew" names share one handler, which receives cmd to tell
                // them apart. The final flag selects ticks instead of candles.
                case "getcandles":
                case "getcandleslastfew": ProcessGetHistory(cmd, reqID, item, JSON, false); return true;
                case "getticks":
                case "gettickslastfew": ProcessGetHistory(cmd, reqID, item, JSON, true); return true;
                case "getoptionchain": ProcessGetOptions(cmd, reqID, item, JSON); return true;
                case "getintervar": ProcessGetInterVar(cmd, reqID, item, JSON); return true;
                case "setintervar": ProcessSetInterVar(cmd, reqID, item, JSON); return true;
                case "getlimittocloseexpiretime": ProcessGetLimitToCloseExpireTime(cmd, reqID, item, JSON); return true;
                case "setlimittocloseexpiretime": ProcessSetLimitToCloseExpireTime(cmd, reqID, item, JSON); return true;
                case "getlinkedsymbol": ProcessGetLinkedSymbol(cmd, reqID, item, JSON); return true;
                case "setlinkedsymbol": ProcessSetLinkedSymbol(cmd, reqID, item, JSON); return true;
                case "getportsnapshot": ProcessGetPortSnapshot(cmd, reqID, item, JSON); return true;
                case "gettransactions": ProcessGetTransactions(cmd, reqID, item, JSON); return true;
                case "getpositions": ProcessGetPositions(cmd, reqID, item, JSON); return true;
                // Sending and changing a trade share one handler: true means a new trade and false
                // means a change.
                case "sendtrade": ProcessSendTrade(cmd, reqID, item, JSON, true); return true;
                case "changetrade": ProcessSendTrade(cmd, reqID, item, JSON, false); return true;
                case "sendtradefromhotkey": ProcessSendTradeFromHotkey(cmd, reqID, item, JSON, true); return true;
                case "canceltrade": ProcessCancelTrade(cmd, reqID, item, JSON); return true;
                case "starttradingaccount": ProcessStartTradingAccount(cmd, reqID, item, JSON); return true;
                // Reuses the start handler with an extra true, so the settings can be read without
                // a separate method.
                case "gettradingaccountsettings": ProcessStartTradingAccount(cmd, reqID, item, JSON, true); return true;
                case "stoptradingaccount": ProcessStopTradingAccount(cmd, reqID, item, JSON); return true;
                // False tells the caller that this name was not handled here.
                default: return false;
            }
        }

        /// <summary>
        /// Level 1 quotes (sub "l1") or depth (sub "l2") of symbols ("sym", comma separated) from a
        /// data streamer the session started: each change comes as an L1Update or L2Update;
        /// unsubscribing stops them. For depth, "full" (true) sends the whole book each time
        /// instead of the changes, and "maxRows" limits the rows of a whole book (0: all).
        /// </summary>
        private void ProcessSubscribeL1(string cmd, string reqID, CommQueueItem item, JObject JSON, bool subscribe, string sub = "l1")
        {
            // HasParameters returns null when streamerID and sym are both present. Otherwise the
            // reason it returns goes back as a 400 reply.
            string reason = HasParameters("streamerID,sym", JSON);
            if (reason != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, reason, reqID), false));
                return;
            }
            // When no session is found, the handler stops without sending a reply of its own.
            if (!GetServerSession("ProcessSubscribeL1", item.SessionID, JSON, out APIServerSession session)) return;
            string streamerID = JSONUtil.GetJPropertyString(JSON, "streamerID", null);
            // Splits, trims and drops empty names. For example, "AAPL, ,MSFT," gives
            // ["AAPL","MSFT"].
            List<string> syms = JSONUtil.GetJPropertyString(JSON, "sym", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(X => X.Trim()).Where(X => X.Length > 0).ToList();

            PRIRONOR.Streamer.Streamer s;
            long subID;
            // The lock keeps the index valid for both lists, which are matched by position.
            lock (session)
            {
                int idx = session.ActiveStreamers.FindIndex(a => a.StreamerID == streamerID);
                if (idx < 0)
                {
                    // A streamer that has not been started is answered with 401, and nothing is
                    // subscribed.
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Streamer " + streamerID + " needs to be started first.", reqID), false));
                    return;
                }
                s = session.ActiveStreamers[idx];
                subID = session.StreamerSubscribeID[idx];
            }
            // The check runs only when subscribing, and depth subscriptions also check the Quotes
            // permission. Unsubscribing proceeds even without permission.
            if (subscribe && !s.IsAPIPermitted(StreamerSymbolSubType.Quotes))
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Forbidden, "API access is not permitted for " + s.StreamerIDDisplay, reqID), false));
                return;
            }
            foreach (string sym in syms)
            {
                MTSymbol mtSym = new MTSymbol(sym);
                if (subscribe)
                {
                    if (sub == "l2")
                    {
                        // If AddSymSub returns false, the symbol is skipped: no notify handler is
                        // added and the streamer gets no add. A maxRows of 0 means the whole book.
                        if (!session.AddSymSub(streamerID, sym, sub, JSONUtil.GetJPropertyBoolean(JSON, "full", false), reqID, null, null, JSON, item, JSONUtil.GetJPropertyInt(JSON, "maxRows", 0))) continue;
                        // Registers the session's depth handler for this symbol's L2FullRecord
                        // changes. It then adds the symbol to the streamer under the session's
                        // subscribe ID, with type Level2.
                        NotifySubManager.Current.Subscribe(s, mtSym, typeof(L2FullRecord), session.Data_DepthChanged);
                        s.SymbolAdd(mtSym, subID, StreamerSymbolSubType.Level2);
                        continue;
                    }
                    // Level 1 always passes false for "full" and no row limit.
                    if (!session.AddSymSub(streamerID, sym, "l1", false, reqID, null, null, JSON, item)) continue;
                    NotifySubManager.Current.Subscribe(s, mtSym, typeof(SymbolData), session.L1DataChanged);
                    s.SymbolAdd(mtSym, subID, StreamerSymbolSubType.Level1);
                }
                else
                {
                    // Symbols the session does not hold are skipped, so nothing is removed from
                    // the streamer or the notify manager for them.
                    if (!session.IsSubbed(streamerID, sym, sub)) continue;
                    session.RemoveSymSub(streamerID, sym, sub);
                    if (sub == "l2")
                    {
                        // Removes the handler and the streamer symbol with the same type and
                        // subscribe ID used when subscribing, mirroring the add path.
                        NotifySubManager.Current.Unsubscribe(s, mtSym, typeof(L2FullRecord), session.Data_DepthChanged);
                        s.SymbolDelete(mtSym, subID, StreamerSymbolSubType.Level2);
                        continue;
                    }
                    NotifySubManager.Current.Unsubscribe(s, mtSym, typeof(SymbolData), session.L1DataChanged);
                    s.SymbolDelete(mtSym, subID, StreamerSymbolSubType.Level1);
                }
            }
            // The reply lists every requested symbol, including any that were skipped above.
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK,
                (subscribe ? "Subscribed " : "Unsubscribed ") + string.Join(",", syms), reqID), false));
        }

        /// <summary>
        /// All news headlines of the program's news sources: each new one comes as a newsUpdate.
        /// </summary>
        private void ProcessSubscribeNews(string cmd, string reqID, CommQueueItem item, JObject JSON, bool subscribe)
        {
            if (!GetServerSession("ProcessSubscribeNews", item.SessionID, JSON, out APIServerSession session)) return;
            lock (session)
            {
                // The flag ensures the session's handler is registered with the news source only
                // once. A repeated subscribe or unsubscribe leaves the registration as it is.
                if (subscribe && !session.SubbedToNews)
                    MTSettings.CurrentApp.SNEWS.Subscribe("*ALL*", session.NewNews);
                else if (!subscribe && session.SubbedToNews)
                    MTSettings.CurrentApp.SNEWS.Unsubscribe("*ALL*", session.NewNews);
                // The flag is set whether or not the state changed, so it always matches the last
                // request.
                session.SubbedToNews = subscribe;
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK,
                subscribe ? "Subscribed to news" : "Unsubscribed from news", reqID), false));
        }

        /// <summary>
        /// The program's alerts: each triggered alert comes as an alertTriggerUpdate, each added,
        /// changed or removed alert as an alertUpdate.
        /// </summary>
        private void ProcessSubscribeAlerts(string cmd, string reqID, CommQueueItem item, JObject JSON, bool subscribe)
        {
            if (!GetServerSession("ProcessSubscribeAlerts", item.SessionID, JSON, out APIServerSession session)) return;
            lock (session)
            {
                // The flag keeps the handler from being attached twice. Otherwise a second +=
                // would deliver each alert change twice.
                if (subscribe && !session.SubbedToAlerts)
                    MTSettings.Alerts.Items.ValueChanged += session.Alerts_Changed;
                else if (!subscribe && session.SubbedToAlerts)
                    MTSettings.Alerts.Items.ValueChanged -= session.Alerts_Changed;
                session.SubbedToAlerts = subscribe;
            }
            // The reply is OK even when the session was already in the requested state.
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK,
                subscribe ? "Subscribed to alerts" : "Unsubscribed from alerts", reqID), false));
        }
    }
}
