/*
 * Holds one order line's state as settable properties, fills them either from an OMNM message or
 * from an OrderFailureReport, and renders them as text. The message-based extract reads the
 * account first and returns without touching anything if any account part is missing. It then
 * looks up price reference data through the REngine for the base instrument and, when it differs,
 * the trigger instrument, and scales the raw prices by an FtoqPrice or an edit-line value.
 * Strings, counters and timestamps are copied field by field, and the iType code becomes a
 * CallbackType. The failure-based extract copies identity and price data from the report and
 * zeroes the fill and pending quantities, while Dump writes a fixed-layout listing and needs
 * Account to be set first.
 */
using System;
using System.Linq;
using System.Text;

using com.prideren.omne.om;

namespace com.prideren.rapi
{
    /// <summary>
    /// Plain data holder with no validation in its setters; the two extract methods are the only
    /// places that derive values rather than store them as given.
    /// </summary>
    public class LineInfo
    {
        /// <summary>
        /// Each backing field maps one to one onto a public property below; extract writes several
        /// of the int fields directly through out parameters instead of going through the setters.
        /// </summary>
        int PRI_iCancelled;
        int PRI_iCancelAfter;
        int PRI_iCancelPendingSize;
        int PRI_iCancelSsboe;
        int PRI_iCancelUsecs;
        int PRI_iFilled;
        int PRI_iGatewayBufferBytesBehind;
        int PRI_iGatewaySsboe;
        int PRI_iGatewayUsecs;
        int PRI_iMaxShowQty;
        int PRI_iMinQty;
        int PRI_iModifyPendingSize;
        int PRI_iQuantityToFill;
        int PRI_iReleasePendingSize;
        int PRI_iReleaseSsboe;
        int PRI_iReleaseUsecs;
        int PRI_iRpCode;
        int PRI_iSsboe;
        int PRI_iToMarketAtSsboe;
        int PRI_iToMarketAtUsecs;
        /// <summary>
        /// Read together with the next field: the bool says whether the seconds value is
        /// meaningful, and extract always sets both at once.
        /// </summary>
        bool PRI_bToMarketAfterPartialFillInSeconds;
        int PRI_iToMarketAfterPartialFillInSeconds;
        CmpOperator PRI_eTriggerCmpOperator;
        int PRI_iTrailByPriceId;
        int PRI_iTrailByTicks;
        int PRI_iTriggerPriceId;
        int PRI_iUnfilled;
        int PRI_iUsecs;
        AccountInfo PRI_oAccount;
        string PRI_sOrderNum;
        string PRI_sOriginalOrderNum;
        string PRI_sInitialSequenceNumber;
        string PRI_sCurrentSequenceNumber;
        string PRI_sOmnibusAccount;
        string PRI_sBracketType;
        string PRI_sBuySellType;
        string PRI_sCompletionReason;
        string PRI_sEntryType;
        string PRI_sExchange;
        string PRI_sExchOrdId;
        string PRI_sLinkedOrderNums;
        string PRI_sOrderDuration;
        string PRI_sOrderOperationType;
        string PRI_sOrderType;
        string PRI_sOriginalOrderType;
        string PRI_sReleaseCommand;
        string PRI_sRemarks;
        string PRI_sRoutingInstructions;
        string PRI_sStatus;
        string PRI_sSymbol;
        string PRI_sTag;
        string PRI_sText;
        string PRI_sToMarketOnReject;
        string PRI_sToMarketWhenLimitPriceTouched;
        string PRI_sTradeRoute;
        string PRI_sTradingAlgorithm;
        string PRI_sTriggerExchange;
        string PRI_sTriggerSymbol;
        string PRI_sUser;
        string PRI_sUserMsg;
        string PRI_sUserTag;
        /// <summary>
        /// Price fields start as NaN in the constructor, and extract overwrites each one only when
        /// its raw message value is present, so NaN means no price was supplied.
        /// </summary>
        double PRI_dAvgFillPrice;
        double PRI_dPriceToFill;
        double PRI_dTriggerPrice;
        /// <summary>
        /// Opaque per-order object obtained from the engine in extract; this class only stores it
        /// and prints it in Dump.
        /// </summary>
        Object PRI_oUserCtx;
        /// <summary>
        /// Set from the iType argument of the message-based extract or copied from a failure
        /// report.
        /// </summary>
        CallbackType PRI_eCallbackType;

