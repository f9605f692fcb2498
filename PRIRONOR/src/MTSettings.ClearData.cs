/*
 * Static helpers on the shared settings class that pick stored window layouts for reuse, clear
 * symbol data behind confirmation prompts, keep a clock offset from time synchronisation, and open
 * or refocus single-instance tool windows. Layout lookup reads StoredWindows under
 * StoredWindowsLock and compares it with the windows registered in RWinManager. The bulk clear
 * paths share ClearDataLastBatchDT, so a large clear blocks further large clears for
 * ClearDataLockoutMilliseconds. Time sync keeps TimeSyncOffset, LastTimeSync, LastTimeSyncTried
 * and LastTimeSyncVersion, and uses an interlocked counter so only one background sync runs at a
 * time. Window helpers drop a disposed Current* reference first, then either create the window on
 * its own thread or post a restore-and-focus action to it.
 */
using PRIRONOR.ChartPattern;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.SettingsUI;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// Contains the static settings
	/// </summary>
	public static partial class MTSettings
	{
		#region Static Variables/Properties

		/// <summary>
		/// Returns the next available settings id for the given type and account.
		/// reuses existing ids not already open or creates new ones.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="accountKey"></param>
		/// <returns></returns>
		public static string GetNextAvailableFormSettingsByAccountKey(Type type, string accountKey)
		{
			List<string> openWindows;
			string result = null;

			// A null key is treated as empty, so null and empty select the same windows and the
			// same stored layouts.
			if (accountKey == null) accountKey = string.Empty;
			var regWindowAll = MTSettings.CurrentApp.RWinManager.GetRegWindowAll(type, accountKey);
			if (regWindowAll != null && regWindowAll.Count() > 0)
			{
				// The StoredID of each open window is gathered so that a layout already in use is
				// never handed out a second time.
				openWindows = regWindowAll.Select(win => (win.Win as MTContentWindow).StoredID).ToList();
			}
			else
			{
				openWindows = new List<string>();
			}

			StoredWindowsLock.EnterReadLock();
			try
			{
				string strType = type.ToString();
				// Keeps only trade layouts of the same class and account whose NodeID is not open,
				// newest LastUsed first. Example: stored layouts A (used more recently) and B,
				// with A open, gives B.
				var stored = StoredWindows.Values
					.Where(layout => strType == layout.ClassType && layout is MTLayoutTradeBase && accountKey == (layout as MTLayoutTradeBase).AccountKey).Where(layout => !openWindows.Contains(layout.NodeID))
					.OrderByDescending(layout => layout.LastUsed)
					.Select(layout => layout.NodeID);
				result = stored.FirstOrDefault();
			}
			finally
			{
				StoredWindowsLock.ExitReadLock();
			}

			// No free stored layout, so a fresh id is built from the next instance number the
			// window manager reports for this type and account.
			if (string.IsNullOrWhiteSpace(result))
			{
				int id = MTSettings.CurrentApp.RWinManager.GetRegWindowsNextInstance(type, accountKey);
				result = MTContentWindow.GenerateStoredID(type, accountKey, id);
			}

			return result;
		}

		public static string GetNextAvailableFormSettings(Type type, MTSymbol symbol)
		{
			// Forwards the symbol's text, or null when no symbol is given.
			return GetNextAvailableFormSettings(type, (symbol == null) ? null : symbol.Symbol);
		}

		/// <summary>
		/// Same reuse search as the account-key version, but matches on class type alone and
		/// returns null instead of generating an id when nothing is free.
		/// </summary>
		public static string GetNextAvailableFormSettings(Type type)
		{
			List<string> openWindows;
			string result = null;

			var regWindows = MTSettings.CurrentApp.RWinManager.GetRegWindows(type);
			if (regWindows != null && regWindows.Count() > 0)
			{
				openWindows = regWindows.Select(win => (win.Win as MTContentWindow).StoredID).ToList();
			}
			else
			{
				openWindows = new List<string>();
			}

			StoredWindowsLock.EnterReadLock();
			try
			{
				string strType = type.ToString();
				var stored = StoredWindows.Values
					.Where(layout => strType == layout.ClassType).Where(layout => !openWindows.Contains(layout.NodeID))
					.OrderByDescending(layout => layout.LastUsed)
					.Select(layout => layout.NodeID);
				result = stored.FirstOrDefault();
			}
			finally
			{
				StoredWindowsLock.ExitReadLock();
			}

			return result;
		}

		public static void ClearData(string Symbol, int clearDays = 0, bool noPrompt = false)
		{
			// The result goes straight to the SymbolData overload, so a symbol that is not found
			// ends in ArgumentNullException there, and the bool result is dropped.
			SymbolData data = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol, true);
			MTSettings.ClearData(data, clearDays, noPrompt);
		}

		public static bool ClearData(MTSymbol Symbol, int clearDays = 0, bool noPrompt = false)
		{
			SymbolData data = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol, true);
			// Unlike the string overload, a symbol that is not found returns false instead of
			// throwing.
			if (data != null)
				return MTSettings.ClearData(data, clearDays, noPrompt);
			else
				return false;
		}

		public static bool ClearData(SymbolData SymbolData, int clearDays = 0, bool noPrompt = false)
		{
			if (SymbolData == null)
			{
				throw new ArgumentNullException("Symbol");
			}

			DialogResult res = DialogResult.Yes;
			// Only a full clear (clearDays of 0) asks for confirmation, and noPrompt skips it. A
			// partial clear runs with no dialog.
			if (clearDays == 0 && !noPrompt)
			{
				TaskDialogParams taskParam = new TaskDialogParams();
				taskParam.Title = "ChartPattern Trader - Clear All Data for " + SymbolData.Symbol;
				taskParam.MainInstruction = "Are you sure you want to clear all data for symbol " + SymbolData.Symbol + "?";
				taskParam.Buttons = eTaskDialogButtons.YesNo;
				// Default index 1 and a 30 second timeout that answers No mean an unattended
				// dialog does not clear anything.
				taskParam.DefaultIndex = 1;
				taskParam.MainIcon = eSysIcons.Warning;
				taskParam.FooterIcon = eSysIcons.Warning;
				taskParam.PromptTimeoutSeconds = 30;
				taskParam.PromptTimeoutAction = DialogResult.No;
				res = TaskDialog.TaskDialog.ShowTaskDialogBox(taskParam);
			}
			if (res != DialogResult.Yes)
			{
				return false;
			}
			// Listeners are told Deleted only when the data layer reports that something was
			// cleared.
			if (SymbolData.ClearData(clearDays))
			{
				SymbolData.Notify(SymbolDataChangeType.Deleted);
				return true;
			}
			return false;

		}

		public static void ClearData(MTManagedWindow Owner, IEnumerable<SymbolData> symbolList, int clearDays = 0, bool noPrompt = false)
		{
			if (symbolList == null)
			{
				throw new ArgumentNullException("symbolList");
			}

			// A list at least ClearDataMinBatchSize long counts as a batch and is rate limited.
			// Example: with a 60000 ms lockout and the last batch 30 s ago, a new batch is refused
			// with an information dialog.
			bool batch = (symbolList.Count() >= ClearDataMinBatchSize);
			if (batch && DateTime.UtcNow < ClearDataLastBatchDT.AddMilliseconds(ClearDataLockoutMilliseconds))
			{
				ClearDataBlockedPrompt(Owner);
				return;
			}

			DialogResult res = DialogResult.Yes;
			if (clearDays == 0 && !noPrompt)
			{
				TaskDialogParams taskParam = new TaskDialogParams();
				taskParam.Title = "ChartPattern Trader - Clear All Data";
				// Count() walks the sequence again here and again later, so a lazily built
				// sequence is enumerated several times.
				taskParam.MainInstruction = $"Are you sure you want to clear all data for the {symbolList.Count()} symbol(s) (including Totals)?";
				taskParam.Buttons = eTaskDialogButtons.YesNo;
				taskParam.DefaultIndex = 1;
				taskParam.MainIcon = eSysIcons.Warning;
				taskParam.FooterIcon = eSysIcons.Warning;
				taskParam.PromptTimeoutSeconds = 30;
				taskParam.PromptTimeoutAction = DialogResult.No;
				res = TaskDialog.TaskDialog.ShowTaskDialogBox(taskParam);
				// The dialog can leave the owner window behind others, so bringing it to the front
				// is posted to the owner's UI thread.
				Owner?.UIPost(a => Owner.BringToFront(false), null);
			}
			if (res != DialogResult.Yes)
			{
				return;
			}
			if (CurrentApp.SDATA.ClearData(symbolList, clearDays))
			{
				// The lockout timestamp moves only after a successful batch clear. Small lists and
				// failed clears leave it unchanged.
				if (batch) ClearDataLastBatchDT = DateTime.UtcNow;
				CurrentApp.SDATA.NotifyList(symbolList, SymbolDataChangeType.Deleted);
			}
		}

		/// <summary>
		/// Information dialog with only an OK button that closes itself with OK after 10 seconds.
		/// The owner, when given, is brought back to the front afterwards.
		/// </summary>
		private static void ClearDataBlockedPrompt(MTManagedWindow Owner)
		{
			TaskDialogParams taskParam = new TaskDialogParams();
			taskParam.Title = "ChartPattern Trader - Clear All Data";
			taskParam.MainInstruction = "Cannot do \"Clear All\" that often. NOTE: if you suspect datafeed issues, please do not use the Clear All to try to address them.";
			taskParam.Buttons = eTaskDialogButtons.Ok;
			taskParam.DefaultIndex = 1;
			taskParam.MainIcon = eSysIcons.Information;
			taskParam.FooterIcon = eSysIcons.Information;
			taskParam.PromptTimeoutSeconds = 10;
			taskParam.PromptTimeoutAction = DialogResult.OK;
			TaskDialog.TaskDialog.ShowTaskDialogBox(taskParam);
			Owner?.UIPost(a => Owner.BringToFront(false), null);
		}

		public static void ClearAllData(int clearDays = 0)
		{
			DialogResult res = DialogResult.Yes;
			// The all-symbols clear is always checked against the lockout, whatever its size, and
			// it shares the timestamp with batch clears.
			if (DateTime.UtcNow < ClearDataLastBatchDT.AddMilliseconds(ClearDataLockoutMilliseconds))
			{
				ClearDataBlockedPrompt(null);
				return;
			}
			// There is no noPrompt option, so a full clear always asks and a partial clear never
			// does.
			if (clearDays == 0)
			{
				TaskDialogParams taskParam = new TaskDialogParams();
				taskParam.Title = "ChartPattern Trader - Clear All Data";
				taskParam.MainInstruction = "Are you sure you want to clear ALL data for ALL symbols in ChartPattern Trader?";
				taskParam.Buttons = eTaskDialogButtons.YesNo;
				taskParam.DefaultIndex = 1;
				taskParam.MainIcon = eSysIcons.Warning;
				taskParam.FooterIcon = eSysIcons.Warning;
				taskParam.PromptTimeoutSeconds = 30;
				taskParam.PromptTimeoutAction = DialogResult.No;
				res = TaskDialog.TaskDialog.ShowTaskDialogBox(taskParam);
			}
			if (res != DialogResult.Yes)
			{
				return;
			}
			if (CurrentApp.SDATA.ClearData(clearDays))
			{
				// Success starts a new lockout window and tells every symbol's listeners that its
				// data was deleted.
				ClearDataLastBatchDT = DateTime.UtcNow;
				CurrentApp.SDATA.NotifyAll(SymbolDataChangeType.Deleted);
			}
		}

		/// <summary>
		/// Always asks for confirmation, is not limited by the clear lockout and sends no change
		/// notification here.
		/// </summary>
		public static void ClearAllHistData()
		{
			DialogResult res = DialogResult.Yes;
			TaskDialogParams taskParam = new TaskDialogParams();
			taskParam.Title = "ChartPattern Trader - Clear All Hist. Data";
			taskParam.MainInstruction = "Are you sure you want to clear ALL Historical data for ALL symbols in ChartPattern Trader?";
			taskParam.Buttons = eTaskDialogButtons.YesNo;
			taskParam.DefaultIndex = 1;
			taskParam.MainIcon = eSysIcons.Warning;
			taskParam.FooterIcon = eSysIcons.Warning;
			taskParam.PromptTimeoutSeconds = 30;
			taskParam.PromptTimeoutAction = DialogResult.No;
			res = TaskDialog.TaskDialog.ShowTaskDialogBox(taskParam);
			if (res != DialogResult.Yes)
			{
				return;
			}
			CurrentApp.SDATA.ClearAllHistData();
		}

		public static void ClearHistData(string Symbol)
		{
			SymbolData data = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol, true);
			ClearHistData(data);
		}

		public static void ClearHistData(MTSymbol Symbol)
		{
			SymbolData data = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol, true);
			ClearHistData(data);
		}

		public static void ClearHistData(SymbolData SymbolData)
		{
			// A missing symbol is ignored quietly, so both lookup overloads above are safe to call
			// with names that are not found.
			if (SymbolData == null) return;

			SymbolData.ClearHistData();
		}

		#endregion

		public static void CheckSyncTime(bool Forced = false, bool Sync = false)
		{
			Trace.WriteLine($"CheckSyncTime(Forced={Forced}, Sync={Sync}): Current TimeSyncOffset: {TimeSyncOffset}, PC UTC Time:{DateTime.UtcNow}, PC Local Time:{DateTime.Now}");

			// If the synced clock reads earlier than a fixed cutoff, the current offset is treated
			// as invalid and a sync is forced.
			if (MTSettings.GetUtcNowSynced() < new DateTime(2021, 3, 8)) Forced = true;

			bool bSync = Forced;
			if (!Forced)
			{
				// A sync is due when the last success is older than MinTimeSyncInterval minutes
				// and the last attempt is older than MinTimeSyncRetryInterval minutes. Example:
				// intervals of 60 and 5, last success 90 minutes ago and last try 2 minutes ago
				// gives no sync yet.
				if (LastTimeSync < DateTime.UtcNow.AddMinutes(-1 * MinTimeSyncInterval))
				{
					if (LastTimeSyncTried < DateTime.UtcNow.AddMinutes(-1 * MinTimeSyncRetryInterval))
						bSync = true;
				}
				// A sync also runs when none has been recorded for this application version or the
				// recorded version is older, whatever the timers say.
				bSync = bSync || (LastTimeSyncVersion == null) || (LastTimeSyncVersion < AppVersion);
			}
			if (!bSync) return;

			SyncTime(Sync);
		}

		public static void SyncTime(bool Sync = false)
		{
			// Sync=true runs the task and then blocks until it ends, and it does not go through
			// the single-run guard below.
			if (CurrentApp.InShutdown) return;

			// Don't stack up several sync time tasks
			if (!Sync)
			{
				// The first caller raises the counter to 1 and goes ahead. Later callers see a
				// higher count and return. The running task puts it back to 0 in its finally
				// block.
				int syncTimeCount = Interlocked.Increment(ref inSyncTimeCount);
				if (syncTimeCount != 1)
				{
					if (MTLogging.Level(10)) Trace.WriteLine($"SYNC TIME SKIPPED - already in the process. Count={inSyncTimeCount}");
					return;
				}
			}

			Trace.WriteLine($"STARTING SYNC TIME: Current TimeSyncOffset: {TimeSyncOffset}, PC UTC Time:{DateTime.UtcNow}, PC Local Time:{DateTime.Now}, Synced UTC Time: {UtcNowSynced}");
			// LongRunning puts the network time query on its own thread, so a slow server does not
			// hold a thread-pool worker.
			Task task = Task.Factory.StartNew(() =>
			{
				try
				{
					// The offset is in milliseconds and is added to the PC's UTC clock to get
					// synced time.
					double offset = NTPServerTime.GetTimeOffset();
					// An offset that would put the clock before the cutoff is rejected and the
					// offset is reset to 0. LastTimeSync is not updated, so CheckSyncTime will
					// retry once the retry interval has passed.
					if (DateTime.UtcNow.AddMilliseconds(offset) < new DateTime(2024, 1, 2))
					{
						Trace.WriteLine($"SYNC TIME ABORTED - offset={offset} would result in bad date ({DateTime.UtcNow.AddMilliseconds(offset).ToLongDateString()})");
						TimeSyncOffset = 0;
						return;
					}
					LastTimeSync = DateTime.UtcNow;
					LastTimeSyncVersion = AppVersion;
					TimeSyncOffset = offset;
					Trace.WriteLine(string.Format("SNTP TimeSyncronization Completed with server: {0} New offset from LocalTime is: {1} sec", NTPServerTime.LastServer, offset / 1000d));
					Trace.WriteLine($"New TimeSyncOffset: {TimeSyncOffset}, PC UTC Time:{DateTime.UtcNow}, PC Local Time:{DateTime.Now}, Synced UTC Time: {UtcNowSynced}");
				}
				catch (Exception x)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, $"TimeSync ERROR: {x.Message}", null, x);
				}
				finally
				{
					// Runs on success, rejection and error alike, so the retry timer always starts
					// and the guard is always released.
					LastTimeSyncTried = DateTime.UtcNow;
					Interlocked.Exchange(ref inSyncTimeCount, 0);
				}
			}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("SyncTime");
			if (Sync && task != null)
				task.Wait();
		}

		/// <summary>
		/// Sets the offset from an external UTC value instead of a time server, with the same
		/// cutoff check as SyncTime.
		/// </summary>
		public static void SetSyncTime(DateTime currentUTC)
		{
			// Ignore "bad" values (Filled in if QuoteServer is not active yet)
			if (currentUTC < new DateTime(2024, 1, 2))
			{
				Trace.WriteLine($"MANUAL TimeSyncronization FAILED = passed Current UTC is bad: {currentUTC}");
				return;
			}
			// Ignore very small value changes
			if (Math.Abs((currentUTC - MTSettings.GetUtcNowSynced()).TotalMilliseconds) < 700) return;

			double offset = (currentUTC - DateTime.UtcNow).TotalMilliseconds;
			LastTimeSync = DateTime.UtcNow;
			LastTimeSyncVersion = AppVersion;
			TimeSyncOffset = offset;
			Trace.WriteLine($"MANUAL TimeSyncronization Completed : New offset from LocalTime is: {offset / 1000.0} sec");
			Trace.WriteLine($"New TimeSyncOffset: {TimeSyncOffset}, PC UTC Time:{DateTime.UtcNow}, PC Local Time:{DateTime.Now}, Synced UTC Time: {UtcNowSynced}");
		}

		public static void ColorSchemeResetOpen()
		{
			// The scheme id is read once, so every window gets the same value even if the setting
			// changes during the loop.
			string id = CurrentColorSchemeID;

			var ColorSchemeWinRecs = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(IColorSchemeWin));
			foreach (RegWindowRec regWin in ColorSchemeWinRecs)
			{
				if (!(regWin.Win is MTContentWindow)) continue;

				MTContentWindow win = (MTContentWindow)regWin.Win;
				try
				{
					// Each change is posted to the window's own UI thread. Exceptions thrown while
					// posting are swallowed so one bad window does not stop the others.
					win.UIPost(a => (win as IColorSchemeWin).SetColorScheme(id), null);
				}
				catch (Exception)
				{
				}
			}
		}

		public static void ColorSchemeResetAll()
		{
			string id = CurrentColorSchemeID;

			// Stored layouts are updated first, so windows opened later from them use the new
			// scheme, then the open windows are updated.
			var retWin = MTSettings.GetWindowSettings();
			foreach (var win in retWin)
			{
				if (win is IColorSchemeLayout) (win as IColorSchemeLayout).ColorSchemeID = id;
			}

			ColorSchemeResetOpen();
		}

		public static void ShowPrintPreview(Form FromForm)
		{
			// Check the type and form
			MTContentWindow win = FromForm as MTContentWindow;
			// Only content windows that allow printing and the trading hotkeys settings form can
			// show a preview. Other forms return at once.
			SettingsTradingHotkeys tradingHK = FromForm as SettingsTradingHotkeys;
			if (win == null && tradingHK == null) return;
			if (win != null && !win.AllowPrint) return;

			// The lock makes the check and the set one step, so only one call at a time builds or
			// focuses a preview. Any overlapping call returns without doing anything.
			lock (_showPrintPreviewLock)
			{
				if (_inShowPrintPreview) return;
				_inShowPrintPreview = true;
			}
			try
			{
				// Reset if it changed underneath us
				if (CurrentPrintPreview != null && CurrentPrintPreview.IsDisposed) CurrentPrintPreview = null;

				if (CurrentPrintPreview == null)
				{
					ProgressWindow progressWin = null;
					try
					{
						// Generate the printout doc
						C1.C1Preview.C1PrintDocument doc = new C1.C1Preview.C1PrintDocument();

						// Open the print Preview with an animation
						progressWin = ProgressWindow.CreateInThread("Generating Print Preview...");
						progressWin.AllowCancel = true;
						// While rendering, closing the progress window cancels the token that the
						// render method receives.
						bool generating = true;
						CancellationTokenSource cancelSource = new CancellationTokenSource();
						progressWin.FormClosed += (object sender, FormClosedEventArgs e) =>
						{
							if (generating)
							{
								cancelSource.Cancel();
							}
						};
						bool completed = false;
						if (win != null) completed = win.RenderPrintPreview(doc, progressWin, cancelSource.Token);
						else completed = tradingHK.RenderPrintPreview(doc, progressWin, cancelSource.Token);

						if (completed)
						{
							// Cleared before the preview takes the progress window, so a later
							// close no longer cancels anything. A render that returns false shows
							// nothing.
							generating = false;
							CurrentPrintPreview = new MTPrintPreview(doc, progressWin);
							if (win != null) CurrentPrintPreview.Show(win);
							else CurrentPrintPreview.Show(tradingHK);
						}
					}
					catch (Exception x)
					{
						// Logs the exception, ends the progress display, then shows a short
						// message to the user.
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, x);
						progressWin?.EndDisplay();
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, $"Unable to show the Print Preview due to internal errors. ");
					}
				}
				else
				{
					// An open preview is restored if minimized, raised and highlighted on its own
					// UI thread instead of building a new one.
					CurrentPrintPreview.UIPost((a) =>
					{
						if (CurrentPrintPreview.WindowState == System.Windows.Forms.FormWindowState.Minimized) CurrentPrintPreview.WindowState = System.Windows.Forms.FormWindowState.Normal;
						CurrentPrintPreview.BringToFront(false);
						MTSettings.ShowWindowLocator(CurrentPrintPreview);
					}, null);
				}
			}
			finally
			{
				// Always released, even after an error, so the next request can proceed.
				_inShowPrintPreview = false;
			}
		}

		public static void ShowExport()
		{
			// Reset if it changed underneath us
			if (CurrentSettingsExport != null && CurrentSettingsExport.IsDisposed) CurrentSettingsExport = null;

			if (CurrentSettingsExport == null)
			{
				MTManagedWindow.CreateInThread(typeof(SettingsExport), null);
			}
			else
			{
				CurrentSettingsExport.UIPost((a) =>
				{
					if (CurrentSettingsExport.WindowState == System.Windows.Forms.FormWindowState.Minimized) CurrentSettingsExport.WindowState = System.Windows.Forms.FormWindowState.Normal;
					CurrentSettingsExport.BringToFront(false);
					MTSettings.ShowWindowLocator(CurrentSettingsExport);
				}, null);

			}
		}

		public static void ShowImport(string initialFile = null, ExportContent contentType = ExportContent.None)
		{
			// Reset if it changed underneath us
			if (CurrentSettingsImport != null && CurrentSettingsImport.IsDisposed) CurrentSettingsImport = null;

			// Blank or whitespace paths are stored as null, so the import window sees either a
			// real path or nothing.
			if (string.IsNullOrWhiteSpace(initialFile)) ShowImportFile = null;
			else ShowImportFile = initialFile;

			if (CurrentSettingsImport == null)
			{
				// ExportContent.None uses the short creation call. Any other value is passed to
				// the window as an extra creation argument.
				if (contentType == ExportContent.None)
					MTManagedWindow.CreateInThread(typeof(SettingsImport), null);
				else
					MTManagedWindow.CreateInThread(typeof(SettingsImport), null, false, true, contentType);
			}
			else
			{
				CurrentSettingsImport.UIPost((a) =>
				{
					if (CurrentSettingsImport.WindowState == System.Windows.Forms.FormWindowState.Minimized) CurrentSettingsImport.WindowState = System.Windows.Forms.FormWindowState.Normal;
					CurrentSettingsImport.BringToFront(false);
					MTSettings.ShowWindowLocator(CurrentSettingsImport);
				}, null);
			}
		}

		public static void ShowTipOfTheDayWindow()
		{
			// Reset if it changed underneath us
			if (CurrentTipOfTheDayWindow != null && CurrentTipOfTheDayWindow.IsDisposed) CurrentTipOfTheDayWindow = null;

			if (CurrentTipOfTheDayWindow == null)
			{
				MTManagedWindow.CreateInThread(typeof(TipOfTheDay));
			}
			else
			{
				CurrentTipOfTheDayWindow.UIPost((a) =>
				{
					if (CurrentTipOfTheDayWindow.WindowState == System.Windows.Forms.FormWindowState.Minimized) CurrentTipOfTheDayWindow.WindowState = System.Windows.Forms.FormWindowState.Normal;
					CurrentTipOfTheDayWindow.BringToFront(false);
					MTSettings.ShowWindowLocator(CurrentTipOfTheDayWindow);
				}, null);
			}
		}

		public static void ShowIQXPWindow()
		{
			// Reset if it changed underneath us
			if (CurrentIQXPWindow != null && CurrentIQXPWindow.IsDisposed) CurrentIQXPWindow = null;

			if (CurrentIQXPWindow == null)
			{
				// Created with a fixed placeholder symbol, not one chosen by the caller.
				MTContentWindow.CreateInThread(typeof(IQXPWindow), new MTSymbol("**NA**"));
			}
			else
			{
				CurrentIQXPWindow.UIPost((a) =>
				{
					if (CurrentIQXPWindow.WindowState == System.Windows.Forms.FormWindowState.Minimized) CurrentIQXPWindow.WindowState = System.Windows.Forms.FormWindowState.Normal;
					CurrentIQXPWindow.BringToFront(false);
					MTSettings.ShowWindowLocator(CurrentIQXPWindow);
				}, null);
			}
		}

		public static void ShowIQXPTicksWindow()
		{
			// Reset if it changed underneath us
			if (CurrentIQXPTicksWin != null && CurrentIQXPTicksWin.IsDisposed) CurrentIQXPTicksWin = null;

			if (CurrentIQXPTicksWin == null)
			{
				RawDataWindowBase.CreateInThread(typeof(IQXPTicksWin), new MTSymbol("**NA**"));
			}
			else
			{
				CurrentIQXPTicksWin.UIPost((a) =>
				{
					if (CurrentIQXPTicksWin.WindowState == System.Windows.Forms.FormWindowState.Minimized) CurrentIQXPTicksWin.WindowState = System.Windows.Forms.FormWindowState.Normal;
					CurrentIQXPTicksWin.BringToFront(false);
					MTSettings.ShowWindowLocator(CurrentIQXPTicksWin);
				}, null);
			}
		}
		public static void CloseIQXPTicksWindow()
		{
			// The state is checked before posting and again on the UI thread, because the window
			// can close or be disposed before the posted action runs.
			if (CurrentIQXPTicksWin != null && !CurrentIQXPTicksWin.IsClosed && !CurrentIQXPTicksWin.IsDisposed)
				CurrentIQXPTicksWin.UIPost((a) =>
				{
					if (CurrentIQXPTicksWin != null && !CurrentIQXPTicksWin.IsClosed && !CurrentIQXPTicksWin.IsDisposed) CurrentIQXPTicksWin.Close();
				}, null);
		}
		public static OpenWinCheck WinCheck
		{
			get
			{
				if (_winCheck == null)
				{
					// CompareExchange keeps whichever instance is stored first. A thread that
					// loses the race builds an OpenWinCheck that is thrown away.
					Interlocked.CompareExchange(ref _winCheck, new OpenWinCheck(MTSettings.CurrentApp.Logo.Dashboard), null);
				}
				return _winCheck;
			}
		}
		public static void ShowNewsWindow(MTSymbol symbol, PRIRONOR.Util.MTLinkColor callerLinkColor = MTLinkColor.None)
		{
			if (symbol == null) return;
			Type window = typeof(NewsWindow);

			// Check if this window already exists
			List<MTSymbol> syms = WinCheck.Allow(new List<MTSymbol> { symbol }, window);
			if (syms == null || syms.Count == 0) return;

			// Put on our wait list, we have to create in a thread, to avoid MyCharts UI from freezing if our thread gets slow (as kicking off the thread is an expensive op)
			WinCheck.Add(syms, window);

			// Uses the first allowed symbol and passes the caller's link color on to the window.
			NewsWindow.CreateInThread(window, new MTSymbol(syms[0]), callerLinkColor);

			// Clear out wait list
			WinCheck.Check(syms, window);
		}
		public static void ShowImbalanceWindow(MTSymbol symbol, bool newInstance = false)
		{
			if (symbol == null) return;
			Type window = typeof(ImbalanceWindow);

			// Check if this window already exists
			List<MTSymbol> syms = WinCheck.Allow(new List<MTSymbol> { symbol }, window);
			if (syms == null || syms.Count == 0) return;

			// Put on our wait list, we have to create in a thread, to avoid MyCharts UI from freezing if our thread gets slow (as kicking off the thread is an expensive op)
			WinCheck.Add(syms, window);

			// Unlike the news window, the caller's symbol is passed on, not the first one Allow
			// returned.
			MTContentWindow.CreateInThread(window, symbol, newInstance);

			// Clear out wait list
			WinCheck.Check(syms, window);
		}
		public static void ShowHLScrollerWindow(MTSymbol symbol, bool newInstance = false)
		{
			if (symbol == null) return;
			// Gated only by the ShowHLScrollers setting. There is no WinCheck tracking, so
			// repeated calls can each start a create.
			if (!ShowHLScrollers) return;
			Type window = typeof(HiLoScroller);

			MTContentWindow.CreateInThread(window, symbol, newInstance);
		}
		public static void ShowSorterWindow(MTSymbol symbol, bool newInstance = false)
		{
			if (symbol == null) return;
			// Gated by ShowSorters in the same way as the scroller window.
			if (!ShowSorters) return;
			Type window = typeof(SorterWindow);

			MTContentWindow.CreateInThread(window, symbol, newInstance);
		}
	}
}
