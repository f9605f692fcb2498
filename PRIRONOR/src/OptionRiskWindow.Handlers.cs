/*
 * Handles the option risk window's user actions: the ribbon buttons for settings files, making a
 * portfolio, clearing rows, trading and choosing greek lines, plus painting of the greek panel and
 * mouse handling on the leg grid. All of them work on the shared Opt list of legs. A grid edit
 * reaches a leg through ReadGridRow, Populate rebuilds the grid from Opt, and ResetTheChart
 * redraws the chart. Grid clicks are handled in two steps: MouseDown records the cell in
 * _gridClickLocation, and MouseClick acts only when the button comes up on that same cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.MTLookup;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Columns of the option risk leg grid, in the order Populate fills them.
    /// </summary>
    public enum RECListColumns
    {
        ENABLED = 0,
        BUY_SELL = 1,
        PUT_OR_CALL = 2,
        STRIKE = 3,
        EXPIRATION = 4,
        POSITION = 5,
        AT_PRICE = 6,
        /// <summary>
        /// Holds the cancel image; a left click here removes the row through RemoveRow.
        /// </summary>
        COMMAND = 7,
        /// <summary>
        /// Holds the trade image, which Populate hides while ORATradingEnabled is set; a click
        /// sends this one leg to the trade ticket.
        /// </summary>
        TRD_COMMAND = 8,
        /// <summary>The grid shows no symbol column; the symbol stands in the row's data.</summary>
        SYMBOL = 9,
    }

    /// <summary>
    /// The option risk window's grid, ribbon and greek panel handlers.
    /// </summary>
    public partial class OptionRiskWindow
    {
        /// <summary>
        /// Created on first read and reused after that. If setup throws, the error is logged and
        /// the getter returns whatever _WinToolTip holds at that point, and no later read tries the
        /// setup again while it is non-null.
        /// </summary>
        public C1SuperTooltip WinToolTip
        {
            get
            {
                if (_WinToolTip == null)
                {
                    try
                    {
                        _WinToolTip = new C1SuperTooltip();
                        _WinToolTip.LinkClicked += MTSettings.CurrentApp.LinkLabel_LinkClicked;
                        _WinToolTip.InitialDelay = 0;
                        _WinToolTip.ReshowDelay = 700;
                        _WinToolTip.UseFading = false;
                        _WinToolTip.AutomaticDelay = 0;
                        _WinToolTip.AutoPopDelay = 50;
                        _WinToolTip.HitTestVisible = false;
                        _WinToolTip.IsBalloon = false;
                        _WinToolTip.RoundedCorners = true;
                        _WinToolTip.MaximumWidth = 500;
                        MTRibbonForm.ThemeTheControl(this, _WinToolTip);
                    }
                    catch (Exception Ex)
                    {
                        MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, Ex, null));
                    }
                }
                return _WinToolTip;
            }
        }

        /// <summary>True when at least one leg is switched on.</summary>
        bool HasOpt
        {
            // An empty leg list gives false, so the greek panel paints nothing.
            get { return Opt.Exists(X => X.Enabled); }
        }

        /// <summary>This window is shared as a picture; it has no text form.</summary>
        public string GetShareText(ShareAction shareParams)
        {
            return null;
        }

        /// <summary>
        /// Spreads numlines volatility and date lines evenly from the minimum to the maximum;
        /// line slots past numlines (of the ten) are switched off.
        /// </summary>
        public void InitializeChartLines(int numlines, bool IsDate, DateTime MinDate, DateTime MaxDate, double MinVol, double MaxVol)
        {
            // Integer days per step: 5 lines over 42 days gives 42 / 4 = 10, so dates fall on days
            // 0, 10, 20, 30 and 40, and the last line can stop short of MaxDate. With one line
            // both steps are 0, so the single line sits at MinDate and MinVol.
            int days = numlines == 1 ? 0 : (MaxDate - MinDate).Days / (numlines - 1);
            // Example: MinVol 20, MaxVol 60 and 5 lines give a step of 10, so lines sit at 20, 30,
            // 40, 50 and 60.
            double vol = numlines == 1 ? 0 : (MaxVol - MinVol) / (numlines - 1);
            // Every slot up to MAXLINES is visited, so slots left over from an earlier, larger set
            // are switched off.
            for (int i = 0; i < OptionsPLChart.MAXLINES; i++)
            {
                // The kind of each slot is set on every pass, so VolLines always hold volatility
                // lines and DateLines always hold date lines.
                Chart.VolLines[i].IsDate = false;
                Chart.DateLines[i].IsDate = true;
                if (i < numlines)
                {
                    Chart.VolLines[i].Volatility = MinVol;
                    Chart.VolLines[i].Active = true;
                    // Dates come from the index times the step rather than a running sum, so they
                    // do not accumulate error.
                    Chart.DateLines[i].Date = MinDate.AddDays(days * i);
                    Chart.DateLines[i].Active = true;
                    // MinVol serves as the running volatility from here on.
                    MinVol += vol;
                    // Rounded to two decimals so repeated addition does not drift.
                    MinVol = Math.Round(MinVol / 0.01) * 0.01;
                }
                else
                {
                    Chart.VolLines[i].Active = false;
                    Chart.DateLines[i].Active = false;
                }
            }
        }

        #region Settings files

        void ribSettingsLoad_Click(object sender, EventArgs e)
        {
            try
            {
                LoadOptRiskSettings();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees no message.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        void ribSettingsLoadItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The clicked recent-file item carries its RecentFileItem in Tag; a sender without
                // one does nothing.
                RecentFileItem Item = (sender as RibbonItem)?.Tag as RecentFileItem;
                if (Item == null) return;
                // A file that fails to load is removed from the recent list.
                if (LoadOptRiskSettings(Item.FilePath)) Item.UpdateLastUsed();
                else MTSettings.RecentFileDelete(MTSettings.RecentFileType.OptRiskLayout, Item.NodeID);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        void ribSettingsSave_Click(object sender, EventArgs e)
        {
            SaveOptRiskSettings();
        }

        /// <summary>
        /// Saves over a recent settings file; from the split button itself (no recent file) it
        /// is Save As.
        /// </summary>
        void ribSettingsSaveItem_Click(object sender, EventArgs e)
        {
            try
            {
                RecentFileItem Item = (sender as RibbonItem)?.Tag as RecentFileItem;
                if (Item == null)
                {
                    SaveOptRiskSettings();
                    return;
                }
                // Writes to the recent file's own path without asking, then adds the path to the
                // recent list again.
                SaveOptRiskSettings(Item.FilePath);
                MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, Item.FilePath);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Makes a portfolio of the enabled legs (each at its price) under a name the user gives,
        /// and opens it.
        /// </summary>
        void ribSettingsMakePort_Click(object sender, EventArgs e)
        {
            // Runs as the callback of the name dialog with the text the user entered.
            Action<string, bool> CreatePort = (name, dummy) =>
            {
                try
                {
                    // A blank or whitespace name makes no portfolio.
                    if (string.IsNullOrWhiteSpace(name)) return;
                    PortfolioSimple NewPortfolio = new PortfolioSimple(name);
                    foreach (OptionRiskInfo ORI in Opt)
                    {
                        // Disabled legs are left out; each kept leg brings its quantity and its
                        // at-price as the paid price, with the purchase time in UTC.
                        if (!ORI.Enabled) continue;
                        PortItem item = new PortItem(ORI.Symbol);
                        item.QTY = ORI.Qty;
                        item.Paid = ORI.AtPrice;
                        item.PurchaseDate = DateTime.UtcNow;
                        NewPortfolio.AddSymbol(item, true);
                    }
                    // The portfolio streams quotes from the same source as this window.
                    NewPortfolio.StreamerID = StreamerID;
                    NewPortfolio.QuotesActive = true;
                    // The portfolio is registered and opened only when at least one leg was added;
                    // with no enabled legs nothing is kept.
                    if (NewPortfolio.Count > 0)
                    {
                        MTSettings.Portfolios.Add(NewPortfolio);
                        MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(NewPortfolio.PortID), false, null, null, false, true, false);
                    }
                }
                catch (Exception Ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
                }
            };

            // The dialog's corner is placed 300 pixels left of and 30 above the window's center,
            // converted to screen coordinates.
            Point ScreenPoint = this.PointToScreen(new Point(this.Width / 2 - 300, this.Height / 2 - 30));
            TextEntrySelector.ShowCustText(this, "", CreatePort, ScreenPoint,
                MTTranslate.Main.GetMiscString("NAMENEWPORTCAP", "Name the new portfolio", true), MTTranslate.Main.GetMiscString("NAMENEWPORTDESCORA", "Name the new portfolio to create from this set of options", true),
                MTTranslate.Main.GetMiscString("NAME", "Name", true) + ":", null, "ABCDEFGHIJKLMNOPQRSTUVWZYZABCDEFGHIJKWZYZABCDEFGHIJ", TextEntrySelector.EntryType.Text, DialogResult.OK, LookupSymbols.Source.TCLookup, false);
        }

        #endregion

        #region Ribbon

        private void ribClearAll_Click(object sender, EventArgs e)
        {
            // Starts as Yes so that the Shift path clears with no dialog.
            var result = DialogResult.Yes;
            // Holding Shift skips the confirmation.
            if (ModifierKeys != Keys.Shift)
                result = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - Clear all rows", MTSettings.AppName), "Clear all options/stocks from analysis grid?", null, null, null, null, null, null,
                    TaskDialog.eTaskDialogButtons.None, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question, 1);
            if (result != DialogResult.Yes) return;
            // Order matters: SyncSymbols runs on the now empty list, Populate rebuilds the grid
            // and its subscriptions, and only then is the chart reset.
            Opt.Clear();
            SyncSymbols();
            Populate();
            ResetTheChart();
        }

        /// <summary>Each leg goes to the trade ticket as an order of its own.</summary>
        private void ribBTTrade_Click(object sender, EventArgs e)
        {
            // Works on a copy of Opt. Legs with blank symbols or the "**NA**" and "N/A"
            // placeholders are skipped; enabled and disabled legs are otherwise treated alike.
            var optInfos = new List<OptionRiskInfo>(Opt).Where(X => !string.IsNullOrWhiteSpace(X.Symbol) && X.Symbol != "**NA**" && X.Symbol != "N/A").ToList();
            if (optInfos.Count == 0) return;
            // Set when more than one order goes out; the same value goes with each order.
            bool multiLegsBlock = optInfos.Count > 1;
            // The prompt gets the number of orders; declining it sends none.
            if (!MTContentWindow.MainActionPrompt("TradeTicket", optInfos.Count)) return;
            foreach (var opt in optInfos)
            {
                var order = new Order();
                var leg = order.AddLeg();
                leg.Symbol = opt.Symbol;
                leg.Quantity = (decimal)opt.Qty;
                // Sent with OrderUpdateType.Both, while a single leg from the grid's trade column
                // goes with Replace.
                MTSettings.SendToTradeTicket(order, OrderUpdateType.Both, null, multiLegsBlock);
            }
        }

        private void ribViewOptions_DropDown(object sender, EventArgs e)
        {
            ribViewOptions_Update();
        }

        private void ribViewOptions_Update()
        {
            // All shows as pressed only when ViewOptions equals the All value exactly; None is
            // never shown as pressed.
            ribBottomViewAll.Pressed = ViewOptions == OPTRISKViewEnum.All;
            ribBottomViewNone.Pressed = false;
            ribBottomPL.Pressed = (ViewOptions & OPTRISKViewEnum.PL) != 0;
            ribBottomDelta.Pressed = (ViewOptions & OPTRISKViewEnum.Delta) != 0;
            ribBottomGamma.Pressed = (ViewOptions & OPTRISKViewEnum.Gamma) != 0;
            ribBottomTheta.Pressed = (ViewOptions & OPTRISKViewEnum.Theta) != 0;
            ribBottomVega.Pressed = (ViewOptions & OPTRISKViewEnum.Vega) != 0;
            ribBottomMaint.Pressed = (ViewOptions & OPTRISKViewEnum.Maint) != 0;
        }

        /// <summary>
        /// None and All replace the set of greek lines shown; any other button switches its line.
        /// </summary>
        private void ribViewOptions_Click(object sender, EventArgs e)
        {
            try
            {
                var op = sender as RibbonItem;
                // Only items whose Tag holds an OPTRISKViewEnum value act; any other sender is
                // ignored.
                if (op == null || !(op.Tag is OPTRISKViewEnum)) return;
                var what = (OPTRISKViewEnum)op.Tag;
                switch (what)
                {
                    case OPTRISKViewEnum.None:
                    case OPTRISKViewEnum.All:
                        ViewOptions = what;
                        break;
                    default:
                        // Toggles one bit: if Delta is shown, clicking Delta clears just that bit
                        // and leaves the others; if it is hidden, the bit is added.
                        if ((ViewOptions & what) != 0) ViewOptions = (OPTRISKViewEnum)(ViewOptions & ~what);
                        else ViewOptions |= what;
                        break;
                }
                // The panel height follows the number of lines, so it is set before the redraw.
                ResizePanelGreeks();
                ResetTheChart();
                // Runs last so the buttons show the final ViewOptions.
                ribViewOptions_Update();
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
            }
        }

        /// <summary>
        /// While a ribbon field has focus, typed keys are not taken as a new symbol.
        /// </summary>
        private void ribField_GotFocus(object sender, EventArgs e) { EditingTextSoNoNewSymbol = true; }

        private void ribField_LostFocus(object sender, EventArgs e) { EditingTextSoNoNewSymbol = false; }

        #endregion

        #region Chart and greek panel

        private void chart_MouseLeave(object sender, EventArgs e)
        {
            // Cleared so the tooltip can show again the next time the mouse enters the chart.
            _tooltipShown = false;
            ToolTip.Hide();
        }

        /// <summary>
        /// The greek panel under the chart: one line for each chosen value (P&L, delta, gamma,
        /// theta, vega, maintenance), its name at the left and its value under each price label
        /// of the chart.
        /// </summary>
        private void panGreeks_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            ChartColorSet colors = Chart.ChartColors;
            // With no chart color set, the panel falls back to the system window colors.
            Color back = colors?.Back1 ?? SystemColors.Window;
            Color text = colors?.Text ?? SystemColors.WindowText;
            g.Clear(back);
            // With no enabled legs, no price labels or no line height, the panel is only cleared.
            if (!HasOpt || Chart.NumXLabels == 0 || GreeksHeight <= 0) return;

            string[] names = { "P&L", "Delta", "Gamma", "Theta", "Vega", "Maint" };
            // the P&L is the selected line's, read off its series at each price
            OptionPLSeries line = Chart.Series.FirstOrDefault(s => s.LineNumber == SelectedLine);
            using (SolidBrush br = new SolidBrush(text))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center })
            {
                int y = 0;
                // Bit i selects line i, so names must stay in the same order as the flag bits;
                // hidden lines take no space because y moves on only for drawn ones.
                for (int i = 0; i <= 5; i++)
                {
                    var flag = (OPTRISKViewEnum)(1 << i);
                    if (!ViewOptions.HasFlag(flag)) continue;
                    g.DrawString(names[i], Chart.GridFont, br, Chart.LeftMargin, y);
                    // Bounded by both the label count and the array length, so a count larger than
                    // the array cannot index past its end.
                    for (int n = 0; n < Chart.NumXLabels && n < Chart.XLabels.Length; n++)
                    {
                        OptionsPLChart.LabelColumn lab = Chart.XLabels[n];
                        double v;
                        switch (flag)
                        {
                            case OPTRISKViewEnum.PL: v = line?.GetYforX(Chart, lab.Price) ?? 0; break;
                            case OPTRISKViewEnum.Delta: v = lab.Delta; break;
                            case OPTRISKViewEnum.Gamma: v = lab.Gamma; break;
                            case OPTRISKViewEnum.Theta: v = lab.Theta; break;
                            case OPTRISKViewEnum.Vega: v = lab.Vega; break;
                            default: v = lab.Maint; break;
                        }
                        // Gamma keeps up to three decimals and the other values are whole numbers:
                        // 0.0456 shows as "0.046" and 1234.6 as "1,235".
                        string s = v.ToString(flag == OPTRISKViewEnum.Gamma ? "#,##0.###" : "#,##0", MiscUtil.AppCulture);
                        // Each value is centered in a box 100 pixels wide around its label's
                        // Center.
                        g.DrawString(s, Chart.GridFont, br, new RectangleF(lab.Center - 50, y, 100, GreeksHeight), sf);
                    }
                    y += GreeksHeight;
                }
            }
        }

        #endregion

        #region Grid

        private void Grid_Click(object sender, EventArgs e)
        {
            // The chart is redrawn only when the selected row's cells changed its leg.
            if (ReadGridRow(Grid.RowSel)) ResetTheChart();
        }

        /// <summary>Greys the legs that are switched off.</summary>
        private void Grid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            // Header rows and rows outside the grid are drawn the normal way.
            if (e.Row < Grid.Rows.Fixed || e.Row >= Grid.Rows.Count) return;
            var opt = Grid.Rows[e.Row].UserData as OptionRiskInfo;
            // Enabled legs, rows with no leg and the enabled checkbox column keep default drawing,
            // so the checkbox stays usable.
            if (opt == null || opt.Enabled || e.Col == (int)RECListColumns.ENABLED) return;
            e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);
            // Draws the text grey, centered and on a single line; Handled stops the grid's own
            // text drawing.
            TextRenderer.DrawText(e.Graphics, e.Text, Grid.Font, e.Bounds, SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine);
            e.Handled = true;
        }

        private void Grid_MouseDown(object sender, MouseEventArgs e)
        {
            HitTestInfo ht = Grid.HitTest(e.Location);
            // The row goes in X and the column in Y; MouseClick acts only when the button comes
            // up on the same cell.
            _gridClickLocation = new Point(ht.Row, ht.Column);
        }

        /// <summary>
        /// Right click opens the menu. A left click on the cancel column removes the leg (after a
        /// question unless Shift is held), on the trade column sends it to the trade ticket, on
        /// buy/sell or call/put switches it; the chart is then drawn again.
        /// </summary>
        private void Grid_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                HitTestInfo ht = Grid.HitTest(e.Location);
                switch (e.Button)
                {
                    case MouseButtons.Right:
                        // The grid takes focus before the menu shows; clicks on column headers get
                        // no menu.
                        ActiveControl = Grid;
                        if (ht.Type != HitTestTypeEnum.ColumnHeader && MainPopupMenu != null)
                            MainPopupMenu.Show(Grid, e.Location);
                        break;
                    case MouseButtons.Left:
                        // Clicks on the header or below the last row do nothing and redraw
                        // nothing.
                        if (ht.Row < Grid.Rows.Fixed || ht.Row >= Grid.Rows.Count) return;
                        // Ignores the click when the button came up on another cell than the one
                        // pressed in MouseDown, or on a column outside the grid.
                        if (ht.Row != _gridClickLocation.X || ht.Column != _gridClickLocation.Y || ht.Column < 0 || ht.Column >= Grid.Cols.Count) return;
                        // The column index is cast straight to RECListColumns, so the enum values
                        // must match the grid's column positions.
                        switch ((RECListColumns)ht.Column)
                        {
                            case RECListColumns.COMMAND:
                                {
                                    bool doIt = true;
                                    if (ModifierKeys != Keys.Shift)
                                        doIt = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - Remove selected row", MTSettings.AppName),
                                            "Remove the selected row?", null, null, null, null, null, null,
                                            TaskDialog.eTaskDialogButtons.YesNoCustom, TaskDialog.eSysIcons.Question) == DialogResult.Yes;
                                    // RemoveRow already rebuilds the grid and redraws the chart,
                                    // which is why this case returns before the common redraw
                                    // below.
                                    if (doIt) RemoveRow(ht.Row);
                                }
                                return;
                            case RECListColumns.TRD_COMMAND:
                                {
                                    var ORI = Grid.Rows[ht.Row].UserData as OptionRiskInfo;
                                    if (ORI == null || string.IsNullOrWhiteSpace(ORI.Symbol)) return;
                                    Order order = new Order();
                                    TradeLeg leg = order.AddLeg();
                                    leg.Symbol = ORI.Symbol;
                                    // Sends the leg's quantity as it is stored, with no change of
                                    // sign for buy or sell.
                                    leg.Quantity = ORI.Qty;
                                    // A single leg replaces the ticket's order and does not block
                                    // multiple legs.
                                    MTSettings.SendToTradeTicket(order, OrderUpdateType.Replace, null, false);
                                }
                                return;
                            case RECListColumns.BUY_SELL:
                                // Switches the cell text, then ReadGridRow copies it into the leg;
                                // the grid is rebuilt only when the leg actually changed.
                                Grid[ht.Row, ht.Column] = (string)Grid[ht.Row, ht.Column] == "Buy" ? "Sell" : "Buy";
                                if (ReadGridRow(ht.Row)) Populate();
                                break;
                            case RECListColumns.PUT_OR_CALL:
                                // Stock rows have no call or put and read "Underlying", so only
                                // option rows switch.
                                if ((Grid.Rows[ht.Row].UserData as OptionRiskInfo)?.IsOption == true)
                                {
                                    Grid[ht.Row, ht.Column] = (string)Grid[ht.Row, ht.Column] == "Call" ? "Put" : "Call";
                                    if (ReadGridRow(ht.Row)) Populate();
                                }
                                break;
                        }
                        // Every left click that reaches here, including clicks on columns with no
                        // case above, reads the selected row again and redraws the chart.
                        ReadGridRow(Grid.RowSel);
                        ResetTheChart();
                        break;
                }
            }
            catch (Exception Ex)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, Ex, null));
            }
        }

        #endregion
    }
}
