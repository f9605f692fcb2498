/*
 * Holds a serializable key/value string pair with an expiry time. TTL is the current UTC time plus
 * TTLPeriod ticks, and it is set by ResetTTL.
 */
using System;

namespace PRIRONOR.Shared
{
    [Serializable]
    public class MTPayload
    {

        [System.Diagnostics.DebuggerStepThrough]
        public MTPayload()
            : this(null, null, 0)
        {

        }
        /// <summary>
        /// 864000000000 ticks is one day: 10,000,000 ticks per second times 86,400 seconds.
        /// </summary>
        private long _ttlPeriod = 864000000000 * 60;//60 days.
        [System.Diagnostics.DebuggerStepThrough]
        public MTPayload(string newKey, string newValue, long newTTLPeriod)
        {
            Key = newKey;
            Value = newValue;
            // A zero period keeps the 60-day default and skips ResetTTL, so the parameterless
            // constructor leaves TTL at DateTime's default until ResetTTL is called.
            if (newTTLPeriod != 0)
            {
                TTLPeriod = newTTLPeriod;
                ResetTTL();
            }
        }

        public string Key
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public Int64 TTLPeriod
        {
            get { return _ttlPeriod; }
            set { _ttlPeriod = value; }
        }

        private DateTime _ttl;
        public DateTime TTL
        {
            get { return _ttl; }
            set { _ttl = value; }
        }

        public void ResetTTL()
        {
            this.TTL = DateTime.UtcNow.AddTicks(_ttlPeriod);
        }


    }
}
