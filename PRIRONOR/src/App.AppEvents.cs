/*
 * Wires the application's event handlers: automatic log uploads, data file paths, link and
 * notification clicks, trading account auto-configuration, account switching, and last-resort
 * exception handlers. UI work is mostly queued through AddAction or marshalled with
 * Program.UISend/UIPost instead of running on the raising thread. The log uploads share
 * sendLogsLock, sendLogsTask and sendLogsLastDT, so at most one upload started here is in flight
 * at once. UpdateValidatedStreamers feeds the TradableStreamers queue, and _checkTradingStreamers
 * works on the head of that queue. An account switch runs as a pair: BeforeAuthenticated tears
 * down the old user's session and AfterAuthenticated rebuilds it for the new one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class App:
		PRIRONOR.Shared.IActionQueue,
		PRIRONOR.RegWin.IMainApp
    {
		#region auto logs

		/// <summary>
		/// Handles an explicit send-logs request and always asks for the full upload, which is not
		/// subject to the backup throttle.
		/// </summary>
		private void TORREREN_SendLogs()
		{
			if (MTLogging.Level(10)) Trace.WriteLine($"LOGGING SEND LOGS request received", "~INF~");
			TORREREN_SendLogs(false);
		}

		/// <summary>
		/// Fires when a log file rolls over. It uploads only the log backup and errors, and only
		/// when the LogBackupsAutoUpload setting is on.
		/// </summary>
		private void TORREREN_LogRollover(object sender, LogRolloverEventArgs e)
		{
			if (!PRIRONOR.RScriptBase.TORREREN_SharedData.LogBackupsAutoUpload) return;
			TORREREN_SendLogs(true);
		}

		/// <summary>
		/// Sends all available information to PRIRONOR Support
		/// </summary>
		public void TORREREN_SendLogs(bool backupOnly)
		{
			// Nothing is uploaded until the app account is logged in. Both full and backup
			// requests stop here silently.
			if (!MTSettings.IsAppLoggedIn) return;
			try
			{
				// sendLogsLock guards both sendLogsTask and sendLogsLastDT. The continuation at
				// the end takes the same lock to clear the task, so the check and the assignment
				// can't interleave with it.
				lock (sendLogsLock)
				{
					// A non-null task means an upload is still running, so the new request is
					// dropped rather than queued. Only full requests log that they were ignored.
					if (sendLogsTask != null)
					{
						if (!backupOnly && MTLogging.Level(10)) Trace.WriteLine($"SEND LOGS: IGNORING SEND LOGS- Currently in process", "~INF~");
						return;
					}

					if (backupOnly)
					{
						// Backups are throttled to one per 30 seconds. For example, if the last
						// send was at t=0, a rollover at t=20 is skipped and one at t=31 goes
						// ahead.
						if (sendLogsLastDT > DateTime.UtcNow.AddSeconds(-30))
						{
							if (MTLogging.Level(10)) Trace.WriteLine($"SEND LOGS: IGNORING BACKUP - last one at {sendLogsLastDT}", "~INF~");
							return;
						}
					}
					// The timestamp is also updated for full sends. A rollover within 30 seconds
					// after a full upload therefore skips its backup.
					sendLogsLastDT = DateTime.UtcNow;

					if (MTLogging.Level(10)) Trace.WriteLine($"SEND LOGS: Sending BACKUP file STARTED", "~INF~");

					ExportContent option;
					string desc = "AUTO";
					if (backupOnly)
						option = ExportContent.LogBackup | ExportContent.Errors;
					else
					{
						// A full upload bundles settings, portfolios, layout, colour sets,
						// timeframes, logs, alerts, paintbars, shortcuts, hotkeys, user logs and
						// errors. desc labels it FULL instead of AUTO.
						option = ExportContent.UserSettings |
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
								 ExportContent.Errors;
						desc="FULL";
					}


					// The continuation runs whether the upload succeeds or fails and resets
					// sendLogsTask under the lock. That reset is what allows the next request
					// through. Exceptions from the chain are handed to LogExceptions.
					sendLogsTask = MTSendLogFile.SendAsyncHTTP(null, new StatusUpdateDummy(), 0, "auto logging", desc, option, CancellationToken.None, true).ContinueWith(ant2 =>
					{
						if (MTLogging.Level(10)) Trace.WriteLine($"SEND LOGS: Sending BACKUP file FINISHED", "~INF~");
						lock (sendLogsLock) sendLogsTask = null;
					}).LogExceptions("SEND LOGS: TASK", false);
				}
			}
			catch (Exception err)
			{
				// Failures while setting up the upload are logged at High severity and not
				// rethrown. This keeps a rollover or request handler from throwing.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, "SEND LOGS");
			}
		}


		#endregion


		#region MMF
		/// <summary>
		/// Sets the memory-mapped file path for SDATA before it opens. The path is resolved by
		/// MTSettings from the fixed name SDATA.BIN.
		/// </summary>
		private void SDATA_BeforeOpenMMF(object sender, EventArgs e)
		{
            string name = "SDATA.BIN";
            string fileName = MTSettings.GetBinFileName(name);
			SDATA.MMFFileName = fileName;
		}

		private void SNEWS_BeforeOpenSql(object sender, EventArgs e)
		{
			// The Replace turns "SNEWS.BIN" into "SNEWS.SqLite", so the news database gets a
			// SQLite file name resolved the same way as the BIN files.
			string name = "SNEWS.BIN".Replace(".BIN", ".SqLite");
			string fileName = MTSettings.GetBinFileName(name);
			SNEWS.DBFileName = fileName;
		}
		#endregion


		public bool LaunchLink(string URL)
		{
			if (string.IsNullOrWhiteSpace(URL) ||
			    (!URL.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase) &&
			     !URL.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase) &&
			     !URL.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))) return false;
			Process.Start(URL);
			return true;
		}
		/// <summary>
		/// Handles a WinForms LinkLabel click. The link is marked visited only when LinkClicked
		/// reports success.
		/// </summary>
		public void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (e.Link.LinkData == null) return;
			if (LinkClicked(sender, e.Link.LinkData.ToString())) e.Link.Visited = true;
		}

		/// <summary>
		/// Handles a C1SuperLabel click. Its HRef goes through the same LinkClicked path, but the
		/// result is ignored.
		/// </summary>
		public void LinkLabel_LinkClicked(object sender, C1SuperLabelLinkClickedEventArgs e)
		{
			LinkClicked(sender, e.HRef);
		}
		/// <summary>
		/// Dispatches link text. "HELP:" links go to the help system for the sender's form. All
		/// other text is passed to Process.Start. Returns true on success, and false for blank
		/// input or when an exception was caught and traced.
		/// </summary>
		public bool LinkClicked(object sender, string linkData)
		{
			if (string.IsNullOrWhiteSpace(linkData)) return false;
			try
			{
				// A SITELOGIN link is replaced by a fixed site address. Because that no longer
				// starts with HELP:, it falls through to Process.Start below.
				if (linkData.StartsWith("SITELOGIN"))
				{
					linkData = "https://www.vendor.example";

				}

				if (linkData.StartsWith("HELP:"))
				{
					// StartsWith already guarantees the prefix sits at index 0. The Substring
					// keeps everything after the five characters of "HELP:", so
					// "HELP:charts/intro" yields "charts/intro".
					var start = linkData.IndexOf("HELP:");
					if (start >= 0)
					{
						// The sender may be the form itself or a control on it. FindForm resolves
						// the owning form, and senderForm stays null for other senders.
						Form senderForm = sender as Form;
						if (senderForm == null && sender is Control) senderForm = (sender as Control).FindForm();
						string helpLocation = linkData.Substring(start + 5, linkData.Length - start - 5);
	                    PRIRONOR.HelpProvider.HelpSystem.Current.ProcessRequestClient(senderForm, helpLocation);
						return true;
					}
				}
				else
				{
					Process.Start(linkData);
					return true;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(MiscUtil.CleanStackTrace(e));
			}
			return false;
		}

		/// <summary>
		/// Turns a script prompt notification into a taskbar notification. All of the work is
		/// queued through AddAction, and the requestor string names the streamer and title for
		/// diagnostics.
		/// </summary>
		public void _scriptPrompt_NotifyEventHandler(Shared.ScriptPrompt.NotificationEventRec notificationRec)
		{
			AddAction(delegate ()
				{
					string streamerName = null;
					PRIRONOR.RScriptBase.SiteSettingsGeneric site = GetSite(notificationRec.StreamerID);
					// The display prefix uses the site name when the streamer ID maps to a site
					// and the raw ID otherwise. ": " is appended whenever a name is present.
					if (site != null) streamerName = site.Name; else streamerName = notificationRec.StreamerID;
					if (streamerName != null) streamerName += ": ";
					TBNotifyEventGeneral notifyEvent = new TBNotifyEventGeneral
					{
						NotifyTitle = $"CPT - {notificationRec.Title}",
						NotifyContent = $"{streamerName} {notificationRec.Message}"
					};
					// A DelayStaying of 0 keeps the notification's own default display time.
					if (notificationRec.DelayStaying != 0) notifyEvent.DelayStaying = notificationRec.DelayStaying;
					notifyEvent.Payload = notificationRec;
					// Clicking the title or content opens the record's ClickURL when LaunchLink
					// accepts it. Otherwise the dashboard opens on the Sources tab.
					notifyEvent.UserAction += (s, args) =>
						{
							switch (args.Action)
							{
								case "ContentClick":
								case "TitleClick":
									{
										var NR = args.ActionPayload as Shared.ScriptPrompt.NotificationEventRec;
										if (LaunchLink(NR?.ClickURL)) break;
										MTSettings.CurrentApp.ShowDashboard(DashboardTab.Sources);
										break;
									}
							}
						};
					// With CloseExisting and an EventID, any shown notification whose payload has
					// the same StreamerID and EventID is removed first. The new one then replaces
					// it instead of stacking.
					if (notificationRec.CloseExisting && !string.IsNullOrWhiteSpace(notificationRec.EventID))
					{
						_notifyManager.RemoveEvent(X => X.Payload != null && (X.Payload as Shared.ScriptPrompt.NotificationEventRec)?.StreamerID == notificationRec.StreamerID && (X.Payload as Shared.ScriptPrompt.NotificationEventRec)?.EventID == notificationRec.EventID);
					}
					_notifyManager.AddEvent(notifyEvent);
				}
				, requestor: "ScriptPrompt_NotifyEventHandler(StreamerID=" + notificationRec.StreamerID + ", Title=" + notificationRec.Title + ")"
			);
		}

		/// <summary>
		/// Runs on every chart settings change, whichever property changed. It copies the three
		/// indicator-selection settings into Indicator's shared fields, logging an
		/// InvalidOperationException instead of throwing.
		/// </summary>
		protected virtual void MTSettings_ChartSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				Indicator.Chart_IndSelectHighlight = MTSettings.CHART_IndSelectHighlight;
				Indicator.Chart_IndSelectColor = MTSettings.CHART_IndSelectColor;
				Indicator.Chart_IndSelectThickness = MTSettings.CHART_IndSelectThickness;
			}
			catch (System.InvalidOperationException err)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null);
			}
		}

		#region NEW CHECK TRADING

		/// <summary>
		/// Queues a streamer instance for the trading check unless it is already queued. The
		/// Contains test happens at call time, before any delay.
		/// </summary>
		public void UpdateValidatedStreamers(long streamerInstanceID, bool DelayCheck=false)
		{
			if (TradableStreamers.Contains(streamerInstanceID)) return;
			if (DelayCheck)
			{
				// With DelayCheck, a long-running task waits 2 seconds before enqueueing and
				// queueing the CheckTradingStreamers action. Any exception from it goes to
				// LogExceptions.
				Task.Factory.StartNew(() =>
				{
					Thread.Sleep(2000);
					TradableStreamers.Enqueue(streamerInstanceID);
					AddAction(ActionCommand.CheckTradingStreamers);

				}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("QUIET Update");
			}
			else
			{
				TradableStreamers.Enqueue(streamerInstanceID);
				AddAction(ActionCommand.CheckTradingStreamers);
			}
		}

		/// <summary>
		/// Processes the head of TradableStreamers. It either prompts once to set up trading for a
		/// newly logged-in account or refreshes the streamer's validated passwords. The finally
		/// block removes the head whether or not this succeeds.
		/// </summary>
		private void _checkTradingStreamers()
		{
			long streamerInstanceID = 0;
			try
			{
				bool canAutoconfigure = false;
				Streamer.Streamer streamer = null;
				bool needPrompt = false;
				string username = null;
				string SiteLoginKey = null;

				// Peek leaves the ID in the queue until the finally block. If Peek throws on an
				// empty queue, streamerInstanceID stays 0 and nothing is dequeued.
				streamerInstanceID = TradableStreamers.Peek();
				streamer = StreamSys.GetStreamer(streamerInstanceID, "CheckTradingStreamers");
				// Streamers that no longer exist or cannot trade are skipped, and the finally
				// block still dequeues them.
				if (streamer == null || !streamer.CanTrade) return;

				string siteID = streamer.StreamerID;
				// Auto-configuration is offered only when the site's trading login type equals its
				// data login type. The TRADE_PromptToAutoConfigure setting must also be on.
				if (streamer.SiteConfig.TradingLoginType == streamer.SiteConfig.LoginType) canAutoconfigure = true;
				needPrompt = canAutoconfigure && MTSettings.TRADE_PromptToAutoConfigure;

				bool wasdefault = false;
				bool accountfound = false;
				List<KeyVal> accountlist = streamer.GetAccounts(false);
				string accounthash = MTSettings.GetTradingAccountHash(accountlist);
				// The first gate is the account-list hash: if trading is already configured for
				// that set of accounts, there is no prompt.
				needPrompt = needPrompt && !MTSettings.IsTradingConfigured(siteID, accounthash, false);
				if (needPrompt)
				{
					switch (streamer.SiteConfig.LoginType)
					{
						default:
							{
								// For the default login types, the key is the streamer's username.
								// With no username it falls back to the first account ID, with
								// wasdefault set so the lookup at 324 knows the key came from the
								// list.
								if (string.IsNullOrWhiteSpace(streamer.Username))
								{
									if (accountlist != null && accountlist.Count > 0)
									{
										username = accountlist[0].K;
										wasdefault = true;
										SiteLoginKey = username;
									}
								}
								else
								{
									username = streamer.Username;
									SiteLoginKey = username;
								}

								break;
							}
						case SiteLoginType.Account:
						case SiteLoginType.UsernamePwd2:
							{
								// For Account and UsernamePwd2 logins, the key is the site
								// username. It is used only when at least one account is listed.
								if (accountlist != null && accountlist.Count > 0)
								{
									username = streamer.UserSiteInfo.Username;
									SiteLoginKey = username;
								}
								break;
							}
					}
					accountfound = MTSettings.IsTradingConfigured(siteID, SiteLoginKey, wasdefault);
					// A prompt stays needed only when a key was found and no trading config
					// matches it. For example, a blank key (no accounts) cancels the prompt.
					needPrompt = !string.IsNullOrWhiteSpace(SiteLoginKey) && !accountfound;
				}
				// Each site and key pair is prompted at most once. Once AddTradingAutoConfigPrompt
				// has recorded it, this check suppresses later prompts.
				needPrompt = needPrompt && !MTSettings.HasTradingAutoConfigPrompted(siteID, SiteLoginKey);
				if (needPrompt)
				{
					AddAction(() =>
					{
						

						#region Prompt
						DialogResult res = default(DialogResult);
							// The dialog runs synchronously on the UI thread inside a queued
							// action. The verification checkbox is reset first so an earlier
							// dialog's state can't carry over.
							Program.UISend((o) =>
							{
								#region Setup Ticket Controller
								TaskDialog.TaskDialog.VerificationChecked = false;
								res = TaskDialog.TaskDialog.MessageBox(string.Format("New {0} Account - Trading Configuration - {1}", streamer.Name, "ChartPattern Trader"),
									string.Format("First time login into your {0} account {1}.  ", streamer.Name, username),
									string.Format("You just logged into your {0} account for the first time in {1}.  Would you like to configure it for trading as well?", streamer.Name, "ChartPattern Trader"),
									null, null,
									MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true), eTaskDialogButtons.YesNo, eSysIcons.Question, eSysIcons.Question);
									// Choosing No with "do not prompt again" checked turns the
									// prompt setting off for all sites. The pair is recorded as
									// prompted whatever the answer.
									if (res == DialogResult.No && TaskDialog.TaskDialog.VerificationChecked) MTSettings.TRADE_PromptToAutoConfigure = false;
									MTSettings.AddTradingAutoConfigPrompt(siteID, SiteLoginKey);
									if (res == DialogResult.Yes)
									{
										string AccKey = null;
										// On Yes, a trading config is created. The account view
										// and ticket window open only when an account key comes
										// back.
										if (!string.IsNullOrWhiteSpace(AccKey = _configureTradingAccount(streamer)))
										{
											TradeAccountView.CreateInThread(typeof(TradeAccountView), AccKey, false);
											TradeTicketWindow.CreateInThread(typeof(PRIRONOR.Trading.TradeTicketWindow), AccKey, false);
										}
									}
								#endregion
							}, null);
			#endregion


					}, requestor: "CheckTradingStreamers(streamer.Name=" + streamer?.Name + " username=" + username + ")");
				}
				else
				{
					// When no prompt is needed, the streamer's current credentials are marked as
					// validated instead.
					streamer.UpdateValidatedPasswords();
				}
			}
			catch (Exception err)
			{
				MTErrorObj realerr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, err);
				MTError.AddError(realerr);
			}
			finally
			{
				if (streamerInstanceID != 0) TradableStreamers.Dequeue();
			}
		}

		/// <summary>
		/// Builds a trading site record from a streamer's login and adds it to
		/// MTSettings.TradeSites. Returns the first account's key, or null when the streamer lists
		/// no accounts or any step throws.
		/// </summary>
		private string _configureTradingAccount(Streamer.Streamer basedOnStreamer)
		{
			try
			{
				TradeSettingsUser Rec = new TradeSettingsUser();
				Rec.SiteID = basedOnStreamer.SiteConfig.ID;
				Rec.Name = basedOnStreamer.DefaultLoginDesc;
				Rec.SavePassword = true;
				bool removeExistingConfig = false;

				switch (basedOnStreamer.SiteConfig.LoginType)
				{
					case SiteLoginType.Account:
					case SiteLoginType.UsernamePwd2:
						{
							Rec.Username = basedOnStreamer.UserSiteInfo.Username;
							Rec.Password = basedOnStreamer.UserSiteInfo.Password;
							break;
						}
					// OAuth-style logins copy the four token fields instead of a username and
					// password. Like the default branch, they replace any existing config for the
					// site.
					case SiteLoginType.OAuth:
					case SiteLoginType.OAuth1a:
					case SiteLoginType.OAuth2:
						{
							Rec.AS = basedOnStreamer.UserSiteInfo.AS;
							Rec.AT = basedOnStreamer.UserSiteInfo.AT;
							Rec.CS = basedOnStreamer.UserSiteInfo.CS;
							Rec.CK = basedOnStreamer.UserSiteInfo.CK;
							removeExistingConfig = true;
							break;
						}
					default:
						{
							removeExistingConfig = true;
							Rec.Username = basedOnStreamer.UserSiteInfo.Username;
							Rec.Password = basedOnStreamer.UserSiteInfo.Password;
							break;
						}
				}

				List<KeyVal> accountlist = basedOnStreamer.GetAccounts(true);
				// Returning here, before TradeSites is touched, means a streamer with no accounts
				// leaves the existing configuration untouched.
				if (accountlist == null || accountlist.Count == 0) return null;

				// Each listed account becomes a TradeAccount with the ID as AccountID and the
				// value as Name. Init runs before it is added under Rec.
				foreach (KeyVal keyval in accountlist)
				{
					TradeAccount tacc = new TradeAccount(true)
					{
						AccountID = keyval.K,
						Name = keyval.V,
						Parent = Rec,
					};
					tacc.Init();
					Rec.Accounts.Add(tacc);
				}
				#region IB special

				// For this one streamer ID, only the CustomIP and CustomPort site parameters are
				// copied into the new record, and only if present.
				if (basedOnStreamer.StreamerID == "IB")
				{
					var kvp = basedOnStreamer.UserSiteInfo.SiteParams.FirstOrDefault(X => X.K == "CustomIP");
					if (kvp != null) Rec.SiteParams.Add(new KeyVal(kvp.K, kvp.V));
					kvp = basedOnStreamer.UserSiteInfo.SiteParams.FirstOrDefault(X => X.K == "CustomPort");
					if (kvp != null) Rec.SiteParams.Add(new KeyVal(kvp.K, kvp.V));
				}
				#endregion

				//if we know the new config invalidates anything legacy, remove it.
				if (removeExistingConfig) MTSettings.TradeSites.RemoveAll(X => X.SiteID == Rec.SiteID);

				// RemoveAll runs before Add, so the removal can't delete the record just built.
				// With removeExistingConfig false, both old and new records for the site remain.
				MTSettings.TradeSites.Add(Rec);
				// The first account becomes the default trade account only when none is set and
				// its key passes validation.
				if (string.IsNullOrWhiteSpace(MTSettings.DefaultTradeAccountKey) && MTSettings.ValidateAccountKey(Rec.Accounts[0].AccountKey))
					MTSettings.DefaultTradeAccountKey = Rec.Accounts[0].AccountKey;

				return Rec.Accounts[0].AccountKey;
			}
			catch (Exception err)
			{
				MTErrorObj realerr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, err);
				MTError.AddError(realerr);
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Clears news subscriptions before the account reload runs the caller's action. Returns
		/// the account's result.
		/// </summary>
		public bool ReloadWithAction(Func<bool> mainAction)
		{
			MTSettings.ClearNewsSubs();
			return MTSettings.AppAccount.ReloadWithAction(mainAction);
		}

		/// <summary>
		/// Same as ReloadWithAction but for shutdown. The action may be null.
		/// </summary>
		public bool ShutdownWithAction(Func<bool> mainAction = null)
		{
			MTSettings.ClearNewsSubs();
			return MTSettings.AppAccount.ShutdownWithAction(mainAction);
		}

		#region Events

		/// <summary>
		/// Runs before the account changes. During startup it only clears the user config. For a
		/// real switch, it tears down the old user's session in order, ending with saving settings
		/// and closing SDRAW before the config is cleared.
		/// </summary>
		private void AppAccount_BeforeAuthenticated(object sender, ValueChangedEventArgs<string> e)
		{
			AccountChangeOLDValue = MTSettings.AppAccount.Username;
			if (!InStartup)
			{
				// Re-authenticating as the same user returns early. This skips ClearUserConfig and
				// leaves InCloseOnly as it was.
				if (e.ChangedValue == MTSettings.AppAccount.Username)  return;
				InCloseOnly  = true;

				Trace.WriteLine($"**************** SWITCH USER from {AccountChangeOLDValue} to {e.ChangedValue} ****************", "~INF~");

				Trace.WriteLine($"**************** SWITCH USER: STOP API for {AccountChangeOLDValue} ****************", "~INF~");
				API_HTTPStop();

				Trace.WriteLine($"**************** SWITCH USER: STOP ALERTS for {AccountChangeOLDValue} ****************", "~INF~");
				MTSettings.Alerts.AlertManager.Stop();
				if (_notifyManager != null) NotifyManager.Clear();


				Trace.WriteLine($"**************** SWITCH USER: SAVE LAYOUT for {AccountChangeOLDValue} ****************", "~INF~");
				// The layout is saved before the windows are closed so that it still records the
				// open windows. InLayoutReload is set before they close.
				SaveLayout(true);
				InLayoutReload = true;


				Trace.WriteLine($"**************** SWITCH USER: CLOSING ALL Windows for {AccountChangeOLDValue} ****************", "~INF~");
				RWinManager.CloseAllWindows();

				Trace.WriteLine($"**************** SWITCH USER: CLOSING ALL Streamers for {AccountChangeOLDValue} ****************", "~INF~");
				StreamSys.CloseAll(true);

				Trace.WriteLine($"**************** SWITCH USER: SAVING MTSETTINGS for {AccountChangeOLDValue} ****************", "~INF~");
				// Settings are saved after the windows and streamers have closed, so the state
				// they left behind is included before ClearUserConfig discards it.
				MTSettings.Save(true);

				Trace.WriteLine($"**************** SWITCH USER: CLOSING SDRAW for {AccountChangeOLDValue} ****************", "~INF~");
				MTSettings.SDRAWClose(false);


				Trace.WriteLine($"**************** SWITCH USER: CLEARING USER CONFIG ****************", "~INF~");
			}
			MTSettings.ClearUserConfig();
			InCloseOnly = false;
		}

		public event EventHandler LayoutLoadCompleted;

		/// <summary>
		/// Runs after the account changes. The chart-day restriction and premium flag are refreshed
		/// on every call, including startup and same-user logins.
		/// </summary>
		private void AppAccount_AfterAuthenticated(object sender, ValueChangedEventArgs<string> e)
		{
			//We need to call this even if there are no changes
			ChartDataObject.NumDaysRestricted = MTSettings.ACCOUNT_RestrictNumDaysOnCharts;
			Shared.ScriptPrompt.IsPremium = MTSettings.ACCOUNT_TrialSub;
			// A restriction of 0 is passed through as 0. Otherwise one day is added, so 30 becomes
			// 31.
			Shared.ScriptPrompt.MaxDaysOnCharts = (MTSettings.ACCOUNT_RestrictNumDaysOnCharts == 0) ? 0 : MTSettings.ACCOUNT_RestrictNumDaysOnCharts + 1;
			if (InStartup) return;
			// A new value equal to the one recorded in BeforeAuthenticated counts as no switch, so
			// nothing is reloaded.
			if (e.ChangedValue == AccountChangeOLDValue) return;
			InCloseOnly  = false;
			// The value "RELOAD" keeps the trade, alert and HL alert logs. Any other user change
			// clears them before settings load.
			if (e.ChangedValue != "RELOAD")
			{
				MTSettings.TradeLogCLEAR();
				MTSettings.AlertLogCLEAR();
				MTSettings.HLAlertLogCLEAR();
			}
			Trace.WriteLine($"**************** SWITCH USER: LOADING MTSETTINGS for {e.ChangedValue} ****************", "~INF~");
			// Settings load first and the site password is set. The layout, alerts and API then
			// start from the new user's settings.
			MTSettings.Load();
			MTSettings.AppAccount.SetSitePassword("CHARTPATTERN");

			try
			{
				Trace.WriteLine($"**************** SWITCH USER: Loading Layout for {e.ChangedValue} ****************", "~INF~");
				ApplyLayout(MTSettings.LayoutConfig);
				
				
				Trace.WriteLine($"**************** SWITCH USER: START ALERTS for {e.ChangedValue} ****************", "~INF~");
				MTSettings.Alerts.AlertManager.Start();

				
				Trace.WriteLine($"**************** SWITCH USER: START API for {AccountChangeOLDValue} ****************", "~INF~");
				API_HTTPStart();
				API_WSStart();
			}
			catch (Exception err)
			{
				// A failure while restoring the session is reported as Critical with the Shutdown
				// action.
				MTErrorObj myError = new MTErrorObj(MTErrorObj.ErrorTypes.Error/*MT1006*/, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Shutdown, null, null, err, null);
				MTError.AddError(myError);
			}
		}
		#endregion
		#region App Events

		/// <summary>
		/// Central error hook. Any error carrying the Log action raises the log file size to at
		/// least DEACTIVATE_MAX_TICKS, and it never lowers it.
		/// </summary>
		private void MTError_OnError(MTErrorObj Err)
		{
			if (Err == null) return;
			if ((Err.Action & MTErrorObj.Actions.Log) == MTErrorObj.Actions.Log)
			{
				MTLogging.MaxFileSize = Math.Max(DEACTIVATE_MAX_TICKS, MTLogging.MaxFileSize);
				Trace.WriteLine($"ERROR INDICATOR DETECTED. Changing logging file size to {MTLogging.MaxFileSize}");
			}
			if ((Err.Action & MTErrorObj.Actions.ShowToUser) > 0)
			{
				// The full stack trace is traced for Critical errors, or when the Log and
				// ShowToUser flags are both set.
				if (Err.Severity == MTErrorObj.Severities.Critical || (Err.Action & (MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser)) == (MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser))
				{
					Trace.WriteLine($"ERROR FULL STACK TRACE: \r\n{MiscUtil.StackTrace}", Err.ErrType.GetEnumString());
				}
				// ShowSync errors are shown with UISend, and others with UIPost, which doesn't
				// wait.
				if ((Err.Action & MTErrorObj.Actions.ShowSync) > 0)
				{
					Program.UISend((a) =>
					{
						ShowError(Err);
					}, null);
				}
				else
				{
					Program.UIPost((a) =>
					{
						ShowError(Err);
					}, null);
				}
			}
		}

        /// <summary>
        /// Any UI-thread exception ends the process. The shutdown closes every window through its
        /// own UI thread, this one among them, so it runs on a thread of its own while this one
        /// goes on pumping; Environment.Exit(1) follows it even if it throws, and runs here if
        /// reporting throws. A ThreadAbortException during shutdown, or any exception after exit
        /// has been performed, is reported without Log or Prompt.
        /// </summary>
        public void Application_ThreadException(object sender, ThreadExceptionEventArgs ex)
        {
            bool shutdownStarted = false;
            Trace.WriteLine($"App.Application_ThreadException", "~ERR~");
            MTErrorObj.Actions action = MTErrorObj.Actions.None;
            // A ThreadAbortException during shutdown leaves the action at None. So does any
            // exception after exit has been performed.
            if (InShutdown && ex.Exception is ThreadAbortException)
            {
            }
            else if (!ExitPerformed)
            {
                action |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;   //Catch all else...
            }

            try
            {
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, action | MTErrorObj.Actions.ShowSync | MTErrorObj.Actions.Log, null, null, ex.Exception);
                MTError.AddError(err);
                new Thread(() => { try { _appShutdown(); } finally { Environment.Exit(1); } }) { Name = "APP.Shutdown" }.Start();
                // The flag is set only after the shutdown thread has started. The finally block
                // therefore exits directly only when reporting or thread creation threw.
                shutdownStarted = true;
            }
			finally
			{
				if (!shutdownStarted) Environment.Exit(1);
			}
		}

		/// <summary>
		/// Handles all the un-obserserved task exceptions.
		/// 
		/// Very Important to make sure the system shutsdown correctly...
		/// Especially when debugging remote machines...
		/// 
		/// Without this all Tasks (ontinueWiths) that throw an exception at runtime don't cause the system to shutdown as
		/// the error is thrown in an unknown thread and this surpressed.
		/// 
		/// All normal world async/wait processing is done with await which throws the exception properly into the thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Trace.WriteLine($"App.TaskScheduler_UnobservedTaskException", "~ERR~");
            MTErrorObj.Actions action = MTErrorObj.Actions.None;
            MTErrorObj.Severities severity = MTErrorObj.Severities.Critical;
            // Nothing is reported after exit, during shutdown, or when the aggregate holds
            // cancellations.
            if (ExitPerformed || InShutdown || e.Exception.HasCancels())  { }
            else if (!ExitPerformed)
            {
                bool foundException = false;
                // Disposed objects, stacks mentioning SignalR, and COM exceptions whose message
                // contains E_ABORT are reported at High severity. All others stay Critical.
                if (e.Exception.Unwrap() is ObjectDisposedException) foundException = true;
                else if (e.Exception?.StackTrace?.Contains("SignalR") ?? false) foundException = true;
                if (e.Exception.Unwrap() is COMException && (e.Exception.Unwrap().Message?.Contains("E_ABORT") ?? false)) foundException = true;

                if (foundException) severity = MTErrorObj.Severities.High; else action |= MTErrorObj.Actions.Log;   //Catch all else...

                MTErrorObj myError = new MTErrorObj(MTErrorObj.ErrorTypes.Error/*MT1006*/, severity, action | MTErrorObj.Actions.Log, null, null, e.Exception);
                MTError.AddError(myError);
            }

            // Marked observed in every branch, so the runtime's unobserved-exception policy is not
            // applied to it.
            e.SetObserved();
        }

		/// <summary>
		/// Catches all unhandlefd exceptions
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine($"App.CurrentDomain_UnhandledException: {e.ExceptionObject.ToString()}, IsTerminating={e.IsTerminating}", "~ERR~");
            MTErrorObj.Actions action = MTErrorObj.Actions.None;
            // A ThreadAbortException during shutdown leaves the action at None. Every other
            // exception gets Log and ShowToUser.
            if (InShutdown && e.ExceptionObject is ThreadAbortException) { }
            else action |= MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser;   //Catch all else...

            Trace.WriteLine($"App.CurrentDomain_UnhandledException: Environment.StrackTrace: \r\n{MiscUtil.StackTrace}", "~ERR~");
            try
            {
				MTErrorObj myError = new MTErrorObj(MTErrorObj.ErrorTypes.Error/*MT1006*/, MTErrorObj.Severities.Critical, action | MTErrorObj.Actions.ShowSync | MTErrorObj.Actions.Log, null, null, (Exception)e.ExceptionObject);
                MTError.AddError(myError);
                // On the shared UI thread (Mono) the shutdown closes the windows through this thread,
                // so it runs on a thread of its own while this one pumps again.
                if (UIThreadSyncContext.OnShared)
                {
                    new Thread(() => { try { _appShutdown(); } finally { Environment.Exit(1); } }) { Name = "APP.Shutdown" }.Start();
                    Application.Run();
                }
                else _appShutdown();
            }
			finally
			{
				// This finally block exits the process on every path, including when reporting or
				// the inline shutdown throws.
				Environment.Exit(1);
			}
        }

		public void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			// Mono raises this under its loader lock: the line is written from the thread pool, so a thread
			// that holds the log's lock and loads a class meanwhile can't deadlock with this one.
			if (MTLogging.Level(10)) { string name = args.LoadedAssembly.FullName; System.Threading.ThreadPool.QueueUserWorkItem(_ => Trace.WriteLine($"App.CurrentDomain_AssemblyLoad: {name}", "~INF~")); }
		}

		/// <summary>
		/// Activation and deactivation are only traced, for diagnostics.
		/// </summary>
		private void Application_Activated(object sender, EventArgs e)
		{
			Trace.WriteLine($"APP Activated sender={sender}", "~INF~");
		}

		private void Application_Deactivated(object sender, EventArgs e)
		{
			Trace.WriteLine($"APP Deactivated sender={sender}", "~INF~");
		}
		#endregion


		#region IMainApp implemenation

		/// <summary>
		/// Creates a window of the given type from a saved layout. Returns false for a null type,
		/// and otherwise whatever the creating call reports.
		/// </summary>
		private bool MTLayoutBase_CreateInstance(Type windowType, PRIRONOR.Config.MTLayoutBase Layout, bool CatchThreadExceptions = true)
		{
			bool success = false;
			if (windowType != null)
			{
				// Trade account views and ticket windows go through TradeWindowBase with the
				// layout cast to MTLayoutTradeBase. The cast yields null when the layout is
				// another type. All other types go through MTContentWindow.
				if (windowType == typeof(PRIRONOR.Trading.TradeAccountView) || (windowType == typeof(PRIRONOR.Trading.TradeTicketWindow)))
				{
					PRIRONOR.Trading.MTLayoutTradeBase l = Layout as PRIRONOR.Trading.MTLayoutTradeBase;
					if (MTLogging.Level(10))
					{
						if (l == null) Trace.WriteLine($"APP.CreateInstance: type={windowType}, layout is null", "~INF~");
						else Trace.WriteLine($"APP.CreateInstance: type={windowType}, ClassType={l.ClassType}, l.AccountKey={l.AccountKey}, l.InstanceID={l.InstanceID}, l.SymbolLinkColor={l.SymbolLinkColor} ", "~INF~");
					}
					success = PRIRONOR.Trading.TradeWindowBase.CreateInThread(windowType, null, true, null, l, CatchThreadExceptions:CatchThreadExceptions);
				}
				else
				{
					if (MTLogging.Level(10))
					{
						if (Layout == null) Trace.WriteLine($"APP.CreateInstance: type={windowType}, layout is null", "~INF~");
						else Trace.WriteLine($"APP.CreateInstance: type={windowType}, ClassType={Layout.ClassType}, l.Symbol={Layout.StrSymbol}, l.InstanceID={Layout.InstanceID}, l.SymbolLinkColor={Layout.SymbolLinkColor} ", "~INF~");
					}
					success = MTContentWindow.CreateInThread(windowType, null, true, null, Layout, CatchThreadExceptions: CatchThreadExceptions);
				}
				return success;
			}
			return false;
		}
		#endregion
	}
}
