using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Config;

namespace PRIRONOR
{
    /// <summary>
    /// The rows of a sorter window: the stored symbols that pass a SorterFilter, largest
    /// percent move first. Rebuilt by the window, so rows cannot be added, deleted or
    /// reordered; never put in MTSettings.Portfolios (not saved).
    /// </summary>
    public class PortfolioSorter : PortfolioBase
    {
        public const string SorterPortID = "**SORTER**";

        public PortfolioSorter()
        {
            PortID = SorterPortID;
            Name = "Sorter";
        }

        public override bool CanAdd { get { return false; } }
        public override bool CanDelete { get { return false; } }
        public override bool CanReorder { get { return false; } }

        /// <summary>
        /// Symbols of the data that pass the filter (a null filter passes all), ordered by
        /// absolute percent change (largest first) then symbol, at most maxRows of them.
        /// </summary>
        public static List<string> BuildSymbolList(IEnumerable<SymbolData> data, Func<SymbolData, bool> passes, int maxRows)
        {
            var list = new List<KeyValuePair<string, double>>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (SymbolData sd in data ?? Enumerable.Empty<SymbolData>())
            {
                if (sd == null || string.IsNullOrWhiteSpace(sd.Symbol)) continue;
                if (!seen.Add(sd.Symbol)) continue;
                bool ok;
                try { ok = passes == null || passes(sd); }
                catch (Exception) { ok = false; }
                if (!ok) continue;
                double prev = sd.PrevClose;
                double pct = prev == 0 ? 0 : sd.Change / prev * 100.0;
                list.Add(new KeyValuePair<string, double>(sd.Symbol, Math.Abs(pct)));
            }
            return list.OrderByDescending(X => X.Value)
                       .ThenBy(X => X.Key, StringComparer.OrdinalIgnoreCase)
                       .Take(maxRows > 0 ? maxRows : int.MaxValue)
                       .Select(X => X.Key)
                       .ToList();
        }

        /// <summary>Replaces the rows when the list differs; returns whether it did.</summary>
        public bool UpdateFromSymbols(List<string> symbols, bool notify)
        {
            symbols = symbols ?? new List<string>();
            List<string> current = GetSymbols(false).Where(X => !X.IsSeparator).Select(X => X.Symbol).ToList();
            if (current.SequenceEqual(symbols, StringComparer.OrdinalIgnoreCase)) return false;
            SetSymbols(string.Join(",", symbols), notify);
            return true;
        }
    }

    /// <summary>
    /// Sorter: a quote grid of the stored symbols (SData) that pass the window's SorterFilter,
    /// refreshed every RefreshSeconds. Opened from the dashboard (MTSettings.ShowSorterWindow)
    /// when MTSettings.ShowSorters is set. It is a portfolio window whose portfolio is built
    /// by the filter.
    /// </summary>
    public class SorterWindow : PortfolioWindow
    {
        private readonly PortfolioSorter _sorterPortfolio = new PortfolioSorter();
        private System.Threading.Timer _refreshTimer;
        private int _inRefresh;
        private SorterFilter _filter;

        /// <summary>Seconds between rebuilds of the row list.</summary>
        public int RefreshSeconds { get; set; } = 5;

        /// <summary>Most rows shown.</summary>
        public int MaxRows { get; set; } = 100;

        public SorterWindow() : this(null)
        {
        }

        public SorterWindow(MTLayoutBase layout) : base(layout)
        {
            ribCmbPortfolios.Visible = false;
            ribBtAddSymbols.Visible = false;
            ribBtDeleteSymbols.Visible = false;
            ribBtAddOption.Visible = false;
            ribTxtPortSymbols.Visible = false;
        }

        /// <summary>
        /// The filter applied to the stored symbols. The default passes symbols up or down by at
        /// least the default percent. Setting it prepares a copy and rebuilds the rows.
        /// </summary>
        public SorterFilter Filter
        {
            get
            {
                if (_filter == null) Filter = DefaultFilter();
                return _filter;
            }
            set
            {
                SorterFilter f = value?.Copy() ?? DefaultFilter();
                f.PrepFilter();
                _filter = f;
                if (IsLoaded) RefreshSymbols();
            }
        }

        public static SorterFilter DefaultFilter()
        {
            var f = new SorterFilter { Name = "Movers" };
            f.Add(FilterCriteriaType.PctChangeUp).Enabled = true;
            f.Add(FilterCriteriaType.PctChangeDwn).Enabled = true;
            return f;
        }

        public PortfolioSorter SorterPortfolio { get { return _sorterPortfolio; } }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            MTLayoutBase layout = base.SetParams(value, InUIThread);
            UseSorterPortfolio();
            return layout;
        }

        protected override void OnLayoutLoaded()
        {
            UseSorterPortfolio();
            base.OnLayoutLoaded();
            RefreshSymbols();
            _refreshTimer?.Dispose();
            int period = Math.Max(1, RefreshSeconds) * 1000;
            _refreshTimer = new System.Threading.Timer(a => RefreshFromTimer(), null, period, period);
        }

        private void UseSorterPortfolio()
        {
            if (QuoteGrid == null || ReferenceEquals(Portfolio, _sorterPortfolio)) return;
            if (Portfolio != null) Portfolio.ItemsChanged -= Portfolio_ItemsChanged;
            _sorterPortfolio.StreamerID = Portfolio?.StreamerID ?? _sorterPortfolio.StreamerID;
            QuoteGrid.SetPortfolio(_sorterPortfolio);
            if (ReferenceEquals(Portfolio, _sorterPortfolio))
                _sorterPortfolio.ItemsChanged += Portfolio_ItemsChanged;
        }

        private void RefreshFromTimer()
        {
            if (IsClosed || IsDisposed) return;
            if (Interlocked.Exchange(ref _inRefresh, 1) == 1) return;
            try
            {
                RefreshSymbols();
            }
            catch (Exception ex)
            {
                if (!IsClosed)
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "SorterWindow.RefreshSymbols", null, ex);
            }
            finally
            {
                Interlocked.Exchange(ref _inRefresh, 0);
            }
        }

        /// <summary>Rebuilds the rows from the stored symbols that pass the filter.</summary>
        public void RefreshSymbols()
        {
            if (IsClosed || IsDisposed) return;
            SData data = SData.Current;
            if (data == null) return;
            SorterFilter filter = Filter;
            _sorterPortfolio.Name = string.IsNullOrEmpty(filter?.Name) ? "Sorter" : $"Sorter - {filter.Name}";
            List<string> symbols = PortfolioSorter.BuildSymbolList(data.GetSymbolList(false), sd => filter == null || filter.IsFiltered(sd), MaxRows);
            _sorterPortfolio.UpdateFromSymbols(symbols, true);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _refreshTimer?.Dispose();
            _refreshTimer = null;
            base.OnFormClosed(e);
        }
    }
}
