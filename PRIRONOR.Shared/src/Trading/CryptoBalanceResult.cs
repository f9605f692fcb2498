/*
 * A plain holder for one currency's balance, with Total, Available and Hold amounts set either
 * through the chained constructors or directly through the public setters.
 */
namespace PRIRONOR.Trading
{
    /// <summary>
    /// Holds response from a Balance account call
    /// </summary>
    public class CryptoBalanceResult
    {
        public CryptoBalanceResult()
        {
        }

        public CryptoBalanceResult(string _currency)
            : this()
        {
            Currency = _currency;
        }

        /// <summary>
        /// Chains to the currency constructor, then copies the three amounts as given; nothing
        /// checks that Total equals Available plus Hold.
        /// </summary>
        public CryptoBalanceResult(string _currency, double _total, double _available, double _hold)
            : this(_currency)
        {
            Total = _total;
            Available = _available;
            Hold = _hold;
        }

        public string Currency { get; set; }
        public double Total { get; set; }
        public double Available { get; set; }
        public double Hold { get; set; }
    }
}
