/*
 * Saves and loads the arbitrage window's layout parameters as XML files, keeps a recent-files list
 * behind two ribbon split buttons, and handles the grid and text events that drive the trading
 * panels. The ribbon drop-downs rebuild themselves from MTSettings' recent-file list each time
 * they open, and fall back to the full handlers when that list is empty. A load replaces
 * LayoutParams with a deep clone that keeps the current window placement. Clicking the icon at the
 * right of a pair's SYMBOL cell stops and removes that pair. Selecting a pair row fills the
 * symbol, the account controls and both site panels, with quantities capped by exchange balances.
 * UpdateSelectedSites rebuilds the shared SelectedSiteIDs, SelectedSiteAccountKeys and
 * SelectedPairs under a lock on SelectedSiteIDs.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PRIRONOR.Arbitrage
{
    public partial class ArbitrageWindow : MTContentWindow
    {
        #region Ribbon Settings Methods
        #region Ribbon Settings Event Handlers
        /// <summary>
        /// Handles a click on one recent-settings entry, whose Tag holds the RecentFileItem set by
        /// PopulateRibArbSettings. A successful load refreshes the entry's last-used mark. A failed
        /// load deletes the entry from the recent list, so an unreadable or moved file stops being
        /// offered. Exceptions are logged rather than passed back to the ribbon.
        /// </summary>
        private void ribSettingsLoadItem_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ri = sender as RibbonItem;
                if (ri == null) return;

                RecentFileItem fi = ri.Tag as RecentFileItem;
                if (fi == null) return;

                if (LoadArbSettings(fi.FilePath))
                    fi.UpdateLastUsed();
                else
                    MTSettings.RecentFileDelete(MTSettings.RecentFileType.CryptoArbLayout, fi.NodeID);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
        }

        /// <summary>
        /// Rebuilds the load menu from the recent-file list on every opening, so entries added or
        /// deleted since the last opening appear. The header label is inserted at index 0 only
        /// after the buttons are added, so it is counted against MaxDropDownItems. With no recent
        /// files the menu is skipped and ribSettingsLoad_Click runs directly.
        /// </summary>
        private void ribSettingsLoad_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton rb = sender as RibbonSplitButton;
            PopulateRibArbSettings(rb.Items, ribSettingsLoadItem_Click);

            if (rb.Items.Count > 0)
            {
                rb.Items.Insert(0, new C1.Win.C1Ribbon.RibbonLabel("Recent Settings"));
                // Example: 10 recent files plus the label give Count 11; with MaxDropDownItems 8
                // the grip handle is shown so the list can be resized.
                rb.GripHandleVisible = rb.Items.Count > rb.MaxDropDownItems;
            }
            else ribSettingsLoad_Click(sender, e);
        }

        /// <summary>
        /// Uses the same pattern for the save menu, except that each recent entry is wired to
        /// ribSettingsSaveItem_Click. An empty list calls that same handler directly, with the
        /// split button as sender.
        /// </summary>
        private void ribSettingsSave_DropDown(object sender, EventArgs e)
        {
            RibbonSplitButton rb = sender as RibbonSplitButton;
            PopulateRibArbSettings(rb.Items, ribSettingsSaveItem_Click);

            if (rb.Items.Count > 0)
            {
                rb.Items.Insert(0, new C1.Win.C1Ribbon.RibbonLabel("Save As ..."));
                rb.GripHandleVisible = rb.Items.Count > rb.MaxDropDownItems;
            }
            else ribSettingsSaveItem_Click(sender, e);
        }
        #endregion Ribbon Settings Event Handlers

        /// <summary>
        /// This method shows the file save dialog, gets the specified file name and calls
        /// the save method to save the XML representation of the window configuration.
        /// </summary>
        private void SaveArbSettings()
        {
            using (SaveFileDialog saveDlg = new SaveFileDialog())
            {
                saveDlg.DefaultExt = "layout";
                saveDlg.AddExtension = true;
                saveDlg.DefaultExt = "CryptoArbLayout";
                saveDlg.Filter = string.Format("Crypto Arb Settings (*.{0})|*.{0}|All files (*.*)|*.*", "CryptoArbLayout");
                saveDlg.FilterIndex = 1;
                saveDlg.RestoreDirectory = false;
                saveDlg.OverwritePrompt = true;

                // Only the first file dialog of the session opens in UserSavePath; once any dialog
                // closes with OK, later dialogs get no InitialDirectory here.
                if (MTSettings.FileDlgFirstTime)
                {
                    saveDlg.InitialDirectory = MTSettings.UserSavePath;
                }

                DialogResult result = DialogResult.Cancel;
                // Disabling the related windows keeps the user out of them while the dialog is
                // open. The finally block re-enables them even if ShowDialog throws, so they
                // cannot stay disabled.
                MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, false, false, false);         //Disables all other related windows
                try
                {
                    BringToFrontSafe(Focus: false);                           //Brings the window to the top w/o stealing the foucs
                    result = saveDlg.ShowDialog();                                                  //Opens the file save dialog
                }
                finally
                {
                    MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, true, false, false);      //Enables the windows we just disabled
                }

                if (result == DialogResult.OK)                                                      //Checks if the save dialog was closed with "OK"
                {
                    // Cleared only on OK, so a cancelled first dialog still opens in UserSavePath
                    // the next time.
                    MTSettings.FileDlgFirstTime = false;
                    SaveArbSettings(saveDlg.FileName);                                              //Saves the file at the specified location based on the filename
                    // The path is recorded as recent after the write call returns; an exception
                    // from the write skips this step.
                    MTSettings.RecentFileAdd(MTSettings.RecentFileType.CryptoArbLayout, saveDlg.FileName);
                }
            }
        }

        /// <summary>
        /// This method creates an XML string based on the current window configuration then writes the file.
        /// </summary>
        /// <param name="FileName">Desired file name including path</param>
        public void SaveArbSettings(string FileName)
        {
            // A blank or whitespace name writes nothing and reports nothing.
            if (string.IsNullOrWhiteSpace(FileName)) return;

            // Serializes a deep clone rather than the live LayoutParams object, so the serializer
            // works on a separate copy from the one the window keeps using.
            MTLayoutArbitrage l = (MTLayoutArbitrage)LayoutParams.DeepClone();
            string s = Serializer.Serialize(l);
            // The XML text is written as UTF-8 bytes through MTFiles.
            MTFiles.SaveFileNoHeader(FileName, Encoding.UTF8.GetBytes(s), true, true);
        }

        /// <summary>
        /// This method shows the file select dialog, creates the window with the settings from the XML file and display the window.
        /// </summary>
        private void LoadArbSettings()
        {
            using (OpenFileDialog loadDlg = new OpenFileDialog())
            {
                loadDlg.AddExtension = true;
                loadDlg.DefaultExt = "OptRiskLayout";
                loadDlg.Filter = string.Format("Crypto Arb Settings (*.{0})|*.{0}|All files (*.*)|*.*", "CryptoArbLayout");
                loadDlg.FilterIndex = 1;
                loadDlg.RestoreDirectory = false;
                // Applies the same first-dialog directory rule as the save dialog.
                if (MTSettings.FileDlgFirstTime)
                {
                    loadDlg.InitialDirectory = MTSettings.UserSavePath;
                }

                DialogResult result = DialogResult.Cancel;
                MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, false, false, false);         //Disables all other related windows
                try
                {
                    BringToFrontSafe(Focus: false);                           //Brings the window to the top w/o stealing the foucs
                    result = loadDlg.ShowDialog();                                                  //Opens the file open dialog
                }
                finally
                {
                    MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, true, false, false);      //Enables the windows we just disabled
                }

                if (result == DialogResult.OK)                                                      //Checks if the open dialog was closed with "OK"
                {
                    MTSettings.FileDlgFirstTime = false;
                    // The file is added to the recent list only when the load succeeds; a failure
                    // has already been reported inside LoadArbSettings(string).
                    if (LoadArbSettings(loadDlg.FileName))                                          //Loads the file at the specified location based on the fileName
                    {
                        MTSettings.RecentFileAdd(MTSettings.RecentFileType.CryptoArbLayout, loadDlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a layout file and makes it the window's LayoutParams, returning true on success.
        /// On failure it returns false after showing a message or logging the error. InLoadSettings
        /// is set for the whole attempt and reset in finally on every path, including exceptions.
        /// The flag is therefore true only while this method runs.
        /// </summary>
        private bool LoadArbSettings(string FileName)
        {
            try
            {
                this.InLoadSettings = true;
                MTLayoutArbitrage l = MTFiles.LoadObjectFile<MTLayoutArbitrage>(FileName);

                if (l != null)
                {
                    // Clones the loaded object again and copies the current WinPlacement onto it.
                    // Applying a settings file therefore changes the settings but leaves the
                    // window where it is on screen.
                    MTLayoutArbitrage lp = (MTLayoutArbitrage)l.DeepClone(), llp = (MTLayoutArbitrage)LayoutParams;
                    lp.WinPlacement = llp.WinPlacement;
                    lp.UpdateLastUsed();

                    // This assignment applies the settings. It comes after the placement copy and
                    // UpdateLastUsed, so the assigned object is already complete.
                    LayoutParams = lp;

                    return true;
                }

                // Reached when the file was read but produced no object. The error box is shown,
                // its result is ignored, and the method falls through to return false.
                DialogResult dlgRes = TaskDialog.TaskDialog.ShowTaskDialogBox(null,
                    string.Format("{0} - Unable to load the Crypto Arb Settings", "ChartPattern Trader"),
                    "The specified Settings could not be loaded",
                    string.Format("Unable to load the Crypto Arb Settings from file: \"{0}\"", FileName),
                    null, null, null, null, null,
                    TaskDialog.eTaskDialogButtons.Ok,
                    TaskDialog.eSysIcons.Error);
            }
            catch (System.IO.FileNotFoundException exFNF)
            {
                // A missing file is logged with Actions.Log, while any other failure uses
                // Actions.None. Both paths return false, which makes ribSettingsLoadItem_Click
                // remove the recent entry.
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log,
                    string.Format("Unable to load the Crypto Arb Settings file \"{0}\".  The file is no longer at the specified location.", FileName),
                    exception: exFNF);
                MTError.AddError(error);
            }
            catch (Exception ex)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.None,
                    string.Format("Unable to load the Crypto Arb Settings file \"{0}\".  An error occurred: {1}", FileName, ex.Message),
                    exception: ex);
                MTError.AddError(error);
            }
            finally
            {
                InLoadSettings = false;
            }
            return false;
        }
        /// <summary>
        /// Does nothing when no detail window is open. Site names always come from the current
        /// site-1 and site-2 labels. PairGrid_MouseClick passes 0 and "-" placeholders after
        /// removing a pair, so the detail window stops showing the removed pair.
        /// </summary>
        private void UpdateDetailWindow(double perc, string Perc, string Qty, string Sym)
        {
            if (DetailWindow != null)
            {
                DetailWindow.ChangeValues(labSite1Name.Text,labSite2Name.Text, Perc, Qty, perc, Sym);
            }
        }

        #region Ribbon Settings Helper Methods
        /// <summary>
        /// Clears Items first, so reopening the menu does not duplicate buttons. One button is then
        /// added per recent file, with Name set to its NodeID and Tag to the RecentFileItem itself,
        /// which the click handler reads back. If an exception occurs partway, the buttons already
        /// added remain and the error is logged.
        /// </summary>
        private void PopulateRibArbSettings(RibbonItemCollection Items, EventHandler ClickHandler)
        {
            try
            {
                List<RecentFileItem> l = null;
                l = MTSettings.GetRecentFiles(MTSettings.RecentFileType.CryptoArbLayout);

                Items.Clear();
                foreach (RecentFileItem fi in l)
                {
                    RibbonButton bt = new RibbonButton()
                    {
                        Name = fi.NodeID,
                        Text = fi.Name,
                        Tag = fi,
                        SelectableInListItem = false,
                        CanBeAddedToQat = false
                    };
                    bt.Click += ClickHandler;
                    Items.Add(bt);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
        }
        #endregion Ribbon Settings Helper Methods
        #endregion Ribbon Settings Methods

        #region Event Handlers

        /// <summary>
        /// Starts a triangular ArbTriple from the setup text. Line breaks are removed, commas
        /// become spaces, and the text is split on single spaces; at least six tokens are needed
        /// and the first six are used in order. Example: "A,B,C,D,E,F" yields A to F. Doubled
        /// separators produce empty tokens that count toward the six. A line break with no comma or
        /// space beside it joins the neighbouring tokens.
        /// </summary>
        private void btTriple_Click(object sender, EventArgs e)
        {
            string txts = txtTripleSetup.Text.Replace("\r", "").Replace("\n", "").Replace(",", " ");
            string[] syms = txts.Split(' ');
            if (syms.Length < 6) return;
            double btcQty;
            // Quantity text that does not parse aborts before a new triple is created, so the
            // existing Triple is left as it was.
            if (!double.TryParse(txtBTCQty.Text, out btcQty)) return;
            Triple = new ArbTriple(txtTripleSite.Text, syms[0], syms[1], syms[2], syms[3], syms[4], syms[5]);
            // The handler is attached before Start, so the first change notification after
            // starting is received.
            Triple.Changed += TripleChanged;
            Triple.QtyOfBaseCurrencyToTrade = btcQty;
            Triple.Start();
        }

        /// <summary>
        /// Rebuilds the path and order text from Triple's current state on each change, inside
        /// UIPost. The order text reads like "Buy 0.5 X, Sell 2 Y, " and keeps the trailing
        /// separator.
        /// </summary>
        private void TripleChanged(object sender, EventArgs e)
        {
            UIPost((a) =>
            {

                // Only the first entry of ProfitPathStr is shown.
                txtPath.Text = Triple.ProfitPathStr[0];
                StringBuilder sb = new StringBuilder();
                foreach (ArbTriple.Order o in Triple.Orders)
                {
                    string action = (o.Buy) ? "Buy" : "Sell";
                    sb.Append($"{action} {o.Qty} {o.Symbol}, ");
                }
                txtOrders.Text = sb.ToString();
            });
        }

        #region Grid Events
        /// <summary>
        /// TurnOffTrigger runs on every click in the pair grid, wherever the click lands. A pair is
        /// removed only when the click hits a data row below the fixed rows, in the SYMBOL column,
        /// and inside the icon strip found by GetImageClickType.
        /// </summary>
        private void PairGrid_MouseClick(object sender, MouseEventArgs e)
        {
                TurnOffTrigger();
                try
                {
                    HitTestInfo hitt = PairGrid.HitTest(e.Location);
                    if (hitt.Row >= PairGrid.Rows.Fixed && hitt.Row < PairGrid.Rows.Count && hitt.Column == PairGrid.Cols["SYMBOL"].Index)
                    {
                        int iType = GetImageClickType(e.Location);

                        if (iType >= 0)
                        {
                            // A row without an ArbPair in UserData is left untouched.
                            ArbPair p = PairGrid.Rows[hitt.Row].UserData as ArbPair;
                            if (p == null) return;
                            // The steps run in order: stop the pair, detach it from its display
                            // row, drop it from StartedPairs, then delete the grid row.
                            // UpdateSelectedSites then rebuilds SelectedPairs without the removed
                            // pair.
                            p.Stop();
                            p.DisplayRow = null;
                            StartedPairs.Remove(p);

                            PairGrid.Rows.Remove(hitt.Row);

                            UpdateSelectedSites();
                            UpdateDetailWindow(0,"-", "-","-");
                        }
                    }
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
                }
        }

        /// <summary>
        /// Returns 0 when the point falls in a 16-pixel strip at the right edge of the cell under
        /// it, and -1 otherwise. The strip is centred to 16 pixels high when the cell is taller,
        /// and widened by one pixel on each side. Example: a cell at X 100, width 80, Y 20, height
        /// 24 gives a strip from X 164 to 180 and Y 24 to 40, which becomes X 163 to 181 after
        /// Inflate.
        /// </summary>
        public int GetImageClickType(Point location)
        {
            HitTestInfo ht = PairGrid.HitTest(location);

            if (ht.Row >= 0 && ht.Column >= 0)
            {
                Rectangle r = PairGrid.GetCellRect(ht.Row, ht.Column);
                Rectangle s = r;
                s.Width = 16;
                s.X = r.Right - 16;
                if (s.Height > 16)
                {
                    s.Y += (s.Height - 16) / 2;
                    s.Height = 16;
                }

                s.Inflate(1, 0);

                if (s.Contains(location))
                    return 0;
            }

            return -1;

        }

        /// <summary>
        /// A left double-click on any cell opens an intraday chart for the row's
        /// ArbPair.ChartSymbol. Rows without a pair, or whose ChartSymbol is blank, do nothing.
        /// </summary>
        private void PairGrid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                HitTestInfo hitt = PairGrid.HitTest(e.Location);
                if ((e.Button == MouseButtons.Left) && (hitt.Column >= 0) && (hitt.Row >= 0))
                {
                    C1.Win.C1FlexGrid.Row r = PairGrid.Rows[hitt.Row];
                    ArbPair p = r.UserData as ArbPair;
                    if (p == null || string.IsNullOrWhiteSpace(p.ChartSymbol)) return;

                    MTContentWindow.CreateInThread(typeof(ChartWindowIntraday), new MTSymbol(p.ChartSymbol));
                }
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex); }
        }

        /// <summary>
        /// Acts only when the grid's current column is the checkbox column, using the grid's
        /// current Row and Col rather than the mouse position. A non-bool cell value counts as
        /// unchecked. The checked state is passed to AccountControlsSet for that site with the
        /// current symbol, and the selection lists are then rebuilt.
        /// </summary>
        private void SiteGrid_Click(object sender, EventArgs e)
        {
            try
            {
                C1.Win.C1FlexGrid.C1FlexGrid sg = SiteGrid;

                if (sg.Col != gridCBCol || sg.Row < 0)
                {
                    return;
                }
                SiteSettingsGeneric ss = sg.Rows[sg.Row].UserData as SiteSettingsGeneric;
                bool Enabled = (sg[sg.Row, gridCBCol] is bool) && ((bool)sg[sg.Row, gridCBCol]);

                AccountControlsSet(ss, Enabled, txtSymbol.Text);

                UpdateSelectedSites();

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
        }

        /// <summary>
        /// Leaves all three selection lists unchanged while IsLayoutLoadPending is set.
        /// </summary>
        private void UpdateSelectedSites()
        {
            if (IsLayoutLoadPending) return;

            // The whole rebuild runs inside a lock on SelectedSiteIDs, so code that also locks
            // this list never sees it half rebuilt.
            lock (SelectedSiteIDs)
            {
                // Site IDs from the account controls are added first, then those from checked grid
                // rows; the Contains checks keep each ID only once.
                SelectedSiteIDs.Clear();
                foreach (ArbitrageWindow.AccountControls ac in AccountControlList)
                {
                    if (!string.IsNullOrWhiteSpace(ac.SiteID) && !SelectedSiteIDs.Contains(ac.SiteID)) SelectedSiteIDs.Add(ac.SiteID);
                }
                foreach (C1.Win.C1FlexGrid.Row r in SiteGrid.Rows)
                {
                    bool Enabled = (r[gridCBCol] is bool) && ((bool)r[gridCBCol]);
                    if (Enabled)
                    {
                        SiteSettingsGeneric ss = r.UserData as SiteSettingsGeneric;
                        // Every checked row is expected to carry a SiteSettingsGeneric; ss is not
                        // checked for null.
                        if (!SelectedSiteIDs.Contains(ss.ID)) SelectedSiteIDs.Add(ss.ID);
                    }
                }
                // Account keys are updated in place, not cleared. Existing entries get the current
                // key, new sites are appended, and entries for sites no longer selected stay.
                // Sites without a trade account are skipped.
                if (SelectedSiteAccountKeys == null) SelectedSiteAccountKeys = new List<KeyVal>();
                List<string> SiteIDs = new List<string>(SelectedSiteIDs);
                SiteIDs.AddRange(AccountControlGetAllSiteIDs());
                SiteIDs = SiteIDs.Distinct().ToList();

                foreach (var ID in SiteIDs)
                {
                    TradeAccount ta = AccountControlsGetTradeAccount(ID);
                    if (ta != null)
                    {
                        KeyVal kv = SelectedSiteAccountKeys.FirstOrDefault(X => X.K == ID);
                        if (kv != null) kv.V = ta.AccountKey;
                        else SelectedSiteAccountKeys.Add(new KeyVal(ID, ta.AccountKey));
                    }
                }
                // SelectedPairs is rebuilt only once PairsRestored is set; before that it keeps
                // whatever it held. Each started pair is copied into a plain ArbPairBase through
                // CopyTo.
                if (PairsRestored)
                {
                    if (SelectedPairs == null) SelectedPairs = new List<ArbPairBase>();
                    else SelectedPairs.Clear();
                    foreach (ArbPair ap in StartedPairs)
                    {
                        ArbPairBase apb = new ArbPairBase();
                        ap.CopyTo(apb);

                        SelectedPairs.Add(apb);
                    }
                }
            }
        }
        #endregion Grid Events

        /// <summary>
        /// Stores the typed text as CurrentSymbol and forwards it to each account control. A
        /// failure in one control is logged and the loop continues with the rest.
        /// </summary>
        private void txtSymbol_TextChanged(object sender, EventArgs e)
        {
            CurrentSymbol = txtSymbol.Text;
            foreach (AccountControls ac in AccountControlList)
            {
                try
                {
                    ac.SetSymbol(txtSymbol.Text);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, exception: ex);

                }
            }
        }


        /// <summary>
        /// Row 0 and no selection are ignored. The deferred call reads PairGrid.Row when it runs,
        /// not when the selection changed.
        /// </summary>
        private void PairGrid_SelChange(object sender, EventArgs e)
        {
            if (PairGrid.Row <= 0) return;
            UIPost((a) =>
            {
                PopulateFromRow(PairGrid.Row);
            });
        }

        /// <summary>
        /// Copies the row's symbol and quantity into the text boxes and sets SelectedPair, stopping
        /// there if the row has no pair. It then resets the account controls for the pair's two
        /// sites, caps the trade quantity by balances, and fills both site panels.
        /// </summary>
        private void PopulateFromRow(int rowIndex)
        {
            try
            {
                C1.Win.C1FlexGrid.Row r = PairGrid.Rows[rowIndex];
                if (r == null) return;

                this.txtSymbol.Text = (r["SYMBOL"])?.ToString();
                this.textQty.Text = (r["QTY"])?.ToString();

                ArbPair pair = r.UserData as ArbPair;
                
                SelectedPair = pair;
                if (pair == null)
                    return;

                bool allowIncrease  = ribCBAllowInceasing.Checked;
                double pairTradeQTY = pair.QuantityToTrade;
                
                // The value returned by AccountControlsClear decides whether the following
                // AccountControlsSet calls also set accounts.
                bool setAccounts = AccountControlsClear(pair);
                
                SiteSettingsGeneric ss1 = MTSettings.CurrentApp.GetSite(pair.Site1ID);
                SiteSettingsGeneric ss2 = MTSettings.CurrentApp.GetSite(pair.Site2ID);

                AccountControlsSet(ss1, true, this.txtSymbol.Text, setAccounts:setAccounts);
                AccountControlsSet(ss2, true, this.txtSymbol.Text, setAccounts: setAccounts);
                // Runs before the trade accounts are read, so the selection lists already include
                // the pair's two sites.
                UpdateSelectedSites();



                TradeAccount site1ta = AccountControlsGetTradeAccount(pair.Site1ID);
                TradeAccount site2ta = AccountControlsGetTradeAccount(pair.Site2ID);
                
                PRIRONOR.Shared.MTSymbolContract symContr = new PRIRONOR.Shared.MTSymbolContract(this.txtSymbol.Text);
                CryptoBalanceResult bal = null;

                // Caps the quantity from Action[0]. For Buy, the site-1 balance of the contract's
                // Currency, times _balanceFudgeFactor and divided by BuyPrice[0], limits it.
                // Example: Available 1.0 at price 0.05 caps it at 20 times the factor. Unless
                // increasing is allowed, the site-2 balance of the Symbol also caps it.
                switch (pair.Action[0])
                {
                    case OrderAction.Buy: //Buy          
                        
                        bal = MTTradeManager.Current.CryptoGetBalance(symContr.Currency, site1ta.AccountKey);

                        if (bal != null) pairTradeQTY = Math.Min((bal.Available * _balanceFudgeFactor) / pair.BuyPrice[0], pairTradeQTY);

                        if (!allowIncrease)
                        {
                            bal = MTTradeManager.Current.CryptoGetBalance(symContr.Symbol, site2ta.AccountKey);
                            if (bal != null) pairTradeQTY = Math.Min(bal.Available, pairTradeQTY);
                        }
                        break;

                    // Mirrors the Buy case, using the site-2 Currency balance divided by
                    // SellPrice[1] and then the site-1 Symbol balance.
                    case OrderAction.Sell:

                        bal = MTTradeManager.Current.CryptoGetBalance(symContr.Currency, site2ta.AccountKey);
                        if (bal != null) pairTradeQTY = Math.Min((bal.Available * _balanceFudgeFactor) / pair.SellPrice[1], pairTradeQTY);

                        if (!allowIncrease)
                        {
                            bal = MTTradeManager.Current.CryptoGetBalance(symContr.Symbol, site1ta.AccountKey);
                            if (bal != null) pairTradeQTY = Math.Min(bal.Available, pairTradeQTY);
                        }
                        break;
                }

                // Fills the site-1 panel. The local qty can be lowered further for a Sell, but
                // only pairTradeQTY feeds the transfer estimate, so that extra cap changes only
                // the displayed trade quantity.
                TradeAccount ta = site1ta;
                labSite1Name.Text = ta.Parent.Name + ": " + ta.Name;
                labSite1Action.Text = pair.Action[0].ToString();
                labSite1ActionCurrency.Text = symContr.Symbol;
                double qty = pairTradeQTY;

                double evTransQty = 0, evTransPrice = 0, localUSDValue = 0;
                // For Buy, the transfer is the quantity in the Symbol, valued at BuyPrice[0]. For
                // Sell, it is quantity × SellPrice[0] in the Currency, valued at a price of 1. Any
                // other action leaves both values at zero.
                switch (pair.Action[0])
                {
                    case OrderAction.Buy:  //Buy                          
                        localUSDValue = pair.BuyPrice[0];
                        labSite1Action.BackColor = PairGrid.StylePositiveFill.BackColor;
                        labSite1TransferCurrency.Text = symContr.Symbol;
                        evTransQty = pairTradeQTY;
                        evTransPrice = pair.BuyPrice[0];
                        break;
                    case OrderAction.Sell: //Sell                       
                        localUSDValue = pair.SellPrice[0];
                        labSite1Action.BackColor = PairGrid.StyleNegativeFill.BackColor;
                        labSite1TransferCurrency.Text = symContr.Currency;
                        bal = MTTradeManager.Current.CryptoGetBalance(symContr.Symbol, ta.AccountKey);
                        if (bal != null) qty = Math.Min(bal.Available, qty);
                        evTransQty = pairTradeQTY * localUSDValue;
                        evTransPrice = 1;
                        break;
                }
                // Example: a Buy of 10 at 0.002 shows "BTC: 0.020", and the USD label multiplies
                // that 0.02 by CurrencyUSD["BTC"].
                labSite1BTCValue.Text = "BTC: " + (evTransQty * evTransPrice).ToString("#,###,###,##0.000###");
                labSite1USDValue.Text = "USD: " + ((evTransQty * evTransPrice) * CurrencyUSD["BTC"]).ToString("#,###,###,##0.00");
                txtSite1TradeQTY.Text = qty.ToString("#,###,###,##0.000#####");
                txtSite1EstTransferQTY.Text = (evTransQty).ToString("#,###,###,##0.000#####");
                // Switches to the site-2 account and resets qty to pairTradeQTY, so the site-1
                // Sell cap does not carry into this panel.
                ta = site2ta;
                labSite2Name.Text = ta.Parent.Name + ": " + ta.Name;
                labSite2Action.Text = pair.Action[1].ToString();
                labSite2ActionCurrency.Text = symContr.Symbol;
                qty = pairTradeQTY;

                evTransQty = 0; evTransPrice = 0; localUSDValue = 0;
                // Applies the same rules as site 1, using index 1 of Action, BuyPrice and
                // SellPrice.
                switch (pair.Action[1])
                {
                    case OrderAction.Buy: //Buy                       
                        localUSDValue = pair.BuyPrice[1];
                        labSite2Action.BackColor = PairGrid.StylePositiveFill.BackColor;
                        labSite2TransferCurrency.Text = symContr.Symbol;
                        evTransQty = pairTradeQTY;
                        evTransPrice = pair.BuyPrice[1];
                        break;
                    case OrderAction.Sell: //Sell                       
                        localUSDValue = pair.SellPrice[1];
                        labSite2Action.BackColor = PairGrid.StyleNegativeFill.BackColor;
                        labSite2TransferCurrency.Text = symContr.Currency;
                        bal = MTTradeManager.Current.CryptoGetBalance(symContr.Symbol, ta.AccountKey);
                        if (bal != null) qty = Math.Min(bal.Available, qty);
                        evTransQty = pairTradeQTY * localUSDValue;
                        evTransPrice = 1;
                        break;
                }
                labSite2BTCValue.Text = "BTC: " + (evTransQty * evTransPrice).ToString("#,###,###,##0.000#####");
                labSite2USDValue.Text = "USD: " + ((evTransQty * evTransPrice) * CurrencyUSD["BTC"]).ToString("#,###,###,##0.00");
                txtSite2TradeQTY.Text = qty.ToString("#,###,###,##0.000#####");
                txtSite2EstTransferQTY.Text = (evTransQty).ToString("#,###,###,##0.000#####");

                // When the window belongs to a symbol link group, it sends the pair's symbol and
                // capped quantity to that group through MTDelayedAction rather than immediately.
                if (this.SymbolLinkColor != MTLinkColor.None)
                {
                    MTDelayedAction.DelayedAction(50,
                        () => {
                                            MTSettings.SymbolLinkMgr.SetGroupSymbol(this.SymbolLinkColor, new MTSymbol(pair.Symbol), "ARB",pairTradeQTY);
                                        },
                        "ARB-Sync Symbols");
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the fields already filled before the failure keep
                // their new values.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, exception: ex);
            }
        }
        #endregion Event Handlers
    }
}