        public int Cancelled { get { return (this.PRI_iCancelled); } set { PRI_iCancelled = value; } }
        public int CancelAfter { get { return (this.PRI_iCancelAfter); } set { PRI_iCancelAfter = value; } }
        public int CancelSsboe { get { return (this.PRI_iCancelSsboe); } set { PRI_iCancelSsboe = value; } }
        public int CancelUsecs { get { return (this.PRI_iCancelUsecs); } set { PRI_iCancelUsecs = value; } }
        public int CancelPendingSize { get { return (this.PRI_iCancelPendingSize); } set { PRI_iCancelPendingSize = value; } }
        public int Filled { get { return (this.PRI_iFilled); } set { PRI_iFilled = value; } }
        public int GatewayBufferBytesBehind { get { return (this.PRI_iGatewayBufferBytesBehind); } set { PRI_iGatewayBufferBytesBehind = value; } }
        public int GatewaySsboe { get { return (this.PRI_iGatewaySsboe); } set { PRI_iGatewaySsboe = value; } }
        public int GatewayUsecs { get { return (this.PRI_iGatewayUsecs); } set { PRI_iGatewayUsecs = value; } }
        public int MaxShowQty { get { return (this.PRI_iMaxShowQty); } set { PRI_iMaxShowQty = value; } }
        public int MinQty { get { return (this.PRI_iMinQty); } set { PRI_iMinQty = value; } }
        public int ModifyPendingSize { get { return (this.PRI_iModifyPendingSize); } set { PRI_iModifyPendingSize = value; } }
        public int QuantityToFill { get { return (this.PRI_iQuantityToFill); } set { PRI_iQuantityToFill = value; } }
        public int ReleasePendingSize { get { return (this.PRI_iReleasePendingSize); } set { PRI_iReleasePendingSize = value; } }
        public int ReleaseSsboe { get { return (this.PRI_iReleaseSsboe); } set { PRI_iReleaseSsboe = value; } }
        public int ReleaseUsecs { get { return (this.PRI_iReleaseUsecs); } set { PRI_iReleaseUsecs = value; } }
        public int RpCode { get { return (this.PRI_iRpCode); } set { PRI_iRpCode = value; } }
        public int Ssboe { get { return (this.PRI_iSsboe); } set { PRI_iSsboe = value; } }
        public int ToMarketAtSsboe { get { return (this.PRI_iToMarketAtSsboe); } set { PRI_iToMarketAtSsboe = value; } }
        public int ToMarketAtUsecs { get { return (this.PRI_iToMarketAtUsecs); } set { PRI_iToMarketAtUsecs = value; } }
        /// <summary>
        /// When false, Dump prints n/a instead of the seconds value, whatever that value holds.
        /// </summary>
        public bool ToMarketAfterPartialFillInSecondsFlag { get { return (this.PRI_bToMarketAfterPartialFillInSeconds); } set { PRI_bToMarketAfterPartialFillInSeconds = value; } }
        public int ToMarketAfterPartialFillInSeconds { get { return (this.PRI_iToMarketAfterPartialFillInSeconds); } set { PRI_iToMarketAfterPartialFillInSeconds = value; } }
        public int TrailByTicks { get { return (this.PRI_iTrailByTicks); } set { PRI_iTrailByTicks = value; } }
        public int TrailByPriceId { get { return (this.PRI_iTrailByPriceId); } set { PRI_iTrailByPriceId = value; } }
        /// <summary>
        /// Parsed from a message string in extract; CmpOperator.None is the constructor default.
        /// </summary>
        public CmpOperator TriggerCmpOperator { get { return (this.PRI_eTriggerCmpOperator); } set { PRI_eTriggerCmpOperator = value; } }
        public int TriggerPriceId { get { return (this.PRI_iTriggerPriceId); } set { PRI_iTriggerPriceId = value; } }
        public int Unfilled { get { return (this.PRI_iUnfilled); } set { PRI_iUnfilled = value; } }
        public int Usecs { get { return (this.PRI_iUsecs); } set { PRI_iUsecs = value; } }

        public AccountInfo Account { get { return (this.PRI_oAccount); } set { PRI_oAccount = value; } }
        public string OrderNum { get { return (this.PRI_sOrderNum); } set { PRI_sOrderNum = value; } }
        public string OriginalOrderNum { get { return (this.PRI_sOriginalOrderNum); } set { PRI_sOriginalOrderNum = value; } }
        public string InitialSequenceNumber { get { return (this.PRI_sInitialSequenceNumber); } set { PRI_sInitialSequenceNumber = value; } }
        public string CurrentSequenceNumber { get { return (this.PRI_sCurrentSequenceNumber); } set { PRI_sCurrentSequenceNumber = value; } }
        public string OmnibusAccount { get { return (this.PRI_sOmnibusAccount); } set { PRI_sOmnibusAccount = value; } }
        public string BracketType { get { return (this.PRI_sBracketType); } set { PRI_sBracketType = value; } }
        public string BuySellType { get { return (this.PRI_sBuySellType); } set { PRI_sBuySellType = value; } }
        public string CompletionReason { get { return (this.PRI_sCompletionReason); } set { PRI_sCompletionReason = value; } }
        public string EntryType { get { return (this.PRI_sEntryType); } set { PRI_sEntryType = value; } }
        public string Exchange { get { return (this.PRI_sExchange); } set { PRI_sExchange = value; } }
        public string ExchOrdId { get { return (this.PRI_sExchOrdId); } set { PRI_sExchOrdId = value; } }
        public string LinkedOrderNums { get { return (this.PRI_sLinkedOrderNums); } set { PRI_sLinkedOrderNums = value; } }
        public string OrderDuration { get { return (this.PRI_sOrderDuration); } set { PRI_sOrderDuration = value; } }
        public string OrderOperationType { get { return (this.PRI_sOrderOperationType); } set { PRI_sOrderOperationType = value; } }
        public string OrderType { get { return (this.PRI_sOrderType); } set { PRI_sOrderType = value; } }
        public string OriginalOrderType { get { return (this.PRI_sOriginalOrderType); } set { PRI_sOriginalOrderType = value; } }
        public string ReleaseCommand { get { return (this.PRI_sReleaseCommand); } set { PRI_sReleaseCommand = value; } }
        public string Remarks { get { return (this.PRI_sRemarks); } set { PRI_sRemarks = value; } }
        public string RoutingInstructions { get { return (this.PRI_sRoutingInstructions); } set { PRI_sRoutingInstructions = value; } }
        public string Status { get { return (this.PRI_sStatus); } set { PRI_sStatus = value; } }
        public string Symbol { get { return (this.PRI_sSymbol); } set { PRI_sSymbol = value; } }
        public string Tag { get { return (this.PRI_sTag); } set { PRI_sTag = value; } }
        public string Text { get { return (this.PRI_sText); } set { PRI_sText = value; } }
        public string ToMarketOnReject { get { return (this.PRI_sToMarketOnReject); } set { PRI_sToMarketOnReject = value; } }
        public string ToMarketWhenLimitPriceTouched { get { return (this.PRI_sToMarketWhenLimitPriceTouched); } set { PRI_sToMarketWhenLimitPriceTouched = value; } }
        public string TradeRoute { get { return (this.PRI_sTradeRoute); } set { PRI_sTradeRoute = value; } }
        public string TradingAlgorithm { get { return (this.PRI_sTradingAlgorithm); } set { PRI_sTradingAlgorithm = value; } }
        public string TriggerExchange { get { return (this.PRI_sTriggerExchange); } set { PRI_sTriggerExchange = value; } }
        public string TriggerSymbol { get { return (this.PRI_sTriggerSymbol); } set { PRI_sTriggerSymbol = value; } }
        public string User { get { return (this.PRI_sUser); } set { PRI_sUser = value; } }
        public string UserMsg { get { return (this.PRI_sUserMsg); } set { PRI_sUserMsg = value; } }
        public string UserTag { get { return (this.PRI_sUserTag); } set { PRI_sUserTag = value; } }

