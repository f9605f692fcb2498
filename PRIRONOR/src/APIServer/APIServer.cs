/*
 * Builds the JSON replies for several API requests: historical ticks, intraday candles, end-of-day
 * candles, trade-window notifications and option chains. Each history method creates a temporary
 * ChartDataObject, configures it, runs FullRecalc, and copies ChartTicks or ChartCandles into a
 * JArray. The array holds either the entries inside a date range or the newest N entries at or
 * before the end date. The finally block then kills and disposes the chart object. Option chain
 * requests are validated and registered as a one-shot subscription on the session, and the chain
 * is requested asynchronously. OnReceivedOptionChain later answers every matching subscription in
 * all sessions through APICommQueue.OutMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIRONOR.Streamer;
using System.Net;
using PRIRONOR.RScriptBase;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using System.Xml.Linq;

namespace PRIRONOR.APIServer
{
   public partial class APIServer : APIBaseServer
   {
      #region _processGetHistTicks------------------
      /// <summary>
      /// Returns raw ticks as objects with t, p and s, plus b, a and bf when present. With LastFew
      /// &lt;= 0 it scans forward and keeps ticks between startDate and endDate, oldest first. With
      /// LastFew &gt; 0 it scans backward, ignores startDate, and returns up to LastFew ticks at or
      /// before endDate, newest first. For example, LastFew = 3 gives the three newest qualifying
      /// ticks. If fewer exist, it returns all of them.
      /// </summary>
      private JArray _processGetHistTicks(SymbolData symdata, DateTime startDate, DateTime endDate, Boolean RTH, 
         Boolean TradesOnly, int LastFew, out string err)
      {
         JArray ticks = new JArray();
         err = null;

         ChartDataObject dObj = null;

         try
         {
            // Create temp chart data object
            dObj = new ChartDataObject("APIHTTP1", symdata, true);
            // Made the chart process the latest TF data
            dObj.TimeframeID = symdata.TimeFrameID;
            // Without a timeframe the method returns null rather than an empty array, so callers
            // must check err. The finally block still disposes dObj on this early return.
            if (String.IsNullOrEmpty(dObj.TimeframeID))
            {
               err = "Symbol " + symdata.Symbol + " has no timeframe!";
               return null;
            }
            // No need for tick sizes or timerange sizes, since we want raw ticks
            dObj.NeedsBidAsk = false;
            // Get the latest if we can
            dObj.NumDays = MTSettings.MaxStoredDays;
            // Necessary to get the ticks instead of candles!!!
            dObj.ChartType = MTChartType.Tick;
            // 1 min candles
            dObj.CandleSize = 600000000L;
            // When RTH is true, extended hours are never shown, so only regular-session ticks come
            // back. Otherwise overnight data is included.
            dObj.ShowExtendedHours = RTH ? ChartExtendedHoursDisplay.Never : ChartExtendedHoursDisplay.Overnight;
            dObj.ForceIgnoreBreaks = true;
            dObj.FullRecalc(true);

            // Pull it out
            if (LastFew <= 0)
            {
               // The break on the first tick past endDate assumes ChartTicks is ordered by
               // ascending time. Any later in-range tick after that point would be missed.
               for (int i = 0; i < dObj.ChartTicks.Count; i++)
               {
                  TickQuote T = dObj.ChartTicks[i];

                  // Both the range filter and the emitted "t" value use the ChartToOrig result,
                  // not the raw QuoteTime. Comparisons are in DateTime ticks of 100 ns.
                  long OrigTime = dObj.ChartToOrig(T.QuoteTime);
                  if (OrigTime < startDate.Ticks) continue;
                  if (OrigTime > endDate.Ticks) break;
                  // TradesOnly drops entries with zero volume, keeping only ticks that carry a
                  // traded size.
                  if (TradesOnly && T.Volume == 0) continue;

                  JObject t = new JObject();
                  t["t"] = new DateTime(OrigTime);
                  // Bid and ask keys are left out when their value is zero, so clients must handle
                  // missing "b" and "a". Prices and sizes are narrowed to float and may lose
                  // precision.
                  if (T.Bid != 0) t["b"] = Convert.ToSingle(T.Bid);
                  if (T.Ask != 0) t["a"] = Convert.ToSingle(T.Ask);
                  t["p"] = Convert.ToSingle(T.Price);
                  t["s"] = Convert.ToSingle(T.Volume);
                  // "bf" appears only on ticks flagged IsOHLC and is otherwise absent, never
                  // false.
                  if (T.IsOHLC) t["bf"] = true;
                  ticks.Add(t);
               }
            }
            else
            {
               // In last-few mode, ticks newer than endDate are skipped and the count drops only
               // for ticks that were actually added. A TradesOnly-skipped tick therefore does not
               // count toward LastFew.
               for (int i = dObj.ChartTicks.Count - 1; i >= 0; i--)
               {
                  TickQuote T = dObj.ChartTicks[i];

                  long OrigTime = dObj.ChartToOrig(T.QuoteTime);
                  if (OrigTime > endDate.Ticks) continue;
                  if (TradesOnly && T.Volume == 0) continue;

                  JObject t = new JObject();
                  t["t"] = new DateTime(OrigTime);
                  if (T.Bid != 0) t["b"] = Convert.ToSingle(T.Bid);
                  if (T.Ask != 0) t["a"] = Convert.ToSingle(T.Ask);
                  t["p"] = Convert.ToSingle(T.Price);
                  t["s"] = Convert.ToSingle(T.Volume);
                  if (T.IsOHLC) t["bf"] = true;
                  ticks.Add(t);
                  LastFew--;
                  if (LastFew == 0) break;
               }
            }
         }
         finally
         {
            // Ensure deletion of temp chart data object
            if (dObj != null)
            {
               // Kill runs before Dispose. Both run on every exit path, including the no-timeframe
               // return and exceptions.
               dObj.Kill();
               dObj.Dispose();
            }
         }

         return ticks;
      }
      #endregion

      #region _processGetHistIntraday------------------
      /// <summary>
      /// Same two scan modes as _processGetHistTicks, but over candles with o, h, l, c and v.
      /// Candle width is freq minutes: freq = 5 gives 5 × 600000000 = 3,000,000,000 ticks, which is
      /// five minutes. Convert.ToInt32 rounds a fractional decimal to the nearest even integer, so
      /// 2.5 becomes 2 and 3.5 becomes 4.
      /// </summary>
      private JArray _processGetHistIntraday(SymbolData symdata, DateTime startDate, DateTime endDate, decimal freq, Boolean RTH, int LastFew, out string err)
      {
         JArray ticks = new JArray();
         err = null;

         ChartDataObject dObj = null;

         try
         {
            // Create temp chart data object
            dObj = new ChartDataObject("APIHTTP1", symdata, true);
            // Made the chart process the latest TF data
            dObj.TimeframeID = symdata.TimeFrameID;
            // The precondition matches the tick method: with no timeframe, it returns null with
            // err set.
            if (String.IsNullOrEmpty(dObj.TimeframeID))
            {
               err = "Symbol " + symdata.Symbol + " has no timeframe!";
               return null;
            }
            // No need for bid/ask data
            dObj.NeedsBidAsk = false;
            // Get the latest if we can
            dObj.NumDays = MTSettings.MaxStoredDays;
            // Necessary to get candles
            dObj.ChartType = MTChartType.Candle;
            // freq is in minutes
            dObj.CandleSize = Convert.ToInt32(freq) * 600000000L;
            // RTH selects regular hours only. Otherwise overnight candles are included as well.
            dObj.ShowExtendedHours = RTH ? ChartExtendedHoursDisplay.Never : ChartExtendedHoursDisplay.Overnight;
            dObj.ForceIgnoreBreaks = true;
            dObj.FullRecalc(true);

            // Pull it out
            if (LastFew <= 0)
            {
               for (int i = 0; i < dObj.ChartCandles.Count; i++)
               {
                  ChartCandle C = dObj.ChartCandles[i];

                  // Filtering uses OrigTimestamp as ticks, while the emitted "t" is its DateTime
                  // form DTOrigTimeStamp. The break assumes candles are in ascending time order.
                  if (C.OrigTimestamp < startDate.Ticks) continue;
                  if (C.OrigTimestamp > endDate.Ticks) break;
                  JObject t = new JObject();
                  t["t"] = C.DTOrigTimeStamp;
                  t["o"] = Convert.ToSingle(C.Open);
                  t["h"] = Convert.ToSingle(C.High);
                  t["l"] = Convert.ToSingle(C.Low);
                  t["c"] = Convert.ToSingle(C.Close);
                  // Volume is written with its own type, unlike the prices, which are converted to
                  // float.
                  t["v"] = C.Volume;
                  ticks.Add(t);
               }
            }
            else
            {
               for (int i = dObj.ChartCandles.Count - 1; i >= 0; i--)
               {
                  ChartCandle C = dObj.ChartCandles[i];

                  // Backward scan: candles after endDate are skipped, startDate is ignored, and
                  // output is newest first until LastFew candles are collected.
                  if (C.OrigTimestamp > endDate.Ticks) continue;
                  JObject t = new JObject();
                  t["t"] = C.DTOrigTimeStamp;
                  t["o"] = Convert.ToSingle(C.Open);
                  t["h"] = Convert.ToSingle(C.High);
                  t["l"] = Convert.ToSingle(C.Low);
                  t["c"] = Convert.ToSingle(C.Close);
                  t["v"] = C.Volume;
                  ticks.Add(t);
                  LastFew--;
                  if (LastFew == 0) break;
               }
            }
         }
         finally
         {
            // Ensure deletion of temp chart data object
            if (dObj != null)
            {
               dObj.Kill();
               dObj.Dispose();
            }
         }

         return ticks;
      }
      #endregion

      #region _processGetHistEOD------------------
      /// <summary>
      /// Returns daily-or-longer candles from non-intraday data. Unlike the intraday methods, it
      /// has no timeframe check and no err output. FreqType picks the unit and freq the count. For
      /// example, "W" with freq 2 asks for two-week candles. LastFew works as in the other history
      /// methods.
      /// </summary>
      private JArray _processGetHistEOD(SymbolData symdata, DateTime startDate, DateTime endDate, string FreqType, int LastFew, decimal freq, Boolean AdjustDiv)
      {
         JArray ticks = new JArray();

         ChartDataObject dObj = null;

         try
         {
            // Create temp chart data object
            dObj = new ChartDataObject("APIHTTP2", symdata, true);
            // Use historical (non-intraday) data
            dObj.Intraday = false;
            // Get the latest if we can
            dObj.NumDays = 99999;
            // Bid/ask data is not needed for candles, so it is turned off before the
            // recalculation.
            dObj.NeedsBidAsk = false;
            dObj.ChartType = MTChartType.Candle;
            // Dividend adjustment is set before FullRecalc so the computed candles reflect it.
            dObj.AdjustDividends = AdjustDiv;

            // Matching is case-sensitive and exact. Any other value, such as "d" or null, matches
            // no case and leaves HistCandleSize at whatever ChartDataObject already holds.
            switch (FreqType)
            {
               case "D":
                  dObj.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Days);
                  break;
               case "W":
                  dObj.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Weeks);
                  break;
               case "M":
                  dObj.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Months);
                  break;
               case "Q":
                  dObj.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Quarter);
                  break;
               case "Y":
                  dObj.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Years);
                  break;
            }

            // FullRecalc must follow every setting above, since the candle list read below comes
            // from this call.
            dObj.FullRecalc(true);

            // Pull it out
            if (LastFew <= 0)
            {
               for (int i = 0; i < dObj.ChartCandles.Count; i++)
               {
                  ChartCandle C = dObj.ChartCandles[i];

                  // Range mode keeps candles whose OrigTimestamp is between startDate and endDate.
                  // It stops at the first one past endDate.
                  if (C.OrigTimestamp < startDate.Ticks) continue;
                  if (C.OrigTimestamp > endDate.Ticks) break;
                  JObject t = new JObject();
                  t["t"] = C.DTOrigTimeStamp;
                  t["o"] = Convert.ToSingle(C.Open);
                  t["h"] = Convert.ToSingle(C.High);
                  t["l"] = Convert.ToSingle(C.Low);
                  t["c"] = Convert.ToSingle(C.Close);
                  t["v"] = C.Volume;
                  ticks.Add(t);
               }
            }
            else
            {
               for (int i = dObj.ChartCandles.Count - 1; i >= 0; i--)
               {
                  ChartCandle C = dObj.ChartCandles[i];

                  // Last-few mode returns up to LastFew candles at or before endDate, newest
                  // first.
                  if (C.OrigTimestamp > endDate.Ticks) continue;
                  JObject t = new JObject();
                  t["t"] = C.DTOrigTimeStamp;
                  t["o"] = Convert.ToSingle(C.Open);
                  t["h"] = Convert.ToSingle(C.High);
                  t["l"] = Convert.ToSingle(C.Low);
                  t["c"] = Convert.ToSingle(C.Close);
                  t["v"] = C.Volume;
                  ticks.Add(t);
                  LastFew--;
                  if (LastFew == 0) break;
               }
            }
         }
         finally
         {
            // Ensure deletion of temp chart data object
            if (dObj != null)
            {
               // The temporary chart object is released on every path, including exceptions.
               dObj.Kill();
               dObj.Dispose();
            }
         }

         return ticks;
      }
      #endregion

      #region NotifyFromTradeWindow------------------
      /// <summary>
      /// Identifier is split at "//": the part before is the API session ID and the part after is
      /// sent as the session type. Nothing is queued when the ID part is empty or no session is
      /// found for it.
      /// </summary>
      public new void NotifyFromTradeWindow(string Identifier, string Which, HttpStatusCode statuscode, string Notify)
      {
         // See if this is from CPT or API
         string SessionType = Identifier.SubstringAfter ("//");
         string SID = Identifier.SubstringBefore("//");

         if (!String.IsNullOrEmpty(SID))
         {
            APIServerSession apiSess = null;
            // When the lookup fails, the method returns without queuing any message.
            if (!GetServerSession("NotifyFromTradeWindow", SID, null, out apiSess))
               return;
            // The session is locked while its XMLFormat is read and the "tradeCommandFromHotkey"
            // message is queued, so both reflect one consistent session state.
            lock (apiSess)
            {
               APICommQueue.OutMessage.Add(new CommQueueItem(((APIServerSession)apiSess).XMLFormat, SID, JSONResponse(((APIServerSession)apiSess).XMLFormat, "tradeCommandFromHotkey", Which,
                  statuscode, Notify, SessionType, null, null), false));
            }

         }
      }
      #endregion

      /// <summary>
      /// Validates an option chain request in order: required parameters, the return kind, a
      /// streamer that supports option chains, a streamer active in this session and connected, and
      /// a single symbol. Each failed check queues a fail reply and returns false. The exception is
      /// a failed session lookup, which returns false directly.
      /// </summary>
      public Boolean ProcessGetOptions(string cmd, string reqID, CommQueueItem item, JObject JSON, bool OnlyCheckParameters = false)
      {
         DateTime StartDT = JSONUtil.GetJPropertyDateTime(JSON, "startDate", new DateTime());
         DateTime EndDT = JSONUtil.GetJPropertyDateTime(JSON, "endDate", MTUtil.UtcNowSynced.AddDays(8000));
         double FromStrike = JSONUtil.GetJPropertyDouble(JSON, "fromStrike", 0);
         double ToStrike = JSONUtil.GetJPropertyDouble(JSON, "toStrike", 0);
         // streamerID defaults to null, and a null ID cannot match any site or streamer below.
         string StreamerID = JSONUtil.GetJPropertyString(JSON, "streamerID", null);

         string Return = JSONUtil.GetJPropertyString(JSON, "return");
         // HasParameters yields a reason string when a listed parameter is absent. The pattern
         // match is true only for a non-null reason, which is sent back as a 400.
         if (HasParameters("sym,return,streamerID", JSON) is string reason)
         {
             APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, reason, reqID), false));
             return false;
         }

         // The comparison is case-sensitive. The chosen value also becomes part of the
         // subscription record name built below.
         if (Return != "ExpirationStrikes" && Return != "StrikeExpirations")
         {
             APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "return parameter can only be ExpirationStrikes or StrikeExpirations", reqID), false));
             return false;
         }

         // Make sure that the feed is active
         List<SiteSettingsGeneric> siteList = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.OptionChains);
         // The streamer must appear among the sites that offer option chains. Otherwise the reply
         // is 503.
         int fi = siteList.FindIndex(a => a.ID == StreamerID);
         if (fi == -1)
         {
             APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.ServiceUnavailable, "Streamer " + StreamerID + " cannot get option chains.", reqID), false));
             return false;
         }

         // Check if the session has it
         APIServerSession sess = null;
         if (!GetServerSession("ProcessGetOptions", item.SessionID, JSON, out sess))
            return false;
         int fis;
         PRIRONOR.Streamer.Streamer chstreamer;
         lock (sess)
         {
            // The session lock covers only the search in ActiveStreamers. The state check below
            // reads the streamer after the lock is released.
            if ((fis = sess.ActiveStreamers.FindIndex(a => a.StreamerID == StreamerID)) == -1)
            {
               APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Streamer " + StreamerID + " needs to be activated first.", reqID), false));
               return false;
            }
            chstreamer = sess.ActiveStreamers[fis];
         }
         // Ensure that it's is running properly
         if (chstreamer.State != StreamerStates.Connected)
         {
             APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Streamer " + StreamerID + " is not active.", reqID), false));
             return false;
         }

         // Can only request 1 symbol at a time
         List<string> reqSyms = JSONUtil.GetJArrayOrCSV(JSON, "sym");
         // More than one symbol gives a 400, because one subscription and one chain request are
         // made per call.
         if (reqSyms.Count > 1)
         {
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "can only specify one symbol", reqID), false));
            return false;
         }

         // In check-only mode it returns true once every check above passes, before any
         // subscription, reply or chain request.
         if (OnlyCheckParameters)
           return true;

         // forceRefresh is read and then removed, so the JSON stored with the subscription no
         // longer carries it.
         var forceRef = JSONUtil.GetJPropertyBoolean(JSON, "forceRefresh", false);
         JSON.Remove("forceRefresh");

         // Check if there's currently a record OR if the call is already running, and
         // report it if that's the case.
         JObject jsonCopy = null;
         // The request is kept as a separate JObject so OnReceivedOptionChain can later read
         // startDate, endDate, fromStrike and toStrike from it.
         jsonCopy = new JObject(JSON);

         // The record name is "OC" + Return, giving "OCExpirationStrikes" or
         // "OCStrikeExpirations", which are the names OnReceivedOptionChain looks up. A false
         // result means a matching subscription is already pending, and the client gets status
         // 429.
         if (!sess.AddSymSub(StreamerID, reqSyms[0], "OC"+Return, false, reqID, Return, /* Contract */ null, /* PassedJSON */ jsonCopy, /* PassedQueueItem */ item))
         {
             string res1 = "Already requested option chain for symbol " + reqSyms[0] + ", on streamer " + StreamerID;
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", (HttpStatusCode)429, res1, reqID), false));
         }
         else
         {
            // On success the client gets an immediate "started" acknowledgement. The chain itself
            // arrives later as a separate getOptionChain message.
            JObject retData = new JObject();
            retData["action"] = "started";
            retData["return"] = Return;
            retData["sym"] = reqSyms[0];

            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, retData, reqID), false));
         }

         // The chain is requested in both branches. StreamerID is passed by ref, so the callee may
         // change the local value. Results come back through OnReceivedOptionChain.
         MTSettings.OptionChains.RequestOptionChain(reqSyms[0], new OptionChainNotifyHandler(OnReceivedOptionChain), ref StreamerID, forceRef);

         return true;
      }

      /// <summary>
      /// Handles an arriving option chain for args.Symbol. If the chain cannot be fetched, every
      /// session with a pending subscription for that symbol gets a fail reply and loses both kinds
      /// of subscription. Otherwise each pending subscription gets a reply grouped by expiration or
      /// by strike, filtered by its own stored request, and is removed.
      /// </summary>
      private void OnReceivedOptionChain(OptionChainNotifyEventArgs args)
      {
         if (args.Symbol == null)
            return;
         // Manage the received option chain as a StrikeExpirations object            
         OptionChain optChain = MTSettings.OptionChains.GetOptionChain(args.Symbol, true);

         // Failed
         if (optChain == null)
         {
            // Send error message to client
            lock (APISessions.SessionLock)
            {
               // The session dictionary is walked under APISessions.SessionLock so sessions cannot
               // be added or removed during the walk.
               foreach (KeyValuePair<string, APIServerSession> ses in APISessions.wsSessions)
               {
                  APIServerSession sessio = ses.Value;

                  // Find out if there are clients that have subscribed to the option sub records, and 
                  // notify them of the results
                  Dictionary<string, APIServerSession.SessionSymbolSub> ss2 = sessio.GetSubsWithSubRecord("*", "OCExpirationStrikes", "OCStrikeExpirations");

                  if (ss2 != null && ss2.Count > 0)
                  {
                     foreach (KeyValuePair<string, APIServerSession.SessionSymbolSub> optsub in ss2)
                     {
                        // The subscription dictionary is keyed by symbol, so only entries for the
                        // arriving symbol are answered.
                        if (optsub.Key == args.Symbol)
                        {
                           CommQueueItem item = optsub.Value.PassedQueueItem;
                           APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, ses.Key, JSONResponse(item.IsXML, "getOptionChain", "fail", HttpStatusCode.BadRequest, "Didn't get the chain for " + optsub.Key, optsub.Value.ReqID), false));
                           // Both record kinds are removed so that no further reply is sent for
                           // this symbol.
                           sessio.RemoveAllSymSubs(optsub.Key, "OCExpirationStrikes");
                           sessio.RemoveAllSymSubs(optsub.Key, "OCStrikeExpirations");
                        }
                     }
                  }
               }
            }
            return;
         }         

         // Loop through all of the sessions that have this symbol and have an option chain subscribed to it
         JObject reply1 = null, reply2 = null;

         lock (APISessions.SessionLock)
         {
            foreach (KeyValuePair<string, APIServerSession> ses in APISessions.wsSessions)
            {
               // The k = 0 pass handles "OCExpirationStrikes", grouping by expiration. The k = 1
               // pass handles "OCStrikeExpirations", grouping by strike.
               for (int k = 0 ; k < 2 ; k++)
               {
                  APIServerSession sessio = ses.Value;

                  // Find out if there are clients that have subscribed to the option chain records
                  Dictionary<string, APIServerSession.SessionSymbolSub> ss2 = sessio.GetSubsWithSubRecord("*", (k == 0) ? "OCExpirationStrikes" : "OCStrikeExpirations");

                  if (ss2 != null && ss2.Count > 0)
                  {
                     foreach (KeyValuePair<string, APIServerSession.SessionSymbolSub> ses2 in ss2)
                     {
                        if (ses2.Key == args.Symbol)
                        {
                           // The subscription is removed before its reply is built, which makes
                           // each request answer once.
                           sessio.RemoveAllSymSubs(ses2.Key, (k == 0) ? "OCExpirationStrikes" : "OCStrikeExpirations");
                           // Compute the reply array
                           JObject reply = (k == 0) ? reply1 : reply2;
                           if (reply == null)
                           {
                              JObject fld = ses2.Value.PassedJSON;
                              // When a filter is missing, the defaults let everything through: the
                              // earliest DateTime, now plus 8000 days, strike 0 and
                              // decimal.MaxValue.
                              DateTime StartDT = JSONUtil.GetJPropertyDateTime(fld, "startDate", new DateTime());
                              DateTime EndDT = JSONUtil.GetJPropertyDateTime(fld, "endDate", MTUtil.UtcNowSynced.AddDays(8000));
                              decimal FromStrike = JSONUtil.GetJPropertyDecimal(fld, "fromStrike", 0);
                              decimal ToStrike = JSONUtil.GetJPropertyDecimal(fld, "toStrike", decimal.MaxValue);

                              reply = new JObject();

                              reply["sym"] = args.Symbol;

                              if (k == 0)
                              {
                                 // Only contracts whose CallPut is true pass, within the date and
                                 // strike bounds. They are sorted by expiration, and OrderBy is
                                 // stable, so strikes within an expiration keep the chain's order.
                                 List<MTSymbolContract> options = optChain.Options.Where(O => (O.CallPut) && (O.ExpireDate >= StartDT && O.ExpireDate <= EndDT) && (O.StrikePrice >= FromStrike && O.StrikePrice <= ToStrike)).OrderBy(O => O.ExpireDate).ToList();
                                 DateTime lastExp = new DateTime();
                                 JArray curStrikes = new JArray();
                                 JArray expirations = new JArray();
                                 JArray symbols = new JArray();
                                 foreach (var O in options)
                                 {
                                    // A group is closed when the expiration changes after the
                                    // first contract, since lastExp.Ticks is 0 before any contract
                                    // is seen. For example, contracts E1/100, E1/105, E2/100 give
                                    // [{E1, strikes [100,105]}, {E2, strikes [100]}].
                                    if (O.ExpireDate != lastExp && lastExp.Ticks > 0)
                                    {
                                       if (curStrikes != null)
                                       {
                                          JObject last1 = new JObject();
                                          last1["expiration"] = lastExp;
                                          last1["strikes"] = curStrikes;
                                          last1["optionSymbols"] = symbols;

                                          expirations.Add(last1);
                                          curStrikes = new JArray();
                                          symbols = new JArray();
                                       }
                                    }

                                    curStrikes.Add(O.StrikePrice);
                                    // optionSymbols runs parallel to strikes, one system symbol
                                    // per strike in the same position.
                                    symbols.Add(O.GetSystemSymbol());
                                    lastExp = O.ExpireDate;
                                 }

                                 // The last open group is flushed here. When no contract passes
                                 // the filters, "expirations" is an empty array.
                                 if (lastExp.Ticks > 0 && curStrikes.Count > 0)
                                 {
                                    JObject asf = new JObject();
                                    asf["expiration"] = lastExp;
                                    asf["strikes"] = curStrikes;
                                    asf["optionSymbols"] = symbols;

                                    expirations.Add(asf);
                                 }

                                 reply["expirations"] = expirations;
                              }
                              else
                              {
                                 // Same filter, but sorted by strike so that contracts sharing a
                                 // strike are adjacent.
                                 List<MTSymbolContract> options = optChain.Options.Where(O => (O.CallPut) && (O.ExpireDate >= StartDT && O.ExpireDate <= EndDT) && (O.StrikePrice >= FromStrike && O.StrikePrice <= ToStrike)).OrderBy(O => O.StrikePrice).ToList();
                                 decimal lastStrike = 0;
                                 JArray curDates = new JArray();
                                 JArray strikes = new JArray();
                                 JArray symbols = new JArray();
                                 foreach (var O in options)
                                 {
                                    // A group is closed when the strike changes after a positive
                                    // lastStrike. For example, 100/E1, 100/E2, 105/E1 give [{100,
                                    // expirations [E1,E2]}, {105, expirations [E1]}].
                                    if (O.StrikePrice != lastStrike && lastStrike > 0)
                                    {
                                       if (curDates != null)
                                       {
                                          JObject as1 = new JObject();
                                          as1["strike"] = lastStrike;
                                          as1["expirations"] = curDates;
                                          as1["optionSymbols"] = symbols;

                                          strikes.Add(as1);
                                          curDates = new JArray();
                                          symbols = new JArray();
                                       }
                                    }

                                    curDates.Add(O.ExpireDate);
                                    symbols.Add(O.GetSystemSymbol());
                                    lastStrike = O.StrikePrice;
                                 }

                                 // The final group is flushed here. With no matching contracts,
                                 // "strikes" is an empty array.
                                 if (lastStrike != 0 && curDates.Count > 0)
                                 {
                                    JObject asdf = new JObject();
                                    asdf["strike"] = lastStrike;
                                    asdf["expirations"] = curDates;
                                    asdf["optionSymbols"] = symbols;

                                    strikes.Add(asdf);
                                 }

                                 reply["strikes"] = strikes;
                              }
                           }
                           // The reply uses the stored queue item's format and the subscription's
                           // ReqID, so the client can match it to its original request.
                           CommQueueItem item = ses2.Value.PassedQueueItem;
                           APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, ses.Key, JSONResponse(item.IsXML, "getOptionChain", "OK", HttpStatusCode.OK, reply, ses2.Value.ReqID), false));  
                        }
                     }
                  }
               }
            }
         }
      }
   }
}
