using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The spike filter: for each symbol a window follows, trades that jump away from the last
    /// accepted price (by more than the SPIKEFILTER_ settings allow) and come back within the
    /// allowed duration are marked Filtered in the stored ticks, so charts and raw data leave them
    /// out. A run that lasts longer than the allowed duration is a real move and is kept.
    /// Subscribers hear DataFiltered when ticks of their symbol were marked or cleared.
    /// </summary>
    public class MTSpikeFilterManager
    {
        private class SymbolState
        {
            public string Symbol;
            public SymbolData Data;
            public readonly List<EventHandler> Handlers = new List<EventHandler>();
            public bool DataSubscribed;
            public int NextTick;
            public double RefPrice;
            public long RefTime;
            public readonly List<int> Run = new List<int>();
            public long RunStart;
        }

        private readonly Dictionary<string, SymbolState> _symbols = new Dictionary<string, SymbolState>();
        private readonly object _lock = new object();
        private bool _enabled;

        public MTSpikeFilterManager()
        {
            _enabled = MTSettings.SPIKEFILTER_Enabled;
        }

        /// <summary>
        /// Turning the filter off clears the marks of every followed symbol; turning it on scans
        /// them again.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                List<SymbolState> states;
                lock (_lock) states = _symbols.Values.ToList();
                Task.Factory.StartNew(() =>
                {
                    foreach (SymbolState state in states)
                    {
                        lock (state)
                        {
                            state.NextTick = 0;
                            state.RefPrice = 0;
                            state.Run.Clear();
                            if (!_enabled) state.Data?.ClearFilterFlags();
                        }
                        if (_enabled) Scan(state); else Notify(state);
                    }
                }).LogExceptions("MTSpikeFilterManager.Enabled");
            }
        }

        /// <summary>
        /// Follows the symbol for the handler (with subscribeData the manager watches its stored
        /// data for new ticks) and scans the ticks already stored.
        /// </summary>
        public void Subscribe(MTSymbol symbol, EventHandler dataFiltered, bool subscribeData)
        {
            if (string.IsNullOrWhiteSpace(symbol?.Symbol)) return;
            SymbolState state;
            lock (_lock)
            {
                if (!_symbols.TryGetValue(symbol.Symbol, out state))
                {
                    state = new SymbolState() { Symbol = symbol.Symbol };
                    _symbols.Add(symbol.Symbol, state);
                }
                if (dataFiltered != null && !state.Handlers.Contains(dataFiltered)) state.Handlers.Add(dataFiltered);
                if (subscribeData && !state.DataSubscribed)
                {
                    state.Data = SData.Current.Subscribe(symbol.Symbol, SData.SubscribeType.DataChanged, SymbolData_DataChanged);
                    state.DataSubscribed = state.Data != null;
                }
                if (state.Data == null) state.Data = SData.Current.FindSymbolItem(symbol.Symbol, true);
            }
            if (_enabled) Task.Factory.StartNew(() => Scan(state)).LogExceptions("MTSpikeFilterManager.Subscribe");
        }

        /// <summary>
        /// Drops the handler; the symbol is no longer followed once no handler is left.
        /// </summary>
        public void Unsubscribe(MTSymbol symbol, EventHandler dataFiltered, bool subscribeData)
        {
            if (string.IsNullOrWhiteSpace(symbol?.Symbol)) return;
            lock (_lock)
            {
                SymbolState state;
                if (!_symbols.TryGetValue(symbol.Symbol, out state)) return;
                state.Handlers.Remove(dataFiltered);
                if (state.Handlers.Count > 0) return;
                if (state.DataSubscribed) SData.Current.Unsubscribe(symbol.Symbol, SData.SubscribeType.DataChanged, SymbolData_DataChanged);
                _symbols.Remove(symbol.Symbol);
            }
        }

        private void SymbolData_DataChanged(IMTData dataSource, EventArgs e)
        {
            if (!_enabled) return;
            SymbolData sd = dataSource as SymbolData;
            if (sd == null) return;
            SymbolState state;
            lock (_lock)
            {
                if (!_symbols.TryGetValue(sd.Symbol, out state)) return;
            }
            Scan(state);
        }

        /// <summary>
        /// Checks the ticks stored since the last scan.
        /// </summary>
        private void Scan(SymbolState state)
        {
            if (!_enabled || state.Data == null) return;
            if (MTUtil.ParseSymbolsToArray(MTSettings.SPIKEFILTER_ExcludedSymbols ?? "").Contains(state.Symbol)) return;
            bool filtered = false;
            lock (state)
            {
                SymbolData sd = state.Data;
                int count = sd.NumTicks;
                if (count <= state.NextTick) return;
                TickQuote[] ticks = sd.GetTicks(state.NextTick, count - 1);
                for (int k = 0; k < ticks.Length; k++)
                {
                    int index = state.NextTick + k;
                    TickQuote tick = ticks[k];
                    if (tick.IsDeleted || tick.IsFiltered || (tick.Flags & TickQuote.NonTickData) != 0 || tick.Price <= 0) continue;
                    filtered |= Check(state, sd, index, tick);
                }
                state.NextTick = count;
            }
            if (filtered) Notify(state);
        }

        /// <summary>
        /// One trade against the accepted price; true when a spike run was marked.
        /// </summary>
        private bool Check(SymbolState state, SymbolData sd, int index, TickQuote tick)
        {
            double price = tick.Price;
            long time = tick.QuoteTimeTicks;
            if (state.RefPrice <= 0 || price < MTSettings.SPIKEFILTER_MinPrice)
            {
                state.RefPrice = price;
                state.RefTime = time;
                return false;
            }

            if (IsSpike(state, sd, tick))
            {
                if (state.Run.Count == 0) state.RunStart = time;
                state.Run.Add(index);
                int maxTrades = MTSettings.SPIKEFILTER_MaxDurationTrades;
                long maxTime = MTSettings.SPIKEFILTER_MaxDurationTimeTicks;
                if ((maxTrades > 0 && state.Run.Count > maxTrades) || (maxTime > 0 && time - state.RunStart > maxTime))
                {
                    // Too long for a spike: the market moved, the new price stands.
                    state.Run.Clear();
                    state.RefPrice = price;
                    state.RefTime = time;
                }
                return false;
            }

            bool marked = false;
            if (state.Run.Count > 0)
            {
                foreach (int runIndex in state.Run) marked |= sd.FilterTicks(runIndex, runIndex);
                state.Run.Clear();
            }
            state.RefPrice = price;
            state.RefTime = time;
            return marked;
        }

        private static bool IsSpike(SymbolState state, SymbolData sd, TickQuote tick)
        {
            double price = tick.Price;
            double maxTime = MTSettings.SPIKEFILTER_MaxTimeFromPreviousQuote;
            if (maxTime > 0 && tick.QuoteTimeTicks - state.RefTime > maxTime * TimeSpan.TicksPerSecond) return false;

            double diff = Math.Abs(price - state.RefPrice);
            double pct = MTSettings.SPIKEFILTER_TriggerVariancePT;
            if (pct > 0 && diff / state.RefPrice * 100 > pct) return true;
            int varTicks = MTSettings.SPIKEFILTER_TriggerVarianceTicks;
            if (varTicks > 0 && sd.MinTickSize > 0 && diff > varTicks * sd.MinTickSize) return true;
            double fromBid = MTSettings.SPIKEFILTER_PTFromBid;
            if (fromBid > 0 && tick.Bid > 0 && price < tick.Bid * (1 - fromBid / 100)) return true;
            double fromAsk = MTSettings.SPIKEFILTER_PTFromAsk;
            if (fromAsk > 0 && tick.Ask > 0 && price > tick.Ask * (1 + fromAsk / 100)) return true;
            return false;
        }

        private static void Notify(SymbolState state)
        {
            EventHandler[] handlers;
            lock (state) handlers = state.Handlers.ToArray();
            foreach (EventHandler handler in handlers)
            {
                try
                {
                    handler(state.Data, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "MTSpikeFilterManager.Notify");
                }
            }
        }
    }
}
