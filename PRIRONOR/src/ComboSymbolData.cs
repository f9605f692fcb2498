using System;
using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// The quote of a combination of legs: each leg's quote weighted by its signed quantity
    /// (bought positive, sold negative). The combination's bid is what selling it brings (bought
    /// legs at their bid, sold legs at their ask) and its ask what buying it costs (bought legs
    /// at their ask, sold legs at their bid), per unit of the smallest leg quantity. Subscribers
    /// of DataChanged hear of it on Notify.
    /// </summary>
    public class ComboSymbolData : IMTData
    {
        private class Leg
        {
            public double Qty;
            public SymbolData Data;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, Leg> _legs = new Dictionary<string, Leg>();

        public string Symbol { get { return "**COMBO**"; } }

        public event DataChangedHandler DataChanged;
        public event DataChangedHandler DataChangedSync;

        public void ClearSymbols()
        {
            lock (_lock) _legs.Clear();
        }

        /// <summary>Adds a leg, or sets the quantity and quote of a leg already there.</summary>
        public void AddUpdateBaseSymbol(string symbol, double qty, SymbolData data)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return;
            lock (_lock)
            {
                Leg leg;
                if (!_legs.TryGetValue(symbol, out leg)) _legs[symbol] = leg = new Leg();
                leg.Qty += qty;
                if (data != null) leg.Data = data;
            }
        }

        /// <summary>A leg's quote object came (or changed); legs not in the combination are ignored.</summary>
        public void UpdateBaseSymbol(string symbol, SymbolData data)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return;
            lock (_lock)
            {
                Leg leg;
                if (_legs.TryGetValue(symbol, out leg)) leg.Data = data;
            }
        }

        public double Bid { get { return Price(false); } }
        public double Ask { get { return Price(true); } }

        private double Price(bool buying)
        {
            lock (_lock)
            {
                if (_legs.Count == 0) return 0;
                double unit = double.MaxValue;
                double sum = 0;
                foreach (Leg leg in _legs.Values)
                {
                    if (leg.Data == null || leg.Qty == 0) continue;
                    unit = Math.Min(unit, Math.Abs(leg.Qty));
                    bool legBought = leg.Qty > 0;
                    double px = (legBought == buying) ? leg.Data.Ask : leg.Data.Bid;
                    sum += leg.Qty * px;
                }
                return unit == double.MaxValue ? 0 : sum / unit;
            }
        }

        public bool Notify()
        {
            DataChangedSync?.Invoke(this, EventArgs.Empty);
            DataChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
