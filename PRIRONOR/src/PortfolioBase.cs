using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Config;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// A portfolio: a named, ordered list of PortItems kept in MTSettings.Portfolios (the user's
    /// Portfolios.config) under its PortID, with the streamer and display settings of the
    /// windows that show it. Every change to the list raises ItemsChanged when asked to notify.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PortfolioSimple))]
    [XmlInclude(typeof(PortfolioWatchlist))]
    public class PortfolioBase : MTConfigRecBase
    {
        private readonly object _itemsLock = new object();
        private List<PortItem> _items = new List<PortItem>();

        public PortfolioBase()
        {
        }

        /// <summary>
        /// A new portfolio gets a unique short ID.
        /// </summary>
        public PortfolioBase(string name)
        {
            Name = name;
            NodeID = MTUtil.GenerateShortID().Trim().ToUpperInvariant();
        }

        /// <summary>
        /// The key in MTSettings.Portfolios (the record's NodeID).
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string PortID
        {
            get { return NodeID; }
            set { NodeID = value; }
        }

        public string Name { get; set; }

        public string StreamerID { get; set; }

        [DefaultValue(false)]
        public bool QuotesActive { get; set; }

        public BaseQuoteGridDisplayType DisplayType { get; set; } = BaseQuoteGridDisplayType.Grid;

        [DefaultValue(false)]
        public bool TileBackgroundBasedOnChange { get; set; }

        /// <summary>
        /// Seconds between refreshes of a polled quote source.
        /// </summary>
        public int RefreshInterval { get; set; } = 1;

        public string RefreshTimeFrameID { get; set; }

        public PortfolioChartDisplayType ChartDisplayType { get; set; }

        [XmlIgnore, JsonIgnore]
        public MTConfigDictionary<string, PortfolioBase> ParentDictionary { get; set; }

        /// <summary>
        /// The stored rows; for serialization. Use the methods below to change them.
        /// </summary>
        public List<PortItem> Items
        {
            get { lock (_itemsLock) return _items; }
            set { lock (_itemsLock) _items = value ?? new List<PortItem>(); }
        }

        [XmlIgnore, JsonIgnore]
        public virtual bool CanAdd { get { return true; } }

        [XmlIgnore, JsonIgnore]
        public virtual bool CanDelete { get { return true; } }

        [XmlIgnore, JsonIgnore]
        public virtual bool CanReorder { get { return true; } }

        /// <summary>
        /// Whether the symbol list may be rewritten as a whole (the ribbon's symbol box).
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool CanEditPort { get { return CanAdd && CanDelete && CanReorder; } }

        /// <summary>
        /// Number of rows.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public int Count { get { lock (_itemsLock) return _items.Count; } }

        public event EventHandler ItemsChanged;
        protected virtual void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
            // Lets the owner of the dictionary (and so the saved file) see the change.
            if (ParentDictionary != null && !ParentDictionary.ManualNotify && !string.IsNullOrEmpty(PortID))
                ParentDictionary.OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Modified, PortID));
        }

        private void _changed(bool notify)
        {
            UpdateLastUsed();
            if (notify) OnItemsChanged();
        }

        #region Reading
        /// <summary>
        /// Copies of the rows in order, each with its Pos set.
        /// </summary>
        public virtual List<PortItem> GetSymbols(bool consolidate = true)
        {
            lock (_itemsLock)
            {
                List<PortItem> list = new List<PortItem>(_items.Count);
                for (int i = 0; i < _items.Count; i++)
                {
                    _items[i].Pos = i;
                    list.Add(_items[i].Clone());
                }
                return list;
            }
        }

        /// <summary>
        /// The symbols as one comma separated string. Cash rows and separators are left out
        /// unless asked for.
        /// </summary>
        public string GetSymbolsString(bool includeCash = false, bool includeSeparators = false)
        {
            var syms = GetSymbols(false).Where(X => !string.IsNullOrWhiteSpace(X.Symbol)
                && (includeCash || !X.IsCash) && (includeSeparators || !X.IsSeparator)).Select(X => X.Symbol);
            return string.Join(",", syms);
        }

        public bool HasSymbol(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return false;
            lock (_itemsLock)
            {
                return _items.Exists(X => X.Symbol == symbol);
            }
        }

        /// <summary>
        /// The row of a symbol (a copy; lots of the same symbol consolidated where the kind
        /// consolidates, so QTY is the total held), or null when the portfolio lacks it.
        /// </summary>
        public PortItem GetSymbol(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            string sym = symbol.Trim();
            return GetSymbols(true).FirstOrDefault(X => !X.IsSeparator && string.Equals(X.Symbol, sym, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Adding
        public void AddSymbol(PortItem item, bool notify)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Symbol)) return;
            lock (_itemsLock)
            {
                _items.Add(_newItem(item));
            }
            _changed(notify);
        }

        public void AddSymbols(string symbols, bool notify)
        {
            AddSymbols(_parse(symbols), notify);
        }

        public void AddSymbols(List<MTSymbol> symbols, bool notify)
        {
            AddSymbols(symbols?.Select(S => new PortItem(S.Symbol)).ToList(), notify);
        }

        public void AddSymbols(List<PortItem> items, bool notify)
        {
            InsertSymbols(items, null, notify, true);
        }

        /// <summary>
        /// Inserts after the row with the ItemID of prev; with no prev the rows go first.
        /// </summary>
        public void InsertSymbols(string symbols, PortItem prev, bool notify)
        {
            InsertSymbols(_parse(symbols), prev, notify);
        }

        public void InsertSymbols(List<MTSymbol> symbols, PortItem prev, bool notify)
        {
            InsertSymbols(symbols?.Select(S => new PortItem(S.Symbol)).ToList(), prev, notify);
        }

        public void InsertSymbols(List<PortItem> items, PortItem prev, bool notify)
        {
            InsertSymbols(items, prev, notify, false);
        }

        private void InsertSymbols(List<PortItem> items, PortItem prev, bool notify, bool atEnd)
        {
            if (items == null || items.Count == 0) return;
            lock (_itemsLock)
            {
                int pos = atEnd ? _items.Count : 0;
                if (!atEnd && prev != null)
                {
                    int prevIndex = _items.FindIndex(X => X.ItemID == prev.ItemID);
                    if (prevIndex >= 0) pos = prevIndex + 1;
                }
                foreach (PortItem item in items)
                {
                    if (item == null || string.IsNullOrWhiteSpace(item.Symbol)) continue;
                    _items.Insert(pos++, _newItem(item));
                }
            }
            _changed(notify);
        }

        /// <summary>
        /// An item whose ItemID is already in the list is taken as a copy with a new ID.
        /// </summary>
        private PortItem _newItem(PortItem item)
        {
            if (_items.Exists(X => X.ItemID == item.ItemID))
            {
                item = item.Clone();
                item.ItemID = null;
            }
            return item;
        }

        private static List<PortItem> _parse(string symbols)
        {
            return MTUtil.ParseSymbolsToArray(symbols).Select(S => new PortItem(S.ToUpperInvariant())).ToList();
        }
        #endregion

        #region Removing
        /// <summary>
        /// Removes every row holding one of the symbols.
        /// </summary>
        public void RemoveSymbols(string symbols, bool notify)
        {
            string[] syms = MTUtil.ParseSymbolsToArray(symbols).Select(S => S.ToUpperInvariant()).ToArray();
            if (syms.Length == 0) return;
            int removed;
            lock (_itemsLock)
            {
                removed = _items.RemoveAll(X => syms.Contains(X.Symbol));
            }
            if (removed > 0) _changed(notify);
        }

        /// <summary>
        /// Removes the given rows: by ItemID, or with byItemID false every row of their symbols.
        /// </summary>
        public void RemoveSymbols(List<PortItem> items, bool notify, bool byItemID = true)
        {
            if (items == null || items.Count == 0) return;
            int removed;
            lock (_itemsLock)
            {
                if (byItemID)
                {
                    var ids = new HashSet<string>(items.Where(X => X != null).Select(X => X.ItemID));
                    removed = _items.RemoveAll(X => ids.Contains(X.ItemID));
                }
                else
                {
                    var syms = new HashSet<string>(items.Where(X => X != null).Select(X => X.Symbol));
                    removed = _items.RemoveAll(X => syms.Contains(X.Symbol));
                }
            }
            if (removed > 0) _changed(notify);
        }
        #endregion

        #region Replacing
        /// <summary>
        /// Replaces the list from edited text. Rows whose symbol stays keep their ItemID and
        /// holding (in order of appearance); cash rows, which the text does not show, are kept.
        /// </summary>
        public void SetSymbols(string symbols, bool notify)
        {
            List<PortItem> newList = new List<PortItem>();
            lock (_itemsLock)
            {
                List<PortItem> old = _items.ToList();
                foreach (string sym in MTUtil.ParseSymbolsToArray(symbols))
                {
                    string s = sym.ToUpperInvariant();
                    PortItem existing = old.FirstOrDefault(X => X.Symbol == s);
                    if (existing != null)
                    {
                        old.Remove(existing);
                        newList.Add(existing);
                    }
                    else
                        newList.Add(new PortItem(s));
                }
                newList.AddRange(old.Where(X => X.IsCash));
                _items = newList;
            }
            _changed(notify);
        }

        public void SetSymbols(List<PortItem> items, bool notify)
        {
            lock (_itemsLock)
            {
                _items = (items ?? new List<PortItem>()).Where(X => X != null).Select(X => X.Clone()).ToList();
            }
            _changed(notify);
        }

        /// <summary>
        /// Puts the rows in the order of the list (matched by ItemID); rows not in it follow.
        /// </summary>
        public void SetReorderList(List<PortItem> list, bool notify)
        {
            if (list == null) return;
            lock (_itemsLock)
            {
                List<PortItem> newList = new List<PortItem>(_items.Count);
                foreach (PortItem item in list)
                {
                    if (item == null) continue;
                    PortItem existing = _items.FirstOrDefault(X => X.ItemID == item.ItemID);
                    if (existing != null && !newList.Contains(existing)) newList.Add(existing);
                }
                newList.AddRange(_items.Where(X => !newList.Contains(X)));
                for (int i = 0; i < newList.Count; i++) newList[i].Pos = i;
                _items = newList;
            }
            _changed(notify);
        }
        #endregion

        #region Row settings
        public void SetNodeCollapsed(string itemID, bool collapsed)
        {
            lock (_itemsLock)
            {
                PortNodeItem node = _items.FirstOrDefault(X => X.ItemID == itemID) as PortNodeItem;
                if (node == null) return;
                node.IsCollapsed = collapsed;
            }
            _changed(false);
        }

        public void UpdateNote(string itemID, string note)
        {
            lock (_itemsLock)
            {
                PortItem item = _items.FirstOrDefault(X => X.ItemID == itemID);
                if (item == null) return;
                item.Note = note;
            }
            _changed(false);
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A portfolio of holdings (quantity, price paid, notes). With Consolidate set, rows of the
    /// same symbol are shown as one holding.
    /// </summary>
    [Serializable]
    public class PortfolioSimple : PortfolioBase
    {
        public PortfolioSimple()
        {
        }

        public PortfolioSimple(string name) : base(name)
        {
        }

        [DefaultValue(false)]
        public bool Consolidate { get; set; }

        /// <summary>
        /// With Consolidate (and consolidate asked for), each symbol appears once, at its first
        /// row, with the quantities and commissions summed and the average price paid.
        /// </summary>
        public override List<PortItem> GetSymbols(bool consolidate = true)
        {
            List<PortItem> list = base.GetSymbols(consolidate);
            if (!consolidate || !Consolidate) return list;

            List<PortItem> result = new List<PortItem>(list.Count);
            Dictionary<string, PortItem> bySymbol = new Dictionary<string, PortItem>();
            foreach (PortItem item in list)
            {
                PortItem first;
                if (item is PortNodeItem || item.IsSeparator || item.IsCash || string.IsNullOrEmpty(item.Symbol) || !bySymbol.TryGetValue(item.Symbol, out first))
                {
                    if (!(item is PortNodeItem) && !item.IsSeparator && !item.IsCash && !string.IsNullOrEmpty(item.Symbol))
                        bySymbol[item.Symbol] = item;
                    result.Add(item);
                    continue;
                }
                double qty = first.QTY + item.QTY;
                first.Paid = (qty == 0) ? 0 : (first.Paid * first.QTY + item.Paid * item.QTY) / qty;
                first.QTY = qty;
                first.Comm += item.Comm;
            }
            return result;
        }
    }

    /// <summary>
    /// A list of symbols to watch; it keeps no holdings or notes.
    /// </summary>
    [Serializable]
    public class PortfolioWatchlist : PortfolioBase
    {
        public PortfolioWatchlist()
        {
        }

        public PortfolioWatchlist(string name) : base(name)
        {
        }
    }
}
