using System;
using System.Collections.Generic;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// The subscribers (windows) of a streamer: per subscription ID, how often its snapshots are
	/// refreshed and the timeframe whose sessions bound the refresh. Readers that need the
	/// intervals to stay put lock _LockObject.
	/// </summary>
	internal class StreamerSubscriberList
	{
		private class Subscriber
		{
			public long RefreshInterval;
			public string TimeFrameID;
		}

		internal readonly object _LockObject = new object();
		private readonly Dictionary<long, Subscriber> _subs = new Dictionary<long, Subscriber>();
		private int _lastID = 0;

		/// <summary>Adds a subscriber; refreshInterval in seconds. Returns its ID (never 0).</summary>
		public int Add(long refreshInterval, string timeFrameID)
		{
			lock (_LockObject)
			{
				int id = ++_lastID;
				_subs[id] = new Subscriber() { RefreshInterval = refreshInterval, TimeFrameID = timeFrameID };
				return id;
			}
		}

		public void Change(long subID, long refreshInterval, string timeFrameID)
		{
			lock (_LockObject)
			{
				if (_subs.TryGetValue(subID, out Subscriber s))
				{
					s.RefreshInterval = refreshInterval;
					s.TimeFrameID = timeFrameID;
				}
			}
		}

		public void Remove(long subID)
		{
			lock (_LockObject) _subs.Remove(subID);
		}

		/// <summary>
		/// Ticks between two snapshots for the subscriber: its interval (unknown subscribers and
		/// 0: every pass). Outside the sessions of its timeframe the subscriber is left out (-1).
		/// </summary>
		public long GetInterval(long subID)
		{
			lock (_LockObject)
			{
				if (!_subs.TryGetValue(subID, out Subscriber s)) return 0;
				if (!string.IsNullOrWhiteSpace(s.TimeFrameID))
				{
					TimeFrame tf = MTUtil.GetTimeFrame(s.TimeFrameID);
					DateTime now = MTUtil.UtcNowSynced;
					if (tf != null && !tf.IsRTH(now) && !tf.IsPremarket(now) && !tf.IsAftermarket(now)) return -1;
				}
				return Math.Max(0, s.RefreshInterval) * TimeSpan.TicksPerSecond;
			}
		}
	}
}
