using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace com.prideren.rapi {
/// <summary>
/// This is the data structure associated with a modify order report called
/// back by RAPI to the OrderCallbackListener. For more information on
/// modify, see modify_order() in OMasterOrderService.
/// </summary>
/// <remarks>
/// AA-00177: This is the data structure associated with a modify order report
///           called back by RAPI to the OrderCallbackListener. For more
///           information on modify, see Engine::submitOrder() in
///           OMasterOrderService.
/// </remarks>
public class OrderModifyReport : OrderReport {

  // ===========================================================================

  #region OrderModifyReport

  /// <summary>Updated by extract()</summary>
  private int PRI_iNewSize;

  // ---------------------------------------------------------------------------

  /// <summary>
  /// The new size of the order.
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public int NewSize {
    get { return PRI_iNewSize; }
    set { PRI_iNewSize = value; }
  } // NewSize

  // ---------------------------------------------------------------------------

  public OrderModifyReport() {

    // Only reset those that are integer because they can be used in some
    // checking a null could be a false positive
    PRI_iNewSize = 0;
  }

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Dump the content of a class instance.
  /// </summary>
  /// <param name="sb">StringBuilder</param>
  public override void Dump(StringBuilder sb) {
    base.Dump(sb);
    sb.AppendFormat("    OrderModifyReport : \n");
    sb.AppendFormat("             New Size : {0}\n", PRI_iNewSize);
  }

  #endregion OrderModifyReport

  // ===========================================================================

  #region internal

  internal override void extract(REngine oEngine,
                                 com.prideren.omne.om.OMNM oNM, int iType) {

    // ReportId is set after the base call so the modify report's own id replaces any value the
    // base class stored.
    base.extract(oEngine, oNM, iType);

    // Search OMConstants...report for reports...
    ReportId = oNM.OMgetDataString(49244, 0);

    // NewSize is read as a 32-bit integer; if it cannot be read it stays at the zero set by the
    // constructor.
    Utils.extractInt32(
              oNM,
              49267,
              0, 0, out PRI_iNewSize);
  }

  #endregion internal
} // OrderModifyReport
} // namespace com.prideren.rapi
