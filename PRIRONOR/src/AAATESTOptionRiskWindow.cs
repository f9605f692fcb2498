/*
 * Builds and runs an option risk window. It shows a quote grid of option and stock lines, a P/L
 * chart with a legend and a greeks strip, a quote panel, and an optional trade panel. The
 * constructor creates the components, under a shared lock if one is configured. It then links the
 * ribbon, grid, drag-and-drop manager and quote grid callbacks to this window's handlers and
 * subscribes to application setting changes. When ORA trading is enabled, the trade manager's
 * completed commands also come here. The many fields hold shared state for drawing, legend
 * dragging, delayed refreshes, streaming subscriptions and the order being built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using System.Speech;
using System.Numerics;

using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.MTLookup;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.SettingsUI;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;

using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Input;
using C1.Win.C1Themes;
using PRIRONOR.Properties;
using System.Diagnostics.CodeAnalysis;

namespace PRIRONOR
{
	public partial class AAATESTOptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
	{
		/// <summary>
		/// Only snapshot sharing is advertised for this window.
		/// </summary>
		public ShareFlags SupportedSharing { get; } = ShareFlags.Snapshot;
		/// <summary>
		/// Null until the constructor copies QuoteGrid.Grid into it; oGrid exposes the same
		/// instance.
		/// </summary>
		public BaseGrid Grid = null;
        private MTDragDropManager DDManager = null;
		private bool resetStockAtPrice = false;

		private C1.Win.C1SuperTooltip.C1SuperTooltip _toolTip;
		private double _spotvalue;
		private System.Drawing.Font fixedFont;
		private C1.Win.C1SuperTooltip.C1SuperTooltip _WinToolTip;
		private Streamer.Streamer CurrentStreamer;
		private int _editRow;

		/// <summary>
		/// Calls the base first, then rebuilds the tooltip of five ribbon controls. Each one gets
		/// the text MTShortcuts returns for its action, and its current tooltip is passed in.
		/// </summary>
		public override void SetMenuActionToolTips()
		{
			base.SetMenuActionToolTips();
			ribCmbSource.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ChangeSource, ribCmbSource.ToolTip);
			ribToggleStart.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ToggleStreamer, ribToggleStart.ToolTip);
			ribBtManualRefresh.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ManualRefresh, ribBtManualRefresh.ToolTip);
			ribBtFontGrow.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_IncFontSize, ribBtFontGrow.ToolTip);
			ribBtFontShrink.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DecFontSize, ribBtFontShrink.ToolTip);
		}

		/// <summary>
		/// Creates the tooltip lazily on first read and keeps it for later reads. If setup throws,
		/// the exception is logged through MTError and the getter returns whatever _toolTip holds,
		/// which is null only if the constructor call itself failed.
		/// </summary>
		public C1.Win.C1SuperTooltip.C1SuperTooltip ToolTip
		{
			get
			{
				if (_toolTip == null)
				{
					try
					{
						_toolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                        _toolTip.LinkClicked += new C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventHandler(MTSettings.CurrentApp.LinkLabel_LinkClicked);
						_toolTip.InitialDelay = 0;
						_toolTip.ReshowDelay = 700;
						_toolTip.UseFading = false;
						_toolTip.AutomaticDelay = 0;
						_toolTip.AutoPopDelay = 50;
                        _toolTip.HitTestVisible = false;
						_toolTip.IsBalloon = false;
						_toolTip.RoundedCorners = true;
						_toolTip.UseFading = false;
						_toolTip.MaximumWidth = 500;
						// Applies the window's theme to the tooltip so it matches the other
						// controls.
						MTRibbonForm.ThemeTheControl(this, _toolTip);
					}
					catch (Exception exp)
					{
						MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.None, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp, null);
						MTError.AddError(error);
					}
				}
				return _toolTip;
			}
		}
		private System.DateTime _ribColorsLastUsed = System.DateTime.MinValue;

		public QuotePanel QP
		{
			get
			{
				return quotePanel;
			}
		}

		public C1FlexGrid oGrid
		{
			get
			{
				return Grid;
			}
		}

		private string _colorSetID = null;
		private IntPtr NumSpinHandle = IntPtr.Zero;
		private MTRibNumericEdit NumSpinControl = null;
		private double _scrollWheelDelta = 0d;

		/// <summary>
		/// Delegates to the layout constructor with a null layout.
		/// </summary>
		public AAATESTOptionRiskWindow() : this(null)
		{
		}

		public AAATESTOptionRiskWindow(MTLayoutBase _layout) : base(_layout)
		{
			ShowTranslucency = true;
			CanBeLocked = true;
			// The setting is read once into a local so that the Enter and the Exit below stay
			// paired even if the setting changes during component setup.
			bool useC1Lock = MTManagedWindow.UseC1Lock;
			if (useC1Lock)
				Monitor.Enter(MTManagedWindow.C1Lock);
			// The finally releases the shared lock even when component setup throws.
			try
			{
				InitializeComponent();
				ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.OptRisk };
				Ribbon.Minimized = false;
			}
			finally
			{
				if (useC1Lock)
					Monitor.Exit(MTManagedWindow.C1Lock);
			}
			// Taken after component setup. Every later grid call in this constructor (styles,
			// glyphs, edit options, events) relies on it being set here.
			Grid = QuoteGrid.Grid;
			// Registers the window as an application message filter, so it sees messages from the
			// thread's message loop before they are dispatched.
			Application.AddMessageFilter(this);
			ribTxtSymbol.TextBox.CharacterCasing = CharacterCasing.Upper;
			ribSymbolLink.Visible = false;
			ColorSetID = "DEFAULT";
			labOrderStatus.Text = "";
			// When the ORA trading setting is off, trading is forced off. The trade panel's
			// visibility then follows the resulting TradingEnabled value.
			ORATradingEnabled = MTSettings.ORATradingEnabled;
			if (!ORATradingEnabled)
				TradingEnabled = false;
			tradePanel.Visible = TradingEnabled;
			// Keeps the submit button's starting back color so it can be restored later.
			_colorSubmit = btSubmit.BackColor;
			// The order price editor steps by one cent.
			numPrice.SetCustomIncrement(0.01m);
			if (ORATradingEnabled)
			{
				ribGrpTrade.Visible = false;
				// Moves the trading tab so it sits directly before the chart tab. The insert index
				// is taken after the removal, so it already reflects the shortened tab list.
				Ribbon.Tabs.Remove(ribTabTrading);
				Ribbon.Tabs.Insert(Ribbon.Tabs.IndexOf(ribTabChart), ribTabTrading);
				ribBtTradeTicket.Text = "Trade Ticket";
				ribCmbAccount.Label = "Acct";
				ribCmbAccount.TextAreaWidth = 130;
				UpdateTradingConfigured();
				// Trade command completions are subscribed only when ORA trading is enabled.
				MTTradeManager.Current.CommandCompleted += new MTTradeCmdNotifyHandler(TradeManager_CommandCompleted);
			}
			else
			{
				ribTabTrading.Visible = false;
			}
			Ribbon.RibbonEvent += new RibbonEventHandler(Ribbon_RibbonEvent);
			OnTop = true;
			// Each bottom view toggle carries its OPTRISKViewEnum value in Tag, so one handler can
			// tell which view a button stands for.
			ribBottomViewAll.Tag = OPTRISKViewEnum.All;
			ribBottomViewNone.Tag = OPTRISKViewEnum.None;
			ribBottomPL.Tag = OPTRISKViewEnum.PL;
			ribBottomDelta.Tag = OPTRISKViewEnum.Delta;
			ribBottomGamma.Tag = OPTRISKViewEnum.Gamma;
			ribBottomTheta.Tag = OPTRISKViewEnum.Theta;
			ribBottomVega.Tag = OPTRISKViewEnum.Vega;
			ribBottomMaint.Tag = OPTRISKViewEnum.Maint;
			// Builds the converter for the display time zone currently set; a later change of that
			// setting arrives through the handler subscribed next.
			TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
			MTSettings.DisplayTimeZoneIDChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_DisplayTimeZoneIDChanged);
			MTSettings.TypeFormatChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_TypeFormatChanged);
			MTSettings.AppCultureChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_AppCultureChanged);
			MTSettings.VisualStyleChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_VisualStyleChanged);
			StreamerIDChanged += new EventHandler(Window_StreamerIDChanged);
			QuotesActiveChanged += new EventHandler(Window_QuotesActiveChanged);
			SetupLED();
			Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
			Grid.Styles.ParseString(Resources.ListGridStyles);
			// The glyph assignment runs under the lock shared by ribbon forms for FlexGrid glyphs.
			lock (MTRibbonForm.FlexGridGlyphsLock)
			{
				Grid.Glyphs[GlyphEnum.Ascending] = MTUtil.GetSortArrow(Color.Black, true, false);
				Grid.Glyphs[GlyphEnum.Descending] = MTUtil.GetSortArrow(Color.Black, false, false);
			}
			this.AllowDrop = true;
			chart.ContextMenuStrip = MainPopupMenu;
			ribbonToolBar1.Visible = false;
			quotePanel.DataChanged += new DataChangedHandler(QuotePanel_DataChanged);
			QuoteGrid.GridDropHandler = new MTDragDropManager.GridDropHandler(CustonGridDropHandler);
			DDManager = QuoteGrid.DDManager;
			// Only trade transactions, symbols, plain text and quote grid columns are accepted as
			// drops.
			DDManager.PermittedDropTypes = new string[] { "PRIRONOR.TradeTransactions", "PRIRONOR.MTSymbols", "Text", "PRIRONOR.QuoteGridColumn" };
			DDManager.AllowRowDragging = true;
			DDManager.AllowColDragging = true;
			// Rows can be dragged and copied out, but not moved within the grid or copied back
			// into the grid they came from.
			DDManager.AllowRowMove = false;
			DDManager.AllowRowCopy = true;
			DDManager.AllowSameSourceCopy = false;
			DDManager.RemoveRows = new MTDragDropManager.RemoveRowsHandler(DragDropRemoveRows);
			DDManager.UseTrashCanColumns = true;
			DDManager.GetGridCellImageFromRows = new MTDragDropManager.GetGridCellImageHandler(_getGridCellImageFromRows);
			// The quote grid does not build its own content. It calls back into this window to
			// fill columns and rows, set the default view and resize columns.
			QuoteGrid.AllColumns = new MTColumns(MTColumnListType.OptionRisk);
			QuoteGrid.PopulateColumns = new Action(PopulateColumns);
			QuoteGrid.PopulateRows = new Action<List<PortItem>, SubtotalPositionEnum?>(PopulateRows);
			QuoteGrid.SetDefaultView = new Action<ColumnView>(AllColumns.SetDefaultView);
			QuoteGrid.ResizeColumn = new Action<int>(ResizeColumn);
			// Subscriptions ask for both quotes and greeks, combined as flags.
			QuoteGrid.L1SubType = StreamerSymbolSubType.Quotes | StreamerSymbolSubType.Greeks;
			// Editing is enabled but starts only on request. The StartEdit, ChangeEdit, AfterEdit
			// and LeaveEdit handlers wired below drive the editors.
			Grid.EditOptions = EditFlags.EditOnRequest;
			Grid.AllowEditing = true;
			QuoteGrid.OwnerDrawCell = new Func<object, OwnerDrawCellEventArgs, bool>(_ownerDrawCell);
			QuoteGrid.AllowRowImages = false;
			Grid.StartEdit += new RowColEventHandler(Grid_StartEdit);
			Grid.AfterEdit += new RowColEventHandler(Grid_AfterEdit);
			Grid.LeaveEdit += new RowColEventHandler(Grid_LeaveEdit);
			Grid.ChangeEdit += new EventHandler(Grid_ChangeEdit);
			Grid.Click += new EventHandler(Grid_Click);
			Grid.MouseClick += new MouseEventHandler(Grid_MouseClick);
			Grid.MouseDown += new MouseEventHandler(Grid_MouseDown);
			Grid.AfterScroll += new RangeEventHandler(Grid_AfterScroll);
			QuoteGrid.UpdateRowProcessed += new EventHandler(QuoteGrid_UpdateRowProcessed);
			comboSymData.DataChanged += new DataChangedHandler(ComboSymData_DataChanged);
		}

		/// <summary>
		/// Returns null while QuoteGrid is null, through the null-conditional access.
		/// </summary>
		public MTColumns AllColumns
		{
			get
			{
				return QuoteGrid?.AllColumns;
			}
		}

		/// <summary>
		/// With chrome included, no caption is passed. Without chrome, the window's Text is passed
		/// as the caption. The image mark is dropped when OmitImageMarks is set and is otherwise
		/// placed at the bottom right.
		/// </summary>
		public Image GetShareImage(ShareAction shareParams)
		{
			Bitmap shareImage = null;
			if (shareParams.ImageIncludeChrome)
				shareImage = GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomRight, null);
			else
				shareImage = GetWindowImage(shareParams.ImageIncludeChrome, this.Text, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomRight, null);
			return shareImage;
		}

		private string _streamerID = null;
		private bool _quotesActive = false;

		private bool ShowLevelI { get; set; } = true;
		private float _fontSizeIncrease = 0f;
		private double ZeroRiskRate = 0d;

		/// <summary>
		/// Created up front so delayed actions always have a token source to cancel.
		/// </summary>
		private System.Threading.CancellationTokenSource _delayedActionCancel = new CancellationTokenSource();

		private TList<MTSymbol> _subSymbols = new TList<MTSymbol>();
		private DateTime LastTimeSubscribed = default;
		private long numPendingQuoteUpdates = 0;

		private SymbolData lastSymData = null;
        private double ChartLastPrice = 0d;
		private int GreeksHeight = 0;
		private bool NeedToResizeWindow = false;
		private long LEDUpdaterCount = 0;
		private bool pauseLED = false;
		private string initialEditOptSymbol = null;
		private int currentEditRow = -1;
		private double MINSPAN = 2d;
		private OptionChain CurrentChain = null;
		private TList<string> CurrentChainSymbols = new TList<string>();
		private Point _gridClickLocation = Point.Empty;

        CancellationTokenSource WinToolTipCancelSource = new CancellationTokenSource();

		private long StreamSubID = 0;

		private TimeConverter TimeConvert = null;
        private int? TimeConvertIndex = null;
		private Dictionary<int, Image> _tickLookup = (new Dictionary<int, Image>());
		/// <summary>
		/// Custom .NET format that groups thousands and shows two to six decimals. For example,
		/// 1234.5 becomes "1,234.50" and 0.1234567 becomes "0.123457".
		/// </summary>
		private string PriceFormat = "#,###,###,##0.00####";
		private string PosFormat = null;
		private string IntFormat = null;
		private string TimeFormat = null;
		private object localDataLock = new object();
		private bool IgnoreCMBChange = true;
		private StatusLED StreamerLED = null;
		private LEDStreamerUpdater LEDUpdater = null;

		private List<CellStyle> RowLevelStyles = new List<CellStyle>();
		private double lastShownLastPrice = 0d;

		private Color _colorSubmit = Color.Empty;
		/// <summary>
		/// Opens the trading accounts settings page only when account trading is enabled.
		/// </summary>
		private void ribBTTradeCONFIGURE_Click(object sender, EventArgs e)
		{
			if (MTSettings.ACCOUNT_Trading)
			{
				MTSettings.ShowSettingsWindow(typeof(SettingsTradingAccounts), null);
			}
		}

		/// <summary>
		/// Does nothing once the window is closed or disposed.
		/// </summary>
		private void UpdateTradingConfigured()
		{
			if (IsClosed || IsDisposed)
				return;
			bool IsConfigured = MTSettings.TradingIsConfigured;
			// The groups are revisited only if the configure group is showing or trading is not
			// configured. When trading is configured and the configure group is already hidden,
			// nothing changes. Otherwise the configure group is shown exactly when trading is not
			// configured, and every other group is shown exactly when it is.
			if (ribGroupTradeCONFIGURE.Visible || !IsConfigured)
			{
				foreach (RibbonGroup ALine in ribTabTrading.Groups)
				{
					if (ALine == ribGroupTradeCONFIGURE)
						ALine.Visible = !IsConfigured;
					else
						ALine.Visible = IsConfigured;
				}
			}
		}

		/// <summary>
		/// The LED is paused only while a ribbon drop-down is open on a minimized, shown ribbon. In
		/// any other ribbon state the flag is cleared. Event types other than drop-down and
		/// drop-down closed leave the flag unchanged.
		/// </summary>
		private void Ribbon_RibbonEvent(object sender, RibbonEventArgs e)
		{
			if (!RibbonMinimized || !RibbonShown)
			{
				pauseLED = false;
				return;
			}
			switch (e.EventType)
			{
				case RibbonEventType.DropDown:
					pauseLED = true;
					break;
				case RibbonEventType.DropDownClosed:
					pauseLED = false;
					break;
			}
		}

		TList<OptionRiskInfo> Opt = new TList<OptionRiskInfo>();
		StoredData.ComboSymbolData comboSymData = new StoredData.ComboSymbolData();

		OptionsPLChart Chart = new OptionsPLChart();

		/// <summary>
		/// Fixed base name used for shared snapshot files; the content identifier is the current
		/// symbol and the caption is SafeText.
		/// </summary>
		public string ShareFileBaseName
		{
			get
			{
				return "ORA";
			}
		}
		public string ShareContentIdentifier
		{
			get => StrSymbol;
		}
		public string ShareCaptionText
		{
			get => SafeText;
		}
		private double PriceRadius = 0d;
		private bool InLoadSettings = false;
		private bool HasDataToDisplayGraph = false;
		private bool LinesByDate = false;

		private System.Drawing.Font OverFontBold = null;
		private System.Drawing.Font OverFontNormal = null;
		private System.Drawing.Font Wingdings = null;
		private System.Drawing.Brush OverFontBrush = null;
		private System.Drawing.Brush OverBackBrush = null;
		private System.Drawing.Brush OverFontBrushHigh = null;
		private System.Drawing.Brush OverBackBrushHigh = null;
		private System.Drawing.Brush OverBackgndBrush = null;
		private System.Drawing.Pen OverTextPen = null;
		private System.Drawing.Pen OverLastPricePen = null;
		private System.Drawing.Pen OverTracePen = null;
		private System.Drawing.Brush OverLastPriceBrush = null;
		/// <summary>
		/// The legend starts at position (2, 2). Each of the three rectangle arrays below has room
		/// for ten entries.
		/// </summary>
		private ChartBoxPos LegendPos = new ChartBoxPos(2, 2);
		private System.Drawing.Rectangle LegendRect = Rectangle.Empty;
		private System.Drawing.Rectangle[] LegendValRect = new Rectangle[10];
		private System.Drawing.Rectangle[] LegendVal2Rect = new Rectangle[10];
		private System.Drawing.Rectangle[] LegendLineRect = new Rectangle[10];
		private System.Drawing.Rectangle GearRect = Rectangle.Empty;
		private System.Drawing.Rectangle TraceRect = Rectangle.Empty;
		private System.Drawing.Rectangle ErrorRectangle = Rectangle.Empty;
		private double TracePrice = 0d;
        private int[] _selectedLine = { -1, -1 };
		private Image cmdImageCancel = Resources.Cancel16;
        private Image cmdImageTrade = Resources.GoldCoinTrade16x16;
		/// <summary>
		/// Drag state for the chart: the kind of drag, whether it has started, the start point in
		/// pixels and in chart values, and the offsets applied while it moves.
		/// </summary>
		private Drag Dragging = AAATESTOptionRiskWindow.Drag.None;
		private bool DragStarted = false;
		private int DragStartXPix = 0;
		private int DragStartYPix = 0;
		private double DragStartX = 0d;
		private double DragStartY = 0d;
		private int DragOffX = 0;
		private int DragOffY = 0;
		private System.Drawing.Rectangle LegendRectBeforeDrag;
		private Image gear;
		private bool _tooltipShown = false;
		private const int DragStartDiff = 3;
		private int NumLineEditing = 0;

        private Bitmap greekbmp = null;
		/// <summary>
		/// Index 0 is an empty label; the six names after it follow the order of the bottom view
		/// toggles.
		/// </summary>
		private string[] GreeksNames = new string[] { "", "P/L", "Delta", "Gamma", "Theta", "Vega", "Maint" };
		private OPTRISKViewEnum ViewOptions = OPTRISKViewEnum.All;
		public CellToggle BuySellPaint = null;
		public CellToggle CallPutPaint = null;

        private OptLineDefinition[] LinesCopy;

		private bool DoNotEdit;

		private MTDelayedAction _delayedActionChartRefresh_Stock;
		private MTDelayedAction _delayedActionChartRefresh_Option;
		private ChartColorSet _chartColors;
		private MTDelayedAction _delayedActionGridScroll;
		private MTDelayedAction _delayedActionComboQuoteUpdate;
		private System.DateTime retrySetupTime = System.DateTime.MinValue;
		private MTDelayedAction _delayedActionQuoteUpdate;
		private bool _numPriceChanging = false;
		private bool _sliderPriceChanging = false;
		private string submitOrigButtonText = null;
		private System.DateTime submitTargetEnableTime = System.DateTime.MinValue;

		private C1.Win.C1Input.C1Button submitButton;
		private System.Threading.Timer StatusMessageTimer = null;
		/// <summary>
		/// Starts as a new-order command and is the order the trade panel edits.
		/// </summary>
		private Order _currentOrder = new Order(TradeCommandType.NewOrder);
		private Order LoadOrder = null;
		private MTTradePositions _currentPositions;
		private bool _layoutAfterPausePerformed = false;

		private string lastSentCommand = null;
		private string lastSentClientOrderID = null;

		/// <summary>
		/// The controls from here on are the window's components. The constructor reads several of
		/// them (QuoteGrid, the ribbon tabs, tradePanel, btSubmit, numPrice) only after component
		/// setup.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private RibbonTab ribTabData;
		private RibbonTab ribTabView;
		private RibbonGroup ribbonGroupDisplay;
		private RibbonToolBar ribToolbarFontSize;
		private RibbonButton ribBtFontGrow;
		private RibbonButton ribBtFontShrink;
		private RibbonGroup ribbonGroup3;
		private RibbonToggleButton ribToggleStart;
		private MTSymbolRibbonTextBox ribTxtSymbol;
		private RibbonComboBox ribCmbSource;
		private RibbonGroup ribbonGroup1;
		private RibbonSeparator ribbonSeparator1;
		private RibbonLabel ribLabelPanelsDUMMY;
		private RibbonMenu ribColors;
		private RibbonButton ribSetDefault;
		private RibbonToolBar ribbonToolBar1;
		private RibbonTopToolBar ribbonTopToolBar1;
		private RibbonBottomToolBar ribbonBottomToolBar1;
		private RibbonTopToolBar ribbonTopToolBar2;
		private RibbonBottomToolBar ribbonBottomToolBar2;
		private RibbonToolBar ribToolBarStart;
		private RibbonToolBar ribbonToolBar3;
		private System.Windows.Forms.Panel GridPanel;
		private System.Windows.Forms.ToolTip GeneralToolTip;
		private C1.Win.C1SuperTooltip.C1SuperTooltip WindowToolTip;
		private BaseQuoteGridUC QuoteGrid;
		private RibbonTab ribTabChart;
		private RibbonGroup ribGroupLines;
		private RibbonComboBox ribStepBy;
		private RibbonButton ribDateItem;
		private RibbonButton ribVolatilityItem;
		private System.Windows.Forms.PictureBox chart;
		private RibbonGroup ribbonGroupParams;
		private RibbonNumericBox ribZeroRiskRate;
		private RibbonNumericBox ribYield;
		private RibbonNumericBox ribVolatility;
		private RibbonDatePicker ribDate;
		private System.Windows.Forms.Splitter splitter1;
		private MTNumericEdit numEdit;
		private System.Windows.Forms.DateTimePicker dtEdit;
		private MTColorPicker colPicker;
		private RibbonGroup ribbonGroup2;
		private RibbonButton ribBtAddStock;
		private RibbonButton ribBtAddOption;
		private RibbonButton ribBtRemoveRow;
		private RibbonGroup rbZoom;
		private RibbonButton rbZoomIn;
		private RibbonButton rbZoomOut;
		public ChartScrollBar MainScrollBar;
		private RibbonButton ribRecenter;
		private RibbonGroup ribGroupLayouts;
		private RibbonSplitButton ribSettingsLoad;
		private RibbonSplitButton ribSettingsSave;
		private RibbonButton ribSettingsMakePort;
		private QuotePanel quotePanel;
		private System.Windows.Forms.Panel panGreeks;
		private System.Windows.Forms.PictureBox GreeksPB;
		private RibbonSeparator ribStartSeparator;
		private RibbonSeparator ribFreqSeparator;
		private RibbonNumericBox ribRefreshRate;
		private RibbonButton ribBtManualRefresh;
		private RibbonButton ribClearAll;
		private RibbonMenu ribViewOptions;
		private RibbonToggleButton ribBottomViewAll;
		private RibbonToggleButton ribBottomViewNone;
		private RibbonSeparator ribBottomSeparator;
		private RibbonToggleButton ribBottomPL;
		private RibbonToggleButton ribBottomDelta;
		private RibbonToggleButton ribBottomGamma;
		private RibbonToggleButton ribBottomTheta;
		private RibbonToggleButton ribBottomVega;
		private RibbonToggleButton ribBottomMaint;
		private RibbonGroup ribGrpTrade;
		private RibbonButton ribBTTrade;
		private RibbonGroup ribGroupTradeCONFIGURE;
		private RibbonButton ribBTTradeCONFIGURE;
		private System.Windows.Forms.Panel tradePanel;
		private MTThemedComboBox cmbStrategies;
		private MTValueSlider priceSlider;
		private PricePegButton pricePeg;
		/// <summary>
		/// Internal rather than private, so code elsewhere in the assembly can reach the order
		/// price editor.
		/// </summary>
		internal MTNumericEdit numPrice;
		private MTThemedComboBox cmbOrderType;
		private MTC1Button btSubmit;
		public C1.Win.C1Input.C1Label labOrderStatus;
		private RibbonButton ribBtReverse;
	}
}
