using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.ComponentModel;

namespace PRIRONOR.Trading
{
    [Flags]
    public enum AccountType
    {
        None = 0,
        Cash = 1,
        Margin = 2,
        Short = 4,
        DivInterest = 8
    }

    /// <summary>
    /// Integer enum of types of Immutable Activity for an order...these can still be canceled several ways.
    /// THIS IS JUST A VIEW LAYER ABSTRACTION, not a 1:1 mapping of status reason strings.
    /// </summary>
    public enum ActivityType : long
    {
        /// <summary>
        /// Fill/Execution updates.
        /// </summary>
        [Description("Broken Trade")]
        BrokenTrade = 0x1L,

        [Description("Manual Execution")]
        ManualExecution = 0x2L,

        [Description("Order Activated")]
        OrderActivation = 0x4L,

        [Description("Modify Requested")]
        OrderCancelReplaceRequest = 0x8L,

        [Description("Cancel Requested")]
        OrderCancelRequest = 0x10L,

        [Description("Order Placed")]
        OrderEntryRequest = 0x20L,

        [Description("Partial Fill")]
        OrderPartialFill = 0x40L,

        [Description("REJECTED")]
        OrderRejection = 0x80L,

        [Description("TOO LATE TO CANCEL")]
        TooLateToCancel = 0x100L,

        [Description("Filled")]
        OrderFill = 0x200L,

        [Description("Canceled")]
        UROUT = 0x400L,

        [Description("Modified")]
        Replaced = 0x800L,

        [Description("New Order Submitted")]
        NewOrderSent = 0x1000L,

        [Description("Modify Order Submitted")]
        ModifyOrderSent = 0x2000L,

        [Description("Cancel Order Submitted")]
        CancelOrderSent = 0x4000L,

        [Description("Expired")]
        Expired = 0x8000L,

        [Description("Transfer")]
        Transfer = 0x10000L,

        [Description("Locate")]
        Locate = 0x20000L,

        None = 0L,
        /// <summary>
        /// Composite masks used to match a whole class of activity. Test them with a bitwise AND
        /// against nonzero, not with equality.
        /// </summary>
        AllFills = OrderFill | OrderPartialFill,
        AllRequests = NewOrderSent | ModifyOrderSent | CancelOrderSent,
        AllRequestsAck = OrderCancelReplaceRequest | OrderCancelRequest | OrderEntryRequest,
    }

    /// <summary>
    /// Used to tell the broker some design for how to handle
    /// cancel requests sent with a cancelAll when either side (new or modify) fail.
    /// </summary>
    public enum CancelFirstType
    {
        /// <summary>
        /// Attempt to process all commands regardless of what fails.
        /// </summary>
        None,

        /// <summary>
        /// Attempt to send any modify requests first, then cancels of things that failed a modify request.
        /// New requests that fail should simply fail.
        /// </summary>
        Buys,

        /// <summary>
        /// Attempt to send modify requests first, then cancels of things that failed a modify request.
        /// New order requests that fail should simply fail.
        /// </summary>
        Sells,

        /// <summary>
        /// Fail if we could not stop all modified commands first, new commands result in simple failure.
        /// </summary>
        Stops,

        /// <summary>
        /// Fail if we cannot stop all modified buy commands first, new commands result in simple failure.
        /// </summary>
        BuyStops,

        /// <summary>
        /// Fail if cannot stop all modified sell commands first, new commands result in simple failure.
        /// </summary>
        SellStops,

        /// <summary>
        /// Fail if we cannot stop all modified commands first.
        /// </summary>
        All,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        DoNotCancel = None,
        Both = All,
        CancelAll = All,
        CancelAllThenSend = All,
        CancelBuys = Buys,
        CancelBuysThenSend = Buys,
        CancelSells = Sells,
        CancelSellsThenSend = Sells,
        CancelStops = Stops,
        CancelStopsThenSend = Stops,
        CancelBuyStops = BuyStops,
        CancelBuyStopsThenSend = BuyStops,
        CancelSellStops = SellStops,
        CancelSellStopsThenSend = SellStops,
    }

    /// <summary>
    /// Pending orders and Open orders.
    /// </summary>
    public enum CapsuleType
    {
        /// <summary>
        /// Capsule for non-sent local command.
        /// </summary>
        Unsent = 1,

        /// <summary>
        /// Capsule for an order considered 'open' at the broker
        /// </summary>
        Open = 2,

        /// <summary>
        /// All is Unsent | Open (1 | 2), so it works as a mask even though the enum is not marked
        /// Flags.
        /// </summary>
        All = 3,

        // Other spellings used by the program's files (aliases).
        CAPS = Unsent,
        ORDERS = Open,
        None = 0,
        // Other spellings used by the program's files (aliases).
        ActiveCapsules = Open,
        SubCapsule = All,
    }

    /// <summary>
    /// Delegate which locates a proper trade command processor for a given command.
    /// </summary>
    public delegate IBaseStreamer GetTradeStreamerHandler(string AccountKey, bool OnlyInitialized, bool TempIfNew);
}
