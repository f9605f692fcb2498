/*
 * Base type for chart capsules, holding a horizontal position as a long and as an int pixel value,
 * plus a drawn flag.
 */
namespace PRIRONOR
{
    public class ChartTradingCapsule
    {
        public long XPos
        {
            get { return _XPos; }
            set { _XPos = value; }
        }

        public bool IsTradeCapsule { get { return this is TradeCapsule; } }

        private long _XPos = 0;
        public int XPixPos { get; set; } = 0;

        public bool BeenDrawn = false;

        public ChartTradingCapsule()
        {
        }
    }
}
