/*
 * Holds one fill of a trade transaction (ID, quantity, price and time) as a serializable value
 * type with value-based equality, so two fills with identical fields compare equal and hash alike
 * in collections.
 */
using System;

namespace PRIRONOR.Trading
{
    [Serializable]
    public class MTTradeTransactionsFill
    {
        public string FillID { get; set; }
        public double QTY { get; set; }
        public double Price { get; set; }
        public DateTime FillDT { get; set; }
        public override string ToString()
        {
            return string.Format("FillID={0}, QTY={1}, Price={2}, FillDT={3};", FillID, QTY, Price, FillDT);
        }
        /// <summary>
        /// Quantity and price are compared with exact double equality, so values that differ by
        /// rounding (0.1 + 0.2 against 0.3) make the fills unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MTTradeTransactionsFill other = obj as MTTradeTransactionsFill;
            if (other != null)
            {
                return this.FillID == other.FillID
                    && this.QTY == other.QTY
                    && this.Price == other.Price
                    && this.FillDT == other.FillDT;
            }
            return false;
        }
        public override int GetHashCode()
        {
            int h = 17;
            // A null FillID hashes as the empty string, so two fills with null IDs get the same
            // hash, matching Equals, which treats them as equal.
            h = h * 23 + (FillID ?? "").GetHashCode();
            h = h * 23 + QTY.GetHashCode();
            h = h * 23 + Price.GetHashCode();
            h = h * 23 + FillDT.GetHashCode();
            return h;
        }
    }
}
