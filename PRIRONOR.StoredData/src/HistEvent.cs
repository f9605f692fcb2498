using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// A dated corporate event (dividend, earnings, split) with its value. Stored as raw bytes in a
	/// tick slot of the stored-data file, like HistQuote.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HistEvent
	{
		public enum HistEventType
		{
			None = 0,
			Dividend = 1,
			Earnings = 2,
			Split = 3,
		}

		/// <summary>
		/// Whole days since DateTime.MinValue, the same unit as HistQuote.QuoteDate.
		/// </summary>
		public int EventDate;
		public HistEventType EventType;
		public double EventValue;

		public DateTime EventDateTime => new DateTime(EventDate * TimeSpan.TicksPerDay);

		/// <summary>
		/// Two events are the same when they fall on the same day and are of the same type.
		/// </summary>
		public class EventComparerForDistinct : IEqualityComparer<HistEvent>
		{
			public bool Equals(HistEvent x, HistEvent y)
			{
				return x.EventDate == y.EventDate && x.EventType == y.EventType;
			}

			public int GetHashCode(HistEvent obj)
			{
				return obj.EventDate ^ ((int)obj.EventType << 24);
			}
		}
	}
}
