/*
 * Keeps the live alert handlers built from the MTAlerts definitions and turns their triggers into
 * log entries, speech, popups, window flashes, sounds and shares. Start builds one handler for
 * each enabled definition under rootLock. Paintbar alerts are created on demand from XML through
 * delegates that the constructor assigns to PaintbarBase, and they are indexed in PBAlerts as well
 * as ActiveAlerts. Setting Started turns on a 1.5-second timer whose CheckStats pass polls every
 * handler and clears the triggers they report. Queued quote updates are drained by
 * HandeUpdatesAsync, and clicks on popup buttons come back through TaskbarNotifyEvent_UserAction,
 * which maps each button to a clear, edit, disable, delete, link, trade, chart, news or portfolio
 * action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using static PRIRONOR.Shared.TextToSpeech;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public class MTAlertManager
	{
		/// <summary>
		/// The definition collection given to the constructor; Start reads handlers from it, and it
		/// also stores triggered payloads and takes the clear calls made here.
		/// </summary>
		public readonly MTAlerts Alerts = null;

		/// <summary>
		/// Flash count passed to both FlashWindow.Flash and the taskbar icon flash in AlertTrigged.
		/// </summary>
		private const int ALERTFLASH_COUNT = 8;
		/// <summary>
		/// Exists only while Started is true; EnableAlertStatsChecking creates and disposes it
		/// under rootLock.
		/// </summary>
		private System.Threading.Timer AlertStatsTimer =null;
		/// <summary>
		/// Handlers fill this elsewhere and HandeUpdatesAsync drains it; Start and Stop clear it so
		/// records from an earlier run are never processed.
		/// </summary>
		public BufferQueue<MTAlertQueRec> UpdateQueue = new BufferQueue<MTAlertQueRec>(30, true);

		/// <summary>
		/// Write through the Started property instead, so the stats timer is created or disposed
		/// along with the flag.
		/// </summary>
		private bool _started = false; //DO NOT SET!
		private bool _enabled = true;
		/// <summary>
		/// A 0/1 flag swapped with Interlocked in CheckStats, so a timer tick that overlaps a
		/// running pass returns at once instead of waiting on rootLock.
		/// </summary>
		private int InCheckStats = 0;

		/// <summary>
		/// Every running handler, paintbar handlers included; Stop, CheckStats and the ID lookups
		/// all walk this list.
		/// </summary>
		private readonly List<MTAlertHandler> ActiveAlerts = new List<MTAlertHandler>();
		/// <summary>
		/// A secondary index over the paintbar handlers that are also in ActiveAlerts; instance
		/// 1234 with alert index 2 gives the key "1234:2".
		/// </summary>
		private readonly Dictionary<string, MTAlertHandlerPaintbar> PBAlerts = new Dictionary<string, MTAlertHandlerPaintbar>(); // KEY= InstanceID ":" AlertIndex

		/// <summary>
		/// Set by GetSessionInfo and reused by SaveSessionInfo as the target file.
		/// </summary>
		string _sessionInfoFileName = null;
		public MTAlertSessions _alertSessions=null;
		/// <summary>
		/// Guards ActiveAlerts, PBAlerts, AlertStatsTimer and changes to Enabled; Monitor locks are
		/// reentrant, so a nested lock from a method called while holding it does not block.
		/// </summary>
		private readonly object rootLock = new object();



		/// <summary>
		/// Every HandeUpdatesAsync call hands its drain action to this object.
		/// </summary>
		private MTDelayedAction DelayedUpdateHandler = new MTDelayedAction(0, "MTAlertHandler", "AlertHandlerRestart");

		/// <summary>
		/// PaintbarBase receives these hooks through its type rather than an instance, so paintbar
		/// alert calls reach the manager that was constructed most recently.
		/// </summary>
		public MTAlertManager(MTAlerts mainAlerts)
		{
			Alerts = mainAlerts;

			PaintbarBase.PBAlertStop = PBAlertStop;
			PaintbarBase.PBAlertTrigger = PBAlertTrigger;
			PaintbarBase.PBExecuteHotkey = PBExecuteHotkey;
		}

		/// <summary>
		/// Ignores parents that are not chart windows; the closed or disposed test is repeated
		/// inside the posted action because the window can close before the UI thread runs it.
		/// </summary>
		private void PBExecuteHotkey(object ParentWindow, string HotkeyID, HotkeyPassedVars PassedVars)
		{
			if (ParentWindow is ChartWindow)
			{
				ChartWindow W = ParentWindow as ChartWindow;
				if (W.IsClosed || W.IsDisposed) return;
				W.UIPost(a =>
				{
					if (W.IsClosed || W.IsDisposed) return;

					W.ExecuteHotkey(HotkeyID, PassedVars);
				});
			}
		}

		/// <summary>
		/// Returns false when alerts are not started or no handler could be found or built;
		/// otherwise the paintbar handler decides whether the trigger counts.
		/// </summary>
		private bool PBAlertTrigger(PaintbarBase paintbar, int alertIndex, ref string alertXML, string alertMessage)
		{
			if (!Started) return false;

			MTAlertHandlerPaintbar AH = PBAlertStart(paintbar.PaintbarInstanceID, alertIndex, ref alertXML);
			if (AH == null) return false;

			return AH.AlertTriggered(paintbar, alertIndex, alertMessage);
		}

		private MTAlertHandlerPaintbar PBAlertStart(long PBInstanceID, int alertIndex, ref string alertXML)
		{
			// An instance ID of zero or blank XML never gets a handler.
			if (!Started || PBInstanceID == 0L || string.IsNullOrWhiteSpace(alertXML)) return null;

			MTAlertHandlerPaintbar AH = null;

			if (!Enabled) return null;

			// The XML hash tells a changed definition from an unchanged one: the same key with the
			// same hash reuses the handler, and a different hash replaces it.
			int xmlhash = alertXML.GetHashCode();
			string AHKEY = $"{PBInstanceID}:{alertIndex}";

			// The first lookup is short; deserialization runs outside the lock.
			lock (rootLock)
			{
				if (PBAlerts.TryGetValue(AHKEY, out AH))
				{
					if (AH.PBDefHash == xmlhash) return AH;
				}
			}

			// AH is non-null here only when the key exists with a different hash, so the old
			// handler is stopped and deleted before the new one is built.
			if (AH!=null)
			{
				// With andDelete true this removes the PBAlerts entry, clears its triggers and
				// stops the matching handlers by definition ID.
				PBAlertStop(PBInstanceID, alertIndex, true, true);
			}

			if(MTLogging.Level(10)) Trace.WriteLine($"MTAlertManager - Starting PAINTBAR ALERT for {AHKEY}", "~INF~");

			// A definition that cannot be deserialized gets no handler.
			var alertDef = Serializer.Deserialize<MTAlertPaintbar>(alertXML, false);
			
			if(alertDef==null) return null;

			alertDef.ID = null;

			lock (rootLock)
			{
				// Another thread may have added the same key between the two locks; its handler is
				// returned and the freshly parsed definition is dropped.
				if (PBAlerts.TryGetValue(AHKEY, out AH)) return AH;

				AH = CreateHandler(alertDef) as MTAlertHandlerPaintbar;

				if (AH != null)
				{ 
					// Taken from the same string as xmlhash, so the stored value equals it.
					AH.PBDefHash = alertXML.GetHashCode();
					// Adding to ActiveAlerts as well lets Stop() and CheckStats reach paintbar
					// handlers.
					ActiveAlerts.Add(AH);
					PBAlerts.Add(AHKEY, AH);
				}

			}

			return AH;

		}
		/// <summary>
		/// With AlertIndex null every entry for the instance goes; the prefix for 1234 is "1234:",
		/// which matches "1234:0" and "1234:1" but not "12345:0" because the colon follows the
		/// digits.
		/// </summary>
		public void PBAlertStop(long PBInstanceID, int? AlertIndex = null, bool andDelete = false,bool log=true)
		{
			if(log) if (MTLogging.Level(10)) Trace.WriteLine($"MTAlertManager - Stopping PAINTBAR ALERT {PBInstanceID}", "~INF~");

			string AlertID = null;
			List<KeyVal> kvstop = new List<KeyVal>();
			lock (rootLock)
			{
				// When alerts are not started, nothing is removed and no triggers are cleared.
				if (!Started) return;

				if(AlertIndex == null)
				{
					string searchKey = $"{PBInstanceID}:";
					var Rlist = PBAlerts.Keys.Where(val => val.StartsWith(searchKey)).ToList();
					foreach(var rk in Rlist)
					{
						MTAlertHandlerPaintbar AH = PBAlerts[rk];
						PBAlerts.Remove(rk);
						// Triggered paintbar entries are keyed "PB:" plus the PBAlerts key, which
						// is what the clear call after the lock needs.
						kvstop.Add(new KeyVal(AH.AlertDef.ID, $"PB:{rk}"));
						AlertID=AH.AlertDef.ID;
					}
				}
				else
				{
					string AHKEY = $"{PBInstanceID}:{AlertIndex}";

					MTAlertHandlerPaintbar AH = null;
					if (!PBAlerts.TryGetValue(AHKEY, out AH)) return;

					PBAlerts.Remove(AHKEY);
					kvstop.Add(new KeyVal(AH.AlertDef.ID, $"PB:{AHKEY}"));
					AlertID = AH.AlertDef.ID;
				}

			}

			// Trigger clearing runs after rootLock is released.
			foreach (var kv in kvstop)
			{
				Alerts.TriggeredAlertClear(kv.K, kv.V);
			}

			if (andDelete) Stop(AlertID);

		}

		/// <summary>
		/// Builds the handler set from the current definitions; the trendline cleanup and the
		/// handler creation both happen inside rootLock.
		/// </summary>
		public void Start()
		{
			if (MTLogging.Level(10)) Trace.WriteLine("MTAlertManager - Starting ALERTS", "~INF~");

			lock (rootLock)
			{
				// Disabled or already running: nothing changes.
				if (!Enabled || Started)
				{
					if (MTLogging.Level(10)) Trace.WriteLine("MTAlertManager - Starting ALERTS - ALREADY STARTED. SKIPPING", "~INF~");
					return; //Already Started
				}

				// Drops quote records queued before this run.
				UpdateQueue.Clear();

				try
				{
					// Orphaned trendlines are only generated when drawing settings exist; a
					// failure is logged and startup continues.
					SDraw CURSDRAW = MTSettings.SDRAW;
					if(CURSDRAW != null) Alerts.GenerateOrphanedTrendlines();
				}
				catch(Exception e)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, $"{nameof(MTAlertManager)}.{nameof(Start)} - Orphaned Trendline Errors");
				}

				// Works on a snapshot list so the later RemoveAll does not touch Alerts itself.
				var TempList = Alerts.ToList();

				//Cleanup Any Old Trendlines
				var TrendlinesKeep = TempList
					.Cast<MTAlertBase>()
					.Where(A => (A.AlertCategory & MTAlertCategory.Trendline) != 0)
					.OrderBy(A => A.ID).Select(A => A.ID).ToList();
				// The sorted trendline IDs go by ref to the drawing store under its own lock, so
				// drawings whose IDs are not in the list can be removed.
				lock (MTSettings.SDRAWLock)
				{
					var CURSDRAW = MTSettings.SDRAW;
					CURSDRAW?.RemoveOrphanedTrendlines(ref TrendlinesKeep);
				}

				// Disabled definitions are dropped only after TrendlinesKeep was built, so a
				// disabled trendline alert still keeps its drawing.
				TempList.RemoveAll(X => !X.Enabled);

				ActiveAlerts.Clear();
				PBAlerts.Clear();
				foreach (var A in TempList)
				{
					// CreateHandler returns null for types with no handler, for moving alerts with
					// a MainValue of 0 and on exceptions; those definitions are skipped.
					var x = CreateHandler(A);
					if(x != null)
					{
						ActiveAlerts.Add(x);
						if (MTLogging.Level(10)) Trace.WriteLine($"MTAlertManager - Starting ALERT.1 {A.ID} : {A.GetDebugDesc()}", "~INF~");
					}
				}

				// Setting Started starts the stats timer, and the property's nested lock on
				// rootLock succeeds because it is reentrant.
				Started = true;
			}
		}

		/// <summary>
		/// Adds one handler while running; a definition whose ID already has a handler is ignored.
		/// </summary>
		public void Start(MTAlertBase alertDef)
		{
			// Started and the definition are checked before locking, and Enabled is checked again
			// inside the lock.
			if (!(Started && alertDef != null) || !alertDef.Enabled) return;
			if (MTLogging.Level(10)) Trace.WriteLine($"MTAlertManager - Starting ALERT.2 {alertDef.ID} : {alertDef.GetDebugDesc()}", "~INF~");

			lock (rootLock)
			{
				if (!Enabled) return;

				if (ActiveAlerts.Exists(X => X.AlertDef.ID == alertDef.ID)) return; // DUPLICATE

				var x = CreateHandler(alertDef);
				if(x != null) ActiveAlerts.Add(x);

			}
		}

		/// <summary>
		/// Stops and forgets every handler, switches off the stats timer through Started, then
		/// clears all triggered entries after the lock is released.
		/// </summary>
		public void Stop()
		{
			if (MTLogging.Level(10)) Trace.WriteLine("MTAlertManager - Stopping ALERTS", "~INF~");

			lock (rootLock)
			{
				if (!Started) return;

				foreach (var A in ActiveAlerts)
				{
					A.Stop();
				}

				ActiveAlerts.Clear();
				PBAlerts.Clear();

				Started = false;
				
				UpdateQueue.Clear();
			}

			Alerts.TriggeredAlertClearAll(false);
		}

		public bool Stop(MTAlertBase alertDef)
		{
			if (alertDef == null) return false;

			return Stop(alertDef.ID);
		}

		/// <summary>
		/// Stops and removes every handler with this definition ID and drops its triggered entries;
		/// returns true when at least one was found. PBAlertStop removes the PBAlerts entry before
		/// calling this.
		/// </summary>
		public bool Stop (string alertDefID)
		{
			if (MTLogging.Level(10)) Trace.WriteLine(string.Format("MTAlertManager - Stopping ALERT {0}", alertDefID), "~INF~");

			lock (rootLock)
			{
				if (!Started) return false;

				var x = ActiveAlerts.FindAll(X => X.AlertDef.ID == alertDefID).ToList();

				foreach (var A in x)
				{
					A.Stop();
					ActiveAlerts.Remove(A);
					Alerts.TriggeredAlertRemove(A.AlertDef.ID);
				}

				return x.Count > 0;
			}
		}

		#region AlertStats

		/// <summary>
		/// Stuff that needs to happen when the "Started" value gets changed.
		/// </summary>
		/// <param name="value"></param>
		private void EnableAlertStatsChecking(bool value)
		{
			// Timer callbacks that were already queued can still run after Dispose, which is why
			// CheckStats tests Started again.
			lock (rootLock)
			{
				if (value)
				{
					if (AlertStatsTimer != null)
						return;
					// The first tick comes 1500 ms after creation and then every 1500 ms; a second
					// enable while a timer exists does nothing.
					AlertStatsTimer = new System.Threading.Timer(AlertStatsCheckingCallback, null, 1500, 1500);
				}
				else
				{
					if (AlertStatsTimer != null)
					{
						AlertStatsTimer.Dispose();
						AlertStatsTimer = null;
					}
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread for each timer tick.
		/// </summary>
		public virtual void AlertStatsCheckingCallback(Object state)
		{
		   CheckStats();
		}

		/// <summary>
		/// Only the first handler with the ID is updated; exceptions are logged and not rethrown.
		/// </summary>
		public void UpdateAlertStats(string alertDefID)
		{
			try
			{
				lock (rootLock)
				{
					var A = ActiveAlerts.FirstOrDefault(X => X.AlertDef.ID == alertDefID);
					if (A == null) return;

					A.UpdateAlertStats();
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
			}
		}

		#endregion

		/// <summary>
		/// Maps the alert type to a handler class and starts it. Column, Custom and unlisted types
		/// get no handler. Trendline and Fib types share the trendline handler, and Paintbar and
		/// Scan share the paintbar handler. Returns null when no handler was made or an exception
		/// was raised.
		/// </summary>
		private MTAlertHandler CreateHandler(MTAlertBase alertDef)
		{
			try
			{
				if (alertDef == null) return null;

				MTAlertHandler AH = null;

				switch (alertDef.AlertType)
				{
					case MTAlertType.PivotPointUp:
					case MTAlertType.PivotPointDown:
					case MTAlertType.PivotPointUpDown:
						AH = new MTAlertHandlerPivotPoint(this, alertDef);
						break;

					case MTAlertType.PriceUp:
					case MTAlertType.PriceDown:
					case MTAlertType.PriceUpDown:
						AH = new MTAlertHandlerPrice(this, alertDef);
						break;

					case MTAlertType.CrossingUp:
					case MTAlertType.CrossingDown:
					case MTAlertType.CrossingUpDown:
						AH = new MTAlertHandlerCross(this, alertDef);
						break;

					case MTAlertType.CrossingUpRangePercent:
					case MTAlertType.CrossingDownRangePercent:
					case MTAlertType.CrossingUpDownRangePercent:
						AH = new MTAlertHandlerCrossRange(this, alertDef);
						break;

					case MTAlertType.MovingUp:
					case MTAlertType.MovingDown:
					case MTAlertType.MovingUpDown:
						// A moving alert with a MainValue of 0 gets no handler and is logged as
						// not created.
						if (alertDef.MainValue != 0)
						{
							AH = new MTAlertHandlerMoving(this, alertDef);
						}
						break;

					case MTAlertType.MovingUpPT:
					case MTAlertType.MovingDownPT:
					case MTAlertType.MovingUpDownPT:
						if (alertDef.MainValue != 0)
						{
							AH = new MTAlertHandlerMoving(this, alertDef);
						}
						break;

					case MTAlertType.NewHigh:
					case MTAlertType.NewLow:
					case MTAlertType.NewHighLow:
						AH = new MTAlertHandlerHiLo(this, alertDef);
						break;

					case MTAlertType.NewHigh52:
					case MTAlertType.NewLow52:
					case MTAlertType.NewHighLow52:
						AH = new MTAlertHandlerHiLo(this, alertDef);
						break;

					case MTAlertType.TrailingStopUp:
					case MTAlertType.TrailingStopDown:
					case MTAlertType.TrailingStopUpDown:
						AH = new MTAlertHandlerTStop(this, alertDef);
						break;

					case MTAlertType.TradeSize:
						AH = new MTAlertHandlerTradeSize(this, alertDef);
						break;

					case MTAlertType.TrendlineUp:
					case MTAlertType.TrendlineDown:
					case MTAlertType.TrendlineUpDown:
						// The cast yields null when the definition is not an MTAlertTrendline, and
						// that null is what the handler receives.
						AH = new MTAlertHandlerTrendline(this, alertDef as MTAlertTrendline);
						break;

					case MTAlertType.TradeFillFull:
					case MTAlertType.TradeFillPartial:
					case MTAlertType.TradeFill:
						AH = new MTAlertHandlerTradeFills(this, alertDef);
						break;

					case MTAlertType.News:
						AH = new MTAlertHandlerNews(this, alertDef);
						break;

					case MTAlertType.Volume:
						AH = new MTAlertHandlerVolume(this, alertDef);
						break;

					case MTAlertType.VolumeInc:
						AH = new MTAlertHandlerVolumeInc(this, alertDef);
						break;

					case MTAlertType.Column:
						break;

					case MTAlertType.Custom:
						break;

					case MTAlertType.FibRetracementUp:
					case MTAlertType.FibRetracementDown:
					case MTAlertType.FibRetracementUpDown:
					case MTAlertType.FibExpansionUp:
					case MTAlertType.FibExpansionDown:
					case MTAlertType.FibExpansionUpDown:
						AH = new MTAlertHandlerTrendline(this, alertDef as MTAlertTrendline);
						break;

					case MTAlertType.Reminder:
						AH = new MTAlertHandlerReminder(this, alertDef);
						break;

					case MTAlertType.Paintbar:
						AH = new MTAlertHandlerPaintbar(this, alertDef);
						break;
					case MTAlertType.Scan:
						AH = new MTAlertHandlerPaintbar(this, alertDef);
						break;
					default:
						break;

				}

				if (AH == null)
				{
					if(MTLogging.Level(10)) Trace.WriteLine(string.Format("ALERT MANAGER: Alert Handler NOT Created: ID={0}, AlertCategory={1}, AlertType={2}, alertDef.Desc={3}", alertDef.ID, alertDef.AlertCategory, alertDef.AlertType, alertDef.Desc));
					return null;
				}

				// The handler is started before the caller adds it to ActiveAlerts, while the
				// caller still holds rootLock.
				AH.Start();

				return AH;

			}
			catch (Exception ex)
			{
				// alertDef is non-null here because the null case returns before anything can
				// throw.
				StringBuilder extraMsg = new StringBuilder();
				extraMsg.AppendFormat("Alert Info: ID={0}, internalSymbols={1}, AlertType={2}, AlertCategory={3}", alertDef.ID, alertDef.internalSymbols, alertDef.AlertType, alertDef.AlertCategory);
				if (alertDef is MTAlertTrendline)
				{
					extraMsg.AppendFormat("LineID={0}, ChartWindowStoredID={1}, TimeframeID={2}, ExtendedHours={3}", (alertDef as MTAlertTrendline).LineID, (alertDef as MTAlertTrendline).ChartWindowStoredID, (alertDef as MTAlertTrendline).TimeframeID, (alertDef as MTAlertTrendline).ExtendedHours);
				}

				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, extraMsg.ToString());
				return null;
			}
		}

		/// <summary>
		/// Each assignment also enables or disables the stats timer to match.
		/// </summary>
		public bool Started { get { return _started; } set { _started = value; EnableAlertStatsChecking(_started); } }
		/// <summary>
		/// Changing the value under rootLock stops or starts the whole manager; assigning the
		/// current value does nothing.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				lock (rootLock)
				{
					if (_enabled == value) return;

					// _enabled must change before Start is called, because Start returns early
					// while Enabled is false.
					_enabled = value;
					if (!_enabled && Started) Stop();
					else if (_enabled && !Started) Start();
				}
			}
		}



		// FUNCTIONS ==========================================================================================================================

		private void CheckStats()
		{
			// Runs on each timer tick: asks every handler for trigger keys to clear, clears them,
			// then removes expired alerts; every exception is logged here.
			try
			{
				if (!Enabled || !Started) return;

				//Prevent Re-Entrant
				if (Interlocked.Exchange(ref InCheckStats, 1) != 0) return;

				// The finally block resets the flag so the next tick runs even when this pass
				// throws.
				try
				{
					List<KeyValuePair<string, string>> alertsToClear = null;
					lock (rootLock)
					{
						foreach (var H in ActiveAlerts)
						{
							// Each handler is wrapped separately, so one failure does not skip the
							// handlers after it.
							try
							{
								var K = H.CheckStats();
								if (K != null)
								{
									// The first list a handler returns becomes the accumulator,
									// and later lists are appended to it.
									if (alertsToClear == null) alertsToClear = K;
									else alertsToClear.AddRange(K);
								}

							}
							catch (Exception ex)
							{
								MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
							}
						}

					}

					// Clearing happens after rootLock is released.
					if (alertsToClear != null)
					{
						foreach (var K in alertsToClear)
						{
							Alerts.TriggeredAlertClear(K.Key, K.Value);
						}
					}

					MTSettings.Alerts.RemoveExpiredAlerts();
				}
				finally
				{
					Interlocked.Exchange(ref InCheckStats, 0);
				}

			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
			}
		}

		/// <summary>
		/// Forwards a handler's stop-price change to the definition collection.
		/// </summary>
		public void AlertStopPriceChanged(string alertID, string symbol, double stopPrice)
		{
			Alerts.OnAlertStopChanged(alertID, symbol, stopPrice);
		}
		
		private static void SpeakTrigger(MTAlertHandler handler, AlertTriggerPayload payload)
		{
			// Uses the GetTriggeredDesc variant with the second argument true, and the rate, voice
			// and overlap settings come from the definition.
			string description2 = handler.AlertDef.GetTriggeredDesc(payload, true);

			var ActiveItem = new TTSItem();
			ActiveItem.Overlap = handler.AlertDef.Notify_SoundOverlaps;
			ActiveItem.Speed = handler.AlertDef.SpeechRate;
			ActiveItem.Voice = handler.AlertDef.SpeechVoice;
			ActiveItem.Text = description2;
			TextToSpeech.Queue(ActiveItem);
		}

		/// <summary>
		/// Records a trigger and fires the notifications the definition asks for, in this order:
		/// log, speech, popup, flash, custom sound, share. Returns false only when the handler
		/// rejects the trigger key; a silent call records the trigger without notifying.
		/// </summary>
		public bool AlertTrigged(MTAlertHandler handler, AlertTriggerPayload payload, bool silent = false, DateTime triggerDT = default(DateTime))
		{
			// A default triggerDT becomes the synced UTC time, which is then stored in both the
			// payload and the log record.
			if (triggerDT == default(DateTime)) triggerDT = MTSettings.UtcNowSynced; // Time trigger happened - So forms will all always show same time
			
			if (payload.AlertDef == null) payload.AlertDef = handler.AlertDef;
			if (payload.TriggerDT == DateTime.MinValue) payload.TriggerDT = triggerDT;

			// When this returns false nothing is recorded or shown.
			if (!handler.SetTriggered(payload.Key, true)) return false; // Do not log to SDK etc....

			if (MTLogging.Level(10))	if (!handler.AlertDef.IsNotifyImmediateClear) Trace.WriteLine($"ALERT MANAGER ALERT TRIGGERED BY: {handler.GetType()}, AlertID={handler.AlertDef.ID}, HandlerID={handler.AlertID}, TRIGGERED: Alert={handler.AlertDef.Desc}, Symbol={payload.SymbolStr}, AlertType={payload.AlertType}, NotifyFlags=\"{handler.AlertDef.NotifyFlags}\", Payload={payload}");

			// The existing payload is looked up before the add, so an already shown popup can be
			// found and updated when no new popup is launched.
			var existingPayload = Alerts.TriggeredAlertFirstOrDefault(payload);
			bool LaunchPopup = Alerts.TriggeredAlertAdd(payload);

			// The handler state and the triggered collection are already updated at this point;
			// only the notifications are skipped.
			if (silent) return true;

			string description = handler.AlertDef.GetTriggeredDesc(payload);

			if (!handler.AlertDef.Notify_OmitLog)
			{
				Alerts.AlertLog.AddItem(new MTAlertLogRec()
				{
					Symbol = payload.Symbol,
					AlertType = payload.AlertType,
					HighlightColor = (Color)payload.NotifyColor,
					TriggerValue = payload.TriggerValue,
					Desc = description,
					LogDT = triggerDT,
					NewsItemID = payload.NewsItemID
				});

			}

			// Spoken in a method of its own: TTSItem needs System.Speech, which Mono lacks, and
			// loading it while compiling this method would stop every trigger there.
			if (handler.AlertDef.Notify_Speech && !MTSettings.GlobalSoundMuted)
				SpeakTrigger(handler, payload);

			// With no symbol the popup offers Clear, Edit, Disable and Delete; with a symbol every
			// bit of the low byte is set.
			if (handler.AlertDef.Notify_PopupWindow)
			{
				var notifyAction = new TBNotifyEventAlert()
				{
					Payload = payload,
					NotifyContent = description,
					Symbol = payload.Symbol == null ? null : payload.SymbolStr,
					AlertButtons = AlertButtonEnum.Clear | AlertButtonEnum.Edit | AlertButtonEnum.Disable | AlertButtonEnum.Delete
				};
				if (payload.Symbol == null) notifyAction.NotifyTitle = $"ALERT";
				else
				{
					notifyAction.NotifyTitle = $"ALERT for {payload.Symbol.DisplaySymbol}";
					notifyAction.AlertButtons = (AlertButtonEnum)255;
				}

				// Only one portfolio button is added: a scanner port ID comes first, then the
				// Portfolio category, and otherwise a single symbol gets the list button.
				if (!string.IsNullOrWhiteSpace(((payload as AlertTriggerPayloadPB)?.Scan as ScanOne)?.PortID)) notifyAction.AlertButtons |= AlertButtonEnum.OpenPort ; // Scanner DAILY
				else if(handler.AlertDef.AlertCategory == MTAlertCategory.Portfolio) notifyAction.AlertButtons |= AlertButtonEnum.OpenPort; // Main Portfolio Pad
				else if(payload.Symbol!=null) notifyAction.AlertButtons |= AlertButtonEnum.OpenPortList; //Not Portfolio & Single Symbol

				// A new popup subscribes the click handler; otherwise an existing popup for the
				// same payload is updated, and if none is found nothing is shown.
				if (LaunchPopup)
				{
					notifyAction.UserAction += TaskbarNotifyEvent_UserAction;
					MTSettings.CurrentApp.NotifyManager.AddEvent(notifyAction);
				}
				else
				{
					var N = MTSettings.CurrentApp.NotifyManager.FindEvent(X => X.Payload!=null && X.Payload.Equals(existingPayload)) ;
					if (N != null) MTSettings.CurrentApp.NotifyManager.UpdateEvent(N, notifyAction) ;
				}

			}

			// With separate icons for child windows and no minimize-all in progress, a chart
			// paintbar payload flashes its chart and a trendline alert flashes its first chart; in
			// all other cases the taskbar icon flashes.
			if (handler.AlertDef.Notify_FlashWindow)
			{
				bool FlashedScanWindow = false;
				if (MTSettings.SeparateIconForChildWindowsGET && !MTSettings.CurrentApp.InMinimizeAll) // Flash Appropriate Window
				{
					// A paintbar payload with no scan came from a chart, matched here by its
					// StoredID.
					if(payload is AlertTriggerPayloadPB && (payload as AlertTriggerPayloadPB).Scan == null)
					{ 
						var win = MTSettings.CurrentApp.RWinManager.GetRegWindow(arg => arg.Win is ChartWindow && !arg.Win.IsClosed && !arg.Win.IsDisposed && (arg.Win as ChartWindow).StoredID == (payload as AlertTriggerPayloadPB).ChartStoredID);

						if (win != null && win.IsShown && !win.Win.IsDisposed && !win.Win.IsClosed)
						{
							FlashedScanWindow = true;
							// The flash runs on the window's UI thread and checks again, because
							// the window can close before the post runs.
							win.Win.UIPost(a =>
							{
								if (win.IsShown && !win.Win.IsDisposed && !win.Win.IsClosed) FlashWindow.Flash(win.Win, ALERTFLASH_COUNT);
							});
						}
					}
					else if(handler.AlertDef is MTAlertTrendline)
					{
						var chartWin = (handler.AlertDef as MTAlertTrendline).FindFirstChart();
						if(chartWin!=null && !chartWin.IsDisposed && !chartWin.IsClosed)
						{
							FlashedScanWindow = true;
							chartWin.UIPost(a =>
							{
								if (!chartWin.IsDisposed && !chartWin.IsClosed) FlashWindow.Flash(chartWin, ALERTFLASH_COUNT);
							});
						}

					}
				}

				// FlashedScanWindow is true whenever either branch posted a window flash, not only
				// for scans.
				if(!FlashedScanWindow && MTSettings.CurrentApp.Logo != null) MTSettings.CurrentApp.Logo.FlashTaskbarIcon(ALERTFLASH_COUNT);
			}

			if (handler.AlertDef.Notify_AudioCust)
			{
				string filePath = payload.NotifyAudioCustPath;

				if (MTLogging.Level(10)) Trace.WriteLine(string.Format("ALERT NOTIFICATION SOUND : AlertID={0}, filePath={1}, Exists={2}, GlobalSoundMuted={3} GlobalSoundVolume={4}", handler.AlertDef.ID, filePath, File.Exists(filePath), MTSettings.GlobalSoundMuted, MTSettings.GlobalSoundVolume));

				// The sound ID is stored on the payload only when a sound is actually played.
				if (!MTSettings.GlobalSoundMuted)
				{
					payload.TriggeredSoundID = Sounds.PlayAndForget(filePath, (MTSettings.GlobalSoundMuted ? 0 : MTSettings.GlobalSoundVolume), 10000, logPlayStart: MTLogging.Level(10));
				}
			}

			// Sharing runs on a copy of AlertShare; for Email and Text with a SendAccount, the
			// password comes from the share site whose SiteID matches the mail server settings for
			// the app account.
			if (handler.AlertDef.Notify_Share && handler.AlertDef.AlertShare != null)
			{
				var sa = handler.AlertDef.AlertShare.Copy();
				switch (sa.ShareType)
				{
					case ShareTypes.Email:
					case ShareTypes.Text:

						if (!string.IsNullOrWhiteSpace(sa.SendAccount))
						{
							var serverSettings = EmailServerSettings.GetEmailSettingsForAddress(MTSettings.AppAccount.Username);
							// FirstOrDefault returns a default pair with a null Value when no site
							// matches, which the next test handles.
							var smtpUser = MTSettings.ShareSites.FirstOrDefault((X => X.Value.SiteID == serverSettings?.ID));
							if (smtpUser.Value != null) sa.EmailPassword = smtpUser.Value.Password;
						}

						break;
				}

				// The subject is expanded against this payload just before the share is processed.
				sa.TextSubject = handler.AlertDef.ExpandCustStr(payload, sa.TextSubject);
				ShareSelector.ProcessShare(sa, payload);
			}



			return true;
		}

		/// <summary>
		/// Only writes a high/low log record with the symbol's counters; there is no SetTriggered
		/// call, no notification, and it always returns true.
		/// </summary>
		public bool AlertTriggedHighLow(MTAlertHandler handler, AlertTriggerPayload payload, SymbolData symData, DateTime triggerDT = default(DateTime))
		{
			if (triggerDT == default(DateTime)) triggerDT = MTSettings.UtcNowSynced; // Time trigger happened - So forms will all always show same time
			
			if (payload.AlertDef == null) payload.AlertDef = handler.AlertDef;
			if (payload.TriggerDT == DateTime.MinValue) payload.TriggerDT = triggerDT;

			Alerts.HLAlertLog.AddItem(new HLAlertLogRec()
			{
				Symbol = payload.SymbolStr,
				AlertType = payload.AlertType,
				TriggerValue = payload.TriggerValue,
				HighLowCount = symData.HighLowCount,
				HighTotalCount = symData.HighTotalCount,
				LowTotalCount = symData.LowTotalCount,
				HighLowCountRepeat = symData.HighLowCountRepeat,
				HighTotalCountRepeat = symData.HighTotalCountRepeat,
				LowTotalCountRepeat = symData.LowTotalCountRepeat,
                LogDT = triggerDT
			}, false, false, true);

			return true;
		}

		/// <summary>
		/// Handles popup clicks. A button name decodes to its enum value. A title or content click
		/// opens the news item, then falls back to the symbol's news window, and without a news ID
		/// it becomes OpenCHART. Any other unknown action is ignored.
		/// </summary>
		void TaskbarNotifyEvent_UserAction(object sender, TBNotifyEventArgs e)
		{
			AlertTriggerPayload AlertTP = null;

			try
			{
				var PE = sender as TBNotifyEventAlert;
				if (PE != null && PE.Payload is AlertTriggerPayload)
				{
					AlertTP = (AlertTriggerPayload)PE.Payload;
				}

				// Invalid or missing payloads are traced and ignored.
				if (AlertTP == null || !AlertTP.IsValid)
				{
					Trace.WriteLine($"ALERT NOTIFICATION POPUP ACTION PROBLEM - NULL Payload: e.Action={e.Action}, e.ActionPayload={e.ActionPayload}, sender={sender}");
					return;
				}

				if (MTLogging.Level(10)) Trace.WriteLine($"ALERT NOTIFICATION POPUP ACTION: {AlertTP.AlertType}, ID={AlertTP.AlertDef.ID}, TRIGGERED: Alert={AlertTP.AlertDef.Desc}, Symbol={AlertTP.SymbolStr}, e={e}");

				AlertButtonEnum actionButton = (AlertButtonEnum)0;
				var decoded = EnumUtil.GetStringEnum(typeof(AlertButtonEnum), e.Action);
				if (decoded is AlertButtonEnum)
				{
					actionButton = (AlertButtonEnum)decoded;
				}
				else
				{
					switch (e.Action)
					{
						case "TitleClick":
						case "ContentClick":
							// AlertTP is already non-null here, so this tests only the news ID.
							if (AlertTP?.NewsItemID != 0)
							{
								var item = MTSettings.CurrentApp.SNEWS.GetNewsItem(AlertTP.NewsItemID, false);
								if (item != null)
								{
									if (!string.IsNullOrWhiteSpace(item.URL))
									{
										// A URL containing "::" is a custom story reference
										// handled by OpenNewsCust; any other URL must start with
										// HTTP.
										if (item.URL.Contains("::")) // Custom URL
										{
											if (OpenNewsCust(item))
											{
												item.IsRead = true;
												return;
											}
										}
										else
										{
											if (OpenExternalURL(item.URL))
											{
												item.IsRead = true;
												return;
											}
										}
									}
								}

								// When the item cannot be opened, the symbol's news window is
								// shown; with no symbol, actionButton stays 0 and matches no case
								// below.
								if (AlertTP.Symbol != null)
								{
									MTSettings.ShowNewsWindow(AlertTP.Symbol);
									return;
								}


							}
							else actionButton = AlertButtonEnum.OpenCHART;
							break;
						default:
							return;
					}
				}

				/////// Paintbar Specific Actions - Use New Windows Controls 
				if (PaintbarNotifyEvent_UserAction(AlertTP as AlertTriggerPayloadPB, actionButton)) return;
				
				//////////// General Alert Actions - Backwards Compatible with Old Alert
				switch (actionButton)
				{
					case AlertButtonEnum.Clear:
						Alerts.TriggeredAlertClear(AlertTP.AlertDef.ID, AlertTP.Key);
						break;
					case AlertButtonEnum.Edit:
						MTSettings.ShowAlertEditor(AlertTP.AlertDef.ID);
						break;
					case AlertButtonEnum.Disable:
						// Disabling assigns an edited copy back under the same ID instead of
						// changing the shown definition.
						var AC = AlertTP.AlertDef.Copy();
						AC.Enabled = false;
						Alerts[AC.ID] = AC;
						break;
					case AlertButtonEnum.Delete:
						Alerts.Remove(AlertTP.AlertDef.ID);
						break;
					case AlertButtonEnum.LINK:
						if (e.ActionPayload is MTLinkColor && AlertTP.Symbol != null)
						{
							var linkColor = (MTLinkColor)e.ActionPayload;
							MTSettings.SymbolLinkMgr.SetGroupSymbol(linkColor, AlertTP.Symbol);
						}
						break;
					case AlertButtonEnum.TRADE:
						if (AlertTP.Symbol != null) MTSettings.SendToTradeTicket(new[] { AlertTP.Symbol }, null, false);
						break;
					case AlertButtonEnum.OpenNEWS:
						if (AlertTP.Symbol != null) MTSettings.ShowNewsWindow(AlertTP.Symbol);
						break;
					case AlertButtonEnum.OpenCHART:
						if (AlertTP.Symbol != null)
						{
							// If ShowChart returns true, a chart for the trendline was brought up;
							// otherwise a new intraday chart opens for the symbol.
							if ((AlertTP.AlertType & MTAlertType.TrendlineAll) != 0)
							{
								var TAX = AlertTP.AlertDef as MTAlertTrendline;
								if (TAX != null && TAX.ShowChart()) return;
							}

							MTContentWindow.CreateInThread(typeof(ChartWindowIntraday), AlertTP.Symbol);
						}

						break;
					case AlertButtonEnum.OpenPort:
						string PortID = null;
						// Paintbar payloads take the port ID from their scan; other alerts with a
						// symbol use the definition's symbols string.
						if (AlertTP is AlertTriggerPayloadPB)
						{
							PortID = ((AlertTP as AlertTriggerPayloadPB).Scan as ScanOne).PortID;
						}
						else 	if (AlertTP.Symbol!=null) PortID = AlertTP.AlertDef.GetSymbols();

						if (!string.IsNullOrWhiteSpace(PortID))
						{
							MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(PortID));
						}

						break;
					case AlertButtonEnum.OpenPortList:
						// The list button carries the chosen portfolio ID as its action payload.
						if (e.ActionPayload is string)
						{
							var pID = (string)e.ActionPayload;
							if (!string.IsNullOrWhiteSpace(pID)) MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(pID));
						}

						break;
				}

			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
					string.Format("ALERT TriggerPayload: {0}, ID={1}, TRIGGERED: Alert={2}, Symbol={3}, Event Arg={4}", AlertTP.AlertType, AlertTP.AlertDef.ID, AlertTP.AlertDef.Desc, AlertTP.SymbolStr, e));
			}
		}

        /// <summary>
        /// "SELF::" anywhere in the URL shows the item's own summary. Otherwise "SITE::ABC" splits
        /// into site "SITE" and key "ABC", while "A::B::C" gives three parts and returns false.
        /// Returning true means the story was requested, not that it was shown.
        /// </summary>
        public static bool OpenNewsCust(NewsItem item)
        {
			if (item.URL.Contains("SELF::"))
			{
				_openNewsSelf(item);
				return true; 
			}

			var urlSplit = item.URL.Split(new string[] { "::" }, StringSplitOptions.None);

			if (urlSplit.Length != 2) return false;

			string siteID = urlSplit[0];
			string key = urlSplit[1];

			var streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(siteID,null);
			if (streamer == null) return false; //SHOULD NOT HAPPEN

			// The streamer is started before the request, and the pending entry lets the callback
			// find the news item by URL.
			streamer.Start();


			if (!NewsWindow.PendingCustNewsStories.Exists(arg => arg.K == item.URL))
				NewsWindow.PendingCustNewsStories.Add(new KeyVal(item.URL, item.NewsItemID.ToString()));
			
			streamer.GetNewsStory(key, OnGotNewsStory_External);

			return true;
		}
		/// <summary>
		/// Unsubscribes itself, marks the pending item read, and opens string data as a temporary
		/// HTML file. Other data still removes the pending entry and marks the item read, but opens
		/// nothing.
		/// </summary>
		static void OnGotNewsStory_External(string sender, SubNotifyEventArgs e)
		{
			SubAndNotify.Current.Unsubscribe(sender, e.Key, OnGotNewsStory_External);

			// Rebuilds "sender::key", the same form OpenNewsCust stored, to find the pending
			// entry.
			string storyURL = string.Format("{0}{1}{2}", sender, "::", e.Key);

			var kv = NewsWindow.PendingCustNewsStories.FirstOrDefault(X => X.K == storyURL);
			if(kv!=null)
			{
				NewsWindow.PendingCustNewsStories.Remove(kv);
				var item = MTSettings.CurrentApp.SNEWS.GetNewsItem(kv.V.TryParse(0), false);
				if(item != null)
				{
					item.IsRead = true;
				}
			}



			if (!(e.Data is string)) return;

			// A new GUID file name keeps stories from overwriting each other in the session temp
			// folder.
			string FILENAME = Path.Combine(MTSettings.SessionTempPath, Guid.NewGuid().ToString() + ".html");
			MTFiles.SaveFileNoHeader(FILENAME, Encoding.UTF8.GetBytes((string)e.Data));

			MTSettings.OpenExternal(FILENAME, null);
		}
		static private void _openNewsSelf(NewsItem item)
		{
			// Source and summary are HTML-encoded, so their text is shown literally and not read
			// as markup.
			string STORY = string.Format("<HTML><title>{0}</title><BODY>{1}<BR><BR></BODY>", WebUtility.HtmlEncode(item.Source), WebUtility.HtmlEncode(item.SelfSummary));
			item.IsRead = true;
			string FILENAME = Path.Combine(MTSettings.SessionTempPath, Guid.NewGuid().ToString() + ".html");
			MTFiles.SaveFileNoHeader(FILENAME, Encoding.UTF8.GetBytes(STORY));

			MTSettings.OpenExternal(FILENAME, null);
		}

		public static bool OpenExternalURL(string URL)
		{
			if (URL == null || !URL.StartsWith("HTTP", StringComparison.InvariantCultureIgnoreCase))
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, "Invalid URL. URL:"+ URL);
				return false;
			}

			MTSettings.OpenExternal(URL);
			return true;
		}

		/// <summary>
		/// Returns true for the four actions it routes to the scan or chart, so the caller skips
		/// its general switch; non-paintbar payloads and other buttons return false.
		/// </summary>
		private bool PaintbarNotifyEvent_UserAction(AlertTriggerPayloadPB payload, AlertButtonEnum buttonAction)
		{
			if (payload == null) return false;

			switch (buttonAction)
			{
				case AlertButtonEnum.Edit:
				case AlertButtonEnum.Disable:
				case AlertButtonEnum.Delete:
				case AlertButtonEnum.OpenCHART:
					if (payload.Scan != null)
					{
						(payload.Scan as ScanOne)?.ScanAlertNotifyEvent_UserAction((AlertTriggerPayloadPB)payload, buttonAction);
					}
					else
					{
						var win = MTSettings.CurrentApp.RWinManager.GetRegWindow(arg => arg.Win is ChartWindow && !arg.Win.IsClosed && !arg.Win.IsDisposed && (arg.Win as ChartWindow).StoredID == payload.ChartStoredID);
						if (win != null) (win.Win as ChartWindow).PaintbarNotifyEvent_UserAction((AlertTriggerPayloadPB)payload, buttonAction);
					}

					return true;
			}

			return false;
		}

		/// <summary>
		/// Only the first handler with the ID is asked; returns true only when that handler accepts
		/// the clear for this key.
		/// </summary>
		public bool ClearTrigger(string alertDefID, string key)
		{
			lock (rootLock)
			{
				if (!Started) return false;

				var A = ActiveAlerts.FirstOrDefault(X => X.AlertDef.ID == alertDefID);
				if (A != null)
				{
					if (A.SetTriggered(key, false))
					{
						if (MTLogging.Level(10)) if (!A.AlertDef.IsNotifyImmediateClear) Trace.WriteLine("MTAlertManager - ClearTrigger ALERT ID=" + alertDefID + " key=" + key, "~INF~");
						return true;
					}
				}


				return false;
			}
		}

		public void GetSessionInfo(string FileName, ICrypto CryptObj, ReaderWriterLockSlim newLock)
		{
			// The write lock is held while the file is opened and pruned; the same lock object is
			// also passed to Open.
			newLock.EnterWriteLock();
			try
			{

				_sessionInfoFileName = FileName;
				_alertSessions = MTConfigBase.Open<MTAlertSessions>(FileName, CryptObj, newLock);

				// A missing or unreadable file results in an empty session set.
				if(_alertSessions == null)
				{
					_alertSessions = new MTAlertSessions();
				}
				// The keys are copied first so entries can be removed while looping; sessions
				// whose alert no longer exists are dropped.
				var ALERTKEYS = _alertSessions.Sessions.ToListKeys();

				foreach (var K in ALERTKEYS)
				{
					if (!Alerts.ContainsKey(K)) _alertSessions.Sessions.Remove(K);
				}

			}
			finally
			{
				newLock.ExitWriteLock();
			}
		}

		public void SaveSessionInfo(ICrypto CryptObj)
		{
			if (_alertSessions == null) return;
			// A CryptoCLEAR object writes to a separate file: "alerts.dat" becomes
			// "alerts.dat.CLEAR".
			if (CryptObj is CryptoCLEAR) _alertSessions.Save(CryptObj, _sessionInfoFileName + ".CLEAR");
			else _alertSessions.Save(CryptObj, _sessionInfoFileName);
		}

		public MTConfigDictionary<string, MTConfigRecBase> Sessions
		{
			get
			{
				// CompareExchange makes concurrent first callers share one instance.
				if (_alertSessions == null) Interlocked.CompareExchange(ref _alertSessions, new MTAlertSessions(), null);
				return _alertSessions.Sessions;
			}
		}

		public void HandeUpdatesAsync()
		{
			// The drain runs later through the delayed action instead of on the caller's thread.
			DelayedUpdateHandler.ActionDelayedRestart(() =>
			{
				if (!Started) return;

				// The count is taken once, so records added during the drain wait for the next
				// call; while the app is starting up or reloading a layout, a non-empty queue is
				// left as it is.
				int C = UpdateQueue.Count;
				if (C > 0 && (MTSettings.CurrentApp.InStartup || MTSettings.CurrentApp.InLayoutReload)) return;
				for (int i = 0; i < C; i++)
				{
					// Taken off the queue before it runs, so a quote that comes in meanwhile is no
					// longer skipped as already queued (MTAlertHandler.DATA_QuoteChanged).
					MTAlertQueRec U = UpdateQueue.DequeueOne();
					if (U == null) return;

					if (MTLogging.Level(10)) Trace.WriteLine(string.Format("ALERT RECALC QUE Process: START ALERT DEF ID={0}, AlertID={1}, Symbol={2}, updateType={3} Desc={4}", U.AlertHandler.AlertDef.ID, U.AlertID, U.SymData.Symbol, U.UpdateType, U.AlertHandler.AlertDef.GetDesc()));

					// Each record runs on its own handler with the symbol data and update type it
					// was queued with.
					U.AlertHandler.QuoteChanged(U.SymData, U.args, U.UpdateType);
				}

			});

		}


		/// <summary>
		/// Builds a snapshot of active, triggered and paintbar alerts under rootLock, leaving out
		/// empty sections, then traces it and returns the same text.
		/// </summary>
		public string DebugLog()
		{

			StringBuilder sb = new StringBuilder();


			lock (rootLock)
			{
				if (ActiveAlerts.Count > 0)
				{
					sb.AppendLine(string.Format("\tACTIVE ALERTS: Count={0}", ActiveAlerts.Count));
					foreach (var A in ActiveAlerts)
					{
						sb.AppendLine(string.Format("\t\tACTIVE ALERT: AlertID={0}, AlertDef.ID={1}", A.AlertID, A.AlertDef.ID));
					}
					sb.AppendLine();
				}

				if (Alerts.TriggeredAlertCount > 0)
				{
					sb.AppendLine(string.Format("\tTRIGGERED ALERT PAYLOADS: Count={0}", Alerts.TriggeredAlertCount));
					sb.AppendLine(Alerts.DebugLogTriggered());
				}

				if (PBAlerts.Count > 0)
				{
					sb.AppendLine(string.Format("\tPAINTBAR ALERTS: Count={0}", PBAlerts.Count));
					foreach (var K in PBAlerts)
					{
						sb.AppendLine(string.Format("\t\tPAINTBAR ALERT: KEY={0} AlertID={1}, AlertDef.ID={2}", K.Key, K.Value.AlertID, K.Value.AlertDef.ID));
					}
					sb.AppendLine();
				}
				
			}

			Trace.WriteLine(string.Format("ALERT SYSTEM DEBUG LOG:\r\n {0}", sb));

			return sb.ToString();
		}

	}



}
