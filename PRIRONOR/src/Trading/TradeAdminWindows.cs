/*
 * Shows one kind of trading data for the selected accounts in a grid. TradeAdminListBase does the
 * work, and each subclass supplies the headers, the source to watch and the rows. When an account
 * is subscribed, its source is fetched, stored by account key and hooked. Every change event,
 * subscribe and unsubscribe asks for a delayed refresh, which rebuilds the whole grid from GetRows
 * of every selected account. Sources are unhooked on unsubscribe, and all of them when the form
 * closes. The accounts window also keeps one AccountRec per account, which feeds its P&L, Long and
 * Short columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The base of the three admin grids: for every selected account it follows one kind of the
    /// trading manager's data (balances, positions or transactions) and shows all of it in the
    /// grid, one row per item, with the account in the first column. Refreshes are folded into
    /// one per 300 ms.
    /// </summary>
    public abstract class TradeAdminListBase : TradeAdminBase
    {
        /// <summary>
        /// The single delayed action behind RequestRefresh, so that a burst of change events leads
        /// to few grid rebuilds.
        /// </summary>
        private readonly MTDelayedAction DelayedRefresh = new MTDelayedAction(300, "ADMIN: Refresh");
        /// <summary>
        /// Maps each hooked account key to the source it was hooked on, so the same object can be
        /// unhooked later. It is locked because subscribe, unsubscribe and close all touch it.
        /// </summary>
        private readonly Dictionary<string, object> _sources = new Dictionary<string, object>();

        protected TradeAdminListBase(MTLayoutBase _layout) : base(_layout)
        {
        }

        /// <summary>The column headers after the account column.</summary>
        protected abstract string[] Headers { get; }

        /// <summary>The account's data source (subscribed for changes), or null.</summary>
        protected abstract object GetSource(string accountKey);
        /// <summary>
        /// Adds (add true) or removes (add false) handler on the source's change event.
        /// Implementations ignore any source that is not of their own type.
        /// </summary>
        protected abstract void Hook(object source, EventHandler handler, bool add);

        /// <summary>The rows of one account: one string per header.</summary>
        protected abstract IEnumerable<string[]> GetRows(string accountKey);

        /// <summary>
        /// ToList copies the selection, so the caller iterates a fixed list even if the selection
        /// changes meanwhile.
        /// </summary>
        protected override List<string> GetSelectedAccountKeys() => SelectedAccounts.ToList();

        protected override void AccountSubscribe(string accountKey)
        {
            base.AccountSubscribe(accountKey);
            // A null source is allowed: nothing is stored or hooked, but the refresh below still
            // runs and the account may still get rows from GetRows.
            object source = GetSource(accountKey);
            if (source != null)
            {
                // The indexer overwrites any earlier entry for the key. A repeated subscribe
                // therefore keeps only the newest source in the map.
                lock (_sources) _sources[accountKey] = source;
                Hook(source, Source_Changed, true);
            }
            // Refreshes even without a source, so a newly selected account shows at once.
            RequestRefresh();
        }

        protected override void AccountUnsubscribe(string accountKey)
        {
            object source;
            lock (_sources)
            {
                // Reads and removes in the same lock, so the source that gets unhooked is the one
                // that was stored.
                _sources.TryGetValue(accountKey, out source);
                _sources.Remove(accountKey);
            }
            // Unhooks outside the lock, after the entry is gone.
            if (source != null) Hook(source, Source_Changed, false);
            base.AccountUnsubscribe(accountKey);
            // Refreshes after the base unsubscribe so that the account's rows leave the grid.
            RequestRefresh();
        }

        /// <summary>
        /// Every watched source ends here; the event arguments are ignored and the whole grid is
        /// rebuilt.
        /// </summary>
        private void Source_Changed(object sender, EventArgs e) => RequestRefresh();

        protected void RequestRefresh()
        {
            // The rebuild goes through UIPost, so RefreshRows runs by way of the window's post
            // queue rather than on the thread that raised the change.
            DelayedRefresh.ActionDelayedRestart(() => UIPost((a) => RefreshRows(), null), false);
        }

        /// <summary>Writes every selected account's rows into the grid.</summary>
        protected void RefreshRows()
        {
            // A refresh that was already queued can land after the window closed; it is dropped
            // here.
            if (IsClosed || IsDisposed) return;
            string[] headers = Headers;
            var rows = new List<string[]>();
            // All rows are built before the grid lock is taken, so the lock is held only while
            // cells are written. Each row is the account's display name followed by the GetRows
            // strings; for example, positions give "name", "AAPL", "100", "12.50".
            foreach (string key in SelectedAccounts.ToList())
                foreach (string[] r in GetRows(key))
                    rows.Add(new[] { MTSettings.GetAccountDisplayName(key) }.Concat(r).ToArray());
            // CellUpdateLock keeps other grid writers out while the size and all cells change.
            // BeginUpdate and EndUpdate in the finally block keep the grid from painting
            // half-filled, even if a write throws.
            lock (Grid.CellUpdateLock)
            {
                Grid.BeginUpdate();
                try
                {
                    // Row 0 is a fixed header row; no column is fixed, so the account column
                    // scrolls with the rest.
                    Grid.Rows.Fixed = 1;
                    Grid.Cols.Fixed = 0;
                    // One extra column for Account. With the six account headers this gives 7
                    // columns.
                    Grid.Cols.Count = headers.Length + 1;
                    // Plus one for the header row, so an empty selection leaves the header alone.
                    Grid.Rows.Count = rows.Count + 1;
                    Grid[0, 0] = "Account";
                    for (int c = 0; c < headers.Length; c++) Grid[0, c + 1] = headers[c];
                    // A row longer than the column count is cut at the last column instead of
                    // writing past it.
                    for (int r = 0; r < rows.Count; r++)
                        for (int c = 0; c < rows[r].Length && c < Grid.Cols.Count; c++)
                            Grid[r + 1, c] = rows[r][c];
                }
                finally
                {
                    Grid.EndUpdate();
                }
            }
        }

        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            lock (_sources)
            {
                // Unhooks every source still stored, since no AccountUnsubscribe is made for them
                // here, and empties the map before the base close runs.
                foreach (object source in _sources.Values) Hook(source, Source_Changed, false);
                _sources.Clear();
            }
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Formats with the current culture. The default keeps 2 to 4 decimals with group
        /// separators: 1234.5 gives "1,234.50" and 0.12345 gives "0.1235".
        /// </summary>
        protected static string Num(double v, string fmt = "#,##0.00##") => v.ToString(fmt);
    }

    /// <summary>
    /// The accounts admin window: one row per balance line of each selected account, with the
    /// account's realized and unrealized P&amp;L worked out from its positions (AccountRec, which
    /// also keeps the positions' symbols streaming).
    /// </summary>
    public class TradeAdminAccounts : TradeAdminListBase
    {
        /// <summary>
        /// One AccountRec per subscribed account key. It is created in GetSource and disposed in
        /// AccountUnsubscribe.
        /// </summary>
        private readonly Dictionary<string, AccountRec> _recs = new Dictionary<string, AccountRec>();

        /// <summary>Recomputes the position P&amp;L of the selected accounts a short while after positions change.</summary>
        internal MTDelayedAction DelayedActionRecheckPosCalcs = new MTDelayedAction(1000, "ADMIN: RecheckPosCalcs");

        public TradeAdminAccounts() : this(null) { }
        public TradeAdminAccounts(MTLayoutBase _layout) : base(_layout) { Text = "Trade Admin: Accounts"; }

        public override string ShareFileBaseName => "TradeAdminAccounts";

        protected override string[] Headers => new[] { "Balance", "Value", "Realized P&L", "Unrealized P&L", "Long", "Short" };

        protected override object GetSource(string accountKey)
        {
            // Creates and initialises the record only once per key, so a repeated subscribe reuses
            // the existing record.
            if (!_recs.ContainsKey(accountKey))
            {
                AccountRec rec = new AccountRec(accountKey);
                rec.Init(this);
                _recs[accountKey] = rec;
            }
            // The balances are the watched source; position changes reach the P&L through the
            // record, not through this hook.
            return MTTradeManager.Current.GetBalances(accountKey);
        }

        protected override void Hook(object source, EventHandler handler, bool add)
        {
            // Only MTTradeBalances objects are hooked; any other object is ignored.
            if (!(source is MTTradeBalances b)) return;
            if (add) b.ItemsChanged += handler; else b.ItemsChanged -= handler;
        }

        protected override void AccountUnsubscribe(string accountKey)
        {
            // Disposes the account's record before the base unsubscribe unhooks the balances and
            // refreshes, so the refreshed grid shows no P&L for it.
            if (_recs.TryGetValue(accountKey, out AccountRec rec))
            {
                rec.Dispose();
                _recs.Remove(accountKey);
            }
            base.AccountUnsubscribe(accountKey);
        }

        protected override IEnumerable<string[]> GetRows(string accountKey)
        {
            MTTradeBalances b = MTTradeManager.Current.GetBalances(accountKey);
            // With no record, the P&L and share columns are left empty.
            _recs.TryGetValue(accountKey, out AccountRec rec);
            string realized = rec == null ? "" : Num(rec.RealizedPL);
            string unrealized = rec == null ? "" : Num(rec.UnrealizedPL);
            string lng = rec == null ? "" : Num(rec.OpenSharesLong, "#,##0.####");
            string shrt = rec == null ? "" : Num(rec.OpenSharesShort, "#,##0.####");
            // A null balances object counts as no balance lines.
            var fields = b?.GetItems() ?? new List<MTTradeBalanceField>();
            // Without any balance line the account still gets one row, with empty Balance and
            // Value, so its P&L stays visible. With two lines it gets two rows, each repeating the
            // same P&L and share columns.
            if (fields.Count == 0) yield return new[] { "", "", realized, unrealized, lng, shrt };
            foreach (MTTradeBalanceField f in fields)
                yield return new[] { string.IsNullOrWhiteSpace(f.Desc) ? f.Key : f.Desc, f.ValueString, realized, unrealized, lng, shrt };
        }
    }

    /// <summary>The positions admin window: every open position of the selected accounts.</summary>
    public class TradeAdminPositions : TradeAdminListBase
    {
        public TradeAdminPositions() : this(null) { }
        public TradeAdminPositions(MTLayoutBase _layout) : base(_layout) { Text = "Trade Admin: Positions"; }

        public override string ShareFileBaseName => "TradeAdminPositions";

        protected override string[] Headers => new[] { "Symbol", "Qty", "Paid" };

        /// <summary>
        /// The positions object is also what GetRows reads, fetched again on each refresh.
        /// </summary>
        protected override object GetSource(string accountKey) => MTTradeManager.Current.GetPositions(accountKey);

        protected override void Hook(object source, EventHandler handler, bool add)
        {
            if (!(source is MTTradePositions p)) return;
            // ItemsChangedDetailed has its own argument type, so the method hooks its own
            // PositionsChanged and does not use the handler passed in.
            if (add) p.ItemsChangedDetailed += PositionsChanged; else p.ItemsChangedDetailed -= PositionsChanged;
        }

        private void PositionsChanged(object sender, ItemChangedDetailedArgs args) => RequestRefresh();

        protected override IEnumerable<string[]> GetRows(string accountKey)
        {
            // A missing positions object gives no rows for the account.
            var positions = MTTradeManager.Current.GetPositions(accountKey)?.GetItems(0) ?? new List<MTTradePosition>();
            foreach (MTTradePosition p in positions)
            {
                // Zero-quantity positions are shown only when ShowClosedPositions is on.
                if (p.QTY == 0 && !ShowClosedPositions) continue;
                yield return new[] { p.Symbol, Num(p.QTY, "#,##0.########"), Num(p.Paid) };
            }
        }
    }

    /// <summary>The transactions admin window: every order of the selected accounts, newest first.</summary>
    public class TradeAdminTransactions : TradeAdminListBase
    {
        public TradeAdminTransactions() : this(null) { }
        public TradeAdminTransactions(MTLayoutBase _layout) : base(_layout) { Text = "Trade Admin: Transactions"; }

        public override string ShareFileBaseName => "TradeAdminTransactions";

        protected override string[] Headers => new[] { "Order ID", "Symbol", "Action", "Qty", "Limit", "Filled", "Status" };

        protected override object GetSource(string accountKey) => MTTradeManager.Current.GetTransactions(accountKey);

        protected override void Hook(object source, EventHandler handler, bool add)
        {
            if (!(source is MTTradeTransactions t)) return;
            if (add) t.ItemsChanged += handler; else t.ItemsChanged -= handler;
        }

        protected override IEnumerable<string[]> GetRows(string accountKey)
        {
            // Copies the items with ToList before sorting; a missing transactions object or item
            // list gives no rows.
            var items = MTTradeManager.Current.GetTransactions(accountKey)?.Items?.ToList() ?? new List<MTTradeTransaction>();
            // Sorts by fill time, latest first, across only this account's orders; the grid keeps
            // accounts in selection order.
            foreach (MTTradeTransaction t in items.OrderByDescending(X => X.FilledDT))
                yield return new[] { t.OrderID, t.Symbol, t.IsBuy ? "Buy" : "Sell", Num(t.QTY, "#,##0.########"), Num(t.LimitPrice), Num(t.FilledQTY, "#,##0.########"), t.StatusID.ToString() };
        }
    }
}
