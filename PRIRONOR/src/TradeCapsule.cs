/*
 * Represents one order or trade drawn on a price chart and ties together the client-side Order
 * being built, the server or fake transaction returned for it, and the geometry used to draw and
 * hit-test it. A family of read-only flags (CanTransmit, CanCancel, CanModify, CanDragEditPrice
 * and others) works out what the user may do. It checks the fill and error stamps, PendingModify
 * and the transaction's own state, in a fixed order. CalcPositionPrice turns the stored Price into
 * a screen PositionPrice, often measured from a parent capsule found through FindCapParent and
 * FindCapsuleParent. CalcPriceFromPosition and ModifyToNewPositionPrice go the other way after a
 * drag. Every instance shares one static ID counter, which Copy and MakeModifyCopy draw from again
 * so that clones stay distinguishable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// This class represents a trade drawn on the chart, it corresponds to either an order, or a trade (if it has a fillprice) and is
    /// a combination of a submitted order (for communicating with the server), and a streaming trade from the server repositories.  Capsules may also
    /// only contain command information for trades that will be submitted
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("TradeCapsule UniqueID={UniqueID} OrderID={OrderID} Price={Price} BuySell={BuySell}")]
    public class TradeCapsule : ChartTradingCapsule
    {
        /// <summary>
        /// Number of seconds after Submitted during which WasSentAndCannotBeMoved reports true; it
        /// is converted to ticks there with TimeSpan.TicksPerSecond.
        /// </summary>
        private const int SENT_ORDER_TIMEOUT = 30;

        /// <summary>
        /// Shared by all capsules; each new instance and each SetNewUniqueID call takes the current
        /// value and then advances it, so IDs start at 1 and keep rising for the life of the
        /// process.
        /// </summary>
        private static int idcounter = 1;

        /// <summary>
        /// Assigned by the field initializer at construction; MemberwiseClone copies this value
        /// unchanged, which is why Copy calls SetNewUniqueID on the clone.
        /// </summary>
        public int UniqueID = idcounter++;

        /// <summary>
        /// The default DateTime is DateTime.MinValue, so a capsule that was never stamped is far
        /// outside the sent-order window; MakeMoveable puts this default back.
        /// </summary>
        public DateTime Submitted = new DateTime();
        public PricePegMode OffsetPeg = PricePegMode.Mid;
        public double PegOffsetAmount = 1;
        /// <summary>
        /// Backing field for Peg; any value other than None makes CalcPositionPrice return at once
        /// without touching PositionPrice.
        /// </summary>
        private PricePegMode _peg = PricePegMode.None;
        /// <summary>
        /// For stacking DOM ladders
        /// </summary>
        public bool TopInDOM = false;
        public double DOMQty = 0.0;

        /// <summary>
        /// This is used to determine the max size of an order type (which is variable) so the remaining pill area can be correctly determined
        /// </summary>
        public float MaxOTypeX = 0;


        public bool FromPaste = false;
        public string CommandFromPaste = null;
        public string FromPasteLimitPrice;
        public string FromPasteStopPrice;

        public double DOMStopLimitOffset = 0;

        private PRIRONOR.Trading.Order _submitOrder;
        private string _orderID;
        private double _price;
        /// <summary>
        /// Starts at double.MinValue rather than 0 and keeps that value until Price2 is assigned.
        /// </summary>
        private double _stopLimitPrice = double.MinValue;
        /// <summary>
        /// Backing field for PositionPrice; the setter never stores 0, so it keeps the last nonzero
        /// position that was set.
        /// </summary>
        private double _positionPrice;
        private double _qty;
        /// <summary>
        /// Only read by the OrderType getter when there is neither a submit-order leg nor a
        /// transaction, so a value set here is hidden once either of those exists.
        /// </summary>
        private PRIRONOR.Trading.OrderType _orderType;

        public double GainBasePrice;
        public double GainBaseQty;

        /// <summary>
        /// Used to determine if trade is used for showing gain, if true then pill rectangle is drawn around capsule
        /// </summary>
        public bool ShowGain;
        /// <summary>
        /// Used to determine if trade is used for showing total, if true then pill rectangle is drawn around capsule
        /// </summary>
        public bool ShowTotal;
        public bool ForDOM = false;
        public double ForCursor = 1.0;
        /// <summary>
        /// Used for drag sent orders
        /// </summary>
        public bool ForDrag = false;

        private bool _pendingModify = false;
        private bool _pendingTransmit = false;

        public OrderAction Action;

        public OrderTimeInForce? ModifyTIF = null;
        public OrderSpInstructions? ModifySpInst = null;

        //------------------------------ TradingBridge stuff

        public TradeCapsule()
        {
            RPill = Rectangle.Empty;
        }

        public PricePegMode Peg
        {
            get { return _peg; }
            set { _peg = value; }
        }

        public bool CanPeg
        {
            get
            {
                // A fake transaction may always be pegged, even a conditional one, so this test
                // must stay ahead of the pending-conditional check below.
                if (TheTransaction != null && TheTransaction is MTFakeTradeTransaction)
                    return true;
                if (TheTransaction != null && TheTransaction.IsPendingConditional)
                    return false;
                // OrderType is tested as a flag set: pegging is allowed when the type shares any
                // bit with the five listed types.
                return (OrderType & (OrderType.Limit | OrderType.StopMarket | OrderType.StopLimit | OrderType.LOC | OrderType.MarketIfTouched)) != 0;
            }
        }

        /// <summary>
        /// Result of the submission of this capsules' order command
        /// </summary>
        public MTTradeTransaction TheTransaction { get; set; }
        /// <summary>
        /// Null both when there is no transaction and when the transaction is a real server one.
        /// </summary>
        public MTFakeTradeTransaction FakeTransaction { get => TheTransaction as MTFakeTradeTransaction; }

        /// <summary>
        /// The command that is created (only exists for certain order types
        /// </summary>
        public PRIRONOR.Trading.Order SubmitOrder
        {
            get { return _submitOrder; }
            set { _submitOrder = value; }
        }

        public DateTime MarkAsFilled = new DateTime(0);
        public DateTime MarkAsErrored = new DateTime(0);
        /// <summary>
        /// Prevents the same hint from being shown in the case of the user
        /// quickly moving back and forth between hinting capsules
        /// </summary>
        public long InfoHintShownID = 0;
        public string ErrorReason = null;
        /// <summary>
        /// Use by SetCapsuleMinWidth, and is the width in pixels of where the price is shown in the capsule.
        /// </summary>
        public int PriceWidth;

        public override string ToString()
        {
            // Prints "--" when no submit order exists, so ToString works for capsules that only
            // shadow a transaction.
            string clientCO = SubmitOrder != null ? SubmitOrder.ClientOrderID : "--";
            return String.Format("CAP: OrderID={0}, ClientOrderID={1}, Action={2}, OrderType={3}, LimitPr={4},",
                OrderID, clientCO, Action, OrderType, Price);
        }

        /// <summary>
        /// OrderID is only used to display a pill around the current capsule that has an ID that matches the given OrderID string.
        /// This is used to highlight a change that was just made to a capsule.  (If this is null, then the capsule is only used for
        /// TradingBridge code.
        /// </summary>
        public string OrderID
        {
            get { return _orderID; }
            set { _orderID = value; }
        }

        /// <summary>
        /// This capsule can contain its own price, but will have to reposition itself if its price is ABOVE/BELOW the current price.
        /// </summary>
        public double Price
        {
            get { return _price; }
            set { _price = value; }
        }

        /// <summary>
        /// Stores the fixed (or dynamic) price of the capsules' position on the screen.  Depending on the type of order this position
        /// could be below the recorded price (Price property) or different in some way.  This is the exact price in screen space the
        /// capsule will occupy if the prices change
        /// </summary>
        public double PositionPrice
        {
            get { return _positionPrice; }
            set {
                // Zero is treated as no price and ignored. A calculation that produces 0, such as
                // a zero FilledPrice in CalcPositionPrice, leaves the previous position in place.
                if (value != 0)
                {
                    _positionPrice = value;
                }
            }
        }

        /// <summary>
        /// Second price for stop-limit orders, which is the actual limite value from the price. 
        /// </summary>
        public double Price2
        {
            get
            {
                return _stopLimitPrice;
            }
            set
            {
                _stopLimitPrice = value;
            }
        }

        /// <summary>
        /// The quantity for this capsule
        /// </summary>
        public double Qty
        {
            get { return _qty; }
            set
            {
                _qty = value;
                // For client-only capsules RemainingQty simply follows the entered quantity; for
                // real transactions this setter leaves it alone.
                if (IsClientOnly)
                    RemainingQty = _qty;
                // Keeps the fake transaction's QTY equal to the capsule's quantity so both report
                // the same size.
                if (IsFakeTransaction)
                    TheTransaction.QTY = value;
            }
        }
        public double RemainingQty { get; set; }
        public double FilledQty { get; set; }

        public string OrderTypeDesc {
            get {
                // Uses the same precedence as OrderType, which is submit-order leg first and then
                // transaction. It returns null instead of a stored type when neither exists.
                if ((SubmitOrder != null) && (SubmitOrder.GetLeg(-1) != null)) {
                    return MTTradeUtil.GetOrderTypeShortDesc(SubmitOrder.GetLeg(-1).OrderType, ForDOM);
                }
                else if (TheTransaction != null) {
                    return MTTradeUtil.GetOrderTypeShortDesc(TransactionOrderType, ForDOM);
                }
                return null;
            }            
        }

        /// <summary>
        /// This is the type of the capsule (limit, stop, market)
        /// </summary>
        public OrderType OrderType
        {
            get
            {
                // Precedence: the leg returned by SubmitOrder.GetLeg(-1) wins, then the
                // transaction's type through TransactionOrderType, and only then the locally
                // stored _orderType.
                if ((SubmitOrder != null) && (SubmitOrder.GetLeg(-1) != null))
                {
                    return SubmitOrder.GetLeg(-1).OrderType;
                }
                else if (TheTransaction != null)
                {
                    return TransactionOrderType;
                }
                else
                    return _orderType;
            }
            set
            {
                // Writes only the local fallback; while a leg or transaction exists the getter
                // never returns this value.
                _orderType = value;
            }
        }
        public OrderType TransactionOrderType
        {
            // While the capsule is a modify and the transaction carries a nonzero
            // ModifiedOrderType, that pending type wins over the transaction's OrderType. Without
            // a transaction it falls back to OrderType, which then skips the transaction branch,
            // so the two properties never call each other in a loop.
            get { return TheTransaction != null ? (IsModify && TheTransaction.ModifiedOrderType != 0 ? TheTransaction.ModifiedOrderType : TheTransaction.OrderType) : OrderType; }
        }

        /// <summary>
        /// True if this capsule is shadowing a fake transaction
        /// </summary>
        public bool IsFakeTransaction { get => TheTransaction != null && TheTransaction is MTFakeTradeTransaction; }
        /// <summary>
        /// True if a this capsule is shadowing a fake transaction and its being placed (transmitted)
        /// </summary>
        public bool IsFakeBeingPlaced { get => TheTransaction != null && TheTransaction is MTFakeTradeTransaction && (TheTransaction as MTFakeTradeTransaction).BeingPlaced; }

        /// <summary>
        /// Changed only through MakeModify and RemoveModify, which log each real transition.
        /// </summary>
        private bool _isModify = false;
        private bool _isOldCopy = false;

        public bool CanTransmit
        {
            get
            {
                // Filled, errored and pending-modify capsules are refused before the transaction
                // is looked at.
                if (IsFilled)
                    return false;
                if (IsErrored)
                    return false;
                if (PendingModify)
                    return false;
                // The double negation reduces to "no transaction, or a fake one". A capsule tied
                // to a real server transaction can be transmitted only when it is a modify.
                return !(!(TheTransaction is MTFakeTradeTransaction) && TheTransaction != null) || IsModify;
            }
        }
        /// <summary>
        /// This returns true/false if a capsule is eligible to be auto transmitted by the Trading window transmit auto button
        /// </summary>
        public bool CanAutoTransmit {
            get {
                // Capsules that are not modifies are always eligible; only modifies get the
                // comparison below.
                if (!IsModify)
                    return true;
                if (SubmitOrder == null)
                    return false;
                // A modify qualifies only when its leg keeps the transaction's order type, TIF and
                // special instructions. Price and quantity are not compared, so an edit that
                // changes only those still qualifies, while a missing SubmitOrder or leg
                // disqualifies it.
                TradeLeg leg = SubmitOrder.GetLeg(-1);
                if (leg == null)
                    return false;
                // If nothing changed in the order
                if (TransactionOrderType == leg.OrderType &&
                    TheTransaction.TIF == leg.TIF &&
                    TheTransaction.SpInstructions == leg.SpInstructions)
                    return true;
                else
                    return false;               
            }            
        }
        /// <summary>
        /// Returns true/false if the capsule can be price edited with a mouse drag
        /// </summary>
        public bool CanDragEditPrice
        {
            get
            {
                // Anything that cannot be modified at all cannot be dragged either, so CanModify's
                // rules apply first.
                if (!CanModify)
                    return false;
                OrderType ot = OrderType.None;
                TradeLeg tleg;
                if (SubmitOrder != null)
                {
                    tleg = SubmitOrder.GetLeg(-1);
                    if (tleg != null)
                        ot = tleg.OrderType;
                }
                // Falls back to the transaction's type only when the leg gave nothing, so a
                // submit-order leg always decides when it exists.
                if (ot == OrderType.None && TheTransaction != null)
                    ot = TransactionOrderType;
                // Only None, Market, MOC and MOO are refused, since they have no price of their
                // own to drag. The trailing and tick types listed next return true just like the
                // default branch.
                switch (ot)
                {
                    case OrderType.None:
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                        return false;
                    case OrderType.TStopTick:
                    case OrderType.TrailLimit:
                    case OrderType.TStopPT:
                    case OrderType.LimitTicks:
                    case OrderType.TStopLimit:
                        return true;
                    default:
                        return true;
                }
            }
        }
        public bool AlwaysShowCancel
        {
            get
            {
                // Unlike CanCancel, this is false for capsules without a transaction and for fake
                // ones; only a real transaction that is not awaiting a modify can show a permanent
                // cancel button.
                if (TheTransaction == null)
                    return false;
                if (TheTransaction is MTFakeTradeTransaction)
                    return false;
                if (PendingModify)
                    return false;
                return TheTransaction.Cancelable;                    
            }
        }
        public bool CanCancel
        {
            get
            {
                // Filled, errored and client-only capsules answer true without consulting the
                // server; only a live transaction defers to PendingModify and then to its own
                // Cancelable flag.
                if (IsFilled)
                    return true;
                if (IsErrored)
                    return true;
                if (TheTransaction == null)
                    return true;
                if (TheTransaction is MTFakeTradeTransaction)
                    return true;
                if (PendingModify)
                    return false;
                return TheTransaction.Cancelable;
            }
        }
        /// <summary>
        /// Compares in layers and returns true as soon as either side lacks the data for the next
        /// layer. Action, Price and Qty are always compared. Transaction type, special instructions
        /// and TIF are compared only when both have transactions, and leg fields only when both
        /// also have submit orders with legs.
        /// </summary>
        public bool IsSameAs(TradeCapsule cap)
        {
            if (Action != cap.Action)
                return false;
            if (!MTUtil.SameDouble(Price, cap.Price))
                return false;
            // Price2 is compared only for these three types; for any other type two capsules with
            // different Price2 values can still count as the same.
            switch (OrderType)
            {
            case OrderType.StopLimit:
            case OrderType.TStopLimit:
            case OrderType.Pegged:
                if (!MTUtil.SameDouble(Price2, cap.Price2))
                    return false;
                break;
            }
            if (!MTUtil.SameDouble(Qty, cap.Qty))
                return false;
            // Two capsules that match on action, prices and quantity count as the same when either
            // one has no transaction yet.
            if (cap.TheTransaction == null || TheTransaction == null)
                return true;
            if (cap.TransactionOrderType != TransactionOrderType)
                return false;
            if (cap.TheTransaction.SpInstructions != TheTransaction.SpInstructions)
                return false;
            if (cap.TheTransaction.TIF != TheTransaction.TIF)
                return false;
            // Transactions matched but one side has no submit order, so the leg comparison is
            // skipped and the capsules count as equal.
            if (cap.SubmitOrder == null || SubmitOrder == null)
                return true;
            TradeLeg leg = SubmitOrder.GetLeg(-1);
            TradeLeg leg2 = cap.SubmitOrder.GetLeg(-1);
            if (leg == null || leg2 == null)
                return true;
            if (leg.Action != leg2.Action)
                return false;
            if (leg.OrderType != leg2.OrderType)
                return false;
            if (leg.TIF != leg2.TIF)
                return false;
            if (leg.SpInstructions != leg2.SpInstructions)
                return false;
            return true;
		}
        /// <summary>
        /// Client-side capsules, with no transaction or a fake one, are freely modifiable unless
        /// filled or errored. A real transaction must be open, not awaiting a modify, and Editable.
        /// </summary>
        public bool CanModify
        {
            get
            {
                if (IsFilled)
                    return false;
                if (IsErrored)
                    return false;
                if (TheTransaction == null)
                    return true;
                if (TheTransaction is MTFakeTradeTransaction)
                    return true;
                if (PendingModify)
                    return false;
                // Open status alone is not enough; the transaction's Editable flag has the final
                // say, and any status StatusIsOpen rejects returns false.
                if (MTTradeUtil.StatusIsOpen(TheTransaction.StatusID))
                    return TheTransaction.Editable;
                return false;
            }
        }

        public double ShowQty
        {
            // Both branches return Qty, so whether a transaction exists makes no difference to the
            // shown quantity.
            get { return (TheTransaction == null) ? Qty : (Qty); }
        }


        /// <summary>
        /// Flag that indicates we shouldn't respond to any events until the matching transaction that is being modified on the server
        /// gets sent back as an updated transaction object.
        /// </summary>
        public bool PendingModify
        {
            get { return _pendingModify; }
            set { _pendingModify = value; }
        }

        /// <summary>
        /// Flag that indicates if we should wait to receive the transaction back from the server for a newly placed order  (This should probably only occur
        /// on new transactions, not double and not on modified transactions.)
        /// </summary>
        public bool PendingTransmit
        {
            get { return _pendingTransmit; }
            set { _pendingTransmit = value; }
        }

        /// <summary>
		/// True/False if the transaction associated with this capsule has a filled timestamp
		/// </summary>
		public bool IsFilled
		{
            // MarkAsFilled starts at tick 0, and any nonzero stamp counts as filled; this class
            // never stamps it itself.
            get { return MarkAsFilled.Ticks != 0; }           
        }
        /// <summary>
        /// True/false if the transaction associated with this capsule is marked as errored
        /// </summary>
        public bool IsErrored
        {
            // Same rule as IsFilled, applied to MarkAsErrored.
            get { return MarkAsErrored.Ticks != 0; }            
        }
        /// <summary>
		/// This is true if the capsule is filled but still active, such as a market order for 100 that has filled 60 shares so far.
		/// </summary>
		public bool IsPartialFilled
        {
            get
            {
                // A capsule without a transaction is never partially filled; otherwise the
                // transaction's own flag is used.
                if (TheTransaction == null)
                    return false;
                return TheTransaction.IsPartialFill;
            }
		}
        public bool IsModify
        {
            get { return _isModify; }            
        }
        /// <summary>
        /// True if this is an older modify capsule that is going to be removed as soon as another instance of the same order is resent, is so we should not display it
        /// </summary>
		public bool IsOldCopy
        {
            get { return _isOldCopy; }            
        }
        /// <summary>
        /// True for capsules with no transaction or only a fake one, which is what Qty uses to
        /// decide whether RemainingQty tracks Qty.
        /// </summary>
        public bool IsClientOnly
        {
            get { return TheTransaction == null || TheTransaction is MTFakeTradeTransaction; }
        }

        /// <summary>
        /// Idempotent: repeated calls leave the flag set and do nothing else.
        /// </summary>
        public void MakeOldCopy()
        {
            if (!IsOldCopy) 
                _isOldCopy = true;            
        }
        public void RemoveOldCopy()
        {
            if (IsOldCopy)  
                _isOldCopy = false;            
        }
        /// <summary>
        /// Only a real change from non-modify to modify is logged, and only when logging level 10
        /// is enabled. The log carries the description and a stack trace so that the caller that
        /// made the change can be identified.
        /// </summary>
        public void MakeModify()
        {
            if (!IsModify)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine("ChartWindow.Trade.MakeModify - MAKING A CAPSULE MODIFY: " + GetDescription() + "\r\n\t STACKTRACE:\r\n" + MiscUtil.GetStackTrace(), "~INF~");
                _isModify = true;
            }
        }
        /// <summary>
        /// Mirror of MakeModify: clears the flag and logs only if it was actually set.
        /// </summary>
        public void RemoveModify()
        {
            if (IsModify)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine("ChartWindow.Trade.MakeModify - MAKING A CAPSULE NOT MODIFY: " + GetDescription() + "\r\n\t STACKTRACE:\r\n" + MiscUtil.GetStackTrace(), "~INF~");
                _isModify = false;
            }
        }

        /// <summary>
        /// Action is treated as flags; the capsule is buy-side when Action shares any bit with the
        /// four buy-type actions.
        /// </summary>
        public bool BuySide { get { return (Action & (OrderAction.Buy | OrderAction.Cover | OrderAction.BuyOpen | OrderAction.BuyClose)) > 0; } }
        /// <summary>
        /// Returns a descriptive text string for this specific capsule (not rounded).  This is used by the CapsuleEditWindowControl to display a description for crazy order types (as opposed to suing the lower UI)
        /// </summary>
        /// <returns></returns>
        public string GetCapsuleDescription()
        {
            // Passes the capsule's own Price and Price2 rather than the transaction's, so an
            // edited but unsent capsule describes its new prices.
            if (TheTransaction != null)
                return TheTransaction.GetDescription(this.Price, this.Price2);
            if (SubmitOrder != null)
                return SubmitOrder.GetDescription();
            return "";
        }
        /// <summary>
        /// Builds the text for one of three sources and may append a notional total, which is
        /// quantity times PositionPrice times the cost multiplier. The ShowTotal parameter is a
        /// mode: 0 or less adds no total, 2 gives a whole-number total with group separators, and
        /// any other positive value gives up to seven decimals.
        /// </summary>
        public string GetDescription(bool JustOneLine = false, int ShowTotal = 7)
        {
            DescriptionOptions options;
            options.JustOneLine = JustOneLine;
            StringBuilder sb = new StringBuilder();
            // IsModify is already false when the second test runs, so that test reduces to a
            // client-only capsule that has a submit order.
            if (IsModify)
            {
                sb.Append(GetCapsuleDescription());
            }
            else if ((IsClientOnly || IsModify) && SubmitOrder != null)
            {
                sb.Append(SubmitOrder.GetDescription());
            }
            else if (TheTransaction != null)
            {
                // A highlight order ID is passed only for multi-line descriptions of conditional
                // transactions. That also makes BuildTransactionDescription list the child
                // transactions and bold the matching one.
                sb.Append(BuildTransactionDescription(TheTransaction.RootOrder, !options.JustOneLine && TheTransaction.IsConditional? TheTransaction.OrderID : null, ref options));
            }
			if (ShowTotal > 0)
			{
				// Example: ShowQty 100 at PositionPrice 12.5 with a cost multiplier of 1 gives
				// 1250.
				double total = ((ShowQty) * PositionPrice);

			    if (TheTransaction != null)
			    {
			        total *= TheTransaction.CostMultiplier;
			    }
                else if (SubmitOrder != null)
                {
                    // A missing leg falls back to a multiplier of 1.0, so the total is plain
                    // quantity times price.
                    total *= SubmitOrder.GetLeg(-1)?.CostMultiplier ?? 1.0;
                }

                // Rounded to seven significant digits first so that floating-point noise such as
                // 1250.0000000001 does not reach the formatted text.
                total = MTUtil.RoundToSignificantDigits(total, 7);
				// Mode 2 rounds to two decimals and then formats with no decimal digits, so
				// 1234.567 prints as 1,235 in the application culture's group separator. Other
				// modes keep up to seven decimals, for example 1234.567.
				if (ShowTotal == 2)
				{
					total = Math.Round(total, 2);
					sb.Append(", Tot: " + total.ToString("###,###,###", MTSettings.AppCulture));
				}
				else
				{
                    total = MTUtil.RoundToSignificantDigits(total, 7);
                    sb.Append(", Tot: " + total.ToString("#0.#######", MTSettings.AppCulture));
                }
			}
            // The error line is put in front only for multi-line output, so one-line descriptions
            // never show it.
            if (IsErrored && !options.JustOneLine)
                sb.Insert(0, "ERROR: " + ErrorReason + "\r\n");
            return sb.ToString();
        }
        /// <summary>
        /// Carries the output options and is passed by ref through every level of the recursive
        /// BuildTransactionDescription.
        /// </summary>
        private struct DescriptionOptions
        {
            internal bool JustOneLine;
        }
        /// <summary>
        /// Describes one transaction as its description, then status, then average fill. When a
        /// highlight ID is given it also adds each child on its own line, recursively, with the
        /// node whose OrderID matches wrapped in bold tags.
        /// </summary>
        private static string BuildTransactionDescription(MTTradeTransaction trans, string highlightOrderID, ref DescriptionOptions options)
        {
            StringBuilder sb = new StringBuilder();
            // double.MinValue is passed for both prices, in place of the capsule prices that
            // GetCapsuleDescription supplies.
            sb.Append(trans.GetDescription(double.MinValue, double.MinValue));
            // One-line and highlighted output keep each transaction on a single line with " : ",
            // so children stay one per line; otherwise the status goes on a new line.
            if (options.JustOneLine || !string.IsNullOrWhiteSpace(highlightOrderID))
            {
                sb.Append(" : ");
            }
            else
                sb.AppendLine();
            sb.Append(trans.StatusDisplay);
            string fillDesc = trans.GetAvgFillDesc();
            if (!string.IsNullOrWhiteSpace(fillDesc))
            {
                sb.Append(", ");
                sb.Append(fillDesc);
            }
            // Children are only listed when a highlight ID is given; without one just the root
            // transaction is described.
            if (!string.IsNullOrWhiteSpace(highlightOrderID))
            {
                if (trans.OrderID == highlightOrderID)
                {
                    // Inserted before any children are appended, so only this node's own text is
                    // bolded.
                    sb.Insert(0, "<b>");
                    sb.Append("</b>");
                }
                if (trans.ChildTransactions != null)
                {
                    // Enumerates a snapshot of ChildTransactions, so the loop works on a fixed
                    // list.
                    List<MTTradeTransaction> children = new List<MTTradeTransaction>(trans.ChildTransactions);
                    foreach (MTTradeTransaction child in children)
                    {
                        sb.AppendLine();
                        sb.Append(BuildTransactionDescription(child, highlightOrderID, ref options));
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Trailing orders are measured from the parent capsule's PositionPrice when a parent
        /// exists; otherwise the given last price is returned unchanged.
        /// </summary>
        public double GetReferencePriceForTSTOP(double LastPrice, List<TradeCapsule> caps)
        {
            TradeCapsule p = FindCapParent(caps, this);
            if (p != null)
            {
                LastPrice = p.PositionPrice;
            }
            return LastPrice;
        }
        /// <summary>
        /// Finds the parent of this capsule through FindCapsuleParent, and also looks up that
        /// parent's own parent so that an OTA layer can be skipped.
        /// </summary>
        public TradeCapsule FindCapParent(List<TradeCapsule> caps, TradeCapsule cap)
        {
            MTTradeTransaction ptran = null;
            MTTradeTransaction gpTran = null;
            TradeCapsule _pParent = null;
            TradeCapsule _ggpParent = null;

            _pParent = FindCapsuleParent(caps, this);

            if (_pParent != null)
                _ggpParent = FindCapsuleParent(caps, _pParent);
            if (_pParent != null)
                ptran = _pParent.TheTransaction;
            if (_ggpParent != null)
                gpTran = _ggpParent.TheTransaction;

            //parent capsule is OTO and grandparent capsule is TRIGGER, use the grandparent instead
            if (ptran != null && !(ptran is MTFakeTradeTransaction))
            {
                // When the parent is a real OTA and the grandparent is a Trigger, the grandparent
                // becomes the reference instead; fake parents never cause this substitution.
                if (ptran.ConditionalType == OrderConditionalType.OTA && gpTran != null && gpTran.ConditionalType == OrderConditionalType.Trigger)
                {
                    _pParent = _ggpParent;
                }
            }
            return _pParent;
        }

        /// <summary>
        /// Two passes. The first looks for a conditional capsule that lists this capsule's order in
        /// AllChildTransactions and chooses a parent by the conditional type. The second falls back
        /// to direct ParentOrder or ChildTransactions links. Returns null when cap has no
        /// transaction or caps is null.
        /// </summary>
        internal static TradeCapsule FindCapsuleParent(List<TradeCapsule> caps, TradeCapsule cap)
        {
            TradeCapsule parent = null;
            // A grandparent whose status is Filled counts as absent, which changes the OTA case
            // below.
            bool hasGrandParent = cap.TheTransaction != null && cap.TheTransaction.ParentOrder != null && cap.TheTransaction.ParentOrder.ParentOrder != null;
            if (hasGrandParent)
                if (cap.TheTransaction.ParentOrder.ParentOrder.StatusID == OrderStatus.Filled)
                    hasGrandParent = false;
            if (cap.TheTransaction != null && caps != null)
            {
                TradeCapsule conditionalParent = null;
                TradeCapsule triggerParent = null;
                for (int i = 0; i < caps.Count; i++)
                {
                    if (caps[i].TheTransaction != null && caps[i].TheTransaction.IsConditional)
                    {
                        OrderConditionalType condType = caps[i].TheTransaction.ConditionalType;
                        if (caps[i].TheTransaction.AllChildTransactions != null)
                        {
                            for (int j = 0; j < caps[i].TheTransaction.AllChildTransactions.Count; j++)
                            {
                                MTTradeTransaction child = caps[i].TheTransaction.AllChildTransactions[j];
                                if (child.OrderID == cap.TheTransaction.OrderID)
                                {
                                    switch (condType)
                                    {
                                        case OrderConditionalType.OTA:
                                            // An OTA container without a live grandparent ends the
                                            // search with null, even if the second pass would have
                                            // found a direct parent.
                                            if (!hasGrandParent)
                                                return null;
                                            triggerParent = caps[i];
                                            break;
                                        case OrderConditionalType.OCA:
                                            conditionalParent = caps[i];
                                            break;
                                        case OrderConditionalType.Trigger:
                                            triggerParent = caps[i];
                                            break;
                                        // In a conjunction the first child's parent is the
                                        // conjunction capsule itself. Every later child is
                                        // anchored to the capsule that holds the first child's
                                        // order, and stays unanchored at this stage when no such
                                        // capsule exists.
                                        case OrderConditionalType.Conjunction:
                                            if (j == 0)
                                                triggerParent = caps[i];
                                            else
                                            {
                                                foreach (TradeCapsule other in caps)
                                                {
                                                    if (other.TheTransaction != null && other.TheTransaction.OrderID == caps[i].TheTransaction.AllChildTransactions[0].OrderID)
                                                    {
                                                        triggerParent = other;
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        case OrderConditionalType.OTOCA:
                                            triggerParent = caps[i];
                                            break;
                                    }
                                }
                            }
                        }
                        // A trigger-style parent takes priority over an OCA parent. Both variables
                        // live outside the loop, so once any capsule sets one, the search returns
                        // at the end of that capsule's children.
                        if (triggerParent != null)
                            conditionalParent = triggerParent;
                        if (conditionalParent != null)
                            return conditionalParent;
                    }
                }
                // Fallback pass: a capsule matches when its transaction is the very ParentOrder
                // object or lists this order among its ChildTransactions. The last match in the
                // list wins.
                for (int i = 0; i < caps.Count; i++)
                {
                    if (caps[i].TheTransaction != null && caps[i] != cap)
                    {
                        if (caps[i].TheTransaction == cap.TheTransaction.ParentOrder)
                        {
                            parent = caps[i];
                        }
                        if (caps[i].TheTransaction.ChildTransactions != null)
                        {
                            List<MTTradeTransaction> children = new List<MTTradeTransaction>(caps[i].TheTransaction.ChildTransactions);
                            foreach (MTTradeTransaction child in children)
                                if (child.OrderID == cap.TheTransaction.OrderID)
                                {
                                    parent = caps[i];
                                }
                        }
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// Calculates the PositionPrice, which is where on the chart this capsule will actually be drawn according to what the PriceType is.  If the price is relative to the market
        /// (i.e. ABOVE, BELOW, MARKET) then we need to give it a LastPrice so it knows where to position it.  The LastPrice is used along with the Capsule.Price and Capsule.PriceType
        /// to calculate the Capsule.PositionPrice
        /// </summary>
        public void CalcPositionPrice(List<TradeCapsule> caps, double CurrentPrice, double AdjustedCurrentPrice, double TickInc, bool IsBeingPlaced)
        {
            //if this is a pegged order, don't calc it here
            if (Peg != PricePegMode.None)
                return;

            // Pegged capsules have already returned above. _offsetByParent starts true and decides
            // whether relative order types are placed by offsetting from the reference price or,
            // for live orders, taken from the server's StopPrice.
            bool _offsetByParent = true;
            // Marks the types whose Price holds a distance, percent or tick count rather than an
            // absolute price.
            bool hasPrice2 = false;
            switch (OrderType)
            {
                case OrderType.TStopTick:
                case OrderType.TrailLimit:
                case OrderType.TStopPT:
                case OrderType.LimitTicks:
                case OrderType.TStopLimit:
                    hasPrice2 = true;
                    break;
            }
            bool _parentInShow = false;
            // The parent found here supplies the reference price; a real transaction with no
            // parent is never offset from a parent.
            TradeCapsule _parent = FindCapParent(caps, this);

            MTTradeTransaction _parentTran = _parent == null ? null : _parent.TheTransaction;
            _parentInShow = _parentTran != null;

            if (_parent == null)
            {
                if (TheTransaction != null && !(TheTransaction is MTFakeTradeTransaction))
                    _offsetByParent = false;
            }

            // For fake transactions the limit offset is preferred over the absolute limit price;
            // the result is used only to set Price2 of a TStopLimit being placed.
            double linkedTransPrice = 0.0;
            if (TheTransaction != null && TheTransaction is MTFakeTradeTransaction)
            {
                if ((TheTransaction as MTFakeTradeTransaction).LimitOffsetValue != 0)
                    linkedTransPrice = (TheTransaction as MTFakeTradeTransaction).LimitOffsetValue;
                else
                    linkedTransPrice = (TheTransaction as MTFakeTradeTransaction).LimitPrice;
            }
            // Both branches replace CurrentPrice and AdjustedCurrentPrice with the parent's
            // PositionPrice, so children are measured from the parent's line rather than from the
            // market.
            if (hasPrice2 && !IsBeingPlaced)
            {
                if (_parent != null)
                {
                    AdjustedCurrentPrice = _parent.PositionPrice;
                    CurrentPrice = AdjustedCurrentPrice;
                }
                // For relative types of live orders that are plain or OTA children and not
                // modifies, the server's stop price is used instead of an offset; fake
                // transactions still offset.
                if (TheTransaction == null)
                    _offsetByParent = true;
                else if (!IsModify && (TheTransaction.ConditionalType == OrderConditionalType.None || TheTransaction.ConditionalType == OrderConditionalType.OTA))
                {
                    if (TheTransaction is MTFakeTradeTransaction)
                        _offsetByParent = true;
                    else
                        _offsetByParent = false;
                }
                else
                {
                    if ((TheTransaction.ConditionalType == OrderConditionalType.None || (TheTransaction.ConditionalType == OrderConditionalType.OTA && (TheTransaction is MTFakeTradeTransaction))))
                    {
                        _offsetByParent = true;
                    }
                }
                // A modify never offsets here, so when not placing, TStopTick, TrailLimit and
                // TStopLimit take Price from AdjustedCurrentPrice, while TStopPT and LimitTicks
                // use CurrentPrice.
                if (IsModify)
                    _offsetByParent = false;
            }
            else
            {
                if (_parent != null)
                {
                    AdjustedCurrentPrice = _parent.PositionPrice;
                    CurrentPrice = AdjustedCurrentPrice;
                }

                if (TheTransaction == null)
                    _offsetByParent = true;
                else if (TheTransaction is MTFakeTradeTransaction)
                {
                    // Fake conditional transactions other than OTA offset only when a parent
                    // capsule was found.
                    if (TheTransaction.ConditionalType == OrderConditionalType.None || TheTransaction.ConditionalType == OrderConditionalType.OTA)
                        _offsetByParent = true;
                    else
                    {

                        if (_parentInShow == false)
                        {
                            _offsetByParent = false;
                        }
                        else
                        {
                            _offsetByParent = true;
                        }
                    }
                }
            }
            // Placement pass: relative types use the absolute value of Price, and only the exact
            // Buy and Sell actions move the position. Any other action, such as a cover, leaves
            // PositionPrice as it was.
            if (IsBeingPlaced)
            {                
                switch (OrderType)
                {
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                        PositionPrice = CurrentPrice;
                        break;

                    case OrderType.TStopTick:
                    case OrderType.TrailLimit:
                    case OrderType.TStopLimit:
                        // Example: AdjustedCurrentPrice 100 and Price 1.5 put a Buy trailing stop
                        // at 101.5 and a Sell at 98.5.
                        if (_offsetByParent)
                        {
                            if (Action == OrderAction.Buy)
                                PositionPrice = AdjustedCurrentPrice + Math.Abs(Price);
                            else if (Action == OrderAction.Sell)
                                PositionPrice = AdjustedCurrentPrice - Math.Abs(Price);
                        }
                        
                        // A TStopLimit being placed takes its second price from the linked fake
                        // transaction's limit offset or limit price.
                        if (OrderType == OrderType.TStopLimit)
                            Price2 = linkedTransPrice;
                        break;
                    case OrderType.TStopPT:
                        // Percent offset from CurrentPrice: at 50 with Price 2, a Buy goes to 51
                        // and a Sell to 49.
                        if (_offsetByParent)
                        {
                            if (Action == OrderAction.Buy)
                                PositionPrice = CurrentPrice * (1 + Math.Abs(Price) / 100.0);
                            else if (Action == OrderAction.Sell)
                                PositionPrice = CurrentPrice * (1 - Math.Abs(Price) / 100.0);
                        }
                        break;
                    case OrderType.LimitTicks:
                        // Tick offset: CurrentPrice 100 with TickInc 0.25 and Price 4 puts a Buy
                        // at 101 and a Sell at 99.
                        if (_offsetByParent)
                        {
                            if (Action == OrderAction.Buy)
                                PositionPrice = CurrentPrice + TickInc * Price;
                            else if (Action == OrderAction.Sell)
                                PositionPrice = CurrentPrice - TickInc * Price;
                        }
                        break;
                    case OrderType.StopLimit:
                    case OrderType.Pegged:
                        // IsBeingPlaced is always true inside this branch, so StopLimit and Pegged
                        // behave like the default.
                        if (IsBeingPlaced)
                            PositionPrice = Price;
                        break;
                    default:
                        PositionPrice = Price;
                        break;
                }
            }
            else
            {
                switch (OrderType)
                {
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                        PositionPrice = CurrentPrice;
                        break;
                    
                    case OrderType.TStopTick:
                    case OrderType.TrailLimit:
                    case OrderType.TStopLimit:
                        // Live, non-offset, non-modify orders show the server's nonzero StopPrice.
                        // Otherwise Price is added or subtracted without Math.Abs, unlike the
                        // placement pass, so a negative Price moves the line the other way.
                        if (!_offsetByParent && TheTransaction != null && TheTransaction.StopPrice != 0 && !IsModify)
                        {
                            PositionPrice = TheTransaction.StopPrice;
                        }
                        else if (Action == OrderAction.Buy)
                            PositionPrice = AdjustedCurrentPrice + Price;
                        else if (Action == OrderAction.Sell)
                            PositionPrice = AdjustedCurrentPrice - Price;
                        break;
                    case OrderType.TStopPT:
                        if (!_offsetByParent && TheTransaction != null && TheTransaction.StopPrice != 0 && !IsModify)
                        {
                            PositionPrice = TheTransaction.StopPrice;
                        }
                        else if (Action == OrderAction.Buy)
                            PositionPrice = CurrentPrice * (1 + Price / 100.0);
                        else if (Action == OrderAction.Sell)
                            PositionPrice = CurrentPrice * (1 - Price / 100.0);
                        break;                    
                    case OrderType.LimitTicks:
                        if (!_offsetByParent && TheTransaction != null && TheTransaction.StopPrice != 0 && !IsModify)
                        {
                            PositionPrice = TheTransaction.StopPrice;
                        }
                        else if (Action == OrderAction.Buy)
                            PositionPrice = CurrentPrice + TickInc * Price;
                        else if (Action == OrderAction.Sell)
                            PositionPrice = CurrentPrice - TickInc * Price;
                        break;
                    case OrderType.StopMarket:
                    case OrderType.StopLimit:
                    case OrderType.Pegged:
                        // Stop types use the transaction's nonzero StopPrice unless this is a
                        // modify, whose edited Price must be shown instead.
                        if (TheTransaction != null && TheTransaction.StopPrice != 0 && !IsModify)
                            PositionPrice = TheTransaction.StopPrice;
                        else
                            PositionPrice = Price;
                        break;
                    default:
                            // Limit-style types take the live order's nonzero LimitPrice. Fake
                            // transactions and modifies always show the capsule's own Price.
                            if (TheTransaction != null && (TheTransaction is MTFakeTradeTransaction == false) && TheTransaction.LimitPrice != 0 && !IsModify)
                                PositionPrice = TheTransaction.LimitPrice;
                            else
                                PositionPrice = Price;
                        break;
                }
            }

            // A filled capsule with a transaction is drawn at the fill price, overriding
            // everything above; a zero FilledPrice is ignored by the setter.
            if (IsFilled)
                if (TheTransaction != null)
                    PositionPrice = TheTransaction.FilledPrice;
        }

        /// <summary>
        /// Inverse of CalcPositionPrice: turns the current PositionPrice back into Price. For fake
        /// transactions it also writes the stop, trailing and limit values into the transaction.
        /// For other capsules only Price changes.
        /// </summary>
        public void CalcPriceFromPosition(
            double Last,
            double TickSize,
            List<TradeCapsule> caps = null)
        {
            if (TheTransaction != null && TheTransaction is MTFakeTradeTransaction)
            {
                switch (OrderType)
                {
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                        break;

                    case OrderType.TStopTick:
                    case OrderType.TrailLimit:
                    case OrderType.TStopLimit:
                            // When caps is given, the reference moves from Last to the parent
                            // capsule's position, matching how CalcPositionPrice measured the
                            // offset.
                            if (caps != null) Last = GetReferencePriceForTSTOP(Last, caps);
                            TheTransaction.StopPrice = PositionPrice;
                        // The distance is stored as StopPrice, TrailingParam and Price: reference
                        // 100 and position 98.5 give 1.5.
                        TheTransaction.StopPrice = Math.Abs(Last - PositionPrice);
                            TheTransaction.TrailingParam = Math.Abs(Last - PositionPrice);
                        Price = TheTransaction.StopPrice;
                        break;
                    case OrderType.TStopPT:
                            if (caps != null) Last = GetReferencePriceForTSTOP(Last, caps);
                            TheTransaction.StopPrice = PositionPrice;
                        TheTransaction.StopPrice = Math.Abs(Last - PositionPrice);
                            // Expressed as a percent of the reference: reference 50 and position
                            // 49 give 2.
                            TheTransaction.TrailingParam = 100.0 * Math.Abs(Last - PositionPrice) / Last;
                            Price = 100.0 * Math.Abs(Last - PositionPrice) / Last;
                        break;
                    case OrderType.LimitTicks:
                            TheTransaction.StopPrice = PositionPrice;
                            TheTransaction.StopPrice = Math.Abs(Last - PositionPrice);
                            // Expressed in ticks without rounding: |100 - 101| / 0.25 gives 4, and
                            // a position off the tick grid gives a fractional count.
                            TheTransaction.TrailingParam = Math.Abs(Last - PositionPrice) / TickSize;
                            Price = Math.Abs(Last - PositionPrice) / TickSize;
                        break;
                    case OrderType.StopMarket:
                    case OrderType.StopLimit:
                    case OrderType.Pegged:
                        // Stop-style fake orders get StopPrice from the position and LimitPrice
                        // from Price2.
                        TheTransaction.StopPrice = PositionPrice;
                        Price = PositionPrice;
                        TheTransaction.LimitPrice = Price2;
                        break;
                    default:
                        TheTransaction.LimitPrice = PositionPrice;
                        Price = PositionPrice;
                        break;
                }
            }
            else
            {
                // No parent lookup here, so trailing distances are measured from Last itself.
                // StopMarket and StopLimit fall to the default and take PositionPrice directly.
                switch (OrderType)
                {
                    case OrderType.Market:
                    case OrderType.MOC:
                    case OrderType.MOO:
                        break;

                    case OrderType.TStopTick:
                    case OrderType.TrailLimit:
                    case OrderType.TStopLimit:
                        // Same distance rule as the fake branch, but only Price is updated.
                        Price = Math.Abs(Last - PositionPrice);
                        break;
                    case OrderType.TStopPT:
                        Price = 100.0 * Math.Abs(Last - PositionPrice) / Last;
                        break;
                    case OrderType.LimitTicks:
                        Price = Math.Abs(Last - PositionPrice) / TickSize;
                        break;
                    default:
                        Price = PositionPrice;
                        break;
                }
            }
        }

        /// <summary>
        /// Applies a drag to NewPrice by rewriting Price or Price2; PositionPrice is left for
        /// CalcPositionPrice to recompute. For child orders the reference CurrentPrice becomes the
        /// parent capsule's position unless that parent is an OTA.
        /// </summary>
        public void ModifyToNewPositionPrice(List<TradeCapsule> caps, double NewPrice,
                    double CurrentPrice, bool DraggingStopLimitPrice, bool DraggingCapsule, double TickSize)
        {

            // caps must be non-null whenever the transaction has a parent order, because Count is
            // read without a null check.
            if (TheTransaction != null && TheTransaction.ParentOrder != null)
            {
                for (int i = 0; i < caps.Count; ++i)
                {
                    if (caps[i].TheTransaction != null)
                    {
                        if (caps[i].TheTransaction == TheTransaction.ParentOrder)
                        {
                            if (caps[i].TheTransaction.ConditionalType != OrderConditionalType.OTA)
                                CurrentPrice = caps[i].PositionPrice;
                            break;
                        }
                        // Real transactions may also match their parent by OrderID. The loop stops
                        // at the first match in either test, even when that parent is an OTA and
                        // CurrentPrice stays unchanged.
                        if (!(TheTransaction is MTFakeTradeTransaction) && caps[i].TheTransaction.OrderID == TheTransaction.ParentOrder.OrderID)
                        {
                            if (caps[i].TheTransaction.ConditionalType != OrderConditionalType.OTA)
                                CurrentPrice = caps[i].PositionPrice;
                            break;
                        }
                    }
                }
            }

            // Capsules that cannot be drag-edited ignore the drag entirely.
            if (CanDragEditPrice)
            {
                if (DraggingStopLimitPrice)
                {
                    // A TStopLimit keeps its limit as an offset from the stop line, for example
                    // stop at 100 and drag to 99.5 give Price2 -0.5; other types store the
                    // absolute price.
                    if (OrderType == OrderType.TStopLimit)
                        Price2 = NewPrice - PositionPrice;
                    else
                        Price2 = NewPrice;
                }
                else
                {
                    switch (OrderType)
                    {
                        case OrderType.TStopTick:
                        case OrderType.TrailLimit:
                            // Trailing types store the distance from the reference price, so
                            // dragging above or below gives the same positive value.
                            Price = Math.Abs(NewPrice - CurrentPrice);
                            break;
                        case OrderType.TStopPT:
                            Price = Math.Abs(CurrentPrice - NewPrice) * 100.0 / CurrentPrice;
                            break;
                        case OrderType.LimitTicks:
                            // Rounded to whole ticks: |100 - 100.6| / 0.25 is 2.4, which stores 2.
                            Price = Math.Round(Math.Abs(CurrentPrice - NewPrice) / TickSize);
                            break;
                        case OrderType.StopLimit:
                        case OrderType.Pegged:
                            // Dragging the whole capsule keeps the stop-to-limit spread: Price 10
                            // and Price2 9.8 dragged to 11 become 11 and 10.8. Dragging only the
                            // price line moves Price alone.
                            if (DraggingCapsule)
                            {
                                double diff = Price - Price2;
                                Price = NewPrice;
                                Price2 = NewPrice - diff;
                            }
                            else
                                Price = NewPrice;
                            break;
                        // Both branches store the absolute distance from the reference price.
                        case OrderType.TStopLimit:
                            if (DraggingCapsule)
                            {
                                Price = Math.Abs(NewPrice - CurrentPrice);
                            }
                            else
                                Price = Math.Abs(NewPrice - CurrentPrice);
                            break;
                        default:
                            Price = NewPrice;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares SubmitOrder, TheTransaction and other
        /// reference fields with this capsule and copies the flags and rectangles; only the unique
        /// ID is made new.
        /// </summary>
        public TradeCapsule Copy()
        {
            TradeCapsule cap = (TradeCapsule)this.MemberwiseClone();
            Peg = PricePegMode.None;
            cap.SetNewUniqueID();
            return cap;
        }
        public void SetNewUniqueID()
        {
            UniqueID = idcounter++;
        }

        /// <summary>
        /// Returns a copy of the current capsule that can be used for the top/old modify capsule that
        /// is created after the order is first modified before the modification is acknowledge by
        /// a return transaction
        /// </summary>
        /// <returns></returns>
        public TradeCapsule MakeModifyCopy()
        {
            // The clone gets its own Order through CopyDef plus the client, order and
            // target-account IDs, so edits to it do not change this capsule's submit order.
            TradeCapsule cap = Copy();
            if (SubmitOrder != null)
            {
                cap.SubmitOrder = new Order();
                SubmitOrder.CopyDef(cap.SubmitOrder);
                cap.SubmitOrder.ClientOrderID = SubmitOrder.ClientOrderID;
                cap.SubmitOrder.OrderID = SubmitOrder.OrderID;
                cap.SubmitOrder.TargetAccountID = SubmitOrder.TargetAccountID;
            }
            // TheTransaction is still shared with the clone, so clearing ModifiedOrderType here
            // affects both capsules.
            if (TheTransaction != null)
                TheTransaction.ModifiedOrderType = 0;
            cap.MakeModify();
            cap.RemoveOldCopy();
            // The copy starts as a modify that is not yet sent and not marked as an old copy.
            cap.IsUnsentModify = true;
            return cap;
        }

        /// <summary>
        /// Resets Submitted to its default so WasSentAndCannotBeMoved becomes false at once.
        /// </summary>
        public void MakeMoveable()
        {
            Submitted = new DateTime();
        }
        public bool WasSentAndCannotBeMoved
        {
            get
            {
                // True for up to 30 seconds after Submitted: an order stamped 10 seconds ago gives
                // 10 × 10,000,000 ticks, which is within 300,000,000. An unset Submitted is far
                // outside the window.
                return (System.DateTime.Now - Submitted).Ticks <= (SENT_ORDER_TIMEOUT * TimeSpan.TicksPerSecond);
            }
        }

        // Rectangles representing areas of the capsule used to draw and determine where the mouse is
        public Rectangle RPill;
		public Rectangle RLeft;
        public Rectangle RPillInflated;
        public Rectangle RTransmit;
        public Rectangle RCancel;
        public Rectangle RInfo;
        public Rectangle RPeg;
        public Rectangle RMove;
        public Rectangle RQty;
        public Rectangle RPrice;
        public Rectangle REnter;
        public Rectangle RFilled;
        public Rectangle ROrderType;
		public Rectangle RLine;
        public Rectangle RLine2;

        public bool IsDragged = false;
        public int Shifted = 0;

        public bool ButtonShowing = false;
        public bool HoverCancel = false;
        public bool HoverInfo = false;
        public bool HoverPeg = false;
        public bool HoverTransmit = false;
        public bool HoverMove = false;
        public bool HoverEnter = false;
        public bool UnTouched;
        public bool PendingCancel;
        public Rectangle OldRPill = Rectangle.Empty;

		public bool IsNew = true;
        /// <summary>
        /// Set by MakeModifyCopy on the copy it returns.
        /// </summary>
        public bool IsUnsentModify = false;

    }
}
