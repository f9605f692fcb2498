using System;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// A click in the balances panel: either a balance line (Key and Value) or a currency with a
    /// percentage of its quantity (Currency, Quantity, Percent).
    /// </summary>
    public class BalalncePanelClickedEventArgs : EventArgs
    {
        public BalalncePanelClickedEventArgs(string key, double value)
        {
            Key = key;
            Value = value;
        }

        public BalalncePanelClickedEventArgs(string currency, double quantity, double percent)
        {
            Currency = currency;
            Quantity = quantity;
            Percent = percent;
        }

        public string Key { get; private set; }
        public double Value { get; private set; }
        public string Currency { get; private set; }
        public double Quantity { get; private set; }
        public double Percent { get; private set; }
    }
}
