/*
 * Handles startup and update work for the application object: it imports files passed on the
 * command line, reads update versions and user messages from the auth server's reply, and starts
 * background tasks that wait for the app to finish loading before offering updates, tips or
 * messages. ParseAuthServerResponse fills FullUpdateVer, BetaUpdateVer and QuietUpdateVer and
 * chooses whether to start DoQuietUpdate and DoFullUpdate. DoFullUpdate polls state flags, then
 * calls PromptFullUpdate, which stores the fetched record in the updateRec field; the user's
 * choice then reaches PromptFullUpdateCallback. The background tasks share the InStartup,
 * InLayoutReload and InShutdown flags, and quietUpdateChecker stops a second quiet update from
 * starting. The timed action saves layout and settings, and PromptExit confirms closing while
 * accounts have open orders or intraday positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR
{
    public partial class App : IActionQueue, IMainApp
	{
	    /// <summary>
	    /// Runs in two passes. First, at most one import dialog is opened: the first .CPTExport
	    /// file, or, only if there is none, the first .PBExport file. Second, every command-line
	    /// file goes through the extension dispatch, and some file types queue a notification
	    /// balloon.
	    /// </summary>
	    private void ProcessStartupData()
	    {
		    // With no files there is nothing to import or announce.
		    if (CommandLineFiles.Count == 0)
			    return;

		    string file;
		    // The suffix match ignores case, so "Data.cptexport" is also treated as an export
		    // file.
		    if ((file = CommandLineFiles.FirstOrDefault(X => X.EndsWith(".CPTExport", StringComparison.InvariantCultureIgnoreCase))) != null)
		    {
			    Trace.WriteLine($"PROCESS STARTUP FILES: File {file} is an EXPORT file", LogMessage.LOGMSG_INFO);
			    MTSettings.ShowImport(file, ExportContent.None);
		    }
		    else if ((file = CommandLineFiles.FirstOrDefault(X => X.EndsWith(".PBExport", StringComparison.InvariantCultureIgnoreCase))) != null)
		    {
			    Trace.WriteLine($"PROCESS STARTUP FILES: File {file} is an EXPORT PAINTBAR file", LogMessage.LOGMSG_INFO);
			    MTSettings.ShowImport(file, ExportContent.Paintbars);
		    }

		    // Export files handled above pass through this loop too, but they match no branch, so
		    // they produce no notification.
		    foreach (string f in CommandLineFiles)
		    {
				// Defaults are no delay and 8 seconds on screen. Only the layout branch changes
				// them.
				int initialDelayMS = 0;
			    int notifyStayUpTime = 8000;
				string notifyTitle = null;
				string notifyContent = null;

				string filename = Path.GetFileName(f);
			    string filenameNoExt = Path.GetFileNameWithoutExtension(filename);
			    // Path.GetExtension returns only the last segment with its dot. For example,
			    // "Grid.PortColLayout" gives "PortColLayout" after the dot is removed.
			    string ext = Path.GetExtension(f)?.Replace(".","");

			    if ("PortColLayout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
				    Trace.WriteLine($"PROCESS STARTUP FILES: File {f} is an PORTFOLIO COL LAYOUT file", LogMessage.LOGMSG_INFO);
				    // The file is copied into the user save folder so the recent-file entry points
				    // there. Copying is skipped when the source already is that path, because
				    // copying a file onto itself fails. An existing file with the same name is
				    // overwritten.
				    string dstFile = Path.Combine(MTSettings.UserSavePath, filename);
				    if (!f.Equals(dstFile, StringComparison.InvariantCultureIgnoreCase))
						File.Copy(f, dstFile, true);

				    // Registering the copied path as a column layout makes it selectable from the
				    // recent list.
				    MTSettings.RecentFileAdd(MTSettings.RecentFileType.ColLayout, dstFile);

				    notifyTitle = "Portfolio Column Layout Loaded";
				    notifyContent = $"ChartPattern Trader loaded Layout file:\r\n    {filenameNoExt}\r\nYou can select it on the Portfolio VIEW tab";
			    }
			    else if ("OptChainColLayout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
				    Trace.WriteLine($"PROCESS STARTUP FILES: File {f} is an OPTION CHAIN COL LAYOUT file", LogMessage.LOGMSG_INFO);
				    // Follows the same copy-then-register pattern as the portfolio layout, under
				    // the option chain layout type.
				    string dstFile = Path.Combine(MTSettings.UserSavePath, filename);
				    if (!f.Equals(dstFile, StringComparison.InvariantCultureIgnoreCase))
						File.Copy(f, dstFile, true);

					MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptChainColLayout, dstFile);

				    notifyTitle = "Option Chain Column Layout Loaded";
				    notifyContent = $"ChartPattern Trader loaded Column Layout file:\r\n    {filenameNoExt}\r\nYou can select it on the Option Chain VIEW tab";
			    }
			    else if ("OptRiskLayout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
				    Trace.WriteLine($"PROCESS STARTUP FILES: File {f} is an OPTION CHAIN RISK file", LogMessage.LOGMSG_INFO);
				    // Follows the same copy-then-register pattern, under the option risk layout
				    // type.
				    string dstFile = Path.Combine(MTSettings.UserSavePath, filename);
				    if (!f.Equals(dstFile, StringComparison.InvariantCultureIgnoreCase))
					    File.Copy(f, dstFile, true);

					MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, dstFile);

				    notifyTitle = "Option Risk Analysis Column Layout Loaded";
				    notifyContent = $"ChartPattern Trader loaded Layout file:\r\n    {filenameNoExt}\r\nYou can select it on the Option Risk Analysis VIEW tab";
			    }
			    else if ("hChartTemplate".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
				    Trace.WriteLine($"PROCESS STARTUP FILES: File {f} is an HISTORICAL CHART TEMPLATE file", LogMessage.LOGMSG_INFO);
				    // Follows the same copy-then-register pattern, under the historical chart
				    // template type.
				    string dstFile = Path.Combine(MTSettings.UserSavePath, filename);
				    if (!f.Equals(dstFile, StringComparison.InvariantCultureIgnoreCase))
					    File.Copy(f, dstFile, true);

					MTSettings.RecentFileAdd(MTSettings.RecentFileType.HistChartTemplate, dstFile);

				    notifyTitle = "Historical Chart Template Loaded";
				    notifyContent = $"ChartPattern Trader loaded Template file:\r\n    {filenameNoExt}\r\nYou can select it on the Historical Chart's TEMPLATE tab";
			    }
			    else if ("iChartTemplate".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
				    Trace.WriteLine($"PROCESS STARTUP FILES: File {f} is an INTRADAY CHART TEMPLATE file", LogMessage.LOGMSG_INFO);
				    // Follows the same copy-then-register pattern, under the intraday chart
				    // template type.
				    string dstFile = Path.Combine(MTSettings.UserSavePath, filename);
				    if (!f.Equals(dstFile, StringComparison.InvariantCultureIgnoreCase))
					    File.Copy(f, dstFile, true);

					MTSettings.RecentFileAdd(MTSettings.RecentFileType.IntradayChartTemplate, dstFile);

				    notifyTitle = "Intraday Chart Template Loaded";
				    notifyContent = $"ChartPattern Trader loaded Template file:\r\n    {filenameNoExt}\r\nYou can select it on the Historical Chart's TEMPLATE tab";
			    }
			    else if ("layout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
				    // Layout files are not copied or registered here. Only the notification is
				    // queued, after a 500 ms delay and shown for 5 seconds instead of 8.
				    initialDelayMS = 500;
				    notifyStayUpTime = 5000;
				    notifyTitle = "Layout Loaded";
				    notifyContent = $"ChartPattern Trader loaded layout file:\r\n    {filenameNoExt}";
			    }
			    else if ("Hotkey".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
			    {
			    }

			    // Files that match no branch leave notifyTitle null, so no notification is queued
			    // for them.
			    if (!string.IsNullOrWhiteSpace(notifyTitle))
			    {
				    // The title, content and timing variables are declared inside the loop body.
				    // Each delayed closure therefore captures its own file's values, not the last
				    // file's.
				    MTDelayedAction.DelayedAction(initialDelayMS, () =>
				    {
					    // The balloon stays up for notifyStayUpTime ms and then takes 400 ms to
					    // hide.
					    var notifyEvent = new TBNotifyEventGeneral {NotifyTitle = notifyTitle, NotifyContent = notifyContent, DelayStaying = notifyStayUpTime, DelayHiding = 400};
					    MTSettings.CurrentApp.NotifyManager.AddEvent(notifyEvent);
				    }, "App.ProcessStartupData - notify");
			    }
		    }
	    }

	    /// <summary>
	    /// Periodic callback from the action queue. It does nothing while starting up, shutting
	    /// down or reloading a layout, so a save never captures a half-built state.
	    /// </summary>
	    private void ActionQueueTimedAction()
	    {
		    if (InStartup || InShutdown || InLayoutReload)
			    return;

		    // periodically save the layout
		    SaveLayout(false);

		    // Settings are saved after the layout, both with false passed.
		    MTSettings.Save(false);
	    }

	    /// <summary>
	    /// Two minutes expressed in ticks: 2*60*1000 = 120000 ms, times 10000 ticks per ms =
	    /// 1,200,000,000. The int product is widened to long when multiplied by
	    /// TicksPerMillisecond, so it cannot overflow.
	    /// </summary>
	    public long ActionQueueNextTimedActionIncrimentsTicks => 2 * 60 * 1000 * TimeSpan.TicksPerMillisecond;


	    /// <summary>
	    /// Returns true only when the fetched record reports no updates. It returns false when no
	    /// record exists, when updates exist (a dialog was posted or an update was started), and
	    /// after any error.
	    /// </summary>
	    public bool PromptFullUpdate(bool Async = true, bool ForceUpdate = false, bool forShutdown = false)
        {
	        try
	        {
	            // Fetch errors are logged here so control still reaches the null check. If
	            // GetUpdateRecord throws, updateRec keeps whatever value it held before.
	            try
    		    {
    			    if (MTLogging.Level(10)) Trace.WriteLine("CheckUpdates: STARTING PromptFullUpdate check", LogMessage.LOGMSG_INFO);

                    var updateChecker = new CheckUpdates();
    			    updateRec = updateChecker.GetUpdateRecord();
    		    }
    		    catch (AggregateException aex)
    		    {
	                // Aggregate failures are unwrapped before logging, under the same "CHECK
	                // UPDATES" label as other exceptions.
	                var ex = aex.Unwrap();
	                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, "CHECK UPDATES");
    		    }
    		    catch (Exception ex)
    		    {
    			    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, "CHECK UPDATES");
    		    }

    		    if (updateRec == null)
    		    {
    			    if (MTLogging.Level(10)) Trace.WriteLine("CheckUpdates:PROBLEM: updateRec is NULL!!! Aborting", LogMessage.LOGMSG_INFO);
    			    return false;
    		    }

    		    // Only a shutdown check subscribes the completion handler, which queues a restart
    		    // action.
    		    if (forShutdown)
    		    {
    			    updateRec.forShutdown = true;
    			    updateRec.UpdateCompleted += PromptFullUpdate_UpdateCompleted;
    		    }
			    // When up to date, the server versions are stored as the last seen ones. The beta
			    // version is stored only if beta updates are shown. Later comparisons in
			    // ParseAuthServerResponse then do not prompt for them again.
			    if (!updateRec.HasUpdates())
    		    {
    			    if (MTSettings.CurrentApp.FullUpdateVer != null)
    				    MTSettings.LastFullVer = MTSettings.CurrentApp.FullUpdateVer;
    			    if (MTSettings.ShowBetaUpdates && MTSettings.CurrentApp.BetaUpdateVer != null)
    				    MTSettings.LastBetaVer = MTSettings.CurrentApp.BetaUpdateVer;
    			    if (MTLogging.Level(10))
    				    Trace.WriteLine("CheckUpdates:Everything is up to date.", LogMessage.LOGMSG_INFO);
				    // The record is completed even though nothing is applied.
				    updateRec.NotifyComplete();
				    return true;
    		    }

    		    // The pending file list is built and logged only at log level 10.
    		    if (MTLogging.Level(10))
    		    {
    			    var sb = new StringBuilder();

    			    sb.AppendLine("CheckUpdates: has the following updates:");
    			    foreach (FileRec fr in updateRec.UpdateList)
    			    {
    				    sb.AppendLine(string.Format("\tFileRec: ID={0} SFileName={1} Ver={2} CFileName={3} Flags={4} UpdateCmd={5}", fr.ID, fr.SFileName, fr.Ver, fr.CFileName, fr.Flags, fr.UpdateCmd));
    			    }

    			    Trace.WriteLine(sb.ToString(), LogMessage.LOGMSG_INFO);
    		    }

    		    // Asynchronous path: a modeless dialog is posted to the logo window's UI thread,
    		    // and the answer arrives later in PromptFullUpdateCallback. The button order here
    		    // defines the indexes 0, 1 and 2 used there. CloseExisting with the fixed EventID
    		    // means a newer prompt replaces an open one.
    		    if (Async)
    		    {
    			    IUIThreading MainWin = null;
    			    if (MTSettings.CurrentApp.Logo != null)
    				    MainWin = MTSettings.CurrentApp.Logo.GetLogoWin();

    			    if (MainWin != null)
    			    {
    				    MainWin.UIPost(new SendOrPostCallback(delegate (object a)
    					    {
    						    var taskDialogParams = new TaskDialogParams
    						    {
    							    EventID = "APPFULLUPDATE",
    							    DuplicateEventHandling = DupEventAction.CloseExisting,
    							    Owner = MainWin as Form,
    							    Title = $"{MTSettings.Platform.Name} System Updates",
    							    MainInstruction = $"Updates are available for {MTSettings.Platform.Name}",
    							    Content = "What would you like to do?",
    							    CommandButtons = "GET UPDATES NOW |Get them later |Skip this version |",
    							    MainIcon = eSysIcons.Question,
    							    FooterIcon = eSysIcons.Information,
								    ModalessCloseAction = PromptFullUpdateCallback
    						    };
    						    // pop the dialog
    						    var res = TaskDialog.TaskDialog.ShowTaskDialogBox(taskDialogParams);
    					    }), null, MTErrorObj.Actions.Log);
    			    }
    			    else
    			    {
    				    // Without a logo window no dialog is shown, and the record is not
    				    // completed on this path.
    				    if (MTLogging.Level(10)) Trace.WriteLine("CheckUpdates:UPDATES AVAILABLE but MainWin is NULL!!!!", LogMessage.LOGMSG_INFO);
    			    }
    		    }
    		    else
    		    {
				    // When not forced and a logo exists, the callback is called directly with
				    // DialogResult.None. That is not Cancel, so the choice is read from
				    // TaskDialog.CommandButtonResult.
				    if (!ForceUpdate && MTSettings.CurrentApp.Logo != null)
					    PromptFullUpdateCallback(DialogResult.None);
				    else
				    {
					    // The update window is placed 50 px right of and below the splash screen.
					    // Without a splash, a 450x350 box is centered on the primary work area,
					    // shifted 25 px up-left and clamped at zero. For a 1920x1040 area at 0,0
					    // the point is ((1470/2)-25, (690/2)-25) = (710, 320).
					    Point pt = Point.Empty;

					    if (Splash != null)
					    {
						    pt = Splash.Location;
						    pt.X += 50; pt.Y += 50;
					    }
					    else
					    {
						    var wa = Screen.PrimaryScreen.WorkingArea;
						    pt = new Point(wa.Left + Math.Max(0, (wa.Width - 450) / 2 - 25), wa.Top + Math.Max(0, (wa.Height - 350) / 2 - 25));
					    }

					    MTSettings.CheckUpdates(pt, updateRec, Async);
				    }
			    }
	        }
	        catch (Exception ex)
	        {
		        var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
		        MTError.AddError(errObj);
	        }
			// Reached after every path that found updates, and after any caught error.
			return false;
        }

	    /// <summary>
	    /// Runs when a shutdown-time update record completes. _checkUpdatesRestart guards against
	    /// queuing the restart action when it is already set.
	    /// </summary>
	    private void PromptFullUpdate_UpdateCompleted(object sender, EventArgs e)
	    {
			if (_checkUpdatesRestart)
		        return;

			AddAction(ActionCommand.CheckUpdatesRestart, null, nameof(PromptFullUpdate_UpdateCompleted));
		}

	    /// <summary>
	    /// Maps the dialog outcome to a button index. A Cancel result or a missing record counts as
	    /// "later". Otherwise the index of the command button that was clicked is used.
	    /// </summary>
	    private void PromptFullUpdateCallback(DialogResult res)
	    {
		    // 0=GET UPDATES NOW, 1=Get them later, 2=Skip this version
		    int commandResult = -1;
		    if (res == DialogResult.Cancel || updateRec == null)
			    commandResult = 1;
		    else
			    commandResult = TaskDialog.TaskDialog.CommandButtonResult;

		    if (MTLogging.Level(10)) Trace.WriteLine($"PromptFullUpdate_UpdateCompleted: res={res}, commandResult={commandResult}, CommandButtonResult={TaskDialog.TaskDialog.CommandButtonResult}", LogMessage.LOGMSG_INFO);
		    switch (commandResult)
		    {
			    // The update window is opened from the logo window's UI thread, at the logo form's
			    // location. Without a logo window, the record is completed and nothing is applied.
			    case 0:		// GET UPDATES NOW
				    IUIThreading MainWin = null;
				    if (MTSettings.CurrentApp.Logo != null)
					    MainWin = MTSettings.CurrentApp.Logo.GetLogoWin();

				    if (MainWin != null)
				    {
					    MainWin.UIPost(delegate
					    {
						    // The field is read again when the posted delegate actually runs on
						    // the UI thread.
						    if (updateRec != null)
						    {
							    // The update status window (CheckUpdatesWindow) opens beside the logo window;
							    // closing it completes the record.
							    MTSettings.CheckUpdates((MainWin as Form)?.Location ?? Point.Empty, updateRec, true);
						    }
					    }, null, MTErrorObj.Actions.Log);
				    }
				    else
					    updateRec.NotifyComplete();

				    break;

			    // The offered versions are stored as the last seen ones. ParseAuthServerResponse's
			    // inequality checks then stop starting DoFullUpdate for these same versions.
			    case 2:		// Skip this version
				    if (MTSettings.CurrentApp.FullUpdateVer != null)
					    MTSettings.LastFullVer = MTSettings.CurrentApp.FullUpdateVer;
				    if (MTSettings.ShowBetaUpdates && MTSettings.CurrentApp.BetaUpdateVer != null)
					    MTSettings.LastBetaVer = MTSettings.CurrentApp.BetaUpdateVer;
				    updateRec.NotifyComplete();
				    break;

			    // Covers button 1 and every other value, including -1. A one-time flag is set so
			    // updates are checked on exit instead.
			    default:    // Grab them later, or prompt aborted
				    MTSettings.CheckUpdatesOnExitONETIME = true;
				    updateRec.NotifyComplete();
				    break;
		    }
	    }

	    /// <summary>
	    /// Starts a long-running task because it may sleep in loops. It can first wait until
	    /// startup and layout reload finish and windows are enabled. It then starts an automatic
	    /// CheckUpdates whose status events clear quietUpdateChecker.
	    /// </summary>
	    private void DoQuietUpdate(bool waitUntilLoad)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("CheckUpdates: Initiating QUIET Update", LogMessage.LOGMSG_INFO);

                    if (waitUntilLoad)
                    {
	                    // Polled once per second; no timeout applies, so the task waits for as
	                    // long as these flags stay set.
	                    while ((InStartup || InLayoutReload) || RWinManager.AllWindowsDisabled)
	                    {
		                    Thread.Sleep(1000);
	                    }

                        // An extra 5 seconds after the flags clear, before the checker starts.
                        Thread.Sleep(5000);
                    }

                    // Stored in the field that ParseAuthServerResponse tests before starting
                    // another quiet update.
                    quietUpdateChecker = new CheckUpdates { Auto = true };
                    quietUpdateChecker.StatusUpdate += quietUpdateChecker_StatusUpdate;
                    quietUpdateChecker.Start();
                }
                catch (Exception ex)
                {
                    var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
                    MTError.AddError(errObj);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("QUIET Update");
         }

	    /// <summary>
	    /// Both the aborted and finished outcomes clear the checker, so a later server reply can
	    /// start a new one. Only a finished run records QuietUpdateVer as the last quiet version.
	    /// After an abort, the version difference therefore still holds and the update can be
	    /// retried.
	    /// </summary>
	    private void quietUpdateChecker_StatusUpdate(object sender, CheckUpdates.StatusType type)
	    {
		    switch (type)
		    {
			    case CheckUpdates.StatusType.ApplyUpdatesAborted:
				    this.quietUpdateChecker = null;
				    break;
			    case CheckUpdates.StatusType.ApplyUpdatesFinished:
					this.quietUpdateChecker = null;
					MTSettings.LastQuietVer = this.QuietUpdateVer;
					break;
		    }
	    }

	    /// <summary>
	    /// Background task that ends in the update prompt. It waits until loading finishes, windows
	    /// are enabled, a user is loaded and the EULA is signed. It then exits if startup update
	    /// checks are turned off.
	    /// </summary>
	    private void DoFullUpdate()
        {
	        Task.Factory.StartNew(() =>
	        {
		        try
		        {
			        if (MTLogging.Level(10)) Trace.WriteLine("CheckUpdates: Initiating FULL Update", LogMessage.LOGMSG_INFO);

			        while ((InStartup || InLayoutReload) || RWinManager.AllWindowsDisabled || !MTSettings.IsUserLoaded || !MTSettings.EULASigned)
			        {
				        Thread.Sleep(1000);
			        }

			        if (!MTSettings.CheckUpdatesOnStartup)
			        {
				        if (MTLogging.Level(10)) Trace.WriteLine($"CheckUpdates: EXIT - CheckUpdatesOnStartup={MTSettings.CheckUpdatesOnStartup}", LogMessage.LOGMSG_INFO);
				        return;
			        }

			        // When windows are enabled, the inner loop does not sleep, so the seven passes
			        // finish at once. They only add delay while RWinManager.AllWindowsDisabled is
			        // true, and any pass returns if shutdown has begun.
			        int i = 7;
			        while (i > 0)
			        {
				        while (!InShutdown && RWinManager.AllWindowsDisabled)
				        {
					        Thread.Sleep(500);
				        }
				        if (InShutdown)
					        return;
				        i--;
			        }

			        Thread.Sleep(5000);

			        // 5*60*1000 = 300000 ms. If the app never becomes active in that time, this
			        // task ends without prompting.
			        if (MTSettings.WaitForAppActivated(5 * 60 * 1000))              // wait for app to have focus - up to 5 minutes!
			        {
				        Thread.Sleep(100);
				        // Passing true posts the modeless dialog to the logo window instead of
				        // blocking this worker thread.
				        PromptFullUpdate(true);
			        }
		        }
		        catch (Exception ex)
		        {
			        var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
			        MTError.AddError(errObj);
		        }
	        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("FULL Update");
        }

		/// <summary>
		/// The flag is set before the task starts, so later calls return at once, even if the task
		/// never actually shows the tip.
		/// </summary>
		public void ShowStartupTipOfTheDay()
		{
			if (!MTSettings.ShowTipsOnStartup || this._startupTipOfTheDayShown)
				return;

			this._startupTipOfTheDayShown = true;
	        Task.Factory.StartNew(() =>
	        {
		        try
		        {
			        if (MTLogging.Level(10)) Trace.WriteLine("ShowStartupTipOfTheDay: Initiating ", LogMessage.LOGMSG_INFO);

			        while ((InStartup || InLayoutReload) || RWinManager.AllWindowsDisabled || !MTSettings.IsUserLoaded || !MTSettings.EULASigned)
			        {
				        Thread.Sleep(1000);
			        }

			        // Same scheme as in DoFullUpdate, with 25 passes that only delay while all
			        // windows are disabled.
			        int i = 25;
			        while (i > 0)
			        {
				        while (!InShutdown && RWinManager.AllWindowsDisabled)
				        {
					        Thread.Sleep(500);
				        }
				        if (InShutdown)
					        return;
				        i--;
			        }

					// wait for app to have focus for up to 10 minutes
			        if (MTSettings.WaitForAppActivated(10 * 60 * 1000))              
			        {
				        // After the first activation, the task waits 15 seconds and then checks
				        // activation again before showing the tip.
				        Thread.Sleep(15000);

						// check again just in case window had temp focus (e.g. bubble quote)
				        if (MTSettings.WaitForAppActivated(10 * 60 * 1000))
				        {
							// if the app is in error mode - or the user has any other open modal windows - this may not
					        //  get launched unitl the user closes/ignores those windows
							if (!InShowError && !InShutdown && RWinManager.GetRegWindows(typeof(frmTaskDialog)).Count == 0)
					            MTSettings.ShowTipOfTheDayWindow();
						}
			        }
		        }
		        catch (Exception ex)
		        {
			        var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
			        MTError.AddError(errObj);
		        }
	        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("ShowStartupTipOfTheDay Update");
		}

		/// <summary>
		/// Optionally waits for loading, as the update task does, and then queues one action. That
		/// action shows every message, in list order, through Program.UISend on the UI thread.
		/// Nothing happens for a null or empty list.
		/// </summary>
		private void DoUserMessagePrompts(List<KeyVal> MessagePrompts, bool waitUntilLoad)
		{
			if (MessagePrompts == null || MessagePrompts.Count == 0)
				return;
			Task.Factory.StartNew(() =>
			{
				try
				{
					if (MTLogging.Level(10)) Trace.WriteLine("Initiating User Message Prompts", LogMessage.LOGMSG_INFO);

					if (waitUntilLoad)
					{
						while ((InStartup || InLayoutReload) || RWinManager.AllWindowsDisabled || !MTSettings.IsUserLoaded || !MTSettings.EULASigned)
						{
							Thread.Sleep(1000);
						}

						int i = 5;
						while (i > 0)
						{
							while (!InShutdown && RWinManager.AllWindowsDisabled)
							{
								Thread.Sleep(500);
							}
							if (InShutdown)
								return;
							i--;
						}
					}

					AddAction(delegate
					{
						// use the UI that was given to us and have it show the messages
						Program.UISend(delegate (object a)
						{
							// makes us have to show all the notices consecutively
							foreach (KeyVal msg in MessagePrompts)
							{
								TaskDialogParams p = new TaskDialogParams();
								string content = msg.K;
								// A summary can carry a "MODAL<seconds>:<header>" prefix. For
								// example, "MODAL30:Server maintenance" becomes a modal dialog
								// with PromptTimeoutSeconds parsed from "30" and the header
								// "Server maintenance".
								if (content.StartsWith("MODAL"))
								{
									//MODALwaitSecs:Required Header
									p.IsModal = true;
									content = content.SubstringAfter("MODAL", StringComparison.CurrentCulture);
									p.PromptTimeoutSeconds = content.SubstringBefore(":", StringComparison.CurrentCulture).TryParse();
									content = content.SubstringAfter(":", StringComparison.CurrentCulture);
								}
								else
									p.IsModal = false;

								// The ID comes from the header and detail hashes, with a null
								// detail treated as "". The same message pair gives the same ID,
								// and DoNothing then means a duplicate is not shown while an equal
								// one is open. In the default unchecked context the product wraps
								// around on overflow.
								p.EventID = $"USERNOTIFY:{content.GetHashCode() * 17 * (msg.V ?? "").GetHashCode()}";
								p.DuplicateEventHandling = DupEventAction.DoNothing;
								p.Title = $"User Notification Message - {MTSettings.Platform.Name}";
								p.MainInstruction = content;
								p.Content = msg.V;
								p.Buttons = eTaskDialogButtons.OK;
								p.MainIcon = eSysIcons.Information;
								p.FooterIcon = eSysIcons.Information;

								TaskDialog.TaskDialog.ShowTaskDialogBox(p);
							}
						}, null);
					}, null, nameof(DoUserMessagePrompts));
				}
				catch (Exception ex)
				{
					var errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
					MTError.AddError(errObj);
				}
			}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("USER MESSAGE PROMPTS");
		}

		/// <summary>
		/// Returns true when closing may proceed: either no enabled check found anything (the
		/// result stays OK), or the user answered Yes.
		/// </summary>
		public bool PromptExit()
        {
	        bool hasOpenOrders = false;
			bool hasOpenPoistions = false;

			List<string> openOrdersAccounts = null;
	        List<string> openPositionsAccounts = null;

	        // Each account lookup runs only when its exit check is enabled, so a disabled check
	        // leaves its list null and its flag false.
	        if (MTSettings.CheckOpenOrdersOnExit)
	        {
		        openOrdersAccounts = MTTradeManager.Current.GetOpenTransAccounts();
		        hasOpenOrders = openOrdersAccounts.Count > 0;
	        }

			if (MTSettings.CheckOpenPositionsOnExit)
			{
				openPositionsAccounts = MTTradeManager.Current.GetIntradayPosAccounts();
				hasOpenPoistions = openPositionsAccounts.Count > 0;
			}

	        DialogResult rdRes = DialogResult.OK;
	        // The non-short-circuit | gives the same result as || for two bools.
	        if (hasOpenOrders | hasOpenPoistions)
	        {
		        var sb = new StringBuilder();
		        string hasOpenType = null, hasOpenType2 = null;
		        var contextAccounts = new StringBuilder();

		        if (MTLogging.Level(10))
		        {
			        sb.AppendLine($"SHUTDOWN: hasOpenOrders={hasOpenOrders}  Accounts:");
					if (hasOpenOrders) foreach (string account in openOrdersAccounts)
				        sb.AppendLine("\t\t    Account w/Open Orders: " + account);
			        Trace.WriteLine(sb, LogMessage.LOGMSG_INFO);
			        sb.Clear();
			        sb.AppendLine($"SHUTDOWN: openPosAccounts={openPositionsAccounts}  Accounts:");
			        if (hasOpenPoistions) foreach (string account in openPositionsAccounts)
				        sb.AppendLine("\t\t    Account w/Open Positions: " + account);
			        Trace.WriteLine(sb, LogMessage.LOGMSG_INFO);
		        }

		        // The builder was used for logging, so it is cleared before it holds the message
		        // text.
		        sb.Clear();

		        if (hasOpenOrders)
		        {
			        hasOpenType = "Open Order(s)";
			        contextAccounts.AppendLine("Accounts with Open Orders:");
			        foreach (string account in openOrdersAccounts)
			        {
						string accountDisplay = MTSettings.GetAccountDisplayName(account);

						if (string.IsNullOrWhiteSpace(accountDisplay))
							accountDisplay = account;
						contextAccounts.AppendLine("\t\t" + accountDisplay);
			        }
				}

				if (hasOpenPoistions)
		        {
			        hasOpenType2 = "Open Intraday Position(s)";
			        // A blank line separates the positions section only when an orders section was
			        // written above it.
			        if (contextAccounts.Length > 0)
				        contextAccounts.AppendLine();
			        contextAccounts.AppendLine("Accounts with Open Intraday Positions:");
			        foreach (string account in openPositionsAccounts)
			        {
						string accountDisplay = MTSettings.GetAccountDisplayName(account);

						if (string.IsNullOrWhiteSpace(accountDisplay))
							accountDisplay = account;
						contextAccounts.AppendLine("\t\t" + accountDisplay);
			        }
		        }
		        // With both kinds present, the text reads "You have Open Order(s) and Open
		        // Intraday Position(s) in one or more of your accounts." followed by the question.
		        sb.Append("You have ");
		        if (hasOpenType != null)
		        {
			        sb.Append(hasOpenType);
			        if (hasOpenType2 != null)
			        {
				        sb.Append(" and ");
				        sb.Append(hasOpenType2);
			        }
		        }
		        else
			        sb.Append(hasOpenType2);
		        sb.AppendFormat(" in one or more of your accounts.\r\n\r\nAre you sure you want to close {0}?", MTSettings.Platform.Name);

				rdRes = TaskDialog.TaskDialog.MessageBox($"{MTSettings.Platform.Name} Exit - Open Orders/Positions", sb.ToString(),
					null, contextAccounts.ToString(), null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"),
					eTaskDialogButtons.YesNo, eSysIcons.Question, eSysIcons.Information);

				// "Do not prompt again" only takes effect when the user confirms with Yes. It
				// turns off only the checks that caused this prompt.
				if (rdRes == DialogResult.Yes && TaskDialog.TaskDialog.VerificationChecked)
		        {
			        if (hasOpenOrders)
				        MTSettings.CheckOpenOrdersOnExit = false;
			        if (hasOpenPoistions)
				        MTSettings.CheckOpenPositionsOnExit = false;
		        }
			}

	        return rdRes == DialogResult.Yes || rdRes == DialogResult.OK;
        }

		/// <summary>
		/// Clears the three version fields first, so a null page or missing tags leaves them null.
		/// It reads optional user prompts, then each version from the LastUpdates block. It then
		/// starts message, quiet-update and full-update tasks as needed. It returns true when any
		/// version parsed and no quiet checker is active.
		/// </summary>
		public bool ParseAuthServerResponse(MTPageReader page, bool waitUntilLoad)
		{
			bool hasUpdates = false;
			FullUpdateVer = null;
			BetaUpdateVer = null;
			QuietUpdateVer = null;
			if (page == null)
				return false;

			string tag = null;
			Version ver = null;

			var messages = new List<KeyVal>();

			try
			{
				// Each section starts again from the top of the page, so the order of the sections
				// on the page does not matter.
				page.Rewind();
				if (page.Exists("<UserPrompts>"))
				{
					page.SkipToTag("UserPrompts", true);
					// Each pass consumes one MessagePrompt element. A missing Summary or Detail
					// stays "".
					while (page.ExistsS("<MessagePrompt>"))
					{
						string summary = "";
						string detail = "";

						page.SkipToTag("MessagePrompt", true);
						if (page.Exists("<Summary", "/MessagePrompt"))
						{
							page.SkipToTag("Summary", true);
							summary = page.ReadToTag("/Summary");
						}
						if (page.Exists("<Detail", "/MessagePrompt"))
						{
                            page.SkipToTag("Detail", true);
							detail = page.ReadTo("</Detail");		// can't use ReadToTag b/c of UrlEncode'd chars
							// After decoding, "<BR>" markers become line breaks; for example,
							// "Line1<BR>Line2" becomes two lines.
							detail = UrlHelper.HtmlDecode(detail);
							detail = detail.ReplaceAll("<BR>", "\r\n");
						}

						messages.Add(new KeyVal(summary, detail));
						if (MTLogging.Level(10)) Trace.WriteLine($"APP LOGIN - Got User Message: SUMMARY=\"{summary}\", DETAIL=\"{detail}\"", LogMessage.LOGMSG_INFO);
					}
				}

				page.Rewind();
				page.SkipToTag("LastUpdates", true);
				if (page.Exists("<FullVer", "/LastUpdates"))
				{
				    page.SkipToTag("FullVer", true);
				    tag = page.ReadToTag("/FullVer");

				    // Text that does not parse as a Version is ignored and does not set
				    // hasUpdates.
				    if (Version.TryParse(tag, out ver))
				        if (FullUpdateVer == null || FullUpdateVer < ver)
				        {
				            FullUpdateVer = ver;
				            hasUpdates = true;
				        }
				}

				page.Rewind();
				page.SkipToTag("LastUpdates", true);
				if (page.Exists("<BetaVer", "/LastUpdates"))
				{
				    page.SkipToTag("BetaVer", true);
				    tag = page.ReadToTag("/BetaVer");

				    if (Version.TryParse(tag, out ver))
				        if (BetaUpdateVer == null || BetaUpdateVer < ver)
				        {
				            BetaUpdateVer = ver;
				            hasUpdates = true;
				        }
				}

				page.Rewind();
				page.SkipToTag("LastUpdates", true);
				if (page.Exists("<QuietVer", "/LastUpdates"))
				{
				    page.SkipToTag("QuietVer", true);
				    tag = page.ReadToTag("/QuietVer");

				    if (Version.TryParse(tag, out ver))
				        if (QuietUpdateVer == null || QuietUpdateVer < ver)
				        {
				            QuietUpdateVer = ver;
				            hasUpdates = true;
				        }
				}
			}
			catch (EndOfStreamException)
			{
				// this exception is not important
			}
			catch (Exception ex)
			{
				MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
				MTError.AddError(errObj);
			}

			// Messages are shown whether or not any update version was found.
			if (messages.Count > 0)
				DoUserMessagePrompts(messages, waitUntilLoad);

			// A quiet update starts when the app version differs from the last checked one, or
			// when the server's quiet version differs from the last applied one. The test is !=
			// rather than <, so LastQuietVer 1.3 with a server QuietVer of 1.2 also triggers.
			if (hasUpdates && quietUpdateChecker == null)
			{
				if (MTSettings.LastCheckedAppVer != MTSettings.AppVersion ||
					(QuietUpdateVer != null && (MTSettings.LastQuietVer == null || MTSettings.LastQuietVer != QuietUpdateVer)))
					DoQuietUpdate(waitUntilLoad);
				// The full-update prompt is started only when waiting for load was requested. An
				// unseen beta version wins when beta updates are shown; otherwise an unseen full
				// version triggers it.
				if (waitUntilLoad)
				{
					if (MTLogging.Level(10))
						Trace.WriteLine($"CheckUpdates: Wait until fully loaded: LastFullVer={MTSettings.LastFullVer}, LastBetaVer={MTSettings.LastBetaVer}", LogMessage.LOGMSG_INFO);

					if (MTSettings.ShowBetaUpdates && BetaUpdateVer != null && (MTSettings.LastBetaVer == null || MTSettings.LastBetaVer != BetaUpdateVer))
						DoFullUpdate();
					else if (FullUpdateVer != null && (MTSettings.LastFullVer == null || MTSettings.LastFullVer != FullUpdateVer))
						DoFullUpdate();
				}
				// True means versions were found, not that an update was started.
				return true;
			}

			return false;
		}
	}
}
