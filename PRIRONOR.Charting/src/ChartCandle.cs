using System;

namespace PRIRONOR.Charting
{
    [Serializable]
    public struct ChartCandle
        {
        public int candlenum; // starts at 0
        public bool IsFirstInOffset;  // All RPR and Heikin-Ashi *_ indicator values that have any history (like "jaw" in Gator-Oson) are iffy until the 2nd candle (or the first in the next offset). This value tells when those candles are valid.
        public double Open;
        public double High;
        public double Low;
        public double Close;  // Only set when candle is completed. Val_Last is used for realtime
        public double PreHAClose; // Only used to calc HeikinAshi
        public double Boxsize;

        public bool PFDual;
        public double Volume;
        public int StartTick;
        public int FirstCandleTick;
        public int LastCandleTick;
        public long Timestamp;
        public long TimestampEnd;
        public long OrigTimestamp;
        public long OrigTimestampEnd;
        public int NumTicks;

        /// <summary>
        /// Negates prices so the chart reads upside down; High and Low swap so that High stays the
        /// larger value.
        /// </summary>
        public void Invert()
            {
            Open = -Open;
            double temp = High;
            High = -Low;
            Low = -temp;
            Close = -Close;
            }
        public DateTime DTTimeStamp
            {
            get
                {
                // Milliseconds are multiplied by 10000 to get 100-nanosecond ticks; for example
                // 1000 becomes 10000000 ticks, which is one second.
                return new DateTime(Timestamp*10000);
                }
            }
        public DateTime DTTimeStampEnd
            {
            get
                {
                return new DateTime(TimestampEnd * 10000);
                }
            }
        public DateTime DTOrigTimeStamp
            {
            get
                {
                // OrigTimestamp is already in ticks, so it is passed on unscaled.
                return new DateTime(OrigTimestamp);
                }
            }
        public DateTime DTOrigTimeStampEnd
            {
            get
                {
                return new DateTime(OrigTimestampEnd);
                }
            }
        }
}
