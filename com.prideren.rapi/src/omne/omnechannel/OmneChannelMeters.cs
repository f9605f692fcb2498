/*
 * Counts one channel's traffic. Plain counters only grow by the increment calls, and the four
 * largest-size fields hold whatever their setters last stored. Two sets combine through
 * accumulate, which sums the counts and keeps the bigger of each largest size. The copy
 * constructor builds a snapshot from reset followed by accumulate, then copies the maxima and the
 * creation time exactly. reset zeroes a set so it can start a new interval, and
 * OMelapsedSinceCreation measures time from the creation clock that reset restarts.
 */
using System;

namespace com.prideren.omne.omnechannel
{
    /// <summary>
    /// Traffic counters of one channel: bytes, logical reads and writes, messages by kind and the
    /// largest sizes seen. A channel keeps one set per interval and one for its lifetime.
    /// </summary>
    internal class OmneChannelMeters
    {
        /// <summary>
        /// Set from the local clock when the object is built. reset moves it to now, and the copy
        /// constructor takes the source's value, so the snapshot reports the same elapsed time as
        /// its source.
        /// </summary>
        private DateTime PRI_oCreated = DateTime.Now;
        private long PRI_lBytesRecv;
        private long PRI_lBytesSent;
        private long PRI_lLogicalReads;
        private long PRI_lLogicalWrites;
        private long PRI_lElseRcvd;
        private long PRI_lElseSent;
        private long PRI_lEmptyRcvd;
        private long PRI_lEmptySent;
        private long PRI_lImplicitRqsRcvd;
        private long PRI_lImplicitRqsSent;
        private long PRI_lMsgsRcvd;
        private long PRI_lMsgsSent;
        private long PRI_lRpsRcvd;
        private long PRI_lRpsSent;
        private long PRI_lRqsRcvd;
        private long PRI_lRqsSent;
        /// <summary>
        /// The four largest-size fields are compared only in accumulate. Their setters overwrite
        /// without comparing, so a caller that wants a running maximum must check the old value
        /// before setting a new one.
        /// </summary>
        private long PRI_lLargestLogicalRcvd;
        private long PRI_lLargestLogicalSent;
        private long PRI_lLargestMsgRcvd;
        private long PRI_lLargestMsgSent;

        public OmneChannelMeters()
        {
        }

        /// <summary>
        /// A snapshot of another set, creation time included.
        /// </summary>
        public OmneChannelMeters(OmneChannelMeters oMeters)
        {
            // For a new object, reset leaves every count at zero, and accumulate then adds the
            // source's counts to those zeros, which copies them. The source must not be null:
            // accumulate would ignore it, but reading its fields below throws
            // NullReferenceException.
            reset();
            accumulate(oMeters);
            // After reset these are zero, and Math.Max against zero would lose a negative stored
            // value. Assigning them directly keeps the copy exact.
            PRI_lLargestLogicalRcvd = oMeters.PRI_lLargestLogicalRcvd;
            PRI_lLargestLogicalSent = oMeters.PRI_lLargestLogicalSent;
            PRI_lLargestMsgRcvd = oMeters.PRI_lLargestMsgRcvd;
            PRI_lLargestMsgSent = oMeters.PRI_lLargestMsgSent;
            // Overwrites the clock reset just set, so elapsed time is counted from the source's
            // creation and not from the snapshot.
            PRI_oCreated = oMeters.PRI_oCreated;
        }

        /// <summary>
        /// Seconds since the meters were created or last reset.
        /// </summary>
        public double OMelapsedSinceCreation()
        {
            // Example: created at 10:00:00.0 and called at 10:01:30.5, this returns 90.5.
            return (DateTime.Now - PRI_oCreated).TotalSeconds;
        }

        public long OMgetBytesRecv() { return PRI_lBytesRecv; }
        public long OMgetBytesSent() { return PRI_lBytesSent; }
        public long OMgetLogicalReads() { return PRI_lLogicalReads; }
        public long OMgetLogicalWrites() { return PRI_lLogicalWrites; }
        /// <summary>
        /// Adds lBytes exactly as given, so a negative value lowers the total. The logical read and
        /// write counters below go up by one per call instead.
        /// </summary>
        public void OMincBytesRecv(long lBytes) { PRI_lBytesRecv += lBytes; }
        public void OMincBytesSent(long lBytes) { PRI_lBytesSent += lBytes; }
        public void OMincLogicalReads() { PRI_lLogicalReads++; }
        public void OMincLogicalWrites() { PRI_lLogicalWrites++; }
        public long OMgetLargestLogicalRcvd() { return PRI_lLargestLogicalRcvd; }
        public long OMgetLargestLogicalSent() { return PRI_lLargestLogicalSent; }
        public void OMsetLargestLogicalRcvd(long lLen) { PRI_lLargestLogicalRcvd = lLen; }
        public void OMsetLargestLogicalSent(long lLen) { PRI_lLargestLogicalSent = lLen; }
        public long getLargestMsgRcvd() { return PRI_lLargestMsgRcvd; }
        public long getLargestMsgSent() { return PRI_lLargestMsgSent; }
        public void setLargestMsgRcvd(long lLen) { PRI_lLargestMsgRcvd = lLen; }
        public void setLargestMsgSent(long lLen) { PRI_lLargestMsgSent = lLen; }

