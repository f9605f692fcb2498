/*
 * Startup helpers for the App class: opening the news store (offering to recreate it if it is
 * corrupt), migrating old symbol data, minimizing and restoring every window, re-login, the splash
 * screen, and antivirus checks. The antivirus checks read HKLM uninstall entries to find installed
 * security products. They tell the user through message boxes raised via the splash form's UISend.
 * A false return from PerformancePrompt tells the caller to abort startup. Failures in the
 * registry and prompt helpers are logged through MTError instead of thrown, so a failing check
 * never stops startup by itself.
 */
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class App : IActionQueue, RegWin.IMainApp
    {

        /// <summary>
        /// Returns whatever SNEWS.IsOpen reports once the open attempt and any recovery are done;
        /// it throws only when the user-approved recreate also fails.
        /// </summary>
        public bool OpenSNEWS()
        {
            if (MTLogging.Level(9)) Trace.WriteLine(string.Format("About to open SNEWS"), "~INF~");

            try
            {
                // The retention count must be set before Open so the store is opened with the
                // current setting.
                SNEWS.NumDaysToKeep = MTSettings.NEWS_NumDaysToKeep;
                // Closing first lets this method also serve as a reopen when the store is already
                // open.
                SNEWS.Close();
                SNEWS.Open(null, false);
                // Deletes items older than the retention window, e.g. with NEWS_NumDaysToKeep = 30
                // everything dated before the synced UTC now minus 30 days is removed.
                SNEWS.CleanOldNewsItems(MTSettings.UtcNowSynced.AddDays(-1 * MTSettings.NEWS_NumDaysToKeep));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SNEWS - OPEN ERROR: {0}", ex.CleanStackTrace()), "~ERR~");

                // The full cleaned stack trace goes into the dialog's expanded area so the user
                // can report it; only a Yes answer leads to recreating the file.
                DialogResult answer = TaskDialog.TaskDialog.ShowTaskDialogBox(null, "ChartPattern Trader", "Do you want to delete it and start a new one?"
                    , "An error occurred while opening the NEWS data file. ", ex.CleanStackTrace(), null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Error, eSysIcons.Information);
                // Closed before any retry so the recreate below starts from a closed store, and so
                // a No answer leaves it closed.
                SNEWS.Close();

                if (answer == DialogResult.Yes)
                {
                    try
                    {
                        // Passing true with the qualified file name requests a fresh file in place
                        // of the existing one, so this path runs only after the user agreed to
                        // delete it.
                        SNEWS.Open(SNEWS.DBQualifiedFileName, true);       // THIS WILL ERASE A CORRUPT SNEWS.MMF!!!!!
                    }
                    catch (Exception ex2)
                    {
                        Trace.WriteLine(string.Format("SNEWS - OPEN ERROR 2: {0}", ex2.CleanStackTrace()), "~ERR~");
                        // ExceptionDispatchInfo rethrows ex2 with its original stack trace, which
                        // a plain throw ex2 would replace.
                        ExceptionDispatchInfo info = ExceptionDispatchInfo.Capture(ex2);
                        info.Throw();
                    }
                }
            }

            return SNEWS.IsOpen;
        }

        #region == GENERAL ACTIONS ==========================================

        /// <summary>
        /// Runs one migration pass on symbol data read from an older file version; it is attached
        /// to AfterOpenMMF and removes itself on the first call.
        /// </summary>
        public void SDATA_AfterOpenMMF(object sender, EventArgs e)
        {
            SData sd = sender as SData;
            if (sd == null) return;
            // Unsubscribing here means a later open of the same SData does not repeat the
            // migration.
            sd.AfterOpenMMF -= new EventHandler(SDATA_AfterOpenMMF);
            // Only files whose OldFileVersion is 10 or lower are migrated; newer files keep their
            // symbols untouched.
            if (sd.OldFileVersion > 10) return;

            // Every symbol loses its DisplaySymbol, but only portfolio entries whose name is no
            // longer a key in MTSettings.Portfolios have their flags and data reset.
            List<SymbolData> list = sd.GetSymbolList(true);
            List<string> portfoliosAndFAs = MTSettings.Portfolios.ToListKeys();
            foreach(var l in list)
            {
                l.DisplaySymbol = null;
                if (l.IsPortfolio && portfoliosAndFAs.Contains(l.Symbol) == false)
                {
                    l.SymbolFlags = SymbolDataFlag.None;
                    l.ClearData(0, false);
                }
            }
            
        }

        #region == ONLY USED DURING STARTUP AT THE MOMENT!!!

        /// <summary>
        /// Busy-waits instead of yielding, so the calling thread keeps the CPU spinning for the
        /// requested milliseconds (100 by default).
        /// </summary>
        private void demoSleep(int time = 100)   // V.1.0.40  - Only used for debugging during startup
        {
            DateTime sleepTime = DateTime.UtcNow.AddMilliseconds(time);
            while (DateTime.UtcNow < sleepTime)
            {
                ; // sleep                
            }
        }

        public bool IsMinimizedAll { get; set; }

        /// <summary>
        /// Hides every window and then compacts memory; the payload is ignored.
        /// </summary>
        private void _onMinimizeAll(object payload)    // was Int64
        {
            // Stays a zero handle unless the dashboard is minimized to the taskbar, in which case
            // AllWindowsHide gets the taskbar window handle.
            IntPtr hWndTaskbar = new IntPtr();   // V.1.0.32 
            if (MTSettings.CurrentApp.Logo != null)
            {
                // Remembers whether the dashboard was already hidden so _onRestoreAll can leave it
                // hidden afterwards.
                DashboardStaysMinimized = !MTSettings.CurrentApp.Logo.DashboardVisible;
                if (MTSettings.MinimizeToNotificationArea == false)     // V.1.0.31 All windows should keep their parent the same, don't change the parent!!!
                {
                    hWndTaskbar = MTSettings.CurrentApp.Logo.GetTaskbarWinHandle();
                    MTSettings.CurrentApp.Logo.HideDashboard();
                }
            }
            MTSettings.CurrentApp.RWinManager.AllWindowsHide(hWndTaskbar);   // V.1.0.55
            // CompactOnce makes the next full collection also compact the large object heap; the
            // mode resets itself after that collection.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
            // Clears the in-progress flag before marking the minimized state, so the two are never
            // both true once this returns.
            InMinimizeAll = false;
            IsMinimizedAll = true;
        }

        /// <summary>
        /// A bool payload picks the restore mode: false is passed on to AllWindowsShow as true, and
        /// true means a soft restore. Any other payload takes neither path.
        /// </summary>
        private void _onRestoreAll(object payload)
        {
            IntPtr hWndTaskbar = new IntPtr();
            // V.1.0.32 
            if (MTSettings.MinimizeToNotificationArea == false && MTSettings.CurrentApp.Logo != null)     // V.1.0.31 All windows should keep their parent the same, don't change the parent!!!
            {
                hWndTaskbar = MTSettings.CurrentApp.Logo.GetTaskbarWinHandle();
                // Shows the dashboard only if it was visible before the minimize, then clears the
                // remembered state.
                MTSettings.CurrentApp.Logo.DashboardVisible = DashboardStaysMinimized == false;
                DashboardStaysMinimized = false;
            }
            MTSettings.CurrentApp.RWinManager.AllWindowsShow(hWndTaskbar, (payload is bool && (bool)payload == false));   // V.1.0.55

            // When minimizing to the notification area the first branch is skipped, so dashboard
            // visibility is restored here, but only on a soft restore.
            if (payload is bool && (bool)payload == true) // Only if this is a softrestore
            {
                if (MTSettings.MinimizeToNotificationArea == true && MTSettings.CurrentApp.Logo != null)     // V.1.0.31 All windows should keep their parent the same, don't change the parent!!!
                {
                    MTSettings.CurrentApp.Logo.DashboardVisible = DashboardStaysMinimized == false;
                    DashboardStaysMinimized = false;
                }
            }

            IsMinimizedAll = false;
        }

        /// <summary>
        /// Prompts for the account again; when an update is forced, the full update prompt runs on
        /// the UI thread.
        /// </summary>
        private void _ReLogin()
        {
            MTSettings.AppAccount.Prompt(false);

            if (MTSettings.ForceAppUpdate) Program.UISend((_) =>
                {
                    if (PromptFullUpdate(false, true) == false)
                    {
                        // Queuing Relogin again repeats this method, so the login and the forced
                        // update check come back while the full update is declined.
                        AddAction(ActionCommand.Relogin, null, "Relogin");       // If full update is minimized, then at least try a soft update.
                    }
                }, null);
        }

        #endregion
        #region == STARTUP CHECKS ==================================

        /// <summary>
        /// Returns only once the splash form exists whenever CreateInThread reports success.
        /// </summary>
        private void CreateSplash()
        {
            if (frmSplash.CreateInThread())
            {
                // Polls every 10 ms with no timeout, so startup waits here until the other thread
                // assigns Splash.
                while (Splash == null) // wait until status is created
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Returns TRUE if AVAST was detected without an exclusion for the app and the user was prompted about it.
        /// Otherwise returns FALSE.
        /// </summary>
        private bool CheckAvastPrompt(frmSplash _status, bool forceShow = false)
        {
            // Null means the product was not found or its data folder could not be read from the
            // registry.
            string avastPath = IsAvastInstalled();
            bool exists = (avastPath != null);
            bool excluded = false;
            // forceShow passes level 0 to MTLogging.Level instead of 20 for the diagnostic traces
            // below; the check itself does not change.
            int lvl = forceShow ? 0 : 20;

            try
            {
				if (MTLogging.Level(lvl)) Trace.WriteLine($"AVAST CHECK - EXISTS={exists}");
				
				if (exists)
				{
					String exclusionsFile = Path.Combine(avastPath, "exclusions.ini");
					if (MTLogging.Level(lvl))
					{
                        Trace.WriteLine("AVAST Path=" + avastPath);
                        Trace.WriteLine("AVExclusions=" + exclusionsFile);
                    }
					
					if (Directory.Exists(avastPath) && File.Exists(exclusionsFile))
					{
						if (MTLogging.Level(lvl)) Trace.WriteLine("AVAST EXCLUSTIONS file exists");
                        string exclusions = System.IO.File.ReadAllText(exclusionsFile);
						if (MTLogging.Level(lvl)) Trace.WriteLine("AVAST EXCLUSTIONS file contains:\r\n" + exclusions);

                        if (!string.IsNullOrWhiteSpace(exclusions))
						{
                            // The exclusion test is a case-insensitive substring search for the
                            // user local data path anywhere in the ini text; an empty or
                            // whitespace file counts as not excluded.
                            excluded = exclusions.Contains(MTSettings.UserLocalDataPath, StringComparison.InvariantCultureIgnoreCase);
                        }

						if (MTLogging.Level(lvl)) Trace.WriteLine($"AVAST EXCLUSTIONS PRIRONOR is excluded:{excluded}");
                    }
				}

                // The prompt shows once per install via AvastPrompted, and shows again after a run
                // with compile errors. Example: installed, path not found in exclusions.ini,
                // AvastPrompted true, CompileErrorsLastRun false means no prompt and a false
                // return.
                if (exists && excluded == false && ((MTSettings.AvastPrompted == false) || MTSettings.CompileErrorsLastRun))
                {
                    if (MTLogging.Level(20)) Trace.WriteLine($"AVAST - DOING PROMPT, AvastPrompted={MTSettings.AvastPrompted} CompileErrorsLastRun={MTSettings.CompileErrorsLastRun}");

                    string caption = "AVAST Conflict - ChartPattern Trader";
                    System.Text.StringBuilder message = new StringBuilder();
                    message.AppendFormat("ChartPattern Trader has detected that you have AVAST! Anti-virus software installed.");
                    message.AppendFormat(" AVAST causes a false posititve detection for some of the ChartPattern Trader files that are dynamically generated.");
                    message.AppendLine();
                    message.AppendLine();
                    message.AppendFormat($"To resolve this issue, you need to Exclude the temp folder that is used by ChartPattern Trader for the dynamic files.");
                    message.AppendFormat($" In AVAST, you can go to SETTINGS / Antivirus, Scroll down to EXCLUSIONS, and add the following folder:\r\n  {MTSettings.SessionTempPath}");
                    message.AppendLine();
                    message.AppendLine();
                    message.AppendFormat("If you do not do this and continue to use AVAST, you will get a number of error popups within ChartPattern Trader, and it will not function properly.");
                    message.AppendLine();
                    message.AppendLine();
                    message.AppendFormat($"If you have any questions, please email ChartPattern Trader Tech Support at " + MTSettings.SupportEmail);

                    // AvastPrompted is set inside the UI callback, right before the message box is
                    // shown.
                    _status.UISend((_) =>
                    {
                        MTSettings.AvastPrompted = true;
                        MessageBox.Show((IWin32Window)_status, message.ToString(), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    });

                    // Returns true once the prompt has been handed to the splash form, without
                    // waiting for any user answer.
                    return true;

                }
            }
            catch (Exception ex)
            {
                // Errors here are logged at medium severity and the method falls through to false,
                // so startup goes on.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }
            return false;
        }

 
        /// <summary>
        /// Checks the native registry path first, then the Wow6432Node path, and returns the first
        /// non-blank data folder found.
        /// </summary>
        private string IsAvastInstalled()
        {
            string location = null;
            string ret = null;

            location = "SOFTWARE";
            ret = IsAvastInstalled(location);
            // A found product with no DataFolder value gives an empty string, which is skipped
            // here so the next location is tried.
            if (!string.IsNullOrWhiteSpace(ret)) return ret;

            location = @"SOFTWARE\Wow6432Node";
            ret = IsAvastInstalled(location);
            if (!string.IsNullOrWhiteSpace(ret)) return ret;

            return null;
        }

        /// <summary>
        /// Scans the uninstall entries under the given SOFTWARE root for a display name containing
        /// the product marker, then reads that product's DataFolder value.
        /// </summary>
        private string IsAvastInstalled(string location)
        {
			try
			{
				if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK - IsAvastInstalled(" + location + ")");

                string unInstallPathReg = location + @"\Microsoft\Windows\CurrentVersion\Uninstall";
                string progPathReg = location + @"\AVAST Software\Avast";
				bool found = false;

                // RegistryView.Default follows the bitness of the running process, which is why
                // the caller tries both SOFTWARE and Wow6432Node.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
					if (key == null)
					{
						if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK - IsAvastInstalled(" + location + ") - LocalMachineView not found");
						return null;
					}

                    using (var regUnInst = key.OpenSubKey(unInstallPathReg))
					{
						if (regUnInst == null)
						{
							if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK - IsAvastInstalled(" + location + ") - LocalMachineView Uninstall Location not found");
							return null;
						}

                        var keys = regUnInst.GetSubKeyNames();
                        if (keys != null)
                        {
                            foreach (string subkey_name in regUnInst.GetSubKeyNames())
                            {
                                using (RegistryKey regSubKeys = regUnInst.OpenSubKey(subkey_name))
                                {
                                    if (regSubKeys != null)
                                    {
                                        // Convert.ToString turns a missing DisplayName into an
                                        // empty string, which never matches the marker.
                                        string key1 = Convert.ToString(regSubKeys.GetValue("DisplayName"));
                                        if (key1 != null)
                                        {
											if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK - Registry: " + subkey_name + " | DisplayName: " + key1);
                                            // Case-insensitive match; the first matching entry
                                            // stops the scan.
                                            if (key1.Contains("avast!", StringComparison.InvariantCultureIgnoreCase))
											{
												if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK = FOUND");
												found = true;
                                                break;
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }

					if (found)
					{
						if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK PATH - ProgPathReg: " + progPathReg);
						using (RegistryKey productKey = key.OpenSubKey(progPathReg))
						{
							if (productKey != null)
							{
								if (MTLogging.Level(20)) Trace.WriteLine($"AVAST CHECK PATH - productKey: {productKey}");
								if (MTLogging.Level(20)) Trace.WriteLine("AVAST CHECK - Registry: " + progPathReg + " | ProgramFolder: " + Convert.ToString(productKey.GetValue("DataFolder")));
								// Returned even if empty; the overload above treats empty or
								// whitespace as not found.
								string avFolder = Convert.ToString(productKey.GetValue("DataFolder"));
								return avFolder;
							}
						}
					}
				}
			}
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

            return null;
        }


        /// <summary>
        /// Returns true to continue startup and false when the user chooses Cancel. An active
        /// suppression time or an internal error also gives true.
        /// </summary>
        private bool PerformancePrompt(frmSplash _status)
        {
            try
            {
                // While NoPerformancePromptTTL is still in the future the warning is skipped and
                // startup continues.
                if (DateTime.UtcNow < MTSettings.NoPerformancePromptTTL ) return true;

                string caption = "Performance Warning - ChartPattern Trader";
                System.Text.StringBuilder message = new StringBuilder();

                // A detected security client gets a shorter message naming only the executable;
                // otherwise the user is asked to exclude the executable and four data folders.
                if (IsMSSEInstalled())
                {
                    message.AppendLine("A severe performance problem has been detected. This is usually caused by Microsoft Security Essentials software, which is installed on this computer.");
                    message.AppendLine();
                    message.AppendLine("To resolve this issue, you need to add the following path to \"Excluded processes\" in Microsoft Security Essentials settings:");
                    message.AppendLine();
                    message.Append("  " + Application.ExecutablePath);
                    message.AppendLine();
                    message.AppendLine();
                    message.Append("If you have any questions, please contact ChartPattern Trader Support at " + MTSettings.SupportEmail);
                    message.AppendLine();
                    message.AppendLine();
                }
                else
                {
                    message.AppendLine("A severe performance problem has been detected. This is usually caused by Anti-Virus or Security software.");
                    message.AppendLine();
                    message.AppendLine("To resolve this issue, you need to add the following path to \"Excluded processes\" in your security software:");
                    message.AppendLine();
                    message.Append("  " + Application.ExecutablePath);
                    message.AppendLine();
                    message.AppendLine("and also exclude the following folders from being scanned/monitored in your security software:");
                    message.AppendLine();
                    message.Append("  " + MTSettings.AppExePath);
                    message.AppendLine();
                    message.Append("  " + MTSettings.AppDataPath);
                    message.AppendLine();
                    message.Append("  " + MTSettings.UserLocalDataPath);
                    message.AppendLine();
                    message.Append("  " + MTSettings.UserRoamingDataPath);
                    message.AppendLine();
                    message.AppendLine();
                    message.Append("If you have any questions, please contact ChartPattern Trader Support at " + MTSettings.SupportEmail);
                    message.AppendLine();
                    message.AppendLine();
                }

                message.Append("Click OK to continue the Startup of ChartPattern Trader, or CANCEL to Abort");

                // Stays None, and the method then returns false, if the UI callback has not set it
                // by the time it is read below.
                var msgResult = DialogResult.None;
                _status.UISend((_) =>
                {
                    // Button2 makes Cancel the default, so pressing Enter without reading aborts
                    // startup.
                    msgResult =  MessageBox.Show((IWin32Window)_status, message.ToString(),
                    caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                } );

                return (msgResult == DialogResult.OK); // User aknowledges below issue/solution
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);

                return true;
            }
        }

        /// <summary>
        /// Looks only in the 64-bit registry view for an uninstall entry whose display name
        /// contains the security client string; the match is case-sensitive.
        /// </summary>
        private bool IsMSSEInstalled()
        {
            string location = null;
            try
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    location = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                    using (var regUninstall = key.OpenSubKey(location))
                    {
                        // If the uninstall key cannot be opened, enumerating it throws, and the
                        // catch below logs the error and the method reports not installed.
                        foreach (string subkey_name in regUninstall.GetSubKeyNames())
                        {                          
                            using (RegistryKey subkey = regUninstall.OpenSubKey(subkey_name))
                            {
                                if (subkey != null)
                                {
                                    if (Convert.ToString(subkey.GetValue("DisplayName")).Contains("Microsoft Security Client"))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

            return false;
        }

        #endregion
        #endregion
    }
}
