/*
 * Mutable per-series chart state: an offset, the next candle's start time, the last candle and
 * tick counters.
 */
namespace PRIRONOR.Charting
{
    internal class ChartDataObjectState
    {
        public int offset;
        public double NextCandleStart;
        public int LastUpdateNumTicks;
        public ChartCandle LastCandle;
        public int LastProcessedTick = 0;
    }
}
