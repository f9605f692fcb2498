using System.Text;

namespace com.prideren.rapi {
/// <summary>
/// This class holds Marketmaster (MM) enums so it is later possible to map them
/// back to the original OM enums. It is usefull when processing MM enum
/// synthetic reports, such as order failure callbacks needing to be correlated
/// with the original user requests. The key is the ORDER_NUM.
/// </summary>
///
/// Known usage is restricted to OMasterOrderService.
/// 
/// <remarks>
/// Each OrderParams request instance is binded to an ORDER_NUM value sent from
/// OM server(s) via RP. The ORDER_NUM is the key to map submitted
/// OrderParams instances while a reply comes back from 
/// OMasterOrderService either from the server(s) via a RT, or from local
/// modules, via syntheticOMga. Since syntheticOMga contains
/// several internal commands, some of the commands use the original
/// OrderParams instance sent by the user. We need to map these
/// commands with their replies, the original OrderParams instance
/// then can be retrieved.
///
/// For this purpose (not used for Order Script API), a structure containing key
/// information is required. OrderNumContext is that structure.
/// An OrderNumContext does not contain necessarily an OrderParams because this
/// class has a generic purpose not limited to OrderParams instances. However,
/// since the key is the ORDER_NUM each instance is binded on once successfully
/// registered before submission in OMasterOrderService
/// </remarks>
///
internal class OrderNumContext {

  /// <summary>
  /// ORDER_NUM
  /// </summary>
  protected internal string PRO_sKey;

  /// <summary>
  /// This is the real user context.
  /// </summary>
  protected internal object PRO_oUserCtx;

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Constructor that forces creation of this class with the key value
  /// to use when registering this instance.
  /// </summary>
  /// <param name="sKey">The key</param>
  protected internal OrderNumContext(string sKey) {
    // The order number is the lookup key, so a null or empty key is rejected at construction and
    // no instance can exist without one.
    if (string.IsNullOrEmpty(sKey)) {
      throw com.prideren.omne.om.OMErrors.OMcreate(6, this, "constructor");
    }

    PRO_sKey = sKey;
  } // OrderNumContext

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Constructor that forces creation of this class with building key
  /// values.
  /// </summary>
  /// <param name="sKey">The key</param>
  /// <param name="oContext">The real user context to use when
  /// retrieving by key value</param>
  protected internal OrderNumContext(string sKey, object oContext) {
    // Same key rule as the single-argument constructor. The user context may be null; it is stored
    // as given and handed back when the key is looked up.
    if (string.IsNullOrEmpty(sKey)) {
      throw com.prideren.omne.om.OMErrors.OMcreate(6, this, "constructor");
    }

    PRO_sKey = sKey;
    PRO_oUserCtx = oContext;
  } // OrderNumContext

  // ---------------------------------------------------------------------------

  /// <summary>
  /// Dump the contents of an instance.
  /// </summary>
  /// <param name="sb">StringBuilder</param>
  protected internal void display(StringBuilder sb) {
    // Writes one line as "key : context"; a null context formats as empty text.
    sb.AppendFormat("{0} : {1}\n", PRO_sKey, PRO_oUserCtx);
  } // display
} // class OrderNumContext
} // namespace com.prideren.rapi
