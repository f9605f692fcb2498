/*
 * Holds one user's settings as public fields that XmlSerializer reads and writes, grouped by name
 * prefix into trading, chart, grid, backup, option, format and window options. Each initializer is
 * the value a field keeps when the file has no element for it, so an older or shorter file still
 * loads with every missing setting at its initializer. Fonts reach the file through XmlFont
 * wrapper properties. ClearSensitive empties the login and account collections, and PostOpen
 * relinks trade accounts after a load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using static PRIRONOR.MTSettings;

namespace PRIRONOR
{
	/// <summary>
	/// The user's roaming settings (<user>_r.user.config, encrypted with the account key), read
	/// and written through the MTSettings properties. XmlSerializer leaves out a field whose value
	/// equals its DefaultValue, so each attribute matches its initializer.
	/// </summary>
	public class RConfig : PRIRONOR.Config.MTConfigBase
	{
		/// <summary>
		/// Forgets the stored logins and accounts of data feeds and brokers.
		/// </summary>
		public void ClearSensitive()
		{
			// Only these four collections are emptied; window layouts, alert defaults, the trading
			// PIN fields and every other setting keep their values.
			Sites.Clear();
			ShareSites.Clear();
			TradeSites.Clear();
			CachedAccounts.Clear();
		}

		/// <summary>
		/// Attribute and initializer must stay equal: if DefaultValue said true while the
		/// initializer said false, a user's true would be left out on save and come back as false
		/// on the next load.
		/// </summary>
		[DefaultValue(true)]
		public bool AlertsEnabled = true;
		/// <summary>
		/// A string with a null initializer and no DefaultValue is left out of the file while null
		/// and written once it holds text.
		/// </summary>
		public string CurrentColorSchemeID = null;
		[DefaultValue(true)]
		public bool SORTER_AutoCloseFilters = true;
		public string VisualTheme = null;
		[DefaultValue(VisualStyle.Office2010Silver)]
		public VisualStyle VisualStyle = VisualStyle.Office2010Silver;
		[DefaultValue(0)]
		public int IMBALANCES_MinImbalanceForInd = 0;
		[DefaultValue(1)]
		public int TRADE_SaveTradelogDays = 1;
		[DefaultValue(1)]
		public int SaveAlertlogDays = 1;
		/// <summary>
		/// Created here so that a file without this element still leaves a manager in place instead
		/// of null.
		/// </summary>
		public SymbolLinkManager SymbolLinkMgr = new SymbolLinkManager();
		[DefaultValue(true)]
		public bool SPIKEFILTER_Enabled = true;
		[DefaultValue(1.0)]
		public double SPIKEFILTER_MinPrice = 1.0;
		public string SPIKEFILTER_ExcludedSymbols = null;
		[DefaultValue(10.0)]
		public double SPIKEFILTER_TriggerVariancePT = 10.0;
		[DefaultValue(60.0)]
		public double SPIKEFILTER_MaxTimeFromPreviousQuote = 60.0;
		[DefaultValue(10)]
		public int SPIKEFILTER_TriggerVarianceTicks = 10;
		/// <summary>
		/// The cast makes the attribute hold a long, the field's own type, rather than the int the
		/// bare literal would give.
		/// </summary>
		[DefaultValue((long)300000000)]
		public long SPIKEFILTER_MaxDurationTimeTicks = 300000000;
		[DefaultValue(10)]
		public int SPIKEFILTER_MaxDurationTrades = 10;
		[DefaultValue(5.0)]
		public double SPIKEFILTER_PTFromBid = 5.0;
		[DefaultValue(5.0)]
		public double SPIKEFILTER_PTFromAsk = 5.0;
		[DefaultValue(false)]
		public bool EULASigned = false;
		public string TradingPIN = null;
		[DefaultValue(false)]
		public bool TRADE_RememberAutoTransmit = false;
		/// <summary>
		/// A value-type field with neither initializer nor DefaultValue, like this enum, starts at
		/// the enum's zero value and is written on every save.
		/// </summary>
		public SecurityAuthFreq TradingAuthFreq;
		[DefaultValue(0)]
		public int TradingPINNumFails = 0;
		[DefaultValue(30)]
		public int TradingAuthInactivityMin = 30;
		[DefaultValue(true)]
		public bool CHARTS_ShowNewsBulbs = true;
		[DefaultValue(true)]
		public bool ShowTipsOnStartup = true;
		[DefaultValue(0)]
		public int LastTipShown = 0;
		public ChartFillImage CHART_TradeFillsImage;
		[DefaultValue(true)]
		public bool TRADE_ShowOrderPriceOnYAxis = true;
		[DefaultValue(true)]
		public bool TRADE_ChartShowPriceOnCapsule = true;
		[DefaultValue(false)]
		public bool TRADE_ShowPriceAcrossWholeChart = false;
		[DefaultValue(false)]
		public bool TRADE_ChartShowFilledTransSize = false;
		[DefaultValue(true)]
		public bool TRADE_ChartShowFilledLines = true;
		/// <summary>
		/// The 8f literal keeps the attribute's value a float, matching the field.
		/// </summary>
		[DefaultValue(8f)]
		public float TRADE_CapsuleFontSize = 8f;
		public ChartPosValueShown TRADE_ChartPosValueShown;
		[DefaultValue(5)]
		public int TRADE_ChartFilledDisplayTime = 5;
		[DefaultValue(5)]
		public int TRADE_ErrorTooltipDuration = 5;
		[DefaultValue(false)]
		public bool TRADE_DoubleClickBidAskToTrade = false;
		[DefaultValue(false)]
		public bool TRADE_SingleClickBidAskToTrade = false;
		[DefaultValue(false)]
		public bool TRADE_DoubleClickLastToTrade = false;
		[DefaultValue(false)]
		public bool TRADE_SendToAllTradeTickets = false;
		[DefaultValue(false)]
		public bool TRADE_RestrictToL2QTY = false;
		[DefaultValue(true)]
		public bool TRADE_ConfirmSubmit = true;
		[DefaultValue(true)]
		public bool TRADE_ConfirmFlattenReverse = true;
		[DefaultValue(true)]
		public bool TRADE_ShowSuccessSubmit = true;
		[DefaultValue(true)]
		public bool TRADE_ShowHoverTooltips = true;
		[DefaultValue(false)]
		public bool TRADE_ShowTransactionsAfterSubmit = false;
		[DefaultValue(false)]
		public bool TRADE_DOM_AutoOrderType = false;
		[DefaultValue(0)]
		public int TRADE_DOM_QuickOrderButtonDefaults = 0;
		[DefaultValue(false)]
		public bool TRADE_L2_BuyOnRight = false;
		[DefaultValue(false)]
		public bool TRADE_L2_TicketOnButtom = false;
		[DefaultValue(false)]
		public bool TRADE_UseCompactTradeTicket = false;
		[DefaultValue(false)]
		public bool TRADE_UseActionButtons = false;
		[DefaultValue(false)]
		public bool TRADE_ClearOnSubmit = false;
		[DefaultValue(false)]
		public bool TRADE_PausePricePegOnActionHover = false;
		[DefaultValue(false)]
		public bool TRADE_DoNotDefaultQTY = false;
		[DefaultValue(true)]
		public bool TRADE_PromptToAutoConfigure = true;
		/// <summary>
		/// Collection fields start as empty instances, so a file with no element for one leaves an
		/// empty collection rather than null and readers can enumerate at once.
		/// </summary>
		public SafeSerializableDictionary<string, KeyVal> TabQTYItems = new SafeSerializableDictionary<string, KeyVal>();
		public TabQTYDisplayOptions TRADE_TabQTYDisplayOptions;
		public string TRADE_TabQTYCustValues = null;
		[DefaultValue(true)]
		public bool TRADE_SaveTradeBeads = true;
		[DefaultValue(false)]
		public bool TRADE_ShareTradeBeads = false;
		public SafeSerializableDictionary<string, ShareAction> LastShareActionByType = new SafeSerializableDictionary<string, ShareAction>();
		public ShareAction LastShareAction;
		public SafeSerializableDictionary<string, decimal> DOMSymbolPriceInc = new SafeSerializableDictionary<string, decimal>();
		[DefaultValue(false)]
		public bool DOM_ShowCursorPL = false;
		public SafeSerializableDictionary<string, OrderType> TRADE_OrderTypePanelExcludes = new SafeSerializableDictionary<string, OrderType>();
		public SafeSerializableDictionary<string, string> SavedOrderButtonOrders = new SafeSerializableDictionary<string, string>();
		[DefaultValue("Eastern Standard Time")]
		public string DisplayTimeZoneID = "Eastern Standard Time";
		[DefaultValue(true)]
		public bool BringWindowsToFrontWhenActive = true;
		[DefaultValue(false)]
		public bool SeparateIconForPortfolios = false;
		[DefaultValue(false)]
		public bool SeparateIconForChildWindows = false;
		[DefaultValue(false)]
		public bool SeparateIconForTradingWindows = false;
		[DefaultValue(false)]
		public bool ChildWindowsOnTop = false;
		[DefaultValue(false)]
		public bool MinimizeToNotificationArea = false;
		[DefaultValue(false)]
		public bool RestoreNotificationAreaOnDoubleClick = false;
		[DefaultValue(true)]
		public bool ShowWinLocator = true;
		[DefaultValue(true)]
		public bool SnapWindowsEnabled = true;
		[DefaultValue(10)]
		public int SnapDistance = 10;
		public PortValueBasisEnum PortValueBasis;
		[DefaultValue(true)]
		public bool ShowFloatingLogo = true;
		[DefaultValue(false)]
		public bool RibbonDisplayResizesForm = false;
		[DefaultValue(true)]
		public bool SymbolLookupAutoComplete = true;
		[DefaultValue(false)]
		public bool DOM_StaticScroll = false;
		[DefaultValue(true)]
		public bool TypeToFilter_AlertLog = true;
		[DefaultValue(true)]
		public bool TypeToFilter_TradeLog = true;
		[DefaultValue(true)]
		public bool TypeToFilter_AccountView = true;
		[DefaultValue(true)]
		public bool AUTOBACKUP_Enabled = true;
		[DefaultValue(false)]
		public bool AUTOBACKUP_SessionStart = false;
		[DefaultValue(true)]
		public bool AUTOBACKUP_OnceADay = true;
		/// <summary>
		/// With no DefaultValue this date is written on every save, even while it still holds
		/// DateTime.MinValue.
		/// </summary>
		public DateTime AUTOBACKUP_LastBackupDate = DateTime.MinValue;
		public string AUTOBACKUP_Dir = null;
		[DefaultValue(10)]
		public int AUTOBACKUP_NumBackups = 10;
		public ExportContent AUTOBACKUP_Content;
		public ExportContent DefaultExportContent;
		[DefaultValue(false)]
		public bool OPTSELECT_LastPutCall = false;
		public OptionStrikeRange OPTSELECT_LastStrikeRange;
		[DefaultValue(10)]
		public int OPT_NearMoneyNumStrikes = 10;
		[DefaultValue(false)]
		public bool OPT_ChainUseQuoteSource = false;
		public string DefaultOptionSourceID = null;
		public OptGreekBasisEnum OPT_GreekCalcBasis;
		[DefaultValue(0.05)]
		public double OPT_ZeroRiskRate = 0.05;
		[DefaultValue(true)]
		public bool OPT_ChainAutoCollapse = true;
		public string DefaultBackfillSourceID = null;
		[DefaultValue(StreamerSymbolSubType.BackfillOHLC)]
		public StreamerSymbolSubType DefaultBackfillType = StreamerSymbolSubType.BackfillOHLC;
		public string DefaultHistBackfillSourceID = null;
		public SafeSerializableDictionary<string, string> LastUsedID = new SafeSerializableDictionary<string, string>();
		public string DefaultTimeframeID = null;
		public string DefaultTradeAccountKey = null;
		/// <summary>
		/// Size is a struct with no DefaultValue, so it is written on every save; an unset value
		/// reads back with width and height of zero.
		/// </summary>
		public System.Drawing.Size SettingsWinSize;
		public string LayoutLibraryLastUsedScreenDeviceName = null;
		public TList<string> TRADEADMIN_SyncedAccounts = new TList<string>();
		[DefaultValue(false)]
		public bool GRID_HighlightFullRow = false;
		[DefaultValue(false)]
		public bool GRID_SubTotalsAsSymbols = false;
		[DefaultValue(false)]
		public bool GRID_BoldSubTotals = false;
		[DefaultValue(false)]
		public bool GRID_LASTColoringByRange = false;
		[DefaultValue(false)]
		public bool GRID_NoSignOnColoredCells = false;
		[DefaultValue(false)]
		public bool GRID_ShowPercentSign = false;
		[DefaultValue(true)]
		public bool GRID_StripeRows = true;
		[DefaultValue(true)]
		public bool GRID_HighlightDayHighLow = true;
		[DefaultValue(true)]
		public bool GRID_HighlightBidAsk = true;
		[DefaultValue(false)]
		public bool GRID_SolidHighlightsHiLo = false;
		[DefaultValue(false)]
		public bool GRID_SolidHighlightsBidAsk = false;
		[DefaultValue(false)]
		public bool GRID_TotalsOnTop = false;
		[DefaultValue(true)]
		public bool GRID_ShowNameNotesTooltip = true;
		[DefaultValue(true)]
		public bool GRID_SortNullAtEnd = true;
		[DefaultValue(false)]
		public bool GRID_HideEmptyGroups = false;
		[DefaultValue(true)]
		public bool GRID_TypeToAddSymbol = true;
		[DefaultValue(2)]
		public int GRID_AlignMinPriceDigits = 2;
		[DefaultValue(false)]
		public bool LEVELII_ReversePriceVol = false;
		[DefaultValue(false)]
		public bool PRESSURE_ShowNetImbalance = false;
		[DefaultValue(100)]
		public int LEVELII_Performance = 100;
		[DefaultValue(100)]
		public int CHART_Performance = 100;
		[DefaultValue(100)]
		public int CHART_InlinePerformance = 100;
		[DefaultValue(1)]
		public int CHART_LineWidth = 1;
		// The fonts are written through XmlFont under their own names (Mono's XmlSerializer
		// refuses a Font member, which has no parameterless constructor).
		[XmlIgnore]
		public Font CHART_LabelFont = null;
		/// <summary>
		/// The XmlElement name writes this wrapper under the Font field's own name, so the file
		/// shows CHART_LabelFont; each get and set converts between Font and XmlFont, and the Font
		/// field above is the one the rest of the code reads.
		/// </summary>
		[XmlElement(nameof(CHART_LabelFont))]
		public XmlFont CHART_LabelFontXML { get { return CHART_LabelFont; } set { CHART_LabelFont = value; } }
		[XmlIgnore]
		public Font CHART_FixedTextFont = null;
		/// <summary>
		/// Same pairing as the label font: the element is named after CHART_FixedTextFont and the
		/// value passes through XmlFont on every read and write.
		/// </summary>
		[XmlElement(nameof(CHART_FixedTextFont))]
		public XmlFont CHART_FixedTextFontXML { get { return CHART_FixedTextFont; } set { CHART_FixedTextFont = value; } }
		[DefaultValue(5)]
		public int CHART_NumDays = 5;
		[DefaultValue(5)]
		public int CONSOLIDATE_TickDays = 5;
		public long SDATA_ConsolidatePromptNoShowDate = 0;
		[DefaultValue(true)]
		public bool CHART_ActiveQuoteSub = true;
		[DefaultValue(true)]
		public bool CHART_AutoBackfill = true;
		[DefaultValue(true)]
		public bool CHART_AutoHistBackfill = true;
		[DefaultValue(true)]
		public bool CHART_HistRealtimeUpdates = true;
		[DefaultValue(true)]
		public bool CHART_ShowSymbolInLegends = true;
		[DefaultValue(true)]
		public bool CHART_ShowWatermark = true;
		[DefaultValue(true)]
		public bool CHART_ShowWatermarkCompanyName = true;
		[DefaultValue(true)]
		public bool CHART_LastHighLowOfDay = true;
		[DefaultValue(false)]
		public bool CHART_YAxisOnLeft = false;
		[DefaultValue(30)]
		public int CHART_CandleMaxWidth = 30;
		[DefaultValue(1)]
		public int CHART_OHLCMinWidth = 1;
		[DefaultValue(20)]
		public int CHART_OHLCMaxWidth = 20;
		[DefaultValue(14)]
		public int CHART_ScrollbarHeight = 14;
		public ChartIntradayCaptionStyle CHART_IntradayCaptionStyle;
		[DefaultValue(false)]
		public bool CHART_AlwaysTrace = false;
		[DefaultValue(false)]
		public bool CHART_TraceShowXYValues = false;
		[DefaultValue(false)]
		public bool CHART_TraceShowYOnRight = false;
		[DefaultValue(false)]
		public bool CHART_DefaultTraceFreestyle = false;
		[DefaultValue(true)]
		public bool CHART_WheelScrolls = true;
		[DefaultValue(false)]
		public bool CHART_WheelOnAxis = false;
		[DefaultValue(30)]
		public int CHART_AutoScrollToLatest = 30;
		[DefaultValue(false)]
		public bool CHART_IncludeOddLots = false;
		[DefaultValue(false)]
		public bool CHART_SaveVWAPHistAnchor = false;
		[DefaultValue(false)]
		public bool CHART_TrendlinesUnique = false;
		[DefaultValue(true)]
		public bool CHART_HoverPriceTooltip = true;
		[DefaultValue(true)]
		public bool CHART_AntiAliasLines = true;
		[DefaultValue(false)]
		public bool CHART_AllowPriceLabelsOverlap = false;
		[DefaultValue(true)]
		public bool CHART_CandleOutline = true;
		[DefaultValue(false)]
		public bool CHART_CandleAlignOnHour = false;
		[DefaultValue(false)]
		public bool CHART_CandleHollow = false;
		[DefaultValue(false)]
		public bool CHART_CandleThickWicks = false;
		[DefaultValue(false)]
		public bool CHART_CandleSameColorWicks = false;
		[DefaultValue(false)]
		public bool CHART_CandleSameColorTicks = false;
		[DefaultValue(false)]
		public bool CHART_CandleOutlineNarrow = false;
		[DefaultValue(true)]
		public bool CHART_AutoAssignIndColorsOnMain = true;
		[DefaultValue(false)]
		public bool CHART_ScrollOneCandle = false;
		[DefaultValue(true)]
		public bool CHART_GridLinesHorizontal = true;
		[DefaultValue(true)]
		public bool CHART_GridLinesVertical = true;
		public DashStyle CHART_GridLineStyle;
		public CHART_SessionGridLineStyle CHART_SessionGridLines;
		[DefaultValue(true)]
		public bool CHART_TemplateLoadResize = true;
		public DrawType CHART_DefaultDrawItemType;
		[DefaultValue(true)]
		public bool CHART_IndSelectHighlight = true;
		[DefaultValue(false)]
		public bool CHART_IndSelectColor = false;
		[DefaultValue(false)]
		public bool CHART_IndSelectThickness = false;
		[DefaultValue(false)]
		public bool CHART_IndSelectValue = false;
		[DefaultValue(true)]
		public bool CHART_IndHandCursor = true;
		public IndicatorEditHandling CHART_IndEditAction;
		[DefaultValue(true)]
		public bool CHART_AlertTrendlineDeletePrompt = true;
		public List<ChartFrequency> CHART_LastUsedFreq = new List<ChartFrequency>();
		public List<ChartFrequency> CHART_LastUsedHistFreq = new List<ChartFrequency>();
		public ChartExtendedHoursDisplay CHART_ShowExtendedHours;
		/// <summary>
		/// With no initializer this DayOfWeek starts at Sunday, its zero value, and is written on
		/// every save.
		/// </summary>
		public DayOfWeek CHART_StartOfWeek;
		[DefaultValue(false)]
		public bool CHART_CustPrintScreenHandling = false;
		[DefaultValue(false)]
		public bool CHART_PrintBlackWhite = false;
		/// <summary>
		/// Null arrays are left out of the file, so both Fibonacci level lists read back as null,
		/// not empty, when never set; any reader must allow for null.
		/// </summary>
		public double[] CHART_CustFibTraceLevels = null;
		public double[] CHART_CustFibFanLevels = null;
		public Size LastBFSourceSelectorSize;
		[DefaultValue(false)]
		public bool CHARTIND_RemoveOnDoubleClick = false;
		[DefaultValue(true)]
		public bool PromptInactiveWindows = true;
		[DefaultValue(true)]
		public bool CheckUpdatesOnStartup = true;
		[DefaultValue(true)]
		public bool CheckOpenOrdersOnExit = true;
		[DefaultValue(true)]
		public bool CheckOpenPositionsOnExit = true;
		[DefaultValue(true)]
		public bool PromptCloseDashboard = true;
		[DefaultValue(true)]
		public bool PromptScanPortChange = true;
		[DefaultValue(7.0)]
		public double NEWS_NumDaysToKeep = 7.0;
		public MTLanguages AppLanguage;
		[DefaultValue("en-US")]
		public string AppCulture = "en-US";
		[DefaultValue(true)]
		public bool ShowDecimalsOnTotals = true;
		/// <summary>
		/// A .NET custom numeric format with two required and two optional decimals: 1234.5 shows
		/// as 1,234.50 and 0.123456 as 0.1235.
		/// </summary>
		[DefaultValue("#,##0.00##")]
		public string PriceFormat = "#,##0.00##";
		/// <summary>
		/// Always two decimals with group separators, so -1234.5 shows as -1,234.50.
		/// </summary>
		[DefaultValue("#,##0.00")]
		public string ChangeFormat = "#,##0.00";
		[DefaultValue("#,##0")]
		public string IntegerFormat = "#,##0";
		[DefaultValue("#,##0")]
		public string QuantityFormat = "#,##0";
		[DefaultValue("#,##0")]
		public string Dec0Format = "#,##0";
		[DefaultValue("#,##0.0")]
		public string Dec1Format = "#,##0.0";
		[DefaultValue("#,##0.00")]
		public string Dec2Format = "#,##0.00";
		[DefaultValue("#,##0.000")]
		public string Dec3Format = "#,##0.000";
		[DefaultValue("MM/dd/yyyy")]
		public string DateFormat = "MM/dd/yyyy";
		[DefaultValue("MM/dd/yyyy HH:mm:ss")]
		public string DateTimeFormat = "MM/dd/yyyy HH:mm:ss";
		/// <summary>
		/// In these time formats HH is the 24-hour hour and mm the minute, while MM in the date
		/// formats is the month, so the letter case must be kept as written.
		/// </summary>
		[DefaultValue("HH:mm")]
		public string ShortTimeFormat = "HH:mm";
		[DefaultValue("HH:mm:ss")]
		public string LongTimeFormat = "HH:mm:ss";
		public List<string> PinnedIndicators = new List<string>();
		public List<string> ActiveNewsSources = new List<string>();
		public SafeSerializableDictionary<string, DateTime> VWAPHistAnchors = new SafeSerializableDictionary<string, DateTime>();
		public SafeSerializableDictionary<string, ListParVal> IndicatorDefaults = new SafeSerializableDictionary<string, ListParVal>();
		public List<string> AutoConfigTradingPromptedIDs = new List<string>();
		/// <summary>
		/// Sites, ShareSites, TradeSites and CachedAccounts are the four collections ClearSensitive
		/// empties.
		/// </summary>
		public MTConfigDictionary<string, SiteSettingsUser> Sites = new MTConfigDictionary<string, SiteSettingsUser>();
		public MTConfigDictionary<string, ShareSettingsUser> ShareSites = new MTConfigDictionary<string, ShareSettingsUser>();
		public MTConfigDictionary<string, TradeSettingsUser> TradeSites = new MTConfigDictionary<string, TradeSettingsUser>();
		public MTConfigDictionary<string, StoredAccount> CachedAccounts = new MTConfigDictionary<string, StoredAccount>();
		public MTConfigDictionary<string, MTLayoutBase> Windows = new MTConfigDictionary<string, MTLayoutBase>();
		public List<MTLayoutBase> WindowsCloseHistory = new List<MTLayoutBase>();
		public MTConfigDictionary<string, MTAlertBase> AlertDefaults = new MTConfigDictionary<string, MTAlertBase>();
		public SafeSerializableDictionary<string, KeyVal> QATItems = new SafeSerializableDictionary<string, KeyVal>();
		public SafeSerializableDictionary<string, KeyVal> QATBelowRibbon = new SafeSerializableDictionary<string, KeyVal>();
		[DefaultValue(false)]
		public bool TRADEADMIN_SyncAccounts = false;

		/// <summary>The xml reader leaves each trade account without its login: link them again.</summary>
		protected override void PostOpen(bool forStoreOnly)
		{
			// The base step runs before the relinking, and forStoreOnly is only passed on, so the
			// accounts are relinked on every open whatever that flag holds.
			base.PostOpen(forStoreOnly);
			// Each trade site rebuilds its account links; with no trade sites the loop does
			// nothing.
			foreach (var site in TradeSites.Values) site.UpdateAccountLinks();
		}
	}
}
