/*
 * Order report types hold the fields of one order message as typed properties that callers can
 * read and also set. OrderReport.extract reads a message in order: it checks the required string
 * fields unless the message carries field 0, then looks up or registers price reference data for
 * the order's symbol and for a different trigger symbol. It then multiplies the raw price fields
 * by a per-symbol factor and copies the remaining strings, counts and timestamps. OrderBustReport
 * and OrderCancelReport run the base extract first and then read their own fields, including the
 * report id. Dump writes every property as aligned text lines into the caller's StringBuilder,
 * base fields first and subclass fields after.
 */
using System;
using System.Text;

using com.prideren.omne;
using com.prideren.omne.om;
using System.Diagnostics;

namespace com.prideren.rapi
{
    // ////////////////////////////////////////////////////////////
    // REPORT CLASSES
    // ////////////////////////////////////////////////////////////

    /**
     * Base Order Report Class.
     */
    public class OrderReport
    {
        /// <summary>
        /// Built by extract from three separate tag fields of the message; it stays null until
        /// extract runs or a caller sets it, and Dump prints placeholders for that case.
        /// </summary>
        private AccountInfo PRI_oAccount;
        private string PRI_sExchange;
        private string PRI_sSymbol;
        private string PRI_sOrderNum;
        private string PRI_sOriginalOrderNum;
        private string PRI_sInitialSequenceNumber;
        private string PRI_sCurrentSequenceNumber;
        private string PRI_sExchOrdId;
        private string PRI_sOmnibusAccount;        
        private string PRI_sPositionDisposition;
        private string PRI_sOrderType;
        private string PRI_sOriginalOrderType;
        private string PRI_sBuySellType;
        private string PRI_sOrderDuration;
        private string PRI_sEntryType;
        private string PRI_sLinkedOrderNums;
        /// <summary>
        /// Price fields hold values already multiplied by a symbol factor when extract fills them;
        /// a raw price missing from the message leaves the value they had before.
        /// </summary>
        private double PRI_dPriceToFill;
        private double PRI_dTriggerPrice;
        private string PRI_sTriggerExchange;
        private string PRI_sTriggerSymbol;
        /// <summary>
        /// Parsed from a string field through Utils.convertToPriceOperator; it stays None until
        /// then.
        /// </summary>
        private CmpOperator PRI_eTriggerCmpOperator;
        private int PRI_iTriggerPriceId;
        private int PRI_iTotalFilled;
        private int PRI_iTotalUnfilled;
        private double PRI_dAvgFillPrice;
        private double PRI_dFillPrice;
        private int PRI_iFillSize;
        private string PRI_sReportId;
        private string PRI_sReportType;
        private string PRI_sText;
        private string PRI_sTag;
        private string PRI_sUserTag;
        private string PRI_sUserMsg;
        /// <summary>
        /// Set by extract from the engine's findOrderNumContext result for the message and exposed
        /// as Context; the report itself never reads it.
        /// </summary>
        private Object PRI_oUserCtx;
        private string PRI_sUser;
        private int PRI_iGatewayBufferBytesBehind;
        /// <summary>
        /// Each timestamp is a pair of whole-number parts; Dump prints the gateway and local pairs
        /// with a six-digit fraction and the source pair with a nine-digit fraction.
        /// </summary>
        private int PRI_iGatewaySsboe;
        private int PRI_iGatewayUsecs;
        private int PRI_iSourceSsboe;
        private int PRI_iSourceNsecs;
        private int PRI_iSsboe;
        private int PRI_iUsecs;
        /// <summary>
        /// Derived from the iType argument of extract, not from a message field.
        /// </summary>
        private CallbackType PRI_eCallbackType;

        /// <summary>
        /// Sets strings and the account to null, prices to NaN, counts and ids to 0, the operator
        /// to None and the callback type to Undefined; fields not listed here keep the language
        /// default of null or 0.
        /// </summary>
        public OrderReport()
        {
            PRI_oAccount = null;
            PRI_sExchange = null;
            PRI_sSymbol = null;
            PRI_sOrderNum = null;
            PRI_sInitialSequenceNumber = null;
            PRI_sCurrentSequenceNumber = null;
            PRI_sExchOrdId = null;
            PRI_sOmnibusAccount = null;
            PRI_sPositionDisposition = null;
            PRI_sOrderType = null;
            PRI_sOriginalOrderType = null;
            PRI_sBuySellType = null;
            PRI_sOrderDuration = null;
            PRI_sEntryType = null;
            // NaN marks a price extract has not set, so a report whose message lacked a price
            // field still shows NaN for it.
            PRI_dPriceToFill = double.NaN;
            PRI_dTriggerPrice = double.NaN;
            PRI_sTriggerExchange = null;
            PRI_sTriggerSymbol = null;
            PRI_eTriggerCmpOperator = CmpOperator.None;
            PRI_iTriggerPriceId = 0;
            PRI_iTotalFilled = 0;
            PRI_iTotalUnfilled = 0;
            PRI_dAvgFillPrice = double.NaN;
            PRI_dFillPrice = double.NaN;
            PRI_iFillSize = 0;
            PRI_sReportId = null;
            PRI_sReportType = null;
            PRI_sText = null;
            PRI_sTag = null;
            PRI_sUserMsg = null;
            PRI_oUserCtx = null;
            PRI_sUser = null;
            PRI_iSsboe = 0;
            PRI_iUsecs = 0;
            PRI_eCallbackType = CallbackType.Undefined;
        }

