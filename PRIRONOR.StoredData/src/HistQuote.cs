using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// One day of history (open, high, low, close and volume). It is stored as raw bytes in a tick
	/// slot of the stored-data file, so it must stay a plain struct no larger than a TickQuote.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct HistQuote
	{
		/// <summary>
		/// Whole days since DateTime.MinValue (DateTime.Ticks / TimeSpan.TicksPerDay).
		/// </summary>
		public int QuoteDate;
		public float Open;
		public float High;
		public float Low;
		public float Close;
		public long Volume;

		public HistQuote(long volume, DateTime date, float open, float high, float low, float close)
		{
			QuoteDate = (int)(date.Ticks / TimeSpan.TicksPerDay);
			Open = open;
			High = high;
			Low = low;
			Close = close;
			Volume = volume;
		}

		public DateTime QuoteDateTime => new DateTime(QuoteDate * TimeSpan.TicksPerDay);

		public override string ToString()
		{
			return $"{QuoteDateTime:yyyy-MM-dd} O={Open} H={High} L={Low} C={Close} V={Volume}";
		}
	}
}
