/*
 * Builds an export archive of application settings and logs and gets it to support, either by
 * uploading it over HTTP or by handing it to a mail client. Both paths share the static progress
 * sink and the last-percentage fields. Each path sets these before the export starts, because
 * LogExport_Progress calls progress.Update without a null check. SendAsyncHTTP chains three tasks:
 * export on the thread pool, then size, cancel and closed-window checks before starting the
 * upload, then reading the server reply. A null task passed between stages means stop quietly.
 * _sendAsync exports and then posts a MAPI mail popup to the parent's UI. When that fails, it
 * falls back to opening Explorer, a mailto link and an instruction dialog. Send waits on
 * _sendAsync and SendAsync does not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using C1.C1Zip;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;

namespace PRIRONOR
{
    class MTSendLogFile
    {
        /// <summary>
        /// Shared by both send paths and the zip progress callback. Each send replaces it, and the
        /// stages set it back to null when they end or stop.
        /// </summary>
        private static IStatusUpdate progress;
        /// <summary>
        /// With progressLastFileName, lets LogExport_Progress skip updates until the percentage or
        /// the current zipped file changes. Both are reset at the start of each send.
        /// </summary>
        private static int progressLastPct = 0;
        private static string progressLastFileName = null;

        /// <summary>
        /// Blocks the calling thread on the export task's Result. Returns false when parent is null
        /// (no task), when the export fails or the window has closed, or when any exception is
        /// thrown, including one rethrown from the task.
        /// </summary>
        public static bool Send(MTManagedWindow parent,
                                string mailSubjectPrefix,
                                string mailBody,
                                string filePrefix = null,
                                ExportContent content = ExportContent.None)
        {
            try
            {
                bool rsp = false;
                Task<bool> t = _sendAsync(parent, mailSubjectPrefix, mailBody, filePrefix, content);
                if (t == null)
                    return false;
                rsp = t.Result;
                return rsp;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the export without waiting. True only means a task was created, which happens
        /// whenever parent is not null; it says nothing about the export's outcome.
        /// </summary>
        public static bool SendAsync(MTManagedWindow parent,
                                     string mailSubjectPrefix,
                                     string mailBody,
                                     string filePrefix = null,
                                     ExportContent content = ExportContent.None)
        {
            Task<bool> t = _sendAsync(parent, mailSubjectPrefix, mailBody, filePrefix, content);
            return t != null;
        }

        /// <param name="passedProgress"> can be null, if so, a local UI dialog box is opened </param>
        /// <param name="expContent"> Set to None to use default</param>
        public static Task SendAsyncHTTP(MTManagedWindow parent,
                                         IStatusUpdate passedProgress,
                                         long RefID,
                                         string Comment,
                                         string filePrefix,
                                         ExportContent expContent = ExportContent.None,
                                         CancellationToken cancelToken = default,
                                         bool appCustom = false)
        {
            // Logs the call's arguments when logging level 10 is enabled. The parent's text is
            // read null-safely.
            if (MTLogging.Level(10))
                Trace.WriteLine(String.Format("MTSendLogFile.SendAsyncHTTP: "
                                              + "Parent={0}, "
                                              + "RefID={1}, "
                                              + "filePrefix={2}: "
                                              + "expContent={3}, "
                                              + "Comment={4}",
                                              parent?.SafeText,
                                              RefID,
                                              filePrefix,
                                              expContent,
                                              Comment),
                                "~INF~");

            //logContent "theoretical" default
            if (expContent == ExportContent.None)
                expContent = ExportContent.UserSettings |
                             ExportContent.Portfolios |
                             ExportContent.CurrentLayout |
                             ExportContent.ChartColorSets |
                             ExportContent.TimeframesHolidays |
                             ExportContent.Logs |
                             ExportContent.Alerts |
                             ExportContent.Paintbars |
                             ExportContent.KeyboardShortcuts |
                             ExportContent.Hotkeys |
                             ExportContent.UserLogs |
                             ExportContent.Errors |
                             MTSettings.CUST_EXPORT_CONTENT;

            // Reset so the first progress event of this export is always reported, even if it
            // repeats the last percentage of a previous one.
            progressLastPct = 0;
            progressLastFileName = null;

            // Only the part of the account name before the first '@' is kept, and then it is made
            // file-name friendly.
            string uname = MTSettings.AppAccount.Username;
            var idx = uname.Contains('@');
            if (idx)
            {
                int i = uname.IndexOf('@');
                uname = uname.Substring(0, i);
            }
            uname = MTSettings.FileNameFromUserName(uname);

            // A non-blank prefix gets a trailing dash. A null prefix adds nothing to the
            // concatenation, so the name then starts with the user part.
            if (!String.IsNullOrWhiteSpace(filePrefix))
            {
                filePrefix = filePrefix.Trim() + "-";
            }
            // The UTC time is written to the minute with dots in place of colons, because colons
            // are not allowed in Windows file names.
            string coreFileName = filePrefix
                                  + uname
                                  + "-"
                                  + DateTime.UtcNow.ToString("yyyy-MM-dd HH.mm")
                                  + ".CPTExport";
            var fileName = Path.Combine(MTSettings.SessionTempPath,
                                        coreFileName);

            // Captured by the later stages. It is set after the export and also reported in the
            // WebException log text.
            long fileSize = 0;

            var IsLocalProgress = false;
            //Create to pop up, start, or create a window to display progress
            string progressText = "Preparing Log File for sending...";
            ProgressWindow localProgress = null;
            // With no caller-supplied sink, a ProgressWindow owned by parent is created and shown.
            // IsLocalProgress records this so the stage 2 text change is marshalled to its UI
            // thread.
            if (passedProgress == null)
            {
                progress = localProgress = new ProgressWindow();
                IsLocalProgress = true;
                localProgress.Text = progressText;
                localProgress.Show(parent);
            }
            else
                progress = passedProgress;

            progress.BeginDisplay();
            progress.Update(progressText, 0);

            //---Zip content
            var t1 = Task.Factory.StartNew(() =>
            {
                // Stage 1 checks cancellation before and after the export. Returning false tells
                // stage 2 to close the progress display and stop.
                var cTok = cancelToken;
                if (cTok.IsCancellationRequested)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("MTSendLogFile.SendAsyncHTTP: ABORTING 1", "~INF~");
                    return false;
                }

                var res = MTSettings.Export(fileName,
                                            null,
                                            false,
                                            expContent,
                                            cTok,
                                            new ZipProgressEventHandler(LogExport_Progress));


                if (MTLogging.Level(10)) Trace.WriteLine("MTSendLogFile.SendAsyncHTTP: EXPORT File " +
                                                          fileName + " : " +
                                                          (res ? "SUCCESSFULL" : "FAILED"),
                                                          "~INF~");
                if (cTok.IsCancellationRequested)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("MTSendLogFile.SendAsyncHTTP: ABORTING 2", "~INF~");
                    return false;
                }

                return res;
            }).ContinueWith((ant1) =>
            {
                var res = ant1.Result;
                // A null parent counts as not closed. Returning a null task makes stage 3 skip
                // everything but clearing progress.
                if (parent?.IsClosed ?? false)
                {
                    progress?.EndDisplay();
                    progress = null;
                    return null;
                }

                if (!res)
                {
                    progress.EndDisplay();
                    progress = null;
                    return null;
                }

                if (File.Exists(fileName))
                {
                    FileInfo fi = new FileInfo(fileName);
                    fileSize = fi.Length;
                }

                // An archive larger than 51,200,000 bytes throws here. Stage 3's ant2.Result then
                // rethrows it wrapped in an AggregateException, which its WebException handler
                // does not take, so it reaches the LogExceptions wrappers.
                if (fileSize > 51200000)
                {
                    progress?.EndDisplay();
                    progress = null;
                    throw new ApplicationException(string.Format("The export file is too large to be uploaded ({0}). Please remove some content and try again", fileSize));
                }

                if (cancelToken.IsCancellationRequested)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("MTSendLogFile.SendAsyncHTTP: ABORTING 3", "~INF~");
                    progress?.EndDisplay();
                    progress = null;
                    return null;
                }

                // progressText is also captured by the upload-progress handler below, so it is
                // changed before that handler is attached.
                progressText = "Sending File...";
                if (IsLocalProgress)
                {
                    localProgress.UISend((a) =>
                                        {
                                            localProgress.Text = progressText;
                                            localProgress.Refresh();
                                        });
                }
                progress.Update(progressText, 0);
                MTWebClient wc = new MTWebClient();
                wc.Headers.Add("user-agent", MTSettings.AppUserAgent);
                // Runs for each upload progress report. It cancels the upload once progress is
                // cleared, the parent closes or cancellation is requested. Otherwise it reports a
                // percentage: 3,000 of 12,000 bytes sent gives 25.
                wc.UploadProgressChanged += (sender, e) =>
                {
                    try
                    {
                        if ((progress == null) ||
                        (parent?.IsClosed ?? false) ||
                        (cancelToken.IsCancellationRequested))
                        {
                            wc?.CancelAsync();
                            if (MTLogging.Level(10)) Trace.WriteLine("MTSendLogFile.SendAsyncHTTP: ABORTING 4", "~INF~");
                            return;
                        }
                        progress.Update(progressText, (int)((e.BytesSent / (double)e.TotalBytesToSend) * 100));
                    }
                    catch (Exception ex1)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error,
                                        MTErrorObj.Severities.Medium,
                                        MTErrorObj.Actions.Log,
                                        null,
                                        null,
                                        ex1,
                                        null);
                    }
                };



                string url = MTSettings.VendorURL("https://www.vendor-site.example/Trader/AuthAPI/");
                // A hash of the running assembly's file is sent as the ExeID query value.
                string codeHashUrl = Util.UrlHelper.UrlEncode(
                                            Util.Hash.ComputeFileHash(Assembly.GetExecutingAssembly().Location),
                                            0x7FFFFFFF); //URL MAX EMBEDDED - No restrictions yet

                string parms = "?cmd=UPLOADEXPORT&uid=" +
                                Util.UrlHelper.UrlEncode(MTSettings.AppAccount.Username, 0x7FFFFFFF) +
                                "&pwd=" + MTSettings.AppAccount.PasswordHash +
                                "&AppID=" + MTSettings.ExeID;

                // Comment= is left open so the encoded comment is appended last.
                parms += String.Format("&AppVer={0}&MID={1}&ExeID={2}&RefID={3}&Comment=",
                                        MTSettings.AppVersion,
                                        MTSettings.MachineID,
                                        codeHashUrl,
                                        RefID);

                //2020=the total URL length allowed by Web Browsers
                var commentUrl = UrlHelper.UrlEncode(Comment ?? "",

                                                          2020 - url.Length -
                                                                parms.Length,
                                                                false);
                // The comment is encoded within what is left of 2020 characters after the base URL
                // and the other parameters. For example, a 50-character URL and 300 characters of
                // parameters leave 1670.
                parms += commentUrl;
                string fileUrl = UrlHelper.BuildURL(url, parms);

                // For this custom mode, the target becomes a file-server path ending in the
                // machine ID, with a bearer token header. The query string built above is not
                // used.
                if (appCustom)
                {
                    if (RScriptBase.TORREREN_SharedData.IsTorrerenApp)
                    {
                        fileUrl = RScriptBase.TORREREN_SharedData.FILE_Server +
                                                       "File/hammerLogs/" + MTSettings.MachineID;
                        var token = RScriptBase.TORREREN_SharedData.GetAccessToken(true);

                        wc.Headers.Add("Authorization", "Bearer " + token);
                    }
                }

                // When the target starts with the base URL, only the base URL is logged, so the
                // query string with uid and pwd does not reach the trace.
                if (MTLogging.Level(10))
                    Trace.WriteLine(String.Format("MTSendLogFile.SendAsyncHTTP: ABOUT TO SEND File {0} Size={1} " +
                                                           "\r\n\t\t USING: {2}",
                                                           fileName, fileSize,
                                                           (fileUrl != null && fileUrl.StartsWith(url)) ? url : fileUrl), "~INF~");

                // The upload task becomes this stage's result, so stage 3 receives a task wrapping
                // the upload task.
                var task = wc.UploadFileTaskAsync(fileUrl, fileName);
                return task;
            }).ContinueWith((ant2) =>
            {
                try
                {
                    // Null means an earlier stage stopped. Otherwise t.Result waits for the upload
                    // to finish and yields the server's reply bytes.
                    var t = ant2.Result;
                    if (t != null)
                    {
                        var rspArr = t.Result;
                        string rspStr = Encoding.Default.GetString(rspArr);

                        if (MTLogging.Level(10))
                            Trace.WriteLine("MTSendLogFile.SendAsyncHTTP: SEND File " + fileName +
                                                                       " Result is: \r\n" +
                                                                       rspStr,
                                            "~INF~");
                        MTUtil.GetHistEvents(rspStr, null, new DateTime(1969L), true);
                        // A reply counts as success if it contains ">OK<" or equals "Ok".
                        // Otherwise the text between ErrorDetail tags, or a generic message, is
                        // shown on the progress sink and thrown.
                        if ((rspStr == null) ||
                            ((!rspStr.Contains(">OK<")) && (rspStr != "Ok")))
                        {
                            string err = null;
                            if (rspStr.Contains("<ErrorDetail>"))
                            {
                                err = rspStr.SubstringAfter("<ErrorDetail>")
                                            .SubstringBefore("</ErrorDetail>");
                            }
                            else
                                err = "Unknown Response from server";

                            progress?.Update(err, 0, true);
                            throw new ApplicationException(err);
                        }
                        progress?.EndDisplay();
                    }
                }
                catch (WebException ex)
                {
                    // Logs the HTTP status and response body along with the file name and size,
                    // and the exception is not rethrown.
                    System.Net.HttpStatusCode statusCode = ex.GetStatusCode();
                    var replyString = ex.GetResponseString();

                    MTErrorObj.ErrorTypes errorType = MTErrorObj.ErrorTypes.Error;
                    MTErrorObj.Severities severity = MTErrorObj.Severities.Medium;
                    MTErrorObj.Actions action = MTErrorObj.Actions.Log;

                    string errorDescr = String.Format("MTSendLogFile ERROR: fileName={0} " +
                                                      "fileSize={1}, " +
                                                      "\r\n\tWebException: " +
                                                      "StatusCode={2}, " +
                                                      "responseString={3}",
                                                      fileName,
                                                      fileSize,
                                                      statusCode,
                                                      replyString);
                    MTError.AddError(errorType,
                                        severity,
                                        action,
                                        null,
                                        null,
                                        ex,
                                        errorDescr);
                }

                finally
                {
                    // Clears the shared sink on every outcome of the upload stage, so later
                    // upload-progress events cancel the upload.
                    progress = null;
                }
            }).LogExceptions("MTSendLogFile.SendAsyncHTTP: SEND Log File")
              .LogExceptions("MTSendLogFile.SendAsyncHTTP: SendLogFile - Export");

            return t1;
        }

        public static Task<bool> _sendAsync(MTManagedWindow parent,
                                            string mailSubjectPrefix,
                                            string mailBody,
                                            string filePrefix,
                                            ExportContent expContent)
        {
            // A null parent returns null, which Send turns into false and SendAsync into false.
            if (parent == null)
                return null;

            //logContent
            if (expContent == ExportContent.None)
                expContent = ExportContent.UserSettings |
                                       ExportContent.Portfolios |
                                       ExportContent.CurrentLayout |
                                       ExportContent.ChartColorSets |
                                       ExportContent.TimeframesHolidays |
                                       ExportContent.Logs |
                                       ExportContent.Alerts |
                                       ExportContent.Paintbars |
                                       ExportContent.KeyboardShortcuts |
                                       ExportContent.Hotkeys |
                                       ExportContent.UserLogs |
                                       ExportContent.Errors |
                                       MTSettings.CUST_EXPORT_CONTENT;

            progressLastPct = 0;
            progressLastFileName = null;

            if (mailBody == null)
                mailBody = "";

            string uname = MTSettings.AppAccount.Username;
            var idx = uname.Contains('@');
            if (idx)
            {
                int i = uname.IndexOf('@');
                uname = uname.Substring(0, i);
            }
            uname = MTSettings.FileNameFromUserName(uname);

            if (!String.IsNullOrWhiteSpace(filePrefix))
            {
                filePrefix = filePrefix.Trim() + "-";
            }
            // Unlike the HTTP path, this name uses local time.
            string coreFileName = String.Format("{0}{1}-{2}.{3}",
                                                filePrefix,
                                                uname,
                                                DateTime.Now.ToString("yyyy-MM-dd HH.mm"),
                                                "CPTExport");
            var fileName = Path.Combine(MTSettings.SessionTempPath,
                                        coreFileName);

            var messageSubject = String.Format("{0}{1} Log File for {2}",
                                               mailSubjectPrefix,
                                              "ChartPattern Trader",
                                              MTSettings.AppAccount.Username);

            // This path always creates its own ProgressWindow, assigned before the export because
            // the zip callback updates it.
            progress = new ProgressWindow();
            (progress as ProgressWindow).Text = "Preparing Log File for sending...";
            (progress as ProgressWindow).Show(parent);
            progress.BeginDisplay();
            progress.Update(null, 0);

            var t2 = Task.Factory.StartNew(() =>
            {
                var res = MTSettings.Export(fileName,
                                            null,
                                            false,
                                            expContent,
                                            CancellationToken.None,
                                            new ZipProgressEventHandler(LogExport_Progress));

                // The progress window is closed before the mail step, whether or not the export
                // succeeded.
                progress.EndDisplay();
                progress = null;

                if (res)
                {
                    // True is returned once the mail work is handed to parent.UIPost. A closed
                    // parent stops it and returns false.
                    if (parent.IsClosed)
                        return false;
                    parent.UIPost((a) =>
                    {
                        bool bExit = false;
                        try
                        {
                            MAPI client = new MAPI();
                            client.AddAttachment(fileName);
                            client.AddRecipientTo(MTSettings.SupportEmail);
                            mailSubjectPrefix = String.IsNullOrWhiteSpace(mailSubjectPrefix) ?
                                                    null :
                                                    mailSubjectPrefix + " ";
                            var ok = client.SendMailPopup(messageSubject,
                                                          mailBody.ToString());

                            // A negative result from the MAPI popup, or any exception, switches to
                            // the manual fallback below.
                            bExit = ok < 0;
                        }
                        catch (Exception e1)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error,
                                             MTErrorObj.Severities.Medium,
                                             MTErrorObj.Actions.Log,
                                             null,
                                             null,
                                             e1,
                                             null);
                            bExit = true;
                        }

                        if (bExit)
                        {
                            try
                            {
                                // The path is quoted when it has spaces, so Explorer's /select
                                // argument takes it as one path and highlights the file.
                                if (fileName.Contains(" "))
                                    fileName = String.Format("\"{0}\"", fileName);
                                string args = string.Format("/select, {0}", fileName);
                                MTSettings.OpenExternal("explorer.exe", args);

                                // Opens a mailto link to support with the subject and body
                                // URL-encoded, so the user's default mail handler can start a
                                // message.
                                string mail = String.Format("mailto:{0}?subject={1}&body={2}",
                                                            MTSettings.SupportEmail,
                                                            UrlHelper.UrlPathEncode(messageSubject, false),
                                                            UrlHelper.UrlPathEncode(mailBody, false));
                                MTSettings.OpenExternal(mail);

                                // Gives the folder window time to appear before the dialog, which
                                // then explains how to attach the file by hand.
                                Thread.Sleep(500); // so folder window can popup b4 dialog
                                var param = new TaskDialogParams
                                {
                                    Title = "Email Log Files for ChartPattern Trader",
                                    MainInstruction = "Manually send the export file as an attachment",
                                    Content = "In order to send the Settings & Log file export, " +
                                                "ChartPattern Trader has opened the folder containing the export file:\r\n\t" +
                                                coreFileName +
                                                "\r\n\r\nUsing whatever email system you usually use, " +
                                                "please attach that file to an email message, address it to " +
                                                MTSettings.SupportEmail +
                                                " and send it",
                                    ExpandedInfo = MTSettings.SupportEmail +
                                                    " is unable to attach the file to an email message for you, " +
                                                    "so the folder with the export file has been opened and " +
                                                    "we tried to start a new email message (not sure if that worked).  " +
                                                    "Please the exported file to support",
                                    Buttons = eTaskDialogButtons.OK,
                                    MainIcon = eSysIcons.Information,
                                    FooterIcon = eSysIcons.Information,
                                };
                                var res1 = TaskDialog.TaskDialog.ShowTaskDialogBox(param);
                            }
                            catch (Exception e1)
                            {
                                // Errors in the fallback are logged with high severity and not
                                // rethrown.
                                MTError.AddError(MTErrorObj.ErrorTypes.Error,
                                                MTErrorObj.Severities.High,
                                                MTErrorObj.Actions.Log,
                                                null,
                                                null,
                                                e1,
                                                null);
                            }
                        }
                    });
                    return true;
                }
                return false;
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions("SendLogFile - Export");

            return t2;
        }

        /// <summary>
        /// Process Export
        /// </summary>
        private static void LogExport_Progress(object sender, ZipProgressEventArgs e)
        {
            // Events with zero length are ignored. Multiplying before dividing keeps small
            // fractions from truncating to 0; for example, 512 of 2048 bytes gives 100*512/2048 =
            // 25. The sink is updated only when that value or the file being zipped changes.
            if (e.FileLengthLong > 0)
            {
                int pct = (int)(100 * e.PositionLong / e.FileLengthLong);
                if (pct != progressLastPct ||
                    progressLastFileName != e.FileName)
                {
                    progress.Update(null, pct);
                    progressLastPct = pct;
                    progressLastFileName = e.FileName;
                }
            }
        }
    }
}
