using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// The program's streamers (App.StreamSys): one Streamer per data site, and one per trading
	/// login. GetStreamer makes a site's streamer the first time it is asked for (its script
	/// compiled at run time from the site's *.site file, or from a script file given), starts it
	/// and keeps it; later calls get the same one. Closing a streamer kills its thread and drops
	/// its notify registrations.
	/// </summary>
	public class StreamerSystem : IDisposable
	{
		private readonly List<Streamer> _streamers = new List<Streamer>();
		private readonly object _lock = new object();
		/// <summary>compiled script classes by source (site file or script file) and its time</summary>
		private readonly Dictionary<string, Type> _scriptClasses = new Dictionary<string, Type>();
		private readonly List<long> _skippedLogins = new List<long>();

		/// <summary>raised with the instance ID when a streamer is added or removed</summary>
		public event ValueChangedEventHandler<long> StreamersChanged;

		/// <summary>while set, new streamers are made but not started (e.g. while windows close)</summary>
		public bool PauseNewStreamers { get; set; }

		/// <summary>streamers whose login was skipped during a layout reload</summary>
		public List<long> SkippedLogins { get { lock (_skippedLogins) return new List<long>(_skippedLogins); } }

		protected void OnStreamersChanged(ValueChangeType changeType, long instanceID)
		{
			StreamersChanged?.Invoke(this, new ValueChangedEventArgs<long>(changeType, instanceID));
		}

		#region Get
		/// <summary>
		/// The (quote) streamer of site streamerID. userSettings: the login to use (default: the
		/// user's settings of the site); scriptFile: run this script file instead of the site's
		/// own script (the running streamer is replaced); OnlyInitialized: only an existing
		/// streamer, none is made. Null when the site is unknown or its script fails to compile.
		/// </summary>
		public Streamer GetStreamer(string streamerID, SiteSettingsUser userSettings = null, string scriptFile = null, bool OnlyInitialized = false, string reqSource = null, bool NoLog = false)
		{
			if (string.IsNullOrWhiteSpace(streamerID)) return null;
			// a trading login signs in on a trading streamer of its own, never on the running quote streamer
			if (userSettings is TradeSettingsUser tradeLogin) return FindOrMakeTradeStreamer(streamerID, tradeLogin, OnlyInitialized, false, reqSource) as Streamer;
			Streamer s;
			lock (_lock)
			{
				s = _streamers.FirstOrDefault(X => X.ForQuotes && X.StreamerID == streamerID && !X.IsKilled);
				if (s != null && string.IsNullOrWhiteSpace(scriptFile)) return s;
			}
			if (s != null) CloseOne(s.InstanceID);
			if (OnlyInitialized) return null;

			SiteSettingsGeneric site = MTSettings.CurrentApp.GetSite(streamerID);
			if (site == null || (string.IsNullOrWhiteSpace(site.FileName) && string.IsNullOrWhiteSpace(scriptFile)))
			{
				if (!NoLog && MTLogging.Level(10)) Trace.WriteLine($"StreamerSystem.GetStreamer: no site {streamerID} (from {reqSource})", "~INF~");
				return null;
			}

			if (userSettings == null)
			{
				if (MTSettings.IsUserLoaded && MTSettings.Sites.TryGetValue(streamerID, out SiteSettingsUser us) && us != null) userSettings = us;
				else userSettings = new SiteSettingsUser() { NodeID = streamerID, Name = site.Name };
			}

			Type scriptClass = GetScriptClass(site, scriptFile);
			if (scriptClass == null) return null;

			lock (_lock)
			{
				// another thread may have made it meanwhile
				s = _streamers.FirstOrDefault(X => X.ForQuotes && X.StreamerID == streamerID && !X.IsKilled);
				if (s == null)
				{
					s = new Streamer(site, userSettings, scriptClass, true);
					_streamers.Add(s);
				}
				else return s;
			}
			if (!NoLog && MTLogging.Level(10)) Trace.WriteLine($"StreamerSystem.GetStreamer: NEW streamer {streamerID}, InstanceID={s.InstanceID} (from {reqSource})", "~INF~");
			OnStreamersChanged(ValueChangeType.Added, s.InstanceID);
			if (!PauseNewStreamers) s.Start(false);
			return s;
		}

		/// <summary>the streamer of that instance ID; null when it is gone</summary>
		public Streamer GetStreamer(long instanceID, string reqSource = null)
		{
			lock (_lock) return _streamers.FirstOrDefault(X => X.InstanceID == instanceID && !X.IsKilled);
		}

		public List<Streamer> GetStreamerList()
		{
			lock (_lock) return _streamers.Where(X => !X.IsKilled).ToList();
		}

		/// <summary>
		/// The trading streamer of an account key ("SITE:ACCOUNT"), made and started for the
		/// trade login (TradeSettingsUser) that holds the account. OnlyInitialized: only an
		/// existing one. TempIfNew: with no configured login, a temporary one of the site.
		/// </summary>
		public IBaseStreamer GetTradeStreamer(string AccountKey, bool OnlyInitialized = false, bool TempIfNew = false)
		{
			if (string.IsNullOrWhiteSpace(AccountKey)) return null;
			string siteID = MTTradeManager.GetSiteIDFromKey(AccountKey);
			string accountID = MTTradeManager.GetAccountIDFromKey(AccountKey);
			TradeSettingsUser login = null;
			if (MTSettings.IsUserLoaded)
			{
				foreach (TradeSettingsUser tsu in MTSettings.TradeSites.Values.ToList())
				{
					if (tsu.SiteID != siteID) continue;
					if (tsu.GetAccount(accountID) != null) { login = tsu; break; }
				}
			}
			return FindOrMakeTradeStreamer(siteID, login, OnlyInitialized, TempIfNew, null);
		}

		/// <summary>the trading streamer of an account (see the account key overload)</summary>
		public IBaseStreamer GetTradeStreamer(TradeAccount account, SiteSettingsUser userSettings = null, bool OnlyInitialized = false, bool TempIfNew = false, string reqSource = null)
		{
			if (account == null) return null;
			TradeSettingsUser login = (userSettings as TradeSettingsUser) ?? account.Parent;
			return FindOrMakeTradeStreamer(account.SiteID ?? login?.SiteID, login, OnlyInitialized, TempIfNew, reqSource);
		}

		private IBaseStreamer FindOrMakeTradeStreamer(string siteID, TradeSettingsUser login, bool OnlyInitialized, bool TempIfNew, string reqSource)
		{
			if (string.IsNullOrWhiteSpace(siteID)) return null;
			Streamer s;
			TradeSettingsUser asked = login;
			Func<Streamer, bool> isTheOne = X => !X.ForQuotes && !X.IsKilled && X.StreamerID == siteID &&
				(asked == null ? X.IsTemp : (X.UserSiteInfo == asked || (X.UserSiteInfo as TradeSettingsUser)?.NodeID == asked.NodeID));
			lock (_lock)
			{
				s = _streamers.FirstOrDefault(isTheOne);
				if (s != null || OnlyInitialized) return s;
			}
			if (login == null)
			{
				if (!TempIfNew) return null;
				login = new TradeSettingsUser() { SiteID = siteID, IsTemp = true };
			}

			SiteSettingsGeneric site = MTSettings.CurrentApp.GetSite(siteID);
			if (site == null || string.IsNullOrWhiteSpace(site.FileName)) return null;
			Type scriptClass = GetScriptClass(site, null);
			if (scriptClass == null || !typeof(ITradeStreamerScript).IsAssignableFrom(scriptClass)) return null;

			lock (_lock)
			{
				// another thread may have made it meanwhile
				s = _streamers.FirstOrDefault(isTheOne);
				if (s != null) return s;
				s = new Streamer(site, login, scriptClass, false, login.IsTemp);
				_streamers.Add(s);
			}
			if (MTLogging.Level(10)) Trace.WriteLine($"StreamerSystem.GetTradeStreamer: NEW trading streamer {siteID} for {login.NodeID}, InstanceID={s.InstanceID} (from {reqSource})", "~INF~");
			OnStreamersChanged(ValueChangeType.Added, s.InstanceID);
			if (!PauseNewStreamers) s.Start(false);
			return s;
		}
		#endregion

		#region Script
		/// <summary>
		/// The script class of a site: compiled at run time from section 1 of its *.site file
		/// (or from scriptFile), against the program's own assemblies. Compiled once per file
		/// version. Null (and the errors logged) when it does not compile.
		/// </summary>
		private Type GetScriptClass(SiteSettingsGeneric site, string scriptFile)
		{
			string file = string.IsNullOrWhiteSpace(scriptFile) ? site.FileName : scriptFile;
			string key;
			try { key = file + "|" + File.GetLastWriteTimeUtc(file).Ticks; }
			catch (Exception) { key = file; }
			lock (_scriptClasses)
			{
				if (_scriptClasses.TryGetValue(key, out Type t)) return t;
			}
			try
			{
				string source = string.IsNullOrWhiteSpace(scriptFile)
					? MTFiles.LoadAppFile(site.FileName, MTSettings.AppCryptObj, 1)
					: File.ReadAllText(scriptFile);

				RuntimeScript rs = new RuntimeScript();
				rs.TempFilePath = Path.Combine(streamerBase.TempPath, "Compile");
				rs.KeepFiles = false;
				foreach (string r in ScriptReferences()) rs.References.Add(r);
				rs.Compile(ref source);
				Type t = rs.GetClass(null, typeof(IStreamerScript));
				site.CompiledType = t;
				lock (_scriptClasses) _scriptClasses[key] = t;
				return t;
			}
			catch (RuntimeCompileException rce)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
					null, rce.CompileErrorsStr, rce, $"Site script of {site.ID}: {file}"));
			}
			catch (Exception ex)
			{
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
					null, null, ex, $"Site script of {site.ID}: {file}"));
			}
			return null;
		}

		/// <summary>
		/// The assemblies a site script compiles against: the framework parts it may use and the
		/// program's own built assemblies (PRIRONOR.exe and the PRIRONOR.*.dll beside it).
		/// </summary>
		private static IEnumerable<string> ScriptReferences()
		{
			Type[] types =
			{
				typeof(object), typeof(Uri), typeof(System.Linq.Enumerable), typeof(System.Xml.XmlDocument), typeof(System.Xml.Linq.XElement),
				typeof(System.Data.DataTable), typeof(System.Drawing.Color), typeof(System.Windows.Forms.Form), typeof(System.Net.Http.HttpClient),
				typeof(System.Runtime.Serialization.DataContractAttribute), typeof(Newtonsoft.Json.Linq.JObject),
				typeof(Streamer), typeof(MTError), typeof(MTSymbol), typeof(IBaseStreamer), typeof(SymbolData), typeof(MTFiles),
			};
			return types.Select(T => T.Assembly.Location).Where(L => !string.IsNullOrWhiteSpace(L)).Distinct();
		}
		#endregion

		#region Close
		/// <summary>Remembers a streamer whose login dialog was skipped during a layout reload.</summary>
		public void StreamerSkippedLogin(long instanceID)
		{
			lock (_skippedLogins) if (!_skippedLogins.Contains(instanceID)) _skippedLogins.Add(instanceID);
		}

		/// <summary>Closes every streamer of a site.</summary>
		public void CloseOne(string streamerID)
		{
			List<Streamer> list;
			lock (_lock) list = _streamers.FindAll(X => X.StreamerID == streamerID);
			foreach (Streamer s in list) Close(s);
		}

		public void CloseOne(long instanceID)
		{
			Streamer s;
			lock (_lock) s = _streamers.FirstOrDefault(X => X.InstanceID == instanceID);
			if (s != null) Close(s);
		}

		/// <summary>Closes the quote streamers, and the trading ones too with includeTrading.</summary>
		public void CloseAll(bool includeTrading = true)
		{
			List<Streamer> list;
			lock (_lock) list = _streamers.FindAll(X => includeTrading || X.ForQuotes);
			foreach (Streamer s in list) Close(s);
		}

		/// <summary>Kills every streamer at once (shutdown).</summary>
		public void KillAll()
		{
			List<Streamer> list;
			lock (_lock)
			{
				list = new List<Streamer>(_streamers);
				_streamers.Clear();
			}
			System.Threading.Tasks.Parallel.ForEach(list, s => s.Kill());
			foreach (Streamer s in list) OnStreamersChanged(ValueChangeType.Removed, s.InstanceID);
		}

		private void Close(Streamer s)
		{
			lock (_lock) _streamers.Remove(s);
			s.Kill();
			OnStreamersChanged(ValueChangeType.Removed, s.InstanceID);
		}

		public void Dispose()
		{
			KillAll();
		}
		#endregion

		#region Validation
		/// <summary>
		/// A source ID read from a layout: itself when its site is installed (or is SMART), else
		/// SMART, the automatic choice. allowMissing keeps an unknown ID as it is.
		/// </summary>
		public static string ValidateStreamerID(string streamerID, bool allowMissing)
		{
			if (string.IsNullOrWhiteSpace(streamerID) || streamerID == "SMART") return streamerID;
			if (allowMissing || MTSettings.CurrentApp?.SiteExists(streamerID) == true) return streamerID;
			return "SMART";
		}

		/// <summary>
		/// An account key read from a layout: itself when the account is configured, else the key
		/// of a configured account of the same account ID, else null. Unchanged while no user
		/// is loaded.
		/// </summary>
		public static string ValidateAccountKey(string accountKey)
		{
			if (string.IsNullOrWhiteSpace(accountKey) || !MTSettings.IsUserLoaded) return accountKey;
			string accountID = MTTradeManager.GetAccountIDFromKey(accountKey);
			TradeAccount sameID = null;
			foreach (TradeSettingsUser tsu in MTSettings.TradeSites.Values.ToList())
			{
				if (tsu.Accounts == null) continue;
				foreach (TradeAccount acc in tsu.Accounts)
				{
					if (acc.AccountKey == accountKey) return accountKey;
					if (sameID == null && acc.AccountID == accountID) sameID = acc;
				}
			}
			return sameID?.AccountKey;
		}
		#endregion
	}
}
