using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace com.prideren.rapi {
/// <summary>
/// This is the callback report to deliver failures of requests related to
/// OMasterOrderService.
/// </summary>
/// <remarks>
/// AA-00199: This is the callback report to deliver failures of requests
///           related to OMasterOrderService. For example, OMasterOrderService
///           processes order progress messages from the infrastructure.
///           However, some progress messages indicate a failure such as
///           PROGRESS-DIRECTIVE-SEND-MODIFY-FAILURE. These are collectively
///           reported through orderFailureReportCallback. The request may not
///           be necessarily delivered in the context of a callback.
/// </remarks>
public class OrderNotModifiedReport : OrderReport {

  // ===========================================================================

  #region OrderNotModifiedReport

  /// <summary>Updated by extract()</summary>
  private int PRI_iNotModifiedSize;

  // ---------------------------------------------------------------------------

  /// Number of shares that could not be modified.
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public int NotModifiedSize {
    get { return PRI_iNotModifiedSize; }
    set { PRI_iNotModifiedSize = value; }
  } // NotModifiedSize

  // ---------------------------------------------------------------------------

  public OrderNotModifiedReport() {

    // Only reset those that are integer because they can be used in some
    // checking a null could be a false positive
    PRI_iNotModifiedSize = 0;
  }

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Dump the content of a class instance.
  /// </summary>
  /// <param name="sb">StringBuilder</param>
  public override void Dump(StringBuilder sb) {
    base.Dump(sb);

    sb.AppendFormat(" OrderNotModifiedReport : \n");
    sb.AppendFormat("      Not Modified Size : {0}\n", PRI_iNotModifiedSize);
  }

  #endregion OrderNotModifiedReport
 
  // ===========================================================================

  #region internal

  internal override void extract(REngine oEngine,
                                 com.prideren.omne.om.OMNM oNM,
                                 int iType) {

    // The base fields are filled first; then ReportId is replaced by the not-modified report's id.
    base.extract(oEngine, oNM, iType);

    // Search OMConstants...report for reports...
    ReportId = oNM.OMgetDataString(49260, 0);

    // NotModifiedSize stays at the zero set by the constructor when the field is absent or cannot
    // be read.
    Utils.extractInt32(
          oNM,
          49254,
          0, 0, out PRI_iNotModifiedSize);
  }
  #endregion internal
} // OrderNotModifiedReport
} // namespace com.prideren.rapi
