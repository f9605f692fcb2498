/*
 * Relays order-fill callbacks for one account key to its own OrderFilled subscribers; with none
 * subscribed, nothing happens.
 */
namespace PRIRONOR.Trading
{
    class FillSubRec
    {
        public string AccountKey;
        public event MTOrderFillEventHandler OrderFilled;

        public FillSubRec(string key)
        {
            AccountKey = key;
        }

        public void OnOrderFilled(object sender, OrderFilledEventArgs args)
        {
            OrderFilled?.Invoke(sender, args);
        }
    }
}
