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
        protected internal OrderReportWatchCb PRO_oOrderReportWatchCb;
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
        public TstDefRqCb(BaseConn oConn) : base(oConn)
        {
        }
        public TstDefRqCb()
        {
        }
    }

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
