/*
 * Position capsule whose price and direction are read from its attached trading position; it also
 * holds rectangles and flags for its pill and close areas.
 */
using System.Drawing;

namespace PRIRONOR
{
    public class PosCapsule : ChartTradingCapsule
    {
        public double Price
        {
            get { return Position.Paid; }
        }
        public bool IsShort
        {
            get { return Position.IsShort; }
        }

        public string ID;

        /// <summary>
        /// Price and IsShort throw until this field, which starts null, is assigned.
        /// </summary>
        public PRIRONOR.Trading.MTTradePosition Position = null;

        public Rectangle RPill;
        public Rectangle RPillInflated;
        public Rectangle RClose;
        public bool HoverClose;
        public bool UnTouched;

        public Rectangle RFilled;

        public PosCapsule()
        {
        }
    }
}
