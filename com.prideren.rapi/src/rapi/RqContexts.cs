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
    internal class BaseRqCtx
    {
        protected internal virtual void redo() { }
    }

    /// <summary>
    /// Keeps a spread creation's arguments so it is sent again once its legs' reference data or
    /// tick size tables arrive.
    /// </summary>
    internal class CreateUserDefinedSpreadRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal string PRO_sExch;
        protected internal string PRO_sTradeRoute;
        protected internal string PRO_sEntryType;
        protected internal string PRO_sStrategyType;
        protected internal ReadOnlyCollection<string> PRO_oLegSymbols;
        protected internal ReadOnlyCollection<int> PRO_oLegRatios;
        protected internal object PRO_oContext;
        public CreateUserDefinedSpreadRqCtx(TsConn oConn, AccountInfo oAccount, string sExchange, string sTradeRoute, string sEntryType, string sStrategyType, ReadOnlyCollection<string> oLegSymbols, ReadOnlyCollection<int> oLegRatios, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_sExch = sExchange;
            PRO_sTradeRoute = sTradeRoute;
            PRO_sEntryType = sEntryType;
            PRO_sStrategyType = sStrategyType;
            PRO_oLegSymbols = oLegSymbols;
            PRO_oLegRatios = oLegRatios;
            PRO_oContext = oContext;
        }
        public CreateUserDefinedSpreadRqCtx()
        {
        }
        protected internal override void redo()
        {
            PRO_oConn.createUserDefinedSpread(PRO_oAccount, PRO_sExch, PRO_sTradeRoute, PRO_sEntryType, PRO_sStrategyType, PRO_oLegSymbols, PRO_oLegRatios, PRO_oContext);
        }
    }

    /// <summary>
    /// Keeps a position exit's arguments so it is sent again once the reference data arrives.
    /// </summary>
    internal class ExitPositionRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal string PRO_sExch;
        protected internal string PRO_sSym;
        protected internal string PRO_sEntryType;
        protected internal string PRO_sTradingAlgorithm;
        protected internal object PRO_oContext;
        public ExitPositionRqCtx(TsConn oConn, AccountInfo oAccount, string sExchange, string sSymbol, string sEntryType, string sTradingAlgorithm, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_sExch = sExchange;
            PRO_sSym = sSymbol;
            PRO_sEntryType = sEntryType;
            PRO_sTradingAlgorithm = sTradingAlgorithm;
            PRO_oContext = oContext;
        }
        public ExitPositionRqCtx()
        {
        }
        protected internal override void redo()
        {
            PRO_oConn.exitPosition(PRO_oAccount, PRO_sExch, PRO_sSym, PRO_sEntryType, PRO_sTradingAlgorithm, PRO_oContext);
        }
    }

    internal class GetEasyToBorrowListRqCtx : BaseRqCtx
    {
        protected internal object PRO_oContext;
        public GetEasyToBorrowListRqCtx(object oContext)
        {
            PRO_oContext = oContext;
        }
        public GetEasyToBorrowListRqCtx()
        {
        }
    }

    internal class GetExchangeRoutesRqCtx : BaseRqCtx
    {
        protected internal object PRO_oContext;
        public GetExchangeRoutesRqCtx(object oContext)
        {
            PRO_oContext = oContext;
        }
        public GetExchangeRoutesRqCtx()
        {
        }
    }

    internal class GetProductRmsSettingsRqCtx : BaseRqCtx
    {
        protected internal AccountInfo PRO_oAccount;
        protected internal object PRO_oContext;
        public GetProductRmsSettingsRqCtx(AccountInfo oAccount, object oContext)
        {
            PRO_oAccount = oAccount;
            PRO_oContext = oContext;
        }
        public GetProductRmsSettingsRqCtx()
        {
        }
    }

    internal class ListAccountsRqCtx : BaseRqCtx
    {
        protected internal object PRO_oContext;
        protected internal List<AccountInfo> PRO_oAccounts = new List<AccountInfo>();
        public ListAccountsRqCtx(object oContext)
        {
            PRO_oContext = oContext;
        }
        public ListAccountsRqCtx()
        {
        }
    }

    internal class ListExchangePermissionsRqCtx : BaseRqCtx
    {
        protected internal object PRO_oContext;
        public ListExchangePermissionsRqCtx(object oContext)
        {
            PRO_oContext = oContext;
        }
        public ListExchangePermissionsRqCtx()
        {
        }
    }

    internal class LoginInfoRqCtx : BaseRqCtx
    {
        protected internal object PRO_oContext;
        public LoginInfoRqCtx(object oUserCtx)
        {
            PRO_oContext = oUserCtx;
        }
        public LoginInfoRqCtx()
        {
        }
    }

    /// <summary>
    /// Keeps an order list modification so it is sent again once the reference data arrives.
    /// </summary>
    internal class ModifyOrderListRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal ReadOnlyCollection<ModifyOrderParams> PRO_oList;
        public ModifyOrderListRqCtx(TsConn oConn, ReadOnlyCollection<ModifyOrderParams> oList)
        {
            PRO_oConn = oConn;
            PRO_oList = oList;
        }
        public ModifyOrderListRqCtx()
        {
        }
        protected internal override void redo()
        {
            PRO_oConn.modifyOrderList(PRO_oList);
        }
    }

    /// <summary>
    /// A price reference data request: the data asked for, and what to run again once it is
    /// answered, either a request context to redo or a reply to hand again to its callback.
    /// </summary>
    internal class PriceRefDataRqCtx : BaseRqCtx
    {
        protected internal BaseRqCb PRO_oRedoRpCb;
        protected internal OMRequest PRO_oRedoRpRq;
        protected internal object PRO_oRedoRpCtx;
        protected internal BaseRqCtx PRO_oRedoRqCtx;
        protected internal List<KeyValuePair<string, PriceRefData>> PRO_oPrdDict;
        public PriceRefDataRqCtx(BaseRqCtx oRedoRqCtx, Dictionary<string, PriceRefData> oPrdDict)
        {
            PRO_oRedoRqCtx = oRedoRqCtx;
            PRO_oPrdDict = new List<KeyValuePair<string, PriceRefData>>(oPrdDict);
        }
        public PriceRefDataRqCtx(BaseRqCtx oRedoRqCtx, PriceRefData oPrd)
        {
            PRO_oRedoRqCtx = oRedoRqCtx;
            PRO_oPrdDict = new List<KeyValuePair<string, PriceRefData>>();
            PRO_oPrdDict.Add(new KeyValuePair<string, PriceRefData>(oPrd.Key, oPrd));
        }
        public PriceRefDataRqCtx(OMRequest oRq, BaseRqCb oCb, BaseRqCtx oCtx, Dictionary<string, PriceRefData> oPrdDict)
        {
            PRO_oRedoRpRq = oRq;
            PRO_oRedoRpCb = oCb;
            PRO_oRedoRpCtx = oCtx;
            PRO_oPrdDict = new List<KeyValuePair<string, PriceRefData>>(oPrdDict);
        }
        public PriceRefDataRqCtx()
        {
        }
    }

    internal class RothFillsRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal int PRO_iStartSsboe;
        protected internal int PRO_iEndSsboe;
        protected internal object PRO_oContext;
        public RothFillsRqCtx(TsConn oConn, AccountInfo oAccount, int iStartSsboe, int iEndSsboe, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_iStartSsboe = iStartSsboe;
            PRO_iEndSsboe = iEndSsboe;
            PRO_oContext = oContext;
        }
        public RothFillsRqCtx()
        {
        }
    }

    internal class RothTradeRqCtx : BaseRqCtx
    {
        protected internal int PRO_iEndSsboe;
        protected internal int PRO_iStartSsboe;
        protected internal object PRO_oContext;
        protected internal string PRO_sExch;
        protected internal string PRO_sSym;
    }

    /// <summary>
    /// Keeps an order submission's arguments so the whole submit runs again once the reference
    /// data or tick size tables arrive.
    /// </summary>
    internal class SendOrderRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal string PRO_sRq;
        protected internal string PRO_sOrderOpType;
        protected internal string PRO_sOrderQtyCondition;
        protected internal bool PRO_bAcctOnce;
        protected internal ReadOnlyCollection<OrderParams> PRO_oList;
        protected internal BracketParams PRO_oBracketParams;
        public SendOrderRqCtx(TsConn oConn, string sRq, string sOrderOpType, string sOrderQtyCondition, bool bAcctOnce, ReadOnlyCollection<OrderParams> oList, BracketParams oBracketParams)
        {
            PRO_oConn = oConn;
            PRO_sRq = sRq;
            PRO_sOrderOpType = sOrderOpType;
            PRO_sOrderQtyCondition = sOrderQtyCondition;
            PRO_bAcctOnce = bAcctOnce;
            PRO_oList = oList;
            PRO_oBracketParams = oBracketParams;
        }
        public SendOrderRqCtx()
        {
        }
        protected internal override void redo()
        {
            PRO_oConn.submitOrder(PRO_sRq, PRO_sOrderOpType, PRO_sOrderQtyCondition, PRO_bAcctOnce, PRO_oList, PRO_oBracketParams);
        }
    }

    internal class ShowBracketsRqCtx : BaseRqCtx
    {
        public OMRequest oStopRq { get; set; }
        public OMRequest oTargetRq { get; set; }
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal object PRO_oContext;
        public ShowBracketsRqCtx(TsConn oConn, AccountInfo oAccount, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_oContext = oContext;
        }
        public ShowBracketsRqCtx()
        {
        }
    }

    internal class ShowOrderHistoryDatesRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal object PRO_oContext;
        public ShowOrderHistoryDatesRqCtx(TsConn oConn, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oContext = oContext;
        }
        public ShowOrderHistoryDatesRqCtx()
        {
        }
    }

    internal class ShowOrdersRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal int PRO_iStartSsboe;
        protected internal int PRO_iEndSsboe;
        protected internal bool PRO_bAll;
        protected internal string PRO_sDate;
        protected internal object PRO_oContext;
        public ShowOrdersRqCtx(TsConn oConn, AccountInfo oAccount, int iStartSsboe, int iEndSsboe, bool bAll, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_iStartSsboe = iStartSsboe;
            PRO_iEndSsboe = iEndSsboe;
            PRO_bAll = bAll;
            PRO_oContext = oContext;
        }
        public ShowOrdersRqCtx(TsConn oConn, AccountInfo oAccount, string sDate, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_sDate = sDate;
            PRO_oContext = oContext;
        }
        public ShowOrdersRqCtx()
        {
        }
    }

    internal class ShowQuotesRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal object PRO_oContext;
        public ShowQuotesRqCtx(TsConn oConn, AccountInfo oAccount, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_oContext = oContext;
        }
        public ShowQuotesRqCtx()
        {
        }
    }

    internal class SingleOrderHistoryRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal string PRO_sOrderNum;
        protected internal string PRO_sDate;
        protected internal object PRO_oContext;
        public SingleOrderHistoryRqCtx(TsConn oConn, AccountInfo oAccount, string sOrderNum, string sDate, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_sOrderNum = sOrderNum;
            PRO_sDate = sDate;
            PRO_oContext = oContext;
        }
        public SingleOrderHistoryRqCtx()
        {
        }
    }

    internal class SubmitOrderRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal ReadOnlyCollection<OrderParams> PRO_oList;
        public SubmitOrderRqCtx(TsConn oConn, ReadOnlyCollection<OrderParams> oList)
        {
            PRO_oConn = oConn;
            PRO_oList = oList;
        }
        public SubmitOrderRqCtx()
        {
        }
    }

    /// <summary>
    /// Keeps a quote cancel list so it is sent again once the reference data arrives.
    /// </summary>
    internal class SubmitQuoteCancelRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal ReadOnlyCollection<QuoteCancelParams> PRO_oList;
        public SubmitQuoteCancelRqCtx(TsConn oConn, ReadOnlyCollection<QuoteCancelParams> oList)
        {
            PRO_oConn = oConn;
            PRO_oList = oList;
        }
        public SubmitQuoteCancelRqCtx()
        {
        }
        protected internal override void redo()
        {
            PRO_oConn.submitQuoteCancel(PRO_oList);
        }
    }

    /// <summary>
    /// Keeps a quote list so it is sent again once the reference data arrives.
    /// </summary>
    internal class SubmitQuoteRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal ReadOnlyCollection<QuoteParams> PRO_oList;
        public SubmitQuoteRqCtx(TsConn oConn, ReadOnlyCollection<QuoteParams> oList)
        {
            PRO_oConn = oConn;
            PRO_oList = oList;
        }
        public SubmitQuoteRqCtx()
        {
        }
        protected internal override void redo()
        {
            PRO_oConn.submitQuote(PRO_oList);
        }
    }

    /// <summary>
    /// A tick size table request: the tables asked for, and, as for price reference data, what
    /// to run again once they are answered.
    /// </summary>
    internal class TstDefRqCtx : BaseRqCtx
    {
        protected internal BaseRqCb PRO_oRedoRpCb;
        protected internal OMRequest PRO_oRedoRpRq;
        protected internal object PRO_oRedoRpCtx;
        protected internal BaseRqCtx PRO_oRedoRqCtx;
        protected internal List<KeyValuePair<string, TickSizeTable>> PRO_oTstDict;
        public TstDefRqCtx(BaseRqCtx oRedoRqCtx, Dictionary<string, TickSizeTable> oTstDict)
        {
            PRO_oRedoRqCtx = oRedoRqCtx;
            PRO_oTstDict = new List<KeyValuePair<string, TickSizeTable>>(oTstDict);
        }
        /// <summary>
        /// One table named by its tick size type; giveTstypeTbl adds it to the engine when new.
        /// </summary>
        public TstDefRqCtx(BaseRqCtx oRedoRqCtx, string sTstKey)
        {
            PRO_oRedoRqCtx = oRedoRqCtx;
            PRO_oTstDict = new List<KeyValuePair<string, TickSizeTable>>();
            PRO_oTstDict.Add(new KeyValuePair<string, TickSizeTable>(sTstKey, null));
        }
        public TstDefRqCtx(OMRequest oRq, BaseRqCb oCb, BaseRqCtx oCtx, Dictionary<string, TickSizeTable> oTstDict)
        {
            PRO_oRedoRpRq = oRq;
            PRO_oRedoRpCb = oCb;
            PRO_oRedoRpCtx = oCtx;
            PRO_oTstDict = new List<KeyValuePair<string, TickSizeTable>>(oTstDict);
        }
        public TstDefRqCtx()
        {
        }
    }

    internal class UpdateBracketLevelRqCtx : BaseRqCtx
    {
        protected internal TsConn PRO_oConn;
        protected internal AccountInfo PRO_oAccount;
        protected internal string PRO_sOrderNum;
        protected internal bool PRO_bTarget;
        protected internal int PRO_iOldTickOffset;
        protected internal int PRO_iNewTickOffset;
        protected internal object PRO_oContext;
        public UpdateBracketLevelRqCtx(TsConn oConn, AccountInfo oAccount, string sOrderNum, bool bTarget, int iOldTickOffset, int iNewTickOffset, object oContext)
        {
            PRO_oConn = oConn;
            PRO_oAccount = oAccount;
            PRO_sOrderNum = sOrderNum;
            PRO_bTarget = bTarget;
            PRO_iOldTickOffset = iOldTickOffset;
            PRO_iNewTickOffset = iNewTickOffset;
            PRO_oContext = oContext;
        }
        public UpdateBracketLevelRqCtx()
        {
        }
    }
}
