/*
 * Defines three connections over a shared BaseConn. IhConn replays bars and trades and watches
 * bars as they complete, MdConn watches one instrument's market data, and PnlConn asks for or
 * watches an account's profit/loss. Each public call checks its arguments and that PRO_oOse is
 * set, then builds an OMNM request or a keyed watch and hands it to PRO_oOse with a callback
 * object and a context. The callback classes turn each reply into an info record and pass it to
 * the matching REngine invoke method; request callbacks also report the end of the request and
 * remove it. A history request first needs the instrument's price reference data: if that is
 * missing, the data is requested with the HistoryRqCtx attached, and its redo() repeats the
 * original call. Subscriptions are kept in per-connection dictionaries under a lock, so a second
 * subscribe with the same key is refused until the first is undone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.rapi
{
    /// <summary>
    /// Connection for history: bar and trade replays, and bar watches.
    /// </summary>
    internal class IhConn : BaseConn
    {
        public override string Description() { return "Ih connection"; }
        public override ConnectionId ConnectionId { get { return ConnectionId.History; } }
        /// <summary>
        /// One callback object of each kind serves every request and watch on this connection; the
        /// context passed with each call tells them apart.
        /// </summary>
        public IhConn(REngine oEngine, string sName) : base(oEngine, sName)
        {
            PRO_oHistoryRqCb = new HistoryRqCb(this);
            PRO_oBarWatchCb = new BarWatchCb(this);
        }

        protected internal HistoryRqCb PRO_oHistoryRqCb;
        protected internal BarWatchCb PRO_oBarWatchCb;
        /// <summary>
        /// Keyed by Utils.getHash(exchange, symbol) + "|" + the bar type name, so each instrument
        /// can hold one watch per bar type.
        /// </summary>
        private readonly Dictionary<string, WatchInfo> PRI_oBarWatches = new Dictionary<string, WatchInfo>();

        /// <summary>The bar type as the history service names it.</summary>
        internal static string barTypeName(BarType eType)
        {
            // Any BarType not listed, minute included, falls to BAR_TYPE_MINUTE; for example
            // BarType.Tick gives GET_SINGLE_TICKS_BAR_TYPE and BarType.Daily gives BAR_TYPE_DAILY.
            switch (eType)
            {
                case BarType.Daily: return Constants.BAR_TYPE_DAILY;
                case BarType.Weekly: return Constants.BAR_TYPE_WEEKLY;
                case BarType.Second: return Constants.BAR_TYPE_SECOND;
                case BarType.Tick: return Constants.GET_SINGLE_TICKS_BAR_TYPE;
                default: return Constants.BAR_TYPE_MINUTE;
            }
        }

        /// <summary>
        /// True when the instrument's price reference data is on hand; otherwise it is asked for
        /// and the request runs again (oRedo) once it arrives.
        /// </summary>
        private bool havePrd(string sExchange, string sSymbol, BaseRqCtx oRedo)
        {
            PriceRefData oPrd; TickSizeTable oTst; int iErr; bool bNeedPrd, bNeedTst;
            // Only iErr and bNeedPrd decide the outcome here; an error code other than NO_ERROR is
            // thrown as an OM error.
            PRO_oEngine.verifyPrd(sExchange, sSymbol, out oPrd, out oTst, out iErr, out bNeedPrd, out bNeedTst);
            if (iErr != ErrorIds.NO_ERROR)
                throw OMErrors.OMcreate(iErr, this, "havePrd");
            if (!bNeedPrd)
                return true;
            // The waiting request travels inside the new context, so it can run again once the
            // data arrives.
            PRO_oEngine.priceRefData(new PriceRefDataRqCtx(oRedo, oPrd));
            // False makes the caller return without sending; the history request goes out only on
            // the later redo.
            return false;
        }

        /// <summary>Replays the bars of an instrument between two times.</summary>
        public void getBars(ReplayBarParams oParams)
        {
            // A null params object or an empty exchange or symbol is INVALID_ARG; a null PRO_oOse
            // means the connection has not started.
            if (oParams == null || string.IsNullOrEmpty(oParams.Exchange) || string.IsNullOrEmpty(oParams.Symbol))
                throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "getBars");
            if (PRO_oOse == null)
                throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "getBars");
            // The context holds every argument needed to repeat the call, because havePrd may
            // defer it.
            HistoryRqCtx oCtx = new HistoryRqCtx(this, oParams.Exchange, oParams.Symbol, oParams.StartSsboe, oParams.EndSsboe, oParams.Context);
            // A non-null PRO_oBarParams marks this as a bar request; redo and HistoryRqCb branch
            // on it.
            oCtx.PRO_oBarParams = oParams;
            if (!havePrd(oParams.Exchange, oParams.Symbol, oCtx))
                return;
            // Field 0 carries the request name.
            OMNM oRq = new OMNM();
            oRq.OMaddData(0, Constants.REPLAY_BARS_RQ);
            oRq.OMaddData(FieldIds.EXCHANGE, oParams.Exchange);
            oRq.OMaddData(FieldIds.SYMBOL, oParams.Symbol);
            oRq.OMaddData(FieldIds.MNM_DATA_BAR_TYPE, barTypeName(oParams.Type));
            // Minutes are sent as seconds, for example SpecifiedMinutes 5 is sent as "300"; the
            // invariant culture keeps the digits independent of the current culture.
            oRq.OMaddData(FieldIds.MNM_DATA_BAR_SPECIFIED_SECS, (oParams.SpecifiedMinutes * 60).ToString(System.Globalization.CultureInfo.InvariantCulture));
            oRq.OMaddData(FieldIds.FILL_START_TIME, oParams.StartSsboe.ToString(System.Globalization.CultureInfo.InvariantCulture));
            oRq.OMaddData(FieldIds.FILL_END_TIME, oParams.EndSsboe.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Each reply reaches PRO_oHistoryRqCb together with oCtx.
            PRO_oOse.addRq(oRq, PRO_oHistoryRqCb, oCtx);
        }

        /// <summary>Replays the trades of an instrument between two times.</summary>
        public void rothTrade(string sExchange, string sSymbol, int iStartSsboe, int iEndSsboe, object oContext)
        {
            if (string.IsNullOrEmpty(sExchange) || string.IsNullOrEmpty(sSymbol))
                throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "rothTrade");
            if (PRO_oOse == null)
                throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "rothTrade");
            // PRO_oBarParams stays null, so redo and the callback treat this as a trade replay.
            HistoryRqCtx oCtx = new HistoryRqCtx(this, sExchange, sSymbol, iStartSsboe, iEndSsboe, oContext);
            if (!havePrd(sExchange, sSymbol, oCtx))
                return;
            OMNM oRq = new OMNM();
            oRq.OMaddData(0, Constants.REPLAY_TRADES_RQ);
            oRq.OMaddData(FieldIds.EXCHANGE, sExchange);
            oRq.OMaddData(FieldIds.SYMBOL, sSymbol);
            oRq.OMaddData(FieldIds.FILL_START_TIME, iStartSsboe.ToString(System.Globalization.CultureInfo.InvariantCulture));
            oRq.OMaddData(FieldIds.FILL_END_TIME, iEndSsboe.ToString(System.Globalization.CultureInfo.InvariantCulture));
            PRO_oOse.addRq(oRq, PRO_oHistoryRqCb, oCtx);
        }

        /// <summary>Watches the bars of an instrument as they complete.</summary>
        public void subscribeBar(BarParams oParams)
        {
            if (oParams == null || string.IsNullOrEmpty(oParams.Exchange) || string.IsNullOrEmpty(oParams.Symbol))
                throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeBar");
            if (PRO_oOse == null)
                throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeBar");
            // Computed once so the dictionary key and the watched field value carry the same bar
            // type name.
            string sType = barTypeName(oParams.Type);
            string sKey = Utils.getHash(oParams.Exchange, oParams.Symbol) + "|" + sType;
            lock (PRI_oBarWatches)
            {
                // A watch already held for this instrument and bar type is INVALID_STATE.
                if (PRI_oBarWatches.ContainsKey(sKey))
                    throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeBar");
                int[] aiFlds = { FieldIds.EXCHANGE, FieldIds.SYMBOL, FieldIds.MNM_DATA_BAR_TYPE };
                string[] asVals = { oParams.Exchange, oParams.Symbol, sType };
                // oParams is the watch context; BarWatchCb casts it back to BarParams to read its
                // Context.
                PRI_oBarWatches.Add(sKey, PRO_oOse.addWatch(aiFlds, asVals, PRO_oBarWatchCb, oParams, false, 0, true, false, true, false));
            }
        }

        public void unsubscribeBar(BarParams oParams)
        {
            // Unlike subscribeBar, a null argument or an unstarted connection is a silent no-op
            // here.
            if (oParams == null || PRO_oOse == null)
                return;
            // The key must be built exactly as subscribeBar builds it, or the entry is not found.
            string sKey = Utils.getHash(oParams.Exchange, oParams.Symbol) + "|" + barTypeName(oParams.Type);
            WatchInfo oWatch;
            lock (PRI_oBarWatches)
            {
                if (!PRI_oBarWatches.TryGetValue(sKey, out oWatch))
                    return;
                // The entry is taken out under the lock, and removeWatch runs after the lock is
                // released.
                PRI_oBarWatches.Remove(sKey);
            }
            PRO_oOse.removeWatch(oWatch);
        }
    }

    /// <summary>
    /// Connection for market data; subscribe and unsubscribe manage one watch per exchange and
    /// symbol.
    /// </summary>
    internal class MdConn : BaseConn
    {
        public override string Description() { return "Md connection"; }
        public override ConnectionId ConnectionId { get { return ConnectionId.MarketData; } }
        public MdConn(REngine oEngine, string sName) : base(oEngine, sName)
        {
            PRO_oNewWatchCb = new NewWatchCb(this);
        }
        protected internal NewWatchCb PRO_oNewWatchCb;
        /// <summary>
        /// Keyed by Utils.getHash(exchange, symbol); the value keeps the watch so unsubscribe can
        /// remove it.
        /// </summary>
        private readonly Dictionary<string, SymWatchCtx> PRI_oSubs = new Dictionary<string, SymWatchCtx>();
        /// <summary>Key fields of a subscription by underlying: underlying symbol, exchange and product reference.</summary>
        protected internal static readonly int[] PRO_aiOuxsKeyFlds = { 1026, 10101, 67 };
        
        protected internal static string PRO_sClearOrderBook;
        public void auxRefData(string sExchange, string sSymbol, object oContext)
        {
        }
        public void getVolumeAtPrice(string sExchange, string sSymbol, object oContext)
        {
        }
        public void isThereAnAggregator()
        {
        }
        public void mrvBinaryContract(string sExchange, string sProductCode, object oContext)
        {
        }
        public void mrvEquityOptionStrategy(string sExchange, string sUnderlying, string sStrategyType, string sExpiration, object oContext)
        {
        }
        public void mrvOption(string sExchange, string sProduct, string sExpirationCCYYMM, object oContext)
        {
        }
        public void mrvRefData(string sExchange, string sSymbol, object oContext)
        {
        }
        public void mrvStrategy(string sExchange, string sSymbol, object oContext)
        {
        }
        public void mrvStrategyEx(string sExchange, string sProduct, string sStrategyType, string sExpirationCCYYMM, object oContext)
        {
        }
        public void mrvUnderlying(string sUnderlying, string sExchange, string sExpiration, object oContext)
        {
        }
        public void rebuildBook(string sExchange, string sSymbol, object oContext)
        {
        }
        public void rebuildDboBook(string sExchange, string sSymbol, double dPrice, object oContext)
        {
        }
        public void selectOncni(string sExchange, ReadOnlyCollection<SearchTerm> oTerms, object oContext)
        {
        }
        /// <summary>
        /// Watches an instrument's market data (exchange and symbol); the image and each update go
        /// to the callbacks the flags choose.
        /// </summary>
        public void subscribe(string sExchange, string sSymbol, SubscriptionFlags eFlags, object oContext)
        {
            if (string.IsNullOrEmpty(sExchange) || string.IsNullOrEmpty(sSymbol))
                throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribe");
            if (PRO_oOse == null)
                throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribe");
            // The same hash is built by unsubscribe to find the entry.
            string sKey = Utils.getHash(sExchange, sSymbol);
            SymWatchCtx oCtx = new SymWatchCtx(new string[] { sExchange, sSymbol }, eFlags, oContext);
            // The entry is added before the watch exists, so a concurrent subscribe to the same
            // instrument is rejected inside the lock.
            lock (PRI_oSubs)
            {
                if (PRI_oSubs.ContainsKey(sKey))
                    throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribe");
                PRI_oSubs.Add(sKey, oCtx);
            }
            // The watch keys on SymWatchCtx.KeyFlds (exchange, symbol) with KeyData, and oCtx
            // itself is the context NewWatchCb receives.
            oCtx.Watch = PRO_oOse.addWatch(oCtx.KeyFlds, oCtx.KeyData, PRO_oNewWatchCb, oCtx, false, 0, true, false, true, false);
        }
        public void subscribeByUnderlying(string sUnderlying, string sExchange, string sExpiration, SubscriptionFlags eFlags, object oContext)
        {
        }
        public void subscribeDbo(string sExchange, string sSymbol, double dPrice, object oContext)
        {
        }
        /// <summary>
        /// No argument check; an instrument that is not subscribed simply returns.
        /// </summary>
        public void unsubscribe(string sExchange, string sSymbol)
        {
            SymWatchCtx oCtx;
            lock (PRI_oSubs)
            {
                if (!PRI_oSubs.TryGetValue(Utils.getHash(sExchange, sSymbol), out oCtx))
                    return;
                PRI_oSubs.Remove(Utils.getHash(sExchange, sSymbol));
            }
            // The watch is removed only when the connection has started and the context holds a
            // watch.
            if (PRO_oOse != null && oCtx.Watch != null)
                PRO_oOse.removeWatch(oCtx.Watch);
        }
        public void unsubscribeByUnderlying(string sUnderlying, string sExchange, string sExpiration)
        {
        }
        public void unsubscribeDbo(string sExchange, string sSymbol, double dPrice, object oContext)
        {
        }
    }

    /// <summary>
    /// Connection for profit/loss: a one-off replay per account and an update watch per account.
    /// </summary>
    internal class PnlConn : BaseConn
    {
        public override string Description() { return "Pnl connection"; }
        public override ConnectionId ConnectionId { get { return ConnectionId.PnL; } }
        public PnlConn(REngine oEngine, string sName) : base(oEngine, sName)
        {
            PRO_oPnlRqCb = new PnlRqCb(this);
            PRO_oPnlWatchCb = new PnlWatchCb(this);
        }

        protected internal PnlRqCb PRO_oPnlRqCb;
        protected internal PnlWatchCb PRO_oPnlWatchCb;
        /// <summary>
        /// Keyed by AccountInfo.getHash(); one watch per account.
        /// </summary>
        private readonly Dictionary<string, WatchInfo> PRI_oPnlWatches = new Dictionary<string, WatchInfo>();

        /// <summary>Asks for an account's current positions and profit/loss.</summary>
        public void rmsCalcPnl(AccountInfo oAccount, object oContext)
        {
            // A null account or an empty AccountId is INVALID_ARG; the FCM and IB ids are sent as
            // they stand.
            if (oAccount == null || string.IsNullOrEmpty(oAccount.AccountId))
                throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "rmsCalcPnl");
            if (PRO_oOse == null)
                throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "rmsCalcPnl");
            OMNM oRq = new OMNM();
            oRq.OMaddData(0, Constants.RMS_CALC_PNL_RQ);
            oRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
            oRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
            oRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
            // PnlRqCtx collects every handle message until the final reply.
            PRO_oOse.addRq(oRq, PRO_oPnlRqCb, new PnlRqCtx(oAccount, oContext));
        }

        /// <summary>Watches an account's profit/loss; its updates go to PnlUpdate.</summary>
        public void subscribePnl(AccountInfo oAccount)
        {
            if (oAccount == null || string.IsNullOrEmpty(oAccount.AccountId))
                throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribePnl");
            if (PRO_oOse == null)
                throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribePnl");
            lock (PRI_oPnlWatches)
            {
                // A second watch on the same account is INVALID_STATE.
                if (PRI_oPnlWatches.ContainsKey(oAccount.getHash()))
                    throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribePnl");
                int[] aiFlds = { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID, FieldIds.MNM_OPEN_POSITION_PNL };
                string[] asVals = { oAccount.FcmId, oAccount.IbId, oAccount.AccountId, "" };
                // The watch context is null; PnlWatchCb does not read it.
                PRI_oPnlWatches.Add(oAccount.getHash(), PRO_oOse.addWatch(aiFlds, asVals, PRO_oPnlWatchCb, null, false, 0, true, false, true, false));
            }
        }

        public void unsubscribePnl(AccountInfo oTmpAcctInfo)
        {
            WatchInfo oWatch;
            lock (PRI_oPnlWatches)
            {
                // A null account or an account without a watch returns without change.
                if (oTmpAcctInfo == null || !PRI_oPnlWatches.TryGetValue(oTmpAcctInfo.getHash(), out oWatch))
                    return;
                PRI_oPnlWatches.Remove(oTmpAcctInfo.getHash());
            }
            // The watch is removed outside the lock, and only if the connection has started.
            if (PRO_oOse != null)
                PRO_oOse.removeWatch(oWatch);
        }

    }

    /// <summary>
    /// Hears a quiet channel from the heartbeat and tells the connection.
    /// </summary>
    internal class Stethoscope : HeartbeatListener
    {
        private readonly BaseConn PRI_oConn;
        public Stethoscope(BaseConn oConn)
        {
            PRI_oConn = oConn;
        }
        public override void quietChannel(long lLastMsgRcvd, OmneChannel oChannel, object oContext)
        {
            PRI_oConn.quietChannel(lLastMsgRcvd, oChannel, oContext);
        }
        public Stethoscope()
        {
        }
    }

    /// <summary>
    /// Context of a market data subscription to one instrument (key: exchange, symbol).
    /// </summary>
    internal class SymWatchCtx : NewWatchCtx
    {
        /// <summary>
        /// Static and shared by all instances; matches the order of KeyData, exchange then symbol.
        /// </summary>
        private static readonly int[] PRI_aiKeyFlds = { FieldIds.MNM_EXCHANGE, FieldIds.MNM_SYMBOL };
        private SubSymCtx PRI_oSymCtx;
        public override int[] KeyFlds { get { return PRI_aiKeyFlds; } }
        public SymWatchCtx(string[] asKeyData, SubscriptionFlags eFlags, object oUserCtx) : base(asKeyData, eFlags, oUserCtx) { }
        /// <summary>
        /// Locks on the instance so two threads cannot both create a SubSymCtx; a second call
        /// throws error 8.
        /// </summary>
        public override SubSymCtx addSymCtx(OMNM oNM)
        {
            lock (this)
            {
                if (PRI_oSymCtx != null)
                    throw OMErrors.OMcreate(8, this, "addSymCtx");
                PRI_oSymCtx = new SubSymCtx();
                // Back link from the symbol context to this subscription.
                PRI_oSymCtx.GobWatchCtx = this;
                return PRI_oSymCtx;
            }
        }
        /// <summary>
        /// oNM is not used; the result is null until addSymCtx has run.
        /// </summary>
        public override SubSymCtx findSymCtx(OMNM oNM)
        {
            return PRI_oSymCtx;
        }
        /// <summary>
        /// On a broken connection the symbol context is reset, but the subscription itself stays.
        /// </summary>
        public override void connBroken()
        {
            if (PRI_oSymCtx != null)
                PRI_oSymCtx.reset();
        }
        protected internal override string buildErrorMsg(int iRpCode)
        {
            // For example, KeyData {"EXA", "SYM"} with code 5 gives "The subscription to EXA SYM
            // has been aborted (error : 5 " followed by the error description and ").".
            return "The subscription to " + KeyData[0] + " " + KeyData[1] + " has been aborted (error : " + iRpCode + " " + OMErrors.OMgetErrorDesc(iRpCode) + ").";
        }
        protected internal override void undo(REngine oEngine, OMNM oNM, int iType)
        {
            // Undoes the subscription by asking the engine to unsubscribe the same exchange and
            // symbol.
            oEngine.unsubscribe(KeyData[0], KeyData[1]);
        }
    }

    /// <summary>
    /// A history request waiting for price reference data: runs again once it arrives.
    /// </summary>
    internal class HistoryRqCtx : BaseRqCtx
    {
        protected internal IhConn PRO_oConn;
        protected internal string PRO_sExch;
        protected internal string PRO_sSym;
        protected internal int PRO_iStartSsboe;
        protected internal int PRO_iEndSsboe;
        protected internal object PRO_oContext;
        protected internal ReplayBarParams PRO_oBarParams;
        public HistoryRqCtx(IhConn oConn, string sExch, string sSym, int iStartSsboe, int iEndSsboe, object oContext)
        {
            PRO_oConn = oConn;
            PRO_sExch = sExch;
            PRO_sSym = sSym;
            PRO_iStartSsboe = iStartSsboe;
            PRO_iEndSsboe = iEndSsboe;
            PRO_oContext = oContext;
        }
        /// <summary>
        /// Calls the public method again, so every check and havePrd run once more; if the data is
        /// still missing, it is requested again.
        /// </summary>
        protected internal override void redo()
        {
            if (PRO_oBarParams != null)
                PRO_oConn.getBars(PRO_oBarParams);
            else
                PRO_oConn.rothTrade(PRO_sExch, PRO_sSym, PRO_iStartSsboe, PRO_iEndSsboe, PRO_oContext);
        }
    }

    /// <summary>
    /// Replies of bar and trade replays: each bar or trade to Bar/TradePrint, the end to
    /// BarReplay/TradeReplay.
    /// </summary>
    internal class HistoryRqCb : BaseRqCb
    {
        public HistoryRqCb(IhConn oConn) : base(oConn) { }
        protected internal override void processRqHndl(OMRequest oRq, OMNM oNM, object oContext)
        {
            HistoryRqCtx oCtx = (HistoryRqCtx)oContext;
            int iCode;
            // Reads the result code from field 32764, the value of
            // ReservedFids.kOseRpCodeEmeraldRqHndl; a nonzero code drops the message.
            Utils.extractInt32(oNM, 32764, 0, 0, out iCode);
            PriceRefData oPrd;
            // A message is also dropped when the engine holds no price reference data for the
            // instrument.
            if (iCode != 0 || !PRO_oEngine.TryGetPrd(Utils.getHash(oCtx.PRO_sExch, oCtx.PRO_sSym), out oPrd))
                return;
            if (oCtx.PRO_oBarParams != null)
            {
                BarInfo oBar = new BarInfo(oNM, oPrd);
                oBar.Context = oCtx.PRO_oContext;
                PRO_oEngine.invokeBarCb(oBar);
            }
            else if (TradeInfo.isMatch(oNM, false))
            {
                TradeInfo oTrade = new TradeInfo(oNM, oPrd, false);
                oTrade.Context = oCtx.PRO_oContext;
                // Marks the print as history so it can be told apart from live trades.
                oTrade.CallbackType = CallbackType.History;
                PRO_oEngine.invokeTradePrintCb(oTrade);
            }
        }
        /// <summary>
        /// The final reply: it reports the original range and context with iRpCode, then removes
        /// the request.
        /// </summary>
        protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode)
        {
            HistoryRqCtx oCtx = (HistoryRqCtx)oContext;
            if (oCtx.PRO_oBarParams != null)
            {
                BarReplayInfo oInfo = new BarReplayInfo();
                oInfo.Exchange = oCtx.PRO_sExch;
                oInfo.Symbol = oCtx.PRO_sSym;
                oInfo.Type = oCtx.PRO_oBarParams.Type;
                oInfo.StartSsboe = oCtx.PRO_iStartSsboe;
                oInfo.EndSsboe = oCtx.PRO_iEndSsboe;
                oInfo.Context = oCtx.PRO_oContext;
                oInfo.RpCode = iRpCode;
                PRO_oEngine.invokeBarReplayCb(oInfo);
            }
            else
            {
                TradeReplayInfo oInfo = new TradeReplayInfo();
                oInfo.Exchange = oCtx.PRO_sExch;
                oInfo.Symbol = oCtx.PRO_sSym;
                oInfo.StartSsboe = oCtx.PRO_iStartSsboe;
                oInfo.EndSsboe = oCtx.PRO_iEndSsboe;
                oInfo.Context = oCtx.PRO_oContext;
                oInfo.RpCode = iRpCode;
                PRO_oEngine.invokeTradeReplayCb(oInfo);
            }
            // Removed only after the replay callback has run.
            removeRq(oRq);
        }
    }

    /// <summary>
    /// Bars of a bar subscription, as they complete.
    /// </summary>
    internal class BarWatchCb : BaseWatchCb
    {
        public BarWatchCb(IhConn oConn) : base(oConn) { }
        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            // Only updates become bars; image and other callback types are ignored.
            if (iType != (int)CallbackType.Update)
                return;
            PriceRefData oPrd;
            // The price reference data is looked up by the message's own exchange and symbol; a
            // NaN FtoqPrice also drops the bar.
            if (!PRO_oEngine.TryGetPrd(Utils.getHash(oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0), oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0)), out oPrd)
                || double.IsNaN(oPrd.FtoqPrice))
                return;
            BarInfo oBar = new BarInfo(oNM, oPrd);
            // oContext is the BarParams that subscribeBar gave to addWatch.
            oBar.Context = ((BarParams)oContext).Context;
            PRO_oEngine.invokeBarCb(oBar);
        }
    }

    /// <summary>
    /// Collects the replies of one rmsCalcPnl call for its final PnlReplay.
    /// </summary>
    internal class PnlRqCtx : BaseRqCtx
    {
        protected internal AccountInfo PRO_oAccount;
        protected internal object PRO_oContext;
        /// <summary>
        /// Filled by processRqHndl; the replay exposes it read-only.
        /// </summary>
        protected internal List<PnlInfo> PRO_oList = new List<PnlInfo>();
        public PnlRqCtx(AccountInfo oAccount, object oContext)
        {
            PRO_oAccount = oAccount;
            PRO_oContext = oContext;
        }
    }

    /// <summary>
    /// Replies of a profit/loss replay: one PnlInfo per account or instrument, then PnlReplay.
    /// </summary>
    internal class PnlRqCb : BaseRqCb
    {
        public PnlRqCb(PnlConn oConn) : base(oConn) { }
        /// <summary>
        /// Each handle message with result code 0 becomes an Image PnlInfo added to the list;
        /// nothing is sent to the user until the end.
        /// </summary>
        protected internal override void processRqHndl(OMRequest oRq, OMNM oNM, object oContext)
        {
            int iCode;
            Utils.extractInt32(oNM, 32764, 0, 0, out iCode);
            if (iCode != 0)
                return;
            PnlRqCtx oCtx = (PnlRqCtx)oContext;
            PnlInfo oInfo = new PnlInfo();
            oInfo.extract(oNM);
            oInfo.Context = oCtx.PRO_oContext;
            oInfo.CallbackType = CallbackType.Image;
            oCtx.PRO_oList.Add(oInfo);
        }
        protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode)
        {
            PnlRqCtx oCtx = (PnlRqCtx)oContext;
            PnlReplayInfo oInfo = new PnlReplayInfo();
            oInfo.Account = oCtx.PRO_oAccount;
            // A read-only view over the list itself.
            oInfo.PnlInfoList = oCtx.PRO_oList.AsReadOnly();
            oInfo.Context = oCtx.PRO_oContext;
            oInfo.RpCode = iRpCode;
            PRO_oEngine.invokePnlReplayCb(oInfo);
            // Removed only after the replay callback has run.
            removeRq(oRq);
        }
    }

    /// <summary>
    /// Profit/loss updates of a subscribed account.
    /// </summary>
    internal class PnlWatchCb : BaseWatchCb
    {
        public PnlWatchCb(PnlConn oConn) : base(oConn) { }
        /// <summary>
        /// Only updates are passed on; Context is left unset because the watch was added with a
        /// null context.
        /// </summary>
        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            if (iType != (int)CallbackType.Update)
                return;
            PnlInfo oInfo = new PnlInfo();
            oInfo.extract(oNM);
            oInfo.CallbackType = CallbackType.Update;
            PRO_oEngine.invokePnlUpdateCb(oInfo);
        }
    }
}
