using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace com.prideren.rapi {
/// <summary>
/// This is the callback report to deliver "not cancelled" semantic from
/// the infrastructure.
/// </summary>
/// <remarks>
/// AA-00175: 4.27.2.1. This is the callback report to deliver "not cancelled"
///           semantic from the infrastructure.
/// </remarks>
public class OrderNotCancelledReport : OrderReport {

  // ===========================================================================

  #region OrderNotCancelledReport

  /// <summary>Updated by extract()</summary>
  private int PRI_iNotCancelledSize;

  // ---------------------------------------------------------------------------

  /// <summary>
  /// The number of shares that could not be cancelled.
  /// </summary>
  [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields",
  Justification = "public data is required by external definition.")]
  public int NotCancelledSize {
    get { return PRI_iNotCancelledSize; }
    set { PRI_iNotCancelledSize = value; }
  } // NotCancelledSize

  // ---------------------------------------------------------------------------

  public OrderNotCancelledReport() {

    // Only reset those that are integer because they can be used in some
    // checking a null could be a false positive
    PRI_iNotCancelledSize = 0;
  }

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Dump the content of a class instance.
  /// </summary>
  /// <param name="sb">StringBuilder</param>
  public override void Dump(StringBuilder sb) {
    base.Dump(sb);

    sb.AppendFormat(" OrderNotCancelledReport : \n");
    sb.AppendFormat("      Not Cancelled Size : {0}\n", PRI_iNotCancelledSize);
  }

  #endregion OrderNotCancelledReport

  // ===========================================================================

  #region internal

  internal override void extract(REngine oEngine,
                                 com.prideren.omne.om.OMNM oNM,
                                 int iType) {

    // The base call must run first so the not-cancelled report's own id overrides the ReportId set
    // by the base class.
    base.extract(oEngine, oNM, iType);

    // Search OMConstants...report for reports...
    ReportId = oNM.OMgetDataString(10338, 0);

    // NotCancelledSize is the part of the order the cancel did not remove; it stays zero when the
    // field cannot be read.
    Utils.extractInt32(
            oNM,
            10335,
            0, 0, out PRI_iNotCancelledSize);
  }

  #endregion internal
} // OrderNotCancelledReport
} // namespace com.prideren.rapi
