using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace com.prideren.rapi
{
    /// <summary>
    /// class 'PriceIncrInfo' allows users to query for tick sizes that are valid for a given 
    /// symbol for a range of prices.
    /// </summary>
    public class PriceIncrInfo
    {
        /// <summary>
        /// index to the two chars exchange.
        /// </summary>
        private string PRI_sExchange;

        /// <summary>
        /// the index to trading symbol
        /// </summary>
        private string PRI_sSymbol;

        /// <summary>
        /// a response code from the query for tick sizes and it's related attributes.
        /// </summary>
        private int PRI_iRpCode;

        /// <summary>
        /// a collection that contains the different tick sizes and the range of prices to which those
        /// tick sizes are applicable.
        /// </summary>
        private List<PriceIncrRow> PRI_oRows;

        /// <summary>
        /// a place where the users can store and retrieve an content information for this class
        /// instance.
        /// </summary>
        private object PRI_oUserCtx;

        /// <summary>
        /// returns the exchange in the instance of this class.
        /// </summary>
        public string Exchange
        {
            get
            {
                return PRI_sExchange;
            }

            set
            {
                PRI_sExchange = value;
            }
        }

        /// <summary>
        /// returns the symbol in the instance of this class.
        /// </summary>
        public string Symbol
        {
            get
            {
                return PRI_sSymbol;
            }

            set
            {
                PRI_sSymbol = value;
            }
        }

        /// <summary>
        /// returns the Rp Code.
        /// </summary>
        /// <returns>int returns the Rp Code.</returns>
        public int RpCode
        {
            get
            {
                return PRI_iRpCode;
            }

            set
            {
                PRI_iRpCode = value;
            }
        }

        /// <summary>
        /// returns the context that was passed with an instance of this class.
        /// </summary>
        public object Context
        {
            get
            {
                return PRI_oUserCtx;
            }

            set
            {
                PRI_oUserCtx = value;
            }
        }

        /// <summary>
        /// the collection that contains the tick sizes and its attributes.
        /// </summary>
        public ReadOnlyCollection<PriceIncrRow> Rows
        {
            get
            {
                // Each call wraps the live list, so the view reflects rows but cannot add to them.
                return PRI_oRows.AsReadOnly();
            }
        }

        /// <param name="sb">a place where, you can dump the content of this instance.</param>
        public void Dump(StringBuilder sb)
        {
            sb.AppendFormat("  PriceIncrInfo : \n");
            sb.AppendFormat("         symbol : {0}\n", PRI_sSymbol);
            sb.AppendFormat("       exchange : {0}\n", PRI_sExchange);
            sb.AppendFormat("        context : {0}\n", PRI_oUserCtx);
            sb.AppendFormat("  response code : {0}\n", PRI_iRpCode);

            foreach (PriceIncrRow b in PRI_oRows)
            {
                b.Dump(sb);
            }
        }

        /// <summary>
        /// Builds the tick size rows from live reference data. A non-zero reply code takes
        /// precedence over the handling code, and either one leaves the row list empty.
        /// </summary>
        internal PriceIncrInfo(REngine oEngine, PriceRefData oPrd, Object oContext)
        {
            PriceIncrRow b = null;

            PRI_sExchange = oPrd.Exchange;
            PRI_sSymbol = oPrd.Symbol;

            PRI_oRows = new List<PriceIncrRow>();
            PRI_oUserCtx = oContext;

            if (oPrd.PRO_iRpCode != 0)
            {
                PRI_iRpCode = oPrd.PRO_iRpCode;
                return;
            }
            else if (oPrd.PRO_iRqHndlCode != 0)
            {
                PRI_iRpCode = oPrd.PRO_iRqHndlCode;
                return;
            }

            // this product doesn't have a tick size type
            if (String.IsNullOrEmpty(oPrd.TickSizeType))
            {
                // for them, the minimum quoting price is their tick size. use that.
                b = new PriceIncrRow(oPrd.MinQPrice, oPrd.MinQPricePrecision, 0.0, CmpOperator.None, 0.0, CmpOperator.None);
                PRI_oRows.Add(b);
                return;
            }

            TickSizeTable oTst = null;

            // Looking up an unknown type registers an empty table for it, so later calls find the
            // same entry.
            if (oEngine.TryGetTst(oPrd.TickSizeType, out oTst) == false)
            {
                oTst = oEngine.addTst(oPrd.TickSizeType);
            }

            if (oTst.isComplete())
            {
                foreach (TickSizeRow trd in oTst.Rows)
                {
                    // Table rows are in feed units and are scaled into quoted units by FtoqPrice.
                    // For example, FtoqPrice 100 turns a tick of 0.25 into 25 and the range bounds
                    // likewise. Precision adds FtoqPrecision to the row precision.
                    b = new PriceIncrRow(trd.PRO_dMinTick * oPrd.FtoqPrice, trd.PRO_iMinTickPrec + oPrd.FtoqPrecision,
                        trd.PRO_dFp * oPrd.FtoqPrice, trd.PRO_eFpo,
                        trd.PRO_dLp * oPrd.FtoqPrice, trd.PRO_eLpo);
                    PRI_oRows.Add(b);
                }
            }
            else
            {
                // A table that is not fully loaded yields NotFound and no rows, rather than a
                // partial list.
                RpCode = (int)RetCode.NotFound;
                return;
            }
        }

        /// <summary>
        /// Builds rows after the caller has verified the data. Any code other than Success is
        /// stored and produces no rows.
        /// </summary>
        internal PriceIncrInfo(PriceRefData oPrd, int iVerifyCode, Object oContext)
        {
            PriceIncrRow b = null;

            PRI_sExchange = oPrd.Exchange;
            PRI_sSymbol = oPrd.Symbol;

            PRI_oRows = new List<PriceIncrRow>();
            PRI_oUserCtx = oContext;
            RpCode = iVerifyCode;

            if (iVerifyCode != (int)RetCode.Success)
            {
                return;
            }

            // this product doesn't have a tick size type
            if (oPrd.TickSizeTable == null)
            {
                // for them, the minimum quoting price is their tick size. use that.
                b = new PriceIncrRow(oPrd.MinQPrice, oPrd.MinQPricePrecision, 0.0, CmpOperator.None, 0.0, CmpOperator.None);
                PRI_oRows.Add(b);
                return;
            }

            // The attached table is used as is, without a completeness check.
            foreach (TickSizeRow trd in oPrd.TickSizeTable.Rows)
            {
                b = new PriceIncrRow(trd.PRO_dMinTick * oPrd.FtoqPrice, trd.PRO_iMinTickPrec + oPrd.FtoqPrecision,
                    trd.PRO_dFp * oPrd.FtoqPrice, trd.PRO_eFpo,
                    trd.PRO_dLp * oPrd.FtoqPrice, trd.PRO_eLpo);
                PRI_oRows.Add(b);
            }
        }

    }
    /// <summary>
    /// this class holds a minimum tick size and it's range of applicable prices along with 
    /// other attributes.
    /// </summary>
    public class PriceIncrRow
    {
        /// <summary>
        /// the index to the lower price in the range.
        /// </summary>
        private double PRI_dFirstPrice;

        /// <summary>
        /// the index to the upper price in the range.
        /// </summary>
        private double PRI_dLastPrice;

        /// <summary>
        /// minimum tick size.
        /// </summary>
        private double PRI_dPriceIncr;

        /// <summary>
        /// the operator that is/are applicable to 'PRI_dFirstPrice' filed in
        /// defining the range of prices where this tick size is applicable.
        /// </summary>
        private CmpOperator PRI_eFirstOp;

        /// <summary>
        /// the operator that is/are applicable to 'PRI_dLastPrice' filed in
        /// defining the range of prices where this tick size is applicable.
        /// </summary>
        private CmpOperator PRI_eLastOp;

        /// <summary>
        /// the number of precision for the tick size.
        /// </summary>
        private int PRI_iPrecision;

        public double FirstPrice
        {
            get
            {
                return PRI_dFirstPrice;
            }

            set
            {
                PRI_dFirstPrice = value;
            }
        }

        public double LastPrice
        {
            get
            {
                return PRI_dLastPrice;
            }

            set
            {
                PRI_dLastPrice = value;
            }
        }

        public double PriceIncr
        {
            get
            {
                return PRI_dPriceIncr;
            }

            set
            {
                PRI_dPriceIncr = value;
            }
        }

        public CmpOperator FirstOperator
        {
            get
            {
                return PRI_eFirstOp;
            }

            set
            {
                PRI_eFirstOp = value;
            }
        }

        public CmpOperator LastOperator
        {
            get
            {
                return PRI_eLastOp;
            }

            set
            {
                PRI_eLastOp = value;
            }
        }

        public int Precision
        {
            get
            {
                return PRI_iPrecision;
            }

            set
            {
                PRI_iPrecision = value;
            }
        }

        public void Dump(StringBuilder sb)
        {
            sb.AppendFormat("\n min price incr : {0} (prec = {1})\n", PRI_dPriceIncr, PRI_iPrecision);
            // None means an unbounded side, so the stored price is not printed.
            if (PRI_eFirstOp == CmpOperator.None)
            {
                sb.Append("    lower bound : infinity\n");
            }
            else
            {
                sb.AppendFormat("    lower bound : PRICE {0} {1}\n", Utils.convertToString(PRI_eFirstOp), PRI_dFirstPrice);
            }

            if (PRI_eLastOp == CmpOperator.None)
            {
                sb.Append("    upper bound : infinity\n");
            }
            else
            {
                sb.AppendFormat("    upper bound : PRICE {0} {1}\n", Utils.convertToString(PRI_eLastOp), PRI_dLastPrice);
            }
        }

        /// <summary>
        /// A bound with operator None is open, and its price is ignored by Dump. The single
        /// minimum-quote row uses None on both sides, covering all prices.
        /// </summary>
        public PriceIncrRow(double dIncr, int iPrec, double dFp, CmpOperator eF, double dLp, CmpOperator eL)
        {
            PRI_dFirstPrice = dFp;
            PRI_dLastPrice = dLp;
            PRI_dPriceIncr = dIncr;
            PRI_eFirstOp = eF;
            PRI_eLastOp = eL;
            PRI_iPrecision = iPrec;
        }

    }
}
