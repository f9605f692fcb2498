/*
 * The portfolio editor window lists the user's portfolios, except INDEXPORT, sorted by name, and
 * shows the selected one's name and rows in a grid for editing. FillList rebuilds the list and
 * LoadPort fills the grid. Both set the Loading flag, so the list selection changes they cause do
 * not reload the grid. Apply turns each grid row into a PortItem and writes the name and the whole
 * row list back only if every row parses. On load the window registers itself as
 * MTSettings.CurrentPortEditor, clears the starting gate and listens to the portfolio collection's
 * ValueChanged until it is closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The portfolio editor: the user's portfolios on the left (new, rename, delete); on the right
    /// the rows of the selected one (symbol, quantity, price paid, purchase date, note; a
    /// watchlist shows only symbols). Apply writes the rows back to the portfolio, which saves it
    /// with the user's portfolios and updates the windows showing it.
    /// Opened once (MTSettings.ShowPortEditor).
    /// </summary>
    public class PortEditor : MTManagedWindow
    {
        /// <summary>
        /// The portfolio shown in the grid. It is null when there is none or right after a
        /// deletion, and Apply does nothing while it is null.
        /// </summary>
        private PortfolioBase Editing = null;
        /// <summary>
        /// Set while FillList or LoadPort change the list's selection, so
        /// lbPorts_SelectedIndexChanged ignores those changes instead of calling LoadPort again.
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// Items are KeyVal pairs whose K holds the PortID and whose V is the text shown.
        /// </summary>
        private readonly ListBox lbPorts = new ListBox() { IntegralHeight = false, DisplayMember = "V" };
        private readonly Button btNewPort = new Button() { Text = "New Portfolio" };
        private readonly Button btNewWatchlist = new Button() { Text = "New Watchlist" };
        private readonly Button btDeletePort = new Button() { Text = "Delete" };
        private readonly TextBox txtName = new TextBox();
        private readonly DataGridView gridItems = new DataGridView()
        {
            AllowUserToAddRows = true,
            AllowUserToDeleteRows = true,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            RowHeadersWidth = 24,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
        };
        private readonly Button btRemoveRows = new Button() { Text = "Remove Rows" };
        private readonly Button btApply = new Button() { Text = "Apply" };
        private readonly Button btOK = new Button() { Text = "OK" };
        private readonly Button btClose = new Button() { Text = "Close" };
        private readonly Label lblStatus = new Label() { AutoSize = false, ForeColor = Color.DarkRed };

        public PortEditor()
        {
            Text = "Portfolio Editor";
            ClientSize = new Size(760, 460);
            MinimumSize = new Size(520, 300);

            // One text column for each column of the PortEditSimple list, named by its ColumnID.
            // LoadPort and Apply address cells as SYMBOL, QUANTITY, PAID, PURCHASEDATE and NOTE,
            // so the list has to provide those IDs.
            MTColumns columns = new MTColumns(MTColumnListType.PortEditSimple);
            foreach (MTColumn col in columns)
            {
                gridItems.Columns.Add(new DataGridViewTextBoxColumn()
                {
                    Name = col.ColumnID,
                    HeaderText = col.FullName,
                    FillWeight = col.ColumnID == "NOTE" ? 200 : 100,
                });
            }

            lbPorts.SetBounds(8, 8, 200, 370);
            lbPorts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            btNewPort.SetBounds(8, 384, 98, 26);
            btNewWatchlist.SetBounds(110, 384, 98, 26);
            btDeletePort.SetBounds(8, 414, 98, 26);
            foreach (Control c in new Control[] { btNewPort, btNewWatchlist, btDeletePort })
                c.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            var lblName = new Label() { Text = "Name:", TextAlign = ContentAlignment.MiddleRight };
            lblName.SetBounds(216, 8, 50, 21);
            txtName.SetBounds(270, 8, 300, 21);
            gridItems.SetBounds(216, 36, 536, 342);
            gridItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btRemoveRows.SetBounds(216, 384, 100, 26);
            lblStatus.SetBounds(216, 414, 300, 26);
            btApply.SetBounds(520, 414, 74, 26);
            btOK.SetBounds(598, 414, 74, 26);
            btClose.SetBounds(678, 414, 74, 26);
            btRemoveRows.Anchor = lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btApply.Anchor = btOK.Anchor = btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.AddRange(new Control[] { lbPorts, btNewPort, btNewWatchlist, btDeletePort, lblName, txtName, gridItems, btRemoveRows, lblStatus, btApply, btOK, btClose });
            // Enter runs OK, which closes only when Apply succeeds; Escape closes without
            // applying.
            AcceptButton = btOK;
            CancelButton = btClose;

            lbPorts.SelectedIndexChanged += lbPorts_SelectedIndexChanged;
            btNewPort.Click += (s, e) => NewPort(false);
            btNewWatchlist.Click += (s, e) => NewPort(true);
            btDeletePort.Click += btDeletePort_Click;
            btRemoveRows.Click += btRemoveRows_Click;
            btApply.Click += (s, e) => Apply();
            btOK.Click += (s, e) => { if (Apply()) Close(); };
            btClose.Click += (s, e) => Close();
        }

        /// <summary>
        /// Starts the editor on its own thread, showing the portfolio (and row) given.
        /// </summary>
        public static bool CreateInThread(string initialPortID, string initialPortItem)
        {
            // If the thread does not start, OnLoad never runs to clear the starting gate, so it is
            // reset here. OnLoad reads the two IDs back from PassedParamObj.
            bool started = CreateInThread(typeof(PortEditor), null, false, true, new string[] { initialPortID, initialPortItem });
            if (!started) Interlocked.Exchange(ref MTSettings.CurrentPortEditorStarting, 0);
            return started;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            MTSettings.CurrentPortEditor = this;
            // The starting gate is cleared only once the window has loaded and is registered as
            // the current editor.
            Interlocked.Exchange(ref MTSettings.CurrentPortEditorStarting, 0);

            var ports = MTSettings.Portfolios;
            // Without portfolios the window stays open with New, Apply and OK disabled. No
            // ValueChanged handler is attached, and OnFormClosed's null check then skips the
            // detach.
            if (ports == null)
            {
                lblStatus.Text = "Portfolios are available once you are signed in.";
                btNewPort.Enabled = btNewWatchlist.Enabled = btApply.Enabled = btOK.Enabled = false;
                return;
            }
            ports.ValueChanged += Portfolios_ValueChanged;
            FillList();
            string[] param = PassedParamObj as string[];
            // Missing parameters give nulls, and LoadPort then falls back to the first portfolio
            // by name.
            LoadPort(param?[0], param?[1]);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            var ports = MTSettings.Portfolios;
            // Detached so the collection no longer calls into the closed window.
            if (ports != null) ports.ValueChanged -= Portfolios_ValueChanged;
            if (MTSettings.CurrentPortEditor == this) MTSettings.CurrentPortEditor = null;
            base.OnFormClosed(e);
        }

        private void Portfolios_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // The event may arrive on another thread, so the refresh is posted to the UI thread
            // and skipped if the window has been disposed meanwhile.
            UIPost((a) =>
            {
                if (IsDisposed) return;
                FillList();
                // When the portfolio being edited is the one removed, the grid switches to the
                // first remaining portfolio, and edits not applied are lost.
                if (Editing != null && e.ChangedValue == Editing.PortID && !MTSettings.Portfolios.ContainsKey(Editing.PortID))
                    LoadPort(null, null);
            }, null);
        }

        private void FillList()
        {
            var ports = MTSettings.Portfolios;
            if (ports == null) return;
            // The list is rebuilt from scratch and the edited portfolio's entry is reselected by
            // ID. This happens under Loading, so the selection does not reload the grid.
            string selectedID = Editing?.PortID;
            Loading = true;
            try
            {
                lbPorts.BeginUpdate();
                lbPorts.Items.Clear();
                foreach (PortfolioBase port in ports.Values.Where(X => X.PortID != "INDEXPORT").OrderBy(X => X.Name))
                {
                    // Watchlists are marked by a "(W) " prefix before their name.
                    lbPorts.Items.Add(new KeyVal(port.PortID, (port is PortfolioWatchlist ? "(W) " : "") + port.Name));
                    if (port.PortID == selectedID) lbPorts.SelectedIndex = lbPorts.Items.Count - 1;
                }
                lbPorts.EndUpdate();
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Shows a portfolio (the first when none is given) with the row of itemID selected.
        /// </summary>
        public void LoadPort(string portID, string itemID)
        {
            var ports = MTSettings.Portfolios;
            if (ports == null) return;
            PortfolioBase port = null;
            // An empty or unknown ID falls back to the first portfolio by name, using the same
            // order and INDEXPORT exclusion as FillList, so the selection loop below finds its
            // entry.
            if (string.IsNullOrWhiteSpace(portID) || !ports.TryGetValue(portID, out port))
                port = ports.Values.Where(X => X.PortID != "INDEXPORT").OrderBy(X => X.Name).FirstOrDefault();
            Editing = port;
            Loading = true;
            try
            {
                for (int i = 0; i < lbPorts.Items.Count; i++)
                    if ((lbPorts.Items[i] as KeyVal)?.K == port?.PortID) lbPorts.SelectedIndex = i;
                txtName.Text = port?.Name ?? "";
                gridItems.Rows.Clear();
                bool watchlist = port is PortfolioWatchlist;
                foreach (DataGridViewColumn col in gridItems.Columns)
                    col.Visible = !watchlist || col.Name == "SYMBOL";
                // With no portfolio the grid stays empty and the status text is kept.
                if (port == null) return;
                foreach (PortItem item in port.GetSymbols(false))
                {
                    int r = gridItems.Rows.Add();
                    DataGridViewRow row = gridItems.Rows[r];
                    // The original item goes in the Tag so Apply can clone it, keeping its ItemID
                    // and fields the grid does not show, such as Comm.
                    row.Tag = item;
                    row.Cells["SYMBOL"].Value = item.Symbol;
                    // A zero quantity or price, and DateTime.MinValue as date, show as empty
                    // cells. Apply reads empty cells back as 0 and MinValue, so for example QTY 0
                    // becomes "" and returns as 0.
                    row.Cells["QUANTITY"].Value = item.QTY == 0 ? "" : item.QTY.ToString(CultureInfo.CurrentCulture);
                    row.Cells["PAID"].Value = item.Paid == 0 ? "" : item.Paid.ToString(CultureInfo.CurrentCulture);
                    row.Cells["PURCHASEDATE"].Value = item.PurchaseDate == DateTime.MinValue ? "" : item.PurchaseDate.ToString(MTSettings.DateFormat);
                    row.Cells["NOTE"].Value = item.Note;
                    // The requested row is matched by ItemID, so a symbol standing on several rows
                    // selects the right one.
                    if (item.ItemID == itemID) gridItems.CurrentCell = row.Cells["SYMBOL"];
                }
                lblStatus.Text = "";
            }
            finally
            {
                Loading = false;
            }
        }

        private void lbPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Loading) return;
            LoadPort((lbPorts.SelectedItem as KeyVal)?.K, null);
        }

        private void NewPort(bool watchlist)
        {
            var ports = MTSettings.Portfolios;
            if (ports == null) return;
            // The name is a placeholder, selected in txtName below so typing replaces it. The new
            // name is stored only on Apply.
            PortfolioBase port = watchlist ? (PortfolioBase)new PortfolioWatchlist("*** New Watchlist ***") : new PortfolioSimple("*** New Portfolio ***");
            ports.Add(port);
            FillList();
            LoadPort(port.PortID, null);
            txtName.Focus();
            txtName.SelectAll();
        }

        private void btDeletePort_Click(object sender, EventArgs e)
        {
            if (Editing == null) return;
            if (MessageBox.Show(this, $"Delete the portfolio \"{Editing.Name}\"?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            string id = Editing.PortID;
            // Cleared before the removal; LoadPort below then shows the first remaining portfolio.
            Editing = null;
            MTSettings.Portfolios.Remove(id);
            FillList();
            LoadPort(null, null);
        }

        private void btRemoveRows_Click(object sender, EventArgs e)
        {
            // The selection is copied to a list first, since removing rows changes SelectedRows
            // during the loop. The empty new-row placeholder is skipped because it cannot be
            // removed.
            foreach (DataGridViewRow row in gridItems.SelectedRows.Cast<DataGridViewRow>().ToList())
                if (!row.IsNewRow) gridItems.Rows.Remove(row);
        }

        /// <summary>
        /// Writes the name and rows back to the portfolio. A row with a value that is not a
        /// number or date is pointed out and nothing is written.
        /// </summary>
        private bool Apply()
        {
            // With nothing being edited Apply reports success, so OK simply closes.
            if (Editing == null) return true;
            var items = new List<PortItem>();
            foreach (DataGridViewRow row in gridItems.Rows)
            {
                if (row.IsNewRow) continue;
                string symbol = (row.Cells["SYMBOL"].Value as string)?.Trim().ToUpperInvariant();
                // A row whose symbol is blank is dropped without any message.
                if (string.IsNullOrWhiteSpace(symbol)) continue;
                // Cloning the tagged item keeps its ItemID, which Clone creates before copying,
                // and its other fields. A row the user added gets a fresh PortItem.
                PortItem item = (row.Tag as PortItem)?.Clone() ?? new PortItem(symbol);
                item.Symbol = symbol;
                double value;
                // The first bad cell ends Apply before anything is written, so the portfolio is
                // changed completely or not at all.
                if (!ParseNumber(row.Cells["QUANTITY"].Value, out value)) return Invalid(row, "QUANTITY");
                item.QTY = value;
                if (!ParseNumber(row.Cells["PAID"].Value, out value)) return Invalid(row, "PAID");
                item.Paid = value;
                string date = (row.Cells["PURCHASEDATE"].Value as string)?.Trim();
                DateTime purchase = DateTime.MinValue;
                // LoadPort wrote the date with MTSettings.DateFormat, so a loaded date reads back
                // only if the current culture can parse that format.
                if (!string.IsNullOrEmpty(date) && !DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out purchase))
                    return Invalid(row, "PURCHASEDATE");
                item.PurchaseDate = purchase;
                item.Note = row.Cells["NOTE"].Value as string;
                items.Add(item);
            }
            // A blank name keeps the old one.
            if (!string.IsNullOrWhiteSpace(txtName.Text)) Editing.Name = txtName.Text.Trim();
            // The parsed rows replace the portfolio's rows in grid order, and FillList then shows
            // any new name.
            Editing.SetSymbols(items, true);
            lblStatus.Text = "";
            FillList();
            return true;
        }

        private static bool ParseNumber(object cell, out double value)
        {
            // An empty or missing cell counts as valid and gives 0. NumberStyles.Any also accepts
            // currency symbols and thousands separators, so "$1,200" under en-US gives 1200.
            value = 0;
            string text = (cell as string)?.Trim();
            if (string.IsNullOrEmpty(text)) return true;
            return double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value);
        }

        private bool Invalid(DataGridViewRow row, string column)
        {
            gridItems.CurrentCell = row.Cells[column];
            // Rows are numbered from 1 in the message.
            lblStatus.Text = $"{gridItems.Columns[column].HeaderText} is not valid in row {row.Index + 1}.";
            return false;
        }
    }
}
