/*
 * Runs the app's background action queue. Callers post commands or delegates through AddAction,
 * and ActionQueueProcess drains them on its own loop, waking when ActionQueueWaitHandle is set or
 * after 200 ms. Window commands go to a separate AppWinQueue instead. The same loop listens on a
 * named pipe keyed by the exe ID, so a later launch can hand over one line, such as a file list or
 * a shutdown request, for ProcessPipeData to act on. Between batches it samples process resources,
 * runs the timed action, checks trading inactivity, starts data consolidation while the user is
 * idle and schedules account re-authentication.
 */
#define ALLOW_NETWORKLOG
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using PRIRONOR.APIServer;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using C1.Win.C1Sizer;
using C1.Win.C1Themes;
using System.Linq.Expressions;


namespace PRIRONOR
{
	//=========================================================

	public partial class App : PRIRONOR.Shared.IActionQueue, PRIRONOR.RegWin.IMainApp
	{
		#region Properties
		//=========================================================
		bool _inShutdown = false;
		bool _inMinimizeAll = false;
		DateTime _maxDeactivateTime = DateTime.Now;
		const long DEACTIVATE_MAX_TICKS = 30000000;      // 3 seconds for overlapping deactivate events

		/// <summary>
		/// Set when another launch connects to the pipe, and polled without blocking by
		/// ActionQueueProcess to decide whether to handle pipe data or reactivate the app.
		/// </summary>
		public EventWaitHandle AppEventHandle;

		public PRIRONOR.APIServer.APIServer APIServer = null;

		#endregion Properties
		//=========================================================

		public void AddAction(ActionCommand command, object payload = null, string requestor = null)
		{
			// This first pass only prepares for shutdown or restart. The command still falls
			// through the second switch to the default branch and is queued.
			switch(command)
			{
				case ActionCommand.OnShutdown:
				case ActionCommand.OnRestart:
					{
						// Flags go up and the data consolidation token is cancelled before
						// anything is queued, so a running SDATA.ConsolidateData can stop early.
						_checkUpdatesRestart = true;
						_shutdownInitialRequest = true;
						DataCleanupCancelSource?.Cancel();
						Trace.WriteLine($"APP ACTION QUEUE: Command={command} Requested by: {requestor} CURRENT STATE:\r\n\t nextInstanceID={ActionRec.nextInstanceID} ActionQueue.Count={ActionQueue.Count} activeActionQueueInTimedAction={activeActionQueueInTimedAction} ACTIVE LastStarted @ {activeActionQueueLastStartedDT} Command:{(activeActionQueueItem==null?"NONE":activeActionQueueItem.ToString())}", "~INF~");
						// Pending work is dropped so the shutdown or restart record runs next.
						// Once InShutdown is true the queue is kept, so a second request does not
						// discard records a shutdown in progress still needs.
						if (!InShutdown) ActionQueue.Clear();
					}
					break;
			}

			switch(command)
			{
				// These commands are rejected here because delegate records must carry a
				// CommandDelegate, which only the overloads taking an Action fill in.
				case ActionCommand.None:
				case ActionCommand.CommandDelegate:
				case ActionCommand.CommandDelegatePost:
					Debug.Assert(false, "Cannot use AddAction to add NONE or Custom action");
					break;

				case ActionCommand.OnDeactivate:
					if (MTLogging.Level(100)) Trace.WriteLine($"APP.AddAction(OnDeactivated, {PRIRONOR.Util.WinAPI.GetWindowText((IntPtr)payload)}, {requestor}){(InDeactivate?" IGNORED":"")}", "~INF~");
					// Only the first deactivate is queued. Later ones are dropped until
					// InDeactivate is cleared again, which collapses bursts of overlapping
					// deactivate events.
					if (InDeactivate) return;
					InDeactivate = true;
					AppWinQueue.Enqueue(new ActionRec { Command = command, Payload = payload, Requestor = requestor });
					AppWinQueueWaitHandle.Set();
					break;

				case ActionCommand.OnActivated:
				case ActionCommand.MinimizeAll:
				case ActionCommand.RestoreAll:
				case ActionCommand.ToTopMost:
				case ActionCommand.ToNormal:
					// Window state commands go to AppWinQueue rather than ActionQueue, so
					// ActionQueueProcess never executes them.
					AppWinQueue.Enqueue(new ActionRec { Command = command, Payload = payload, Requestor = requestor });
					AppWinQueueWaitHandle.Set();
					break;

				// The same stop command goes on both queues, so each consumer gets its own record.
				// ActionQueueProcess returns when it dequeues its copy.
				case ActionCommand.OnShutdownActionQueue:
					ActionQueue.Enqueue(new ActionRec { Command = command, Payload = payload, Requestor = requestor });
					ActionQueueWaitHandle.Set();
					AppWinQueue.Enqueue(new ActionRec { Command = command, Payload = payload, Requestor = requestor });
					AppWinQueueWaitHandle.Set();
					break;
				
				default:
					ActionQueue.Enqueue(new ActionRec { Command = command, Payload = payload, Requestor = requestor });
					ActionQueueWaitHandle.Set();
					break;
			}
		}

