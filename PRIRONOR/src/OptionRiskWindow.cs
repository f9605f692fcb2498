/*
 * Builds and wires an option risk window: a grid of option and stock lines, a profit/loss chart, a
 * Greeks panel, a quote panel and ribbon controls for streaming, chart parameters and optional
 * trading. The constructor creates the designer controls under the shared C1 lock when that lock
 * is enabled. It then arranges the trading tab, hooks settings and streamer events, styles the
 * grid and configures a drag-drop manager. Grid mouse events go to that manager, which calls back
 * into this class for the drag data and for a stacked preview image of the dragged rows. Ribbon
 * popup events set a flag that pauses the status LED, and the sharing members supply the image,
 * file base name and caption used when the window is shared by email.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Themes;
using C1.Win.C1SuperTooltip;
using C1.Win.C1List;
using C1.Win.C1Command;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.RScriptBase;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;
using PRIRONOR.RegWin;
using System.Linq;
using PRIRONOR.Threaded;
using System.Threading;
using PRIRONOR.MTLookup;
using PRIRONOR.Charting;
using PRIRONOR.SettingsUI;
using System.ComponentModel;

using static PRIRONOR.MTShortcuts;

namespace PRIRONOR
{
  public partial class OptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
  {
    /// <summary>
    /// Backing field for the ToolTip property; it stays null until the getter first runs.
    /// </summary>
    private C1SuperTooltip              _toolTip              = null;
    private MTDragDropManager           DDManager             = null;
    private MTDelayedAction             _delayedActionChartRefresh_Stock = null;
    private MTDelayedAction             _delayedActionChartRefresh_Option = null;
    private bool                        resetStockAtPrice     = false;
    /// <summary>
    /// Created with the window so a token is available before any delayed chart refresh is
    /// scheduled.
    /// </summary>
    private CancellationTokenSource     _delayedActionCancel  = new CancellationTokenSource();
    private string                      _colorSetID           = null;
    private ChartColorSet               _chartColors          = null;
    private DateTime                    _ribColorsLastUsed    = DateTime.MinValue;
    IntPtr                              NumSpinHandle         = IntPtr.Zero;
    MTRibNumericEdit                    NumSpinControl        = null;
    double                              _scrollWheelDelta     = 0;
    private bool ShowLevelI { get; set; } = true;

    private double                      _spotvalue;
    private Font                        fixedFont;
    private C1SuperTooltip              _WinToolTip;
    private PRIRONOR.Streamer.Streamer        CurrentStreamer;
    /// <summary>
    /// Fixed column indices of the legs grid, from the check box at 0 to the trade command at 8;
    /// the constructor uses colPrice and colQuantity to set column formats.
    /// </summary>
    private const int                   colChecked            = 0;
    private const int                   colBuySell            = 1;
    private const int                   colCallPut            = 2;
    private const int                   colStrike             = 3;
    private const int                   colExpiration         = 4;
    private const int                   colQuantity           = 5;
    private const int                   colPrice              = 6;
    private const int                   colCommand            = 7;
    private const int                   colTrade              = 8;
    private int                         _editRow;
    private Rectangle                   LegendRectBeforeDrag;
    private Image                       gear;
    private const int                   DragStartDiff         = 3;
    private OptLineDefinition[]         LinesCopy;
    private bool                        DoNotEdit;

    private string                      _streamerID           = null;
    private bool                        _quotesActive         = false;
    private double                      ZeroRiskRate          = 0;
    private TList<MTSymbol>             _subSymbols           = new TList<MTSymbol>();
    private DateTime                    LastTimeSubscribed    = default(DateTime);
    private long                        numPendingQuoteUpdates = 0;
    private SymbolData                  lastSymData           = null;
    private double                      ChartLastPrice        = 0;
    private int                         GreeksHeight          = 0;
    private bool                        NeedToResizeWindow    = false;
    private long                        LEDUpdaterCount       = 0;
    private bool                        pauseLED              = false;
    private string                      initialEditOptSymbol  = null;
    private int                         currentEditRow        = -1;
    private double                      MINSPAN               = 2;
    private OptionChain                 CurrentChain          = null;
    private TList<string>               CurrentChainSymbols   = new TList<string>();
    private Point                       _gridClickLocation    = Point.Empty;
    private CancellationTokenSource     WinToolTipCancelSource = new CancellationTokenSource();
    private long                        StreamSubID           = 0;
    private TimeConverter               TimeConvert           = null;
    private int?                        TimeConvertIndex      = null;
    private Dictionary<int, Image>      _tickLookup           = new Dictionary<int, Image>();
    /// <summary>
    /// Custom numeric format with thousands grouping, at least two decimals and at most six, so
    /// 1234.5 shows as "1,234.50" and 0.123456 shows as "0.123456".
    /// </summary>
    private string                      PriceFormat           = "#,###,###,##0.00####";
    private string                      PosFormat             = null;
    private string                      IntFormat             = null;
    private string                      TimeFormat            = null;
    /// <summary>
    /// Shared lock object for data that more than one thread may touch.
    /// </summary>
    private object                      localDataLock         = new object();
    private bool                        IgnoreCMBChange       = true;
    private StatusLED                   StreamerLED           = null;
    private LEDStreamerUpdater          LEDUpdater            = null;
    private List<CellStyle>             RowLevelStyles        = new List<CellStyle>();
    private double                      lastShownLastPrice    = 0;
    private List<OptionRiskInfo>        Opt                   = new List<OptionRiskInfo>();
    private OptionsPLChart              Chart                 = new OptionsPLChart();
    private double                      PriceRadius           = 0;
    private bool                        InLoadSettings        = false;
    private bool                        HasDataToDisplayGraph = false;
    private bool                        LinesByDate           = false;
    private Font                        OverFontBold          = null;
    private Font                        OverFontNormal        = null;
    private Font                        Wingdings             = null;
    private Brush                       OverFontBrush         = null;
    private Brush                       OverBackBrush         = null;
    private Brush                       OverFontBrushHigh     = null;
    private Brush                       OverBackBrushHigh     = null;
    private Brush                       OverBackgndBrush      = null;
    private Pen                         OverTextPen           = null;
    private Pen                         OverLastPricePen      = null;
    private Pen                         OverTracePen          = null;
    private Brush                       OverLastPriceBrush    = null;
    private ChartBoxPos                 LegendPos             = new ChartBoxPos(2, 2);
    private Rectangle                   LegendRect            = Rectangle.Empty;
    /// <summary>
    /// The legend rectangle arrays each hold ten entries, one per legend slot.
    /// </summary>
    private Rectangle[]                 LegendValRect         = new Rectangle[10];
    private Rectangle[]                 LegendVal2Rect        = new Rectangle[10];
    private Rectangle[]                 LegendLineRect        = new Rectangle[10];
    private Rectangle                   GearRect              = Rectangle.Empty;
    private Rectangle                   TraceRect             = Rectangle.Empty;
    private Rectangle                   ErrorRectangle        = Rectangle.Empty;
    private double                      TracePrice            = 0;
    /// <summary>
    /// Two selected-line slots, both starting at -1.
    /// </summary>
    private int[]                       _selectedLine         = new int[] { -1, -1 };
    private Drag                        Dragging              = Drag.None;
    private bool                        DragStarted           = false;
    private int                         DragStartXPix         = 0;
    private int                         DragStartYPix         = 0;
    private double                      DragStartX            = 0;
    private double                      DragStartY            = 0;
    private int                         DragOffX              = 0;
    private int                         DragOffY              = 0;
    private bool                        _tooltipShown         = false;
    private int                         NumLineEditing        = 0;
    private Image                       cmdImageCancel        = Properties.Resources.Cancel16;
    private Image                       cmdImageTrade         = Properties.Resources.GoldCoinTrade16x16;
    private Bitmap                      greekbmp              = null;
    /// <summary>
    /// Display names for the bottom Greeks panel; index 0 is empty and the rest follow the order of
    /// the OPTRISKViewEnum-tagged toggle buttons set in the constructor.
    /// </summary>
    private string[]                    GreeksNames           = new string[] { "", "P/L", "Delta", "Gamma", "Theta", "Vega", "Maint" };
    /// <summary>
    /// Starts with every bottom view shown, matching the All toggle.
    /// </summary>
    private OPTRISKViewEnum             ViewOptions           = OPTRISKViewEnum.All;
    public CellToggle                   BuySellPaint          = null;
    public CellToggle                   CallPutPaint          = null;

    #region Controls

    private System.ComponentModel.IContainer components = null;
    private RibbonTab                   ribTabData;
    private RibbonTab                   ribTabView;
    private RibbonGroup                 ribbonGroupDisplay;
    private RibbonToolBar               ribToolbarFontSize;
    private RibbonButton                ribBtFontGrow;
    private RibbonButton                ribBtFontShrink;
    private RibbonGroup                 ribbonGroup3;
    private RibbonToggleButton          ribToggleStart;
    private MTSymbolRibbonTextBox       ribTxtSymbol;
    private RibbonComboBox              ribCmbSource;
    private RibbonGroup                 ribbonGroup1;
    private RibbonSeparator             ribbonSeparator1;
    private RibbonLabel                 ribLabelPanelsDUMMY;
    private RibbonMenu                  ribColors;
    private RibbonButton                ribSetDefault;
    private RibbonToolBar               ribbonToolBar1;
    private RibbonTopToolBar            ribbonTopToolBar1;
    private RibbonBottomToolBar         ribbonBottomToolBar1;
    private RibbonTopToolBar            ribbonTopToolBar2;
    private RibbonBottomToolBar         ribbonBottomToolBar2;
    private RibbonToolBar               ribToolBarStart;
    private RibbonToolBar               ribbonToolBar3;
    private Panel                       GridPanel;
    private System.Windows.Forms.ToolTip GeneralToolTip;
    private C1SuperTooltip              WindowToolTip;
    private BaseGrid                    Grid;
    private RibbonTab                   ribTabChart;
    private RibbonGroup                 ribGroupLines;
    private RibbonComboBox              ribStepBy;
    private RibbonButton                ribDateItem;
    private RibbonButton                ribVolatilityItem;
    private PictureBox                  chart;
    private RibbonGroup                 ribbonGroupParams;
    private RibbonNumericBox            ribZeroRiskRate;
    private RibbonNumericBox            ribYield;
    private RibbonNumericBox            ribVolatility;
    private RibbonDatePicker            ribDate;
    private Splitter                    splitter1;
    private MTNumericEdit               numEdit;
    private DateTimePicker              dtEdit;
    private MTColorPicker               colPicker;
    private RibbonGroup                 ribbonGroup2;
    private RibbonButton                ribBtAddStock;
    private RibbonButton                ribBtAddOption;
    private RibbonButton                ribBtRemoveRow;
    private RibbonGroup                 rbZoom;
    private RibbonButton                rbZoomIn;
    private RibbonButton                rbZoomOut;
    public ChartScrollBar               MainScrollBar;
    private RibbonButton                ribRecenter;
    private RibbonGroup                 ribGroupLayouts;
    private RibbonSplitButton           ribSettingsLoad;
    private RibbonSplitButton           ribSettingsSave;
    private RibbonSplitButton           ribSettingsMakePort;
    private QuotePanel                  quotePanel;
    private Panel                       panGreeks;
    private PictureBox                  GreeksPB;
    private RibbonSeparator             ribStartSeparator;
    private RibbonSeparator             ribFreqSeparator;
    private RibbonNumericBox            ribRefreshRate;
    private RibbonButton                ribBtManualRefresh;
    private RibbonButton                ribClearAll;
    private RibbonMenu                  ribViewOptions;
    private RibbonToggleButton          ribBottomViewAll;
    private RibbonToggleButton          ribBottomViewNone;
    private RibbonSeparator             ribBottomSeparator;
    private RibbonToggleButton          ribBottomPL;
    private RibbonToggleButton          ribBottomDelta;
    private RibbonToggleButton          ribBottomGamma;
    private RibbonToggleButton          ribBottomTheta;
    private RibbonToggleButton          ribBottomVega;
    private RibbonToggleButton          ribBottomMaint;
    private RibbonGroup                 ribGrpTrade;
    private RibbonButton                ribBTTrade;
    private RibbonGroup                 ribGroupTradeCONFIGURE;
    private RibbonButton                ribBTTradeCONFIGURE;
    private Panel                       tradePanel;

    #endregion

    #region Properties

    /// <summary>
    /// Calls the base first, then replaces the tooltip of each listed ribbon item with the result
    /// of MTShortcuts.GetRibbonToolTip, given that item's shortcut action and its current tooltip.
    /// </summary>
    public override void SetMenuActionToolTips()
    {
      base.SetMenuActionToolTips();
      ribCmbSource.ToolTip       = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ChangeSource, ribCmbSource.ToolTip);
      ribToggleStart.ToolTip     = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ToggleStreamer, ribToggleStart.ToolTip);
      ribBtManualRefresh.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ManualRefresh, ribBtManualRefresh.ToolTip);
      ribBtFontGrow.ToolTip      = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_IncFontSize, ribBtFontGrow.ToolTip);
      ribBtFontShrink.ToolTip    = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DecFontSize, ribBtFontShrink.ToolTip);
    }

    /// <summary>
    /// Creates the super tooltip on first access and reuses it afterwards. It shows at once with no
    /// fading, limits width to 500 pixels, routes link clicks to the application handler and takes
    /// the window's theme.
    /// </summary>
    public C1SuperTooltip ToolTip
    {
      get
      {
        if (_toolTip == null)
        {
          try
          {
            // The field is assigned before its properties are set. If the constructor throws, the
            // field stays null and the next access tries again; if a later setter throws, the
            // partly configured instance is kept and returned.
            _toolTip                 = new C1SuperTooltip();
            _toolTip.LinkClicked    += new C1SuperLabelLinkClickedEventHandler(MTSettings.CurrentApp.LinkLabel_LinkClicked);
            _toolTip.InitialDelay    = 0;
            _toolTip.ReshowDelay     = 700;
            _toolTip.UseFading       = false;
            _toolTip.AutomaticDelay  = 0;
            _toolTip.AutoPopDelay    = 50;
            _toolTip.HitTestVisible  = false;
            _toolTip.IsBalloon       = false;
            _toolTip.RoundedCorners  = true;
            _toolTip.UseFading       = false;
            _toolTip.MaximumWidth    = 500;
            MTRibbonForm.ThemeTheControl(this, _toolTip);
          }
          catch (Exception eee)
          {
            // A failure is logged with high severity and shown to the user, not rethrown, so
            // callers must allow for a null return.
            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, eee, null);
            MTError.AddError(err);
          }
        }
        return _toolTip;
      }
    }

    /// <summary>
    /// Exposes the quote panel and the legs grid to other code.
    /// </summary>
    public QuotePanel QP { get { return quotePanel; } }

    public C1FlexGrid oGrid { get { return Grid; } }

    #endregion

    #region Constructors, Destructors etc

    public OptionRiskWindow() : this(null) { }
    /// <summary>
    /// Designer controls are built first and the shared state is wired afterwards, so every control
    /// named here exists before it is touched.
    /// </summary>
    public OptionRiskWindow(MTLayoutBase _layout) : base(_layout)
    {
      this.ShowTranslucency = true;
      this.CanBeLocked      = true;
      bool useC1Lock        = MTManagedWindow.UseC1Lock;
      // When the shared C1 lock is in use, InitializeComponent runs while holding it. The finally
      // block releases it even if initialization throws.
      if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
      try
      {
        this.InitializeComponent();
        ShortcutSections              = new MTShortcuts.Section[] { MTShortcuts.Section.OptRisk };
        Ribbon.Minimized              = false;
      }
      finally
      {
        if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
      }
      // Registers this window as an application-wide message filter, so it sees messages before
      // they are dispatched to controls.
      Application.AddMessageFilter(this);
      this.ribTxtSymbol.TextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      this.ribSymbolLink.Visible    = false;
      ColorSetID                    = "DEFAULT";
      // Whenever ORA trading is off, TradingEnabled is forced off too, and the trade panel below
      // follows TradingEnabled.
      this.ORATradingEnabled        = MTSettings.ORATradingEnabled;          // do this to easily enable/disable trading
      if (!ORATradingEnabled) this.TradingEnabled = false;

      this.tradePanel.Visible       = this.TradingEnabled;

      // With ORA trading, the separate trade group is hidden and the trading tab takes its place.
      if (ORATradingEnabled)
      {
        this.ribGrpTrade.Visible    = false;

        // The tab is removed before the chart tab's index is read, so the insert puts the trading
        // tab directly before the chart tab.
        Ribbon.Tabs.Remove(this.ribTabTrading);
        Ribbon.Tabs.Insert(Ribbon.Tabs.IndexOf(this.ribTabChart), ribTabTrading);

        this.ribBtTradeTicket.Text   = "Trade Ticket";
        this.ribCmbAccount.Label     = "Acct";
        this.ribCmbAccount.TextAreaWidth = 130;
        this.UpdateTradingConfigured();
      }
      else
      {
        // Without ORA trading, the trading tab stays in the ribbon but is hidden.
        this.ribTabTrading.Visible  = false;
      }
      // The ribbon handler below drives the LED pause flag while the minimized ribbon shows a
      // popup.
      Ribbon.RibbonEvent           += new C1.Win.C1Ribbon.RibbonEventHandler(Ribbon_RibbonEvent);

      UpdateDisplayFormats();
      OnTop                         = true;
      // Each view toggle carries its OPTRISKViewEnum value in Tag so the value can be read back
      // from the button itself.
      ribBottomViewAll.Tag          = OPTRISKViewEnum.All;
      ribBottomViewNone.Tag         = OPTRISKViewEnum.None;
      ribBottomPL.Tag               = OPTRISKViewEnum.PL;
      ribBottomDelta.Tag            = OPTRISKViewEnum.Delta;
      ribBottomGamma.Tag            = OPTRISKViewEnum.Gamma;
      ribBottomTheta.Tag            = OPTRISKViewEnum.Theta;
      ribBottomVega.Tag             = OPTRISKViewEnum.Vega;
      ribBottomMaint.Tag            = OPTRISKViewEnum.Maint;

      // The time converter follows the display time zone setting, and the events below react when
      // that zone, the type formats or the culture change.
      TimeConvert                   = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
      MTSettings.DisplayTimeZoneIDChanged += new PropertyChangedEventHandler(MTSettings_DisplayTimeZoneIDChanged);
      MTSettings.TypeFormatChanged       += new PropertyChangedEventHandler(MTSettings_TypeFormatChanged);
      MTSettings.AppCultureChanged       += new PropertyChangedEventHandler(MTSettings_AppCultureChanged);
      StreamerIDChanged                   += new EventHandler(Window_StreamerIDChanged);
      QuotesActiveChanged                 += new EventHandler(Window_QuotesActiveChanged);

      SetupLED();
      Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
      Grid.Styles.ParseString(Properties.Resources.ListGridStyles);
      // Glyphs are set while holding the shared glyph lock, because other grids use the same lock
      // when they touch their glyphs.
      lock (MTRibbonForm.FlexGridGlyphsLock)
      {
        Grid.Glyphs[C1.Win.C1FlexGrid.GlyphEnum.Ascending] = MTUtil.GetSortArrow(Color.Black, true, false);
        Grid.Glyphs[C1.Win.C1FlexGrid.GlyphEnum.Descending] = MTUtil.GetSortArrow(Color.Black, false, false);
      }

      this.AllowDrop = true;
      chart.ContextMenuStrip = MainPopupMenu;

      ribbonToolBar1.Visible  = false;
      // Price cells use PriceFormat and quantity cells use the application's integer format.
      Grid.Cols[colPrice].Format = PriceFormat;
      Grid.Cols[colQuantity].Format = MTSettings.IntegerFormat;

      quotePanel.DataChanged += new PRIRONOR.Shared.DataChangedHandler(QuotePanel_DataChanged);
      // The drag-drop manager accepts only dropped symbol lists. Rows can be dragged as copies but
      // not moved, and columns cannot be dragged.
      DDManager                 = new MTDragDropManager();
      DDManager.PermittedDropTypes = new string[] { "PRIRONOR.MTSymbols" };
      DDManager.AllowRowDragging= true;
      DDManager.AllowColDragging= false;
      DDManager.AllowRowMove    = false;
      DDManager.AllowRowCopy    = true;
      // Drags may start from any column up to the last one.
      DDManager.MaxDragColumn   = Grid.Cols.Count - 1;
      DDManager.RemoveRows      = new MTDragDropManager.RemoveRowsHandler(DragDropRemoveRows);
      DDManager.UseTrashCanColumns = true;
      // The manager calls back into this window to draw the row preview image and to remove rows.
      DDManager.GetGridCellImageFromRows = new MTDragDropManager.GetGridCellImageHandler(_getGridCellImageFromRows);
      Grid.BeforeMouseDown      += Grid_BeforeMouseDown;
      Grid.MouseMove            += Grid_MouseMove;
      // Manual drag mode lets the manager decide when a row drag begins, instead of the grid
      // starting it on its own.
      Grid.DragMode              = DragModeEnum.Manual;
      Grid.AllowDragging         = AllowDraggingEnum.Rows;
      Grid.DragEnter            += Grid_DragEnter;
      Grid.DragOver             += Grid_DragOver;
      Grid.DragLeave            += Grid_DragLeave;
      Grid.GiveFeedback         += Grid_GiveFeedback;
    }
    #endregion

    #region Sharing

    /// <summary>
    /// Email is the only sharing mode this window reports.
    /// </summary>
    private ShareFlags         _supportedSharing = ShareFlags.Email;
    public ShareFlags          SupportedSharing { get { return _supportedSharing; } }

    /// <summary>
    /// With chrome the frame already carries the title, so no caption is passed; without chrome the
    /// window Text is passed as the caption. The image mark goes bottom-right unless the share asks
    /// to omit marks.
    /// </summary>
    public Image GetShareImage(ShareAction shareParams)
    {
      Bitmap image = null;
      if (shareParams.ImageIncludeChrome)
        image = GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomRight, null);
      else
        image = GetWindowImage(shareParams.ImageIncludeChrome, Text, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.BottomRight, null);
      return image;
    }

    /// <summary>
    /// Shared files start with "ORA", are identified by the current symbol and use the window's
    /// safe text as their caption.
    /// </summary>
    public string ShareFileBaseName { get { return "ORA"; } }

    public string ShareContentIdentifier { get { return StrSymbol; } }

    public string ShareCaptionText { get { return SafeText; } }
#endregion

    /// <summary>
    /// Opens the trading accounts settings page, but only when account trading is on in settings.
    /// </summary>
    private void ribBTTradeCONFIGURE_Click(object sender, EventArgs e)
    {
      if (MTSettings.ACCOUNT_Trading)
      {
        MTSettings.ShowSettingsWindow(typeof(PRIRONOR.SettingsUI.SettingsTradingAccounts), null);
      }
    }
    /// <summary>
    /// Shows only the configure group while trading is not configured, and every other trading
    /// group once it is. Nothing changes if the configure group is already hidden and trading is
    /// ready. For example, if configuration finishes while the configure group is visible, that
    /// group hides and the others show.
    /// </summary>
    private void UpdateTradingConfigured()
    {
      // A closed or disposed window returns at once, so its ribbon groups are never touched.
      if (this.IsClosed || this.IsDisposed) return;
      bool TradingReady = MTSettings.TradingIsConfigured;
      if (ribGroupTradeCONFIGURE.Visible || !TradingReady)
      {
        foreach (RibbonGroup group in this.ribTabTrading.Groups)
        {
          if (group == ribGroupTradeCONFIGURE)
            group.Visible = !TradingReady;
          else
            group.Visible = TradingReady;
        }
      }
    }

    /// <summary>
    /// pause the LED while a popup of the minimized ribbon is shown
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Ribbon_RibbonEvent(object sender, C1.Win.C1Ribbon.RibbonEventArgs e)
    {
      // Only a ribbon that is both minimized and shown can pause the LED; other event types leave
      // the flag as it is.
      if (this.RibbonMinimized && this.RibbonShown)
      {
        switch (e.EventType)
        {
          case RibbonEventType.EnterPopup: 
            this.pauseLED = true;
            break;
          case RibbonEventType.ExitPopup:
            this.pauseLED = false;
            break;
          default:
            return;
        }
      }
      else
        this.pauseLED = false;
    }

    /// <summary>
    /// Font size offset for the grid, starting at zero.
    /// </summary>
    float _fontSizeIncrease = 0;

    #region Grid Utility

    /// <summary>
    /// Builds the drag preview: row cell images drawn on a transparent bitmap, each shifted down
    /// and right by half a row height. rows must hold at least one index, because the first row
    /// supplies the cell rectangle and style.
    /// </summary>
    Image _getGridCellImageFromRows(C1FlexGrid grid, List<int> rows, int passedCol)
    {
      // The requested column is clamped to the last grid column for measuring only; the cell
      // images below still use passedCol as passed in.
      int col = Math.Min(passedCol, grid.Cols.Count - 1);
      int rowCount = rows.Count();
      int cnt = 0;
      System.Drawing.Rectangle rect = grid.RectangleToScreen(grid.GetCellRect(rows[0], col));
      rect.Width = 0;
      // The preview is built from at most four rows. cnt starts at zero here and is counted in the
      // loop below, so the offset arithmetic that follows uses the number of rows measured.
      cnt = 0;

      // The font comes from the first row's own style if it has one, otherwise from its fixed or
      // normal display style, depending on whether the column is fixed.
      CellStyle style = Grid.Rows[rows[0]].Style;
      if (style == null)
      {
        if (col < grid.Cols.Fixed)
          style = Grid.Rows[rows[0]].StyleFixedDisplay;
        else
          style = Grid.Rows[rows[0]].StyleDisplay;
      }
      Font font = style.Font;

      foreach (int row in rows)
      {
        OptionRiskInfo oInfo = Grid.Rows[row].UserData as OptionRiskInfo;
        if (oInfo == null) continue;
        // Option rows measure their own symbol and other rows measure the window's symbol, keeping
        // the widest. Rows without OptionRiskInfo are skipped and not counted.
        rect.Width = Math.Max(rect.Width, (int)(oInfo.IsOption ? oInfo.Symbol.Measure(font).Width : StrSymbol.Measure(font).Width));
        cnt++;
        if (cnt == 4) break;
      }
      // Worked numbers: a row height of 20 gives an offset of 10, so four measured rows make a
      // bitmap 30 pixels wider than the widest text and 20 + 30 = 50 pixels tall.
      int offset = rect.Height / 2;
      Size sz = new Size();
      sz.Width = rect.Width + (cnt - 1) * offset;
      sz.Height = rect.Height + (cnt - 1) * offset;

      // A zero width or height returns null, so no image is drawn.
      if (sz.Width != 0 && sz.Height != 0)
      {
        Bitmap dragItem = new Bitmap(sz.Width, sz.Height);
        using (var gfx = Graphics.FromImage(dragItem))
        {

          // do this to prevent overlay drawing
          gfx.Clear(Color.Transparent);
          // cnt is reset so the offsets of the drawn images start at zero again.
          cnt = 0;
          for (int i = 0; i < rowCount; i++)
          {
            OptionRiskInfo oInfo = Grid.Rows[rows[i]].UserData as OptionRiskInfo;
            if (oInfo == null) continue;
            using (var img = ((BaseGrid)grid).GetHiddenCellImage(rows[i], passedCol, oInfo.IsOption ? oInfo.Symbol : StrSymbol))
            {
              System.Drawing.Rectangle r = new Rectangle(offset * cnt, offset * cnt, img.Width, img.Height);
              gfx.DrawImageUnscaledAndClipped(img, r);
            }
            // After index 2 the loop jumps to the last row. With ten rows it draws indices 0, 1, 2
            // and then 9, so the preview shows the first three rows and the final one.
            if (i == 2 && i < rowCount - 2)
              i = rowCount - 2;
            cnt++;
          }
        }
        return dragItem;
      }
      else
        return null;
    }

    void DragDropRemoveRows(IEnumerable<int> RowIndices)
    {
    }

    /// <summary>
    /// Hit-tests the press first. Presses outside any cell, where the row or column is negative,
    /// never reach the drag manager, so they cannot start a row drag.
    /// </summary>
    private void Grid_BeforeMouseDown(object sender, C1.Win.C1FlexGrid.BeforeMouseDownEventArgs e)
    {
      try
      {
        int remainingRow = Grid.Row;
        HitTestInfo hti = Grid.HitTest(e.X, e.Y);
        int mouseRow = hti.Row;
        int mouseCol = hti.Column;
        if (mouseRow < 0 || mouseCol < 0) return;
        DDManager.OnGridBeforeMouseDown(sender, e);

      }
      catch (Exception eee)
      {
        // Errors are logged at low severity and shown to the user; the event continues normally.
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, eee, null);
      }
    }

    /// <summary>
    /// Every mouse move goes to the drag manager, which calls GridGetDragData when it needs the
    /// data object for a row drag.
    /// </summary>
    private void Grid_MouseMove(object sender, MouseEventArgs e)
    {
      bool x = DDManager.CanDragRow;
      DDManager.OnGridMouseMove(sender, e, GridGetDragData);
    }

    /// <summary>
    /// Forwards to the three-argument overload with false and null.
    /// </summary>
    private DataObject GridGetDragData(C1FlexGrid grid)
    {
      return GridGetDragData(grid, false, null);
    }

    #endregion
  }
}
