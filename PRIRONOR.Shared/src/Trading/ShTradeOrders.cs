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

        // Kinds the program's files name that no member above covers.
        Chain = 0x2000,
        DoNotExercise = 0x4000,
        Sell_Short_Exempt = 0x8000,
        Special = 0x10000,
        Position = 0x20000,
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
        // Kinds the program's files name that no member above covers.
        OUO = 0x20,
        OCOSeparate = 0x40,
        OCOOneFill = 0x80,
        OCOOneComplete = 0x100,
        OCOReduceSize = 0x200,
        IfTouched = 0x400,
        CancelOrder = 0x800,
        FillOrder = 0x1000,
        ModifyOrder = 0x2000,
        CancelAllOrders = 0x4000,
        ActivateOrder = 0x8000,
        SubmitOrder = 0x10000,
        Trigger = 0x20000,
        Conjunction = 0x40000,
        Package = 0x80000,
        TrailConditional = 0x100000,
        StopTakeProfitFB = 0x200000,
        PRICE_TRAILING_PARAM = 0x400000,
        PRICE_UNDERLYING = 0x800000,
        OTOCO_IF = 0x1000000,
        OTOCO_OCO = 0x2000000,
        Conditional = 0x4000000,
        OSO = 0x8000000,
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

        // Kinds the program's files name that no member above covers.
        Price = 0x8,
        BasisPoints = 0x10,
        Net = 0x20,
        Pegged = 0x40,
        StandardUsingLimit = 0x80,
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
        Nearest,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        LowerRounding = DownTo,
        UpperRounding = UpTo,
        AutoRounding = Nearest,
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
        // Kinds the program's files name that no member above covers.
        Day = 0x40,
        NotHeld = 0x80,
        Reserve = 0x100,
        DisplayWhole = 0x200,
        Display_SmallerQty = 0x400,
        ISOWhole = 0x800,
        IISOAggressive = 0x1000,
        IISOParticipate = 0x2000,
        Enter = 0x4000,
        LimitOnly = 0x8000,
        MID = 0x10000,
        MKT100 = 0x20000,
        Shortable = 0x40000,
        Work = 0x80000,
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
        AllOther = Custom,
        // Kinds the program's files name that no member above covers.
        Stopped = 0x1000L,
        Calculated = 0x2000L,
        DoneForDay = 0x4000L,
        PartiallyFilled = 0x8000L,
        OrderNotFound = 0x10000L,
        OverRide = 0x20000L,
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

        // Kinds the program's files name that no member above covers.
        OPG = 0x1000,
        FOK = 0x2000,
        AllOrNone = 0x4000,
        GTT = 0x8000,
        GoodThruAuction = 0x10000,
        GoodThruCrossing = 0x20000,
        Weekly = 0x40000,
        Monthly = 0x80000,
        GoodTilTime = 0x100000,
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

        // algorithmic orders (the order type panel leaves them out by default)
        BulkOrder = 0x4_0000_0000UL,
        TWAPOrder = 0x8_0000_0000UL,
        VWAPOrder = 0x10_0000_0000UL,
        VPOCOrder = 0x20_0000_0000UL,
        // Kinds the program's files name that no member above covers.
        OCO = 0x40000UL,
        MarketIfTouched = 0x80000UL,
        LimitIfTouched = 0x100000UL,
        MTL = 0x200000UL,
        Pegged = 0x400000UL,
        AON = 0x800000UL,
        FOK = 0x1000000UL,
        IOC = 0x2000000UL,
        ARM = 0x4000000UL,
        Scale = 0x8000000UL,
        TARGET = 0x10000000UL,
        LMTC = 0x20000000UL,
        MKTPRT = 0x40000000UL,
        STPPRT = 0x4000000000UL,
        OFS = 0x8000000000UL,
        TradeTheBid = 0x10000000000UL,
        StopLimitAlt = 0x20000000000UL,
        OnePartial = 0x40000000000UL,
        OneTrigger = 0x80000000000UL,
        LimitPlus = 0x100000000000UL,
        LimitMinus = 0x200000000000UL,
        TStop_LOC = 0x400000000000UL,
        Cancel = 0x800000000000UL,
        Cancel_Replace = 0x1000000000000UL,
        Goodtil_Date = 0x2000000000000UL,
        Even = 0x4000000000000UL,
        Forex = 0x8000000000000UL,
        // Broker kinds past the last free bit: each a value of its own under bit 62 (kind number in
        // bits 52-61; bit 63 stays clear, XmlSerializer reads enum values as long), so == and switch tell
        // them apart; as a flag set they only test as some broker kind.
        COIL = 0x4010000000000000UL,
        CrossingLimit = 0x4020000000000000UL,
        CrossingMarket = 0x4030000000000000UL,
        HIDE = 0x4040000000000000UL,
        ISOLimit = 0x4050000000000000UL,
        LOC_Stop = 0x4060000000000000UL,
        LimitIfTouchedOrder = 0x4070000000000000UL,
        LimitML = 0x4080000000000000UL,
        LimitNext = 0x4090000000000000UL,
        LimitSL = 0x40A0000000000000UL,
        LimitThenTrailingStop = 0x40B0000000000000UL,
        MIDPT = 0x40C0000000000000UL,
        MKTLMT = 0x40D0000000000000UL,
        MOC_Stop = 0x40E0000000000000UL,
        MarketML = 0x40F0000000000000UL,
        MarketNext = 0x4100000000000000UL,
        MarketWithProtection = 0x4110000000000000UL,
        Market_Stop = 0x4120000000000000UL,
        Oco = 0x4130000000000000UL,
        OneCancelsOtherAdvanced = 0x4150000000000000UL,
        PineOrder = 0x4160000000000000UL,
        PortfolioSim = 0x4170000000000000UL,
        RESERVE = 0x4180000000000000UL,
        StopLimitML = 0x4190000000000000UL,
        StopLimitRev = 0x41A0000000000000UL,
        StopOco = 0x41B0000000000000UL,
        StopOnClose = 0x41C0000000000000UL,
        StopOnQuote = 0x41D0000000000000UL,
        StopRev = 0x41E0000000000000UL,
        StopWithProtectOrder = 0x41F0000000000000UL,
        TRAILLIMITIN = 0x4200000000000000UL,
        TRAILSTPIN = 0x4210000000000000UL,
        TrailAdjLmtFree = 0x4220000000000000UL,
        TrailStopLim = 0x4230000000000000UL,
        TrailingLimit = 0x4240000000000000UL,
        TrailingMIT = 0x4250000000000000UL,
        TrailingStopClose = 0x4260000000000000UL,
        TrailingStopLimitOCO = 0x4270000000000000UL,
        TrailingStopLimitOffset = 0x4280000000000000UL,
        TrailingStopLimitPCT = 0x4290000000000000UL,
        TrailingStopLmtFree = 0x42B0000000000000UL,
        TrailingStopPercentClose = 0x42C0000000000000UL,
        TrailingStopRel = 0x42D0000000000000UL,
        TrendStopLossOrder = 0x42E0000000000000UL,
        TrendStopProfitOrder = 0x42F0000000000000UL,
        GuaranteedStop = 0x4300000000000000UL,
        REL = 0x4310000000000000UL,
        Auction = 0x4320000000000000UL,
        PreMarket = 0x4330000000000000UL,
        PostMarket = 0x4340000000000000UL,
        CAP_REVERSE = 0x4350000000000000UL,
        PineTrailingOrder = 0x4360000000000000UL,
        MarketLimit = 0x4370000000000000UL,
        MKTCLS = 0x43A0000000000000UL,
        MarketableLimit = 0x43B0000000000000UL,
        TrailLimit = 0x43C0000000000000UL,
        LimitTicks = 0x43D0000000000000UL,
        Prev = 0x43E0000000000000UL,
        Trailing = 0x4390000000000000UL,
        QUIKSET = 0x4380000000000000UL,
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

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        BidChange = Price,
        AskChange = Price,
        Quantity = QTY,

        // Parts of an update the program's files name that no member above covers.
        BidCorrect = 0x10L,
        AskCorrect = 0x20L,
        LastChange = 0x40L,
        Flatten = 0x10_0000L,
        Reverse = 0x20_0000L,
        TradeHistoryNavigation = Symbol,
        // Kinds the program's files name that no member above covers.
        ActionChanged = 0x2000L,
        ActionTransition = 0x4000L,
        ActionTransitionToBuy = 0x400000L,
        ActionTransitionToLast = 0x800000L,
        ActionTransitionToSell = 0x1000000L,
        AskX2 = 0x2000000L,
        BidX2 = 0x4000000L,
        ConditionalScope = 0x8000000L,
        ConditionalTypeChange = 0x10000000L,
        External = 0x20000000L,
        FullRefresh = 0x40000000L,
        LegQuantity = 0x80000000L,
        LegRouting = 0x100000000L,
        Legs = 0x200000000L,
        NewOrder = 0x400000000L,
        OrderReset = 0x800000000L,
        PositionLong = 0x1000000000L,
        PositionShort = 0x2000000000L,
        PositionOpen = 0x4000000000L,
        PositionLongShortQuantity = 0x8000000000L,
        QuantityRefresh = 0x10000000000L,
        QuantityReset = 0x20000000000L,
        RawFields = 0x40000000000L,
        ReCostingTicket = 0x80000000000L,
        SymbolAction = 0x100000000000L,
        TestStop = 0x200000000000L,
        IsClosePosition = 0x400000000000L,
        IsTurnOFFPrice1Peg2 = 0x800000000000L,
        IsUpdateOnlyOneLeg = 0x1000000000000L,
        QuoteTime = 0x2000000000000L,
        UserMMID = 0x4000000000000L,
        // A dropped order's fields, as SetOrder reads them: its prices (under IsBuySell), and its
        // side, quantity, type and time in force.
        PricePegged = Action,
        QTYPercentWorking = IsAction | QTY | OrderType | TIF | TIFDate,
        PriceType = 0x20000000000000L,
        StopPrice = 0x40000000000000L,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        IsBidPrice = BidPrice,
        BidSide = BidPrice,
        Sell_Limit = BidPrice,
        IsAskPrice = AskPrice,
        AskSide = AskPrice,
        Buy_Limit = AskPrice,
        IsLastPrice = LastPrice,
        Market = LastPrice,
        Limit = Price,
        LIMIT = Price,
        LimitPrice = Price,
        LIMITV = Price,
        Leg_Price = Price,
        QUANTITY = QTY,
        IsQuantity = QTY,
        QTYV = QTY,
        IsPositionQuantity = PortQTY,
        IsRouting = Routing,
        SPInstructions = SpInst,
        IsTIF = TIF,
        IsTIFDate = TIFDate,
        IsConditionalLogic = Conditionals,
        IsConditional = Conditionals,
        IsSymbol = Symbol,
        SYMBOLV = Symbol,
        Leg_Symbol = Symbol,
        IsAction = 0x100000000000000L,
        ACTIONV = Action,
        IsBuySell = Action,
        IsSide = Action,
        IsOrderType = OrderType,
        ORDERGROUPV = OrderType,
        FromLevelII = FromL2,
        New = NewOrder,
        Replace = ReplaceAll,
        Side_Buy = ActionTransitionToBuy,
        Side_Sell = ActionTransitionToSell,
        // The order Level II loads for its symbol when trading turns on replaces the current one.
        QuteTime = IsUpdateOnlyOneLeg,
        BidAskLast = BidPrice|AskPrice|LastPrice,
        Both = Symbol|QTY,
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
        REVERSE = Reverse,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        New = NewOrder,
        Modify = ModifyOrder,
        Order = NewOrder,
        // Kinds the program's files name that no member above covers.
        OrderMassStatusRequest = 0x200,
        ModifyOrder2 = 0x400,
        MarketOrder = 0x2000,
        IOC = 0x4000,
        CallPut = 0x8000,
        OptionChain = 0x10000,
        ReloadConfig = 0x20000,
        Quote = 0x40000,
        StreamStatus = 0x80000,
        ClientSideOrder = 0x100000,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Cancel = CancelOrder,
        Edit = ModifyOrder,
        NEW = NewOrder,
        Place = NewOrder,
        Submit = NewOrder,
        SubmitNewOrder = NewOrder,
        SingleOrder = NewOrder,
        Stock = NewOrder,
        PlaceClientOnly = ClientSideOrder,
        FlattenCurrent = Flatten,
        FlattenOrder = Flatten,
        TradeFlatten = Flatten,
        ReverseCurrent = Reverse,
        ReverseOrder = Reverse,
        TradeReverse = Reverse,
        Balances = ReqBalances,
        AccountDetail = ReqBalances,
        QueryAccounts = ReqBalances,
        Positions = ReqPositions,
        PositionData = ReqPositions,
        QueryPositions = ReqPositions,
        Status = ReqTransactions,
    }
}