        public double AvgFillPrice { get { return (this.PRI_dAvgFillPrice); } set { PRI_dAvgFillPrice = value; } }
        public double PriceToFill { get { return (this.PRI_dPriceToFill); } set { PRI_dPriceToFill = value; } }
        public double TriggerPrice { get { return (this.PRI_dTriggerPrice); } set { PRI_dTriggerPrice = value; } }
        /// <summary>
        /// Returns the stored reference as is, so callers share the same context object rather than
        /// a copy.
        /// </summary>
        public Object Context { get { return (this.PRI_oUserCtx); } set { PRI_oUserCtx = value; } }
        public CallbackType CallbackType { get { return (this.PRI_eCallbackType); } set { PRI_eCallbackType = value; } }

        /// <summary>
        /// Fields not listed here, such as CancelAfter, the Gateway timestamps, ExchOrdId,
        /// BracketType, LinkedOrderNums, the TrailBy values and the partial-fill flag, keep the
        /// language defaults of 0, null or false.
        /// </summary>
        public LineInfo() {
            PRI_iCancelled = 0;
            PRI_iCancelPendingSize = 0;
            PRI_iFilled = 0;
            PRI_iMaxShowQty = 0;
            PRI_iMinQty = 0;
            PRI_iModifyPendingSize = 0;
            PRI_iQuantityToFill = 0;
            PRI_iReleasePendingSize = 0;
            PRI_iReleaseSsboe = 0;
            PRI_iReleaseUsecs = 0;
            PRI_iRpCode = 0;
            PRI_iSsboe = 0;
            PRI_iToMarketAtSsboe = 0;
            PRI_iToMarketAtUsecs = 0;
            PRI_eTriggerCmpOperator = CmpOperator.None;
            PRI_iTriggerPriceId = 0;
            PRI_iUnfilled = 0;
            PRI_iUsecs = 0;

            PRI_oAccount = null;
            PRI_sOrderNum = null;
            PRI_sInitialSequenceNumber = null;
            PRI_sCurrentSequenceNumber = null;
            PRI_sOmnibusAccount = null;
            PRI_sBuySellType = null;
            PRI_sCompletionReason = null;
            PRI_sEntryType = null;
            PRI_sExchange = null;
            PRI_sOrderDuration = null;
            PRI_sOrderType = null;
            PRI_sOriginalOrderType = null;
            PRI_sReleaseCommand = null;
            PRI_sRemarks = null;
            PRI_sRoutingInstructions = null;
            PRI_sStatus = null;
            PRI_sSymbol = null;
            PRI_sTag = null;
            PRI_sText = null;
            PRI_sTradeRoute = null;
            // TradingAlgorithm is the one string here that starts as an empty string rather than
            // null, so code testing it for null sees a different result than for the other
            // strings.
            PRI_sTradingAlgorithm = String.Empty;
            PRI_sTriggerExchange = null;
            PRI_sTriggerSymbol = null;
            PRI_sUser = null;
            PRI_sUserMsg = null;
            PRI_sUserTag = null;
            
            // NaN rather than 0.0 is used so that a missing price cannot be confused with a real
            // zero price.
            PRI_dAvgFillPrice = Double.NaN;
            PRI_dPriceToFill = Double.NaN;
            PRI_dTriggerPrice = Double.NaN;
            
            PRI_oUserCtx = null;
            // Stays Undefined until an extract call sets it from the iType code or from a report.
            PRI_eCallbackType = CallbackType.Undefined;
        }

