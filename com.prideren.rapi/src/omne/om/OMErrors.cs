/*
 * Errors travel as an OMException that holds two parallel lists, one of codes and one of places. A
 * place is the source object's type name, "::" and the method, or just the method when there is no
 * source. OMErrors creates these exceptions, appends a code each time one is passed up, and maps
 * codes to text, with "error N" for an unknown code. OMError gives connection-level names to some
 * of the same codes.
 */
using System;
using System.Collections.Generic;

namespace com.prideren.omne.om
{
    /// <summary>
    /// An error raised by this library: a stack of error codes, the first one the original cause
    /// and each later one added by a caller that passed it on (OMErrors.OMappend).
    /// </summary>
    internal class OMException : Exception
    {
        /// <summary>
        /// Kept in step with PRI_oWhere: add is the only writer and appends to both, so index i of
        /// each describes the same step.
        /// </summary>
        private readonly List<int> PRI_oErrors = new List<int>();
        private readonly List<string> PRI_oWhere = new List<string>();

        public OMException(int iError, object oSource, string sMethod)
        {
            // Every exception starts with one entry here and entries are never removed, so both
            // lists are non-empty and the first- and last-error getters can always index them.
            add(iError, oSource, sMethod);
        }

        internal void add(int iError, object oSource, string sMethod)
        {
            PRI_oErrors.Add(iError);
            // For example, an OMNEVerse source and "getDevice" give "OMNEVerse::getDevice"; a null
            // source gives just "getDevice".
            PRI_oWhere.Add((oSource == null ? "" : oSource.GetType().Name + "::") + sMethod);
        }

        public int OMgetFirstError()
        {
            return PRI_oErrors[0];
        }

        public int OMgetLastError()
        {
            // The code appended most recently; it equals the first code when nothing was appended.
            return PRI_oErrors[PRI_oErrors.Count - 1];
        }

        /// <summary>
        /// Entries go oldest first, joined by " &lt;- ". For example, 1016 raised in OMNEVerse's
        /// "dev" and then 1009 appended by X's "m" reads "OMNEVerse::dev : 1016 (device not found)
        /// &lt;- X::m : 1009 (unexpected exception)".
        /// </summary>
        public override string Message
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < PRI_oErrors.Count; i++)
                {
                    if (i > 0) sb.Append(" <- ");
                    sb.Append(PRI_oWhere[i]).Append(" : ").Append(PRI_oErrors[i])
                      .Append(" (").Append(OMErrors.OMgetErrorDesc(PRI_oErrors[i])).Append(')');
                }
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// Error codes, their descriptions and the factory of OMException.
    /// </summary>
    internal class OMErrors
    {
        public const int OM_S_SUCCESS = 0;
        public const int OM_ILLEGALARG = 6;
        public const int OM_NOT_FOUND = 7;
        public const int OM_EXISTS = 8;
        public const int OM_NULLARG = 11;
        public const int OM_NOT_PERMITTED = 13;
        public const int OM_NOT_READY = 17;
        public const int OM_END_OF_INPUT = 1001;
        public const int OM_DEVICE_STOPPED = 1002;
        public const int OM_OPEN_FAILED = 1004;
        public const int OM_UNEXPECTED = 1009;
        public const int OMLI_CLOSE_ERROR = 1010;
        public const int OMNO_TASK_FOR_CHANNEL = 1011;
        public const int OMWRONG_OBJECT_TYPE = 1012;
        public const int OM_CB_CL_FAIL = 1013;
        public const int OM_PAGE_CL_FAIL = 1014;
        public const int OM_DV_BAD_TYPE = 1015;
        public const int OM_DV_NOT_FOUND = 1016;
        public const int OM_NO_RELATED_DEVICE = 1017;
        public const int OM_MAP_NOT_FOUND = 1018;
        public const int OM_PKG_EXISTS = 1019;
        public const int OM_PKG_NOT_FOUND = 1020;
        public const int RapiBadParamsERROR = 3001;
        public const int RapiNotConnectedERROR = 3002;
        public const int RapiTradingSystemNotReadyERROR = 3003;
        public const int RapiLoggedOutWARN = 3004;

        /// <summary>
        /// The table OMgetErrorDesc reads. A code added above needs an entry here, or it is
        /// described as "error N".
        /// </summary>
        private static readonly Dictionary<int, string> PRI_oDesc = new Dictionary<int, string>
        {
            { OM_S_SUCCESS, "success" },
            { OM_ILLEGALARG, "illegal argument" },
            { OM_NOT_FOUND, "not found" },
            { OM_EXISTS, "already exists" },
            { OM_NULLARG, "null argument" },
            { OM_NOT_PERMITTED, "not permitted" },
            { OM_NOT_READY, "not ready" },
            { OM_END_OF_INPUT, "end of input" },
            { OM_DEVICE_STOPPED, "device stopped" },
            { OM_OPEN_FAILED, "open failed" },
            { OM_UNEXPECTED, "unexpected exception" },
            { OMLI_CLOSE_ERROR, "close error" },
            { OMNO_TASK_FOR_CHANNEL, "no task for channel" },
            { OMWRONG_OBJECT_TYPE, "wrong object type" },
            { OM_CB_CL_FAIL, "callback class could not be loaded" },
            { OM_PAGE_CL_FAIL, "page class could not be loaded" },
            { OM_DV_BAD_TYPE, "bad device type" },
            { OM_DV_NOT_FOUND, "device not found" },
            { OM_NO_RELATED_DEVICE, "no related device" },
            { OM_MAP_NOT_FOUND, "page map not found" },
            { OM_PKG_EXISTS, "package exists" },
            { OM_PKG_NOT_FOUND, "package not found" },
            { RapiBadParamsERROR, "bad parameters" },
            { RapiNotConnectedERROR, "not connected" },
            { RapiTradingSystemNotReadyERROR, "trading system not ready" },
            { RapiLoggedOutWARN, "logged out" },
        };

        /// <summary>
        /// Starts a new chain with this code as the first error.
        /// </summary>
        public static OMException OMcreate(int iError, object oSource, string sMethod)
        {
            return new OMException(iError, oSource, sMethod);
        }

        /// <summary>
        /// Adds a code to an exception being passed on and returns the same exception.
        /// </summary>
        public static OMException OMappend(OMException oExc, int iError, object oSource, string sMethod)
        {
            // With no exception to extend, a new one is made, so callers may pass null.
            if (oExc == null) return OMcreate(iError, oSource, sMethod);
            oExc.add(iError, oSource, sMethod);
            return oExc;
        }

        public static string OMgetErrorDesc(int iError)
        {
            string s;
            // For example, 1009 gives "unexpected exception", while a code missing from the table,
            // such as 2, gives "error 2".
            return PRI_oDesc.TryGetValue(iError, out s) ? s : "error " + iError;
        }
    }

    /// <summary>
    /// Connection level codes.
    /// </summary>
    internal static class OMError
    {
        /// <summary>
        /// These are aliases, not separate codes: OM_IOR_E_SNULL is the null-argument code 11 and
        /// NO_CONNECTION_FOR_REQUEST is 3002. A test against either name matches the same
        /// exceptions as the original name.
        /// </summary>
        public const int OM_S_SUCCESS = OMErrors.OM_S_SUCCESS;
        public const int OM_IOR_E_SNULL = OMErrors.OM_NULLARG;

        public static class Error
        {
            public const int NO_CONNECTION_FOR_REQUEST = OMErrors.RapiNotConnectedERROR;
        }
    }
}
