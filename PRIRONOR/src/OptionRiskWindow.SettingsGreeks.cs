/*
 * Builds and maintains the option risk chart: it loads and saves window settings files, turns the
 * position rows into profit/loss curves and per-price Greeks, and handles grid edits that change
 * those rows. Ribbon drop-downs list recent settings files or open the file dialogs. Loading a
 * file replaces LayoutParams and the underlying Symbol and then calls OnLayoutLoaded. Any edit to
 * a row, a quantity, a price or a ribbon parameter ends in ResetTheChart. ResetTheChart refreshes
 * implied volatilities, draws one P/L series per active line, then resets the scroll bar and fills
 * the Greek values for each X label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;

using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.TaskDialog;
using PRIRONOR.RegWin;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public partial class OptionRiskWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {
        #region Dialog Stuff

        #region Menu Loading/Saving

        /// <summary>
        /// Fills the drop-down with recent settings files. When there are none, it opens the file
        /// dialog at once instead of showing an empty list.
        /// </summary>
        private void ribSettingsLoad_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton dd = sender as RibbonSplitButton;
            PopulateRibOptSettings(dd.Items, ribSettingsLoadItem_Click);
            if (dd.Items.Count > 0)
            {
                // The header is inserted after the list is filled, so it is counted in
                // Items.Count. The grip handle therefore appears once the header plus the files
                // exceed MaxDropDownItems.
                dd.Items.Insert(0, new RibbonLabel("Recent Settings"));
                dd.GripHandleVisible = (dd.Items.Count > dd.MaxDropDownItems);
            }
            else
                ribSettingsLoad_Click(sender, e);
        }

        /// <summary>
        /// Works the same way for saving: recent files become overwrite targets, and with no
        /// history it goes straight to the Save As dialog.
        /// </summary>
        private void ribSettingsSave_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton dd = sender as RibbonSplitButton;
            PopulateRibOptSettings(dd.Items, ribSettingsSaveItem_Click);
            if (dd.Items.Count > 0)
            {
                dd.Items.Insert(0, new RibbonLabel("Save As ..."));
                dd.GripHandleVisible = (dd.Items.Count > dd.MaxDropDownItems);
            }
            else
                ribSettingsSaveItem_Click(sender, e);
        }

        /// <summary>
        /// Asks the user for a target file, writes the current layout there and records it in the
        /// recent-files list. Nothing is written when the dialog is cancelled.
        /// </summary>
        private void SaveOptRiskSettings()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.DefaultExt = "layout";
                dlg.AddExtension = true;
                // This later assignment replaces the "layout" set above, so OptRiskLayout is the
                // extension that is added.
                dlg.DefaultExt = "OptRiskLayout";
                dlg.Filter = string.Format("Option Risk Settings (*.{0})|*.{0}|All files (*.*)|*.*", "OptRiskLayout");
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = false;
                dlg.OverwritePrompt = true;
                // The user save path is only forced on the first file dialog. Later dialogs open
                // wherever the dialog itself starts.
                if (MTSettings.FileDlgFirstTime)
                {
                    dlg.InitialDirectory = MTSettings.UserSavePath;
                }
                DialogResult res = DialogResult.Cancel;
                // Other registered windows are disabled while the modal dialog is up. The finally
                // block re-enables them even if ShowDialog throws.
                RegWin.MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, false, false, false);
                try
                {
                    this.BringToFrontSafe(false, false, false, false);
                    res = dlg.ShowDialog();
                }
                finally
                {
                    RegWin.MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, true, false, false);
                }
                if (res == DialogResult.OK)
                {
                    MTSettings.FileDlgFirstTime = false;
                    SaveOptRiskSettings(dlg.FileName);
                    MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Blank or whitespace names are ignored. A deep clone of LayoutParams is serialized, so
        /// the text comes from a snapshot rather than the live object, and it is written as UTF-8
        /// bytes.
        /// </summary>
        public void SaveOptRiskSettings(string FileName)
        {
            if (String.IsNullOrWhiteSpace(FileName)) return;
            MTLayoutOptionRisk lay = (MTLayoutOptionRisk)LayoutParams.DeepClone();
            string outs = Serializer.Serialize(lay, false, false);
            MTFiles.SaveFileNoHeader(FileName, System.Text.Encoding.UTF8.GetBytes(outs), true, true);
        }

        /// <summary>
        /// Opens a file and applies it. The file only joins the recent list if LoadOptRiskSettings
        /// reports success, so unreadable files are not remembered.
        /// </summary>
        private void LoadOptRiskSettings()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.AddExtension = true;
                dlg.DefaultExt = "OptRiskLayout";
                dlg.Filter = string.Format("Option Risk (*.{0})|*.{0}|All files (*.*)|*.*", "OptRiskLayout");
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = false;
                if (MTSettings.FileDlgFirstTime)
                {
                    dlg.InitialDirectory = MTSettings.UserSavePath;
                }
                DialogResult res = DialogResult.Cancel;
                RegWin.MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, false, false, false);
                try
                {
                    this.BringToFrontSafe(false, false, false, false);
                    res = dlg.ShowDialog();
                }
                finally
                {
                    RegWin.MTManagedWindow.RegWinManager.AllWindowsEnable(this.WinID, true, false, false);
                }
                if (res == DialogResult.OK)
                {
                    MTSettings.FileDlgFirstTime = false;
                    if (LoadOptRiskSettings(dlg.FileName))
                    {
                        MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, dlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the file produced a layout that was applied. A null result shows
        /// a message box. Exceptions are logged instead of shown, with low severity for a missing
        /// file and medium for anything else, and all failure paths return false.
        /// </summary>
        private bool LoadOptRiskSettings(string FileName)
        {
            try
            {
                // InLoadSettings stays true for the whole load and is cleared in finally, whatever
                // the outcome.
                InLoadSettings = true;
                MTLayoutOptionRisk rlay = PRIRONOR.Shared.MTFiles.LoadObjectFile<MTLayoutOptionRisk>(FileName, null, true);

                if (rlay != null)
                {
                    MTLayoutOptionRisk lay = (MTLayoutOptionRisk)rlay.DeepClone();
                    MTLayoutOptionRisk CurrLay = (MTLayoutOptionRisk)LayoutParams;
                    // The current window placement is copied into the loaded layout, so loading
                    // settings does not move or resize the window.
                    lay.WinPlacement = CurrLay.WinPlacement;
                    lay.UpdateLastUsed();
                    LayoutParams = lay;
                    // A file without an underlying symbol still gets a Symbol, built from the
                    // "**NA**" placeholder instead of null.
                    string TickerToLoad = ((MTLayoutOptionRisk)lay).UnderlyingSymbol ?? "**NA**";
                    Symbol = new MTSymbol(TickerToLoad);
                    OnLayoutLoaded();
                    return true;
                }
                else
                {
                    TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - Unable to load the Option Risk Settings", "ChartPattern Trader"),
                        "The specified Settings could not be loaded", string.Format("Unable to load the Option Risk Settings from file: \"{0}\"", FileName), null, null, null, null, null,
                        PRIRONOR.TaskDialog.eTaskDialogButtons.OK, PRIRONOR.TaskDialog.eSysIcons.Information, PRIRONOR.TaskDialog.eSysIcons.Application);
                    return false;
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, String.Format("Unable to load the Option Risk Settings file \"{0}\".  The file is no longer at the specified location.", FileName), null, ex);
                MTError.AddError(err);
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("Unable to load the Option Risk Settings file \"{0}\".  An error occurred: {1}", FileName, ex.Message), null, ex);
                MTError.AddError(err);
            }
            finally
            {
                InLoadSettings = false;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds Items with one button per recent OptRiskLayout file. Each button's Tag holds
        /// its RecentFileItem, so the shared click handler can tell which file was picked. An
        /// exception is logged and leaves whatever buttons were already added.
        /// </summary>
        private void PopulateRibOptSettings(C1.Win.C1Ribbon.RibbonItemCollection Items, EventHandler ClickHandler)
        {
            try
            {
                List<RecentFileItem> files = null;
                files = MTSettings.GetRecentFiles(MTSettings.RecentFileType.OptRiskLayout);


                Items.Clear();
                foreach (RecentFileItem File in files)
                {
                    RibbonButton rib = new RibbonButton()
                    {
                        Name = File.NodeID,
                        Text = File.Name,
                        Tag = File,
                        SelectableInListItem = false,
                        CanBeAddedToQat = false
                    };
                    rib.Click += ClickHandler.Invoke;
                    Items.Add(rib);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
        #endregion
        /// <summary>
        /// Sets the scroll range to three chart widths, starting one width left of the view and
        /// clamped at zero. Example: MinimumX 70 and MaximumX 130 give span 60, range 10 to 190. It
        /// does nothing while the left mouse button is down, so a drag in progress is not reset
        /// under the user.
        /// </summary>
        private void ResetScrollBarToChart()
        {
            if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.Left)
                return;

            double TotalSpan = Chart.MaximumX - Chart.MinimumX;
            double ThisMinimum = Math.Max(0.0, Chart.MinimumX - TotalSpan);
            double ThisMaximum = ThisMinimum + 3.0 * TotalSpan;
            MainScrollBar.DrawNonFlush = false;
            MainScrollBar.SetRange(ThisMinimum, ThisMaximum, Chart.MinimumX, TotalSpan, false, false, false, false);
            MainScrollBar.Refresh();
        }

        #region Chart Related Functions
        /// <summary>
        /// Overwrites the Greeks and margin of one X label with sums over the enabled option rows,
        /// evaluated at lab.Price on DateForCalc. Stock rows add nothing here.
        /// </summary>
        private void CalcAllGreeksForPrice(DateTime DateForCalc, ref OptionsPLChart.LabelColumn lab)
        {
            lab.Delta = 0;
            lab.Theta = 0;
            lab.Gamma = 0;
            lab.Vega = 0;
            lab.Maint = 0;
            // ZeroRiskRate is a percentage, so 5 becomes 0.05.
            double Rate = ZeroRiskRate / 100.0;

            if (lab.Delta == 0)
            {
                foreach (OptionRiskInfo opt in Opt)
                {
                    // Bought positions add and sold positions subtract, through dir = +1 or -1.
                    int dir = opt.BuySell ? 1 : -1;
                    if (opt.IsOption && opt.Enabled)
                    {
                        double LocalVolatility = opt.Volatility;
                        if (opt.Volatility == 0)
                            opt.Volatility = 0.0001;

                        // Integer division by 600,000,000 ticks (one minute) drops the partial
                        // minute, and the rest is turned into years. Example: 30 days = 43,200
                        // minutes / 525,600 ≈ 0.0822 years.
                        double Time = ((opt.Exp.Ticks - DateForCalc.Ticks) / 600000000) / (365.0 * 24 * 60);

                        // Delta, theta and gamma are scaled by quantity times the 100 multiplier.
                        // Vega below is scaled by quantity only.
                        if (opt.Call)
                            lab.Delta += dir * opt.Qty * 100 * OptionRiskInfo.blsdeltaCall(lab.Price, opt.Strike, Rate, Time, LocalVolatility, opt.Yield);
                        else
                            lab.Delta += dir * opt.Qty * 100 * OptionRiskInfo.blsdeltaPut(lab.Price, opt.Strike, Rate, Time, LocalVolatility, opt.Yield);

                        if (opt.Call)
                            lab.Theta += dir * opt.Qty * 100 * OptionRiskInfo.blsthetaCall(lab.Price, opt.Strike, Rate, Time, LocalVolatility, opt.Yield);
                        else
                            lab.Theta += dir * opt.Qty * 100 * OptionRiskInfo.blsthetaPut(lab.Price, opt.Strike, Rate, Time, LocalVolatility, opt.Yield);

                        lab.Gamma += dir * opt.Qty * 100 * OptionRiskInfo.blsgamma(lab.Price, opt.Strike, Rate, Time, LocalVolatility, opt.Yield);
                        lab.Vega += dir * opt.Qty * OptionRiskInfo.blsvega(lab.Price, opt.Strike, Rate, Time, LocalVolatility, opt.Yield);

                        // A long position's margin is its option value times 100 times quantity.
                        if (opt.BuySell)
                        {
                            double dVal = opt.OptionPrice(lab.Price, DateForCalc, Rate);
                            lab.Maint += dVal * 100.0 * opt.Qty;
                        }
                        else
                        {
                            // A short position takes the largest of three amounts. If price is
                            // 100, value 2 and OutOfTheMoney returns 5, then d1 = (20-5+2)*100 =
                            // 1700, d2 for a call = (10+2)*100 = 1200, d3 = 2.5*100 = 250, so 1700
                            // per contract is added.
                            double dVal = opt.OptionPrice(lab.Price, DateForCalc, Rate);
                            double OutOfTheMoney = 0.2 * lab.Price - opt.OutOfTheMoney(lab.Price);

                            double d1 = (OutOfTheMoney + dVal) * 100.0 * opt.Qty;
                            double d2 = opt.Call ? (0.1 * lab.Price + dVal) * 100.0 * opt.Qty : (0.1 * opt.Strike + dVal) * 100.0 * opt.Qty;
                            double d3 = (0.5 + dVal) * 100.0 * opt.Qty;
                            lab.Maint += Math.Max(d1, Math.Max(d2, d3));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes Greeks for every X label. The date is the ribbon date, or, when lines step by
        /// date, the date of the selected line.
        /// </summary>
        private void RecalcGreeksForChart()
        {
            try
            {
                DateTime Last = ribDate.Value;
                if (LinesByDate)
                {
                    Last = Chart.DateLines[SelectedLine].Date;
                }
                for (int i = 0; i < Chart.NumXLabels; i++)
                {
                    // Each label has its own try, so one failing price is logged with its index
                    // and the remaining labels are still computed.
                    try
                    {
                        OptionsPLChart.LabelColumn lab = Chart.XLabels[i];
                        // The label is read, updated through ref and stored back into
                        // Chart.XLabels.
                        CalcAllGreeksForPrice(Last, ref lab);
                        Chart.XLabels[i] = lab;
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, String.Format("RecalcGreeksForChart: {0} / {1}", i, Chart.NumXLabels), null, ex, null);
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        /// <summary>
        /// Rebuilds the whole chart from the position rows. If there is no spot price or stale
        /// option data, it marks the graph as having no data and only redraws. Otherwise it
        /// refreshes volatilities, builds one series per usable line, then updates the scroll bar
        /// and the Greeks. Errors are shown to the user along with a stack trace.
        /// </summary>
        private void ResetTheChart()
        {
            HasDataToDisplayGraph = true;
            Chart.ErrorString = null;
            double Rate = ZeroRiskRate / 100.0;

            try
            {
                double SpotPrice = ChartLastPrice;
                if (SpotPrice == 0)
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine("OptionRiskWindow.ResetTheChart: NO Data - LAST");
                    HasDataToDisplayGraph = false;
                }
                else
                {
                    bool HasNonOption = false;

                    ribBtRemoveRow.Enabled = Opt.Count > 0;

                    // Option quotes older than ten days, by the synced clock, count as missing
                    // data.
                    DateTime Cutoff = MTSettings.UtcNowSynced.AddDays(-10);

                    foreach (OptionRiskInfo opt in Opt) // Get the Vols
                    {
                        if (!opt.Enabled) continue;
                        opt.Yield = (double)ribYield.Value / 100.0;
                        if (opt.IsOption)
                        {
                            // One option without usable data stops the loop and clears
                            // HasDataToDisplayGraph. Rows already visited keep their refreshed
                            // volatilities.
                            if ((MTSymbol)(opt.SymData as SymbolData) == null || (opt.SymData as SymbolData).Last == 0 || ((opt.SymData as SymbolData).QuoteDate < Cutoff))
                            {
                                if (MTLogging.Level(10))
                                    Trace.WriteLine("OptionRiskWindow.ResetTheChart: NO Data - " + opt.Symbol);
                                HasDataToDisplayGraph = false;
                                break;
                            }

                            SymbolData sd = opt.SymData as SymbolData;

                            // Implied volatility comes from the bid/ask mid when either side is
                            // nonzero. Otherwise it uses last, and if last is zero, the previous
                            // close.
                            if (sd.Bid + sd.Ask == 0)
                            {
                                if (sd.Last == 0)
                                    opt.Volatility = opt.GetImpliedVolatility(SpotPrice, Rate, opt.Yield, sd.PrevClose);
                                else
                                    opt.Volatility = opt.GetImpliedVolatility(SpotPrice, Rate, opt.Yield, sd.Last);
                            }
                            else
                                opt.Volatility = opt.GetImpliedVolatility(SpotPrice, Rate, opt.Yield, (sd.Bid + sd.Ask) / 2.0);

                            if (opt.Volatility == 0)
                                opt.Volatility = 0.001;
                        }
                        else
                            HasNonOption = true;
                    }

                    // Adding a stock row is disabled once an enabled non-option row exists.
                    ribBtAddStock.Enabled = !HasNonOption;
                    Chart.XP.Clear();
                    Chart.Series.Clear();

                    DateTime DateForCalc = ribDate.Value;

                    double LocalVolatility = (double)ribVolatility.Value / 100.0;
                    double SpotValue = this.SpotValue;

                    // Setup Chart Data
                    if (SpotValue == 0)
                    {
                        // With no spot value set, the centre is the average of option strikes and
                        // stock entry prices over all rows, enabled or not. Example: strikes 100
                        // and 110 plus stock at 95 give (100+110+95)/3 ≈ 101.67.
                        var sum = 0.0;
                        int numStrikes = 0;
                        foreach (OptionRiskInfo opt in Opt)
                        {
                            numStrikes++;
                            if (!opt.IsOption)
                            {
                                sum += opt.AtPrice;
                            }
                            else
                                sum += opt.Strike;
                        }
                        if (numStrikes != 0)
                            SpotValue = sum / numStrikes;
                        else
                            SpotValue = 0;

                        this.SpotValue = SpotValue;
                    }

                    bool XUsed = false;

                    // Holds up to ten line definitions, either by date or by volatility, depending
                    // on the step mode.
                    OptLineDefinition[] lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
                    int firstSel = -1;
                    bool haslines = false;
                    int numlines = 0;
                    bool firstfirst = true;

                    if (HasOpt)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            // Inactive lines are skipped, as are date lines with a zero date and
                            // volatility lines still at Double.MinValue.
                            if (!lines[i].Active) continue;
                            if (LinesByDate)
                            {
                                if (lines[i].Date.Ticks == 0)
                                    continue;
                            }
                            else if (lines[i].Volatility == Double.MinValue)
                                continue;

                            numlines++;
                            if (firstSel == -1)
                                firstSel = i;

                            if (SelectedLine == i)
                                haslines = true;

                            OptionPLSeries Ser = new OptionPLSeries(lines[i], i);
                            Chart.Series.Add(Ser);

                            // A zero radius defaults to 30% of the centre value, but at least
                            // MINSPAN/2.
                            if (this.PriceRadius == 0.0)
                                this.PriceRadius = Math.Max(MINSPAN / 2, 0.3 * SpotValue);

                            Chart.MinimumX = SpotValue - PriceRadius;
                            Chart.MaximumX = SpotValue + PriceRadius;
                            double StartPrice = Math.Max(SpotValue - PriceRadius, 0.1);

                            // X points run from the floored start, which is at least 0.1, in steps
                            // of 0.5 up to the right edge. Centre 100 with radius 30 gives 70,
                            // 70.5, ..., 129.5, which is 120 points.
                            StartPrice = Floor(StartPrice);
                            while (StartPrice < SpotValue + PriceRadius)
                            {
                                // The X values are only added for the first series. Later series
                                // reuse them, so every YP list lines up with XP.
                                if (!XUsed) Chart.XP.Add(StartPrice);
                                double temp = 0;
                                foreach (OptionRiskInfo opt in Opt)

                                {
                                    if (!opt.Enabled) continue;

                                    // Unusable volatilities are collected into ErrorString only
                                    // while the first price of the first series is processed, so
                                    // each symbol is listed once.
                                    if (firstfirst && opt.IsOption)
                                    {
                                        if (double.IsNaN(opt.Volatility) || double.IsInfinity(opt.Volatility) || opt.Volatility == 0)
                                        {
                                            Chart.ErrorString += opt.Symbol + " ";
                                        }
                                    }

                                    // Each row's volatility is shifted temporarily, by the ribbon
                                    // offset for date lines or by the line's own volatility for
                                    // volatility lines. It is restored right after GetPL, so later
                                    // points and series start from the stored value.
                                    if (LinesByDate)
                                    {
                                        double OldVol = opt.Volatility;
                                        opt.Volatility += LocalVolatility;
                                        if (opt.BuySell)
                                            temp += opt.GetPL(StartPrice, lines[i].Date, Rate);
                                        else
                                            temp -= opt.GetPL(StartPrice, lines[i].Date, Rate);
                                        opt.Volatility = OldVol;
                                    }
                                    else
                                    {
                                        double OldVol = opt.Volatility;
                                        opt.Volatility += lines[i].Volatility;
                                        if (opt.BuySell)
                                            temp += opt.GetPL(StartPrice, DateForCalc, Rate);
                                        else
                                            temp -= opt.GetPL(StartPrice, DateForCalc, Rate);
                                        opt.Volatility = OldVol;
                                    }
                                }

                                firstfirst = false;
                                Ser.YP.Add(temp);
                                StartPrice += 0.5;
                            }
                            XUsed = true;
                        }

                        Chart.SetMinMax();

                        // With no usable line, one default line is created and the method calls
                        // itself. The return stops this call from redrawing a second time.
                        if (numlines == 0)
                        {
                            InitializeChartLines(1, LinesByDate, DateTime.Now.Date, DateTime.Now.Date, 0.01, 0.01);
                            ResetTheChart();
                            return;
                        }
                    }

                    // reset the scroll bar
                    if (!haslines)
                        SelectedLine = firstSel;

                    // These steps run after the series exist, because the scroll range and the
                    // Greeks read Chart.MinimumX, MaximumX and XLabels.
                    ResetScrollBarToChart();
                    RedrawChart(false);

                    RecalcGreeksForChart();
                }
                RedrawChart(true);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "ResetTheChart Stack Trace" + MiscUtil.StackTrace);
            }
        }
        /// <summary>
        /// Sums expiration P/L over the list it is given, not the window's Opt field. An empty list
        /// gives 0.
        /// </summary>
        public double CalcPLValue(double UnderPrice, List<OptionRiskInfo> Opt)
        {
            double val = 0.0;
            foreach (OptionRiskInfo info in Opt)
            {
                val += info.ExpirationPL(UnderPrice);
            }
            return val;
        }

        #endregion

        /// <summary>
        /// In "+Volatility" mode the lines vary volatility, so only the date picker is shown. In
        /// every other mode the lines vary date, so the volatility offset is shown instead.
        /// </summary>
        private void MakeParamsVisByStep()
        {
            if (ribStepBy.Text == "+Volatility")
            {
                ribDate.Visible = true;
                ribVolatility.Visible = false;
            }
            else
            {
                ribDate.Visible = false;
                ribVolatility.Visible = true;
            }

        }
        
        private void ParamsMajorChange(object sender, EventArgs e)
        {
            // Only the exact text "Date" selects date lines. Any other text switches to volatility
            // lines.
            LinesByDate = ribStepBy.Text == "Date";
            MakeParamsVisByStep();
            ResetTheChart();
        }

        private void ParamsMinorChange(object sender, EventArgs e)
        {
            ZeroRiskRate = (double)ribZeroRiskRate.Value;
            ResetTheChart();
        }



        #region Grid Events

        /// <summary>
        /// The chart is rebuilt only when ReadGridRow reports that the row was read.
        /// </summary>
        private void Grid_AfterEdit(object sender, RowColEventArgs e)
        {
            bool res = ReadGridRow(e.Row);
            if (res)
                ResetTheChart();
        }

        private void Grid_ChangeEdit(object sender, EventArgs e)
        {
            // nothing
        }

        /// <summary>
        /// Uses the row saved in Grid_StartEdit rather than the event's row.
        /// </summary>
        private void Grid_LeaveEdit(object sender, RowColEventArgs e)
        {
            bool res = ReadGridRow(_editRow);
            if (res)
                ResetTheChart();
        }

        /// <summary>
        /// Columns 2 to 4 never edit inline. Option rows open the option editor, and other rows
        /// just cancel. Columns 5 and 6 get numeric editors bound to the row's OptionRiskInfo
        /// through Tag.
        /// </summary>
        private void Grid_StartEdit(object sender, RowColEventArgs e)
        {
            _editRow = e.Row;
            switch (e.Col)
            {
                case 2:
                case 3:
                case 4:
                    e.Cancel = true;
                    if (((RowCol)Grid.Rows[e.Row]).UserData is OptionRiskInfo riskinf && riskinf.IsOption)
                        EditOptionRow(e.Row);
                    break;

                case 5:
                    OptionRiskInfo inf = ((RowCol)Grid.Rows[e.Row]).UserData as OptionRiskInfo;
                    if (inf == null)
                        e.Cancel = true;
                    else
                    {
                        MTNumericEdit numQTY = new MTNumericEdit();
                        ((System.ComponentModel.ISupportInitialize)(numQTY)).BeginInit();
                        numQTY.FormatType = FormatTypeEnum.CustomFormat;
                        numQTY.CustomFormat = "#,###,###,##0.##";
                        numQTY.DelayInitialEdit = true;
                        numQTY.ImagePadding = new Padding(0);
                        // The quantity editor accepts whole numbers from 1 to 99,999,999.
                        numQTY.DataType = typeof(Int32);
                        numQTY.MaxValue = 99999999;
                        numQTY.MinValue = new decimal(1.0);
                        numQTY.Name = "numQTY";
                        numQTY.PostValidation.Validation = PostValidationTypeEnum.PostValidatingEvent;
                        numQTY.VisibleButtons = DropDownControlButtonFlags.UpDown;
                        numQTY.SetCustomIncrements(MTSettings.DEFAULT_QTY_Spins);
                        ((System.ComponentModel.ISupportInitialize)(numQTY)).EndInit();
                        numQTY.Value = inf.Qty;
                        // Quantity changes apply while the user is still typing, not only when the
                        // edit ends.
                        numQTY.ValueChanged += new System.EventHandler(this.numQTY_ValueChanged);
                        numQTY.Tag = inf;
                        Grid.Editor = numQTY;
                    }
                    break;

                case 6:
                    inf = ((RowCol)Grid.Rows[e.Row]).UserData as OptionRiskInfo;
                    if (inf == null)
                        e.Cancel = true;
                    else
                    {
                        MTNumericEdit numPrice = new MTNumericEdit();
                        ((System.ComponentModel.ISupportInitialize)(numPrice)).BeginInit();
                        numPrice.FormatType = FormatTypeEnum.CustomFormat;
                        numPrice.CustomFormat = "#,###,###,##0.00####";
                        numPrice.DelayInitialEdit = true;
                        numPrice.ImagePadding = new Padding(0);
                        numPrice.MaxValue = 99999999;
                        // The price editor accepts values from 0 to 99,999,999.
                        numPrice.MinValue = new decimal(0.00);
                        numPrice.Name = "numPrice";
                        numPrice.PostValidation.Validation = PostValidationTypeEnum.PostValidatingEvent;
                        numPrice.VisibleButtons = DropDownControlButtonFlags.UpDown;
                        numPrice.SetCustomIncrements(MTSettings.DEFAULT_OPTION_PRICE_Spins);
                        ((System.ComponentModel.ISupportInitialize)(numPrice)).EndInit();
                        numPrice.Value = inf.AtPrice;
                        numPrice.ValueChanged += new System.EventHandler(this.numPrice_ValueChanged);
                        numPrice.Tag = inf;
                        Grid.Editor = numPrice;
                    }
                    break;

            }
        }

        private void numQTY_ValueChanged(object sender, EventArgs e)
        {
            MTNumericEdit num = sender as MTNumericEdit;
            OptionRiskInfo info = num?.Tag as OptionRiskInfo;
            if (num == null || info == null)
                return;
            int val = (int)num.GetValue(info.Qty);
            // Redraws only on a real change, so repeated ValueChanged events with the same value
            // do not rebuild the chart.
            if (info.Qty != val)
            {
                info.Qty = val;
                ResetTheChart();
            }
        }

        private void numPrice_ValueChanged(object sender, EventArgs e)
        {
            MTNumericEdit num = sender as MTNumericEdit;
            OptionRiskInfo info = num?.Tag as OptionRiskInfo;
            if (num == null || info == null)
                return;
            double val = (double)num.GetValue((decimal)info.AtPrice);
            // Same rule as for quantity: the chart is rebuilt only when AtPrice actually changes.
            if (info.AtPrice != val)
            {
                info.AtPrice = val;
                ResetTheChart();
            }
        }

        #endregion

        /// <summary>
        /// Draws a value label with a pointer to the point (xx, yy). The box goes to the right
        /// unless it would pass the chart's right edge, and above unless it would pass the top. The
        /// six-point outline runs from the point to the middle of the box's near side, then around
        /// the box.
        /// </summary>
        public void ShowTraceValue(Graphics g, int xx, int yy, string ValueString, Color PenCol)
        {
            SizeF TextSize = ValueString.Measure(g, Chart.GridFont);
            Rectangle rect = new Rectangle(0, 0, Convert.ToInt32(TextSize.Width + 2), Convert.ToInt32(TextSize.Height + 1));

            Point[] ptPerimeter;
            if (xx + TextSize.Width + 4 < Chart.Rect.Right)
            {
                rect.X = xx + 3;
                if (yy - TextSize.Height - 4 > Chart.Rect.Top)
                {
                    rect.Y = yy - 3 - rect.Height;
                    ptPerimeter = new Point[6] {
			                new Point(xx, yy),
			                new Point(rect.Left, rect.Bottom - rect.Height /2),
			                new Point(rect.Left, rect.Top),
			                new Point(rect.Right, rect.Top),
			                new Point(rect.Right, rect.Bottom),
			                new Point(rect.Left, rect.Bottom)
		                };
                }
                else
                {
                    rect.Y = yy + 3;
                    ptPerimeter = new Point[6] {
			                new Point(xx, yy),
			                new Point(rect.Left, rect.Top),
			                new Point(rect.Right, rect.Top),
			                new Point(rect.Right, rect.Bottom),
			                new Point(rect.Left, rect.Bottom),
			                new Point(rect.Left, rect.Top + rect.Height /2)
		                };
                }
            }
            else
            {
                rect.X = xx - rect.Width - 3;
                if (yy - TextSize.Height - 4 > Chart.Rect.Top)
                {
                    rect.Y = yy - 3 - rect.Height;
                    ptPerimeter = new Point[6] {
			                new Point(xx, yy),
			                new Point(rect.Right, rect.Bottom - rect.Height /2),
			                new Point(rect.Right, rect.Top),
			                new Point(rect.Left, rect.Top),
			                new Point(rect.Left, rect.Bottom),
			                new Point(rect.Right, rect.Bottom)
		                };
                }
                else
                {
                    rect.Y = yy + 3;
                    ptPerimeter = new Point[6] {
			                new Point(xx, yy),
			                new Point(rect.Right, rect.Top),
			                new Point(rect.Left, rect.Top),
			                new Point(rect.Left, rect.Bottom),
			                new Point(rect.Right, rect.Bottom),
			                new Point(rect.Right, rect.Top + rect.Height /2)
		                };
                }
            }

            // The shape is filled first and outlined second, so the border stays visible. The text
            // is then drawn 1 pixel inside the box.
            g.FillPolygon(OverBackBrush, ptPerimeter);
            g.DrawPolygon(Util.Paintbox.Pen(PenCol, 1f), ptPerimeter);
            g.DrawString(ValueString, OverFontNormal, OverFontBrush, rect.Left + 1, rect.Top + 1);
        }

        #endregion
    }
}