        /// <summary>
        /// Appends one fixed-width labelled line per property to the caller's builder without
        /// clearing it, so repeated calls accumulate text. Null strings format as empty, and NaN
        /// prices show as the culture's NaN symbol.
        /// </summary>
        public void Dump(StringBuilder sb) {
            sb.AppendFormat("                LineInfo : \n");
            // Account must be non-null here because its members are read directly; on an instance
            // whose message extract returned early at the account checks, Account is still null.
            sb.AppendFormat("                  FCM ID : {0}\n", Account.FcmId);
            sb.AppendFormat("                   IB ID : {0}\n", Account.IbId);
            sb.AppendFormat("              Account ID : {0}\n", Account.AccountId);
            sb.AppendFormat("                  Symbol : {0}\n", Symbol);
            sb.AppendFormat("                Exchange : {0}\n", Exchange);
            sb.AppendFormat("            Order Number : {0}\n", OrderNum);
            sb.AppendFormat("   Original Order Number : {0}\n", OriginalOrderNum);
            sb.AppendFormat("    Init Sequence Number : {0}\n", InitialSequenceNumber);
            sb.AppendFormat("     Cur Sequence Number : {0}\n", CurrentSequenceNumber);
            sb.AppendFormat("         Omnibus Account : {0}\n", OmnibusAccount);
            sb.AppendFormat("             Exch Ord Id : {0}\n", ExchOrdId);
            sb.AppendFormat("           Price To Fill : {0}\n", PriceToFill);
            sb.AppendFormat("          Avg Fill Price : {0}\n", AvgFillPrice);
            sb.AppendFormat("           Trigger Price : {0}\n", TriggerPrice);
            sb.AppendFormat("        Quantity To Fill : {0}\n", QuantityToFill);
            sb.AppendFormat("        Minimum Quantity : {0}\n", MinQty);
            sb.AppendFormat("       Max Show Quantity : {0}\n", MaxShowQty);
            sb.AppendFormat("                  Filled : {0}\n", Filled);
            sb.AppendFormat("                Unfilled : {0}\n", Unfilled);
            sb.AppendFormat("               Cancelled : {0}\n", Cancelled);
            sb.AppendFormat("     Cancel Pending Size : {0}\n", CancelPendingSize);
            sb.AppendFormat("     Modify Pending Size : {0}\n", ModifyPendingSize);
            sb.AppendFormat("    Release Pending Size : {0}\n", ReleasePendingSize);
            sb.AppendFormat("              Order Type : {0}\n", OrderType);
            sb.AppendFormat("     Original Order Type : {0}\n", OriginalOrderType);
            sb.AppendFormat("           Buy Sell Type : {0}\n", BuySellType);
            sb.AppendFormat("          Order Duration : {0}\n", OrderDuration);
            sb.AppendFormat("    Order Operation Type : {0}\n", OrderOperationType);
            sb.AppendFormat("            Bracket Type : {0}\n", BracketType);
            sb.AppendFormat("              Entry Type : {0}\n", EntryType);
            sb.AppendFormat("       Linked Order Nums : {0}\n", LinkedOrderNums);
            sb.AppendFormat("         Release Command : {0}\n", ReleaseCommand);
            sb.AppendFormat("           Release Ssboe : {0}\n", ReleaseSsboe);
            sb.AppendFormat("           Release Usecs : {0}\n", ReleaseUsecs);
            sb.AppendFormat("            Cancel Ssboe : {0}\n", CancelSsboe);
            sb.AppendFormat("            Cancel Usecs : {0}\n", CancelUsecs);
            sb.AppendFormat("            Cancel After : {0}\n", CancelAfter);
            sb.AppendFormat("      To Market At Ssboe : {0}\n", ToMarketAtSsboe);
            sb.AppendFormat("      To Market At Usecs : {0}\n", ToMarketAtUsecs);
            // The seconds value is shown only when the flag is set, because extract writes 0
            // whenever the flag is false and a plain 0 would read as a real setting.
            if(ToMarketAfterPartialFillInSecondsFlag) {
                sb.AppendFormat("         To Market After : {0} seconds once partially filled\n", ToMarketAfterPartialFillInSeconds);
            } else {
                sb.Append("         To Market After : n/a\n");
            }
            sb.AppendFormat("     To Market On Reject : {0}\n", ToMarketOnReject);
            sb.AppendFormat(" To Mkt When Lmt Pr Tchd : {0}\n", ToMarketWhenLimitPriceTouched);
            sb.AppendFormat("    Routing Instructions : {0}\n", RoutingInstructions);
            sb.AppendFormat("             Trade Route : {0}\n", TradeRoute);
            sb.AppendFormat("       Trading Algorithm : {0}\n", TradingAlgorithm);
            sb.AppendFormat("          Trail By Ticks : {0}\n", TrailByTicks);
            sb.AppendFormat("       Trail By Price ID : {0}\n", TrailByPriceId);
            sb.AppendFormat("        Trigger Exchange : {0}\n", TriggerExchange);
            sb.AppendFormat("          Trigger Symbol : {0}\n", TriggerSymbol);
            sb.AppendFormat("        Trigger Price ID : {0}\n", TriggerPriceId);
            sb.AppendFormat("    Trigger Cmp Operator : {0}\n", TriggerCmpOperator);
            sb.AppendFormat("            Order Status : {0}\n", Status);
            sb.AppendFormat("       Completion Reason : {0}\n", CompletionReason);
            sb.AppendFormat("                 Remarks : {0}\n", Remarks);
            sb.AppendFormat("                    Text : {0}\n", Text);
            sb.AppendFormat("                     Tag : {0}\n", Tag);
            sb.AppendFormat("                User Tag : {0}\n", UserTag);
            sb.AppendFormat("                User Msg : {0}\n", UserMsg);
            // The context object is formatted through its ToString, so what appears depends on the
            // type the engine stored.
            sb.AppendFormat("                 Context : {0}\n", Context);
            sb.AppendFormat("                    User : {0}\n", User);
            sb.AppendFormat("           Callback Type : {0}\n", this.CallbackType);
            sb.AppendFormat("Gtwy Buffer Bytes Behind : {0}\n", GatewayBufferBytesBehind);
            // The microseconds are zero-padded to six digits after the seconds value, so
            // GatewaySsboe 12 with GatewayUsecs 5 prints as 12.000005 rather than 12.5.
            sb.AppendFormat("       Gateway Timestamp : {0}.{1:000000}\n", GatewaySsboe, GatewayUsecs);
            sb.AppendFormat("               Timestamp : {0}.{1:000000}\n", Ssboe, Usecs);
            sb.AppendFormat("                 Rp Code : {0}\n", RpCode);
        }