        public long getElseRcvd() { return PRI_lElseRcvd; }
        public void incElseRcvd() { PRI_lElseRcvd++; }
        public long getElseSent() { return PRI_lElseSent; }
        public void incElseSent() { PRI_lElseSent++; }
        public long getEmptyRcvd() { return PRI_lEmptyRcvd; }
        public void incEmptyRcvd() { PRI_lEmptyRcvd++; }
        public long getEmptySent() { return PRI_lEmptySent; }
        public void incEmptySent() { PRI_lEmptySent++; }
        public long getImplicitRqsRcvd() { return PRI_lImplicitRqsRcvd; }
        public void incImplicitRqsRcvd() { PRI_lImplicitRqsRcvd++; }
        public long getImplicitRqsSent() { return PRI_lImplicitRqsSent; }
        public void incImplicitRqsSent() { PRI_lImplicitRqsSent++; }
        public long getMsgsRcvd() { return PRI_lMsgsRcvd; }
        public void incMsgsRcvd() { PRI_lMsgsRcvd++; }
        public long getMsgsSent() { return PRI_lMsgsSent; }
        public void incMsgsSent() { PRI_lMsgsSent++; }
        public long getRpsRcvd() { return PRI_lRpsRcvd; }
        public void incRpsRcvd() { PRI_lRpsRcvd++; }
        public long getRpsSent() { return PRI_lRpsSent; }
        public void incRpsSent() { PRI_lRpsSent++; }
        public long getRqsRcvd() { return PRI_lRqsRcvd; }
        public void incRqsRcvd() { PRI_lRqsRcvd++; }
        public long getRqsSent() { return PRI_lRqsSent; }
        public void incRqsSent() { PRI_lRqsSent++; }

        /// <summary>
        /// Adds the other set's counts; the largest sizes keep the bigger value.
        /// </summary>
        public void accumulate(OmneChannelMeters oMeters)
        {
            // A null set adds nothing and leaves this one unchanged.
            if (oMeters == null) return;
            // Counts add: 100 bytes received here plus 40 in the other set gives 140.
            PRI_lBytesRecv += oMeters.PRI_lBytesRecv;
            PRI_lBytesSent += oMeters.PRI_lBytesSent;
            PRI_lLogicalReads += oMeters.PRI_lLogicalReads;
            PRI_lLogicalWrites += oMeters.PRI_lLogicalWrites;
            PRI_lElseRcvd += oMeters.PRI_lElseRcvd;
            PRI_lElseSent += oMeters.PRI_lElseSent;
            PRI_lEmptyRcvd += oMeters.PRI_lEmptyRcvd;
            PRI_lEmptySent += oMeters.PRI_lEmptySent;
            PRI_lImplicitRqsRcvd += oMeters.PRI_lImplicitRqsRcvd;
            PRI_lImplicitRqsSent += oMeters.PRI_lImplicitRqsSent;
            PRI_lMsgsRcvd += oMeters.PRI_lMsgsRcvd;
            PRI_lMsgsSent += oMeters.PRI_lMsgsSent;
            PRI_lRpsRcvd += oMeters.PRI_lRpsRcvd;
            PRI_lRpsSent += oMeters.PRI_lRpsSent;
            PRI_lRqsRcvd += oMeters.PRI_lRqsRcvd;
            PRI_lRqsSent += oMeters.PRI_lRqsSent;
            // Sizes are maxima, not sums. A largest message of 512 here against 2048 in the other
            // set gives 2048, while 300 in the other set leaves 512.
            PRI_lLargestLogicalRcvd = Math.Max(PRI_lLargestLogicalRcvd, oMeters.PRI_lLargestLogicalRcvd);
            PRI_lLargestLogicalSent = Math.Max(PRI_lLargestLogicalSent, oMeters.PRI_lLargestLogicalSent);
            PRI_lLargestMsgRcvd = Math.Max(PRI_lLargestMsgRcvd, oMeters.PRI_lLargestMsgRcvd);
            PRI_lLargestMsgSent = Math.Max(PRI_lLargestMsgSent, oMeters.PRI_lLargestMsgSent);
        }

        /// <summary>
        /// Zeroes every count and restarts the creation clock.
        /// </summary>
        public void reset()
        {
            PRI_lBytesRecv = 0;
            PRI_lBytesSent = 0;
            PRI_lLogicalReads = 0;
            PRI_lLogicalWrites = 0;
            PRI_lElseRcvd = 0;
            PRI_lElseSent = 0;
            PRI_lEmptyRcvd = 0;
            PRI_lEmptySent = 0;
            PRI_lImplicitRqsRcvd = 0;
            PRI_lImplicitRqsSent = 0;
            PRI_lMsgsRcvd = 0;
            PRI_lMsgsSent = 0;
            PRI_lRpsRcvd = 0;
            PRI_lRpsSent = 0;
            PRI_lRqsRcvd = 0;
            PRI_lRqsSent = 0;
            // The largest sizes are zeroed too, so after a reset they describe only what is seen
            // from then on.
            PRI_lLargestLogicalRcvd = 0;
            PRI_lLargestLogicalSent = 0;
            PRI_lLargestMsgRcvd = 0;
            PRI_lLargestMsgSent = 0;
            PRI_oCreated = DateTime.Now;
        }
    }
}
