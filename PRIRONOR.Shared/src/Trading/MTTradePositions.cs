/*
 * Keeps the trade positions of one account, which callers merge broker snapshots into. It also
 * describes each position and holds the ticket settings used when building orders. Mutators change
 * MTTradePositions.Items under a lock on that list. After the lock is released, and unless told
 * not to, they report per-position notices and then a general one through MTTradeManager.Current.
 * Positions are matched by PositionID: a match that differs under SameAs is replaced at the same
 * index and keeps the old RecID and ItemID, and a new position first evicts zero-quantity entries
 * for its symbol. MTTradeTicketSettings separately maps a requested time in force to the nearest
 * enabled one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using System.Data;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Items doubles as the lock object for every member and for CallLocked; outside code that
    /// reads or changes Items shares that lock only by locking Items itself.
    /// </summary>
    [Serializable]
    public class MTTradePositions : ITradeItemsChangedNotifier, IDisposable
    {
        public TList<MTTradePosition> Items = new TList<MTTradePosition>();

        public bool HasSymbol(string searchSymbol)
        {
            lock (Items)
                return Items.Exists(X => X.Symbol == searchSymbol);
        }

        /// <summary>
        /// True when some position holds a nonzero quantity that was not held at day start and
        /// whose calculation has finished; e.g. QTY 100 with CalcDayStartQTY 0 and CalcCompleted
        /// true counts.
        /// </summary>
        public bool HasIntraday
        {
            get
            {
                lock (Items)
                    return Items.Exists(X => X.QTY != 0 && !X.IsOvernight && X.CalcCompleted);
            }
        }


        /// <summary>
        /// Sums the broker-reported RealizedGAIN, not the order-derived CalcRealizedPL.
        /// </summary>
        public double GetRealizedPNLTotal()
        {
            lock (Items)
                return Items.Sum(X => X.RealizedGAIN);
        }

        /// <summary>
        /// Blank or whitespace symbols are skipped; duplicates are kept, one entry per position.
        /// </summary>
        public List<string> GetSymbols()
        {
            List<string> res = new List<string>();
            lock (Items)
                foreach (MTTradePosition pos in Items)
                    if (!string.IsNullOrWhiteSpace(pos.Symbol))
                        res.Add(pos.Symbol);
            return res;
        }

        public List<MTSymbol> GetMTSymbols()
        {
            List<MTSymbol> res = new List<MTSymbol>();
            lock (Items)
                foreach (MTTradePosition pos in Items)
                    if (!string.IsNullOrWhiteSpace(pos.Symbol))
                        res.Add(new MTSymbol(pos.Symbol));
            return res;
        }


        /// <summary>
        /// Returns a new list holding the same position objects whose LastUpdatedTicks is strictly
        /// greater than the argument; with the default 0, every position stamped by the add and
        /// replace paths here qualifies, since they set UtcNow ticks.
        /// </summary>
        public List<MTTradePosition> GetItems(long olderThenTicks = 0)
        {
            lock (Items)
                return Items.FindAll(X => X.LastUpdatedTicks > olderThenTicks);
        }


        /// <summary>
        /// Returns the first position with this PositionID, or null when none matches.
        /// </summary>
        public MTTradePosition GetItem(string posID)
        {
            lock (Items)
                return Items.FirstOrDefault(X => X.PositionID == posID);
        }

        /// <summary>
        /// When several positions share a symbol, only the first in list order is returned.
        /// </summary>
        public MTTradePosition GetItemBySymbol(string symbol)
        {
            lock (Items)
                return Items.FirstOrDefault(X => X.Symbol == symbol);
        }

        public MTTradePosition GetItemByItemID(string itemID)
        {
            lock (Items)
                return Items.FirstOrDefault(X => X.ItemID == itemID);
        }

        /// <summary>
        /// The removed items are snapshotted under the lock and announced after it is released; an
        /// already empty list sends no notices.
        /// </summary>
        public void Clear()
        {
            TList<MTTradePosition> removed = null;

            lock (Items)
            {
                if (Items.Count == 0) return;
                removed = new TList<MTTradePosition>(Items);
                Items.Clear();
            }

            OnItemsChangedDetailed(removed);
            OnItemsChanged();
        }

        /// <summary>
        /// Adds the position, or replaces the one with the same PositionID, and notifies only when
        /// the list actually changed; a null item is ignored.
        /// </summary>
        public void SetItem(MTTradePosition item, bool generateNewPositionID = false)
        {
            bool didChange = false;
            if (item == null) return;
            lock (Items)
            {
                // A freshly generated ID forces a replace and a notice even when SameAs would
                // match. The lookup below uses the regenerated ID.
                if (generateNewPositionID)
                {
                    item.GeneratePositionID();
                    didChange = true;
                }
                MTTradePosition a = Items.FirstOrDefault(X => X.PositionID == item.PositionID);
                if (a == null)
                {
                    // A new position gets a fresh update stamp and first evicts zero-quantity
                    // entries of the same symbol, so a flat entry for that symbol does not remain
                    // beside it.
                    didChange = true;
                    item.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                    _removeEmptyItem(item.Symbol);
                    Items.Add(item);
                }
                else if (didChange || !a.SameAs(item))
                {
                    didChange = true;
                    // The replacement goes at the old index so list order holds, and it inherits
                    // RecID and ItemID. Unlike in SetItems, Calc fields are not carried over, so
                    // the new object keeps whatever calc values it arrived with.
                    int index = Items.IndexOf(a);
                    Items.RemoveAt(index);
                    item.RecID = a.RecID;
                    item.ItemID = a.ItemID;
                    item.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                    Items.Insert(index, item);
                }
            }
            if (didChange)
            {
                OnItemsChangedDetailed(item);
                OnItemsChanged();
            }
        }


        /// <summary>
        /// Makes Items mirror a full snapshot. Non-virtual positions missing from newItems are
        /// dropped, the rest are added or replaced, and virtual positions always stay. Returns true
        /// if anything changed.
        /// </summary>
        public bool SetItems(IEnumerable<MTTradePosition> newItems)
        {
            TList<MTTradePosition> changedPos = null;
            bool didChange = false;

            lock (Items)
            {
                var isEmptyPosList = newItems == null || newItems.Count() == 0;
                

                if (isEmptyPosList)
                {
                    // A null or empty snapshot removes every non-virtual position and counts as a
                    // change only if one existed; e.g. 3 items, 1 of them virtual, gives didChange
                    // true and leaves the virtual one.
                    if (Items.Count > 0)
                    {
                        var virtualPos = Items.FindAll(X => X.IsVirtual);
                        if (MTLogging.Level(10))
                            System.Diagnostics.Debug.WriteLine($"MTTradePositions.SetItems - CLEARING ALL ({Items.Count}) virtualPos.Count={virtualPos.Count}");

                        didChange = (Items.Count > virtualPos.Count);
                        if (didChange)
                        {
                            // changedPos lists only the non-virtual positions being dropped, so
                            // the virtual ones that are re-added are not announced.
                            changedPos = new TList<MTTradePosition>(Items);
                            foreach (var pos in virtualPos)
                            {
                                changedPos.Remove(pos);
                            }
                        }
                        Items.Clear();
                        Items.AddRange(virtualPos);
                    }
                }
                else
                {
                    if (MTLogging.Level(10))
                        System.Diagnostics.Debug.WriteLine($"MTTradePositions.SetItems - OldCount={Items.Count} NewCount={newItems.Count()}");

                    // Non-virtual items with no PositionID match in the snapshot are recorded
                    // first and then removed; virtual items stay even when absent.
                    changedPos = (TList<MTTradePosition>)Items.FindAll(X => !X.IsVirtual && newItems.FirstOrDefault(Y => Y.PositionID == X.PositionID) == null);
                    didChange = 0 < Items.RemoveAll(X => !X.IsVirtual && newItems.FirstOrDefault(Y => Y.PositionID == X.PositionID) == null);
                    foreach (MTTradePosition newItem in newItems)
                    {
                        var a = Items.FirstOrDefault(X => X.PositionID == newItem.PositionID);
                        if (a == null)
                        {
                            newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                            _removeEmptyItem(newItem.Symbol);
                            Items.Add(newItem);
                            didChange = true;
                            changedPos.Add(newItem);
                        }
                        else if (!a.SameAs(newItem))
                        {
                            didChange = true;
                            int index = Items.IndexOf(a);
                            Items.RemoveAt(index);
                            newItem.RecID = a.RecID;
                            newItem.ItemID = a.ItemID;
                            // The old object's ten Calc fields are copied onto the replacement, so
                            // order-derived figures survive a snapshot update that SameAs flags as
                            // different.
                            a.CopyCalcTo(newItem);
                            newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                            Items.Insert(index, newItem);
                            changedPos.Add(newItem);
                        }
                    }
                }
            }

            if (didChange)
            {
                // More than four changes send one account-wide notice tagged SETITEMS instead of
                // one notice per position; e.g. 5 changed positions give a single multi-position
                // notice, 4 give four notices.
                if (changedPos.Count > 4)
                    NotifyItemsChangedDetailedMultiPos("SETITEMS");
                else
                    OnItemsChangedDetailed(changedPos);
                OnItemsChanged();
            }

            return didChange;
        }

        /// <summary>
        /// Merges positions without removing any that are absent from newItems. Unlike SetItems, a
        /// replaced position does not inherit the old Calc fields, and virtual status plays no
        /// part.
        /// </summary>
        public bool AddItems(IEnumerable<MTTradePosition> newItems)
        {
            if (newItems == null || newItems.Count() == 0) return false;

            bool didChange = false;
            var changedItems = new TList<MTTradePosition>();
            lock (Items)
            {
                foreach (MTTradePosition newItem in newItems)
                {
                    var a = Items.FirstOrDefault(X => X.PositionID == newItem.PositionID);
                    if (a == null)
                    {
                        newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                        _removeEmptyItem(newItem.Symbol);
                        Items.Add(newItem);
                        didChange = true;
                        changedItems.Add(newItem);
                    }
                    else if (!a.SameAs(newItem))
                    {
                        didChange = true;
                        changedItems.Add(newItem);
                        int index = Items.IndexOf(a);
                        Items.RemoveAt(index);
                        newItem.RecID = a.RecID;
                        newItem.ItemID = a.ItemID;
                        newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                        Items.Insert(index, newItem);
                        changedItems.Add(newItem);
                    }
                }
            }

            if (didChange)
            {
                OnItemsChangedDetailed(changedItems);
                OnItemsChanged();
            }

            return didChange;
        }


        /// <summary>
        /// With AddOnlyIfNew, an existing PositionID is left untouched even when its fields differ.
        /// DoNotNotify keeps the list change but sends no notices. Returns whether the list
        /// changed.
        /// </summary>
        public bool AddItem(MTTradePosition newItem, bool AddOnlyIfNew, bool DoNotNotify = false)
        {
            if (newItem == null) return false;

            bool didChange = false;
            lock (Items)
            {
                var a = Items.FirstOrDefault(X => X.PositionID == newItem.PositionID);
                if (a == null)
                {
                    newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                    _removeEmptyItem(newItem.Symbol);
                    Items.Add(newItem);
                    didChange = true;
                }
                else if (!AddOnlyIfNew && !newItem.SameAs(a))
                {
                    didChange = true;
                    int index = Items.IndexOf(a);
                    Items.RemoveAt(index);
                    newItem.RecID = a.RecID;
                    newItem.ItemID = a.ItemID;
                    newItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                    Items.Insert(index, newItem);
                }
            }

            if (didChange && !DoNotNotify)
            {
                OnItemsChangedDetailed(newItem);
                OnItemsChanged();
            }

            return didChange;
        }


        // return true if item was removed
        public bool RemoveItem(string positionID, bool DoNotNotify = false)
        {
            bool didChange = false;
            TList<MTTradePosition> removed = null;

            lock (Items)
            {
                // Removed entries are collected only when notices will be sent, and every entry
                // with this PositionID is removed, not just the first.
                if (!DoNotNotify)
                    removed = (TList<MTTradePosition>)Items.FindAll(X => X.PositionID == positionID);
                didChange = 0 < Items.RemoveAll(X => X.PositionID == positionID);
            }

            if (didChange && !DoNotNotify)
            {
                OnItemsChangedDetailed(removed);
                OnItemsChanged();
            }

            return didChange;
        }

        /// <summary>
        /// Removes zero-quantity positions with this symbol whatever their PositionID. It takes no
        /// lock of its own, so callers must already hold the lock on Items, as every caller here
        /// does.
        /// </summary>
        private void _removeEmptyItem(string symbol)
        {
            Items.RemoveAll(X => X.QTY == 0 && X.Symbol == symbol);
        }


        public string SiteID
        {
            get;
            set;
        }
        public string AccountID
        {
            get;
            set;
        }
        public string AccountKey
        {
            get;
            set;
        }

        /// <summary>
        /// Raised only through _onItemsChangedDetailed; the OnItemsChanged methods in this class
        /// report to MTTradeManager.Current instead of raising it.
        /// </summary>
        public event ItemChangedDetailedEventHandler ItemsChangedDetailed;

        public void OnItemsChanged()
        {
            MTTradeManager.Current.NotifyItemsChanged(this);
        }

        public void _onItemsChanged()
        {
        }

        public void _onItemsChangedDetailed(ItemChangedDetailedArgs args)
        {
            ItemsChangedDetailed?.Invoke(this, args);
        }

        public void OnItemsChangedDetailed(MTTradePosition pos)
        {
            MTTradeManager.Current.NotifyItemsChangedDetailed(pos);
        }

        /// <summary>
        /// A null list is ignored; each position is reported separately, so a list of n positions
        /// sends n notices.
        /// </summary>
        public void OnItemsChangedDetailed(IEnumerable<MTTradePosition> itemList)
        {
            if (itemList == null) return;
            foreach (MTTradePosition pos in itemList)
                MTTradeManager.Current.NotifyItemsChangedDetailed(pos);
        }

        /// <summary>
        /// A blank update type sends nothing; otherwise one notice covers the whole account,
        /// identified by AccountKey.
        /// </summary>
        public void NotifyItemsChangedDetailedMultiPos(string updateType)
        {
            if (string.IsNullOrWhiteSpace(updateType)) return;
            MTTradeManager.Current.NotifyItemsChangedDetailedMultiPos(AccountKey, updateType);
        }

        /// <summary>
        /// Runs code under the same lock every member here takes, so a caller can combine several
        /// reads and writes without another thread changing Items in between. The lock is reentrant
        /// on one thread, so code may call this class's own methods.
        /// </summary>
        public void CallLocked(Action code)
        {
            lock (Items)
                code.Invoke();
        }

        public double UTCMidnightOffset { get; set; }

        #region IDisposable Support  
        private bool disposedValue = false;

        /// <summary>
        /// Disposes Items at most once; later calls do nothing, and a call with disposing false
        /// only marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Items.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }


    /// <summary>
    /// Broker-reported fields are serialized, while identity, timestamps and order-derived Calc
    /// fields carry JsonIgnore. A deserialized position therefore has no PositionID and gets a
    /// fresh RecID from its parameterless constructor.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("POS: Symbol={Symbol} QTY={QTY} Paid={Paid} PositionID={PositionID} ItemID={ItemID} AccountID={AccountID}")]
    public class MTTradePosition : IQuoteItem
    {
        /// <summary>
        /// Shared counter behind RecID; the Interlocked increment in the constructor gives each
        /// instance a distinct, increasing value even across threads.
        /// </summary>
        [JsonIgnore]
        private static long nextRecID = 0;

        [JsonIgnore]
        public long RecID { get; set; }
        [JsonIgnore]
        public bool ForceCalcCompleted { get; set; } = false;
        [JsonIgnore]
        public long LastUpdatedTicks { get; set; }
        public string SiteID { get; set; }
        public string AccountID { get; set; }
        [JsonIgnore]
        public string PositionID { get; set; }

        public AccountType AcctType { get; set; }
        public SymbolType SymbolType { get; set; }
        public string Symbol { get; set; }

        /// <summary>
        /// For cash, crypto and CFD positions the symbol is parsed with MTSymbolContract and that
        /// contract's Symbol is returned; other types return Symbol unchanged.
        /// </summary>
        [JsonIgnore]
        public string BaseAsset
        {
            get
            {
                switch (SymbolType)
                {
                    case SymbolType.Cash:
                    case SymbolType.Crypto:
                    case SymbolType.CFD:
                        return new MTSymbolContract(this.Symbol).Symbol;
                    default:
                        return Symbol;
                }
            }
        }

        public string Name { get; set; }
        public double QTY { get; set; }

        /// <summary>
        /// Falls back to CalcDayPaid when the broker value is 0 on a nonzero quantity; e.g.
        /// _brokerPaid 0, QTY 10 and CalcDayPaid 25.5 read as 25.5. Setting rounds to 10 decimal
        /// places.
        /// </summary>
        public double Paid
        {
            get
            {
                if (this._brokerPaid == 0 && this.QTY != 0)
                    return this.CalcDayPaid;
                else
                    return this._brokerPaid;
            }
            set
            {
                _brokerPaid = Math.Round(value, 10);
            }
        }

        // BrokerPaid may not update so use CalcDayPaid ..
        [JsonIgnore]
        public double _brokerPaid { get; set; }

        [DefaultValue(0.0)]
        public double RealizedGAIN { get; set; }

        [DefaultValue(0.0)]
        public bool IsShort { get; set; }

        [DefaultValue(0.0)]
        public double MaintRequirement { get; set; }

        /// <summary>
        /// A stored 0 reads as 1; e.g. _costMultiplier 0 with Paid 10 and QTY 5 gives a Cost of 50,
        /// not 0.
        /// </summary>
        private double _costMultiplier = 1;
        [DefaultValue(0.0)]
        public double CostMultiplier
        {
            get
            {
                if (this._costMultiplier == 0)
                    return 1;
                else
                    return this._costMultiplier;
            }
            set
            {
                _costMultiplier = value;
            }
        }

        [DefaultValue(null)]
        public string Currency { get; set; }








        #region DYNAMIC DATA COMPUTED FROM ORDERS ON ALL DAYS INCLUDING PAST DAYS

        [JsonIgnore]
        public int CalcPendingOrders { get; set; }

        [JsonIgnore]
        public double CalcCurrentQTY { get; set; }
        [JsonIgnore]
        public double CalcPendingQTY { get; set; }
        [JsonIgnore]
        public double CalcBoughtQTY { get; set; }
        [JsonIgnore]
        public double CalcSoldQTY { get; set; }
        [JsonIgnore]
        public double CalcDayStartQTY { get; set; }
        [JsonIgnore]
        public double CalcRealizedPL { get; set; }
        [JsonIgnore]
        public double CalcRealizedPLPerShare { get; set; }
        [JsonIgnore]
        public double CalcUnrealizedPL { get; set; }
        [JsonIgnore]
        public double CalcDayPaid { get; set; }
        #endregion








        #region DYNAMIC DATA COMPUTED FROM CURRENT DAY ORDERS

        [JsonIgnore]
        public DateTime CalcDayBaseTime => new DateTime(CalcDayBaseTimeTicks);

        [JsonIgnore]
        public long CalcDayBaseTimeTicks { get; set; }

        /// <summary>
        /// Overnight means a quantity is held now and some was already held at day start; e.g. QTY
        /// 50 with CalcDayStartQTY 20 is overnight, and a flat position never is.
        /// </summary>
        [JsonIgnore]
        public bool IsOvernight
        {
            get
            {
                if (QTY == 0) return false;
                if (CalcDayStartQTY != 0) return true;
                return false;
            }
        }

        /// <summary>
        /// Active needs a nonzero quantity plus some bought or sold quantity in the Calc fields; a
        /// flat position is never active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (QTY == 0)
                    return false;
                else if (CalcBoughtQTY != 0 || CalcSoldQTY != 0)
                    return true;

                return false;
            }
        }


        /// <summary>
        /// ForceCalcCompleted overrides the stored flag on reads, and setting CalcCompleted to
        /// false does not clear it.
        /// </summary>
        private bool _calcCompleted = false;
        [JsonIgnore]
        public bool CalcCompleted { get => _calcCompleted || ForceCalcCompleted; set => _calcCompleted = value; }


        #endregion

        /// <summary>
        /// The ID is computed from Symbol, or from Name when Symbol is blank; if both are blank,
        /// PositionID keeps its current value.
        /// </summary>
        public void GeneratePositionID()
        {
            if (!String.IsNullOrWhiteSpace(Symbol))
                PositionID = Hash.ComputeHash(Symbol, "MD5", posIDSalt);
            else if (!String.IsNullOrWhiteSpace(Name))
                PositionID = Hash.ComputeHash(Name, "MD5", posIDSalt);
        }

        private static readonly byte[] posIDSalt = new byte[] { 0 };

        /// <summary>
        /// Compares broker-reported fields only. Calc fields, RecID, ItemID, timestamps, IsVirtual
        /// and MaintRequirement are ignored, so an update differing only in those is not a change
        /// to the list methods. _brokerPaid is compared instead of Paid, so the CalcDayPaid
        /// fallback does not affect equality. target must not be null.
        /// </summary>
        public bool SameAs(MTTradePosition target)
        {
            if (this.SiteID != target.SiteID ||
                this.AccountID != target.AccountID ||
                this.PositionID != target.PositionID ||
                this.AcctType != target.AcctType ||
                this.SymbolType != target.SymbolType ||
                this.Symbol != target.Symbol ||
                this.Name != target.Name ||
                this.QTY != target.QTY ||
                this._brokerPaid != target._brokerPaid ||
                this.IsShort != target.IsShort ||
                this.RealizedGAIN != target.RealizedGAIN ||
                this.CostMultiplier != target.CostMultiplier ||
                this.Currency != target.Currency
                ) return false;
            return true;
        }

        /// <summary>
        /// A null string field adds 0 to the hash. Symbol is hashed twice, and RealizedGAIN is left
        /// out although SameAs checks it.
        /// </summary>
        public int GetSameAsHash()
        {
            int hc = 17;
            hc = (hc * 23) + (SiteID?.GetHashCode() ?? 0);
            hc = (hc * 23) + (AccountID?.GetHashCode() ?? 0);
            hc = (hc * 23) + (PositionID?.GetHashCode() ?? 0);
            hc = (hc * 23) + AcctType.GetHashCode();
            hc = (hc * 23) + SymbolType.GetHashCode();
            hc = (hc * 23) + (Symbol?.GetHashCode() ?? 0);
            hc = (hc * 23) + (Name?.GetHashCode() ?? 0);
            hc = (hc * 23) + (Symbol?.GetHashCode() ?? 0);
            hc = (hc * 23) + QTY.GetHashCode();
            hc = (hc * 23) + _brokerPaid.GetHashCode();
            hc = (hc * 23) + IsShort.GetHashCode();
            hc = (hc * 23) + CostMultiplier.GetHashCode();
            hc = (hc * 23) + (Currency?.GetHashCode() ?? 0);
            return hc;
        }

        /// <summary>
        /// Combines the same ten Calc fields that CopyCalcTo copies, starting from 17 and
        /// multiplying by 23 before each addition.
        /// </summary>
        public int GetComputedSameAsHash()
        {
            int hc = 17;
            hc = (hc * 23) + CalcCurrentQTY.GetHashCode();
            hc = (hc * 23) + CalcPendingOrders.GetHashCode();
            hc = (hc * 23) + CalcPendingQTY.GetHashCode();
            hc = (hc * 23) + CalcBoughtQTY.GetHashCode();
            hc = (hc * 23) + CalcSoldQTY.GetHashCode();
            hc = (hc * 23) + CalcDayStartQTY.GetHashCode();
            hc = (hc * 23) + CalcRealizedPL.GetHashCode();
            hc = (hc * 23) + CalcRealizedPLPerShare.GetHashCode();
            hc = (hc * 23) + CalcDayPaid.GetHashCode();
            hc = (hc * 23) + CalcDayBaseTimeTicks.GetHashCode();
            return hc;
        }

        public MTTradePosition Copy()
        {
            return this.DeepClone();
        }

        public void CopyCalcTo(MTTradePosition target)
        {
            target.CalcCurrentQTY = this.CalcCurrentQTY;
            target.CalcPendingOrders = this.CalcPendingOrders;
            target.CalcPendingQTY = this.CalcPendingQTY;
            target.CalcBoughtQTY = this.CalcBoughtQTY;
            target.CalcSoldQTY = this.CalcSoldQTY;
            target.CalcDayStartQTY = this.CalcDayStartQTY;
            target.CalcRealizedPL = this.CalcRealizedPL;
            target.CalcRealizedPLPerShare = this.CalcRealizedPLPerShare;
            target.CalcDayPaid = this.CalcDayPaid;
            target.CalcDayBaseTimeTicks = this.CalcDayBaseTimeTicks;
        }


        /// <summary>
        /// Created lazily on first read; a blank value clears it, so the next read creates a new
        /// one. The list methods copy it onto replacements, so a stored position keeps the same
        /// ItemID.
        /// </summary>
        private string _itemID = null;
        [JsonIgnore]
        public string ItemID
        {
            get
            {
                if (_itemID == null)
                    _itemID = MTUtil.GenerateShortID();
                return _itemID;
            }
            set
            {
                if (String.IsNullOrWhiteSpace(value)) _itemID = null;
                else _itemID = value;
            }
        }

        [JsonIgnore]
        public bool IsSeparator => false;
        /// <summary>
        /// Virtual positions survive SetItems even when absent from the snapshot or when the
        /// snapshot is empty.
        /// </summary>
        [JsonIgnore]
        public bool IsVirtual { get; set; } = false;

        public virtual double GetCost(ICostMult data)
        {
            return this.Cost;
        }

        /// <summary>
        /// Uses the symbol data's CostMultiplier, not this position's, and the price from
        /// GetCalcPrice, which is Last unless overridden; e.g. Last 12, QTY 3 and multiplier 100
        /// give 3600.
        /// </summary>
        public virtual double GetValue(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0)
                return 0;
            else
            {
                double price = GetCalcPrice(symbolData);
                return price * QTY * symbolData.CostMultiplier;
            }
        }

        public virtual double GetPrevCloseValue(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0)
                return 0;
            else
            {
                // A zero PrevClose falls back to Last; e.g. PrevClose 0, Last 8, QTY 2 and
                // multiplier 1 give 16.
                double price = symbolData.PrevClose == 0 ? symbolData.Last : symbolData.PrevClose;
                return price * QTY * symbolData.CostMultiplier;
            }
        }

        /// <summary>
        /// Uses Open with no fallback, so a zero Open gives a value of 0.
        /// </summary>
        public virtual double GetOpenValue(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0)
                return 0;
            else
                return symbolData.Open * QTY * symbolData.CostMultiplier;
        }

        protected virtual double GetCalcPrice(IMTExposedSymbolData symbolData)
        {
            return symbolData.Last;
        }

        /// <summary>
        /// Goes through Paid, so a zero broker price uses CalcDayPaid; e.g. Paid 20, QTY -5 and
        /// multiplier 1 give -100.
        /// </summary>
        public virtual double Cost => Paid * QTY * CostMultiplier;

        public MTTradePosition()
        {
            RecID = System.Threading.Interlocked.Increment(ref nextRecID);
        }

        public MTTradePosition(string siteID, string accountID)
            : this()
        {
            this.SiteID = siteID;
            this.AccountID = accountID;
        }

        public override string ToString()
        {
            return $"RecID={RecID}, Account={SiteID}:{AccountID}, ItemID={ItemID}, PosID={PositionID}, Symbol={Symbol}, Name={Name}, QTY={QTY}, IsShort={IsShort}, Paid={Paid}, Cost={Cost}, CostMult={CostMultiplier}";
        }
    }

    public class MTTradeTicketSettings
    {
        [JsonIgnore]
        public PRIRONOR.Shared.SymbolType SymbolType { get; set; }
        [JsonIgnore]
        public PRIRONOR.Shared.SymbolType SettingsSymbolType { get; set; }
        [JsonIgnore]
        public PRIRONOR.Shared.SymbolType CurrentSymbolType { get; set; }

        public TradeCommandType CommandType { get; set; }
        public OrderConditionalType ConditionalType { get; set; }
        public int ComplexOptMaxLegs { get; set; }

        public OrderAction Action { get; set; }
        public OrderType OrderType { get; set; }

        public OrderPriceType StopBasis { get; set; }
        public OrderPriceType TStopLimitBasis { get; set; }

        public bool AllowRouting { get; set; }
        public bool AllowAdHocRouting { get; set; }
        public SerializableDictionary<string, OrderTimeInForce> RoutingTIFs { get; set; }
        public SerializableDictionary<string, OrderType> RoutingOrderTypes { get; set; }
        public SerializableDictionary<string, OrderSpInstructions> RoutingSpInstructions { get; set; }

        public List<string> RoutingOptions = null;
        public int MaxTIFDays { get; set; } = 178;

        public bool AllowReversal { get; set; } = false;
        public bool AllowFractionalShares { get; set; } = false;

        public List<string> DisplaySizeRoutes { get; set; }
        public bool DisplaySizeEnabled => (DisplaySizeRoutes != null && DisplaySizeRoutes.Count > 0);
        /// <summary>
        /// A leg shows display size when routing is allowed and its Routing is listed, or when the
        /// first listed route is "ANY"; a null leg or an empty or null list gives false.
        /// </summary>
        public bool ShowDisplaySize(IOrderLeg leg)
        {
            if (leg == null) return false;
            bool res = (DisplaySizeRoutes != null && DisplaySizeRoutes.Count > 0);
            res = res && ((AllowRouting && DisplaySizeRoutes.Contains(leg.Routing)) || (DisplaySizeRoutes[0] == "ANY"));
            return res;
        }

        [JsonIgnore]
        public bool SupportsOptions { get; set; } = true;

        public OrderTimeInForce TIF { get; set; }
        public bool UseDateOnGTC { get; set; }

        public OrderSpInstructions SpInstructions { get; set; }

        private decimal _trailingParamInc = 0.01m;
        public decimal TrailingParamPercentInc { get => _trailingParamInc; set => _trailingParamInc = value; }

        /// <summary>
        /// Treats OrderTimeInForce as a bit set. A value that is fully enabled is returned as is;
        /// otherwise the first enabled fallback in the listed order wins, and the original value is
        /// returned when none is enabled. E.g. GTD_ext with only Day and GTC enabled returns GTC.
        /// </summary>
        public static OrderTimeInForce GetClosestTIF(OrderTimeInForce enabledValues, OrderTimeInForce value)
        {
            var newVal = value;
            if ((enabledValues & value) != value)
            {
                switch (value)
                {
                    case OrderTimeInForce.Day:
                        if ((enabledValues & OrderTimeInForce.GTC) != 0)
                            newVal = OrderTimeInForce.GTC;
                        break;
                    case OrderTimeInForce.GTC:
                        if ((enabledValues & OrderTimeInForce.Day) != 0)
                            newVal = OrderTimeInForce.Day;
                        break;
                    case OrderTimeInForce.Day_ext:
                        if ((enabledValues & OrderTimeInForce.Day) != 0)
                            newVal = OrderTimeInForce.Day;
                        else if ((enabledValues & OrderTimeInForce.GTC) != 0)
                            newVal = OrderTimeInForce.GTC;
                        break;
                    case OrderTimeInForce.GTC_ext:
                        if ((enabledValues & OrderTimeInForce.GTC) != 0) newVal = OrderTimeInForce.GTC;
                        else if ((enabledValues & OrderTimeInForce.Day_ext) != 0) newVal = OrderTimeInForce.Day_ext;
                        else if ((enabledValues & OrderTimeInForce.Day) != 0) newVal = OrderTimeInForce.Day;
                        break;
                    case OrderTimeInForce.GTD:
                        if ((enabledValues & OrderTimeInForce.GTC) != 0) newVal = OrderTimeInForce.GTC;
                        else if ((enabledValues & OrderTimeInForce.Day) != 0) newVal = OrderTimeInForce.Day;
                        break;
                    case OrderTimeInForce.GTD_ext:
                        if ((enabledValues & OrderTimeInForce.GTC_ext) != 0) newVal = OrderTimeInForce.GTC_ext;
                        else if ((enabledValues & OrderTimeInForce.GTD) != 0) newVal = OrderTimeInForce.GTD;
                        else if ((enabledValues & OrderTimeInForce.GTC) != 0) newVal = OrderTimeInForce.GTC;
                        else if ((enabledValues & OrderTimeInForce.Day_ext) != 0) newVal = OrderTimeInForce.Day_ext;
                        else if ((enabledValues & OrderTimeInForce.Day) != 0) newVal = OrderTimeInForce.Day;
                        break;
                    case OrderTimeInForce.AM:
                    case OrderTimeInForce.PM:
                        if ((enabledValues & OrderTimeInForce.Day_ext) != 0) newVal = OrderTimeInForce.Day_ext;
                        else if ((enabledValues & OrderTimeInForce.Day) != 0) newVal = OrderTimeInForce.Day;
                        break;
                    case OrderTimeInForce.MOC:
                    case OrderTimeInForce.IOC:
                    case OrderTimeInForce.Custom:
                        if ((enabledValues & OrderTimeInForce.Day) != 0) newVal = OrderTimeInForce.Day;
                        break;
                }
            }

            return newVal;
        }

    }
}
