using System;
using System.Collections.Generic;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
	/// <summary>
	/// One tick's volume at a time in whole seconds after the queue's time base.
	/// </summary>
	public struct TimeVolume
	{
		public int Time;
		public double Volume;

		public TimeVolume(TickQuote tick, long tBase)
		{
			Time = (int)((tick.QuoteTimeTicks - tBase) / TimeSpan.TicksPerSecond);
			Volume = tick.Volume;
		}
	}

	/// <summary>
	/// A sliding window of tick volumes: entries older than Seconds before the newest one fall
	/// out, and TotVol is the volume still inside (MTAlertHandlerVolumeInc).
	/// </summary>
	public class TimeVolumeQueue
	{
		private readonly Queue<TimeVolume> Items = new Queue<TimeVolume>();

		/// <summary>Time base in ticks; TimeVolume.Time counts seconds from here.</summary>
		public readonly long TBase;
		/// <summary>Window length in seconds.</summary>
		public readonly int Seconds;

		public double TotVol { get; private set; }
		public int MaxTime { get; private set; }
		public int MinTime => Items.Count == 0 ? MaxTime : Items.Peek().Time;
		public int Count => Items.Count;

		public TimeVolumeQueue(long tBase, int seconds)
		{
			TBase = tBase;
			Seconds = seconds;
		}

		public void Add(TimeVolume tv)
		{
			Items.Enqueue(tv);
			TotVol += tv.Volume;
			if (Items.Count == 1 || tv.Time > MaxTime) MaxTime = tv.Time;

			while (Items.Count > 0 && Items.Peek().Time < MaxTime - Seconds)
			{
				TotVol -= Items.Dequeue().Volume;
			}
		}
	}
}
