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
    internal class BaseRqCb
    {
        protected virtual void prepareForRp(OMRequest oRq, OMNM oNM, object oContext) { }
        protected internal virtual void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode) { }
        protected internal virtual void processRqHndl(OMRequest oRq, OMNM oNM, object oContext) { }
        protected internal BaseConn PRO_oConn;
        protected internal REngine PRO_oEngine;
        public void renotify(OMRequest oRq, object oContext) { }
        public void processServiceError(OMRequest oRq, int iRpCode)
        {
        }
        public void removeRq(OMRequest oRq)
        {
        }
        /// <summary>
        /// Replies reach the connection's engine.
        /// </summary>
        public BaseRqCb(BaseConn oConn)
        {
            PRO_oConn = oConn;
            PRO_oEngine = oConn == null ? null : oConn.Engine;
        }
        public BaseRqCb()
        {
        }
    }

    internal class ChangePasswordRqCb : BaseRqCb
    {
        public ChangePasswordRqCb(TsConn p0)
        {
        }
        public ChangePasswordRqCb()
        {
        }
    }

    internal class CreateUserDefinedSpreadRqCb : BaseRqCb
    {
        public CreateUserDefinedSpreadRqCb(TsConn p0)
        {
        }
        public CreateUserDefinedSpreadRqCb()
        {
        }
    }

    internal class ExitPositionRqCb : BaseRqCb
    {
        public ExitPositionRqCb(TsConn p0)
        {
        }
        public ExitPositionRqCb()
        {
        }
    }

    internal class GetEasyToBorrowListRqCb : BaseRqCb
    {
        public GetEasyToBorrowListRqCb(TsConn p0)
        {
        }
        public GetEasyToBorrowListRqCb()
        {
        }
    }

    internal class GetExchangeRoutesRqCb : BaseRqCb
    {
        public GetExchangeRoutesRqCb(TsConn p0)
        {
        }
        public GetExchangeRoutesRqCb()
        {
        }
    }

    internal class GetProductRmsSettingsRqCb : BaseRqCb
    {
        public GetProductRmsSettingsRqCb(TsConn p0)
        {
        }
        public GetProductRmsSettingsRqCb()
        {
        }
    }

    internal class LinkOrdersRqCb : BaseRqCb
    {
        public LinkOrdersRqCb(TsConn p0)
        {
        }
        public LinkOrdersRqCb()
        {
        }
    }

    internal class ListAccountsRqCb : BaseRqCb
    {
        public ListAccountsRqCb(TsConn p0)
        {
        }
        public ListAccountsRqCb()
        {
        }
    }

    internal class ListExchangePermissionsRqCb : BaseRqCb
    {
        public ListExchangePermissionsRqCb(TsConn p0)
        {
        }
        public ListExchangePermissionsRqCb()
        {
        }
    }

    internal class LoginInfoRqCb : BaseRqCb
    {
        public LoginInfoRqCb(BaseConn p0)
        {
        }
        public LoginInfoRqCb()
        {
        }
    }

    internal class ModifyOrderListRqCb : BaseRqCb
    {
        public ModifyOrderListRqCb(TsConn p0)
        {
        }
        public ModifyOrderListRqCb()
        {
        }
    }

    internal class ModifyOrderRefDataRqCb : BaseRqCb
    {
        public ModifyOrderRefDataRqCb(TsConn p0)
        {
        }
        public ModifyOrderRefDataRqCb()
        {
        }
    }

    internal class PullOrdersRqCb : BaseRqCb
    {
        public PullOrdersRqCb(TsConn p0)
        {
        }
        public PullOrdersRqCb()
        {
        }
    }

    internal class RothFillsRqCb : BaseRqCb
    {
        public RothFillsRqCb(TsConn p0)
        {
        }
        public RothFillsRqCb()
        {
        }
    }

    internal class ShowBracketsRqCb : BaseRqCb
    {
        public ShowBracketsRqCb(TsConn p0)
        {
        }
        public ShowBracketsRqCb()
        {
        }
    }

    internal class ShowOrderHistoryDatesRqCb : BaseRqCb
    {
        public ShowOrderHistoryDatesRqCb(TsConn p0)
        {
        }
        public ShowOrderHistoryDatesRqCb()
        {
        }
    }

    internal class ShowOrdersRqCb : BaseRqCb
    {
        public ShowOrdersRqCb(TsConn p0)
        {
        }
        public ShowOrdersRqCb()
        {
        }
    }

    internal class ShowQuotesRqCb : BaseRqCb
    {
        public ShowQuotesRqCb(TsConn p0)
        {
        }
        public ShowQuotesRqCb()
        {
        }
    }

    internal class SingleOrderHistoryRqCb : BaseRqCb
    {
        public SingleOrderHistoryRqCb(TsConn p0, OrderReportWatchCb oOrderReportWatchCb, LineInfoWatchCb oLineInfoWatchCb)
        {
        }
        public SingleOrderHistoryRqCb()
        {
        }
    }

    internal class SubmitOrderRqCb : BaseRqCb
    {
        public SubmitOrderRqCb(TsConn p0)
        {
        }
        public SubmitOrderRqCb()
        {
        }
    }

    internal class SubmitQuoteCancelRqCb : BaseRqCb
    {
        public SubmitQuoteCancelRqCb(TsConn p0)
        {
        }
        public SubmitQuoteCancelRqCb()
        {
        }
    }

    internal class SubmitQuoteRqCb : BaseRqCb
    {
        public SubmitQuoteRqCb(TsConn p0)
        {
        }
        public SubmitQuoteRqCb()
        {
        }
    }

    internal class TstDefRqCb : BaseRqCb
    {
        public TstDefRqCb(BaseConn p0)
        {
        }
        public TstDefRqCb()
        {
        }
    }

    internal class UpdateBracketLevelRqCb : BaseRqCb
    {
        public UpdateBracketLevelRqCb(TsConn p0)
        {
        }
        public UpdateBracketLevelRqCb()
        {
        }
    }
}
