/*
 * Handles the API server's data-request commands: tick and candle history, streamer backfills,
 * intervars, the limit-to-close expiry setting, linked-group symbols and portfolio snapshots. Each
 * handler first checks its required fields with HasParameters. It then posts every reply, success
 * or failure, as a CommQueueItem onto APICommQueue.OutMessage, tagged with the session ID and
 * reqID. History and backfill call each other. A history request carrying backfillFirst is
 * rewritten into a backfillAndGet command for ProcessBackfill. ProcessBackfill calls
 * ProcessGetHistory in check-only mode before it subscribes symbols on the session and the
 * streamer.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using SuperSocket.SocketBase;
using SuperWebSocket;
using SuperSocket.SocketBase.Config;
using System.Net.Sockets;
using PRIRONOR.StoredData;
using PRIRONOR.RScriptBase;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.IO.Compression;

namespace PRIRONOR.APIServer
{
    public partial class APIServer : APIBaseServer
    {
        /// <summary>
        /// Returns false only after posting a parameter failure, and true otherwise, including when
        /// the work is handed to ProcessBackfill or to a background task whose own errors are
        /// posted later. GetTicks selects tick data instead of candles. OnlyCheckParameters stops
        /// right after validation and posts nothing on success; ProcessBackfill uses that mode.
        /// </summary>
        public bool ProcessGetHistory(string cmd, string reqID, CommQueueItem item, JObject JSON, bool GetTicks = false,
            bool OnlyCheckParameters = false)
        {
            string s, candleSize;
            List<string> symlist;
            bool TradesOnly;
            int LastFew;
            char SizeType;
            decimal CandleSize;
            bool AdjustForDividends;
            // A missing startDate gives the default DateTime (zero ticks). A missing endDate gives
            // synced UTC now, moved two minutes ahead for candles and not moved for ticks.
            DateTime StartDT = JSONUtil.GetJPropertyDateTime(JSON, "startDate", new DateTime());
            DateTime EndDT = JSONUtil.GetJPropertyDateTime(JSON, "endDate", MTUtil.UtcNowSynced.AddMinutes(GetTicks ? 0 : 2));
            bool RTH = JSONUtil.GetJPropertyBoolean(JSON, "regHoursOnly", false);
            // HasParameters returns null when every listed field is present, otherwise a message
            // that becomes the failure text. candleSize is required only for candle requests.
            if ((s = HasParameters(GetTicks ? "sym" : "sym,candleSize", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", 
                    HttpStatusCode.BadRequest, s, reqID), false));
                return false;
            }

            AdjustForDividends = JSONUtil.GetJPropertyBoolean(JSON, "adjustForDividends", false);
            candleSize = JSONUtil.GetJPropertyString(JSON, "candleSize", null);
            TradesOnly = JSONUtil.GetJPropertyBoolean(JSON, "tradesOnly", false);
            LastFew = JSONUtil.GetJPropertyInt(JSON, "lastFew", -1);
            symlist = JSONUtil.GetJArrayOrCSV(JSON, "sym");
            // '-' marks both tick requests and numeric intraday candle sizes; CandleSize stays 1
            // for ticks.
            SizeType = '-';
            CandleSize = 1;
            if (!GetTicks)
            {
                // candleSize cannot be null here because HasParameters required it. SizeType is
                // its last character uppercased, e.g. "15" gives '5' and "1d" gives 'D'.
                SizeType = candleSize.ToUpper()[candleSize.Length - 1];
                // The whole string is parsed first, with 0 on failure. "15" parses to 15, falls in
                // the range below and becomes an intraday size; "1D" parses to 0 and goes to the
                // suffix branch.
                CandleSize = candleSize.TryParse(0m);
                if (CandleSize > 0 && CandleSize <= 1440)
                {
                    SizeType = '-';
                }
                else
                {
                    // Anything that is not a number in the intraday range must end in D, W, M, Q
                    // or Y. For example "2000" ends in '0' and is rejected here, and so is "0".
                    if (!"DWMQY".Contains(SizeType))
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.BadRequest, "Invalid candleSize " + candleSize, reqID), false));
                        return false;
                    }
                    // The suffix is stripped and the rest parsed, e.g. "3D" gives 3. A bare "D"
                    // leaves an empty string, parses to 0 and is rejected by the range check
                    // below.
                    var candleSizeVal = candleSize.Substring(0, candleSize.Length - 1);
                    CandleSize = candleSizeVal.TryParse(0m);
                    // Only W, M and Y are held to size 1 by this test. "2W" is rejected, while
                    // "2D" or "2Q" go on to the integer and range checks.
                    if (("WMY".Contains(SizeType) && CandleSize != 1))
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.BadRequest, "Invalid candleSize " + candleSize + " - for W, M, Q and Y the size has to be 1", reqID), false));
                        return false;
                    }
                    // Rejects fractional sizes such as "1.5D", which parse to 1.5.
                    if (CandleSize != Math.Truncate(CandleSize))
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.BadRequest, "Invalid candleSize " + candleSize + " - has to be an integer", reqID), false));
                        return false;
                    }
                    // Sizes from 1 up to 9999 are accepted.
                    if (CandleSize < 1 || CandleSize >= 10000)
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.BadRequest, "Invalid candleSize " + candleSize + " - has to be >=1 and <=10000", reqID), false));
                        return false;
                    }
                }
            }
            // In check-only mode nothing is posted on success, so the caller continues with its
            // own reply.
            if (OnlyCheckParameters) return true;
            string BackfillFirst = JSONUtil.GetJPropertyString(JSON, "backfillFirst", "");
            // The field is removed before the copy below is made, so the command JSON handed to
            // the backfill no longer carries backfillFirst.
            JSON.Remove("backfillFirst");
            if (!string.IsNullOrEmpty(BackfillFirst))
            {
                // The copy turns the request into a backfill on the streamer named by
                // backfillFirst. Its type is "tick" for ticks, "intra" for numeric candle sizes
                // and "hist" for D/W/M/Q/Y sizes, and fromCmd keeps the original command name.
                JObject JSON2 = new JObject(JSON);
                string cmd2 = GetTicks ? "backfillAndGetTicks" : "backfillAndGetCandles";
                JSON2["cmd"] = cmd2;
                JSON2["streamerID"] = BackfillFirst;
                if (GetTicks)
                    JSON2["type"] = "tick";
                else
                    if (SizeType == '-')
                    JSON2["type"] = "intra";
                else
                    JSON2["type"] = "hist";
                JSON2["fromCmd"] = cmd;

                // Returns true whatever the backfill does, because ProcessBackfill posts its own
                // failures and replies.
                ProcessBackfill(true, cmd2, reqID, item, JSON2, GetTicks);
                return true;
            }
            // The task is started but not awaited, so the method returns at once and every reply
            // for this request is posted from the worker thread, one OK message per symbol.
            Task taskGetHist = Task.Run(() =>
            {
                try
                {
                    foreach (string sym in symlist)
                    {
                        JArray res = null;
                        SymbolData sd = SData.Current.FindSymbolItem(sym);
                        // A symbol with no stored data posts a 404 and ends the task, so later
                        // symbols in the list get no reply.
                        if (sd == null)
                        {
                            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                                HttpStatusCode.NotFound, "No data found for sym " + sym, reqID), false));
                            return;
                        }
                        {
                            JObject obj;
                            String err = null;

                            // Ticks and intraday candles report problems through err; the EOD path
                            // receives the period letter as a string plus the integer size and
                            // sets no err.
                            if (GetTicks) res = _processGetHistTicks(sd, StartDT, EndDT, RTH, TradesOnly, LastFew, out err);
                            else
                                if (SizeType == '-') res = _processGetHistIntraday(sd, StartDT, EndDT, CandleSize, RTH, LastFew, out err);
                            else
                                res = _processGetHistEOD(sd, StartDT, EndDT, SizeType.ToString(), LastFew, CandleSize, AdjustForDividends);
                            if (!string.IsNullOrEmpty(err))
                            {
                                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                                    HttpStatusCode.InternalServerError, err, reqID), false));
                                return;
                            }
                            obj = new JObject();
                            obj["sym"] = sym;
                            // The dates are echoed only when the request held a parseable
                            // non-default value, and the raw JSON token is copied so the client
                            // sees its own format.
                            DateTime sdt = JSONUtil.GetJPropertyDateTime(JSON, "startDate", new DateTime());
                            if (sdt.Ticks != 0) obj["startDate"] = JSON["startDate"];
                            sdt = JSONUtil.GetJPropertyDateTime(JSON, "endDate", new DateTime());
                            if (sdt.Ticks != 0) obj["endDate"] = JSON["endDate"];
                            // This reassigns the captured cmd, so combined backfill commands are
                            // answered as getTicks or getCandles, and later loop passes see the
                            // renamed value.
                            if (cmd.ToLower() == "backfillandgetticks") cmd = "getTicks";
                            else
                                if (cmd.ToLower() == "backfillandgetcandles") cmd = "getCandles";
                            // candleSize is echoed for every command whose name does not contain
                            // "ticks".
                            if (!cmd.ToLower().Contains("ticks")) obj["candleSize"] = JSON["candleSize"];
                            if (JSON["regHoursOnly"] != null) obj["regHoursOnly"] = JSON["regHoursOnly"];

                            // lastFew is echoed only when the command name itself contains
                            // "lastfew"; the lastFew field alone is not enough.
                            if (cmd.ToLower().Contains("lastfew")) obj["lastFew"] = JSON["lastFew"];

                            obj["data"] = res;

                            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                                HttpStatusCode.OK, obj, reqID), false));
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged as a high-severity error for display to the user.
                    // The session receives the bare exception message, not a JSONResponse
                    // envelope.
                    MTErrorObj oErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, "Exception " + e.Message, null,
                                        e, "APIServer streaming ProcessGetHistory");
                    MTError.AddError(oErr);
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, "Exception " + e.Message, false));
                }
            });
            return true;
        }

        /// <summary>
        /// Validates type, streamerID and sym, and normalizes type to hist, intra or tick with a
        /// matching subtype. For backfillAndGet commands it pre-validates the history parameters.
        /// It then requires that the streamer is registered for the subtype, activated in this
        /// session and connected. Each symbol is then subscribed on the session and registered with
        /// the streamer, with one reply per symbol.
        /// </summary>
        public void ProcessBackfill(bool andGetCandles, string cmd, string reqID, CommQueueItem item, JObject JSON, bool _GetTicks)
        {
            string s;
            if ((s = HasParameters("type,streamerID,sym", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                string type, StreamerID, res;
                List<string> symlist;
                type = JSONUtil.GetJPropertyString(JSON, "type");
                StreamerID = JSONUtil.GetJPropertyString(JSON, "streamerID");
                symlist = JSONUtil.GetJArrayOrCSV(JSON, "sym");

                // res keeps the client's own spelling of type, which is echoed in replies and
                // passed to AddSymSub, while type is normalized below.
                res = type;
                // Wrapping the value in pipes forces a whole-token match, so "in" is rejected even
                // though "intra" contains it.
                if ("|h|i|hist|intra|historical|intraday|t|tick|ohlc|".IndexOf("|" + type.ToLower() + "|") == -1)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                        HttpStatusCode.BadRequest, $"Invalid type - {type}", reqID), false));
                }
                else
                {
                    StreamerSymbolSubType sst = StreamerSymbolSubType.REALTIME;
                    // Every spelling accepted above has a case here, so sst and type are always
                    // set from the request.
                    switch (type.ToLower())
                    {
                        case "h":
                        case "hist":
                        case "historical":
                            type = "hist";
                            sst = StreamerSymbolSubType.HISTORY;
                            break;
                        case "i":
                        case "intra":
                        case "intraday":
                        case "ohlc":
                            type = "intra";
                            sst = StreamerSymbolSubType.REALTIME;
                            break;
                        case "t":
                        case "tick":
                            type = "tick";
                            sst = StreamerSymbolSubType.TICK;
                            break;
                    }

                    // For combined commands the candle size overrides the requested type. A
                    // numeric size makes a historical request intraday, and a suffixed size such
                    // as "1D" makes any request historical.
                    switch (cmd.ToLower())
                    {
                        case "backfill":
                            break;
                        case "backfillandgetcandles":
                            {
                                string candleSize = JSONUtil.GetJPropertyString(JSON, "candleSize").Trim();
                                if (candleSize.IsNumeric())
                                {
                                    if (sst == StreamerSymbolSubType.HISTORY)
                                    {
                                        type = "intra";
                                        sst = StreamerSymbolSubType.REALTIME;
                                    }
                                }
                                else
                                {
                                    if (!(sst == StreamerSymbolSubType.HISTORY))
                                    {
                                        type = "hist";
                                        sst = StreamerSymbolSubType.HISTORY;
                                    }
                                }
                            }
                            // ProcessGetHistory posts its own failure in check-only mode, so this
                            // method just returns without a second reply.
                            if (!ProcessGetHistory(cmd, reqID, item, JSON, _GetTicks, true)) return;
                            break;
                        case "backfillandgetticks":
                            {
                                // A missing candleSize reads as an empty string here. When it is
                                // not numeric, a historical request is turned into an intraday one
                                // for the tick backfill.
                                string candleSize = JSONUtil.GetJPropertyString(JSON, "candleSize", "").Trim();
                                if (!candleSize.IsNumeric())
                                {
                                    if (sst == StreamerSymbolSubType.HISTORY)
                                    {
                                        type = "intra";
                                        sst = StreamerSymbolSubType.REALTIME;
                                    }
                                }
                            }
                            if (!ProcessGetHistory(cmd, reqID, item, JSON, _GetTicks, true)) return;
                            break;
                    }

                    // Only streamers listed for the chosen subtype can serve this backfill;
                    // otherwise the reply is 503.
                    var sss = MTSettings.CurrentApp.GetSiteList(sst); // get all used streamers
                    if (sss.FindIndex(s1 => s1.ID == StreamerID) == -1) // is it among registered?
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.ServiceUnavailable, "Streamer " + StreamerID + " cannot perform " + type + " backfill.", reqID), false));
                        return;
                    }

                    int SubID = 0;
                    APIServerSession oSession = null;
                    Streamer.Streamer rt = null;
                    // If no session is found, this method returns without posting anything itself.
                    if (!GetServerSession("ProcessBackfill", item.SessionID, JSON, out oSession)) return;
                    // The lock covers reading ActiveStreamers and StreamerSubscribeID, which are
                    // read at the same index aID to pair a streamer with its subscribe ID.
                    lock (oSession)
                    {
                        int aID = oSession.ActiveStreamers.FindIndex(a => a.StreamerID == StreamerID);
                        if (aID == -1)
                        {
                            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                                HttpStatusCode.Unauthorized, "Streamer " + StreamerID + " needs to be activated first.", reqID), false));
                            return;
                        }
                        SubID = oSession.StreamerSubscribeID[aID];
                        rt = oSession.ActiveStreamers[aID];
                    }
                    // The state is read after the lock is released; a streamer that is not
                    // connected gets one failure for the whole request and no symbols are
                    // processed.
                    if (rt.State != StreamerStates.CONNECTED)
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.Unauthorized, "Streamer " + StreamerID + " is not active.", reqID), false));
                    }
                    else
                    {
                        foreach (string sym in symlist)
                        {
                            // Only backfillAndGet commands attach a per-symbol copy of the request
                            // and the originating queue item to the subscription.
                            bool callOnce = cmd.ToLower().StartsWith("backfilland");

                            if ((cmd == "backfill" || cmd.ToLower().StartsWith("backfilland")))
                            {
                                if (type != "hist")
                                {
                                    {
                                        string prevalidateBackfillType = JSONUtil.GetJPropertyString(JSON, "backfillType", "inc");
                                        // For non-historical backfills, a backfillType of "full"
                                        // (default "inc") resets the symbol's stored first and
                                        // last backfill dates to MinValue before subscribing.
                                        // Symbols without stored data are skipped.
                                        if (prevalidateBackfillType == "full")
                                        {
                                            SymbolData sd = SData.Current.FindSymbolItem(sym);
                                            if (sd != null)
                                            {
                                                sd.LastBackfillDataDate = DateTime.MinValue;
                                                sd.FirstBackfillDataDate = DateTime.MinValue;
                                            }
                                        }
                                    }
                                }
                            }
                            JObject cmdJSON = null;
                            if (callOnce)
                            {
                                cmdJSON = new JObject(JSON);
                                cmdJSON["sym"] = sym;
                            }
                            // A false result from AddSymSub is reported as a backfill already
                            // running for this symbol, with status 429. The loop continues with
                            // the next symbol.
                            if (!oSession.AddSymSub(StreamerID, sym, type, false, reqID, res, null,
                                callOnce ? cmdJSON : null, callOnce ? item : null))
                            {
                                string act;
                                if (type == "hist") act = "Hist backfill already started for symbol " + sym + ", on streamer " + StreamerID;
                                else act = "Intraday backfill already started for symbol " + sym + ", on streamer " + StreamerID;

                                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                                    (HttpStatusCode)429, act, reqID), false));
                            }
                            else
                            {
                                // The symbol is registered with the streamer under the session's
                                // subscribe ID and the chosen subtype.
                                rt.SymbolAdd(new RScriptBase.StreamerSymbol(new MTSymbol(sym), SubID, sst, StreamerSymbol.ActionType.REGISTER));

                                JObject obj = new JObject();
                                obj["action"] = "started";
                                obj["type"] = res;
                                obj["sym"] = sym;

                                string respCmd = cmd;
                                // Combined commands, and any command whose name lacks "backfill"
                                // (case-sensitive), are answered as "backfill".
                                if (!respCmd.Contains("backfill") || respCmd.ToLower().Contains("andget")) respCmd = "backfill";

                                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, respCmd, "OK",
                                    HttpStatusCode.OK, obj, reqID), false));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// sym defaults to "*", which selects the global scope, and a name of "*" returns every
        /// intervar for that scope. double.MinValue serves as the "not set" value and produces a
        /// 204 reply. A blank sym gets no reply.
        /// </summary>
        private void ProcessGetInterVar(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string s;
            if ((s = HasParameters("name", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                var sym = JSONUtil.GetJPropertyString(JSON, "sym", "*");
                string ivname = JSONUtil.GetJPropertyString(JSON, "name");
                bool isGlobal = sym == "*";

                if (!string.IsNullOrWhiteSpace(sym))
                {
                    // sym is omitted from the reply object when the global scope was queried.
                    if (ivname != "*")
                    {
                        double ivval = PaintbarBase.GetInterVarFromOutside(sym, ivname);
                        if (ivval == double.MinValue)
                        {
                            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                                HttpStatusCode.NoContent, "no value set for intervar: " + ivname, reqID), false));
                            return;
                        }
                        JObject obj = new JObject();
                        if (sym != "*") obj["sym"] = sym;
                        obj["name"] = ivname;
                        obj["value"] = ivval;

                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                            HttpStatusCode.OK, obj, reqID), false));
                    }
                    else
                    {
                        // The two lists are read at the same index and paired into an array of
                        // name and value objects.
                        PaintbarBase.GetInterVars(sym, out List<string> ivnames, out List<double> ivvals);
                        JArray obj2 = new JArray();
                        JObject obj = new JObject();
                        for (int c1 = 0; c1 < ivnames.Count; c1++)
                        {
                            JObject obj3 = new JObject();
                            obj3["name"] = ivnames[c1];
                            obj3["value"] = ivvals[c1];
                            obj2.Add(obj3);
                        }
                        if (sym != "*") obj["sym"] = sym;
                        obj["values"] = obj2;

                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                            HttpStatusCode.OK, obj, reqID), false));
                    }
                }
            }
        }
        /// <summary>
        /// Sets an intervar for a symbol, or globally when sym is "*". A missing or unparseable
        /// value defaults to double.MinValue, and that value, a blank name or a blank sym skip the
        /// set and send no reply.
        /// </summary>
        private void ProcessSetInterVar(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string s;
            if ((s = HasParameters("name,value", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                var sym = JSONUtil.GetJPropertyString(JSON, "sym", "*");
                string ivname = JSONUtil.GetJPropertyString(JSON, "name", "");
                double ivval = JSONUtil.GetJPropertyDouble(JSON, "value", double.MinValue);
                bool forcesave = JSONUtil.GetJPropertyBoolean(JSON, "update", false);
                bool isGlobal = sym == "*";

                if (!string.IsNullOrWhiteSpace(sym) && !string.IsNullOrWhiteSpace(ivname) && ivval != double.MinValue)
                {
                    // The last argument marks the global scope, matching the "*" check used for
                    // the reply text.
                    PaintbarBase.SetInterVar(sym, ivname, ivval, sym == "*");
                    if (sym == "*") APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                                HttpStatusCode.OK, "global intervar " + ivname + " was set", reqID), false));
                    else APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                                HttpStatusCode.OK, "intervar " + ivname + " was set for symbol " + sym, reqID), false));
                }
            }
        }

        /// <summary>
        /// Changes the expiry setting only for a parseable date; a failed parse gives MinValue and
        /// leaves it alone.
        /// </summary>
        private void ProcessSetLimitToCloseExpireTime(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string s;
            if ((s = HasParameters("endDate", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                DateTime oldLimTime, newLimTime = JSONUtil.GetJPropertyString(JSON, "endDate", "").TryParse(DateTime.MinValue);
                oldLimTime = MTSettings.TRADE_LimitToCloseExpireTime;
                if (newLimTime > DateTime.MinValue) MTSettings.TRADE_LimitToCloseExpireTime = newLimTime;
                // The reply compares the setting with its previous value. Sending the current
                // expiry again gives the same "not changed" failure as an unparseable date.
                if (oldLimTime == MTSettings.TRADE_LimitToCloseExpireTime)
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                        HttpStatusCode.BadRequest, $"Expiration not changed: {MTSettings.TRADE_LimitToCloseExpireTime}", reqID), false));
                else APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                            HttpStatusCode.OK, $"Expiration updated to {MTSettings.TRADE_LimitToCloseExpireTime}", reqID), false));
            }
        }
        /// <summary>
        /// Returns the current expiry setting as endDate; the request body is not read.
        /// </summary>
        private void ProcessGetLimitToCloseExpireTime(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            DateTime val = MTSettings.TRADE_LimitToCloseExpireTime;
            JObject obj = new JObject();
            obj["endDate"] = val;
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                HttpStatusCode.OK, obj, reqID), false));
        }

        /// <summary>
        /// Switches the symbol of a link-colour group, with "WSAPI" passed as the source. "active"
        /// (any case) maps straight to MTLinkColor.Active; other names are uppercased and looked up
        /// in the enum. A name that does not resolve gets "bad color", and a blank sym gets no
        /// reply.
        /// </summary>
        private void ProcessSetLinkedSymbol(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string s;
            if ((s = HasParameters("sym,color", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                string sym = JSONUtil.GetJPropertyString(JSON, "sym");
                string colors = JSONUtil.GetJPropertyString(JSON, "color");
                if (!string.IsNullOrWhiteSpace(sym))
                {
                    MTLinkColor linkg_color = MTLinkColor.Blue;
                    if (colors.ToLower() == "active")
                    {
                        linkg_color = MTLinkColor.Active;
                        MTSettings.SymbolLinkMgr.SetGroupSymbol(linkg_color, new MTSymbol(sym), "WSAPI", 0);
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                                HttpStatusCode.OK, "linked group symbol switched", reqID), false));
                    }
                    else
                    {
                        // GetStringEnum returns an object, so the type test decides whether the
                        // name resolved to an MTLinkColor.
                        object o = EnumUtil.GetStringEnum(typeof(MTLinkColor), colors.ToUpperInvariant());
                        if (o is MTLinkColor)
                        {
                            linkg_color = (MTLinkColor)o;
                            MTSettings.SymbolLinkMgr.SetGroupSymbol(linkg_color, new MTSymbol(sym), "WSAPI", 0);
                            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                                HttpStatusCode.OK, "linked group symbol switched", reqID), false));
                        }
                        else APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                            HttpStatusCode.BadRequest, "bad color", reqID), false));
                    }
                }
            }
        }
        /// <summary>
        /// Here "active" goes through the same uppercase enum lookup as every other colour name.
        /// </summary>
        private void ProcessGetLinkedSymbol(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string s;
            if ((s = HasParameters("color", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                string colors = JSONUtil.GetJPropertyString(JSON, "color");
                MTLinkColor linkg_color = MTLinkColor.Blue;
                object o = EnumUtil.GetStringEnum(typeof(MTLinkColor), colors.ToUpperInvariant());
                if (o is MTLinkColor)
                {
                    linkg_color = (MTLinkColor)o;
                    // When the group has no symbol, the null-conditional yields null and the reply
                    // carries a null sym.
                    var symname = MTSettings.SymbolLinkMgr.GetGroupSymbol(linkg_color)?.Symbol;
                    JObject obj = new JObject();
                    obj["sym"] = symname;
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                            HttpStatusCode.OK, obj, reqID), false));
                }
                else APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, "bad color", reqID), false));
            }
        }

        /// <summary>
        /// Returns the stored JSON of every symbol in a portfolio, with "current" in any case
        /// resolved through GetCURRENTPortID. An unknown ID gives 404.
        /// </summary>
        private void ProcessGetPortSnapshot(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string s;
            if ((s = HasParameters("portID", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.BadRequest, s, reqID), false));
            }
            else
            {
                string portID = JSONUtil.GetJPropertyString(JSON, "portID");
                PortfolioBase port = null;
                if (portID.ToLower() == "current") portID = GetCURRENTPortID();
                if (MTSettings.Portfolios.TryGetValue(portID, out port))
                {
                    string symlist = port.GetSymbolsString();
                    // The symbol string has its whitespace removed and is split as CSV. Symbols
                    // with no stored data are skipped silently, so the array can be shorter than
                    // the list or empty.
                    string[] syms = symlist.RemoveWhiteSpace().SplitCSV();
                    JArray data = new JArray();
                    foreach (string sym in syms)
                    {
                        SymbolData sd = SData.Current.FindSymbolItem(sym);
                        if (sd != null) data.Add(sd.GetJSON());
                    }
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK",
                        HttpStatusCode.OK, data, reqID), false));
                }
                else APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail",
                    HttpStatusCode.NotFound, "no such portID", reqID), false));
            }
        }


    }
}
