/*
 * Checks a vendor endpoint for available updates, filters the returned file list against the local
 * installation, downloads the remaining files and applies them. GetUpdates, or GetUpdateRecord as
 * a blocking alternative, fetches and filters the list into UpdateRecords. DownloadFiles then
 * feeds a shared queue that at most two web clients drain at a time, and each finished download
 * pulls the next file. When the queue and the active clients are both empty, ApplyFiles renames,
 * deletes and moves files in place and passes anything it cannot replace in a running process to
 * the app's updater. Progress is reported through StatusUpdate, and the static flags with
 * NotificationsChanged carry pending-update and restart state across instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.HTTPHandler;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using Newtonsoft.Json;

namespace PRIRONOR
{
    /// <summary>
    /// One update run: its status history, queue and temp files belong to this instance, while the
    /// pending and restart flags are shared by every instance.
    /// </summary>
    public class CheckUpdates
    {
        /// <summary>
        /// Cap on parallel downloads: DownloadFiles starts this many chains, and each chain only
        /// starts its next file when its current one ends.
        /// </summary>
        private const int concurrentDownloads = 2;
        private const int LogLevelInfo = 10;
        /// <summary>
        /// Backing store for UpdateRecords, filled by ProcessUpdates or by the constructor and then
        /// trimmed in place as files are applied.
        /// </summary>
        private CheckUpdatesRec _updateRecords = null;
        /// <summary>
        /// Set by DownloadComplete from ApplyFiles' result, so it stays false if the run was
        /// aborted before applying.
        /// </summary>
        public bool UpdateFailed = false;
        public delegate void StatusUpdateHandler(object sender, StatusType type);
        public enum StatusType { None = 0, GotUpdates, ProcessedUpdates, DownloadFilesStarted, DownloadFilesAborted, DownloadFilesFinished, ApplyUpdatesStarted, ApplyUpdatesAborted, ApplyUpdatesFinished }
        public event StatusUpdateHandler StatusUpdate;
        /// <summary>
        /// Last status raised through OnStatusUpdate; Abort reads it to decide what can still be
        /// cancelled.
        /// </summary>
        StatusType _lastStatusType = StatusType.None;

        HTTPConnection HTTP = null;
        /// <summary>
        /// Recreated lazily by the fetch methods; Abort sets it to null after cancelling so the
        /// next fetch gets a token that is not already cancelled.
        /// </summary>
        private CancellationTokenSource HTTPTokenSource = null;
        Task<string> GetUpdatesTask = null;
        /// <summary>
        /// Set by any failed download and cleared by DownloadFiles; while set, ApplyFiles will not
        /// hand remaining files to the updater.
        /// </summary>
        private bool HasDownloadErrors = false;
        /// <summary>
        /// Clients with a download in flight; DownloadItem locks on this list so taking a file and
        /// registering its client happen together.
        /// </summary>
        private TList<MTWebClient> ActiveWebClients = new TList<MTWebClient>();
        /// <summary>
        /// Every temp download path handed out in this run, so PurgeTempFiles can delete them;
        /// ApplyFiles drops paths the updater still needs.
        /// </summary>
        private TList<string> TempFiles = new TList<string>();
        /// <summary>
        /// Work queue shared by the download and apply phases: DownloadFiles fills it with files to
        /// fetch, and ApplyFiles clears and refills it with files to apply.
        /// </summary>
        TQueue<FileRec> ActionQueue = new TQueue<FileRec>();

        /// <summary>
        /// DownloadStarted and DownloadFinished bracket the download phase so Abort only cancels
        /// web clients while it is running.
        /// </summary>
        bool DownloadStarted = false;
        bool DownloadFinished = false;
        bool UpdateAborted = false;

        /// <summary>
        /// Asking for a temp file name yields a path inside the session update folder, and its
        /// directory is created up front so later downloads can write there.
        /// </summary>
        public CheckUpdates()
        {
			string tmpPath = Path.GetDirectoryName(GetTempFileName());
			if(!Directory.Exists(tmpPath)) Directory.CreateDirectory(tmpPath);
		}

        /// <summary>
        /// Takes an already fetched update list, so Start skips the network check and goes straight
        /// to the processed state.
        /// </summary>
        public CheckUpdates(CheckUpdatesRec updateRec)
        {
			string tmpPath = Path.GetDirectoryName(GetTempFileName());
			if(!Directory.Exists(tmpPath)) Directory.CreateDirectory(tmpPath);
			UpdateRecords = updateRec;
        }

        /// <summary>
        /// Unattended mode: Start and GetUpdates go on to download by themselves, ProcessUpdates
        /// drops main-app and temp-path entries, and ApplyFiles never calls the updater.
        /// </summary>
        public bool Auto { get; set; }

        /// <summary>
        /// With no list yet the fetch runs asynchronously and its continuation raises the statuses;
        /// with a list given, ProcessedUpdates is raised at once.
        /// </summary>
        public void Start()
        {
            if (UpdateRecords == null) GetUpdates();
            else
            {
                OnStatusUpdate(StatusType.ProcessedUpdates);
                if (Auto) DownloadFiles();
            }
        }

		/// <summary>
		/// Blocking version of GetUpdates: it fetches and filters on the calling thread and
		/// rethrows any failure to the caller after recording its message in ErrorText.
		/// </summary>
		public CheckUpdatesRec GetUpdateRecord()
		{
			UpdateFailed = false;
			ErrorText = null;
			try
			{
				if(HTTP == null)
				{
					HTTP = new HTTPConnection();
					HTTP.UserAgent = MTSettings.AppUserAgent;
				}

				if(HTTPTokenSource == null)
				{
					HTTPTokenSource = new CancellationTokenSource();
				}

				// The current token is attached on every call, so a token replaced after an Abort
				// takes effect on the next request.
				HTTP.CancellationToken = HTTPTokenSource.Token;

				// The query carries the app, version, machine, beta preference and a URL-encoded
				// hash of the running executable file.
				string URL = string.Format("{0}?AppID={1}&AppVer={2}&MID={3}&IncludeBeta={4}&ExeID={5}",
					MTSettings.VendorURL("https://www.vendor.example/Trader/AuthAPI/CheckUpdates.aspx"),
					MTSettings.ExeID,
					MTSettings.AppVersion,
					MTSettings.MachineID,
					MTSettings.ShowBetaUpdates,
					PRIRONOR.Util.UrlHelper.UrlEncode(Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location)));
				

				string GetUpdatesString = null;

				GetUpdatesString = HTTP.GET(URL);

				UpdateRecords = ProcessUpdates(GetUpdatesString);
			}
			catch(AggregateException ae)
			{
				// An AggregateException is unwrapped so the caller sees the inner exception, and
				// ExceptionDispatchInfo rethrows it with its original stack trace.
				ExceptionDispatchInfo? edu = null;
				Exception e = ae.Unwrap();
				if(e is System.TimeoutException) ErrorText = "The request timed out. Please try again later";
				else ErrorText = e.Message;
				edu = ExceptionDispatchInfo.Capture(e);
				edu!.Throw();

            }
			catch(Exception ex)
			{
				// Any other failure is also recorded in ErrorText before being rethrown unchanged.
				ErrorText = ex.Message;
				ExceptionDispatchInfo? ed = ExceptionDispatchInfo.Capture(ex);
				ed.Throw();
			}

			return UpdateRecords;
		}

        /// <summary>
        /// Non-blocking fetch: the request runs as a task and its continuation parses the result,
        /// raises GotUpdates and ProcessedUpdates, and starts downloads in Auto mode.
        /// </summary>
        public void GetUpdates ()
        {
            UpdateFailed = false;
            ErrorText = null;
            if (HTTP == null)
            {
                HTTP = new HTTPConnection();
                HTTP.UserAgent = MTSettings.AppUserAgent;
            }

            if(HTTPTokenSource == null)
            {
                HTTPTokenSource = new CancellationTokenSource();
            }

            HTTP.CancellationToken = HTTPTokenSource.Token;

            string URL = string.Format("{0}?AppID={1}&AppVer={2}&MID={3}&IncludeBeta={4}&ExeID={5}",
                MTSettings.VendorURL("https://www.vendor.example/Trader/AuthAPI/CheckUpdates.aspx"),
                MTSettings.ExeID,
				MTSettings.AppVersion,
                MTSettings.MachineID,
                MTSettings.ShowBetaUpdates,
                PRIRONOR.Util.UrlHelper.UrlEncode(Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location)));
            // The task is kept in a field; nothing here waits on it, so control returns to the
            // caller before the response arrives.
            GetUpdatesTask = HTTP.GETAsync(URL);

            // The continuation runs after the request ends however it ended, including
            // cancellation by Abort, so failures are turned into ErrorText here rather than
            // thrown.
            GetUpdatesTask.ContinueWith((ant) =>
            {
                try
                {
                    // PropagateExceptions surfaces a faulted or cancelled request as an exception,
                    // so the catches below set ErrorText and the result is not read.
                    ant.PropagateExceptions();
                }
				catch(AggregateException ae)
				{
					Exception e = ae.Unwrap();
					if(e is System.TimeoutException) ErrorText = "The request timed out. Please try again later";
					else ErrorText = e.Message;

					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, "CHECK UPDATES");
				}
				catch(Exception ex)
				{
                    ErrorText = ex.Message;

                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "CHECK UPDATES");
                }

				// GotUpdates is raised on success and on failure alike; listeners tell the two
				// apart by checking ErrorText.
				OnStatusUpdate(StatusType.GotUpdates);

				// Parsing, the ProcessedUpdates status and the automatic download only follow a
				// request that succeeded.
				if (string.IsNullOrWhiteSpace(ErrorText))
                {
					try
					{
						UpdateRecords = ProcessUpdates(ant.Result);
						// The version is stored as last checked only when ProcessUpdates did not
						// throw; its own failures return null instead of throwing.
						MTSettings.LastCheckedAppVer = MTSettings.AppVersion;
					}
					catch(AggregateException ae)
					{
						Exception e = ae.Unwrap();
						ErrorText = e.Message;
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, "CHECK UPDATES");
					}
					catch(Exception ex)
                    {
						ErrorText = ex.Message;

						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "CHECK UPDATES");
					}

					// ProcessedUpdates is raised even when ProcessUpdates failed, so UpdateRecords
					// may be null at this point.
					OnStatusUpdate(StatusType.ProcessedUpdates);
                    if (Auto) DownloadFiles();
                }
            });
        }

        /// <summary>
        /// Begins the download phase: it queues the UPDATE entries that have not finished, resets
        /// their progress, then starts up to two download chains.
        /// </summary>
        public void DownloadFiles ()
        {
            MTSettings.SkipTempFolderUpdateClear = true;

            OnStatusUpdate(StatusType.DownloadFilesStarted);
            UpdateAborted = false;
            HasDownloadErrors = false;
            DownloadStarted = true;
            DownloadFinished = false;
            // Only UPDATE entries are downloaded; REN and DEL entries are queued again later by
            // ApplyFiles.
            UpdateRecords.UpdateList.ForEach(c =>
                                            {
                                                if (c.UpdateCmd == "UPDATE")
                                                {
                                                    // An entry already at 100 percent from an earlier
                                                    // call is not fetched again; the others get -1
                                                    // progress values as a pending marker until
                                                    // DownloadNextItem resets them to 0.
                                                    if (c.ProgressPercentage < 100)
                                                    {
                                                        ActionQueue.Enqueue(c);
                                                        c.DownloadStatus = "Pending";
                                                        c.BytesReceived = -1;
                                                        c.TotalBytesToReceive = -1;
                                                        c.ProgressPercentage = -1;
                                                    }
                                                }
                                            });

            // With 5 queued files this starts 2 downloads, and the other 3 are taken one by one as
            // those finish; with 1 file only one chain starts.
            int TimesToRun = Math.Min(ActionQueue.Count, concurrentDownloads);
            for (int i = 0; i < TimesToRun; i++)
            {
                DownloadItem();
            }

            // With nothing queued, one call still runs so DownloadNextItem finds the queue and
            // active list empty and goes straight to DownloadComplete and the apply phase.
            if (TimesToRun == 0) DownloadItem();
        }

        /// <summary>
        /// Cancels whatever stage is running and returns true if anything was in progress or
        /// pending; it reports aborts only for the download and apply stages.
        /// </summary>
        public bool Abort()
        {
            bool ret = false;

            // The HTTP request can only be cancelled before GotUpdates is raised; after that the
            // token source is left as it is.
            if((int)LastStatusType < (int)StatusType.GotUpdates && HTTPTokenSource != null)
            {
                HTTPTokenSource.Cancel();
                HTTPTokenSource = null;
                ret = true;
            }

            // Pending queued files count as something aborted, and clearing the queue stops the
            // download chains from taking more files.
            ret = ret || ActionQueue.Any();
            ActionQueue.Clear();

            // Running downloads are cancelled asynchronously; each one then completes as Cancelled
            // and its handler marks the file Aborted.
            if (DownloadStarted && !DownloadFinished)
            {
                ret = true;
                if (ActiveWebClients.Any())
                {
                    foreach (MTWebClient WC in ActiveWebClients)
                    {
                        WC.CancelAsync();
                    }
                }
            }

            // UpdateAborted stops ApplyFiles' loop and keeps DownloadComplete from starting the
            // apply phase, and the matching aborted status is raised.
            switch (LastStatusType)
            {
                case StatusType.DownloadFilesStarted:
                    UpdateAborted = true;
                    ret = true;
                    OnStatusUpdate(StatusType.DownloadFilesAborted);
                    break;
                case StatusType.ApplyUpdatesStarted:
                    UpdateAborted = true;
                    ret = true;
                    OnStatusUpdate(StatusType.ApplyUpdatesAborted);
                    break;
            }

            return ret;
        }

        public CheckUpdatesRec UpdateRecords {
            get
            {
                return _updateRecords;
            }
            private set
            {
                _updateRecords = value;
            } }
        public string ErrorText { get; set; }

        /// <summary>
        /// Parses the server's list and removes entries that do not apply here, in stages: version
        /// range, beta and existence rules, installed sites, file headers, main-app handling, then
        /// executables. Returns null on empty input or any failure, with the message in ErrorText.
        /// </summary>
        private CheckUpdatesRec ProcessUpdates(string updates)
        {
            // An empty or blank response yields null without touching ErrorText.
            if (string.IsNullOrWhiteSpace(updates)) return null;

            ErrorText = null;
            try
            {
                MTUtil.GetHistEvents(updates, null, new DateTime(1990), true);
                var ret = Serializer.Deserialize<CheckUpdatesRec>(updates);

                if (ret.UpdateList != null)
                {
                    // Entries are read from a snapshot while they are removed from the live list,
                    // since a List cannot be changed while it is being enumerated.
                    List<FileRec> tempList = ret.UpdateList.ToList();

                    //remove entries that do not match criteria set in release server side
                    foreach (FileRec rec in tempList)
                    {
						// An entry stays only if the app version is within its optional Min/Max
						// range, it is not beta unless beta updates are shown, and it passes the
						// existence rule: an existing target is dropped when flagged
						// download-only-if-missing, and a missing target is dropped for REN and
						// DEL.
						if (!(rec.MinAppVer != null && (MTSettings.AppVersion < rec.MinAppVer)) &&
						    !(rec.MaxAppVer != null && (MTSettings.AppVersion > rec.MaxAppVer)) &&
						    ((rec.Flags & FileUpdateFlags.Beta) == FileUpdateFlags.None || MTSettings.ShowBetaUpdates) &&
						    !(File.Exists(Path.Combine(GetPathConversion(rec.CFilePath), rec.CFileName)) ?
	                          (rec.Flags & FileUpdateFlags.DownloadOnlyIfMissing) > FileUpdateFlags.None :
	                          (rec.UpdateCmd == "REN" || rec.UpdateCmd == "DEL")))
						    continue;

						// Reached when any of the conditions above fails.
						ret.UpdateList.Remove(rec);
					}

                    //remove site updates if user doesn't have that site
                    var sites = MTSettings.CurrentApp.GetSiteList();
                    // A site update is dropped when the user has that site and its version is
                    // unknown or already at or above the offered version; sites the user does not
                    // have are left in the list.
                    if (sites != null && sites.Any())
                    {
                        foreach (FileRec rec in tempList)
                        {
                            if (rec.UpdateCmd == "UPDATE" && rec.IsSite() && rec.Ver != null)
                            {
                                // The offered file name is lowercased for the comparison, while
                                // the site's file name is compared as stored.
                                SiteSettingsGeneric site = sites.FirstOrDefault(X => Path.GetFileName(X.FileName) == rec.CFileName.ToLowerInvariant());
                                if(site != null)
                                {
                                    if (site.Version == null || rec.Ver <= site.Version) ret.UpdateList.Remove(rec);
                                }
                            }
                        }
                    }

					//remove file updates if it's already up to date
					List<string> files = new List<string>();
					string[] typeFiles = null;
					// Only top-level .ind, .xml and .layout files in the app data folder are
					// checked against their headers.
					typeFiles = Directory.GetFiles(MTSettings.AppDataPath, "*.ind", SearchOption.TopDirectoryOnly);
					files.AddRange(typeFiles);
					typeFiles = Directory.GetFiles(MTSettings.AppDataPath, "*.xml", SearchOption.TopDirectoryOnly);
					files.AddRange(typeFiles);
					typeFiles = Directory.GetFiles(MTSettings.AppDataPath, "*.layout", SearchOption.TopDirectoryOnly);
					files.AddRange(typeFiles);
					
					//remove any files that have no matching update entry
					tempList = ret.UpdateList.ToList();

					// Reading headers is limited to files that have an update entry, matched by
					// name without regard to case.
					files.RemoveAll(fName => !tempList.Exists(rec => rec.CFileName.Equals(Path.GetFileName(fName), StringComparison.InvariantCultureIgnoreCase)));

                    // With empty headers requested, an unreadable file still gets an entry with a
                    // null version, so it is neither dropped nor renamed below.
                    var headers = GetFileInfoHeaders(files, true);

					foreach (FileRec rec in tempList)
					{
						// A file entry is dropped when the installed header version is at or above
						// the offer; otherwise the header's display name, if any, replaces the
						// entry's description, with an indicator prefix for .ind files.
						if(rec.UpdateCmd == "UPDATE" && !rec.IsSite() && rec.Ver != null)
						{
							MTFileInfoHeader header = headers.FirstOrDefault(X => Path.GetFileName(X.FileName) == rec.CFileName.ToLowerInvariant());
							if(header != null)
							{
								// For example, header 2.1 against offer 2.0 drops the entry, while
								// header 1.9 keeps it and takes the header's name.
								if(header.Version != null && header.Version >= rec.Ver)
								{
									ret.UpdateList.Remove(rec);
								}
                                else if(!string.IsNullOrWhiteSpace(header.Name))
                                {
                                    if (rec.CFileName.EndsWith(".ind", StringComparison.InvariantCultureIgnoreCase)) rec.CFileDesc = "Indicator: " + header.Name;
                                    else rec.CFileDesc = header.Name;
                                }
							}
                            else if(rec.CFileName.EndsWith(".ind", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A .ind file not found in the folder may still be built in, so
                                // the registered indicator class of the same name is checked by
                                // version.
                                IndicatorListMember indicator = Indicator.Available.GetByClassName(Path.GetFileNameWithoutExtension(rec.CFileName));
								if (indicator != null && indicator.CurrentVersion >= rec.Ver)
								{
									ret.UpdateList.Remove(rec);
								}
                            }
						}
					}

                    // Interactive mode keeps only the newest main-app version above the running
                    // one, in place of everything else. Auto mode removes all main-app and
                    // temp-path entries instead.
                    if (!Auto)
                    {
                        //handle multiple main versions (take only the latest)
                        ret.UpdateList.RemoveAll(rec => (rec.Flags & FileUpdateFlags.MainAppVersion) > FileUpdateFlags.None && (rec.Ver != null && MTSettings.AppVersion >= rec.Ver));
                        // The candidates come from the snapshot taken before the header stage, so
                        // they do not depend on what that stage removed.
                        var mainVers = tempList.Where(rec => (rec.Flags & FileUpdateFlags.MainAppVersion) > FileUpdateFlags.None && (rec.Ver != null && MTSettings.AppVersion < rec.Ver)).OrderByDescending(rec => rec.Ver);
                        int mainCount = mainVers.Count();
                        FileRec mainOne = mainVers.FirstOrDefault();
                        // For example, running 5.0 with main entries 4.9, 5.1 and 5.2 plus two
                        // file updates: 4.9 is removed, leaving 4 entries with 2 main ones, so
                        // this is true and the list becomes just 5.2.
                        HasNonMainUpdates = ret.UpdateList.Count - mainCount > 0;
                        // HasNonMainUpdates records whether other files were waiting, because the
                        // list is cut to the single main entry here.
                        if (mainOne != null)
                        {
                            ret.UpdateList.Clear();
                            ret.UpdateList.Add(mainOne);
                        }
                    }
                    else
                    {
						//no auto main app-type updates
						ret.UpdateList.RemoveAll(rec => (rec.Flags & (FileUpdateFlags.MainAppVersion | FileUpdateFlags.UsesUpdateTempPath)) > FileUpdateFlags.None);
                    }

					//remove new version app-exes that that been manually downloaded and have not been run yet
					foreach (FileRec rec in tempList)
                    {
                        // An updated .EXE entry survives only outside Auto mode, when the target
                        // exists and its product version parses below the offer; a missing target
                        // also removes it.
                        if (rec.UpdateCmd == "UPDATE" && !rec.IsSite() && rec.Ver != null && rec.CFileName.EndsWith(".EXE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var path = Path.Combine(GetPathConversion(rec.CFilePath), rec.CFileName);
                            bool remove = false;
                            if (File.Exists(path))
                            {
                                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(path);
                                Version vers;
                                // In Auto mode an existing executable is always removed.
                                if (Auto || (Version.TryParse(fv.ProductVersion, out vers) && vers >= rec.Ver)) remove = true;
                            }
                            else remove = true;

                            if (remove) ret.UpdateList.Remove(rec);
                        }
                    }

                    // The static pending flag is compared before and after, so
                    // NotificationsChanged is raised only when it actually flips.
                    var hadUpdates = UpdatesPending;

                    UpdatesPending = CheckUpdatesRecExt.HasUpdates(ret);

                    if(hadUpdates != UpdatesPending)
                    {
                        OnNotificationsChanged();
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "CHECK UPDATES");
            }

            return null;
        }

        /// <summary>
        /// Reads each file's stored header and deserializes it into the type named at its start.
        /// Names are lowercased first, so FileName in the result is always lowercase.
        /// </summary>
        private static List<MTFileInfoHeader> GetFileInfoHeaders(IEnumerable<string> FileNames, bool AddEmptyHeaders = false)
        {
			List<MTFileInfoHeader> ret = new List<MTFileInfoHeader>();

            if (FileNames != null && FileNames.Any())
            {
                // A copy is lowercased so the caller's sequence is not changed.
                string[] FNames = FileNames.ToArray();
                for (int i = 0; i < FNames.Length; i++)
                {
                    FNames[i] = FNames[i].ToLowerInvariant();
                }

                foreach (string fn in FNames)
                {
                    try
                    {
                        string json = MTFiles.LoadAppFileHeader(fn, MTSettings.AppCryptObj);

                        MTFileInfoHeader header = null;

                        if (!string.IsNullOrWhiteSpace(json))
                        {
                            // The header type name is taken from the text before ">" and after
                            // "<", and TryFindType looks it up before deserializing.
                            var p1 = json.SubstringBefore(">");
                            p1 = p1.SubstringAfter("<");

                            Type? type = null;
                            ObjectUtil.TryFindType(p1, out type);

                            header = (MTFileInfoHeader)Serializer.Deserialize(type, json);
                            header.FileName = fn;
                            ret.Add(header);
                        }
                        else if (AddEmptyHeaders)
                        {
                            // An empty header keeps the lowercased name as FileName and ID, with
                            // no version, so callers can still match it by name.
                            ret.Add(new MTFileInfoHeader { FileName = fn, ID = fn, Name = null, ShortName = null, Version = null });
                        }

                    }
                    catch (Exception ex)
                    {
                        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                                                        string.Format("Unable to read header for {0}", fn), null,
                                                        ex, null);
                        MTError.AddError(err);

                        // A failed read is logged and, when asked for, still produces an empty
                        // entry, so one bad file never stops the others.
                        if (AddEmptyHeaders)
                        {
                            ret.Add(new MTFileInfoHeader { FileName = fn, ID = fn, Name = null, ShortName = null, Version = null });
                        }
                    }
                }
            }

            return ret;
        }

        private void DownloadItem()
        {
            // the start's loop and each download's end take the next file: one at a time, so a file
            // taken is among the active ones before another caller finds none left
            lock (ActiveWebClients) DownloadNextItem();
        }

        /// <summary>
        /// Starts one download from the queue, or ends the phase when the queue is empty and no
        /// client is still active. Must run under DownloadItem's lock.
        /// </summary>
        private void DownloadNextItem()
        {
            // Progress fields are reset to 0 here, which replaces the -1 pending marker set by
            // DownloadFiles.
            if (ActionQueue.Any())
            {
                FileRec rec = ActionQueue.Dequeue();

                rec.DownloadError = false;
                rec.DownloadStatus = null;
                rec.BytesReceived = 0;
                rec.TotalBytesToReceive = 0;
                rec.ProgressPercentage = 0;

                string url = null;
                // When the server supplied download URL templates, one is picked at random for
                // each file; otherwise a built-in template is used.
                if (UpdateRecords.DLURLs != null && UpdateRecords.DLURLs.Any())
                {
                    Random rand = new Random((int)((DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) % 12345678));
                    url = UpdateRecords.DLURLs[rand.Next(0, UpdateRecords.DLURLs.Count)];
                }
                else
                {
                    url = "https://www.vendor.example/Trader/AuthAPI/GetUpdateFile.aspx?File=<FILE>&<PARAMS>";
                }

                // Template placeholders are filled with the entry ID, the URL-encoded server file
                // name and the same identification parameters as the update check.
                url = MTSettings.VendorURL(url.Replace("<ID>", rec.ID.ToString()).Replace("<FILE>", PRIRONOR.Util.UrlHelper.UrlEncode(rec.SFileName)).Replace("<PARAMS>",
                    string.Format("AppID={0}&AppVer={1}&MID={2}&ExeID={3}",
                        MTSettings.ExeID,
                        MTSettings.AppVersion,
                        MTSettings.MachineID,
                        PRIRONOR.Util.UrlHelper.UrlEncode(Hash.ComputeFileHash(System.Reflection.Assembly.GetExecutingAssembly().Location)))));

                MTWebClient webClient = new MTWebClient();
                // This is a process-wide setting for ServicePointManager, so it affects every
                // other WebClient connection in the app too.
                ServicePointManager.DefaultConnectionLimit = 100;
                webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
                webClient.Headers.Add("user-agent", MTSettings.AppUserAgent);
                webClient.Headers.Add("Content-Disposition", "attachment; filename=" + rec.SFileName);
                // A fresh name is reserved in the session update folder for each download and
                // recorded so PurgeTempFiles can remove it.
                rec.TempFilePath = GetTempFileName();
                TempFiles.Add(rec.TempFilePath);
                // The client is registered before the async call starts, so its completion handler
                // always finds it to remove and the last client's handler sees an empty list.
                ActiveWebClients.Add(webClient);

			    if (MTLogging.Level(LogLevelInfo))
				    Trace.WriteLine("CheckUpdates - Downloading: " + url, "~INF~");

				// The entry is passed as user state so the progress and completion handlers can
				// find which file the event belongs to.
				webClient.DownloadFileAsync(new Uri(url), rec.TempFilePath, rec);
            }
            else if(!ActiveWebClients.Any()) DownloadComplete();
        }

        /// <summary>
        /// Deletes every temp path recorded in this run; a failed deletion is ignored and the
        /// others are still attempted.
        /// </summary>
        public void PurgeTempFiles()
        {
            foreach (string path in TempFiles)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                    //nevermind
                }
            }
        }

        /// <summary>
        /// Called once the queue and the active clients are both empty; unless aborted, it goes
        /// straight to ApplyFiles and records its result in UpdateFailed.
        /// </summary>
        private void DownloadComplete()
        {
            DownloadFinished = true;
            OnStatusUpdate(StatusType.DownloadFilesFinished);

            // The inner if/else belongs to the outer if, so UpdateFailed is left unchanged when
            // the run was aborted.
            if (!UpdateAborted) if (ApplyFiles()) UpdateFailed = false; else UpdateFailed = true;
        }

        /// <summary>
        /// Applies the downloaded list: REN and DEL entries are queued first, then UPDATE entries
        /// with a downloaded temp file. Anything that cannot be replaced now stays in the list and
        /// is passed to the app's updater. Returns false on abort, exception or any download error.
        /// </summary>
        public bool ApplyFiles()
        {
            bool needsRestart = false;
            bool requestedRestart = false;
            bool requestedUpdate = false;
            bool nonMainUpdated = true;
            
            OnStatusUpdate(StatusType.ApplyUpdatesStarted);

            // The queue is reused from the download phase, so it is cleared before the apply order
            // is built.
            ActionQueue.Clear();
            UpdateRecords.UpdateList.ForEach(c =>
            {
                if (c.UpdateCmd != "UPDATE")
                {
                    ActionQueue.Enqueue(c);
                    c.DownloadStatus = "Applying";
                }
            });

            var tempList = UpdateRecords.UpdateList.ToList();
            // An UPDATE entry without a temp file and without an error was cancelled, so it is
            // removed from the list; a failed download is left in the list and makes the result
            // false.
            tempList.ForEach(rec => { 
                        if (rec.UpdateCmd == "UPDATE")
                        {
                            if(rec.TempFilePath != null && !rec.DownloadError)
							{
                                ActionQueue.Enqueue(rec);
                                rec.DownloadStatus = "Applying";
                            }
                            else
                            {
								if(rec.DownloadError) nonMainUpdated = false;
								else UpdateRecords.UpdateList.Remove(rec);
							}
                        }
            });
            try
            {
                while (ActionQueue.Any())
                {
                    // Checking at the top of each pass lets an Abort stop the loop between files,
                    // never in the middle of one.
                    if (UpdateAborted) break;
                    FileRec rec = ActionQueue.Dequeue();
                    bool delayedFile = false;
                    string path = GetPathConversion(rec.CFilePath);

                    // Main-app entries and executable or temp-path entries are not touched here:
                    // their folder is resolved, the matching restart flag is set, and they stay in
                    // the list for UpdateExecute.
                    if((rec.Flags & FileUpdateFlags.MainAppVersion) > FileUpdateFlags.None)
                    {
						rec.CFilePath = path;
                        requestedRestart = true;
                    }
                    else if (!rec.CFileName.Equals("MTUpdater.exe") && (rec.CFilePath == "APPEXE" || (rec.Flags & FileUpdateFlags.UsesUpdateTempPath) > FileUpdateFlags.None))
                    {
                        // The updater executable named here is the one exception, and goes through
                        // the normal apply path below.
                        rec.CFilePath = path;
                        needsRestart = true;
                    }
                    else
                    {
                        try
                        {
                            switch (rec.UpdateCmd)
                            {
                                case "REN":
                                    // A rename first deletes any file already at the new name,
                                    // clearing its attributes so a read-only file can be deleted.
                                    string filePath = CombineWithinFolder(path, rec.NewFileName);
                                    string sourcePath = CombineWithinFolder(path, rec.CFileName);
                                    if (File.Exists(filePath))
                                    {
                                        File.SetAttributes(filePath, FileAttributes.Normal);
                                        File.Delete(filePath);
                                    }
                                    File.Move(sourcePath, filePath);
                                    File.SetAttributes(filePath, FileAttributes.Normal);
                                    if (MTLogging.Level(LogLevelInfo))
                                        Trace.WriteLine(string.Format("CheckUpdates - Successfully RENAMED \"{0}\" to \"{1}\"", path, filePath), "~INF~");
                                    break;
                                case "DEL":
                                    string p = CombineWithinFolder(path, rec.CFileName);
                                    if (File.Exists(p))
                                    {
                                        File.SetAttributes(p, FileAttributes.Normal);
                                        File.Delete(p);
                                        // Checking for the file after deleting it tells a real
                                        // delete apart from one that reported no error but left
                                        // the file.
                                        if (!File.Exists(p))
                                        {
                                            if (MTLogging.Level(LogLevelInfo))
                                                Trace.WriteLine(string.Format("CheckUpdates - Successfully DELETED \"{0}\"", p), "~INF~");
                                        }
                                        else
                                        {
                                            Trace.WriteLine(string.Format("CheckUpdates - FILE DELETE looked like it worked, but THE FILE IS STILL THERE: \"{0}\"", p), "~WRN~");
                                        }
                                        // Deleting a file whose name starts with "Streamer_" also
                                        // removes settings references to the part of the name
                                        // between that prefix and the first dot.
                                        if (rec.CFileName.StartsWith("Streamer_", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string name = rec.CFileName.SubstringAfter("Streamer_", StringComparison.CurrentCulture).SubstringBefore(".", StringComparison.CurrentCulture);
                                            MTSettings.RemoveStreamerReferences(name);
                                        }
                                    }
                                    else
                                    {
                                        Trace.WriteLine(string.Format("CheckUpdates - FILE DELETE requested but the file is NOT FOUND: \"{0}\"", p), "~WRN~");
                                    }
                                    break;
                                case "UPDATE":
                                    // The target's folder is created first, so a file for a
                                    // subfolder that does not exist yet can still be moved in.
                                    string filename = CombineWithinFolder(path, rec.CFileName);
                                    // a file of a folder the app data does not hold yet (Paintbars/...)
                                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                                    if (File.Exists(filename))
                                    {
                                        File.SetAttributes(filename, FileAttributes.Normal);
                                        File.Delete(filename);
                                    }
                                    File.Move(rec.TempFilePath, filename);
                                    File.SetAttributes(filename, FileAttributes.Normal);
                                    requestedUpdate = true;
                                    if (MTLogging.Level(LogLevelInfo))
                                        Trace.WriteLine(string.Format("CheckUpdates - Successfully UPDATED \"{0}\"", filename), "~INF~");
                                    break;
                            }

                            rec.DownloadStatus = "Completed";
                        }
                        catch (Exception ex)
                        {
                            // A failed step is logged and kept in the list with its resolved
                            // folder and a restart flag, so the updater retries it instead of it
                            // being lost.
                            MTErrorObj.ErrorTypes errType = MTErrorObj.ErrorTypes.Error;
                            MTErrorObj.Severities errSev = MTErrorObj.Severities.Medium;
                            MTErrorObj.Actions errAction = MTErrorObj.Actions.Log;

                            string location = String.Format("APPLY UPDATES-{0}, File={1}", rec.UpdateCmd, path);
                            MTError.AddError(errType, errSev, errAction, null, null, ex, location);
                            rec.CFilePath = path;
                            needsRestart = true;
                            delayedFile = true;
                            rec.DownloadStatus = String.Format("Error: {0}", ex.Message);
                        }

                        // Only files that succeeded leave the list; what remains is what the
                        // updater still has to do.
                        if (!delayedFile) UpdateRecords.UpdateList.Remove(rec);
                    }
                }

                // After an abort with work left, entries still marked Applying are marked Aborted
                // and the result is false; the updater is not started.
                if (UpdateAborted)
                {
                    if (UpdateRecords.UpdateList.Any())
                    {
                        foreach(FileRec rec in tempList)
                        {
                            if (rec.DownloadStatus == "Applying") rec.DownloadStatus = "Aborted";
                        }

                        return false;
                    }
                }

                // The updater runs only interactively, with no failed downloads, and only when
                // entries remain.
                if (!Auto && !HasDownloadErrors)
                {
                    if (UpdateRecords.UpdateList != null && UpdateRecords.UpdateList.Count > 0)
                    {
						// Temp files the updater still needs are taken out of the purge list so
						// PurgeTempFiles will not delete them.
						foreach (FileRec rec in UpdateRecords.UpdateList)
							if(!string.IsNullOrWhiteSpace(rec.TempFilePath))
								TempFiles.Remove(rec.TempFilePath);

						// needsRestart passes whether any file must be replaced after the app
						// stops, and the last argument is true only when no main-app version was
						// queued.
						Restarting = true;
						MTSettings.CurrentApp.UpdateExecute(UpdateRecords, needsRestart, !requestedRestart);
                    }
                }

                UpdatesPending = false;

                return nonMainUpdated;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "PROCESS UPDATES");
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, string.Format("Unable to process the updates: {0}", ex.Message), "Unable to check for updates.", ex, "PROCESS UPDATES");
            }
            finally
            {
                // In the finally block, RestartNeeded is set on success and on failure alike, and
                // raising NotificationsChanged afterwards lets the restart notice appear.
                if (requestedUpdate) RestartNeeded = true;

                OnStatusUpdate(StatusType.ApplyUpdatesFinished);

                OnNotificationsChanged();
            }

            return false;
        }

        /// <summary>
        /// Maps the server's folder codes to local folders; an unknown code gives null.
        /// </summary>
        private string GetPathConversion(string pathType)
        {
            switch (pathType)
            {
                case "LOCAL":
                    return MTSettings.UserLocalDataPath;
                case "ROAM":
                    return MTSettings.UserRoamingDataPath;
                case "APPDATA":
                    return MTSettings.AppDataPath;
                case "APPEXE":
                    return MTSettings.AppExePath;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Joins a base folder and a server-given file name and throws if the result resolves
        /// outside that folder. For example, base "C:\Data" with "..\x.ind" resolves to "C:\x.ind",
        /// which does not start with "C:\Data\", so it throws. ApplyFiles catches this as a failed
        /// file.
        /// </summary>
        private static string CombineWithinFolder(string basePath, string fileName)
        {
            string combined = Path.Combine(basePath, fileName);
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(combined);
            // The root gets a trailing separator so that a sibling such as "C:\DataOld" does not
            // pass as inside "C:\Data".
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(string.Format("File name \"{0}\" resolves outside its target folder", fileName));
            return full;
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file in the system temp folder, and only its
        /// generated name is reused inside the session update folder.
        /// </summary>
        private string GetTempFileName()
        {
            string tmpFix = Path.GetTempFileName();
            return Path.Combine(MTSettings.SessionTempUpdatePath, Path.GetFileName(tmpFix));
        }

        public bool HasNonMainUpdates { get; set; }
        /// <summary>
        /// Listeners are called before LastStatusType changes, so during a callback it still holds
        /// the previous status.
        /// </summary>
        private void OnStatusUpdate(StatusType type)
        {
            if (this.StatusUpdate != null) StatusUpdate(this, type);

            LastStatusType = type;
        }

        /// <summary>
        /// These flags are static so they describe the application as a whole, no matter which
        /// instance ran the update.
        /// </summary>
        public static bool UpdatesPending { get; private set; } = false;
        public static bool RestartNeeded { get; private set; } = false;
        public static bool Restarting { get; private set; } = false;
        public static event EventHandler ?NotificationsChanged;
        /// <summary>
        /// Posts a restart notice when updates were applied and none are pending; clicking its
        /// title or content opens the restart prompt. It always raises NotificationsChanged with no
        /// sender.
        /// </summary>
        private static void OnNotificationsChanged()
        {
            if(RestartNeeded && !UpdatesPending)
            {
                PRIRONOR.TaskbarNotifier.TBNotifyEventGeneral info = new PRIRONOR.TaskbarNotifier.TBNotifyEventGeneral();

                info.NotifyTitle = "ChartPattern Trader Update - Restart";
                info.NotifyContent = "One or more App File updates have been applied, but will not take effect until ChartPattern Trader is restarted.\r\n\r\nPlease restart ASAP";
                info.DelayStaying = 25000;
                info.DelayHiding = 600;
                info.UserAction += delegate (object sender, TBNotifyEventArgs e) {
                    switch(e.Action)
                    {
                        case "ContentClick":
                        case "TitleClick":
                            PromptRestart();
                            return;
                    }
                };

                MTSettings.CurrentApp.NotifyManager.AddEvent(info);
            }

            NotificationsChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false with no restart pending or when the user declines. forShutdown skips the
        /// question, and agreeing queues a Shutdown action rather than shutting down directly.
        /// </summary>
        public static bool PromptRestart (IWin32Window Owner = null, bool forShutdown = false)
        {
            if (!RestartNeeded) return false;

            if (!forShutdown)
            {
                string title = string.Format("Would you like to restart {0} now?", "ChartPattern Trader");
                string instruction = string.Format("One or more Application File updates have been applied, but will not take effect until {0} is restarted.", "ChartPattern Trader");
                DialogResult dr = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(Owner, string.Format("Pending Updates - {0}", "ChartPattern Trader"), title, instruction, null, null, null, null, null, eTaskDialogButtons.YesNo,
                        PRIRONOR.TaskDialog.eSysIcons.Question, PRIRONOR.TaskDialog.eSysIcons.Question, 1);

                if (dr != DialogResult.Yes)
                {
                    return false;
                }
            }

            MTSettings.CurrentApp.AddAction(ActionCommand.Shutdown, "CheckUpdates");

            return true;
        }

        public StatusType LastStatusType { get { return _lastStatusType; } set { _lastStatusType = value; } }

        /// <summary>
        /// Records how one download ended, removes its client and starts the next queued file,
        /// which keeps each download chain going until the queue is empty.
        /// </summary>
        void webClient_DownloadFileCompleted (object sender, AsyncCompletedEventArgs e)
        {
            try
            {
				FileRec? rec = e.UserState as FileRec;
				if(rec == null) return;
				// A cancelled download loses its temp path but is not counted as an error, so
				// ApplyFiles drops it from the list.
				if(e.Cancelled)
                {
                    rec.TempFilePath = null;
                    rec.DownloadStatus = "Aborted";
                }
                else if (e.Error != null)
                {
                    // A failed download loses its temp path and sets the run-wide error flag,
                    // which later keeps ApplyFiles from calling the updater.
                    rec.DownloadError = true;
                    HasDownloadErrors = true;
                    rec.TempFilePath = null;
                    rec.DownloadStatus = String.Format("Error: {0}", e.Error.Message);

                    string url = rec.SFileName;
                    // The log names the client's last request URL when it has one, and otherwise
                    // the server file name.
                    if (sender is MTWebClient) url = (sender as MTWebClient).LastRequest?.AbsoluteUri;
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e.Error, String.Format("Download: {0}", url));
                        if (e.Error is WebException)
                        {
							WebException? we = e.Error as WebException;
							Trace.WriteLine(String.Format("CheckUpdates - Download Error: Status Code: {0}\r\n{1}", we.GetStatusCode(), we.ToString()));
                        }
                        else Trace.WriteLine(String.Format("CheckUpdates - Download Error: {0}", e.Error.ToString()));
                    }
                }
                else
                {
                    rec.DownloadStatus = "Downloaded";
                }
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "CHECK UPDATES");
            }
            finally
            {
                // The client is removed in finally, before the next item is taken, so the last
                // completion finds no active clients and triggers DownloadComplete.
                ActiveWebClients.Remove(sender as MTWebClient);
            }

            DownloadItem();
        }

        /// <summary>
        /// Copies progress onto the entry, which a UI can show; reaching 100 also lets a later
        /// DownloadFiles call skip this file.
        /// </summary>
        void webClient_DownloadProgressChanged (object sender, DownloadProgressChangedEventArgs e)
        {
            FileRec rec = e.UserState as FileRec;
            if (rec == null) return;
            rec.BytesReceived = e.BytesReceived;
            rec.TotalBytesToReceive = e.TotalBytesToReceive;
            rec.ProgressPercentage = e.ProgressPercentage;
        }

    }
}
