/*
 * Keeps recently seen trade capsules for a short while so that a later update of the same order
 * can get back its chart position. Add stores an entry at the front of the list, and
 * AdvanceRefresh ages every entry and drops it after more than ten refreshes. The two finders look
 * entries up first by order ID, then by client order ID and, for removal only, by price.
 */
using System.Collections.Generic;

using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using static PRIRONOR.ChartWindow;
using System.Runtime.CompilerServices;


namespace PRIRONOR
{
    internal class TradeLingerItem
    {
        public TradeCapsule Cap;
        public int Refreshes;

        public TradeLingerItem(TradeCapsule C)
        {
            Cap = C.Copy();
            Refreshes = 0;
        }
    }

    internal class TradeLingerManager
    {
        private List<TradeLingerItem> Linger = new List<TradeLingerItem>();

        public void Add(TradeCapsule C)
        {
            TradeLingerItem TLI = new TradeLingerItem(C);
            // The newest entry sits at index 0, so FindIndex always returns the most recent match.
            Linger.Insert(0, TLI);
        }

        public void Clear()
        {
            Linger.Clear();
        }

        public void AdvanceRefresh()
        {
            // Walking backwards keeps RemoveAt from shifting entries that are not yet visited; an
            // entry lasts through ten calls and is dropped on the eleventh.
            for (int X = Linger.Count - 1; X >= 0; X--)
            {
                Linger[X].Refreshes++;
                if (Linger[X].Refreshes > 10)
                    Linger.RemoveAt(X);
            }
        }

        public TradeCapsule FindByOrderID(string OrderID, string ClientOrderID)
        {
            int Index = Linger.FindIndex(a => a.Cap.OrderID == OrderID); // Check OrderID
            // When ClientOrderID is null, only the order ID search runs.
            if (Index == -1 && ClientOrderID != null) // Check ClientOrderID
                Index = Linger.FindIndex(a => a.Cap.TheTransaction != null && a.Cap.TheTransaction.ClientOrderID == ClientOrderID);

            if (Index == -1)
                return null;
            // The entry is left in the list and can be found again until it ages out.
            return Linger[Index].Cap.Copy();
        }

        /// <summary>
        /// Tries order ID, then client order ID, then price and quantity, then price alone; the
        /// price searches run only when the capsule has a transaction. Both outputs stay zero when
        /// nothing matches, and a matched entry is removed so it cannot be matched twice.
        /// </summary>
        public void FindAndRemoveXPos(TradeCapsule C, out long XPos, out int XPixPos)
        {
            XPos = 0;
            XPixPos = 0;

            int Index = Linger.FindIndex(a => a.Cap.OrderID == C.OrderID); // Check OrderID
            if (Index == -1 && C.TheTransaction != null && C.TheTransaction.ClientOrderID != null)  // Check ClientOrderID
                Index = Linger.FindIndex(a => a.Cap.TheTransaction != null && a.Cap.TheTransaction.ClientOrderID == C.TheTransaction.ClientOrderID);
            if (Index == -1 && C.TheTransaction != null) // Check Price and Qty
                Index = Linger.FindIndex(a => MTUtil.SameDouble(a.Cap.Price, C.Price) && MTUtil.SameDouble(a.Cap.Qty, C.Qty));
            if (Index == -1 && C.TheTransaction != null) // Check Price only
                Index = Linger.FindIndex(a => MTUtil.SameDouble(a.Cap.Price, C.Price));

            if (Index != -1)
            {
                XPos = Linger[Index].Cap.XPos;
                XPixPos = Linger[Index].Cap.XPixPos;
                Linger.RemoveAt(Index);
            }    
        }
    }
}