        public AccountInfo Account
        {
            get { return PRI_oAccount; }
            set { PRI_oAccount = value; }
        }

        public string Exchange
        {
            get { return PRI_sExchange; }
            set { PRI_sExchange = value; }
        }

        public string Symbol
        {
            get { return PRI_sSymbol; }
            set { PRI_sSymbol = value; }
        }

        public string OrderNum
        {
            get { return PRI_sOrderNum; }
            set { PRI_sOrderNum = value; }
        }


        public string OriginalOrderNum
        {
            get { return PRI_sOriginalOrderNum; }
            set { PRI_sOriginalOrderNum = value; }
        }

        public string InitialSequenceNumber
        {
            get { return PRI_sInitialSequenceNumber; }
            set { PRI_sInitialSequenceNumber = value; }
        }

        public string CurrentSequenceNumber
        {
            get { return PRI_sCurrentSequenceNumber; }
            set { PRI_sCurrentSequenceNumber = value; }
        }

        public string ExchOrdId
        {
            get { return PRI_sExchOrdId; }
            set { PRI_sExchOrdId = value; }
        }


        public string OmnibusAccount
        {
            get { return PRI_sOmnibusAccount; }
            set { PRI_sOmnibusAccount = value; }
        }

        public string PositionDisposition
        {
            get { return PRI_sPositionDisposition; }
            set { PRI_sPositionDisposition = value; }
        }


        public string OrderType
        {
            get { return PRI_sOrderType; }
            set { PRI_sOrderType = value; }
        }

        public string OriginalOrderType
        {
            get { return PRI_sOriginalOrderType; }
            set { PRI_sOriginalOrderType = value; }
        }

        public string BuySellType
        {
            get { return PRI_sBuySellType; }
            set { PRI_sBuySellType = value; }
        }

        public string OrderDuration
        {
            get { return PRI_sOrderDuration; }
            set { PRI_sOrderDuration = value; }
        }


        public string EntryType
        {
            get { return PRI_sEntryType; }
            set { PRI_sEntryType = value; }
        }


        public string LinkedOrderNums
        {
            get { return PRI_sLinkedOrderNums; }
            set { PRI_sLinkedOrderNums = value; }
        }

        /// <summary>
        /// After extract this is the raw field times the symbol factor; for example, a raw 12345
        /// with a factor of 0.25 gives 3086.25.
        /// </summary>
        public double PriceToFill
        {
            get { return PRI_dPriceToFill; }
            set { PRI_dPriceToFill = value; }
        }

        /// <summary>
        /// Multiplied by the trigger symbol's factor when the trigger symbol or exchange differs
        /// from the order's, otherwise by the order symbol's factor.
        /// </summary>
        public double TriggerPrice
        {
            get { return PRI_dTriggerPrice; }
            set { PRI_dTriggerPrice = value; }
        }


        public string TriggerExchange
        {
            get { return PRI_sTriggerExchange; }
            set { PRI_sTriggerExchange = value; }
        }

        public string TriggerSymbol
        {
            get { return PRI_sTriggerSymbol; }
            set { PRI_sTriggerSymbol = value; }
        }

        public CmpOperator TriggerCmpOperator
        {
            get { return PRI_eTriggerCmpOperator; }
            set { PRI_eTriggerCmpOperator = value; }
        }

        public int TriggerPriceId
        {
            get { return PRI_iTriggerPriceId; }
            set { PRI_iTriggerPriceId = value; }
        }

        /// <summary>
        /// Filled and unfilled totals are read from separate message fields; extract does not check
        /// them against each other or against FillSize.
        /// </summary>
        public int TotalFilled
        {
            get { return PRI_iTotalFilled; }
            set { PRI_iTotalFilled = value; }
        }

        public int TotalUnfilled
        {
            get { return PRI_iTotalUnfilled; }
            set { PRI_iTotalUnfilled = value; }
        }

