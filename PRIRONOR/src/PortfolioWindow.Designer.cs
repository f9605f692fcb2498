using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.MTLookup;
using PRIRONOR.Properties;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The portfolio window's controls (ribbon, index panel, account notice, quote grid), its
    /// state fields, the constructor that sets the quote grid up as a portfolio grid, and the
    /// helpers the other parts call.
    /// </summary>
    public partial class PortfolioWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        #region Constants
        private const string LABEL_InlinePeriod = "Chart Period";

        /// <summary>
        /// How far left of the pointer the inactivity prompt opens.
        /// </summary>
        private const int INACTIVITY_PROMPT_SEC = 30;
        #endregion

        #region Controls
        private RibbonTab ribbonTabMain;
        private RibbonTab ribbonTabIndex;
        private RibbonTab ribbonTabScanner;

        private RibbonGroup ribGroupPortfolio;
        protected RibbonComboBox ribCmbPortfolios;
        private RibbonToggleButton ribToggleStart;
        private RibbonComboBox ribCmbSource;
        private RibbonSeparator ribStartSeparator;
        private RibbonNumericBox ribRefreshRate;
        private RibbonSeparator ribFreqSeparator;
        private RibbonButton ribBtManualRefresh;

        private RibbonGroup ribGroupSymbols;
        private RibbonToolBar ribbonToolBar1;
        protected RibbonButton ribBtAddSymbols;
        protected RibbonButton ribBtDeleteSymbols;
        protected RibbonButton ribBtAddOption;
        protected MTSymbolRibbonTextBox ribTxtPortSymbols;

        private RibbonGroup ribGroupData;
        private RibbonSplitButton ribBtBackfillAll;
        private RibbonSplitButton ribBtHistBackfillAll;
        private RibbonSplitButton ribBtClearAll;

        private RibbonGroup ribGroupDisplaySettings;
        private RibbonButton ribBtFontGrow;
        private RibbonButton ribBtFontShrink;
        private RibbonMenu ribColors;
        private RibbonMenu ribDisplayType;
        private RibbonMenu ribChartPeriod;
        private RibbonButton ribColumnChooser;
        private RibbonSplitButton ribColLayoutLoad;
        private RibbonSplitButton ribColLayoutSave;
        private RibbonCheckBox ribCbTileDynamicColors;
        private RibbonCheckBox ribTrendShowUnchanged;
        private RibbonCheckBox ribCbShowStatusBar;
        private RibbonCheckBox ribCbShowTotalRow;
        private RibbonCheckBox ribCbShowIndexPanel;
        private RibbonTextBox ribTxtStyles;
        private RibbonButton ribTESTResetValues;

        private RibbonGroup ribGroupFlip;
        private RibbonToggleButton ribFlip;
        private RibbonSplitButton ribFlipColor;
        private RibbonNumericBox ribFlipSeconds;

        private RibbonGroup ribGroupIndexSource;
        private RibbonComboBox ribCmbIndSource;
        private RibbonSeparator ribIndFreqSeparator;
        private RibbonNumericBox ribIndRefreshRate;
        private RibbonButton ribBtIndManualRefresh;

        private RibbonGroup ribGroupIndSymbols;
        private RibbonButton ribBtSelectIndices;

        private RibbonGroup ribGroupIndDisplaySettings;
        private RibbonButton ribBtIndexFontGrow;
        private RibbonButton ribBtIndexFontShrink;
        private RibbonMenu ribIndColors;
        private RibbonMenu ribIndDisplayType;
        private RibbonMenu ribIndChartPeriod;
        private RibbonCheckBox ribCbIndTileDynamicColors;

        private RibbonGroup ribGroupScan;
        private RibbonButton ribBTScanStart;
        private RibbonButton ribBTScanStop;
        private RibbonButton ribBTNewScan;
        private RibbonButton ribBTEditScan;
        private RibbonGroup ribGroupScanDisplay;
        private RibbonToggleGroup ribScanTypeGroup;
        private RibbonGroup ribGroupScanChartSettings;
        private RibbonToggleGroup ribScanDataGroup;

        private Panel panelIndex;
        protected MTStatusBar StatusBar;
        private Panel panelAccountRestrictions;
        private Label labelAccountRestrictions;
        #endregion

        #region Fields
        private MTIndexPanelUC _indexPanelUC;
        private MTIndexPanelLayout _indexPanelLayout;
        private BaseQuoteGridUC _activeGrid;

        public bool ShowStatusBar { get; set; } = true;
        public float IndexFontSizeIncrease { get; set; }

        private MTLinkSymbolObject FlipLinkObject;
        private System.Timers.Timer FlipTimer;
        private Image FlipImage;
        private List<PortItem> FlipSymbols = new List<PortItem>();
        private int FlipIndex;
        private string LastFlipSymbol;
        private DateTime FlipStart;
        public int FlipSeconds { get; set; } = 15;
        public MTLinkColor FlipColor { get; set; } = MTLinkColor.None;

        private bool IgnoreCMBSiteChange;
        private string StreamSymbolsLastValue;
        private string lastCaption;
        private string subTotalText = "Sub-Total";
        private bool hideEmptyGroups;
        private readonly Dictionary<string, int> _nodeCounts = new Dictionary<string, int>();

        private bool InitSettingsFirstUse;
        private int InitSelTopIndex = -1;
        private int InitSelBottomIndex = -1;
        private string InitSelTopItemID;
        private string InitSelBottomItemID;
        private Point InitScrollPosition;

        private System.Threading.Timer InactivityTimer;
        private int inactivityTimerMsgCount;
        private DateTime inactivityTimerLastMsg = DateTime.MinValue;
        private bool lastInactivityCheckInLayoutLoad;

        private readonly object LEDLock = new object();
        private PictureBox LEDPicStatus;
        private RibPanelHost LEDHost;
        private bool pauseLED = false;
        private StatusLED StreamerLED;
        private LEDStreamerUpdater LEDUpdater;
        private readonly MTDelayedAction delayedActionLED = new MTDelayedAction(100, "PortfolioWindow.LED");
        private string LastStreamerID;

        private RibbonAppMenuHandler AppMenuHandler;
        private MTThemedContextMenu _timeframeMenu;

        private Image imageStartLarge;
        private Image imageStartSmall;
        private Image imagePauseLarge;
        private Image imagePauseSmall;
        #endregion

        #region Constructors
        public PortfolioWindow() : this(null)
        {
        }

        public PortfolioWindow(MTLayoutBase _layout) : base(_layout)
        {
            bool useC1Lock = MTManagedWindow.UseC1Lock;
            ScanChartFreq = new MTLayoutScan().ScanChartFreq; // a scan's default frequency until a layout gives one (the designer's Intraday press reads it)
            if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                InitializeComponent();
            }
            finally
            {
                if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
            }

            imageStartLarge = Resources.StartLarge;
            imageStartSmall = Resources.StartSmall;
            imagePauseLarge = Resources.PauseLarge;
            imagePauseSmall = Resources.PauseSmall;
            hideEmptyGroups = MTSettings.GRID_HideEmptyGroups;

            QuoteGrid.MTParent = this;
            QuoteGrid.UsePortfolios = true;
            QuoteGrid.UseGroups = true;
            QuoteGrid.UseTotalCals = true;
            QuoteGrid.ShowTotalRow = true;
            QuoteGrid.ShowNodeCounts = true;
            QuoteGrid.GroupSorting = true;
            QuoteGrid.AllColumns = new MTColumns(MTColumnListType.Quotes);
            QuoteGrid.PopulateColumns = PopulateColumns;
            QuoteGrid.PopulateRows = PopulateRows;
            QuoteGrid.SetDefaultView = QuoteGrid.AllColumns.SetDefaultView;
            QuoteGrid.ResizeColumn = QuoteGrid.baseResizeColumn;
            QuoteGrid.CustProcessCmdKey += CustProcessCmdKey;
            QuoteGrid.RowClicked += QuoteGrid_RowClicked;
            QuoteGrid.ItemActivate += QuoteGrid_ItemActivate;
            QuoteGrid.StreamerIDChanged += QuoteGrid_StreamerIDChanged;
            QuoteGrid.QuotesActiveChanged += QuoteGrid_QuotesActiveChanged;
            QuoteGrid.PortfoliosChanged += QuoteGrid_PortfoliosChanged;
            QuoteGrid.OverLimitChanged += QuoteGrid_OverLimitChanged;
            QuoteGrid.AutoRefreshTimeFrameIDChanged += QuoteGrid_AutoRefreshTimeFrameIDChanged;
            QuoteGrid.UpdateRowProcessed += QuoteGrid_UpdateRowProcessed;
            QuoteGrid.InlineChartPeriodChanged += QuoteGrid_InlineChartPeriodChanged;
            _activeGrid = QuoteGrid;

            StreamerLED = new StatusLED()
            {
                CanvasSize = 16,
                ImageSize = 13
            };
            LEDUpdater = new LEDStreamerUpdater()
            {
                NumLevels = StreamerLED.NumLevels
            };
            StatusBar.LeftPaneItems.Add(new RibbonLabel("L1: "));
            LEDPicStatus = new PictureBox();
            LEDPicStatus.Size = new Size(16, 16);
            LEDPicStatus.Location = new Point(0, 0);
            LEDHost = new RibPanelHost();
            LEDHost.Add(LEDPicStatus);
            StatusBar.LeftPaneItems.Add(LEDHost);
            StatusBar.LabelMarketCountdown.Click += new System.EventHandler(StatusMarketCountdown_Click);
            StatusBar.StatusMarketCountdown.Click += new System.EventHandler(StatusMarketCountdown_Click);
            Ribbon.RibbonEvent += Ribbon_RibbonEvent;
            // the file menu (layouts, export/import, settings, about, exit) of the ribbon
            AppMenuHandler = new RibbonAppMenuHandler(ribAppMenu);
            delayedActionLED.GetSyncContext = GetSyncContext;
            delayedActionLED.ErrorAction = MTErrorObj.Actions.Log;

            MTSettings.WindowManagementChanged += MTSettings_WindowManagementChanged;
            MTSettings.GridSettingsChanged += MTSettings_GridSettingsChanged;
            Charting.Indicator.AvailablePaintbars.ItemsChanged += AvailablePaintbars_ItemsChanged;
            ribTESTResetValues.Visible = MTSettings.IsDeveloper;

            if (_layout != null)
            {
                _layoutParams = SetParams(_layout, true);
                InitThemeHandling();
                if (!MTSettings.CurrentApp.InLayoutReload)
                    OnLayoutLoaded();
            }
            else
                InitThemeHandling();
        }
        #endregion

        #region Properties the other parts use
        public PortfolioBase Portfolio { get { return QuoteGrid?.Portfolio; } }

        public string StreamerID { get { return QuoteGrid?.StreamerID; } }

        /// <summary>The quote source of the index panel (null when it is not built).</summary>
        public string IndexStreamerID { get { return _indexPanelUC?.StreamerID; } }

        // IQuoteWindow: the grid carries the stream state; the portfolio carries the symbols.
        public PRIRONOR.Streamer.Streamer CurrentStreamer { get { return QuoteGrid?.CurrentStreamer; } }
        public bool QuotesActive { get { return QuoteGrid != null && QuoteGrid.QuotesActive; } }
        public bool HasSymbol(string searchSymbol)
        {
            if (string.IsNullOrWhiteSpace(searchSymbol)) return false;
            return Portfolio != null && Portfolio.HasSymbol(searchSymbol);
        }

        public MTColumns AllColumns { get { return QuoteGrid?.AllColumns; } }

        /// <summary>
        /// The timeframe menu of the streamer's refresh (opened from the status bar).
        /// </summary>
        public MTThemedContextMenu TimeframeMenu
        {
            get
            {
                if (_timeframeMenu == null)
                {
                    _timeframeMenu = new MTThemedContextMenu();
                    _timeframeMenu.Opening += (sender, e) => PopulateTimeframeMenu(_timeframeMenu);
                    _timeframeMenu.Items.Add(new ToolStripMenuItem());
                }
                return _timeframeMenu.SkinIt();
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Lists the portfolios (newest use first) in the ribbon box with this window's selected.
        /// </summary>
        private void PopulatePortfolios()
        {
            IgnoreCMBSiteChange = true;
            try
            {
                ribCmbPortfolios.Items.Clear();
                var ports = MTSettings.Portfolios?.Values.Where(P => P.PortID != "INDEXPORT" || P.PortID == Portfolio?.PortID).OrderBy(P => P.Name).ToList() ?? new List<PortfolioBase>();
                foreach (PortfolioBase port in ports)
                {
                    var item = new RibbonButton() { Name = port.PortID, Text = port.Name, Tag = port.PortID }; // cmbPortfolios_SelectedIndexChanged looks the portfolio up by the item's Name
                    ribCmbPortfolios.Items.Add(item);
                    if (port.PortID == Portfolio?.PortID) ribCmbPortfolios.SelectedIndex = ribCmbPortfolios.Items.Count - 1;
                }
            }
            finally
            {
                IgnoreCMBSiteChange = false;
            }
        }

        /// <summary>
        /// Follows the state of the grid's streamer (the start button and LED show it).
        /// </summary>
        private void GetStreamerStateUpdates(bool UnsubscribeOnly = false)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(LastStreamerID) && (UnsubscribeOnly || LastStreamerID != StreamerID))
                {
                    Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(LastStreamerID);
                    if (streamer != null) streamer.StateChanged -= Streamer_StateChanged;
                    LastStreamerID = null;
                }
                if (!UnsubscribeOnly && QuoteGrid.CurrentStreamer != null && LastStreamerID != StreamerID)
                {
                    QuoteGrid.CurrentStreamer.StateChanged += Streamer_StateChanged;
                    LastStreamerID = StreamerID;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void MTSettings_WindowManagementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                SetCaption();
            });
        }

        private void MTSettings_GridSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) return;
                hideEmptyGroups = MTSettings.GRID_HideEmptyGroups;
            });
        }

        /// <summary>
        /// The color schemes of quote grids, the grid's own pressed; a click applies one to the
        /// main grid (ribColors) or the index panel (ribIndColors).
        /// </summary>
        private void PopulateColors(RibbonMenu menu)
        {
            try
            {
                bool forIndices = menu == ribIndColors;
                BaseQuoteGridUC grid = forIndices ? _indexPanelUC : QuoteGrid;
                List<ColorScheme> schemes = MTSettings.CurrentApp.ColorSchemes.GetSchemeList(ColorSchemeType.QuoteGrid);
                menu.Items.Clear();
                foreach (ColorScheme aScheme in schemes)
                {
                    var newButton = new RibbonToggleButton()
                    {
                        Name = aScheme.ID,
                        Text = aScheme.Name,
                        Tag = aScheme,
                        CanDepress = true,
                        ToggleGroupName = forIndices ? "IndColors" : "Colors",
                        CanBeAddedToQat = false
                    };
                    newButton.Click += (sender, e) => ribColorsClickHandler(sender, forIndices);
                    menu.Items.Add(newButton);
                    if (grid != null && aScheme.ID == grid.Grid.ColorSchemeID) newButton.Pressed = true;
                }
                menu.GripHandleVisible = menu.Items.Count > menu.MaxDropDownItems;
            }
            catch (Exception ex)
            {
                if (IsClosed || IsDisposed) return;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// The inline chart periods of the grid (main or index panel): intraday, then daily, then
        /// a custom period; the current one is pressed. A click goes to the grid.
        /// </summary>
        private void PopulateRibChartPeriod(RibbonMenu menu)
        {
            bool forIndices = menu == ribIndChartPeriod;
            BaseQuoteGridUC grid = forIndices ? _indexPanelUC : QuoteGrid;
            if (grid == null) return;
            menu.Items.Clear();
            for (int i = 0; i < 2; i++)
            {
                bool inlineHist = i == 1;
                if (i == 1) menu.Items.Add(new RibbonSeparator());
                foreach (long inlinePeriod in MTChartUtil.GetPeriodDisplayInlineValues(inlineHist))
                {
                    var item = new RibbonToggleButton()
                    {
                        Text = MTChartUtil.GetInlinePeriodText(inlineHist, inlinePeriod, false),
                        Tag = new KeyVal(inlineHist.ToString(), inlinePeriod.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                        ToggleGroupName = forIndices ? "IndChartPeriod" : "ChartPeriod",
                        CanBeAddedToQat = false
                    };
                    item.Pressed = inlineHist == grid.InlineChartHist && inlinePeriod == grid.InlineChartPeriod;
                    item.Click += grid.ChartPeriod_Click;
                    menu.Items.Add(item);
                }
            }
            var custom = new RibbonButton() { Text = "Custom ...", Tag = new KeyVal("CUSTOM", "CUSTOM") };
            custom.Click += grid.ChartPeriod_Click;
            menu.Items.Add(custom);
            menu.Text = $"{LABEL_InlinePeriod}: {MTChartUtil.GetInlinePeriodText(grid.InlineChartHist, grid.InlineChartPeriod, false)}";
        }

        /// <summary>
        /// The streamer's timeframes for the status bar's countdown: its own group first, the
        /// others under "Other Timeframes", then the user's; the current one checked.
        /// </summary>
        private void PopulateTimeframeMenu(ContextMenuStrip menu)
        {
            try
            {
                menu.Items.Clear();
                string streamerTimeframeID = QuoteGrid.CurrentStreamer?.StreamerTimeframe?.ID;
                string currentTimeframeID = StatusBar.TimeframeID;
                TimeFrame defaultTimeFrame = MTUtil.GetTimeFrameOrDefault(streamerTimeframeID);
                if (string.IsNullOrWhiteSpace(currentTimeframeID)) currentTimeframeID = streamerTimeframeID;
                menu.Items.Add(new ToolStripLabel(string.Format("Current Timeframe: {0}", MTUtil.GetTimeFrameOrDefault(currentTimeframeID).Name)));
                if (!string.IsNullOrWhiteSpace(QuoteGrid.AutoRefreshTimeFrameID))
                {
                    var resetItem = new ToolStripMenuItem(string.Format("Reset to Default: {0}", defaultTimeFrame.Name)) { Tag = "---default---" };
                    resetItem.Click += StatusTimeframe_Click;
                    menu.Items.Add(resetItem);
                    menu.Items.Add(new ToolStripSeparator());
                }
                var otherItems = new List<ToolStripMenuItem>();
                for (int i = 0; i < MTSettings.CurrentApp.TimeFrames.Count; i++)
                {
                    TimeFrame timeFrame = MTSettings.CurrentApp.TimeFrames[i];
                    if (timeFrame.InternalOnly) continue;
                    var item = new ToolStripMenuItem(timeFrame.Name) { Name = timeFrame.ID, Tag = timeFrame.ID, Checked = timeFrame.ID == currentTimeframeID };
                    item.Click += StatusTimeframe_Click;
                    if (timeFrame.Group == defaultTimeFrame.Group) menu.Items.Add(item); else otherItems.Add(item);
                }
                if (otherItems.Count > 0)
                {
                    menu.Items.Add(new ToolStripSeparator());
                    var otherItem = new ToolStripMenuItem("Other Timeframes");
                    otherItem.DropDownItems.AddRange(otherItems.ToArray());
                    menu.Items.Add(otherItem);
                }
                if (MTSettings.UserTimeFrames.Count > 0) menu.Items.Add(new ToolStripSeparator());
                for (int j = 0; j < MTSettings.UserTimeFrames.Count; j++)
                {
                    TimeFrame userTimeFrame = MTSettings.UserTimeFrames[j];
                    var userItem = new ToolStripMenuItem(userTimeFrame.Name) { Name = userTimeFrame.ID, Tag = userTimeFrame.ID, Checked = userTimeFrame.ID == currentTimeframeID };
                    userItem.Click += StatusTimeframe_Click;
                    menu.Items.Add(userItem);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// The display type button shows the grid's current tile template.
        /// </summary>
        private void UpdateRibDisplayType(RibbonMenu menu)
        {
            BaseQuoteGridUC grid = menu == ribIndDisplayType ? _indexPanelUC : QuoteGrid;
            if (grid == null) return;
            Image img = QuoteTileHandlerBase.GetTileImage(grid.DisplayType);
            if (img != null) menu.SmallImage = img;
            menu.ToolTip = grid.DisplayType.ToString();
        }

        /// <summary>
        /// The status bar names the streamer's site that supplies the quotes.
        /// </summary>
        private void UpdateStatusCopyright()
        {
            var streamer = QuoteGrid.CurrentStreamer;
            StatusBar.LabelSourceCopyright1.Text = streamer == null ? "" : (MTSettings.CurrentApp.GetSite(streamer.StreamerID)?.Name ?? streamer.StreamerID);
        }

        /// <summary>
        /// Group and total rows show their text from the left.
        /// </summary>
        private void FormatNodeRow(Row row)
        {
            int rn = row.Index;
            foreach (Column col in Grid.Cols)
            {
                if (!col.Visible || AllColumns[col.Name] == null) continue;
                CellStyle style = Grid.GetCellRange(rn, col.Index).StyleNew;
                style.TextAlign = TextAlignEnum.LeftCenter;
            }
        }

        /// <summary>
        /// The LED stays still while the minimized ribbon is dropped down.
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
                case RibbonEventType.CloseUp:
                    pauseLED = false;
                    break;
            }
        }

        /// <summary>
        /// The symbol box and the flip list follow the portfolio's rows.
        /// </summary>
        protected void Portfolio_ItemsChanged(object sender, EventArgs e)
        {
            UIPost(a =>
            {
                if (IsClosed || IsDisposed || Portfolio == null) return;
                ribTxtPortSymbols.Text = Portfolio.GetSymbolsString(false, true);
                StreamSymbolsLastValue = ribTxtPortSymbols.Text;
                FlipSymbolsChanged();
            });
        }

        private void QuoteGrid_ItemActivate(object sender, EventArgs e)
        {
            _activeGrid = sender as BaseQuoteGridUC ?? QuoteGrid;
        }

        /// <summary>
        /// The window's shortcut keys work from the grids too.
        /// </summary>
        protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool existingResult)
        {
            return existingResult || ProcessShortcuts(keyData);
        }

        /// <summary>
        /// Control with plus or minus grows or shrinks the grid's font.
        /// </summary>
        protected bool ProcessShortcuts(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Control | Keys.Add:
                case Keys.Control | Keys.Oemplus:
                case Keys.Control | Keys.Shift | Keys.Oemplus:
                    GridFontChange(0.5);
                    return true;
                case Keys.Control | Keys.Subtract:
                case Keys.Control | Keys.OemMinus:
                case Keys.Control | Keys.Shift | Keys.OemMinus:
                    GridFontChange(-0.5);
                    return true;
            }
            return false;
        }

        private void PopulateColumns()
        {
            PopulateColumns(0);
        }

        /// <summary>
        /// Builds the grid's columns from its view: the symbol (tree) column, the hidden group
        /// and default sort columns, then the view's columns in order. A failed build is tried
        /// once more.
        /// </summary>
        private void PopulateColumns(int callCount)
        {
            if (IsDisposed || IsClosed) return;
            bool needsReset = false;
            lock (Grid.CellUpdateLock)
            {
                Grid.BeginUpdate();
                try
                {
                    QuoteGrid.DisposeQRMs(QuoteGrid.GetAllQRMList());
                    Grid.Clear(ClearFlags.All);
                    Grid.Cols.Count = 1;

                    if (QuoteGrid.CurrentView.Columns.Count < 1) QuoteGrid.SetDefaultView?.Invoke(QuoteGrid.CurrentView);
                    AllColumns.Reset();
                    ScanManager.ScanAddExistingColumns(QuoteGrid);
                    QuoteGrid.CurrentView.Validate(AllColumns, AllColumns.ListType, Portfolio is PortfolioWatchlist);
                    if (Portfolio is PortfolioWatchlist) QuoteGrid.CurrentView.Columns.RemoveAll(X => X.ID == "NOTE");

                    ColParams symbolPos = QuoteGrid.CurrentView.GetColumn("SYMBOL");
                    int viewCols = QuoteGrid.CurrentView.Columns.Count(X => X.ID != "SYMBOL");
                    Grid.Cols.Count = viewCols + 3;
                    Grid.Rows.Count = 1;
                    Grid.Cols.Fixed = 3;
                    Grid.Rows.Fixed = 1;

                    QuoteGrid.ResetCellImages();
                    QuoteGrid.colSymbol = Grid.Cols[0];
                    QuoteGrid.ConfigureColumn(QuoteGrid.colSymbol, symbolPos ?? new ColParams("SYMBOL", 80, true));
                    QuoteGrid.colSymbol.AllowSorting = true;
                    CellStyle style = QuoteGrid.colSymbol.StyleNew;
                    style.TextAlign = TextAlignEnum.LeftCenter;
                    style.ImageAlign = ImageAlignEnum.RightCenter;

                    QuoteGrid.colGroupID = Grid.Cols[1];
                    QuoteGrid.colGroupID.Visible = false;
                    QuoteGrid.colGroupID.Name = "GROUPID";
                    QuoteGrid.colGroupID.DataType = typeof(int);

                    QuoteGrid.colDefSort = Grid.Cols[2];
                    QuoteGrid.colDefSort.Sort = SortFlags.Ascending;
                    QuoteGrid.colDefSort.Visible = false;
                    QuoteGrid.colDefSort.Name = "DEFAULTSORT";
                    QuoteGrid.colDefSort.DataType = typeof(long);
                    QuoteGrid.DDManager.MaxDragColumn = QuoteGrid.colSymbol.Index;

                    int pos = Grid.Cols.Fixed;
                    foreach (ColParams colParams in QuoteGrid.CurrentView.Columns)
                    {
                        if (colParams.ID == "SYMBOL") continue;
                        QuoteGrid.ConfigureColumn(Grid.Cols[pos], colParams);
                        if (colParams.ID == "PORTpt") QuoteGrid.colPortPT = Grid.Cols[pos];
                        pos++;
                    }
                    QuoteGrid.UpdateDisplayFormats();
                    QuoteGrid.CanPopulateRows = true;
                    Grid.Tree.Column = QuoteGrid.colSymbol.Index;
                }
                catch (Exception e)
                {
                    if (callCount == 0) needsReset = true;
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, $"PortfolioWindow.PopulateColumns Grid.Cols.Count={Grid.Cols.Count}");
                }
                finally
                {
                    Grid.EndUpdate();
                }
            }
            if (needsReset)
            {
                QuoteGrid.CurrentView.Columns.Clear();
                PopulateColumns(1);
            }
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.ribbonTabMain = new RibbonTab();
            this.ribbonTabIndex = new RibbonTab();
            this.ribbonTabScanner = new RibbonTab();
            this.ribGroupPortfolio = new RibbonGroup();
            this.ribCmbPortfolios = new RibbonComboBox();
            this.ribToggleStart = new RibbonToggleButton();
            this.ribCmbSource = new RibbonComboBox();
            this.ribStartSeparator = new RibbonSeparator();
            this.ribRefreshRate = new RibbonNumericBox();
            this.ribFreqSeparator = new RibbonSeparator();
            this.ribBtManualRefresh = new RibbonButton();
            this.ribGroupSymbols = new RibbonGroup();
            this.ribbonToolBar1 = new RibbonToolBar();
            this.ribBtAddSymbols = new RibbonButton();
            this.ribBtDeleteSymbols = new RibbonButton();
            this.ribBtAddOption = new RibbonButton();
            this.ribTxtPortSymbols = new MTSymbolRibbonTextBox();
            this.ribGroupData = new RibbonGroup();
            this.ribBtBackfillAll = new RibbonSplitButton();
            this.ribBtHistBackfillAll = new RibbonSplitButton();
            this.ribBtClearAll = new RibbonSplitButton();
            this.ribGroupDisplaySettings = new RibbonGroup();
            this.ribBtFontGrow = new RibbonButton();
            this.ribBtFontShrink = new RibbonButton();
            this.ribColors = new RibbonMenu();
            this.ribDisplayType = new RibbonMenu();
            this.ribChartPeriod = new RibbonMenu();
            this.ribColumnChooser = new RibbonButton();
            this.ribColLayoutLoad = new RibbonSplitButton();
            this.ribColLayoutSave = new RibbonSplitButton();
            this.ribCbTileDynamicColors = new RibbonCheckBox();
            this.ribTrendShowUnchanged = new RibbonCheckBox();
            this.ribCbShowStatusBar = new RibbonCheckBox();
            this.ribCbShowTotalRow = new RibbonCheckBox();
            this.ribCbShowIndexPanel = new RibbonCheckBox();
            this.ribTxtStyles = new RibbonTextBox();
            this.ribTESTResetValues = new RibbonButton();
            this.ribGroupFlip = new RibbonGroup();
            this.ribFlip = new RibbonToggleButton();
            this.ribFlipColor = new RibbonSplitButton();
            this.ribFlipSeconds = new RibbonNumericBox();
            this.ribGroupIndexSource = new RibbonGroup();
            this.ribCmbIndSource = new RibbonComboBox();
            this.ribIndFreqSeparator = new RibbonSeparator();
            this.ribIndRefreshRate = new RibbonNumericBox();
            this.ribBtIndManualRefresh = new RibbonButton();
            this.ribGroupIndSymbols = new RibbonGroup();
            this.ribBtSelectIndices = new RibbonButton();
            this.ribGroupIndDisplaySettings = new RibbonGroup();
            this.ribBtIndexFontGrow = new RibbonButton();
            this.ribBtIndexFontShrink = new RibbonButton();
            this.ribIndColors = new RibbonMenu();
            this.ribIndDisplayType = new RibbonMenu();
            this.ribIndChartPeriod = new RibbonMenu();
            this.ribCbIndTileDynamicColors = new RibbonCheckBox();
            this.ribGroupScan = new RibbonGroup();
            this.ribCmbScanList = new RibbonComboBox();
            this.ribBTScanStart = new RibbonButton();
            this.ribBTScanStop = new RibbonButton();
            this.ribBTNewScan = new RibbonButton();
            this.ribBTEditScan = new RibbonButton();
            this.ribBTScanParams = new RibbonButton();
            this.ribGroupScanDisplay = new RibbonGroup();
            this.ribScanTypeGroup = new RibbonToggleGroup();
            this.ribScanTypeFilter = new RibbonToggleButton();
            this.ribCBScanAutoBackfill = new RibbonCheckBox();
            this.ribCBScanAutoRestart = new RibbonCheckBox();
            this.ribGroupScanChartSettings = new RibbonGroup();
            this.ribScanDataGroup = new RibbonToggleGroup();
            this.ribScanDataIntraday = new RibbonToggleButton();
            this.ribScanDataHist = new RibbonToggleButton();
            this.ribScanFreq = new RibbonMenu();
            this.ribScanExtendedHours = new RibbonComboBox();
            this.ribLabelScanChartSettingsDummy = new RibbonLabel();
            this.ribScanHA = new RibbonCheckBox();
            this.panelIndex = new Panel();
            this.panelAccountRestrictions = new Panel();
            this.labelAccountRestrictions = new Label();
            this.QuoteGrid = new BaseQuoteGridUC();
            this.StatusBar = new PRIRONOR.MTStatusBar();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            this.panelAccountRestrictions.SuspendLayout();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Tabs.Add(this.ribbonTabMain);
            this.Ribbon.Tabs.Add(this.ribbonTabIndex);
            this.Ribbon.Tabs.Add(this.ribbonTabScanner);
            // 
            // ribbonTabMain
            // 
            this.ribbonTabMain.Groups.Add(this.ribGroupPortfolio);
            this.ribbonTabMain.Groups.Add(this.ribGroupSymbols);
            this.ribbonTabMain.Groups.Add(this.ribGroupData);
            this.ribbonTabMain.Groups.Add(this.ribGroupDisplaySettings);
            this.ribbonTabMain.Groups.Add(this.ribGroupFlip);
            this.ribbonTabMain.Name = "ribbonTabMain";
            this.ribbonTabMain.Text = "Portfolio";
            // 
            // ribGroupPortfolio
            // 
            this.ribGroupPortfolio.HasLauncherButton = true;
            this.ribGroupPortfolio.Items.Add(this.ribCmbPortfolios);
            this.ribGroupPortfolio.Items.Add(this.ribToggleStart);
            this.ribGroupPortfolio.Items.Add(this.ribCmbSource);
            this.ribGroupPortfolio.Items.Add(this.ribStartSeparator);
            this.ribGroupPortfolio.Items.Add(this.ribRefreshRate);
            this.ribGroupPortfolio.Items.Add(this.ribFreqSeparator);
            this.ribGroupPortfolio.Items.Add(this.ribBtManualRefresh);
            this.ribGroupPortfolio.Name = "ribGroupPortfolio";
            this.ribGroupPortfolio.Text = "Portfolio";
            this.ribGroupPortfolio.DialogLauncherClick += new System.EventHandler(this.PortEdit_Click);
            this.ribCmbPortfolios.Name = "ribCmbPortfolios";
            this.ribCmbPortfolios.Label = "Portfolio";
            this.ribCmbPortfolios.TextAreaWidth = 140;
            this.ribCmbPortfolios.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribCmbPortfolios.SelectedIndexChanged += new System.EventHandler(this.cmbPortfolios_SelectedIndexChanged);
            this.ribToggleStart.Name = "ribToggleStart";
            this.ribToggleStart.SmallImage = Resources.StartSmall;
            this.ribToggleStart.Text = "START";
            this.ribToggleStart.Click += new System.EventHandler(this.ribToggleStart_Click);
            this.ribCmbSource.Name = "ribCmbSource";
            this.ribCmbSource.Label = "Source";
            this.ribCmbSource.TextAreaWidth = 120;
            this.ribCmbSource.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribCmbSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbSource_SelectedIndexChanged);
            this.ribStartSeparator.Name = "ribStartSeparator";
            this.ribRefreshRate.Name = "ribRefreshRate";
            this.ribRefreshRate.Label = "Refresh (sec)";
            this.ribRefreshRate.Minimum = 1;
            this.ribRefreshRate.Maximum = 999;
            this.ribRefreshRate.Value = 1;
            this.ribRefreshRate.ValueChanged += new System.EventHandler(this.ribRefreshRate_ValueChanged);
            this.ribFreqSeparator.Name = "ribFreqSeparator";
            this.ribBtManualRefresh.Name = "ribBtManualRefresh";
            this.ribBtManualRefresh.SmallImage = Resources.RefreshBlue;
            this.ribBtManualRefresh.Text = "Refresh";
            this.ribBtManualRefresh.Click += new System.EventHandler(this.ribBtManualRefresh_Click);
            // 
            // ribGroupSymbols
            // 
            this.ribGroupSymbols.Items.Add(this.ribBtAddSymbols);
            this.ribGroupSymbols.Items.Add(this.ribBtDeleteSymbols);
            this.ribGroupSymbols.Items.Add(this.ribBtAddOption);
            this.ribGroupSymbols.Items.Add(this.ribbonToolBar1);
            this.ribGroupSymbols.Items.Add(this.ribTxtPortSymbols);
            this.ribGroupSymbols.Name = "ribGroupSymbols";
            this.ribGroupSymbols.Text = "Symbols";
            this.ribbonToolBar1.Name = "ribbonToolBar1";
            this.ribbonToolBar1.Visible = false;
            this.ribBtAddSymbols.Name = "ribBtAddSymbols";
            this.ribBtAddSymbols.LargeImage = Resources.AddRowLarge;
            this.ribBtAddSymbols.SmallImage = Resources.AddRowSmall;
            this.ribBtAddSymbols.Text = "Add";
            this.ribBtAddSymbols.Click += new System.EventHandler(this.ribBtAddSymbols_Click);
            this.ribBtDeleteSymbols.Name = "ribBtDeleteSymbols";
            this.ribBtDeleteSymbols.LargeImage = Resources.DeleteRowLarge;
            this.ribBtDeleteSymbols.SmallImage = Resources.DeleteRowSmall;
            this.ribBtDeleteSymbols.Text = "Delete";
            this.ribBtDeleteSymbols.Click += new System.EventHandler(this.ribBtDeleteSymbols_Click);
            this.ribBtAddOption.Name = "ribBtAddOption";
            this.ribBtAddOption.LargeImage = Resources.AddChainLarge;
            this.ribBtAddOption.SmallImage = Resources.AddChainSmall;
            this.ribBtAddOption.Text = "Add Option";
            this.ribBtAddOption.Click += new System.EventHandler(this.ribBtAddOption_Click);
            this.ribTxtPortSymbols.Name = "ribTxtPortSymbols";
            this.ribTxtPortSymbols.Label = "Symbols";
            this.ribTxtPortSymbols.TextAreaWidth = 250;
            this.ribTxtPortSymbols.Visible = false;
            this.ribTxtPortSymbols.ChangeCommitted += new System.EventHandler(this.ribTxtPortSymbols_ChangeCommitted);
            this.ribTxtPortSymbols.TextChanged += new System.EventHandler(this.ribTxtPortSymbols_TextChanged);
            this.ribTxtPortSymbols.GotFocus += new System.EventHandler(this.ribItem_GotFocus);
            this.ribTxtPortSymbols.LostFocus += new System.EventHandler(this.ribItem_LostFocus);
            // 
            // ribGroupData
            // 
            this.ribGroupData.HasLauncherButton = true;
            this.ribGroupData.Items.Add(this.ribBtBackfillAll);
            this.ribGroupData.Items.Add(this.ribBtHistBackfillAll);
            this.ribGroupData.Items.Add(this.ribBtClearAll);
            this.ribGroupData.Name = "ribGroupData";
            this.ribGroupData.Text = "Data";
            this.ribGroupData.DialogLauncherClick += new System.EventHandler(this.DATA_DialogLauncherClick);
            this.ribBtBackfillAll.Name = "ribBtBackfillAll";
            this.ribBtBackfillAll.SmallImage = Resources.BackfillSmall;
            this.ribBtBackfillAll.Text = "Backfill";
            this.ribBtBackfillAll.Click += new System.EventHandler(this.ribBtBackfillAll_Click);
            this.ribBtBackfillAll.DropDown += new System.EventHandler(this.ribBtBackfillAll_DropDown);
            this.ribBtHistBackfillAll.Name = "ribBtHistBackfillAll";
            this.ribBtHistBackfillAll.SmallImage = Resources.BackfillSmall;
            this.ribBtHistBackfillAll.Tag = "HIST";
            this.ribBtHistBackfillAll.Text = "Daily Backfill";
            this.ribBtHistBackfillAll.Click += new System.EventHandler(this.ribBtBackfillAll_Click);
            this.ribBtHistBackfillAll.DropDown += new System.EventHandler(this.ribBtBackfillAll_DropDown);
            this.ribBtClearAll.Name = "ribBtClearAll";
            this.ribBtClearAll.SmallImage = Resources.DeleteSmall;
            this.ribBtClearAll.MaxDropDownItems = 12;
            this.ribBtClearAll.Text = "Clear Data";
            this.ribBtClearAll.DropDown += new System.EventHandler(this.ribBtClearAll_DropDown);
            // 
            // ribGroupDisplaySettings
            // 
            this.ribGroupDisplaySettings.HasLauncherButton = true;
            this.ribGroupDisplaySettings.Items.Add(this.ribBtFontGrow);
            this.ribGroupDisplaySettings.Items.Add(this.ribBtFontShrink);
            this.ribGroupDisplaySettings.Items.Add(this.ribColors);
            this.ribGroupDisplaySettings.Items.Add(this.ribDisplayType);
            this.ribGroupDisplaySettings.Items.Add(this.ribChartPeriod);
            this.ribGroupDisplaySettings.Items.Add(this.ribColumnChooser);
            this.ribGroupDisplaySettings.Items.Add(this.ribColLayoutLoad);
            this.ribGroupDisplaySettings.Items.Add(this.ribColLayoutSave);
            this.ribGroupDisplaySettings.Items.Add(this.ribCbTileDynamicColors);
            this.ribGroupDisplaySettings.Items.Add(this.ribTrendShowUnchanged);
            this.ribGroupDisplaySettings.Items.Add(this.ribCbShowStatusBar);
            this.ribGroupDisplaySettings.Items.Add(this.ribCbShowTotalRow);
            this.ribGroupDisplaySettings.Items.Add(this.ribCbShowIndexPanel);
            this.ribGroupDisplaySettings.Items.Add(this.ribTxtStyles);
            this.ribGroupDisplaySettings.Items.Add(this.ribTESTResetValues);
            this.ribGroupDisplaySettings.Name = "ribGroupDisplaySettings";
            this.ribGroupDisplaySettings.Text = "Display";
            this.ribGroupDisplaySettings.DialogLauncherClick += new System.EventHandler(this.ribGroupDisplaySettings_DialogLauncherClick);
            this.ribBtFontGrow.Name = "ribBtFontGrow";
            this.ribBtFontGrow.KeyTip = "+";
            this.ribBtFontGrow.SmallImage = Resources.FontSizeIncrease;
            this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
            this.ribBtFontShrink.Name = "ribBtFontShrink";
            this.ribBtFontShrink.KeyTip = "-";
            this.ribBtFontShrink.SmallImage = Resources.FontSizeDecrease;
            this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
            this.ribColors.Name = "ribColors";
            this.ribColors.LargeImage = Resources.ColorsLarge;
            this.ribColors.SmallImage = Resources.ColorsSmall;
            this.ribColors.MaxDropDownItems = 17;
            this.ribColors.Text = "Color Sets";
            this.ribDisplayType.Name = "ribDisplayType";
            this.ribDisplayType.SmallImage = Resources.quoteTileImage_Grid;
            this.ribDisplayType.Text = "Display Type";
            this.ribDisplayType.DropDown += new System.EventHandler(this.ribDisplayType_DropDown);
            this.ribChartPeriod.Name = "ribChartPeriod";
            this.ribChartPeriod.Text = LABEL_InlinePeriod;
            this.ribColumnChooser.Name = "ribColumnChooser";
            this.ribColumnChooser.SmallImage = Resources.ColumnsSmall;
            this.ribColumnChooser.Text = "Columns";
            this.ribColumnChooser.Click += new System.EventHandler(this.ribColumnChooser_Click);
            this.ribColLayoutLoad.Name = "ribColLayoutLoad";
            this.ribColLayoutLoad.Text = "Load Columns";
            this.ribColLayoutLoad.Click += new System.EventHandler(this.ribColLayoutLoad_Click);
            this.ribColLayoutLoad.DropDown += new System.EventHandler(this.ribColLayoutLoad_DropDown);
            this.ribColLayoutSave.Name = "ribColLayoutSave";
            this.ribColLayoutSave.Text = "Save Columns";
            this.ribColLayoutSave.Click += new System.EventHandler(this.ribColLayoutSave_Click);
            this.ribColLayoutSave.DropDown += new System.EventHandler(this.ribColLayoutSave_DropDown);
            this.ribCbTileDynamicColors.Name = "ribCbTileDynamicColors";
            this.ribCbTileDynamicColors.Text = "Tile Colors by Change";
            this.ribCbTileDynamicColors.Click += new System.EventHandler(this.ribCbColorByChange_Click);
            this.ribTrendShowUnchanged.Name = "ribTrendShowUnchanged";
            this.ribTrendShowUnchanged.Text = "Trend Shows Unchanged";
            this.ribTrendShowUnchanged.Click += new System.EventHandler(this.ribTrendShowUnchanged_Click);
            this.ribCbShowStatusBar.Name = "ribCbShowStatusBar";
            this.ribCbShowStatusBar.Text = "Status Bar";
            this.ribCbShowStatusBar.Click += new System.EventHandler(this.ribCbShowStatusBar_Click);
            this.ribCbShowTotalRow.Name = "ribCbShowTotalRow";
            this.ribCbShowTotalRow.Text = "Totals Row";
            this.ribCbShowTotalRow.Click += new System.EventHandler(this.ribCbShowTotalRow_Click);
            this.ribCbShowIndexPanel.Name = "ribCbShowIndexPanel";
            this.ribCbShowIndexPanel.Text = "Index Panel";
            this.ribCbShowIndexPanel.Click += new System.EventHandler(this.ribCbShowIndexPanel_Click);
            this.ribTxtStyles.Name = "ribTxtStyles";
            this.ribTxtStyles.Label = "Styles";
            this.ribTxtStyles.Visible = false;
            this.ribTxtStyles.ChangeCommitted += new System.EventHandler(this.ribTxtStyles_ChangeCommitted);
            this.ribTESTResetValues.Name = "ribTESTResetValues";
            this.ribTESTResetValues.Text = "Reset Values";
            this.ribTESTResetValues.Click += new System.EventHandler(this.ribTESTResetValues_Click);
            // 
            // ribGroupFlip
            // 
            this.ribGroupFlip.Items.Add(this.ribFlip);
            this.ribGroupFlip.Items.Add(this.ribFlipColor);
            this.ribGroupFlip.Items.Add(this.ribFlipSeconds);
            this.ribGroupFlip.Name = "ribGroupFlip";
            this.ribGroupFlip.Text = "Flip";
            this.ribFlip.Name = "ribFlip";
            this.ribFlip.SmallImage = Resources.dolphinplay;
            this.ribFlip.Text = "Start";
            this.ribFlip.PressedChanged += new System.EventHandler(this.ribFlip_PressedChanged);
            this.ribFlipColor.Name = "ribFlipColor";
            this.ribFlipColor.Text = "Link";
            this.ribFlipSeconds.Name = "ribFlipSeconds";
            this.ribFlipSeconds.Label = "Seconds";
            this.ribFlipSeconds.Minimum = 1;
            this.ribFlipSeconds.Maximum = 999;
            this.ribFlipSeconds.Value = 15;
            this.ribFlipSeconds.ValueChanged += new System.EventHandler(this.ribFlipSeconds_ValueChanged);
            // 
            // ribbonTabIndex
            // 
            this.ribbonTabIndex.Groups.Add(this.ribGroupIndexSource);
            this.ribbonTabIndex.Groups.Add(this.ribGroupIndSymbols);
            this.ribbonTabIndex.Groups.Add(this.ribGroupIndDisplaySettings);
            this.ribbonTabIndex.Name = "ribbonTabIndex";
            this.ribbonTabIndex.Text = "Index Panel";
            this.ribGroupIndexSource.HasLauncherButton = true;
            this.ribGroupIndexSource.Items.Add(this.ribCmbIndSource);
            this.ribGroupIndexSource.Items.Add(this.ribIndFreqSeparator);
            this.ribGroupIndexSource.Items.Add(this.ribIndRefreshRate);
            this.ribGroupIndexSource.Items.Add(this.ribBtIndManualRefresh);
            this.ribGroupIndexSource.Name = "ribGroupIndexSource";
            this.ribGroupIndexSource.Text = "Source";
            this.ribGroupIndexSource.DialogLauncherClick += new System.EventHandler(this.DATA_DialogLauncherClick);
            this.ribCmbIndSource.Name = "ribCmbIndSource";
            this.ribCmbIndSource.Label = "Source";
            this.ribCmbIndSource.TextAreaWidth = 120;
            this.ribCmbIndSource.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribCmbIndSource.SelectedIndexChanged += new System.EventHandler(this.ribCmbIndSource_SelectedIndexChanged);
            this.ribIndFreqSeparator.Name = "ribIndFreqSeparator";
            this.ribIndRefreshRate.Name = "ribIndRefreshRate";
            this.ribIndRefreshRate.Label = "Refresh (sec)";
            this.ribIndRefreshRate.Minimum = 1;
            this.ribIndRefreshRate.Maximum = 999;
            this.ribIndRefreshRate.Value = 30;
            this.ribIndRefreshRate.ValueChanged += new System.EventHandler(this.ribIndRefreshRate_ValueChanged);
            this.ribBtIndManualRefresh.Name = "ribBtIndManualRefresh";
            this.ribBtIndManualRefresh.SmallImage = Resources.RefreshBlue;
            this.ribBtIndManualRefresh.Text = "Refresh";
            this.ribBtIndManualRefresh.Click += new System.EventHandler(this.ribBtIndexManualRefresh_Click);
            this.ribGroupIndSymbols.HasLauncherButton = true;
            this.ribGroupIndSymbols.Items.Add(this.ribBtSelectIndices);
            this.ribGroupIndSymbols.Name = "ribGroupIndSymbols";
            this.ribGroupIndSymbols.Text = "Indexes";
            this.ribGroupIndSymbols.DialogLauncherClick += new System.EventHandler(this.ribGroupIndSymbols_DialogLauncherClick);
            this.ribBtSelectIndices.Name = "ribBtSelectIndices";
            this.ribBtSelectIndices.SmallImage = Resources.PortAdd16x16;
            this.ribBtSelectIndices.Text = "Select Indexes";
            this.ribBtSelectIndices.Click += new System.EventHandler(this.ribBtSelectIndices_Click);
            this.ribGroupIndDisplaySettings.Items.Add(this.ribBtIndexFontGrow);
            this.ribGroupIndDisplaySettings.Items.Add(this.ribBtIndexFontShrink);
            this.ribGroupIndDisplaySettings.Items.Add(this.ribIndColors);
            this.ribGroupIndDisplaySettings.Items.Add(this.ribIndDisplayType);
            this.ribGroupIndDisplaySettings.Items.Add(this.ribIndChartPeriod);
            this.ribGroupIndDisplaySettings.Items.Add(this.ribCbIndTileDynamicColors);
            this.ribGroupIndDisplaySettings.Name = "ribGroupIndDisplaySettings";
            this.ribGroupIndDisplaySettings.Text = "Display";
            this.ribBtIndexFontGrow.Name = "ribBtIndexFontGrow";
            this.ribBtIndexFontGrow.SmallImage = Resources.FontSizeIncrease;
            this.ribBtIndexFontGrow.Click += new System.EventHandler(this.ribBtIndexFontGrow_Click);
            this.ribBtIndexFontShrink.Name = "ribBtIndexFontShrink";
            this.ribBtIndexFontShrink.SmallImage = Resources.FontSizeDecrease;
            this.ribBtIndexFontShrink.Click += new System.EventHandler(this.ribBtIndexFontShrink_Click);
            this.ribIndColors.Name = "ribIndColors";
            this.ribIndColors.SmallImage = Resources.ColorsSmall;
            this.ribIndColors.MaxDropDownItems = 17;
            this.ribIndColors.Text = "Color Sets";
            this.ribIndDisplayType.Name = "ribIndDisplayType";
            this.ribIndDisplayType.SmallImage = Resources.quoteTileImage_TileIndex;
            this.ribIndDisplayType.Text = "Display Type";
            this.ribIndDisplayType.DropDown += new System.EventHandler(this.ribIndDisplayType_DropDown);
            this.ribIndChartPeriod.Name = "ribIndChartPeriod";
            this.ribIndChartPeriod.Text = LABEL_InlinePeriod;
            this.ribCbIndTileDynamicColors.Name = "ribCbIndTileDynamicColors";
            this.ribCbIndTileDynamicColors.Text = "Tile Colors by Change";
            this.ribCbIndTileDynamicColors.Click += new System.EventHandler(this.ribCbIndTileDynamicColors_Click);
            // 
            // ribbonTabScanner
            // 
            this.ribbonTabScanner.Groups.Add(this.ribGroupScan);
            this.ribbonTabScanner.Groups.Add(this.ribGroupScanDisplay);
            this.ribbonTabScanner.Groups.Add(this.ribGroupScanChartSettings);
            this.ribbonTabScanner.Name = "ribbonTabScanner";
            this.ribbonTabScanner.Text = "Scanner";
            this.ribbonTabScanner.Select += new System.EventHandler(this.ribbonTabScanner_Select);
            this.ribGroupScan.Items.Add(this.ribCmbScanList);
            this.ribGroupScan.Items.Add(this.ribBTScanStart);
            this.ribGroupScan.Items.Add(this.ribBTScanStop);
            this.ribGroupScan.Items.Add(this.ribBTNewScan);
            this.ribGroupScan.Items.Add(this.ribBTEditScan);
            this.ribGroupScan.Items.Add(this.ribBTScanParams);
            this.ribGroupScan.Name = "ribGroupScan";
            this.ribGroupScan.Text = "Scan";
            this.ribCmbScanList.Name = "ribCmbScanList";
            this.ribCmbScanList.Label = "Scan";
            this.ribCmbScanList.TextAreaWidth = 160;
            this.ribCmbScanList.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribCmbScanList.DropDown += new System.EventHandler(this.ribCmbScanList_DropDown);
            this.ribCmbScanList.SelectedIndexChanged += new System.EventHandler(this.ribCmbScanList_SelectedIndexChanged);
            this.ribBTScanStart.Name = "ribBTScanStart";
            this.ribBTScanStart.Text = "Start";
            this.ribBTScanStart.SmallImage = Resources.StartSmall;
            this.ribBTScanStart.Click += new System.EventHandler(this.ribBTScanStart_Click);
            this.ribBTScanStop.Name = "ribBTScanStop";
            this.ribBTScanStop.Text = "Stop";
            this.ribBTScanStop.SmallImage = Resources.StopSmall;
            this.ribBTScanStop.Enabled = false;
            this.ribBTScanStop.Click += new System.EventHandler(this.ribBTScanStop_Click);
            this.ribBTNewScan.Name = "ribBTNewScan";
            this.ribBTNewScan.SmallImage = Resources.pbindadd;
            this.ribBTNewScan.Text = "New";
            this.ribBTNewScan.Click += new System.EventHandler(this.ribBTNewScan_Click);
            this.ribBTEditScan.Name = "ribBTEditScan";
            this.ribBTEditScan.Text = "Edit";
            this.ribBTEditScan.Click += new System.EventHandler(this.ribBTEditScan_Click);
            this.ribBTScanParams.Name = "ribBTScanParams";
            this.ribBTScanParams.Text = "Parameters";
            this.ribGroupScanDisplay.Items.Add(this.ribScanTypeGroup);
            this.ribGroupScanDisplay.Items.Add(this.ribCBScanAutoBackfill);
            this.ribGroupScanDisplay.Items.Add(this.ribCBScanAutoRestart);
            this.ribGroupScanDisplay.Name = "ribGroupScanDisplay";
            this.ribGroupScanDisplay.Text = "Results";
            this.ribScanTypeGroup.Items.Add(this.ribScanTypeFilter);
            this.ribScanTypeGroup.Name = "ribScanTypeGroup";
            this.ribScanTypeGroup.PressedButtonChanged += new System.EventHandler(this.ribScanTypeFilter_PressedButtonChanged);
            this.ribScanTypeFilter.Name = "ribScanTypeFilter";
            this.ribScanTypeFilter.Text = "Filter";
            this.ribScanTypeFilter.CanDepress = true;
            this.ribCBScanAutoBackfill.Name = "ribCBScanAutoBackfill";
            this.ribCBScanAutoBackfill.Text = "Auto Backfill";
            this.ribCBScanAutoBackfill.Click += new System.EventHandler(this.ribCBScanAutoBackfill_Click);
            this.ribCBScanAutoRestart.Name = "ribCBScanAutoRestart";
            this.ribCBScanAutoRestart.Text = "Auto Restart";
            this.ribCBScanAutoRestart.Click += new System.EventHandler(this.ribCBScanAutoRestart_Click);
            this.ribGroupScanChartSettings.Items.Add(this.ribScanDataGroup);
            this.ribGroupScanChartSettings.Items.Add(this.ribScanFreq);
            this.ribGroupScanChartSettings.Items.Add(this.ribScanExtendedHours);
            this.ribGroupScanChartSettings.Items.Add(this.ribLabelScanChartSettingsDummy);
            this.ribGroupScanChartSettings.Items.Add(this.ribScanHA);
            this.ribGroupScanChartSettings.Name = "ribGroupScanChartSettings";
            this.ribGroupScanChartSettings.Text = "Chart";
            this.ribScanDataGroup.Items.Add(this.ribScanDataIntraday);
            this.ribScanDataGroup.Items.Add(this.ribScanDataHist);
            this.ribScanDataGroup.Name = "ribScanDataGroup";
            this.ribScanDataGroup.PressedButtonChanged += new System.EventHandler(this.ribScanData_PressedButtonChanged);
            this.ribScanDataIntraday.Name = "ribScanDataIntraday";
            this.ribScanDataIntraday.Text = "Intraday";
            this.ribScanDataIntraday.Pressed = true;
            this.ribScanDataHist.Name = "ribScanDataHist";
            this.ribScanDataHist.Text = "Daily";
            this.ribScanFreq.Name = "ribScanFreq";
            this.ribScanFreq.MaxDropDownItems = 20;
            this.ribScanFreq.Text = "Frequency";
            this.ribScanExtendedHours.Name = "ribScanExtendedHours";
            this.ribScanExtendedHours.Label = "Hours";
            this.ribScanExtendedHours.DropDownStyle = RibbonComboBoxStyle.DropDownList;
            this.ribLabelScanChartSettingsDummy.Name = "ribLabelScanChartSettingsDummy";
            this.ribLabelScanChartSettingsDummy.Visible = false;
            this.ribScanHA.Name = "ribScanHA";
            this.ribScanHA.Text = "Heikin-Ashi";
            this.ribScanHA.Click += new System.EventHandler(this.ribScanHA_Click);
            // 
            // panelIndex
            // 
            this.panelIndex.Dock = DockStyle.Top;
            this.panelIndex.Height = 90;
            this.panelIndex.Name = "panelIndex";
            this.panelIndex.Visible = false;
            // 
            // panelAccountRestrictions
            // 
            this.panelAccountRestrictions.Controls.Add(this.labelAccountRestrictions);
            this.panelAccountRestrictions.Dock = DockStyle.Top;
            this.panelAccountRestrictions.Height = 22;
            this.panelAccountRestrictions.Name = "panelAccountRestrictions";
            this.panelAccountRestrictions.Visible = false;
            this.labelAccountRestrictions.Dock = DockStyle.Fill;
            this.labelAccountRestrictions.Name = "labelAccountRestrictions";
            this.labelAccountRestrictions.Text = "This portfolio holds more symbols than your plan streams; the rows past the limit are not shown.";
            this.labelAccountRestrictions.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // QuoteGrid
            // 
            this.QuoteGrid.Dock = DockStyle.Fill;
            this.QuoteGrid.Name = "QuoteGrid";
            this.QuoteGrid.TabIndex = 1;
            // 
            // PortfolioWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 480);
            // 
            // StatusBar
            // 
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new Size(640, 23);
            this.Controls.Add(this.QuoteGrid);
            this.Controls.Add(this.panelAccountRestrictions);
            this.Controls.Add(this.panelIndex);
            this.Controls.Add(this.StatusBar);
            this.Name = "PortfolioWindow";
            this.Text = "Portfolio";
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            this.panelAccountRestrictions.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
