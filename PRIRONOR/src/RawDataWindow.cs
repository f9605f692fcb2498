/*
 * Shows one symbol's tick stream in a virtual grid with the newest tick in the top data row, and
 * lets the user copy, delete and step through it by day or by hour. Populate subscribes to the
 * symbol's data and spike-filter events, builds a VirtualTicks source wrapped in a
 * TickFilterDeleted (or TickFilterTrades) filter, and sizes the grid to the filter's count. Cells
 * are never stored: OwnerDrawCell maps each grid row to a filter index and formats text and
 * highlight styles on the fly. GetFilterRow and GetGridRow use the same reversing formula, and
 * every lookup from selection, clipboard, delete and scrolling goes through them.
 */
#undef TRACETIME
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Linq;

using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1Themes;
using C1.Win.C1SuperTooltip;

using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.TaskDialog;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;




namespace PRIRONOR
{
    /// <summary>
    /// Raw tick window. The grid holds no cell values; its row count is kept at Rows.Fixed plus
    /// Filter.Count, and all content comes from Filter during owner drawing.
    /// </summary>
    class RawDataWindow : RawDataWindowBase
    {

        /// <summary>
        /// Raw data windows always offer printing.
        /// </summary>
        public override bool AllowPrint
        {
            get { return true; }
        }


        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();
        }


        /// <summary>
        /// The parameterless form passes a null layout, which skips SetParams and OnLayoutLoaded
        /// and only sets up theme handling.
        /// </summary>
        public RawDataWindow() : this(null)
        {
        }


        /// <summary>
        /// True while Populate is rebuilding the data source; OwnerDrawCell skips normal cells
        /// during that time so it does not read a half-built Filter.
        /// </summary>
        private bool InPopulate = false;
        /// <summary>
        /// Remembers whether the previous Populate succeeded, so that only a second consecutive
        /// failure is also written to the log.
        /// </summary>
        private bool lastPopulateSuccess = true;
       

        /// <summary>
        /// Strikeout style applied to ticks the spike filter has flagged; rebuilt by SetColorScheme
        /// whenever the color scheme changes.
        /// </summary>
        public CellStyle StyleFiltered = null;

        /// <summary>
        /// Re-entrancy guard for OwnerDrawCell; it is set on entry and cleared in its finally
        /// block, so a nested draw request returns false at once.
        /// </summary>
        private bool InOwnerDrawCell = false;

      
        /// <summary>
        /// Tick source and the filter over it; both are replaced together on each Populate, and
        /// DataSourceExists reports true only when both are set.
        /// </summary>
        protected VirtualTicks dataSource = null;
        protected TickFilterDeleted Filter = null;

        /// <summary>
        /// Number formats used for prices and volumes; UpdateDisplayFormats swaps them between the
        /// crypto and the column-defined formats.
        /// </summary>
        private string PriceFormat = MTSettings.PriceFormat;
        private string VolFormat = MTSettings.QuantityFormat;

        /// <summary>
        /// With a layout, the saved parameters are applied before theme handling starts and
        /// InitSetParamsDone is set. OnLayoutLoaded runs here only when the application is not in
        /// the middle of reloading a whole layout.
        /// </summary>
        public RawDataWindow(MTLayoutBase _layout) : base(_layout)
        {

            this.ShowTranslucency = true;

            allColumns = new MTColumns(MTColumnListType.RawData);


            // Setup Backfill filtering
            ActiveBackfillSubType = StreamerSymbolSubType.RawData;
            
           

            // The window subscribes to the shared time-frame change event; OnFormClosed removes
            // the handler again, which works because delegate equality compares target and method,
            // not the delegate instance.
            MTSettings.TimeFramesChanged += new System.ComponentModel.PropertyChangedEventHandler(MTSettings_TimeFramesChanged);

            // The bid/ask separator and intraday highlight ribbon entries are only meaningful for
            // tick data, so this window turns them on.
            this.ribHighlightHi_BidAskSeparator.Visible = true;
            this.ribHighlightHi_BidAskIntaday.Visible = true;

            this.ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.RawData };