        public double AvgFillPrice
        {
            get { return PRI_dAvgFillPrice; }
            set { PRI_dAvgFillPrice = value; }
        }

        public double FillPrice
        {
            get { return PRI_dFillPrice; }
            set { PRI_dFillPrice = value; }
        }

        public int FillSize
        {
            get { return PRI_iFillSize; }
            set { PRI_iFillSize = value; }
        }

        public string ReportId
        {
            get { return PRI_sReportId; }
            set { PRI_sReportId = value; }
        }

        public string ReportType
        {
            get { return PRI_sReportType; }
            set { PRI_sReportType = value; }
        }

        public string Text
        {
            get { return PRI_sText; }
            set { PRI_sText = value; }
        }

        public string Tag
        {
            get { return PRI_sTag; }
            set { PRI_sTag = value; }
        }

        public string UserMsg
        {
            get { return PRI_sUserMsg; }
            set { PRI_sUserMsg = value; }
        }

        public string UserTag
        {
            get { return PRI_sUserTag; }
            set { PRI_sUserTag = value; }
        }

        /// <summary>
        /// Typed as Object, so Dump prints it through its ToString, and a null context prints as
        /// nothing after the colon.
        /// </summary>
        public Object Context
        {
            get { return PRI_oUserCtx; }
            set { PRI_oUserCtx = value; }
        }

        public string User
        {
            get { return PRI_sUser; }
            set { PRI_sUser = value; }
        }

        public int GatewayBufferBytesBehind
        {
            get { return PRI_iGatewayBufferBytesBehind; }
            set { PRI_iGatewayBufferBytesBehind = value; }
        }

        public int GatewaySsboe
        {
            get { return PRI_iGatewaySsboe; }
            set { PRI_iGatewaySsboe = value; }
        }

        public int GatewayUsecs
        {
            get { return PRI_iGatewayUsecs; }
            set { PRI_iGatewayUsecs = value; }
        }

        public int SourceSsboe
        {
            get { return PRI_iSourceSsboe; }
            set { PRI_iSourceSsboe = value; }
        }

        public int SourceNsecs
        {
            get { return PRI_iSourceNsecs; }
            set { PRI_iSourceNsecs = value; }
        }

        public int Ssboe
        {
            get { return PRI_iSsboe; }
            set { PRI_iSsboe = value; }
        }

        public int Usecs
        {
            get { return PRI_iUsecs; }
            set { PRI_iUsecs = value; }
        }

        public CallbackType CallbackType
        {
            get { return PRI_eCallbackType; }
            set { PRI_eCallbackType = value; }
        }


