/*
 * Holds the reply handlers of the API's requests. BaseRqCb keeps the connection and its engine,
 * and exposes three hooks, all empty by default: prepareForRp runs before replies, processRqHndl
 * runs for each reply message, and processRp runs once with the final code. Most subclasses add
 * nothing to these defaults. Those that do fill shared engine state, namely the account list, the
 * connection's profile fields and tick size tables, and then notify RCallbacks or raise alerts.
 * TstDefRqCb closes the loop for requests that waited on tick tables: it reruns them with redo, or
 * replays their stored replies through renotify.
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
    /// Each subclass pairs with one request type. Overrides should end with removeRq once the
    /// request is done, as the overrides below do.
    /// </summary>
    internal class BaseRqCb
    {
        /// <summary>
        /// Called by beginRp with the first reply and by renotify with a null message, so an
        /// override must accept a null oNM.
        /// </summary>
        protected virtual void prepareForRp(OMRequest oRq, OMNM oNM, object oContext) { }
        /// <summary>
        /// Receives the request's final code, plus the last reply message or null.
        /// </summary>
        protected internal virtual void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode) { }
        /// <summary>
        /// Called once for each reply message the request carries.
        /// </summary>
        protected internal virtual void processRqHndl(OMRequest oRq, OMNM oNM, object oContext) { }
        /// <summary>
        /// The connection the request went out on. It is null when the parameterless constructor
        /// was used.
        /// </summary>
        protected internal BaseConn PRO_oConn;
        /// <summary>
        /// Copied from the connection's Engine when the object is built, so it is not refreshed
        /// later.
        /// </summary>
        protected internal REngine PRO_oEngine;
        /// <summary>
        /// Runs before the first reply of a request is handed on.
        /// </summary>
        internal void beginRp(OMRequest oRq, OMNM oNM, object oContext)
        {
            // Gives overrides a chance to set up per-request state before any reply is processed.
            prepareForRp(oRq, oNM, oContext);
        }
        /// <summary>
        /// Hands the replies a request already received on once more (each item, then the
        /// final code), once what their processing waited for has arrived.
        /// </summary>
        public void renotify(OMRequest oRq, object oContext)
        {
            // A null request means there is nothing to replay, so no hook runs.
            if (oRq == null)
                return;
            // Here prepareForRp gets a null message, unlike beginRp, which passes the first reply.
            prepareForRp(oRq, null, oContext);
            // Only response 0 of the request is replayed.
            OMResponse oRp = oRq.OMgetRp(0);
            IList oMsgs = oRp == null ? null : oRp.OMgetRpMsgs();
            OMNM oLast = null;
            if (oMsgs != null)
            {
                // The loop walks a copy of the stored message list, so a handler that alters that
                // list cannot break the enumeration.
                foreach (OMNM oNM in new ArrayList(oMsgs))
                {
                    processRqHndl(oRq, oNM, oContext);
                    oLast = oNM;
                }
            }
            // With no stored messages the code stays 0 and processRp receives a null message.
            int iRpCode = 0;
            if (oLast != null)
                Utils.extractInt32(oLast, 32766, 0, 0, out iRpCode);
            processRp(oRq, oLast, oContext, iRpCode);
        }
        /// <summary>
        /// A request the service could not carry out is told to the caller as a ServiceError alert.
        /// </summary>
        public void processServiceError(OMRequest oRq, int iRpCode)
        {
            // Without a connection there is no place to send the alert, so the error is dropped
            // silently.
            if (PRO_oConn == null)
                return;
            // A null request gives a null request text, which then shows as an empty part of the
            // message.
            string sRq = oRq == null ? null : oRq.OMgetRequest();
            AlertInfo oInfo = new AlertInfo();
            oInfo.ConnectionId = PRO_oConn.ConnectionId;
            oInfo.RpCode = iRpCode;
            oInfo.AlertType = AlertType.ServiceError;
            // For example, code 5 gives "<connection description> : <request text> error : 5
            // (<description of 5>)".
            oInfo.Message = PRO_oConn.Description() + " : " + sRq + " error : " + iRpCode + " (" + OMErrors.OMgetErrorDesc(iRpCode) + ")";
            PRO_oConn.invokeAlertCb(oInfo);
        }
        /// <summary>
        /// The request is done: its stored replies are dropped.
        /// </summary>
        public void removeRq(OMRequest oRq)
        {
            // OMreset clears what the request has stored, so a later renotify on it finds no
            // replies to replay.
            if (oRq != null)
                oRq.OMreset();
        }
        /// <summary>
        /// Replies reach the connection's engine.
        /// </summary>
        public BaseRqCb(BaseConn oConn)
        {
            // A null connection leaves both the connection and the engine null.
            PRO_oConn = oConn;
            PRO_oEngine = oConn == null ? null : oConn.Engine;
        }
        /// <summary>
        /// Leaves the connection and the engine null, so every hook that uses them must be left
        /// unused.
        /// </summary>
        public BaseRqCb()
        {
        }
    }

    /// <summary>
    /// Like most handlers in this file it overrides no hook, so its replies go through BaseRqCb's
    /// empty defaults.
    /// </summary>
    internal class ChangePasswordRqCb : BaseRqCb
    {
        public ChangePasswordRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ChangePasswordRqCb()
        {
        }
    }

    internal class CreateUserDefinedSpreadRqCb : BaseRqCb
    {
        public CreateUserDefinedSpreadRqCb(TsConn oConn) : base(oConn)
        {
        }
        public CreateUserDefinedSpreadRqCb()
        {
        }
    }

    internal class ExitPositionRqCb : BaseRqCb
    {
        public ExitPositionRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ExitPositionRqCb()
        {
        }
    }

    internal class GetEasyToBorrowListRqCb : BaseRqCb
    {
        public GetEasyToBorrowListRqCb(TsConn oConn) : base(oConn)
        {
        }
        public GetEasyToBorrowListRqCb()
        {
        }
    }

    internal class GetExchangeRoutesRqCb : BaseRqCb
    {
        public GetExchangeRoutesRqCb(TsConn oConn) : base(oConn)
        {
        }
        public GetExchangeRoutesRqCb()
        {
        }
    }

    internal class GetProductRmsSettingsRqCb : BaseRqCb
    {
        public GetProductRmsSettingsRqCb(TsConn oConn) : base(oConn)
        {
        }
        public GetProductRmsSettingsRqCb()
        {
        }
    }

    internal class LinkOrdersRqCb : BaseRqCb
    {
        public LinkOrdersRqCb(TsConn oConn) : base(oConn)
        {
        }
        public LinkOrdersRqCb()
        {
        }
    }

    internal class ListAccountsRqCb : BaseRqCb
    {
        /// <summary>
        /// Each account of the reply joins the engine's account list.
        /// </summary>
        protected internal override void processRqHndl(OMRequest oRq, OMNM oNM, object oContext)
        {
            int iCode;
            // Field 32764 carries each message's own code. A message with a nonzero code is
            // skipped and adds no account.
            Utils.extractInt32(oNM, 32764, 0, 0, out iCode);
            if (iCode != 0)
                return;
            AccountInfo oAcct = new AccountInfo();
            oAcct.extract(oNM);
            // An entry without an account id is not kept anywhere.
            if (string.IsNullOrEmpty(oAcct.AccountId))
                return;
            lock (PRO_oEngine.INT_oAccounts)
            {
                // The engine keeps the first account stored under a hash, and a later one with the
                // same hash does not replace it. The caller's list below gets every account that
                // passed the checks, duplicates included.
                if (!PRO_oEngine.INT_oAccounts.ContainsKey(oAcct.getHash()))
                    PRO_oEngine.INT_oAccounts.Add(oAcct.getHash(), oAcct);
            }
            ((ListAccountsRqCtx)oContext).PRO_oAccounts.Add(oAcct);
        }
        /// <summary>
        /// The listed accounts go to the caller's AccountList callback.
        /// </summary>
        protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode)
        {
            ListAccountsRqCtx oCtx = (ListAccountsRqCtx)oContext;
            // The FCM/IB list is resynced before the callback runs, so it already matches the
            // accounts the callback is told about.
            PRO_oEngine.syncFcmIbToAccounts();
            // Set even when iRpCode reports an error.
            PRO_oEngine.PRI_bRcvdAccountListImage = true;
            AccountListInfo oInfo = new AccountListInfo();
            // AsReadOnly wraps the context's list rather than copying it, so the callback cannot
            // add to it through this view.
            oInfo.Accounts = oCtx.PRO_oAccounts.AsReadOnly();
            oInfo.RpCode = iRpCode;
            oInfo.Context = oCtx.PRO_oContext;
            PRO_oEngine.invokeAccountListCb(oInfo);
            // Called after the callback, so the stored replies exist while the callback runs.
            removeRq(oRq);
        }
        public ListAccountsRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ListAccountsRqCb()
        {
        }
    }

    internal class ListExchangePermissionsRqCb : BaseRqCb
    {
        public ListExchangePermissionsRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ListExchangePermissionsRqCb()
        {
        }
    }

    internal class LoginInfoRqCb : BaseRqCb
    {
        /// <summary>
        /// The user's type, FCM and IB go on the connection.
        /// </summary>
        protected internal override void processRqHndl(OMRequest oRq, OMNM oNM, object oContext)
        {
            int iCode;
            // Same per-message code check as the account listing: a nonzero code leaves the
            // connection's fields as they were.
            Utils.extractInt32(oNM, 32764, 0, 0, out iCode);
            if (iCode != 0)
                return;
            // Reads item 0 of each field, and each accepted message overwrites the values from the
            // one before.
            PRO_oConn.UserType = oNM.OMgetDataString(FieldIds.USER_TYPE, 0);
            PRO_oConn.FcmId = oNM.OMgetDataString(FieldIds.FCM_ID, 0);
            PRO_oConn.IbId = oNM.OMgetDataString(FieldIds.IB_ID, 0);
        }
        /// <summary>
        /// A profile asked for by the caller goes to its callback; the one asked for at login
        /// starts the trading connection's account tracking and listing.
        /// </summary>
        protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode)
        {
            // The context type decides the path: a LoginInfoRqCtx means a request made by the
            // caller, and any other context means the request made at login.
            LoginInfoRqCtx oCtx = oContext as LoginInfoRqCtx;
            if (oCtx != null)
            {
                // The profile is sent even when iRpCode shows an error. Its fields are then
                // whatever the connection already held.
                UserProfileInfo oInfo = new UserProfileInfo();
                oInfo.User = PRO_oConn.User;
                oInfo.UserType = PRO_oConn.UserType;
                oInfo.FcmId = PRO_oConn.FcmId;
                oInfo.IbId = PRO_oConn.IbId;
                oInfo.RpCode = iRpCode;
                oInfo.Context = oCtx.PRO_oContext;
                PRO_oEngine.invokeUserProfileCb(oInfo);
            }
            else if (iRpCode != 0)
            {
                // The login's own request has no caller to tell, so its error becomes a
                // ServiceError alert.
                processServiceError(oRq, iRpCode);
            }
            else
            {
                TsConn oTsConn = PRO_oConn as TsConn;
                // The null check on the watch makes this setup run only once per trading
                // connection, even if the login request is answered again. A non-trading
                // connection skips it.
                if (oTsConn != null && oTsConn.PRO_oAssignAccountWatch == null)
                {
                    // The assign-account watch is added before the account list is requested.
                    oTsConn.addAssignAccountWatch();
                    oTsConn.listAccounts(null);
                }
            }
            removeRq(oRq);
        }
        public LoginInfoRqCb(BaseConn oConn) : base(oConn)
        {
        }
        public LoginInfoRqCb()
        {
        }
    }

    internal class ModifyOrderListRqCb : BaseRqCb
    {
        public ModifyOrderListRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ModifyOrderListRqCb()
        {
        }
    }

    internal class ModifyOrderRefDataRqCb : BaseRqCb
    {
        public ModifyOrderRefDataRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ModifyOrderRefDataRqCb()
        {
        }
    }

    internal class PullOrdersRqCb : BaseRqCb
    {
        public PullOrdersRqCb(TsConn oConn) : base(oConn)
        {
        }
        public PullOrdersRqCb()
        {
        }
    }

    internal class RothFillsRqCb : BaseRqCb
    {
        public RothFillsRqCb(TsConn oConn) : base(oConn)
        {
        }
        public RothFillsRqCb()
        {
        }
    }

    internal class ShowBracketsRqCb : BaseRqCb
    {
        public ShowBracketsRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ShowBracketsRqCb()
        {
        }
    }

    internal class ShowOrderHistoryDatesRqCb : BaseRqCb
    {
        public ShowOrderHistoryDatesRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ShowOrderHistoryDatesRqCb()
        {
        }
    }

    internal class ShowOrdersRqCb : BaseRqCb
    {
        public ShowOrdersRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ShowOrdersRqCb()
        {
        }
    }

    internal class ShowQuotesRqCb : BaseRqCb
    {
        public ShowQuotesRqCb(TsConn oConn) : base(oConn)
        {
        }
        public ShowQuotesRqCb()
        {
        }
    }

    internal class SingleOrderHistoryRqCb : BaseRqCb
    {
        /// <summary>
        /// Stored for the order reports of the history. This class overrides no hook in this file.
        /// </summary>
        protected internal OrderReportWatchCb PRO_oOrderReportWatchCb;
        /// <summary>
        /// Stored for the line updates of the history.
        /// </summary>
        protected internal LineInfoWatchCb PRO_oLineInfoWatchCb;
        /// <summary>
        /// The order's history comes back as order reports and line updates, handed on to these.
        /// </summary>
        public SingleOrderHistoryRqCb(TsConn oConn, OrderReportWatchCb oOrderReportWatchCb, LineInfoWatchCb oLineInfoWatchCb) : base(oConn)
        {
            PRO_oOrderReportWatchCb = oOrderReportWatchCb;
            PRO_oLineInfoWatchCb = oLineInfoWatchCb;
        }
        public SingleOrderHistoryRqCb()
        {
        }
    }

    internal class SubmitOrderRqCb : BaseRqCb
    {
        /// <summary>
        /// A refused submission is told as one failure report per order of the request.
        /// </summary>
        protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode)
        {
            // On success this handler sends no report; success is left to the order reports
            // themselves.
            if (iRpCode != BaseConstants.RPCODE_OK)
            {
                // The order count is the number of SYMBOL items in the request message. For
                // example, a refused request with 3 symbols yields 3 failure reports, built from
                // items 0, 1 and 2.
                int iOrders = oRq.OMgetRqNM().OMgetFieldCount(FieldIds.SYMBOL);
                for (int i = 0; i < iOrders; ++i)
                {
                    OrderFailureReport oReport = new OrderFailureReport();
                    oReport.extract(PRO_oEngine, oRq, i, iRpCode);
                    PRO_oEngine.invokeFailureReportCb(oReport);
                }
            }
            removeRq(oRq);
        }
        public SubmitOrderRqCb(TsConn oConn) : base(oConn)
        {
        }
        public SubmitOrderRqCb()
        {
        }
    }

    internal class SubmitQuoteCancelRqCb : BaseRqCb
    {
        public SubmitQuoteCancelRqCb(TsConn oConn) : base(oConn)
        {
        }
        public SubmitQuoteCancelRqCb()
        {
        }
    }

    internal class SubmitQuoteRqCb : BaseRqCb
    {
        public SubmitQuoteRqCb(TsConn oConn) : base(oConn)
        {
        }
        public SubmitQuoteRqCb()
        {
        }
    }

    internal class TstDefRqCb : BaseRqCb
    {
        /// <summary>
        /// A tick size table reply: its bands (first price, operator, last price, operator, tick).
        /// </summary>
        protected internal override void processRqHndl(OMRequest oRq, OMNM oNM, object oContext)
        {
            // A tick size type the engine has not registered is ignored, so only tables it asked
            // for are filled.
            string sKey = oNM.OMgetDataString(FieldIds.MNM_TICK_SIZE_TYPE, 0);
            TickSizeTable oTst;
            if (string.IsNullOrEmpty(sKey) || !PRO_oEngine.TryGetTst(sKey, out oTst))
                return;
            // The table stays locked while its rows are rebuilt, so other code that locks it never
            // sees a half-filled table.
            lock (oTst)
            {
                // Clearing first means a repeated reply replaces the rows instead of appending to
                // them.
                oTst.Rows.Clear();
                // The number of bands is the count of first-price items. The other fields are read
                // at the same index.
                int iRows = oNM.OMgetFieldCount(FieldIds.MNM_TICK_SIZE_FIRST_PRICE);
                for (int i = 0; i < iRows; i++)
                {
                    TickSizeRow oRow = new TickSizeRow();
                    Utils.extractDouble(oNM, FieldIds.MNM_TICK_SIZE_FIRST_PRICE, i, out oRow.PRO_dFp);
                    Utils.extractDouble(oNM, FieldIds.MNM_TICK_SIZE_LAST_PRICE, i, out oRow.PRO_dLp);
                    oRow.PRO_eFpo = Utils.convertToPriceOperator(oNM.OMgetDataString(FieldIds.MNM_TICK_SIZE_FP_OPERATOR, i));
                    oRow.PRO_eLpo = Utils.convertToPriceOperator(oNM.OMgetDataString(FieldIds.MNM_TICK_SIZE_LP_OPERATOR, i));
                    // The tick is read as text as well, because its precision comes from the
                    // digits as sent and not from the parsed double.
                    string sTick = oNM.OMgetDataString(FieldIds.MNM_MIN_FPRICE_CHANGE, i);
                    Utils.extractDouble(oNM, FieldIds.MNM_MIN_FPRICE_CHANGE, i, out oRow.PRO_dMinTick);
                    oRow.PRO_iMinTickPrec = Utils.getPrecision(sTick);
                    oTst.Rows.Add(oRow);
                }
                // The table is marked received only after all of its rows are in place.
                oTst.PRO_eRqState = RqState.RpRcvd;
            }
        }
        /// <summary>
        /// Once the tables are in, what waited for them runs again.
        /// </summary>
        protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode)
        {
            TstDefRqCtx oCtx = (TstDefRqCtx)oContext;
            // Every table in this request is marked received, including one no reply message
            // described. Such a table is left with no rows instead of waiting forever.
            foreach (KeyValuePair<string, TickSizeTable> kvp in oCtx.PRO_oTstDict)
            {
                TickSizeTable oTst;
                if (PRO_oEngine.TryGetTst(kvp.Key, out oTst))
                    oTst.PRO_eRqState = RqState.RpRcvd;
            }
            // An error is reported, but what waited on the tables still runs below.
            if (iRpCode != (int)RetCode.Success)
                processServiceError(oRq, iRpCode);
            if (oCtx.PRO_oRedoRqCtx != null)
            {
                // Clearing the redo context after the call keeps it from running a second time.
                oCtx.PRO_oRedoRqCtx.redo();
                oCtx.PRO_oRedoRqCtx = null;
            }
            // The waiting request's stored replies pass through its handler again, now that the
            // tick tables are in.
            if (oCtx.PRO_oRedoRpCb != null)
                oCtx.PRO_oRedoRpCb.renotify(oCtx.PRO_oRedoRpRq, oCtx.PRO_oRedoRpCtx);
            // The table request's own stored replies are dropped last.
            removeRq(oRq);
        }
        public TstDefRqCb(BaseConn oConn) : base(oConn)
        {
        }
        public TstDefRqCb()
        {
        }
    }

    /// <summary>
    /// Like most handlers here it overrides no hook.
    /// </summary>
    internal class UpdateBracketLevelRqCb : BaseRqCb
    {
        public UpdateBracketLevelRqCb(TsConn oConn) : base(oConn)
        {
        }
        public UpdateBracketLevelRqCb()
        {
        }
    }
}
