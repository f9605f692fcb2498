using System;
using System.Collections.Concurrent;
using System.Threading;
using PRIRONOR.Util;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Delivers SymbolData change notifications to their (non-sync) DataChanged listeners on one
	/// background thread. A symbol waits in the queue at most once: a new change while it waits
	/// only replaces the change type to deliver (a plain Added leaves a waiting backfill or
	/// deletion). Until Start is called, or after Stop,
	/// notifications are delivered at once on the calling thread.
	/// </summary>
	public static class SymbolDataNotificationQueue
	{
		private static readonly ConcurrentQueue<ISymbolData> _queue = new ConcurrentQueue<ISymbolData>();
		private static readonly AutoResetEvent _signal = new AutoResetEvent(false);
		private static Thread _thread = null;
		private static volatile bool _running = false;
		private static long _notifyCount = 0;
		private static long _requestCount = 0;

		/// <summary>Notifications delivered so far.</summary>
		public static long NotifyCount => Interlocked.Read(ref _notifyCount);
		/// <summary>Notifications requested so far (several may be merged into one delivery).</summary>
		public static long RequestCount => Interlocked.Read(ref _requestCount);
		public static int PendingCount => _queue.Count;

		public static void Notify(ISymbolData symbolData, SymbolDataChangeType changeType)
		{
			Interlocked.Increment(ref _requestCount);
			if (!_running)
			{
				Deliver(symbolData, changeType);
				return;
			}
			// Only the first change since the last delivery queues the symbol. A plain Added does not hide a
			// waiting backfill or deletion (listeners make their data again on those): that one is put back,
			// and queued again if it was delivered meanwhile.
			SymbolDataChangeType waiting = symbolData.UpdateLastNotifyChangeType(changeType);
			if (waiting == SymbolDataChangeType.NONE || changeType == SymbolDataChangeType.Added && (waiting == SymbolDataChangeType.Backfilled || waiting == SymbolDataChangeType.Deleted)
				&& symbolData.UpdateLastNotifyChangeType(waiting) == SymbolDataChangeType.NONE)
			{
				_queue.Enqueue(symbolData);
				_signal.Set();
			}
		}

		public static void Start()
		{
			lock (_queue)
			{
				if (_running) return;
				_running = true;
				_thread = new Thread(Run) { IsBackground = true, Name = "SymbolDataNotificationQueue" };
				_thread.Start();
			}
		}

		/// <summary>
		/// Stops the thread; what is still queued is delivered first.
		/// </summary>
		public static void Stop()
		{
			Thread t;
			lock (_queue)
			{
				if (!_running) return;
				_running = false;
				t = _thread;
				_thread = null;
			}
			_signal.Set();
			t?.Join(5000);
		}

		private static void Run()
		{
			while (true)
			{
				while (_queue.TryDequeue(out var sd))
				{
					var changeType = sd.UpdateLastNotifyChangeType(SymbolDataChangeType.NONE);
					Deliver(sd, changeType);
				}
				if (!_running) return;
				_signal.WaitOne(1000);
			}
		}

		private static void Deliver(ISymbolData sd, SymbolDataChangeType changeType)
		{
			Interlocked.Increment(ref _notifyCount);
			sd.NotifySync(changeType, false);
		}
	}
}
