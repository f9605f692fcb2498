/*
 * Holds one bracket tier: a tick count, a quantity and a released quantity, each a plain get/set
 * property with no validation, so any value, negative included, is stored unchanged.
 */
namespace com.prideren.rapi
{
    public class BracketTier
    {
        private int PRI_iTicks;
        private int PRI_iQty;
        private int PRI_iQtyReleased;

        public int Qty
        {
            get { return PRI_iQty; }
            set { PRI_iQty = value; }
        }
        public int QtyReleased
        {
            get { return PRI_iQtyReleased; }
            set { PRI_iQtyReleased = value; }
        }
        public int Ticks
        {
            get { return PRI_iTicks; }
            set{ PRI_iTicks = value; }
        }
    }
}
