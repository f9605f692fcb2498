using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.RScriptBase;
using PRIRONOR.Trading;
using System.Drawing;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.TaskDialog;
using PRIRONOR.RegWin;
using PRIRONOR.MTLookup;

namespace PRIRONOR
{
    // *********************************************************** LEVEL II WIINDOW *********************************************************** //

    /// <summary>
    /// Level II window that displays the bid/ask transactions for a security between the various individuals at an exchange
    /// </summary>
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        #region EVENTS

        protected virtual void OnQuotesActiveChanged(EventArgs e) {
            QuotesActiveChanged?.Invoke(this, e);
            // if we pause or start look let's look for whether the grid needs to resize TTL
            nextColResizeTTL = 0;
            ResizeAllGridColumns(false);
            // figure out the text of the button
            UIPost((a) => {
                // Quotes count as running only when QuotesActive is set and a streamer ID exists;
                // the button text, image and pressed state all follow that same condition.
                if (QuotesActive && !string.IsNullOrWhiteSpace(StreamerID))
                {
                    // do not bother starting the LED updater if there will not be a streamer associated with it
                    if (CurrentStreamer == null || (CurrentStreamer.IsSnapshot && StreamRefreshInterval == PassiveRefreshInterval))
                        return;
                    // The subscription is guarded so repeated activations do not attach the
                    // handler more than once. Removal below uses a fresh delegate, which still
                    // detaches it because delegates compare equal by target and method.
                    if (!LEDUpdater.IsLEDChangedSubscribed) LEDUpdater.LEDChanged += new LEDStreamerUpdater.LEDChangedHandler(LEDUpdater_LEDChanged);
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
                    ribToggleStart.SmallImage = new Bitmap(Properties.Resources.StopSmall);
                }
                else
                {
                    LEDUpdater.LEDChanged -= new LEDStreamerUpdater.LEDChangedHandler(LEDUpdater_LEDChanged);
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START", true);
                    ribToggleStart.SmallImage = new Bitmap(Properties.Resources.StartSmall);
                }
                if (ribToggleStart.Pressed != (QuotesActive && !string.IsNullOrWhiteSpace(StreamerID)))
                    ribToggleStart.Pressed = QuotesActive && !string.IsNullOrWhiteSpace(StreamerID);
            }, null, (PostErrorCount > 5 ? MTErrorObj.Actions.ShowToUser : MTErrorObj.Actions.None));
        } // OnQuotesActiveChanged

        /// <summary>
        /// Occurs when the Streamer ID property on this window has chanbged
        /// </summary>
        public new event EventHandler StreamerIDChanged;

        protected virtual void OnStreamerIDChanged(EventArgs e){
            // The UI refresh is posted, but subscribers are raised at once on the calling thread,
            // so they may run before the UI reflects the new streamer.
            UIPost(UpdateStreamerIDUI, null, MTErrorObj.Actions.Log);
            StreamerIDChanged?.Invoke(this, e);
        } // OnStreamerIDChanged
        

        #endregion

        #region GRAPH ROUTINES

        void panGraph_Resize(object sender, EventArgs e){
            RedrawGraph();
        } // panGraph_Resize

        #endregion

        #region UI EVENTS

        /// <summary>
        /// Sets the copy of the source string to be used in the "Quotes: SSS  Trading: TTT" text
        /// </summary>
        void UpdateSourcePanel() {
            string quoteSource = null;
            string tradeSource = null;

            if (CurrentStreamer == null) quoteSource = "** None Selected *"; else quoteSource = CurrentStreamer.StreamerIDDisplay;
            if (TradingEnabled && (Account != null)) {
                tradeSource = Account.SiteID;
                var siteTrade = MTSettings.CurrentApp.GetSite(tradeSource);
                if (siteTrade != null)
                    tradeSource = siteTrade.IDDisplay;

            }

            // The same quote and trade source, or no trade source at all, gives a single label:
            // "Broker:" when trading is enabled, otherwise "Quotes:".
            if ((quoteSource == tradeSource) || (string.IsNullOrWhiteSpace(tradeSource))) {
                if (TradingEnabled) SourceName.Text = "Broker: " + quoteSource; else SourceName.Text = "Quotes: " + quoteSource;
            } else SourceName.Text = "Q: " + quoteSource + " : T: " + tradeSource;
        } // UpdateSourcePanel