        /// <summary>
        /// Appends one line per property, each label padded to a fixed column, and never clears the
        /// builder, so several reports can be dumped into one builder in turn. Null string values
        /// print as nothing after the colon.
        /// </summary>
        public virtual void Dump(StringBuilder sb)
        {
            sb.AppendFormat("             OrderReport : \n");

            // Only extract or a caller sets Account, so a report made by the constructor alone
            // takes the placeholder branch.
            if (Account != null)
            {
                sb.AppendFormat("                  FCM ID : {0}\n", Account.FcmId);
                sb.AppendFormat("                   IB ID : {0}\n", Account.IbId);
                sb.AppendFormat("              Account ID : {0}\n", Account.AccountId);
            }
            else
            {
                sb.AppendFormat("                  FCM ID : <Account is null>\n");
                sb.AppendFormat("                   IB ID : <Account is null>\n");
                sb.AppendFormat("              Account ID : <Account is null>\n");
            }

            sb.AppendFormat("                  Symbol : {0}\n", Symbol);
            sb.AppendFormat("                Exchange : {0}\n", Exchange);
            sb.AppendFormat("            Order Number : {0}\n", OrderNum);
            sb.AppendFormat("   Original Order Number : {0}\n", OriginalOrderNum);
            sb.AppendFormat("    Init Sequence Number : {0}\n", InitialSequenceNumber);
            sb.AppendFormat("     Cur Sequence Number : {0}\n", CurrentSequenceNumber);
            sb.AppendFormat("       Exchange Order ID : {0}\n", ExchOrdId);
            sb.AppendFormat("         Omnibus Account : {0}\n", OmnibusAccount);
            sb.AppendFormat("    Position Disposition : {0}\n", PositionDisposition);
            sb.AppendFormat("              Order Type : {0}\n", OrderType);
            sb.AppendFormat("     Original Order Type : {0}\n", OriginalOrderType);
            sb.AppendFormat("           Buy Sell Type : {0}\n", BuySellType);
            sb.AppendFormat("          Order Duration : {0}\n", OrderDuration);
            sb.AppendFormat("              Entry Type : {0}\n", EntryType);
            sb.AppendFormat("       Linked Order Nums : {0}\n", LinkedOrderNums);
            sb.AppendFormat("           Price To Fill : {0}\n", PriceToFill);
            sb.AppendFormat("           Trigger Price : {0}\n", TriggerPrice);
            sb.AppendFormat("          Avg Fill Price : {0}\n", AvgFillPrice);
            sb.AppendFormat("          Trigger Symbol : {0}\n", TriggerSymbol);
            sb.AppendFormat("        Trigger Exchange : {0}\n", TriggerExchange);
            sb.AppendFormat("    Trigger Cmp Operator : {0}\n", TriggerCmpOperator);
            sb.AppendFormat("        Trigger Price ID : {0}\n", TriggerPriceId);
            sb.AppendFormat("              Fill Price : {0}\n", FillPrice);
            sb.AppendFormat("               Fill Size : {0}\n", FillSize);
            sb.AppendFormat("            Total Filled : {0}\n", TotalFilled);
            sb.AppendFormat("          Total Unfilled : {0}\n", TotalUnfilled);
            sb.AppendFormat("               Report ID : {0}\n", ReportId);
            sb.AppendFormat("             Report Type : {0}\n", ReportType);
            sb.AppendFormat("                    Text : {0}\n", Text);
            sb.AppendFormat("                    User : {0}\n", User);
            sb.AppendFormat("           Callback Type : {0}\n", this.CallbackType);
            sb.AppendFormat("Gtwy Buffer Bytes Behind : {0}\n", GatewayBufferBytesBehind);
            // The fraction is zero-padded: GatewaySsboe 1700 with GatewayUsecs 42 prints
            // 1700.000042. The source line pads to nine digits, so 42 there prints as 000000042.
            sb.AppendFormat("       Gateway Timestamp : {0}.{1:000000}\n", GatewaySsboe, GatewayUsecs);
            sb.AppendFormat("        Source Timestamp : {0}.{1:000000000}\n", SourceSsboe, SourceNsecs);
            sb.AppendFormat("               Timestamp : {0}.{1:000000}\n", Ssboe, Usecs);
            sb.AppendFormat("                     Tag : {0}\n", Tag);
            sb.AppendFormat("                User Tag : {0}\n", UserTag);
            sb.AppendFormat("                User Msg : {0}\n", UserMsg);
            sb.AppendFormat("                 Context : {0}\n", Context);

        }

