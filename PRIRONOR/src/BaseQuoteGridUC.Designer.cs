using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Tile;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;

namespace PRIRONOR
{
    /// <summary>
    /// The grid control, the fields the other parts use, the constructor that wires the grid's
    /// events, and the row update pass that writes each queued row's data into its cells.
    /// </summary>
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, IUIThreading
    {
        #region Controls
        public BaseGrid Grid;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BaseGrid GridControl { get { return Grid; } }
        #endregion

        #region Constants
        /// <summary>
        /// Milliseconds before a repopulate requested during a populate runs; grids with this
        /// many rows or more also count as large for backfill notices.
        /// </summary>
        private const int TOTAL_RECALC_PERIOD = 500;

        /// <summary>
        /// Refresh interval that stands for "not streaming, refresh on request".
        /// </summary>
        public const int PassiveRefreshInterval = 99999999;

        private static readonly char[] noSignChars = new char[] { '+', '-' };

        private const string tileGroupText = "";
        #endregion

        #region Delegates the owner sets
        /// <summary>
        /// Draws a cell before the grid's own drawing; true means it was drawn.
        /// </summary>
        public Func<object, OwnerDrawCellEventArgs, bool> OwnerDrawCell;

        public Action PopulateColumns;

        public Action<List<PortItem>, SubtotalPositionEnum?> PopulateRows;

        public Action<ColumnView> SetDefaultView;

        public Action<int> ResizeColumn;

        public Func<List<MTSymbol>> GetStreamingSymbols;

        public Action<ContextMenuStrip> PopulateColumnMenuCust;

        public Action<BaseQuoteGridUC, int> CustomGridResize;

        public SetSortColumnHandler SetSortColumn;

        /// <summary>
        /// Writes one cell of a row (col null: the whole row) itself; true means done.
        /// </summary>
        public Func<QuoteRowManager, Column, bool> UpdateCell;

        public MTDragDropManager.GridDropHandler GridDropHandler;

        /// <summary>
        /// Gives an option's underlying price and yield for the greeks.
        /// </summary>
        public GetUnderlyingGreekDataHandler GetUnderlyingGreekData;

        /// <summary>
        /// Runs after each row update pass that changed rows.
        /// </summary>
        public Action PeriodicAfterUpdate;
        #endregion

        #region Fields
        private MTContentWindow _parent;
        private SynchronizationContext _syncContext;
        private TaskScheduler _uiTaskScheduler;
        private long _postErrorCount = 0;

        private readonly BufferQueue<RowUpdateQueueItem> _rowUpdateQueue = new BufferQueue<RowUpdateQueueItem>(true, X => X.ItemID, 250);
        private int UpdateRowPostCount = 0;
        private readonly object UpdateRowSkipLock = new object();
        private long skipCount;
        private long firstLogTicks = 0;
        private long lastLogTicks = 0;

        public MTDragDropManager DDManager;
        public ChartInlineChartManager ChartManager;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MTColumns AllColumns { get; set; }

        private ColumnView _currentView = new ColumnView();
        private Column _colDefSort;
        public Column colSymbol;
        public Column colGroupID;
        public Column colPortPT;

        private PortfolioBase _portfolio;
        private string _streamerID;
        private bool _quotesActive;
        public long StreamSubID;
        private int _streamRefreshInterval = 1;
        private string _autoRefreshTimeFrameID;
        private StreamerSymbolSubType _l1SubType = StreamerSymbolSubType.Quote;
        private bool _allowSorting = true;
        private bool _noSignOnColoredCells;
        private bool _calcOptionGreeks;
        private SubtotalPositionEnum _subtotalPosition = SubtotalPositionEnum.AboveData;
        private bool _allowTradeDoubleClickBIDASK;
        private bool _allowTradeSingleClickBIDASK;
        private bool _allowTradeDoubleClickLAST;
        private readonly Dictionary<string, DateTime> _optionGreekNextUpdate = new Dictionary<string, DateTime>();

        private bool _symbolsOverLimit;
        private string _lastOverLimitPortID;

        private long _lastUpdated;
        private long _lastUpdatedCaption;

        public List<PortItem> CurrentSymbolList;
        private List<PortItem> inPopulateSymbolList;
        private bool inPopulateNeedResubscribe;
        private int inPopulateRowsAsync;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanPopulateRows { get; set; }

        private long setParamsCount;
        private int _gridResizeEntryCount;
        private int _firstNonfixedColumn = -1;
        private bool initialSortSet;
        protected bool _queuedSortDone;
        private bool InAfterScroll;

        private System.Threading.Timer TotalTimer;
        private System.Threading.Timer NewsBulbTimer;
        private System.Threading.Timer LinkTimer;
        private DateTime NextTotalCalc = DateTime.MaxValue;
        private double lastPortTotalPrice;

        private MTDelayedAction DelayedActionSymbolResize;
        private MTDelayedAction DelayedActionUpdateRowImagesAll;
        private MTDelayedAction DelayedActionNewsBulbUpdate;

        private ScanManager _scanManager;
        public bool ScanManagerRestartNeeded;

        private bool _inlineChartHist;
        private long _inlineChartPeriod = 18000000000L;
        private WinHost custPeriodHost;
        private bool custInlineHist;
        private long custInlinePeriod;
        public bool MainPopupInlineChart;

        private MTTileControl _tileControl;
        private QuoteTileHandlerBase tileHandler;
        private Dictionary<string, QuoteTile> _tileLookup = new Dictionary<string, QuoteTile>();
        private MTThemedContextMenu _hideTileMenu;
        private bool _tileMenuIsOpen;
        private bool _tileBackgroundBasedOnChange;
        private Tile ClickedTile;
        private int ChartWidth;
        private int ChartHeight;

        private C1.Win.C1SuperTooltip.C1SuperTooltip _cellToolTip;
        private string ToolTipShownText;
        private CancellationTokenSource ChartToolipCancelSource = new CancellationTokenSource();
        private Cursor CellCursor;
        private Cursor defaultCursor;
        private bool showingLinkCursor;

        private MTThemedContextMenu _columnMenu;
        private ImageList _newsBulbs;
        private Image TickUp;
        private Image TickDown;
        private Color SymbolBackColor;
        private Color SymbolForeColor;
        public int LeftImageWidth;
        public int RightImageWidth;

        public CellStyle StyleImbalanceBuy;
        public CellStyle StyleImbalanceSell;
        private bool _lastColoringByRange;

        private bool mouseDown_Cancel;
        private bool MouseDownTree;
        private bool InMouseDown;
        private bool InMouseDownSort;
        private int MouseDownRow = -1;
        internal DateTime OffRowClickTTL = DateTime.MinValue;
        private DateTime lastImageClickTime = DateTime.MinValue;
        private MTCellImage.ImageClickType lastImageClickType;
        private MTSymbol lastImageClickSymbol;

        public bool InForcedRowSelect;
        public bool ResetLinkedSymbol;
        public bool RestoreSelectionAbsolute;

        private bool isPortfolioWindow;
        private bool isImbalanceWindow;

        private DateTime DupKeyLastErrorDT = DateTime.MinValue;
        private int DupKeyErrorCount;
        private bool DupKeyErrorShown;

        public TimeConverter TimeConvert;
        public int? TimeConvertIndex;
        #endregion

        #region Settings the owner sets
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowNonPortEdit { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowRowImages { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowRowAlertColoring { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowRowHighlight { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CopySymbolColumn { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IgnoreFullQuoteRequest { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ImbalancesSortBySide { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BaseQuoteGridDisplayType DisplayType { get; private set; } = BaseQuoteGridDisplayType.Grid;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseFirehose { get; set; }

        private string _tradeAccountKey;
        /// <summary>
        /// The trading account the grid's locate and reserve hints are for; the default trading
        /// account unless set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TradeAccountKey
        {
            get { return _tradeAccountKey ?? MTSettings.DefaultTradeAccountKey; }
            set { _tradeAccountKey = value; }
        }

        /// <summary>
        /// When the rows were last resorted by a row update pass; MinValue when not since the
        /// rows were built.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime LastUpdateRowSort { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The caption the owner last set (the portfolio's name); the window shows it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string LastCaption { get; private set; }
        #endregion

        #region Constructor
        public BaseQuoteGridUC()
        {
            InitializeComponent();

            _syncContext = SynchronizationContext.Current;
            _uiTaskScheduler = SynchronizationContext.Current == null ? TaskScheduler.Default : TaskScheduler.FromCurrentSynchronizationContext();

            SetSortColumn = DefaultSetSortColumn;
            GetUnderlyingGreekData = _getUnderlyingGreekData;
            GridDropHandler = baseGridDropHandler;
            DDManager = new MTDragDropManager(this);
            ChartManager = new ChartInlineChartManager();
            ChartManager.ChartUpdated += ChartManager_ChartUpdated;
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);

            DelayedActionSymbolResize = new MTDelayedAction(200, "BaseQuoteGridUC.SymbolResize") { GetSyncContext = GetSyncContext };
            DelayedActionUpdateRowImagesAll = new MTDelayedAction(500, "BaseQuoteGridUC.UpdateRowImagesAll") { GetSyncContext = GetSyncContext };
            DelayedActionNewsBulbUpdate = new MTDelayedAction(1000, "BaseQuoteGridUC.NewsBulbUpdate") { GetSyncContext = GetSyncContext };
            NewsBulbTimer = new System.Threading.Timer(NewsBulbTimerCallback, null, 60000, 60000);

            Grid.DrawMode = DrawModeEnum.OwnerDraw;
            Grid.OwnerDrawCell += Grid_OwnerDrawCell;
            Grid.MouseClick += Grid_MouseClick;
            Grid.MouseDoubleClick += Grid_MouseDoubleClick;
            Grid.MouseEnter += Grid_MouseEnter;
            Grid.MouseMove += Grid_MouseMove;
            Grid.MouseLeave += Grid_MouseLeave;
            Grid.MouseUp += Grid_MouseUp;
            Grid.BeforeMouseDown += Grid_BeforeMouseDown;
            Grid.BeforeSelChange += Grid_BeforeSelChange;
            Grid.BeforeScroll += Grid_BeforeScroll;
            Grid.MouseEnterCell += Grid_MouseEnterCell;
            Grid.MouseLeaveCell += Grid_MouseLeaveCell;
            Grid.DragEnter += Grid_DragEnter;
            Grid.DragLeave += Grid_DragLeave;
            Grid.DragOver += Grid_DragOver;
            Grid.DragDrop += Grid_DragDrop;
            Grid.GiveFeedback += Grid_GiveFeedback;
            Grid.BeforeSort += Grid_BeforeSort;
            Grid.AfterSort += Grid_AfterSort;
            Grid.KeyDown += Grid_KeyDown;
            Grid.AfterResizeColumn += Grid_AfterResizeColumn;
            Grid.AfterCollapse += Grid_AfterCollapse;
            Grid.ColorSchemeChanged += Grid_ColorSchemeChanged;
            Grid.Resize += Grid_Resize;

            ActiveBackfillManager.Current.BackfillActive += ActiveBackfillManager_BackfillActive;
            LocateReserve.Changed += LocateReserve_Changed;
            Imbalances.Changed += Imbalances_Changed;
            if (MTSettings.Alerts != null)
            {
                MTSettings.Alerts.AlertTriggered += Alerts_AlertTriggered;
                MTSettings.Alerts.Items.ValueChanged += Alerts_ItemsValueChanged;
            }
            if (MTSettings.Portfolios != null) MTSettings.Portfolios.ValueChanged += OnPortfoliosChanged;
            MTSettings.DisplayTimeZoneIDChanged += MTSettings_DisplayTimeZoneIDChanged;
            MTSettings.GridSettingsChanged += MTSettings_GridSettingsChanged;
            MTSettings.TypeFormatChanged += MTSettings_TypeFormatChanged;
            MTSettings.AppCultureChanged += MTSettings_AppCultureChanged;
        }
        #endregion

        #region IUIThreading
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsClosed { get { return _parent != null && _parent.IsClosed; } }

        public long PostErrorCount { get { return Interlocked.Read(ref _postErrorCount); } }

        public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            SynchronizationContext context = _syncContext;
            if (IsDisposed || IsClosed || context == null) return false;
            try
            {
                context.Post(code, state);
                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction == MTErrorObj.Actions.None ? MTErrorObj.Actions.Log : errorAction, null, null, ex, $"BaseQuoteGridUC.UIPost {Name}");
                return false;
            }
        }

        public bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            return UIPost(a => code.DynamicInvoke(code.Method.GetParameters().Length == 0 ? null : new object[] { a }), state, errorAction);
        }

        public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            SynchronizationContext context = _syncContext;
            if (IsDisposed || IsClosed || context == null) return false;
            try
            {
                if (!InvokeRequired) code(state);
                else context.Send(code, state);
                return true;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction == MTErrorObj.Actions.None ? MTErrorObj.Actions.Log : errorAction, null, null, ex, $"BaseQuoteGridUC.UISend {Name}");
                return false;
            }
        }

        public bool UISend(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            return UISend(a => code.DynamicInvoke(code.Method.GetParameters().Length == 0 ? null : new object[] { a }), state, errorAction);
        }
        #endregion

        #region Font, symbols and data
        /// <summary>
        /// Grows or shrinks the grid's font by the amount; true when the size changed.
        /// </summary>
        public virtual bool GridFontChange(float ChangeAmount)
        {
            float before = FontSizeIncrease;
            FontSizeIncrease = Grid.FontSizeChange(before + ChangeAmount);
            if (FontSizeIncrease == before) return false;
            if (colSymbol != null) ResizeSymbolColumn();
            return true;
        }

        /// <summary>
        /// The index of the first row from startRow on that shows the symbol (symbol rows only
        /// when asked); -1 when none does.
        /// </summary>
        public int FindNextSymbolRow(int startRow, string symbol, bool symbolRowsOnly)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return -1;
            lock (Grid.CellUpdateLock)
            {
                for (int r = Math.Max(startRow, Grid.Rows.Fixed); r < Grid.Rows.Count; r++)
                {
                    Row row = Grid.Rows[r];
                    if (symbolRowsOnly && !IsSymbolRow(row)) continue;
                    if ((row.UserData as QuoteRowManager)?.mtSymbol?.Symbol == symbol) return r;
                }
            }
            return -1;
        }

        /// <summary>
        /// The stored data of the grid's symbol rows.
        /// </summary>
        public IEnumerable<SymbolData> GetClearDataSymbols()
        {
            return GetAllQRMList().Where(X => X.Row != null && IsSymbolRow(X.Row) && X.SymbolData != null && !X.IsNoSDATA)
                .Select(X => X.SymbolData).Distinct().ToList();
        }

        /// <summary>
        /// Clears the stored data (older than clearDays; 0 = all) of the grid's symbols and of the
        /// extra symbols given, after the user confirms once.
        /// </summary>
        public Task ClearData(int clearDays, IEnumerable<SymbolData> symbols = null, bool noPrompt = false)
        {
            List<SymbolData> list = GetClearDataSymbols().ToList();
            if (symbols != null) list.AddRange(symbols.Where(X => X != null && !list.Contains(X)));
            if (list.Count == 0) return null;
            MTManagedWindow owner = MTParent;
            return Task.Factory.StartNew(() => MTSettings.ClearData(owner, list, clearDays, noPrompt)).LogExceptions("BaseQuoteGridUC.ClearData");
        }
        #endregion

        #region Row kinds
        public bool IsSymbolRow(Row row)
        {
            return row != null && _isSymbolRow(row);
        }

        public bool IsTotalRow(Row row)
        {
            return row != null && _isTotalRow(row);
        }

        public bool IsLinkableRow(int rowIndex)
        {
            return _isLinkableRow(rowIndex);
        }
        #endregion

        #region Caption
        /// <summary>
        /// Keeps the caption (the portfolio's name) for the window and has it redraw its title.
        /// </summary>
        public void SetCaption(object caption)
        {
            LastCaption = (string)caption;
            MTParent?.SetCaptionAsync();
        }
        #endregion

        #region Cell colouring
        /// <summary>
        /// Colours a cell by the sign of its value (up or down style, bold when the column is),
        /// drops the sign when coloured cells carry none, and adds the percent sign.
        /// </summary>
        private void _formatCell(double val, OwnerDrawCellEventArgs e, QuoteRowManager qrm, int nodeLevel, bool pct)
        {
            bool bold = IsBoldColumn(Grid.Cols[e.Col]);
            if (val > 0)
                e.Style = nodeLevel >= 0 ? (bold ? Grid.StylePositiveHighlightValueBold : Grid.StylePositiveHighlightValue) ?? Grid.stylePositiveValue
                                         : (bold ? Grid.stylePositiveValueBold : Grid.stylePositiveValue);
            else if (val < 0)
                e.Style = nodeLevel >= 0 ? (bold ? Grid.StyleNegativeHighlightValueBold : Grid.StyleNegativeHighlightValue) ?? Grid.styleNegativeValue
                                         : (bold ? Grid.styleNegativeValueBold : Grid.styleNegativeValue);

            if (string.IsNullOrWhiteSpace(e.Text)) return;
            if (val != 0 && NoSignOnColoredCells) e.Text = e.Text.Trim(noSignChars);
            if (pct && !e.Text.EndsWith("%")) e.Text += "%";
        }

        /// <summary>
        /// The cell's text read as a number.
        /// </summary>
        private void _formatCell(string text, OwnerDrawCellEventArgs e, QuoteRowManager qrm, int nodeLevel, bool pct)
        {
            double val = 0;
            if (!string.IsNullOrWhiteSpace(text))
            {
                string clean = text.Replace("%", "").Trim();
                if (!double.TryParse(clean, NumberStyles.Any, MiscUtil.AppCulture, out val))
                    double.TryParse(clean, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
            }
            _formatCell(val, e, qrm, nodeLevel, pct);
        }

        /// <summary>
        /// The cell's stored value.
        /// </summary>
        private void _formatCell(OwnerDrawCellEventArgs e, QuoteRowManager qrm, int nodeLevel)
        {
            object data = Grid[e.Row, e.Col];
            double val = 0;
            if (data is double) val = (double)data;
            else if (data != null) double.TryParse(data.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out val);
            _formatCell(val, e, qrm, nodeLevel, false);
        }
        #endregion

        #region Redraw and row images
        /// <summary>
        /// Queues every row for an update (with the change that caused it) and repaints.
        /// </summary>
        public void Redraw(SymbolDataEventArgs args = null)
        {
            if (IsDisposed || IsClosed) return;
            foreach (QuoteRowManager qrm in GetAllQRMList())
                RowUpdateQueue.Enqueue(new RowUpdateQueueItem(qrm.GridSymbol.ItemID, qrm, args));
            UpdateRowAsync(false);
            UIPost(a =>
            {
                if (IsDisposed || IsClosed) return;
                if (DisplayType == BaseQuoteGridDisplayType.Grid) Grid.Invalidate();
                else TileControl.Invalidate(true);
            });
        }

        /// <summary>
        /// Marks the rows of the symbols for new icons; with now set they are rebuilt at once.
        /// </summary>
        public void UpdateRowImages(string symbols, bool now)
        {
            string[] list = MTUtil.ParseSymbolsToArray(symbols);
            foreach (QuoteRowManager qrm in GetAllQRMList().Where(X => list.Contains(X.mtSymbol.Symbol)))
            {
                if (now) qrm.UpdateRowImage();
                else qrm.NeedUpdateRowImage = true;
            }
            UIPost(a =>
            {
                if (IsDisposed || IsClosed) return;
                if (colSymbol != null) Grid.Invalidate();
            });
        }

        private void LocateReserve_Changed(object sender, EventArgs e)
        {
            foreach (QuoteRowManager qrm in GetAllQRMList()) qrm.NeedUpdateRowImage = true;
            UIPost(a => { if (!IsDisposed && !IsClosed) Grid.Invalidate(); });
        }

        private void Imbalances_Changed(object source, ImbalanceReserveEventArgs e)
        {
            if (!isImbalanceWindow && (AllColumns == null || AllColumns["IMB_SIDE"] == null || !AllColumns["IMB_SIDE"].InstanceExists)) return;
            Redraw(null);
        }
        #endregion

        #region Row update pass
        public void UpdateRow(bool fromTickUpdate = false)
        {
            UpdateRow(null, fromTickUpdate, true);
        }

        /// <summary>
        /// Writes the data of the given rows (none given: the queued rows, and after a populate
        /// every row) into their cells and tiles. A queued "SORT" resorts when allowSort is set.
        /// </summary>
        public void UpdateRow(List<QuoteRowManager> qrms, bool fromTickUpdate = false, bool allowSort = true)
        {
            Interlocked.Exchange(ref UpdateRowPostCount, 0);
            UpdateRowSkippedClear();
            if (IsDisposed || IsClosed || Grid == null) return;

            bool needSort = false;
            List<QuoteRowManager> toUpdate = new List<QuoteRowManager>();
            HashSet<QuoteRowManager> seen = new HashSet<QuoteRowManager>();
            foreach (RowUpdateQueueItem item in RowUpdateQueue.Dequeue())
            {
                if (item == null) continue;
                if (item.ItemID == "SORT") { needSort = true; continue; }
                if (item.QRM != null && seen.Add(item.QRM)) toUpdate.Add(item.QRM);
            }
            if (qrms != null)
            {
                foreach (QuoteRowManager qrm in qrms) if (qrm != null && seen.Add(qrm)) toUpdate.Add(qrm);
            }
            else if (!fromTickUpdate)
            {
                foreach (QuoteRowManager qrm in GetAllQRMList()) if (seen.Add(qrm)) toUpdate.Add(qrm);
            }

            DateTime latest = DateTime.MinValue;
            lock (Grid.CellUpdateLock)
            {
                foreach (QuoteRowManager qrm in toUpdate)
                {
                    try
                    {
                        _updateRowCells(qrm);
                        if (qrm.SymbolData != null && qrm.SymbolData.TimeStamp > latest) latest = qrm.SymbolData.TimeStamp;
                    }
                    catch (Exception ex)
                    {
                        if (IsDisposed || IsClosed) return;
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"BaseQuoteGridUC.UpdateRow {qrm}");
                    }
                }
            }

            if (toUpdate.Count > 0) LastUpdated = latest == DateTime.MinValue ? DateTime.UtcNow : latest;
            if (needSort && allowSort)
            {
                SetSortColumn?.Invoke(true);
                LastUpdateRowSort = DateTime.UtcNow;
            }
            if (toUpdate.Count > 0) PeriodicAfterUpdate?.Invoke();
            OnUpdateRowProcessed();
        }

        private void _updateRowCells(QuoteRowManager qrm)
        {
            Row row = qrm.Row;
            if (row == null || row.Index < Grid.Rows.Fixed || row.Index >= Grid.Rows.Count || !ReferenceEquals(Grid.Rows[row.Index], row)) return;
            SymbolData sd = qrm.SymbolData;
            if (sd != null && HasOptionGreeks) _updateOptionGreeks(sd);

            for (int c = 0; c < Grid.Cols.Count; c++)
            {
                Column col = Grid.Cols[c];
                if (col == null || string.IsNullOrEmpty(col.Name)) continue;
                if (UpdateCell != null && UpdateCell(qrm, col)) continue;
                object value;
                if (!_getCellValue(qrm, sd, row, col.Name, out value)) continue;
                if (!Equals(Grid[row.Index, c], value)) Grid[row.Index, c] = value;
            }
            UpdateCell?.Invoke(qrm, null);

            if (DisplayType != BaseQuoteGridDisplayType.Grid && tileHandler != null && sd != null)
            {
                QuoteTile tile;
                if (_tileLookup.TryGetValue(qrm.GridSymbol.ItemID, out tile))
                {
                    bool changed = false;
                    changed |= tileHandler.SetName(tile, sd.CompanyName);
                    changed |= tileHandler.SetTimestamp(tile, sd.TimeStamp);
                    changed |= tileHandler.SetLast(tile, sd.Last);
                    changed |= tileHandler.SetLastSize(tile, (float)sd.LastVol);
                    changed |= tileHandler.SetBid(tile, sd.Bid);
                    changed |= tileHandler.SetBidSize(tile, (float)sd.BidSize);
                    changed |= tileHandler.SetAsk(tile, sd.Ask);
                    changed |= tileHandler.SetAskSize(tile, (float)sd.AskSize);
                    changed |= tileHandler.SetChange(tile, sd.Change);
                    changed |= tileHandler.SetChangePT(tile, sd.ChangePT);
                    changed |= tileHandler.SetVolume(tile, (long)sd.Volume);
                    changed |= tileHandler.SetHigh(tile, sd.High);
                    changed |= tileHandler.SetLow(tile, sd.Low);
                    changed |= tileHandler.SetTick(tile, sd.UptickFlag);
                    if (changed) tile.Invalidate();
                }
            }
        }

        /// <summary>
        /// An option row's greeks are worked out from its underlying (GetUnderlyingGreekData) at
        /// most once a second; ResetOptionGreekData clears the schedule.
        /// </summary>
        private void _updateOptionGreeks(SymbolData sd)
        {
            DateTime next, now = DateTime.UtcNow;
            if (GetUnderlyingGreekData == null || sd.SymbolType != SymbolType.Option) return;
            if (_optionGreekNextUpdate.TryGetValue(sd.Symbol, out next) && now < next) return;
            double price, yield;
            if (!GetUnderlyingGreekData(sd.Symbol, out price, out yield)) return;
            sd.CalculateOptionGreeks(price, yield, null, MTSettings.OPT_ZeroRiskRate, MTSettings.OPT_GreekCalcBasis);
            _optionGreekNextUpdate[sd.Symbol] = now.AddSeconds(1);
        }

        /// <summary>
        /// The value a quote column shows for a row; false for columns the pass leaves alone
        /// (the symbol, grouping and sort keys, drawn columns).
        /// </summary>
        private bool _getCellValue(QuoteRowManager qrm, SymbolData sd, Row row, string colName, out object value)
        {
            value = null;
            PortItem pi = qrm.PortItemSymbol;
            bool symbolRow = IsSymbolRow(row);
            switch (colName)
            {
                case "SYMBOL":
                case "TREEBASE":
                case "SEPARATOR":
                case "CHART":
                case "PRESSURE":
                case "QUOTETREND":
                case "ROWNUM":
                case "BLANK":
                    return false;
                case "NOTE":
                    value = pi?.Note;
                    return true;
                case "QUANTITY":
                    value = qrm.GridSymbol.QTY;
                    return true;
                case "PAID":
                    value = pi?.Paid ?? 0d;
                    return true;
                case "PURCHASEDATE":
                    if (pi == null || pi.PurchaseDate == DateTime.MinValue) return false;
                    value = pi.PurchaseDate;
                    return true;
            }
            if (colName.StartsWith("SCANRESULT"))
            {
                // the scan's columns: the row's result as shown, and the time it was set
                ScanOne scan = qrm.Scan;
                if (colName.StartsWith("SCANRESULTDATE")) value = scan == null || scan.ScanResultSetTime == DateTime.MinValue ? null : (object)TimeConvert.UTCToLocal(scan.ScanResultSetTime, ref TimeConvertIndex);
                else value = scan?.GetScanResultDisplay(MTColumns.GetScanResultNum(colName));
                return true;
            }
            if (colGroupID != null && colName == colGroupID.Name) return false;
            if (_colDefSort != null && colName == _colDefSort.Name) return false;
            if (sd == null) return false;
            double mult = sd.CostMultiplier == 0 ? 1 : sd.CostMultiplier;
            switch (colName)
            {
                case "NAME": value = sd.CompanyName; return true;
                case "LAST": value = sd.Last; return true;
                case "BID": value = sd.Bid; return true;
                case "ASK": value = sd.Ask; return true;
                case "BIDSIZE": value = (double)sd.BidSize; return true;
                case "ASKSIZE": value = (double)sd.AskSize; return true;
                case "MIDPOINT": value = (sd.Bid != 0 && sd.Ask != 0) ? (sd.Bid + sd.Ask) / 2 : sd.Last; return true;
                case "LASTVOL": value = (double)sd.LastVol; return true;
                case "VOLUME": value = (long)sd.Volume; return true;
                case "PREVVOL": value = (long)sd.PreviousVolume; return true;
                case "OPEN": value = sd.Open; return true;
                case "HIGH": value = sd.High; return true;
                case "LOW": value = sd.Low; return true;
                case "PREVCLOSE": value = sd.PrevClose; return true;
                case "PREVDAYHIGH": value = sd.PrevHigh; return true;
                case "PREVDAYLOW": value = sd.PrevLow; return true;
                case "HIGH52W": value = sd.High52; return true;
                case "LOW52W": value = sd.Low52; return true;
                case "CHANGEPT": value = sd.ChangePT * 100; return true;
                case "CHANGEOPPT": value = sd.ChangeOpPT * 100; return true;
                case "GAPPT": value = sd.GapPT * 100; return true;
                case "CHANGEHIGHPT": value = sd.ChangeHighPT * 100; return true;
                case "CHANGELOWPT": value = sd.ChangeLowPT * 100; return true;
                case "CHANGEHIGH52PT": value = sd.ChangeHigh52PT * 100; return true;
                case "CHANGELOW52PT": value = sd.ChangeLow52PT * 100; return true;
                case "DAYRANGEPT": value = sd.DayRangePT * 100; return true;
                case "RANGE52PT": value = sd.Range52PT * 100; return true;
                case "VOLPT": value = sd.VolPT * 100; return true;
                case "SPREADPT": value = sd.SpreadPT * 100; return true;
                case "TURNOVERPT": value = sd.TurnoverPT * 100; return true;
                case "TIMEVALUEPT": value = sd.TimeValuePT * 100; return true;
                case "MKTCAP": value = sd.MarketCap; return true;
                case "OUTSTANDING": value = sd.SharesOutstanding; return true;
                case "FLOAT": value = sd.FloatShares; return true;
                case "EARN": value = sd.Earnings; return true;
                case "QUOTETIME":
                case "QUOTEDATE":
                    if (sd.TimeStamp == DateTime.MinValue) return false;
                    value = TimeConvert.UTCToLocal(sd.TimeStamp, ref TimeConvertIndex);
                    return true;
                case "EXDIVDATE":
                    if (sd.ExDivDate == DateTime.MinValue) return false;
                    value = sd.ExDivDate;
                    return true;
                case "TICK": value = sd.UptickFlag ? "U" : "D"; return true;
                case "TOTALCOST": value = qrm.GridSymbol.GetCost(sd); return true;
                case "VALUE": value = pi != null ? pi.GetValue(sd) : qrm.GridSymbol.QTY * sd.Last * mult; return true;
                case "CHANGEDLR": value = sd.Change * qrm.GridSymbol.QTY * mult; return true;
                case "GAINDLR":
                    if (!symbolRow && row.IsNode) return false;
                    value = pi != null ? pi.GetGainDLR(sd) : 0d;
                    return true;
                case "GAINPT":
                    {
                        double cost = qrm.GridSymbol.GetCost(sd);
                        value = (pi == null || cost == 0) ? 0d : 100 * pi.GetGainDLR(sd) / cost;
                        return true;
                    }
                case "YIELDCOST": value = (pi == null || pi.Paid == 0) ? 0d : 100 * sd.Dividend / pi.Paid; return true;
                case "PORTpt": return false;
            }
            return _getSymbolDataValue(sd, colName, out value);
        }

        private static readonly Dictionary<string, System.Reflection.PropertyInfo> _sdProperties =
            typeof(SymbolData).GetProperties().Where(P => P.CanRead && P.GetIndexParameters().Length == 0)
            .GroupBy(P => P.Name.ToUpperInvariant()).ToDictionary(G => G.Key, G => G.First());

        /// <summary>
        /// Columns named after a SymbolData value (VWAP, DIVIDEND, YIELD, DELTA ...) read it.
        /// </summary>
        private static bool _getSymbolDataValue(SymbolData sd, string colName, out object value)
        {
            value = null;
            System.Reflection.PropertyInfo prop;
            if (!_sdProperties.TryGetValue(colName.ToUpperInvariant(), out prop)) return false;
            try
            {
                value = prop.GetValue(sd);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
