using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace com.prideren.rapi {

/// <summary>
/// This is the callback report to deliver failures of requests related to
/// OMasterOrderService.
/// </summary>
/// <remarks>
/// AA-00228 - 4.27.5.1. This is the callback report to deliver failures of
///            requests related to OMasterOrderService. For example,
///            OMasterOrderService processes order progress messages from
///            the infrastructure. However, some progress messages
///            indicate a failure such as
///            PROGRESS-DIRECTIVE-SEND-CANCEL-FAILURE. These are
///            collectively reported through
///            iOrderFailureReportCallback. The request may not be
///            necessarily delivered in the context of a callback.
/// </remarks>
public class OrderFailureReport : OrderReport {

  // ===========================================================================

  #region OrderFailureReport

  /// <summary>Updated by extract()</summary>
  private int  PRI_iCancelledSize;

  /// <summary>Updated by extract()</summary>
  private string PRI_sStatus;

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Number of shares that could not be cancelled.
  /// </summary>
  /// <remarks>
  /// An order cancel failed callback can have this field when the cancel
  /// fill was partial. The rest of the order could not be cancelled.
  /// </remarks>
  ///
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public int CancelledSize {
    get { return PRI_iCancelledSize; }
    set { PRI_iCancelledSize = value; }
  } // CancelledSize

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Status of the order.
  /// </summary> 
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public string Status {
    get { return PRI_sStatus; }
    set { PRI_sStatus = value; }
  } // Status

  // ---------------------------------------------------------------------------

  public OrderFailureReport() {

    // Only reset those that are integer because they can be used in some
    // checking a null could be a false positive
    PRI_iCancelledSize = 0;
  }

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Dump the content of a class instance.
  /// </summary>
  /// <param name="sb">StringBuilder</param>
  public override void Dump(StringBuilder sb) {
    base.Dump(sb);
    sb.AppendFormat("   OrderFailureReport : \n");
    sb.AppendFormat("       Cancelled Size : {0}\n", CancelledSize);
    sb.AppendFormat("               Status : {0}\n", Status);
  }

  #endregion OrderFailureReport

  // ===========================================================================

  #region internal

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Extract data from a NM into this class instance.
  /// </summary>
  /// <param name="oEngine">REngine instance</param>
  /// <param name="oNM"></param>
  /// <param name="iType"></param>
  ///
  internal override void extract(REngine oEngine,
                                 com.prideren.omne.om.OMNM oNM,
                                 int iType) {

    // The base class fills the shared order fields first; the fields set below then overwrite
    // anything it set, such as ReportId.
    base.extract(oEngine, oNM, iType);

    // Search OMConstants...report for reports...
    ReportId = oNM.OMgetDataString(10321, 0);

    // CancelledSize comes from the message as a 32-bit integer; the zero set in the constructor is
    // what remains if the field cannot be read.
    Utils.extractInt32(oNM, 10318, 0, 0, out PRI_iCancelledSize);

    PRI_sStatus = oNM.OMgetDataString(10303, 0);

  } // extract

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Extract data from a RP.
  /// </summary>
  /// <param name="oParams">OrderParams instance</param>
  /// <param name="bCached">Was the request cached</param>
  /// <param name="iRpCode">RP code of the response</param>
  ///
  internal void extract(OrderParams oParams, bool bCached, int iRpCode) {

    // Used when a new order fails before an order number exists, so every order field is copied
    // from the caller's OrderParams rather than from a message.
    ReportType = Constants.REPORT_TYPE_FAILURE;

    Status = Constants.LINE_STATUS_COMPLETE;

    // A cached request takes priority over the reply code: even if iRpCode is nonzero, the fixed
    // text is used. If neither applies, Text keeps whatever value it already had.
    if (bCached) {
      Text = "This order could not be submitted to the infrastructure.";
    } else if (iRpCode != 0) {
      Text = com.prideren.omne.om.OMErrors.OMgetErrorDesc(iRpCode);
    }

    // Take from request.
    Account = oParams.Account;
    BuySellType = oParams.BuySellType;
    EntryType = oParams.EntryType;
    Exchange = oParams.Exchange;
    OrderDuration = oParams.Duration;
    OrderType = oParams.OrderType;
    Symbol = oParams.Symbol;
    TriggerExchange = oParams.TriggerExchange;
    TriggerSymbol = oParams.TriggerSymbol;
    Context = oParams.Context;
    UserMsg = oParams.UserMsg;
    Tag = oParams.Tag;
    UserTag = oParams.UserTag;

    // Not available
    OrderNum = string.Empty;
    // NaN marks the average fill price as unknown, so it cannot be mistaken for a real price of
    // zero.
    AvgFillPrice = double.NaN;
    ExchOrdId = string.Empty;
    InitialSequenceNumber = string.Empty;
    CurrentSequenceNumber = string.Empty;
    ReportId = string.Empty;
    User = string.Empty;

    // With no message timestamp to read, the report is stamped with the local time of creation,
    // split into seconds and microseconds.
    int pSsboe, pUsecs;
    Utils.getTimestamp(out pSsboe, out pUsecs);
    Ssboe = pSsboe;
    Usecs = pUsecs;

    // Only this overload and extractSynthetic set CallbackType; the other extract paths leave it
    // as it was.
    this.CallbackType = CallbackType.Update;
  }

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Extract data from a RP.
  /// </summary>
  /// <param name="oParams">ModifyOrderParams instance</param>
  /// <param name="bCached">Was the request cached</param>
  /// <param name="iRpCode">RP code of the response</param>
  internal void extract(ModifyOrderParams oParams, bool bCached, int iRpCode) {

    ReportType = Constants.REPORT_TYPE_FAILURE;

    // Modify failures report the requested quantity through CancelledSize and clear Tag and
    // UserTag, because ModifyOrderParams does not supply them here.
    Status = Constants.LINE_STATUS_MODIFY_FAILED;

    if (bCached) {
      Text = "This modification could not be submitted to the infrastructure.";
    } else if (iRpCode != 0) {
      Text = com.prideren.omne.om.OMErrors.OMgetErrorDesc(iRpCode);
    }

    Account = oParams.Account;
    OrderNum = oParams.OrderNum;
    Exchange = oParams.Exchange;
    Symbol = oParams.Symbol;
    CancelledSize = oParams.Qty;
    EntryType = oParams.EntryType;
    OrderDuration = oParams.Duration;
    OrderType = oParams.OrderType;
    Tag = string.Empty;
    TriggerExchange = oParams.TriggerExchange;
    TriggerSymbol = oParams.TriggerSymbol;
    UserMsg = oParams.UserMsg;
    UserTag = string.Empty;
    Context = oParams.Context;

    PriceToFill = oParams.Price;
    TriggerPrice = oParams.TriggerPrice;

    // Not available
    AvgFillPrice = double.NaN;
    // The fill totals are unknown for a failed modify, so they are reported as zero. BuySellType
    // is blanked for the same reason.
    TotalFilled = 0;
    TotalUnfilled = 0;
    BuySellType = string.Empty;
    ExchOrdId = string.Empty;
    InitialSequenceNumber = string.Empty;
    CurrentSequenceNumber = string.Empty;
    ReportId = string.Empty;
    User = string.Empty;

    int pSsboe, pUsecs;
    Utils.getTimestamp(out pSsboe, out pUsecs);
    Ssboe = pSsboe;
    Usecs = pUsecs;

  } // extract

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Extract data from a RP.
  /// </summary>
  /// <param name="oEngine">REngine instance</param>
  /// <param name="oRq">OMRequest instance</param>
  /// <param name="iDataItemIndex">Data Item index in reference to OMNM
  /// instance obtained from OMRequest</param>
  /// <param name="iRpCode">RP code of the response</param>
  internal void extract(REngine oEngine, com.prideren.omne.om.OMRequest oRq,
                        int iDataItemIndex, int iRpCode) {

    // Builds a failure report from the request message itself, at item iDataItemIndex, because the
    // reply carries no order data.
    System.Text.StringBuilder sb = new System.Text.StringBuilder();

    com.prideren.omne.om.OMNM oNM = oRq.OMgetRqNM();

    string FcmId = oNM.OMgetDataString(54013, iDataItemIndex);
    string IbId = oNM.OMgetDataString(54014, iDataItemIndex);
    string AccountId = oNM.OMgetDataString(54008, iDataItemIndex);

    Account = new AccountInfo();
    Account.FcmId = FcmId;
    Account.IbId = IbId;
    Account.AccountId = AccountId;

    Exchange = oNM.OMgetDataString(10101, iDataItemIndex);
    Symbol   = oNM.OMgetDataString(10100, iDataItemIndex);
    EntryType = oNM.OMgetDataString(54710, iDataItemIndex);

    string sRq = oRq.OMgetRequest();
    // The text is the request name and the raw numeric code, for example "<request> error : 5";
    // unlike the other overloads, it is not turned into a description.
    sb.AppendFormat("{0} error : {1}", sRq, iRpCode);

    Text = sb.ToString();

    // For cancel and modify requests:
    //   Extract order number.
    OrderNum = oNM.OMgetDataString(10300, iDataItemIndex);

    ReportType = Constants.REPORT_TYPE_FAILURE;

    // The status depends on the request name. Any request other than cancel, modify or submit-list
    // gets an empty status.
    if (sRq == Constants.CANCEL_ORDER_RQ) {
      Status = Constants.LINE_STATUS_CANCEL_FAILED;
    } else if (sRq == Constants.MODIFY_ORDER_RQ) {
      Status = Constants.LINE_STATUS_MODIFY_FAILED;
    } else if (sRq == Constants.SUBMIT_ORDER_LIST_RQ) {
      Status = Constants.LINE_STATUS_COMPLETE;
    } else {
      Status = string.Empty;
    }

    int pSsboe, pUsecs;
    Utils.getTimestamp(out pSsboe, out pUsecs);
    Ssboe = pSsboe;
    Usecs = pUsecs;

    // Set context from the request's enum context
    Context = oEngine.findOrderNumContext(oNM, iDataItemIndex);

  } // extract

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Extraction of data from a synthetic NM.
  /// </summary>
  /// <param name="oEngine">An REngine instance</param>
  /// <param name="oNM">The synthetic NM</param>
  /// <param name="iType">The type of event</param>
  ///
  internal void extractSynthetic(REngine oEngine, com.prideren.omne.om.OMNM oNM,
                                 int iType) {

    // The report type and order number are set before the account checks, so an early return
    // leaves a partly filled report with only those two fields.
    ReportType = Constants.REPORT_TYPE_FAILURE;

    OrderNum = oNM.OMgetDataString(10300, 0);

    String FcmId = oNM.OMgetDataString(54013, 0);
    // All three account ids must be present; if any is null or empty, no account or other field is
    // filled in.
    if (String.IsNullOrEmpty(FcmId)) return;

    String IbId = oNM.OMgetDataString(54014, 0);
    if (String.IsNullOrEmpty(IbId)) return;

    String AccountId = oNM.OMgetDataString(54008, 0);
    if (String.IsNullOrEmpty(AccountId)) return;

    Account = new AccountInfo(FcmId, IbId, AccountId);
    
    Symbol = oNM.OMgetDataString(10100, 0);
    Exchange = oNM.OMgetDataString(10101, 0);
    OrderType = oNM.OMgetDataString(12008, 0);
    BuySellType = oNM.OMgetDataString(12003, 0);
    EntryType = oNM.OMgetDataString(54710, 0);

    OrderDuration = oNM.OMgetDataString(12005, 0);
    Status = oNM.OMgetDataString(10303, 0);
    Text = oNM.OMgetDataString(20008, 0);

    User = oNM.OMgetDataString(31003, 0);

    Tag = oNM.OMgetDataString(54120, 0);
    UserMsg = oNM.OMgetDataString(54347, 0);
    UserTag = oNM.OMgetDataString(54119, 0);

    int pSsboe;
    // The timestamp is read from the message, not the local clock; a field that cannot be read
    // gives zero.
    Utils.extractInt32(oNM, 50100, 0, 0, out pSsboe);

    int pUsecs;
    Utils.extractInt32(oNM, 50101, 0, 0, out pUsecs);

    Ssboe = pSsboe;
    Usecs = pUsecs;

    // Set from the request's enum context
    Context = oEngine.findOrderNumContext(oNM, 0);

    // iType 1 maps to Image, 2 to Update and 10000 to History; any other value maps to Undefined.
    if (iType == 1) {
      this.CallbackType = CallbackType.Image;
    } else if (iType == 2) {
      this.CallbackType = CallbackType.Update;
    } else if (iType == 10000) {
      this.CallbackType = CallbackType.History;
    } else {
      this.CallbackType = CallbackType.Undefined;
    }
  } // extractSynthetic

  #endregion internal
} // OrderFailureReport
} // namespace com.prideren.rapi
