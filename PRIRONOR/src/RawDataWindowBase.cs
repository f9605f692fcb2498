/*
 * An abstract window that lists a symbol's stored data in an owner-drawn grid, together with the
 * saved layout it reads and writes. The derived window supplies the rows: Populate, drawing each
 * cell, the filtered and unfiltered counts, and the mapping between grid rows and filter rows.
 * Ribbon filter changes relist the rows, while highlight changes only redraw. Populate requests
 * are merged through one delayed action and an interlocked pending flag. Data-change events are
 * posted to the window's thread, where FilterUpdate runs under Grid.CellUpdateLock and either
 * grows the grid or asks for a full relist. SetParams restores the settings, and OnLayoutLoaded
 * then builds the columns before the first populate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Which rows a data window lists.
    /// </summary>
    public enum DataFilterType
    {
        /// <summary>
        /// The Trades ribbon toggle selects TradesOnly and the Blocks toggle selects BlockTrades,
        /// which uses FilterBlockSize; None is the state when neither toggle is pressed.
        /// </summary>
        None = 0,
        TradesOnly,
        BlockTrades,
    }

    /// <summary>
    /// The saved layout of a raw or historical data window: the column view and colors, the
    /// filter and the highlighting.
    /// </summary>
    [Serializable]
    public class MTLayoutRawData : MTLayoutBase
    {
        /// <summary>
        /// Written by GetParams right after SaveView. On restore, a null value leaves the window's
        /// current view in place.
        /// </summary>
        public ColumnView CurrentView;
        /// <summary>
        /// Restored through SetColorScheme, which also rebuilds the highlight styles from the new
        /// scheme.
        /// </summary>
        [DefaultValue("Sunny")]
        public string ColorSchemeID = "Sunny";
        /// <summary>
        /// Saved from Grid.FontSizeOffset and handed back to Grid.FontSizeChange on restore.
        /// </summary>
        [DefaultValue(0f)]
        public float FontSizeIncrease = 0f;
        [DefaultValue(DataFilterType.None)]
        public DataFilterType FilterType = DataFilterType.None;
        /// <summary>
        /// The minimum size for the BlockTrades filter; the ribbon box that edits it ranges from 0
        /// to 999999999 in steps of 100.
        /// </summary>
        [DefaultValue(1000d)]
        public double FilterBlockSize = 1000d;
        /// <summary>
        /// A set of flags. The ribbon changes only the Block and Hi_IntradayHighLow bits, so any
        /// other bits survive a round trip.
        /// </summary>
        [DefaultValue(DataHighlightType.None)]
        public DataHighlightType HighlightType = DataHighlightType.None;
        [DefaultValue(1000d)]
        public double HighlightBlockSize = 1000d;
        [DefaultValue(false)]
        public bool HighlightLastChange = false;
        /// <summary>
        /// Mirrors Grid.HighlightSolidBidAsk rather than a property of the window.
        /// </summary>
        [DefaultValue(false)]
        public bool HighlightSolidBidAsk = false;

        /// <summary>
        /// The object GetNewParamsObj creates; every field keeps its initializer.
        /// </summary>
        public MTLayoutRawData()
        {
        }

        /// <summary>
        /// Copies the base fields onto a new raw layout. GetParams uses this when the base layout
        /// is not yet an MTLayoutRawData, and the raw fields are filled in afterwards.
        /// </summary>
        public MTLayoutRawData(MTLayoutBase baseParams)
        {
            // A null baseParams throws here.
            baseParams.CopyTo(this);
        }
    }

    /// <summary>
    /// The base of the windows that list a symbol's stored data row by row (ticks, daily bars):
    /// a grid sized to the data's filtered count, newest first, drawn cell by cell by the derived
    /// window, with the ribbon's filter (trades, blocks), highlighting and column choices, and
    /// updates as the stored data changes.
    /// </summary>
    public abstract class RawDataWindowBase : MTContentWindow, IColorSchemeWin
    {
        /// <summary>
        /// The most rows a data window lists.
        /// </summary>
        protected const int MAX_ROWS = 250000;

        #region Controls
        /// <summary>
        /// Set up with one fixed header row, no fixed columns, no editing and row-range selection;
        /// every data cell goes through Grid_OwnerDrawCell.
        /// </summary>
        public BaseGrid Grid;
        protected RibbonTab ribbonTabData;
        protected RibbonGroup ribGroupFilter;
        protected RibbonToggleButton ribToggleFilterTrades;
        protected RibbonToggleButton ribToggleFilterBlocks;
        protected RibbonNumericBox ribFilterBlockSize;
        protected RibbonGroup ribbonGroupHighlighting;
        protected RibbonCheckBox ribCbHighlightBlocks;
        protected RibbonNumericBox ribHighlightBlockSize;
        protected RibbonSeparator ribbonHighlightSeparator;
        protected RibbonCheckBox ribCbHighlightLast;
        protected RibbonToolBar ribToolBarHighLow;
        protected RibbonMenu ribHighlightHiOptions;
        protected RibbonToggleButton ribHighlightHi_BidAskIntaday;
        protected RibbonSeparator ribHighlightHi_BidAskSeparator;
        protected RibbonCheckBox ribCbSolidBidAsk;
        protected RibbonGroup ribGroupColumns;
        protected RibbonMenu ribMenuColumns;
        protected RibbonButton ribClear;
        #endregion

        #region Fields
        /// <summary>
        /// The column catalog. While it is null, PopulateColumns, the Columns menu and the default
        /// view do nothing.
        /// </summary>
        protected MTColumns allColumns;
        /// <summary>
        /// Kept non-null by the CurrentView setter.
        /// </summary>
        private ColumnView _currentView = new ColumnView();
        protected SymbolData symData;
        /// <summary>
        /// Replaced, and TimeConvertIndex cleared, whenever the display time zone changes.
        /// </summary>
        public TimeConverter TimeConvert;
        public int? TimeConvertIndex;

        /// <summary>
        /// The filter row to select after a delete, or -1. UpdateScrollBar uses it once and then
        /// resets it.
        /// </summary>
        protected int HighlightAfterDeleteIndex = -1;
        /// <summary>
        /// The filtered count last applied to the grid's row count; the row count is only changed
        /// when FilterUpdate leaves a different count.
        /// </summary>
        protected int lastDataChangedFilterCount;
        /// <summary>
        /// Set when a data change forces a full relist, and cleared just before Populate runs.
        /// </summary>
        protected bool needPopulate;
        protected bool exchangeColMinSize = true;
        /// <summary>
        /// Set to 1 by each PopulateAsync and swapped back to 0 by the delayed action, so several
        /// requests before it runs produce one Populate.
        /// </summary>
        private int _populatePending;

        /// <summary>
        /// Refilled on every SetColorScheme; each one falls back to a plain grid style when the
        /// scheme has no fill or highlight style.
        /// </summary>
        protected CellStyle HLStyleHiPos;
        protected CellStyle HLStyleHiNeg;
        protected CellStyle HLStyleBlockPos;
        protected CellStyle HLStyleBlockNeg;
        protected CellStyle HLStyleBlockNeutral;

        /// <summary>
        /// Allows column drags onto the grid and onto trash-can columns, but not row drags.
        /// </summary>
        public MTDragDropManager DDManager;
        /// <summary>
        /// Gives the data of the dragged rows; without it rows are not dragged.
        /// </summary>
        public MTDragDropManager.GridGetDragDataHandler DDGetRowData;
        /// <summary>
        /// Whether a right click on the rows opens the window's main menu.
        /// </summary>
        public bool AddToBasePopupMenu = true;
        /// <summary>
        /// Rows the list may grow past MAX_ROWS before it is rebuilt to drop the oldest.
        /// </summary>
        public int ExcessRowsDelete = 5000;

        /// <summary>
        /// A single delayed action shared by every PopulateAsync call; each call hands it the same
        /// populate step through ActionDelayedRestart.
        /// </summary>
        private readonly MTDelayedAction DelayedActionPopulate = new MTDelayedAction(100, "RawDataWindowBase.Populate");
        #endregion

        #region Construction
        protected RawDataWindowBase() : this(null)
        {
        }

        protected RawDataWindowBase(MTLayoutBase _layout) : base(_layout)
        {
            // Read once, so Monitor.Exit runs exactly when Monitor.Enter did, even if the flag
            // changes in between.
            bool useC1Lock = MTManagedWindow.UseC1Lock;
            if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                InitializeComponent();
            }
            finally
            {
                if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
            }
            // Fixes the display time zone now; later changes arrive through
            // MTSettings_DisplayTimeZoneIDChanged.
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            DDManager = new MTDragDropManager(this)
            {
                PermittedDropTypes = new string[] { MTDragDropManager.FormatColumn },
                AllowRowDragging = false,
                AllowColDragging = true,
                UseTrashCanColumns = true
            };
            // Gives the delayed action this window's synchronization context, so Populate runs on
            // the window's thread.
            DelayedActionPopulate.GetSyncContext = GetSyncContext;
            // Both of these are static events, and OnFormClosed removes the handlers; if they
            // stayed attached, the events would keep a closed window reachable.
            ActiveBackfillManager.Current.BackfillActive += ActiveBackfillManager_BackfillActive;
            MTSettings.DisplayTimeZoneIDChanged += MTSettings_DisplayTimeZoneIDChanged;
        }

        /// <summary>
        /// Opens a data window of the type for the symbol on its own thread (see
        /// MTContentWindow.CreateInThread). gmtMonth, when given, is the time the window selects
        /// once its rows are listed.
        /// </summary>
        public static bool CreateInThread(Type type, MTSymbol symbol = null, bool newInstance = false, Form owner = null,
            MTLayoutBase layout = null, bool synced = false, bool CatchThreadExceptions = true, long? gmtMonth = null,
            bool addContentOnly = false)
        {
            // Only a positive time is stored. The key is the window type's full name plus ":" plus
            // the symbol text (empty for a null symbol), and a second call for the same key
            // overwrites the first.
            if (gmtMonth.HasValue && gmtMonth.Value > 0)
            {
                lock (_pendingSelectTimes) _pendingSelectTimes[type.FullName + ":" + symbol?.Symbol] = gmtMonth.Value;
            }
            return MTContentWindow.CreateInThread(type, symbol, newInstance, owner, layout, synced, CatchThreadExceptions, true, addContentOnly);
        }

        /// <summary>
        /// Shared by every window and thread, so every read and write happens under a lock on the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, long> _pendingSelectTimes = new Dictionary<string, long>();

        /// <summary>
        /// Builds the ribbon's Data tab with its Filter, Highlighting and View groups, plus the
        /// grid, between BeginInit/EndInit and SuspendLayout/ResumeLayout.
        /// </summary>
        private void InitializeComponent()
        {
            this.Grid = new BaseGrid();
            this.ribbonTabData = new RibbonTab();
            this.ribGroupFilter = new RibbonGroup();
            this.ribToggleFilterTrades = new RibbonToggleButton();
            this.ribToggleFilterBlocks = new RibbonToggleButton();
            this.ribFilterBlockSize = new RibbonNumericBox();
            this.ribbonGroupHighlighting = new RibbonGroup();
            this.ribCbHighlightBlocks = new RibbonCheckBox();
            this.ribHighlightBlockSize = new RibbonNumericBox();
            this.ribbonHighlightSeparator = new RibbonSeparator();
            this.ribCbHighlightLast = new RibbonCheckBox();
            this.ribToolBarHighLow = new RibbonToolBar();
            this.ribHighlightHiOptions = new RibbonMenu();
            this.ribHighlightHi_BidAskIntaday = new RibbonToggleButton();
            this.ribHighlightHi_BidAskSeparator = new RibbonSeparator();
            this.ribCbSolidBidAsk = new RibbonCheckBox();
            this.ribGroupColumns = new RibbonGroup();
            this.ribMenuColumns = new RibbonMenu();
            this.ribClear = new RibbonButton();
            ((ISupportInitialize)(this.Ribbon)).BeginInit();
            ((ISupportInitialize)(this.Grid)).BeginInit();
            this.SuspendLayout();

            this.Ribbon.Tabs.Add(this.ribbonTabData);
            this.ribbonTabData.Groups.Add(this.ribGroupFilter);
            this.ribbonTabData.Groups.Add(this.ribbonGroupHighlighting);
            this.ribbonTabData.Groups.Add(this.ribGroupColumns);
            this.ribbonTabData.Name = "ribbonTabData";
            this.ribbonTabData.Text = "Data";

            this.ribGroupFilter.Items.Add(this.ribToggleFilterTrades);
            this.ribGroupFilter.Items.Add(this.ribToggleFilterBlocks);
            this.ribGroupFilter.Items.Add(this.ribFilterBlockSize);
            this.ribGroupFilter.Name = "ribGroupFilter";
            this.ribGroupFilter.Text = "Filter";
            this.ribToggleFilterTrades.Name = "ribToggleFilterTrades";
            this.ribToggleFilterTrades.Text = "Trades";
            this.ribToggleFilterTrades.KeyTip = "T";
            this.ribToggleFilterTrades.ToolTip = "Show only trades; quote-only rows are filtered out";
            this.ribToggleFilterTrades.Click += new EventHandler(this.ribToggleFilter_Click);
            this.ribToggleFilterBlocks.Name = "ribToggleFilterBlocks";
            this.ribToggleFilterBlocks.Text = "Blocks";
            this.ribToggleFilterBlocks.KeyTip = "B";
            this.ribToggleFilterBlocks.ToolTip = "Show only trades of at least the block size";
            this.ribToggleFilterBlocks.Click += new EventHandler(this.ribToggleFilter_Click);
            this.ribFilterBlockSize.Name = "ribFilterBlockSize";
            this.ribFilterBlockSize.Label = "Min. Size";
            this.ribFilterBlockSize.Minimum = 0;
            this.ribFilterBlockSize.Maximum = 999999999;
            this.ribFilterBlockSize.Value = 1000;
            this.ribFilterBlockSize.Increment = 100;
            this.ribFilterBlockSize.ValueChanged += new EventHandler(this.ribFilterBlockSize_ValueChanged);

            this.ribbonGroupHighlighting.Items.Add(this.ribCbHighlightBlocks);
            this.ribbonGroupHighlighting.Items.Add(this.ribHighlightBlockSize);
            this.ribbonGroupHighlighting.Items.Add(this.ribbonHighlightSeparator);
            this.ribbonGroupHighlighting.Items.Add(this.ribCbHighlightLast);
            this.ribbonGroupHighlighting.Items.Add(this.ribToolBarHighLow);
            this.ribbonGroupHighlighting.Items.Add(this.ribCbSolidBidAsk);
            this.ribbonGroupHighlighting.Name = "ribbonGroupHighlighting";
            this.ribbonGroupHighlighting.Text = "Highlighting";
            this.ribCbHighlightBlocks.Name = "ribCbHighlightBlocks";
            this.ribCbHighlightBlocks.Text = "Blocks";
            this.ribCbHighlightBlocks.Click += new EventHandler(this.ribHighlight_Click);
            this.ribHighlightBlockSize.Name = "ribHighlightBlockSize";
            this.ribHighlightBlockSize.Label = "Min. Size";
            this.ribHighlightBlockSize.Minimum = 0;
            this.ribHighlightBlockSize.Maximum = 999999999;
            this.ribHighlightBlockSize.Value = 1000;
            this.ribHighlightBlockSize.Increment = 100;
            this.ribHighlightBlockSize.ValueChanged += new EventHandler(this.ribHighlight_Click);
            this.ribbonHighlightSeparator.Name = "ribbonHighlightSeparator";
            this.ribCbHighlightLast.Name = "ribCbHighlightLast";
            this.ribCbHighlightLast.Text = "Last Change";
            this.ribCbHighlightLast.Click += new EventHandler(this.ribHighlight_Click);
            this.ribToolBarHighLow.Items.Add(this.ribHighlightHiOptions);
            this.ribToolBarHighLow.Name = "ribToolBarHighLow";
            this.ribHighlightHiOptions.Items.Add(this.ribHighlightHi_BidAskSeparator);
            this.ribHighlightHiOptions.Items.Add(this.ribHighlightHi_BidAskIntaday);
            this.ribHighlightHiOptions.Name = "ribHighlightHiOptions";
            this.ribHighlightHiOptions.Text = "Highs/Lows";
            this.ribHighlightHi_BidAskSeparator.Name = "ribHighlightHi_BidAskSeparator";
            this.ribHighlightHi_BidAskSeparator.Visible = false;
            this.ribHighlightHi_BidAskIntaday.Name = "ribHighlightHi_BidAskIntaday";
            this.ribHighlightHi_BidAskIntaday.Text = "Intraday Highs and Lows";
            this.ribHighlightHi_BidAskIntaday.Visible = false;
            this.ribHighlightHi_BidAskIntaday.Click += new EventHandler(this.ribHighlight_Click);
            this.ribCbSolidBidAsk.Name = "ribCbSolidBidAsk";
            this.ribCbSolidBidAsk.Text = "Solid Bid/Ask";
            this.ribCbSolidBidAsk.Click += new EventHandler(this.ribHighlight_Click);

            this.ribGroupColumns.Items.Add(this.ribMenuColumns);
            this.ribGroupColumns.Items.Add(this.ribClear);
            this.ribGroupColumns.Name = "ribGroupColumns";
            this.ribGroupColumns.Text = "View";
            this.ribMenuColumns.Name = "ribMenuColumns";
            this.ribMenuColumns.Text = "Columns";
            this.ribMenuColumns.DropDown += new EventHandler(this.ribMenuColumns_DropDown);
            this.ribClear.Name = "ribClear";
            this.ribClear.Text = "Clear";
            this.ribClear.Visible = false;

            this.Grid.AllowEditing = false;
            this.Grid.AllowDragging = AllowDraggingEnum.None;
            this.Grid.Dock = DockStyle.Fill;
            this.Grid.DrawMode = DrawModeEnum.OwnerDraw;
            this.Grid.Name = "Grid";
            this.Grid.Rows.Count = 1;
            this.Grid.Rows.Fixed = 1;
            this.Grid.Cols.Fixed = 0;
            this.Grid.SelectionMode = SelectionModeEnum.RowRange;
            this.Grid.OwnerDrawCell += new OwnerDrawCellEventHandler(this.Grid_OwnerDrawCell);
            this.Grid.BeforeMouseDown += new BeforeMouseDownEventHandler(this.Grid_BeforeMouseDown);
            this.Grid.MouseMove += new MouseEventHandler(this.Grid_MouseMove);
            this.Grid.MouseUp += new MouseEventHandler(this.Grid_MouseUp);
            this.Grid.DragEnter += new DragEventHandler(this.Grid_DragEnter);
            this.Grid.DragOver += new DragEventHandler(this.Grid_DragOver);
            this.Grid.DragDrop += new DragEventHandler(this.Grid_DragDrop);
            this.Grid.GiveFeedback += new GiveFeedbackEventHandler(this.Grid_GiveFeedback);
            this.Grid.KeyDown += new KeyEventHandler(this.Grid_KeyDown);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(420, 520);
            this.Controls.Add(this.Grid);
            this.Name = "RawDataWindowBase";
            ((ISupportInitialize)(this.Grid)).EndInit();
            ((ISupportInitialize)(this.Ribbon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Settings
        public ColumnView CurrentView
        {
            get { return _currentView; }
            // Assigning null installs an empty view instead.
            set { _currentView = value ?? new ColumnView(); }
        }

        public string ColorSchemeID
        {
            get { return Grid.ColorSchemeID; }
            // Goes through SetColorScheme so the highlight styles follow the new scheme.
            set { SetColorScheme(value); }
        }

        /// <summary>
        /// Assigning this alone does not relist the rows; the ribbon handlers call PopulateAsync
        /// themselves.
        /// </summary>
        public DataFilterType FilterType { get; set; } = DataFilterType.None;

        public double FilterBlockSize { get; set; } = 1000d;

        public DataHighlightType HighlightType { get; set; } = DataHighlightType.None;

        /// <summary>
        /// Highlight changes are only redrawn, not relisted.
        /// </summary>
        public double HighlightBlockSize { get; set; } = 1000d;

        public bool HighlightLastChange { get; set; }

        /// <summary>
        /// The backfill kind whose runs for this symbol the window notes in its status.
        /// </summary>
        public StreamerSymbolSubType ActiveBackfillSubType { get; set; } = StreamerSymbolSubType.Any;

        public bool IsCryptoCurrency { get; protected set; }

        /// <summary>
        /// Whether the rows are intraday data (ticks) rather than historical (daily bars).
        /// </summary>
        public virtual bool Intraday { get { return !Historical; } }

        /// <summary>
        /// True only when the catalog is of HistData type; with no catalog this is false and
        /// Intraday is true.
        /// </summary>
        public virtual bool Historical { get { return allColumns?.ListType == MTColumnListType.HistData; } }
        #endregion

        #region What a data window provides
        /// <summary>
        /// Called on the window's thread from PopulateAsync's delayed action, after needPopulate
        /// has been cleared.
        /// </summary>
        protected abstract void Populate();
        /// <summary>
        /// Called only for data rows while DataSourceExists; exceptions are caught and logged by
        /// Grid_OwnerDrawCell.
        /// </summary>
        protected abstract bool OwnerDrawCell(object sender, OwnerDrawCellEventArgs e);
        // Time/find members: windows without time-ordered rows (IQXPTicksWin) keep these defaults, so the
        // find/go-to commands find nothing there.
        protected virtual long GetTimeFromRow(int rowIndex) { return 0; }
        /// <summary>
        /// Must return a grid row, or a negative number when there is no match; SelectPendingTime
        /// checks the range.
        /// </summary>
        protected virtual int GetRowFromTime(long timeTicks) { return -1; }
        protected abstract bool DataSourceExists { get; }
        /// <summary>
        /// The grid holds Rows.Fixed plus this many rows.
        /// </summary>
        protected abstract int FilteredCount { get; }
        protected abstract int UnfilteredCount { get; }
        protected virtual int FilteredFindDateTime(long findTime, long leanDirection = 0) { return -1; }
        protected virtual int FilteredFindHighest() { return -1; }
        protected virtual int FilteredFindLowest() { return -1; }
        protected virtual int FilteredFindBadSequence() { return -1; }
        /// <summary>
        /// Returns how many rows were added at the top. A negative value makes
        /// SymbolData_DataChanged relist everything.
        /// </summary>
        protected abstract int FilterUpdate(SymbolDataChangeType ChangeTypeBeingProcessed);
        protected abstract int GetFilterRow(int gridRow);
        /// <summary>
        /// Converts a filter index to a grid row. Callers range-check the result before selecting
        /// it.
        /// </summary>
        protected abstract int GetGridRow(int filterRow);

        /// <summary>
        /// Runs under Grid.CellUpdateLock just before each FilterUpdate.
        /// </summary>
        protected virtual void DataSourceClearCache()
        {
        }

        /// <summary>
        /// Bound to the Delete key.
        /// </summary>
        protected virtual void Delete()
        {
        }

        /// <summary>
        /// Ctrl+C calls this with a tab separator, only the selected rows and no headers.
        /// </summary>
        protected virtual string CopyText(string separator, bool onlySelected, bool includeHeaders)
        {
            return Grid.CopyText(separator, onlySelected, includeHeaders);
        }
        #endregion

        #region Layout
        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutRawData();
        }

        /// <summary>
        /// When the base layout is not raw, the wrapper also replaces _layoutParams so later calls
        /// get the same object. SaveView runs first so the stored view matches the grid's current
        /// column order and widths.
        /// </summary>
        protected override MTLayoutBase GetParams()
        {
            MTLayoutBase layout = base.GetParams();
            MTLayoutRawData raw = layout as MTLayoutRawData;
            if (raw == null)
            {
                raw = new MTLayoutRawData(layout);
                _layoutParams = raw;
            }
            SaveView();
            raw.CurrentView = CurrentView;
            raw.ColorSchemeID = Grid.ColorSchemeID;
            raw.FontSizeIncrease = Grid.FontSizeOffset;
            raw.FilterType = FilterType;
            raw.FilterBlockSize = FilterBlockSize;
            raw.HighlightType = HighlightType;
            raw.HighlightBlockSize = HighlightBlockSize;
            raw.HighlightLastChange = HighlightLastChange;
            raw.HighlightSolidBidAsk = Grid.HighlightSolidBidAsk;
            return raw;
        }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            // A layout that is not raw leaves every window setting as it was.
            MTLayoutBase layout = base.SetParams(value, InUIThread);
            MTLayoutRawData raw = layout as MTLayoutRawData;
            if (raw != null)
            {
                if (raw.CurrentView != null) CurrentView = raw.CurrentView;
                SetColorScheme(raw.ColorSchemeID);
                Grid.FontSizeChange(raw.FontSizeIncrease);
                FilterType = raw.FilterType;
                FilterBlockSize = raw.FilterBlockSize;
                HighlightType = raw.HighlightType;
                HighlightBlockSize = raw.HighlightBlockSize;
                HighlightLastChange = raw.HighlightLastChange;
                Grid.HighlightSolidBidAsk = raw.HighlightSolidBidAsk;
            }
            // Fills an empty view only once the catalog exists; otherwise PopulateColumns does it
            // later.
            if (CurrentView.Columns.Count == 0 && allColumns != null) allColumns.SetDefaultView(CurrentView);
            // Runs with _inRibbonUpdate set, so the restored values do not trigger a relist
            // through the ribbon handlers.
            UpdateRibbonFromSettings();
            return layout;
        }

        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            // A window restored without a scheme gets the grid's default scheme, which also sets
            // the highlight styles.
            if (Grid.CurrentColorScheme == null) SetColorScheme(Grid.DEFAULTColorSchemeID);
            // Columns are built before the rows are listed, because the drawing reads each
            // column's QuoteColumnManager.
            PopulateColumns();
            // A window opened outside a layout load is told so from its constructor, before it has a handle
            // to post to: the rows are listed once it loads, on its own thread.
            if (IsHandleCreated) PopulateAsync();
            else Load += (s, e) => PopulateAsync();
        }
        #endregion

        #region Columns
        /// <summary>
        /// Builds the grid's columns from the view: every catalog column, the view's at its
        /// width and visibility, the others hidden.
        /// </summary>
        protected virtual void PopulateColumns()
        {
            // With no catalog, the grid is left as it is.
            if (allColumns == null) return;
            // The same lock SymbolData_DataChanged holds, so rows are not resized while columns
            // are being rebuilt.
            lock (Grid.CellUpdateLock)
            {
                if (CurrentView.Columns.Count == 0) allColumns.SetDefaultView(CurrentView);
                CurrentView.Validate(allColumns, allColumns.ListType, false);
                allColumns.Reset();
                // View columns come first in their saved order, followed by every other catalog
                // column. For example, a view of [Time, Price] with a catalog of [Time, Price,
                // Size, Exch] gives Time, Price, Size, Exch.
                var order = CurrentView.Columns.Select(X => X.ID).ToList();
                order.AddRange(allColumns.GetColIDList(X => !order.Contains(X)));
                Grid.Cols.Count = order.Count;
                Grid.Cols.Fixed = 0;
                Grid.Rows.Fixed = 1;
                for (int i = 0; i < order.Count; i++)
                {
                    MTColumn mtCol = allColumns[order[i]];
                    Column col = Grid.Cols[i];
                    mtCol.InstanceExists = true;
                    col.Name = mtCol.ColumnID;
                    col.Caption = mtCol.ShortName;
                    // The manager marks a data column: SaveView skips columns without one, and
                    // UpdateDisplayFormats reads its format.
                    col.UserData = new QuoteColumnManager(col, mtCol);
                    col.AllowEditing = false;
                    col.AllowSorting = false;
                    ColParams cp = CurrentView.GetColumn(mtCol.ColumnID);
                    // A catalog column that is not in the view gets width 60 and stays hidden.
                    col.Width = cp?.Width ?? 60;
                    col.Visible = cp?.Visible ?? false;
                    // The caption also goes into the fixed header row's cell.
                    Grid[0, i] = mtCol.ShortName;
                }
                UpdateDisplayFormats();
            }
        }

        protected virtual void UpdateDisplayFormats()
        {
            foreach (Column col in Grid.Cols)
            {
                if (col.UserData is QuoteColumnManager qcm) col.Format = qcm.MTCol.DisplayFormat;
            }
        }

        /// <summary>
        /// Keeps the grid's columns (order, width, visibility) as the view.
        /// </summary>
        public virtual void SaveView()
        {
            // Before the columns exist, the saved view is kept instead of being emptied.
            if (Grid.Cols == null || Grid.Cols.Count == 0) return;
            CurrentView.Columns.Clear();
            for (int i = Grid.Cols.Fixed; i < Grid.Cols.Count; i++)
            {
                if (Grid.Cols[i].UserData == null) continue;
                // Hidden columns are kept as well, so their position and width survive.
                CurrentView.Columns.Add(new ColParams(Grid.Cols[i].Name, Grid.Cols[i].Width, Grid.Cols[i].Visible));
            }
        }

        /// <summary>
        /// Only visible columns are sized. A column whose catalog entry forbids auto-resizing keeps
        /// its width; one with no catalog entry is resized.
        /// </summary>
        protected virtual void ResizeAllColumns()
        {
            for (int c = Grid.Cols.Fixed; c < Grid.Cols.Count; c++)
            {
                Column col = Grid.Cols[c];
                if (!col.Visible) continue;
                MTColumn mtCol = allColumns?[col.Name];
                if (mtCol != null && !mtCol.AllowAutoResizing) continue;
                int minWidth = (col.UserData as QuoteColumnManager)?.GetMinWidth() ?? 0;
                Grid.AutoSizeCol(c, 1);
                // The autosized width is raised to the manager's minimum width when it comes out
                // narrower.
                col.Width = Math.Max(col.Width, minWidth);
            }
        }

        /// <summary>
        /// One toggle per catalog column; a click shows or hides it.
        /// </summary>
        protected virtual void ribMenuColumns_DropDown(object sender, EventArgs e)
        {
            // Rebuilt on each drop-down so the pressed states match the current visibility.
            ribMenuColumns.Items.Clear();
            if (allColumns == null) return;
            foreach (MTColumn mtCol in allColumns)
            {
                var btn = new RibbonToggleButton() { Text = mtCol.FullName, Tag = mtCol, CanDepress = true };
                btn.Pressed = Grid.Cols.Contains(mtCol.ColumnID) && Grid.Cols[mtCol.ColumnID].Visible;
                btn.Click += (s, a) =>
                {
                    // Clicking a catalog column that is not in the grid does nothing. Otherwise
                    // the view is saved and the columns are resized and redrawn.
                    if (!Grid.Cols.Contains(mtCol.ColumnID)) return;
                    Grid.Cols[mtCol.ColumnID].Visible = btn.Pressed;
                    SaveView();
                    ResizeAllColumns();
                    Grid.Invalidate();
                };
                ribMenuColumns.Items.Add(btn);
            }
        }
        #endregion

        #region Colors and cell formats
        public virtual void SetColorScheme(string colorSchemeID)
        {
            Grid.SetColorScheme(colorSchemeID);
            // Each highlight style prefers the scheme's fill or highlight style and falls back to
            // the plain value style.
            HLStyleHiPos = Grid.StylePositiveFill ?? Grid.stylePositiveValue;
            HLStyleHiNeg = Grid.StyleNegativeFill ?? Grid.styleNegativeValue;
            HLStyleBlockPos = Grid.StylePositiveHighlightValueBold ?? Grid.stylePositiveValueBold;
            HLStyleBlockNeg = Grid.StyleNegativeHighlightValueBold ?? Grid.styleNegativeValueBold;
            HLStyleBlockNeutral = Grid.StyleHighlightFullRow ?? Grid.StyleAlternate;
            Grid.Invalidate();
        }

        /// <summary>
        /// Colors a cell by direction (up, down, unchanged); a change of the value (delta not 0)
        /// gets the stronger highlight style.
        /// </summary>
        protected void FormatCell(double direction, OwnerDrawCellEventArgs e, double delta)
        {
            // A direction of 0 leaves e.Style untouched. For example, direction 1 with delta 0
            // gives stylePositiveValue, while delta 0.5 gives StylePositiveHighlightValue when the
            // scheme has one.
            if (direction > 0)
                e.Style = (delta != 0 ? Grid.StylePositiveHighlightValue : null) ?? Grid.stylePositiveValue;
            else if (direction < 0)
                e.Style = (delta != 0 ? Grid.StyleNegativeHighlightValue : null) ?? Grid.styleNegativeValue;
        }

        private void Grid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            // Header rows, or any row without a data source, are left to the grid's own drawing.
            if (e.Row < Grid.Rows.Fixed || !DataSourceExists) return;
            try
            {
                OwnerDrawCell(sender, e);
            }
            catch (Exception ex)
            {
                // Errors raised while the window is closing are dropped; any other error is logged
                // with its row and column, and drawing goes on.
                if (IsClosed || IsDisposed) return;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"{GetType().Name}.OwnerDrawCell Row={e.Row} Col={e.Col}");
            }
        }
        #endregion

        #region Ribbon
        /// <summary>
        /// True while UpdateRibbonFromSettings sets the controls, so the handlers their events
        /// trigger return at once.
        /// </summary>
        private bool _inRibbonUpdate;

        private void UpdateRibbonFromSettings()
        {
            _inRibbonUpdate = true;
            try
            {
                ribToggleFilterTrades.Pressed = FilterType == DataFilterType.TradesOnly;
                ribToggleFilterBlocks.Pressed = FilterType == DataFilterType.BlockTrades;
                ribFilterBlockSize.Value = (decimal)FilterBlockSize;
                ribCbHighlightBlocks.Checked = (HighlightType & DataHighlightType.Block) != 0;
                ribHighlightBlockSize.Value = (decimal)HighlightBlockSize;
                ribCbHighlightLast.Checked = HighlightLastChange;
                ribHighlightHi_BidAskIntaday.Pressed = (HighlightType & DataHighlightType.Hi_IntradayHighLow) != 0;
                ribCbSolidBidAsk.Checked = Grid.HighlightSolidBidAsk;
            }
            finally
            {
                _inRibbonUpdate = false;
            }
        }

        /// <summary>
        /// The two filter toggles exclude each other. Pressing Blocks while Trades is down sets
        /// BlockTrades, and the ribbon update then releases Trades; releasing the pressed toggle
        /// returns to None. Either way the rows are relisted.
        /// </summary>
        private void ribToggleFilter_Click(object sender, EventArgs e)
        {
            if (_inRibbonUpdate) return;
            if (sender == ribToggleFilterTrades)
                FilterType = ribToggleFilterTrades.Pressed ? DataFilterType.TradesOnly : DataFilterType.None;
            else
                FilterType = ribToggleFilterBlocks.Pressed ? DataFilterType.BlockTrades : DataFilterType.None;
            UpdateRibbonFromSettings();
            PopulateAsync();
        }

        private void ribFilterBlockSize_ValueChanged(object sender, EventArgs e)
        {
            if (_inRibbonUpdate) return;
            FilterBlockSize = (double)ribFilterBlockSize.Value;
            // A new size is stored every time, but only relists while the block filter is active.
            if (FilterType == DataFilterType.BlockTrades) PopulateAsync();
        }

        /// <summary>
        /// Serves every highlight control. It rebuilds only the two ribbon-owned flag bits, reads
        /// all the other values, and redraws without relisting.
        /// </summary>
        private void ribHighlight_Click(object sender, EventArgs e)
        {
            if (_inRibbonUpdate) return;
            DataHighlightType type = HighlightType & ~(DataHighlightType.Block | DataHighlightType.Hi_IntradayHighLow);
            if (ribCbHighlightBlocks.Checked) type |= DataHighlightType.Block;
            if (ribHighlightHi_BidAskIntaday.Pressed) type |= DataHighlightType.Hi_IntradayHighLow;
            HighlightType = type;
            HighlightBlockSize = (double)ribHighlightBlockSize.Value;
            HighlightLastChange = ribCbHighlightLast.Checked;
            Grid.HighlightSolidBidAsk = ribCbSolidBidAsk.Checked;
            Grid.Invalidate();
        }
        #endregion

        #region Populating and updates
        /// <summary>
        /// Lists the rows again on the UI thread, once for a burst of requests.
        /// </summary>
        protected void PopulateAsync()
        {
            if (IsClosed || IsDisposed) return;
            // Set before scheduling, so the action sees at least one pending request.
            Interlocked.Exchange(ref _populatePending, 1);
            DelayedActionPopulate.ActionDelayedRestart(() =>
            {
                if (IsClosed || IsDisposed) return;
                // Another run already took the request, so this one skips.
                if (Interlocked.Exchange(ref _populatePending, 0) == 0) return;
                needPopulate = false;
                Populate();
                // Selects the time left by CreateInThread, now that the rows exist.
                SelectPendingTime();
            }, false);
        }

        private void SelectPendingTime()
        {
            long selectTime;
            string key = GetType().FullName + ":" + StrSymbol;
            lock (_pendingSelectTimes)
            {
                if (!_pendingSelectTimes.TryGetValue(key, out selectTime)) return;
                // Removed even if no row matches, so the time is used at most once.
                _pendingSelectTimes.Remove(key);
            }
            int row = GetRowFromTime(selectTime);
            // No match, or a row outside the grid, leaves the selection alone.
            if (row >= Grid.Rows.Fixed && row < Grid.Rows.Count)
            {
                Grid.Row = row;
                Grid.ShowCell(row, 0);
            }
        }

        /// <summary>
        /// New data of the symbol: added rows go on top (the rows are newest first), anything else
        /// lists the rows again.
        /// </summary>
        protected virtual void SymbolData_DataChanged(IMTData dataSource, EventArgs e)
        {
            // Checked here and again inside the post, because the window can close before the
            // posted action runs.
            if (IsClosed || IsDisposed || !DataSourceExists) return;
            // Any other kind of event args counts as Unknown.
            SymbolDataChangeType changeType = (e as SymbolDataEventArgs)?.ChangeType ?? SymbolDataChangeType.Unknown;
            UIPost(a =>
            {
                if (IsClosed || IsDisposed || !DataSourceExists) return;
                lock (Grid.CellUpdateLock)
                {
                    DataSourceClearCache();
                    int added = FilterUpdate(changeType);
                    // A full relist replaces the incremental update when FilterUpdate returns a
                    // negative count, when rows were deleted, or when the count passes MAX_ROWS +
                    // ExcessRowsDelete (255000 with the default of 5000).
                    if (added < 0 || changeType == SymbolDataChangeType.Deleted || FilteredCount > MAX_ROWS + ExcessRowsDelete)
                    {
                        needPopulate = true;
                        PopulateAsync();
                        return;
                    }
                    int count = FilteredCount;
                    if (count != lastDataChangedFilterCount)
                    {
                        int topRow = Grid.TopRow;
                        Grid.Rows.Count = Grid.Rows.Fixed + count;
                        lastDataChangedFilterCount = count;
                        UpdateScrollBar(false);
                        // A user scrolled down stays on the same rows: for example, TopRow 40 with
                        // 3 rows added on top becomes 43. At the top, the view stays put so the
                        // new rows show.
                        if (topRow > Grid.Rows.Fixed) Grid.TopRow = topRow + Math.Max(0, added);
                    }
                    Grid.Invalidate();
                }
            });
        }

        /// <summary>
        /// A new symbol (the link group's, or one set on the window) lists that symbol's rows.
        /// </summary>
        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);
            // Before the window has loaded, OnLayoutLoaded lists the rows instead.
            if (IsLoaded) PopulateAsync();
        }

        protected virtual void SymbolData_TimeFrameIDChanged(object sender, EventArgs e)
        {
            PopulateAsync();
        }

        private void MTSettings_DisplayTimeZoneIDChanged(object sender, PropertyChangedEventArgs e)
        {
            // This may arrive on another thread, so the grid is only touched inside UIPost.
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
            TimeConvertIndex = null;
            UIPost(a => { if (!IsClosed && !IsDisposed) Grid.Invalidate(); });
        }

        /// <summary>
        /// Back to the newest row.
        /// </summary>
        protected void ResetVScroll()
        {
            // With no data rows, the scroll position is left alone.
            if (Grid.Rows.Count > Grid.Rows.Fixed) Grid.TopRow = Grid.Rows.Fixed;
        }

        /// <summary>
        /// Keeps the selection on the rows (after a delete, the row next to the deleted ones).
        /// </summary>
        protected void UpdateScrollBar(bool updateMax = false)
        {
            int last = Grid.Rows.Count - 1;
            // With updateMax, a selection past the last row moves onto it.
            if (updateMax && Grid.Row > last) Grid.Row = last;
            if (HighlightAfterDeleteIndex >= 0)
            {
                // The index is first clamped to FilteredCount, and the resulting row is
                // range-checked. For example, index 120 with 100 rows looks up GetGridRow(100) and
                // only selects it if it is a grid row.
                int row = GetGridRow(Math.Min(HighlightAfterDeleteIndex, FilteredCount));
                HighlightAfterDeleteIndex = -1;
                if (row >= Grid.Rows.Fixed && row <= last) Grid.Row = row;
            }
        }

        /// <summary>
        /// Shows rows that were hidden (every listed row is drawn from the data).
        /// </summary>
        protected void RestoreHiddenRows()
        {
            for (int r = Grid.Rows.Fixed; r < Grid.Rows.Count; r++)
                if (!Grid.Rows[r].Visible) Grid.Rows[r].Visible = true;
        }
        #endregion

        #region Mouse, keys and drag
        private void Grid_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            // The drag manager sees every mouse down first.
            DDManager?.OnGridBeforeMouseDown(sender, e);
            // A right click on a data row replaces the grid's own handling with the main menu; a
            // right click on the header passes through.
            if (e.Button == MouseButtons.Right && AddToBasePopupMenu && MainPopupMenu != null)
            {
                HitTestInfo hit = Grid.HitTest(e.X, e.Y);
                if (hit.Row >= Grid.Rows.Fixed)
                {
                    e.Cancel = true;
                    MainPopupMenu.Show(Grid, new Point(e.X, e.Y));
                }
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Row drags only start when a row-data provider is set.
            if (DDManager != null && DDGetRowData != null) DDManager.OnGridMouseMove(sender, e, DDGetRowData);
        }

        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            DDManager?.OnMouseUp(sender, e);
        }

        private void Grid_DragEnter(object sender, DragEventArgs e) { DDManager?.OnGridDragEnter(sender, e); }
        private void Grid_DragOver(object sender, DragEventArgs e) { DDManager?.OnDragOver(sender, e); }
        private void Grid_GiveFeedback(object sender, GiveFeedbackEventArgs e) { DDManager?.OnGiveFeedback(sender, e); }

        private void Grid_DragDrop(object sender, DragEventArgs e)
        {
            DDManager?.OnGridDragDrop(sender, e, (grid, args, type, target) =>
            {
                // Only column drops are accepted; the dropped data may be the column's manager or
                // the column itself.
                if (type != MTDragDropManager.FormatColumn) return false;
                Column col = (args.Data.GetData(type) as QuoteColumnManager)?.ParentColumn ?? args.Data.GetData(type) as Column;
                if (col == null) return false;
                // Dropping on the trash can only hides the column, so it can be shown again from
                // the Columns menu.
                if (DDManager.TrashCanDropped) col.Visible = false;
                else
                {
                    // A target past the end is clamped to the last column. Moving a column to the
                    // right takes one off the target because its own removal shifts the others: a
                    // column at 2 dropped at 5 lands at 4.
                    if (target > Grid.Cols.Count - 1) target = Grid.Cols.Count - 1;
                    else if (col.Index < target) target--;
                    col.Move(target);
                }
                // The new order or visibility goes into the view.
                SaveView();
                Grid.Invalidate();
                return true;
            });
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Delete:
                    Delete();
                    e.Handled = true;
                    break;
                case Keys.Control | Keys.C:
                    // An empty copy leaves the clipboard as it was.
                    string text = CopyText("\t", true, false);
                    if (!string.IsNullOrEmpty(text)) Clipboard.SetText(text);
                    e.Handled = true;
                    break;
                case Keys.Control | Keys.A:
                    Grid.SelectAll();
                    e.Handled = true;
                    break;
                default:
                    // Any other key counts as handled only if ProcessShortcuts takes it.
                    e.Handled = ProcessShortcuts(e.KeyData);
                    break;
            }
        }

        /// <summary>
        /// Home/End go to the newest/oldest row; Ctrl+H/Ctrl+L to the highest/lowest, Ctrl+B to
        /// the first out-of-order row.
        /// </summary>
        protected virtual bool ProcessShortcuts(Keys keyData)
        {
            int filterRow = -1;
            switch (keyData)
            {
                // Scrolls to the top and selects the first data row, when there is one.
                case Keys.Control | Keys.Home:
                    ResetVScroll();
                    if (Grid.Rows.Count > Grid.Rows.Fixed) Grid.Row = Grid.Rows.Fixed;
                    return true;
                case Keys.Control | Keys.End:
                    if (Grid.Rows.Count > Grid.Rows.Fixed) Grid.Row = Grid.Rows.Count - 1;
                    return true;
                case Keys.Control | Keys.H:
                    filterRow = FilteredFindHighest();
                    break;
                case Keys.Control | Keys.L:
                    filterRow = FilteredFindLowest();
                    break;
                case Keys.Control | Keys.B:
                    filterRow = FilteredFindBadSequence();
                    break;
                default:
                    return false;
            }
            // A search that finds nothing returns -1; the key still counts as handled.
            if (filterRow >= 0)
            {
                // The finders return filter rows, which are turned into grid rows before
                // selecting.
                int row = GetGridRow(filterRow);
                if (row >= Grid.Rows.Fixed && row < Grid.Rows.Count) Grid.Row = row;
            }
            return true;
        }
        #endregion

        #region Backfill notice
        private void ActiveBackfillManager_BackfillActive(object sender, BackfillActiveEventArgs e)
        {
            // Only runs for this window's symbol, and only after it has loaded; with
            // ActiveBackfillSubType other than Any, runs of other kinds are ignored.
            if (!IsLoaded || e.Alias != StrSymbol) return;
            if (ActiveBackfillSubType != StreamerSymbolSubType.Any && e.SubType != ActiveBackfillSubType) return;
            lock (BackfillingSymbols)
            {
                if (e.Started)
                {
                    // A second start does not add the symbol twice.
                    if (!BackfillingSymbols.Contains(e.Alias)) BackfillingSymbols.Add(e.Alias);
                }
                else
                    BackfillingSymbols.Remove(e.Alias);
            }
            UpdateNotifyBackfill();
            // When a run ends, the rows are relisted to show the backfilled data.
            if (!e.Started) PopulateAsync();
        }
        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Detaches every handler the constructor and the symbol setup attached, so the static
            // sources no longer reach this window.
            ActiveBackfillManager.Current.BackfillActive -= ActiveBackfillManager_BackfillActive;
            MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
            if (symData != null)
            {
                symData.TimeframeIDChanged -= SymbolData_TimeFrameIDChanged;
                MTSettings.CurrentApp.SDATA.Unsubscribe(symData.Symbol, SymbolData_DataChanged);
            }
            DDManager?.Dispose();
            base.OnFormClosed(e);
        }
    }
}
