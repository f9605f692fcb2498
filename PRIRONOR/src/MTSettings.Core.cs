/*
 * Holds the static identity, file locations, account state, per-user configuration objects and
 * change-event plumbing of the settings class. Identity values come from the running executable:
 * ExeID feeds the single-instance event name and the log file name. GetBinFileName prefixes data
 * file names with the signed-in user's name, so each user gets a separate set of files.
 * Configuration objects live in private fields alongside reader-writer locks, and Save writes the
 * account cache and app config first and the per-user objects only once AccountCryptObj has a key.
 * Change notifications go through OnPropertyChanged, which holds them while PropertyChangedPause
 * is in effect and can replay them once on release.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.ChartPattern;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR
{
	/// <summary>
	/// The core of the settings class: who the program is (ExeID, version, machine), where its
	/// files live, the crypto and account objects, the per-user config objects and their locks,
	/// Save, the change-event plumbing and the run-time flags the start sets per account.
	/// </summary>
	public static partial class MTSettings
	{
		#region Identity
		/// <summary>
		/// Forwards to Program.CurrentApp on every read, so it always reflects the instance the
		/// program holds at that moment.
		/// </summary>
		public static App CurrentApp => Program.CurrentApp;

		public const string AppName = "ChartPattern Trader";
		public const string AppProtocolName = "cptrader";
		public const string BUILD_NAME = AppName;
		public const string SupportEmail = "support@appvendor.example";
		public const string ImageMark = AppName;
		public const int TRADELOG_NUMDAYSSAVED = 10;

		/// <summary>
		/// Changed only through SetEXEID, which leaves this initial value in place when no usable
		/// executable name is found.
		/// </summary>
		public static string ExeID { get; private set; } = "VALBETOR";

		/// <summary>
		/// The name of the single-instance event, and of the pipe the later launches write to, both
		/// follow the executable's name, so two differently named copies run side by side.
		/// </summary>
		public static void SetEXEID()
		{
			// A missing entry assembly gives an empty name, which the next test rejects, so ExeID
			// stays unchanged; an executable named MyTrader.exe gives MYTRADER.
			string exe = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? "");
			// The comparison ignores case, so PRIRONOR.exe, prironor.exe and similar spellings all
			// keep the default ExeID.
			if (!string.IsNullOrWhiteSpace(exe) && !exe.Equals("PRIRONOR", StringComparison.InvariantCultureIgnoreCase))
				ExeID = exe.ToUpperInvariant();
		}

		/// <summary>
		/// With ExeID MYTRADER the event name is MYTRADER-AppEvent.
		/// </summary>
		public static string AppEventName => $"{ExeID}-AppEvent";

		/// <summary>
		/// Read from the executing assembly on every access, not cached.
		/// </summary>
		public static Version AppVersion => Assembly.GetExecutingAssembly().GetName().Version;
		public static Version LastAppVersion => LayoutConfig?.LastAppVersion ?? new Version(0, 0, 0, 0);

		public static string MachineID => MachineFingerprint.Value();

		public static string AppUserAgent => $"{AppName.Replace(" ", "")}/{AppVersion}";

		/// <summary>
		/// Pointer size tells the bitness of the running process, not of the operating system.
		/// </summary>
		public static bool Is32Bit => IntPtr.Size == 4;

		/// <summary>
		/// Captured once, in UTC, when the class is first initialized.
		/// </summary>
		public static readonly DateTime APP_StartTime = DateTime.UtcNow;

		public static (string Name, string ID) Platform => (AppName, "CPT");

		public static string SystemInfoLog { get; set; }
		public static string ExternalIP { get; set; }
		public static string AppUserEmail { get; set; }
		public static string WSAPI_Allow_List { get; set; }
		public static int GC_Call_Sec { get; set; } = 0;
		public static bool ForceAppUpdate { get; set; }
		#endregion

		#region Vendor services
		/// <summary>
		/// Base address of the vendor's web services (sign-in, updates, the LULD file, log upload).
		/// The start reads /VENDORURL=... (see App.GetCommandLine); every vendor address of the
		/// program is built on it.
		/// </summary>
		public static string VendorServicesURL { get; set; } = null;

		/// <summary>
		/// Gives the vendor address to call: the fixed address as the code names it, or the same
		/// path and query on the server /VENDORURL points at.
		/// </summary>
		public static string VendorURL(string url)
		{
			// Returns url unchanged when there is no override or the url is blank.
			if (string.IsNullOrWhiteSpace(VendorServicesURL) || string.IsNullOrWhiteSpace(url)) return url;
			// url must be an absolute address here, because the Uri constructor throws on a
			// relative one.
			Uri u = new Uri(url);
			// Only the path and query of the fixed address survive, and the trailing slash of the
			// override is trimmed first, so an override ending in a slash and a path starting with
			// one join without a double slash.
			return VendorServicesURL.TrimEnd('/') + u.PathAndQuery;
		}

		/// <summary>
		/// Built on each read, so a VendorServicesURL set later in the start still applies.
		/// </summary>
		public static string ShareURL => VendorURL("https://www.appvendor.example/Trader/AuthAPI/");
		public static string SiteLoginURL => VendorURL("https://www.appvendor.example/Trader/Login/");
		#endregion

		#region Paths
		private const string AppFolderName = "ChartPattern Trader";

		/// <summary>
		/// Folder of the executing assembly, which is not necessarily the entry executable that
		/// SetEXEID reads.
		/// </summary>
		public static string AppExePath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		/// <summary>
		/// The program's own data (sites, indicators, themes, colour schemes, main.app.config).
		/// </summary>
		public static string AppDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolderName, "AppData");
		public static string UserLocalDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolderName);
		public static string UserRoamingDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppFolderName);
		/// <summary>
		/// The Personal special folder is the user's Documents folder.
		/// </summary>
		public static string DocumentsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolderName);
		/// <summary>
		/// With ExeID MYTRADER the log is Logs\MYTRADER.log under the local data folder, so
		/// differently named copies write separate logs.
		/// </summary>
		public static string LogFileName => Path.Combine(UserLocalDataPath, "Logs", ExeID + ".log");
		public static string ImageCachePath => Path.Combine(UserLocalDataPath, "ImageCache");
		public static string HelpFilePath => Path.Combine(AppExePath, "Help");
		public static string PaintbarDefPath => Path.Combine(UserRoamingDataPath, "Paintbars");
		/// <summary>
		/// Global paintbar definitions sit under the program's AppData folder, while per-user ones
		/// sit under the roaming folder.
		/// </summary>
		public static string PaintbarGlobalDefPath => Path.Combine(AppDataPath, "Paintbars");
		public static readonly string[] PaintbarGlobalIDPrefixes = new string[] { "CPT_", "GLOBAL_" };
		public static string TranslateGlobalDefPath => Path.Combine(AppDataPath, "Translate");
		public static string IQXPSoundPath => Path.Combine(AppDataPath, "Sounds");

		/// <summary>
		/// The start time to the second plus the process id, so two runs started in the same second
		/// still get separate temp folders; computed once per run.
		/// </summary>
		private static readonly string _sessionID = $"{DateTime.UtcNow:yyyyMMddHHmmss}_{Process.GetCurrentProcess().Id}";
		/// <summary>
		/// A folder of the system temp folder for this run only.
		/// </summary>
		public static string SessionTempPath => Path.Combine(Path.GetTempPath(), AppFolderName.Replace(" ", ""), _sessionID);
		public static string SessionTempCompilePath => Path.Combine(SessionTempPath, "Compile");
		public static string SessionTempCompileErrorsPath => Path.Combine(SessionTempPath, "CompileErrors");
		public static string SessionTempUpdatePath => Path.Combine(SessionTempPath, "Updates");
		public static bool SkipTempFolderUpdateClear { get; set; }

		/// <summary>
		/// {0} is a composite-format placeholder filled in by string.Format.
		/// </summary>
		public const string TipOfTheDayFileName = "TipsOfTheDay{0}.xml";
		public const string ExportFileExtension = "CPTExport";
		public const string SDATA_CORE_FILENAME = "SDATA.BIN";
		public const string SQLNEWS_CORE_FILENAME = "SNEWS.SqLite";
		private const string EXPORT_SEC_UserSettings = "UserSettings";
		private const string EXPORT_SEC_Layouts = "Layouts";
		private const string EXPORT_SEC_ColLayouts = "ColumnLayouts";
		private const string EXPORT_SEC_ChartTemplates = "ChartTemplates";
		private const string EXPORT_SEC_OptRiskSettings = "OptionRisk";
		private const string EXPORT_SEC_Paintbars = "Paintbars";
		private const string EXPORT_SEC_SUPPORT = "Support";
		private const string EXPORT_SEC_DATA = "Data";

		/// <summary>
		/// The data files of a user lie in the local data folder, one set per user.
		/// </summary>
		public static string GetBinFileName(string name)
		{
			// A blank username gives no prefix; otherwise the file-name form of the name plus an
			// underscore is prepended, so a file-name form U1 and name SDRAW.SqLite give
			// U1_SDRAW.SqLite.
			string user = string.IsNullOrWhiteSpace(AppAccount.Username) ? "" : FileNameFromUserName(AppAccount.Username) + "_";
			return Path.Combine(UserLocalDataPath, user + name);
		}

		/// <summary>
		/// Computed on each read, so it follows whichever user is signed in at the time.
		/// </summary>
		public static string SDRAWFileName => GetBinFileName("SDRAW.SqLite");

		/// <summary>
		/// Points at HKEY_CURRENT_USER\SOFTWARE\ChartPattern Trader.
		/// </summary>
		public static ModifyRegistry RegKeyCurrentUser { get; } = new ModifyRegistry() { BaseRegistryKey = Registry.CurrentUser, SubKey = @"SOFTWARE\" + AppFolderName };

		public static void OpenExternal(string fileName)
		{
			// UseShellExecute lets the shell open documents and web addresses with their
			// associated program, not only executables.
			Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
		}

		public static void OpenExternal(string fileName, string arguments)
		{
			Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
		}
		#endregion

		#region Crypto and account
		/// <summary>
		/// Reads the program's own files. Its key is not part of this build, so only files in the
		/// clear open with it.
		/// </summary>
		public static ICrypto AppCryptObj { get; } = new CryptoAES();
		/// <summary>
		/// Save writes the per-user objects only while this is set and has its key.
		/// </summary>
		public static ICrypto AccountCryptObj { get; set; }
		public static bool NoEncryption { get; set; }

		public static AppAccountSettingsClass AppAccount { get; } = new AppAccountSettingsClass();

		/// <summary>
		/// Logged in needs both the account flag and a non-blank AEK.
		/// </summary>
		public static bool IsAppLoggedIn => AppAccount.IsLoggedIn && !string.IsNullOrWhiteSpace(AppAccount.AEK);
		public static bool IsAdmin => AppAccount.IsAdmin;
		public static bool APIPermittedHTTP => AppAccount.APIPermittedHTTP;
		public static bool APIPermittedWS => AppAccount.APIPermittedWS;
		public static bool APIPermittedPASTE => AppAccount.APIPermittedWS;
		public static bool CryptoArbitragePermitted => AppAccount.CryptoArbitragePermitted;

		/// <summary>
		/// Null means no override; once the setter runs, the override stays for the rest of the
		/// run, since the setter cannot put null back.
		/// </summary>
		private static bool? _isDeveloper = null;
		/// <summary>
		/// The account's developer flag, unless the start set it otherwise (/NODEV, dev accounts).
		/// </summary>
		public static bool IsDeveloper
		{
			get { return _isDeveloper ?? AppAccount.IsDeveloper; }
			set { _isDeveloper = value; }
		}
		public static bool IsCoreDeveloperBASE { get; set; }
		/// <summary>
		/// Needs both the base flag and the effective developer flag, so a developer override of
		/// false also turns this off.
		/// </summary>
		public static bool IsCoreDeveloper => IsCoreDeveloperBASE && IsDeveloper;
		public static bool IsAEKBypass { get; set; }
		public static bool AEKBypassClearAccounts { get; set; }

		/// <summary>
		/// The user's data feed and broker logins are secrets: the log gets a hash of them.
		/// </summary>
		public static string CryptUserInfo(string userSiteInfo)
		{
			// Null and empty values are returned as they are, so an absent login logs as nothing
			// rather than as a hash.
			if (string.IsNullOrEmpty(userSiteInfo)) return userSiteInfo;
			// The leading # marks the value as a hash in the log, followed by the hex SHA1 digest.
			return "#" + Hash.ComputeHashHex(userSiteInfo, "SHA1", System.Text.Encoding.ASCII.GetBytes(""));
		}

		public static string CryptUserInfo(SiteSettingsUser info)
		{
			// The hash covers the username and password joined; a null info object passes null
			// through and yields null.
			return CryptUserInfo(info == null ? null : info.Username + info.Password);
		}

		/// <summary>
		/// Moves a user's files to the new user name when the server renamed the account.
		/// </summary>
		public static void AppUpdateUsername(string oldUsername, string newUsername)
		{
			// Does nothing when either name is blank or both are the same.
			if (string.IsNullOrWhiteSpace(oldUsername) || string.IsNullOrWhiteSpace(newUsername) || oldUsername == newUsername) return;
			string oldName = FileNameFromUserName(oldUsername), newName = FileNameFromUserName(newUsername);
			foreach (string dir in new string[] { UserRoamingDataPath, UserLocalDataPath })
			{
				if (!Directory.Exists(dir)) continue;
				// The oldName plus underscore pattern matches exactly the prefix GetBinFileName
				// puts on a user's files.
				foreach (string file in Directory.GetFiles(dir, oldName + "_*"))
				{
					// Substring keeps everything after the old prefix, so OLD_SDATA.BIN with new
					// file-name form NEW becomes NEW_SDATA.BIN.
					string target = Path.Combine(dir, newName + Path.GetFileName(file).Substring(oldName.Length));
					try
					{
						// Files are copied, not moved, and an existing target is never
						// overwritten, so the old files remain and data already under the new name
						// wins.
						if (!File.Exists(target)) File.Copy(file, target);
					}
					catch (Exception ex)
					{
						// A failing file is logged and the loop goes on with the rest.
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, $"AppUpdateUsername: {file}");
					}
				}
			}
		}

		public static List<string> UserAccountDatafeeds { get; } = new List<string>();
		#endregion

		#region Run-time flags the start sets
		public static bool ShowImbalances { get; set; }
		public static bool ShowSorters { get; set; }
		public static bool ShowFloatColumn { get; set; }
		public static bool AllowPaintbarHotkeys { get; set; }
		public static bool AllowHeadlineSearch { get; set; }
		public static bool AllowMultiScan { get; set; } = true;
		public static bool AllowMultiScanResult { get; set; }
		public static bool AllowChartTradeBeads { get; set; } = true;
		/// <summary>
		/// Bit tests against the account's login flags; any other flags set alongside do not
		/// matter.
		/// </summary>
		public static bool AllowChartMaxPain => (AppAccount.Flags & LoginFlags.MAXPAIN) != 0;
		public static bool AllowChartInterestTree => (AppAccount.Flags & LoginFlags.INTERESTTREE) != 0;
		public static bool AppOptionsEnabled { get; set; } = true;
		public static bool FastCharts { get; set; }
		public static bool HotkeyCustomLog { get; set; }
		public static bool DASHBOARD_ShowStats { get; set; }
		public static bool CHARTS_ShowHistChange { get; set; }
		public static bool SETTIINGS_AllowGeneralTradingDev { get; set; }
		public static bool UseColorSchemeForSelectionTables { get; set; }
		public static bool OmitChartImageMarks { get; set; }
		public static bool CustGridColorSet { get; set; }
		public static bool CustDebuggingOptions { get; set; }
		/// <summary>
		/// Inverts the account restriction: conditional orders are shown unless the account
		/// restricts them.
		/// </summary>
		public static bool ShowOrdersConditional => !AppAccount.RESTRICT_ConditionalOrders;
		public static bool TRADE_LogPriceChange { get; set; }
		public static bool UpdateLEDForThemed { get; set; }
		public static bool _DEBUG_LOG_HistChartRecalcs { get; set; }
		public static int LEVELII_SaveBidAskSizeDecimal { get; set; } = 2;
		public static bool PRESSURE_ShowNetImbalance_REF { get; private set; }
		public static ExportContent CUST_EXPORT_CONTENT { get; set; } = ExportContent.None;
		public static bool CheckUpdatesOnExitONETIME { get; set; }
		public static bool FileDlgFirstTime { get; set; } = true;
		public static DateTime NoPerformancePromptTTL { get; set; } = DateTime.MinValue;
		public static string LastManualScriptID { get; set; }
		public static string LastManualScriptFile { get; set; }
		public static ThreadPriority WinThreadPriority { get; set; } = ThreadPriority.Normal;

		public const int MIN_COL_WIDTH = 12;
		public const int CapsuleSubmitClickCheck = 500;
		public const int MaxRecentFiles = 10;
		public const int CHART_MaxCustFibLevels = 12;
		public const string SAVEDORDERBUTTON_Separator = "|";
		public static readonly string[] SAVEDORDERBUTTON_SplitSeparator = new string[] { SAVEDORDERBUTTON_Separator };
		/// <summary>
		/// ClearData treats a list of this many symbols or more as a batch, which is then subject
		/// to the lockout.
		/// </summary>
		public const int ClearDataMinBatchSize = 5;
		/// <summary>
		/// 10000 ms, so batch clears are at least 10 seconds apart.
		/// </summary>
		public const int ClearDataLockoutMilliseconds = 10000;
		/// <summary>
		/// 30 days in ticks: 30 times 864,000,000,000 ticks per day.
		/// </summary>
		public static readonly long INACTIVE_SYMBOL_AGE = 30 * TimeSpan.TicksPerDay;
		public static readonly DateTime AMTD_DepricateDate = new DateTime(2024, 5, 13);
		/// <summary>
		/// At least two and at most eight decimals, so 1234.5 shows as 1,234.50 and 0.00012345 as
		/// 0.00012345.
		/// </summary>
		public const string PriceCryptoFormat = "#,##0.00######";
		/// <summary>
		/// No forced decimals, so 2 shows as 2 and 1.5 as 1.5, up to eight places.
		/// </summary>
		public const string QuantityCryptoFormat = "#,##0.########";
		public const SmoothingMode DoAntialiasing = SmoothingMode.AntiAlias;
		public const SmoothingMode NoAntialiasing = SmoothingMode.None;
		public static readonly List<string> CryptoSiteIDs = new List<string>();
		public static MTUtil.Shape ActiveWinBadgeShape { get; set; } = MTUtil.Shape.Round;
		public static Color ActiveWinBadgeColor { get; set; } = Color.LimeGreen;
		public const string TranslateParseTag_SettingsLeftMenu = "SettingsLeftMenu";

		/// <summary>
		/// MinValue so the first batch clear of a run is never blocked by the lockout.
		/// </summary>
		private static DateTime ClearDataLastBatchDT = DateTime.MinValue;
		/// <summary>
		/// Zero means no SNTP sync is running; SyncTime increments it and its task resets it to
		/// zero.
		/// </summary>
		private static int inSyncTimeCount = 0;
		/// <summary>
		/// MinValue so the retry-interval test in CheckSyncTime passes on the first check of a run.
		/// </summary>
		private static DateTime LastTimeSyncTried = DateTime.MinValue;
		private static bool InGetLULD = false;
		private static bool PromptedMaxTradeAccounts = false;
		private static bool CachedAccountsCleaned = false;
		private static DateTime _lastAccountAccessPrompt = DateTime.MinValue;
		private static bool? _devEnvirontment = null;
		private static bool? _isDevRapidStart = null;
		private static bool _defaultPopupAutoClose = true;
		/// <summary>
		/// Tested and set under _showPrintPreviewLock in ShowPrintPreview, and cleared in its
		/// finally block.
		/// </summary>
		private static bool _inShowPrintPreview = false;
		private static readonly object _showPrintPreviewLock = new object();
		/// <summary>
		/// Set by ShowImport before the import window is created or brought forward; null means no
		/// initial file.
		/// </summary>
		private static string ShowImportFile = null;
		private static List<KeyValuePair<int, string>> _clearDataIntradayOptions = null;
		private static List<KeyVal> _default_PRICE_Spins = null;
		private static List<KeyVal> _default_NONTRADE_PRICE_Spins = null;
		private static List<KeyVal> _default_OPTION_PRICE_Spins = null;
		private static List<KeyVal> _default_QTY_Spins = null;
		private static List<KeyVal> _default_PERCENT_Spins = null;
		private static DateTime _trade_LimitToCloseExpireTime = DateTime.MinValue;
		private static OptionChains _optionChains = null;
		private static TraceLinkManager _traceLinkMgr = new TraceLinkManager();
		private static VisualStyle _visualStyle = VisualStyle.Office2010Silver;
		private static int _inVisualStyleChangedCounter = 0;
		/// <summary>
		/// Captured at type initialization, before the program changes the culture, so the starting
		/// culture can still be told apart.
		/// </summary>
		private static readonly string _originalCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
		private static System.Globalization.CultureInfo _appCulture = System.Globalization.CultureInfo.CurrentCulture;
		private static MTLanguages? _appLanguagePENDING = null;
		/// <summary>
		/// Charts slow down with the number of open windows unless this is set (for measuring).
		/// </summary>
		private static bool Charts_no_increase = false;

		/// <summary>
		/// The program's own settings (the .config file beside the program): the time servers and
		/// how often the clock is synced (minutes).
		/// </summary>
		public static class AppSettings
		{
			public static string[] SNTPServers
			{
				get
				{
					// Read from the configuration file on every access.
					string s = System.Configuration.ConfigurationManager.AppSettings["SNTPServers"];
					// Splits on commas, semicolons and spaces and drops empty entries, so "a, b;c"
					// gives three servers and "a,,b" gives two; a missing or blank value gives
					// null.
					return string.IsNullOrWhiteSpace(s) ? null : s.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			/// <summary>
			/// Defaults to 12 * 60 = 720 minutes (12 hours) when the key is absent or unreadable.
			/// </summary>
			public static long MinTimeSyncInterval => ReadLong("MinTimeSyncInterval", 12 * 60);
			/// <summary>
			/// Defaults to 30 minutes.
			/// </summary>
			public static long MinTimeSyncRetryInterval => ReadLong("MinTimeSyncRetryInterval", 30);

			private static long ReadLong(string key, long defaultValue)
			{
				long v;
				// A missing key or a non-numeric value falls back to the default rather than
				// throwing.
				return long.TryParse(System.Configuration.ConfigurationManager.AppSettings[key], out v) ? v : defaultValue;
			}
		}
		#endregion

		#region Sound, versions, colours, layout
		public static int GlobalSoundVolume
		{
			get { return AppConfig.GlobalSoundVolume; }
			set
			{
				// The value is stored first, then pushed to text-to-speech, then announced, so
				// handlers read the new value.
				AppConfig.GlobalSoundVolume = value;
				TextToSpeech.GlobalVolume = value;
				// Raised on a background task, so handlers do not run on the caller's thread.
				OnPropertyChangedAsync(GlobalVolumeChanged, nameof(GlobalSoundVolume));
			}
		}
		public static bool GlobalSoundMuted
		{
			get { return AppConfig.GlobalSoundMuted; }
			set
			{
				AppConfig.GlobalSoundMuted = value;
				// Unlike the volume setter, nothing is pushed to TextToSpeech here; only the
				// change event is raised.
				OnPropertyChangedAsync(GlobalVolumeChanged, nameof(GlobalSoundMuted));
			}
		}

		public static Version LastFullVer { get => AppConfig.LastFullVer; set => AppConfig.LastFullVer = value; }
		public static Version LastQuietVer { get => AppConfig.LastQuietVer; set => AppConfig.LastQuietVer = value; }
		public static Version LastBetaVer { get => AppConfig.LastBetaVer; set => AppConfig.LastBetaVer = value; }
		public static Version LastCheckedAppVer { get => AppConfig.LastCheckedAppVer; set => AppConfig.LastCheckedAppVer = value; }

		/// <summary>
		/// Falls back from the user's chosen scheme to the first loaded scheme, and to null when
		/// neither exists.
		/// </summary>
		public static string CurrentColorSchemeID => RUserConfig?.CurrentColorSchemeID ?? CurrentApp.ColorSchemes?.Schemes?.FirstOrDefault()?.ID;
		/// <summary>
		/// Null when the colour schemes are not loaded, through the null-conditional indexer.
		/// </summary>
		public static ColorScheme CurrentColors => CurrentApp.ColorSchemes?[CurrentColorSchemeID];

		public static MTConfigList<MTLayoutBase> CurrentLayout
		{
			get { return LayoutConfig?.CurrentLayout; }
			// The assignment is silently ignored while no layout config is loaded.
			set { if (LayoutConfig != null) LayoutConfig.CurrentLayout = value; }
		}
		public static List<string> CurrentLayoutOrder
		{
			get { return LayoutConfig?.CurrentLayoutOrder; }
			set { if (LayoutConfig != null) LayoutConfig.CurrentLayoutOrder = value; }
		}

		public static TranslateData Translate { get; } = new TranslateData();
		/// <summary>Keeps the quote grids' inline charts up to date in the background.</summary>
		public static ChartThreadManager ChartThreadManager { get; } = new ChartThreadManager();

		public static SDraw SDRAW
		{
			get
			{
				// The lock makes sure only one SDraw is created and opened even when several
				// threads read at once.
				lock (SDRAWLock)
				{
					// Created only once a username exists; before sign-in this returns null, and a
					// later read opens it.
					if (_sDRAW == null && !string.IsNullOrWhiteSpace(AppAccount.Username))
					{
						SDraw sd = new SDraw();
						sd.IsDev = IsDeveloper;
						// Opened before being published to the field, so no reader ever gets an
						// unopened instance.
						sd.Open(SDRAWFileName);
						_sDRAW = sd;
					}
					return _sDRAW;
				}
			}
		}

		/// <summary>
		/// Selection colours of a grid from the current colour scheme.
		/// </summary>
		public static void SetGridSelectionColors(C1.Win.C1FlexGrid.C1FlexGrid grid)
		{
			ColorScheme cs = CurrentColors;
			// Does nothing for a null grid or when no colour scheme is loaded.
			if (grid == null || cs == null) return;
			grid.Styles.Highlight.BackColor = cs.SelectionBackColor;
			grid.Styles.Highlight.ForeColor = cs.SelectionForeColor;
		}
		#endregion

		#region Sources
		/// <summary>
		/// The first site listed for level 1 data, or null when there is none.
		/// </summary>
		public static string DefaultL1SourceID => CurrentApp.GetSiteList(StreamerSymbolSubType.L1).FirstOrDefault()?.ID;
		public static string DefaultL2SourceID => CurrentApp.GetSiteList(StreamerSymbolSubType.L2).FirstOrDefault()?.ID;
		public static string DefaultOptChainSourceID => CurrentApp.GetSiteList(StreamerSymbolSubType.OptionChain).FirstOrDefault()?.ID;

		/// <summary>
		/// The source to use for a kind of data: the one asked for when it serves it, else the
		/// last one used for that kind.
		/// </summary>
		public static string GetSource(string streamerID, StreamerSymbolSubType subType)
		{
			SiteSettingsGeneric site = string.IsNullOrWhiteSpace(streamerID) ? null : CurrentApp.GetSite(streamerID);
			// The requested source is kept only when its site exists and supports the kind asked
			// for.
			if (site != null && site.Supports(subType)) return streamerID;
			// Any kind other than L2 falls back to the last L1 source, so a site that only serves
			// L1, asked for L2, yields LastL2SourceID.
			return subType == StreamerSymbolSubType.L2 ? LastL2SourceID : LastL1SourceID;
		}

		/// <summary>
		/// Drops a source that is gone from the user's defaults (all kinds, or the kinds given).
		/// </summary>
		public static void RemoveStreamerReferences(string streamerID = null, StreamerSymbolSubTypeFlags which = StreamerSymbolSubTypeFlags.Any)
		{
			if (RUserConfig == null) return;
			// With no streamerID, an id is gone when its site no longer exists; with one, only ids
			// equal to it are gone; null ids are never gone.
			bool gone(string id) => id != null && (streamerID == null ? CurrentApp.GetSite(id) == null : id == streamerID);
			if ((which & StreamerSymbolSubTypeFlags.Backfill) != 0 && gone(DefaultBackfillSourceID)) DefaultBackfillSourceID = null;
			if ((which & StreamerSymbolSubTypeFlags.BackfillHIST) != 0 && gone(DefaultHistBackfillSourceID)) DefaultHistBackfillSourceID = null;
			// The option default and the last-used map are cleaned only when all kinds are asked
			// for.
			if (which == StreamerSymbolSubTypeFlags.Any)
			{
				if (gone(DefaultOptionSourceID)) DefaultOptionSourceID = null;
				// Keys are copied first, so removing entries does not break the enumeration.
				foreach (string key in RUserConfig.LastUsedID.Keys.ToList())
					if (gone(RUserConfig.LastUsedID[key])) RUserConfig.LastUsedID.Remove(key);
			}
		}
		#endregion

		#region News
		private static readonly object newsSubsLock = new object();
		private static readonly List<string> newsSubs = new List<string>();

		/// <summary>
		/// Starts the streamers of the user's active news sources, once each until ClearNewsSubs.
		/// </summary>
		public static void ProcessNewsSources(List<string> sources)
		{
			if (sources == null) return;
			// Iterates a copy, so the caller's list can change meanwhile.
			foreach (string id in sources.ToList())
			{
				lock (newsSubsLock)
				{
					// The id is recorded before its streamer starts, so a failing start is not
					// retried until ClearNewsSubs; the lock covers only the check and add, and
					// starting runs outside it.
					if (newsSubs.Contains(id)) continue;
					newsSubs.Add(id);
				}
				var streamer = CurrentApp.StreamSys.GetStreamer(id, null);
				// An id with no streamer is skipped but still counts as processed.
				streamer?.Start();
			}
		}

		/// <summary>
		/// Forgets the started news sources (before the streamers close for a user switch or
		/// exit), so the next ProcessNewsSources starts them again.
		/// </summary>
		public static void ClearNewsSubs()
		{
			lock (newsSubsLock) newsSubs.Clear();
		}
		#endregion

		#region Windows opened once
		public static PRIRONOR.SettingsUI.SettingsWindow CurrentSettingsWindow;
		public static PortEditor CurrentPortEditor;
		public static AlertEditor CurrentAlertEditor;
		public static AboutWindow CurrentAboutWindow;
		public static PaintbarListWindow CurrentPaintbarList;
		public static MTPrintPreview CurrentPrintPreview;
		public static SettingsExport CurrentSettingsExport;
		public static SettingsImport CurrentSettingsImport;
		public static TipOfTheDay CurrentTipOfTheDayWindow;
		public static IQXPWindow CurrentIQXPWindow;
		public static IQXPTicksWin CurrentIQXPTicksWin;
		public static int CurrentSettingsWindowStarting = 0;
		public static int CurrentPortEditorStarting = 0;
		public static int CurrentAlertEditorStarting = 0;
		public static int CurrentPaintbarEditorStarting = 0;
		private static WinHost checkUpdatesHost = null;
		private static OpenWinCheck _winCheck = null;
		private static Tips _tipsData = null;
		#endregion

		#region Config objects and their locks
		private static RConfig _roamingUserConfig = null;
		private static bool RUserConfigLoaded = false;
		private static LConfig _localUserConfig = null;
		private static AppConfig _appConfig = null;
		private static MTShortcuts _mtShortcuts = null;
		private static MTHotkeys _hotkeys = null;
		private static MTPortfolios _mtPortfolios = null;
		private static LayoutConfig _layoutConfig = null;
		private static BackfillSymbolLookup _backfillSymbolLookup = null;
		/// <summary>
		/// One slot per value of LookupSymbols.Source; unfilled slots stay null and Save skips
		/// them.
		/// </summary>
		private static readonly LookupSymbolsSave[] _lookupSymbolsSave = new LookupSymbolsSave[Enum.GetValues(typeof(LookupSymbols.Source)).Length];
		private static MTAlerts _mtAlerts = null;
		private static TimeFrames _userTimeFrames = null;
		private static HolidaySets _userHolidaySets = null;
		private static ChartColorSets _userChartColorSets = null;
		private static SDraw _sDRAW = null;

		/// <summary>
		/// Recursion support lets the same thread take these locks again while already holding
		/// them.
		/// </summary>
		private static readonly ReaderWriterLockSlim RUserConfigLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim LUserConfigLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim AppConfigLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim ShortcutsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim SavedOrderLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim PortfolioLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim LayoutLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim ChartTemplateLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim BFLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim AlertsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim UserTimeFramesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim UserHolidaysLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private static readonly ReaderWriterLockSlim UserChartColorSetsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		public static readonly object SDRAWLock = new object();
		private static readonly object saveLock = new object();

		/// <summary>
		/// Writes the account cache and every settings object that is open. With all set (exit,
		/// user switch, backup) the trade and alert logs are written too.
		/// </summary>
		public static void Save(bool all)
		{
			// saveLock serializes Save with itself, including the calls SaveAsync starts.
			lock (saveLock)
			{
				try
				{
					// The account cache and the app config are written even before any account key
					// exists; the app config is written in the clear.
					AppAccount.Save();
					_appConfig?.Save(new CryptoCLEAR());
					// Without an account key nothing else is written; returning inside the lock
					// statement still releases the lock.
					if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return;

					_roamingUserConfig?.Save(AccountCryptObj);
					_localUserConfig?.Save(AccountCryptObj);
					_layoutConfig?.Save(AccountCryptObj);
					_mtPortfolios?.Save(AccountCryptObj);
					_mtShortcuts?.Save(AccountCryptObj);
					_hotkeys?.Save(AccountCryptObj);
					_mtAlerts?.Save(AccountCryptObj);
					_backfillSymbolLookup?.Save(AccountCryptObj);
					_userTimeFrames?.Save(AccountCryptObj);
					_userHolidaySets?.Save(AccountCryptObj);
					_userChartColorSets?.Save(AccountCryptObj);
					foreach (LookupSymbolsSave lss in _lookupSymbolsSave) lss?.Save(AccountCryptObj);

					if (all && _roamingUserConfig != null)
					{
						// The trade log is written only when the user keeps it for at least one
						// day.
						if (_roamingUserConfig.TRADE_SaveTradelogDays > 0) TradeLogSAVE?.Save(AccountCryptObj);
						if (_roamingUserConfig.SaveAlertlogDays > 0 && _mtAlerts != null) AlertLogSAVE?.Save(AccountCryptObj);
						if (_mtAlerts != null) HLAlertLogSAVE?.Save(AccountCryptObj);
					}
				}
				catch (Exception ex)
				{
					// All saves share one try, so an exception stops the remaining saves for this
					// call; it is only logged.
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "MTSettings.Save");
				}
			}
		}

		public static Task SaveAsync()
		{
			// Runs Save(false) on a background task; exceptions are logged rather than thrown to
			// the caller.
			return Task.Factory.StartNew(() => Save(false)).LogExceptions("MTSettings.SaveAsync");
		}
		#endregion

		#region Change events
		private static int propertyChangedPauseCount = 0;
		private static readonly List<(PropertyChangedEventHandler Handler, string Name)> pausedEvents = new List<(PropertyChangedEventHandler, string)>();

		/// <summary>
		/// While paused, change events are held; resuming with release raises the held ones once
		/// each (and without, drops them).
		/// </summary>
		public static void PropertyChangedPause(bool pause, bool release)
		{
			// Held events are collected under the lock but raised after it, so handlers run
			// outside the lock.
			List<(PropertyChangedEventHandler Handler, string Name)> held = null;
			lock (pausedEvents)
			{
				// Pauses nest and resumes never go below zero: pause, pause, resume leaves a count
				// of 1 and events are still held.
				if (pause) propertyChangedPauseCount++;
				else if (propertyChangedPauseCount > 0) propertyChangedPauseCount--;
				if (propertyChangedPauseCount == 0)
				{
					// Distinct compares handler and name together, so a volume changed three times
					// while paused raises one event.
					if (release) held = pausedEvents.Distinct().ToList();
					// The held list is emptied whenever the count reaches zero; without release
					// the held events are dropped.
					pausedEvents.Clear();
				}
			}
			if (held != null)
				foreach (var e in held) OnPropertyChanged(e.Handler, e.Name);
		}

		private static bool holdEvent(PropertyChangedEventHandler handler, string propertyName)
		{
			lock (pausedEvents)
			{
				// When not paused the caller raises the event itself.
				if (propertyChangedPauseCount == 0) return false;
				pausedEvents.Add((handler, propertyName));
				return true;
			}
		}

		public static void OnPropertyChanged(PropertyChangedEventHandler handler, string propertyName)
		{
			// A null handler means no subscribers and nothing is raised.
			if (handler == null || holdEvent(handler, propertyName)) return;
			// The sender is null because the settings are static.
			handler(null, new PropertyChangedEventArgs(propertyName));
		}

		public static void OnPropertyChangedAsync(PropertyChangedEventHandler handler, string propertyName)
		{
			if (handler == null || holdEvent(handler, propertyName)) return;
			// Each event runs on its own task, so the order in which async handlers run is not
			// guaranteed; exceptions are logged.
			Task.Factory.StartNew(() => handler(null, new PropertyChangedEventArgs(propertyName))).LogExceptions("MTSettings.OnPropertyChangedAsync " + propertyName);
		}
		#endregion

		#region Enums
		public enum RecentFileType
		{
			Layout,
			IntradayChartTemplate,
			HistChartTemplate,
			ColLayout,
			OptChainColLayout,
			OptRiskLayout,
			CryptoArbLayout,
			/// <summary>
			/// The aliases share values, so ChartIntraday equals IntradayChartTemplate and
			/// comparisons treat them alike.
			/// </summary>
			ChartTemplate_Intraday = IntradayChartTemplate,
			ChartIntraday = IntradayChartTemplate,
			ChartTemplate_Historical = HistChartTemplate,
			ChartHistorical = HistChartTemplate
		}

		[Flags]
		public enum ClearTempFlags
		{
			None = 0,
			TempFiles = 1,
			ClearCompileData = 2,
			ClearCompileDebugData = 4,
			ClearUpdates = 8,
			/// <summary>
			/// Everything is 15, every flag combined; Misc, Compile and Updates are aliases of
			/// single flags.
			/// </summary>
			Everything = TempFiles | ClearCompileData | ClearCompileDebugData | ClearUpdates,
			Misc = TempFiles,
			Compile = ClearCompileData,
			Updates = ClearUpdates
		}

		public enum CHART_SessionGridLineStyle
		{
			None,
			Line,
			Tick
		}
		#endregion
	}

	/// <summary>
	/// What an export, backup or import holds, and what to do around it (ACTION_*).
	/// </summary>
	[Flags]
	public enum ExportContent : long
	{
		/// <summary>
		/// Content flags use the low bits and can be combined for an export holding several kinds.
		/// </summary>
		None = 0,
		UserSettings = 0x1,
		Portfolios = 0x2,
		CurrentLayout = 0x4,
		ChartColorSets = 0x8,
		TimeframesHolidays = 0x10,
		Layouts = 0x20,
		ColumnLayouts = 0x40,
		ChartTemplates = 0x80,
		Alerts = 0x100,
		Paintbars = 0x200,
		KeyboardShortcuts = 0x400,
		Hotkeys = 0x800,
		OptionRiskSettings = 0x1000,
		Logs = 0x2000,
		LogBackup = 0x4000,
		UserLogs = 0x8000,
		Errors = 0x10000,
		SDATA_First30Secs = 0x20000,
		SNEWS_FromSince = 0x40000,
		/// <summary>
		/// The ACTION flags start at bit 32, which needs the long base type, so they never overlap
		/// content bits.
		/// </summary>
		ACTION_SAVEFIRST = 0x100000000,
		ACTION_NORELOAD = 0x200000000,
		ACTION_SHUTDOWN = 0x400000000,

		/// <summary>
		/// Aliases share the values of the flags above, so either name selects the same content.
		/// </summary>
		Settings = UserSettings,
		LayoutConfig = CurrentLayout,
		Timeframes_Holidays = TimeframesHolidays,
		Shortcuts = KeyboardShortcuts,
		ChartLayouts = Layouts,
		OptColLayouts = ColumnLayouts,
		OptRiskLayouts = OptionRiskSettings,
		LogFiles = Logs,
		LogFilesBakOnly = LogBackup,
		SnapAlerts = UserLogs
	}
}
