/*
 * Lists the trade log of MTTradeManager.Current in a ListView and keeps it current. The log is
 * hooked on load and unhooked on close. After each change and a 250 ms delay, both the account
 * list and the shown lines are rebuilt. RefreshLog rebuilds every line from the log each time,
 * applying the account chosen in the combo and the symbols typed in the box. The Clear button
 * empties the log for one account or for all of them after confirmation, and a double click
 * publishes the line's symbol.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The trade log: every logged trading activity (MTTradeManager.Current.TradeLog: orders sent,
    /// filled, cancelled, rejected) newest first, errors in red, filtered by account and symbol.
    /// A double click on a line sends its symbol to the linked windows.
    /// </summary>
    public class TradeLogWindow : MTContentWindow
    {
        private readonly ListView lvLog = new ListView() { View = View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill };
        // A panel, not a ToolStrip: as in AlertLogWindow, Mono's ToolStripTextBox held the display.
        private readonly Panel toolStrip = new Panel() { Dock = DockStyle.Top, Height = 28 };
        /// <summary>
        /// Holds ALL_ACCOUNTS followed by the account keys found in the log, sorted.
        /// </summary>
        private readonly ComboBox cmbAccount = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(4, 3, 140, 21) };
        private readonly TextBox txtSymbol = new TextBox() { Bounds = new Rectangle(215, 3, 150, 21) };
        private readonly Button btClear = new Button() { Text = "Clear", Bounds = new Rectangle(375, 2, 70, 24) };
        /// <summary>
        /// Delays the rebuild after log changes, so a burst of log entries gives few rebuilds.
        /// </summary>
        private readonly MTDelayedAction DelayedRefresh = new MTDelayedAction(250, "TradeLogWindow.Refresh");
        /// <summary>
        /// Stays null until OnLoad and in design mode; every handler returns early while it is
        /// null.
        /// </summary>
        private MTTradeLog Log = null;

        /// <summary>
        /// The first combo entry, meaning no account filter. It is compared by value against the
        /// selected text.
        /// </summary>
        private const string ALL_ACCOUNTS = "(all accounts)";

        public TradeLogWindow() : this((MTLayoutBase)null) { }

        public TradeLogWindow(MTLayoutBase _layout) : base(_layout)
        {
            Text = MTTranslate.Main.GetMiscString("TRADELOG", "Trade Log", true);
            lvLog.Columns.Add("Time", 130);
            lvLog.Columns.Add("Account", 110);
            lvLog.Columns.Add("Symbol", 80);
            lvLog.Columns.Add("Activity", 90);
            lvLog.Columns.Add("Action", 70);
            lvLog.Columns.Add("Order ID", 110);
            lvLog.Columns.Add("Description", 360);
            lvLog.DoubleClick += LvLog_DoubleClick;

            toolStrip.Controls.Add(cmbAccount);
            toolStrip.Controls.Add(new Label() { Text = "Symbols:", AutoSize = true, Location = new Point(152, 6) });
            toolStrip.Controls.Add(txtSymbol);
            toolStrip.Controls.Add(btClear);
            // Changing either filter redraws the list at once, without the delay.
            cmbAccount.SelectedIndexChanged += (s, e) => RefreshLog();
            txtSymbol.TextChanged += (s, e) => RefreshLog();
            btClear.Click += BtClear_Click;

            Controls.Add(lvLog);
            Controls.Add(toolStrip);
            // The list is brought to the front so it docks in the space left below the top panel.
            lvLog.BringToFront();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The designer gets no log and no hook.
            if (DesignTimeHelper.IsInDesignMode) return;
            Log = MTTradeManager.Current?.TradeLog;
            if (Log != null) Log.ItemsChanged += Log_ItemsChanged;
            FillAccounts();
            RefreshLog();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (Log != null) Log.ItemsChanged -= Log_ItemsChanged;
            base.OnFormClosed(e);
        }

        private void Log_ItemsChanged(object sender, EventArgs e)
        {
            // Runs after the delay and through UIPost, so the combo and list are filled from the
            // window's post queue rather than on the log's thread.
            DelayedRefresh.ActionDelayedRestart(() => UIPost((a) => { FillAccounts(); RefreshLog(); }, null));
        }

        private void FillAccounts()
        {
            if (Log == null) return;
            // Remembered so that the rebuild below can select the same account again.
            string selected = cmbAccount.SelectedItem as string;
            var keys = Log.GetItems().Select(X => MTTradeManager.GetAccountKey(X.SiteID, X.AccountID)).Distinct().OrderBy(X => X).ToList();
            var items = new List<string>() { ALL_ACCOUNTS };
            items.AddRange(keys);
            // Leaves the combo alone when its entries are unchanged. Clearing and refilling it
            // would reset the selection and raise SelectedIndexChanged, and with it RefreshLog.
            if (items.SequenceEqual(cmbAccount.Items.Cast<string>())) return;
            cmbAccount.Items.Clear();
            cmbAccount.Items.AddRange(items.ToArray());
            // The old account is reselected if it is still in the log; otherwise the filter goes
            // back to all accounts.
            cmbAccount.SelectedItem = selected != null && items.Contains(selected) ? selected : ALL_ACCOUNTS;
        }

        /// <summary>Shows the log, newest first, as filtered.</summary>
        private void RefreshLog()
        {
            if (Log == null || IsDisposed) return;
            string account = cmbAccount.SelectedItem as string;
            // Nothing selected counts as all accounts here too, since null disables the filter
            // below.
            if (account == ALL_ACCOUNTS) account = null;
            // Splits on commas and spaces and upper-cases each part: "aapl, msft" gives AAPL and
            // MSFT. An empty box gives an empty set, which means no symbol filter.
            HashSet<string> symbols = new HashSet<string>(txtSymbol.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(X => X.Trim().ToUpperInvariant()));
            // A record without a symbol is compared as an empty string, so it is hidden whenever a
            // symbol filter is set.
            var recs = Log.GetItems()
                .Where(X => account == null || MTTradeManager.GetAccountKey(X.SiteID, X.AccountID) == account)
                .Where(X => symbols.Count == 0 || symbols.Contains((X.Symbol ?? "").ToUpperInvariant()))
                .OrderByDescending(X => X.LogDT)
                .ToList();
            lvLog.BeginUpdate();
            try
            {
                // The list is refilled from scratch each time; the selection is not carried over.
                lvLog.Items.Clear();
                foreach (MTTradeLogRec rec in recs)
                {
                    var item = new ListViewItem(new string[] {
                        rec.LogDT.ToLocalTime().ToString("G"),
                        MTTradeManager.GetAccountKey(rec.SiteID, rec.AccountID),
                        rec.Symbol ?? "",
                        rec.Activity.ToString(),
                        rec.Action == OrderAction.None ? "" : rec.Action.ToString(),
                        rec.OrderID ?? "",
                        rec.Desc ?? "" });
                    // The record is kept on the item so the double click can read its symbol.
                    item.Tag = rec;
                    if (rec.IsError) item.ForeColor = Color.Red;
                    lvLog.Items.Add(item);
                }
            }
            finally
            {
                lvLog.EndUpdate();
            }
        }

        private void BtClear_Click(object sender, EventArgs e)
        {
            if (Log == null) return;
            string account = cmbAccount.SelectedItem as string;
            // Without a single account chosen, the whole log is cleared; the prompt names which
            // case applies.
            if (MessageBox.Show(this, account == null || account == ALL_ACCOUNTS ? "Clear the whole trade log?" : "Clear the trade log of " + account + "?",
                Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
            // For one account, only the account ID taken from the key is passed to Clear.
            if (account == null || account == ALL_ACCOUNTS) Log.Clear();
            else Log.Clear(new[] { MTTradeManager.GetAccountIDFromKey(account) });
            // Redraws now; the combo's account list is updated on the delayed refresh after the
            // log changes.
            RefreshLog();
        }

        private void LvLog_DoubleClick(object sender, EventArgs e)
        {
            // Only the first selected line counts, and lines whose record has no symbol do
            // nothing.
            var rec = lvLog.SelectedItems.Count > 0 ? lvLog.SelectedItems[0].Tag as MTTradeLogRec : null;
            if (string.IsNullOrWhiteSpace(rec?.Symbol)) return;
            // Setting ActiveWindowSymbol is how the window passes the symbol to its linked
            // windows.
            ActiveWindowSymbol = new MTSymbol(rec.Symbol);
        }
    }
}
