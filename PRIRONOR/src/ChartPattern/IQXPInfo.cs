using System;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;

namespace PRIRONOR.ChartPattern
{
    /// <summary>
    /// Marked Serializable, so renaming or reordering fields changes how stored copies are read.
    /// </summary>
    [Serializable()]
    public struct IQXPInfo
    {
        public string Symbol;

        public double Last;      // last price
        public double Bid;      // last bid price
        public double Ask;      // last ask price
        /// <summary>
        /// Change is Last minus the previous close; for example 52.00 - 50.00 gives 2.00.
        /// </summary>
        public double Change;   // Last - PreviousClose
        /// <summary>
        /// ChangePT is Change divided by the previous close, so 2.00 / 50.00 gives 0.04 as a
        /// fraction.
        /// </summary>
        public double ChangePT; // Change / PreviousClose

        public double LastVol;      // the last non-zero volume change
        public double TotVolume;    // the total volume since market opened

        public char TickType;       // raw tick type code

        public double High;
        public double Low;

        public DateTime Timestamp;
    }
}
