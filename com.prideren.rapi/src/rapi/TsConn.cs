using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using com.prideren.omne;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi {
  /// <summary>This connection handles trading functionality, including order/account subscriptions, order management, post-trade reporting, and position querying.
  /// <para>Application developers should not interact with this class directly. Instead, they should call methods defined in the <see cref="REngine"/> class,
  /// which will delegate calls to the appropriate connection object to make the request. Callers should not rely on the addresses of the returned objects
  /// to remain the same across different logins. The methods in this class that return connection objects may return new objects for each login session,
  /// even when using credentials with the same username for multiple sessions.</para>
  /// </summary>
  internal class TsConn : BaseConn {

    /// <summary>
    /// Both watches stay null until their subscribe methods succeed.
    /// </summary>
    protected internal WatchInfo PRO_oAssignAccountWatch = null;
    protected internal WatchInfo PRO_oEasyToBorrowWatch = null;

    protected internal AssignAccountWatchCb PRO_oAssignAccountWatchCb = null;
    protected internal AutoLiquidateWatchCb PRO_oAutoLiquidateWatchCb = null;
    protected internal LineInfoWatchCb PRO_oLineInfoWatchCb = null;
    protected internal OrderReportWatchCb PRO_oOrderReportWatchCb = null;
    protected internal QuoteInfoWatchCb PRO_oQuoteInfoWatchCb = null;
    protected internal BracketWatchCb PRO_oStopBracketWatchCb = null;
    protected internal BracketWatchCb PRO_oTargetBracketWatchCb = null;
    protected internal EasyToBorrowWatchCb PRO_oEasyToBorrowWatchCb = null;
    protected internal TradeRouteWatchCb PRO_oTradeRouteWatchCb = null;
    protected internal GetExchangeRoutesRqCb PRO_oGetExchangeRoutesRqCb = null;
    protected internal ListAccountsRqCb PRO_oListAccountsRqCb = null;
    protected internal ListExchangePermissionsRqCb PRO_oListExchangePermissionsRqCb = null;
    protected internal CancelOrderRqCb PRO_oCancelOrderRqCb = null;
    protected internal ChangePasswordRqCb PRO_oChangePasswordRqCb = null;
    protected internal CreateUserDefinedSpreadRqCb PRO_oCreateUserDefinedSpreadRqCb = null;
    protected internal ExitPositionRqCb PRO_oExitPositionRqCb = null;
    protected internal GetEasyToBorrowListRqCb PRO_oGetEasyToBorrowListRqCb = null;
    protected internal GetProductRmsSettingsRqCb PRO_oGetProductRmsSettingsRqCb = null;
    protected internal LinkOrdersRqCb PRO_oLinkOrdersRqCb = null;
    protected internal ModifyOrderListRqCb PRO_oModifyOrderListRqCb = null;
    protected internal ModifyOrderRefDataRqCb PRO_oModifyOrderRefDataRqCb = null;
    protected internal PullOrdersRqCb PRO_oPullOrdersRqCb = null;
    protected internal RothFillsRqCb PRO_oRothFillsRqCb = null;
    protected internal ShowBracketsRqCb PRO_oShowBracketsRqCb = null;
    protected internal ShowOrdersRqCb PRO_oShowOrdersRqCb = null;
    protected internal ShowOrderHistoryDatesRqCb PRO_oShowOrderHistoryDatesRqCb = null;
    protected internal ShowQuotesRqCb PRO_oShowQuotesRqCb = null;
    protected internal SingleOrderHistoryRqCb PRO_oSingleOrderHistoryRqCb = null;
    protected internal SubmitOrderRqCb PRO_oSubmitOrderRqCb = null;
    protected internal SubmitQuoteCancelRqCb PRO_oSubmitQuoteCancelRqCb = null;
    protected internal SubmitQuoteRqCb PRO_oSubmitQuoteRqCb = null;
    protected internal UpdateBracketLevelRqCb PRO_oUpdateBracketLevelRqCb = null;

    /// <summary>
    /// Keyed by account hash. One entry per account, holding its order and bracket watch state.
    /// </summary>
    protected internal Dictionary<string, AccountWatchCtx> PRO_oAccountWatchDict = null;
    /// <summary>
    /// Keyed by account hash. Holds at most one auto-liquidate watch per account.
    /// </summary>
    protected internal Dictionary<string, WatchInfo> PRO_oAutoLiquidateWatchDict = null;

    // User Responsibilities Field IDs for Auto-Liquidate Threshold
    private int[] aiAutoLiquidateThresholdCurrentValueFlds = new int[] { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID, FieldIds.CURRENT_VALUE };

    public override string Description() {
      return "Trading System Connection";
    }

    /// <summary>Indicates whether or not this connection object represents the trading system connection</summary>
    /// <returns>
    /// <list type="table">
    /// <item>
    /// <description><c>ConnectionId.TradingSystem</c></description>
    /// <description>This is a trading system connection</description>
    /// </item>
    /// <item>
    /// <description><c>ConnectionId.MarketData</c></description>
    /// <description>This is a market data connection</description>
    /// </item>
    /// <item>
    /// <description><c>ConnectionId.History</c></description>
    /// <description>This is a history data connection</description>
    /// </item>
    /// </list>
    /// </returns>
    public override ConnectionId ConnectionId {
      get { return ConnectionId.TradingSystem; }
    }

    /// <summary>Instantiate a new trading system connection.</summary>
    /// <param name="oEngine">Engine instance</param>
    /// <param name="sName">machine-friendly identifier for this connection instance</param>
    public TsConn(REngine oEngine, string sName) : base(oEngine, sName) {
      init();
    }

    /// <summary>Initialize the trading system connection</summary>
    protected internal void init() {
      PRO_oAssignAccountWatch = null; // the trading system tells this application what accounts it trades
      PRO_oEasyToBorrowWatch = null;

      // The callbacks are built once per connection and shared by every request of their kind.
      PRO_oAssignAccountWatchCb = new AssignAccountWatchCb(this);
      PRO_oAutoLiquidateWatchCb = new AutoLiquidateWatchCb(this);
      PRO_oLineInfoWatchCb = new LineInfoWatchCb(this);
      PRO_oOrderReportWatchCb = new OrderReportWatchCb(this);
      PRO_oQuoteInfoWatchCb = new QuoteInfoWatchCb(this);
      // Target and stop bracket watches share one callback type, told apart by the flag.
      PRO_oStopBracketWatchCb = new BracketWatchCb(this, false);
      PRO_oTargetBracketWatchCb = new BracketWatchCb(this, true);
      PRO_oEasyToBorrowWatchCb = new EasyToBorrowWatchCb(this);
      PRO_oTradeRouteWatchCb = new TradeRouteWatchCb(this);
      PRO_oGetExchangeRoutesRqCb = new GetExchangeRoutesRqCb(this);
      PRO_oListAccountsRqCb = new ListAccountsRqCb(this);
      PRO_oListExchangePermissionsRqCb = new ListExchangePermissionsRqCb(this);
      PRO_oCancelOrderRqCb = new CancelOrderRqCb(this);
      PRO_oChangePasswordRqCb = new ChangePasswordRqCb(this);
      PRO_oCreateUserDefinedSpreadRqCb = new CreateUserDefinedSpreadRqCb(this);
      PRO_oExitPositionRqCb = new ExitPositionRqCb(this);
      PRO_oGetEasyToBorrowListRqCb = new GetEasyToBorrowListRqCb(this);
      PRO_oGetProductRmsSettingsRqCb = new GetProductRmsSettingsRqCb(this);
      PRO_oLinkOrdersRqCb = new LinkOrdersRqCb(this);
      PRO_oModifyOrderListRqCb = new ModifyOrderListRqCb(this);
      PRO_oModifyOrderRefDataRqCb = new ModifyOrderRefDataRqCb(this);
      PRO_oPullOrdersRqCb = new PullOrdersRqCb(this);
      PRO_oRothFillsRqCb = new RothFillsRqCb(this);
      PRO_oShowBracketsRqCb = new ShowBracketsRqCb(this);
      PRO_oShowOrdersRqCb = new ShowOrdersRqCb(this);
      PRO_oShowOrderHistoryDatesRqCb = new ShowOrderHistoryDatesRqCb(this);
      PRO_oShowQuotesRqCb = new ShowQuotesRqCb(this);
      // The single-order history callback is given the order report and line info callbacks, so it
      // can pass history records on to them.
      PRO_oSingleOrderHistoryRqCb = new SingleOrderHistoryRqCb(this, PRO_oOrderReportWatchCb, PRO_oLineInfoWatchCb);
      PRO_oSubmitOrderRqCb = new SubmitOrderRqCb(this);
      PRO_oSubmitQuoteCancelRqCb = new SubmitQuoteCancelRqCb(this);
      PRO_oSubmitQuoteRqCb = new SubmitQuoteRqCb(this);
      PRO_oUpdateBracketLevelRqCb = new UpdateBracketLevelRqCb(this);

      PRO_oAccountWatchDict = new Dictionary<string, AccountWatchCtx>();
      PRO_oAutoLiquidateWatchDict = new Dictionary<string, WatchInfo>();
    }

    /// <summary>Perform any pre-start routines</summary>
    protected override void preStart() {
    }

    /// <summary>Perform any post-stop routines</summary>
    protected override void postStop() {
    }

    /// <summary><c>LOGIN_RP</c> processing.</summary>
    /// <param name="oNM">The login rp message</param>
    /// <param name="iType">The login rp type</param>
    /// <param name="oWatch">The request's watch context</param>
    /// <param name="oContext">Opaque context that was passed when the request was added</param>
    /// <param name="sRp">login success rp code</param>
    protected internal override void processLoginRp(OMNM oNM, int iType, WatchInfo oWatch, object oContext, string sRp) {
      // Base processing runs first, so connection state is updated before account retrieval
      // starts.
      base.processLoginRp(oNM, iType, oWatch, oContext, sRp);

      // An empty reply code or "0" means the login succeeded. Only then is account information
      // requested.
      if (string.IsNullOrEmpty(sRp) || (sRp == "0")) { // login is complete - request account info
        loginInfo();
      }
    }

    /// <summary>Send a change password request.</summary>
    /// <param name="sOldPassword">current password</param>
    /// <param name="sNewPassword">new password</param>
    protected internal void changePassword(string sOldPassword, string sNewPassword) {
      // Both passwords must be non-empty.
      if ( string.IsNullOrEmpty(sOldPassword) || string.IsNullOrEmpty(sNewPassword) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "changePassword");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "changePassword");
      }
      OMNM oChangePasswordRq = new OMNM();
      oChangePasswordRq.OMaddData(0, Constants.CHANGE_PASSWORD_RQ);
      // Both passwords are sent only as MD5 hashes. Each hash byte is written as two uppercase hex
      // digits, with bytes joined by "-".
      oChangePasswordRq.OMaddData(FieldIds.OLD_PASSWORD, Utils.EncryptDataToMd5HashAndFormat(sOldPassword, "X2", "-"));
      oChangePasswordRq.OMaddData(FieldIds.NEW_PASSWORD, Utils.EncryptDataToMd5HashAndFormat(sNewPassword, "X2", "-"));

      PRO_oOse.addRq(oChangePasswordRq, PRO_oChangePasswordRqCb, null);
    }

    /// <summary>Send a cancel orders request for one or more OrderParams.</summary>
    /// <param name="oAccountList">a list of OrderParams Account objects</param>
    /// <param name="oOrderNumList">a list of OrderParams order numbers</param>
    /// <param name="oEntryTypeList">a list of OrderParams order entry types</param>
    /// <param name="oAlgorithmList">a list of OrderParams order trading algorithms</param>
    /// <param name="oUserMsgList">a list of OrderParams order reference messages</param>
    /// <param name="oContextList">a list of OrderParams order contexts</param>
    protected internal void cancelOrderList(ReadOnlyCollection<AccountInfo> oAccountList, ReadOnlyCollection<string> oOrderNumList, ReadOnlyCollection<string> oEntryTypeList, ReadOnlyCollection<string> oAlgorithmList, ReadOnlyCollection<string> oUserMsgList, ReadOnlyCollection<object> oContextList) {
      // All six lists must be non-null, non-empty and the same length. Index i of each list
      // describes the same order.
      if ( (oAccountList == null) || (oOrderNumList == null) || (oEntryTypeList == null) || (oAlgorithmList == null) || (oUserMsgList == null) || (oContextList == null) || (oAccountList.Count <= 0) || (oAccountList.Count != oOrderNumList.Count) || (oAccountList.Count != oEntryTypeList.Count) || (oAccountList.Count != oAlgorithmList.Count) || (oAccountList.Count != oUserMsgList.Count) || (oAccountList.Count != oContextList.Count) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "cancelOrderList");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "cancelOrderList");
      }

      OMNM oCancelOrderRq = new OMNM();
      oCancelOrderRq.OMaddData(0, Constants.CANCEL_ORDER_RQ);
      oCancelOrderRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oCancelOrderRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oCancelOrderRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oCancelOrderRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oCancelOrderRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      // Accounts are written as one block, then order numbers, then entry types, algorithms and
      // messages. Each block follows list order, so the nth value of every block refers to the
      // same order.
      foreach ( AccountInfo oAccount in oAccountList ) { // load account fields once
        if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) { // verify account info
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "cancelOrderList");
        }
        oCancelOrderRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
        oCancelOrderRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
        oCancelOrderRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      }
      for ( int i = 0; i < oOrderNumList.Count; i++ ) { // load repeating fields
        if ( string.IsNullOrEmpty(oOrderNumList[i]) ) { // order numbers are required
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "cancelOrderList");
        }
        // The caller's context is stored against the order number before the request is sent, so
        // cancel updates for that order can find it.
        PRO_oEngine.setOrderContext(oOrderNumList[i], oContextList[i]);
        oCancelOrderRq.OMaddData(FieldIds.ORDER_NUM, oOrderNumList[i]);
      }
      foreach ( string sEntryType in oEntryTypeList ) { // load repeating fields
        if ( string.IsNullOrEmpty(sEntryType) ) { // entry types are required
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "cancelOrderList");
        }
        oCancelOrderRq.OMaddData(FieldIds.ENTRY_TYPE, sEntryType);
      }
      foreach ( string sAlgorithm in oAlgorithmList ) { // load repeating fields
        // Empty algorithms and messages are sent as empty strings rather than skipped. This keeps
        // every block the same length.
        if ( string.IsNullOrEmpty(sAlgorithm) ) { // algorithms are optional
          oCancelOrderRq.OMaddData(FieldIds.TRADING_ALGORITHM, string.Empty);
        } else {
          oCancelOrderRq.OMaddData(FieldIds.TRADING_ALGORITHM, sAlgorithm);
        }
      }
      foreach ( string sUserMsg in oUserMsgList ) { // load repeating fields
        if ( string.IsNullOrEmpty(sUserMsg) ) { // reference messages are optional
          oCancelOrderRq.OMaddData(FieldIds.USER_REF_MSG, string.Empty);
        } else {
          oCancelOrderRq.OMaddData(FieldIds.USER_REF_MSG, sUserMsg);
        }
      }

      PRO_oOse.addRq(oCancelOrderRq, PRO_oCancelOrderRqCb, null);
    }

    /// <summary>Send a request to create a user defined spread.</summary>
    /// <param name="oAccount">Account</param>
    /// <param name="sExchange">Exchange</param>
    /// <param name="sTradeRoute">Trade route</param>
    /// <param name="sEntryType">Entry type</param>
    /// <param name="sStrategyType">Strategy type (pass "user_defined_custom" for custom strategies)</param>
    /// <param name="oLegSymbols">List of symbols for each leg of spread</param>
    /// <param name="oLegRatios">List of ratios corresponding to the list of leg symbols</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void createUserDefinedSpread(AccountInfo oAccount, string sExchange, string sTradeRoute, string sEntryType, string sStrategyType, ReadOnlyCollection<string> oLegSymbols, ReadOnlyCollection<int> oLegRatios, object oContext) {
      // The exchange is not among the required fields checked here.
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || string.IsNullOrEmpty(sTradeRoute) || string.IsNullOrEmpty(sEntryType) || string.IsNullOrEmpty(sStrategyType) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "createUserDefinedSpread");
      }
      if ( (oLegSymbols.Count < 1) || (oLegRatios.Count < 1) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "createUserDefinedSpread");
      }
      // Leg symbols and ratios are paired by index, so the counts must match.
      if ( oLegSymbols.Count != oLegRatios.Count ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "createUserDefinedSpread");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "createUserDefinedSpread");
      }
      OMNM oCreateUserDefinedSpreadRq = new OMNM();
      // Leg fields are added before the request type and shared fields. The leg loop may return
      // early to wait for reference data.
      for ( int i = 0; i < oLegSymbols.Count; i++ ) { // load legs
        bool bNeedPriceRefData = false;
        bool bNeedTickSizeTable = false;
        PriceRefData oPriceRefData;
        TickSizeTable oTst;
        int iPrdErr;
        PRO_oEngine.verifyPrd(sExchange, oLegSymbols[i], out oPriceRefData, out oTst, out iPrdErr, out bNeedPriceRefData, out bNeedTickSizeTable);
        // When a leg's reference data is missing, the spread is deferred through a context that
        // holds every argument. Only the first leg that needs data is requested in this call.
        if ( bNeedPriceRefData ) { // route to request that needs prd
          CreateUserDefinedSpreadRqCtx oRqCtx = new CreateUserDefinedSpreadRqCtx(this, oAccount, sExchange, sTradeRoute, sEntryType, sStrategyType, oLegSymbols, oLegRatios, oContext); // create context for current request & pass along to prd
          Dictionary<string, PriceRefData> oPriceRefDataDict = new Dictionary<string, PriceRefData>();
          if ( bNeedPriceRefData ) {
            oPriceRefDataDict.Add(oPriceRefData.Key, oPriceRefData);
          }
          PriceRefDataRqCtx oPriceRefDataRqCtx = new PriceRefDataRqCtx(oRqCtx, oPriceRefDataDict);
          PRO_oEngine.priceRefData(oPriceRefDataRqCtx);
          return;
        } else if ( bNeedTickSizeTable ) { // route to request that needs tstype
          CreateUserDefinedSpreadRqCtx oRqCtx = new CreateUserDefinedSpreadRqCtx(this, oAccount, sExchange, sTradeRoute, sEntryType, sStrategyType, oLegSymbols, oLegRatios, oContext); // create context for current request & pass along to tstype
          Dictionary<string, TickSizeTable> oTstDict = new Dictionary<string, TickSizeTable>();
          if ( bNeedTickSizeTable ) {
            oTstDict.Add(oTst.Key, oTst);
          }
          TstDefRqCtx oTstDefRqCtx = new TstDefRqCtx(oRqCtx, oTstDict);
          PRO_oEngine.giveTstypeTbl(oTstDefRqCtx);
          return;
        } else if ( iPrdErr != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iPrdErr, this, "createUserDefinedSpread");
        }
        // A leg whose reference data has no instrument type or session group fails as NOT_STARTED,
        // not as a bad argument.
        if ( string.IsNullOrEmpty(oPriceRefData.InstrumentType) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "createUserDefinedSpread");
        }
        if ( string.IsNullOrEmpty(oPriceRefData.SessionGroup) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "createUserDefinedSpread");
        }
        oCreateUserDefinedSpreadRq.OMaddData(FieldIds.USER_DEFINED_SPREAD_LEG, oPriceRefData.Symbol);
        oCreateUserDefinedSpreadRq.OMaddData(FieldIds.EXCHANGE_GROUP, oPriceRefData.SessionGroup);
        oCreateUserDefinedSpreadRq.OMaddData(FieldIds.INSTRUMENT_TYPE, oPriceRefData.InstrumentType);
        // Positive ratios get an explicit "+". Zero and negative ratios keep their own form: 2
        // becomes "+2", -1 stays "-1" and 0 stays "0".
        StringBuilder oRatio = new StringBuilder(); // need to include sign indicator with ratio if non-zero
        int iLegRatio = oLegRatios[i];
        string sLegRatio = iLegRatio.ToString(CultureInfo.InvariantCulture);
        if ( oLegRatios[i] > 0 ) {
          oRatio.AppendFormat("+{0}", sLegRatio);
        } else {
          oRatio.AppendFormat("{0}", sLegRatio);
        }
        oCreateUserDefinedSpreadRq.OMaddData(FieldIds.SPREAD_LEG_RATIO, oRatio.ToString());
      }
      oCreateUserDefinedSpreadRq.OMaddData(0, Constants.CREATE_USER_DEFINED_SPREAD_RQ);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);

      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.AGGREGATION_GROUP, sExchange);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.TRADE_ROUTE, sTradeRoute);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.ENTRY_TYPE, sEntryType);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.STRATEGY_TYPE, sStrategyType);

      // The leg count is sent as an invariant-culture string, for example "3".
      int iNumLegs = oLegSymbols.Count;
      string sNumLegs = iNumLegs.ToString(CultureInfo.InvariantCulture);
      oCreateUserDefinedSpreadRq.OMaddData(FieldIds.LEG_COUNT, sNumLegs);

      // A fresh context is built for the reply, separate from any deferred context made above.
      CreateUserDefinedSpreadRqCtx oCreateUserDefinedSpreadRqCtx = new CreateUserDefinedSpreadRqCtx(this, oAccount, sExchange, sTradeRoute, sEntryType, sStrategyType, oLegSymbols, oLegRatios, oContext);
      PRO_oOse.addRq(oCreateUserDefinedSpreadRq, PRO_oCreateUserDefinedSpreadRqCb, oCreateUserDefinedSpreadRqCtx);
    }

    /// <summary>Send an exit position request.</summary>
    /// <param name="oAccount">Account information</param>
    /// <param name="sExchange">exchange  (pass null to exit all contracts)</param>
    /// <param name="sSymbol">contract (pass null to exit all contracts)</param>
    /// <param name="sEntryType">entry type</param>
    /// <param name="sTradingAlgorithm">algo (pass null to get contract symbol algorithm value)</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void exitPosition(AccountInfo oAccount, string sExchange, string sSymbol, string sEntryType, string sTradingAlgorithm, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || string.IsNullOrEmpty(sEntryType) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "exitPosition");
      }
      // Exchange and symbol must be given together or both left empty. Both empty exits every
      // contract in the account.
      if ( (string.IsNullOrEmpty(sExchange) && !string.IsNullOrEmpty(sSymbol)) || (!string.IsNullOrEmpty(sExchange) && string.IsNullOrEmpty(sSymbol)) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "exitPosition");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "exitPosition");
      }

      bool bExitGroup = false;
      if ( string.IsNullOrEmpty(sExchange) && string.IsNullOrEmpty(sSymbol) ) {
        bExitGroup = true;
      }

      ExitPositionRqCtx oParams = new ExitPositionRqCtx(this, oAccount, sExchange, sSymbol, sEntryType, sTradingAlgorithm, oContext);
      PriceRefData oPrd = null;
      // Only a single-contract exit needs reference data, for its product code.
      if ( !bExitGroup ) {
        TickSizeTable oTst = null;
        bool bNeedPriceRefData;
        bool bNeedTickSizeTable;
        int iPrdErr;
        PRO_oEngine.verifyPrd(sExchange, sSymbol, out oPrd, out oTst, out iPrdErr, out bNeedPriceRefData, out bNeedTickSizeTable);
        if ( bNeedPriceRefData ) { // route to request that needs prd
          // The exit waits for reference data, and the whole call is run again from the stored
          // parameters.
          PriceRefDataRqCtx oPrdRqCtx = new PriceRefDataRqCtx(oParams, oPrd);
          PRO_oEngine.priceRefData(oPrdRqCtx);
          return;
        } else if ( bNeedTickSizeTable ) { // route to request that needs tstype
          TstDefRqCtx oTstRqCtx = new TstDefRqCtx(oParams, oTst.Key);
          PRO_oEngine.giveTstypeTbl(oTstRqCtx);
          return;
        } else if ( iPrdErr != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iPrdErr, this, "exitPosition");
        }
        // Reference data without a product code fails as NOT_STARTED.
        if ( string.IsNullOrEmpty(oPrd.ProductCode) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "exitPosition");
        }
      }
      OMNM oExitPositionRq = new OMNM();
      // A group exit and a contract exit use different request types. Only the contract form
      // carries exchange, symbol and product code.
      if ( bExitGroup ) {
        oExitPositionRq.OMaddData(0, Constants.EXIT_POSITION_RQ);
      } else {
        oExitPositionRq.OMaddData(0, Constants.EXIT_POSITION_CONTRACTWISE_RQ);
      }
      oExitPositionRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oExitPositionRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oExitPositionRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oExitPositionRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oExitPositionRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oExitPositionRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oExitPositionRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oExitPositionRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      if ( !bExitGroup ) {
        oExitPositionRq.OMaddData(FieldIds.EXCHANGE, sExchange);
        oExitPositionRq.OMaddData(FieldIds.SYMBOL, sSymbol);
        oExitPositionRq.OMaddData(749, oPrd.ProductCode); // product code field
      }
      oExitPositionRq.OMaddData(FieldIds.ENTRY_TYPE, sEntryType);
      // If no algorithm is given, the field is left out.
      if ( !string.IsNullOrEmpty(sTradingAlgorithm) ) {
        oExitPositionRq.OMaddData(FieldIds.TRADING_ALGORITHM, sTradingAlgorithm);
      }

      PRO_oOse.addRq(oExitPositionRq, PRO_oExitPositionRqCb, oParams);
    }

    /// <summary>Will cache the Price, Qty and Instrument data into the class member.</summary>
    /// <param name="sExch">exchange</param>
    /// <param name="sSym">contract</param>
    protected internal void loadRefData(string sExch, string sSym) {
      if ( string.IsNullOrEmpty(sExch) || string.IsNullOrEmpty(sSym) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "loadRefData");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "loadRefData");
      }
      OMNM oLoadRefDataRq = new OMNM();
      oLoadRefDataRq.OMaddData(0, Constants.LOAD_REF_DATA_RQ);
      oLoadRefDataRq.OMaddData(FieldIds.EXCHANGE, sExch);
      oLoadRefDataRq.OMaddData(FieldIds.SYMBOL, sSym);

      // This request is sent without a callback or context.
      PRO_oOse.sendMsg(oLoadRefDataRq);
    }

    /// <summary>Request the list of stocks that are currently available to be traded.</summary>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void getEasyToBorrowList(object oContext) {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "getEasyToBorrowList");
      }
      OMNM oGetEasyToBorrowListRq = new OMNM();
      GetEasyToBorrowListRqCtx oRqCtx = new GetEasyToBorrowListRqCtx(oContext);
      oGetEasyToBorrowListRq.OMaddData(0, Constants.GET_EASY_TO_BORROW_LIST_RQ);

      PRO_oOse.addRqDontStore(oGetEasyToBorrowListRq, PRO_oGetEasyToBorrowListRqCb, oRqCtx);
    }

    /// <summary>Request details on the Exchange, Trade Route and Routing instructions.</summary>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void getExchangeRoutes(object oContext) {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "getExchangeRoutes");
      }
      OMNM oGetExchangeRoutesRq = new OMNM();
      GetExchangeRoutesRqCtx oRqCtx = new GetExchangeRoutesRqCtx(oContext);
      oGetExchangeRoutesRq.OMaddData(0, Constants.GET_EXCHANGE_ROUTES_RQ);

      PRO_oOse.addRq(oGetExchangeRoutesRq, PRO_oGetExchangeRoutesRqCb, oRqCtx);
    }

    /// <summary>Request the RMS Settings for the product codes of the account.</summary>
    /// <param name="oAccount">Account</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void getProductCodeRmsSettings(AccountInfo oAccount, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "getProductCodeRmsSettings");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "getProductCodeRmsSettings");
      }
      OMNM oGetProductRmsSettingsRq = new OMNM();
      oGetProductRmsSettingsRq.OMaddData(0, Constants.GET_PRODUCT_RMS_SETTINGS_RQ);
      oGetProductRmsSettingsRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oGetProductRmsSettingsRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oGetProductRmsSettingsRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);

      GetProductRmsSettingsRqCtx oRqCtx = new GetProductRmsSettingsRqCtx(oAccount, oContext);
      PRO_oOse.addRq(oGetProductRmsSettingsRq, PRO_oGetProductRmsSettingsRqCb, oRqCtx);
    }

    /// <summary>Send a link orders request.</summary>
    /// <param name="oAccountList">a list of OrderParams Account objects</param>
    /// <param name="oOrderNumList">a list of OrderParams order numbers</param>
    protected internal void linkOrders(ReadOnlyCollection<AccountInfo> oAccountList, ReadOnlyCollection<string> oOrderNumList) {
      if ( (oAccountList == null) || (oOrderNumList == null) || (oAccountList.Count <= 0) || (oAccountList.Count != oOrderNumList.Count) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "linkOrders");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "linkOrders");
      }
      OMNM oLinkOrdersRq = new OMNM();
      oLinkOrdersRq.OMaddData(0, Constants.LINK_ORDERS_RQ);
      oLinkOrdersRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oLinkOrdersRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oLinkOrdersRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oLinkOrdersRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oLinkOrdersRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oLinkOrdersRq.OMaddData(FieldIds.ORDER_OP_TYPE, Constants.ORDER_OPERATION_TYPE_FOCCA); // order operation type required for preorder
      oLinkOrdersRq.OMaddData(FieldIds.ORDER_QTY_CONDITION, Constants.ORDER_QTY_CONDITION_DO_NOT_INCREASE); // order quantity condition required for preorder
      foreach ( AccountInfo oAccount in oAccountList ) { // load account fields
        if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) { // verify account info
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "linkOrders");
        }
        oLinkOrdersRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
        oLinkOrdersRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
        oLinkOrdersRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      }
      foreach ( string sOrderNum in oOrderNumList ) { // load order numbers
        if ( string.IsNullOrEmpty(sOrderNum) ) { // order numbers are required
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "linkOrders");
        }
        oLinkOrdersRq.OMaddData(FieldIds.ORDER_NUM, sOrderNum);
      }

      PRO_oOse.addRq(oLinkOrdersRq, PRO_oLinkOrdersRqCb, null);
    }

    /// <summary>Send a list accounts request.</summary>
    /// <param name="sStatus">desired account status (null for all)</param>
    protected internal void listAccounts(string sStatus) {
      OMNM oListAccountsRq = new OMNM();
      ListAccountsRqCtx oRqCtx = new ListAccountsRqCtx(null);

      // Account listing depends on the user type learned at login.
      string sUserType = UserType;
      if (string.IsNullOrEmpty(sUserType)) {
        // If the user type is unknown but login is complete, accounts are delivered by login
        // processing, so this returns without sending.
        if (ConnState == ConnState.LoggedIn) { // login is complete - login processing will call cached account routines
          PRO_oEngine.log("REngine::getAccounts() : Login is complete, relying on automatic account retrieval.", TraceEventType.Information);
          return;
        } else {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "listAccounts");
        }
      }
      oListAccountsRq.OMaddData(FieldIds.USER_TYPE, sUserType);
      if (!string.IsNullOrEmpty(FcmId)) {
        oListAccountsRq.OMaddData(FieldIds.FCM_ID, FcmId);
      }
      if (!string.IsNullOrEmpty(IbId)) {
        oListAccountsRq.OMaddData(FieldIds.IB_ID, IbId);
      }
      // The request type follows the user type. IB and FCM users may filter by status, and a null
      // status lists all accounts.
      if (sUserType == Constants.USER_TYPE_TRADER) { // USER
        oListAccountsRq.OMaddData(0, Constants.LIST_ACCTS_USER_RQ);
      } else if (sUserType == Constants.USER_TYPE_IB) { // IB
        if (string.IsNullOrEmpty(sStatus)) {
          oListAccountsRq.OMaddData(0, Constants.LIST_ACCTS_IB_RQ);
        } else {
          oListAccountsRq.OMaddData(0, Constants.GET_ACCOUNTS_IB_BY_STATUS_RQ);
          oListAccountsRq.OMaddData(FieldIds.STATUS, sStatus);
        }
      } else if (sUserType == Constants.USER_TYPE_FCM) { // FCM
        if (string.IsNullOrEmpty(sStatus)) {
          oListAccountsRq.OMaddData(0, Constants.LIST_ACCTS_FCM_RQ);
        } else {
          oListAccountsRq.OMaddData(0, Constants.GET_ACCOUNTS_FCM_BY_STATUS_RQ);
          oListAccountsRq.OMaddData(FieldIds.STATUS, sStatus);
        }
      } else {
        // account processing for other login types (e.g. system admin) not handled by this connection
        return;
      }

      PRO_oOse.addRqDontStore(oListAccountsRq, PRO_oListAccountsRqCb, oRqCtx);
    }

    /// <summary>List the exchange permissions for the currently logged-in user.</summary>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void listExchangePermissions(object oContext) {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "listExchangePermissions");
      }
      OMNM oListExchangePermissionsRq = new OMNM();
      ListExchangePermissionsRqCtx oRqCtx = new ListExchangePermissionsRqCtx(oContext);
      oListExchangePermissionsRq.OMaddData(0, Constants.LIST_EXCHANGE_PERMISSIONS_RQ);
      oListExchangePermissionsRq.OMaddData(FieldIds.LOGIN_NAME, PRO_oEngine.User); // Use FieldIds.LOGIN_NAME instead of USER PROFILE to work with both Symphony and Paradigm servers

      PRO_oOse.addRq(oListExchangePermissionsRq, PRO_oListExchangePermissionsRqCb, oRqCtx); // allow this request to be updated by changes to listing of accessible FCMs/IBs
    }

    /// <summary>Will modify one or more orders as specified in each OrderParams.</summary>
    /// <param name="oList">list of OrderParams</param>
    protected internal void modifyOrderList(ReadOnlyCollection<ModifyOrderParams> oList) {
      PriceRefData oPrdMain = null;
      PriceRefData oPrdNestedOrder = null;
      TickSizeTable oTstMain = null;
      TickSizeTable oTstNestedOrder = null;
      bool bNeedPriceRefDataNestedOrder = false;
      bool bNeedTickSizeTableNestedOrder = false;
      int iPrdErrNestedOrder = 0;
      // The context keeps the whole list, so a deferred modify can rebuild every order.
      ModifyOrderListRqCtx oModifyOrderListRqCtx = new ModifyOrderListRqCtx(this, oList);

      if ( (oList == null) || (oList.Count < 1) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderList");
      }
      if ( (PRO_oEngine == null) || (PRO_oOse == null) ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "modifyOrderList");
      }

      OMNM oModifyOrderListRq = new OMNM();
      oModifyOrderListRq.OMaddData(0, Constants.MODIFY_ORDER_RQ);
      oModifyOrderListRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oModifyOrderListRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oModifyOrderListRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oModifyOrderListRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oModifyOrderListRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      foreach ( ModifyOrderParams oParams in oList ) {
        if ( (oParams == null) || (oParams.Account == null) || string.IsNullOrEmpty(oParams.Account.FcmId) || string.IsNullOrEmpty(oParams.Account.IbId) || string.IsNullOrEmpty(oParams.Account.AccountId) ) { // verify account info
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderList");
        }
        bool bNeedPriceRefDataMain;
        bool bNeedTickSizeTableMain;
        int iPrdErrMain;
        PRO_oEngine.verifyPrd(oParams.Exchange, oParams.Symbol, out oPrdMain, out oTstMain, out iPrdErrMain, out bNeedPriceRefDataMain, out bNeedTickSizeTableMain);
        // A trigger contract is used only when a trigger price is set. Touched orders on a
        // different contract look up that contract. All others reuse the main contract data.
        if ( !double.IsNaN(oParams.TriggerPrice) ) {
          if ( (oParams.OrderType == Constants.ORDER_TYPE_LMT_IF_TOUCHED) || (oParams.OrderType == Constants.ORDER_TYPE_MKT_IF_TOUCHED) ) {
            if ( string.IsNullOrEmpty(oParams.TriggerExchange) || string.IsNullOrEmpty(oParams.TriggerSymbol) ) {
              throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderList");
            }
            if ( (oParams.Symbol != oParams.TriggerSymbol) || (oParams.Exchange != oParams.TriggerExchange) ) {
              PRO_oEngine.verifyPrd(oParams.TriggerExchange, oParams.TriggerSymbol, out oPrdNestedOrder, out oTstNestedOrder, out iPrdErrNestedOrder, out bNeedPriceRefDataNestedOrder, out bNeedTickSizeTableNestedOrder);
            } else {
              oPrdNestedOrder = oPrdMain;
            }
          } else {
            oPrdNestedOrder = oPrdMain;
          }
        }
        if ( bNeedPriceRefDataMain || bNeedPriceRefDataNestedOrder ) { // route to request that needs prd list
          Dictionary<string, PriceRefData> oPrdDict = new Dictionary<string, PriceRefData>();
          // Main data is added if it needs either kind of fetch, and the trigger data likewise.
          if ( bNeedPriceRefDataMain || bNeedTickSizeTableMain ) {
            oPrdDict.Add(oPrdMain.Key, oPrdMain);
          }
          if ( bNeedPriceRefDataNestedOrder || bNeedTickSizeTableNestedOrder ) {
            oPrdDict.Add(oPrdNestedOrder.Key, oPrdNestedOrder);
          }
          PriceRefDataRqCtx oPrdRqCtx = new PriceRefDataRqCtx(oModifyOrderListRqCtx, oPrdDict);
          PRO_oEngine.priceRefData(oPrdRqCtx);
          return;
        } else if ( bNeedTickSizeTableMain || bNeedTickSizeTableNestedOrder ) { // route to request that needs tstype
          Dictionary<string, TickSizeTable> oTstDict = new Dictionary<string, TickSizeTable>();
          if ( bNeedTickSizeTableMain ) {
            oTstDict.Add(oTstMain.Key, oTstMain);
          }
          if ( bNeedTickSizeTableNestedOrder ) {
            oTstDict.Add(oTstNestedOrder.Key, oTstNestedOrder);
          }
          TstDefRqCtx oTstRqCtx = new TstDefRqCtx(oModifyOrderListRqCtx, oTstDict);
          PRO_oEngine.giveTstypeTbl(oTstRqCtx);
          return;
        } else if ( iPrdErrMain != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iPrdErrMain, this, "modifyOrderList");
        } else if ( iPrdErrNestedOrder != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iPrdErrNestedOrder, this, "modifyOrderList");
        }
        // The caller's context is stored against the order number before the modify is sent.
        PRO_oEngine.setOrderContext(oParams.OrderNum, oParams.Context);

        int iQty, iMinQty, iTrailByTicks;
        string sQty, sMinQty, sTrailByTicks;

        // A field whose flag is clear is sent as an empty string, leaving that value unchanged.
        if (oParams.QtyFlag) {
          iQty = oParams.Qty;
          sQty = iQty.ToString(CultureInfo.InvariantCulture);
        } else {
          sQty = string.Empty;
        }

        if (oParams.MinQtyFlag) {
          iMinQty = oParams.MinQty;
          sMinQty = iMinQty.ToString(CultureInfo.InvariantCulture);
        } else {
          sMinQty = string.Empty;
        }

        if (oParams.TrailByTicksFlag) {
          iTrailByTicks = oParams.TrailByTicks;
          sTrailByTicks = iTrailByTicks.ToString(CultureInfo.InvariantCulture);
        } else {
          sTrailByTicks = string.Empty;
        }

        string sPrice;
        // A NaN price is sent as an empty string. Any other price is scaled by QtofPrice and
        // formatted, as when submitting.
        if (!double.IsNaN(oParams.Price)) {
          double dPrice = oParams.Price * oPrdMain.QtofPrice;
          int iPrecision = oPrdMain.getFeedPricePrecision(dPrice);
          sPrice = Utils.formatDouble(dPrice, iPrecision);
        } else {
          sPrice = string.Empty;
        }

        string sTriggerPrice;
        if (!double.IsNaN(oParams.TriggerPrice)) {
          double dTriggerPrice = oParams.TriggerPrice * oPrdNestedOrder.QtofPrice;
          int iPrecision = oPrdNestedOrder.getFeedPricePrecision(dTriggerPrice);
          sTriggerPrice = Utils.formatDouble(dTriggerPrice, iPrecision);
        } else {
          sTriggerPrice = string.Empty;
        }

        oModifyOrderListRq.OMaddData(FieldIds.FCM_ID, oParams.Account.FcmId);
        oModifyOrderListRq.OMaddData(FieldIds.IB_ID, oParams.Account.IbId);
        oModifyOrderListRq.OMaddData(FieldIds.ACCOUNT_ID, oParams.Account.AccountId);
        oModifyOrderListRq.OMaddData(FieldIds.EXCHANGE, oParams.Exchange);
        oModifyOrderListRq.OMaddData(FieldIds.SYMBOL, oParams.Symbol);
        // The order number and entry type are checked after earlier fields were added. A throw
        // here discards the partly built message.
        if ( string.IsNullOrEmpty(oParams.OrderNum) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderList");
        }
        oModifyOrderListRq.OMaddData(FieldIds.ORDER_NUM, oParams.OrderNum);
        Utils.addStringOrEmpty(oModifyOrderListRq, FieldIds.ORDER_TYPE, oParams.OrderType);
        Utils.addStringOrEmpty(oModifyOrderListRq, FieldIds.DURATION, oParams.Duration);
        if ( string.IsNullOrEmpty(oParams.EntryType) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderList");
        }
        oModifyOrderListRq.OMaddData(FieldIds.ENTRY_TYPE, oParams.EntryType);
        oModifyOrderListRq.OMaddData(FieldIds.QUANTITY, sQty);
        oModifyOrderListRq.OMaddData(FieldIds.MIN_QTY, sMinQty);
        oModifyOrderListRq.OMaddData(FieldIds.PRICE, sPrice);
        oModifyOrderListRq.OMaddData(FieldIds.TRIGGER_PRICE, sTriggerPrice);
        Utils.addStringOrEmpty(oModifyOrderListRq, FieldIds.TRADING_ALGORITHM, oParams.TradingAlgorithm);
        Utils.addStringOrEmpty(oModifyOrderListRq, FieldIds.USER_REF_MSG, oParams.UserMsg);
        oModifyOrderListRq.OMaddData(FieldIds.TRAIL_BY_TICKS, sTrailByTicks);
        Utils.addStringOrEmpty(oModifyOrderListRq, FieldIds.TRIGGER_CONTRACT_EXCHANGE, oParams.TriggerExchange);
        Utils.addStringOrEmpty(oModifyOrderListRq, FieldIds.TRIGGER_CONTRACT_SYMBOL, oParams.TriggerSymbol);
      }

      PRO_oOse.addRq(oModifyOrderListRq, PRO_oModifyOrderListRqCb, oModifyOrderListRqCtx);
    }

    /// <summary>Send a modify order reference data request.</summary>
    /// <param name="oAccount">account information</param>
    /// <param name="sOrderNum">order number</param>
    /// <param name="sUserMsg">new reference message (pass null if only setting User Tag)</param>
    /// <param name="sUserTag">new user tag value (pass null if only setting Reference Message)</param>
    protected internal void modifyOrderRefData(AccountInfo oAccount, string sOrderNum, string sUserMsg, string sUserTag) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || string.IsNullOrEmpty(sOrderNum) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderRefData");
      }
      // At least one of the message or the tag must be given. Only the values supplied are sent.
      if ( string.IsNullOrEmpty(sUserMsg) && string.IsNullOrEmpty(sUserTag) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "modifyOrderRefData");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "modifyOrderRefData");
      }
      OMNM oModifyOrderRefDataRq = new OMNM();
      oModifyOrderRefDataRq.OMaddData(0, Constants.MODIFY_ORDER_REF_DATA_RQ);
      oModifyOrderRefDataRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oModifyOrderRefDataRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oModifyOrderRefDataRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      oModifyOrderRefDataRq.OMaddData(FieldIds.ORDER_NUM, sOrderNum);
      if ( !string.IsNullOrEmpty(sUserMsg) ) {
        oModifyOrderRefDataRq.OMaddData(FieldIds.USER_REF_MSG, sUserMsg);
      }
      if ( !string.IsNullOrEmpty(sUserTag) ) {
        oModifyOrderRefDataRq.OMaddData(FieldIds.EXCHANGE_RE_REF_NO, sUserTag);
      }

      PRO_oOse.addRq(oModifyOrderRefDataRq, PRO_oModifyOrderRefDataRqCb, null);
    }

    /// <summary>Send a show quotes request.</summary>
    /// <param name="oAccount">account data</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void showQuotes(AccountInfo oAccount, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "showQuotes");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "showQuotes");
      }
      OMNM oShowQuotesRq = new OMNM();
      oShowQuotesRq.OMaddData(0, Constants.SHOW_QUOTES_RQ);
      oShowQuotesRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oShowQuotesRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oShowQuotesRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);

      ShowQuotesRqCtx oRqCtx = new ShowQuotesRqCtx(this, oAccount, oContext);
      PRO_oOse.addRq(oShowQuotesRq, PRO_oShowQuotesRqCb, oRqCtx);
    }

    /// <summary>Provides API user the capability to cancel and pull back all the orders from exchange.</summary>
    /// <param name="oAccount">account information</param>
    /// <param name="sEntryType">order entry type</param>
    /// <param name="sTradingAlgorithm">trading algorithm (pass null to pull all)</param>
    protected internal void pullOrders(AccountInfo oAccount, string sEntryType, string sTradingAlgorithm) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || string.IsNullOrEmpty(sEntryType) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "pullOrders");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "pullOrders");
      }

      OMNM oPullOrdersRq = new OMNM();
      oPullOrdersRq.OMaddData(0, Constants.PULL_ORDERS_RQ);
      oPullOrdersRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oPullOrdersRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oPullOrdersRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oPullOrdersRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oPullOrdersRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oPullOrdersRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oPullOrdersRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oPullOrdersRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      oPullOrdersRq.OMaddData(FieldIds.ENTRY_TYPE, sEntryType);
      if ( !string.IsNullOrEmpty(sTradingAlgorithm) ) { // optional
        oPullOrdersRq.OMaddData(FieldIds.TRADING_ALGORITHM, sTradingAlgorithm);
      }

      PRO_oOse.addRq(oPullOrdersRq, PRO_oPullOrdersRqCb, null);
    }

    /// <summary>Request current ROTH IRA posted fills.
    /// <para>The start and end times must describe the same `RmsTimezone` as is described by the `TimeHeartbeatEvent` instances.</para>
    /// </summary>
    /// <param name="oAccount">account data</param>
    /// <param name="iStartSsboe">the start timestamp (in seconds since Unix epoch) of this query's time window if you may use 0 to imply no lower bound</param>
    /// <param name="iEndSsboe">the end timestamp (in seconds since Unix epoch) of this query's time window if you may use 0 to imply no upper bound</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    /// <returns>request object</returns>
    protected internal OMRequest rothFills(AccountInfo oAccount, int iStartSsboe, int iEndSsboe, object oContext) {
      // Negative times are refused. Zero means no bound, and that field is left out.
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || (iStartSsboe < 0) || (iEndSsboe < 0) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "rothFills");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "rothFills");
      }

      OMNM oRothFillsRq = new OMNM();
      oRothFillsRq.OMaddData(0, Constants.ROTH_FILLS_RQ);
      oRothFillsRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oRothFillsRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oRothFillsRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      if ( iStartSsboe != 0 ) {
        oRothFillsRq.OMaddData(FieldIds.FILL_START_TIME, iStartSsboe.ToString(CultureInfo.InvariantCulture));
      }
      if ( iEndSsboe != 0 ) {
        oRothFillsRq.OMaddData(FieldIds.FILL_END_TIME, iEndSsboe.ToString(CultureInfo.InvariantCulture));
      }

      RothFillsRqCtx oRqCtx = new RothFillsRqCtx(this, oAccount, iStartSsboe, iEndSsboe, oContext);
      OMRequest oRequest = PRO_oOse.addRq(oRothFillsRq, PRO_oRothFillsRqCb, oRqCtx);
      return oRequest;
    }

    /// <summary>Request list of dates with archived orders</summary>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void showOrderHistoryDates(object oContext) {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "showOrderHistoryDates");
      }
      OMNM oShowOrderHistoryDatesRq = new OMNM();
      oShowOrderHistoryDatesRq.OMaddData(0, Constants.SHOW_ORDER_HISTORY_DATES_RQ);

      ShowOrderHistoryDatesRqCtx oRqCtx = new ShowOrderHistoryDatesRqCtx(this, oContext);
      PRO_oOse.addRq(oShowOrderHistoryDatesRq, PRO_oShowOrderHistoryDatesRqCb, oRqCtx);
    }

    /// <summary>Request summary of order history for specified date for account. Use `ShowOrderHistoryDates` to get valid dates.</summary>
    /// <param name="oAccount">account owning the orders</param>
    /// <param name="sDate">order history date in YYYYMMDD format</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void showOrderHistorySummary(AccountInfo oAccount, string sDate, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || string.IsNullOrEmpty(sDate) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "showOrderHistorySummary");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "showOrderHistorySummary");
      }
      OMNM oShowOrderHistorySummaryRq = new OMNM();
      oShowOrderHistorySummaryRq.OMaddData(0, Constants.SHOW_ORDER_HISTORY_SUMMARY_RQ);
      oShowOrderHistorySummaryRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oShowOrderHistorySummaryRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oShowOrderHistorySummaryRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      oShowOrderHistorySummaryRq.OMaddData(FieldIds.DATE, sDate);

      // The summary reply is handled by the same callback as show orders, with a context that
      // records the date.
      ShowOrdersRqCtx oRqCtx = new ShowOrdersRqCtx(this, oAccount, sDate, oContext);
      PRO_oOse.addRq(oShowOrderHistorySummaryRq, PRO_oShowOrdersRqCb, oRqCtx);
    }

    /// <summary>Request all orders with last update on or between the specified start and end `ssboe` and optionally archives.</summary>
    /// <param name="oAccount">account owning the orders</param>
    /// <param name="iStartSsboe">search start time (ssboe), if -1 value assigned to this is converted to default value which is todays start time using user specified time zone</param>
    /// <param name="iEndSsboe">search end time (ssboe), if -1 value assigned to this is converted to default value which is tomorrows start time using user specified time zone</param>
    /// <param name="bAll">if true, return active and archived orders; otherwise, return active orders</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal void showOrders(AccountInfo oAccount, int iStartSsboe, int iEndSsboe, bool bAll, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || (iStartSsboe < 0) || (iEndSsboe < 0) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "showOrders");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "showOrders");
      }
      OMNM oShowOrdersRq = new OMNM();
      oShowOrdersRq.OMaddData(0, Constants.SHOW_ORDERS_RQ);
      oShowOrdersRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oShowOrdersRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oShowOrdersRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      // Both times are always sent. Zero is allowed and is sent as "0".
      oShowOrdersRq.OMaddData(FieldIds.FILL_START_TIME, iStartSsboe.ToString(CultureInfo.InvariantCulture));
      oShowOrdersRq.OMaddData(FieldIds.FILL_END_TIME, iEndSsboe.ToString(CultureInfo.InvariantCulture));

      ShowOrdersRqCtx oRqCtx = new ShowOrdersRqCtx(this, oAccount, iStartSsboe, iEndSsboe, bAll, oContext);
      PRO_oOse.addRq(oShowOrdersRq, PRO_oShowOrdersRqCb, oRqCtx);
    }

    /// <summary>Request order history for specified order number using specified date for account. Use `ShowOrderHistoryDates` to get a valid date.</summary>
    /// <param name="oAccount">account owning the orders</param>
    /// <param name="sOrderNum">specific order number</param>
    /// <param name="sDate">order history date in YYYYMMDD format</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    protected internal OMRequest singleOrderHistory(AccountInfo oAccount, string sOrderNum, string sDate, object oContext) {
      const string sCODE_REF = "singleOrderHistory";

      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) || string.IsNullOrEmpty(sOrderNum) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, sCODE_REF);
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, sCODE_REF);
      }

      OMNM oSingleOrderHistoryRq = new OMNM();
      // Without a date, the plain history request is used. With a date, the detail request is used
      // and carries that date.
      if ( string.IsNullOrEmpty(sDate) ) {
        oSingleOrderHistoryRq.OMaddData(0, Constants.SHOW_ORDER_HISTORY_RQ);
      } else {
        oSingleOrderHistoryRq.OMaddData(0, Constants.SHOW_ORDER_HISTORY_DETAIL_RQ);
        oSingleOrderHistoryRq.OMaddData(FieldIds.DATE, sDate);
      }
      oSingleOrderHistoryRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oSingleOrderHistoryRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oSingleOrderHistoryRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      oSingleOrderHistoryRq.OMaddData(FieldIds.ORDER_NUM, sOrderNum);

      SingleOrderHistoryRqCtx oRqCtx = new SingleOrderHistoryRqCtx(this, oAccount, sOrderNum, sDate, oContext);
      OMRequest oRequest = PRO_oOse.addRq(oSingleOrderHistoryRq, PRO_oSingleOrderHistoryRqCb, oRqCtx);
      return oRequest;
    }

    /// <summary>Will submit an bracket as specified in each BracketParams</summary>
    /// <param name="oEntry">entry order</param>
    /// <param name="sBracketType">bracket type</param>
    /// <param name="sOrderOperationType">order operation type</param>
    /// <param name="bTrailingStop">trailing stop</param>
    /// <param name="iTrailByPriceId">trail by price id</param>
    /// <param name="oTargets">list of target brackets</param>
    /// <param name="oStops">list of stop brackets</param>
    protected internal void submitBracket(OrderParams oEntry, string sBracketType, string sOrderOperationType, bool bTrailingStop, int iTrailByPriceId, IList<BracketTier> oTargets, IList<BracketTier> oStops) {
      string rq = Constants.SUBMIT_BRACKET_RQ;
      string orderQtyCondition = Constants.ORDER_QTY_CONDITION_DO_NOT_INCREASE;
      bool acctOnce = true;
      BracketParams brktParams = new BracketParams();
      brktParams.BracketType = sBracketType;
      brktParams.OrderOperationType = sOrderOperationType;
      brktParams.TrailingStop = bTrailingStop;
      brktParams.TrailByPriceId = iTrailByPriceId;
      // Null target or stop lists are treated as empty.
      if ( oTargets != null ) {
        foreach ( BracketTier target in oTargets ) {
          brktParams.Targets.Add(target);
        }
      }
      if ( oStops != null ) {
        foreach ( BracketTier stop in oStops ) {
          brktParams.Stops.Add(stop);
        }
      }
      List<OrderParams> oList = new List<OrderParams>(1);
      oList.Add(oEntry);
      // The list always holds just the entry order. Targets and stops travel only in the bracket
      // parameters.
      submitOrder(rq, sOrderOperationType, orderQtyCondition, acctOnce, oList.AsReadOnly(), brktParams);
    }

    /// <summary>Will submit an bracket as specified in each BracketParams</summary>
    /// <param name="oEntry">entry order</param>
    /// <param name="oBracketParams">bracket params</param>
    protected internal void submitBracket(OrderParams oEntry, BracketParams oBracketParams) {
      const string sCODE_REF = "submitBracket";

      string rq = Constants.SUBMIT_BRACKET_RQ;
      bool acctOnce = true;
      if ( (oEntry == null) || (oBracketParams == null) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, sCODE_REF);
      }
      // The bracket tiers are checked against the entry quantity before anything is built.
      bool valid = oBracketParams.validate(oEntry.Qty);
      if ( !valid ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, sCODE_REF);
      }
      List<OrderParams> oList = new List<OrderParams>(1);
      oList.Add(oEntry);
      submitOrder(rq, oBracketParams.OrderOperationType, Constants.ORDER_QTY_CONDITION_DO_NOT_INCREASE, acctOnce, oList.AsReadOnly(), oBracketParams);
    }

    /// <summary>Will submit an OCA Order as specified in each OrderParams</summary>
    /// <param name="sOcaType">OCA Type specified in <see cref="OcaTypes"/></param>
    /// <param name="oList">List of OrderParams objects with already specified OCA order</param>
    protected internal void submitOca(string sOcaType, ReadOnlyCollection<OrderParams> oList) {
      string rq = Constants.SUBMIT_OCA_RQ;
      string orderOpType = sOcaType;
      bool acctOnce = true;
      if ( string.IsNullOrEmpty(sOcaType) || (oList == null) || (oList.Count == 0) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOca");
      }
      // An OCA group sends its account once, taken from the first order. The OCA type is used as
      // the operation type.
      submitOrder(rq, orderOpType, string.Empty, acctOnce, oList, null); // passing empty string for orderQtyCondition to be empty, since SP set for OCA.
    }

    /// <summary>Will submit one or more orders as specified in each OrderParams</summary>
    /// <param name="oList">list of OrderParams</param>
    protected internal void submitOrder(ReadOnlyCollection<OrderParams> oList) {
      string rq = string.Empty;
      string orderOpType = string.Empty;
      bool acctOnce = false;
      if ( (oList == null) || (oList.Count == 0) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
      }
      if ( oList.Count == 1 ) {
        rq = Constants.SUBMIT_ORDER_RQ;
      } else {
        rq = Constants.SUBMIT_ORDER_LIST_RQ;
        // Lists of more than one order use the list request and operation type. A single order
        // uses the plain submit request.
        orderOpType = Constants.ORDER_OPERATION_TYPE_LIST; // order operation type required for order list
      }
      submitOrder(rq, orderOpType, string.Empty, acctOnce, oList, null); // passing empty string for orderQtyCondition to be empty, since SP set for list order.
    }

    /// <summary>Helper function for submitting an order, order list or bracket</summary>
    /// <param name="sRq">rq name</param>
    /// <param name="sOrderOpType">order operation type</param>
    /// <param name="sOrderQtyCondition">order qty condition</param>
    /// <param name="bAcctOnce">indicates if account should be include only once</param>
    /// <param name="oList">list of order params</param>
    /// <param name="oBracketParams">bracket params</param>
    internal void submitOrder(string sRq, string sOrderOpType, string sOrderQtyCondition, bool bAcctOnce, ReadOnlyCollection<OrderParams> oList, BracketParams oBracketParams) {
      TickSizeTable oTstMain = null;
      int iTstErrMain = 0;
      bool bNeedPriceRefDataMain = false;
      bool bNeedTickSizeTableMain = false;
      TickSizeTable oTstNestedOrder = null;
      int iTstErrNestedOrder = 0;
      bool bNeedPriceRefDataNestedOrder = false;
      bool bNeedTickSizeTableNestedOrder = false;
      SubmitOrderRqCtx oSubmitOrderRqCtx = null;
      PriceRefData oPrdMain = null;
      PriceRefData oPrdNestedOrder = null;
      int iFeedPrecision = 0;

      if ( string.IsNullOrEmpty(sRq) ) { // verify internal call
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
      }
      if ( (oList == null) || (oList.Count < 1) ) { // verify argument
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
      }
      // Every order is validated before the connection state is checked. A bad order fails with
      // INVALID_ARG even when the connection is not started.
      foreach (OrderParams oOrderParams in oList) {
        bool valid = oOrderParams.validate();
        if (!valid) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
      }
      if ( (PRO_oOse == null) || (PRO_oEngine == null) ) { // verify state
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "submitOrder");
      }
      OMNM oSubmitOrderRq = new OMNM();
      oSubmitOrderRq.OMaddData(0, sRq);
      // A null operation type is refused, but an empty one is allowed. A single-order submit sends
      // an empty operation type field.
      if (sOrderOpType == null) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
      } else {
        oSubmitOrderRq.OMaddData(FieldIds.ORDER_OP_TYPE, sOrderOpType); // order operation type required for order list
      }

      // An empty quantity condition leaves the field out altogether. Order lists, single orders
      // and OCA groups depend on that.
      if ( !string.IsNullOrEmpty(sOrderQtyCondition) ) {
        oSubmitOrderRq.OMaddData(FieldIds.ORDER_QTY_CONDITION, sOrderQtyCondition); // order quantity condition required for order list and order
      }

      oSubmitOrderRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oSubmitOrderRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oSubmitOrderRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oSubmitOrderRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oSubmitOrderRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      // In account-once mode, only the first order's account is checked and sent. Account fields
      // on the later orders are ignored.
      if ( bAcctOnce ) { // optional loading of account fields once
        if ( (oList[0].Account == null) || string.IsNullOrEmpty(oList[0].Account.FcmId) || string.IsNullOrEmpty(oList[0].Account.IbId) || string.IsNullOrEmpty(oList[0].Account.AccountId) ) { // verify account info
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
        oSubmitOrderRq.OMaddData(FieldIds.FCM_ID, oList[0].Account.FcmId);
        oSubmitOrderRq.OMaddData(FieldIds.IB_ID, oList[0].Account.IbId);
        oSubmitOrderRq.OMaddData(FieldIds.ACCOUNT_ID, oList[0].Account.AccountId);
      }
      // This context goes with the request to the submit callback. The retry path builds a
      // separate one.
      oSubmitOrderRqCtx = new SubmitOrderRqCtx(this, oList);
      foreach ( OrderParams oOrder in oList ) { // load repeating fields
        PRO_oEngine.verifyPrd(oOrder.Exchange, oOrder.Symbol, out oPrdMain, out oTstMain, out iTstErrMain, out bNeedPriceRefDataMain, out bNeedTickSizeTableMain);
        // Touched orders watch a trigger contract that may differ from the traded one. When both
        // match, the main lookup results are copied rather than looking the contract up again.
        if ( (Constants.ORDER_TYPE_LMT_IF_TOUCHED == oOrder.OrderType) || (Constants.ORDER_TYPE_MKT_IF_TOUCHED == oOrder.OrderType) ) { // additional products could be needed
          if ( (oOrder.Symbol == oOrder.TriggerSymbol) && (oOrder.Exchange == oOrder.TriggerExchange) ) {
            oPrdNestedOrder = oPrdMain;
            oTstNestedOrder = oTstMain;
            iTstErrNestedOrder = iTstErrMain;
            bNeedPriceRefDataNestedOrder = bNeedPriceRefDataMain;
            bNeedTickSizeTableNestedOrder = bNeedTickSizeTableMain;
          } else {
            PRO_oEngine.verifyPrd(oOrder.TriggerExchange, oOrder.TriggerSymbol, out oPrdNestedOrder, out oTstNestedOrder, out iTstErrNestedOrder, out bNeedPriceRefDataNestedOrder, out bNeedTickSizeTableNestedOrder);
          }
        }
        // If any order still needs price reference data, nothing is sent now. Fields already added
        // to this message are dropped. The full argument set goes into a context so the whole
        // submit can be run again once the data arrives. One missing contract therefore holds back
        // every order in the list.
        if ( bNeedPriceRefDataMain || bNeedPriceRefDataNestedOrder ) { // route to request that needs prd list
          SendOrderRqCtx oRqCtx = new SendOrderRqCtx(this, sRq, sOrderOpType, sOrderQtyCondition, bAcctOnce, oList, oBracketParams); // create context for current request & pass along to prd
          Dictionary<string, PriceRefData> oPrdDict = new Dictionary<string, PriceRefData>();
          if ( bNeedPriceRefDataMain ) {
            oPrdDict.Add(oPrdMain.Key, oPrdMain);
          }
          // The check against the main key keeps the dictionary from getting the same key twice.
          // That happens when the trigger contract resolves to the same reference data as the main
          // contract, and Dictionary.Add throws on a duplicate key.
          if ( bNeedPriceRefDataNestedOrder && (oPrdMain.Key != oPrdNestedOrder.Key) ) {
            oPrdDict.Add(oPrdNestedOrder.Key, oPrdNestedOrder);
          }
          PriceRefDataRqCtx oPrdRqCtx = new PriceRefDataRqCtx(oRqCtx, oPrdDict);
          PRO_oEngine.priceRefData(oPrdRqCtx);
          return;
        } else if ( bNeedTickSizeTableMain || bNeedTickSizeTableNestedOrder ) { // route to request that needs tstype
          SendOrderRqCtx oRqCtx = new SendOrderRqCtx(this, sRq, sOrderOpType, sOrderQtyCondition, bAcctOnce, oList, oBracketParams); // create context for current request & pass along to tstype
          Dictionary<string, TickSizeTable> oTstDict = new Dictionary<string, TickSizeTable>();
          if ( bNeedTickSizeTableMain ) {
            oTstDict.Add(oTstMain.Key, oTstMain);
          }
          // The same duplicate-key guard, applied to tick size tables. The main and trigger
          // contracts can share one table.
          if ( bNeedTickSizeTableNestedOrder && (oTstMain.Key != oTstNestedOrder.Key) ) {
            oTstDict.Add(oTstNestedOrder.Key, oTstNestedOrder);
          }
          TstDefRqCtx oTstRqCtx = new TstDefRqCtx(oRqCtx, oTstDict);
          PRO_oEngine.giveTstypeTbl(oTstRqCtx);
          return;
        } else if ( iTstErrMain != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iTstErrMain, this, "submitOrder");
        } else if ( iTstErrNestedOrder != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iTstErrNestedOrder, this, "submitOrder");
        }

        string sPrice;
        string sTriggerPrice;

        // Only limit, stop-limit and limit-if-touched orders carry a limit price. Every other type
        // sends an empty price field.
        if ( (Constants.ORDER_TYPE_LIMIT == oOrder.OrderType) || (Constants.ORDER_TYPE_STOP_LIMIT == oOrder.OrderType) || (Constants.ORDER_TYPE_LMT_IF_TOUCHED == oOrder.OrderType) ) {
          // The caller's price is scaled by QtofPrice before formatting. For example, a price of
          // 45.25 with a QtofPrice of 100 is sent as 4525, written with the precision the product
          // gives for that value.
          double dPrice = oOrder.Price * oPrdMain.QtofPrice;
          iFeedPrecision = oPrdMain.getFeedPricePrecision(dPrice);
          sPrice = Utils.formatDouble(dPrice, iFeedPrecision);
        } else {
            sPrice = string.Empty;
        }

        // Stop orders take their trigger price from the traded contract. Touched orders take it
        // from the trigger contract, so its own scaling and precision apply.
        if ( (Constants.ORDER_TYPE_STOP_LIMIT == oOrder.OrderType) || (Constants.ORDER_TYPE_STOP_MARKET == oOrder.OrderType) ) {
          double dTriggerPrice = oOrder.TriggerPrice * oPrdMain.QtofPrice;
          iFeedPrecision = oPrdMain.getFeedPricePrecision(dTriggerPrice);
          sTriggerPrice = Utils.formatDouble (dTriggerPrice, iFeedPrecision);
        } else if ((Constants.ORDER_TYPE_LMT_IF_TOUCHED == oOrder.OrderType) || (Constants.ORDER_TYPE_MKT_IF_TOUCHED == oOrder.OrderType)) {
          double dTriggerPrice = oOrder.TriggerPrice * oPrdNestedOrder.QtofPrice;
          iFeedPrecision = oPrdNestedOrder.getFeedPricePrecision(dTriggerPrice);
          if (Constants.ORDER_TYPE_LMT_IF_TOUCHED == oOrder.OrderType || Constants.ORDER_TYPE_MKT_IF_TOUCHED == oOrder.OrderType) {
            // For this one trigger price id, four extra decimal places are written. For example, a
            // feed precision of 2 becomes 6.
            if(oOrder.TriggerPriceId == 54909) {
              iFeedPrecision = iFeedPrecision + 4; 
            }
          }
          sTriggerPrice = Utils.formatDouble(dTriggerPrice, iFeedPrecision);
        } else {
          sTriggerPrice = string.Empty;
        }

        // Quantity must be positive. A zero or negative quantity rejects the whole request,
        // including orders already loaded.
        if ( oOrder.Qty <= 0 ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }

        int qty = oOrder.Qty;
        string sQty = qty.ToString(CultureInfo.InvariantCulture);

        string sMinQty;
        if ( oOrder.MinQtyFlag ) {
          int minQty = oOrder.MinQty;
          sMinQty = minQty.ToString(CultureInfo.InvariantCulture);
        } else {
          sMinQty = string.Empty;
        }

        string sMaxShowQty;
        if ( oOrder.MaxShowQtyFlag ) {
          int maxShowQty = oOrder.MaxShowQty;
          sMaxShowQty = maxShowQty.ToString(CultureInfo.InvariantCulture);
        } else {
          sMaxShowQty = string.Empty;
        }

        string sReleaseSsboe;
        if ( oOrder.ReleaseSsboeFlag ) {
          int releaseSsboe = oOrder.ReleaseSsboe;
          sReleaseSsboe = releaseSsboe.ToString(CultureInfo.InvariantCulture);
        } else {
          sReleaseSsboe = string.Empty;
        }

        string sReleaseUsecs;
        if ( oOrder.ReleaseUsecsFlag ) {
          int releaseUsecs = oOrder.ReleaseUsecs;
          sReleaseUsecs = releaseUsecs.ToString(CultureInfo.InvariantCulture);
        } else {
          sReleaseUsecs = string.Empty;
        }

        string sCancelSsboe;
        if ( oOrder.CancelSsboeFlag ) {
          int cancelSsboe = oOrder.CancelSsboe;
          sCancelSsboe = cancelSsboe.ToString(CultureInfo.InvariantCulture);
        } else {
          sCancelSsboe = string.Empty;
        }

        string sCancelUsecs;
        if ( oOrder.CancelUsecsFlag ) {
          int cancelUsecs = oOrder.CancelUsecs;
          sCancelUsecs = cancelUsecs.ToString(CultureInfo.InvariantCulture);
        } else {
          sCancelUsecs = string.Empty;
        }

        string sCancelAfter;
        if ( oOrder.CancelAfterFlag ) {
          int cancelAfter = oOrder.CancelAfter;
          sCancelAfter = cancelAfter.ToString(CultureInfo.InvariantCulture);
        } else {
          sCancelAfter = string.Empty;
        }

        string sToMarketAtSsboe;
        string sToMarketAtUsecs;
        if ( oOrder.ToMarketAtFlag ) {
          int toMarketAtSsboe = oOrder.ToMarketAtSsboe;
          int toMarketAtUsecs = oOrder.ToMarketAtUsecs;
          sToMarketAtSsboe = toMarketAtSsboe.ToString(CultureInfo.InvariantCulture);
          sToMarketAtUsecs = toMarketAtUsecs.ToString(CultureInfo.InvariantCulture);
        } else {
          sToMarketAtSsboe = string.Empty;
          sToMarketAtUsecs = string.Empty;
        }

        string sToMarketAfterPartialFillInSeconds;
        if ( oOrder.ToMarketAfterPartialFillInSecondsFlag ) {
          // The integer qty is reused as scratch space from here on. Its order quantity was
          // already turned into sQty, so later writes to it do not change the quantity sent.
          qty = oOrder.ToMarketAfterPartialFillInSeconds;
          sToMarketAfterPartialFillInSeconds = qty.ToString(CultureInfo.InvariantCulture);
        } else {
          sToMarketAfterPartialFillInSeconds = string.Empty;
        }

        string sTriggerCmpOperator;
        string sTriggerPriceId;
        if (( Constants.ORDER_TYPE_LMT_IF_TOUCHED == oOrder.OrderType) || (Constants.ORDER_TYPE_MKT_IF_TOUCHED == oOrder.OrderType)) {
          sTriggerCmpOperator = Utils.convertToString(oOrder.TriggerCmpOperator);
          // A trigger price id that falls in the API-reserved range is refused. The same rule
          // applies below to the trail-by price id and the release condition ids.
          if (FieldIds.IsApiReservedFieldId(oOrder.TriggerPriceId)) {
            throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
          }
          qty = oOrder.TriggerPriceId;
          sTriggerPriceId = qty.ToString(CultureInfo.InvariantCulture);
        } else {
          sTriggerCmpOperator = string.Empty;
          sTriggerPriceId = string.Empty;
        }

        // When accounts are not loaded once, every order must carry its own complete account. Its
        // three account fields come first in that order's group of fields.
        if ( !bAcctOnce ) { // required loading of account fields for each loop
          if ( (oOrder.Account == null) || string.IsNullOrEmpty(oOrder.Account.FcmId) || string.IsNullOrEmpty(oOrder.Account.IbId) || string.IsNullOrEmpty(oOrder.Account.AccountId) ) { // verify account info
            throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
          }
          oSubmitOrderRq.OMaddData(FieldIds.FCM_ID, oOrder.Account.FcmId);
          oSubmitOrderRq.OMaddData(FieldIds.IB_ID, oOrder.Account.IbId);
          oSubmitOrderRq.OMaddData(FieldIds.ACCOUNT_ID, oOrder.Account.AccountId);
        }
        // Every per-order field is added for every order, as an empty string when unset. Each
        // order therefore contributes the same set of fields in the same order.
        oSubmitOrderRq.OMaddData(FieldIds.SYMBOL, oOrder.Symbol);
        oSubmitOrderRq.OMaddData(FieldIds.EXCHANGE, oOrder.Exchange);
        // The exchange is sent both as the exchange and as the aggregation group.
        oSubmitOrderRq.OMaddData(FieldIds.AGGREGATION_GROUP, oOrder.Exchange);
        oSubmitOrderRq.OMaddData(FieldIds.AUTO_LIMIT_MAX_SHOW_QUANTITY_VALUE, sMaxShowQty);
        oSubmitOrderRq.OMaddData(FieldIds.MIN_QTY, sMinQty);
        oSubmitOrderRq.OMaddData(FieldIds.QUANTITY, sQty);
        oSubmitOrderRq.OMaddData(FieldIds.PRICE, sPrice);
        if ( string.IsNullOrEmpty(oOrder.BuySellType) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
        oSubmitOrderRq.OMaddData(FieldIds.BUY_SELL_TYPE, oOrder.BuySellType);
        if ( string.IsNullOrEmpty(oOrder.Duration) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
        oSubmitOrderRq.OMaddData(FieldIds.DURATION, oOrder.Duration);
        if ( string.IsNullOrEmpty(oOrder.EntryType) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
        oSubmitOrderRq.OMaddData(FieldIds.ENTRY_TYPE, oOrder.EntryType);

        string sTrailByTicks = string.Empty;
        string sTrailByPriceId = string.Empty;
        // Trailing values are sent only for trailing stop-limit and stop-market orders. A trailing
        // flag on any other order type leaves both fields empty.
        if ( oOrder.TrailingStop ) {
          if ( (oOrder.OrderType == Constants.ORDER_TYPE_STOP_LIMIT) || (oOrder.OrderType == Constants.ORDER_TYPE_STOP_MARKET) ) {
            if (FieldIds.IsApiReservedFieldId(oOrder.TrailByPriceId)) {
              throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
            }
            qty = oOrder.TrailByTicks;
            sTrailByTicks = qty.ToString(CultureInfo.InvariantCulture);
            qty = oOrder.TrailByPriceId;
            sTrailByPriceId = qty.ToString(CultureInfo.InvariantCulture);
          }
        }
        oSubmitOrderRq.OMaddData(FieldIds.TRAIL_BY_TICKS, sTrailByTicks);
        oSubmitOrderRq.OMaddData(FieldIds.TRAIL_BY_PRICE_ID, sTrailByPriceId);
        if ( string.IsNullOrEmpty(oOrder.ReleaseCommand) ) {
          oSubmitOrderRq.OMaddData(FieldIds.RELEASE_COMMAND, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.RELEASE_COMMAND, oOrder.ReleaseCommand);
        }
        oSubmitOrderRq.OMaddData(FieldIds.RELEASE_SSBOE, sReleaseSsboe);
        oSubmitOrderRq.OMaddData(FieldIds.RELEASE_USECS, sReleaseUsecs);
        oSubmitOrderRq.OMaddData(FieldIds.CANCEL_SSBOE, sCancelSsboe);
        oSubmitOrderRq.OMaddData(FieldIds.CANCEL_USECS, sCancelUsecs);
        oSubmitOrderRq.OMaddData(FieldIds.CANCEL_AFTER, sCancelAfter);
        oSubmitOrderRq.OMaddData(FieldIds.TO_MARKET_AT_SSBOE, sToMarketAtSsboe);
        oSubmitOrderRq.OMaddData(FieldIds.TO_MARKET_AT_USECS, sToMarketAtUsecs);
        oSubmitOrderRq.OMaddData(FieldIds.TO_MARKET_AFTER_FILL_IN_SECONDS, sToMarketAfterPartialFillInSeconds);
        if ( string.IsNullOrEmpty(oOrder.TradeRoute) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
        oSubmitOrderRq.OMaddData(FieldIds.TRADE_ROUTE, oOrder.TradeRoute);
        if ( string.IsNullOrEmpty(oOrder.RoutingInstructions) ) {
          oSubmitOrderRq.OMaddData(FieldIds.RT_INSTR, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.RT_INSTR, oOrder.RoutingInstructions);
        }
        if ( string.IsNullOrEmpty(oOrder.ToMarketOnReject) ) {
          oSubmitOrderRq.OMaddData(FieldIds.TO_MARKET_ON_REJECT, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.TO_MARKET_ON_REJECT, oOrder.ToMarketOnReject);
        }
        if ( string.IsNullOrEmpty(oOrder.ToMarketWhenLimitPriceTouched) ) {
          oSubmitOrderRq.OMaddData(57150, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(57150, oOrder.ToMarketWhenLimitPriceTouched);
        }
        if ( string.IsNullOrEmpty(oOrder.OrderType) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
        }
        oSubmitOrderRq.OMaddData(FieldIds.ORDER_TYPE, oOrder.OrderType);
        oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_PRICE, sTriggerPrice);
        if ( string.IsNullOrEmpty(oOrder.TradingAlgorithm) ) {
          oSubmitOrderRq.OMaddData(FieldIds.TRADING_ALGORITHM, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.TRADING_ALGORITHM, oOrder.TradingAlgorithm);
        }
        StringBuilder sbConditionBuyerPrdJson = new StringBuilder();
        StringBuilder sbConditionSellerPrdJson = new StringBuilder();
        // The release condition is written twice. The buyer text uses the scaled price with feed
        // precision. The seller text uses the unscaled price with quoted precision. Each joins its
        // price term and size term with " and ".
        if ( oOrder.ReleaseCondition ) {
          if (FieldIds.IsApiReservedFieldId(oOrder.ReleaseConditionPriceId)) {
            throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
          }
          if (FieldIds.IsApiReservedFieldId(oOrder.ReleaseConditionSizeId)) {
            throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
          }
          double dPrice = oOrder.ReleaseConditionPrice * oPrdMain.QtofPrice;
          iFeedPrecision = oPrdMain.getFeedPricePrecision(dPrice);
          Utils.formatReleaseConditionDouble(sbConditionBuyerPrdJson, oOrder.ReleaseConditionPriceId, oOrder.ReleaseConditionPriceCmpOperator, dPrice, iFeedPrecision);
          sbConditionBuyerPrdJson.Append(" and ");
          Utils.formatReleaseConditionDouble(sbConditionBuyerPrdJson, oOrder.ReleaseConditionSizeId, oOrder.ReleaseConditionSizeCmpOperator, oOrder.ReleaseConditionSize, 0);
          int iQuotedPrecision = oPrdMain.getQuotedPricePrecision(oOrder.ReleaseConditionPrice);
          Utils.formatReleaseConditionDoubleEng(sbConditionSellerPrdJson, oOrder.ReleaseConditionPriceId, oOrder.ReleaseConditionPriceCmpOperator, oOrder.ReleaseConditionPrice, iQuotedPrecision);
          sbConditionSellerPrdJson.Append(" and ");
          Utils.formatReleaseConditionDoubleEng(sbConditionSellerPrdJson, oOrder.ReleaseConditionSizeId, oOrder.ReleaseConditionSizeCmpOperator, oOrder.ReleaseConditionSize, 0);
        }
        oSubmitOrderRq.OMaddData(FieldIds.CONDITION_BUYER_PRD_JSON, sbConditionBuyerPrdJson.ToString());
        oSubmitOrderRq.OMaddData(FieldIds.CONDITION_SELLER_PRD_JSON, sbConditionSellerPrdJson.ToString());
        if ( string.IsNullOrEmpty(oOrder.Tag) ) {
          oSubmitOrderRq.OMaddData(FieldIds.TAG, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.TAG, oOrder.Tag);
        }
        if ( string.IsNullOrEmpty(oOrder.UserTag) ) {
          oSubmitOrderRq.OMaddData(FieldIds.EXCHANGE_RE_REF_NO, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.EXCHANGE_RE_REF_NO, oOrder.UserTag);
        }
        if ( string.IsNullOrEmpty(oOrder.UserMsg) ) {
          oSubmitOrderRq.OMaddData(FieldIds.USER_REF_MSG, string.Empty);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.USER_REF_MSG, oOrder.UserMsg);
        }
        if ( oOrder.Context == null ) {
          oSubmitOrderRq.OMaddData(FieldIds.USER_DEFINED_TAG, string.Empty);
        } else {
          // Only a generated id goes on the wire. The caller's context object is stored in the
          // engine under that id, so it can be found again when an update carries the same tag.
          // Orders with no context send an empty tag and register nothing.
          string sReqSeq = buildRqId();
          PRO_oEngine.addRqCtx(sReqSeq, oOrder.Context);
          oSubmitOrderRq.OMaddData(FieldIds.USER_DEFINED_TAG, sReqSeq);
        }
        // Touched orders must name their trigger contract. The other order types still add the
        // four trigger fields, but empty.
        if ( (Constants.ORDER_TYPE_LMT_IF_TOUCHED == oOrder.OrderType) || (Constants.ORDER_TYPE_MKT_IF_TOUCHED == oOrder.OrderType) ) {
          if ( string.IsNullOrEmpty(oOrder.TriggerExchange) || string.IsNullOrEmpty(oOrder.TriggerSymbol) ) {
            throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitOrder");
          }
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_CONTRACT_EXCHANGE, oOrder.TriggerExchange);
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_CONTRACT_SYMBOL, oOrder.TriggerSymbol);
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_CMP_OPERATOR, sTriggerCmpOperator);
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGERED_PRICE_FIELD_ID, sTriggerPriceId);
        } else {
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_CONTRACT_EXCHANGE, string.Empty);
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_CONTRACT_SYMBOL, string.Empty);
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGER_CMP_OPERATOR, string.Empty);
          oSubmitOrderRq.OMaddData(FieldIds.TRIGGERED_PRICE_FIELD_ID, string.Empty);
        }
      }
      // Bracket fields come after all order fields. Only the bracket entry points pass a non-null
      // value here.
      if ( oBracketParams != null ) { // load bracket description
        addBracketParams(oBracketParams, oSubmitOrderRq);
      }
      // The pending-output count and the client timestamp are added once, after every order and
      // any bracket fields. They describe the state at the moment the whole request is finished,
      // not at the moment any one order was built.
      int iPendingOut = PRO_oOse.getOmneChannel().getPendingOutput(); // request number of messages pending output
      string sPendOut = iPendingOut.ToString(CultureInfo.InvariantCulture);
      oSubmitOrderRq.OMaddData(FieldIds.NUM_MSGS_PENDING_FOR_OUTPUT_GATEWAY, sPendOut);
      int sec, usecs;
      Utils.getTimestamp(out sec, out usecs); // request timestamp
      oSubmitOrderRq.OMaddData(FieldIds.CLIENT_REQ_TST_SECS, sec.ToString(CultureInfo.InvariantCulture));
      oSubmitOrderRq.OMaddData(FieldIds.CLIENT_REQ_TST_USECS, usecs.ToString(CultureInfo.InvariantCulture)); // request timestamp

      PRO_oOse.addRqDontStore(oSubmitOrderRq, PRO_oSubmitOrderRqCb, oSubmitOrderRqCtx);
    }

    /// <summary>Used to submit quote </summary>
    /// <param name="oList">list of QuoteParams</param>
    internal void submitQuote(ReadOnlyCollection<QuoteParams> oList) {
      // Quotes are handled one at a time. A quote whose reference data is missing defers the whole
      // list.
      if ( (oList == null) || (oList.Count < 1) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitQuote");
      }
      if ( (PRO_oOse == null) || (PRO_oEngine == null) ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "submitQuote");
      }

      SubmitQuoteRqCtx oSubmitQuoteRqCtx = null;
      PriceRefData oPrd = null;
      TickSizeTable oTst = null;
      int iTstErr = 0;
      bool bNeedPriceRefData = false;
      bool bNeedTickSizeTable = false;
      OMNM oSubmitQuoteRq = new OMNM();
      oSubmitQuoteRq.OMaddData(0, "submit_quote");
      oSubmitQuoteRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oSubmitQuoteRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oSubmitQuoteRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oSubmitQuoteRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oSubmitQuoteRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oSubmitQuoteRqCtx = new SubmitQuoteRqCtx(this, oList);
      foreach ( QuoteParams oQuote in oList ) { // load repeating fields
        PRO_oEngine.verifyPrd(oQuote.Exchange, oQuote.Symbol, out oPrd, out oTst, out iTstErr, out bNeedPriceRefData, out bNeedTickSizeTable);
        if ( bNeedPriceRefData ) { // route to request that needs prd
          PriceRefDataRqCtx oRqCtx = new PriceRefDataRqCtx(oSubmitQuoteRqCtx, oPrd);
          PRO_oEngine.priceRefData(oRqCtx);
          return;
        } else if ( bNeedTickSizeTable ) { // route to request that needs tstype
          TstDefRqCtx oRqCtx = new TstDefRqCtx(oSubmitQuoteRqCtx, oTst.Key);
          PRO_oEngine.giveTstypeTbl(oRqCtx);
          return;
        } else if ( iTstErr != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iTstErr, this, "submitQuote");
        }

        // The ask side is always sent. The bid side is sent only when the quote has a bid, and is
        // otherwise left empty.
        double dAskPrice = oQuote.AskPrice * oPrd.QtofPrice;
        int iFeedPrecision = oPrd.getFeedPricePrecision(dAskPrice);
        string sAskPrice = Utils.formatDouble(dAskPrice, iFeedPrecision);
        int iAskQty = oQuote.AskQty;
        string sAskQty = iAskQty.ToString(CultureInfo.InvariantCulture);
        string sBidPrice;
        string sBidQty;
        if ( oQuote.Bid ) {
          double dBidPrice = oQuote.BidPrice * oPrd.QtofPrice;
          iFeedPrecision = oPrd.getFeedPricePrecision(dBidPrice);
          sBidPrice = Utils.formatDouble(dBidPrice, iFeedPrecision);
          int iBidQty = oQuote.BidQty;
          sBidQty = iBidQty.ToString(CultureInfo.InvariantCulture);
        } else {
          sBidPrice = string.Empty;
          sBidQty = string.Empty;
        }
        // Each quote must carry a complete account, checked after its prices were computed.
        if ( (oQuote.Account == null) || string.IsNullOrEmpty(oQuote.Account.FcmId) || string.IsNullOrEmpty(oQuote.Account.IbId) || string.IsNullOrEmpty(oQuote.Account.AccountId) ) { // verify account info
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "submitQuote");
        }
        oSubmitQuoteRq.OMaddData(FieldIds.FCM_ID, oQuote.Account.FcmId);
        oSubmitQuoteRq.OMaddData(FieldIds.IB_ID, oQuote.Account.IbId);
        oSubmitQuoteRq.OMaddData(FieldIds.ACCOUNT_ID, oQuote.Account.AccountId);
        oSubmitQuoteRq.OMaddData(FieldIds.SYMBOL, oQuote.Symbol);
        oSubmitQuoteRq.OMaddData(FieldIds.EXCHANGE, oQuote.Exchange);
        oSubmitQuoteRq.OMaddData(FieldIds.AGGREGATION_GROUP, oQuote.Exchange);
        oSubmitQuoteRq.OMaddData(FieldIds.ASK_PRICE, sAskPrice);
        oSubmitQuoteRq.OMaddData(FieldIds.ASK_SIZE, sAskQty);
        oSubmitQuoteRq.OMaddData(FieldIds.BID_PRICE, sBidPrice);
        oSubmitQuoteRq.OMaddData(FieldIds.BID_SIZE, sBidQty);
        if ( string.IsNullOrEmpty(oQuote.UserMsg) ) {
          oSubmitQuoteRq.OMaddData(FieldIds.USER_REF_MSG, string.Empty);
        } else {
          oSubmitQuoteRq.OMaddData(FieldIds.USER_REF_MSG, oQuote.UserMsg);
        }
      }
        PRO_oOse.addRqDontStore(oSubmitQuoteRq, PRO_oSubmitQuoteRqCb, oSubmitQuoteRqCtx);
    }

    /// <summary>Used to cancel quote </summary>
    /// <param name="oList">list of QuoteCancelParams</param>
    internal void submitQuoteCancel(ReadOnlyCollection<QuoteCancelParams> oList) {
      const string sCODE_REF = "submitQuoteCancel";
      if ( (oList == null) || (oList.Count < 1) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, sCODE_REF);
      }
      if ( (PRO_oOse == null) || (PRO_oEngine == null) ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, sCODE_REF);
      }

      SubmitQuoteCancelRqCtx oSubmitQuoteCancelRqCtx = null;
      PriceRefData oPrd = null;
      TickSizeTable oTst = null;
      int iTstErr = 0;
      bool bNeedPriceRefData = false;
      bool bNeedTickSizeTable = false;
      OMNM oSubmitQuoteCancelRq = new OMNM();
      oSubmitQuoteCancelRq.OMaddData(0, "submit_quote_cancel");
      oSubmitQuoteCancelRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oSubmitQuoteCancelRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oSubmitQuoteCancelRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oSubmitQuoteCancelRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oSubmitQuoteCancelRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oSubmitQuoteCancelRqCtx = new SubmitQuoteCancelRqCtx(this, oList);
      // Quote cancels look up reference data too, and can be deferred the same way before anything
      // is sent.
      foreach (QuoteCancelParams oQuote in oList) { // load repeating fields
        PRO_oEngine.verifyPrd(oQuote.Exchange, oQuote.Symbol, out oPrd, out oTst, out iTstErr, out bNeedPriceRefData, out bNeedTickSizeTable);
        if ( bNeedPriceRefData ) { // route to request that needs prd
          PriceRefDataRqCtx oRqCtx = new PriceRefDataRqCtx(oSubmitQuoteCancelRqCtx, oPrd);
          PRO_oEngine.priceRefData(oRqCtx);
          return;
        } else if ( bNeedTickSizeTable ) { // route to request that needs tstype
          TstDefRqCtx oRqCtx = new TstDefRqCtx(oSubmitQuoteCancelRqCtx, oTst.Key);
          PRO_oEngine.giveTstypeTbl(oRqCtx);
          return;
        } else if ( iTstErr != ErrorIds.NO_ERROR ) {
          throw OMErrors.OMcreate(iTstErr, this, sCODE_REF);
        }
        if ( (oQuote.Account == null) || string.IsNullOrEmpty(oQuote.Account.FcmId) || string.IsNullOrEmpty(oQuote.Account.IbId) || string.IsNullOrEmpty(oQuote.Account.AccountId) ) { // verify account info
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, sCODE_REF);
        }
        oSubmitQuoteCancelRq.OMaddData(FieldIds.FCM_ID, oQuote.Account.FcmId);
        oSubmitQuoteCancelRq.OMaddData(FieldIds.IB_ID, oQuote.Account.IbId);
        oSubmitQuoteCancelRq.OMaddData(FieldIds.ACCOUNT_ID, oQuote.Account.AccountId);
        oSubmitQuoteCancelRq.OMaddData(FieldIds.SYMBOL, oQuote.Symbol);
        oSubmitQuoteCancelRq.OMaddData(FieldIds.EXCHANGE, oQuote.Exchange);
        oSubmitQuoteCancelRq.OMaddData(FieldIds.AGGREGATION_GROUP, oQuote.Exchange);
        if ( string.IsNullOrEmpty(oQuote.UserMsg) ) {
          oSubmitQuoteCancelRq.OMaddData(FieldIds.USER_REF_MSG, string.Empty);
        } else {
          oSubmitQuoteCancelRq.OMaddData(FieldIds.USER_REF_MSG, oQuote.UserMsg);
        }
      }
        PRO_oOse.addRqDontStore(oSubmitQuoteCancelRq, PRO_oSubmitQuoteCancelRqCb, oSubmitQuoteCancelRqCtx);
    }

    /// <summary>Subscribe to auto liquidate updates.</summary>
    /// <param name="oAccount">Account from which we will receive auto liquidate updates.</param>
    protected internal void subscribeAutoLiquidate(AccountInfo oAccount) {
      if (oAccount == null) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeAutoLiquidate");
      }
      string sUserType = UserType;
      if (string.IsNullOrEmpty(sUserType)) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
      }

      // A trader may subscribe only to accounts already known to the engine. IB and FCM users may
      // subscribe only to accounts under their own FCM, and IBs also under their own IB.
      if (sUserType == Constants.USER_TYPE_TRADER) { // USER
        lock (PRO_oEngine.INT_oAccounts) {
          if (!PRO_oEngine.INT_oAccounts.ContainsKey(oAccount.getHash())) {
            throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeAutoLiquidate");
          }
        }
      }
      else if (sUserType == Constants.USER_TYPE_IB) { // IB
        if (string.IsNullOrEmpty(oAccount.FcmId)) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
        }
        if (string.IsNullOrEmpty(FcmId)) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
        }
        if (oAccount.FcmId != FcmId) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeAutoLiquidate");
        }
        if (string.IsNullOrEmpty(oAccount.IbId)) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
        }
        if (string.IsNullOrEmpty(IbId)) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
        }
        if (oAccount.IbId != IbId) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeAutoLiquidate");
        }
      }
      else if (sUserType == Constants.USER_TYPE_FCM) { // FCM
        if (string.IsNullOrEmpty(oAccount.FcmId)) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
        }
        if (string.IsNullOrEmpty(FcmId)) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
        }
        if (oAccount.FcmId != FcmId) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeAutoLiquidate");
        }
      }

      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeAutoLiquidate");
      }

      // The last value is null, so the watch matches any current value for this account.
      string[] asUserResponsibilityValues = { oAccount.FcmId, oAccount.IbId, oAccount.AccountId, null };
      string sAccountHash = oAccount.getHash();

      // The dictionary lock is held across addWatch. Two callers subscribing the same account
      // cannot both pass the duplicate check.
      lock (PRO_oAutoLiquidateWatchDict) {
        WatchInfo oWatch;
        if (PRO_oAutoLiquidateWatchDict.TryGetValue(sAccountHash, out oWatch)) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeAutoLiquidate");
        }
        // The flags ask for the current value to be delivered when the watch is added.
        oWatch = PRO_oOse.addWatch(aiAutoLiquidateThresholdCurrentValueFlds, asUserResponsibilityValues, PRO_oAutoLiquidateWatchCb, null, false, 0, true, false, true, false); // request supplying last/current value when watch is added
        PRO_oAutoLiquidateWatchDict.Add(sAccountHash, oWatch);
      }
    }

    /// <summary>Subscribe for order updates.</summary>
    /// <param name="oAccount">account information</param>
    protected internal void subscribeOrder(AccountInfo oAccount) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeOrder");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeOrder");
      }

      // get account context
      AccountWatchCtx oAccountWatchCtx = null;
      // Contexts are keyed by account hash and are never removed here. One context holds both the
      // order and bracket subscriptions for an account.
      string sKey = oAccount.getHash();
      lock ( PRO_oAccountWatchDict ) {
        if ( !PRO_oAccountWatchDict.TryGetValue(sKey, out oAccountWatchCtx) ) { // add new watch context
          oAccountWatchCtx = new AccountWatchCtx();
          PRO_oAccountWatchDict.Add(sKey, oAccountWatchCtx);
        }
      }

      // verify subscription state
      lock ( oAccountWatchCtx ) {
        if ( (oAccountWatchCtx.PRO_oLineInfoWatch != null) || (oAccountWatchCtx.PRO_oOrderReportWatch != null) || (oAccountWatchCtx.PRO_oQuoteInfoWatch != null) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeOrder");
        }
        if ( oAccountWatchCtx.PRO_bSubscribeOrderInProgress ) { // subscription already in progress
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeOrder");
        }
        if ( oAccountWatchCtx.PRO_bUnsubscribeOrderInProgress ) { // unsubscription is in progress
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE_BECAUSE_DOING_OPPOSITE, this, "subscribeOrder");
        }
        oAccountWatchCtx.PRO_bSubscribeOrderInProgress = true;
      }

      // add watches
      WatchInfo oLineInfoWatch = null;
      WatchInfo oOrderReportWatch = null;
      WatchInfo oQuoteInfoWatch = null;
      try {
        oLineInfoWatch = addLineInfoWatch(oAccount.FcmId, oAccount.IbId, oAccount.AccountId, null);
        oOrderReportWatch = addOrderReportWatch(oAccount.FcmId, oAccount.IbId, oAccount.AccountId, null);
        oQuoteInfoWatch = addQuoteInfoWatch(oAccount.FcmId, oAccount.IbId, oAccount.AccountId, null);
      } catch {
        // Watches are removed in the reverse of the order they were added.
        if ( oQuoteInfoWatch != null ) {
          PRO_oOse.removeWatch(oQuoteInfoWatch);
          oQuoteInfoWatch = null;
        }
        if ( oOrderReportWatch != null ) {
          PRO_oOse.removeWatch(oOrderReportWatch);
          oOrderReportWatch = null;
        }
        if ( oLineInfoWatch != null ) {
          PRO_oOse.removeWatch(oLineInfoWatch);
          oLineInfoWatch = null;
        }
        throw;
      } finally { // save watches, even if some watches failed
        lock ( oAccountWatchCtx ) {
          oAccountWatchCtx.PRO_oLineInfoWatch = oLineInfoWatch;
          oAccountWatchCtx.PRO_oOrderReportWatch = oOrderReportWatch;
          oAccountWatchCtx.PRO_oQuoteInfoWatch = oQuoteInfoWatch;
          oAccountWatchCtx.PRO_bSubscribeOrderInProgress = false;
        }
      }
    }

    /// <summary>
    /// Subscribes to target and stop bracket updates for one account. This fails while either watch
    /// exists or while a subscribe or unsubscribe is in progress.
    /// </summary>
    protected internal void subscribeBracket(AccountInfo oAccount) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeBracket");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeBracket");
      }

      // get account context
      AccountWatchCtx oAccountWatchCtx = null;
      string sKey = oAccount.getHash();
      lock ( PRO_oAccountWatchDict ) {
        if ( !PRO_oAccountWatchDict.TryGetValue(sKey, out oAccountWatchCtx) ) { // add new watch context
          oAccountWatchCtx = new AccountWatchCtx();
          PRO_oAccountWatchDict.Add(sKey, oAccountWatchCtx);
        }
      }

      // verify subscription state
      lock ( oAccountWatchCtx ) {
        if ( (oAccountWatchCtx.PRO_oTargetBracketWatch != null) || (oAccountWatchCtx.PRO_oStopBracketWatch != null) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeBracket");
        }
        if ( oAccountWatchCtx.PRO_bSubscribeBracketInProgress ) { // subscription already in progress
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeBracket");
        }
        if ( oAccountWatchCtx.PRO_bUnsubscribeBracketInProgress ) { // unsubscription is in progress
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE_BECAUSE_DOING_OPPOSITE, this, "subscribeBracket");
        }
        oAccountWatchCtx.PRO_bSubscribeBracketInProgress = true;
      }

      // add watches
      WatchInfo oTargetBracketWatch = null;
      WatchInfo oStopBracketWatch = null;
      try {
        int[] aiFlds = { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID, FieldIds.ORDER_NUM, FieldIds.LEVEL_OFFSET };
        string[] asAcct = { oAccount.FcmId, oAccount.IbId, oAccount.AccountId, null, null };
        oTargetBracketWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oTargetBracketWatchCb, null, false, 0, true, false, true, false);

        // The stop bracket watch uses the same key layout as the target watch. Only the fifth
        // field changes, from level offset to stop ticks.
        aiFlds[4] = FieldIds.STOP_1_TICKS;
        oStopBracketWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oStopBracketWatchCb, null, false, 0, true, false, true, false);
      } catch {
        if ( oTargetBracketWatch != null ) {
          PRO_oOse.removeWatch(oTargetBracketWatch);
          oTargetBracketWatch = null;
        }
        if ( oStopBracketWatch != null ) {
          PRO_oOse.removeWatch(oStopBracketWatch);
          oStopBracketWatch = null;
        }
        throw;
      } finally { // save watches, even if some watches failed
        lock ( oAccountWatchCtx ) {
          oAccountWatchCtx.PRO_oTargetBracketWatch = oTargetBracketWatch;
          oAccountWatchCtx.PRO_oStopBracketWatch = oStopBracketWatch;
          oAccountWatchCtx.PRO_bSubscribeBracketInProgress = false;
        }
      }
    }

    /// <summary>Subscribe for updates to the list of easy to borrow stocks.</summary>
    /// <param name="sFcmId">fcm id</param>
    /// <param name="oUserCtx">user context returned with notifications</param>
    protected internal void subscribeEasyToBorrow(string sFcmId, object oUserCtx) {
      // Only one easy-to-borrow subscription exists per connection. Unsubscribe before subscribing
      // again.
      if ( PRO_oEasyToBorrowWatch != null ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "subscribeEasyToBorrow");
      }
      if ( string.IsNullOrEmpty(sFcmId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribeEasyToBorrow");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeEasyToBorrow");
      }

      int[] aiFlds = { FieldIds.RESPONSE_TYPE, 54612, FieldIds.SYMBOL, 10353 };
      string[] asAcct = { Constants.UPDATE_EASY_TO_BORROW_RQ_TYPE, sFcmId, null, null };
      // Only the response type and FCM id are given values. The other key fields are null.
      PRO_oEasyToBorrowWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oEasyToBorrowWatchCb, oUserCtx, false, 0, true, false, true, false);
    }

    /// <summary>Subscribe for trade route updates.</summary>
    /// <param name="oFcmIb">FCM ID and IB ID</param>
    protected internal void subscribeTradeRoute(FcmIb oFcmIb) {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "subscribeTradeRoute");
      }

      // add watch
      WatchInfo oTradeRouteWatch = null;
      try {
        // The watch is stored on the caller's context only after addWatch succeeds. If it throws,
        // the context keeps its previous watch.
        oTradeRouteWatch = addTradeRouteWatch(oFcmIb.FcmId, oFcmIb.IbId, oFcmIb.TradeRouteWatchCtx);
      } catch {
        if ( oTradeRouteWatch != null ) {
          PRO_oOse.removeWatch(oTradeRouteWatch);
        }
        throw;
      }
      oFcmIb.TradeRouteWatchCtx.Watch = oTradeRouteWatch;
    }

    /// <summary>Unsubscribe from auto liquidate updates.</summary>
    /// <param name="oAccount">Account from which we will no longer receive auto liquidate updates.</param>
    protected internal void unsubscribeAutoLiquidate(AccountInfo oAccount) {
      if ( oAccount == null ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "unsubscribeAutoLiquidate");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "unsubscribeAutoLiquidate");
      }

      string sAccountHash = oAccount.getHash();

      // Removing the watch and deleting the dictionary entry both happen under the lock, so a new
      // subscribe cannot slip in between.
      lock ( PRO_oAutoLiquidateWatchDict ) {
        WatchInfo oWatch;
        if ( !PRO_oAutoLiquidateWatchDict.TryGetValue(sAccountHash, out oWatch) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeAutoLiquidate");
        }
        PRO_oOse.removeWatch(oWatch);
        PRO_oAutoLiquidateWatchDict.Remove(sAccountHash);
      }
    }

    /// <summary>Unsubscribe for bracket updates.</summary>
    /// <param name="oAccount">account information</param>
    public void unsubscribeBracket(AccountInfo oAccount) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "unsubscribeBracket");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "unsubscribeBracket");
      }

      // get account context
      AccountWatchCtx oAccountWatchCtx = null;
      string sKey = oAccount.getHash();
      lock ( PRO_oAccountWatchDict ) {
        if ( !PRO_oAccountWatchDict.TryGetValue(sKey, out oAccountWatchCtx) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeBracket");
        }
      }

      // verify watches are subscribed and verify state
      lock ( oAccountWatchCtx ) {
        // An unsubscribe is accepted while either watch exists, so a partly subscribed account can
        // still be cleaned up.
        if ( (oAccountWatchCtx.PRO_oTargetBracketWatch == null) && (oAccountWatchCtx.PRO_oStopBracketWatch == null) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeBracket");
        }
        if ( oAccountWatchCtx.PRO_bSubscribeBracketInProgress ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE_BECAUSE_DOING_OPPOSITE, this, "unsubscribeBracket");
        }
        if ( oAccountWatchCtx.PRO_bUnsubscribeBracketInProgress ) { // subscription already being removed
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeBracket");
        }
        oAccountWatchCtx.PRO_bUnsubscribeBracketInProgress = true;
      }

      // remove watches
      try {
        // Each watch is nulled right after its removal. If a later removal throws, only the
        // watches still attached remain recorded.
        if ( oAccountWatchCtx.PRO_oStopBracketWatch != null ) {
          PRO_oOse.removeWatch(oAccountWatchCtx.PRO_oStopBracketWatch);
          oAccountWatchCtx.PRO_oStopBracketWatch = null;
        }
        if ( oAccountWatchCtx.PRO_oTargetBracketWatch != null ) {
          PRO_oOse.removeWatch(oAccountWatchCtx.PRO_oTargetBracketWatch);
          oAccountWatchCtx.PRO_oTargetBracketWatch = null;
        }
      } catch {
        throw;
      } finally {
        // The flag is cleared even when a removal fails, so the account is never left stuck
        // mid-unsubscribe.
        lock ( oAccountWatchCtx ) {
          oAccountWatchCtx.PRO_bUnsubscribeBracketInProgress = false;
        }
      }
    }

    /// <summary>Unsubscribe for order updates.</summary>
    /// <param name="oAccount">account information</param>
    public void unsubscribeOrder(AccountInfo oAccount) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "unsubscribeOrder");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "unsubscribeOrder");
      }

      // get account context
      AccountWatchCtx oAccountWatchCtx = null;
      string sKey = oAccount.getHash();
      lock ( PRO_oAccountWatchDict ) {
        if ( !PRO_oAccountWatchDict.TryGetValue(sKey, out oAccountWatchCtx) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeOrder");
        }
      }

      // verify watches are subscribed and verify state
      lock ( oAccountWatchCtx ) {
        // An unsubscribe proceeds if any of the three watches is present.
        if ( (oAccountWatchCtx.PRO_oLineInfoWatch == null) && (oAccountWatchCtx.PRO_oOrderReportWatch == null) && (oAccountWatchCtx.PRO_oQuoteInfoWatch == null) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeOrder");
        }
        if ( oAccountWatchCtx.PRO_bSubscribeOrderInProgress ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE_BECAUSE_DOING_OPPOSITE, this, "unsubscribeOrder");
        }
        if ( oAccountWatchCtx.PRO_bUnsubscribeOrderInProgress ) { // subscription already being removed
          throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeOrder");
        }
        oAccountWatchCtx.PRO_bUnsubscribeOrderInProgress = true;
      }

      // remove watches
      try {
        if ( oAccountWatchCtx.PRO_oQuoteInfoWatch != null ) {
          PRO_oOse.removeWatch(oAccountWatchCtx.PRO_oQuoteInfoWatch);
          oAccountWatchCtx.PRO_oQuoteInfoWatch = null;
        }
        if ( oAccountWatchCtx.PRO_oOrderReportWatch != null ) {
          PRO_oOse.removeWatch(oAccountWatchCtx.PRO_oOrderReportWatch);
          oAccountWatchCtx.PRO_oOrderReportWatch = null;
        }
        if ( oAccountWatchCtx.PRO_oLineInfoWatch != null ) {
          PRO_oOse.removeWatch(oAccountWatchCtx.PRO_oLineInfoWatch);
          oAccountWatchCtx.PRO_oLineInfoWatch = null;
        }
      } finally {
        lock ( oAccountWatchCtx ) {
          oAccountWatchCtx.PRO_bUnsubscribeOrderInProgress = false;
        }
      }
    }

    /// <summary>Unsubscribe for updates to the list of easy to borrow stocks.</summary>
    public void unsubscribeEasyToBorrow() {
      if ( PRO_oEasyToBorrowWatch == null ) { // verify subscription state
        throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "unsubscribeEasyToBorrow");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "unsubscribeEasyToBorrow");
      }

      // unsubscribe
      if ( PRO_oEasyToBorrowWatch != null ) {
        PRO_oOse.removeWatch(PRO_oEasyToBorrowWatch);
        PRO_oEasyToBorrowWatch = null;
      }
    }

    /// <summary>Unsubscribe for trade route updates.</summary>
    /// <param name="oCtx">trade route watch context</param>
    public void unsubscribeTradeRoute(TradeRouteWatchCtx oCtx) {
      if ( oCtx == null ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "unsubscribeTradeRoute");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "unsubscribeTradeRoute");
      }

      // unsubscribe
      if ( oCtx.Watch != null ) {
        PRO_oOse.removeWatch(oCtx.Watch);
        oCtx.Watch = null;
      }
    }

    /// <summary>Send a show brackets request.</summary>
    /// <param name="oAccount">account data</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    public void showBrackets(AccountInfo oAccount, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "showBrackets");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "showBrackets");
      }
      OMNM oShowBracketsRq = new OMNM();
      oShowBracketsRq.OMaddData(0, Constants.SHOW_BRACKETS_RQ);
      oShowBracketsRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oShowBracketsRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oShowBracketsRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);

      ShowBracketsRqCtx oRqCtx = new ShowBracketsRqCtx(this, oAccount, oContext);
      oRqCtx.oTargetRq = PRO_oOse.addRq(oShowBracketsRq, PRO_oShowBracketsRqCb, oRqCtx);

      // change the request type and send off another request for stops.
      oShowBracketsRq.OMdeleteField(0);
      oShowBracketsRq.OMaddData(0, Constants.SHOW_BRACKET_STOPS_RQ);
      oRqCtx.oStopRq = PRO_oOse.addRq(oShowBracketsRq, PRO_oShowBracketsRqCb, oRqCtx);
    }

    /// <summary>Send an update bracket level request.</summary>
    /// <param name="oAccount">account information</param>
    /// <param name="sOrderNum">order number</param>
    /// <param name="bTarget">target flag (true to update a target)</param>
    /// <param name="iOldTickOffset">current tick offset, must be greater than zero</param>
    /// <param name="iNewTickOffset">new tick offset, must be greater than zero</param>
    /// <param name="oContext">Opaque context passed to the callback that responds to the request</param>
    public void updateBracketLevel(AccountInfo oAccount, string sOrderNum, bool bTarget, int iOldTickOffset, int iNewTickOffset, object oContext) {
      if ( (oAccount == null) || string.IsNullOrEmpty(oAccount.FcmId) || string.IsNullOrEmpty(oAccount.IbId) || string.IsNullOrEmpty(oAccount.AccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "updateBracketLevel");
      }
      if ( string.IsNullOrEmpty(sOrderNum) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "updateBracketLevel");
      }
      // Both tick offsets must be at least 1.
      if ( (iOldTickOffset <= 0) || (iNewTickOffset <= 0) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "updateBracketLevel");
      }
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "updateBracketLevel");
      }
      string sRq;
      int iTickOffsetId;
      // The new offset goes in the target level field or the stop ticks field. These are the
      // fields the two bracket watches key on.
      if ( bTarget ) {
        sRq = Constants.UPDATE_TARGET_BRACKET_LEVEL_RQ;
        iTickOffsetId = FieldIds.LEVEL_OFFSET;
      } else {
        sRq = Constants.UPDATE_STOP_BRACKET_LEVEL_RQ;
        iTickOffsetId = FieldIds.STOP_1_TICKS;
      }
      OMNM oUpdateBracketLevelRq = new OMNM();
      oUpdateBracketLevelRq.OMaddData(0, sRq);
      oUpdateBracketLevelRq.OMaddData(FieldIds.USER_MSG, PRO_oEngine.HostName); // must include host name (machine name)
      oUpdateBracketLevelRq.OMaddData(FieldIds.QUOTE_SOURCE, Constants.RAPI_NAME); // must include RAPI name as the source
      oUpdateBracketLevelRq.OMaddData(FieldIds.OSE_PROTOCOL_MAJOR_VERSION, Constants.RAPI_VERSION); // must include RAPI protocol version
      oUpdateBracketLevelRq.OMaddData(FieldIds.APP_NAME, PRO_oEngine.AppName); // must include app name
      oUpdateBracketLevelRq.OMaddData(FieldIds.APP_VERSION, PRO_oEngine.AppVersion); // must include app version
      oUpdateBracketLevelRq.OMaddData(FieldIds.FCM_ID, oAccount.FcmId);
      oUpdateBracketLevelRq.OMaddData(FieldIds.IB_ID, oAccount.IbId);
      oUpdateBracketLevelRq.OMaddData(FieldIds.ACCOUNT_ID, oAccount.AccountId);
      oUpdateBracketLevelRq.OMaddData(FieldIds.ORDER_NUM, sOrderNum);
      string sOldTickOffset = iOldTickOffset.ToString(CultureInfo.InvariantCulture);
      // The previous offset is sent along with the new one, so the server can tell which level of
      // the order to move.
      oUpdateBracketLevelRq.OMaddData(FieldIds.PREVIOUS_LEVEL_TICK_OFFSET, sOldTickOffset);
      string sNewTickOffset = iNewTickOffset.ToString(CultureInfo.InvariantCulture);
      oUpdateBracketLevelRq.OMaddData(iTickOffsetId, sNewTickOffset);

      UpdateBracketLevelRqCtx oRqCtx = new UpdateBracketLevelRqCtx(this, oAccount, sOrderNum, bTarget, iOldTickOffset, iNewTickOffset, oContext);
      PRO_oOse.addRq(oUpdateBracketLevelRq, PRO_oUpdateBracketLevelRqCb, oRqCtx);
    }

    /// <summary>Expand the trading system watch to include watches on add account events.</summary>
    protected internal void addAddAccountWatch() {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addAddAccountWatch");
      }
      if ( PRO_oAssignAccountWatch == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addAddAccountWatch");
      }

      string sUserType = string.Empty;
      string sFcmId = string.Empty;
      string sIbId = string.Empty;

      sUserType = UserType;
      if ( string.IsNullOrEmpty(sUserType) ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addAddAccountWatch");
      }
      // Traders and other login types cannot watch account add or modify events.
      if ( sUserType == Constants.USER_TYPE_TRADER ) { // USER
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addAddAccountWatch");
      } else if ( sUserType == Constants.USER_TYPE_IB ) { // IB
        sFcmId = FcmId;
        sIbId = IbId;
        if ( string.IsNullOrEmpty(sFcmId) || string.IsNullOrEmpty(sIbId) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addAddAccountWatch");
        }
      } else if ( sUserType == Constants.USER_TYPE_FCM ) { // FCM
        sFcmId = FcmId;
        if ( string.IsNullOrEmpty(sFcmId) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addAddAccountWatch");
        }
      } else {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addAddAccountWatch"); // non-trading login type, no need to track account events anyways
      }

      // replace old watch with more complete watch
      int[] aiFlds = { FieldIds.RESPONSE_TYPE, FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID };
      // An IB filters on both its FCM and IB ids. An FCM leaves the IB id empty, and the account
      // id is left null.
      string[] asVals = { Constants.ADD_ACCOUNT, sFcmId, sIbId, null };
      // This extends the existing account-assignment watch instead of adding a new one.
      // addAssignAccountWatch must have run first.
      PRO_oOse.expandWatch(PRO_oAssignAccountWatch, aiFlds, asVals);
    }

    /// <summary>Expand the trading system watch to include watches on modify account events.</summary>
    protected internal void addModifyAccountWatch() {
      if ( PRO_oOse == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addModifyAccountWatch");
      }
      if ( PRO_oAssignAccountWatch == null ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addModifyAccountWatch");
      }

      string sUserType = string.Empty;
      string sFcmId = string.Empty;
      string sIbId = string.Empty;

      sUserType = UserType;
      if ( string.IsNullOrEmpty(sUserType) ) {
        throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addModifyAccountWatch");
      }
      if ( sUserType == Constants.USER_TYPE_TRADER ) { // USER
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addModifyAccountWatch");
      } else if ( sUserType == Constants.USER_TYPE_IB ) { // IB
        sFcmId = FcmId;
        sIbId = IbId;
        if ( string.IsNullOrEmpty(sFcmId) || string.IsNullOrEmpty(sIbId) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addModifyAccountWatch");
        }
      } else if ( sUserType == Constants.USER_TYPE_FCM ) { // FCM
        sFcmId = FcmId;
        if ( string.IsNullOrEmpty(sFcmId) ) {
          throw OMErrors.OMcreate(ErrorIds.NOT_STARTED, this, "addModifyAccountWatch");
        }
      } else {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addModifyAccountWatch"); // non-trading login type, no need to track account events anyways
      }

      // replace old watch with more complete watch
      int[] aiFlds = { FieldIds.RESPONSE_TYPE, FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID };
      string[] asVals = { Constants.MODIFY_ACCOUNT, sFcmId, sIbId, null };
      PRO_oOse.expandWatch(PRO_oAssignAccountWatch, aiFlds, asVals);
    }

    /// <summary>Add a watch to receive account information from the trading system.</summary>
    protected internal void addAssignAccountWatch() {
      int[] aiFlds = { FieldIds.USER_PROFILE_ID, FieldIds.RESPONSE_TYPE, FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID };
      // The watch is keyed on the logged-in user. The response type and account fields are left
      // null.
      string[] asVals = { PRO_oEngine.User, null, null, null, null };
      // Only one assignment watch may exist. Calling this twice is an error, not a replacement.
      if ( PRO_oAssignAccountWatch != null ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_STATE, this, "addAssignAccountWatch");
      }
      PRO_oAssignAccountWatch = PRO_oOse.addWatch(aiFlds, asVals, PRO_oAssignAccountWatchCb, null, false, 0, true, false, true, false);
    }

    /// <summary>Load bracket params into a new order request.</summary>
    /// <param name="oParams">bracket params</param>
    /// <param name="oNM">new order request to receive bracket params</param>
    protected internal void addBracketParams(BracketParams oParams, OMNM oNM) {
      // A bracket type is required. Without it no bracket fields are added.
      if ( string.IsNullOrEmpty(oParams.BracketType) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addBracketParams");
      }
      oNM.OMaddData(FieldIds.BRACKET_TYPE, oParams.BracketType);
      if ( !string.IsNullOrEmpty(oParams.TargetsToMarketWhenTouched) ) {
        oNM.OMaddData(FieldIds.TARGETS_TO_MARKET_WHEN_TOUCHED, oParams.TargetsToMarketWhenTouched);
      }
      // Time-based and fill-based conversions to market are sent only when their flags are set.
      // Seconds and microseconds always go together.
      if ( oParams.TargetsToMarketAt ) {
        int iSsboe = oParams.TargetsToMarketAtSsboe;
        string sSsboe = iSsboe.ToString(CultureInfo.InvariantCulture);
        int iUsecs = oParams.TargetsToMarketAtUsecs;
        string sUsecs = iUsecs.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.TARGETS_TO_MARKET_AT_SSBOE, sSsboe);
        oNM.OMaddData(FieldIds.TARGETS_TO_MARKET_AT_USECS, sUsecs);
      }
      if ( oParams.TargetsToMarketAfterPartialFillInSecondsFlag ) {
        int iSeconds = oParams.TargetsToMarketAfterPartialFillInSeconds;
        string sSeconds = iSeconds.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.TARGETS_TO_MARKET_AFTER_FILL_IN_SECONDS, sSeconds);
      }
      if ( !string.IsNullOrEmpty(oParams.StopsToMarketOnReject) ) {
        oNM.OMaddData(FieldIds.STOPS_TO_MARKET_ON_REJECT, oParams.StopsToMarketOnReject);
      }
      if ( oParams.StopsToMarketAt ) {
        int iSsboe = oParams.StopsToMarketAtSsboe;
        string sSsboe = iSsboe.ToString(CultureInfo.InvariantCulture);
        int iUsecs = oParams.StopsToMarketAtUsecs;
        string sUsecs = iUsecs.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.STOPS_TO_MARKET_AT_SSBOE, sSsboe);
        oNM.OMaddData(FieldIds.STOPS_TO_MARKET_AT_USECS, sUsecs);
      }
      // The trail-by price id is checked against the reserved range before it is sent.
      if ( oParams.TrailingStop ) {
        if ( FieldIds.IsApiReservedFieldId(oParams.TrailByPriceId) ) {
          throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addBracketParams");
        }
        int iPriceId = oParams.TrailByPriceId;
        string sPriceId = iPriceId.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.STOP_1_TRAIL_BY_PRICE_ID, sPriceId);
      }
      if ( oParams.TrailingStopTriggerTicksFlag ) {
        int iTicks = oParams.TrailingStopTriggerTicks;
        string sTicks = iTicks.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.TRAILING_STOP_TRIGGER_TICKS, sTicks);
      }

      // load any targets
      for ( int i = 0; i < oParams.Targets.Count; i++ ) {
        int iQty = oParams.Targets[i].Qty;
        string sQty = iQty.ToString(CultureInfo.InvariantCulture);
        int iTicks = oParams.Targets[i].Ticks;
        string sTicks = iTicks.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.LEVEL_QTY, sQty);
        oNM.OMaddData(FieldIds.LEVEL_OFFSET, sTicks);
      }

      // load any stops
      for ( int i = 0; i < oParams.Stops.Count; i++ ) {
        int iQty = oParams.Stops[i].Qty;
        string sQty = iQty.ToString(CultureInfo.InvariantCulture);
        int iTicks = oParams.Stops[i].Ticks;
        string sTicks = iTicks.ToString(CultureInfo.InvariantCulture);
        oNM.OMaddData(FieldIds.STOP_1_QUANTITY, sQty);
        oNM.OMaddData(FieldIds.STOP_1_TICKS, sTicks);
      }
    }

    /// <summary>Add a watch to receive line information from the trading system.</summary>
    /// <param name="sFcmId">FCM ID</param>
    /// <param name="sIbId">IB ID</param>
    /// <param name="sAccountId">account ID</param>
    /// <param name="oContext">user context returned with watch events</param>
    /// <returns>a watch information object</returns>
    protected internal WatchInfo addLineInfoWatch(string sFcmId, string sIbId, string sAccountId, object oContext) {
      if ( string.IsNullOrEmpty(sFcmId) || string.IsNullOrEmpty(sIbId) || string.IsNullOrEmpty(sAccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addLineInfoWatch");
      }
      // Line information is keyed by account, then order number and classification, with those
      // last two left null.
      int[] aiFlds = { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID, FieldIds.ORDER_NUM, FieldIds.CBOE_ORDER_CLASSIFICATION_TYPE };
      string[] asAcct = { sFcmId, sIbId, sAccountId, null, null };
      WatchInfo oLineWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oLineInfoWatchCb, oContext, false, 0, true, false, true, false);
      return oLineWatch;
    }

    /// <summary>Add a watch to receive order updates from the trading system.</summary>
    /// <param name="sFcmId">FCM ID</param>
    /// <param name="sIbId">IB ID</param>
    /// <param name="sAccountId">account ID</param>
    /// <param name="oContext">user context returned with watch events</param>
    /// <returns>a watch information object</returns>
    protected internal WatchInfo addOrderReportWatch(string sFcmId, string sIbId, string sAccountId, object oContext) {
      if ( string.IsNullOrEmpty(sFcmId) || string.IsNullOrEmpty(sIbId) || string.IsNullOrEmpty(sAccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribe");
      }
      int[] aiFlds = { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID, FieldIds.ORDER_UPDATE_TYPE };
      string[] asAcct = { sFcmId, sIbId, sAccountId, null };
      WatchInfo oOrderWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oOrderReportWatchCb, oContext, false, 0, true, false, true, false);
      return oOrderWatch;
    }

    /// <summary>Add a watch to receive quote updates from the trading system.</summary>
    /// <param name="sFcmId">FCM ID</param>
    /// <param name="sIbId">IB ID</param>
    /// <param name="sAccountId">account ID</param>
    /// <param name="oContext">user context returned with watch events</param>
    /// <returns>a watch information object</returns>
    protected internal WatchInfo addQuoteInfoWatch(string sFcmId, string sIbId, string sAccountId, object oContext) {
      if ( string.IsNullOrEmpty(sFcmId) || string.IsNullOrEmpty(sIbId) || string.IsNullOrEmpty(sAccountId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "addQuoteInfoWatch");
      }
      // Quote updates are keyed by account and leg symbol.
      int[] aiFlds = { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.ACCOUNT_ID, FieldIds.LEG1_SYMBOL, FieldIds.CBOE_ORDER_CLASSIFICATION_TYPE };
      string[] asAcct = { sFcmId, sIbId, sAccountId, null, null };
      WatchInfo oQuoteWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oQuoteInfoWatchCb, oContext, false, 0, true, false, true, false);
      return oQuoteWatch;
    }

    /// <summary>Add a watch to receive trade route updates from the trading system.</summary>
    /// <param name="sFcmId">FCM ID</param>
    /// <param name="sIbId">IB ID</param>
    /// <param name="oContext">user context returned with watch events</param>
    /// <returns>a watch information object</returns>
    protected internal WatchInfo addTradeRouteWatch(string sFcmId, string sIbId, object oContext) {
      if ( string.IsNullOrEmpty(sFcmId) || string.IsNullOrEmpty(sIbId) ) {
        throw OMErrors.OMcreate(ErrorIds.INVALID_ARG, this, "subscribe");
      }
      // Trade route updates are keyed by FCM and IB. Exchange, route and default flag are left
      // open.
      int[] aiFlds = { FieldIds.FCM_ID, FieldIds.IB_ID, FieldIds.EXCHANGE, FieldIds.TRADE_ROUTE, FieldIds.ROUTE_IS_DEFAULT };
      string[] asAcct = { sFcmId, sIbId, null, null, null };
      WatchInfo oTradeRouteWatch = PRO_oOse.addWatch(aiFlds, asAcct, PRO_oTradeRouteWatchCb, oContext, false, 0, true, false, true, false);
      return oTradeRouteWatch;
    }
  }
}
