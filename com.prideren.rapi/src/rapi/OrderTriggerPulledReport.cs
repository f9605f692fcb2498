/*
 * Gives a trigger-pulled event its own report type; it adds no fields, so extraction is just the
 * base extraction and Dump only appends a header line.
 */
using System;

using com.prideren.omne.om;

namespace com.prideren.rapi {
    public class OrderTriggerPulledReport : OrderReport {
        public OrderTriggerPulledReport () {}

        public override void Dump (System.Text.StringBuilder sb) {
            base.Dump (sb);

            sb.AppendFormat (" OrderTriggerPulledReport : \n");
        }

        internal override void extract (REngine oEngine, OMNM oNM, Int32 iType) {
            base.extract (oEngine, oNM, iType);
        }
    }
}
