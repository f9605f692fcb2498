/*
 * These are the static helpers on the application settings class that open or reuse the app's tool
 * windows, and they also handle update checks, temp-folder cleanup and automatic settings backups.
 * Most window helpers follow one pattern: drop a reference to a disposed window, then either post
 * work to the live window's own UI thread or create the window on its own thread. An Interlocked
 * "Starting" flag lets only one caller start the creation. The backup helpers share a search mask
 * built from the shortened user name, so AutoBackup, DeleteOldBackups and FindNewestBackup all act
 * on the same set of files.
 */
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1List;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Ribbon;
using PRIRONOR.RegWin;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VerticalAlignment = System.Drawing.StringAlignment;
using C1.Win.C1Ribbon;
using System.Xml.Serialization;
using System.Media;
using PRIRONOR.Util.ServerShared;
using System.IO.Compression;
using C1.C1Zip;
using Microsoft.Win32;
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
#pragma warning disable CS0649

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        public static Boolean SORTER_AutoCloseFilters { get { return RUserConfig.SORTER_AutoCloseFilters; } set { RUserConfig.SORTER_AutoCloseFilters = value; } }


        /// <summary>
        /// Loaded lazily on first read and cached in _tipsData, so the file is opened at most once
        /// unless every load attempt leaves it null.
        /// </summary>
        internal static Tips TipsData
        {
            get
            {
                if (_tipsData is null)
                {
                    string tempextra = null;
                    string tempfilename = null;

                    // For a non-English language, a file name with a language suffix is tried
                    // first. It is kept only if that file exists; otherwise both temporaries are
                    // reset so the plain file is used below.
                    if (AppLanguage != MTLanguages.English)
                    {
                        tempextra = "_" + AppLanguage.GetEnumLongDescription();
                        tempfilename = Path.Combine(AppDataPath, string.Format(TipOfTheDayFileName, tempextra));
                        if (!File.Exists(tempfilename))
                        {
                            tempextra = null;
                            tempfilename = null;
                        }
                    }

                    // When tempextra is null, string.Format puts an empty string into the
                    // placeholder, which gives the unsuffixed English file name.
                    if (tempfilename is null)
                        tempfilename = Path.Combine(AppDataPath, string.Format(TipOfTheDayFileName, tempextra));

                    // Each load gets a new lock object of its own; the lock is not shared with
                    // other readers of the same file.
                    _tipsData = PRIRONOR.Config.MTConfigBase.Open<Tips>(tempfilename, MTSettings.AppCryptObj, new ReaderWriterLockSlim());

                    // If the file is missing or cannot be read, an empty Tips object is cached, so
                    // callers never get null.
                    if (_tipsData is null)
                    {
                        _tipsData = new Tips();
                    }
                }
                return _tipsData;
            }
        }

        public static bool MainAction(MTShortcuts.Action action, List<MTSymbol> Symbols)
        {
            return CurrentApp.Logo.Dashboard.MainAction(action, Symbols);
        }

        public static bool MainAction(MTShortcuts.Action menuAction, MTSymbol Symbol)
        {
            return CurrentApp.Logo.Dashboard.MainAction(menuAction, Symbol);
        }

        public static void ShowSharing(Control Parent, ISharableObject sharableObject = null)
        {
            // When no object is passed, the parent control itself must be sharable; otherwise the
            // call quietly does nothing.
            if (sharableObject is null)
            {
                sharableObject = Parent as ISharableObject;
                if (sharableObject is null)
                    return;
            }

            // The selector opens offset from the cursor, 80 pixels left and 100 up; a click at
            // (500, 400) places it at (420, 300).
            Point P = Control.MousePosition;
            P.X -= 80;
            P.Y -= 100;

            ShareTypes exclude = ShareTypes.Unknown;
            // Trade grids and account views hide the Trading share type in the selector.
            if (Parent is TradeGridBaseUC || Parent is TradeAccountView)
                exclude = ShareTypes.Trading;

            ShareSelector.Show(Parent, P, sharableObject, null, false, ShareTypes.Unknown, exclude, null, false);
        }

        public static void ShowAboutWindow()
        {
            // A disposed About window is forgotten so a new one is created instead of posting to a
            // dead control.
            if (CurrentAboutWindow != null && CurrentAboutWindow.IsDisposed)
                CurrentAboutWindow = null;
            if (CurrentAboutWindow == null)
            {
                MTManagedWindow.CreateInThread(typeof(PRIRONOR.AboutWindow), null, false, true, null);
            }
            else
            {
                // The existing window is raised through UIPost so the UI calls run on the thread
                // that owns that window.
                CurrentAboutWindow.UIPost((a) =>
                {
                    CurrentAboutWindow.BringToFront(false);
                    ShowWindowLocator(CurrentAboutWindow);
                }, null);
            }
        }

        public static void ShowOptionRiskWindow()
        {
            
            // Core developers get the AAATESTOptionRiskWindow type; everyone else gets the
            // standard OptionRiskWindow. Both use the same "**NA**" symbol and creation flags.
            if(IsCoreDeveloper)
                MTContentWindow.CreateInThread(typeof(AAATESTOptionRiskWindow), new MTSymbol("**NA**"), true, null, null, false, true, false);
            else
                MTContentWindow.CreateInThread(typeof(PRIRONOR.OptionRiskWindow), new MTSymbol("**NA**"), true, null, null, false, true, false);
        }
        public static void ShowArbitrageWindow()
        {
            MTContentWindow.CreateInThread(typeof(PRIRONOR.Arbitrage.ArbitrageWindow), new MTSymbol("**NA**"), true, null, null, false, true, false);
        }
        public static void ShowTradeAdminAccountsWindow()
        {
            // Non-admin callers get no window and no message.
            if (IsAdmin)
                MTContentWindow.CreateInThread(typeof(TradeAdminAccounts), new MTSymbol("**NA**"), false, null, null, false, true, false);
        }
        public static void ShowTradeAdminPositionsWindow()
        {
            if (IsAdmin)
                MTContentWindow.CreateInThread(typeof(TradeAdminPositions), new MTSymbol("**NA**"), false, null, null, false, true, false);
        }
        public static void ShowTradeAdminTransactionsWindow()
        {
            if (IsAdmin)
                MTContentWindow.CreateInThread(typeof(TradeAdminTransactions), new MTSymbol("**NA**"), false, null, null, false, true, false);
        }

        public static bool IsSettingsWindowOpen
        {
            // This counts as open only when the reference exists and the window is neither closed
            // nor disposed. Both ShowSettingsWindow paths depend on this test.
            get => (CurrentSettingsWindow != null && !CurrentSettingsWindow.IsClosed && !CurrentSettingsWindow.IsDisposed);
        }
        public static bool IsSettingsWindowOpenWithNoMenu
        {
            // Unlike IsSettingsWindowOpen, this does not check IsClosed; it also requires the menu
            // split panel to be hidden.
            get => (CurrentSettingsWindow != null && !CurrentSettingsWindow.IsDisposed && !CurrentSettingsWindow.splitPanelMenu.Visible);
        }
        public static void ShowSettingsWindow()
        {
            ShowSettingsWindow((string)null, null);
        }
        public static void ShowSettingsWindow(Type initialLinkClass, object initialValue = null)
        {
            // The type is turned into its full name, so every overload ends in the string version;
            // a null type becomes a null page.
            ShowSettingsWindow(initialLinkClass == null ? null : initialLinkClass.FullName, initialValue);
        }
        public static void ShowSettingsWindow(string initialLinkClass, object initialValue = null)
        {
            if (IsSettingsWindowOpen)
            {
                // Reusing an open window loads the requested page into it, restores it if
                // minimized and brings it forward, all on its own UI thread.
                CurrentSettingsWindow.UIPost((a) =>
                {
                    CurrentSettingsWindow.LoadPage(initialLinkClass, initialValue);
                    if (CurrentSettingsWindow.WindowState == FormWindowState.Minimized)
                        CurrentSettingsWindow.WindowState = FormWindowState.Normal;
                    CurrentSettingsWindow.BringToFront(false);
                    ShowWindowLocator(CurrentSettingsWindow);
                }, null);
            }
            else
            {
                // A stale reference is cleared before the start flag is checked.
                CurrentSettingsWindow = null;
                // Interlocked.Exchange sets the flag to 1 and returns the previous value. While
                // the flag is already 1, any further call returns at once, so two clicks cannot
                // start two settings windows.
                if (Interlocked.Exchange(ref CurrentSettingsWindowStarting, 1) != 0)
                    return;
                PRIRONOR.SettingsUI.SettingsWindow.CreateInThread(initialLinkClass, initialValue);
            }
        }

        public static void ShowPortEditor(string initialPortID = null, string initialPortItem = null)
        {
            if (CurrentPortEditor != null && CurrentPortEditor.IsDisposed)
                CurrentPortEditor = null;
            if (CurrentPortEditor == null)
            {
                // The same single-start guard as the settings window, using this editor's own
                // flag.
                if (Interlocked.Exchange(ref CurrentPortEditorStarting, 1) != 0)
                    return;
                PortEditor.CreateInThread(initialPortID, initialPortItem);
            }
            else
            {
                CurrentPortEditor.UIPost((a) =>
                {
                    // An open editor is sent to the requested port and item instead of a second
                    // editor being opened.
                    CurrentPortEditor.LoadPort(initialPortID, initialPortItem);
                    if (CurrentPortEditor.WindowState == FormWindowState.Minimized)
                        CurrentPortEditor.WindowState = FormWindowState.Normal;
                    CurrentPortEditor.BringToFront(false);
                    ShowWindowLocator(CurrentPortEditor);
                }, null);
            }
        }

        public static void ShowAlertEditor(string initialAlertID = null, string initialAlertSymbol = null)
        {
            if (CurrentAlertEditor != null && CurrentAlertEditor.IsDisposed)
                CurrentAlertEditor = null;
            if (CurrentAlertEditor == null)
            {
                // The same single-start guard, using the alert editor's flag.
                if (Interlocked.Exchange(ref CurrentAlertEditorStarting, 1) != 0)
                    return;
                AlertEditor.CreateInThread(initialAlertID, initialAlertSymbol);
            }
            else
            {
                CurrentAlertEditor.UIPost((a) =>
                {
                    // The requested alert and symbol are loaded into the existing editor on its UI
                    // thread.
                    CurrentAlertEditor.LoadAlert(initialAlertID, initialAlertSymbol);
                    if (CurrentAlertEditor.WindowState == FormWindowState.Minimized)
                        CurrentAlertEditor.WindowState = FormWindowState.Normal;
                    CurrentAlertEditor.BringToFront(false);
                    ShowWindowLocator(CurrentAlertEditor);
                }, null);
            }
        }

        public static void ShowPaintbarList(string ColorSetID)
        {
            // The list opens when paintbars are allowed, or when scans are allowed and not limited
            // to built-in ones; in every other case it returns.
            if (!MTSettings.AllowPaintbars && (!MTSettings.AllowScans || MTSettings.RestrictScansToBuiltIn))
                return;

            if (CurrentPaintbarList != null && CurrentPaintbarList.IsDisposed)
                CurrentPaintbarList = null;
            if (CurrentPaintbarList == null)
            {
                if (Interlocked.Exchange(ref CurrentPaintbarEditorStarting, 1) != 0)
                    return;
                MTContentWindow.CreateInThread(typeof(PaintbarListWindow), new MTSymbol("**NA**"), false, null, null, false, true, false);
                // The color set ID is applied here only if CreateInThread has already set
                // CurrentPaintbarList by the time it returns.
                if (CurrentPaintbarList != null)
                    CurrentPaintbarList.ParentChartColorSetID = ColorSetID;
            }
            else
            {
                CurrentPaintbarList.UIPost((a) =>
                {
                    if (CurrentPaintbarList.WindowState == FormWindowState.Minimized)
                        CurrentPaintbarList.WindowState = FormWindowState.Normal;
                    CurrentPaintbarList.BringToFront(true);
                    ShowWindowLocator(CurrentPaintbarList);
                    // For an existing list, the color set is updated after the window is raised,
                    // on the list's own thread.
                    CurrentPaintbarList.ParentChartColorSetID = ColorSetID;
                }, null);
            }
        }


        public static void ShowLocateReserve(string systemSymbol, string accountKey)
        {
            

            // A symbol that already contains '|' is used as is; otherwise the account key is
            // appended. "ABC" with "ACC1" becomes "ABC|ACC1", and a null symbol gives "|ACC1".
            if (systemSymbol?.Contains("|") ?? false)
                MTContentWindow.CreateInThread(typeof(LocateReserveWindow), new MTSymbol(systemSymbol), false, null, null, false, true, false);
            else
                MTContentWindow.CreateInThread(typeof(LocateReserveWindow), new MTSymbol(systemSymbol+"|"+accountKey), false, null, null, false, true, false);
        }

        public static async Task ShowPaintbarEditor(string paintbarID = null, bool Copy = false, string ColorSet = "DEFAULT", OpenWinCheck WinCheck = null)
        {
            if (!MTSettings.AllowPaintbars)
                return;

            // A blank ID opens a new paintbar. A given ID must be a listed paintbar that is not
            // DoNotShow and whose file exists; otherwise nothing opens.
            if (string.IsNullOrWhiteSpace(paintbarID))
                paintbarID = "NEW";
            else
            {
                if (Indicator.AvailablePaintbars[paintbarID] is null || Indicator.AvailablePaintbars[paintbarID].DoNotShow)
                    return;

                string FilePath = App.GetPaintbarFilePath(paintbarID, true);
                if (string.IsNullOrWhiteSpace(FilePath) || !File.Exists(FilePath))
                    return;
            }

            // The "COPY:" prefix is added after validation, so the check above runs on the plain
            // ID while the editor and WinCheck receive the prefixed one.
            if (Copy)
                paintbarID = "COPY:" + paintbarID;

            if (WinCheck is null)
                MTContentWindow.CreateInThread(typeof(PaintbarEditor), new MTSymbol(paintbarID), false, null, null, false, true, false);
            else
            {
                Type type = typeof(PaintbarEditor);
                // WinCheck decides whether this editor may open; a blank result means it is
                // refused and nothing is created.
                string ID = WinCheck.Allow(paintbarID, type);
                if (!string.IsNullOrWhiteSpace(ID))
                {
                    WinCheck.Add(ID, type);
                    MTContentWindow.CreateInThread(typeof(PaintbarEditor), new MTSymbol(paintbarID), false, null, null, false, true, false);
                    // The window is registered before creation and then awaited through
                    // CheckAsync; exceptions are logged under this method's name instead of being
                    // thrown to the caller.
                    await WinCheck.CheckAsync(ID, type).LogExceptions("MTSettings.ShowPaintbarEditor").ConfigureAwait(false);
                }
            }
        }

        public static void CheckUpdates(Point Location, CheckUpdatesRec updateRec = null, bool Async = true)
        {
            // Only one update host exists at a time; a repeated call just focuses the existing one
            // and returns.
            if (checkUpdatesHost != null)
            {
                checkUpdatesHost.UIPost((a) => { checkUpdatesHost.Focus(); }, null);
                return;
            }

            string Title = String.Format("Check for Updates - {0} Current Ver: {1}", "ChartPattern Trader", AppVersion );

            try
            {
                WinHost.DialogButtons Buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;

                Form MyParentForm = null;
                if (CurrentApp.Logo != null)
                {
                    MyParentForm = CurrentApp.Logo.GetLogoWin();
                }

                // Non-blocking CheckUpdates version:
                if (Async)
                {
                    // Location is passed by ref, so it may be moved to keep a 450x450 drop-down on
                    // screen before the host opens there.
                    ToolStripDropDownDirection dir = Shared.MTUtil.CalculateDropDownDirection(ref Location, new Rectangle(Location, new Size(450, 450)), ToolStripDropDownDirection.BelowRight);
                    checkUpdatesHost = WinHost.OpenDropDown(MyParentForm, Location, dir, typeof(CheckUpdatesWindow), new object[] { updateRec }, Title, false, Buttons);
                    checkUpdatesHost.AutoClose = false;
                    checkUpdatesHost.ResultOnClose = DialogResult.Cancel;
                    // When the drop-down closes, the host is disposed and cleared so a later call
                    // can open a new one. updateRec is then notified; it is not notified at the
                    // time this method returns.
                    checkUpdatesHost.FormClosed += (sender, e) =>
                    {
                        if (checkUpdatesHost == null)
                            return;
                        Trace.WriteLine(String.Format("Check Updates Host - Closed with {0}", checkUpdatesHost.DialogResult), "~INF~");
                        DialogResult DR = checkUpdatesHost.DialogResult;
                        checkUpdatesHost.Dispose();
                        checkUpdatesHost = null;
                        updateRec?.NotifyComplete();
                    };
                }

                // Blocking CheckUpdates version:
                else
                {
                    // With no main window available (for example during startup), the splash form
                    // becomes the dialog owner if there is one.
                    if (MyParentForm is null)
                    {
                        if (CurrentApp.Splash != null)
                            MyParentForm = CurrentApp.Splash;
                    }

                    WinHost Dummy = new WinHost(MyParentForm, Location, ToolStripDropDownDirection.BelowRight, typeof(CheckUpdatesWindow), new object[] { updateRec, null }, String.Format("{0} Update Required", "ChartPattern Trader"), false, Buttons);
                    Dummy.AutoClose = false;
                    Dummy.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    // ShowDialog blocks this thread until the user closes the window, and only
                    // then is updateRec notified.
                    Dummy.ShowDialog();

                    updateRec?.NotifyComplete();
                }

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);

                // Must catch the exception above to make sure we unblock the UpdateMonitor that is waiting for the Update thread (this is the same thread that did the above work)
                updateRec?.NotifyComplete();
            }
        }

        static void checkUpdatesHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears the shared host reference after logging the result, so CheckUpdates no longer
            // sees an open host.
            if (checkUpdatesHost == null)
                return;
            Trace.WriteLine(String.Format("Check Updates Host - Closed with {0}", checkUpdatesHost.DialogResult), "~INF~");
            DialogResult DR = checkUpdatesHost.DialogResult;
            checkUpdatesHost = null;
        }

        public static void ClearSessionTempFolder(ClearTempFlags clearFlags = ClearTempFlags.Everything)
        {
            // Returns with no error when there is no session temp path or the folder is gone.
            if (string.IsNullOrWhiteSpace(SessionTempPath) || !Directory.Exists(SessionTempPath))
                return;

            // Delete files from temp folder:
            Trace.WriteLine($"MTSettings.ClearSessionTempFolder - CLEAR SESSION TEMP FOLDER - START: {SessionTempPath} with {clearFlags}");
            List<string> ToDelete = new List<string>();

            SearchOption Recurse = SearchOption.TopDirectoryOnly;
            // Only the exact Everything value searches subfolders. Every other flag combination
            // collects top-level files only, from the folder each flag names.
            if (clearFlags == ClearTempFlags.Everything)
            {
                Recurse = SearchOption.AllDirectories;
                ToDelete.AddRange(Directory.GetFiles(SessionTempPath, "*.*", Recurse));
            }
            else
            {
                if ((clearFlags & ClearTempFlags.TempFiles) > 0)
                {
                    ToDelete.AddRange(Directory.GetFiles(SessionTempPath, "*.*", SearchOption.TopDirectoryOnly));
                }
                if ((clearFlags & ClearTempFlags.ClearCompileData) > 0)
                {
                    // ClearCompileData and ClearCompileDebugData can list the same file twice.
                    // File.Delete does not throw for a file that no longer exists, so the second
                    // delete does no harm.
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompilePath, "*.*", SearchOption.TopDirectoryOnly));
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompileErrorsPath, "*.*", SearchOption.TopDirectoryOnly));
                }
                if ((clearFlags & ClearTempFlags.ClearCompileDebugData) > 0)
                {
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompilePath, "*.cs", SearchOption.TopDirectoryOnly));
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompilePath, "*.out", SearchOption.TopDirectoryOnly));
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompilePath, "*.cmdline", SearchOption.TopDirectoryOnly));
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompileErrorsPath, "*.cs", SearchOption.TopDirectoryOnly));
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompileErrorsPath, "*.out", SearchOption.TopDirectoryOnly));
                    ToDelete.AddRange(Directory.GetFiles(SessionTempCompileErrorsPath, "*.cmdline", SearchOption.TopDirectoryOnly));
                }
                // Update files are kept when SkipTempFolderUpdateClear is set, even if
                // ClearUpdates is requested.
                if (!SkipTempFolderUpdateClear && (clearFlags & ClearTempFlags.ClearUpdates) > 0)
                {
                    ToDelete.AddRange(Directory.GetFiles(SessionTempUpdatePath, "*.*", SearchOption.TopDirectoryOnly));
                }
            }
            foreach (string DeleteFile in ToDelete)
            {
                // Each file is deleted separately, so one failure does not stop the rest.
                // Access-denied errors are ignored without logging; all other errors are logged.
                try
                {
                    File.Delete(DeleteFile);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (Exception ex)
                {
                    MTError.AddError(ex);
                }
            }
            Trace.WriteLine($"MTSettings.ClearSessionTempFolder - CLEAR SESSION TEMP FOLDER - END: {SessionTempPath} with {clearFlags}");
        }
        
        public static string GetSystemInfo()
        {
            // Builds the first line of a two-line summary: app version, bitness and exe path. The
            // OS details follow on a second line.
            string info = String.Format("App: {0} {1} | EXE Path: {2}", AppVersion, Is32Bit ? "x86" : "x64", AppExePath);

            info = String.Format("{0}\r\nOS: {1} | {2} | {3} | {4} | {5} | {6}", info, OSInfo.Name, OSInfo.Edition, OSInfo.ServicePack, OSInfo.VersionString, OSInfo.DisplayVersion, OSInfo.Bits);

            // Memory is reported in whole gigabytes, rounded; 17179869184 bytes divided by
            // 1073741824 gives 16.
            info = String.Format("{0} | {1}/{2} CPUs | {3} GB | {4} Monitors | WebView2 {5} | .NET Ver: {6}", info, CPUUsage.NumCores, Environment.ProcessorCount, Math.Round((double)WinAPI.GetSystemMemory() / (1024 * 1024 * 1024)), Screen.AllScreens?.Count(), OSInfo.WebView2Version, WinAPI.GetNETVersion());

            return info;
        }

        public static void ShowWindowLocator(MTManagedWindow win)
        {
            // No blink when the locator is turned off, the window is null, or the app is reloading
            // a layout, starting up or shutting down.
            if (!ShowWinLocator || win is null || CurrentApp.InLayoutReload || CurrentApp.InStartup || CurrentApp.InShutdown)
                return;

            // Calls from another thread re-post this same method to the window's UI thread, where
            // the else branch then runs.
            if (win.InvokeRequired)
            {
                win.UIPost((a) =>
                {
                    ShowWindowLocator(win);
                }, null);
            }
            else
            {
                // The display rectangle is converted to screen coordinates, so the red blink
                // appears at the window's visible center.
                Point Pos = win.RectangleToScreen(win.DisplayRectangle).Center();

                Blink.Show(Pos, 0, null, 10, 50, Color.Red);
            }
        }


        #region Site Login functions

        public static void SiteLogin(string redirectURL = null)
        {
            // Without a signed-in account, no site is opened.
            if (AppAccount is null)
                return;

            string site, uaa;
            try
            {
                site = null;

                if (site is null)
                {
                    site = SiteLoginURL;
                }
                // Opens the site login URL outside the app; any failure is logged as a
                // high-severity error and not thrown.
                OpenExternal(site, null);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
            }
        }

        #endregion


        #region AutoBackup

        public static void AutoBackup(bool andShutdown = false)
        {
            try
            {
                // The part of the user name after '@' is dropped and the rest is made
                // file-name-safe. "name@host" becomes "name", which keeps backup file names short
                // and the same from run to run.
                string shortUserName = AppAccount.Username;
                if (shortUserName.Contains('@'))
                {
                    int at = shortUserName.IndexOf('@');
                    shortUserName = shortUserName.Substring(0, at);
                }
                shortUserName = FileNameFromUserName(shortUserName);

                // The mask matches every backup of this user. The new file name adds a
                // minute-level timestamp, so two backups in the same minute get the same path.
                string searchmask = String.Format("{0}-{1}-*.{2}", AUTOBACKUP_FileNameRoot, shortUserName, ExportFileExtension);
                string path = Path.Combine(AUTOBACKUP_Dir, String.Format("{0}-{1}-{2}.{3}", AUTOBACKUP_FileNameRoot, shortUserName, DateTime.Now.ToString("yyyy-MM-dd HH.mm"), ExportFileExtension));

                if (MTLogging.Level(10))
                    Trace.WriteLine($"AUTOBACKUP: andShutdown={andShutdown} to {path} with content:{AUTOBACKUP_Content}", "~INF~");

                ExportContent content = AUTOBACKUP_Content;
                ZipProgressEventHandler progressCB = null;
                ProgressWindow progWin = null;
                int numToKeep = AUTOBACKUP_NumBackups;

                // A shutdown backup shows a progress window fed by the zip progress callback and
                // saves the settings first. Export then gets ACTION_SHUTDOWN; a normal backup gets
                // ACTION_NORELOAD.
                if (andShutdown)
                {
                    content =  content | ExportContent.ACTION_SHUTDOWN;
                    progWin = ProgressWindow.CreateInThread("CPT Auto-Backup...");
                    progWin.CenterIt(Screen.PrimaryScreen.Bounds.Center());
                    progWin.BeginDisplay();
                    progWin.Update(null, 0);
                    progressCB = new ZipProgressEventHandler(progWin.Action_Progress);

                    AUTOBACKUP_LastBackupDate = DateTime.UtcNow; // Set this (in memory) here, so this change gets bundled up in the Save
                    Save(true);

                    // This flag is set after the save, so the exit path knows settings were
                    // already written.
                    MTSettings.CurrentApp.ExitSaveComplete = true;
                }
                else
                    content = content | ExportContent.ACTION_NORELOAD;

                try
                {
                    Export(path, null, true, content, CancellationToken.None, progressCB);
                    // Pruning runs only after the export succeeds, so a failed export never
                    // removes older backups.
                    DeleteOldBackups(AUTOBACKUP_Dir, searchmask, numToKeep);

                    AUTOBACKUP_LastBackupDate = DateTime.UtcNow;
                }
                finally
                {
                    // The progress window is closed even when the export throws; the outer catch
                    // then logs the error with the Log action.
                    if (progWin != null)
                    {
                        progWin.EndDisplay();
                        progWin = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MTErrorObj IgnoreExp = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                MTError.AddError(IgnoreExp);
            }
        }

        public static void DeleteOldBackups(string path, string mask, int numToKeep)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                // Files are listed newest first by last write time, and nothing is done unless
                // there are more than numToKeep.
                List<FileInfo> files = dir.EnumerateFiles(mask, SearchOption.TopDirectoryOnly)
                    .OrderByDescending(fileInfo => fileInfo.LastWriteTime).Distinct().ToList();
                if (files != null && files.Count > numToKeep)
                {
                    DateTime prevLastWriteDate = DateTime.MinValue;
                    List<int> backupsToDelete = new List<int>();

                    // Going from oldest to newest, the first file seen for each calendar date is
                    // recorded, which is the earliest backup of that day. The indices are added in
                    // descending order.
                    for (int i = files.Count - 1; i >= 0; i--)
                    {
                        if (prevLastWriteDate != files[i].LastWriteTime.Date)
                        {
                            prevLastWriteDate = files[i].LastWriteTime.Date;
                            backupsToDelete.Add(i);
                        }
                    }

                    // Only the entries for the newest TRADELOG_NUMDAYSSAVED dates are kept,
                    // because the oldest dates sit at the front of the list.
                    if (backupsToDelete.Count > TRADELOG_NUMDAYSSAVED)
                        backupsToDelete.RemoveRange(0, backupsToDelete.Count - TRADELOG_NUMDAYSSAVED);
                    // The recorded files are taken out of the candidate list, so they are never
                    // deleted. Removing the higher indices first keeps the lower ones valid.
                    for (int i = 0; i < backupsToDelete.Count; i++)
                    {
                        files.RemoveAt(backupsToDelete[i]);
                    }

                    // Of the remaining names, the first numToKeep (the newest) survive and the
                    // rest are deleted. Example, newest first: D3 10:00, D3 09:00, D2 10:00, D2
                    // 09:00, D1 09:00 with a day limit of 2 spares D3 09:00 and D2 09:00; with
                    // numToKeep 1, D3 10:00 stays and D2 10:00 and D1 09:00 are deleted.
                    List<string> nameTotal = files.Select(file => file.Name).Distinct().ToList();
                    if (nameTotal != null && nameTotal.Count > numToKeep)
                    {
                        nameTotal.RemoveRange(0, numToKeep);
                        foreach (string deleteFileName in nameTotal)
                        {
                            try
                            {
                                // Each delete is tried separately, so a locked file is logged and
                                // the rest are still removed.
                                File.Delete(Path.Combine(path, deleteFileName));
                            }
                            catch (Exception ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        public static List<string> FindNewestBackup()
        {
            try
            {
                // Returns null when the backup folder is missing, when no file matches, or when
                // any exception occurs.
                if (!Directory.Exists(AUTOBACKUP_Dir))
                    return null;

                // The user name is shortened the same way as in AutoBackup, so the mask finds the
                // same files.
                string shortUserName = AppAccount.Username;
                if (shortUserName.Contains('@'))
                {
                    int at = shortUserName.IndexOf('@');
                    shortUserName = shortUserName.Substring(0, at);
                }
                shortUserName = FileNameFromUserName(shortUserName);

                string searchmask = String.Format("{0}-{1}-*.{2}", AUTOBACKUP_FileNameRoot, shortUserName, ExportFileExtension);

                DirectoryInfo dir = new DirectoryInfo(AUTOBACKUP_Dir);
                // Files are ordered by creation time, newest first, so index 0 is the most recent
                // backup.
                List<string> files = dir.EnumerateFiles(searchmask, SearchOption.TopDirectoryOnly)
                    .OrderByDescending(file => file.CreationTime).Select(file => file.Name).Distinct().ToList();
                if (files is null || files.Count == 0)
                    return null;

                List<string> namelist = new List<string>();
                namelist.Add(Path.Combine(AUTOBACKUP_Dir, files[0]));
                // The second-newest backup is never returned. The third-newest is added only when
                // at least three backups exist.
                if (files.Count > 2)
                    namelist.Add(Path.Combine(AUTOBACKUP_Dir, files[2])); //Skip the one we just created on exit if there is one

                return namelist;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            return null;
        }

        #endregion AutoBackup

    }
}
