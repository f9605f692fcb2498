using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using SuperSocket.SocketBase;

namespace PRIRONOR.APIServer
{
    public partial class APIServer : APIBaseServer
    {
        /// <summary>The connections admitted: the /WSAPILIST allow list when one is given, else this machine and the local network.</summary>
        protected override IEnumerable<IConnectionFilter> GetConnectionFilters()
        {
            if (!string.IsNullOrWhiteSpace(MTSettings.WSAPI_Allow_List))
                return new IConnectionFilter[] { new ConnectionFilterList() };
            return new IConnectionFilter[] { new ConnectionFilterLocal() };
        }

        /// <summary>Hands a command to its Process method (names are not case sensitive).</summary>
        protected override bool DispatchCommand(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            switch (cmd.ToLowerInvariant())
            {
                case "startdatastreamer": ProcessStartDataStreamer(cmd, reqID, item, JSON); return true;
                case "stopdatastreamer": ProcessStopDataStreamer(cmd, reqID, item, JSON); return true;
                case "subscribel1": ProcessSubscribeL1(cmd, reqID, item, JSON, true); return true;
                case "unsubscribel1": ProcessSubscribeL1(cmd, reqID, item, JSON, false); return true;
                case "backfill": ProcessBackfill(false, cmd, reqID, item, JSON, false); return true;
                case "backfillandgetcandles": ProcessBackfill(true, cmd, reqID, item, JSON, false); return true;
                case "backfillandgetticks": ProcessBackfill(true, cmd, reqID, item, JSON, true); return true;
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
                case "sendtrade": ProcessSendTrade(cmd, reqID, item, JSON, true); return true;
                case "changetrade": ProcessSendTrade(cmd, reqID, item, JSON, false); return true;
                case "sendtradefromhotkey": ProcessSendTradeFromHotkey(cmd, reqID, item, JSON, true); return true;
                case "canceltrade": ProcessCancelTrade(cmd, reqID, item, JSON); return true;
                case "starttradingaccount": ProcessStartTradingAccount(cmd, reqID, item, JSON); return true;
                case "gettradingaccountsettings": ProcessStartTradingAccount(cmd, reqID, item, JSON, true); return true;
                case "stoptradingaccount": ProcessStopTradingAccount(cmd, reqID, item, JSON); return true;
                default: return false;
            }
        }

        /// <summary>
        /// Level 1 quotes of symbols ("sym", comma separated) from a data streamer the session
        /// started: each change comes as an L1Update; unsubscribing stops them.
        /// </summary>
        private void ProcessSubscribeL1(string cmd, string reqID, CommQueueItem item, JObject JSON, bool subscribe)
        {
            string reason = HasParameters("streamerID,sym", JSON);
            if (reason != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, reason, reqID), false));
                return;
            }
            if (!GetServerSession("ProcessSubscribeL1", item.SessionID, JSON, out APIServerSession session)) return;
            string streamerID = JSONUtil.GetJPropertyString(JSON, "streamerID", null);
            List<string> syms = JSONUtil.GetJPropertyString(JSON, "sym", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(X => X.Trim()).Where(X => X.Length > 0).ToList();

            PRIRONOR.Streamer.Streamer s;
            long subID;
            lock (session)
            {
                int idx = session.ActiveStreamers.FindIndex(a => a.StreamerID == streamerID);
                if (idx < 0)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Streamer " + streamerID + " needs to be started first.", reqID), false));
                    return;
                }
                s = session.ActiveStreamers[idx];
                subID = session.StreamerSubscribeID[idx];
            }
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
                    if (!session.AddSymSub(streamerID, sym, "l1", false, reqID, null, null, JSON, item)) continue;
                    NotifySubManager.Current.Subscribe(s, mtSym, typeof(SymbolData), session.L1DataChanged);
                    s.SymbolAdd(mtSym, subID, StreamerSymbolSubType.Level1);
                }
                else
                {
                    if (!session.IsSubbed(streamerID, sym, "l1")) continue;
                    session.RemoveSymSub(streamerID, sym, "l1");
                    NotifySubManager.Current.Unsubscribe(s, mtSym, typeof(SymbolData), session.L1DataChanged);
                    s.SymbolDelete(mtSym, subID, StreamerSymbolSubType.Level1);
                }
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK,
                (subscribe ? "Subscribed " : "Unsubscribed ") + string.Join(",", syms), reqID), false));
        }
    }
}
