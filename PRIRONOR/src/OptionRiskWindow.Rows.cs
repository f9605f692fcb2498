/*
 * Keeps the option-risk window's position rows, its saved layout and its ribbon handlers in step
 * with each other. The list Opt holds every row; adding, editing or removing a row changes Opt,
 * then SyncSymbols shares market data between rows with the same symbol, Populate rebuilds the
 * grid from Opt, and ResetTheChart redraws the chart, in that order. GetParams copies window,
 * ribbon and chart state into an MTLayoutOptionRisk. SetParams does the reverse and keeps
 * already-loaded symbol data for rows whose symbol survives the reload. OnLayoutLoaded then
 * applies the ribbon values held in _layoutParams and connects the price scrollbar, whose moves
 * set SpotValue and PriceRadius for the chart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.MTLookup;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using PRIRONOR.SettingsUI;
using C1.Win.C1Input;
using PRIRONOR.Charting;
using C1.Win.C1Themes;

namespace PRIRONOR
{
    /// <summary>
    /// Option risk window: lists option and stock positions in a grid and charts their profit and loss.
    /// </summary>
    public partial class OptionRiskWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        public override int DisplayGroup => 30;
        public override string DisplayType => "OPTRISK";

        public static bool AllowMultipleInstancesSTRINGREF => true;

        protected override MTLayoutBase GetParams()
        {
            // The direct cast throws InvalidCastException if the base class returns a layout of
            // any other type.
            MTLayoutOptionRisk op = (MTLayoutOptionRisk)base.GetParams();

            op.StreamerID = StreamerID;
            op.QuotesActive = QuotesActive;
            op.FontSizeIncrease = FontSizeIncrease;
            op.ColorSetID = ColorSetID;
            op.ShowLevelI = this.ShowLevelI;
            op.ViewOptions = ViewOptions;
            op.AccountKey = AccountKey;
            op.KeepAccountLinked = KeepAccountLinked;

            op.SplitPosition = splitter1.SplitPosition;
            op.UnderlyingSymbol = StrSymbol;
            op.Symbol = new MTSymbol("**NA**"); //unused
            op.PriceRadius = PriceRadius;
            op.SpotPrice = SpotValue;
            op.StepBy = ribStepBy.Text;
            op.Volatility = (double)ribVolatility.Value;
            op.LineDate = ribDate.Value;
            op.ZeroRiskRate = ZeroRiskRate;
            op.Yield = (double)ribYield.Value;
            op.SelectedLine = SelectedLine;
            op.LegendPos = LegendPos;
            // Both arrays are sized from the chart's own arrays. Each non-null line is stored as
            // its Copy() result, and null slots stay null.
            op.VolLines = new OptLineDefinition[Chart.VolLines.Length];
            op.DateLines = new OptLineDefinition[Chart.DateLines.Length];
            for (int i = 0; i < Chart.VolLines.Length; i++)
            {
                op.VolLines[i] = Chart.VolLines[i]?.Copy();
            }
            for (int i = 0; i < Chart.DateLines.Length; i++)
            {
                op.DateLines[i] = Chart.DateLines[i]?.Copy();
            }
            // Each row is saved through the OptionRiskInfo copy constructor. If Opt is null, the
            // method returns null instead of a layout.
            if (Opt != null)
            {
                op.Opt = new List<OptionRiskInfo>();
                foreach (OptionRiskInfo opt in Opt)
                {
                    op.Opt.Add(new OptionRiskInfo(opt));
                }
            }
            else
                op = null;
            return op;
        }
        protected override bool OnSymbolChangedPreview(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            // When the restricted symbol differs from the requested one, access is prompted for
            // unless the request is the "**NA**" placeholder used elsewhere in this class.
            // Returning false stops the symbol change.
            string validSymbol = MTSymbolContract.GetRestrictedSymbol(newSymbol?.Symbol, MTSettings.ACCOUNT_RestrictOptRiskSymbols);
            if (validSymbol != newSymbol?.Symbol && newSymbol?.Symbol != "**NA**")
            {
                if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.AccessOptRisk, SymbolRestriction: true))
                    return false;
            }
            return base.OnSymbolChangedPreview(oldSymbol, newSymbol);
        }
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            // Works out which underlying the account may open, starting from the symbol stored in
            // the layout.
            var validSymbol = MTSymbolContract.GetRestrictedSymbol((value as MTLayoutOptionRisk)?.UnderlyingSymbol, MTSettings.ACCOUNT_RestrictOptRiskSymbols);
            if (!string.IsNullOrWhiteSpace(validSymbol))
            {
                // Attempt to apply a configuration with symbol closest to that configured
                if (validSymbol == "N/A" || (validSymbol != (value as MTLayoutOptionRisk)?.UnderlyingSymbol && 
                    value is MTLayoutOptionRisk to && to.Opt?.Count > 0))
                {
                    validSymbol = "**NA**";
                    (value as MTLayoutOptionRisk).UnderlyingSymbol = validSymbol;
                }
                value.Symbol = new MTSymbol(validSymbol);
            }
            // The base class may return a layout of another type, which is handled below.
            MTLayoutBase op = base.SetParams(value, InUIThread);

            if (op is MTLayoutTradeBase trade_layout)
            {
                this.AccountKey = PRIRONOR.Streamer.StreamerSystem.ValidateAccountKey(trade_layout.AccountKey);
                this.KeepAccountLinked = trade_layout.KeepAccountLinked;
            }

            //try to clone from another layout type
            if (op != null && !(op is MTLayoutOptionRisk))
            {
                op = new MTLayoutOptionRisk(op);
                if (IsLoaded)
                {
                    ((MTLayoutOptionRisk)op).StreamerID = StreamerID;
                    ((MTLayoutOptionRisk)op).QuotesActive = QuotesActive;
                    if (quotePanel != null) (op as MTLayoutOptionRisk).StreamRefreshInterval = quotePanel.StreamRefreshInterval;
                    ((MTLayoutOptionRisk)op).FontSizeIncrease = FontSizeIncrease;
                    ((MTLayoutOptionRisk)op).ColorSetID = ColorSetID;
                    ((MTLayoutOptionRisk)op).ShowLevelI = this.ShowLevelI;
                    ((MTLayoutOptionRisk)op).ViewOptions = this.ViewOptions;
                }
            }
            // The old rows are kept only so their SymData can be reused by the matching loop
            // below.
            var previousOpt = this.Opt;
            this.Opt = new List<OptionRiskInfo>();

            MTLayoutOptionRisk optconfig = op as MTLayoutOptionRisk;
            if (optconfig != null)
            {
                StreamerID = optconfig.StreamerID;
                QuotesActive = optconfig.QuotesActive;
                StreamRefreshInterval = (op as MTLayoutOptionRisk).StreamRefreshInterval;
                FontSizeIncrease = optconfig.FontSizeIncrease;
                ColorSetID = optconfig.ColorSetID;
                ShowLevelI = optconfig.ShowLevelI;
                ViewOptions = optconfig.ViewOptions;

                if (optconfig.Opt != null)
                    foreach (OptionRiskInfo opt in optconfig.Opt)
                    {
                        bool added = false;
                        // A restored row takes SymData from the first old row with the same symbol
                        // and non-null data. Otherwise it starts with null. Example: an old row
                        // for X with data and a saved row for X give a new X row that shares that
                        // data.
                        foreach (var o in previousOpt)
                        {
                            if (o.Symbol == opt.Symbol && o.SymData != null)
                            {
                                Opt.Add(new OptionRiskInfo(opt) { SymData = o.SymData });
                                added = true;
                                break;
                            }
                        }
                        if(!added) 
                        {
                            Opt.Add(new OptionRiskInfo(opt) { SymData = null });
                        }
                    }

                // Shares data again among duplicate symbols inside the new list, because only one
                // old match was copied per row.
                SyncSymbols();

                PriceRadius = optconfig.PriceRadius;
                SelectedLine = optconfig.SelectedLine;
                // The saved legend position replaces the current one only when the current one is
                // not empty.
                if (!LegendPos.IsEmpty)
                    LegendPos = optconfig.LegendPos;
                // Each slot is copied on its own. An exception, such as a saved array shorter than
                // the chart's, is logged and the loop goes on to the next slot.
                if(optconfig.VolLines!=null)
                    for (int i = 0; i < Chart.VolLines.Length; i++)
                    {
                        try
                        { Chart.VolLines[i] = optconfig.VolLines[i]?.Copy(); }
                        catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
                    }
                if (optconfig.DateLines != null)
                    for (int i = 0; i < Chart.DateLines.Length; i++) 
                    {
                        try
                        { Chart.DateLines[i] = optconfig.DateLines[i]?.Copy(); }
                        catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
                    }
            }

            // Clamps the refresh interval into 1..999; for example 0 shows as 1 and 1500 shows as
            // 999.
            ribRefreshRate.Value = Math.Max(1, Math.Min(999, quotePanel.StreamRefreshInterval));
            if (string.IsNullOrWhiteSpace(StreamerID))
            {
                if (!string.IsNullOrWhiteSpace(MTSettings.LastL1SourceID))
                {
                    StreamerID = MTSettings.LastL1SourceID;
                }
            }
            return op;
        }
        protected override MTLayoutBase GetNewParamsObj()
        {
            // Supplies the layout type that GetParams casts to and SetParams fills.
            return new MTLayoutOptionRisk();
        }

        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            try
            {
                // Returns early on a closed or disposed window, so no control is touched after
                // teardown.
                if (IsClosed || IsDisposed)
                    return;
                // If _layoutParams is not an MTLayoutOptionRisk, op is null, and the
                // NullReferenceException below is caught and logged.
                var op = _layoutParams as MTLayoutOptionRisk;
                // A split position of zero or less, a zero spot price or a blank step value leaves
                // the current control value as it is.
                if (op.SplitPosition > 0) this.splitter1.SplitPosition = op.SplitPosition;
                if (op.SpotPrice != 0d) SpotValue = op.SpotPrice;
                if (!string.IsNullOrWhiteSpace(op.StepBy)) ribStepBy.Text = op.StepBy;
                ribVolatility.Value = (decimal)op.Volatility;
                ribYield.Value = (decimal)op.Yield;
                var date = op.LineDate;
                // A saved line date before today, taken as UTC minus five hours, is moved up to
                // that date. For example, a date from last week becomes today's date.
                if (date < DateTime.UtcNow.AddHours(-5).Date)
                    op.LineDate = DateTime.UtcNow.AddHours(-5).Date;
                ribDate.Value = op.LineDate;
                ribZeroRiskRate.Value = (decimal)ZeroRiskRate;
                ribYield.Value = (decimal)op.Yield;
                if (QuotesActive) StreamSubscribe(false, false);
                // Cleared only after the ribbon controls above have been given their layout
                // values.
                IgnoreCMBChange = false;

                // A zero rate is replaced by the default from settings.
                if (ribZeroRiskRate.Value == 0) ribZeroRiskRate.Value = (decimal)MTSettings.OPT_ZeroRiskRate;

                GridFontChange(0f);

                Populate();
                ResetTheChart();
                numEdit.SetCustomIncrement(0.01m);
                UpdateFontTootips();
                // The scrollbar handlers are attached here, after the chart has first been built.
                // MinTime takes the window's MINSPAN.
                MainScrollBar.Changed += MainScrollBar_Changed;
                MainScrollBar.MouseUp += MainScrollBar_MouseUp;
                MainScrollBar.MinTime = this.MINSPAN;
            }

            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        private void ribColors_DropDown(object sender, EventArgs e)
        {
            // The colour list is filled on the first drop-down and reused after that.
            if (ribColors.Items.Count == 0) PopulateRibColors();
        }
        private void ribRefreshRate_ValueChanged(object sender, EventArgs e)
        {
            // Before loading completes, value changes, including the one SetParams makes, do not
            // reach the streamer.
            if (!IsLoaded) return;
            StreamRefreshInterval = (int)ribRefreshRate.Value;
        }
        /// <summary>
        /// The interval is stored on the quote panel. Setting it also asks the current streamer, if
        /// any, to change the refresh for this window's subscription.
        /// </summary>
        public int StreamRefreshInterval
        {
            get { return quotePanel.StreamRefreshInterval; }
            set
            {
                quotePanel.StreamRefreshInterval = value;
                CurrentStreamer?.ChangeRefresh(this.StreamSubID, quotePanel.StreamRefreshInterval, quotePanel.AutoRefreshTimeFrameID);
            }
        }
        private void ribBtManualRefresh_Click(object sender, EventArgs e)
        {
            // The quote panel is always refreshed. The streamer is forced only when it is a
            // snapshot streamer and one is present.
            quotePanel.ForceRefresh();
            if (!IsSnapshotStreamer || CurrentStreamer == null) return;//bail if not a pull/snapshot style streamer
            CurrentStreamer?.ForceRefresh(StreamSubID);
        }
        private void ribBtFontGrow_Click(object sender, EventArgs e)
        {
            // Font size changes in steps of 0.5, in either direction.
            GridFontChange(0.5f);
        }
        private void ribBtFontShrink_Click(object sender, EventArgs e)
        {
            GridFontChange(-0.5f);
        }
        private void ribSetDefault_Click(object sender, EventArgs e)
        {
            MTSettings.SaveFormDefault(this);
        }
        private void ribItem_GotFocus(object sender, EventArgs e)
        {
            // While a ribbon item has focus, the flag stays set. For a numeric edit, its control
            // and the handle of its text box are recorded; any other item clears both.
            EditingTextSoNoNewSymbol = true;
            if (sender is MTRibNumericEdit)
            {
                NumSpinControl = sender as MTRibNumericEdit;
                NumSpinHandle = NumSpinControl.TextBox.Handle;
            }
            else
            {
                NumSpinControl = null;
                NumSpinHandle = IntPtr.Zero;
            }
        }
        private void ribItem_LostFocus(object sender, EventArgs e)
        {
            // Clears the same state that the focus handler set.
            EditingTextSoNoNewSymbol = false;
            NumSpinControl = null;
            NumSpinHandle = IntPtr.Zero;
        }
        private void ribbonGroup3_DialogLauncherClick(object sender, EventArgs e)
        {
            MTSettings.ShowSettingsWindow(typeof(SettingsSourcesConfigure), StreamerID);
        }
        private void ribBtAddOption_Click(object sender, EventArgs e)
        {
            AddOptionRow();
        }
        private void ribBtAddStock_Click(object sender, EventArgs e)
        {
            AddStockRow();
        }
        private void ribBtRemoveRow_Click(object sender, EventArgs e)
        {
            RemoveRow();
        }
        private void AddOptionRow()
        {
            // The selector opens at the mouse position. Only index, stock, ETF and future
            // underlyings are passed to it; any other symbol type is passed as null. Nothing opens
            // for the placeholder symbol.
            var pt = Point.Empty;
            string symbol = null;
            pt = Cursor.Position;
            symbol = StrSymbol;
            if (symbol == "**NA**") return;
            switch (MTSymbolContract.GetSymbolType(symbol))
            {
                case SymbolType.Index:
                case SymbolType.Stock:
                case SymbolType.ETF:
                case SymbolType.Future:
                    break;
                default:
                    symbol = null;
                    break;
            }
            // The chosen contract comes back through AddFromChainSelection.
            OptionSymbolSelector.Show(this, pt, symbol, (string optSym, DialogResult res) => { AddFromChainSelection(optSym, res); }, null, true, false);
        }
        private void EditOptionRow(int rowIndex)
        {
            var pt = Point.Empty;
            string symbol = null;
            pt = Cursor.Position;
            symbol = StrSymbol;
            // Also refuses header rows and indexes past the last row.
            if (symbol == "**NA**" || (rowIndex < Grid.Rows.Fixed || rowIndex >= Grid.Rows.Count)) return;
            switch (MTSymbolContract.GetSymbolType(symbol))
            {
                case SymbolType.Index:
                case SymbolType.Stock:
                case SymbolType.ETF:
                case SymbolType.Future:
                    break;
                default:
                    symbol = null;
                    break;
            }
            // The starting symbol and the row index are kept in fields that EditFromChainSelection
            // reads. Only one edit can be tracked at a time.
            initialEditOptSymbol = (Grid.Rows[rowIndex].UserData as OptionRiskInfo)?.Symbol;
            currentEditRow = rowIndex;
            OptionSymbolSelector.Show(this, pt, symbol, (string optSym, DialogResult res) => { EditFromChainSelection(optSym, res); },initialEditOptSymbol, true, true);
        }
        private void AddStockRow()
        {
            try
            {
                // The price comes from the quote panel, then from lastSymData, then 0. A zero
                // price sets resetStockAtPrice.
                var price = quotePanel.QuoteLast;
                if (price == 0) price = lastSymData?.Last ?? 0;
                // Adds a row for the current underlying, built from the constructor with 100 and
                // the price found above.
                Opt.Add(new OptionRiskInfo(true, 100, price) { Symbol = StrSymbol });
                SyncSymbols();
                if (price == 0) resetStockAtPrice = true;
                Populate();
                ResetTheChart();
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
        }
        private void RemoveRow(int? row = null)
        {
            // Defaults to the grid's current row. Header rows, out-of-range indexes and rows
            // without an OptionRiskInfo are ignored.
            var rw = row ?? this.Grid.Row;
            if (rw < this.Grid.Rows.Fixed || rw >= this.Grid.Rows.Count) return;
            var orptrec = this.Grid.Rows[rw].UserData as OptionRiskInfo;
            if (orptrec != null)
            {
                this.Opt.Remove(orptrec);
                SyncSymbols();
                this.Populate();
                this.ResetTheChart();
            }
        }
        /// <summary>
        /// When called, it tries to add a symbol to the grid based on the passed value.
        /// </summary>
        /// <param name="optionSymbol"></param>
        private void AddFromChainSelection(string optionSymbol, DialogResult dlgResult)
        {
            // Does nothing when the dialog did not return OK or no symbol came back.
            if (string.IsNullOrWhiteSpace(optionSymbol) || dlgResult != DialogResult.OK) return;
            try
            {
                var sym = new MTSymbolContract(optionSymbol);
                // A new option takes the quantity of the first option row already in the list, or
                // 1 when there is none. For example, an existing option of 5 gives a new row of 5.
                int qty = Opt.FirstOrDefault(X => X.IsOption)?.Qty ?? 1;
                Opt.Add(new OptionRiskInfo(true, sym.GetSystemSymbol(), qty, 0d));
                SyncSymbols();
                // Chart lines are reset only when this is the first row in the list.
                if (Opt.Count == 1) ResetLines();
                Populate();
                ResetTheChart();
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
        }
        /// <summary>
        /// Compares every pair of rows in order. For a matching symbol, the earlier row's SymData
        /// wins when set; otherwise the later row's data is copied back. Example: A(null), B(data),
        /// C(null) with one symbol gives A the data from B, and then C the same data from A.
        /// </summary>
        private void SyncSymbols()
        {
            for (int i = 0; i < Opt.Count - 1; i++)
            {
                for (int j = i + 1; j < Opt.Count; j++)
                {
                    if (Opt[i].Symbol == Opt[j].Symbol)
                    {
                        if (Opt[i].SymData != null) Opt[j].SymData = Opt[i].SymData;
                        else if (Opt[j].SymData != null) Opt[i].SymData = Opt[j].SymData;
                    }
                }
            }
        }
        private void EditFromChainSelection(string optionSymbol, DialogResult dlgResult)
        {
            // A cancelled dialog falls back to the symbol recorded when the edit began.
            if (dlgResult == DialogResult.Cancel)
            {
                optionSymbol = initialEditOptSymbol;
            }
            if (string.IsNullOrWhiteSpace(optionSymbol) || (currentEditRow < Grid.Rows.Fixed || currentEditRow >= Grid.Rows.Count)) return;
            try
            {
                var row = Grid.Rows[currentEditRow].UserData as OptionRiskInfo;
                if (row == null) return;
                var sym = new MTSymbolContract(optionSymbol);
                // Only a changed symbol updates the row. Strike, call/put and expiry come from the
                // parsed contract, the symbol is stored as given, and AtPrice is reset to 0.
                if (sym.GetSystemSymbol() != row.Symbol)
                {
                    row.Strike = (double)sym.StrikePrice;
                    row.Call = sym.CallPut;
                    row.Exp = sym.ExpireDate;
                    row.Symbol = optionSymbol;
                    row.AtPrice = 0;
                    Populate();
                    ResetTheChart();
                }
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
        }
        protected override void OnLoadCompleted(EventArgs e)
        {
            if (IsClosed || IsDisposed)
                return;
            // Returns before the base call on a closed or disposed window.
            base.OnLoadCompleted(e);
            // Source loading is posted to the UI queue rather than run here.
            UIPost(PopulateSources, null);
            ribDate.Value = DateTime.Now.Date;
            MakeParamsVisByStep();
            Populate();
            ResetTheChart();
        }
        private void MainScrollBar_MouseUp(object sender, MouseEventArgs e)
        {
            // Redraws the chart once more when the scrollbar is released.
            ResetTheChart();
        }
        private double Floor(double val)
        {
            // Rounds down to a multiple of 0.5, with a floor of 0.1. For example, 12.3 becomes
            // 12.0, and 0.3 becomes 0.0 and then 0.1.
            return Math.Max(0.1, Math.Floor(val / 0.5) * 0.5);
        }
        private double Ceil(double val)
        {
            // Returns its input unchanged.
            return val;
        }
        private void MainScrollBar_Changed(double newPos, double newSpan, bool ResizedLeft, bool ResizedRight)
        {
            double min = Chart.MinimumX;
            double max = Chart.MaximumX;
            double middle = newPos + (newSpan / 2);
            // Resizing on the right moves only the maximum, and resizing on the left moves only
            // the minimum. A plain drag moves both by the current radius. Example: a drag with
            // newPos 90, newSpan 20 and PriceRadius 10 gives middle 100, max 110 and min 90.
            if (ResizedRight)
            {
                PriceRadius = newSpan / 2;
                max = Ceil(middle + PriceRadius);
            }
            else if (ResizedLeft)
            {
                PriceRadius = newSpan / 2;
                min = Floor(middle - PriceRadius);
            }
            else
            {
                max = Ceil(middle + PriceRadius);
                min = Floor(middle - PriceRadius);
            }
            // Radius and spot price are recomputed from the final bounds, so the rounding in Floor
            // shifts the chart's centre.
            PriceRadius = (max - min) / 2;
            middle = (max + min) / 2;
            SpotValue = middle;
            ResetTheChart();
        }

        public PictureBox MakeNewOverlay()
        {
            PictureBox pb;
            pb = new PictureBox();
            pb.Name = "Overlay";
            pb.Visible = true;
            pb.Paint += new PaintEventHandler(this.Overlay_Paint);
            // Child index 0 puts the overlay in front of the form's other controls. Its drawing is
            // done by Overlay_Paint.
            Controls.Add(pb);
            Controls.SetChildIndex(pb, 0);
            return pb;
        }

        private void Populate()
        {
            Grid.BeginUpdate();
            try
            {
                // The selection and the scroll position are saved so they can be restored after
                // the rows are rebuilt.
                int selRow = Grid.Row;
                Point scrollPos = Grid.ScrollPosition;
                C1.Win.C1FlexGrid.Row gridRow = null;
                // Keeps only the first row and removes every data row.
                Grid.Rows.Count = 1;
                // The trade column is hidden when ORATradingEnabled is set, and its image is
                // skipped below.
                if (ORATradingEnabled) Grid.Cols[8].Visible = false;
                foreach (OptionRiskInfo opt in Opt)
                {
                    if (opt.IsOption)
                    {
                        // Option rows are added in list order. The expiry is written as formatted
                        // text.
                        gridRow = Grid.Rows.Add();
                        gridRow[2] = opt.Call ? "Call" : "Put";
                        gridRow[3] = opt.Strike;
                        gridRow[4] = opt.Exp.ToString("MMM dd, yyyy");
                    }
                    else
                    {
                        // Each non-option row is inserted directly below the header, so these rows
                        // come above the options and a later one comes above an earlier one.
                        gridRow = Grid.Rows.Insert(1);
                        gridRow[2] = "Underlying";
                    }
                    // UserData links each grid row to its list entry. RemoveRow, EditOptionRow and
                    // ReadGridRow depend on this link.
                    gridRow.UserData = opt;
                    gridRow[0] = opt.Enabled;
                    gridRow[1] = opt.BuySell ? "Buy" : "Sell";
                    gridRow[5] = opt.Qty;
                    gridRow[6] = opt.AtPrice;
                    Grid.SetCellImage(gridRow.Index, 7, cmdImageCancel);
                    if (!ORATradingEnabled) Grid.SetCellImage(gridRow.Index, 8, cmdImageTrade);
                }
                // The old selection is restored only if that index still exists after the rebuild.
                if (selRow >= Grid.Rows.Fixed && selRow < Grid.Rows.Count)
                {
                    Grid.Row = selRow;
                    Grid.ScrollPosition = scrollPos;
                }
                // Resubscribes after every rebuild, so the symbols in the rows are streamed.
                StreamSubscribe(false, true);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowIndicator, null, null, ex);
            }
            finally
            {
                // Ends the update batch even when filling the rows fails.
                Grid.EndUpdate();
            }
        }

        private bool ReadGridRow(int rowNum)
        {
            // Returns false for header rows, out-of-range indexes and rows without an
            // OptionRiskInfo.
            if (rowNum < Grid.Rows.Fixed || rowNum >= Grid.Rows.Count) return false;
            var gridRow = Grid.Rows[rowNum];
            var opt = gridRow.UserData as OptionRiskInfo;
            if (opt == null) return false;

            bool enabled = (bool)gridRow[0];
            bool buy = (string)gridRow[1] == "Buy";
            int qty = (int)gridRow[5];
            double atPrice = (double)gridRow[6];
            bool call = false;
            double strike = 0d;
            DateTime exp = DateTime.MinValue;
            if (opt.IsOption)
            {
                call = (string)gridRow[2] == "Call";
                strike = (double)gridRow[3];
                exp = (DateTime)gridRow[4];
            }
            // Writes cell values back into the row's entry. It returns true only when at least one
            // value differs. Non-option rows keep their call, strike and expiry fields untouched.
            if (opt.Enabled != enabled || opt.BuySell != buy || opt.Qty != qty || opt.AtPrice != atPrice
                || (opt.IsOption && (opt.Call != call || opt.Strike != strike || opt.Exp != exp)))
            {
                opt.Enabled = enabled;
                opt.BuySell = buy;
                opt.Qty = qty;
                opt.AtPrice = atPrice;
                if (opt.IsOption)
                {
                    opt.Call = call;
                    opt.Strike = strike;
                    opt.Exp = exp;
                }
                return true;
            }
            return false;
        }

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);
            // The stream is dropped and then reopened for the new symbol if quotes are active.
            // Spot price and yield are reset to zero.
            StreamUnsubscribe();
            SpotValue = 0d;
            ribYield.Value = 0m;
            if (QuotesActive) StreamSubscribe(false, false);
            ribTxtSymbol.Text = newSymbol.Symbol;
            // Outside settings load, a real change of symbol clears every row and requests the
            // option chain. The source is the quote streamer or the default option source,
            // depending on a setting.
            if (!InLoadSettings && oldSymbol != newSymbol)
            {
                Opt.Clear();
                SyncSymbols();
                Populate();
                ResetTheChart();
                string sourceID = MTSettings.OPT_ChainUseQuoteSource ? StreamerID : MTSettings.DefaultOptionSourceID;
                MTSettings.OptionChains.RequestOptionChain(newSymbol.Symbol, new OptionChainNotifyHandler(OnReceivedOptionChain), ref sourceID, false);
            }
            quotePanel.CurrentStreamer = CurrentStreamer;
            // The quote panel is cleared only when the symbol really changed.
            if (oldSymbol == newSymbol)
            {
                quotePanel.Symbol = newSymbol.Symbol;
            }
            else
            {
                quotePanel.Clear();
                quotePanel.Symbol = newSymbol.Symbol;
            }
        }

        private void OnReceivedOptionChain(OptionChainNotifyEventArgs args)
        {
            // A chain kept for an earlier symbol is dropped. Notices for any symbol other than the
            // current one are ignored.
            if (CurrentChain?.Symbol != StrSymbol) CurrentChain = null;
            if (args.Symbol != StrSymbol) return;
            // The root symbols are rebuilt from the newly fetched chain. A null chain leaves the
            // list empty.
            CurrentChainSymbols.Clear();
            CurrentChain = MTSettings.OptionChains.GetOptionChain(args.Symbol, true);
            List<string> roots = CurrentChain?.GetRootSymbols();
            if (roots != null) CurrentChainSymbols.AddRange(roots);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Delayed actions are cancelled only when the close has not been cancelled.
            if (e.Cancel) return;
            _delayedActionCancel.Cancel();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                if (LEDUpdater != null)
                {
                    LEDUpdater.Dispose();
                }
                // Removes the settings handlers and stops streaming. A failure here is logged, and
                // the base close still runs in the finally block.
                MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
                MTSettings.TypeFormatChanged -= MTSettings_TypeFormatChanged;
                MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
                StreamUnsubscribe();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                    string.Format("OptionRiskWindow - Cleanup onFormClosed - Streamer Unsubscribe. Form: {0}", Name), null, ex, "CLEANUP");
            }
            finally
            {
                base.OnFormClosed(e);
            }
        }

        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                // Builds a new list on each read, with the historical data action left out of this
                // window's popup menu.
                var items = new List<MTShortcuts.Action>();
                items.Add(MTShortcuts.Action.Global_HistData);
                return items;
            }
        }
    }
}
