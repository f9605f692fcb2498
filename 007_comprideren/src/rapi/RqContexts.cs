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

    internal class CreateUserDefinedSpreadRqCtx : BaseRqCtx
    {
        public CreateUserDefinedSpreadRqCtx(TsConn p0, AccountInfo oAccount, string sExchange, string sTradeRoute, string sEntryType, string sStrategyType, ReadOnlyCollection<string> oLegSymbols, ReadOnlyCollection<int> oLegRatios, object oContext)
        {
        }
        public CreateUserDefinedSpreadRqCtx()
        {
        }
    }

    internal class ExitPositionRqCtx : BaseRqCtx
    {
        public ExitPositionRqCtx(TsConn p0, AccountInfo oAccount, string sExchange, string sSymbol, string sEntryType, string sTradingAlgorithm, object oContext)
        {
        }
        public ExitPositionRqCtx()
        {
        }
    }

    internal class GetEasyToBorrowListRqCtx : BaseRqCtx
    {
        public GetEasyToBorrowListRqCtx(object oContext)
        {
        }
        public GetEasyToBorrowListRqCtx()
        {
        }
    }

    internal class GetExchangeRoutesRqCtx : BaseRqCtx
    {
        public GetExchangeRoutesRqCtx(object oContext)
        {
        }
        public GetExchangeRoutesRqCtx()
        {
        }
    }

    internal class GetProductRmsSettingsRqCtx : BaseRqCtx
    {
        public GetProductRmsSettingsRqCtx(AccountInfo oAccount, object oContext)
        {
        }
        public GetProductRmsSettingsRqCtx()
        {
        }
    }

    internal class ListAccountsRqCtx : BaseRqCtx
    {
        public ListAccountsRqCtx(object p0)
        {
        }
        public ListAccountsRqCtx()
        {
        }
    }

    internal class ListExchangePermissionsRqCtx : BaseRqCtx
    {
        public ListExchangePermissionsRqCtx(object oContext)
        {
        }
        public ListExchangePermissionsRqCtx()
        {
        }
    }

    internal class LoginInfoRqCtx : BaseRqCtx
    {
        public LoginInfoRqCtx(object oUserCtx)
        {
        }
        public LoginInfoRqCtx()
        {
        }
    }

    internal class ModifyOrderListRqCtx : BaseRqCtx
    {
        public ModifyOrderListRqCtx(TsConn p0, ReadOnlyCollection<ModifyOrderParams> oList)
        {
        }
        public ModifyOrderListRqCtx()
        {
        }
    }

    internal class PriceRefDataRqCtx : BaseRqCtx
    {
        protected internal BaseRqCb PRO_oRedoRpCb;
        protected internal OMRequest PRO_oRedoRpRq;
        protected internal object PRO_oRedoRpCtx;
        protected internal BaseRqCtx PRO_oRedoRqCtx;
        protected internal List<KeyValuePair<string, PriceRefData>> PRO_oPrdDict;
        public PriceRefDataRqCtx(CreateUserDefinedSpreadRqCtx oRqCtx, Dictionary<string, PriceRefData> oPriceRefDataDict)
        {
        }
        public PriceRefDataRqCtx(ExitPositionRqCtx oParams, PriceRefData oPrd)
        {
        }
        public PriceRefDataRqCtx(ModifyOrderListRqCtx oModifyOrderListRqCtx, Dictionary<string, PriceRefData> oPrdDict)
        {
        }
        public PriceRefDataRqCtx(OrderTreeElseCtx oOtec, Dictionary<string, PriceRefData> prdMap)
        {
        }
        public PriceRefDataRqCtx(SendOrderRqCtx oRqCtx, Dictionary<string, PriceRefData> oPrdDict)
        {
        }
        public PriceRefDataRqCtx(SubmitQuoteCancelRqCtx oSubmitQuoteCancelRqCtx, PriceRefData oPrd)
        {
        }
        public PriceRefDataRqCtx(SubmitQuoteRqCtx oSubmitQuoteRqCtx, PriceRefData oPrd)
        {
        }
        public PriceRefDataRqCtx(GetPriceIncrInfoRqCtx oCtx, PriceRefData oRefData)
        {
        }
        public PriceRefDataRqCtx(OMRequest oRq, BasePrdRqCb p1, BasePrdRqCtx oCtx, Dictionary<string, PriceRefData> p3)
        {
        }
        public PriceRefDataRqCtx()
        {
        }
    }

    internal class RothFillsRqCtx : BaseRqCtx
    {
        public RothFillsRqCtx(TsConn p0, AccountInfo oAccount, int iStartSsboe, int iEndSsboe, object oContext)
        {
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

    internal class SendOrderRqCtx : BaseRqCtx
    {
        public SendOrderRqCtx(TsConn p0, string sRq, string sOrderOpType, bool bAcctOnce, ReadOnlyCollection<OrderParams> oList, BracketParams oBracketParams)
        {
        }
        public SendOrderRqCtx()
        {
        }
    }

    internal class ShowBracketsRqCtx : BaseRqCtx
    {
        public OMRequest oStopRq { get; set; }
        public OMRequest oTargetRq { get; set; }
        public ShowBracketsRqCtx(TsConn p0, AccountInfo oAccount, object oContext)
        {
        }
        public ShowBracketsRqCtx()
        {
        }
    }

    internal class ShowOrderHistoryDatesRqCtx : BaseRqCtx
    {
        public ShowOrderHistoryDatesRqCtx(TsConn p0, object oContext)
        {
        }
        public ShowOrderHistoryDatesRqCtx()
        {
        }
    }

    internal class ShowOrdersRqCtx : BaseRqCtx
    {
        public ShowOrdersRqCtx(TsConn p0, AccountInfo oAccount, int iStartSsboe, int iEndSsboe, bool bAll, object oContext)
        {
        }
        public ShowOrdersRqCtx(TsConn p0, AccountInfo oAccount, string sDate, object oContext)
        {
        }
        public ShowOrdersRqCtx()
        {
        }
    }

    internal class ShowQuotesRqCtx : BaseRqCtx
    {
        public ShowQuotesRqCtx(TsConn p0, AccountInfo oAccount, object oContext)
        {
        }
        public ShowQuotesRqCtx()
        {
        }
    }

    internal class SingleOrderHistoryRqCtx : BaseRqCtx
    {
        public SingleOrderHistoryRqCtx(TsConn p0, AccountInfo oAccount, string sOrderNum, string sDate, object oContext)
        {
        }
        public SingleOrderHistoryRqCtx()
        {
        }
    }

    internal class SubmitOrderRqCtx : BaseRqCtx
    {
        public SubmitOrderRqCtx(TsConn p0, ReadOnlyCollection<OrderParams> oList)
        {
        }
        public SubmitOrderRqCtx()
        {
        }
    }

    internal class SubmitQuoteCancelRqCtx : BaseRqCtx
    {
        public SubmitQuoteCancelRqCtx(TsConn p0, ReadOnlyCollection<QuoteCancelParams> oList)
        {
        }
        public SubmitQuoteCancelRqCtx()
        {
        }
    }

    internal class SubmitQuoteRqCtx : BaseRqCtx
    {
        public SubmitQuoteRqCtx(TsConn p0, ReadOnlyCollection<QuoteParams> oList)
        {
        }
        public SubmitQuoteRqCtx()
        {
        }
    }

    internal class TstDefRqCtx : BaseRqCtx
    {
        protected internal List<KeyValuePair<string, TickSizeTable>> PRO_oTstDict;
        public TstDefRqCtx(CreateUserDefinedSpreadRqCtx oRqCtx, Dictionary<string, TickSizeTable> oTstDict)
        {
        }
        public TstDefRqCtx(ExitPositionRqCtx oParams, object p1)
        {
        }
        public TstDefRqCtx(ModifyOrderListRqCtx oModifyOrderListRqCtx, Dictionary<string, TickSizeTable> oTstDict)
        {
        }
        public TstDefRqCtx(SendOrderRqCtx oRqCtx, Dictionary<string, TickSizeTable> oTstDict)
        {
        }
        public TstDefRqCtx(SubmitQuoteCancelRqCtx oSubmitQuoteCancelRqCtx, object p1)
        {
        }
        public TstDefRqCtx(SubmitQuoteRqCtx oSubmitQuoteRqCtx, object p1)
        {
        }
        public TstDefRqCtx(object p0, object p1)
        {
        }
        public TstDefRqCtx(GetPriceIncrInfoRqCtx oCtx, string p1)
        {
        }
        public TstDefRqCtx(OMRequest oRq, BasePrdRqCb p1, BasePrdRqCtx oCtx, Dictionary<string, TickSizeTable> p3)
        {
        }
        public TstDefRqCtx(OMRequest oRq, PriceRefDataRqCb p1, BaseRqCtx oCtx, Dictionary<string, TickSizeTable> oTstDict)
        {
        }
        public TstDefRqCtx()
        {
        }
    }

    internal class UpdateBracketLevelRqCtx : BaseRqCtx
    {
        public UpdateBracketLevelRqCtx(TsConn p0, AccountInfo oAccount, string sOrderNum, bool bTarget, int iOldTickOffset, int iNewTickOffset, object oContext)
        {
        }
        public UpdateBracketLevelRqCtx()
        {
        }
    }
}
