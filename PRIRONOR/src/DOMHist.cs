using System;
using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// The volume traded at each price of one symbol (the DOM's price/volume column). Volumes are
    /// kept per raw price as they come in (Add) and summed per ladder row once the row step
    /// (TickInc) is known (FromRawToTick). A streamer fills one from a price/volume backfill and
    /// hands it on through the notify manager (Streamer.SetDOMHist); the DOM window adds the
    /// trades it sees itself. TF, when set, is the period the histogram covers: on its rollover
    /// the DOM backfills again.
    /// </summary>
    public class DOMHist : IMTData
    {
        private readonly object _lock = new object();
        private readonly Dictionary<double, double> _raw = new Dictionary<double, double>();
        private readonly Dictionary<long, double> _ticks = new Dictionary<long, double>();
        private double _tickInc = 0;

        public DOMHist(string symbol)
        {
            Symbol = symbol;
        }

        public DOMHist(string symbol, TimeFrame tf) : this(symbol)
        {
            TF = tf;
        }

        public string Symbol { get; private set; }

        /// <summary>The period the histogram covers, or null.</summary>
        public TimeFrame TF { get; set; }

        /// <summary>The largest volume of one ladder row (0 until FromRawToTick has run).</summary>
        public double MaxVolume { get; private set; }

        /// <summary>All the volume added.</summary>
        public double TotalVolume { get; private set; }

        /// <summary>
        /// The price step of a ladder row; setting another step sums the rows again. 0 means not
        /// known yet.
        /// </summary>
        public double TickInc
        {
            get { return _tickInc; }
            set
            {
                lock (_lock)
                {
                    if (_tickInc == value) return;
                    _tickInc = value;
                }
                FromRawToTick();
            }
        }

        /// <summary>
        /// Adds volume traded at a price; it goes into its ladder row at once when the step is
        /// known. With notify the subscribers are told (a caller that redraws itself passes false).
        /// </summary>
        public void Add(double price, double volume, bool notify = true)
        {
            if (volume <= 0 || price <= 0) return;
            lock (_lock)
            {
                double v;
                _raw.TryGetValue(price, out v);
                _raw[price] = v + volume;
                TotalVolume += volume;
                if (_tickInc > 0)
                    AddToTick(price, volume);
            }
            if (notify) Notify();
        }

        /// <summary>
        /// Sums the raw volumes into ladder rows of TickInc and finds the largest row.
        /// </summary>
        public void FromRawToTick()
        {
            lock (_lock)
            {
                _ticks.Clear();
                MaxVolume = 0;
                if (_tickInc <= 0) return;
                foreach (var kv in _raw)
                    AddToTick(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// The volume of the ladder row starting at price (0 when none, or before FromRawToTick).
        /// </summary>
        public double GetPriceVolume(double price)
        {
            lock (_lock)
            {
                if (_tickInc <= 0) return 0;
                double v;
                return _ticks.TryGetValue(TickKey(price), out v) ? v : 0;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _raw.Clear();
                _ticks.Clear();
                MaxVolume = 0;
                TotalVolume = 0;
            }
        }

        private long TickKey(double price)
        {
            // The small nudge keeps a price like 10.2499999999 in the 10.25 row.
            return (long)Math.Floor(price / _tickInc + 1e-06);
        }

        private void AddToTick(double price, double volume)
        {
            long key = TickKey(price);
            double v;
            _ticks.TryGetValue(key, out v);
            v += volume;
            _ticks[key] = v;
            if (v > MaxVolume) MaxVolume = v;
        }

        public event DataChangedHandler DataChanged;
        public event DataChangedHandler DataChangedSync;

        public bool Notify()
        {
            DataChangedSync?.Invoke(this, EventArgs.Empty);
            DataChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
