using System;
using System.Collections.Generic;
using System.Text;
using PRIRONOR.Shared;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// One subscription request of a streamer: a symbol (and the alias it is stored under), the
	/// kind of data (Sub), the subscriber (SubID) and where the request stands (Action).
	/// </summary>
	public class StreamerSymbol : MTSymbol, IStreamerSymbol
	{
		public enum ActionType : long
		{
			Unspecified = 0,
			Added = 1,
			Active = 2,
			Removed = 3,
			/// <summary>a new request; the symbol list turns it into Added</summary>
			Sub = 4,
			/// <summary>a request registered by the API; handled as a new request</summary>
			REGISTER = 5,
		}

		private string _alias;

		public StreamerSymbol(string symbol, long subID, StreamerSymbolSubType sub, ActionType action)
			: this(symbol, null, subID, sub, action)
		{
		}

		public StreamerSymbol(string symbol, string alias, long subID, StreamerSymbolSubType sub, ActionType action)
			: this(symbol, alias, subID, sub, action, DateTime.MinValue)
		{
		}

		public StreamerSymbol(string symbol, string alias, long subID, StreamerSymbolSubType sub, ActionType action, DateTime backfillStartDate)
			: base(symbol)
		{
			_alias = alias;
			SubID = subID;
			Sub = sub;
			Action = action;
			BackfillStartDate = backfillStartDate;
		}

		public StreamerSymbol(MTSymbol symbol, long subID, StreamerSymbolSubType sub, ActionType action)
			: base(symbol)
		{
			SubID = subID;
			Sub = sub;
			Action = action;
		}

		/// <summary>
		/// The name the data is stored under; the symbol itself when no alias was given.
		/// </summary>
		public string Alias
		{
			get => string.IsNullOrWhiteSpace(_alias) ? Symbol : _alias;
			set => _alias = value;
		}
		public long SubID { get; set; }
		public StreamerSymbolSubType Sub { get; set; }
		public ActionType Action { get; set; }
		/// <summary>UTC ticks of the last time the entry was served (snapshots) or queued</summary>
		public long ActionTime { get; set; } = DateTime.UtcNow.Ticks;
		public DateTime BackfillStartDate { get; set; }

		public bool IsBackfill => IsBackfillSub(Sub);

		/// <summary>
		/// Backfill kinds take the values 55 to 99 of StreamerSymbolSubType (AnyBackfill up to the
		/// streaming price/volume book).
		/// </summary>
		public static bool IsBackfillSub(StreamerSymbolSubType sub)
		{
			long v = (long)sub;
			return v >= (long)StreamerSymbolSubType.AnyBackfill && v < (long)StreamerSymbolSubType.FullQuote;
		}

		/// <summary>Tick backfills (trades and quotes) as opposed to bars</summary>
		public static bool IsTickBackfillSub(StreamerSymbolSubType sub)
		{
			return sub == StreamerSymbolSubType.BackfillTICK || (long)sub == 81 || (long)sub == 82;
		}

		/// <summary>Daily (or longer) bar backfills</summary>
		public static bool IsHistBackfillSub(StreamerSymbolSubType sub)
		{
			long v = (long)sub;
			return sub == StreamerSymbolSubType.BackfillHIST || (v >= 91 && v <= 93);
		}

		/// <summary>
		/// The flag bits of a backfill kind: BackfillHIST for daily and longer bars, BackfillTICK
		/// for ticks, AnyBackfill for the general kinds, BackfillOHLC for intraday bars.
		/// </summary>
		public static StreamerSymbolSubTypeFlags GetBackfillFlags(StreamerSymbolSubType sub)
		{
			if (IsHistBackfillSub(sub)) return StreamerSymbolSubTypeFlags.BackfillHIST;
			if (IsTickBackfillSub(sub)) return StreamerSymbolSubTypeFlags.BackfillTICK;
			if (sub == StreamerSymbolSubType.AnyBackfill || sub == StreamerSymbolSubType.Backfill) return StreamerSymbolSubTypeFlags.AnyBackfill;
			return StreamerSymbolSubTypeFlags.BackfillOHLC;
		}

		public StreamerSymbol Copy()
		{
			return new StreamerSymbol(Symbol, _alias, SubID, Sub, Action, BackfillStartDate) { ActionTime = ActionTime, DisplaySymbol = DisplaySymbol };
		}

		/// <summary>
		/// Two entries are the same request when symbol, kind and subscriber agree.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is StreamerSymbol s)
				return s.Symbol == Symbol && s.Sub == Sub && s.SubID == SubID;
			return base.Equals(obj);
		}

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString()
		{
			return Alias == Symbol ? $"{Symbol}:{Sub}:{SubID}" : $"{Symbol}({Alias}):{Sub}:{SubID}";
		}

		/// <summary>
		/// The symbols of a list joined by separator, for logs; detail 1 gives the symbol only,
		/// 2 or more adds the kind and the subscriber.
		/// </summary>
		public static string GetListString(IEnumerable<StreamerSymbol> list, int detail = 1, string separator = ",")
		{
			if (list == null) return "";
			StringBuilder sb = new StringBuilder();
			foreach (StreamerSymbol s in list)
			{
				if (sb.Length > 0) sb.Append(separator);
				sb.Append(detail <= 1 ? s.Symbol : s.ToString());
			}
			return sb.ToString();
		}
	}
}
