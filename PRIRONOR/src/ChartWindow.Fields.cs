/*
 * Holds the state shared by the other parts of the partial ChartWindow class: TeeChart series,
 * layout and axis settings, and what the mouse, drawing, trace, tooltip and trading code keep
 * between calls. Most fields are plain slots that other parts of the class set and read. A few
 * members hold logic. Two bottom-docked panels are built and added to panelMain the first time
 * they are read. The positions and transactions collections are fetched from
 * MTTradeManager.Current on first read and subscribed to, and assigning null unsubscribes and
 * drops them. A read that finds nothing, or a read after the window is closed, simply returns the
 * cached value or null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR
{
    /// <summary>The chart window's state: its series and controls made in code, and what the mouse, drawing, trading and paint code keep between calls.</summary>
    public partial class ChartWindow
    {
        /// <summary>Trade beads kept on a chart; also the pixels a new chart window is offset from the one it was opened from.</summary>
        internal const int TRADEBEADS_MAX = 20;
        /// <summary>Timer ticks the account data waits after an order is placed before it is read again.</summary>
        internal const int POPULATEACCOUNT_DELAY_PERIOD = 5;
        /// <summary>600,000 ticks (60 ms): a click on a capsule button within this time of the last one is not taken again.</summary>
        internal const long MinTimeFor600000ticks = 600000;

        /// <summary>The main (price) chart; the separate indicator charts are made by MakeNewTChart.</summary>
        internal TChart mainChart;
        /// <summary>
        /// Steema TeeChart series types: one Candle series for bars and three FastLine series. Each
        /// starts null until a series object is assigned.
        /// </summary>
        internal Candle MainCandle;
        internal FastLine MainTick;
        internal FastLine MainBid;
        internal FastLine MainAsk;
        /// <summary>
        /// Null until a scroll bar is assigned; code that reads it before the charts are set up
        /// gets null.
        /// </summary>
        internal ChartScrollBar MainScrollBar;
        /// <summary>Held while the charts, series and data object are rebuilt or read.</summary>
        internal object ChartWindowLock = new object();
        /// <summary>
        /// Created with the window, so it is never null. DragStartAxisParams and EditAxisParams
        /// start null and only have values once something assigns them.
        /// </summary>
        internal ChartAxisParams AxisParams = new ChartAxisParams();
        internal ChartAxisParams DragStartAxisParams;
        internal ChartAxisParams EditAxisParams;
        /// <summary>The layout's switches (ChartLayoutFlags), saved in MTLayoutChart.Flags.</summary>
        internal ChartLayoutFlags LayoutFlags = ChartLayoutFlags.None;
        /// <summary>One box per ChartDragItemType from None to RandyChangeBox, indexed by the type.</summary>
        internal ChartBoxBase[] DragBoxes;
        /// <summary>
        /// Created with the window, so code can add to it without a null check.
        /// </summary>
        internal DisplayAlertsOnChart DisplayedAlerts = new DisplayAlertsOnChart();
        internal ChartBoxTrace TraceDragBox;
        internal ZVREncapsulated ZVR;
        internal CandlePatternSelection CandlePatterns;
        /// <summary>
        /// Null until a list is assigned, while PaceSeries below starts as an empty list. Loops
        /// over this field need a null test that PaceSeries does not.
        /// </summary>
        internal List<ChartIndicator> chartIndicators;
        internal List<ChartIndicator> PaintbarCreatedIndicators;
        internal string CreateIndicatorsForPaintbar;
        internal bool NeedNewIndicators;
        internal bool NewIndicatorsCreatedFromPaintbar;
        internal ChartIndSelection DlgIndSelection;
        internal ChartPatternSelection DlgPatternSelection;
        internal IndEditorHost indHost;
        internal ChartIndicator editedInd;
        internal Ind_Pace PaceIndicator;
        /// <summary>
        /// Starts empty rather than null, so enumerating it before any pace series exist yields
        /// nothing.
        /// </summary>
        internal List<Series> PaceSeries = new List<Series>();
        internal double PaceValue;
        /// <summary>
        /// Nullable: null means there is currently no value to show, which a plain double could not
        /// tell apart from 0.
        /// </summary>
        internal double? ZVRIndicatorValue;
        internal Color ZVRIndicatorColor;
        /// <summary>
        /// Recomputed from ShowZVR on every read and not stored. It can never disagree with
        /// ShowZVR, and DoZVR is a separate switch that starts true.
        /// </summary>
        internal bool ZVRIsShowing => ShowZVR;
        internal bool DoZVR = true;
        internal Font ZVRFontBold;
        internal Font ZVRFontNormal;
        internal ChartColorSet _chartColors;
        internal string _colorSetID;
        internal bool _inverted;
        /// <summary>
        /// Starts at the enum's zero value until a chart type is assigned.
        /// </summary>
        internal MTChartType _chartType;
        /// <summary>The frequency kept for each chart type.</summary>
        internal List<ChartFrequency> _chartFreq = new List<ChartFrequency>();
        internal ChartPeriod _chartPeriod;
        internal int _chartRevSize = 3;
        internal int _chartVbPLevels = 24;
        internal string _chartTimeframeID;
        internal int _chartLineWidth = 1;
        internal bool _chartTradingEnabled;
        internal ChartPeriod _compareAnchor;
        /// <summary>
        /// Starts at ChartExtendedHoursDisplay.Default rather than the enum's zero value.
        /// </summary>
        internal ChartExtendedHoursDisplay _showExtendedHours = ChartExtendedHoursDisplay.Default;
        internal DateTime _maxPainDate;
        /// <summary>
        /// The pace periods start at 10 and 1 until they are assigned.
        /// </summary>
        internal int _paceAvgPeriod = 10;
        internal int _pacePeriod = 1;
        internal MTLinkColor _traceLinkColor = MTLinkColor.None;
        internal bool ChartPFCombine;
        internal ChartPeriod LastCustPeriod;
        /// <summary>
        /// Created non-null here, unlike LastCustPeriod on the line above, which starts null.
        /// </summary>
        internal ChartFrequency LastCustFrequency = new ChartFrequency();
        internal ChartPeriod FlushRightPeriod;
        /// <summary>
        /// Created with the window. FlushRightPeriod and the cust* values around it start null.
        /// </summary>
        internal ChartPeriod SaveChartPeriod = new ChartPeriod();
        internal ChartPeriod custPeriodValue;
        internal ChartPeriod custAnchorValue;
        internal ChartFrequency custFrequencyValue;
        internal ChartAxisParams axisParamValue;
        /// <summary>
        /// The WinHost slots stay null until a host is made for the matching editor. Each one must
        /// be null-tested before use.
        /// </summary>
        internal WinHost custPeriodHost;
        internal WinHost custAnchorHost;
        internal WinHost custFreqHost;
        internal WinHost axisParamHost;
        internal WinHost offsetHost;
        internal List<DateTime> InterestTreeDates;
        /// <summary>
        /// Keyed by a double. Dictionary uses exact equality on double keys, so a price computed a
        /// different way (for example 0.1 + 0.2 rather than 0.3) will not find the entry.
        /// </summary>
        internal Dictionary<double, Tuple<double, double>> InterestTree;
        internal Tuple<double, double, double>[] InterestTreeArray;
        /// <summary>
        /// Allocated once at 200 slots. Writing index 200 or beyond throws
        /// IndexOutOfRangeException, so any count of filled slots must stay within 0..200.
        /// </summary>
        private InterestTreeRect[] InterestTreeTouch = new InterestTreeRect[200];
        /// <summary>
        /// System.Tuple is immutable, so changing the highlighted value or flag means assigning a
        /// new tuple. It starts as (0, false).
        /// </summary>
        internal Tuple<double, bool> InterestTreeHighlighted = new Tuple<double, bool>(0, false);
        internal int InterestTreeNumRect;
        internal Rectangle InterestTreeArea;
        internal double InterestTreeMaxValue;
        internal double InterestTreeMinDiff;
        internal int InterestTreePaddingOnRight;
        internal Point InterestTreeMenuShowPoint;
        /// <summary>
        /// Starts false, so the interest tree is hidden until something sets this.
        /// </summary>
        internal bool ShowInterestTree;
        internal double MaxPainValue;
        internal PRIRONOR.Streamer.Streamer MaxPainStreamer;
        internal bool IsUSStockSymbol;
        /// <summary>
        /// The themed context menus all start null and must exist before any of them is shown.
        /// </summary>
        internal MTThemedContextMenu _InterestTreeMenu;
        internal MTThemedContextMenu _MaxPainMenu;
        internal MTThemedContextMenu _XAxisMenu;
        internal MTThemedContextMenu _anchorMenu;
        internal MTThemedContextMenu _indicatorMenu;
        internal MTThemedContextMenu _pegPopupMenu;
        internal MTThemedContextMenu _posCapsuleMenu;
        internal MTThemedContextMenu _tradeCapsuleMenu;
        internal MTThemedContextMenu _YAxisMenu;
        /// <summary>The drawing being drawn or edited.</summary>
        internal ChartDrawItem DrawingItem;
        /// <summary>
        /// Null when nothing is being edited; DrawingItem above is the drawing being drawn.
        /// </summary>
        internal ChartDrawItem EditingItem;
        internal ChartDrawItem FixedFontItemAlreadyExists;
        internal bool IsDrawingItem;
        internal bool PendingDrawingItem;
        internal Point PendingDrawingItemStart;
        /// <summary>The anchor being dragged (5 moves the whole drawing, 10 turns it).</summary>
        internal int DrawingItemPoint;
        /// <summary>
        /// Both selection indexes start at -1, which is never a valid list index.
        /// DrawingItemSelectedChartNum starts at 0, a valid chart number, so only the two indexes
        /// can mark that there is no selection.
        /// </summary>
        internal int DrawingItemNum = -1;
        internal int DrawingItemSelectedNum = -1;
        internal int DrawingItemSelectedChartNum;
        internal long DrawingItemSelectedDrawingID;
        internal Point DrawingItemStartPoint;
        internal PointF DrawingItemStartPointUnrotated;
        internal float DrawingItemStartAngle;
        internal long DrawingItemStartTime;
        internal DrawItemFlags DrawingItemOrigFlags;
        /// <summary>
        /// New drawings default to a line until another type is picked.
        /// </summary>
        internal DrawType SelectedDrawType = DrawType.Line;
        internal bool SelectedDrawAlert;
        internal AnnotationParamEditor DrawEditor;
        internal int DrawEditorPropChangedPending;
        internal string DrawListSymbol;
        internal bool ClickedOnDraw;
        internal bool WasHorizontal;
        internal bool ShowAnnotations = true;
        internal Cursor DrawCursor;
        internal Cursor CopyCursor;
        internal Cursor HandGrabCursor;
        internal Cursor SetToCursor;
        /// <summary>
        /// Starts as the standard cross cursor. The other cursor fields above start null until they
        /// are loaded.
        /// </summary>
        internal Cursor GeneralChartCursor = Cursors.Cross;
        internal Font FixedFont;
        internal string FixedFontText;
        internal Point FixedFontTextPos;
        internal Rectangle FixedFontRect;
        internal bool SetTextFixedSize;
        internal TextBox txtFixed;
        /// <summary>
        /// Protected rather than internal, and each list is created empty so it can be cleared and
        /// refilled without null checks.
        /// </summary>
        protected List<LineDrawn> SessionLines = new List<LineDrawn>();
        protected List<LineDrawn> DayLines = new List<LineDrawn>();
        protected List<LineDrawn> GridLines = new List<LineDrawn>();
        internal long RightmostVisibleDayLine;
        /// <summary>The chart the last mouse press was on.</summary>
        internal TChart MouseActionChart;
        /// <summary>
        /// Starts at ChartDragItemType.None, meaning no drag is in progress.
        /// </summary>
        internal ChartDragItemType Dragging = ChartDragItemType.None;
        internal Point DraggingStart;
        internal Rectangle DraggingRectangle;
        internal MTAlertDisplayedOnChart DraggingAlert;
        internal double DraggingAlertStartPrice;
        internal int DraggingAlertStartY;
        internal Rectangle DragRect;
        internal bool DragZooming;
        internal Point ZoomStart;
        internal Point ZoomEnd;
        internal DateTime ZoomDT;
        internal bool DragScrolling;
        internal TChart DragScrollChart;
        internal double DragScrollStartX;
        internal int DragScrollStartPixX;
        internal double DragScrollStartPos;
        internal double DragScrollSpan;
        internal bool IsAxisDragger;
        internal bool IsAxisDragging;
        internal bool PendingAxisDragging;
        internal Point PendingAxisDraggingStart;
        internal Point AxisDraggingStart;
        internal Point AxisDraggingPoint;
        internal Point LastAxisDraggingPoint;
        internal double AxisDraggingInitRange;
        internal long AxisDraggingXBarPaddingStart;
        internal long AxisDraggingXTimePaddingStart;
        internal Rectangle AxisDraggerRect;
        /// <summary>
        /// A char that starts as '\0' until it is set to the axis being dragged.
        /// </summary>
        internal char WhichAxisDragging;
        internal bool MouseOverAxis;
        internal bool MouseOverAxisDragger;
        internal RectangleF MouseOverAxisRect;
        internal Rectangle VertAxisRectangle;
        internal Rectangle BottomAxisRectangle;
        internal long BottomAxisTimePad;
        internal long VisCandlesAtMouseDown;
        /// <summary>
        /// The two legend fields start at different values (-1 and -100). Each must be compared
        /// against its own starting value, not a shared one.
        /// </summary>
        internal int MouseOverLegend = -1;
        internal int MouseOverLegendChartNum = -100;
        internal bool MouseInLegend;
        internal bool MouseInNonScroll;
        internal bool MouseOnChart;
        internal Point MouseXY;
        internal Point LastMousePos;
        /// <summary>The times (ticks) of the last two mouse presses.</summary>
        internal long[] LastMouseDown = new long[2];
        internal Point MainMenuLocation;
        internal int CursorChart;
        internal bool PrevCtrl;
        internal bool PrevShift;
        internal int ScrollBarCounter;
        internal bool SaveFlushRight;
        internal bool SaveFlushLeft;
        internal bool FlushRight;
        internal bool FlushLeft;
        /// <summary>
        /// Both saved X limits start at -999.0 until a range is saved.
        /// </summary>
        internal double SaveChartXMin = -999.0;
        internal double SaveChartXMax = -999.0;
        internal DateTime SaveChartXFrom;
        internal DateTime SaveChartXTo;
        internal long SaveFromTimestamp;
        internal long SaveToTimestamp;
        internal double SaveNumBars;
        internal bool SaveIsTimeBased;
        internal double OldXMin;
        internal double OldXMax;
        internal double LastVisXMin;
        internal double LastVisXMax;
        /// <summary>
        /// Starts at 0.5 until it is assigned.
        /// </summary>
        internal double NonTimeBasedOffset = 0.5;
        internal long BottomTicksInterval;
        internal int HalfCandleMult;
        internal int TimePaddingStartX;
        internal long PreCalcCandleSize;
        internal double HistPreCalcCandleSize;
        internal bool resizeCandlesAndBars;
        internal bool IgnoreUpdateErrors;
        internal bool ShouldRedraw;
        internal bool ShouldRedrawVertScale;
        internal bool RanRecalcAtLeastOnce;
        internal bool InArrangeCharts;
        internal int InSizeRatio;
        internal bool InRecalcAndShowCompare;
        internal bool HasCompare;
        internal bool NeedsAnchor;
        internal bool AnchorNoDays;
        /// <summary>
        /// AnchorShowingX and AnchorXPos start at int.MinValue. In C#'s default unchecked
        /// arithmetic, subtracting from that value wraps around: int.MinValue - 1 becomes
        /// int.MaxValue. Compare against int.MinValue before doing any arithmetic on these fields.
        /// </summary>
        internal int AnchorShowingX = int.MinValue;
        internal int AnchorShowingY;
        internal int AnchorXPos = int.MinValue;
        internal double AnchorYCoord;
        internal int AnchorLastUpdateNumCandles;
        internal double PreviousAnchorXCoord;
        internal double _anchorXCoord;
        internal int LabelHeight;
        internal int LabelAxisHeightAdjustment;
        internal int LabelAxisWidthAdjustment;
        internal int TimeLabelWidth;
        /// <summary>
        /// A .NET custom date format with no leading zeros: March 5 becomes "3/5". The "/" is
        /// replaced by the current culture's date separator, so a culture that uses "." gives
        /// "3.5".
        /// </summary>
        internal string ShortDateFormat = "M/d";
        internal int ShortDateWidth;
        internal int MaxShortDateWidth;
        internal int MaxDOWWidth;
        internal int MaxMonthWidth;
        internal int YearWidth;
        internal string maxlabel = "";
        internal string maxPercentLabel = "";
        internal int TextDownOffset;
        /// <summary>Measures the chart font.</summary>
        internal Label SizeIt;
        /// <summary>Measures the trading capsule font.</summary>
        internal Label TradeSizeIt;
        /// <summary>
        /// Fonts, brushes and pens are GDI+ objects that implement IDisposable. Replacing one
        /// without disposing the old one keeps its handle alive until the finalizer runs.
        /// </summary>
        internal Font OverFontNormal;
        internal Font OverFontBold;
        internal Brush OverFontBrush;
        internal SolidBrush OverIndFontBrush;
        internal Brush OverBackBrush;
        internal Pen OverBackPen;
        internal SolidBrush OverBoxBackBrush;
        internal Pen OverBoxBackPen;
        internal SolidBrush OverAxisHighlightBrush;
        internal SolidBrush FullHideBrush;
        internal HatchBrush _hidehatchbrush;
        internal Color _hidehatchcolor;
        internal Font Wingdings;
        internal Font TradeFontBold;
        internal Font TradeFontNormal;
        internal double BackBrightness;
        internal bool SETTINGS_AntiAliasLines;
        internal Color WMColor;
        internal int WMFontSize1;
        internal float WMFontSize2;
        internal SizeF WMString1Size;
        internal SizeF WMString2Size;
        internal int WMString1X;
        internal int WMString1Y;
        internal int WMString2X;
        internal int WMString2Y;
        internal int WMXSize;
        internal int WMYSize;
        internal string LastWMCo;
        internal string LastWMSym;
        internal int TraceX;
        internal int TraceY;
        internal Point TracePos = new Point(-10000, 0);
        internal int TraceChartIndex;
        /// <summary>
        /// Both trace indexes start at -1, which is not a valid index, until a trace point is
        /// found.
        /// </summary>
        internal int _traceIndex = -1;
        internal int _tracePointIndex = -1;
        internal long _traceValue;
        internal bool _traceShowForced;
        internal double _traceShowForcedValue;
        internal bool _traceShowManual;
        internal int _traceLinkChangeCount;
        internal bool InTraceChangeReceive;
        internal bool InTraceChangeSend;
        internal bool WindowIsTraceActivated;
        internal int OverlayVertLineX;
        internal int OverlayHorizLineY;
        internal int? OverlayTimeIndex;
        internal bool InfoDataShown;
        internal bool DoNotShowTime;
        internal TimeConverter TimeConvert;
        internal int? TimeConvertIndex;
        internal int? DataUpdateConvertIndex;
        internal C1SuperTooltip _chartToolTip;
        internal ToolTip _priceToolTip;
        /// <summary>
        /// A separate lock object from ChartWindowLock. Holding one does not block code that takes
        /// only the other, so tooltip work and chart rebuilds do not exclude each other.
        /// </summary>
        internal object _priceTooltipLock = new object();
        internal bool PriceToolTipShown;
        internal ToolTip TTip;
        internal string tipshown;
        internal Control HintControl;
        internal Rectangle HintRect;
        internal bool HintUpRight;
        /// <summary>
        /// Created empty, so it can be filled and cleared without a null check.
        /// </summary>
        internal List<int> HintCandlePatterns = new List<int>();
        internal bool HatchHintShown;
        internal Rectangle HideHatchClick;
        /// <summary>
        /// Null until a source is created. Once Cancel has been called, its token stays cancelled,
        /// so a later operation needs a new source.
        /// </summary>
        internal CancellationTokenSource ChartToolipCancelSource;
        internal MTDelayedAction _delayedActionPopulateAccountData;
        internal MTDelayedAction _delayedActionRecalcAndShowCompareSymbols;
        internal MTDelayedAction _delayedActionShowPriceTooltip;
        /// <summary>
        /// This is the only delayed action created with the window. The three fields above it start
        /// null and must be assigned before use.
        /// </summary>
        internal MTDelayedAction DelayedActionCheckCalcs = new MTDelayedAction(300, "CHART: CheckPositionCalcs");
        /// <summary>
        /// Fully qualified because both System.Threading and System.Windows.Forms are imported and
        /// both define Timer. A WinForms timer raises Tick on the UI thread through the message
        /// loop, so its handlers can touch controls directly.
        /// </summary>
        internal System.Windows.Forms.Timer ChartTimer;
        internal System.Windows.Forms.Timer VisIndTimer;
        internal bool VisIndTimerRunning;
        internal long lastRepaint;
        internal int _inImageCaptureCount;
        internal bool _inLoadAndSetupCharts;
        internal int _recalcLastChartDataInstance;
        internal double _scrollWheelDelta;
        /// <summary>
        /// The zoom step starts at 0.1 until it is assigned.
        /// </summary>
        internal double _zoomUnit = 0.1;
        internal double _xclippointmain;
        internal double _xclippointother;
        internal bool CanSetXClipPointOther;
        internal ScaleFormatter _volumeFormatter;
        internal decimal[] _incLevel;
        internal decimal[] _incValue;
        internal DateTime LastAutoScrollTime;
        internal DateTime LastKeyboardOrMouseAction_ForAutoScroll;
        internal long TypedSymbolShown;
        internal string newsSubSymbol;
        internal bool lastTimeFrameIsDefault;
        internal int initialThreadID;
        internal uint WinStateOnLoad;
        internal List<string> OpenedEditors = new List<string>();
        /// <summary>The notify channel drawings are announced on.</summary>
        internal string DRAW_SENDER = "DRAW";
        /// <summary>The notify channel trade beads are announced on.</summary>
        internal string BEADS_SENDER = "BEADS";
        internal int GroupID;
        /// <summary>
        /// Private and created empty. RRValuesTot and RiskRewardTotalNum are separate counters, so
        /// they are not tied to this list's Count.
        /// </summary>
        private List<RiskRewardValues> RRValues = new List<RiskRewardValues>();
        internal int RRValuesTot;
        internal int RiskRewardTotalNum;
        internal int RiskRewardHoverNumber = -1;
        internal bool HasRiskRewardHover;
        internal string PriceFormatString;
        /// <summary>
        /// The ribbon label texts start as these English strings until they are assigned.
        /// </summary>
        internal string LABEL_BoxSize = "Box Size";
        internal string LABEL_ChartType = "Chart Type";
        internal string LABEL_Frequency = "Frequency";
        internal string LABEL_Period = "Period";
        internal string LABEL_Timeframe = "Timeframe";
        internal RibbonButton menuSyncPeriodChartType;
        internal MTRibNumericEdit NumSpinControl;
        /// <summary>
        /// Starts as IntPtr.Zero until a handle is stored.
        /// </summary>
        internal IntPtr NumSpinHandle;
        internal StreamerMinTickSizeHandler _streamMinTickSize;
        internal string CountdownLimit;
        internal decimal placementInitialRibQTY;
        internal decimal _lastQTYDefault;
        internal Order savedOrder;
        internal Order JSONPasteTempSavedOrder;
        internal Order _currentOrder;
        internal string _currentOrderID;
        /// <summary>
        /// Created non-null with the window, while _currentOrder and savedOrder start null.
        /// </summary>
        internal Order _currentLayoutOrder = new Order();
        /// <summary>
        /// Both order types start at OrderType.None until an order type is chosen.
        /// </summary>
        internal OrderType CurrentOrderType = OrderType.None;
        internal OrderType UnforcedCapsuleOrderType = OrderType.None;
        /// <summary>
        /// Starts empty, so a lookup by index fails until order types are added.
        /// </summary>
        internal List<OrderType> _tradeCapsuleOrderTypes = new List<OrderType>();
        internal TradeScriptFlags CurrentTradeFlags;
        internal OrderTypePanel _orderTypePanel;
        /// <summary>
        /// Tests whether the panel exists without building it. Reading orderTypePanel itself would
        /// create the panel and add it to the form.
        /// </summary>
        internal bool orderTypePanelCreated => _orderTypePanel != null;
        /// <summary>Built on first use, hidden until the layout shows it.</summary>
        internal OrderTypePanel orderTypePanel
        {
            get
            {
                // Creating and adding a WinForms control has to happen on the UI thread, and
                // panelMain must already exist when this is first read.
                if (_orderTypePanel == null)
                {
                    // ClearAfterOrder and RememberOrderTypes are copied once, at creation. Later
                    // changes to TradeClearCSOrder or TradeRememberOrderTypes do not reach the
                    // panel through this getter.
                    _orderTypePanel = new OrderTypePanel { Dock = DockStyle.Bottom, Name = "orderTypePanel", Visible = false, ClearAfterOrder = TradeClearCSOrder, RememberOrderTypes = TradeRememberOrderTypes };
                    // Bottom-docked siblings are laid out in the order of panelMain.Controls, so
                    // the order of first reads of orderTypePanel and qtyPanel decides how they
                    // stack, unless the z-order is changed later.
                    panelMain.Controls.Add(_orderTypePanel);
                }
                return _orderTypePanel;
            }
        }
        internal TradeQTYTabs _qtyPanel;
        internal bool qtyPanelCreated => _qtyPanel != null;
        /// <summary>
        /// Built on first read in the same way as orderTypePanel, docked at the bottom and hidden,
        /// but with no settings copied into it.
        /// </summary>
        internal TradeQTYTabs qtyPanel
        {
            get
            {
                if (_qtyPanel == null)
                {
                    _qtyPanel = new TradeQTYTabs { Dock = DockStyle.Bottom, Name = "qtyPanel", Visible = false };
                    panelMain.Controls.Add(_qtyPanel);
                }
                return _qtyPanel;
            }
        }
        internal MTNumericEdit _numQty;
        internal MTNumericEdit _numQty2;
        internal string numQtyOrderID;
        internal LinkLabel labelTradeNotice;
        internal TradeSettingsUser lastSubscribedSettings;
        internal MTTradeTicketSettings _lastSettings;
        internal string _lastSettingsAccountKey;
        internal SymbolType _lastSettingsSymbolType;
        internal bool InTradeUpdateDefaults;
        internal bool AllowEdit_LimitPrice = true;
        internal bool AllowEdit_OrderType = true;
        internal bool AllowEdit_QTY = true;
        internal bool AllowEdit_StopLimitPrice = true;
        internal bool AllowEdit_StopPrice = true;
        internal bool AllowEdit_TIF = true;
        private MTTradePositions _currentPositions;
        private MTTradeTransactions _currentTransactions;
        /// <summary>The account's positions, fetched and subscribed to on first read while the window is open; set null to let go of them.</summary>
        internal MTTradePositions CurrentPositions
        {
            get
            {
                // The condition short-circuits. Nothing is fetched once a collection is cached or
                // the window is closed. The handler is attached only when GetPositions returns
                // non-null, so a null result leaves the field null and the next read tries again.
                if (_currentPositions == null && !IsClosed && (_currentPositions = MTTradeManager.Current.GetPositions(AccountKey)) != null)
                    _currentPositions.ItemsChangedDetailed += Positions_ItemsChangedDetailed;
                return _currentPositions;
            }
            set
            {
                // Only null has any effect; assigning a non-null value leaves the field unchanged.
                // The handler is removed before the field is cleared, so the old collection no
                // longer calls back into this window.
                if (value == null && _currentPositions != null) _currentPositions.ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
                if (value == null) _currentPositions = null;
            }
        }
        /// <summary>The account's orders, fetched and subscribed to on first read while the window is open; set null to let go of them.</summary>
        internal MTTradeTransactions CurrentTransactions
        {
            get
            {
                // Follows the same steps as CurrentPositions: fetch only while the field is null
                // and the window is open, and subscribe only to a non-null result.
                if (_currentTransactions == null && !IsClosed && (_currentTransactions = MTTradeManager.Current.GetTransactions(AccountKey)) != null)
                    _currentTransactions.ItemsChangedDetailed += Transactions_ItemsChangedDetailed;
                return _currentTransactions;
            }
            set
            {
                // Only null has any effect here too. The handler is removed first so the dropped
                // collection stops raising events into this window.
                if (value == null && _currentTransactions != null) _currentTransactions.ItemsChangedDetailed -= Transactions_ItemsChangedDetailed;
                if (value == null) _currentTransactions = null;
            }
        }
        internal int _getPosNeeded;
        internal int _getTransNeeded;
        internal TradeCommandType _flattenReverseAction;
        internal CapsuleType _cancelCapType;
        internal string _cancelCapUnderMouse;
        internal int TradeJustPlaced;
        /// <summary>
        /// Private and created empty. _lastTotalFillsQTY and _lastPosTotal are kept separately from
        /// it.
        /// </summary>
        private List<ShownFill> ShowFills = new List<ShownFill>();
        internal double _lastTotalFillsQTY;
        internal double _lastPosTotal;
        internal long _lastPosCapsuleXPos;
        internal double PositionQty;
        internal double PositionPrice;
        /// <summary>
        /// Starts at 1 rather than 0, as a multiplier must be nonzero to leave values unchanged.
        /// PositionQty and PositionPrice start at 0.
        /// </summary>
        internal double PositionMultiplier = 1;
        internal bool PositionWasSet;
        internal double PositionXPixPos;
        internal TradeCapsule CapUnderMouse;
        internal int CapPriceUnderMouse;
        internal double PriceUnderMouseY;
        internal long CapsuleButtonClicked;
        internal int CapsuleMouseYDiff;
        internal TradeCapsule FalseMouseDownCapsule;
        internal Point FalseMouseDownPoint;
        internal TradeCapsule PreDragCapsule;
        internal TradeCapsule offsetCap;
        internal PricePegOffsetType selectedOffsetType;
        internal PricePegMode selectedOffsetMode;
        internal double selectedOffsetAmount;
        internal bool IsDraggingCapsulePlacement;
        internal bool ExtendedCapsulePlacement;
        internal Cursor PlacingBuySell;
        internal bool PlacingClosingOrder;
        internal double PlacingOrderPrice;
        /// <summary>
        /// Starts at double.MinValue and PlacingOrderDragIndex starts at -1, until an order
        /// placement records real values.
        /// </summary>
        internal double PlacingOrderStartPrice = double.MinValue;
        internal int PlacingOrderDragIndex = -1;
        internal bool PlacingOrderDraggingStopLimitPrice;
        internal string PlacingOrderFormat;
        internal bool ResetPlacingOrderDraggingCapsuleOnMouseUp;
        internal string _PlacingOrderDragID;
        internal bool _PlacingOrderGraggingCapsule;
        internal double _placingOrderTick;
        internal bool TradeShowFilledLines;
        internal bool TradeShowFilledTransSize;
        /// <summary>
        /// Sized once at TRADEBEADS_MAX, which is 20 entries. Index 20 or higher throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal TradeBead[] _tradeBeads = new TradeBead[TRADEBEADS_MAX];
        internal TradeBead[] EditBeads;
        /// <summary>
        /// All three bead indexes start at -1. IsDraggingBead is an int rather than a bool, so it
        /// is tested against -1 instead of false.
        /// </summary>
        internal int CurrentTradeBead = -1;
        internal int CurrentTradeBeadCancel = -1;
        internal double CurrentTradeBeadDragY;
        internal double CurrentTradeBeadLineClick;
        internal int IsDraggingBead = -1;
        internal int BeadStartDragY;
        internal bool BeadAreaUnderMouse;
        internal bool BeadArrowUnderMouse;
        internal Rectangle BeadOnAxisArrow;
        internal Bitmap BeadCancel;
        internal bool MoreBeadsOnBot;
        internal bool MoreBeadsOnTop;
        internal int TradeBeadLineX;
        internal int TradeBeadTopY;
        internal int TradeBeadsLeftX;
        internal int TradeBeadsRightX;
        internal int TradeBeadsPadding;
        /// <summary>
        /// ComponentOne split container and panel, which start null until they are assigned.
        /// </summary>
        internal C1SplitContainer MainContainer;
        internal C1SplitterPanel MainPanel;
        internal System.Windows.Forms.Panel panelPressure;
        internal System.Windows.Forms.Panel panelVbP;
        internal bool IsInPrompt;
        internal double OldBid;
        internal double OldAsk;
        internal double OldLast;
        internal int FreeStyleBoxWidth;
        /// <summary>The chart time (ticks) of the first and last candle, for the X axis labels.</summary>
        internal long chartDataMin;
        /// <summary>
        /// Like chartDataMin, this is a tick count stored in a long.
        /// </summary>
        internal long chartDataMax;
        internal int _delayedAction_ErrorCount;
        /// <summary>Historical charts show the change box (day, week, month ... change).</summary>
        internal bool ShowRandyChange = true;
        internal StreamerSymbolSubType ActiveBackfillSubType;
        internal string PriceAlertEditingAlertID;

        /// <summary>Which trade beads ResetTradeBeads starts over (All: every kind).</summary>
        internal static class TradeBeadType
        {
            /// <summary>
            /// A const, so every use is replaced by 0 at compile time. Because it is an int and not
            /// an enum, any int can be passed wherever this value is expected.
            /// </summary>
            public const int All = 0;
        }

        /// <summary>The trade buttons' own tooltips, before the hotkeys are added to them.</summary>
        internal string initToolTipBUY;
        /// <summary>
        /// The other trade buttons' saved tooltips, held the same way as initToolTipBUY so the
        /// hotkeys can be added to them again.
        /// </summary>
        internal string initToolTipBUYASK;
        internal string initToolTipSELL;
        internal string initToolTipSELLBID;
        internal string initToolTipFLATTEN;
        internal string initToolTipREVERSE;
    }
}
