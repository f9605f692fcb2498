using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PRIRONOR.APIServer
{
    /// <summary>
    /// One message of a WebSocket API session: the text, the session it comes from or goes to,
    /// and whether the session speaks XML. An overflowable message (a quote update) may be dropped
    /// when the outgoing queue is full; every other message is always kept.
    /// </summary>
    public class CommQueueItem
    {
        public CommQueueItem(bool? isXML, string sessionID, string message, bool overflowable = false)
        {
            IsXML = isXML ?? false;
            SessionID = sessionID;
            Message = message;
            Overflowable = overflowable;
            TimeStamp = DateTime.UtcNow;
        }

        public bool IsXML { get; private set; }
        public string SessionID { get; private set; }
        public string Message { get; private set; }
        public bool Overflowable { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public override string ToString() => SessionID + ": " + Message;
    }

    /// <summary>
    /// The WebSocket API's two queues: InMessage holds what the sessions received, in arrival
    /// order, until the server's command thread handles it; OutMessage holds what goes back to the
    /// sessions until the server's send thread sends it.
    /// </summary>
    public static class APICommQueue
    {
        public static readonly CommQueue InMessage = new CommQueue(0);
        public static readonly CommQueue OutMessage = new CommQueue(20000);

        /// <summary>A blocking queue; past its limit, overflowable items are dropped instead of queued.</summary>
        public class CommQueue
        {
            private readonly BlockingCollection<CommQueueItem> _items = new BlockingCollection<CommQueueItem>(new ConcurrentQueue<CommQueueItem>());
            private readonly int _overflowLimit;
            private long _dropped = 0;

            public CommQueue(int overflowLimit)
            {
                _overflowLimit = overflowLimit;
            }

            public int Count => _items.Count;

            /// <summary>How many overflowable items were dropped.</summary>
            public long Dropped => Interlocked.Read(ref _dropped);

            public void Add(CommQueueItem item)
            {
                if (item == null) return;
                if (item.Overflowable && _overflowLimit > 0 && _items.Count >= _overflowLimit)
                {
                    Interlocked.Increment(ref _dropped);
                    return;
                }
                _items.Add(item);
            }

            /// <summary>Waits for the next item; false when the wait was cancelled.</summary>
            public bool TryTake(out CommQueueItem item, CancellationToken token)
            {
                try
                {
                    return _items.TryTake(out item, Timeout.Infinite, token);
                }
                catch (OperationCanceledException)
                {
                    item = null;
                    return false;
                }
            }

            /// <summary>Drops everything queued.</summary>
            public void Clear()
            {
                while (_items.TryTake(out CommQueueItem unused)) { }
            }
        }
    }
}
