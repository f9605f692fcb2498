using System;
using System.ComponentModel;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// FIRST and LAST are bounds, not chart types, so a loop over real types runs from FIRST + 1 to
    /// LAST - 1. A new type must go before LAST, and LAST must be renumbered.
    /// </summary>
    public enum MTChartType
    {
        FIRST = 0,
        
        [Description("Line")]
        Line = 1,

        [Description("Line Tick")]
        Line_Tick = 2,

        [Description("Candle")]
        Candlestick = 3,

        [Description("OHLC")]
        OHLC = 4,

        [Description("Tick Candle")]
        Tick_Candlestick = 5,

        [Description("Tick OHLC")]
        Tick_OHLC = 6,

        [Description("Volume Candle")]
        Volume_Candlestick = 7,

        [Description("Volume OHLC")]
        Volume_OHLC = 8,

        [Description("Range Candle")]
        Range_Candlestick = 9,

        [Description("Range OHLC")]
        Range_OHLC = 10,
        
        /// <summary>
        /// The doubled ampersand is the Windows Forms escape, so a label shows a single '&amp;'.
        /// </summary>
        [Description("Point && Figure")]
        PandF = 11,

        [Description("Renko")]
        Renko = 12,

        [Description("Kase Bar Candle")]
        Kase_Candlestick = 13,

        [Description("Kase Bar OHLC")]
        Kase_OHLC = 14,

        [Description("VbP Candles")]
        VbP_Candles = 15,

        LAST = 16
    }

    /// <summary>
    /// Numbering starts at 1, so a default(MTChartCalcType) of 0 matches no named member.
    /// </summary>
    public enum MTChartCalcType
    {
        Standard = 1,
        HeikinAshi = 2,
        PandF = 3,
        Renko = 4,

    }

    /// <summary>
    /// Only Time is numbered explicitly, and the rest follow sequentially. Inserting a member
    /// renumbers everything after it, which breaks persisted values.
    /// </summary>
    public enum MTChartFreqType
    {
        Time=0,
        Tick,
        Volume,
        Range,
        BoxSize,
        Days,
        Weeks,
        Months,
        Years,
        Quarter
    }

    [Flags]
    public enum MTHotkeyWinType
    {
        None = 0,
        HistChart = 1,
        IntraChart = 2,
        DOM = 4,
        LII = 8,
        TradeTicket = 16,
        AccountView = 32,
        Global = 64,
        /// <summary>
        /// All is 63, which covers HistChart through AccountView and excludes Global (64). Testing
        /// a window against All never matches Global.
        /// </summary>
        All =    63,
    }

    public enum MTMarkLocation
    {
        Above,
        Below,
        Right,
        Left,
        WatermarkBottom,
        WatermarkTop
    }

    /// <summary>
    /// Special values for symbol trade locate
    /// </summary>
    public enum MTSymbolImageCode : sbyte
    {
        Nothing = 0,             //NULL
        Space = 32,              //' '
        LocateNone = 45,         //'-'
        SSRI = 67,               //'C' got 67 when SSR is in efffect
        /// <summary>
        /// Halted and FSI_Deficient_Delinquent share the value 72. ToString and Enum parsing cannot
        /// tell them apart.
        /// </summary>
        Halted = 72,             //'H'
        AlertPassive = 80,       //'P'
        AlertActive = 65,        //'A'

        IsHTB = 1,
        IsHTBAvail = 2,
        // The names the short-availability filter uses for the codes above.
        HTB = IsHTB,
        HTBPlus = IsHTBAvail,
        DoublePlus = IsHTB | IsHTBAvail,
        NotShortable = LocateNone,
        HasReserved = 4,
        ImbalanceBuy = 8,
        ImbalanceSell = 16,

        /// <summary>
        /// 100 still fits in sbyte, whose largest value is 127. No member may go above that.
        /// </summary>
        RTFDelayed = 100,        //'d'
        /// <summary>
        /// RTFRealtime and UPCRestricted are both 82, so they are indistinguishable once stored.
        /// </summary>
        RTFRealtime = 82,        //'R'
        UPCRestricted = 82,      //'R'

        [Description("D - Deficient")]
        FSI_Deficient = 68, //'D'
        [Description("E - Delinquent")]
        FSI_Delinquent = 69, //'E'
        [Description("Q - Bankrupt")]
        FSI_Bankrupt = 81,  //'Q'
        [Description("N - Normal")]
        FSI_Normal = 78,  //'N'
        [Description("G - Deficient and Bankrupt")]
        FSI_Deficient_Bankrupt = 71,
        [Description("H - Deficient and Delinquent")]
        FSI_Deficient_Delinquent = 72,
        [Description("J - Delinquent and Bankrupt")]
        FSI_Delinquent_Bankrupt = 74,
        [Description("K - Deficient, Delinquent, and Bankrupt")]
        FSI_Deficient_Delinquent_Bankrupt = 75,
    }

    [Flags]
    public enum MiscRecFlag : long
    {
        None = 0L,
        Edited = 1L,
        UserDefined = 2L,
        Deleted = 4L,
        IsMinorRevision = 8L,
    }

    public enum OptGreekBasisEnum
    {
        [Description("Last")]
        LAST = 0,
        /// <summary>
        /// Example: B = 10.00 and A = 10.20 give 10.10. Adding L = 10.30 in the three-value form
        /// gives 30.50 / 3 ≈ 10.167.
        /// </summary>
        [Description("Midpoint: (B + A)/2")]
        Midpoint2 = 1,
        [Description("Midpoint: (B + A + L)/3")]
        Midpoint3 = 2
    }

    public enum PromptButtons
    {
        /// <summary>
        /// Declared without explicit values, so reordering members changes their numbers.
        /// </summary>
        YesNo,
        /// <summary>
        /// Provide a dialog with Yes, No, and Cancel buttons.
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// Provide a dialog with OK and Cancel buttons.
        /// </summary>
        OKCancel,

        /// <summary>
        /// Dialog with JUST an OK button.
        /// </summary>
        OK,

        Close,

        Cancel,
        None,
    }

    public enum PromptIcons
    {
        Information,
        Question,
        Warning,
        Error
    }

    public enum PropDisplayType
    {
        None=0,
        CheckBox=1,
        ToggleButton=2,
        RadioButtons=3,
        ComboBox=4,
        NumSpinField=5,
        TextBox=6,
    }

    public delegate void ScriptPromptResponse(Result result);

    /// <summary>
    /// Smart source selection priority.
    /// </summary>
    public enum SmartSourcePriority
    {
        /// <summary>
        /// Ignore this source.
        /// </summary>
        Never = int.MinValue,
        /// <summary>
        /// Low priority due to flaws
        /// </summary>
        Low = -10,
        /// <summary>
        /// Normal, allowed source.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// High priority data
        /// </summary>
        High = 10
    }

    public enum StatusLEDType
    {
        None,
        Red,
        Yellow,
        Inactive,
        Active
    }

    /// <summary>
    /// None is 0 and the members that follow take 1, 2, 3 and so on in order, so new members belong
    /// at the end.
    /// </summary>
    public enum StreamerNotify : long
    {
        None = 0,

        /// <summary>
        /// Notify that streamer has failed login.
        /// </summary>
        FailedLogin,

        /// <summary>
        /// Notify that streamer has logged in.
        /// </summary>
        LoggedIn,

        /// <summary>
        /// We lost the connection
        /// </summary>
        StreamDied,

        /// <summary>
        /// Initial connection failed for some reason.
        /// </summary>
        FailedConnect,

        /// <summary>
        /// Re-login required according to target and settings.
        /// </summary>
        ReloginRequired,

        /// <summary>
        /// Notification that the streaming connection succeeded and should be usable.
        /// </summary>
        Connected,

        /// <summary>
        /// Indicate we are retrying the connection.
        /// </summary>
        Reconnecting,
    }

    /// <summary>
    /// States the Login/Logout/Connection states of the streamer.
    /// </summary>
    public enum StreamerStates : long
    {
        /// <summary>
        /// Data streamer is not logged in and does not have a pending login.
        /// </summary>
        Pre_Login = 0,
        /// <summary>
        /// Data Streamer has pre-failed to login.
        /// </summary>
        Login_Failed = 1,
        /// <summary>
        /// Data Streamer logged in then failed pre-emptively.
        /// </summary>
        Faulted_Out = 2,

        /// <summary>
        /// Data Streamer is currently logging in.
        /// </summary>
        Logging_In = 3,

        /// <summary>
        /// Data Streamer has logged in but not connected or idle in other state.
        /// </summary>
        Just_Logged_In = 4,

        /// <summary>
        /// Data Streamer is logged in and is in the process of connecting.
        /// </summary>
        Connecting = 5,

        /// <summary>
        /// Data Streamer is connected and idle or serving a stream.
        /// </summary>
        IdleOrStreaming = 6
    }

    public enum StreamerStatus : long
    {
        [Description("Pre-Start")]
        PreStart = 1,

        [Description("Running")]
        Started = 2,

        [Description("Paused")]
        Paused = 3,

        [Description("Killing")]
        Killing = 4,

        [Description("Killed")]
        Killed = 5,
    }

    /// <summary>
    /// A plain enum with gaps between the values, not flags. The gaps leave room for inserting
    /// subtypes without renumbering. Membership tests must compare for equality, never by bit.
    /// </summary>
    public enum StreamerSymbolSubType : long
    {
        Any                 =     0,
        // equity:
        L1                  =   10,
        L1NoStore           =   20,
        L2                  =   30,

        News                =   40,
        NewsStory           =   50,

        FundData            =   53,
        FDLoginReq          =   54,

        AnyBackfill         =   55,
        Backfill            =   60,
        BackfillOHLC        =   70,
        BackfillTICK        =   80,
        BackfillHIST        =   90,
        BackfillDOM         =   95,
        StreamingPVDOM      =   97,

        FullQuote           =  100,

        Trading             =  110,
        AccountData         =  120,
        NoCustQuoteSource   =  125,

        OptionChain         =  130,
        OptionChainInterest =  131,
        OptionChainQuote    =  140,

        NoAccountInfo       =  150,
        NoAuthPassword      =  160,

        Imbalances          =  170,
        LULD                =  180,

        Firehose            =  200,

        Scan                =  220,

        CoreDev             =  230,
    }

    [Flags]
    public enum StreamerSymbolSubTypeFlags : long
    {
        /// <summary>
        /// These bits are independent of the StreamerSymbolSubType numbers. Mapping between the two
        /// enums must be explicit.
        /// </summary>
        None                = 0,
        L1                  = 1 << 0,
        L1NoStore           = 1 << 1,
        L2                  = 1 << 2,
        News                = 1 << 3,
        NewsStory           = 1 << 4,
        /// <summary>
        /// AnyBackfill covers bits 5 to 7. Backfill covers only bits 5 and 6, so it excludes
        /// BackfillHIST.
        /// </summary>
        AnyBackfill         = 1 << 5 | 1 << 6 | 1 << 7,
        Backfill            = 1 << 5 | 1 << 6,
        BackfillOHLC        = 1 << 5,
        BackfillTICK        = 1 << 6,
        BackfillHIST        = 1 << 7,
        FullQuote           = 1 << 8,
        AccountData         = 1 << 9,
        OptionChain         = 1 << 10,
        FundData            = 1 << 11,
        IMbalances           = 1 << 12,
        /// <summary>
        /// Any sets bits 0 to 11, so it excludes IMbalances at bit 12. A flag added above bit 11
        /// needs Any widened.
        /// </summary>
        Any                 = 0b1111_1111_1111,
        /// <summary>
        /// Quotes groups every quote-level subscription: L1, L1NoStore, L2 and FullQuote.
        /// </summary>
        Quotes              = L1 | L1NoStore | L2 | FullQuote,
    }

    [Flags]
    public enum SymbolType
    {
        /// <summary>
        /// Any is 0, so HasFlag(Any) is true for every value. Test Any by equality instead.
        /// </summary>
        [Description("any")]
        Any = 0,
        [Description("Stock")]
        Stock=1,
        [Description("Option")]
        Option=2,
        [Description("Index")]
        Index=4,
        [Description("Mutual Fund")]
        MutFund=8,
        [Description("Future")]
        Future=16,
        [Description("Future Option")]
        FutureOpt=32,
        [Description("Warrant")]
        Warrant=64,
        [Description("Cash")]
        Cash=128,
        [Description("Crypto Currency")]
        Crypto=256,
        [Description("Crypto Currency Future")]
        CryptoFut= 512,
        [Description("Bond")]
        Bond=1024,
        [Description("Commodity")]
        Cmdty=2048,
        [Description("CFD")]
        CFD=4096,
        [Description("Global Index symbol")]
        GlobalIndex=8192,
        [Description("ALL TYPES")]
        ALL_TYPES = Stock | Option | Index | MutFund | Future | FutureOpt | Warrant | Cash | Crypto | CryptoFut | Bond | Cmdty | CFD
    }

    [Flags]
    public enum TimeFrameMilestone
    {
        None = 0,
        MarketClose = 0x1,
        MarketOpen = 0x2,
        BreakStart = 0x4,
        BreakEnd = 0x8,
        Rollover = 0x10,
        /// <summary>
        /// Default is 0xF, which covers close, open and both break edges but not Rollover.
        /// </summary>
        Default = 0xF,
    }

    public enum ValueChangeType
    {
        Added,
        Removed,
        Changed,
        Modified,
        Updated,
        Cleared,
        Reset,
        Refresh,
        FullReload,
        RowInserted,
        Items,
        Value,
        ValueChanged,
        ChangedVal,
        Add,
        Remove,
        Delete,
        Deleted,
    }

    /// <summary>
    /// Generic event handler for a single property changing where T is the property type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);
}
