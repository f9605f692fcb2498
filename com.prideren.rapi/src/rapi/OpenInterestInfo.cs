/*
 * Holds one open-interest value for a product, filled from a message by the internal constructor
 * and handed to the user's callback. extract reads exchange, symbol, the quantity from field 64
 * and a seconds-plus-microseconds timestamp. isMatch decides whether a message carries field 64 at
 * all, and Dump writes every property as text.
 */
using System;
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
	/**
 * This class is used to hold the current open interest of a product.
 * The notification is delivered to the user via OpenInterestCallback.
 * @see OpenInterestCallback
 */
	public class OpenInterestInfo
	{
        // **********************************************************************
        // private data member(s)

        private string PRI_sExchange;
        private string PRI_sSymbol;
        private int PRI_iQuantity;
        /// <summary>
        /// True only when field 64 held a value that parsed. An empty value leaves Quantity at 0
        /// with this false, so a Quantity of 0 alone cannot tell a real zero from a missing value.
        /// </summary>
        private bool PRI_bQuantity;
        private CallbackType PRI_eCallbackType;
        private int PRI_iSsboe;
        private int PRI_iUsecs;
        private Object PRI_oUserCtx;


        // **********************************************************************
        // public property(s)

        /**
         * the callback type which is either CallbackType.Recap for recap or
         * CallbackType.Update for update.
         */
        public CallbackType CallbackType
        {
            get
            {
                return this.PRI_eCallbackType;
            }
            set
            {
                this.PRI_eCallbackType = value;
            }
        }

        /**
         * the exchange the product belongs to.
         * 
         */
        public string Exchange
        {
            get
            {
                return this.PRI_sExchange;
            }
            set
            {
                this.PRI_sExchange = value;
            }
        }

        /**
         * the flag indicating whether the open interest is valid.
         * 
         */
        public bool QuantityFlag
        {
            get
            {
                return this.PRI_bQuantity;
            }
            set
            {
                this.PRI_bQuantity = value;
            }
        }

        /**
         * the current open interest.
         */
        public int Quantity
        {
            get
            {
                return this.PRI_iQuantity;
            }
            set
            {
                this.PRI_iQuantity = value;
            }
        }

        /**
         * the symbol of the product
         */
        public string Symbol
        {
            get
            {
                return this.PRI_sSymbol;
            }
            set
            {
                this.PRI_sSymbol = value;
            }
        }
        /**
         * the epoch time in seconds; optional
         */
        public int Ssboe
        {
            get
            {
                return this.PRI_iSsboe;
            }
            set
            {
                this.PRI_iSsboe = value;
            }
        }
        /**
         * the microseconds reported; optional
         */
        public int Usecs
        {
            get
            {
                return this.PRI_iUsecs;
            }
            set
            {
                this.PRI_iUsecs = value;
            }
        }

        /**
         * user provided context information.
         * 
         */
        public Object Context
        {
            get
            {
                return this.PRI_oUserCtx;
            }
            set
            {
                this.PRI_oUserCtx = value;
            }
        }


        // **********************************************************************
        // public method(s)

        /**
         * Constructor.
         */
        public OpenInterestInfo()
        {
        }


        /// <summary>
        /// Appends to sb and never clears it. The timestamp pads microseconds to six digits, so
        /// Ssboe 100 with Usecs 42 prints as 100.000042.
        /// </summary>
        public void Dump(StringBuilder sb)
        {
            sb.AppendFormat(" OpenInterestInfo : \n");
            sb.AppendFormat("           symbol : {0}\n", this.Symbol);
            sb.AppendFormat("         exchange : {0}\n", this.Exchange);
            sb.AppendFormat("         quantity : {0}({1})\n", this.Quantity, this.QuantityFlag);
            sb.AppendFormat("    callback type : {0}\n", this.CallbackType);
            sb.AppendFormat("          context : {0}\n", this.Context);
            sb.AppendFormat("        timestamp : {0}.{1:000000}\n", this.Ssboe, this.Usecs);
        }


        // **********************************************************************
        // internal method(s)

        internal OpenInterestInfo(OMNM oNM, PriceRefData oPrd)
        {
            extract(oNM, oPrd);
        }


        internal void extract(OMNM oNM, PriceRefData oPrd)
        {
            // A null message throws the OM error built with code 6 before any field is touched.
            if (oNM == null)
            {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            this.PRI_sExchange = oNM.OMgetDataString(10101, 0);
            this.PRI_sSymbol = oNM.OMgetDataString(10100, 0);
            string sVal = oNM.OMgetDataString(64, 0);

            // An absent or empty value is not an error; it clears the quantity and its flag.
            if (String.IsNullOrEmpty(sVal))
            {
                this.PRI_bQuantity = false;
                this.PRI_iQuantity = 0;
            }
            else
            {
                // A value that does not parse as an integer throws. Exchange and symbol are
                // already overwritten by then, so the object is left partly updated.
                if (!Utils.TryParseInt32(sVal, out this.PRI_iQuantity))
                {
                    throw OMErrors.OMcreate(6, null, "Utils.extractInt32");
                }
                this.PRI_bQuantity = true;
            }
            Utils.extractInt32(oNM, 50100, 0, 0, out this.PRI_iSsboe);
            Utils.extractInt32(oNM, 50101, 0, 0, out this.PRI_iUsecs);
        }


        internal static bool isMatch(OMNM oNM)
        {
            // Matches on the presence of field 64 only. A message whose field is present but empty
            // still matches, and extract then yields QuantityFlag false.
            int iSz = oNM.OMgetFieldCount(64);
            if (iSz <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
