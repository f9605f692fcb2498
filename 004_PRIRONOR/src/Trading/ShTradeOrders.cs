using PRIRONOR.Util;
using System;
using System.ComponentModel;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Order actions... you really can't define a single action for a multi-leg order.
    /// </summary>
    [Flags]
    public enum OrderAction
    {
        /// <summary>
        /// Composite masks are declared before their members, which C# allows. They test a leg's
        /// side with a bitwise AND.
        /// </summary>
        None = 0,

        [Description("ALL BUYS")]
        AllBuys = Buy | Cover | BuyClose | BuyOpen,

        [Description("ALL SELLS")]
        AllSells = Sell | Short | SellClose | SellOpen,

        [Description("BUY")]
        Buy = 0x01,

        [Description("SELL")]
        Sell = 0x02,

        [Description("SHORT")]
        Short = 0x04,
        
        [Description("COVER")]
        Cover = 0x08,

        /// <summary>
        /// Has no Description, so a description lookup falls back to the member name, spelled as it
        /// is.
        /// </summary>
        Excercise = 0x10,

        [Description("BUY to OPEN")]
        BuyOpen = 0x20,

        [Description("SELL to CLOSE")]
        SellClose = 0x40,

        [Description("BUY to CLOSE")]
        BuyClose = 0x80,

        [Description("SELL to OPEN")]
        SellOpen = 0x100,

        [Description("EXCHANGE")]
        Exchange = 0x200,

        [Description("FLATTEN")]
        Flatten = 0x400,

        [Description("REVERSE")]
        Reverse = 0x800,

        [Description("LASTOPEN")]
        LastOpen = 0x1000,

        // Other spellings used by the program's files (aliases): the cancel-all choices name the
        // buy side, the sell side or both.
        BUY = Buy,
        SELL = Sell,
        CancelBuy = AllBuys, CancelBuyOVRIDE = AllBuys, CancelOpenBuyLimit = AllBuys,
        CancelSell = AllSells, CancelSellOVRIDE = AllSells, CancelOpenSellLimit = AllSells,
        Both = AllBuys | AllSells, NOT_SET = AllBuys | AllSells, Cancellable = AllBuys | AllSells,
    }

    /// <summary>
    /// Special enum categorizing popular complex option orders.
    /// </summary>
    [Flags]
    public enum OrderComplexOptionType : long
    {
        /// <summary>
        /// Plain orders.
        /// </summary>
        None = 0x0L,

        /// <summary>
        /// User manually created.
        /// </summary>
        Custom = 0x1L,

        CoveredCall = 0x2L,
        
        Vertical = 0x4L,    

        Back_Ratio = 0x8L,

        Calendar= 0x10L,

        Diagonal = 0x20L,
        
        Straddle = 0x40L,

        Strangle = 0x80L,

        Collar_Synthetic = 0x100L,

        Butterfly = 0x200L,

        Condor = 0x400L,

        Iron_Condor = 0x800L,

        Vertical_Roll = 0x1000L,

        Collar_With_Stock = 0x2000L,

        Double_Diagonal = 0x4000L,

        Unbalanced_Butterfly = 0x8000L,

        Unbalanced_Condor = 0x10000L,

        Unbalanced_Iron_Condor = 0x20000L,

        Unbalanced_Vertical_Roll = 0x40000L,
    }

    /// <summary>
    /// Special logical designations for how orders are related in relation to one another.
    /// </summary>
    [Flags]
    public enum OrderConditionalType
    {
        /// <summary>
        /// LongDescription is used here rather than Description, so lookups that read only
        /// Description find nothing for these members.
        /// </summary>
        None = 0,

        [LongDescription("One Cancels Another")]
        OCA = 0x01,

        [LongDescription("One Triggers Another")]
        OTA = 0x02,

        [LongDescription("One Triggers Two")]
        OTT = 0x04,

        [LongDescription("One Triggers (One Cancels Another)")]
        OTOCA = 0x08,

        [LongDescription("One Triggers Another Triggers Another")]
        OTOTA = 0x10,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        NONE = None,
    }

    /// <summary>
    /// How the Limit/Stop price should be interpreted by the broker and what it actually means in terms of the current Bid and Ask state.
    /// </summary>
    [Flags]
    public enum OrderPriceType
    {
        /// <summary>
        /// No special designation, price just means exactly what it is.
        /// </summary>
        [Description("")]
        None = 0,

        [Description("%")]
        OffsetPercent = 0x01,

        [Description("pt")]
        OffsetPoints = 0x02,

        [Description("tk")]
        OffsetTicks = 0x04,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        NONE = None,
    }

    /// <summary>
    /// How we should evaluate a broker replied adjustment shares and round that to a whole share amount.
    /// </summary>
    public enum OrderQtyRounding
    {
        /// <summary>
        /// Round to next lowest whole number..
        /// like 4.5 - > 4
        /// </summary>
        [Description("Down To Nearest")]
        DownTo,

        /// <summary>
        /// Round to the next highest whole number...
        /// like 4.5 -> 5
        /// </summary>
        [Description("Up To Nearest")]
        UpTo,

        /// <summary>
        /// Round to nearest whole number using standard Math logic.
        /// 6.4 => 6, 6.5=>7, 6.79 => 7
        /// </summary>
        [Description("To Nearest")]
        Nearest
    }

    /// <summary>
    /// Special instructions to add to the intended order submitted.
    /// </summary>
    [Flags]
    public enum OrderSpInstructions
    {
        None = 0,

        /// <summary>
        /// All or nothing order.
        /// </summary>
        AON = 0x01,

        /// <summary>
        /// Fill or Kill Order
        /// </summary>
        FOK = 0x02,

        /// <summary>
        /// Do Not Reduce
        /// </summary>
        DNR = 0x04,

        /// <summary>
        /// Only show the order to the market
        /// </summary>
        Hidden = 0x08,

        /// <summary>
        /// Make this an always maker trade and never a taker in the transition of shares
        /// </summary>
        PostOnly = 0x10,

        /// <summary>
        /// Anoymous order.
        /// </summary>
        Anon = 0x20,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        NONE = None,
    }

    /// <summary>
    /// Status codes for an Order..each CommadID will have a unique value of this type, it is also broken down to integer words as well as abstract bit codes.
    /// </summary>
    [Flags]
    public enum OrderStatus : long
    {
        /// <summary>
        /// This order has been established and accepted somewhere, it is out for routing or at the EX and not dead...and it is not Wait In Queue
        /// </summary>
        [Description("Open")]
        Open = 0x1,

        /// <summary>
        /// System received this and assigned it a broker side ID.
        /// </summary>
        [Description("Received")]
        Received = 0x2,

        /// <summary>
        /// This order needs the trader to confirm that they are OK to submit this order, this only occurs when trader lvl1 fat finger occurs...can have alternate setups.
        /// </summary>
        [Description("Review/Replace")]
        ReviewRelease = 0x4,

        /// <summary>
        /// This order is WIQ or still being negotiated at the broker level and neither on the EX or Listed. It is a broker level holding queue...the EX Held Shares don't reflect it yet.
        /// </summary>
        [Description("Pending")]
        Pending = 0x8,

        /// <summary>
        /// PendingCancel and PendingReplace are counted in AllOpen, so an order awaiting a cancel
        /// still shows as open.
        /// </summary>
        [Description("Pending Cancel")]
        PendingCancel = 0x10,

        /// <summary>
        /// This order will never trade again.  It is dead.
        /// </summary>
        [Description("Canceled")]
        Canceled = 0x20,

        /// <summary>
        /// Something about this order is illegal or disallowed at the Broker level.  It will always be Dead.  It may actually be lvl2 filtered and still be able to trade.
        /// </summary>
        [Description("Rejected")]
        Rejected = 0x40,

        /// <summary>
        /// Replace is happening in UTC before market Open
        /// </summary>
        [Description("Pending Replace")]
        PendingReplace = 0x80,

        /// <summary>
        /// Order was replaced.
        /// </summary>
        [Description("Replaced")]
        Replaced = 0x100,

        [Description("Expired")]
        Expired = 0x200,

        /// <summary>
        /// Full order fill.
        /// </summary>
        [Description("Filled")]
        Filled = 0x400,

        [Description("Suspended")]
        Suspended = 0x800,

        /// <summary>
        /// This is not a state but an indicator that a user marked the order
        /// as manually submitted for some reason.
        /// </summary>
        [Description("Open")]
        Custom = 0x100000,

        /// <summary>
        /// DUMMY is bit 31. It fits in this long as a positive value and belongs only to
        /// AllComplete.
        /// </summary>
        DUMMY = 0x80000000,

        [Description("")]
        None = 0x0,

        // IN SERVICE OR WORKING ON A DESK STATE
        AllOpen = Open | Received | ReviewRelease | Pending | Suspended | PendingCancel | PendingReplace,

        // THIS ORDER IS FINISHED...NO ACTIONS VALID
        AllCanceled = Expired | Rejected | Replaced | Canceled,
        /// <summary>
        /// A Filled order is complete rather than canceled. Replaced counts as finished even though
        /// a successor order exists.
        /// </summary>
        AllComplete = DUMMY | Filled,

        // THIS ORDER IS SOMETHING ELSE
        AllOther = Custom
    }

    /// <summary>
    /// Time in force instructions... determine when and why an order is expired based on time.
    /// </summary>
    [Flags]
    public enum OrderTimeInForce
    {
        None = 0,

        Day = 0x01,

        GTC = 0x02,

        [Description("Day+Ext")]
        Day_ext = 0x04,

        [Description("GTC+Ext")]
        GTC_ext = 0x08,

        GTD = 0x10,

        [Description("GTD+Ext")]
        GTD_ext = 0x20,

        MOC = 0x40,

        [Description("Ext. AM")]
        AM = 0x80,

        [Description("Ext. PM")]
        PM = 0x100,

        IOC = 0x200,

        Custom = 0x400,

        [Description("Day*")]
        Day_During = 0x800,

        // Other spellings used by the program's files (aliases).
        NONE = None,
        Unknown = None,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        DAY = Day,
        Gtd = GTD,
    }

    /// <summary>
    /// Order types... 
    /// Limit Orders need a Limit Price
    /// Stop orders need a Stop price
    /// Mixture of bothh need a stop and limit price
    /// all orders are defined by at least 1 type.
    /// 
    /// will want implementations to mixture with theier own name and value assigned bits
    /// </summary>
    [Flags]
    public enum OrderType : ulong
    {
        None = 0x0UL,
        Market = 0x1UL,
        Limit = 0x2UL,

        [Description("Stop Market")]
        StopMarket = 0x4UL,

        [Description("Stop Limit")]
        StopLimit = 0x8UL,

        [Description("T-Stop")]
        TStop = 0x10UL,

        [Description("T-Stop $")]
        TStopDLR = 0x20UL,

        [Description("T-Stop %")]
        TStopPT = 0x40UL,

        [Description("T-Stop Tick")]
        TStopTick = 0x80UL,

        [Description("T-Stop Limit")]
        TStopLimit = 0x100UL,

        /// <summary>
        /// The bit values are not in declaration order: MOC is 0x200, LOC is 0x400 and MOO is
        /// 0x800. Always use the names, never the order.
        /// </summary>
        [Description("Market on Open")]
        MOO = 0x800UL,

        [Description("Market on Close")]
        MOC = 0x200UL,

        [Description("Limit on Open")]
        LOO = 0x1000UL,

        [Description("Limit on Close")]
        LOC = 0x400UL,

        [Description("Net Debit")]
        NetDebit = 0x2000UL,

        [Description("Net Credit")]
        NetCredit = 0x4000UL,

        Excercise = 0x8000UL,

        NetZero = 0x2_0000UL,

        /// <summary>
        /// broker handled OCA order
        /// </summary>
        [Description("Bracket (OCA)")]
        Bracket = 0x1_0000UL,

        /// <summary>
        /// Have Custom order type will reply on port QTY AvgPrice and Conditional Orders and such
        /// No single symble.
        /// </summary>
        [Description("CUSTOM")]
        Custom = 0x8000_0000UL,

        Conditional = 0x1_0000_0000UL,
        SavedOrders = 0x2_0000_0000UL,

        // Other spellings used by the program's files (aliases).
        Unknown = None,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        BRACKET = Bracket,
        NONE = None,
        Stop_Limit = StopLimit,
        Stop_limit = StopLimit,
        TStop_Limit = TStopLimit,
        bracket = Bracket,
        limit = Limit,
        stoplimit = StopLimit,
    }

    public enum OrderTypeGroups : ulong
    {
        /// <summary>
        /// The cast to ulong is needed because enum members cannot be initialized from another enum
        /// type. Test with a bitwise AND against the OrderType value.
        /// </summary>
        CanPeg = (ulong)(OrderType.Limit | OrderType.StopMarket |
                  OrderType.StopLimit | OrderType.LOC | OrderType.LOO),

    }

    /// <summary>
    /// A dense index from 0, in a different order than the OrderType bits (MOC before MOO). Map
    /// between the two by name. Max is the count, not a type.
    /// </summary>
    public enum OrderTypeIndex
    {
        Market,
        Limit,
        StopMarket,
        StopLimit,
        TStop,
        TStopDLR,
        TStopPT,
        TStopTick,
        TStopLimit,
        MOC,
        LOC,
        MOO,
        LOO,
        NetDebit,
        NetCredit,
        Exercise,
        Bracket,
        NetZero,
        Max
    }

    [Flags]
    public enum OrderUpdateType : long
    {
        None = 0x0L,

        QTY = 0x1L,

        Symbol = 0x2L,

        Action = 0x4L,

        Price = 0x8L,

        /// <summary>
        /// The Bid, Ask and Last price updates also set the Price bit, so testing for Price matches
        /// all of them.
        /// </summary>
        BidPrice = 0x10L | Price,

        AskPrice = 0x20L | Price,

        LastPrice = 0x40L | Price,

        OrderType = 0x80L,

        Routing = 0x100L,

        FromL2 = 0x200L,

        ActionOnNewSymbol = 0x400L,

        Conditionals = 0x800L,

        PortQTY = 0x1000L,

        /// <summary>
        /// Bit values skip 0x2000 and 0x4000.
        /// </summary>
        ReplaceAll = 0x8000L,

        ForcePrice = 0x10000L,

        SpInst = 0x02_0000L, 
        
        TIF = 0x04_0000L, 
        
        TIFDate = 0x08_0000L,

        // Other spellings used by the program's files (aliases).
        Default = None,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        NONE = None,
    }

    /// <summary>
    /// Flags, but the order commands (New, Modify, Cancel) are normally set alone. The request
    /// types can be combined.
    /// </summary>
    [Flags]
    public enum TradeCommandType
    {
        None = 0,

        [Description("NEW")]
        NewOrder = 0x01,

        [Description("EDIT")]
        ModifyOrder = 0x02,

        [Description("CANCEL")]
        CancelOrder=0x04,

        ReqTransactions = 0x08,

        ReqBalances = 0x10,

        ReqPositions = 0x20,

        [Description("FLATTEN")]
        Flatten = 0x40,

        [Description("REVERSE")]
        Reverse = 0x80,

        GetHTB = 0x100,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        FLATTEN = Flatten,
        NONE = None,
        REVERSE = Reverse,
    }
}
