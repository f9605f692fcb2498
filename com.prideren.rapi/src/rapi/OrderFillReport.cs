using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace com.prideren.rapi {

/// <summary>
/// This is the callback report used to report a fill.
/// </summary>
///
public class OrderFillReport : OrderReport {

  // ===========================================================================

  #region OrderFillReport

  /// <summary>Updated by extract()</summary>
  private string PRI_sFillType;

  /// <summary>Updated by extract()</summary>
  private string PRI_sLiquidityIndicator;

  /// <summary>Updated by extract()</summary>
  private string PRI_sSettlementDate;

  // ---------------------------------------------------------------------------

  /// <summary>Updated by extract()</summary> 
  private string PRI_sSettlementCurrency;

  // ---------------------------------------------------------------------------

  /// <summary>Updated by extract()</summary>
  private string PRI_sTradeDate;

  // ---------------------------------------------------------------------------

  /// <summary>
  /// The fill type of this fill
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public string FillType {
    get { return PRI_sFillType; }
    set { PRI_sFillType = value; }
  } // FillType

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Liquidity indicator
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public string LiquidityIndicator {
    get { return PRI_sLiquidityIndicator; }
    set { PRI_sLiquidityIndicator = value; }
  } // LiquidityIndicator

  // ---------------------------------------------------------------------------

  /// <summary>
  /// The settlement date of the fill.
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public string SettlementDate {
    get { return PRI_sSettlementDate; }
    set { PRI_sSettlementDate = value; }
  } // SettlementDate

  // ---------------------------------------------------------------------------

  /// <summary>
  /// The settlement currency of the fill.
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public string SettlementCurrency {
    get { return PRI_sSettlementCurrency; }
    set { PRI_sSettlementCurrency = value; }
  } // SettlementCurrency

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Business date of the current state of the order instance.
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public string TradeDate {
    get { return PRI_sTradeDate; }
    set { PRI_sTradeDate = value; }
  } // TradeDate

  // ---------------------------------------------------------------------------

  public OrderFillReport() {
    // LiquidityIndicator is not reset here and keeps its default value of null.
    PRI_sFillType = null;
    PRI_sSettlementDate = null;
    PRI_sSettlementCurrency = null;
    PRI_sTradeDate = null;
  }

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Dump the content of a class instance.
  /// </summary>
  /// <param name="sb">StringBuilder</param>
  public override void Dump(StringBuilder sb) {
    base.Dump(sb);
    sb.AppendFormat("      OrderFillReport : \n");
    sb.AppendFormat("            Fill Type : {0}\n", FillType);
    sb.AppendFormat("      Settlement Date : {0}\n", SettlementDate);
    sb.AppendFormat("  Settlement Currency : {0}\n", SettlementCurrency);
    sb.AppendFormat("           Trade Date : {0}\n", TradeDate);
    sb.AppendFormat("  Liquidity Indicator : {0}\n", LiquidityIndicator);
  }

  #endregion OrderFillReport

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

    // The base class extracts the shared order fields; only the fill-specific fields are added
    // here, and ReportId is replaced with the fill report's own id.
    base.extract(oEngine, oNM, iType);

    // Search OMConstants...report for reports...
    ReportId = oNM.OMgetDataString(10311, 0);

    // Each string is taken from the first data item (index 0). A missing field leaves whatever the
    // getter returns for it.
    PRI_sFillType = oNM.OMgetDataString(54054, 0);
    PRI_sLiquidityIndicator = oNM.OMgetDataString(54572, 0);
    PRI_sSettlementDate = oNM.OMgetDataString(54132, 0);
    PRI_sSettlementCurrency = oNM.OMgetDataString(54143, 0);
    // TradeDate is kept as the raw string from the message, with no date parsing.
    PRI_sTradeDate = oNM.OMgetDataString(16, 0);
  } // extract
  
  #endregion internal
} // OrderFillReport
} // namespace com.prideren.rapi
