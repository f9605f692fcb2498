/*
 * Handles notices from server watches and keeps the state that goes with each watch and each
 * subscribed symbol. Every handler derives from BaseWatchCb, which takes a connection and that
 * connection's engine when it is built. Overrides of protectedNotify first filter a notice by its
 * callback type (Recap or Update), then pass its data to the engine or the connection. Order lines
 * become LineInfo objects for the engine's line-update callback, login recaps go to the
 * connection's login handling, logout updates force a logout, and price reference updates refresh
 * the engine's cached entry. NewWatchCtx and its subclasses carry a watch's key data, subscription
 * flags and caller context, and SubSymCtx records which kinds of recap a symbol has received.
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
    /// Adds in-progress flags for subscribing and unsubscribing, and one WatchInfo per tracked
    /// watch; it uses the base parameterless constructor, so KeyData, Watch and Context start null
    /// and Flags starts at its default value.
    /// </summary>
    internal class AccountWatchCtx : NewWatchCtx
    {
        
        protected internal bool PRO_bSubscribeBracketInProgress;
        protected internal bool PRO_bSubscribeOrderInProgress;
        protected internal bool PRO_bUnsubscribeBracketInProgress;
        protected internal bool PRO_bUnsubscribeOrderInProgress;
        protected internal WatchInfo PRO_oLineInfoWatch;
        protected internal WatchInfo PRO_oOrderReportWatch;
        protected internal WatchInfo PRO_oQuoteInfoWatch;
        protected internal WatchInfo PRO_oStopBracketWatch;
        protected internal WatchInfo PRO_oTargetBracketWatch;
    }

    internal class AutoLiquidateWatchCb : BaseWatchCb
    {
        public AutoLiquidateWatchCb(TsConn oConn) : base(oConn)
        {
        }
        public AutoLiquidateWatchCb()
        {
        }
    }

    internal class BaseWatchCb
    {
        /// <summary>
        /// The base body does nothing, so a subclass that does not override this method drops every
        /// notice it is given.
        /// </summary>
        protected internal virtual void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext) { }
        protected internal BaseConn PRO_oConn;
        protected internal REngine PRO_oEngine;
        /// <summary>
        /// Notices reach the connection's engine.
        /// </summary>
        public BaseWatchCb(BaseConn oConn)
        {
            PRO_oConn = oConn;
            // A null connection leaves both fields null, and an override that uses PRO_oConn or
            // PRO_oEngine would then throw on its first notice.
            PRO_oEngine = oConn == null ? null : oConn.Engine;
        }
        /// <summary>
        /// Leaves PRO_oConn and PRO_oEngine null.
        /// </summary>
        public BaseWatchCb()
        {
        }
    }

    internal class EasyToBorrowWatchCb : BaseWatchCb
    {
        public EasyToBorrowWatchCb(TsConn oConn) : base(oConn)
        {
        }
        public EasyToBorrowWatchCb()
        {
        }
    }

    internal class LineInfoWatchCb : BaseWatchCb
    {
        /// <summary>
        /// Each order line (image and updates) goes to the LineUpdate callback.
        /// </summary>
        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            // On a recap the single notice oNM is ignored; every message of reply 0 of the watch's
            // request is delivered instead, so the caller gets the full image.
            if (iType == (int)CallbackType.Recap)
            {
                // The message list is copied into a new ArrayList before the loop, so a change to
                // the reply's list during a callback cannot break the enumeration.
                foreach (OMNM oItem in new ArrayList(oWatch.getRqObj().OMgetRp(0).OMgetRpMsgs()))
                    notifyLine(oItem, iType);
                return;
            }
            // Updates, and any other callback type, deliver only the notice itself.
            notifyLine(oNM, iType);
        }
        private void notifyLine(OMNM oNM, int iType)
        {
            // Only messages that have a non-empty basket id and no report-type field become
            // LineInfo; all others are dropped without a callback.
            if (string.IsNullOrEmpty(oNM.OMgetDataString(FieldIds.MNM_BASKET_ID, 0)) || oNM.OMgetFieldCount(FieldIds.MNM_REPORT_TYPE) > 0)
                return;
            LineInfo oInfo = new LineInfo();
            // The callback type is passed to extract together with the engine, so the same code
            // builds the LineInfo for recap lines and for update lines.
            oInfo.extract(PRO_oEngine, oNM, iType);
            PRO_oEngine.invokeLineUpdateCb(oInfo);
        }
        public LineInfoWatchCb(TsConn oConn) : base(oConn)
        {
        }
        public LineInfoWatchCb()
        {
        }
    }

    internal class LoginWatchCb : BaseWatchCb
    {
        /// <summary>
        /// The login reply's code (32766) decides the login.
        /// </summary>
        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            // Only the recap is processed; any update on the login watch is dropped.
            if (iType != (int)CallbackType.Recap)
                return;
            PRO_oConn.processLoginRp(oNM, iType, oWatch, oContext, oNM.OMgetDataString(32766, 0));
        }
        public LoginWatchCb(BaseConn oConn) : base(oConn)
        {
        }
        public LoginWatchCb()
        {
        }
    }

    internal class LogoutWatchCb : BaseWatchCb
    {
        /// <summary>
        /// A logout notice for this user forces the session out.
        /// </summary>
        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            // Only updates force the logout, so the recap that comes when the watch opens does not
            // end the session.
            if (iType != (int)CallbackType.Update)
                return;
            PRO_oConn.forcedLogout();
        }
        public LogoutWatchCb(BaseConn oConn) : base(oConn)
        {
        }
        public LogoutWatchCb()
        {
        }
    }

    internal class NewWatchCtx
    {
        /// <summary>
        /// These base members return null or an empty string, or do nothing, so a context that does
        /// not override them has no key fields, cannot find or add per-symbol contexts, and has
        /// nothing to undo.
        /// </summary>
        public virtual int[] KeyFlds { get { return null; } }
        public virtual SubSymCtx addSymCtx(OMNM oNM) { return null; }
        protected internal virtual string buildErrorMsg(int iRpCode) { return string.Empty; }
        public virtual void connBroken() { }
        public virtual SubSymCtx findSymCtx(OMNM oNM) { return null; }
        protected internal virtual void undo(REngine oEngine, OMNM oNM, int iType) { }
        public string[] KeyData { get; set; }
        public WatchInfo Watch { get; set; }
        public object Context { get; set; }
        public SubscriptionFlags Flags { get; set; }
        /// <summary>
        /// The arguments are stored as given and not checked; Watch is not set here and stays null
        /// until it is assigned.
        /// </summary>
        public NewWatchCtx(string[] asKeyData, SubscriptionFlags eFlags, object oUserCtx)
        {
            KeyData = asKeyData;
            Flags = eFlags;
            Context = oUserCtx;
        }
        public NewWatchCtx()
        {
        }
    }

    internal class PriceRefDataWatchCb : BaseWatchCb
    {
        /// <summary>
        /// Changes of an instrument's price reference data update the engine's copy.
        /// </summary>
        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            // Recaps are ignored, so this handler never fills the cache; it only changes entries
            // that already exist.
            if (iType != (int)CallbackType.Update)
                return;
            string sExch = oNM.OMgetDataString(FieldIds.MNM_EXCHANGE, 0);
            string sSym = oNM.OMgetDataString(FieldIds.MNM_SYMBOL, 0);
            PriceRefData oPrd;
            // The entry is found by the hash of exchange and symbol; an instrument the engine does
            // not already hold is skipped without error.
            if (PRO_oEngine.TryGetPrd(Utils.getHash(sExch, sSym), out oPrd))
                oPrd.extractPriceRefData(oNM);
        }
        public PriceRefDataWatchCb(BaseConn oConn) : base(oConn)
        {
        }
        public PriceRefDataWatchCb()
        {
        }
    }

    internal class QuoteInfoWatchCb : BaseWatchCb
    {
        public QuoteInfoWatchCb(TsConn oConn) : base(oConn)
        {
        }
        public QuoteInfoWatchCb()
        {
        }
    }

    /// <summary>
    /// Per-symbol subscription state: the instrument's PriceRefData, the watch context that owns
    /// the symbol, and one received flag for each kind of recap data.
    /// </summary>
    internal class SubSymCtx
    {
        public PriceRefData Prd { get; set; }
        public NewWatchCtx GobWatchCtx { get; set; }
        protected internal bool PRO_bRcvdAuxRefData;
        protected internal bool PRO_bRcvdBestAsk;
        protected internal bool PRO_bRcvdBestBid;
        protected internal bool PRO_bRcvdClose;
        protected internal bool PRO_bRcvdCloseMidPrice;
        protected internal bool PRO_bRcvdClosingIndicator;
        protected internal bool PRO_bRcvdHigh;
        protected internal bool PRO_bRcvdHighBid;
        protected internal bool PRO_bRcvdHighPriceLimit;
        protected internal bool PRO_bRcvdLow;
        protected internal bool PRO_bRcvdLowAsk;
        protected internal bool PRO_bRcvdLowPriceLimit;
        protected internal bool PRO_bRcvdMarketMode;
        protected internal bool PRO_bRcvdMidPrice;
        protected internal bool PRO_bRcvdOpen;
        protected internal bool PRO_bRcvdOpenInterest;
        protected internal bool PRO_bRcvdOpeningIndicator;
        protected internal bool PRO_bRcvdPrints;
        protected internal bool PRO_bRcvdPrintsCond;
        protected internal bool PRO_bRcvdProjectedSettlement;
        protected internal bool PRO_bRcvdRefData;
        protected internal bool PRO_bRcvdSettlement;
        protected internal bool PRO_bRcvdTradeVolume;
        /// <summary>
        /// Forgets which recaps were received, so each is delivered again.
        /// </summary>
        public void reset()
        {
            PRO_bRcvdAuxRefData = false;
            PRO_bRcvdBestAsk = false;
            PRO_bRcvdBestBid = false;
            PRO_bRcvdClose = false;
            PRO_bRcvdCloseMidPrice = false;
            PRO_bRcvdClosingIndicator = false;
            PRO_bRcvdHigh = false;
            PRO_bRcvdHighBid = false;
            PRO_bRcvdHighPriceLimit = false;
            PRO_bRcvdLow = false;
            PRO_bRcvdLowAsk = false;
            PRO_bRcvdLowPriceLimit = false;
            PRO_bRcvdMarketMode = false;
            PRO_bRcvdMidPrice = false;
            PRO_bRcvdOpen = false;
            PRO_bRcvdOpenInterest = false;
            PRO_bRcvdOpeningIndicator = false;
            PRO_bRcvdPrints = false;
            PRO_bRcvdPrintsCond = false;
            PRO_bRcvdProjectedSettlement = false;
            PRO_bRcvdRefData = false;
            PRO_bRcvdSettlement = false;
            PRO_bRcvdTradeVolume = false;
        }
    }

    internal class TradeRouteWatchCb : BaseWatchCb
    {
        public TradeRouteWatchCb(TsConn oConn) : base(oConn)
        {
        }
        public TradeRouteWatchCb()
        {
        }
    }

    internal class TradeRouteWatchCtx : NewWatchCtx
    {
        
        /// <summary>
        /// Sets only Context, so KeyData stays null and Flags stays at its default value, unlike
        /// the three-argument base constructor.
        /// </summary>
        public TradeRouteWatchCtx(object oContext)
        {
            Context = oContext;
        }
        public TradeRouteWatchCtx()
        {
        }
    }
}