        /// <summary>
        /// Fills this instance from an OMNM message in a fixed order: account, identifiers, base
        /// and trigger price reference data, derived prices, then plain strings and counters, the
        /// context and the callback type. It can throw error 23 when an instrument's FtoqPrice is
        /// NaN and its request state is NoRq or RqSent. A failing throw leaves the fields already
        /// assigned in place, and no rollback happens.
        /// </summary>
        internal void extract(REngine oEngine, OMNM oNM, int iType) {
            PriceRefData oBasePricePRD = null;
            PriceRefData oTriggerPricePRD = null;
            String psBaseHash = null;
            String psTriggerHash = null;
            String psFcmId = null;
            String psIbId = null;
            String psAccountId = null;
            // Raw price values as read from the message before scaling; NaN marks a field that was
            // absent or failed to extract.
            double pdPriceToFillPriceNonFTOQ = Double.NaN;
            double pdAvgFillPriceNonFTOQ = Double.NaN;
            double pdTriggerPriceNonFTOQ = Double.NaN;
            bool pbBasePricePRDRequired = false;
            bool pbTriggerPricePRDRequired = false;
            string psOrderType = null;

            // All three account parts must be non-empty; the first empty one makes the method
            // return with no property changed, not even Account.
            psFcmId = oNM.OMgetDataString(54013, 0);
            if(String.IsNullOrEmpty(psFcmId)) {
                return;
            }
            psIbId = oNM.OMgetDataString(54014, 0);
            if(String.IsNullOrEmpty(psIbId)) {
                return;
            }
            psAccountId = oNM.OMgetDataString(54008, 0);
            if(String.IsNullOrEmpty(psAccountId)) {
                return;
            }
            // Account is built only after all three parts passed their checks, so it never holds a
            // partially empty identity from this path.
            Account = new AccountInfo(psFcmId, psIbId, psAccountId);

            OrderNum = oNM.OMgetDataString(10300, 0);
            OriginalOrderNum = oNM.OMgetDataString(54497, 0);
            InitialSequenceNumber = oNM.OMgetDataString(49264, 0);
            CurrentSequenceNumber = oNM.OMgetDataString(12002, 0);
            OmnibusAccount = oNM.OMgetDataString(57002, 0);
            ExchOrdId = oNM.OMgetDataString(49238, 0);
            Exchange = oNM.OMgetDataString(10101, 0);
            Symbol = oNM.OMgetDataString(10100, 0);
            // Base reference data is looked up only when both Exchange and Symbol are present;
            // otherwise oBasePricePRD stays null and any later price scaling falls back to the
            // edit-line value or NaN.
            if(!String.IsNullOrEmpty(Exchange) && !String.IsNullOrEmpty(Symbol)) {
                psBaseHash = Utils.getHash(Exchange,
                                           Symbol);
                // The hash of exchange and symbol is the cache key; on a miss, addPrd creates the
                // entry, so oBasePricePRD is non-null after this block.
                if(!oEngine.TryGetPrd(psBaseHash,
                                      out oBasePricePRD)) {
                    oBasePricePRD = oEngine.addPrd(Exchange, 
                                                   Symbol);
                }
                // A NaN FtoqPrice is fatal only while the request state is NoRq or RqSent; in any
                // other state extraction continues and the missing value becomes NaN later, with a
                // log line.
                if(Double.IsNaN(oBasePricePRD.FtoqPrice)) {
                    if (oBasePricePRD.PRO_eRqState == RqState.NoRq || oBasePricePRD.PRO_eRqState == RqState.RqSent) {
                        throw OMErrors.OMcreate(23, this, "extract");
                    }
                }
            }

            bool isChecked;
            bool isVisibleFromEditline;
            bool isOverriding;
            double valueFromEditlineAsDouble;
            bool useValueFromEditline;

            // Reads four flags and a value for one edit-line field; the value replaces the base
            // FtoqPrice only when the test below passes.
            Utils.extractDouble(oNM, 54384,
                                0, out isChecked, out isVisibleFromEditline, out isOverriding, out valueFromEditlineAsDouble);
            // For example, a checked, visible, non-overriding entry of 0.5 is used as the base
            // price, while the same entry with 0.0, or with isOverriding set, falls back to the
            // FtoqPrice.
            if( (isChecked != false) &&
                (isVisibleFromEditline != false) &&
                (isOverriding == false) &&
                (valueFromEditlineAsDouble != 0.0)) {
                useValueFromEditline = true;
            } else {
                useValueFromEditline = false;
            }

            // Trigger exchange and symbol are stored before the comparison below, and that
            // comparison needs Symbol and Exchange to be read first.
            TriggerExchange = oNM.OMgetDataString(54452, 0);
            TriggerSymbol = oNM.OMgetDataString(54451, 0);
            // This fetches trigger reference data only when the trigger symbol or the trigger
            // exchange differs from the base ones. The same 23 error rule as for the base
            // instrument applies here.
            if(!String.IsNullOrEmpty(TriggerExchange) && !String.IsNullOrEmpty(TriggerSymbol) &&
                (TriggerSymbol != Symbol || TriggerExchange != Exchange)) {
                psTriggerHash = Utils.getHash(TriggerExchange,
                                              TriggerSymbol);
                if(!oEngine.TryGetPrd(psTriggerHash,
                                      out oTriggerPricePRD)) {
                    oTriggerPricePRD = oEngine.addPrd(TriggerExchange, 
                                                      TriggerSymbol);
                }
                if(Double.IsNaN(oTriggerPricePRD.FtoqPrice)) {
                    if (oTriggerPricePRD.PRO_eRqState == RqState.NoRq || oTriggerPricePRD.PRO_eRqState == RqState.RqSent) {
                        throw OMErrors.OMcreate(23, this, "extract");
                    }
                }
            }

            // Each raw price is extracted in its own try block, so a failure on one field leaves
            // only that price NaN without aborting the others.
            try {
                Utils.extractDouble(oNM, 10306, 0, out pdPriceToFillPriceNonFTOQ);
            } catch {
                pdPriceToFillPriceNonFTOQ = Double.NaN;
            }
            try {
                Utils.extractDouble(oNM, 10322, 0, out pdAvgFillPriceNonFTOQ);
            } catch {
                pdAvgFillPriceNonFTOQ = Double.NaN;
            }
            try {
                Utils.extractDouble(oNM, 49247, 0, out pdTriggerPriceNonFTOQ);
            } catch {
                pdTriggerPriceNonFTOQ = Double.NaN;
            }
            // Either a price to fill or an average fill price needs the base scale factor.
            if(!Double.IsNaN(pdPriceToFillPriceNonFTOQ) || !Double.IsNaN(pdAvgFillPriceNonFTOQ)) {
                pbBasePricePRDRequired = true;
            }

            // first, take care of the trigger price
            if(!Double.IsNaN(pdTriggerPriceNonFTOQ)) {
                if(!String.IsNullOrEmpty(TriggerSymbol) && !String.IsNullOrEmpty(TriggerExchange) &&
                   (Symbol != TriggerSymbol || Exchange != TriggerExchange)) {
                    pbTriggerPricePRDRequired = true;
                } else {
                    pbBasePricePRDRequired = true;
                }
            }

            // Both start at 0.0, but each multiplication below happens only on a path where the
            // matching required flag was set first, so the starting value is never used as a scale
            // factor.
            double trigger = 0.0;
            double basePrice = 0.0;

            // The edit-line value takes precedence over reference data; without it, a missing PRD
            // or a NaN FtoqPrice yields NaN and an information log line instead of an exception.
            if(pbBasePricePRDRequired) {
                if(useValueFromEditline) {
                    basePrice = valueFromEditlineAsDouble;
                } else if(oBasePricePRD == null || Double.IsNaN(oBasePricePRD.FtoqPrice)) {
                    oEngine.log("LineInfo::extract(" + OrderNum + ") : " + Symbol + "." + Exchange + " has no mftoq/prd, using NaN", System.Diagnostics.TraceEventType.Information);
                    basePrice = Double.NaN;
                } else {
                    basePrice = oBasePricePRD.FtoqPrice;
                }
            }

            // Logs and uses NaN when the trigger FtoqPrice is unavailable, so the TriggerPrice
            // below becomes NaN as well.
            if(pbTriggerPricePRDRequired) {
                // oTriggerPricePRD is null only if the lookup above did not produce one.
                if(oTriggerPricePRD == null) {
                    oEngine.log("LineInfo::extract(" + OrderNum + ") : " + TriggerSymbol + "." + TriggerExchange + " has no trigger prd (null), using NaN", System.Diagnostics.TraceEventType.Information);
                    trigger = Double.NaN;
                } else if(Double.IsNaN(oTriggerPricePRD.FtoqPrice)) {
                    oEngine.log("LineInfo::extract(" + OrderNum + ") : " + TriggerSymbol + "." + TriggerExchange + " has no trigger prd, using NaN", System.Diagnostics.TraceEventType.Information);
                    trigger = Double.NaN;
                } else {
                    trigger = oTriggerPricePRD.FtoqPrice;
                }
            }

            // Stored prices are the raw value times the scale factor; for example, a raw 4250 with
            // an FtoqPrice of 0.25 gives 1062.5, and a NaN basePrice gives NaN.
            if(!Double.IsNaN(pdPriceToFillPriceNonFTOQ)) {
                PriceToFill = pdPriceToFillPriceNonFTOQ * basePrice;
            }
            if(!Double.IsNaN(pdAvgFillPriceNonFTOQ)) {
                AvgFillPrice = pdAvgFillPriceNonFTOQ * basePrice;
            }
            // The order type is read here because limit-if-touched and market-if-touched lines
            // with no trigger instrument get a NaN TriggerPrice instead of one scaled by the base
            // price.
            if(!Double.IsNaN(pdTriggerPriceNonFTOQ)) {
                psOrderType = oNM.OMgetDataString(12008, 0);
                // protect ourselves in case the trigger exchange and trigger symbol were not set in the order line (as they should be)
                if( (psOrderType == Constants.ORDER_TYPE_LMT_IF_TOUCHED ||
                     psOrderType == Constants.ORDER_TYPE_MKT_IF_TOUCHED) &&
                    (String.IsNullOrEmpty(TriggerExchange) || String.IsNullOrEmpty(TriggerSymbol))) {
                    TriggerPrice = Double.NaN;
                } else if(!String.IsNullOrEmpty(TriggerSymbol) && !String.IsNullOrEmpty(TriggerExchange) &&
                          (Symbol != TriggerSymbol || Exchange != TriggerExchange)) {
                    TriggerPrice = pdTriggerPriceNonFTOQ * trigger;
                } else {
                    TriggerPrice = pdTriggerPriceNonFTOQ * basePrice;
                }
            }
            // The comparison operator arrives as a string and is converted through Utils.
            TriggerCmpOperator = Utils.convertToPriceOperator(oNM.OMgetDataString(54453, 0));

            // Written straight into the backing field through the out parameter, bypassing the
            // property setter, as are the other extractInt32 calls below.
            Utils.extractInt32(oNM, 54454, 0, 0, out PRI_iTriggerPriceId);

            BracketType = oNM.OMgetDataString(57087, 0);
            BuySellType = oNM.OMgetDataString(12003, 0);
            EntryType = oNM.OMgetDataString(54710, 0);
            LinkedOrderNums = oNM.OMgetDataString(10358, 0);
            OrderDuration = oNM.OMgetDataString(12005, 0);
            OrderOperationType = oNM.OMgetDataString(54482, 0);
            // OrderType repeats the read of the same field that psOrderType used, so both hold the
            // same text.
            OrderType = oNM.OMgetDataString(12008, 0);
            OriginalOrderType = oNM.OMgetDataString(54770, 0);
            ReleaseCommand = oNM.OMgetDataString(54490, 0);
            Remarks = oNM.OMgetDataString(54806, 0);
            RoutingInstructions = oNM.OMgetDataString(54569, 0);
            ToMarketOnReject = oNM.OMgetDataString(54856, 0);
            ToMarketWhenLimitPriceTouched = oNM.OMgetDataString(57150, 0);
            TradeRoute = oNM.OMgetDataString(12016, 0);

            // Release, cancel and to-market timestamps are kept as separate seconds and
            // microseconds parts, the same split Dump prints.
            Utils.extractInt32(oNM, 54487, 0, 0, out PRI_iReleaseSsboe);
            Utils.extractInt32(oNM, 54549, 0, 0, out PRI_iReleaseUsecs);
            Utils.extractInt32(oNM, 57085, 0, 0, out PRI_iCancelSsboe);
            Utils.extractInt32(oNM, 57086, 0, 0, out PRI_iCancelUsecs);
            Utils.extractInt32(oNM, 54488, 0, 0, out PRI_iCancelAfter);
            Utils.extractInt32(oNM, 57133, 0, 0, out PRI_iToMarketAtSsboe);
            Utils.extractInt32(oNM, 57134, 0, 0, out PRI_iToMarketAtUsecs);
            {
                bool bIsChecked;
                bool bIsVisibleFromEditline;
                bool bIsOverriding;
                int valueFromEditlineAsInt32;

                // The partial-fill timeout is enabled only when the entry is checked, visible and
                // not overriding; unlike the base price edit-line value, a value of 0 still sets
                // the flag.
                Utils.extractInt32(oNM, 57128, 0, out bIsChecked, out bIsVisibleFromEditline, out bIsOverriding, out valueFromEditlineAsInt32);
                if((bIsChecked == false) || (bIsVisibleFromEditline == false) || bIsOverriding) {
                    PRI_bToMarketAfterPartialFillInSeconds = false;
                    PRI_iToMarketAfterPartialFillInSeconds = 0;
                } else {
                    PRI_bToMarketAfterPartialFillInSeconds = true;
                    PRI_iToMarketAfterPartialFillInSeconds = valueFromEditlineAsInt32;
                }
            }
            Utils.extractInt32(oNM, 57064, 0, 0, out PRI_iTrailByTicks);
            Utils.extractInt32(oNM, 57065, 0, 0, out PRI_iTrailByPriceId);
            TradingAlgorithm = oNM.OMgetDataString(54698, 0);
            CompletionReason = oNM.OMgetDataString(49273, 0);
            Status = oNM.OMgetDataString(10303, 0);
            // Text prefers field 20028 whenever it has at least one entry, and otherwise falls
            // back to field 20008.
            int nText = oNM.OMgetFieldCount(20028);
            if(nText > 0) {
                Text = oNM.OMgetDataString(20028, 0);
            } else {
                Text = oNM.OMgetDataString(20008, 0);
            }
            Tag = oNM.OMgetDataString(54120, 0);
            UserMsg = oNM.OMgetDataString(54347, 0);
            UserTag = oNM.OMgetDataString(54119, 0);
            User = oNM.OMgetDataString(31003, 0);
            // User falls back to a second field only when the first is null or empty.
            if(String.IsNullOrEmpty(User)) {
                User = oNM.OMgetDataString(54247, 0);
            }

            {
                // Quantity and minimum quantity arrive as strings; an empty or unparsable value
                // becomes 0 rather than raising an error, so "abc" yields a QuantityToFill of 0.
                string valueAsString;
                valueAsString = oNM.OMgetDataString(12004, 0);
                if (string.IsNullOrEmpty(valueAsString) || (!Utils.TryParseInt32(valueAsString,
                                                                                   out PRI_iQuantityToFill))) {
                    PRI_iQuantityToFill = 0;
                }
                valueAsString = oNM.OMgetDataString(49246, 0);
                if (string.IsNullOrEmpty(valueAsString) || (!Utils.TryParseInt32(valueAsString,
                                                                                 out PRI_iMinQty))) {
                    PRI_iMinQty = 0;
                }
            }
            // Fill, pending and gateway counters and the timestamps are read with the same
            // extractInt32 pattern as above.
            Utils.extractInt32(oNM, 54190, 0, 0, out PRI_iMaxShowQty);
            Utils.extractInt32(oNM,10308, 0, 0, out PRI_iFilled);
            Utils.extractInt32(oNM, 10304, 0, 0, out PRI_iUnfilled);
            Utils.extractInt32(oNM, 10318, 0, 0, out PRI_iCancelled);
            Utils.extractInt32(oNM, 12027, 0, 0, out PRI_iReleasePendingSize);
            Utils.extractInt32(oNM, 10325, 0, 0, out PRI_iCancelPendingSize);
            Utils.extractInt32(oNM, 49243, 0, 0, out PRI_iModifyPendingSize);
            Utils.extractInt32(oNM, 54640, 0, 0, out PRI_iGatewayBufferBytesBehind);
            Utils.extractInt32(oNM, 54638, 0, 0, out PRI_iGatewaySsboe);
            Utils.extractInt32(oNM, 54639, 0, 0, out PRI_iGatewayUsecs);
            Utils.extractInt32(oNM, 50100, 0, 0, out PRI_iSsboe);
            Utils.extractInt32(oNM, 50101, 0, 0, out PRI_iUsecs);
            // The context is looked up by the engine from the message itself, so it is tied to
            // this line's order number rather than set by the caller.
            PRI_oUserCtx = oEngine.findOrderNumContext(oNM, 0);

            // Maps the caller's type code: 1 gives Image, 2 gives Update, 10000 gives History, and
            // any other value, such as 3, gives Undefined.
            if(iType == 1) {
                PRI_eCallbackType = CallbackType.Image;
            } else if(iType == 2) {
                PRI_eCallbackType = CallbackType.Update;
            } else if(iType == 10000) {
                PRI_eCallbackType = CallbackType.History;
            } else {
                PRI_eCallbackType = CallbackType.Undefined;
            }

        }