        /// <summary>
        /// Fills this report from message oNM; iType only selects the callback type. It throws
        /// error 17 when a required field is missing from a message without field 0. It throws
        /// error 23 while reference data for the symbol or trigger symbol is still pending. Both
        /// throws happen before the account and prices are set, but report type, exchange, symbol
        /// and, for error 23, order number and trigger names are already stored.
        /// </summary>
        internal virtual void extract(REngine oEngine, OMNM oNM, int iType)
        {
            // Reference data entries for the order symbol and for a different trigger symbol; each
            // stays null when its lookup is skipped.
            PriceRefData oSymbolPrd = null;
            PriceRefData oTrigPrd = null;
            string hash = null;
            string triggerhash = null;
            string sTagFcmId = null;
            string sTagIbId = null;
            string sTagAccountId = null;
            string sCmpOpr = null;

            // The factor carried in the message itself, used only when bUseMftoq is set. The NaN
            // defaults mark raw price fields that were absent or failed to parse.
            double dMftoq = 0.0;
            double dPQS = double.NaN;
            double dAPAP = double.NaN;
            double dAPFP = double.NaN;
            bool bConvert = false;
            bool bConvertToTr = false;
            bool bUseMftoq = false;
         
            bool bOmne = false;
            bool bIsFCB = false;
            bool bIsSTOP = false;
            bool bError = false;
            double dTR = double.NaN;

            // A message with any occurrence of field 0 takes the OMNE path, which skips the
            // required-field check below.
            if (oNM.OMgetFieldCount (0) > 0)
            {
                bOmne = true;
            }

            // These six strings feed the required-field check; exchange and symbol also form the
            // key for the reference data lookup.
            PRI_sReportType = oNM.OMgetDataString (20001, 0);
            sTagFcmId = oNM.OMgetDataString (54013, 0);
            sTagIbId = oNM.OMgetDataString (54014, 0);
            sTagAccountId = oNM.OMgetDataString (54008, 0);
            PRI_sExchange = oNM.OMgetDataString (10101, 0);
            PRI_sSymbol = oNM.OMgetDataString (10100, 0);

            // Not sure about the Exchange and Symbol.  In the OMNE case, this comes back empty.
            // So if OMNE we tolerate this all, if non-omne, we return an invalid argument.
            if (String.IsNullOrEmpty(PRI_sReportType) && (! bOmne)
                || (String.IsNullOrEmpty (sTagFcmId) && (!bOmne))
                || (String.IsNullOrEmpty (sTagIbId) && (!bOmne))
                || (String.IsNullOrEmpty (sTagAccountId) && (!bOmne))
                || (String.IsNullOrEmpty (PRI_sExchange) && (!bOmne))
                || (String.IsNullOrEmpty (PRI_sSymbol) && (!bOmne)))
            {
                // Because && binds tighter than ||, each clause pairs one field with the non-OMNE
                // test. In a non-OMNE message, any single null or empty field among the six
                // throws.
                throw OMErrors.OMcreate (17, this, "extract");
            }
            PRI_sOrderNum = oNM.OMgetDataString(10300, 0);


            // The lookup needs both exchange and symbol. In an OMNE message with either one empty,
            // oSymbolPrd stays null, and the conversion below falls back to the message factor or
            // NaN.
            if (!String.IsNullOrEmpty (PRI_sExchange) && !String.IsNullOrEmpty (PRI_sSymbol))
            {
                hash = Utils.getHash (PRI_sExchange, PRI_sSymbol);
                
                // An unknown symbol is registered through addPrd, so a later report for the same
                // exchange and symbol finds the entry under the same hash.
                if (!oEngine.TryGetPrd (hash, out oSymbolPrd))
                {
                    oSymbolPrd = oEngine.addPrd (PRI_sExchange, PRI_sSymbol);
                }
                // A NaN factor stops extraction only while the request state is RqInit or RqSent;
                // in any other state extraction goes on and the factor choice below handles the
                // NaN.
                if (double.IsNaN (oSymbolPrd.FtoqPrice))
                {
                    // if the mftoq did not come back or it is pending don't permit the order extract to happen
                    if (oSymbolPrd.PRO_eRqState == RqState.RqInit || oSymbolPrd.PRO_eRqState == RqState.RqSent)
                    {
                        throw OMErrors.OMcreate (23, this, "extract");
                    }
                }
            }

            // Field 54384 is read with the overload that also returns flags. The message factor is
            // used only if both flags are set, no error is flagged and the value is non-zero;
            // otherwise the reference data factor applies.
            Utils.extractDouble (oNM, 54384, 0, out bIsSTOP, out bIsFCB, out bError, out dMftoq);

            if (bIsSTOP && bIsFCB && !bError && dMftoq != 0.0)
            {
                bUseMftoq = true;
            }
            else
            {
                bUseMftoq = false;
            }

            // Now get the trigger  exchange and symbol
            PRI_sTriggerExchange = oNM.OMgetDataString (54452, 0);            
            PRI_sTriggerSymbol = oNM.OMgetDataString (54451, 0);

            // When the trigger names match the order's, oTrigPrd stays null and the trigger price
            // later reuses the order symbol's factor instead of a trigger factor.
            if (!String.IsNullOrEmpty (PRI_sTriggerExchange) && !String.IsNullOrEmpty (PRI_sTriggerSymbol)
                && (PRI_sTriggerSymbol != PRI_sSymbol || PRI_sTriggerExchange != PRI_sExchange))
            {
                // Capture only when trigger symbol is not the same as the symbol 
                triggerhash = Utils.getHash (PRI_sTriggerExchange, PRI_sTriggerSymbol);
                if (!oEngine.TryGetPrd (triggerhash, out oTrigPrd))
                {
                    oTrigPrd = oEngine.addPrd (PRI_sTriggerExchange, PRI_sTriggerSymbol);
                }
                // Same pending-request rule as for the order symbol, raising the same error 23.
                if (double.IsNaN (oTrigPrd.FtoqPrice))
                {
                    // if the mftoq did not come back or it is pending don't permit the order extract to happen
                    if (oTrigPrd.PRO_eRqState == RqState.RqInit || oTrigPrd.PRO_eRqState == RqState.RqSent)
                    {
                        throw OMErrors.OMcreate (23, this, "extract");
                    }
                }
            }

            
            // Now extract fields that came back
            try
            { 
                // Each raw price field has its own try block, so a failed read turns only that
                // value into NaN and leaves the other reads untouched.
                Utils.extractDouble (oNM, 10306, 0, out dPQS);
            }
            catch
            {
                dPQS = double.NaN;
            }

            try
            { 
                Utils.extractDouble (oNM, 10322, 0, out dAPAP);
            }
            catch
            {
                dAPAP = double.NaN;
            }
            
            try
            { 
                Utils.extractDouble (oNM, 49247, 0, out dTR);
            }
            catch
            {
                dTR = double.NaN;
            }

            try
            { 
                Utils.extractDouble (oNM, 10307, 0, out dAPFP);
            }
            catch
            {
                dAPFP = double.NaN;
            }

            // Check for data field, if no data exists don't bother
            if (!double.IsNaN (dAPAP) || !double.IsNaN (dPQS) || !double.IsNaN (dAPFP))
            {
                // Any raw order, average or fill price present means the order symbol's factor
                // must be chosen.
                bConvert = true;
            }             
                     
            // A raw trigger price decides which factor is needed. A different trigger symbol needs
            // the trigger factor through bConvertToTr, and a matching or missing trigger symbol
            // needs the order symbol's factor.
            if (!double.IsNaN (dTR))
            {
                if (!String.IsNullOrEmpty (PRI_sTriggerExchange) && !String.IsNullOrEmpty (PRI_sTriggerSymbol))
                {
                    if (PRI_sSymbol != PRI_sTriggerSymbol || PRI_sExchange != PRI_sTriggerExchange)
                    {
                        bConvertToTr = true;
                    }
                    else
                    {
                        bConvert = true;
                    }
                }
                else
                {
                    bConvert = true;
                }
                    
            }

            // Stays 0.0 when bConvert is false, and is then never multiplied in. In that case all
            // three raw prices are NaN, and any trigger price comes from a different trigger
            // symbol and uses the trigger factor.
            double dSymbolMftoq = 0.0;
            if (bConvert)
            {
                // In all three branches a usable message factor wins. Otherwise the reference
                // entry's FtoqPrice is used if it is a number, and NaN is logged and used when
                // there is no entry or its factor is NaN.
                if (oSymbolPrd == null)
                {
                    if (bUseMftoq)
                    {
                        dSymbolMftoq = dMftoq;
                    }
                    else
                    {
                        oEngine.log ("OrderReport::extract(" + this.PRI_sOrderNum + ") : " + this.PRI_sSymbol + "." + this.PRI_sExchange + " has no mftoq/prd, using NaN",
                                    System.Diagnostics.TraceEventType.Information);

                        dSymbolMftoq = double.NaN;
                    }
                }
                else if (!double.IsNaN (oSymbolPrd.FtoqPrice))
                {
                    if (bUseMftoq)
                    {
                        dSymbolMftoq = dMftoq;
                    }
                    else
                    {
                        dSymbolMftoq = oSymbolPrd.FtoqPrice;
                    }
                }
                else 
                {
                    if (bUseMftoq)
                    {
                        dSymbolMftoq = dMftoq;
                    }
                    else
                    {
                        oEngine.log ("OrderReport::extract(" + this.PRI_sOrderNum + ") : " + this.PRI_sSymbol + "." + this.PRI_sExchange + " has no mftoq/prd, using NaN",
                                    System.Diagnostics.TraceEventType.Information);
                        dSymbolMftoq = double.NaN;
                    }
                }
            }            

            double dTrMftoq = 0.0;

            // The message factor is never applied to a different trigger symbol. Only the trigger
            // entry's FtoqPrice is used, or NaN with an information log line.
            if (bConvertToTr)
            {
                if (oTrigPrd == null)
                {
                    oEngine.log ("OrderReport::extract(" + this.PRI_sOrderNum + ") : " + this.PRI_sTriggerSymbol + "." + this.PRI_sTriggerExchange + " has no trigger prd (null), using NaN",
                                    System.Diagnostics.TraceEventType.Information);
                    dTrMftoq = double.NaN;
                }
                else if (double.IsNaN (oTrigPrd.FtoqPrice))
                {
                    oEngine.log ("OrderReport::extract(" + this.PRI_sOrderNum + ") : " + this.PRI_sTriggerSymbol + "." + this.PRI_sTriggerExchange + " has no trigger prd (ftoq), using NaN",
                                    System.Diagnostics.TraceEventType.Information);
                    dTrMftoq = double.NaN;
                }
                else
                {
                    dTrMftoq = oTrigPrd.FtoqPrice;
                }
            }

            // Now set the prices

            if (!double.IsNaN (dPQS))
            {
                // Each raw value is multiplied by the chosen factor: dPQS 12345 with a factor of
                // 0.25 sets PriceToFill to 3086.25. A NaN factor gives NaN, and a raw field that
                // is absent leaves the property unchanged.
                this.PRI_dPriceToFill = dPQS * dSymbolMftoq;
            }

            if (!double.IsNaN (dAPAP))
            {
                this.PRI_dAvgFillPrice = dAPAP * dSymbolMftoq;
            }

            if (!double.IsNaN (dAPFP))
            {
                this.PRI_dFillPrice = dAPFP * dSymbolMftoq;
            }

            // Repeats the test that set bConvertToTr, so the trigger price is multiplied by the
            // factor that was actually fetched for it.
            if (!double.IsNaN (dTR))
            {
                if (!String.IsNullOrEmpty (PRI_sTriggerExchange) && !String.IsNullOrEmpty (PRI_sTriggerSymbol))
                {
                    if (PRI_sSymbol != PRI_sTriggerSymbol || PRI_sExchange != PRI_sTriggerExchange)
                    {
                        this.PRI_dTriggerPrice = dTR * dTrMftoq;
                    }
                    else
                    {
                        this.PRI_dTriggerPrice = dTR * dSymbolMftoq;
                    }
                }
                else
                {
                    this.PRI_dTriggerPrice = dTR * dSymbolMftoq;
                }

            }

            // The account is built only after the price work, from the three tags read at the
            // start, even when those tags are empty in an OMNE message.
            this.PRI_oAccount = new AccountInfo (sTagFcmId, sTagIbId, sTagAccountId);

            this.PRI_sBuySellType = oNM.OMgetDataString (12003, 0);
            this.PRI_sCurrentSequenceNumber = oNM.OMgetDataString (12002, 0);
            this.PRI_sEntryType = oNM.OMgetDataString(54710, 0);
            this.PRI_sExchOrdId = oNM.OMgetDataString(49238, 0);
            this.PRI_sInitialSequenceNumber = oNM.OMgetDataString(49264, 0);
            this.PRI_sLinkedOrderNums = oNM.OMgetDataString (10358, 0);
            this.PRI_sOmnibusAccount = oNM.OMgetDataString (57002, 0);
            this.PRI_sOrderDuration = oNM.OMgetDataString(12005, 0);
            this.PRI_sOrderType = oNM.OMgetDataString (12008, 0);
            this.PRI_sOriginalOrderNum = oNM.OMgetDataString(54497, 0);
            this.PRI_sOriginalOrderType = oNM.OMgetDataString (54770, 0);
            this.PRI_sPositionDisposition = oNM.OMgetDataString (10333, 0);
            this.PRI_sTag = oNM.OMgetDataString(54120, 0);
            // Field 20028 wins whenever it occurs at all, even with an empty value; only when it
            // is absent is field 20008 read.
            Int32 fieldCount = oNM.OMgetFieldCount(20028);
            if (fieldCount > 0)
            {
                this.PRI_sText = oNM.OMgetDataString(20028, 0);
            }
            else
            {
                this.PRI_sText = oNM.OMgetDataString(20008, 0);
            }            
            this.PRI_sUser = oNM.OMgetDataString(31003, 0);
            // Falls back to field 54247 when field 31003 gives a null or empty user.
            if (String.IsNullOrEmpty(this.PRI_sUser))
            {
                this.PRI_sUser = oNM.OMgetDataString(54247, 0);
            }
            this.PRI_sUserMsg = oNM.OMgetDataString (54347, 0);
            this.PRI_sUserTag = oNM.OMgetDataString(54119, 0);                       
            // Counts, sizes and timestamps are written straight into the backing fields through
            // out parameters, bypassing the property setters.
            Utils.extractInt32 (oNM, 54111, 0, 0, out this.PRI_iTotalFilled);
            Utils.extractInt32 (oNM, 54112, 0, 0, out this.PRI_iTotalUnfilled);
            Utils.extractInt32 (oNM, 10308, 0, 0, out this.PRI_iFillSize);

            sCmpOpr = oNM.OMgetDataString (54453, 0);
            // The comparison operator arrives as a string and is mapped to a CmpOperator value by
            // Utils.convertToPriceOperator.
            this.PRI_eTriggerCmpOperator = Utils.convertToPriceOperator (sCmpOpr);
            Utils.extractInt32 (oNM, 54454, 0, 0, out this.PRI_iTriggerPriceId);

            Utils.extractInt32 (oNM, 54640, 0, 0, out this.PRI_iGatewayBufferBytesBehind);
            Utils.extractInt32 (oNM, 54638, 0, 0, out this.PRI_iGatewaySsboe);            
            Utils.extractInt32 (oNM, 54639, 0, 0, out this.PRI_iGatewayUsecs);
            Utils.extractInt32 (oNM, 50400, 0, 0, out this.PRI_iSourceSsboe);
            Utils.extractInt32 (oNM, 50404, 0, 0, out this.PRI_iSourceNsecs);
            Utils.extractInt32 (oNM, 50100, 0, 0, out this.PRI_iSsboe);            
            Utils.extractInt32 (oNM, 50101, 0, 0, out this.PRI_iUsecs);
            
            // Whatever the engine's findOrderNumContext returns for this message becomes Context,
            // replacing any context set earlier.
            this.PRI_oUserCtx = oEngine.findOrderNumContext (oNM, 0);

            // Take care of type...
            if (iType == 1)
            {
                // Only 1, 2 and 10000 map to a callback type; any other iType, including 0, gives
                // Undefined.
                this.PRI_eCallbackType = CallbackType.Image;
            }
            else  if (iType == 2)
            {
                this.PRI_eCallbackType = CallbackType.Update;
            }
            else  if (iType == 10000)
            {
                this.PRI_eCallbackType = CallbackType.History;
            }
            else
            {
                this.PRI_eCallbackType = CallbackType.Undefined;
            }            
            
        }       


    }

