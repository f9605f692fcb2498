/*
 * A simulated order that turns offset settings into concrete limit and stop prices from a base
 * price. The price type of each side picks a percent offset, a point offset or a fixed value; an
 * optional adjust callback then reshapes the result and negatives are clamped to zero. SetPrices
 * writes both prices and lets each fill in for the other when it comes out zero.
 */
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    public class MTFakeTradeTransaction : MTTradeTransaction
    {
        public delegate double AdjustPriceHadler(double value, int AdjustUpDown = 0, double inc = double.MinValue);

        public MTFakeTradeTransaction Root;
        public MTFakeTradeTransaction Main;
        public double LimitOffsetValue = 0;
        public double StopOffsetValue = 0;
        public OrderPriceType StopPriceType = OrderPriceType.None;
        public bool BeingPlaced = true;

        /// <summary>
        /// Root and Main both start as the given root; the cost multiplier is copied from the root
        /// when there is one, otherwise taken from costMult only when it is nonzero.
        /// </summary>
        public MTFakeTradeTransaction(MTFakeTradeTransaction _root, double costMult = 0)
        {
            Root = _root;
            Main = _root;
            RecID = GetNewRecID();
            if (_root != null)
                CostMultiplier = _root.CostMultiplier;
            else
                if (costMult != 0)
                    CostMultiplier = costMult;
        }

        /// <summary>
        /// Remaining quantity is the whole quantity here, and setting it overwrites QTY.
        /// </summary>
        public override double RemainingQTY { get => QTY; set => QTY = value; }

        public OrderPriceType LimitPriceType { get; set; } = OrderPriceType.None;

        public double GetLimitPrice(double baseprice, AdjustPriceHadler _adjustPriceFunc)
        {
            var ll = 0.0;

            switch (LimitPriceType)
            {
                case OrderPriceType.OffsetPercent:
                    // Example: baseprice 50 with offset 2 gives 50 * 102 / 100 = 51; a negative
                    // offset lowers the price.
                    ll = (baseprice * (100 + LimitOffsetValue) / 100);
                    break;

                case OrderPriceType.OffsetPoints:
                    ll = (baseprice + LimitOffsetValue);
                    break;

                default:
                    ll = LimitPrice;
                    break;
            }
            // The callback gets only the price, so its AdjustUpDown and inc parameters take their
            // defaults, 0 and double.MinValue.
            if (_adjustPriceFunc != null)
                ll = _adjustPriceFunc(ll);
            if (ll < 0) ll = 0;
            return ll;
        }

        public double GetStopPrice(double baseprice, AdjustPriceHadler _adjustPriceFunc)
        {
            double ll;

            switch (StopPriceType)
            {
                case OrderPriceType.OffsetPercent:
                    ll = (baseprice * (100 + StopOffsetValue) / 100);
                    break;

                case OrderPriceType.OffsetPoints:
                    ll = (baseprice + StopOffsetValue);
                    break;

                default:
                    ll = StopOffsetValue;
                    break;
            }
            if (_adjustPriceFunc != null)
                ll = _adjustPriceFunc(ll);
            if (ll < 0) ll = 0;
            return ll;
        }

        public void SetPrices(double baseprice, AdjustPriceHadler _adjustPriceFunc)
        {
            LimitPrice = GetLimitPrice(baseprice, _adjustPriceFunc);

            StopPrice = GetStopPrice(baseprice, _adjustPriceFunc);
            // Order matters: stop is filled from limit first, then limit from the possibly updated
            // stop. With limit 0 and stop 10 both end at 10; if either is nonzero both end
            // nonzero, and if both are zero both stay zero.
            StopPrice = StopPrice == 0 ? LimitPrice : StopPrice;
            LimitPrice = LimitPrice == 0 ? StopPrice : LimitPrice;
        }
    }
}
