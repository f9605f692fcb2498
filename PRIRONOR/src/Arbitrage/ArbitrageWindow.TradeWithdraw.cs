/*
 * Handles the user actions of the arbitrage window and saves and restores its layout. The trade
 * button snapshots both sites' accounts into shared fields and starts the selected pair's trades.
 * A continuation then recalculates profit on the UI thread, re-enables the button and re-arms the
 * trigger. The withdraw buttons open a transfer dialog between the pair's two accounts. The grid's
 * owner-draw handler colours cells by each pair's buy/sell action and profit thresholds. Layout
 * save and restore copy the site and pair selections under a lock on SelectedSiteIDs, and closing
 * cancels the shared token so pending trade follow-ups stop.
 */
using C1.Win.C1FlexGrid;
using PRIRONOR.Arbitrage;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using PRIRONOR.Trading;

namespace PRIRONOR.Arbitrage
{
    public partial class ArbitrageWindow : MTContentWindow
    {
        #region TRADE
        /// <summary>
        /// Row 0 or below means no data row is selected. Re-enabling btTRADE and re-arming the
        /// trigger has two owners. If a continuation gets attached to the trade task, its posted UI
        /// action does this. Otherwise the finally block here does it.
        /// </summary>
        private void btTRADE_Click(object sender, EventArgs e)
        {
            // Stays null on every early exit, on an exception, and when SendTrades returns no
            // task; the finally block relies on that.
            Task pairTask = null;
            if (PairGrid.Row <= 0) return;
            TurnOffTrigger();
            // Both allowance flags are read before the checkboxes are cleared, so each allowance
            // covers only this one trade and must be ticked again for the next.
            bool allowInceasingQTY = ribCBAllowInceasing.Checked;
            bool allowNegative = ribCBAllowNegative.Checked;
            ribCBAllowInceasing.Checked = false;
            ribCBAllowNegative.Checked = false;
            btTRADE.Enabled = false;
            try
            {
                ArbPair pair = PairGrid.Rows[PairGrid.Row].UserData as ArbPair;
                // Returning here leaves pairTask null, so the finally block still re-enables the
                // button.
                if (pair.IsTradeRunning) return;
                var rec1 = AccountControlsGetRec(pair.Site1ID);
                var rec2 = AccountControlsGetRec(pair.Site2ID);
                // The pre-trade snapshots and the selected row go into fields rather than locals,
                // so they are still available once the asynchronous trade finishes.
                Before[0] = new Snapshot(pair.Site1ID, rec1);
                Before[1] = new Snapshot(pair.Site2ID, rec2);
                beforeROW = PairGrid.Row;

                StringBuilder sb = new StringBuilder();
                sb.Append($"\r\n************************* STARTING ARB {DateTime.Now} ************************* \r\n");
                sb.Append(Before[0].ToString() + "   ");
                sb.Append(Before[1].ToString());
                sb.Append($"\r\nSending Trades\r\n");
                Trace.WriteLine($"ARBITRAGE: SEND TRADES: STARTING ");
                SendTradesParams rec = new SendTradesParams();
                rec.Parent = this;
                rec.waitForBuy = ribCBWait.Checked;
                // The numeric box is in seconds and the field receives milliseconds: a value of
                // 2.5 becomes 2500.
                rec.waitSec = (long)(ribNumWaitSec.Value * 1000);
                rec.account1 = AccountControlsGetTradeAccount(pair.Site1ID);
                rec.account2 = AccountControlsGetTradeAccount(pair.Site2ID);
                // The text is parsed with 0 passed as the fallback value.
                rec.tradeQTY1 = txtSite1TradeQTY.Text.TryParse(0m);
                rec.tradeQTY2 = txtSite2TradeQTY.Text.TryParse(0m);
                rec.AllowBuyingMore = allowInceasingQTY;
                rec.AllowNegative = allowNegative;
                rec.CancelToken = ArbCancelTokenSource.Token;
                // With auto reload on, the "STARTING ARB" header is handed to the trade through
                // LogStringBuilder instead of being written to txtLog now.
                if (cbReloadTrigger.Checked)
                {
                    rec.LogStringBuilder = sb;
                    rec.IsAuto = true;
                }
                else
                {
                    txtLog.AppendText(sb.ToString());
                    rec.IsAuto = false;
                }
                // The ?. operator leaves pairTask null when SendTrades returns null. ContinueWith
                // is given no scheduler, so the continuation is not tied to the UI thread. That is
                // why the Thread.Sleep below does not freeze the form, and why control access goes
                // through UIPost.
                pairTask = pair.SendTrades(rec)?.ContinueWith((Task ant) =>
                {
                    // The form may have been closed while the trades ran, so nothing further is
                    // touched.
                    if (this.IsDisposed || IsClosed) return;
                    Trace.WriteLine($"ARBITRAGE: SEND TRADES: FINISHED ");
                    // OnFormClosed cancels this token, so a closing window skips the symbol sync
                    // and the profit step.
                    if (rec.CancelToken.IsCancellationRequested) return;
                    if (SymbolLinkColor != MTLinkColor.None)
                    {
                        // Symbol sync is pushed to the linked group after a 50 ms delay, passing
                        // site 1's trade quantity as a double. The token is checked again when the
                        // delayed action fires.
                        MTDelayedAction.DelayedAction(50, () =>
                        {
                            if (ArbCancelTokenSource.IsCancellationRequested) return;
                            MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, new MTSymbol(pair.Symbol), "ARB-onTrade",
                                 (double)rec.tradeQTY1);
                        }, "ARB-Sync Symbols on trade");
                    }
                    // Checked a second time because the delayed sync above may have been queued
                    // while cancellation happened.
                    if (rec.CancelToken.IsCancellationRequested) return;
                    // wait a bit to give trades a chance to get covered through custodian on other site.
                    if (rec.hadTrades) Thread.Sleep(1000);
                    UIPost((a) =>
                    {
                        try
                        {
                            // The trade path passes the real hadTrades flag with 0, while the
                            // manual button passes true with 99.
                            CalcProfit(rec.hadTrades, 0);
                            if (!rec.hadTrades)
                                txtLog.AppendText("NO TRADE\r\n");
                            ribCBAllowInceasing.Checked = false;
                        }
                        catch (Exception ex3)
                        {
                            // Errors are always shown to the user, and are also logged only when a
                            // debugger is attached.
                            var actions = MTErrorObj.Actions.ShowToUser;
                            if (Debugger.IsAttached)
                                actions |= MTErrorObj.Actions.Log;
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                  actions, null, null, ex3, null);
                        }
                        finally
                        {
                            // Runs even when CalcProfit throws, so the button cannot stay disabled
                            // after a finished trade that reached this point.
                            btTRADE.Enabled = true;
                            if (WasTriggerBeforeTrade)
                            {
                                cbTriggerArmed.Checked = true;
                            }
                        }
                    });

                });

            }
            catch (Exception ex3)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                      MTErrorObj.Actions.ShowToUser,
                      null, null, ex3, null);
            }
            finally
            {
                // Only the no-continuation case is handled here. When a continuation exists it
                // restores the button itself after the trades complete.
                if (pairTask == null)
                {
                    btTRADE.Enabled = true;
                    if (WasTriggerBeforeTrade)
                        cbTriggerArmed.Checked = true;
                }
            }
        }
        #endregion
        #region WITHDRAW
        /// <summary>
        /// The button's Tag string holds the source index, and the target is |1 - from|. Tag "0"
        /// moves from site 1 to site 2, and "1" moves from site 2 to site 1. A tag such as "2"
        /// gives to = 1, so DoWithraw rejects it because the sum is 3.
        /// </summary>
        private async void btWithdraw_Click(object sender, EventArgs e)
        {
            var button = sender as MTC1Button;
            try
            {
                button.Enabled = false;
                int clickedIndex = 0;
                if (PairGrid.Row > 0 && button != null && button.Tag is string)
                {
                    clickedIndex = ((string)button.Tag).TryParse(0);
                    var pair = PairGrid.Rows[PairGrid.Row].UserData as ArbPair;
                    // Awaited, so the finally block re-enables the button only after DoWithraw
                    // completes.
                    await DoWithraw(pair, clickedIndex, Math.Abs(1 - clickedIndex)).LogExceptions("ArbitrageWindow.btWithdraw_Click");
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
                                   null, null, ex, null);
            }
            finally
            {
                button.Enabled = true;
            }
        }
        /// <summary>
        /// The guard requires from + to == 1. Any from other than 0 takes the site-2 branch, which
        /// swaps source and destination. The currency label and estimated quantity come from the
        /// source site's controls.
        /// </summary>
        private async Task DoWithraw(ArbPair pair, int from, int to)
        {
            if (pair == null || from + to != 1)
                return;
            double transferReqQTY = 0, transferActualQTY = 0;
            var contract = new MTSymbolContract(pair.Symbol);
            string fromSiteID, toSiteID, transferCurrency;
            if (from == 0)
            {
                fromSiteID = pair.Site1ID;
                toSiteID = pair.Site2ID;
                transferCurrency = labSite1TransferCurrency.Text;
                // The estimated quantity is parsed with 0.0 passed as the fallback.
                transferReqQTY = txtSite1EstTransferQTY.Text.TryParse(0.0);
            }
            else
            {
                fromSiteID = pair.Site2ID;
                toSiteID = pair.Site1ID;
                transferCurrency = labSite2TransferCurrency.Text;
                transferReqQTY = txtSite2EstTransferQTY.Text.TryParse(0.0);
            }
            var fromAccount = AccountControlsGetTradeAccount(fromSiteID);
            var toAccount = AccountControlsGetTradeAccount(toSiteID);
            // Both accounts are resolved by site ID and passed in source-then-destination order,
            // together with the source currency and the requested quantity.
            ArbTransfer.ShowArbTransfer(this, fromAccount, toAccount, transferCurrency, transferReqQTY);
        }
        #endregion
        /// <summary>
        /// Changing the site 1 trade quantity disarms the trigger, so an armed trigger never fires
        /// with a quantity that differs from the one in place when it was armed.
        /// </summary>
        private void txtSite1TradeQTY_TextChanged(object sender, EventArgs e)
        {
            TurnOffTrigger();
        }
        #region GRID
        /// <summary>
        /// Picks a per-cell style for data rows. Setting drawn to true leaves the cell to the
        /// grid's normal drawing with that style. Cells that leave drawn false fall through to the
        /// row-background step, which fills the pair's RowBGColor and then draws the content
        /// without its background.
        /// </summary>
        private void PairGrid_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
        {
            try
            {
                bool drawn = false;
                var pair = PairGrid.Rows[e.Row].UserData as ArbPair;

                // Rows whose UserData is not an ArbPair are left entirely to the grid.
                if (pair == null) return;

                // Measuring passes and fixed header rows get no custom style.
                if ((e.Measuring || e.Row < PairGrid.Rows.Fixed) == false)
                {
                    if (e.Col == colProfitPTIndex || e.Col == colProfitNoSpread || e.Col == colProfitUSDIndex ||
                         e.Col == colActiveIndex ||
                        e.Col == colSite1Index || e.Col == colSite2Index ||
                          e.Col == colSite1PriceBuy || e.Col == colSite1PriceSell || (e.Col == colSite2PriceBuy ||
                        e.Col == colSite2PriceSell))
                    {

                        if (e.Col == colActiveIndex)
                        {
                            if (pair.IsActive(10) == true)
                                e.Style = PairGrid.stylePositiveValue;
                            else
                                e.Style = PairGrid.styleNegativeValue;
                            drawn = true;
                        }
                        else if (e.Col == colSite1Index)
                        {
                            // Action[0] belongs to site 1 and Action[1] to site 2. The site column
                            // is tinted with the SiteBuy or SiteSell style created in
                            // OnLayoutLoaded.
                            if (pair.Action[0] == OrderAction.Buy)
                                e.Style = PairGrid.Styles["SiteBuy"];
                            else
                                e.Style = PairGrid.Styles["SiteSell"];
                            drawn = true;
                        }
                        else if (e.Col == colSite2Index)
                        {
                            if (pair.Action[1] == OrderAction.Buy)
                                e.Style = PairGrid.Styles["SiteBuy"];
                            else
                                e.Style = PairGrid.Styles["SiteSell"];
                            drawn = true;
                        }
                        else if (e.Col == colSite1PriceBuy)
                        {
                            // Each price column is styled only for the side matching that site's
                            // action. These branches never set drawn, so the background step below
                            // still paints the row colour and draws the content without the
                            // style's background.
                            if (pair.Action[0] == OrderAction.Buy)
                                e.Style = PairGrid.stylePositiveValue;
                            else
                                e.Handled = false;
                        }
                        else if (e.Col == colSite1PriceSell)
                        {
                            if (pair.Action[0] != OrderAction.Buy)
                                e.Style = PairGrid.styleNegativeValue;
                            else
                                e.Handled = false;
                        }
                        else if (e.Col == colSite2PriceBuy)
                        {
                            if (pair.Action[1] == OrderAction.Buy)
                                e.Style = PairGrid.stylePositiveValue;
                            else
                                e.Handled = false;
                        }
                        else if (e.Col == colSite2PriceSell)
                        {
                            if (pair.Action[1] != OrderAction.Buy)
                                e.Style = PairGrid.styleNegativeValue;
                            else
                                e.Handled = false;
                        }
                        else if (e.Col == colProfitPTIndex || e.Col == colProfitUSDIndex)
                        {
                            // Profit thresholds, first match wins: below 0 gives a negative fill,
                            // above 0.50 a positive fill, above 0.30 a positive border. For
                            // example, 0.40 and exactly 0.50 both get the border, while 0 or 0.25
                            // get no style and fall through to the row background.
                            if (pair.ProfitPerc < 0)
                            {
                                e.Style = PairGrid.StyleNegativeFill;
                                drawn = true;
                            }
                            else if (pair.ProfitPerc > 0.50)
                            {
                                e.Style = PairGrid.StylePositiveFill;
                                drawn = true;
                            }
                            else if (pair.ProfitPerc > 0.30)
                            {
                                e.Style = PairGrid.StylePositiveBorder;
                                drawn = true;
                            }
                            // Overrides the cell text for the percent column only. With this
                            // format, 1234.5 shows as 1,234.50 under a culture that uses comma
                            // grouping, and 0.5 shows as 0.50.
                            if (e.Col == colProfitPTIndex)
                                e.Text = pair.ProfitPerc.ToString("###,##0.00");
                        }
                        else if (e.Col == colProfitNoSpread)
                        {
                            // The same thresholds as the profit columns, applied to
                            // ProfitNoSpread. Its text is left to the grid.
                            if (pair.ProfitNoSpread < 0)
                            {
                                e.Style = PairGrid.StyleNegativeFill;
                                drawn = true;
                            }
                            else if (pair.ProfitNoSpread > 0.50)
                            {
                                e.Style = PairGrid.StylePositiveFill;
                                drawn = true;
                            }
                            else if (pair.ProfitNoSpread > 0.30)
                            {
                                e.Style = PairGrid.StylePositiveBorder;
                                drawn = true;
                            }
                        }
                    }
                }
                if (!drawn)
                {
                    var bgColor = pair.RowBGColor;
                    // Without a valid selection the cell counts as unselected. Otherwise the row
                    // is tested against the selection's first column, so only the row matters.
                    bool sel = PairGrid.Selection.IsValid == false ? false : PairGrid.Selection.Contains(e.Row, PairGrid.Selection.c1);
                    if (drawn == false)
                    {
                        // Fixed columns use the highlight colour when selected and the normal
                        // colour when the pair has no custom colour. A fixed column with a custom
                        // colour and no selection returns and is drawn by the grid.
                        if (e.Col < PairGrid.Cols.Fixed)
                        {
                            if (sel == true)
                                bgColor = PairGrid.Styles.Highlight.BackColor;
                            else
                            {
                                if (pair.RowBGColor == Color.Empty)
                                    bgColor = PairGrid.Styles.Normal.BackColor;
                                else
                                    return;
                            }
                        }
                        else
                        {
                            // A selected data cell returns so the grid draws its selection.
                            // Otherwise the custom row colour is used, or the normal background
                            // when none is set.
                            if (sel == true)
                                return;
                            bgColor = pair.RowBGColor == Color.Empty ? PairGrid.Styles.Normal.BackColor : pair.RowBGColor;
                        }
                    }
                    e.Graphics.FillRectangle(Paintbox.Brush(bgColor), e.Bounds);
                    // The XOR removes only the Background flag, so the rectangle filled just above
                    // stays visible beneath the text and borders.
                    e.DrawCell(DrawCellFlags.All ^ DrawCellFlags.Background);
                }
            }
            catch (Exception ex3)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                      MTErrorObj.Actions.ShowToUser, null, null, ex3,
                      $"GetTradeAccount Params: row={e.Row} col={e.Col}");
            }
        }
        #endregion
        #region
        private void btCalcProfit_Click(object sender, EventArgs e)
        {
            // Recalculates profit on demand with arguments that differ from the trade path's
            // (rec.hadTrades, 0).
            CalcProfit(true, 99);
        }
        private void ribCmbAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateSelectedSites();
        }
        private void splitContainer_SplitterMoved(object sender, EventArgs e)
        {
            // The ratio is read in a posted action, and only while the window is open. GetParams
            // saves the stored SplitterRatio in the layout.
            UIPost((a) =>
            {
                if (IsClosed || IsDisposed) return;
                SplitterRatio = splitterPanel1.SizeRatio;
            });
        }
        #endregion
        #region DEBUG BUTTONS
        /// <summary>
        /// Snapshots both sites for the selected pair, combines them, and logs each step. It also
        /// stores a copy of the combined balances in RecordedPairBalances, which c1Button3 later
        /// compares against.
        /// </summary>
        private void c1Button1_Click(object sender, EventArgs e)
        {
            try
            {
                var pair = PairGrid.Rows[PairGrid.Row].UserData as ArbPair;
                Before[0] = new Snapshot(pair.Site1ID, AccountControlsGetRec(pair.Site1ID));
                txtLog.AppendText(Before[0].ToString());
                Before[1] = new Snapshot(pair.Site2ID, AccountControlsGetRec(pair.Site2ID));
                txtLog.AppendText(Before[1].ToString());
                FinalCombined = Before[0].Combine(Before[1]);
                txtLog.AppendText(FinalCombined.ToString());
                // A copy is stored so that later reassignment of FinalCombined by c1Button3 does
                // not alter the recorded baseline.
                RecordedPairBalances = FinalCombined.Copy();
                txtLog.AppendText("Total Value = " + FinalCombined.TotalValue(CurrencyUSD).ToString() + "\r\n");
                txtLog.AppendText("\r\n");
            }
            catch (Exception ex3)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
                      null, null, ex3, null);
            }
        }

        private void c1Button2_Click(object sender, EventArgs e)
        {
            // Stops Triple only when one exists.
            if (Triple != null)
                Triple.Stop();
        }

        private void c1Button3_Click(object sender, EventArgs e)
        {
            try
            {
                // Takes the same combined snapshot as c1Button1, then logs the difference from the
                // last recorded baseline.
                var pair = PairGrid.Rows[PairGrid.Row].UserData as ArbPair;
                Before[0] = new Snapshot(pair.Site1ID, AccountControlsGetRec(pair.Site1ID));
                txtLog.AppendText(Before[0].ToString());
                Before[1] = new Snapshot(pair.Site2ID, AccountControlsGetRec(pair.Site2ID));
                txtLog.AppendText(Before[1].ToString());
                FinalCombined = Before[0].Combine(Before[1]);
                txtLog.AppendText(FinalCombined.ToString());
                var diff = FinalCombined.Difference(RecordedPairBalances);
                // Difference can return null, and in that case only the blank line is written.
                if (diff != null)
                    txtLog.AppendText(diff.ToString());
                txtLog.AppendText("\r\n");
            }
            catch (Exception ex3)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
                      null, null, ex3, null);
            }
        }
        #endregion

        private void cbTriggerArmed_Changed(object sender, EventArgs e)
        {
            if (PairGrid.Rows.Count == 0 && cbTriggerArmed.Checked == true)
                TurnOffTrigger();
            if (cbTriggerArmed.Checked == true)
            {
                panTrigger.BackColor = Color.Red;
                TriggerSite1Action = labSite1Action.Text;
                TriggerSite2Action = labSite2Action.Text;
                IsTriggerOn = true;
                try
                {
                    TriggerPercentage = Convert.ToDouble(textTriggerPercent.Text);
                }
                catch
                {
                    TurnOffTrigger();
                }
                if (TriggerPercentage < .02)
                    TurnOffTrigger();
            }
            else
            {
                // Disarming sets TriggerPercentage to 999999 and restores the panel colour.
                TriggerPercentage = 999999;
                panTrigger.BackColor = BackgroundColor;
            }
            textTriggerPercent.Enabled = !cbTriggerArmed.Checked;
        }

        private void ribBTArbDetailWin_Click(object sender, EventArgs e)
        {
            // At most one detail window is created through this button. It is owned by this form
            // and placed at this form's top-left corner.
            if (DetailWindow == null)
            {
                DetailWindow = new ArbDetail();
                DetailWindow.ParentWindow = this;
                DetailWindow.Show(this);
                DetailWindow.Left = this.Left;
                DetailWindow.Top = this.Top;
            }
        }
        private void ArbitrageWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // The field is cleared before Close is called, and any exception from closing is
                // swallowed so the form's own closing continues.
                var win = DetailWindow;
                DetailWindow = null;
                win?.Close();
            }
            catch
            {

            }
        }

        #region WINDOW
        public override int DisplayGroup
        {
            get { return 30; }
        }
        public override string DisplayType
        {
            get { return "Crypto Arbitrage"; }
        }
        public static bool AllowMultipleInstancesSTRINGREF
        {
            get { return true; }
        }

        /// <summary>
        /// The site, account-key and pair lists are copied into new lists under the lock, so the
        /// saved layout does not share list instances with the window.
        /// </summary>
        protected override MTLayoutBase GetParams()
        {
            var layout = (MTLayoutArbitrage)base.GetParams();
            layout.FontSizeIncrease = FontSizeIncrease;
            // The layout symbol is a fixed "**NA**" placeholder, and the window's real symbol is
            // saved separately in CurrentSymbol. StoredID uses the same placeholder, so it depends
            // only on the window type.
            layout.Symbol = new MTSymbol("**NA**");
            layout.TriggerPercent = TriggerPercent;
            lock (SelectedSiteIDs)
            {
                layout.SelectedSiteIDs = new List<string>(SelectedSiteIDs);
                if (SelectedSiteAccountKeys != null)
                    layout.SelectedSiteAccountKeys = new List<KeyVal>(SelectedSiteAccountKeys);
                if (SelectedPairs != null)
                    layout.SelectedPairs = new List<ArbPairBase>(SelectedPairs);
                layout.CurrentSymbol = CurrentSymbol;
                layout.SplitterRatio = SplitterRatio;
            }
            return layout;
        }

        /// <summary>
        /// An already loaded window stops all pairs and sites before the new layout is applied. A
        /// layout of a plain type is wrapped in MTLayoutArbitrage, keeping the current font
        /// increase when loaded. List fields that are null in the layout leave the window's current
        /// lists unchanged.
        /// </summary>
        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            if (IsLoaded)
            {
                StopAllPairs();
                StopAllSites();
            }
            var layout = base.SetParams(value, InUIThread);
            if (layout != null && !(layout is MTLayoutArbitrage))
            {
                layout = new MTLayoutArbitrage(layout);
                if (IsLoaded)
                    (layout as MTLayoutArbitrage).FontSizeIncrease = FontSizeIncrease;
            }
            var arbLayout = layout as MTLayoutArbitrage;
            if (arbLayout != null)
            {
                FontSizeIncrease = arbLayout.FontSizeIncrease;
                TriggerPercent = arbLayout.TriggerPercent;
                lock (SelectedSiteIDs)
                {
                    if (arbLayout.SelectedSiteIDs != null)
                        SelectedSiteIDs = new List<string>(arbLayout.SelectedSiteIDs);
                    if (arbLayout.SelectedSiteAccountKeys != null)
                        SelectedSiteAccountKeys = new List<KeyVal>(arbLayout.SelectedSiteAccountKeys);
                    // PairsRestored is cleared here and set again in OnLayoutLoaded once the saved
                    // pairs have been started.
                    PairsRestored = false;
                    if (arbLayout.SelectedPairs != null)
                        SelectedPairs = new List<ArbPairBase>(arbLayout.SelectedPairs);
                    CurrentSymbol = arbLayout.CurrentSymbol;
                    SplitterRatio = arbLayout.SplitterRatio;
                }
            }
            return layout;
        }

        protected override MTLayoutBase GetNewParamsObj()
        {
            // Supplies the arbitrage-specific layout type.
            return new MTLayoutArbitrage();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string StoredID
        {
            get { return MTContentWindow.GenerateStoredID(GetType(), "**NA**"); }
        }

        /// <summary>
        /// The grid styles, sites and pairs are rebuilt inside a UIPost action. The SiteBuy and
        /// SiteSell styles added there are the ones PairGrid_OwnerDrawCell looks up by name.
        /// </summary>
        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            try
            {
                if (IsClosed) return;
                IgnoreCMBChange = false;
                UIPost((a) =>
                {
                    UpdateCurrencyUSD();
                    PairGrid.SetColorScheme("Pure");
                    PairGrid.Styles.Add("SiteBuy");
                    PairGrid.Styles["SiteBuy"].BackColor = Color.Lime.Fade(Color.White, 0.85);
                    PairGrid.Styles.Add("SiteSell");
                    PairGrid.Styles["SiteSell"].BackColor = Color.Red.Fade(Color.White, 0.85);
                    PairGrid.Styles.Add("PriceBuy");
                    PairGrid.Styles["PriceBuy"].BackColor = Color.Lime.Fade(Color.White, 0.9);
                    PairGrid.Styles.Add("PriceSell");
                    PairGrid.Styles["PriceSell"].BackColor = Color.Red.Fade(Color.White, 0.9);
                    PairGrid.StyleHighlightFullRow.BackColor = Color.Yellow;
                    PairGrid.HighlightFullRow = false;
                    PairGrid.HighlightFullRow = true;
                    splitterPanel1.SizeRatio = SplitterRatio;
                    textTriggerPercent.Text = TriggerPercent.ToString("#0.00#");
                    PopulatePairColumns(0);
                    PopulateTradingSites();
                    if (!string.IsNullOrWhiteSpace(CurrentSymbol))
                        txtSymbol.Text = CurrentSymbol;
                    // Both flags are reset just before the saved sites are added again through
                    // AccountControlsSet.
                    numSitesPopulated = 0;
                    savedBalancesLoadNeeded = true;
                    if (SelectedSiteIDs != null)
                    {
                        // Iterating a copy keeps the loop valid even if SelectedSiteIDs is changed
                        // while sites are being added.
                        var siteIDs = new List<string>(SelectedSiteIDs);
                        foreach (string siteID in siteIDs)
                        {
                            SiteSettingsGeneric site = MTSettings.CurrentApp.GetSite(siteID);
                            // Site IDs that no longer resolve to a site in the app settings are
                            // skipped.
                            if (site != null)
                                AccountControlsSet(site, true, CurrentSymbol, null, false, true);
                        }
                    }
                    if (SelectedPairs != null)
                    {
                        foreach (ArbPairBase p in SelectedPairs)
                        {
                            // Each saved pair is restarted with its stored sites, quantity, symbol
                            // and limit setting.
                            StartPair(p.Site1ID, p.Site2ID, p.QuantityToTrade, p.Symbol, p.UseLimits);
                        }
                    }
                    PairsRestored = true;
                    UpdateCurrencies();
                });
                DelayedActionUI = new MTDelayedAction(0, "ARB", GetSyncContext());
                DelayedActionBalances = new MTDelayedAction(500, "ARB_Balances", GetSyncContext());
            }
            catch (Exception ex3)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                      MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log,
                      null, null, ex3, null);
            }
        }

        /// <summary>
        /// The window unsubscribes from settings events and cancels ArbCancelTokenSource. That
        /// token is checked by the trade continuation and the delayed symbol sync. Pairs and sites
        /// are then stopped and every account control disconnected. base.OnFormClosed runs in
        /// finally even if the cleanup throws.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
                MTSettings.TypeFormatChanged -= MTSettings_TypeFormatChanged;
                MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
                MTSettings.TradeSites.ValueChanged -= TradeSites_ValueChanged;
                ArbCancelTokenSource.Cancel();
                StopAllPairs();
                StopAllSites();
                foreach (AccountControls controls in AccountControlList)
                {
                    controls.Disconnect();
                }
            }
            catch (Exception ex3)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                      MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.Log,
                      $"OptionRiskWindow - Cleanup onFormClosed - Streamer Unsubscribe. Form: {Name}", null, ex3, "CLEANUP");
            }
            finally
            {
                base.OnFormClosed(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // DDManager is disposed on every call, whatever the disposing flag is.
            DDManager.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region SHORTCUTS
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Shortcuts are tried only when the base class did not handle the key, because ||
            // short-circuits.
            bool result = base.ProcessCmdKey(ref msg, keyData);
            return CustProcessCmdKey(ref msg, keyData, result);
        }

        protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool ExistingResult)
        {
            bool result = ExistingResult;
            result = result || ProcessShortcuts(keyData);
            return result;
        }

        /// <summary>
        /// Ctrl+A selects all log text, and Ctrl+C copies the log selection, or the whole log when
        /// nothing is selected. Both act only while txtLog has focus. False is returned in every
        /// case, so the key is never reported as handled.
        /// </summary>
        protected bool ProcessShortcuts(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Control | Keys.A:
                    if (ActiveControl == txtLog)
                        txtLog.SelectAll();
                    break;
                case Keys.Control | Keys.C:
                    if (ActiveControl == txtLog)
                    {
                        if (txtLog.SelectionLength == 0)
                            txtLog.SelectAll();
                        txtLog.Copy();
                    }
                    break;
            }
            return false;
        }

        public override bool MainAction(MTShortcuts.Action action, List<MTSymbol> Symbols)
        {
            // The global trade-ticket shortcut clicks the TRADE button, so it takes the same path
            // as a mouse click.
            if (action == MTShortcuts.Action.Global_TradeTicket)
            {
                btTRADE.PerformClick();
                return true;
            }
            return base.MainAction(action, Symbols);
        }
        #endregion
    }
}
