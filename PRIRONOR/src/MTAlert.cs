using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using C1.Win.C1FlexGrid;
using System.Linq;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using C1.Win.C1Command;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PRIRONOR
{
    // ===================================================================================
    [FlagsAttribute()]
    public enum MTAlertType : ulong
    {
        /// <summary>
        /// Values are single bits so an alert can hold several kinds at once; combined members such
        /// as CrossingUpDown are just OR-ed bits, so testing a value with HasFlag(CrossingUp) is
        /// also true for CrossingUpDown.
        /// </summary>
        None            = 0,

        /// <summary>
        ///  Triggered when the Price crosses a predetermined price point on the way UP
        /// </summary>
        [Description("Price Crossing Up"), LongDescription("Triggered when the Price crosses a predetermined price point on the way up")]
        CrossingUp      = 1 << 0,

        /// <summary>
        ///  Triggered when the Price crosses a predetermined price point on the way DOWN
        /// </summary>
        [Description("Price Crossing Down"), LongDescription("Triggered when the Price crosses a predetermined price point on the way down")]
        CrossingDown    = 1 << 1,

        /// <summary>
        ///  Triggered when the Price crosses a predetermined price point either on the way UP or DOWN
        /// </summary>
        [Description("Price Crossing Up/Down"), LongDescription("Triggered when the Price crosses a predetermined price point either on the way up or down")]
        CrossingUpDown  = (1 << 0) | (1 << 1),

        /// <summary>
        ///  Triggered when the Price MOVES UP by the specified value within the specified time period
        /// </summary>
        [Description("Moving Up"), LongDescription("Triggered when the Price MOVES UP by the specified value within the specified time period")]
        MovingUp        = 1 << 2,

        /// <summary>
        ///  Triggered when the Price MOVES DOWN by the specified value within the specified time period
        /// </summary>
        [Description("Moving Down"), LongDescription("Triggered when the Price MOVES DOWN by the specified value within the specified time period")]
        MovingDown      = 1 << 3,

        /// <summary>
        ///  Triggered when the Price MOVES UP or DOWN by the specified value within the specified time period
        /// </summary>
        [Description("Moving Up/Down"), LongDescription("Triggered when the Price MOVES UP or DOWN by the specified value within the specified time period")]
        MovingUpDown    = MovingUp|MovingDown,

        /// <summary>
        ///  Triggered when the Price MOVES UP by the specified % within the specified time period
        /// </summary>
        [Description("Moving Up %"), LongDescription("Triggered when the Price MOVES UP by the specified % within the specified time period")]
        MovingUpPT      = 1 << 4,

        /// <summary>
        ///  Triggered when the Price MOVES DOWN by the specified % within the specified time period
        /// </summary>
        [Description("Moving Down %"), LongDescription("Triggered when the Price MOVES DOWN by the specified % within the specified time period")]
        MovingDownPT    = 1 << 5,

        /// <summary>
        ///  Triggered when the Price MOVES UP or DOWN by the specified % within the specified time period
        /// </summary>
        [Description("Moving Up/Down %"), LongDescription("Triggered when the Price MOVES UP or DOWN by the specified % within the specified time period")]
        MovingUpDownPT  = MovingUpPT|MovingDownPT,

        /// <summary>
        ///  Triggered when a new Daily High is set
        /// </summary>
        [Description("Daily High"), LongDescription("Triggered when a new Daily High is set")]
        NewHigh         = 1 << 6,

        /// <summary>
        ///  Triggered when a new Daily Low is set
        /// </summary>
        [Description("Daily Low"), LongDescription("Triggered when a new Daily Low is set")]
        NewLow          = 1 << 7,

        /// <summary>
        ///  Triggered when a new Daily High or Low is set
        /// </summary>
        [Description("Daily High/Low"), LongDescription("Triggered when a new Daily High or Low is set")]
        NewHighLow      = NewHigh|NewLow,

        /// <summary>
        ///  Triggered when a new 52 week High is set
        /// </summary>
        [Description("52 Week High"), LongDescription("Triggered when a new 52 week High is set")]
        NewHigh52       = 1 << 8,

        /// <summary>
        ///  Triggered when a new 52 week Low is set
        /// </summary>
        [Description("52 Week Low"), LongDescription("Triggered when a new 52 week Low is set")]
        NewLow52        = 1 << 9,

        /// <summary>
        ///  Triggered when a new 52 week High or Low is set
        /// </summary>
        [Description("52 Week High/Low"), LongDescription("Triggered when a new 52 week High or Low is set")]
        NewHighLow52    = NewHigh52|NewLow52,

        /// <summary>
        /// Triggered when the price moves UP more than a set value or % from the LOW price, since the alert was set
        /// </summary>
        [Description("Trailing Stop Buy"), LongDescription("Triggered when the price moves up more than a set value or % from the low price, since the alert was set")]
        TrailingStopUp  = 1 << 10,

        /// <summary>
        /// Triggered when the price drops more than a set value or % from the HIGH price, since the alert was set
        /// </summary>
        [Description("Trailing Stop Sell"), LongDescription("Triggered when the price drops more than a set value or % from the high price, since the alert was set")]
        TrailingStopDown = 1 << 11,

        /// <summary>
        /// Triggered when the price moves more than a set value or % from the high or low price, since the alert was set
        /// </summary>
        [Description("Trailing Stop Buy/Sell"), LongDescription("Triggered when the price moves more than a set value or % from the high or low price, since the alert was set")]
        TrailingStopUpDown  = TrailingStopUp|TrailingStopDown,

        /// <summary>
        ///  Triggered when a trade size of >= the specified value is executed (LAST SIZE)
        /// </summary>
        [Description("Trade Size"), LongDescription("Triggered when a trade size of >= the specified value is executed (LAST SIZE)")]
        TradeSize       = 1 << 12,

        /// <summary>
        ///  Triggered when the price Crosses the specified Trendline on the way UP
        /// </summary>
        [Description("Cross Trendline Up"), LongDescription("Triggered when the price Crosses the specified Trendline on the way up")]
        TrendlineUp     = 1 << 13,

        /// <summary>
        ///  Triggered when the price Crosses the specified Trendline on the way DOWN
        /// </summary>
        [Description("Cross Trendline Down"), LongDescription("Triggered when the price Crosses the specified Trendline on the way down")]
        TrendlineDown   = 1 << 14,

        /// <summary>
        ///  Triggered when the price Crosses the specified Trendline on the way up or down
        /// </summary>
        [Description("Cross Trendline Up/Down"), LongDescription("Triggered when the price Crosses the specified Trendline on the way up or down")]
        TrendlineUpDown = TrendlineUp|TrendlineDown,

        /// <summary>
        /// Triggered when news no older than a specified age comes in on the monitored symbol
        /// </summary>
        [Description("News"), LongDescription("Triggered when news no older than a specified age comes in on the monitored symbol")]
        News = 1 << 15,

        /// <summary>
        /// Custom alert on a user selected column.
        /// </summary>
        [Description("Misc Column"), LongDescription("Custom alert on a user selected column")]
        Column = 1 << 16,

        /// <summary>
        ///The reminder alert - purely time based. Not tied to any other criteria
        /// </summary>
        [Description("Reminder"), LongDescription("Reminder alert - purely time based. Not tied to any other criteria")]
        Reminder = 1 << 17,

        /// <summary>
        /// Custom alert
        /// </summary>
        [Description("Custom"), LongDescription("Custom alert")]
        Custom = 1 << 18,

        /// <summary>
        ///  Triggered when the Price crosses a point on daily range on the way UP
        /// </summary>
        [Description("Crossing Daily Range Point Up"), LongDescription("Triggered when the Price crosses a point on daily range on the way up")]
        CrossingUpRangePercent = 1 << 19,

        /// <summary>
        ///  Triggered when the Price crosses a point on daily range on the way DOWN
        /// </summary>
        [Description("Crossing Daily Range Point Down"), LongDescription("Triggered when the Price crosses a point on daily range on the way down")]
        CrossingDownRangePercent = 1 << 20,

        /// <summary>
        ///  Triggered when the Price crosses a point on daily range
        /// </summary>
        [Description("Crossing Daily Range %"), LongDescription("Triggered when the Price crosses a point on daily range")]
        CrossingUpDownRangePercent = (1 << 19) | (1 << 20),

        /// <summary>
        ///  Triggered when the price Crosses the specified Fibonacci Retracement on the way UP
        /// </summary>
        [Description("Cross Fib Retracement Up"), LongDescription("Triggered when the price Crosses the specified Fibonacci Retracement on the way up")]
        FibRetracementUp = 1 << 21,

        /// <summary>
        ///  Triggered when the price Crosses the specified Fibonacci Retracement on the way DOWN
        /// </summary>
        [Description("Cross Fib Retracement Down"), LongDescription("Triggered when the price Crosses the specified Fibonacci Retracement on the way down")]
        FibRetracementDown = 1 << 22,

        /// <summary>
        ///  Triggered when the price Crosses the specified Fibonacci Retracement on the way up or down
        /// </summary>
        [Description("Cross Fib Retracement Up/Down"), LongDescription("Triggered when the price Crosses the specified Fibonacci Retracement on the way up or down")]
        FibRetracementUpDown = (1 << 21) | (1 << 22),

        /// <summary>
        ///  Triggered when the price Crosses the specified Fibonacci Expansion on the way UP
        /// </summary>
        [Description("Cross Fib Expansion Up"), LongDescription("Triggered when the price Crosses the specified Fibonacci Expansion on the way up")]
        FibExpansionUp = 1 << 23,

        /// <summary>
        ///  Triggered when the price Crosses the specified Fibonacci Expansion on the way DOWN
        /// </summary>
        [Description("Cross Fib Expansion Down"), LongDescription("Triggered when the price Crosses the specified Fibonacci Expansion on the way down")]
        FibExpansionDown = 1 << 24,

        /// <summary>
        ///  Triggered when the price Crosses the specified Fibonacci Expansion on the way up or down
        /// </summary>
        [Description("Cross Fib Expansion Up/Down"), LongDescription("Triggered when the price Crosses the specified Fibonacci Expansion on the way up or down")]
        FibExpansionUpDown = (1 << 23) | (1 << 24),

        /// <summary>
        ///  Triggered when the price Crosses the specified Pivot Point on the way UP
        /// </summary>
        [Description("Cross Pivot Point Up"), LongDescription("Triggered when the price Crosses the specified Pivot Point on the way up")]
        PivotPointUp = 1 << 25,

        /// <summary>
        ///  Triggered when the price Crosses the specified Pivot Point on the way DOWN
        /// </summary>
        [Description("Cross Pivot Point Down"), LongDescription("Triggered when the price Crosses the specified Pivot Point on the way down")]
        PivotPointDown = 1 << 26,

        /// <summary>
        ///  Triggered when the price Crosses the specified Pivot Point on the way up or down
        /// </summary>
        [Description("Cross Pivot Point Up/Down"), LongDescription("Triggered when the price Crosses the specified Pivot Point on the way up or down")]
        PivotPointUpDown = (1 << 25) | (1 << 26),

        /// <summary>
        ///  Triggered when the volumes increaas by the specified amount within the specified time period
        /// </summary>
        [Description("Volume"), LongDescription("Triggered when the volumes increaas by the specified amount within the specified time period")]
        Volume = 1 << 27,

        /// <summary>
        /// Triggered by a Paintbar, based on Chart Window Paintbar Settings
        /// </summary>
        [Description("Paintbar"), LongDescription("Triggered by a Chart Paintbar")]
        Paintbar = 1 << 28,

        /// <summary>
        ///  Triggered when the Price moves ABOVE the specified price point
        /// </summary>
        [Description("Price Above"), LongDescription("Triggered when the Price moves above a predetermined price point")]
        PriceUp   = 1 << 29,

        /// <summary>
        ///  Triggered when the Price moves BELOW the specified price point
        /// </summary>
        [Description("Price Below"), LongDescription("Triggered when the Price moves below a predetermined price point")]
        PriceDown = 1 << 30,

        /// <summary>
        /// Triggered by a Portfolio Scan, based on Portfolio Scan Settings
        /// </summary>
        [Description("Scan"), LongDescription("Triggered by a Portfolio Scan")]
        Scan = 1ul << 31,

        /// <summary>
        /// Volume Increase Percent
        /// </summary>
        [Description("Volume % Increase"), LongDescription("Volume % increase")]
        VolumeInc = 1ul << 32,

        /// <summary>
        ///  Triggered when the Price moves ABOVE/BELOW the specified price point
        /// </summary>
        [Description("Price Above/Below"), LongDescription("Triggered when the Price moves above/below a predetermined price point")]
        PriceUpDown = PriceUp|PriceDown,

        /// <summary>
        ///  Triggered when Full Trade Fill occurs
        /// </summary>
        [Description("Trade Fill : Full"), LongDescription("Triggered when an order execution occurs, completely filling the order")]
        TradeFillFull   = (1ul << 33),

        /// <summary>
        ///  Triggered when Partial Trade Fill occurs
        /// </summary>
        [Description("Trade Fill : Partial"), LongDescription("Triggered when an order execution occurs, partially filling the order")]
        TradeFillPartial= (1ul << 34),

        /// <summary>
        ///  Triggered when any Trade Fill occurs
        /// </summary>
        [Description("Trade Fill"), LongDescription("Triggered when an any order execution occurs")]
        TradeFill = TradeFillFull | TradeFillPartial,


        // Combinations
        TrendlineAll = TrendlineUp | TrendlineDown | FibRetracementUpDown | FibExpansionUpDown,
        /// <summary>
        /// TrendlineAllUp and TrendlineAllDown each take one direction bit from trendline, Fib
        /// retracement and Fib expansion, so TrendlineAllUp | TrendlineAllDown equals TrendlineAll.
        /// </summary>
        TrendlineAllUp = TrendlineUp | FibRetracementUp | FibExpansionUp,
        TrendlineAllDown = TrendlineDown | FibRetracementDown | FibExpansionDown,
    }

    /// <summary>
    /// Handler for option chain notifications; it takes only the event args, with no sender.
    /// </summary>
    public delegate void OptionChainNotifyHandler(OptionChainNotifyEventArgs args);

    // ===================================================================================
    public enum OptionChainType
    {
        /// <summary>
        /// The values are distinct bits even though the enum is not marked as flags, so a set of
        /// chain views can still be kept as one OR-ed number.
        /// </summary>
        [Description("None")]               None = 0,
        Unknown = None,
        Undefined = None,

        /// <summary>
        /// The values go up in powers of two, so a new view must take the next free bit (0x80) to
        /// keep the bits apart.
        /// </summary>
        [Description("List By Calendar")]   ListByCalendar   = 0x01,
        [Description("List By Strike")]     ListByStrike     = 0x02,
        [Description("Vertical Spreads")]   VerticalSpreads  = 0x04,
        [Description("Calendar Spreads")]   CalendarSpreads  = 0x08,
        [Description("Straddles")]          Straddles        = 0x10,
        [Description("Strangles")]          Strangles        = 0x20,
        [Description("Buy/ Write")]         BuyWrite         = 0x40,
    };

    /// <summary>
    /// AllLeaps is All | Leaps, so it is 3, and HasFlag(All) or HasFlag(Leaps) is true for it.
    /// </summary>
    [FlagsAttribute()]
    public enum OptionExpirationType
    {
        [Description("None")]   None = 0,
        [Description("All")]    All = 1,
        [Description("Leaps")]  Leaps = 2,
        [Description("All+Leaps")]  AllLeaps = 3
    }
    
    // ===================================================================================
    public enum MTColumnListType
    {
        /// <summary>
        /// Members after Quotes are numbered in order from 1, so inserting one in the middle
        /// renumbers every later member and changes any saved number.
        /// </summary>
        None = 0,

        /// <summary>
        /// Quotes is 1 and the following members count up from it: RawData is 2, HistData 3, and so
        /// on.
        /// </summary>
        Quotes = 1,             // the columns in a quotes table.
        RawData,
        HistData,
        LevelII,
        News,
        PortEditSimple,         // a MTPortfolioEditDetailDlg ([Settings|Columns] in the Port Edit Dialog)
        TradeLog,               // MTTradeLog List
        TradePositions,         // MTTradePositions List
        TradeTransactions,      // MTTradeTransactions List
        TradeTransEdit,         // MTTradeTransactions List used as the Edit form for transactions
        TradeTransfers,         // MTTransfers List
        AlertLog,               // MTAlertLog List
        HLScroller,             // MTHighLowDisplayForm
        OptionChain,            // MTOptionChain Lists
        DOM,                    // MTDOMFormNew/ MTDOMUC List
        IndexPanel,             // Index Panel
        OptionRisk,             // Option Risk
        Imbalances,             // Imbalances / IMB
        Hotkeys,                // Hotkey Editor       
        IQXP,                   // Polygon (Stats)
        IQXPTicks,              // Polygon (Ticks)
        TradeAdminAccounts,     // LM ADMIN ACCOUNTS LIST
        TradeAdminPositions,    // LM ADMIN POSITIONS LIST
        TradeAdminTransactions, // LM ADMIN TRANSACTION LIST 
        Scan                    // MTScanUI SCAN RESULTS LIST
    };

    // ===================================================================================
    [FlagsAttribute()]
    public enum OPTRISKViewEnum
    {
        /// <summary>
        /// First and Last are plain numbers, not bits: First is 0, and Last is 5, the bit index of
        /// Maint (0x20 is 1 &lt;&lt; 5).
        /// </summary>
        None  = 0x00,           // OFF
        PL    = 0x01,           // displays Greeks and P&L values
        Delta = 0x02,           // greek
        Gamma = 0x04,
        Theta = 0x08,
        Vega  = 0x10,
        Maint = 0x20,
        /// <summary>
        /// First is 0, the same value as None, so the two names cannot be told apart in a value.
        /// </summary>
        First = 0,                            // shortcuts
        Last  = 5,
        /// <summary>
        /// All covers the six view bits, 0x01 through 0x20, which add up to 0x3F.
        /// </summary>
        All   = PL|Delta|Gamma|Theta|Vega|Maint // 0x3F
    };

    /// <summary>
    /// The values run 0 to 8 in the order listed, so reordering the members changes any stored
    /// number.
    /// </summary>
    public enum PaintBarComparison
    {
        /// <summary>
        /// Less is 0, so a comparison that was never set reads as Less.
        /// </summary>
        [Description("<")]             Less = 0,
        [Description("<=")]            LessOrEqual = 1,
        [Description("=")]             Equal,
        [Description("!=")]            NotEqual,
        [Description(">")]             Greater,
        [Description(">=")]            GreaterOrEqual,
        [Description("Crosses Up")]    CrossUp,
        [Description("Crosses Down")]  CrossDown,
        [Description("Crosses")]       Cross,
    }

    public delegate void MTTileMoveHandler(object sender, MTTileMoveEventArgs e);

    public delegate void SymbolChangedPreviewHandler(object sender, SymbolChangedArgs args);

    public delegate void SymbolLinkChangedEventHandler(object sender, SymbolLinkChangedArgs e);
            
    // ===================================================================================
    public enum TickFindType
    {
        /// <summary>
        /// The values count up from 0 in the order listed.
        /// </summary>
        Time = 0, High, Low, BadSequence
    }

    // ===================================================================================
    public enum TileClickType
    {
        None = 0, Bid, Ask
    }

    // ===================================================================================
    public enum PortfolioType
    {
        /// <summary>
        /// Simple Portfolio has one entry for every row that shows on a quote table
        /// </summary>
        [Description("Simple Portfolio"), LongDescription("Simple Portfolio has one entry for every row that shows on a quote table. No Transaction Tracking")]
        Simple = 0,

        /// <summary>
        /// Symbols are entered ad hoc - by just typing in a big list
        /// </summary>
        [Description("Watchlist"), LongDescription("Symbols are entered ad hoc - by just typing in a big list. No details are stored per symbol")]
        WatchList
    }

    // ===================================================================================
    [FlagsAttribute()]
    public enum StoredOrderDropdownActions
    {
        /// <summary>
        /// The values are powers of two, so the actions can be combined.
        /// </summary>
        None    = 0x00,
        New     = 0x01,
        Drop    = 0x02,
        Send    = 0x04,
        Save    = 0x08,
        Edit    = 0x10,
        Delete  = 0x20,
        Default = 0x40,
        /// <summary>
        /// Base is 0x37, which is New, Drop, Send, Edit and Delete; it leaves out Save (0x08) and
        /// Default (0x40).
        /// </summary>
        Base    = 0x37
    };

    // ===================================================================================
    public delegate void TraceLinkChangedEventHandler(object sender, TraceLinkChangedArgs e);

    public delegate void SubChangedHandler(object sender, SubChangedArgs e);

    // ===================================================================================
    public enum PortValueBasisEnum
    {
        /// <summary>
        /// The values 0 to 4 are explicit, so changing one changes what a stored number means.
        /// </summary>
        [Description("Bid"),       LongDescription("Totals, Gain, and Value will be computed based on the BID price")]       BID = 0,
        [Description("Ask"),       LongDescription("Totals, Gain, Value will be computed based on the ASK price")]          ASK = 1,
        [Description("Last"),      LongDescription("Totals, Gain, Value will be computed based on the LAST price")]         LAST = 2,
        /// <summary>
        /// LONGSHORT values long holdings at the bid and short holdings at the ask.
        /// </summary>
        [Description("Long/Short"),LongDescription("Totals, Gain, Value will be computed based on the BID price for LONG securities and ASK for SHORT securities")]  LONGSHORT = 3,
        /// <summary>
        /// BIDASKAVG uses the bid/ask average, for example bid 10.00 and ask 10.10 give 10.05; it
        /// falls back to the last price when bid or ask is missing.
        /// </summary>
        [Description("Bid/Ask Avg"),LongDescription("Totals, Gain, Value will be computed based on the Average of BID and ASK prices. Or LAST if bid/ask are not available")]  BIDASKAVG = 4,
    }

    public enum PortfolioChartDisplayType
    {
        [Description("Value $"),     LongDescription("Chart should display the currency value of the portfolio")]    Value = 0,      
        [Description("Gain $"),      LongDescription("Chart should display the Gain for the portfolio in currency")] Gain = 1,  
        [Description("Change %"),    LongDescription("Chart should display the Percent Change of the portfolio")]   ChangePT = 2,
        [Description("Change $"),    LongDescription("Chart should display the total Change of the portfolio")]      Change = 3,
    }

    // ===================================================================================
    [Flags]
    public enum TraceBoxFlag : long
    {
        /// <summary>
        /// Each field is one bit in a long, so any set of fields can be shown together.
        /// </summary>
        None   = 0x00,
        Date   = 0x01,
        Time   = 0x02,
        Price  = 0x04,
        Open   = 0x08,
        Close  = 0x10,
        High   = 0x20,
        Low    = 0x40,
        Volume = 0x80,
        Value  = 0x100,
        Range  = 0x200,
    };

    // ===================================================================================
    public enum MTScanDisplayType
    {
        /// <summary>
        /// Each member has only a long description, so anything that reads the short description
        /// gets nothing for these values.
        /// </summary>
        [LongDescription("None - Scanning is off")]                 None = 0,
        [LongDescription("Filter - Results are filtered to only show matching values")] Filter = 1,
        [LongDescription("Display - Matching values are shown differently in a column")] Display  = 2,
    }

    // ===================================================================================
    [FlagsAttribute()]
    public enum TradeCapsuleArea
    {
        /// <summary>
        /// The area bits run from 0x01 to 0x20, and then Other jumps to 0x400, leaving the bits in
        /// between unused.
        /// </summary>
        None    = 0x00,
        QTY     = 0x01,
        Price   = 0x02,
        OrderType   = 0x04,
        Filled      = 0x08,
        Info        = 0x10,
        Close       = 0x20,
        Other = 0x400,
    };
}
