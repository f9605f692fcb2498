/*
 * Builds a zip archive of application data chosen by ExportContent flags and, for the last-backup
 * case, feeds a found backup back into Import. Export first resolves where the archive is written:
 * either in place, or in a random temp file in SessionTempPath that is moved over fileName only
 * when the run completes. It then adds each requested group under fixed section folders, checking
 * the cancellation token between groups. Config objects go through the MTConfigBase overload of
 * AddFileToZip and plain files through the path overload, and both overloads and the log steps
 * funnel into ZipEntriesAdd for retries. Data files are added from a callback that runs inline, at
 * shutdown or at reload, depending on the action flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using C1.C1Zip;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System.Numerics;
using PRIRONOR.TaskDialog;
using Microsoft.CSharp.RuntimeBinder;
using System.Dynamic;
using Newtonsoft.Json;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        #region Export & Import
        /// <summary>
        /// Returns true only when the body reaches its end without a cancellation request. It
        /// returns false when the target directory cannot be created, when the run is cancelled, or
        /// when any exception is caught. Errors are always logged, and they are also shown to the
        /// user when showErrors is set. The ACTION_* bits in contentRequest are not content: they
        /// choose whether to save first, and whether the data step runs inline, at shutdown or
        /// through a reload.
        /// </summary>
        public static bool Export(string fileName, string password, bool AccountEncryption, ExportContent contentRequest,
            CancellationToken cancelToken, ZipProgressEventHandler ProgressHandler = null, List<string> PaintbarIDs = null, bool forSend = false, bool showErrors = true)
        {
            bool zipResult = true;
            MTErrorObj.Actions eType = MTErrorObj.Actions.Log;
            // eType is later OR-ed with Log in most calls, so with showErrors the error is both
            // shown and logged.
            if (showErrors) eType = MTErrorObj.Actions.ShowToUser;

            // Diagnostics block: records the request, UTC, local and synced clocks, system and CPU
            // info, machine and app uptime, and SData state, all in the trace log before any work
            // starts.
            if (MTLogging.Level(MTSettings.TRADELOG_NUMDAYSSAVED))
            {
                Trace.WriteLine(string.Format("MTSettings.EXPORT(fileName: {0},  AccountEncryption={1}, contentRequest: {2}", fileName, AccountEncryption, contentRequest), "~INF~");
                Trace.WriteLine(string.Format("CURRENT TIME: UTC={0}   LOCAL={1}, Synced={2}", DateTime.UtcNow, DateTime.Now, MTUtil.UtcNowSynced), "~INF~");
                Trace.WriteLine("******** SYSTEM INFO: **** " + MTSettings.SystemInfoLog, "~INF~");
                Trace.WriteLine("******** CPU: " + CPUUsage.GetProcessorInfo(), "~INF~");
                var uptime = WinAPI.GetUpTime();
                var appTime = DateTime.UtcNow - APP_StartTime;
                Trace.WriteLine(string.Format("******** SYSTEM UP TIME: {0}   {1} day(s), {2} hour(s), {3} minute(s), {4} second(s)", uptime, uptime.Days, uptime.Hours, uptime.Minutes, uptime.Seconds));
                Trace.WriteLine(string.Format("******** APP UP TIME: {0}   {1} day(s), {2} hour(s), {3} minute(s), {4} second(s)", appTime, appTime.Days, appTime.Hours, appTime.Minutes, appTime.Seconds));
                Trace.WriteLine("******** SDATA INFO: " + SData.Current?.LogInfo());
            }
            // Action flags are decoded once here. SAVEFIRST saves the layout and settings before
            // zipping. NORELOAD runs the data callback immediately. SHUTDOWN hands the callback to
            // the app shutdown.
            bool A_AL = (contentRequest & ExportContent.ACTION_SAVEFIRST) != ExportContent.None;
            bool A_NR = (contentRequest & ExportContent.ACTION_NORELOAD) != ExportContent.None;
            bool A_SD = (contentRequest & ExportContent.ACTION_SHUTDOWN) != ExportContent.None;

            var dir = Path.GetDirectoryName(fileName);
            // The target folder is created up front. If that fails, the method returns false
            // before any zip or temp file exists.
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        eType | MTErrorObj.Actions.Log,
                        null, null, ex, "Export - failed to create dir\"" + dir + "\" for \"" + fileName + "\"");
                    return false;
                }
            }
            try
            {
                string tempName = fileName;
                string tempPath = SessionTempPath;
                // When the target is not already in the session temp folder, the archive is built
                // in a temp file so a partial or cancelled export never overwrites fileName.
                // GetRandomFileName gives something like "abcd1234.xyz", which becomes
                // "abcd1234xyz.tmp".
                bool isTemped = !tempPath.Equals(dir, StringComparison.InvariantCultureIgnoreCase);
                if (isTemped) tempName = Path.Combine(tempPath, Path.GetRandomFileName().Replace(".", "") + ".tmp");
                bool completed = false;
                using (C1ZipFile zip = new C1ZipFile(tempName, true))
                {
                    // OpenBatch keeps the archive open for the whole batch of adds, and the
                    // finally block closes it with CloseBatch.
                    zip.OpenBatch();
                    if (ProgressHandler != null) zip.Progress += ProgressHandler;
                    try
                    {
                        string sDrawFileName = SDRAWFileName;
                        string user = FileNameFromUserName(AppAccount.Username);
                        // Saving first applies only when a config-type group is requested, since
                        // those groups are read from the files on disk and must reflect the
                        // current in-memory state.
                        if ((contentRequest & (ExportContent.Settings |
                                            ExportContent.Portfolios |
                                            ExportContent.LayoutConfig |
                                            ExportContent.ChartColorSets |
                                            ExportContent.Timeframes_Holidays |
                                            ExportContent.Alerts |
                                            ExportContent.Shortcuts |
                                            ExportContent.Hotkeys)) > 0)
                        {
                            if (A_AL)
                            {
                                CurrentApp.SaveLayout(true);
                                Save(true);
                            }
                        }
                        // The password is set before any entry is added, and a blank or whitespace
                        // password leaves the archive unprotected.
                        if (!String.IsNullOrWhiteSpace(password)) zip.Password = password;

                        // Cancellation is checked between groups. ThrowIfCancellationRequested
                        // jumps to the OperationCanceledException handler, so completed stays
                        // false and the temp file is deleted.
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Settings) > 0)
                        {
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, RUserConfig, AccountEncryption, showErrors);
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, LUserConfig, AccountEncryption, showErrors);
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, AppConfig, AccountEncryption, showErrors);
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, LayoutConfig, AccountEncryption, showErrors);
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, BackfillSymbolLookup, AccountEncryption, showErrors);
                            string coreName = null;
                            if (!AccountEncryption)
                            {
                                // Without account encryption the drawing file is stored under a
                                // user-neutral name. With user "abc" and file "abc_draw.dat", the
                                // first user.Length+1 characters are dropped, giving "draw.dat".
                                coreName = Path.GetFileName(sDrawFileName);
                                if (coreName.Contains(user))
                                {
                                    coreName = coreName.Substring(user.Length + 1);
                                }
                            }
                            // The shared drawing store is closed and its cached reference cleared
                            // under SDRAWLock, so no other thread holds or writes the file while
                            // it is copied into the zip.
                            lock (SDRAWLock)
                            {
                                if (_sDRAW != null)
                                {
                                    _sDRAW.Close(false);
                                    _sDRAW = null;
                                }
                                zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, sDrawFileName, coreName, AccountEncryption, showErrors);
                            }
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Portfolios) > 0)
                        {
                            zipResult = AddFileToZip(zip, EXPORT_SEC_UserSettings, MTPortfolios, AccountEncryption, showErrors);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Shortcuts) > 0)
                        {
                            zipResult = AddFileToZip(zip, EXPORT_SEC_UserSettings, KeyboardShortcuts, AccountEncryption, showErrors);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Hotkeys) > 0)
                        {
                            zipResult = AddFileToZip(zip, EXPORT_SEC_UserSettings, Hotkeys, AccountEncryption, showErrors);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Alerts) > 0)
                        {
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, Alerts, AccountEncryption, showErrors);
                        }
                        if ((contentRequest & ExportContent.Alerts) > 0)
                        {
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, Alerts.AlertManager._alertSessions, AccountEncryption, showErrors);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.LayoutConfig) > 0)
                        {
                            zipResult = AddFileToZip(zip, EXPORT_SEC_UserSettings, LayoutConfig, AccountEncryption, showErrors);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.ChartColorSets) > 0)
                        {
                            zipResult = AddFileToZip(zip, EXPORT_SEC_UserSettings, UserChartColorSets, AccountEncryption, showErrors);
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Timeframes_Holidays) > 0)
                        {
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, UserTimeFrames, AccountEncryption, showErrors);
                            zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, UserHolidaySets, AccountEncryption, showErrors);
                        }
                        
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.ChartLayouts) > 0)
                        {
                            // Chart layouts come from the recent-files list and are stored by
                            // their plain file name. showErrors is passed as true here, so
                            // failures are shown regardless of the caller's setting.
                            List<RecentFileItem> recent = MTSettings.GetRecentFiles(MTSettings.RecentFileType.Layout);
                            foreach(var r in recent)
                            {
                                zipResult = AddFileToZip(zip, EXPORT_SEC_Layouts, r.FilePath, null, false, true);
                            }
                        }

                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.SnapAlerts) > 0)
                        {
                            var a = MTSettings.AlertLogSAVE;
                            // Each of the three logs is added only when it exists and has at least
                            // one item, so empty logs produce no entry.
                            if (a != null && a.Items.Count > 0) zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, a, AccountEncryption, showErrors);
                            var hla = MTSettings.HLAlertLogSAVE;
                            if (hla != null && hla.Items.Count > 0) zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, hla, AccountEncryption, showErrors);
                            var t = MTSettings.TradeLogSAVE;
                            if (t != null && t.Items.Count > 0) zipResult &= AddFileToZip(zip, EXPORT_SEC_UserSettings, t, AccountEncryption, showErrors);
                        }

                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Paintbars) > 0)
                        {
                            if (Directory.Exists(PaintbarDefPath))
                            {
                                foreach (var pb in Indicator.AvailablePaintbars)
                                {
                                    // Paintbars whose ID matches the global prefixes are skipped,
                                    // and so are paintbars whose definition file is missing. A
                                    // null PaintbarIDs exports every remaining paintbar, while a
                                    // list limits the export to those IDs. The paintbar name is
                                    // passed so it is stored URL-encoded in the entry comment.
                                    if (pb.ID.Contains(PaintbarGlobalIDPrefixes, StringComparison.CurrentCulture)) continue;
                                    if (!File.Exists(pb.FileName)) continue;
                                    if (PaintbarIDs == null || PaintbarIDs.Contains(pb.ID))
                                        zipResult = AddFileToZip(zip, EXPORT_SEC_Paintbars, pb.FileName, null, false, true, pb.Name);
                                }
                            }
                        }

                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.OptColLayouts) > 0)
                        {
                            List<RecentFileItem> recent = MTSettings.GetRecentFiles(MTSettings.RecentFileType.ColLayout);
                            foreach (var r in recent)
                            {
                                zipResult = AddFileToZip(zip, EXPORT_SEC_ColLayouts, r.FilePath, null, false, true);
                            }
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.ChartTemplates) > 0)
                        {
                            List<RecentFileItem> recent = MTSettings.GetRecentFiles(MTSettings.RecentFileType.IntradayChartTemplate);
                            foreach (var r in recent)
                            {
                                zipResult = AddFileToZip(zip, EXPORT_SEC_ChartTemplates, r.FilePath, null, false, true);
                            }
                            recent = MTSettings.GetRecentFiles(MTSettings.RecentFileType.HistChartTemplate);
                            foreach (var r in recent)
                            {
                                zipResult = AddFileToZip(zip, EXPORT_SEC_ChartTemplates, r.FilePath, null, false, true);
                            }
                        }

                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.OptRiskLayouts) > 0)
                        {
                            List<RecentFileItem> recent = MTSettings.GetRecentFiles(MTSettings.RecentFileType.OptRiskLayout);
                            foreach (var r in recent)
                            {
                                zipResult = AddFileToZip(zip, EXPORT_SEC_OptRiskSettings, r.FilePath, null, false, true);
                            }
                        }

                        cancelToken.ThrowIfCancellationRequested();
                        if ((contentRequest & ExportContent.Errors) > 0)
                        {
                            try
                            {
                                MTErrorObj.Actions errorActions = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;
                                // The error text is selected by these action flags and passed to
                                // GetAllErrorText.
                                if (IsDeveloper) errorActions |= MTErrorObj.Actions.Log;

                                var errorString = GetAllErrorText(errorActions);
                                // GetAllErrorText returns null when there are no matching errors,
                                // so no ERRORS file is written. The Guid in the name keeps
                                // repeated exports from colliding in the session temp folder.
                                if (errorString != null)
                                {
                                    var tempErrorFile = Path.Combine(SessionTempPath, string.Format("ERRORS_{0}.log", Guid.NewGuid()));
                                    MTFiles.SaveFileNoHeader(tempErrorFile, Encoding.UTF8.GetBytes(errorString), true, true);
                                    ZipEntriesAdd(zip.Entries, tempErrorFile, EXPORT_SEC_SUPPORT + "/" + Path.GetFileName(tempErrorFile));
                                }
                            }
                            catch (Exception ex)
                            {
                                zipResult = false;
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                                    eType | MTErrorObj.Actions.Log, null, null, ex, LogFileName);
                            }
                        }
                        if ((contentRequest & ExportContent.LogFiles) > 0)
                        {
                            try
                            {
                                // The live log may be locked by the writer, so up to three
                                // attempts are made 100 ms apart on IOException. After three
                                // failures the step is skipped silently, and a missing file ends
                                // the loop at once.
                                for (int i = 0; i < 3; i++)
                                {
                                    if (i > 0)
                                        System.Threading.Thread.Sleep(100);
                                    try
                                    {
                                        if (File.Exists(LogFileName)) ZipEntriesAdd(zip.Entries, LogFileName, EXPORT_SEC_SUPPORT + "/" + Path.GetFileName(LogFileName));
                                        break;
                                    }
                                    catch (IOException)
                                    {
                                        // retry:
                                    }
                                }
                                for (int i = 0; i < 3; i++)
                                {
                                    if (i > 0)
                                        System.Threading.Thread.Sleep(100);
                                    try
                                    {
                                        if (File.Exists(LogFileName + ".BAK")) ZipEntriesAdd(zip.Entries, LogFileName + ".BAK", EXPORT_SEC_SUPPORT + "/" + Path.GetFileName(LogFileName) + ".BAK");
                                        break;
                                    }
                                    catch (IOException)
                                    {
                                        // retry:
                                    }
                                }
                                
                                // Streamer temp files are included only when modified in the last
                                // three days. When forSend is set, files larger than 50,000,000
                                // bytes are also left out to keep the archive sendable.
                                if (!String.IsNullOrWhiteSpace(RScriptBase.streamerBase.TempPath) && Directory.Exists(RScriptBase.streamerBase.TempPath))
                                {
                                    var tempFiles = Directory.GetFiles(RScriptBase.streamerBase.TempPath, "*.*", SearchOption.TopDirectoryOnly);
                                    if (tempFiles != null)
                                    {
                                        foreach (var tempFile in tempFiles)
                                        {
                                            var dateMod = File.GetLastWriteTimeUtc(tempFile);
                                            if (dateMod.AddDays(3) < DateTime.UtcNow)
                                            {
                                                continue;
                                            }
                                            if (forSend)
                                            {
                                                FileInfo fi = new FileInfo(tempFile);
                                                if (!fi.Exists || fi.Length > 50000000)
                                                {
                                                    continue;
                                                }
                                            }
                                            zipResult = AddFileToZip(zip, EXPORT_SEC_SUPPORT, tempFile, null, false, true);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                zipResult = false;
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                                    eType | MTErrorObj.Actions.Log, null, null, ex, LogFileName);
                            }
                        }
                        else if ((contentRequest & ExportContent.LogFilesBakOnly) > 0)
                        {
                            try
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    if (i > 0)
                                        System.Threading.Thread.Sleep(100);
                                    try
                                    {
                                        if (File.Exists(LogFileName + ".BAK")) ZipEntriesAdd(zip.Entries, LogFileName + ".BAK", EXPORT_SEC_SUPPORT + "/" + Path.GetFileName(LogFileName) + ".BAK");
                                        break;
                                    }
                                    catch (IOException)
                                    {
                                        // retry:
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                zipResult = false;
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                                    eType | MTErrorObj.Actions.Log, null, null, ex, LogFileName);
                            }
                        }
                        cancelToken.ThrowIfCancellationRequested();
                        Func<bool> afterShutdown = null;
                        // The data files are added from a callback rather than inline, so the
                        // caller can decide when it runs. The callback returns false whenever
                        // cancellation is seen between its steps.
                        if ((contentRequest & (ExportContent.SDATA_First30Secs | ExportContent.SNEWS_FromSince)) > 0)
                        {
                            afterShutdown = () =>
                            {
                                if (cancelToken.IsCancellationRequested) return false;
                                if((contentRequest & (ExportContent.SDATA_First30Secs)) >0)
                                {
                                    if (CurrentApp.SDATA != null)
                                    {
                                        var coreName = SDATA_CORE_FILENAME;
                                        // When SDATA reports no memory-mapped file name, the path
                                        // falls back to the bin name inside the SNEWS data folder.
                                        // The entry is always stored under the core name, whatever
                                        // the source path.
                                        var sdataFile = CurrentApp.SDATA.MMFQualifiedFileName;
                                        if (string.IsNullOrWhiteSpace(sdataFile)) sdataFile = Path.Combine(CurrentApp.SNEWS.DataFolder, GetBinFileName(coreName));
                                        if (File.Exists(sdataFile))
                                        {
                                            // The memory-mapped file is closed so it can be read
                                            // into the zip. It is reopened only when the app is
                                            // neither starting up nor shutting down, so it is not
                                            // reopened during those phases.
                                            CurrentApp.SDATA.CloseMMF();
                                            zipResult = AddFileToZip(zip, EXPORT_SEC_DATA, sdataFile, coreName, false, true);
                                            if (!CurrentApp.InStartup && !CurrentApp.InShutdown) CurrentApp.SDATA.OpenMMF();
                                        }
                                    }
                                }
                                if (cancelToken.IsCancellationRequested) return false;
                                if ((contentRequest & (ExportContent.SNEWS_FromSince)) > 0)
                                {
                                    if (CurrentApp.SNEWS != null)
                                    {
                                        var coreName = SQLNEWS_CORE_FILENAME;
                                        var someName = CurrentApp.SNEWS.DBQualifiedFileName;
                                        if (string.IsNullOrWhiteSpace(someName)) someName = Path.Combine(CurrentApp.SNEWS.DataFolder, GetBinFileName(coreName));
                                        if (File.Exists(someName))
                                        {
                                            // The news database is closed around the copy and
                                            // reopened right after.
                                            CurrentApp.SNEWS.Close();
                                            zipResult = AddFileToZip(zip, EXPORT_SEC_DATA, someName, coreName, false, true);
                                            CurrentApp.SNEWS.Open();
                                        }
                                    }
                                }
                                if (cancelToken.IsCancellationRequested) return false;
                                return true;
                            };
                            // NORELOAD runs the callback now. SHUTDOWN passes it to the shutdown,
                            // and otherwise the app is reloaded with it.
                            if (A_NR) afterShutdown();
                            else if (A_SD) CurrentApp.ShutdownWithAction(afterShutdown);
                            else
                            {
                                CurrentApp.ReloadWithAction(afterShutdown);
                            }
                        }
                        else if (A_SD)
                        {
                            // SHUTDOWN without a data request still shuts the app down, with no
                            // callback.
                            CurrentApp.ShutdownWithAction(null);
                        }
                        // completed is assigned before the return, so the finally block sees the
                        // final value. Any exception path leaves it false.
                        completed = !cancelToken.IsCancellationRequested;
                        return completed;
                    }
                    // cancelled:
                    catch (OperationCanceledException )
                    {
                        return false;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // A permission failure on the chosen location shows an error dialog with
                        // the target path as expanded info. Execution then falls through to the
                        // final return false.
                        TaskDialogParams taskDialogParams = new TaskDialogParams();
                        taskDialogParams.Title = "Settings Export - ChartPattern Trader";

                        taskDialogParams.MainInstruction = "Unauthorized to access selected file location";
                        taskDialogParams.Content = "You don't have permission to save in the selected location. Please select a different location and try again. ";
                        taskDialogParams.ExpandedInfo = fileName;
                        taskDialogParams.Buttons = eTaskDialogButtons.Ok;
                        taskDialogParams.MainIcon = eSysIcons.Error;
                        taskDialogParams.FooterIcon = eSysIcons.Error;
                        DialogResult result = TaskDialog.TaskDialog.ShowTaskDialogBox(taskDialogParams);
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                            eType | MTErrorObj.Actions.Log, null, null, ex, null);
                    }
                    finally
                    {
                        // CloseBatch must run before the move so the archive is fully written and
                        // released; the move then replaces any existing file at fileName, and it
                        // runs only when the export completed, otherwise the temp file is removed.
                        zip.CloseBatch();
                        //moving the temp file to the original file
                        if (isTemped)
                        {
                            // Only a completed run promotes the temp archive. Cancelled or failed
                            // runs delete it, leaving any earlier file at fileName as it was.
                            if (completed)
                            {
                                if (File.Exists(fileName)) File.Delete(fileName);
                                File.Move(tempName, fileName);
                            }
                            else if (File.Exists(tempName)) File.Delete(tempName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                    eType | MTErrorObj.Actions.Log, null, null, ex, null);
                return false;
            }
            // Reached after the Unauthorized and general handlers inside the using block, which do
            // not return.
            return false;
        }

        /// <summary>
        /// Joins every Error-type error at Medium severity that matches errorTypes into one text
        /// block. Each error is preceded by a star separator line and its timestamp. Returns null
        /// when the list is null or empty, or when reading the errors throws, in which case the
        /// failure is only logged.
        /// </summary>
        public static string GetAllErrorText(MTErrorObj.Actions errorTypes = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser)
        {
            try
            {
                List<MTErrorObj> errors = MTError.GetErrors(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errorTypes);
                if (errors != null)
                {
                    var sb = new StringBuilder();
                    foreach (var error in errors)
                    {
                        sb.AppendLine("***********");
                        sb.AppendFormat("{0}: ", error.DT);
                        sb.AppendLine(error.ToString());
                    }
                    if (sb.Length > 0) return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    MTErrorObj.Actions.Log, null, null, ex, null);
            }
            return null;
        }

        #region AddFileToZip
        /// <summary>
        /// Adds one disk file as section/coreName. coreName defaults to the file's own name. A
        /// missing file returns true, so absent optional files do not count as failures. Returns
        /// false only when adding throws.
        /// </summary>
        static bool AddFileToZip(C1.C1Zip.C1ZipFile zip, string section, string FullFileName, string coreName = null, bool AccountEncryption = false, bool showErrors = true, string name = null)
        {
            MTErrorObj.Actions eType = MTErrorObj.Actions.Log;
            if (showErrors) eType = MTErrorObj.Actions.ShowToUser;

            try
            {
                if (!File.Exists(FullFileName)) return true;
                if (String.IsNullOrWhiteSpace(coreName)) { coreName = Path.GetFileName(FullFileName); }
                if (!String.IsNullOrWhiteSpace(section)) section += "/";
                ZipEntriesAdd(zip.Entries, FullFileName, section + coreName);
                // The entry comment carries the account's user ID when AccountEncryption is set
                // and the URL-encoded display name when one is given. The comment is skipped when
                // both are empty.
                string c = "";
                if (AccountEncryption)
                    c += "<UserID>" + FileNameFromUserName(AppAccount.Username) + "</UserID>";
                if (!string.IsNullOrWhiteSpace(name))
                    c += "<Name>" + UrlHelper.UrlEncode(name) + "</Name>";
                if (!string.IsNullOrWhiteSpace(c))
                    zip.Entries.LastOrDefault().Comment = c;
                return true;
            }
            catch (IOException ex)
            {
                var ba = eType;
                // When the cloud file provider is not running, the error is logged but never
                // shown, even with showErrors. Other IO errors are shown as requested and always
                // logged.
                if (ex.Message?.Contains("The cloud file provider is not running") == true) ba = MTErrorObj.Actions.Log;
                else ba |= MTErrorObj.Actions.Log;

                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, ba, null, null, ex, FullFileName);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    eType | MTErrorObj.Actions.Log, null, null, ex, FullFileName);
            }
            return false;
        }
        /// <summary>
        /// Adds a config object's file. A null object, a blank file name or a missing file returns
        /// true. With AccountEncryption the file on disk is copied as is. Otherwise the object's
        /// clear text is written into a new entry under a user-neutral name.
        /// </summary>
        static bool AddFileToZip(C1.C1Zip.C1ZipFile zip, string section, MTConfigBase configObj, bool AccountEncryption, bool showErrors = true)
        {
            MTErrorObj.Actions eType = MTErrorObj.Actions.Log;
            if (showErrors) eType = MTErrorObj.Actions.ShowToUser;

            string coreName = null;
            try
            {
                if (configObj == null || string.IsNullOrWhiteSpace(configObj.ConfigFileName) || !File.Exists(configObj.ConfigFileName))
                    return true;
                string user = FileNameFromUserName(AppAccount.Username);
                coreName = Path.GetFileName(configObj.ConfigFileName);
                if (!String.IsNullOrWhiteSpace(section)) section += "/";
                if (AccountEncryption)
                {
                    ZipEntriesAdd(zip.Entries, configObj.ConfigFileName, section + coreName);
                    // The UserID comment is set only when the file name starts with the user
                    // string, marking the entry as tied to that account.
                    if (coreName.StartsWith(user)) zip.Entries.LastOrDefault().Comment = "<UserID>" + user + "</UserID>";
                }
                else
                {
                    if (coreName.Contains(user))
                    {
                        // With user "abc" and file "abc_settings.cfg", the entry name becomes
                        // "settings.cfg", because the user name plus one separator character is
                        // removed.
                        coreName = coreName.Substring(user.Length + 1);
                    }
                    var configCopy = configObj;
                    // For RConfig, a new object is built from the clear text with SetClear and
                    // ClearSensitive is applied to it, not to configObj. Other config types are
                    // written from configObj unchanged.
                    if (configCopy is RConfig)
                    {
                        configCopy = MTConfigBase.SetClear<RConfig>(configObj.GetClear(), true);
                        configCopy.ClearSensitive();
                    }
                    Stream ws = zip.Entries.OpenWriter(section + coreName, true);
                    // Disposing the StreamWriter also closes the entry stream returned by
                    // OpenWriter.
                    using (StreamWriter sw = new StreamWriter(ws))
                    {
                        sw.WriteLine(configCopy.GetClear());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    eType | MTErrorObj.Actions.Log, null, null, ex, coreName);
            }
            return false;
        }

        /// <summary>
        /// tries to added the file to zip up to 3 times with delays in between
        /// </summary>
        /// <param name="entries"></param>
        /// <param name="fileName"></param>
        /// <param name="entryName"></param>
        static void ZipEntriesAdd(C1ZipEntryCollection entries, string fileName, string entryName)
        {
            int i = 0;
            do
            {
                try
                {
                    entries.Add(fileName, entryName);
                    break;
                }
                catch (NotSupportedException ex)
                {
                    if (i > 2)
                    {
                        // ExceptionDispatchInfo rethrows the caught exception with its original
                        // stack trace kept.
                        var di = ExceptionDispatchInfo.Capture(ex);
                        di.Throw();
                    }
                    System.Threading.Thread.Sleep(150);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                        MTErrorObj.Actions.Log, null, null, ex, string.Format("Retry={0}  {1}", i, fileName));
                }
                i++;
            } while (i < 3);
        }
        #endregion

        #region Import last backup
        /// <summary>
        /// Imports from the newest backup that yields a file list. It tries the first entry
        /// FindNewestBackup returns and falls back to the second when the first gives a null list.
        /// Returns false when no backup is found or the chosen list is null or empty. Otherwise it
        /// returns Import's result, run with no cancellation.
        /// </summary>
        public static bool ImportLastBackup(ZipProgressEventHandler ProgressHandler = null)
        {
            var newestBackup = FindNewestBackup();
            if (newestBackup == null) return false;
            var file = newestBackup[0];
            var filesToImport = ImportLastBackupFileList(file);
            // Only a null list triggers the fallback. An empty list from the first entry ends with
            // false at the next check.
            if (filesToImport == null)
            {
                file = newestBackup[1];
                filesToImport = ImportLastBackupFileList(file);
            }
            if (filesToImport == null || filesToImport.Count == 0) return false;

            return Import(file, null, filesToImport, null, false, CancellationToken.None, ProgressHandler);
        }
        #endregion
        #endregion
    }
}
