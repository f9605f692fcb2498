using System;
using System.Collections.Generic;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// Trading halts and short-sale restrictions (SSR) as the data feeds report them, per symbol.
	/// A site script calls SetHalt when its feed says a symbol was halted or resumed, or came
	/// under or out of SSR; the windows show an icon and a hint and follow Changed.
	/// </summary>
	public static class Halts
	{
		public class HaltedInfo
		{
			/// <summary>the feed's halt code; 0 when trading is not halted</summary>
			public byte Flag;
			/// <summary>a short-sale restriction is in effect</summary>
			public bool SSRI;
			/// <summary>when the halt (or SSR) began (UTC)</summary>
			public DateTime Time;
			/// <summary>the feed's reason text</summary>
			public string Reason;
		}

		public class HaltChangedEventArgs : EventArgs
		{
			public HaltChangedEventArgs(string symbol) { Symbol = symbol; }
			public string Symbol { get; private set; }
		}

		public delegate void HaltChangedEventHandler(object sender, HaltChangedEventArgs e);

		private static readonly Dictionary<string, HaltedInfo> _halts = new Dictionary<string, HaltedInfo>(StringComparer.OrdinalIgnoreCase);

		/// <summary>the time format of the hints</summary>
		public static string LongTimeFormat { get; set; } = "HH:mm:ss";
		/// <summary>the time zone the hints show times in (null: the machine's)</summary>
		public static string DisplayTimeZoneID { get; set; }

		public static event HaltChangedEventHandler Changed;

		/// <summary>
		/// Records what a feed reports for a symbol: a halt code (0: not halted) and whether SSR
		/// is in effect; neither clears the symbol.
		/// </summary>
		public static void SetHalt(string symbol, byte flag, bool ssri, DateTime time, string reason = null)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return;
			lock (_halts)
			{
				if (flag == 0 && !ssri) _halts.Remove(symbol);
				else _halts[symbol] = new HaltedInfo() { Flag = flag, SSRI = ssri, Time = time, Reason = reason };
			}
			Changed?.Invoke(null, new HaltChangedEventArgs(symbol));
		}

		/// <summary>the halt or SSR of a symbol; null when it trades freely</summary>
		public static HaltedInfo GetHalt(string symbol)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return null;
			HaltedInfo h;
			lock (_halts) return _halts.TryGetValue(symbol, out h) ? h : null;
		}

		private static DateTime ToDisplayTime(DateTime utc)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(DisplayTimeZoneID))
					return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(DisplayTimeZoneID));
			}
			catch (TimeZoneNotFoundException) { }
			return utc.ToLocalTime();
		}

		/// <summary>the hint of a halted or restricted symbol; null when it trades freely</summary>
		public static string GetHint(string symbol)
		{
			HaltedInfo h = GetHalt(symbol);
			if (h == null) return null;
			string when = h.Time == default(DateTime) ? "" : " since " + ToDisplayTime(h.Time).ToString(LongTimeFormat);
			string what = h.Flag != 0 ? "Trading halted" : "Short sale restriction";
			if (h.Flag != 0 && h.SSRI) what += ", short sale restriction";
			return symbol + ": " + what + when + (string.IsNullOrWhiteSpace(h.Reason) ? "" : " (" + h.Reason + ")");
		}
	}
}
