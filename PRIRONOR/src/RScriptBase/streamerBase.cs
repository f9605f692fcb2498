using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// Helpers shared by the site scripts and the program: the streamers' temporary folder, the
	/// permissions a script class asks for, backfill day counts and the open-interest figures of
	/// the option chains the streamers have loaded.
	/// </summary>
	public static class streamerBase
	{
		/// <summary>folder for the streamers' temporary files (set at start)</summary>
		public static string TempPath { get; set; } = Path.Combine(Path.GetTempPath(), "Streamers");

		/// <summary>
		/// The login flags a script class asks of the user: its public static
		/// RequiredUserPermissionsREF (LoginFlags), NONE when it has none.
		/// </summary>
		public static LoginFlags GetRequiredUserPermissions(Type scriptClass, StreamerSymbolSubType subType = StreamerSymbolSubType.Any)
		{
			if (scriptClass == null) return LoginFlags.NONE;
			PropertyInfo pi = scriptClass.GetProperty("RequiredUserPermissionsREF", BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public);
			if (pi != null && pi.GetValue(null, null) is LoginFlags f) return f;
			return LoginFlags.NONE;
		}

		/// <summary>
		/// Market days of timeframe TF (counting back from now) needed to hold minutesNeeded
		/// minutes of sessions, times factor, at least 1.
		/// </summary>
		public static int GetNumberOfDaysToBackfill(TimeFrame TF, DateTime now, double factor, int minutesNeeded)
		{
			if (TF == null || minutesNeeded <= 0) return 1;
			int sessionMinutes = Math.Max(1, TF.GetSessionDuration(false));
			int days = (int)Math.Ceiling(minutesNeeded * Math.Max(factor, 0.0001) / sessionMinutes);
			return Math.Max(1, days);
		}

		/// <summary>
		/// Writes content to TempPath under name (prefixed by code) for a later look, e.g. a script
		/// that failed to compile. Returns the file written, null when it could not be.
		/// </summary>
		public static string LogPage(string content, string name, string code)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(TempPath)) return null;
				Directory.CreateDirectory(TempPath);
				string safe = string.Join("_", (string.IsNullOrWhiteSpace(code) ? "" : code + "_") + name).Replace(Path.DirectorySeparatorChar, '_');
				foreach (char c in Path.GetInvalidFileNameChars()) safe = safe.Replace(c, '_');
				string file = Path.Combine(TempPath, safe);
				File.WriteAllText(file, content ?? "");
				return file;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "streamerBase.LogPage " + name);
				return null;
			}
		}

		/// <summary>
		/// Open interest of every expiration of the loaded chain of symbol (none loaded: empty),
		/// read from the option contracts' SymbolData.
		/// </summary>
		public static List<OptionsForDate> GetAllOptionsInterest(string symbol)
		{
			List<OptionsForDate> ret = new List<OptionsForDate>();
			OptionChain chain = MTSettings.OptionChains?.GetOptionChain(symbol, true);
			if (chain?.Options == null) return ret;
			foreach (var group in chain.Options.GroupBy(o => o.ExpireDate.Date).OrderBy(g => g.Key))
			{
				OptionsForDate d = new OptionsForDate() { Date = group.Key, LastUpdated = chain.LastRefreshed };
				foreach (MTSymbolContract c in group)
				{
					double strike = (double)c.StrikePrice;
					SymbolData sd = SData.Current?.FindSymbolItem(new MTSymbol(c.GetSystemSymbol()), true);
					double oi = sd?.OpenInterest ?? 0;
					d.Interest.TryGetValue(strike, out Tuple<double, double> cur);
					double call = cur?.Item1 ?? 0, put = cur?.Item2 ?? 0;
					if (c.CallPut) call += oi; else put += oi;
					d.Interest[strike] = new Tuple<double, double>(call, put);
				}
				ret.Add(d);
			}
			return ret;
		}

		/// <summary>
		/// Call and put open interest per strike, summed over the expirations given. A date of 500
		/// ticks or less counts forward: every expiration within that many days from today.
		/// </summary>
		public static Dictionary<double, Tuple<double, double>> GetInterest(string symbol, List<DateTime> dates)
		{
			Dictionary<double, Tuple<double, double>> ret = new Dictionary<double, Tuple<double, double>>();
			if (dates == null) return ret;
			DateTime today = MTUtil.UtcNowSynced.Date;
			foreach (OptionsForDate d in GetAllOptionsInterest(symbol))
			{
				bool use = dates.Any(x => x.Ticks <= 500 ? (d.Date >= today && d.Date <= today.AddDays(x.Ticks)) : x.Date == d.Date);
				if (!use) continue;
				foreach (var kv in d.Interest)
				{
					ret.TryGetValue(kv.Key, out Tuple<double, double> cur);
					ret[kv.Key] = new Tuple<double, double>((cur?.Item1 ?? 0) + kv.Value.Item1, (cur?.Item2 ?? 0) + kv.Value.Item2);
				}
			}
			return ret;
		}

		/// <summary>
		/// The max-pain strike of each expiration within days from today: the strike at which the
		/// option holders' total value at expiry (calls and puts weighted by open interest) is
		/// least.
		/// </summary>
		public static Dictionary<DateTime, double> GetMaxPain(string symbol, int days)
		{
			Dictionary<DateTime, double> ret = new Dictionary<DateTime, double>();
			DateTime today = MTUtil.UtcNowSynced.Date;
			foreach (OptionsForDate d in GetAllOptionsInterest(symbol))
			{
				if (d.Date < today || d.Date > today.AddDays(days) || d.Interest.Count == 0) continue;
				double best = double.MaxValue, bestStrike = 0;
				foreach (double settle in d.Interest.Keys)
				{
					double pain = 0;
					foreach (var kv in d.Interest)
					{
						pain += Math.Max(0, settle - kv.Key) * kv.Value.Item1;
						pain += Math.Max(0, kv.Key - settle) * kv.Value.Item2;
					}
					if (pain < best) { best = pain; bestStrike = settle; }
				}
				if (d.Interest.Values.Any(v => v.Item1 + v.Item2 > 0)) ret[d.Date] = bestStrike;
			}
			return ret;
		}
	}
}
