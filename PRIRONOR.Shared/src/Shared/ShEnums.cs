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

        LAST = 16,

        // Kinds the chart window's files name that no member above covers (after LAST, so the
        // FIRST..LAST range stays as it is).
        [Description("Tick Up")]
        TickUp = 17,
        [Description("Point")]
        Point = 18,
        [Description("Mid Point")]
        MidPoint = 19,
        [Description("Kagi")]
        Kagi = 20,
        [Description("Pro Renko")]
        ProRenko = 21,
        [Description("Pro Renko Wicks")]
        ProRenko_Wicks = 22,
        [Description("SD Point && Figure")]
        SDPointOrFigure = 23,
        [Description("SD Point && Figure (Market)")]
        SDPointOrFigure_MktP = 24,
        [Description("Point && Figure (Market)")]
        PointOrFigure_MktP = 25,
        [Description("VbP Alternate")]
        VbP_Alt = 26,
        [Description("Area")]
        Area = 27,
        [Description("Heikin Ashi")]
        HeikinAshi = 28,
        [Description("Volume")]
        Volume = 29,
        [Description("Bars")]
        Bars = 30,
        [Description("Volume Bars")]
        Volume_Bars = 31,
        [Description("Volume Line")]
        Volume_Line = 32,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        LineChart = Line, LineCharts = Line, ClosingLine = Line, HistoricalLine = Line,
        Tick = Line_Tick, TickAll = Line_Tick, TicksChart = Line_Tick,
        Candle = Candlestick, CandleStick = Candlestick, Candlesticks = Candlestick, CandleChart = Candlestick, BarCandle = Candlestick,
        BarChart = OHLC, BarCharts = OHLC,
        Volume_Candle = Volume_Candlestick, VolCandleStick = Volume_Candlestick, CandleVolume = Volume_Candlestick,
        OHLCVolume = Volume_OHLC, BarsVolume = Volume_OHLC,
        Range = Range_Candlestick, RangeBars = Range_Candlestick, RangeChart = Range_Candlestick,
        PointOrFigure = PandF, PointAndFigure = PandF, PNF = PandF, POINT_FIGURE = PandF,
        RenkoChart = Renko, Brick = Renko,
        VbP = VbP_Candles, VolumeByPrice = VbP_Candles,
        HeikenAshi = HeikinAshi, HeikinAshiChart = HeikinAshi,
        // Chart styles and presets the chart window's files name that no member above covers (after
        // LAST, so the FIRST..LAST range the chart-type menu walks stays as it is).
        AiTrader = 33,
        Auto1Min = 34,
        AutoManX = 35,
        AutoXMin = 36,
        AutoXMinXBars = 37,
        Bar1Min = 38,
        BarEQX = 39,
        BarManX = 40,
        BarXMin = 41,
        BarXMinXBars = 42,
        CANDLESTICK_NO_GAPS = 43,
        CandleEquivolume = 44,
        CandleVolumeProfile = 45,
        Classic = 46,
        CloseOnlySticks = 47,
        ColoredBar = 48,
        ColoredOHLC = 49,
        ColoredTick = 50,
        Column = 51,
        DualTrend = 52,
        FOCandle = 53,
        FootprintBidAsk = 54,
        FootprintCandles = 55,
        HL = 56,
        HLC = 57,
        HLCBar = 58,
        HLCCandlestick = 59,
        HLCLogarithmic = 60,
        HLCO = 61,
        HLCOnlyCandlestick = 62,
        HLCOnlyLogarithmic = 63,
        HLCOnlyStandard = 64,
        HLCStandard = 65,
        HimaBars = 66,
        HistBar1 = 67,
        HistBar10 = 68,
        HistBar15 = 69,
        HistBar20 = 70,
        HistBar30 = 71,
        HistBar5 = 72,
        HistBar60 = 73,
        HistBarDay = 74,
        HistBarWeek = 75,
        HistChartFullMinus1 = 76,
        HollowCandle = 77,
        HollowCandleVolume = 78,
        Horizontal = 79,
        Intraday = 80,
        ItemTickAdv = 81,
        KagiPercent = 82,
        LineBreak = 83,
        LogarithmicHollow = 84,
        LogarithmicSolid = 85,
        MinXMinBars = 86,
        NormalizedOHLC = 87,
        OHLCColored = 88,
        OpenCloseSticks = 89,
        OpenOnlySticks = 90,
        PercentDelta = 91,
        PriceRange = 92,
        PriceRangeAbsolute = 93,
        RPInverted = 94,
        RPNoninverted = 95,
        RangeXPips1 = 96,
        RangeXPips2 = 97,
        RenkoTickAdv = 98,
        SecXSecBars = 99,
        SecondBars = 100,
        StandardHollow = 101,
        StandardSolid = 102,
        Swing = 103,
        TACandle = 104,
        TickXTicks1 = 105,
        TickXTicks2 = 106,
        Tradingview = 107,
        VolHLC = 108,
        // Kinds whose price labels step by at least their frequency (apart from the list's Line Tick and Tick Candle, whose frequency is a count of ticks)
        LineTick = 109,
        TickCandle = 110,
        // A line through every tick on a time axis, which no chart-type list offers (the list's Line Tick counts ticks and traces by its candles)
        TickLine = 111,
        // Other spellings used by the program's files (aliases): the chart-type menu walks
        // HistChart1..MaxDef, the FIRST..LAST range.
        HistChart1 = Line,
        MaxDef = LAST,
        HollowCandles = HollowCandle,
        CandlestickLine = Line,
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
        Quarter,
        // the 1 to 5 minute frequencies historical charts saved (streaming charts show them as ticks)
        Min1,
        Min2,
        Min3,
        Min4,
        Min5,
        // Other spellings used by the program's files (aliases).
        SecTick = Tick,
        // Kinds the program's files name that no member above covers.
        TimeFrame = 15,
        Bars = 16,
        ATR = 18,
        HalfYear = 19,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Seconds = Time,
        TimeBased = Time,
        Min = Time,
        Minute = Time,
        Ticks = Tick,
        Ticker = Tick,
        Points = Volume,
        PercentRange = Range,
        PercentOpen = Range,
        ByBoxSize = BoxSize,
        RenkoKagi = BoxSize,
        Renko = BoxSize,
        Reversal = BoxSize,
        Day = Days,
        Daily = Days,
        DailyBar = Days,
        EOD = Days,
        Week = Weeks,
        Weekly = Weeks,
        WeeklyBar = Weeks,
        Month = Months,
        Monthly = Months,
        MonthlyBar = Months,
        Quarters = Quarter,
        Quarterly = Quarter,
        Year = Years,
        Yearly = Years,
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
        /// <summary>
        /// A hotkey forwarded to the global hotkey window instead of running in the window where
        /// its key was pressed; outside All.
        /// </summary>
        ShowLogoDashboard = 128,
        // Other spellings the hotkey editor and windows use.
        TickChart = HistChart,
        ChartHistorical = HistChart,
        IIChart = IntraChart,
        ChartIntraDay = IntraChart,
        Level2 = LII,
        TicketWin = TradeTicket,
        Ticket = TradeTicket,
        ViewWin = AccountView,
        LightTicket = AccountView,
        Anywhere = Global,
    }

    public enum MTMarkLocation
    {
        Above,
        Below,
        Right,
        Left,
        WatermarkBottom,
        WatermarkTop,

        // Other spellings used by the program's files (aliases; MTContentWindow.GetWindowImage
        // draws BottomLeft below the image, TopLeft above it, TopRight and BottomRight upright at
        // the left and right edges).
        BottomLeft = Below, BottomCenter = Below, MiddleBottom = Below,
        TopLeft = Above, UpperLeft = Above,
        TopRight = Left, UpperRight = Left, Outside_UpperRight = Left,
        BottomRight = Right,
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
        // The names the quote grid's row images use: SymImg_<hex code>_<meaning>.
        SymImg_2D_LOCATE_Short = LocateNone,
        SymImg_41_ALERT_Triggered = AlertActive,
        SymImg_50_ALERT_WaitingForPrice = AlertPassive,
        SymImg_8_LOCATE_LongHave_InFront_of_Station = 0x08,
        SymImg_10_LOCATE_LongHave_OutSideOfTown = 0x10,
        // The names the quote grid's cell images (001 MTCellImage.cs) use: <image kind>_<meaning>.
        // The three "no flag" names of the FSI column must stay distinct values.
        H_None = Nothing,
        C_None = Space,
        FI_PermSnapshot = FSI_Normal,
        HS_SSR = SSRI,
        AC_AlertComp = AlertActive,
        AS_ParkedOrder = AlertPassive,
        U_Recent = UPCRestricted,
        DE_Delayed = RTFDelayed,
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

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Boolean = CheckBox, Checkbox = CheckBox,
        Toggle = ToggleButton,
        Options = RadioButtons, BoolOptions = RadioButtons, RadiosHorz = RadioButtons,
        Selection = ComboBox,
        Integer = NumSpinField, Numeric = NumSpinField,
        Text = TextBox,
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
        Active,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Green = Active,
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

        /// <summary>
        /// The site's real (not the cached) login came up.
        /// </summary>
        LoginRealUp,

        /// <summary>
        /// A (re)connection was asked for.
        /// </summary>
        ConnectRequested,

        // Other spellings used by the program's files (aliases).
        LoginNeeded = ReloginRequired,
        OauthLoginNeeded = ReloginRequired,
        InactivityLogout = ReloginRequired,
        LogoutRequested = ReloginRequired,
        LoginFailed = FailedConnect,
        Connecting_Error = FailedConnect,
        LoginOK = LoggedIn,
        ConnectionFault = StreamDied,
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
        IdleOrStreaming = 6,

        /// <summary>
        /// Data Streamer has logged out.
        /// </summary>
        LoggedOut = 7,

        // Other spellings used by the program's files (aliases).
        PreLogin = Pre_Login, Stopping = Pre_Login, LoginUp = Pre_Login, UnavailableInService = Pre_Login,
        LoginFailed = Login_Failed, Paused = Login_Failed, ConnectionLost = Login_Failed, Disconnected = Login_Failed, INIT_FAILED = Login_Failed,
        Faulted = Faulted_Out, Stopped = Faulted_Out, ShutDown = Faulted_Out, Offline = Faulted_Out, ERRORED = Faulted_Out, MISSING_P3 = Faulted_Out,
        LoggingIn = Logging_In, Starting = Logging_In, InLogin = Logging_In,
        LoggedIn = Just_Logged_In, State_LoggedIn = Just_Logged_In, SettingUpConnection = Just_Logged_In, ConnectorSetup = Just_Logged_In, ConnectReady = Just_Logged_In,
        Active = Connecting,
        Streaming = IdleOrStreaming, SettingUpSubscription = IdleOrStreaming, ReconnectActive = IdleOrStreaming, Connected = IdleOrStreaming, CONNECTED = IdleOrStreaming,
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

        // Other spellings used by the program's files (aliases).
        Stopped = PreStart, NotStarted = PreStart, NOT_STARTED = PreStart, Inited = PreStart, Idle = PreStart, SS_STOPPED = PreStart, Notifier = PreStart,
        Running = Started,
        SelfPaused = Paused, Waiting4Login = Paused, Disconnected = Paused, InProgressPaused = Paused, Ended = Paused, WaitRestart = Paused, Aborted = Paused, STOPPED = Paused, SS_SUSPENDED = Paused,
        Dead = Killed,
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

        // Kinds the program's files name that no member above covers (inside the backfill range
        // 55..99 where they are backfills).
        HistoricQuote       =   81,
        HistoricOptionTrade =   82,
        HistoricWeekBarTrade =  91,
        HistoricMonthBarTrade = 92,
        HistoricYearBarTrade =  93,
        MULTI_SYM_TIMEFRAME =   94,
        HistoricalDemandMin =   72,
        HistoricalOpenBar   =   98,
        Watchlist           =   11,
        LastTrade           =   12,
        Level1_ETF          =   13,
        CF_QUOTESTRING_NotifyMode = 14,
        Greeks              =   15,
        DelayedQuote        =   16,
        SnapToLast          =  101,
        Option              =  240,
        OptionMbo           =  241,
        OptionChainMbo      =  242,
        RefPriceSource      =  243,
        Stock               =  250,
        Futures             =  251,
        MUTUALFUND          =  252,
        INDEX               =  253,
        CANDLES             =  254,
        OPTIONEXCHANGE      =  255,
        INDEXEXCHANGE       =  256,
        OPTIONEXPIRATIONS   =  257,
        EventSplitDivs      =  260,
        EventTrialHistory   =  261,
        TradesIQXInc        =  262,
        TickT1ExtTime       =  263,
        TickT3ExtTimeUS     =  264,
        TickT1US            =  265,
        // a kind of its own: a site that lists it keeps the accounts of a login (it has none of its own)
        MarketData          =  266,

        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Unspecified = Any, None = Any, NONE = Any, RefNone = Any,
        Level1 = L1, Quote = L1, QUOTE = L1, StreamingQuotes = L1, RealtimeQuote = L1, Quotes = L1, OptionRisk = L1,
        DELAYEDQUOTE = DelayedQuote, FIXEDDELAYED = DelayedQuote,
        Level2 = L2, Quote2 = L2, LEVEL_II = L2, LevelII = L2, BaseType_LevelII = L2, MarketDepth = L2, DepthOfMarket = L2, SSST_LEVEL_II_FULL = L2,
        NEWS = News, NEWSSTORY = NewsStory,
        Financial = FundData, INSTRUMENT = FundData,
        Default = Backfill, HistoricTrade = Backfill, IntraOrTickData = Backfill, REALTIME = Backfill,
        HistoricMinuteBarTrade = BackfillOHLC, IntradayHistory = BackfillOHLC, Intraday = BackfillOHLC, IntradayData = BackfillOHLC, IntradayPlus = BackfillOHLC,
        IntradayGeneral = BackfillOHLC, IntradayTrade = BackfillOHLC, CHART_INTRADAY_MIN = BackfillOHLC, RefOHLC = BackfillOHLC, HistoricalOpenMin = BackfillOHLC,
        ForecastTickerSubTypeIntraday = BackfillOHLC, RangeBars = BackfillOHLC,
        HistoricTrade_Ticks = BackfillTICK, Tick = BackfillTICK, TICK = BackfillTICK, Ticks = L1, TickData = BackfillTICK, BACKFILLTICK = BackfillTICK,
        CHART_INTRADAY_TICK = BackfillTICK, RefTicks = BackfillTICK, TimeSalesAndAccessors = BackfillTICK, LULDTimeAndSales = BackfillTICK, RawData = BackfillTICK,
        HistoricDayBarTrade = BackfillHIST, NonIntradayHistory = BackfillHIST, EOD_History = BackfillHIST, HistBackfill = BackfillHIST, HistoricalData = BackfillHIST,
        HistoricalDailyPlus = BackfillHIST, DayOrHigher = BackfillHIST, BACKFILLHIST = BackfillHIST, BACKFILLEOD = BackfillHIST, Hist_EOD_Data = BackfillHIST,
        HISTORY = BackfillHIST, CHART_HIST_Years = BackfillHIST, HistoricalChartRetrieve = BackfillHIST, HistoricalDemandBar = BackfillHIST,
        HistoricPhase = BackfillDOM, PriceVolume = BackfillDOM, IntradayPriceVolume = BackfillDOM,
        IntradayPriceVolumeStreaming = StreamingPVDOM,
        GridFull = FullQuote, AggregatedQuotes_All = FullQuote,
        MTTradingEnabled = Trading, TradingExchange = Trading,
        OPTIONCHAIN = OptionChain, OptionChains = OptionChain,
        OptionQuote = OptionChainQuote, L1OptionChain = OptionChainQuote, OptionMarket = OptionChainQuote,
        OPTION = Option,
        STOCK = Stock, FUTURE = Futures,
        Imbalance = Imbalances, CurrentDayNotifications = Imbalances,
        LULDChannel = LULD,
        FirehoseMetatrader = Firehose,
        Portfolio = L1,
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

        // Quote grades and parts of a window's subscriptions that the program's files name.
        NOT_DELAYED_QUOTE   = 1 << 13,
        QUOTE_OR_BETTER     = 1 << 14,
        TRADE_OR_BETTER     = 1 << 15,
        LAST_OR_BETTER      = 1 << 16,
        REALTIME_PUBLIC     = 1 << 17,
        Volume              = 1 << 18,

        /// <summary>
        /// Every bit above.
        /// </summary>
        All                 = Any | IMbalances | NOT_DELAYED_QUOTE | QUOTE_OR_BETTER | TRADE_OR_BETTER | LAST_OR_BETTER | REALTIME_PUBLIC | Volume,

        // Other spellings used by the program's files (aliases).
        NONE = None, SubTypeAll = All,
        NEWS = News, NEWSSTORY = NewsStory, INSTRUMENT = FundData,
        Quote = L1, Quote2 = L2, SingleDetail = L1, Main = Quotes, RequestFlagPQuote = FullQuote, Trade = AccountData,
        AccountReqBasic = AccountData, AccountReqAdditional = AccountData,
        IntradayHistoryBasic = BackfillOHLC, IntradayHistoryLite = BackfillOHLC, IntradayHistoryAdditional = BackfillTICK, NonIntradayHistory = BackfillHIST,
        HistoricTrade_Day = BackfillHIST, HistoricTrade_Week = BackfillHIST, HistoricTrade_Month = BackfillHIST, HistoricTradeTicks = BackfillTICK,
        HistoricQuote = BackfillTICK, HistoricOptionTrade = BackfillOHLC, HistoricPhase = BackfillOHLC,
        BackfillRT = Backfill, BackfillHist = BackfillHIST,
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
        [Description("Exchange Option")]
        OPTIONEXCHANGE=16384,
        [Description("ALL TYPES")]
        ALL_TYPES = Stock | Option | Index | MutFund | Future | FutureOpt | Warrant | Cash | Crypto | CryptoFut | Bond | Cmdty | CFD | GlobalIndex,

        // Kinds the program's files name that no member above covers.
        EuropeanOption = 0x8000,
        IndexOption = 0x10000,
        ManualOption = 0x20000,
        OptionOnIndex = 0x40000,
        OtherOption = 0x80000,
        OtherOptionOnIndex = 0x100000,
        Bull = 0x200000,
        Bear = 0x400000,
        Cashflow = 0x800000,
        CryptoStock = 0x1000000,
        CryptoStockForex = 0x2000000,
        // Kinds the program's files tell apart from the ones above in their switches.
        ETF = 0x4000000,
        OPTFUT = 0x8000000,
        DEFI = 0x10000000,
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
        // Kinds the program's files name that no member above covers.
        ForwardFilled = 0x20,
        XXDaysOut = 0x40,
        XXWeeksOut = 0x80,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        NewMarketDayStart = MarketOpen,
        All = MarketClose|MarketOpen|BreakStart|BreakEnd|Rollover,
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