        /// <summary>
        /// Turns an order failure report into a completed line: it throws error 6 on a null report,
        /// copies the report's identity, price, trigger, timing and text fields, zeroes the
        /// quantities and fixes the status fields. Properties not assigned here, such as the
        /// sequence numbers, OmnibusAccount, BracketType, LinkedOrderNums and TradingAlgorithm,
        /// keep whatever this instance held before.
        /// </summary>
        internal void extract(OrderFailureReport oReport,int iRpCode) {
            if(null == oReport) {
                throw OMErrors.OMcreate(6, this, "extract");
            }
            // Account is copied by reference from the report, so both objects refer to the same
            // AccountInfo instance.
            this.Account = oReport.Account;
            this.AvgFillPrice = oReport.AvgFillPrice;
            this.BuySellType = oReport.BuySellType;
            this.CallbackType = oReport.CallbackType;
            // Every fill, pending and display quantity is set to 0 because a failed order carries
            // no executed or pending size, while the report's prices are still copied.
            this.Cancelled = 0;
            this.CancelAfter = 0;
            this.CancelPendingSize = 0;
            this.CancelSsboe = 0;
            this.CancelUsecs = 0;
            // CompletionReason and Status come from fixed constants, so every line built here
            // reads as a completed failure regardless of the report's own values.
            this.CompletionReason = Constants.COMPLETION_REASON_FAILURE;
            this.Context = oReport.Context;
            this.EntryType = oReport.EntryType;
            this.Exchange = oReport.Exchange;
            this.ExchOrdId = oReport.ExchOrdId;
            this.Filled = 0;
            this.GatewayBufferBytesBehind = oReport.GatewayBufferBytesBehind;
            this.GatewaySsboe = oReport.GatewaySsboe;
            this.GatewayUsecs = oReport.GatewayUsecs;
            this.MaxShowQty = 0;
            this.MinQty = 0;
            this.ModifyPendingSize = 0;
            this.OrderDuration = oReport.OrderDuration;
            this.OrderNum = oReport.OrderNum;
            this.OrderType = oReport.OrderType;
            this.OriginalOrderNum = oReport.OriginalOrderNum;
            this.PriceToFill = oReport.PriceToFill;
            this.QuantityToFill = 0;
            // ReleaseCommand becomes an empty string rather than null on this path, unlike the
            // constructor default.
            this.ReleaseCommand = String.Empty;
            this.ReleasePendingSize = 0;
            this.ReleaseSsboe = 0;
            this.ReleaseUsecs = 0;
            // The caller supplies the result code; the message-based extract never assigns RpCode,
            // so it stays 0 on that path unless set elsewhere.
            this.RpCode = iRpCode;                                   // Result code
            this.Ssboe = oReport.Ssboe;
            this.Status = Constants.LINE_STATUS_COMPLETE;
            this.Symbol = oReport.Symbol;
            this.Tag = oReport.Tag;
            this.Text = oReport.Text;
            this.TriggerCmpOperator = oReport.TriggerCmpOperator;
            this.TriggerExchange = oReport.TriggerExchange;
            this.TriggerPrice = oReport.TriggerPrice;
            this.TriggerPriceId = oReport.TriggerPriceId;
            this.TriggerSymbol = oReport.TriggerSymbol;
            this.Unfilled = 0;
            this.Usecs = oReport.Usecs;
            this.User = oReport.User;
            this.UserMsg = oReport.UserMsg;
            this.UserTag = oReport.UserTag;
        }

    }

}
