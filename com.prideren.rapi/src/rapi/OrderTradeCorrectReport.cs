/*
 * Holds a trade correction report that adds fill type, settlement date, settlement currency and
 * trade date to the common order report, each kept as the raw string read from the message.
 * Extraction runs the base first, then overwrites ReportId and reads the four extra fields. Dump
 * appends these fields after the base output.
 */
using System;

using com.prideren.omne.om;

namespace com.prideren.rapi {
    public class OrderTradeCorrectReport : OrderReport {
        private String PRI_sFillType;
        /// <summary>
        /// Kept as the message's string value; this class does no date parsing or validation.
        /// </summary>
        private String PRI_sSettlementDate;
        private String PRI_sSettlementCurrency;
        private String PRI_sTradeDate;

        public String FillType {
            get {
                return PRI_sFillType;
            }
            set {
                PRI_sFillType = value;
            }
        }

        public String SettlementDate {
            get {
                return PRI_sSettlementDate;
            }
            set {
                PRI_sSettlementDate = value;
            }
        }

        public String SettlementCurrency {
            get {
                return PRI_sSettlementCurrency;
            }
            set {
                PRI_sSettlementCurrency = value;
            }
        }

        public String TradeDate {
            get {
                return PRI_sTradeDate;
            }
            set {
                PRI_sTradeDate = value;
            }
        }

        /// <summary>
        /// All four fields stay null until extract runs.
        /// </summary>
        public OrderTradeCorrectReport () {
            PRI_sFillType = null;
            PRI_sSettlementDate = null;
            PRI_sSettlementCurrency = null;
            PRI_sTradeDate = null;
        }

        public override void Dump (System.Text.StringBuilder sb) {
            base.Dump (sb);

            // AppendFormat writes a null argument as an empty string, so any field not yet
            // extracted prints as a blank value.
            sb.AppendFormat (" OrderTradeCorrectReport : \n");
            sb.AppendFormat ("               Fill Type : {0}\n", this.FillType);
            sb.AppendFormat ("         Settlement Date : {0}\n", this.SettlementDate);
            sb.AppendFormat ("     Settlement Currency : {0}\n", this.SettlementCurrency);
            sb.AppendFormat ("              Trade Date : {0}\n", this.TradeDate);
        }

        internal override void extract (REngine oEngine, OMNM oNM, Int32 iType) {
            // Called first, so the ReportId read below from field 10311 takes precedence over any
            // value the base extraction set.
            base.extract (oEngine, oNM, iType);

            // 10311 : ReportId
            ReportId = oNM.OMgetDataString (10311, 0);
            // 54054 : FillType
            PRI_sFillType = oNM.OMgetDataString (54054, 0);
            // 54132 : SettlementDate
            PRI_sSettlementDate = oNM.OMgetDataString (54132, 0);
            // 54143 : SettlementCurrency
            PRI_sSettlementCurrency = oNM.OMgetDataString (54143, 0);
            // 16    : TradeDate
            PRI_sTradeDate = oNM.OMgetDataString (16, 0);
        }
    }
}