    /**
     * Order Bust report class.
     */
    public class OrderBustReport : OrderReport
    {
        /// <summary>
        /// Bust-only string fields stay null until extract or a setter assigns them.
        /// </summary>
        private string PRI_sFillType;
        private string PRI_sSettlementDate;
        private string PRI_sSettlementCurrency;
        private string PRI_sTradeDate;

        public OrderBustReport()
        {
            PRI_sFillType = null;
            PRI_sSettlementDate = null;
            PRI_sSettlementCurrency = null;
            PRI_sTradeDate = null;
        }

        public string FillType
        {
            get { return PRI_sFillType; }
            set { PRI_sFillType = value; }
        }

        public string SettlementDate
        {
            get { return PRI_sSettlementDate; }
            set { PRI_sSettlementDate = value; }
        }

        public string SettlementCurrency
        {
            get { return PRI_sSettlementCurrency; }
            set { PRI_sSettlementCurrency = value; }
        }

        public string TradeDate
        {
            get { return PRI_sTradeDate; }
            set { PRI_sTradeDate = value; }
        }

        /// <summary>
        /// Writes the whole base report first, then this class's header and its four lines, all
        /// into the same builder.
        /// </summary>
        public override void Dump(StringBuilder sb)
        {
            base.Dump(sb);
            sb.AppendFormat("      OrderBustReport : \n");
            sb.AppendFormat("            Fill Type : {0}\n", FillType);
            sb.AppendFormat("      Settlement Date : {0}\n", SettlementDate);
            sb.AppendFormat("  Settlement Currency : {0}\n", SettlementCurrency);
            sb.AppendFormat("           Trade Date : {0}\n", TradeDate);
        }

