/*
 * Carries a close price for one exchange and symbol. isMatch tests whether a message carries the
 * close price field at all. extract fills exchange, symbol, price and timestamp from such a
 * message, scaling the raw price by the instrument's FtoqPrice taken from PriceRefData. The public
 * constructor and setters let callers build or adjust a record by hand; extract never sets
 * CallbackType or Context.
 */
using System;
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
    public class ClosePriceInfo
    {
        private String PRI_sExchange;
        private String PRI_sSymbol;
        private double PRI_dPrice;
        private CallbackType PRI_eCallbackType;
        private int PRI_iSsboe;
        private int PRI_iUsecs;
        private object PRI_oUserCtx;

        public CallbackType CallbackType {
            get{ return PRI_eCallbackType; }
            set{ PRI_eCallbackType = value; }
        }
        public String Exchange
        {
            get{ return PRI_sExchange; }
            set{ PRI_sExchange = value; }
        }
        public String Symbol
        {
            get{ return PRI_sSymbol; }
            set{ PRI_sSymbol = value; }
        }
        public double Price
        {
            get{ return PRI_dPrice; }
            set{ PRI_dPrice = value; }
        }
        public int Ssboe
        {
            get{ return PRI_iSsboe; }
            set{ PRI_iSsboe = value; }
        }
        public int Usecs
        {
            get{ return PRI_iUsecs; }
            set{ PRI_iUsecs = value; }
        }
        public object Context
        {
            get{ return PRI_oUserCtx; }
            set{ PRI_oUserCtx = value; }
        }

        public ClosePriceInfo()
        {
        }

        /// <summary>
        /// Appends a multi-line text block. The timestamp prints as seconds, a dot, then
        /// microseconds padded to six digits, so Ssboe 1000 with Usecs 42 prints as 1000.000042.
        /// </summary>
        public void Dump(StringBuilder sb)
        {
            sb.AppendFormat (" ClosePriceInfo : \n");
            sb.AppendFormat ("         symbol : {0}\n", PRI_sSymbol);
            sb.AppendFormat ("       exchange : {0}\n", PRI_sExchange);
            sb.AppendFormat ("          price : {0}\n", PRI_dPrice);
            sb.AppendFormat ("  callback type : {0}\n", PRI_eCallbackType);
            sb.AppendFormat ("        context : {0}\n", PRI_oUserCtx);
            sb.AppendFormat ("      timestamp : {0}.{1:000000}\n",PRI_iSsboe, PRI_iUsecs);
        }

        /// <summary>
        /// Any failure in extract propagates out of the constructor, so no instance is returned for
        /// bad input.
        /// </summary>
        internal ClosePriceInfo(OMNM oNM,
                                PriceRefData oPrd)
        {
            extract(oNM,oPrd);
        }
        
        /// <summary>
        /// Both arguments must be non-null and FtoqPrice must not be NaN, or an OMErrors exception
        /// is thrown with ERROR_BAD_ARGUMENT or ERROR_EMPTY_DOUBLE_VAL; these checks run before any
        /// field is written, so a failed call leaves an existing record unchanged.
        /// </summary>
        internal void extract(OMNM oNM,
                              PriceRefData oPrd)
        {
            if ((oNM == null) ||
                (oPrd == null))
            {
                throw OMErrors.OMcreate(BaseConstants.
                                        ERROR_BAD_ARGUMENT,
                                        this,
                                        "extract");
            }
            
            if (Double.IsNaN(oPrd.FtoqPrice))
            {
                throw OMErrors.OMcreate(BaseConstants.
                                        ERROR_EMPTY_DOUBLE_VAL,
                                        this,
                                        "extract");
            }
            
            PRI_sExchange = oNM.OMgetDataString(BaseConstants.
                                                PARM_EXCHANGE,
                                                0);
            
            PRI_sSymbol = oNM.OMgetDataString(BaseConstants.
                                              PARM_SYMBOL,
                                              0);
            
            
            
            /// PRI_dPrice in FTIQ values
            double dPrice;
               
            /// check for the NaN value (indicating no close
            /// price data available). Message can arrive with the field
            /// BaseConstants.SLC_CLOSE_PRICE present and containing NaN.
            /// RAPI also allows for the message to arrive without the field
            /// BaseConstants.SLC_CLOSE_PRICE present.
            Utils.extractDouble(oNM,
                                BaseConstants.
                                SLC_CLOSE_PRICE,
                                0,
                                out dPrice);
            
            // For example, a raw value of 12345 with FtoqPrice 0.01 gives Price 123.45. A NaN raw
            // value means no close price, and Price is left NaN so callers can test it with
            // Double.IsNaN.
            if (!Double.IsNaN(dPrice))
            {
                PRI_dPrice = dPrice * oPrd.FtoqPrice;
            }
            else
            {
                PRI_dPrice = Double.NaN;
            }
            
            Utils.extractInt32(oNM,
                               BaseConstants.
                               PARM_SSBODATEUTC,
                               0,
                               0,
                               out PRI_iSsboe);
            
            Utils.extractInt32(oNM,
                               BaseConstants.
                               PARM_USECS,
                               0,
                               0,
                               out PRI_iUsecs);
            
        }

        /// <summary>
        /// Returns true when at least one close price field is present, even if its value is NaN;
        /// extract then sets Price to NaN rather than failing.
        /// </summary>
        internal static bool isMatch(OMNM oNM)
        {
            int iFields = oNM.OMgetFieldCount(BaseConstants.SLC_CLOSE_PRICE);
            
            if (iFields <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