        private void ribToggleStart_Click(object sender, EventArgs e) {
            // START with no source selected puts the toggle back to released and shows a warning
            // instead of starting quotes.
            if (ribToggleStart.Pressed && String.IsNullOrWhiteSpace(StreamerID)) {
                ribToggleStart.Pressed = false;
                string msg = string.Format("No Data Soure selected.");
                string aboutText = string.Format("You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the Level II window ribbon, then try clicking START again");
                TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("Level II - no source - {0}", MTSettings.AppName), msg, aboutText,
                    null, null, null, null, null, eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning, 0, null, false);
            }
            else
            {
                if (ribToggleStart.Pressed)
                {
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
                    // The refresh period is taken from the ribbon before quotes start, so a value
                    // changed before the window loaded still applies.
                    UpdateStreamRefreshPeriod((int)ribRefreshRate.Value);
                } else {
                    ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START", true);
                }
                SetQuotesActive(ribToggleStart.Pressed, true);
            }
        }

        private void ribRefreshRate_ValueChanged(object sender, EventArgs e){
            // Value changes raised while the window is still loading are ignored so they do not
            // restart the stream.
            if (!IsLoaded) return;
            UpdateStreamRefreshPeriod((int)ribRefreshRate.Value);
        } // ribRefreshRate_ValueChanged


        /// <summary>
        /// clicking the refresh button on the UI fires this - it forces a quote refresh
        /// </summary>
        private void ribBtManualRefresh_Click(object sender, EventArgs e) {
            ForceRefresh();
        } // ribBtManualRefresh_Click

        /// <summary>
        /// When the user Changes the symbol in the text box
        /// </summary>
        private void ribTxtSymbol_ChangeCommitted(object sender, EventArgs e) {
            // the user pressed the down arrow so there is a list to checkk.  do not enact the behavior they typed
            if (!(e is MTSymbolRibbonTextBox.SymbolRibbonTextEventArgs) && DateTime.Now - ribTxtSymbol.PopupWasActivatedAt < TimeSpan.FromMilliseconds(200)) return;
            // Symbols are upper-cased with the invariant culture so the result does not depend on
            // the user's locale.
            ChangeSymbol(ribTxtSymbol.Text.ToUpperInvariant());
        }

        /// <summary>
        /// when the user picks a different source we switch the streamer and remember it as the
        /// last Level II source
        /// </summary>
        private void ribCmbSource_SelectedIndexChanged(object sender, EventArgs e) {
            // if that counts as a "change" of the quote source
            int index = ribCmbSource.SelectedIndex;
            // IgnoreCMBChange suppresses reactions while the list is filled from code; picking the
            // current source again does nothing.
            if (IgnoreCMBChange || index < 0) return;
            SiteSettingsGeneric ssg = ribCmbSource.Items[index].Tag as SiteSettingsGeneric;
            if (ssg == null || ssg.ID == StreamerID) return;
            if (MTLogging.Level(10)) Trace.WriteLine(String.Format("LEVEL II - ribCmbSource_SelectedIndexChanged Changing StreamerID from {0} to {1}", StreamerID, ssg.ID));
            StreamerID = ssg.ID;
            MTSettings.LastL2SourceID = ssg.ID;
        } // ribCmbSource_SelectedIndexChanged

            /// <summary>
            /// This turns heap maps mirror view on or off
            /// </summary>
        private void ribToggleMirrorView_Click(object sender, EventArgs e) {
            MirrorView = ribToggleMirrorView.Pressed;
        } // ribToggleMirrorView_Click

        /// <summary>
        /// change color schemes using the changing selected color scheme idea - just raise the right
        /// spiffy events
        /// </summary>
        private void ribColors_Click(object sender, EventArgs e) {
            // Toggle buttons are forced to pressed so the colour scheme that is already active
            // does not show as unpressed.
            if (sender is RibbonToggleButton) (sender as RibbonToggleButton).Pressed = true; // so the last one does not look disabled
            ColorScheme cs = (sender as RibbonItem).Tag as ColorScheme;
            if (cs == null || cs.ID == ColorSchemeID) return;
            if (MTLogging.Level(10)) Trace.WriteLine(String.Format("LEVEL II - ribColors_SelectedIndexChanged Changing ColorSchemeID from {0} to {1}", ColorSchemeID, cs.ID));
            SetColorScheme(cs.ID);
        } // ribColors_SelectedIndexChanged

        /// <summary>
        /// Toggles whether the grid lines over the grid should or shouldn't be shown
        /// </summary>
        private void ribColors_GridLinesClick(object sender, EventArgs e) {
            ShowGridLines = !ShowGridLines;
            // Grid lines are part of how the colour scheme is applied, so the current scheme is
            // applied again to show the change.
            SetColorScheme(ColorSchemeID);
        } // ribColors_GridLinesClick

        /// <summary>
        /// font size up/down buttons
        /// </summary>
        private void ribBtFontGrow_Click(object sender, EventArgs e) {
            GridFontChange(.5F);
        } // ribBtFontGrow_Click
        private void ribBtFontShrink_Click(object sender, EventArgs e) {
            GridFontChange(-.5F);
        } // ribBtFontShrink_Click

        /// <summary>
        /// change the number of aggregates that we need to show
        /// </summary>       
        private void ribNumAggregates_ValueChanged(object sender, EventArgs e) {
            if (ShowAggregateLevels == (int)ribNumAggregates.Value) return;
            // Aggregates that are switched off stay at 0; the spinner changes the count only while
            // the aggregate panel is shown.
            ShowAggregateLevels = ShowAggregateLevels > 0 ? (int)ribNumAggregates.Value : 0;
            if (IsLoaded) {
                // The view is saved before the columns are rebuilt so the new aggregate count
                // survives the rebuild.
                SaveView();
                PopulateColumns();
                RedrawDepth();
            }
        }


        private void ribSortTime_PressedButtonChanged(object sender, EventArgs e) {
            // The first pressed button wins, in the order time, size, MMID; if none is pressed the
            // previous sort stays.
            if (ribSortTime.Pressed) {
                L2DataSort = L2Sort.Time;
            } else if (ribSortSize.Pressed) {
                L2DataSort = L2Sort.Size;
            } else if (ribSortMMID.Pressed) {
                L2DataSort = L2Sort.MMID;
            }
            if (IsLoaded) {
                RedrawDepth();
            }
        } // ribSortTime_PressedButtonChanged


        /// <summary>
        /// Popping up the columns ribbon button shows a popup in a subform where the user can set the
        /// up to 20 columns in the order they choose - me might need to change the managment of this a bit
        /// just need to recognize or label the separator column
        /// </summary>
        private void ribMenuColumns_DropDown(object sender, EventArgs e) {
            foreach (RibbonToggleButton button in ((RibbonDropDownBase)ribMenuColumns).Items) {
                // Only buttons before the SEPARATOR entry stand for grid columns; the entries
                // after it are not synced with column visibility.
                if ((button.Tag as MTColumn).ColumnID == "SEPARATOR") break;
                if (((RowCol)((C1FlexGridBase)Grid).Cols[(button.Tag as MTColumn).ColumnID]).Visible) button.Pressed = true; else button.Pressed = false;
            }
        } // ribMenuColumns_DropDown

        /// <summary>
        /// Popping up the panel ribbon button shows a popup in a subform that gives the user choices on how
        /// to configure the display of the Level II leavel panels and the vwap row
        /// </summary>
        private void ribMenuPanels_DropDown(object sender, EventArgs e) {
            foreach (RibbonItem item in ((RibbonDropDownBase)ribMenuPanels).Items) {
                RibbonToggleButton button = item as RibbonToggleButton;
                switch (item.Name) {
                    case "SOURCE":
                        button.Pressed = ShowSiteName;
                        break;
                    case "LEVELI":
                        button.Pressed = ShowLevelI;
                        break;
                    case "VWAPEXCHANGE":
                        button.Pressed = ShowVWAPExchangeRow;
                        button.Enabled = ShowLevelI;
                        break;
                    case "TRADE_POSITION":
                        button.Pressed = ShowPositionInfo;
                        button.Enabled = ShowLevelI && TradingEnabled;
                        break;
                    case "IMB":
                        button.Pressed = ShowImbalance;
                        break;
                    case "AGGREGATE":
                        button.Pressed = ShowAggregateLevels > 0;
                        break;
                    case "GRAPH":
                        button.Pressed = ShowAggregateGraph;
                        break;
                    case "TRADE_BALANCES":
                        button.Pressed = ShowTradeBalances;
                        button.Enabled = TradingEnabled;
                        break;
                    case "TRADE_QTYTABS":
                        button.Pressed = ShowTradeQTYTabs;
                        button.Enabled = TradingEnabled;
                        break;
                    case "TRADE_SAVEDORDERS":
                        button.Pressed = TradeShowSavedOrders;
                        button.Enabled = TradingEnabled && MTSettings.ACCOUNT_AllowSavedOrders;
                        break;
                }
            }
        } // ribMenuPanels_DropDown

        /// <summary>
        /// write the current layout to disk as the default
        /// </summary>
        private void ribSetDefault_Click(object sender, EventArgs e) {
            MTSettings.SaveFormDefault(this);
        } // ribSetDefault_Click

        // set a flag so we do not initiate new ticker on clicking into the text box - this allows copy/paste too
        private void ribItem_GotFocus(object sender, EventArgs e) {
            EditingTextSoNoNewSymbol = true;
        }
        private void ribItem_LostFocus(object sender, EventArgs e) {
            EditingTextSoNoNewSymbol = false;
        }

        private void ribbonGroup3_DialogLauncherClick(object sender, EventArgs e) {
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesConfigure), StreamerID);
        }

        private void ribBTTradeCONFIGURE_Click(object sender, EventArgs e) {
            if (MTSettings.ACCOUNT_Trading) {
                MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsTradingAccounts), null);
            }
        }

        /// <summary>
        /// Show an option finder dialog to build the symbol that has enough info to get the correct
        /// options chains
        /// </summary>
        private void ribBtAddOption_Click(object sender, EventArgs e) {
            Point loc = Point.Empty;
            string symbolStart = null;

            loc.X = Width / 2 - 30;
            loc.Y = ClientRectangle.Top + Ribbon.Height;
            if (Ribbon.Height > 100) loc.Y -= 50;
            symbolStart = StrSymbol;
            // The current symbol seeds the selector only when it is an index or an option; any
            // other symbol starts the selector empty.
            switch (MTSymbolContract.GetSymbolType(symbolStart)) {
                case SymbolType.Index:
                case SymbolType.Option:
                    break;
                default: symbolStart = null; break;
            }

            loc = PointToScreen(loc);
            // The cursor position replaces the computed location, so the selector always opens at
            // the mouse.
            loc = Cursor.Position;
            OptionSymbolSelector.Show(this, loc, symbolStart, OptionChainSelected, null);
        } // ribBtAddOption_Click

        // user options from the option selector
        private void OptionChainSelected(string optionSymbol, DialogResult dlgResult) {
            if (string.IsNullOrWhiteSpace(optionSymbol) || dlgResult == DialogResult.Cancel) return;
            try {
                ChangeSymbol(optionSymbol);
            } catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        } // OptionChainSelected


        /// <summary>
        /// when the main body settings change (from themes or the settings dialog) update the appearance of
        /// the form or infopane
        /// </summary>
        void MTSettings_WindowManagementChanged(object sender, PropertyChangedEventArgs e) {
            UIPost(a => {
                // MTShowInTaskbar is set only when it differs from the setting, and never after
                // the window has closed.
                if (IsClosed || IsDisposed || MTShowInTaskbar == MTSettings.SeparateIconForChildWindowsGET) return;
                MTShowInTaskbar = MTSettings.SeparateIconForChildWindowsGET;
            }, null, MTErrorObj.Actions.None);
        } // MTSettings_WindowManagementChanged

        #endregion

        #region GRID MOUSE EVENTS

        private void AggGrid_MouseClick(object sender, MouseEventArgs e) {
            if (!(IsLoaded && AggGrid != null && e.Button == MouseButtons.Left)) return;

            // Single-click and double-click trading exclude each other: the single-click handlers
            // act only when TRADE_SingleClickBidAskToTrade is on, and the double-click handlers
            // return when it is on.
            if (!TradingEnabled || !MTSettings.TRADE_SingleClickBidAskToTrade) return;

            HitTestInfo hit = AggGrid.HitTest(e.Location);
            int separatorColIndex = AggGrid.Cols["SEPARATOR"].Index;
            if (hit.Column == separatorColIndex) return;
            // Columns left of SEPARATOR are the bid side (0) and columns right of it are the ask
            // side (1); a click on the separator itself does nothing.
            int clickSide = hit.Column < separatorColIndex ? 0 : 1;
            // Grid rows include the fixed header rows, so subtracting Rows.Fixed gives the index
            // into the item arrays. With one fixed row, grid row 3 becomes data row 2, and a
            // header click gives a negative index, which is ignored.
            int dataRow = hit.Row - AggGrid.Rows.Fixed;
            if (dataRow < 0) return;

            _mouseClickTrade(dataRow, clickSide, true);
        }

        private void AggGrid_MouseDoubleClick(object sender, MouseEventArgs e) {
            if (!(IsLoaded && AggGrid != null && e.Button == MouseButtons.Left)) return;

            if (TradingEnabled && MTSettings.TRADE_SingleClickBidAskToTrade) return;

            HitTestInfo hit = AggGrid.HitTest(e.Location);
            int separatorColIndex = AggGrid.Cols["SEPARATOR"].Index;
            if (hit.Column == separatorColIndex) return;
            int clickSide = hit.Column < separatorColIndex ? 0 : 1;
            int dataRow = hit.Row - AggGrid.Rows.Fixed;
            if (dataRow < 0) return;

            _mouseClickTrade(dataRow, clickSide, true);
        }

        private void Grid_MouseDoubleClick(object sender, MouseEventArgs e) {
            try {
                if (IsLoaded && Grid != null && e.Button == MouseButtons.Left) {
                    if (TradingEnabled && MTSettings.TRADE_SingleClickBidAskToTrade) return;

                    HitTestInfo hit = Grid.HitTest(e.Location);
                    int separatorColIndex = Grid.Cols["SEPARATOR"].Index;
                    if (hit.Column == separatorColIndex) return;
                    int clickSide = hit.Column < separatorColIndex ? 0 : 1;
                    int dataRow = hit.Row - Grid.Rows.Fixed;
                    // A negative dataRow from a header click is filtered inside _mouseClickTrade,
                    // not here.
                    _mouseClickTrade(dataRow, clickSide, false);
                }
            } catch (Exception ex) {
                PRIRONOR.Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
            }
        }

        private void _mouseClickTrade(int dataRow, int clickSide, bool isAggregate) {
            if (dataRow < 0) return;

            PRIRONOR.Trading.OrderUpdateType updateTypes = PRIRONOR.Trading.OrderUpdateType.FromLevelII;
            // item stays default when no row matches; the check on updateTypes below keeps that
            // default from ever reaching the ticket.
            PRIRONOR.RScriptBase.L2Element item = default;
            try {
                // The bid/ask arrays are read under localDataLock, so the index check and the read
                // see the same array even while quote updates replace it.
                lock (localDataLock) {
                    if (isAggregate) {
                        switch (clickSide) {
                            case 0: //bid
                                if (AggBidItems != null && dataRow < AggBidItems.Length) {
                                    item = AggBidItems[dataRow];
                                    updateTypes |= OrderUpdateType.PriceType | OrderUpdateType.BidSide;
                                }
                                break;
                            case 1: //ask
                                if (AggAskItems != null && dataRow < AggAskItems.Length) {
                                    item = AggAskItems[dataRow];
                                    updateTypes |= OrderUpdateType.PriceType | OrderUpdateType.AskSide;
                                }
                                break;
                        }
                    } else {
                        switch (clickSide) {
                            case 0: //bid
                                // BidItems and AskItems are used without a null check here, unlike
                                // the aggregate arrays, so they must be non-null whenever the
                                // depth grid can be clicked.
                                if (dataRow < BidItems.Length) {
                                    item = BidItems[dataRow];
                                    updateTypes |= OrderUpdateType.PriceType | OrderUpdateType.BidSide;
                                }
                                break;
                            case 1: //ask
                                if (dataRow < AskItems.Length) {
                                    item = AskItems[dataRow];
                                    updateTypes |= OrderUpdateType.PriceType | OrderUpdateType.AskSide;
                                }
                                break;
                        }
                    }
                }
                // updateTypes gains a side flag only when a row was found, so being still equal to
                // FromLevelII means the click missed every item and no ticket is sent.
                if (updateTypes != OrderUpdateType.FromLevelII) {
                    PRIRONOR.Trading.Order order = new Order();
                    var leg = order.AddLeg();
                    leg.Symbol = StrSymbol;
                    double price = item.Price;
                    // A price of double.MinValue or double.MaxValue is taken as a placeholder
                    // rather than a tradable price: MinValue falls back to AskItems[1].Price and
                    // MaxValue to BidItems[1].Price, and either becomes 0 when that list has one
                    // entry or fewer. The dangling-else chain binds each else to the nearest if,
                    // so edit it with care.
                    if (price == double.MinValue) if (AskItems.Length > 1) price = AskItems[1].Price; else price = 0; else if (price == double.MaxValue) if (BidItems.Length > 1) price = BidItems[1].Price; else price = 0;
                    leg.LimitPrice = Convert.ToDecimal(price);
                    updateTypes |= OrderUpdateType.Limit;
                    if (!isAggregate) {
                        // Aggregate rows carry no single market participant, so routing, MMID and
                        // quantity are filled only from depth rows.
                        if (item.MMID == "XTX" && StreamerID == "ALARICQ") leg.Routing = "MAXPI"; else leg.Routing = item.MMID;
                        updateTypes |= OrderUpdateType.Routing | OrderUpdateType.UserMMID;
                        // When TRADE_RestrictToL2QTY is set, the ticket quantity is the size shown
                        // on the clicked row, converted from the element's size.
                        if (MTSettings.TRADE_RestrictToL2QTY) {
                            leg.Quantity = (decimal)item.Size;
                            updateTypes |= OrderUpdateType.Quantity;
                        }
                    }
                    SendToTradeTicket(order, updateTypes, true);
                }
            } catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                    String.Format("L II got an error processing the row Click to trade. Current dataRow=: {1}. ERROR: {0}", ex.Message, dataRow), null, ex, "LII _mouseClickTrade");
            }
        }

        #endregion

        #region GRID LEVEL II MOUSE EVENTS

        private void labelLast_DoubleClick(object sender, EventArgs e) {
            OrderUpdateType updateTypes = OrderUpdateType.None;
            Order order = new Order();
            var leg = order.AddLeg();
            leg.Symbol = StrSymbol;
            leg.LimitPrice = Convert.ToDecimal(lastShownLastPrice);
            updateTypes |= OrderUpdateType.Limit;
            updateTypes |= OrderUpdateType.PriceType;
            SendToTradeTicket(order, updateTypes, true);
        }


        /// <summary>
        /// Clicking on the depth grid brings up a column menu when the user right clicks over the colum headings,
        /// brings up the more general grid menu when they right click outside the column headings,
        /// or pops up the cancel or info button menu when the user left clicks on a preview order in a bid/ask depth list
        /// </summary>
        private void Grid_MouseClick(object sender, MouseEventArgs e) {
            try {
                if (!IsLoaded || Grid == null || Grid.Cols.Count < 3) return; // we somehow ended up in here late
                if (e.Button == MouseButtons.Right) {
                    HitTestInfo hit = Grid.HitTest(e.Location);
                    // A right click on the header row, except over the separator, opens the column
                    // menu with the clicked column index stored in Tag; anywhere else opens the
                    // main popup menu.
                    if (hit.Row == 0 && (Grid.Cols.Count >= 3) && hit.Column != Grid.Cols["SEPARATOR"].Index) { // popup column list
                        if (ColumnMenu != null) {
                            ColumnMenu.Tag = hit.Column;
                            ColumnMenu.Show(Grid.PointToScreen(e.Location));
                        }
                    } else {
                        // pop up column manager or context menu
                        if (MainPopupMenu != null) MainPopupMenu.Show(Grid, e.Location);
                    }
                    return;
                }
                if (e.Button != MouseButtons.Left) return;
                // depth grid body, maybe
                // show order cancel window
                Point loc = e.Location;
                Trans tran = null;
                bool MM_cancel = false;
                bool MM_info = false;
                int MM_bid = -1; int MM_ask = -1;
                lock (localDataLock) {
                    // Bid entries are searched first, then ask entries; the break only leaves the
                    // inner loop, so a point inside both a bid and an ask rectangle ends with the
                    // ask entry in tran and both indexes set.
                    for (int letsGo = 0; letsGo < 2; letsGo++) {
                        List<Trans> ValueToUse = (letsGo == 0) ? TransBid : TransAsk;
                        for (int n = 0; n < ValueToUse.Count; n++) {
                            Trans tr = ValueToUse[n];
                            if (tr.whole.Contains(loc)) {
                                tran = tr; MM_cancel = tr.cancel.Contains(loc); MM_info = tr.info.Contains(loc);
                                if (letsGo == 0) MM_bid = n; else MM_ask = n;
                                break;
                            }
                        }
                    }
                }
                if (tran != null) {
                    if (MM_info) {
                        L2ToolTipShow(tran.TheTransaction, tran.info);
                    } else if (MM_cancel && tran.Filled) { // old fill cancel is just dismiss old fill
                        lock (localDataLock) {
                            // The indexes were taken under an earlier lock, so this removal
                            // assumes the lists did not change between the two locks.
                            if (MM_bid != -1) TransBid.RemoveAt(MM_bid);
                            if (MM_ask != -1) TransAsk.RemoveAt(MM_ask);
                        }
                        GetDepthData();
                    } else if (MM_cancel) { //  cancel request on active order
                        TRADE_CancelOrder(tran.OrderID, tran.TheTransaction.GetDescription());
                    } else L2ToolTipHide();
                    return;
                }
                L2ToolTipHide();
                // select the clicked row
                HitTestInfo h = Grid.HitTest(e.Location);
                // If the grid has no SEPARATOR column, the clicked column itself is used as the
                // separator index, so the click returns at once.
                int separatorColIndex = Grid.Cols["SEPARATOR"]?.Index ?? h.Column;
                if (h.Column == separatorColIndex) return;
                int clickSide = h.Column < separatorColIndex ? 0 : 1;

                int dataRow = h.Row - Grid.Rows.Fixed;
                if (dataRow < 0) return;
                try {
                    lock (localDataLock) {
                        switch (clickSide) {
                            case 0: //bid
                                if (dataRow < BidItems.Length) {
                                    SelectedItemID = BidItems[dataRow].ItemID;
                                    SelectedRow = dataRow;
                                    SelectedSide = clickSide;
                                    Grid.Invalidate();
                                }
                                break;
                            case 1: //ask
                                if (dataRow < AskItems.Length) {
                                    SelectedItemID = AskItems[dataRow].ItemID;
                                    SelectedRow = dataRow;
                                    SelectedSide = clickSide;
                                    Grid.Invalidate();
                                }
                                break;
                        }
                    }
                } catch (Exception ex) {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                        String.Format("L II got an error processing the row click. Current dataRow=: {1}. ERROR: {0}", ex.Message, dataRow), null, ex, "LII Row Click");
                }
                // A left click always selects the row first; filling the trade ticket happens only
                // in single-click trading mode.
                if (!TradingEnabled || !MTSettings.TRADE_SingleClickBidAskToTrade) return;
                _mouseClickTrade(dataRow, clickSide, false);
            } catch (Exception ex) {
                PRIRONOR.Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
            }
        }
        #endregion

        #region CONTEXT MENUS
        /// <summary>
        /// when the user right clicks on the column header for the level II dhow we pop up a contect manu
        /// that allows the user to highlight the column that they have clicked on -- 
        /// build the shell here then populate it when we pop it up - the menu always has two items
        /// so we can load them once
        /// </summary>
        public virtual MTThemedContextMenu ColumnMenu {
            get {
                if (_columnMenu == null) {
                    _columnMenu = new MTThemedContextMenu();
                    _columnMenu.Opening += (sender, e) => {
                        PopulateColumnMenu(ColumnMenu);
                    };
                    // A placeholder item is added so the menu is not empty, which lets Opening
                    // fire; PopulateColumnMenu replaces it each time.
                    _columnMenu.Items.Add(new ToolStripMenuItem());
                }
                _columnMenu.SkinIt(); // nop unless you've changed the theme
                return _columnMenu;
            }
        }

        /// <summary>
        /// Populating the column context. Just creates the two menu items that allow the user to highlight
        /// the column that they clicked on
        /// </summary>
        protected virtual void PopulateColumnMenu(ContextMenuStrip menu) {
            if (IsClosed || IsDisposed) return;
            try {
                Int32 theRow = -1;
                C1.Win.C1FlexGrid.Column col = null;

                // Tag holds the column index set by the right click; with no index there the menu
                // keeps whatever items it already has.
                if (menu.Tag is int) theRow = (int)menu.Tag;
                if (theRow < 0) return;

                col = Grid.Cols[theRow];

                ToolStripMenuItem menuItem = null;
                menu.Items.Clear();

                // bold head
                menuItem = new ToolStripMenuItem("Bold the \"" + col.Caption + "\" Column");
                menuItem.Click += (sender, e) => {
                    HightlightColumn(col, !col.IsBold(), true, true); // make or undo bold
                    SaveView();
                };
                menuItem.Checked = col.IsBold();
                menu.Items.Add(menuItem);

                // left align head
                menuItem = new ToolStripMenuItem("Left Align the \"" + col.Caption + "\" Column");
                menuItem.Click += (sender, e) => {
                    // This alignment setting applies to every volume column, not only the one that
                    // was clicked; the Checked state flips between left and right.
                    if (menuItem.Checked) VolumeAlign = TextAlignEnum.RightCenter; else VolumeAlign = TextAlignEnum.LeftCenter;
                    UpdateCellAllignment(true);
                    UpdateCellAllignment(false);
                };
                menuItem.Checked = VolumeAlign == TextAlignEnum.LeftCenter;
                menu.Items.Add(menuItem);
            } catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
            }
        } // PopulateColumnMenu

        /// <summary>
        /// Called to either bold and underline the specifid column or unbold and unbderline the specified column based on
        /// IsBold property. It also applies the same setting to the opposite column
        /// </summary>
        /// <param name="col">the visible column to do the changing to</param>
        /// <param name="IsBold">if true it bolds, if false it normalizes everything</param>
        /// <param name="updateOpposite">update the opposite side of the grid as well</param>
        private void HightlightColumn(C1.Win.C1FlexGrid.Column col, bool? IsBold = null, bool updateOpposite = true, bool updateAgg = false) {
            QuoteColumnManager qcm = col.UserData as QuoteColumnManager;
            if (qcm == null) return;

            var boldState = col.IsBold();
            // With no IsBold given, the new state equals the current one, so the method returns
            // without changing anything.
            if (IsBold == null) IsBold = boldState;
            // if we are selecting the already selected state just leave i
            if (IsBold == boldState) return;
            // set the local column management data
            qcm.Bold = IsBold.Value;
            col.Invalidate();

            // update the opposite side if we need to
            if (!updateOpposite) {
                // The aggregate grid is invalidated only on the second pass for the paired column,
                // so it repaints once per highlight.
                if (AggGrid?.Visible ?? false) AggGrid.Invalidate();
            } else {
                string oppositeName = null;
                switch (col.Name) {
                    case "BIDMMID":   oppositeName = "ASKMMID";   break;
                    case "ASKMMID":   oppositeName = "BIDMMID";   break;
                    case "BIDNUM":    oppositeName = "ASKNUM";    break;
                    case "ASKNUM":    oppositeName = "BIDNUM";    break;
                    case "BIDSIZE":   oppositeName = "ASKSIZE";   break;
                    case "ASKSIZE":   oppositeName = "BIDSIZE";   break;
                    case "BIDVOLDLR": oppositeName = "ASKVOLDLR"; break;
                    case "ASKVOLDLR": oppositeName = "BIDVOLDLR"; break;
                    case "BID":       oppositeName = "ASK";       break;
                    case "ASK":       oppositeName = "BID";       break;
                    case "BIDTIME":   oppositeName = "ASKTIME";   break;
                    case "ASKTIME":   oppositeName = "BIDTIME";   break;
                }
                // The recursive call passes updateOpposite false, so the pairing stops after the
                // mirrored column and cannot loop back.
                if (!string.IsNullOrWhiteSpace(oppositeName)) HightlightColumn(Grid.Cols[oppositeName], IsBold, false, updateAgg);
            }
        } // HightlightColumn

        /// <summary>
        /// Returns true if the specified column display is bold
        /// </summary>
        protected bool IsBoldColumn(C1.Win.C1FlexGrid.Column col) {
            return col.IsBold();
        } // IsBoldColumn
        #endregion
    } // LevelIIWindow
} // PRIRONOR