        /// <summary>
        /// Runs the base extract first, so its error 17 or 23 propagates before any bust field is
        /// read. It then sets ReportId, which the base extract leaves untouched, from field 10311.
        /// </summary>
        internal override void extract(REngine oEngine, OMNM oNM, int iType)
        {
            base.extract(oEngine, oNM, iType);

            ReportId = oNM.OMgetDataString(10311, 0);
            PRI_sFillType = oNM.OMgetDataString(54054, 0);
            PRI_sSettlementDate = oNM.OMgetDataString(54132, 0);
            PRI_sSettlementCurrency = oNM.OMgetDataString(54143, 0);
            PRI_sTradeDate = oNM.OMgetDataString(16, 0);
        }

    }

    /**
     * Order Cancel report class.
     */
    public class OrderCancelReport : OrderReport
    {
        /// <summary>
        /// Starts at 0 through its initializer; extract overwrites it from field 10318.
        /// </summary>
        private int PRI_iCancelledSize =0;

        public OrderCancelReport()
        {
        }

        public int CancelledSize
        {
            get { return PRI_iCancelledSize; }
            set { PRI_iCancelledSize = value; }
        }

        /// <summary>
        /// Base lines come first, then the cancel header and cancelled size, matching the bust
        /// report's layout.
        /// </summary>
        public override void Dump(StringBuilder sb)
        {
            base.Dump(sb);
            sb.AppendFormat("    OrderCancelReport : \n");
            sb.AppendFormat("       Cancelled Size : {0}\n", PRI_iCancelledSize);
        }

        /// <summary>
        /// Same order as the bust report: the base extract runs first, then ReportId is read from
        /// field 10321 and the cancelled size is read as an integer.
        /// </summary>
        internal override void extract(REngine oEngine, OMNM oNM, int iType)
        {
            base.extract(oEngine, oNM, iType);

            ReportId = oNM.OMgetDataString(10321, 0);
            Utils.extractInt32 (oNM, 10318, 0, 0, out this.PRI_iCancelledSize);
        }
    }
}
