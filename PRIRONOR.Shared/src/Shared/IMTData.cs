using System;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Raised by an IMTData source when its data changed.
    /// </summary>
    public delegate void DataChangedHandler(IMTData dataSource, EventArgs e);

    /// <summary>
    /// A source of quote data for one symbol.
    /// </summary>
    public interface IMTData
    {
        string Symbol { get; }

        event DataChangedHandler DataChanged;

        /// <summary>
        /// Raised on the notifying thread itself, for handlers that must see each change in order.
        /// </summary>
        event DataChangedHandler DataChangedSync;

        /// <summary>
        /// Raises DataChanged with the current data.
        /// </summary>
        bool Notify();
    }
}