            if (_layout != null)
            {
                _layoutParams = SetParams(_layout, true);
                InitThemeHandling();
                InitSetParamsDone = true;
                if (!MTSettings.CurrentApp.InLayoutReload)
                    OnLayoutLoaded();
            }
            else
                InitThemeHandling();
        }

        /// <summary>
        /// When session definitions change, the filter's cached day offsets are dropped; nothing
        /// happens before the first Populate has created a filter.
        /// </summary>
        private void MTSettings_TimeFramesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Filter == null)
                return;
            Filter.Offsets = null;
            Filter.Update(SymbolDataChangeType.HolidaysUpdated); // Force filter to re-create Offsets at next Populate();
        }

        #region standard DataWindow Method Overrides


        public override string DisplayType
        {
            get
            {
                return "Raw Data";
            }
        }

        public override int DisplayGroup { get { return 30; } }

        /// <summary>
        /// Builds a new list on each call so callers may change it freely; the raw-data and
        /// historical-data actions are removed from this window's popup menu.
        /// </summary>
        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                List<MTShortcuts.Action> excludeItems = new List<MTShortcuts.Action>();
                excludeItems.Add(MTShortcuts.Action.Global_RawData);
                excludeItems.Add(MTShortcuts.Action.Global_HistData);
                return excludeItems;
            }
        }


        /// <summary>
        /// The caption format is looked up as a translated string, with "{0} Raw Data" as its
        /// fallback, and the symbol's display name fills the placeholder.
        /// </summary>
        public override void _setCaption()
        {
            Text = string.Format(MTTranslate.Main.GetMiscString("RAWDATACAPTION", "{0} Raw Data", true), Symbol.DisplaySymbol);
        }


        /// <summary>
        /// Produces text for the clipboard with a fixed six-column layout (date, time, price, bid,
        /// ask, volume), whatever columns are visible. It returns null when there are no data rows
        /// or no columns, or when any row in the range has no filter entry.
        /// </summary>
        protected override string CopyText(string separator, bool onlySelected, bool includeHeaders)
        {
            if (Grid.Rows.Count <= Grid.Rows.Fixed || Grid.Cols.Count == 0)
                return null;

            // An empty or null separator falls back to a tab, giving tab-separated output.
            if (separator == null || separator == "")
                separator = "\t";

            // The whole build is tried at most twice: the first exception is swallowed and the
            // loop starts over; a second one is rethrown through ExceptionDispatchInfo so its
            // original stack trace is kept.
            var AlreadyFailed = false;
            var resp = (string)null;
            while (true)
            {
                try
                {
                    var ret = new StringBuilder();
                    if (includeHeaders)
                    {
                        ret.AppendFormat("Date{0}Time{0}Price{0}Bid{0}Ask{0}Volume\r\n", separator);
                    }
 
                    // Without onlySelected the range covers every data row in column 0; only its
                    // row bounds are used, so the column choice does not matter. Rows are emitted
                    // in grid order, newest first.
                    var rng = onlySelected ? Grid.Selection : Grid.GetCellRange(Grid.Rows.Fixed, 0, Grid.Rows.Count - 1, 0); 
                    int dataIndex = -1;

                    for (int r = rng.TopRow; r <= rng.BottomRow; r++)
                    {
                        // Maps the grid row to a filter index; a negative result aborts the whole
                        // copy instead of producing partial text.
                        dataIndex = GetFilterRow(r);
                        if (dataIndex < 0)
                            return null;
                        var QUO = Filter[dataIndex];

                        // Date and time come from the same UTC-to-local conversion and differ only
                        // by their column display formats; prices and volume use the window's
                        // current formats and the application culture.
                        ret.AppendFormat("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}\r\n", separator, TimeConvert.UTCToLocal(QUO.QuoteTime,ref TimeConvertIndex).ToString(allColumns["QUOTEDATE"].DisplayFormat), TimeConvert.UTCToLocal(QUO.QuoteTime, ref TimeConvertIndex).ToString(allColumns["QUOTETIME"].DisplayFormat),
                            QUO.Price.ToString(PriceFormat, MiscUtil.AppCulture), QUO.Bid.ToString(PriceFormat, MiscUtil.AppCulture), QUO.Ask.ToString(PriceFormat, MiscUtil.AppCulture), QUO.Volume.ToString(VolFormat, MiscUtil.AppCulture));
                    }
                    return ret.ToString();
                }
                catch (Exception e)
                {
                    if (AlreadyFailed)
                    {
                        var ei = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e);
                        ei.Throw();
                        break;
                    }
                    else
                        AlreadyFailed = true;
                }
            }

            return resp;
        }



        /// <summary>
        /// Deletes the ticks under the current selection from the symbol's stored data and then
        /// tells every subscriber of the symbol to refresh. The wait cursor is cleared in the
        /// finally block on every exit path.
        /// </summary>
        protected override void Delete()
        {
            FormWaitCursor = true;
            try
            {
                var rng = Grid.Selection;
                // Nothing is done when the selection is invalid, starts in the header rows, or
                // there is no symbol data.
                if (!rng.IsValid || Grid.Selection.TopRow < Grid.Rows.Fixed || symData == null)
                    return;// nothing selected, or symbol "gone"

                // Filtered views can aggregate ticks, so a shown row may not match one stored
                // tick; deletion is refused with a warning dialog whenever any filter type is
                // active.
                if (this.FilterType != DataFilterType.None)
                {
                    DialogResult dr = TaskDialog.TaskDialog.ShowTaskDialogBox(null, String.Format("{0} - Unable to Delete data", "ChartPattern Trader"),
                        "Cannot delete Raw Data rows while data is being filtered.", "While filtering is used, the data being shown is aggregated and therefore cannot be edited/deleted",
                        null, null, null, null, null, eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Information);
                    return;
                }

                if (MTLogging.Level(LogTypes.RawDataWindow))
                    Debug.WriteLine(String.Format("RAW DATA: DELETE START from {0}, to{1}", rng.TopRow, rng.BottomRow));

                // Build ArrayList of Unfiltered Values to Delete
                var dataIndex = -1;
                // Collects the unfiltered tick index of each selected row. If any row has no
                // filter entry, the method returns before anything is deleted.
                var deleteRows = new List<int>();

                for (int r = rng.TopRow; r <= rng.BottomRow; r++)
                {
                    dataIndex = GetFilterRow(r);
                    if (dataIndex < 0)
                        return;// Row missing from filter, stop processing this delete

                    var QUO = Filter[dataIndex];
                    var unfilteredIndex = this.Filter.GetTickIndex(dataIndex) ;

                    deleteRows.Add(unfilteredIndex);
                }


                if (MTLogging.Level(LogTypes.PopulateRawDataWindow))
                    Debug.WriteLine(String.Format("RAW DATA - BEFORE Delete: StoredDataIndex={0} filter.Count={1}, Grid.Rows.Count={2}, Grid.TopRow={3}, dataIndex={4} ", HighlightAfterDeleteIndex, Filter.Count, Grid.Rows.Count, Grid.TopRow, dataIndex ));


                // Only set when no highlight target is pending. dataIndex here is the filter index
                // of the bottom selected row; for example, selecting rows whose filter indices run
                // 57 down to 55 sets the target to 54.
                if (HighlightAfterDeleteIndex < 0)
                {
                    // Highlight the one just above the rows being deleted.
                    HighlightAfterDeleteIndex = Math.Max((dataIndex - 1), 0);
                }

                if (MTLogging.Level(LogTypes.RawDataWindow))
                    Debug.WriteLine(String.Format("RAW DATA: DELETE BUILD LIST - FINISHED"));

                // it's possible to get no deleted rows back from RemoveRange() if all the rows for this delete were filtered out by another window
                if (symData.DeleteTickArray(deleteRows) == true)
                {
                    if (MTLogging.Level(LogTypes.RawDataWindow))
                        Debug.WriteLine(String.Format("RAW DATA: DELETED DATA "));

                    // here we need to ensure any other windows monitoring this symbol are updated
                    symData.Notify(SymbolDataChangeType.RawDataDeleted); // we don't need to call DoUpdate() since we'dont want to wait

                    if (MTLogging.Level(LogTypes.RawDataWindow))
                        Debug.WriteLine(String.Format("RAW DATA: DELETE - Finished Notify"));
                }
            }
            finally
            {
                FormWaitCursor = false;
            }
        }


      



        /// <summary>
        /// Rebuilds CurrentView.Columns from the grid's non-fixed columns, in grid order, with
        /// their current widths and visibility.
        /// </summary>
        public override void SaveView()
        {
            try
            {
                if (Grid.Cols == null || Grid.Cols.Count == 0)
                    return;

                // The stored visibility of these four columns is captured before the list is
                // cleared, because the grid may hide them due to the symbol type rather than the
                // user's choice.
                bool bidVis = CurrentView.Columns.Exists(C => C != null && C.ID == "BID" && C.Visible);
                bool askVis = CurrentView.Columns.Exists(C => C != null && C.ID == "ASK" && C.Visible);
                bool volVis = CurrentView.Columns.Exists(C => C != null && C.ID == "VOLUME" && C.Visible);
                bool exchVis = CurrentView.Columns.Exists(C => C != null && C.ID == "EXCHANGE" && C.Visible);
                
                // clear the current ones out and add the current ones from the flexgrid up
                CurrentView.Columns.Clear();
                for (int i = Grid.Cols.Fixed; i < Grid.Cols.Count; i++)
                {
                    var colVisible = Grid.Cols[i].Visible;
                    // For a portfolio symbol, bid, ask and exchange columns are forced hidden by
                    // UpdateColumnVisibility, and for a symbol without volume the volume column is
                    // forced hidden. In those cases the previously saved value is written back, so
                    // the user's preference survives.
                    switch (Grid.Cols[i].Name)
                    {
                        case "BID":
                            if (symData != null && symData.IsPortfolio)
                                colVisible = bidVis;
                            break;
                        case "ASK":
                            if (symData != null && symData.IsPortfolio)
                                colVisible = askVis;
                            break;
                        case "VOLUME":
                            if (symData != null && !symData.HasVolume)
                                colVisible = volVis;
                            break;
                        case "EXCHANGE":
                            if (symData != null && symData.IsPortfolio)
                                colVisible = exchVis;
                            break;
                    }

                    CurrentView.Columns.Add(new ColParams(Grid.Cols[i].Name, Grid.Cols[i].Width, colVisible));
                }

            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, e);
            }
        }



        #endregion

        #region Methods Specific to RawDataWindow


        /// <summary>
        /// Populate the data to be shown, from scratch
        /// </summary>
        protected override void Populate()
        {
            // A closed or disposed form is never repopulated. If Symbol is null the method returns
            // early, but the finally block still resizes columns, invalidates the grid and clears
            // the wait cursor.
            if (IsClosed || IsDisposed)
                return;

            InPopulate = true;
            try
            {
               
                if (Symbol == null)
                {
                    if (MTLogging.Level(LogTypes.PopulateRawDataWindow))
                        Trace.WriteLine(string.Format("RawDataWindow.Populate ABORT - IsLoaded={0}, this.Symbol={1}", IsLoaded, Symbol), "~INF~");
                    return;
                }
  
                FormWaitCursor = true;
                // Grid.CellUpdateLock is held while the source, filter and row count are replaced,
                // so other code that takes the same lock never sees them out of step.
                lock (Grid.CellUpdateLock)
                {

                    if (Grid.Rows.Fixed == 0)
                        // statcolumns haven't been added
                        PopulateColumns();


                    // Handlers on the previous symbol data are detached first; without this,
                    // repeated Populate calls would stack duplicate subscriptions.
                    if (symData != null)
                    {
                        symData.TimeframeIDChanged -= new EventHandler(SymbolData_TimeFrameIDChanged);
                        MTSettings.CurrentApp.SDATA.Unsubscribe(symData.Symbol, SymbolData_DataChanged);
                        MTSettings.CurrentApp.SpikeFilterManager.Unsubscribe(new MTSymbol(symData.Symbol), SpikeFilter_DataFiltered, true);
                    }

                    //get a handle to the symbol manager and bind it to the results grid
                    symData = MTSettings.CurrentApp.SDATA.Subscribe(StrSymbol, SymbolData_DataChanged);
                    MTSettings.CurrentApp.SpikeFilterManager.Subscribe(new MTSymbol(symData.Symbol), SpikeFilter_DataFiltered, true);
                    symData.TimeframeIDChanged += new EventHandler(SymbolData_TimeFrameIDChanged);

                    // Creates a fresh source and filter for the current filter type. TradesOnly
                    // uses a tiny minimum threshold, and BlockTrades uses FilterBlockSize. With
                    // any other filter type, nothing in this switch assigns a new source or
                    // filter.
                    Action action = () =>
                    {
                        switch (FilterType)
                        {
                            case DataFilterType.None:                           
                                dataSource = new VirtualTicks(symData, 10000, false);
                                Filter = new TickFilterDeleted(dataSource, MAX_ROWS);
                                dataSource.SetPageSize(50);                                
                                break;
                            case DataFilterType.TradesOnly:
                                dataSource = new VirtualTicks(symData, 10000, false);
                                Filter = new TickFilterTrades(dataSource, 0.00000001d, MAX_ROWS);
                                dataSource.SetPageSize(50);
                                break;
                            case DataFilterType.BlockTrades:
                                dataSource = new VirtualTicks(symData, 10000, false);
                                Filter = new TickFilterTrades(dataSource, FilterBlockSize, MAX_ROWS);
                                dataSource.SetPageSize(50);
                                break;                           
                        }
                    };

                    // If building the source throws, the error is shown, the code waits 50 ms and
                    // tries exactly once more; a second failure reaches the outer catch.
                    try
                    {
                        action();
                    }
                    catch (Exception e) 
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
                        Thread.Sleep(50);
                        action();
                    }


                    IsCryptoCurrency = symData.IsCryptoCurrency;


                    UpdateColumnVisibility();

                    ResetVScroll();

                    // The grid row count is derived from the filter. lastDataChangedFilterCount
                    // records the count matching these rows, and OwnerDrawCell uses the smaller of
                    // it and the live count.
                    Grid.Rows.Count = Grid.Rows.Fixed + Filter.Count;
                    lastDataChangedFilterCount = Filter.Count;

                    RestoreHiddenRows();

                    if (MTLogging.Level(LogTypes.PopulateRawDataWindow))
                        Trace.WriteLine(String.Format("RawDataWindow.Populate FINISHED - Symbol={0}, Filter.Count={1} Grid.Rows.Fixed={2} Grid.Rows.Count={3}", Symbol, Filter.Count, Grid.Rows.Fixed, Grid.Rows.Count), "~INF~");
                }
                // The scroll bar is refreshed only on success and outside the grid lock. The
                // success flag is reset so a later failure is shown without being logged.
                UpdateScrollBar(true);
                lastPopulateSuccess = true;
            }
            catch (Exception e)
            {
                // A failure is always shown to the user, and it is also logged when the previous
                // Populate failed as well.
                MTErrorObj.Actions action = MTErrorObj.Actions.ShowToUser;
                if (!lastPopulateSuccess)
                    action |= MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, action, null, null, e );
                lastPopulateSuccess = false;
            }
            finally
            {
                InPopulate = false;
                ResizeAllColumns();
           
                Grid.Invalidate();
                FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Called when the spike filter re-marks ticks for this symbol. The source cache is dropped
        /// and its count reset to the symbol's tick count so flagged states are read again, and a
        /// grid repaint is posted to the UI thread.
        /// </summary>
        public void SpikeFilter_DataFiltered(object sender, EventArgs e)
        {
            if (dataSource == null)
                return;
            
            dataSource.ClearCache();
            dataSource.Count = dataSource.SymbolData.NumTicks;


           
            // After more than five failed UI posts, post errors are also logged rather than only
            // shown.
            UIPost((object a) =>
            {
                Grid.Invalidate();

            }, null, PostErrorCount > 5 ? MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log : MTErrorObj.Actions.ShowToUser);
        }



        /// <summary>
        /// Update the visibility of Columns on our Flex Grid
        /// </summary>
        protected void UpdateColumnVisibility()
        {
            // Only columns the saved view marks visible are touched. Bid, ask and exchange are
            // hidden for portfolio symbols, and volume is shown only when the symbol has volume.
            // Columns hidden in the view keep whatever state the grid already has.
            if (symData == null)
                return;

            int index = Grid.Cols.Fixed;

            // - We use CurrentView.Columns as the primary reference to the columns visibility
            // - And then we update the visibility of the rest of the FlexGrid columns based on the type of symbol that this window is tied to
            foreach (ColParams cp in CurrentView.Columns)
            {
                if (!cp.Visible)
                    continue;

                switch (cp.ID)
                {
                    case "BID":
                    case "ASK":
                    case "EXCHANGE":
                        Grid.Cols[cp.ID].Visible = !symData.IsPortfolio;
                        break;
                    case "VOLUME":
                        Grid.Cols[cp.ID].Visible = symData.HasVolume;
                        break;
                }
            }
        }


        /// <summary>
        /// After the base class fills the column menu, any toggle whose column is hidden because of
        /// the symbol type is disabled, so the user cannot switch on a column that has no data for
        /// this symbol.
        /// </summary>
        protected override void ribMenuColumns_DropDown(object sender, EventArgs e)
        {
            base.ribMenuColumns_DropDown(sender, e);

            // We have to update the buttons label based on the underlying visibility of the actual column in our Flex Grid
            foreach (RibbonToggleButton btn in ribMenuColumns.Items)
            {
                string id = (btn.Tag as MTColumn).ColumnID;
                if (!Grid.Cols[id].Visible)
                {
                    switch (id)
                    {
                        case "BID":
                        case "ASK":
                        case "EXCHANGE":
                            if (symData != null && symData.IsPortfolio)
                                btn.Enabled = false;
                            break;
                        case "VOLUME":
                            if (symData != null && !symData.HasVolume)
                                btn.Enabled = false;
                            break;
                    }
                }
            }

        }


        /// <summary>
        /// Returns the quote time in ticks for a grid row, or -1 when the row has no filter entry
        /// or the lookup throws; the exception is reported with the filter count and index.
        /// </summary>
        protected override long GetTimeFromRow(int rowIndex)
        {

            var dataIndex = -1;
            try
            {
                dataIndex = GetFilterRow(rowIndex);

                if (dataIndex < 0)
                    return -1;

                var QUO = Filter[dataIndex];
                return QUO.QuoteTimeTicks;
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, String.Format("filter.Count={0}, dataIndex={1}", Filter.Count, dataIndex));
            }
            return -1;
        }


        /// <summary>
        /// Finds the filter entry for the time with no lean (direction 0), then converts it to a
        /// grid row with the reversing formula. The result is -1 when the time is not found or the
        /// mapped row is negative.
        /// </summary>
        protected override int GetRowFromTime(long timeTicks)
        {
            var ret = -1;
            var dataIndex = Filter.FindDateTime( timeTicks, 0);
            if (dataIndex >= 0)
            {
                dataIndex = GetGridRow(dataIndex);
                if (dataIndex >= 0)
                    ret = dataIndex;
            }
            return ret;
        }

        /// <summary>
        /// The strikeout style is rebuilt after the base scheme is applied, so it takes the new
        /// scheme's font.
        /// </summary>
        public override void SetColorScheme(string colorSchemeID)
        {
            base.SetColorScheme(colorSchemeID);

            StyleFiltered = Grid.Styles.Add("StyleFiltered");
            StyleFiltered.Font = Paintbox.Font(StyleFiltered.Font, FontStyle.Strikeout);
        }

        /// <summary>
        /// Formats one grid cell on demand. The method maps the row to a filter entry, works out
        /// the price direction against the previous tick's bid and ask, applies intraday and
        /// block-volume highlights, and may paint a marker in the volume cell itself. It returns
        /// true only when it reaches the end; early exits and the two custom-drawn volume markers
        /// return false.
        /// </summary>
        protected override bool OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            // Skipped while another draw is in progress or while a repopulate is pending, so a
            // failed read cannot start a chain of repopulates.
            if (InOwnerDrawCell || needPopulate)
                return false;

            InOwnerDrawCell = true;

            try
            {
                // Uses the smaller of the live filter count and the count the grid rows were sized
                // for, so rows added since the last data change are not read early.
                int numRows = Math.Min(lastDataChangedFilterCount, Filter.Count);
                // A cell whose text is the "--MEASURE--" marker is still processed during
                // Populate; all other cells are skipped while InPopulate is set.
                var needOffset = e.Text == "--MEASURE--";

                // Row 0 == Fixed Header Row, so we really start at Row 1 here
                var tickRow = numRows - e.Row - Grid.Rows.Fixed + 1;
                
                if (tickRow < 0 || (!needOffset && InPopulate))
                    return false;

                TickQuote QUO;
                TickQuote QUOLast;
                TimeOffset off;
                var highlightIncrease = false;
                var highlightDecrease = false;
                var highlightDirty = false;
                var highlightOHLC = false;
                var highlightBlock = false;
                byte exchangeValue = 0;

                // Rows beyond the symbol's tick count are left to default drawing.
                if (tickRow > symData.NumTicks)
                    return false;
              
                try
                {
                    // QUO is the tick for this row. off is the session offset for its unfiltered
                    // index, which supplies the day and regular-session highs and lows. QUOLast is
                    // the nearest earlier tick that is not deleted.
                    QUO = Filter[tickRow];
                    var dataIndex = Filter.GetTickIndex(tickRow);
                    off = Filter.FindOffset(dataIndex);
                    highlightOHLC = QUO.IsOHLC;
                    highlightIncrease = QUO.IsHigh;
                    highlightDecrease = QUO.IsLow;
                    exchangeValue = QUO.Exchange;
                    // Ticks flagged by the spike filter get the strikeout style only while spike
                    // filtering is enabled; highlightDirty then suppresses every other coloring
                    // below.
                    if (QUO.IsFiltered && MTSettings.SPIKEFILTER_Enabled)
                    {
                        highlightDirty = true;
                        e.Style = StyleFiltered;
                    }
                

                    QUOLast = GetPrevTick(tickRow);
                   
                }
                catch (VirtualTicksException vte)
                {
                    var sMsg = String.Format("OwnerDraw-Get Ticks - VirtualTicksException: tickRow={0}, e.Row={1}, e.Col={2}, Filter.Count={3} Grid.Rows.Fixed={4} Grid.Rows.Count={5}", tickRow, e.Row, e.Col, Filter.Count, Grid.Rows.Fixed, Grid.Rows.Count);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, vte, sMsg);
                    needPopulate = true;
                    PopulateAsync();
                    return false;
                }
                catch (ArgumentOutOfRangeException aoore)
                {
                    var sMsg = String.Format("OwnerDraw-Get Ticks - Index out of Range: tickRow={0}, e.Row={1}, e.Col={2}, Filter.Count={3} Grid.Rows.Fixed={4} Grid.Rows.Count={5}", tickRow, e.Row, e.Col, Filter.Count, Grid.Rows.Fixed, Grid.Rows.Count);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, aoore, sMsg);
                    needPopulate = true;
                    PopulateAsync();
                    return false;
                }
                catch (LockRecursionException recurseErr)
                {
                    Debug.WriteLine(String.Format("RAW DATA - LockRecursion Error - Stacktrace: {0}", MiscUtil.StackTrace));

                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, String.Format("RawDataWindow - _OwnerDrawCell(e.Row={1}, e.Col={2} ) ERROR: {0}", recurseErr.Message, e.Row, e.Col), null, recurseErr, "RawDataWindowOwnerDraw" );
                    return false;
                }


                // The previous tick's bid and ask are the reference for the price direction of
                // this tick.
                var bBid = QUOLast.Bid.ToDouble();
                var bAsk = QUOLast.Ask.ToDouble();
                var tVal = QUO.Price.ToDouble();
                var highlightBlockVol = ((HighlightType & DataHighlightType.Block) > 0) && HighlightBlockSize <= QUO.Volume;
              
          

                //intraday high low
                var highlightWithinDay = false;  // will indicate that the value is intraday high / low

                var highlightBidAsk = false;  // indicates we have done a bid/ask highlight

                // Ticks outside the regular session (before its start on a day-start offset, or
                // after its end on a day-end offset) are compared with the full-day high and low.
                // Other ticks use the regular-session high and low. highlightWithinDay marks a
                // price at or above the high, and highlightBidAsk marks a price at or below the
                // low.
                if ((off.StartDay && QUO.QuoteTimeTicks < off.OrigSessionStart) || (off.EndDay && QUO.QuoteTimeTicks > off.OrigSessionEnd))
                {
                    highlightWithinDay = tVal >= (double)off.DayHigh;
                    highlightBidAsk = tVal <= (double)off.DayLow;
                }
                else
                {
                    highlightWithinDay = tVal >= (double)off.DayHighRegSession;
                    highlightBidAsk = tVal <= (double)off.DayLowRegSession;
                }

                // Intraday highlighting applies only when its option is on and the price touches
                // either the high or the low.
                var highlightIntra = ((HighlightType & DataHighlightType.Hi_IntradayHighLow) > 0) && (highlightWithinDay || highlightBidAsk);

                switch (Grid.Cols[e.Col].Name)
                {
                    case "QUOTEDATE":
                        e.Text = TimeConvert.UTCToLocal(QUO.QuoteTime, ref TimeConvertIndex).ToString(allColumns["QUOTEDATE"].DisplayFormat);

                        // A zero-volume tick at the same price as the previous tick gets no
                        // direction coloring.
                        var issameTick = (QUO.Volume == 0 && tVal == QUOLast.Price.ToDouble());

                        if (!issameTick && !highlightDirty)
                        {
                            // Direction is +1 for a tick flagged green and -1 for one flagged red.
                            // Otherwise, when the previous bid and ask differ, a price at or below
                            // a nonzero bid is -1 and a price at or above a nonzero ask is +1. For
                            // example, with a previous bid of 10.00 and ask of 10.02, a trade at
                            // 10.00 gets -1, and one at 10.01 stays 0.
                            double colDir = (double)0.0;
                            if (QUO.IsColorGreen )
                                colDir = (double)1.0;
                            else if (QUO.IsColorRed)
                                colDir = (double)-1.0;
                            else if (bBid != bAsk)
                            {
                                if (bBid != (double)0 && tVal <= bBid)
                                    colDir = (double)-1.0;
                                else if (bAsk != (double)0 && tVal >= bAsk)
                                    colDir = (double)1.0;
                            }

                            FormatCell(colDir, e, 0.0);
                        }

                        // In whole-row intraday mode the date cell takes the high or low style,
                        // which replaces the direction formatting.
                        if (!highlightDirty && highlightIntra && ((HighlightType & DataHighlightType.Intraday_WholeRow) > 0))
                        {
                            e.Style = (highlightWithinDay)
                                ? HLStyleHiPos
                                : HLStyleHiNeg;
                        }
                        

                        break;
                    case "QUOTETIME":
                        e.Text = TimeConvert.UTCToLocal(QUO.QuoteTime, ref TimeConvertIndex).ToString(allColumns["QUOTETIME"].DisplayFormat);

                        var issameTickt = (QUO.Volume == 0 && tVal == QUOLast.Price.ToDouble());

                        if (!issameTickt && !highlightDirty)
                        {
                            double colDir = 0.0;
                            if (QUO.IsColorGreen)
                                colDir = 1.0;
                            else if (QUO.IsColorRed)
                                colDir = -1.0;
                            else if (bBid != bAsk)
                            {
                                if (bBid != 0 && tVal <= bBid)
                                    colDir = -1;
                                else if (bAsk != 0 && tVal >= bAsk)
                                    colDir = 1;
                            }
                            FormatCell(colDir, e, 0.0);
                        }

                        if (!highlightDirty && highlightIntra && ((HighlightType & DataHighlightType.Intraday_WholeRow) > 0))
                        {
                            e.Style = (highlightWithinDay)
                                ? HLStyleHiPos
                                : HLStyleHiNeg;
                        }

                        break;
                    // The price is left blank for a zero-volume tick at an unchanged price when
                    // the previous tick carried a bid or ask, which marks a quote-only update.
                    case "LAST":
                        if ((QUOLast.Bid != 0 || QUOLast.Ask != 0) && QUO.Volume == 0 && tVal == QUOLast.Price.ToDouble())
                        {
                            e.Text = "";
                        }
                        else
                        {
                            e.Text = tVal.ToString(PriceFormat, MiscUtil.AppCulture);

                            if (!highlightDirty)
                            {
                                double colDir = (double)0.0;
                                if (QUO.IsColorGreen)
                                    colDir = (double)1.0;
                                else if (QUO.IsColorRed)
                                    colDir = (double)-1.0;
                                else if (bBid != bAsk)
                                {
                                    if (bBid != (double)0 && tVal <= bBid)
                                        colDir = (double)-1.0;
                                    else if (bAsk != (double)0 && tVal >= bAsk)
                                        colDir = (double)1.0;
                                }

                                // When HighlightLastChange is on, FormatCell also gets the change
                                // from the previous price; for example 10.05 after 10.02 passes
                                // 0.03. Otherwise it gets 0.
                                FormatCell(colDir, e, HighlightLastChange ? (tVal - QUOLast.Price.ToDouble()) : 0.0);
                            }
                        }

                        // Value-only intraday mode highlights just the price cell, not the whole
                        // row.
                        if (!highlightDirty && highlightIntra && ((HighlightType & DataHighlightType.Intraday_Value) > 0))
                        {
                            e.Style = (highlightWithinDay)
                                ? HLStyleHiPos
                                : HLStyleHiNeg;
                        }

                        break;
                    case "VOLUME":
                        // A zero volume shows as a blank cell.
                        if (QUO.Volume == (double)0)
                        {
                            e.Text = "";
                        }
                        else
                        {
                            e.Text = QuoteColumnManager.MTCDecimalFormat(QUO.Volume, VolFormat, IsCryptoCurrency, 3);

                            var bFormat = true;
                            // Block trades outside whole-row mode style only the volume cell,
                            // using the same direction rule with block styles; a tick with no
                            // direction gets the neutral block style. Other volumes get normal
                            // direction formatting.
                            if (highlightBlockVol && ((HighlightType & DataHighlightType.Block_WholeRow) == 0))
                            {
                                if (!highlightDirty)
                                {
                                    if (QUO.IsColorGreen)
                                    {
                                        bFormat = false;
                                        e.Style = HLStyleBlockPos;
                                    }
                                    else if (QUO.IsColorRed)
                                    {
                                        bFormat = false;
                                        e.Style = HLStyleBlockNeg;
                                    }
                                    else if (bBid != bAsk)
                                    {
                                        if (bBid != (double)0 && tVal <= bBid)
                                        {
                                            bFormat = false;
                                            e.Style = HLStyleBlockNeg;
                                        }
                                        else if (bAsk != (double)0 && tVal >= bAsk)
                                        {
                                            bFormat = false;
                                            e.Style = HLStyleBlockPos;
                                        }
                                    }

                                    if (bFormat)
                                    {
                                        e.Style = HLStyleBlockNeutral;
                                       
                                    }
                                }
                            }
                            else
                            {
                                if (!highlightDirty)
                                {
                                    double colDir = 0.0;

                                    if (QUO.IsColorGreen)
                                        colDir = 1.0;
                                    else if (QUO.IsColorRed)
                                        colDir = -1.0;
                                    else if (bBid != bAsk)
                                    {
                                        if (bBid != (double)0 && tVal <= (double)bBid)
                                            colDir = -1;
                                        else if (bAsk != (double)0 && tVal >= (double)bAsk)
                                            colDir = 1;
                                    }
                                    
                                    FormatCell(colDir, e, 0.0);
                                }
                            }
                        }

                        break;
                    case "BID":
                        // A nonzero bid is compared with the previous tick's bid; when bid/ask
                        // change highlighting is on, a lower value gets the low style and a higher
                        // one the high style, and highlightBlock is set so the row-wide highlights
                        // below do not replace it.
                        var bidVal = QUO.Bid.ToDouble();
                       
                        e.Text = (bidVal == (double)0) ? "" : bidVal.ToString(PriceFormat, MiscUtil.AppCulture);
                        if (bidVal != (double)0)
                        {
                            QUOLast = GetPrevTickFiltered(tickRow);

                            if (!highlightDirty)
                            {
                                if (bidVal < bBid )
                                {
                                    if (Grid.HighlightBidAskChanges)
                                    {
                                        e.Style = Grid.StyleBidAskLo;
                                        highlightBlock = true;
                                    }
                                }
                                else if (bidVal > bBid)
                                {
                                    if (Grid.HighlightBidAskChanges)
                                    {
                                        e.Style = Grid.StyleBidAskHi;
                                        highlightBlock = true;
                                    }
                                }
                            }
                        }

                        break;
                    case "ASK":
                        // The ask column follows the same rule as the bid column, comparing with
                        // the previous tick's ask.
                        var askVal = QUO.Ask.ToDouble();
                        e.Text = (askVal == (double)0) ? "" : askVal.ToString(PriceFormat, MiscUtil.AppCulture);
                        if (askVal != (double)0)
                        {
                            QUOLast = GetPrevTickFiltered(tickRow);

                            if (!highlightDirty)
                            {
                                if(askVal < bAsk)
                                {
                                    if (Grid.HighlightBidAskChanges)
                                    {
                                        e.Style = Grid.StyleBidAskLo;
                                        highlightBlock = true;
                                    }
                                }
                                else if (askVal > bAsk)
                                {
                                    if (Grid.HighlightBidAskChanges)
                                    {
                                        e.Style = Grid.StyleBidAskHi;
                                        highlightBlock = true;
                                    }
                                }
                            }

                        }
                        break;
                    case "EXCHANGE":
                        e.Text = QUO.ExchangeCode;
                        // The first time an exchange code longer than one character is drawn while
                        // the column is at its minimum size, the flag is cleared and a column
                        // resize is posted, so this resize is requested at most once while the
                        // flag stays cleared.
                        if (exchangeColMinSize && !String.IsNullOrWhiteSpace(e.Text) && e.Text.Length > 1)
                        {
                            exchangeColMinSize = false;
                            UIPost((object a) => {
                                if (IsClosed) return;

                                ResizeAllColumns();
                            }, null, MTErrorObj.Actions.ShowToUser);
                        }
                        break;

                  
                }



                // Row-wide highlights run after the per-column formatting. The intraday row style
                // applies unless a bid/ask change style was set, and the block whole-row style is
                // applied after it, so a block trade takes priority.
                if (!highlightDirty)
                {
                    // overwrite the "general" formatting we potentially did for the cell, if we highlight intraday values in the whole row
                    if (!highlightBlock && highlightIntra && ((HighlightType & DataHighlightType.Intraday_Row) > 0))
                    {
                        e.Style = (highlightWithinDay)
                            ? HLStyleHiPos
                            : HLStyleHiNeg;
                    }
                    // take priority of the block highlight for the whole roww
                    if (!highlightBlock && highlightBlockVol && ((HighlightType & DataHighlightType.Block_WholeRow) > 0))
                    {
                        var bFormat = true;
                        if (bBid != bAsk)
                        {
                            if (bBid != (double)0 && tVal <= (double)bBid)
                            {
                                bFormat = false;
                                e.Style = HLStyleBlockNeg;
                            }
                            else if (bAsk != (double)0 && tVal >= (double)bAsk)
                            {
                                bFormat = false;
                                e.Style = HLStyleBlockPos;
                            }
                        }
                        
                        if (bFormat)
                        {
                            e.Style = HLStyleBlockNeutral;
                        }
                    }
                }


                // The volume cell can carry a small marker at its left edge: OHLC ticks get a
                // matchstick shape with bars below it, and new highs or lows get an H or L shape.
                // Background and border are drawn first and content last, so the number stays on
                // top, and the method returns false.
                if (Grid.Cols[e.Col].Name == "VOLUME")
                {
                    if (highlightOHLC)
                    {
                        // We draw a marker with horizontal bars below it
                        e.DrawCell(DrawCellFlags.Background);
                        e.DrawCell(DrawCellFlags.Border);

                        using (Pen P1 = new Pen(e.Style.ForeColor))
                        {
                            int x = e.Bounds.Left + 1;
                            int y = e.Bounds.Center().Y;
                            // draw matchstick
                            Point[] endA = new Point[10] { new Point(x + 0, y - 5),
                                                        new Point(x + 2, y - 5),
                                                        new Point(x + 3, y - 4),
                                                        new Point(x + 2, y - 3),
                                                        new Point(x + 0, y - 3),
                                                        new Point(x + 2, y - 3),
                                                        new Point(x + 3, y - 2),
                                                        new Point(x + 2, y - 1),
                                                        new Point(x + 0, y - 1),
                                                        new Point(x + 0, y - 5) };
                            e.Graphics.DrawPolygon(P1, endA);
                            e.Graphics.DrawLine(P1, x + 0, y + 1, x + 3, y + 1);
                            e.Graphics.DrawLine(P1, x + 0, y + 3, x + 2, y + 3);
                            e.Graphics.DrawLine(P1, x + 0, y + 1, x + 0, y + 5);
                        }
                        e.DrawCell(DrawCellFlags.Content);
                        return false;
                    }

                    // The high/low marker appears only when its highlight option is on; the OHLC
                    // marker above takes precedence when both apply.
                    if ((highlightDecrease || highlightIncrease) && (HighlightType & DataHighlightType.High_IntradayHighLow) != 0)
                    {
                        // We draw an indicator for a new high or low
                        e.DrawCell(DrawCellFlags.Background);
                        e.DrawCell(DrawCellFlags.Border);
                        exchangeValue = 0;

                        using (Pen P1 = new Pen(e.Style.ForeColor))
                        {
                            if (highlightIncrease)
                            {
                                int x = e.Bounds.Left + 1;
                                int y = e.Bounds.Center().Y;
                                Point[] pointsA2 = new Point[6] { new Point(x, y - 3),
                                                        new Point(x, y + 3),
                                                        new Point(x, y + 0),
                                                        new Point(x + 3, y + 0),
                                                        new Point(x + 3, y - 3),
                                                        new Point(x + 3, y + 3) };
                                e.Graphics.DrawLines(P1, pointsA2);
                            }
                            else if (highlightDecrease)
                            {
                                int x = e.Bounds.Left + 1;
                                int y = e.Bounds.Center().Y;
                                Point[] pointsA2 = new Point[3] { new Point(x, y - 3),
                                                        new Point(x, y + 3),
                                                        new Point(x + 3, y + 3) };
                                e.Graphics.DrawLines(P1, pointsA2);
                            }
                            e.DrawCell(DrawCellFlags.Content);
                        }
                        return false;
                    }

                    
                }


            } finally
            {
                InOwnerDrawCell = false;

            }

            return true;
        }


    



        /// <summary>
        /// Walks back through the unfiltered source from this row's tick, skipping deleted ticks.
        /// It returns a default TickQuote when the start is reached, whose zero bid and ask turn
        /// off direction coloring.
        /// </summary>
        protected TickQuote GetPrevTick(int index)
        {
            int dataIndex = Filter.GetTickIndex(index);
            TickQuote QUO;
            do
            {
                dataIndex--;
                if (dataIndex < 0)
                    return new TickQuote();

                QUO = dataSource.GetValue(dataIndex);
            }
            while (QUO.IsDeleted);
            return QUO;
        }


        /// <summary>
        /// Returns the previous entry in filter order, not the previous raw tick; filter index 0
        /// gets a default TickQuote.
        /// </summary>
        protected TickQuote GetPrevTickFiltered(int index)
        {
            if (index >= 1)
                return Filter[index - 1];

            return new TickQuote();
        }

            /// <summary>
            /// Moves the current row to the start of the next later trading day. The earliest
            /// day-start offset after the row's time is chosen, and when none matches (OrigTo of
            /// zero) the cursor jumps to the top data row, which holds the newest tick.
            /// </summary>
            private void ScrollUpOneDay()
        {
            if (Grid.Row < Grid.Rows.Fixed || !(Grid.Rows.Count > Grid.Rows.Fixed))
                return;

            long tempTicks = GetTimeFromRow(Grid.Row);

            if (tempTicks < 0)
                return;

            var off = Filter.Offsets.Where(val => val.OrigFrom > tempTicks && val.StartDay ).OrderBy(val => val.OrigTo).FirstOrDefault();
            if(off.OrigTo == 0)
            {
                Grid.Row = Grid.Rows.Fixed;
            }
            else
            { 
                // Leans forward (direction 1) so a day start that falls between ticks lands on the
                // first tick after it.
                var row = FilteredFindDateTime(off.OrigFrom, 1);

                row = GetGridRow(row);
                if (row < 0)
                    return;

                Grid.Row = row;
            }
        }

        /// <summary>
        /// Moves toward older data: it takes the row below the selection, then the latest day start
        /// at or before that tick, and goes to that day's first tick. With no match it jumps to the
        /// bottom row.
        /// </summary>
        private void ScrollDownOneDay()
        {
            if (!(Grid.RowSel >= Grid.Rows.Fixed && Grid.RowSel <= FilteredCount - 1) || !(Grid.Rows.Count > Grid.Rows.Fixed))
                return;

            var selRow = Math.Min(Grid.RowSel + 1, FilteredCount - 1);

            long tempTicks = GetTimeFromRow(selRow);

            if (tempTicks < 0)
                return;

            var off = Filter.Offsets.Where(val => val.OrigFrom <= tempTicks && val.StartDay).OrderByDescending(val => val.OrigTo).FirstOrDefault();
            if(off.OrigTo == 0)
            {
                Grid.Row = Grid.Rows.Count - 1;
            }
            else
            {
                var row = FilteredFindDateTime(off.OrigFrom, 1);

                row = GetGridRow(row);
                if (row < 0)
                    return;

                // If that day start maps to a row at or above the starting row, the first tick of
                // the day is already selected. The search then uses the latest day-end offset
                // before the tick's time and moves to that offset's start.
                if(row <= selRow)
                {
                    off = Filter.Offsets.Where(val => val.OrigTo < tempTicks && val.EndDay).OrderByDescending(val => val.OrigTo).FirstOrDefault();
                    if (off.OrigTo == 0)
                    {
                        Grid.Row = Grid.Rows.Count - 1;
                        return;
                    }
                    row = FilteredFindDateTime(off.OrigFrom, 1);
                    row = GetGridRow(row);
                    if (row < 0)
                        return;
                    
                }
                Grid.Row = row;
            }
        }

        /// <summary>
        /// Moves the selection by a fixed time span. The span is added in local time and converted
        /// back to UTC, so a step is measured in wall-clock time across a daylight-saving change.
        /// </summary>
        private void ScrollFixedTime(long ScrollTimeTicks)
        {
            if (Grid.RowSel < Grid.Rows.Fixed || Grid.RowSel > FilteredCount - 1)
                return;

            int saveRow = Math.Min(Grid.RowSel, FilteredCount - 1);

            long tempTicks = GetTimeFromRow(saveRow);

            if (tempTicks < 0)
                return;

            DateTime tempDateTime = TimeConvert.UTCToLocal(tempTicks,ref TimeConvertIndex);

            tempDateTime = tempDateTime.AddTicks(ScrollTimeTicks);
            tempDateTime = TimeConvert.LocalToUTC(tempDateTime, ref TimeConvertIndex);             


            // The search leans in the direction of the step, so a missing time resolves toward the
            // side being scrolled to.
            int row = FilteredFindDateTime(tempDateTime.Ticks, ScrollTimeTicks);

            // Time searched for may not exist, so we auto-correct to the previous row to get a smooth 'line by line' scroll.
            row = GetGridRow(row);
            if (row < 0)
                return;

            // When the match lands more than one row past the starting row, it steps back one row
            // but stays inside the data rows.
            if(row > saveRow + 1)
               row = Math.Max(row - 1, Grid.Rows.Fixed);
            
            Grid.Row = row;
            
        }


        /// <summary>
        /// The base class handles its shortcuts first; the four Ctrl combinations are then reported
        /// as handled whatever the base returned.
        /// </summary>
        protected override bool ProcessShortcuts(Keys keyData)
        {
            bool val = base.ProcessShortcuts(keyData);

            switch (keyData)
            {
                case Keys.Control | Keys.PageUp:
                    ScrollUpOneDay();
                    val = true;
                    break;
                case Keys.Control | Keys.PageDown:

                    ScrollDownOneDay();
                    val = true;
                    break;
                case Keys.Control | Keys.Up:
                    // 36,000,000,000 ticks of 100 ns is one hour. Ctrl+Up moves an hour later,
                    // toward the top where newer ticks are, and Ctrl+Down an hour earlier.
                    ScrollFixedTime(36000000000);
                    val = true;
                    break;
                case Keys.Control | Keys.Down:
                    ScrollFixedTime(-36000000000);
                    val = true;
                    break;
            }

            return val;
        }
        protected override bool DataSourceExists {
            get { return dataSource != null && Filter != null; }
        }

        /// <summary>
        /// Both counts are zero when the filter or source has not been created yet.
        /// </summary>
        protected override int FilteredCount {
            get { return Filter == null ? 0 : Filter.Count; }
        }
        protected override int UnfilteredCount {
            get { return dataSource == null ? 0 : dataSource.Count; }
        }

        /// <summary>
        /// Thin wrappers through which the base class searches the current filter; they need Filter
        /// to have been created by Populate.
        /// </summary>
        protected override int FilteredFindDateTime(long findTime, long leanDirection = 0)
        {
            return Filter.FindDateTime(findTime, leanDirection);
        }

        protected override int FilteredFindHighest()
        {
            return Filter.FindHighest();
        }
        protected override int FilteredFindLowest()
        {
            return Filter.FindLowest();
        }
        protected override int FilteredFindBadSequence()
        {
            return Filter.FindBadSequence();
        }

       
        /// <summary>
        /// Passes a data change to the filter and returns its result, or 0 when no filter exists.
        /// </summary>
        protected override int FilterUpdate(SymbolDataChangeType ChangeTypeBeingProcessed)
        {
            return Filter == null ? 0 : Filter.Update(ChangeTypeBeingProcessed);            
        }

        /// <summary>
        /// Drops cached pages and resets the source count to the symbol's current tick count;
        /// dataSource must not be null here.
        /// </summary>
        protected override void DataSourceClearCache()
        {

            dataSource.ClearCache();
            dataSource.Count = dataSource.SymbolData.NumTicks;
        }

        /// <summary>
        /// The same reversing formula is used in both directions, so each method undoes the other.
        /// With 100 filter entries and one fixed row, grid row 1 maps to filter index 99 (newest)
        /// and grid row 100 maps to index 0. GetFilterRow returns -1 when the filter is missing or
        /// empty; neither method checks that the result is in range.
        /// </summary>
        protected override int GetFilterRow(int gridRow)
        {

            if (Filter == null || Filter.Count == 0 || Grid == null || Grid.Rows == null)
                return -1;

            return Filter.Count - gridRow - Grid.Rows.Fixed + 1;

        }

        protected override int GetGridRow(int filterRow)
        {
            if (Filter == null || Grid == null || Grid.Rows == null)
                return -1;

            return Filter.Count - filterRow - Grid.Rows.Fixed + 1;

        }

        #endregion

        /// <summary>
        /// Detaches the time-frame handler so the shared event no longer refers to this closed
        /// window, then drops the spike-filter subscription for the current symbol.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            MTSettings.TimeFramesChanged -= new System.ComponentModel.PropertyChangedEventHandler(MTSettings_TimeFramesChanged);
            base.OnFormClosed(e);
            if (symData != null)
                MTSettings.CurrentApp.SpikeFilterManager.Unsubscribe(new MTSymbol(symData.Symbol), SpikeFilter_DataFiltered, true);
        }

        #region base form methods


        

        /// <summary>
        /// Crypto symbols use the crypto price and quantity formats and cap the volume column at
        /// three digits; other symbols take formats from the LAST and VOLUME column definitions and
        /// remove the cap.
        /// </summary>
        protected override void UpdateDisplayFormats()
        {
            base.UpdateDisplayFormats();

            if (this.IsCryptoCurrency)
            {
                this.PriceFormat = MTSettings.PriceCryptoFormat;
                this.VolFormat = MTSettings.QuantityCryptoFormat;

                (Grid.Cols["VOLUME"].UserData as QuoteColumnManager).MaxNumDigits = 3;
            }
            else
            {
                this.PriceFormat = allColumns["LAST"].DisplayFormat;
                this.VolFormat = allColumns["VOLUME"].DisplayFormat;

                (Grid.Cols["VOLUME"].UserData as QuoteColumnManager).MaxNumDigits = null;
            }



        }


        #endregion
    }
}
