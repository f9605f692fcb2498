using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Config;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The rows of the imbalance window: one per symbol with a live auction imbalance record.
    /// The list is rebuilt from Imbalances, so the user cannot add, delete or reorder rows, and
    /// the portfolio is never put in MTSettings.Portfolios (it is not saved).
    /// </summary>
    public class PortfolioImbalances : PortfolioBase
    {
        public const string ImbalancesPortID = "**IMBALANCES**";

        public PortfolioImbalances()
        {
            PortID = ImbalancesPortID;
            Name = "Imbalances";
        }

        public override bool CanAdd { get { return false; } }
        public override bool CanDelete { get { return false; } }
        public override bool CanReorder { get { return false; } }

        /// <summary>
        /// The symbols to show, one per symbol. With sortBySide buy imbalances come first, then
        /// sell, then the rest, each by imbalance size (largest first); otherwise by symbol.
        /// </summary>
        public static List<string> BuildSymbolList(IEnumerable<ImbalanceRecordOneExchange> records, bool sortBySide)
        {
            var bySymbol = new Dictionary<string, ImbalanceRecordOneExchange>(StringComparer.OrdinalIgnoreCase);
            foreach (ImbalanceRecordOneExchange rec in records ?? Enumerable.Empty<ImbalanceRecordOneExchange>())
            {
                if (rec.IsEmpty || string.IsNullOrWhiteSpace(rec.Symbol)) continue;
                // The primary exchange's record wins over another exchange's for the same symbol.
                if (!bySymbol.TryGetValue(rec.Symbol, out ImbalanceRecordOneExchange have) || (rec.IsPrimaryExchange && !have.IsPrimaryExchange))
                    bySymbol[rec.Symbol] = rec;
            }
            IEnumerable<ImbalanceRecordOneExchange> ordered;
            if (sortBySide)
                ordered = bySymbol.Values
                    .OrderBy(X => SideRank(X.Side))
                    .ThenByDescending(X => Math.Abs((long)X.TotalImbalance))
                    .ThenBy(X => X.Symbol, StringComparer.OrdinalIgnoreCase);
            else
                ordered = bySymbol.Values.OrderBy(X => X.Symbol, StringComparer.OrdinalIgnoreCase);
            return ordered.Select(X => X.Symbol.Trim().ToUpperInvariant()).ToList();
        }

        private static int SideRank(string side)
        {
            switch ((side ?? "").Trim().ToUpperInvariant())
            {
                case "B": return 0;
                case "S": return 1;
                default: return 2;
            }
        }

        /// <summary>
        /// Replaces the rows when the symbol list (or its order) differs from the current one;
        /// returns whether it did.
        /// </summary>
        public bool UpdateFromSymbols(List<string> symbols, bool notify)
        {
            List<string> current = GetSymbols(false).Where(X => !X.IsSeparator).Select(X => X.Symbol).ToList();
            if (current.SequenceEqual(symbols ?? new List<string>(), StringComparer.OrdinalIgnoreCase)) return false;
            SetSymbols(string.Join(",", symbols ?? new List<string>()), notify);
            return true;
        }
    }

    /// <summary>
    /// Quote grid of the symbols with auction imbalances (004 Imbalances). It is a portfolio
    /// window whose portfolio is built from the imbalance records and refreshed when they change.
    /// The grid checks for this type (isImbalanceWindow) to keep its subtotal position and to
    /// show locate icons as for a short sale.
    /// </summary>
    public class ImbalanceWindow : PortfolioWindow
    {
        private readonly PortfolioImbalances _imbPortfolio = new PortfolioImbalances();
        private int _refreshQueued;
        private bool _subscribed;

        /// <summary>Milliseconds between a change notification and the rebuild of the rows.</summary>
        public static int RefreshDelay = 1000;

        public ImbalanceWindow() : this(null)
        {
        }

        public ImbalanceWindow(MTLayoutBase layout) : base(layout)
        {
            // Rows come from the imbalance feed, so the portfolio chooser and the row editing
            // buttons have nothing to do here.
            ribCmbPortfolios.Visible = false;
            ribBtAddSymbols.Visible = false;
            ribBtDeleteSymbols.Visible = false;
            ribBtAddOption.Visible = false;
            ribTxtPortSymbols.Visible = false;
            Imbalances.Changed += Imbalances_Changed;
            _subscribed = true;
            // The layout was applied in PortfolioWindow's constructor; applied again, the grid
            // would look its portfolio up among the stored ones and let go of this one.
            InitSetParamsDone = layout != null;
        }

        public PortfolioImbalances ImbalancePortfolio { get { return _imbPortfolio; } }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            MTLayoutBase layout = base.SetParams(value, InUIThread);
            UsePortfolioOfImbalances();
            return layout;
        }

        protected override void OnLayoutLoaded()
        {
            UsePortfolioOfImbalances();
            base.OnLayoutLoaded();
            RefreshSymbols();
        }

        private void UsePortfolioOfImbalances()
        {
            if (QuoteGrid == null || ReferenceEquals(Portfolio, _imbPortfolio)) return;
            if (Portfolio != null) Portfolio.ItemsChanged -= Portfolio_ItemsChanged;
            _imbPortfolio.StreamerID = Portfolio?.StreamerID ?? _imbPortfolio.StreamerID;
            _imbPortfolio.PortID = StrSymbol ?? _imbPortfolio.PortID;      // a portfolio window's symbol is its portfolio's ID
            QuoteGrid.SetPortfolio(_imbPortfolio);
            if (ReferenceEquals(Portfolio, _imbPortfolio))
                _imbPortfolio.ItemsChanged += Portfolio_ItemsChanged;
        }

        /// <summary>
        /// Rebuilds the rows from the current imbalance records (only when the list changed).
        /// </summary>
        public void RefreshSymbols()
        {
            if (IsClosed || IsDisposed) return;
            // The grid's caption is built from the portfolio name.
            string session = Imbalances.ActiveSession;
            _imbPortfolio.Name = string.IsNullOrEmpty(session) ? "Imbalances" : $"Imbalances - {session}";
            List<string> symbols = PortfolioImbalances.BuildSymbolList(Imbalances.GetAll(), QuoteGrid == null || QuoteGrid.ImbalancesSortBySide);
            _imbPortfolio.UpdateFromSymbols(symbols, true);
        }

        private void Imbalances_Changed(object source, ImbalanceReserveEventArgs e)
        {
            // Records arrive in floods; one rebuild per RefreshDelay is enough. The grid redraws
            // the imbalance cells of existing rows itself.
            if (IsClosed || IsDisposed) return;
            if (Interlocked.Exchange(ref _refreshQueued, 1) == 1) return;
            MTDelayedAction.DelayedAction(RefreshDelay, () =>
            {
                Interlocked.Exchange(ref _refreshQueued, 0);
                try
                {
                    RefreshSymbols();
                }
                catch (Exception ex)
                {
                    if (!IsClosed)
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "ImbalanceWindow.RefreshSymbols", null, ex);
                }
            }, "ImbalanceWindow - refresh symbols", null, GetSyncContext);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_subscribed)
            {
                Imbalances.Changed -= Imbalances_Changed;
                _subscribed = false;
            }
            base.OnFormClosed(e);
        }
    }
}