		/// <summary>
		/// Queues a delegate that ActionQueueProcess invokes directly on its own loop, so a
		/// long-running delegate delays every later queued action.
		/// </summary>
		public void AddAction(Action targetFunction, object payload = null, string requestor = null)
		{
			Debug.Assert(targetFunction != null, "Target Function cannot be null");

			ActionQueue.Enqueue(new ActionRec { Command = ActionCommand.CommandDelegate, CommandDelegate = targetFunction, Payload = payload, Requestor = requestor });
			ActionQueueWaitHandle.Set();
		}

		/// <summary>
		/// Like the previous overload, but the delegate is handed to Program.UIPost when dequeued,
		/// so it runs through the UI marshalling path instead of on the queue loop.
		/// </summary>
		public void AddActionPost(Action targetFunction, object payload = null, string requestor = null)
		{
			Debug.Assert(targetFunction != null, "Target Function cannot be null");
			
			ActionQueue.Enqueue(new ActionRec { Command = ActionCommand.CommandDelegatePost, CommandDelegate = targetFunction, Payload = payload, Requestor = requestor });
			ActionQueueWaitHandle.Set();
		}

		/// <summary>
		/// async void means exceptions that escape this method cannot be observed by a caller. The
		/// loop only ends through the return statements inside it.
		/// </summary>
		private async void ActionQueueProcess()
		{
			NamedPipeServerStream pipeServer = null;
			try
			{
				// With maxNumberOfServerInstances set to 1, creating the pipe fails if the name is
				// already held, for example by another running instance. The catch then logs the
				// error and shuts down.
				pipeServer = new NamedPipeServerStream($"{MTSettings.ExeID}-MainApp", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
			} 
			catch(Exception ex)
			{
				Trace.WriteLine("CurrentApp.ActionQueueProcess ERROR 111 ");
				Trace.WriteLine("CurrentApp.ActionQueueProcess ERROR 111 STACKTRACE: \r\r" + MiscUtil.CleanStackTrace(ex.StackTrace));
				MTErrorObj.Actions actions = MTErrorObj.Actions.Log | MTErrorObj.Actions.Shutdown;
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, exception: ex));
				actions = MTErrorObj.Actions.Shutdown;
				MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, actions, "Problem with startup. You may have another instance of ChartPattern Trader running on the computer, possibly under a different Windows Login.", exception: ex));
				_appShutdown();
				return;
			}

			// Tracks whether BeginWaitForConnection is outstanding, so only one wait is started
			// per connection. It is reset after each Disconnect to re-arm the listener.
			bool pipeConnectedOrWaiting = false;
			string pipeData = null;
			Trace.WriteLine("**************** ACTION QUEUE STARTED ****************", "~INF~");
			while(true)
			{
				if(!pipeConnectedOrWaiting)
				{
					pipeServer.BeginWaitForConnection(a =>
					{
						pipeServer.EndWaitForConnection(a);
					}, null);
					pipeConnectedOrWaiting = true;
				}

				if (pipeServer.IsConnected)
				{
					Trace.WriteLine("PRIRONOR NAMED PIPE is CONNECTED");
					var pipeReader = new StreamReader(pipeServer);
					// Only one line is read per connection. If a second connection arrives before
					// the app event is handled, its line replaces the first.
					pipeData = await pipeReader.ReadLineAsync().LogExceptions("App.ActiveQueueProcess (pipeData)");
					Trace.WriteLine("PRIRONOR NAMED PIPE 111 received: " + pipeData);
					// A later launch's connection wakes this instance also where the named event is
					// not shared between processes.
					AppEventHandle.Set();
					// Disconnecting frees the single pipe instance so the next launch can connect
					// on a later pass.
					pipeServer.Disconnect();
					pipeConnectedOrWaiting = false;
				}

				// Pipe data waits here while the app is starting, shutting down or reloading a
				// layout. It is kept in pipeData until all three flags are clear.
				if (AppEventHandle.WaitOne(0) && !this.InStartup && !this.InShutdown && !this.InLayoutReload)
				{
					Trace.WriteLine("CurrentApp.AppEventHandle.WaitOne(0) = TRUE, pipedata=" + pipeData);
					// ProcessPipeData returns false on every path shown, so OnActivateApp is
					// queued after each handled event, even when files were opened.
					if (!ProcessPipeData(pipeData)) AddAction(ActionCommand.OnActivateApp, null, null);
					pipeData = null;
				}

				while(ActionQueue.Count > 0)
				{
					ActionRec action = null;
					try
					{
						// The active item and its start time are recorded so AddAction can log
						// what was running when a shutdown or restart arrives. After an exception,
						// activeActionQueueItem keeps the failed record because the reset below is
						// skipped.
						action = activeActionQueueItem = ActionQueue.Dequeue();
						activeActionQueueLastStartedDT = DateTime.UtcNow;
						switch (action.Command)
						{
							case ActionCommand.OnShutdown:
								Trace.WriteLine("APP ACTION QUEUE: APP SHUTDOWN Requested by: " + action.Requestor, "~INF~");
								if (action.Payload == "SILENT") this.ShutdownSilent = true;
								_appShutdown();
								break;

							case ActionCommand.OnRestart:
								Trace.WriteLine("APP ACTION QUEUE: APP RESTART Requested by: " + action.Requestor, "~INF~");
								AppRestart(action.Requestor);
								break;

							case ActionCommand.OnAppLogin:
								Trace.WriteLine("APP ACTION QUEUE: APP LOGIN PROMPT Requested by: " + action.Requestor, "~INF~");
								_ReLogin();
								break;

							case ActionCommand.CheckTradingStreamers:
								_checkTradingStreamers();
								break;

							case ActionCommand.CommandDelegate:
								action.CommandDelegate?.Invoke();
								break;

							case ActionCommand.CommandDelegatePost:
								Program.UIPost((object a) =>
								{
									action.CommandDelegate?.Invoke();
								});
								break;

							case ActionCommand.OnShutdownActionQueue:
								Trace.WriteLine("**************** ACTION QUEUE CLOSED ****************", "~INF~");
								// Ends the whole loop, not just the batch. Records still in
								// ActionQueue are not run.
								return;

						}
						activeActionQueueItem = null;
					}
					catch (Exception ex)
					{
						Trace.WriteLine("CurrentApp.ActionQueueProcess ERROR 222 ");
						Trace.WriteLine("CurrentApp.ActionQueueProcess ERROR 222 STACKTRACE: \r\r" + MiscUtil.CleanStackTrace(ex.StackTrace));
						var actions = MTErrorObj.Actions.Log;
						// A failed action requests shutdown unless one is already under way, which
						// avoids queuing a second shutdown during shutdown.
						if(!InShutdown) actions |= MTErrorObj.Actions.Shutdown;
						MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, details: $"Requestor: {action?.Requestor}", exception: ex));
					}
				}
				// Waits up to 200 ms, or less if AddAction sets the handle. The counter below
				// therefore counts loop passes, not fixed time.
				ActionQueueWaitHandle.WaitOne(200);
				// The counter cycles 0 to 99. Handle counts are sampled when it is divisible by 4
				// and thread counts when divisible by 10. GDI and user objects and CPU are read
				// when it is divisible by 20. The nested 50 check can only pass at 0, because 50
				// fails the 20 test. So stats are logged once per 100 passes, about 20 seconds
				// when idle.
				HandleCountReqCounter = (HandleCountReqCounter + 1) % 100;
				Process pc = null;
				if(HandleCountReqCounter % 4 == 0)
				{
					pc = Process.GetCurrentProcess();
					ProcessHandleCount = pc.HandleCount;
					HandleCountBuffer.Add(ProcessHandleCount);
					HandleCountAvgBuffer.Add(HandleCountBuffer.Average);
				}
				if (HandleCountReqCounter % 10 == 0)
				{
					// Reuses the Process object from the handle sample when both fall on the same
					// pass, for example at 0, 20 or 40.
					pc = pc ?? Process.GetCurrentProcess();
					ProcessThreadCount = pc.Threads.Count;

					if (HandleCountReqCounter % 20 == 0)
					{
						uint GDIObjects = 0;
						uint UserObjects = 0;
						try
						{
							// The second argument selects which resource count GetGuiResources
							// returns, GDI objects for 0 and user objects for 1. If either call
							// fails, both values stay 0 in the stats line.
							GDIObjects = WinAPI.GetGuiResources(pc.Handle, 0);
							UserObjects = WinAPI.GetGuiResources(pc.Handle, 1);
						}
						catch (Exception ex)
						{
							Trace.WriteLine("CurrentApp.ActionQueueProcess ERROR 333 ");
							Trace.WriteLine("CurrentApp.ActionQueueProcess ERROR 333 STACKTRACE: \r\r" + MiscUtil.CleanStackTrace(ex.StackTrace));
							MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex));
						}
						CPUUsage.CallCPU();

						ProcessHandleCountAvg = (int)HandleCountBuffer.Average;

						if (HandleCountReqCounter % 50 == 0 && MTLogging.Level(1))
						{
							var notifyPerSec = 0L;
							var requestPerSec = 0L;
							// The first logging pass has no baseline, so the rates stay 0 and only
							// the baseline is stored.
							if (lastNotifyCountTicks > 0)
							{
								var ticks = DateTime.UtcNow.Ticks - lastNotifyCountTicks;
								if(ticks > 0)
								{
									// Rate = new notifications × ticks per second ÷ elapsed ticks.
									// For example, 5,000 notifications over 20 s (200,000,000
									// ticks) gives 5,000 × 10,000,000 / 200,000,000 = 250 per
									// second.
									notifyPerSec = (SymbolDataNotificationQueue.NotifyCount - lastNotifyCount) * TimeSpan.TicksPerSecond / ticks;
									requestPerSec = (SymbolDataNotificationQueue.RequestCount - lastRequestCount) * TimeSpan.TicksPerSecond / ticks;
								}
							}
							lastNotifyCount = SymbolDataNotificationQueue.NotifyCount;
							lastRequestCount = SymbolDataNotificationQueue.RequestCount;
							lastNotifyCountTicks = DateTime.UtcNow.Ticks;

							Trace.WriteLine($"*** APP STATS: GDIObjects={GDIObjects}, UserObjects={UserObjects}, ThreadCount={ProcessThreadCount}, HandleCount={ProcessHandleCount}, AVG={ProcessHandleCountAvg} | CPU Usage: Current={CPUUsage.GetInfoCurrent()} %, Total={CPUUsage.GetInfoTotal()} % | Quote.Req={lastRequestCount:N0}/{requestPerSec:N0}  Quote.Notify={lastNotifyCount:N0}/{notifyPerSec:N0} Quote.Pending={SymbolDataNotificationQueue.PendingCount} ");
							if (MTSettings.IsAppLoggedIn && MTSettings.PreventPCSleep) WinAPI.SetSystemRequired();
						}
					}
				}

				if(ActionQueueNextTimedAction < DateTime.UtcNow.Ticks)
				{
					activeActionQueueInTimedAction = true;
					// The next due time is set before the call runs, so a slow
					// ActionQueueTimedAction does not make the check fire again on the next pass.
					// The flag shows in the shutdown trace while the action runs.
					ActionQueueNextTimedAction = DateTime.UtcNow.Ticks + ActionQueueNextTimedActionIncrimentsTicks;
					ActionQueueTimedAction();
					activeActionQueueInTimedAction = false;
				}

				// DateTime.MinValue means no inactivity timeout is pending. Otherwise the auth
				// state is re-evaluated and the next check time is taken from TradingAuthPrompt.
				if (TradingAuthPrompt.TradingNextInactivityTimeout != DateTime.MinValue && TradingAuthPrompt.TradingNextInactivityTimeout < PRIRONOR.Shared.MTUtil.UtcNowSynced)
				{
					TradingAuthPrompt.OnTradingAuthChanged();
					TradingAuthPrompt.TradingNextInactivityTimeout = TradingAuthPrompt.GetTradingPromptNextInactivityCheck();
				}
				if (nextDataConsolidate < DateTime.UtcNow)
				{
					// While the user is active, consolidation is retried every 15 seconds. If the
					// user is idle but not logged in, nextDataConsolidate is not advanced, so this
					// check repeats on every pass.
					if (!IsUserIdle) nextDataConsolidate = DateTime.UtcNow.AddSeconds(15);
					else if (MTSettings.IsAppLoggedIn)
					{
						nextDataConsolidate = DateTime.UtcNow.AddTicks(dataConsolidateInterval);
						if (Program.CurrentApp.InShutdown) return;
						MTDelayedAction.DelayedAction(0, () =>
						{
							// A new token source is created for each run. AddAction's shutdown and
							// restart branch cancels it, which passes the stop request to
							// ConsolidateData.
							DataCleanupCancelSource = new CancellationTokenSource();
							if (Program.CurrentApp.InShutdown)
							{
								return;
							}
							if (MTLogging.Level(10)) Trace.WriteLine("SDATA - CONSOLIDATE to OHLC - Started", "~INF~");
							SDATA.ConsolidateData(MTSettings.CONSOLIDATE_TickDays, DataCleanupCancelSource.Token, true);
							if (MTLogging.Level(10)) Trace.WriteLine("SDATA - CONSOLIDATE to OHLC - Finished", "~INF~");
						}, "App.ActionQueueProcess - SDATA - CONSOLIDATE to OHLC", default(CancellationToken), true);
					}
				}
				if (nextRelogin < DateTime.UtcNow)
				{
					// AuthenticateAgain moves nextRelogin forward before it queues anything, which
					// stops the loop from queuing a re-login on every pass.
					AuthenticateAgain();
				}
				pc = null;
			}
		}

		private void AuthenticateAgain()
		{
			if (MTSettings.IsAppLoggedIn)
			{
				nextRelogin = DateTime.UtcNow.AddTicks(reloginInterval);
				// The delegate is queued as a CommandDelegate, so AuthenticateAgain on the account
				// runs synchronously on the action queue loop and holds up other queued actions
				// until it returns.
				Program.CurrentApp.AddAction(() =>
				{
					if (Program.CurrentApp.InShutdown) return;
					if (MTLogging.Level(10)) Trace.WriteLine("APP - RELOGIN - Started", "~INF~");
					switch (MTSettings.AppAccount.AuthenticateAgain())
					{
						case AppAccountSettingsClass.AuthResult.SUCCESS:
							nextRelogin = DateTime.UtcNow.AddTicks(reloginInterval);
							break;
						case AppAccountSettingsClass.AuthResult.MissingCredentials:
						case AppAccountSettingsClass.AuthResult.InvalidCredentials:
							// UISend is used for failed credentials and for a forced update.
							// Shutdown is then queued from the UI callback, after the dialog or
							// update prompt returns.
							Program.UISend((object a) =>
							{
								TaskDialog.TaskDialog.ShowTaskDialogBox(null, "Authentication Failed - ChartPattern Trader", "ChartPattern Trader Account Validation failed", "Your ChartPattern Trader account validation failed and the program needs to shut down. If you have any questions, please email ChartPattern Trader Tech Support at " + MTSettings.SupportEmail, null, null, null, null, null, TaskDialog.eTaskDialogButtons.OK, TaskDialog.eSysIcons.Information, TaskDialog.eSysIcons.Information);
								MTSettings.CurrentApp.AddAction(ActionCommand.OnShutdown, null, "ActionQueueProcess: FORCE UPDDATE");
							});
							break;
						case AppAccountSettingsClass.AuthResult.ForceUpdate:
							Program.UISend((object a) =>
							{
								// Shutdown is queued only when PromptFullUpdate returns false.
								if (!MTSettings.CurrentApp.PromptFullUpdate(false, true, false))
								{
									MTSettings.CurrentApp.AddAction(ActionCommand.OnShutdown, null, "ActionQueueProcess: FORCE UPDDATE");
								}
							});
							break;

						case AppAccountSettingsClass.AuthResult.UnknownResponse:
						default:
							// reloginInterval is always at least 301 minutes (over 12,000,000,000
							// ticks), so Math.Min always picks 12,000,000,000 ticks. An unknown
							// response therefore retries in 20 minutes.
							nextRelogin = DateTime.UtcNow.AddTicks(Math.Min(reloginInterval, 12000000000L));
							break;
					}
					if (MTLogging.Level(10)) Trace.WriteLine("APP - RELOGIN - Finished", "~INF~");
				}, null, "ActionQueueProcess");
			}
		}

		private long reloginInterval
		{
			get
			{
				// A new generator is seeded from the current tick count on every read, so each
				// access yields a freshly randomised interval.
				var rand = new Random((int)(DateTime.UtcNow.Ticks % 1073676287));
				// rand.Next(1, 60) returns 1 to 59, so the interval ranges from 301 to 359
				// minutes, in ticks.
				var interval = 300 * TimeSpan.TicksPerMinute + TimeSpan.TicksPerMinute * rand.Next(1, 60); // Interval between 5 and 6 hours 
				return interval;
			}
		}

		/// <summary>
		/// Expects data in the form KEY:value, with the text split around ':'. Input that is null
		/// or has no colon is ignored. Any exception is logged with the raw data and not rethrown.
		/// </summary>
		private bool ProcessPipeData(string data)
		{
			try
			{
				if (data == null || !data.Contains(":")) return false;

				var key = data.SubstringBefore(":");
				var value = data.SubstringAfter(":");

				switch (key)
				{
					case "OPENFILES":
						{
							// Notification defaults are a 0 ms delay and 6000 ms on screen. Only a
							// layout file changes them, to 2000 and 4000.
							var notifyIntvl = 0;
							var notifyStayUp = 6000;
							string notifyTitle = null;
							string notifyContent = null;

							// The value is a serialized list of file paths. A null or empty list
							// ends processing with no notification.
							var fileList = PRIRONOR.Util.Serializer.Deserialize<List<string>>(value);
							if (fileList == null || fileList.Count == 0) return false;

							foreach (var file in fileList)
							{
								if (string.IsNullOrWhiteSpace(file)) continue;
								// File names are decoded and trimmed before use. For
								// "C:\x\Grid.PortColLayout", filenameOnly is "Grid" and ext is
								// "PortColLayout", because the leading dot is removed.
								var decodedFile = UrlHelper.UrlDecode(file).Trim();
								var filenameEncodedOnly = Path.GetFileName(decodedFile);
								var filenameOnly = Path.GetFileNameWithoutExtension(filenameEncodedOnly);
								var ext = Path.GetExtension(decodedFile)?.Replace(".", "");
								Trace.WriteLine("PROCESS PIPE DATA: GOT FILE: " + file + " ext=" + ext, "~INF~");
								// Extension checks ignore case. Option chain and paintbar files
								// are only logged, and files with unlisted extensions are skipped
								// silently.
								if ("OptChain".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an OPTION CHAIN file", "~INF~");
								}
								else if ("Paintbar".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an PAINTBAR file", "~INF~");
								}
								else if ("CPTExport".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an EXPORT file", "~INF~");
									MTSettings.ShowImport(decodedFile, ExportContent.None);
								}
								else if ("PBExport".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an EXPORT PAINTBAR file", "~INF~");
									MTSettings.ShowImport(decodedFile, ExportContent.Paintbars);
								}
								else if ("layout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an MAIN APP LAYOUT file", "~INF~");
									MTSettings.CurrentApp.LoadLayout(decodedFile);
									notifyIntvl = 2000; notifyStayUp = 4000;
									notifyTitle = "Layout Loaded"; notifyContent = $"ChartPattern Trader loaded layout file:\r\n    {filenameOnly}";
								}
								else if ("PortColLayout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an PORTFOLIO COL LAYOUT file", "~INF~");
									// The file is copied into UserSavePath, overwriting any file
									// of the same name, unless it is already at that path
									// (compared ignoring case). The recent-file list then points
									// at the copy.
									var target = Path.Combine(MTSettings.UserSavePath, filenameEncodedOnly);
									if (!decodedFile.Equals(target, StringComparison.InvariantCultureIgnoreCase)) File.Copy(decodedFile, target, true);
									MTSettings.RecentFileAdd(MTSettings.RecentFileType.ColLayout, target);
									notifyTitle = "Portfolio Column Layout Loaded"; notifyContent = $"ChartPattern Trader loaded Layout file:\r\n    {filenameOnly}\r\nYou can select it on the Portfolio VIEW tab";
								}
								else if ("OptChainColLayout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an OPTION CHAIN COL LAYOUT file", "~INF~");
									var target = Path.Combine(MTSettings.UserSavePath, filenameEncodedOnly);
									if (!decodedFile.Equals(target, StringComparison.InvariantCultureIgnoreCase)) File.Copy(decodedFile, target, true);
									MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptChainColLayout, target);
									notifyTitle = "Option Chain Column Layout Loaded"; notifyContent = $"ChartPattern Trader loaded Column Layout file:\r\n    {filenameOnly}\r\nYou can select it on the Option Chain VIEW tab";
								}
								else if ("OptRiskLayout".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an OPTION RISK file", "~INF~");
									var target = Path.Combine(MTSettings.UserSavePath, filenameEncodedOnly);
									if (!decodedFile.Equals(target, StringComparison.InvariantCultureIgnoreCase)) File.Copy(decodedFile, target, true);
									MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, target);
									notifyTitle = "Option Risk Analysis Column Layout Loaded"; notifyContent = $"ChartPattern Trader loaded Layout file:\r\n    {filenameOnly}\r\nYou can select it on the Option Risk Analysis VIEW tab";
								}
								else if ("hChartTemplate".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an HISTORICAL CHART TEMPLATE file", "~INF~");
									var target = Path.Combine(MTSettings.UserSavePath, filenameEncodedOnly);
									if (!decodedFile.Equals(target, StringComparison.InvariantCultureIgnoreCase)) File.Copy(decodedFile, target, true);
									MTSettings.RecentFileAdd(MTSettings.RecentFileType.HistChartTemplate, target);
									notifyTitle = "Historical Chart Template Loaded"; notifyContent = $"ChartPattern Trader loaded Template file:\r\n    {filenameOnly}\r\nYou can select it on the Historical Chart's TEMPLATE tab";
								}
								else if ("iChartTemplate".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
								{
									Trace.WriteLine("PROCESS PIPE: File " + decodedFile + " is an INTRADAY CHART TEMPLATE file", "~INF~");
									var target = Path.Combine(MTSettings.UserSavePath, filenameEncodedOnly);
									if (!decodedFile.Equals(target, StringComparison.InvariantCultureIgnoreCase)) File.Copy(decodedFile, target, true);
									MTSettings.RecentFileAdd(MTSettings.RecentFileType.IntradayChartTemplate, target);
									notifyTitle = "Intraday Chart Template Loaded"; notifyContent = $"ChartPattern Trader loaded Template file:\r\n    {filenameOnly}\r\nYou can select it on the Intraday Chart's TEMPLATE tab";
								}
							}
							// The notification shows the title and text from the last matching
							// file, but any delay and stay-up time set by an earlier layout file
							// carry over. For example, a layout followed by an hChartTemplate
							// shows the template message with a 2000 ms delay and 4000 ms on
							// screen.
							void DelayNotify()
							{
								UserNotify TN = new UserNotify
								{
									Location = MTSettings.RegKeyCurrentUser.GetValue("ImportLocation", Point.Empty),
									Title = notifyTitle,
									Content = notifyContent,
									StayUpTimeMs = notifyStayUp
								};
								TN.Show();
							};
							// Files that set no title, such as exports, show no notification from
							// here.
							if (!string.IsNullOrWhiteSpace(notifyTitle))
							{
								MTDelayedAction.DelayedAction(notifyIntvl, DelayNotify, "App.ProcessPipeData - notify", default(CancellationToken), false);
							}
						}
						break;

					case "SHUTDOWN":
							if (!string.IsNullOrWhiteSpace(value))
							{
								// The password is the text after "PW=" in the value. The == true
								// test also skips shutdown when AppAccount is null or validation
								// fails.
								string tmpPW = value.SubstringAfter("PW=");
								if (MTSettings.AppAccount?.ValidateCurrentPassword(tmpPW) == true)
								{
									// Shutdown goes through AppShutdown directly rather than
									// through the action queue.
									AppShutdown("COMMANDLINE", true);
								}
							}
						break;

				}
				return false;
			}
			catch (Exception ex)
			{
				MTErrorObj.ErrorTypes et = MTErrorObj.ErrorTypes.Error;
				MTErrorObj.Severities ts = MTErrorObj.Severities.High;
				MTErrorObj.Actions ta = MTErrorObj.Actions.Log;
				// The raw pipe text goes into the error details, which records which command
				// failed.
				MTErrorObj errorObj = new MTErrorObj(et, ts, ta, details: $"ProcessPipeData: {data}", exception: ex);
				MTError.AddError(errorObj);
			}
			return false;
		}

	}
	//=========================================================

}
