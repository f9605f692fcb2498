/*
 * Opens and caches each signed-in user's settings objects: the roaming and local configs,
 * shortcuts, hotkeys, portfolios, layout, symbol lookups, alerts, time frames, holidays and chart
 * colour sets. Each is read from its own encrypted file named after the username. Most getters
 * open their file on first use, using a double-checked reader-writer write lock so only one thread
 * opens it. When the username turns blank, a getter that still holds its object calls Save(true)
 * and drops it, so the next user starts fresh. The trade and alert logs are trimmed by age on
 * opening and copied into live collections. Their SAVE properties wrap copies of those live
 * collections in new save objects.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Util;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using PRIRONOR.Trading;
using PRIRONOR.RegWin;
using _Err = PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR
{
	public static partial class MTSettings
    {
		#region Singleton
		/// <summary>
		/// Under SDRAWLock the instance is closed and nulled together, so a second call finds null
		/// and does nothing; forExit is passed through to Close.
		/// </summary>
		public static void SDRAWClose(bool forExit = false)
		{
			lock (SDRAWLock)
			{
				if (_sDRAW != null)
				{
					_sDRAW.Close(forExit);
					_sDRAW = null;
				}
			}
		}
		#endregion

		#region App Level Settings
		/// <summary>
		/// Only reports whether the roaming config has been opened; unlike RUserConfig it never
		/// triggers loading.
		/// </summary>
		public static bool IsUserLoaded
		{
			get
			{
				if (_roamingUserConfig == null)
					return false;
				return true;
			}
		}
		/// <summary>
		/// Lazily opens the roaming user config and then applies its values to app-wide state:
		/// theme, culture, streamer sources, indicators and the trade and alert logs. A blank
		/// username with a loaded config counts as a sign-out, so it saves and clears first.
		/// </summary>
		private static RConfig RUserConfig
		{
			get
			{
				// If we've been logged in and then reset, clear out all the config class members and start over
				if (_roamingUserConfig != null && string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					Save(true);
					ClearUserConfig();
				}

				// The outer test runs without the lock and the inner null test repeats it under
				// the write lock. Two threads racing here therefore open the file once.
				if (_roamingUserConfig == null || !RUserConfigLoaded)
				{
					RUserConfigLock.EnterWriteLock();
					try
					{
						if (_roamingUserConfig == null)
						{
							// With no crypt key the file cannot be decrypted, so the error is
							// logged and null returned; the finally block still releases the write
							// lock.
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet)
							{
								MTError.AddError(_Err.ErrorTypes.Error, _Err.Severities.High, _Err.Actions.Log,
									$"{App.AppName} encountered a problem accessing user settings. Encryption key has not been set. ",
									MiscUtil.StackTrace);

								Trace.WriteLine($"NULL REFERENCE - RUserConfig - CRYPT KEY NOT SET - Stack Trace: {MiscUtil.StackTrace}", "~INF~");
								return null;
							}

							string filename = Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_r.user.config");
							bool fileExists = File.Exists(filename);
							_roamingUserConfig = MTConfigBase.Open<RConfig>(filename, AccountCryptObj, RUserConfigLock,true);
							// Copies this flag into a static as soon as the file is open.
							if (_roamingUserConfig != null) PRESSURE_ShowNetImbalance_REF = _roamingUserConfig.PRESSURE_ShowNetImbalance;

							// Load & remove the pre-1.12 setting
							{
								// VisualTheme is first parsed as a VisualStyle name and otherwise
								// mapped by theme name. Custom falls back to the stored
								// VisualStyle, and a second Custom falls back to Office2010Silver.
								VisualStyle vs;
								object o = EnumUtil.GetStringEnum(typeof(VisualStyle), _roamingUserConfig.VisualTheme);
								if (o == null)
									vs = MTThemes.GetStyleFromThemeName(_roamingUserConfig.VisualTheme);
								else
									vs = (VisualStyle)o;
								if (vs == VisualStyle.Custom)
									vs = _roamingUserConfig.VisualStyle;
								if (vs == VisualStyle.Custom)
									vs = VisualStyle.Office2010Silver;
								VisualStyle = vs;
								// Resetting the stored VisualStyle leaves VisualTheme as the only
								// saved source of the style.
								_roamingUserConfig.VisualStyle = VisualStyle.Office2010Silver;

								// Gives the code editor control the same resolved style as the
								// rest of the UI.
								FastColoredTextBoxNS.FastColoredTextBox.VisualStyle = vs;
							}

							// Load StreamerID for OptionChains
							OptionChains.StreamerID = DefaultOptionSourceID;

							// Force2DigitDayMonth adjusts the culture before MiscUtil receives it.
							// The first character of the decimal separator is cached for quick
							// per-character checks.
							_appCulture = new CultureInfo(AppCultureName);
							_appCulture.Force2DigitDayMonth();
							MiscUtil._appCulture = _appCulture;
							AppCultureNumberDecimalSeparator = AppCulture.NumberFormat.NumberDecimalSeparator[0];

							// Make sure the source supports what these streaming sources features we've saved in User settings
							{
								SiteSettingsGeneric site = null;
								// The site lookup is assigned inside the condition. A missing site
								// or one without historical chart retrieval clears both backfill
								// flags for the default backfill source, but only the historical
								// flag for the historical source.
								if (DefaultBackfillSourceID != null && ((site = CurrentApp.GetSite(DefaultBackfillSourceID)) == null || !site.Supports(StreamerSymbolSubType.HistoricalChartRetrieve)))
									RemoveStreamerReferences(DefaultBackfillSourceID, StreamerSymbolSubTypeFlags.BackfillRT | StreamerSymbolSubTypeFlags.BackfillHist);
								if (DefaultHistBackfillSourceID != null && ((site = CurrentApp.GetSite(DefaultHistBackfillSourceID)) == null || !site.Supports(StreamerSymbolSubType.HistoricalChartRetrieve)))
									RemoveStreamerReferences(DefaultHistBackfillSourceID, StreamerSymbolSubTypeFlags.BackfillHist);
							}

							// Tell the Indicators what's up
							LocateReserve.MIN_IMBALANCE_Indicator = _roamingUserConfig.IMBALANCES_MinImbalanceForInd;

							// Writes the trade and quote account lists to the debug log once the
							// config is in place.
							DEBUG_LOGTradeAccounts();
							DEBUG_LOGQuoteAccounts();

							// Reading TradeLogOPEN does the loading itself: it trims the saved
							// trade log and fills MTTradeManager.Current.TradeLog.
							MTTradeLogSAVE TLLog;

							// Load the Trading Log
							if (_roamingUserConfig.TRADE_SaveTradelogDays > 0)
							{
								TLLog = TradeLogOPEN;
							}

							MTAlertLogSAVE AlertLog;
							// Load the Alert Log
							if (_roamingUserConfig.SaveAlertlogDays > 0)
							{
								AlertLog = AlertLogOPEN;
							}

							// Unlike the two logs above, the HL alert log is opened whatever the
							// user's log-day settings are.
							HLAlertLogSAVE HLAlertLog = HLAlertLogOPEN;

							StringBuilder dbg = new StringBuilder("RUserConfig Loaded.  Various formats:");
							dbg.AppendLine();
							dbg.AppendLine("\tPriceFormat: "+ PriceFormat);
							dbg.AppendLine("\tIntegerFormat: "+ IntegerFormat);
							dbg.AppendLine("\tAppCultureName: "+ AppCultureName);
							Trace.WriteLine(dbg, "~INF~");
							// Set last, so the outer unlocked check only stops taking the lock
							// once every step above has run.
							RUserConfigLoaded = true;
						}
					}
					finally
					{
						RUserConfigLock.ExitWriteLock();
					}
				}
				return _roamingUserConfig;
			}
		}

		/// <summary>
		/// Throws through FileNameFromUserName when the username is blank.
		/// </summary>
		private static string TradeLogFileName => FileNameFromUserName(AppAccount.Username) + "_TradeLog.config";
		/// <summary>
		/// Returns null without a crypt key or when TRADE_SaveTradelogDays is 0. It reads
		/// _roamingUserConfig directly, so the roaming config must already be assigned, as it is
		/// when RUserConfig calls it.
		/// </summary>
		private static MTTradeLogSAVE TradeLogOPEN
		{
			get
			{
				if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet || _roamingUserConfig.TRADE_SaveTradelogDays == 0) return null;

				MTTradeLogSAVE TLLog = MTConfigBase.Open<MTTradeLogSAVE>(Path.Combine(UserRoamingDataPath, TradeLogFileName), AccountCryptObj, PortfolioLock, true);

				// Calc the min. DateTime for any rec we will pull
				TimeConverter tCvtr = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
				// nsec goes by ref through both conversions, starting null.
				int? nsec = null;
				// Today's midnight is taken in the display time zone and converted back to UTC.
				// With 3 days and a local date of Wednesday, minDate becomes Monday local
				// midnight, so Monday to Wednesday are kept.
				DateTime dt = tCvtr.UTCToLocal(DateTime.UtcNow, ref nsec).Date;
				DateTime minDate = tCvtr.LocalToUTC(dt, ref nsec);

				minDate = minDate.AddDays(-(_roamingUserConfig.TRADE_SaveTradelogDays - 1));

				// Remove the records that are too old from times past
				TLLog.Items.RemoveAll(X => X.LogDT < minDate);

				// Populate the static TradeLog
				MTTradeManager.Current.TradeLog.Items.Clear();
				MTTradeManager.Current.TradeLog.Items.AddRange(TLLog.Items);
				TLLog.Items.Clear(); // Will refresh upon Close via the Items Getter LINQ Linked List

				return TLLog;
			}
		}

		/// <summary>
		/// Clears only the live trade log in the trade manager; the saved file is not touched here.
		/// </summary>
		internal static void TradeLogCLEAR()
		{
			MTTradeManager.Current.TradeLog.Clear();
		}

		/// <summary>
		/// Builds a new save object at the same path, holding a list copy of the live trade log. A
		/// null live list leaves Items null. It returns null without a crypt key.
		/// </summary>
		private static MTTradeLogSAVE TradeLogSAVE
		{
			get
			{
				if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet)
					return null;
				MTTradeLogSAVE TLLog = new MTTradeLogSAVE(Path.Combine(UserRoamingDataPath, TradeLogFileName));
				TLLog.Items = MTTradeManager.Current.TradeLog.Items?.ToList();
				return TLLog;
			}
		}

		// Alert Log Settings
		private static string AlertLogFileName => FileNameFromUserName(AppAccount.Username) + "_AlertLog.config";
		/// <summary>
		/// Works like TradeLogOPEN, but widens the window so a range reaching back past a weekend
		/// still includes Friday. It returns null without a key or when SaveAlertlogDays is 0.
		/// </summary>
		private static MTAlertLogSAVE AlertLogOPEN
		{
			get
			{
				if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet || _roamingUserConfig.SaveAlertlogDays == 0) return null;

				int TrueLogSaveDays = _roamingUserConfig.SaveAlertlogDays;

				MTAlertLogSAVE AlertLog = MTConfigBase.Open<MTAlertLogSAVE>(Path.Combine(UserRoamingDataPath, AlertLogFileName), AccountCryptObj, PortfolioLock, true);

				// Calc the min. DateTime for any rec we will pull
				TimeConverter tCvtr = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
				int? nsec = null;
				DateTime dt = tCvtr.UTCToLocal(DateTime.UtcNow, ref nsec).Date;

				// If Today is Sun, Mon, Wed, Thur, or Sat, we need a presaved count of alerts to see
				// Friday alerts, even late in the day.
				switch (dt.DayOfWeek)
				{
					// Worked cases: 2 days on Sunday become 4, so minDate is Thursday midnight. 1
					// day on Saturday becomes 2, reaching Friday. On Monday, 1 day stays 1, while
					// 2 become 4 and reach Friday. On Tuesday, 3 become 5 and also reach Friday.
					case DayOfWeek.Sunday:
						TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Monday:
						if (TrueLogSaveDays > 1)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Tuesday:
						if (TrueLogSaveDays > 2)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Wednesday:
						if (TrueLogSaveDays > 3)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Thursday:
						if (TrueLogSaveDays > 4)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Friday:
						break;
					case DayOfWeek.Saturday:
						TrueLogSaveDays++;
						break;
				}

				DateTime minDate = tCvtr.LocalToUTC(dt, ref nsec);
				minDate = minDate.AddDays(-(TrueLogSaveDays - 1));

				// Remove the records that are too old from times past
				AlertLog.Items.RemoveAll(X => X.LogDT < minDate);

				// Populate the static AlertLog
				Alerts.AlertLog.Clear();
				Alerts.AlertLog.Items.AddRange(AlertLog.Items);
				AlertLog.Items.Clear(); // Will refresh upon Close via the Items Getter LINQ Linked List

				return AlertLog;
			}
		}

		/// <summary>
		/// Uses the field rather than the Alerts property, so it never loads alerts and does
		/// nothing when they are not open.
		/// </summary>
		internal static void AlertLogCLEAR()
		{
			_mtAlerts?.AlertLog?.Clear();
		}

		/// <summary>
		/// Snapshot of the live alert log for saving; returns null without a crypt key.
		/// </summary>
		private static MTAlertLogSAVE AlertLogSAVE
		{
			get
			{
				if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet)
					return null;
				MTAlertLogSAVE Log = new MTAlertLogSAVE(Path.Combine(UserRoamingDataPath, AlertLogFileName));
				Log.Items = Alerts.AlertLog.Items?.ToList();
				return Log;
			}
		}

		// HLAlert Log Settings
		private static string HLAlertLogFileName => FileNameFromUserName(AppAccount.Username) + "_HLAlertLog.config";
		/// <summary>
		/// The HL alert log lives under the local data path and is always opened with a base window
		/// of one day.
		/// </summary>
		private static HLAlertLogSAVE HLAlertLogOPEN
		{
			get
			{
				if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet)
					return null;

				// With the base fixed at 1, only Sunday (3 days, Friday to Sunday) and Saturday (2
				// days) widen the window. The weekday conditions never hold, so Monday to Friday
				// keep just the current day.
				int TrueLogSaveDays = 1;

				HLAlertLogSAVE AlertLog = MTConfigBase.Open<HLAlertLogSAVE>(Path.Combine(UserLocalDataPath, HLAlertLogFileName), AccountCryptObj, PortfolioLock, true);

				// Calc the min. DateTime for any rec we will pull
				TimeConverter tCvtr = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
				int? nsec = null;
				DateTime dt = tCvtr.UTCToLocal(DateTime.UtcNow, ref nsec).Date;

				// If Today is Sun, Mon, Wed, Thur, or Sat, we need a presaved count of alerts to see
				// Friday alerts, even late in the day.
				switch (dt.DayOfWeek)
				{
					case DayOfWeek.Sunday:
						TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Monday:
						if (TrueLogSaveDays > 1)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Tuesday:
						if (TrueLogSaveDays > 2)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Wednesday:
						if (TrueLogSaveDays > 3)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Thursday:
						if (TrueLogSaveDays > 4)
							TrueLogSaveDays = TrueLogSaveDays + 2;
						break;
					case DayOfWeek.Friday:
						break;
					case DayOfWeek.Saturday:
						TrueLogSaveDays++;
						break;
				}

				DateTime minDate = tCvtr.LocalToUTC(dt, ref nsec);
				minDate = minDate.AddDays(-(TrueLogSaveDays - 1));

				// Remove the records that are too old from times past
				AlertLog.Items.RemoveAll(X => X.LogDT < minDate);

				// Populate the static HLAlertLog
				Alerts.HLAlertLog.Clear();
				Alerts.HLAlertLog.Items.AddRange(AlertLog.Items);
				AlertLog.Items.Clear(); // Will refresh upon Close via the Items Getter LINQ Linked List

				return AlertLog;
			}
		}

		/// <summary>
		/// Uses the field, so it clears nothing and loads nothing when alerts are not open.
		/// </summary>
		internal static void HLAlertLogCLEAR()
		{
			_mtAlerts?.HLAlertLog?.Clear();
		}

		/// <summary>
		/// Snapshot of the live HL alert log, saved back to the local data path.
		/// </summary>
		private static HLAlertLogSAVE HLAlertLogSAVE
		{
			get
			{
				if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet)
					return null;
				HLAlertLogSAVE Log = new HLAlertLogSAVE(Path.Combine(UserLocalDataPath, HLAlertLogFileName));
				Log.Items = Alerts.HLAlertLog.Items?.ToList();
				return Log;
			}
		}

		/// <summary>
		/// Local, non-roaming user config. The getter itself takes no lock; LUserConfigLock is only
		/// handed to Open. It returns null while no crypt key is set.
		/// </summary>
		private static LConfig LUserConfig
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username) && _localUserConfig != null)
				{
					Save(true);
					_localUserConfig = null;
				}
				if (_localUserConfig == null)
				{
					if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

					_localUserConfig = MTConfigBase.Open<LConfig>(Path.Combine(UserLocalDataPath, FileNameFromUserName(AppAccount.Username) + "_l.user.config"), AccountCryptObj, LUserConfigLock, true);
				}
				return _localUserConfig;
			}
		}

		/// <summary>
		/// Machine-wide config that does not depend on the username, opened with CryptoCLEAR from
		/// the app data path. The getter takes no lock of its own.
		/// </summary>
		private static AppConfig AppConfig
		{
			get
			{
				if (_appConfig == null)
				{
					_appConfig = MTConfigBase.Open<AppConfig>(Path.Combine(AppDataPath, "main.app.config"), new CryptoCLEAR(), AppConfigLock, true);
					try
					{
						// _appConfig is already set at this point, so reading AppConfig again
						// returns it without reopening. A failure to set the volume is logged and
						// the loaded config is kept.
						TextToSpeech.GlobalVolume = AppConfig.GlobalSoundVolume;
					}
					catch (Exception ex)
					{
						MTError.AddError(_Err.ErrorTypes.Error, _Err.Severities.High, _Err.Actions.None, null, null, ex);
					}
				}
				return _appConfig;
			}
		}
		#endregion

		/// <summary>
		/// Same sign-out and lazy-open pattern as LUserConfig, without a double-checked lock.
		/// </summary>
		public static MTShortcuts KeyboardShortcuts
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username) && _mtShortcuts != null)
				{
					Save(true);
					_mtShortcuts = null;
				}
				if (_mtShortcuts == null)
				{
					if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

					_mtShortcuts = MTConfigBase.Open<MTShortcuts>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_KeyboardShortcuts.config"), AccountCryptObj, ShortcutsLock, true);
				}
				return _mtShortcuts;
			}
		}

		/// <summary>
		/// Handlers are forwarded to the shortcuts object's ShortcutsChanged only when it is
		/// already loaded. A handler added while it is null is not kept and has to be added again
		/// after loading.
		/// </summary>
		public static event PropertyChangedEventHandler KeyboardShortcutsChanged
		{
			add
			{
				lock (ShortcutsLock)
				{
					if (_mtShortcuts == null) return;
					KeyboardShortcuts.ShortcutsChanged += value;
				}
			}

			remove
			{
				lock (ShortcutsLock)
				{
					if (_mtShortcuts == null) return;
					KeyboardShortcuts.ShortcutsChanged -= value;
				}
			}
		}


		/// <summary>
		/// Opened under SavedOrderLock, which is also handed to Open.
		/// </summary>
		public static MTHotkeys Hotkeys
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username) && _hotkeys != null)
				{
					Save(true);
					_hotkeys = null;
				}
				if (_hotkeys == null)
				{
					if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

					SavedOrderLock.EnterWriteLock();
					try
					{
						if (_hotkeys == null)
						{
							_hotkeys = MTConfigBase.Open<MTHotkeys>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_Hotkeys.config"), AccountCryptObj, SavedOrderLock, true);
							if (_hotkeys != null)
							{
								// YAML is chosen as the save format once the file is loaded. An
								// empty set is initialised only in the dev environment.
								// Incompatible entries are converted before the active keys are
								// recalculated from them.
								_hotkeys.SaveFormat = MTConfigBase.EncodingFormat.YAML;

								if (_hotkeys.Count == 0 && IsDevEnvironment) _hotkeys.Init();
								_hotkeys.ConvertIncompatibilities();
								_hotkeys.RecalcActiveKeys();
							}
						}
					}
					finally
					{
						SavedOrderLock.ExitWriteLock();
					}

				}
				return _hotkeys;
			}
        }

		public static HotkeyGlobalWin HotkeyWin
		{
            get;
            set;
        }

		/// <summary>
		/// Portfolios are opened under PortfolioLock, and AutoCreate is switched off right after
		/// loading.
		/// </summary>
		private static MTPortfolios MTPortfolios
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username) && _mtPortfolios != null)
				{
					Save(true);
					_mtPortfolios = null;
				}
				if (_mtPortfolios == null)
				{
					if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

					PortfolioLock.EnterWriteLock();
					try
					{
						if (_mtPortfolios == null)
						{
							_mtPortfolios = MTConfigBase.Open<MTPortfolios>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_Portfolios.config"), AccountCryptObj, PortfolioLock, true);
							_mtPortfolios.Portfolios.AutoCreate = false;
						}
					}
					finally
					{
						PortfolioLock.ExitWriteLock();
					}
				}
				return _mtPortfolios;
			}
		}

		/// <summary>
		/// Unlike the getters above, this returns null whenever the username is blank, whether or
		/// not a layout was loaded. The drop after Save(true) is made under LayoutLock.
		/// </summary>
		internal static LayoutConfig LayoutConfig
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					if (_layoutConfig != null)
					{
						Save(true);
						LayoutLock.EnterWriteLock();
						try
						{
							_layoutConfig = null;
						}
						finally
						{
							LayoutLock.ExitWriteLock();
						}
					}
					return null;
				}
				
				if (_layoutConfig == null)
				{
					LayoutLock.EnterWriteLock();
					try
					{
						if (_layoutConfig == null)
						{
							// Returning inside the try still runs the finally, so the write lock
							// is released.
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

							_layoutConfig = MTConfigBase.Open<LayoutConfig>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_current.layout"), AccountCryptObj, LayoutLock, true);
						}
					}
					finally
					{
						LayoutLock.ExitWriteLock();
					}
				}
				return _layoutConfig;
			}
		}

		/// <summary>
		/// Same pattern as LayoutConfig. The getter guards the field with ChartTemplateLock but
		/// hands BFLock to Open.
		/// </summary>
		public static BackfillSymbolLookup BackfillSymbolLookup
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					if (_backfillSymbolLookup != null)
					{
						Save(true);
						ChartTemplateLock.EnterWriteLock();
						try
						{
							_backfillSymbolLookup = null;
						}
						finally
						{
							ChartTemplateLock.ExitWriteLock();
						}
					}
					return null;
				}

				if (_backfillSymbolLookup == null)
				{
					ChartTemplateLock.EnterWriteLock();
					try
					{
						if (_backfillSymbolLookup == null)
						{
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

							_backfillSymbolLookup = MTConfigBase.Open<BackfillSymbolLookup>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_BFLookup.config"), AccountCryptObj, BFLock, true);
						}
					}
					finally
					{
						ChartTemplateLock.ExitWriteLock();
					}
				}
				return _backfillSymbolLookup;
			}
		}

		/// <summary>
		/// Keeps one cached save per source, indexed by the enum's integer value. The file is
		/// opened only if it exists, so a missing file leaves the slot null and each later call
		/// checks again under the lock.
		/// </summary>
		public static LookupSymbolsSave GetLookupSymbolSave(LookupSymbols.Source Which)
		{
			if (string.IsNullOrWhiteSpace(AppAccount.Username))
			{
				if (_lookupSymbolsSave[(int)Which] != null)
				{
					Save(true);
					ChartTemplateLock.EnterWriteLock();
					try
					{
						_lookupSymbolsSave[(int)Which] = null;
					}
					finally
					{
						ChartTemplateLock.ExitWriteLock();
					}
				}
				return null;
			}

			if (_lookupSymbolsSave[(int)Which] == null)
			{
				ChartTemplateLock.EnterWriteLock();
				try
				{
					if (_lookupSymbolsSave[(int)Which] == null)
					{
						if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

						// The path is the username-derived name plus the source's prefix and
						// ".config".
						string SaveFile = Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + LookupSymbols.FileNamePrefix(Which) + ".config");
						if (File.Exists(SaveFile))
							_lookupSymbolsSave[(int)Which] = MTConfigBase.Open<LookupSymbolsSave>(SaveFile, AccountCryptObj, BFLock, true);
					}
				}
				finally
				{
					ChartTemplateLock.ExitWriteLock();
				}
			}
			return _lookupSymbolsSave[(int)Which];
		}

		/// <summary>
		/// Opens the alerts file, or starts an empty MTAlerts when Open gives null. Bad records are
		/// then removed, the manager is enabled or disabled, and session info is loaded from its
		/// own file.
		/// </summary>
		public static MTAlerts Alerts
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					if (_mtAlerts != null)
					{
						Save(true);
						AlertsLock.EnterWriteLock();
						try
						{
							_mtAlerts = null;
						}
						finally
						{
							AlertsLock.ExitWriteLock();
						}
					}
					return null;
				}
				
				if (_mtAlerts == null)
				{
					AlertsLock.EnterWriteLock();
					try
					{
						if (_mtAlerts == null)
						{
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

							string fileName = FileNameFromUserName(AppAccount.Username);
							_mtAlerts = MTConfigBase.Open<MTAlerts>(Path.Combine(UserRoamingDataPath, fileName + "_Alerts.xml"), AccountCryptObj, AlertsLock, true);
							if (_mtAlerts == null)
							{
								_mtAlerts = new MTAlerts(AlertsLock);
							}

							// Remove Bad data
							_mtAlerts.RemoveBadClassRecords();

							// Configures the manager
							// Must get this from the object AFTER setting the Enabled property...
							_mtAlerts.AlertManager.Enabled = AlertsEnabled;
							// CreateDirectory does nothing when the folder already exists, so this
							// is safe to repeat before reading the session file.
							Directory.CreateDirectory(AlertSessionPath);
							_mtAlerts.AlertManager.GetSessionInfo(
								Path.Combine(AlertSessionPath, fileName + "_AlertSessions.xml"),
								AccountCryptObj, AlertsLock);
						}
					}
					finally
					{
						AlertsLock.ExitWriteLock();
					}
				}
				return _mtAlerts;
			}
		}

		/// <summary>
		/// Replaces the cached alerts with those parsed from the given file, returning false for a
		/// blank name or when an exception is logged. A missing file passes null to SetClear.
		/// </summary>
		public static bool LoadAlertsFromFile(string fileName)
		{
			if (string.IsNullOrWhiteSpace(fileName))
				return false;

			try
			{
				string xml = null;
				if (File.Exists(fileName))
					xml = File.ReadAllText(fileName);
				MTAlerts settings = MTConfigBase.SetClear<MTAlerts>(xml, false);
				AlertsLock.EnterWriteLock();
				try
				{
					// The new object is swapped in under AlertsLock. It skips the bad-record
					// cleanup, Enabled setting and session setup that the Alerts getter runs.
					_mtAlerts = settings;
				}
				finally
				{
					AlertsLock.ExitWriteLock();
				}
				return true;
			}
			catch (Exception ex)
			{
				MTError.AddError(_Err.ErrorTypes.Error, _Err.Severities.High, _Err.Actions.None, null, null, ex);
			}
			return false;
		}

		/// <summary>
		/// Same pattern as LayoutConfig. A failed open yields an empty TimeFrames, and
		/// SetUserDefined runs in both cases.
		/// </summary>
		public static TimeFrames UserTimeFrames
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					if (_userTimeFrames != null)
					{
						Save(true);
						UserTimeFramesLock.EnterWriteLock();
						try
						{
							_userTimeFrames = null;
						}
						finally
						{
							UserTimeFramesLock.ExitWriteLock();
						}
					}
					return null;
				}
				
				if (_userTimeFrames == null)
				{
					UserTimeFramesLock.EnterWriteLock();
					try
					{
						if (_userTimeFrames == null)
						{
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

							_userTimeFrames = MTConfigBase.Open<TimeFrames>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_timeframes.xml"), AccountCryptObj, UserTimeFramesLock, true);
							if (_userTimeFrames == null)
							{
								_userTimeFrames = new TimeFrames();
							}
							_userTimeFrames.SetUserDefined();
						}
					}
					finally
					{
						UserTimeFramesLock.ExitWriteLock();
					}
				}
				return _userTimeFrames;
			}
		}

		/// <summary>
		/// Same pattern as LayoutConfig; a failed open yields an empty HolidaySets.
		/// </summary>
		public static HolidaySets UserHolidaySets
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					if (_userHolidaySets != null)
					{
						Save(true);
						UserHolidaysLock.EnterWriteLock();
						try
						{
							_userHolidaySets = null;
						}
						finally
						{
							UserHolidaysLock.ExitWriteLock();
						}
					}
					return null;
				}
				
				if (_userHolidaySets == null)
				{
					UserHolidaysLock.EnterWriteLock();
					try
					{
						if (_userHolidaySets == null)
						{
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

							_userHolidaySets = MTConfigBase.Open<HolidaySets>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_holidays.xml"), AccountCryptObj, UserHolidaysLock, true);
							if (_userHolidaySets == null)
							{
								_userHolidaySets = new HolidaySets();
							}
						}
					}
					finally
					{
						UserHolidaysLock.ExitWriteLock();
					}
				}
				return _userHolidaySets;
			}
		}

		/// <summary>
		/// Same pattern as LayoutConfig; a failed open yields an empty ChartColorSets.
		/// </summary>
		public static ChartColorSets UserChartColorSets
		{
			get
			{
				if (string.IsNullOrWhiteSpace(AppAccount.Username))
				{
					if (_userChartColorSets != null)
					{
						Save(true);
						UserChartColorSetsLock.EnterWriteLock();
						try
						{
							_userChartColorSets = null;
						}
						finally
						{
							UserChartColorSetsLock.ExitWriteLock();
						}
					}
					return null;
				}
				
				if (_userChartColorSets == null)
				{
					UserChartColorSetsLock.EnterWriteLock();
					try
					{
						if (_userChartColorSets == null)
						{
							if (AccountCryptObj == null || !AccountCryptObj.IsCryptKeySet) return null;

							_userChartColorSets = MTConfigBase.Open<ChartColorSets>(Path.Combine(UserRoamingDataPath, FileNameFromUserName(AppAccount.Username) + "_chartcolorsets.xml"), AccountCryptObj, UserChartColorSetsLock, true);
							if (_userChartColorSets == null)
							{
								_userChartColorSets = new ChartColorSets();
							}
						}
					}
					finally
					{
						UserChartColorSetsLock.ExitWriteLock();
					}
				}
				return _userChartColorSets;
			}
		}

		public static event PropertyChangedEventHandler UserChartColorSetsChanged;
		/// <summary>
		/// Raised only when a caller invokes this method, with a null sender and the property name
		/// as the argument.
		/// </summary>
		public static void OnUserChartColorSetsChanged() => UserChartColorSetsChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(UserChartColorSets)));
		public static event PropertyChangedEventHandler TimeFramesChanged;
		#region Methods
		/// <summary>
		/// A blank or whitespace username throws ArgumentNullException. Every per-user file name
		/// here is built through this method, so the getters test the username before building a
		/// path.
		/// </summary>
		public static string FileNameFromUserName(string Username)
		{
			if (string.IsNullOrWhiteSpace(Username))
			{
				var ex = new ArgumentNullException(nameof(Username), "Username cannot be null");
				ex.Source = "MTSettings.FileNameFromUserName";
				throw ex;
			}
			return WinAPI.GetValidFileName(Username);
		}
		#endregion

		#region Last Replay Symbol
		/// <summary>
		/// These pass straight through AppConfig, so the first read or write opens main.app.config.
		/// </summary>
		public static string LastReplaySymbol { get => AppConfig.LastReplaySymbol; set => AppConfig.LastReplaySymbol = value; }
		public static DateTime LastReplayDateTime { get => AppConfig.LastReplayDateTime; set => AppConfig.LastReplayDateTime = value; }
		public static int LastReplaySpeed { get => AppConfig.LastReplaySpeed; set => AppConfig.LastReplaySpeed = value; }
		#endregion
	}
}
