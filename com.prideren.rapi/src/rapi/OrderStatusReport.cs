/*
 * Holds a status report that adds a confirmed size to the common order report fields. Its extract
 * fills that size from a notification message after the base extraction has run.
 */
using System;

using com.prideren.omne.om;

namespace com.prideren.rapi {
    public class OrderStatusReport : OrderReport {
        private int PRI_iConfirmedSize;

        public Int32 ConfirmedSize {
            get {
                return PRI_iConfirmedSize;
            }
            set {
                PRI_iConfirmedSize = value;
            }
        }

        public OrderStatusReport () {
            PRI_iConfirmedSize = 0;
        }

        public override void Dump (System.Text.StringBuilder sb) {
            base.Dump (sb);

            sb.AppendFormat ("    OrderStatusReport : \n");
            sb.AppendFormat ("       Confirmed Size : {0}\n", PRI_iConfirmedSize);
        }

        internal override void extract (REngine oEngine, OMNM oNM, Int32 iType) {
            // Runs first, so the ReportId read below from field 10330 replaces whatever the base
            // extraction left there.
            base.extract (oEngine, oNM, iType);

            // 10330 : ReportId
            ReportId = oNM.OMgetDataString (10330, 0);
            Utils.extractInt32 (oNM, 10329, 0, 0, out PRI_iConfirmedSize);
        }
    }
}
