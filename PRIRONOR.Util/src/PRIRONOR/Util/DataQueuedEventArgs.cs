using System;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Raised after data was queued; Count is how many items the queue holds then.
    /// </summary>
    public class DataQueuedEventArgs : EventArgs
    {
        public int Count { get; }

        public DataQueuedEventArgs(int count)
        {
            Count = count;
        }
    }
}
