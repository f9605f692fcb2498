using System;
using System.Collections.Generic;
using System.Text;
using PRIRONOR.Shared;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// What the brokers' scripts report about borrowing a symbol to sell it short (hard to
	/// borrow, locatable, reservable ...), per account: the tickets and grids show it as an icon
	/// with a hint. A broker script calls SetSymbolInfo when it learns it (e.g. on a GetHTB
	/// command); Changed tells the windows.
	/// </summary>
	public static class LocateReserve
	{
		[Flags]
		public enum HTBIcons
		{
			None = 0,
			CanLocate = 0x01,
			NiceToReserve = 0x02,
			Locatable = 0x04,
			CanBeBroken = 0x08,
			CanInvert = 0x10,
			HardHTB = 0x20,
			Restricted = 0x40,
			/// <summary>the last locate request for the symbol failed</summary>
			Fail = 0x80,
		}

		private class Info
		{
			public HTBIcons Icons;
			public string Hint;
			public DateTime Updated;
		}

		private static readonly Dictionary<string, Info> _infos = new Dictionary<string, Info>();

		public static event EventHandler Changed;

		/// <summary>the program's user (lower case), for the broker scripts' locate requests</summary>
		public static string username;
		/// <summary>locate/reserve and imbalance data are shown (set from MTSettings.ShowImbalances)</summary>
		public static bool Operational;
		/// <summary>the smallest imbalance the imbalance indicators show</summary>
		public static int MIN_IMBALANCE_Indicator;
		/// <summary>set at shutdown: the broker scripts' locate threads end</summary>
		public static volatile bool KillClearStreet;
		public static volatile bool KillLocateSpentThread;

		private static string Key(string symbol, string accountKey) => (accountKey ?? "") + "|" + (symbol ?? "").ToUpperInvariant();

		/// <summary>Records what a broker reports for a symbol in an account (no account: for all).</summary>
		public static void SetSymbolInfo(string symbol, string accountKey, HTBIcons icons, string hint = null)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return;
			lock (_infos) _infos[Key(symbol, accountKey)] = new Info() { Icons = icons, Hint = hint, Updated = DateTime.UtcNow };
			Changed?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>Forgets what is known of a symbol (null: of every symbol) in an account.</summary>
		public static void Clear(string symbol, string accountKey)
		{
			lock (_infos)
			{
				if (symbol == null)
				{
					List<string> keys = new List<string>();
					foreach (string k in _infos.Keys) if (k.StartsWith((accountKey ?? "") + "|")) keys.Add(k);
					foreach (string k in keys) _infos.Remove(k);
				}
				else _infos.Remove(Key(symbol, accountKey));
			}
			Changed?.Invoke(null, EventArgs.Empty);
		}

		private static Info Find(string symbol, string accountKey)
		{
			lock (_infos)
			{
				if (_infos.TryGetValue(Key(symbol, accountKey), out Info i)) return i;
				if (!string.IsNullOrEmpty(accountKey) && _infos.TryGetValue(Key(symbol, null), out i)) return i;
			}
			return null;
		}

		/// <summary>the icons to show for a symbol in an account; None when nothing is known</summary>
		public static HTBIcons GetSymbolDisplay(string symbol, string accountKey)
		{
			return Find(symbol, accountKey)?.Icons ?? HTBIcons.None;
		}

		/// <summary>
		/// The short-availability code of a symbol for the sorter (any account): not shortable,
		/// hard to borrow (with or without shares to reserve), reserved, or nothing known.
		/// </summary>
		public static MTSymbolImageCode GetSymbolInfo(string symbol)
		{
			if (!Operational || string.IsNullOrWhiteSpace(symbol)) return MTSymbolImageCode.Nothing;
			HTBIcons icons = HTBIcons.None;
			string suffix = "|" + symbol.ToUpperInvariant();
			lock (_infos)
				foreach (var kv in _infos)
					if (kv.Key.EndsWith(suffix)) icons |= kv.Value.Icons;
			if ((icons & HTBIcons.Restricted) != 0) return MTSymbolImageCode.NotShortable;
			if ((icons & HTBIcons.HardHTB) != 0) return (icons & (HTBIcons.Locatable | HTBIcons.CanLocate)) != 0 ? MTSymbolImageCode.HTBPlus : MTSymbolImageCode.HTB;
			if ((icons & HTBIcons.NiceToReserve) != 0) return MTSymbolImageCode.HasReserved;
			return MTSymbolImageCode.Nothing;
		}

		/// <summary>the hint text for a symbol in an account; null when nothing is known</summary>
		public static string GetHint(string symbol, string accountKey)
		{
			Info i = Find(symbol, accountKey);
			if (i == null) return null;
			if (!string.IsNullOrWhiteSpace(i.Hint)) return i.Hint;
			StringBuilder sb = new StringBuilder(symbol);
			foreach (HTBIcons f in Enum.GetValues(typeof(HTBIcons)))
				if (f != HTBIcons.None && (i.Icons & f) != 0) sb.Append(sb.Length > symbol.Length ? ", " : ": ").Append(f);
			return sb.ToString();
		}
	}
}
