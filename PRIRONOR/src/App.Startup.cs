/*
 * Brings the application up in one long startup method. It wires static callbacks and settings
 * into shared libraries, shows a splash screen, prepares folders, logging and command-line
 * options, and times a performance check against values kept in the registry. It then logs the
 * user in, applies per-account feature flags, restores or backs up settings, opens the stored-data
 * and news stores, and fills in default time frames, holiday sets, color schemes and lookup lists.
 * The work runs in two guarded phases; any failure or decline sets AbortStartup, and a finally
 * block then queues an AppShutdown action. After the splash ends, alerts start, a layout is
 * applied, and a background task waits for InStartup to clear before starting time sync, news
 * sources, API servers and startup data processing.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using PRIRONOR.MTLookup;
using PRIRONOR.RScriptBase;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class App : IActionQueue, IMainApp
	{
		/// <summary>
		/// Returns true when the app has started and false when startup was aborted. Every false
		/// return is paired with AbortStartup being set, which makes the finally blocks queue an
		/// AppShutdown action.
		/// </summary>
		public bool Application_Startup()
		{
			CPUUsage.OnStartup();
			ScriptPrompt.GetDisplayNameFromAccountKey = MTSettings.GetAccountDisplayName;

			// The machine fingerprint is computed on a thread-pool task so startup is not blocked
			// by it; the task is kept in InitSitesTask, and LogExceptions records any failure
			// instead of leaving it unobserved.
			InitSitesTask = Task.Factory.StartNew(() => MachineFingerprint.Value()).LogExceptions();
			// The first consolidation deadline is one interval after launch; the background
			// cleanup further down resets it when it runs its own consolidation.
			nextDataConsolidate = DateTime.UtcNow.AddTicks(dataConsolidateInterval);

			//set up initial info
			MTLayoutBase.MainAppVersion = MTSettings.AppVersion;
			// These script prompt and shared-data hooks are static, so they must be set before any
			// window or script that uses them is created further down.
			ScriptPrompt.LaunchLink = LaunchLink;
			ScriptPrompt.SetSyncTime = MTSettings.SetSyncTime;
			ScriptPrompt.ActionQueue = this;
			ScriptPrompt.AppName = "ChartPattern Trader";
			ScriptPrompt.AppID = "CPT";
			ScriptPrompt.AppVersion = MTSettings.AppVersion;
			ScriptPrompt.SupportEmail = MTSettings.SupportEmail;
			ScriptPrompt._notifyEvent = _scriptPrompt_NotifyEventHandler;
			TORREREN_SharedData.ALERTHILO_Triggered = ALERTHILO_Triggered;
			// Streamer temp files live under the session temp folder, and script prompt logs are
			// written to the same folder.
			streamerBase.TempPath = Path.Combine(MTSettings.SessionTempPath, "Streamers");
			ScriptPrompt.LogPath = streamerBase.TempPath;
			SData.ExeID = MTSettings.ExeID;

			SDATA = new SData();

			RegWinManager.App = this;
			WinAPI.UseNewCrossThreadMethod = false;
			TaskDialog.TaskDialog.LinkClicked = LinkLabel_LinkClicked;

			// Raises the per-host limit on concurrent HTTP connections to 100 and turns off the
			// Expect: 100-continue handshake, so request bodies are sent at once instead of after
			// an extra round trip.
			ServicePointManager.DefaultConnectionLimit = 100;
			ServicePointManager.Expect100Continue = false;

			// Default cap of 20,000,000 bytes per log file; some accounts raise it to 40,000,000
			// or 50,000,000 further down.
			MTLogging.MaxFileSize = 20000000;
			MTLogging.LogFileName = MTSettings.LogFileName;
			try
			{
				// A parse failure is only traced, so startup continues with whatever options were
				// read before the error.
				GetCommandLine(Environment.GetCommandLineArgs());
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"GetCommandLine - ERROR: {Environment.GetCommandLineArgs()}\n{ex}", "~ERR~");
			}

			//special startup flags
			MTFiles.NoEncryption = MTSettings.NoEncryption;

			//create icon for active window 
			MTManagedWindow.DefaultIcon = Properties.Resources.PLCHARTPATTERNMain;
			Image ball = null;
			// The badge is a 16x16 image filled with the configured color and outlined in black; a
			// shape value not listed here leaves ball null.
			switch (MTSettings.ActiveWinBadgeShape)
			{
				case MTUtil.Shape.Round:
					ball = new Bitmap(16, 16).DrawCircle(8, 8, 8, MTSettings.ActiveWinBadgeColor, true).DrawCircle(8, 8, 8, Color.Black, false);
					break;
				case MTUtil.Shape.Square:
					ball = new Bitmap(16, 16).DrawSquare(0, 0, 16, MTSettings.ActiveWinBadgeColor, true).DrawSquare(0, 0, 16, Color.Black, false);
					break;
				case MTUtil.Shape.Diamond:
					ball = new Bitmap(16, 16).DrawCircle(8, 8, 8, MTSettings.ActiveWinBadgeColor, true).DrawCircle(8, 8, 8, Color.Black, false);
					break;
			}
			// The badge offset is a quarter of the icon width plus 2, so a 32-pixel icon gives 10
			// and a 16-pixel icon gives 6.
			MTManagedWindow.ActiveWinIcon = MTManagedWindow.DefaultIcon.AddBadge(ball, (int)((float)MTManagedWindow.DefaultIcon.Width / (float)4 + 2));

			// hurry up and show splash - to replace earlier version
			CreateSplash();

			//master window to get the main syncContext
			Form masterWin = new Form();
			// Constructing a WinForms Form installs a WindowsFormsSynchronizationContext on this
			// thread if none exists. The form is closed at once, and only the context captured
			// next is kept in Program._syncContext for marshalling work back to this thread.
			masterWin.Text = "ChartPattern Trader app form";
			masterWin.Close();
			Program._syncContext = SynchronizationContext.Current;
			// On Mono every window from here on runs on this thread (UIThreadSyncContext.Shared).
			UIThreadSyncContext.Share();

			//kick off the splash first thing
			bool noLayout = false;
			Splash.BeginDisplay();

			int i;
			// The outer try/finally makes sure that any abort in the first phase, including the
			// early return false statements, queues AppShutdown and closes the splash.
			try
			{
				try
				{
					// User data folders are created when missing; a failure here throws to the
					// outer catch and aborts startup.
					if (!Directory.Exists(MTSettings.AppDataPath))
					{
						Trace.WriteLine($"MTSettings.AppDataPath does not exist. Trying to create: {MTSettings.AppDataPath}");
						Directory.CreateDirectory(MTSettings.AppDataPath);
					}
					if (!Directory.Exists(MTSettings.UserLocalDataPath))
					{
						Trace.WriteLine($"MTSettings.UserLocalDataPath does not exist. Trying to create: {MTSettings.UserLocalDataPath}");
						Directory.CreateDirectory(MTSettings.UserLocalDataPath);
					}
					if (!Directory.Exists(MTSettings.UserRoamingDataPath))
					{
						Trace.WriteLine($"MTSettings.UserRoamingDataPath does not exist. Trying to create: {MTSettings.UserRoamingDataPath}");
						Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
					}
					Trace.WriteLine($"GC CONCURRENT: LatencyMode={GCSettings.LatencyMode} IsServerGC={GCSettings.IsServerGC}");
					MTSettings.WSAPI_Allow_List = CommandLineArgs["/WSAPILIST"] as string;
					// /VENDORURL=http://host:port points every vendor service address at that server.
					MTSettings.VendorServicesURL = CommandLineArgs["/VENDORURL"] as string;
					// /SMTPRELAY=host:port sends shared mail through that relay.
					MTSettings.SMTPRelay = CommandLineArgs["/SMTPRELAY"] as string;
					// Without /LOGLEVEL the level is 10; when the option is present,
					// CommandLineGetInt is given 0 as its default.
					if (CommandLineArgs["/LOGLEVEL"] == null) i = 10;
					else i = CommandLineGetInt("/LOGLEVEL", 0);
					MTLogging.SetLogLevel(i);
					Trace.WriteLine($"LOGGING LEVEL Set to {i}\r\n", "~INF~");
					Trace.WriteLine("LOGFILE=" + MTSettings.LogFileName, "~INF~");
					Trace.WriteLine($"STARTUP TIME: UTC={DateTime.UtcNow}   LOCAL={DateTime.Now}", "~INF~");

					// /GC overrides GC_Call_Sec, and the current setting is kept when the option
					// is absent.
					MTSettings.GC_Call_Sec = CommandLineGetInt("/GC", MTSettings.GC_Call_Sec);

					MTSettings.SystemInfoLog = $"{"ChartPattern Trader"} | {MTSettings.GetSystemInfo()}\r\n";
					Trace.WriteLine("******** OPENED " + MTSettings.SystemInfoLog, "~INF~");
					Trace.WriteLine("******** CPU: " + CPUUsage.GetProcessorInfo(), "~INF~");
					TimeSpan s_upTime = WinAPI.GetUpTime(), a_upTime = DateTime.UtcNow - MTSettings.APP_StartTime;
					Trace.WriteLine($"******** SYSTEM UP TIME: {s_upTime}   {s_upTime.Days} day(s), {s_upTime.Hours} hour(s), {s_upTime.Minutes} minute(s), {s_upTime.Seconds} second(s)");
					Trace.WriteLine($"******** APP UP TIME: {a_upTime}   {a_upTime.Days} day(s), {a_upTime.Hours} hour(s), {a_upTime.Minutes} minute(s), {a_upTime.Seconds} second(s)");
					Trace.WriteLine($"All Screens - details: \r\n{WinAPI.GetAllScreenDesc()}");
					Trace.WriteLine($"SCREEN DPI: MainDPIX={DPIX} MainDPIY={DPIY} TaskDialog.W={TaskDialog.TaskDialog.EmulatedFormWidth}");

					// The two previous performance-check durations in milliseconds are kept under
					// HKEY_CURRENT_USER. ReadLong is given 0 as its default, so a missing value
					// reads as 0.
					ModifyRegistry reg = new ModifyRegistry();
					reg.BaseRegistryKey = Registry.CurrentUser;
					long lastCheck = reg.ReadLong("LastPerformanceCheck", 0);
					long lastCheck2 = reg.ReadLong("LastPerformanceCheck2", 0);
					// The timed span runs from here to the endTime reading below. It covers the
					// folder checks, queue start, hook wiring and thread starts between them.
					long startTime = DateTime.UtcNow.Ticks, endTime;

					// PERFORMANCE CHECKS
					Trace.WriteLine($"PERFORMANCE CHECK START");
					Trace.WriteLine("COMMAND LINE: " + CommandLineArgsStr, "~INF~");
					if (CommandLineArgs.Count > 0)
					{
						foreach (DictionaryEntry kvp in CommandLineArgs)
							Trace.WriteLine($"COMMAND LINE: Argument =>{kvp.Key}<= Value =>{kvp.Value}<=", "~INF~");
					}

					//check folders
					try
					{
						// Session temp, compile, compile-error and update folders are created
						// here. Errors are reported with high severity but do not abort startup.
						if (!Directory.Exists(MTSettings.SessionTempPath))
						{
							Directory.CreateDirectory(MTSettings.SessionTempPath);
						}
						if (!Directory.Exists(MTSettings.SessionTempCompilePath))
						{
							Directory.CreateDirectory(MTSettings.SessionTempCompilePath);
						}
						if (!Directory.Exists(MTSettings.SessionTempCompileErrorsPath))
						{
							Directory.CreateDirectory(MTSettings.SessionTempCompileErrorsPath);
						}
						if (!Directory.Exists(MTSettings.SessionTempUpdatePath))
						{
							Directory.CreateDirectory(MTSettings.SessionTempUpdatePath);
						}
					}
					catch (System.Exception ex)
					{
						MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, null);
						MTError.AddError(errObj);
					}
					Trace.WriteLine("CHECKED FOLDERS", "~INF~");

					SymbolDataNotificationQueue.Start();

					//setup
					MTUtil._getTimeFrame = GetTimeFrame;
					MTUtil._getHolidaySet = GetHolidaySet;

					// /NOTIMESYNC leaves MTUtil's synced-clock hook unset, but the Clock
					// replacement below still reads the synced time.
					if (!CommandLineGetBool("/NOTIMESYNC"))
						MTUtil._getUtcNowSynced = MTSettings.GetUtcNowSynced;

					MTUtil._getHistEvents = GetHistEvents;
					MTUtil._getTypeDesc = GetTypeDesc;
					Clock.ReplaceImplementation(() => MTSettings.GetUtcNowSynced());
					NTPServerTime._requestSyncTime = MTSettings.SyncTime;
					MTColor.GetSettingsColor = GetColorFromCode;
					MTColorPickerBase.GetPickLists = GetColorPickLists;
					TaskDialog.TaskDialog.ForceEmulationMode = true;

					// RegWinManager gets the activate and deactivate callbacks; it was already
					// given this App as RegWinManager.App above.
					RWinManager = new RegWinManager(AppActivate, AppDeactivate);
					MTLayoutBase.SetCreateInstanceDelegate(MTLayoutBase_CreateInstance);

					// The window thread runs at above-normal priority. Both it and the action
					// queue thread are started before login and layout, so ActionQueueProcess is
					// running before the finally blocks call AddAction.
					AppWinThread = new Thread(AppWinThreadProcess);
					AppWinThread.Name = "APP.AppWinThread";
					AppWinThread.Priority = ThreadPriority.AboveNormal;
					AppWinThread.Start();

					// Apartment state has to be set before Start. A single-threaded apartment lets
					// work queued on this thread use COM-based UI features such as dialogs and the
					// clipboard.
					this.ActionQueueThread = new Thread(ActionQueueProcess);
					this.ActionQueueThread.Name = "APP.ActionQueueThread";
					this.ActionQueueThread.SetApartmentState(ApartmentState.STA);
					this.ActionQueueThread.Start();

					MTErrorObj.AppVersion = MTSettings.AppVersion;
					MTError.OnError += MTError_OnError;

					// /SPLASH is a demo mode that steps the splash progress from 0 to 80 in steps
					// of 10, pausing at each step.
					bool demo = CommandLineGetBool("/SPLASH");

					noLayout = CommandLineGetBool("/NOLAYOUT");

					MTSettings.DefaultPopupAutoClose = !CommandLineGetBool("/NOAUTOCLOSE");

					MTSettings.ChartSettingsChanged += MTSettings_ChartSettingsChanged;

					if (demo) for (i = 0; i < 90; i += 10)
					{
						Splash.Update($"Reading Commandline parameters {i} ...", i);
						demoSleep();
					}
					Trace.WriteLine("MTSettings.AppDataPath=" + MTSettings.AppDataPath, "~INF~");
					Trace.WriteLine("MTSettings.UserLocalDataPath=" + MTSettings.UserLocalDataPath, "~INF~");
					Trace.WriteLine("MTSettings.UserRoamingDataPath=" + MTSettings.UserRoamingDataPath, "~INF~");
					Trace.WriteLine("MTSettings.DocumentsPath=" + MTSettings.DocumentsPath, "~INF~");
					Trace.WriteLine($"Environment.SpecialFolder.MyDocuments={Environment.SpecialFolder.Personal}", "~INF~");
					Trace.WriteLine($"SYSTEM TEMP Path={Path.GetTempPath()}", "~INF~");
					Trace.WriteLine($"\n");

					//Check performance 
					endTime = DateTime.UtcNow.Ticks;
					Trace.WriteLine($"PERFORMANCE CHECK END");
					// Elapsed milliseconds of the timed span; for example, 13,000,000 ticks gives
					// 1300.
					newPerformanceCheck = (endTime - startTime) / TimeSpan.TicksPerMillisecond;
					// Averages this run with the two stored runs: with lastCheck 1000, lastCheck2
					// 900 and a new value of 1300, the average is 1066. When no earlier run is
					// stored, the average is 0, which can never pass the 950 threshold below.
					avgPerformanceCheck = lastCheck == 0 ? 0 : (lastCheck + lastCheck2 + newPerformanceCheck) / 3; //divide by 3 as we are taking 3 values (so we don't prompt user on "every other" app run

					try
					{
						// Shifts the history: this run becomes LastPerformanceCheck and the
						// previous one moves to LastPerformanceCheck2. A write failure sets
						// AbortStartup, so the finally block shuts the app down after this phase.
						reg.Write("LastPerformanceCheck", newPerformanceCheck);
						reg.Write("LastPerformanceCheck2", lastCheck);
					}
					catch (System.Exception ex)
					{
						AbortStartup = true;
						MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, "unable to write to the registry");
						MTError.AddError(errObj);
					}

					Trace.WriteLine($"PERFORMANCE CHECK complete: current: {newPerformanceCheck} average:{avgPerformanceCheck}", "~INF~");
					bool checkTicks = !CommandLineGetBool("/NOPERFORMANCECHECK");
					// Prompts only when this run took over 1250 ms, the three-run average is over
					// 950 ms, and /NOPERFORMANCECHECK is absent. In the example above, 1300 and
					// 1066 both pass.
					if (newPerformanceCheck > 1250 && avgPerformanceCheck > 950 && checkTicks)
					{
						Trace.WriteLine($"PERFORMANCE PROMPT due to slow start: current: {newPerformanceCheck} average:{avgPerformanceCheck}", "~WRN~");
						// Declining the performance prompt ends startup.
						if (!PerformancePrompt(Splash))
						{
							Trace.WriteLine($"PERFORMANCE ABORT due to slow start: current: {newPerformanceCheck} average:{avgPerformanceCheck}", "~WRN~");
							AbortStartup = true;
							return false;
						}
					}

					bool showInstalled = CommandLineGetBool("/SHOWINSTALLED");
					if (CommandLineGetBool("/NODEV")) MTSettings.IsDeveloper = false;

					//CHECK AVAST
					CheckAvastPrompt(Splash, showInstalled);

					//SDATA Event pickup
					SDATA.BeforeOpenMMF += SDATA_BeforeOpenMMF;
					// The data and news stores get their folders and before-open handlers here,
					// before OpenSDATA and OpenSNEWS are called further down.
					SNEWS.BeforeOpen += SNEWS_BeforeOpenSql;
					SDATA.AppVersion = MTSettings.AppVersion;
					SDATA.DataFolder = MTSettings.UserLocalDataPath;
					SNEWS.DataFolder = MTSettings.UserLocalDataPath;

					//crypt
					MTSettings.AccountCryptObj = new CryptoAES();

					Trace.WriteLine($"ACCOUNT MTSettings.AccountCryptObj has been set. It {(MTSettings.AccountCryptObj == null ? "IS" : "IS NOT")} NULL. and IsCryptKeySet={MTSettings.AccountCryptObj != null && MTSettings.AccountCryptObj.IsCryptKeySet}", "~INF~");
					// The serializer and config records share the same crypto object as the
					// account data.
					Serializer.CryptoObj = MTSettings.AccountCryptObj;
					MTConfigRecBase.CryptoObj = MTSettings.AccountCryptObj;

					// LOAD INDICATORS  ONCE OR A SECOND TIME NEAR END OF PROCESS IF USER HAS /RESETINDICATORS PERMISSION
					Splash.Update("Reading Custom Indicators...");
					// IsDevRapidStart skips indicator loading here; accounts with
					// ClearIndicatorsPermitted reload indicators with both flags set further down.
					if (!MTSettings.IsDevRapidStart) InitIndicators(false, false);

					//LOAD STREAMER SITES
					Splash.Update("Reading Streamer Sites...");
					InitSites();

					//LOAD THEMES!!!
					Splash.Update("Reading Themes...");
					MTThemes.AllowNonMTThemes = CommandLineGetBool("/ALLTHEMES");
					if (CommandLineGetBool("/NOOPTIONS")) MTSettings.AppOptionsEnabled = false;
					MTThemes.Initialize(MTSettings.AppDataPath);

					MTTradeManager.Current = new MTTradeManager();
					MTTradeManager.Current.GetTradeStreamer = StreamSys.GetTradeStreamer;

					//SymbolData Info
					SorterFilter.GetSymbolInfo = LocateReserve.GetSymbolInfo;

					//Show login dialog like, then take 5 seconds off of that						
					Splash.Update("Logging In ...", Splash.Progress + 10);
					if (demo) demoSleep(300);

					if (MTLogging.Level(10)) Trace.WriteLine($"Loading Last User Info", "~INF~");
					bool loggedIn = true;
					// The last user is loaded and authenticated silently; the login prompt is
					// shown over the splash only when that fails.
					MTSettings.AppAccount.LoadLastUser();
					if (!MTSettings.AppAccount.Authenticate())
					{
						if (MTLogging.Level(10)) Trace.WriteLine("APP LOGIN - PROMPTING USER", "~INF~");
						loggedIn = MTSettings.AppAccount.Prompt(true, Splash, MTSettings.AppAccount.LastLoginErrorMessage);
					}

					// A forced update shows the full-update prompt on the UI thread and ends
					// startup.
					if (MTSettings.ForceAppUpdate)
					{
						Program.UISend(x => PromptFullUpdate(false, true), null);
						AbortStartup = true;
						return false;
					}

					if (MTLogging.Level(10)) Trace.WriteLine($"MTSettings.AppAccount.Username={MTSettings.AppAccount.Username}, AppAccount.RememberPassword={MTSettings.AppAccount.RememberPassword}", "~INF~");
					// A missing username or key is only logged here; the key check further down is
					// the one that ends startup.
					if (string.IsNullOrWhiteSpace(MTSettings.AppAccount.Username) ||
						string.IsNullOrWhiteSpace(MTSettings.AppAccount.AEK))
					{
						Trace.WriteLine("APP Account Login FAILED to retrieve!!!", "~WRN~");
					}
					else
					{
						//reset
						ChartDataObject.NumDaysRestricted = MTSettings.ACCOUNT_RestrictNumDaysOnCharts;
						ScriptPrompt.IsPremium = MTSettings.ACCOUNT_TrialSub;
						// A restriction of 0 means no limit and stays 0; otherwise one day is
						// added, so 30 gives 31.
						ScriptPrompt.MaxDaysOnCharts = MTSettings.ACCOUNT_RestrictNumDaysOnCharts == 0 ? 0 : MTSettings.ACCOUNT_RestrictNumDaysOnCharts + 1;

						if (MTLogging.Level(10)) Trace.WriteLine($"APP Account Login SUCCESSFULLY RETRIEVED!!!", "~INF~");
						nextRelogin = DateTime.UtcNow.AddTicks(reloginInterval);
						MTSettings.AppAccount.SetSitePassword("CHARTPATTERN");
					}

					// Two fixed machine IDs turn on the core developer base flag.
					switch (MTSettings.MachineID)
					{
						case "379CF4C756D245116CB5D5DF91D56176":
						case "590DA3DA373E7FBB2FFC1A7666A957C6":
							MTSettings.IsCoreDeveloperBASE = true;
							break;
					}

					// The developer flags are copied into window and script prompt statics after
					// the machine ID check, so they include its result.
					PaintbarBase.GetAccountKeyFromAccountNumber = MTSettings.GetAccountKeyByAccountNumber;
					MTManagedWindow.IsCoreDeveloper = MTSettings.IsCoreDeveloper;
					MTManagedWindow.IsDevEnvironment = MTSettings.IsDevEnvironment;
					ScriptPrompt.IsDeveloper = MTSettings.IsDeveloper;
					ScriptPrompt.IsCoreDeveloper = MTSettings.IsCoreDeveloper;
					ScriptPrompt.IsDevEnvironment = MTSettings.IsDevEnvironment;

					// These handlers are hooked after the initial Authenticate call above, so they
					// do not run for that first attempt.
					MTSettings.AppAccount.BeforeAuthenticated += AppAccount_BeforeAuthenticated;
					MTSettings.AppAccount.AfterAuthenticated += AppAccount_AfterAuthenticated;

					// Without an account encryption key, startup stops here.
					if (string.IsNullOrWhiteSpace(MTSettings.AppAccount.AEK))
					{
						Trace.WriteLine("*** No Encryption Key.  SHUTTING DOWN *** ", "~WRN~");
						AbortStartup = true;
						return false;
					}
					MTSettings.TRADE_LimitToCloseExpireTime = MTSettings.AppAccount.TRADE_GetLimitToCloseExpireTime();

					// INIT PAINTBARS
					Splash.Update("Reading Paintbars...");
					InitPaintbars();

					//start tts
					try
					{
						// A text-to-speech start failure is shown to the user but does not abort
						// startup.
						TextToSpeech.Start();
					}
					catch (System.Exception ex)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
					}

					if (MTSettings.AppAccount != null)
					{
						// build variables - GO GO GO
						ScriptPrompt.Username = MTSettings.AppAccount.Username;

						PRIRONOR.APIServer.APIServer.UseNewServer = true;
						// The username is lowercased before the switch, so the case labels below
						// must be lowercase to match.
						string username = MTSettings.AppAccount.Username.ToLower();
						LocateReserve.username = username;
						MTSettings.IsCoreDeveloperBASE = (MTSettings.IsCoreDeveloperBASE || username.Contains("selmezo"));
						// Per-account overrides: each matching account gets extra features, debug
						// flags or a larger log file cap. Accounts not listed keep the defaults.
						switch (username)
						{
							case "user01@mail.example":
								TaskDialog.TaskDialog.DefaultPromptTimeoutSeconds = 20;
								break;
							case "user02@mail.example":
								PRIRONOR.APIServer.APIServer.UseNewServer = true;
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								break;
							case "user03@mail.example":
							case "user03":
								MTSettings.CHARTS_ShowHistChange = true;
								PRIRONOR.APIServer.APIServer.UseNewServer = true;
								MTSettings.AllowPaintbarHotkeys = true;
								ScriptPrompt.DEBUG_Flag1 = true;
								SiteOathLogin.LogBrowserPages = true;
								ScriptPrompt.ShortInactivityKeepAlive = true;
								ScriptPrompt.MaxSymbolsOverride = true;
								ScriptPrompt.IsAlphaRelease = true;
								MTSettings.AllowMultiScan = false;
								MTSettings.AllowMultiScanResult = true;
								MTSettings.MaxStoredDays = 260;
								MTSettings.LEVELII_SaveBidAskSize = true;
								Indicator.Available.Add(new IndicatorListMember(typeof(Ind_ZVR)), false);
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								string siteCodeL2 = "QUOTEMEDIA";
								SiteSettingsGeneric s = GetSite(siteCodeL2);
								// Adds the L2 code to the site's pipe-separated subscription list
								// unless it is already there, so "|L1|" becomes "|L1|L2|". The
								// list is expected to already end with a pipe.
								if (!s.SupportedSubs.Contains("|L2|")) s.SupportedSubs += "L2|";
								break;
							case "user04@mail.example":
								if (MTSettings.IsDevEnvironment) MTSettings.IsDeveloper = true;
								TORREREN_SharedData.DEBUG_GetTradeQualifier = true;
								break;
							case "dev:tradeuser":
								break;
							case "user05@mail.example":
								MTSettings.SETTIINGS_AllowGeneralTradingDev = true;
								break;
							//STATS
							case "user06@mail.example":
							case "user07@mail.example":
								MTSettings.DASHBOARD_ShowStats = true;
								break;
							case "user08@mail.example":
								TORREREN_SharedData.AllowConnectionLimitBypass = true;
								break;
							case "user09@mail.example":
							case "user10@mail.example":
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								break;
							case "user11@mail.example":
								SiteOathLogin.LogBrowserPages = true;
								break;
							case "user12@mail.example":
								break;
							case "user13@mail.example":
								MTSettings.AllowPaintbarHotkeys = true;
								ScriptPrompt.MaxSymbolsOverride = true;
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								Indicator.Available.Add(new IndicatorListMember(typeof(Ind_ZVR)));
								ScriptPrompt.IsAlphaRelease = true;
								MTSettings.MaxStoredDays = 260;
								break;
							case "user14@mail.example":
								PRIRONOR.APIServer.APIServer.UseNewServer = true;
								SymbolData.CHECK_PremarketGap = true;
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								MTSettings.ShowFloatColumn = true;
								ScriptPrompt.MaxSymbolsOverride = true;
								ScriptPrompt.DEBUG_Flag1 = true;
								MTSettings.ShowSorters = true;
								MTSettings.ShowHLScrollers = true;
								MTSettings.ShowImbalances = true;
								break;
							case "user15@mail.example":
								MTSettings.MaxStoredDays = 260;
								break;
							case "user16@mail.example":
							case "user17@mail.example":
							case "user18@mail.example":
							case "user19@mail.example":
							case "user20@mail.example":
							case "user21@mail.example":
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								break;
							case "user22@mail.example":
								MTSettings.HotkeyCustomLog = true;
								break;
							case "user23@mail.example":
								MTSettings.ShowFloatColumn = true;
								MTSettings.ShowSorters = true;
								MTSettings.ShowHLScrollers = true;
								MTSettings.ShowImbalances = true;
								break;
							case "user24@mail.example":
								ScriptPrompt.AMTD_ExtraServers = true;
								MTSettings.ShowFloatColumn = true;
								ScriptPrompt.IsFenmeno = true;
								ScriptPrompt.IsAlphaRelease = true;
								ScriptPrompt.MaxSymbolsOverride = true;
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								const string siteCodeQM1 = "QUOTEMEDIA";
								SiteSettingsGeneric s1 = GetSite(siteCodeQM1);
								if (!s1.SupportedSubs.Contains("|L2|")) s1.SupportedSubs += "L2|";
								MTSettings.ShowSorters = true;
								MTSettings.ShowHLScrollers = true;
								MTSettings.ShowImbalances = true;
								MTSettings.LEVELII_SaveBidAskSize = true;
								MTSettings.LEVELII_SaveBidAskSizeDecimal = 0;
								break;
							case "user25@mail.example":
								ScriptPrompt.MaxSymbolsOverride = true;
								break;
							case "user26@mail.example":
								ScriptPrompt.AMTD_ExtraServers = true;
								break;
							case "user27@mail.example":
								MTLogging.MaxFileSize = 40000000;  //UPLOGFILESIZE
								break;
							case "user28@mail.example":
							case "user29@mail.example":
							case "user30@mail.example":
							case "user31@mail.example":
								MTLogging.MaxFileSize = 50000000;  //UPLOGFILESIZE
								break;
							case "user32@mail.example":
								MTSettings.UseColorSchemeForSelectionTables = true;
								break;
							case "user33@mail.example":
								RegWinManager.ShowStackTraceOnRegisterWindow = true;
								break;
							case "user34@mail.example":
								MTSettings.CUST_EXPORT_CONTENT = ExportContent.Layouts;
								break;
							case "user35@mail.example":
								ScriptPrompt.ShortInactivityKeepAlive = true;
								break;
							case "user36@mail.example":
								MTSettings.OmitChartImageMarks = true;
								break;
						}
						LocateReserve.Operational = MTSettings.ShowImbalances;
						LookupSettings.LookupFileFolder = MTSettings.AppDataPath;
						if (CommandLineGetBool("/FASTCHARTS")) MTSettings.FastCharts = true;


						// Core developers get the display and hotkey flags whatever the account
						// switch above set.
						if (MTSettings.IsCoreDeveloper)
						{
							MTSettings.ShowSorters = true;
							MTSettings.ShowHLScrollers = true;
							MTSettings.ShowImbalances = true;
							MTSettings.AllowPaintbarHotkeys = true;
							MTSettings.ShowFloatColumn = true;
							RegWinManager.ShowStackTraceOnRegisterWindow = true;
							MTLogging.BufferQueLogLevel = 10;
						}

						// Merge validation and the /TRANSLATEBUILDER option apply only in a dev
						// environment or for core developers.
						if (MTSettings.IsDevEnvironment || MTSettings.IsCoreDeveloper)
						{
							SymbolData.ValidateMergeData = true;
							MTTranslate.BuilderEnabled = CommandLineGetBool("/TRANSLATEBUILDER");
						}

					}
					MTTranslate.sMainFilePath = MTSettings.TranslateGlobalDefPath;
					if (MTSettings.IsDeveloper)
					{
						MTTranslate.Enabled = true;
						GroupConnector.Enabled = false;
						GroupConnector.MaxGroupColorIndex = 26;
						GroupConnector.GetGroupColor = link => MTUtil.GetLinkDarkColor((MTLinkColor)link);
					}
					// Translation data is loaded only when translation is enabled.
					if (MTTranslate.Enabled) MTSettings.Translate.Load();


					// allow users with permission to clear indicators
					if (MTSettings.AppAccount.ClearIndicatorsPermitted) InitIndicators(true, true);

					//form variables					
					Splash.Update("Loading Settings....", Splash.Progress + 20);




					#region AUTOBACKUP
					// Auto-backup at session start needs backup enabled, session-start backup
					// chosen, the EULA signed and no rapid start. It is also skipped when the
					// config already reports errors.
					if (MTSettings.AUTOBACKUP_Enabled && MTSettings.AUTOBACKUP_SessionStart && MTSettings.EULASigned && !MTSettings.IsDevRapidStart)
					{
						bool showAutoBackupResult = true;

						if (!MTConfigBase.HasErrors)
						{
							if (MTSettings.AUTOBACKUP_OnceADay)
							{
								// This is the local-minus-UTC offset in ticks; adding it to the
								// stored backup time treats that time as UTC and converts it to
								// local time.
								long nowTicks = DateTime.Now.Ticks - DateTime.UtcNow.Ticks;
								// Backs up when no backup was recorded or the last one falls on an
								// earlier local date. With an offset of -5 h, a backup at 03:00
								// UTC today counts as 22:00 yesterday, so another backup runs.
								if (MTSettings.AUTOBACKUP_LastBackupDate == DateTime.MinValue || (new DateTime(MTSettings.AUTOBACKUP_LastBackupDate.Ticks + nowTicks).Date < DateTime.Now.Date))
									showAutoBackupResult = true;
								else showAutoBackupResult = false;
							}

							if (showAutoBackupResult)
							{
								Splash.Update("Performing AUTO-BACKUP ....", Splash.Progress + 10);

								MTSettings.AutoBackup(false);
							}
						}
					}

					// Recovery is offered only when config loading reported errors and a backup
					// exists. The message box runs on the splash's UI thread through UISend, and
					// result is read after the call returns.
					if (MTConfigBase.HasErrors && MTSettings.FindNewestBackup() != null)
					{
						string text;
						string title;

						text = "Corrupted Settings Detected - ChartPattern Trader";
						title = "Your user settings for ChartPattern Trader are corrupted, most likely due to a crash or an otherwise unexpected shutdown of the program. " +
								"\r\n\r\nWould you like ChartPattern Trader to try recovering the settings from the last backup?";
						DialogResult result = default(DialogResult);
						Splash.UISend(x => result = MessageBox.Show(Splash, title, text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1));
						if (result == DialogResult.Yes)
						{
							Splash.Update("RESTORING BACKUP Settings....", Splash.Progress + 10);

							// Restore User File from backup
							Trace.WriteLine("RESTORING SETTINGS STARTING from last backup.", "~INF~");
							// Restoring happens before MTSettings.Load below, so the restored
							// files are the ones that get loaded.
							MTSettings.ImportLastBackup(null);
							Trace.WriteLine("RESTORING SETTINGS FINISHED from last backup.", "~INF~");
						}
					}
					#endregion AUTOBACKUP

					if (MTLogging.Level(10)) Trace.WriteLine($"LOADING Settings.", "~INF~");
					MTSettings.Load(Splash, "Loading Settings....");
					// Settings are loaded first and EULASigned is then forced to true, so a loaded
					// false value is overwritten.
					MTSettings.EULASigned = true;	// signing in at the start accepts the licence agreement (AppStartupLogin)
					MTRibbonForm.AppVisualStyle = MTSettings.VisualStyle;

					//INITIALIZE SDATA HERE!!!
					Splash.Update("Loading Data Manager ....");

					// /CLEARDATA deletes the memory-mapped data file before it is opened; the
					// before-open step runs first, then the file named by MMFQualifiedFileName is
					// removed.
					if (CommandLineGetBool("/CLEARDATA"))
					{
						SDATA.OnBeforeOpenMMF();
						if (File.Exists(SDATA.MMFQualifiedFileName)) File.Delete(SDATA.MMFQualifiedFileName);
					}
					// Failure to open either the data store or the news store ends startup.
					if (!OpenSDATA(Splash))
					{
						AbortStartup = true;
						return false;
					}
					if (!OpenSNEWS())
					{
						AbortStartup = true;
						return false;
					}

					// Expired data is cleared at most every 40 hours by default; one account gets
					// 90.
					int clearExpireInterval = 40;
					//hack
					if (MTSettings.AppAccount.Username == "user37@mail.example") clearExpireInterval = 90;
					// Settings last saved by an app version below the one shown reset the
					// last-clear time, so a cleanup runs this session.
					if (MTSettings.LastAppVersion < new Version(1, 1, 9331, 120))
						MTSettings.LastSDATAClearExpired = DateTime.MinValue;
					// Cleanup runs when the last clear is older than the interval (for example, 50
					// hours ago against the 40-hour interval), and never in rapid-start mode.
					if (MTSettings.LastSDATAClearExpired < DateTime.UtcNow.AddHours(-1 * clearExpireInterval) && !MTSettings.IsDevRapidStart)
					{
						// The cleanup runs on a long-running task. It polls every 100 ms until
						// startup and any layout reload are done, then waits 30 seconds more, and
						// it checks InShutdown between phases so it stops early on exit.
						Task.Factory.StartNew(() =>
						{
							//wait 30 seconds to give app time to load						
							while ((InStartup || InLayoutReload) && !InShutdown)
							{
								Thread.Sleep(100);
							}
							Thread.Sleep(30000);
							if (InShutdown) return;
							// The cancellation source is stored in a field, so it can be cancelled
							// from outside this task; it is set back to null when the task
							// finishes.
							DataCleanupCancelSource = new CancellationTokenSource();

							if (MTLogging.Level(10)) Trace.WriteLine($"SDATA - CLEAR EXPIRED - Started", "~INF~");
							List<string> allStoredSymbols = MTSettings.GetAllPortfolioSymbols();
							SDATA.ClearDataExpired(allStoredSymbols, DataCleanupCancelSource.Token);
							if (InShutdown) return;
							// A cancelled clear leaves LastSDATAClearExpired unchanged, so the
							// cleanup is tried again on a later start.
							if (DataCleanupCancelSource.Token.IsCancellationRequested)
							{
								if (MTLogging.Level(10)) Trace.WriteLine($"SDATA - CLEAR EXPIRED - ABORTED", "~INF~");
							}
							else
							{
								MTSettings.LastSDATAClearExpired = DateTime.UtcNow;
								if (MTLogging.Level(10)) Trace.WriteLine($"SDATA - CLEAR EXPIRED - Finished", "~INF~");
							}
							if (InShutdown) return;
							nextDataConsolidate = DateTime.UtcNow.AddTicks(dataConsolidateInterval);
							// Consolidation uses the same token and the same timestamp rule; the
							// consolidation deadline is reset just before it.
							SDATA.ConsolidateData(MTSettings.CONSOLIDATE_TickDays, DataCleanupCancelSource.Token, true);
							if (DataCleanupCancelSource.Token.IsCancellationRequested)
							{
								if (MTLogging.Level(10)) Trace.WriteLine($"SDATA - CONSOLIDATE to OHLC - ABORTED", "~INF~");
							}
							else
							{
								MTSettings.LastSDATAClearExpired = DateTime.UtcNow;
								if (MTLogging.Level(10)) Trace.WriteLine($"SDATA - CONSOLIDATE to OHLC - Finished", "~INF~");
							}
							DataCleanupCancelSource = null;
						}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("APP.SDATA.CLEAR EXPIRED");
					}

					//customizations for accounts			
					if (MTSettings.AppAccount.Username == "user38@mail.example") TimeFrame.ShowTimezoneErrors = false;

					//Default TimeFrames
					if (TimeFrames != null && TimeFrames.Count == 0)
					{
						// Default time frame when none are configured: 09:30 to 16:00 Eastern
						// time, with seven day flags whose first and last are false. In a
						// developer dev environment it is saved unencrypted.
						TimeFrame tf = new TimeFrame("USMKT", "Eastern Standard Time",
							new TimeFrameTimePeriod(new TimeSpan(9, 30, 0), new TimeSpan(16, 0, 0)),
							new TimeSpan(0, 0, 0), new bool[] { false, true, true, true, true, true, false }, 0, null, null);
						tf.Name = "US Equity Markets";
						TimeFrames.Items.Add(tf);

						if (MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) TimeFrames.Save(new CryptoCLEAR());
					}

					//Default HolidaySets
					if (HolidaySets != null && HolidaySets.Count == 0)
					{
						// A default holiday set with one full-day entry is added when none exist.
						HolidaySet hs = new HolidaySet("USMKT");
						hs.Items.Add(new HolidayDay() { Name = "Independence Day", FullDay = true, Date = new DateTime(2015, 7, 4) });
						TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
						HolidaySets.AddHolidaySet(hs);

						if (MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) HolidaySets.Save(new CryptoCLEAR());
					}

					//COLORS					
					ColorScheme oldColors = MTSettings.CurrentColors;
					// A missing scheme list is replaced by one holding a single default scheme.
					if (_colorSchemesConfig.Schemes == null)
					{
						Trace.WriteLine("COLOR SCHEMES - NULL - Creating new one", "~INF~");


						_colorSchemesConfig.Schemes = new List<ColorScheme>();


						ColorScheme newCS = null;

						newCS = new ColorScheme();
						_colorSchemesConfig.Schemes.Add(newCS);
					}


					//ChartColorSets
					if (MTSettings.CurrentApp.ChartColorSets.Count == 0 || MTSettings.CurrentApp.ChartColorSets["DEFAULT"] == null)
					{
						// A default chart color set with NodeID DEFAULT is added when the list is
						// empty or lacks that node, so lookups by "DEFAULT" succeed afterwards.
						Trace.WriteLine("Creating default ChartColorSet", "~INF~");

						ChartColorSet ccs = new ChartColorSet();
						ccs.NodeID = "DEFAULT";
						ccs.Name = "System Default";

						this.ChartColorSets.Items.Add(ccs);

						if (MTSettings.IsDeveloper && MTSettings.IsDevEnvironment) this.ChartColorSets.Save(new CryptoCLEAR());
					}

					// Configured SNTP servers replace the time client's server list only when they
					// are set.
					if (MTSettings.AppSettings.SNTPServers != null)
					{
						NTPServerTime.Servers = MTSettings.AppSettings.SNTPServers;
					}

					// The LUID symbol list is built once with true before MTUtil's hook is pointed
					// at the same method.
					MTSettings.GetLUIDSymbols(true);
					MTUtil._getLUIDSymbols = MTSettings.GetLUIDSymbols;

					// This must be created after the data store is opened.
					_chartSubManager = new ChartSubManager(); //do this after InitSDATA()

					//additional stuff
					HotkeyGlobalWin.Start();

					// if previously saved to Settings, save to LookupSymbols collections
					lock (LookupSymbols.LookupList)
					{
						// Under the lookup lock, each source whose in-memory list is empty is
						// filled from the copy saved in settings, copied into a new list together
						// with its last-received time. Lists that already have items are left
						// alone.
						foreach (LookupSymbols.Source ls in Enum.GetValues(typeof(LookupSymbols.Source)))
						{
							if (LookupSymbols.LookupList[(int)ls].Count == 0)
							{
								LookupSymbolsSave lss = MTSettings.GetLookupSymbolSave(ls);
								if (lss != null)
								{
									LookupSymbols.LookupList[(int)ls] = new List<LookupSymbols.SymbolItem>(lss.Items);
									LookupSymbols.LookupLastReceived[(int)ls] = lss.LookupLastReceived;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception in the first phase is logged and aborts startup through the
					// finally below.
					AbortStartup = true;
					MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
					MTError.AddError(errObj);
				}
			}
			finally
			{
				// This also runs for the early returns, so every abort in the first phase queues
				// AppShutdown and closes the splash.
				if (AbortStartup)
				{
					AddAction(ActionCommand.AppShutdown, null, "AppStartup2");
					Splash?.EndDisplay();
				}
			}
			if (AbortStartup) return false;
			/*********************************************************************    SPLASH SCREEN IS ENDED     ******************************************************************************/

			try
			{
				System.Diagnostics.Trace.WriteLine($"**************** START ALERTS ****************", "~INF~");
				// Alerts start before any layout is applied.
				MTSettings.Alerts.AlertManager.Start();

				// /NOLAYOUT applies an empty window list instead of the saved layout.
				if (noLayout) //quick exit - no layouts
				{
					System.Diagnostics.Trace.WriteLine($"******** NO LAYOUTS SELECTED ***********", "~INF~");
					// No saved windows: only the logo and dashboard open.
					ApplyLayout(new List<MTLayoutBase>(), null, false);
				}
				else
				{
					//This attempts to load Layout File from command line
					string layoutArgument = CommandLineFiles.FirstOrDefault(X => X.EndsWith(".layout", StringComparison.InvariantCultureIgnoreCase));
					// The first .layout file given on the command line wins, matched
					// case-insensitively. When none is given or it fails to load, the saved layout
					// config is applied.
					if (layoutArgument == null || !LoadLayout(layoutArgument))
						ApplyLayout(MTSettings.LayoutConfig);
				}
				// Post-startup work runs on a thread-pool task. Help settings are set at once,
				// then the task waits for InStartup and InLayoutReload to clear, which happens
				// once this method sets InStartup to false below, and waits 2 seconds more.
				Task.Factory.StartNew(() =>
				{
					if (MTSettings.IsCoreDeveloper || MTSettings.IsDevEnvironment)
					{
						HelpSystem.Current.BuilderEnabled = CommandLineGetBool("/HELPBUILDER");
					}

					HelpSystem.Current.HelpFileDir = MTSettings.HelpFilePath;
					if (MTSettings.IsCoreDeveloper) HelpSystem.Current.DevHelpFileDir = @"C:\SelmezoTrader\PRIRONOR\Help\";
					HelpSystem.Current.DefaultHelpFileName = "CPT.chm";
					HelpSystem.Current.LoadHelpMappingString = () => { if (HelpMapping != null) return HelpMapping.LoadValue(); else return null; };
					HelpSystem.Current.SaveHelpMappingString = (string value) => { if (HelpMapping != null) { HelpMapping.SaveValue(value); } };

					while ((InStartup || InLayoutReload) && !InShutdown)
					{
						Thread.Sleep(100);
					}
					Thread.Sleep(1000 * 2);
					MTSettings.CheckSyncTime();

					MTSettings.ClearSessionTempFolder(MTSettings.ClearTempFlags.Misc | MTSettings.ClearTempFlags.Updates);
					MTSettings.ProcessNewsSources(MTSettings.ActiveNewsSources); //load active news sources

					// The API servers are started here and, per the note, again after app settings
					// are reset.
					MTSettings.CurrentApp.API_HTTPStart();  //is also ran after reset app settings!
					MTSettings.CurrentApp.API_WSStart();  //is also ran after reset app settings!

					ProcessStartupData();

				}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions("APP.STARTUP STUFF");
			}
			catch (System.Exception ex)
			{
				AbortStartup = true;
				MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
				MTError.AddError(errObj);
			}
			finally
			{
				// The splash is closed whether or not this phase failed; AppShutdown is queued
				// only on failure.
				Splash?.EndDisplay();
				if (AbortStartup)
					AddAction(ActionCommand.AppShutdown, null, "AppStartup1");
			}

			if (AbortStartup) return false;

			// At log level 10, the loaded assemblies are listed through the action queue.
			if (MTLogging.Level(10))
			{
				AddAction(() =>
				{
					ShowAllAssemblies();
				}, null, "App Startup - ShowAllAssemblies");
			}

			// Clearing InStartup releases the background waits above.
			InStartup = false;
			ShowStartupTipOfTheDay();

			// Alert updates are started without being awaited.
			MTSettings.Alerts?.AlertManager?.HandeUpdatesAsync();
			if (MTSettings.IsAppLoggedIn)
				MTSettings.RemoveStreamerReferences();

			return true;
		}
	}
}
