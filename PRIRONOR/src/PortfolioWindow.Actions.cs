/*
 * Handles the portfolio window's ribbon and shortcut actions, printing, layout save and restore,
 * caption updates and backfill requests, mostly by passing work to QuoteGrid or, when it has
 * focus, the index panel. GetParams builds an MTLayoutPortfolio from the base and grid parameters
 * and then adds window and scan state. SetParams applies a layout in the reverse order (base, then
 * grid, then window fields), then makes sure a portfolio exists and subscribes to its
 * ItemsChanged. Backfill decides which symbols go to the portfolio streamer and which to the index
 * panel streamer, and _backfill resolves one source and streamer and sends each symbol to it. Menu
 * actions go to QuoteGrid first, are handled here only if the grid declines, and then go on to the
 * base window.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Config;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public partial class PortfolioWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        #region Form Events ...

        /// <summary>
        /// Inserts an option symbol picked in the option chain directly after the item in the
        /// selected grid row. The row index is walked back to a symbol row so a real PortItem can
        /// be used as the sibling. If no usable row is found, the sibling stays null. Any failure
        /// is logged and is not shown to the user.
        /// </summary>
        void OptionChainAddSymbol(string optionSymbol, DialogResult dlgResult)
        {
            // A blank symbol or a cancelled dialog adds nothing; None and Abort are ignored in the
            // switch below, so only the remaining results insert.
            if (string.IsNullOrWhiteSpace(optionSymbol) || dlgResult == DialogResult.Cancel)
                return;

            switch (dlgResult)
            {
                case DialogResult.None:
                case DialogResult.Abort:
                    break;

                default:
                    //add symbol after selected
                    try
                    {
                        PortItem siblingItem = null;
                        // The row above the current one is the row to insert after. For example,
                        // with Grid.Row = 5 and no subtotals, r = 4 and row 4's item becomes the
                        // sibling; with Grid.Row = 1, r = 0 and becomes -1.
                        int r = Grid.Row - 1;   //add after this row
                        // With subtotals drawn above the data, the first rows are subtotal rows,
                        // so r <= 2 means there is no symbol row to follow. A non-symbol row is
                        // replaced by the index taken from the node of the row above it.
                        if (Grid.SubtotalPosition == C1.Win.C1FlexGrid.SubtotalPositionEnum.AboveData)
                        {   //0 = subtotal row
                            if (r <= 2)
                                r = -1;
                            else if (!QuoteGrid.IsSymbolRow(Grid.Rows[r]))  //check last on same element
                                r = Grid.Rows[r - 1].Node.Row.Index;
                        }
                        else
                        {
                            if (r <= 0)
                                r = -1;
                        }
                        // A positive r is needed and the row must carry a QuoteRowManager;
                        // otherwise siblingItem stays null when InsertSymbols is called.
                        if (r > 0)
                        {
                            QuoteRowManager qrm = Grid.Rows[r].UserData as QuoteRowManager;
                            if (qrm != null)
                                siblingItem = qrm.PortItemSymbol;
                        }

                        // Set just before the insert so that QuoteGrid restores the selection by
                        // absolute position after the rows are rebuilt.
                        QuoteGrid.RestoreSelectionAbsolute = true;
                        Portfolio.InsertSymbols(optionSymbol, siblingItem, true);
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens the tile template picker near the mouse, offset 25 pixels left and 15 down, with
        /// the current display type preselected.
        /// </summary>
        private void ribDisplayType_DropDown(object sender, EventArgs e)
        {
            Point pos = Control.MousePosition;
            pos.X -= 25;
            pos.Y += 15;

            // The picker calls back with the chosen type. The change is posted to the UI thread,
            // and it is dropped if the window closed or was disposed before the post ran.
            Action<BaseQuoteGridDisplayType> action = (BaseQuoteGridDisplayType value) =>
            {
                UIPost((a) =>
                {
                    if (IsClosed || IsDisposed) return;
                    QuoteGrid.SetDisplayType(value, true);
                });
            };
            QuoteTileTemplateSelector.GetTileTemplate(this, pos, QuoteGrid.DisplayType, false, action);
        }

        private void ribCbColorByChange_Click(object sender, EventArgs e)
        {
            // The flag alone does not repaint, so the current color scheme ID is applied again
            // after it changes.
            QuoteGrid.TileBackgroundBasedOnChange = ribCbTileDynamicColors.Checked;
            QuoteGrid.SetColorScheme(Grid.ColorSchemeID);
        }

        private void ribCbShowStatusBar_Click(object sender, EventArgs e)
        {
            ShowStatusBar = ribCbShowStatusBar.Checked;
            StatusBar.Visible = ShowStatusBar;
        }

        /// <summary>
        /// The total row is part of the row set, so the rows are repopulated after the flag
        /// changes.
        /// </summary>
        private void ribCbShowTotalRow_Click(object sender, EventArgs e)
        {
            QuoteGrid.ShowTotalRow = ribCbShowTotalRow.Checked;
            QuoteGrid.PopulateRowsAsync();
        }

        private void ribTESTResetValues_Click(object sender, EventArgs e)
        {
            ResetPortValues();
        }
        /// <summary>
        /// Resets every priced position of a PortfolioSimple so that its quantity is worth 1000 at
        /// the last price, and sets its paid price to that last price. For example, Last = 250
        /// gives QTY = 1000 / 250 = 4 and Paid = 250. Cash rows, separators and symbols with no
        /// positive last price are left as they are. Any other portfolio type returns at once.
        /// </summary>
        private void ResetPortValues()
        {
            if (!(Portfolio is PortfolioSimple)) return;
            // The consolidate setting is saved here and turned off while the items are read and
            // written. The finally block restores it even if SetSymbols throws.
            bool consoldateValue = (Portfolio as PortfolioSimple).Consolidate;

            try
            {
                (Portfolio as PortfolioSimple).Consolidate = false;
                var items = Portfolio.GetSymbols(false);

                foreach (PortItem item in items)
                {
                    if (item.IsCash || item.IsSeparator) continue;

                    SymbolData sd = SData.Current.FindSymbolItem(item.Symbol, true);
                    if (sd != null && sd.Last > 0)
                    {
                        item.QTY = 1000 / sd.Last;
                        item.Paid = sd.Last;
                    }
                }

                // An empty list is not written back.
                if (items.Count > 0) Portfolio.SetSymbols(items, true);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers in this window, this error is shown to the user as
                // well as recorded.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
            finally
            {
                (Portfolio as PortfolioSimple).Consolidate = consoldateValue;
            }
        }
        #endregion


        #region Public  ...
        #region Printing ...
        public override bool AllowPrint
        {
            get
            {
                return true;
            }
        }

        public override string PrintPreviewType
        {
            get
            {
                return "PORT";
            }
        }

        /// <summary>
        /// Swaps in the color scheme stored under "PRINT" for rendering, then puts back the scheme
        /// whose ID was saved beforehand. The ribbon's portfolio name goes into the title.
        /// </summary>
        public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
        {
            string originalID = Grid.ColorSchemeID;
            QuoteGrid.Grid.CurrentColorScheme = MTSettings.CurrentApp.ColorSchemes["PRINT"];
            bool retVal = MTPrintPreview.RenderPortfolioWindow(this, "Portfolio: " + ribCmbPortfolios.Text, QuoteGrid, printDoc, 8f, progressWin, cancelToken);
            QuoteGrid.Grid.CurrentColorScheme = MTSettings.CurrentApp.ColorSchemes[originalID];

            return retVal;
        }
        #endregion


        #region MiscTests ...
        /// <summary>
        /// Writes each portfolio item's symbol and Pos to the trace output under the "~INF~"
        /// category. It returns quietly when the grid has no portfolio.
        /// </summary>
        void LOG_ShowPositions()
        {
            try
            {
                var portfolio = QuoteGrid.Portfolio;  //IF USING NEW QUOTEGRID APP IN ONE MONITOR, NEED TO CHECK IF NULL
                if (portfolio == null) return;
                List<PortItem> symbols = portfolio.GetSymbols(false);
                StringBuilder sb = new StringBuilder();
                foreach (PortItem item in symbols)
                {
                    sb.AppendLine(string.Format("\tS: {0} \tPos={1}", item.Symbol, item.Pos));
                }
                Trace.WriteLine(string.Format("PORT ITEMS: \r\n{0}", sb), "~INF~");
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }
        /// <summary>
        /// Times two BufferQueue setups over the same rows. In the first, a plain queue is kept
        /// free of duplicates by calling Contains before each enqueue. In the second, the queue is
        /// built unique and keyed by ItemID, so items are enqueued without that check.
        /// </summary>
        private void TEST_performance()
        {
            List<QuoteRowManager> symbolQRMs = Grid.Rows.Cast<C1.Win.C1FlexGrid.Row>().Where(r => r.UserData is QuoteRowManager).Select(r => (QuoteRowManager)r.UserData).ToList();
            int loopCount = 200;
            #region QueueTest(bool testType) ...
            // Declared before the lambda and assigned afterwards. The lambda captures the
            // variable, so each QueueTest call uses whichever queue was assigned last.
            BufferQueue<RowUpdateQueueItem> RowUpdateQueue = null;
            Action<bool> QueueTest = (testType) =>  // TRUE USING NEW; FALSE USING OLD ...
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                int cnt = symbolQRMs.Count, mdlPos = 3100;
                for (int loop = 0; loop < loopCount; loop++)
                {
                    RowUpdateQueue.Clear();

                    // Pre-seeds every 3100th row before each pass. With 7000 rows the limit is
                    // 7000 - 3100 = 3900, so only rows 0 and 3100 are seeded; with 3100 rows or
                    // fewer, nothing is seeded.
                    for (int i = 0; i < cnt - mdlPos; i += mdlPos)
                        RowUpdateQueue.Enqueue(new RowUpdateQueueItem(symbolQRMs[i].GridSymbol.ItemID, symbolQRMs[i]));

                    foreach (var item in symbolQRMs)
                    {
                        // In the unique-queue run (true), the Contains scan is skipped and
                        // duplicates are left to the queue itself.
                        if (testType || !RowUpdateQueue.Contains(X => X.ItemID.Equals(item.GridSymbol.ItemID)))
                        {
                            RowUpdateQueue.Enqueue(new RowUpdateQueueItem(item.GridSymbol.ItemID, item));
                            // An extra dequeue when the count is even, plus the one below for
                            // every row, keeps the queue draining while it is filled.
                            if (RowUpdateQueue.Count % 2 == 0)
                            {
                                RowUpdateQueueItem rqi = RowUpdateQueue.DequeueOne();
                            }
                        }
                        RowUpdateQueueItem rqiZ = RowUpdateQueue.DequeueOne();
                    }
                }
                stopWatch.Stop();
                // The timing line is written only at logging level 10. It includes how many items
                // were left in the queue.
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("PERFORMANCE TEST {0}: ={1} loopCount={2}, symbolQRMs.Count={3}, REMAINING={4}", testType, stopWatch.ElapsedMilliseconds, loopCount, symbolQRMs.Count, RowUpdateQueue.Count), "~INF~");
            };
            #endregion
            RowUpdateQueue = new BufferQueue<RowUpdateQueueItem>(size: 250);
            QueueTest(false);
            RowUpdateQueue = new BufferQueue<RowUpdateQueueItem>(isUnique: true, getKeyHandler: (x) => x.ItemID, size: 250);
            QueueTest(true);
        }
        #endregion

        public override int DisplayGroup { get { return 20; } }
        #endregion


        #region Layout ...
        /// <summary>
        /// Starts from the base layout, adds the grid's parameters through QuoteGrid.GetParams, and
        /// then adds window-level display, index panel and scan settings.
        /// </summary>
        protected override MTLayoutBase GetParams()
        {
            MTLayoutPortfolio layout = (MTLayoutPortfolio)QuoteGrid.GetParams((MTLayoutPortfolio)base.GetParams());
            layout.ColorSchemeID = Grid.ColorSchemeID;
            layout.ShowStatusBar = ShowStatusBar;
            layout.FlipSeconds = FlipSeconds;
            layout.FlipColor = FlipColor;
            layout.ShowTotalRow = QuoteGrid.ShowTotalRow;
            layout.ShowIndexPanel = ShowIndexPanel;
            // The live index panel's layout, when the panel exists, replaces the stored
            // IndexPanelLayout before it is saved, so the saved copy matches what is on screen.
            if (_indexPanelUC != null)
                IndexPanelLayout = _indexPanelUC.LayoutParams;
            layout.IndexPanelLayout = IndexPanelLayout;
            layout.IndexFontSizeIncrease = IndexFontSizeIncrease;

            // The scan state is saved as a fresh MTLayoutScan with its own copy of the chart
            // frequency. IsStarted is true only when the scan manager is initialized, started and
            // not paused.
            layout.ScanInfo = new MTLayoutScan() {
                ScanID = CurrentScanID,
                ScanDisplayType = _scanDisplayType,
                AutoBackfill = ScanAutoBackfill,
                AutoRestart = ScanAutoRestart,
                IsHistorical = ScanHistorical,
                IsHA = ScanHA,
                
                ScanChartFreq = ScanChartFreq.Copy(),
                ShowExtendedHours = ScanShowExtendedHours,
                IsStarted = QuoteGrid.ScanManagerInitialized && QuoteGrid.ScanManager.IsStarted && !QuoteGrid.ScanManager.IsPaused };
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("PORTFOLIO.GetParams - SCAN settings: IsStarted={1}, ScanMInitialized={2}, ScanM.IsStarted={3}, ScanM.DisplayType={4}, Paused={5}  FOR: WinID={0} : {6}", 
                    WinID, layout.ScanInfo.IsStarted, QuoteGrid.ScanManagerInitialized, QuoteGrid.ScanManager.IsStarted, QuoteGrid.ScanManager.DisplayType, QuoteGrid.ScanManager.IsPaused, SafeText), "~INF~");
            layout.ScanInfo.SetScanParams(ScanIndValues);

            // The live selection is read only when InitSettingsFirstUse is false. SetParams sets
            // that flag, and while it is set the layout keeps whatever selection fields the base
            // and grid calls produced.
            if (!InitSettingsFirstUse)
            {
                try
                {
                    InitSelTopIndex = Grid.Selection.TopRow;
                    InitSelBottomIndex = Grid.Selection.BottomRow;

                    InitSelTopItemID = null;
                    InitSelBottomItemID = null;
                    InitScrollPosition = Grid.ScrollPosition;

                    // Index 0 and rows without a QuoteRowManager leave the item ID null. Both the
                    // row index and the ItemID of the top and bottom rows are saved.
                    if (InitSelTopIndex > 0 && Grid.Rows[InitSelTopIndex].UserData is QuoteRowManager)
                    { InitSelTopItemID = (Grid.Rows[InitSelTopIndex].UserData as QuoteRowManager).GridSymbol.ItemID; }
                    if (InitSelBottomIndex > 0 && Grid.Rows[InitSelBottomIndex].UserData is QuoteRowManager)
                    { InitSelBottomItemID = (Grid.Rows[InitSelBottomIndex].UserData as QuoteRowManager).GridSymbol.ItemID; }

                    layout.InitSelTopIndex = InitSelTopIndex;
                    layout.InitSelBottomIndex = InitSelBottomIndex;
                    layout.InitSelTopItemID = InitSelTopItemID;
                    layout.InitSelBottomItemID = InitSelBottomItemID;
                    layout.InitScrollPosition = InitScrollPosition;
                }
                catch (Exception ex)
                {
                    // A failure here costs only the saved selection, so it is logged at low
                    // severity and the layout is still returned.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "low importance. probably repopulating at the same time");
                }
            }

            return layout;
        }

        /// <summary>
        /// Applies a saved layout to the window and returns the layout object it actually used,
        /// which may be a new MTLayoutPortfolio wrapped around a base layout.
        /// </summary>
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            MTLayoutBase layout;

            if (value is MTLayoutPortfolio)
            {
                MTLayoutPortfolio portLayout = value as MTLayoutPortfolio;
                // A pending display type reset is applied to the portfolio registered under the
                // layout's StrSymbol. It is then cleared, so it takes effect only once.
                if (portLayout.layoutResetPortDisplayType.HasValue)
                {
                    PortfolioBase port = MTSettings.Portfolios[portLayout.StrSymbol];
                    if (port != null)
                        port.DisplayType = portLayout.layoutResetPortDisplayType.Value;
                    portLayout.layoutResetPortDisplayType = null;
                }
            }

            // The base applies its part first, and the grid then applies its own part to the
            // result; the window fields below are read from what the grid returns.
            layout = QuoteGrid.SetParams(base.SetParams(value), false);
            if (layout is MTLayoutPortfolio)
            {
                MTLayoutPortfolio portLayout = layout as MTLayoutPortfolio;
                ShowStatusBar = portLayout.ShowStatusBar;
                FlipSeconds = portLayout.FlipSeconds;
                FlipColor = portLayout.FlipColor;
                QuoteGrid.ShowTotalRow = portLayout.ShowTotalRow;
                ShowIndexPanel = portLayout.ShowIndexPanel;
                IndexPanelLayout = portLayout.IndexPanelLayout;
                IndexFontSizeIncrease = portLayout.IndexFontSizeIncrease;
                
                InitSelTopIndex = portLayout.InitSelTopIndex;
                InitSelBottomIndex = portLayout.InitSelBottomIndex;
                InitSelTopItemID = portLayout.InitSelTopItemID;
                InitSelBottomItemID = portLayout.InitSelBottomItemID;
                InitScrollPosition = portLayout.InitScrollPosition;

                // Marks the restored selection and scroll values as not yet used, which stops
                // GetParams from overwriting them with the live grid state.
                InitSettingsFirstUse = true;
                if (portLayout.ScanInfo != null)
                {
                    // A running scan is stopped before the scan ID and parameters are replaced.
                    // ScanLastWasStarted keeps the saved running state.
                    if (QuoteGrid.ScanManager.IsStarted)
                        QuoteGrid.ScanManager.Stop();

                    CurrentScanID = portLayout.ScanInfo.ScanID;
                    //ScanIndValues
                    if (portLayout.ScanInfo.ScanParams != null && portLayout.ScanInfo.ScanParams.Count > 0)
                        ScanIndValues = (Charting.IndParamValueCollection)ObjectUtil.DeepClone(portLayout.ScanInfo.ScanParams);
                    else
                        ScanIndValues = null;
                    _scanDisplayType = portLayout.ScanInfo.ScanDisplayType;
                    ScanAutoBackfill = portLayout.ScanInfo.AutoBackfill;
                    ScanAutoRestart = portLayout.ScanInfo.AutoRestart;
                    ScanHistorical = portLayout.ScanInfo.IsHistorical;
                    ScanHA = portLayout.ScanInfo.IsHA;
                    ScanChartFreq = portLayout.ScanInfo.ScanChartFreq.Copy();
                    ScanShowExtendedHours = portLayout.ScanInfo.ShowExtendedHours;
                    ScanLastWasStarted = portLayout.ScanInfo.IsStarted;
                }
            }
            else if (layout != null)
            { //NEW QUOTEGRID SHARABLEOBJECT CAN FORCE TO BASE OBJECT
                // A layout that is not a portfolio layout is wrapped, and the portfolio fields are
                // filled from the window's current state, the same way GetParams fills them. The
                // selection fields are not filled.
                MTLayoutPortfolio portLayout = new MTLayoutPortfolio(layout);
                layout = portLayout;

                portLayout.ColorSchemeID = Grid.ColorSchemeID;
                portLayout.ShowStatusBar = ShowStatusBar;
                portLayout.FlipSeconds = FlipSeconds;
                portLayout.FlipColor = FlipColor;
                portLayout.ShowTotalRow = QuoteGrid.ShowTotalRow;

                portLayout.ShowIndexPanel = ShowIndexPanel;
                portLayout.IndexPanelLayout = IndexPanelLayout;
                portLayout.IndexFontSizeIncrease = IndexFontSizeIncrease;

                portLayout.ScanInfo = new MTLayoutScan()
                {
                    ScanID = CurrentScanID,
                    ScanDisplayType = _scanDisplayType,
                    AutoBackfill = ScanAutoBackfill,
                    AutoRestart = ScanAutoRestart,
                    IsHistorical = ScanHistorical,
                    IsHA = ScanHA,
                    ScanChartFreq = ScanChartFreq.Copy(),
                    ShowExtendedHours = ScanShowExtendedHours,
                    IsStarted = QuoteGrid.ScanManagerInitialized && QuoteGrid.ScanManager.IsStarted && !QuoteGrid.ScanManager.IsPaused
                };

                // Empty or missing scan parameters are saved as null rather than as an empty
                // collection.
                if(ScanIndValues!= null && ScanIndValues.Count >0)
                    portLayout.ScanInfo.SetScanParams(ScanIndValues);
                else
                    portLayout.ScanInfo.ScanParams = null;
            } 
            
                

            // The grid always ends up with a portfolio: a new empty PortfolioSimple is set when
            // none is loaded, before ItemsChanged is subscribed.
            if (Portfolio == null)
            {
                QuoteGrid.SetPortfolio(new PortfolioSimple());
            }
            Portfolio.ItemsChanged += Portfolio_ItemsChanged;

            return layout;
        }

        /// <summary>
        /// Gives the base class an empty portfolio layout to fill, so saved layouts of this window
        /// are MTLayoutPortfolio objects.
        /// </summary>
        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutPortfolio();
        }

        /// <summary>
        /// Builds the title from the grid's caption, a fixed application name, the local date and
        /// time of the grid's last update, and the help hint. Text is assigned only when the result
        /// differs from the previous caption.
        /// </summary>
        public override void _setCaption()
        {
            // LastUpdated is converted from UTC to local time. TimeConvertIndex is passed by
            // reference and may be updated by the converter.
            var gridTime = QuoteGrid.TimeConvert.UTCToLocal(QuoteGrid.LastUpdated, ref QuoteGrid.TimeConvertIndex);
            string newCaption = null;
            bool suspendLayout = true;

            // The application culture is set on the current thread before the date and time are
            // formatted, and it stays set on that thread afterwards.
            System.Threading.Thread.CurrentThread.CurrentCulture = MTSettings.AppCulture;
            // Themed windows show the short time format; other windows show the long one.
            newCaption = string.Format("{0} - {1} - ({2} {3}) ({4})"
                , QuoteGrid.LastCaption
                , "ChartPattern Trader"
                , gridTime.ToString(MTSettings.DateFormat)
                , gridTime.ToString(IsThemed ? MTSettings.ShortTimeFormat : MTSettings.LongTimeFormat)
                , Properties.Resources.F1ForHelp);

            if (lastCaption != newCaption)
            {
                lastCaption = newCaption;
                // Layout is suspended around the Text change and resumed without forcing a layout
                // pass.
                if (suspendLayout) SuspendLayout();
                Text = newCaption;
                if (suspendLayout) ResumeLayout(false);
            }
        }

        /// <summary>
        /// Routes a backfill request to the portfolio grid's streamer, the index panel's streamer,
        /// or both. With no symbol, or with the window's own symbol, both lists are sent in full.
        /// Any other symbol is sent alone: to the portfolio if the grid holds it, otherwise to the
        /// index panel. For example, a symbol found in the grid list goes only to
        /// QuoteGrid.StreamerID as a one-item list.
        /// </summary>
        public override void Backfill(string SourceID, StreamerSymbolSubType type = StreamerSymbolSubType.Backfill, string Symbol = null, string SymbolAs = null, bool IsAuto = false)
        {
            if (string.IsNullOrWhiteSpace(Symbol)) Symbol = StrSymbol;

            bool sendPortfolio = false;
            bool sendIndexPanel = false;
            bool rowSelected = false;
            List<PortItem> symbols = QuoteGrid.GetSymbolList(true);
            if (Symbol == StrSymbol)
            {
                sendPortfolio = true;
                sendIndexPanel = true;
            }
            else
            {
                rowSelected = true;
                if (symbols.Exists(X => X.Symbol == Symbol)) //portfolio
                    sendPortfolio = true;
                else //index panel
                    sendIndexPanel = true;
                symbols = new List<PortItem>();
                symbols.Add(new PortItem(Symbol));
            }
            if (sendPortfolio) _backfill(SourceID, type, symbols, QuoteGrid.StreamerID, IsAuto);
            // When a single row was chosen, the index panel gets that one-item list; otherwise it
            // gets its own full symbol list, not the portfolio's.
            if (sendIndexPanel && _indexPanelUC != null)
            {
                if (rowSelected)
                    _backfill(SourceID, type, symbols, _indexPanelUC.StreamerID, IsAuto);
                else
                {
                    symbols = _indexPanelUC.GetSymbolList(false);
                    _backfill(SourceID, type, symbols, _indexPanelUC.StreamerID, IsAuto);
                }
            }
        }
        /// <summary>
        /// Resolves the backfill source from the first item that yields one, and gets and starts
        /// that source's streamer. Each non-node item is then sent to it. Until a source and a
        /// streamer are found, items are skipped. The source is never re-resolved once one is
        /// found.
        /// </summary>
        public void _backfill(string SourceID, StreamerSymbolSubType type, List<PortItem> symbols, string currentStreamerID, bool IsAuto = false)
        {
            string actualBackfillSource = null; Streamer.Streamer streamer = null;
            foreach (PortItem item in symbols)
            {
                if (item is PortNodeItem) continue;

                if (string.IsNullOrWhiteSpace(actualBackfillSource))
                {
                    // A prompt is allowed only for manual requests; automatic requests skip items
                    // silently when no source is found.
                    if ((actualBackfillSource = GetBFSource(SourceID, type, item.Symbol, currentStreamerID, promptIfNotFound: !IsAuto)) == null)
                        continue;
                }
                if (streamer == null)
                {
                    streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(actualBackfillSource);
                    if (streamer != null)
                    {
                        streamer.Start(false);
                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("{0} Request for Symbol={1}  SymbolAs={2} Source={3} by {4}:{5}", type, item.Symbol, item.Symbol, SourceID, GetType().Name, SafeText), "~INF~");
                    }
                    else
                        continue;  //not an allowed source, or a valid one
                }

                // Manual requests first clear the stored backfill date markers on real symbols;
                // portfolio, cash and separator entries are left alone. RangeBars, Backfill and
                // OptionChain reset both bar dates to DateTime.MinValue. HistBackfill resets only
                // its own marker to 0, and other types change nothing.
                if (!IsAuto)
                {
                    SymbolData sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(item.Symbol, true);
                    if (sd != null && !sd.IsPortfolio && !sd.IsCash && !sd.IsSeparator)
                    {
                        switch(type)
                        {
                            case StreamerSymbolSubType.RangeBars:
                            case StreamerSymbolSubType.Backfill:
                            case StreamerSymbolSubType.OptionChain:
                                sd.LastBackfillDataDate = DateTime.MinValue;
                                sd.FirstBackfillDataDate = DateTime.MinValue;
                                break;
                            case StreamerSymbolSubType.HistBackfill:
                                sd.LastHistBackfillDataDate = 0;
                                break;
                        }
                    }
                }

                streamer.Backfill(item.Symbol, type);
            }
        }
        #endregion

        #region MTContentWindow Shortcut Implementation ...
        //getActive grid for other functions besides this one etc ...
        public override List<MTSymbol> MainActionSymbols
        {
            get 
            {
                return GetActiveGrid().MainActionSymbols;
            }
        }
        /// <summary>
        /// Picks the index panel when it has focus and exists, otherwise the portfolio grid, and
        /// caches the choice in _activeGrid. Shortcut symbols, popup exclusions and popup menu
        /// items all follow this choice.
        /// </summary>
        BaseQuoteGridUC GetActiveGrid()
        {
            if (ActiveControl == _indexPanelUC && _indexPanelUC != null)
                _activeGrid = _indexPanelUC;
            else
                _activeGrid = QuoteGrid;

            return _activeGrid;
        }
        
        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get 
            { 
                return GetActiveGrid().MainPopupMenuExcludeItems;
            }
        }
        /// <summary>
        /// The base window adds its items first and the active grid adds its own after them. Any
        /// error is logged and leaves the menu partly filled.
        /// </summary>
        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
        {
            try
            {
                base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
                GetActiveGrid().PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        #endregion

        #region Main Action Shortcuts ...
        /// <summary>
        /// Any key with a mapped action, and the Apps key, moves focus to QuoteGrid before the base
        /// handles it. As a result, GetActiveGrid then returns the portfolio grid rather than the
        /// index panel.
        /// </summary>
        protected override bool ProcessMainActionShortcuts(Keys keyData, bool CheckingOnly = false, string ForceHotkey = null, Charting.HotkeyPassedVars PassedVars = null)
        {
            //new grid changing control, problem only when clicking on menubar
            if (keyData == Keys.Apps || (MTShortcuts.Action.None != MTSettings.KeyboardShortcuts.GetKeyAction(ShortcutSections, keyData)))
                ActiveControl = QuoteGrid;
            
            return base.ProcessMainActionShortcuts(keyData, CheckingOnly, ForceHotkey, PassedVars);
        }

        /// <summary>
        /// QuoteGrid gets the first chance and ends handling by returning true. Otherwise the
        /// window handles the actions below, and the base's result is returned in every remaining
        /// case.
        /// </summary>
        public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            if (QuoteGrid.MenuAction(menuAction, Symbols)) return true;

            switch (menuAction)
            {
                case MTShortcuts.Action.Many_ChangeSource:
                    // If the owner-drawn source combo does not open, the ribbon is switched to the
                    // main tab and back, and the open is tried again.
                    ribCmbSource.DroppedDown = true;
                    //FOR OWNER DRAWN
                    if (!ribCmbSource.DroppedDown)
                    {
                        var curTab = this.Ribbon.SelectedTab;
                        Ribbon.SelectedTab = ribbonTabMain;
                        Ribbon.SelectedTab = curTab;
                        ribCmbSource.DroppedDown = true;
                    }
                    break;
                case MTShortcuts.Action.Many_ToggleStreamer:
                    //ribbon doesn't follow streamer, but button may be hidden if tradingview graph
                    if (ribToggleStart.Visible)
                    {
                        // The button is flipped first because the click handler reads its Pressed
                        // state; nothing happens while the button is hidden.
                        ribToggleStart.Pressed = !ribToggleStart.Pressed;
                        ribToggleStart_Click(ribToggleStart, new EventArgs());
                    }
                    break;
                case MTShortcuts.Action.Many_ManualRefresh:
                    if (ribBtManualRefresh.Visible)
                    {
                        ribBtManualRefresh_Click(ribBtManualRefresh, new EventArgs());
                    }
                    break;
                case MTShortcuts.Action.Port_HistBackfillAll:
                    // No symbol is passed, so Backfill uses the window's own symbol and sends both
                    // the portfolio and the index panel lists without prompting.
                    Backfill(SourceID: MTSettings.DefaultHistBackfillSourceID, type: StreamerSymbolSubType.HistBackfill, IsAuto: true);
                    break;
                case MTShortcuts.Action.Port_BackfillAll:
                    Backfill(SourceID: MTSettings.DefaultBackfillSourceID, type: MTSettings.DefaultBackfillType, IsAuto: true);
                    break;
                case MTShortcuts.Action.Port_Insert:
                    AddSymbols(null);
                    break;
                case MTShortcuts.Action.Port_Delete:
                    DeleteSymbols();
                    break;
                case MTShortcuts.Action.Port_ColumnChooser:
                    QuoteGrid.ShowColumnChooser();
                    break;
                case MTShortcuts.Action.Port_IndexPanelShowHide:
                    // The checkbox is flipped before it is applied so the ribbon and the panel
                    // agree. Colors are repopulated only when the panel is being shown.
                    ribCbShowIndexPanel.Checked = !ribCbShowIndexPanel.Checked;
                    SetShowIndexPanel(ribCbShowIndexPanel.Checked);
                    if(ribCbShowIndexPanel.Checked) PopulateColors(ribIndColors);
                    break;
            }
            return base.MainAction(menuAction, Symbols);
        }

        #endregion


        #region Custom Drawing ...
        /// <summary>
        /// Blanks the cell text of placeholder rows whose symbol is "---." or "BLANK", and returns
        /// true only in that case. Fixed rows and rows without a QuoteRowManager return false and
        /// are left unchanged.
        /// </summary>
        protected bool _ownerDrawCell(object sender, C1.Win.C1FlexGrid.OwnerDrawCellEventArgs e)
        {
            QuoteRowManager rqm = Grid.Rows[e.Row].UserData as QuoteRowManager;
            if (e.Row < Grid.Rows.Fixed || rqm == null)
            {   //only row 
                return false;
            }
            else
            {
                switch (rqm.mtSymbol.Symbol)
                {
                    case "---.":
                    case "BLANK":
                        e.Text = "";
                        return true;
                }
            }
            return false;
        }
        #endregion
    }
}
