/*
 * Shows the trade balances of the parent window's account in a grid whose layout comes from a
 * column template supplied by the account's trade streamer. CurrentBalances fetches the balances
 * object on first read and subscribes to its ItemsChanged event, and each change triggers an
 * asynchronous repopulate. The repopulate runs _populateRows, which is installed as the base
 * class's PopulateRows delegate. It clears the grid and rebuilds it from the template: each
 * template column becomes one caption column plus its value columns, and each visible group
 * becomes one row. SetColorScheme creates the header and bold styles that _populateRows applies.
 * Account changes and closing the parent form drop the balances object, so the next read fetches
 * it again.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Balance view built on the shared trade grid base. Sorting, dragging, grouping, portfolios,
    /// filter redirect and quotes are all switched off because rows come from a template rather
    /// than from symbols.
    /// </summary>
    public class TradeBalancesUC : TradeGridBaseUC
    {
        /// <summary>
        /// Lazily filled by the CurrentBalances getter. The ItemsChanged handler is attached when
        /// the object is fetched and detached when the property is set to null.
        /// </summary>
        private MTTradeBalances _currentBalances;
        /// <summary>
        /// Remembered so OnVisualThemeChanged can reapply the same scheme after a theme switch.
        /// </summary>
        private string ShownColorSchemeID;
        public override string ShareFileBaseName
        {
            get { return "BALANCES"; }
        }

        /// <summary>
        /// Last template read from the streamer. It stays null when no template exists or the
        /// template is empty.
        /// </summary>
        private List<MTBalancesDisplayColumn> _currentBalanceTemplate = null;
        /// <summary>
        /// Cached streamer. It is reused only while lastAccountNodeID still matches the account's
        /// NodeID and its status is below Killing.
        /// </summary>
        private IBaseStreamer lastStreamer = null;
        private string lastAccountNodeID = null;

        public TradeBalancesUC() : base()
        {
            Name = "TradeBalancesUC";

            Grid.FocusRect = FocusRectEnum.None;
            Grid.SelectionMode = SelectionModeEnum.Cell;
            Grid.VisualStyle = VisualStyle.Custom;
            Grid.AllowSorting = AllowSortingEnum.None;
            // Empty column list, because the grid columns are created from the balance template
            // inside _populateRows.
            AllColumns = new MTColumns(MTColumnListType.None);

            QuotesActive = false;
            DDManager.AllowRowDragging = false;
            DDManager.AllowColDragging = false;
            DDManager.UseTrashCanRows = false;
            // No drop types are permitted, so nothing can be dropped onto this grid.
            DDManager.PermittedDropTypes = new string[0];

            UseGroups = false;
            GroupSorting = false;
            NodeSorting = false;
            UsePortfolios = false;
            AllowFilterRedirect = false;


            // Column population only sets CanPopulateRows. Row population returns early until that
            // flag is true, so the first column pass is what enables balance rendering.
            PopulateRows = _populateRows;
            ResizeColumn = _resizeColumn;
            PopulateColumns = new Action(() => this.CanPopulateRows = true);

            CurrentView = new ColumnView();

            AllowSorting = false;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MTTradeBalances CurrentBalances
        {
            // Fetches on the first read. If GetBalances returns null, the field stays null and the
            // next read tries again, with no handler attached.
            get
            {
                if (_currentBalances == null)
                {
                    _currentBalances = MTTradeManager.Current.GetBalances(TradeParent.AccountKey);
                    if (_currentBalances != null)
                        _currentBalances.ItemsChanged += Balances_ItemsChanged;
                }
                return _currentBalances;
            }
            set
            {
                // Only null has an effect and any non-null value is ignored. Clearing also
                // unsubscribes the handler and clears the template cache, so data from the
                // previous account does not survive an account switch.
                if (value == null && _currentBalances != null)
                {
                    _currentBalances.ItemsChanged -= Balances_ItemsChanged;
                    _currentBalances = null;
                    CurrentBalanceTemplate = null;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<MTBalancesDisplayColumn> CurrentBalanceTemplate
        {
            // Whenever an account and a streamer are available, the template is requested from the
            // streamer on every read. The cached field is returned unchanged only when there is no
            // account or no streamer.
            get
            {
                IBaseStreamer _streamer = null;
                if (TradeParent.Account != null)
                {
                    // Get Streamer
                    if (lastAccountNodeID == TradeParent.Account.NodeID && lastStreamer != null && lastStreamer.Status < StreamerStatus.Killing)
                        _streamer = lastStreamer;
                    // A new lookup happens when the cached streamer is missing, belongs to another
                    // account node, or has reached Killing or a later status. The result is cached
                    // together with the node ID for later reads.
                    if (_streamer == null)
                    {
                        _streamer = lastStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(TradeParent.Account, null, false);
                        lastAccountNodeID = TradeParent.Account.NodeID;
                    }
                    if (_streamer != null)
                        _currentBalanceTemplate = _streamer.TradeGetBalanceTemplate(TradeParent.Account.AccountID);

                    // An empty template is turned into null, so callers only have to check for
                    // null.
                    if (_currentBalanceTemplate != null && _currentBalanceTemplate.Count == 0)
                        _currentBalanceTemplate = null;
                }
                return _currentBalanceTemplate;
            }
            set
            {
                // As with CurrentBalances, only assigning null does anything. It drops the cached
                // template so a stale one is not returned when no streamer can be found.
                if (value == null && _currentBalanceTemplate != null)
                {
                    _currentBalanceTemplate = null;
                }
            }
        }

        /// <summary>
        /// Auto-sizes a visible column to its contents, then enforces the QuoteColumnManager
        /// minimum width when the column carries one. Any exception, such as a bad index, is
        /// swallowed and the width is left as it was.
        /// </summary>
        protected override void _resizeColumn(int colIndex)
        {
            try
            {
                Column column = Grid.Cols[colIndex];
                if (column.Visible)
                {
                    int iMinWidth = 0;
                    if (column.UserData is QuoteColumnManager)
                    {
                        iMinWidth = (column.UserData as QuoteColumnManager).GetMinWidth();
                    }
                    Grid.AutoSizeCol(column.Index, 1);
                    column.Width = Math.Max(column.Width, iMinWidth);
                    UpdateColumnText(column);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// These styles are created in SetColorScheme and stay null until it runs. _populateRows
        /// assigns them to header and bold cells.
        /// </summary>
        public C1.Win.C1FlexGrid.CellStyle styleRowHeader = null;
        public C1.Win.C1FlexGrid.CellStyle styleBoldNeutral = null;
        public C1.Win.C1FlexGrid.CellStyle styleBoldPositive = null;
        public C1.Win.C1FlexGrid.CellStyle styleBoldNegative = null;
        /// <summary>
        /// Set by SuspendUpdates. While true, _populateRows returns immediately, and ResumeUpdates
        /// clears it and repopulates.
        /// </summary>
        private bool _updatesSuspended = false;
        /// <summary>
        /// Rebuilds the whole grid from the balance template and the current balance values. It
        /// then restores the previous selection on the UI queue.
        /// </summary>
        protected void _populateRows(List<PortItem> symbolList, SubtotalPositionEnum? newSubtotalPosition = null)
        {
            // A missing MTParent counts as closed through the "?? true", so the grid is never
            // built without a parent window.
            if (!CanPopulateRows || UpdatesSuspended || IsDisposed || (MTParent?.IsClosed ?? true))
                return;

            int initEmptyRow = 0;
            int numCols = 0;
            int numRows = 0;

            try
            {
                // Reading CurrentBalances may fetch the balances and subscribe to them. The
                // finally block still runs on this early return.
                if (CurrentBalances == null)
                    return;

                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine(string.Format("TradeBalancesUC - POPULATE STARTED. CanPopulateRows={0}, UpdatesSuspended={1}, Grid.Rows.Count={2}, Grid.Cols.Count={3}, CurrentView.Columns.Count={4}, AccountKey={5}, Win.CAPTION={6}", CanPopulateRows, UpdatesSuspended, Grid.Rows.Count, Grid.Cols.Count, CurrentView.Columns.Count, TradeAccountKey, MTParent?.SafeText));

                // The selection is captured before Grid.Clear so it can be restored once the
                // rebuild is done.
                int InitSelTopIndex = -1;
                int InitSelBottomIndex = -1;
                if (Grid != null && Grid.IsSelectionValid)
                {
                    InitSelTopIndex = Grid.Selection.TopRow;
                    InitSelBottomIndex = Grid.Selection.BottomRow;
                }

                TDictionary<string, MTTradeBalanceField> balancesList = CurrentBalances.Items;
                if (balancesList == null)
                    return;

                // Read once into a local because each read of the property queries the streamer
                // again.
                List<MTBalancesDisplayColumn> ColumnTemplate = CurrentBalanceTemplate;
                if (ColumnTemplate != null)
                {
                    // Each template column needs one caption column plus NumSubColumns value
                    // columns. For example, columns with 2 and 3 sub-columns give 3 + 4 = 7 grid
                    // columns. The row count is the tallest column: one caption row if DescCaption
                    // is set, plus its group count.
                    numCols = ColumnTemplate.Sum(X => 1 + X.NumSubColumns);
                    numRows = ColumnTemplate.Max(X => (string.IsNullOrEmpty(X.DescCaption) ? 0 : 1) + X.Groups.Count);
                }
                int maxRows = 0;

                // The lock is held for the whole clear-and-fill, so other code that takes
                // CellUpdateLock never sees a half-built grid.
                lock (Grid.CellUpdateLock)
                {
                    SuspendLayout();
                    Grid.BeginUpdate();
                    // The grid is cleared before the template check, so when no template exists
                    // the grid ends up empty.
                    Grid.Clear(ClearFlags.All);

                    if (ColumnTemplate == null)
                        return;

                    Grid.Cols.Count = numCols;
                    Grid.Rows.Count = numRows;

                    // No columns are fixed. Caption columns get the Fixed style instead, so they
                    // look like headers.
                    Grid.Cols.Fixed = 0;
                    // Only the first template column's DescCaption decides whether row 0 is frozen
                    // as a heading row.
                    Grid.Rows.Fixed = string.IsNullOrEmpty(ColumnTemplate[0].DescCaption) ? 0 : 1;

                    // Columns
                    for (int j = 0; j < numCols; j++)
                    {
                        Grid.Cols[j].AllowSorting = false;
                        Grid.Cols[j].AllowEditing = false;
                        Grid.Cols[j].AllowResizing = false;
                    }

                    int col = 0;
                    foreach (MTBalancesDisplayColumn cc in ColumnTemplate)
                    {
                        // The first column of each block holds captions and is left aligned. Value
                        // columns are made right aligned as they are filled.
                        Grid.Cols[col].Style = Grid.Styles.Fixed;
                        Grid.Cols[col].StyleDisplay.TextAlign = TextAlignEnum.LeftCenter;

                        int row = 0;
                        if (!string.IsNullOrEmpty(cc.DescCaption))
                        {
                            // Column heading
                            Grid[0, col] = cc.DescCaption;
                            // The heading sits in the caption column and the value captions fill
                            // the next NumSubColumns cells. ValueCaption therefore needs at least
                            // NumSubColumns entries.
                            CellRange cell = Grid.GetCellRange(0, col);
                            cell.Style = styleRowHeader;
                            for (int i=0; i<cc.NumSubColumns; i++)
                            {
                                Grid[0, col + 1 + i] = cc.ValueCaption[i];
                            }
                            // With a heading row present, group rows start at row 1.
                            row++;
                        }

                        foreach (MTBalancesDisplayGroup gg in cc.Groups)
                        {
                            // Flags[0] carries the group-level flags. Invisible groups take no row
                            // at all.
                            if ((gg.Flags[0] & MTBalancesGroupFlag.INVISIBLE) != MTBalancesGroupFlag.None)
                                continue;

                            // A section header writes the key names themselves, not their values,
                            // as labels across the value columns. It is styled like a heading and
                            // always uses one row.
                            if ((gg.Flags[0] & MTBalancesGroupFlag.SectionHeader) != MTBalancesGroupFlag.None)
                            {
                                Grid[row, col] = gg.Desc;
                                for (int i=0; i<gg.NumKeys; i++)
                                {
                                    Grid.Cols[col + 1 + i].StyleFixedNew.TextAlign = TextAlignEnum.RightCenter;
                                    Grid[row, col + 1 + i] = gg.Key[i];
                                }
                                
                                // Row heading
                                CellRange c = Grid.GetCellRange(row, col);
                                c.Style = styleRowHeader;
                                c = Grid.GetCellRange(row, col + 1, row, col + gg.NumKeys); // For stats which are horizontal
                                c.Style = Grid.Styles.Fixed;

                                row++;
                                continue;
                            }

                            // This is checked after the section-header branch, so headers show
                            // regardless of the balance data, while hidden data groups take no
                            // row.
                            if (!gg.IsVisible(CurrentBalances))
                                continue;

                            // Group start
                            int imod = col;
                            // With NOCAPTION the values start in the caption column itself,
                            // shifting every key one column left. Otherwise, for col = 3, Desc
                            // goes to column 3 and values start at column 4.
                            if ((gg.Flags[0] & MTBalancesGroupFlag.NOCAPTION) == MTBalancesGroupFlag.None)
                            {
                                Grid[row, imod] = gg.Desc;
                                imod++;
                            }

                            // Subcolumns
                            int highLow = 0;
                            bool bold = false;
                            for (int i=0; i< gg.NumKeys; i++)
                            {
                                Grid.Cols[imod + i].StyleFixedNew.TextAlign = TextAlignEnum.RightCenter;

                                MTTradeBalanceField bb = null;
                                // A key missing from the balances leaves its cell empty and
                                // contributes no colour or bold.
                                if (balancesList.TryGetValue(gg.Key[i], out bb))
                                {
                                    string content = null;
                                    double content_d = bb.ValueDouble;
                                    // Only the type bits of this key's flags choose the format. No
                                    // type bit, or more than one, falls to the default case, which
                                    // uses grouped digits and up to eight decimals; with a culture
                                    // using comma grouping, 1234.5 shows as "1,234.5".
                                    switch (gg.Flags[i] & (MTBalancesGroupFlag.String | MTBalancesGroupFlag.Price | MTBalancesGroupFlag.Percent | MTBalancesGroupFlag.Int))
                                    {
                                        case MTBalancesGroupFlag.String:
                                            content = bb.ValueString;
                                            break;
                                        case MTBalancesGroupFlag.Price:
                                            content = content_d.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture);
                                            break;
                                        case MTBalancesGroupFlag.Percent:
                                            content = content_d.ToString(MTSettings.Dec2Format, MiscUtil.AppCulture) + " %";
                                            break;
                                        case MTBalancesGroupFlag.Int:
                                            content = content_d.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture);
                                            break;
                                        default:
                                            content = content_d.ToString("#,###,###,##0.########", MiscUtil.AppCulture);
                                            break;
                                    }
                                    Grid[row, imod + i] = content;
                                    // Either of these flags gives the negative-value style
                                    // whatever the value's sign.
                                    if ((gg.Flags[i] & (MTBalancesGroupFlag.NEGATIVE | MTBalancesGroupFlag.NONNEG)) > 0)
                                    {
                                        CellRange c = Grid.GetCellRange(row, imod + i);
                                        c.Style = Grid.styleNegativeValue;
                                    }
                                    // These flags colour the cell by sign and override any style
                                    // set above, and zero leaves the style unchanged. Only
                                    // ColorRed feeds the row-level highLow.
                                    if ((gg.Flags[i] & (MTBalancesGroupFlag.ColorRed | MTBalancesGroupFlag.ColorValue)) > 0)
                                    {
                                        if (content_d < 0)
                                        {
                                            CellRange c = Grid.GetCellRange(row, imod + i);
                                            c.Style = Grid.styleNegativeValue;
                                            if ((gg.Flags[i] & MTBalancesGroupFlag.ColorRed) > 0)
                                                highLow = -1;
                                        }
                                        else if (content_d > 0)
                                        {
                                            CellRange c = Grid.GetCellRange(row, imod + i);
                                            c.Style = Grid.stylePositiveValue;
                                            if ((gg.Flags[i] & MTBalancesGroupFlag.ColorRed) > 0)
                                                highLow = 1;
                                        }
                                    }
                                    // The bold variant is chosen by matching the cell's current
                                    // style name against the grid's negative and positive styles.
                                    // This is why the bold styles keep the same colours.
                                    if ((gg.Flags[i] & MTBalancesGroupFlag.BoldValue) > 0)
                                    {
                                        CellRange cr = Grid.GetCellRange(row, imod + i);
                                        if (cr.Style != null && cr.Style.Name == Grid.styleNegativeValue.Name)
                                            cr.Style = styleBoldNegative;
                                        else if (cr.Style != null && cr.Style.Name == Grid.stylePositiveValue.Name)
                                            cr.Style = styleBoldPositive;
                                        else
                                            cr.Style = styleBoldNeutral;
                                    }
                                    else if ((gg.Flags[i] & MTBalancesGroupFlag.BoldGroup) > 0)
                                        bold = true;
                                }
                            }
                            // Row-level styling covers only the value cells, from imod to imod +
                            // NumKeys - 1, and never the caption cell.
                            if (bold || highLow!=0)
                            {
                                CellRange c = Grid.GetCellRange(row, imod, row, imod + gg.NumKeys - 1);
                                if (bold)
                                {
                                    // When a ColorRed sign is known, the whole row becomes bold in
                                    // that colour, overriding per-cell colours. For example, a
                                    // positive ColorValue cell turns bold negative when highLow is
                                    // -1. With no sign, each cell is bolded in its own colour.
                                    switch (highLow)
                                    {
                                        case -1:
                                            c.Style = styleBoldNegative;
                                            break;
                                        default:
                                        case 0:
                                            for (int j = imod; j <= imod + gg.NumKeys - 1; j++) // Cannot individually bold if line sets whole bold
                                            {
                                                CellRange cr = Grid.GetCellRange(row, j);
                                                if (cr.Style != null && cr.Style.Name == Grid.styleNegativeValue.Name)
                                                    cr.Style = styleBoldNegative;
                                                else if (cr.Style != null && cr.Style.Name == Grid.stylePositiveValue.Name)
                                                    cr.Style = styleBoldPositive;
                                                else
                                                    cr.Style = styleBoldNeutral;
                                            }
                                            break;
                                        case 1:
                                            c.Style = styleBoldPositive;
                                            break;
                                    }
                                }
                                else
                                {
                                    // Without bold, the whole row is coloured by the ColorRed
                                    // sign.
                                    c.Style = (highLow < 0) ? Grid.styleNegativeValue : Grid.stylePositiveValue;
                                }
                            }
                            row++;
                        }
                        // Tracks the tallest column after hidden groups were skipped, so it can be
                        // smaller than numRows.
                        maxRows = Math.Max(maxRows, row);
                        col += (1 + cc.NumSubColumns);
                    }
                    // Trims the surplus rows that the numRows estimate reserved for skipped
                    // groups.
                    Grid.Rows.Count = maxRows; // Because thereis a filled row+1

                    // Keep selection only if still a position row
                    if (InitSelTopIndex < Grid.Rows.Fixed || InitSelTopIndex >= Grid.Rows.Count || !(Grid.Rows[InitSelTopIndex].UserData is MTTradePosition))
                    {
                        // The old selection is kept only while the row index still exists, is not
                        // fixed, and the row carries an MTTradePosition.
                        InitSelTopIndex = -1;
                    }
                    if (InitSelBottomIndex < Grid.Rows.Fixed || InitSelBottomIndex >= Grid.Rows.Count || !(Grid.Rows[InitSelBottomIndex].UserData is MTTradePosition))
                    {
                        InitSelBottomIndex = -1;
                    }

                    // If only one end survived, it is copied to the other, giving a one-row
                    // selection.
                    if (InitSelTopIndex > 0 || InitSelBottomIndex > 0)
                    {
                        if (InitSelTopIndex < 0)
                            InitSelTopIndex = InitSelBottomIndex;
                        else if (InitSelBottomIndex < 0)
                            InitSelBottomIndex = InitSelTopIndex;
                        // Selection is restored later on the UI queue, after EndUpdate. The
                        // control may be closed or disposed by then, so that is checked first.
                        UIPost((a) =>
                        {
                            if (IsDisposed || this.IsClosed)
                                return;
                            // Restore selection
                            Grid.Row = InitSelTopIndex;
                            Grid.RowSel = InitSelBottomIndex;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a bad template leaves a partial grid
                // instead of crashing the UI.
                MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex, "TradeBalancesUC.POPULATE");
            }
            finally
            {
                // Runs on every exit path, including the early returns, to resize columns and
                // release the grid update and layout suspension.
                ResizeAllColumns();

                Grid.EndUpdate();
                ResumeLayout();
                if (MTLogging.Level(10))
                    System.Diagnostics.Debug.WriteLine(string.Format("TradeBalancesUC - POPULATE ENDED."));
            }
        }

        /// <summary>
        /// Appends one description/value row and stores the balance record as UserData on the first
        /// cell. Failures are logged.
        /// </summary>
        private void PopulateRowItem(MTTradeBalanceField rec, List<MTTradeBalanceField> balances)
        {
            Row row = null;
            try
            {
                row = Grid.Rows.Add();
                row[0] = rec.Desc;
                row[1] = rec.Value;
                CellRange r = Grid.GetCellRange(row.Index, 0);
                r.UserData = rec;
            } catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Any change in the balances rebuilds the whole grid asynchronously rather than updating
        /// single cells.
        /// </summary>
        private void Balances_ItemsChanged(object sender, EventArgs e)
        {
            PopulateRowsAsync();
        }

        #region Overrides

        /// <summary>
        /// Account changes are never vetoed.
        /// </summary>
        public override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {
            return true;
        }

        /// <summary>
        /// Dropping the balances unsubscribes from the old account, so the repopulate fetches
        /// balances for the new one.
        /// </summary>
        public override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            CurrentBalances = null;
            PopulateRowsAsync();
        }
        /// <summary>
        /// Unsubscribes so balance changes stop triggering repopulates after the window closes.
        /// </summary>
        public override void OnParentFormClosed()
        {
            CurrentBalances = null;
        }


        /// <summary>
        /// This view has no symbol rows and no filtering, so symbol queries report nothing and
        /// filter calls do nothing.
        /// </summary>
        public override bool HasSymbol(String searchSymbol)
        {
            return false;
        }

        public override IEnumerable<MTSymbol> GetSymbols()
        {
            return null;
        }

        public override void ApplyFilter(List<Row> filterRows = null)
        {
        }

        public override bool IsFiltered
        {
            get
            {
                return false;
            }
        }
        public override void FilterClear()
        {
        }

        /// <summary>
        /// Only asks the streamer to request balances and does not touch the grid. It returns
        /// silently when there is no account or no streamer, and it looks the streamer up again
        /// rather than using lastStreamer.
        /// </summary>
        public override void RefreshData(bool manualRefresh = true)
        {
            if (TradeParent == null || TradeParent.Account == null)
                return;

            IBaseStreamer _streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(TradeParent.Account, null, false);
            if (_streamer == null)
                return;

            _streamer.TradeReqBalances(TradeParent.Account.AccountID, manualRefresh);
        }

        /// <summary>
        /// The alternate style is cleared first so that turning striping off also removes the old
        /// stripe colours.
        /// </summary>
        protected override void UpdateGridSettings()
        {
            Grid.HighlightFullRow = false;
            Grid.HighlightHighLow = MTSettings.GRID_HighlightHighLow;
            // Alternate rows
            Grid.Styles.Alternate.Clear();
            if (Grid.StripeRows && Grid.StyleAlternate != null)
            {
                Grid.Styles.Alternate.MergeWith(Grid.StyleAlternate);
            }
        }

        /// <summary>
        /// _populateRows returns early while suspended. ResumeUpdates repopulates to pick up
        /// changes that arrived in the meantime.
        /// </summary>
        public override void SuspendUpdates()
        {
            _updatesSuspended = true;
        }
        public override void ResumeUpdates()
        {
            _updatesSuspended = false;
            PopulateRowsAsync();
        }
        public override bool UpdatesSuspended
        {
            get { return _updatesSuspended; }
        }

        /// <summary>
        /// The top row is saved and restored around the scheme change so the scroll position
        /// survives it.
        /// </summary>
        public override void SetColorScheme(string colorSchemeID)
        {
            int prevTopRow = Grid.TopRow;
            var oldScheme = Grid.ColorSchemeID;
            ShownColorSchemeID = colorSchemeID;
            Grid.SetColorScheme(colorSchemeID);
            Grid.TopRow = prevTopRow;

            // The header style is the Fixed style, left aligned, one point larger and bold. For
            // example, a 9 pt Fixed font gives a 10 pt bold header.
            styleRowHeader = Grid.Styles.Add("RowHeader");
            styleRowHeader.MergeWith(Grid.Styles.Fixed);
            styleRowHeader.TextAlign = TextAlignEnum.LeftCenter;
            styleRowHeader.Font = Util.Paintbox.Font(styleRowHeader.Font.Name, styleRowHeader.Font.Size + 1, FontStyle.Bold);
            // All bold variants take the header font, so bold values share its larger size. Their
            // names matter because _populateRows compares style names.
            styleBoldNeutral = Grid.Styles.Add("BoldNeutral");
            styleBoldNeutral.Font = Util.Paintbox.Font(styleRowHeader.Font, FontStyle.Bold);
            styleBoldPositive = Grid.Styles.Add("BoldPositive");
            styleBoldPositive.MergeWith(Grid.stylePositiveValue);
            styleBoldPositive.Font = Util.Paintbox.Font(styleRowHeader.Font, FontStyle.Bold);
            styleBoldNegative = Grid.Styles.Add("BoldNegative");
            styleBoldNegative.MergeWith(Grid.styleNegativeValue);
            styleBoldNegative.Font = Util.Paintbox.Font(styleRowHeader.Font, FontStyle.Bold);

            // Repopulates only once the parent is loaded, so the new styles reach existing cells.
            if (MTParent != null && MTParent.IsLoaded)
            {
                PopulateRowsAsync();
            }
        }

        /// <summary>
        /// Calls the base SetColorScheme directly, so this class's header and bold styles are not
        /// rebuilt and no repopulate happens on this path.
        /// </summary>
        public override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            base.OnVisualThemeChanged(NewStyle);
            base.SetColorScheme(ShownColorSchemeID);
        }

        /// <summary>
        /// No column menu is offered, because columns come from the template.
        /// </summary>
        public override PRIRONOR.RegWin.MTThemedContextMenu ColumnMenu
        {
            get { return null; }
        }

        /// <summary>
        /// Columns are resized after a font change so the values fit the new text size.
        /// </summary>
        public override bool GridFontChange(float ChangeAmount)
        {
            bool result = base.GridFontChange(ChangeAmount);
            ResizeAllColumns();
            return result;
        }
        #endregion
    }
}
