/*
 * Presents the newest MaxTicks entries of a VirtualTicks collection as a window indexed from zero,
 * and through Update reports how many raw ticks arrived since the previous call.
 */
using System;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System.Linq;


namespace PRIRONOR.StoredData
{
    public class TickFilter
    {
        /// <summary>
        /// Default window size. A maxTicks of zero or less passed to the constructors keeps this
        /// value.
        /// </summary>
        protected int _maxTicks = 100000000;
        protected int PreviousCount = 0;
        protected VirtualTicks Ticks = null;

        /// <summary>
        /// Leaves Ticks unset, so a derived class using it must call InitializeBase before anything
        /// reads the collection.
        /// </summary>
        protected TickFilter() : base() { }
        public TickFilter(VirtualTicks ticks) : this(ticks, 0) { }
        public TickFilter(VirtualTicks ticks, int maxTicks)
        {
            InitializeBase(ticks, maxTicks);
            PreviousCount = ticks.Count;
        }


        protected void InitializeBase(VirtualTicks ticks, int maxTicks)
        {
            Ticks = ticks;
            if (maxTicks > 0)
                MaxTicks = maxTicks;
        }


        public virtual TickQuote this[int index]  // Property with 'this'.
        {
            get
            {
                // When the collection exceeds the window, positions shift past the oldest ticks:
                // with 150 ticks and MaxTicks 100, index 0 reads raw tick 50.
                if (Ticks.Count > MaxTicks)
                    index = Math.Min(Ticks.Count, Ticks.Count - MaxTicks + index);
                return Ticks[index]; 
            }
        }

        public virtual int GetTickIndex(int index)
        {
            if (Ticks.Count > MaxTicks)
                index = Ticks.Count - MaxTicks + index;
            return index = Math.Min(Ticks.Count, index); 
        }



        public virtual int Count
        {
            get { return Math.Min(Ticks.Count, MaxTicks); }
        }


        public virtual int MaxTicks
        {
            get { return _maxTicks; }
            set { _maxTicks = value; }
        }



        public virtual int Update(SymbolDataChangeType changeType)
        {
            // PreviousCount advances before the change type is checked, so after a reset the next
            // call counts only ticks added since this one.
            var ret = Ticks.Count - PreviousCount;
            PreviousCount = Ticks.Count;

            switch (changeType)
            {
                case SymbolDataChangeType.Recalculated:
                case SymbolDataChangeType.Reset:
                case SymbolDataChangeType.BarCountChanged:
                    return -1;
            }

            return ret;
        }


    }
}
