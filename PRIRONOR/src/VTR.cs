using PRIRONOR.Trading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR
{
    /// <summary>
    /// The order capsules a trading window (chart or DOM) shows: the order and fill capsules, the position
    /// capsules, and the capsules lately taken off (Lingerers) whose places are kept for a while so a
    /// capsule that comes back for the same order shows where it was.
    /// </summary>
    public class VTR
    {
        public List<TradeCapsule> TradeCapsuleList = new List<TradeCapsule>();
        public List<PosCapsule> PosCapsuleList = new List<PosCapsule>();
        public LingererList Lingerers = new LingererList();

        /// <summary>False after any change of the list; drawing needs it sorted by price.</summary>
        public bool TradeCapsuleListSorted = false;

        /// <summary>Adds the capsule unless the list holds it already, then sorts the list if asked.</summary>
        public void AddTradeCap(TradeCapsule cap, bool Sort = true)
        {
            if (cap == null) return;
            if (!TradeCapsuleList.Contains(cap))
            {
                TradeCapsuleList.Add(cap);
                TradeCapsuleListSorted = false;
            }
            if (Sort) SortTradeCapsuleList();
        }

        public void RemoveTradeCap(int index)
        {
            if (index < 0 || index >= TradeCapsuleList.Count) return;
            TradeCapsuleList.RemoveAt(index);
            TradeCapsuleListSorted = false;
        }

        public void ClearTradeCaps()
        {
            TradeCapsuleList.Clear();
            TradeCapsuleListSorted = false;
        }

        public TradeCapsule GetCapByID(int UniqueID)
        {
            return TradeCapsuleList.Find(a => a.UniqueID == UniqueID);
        }

        /// <summary>
        /// Sorts the capsules by screen price, highest first, which is the order they stack in when drawn.
        /// An already sorted list is left alone unless Force is set.
        /// </summary>
        public void SortTradeCapsuleList(bool Force = false)
        {
            if (TradeCapsuleListSorted && !Force) return;
            // A stable sort keeps capsules of equal price in the order they came.
            var sorted = TradeCapsuleList.OrderByDescending(a => a.PositionPrice).ToList();
            TradeCapsuleList.Clear();
            TradeCapsuleList.AddRange(sorted);
            TradeCapsuleListSorted = true;
        }

        /// <summary>
        /// The index of the capsule of an order sent from here and not yet confirmed, found by the order's
        /// ID or the client order ID it was sent with; -1 if none.
        /// </summary>
        public int TradeCapsuleFindPending(string OrderID, string ClientOrderID)
        {
            return TradeCapsuleList.FindIndex(a => (a.PendingTransmit || a.PendingModify) &&
                ((!string.IsNullOrEmpty(ClientOrderID) && a.SubmitOrder != null && a.SubmitOrder.ClientOrderID == ClientOrderID) ||
                 (!string.IsNullOrEmpty(OrderID) && a.OrderID == OrderID)));
        }

        private static MTTradeTransaction RootOf(TradeCapsule cap)
        {
            return cap?.TheTransaction?.RootOrder;
        }

        /// <summary>True when both capsules belong to one conditional order (the same root order).</summary>
        public bool SameConditionalOrder(TradeCapsule a, TradeCapsule b)
        {
            if (a == null || b == null) return false;
            MTTradeTransaction ra = RootOf(a), rb = RootOf(b);
            if (ra == null || rb == null) return false;
            if (!a.TheTransaction.IsConditional && !b.TheTransaction.IsConditional) return false;
            return ReferenceEquals(ra, rb) || (!string.IsNullOrEmpty(ra.OrderID) && ra.OrderID == rb.OrderID);
        }

        /// <summary>The capsule of the root order of the capsule's conditional order, or null if none is shown.</summary>
        public TradeCapsule FindRootCapsule(TradeCapsule cap)
        {
            MTTradeTransaction root = RootOf(cap);
            if (root == null || ReferenceEquals(root, cap.TheTransaction)) return null;
            return TradeCapsuleList.Find(a => a.TheTransaction != null &&
                (ReferenceEquals(a.TheTransaction, root) || (!string.IsNullOrEmpty(root.OrderID) && a.TheTransaction.OrderID == root.OrderID)));
        }

        /// <summary>Takes off the capsule and every capsule of the same conditional order (its targets and stops).</summary>
        public void RemoveSetOfCapsules(TradeCapsule cap)
        {
            if (cap == null) return;
            if (TradeCapsuleList.RemoveAll(a => a == cap || SameConditionalOrder(cap, a)) > 0)
                TradeCapsuleListSorted = false;
        }

        //========================================================================================
        /// <summary>
        /// Capsules lately taken off a window. Each stays for a number of refreshes, keeping the place it
        /// was drawn at, so that a capsule shown again for the same order takes that place.
        /// </summary>
        public class LingererList
        {
            /// <summary>Refreshes a capsule lingers before it is forgotten.</summary>
            public const int MaxRefreshes = 10;

            private class Lingerer
            {
                public TradeCapsule Cap;
                public int Refreshes;
            }

            private readonly List<Lingerer> _items = new List<Lingerer>();

            public int Count { get { lock (_items) return _items.Count; } }

            public void Add(TradeCapsule cap)
            {
                if (cap == null) return;
                lock (_items)
                {
                    _items.RemoveAll(a => a.Cap == cap);
                    _items.Add(new Lingerer { Cap = cap });
                }
            }

            public void Clear()
            {
                lock (_items) _items.Clear();
            }

            /// <summary>
            /// Finds a lingering capsule of the same order as cap, takes it off and gives its X position
            /// (time) and pixel position; 0 and 0 when there is none.
            /// </summary>
            public void FindAndRemoveXPos(TradeCapsule cap, out long xCreation, out int xPos)
            {
                xCreation = 0;
                xPos = 0;
                if (cap == null || string.IsNullOrEmpty(cap.OrderID)) return;
                lock (_items)
                {
                    int i = _items.FindIndex(a => a.Cap.OrderID == cap.OrderID);
                    if (i < 0) return;
                    xCreation = _items[i].Cap.XPos;
                    xPos = _items[i].Cap.XPixPos;
                    _items.RemoveAt(i);
                }
            }

            /// <summary>Counts one refresh for every lingering capsule and forgets those that have lingered long enough.</summary>
            public void AdvanceRefresh()
            {
                lock (_items)
                {
                    foreach (var l in _items) l.Refreshes++;
                    _items.RemoveAll(a => a.Refreshes > MaxRefreshes);
                }
            }
        }
    }
}
