/*
 * Holds a trigger report that, like the status report, carries a confirmed size read from field
 * 10329, but takes its ReportId from field 49266.
 */
using System;

using com.prideren.omne.om;

namespace com.prideren.rapi {
    public class OrderTriggerReport : OrderReport {
        private int PRI_iConfirmedSize;

        public Int32 ConfirmedSize {
            get {
                return PRI_iConfirmedSize;
            }
            set {
                PRI_iConfirmedSize = value;
            }
        }

        public OrderTriggerReport () {
            // Zero is also what ConfirmedSize returns until extract runs.
            PRI_iConfirmedSize = 0;
        }

        public override void Dump (System.Text.StringBuilder sb) {
            base.Dump (sb);

            sb.AppendFormat ("   OrderTriggerReport : \n");
            sb.AppendFormat ("       Confirmed Size : {0}\n", PRI_iConfirmedSize);
        }

        internal override void extract (REngine oEngine, OMNM oNM, Int32 iType) {
            // Runs first, so the ReportId assigned below overrides whatever the base extraction
            // stored.
            base.extract (oEngine, oNM, iType);

            // 49266 : ReportId
            ReportId = oNM.OMgetDataString (49266, 0);
            Utils.extractInt32 (oNM, 10329, 0, 0, out PRI_iConfirmedSize);
        }
    }
}
