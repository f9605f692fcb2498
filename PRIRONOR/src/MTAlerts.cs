/*
 * Holds the alert definitions keyed by alert ID, along with the list of alert payloads that are
 * currently triggered, and ties both to the alert manager, notification popups, sounds and chart
 * trendline drawings. Reads mostly take the inherited ConfigLock in read mode and changes take it
 * in write mode. The triggered-list methods raise AlertTriggered, stop sounds and remove popups
 * only after they release that lock. New or edited alerts go through Update, which stops and
 * restarts them in MTAlertManager. The removal paths (by ID, by expiry, by orphan check) also drop
 * the alert's session and any trendline drawing tied to it. Per-type defaults live in
 * MTSettings.AlertDefaults, and after a load PostOpen shares the lock with Items and upgrades
 * older records.
 */
using PRIRONOR;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;

namespace PRIRONOR
{
	/// <summary>
	/// Signature for AlertTriggered, which is raised with a triggered flag both when a payload is
	/// added or replaced and when it is cleared.
	/// </summary>
	public delegate void AlertTriggeredEventHandler(object sender, AlertTriggeredEventArgs e);
	/// <summary>
	/// Signature for per-symbol trailing-stop notifications delivered through OnAlertStopChanged.
	/// </summary>
	public delegate void AlertStopChangedEventHandler(object sender, AlertStopChangedEventArgs e);

    /// <summary>
    /// Serializable container for alert definitions; the members marked XmlIgnore/JsonIgnore are
    /// runtime-only and are rebuilt by the constructors instead of being persisted.
    /// </summary>
    public class MTAlerts : MTConfigBase
	{
		/// <summary>
		/// One event per symbol for stop-price changes, stored in _stopPriceEventHandlers so a
		/// handler only hears about the symbol it subscribed to.
		/// </summary>
		private class _alertStopEventRec
		{
			private event AlertStopChangedEventHandler _event;

			public event AlertStopChangedEventHandler Event
			{
				// Add and remove lock on the record itself, so concurrent subscribe and
				// unsubscribe calls for the same symbol can't lose a handler.
				add
				{
					lock (this)
					{
						_event += value;
					}
				}
				remove
				{
					lock (this)
					{
						_event -= value;
					}
				}
			}

			public void OnEvent(object sender, string alertID, string symbol, double stopPrice)
			{
				// The delegate is read under the lock and invoked outside it. Delegates are
				// immutable, so a handler added or removed while this call runs doesn't change the
				// invocation list already captured.
				AlertStopChangedEventHandler handler = null;
				lock (this)
				{
					handler = _event;
				}

				// With no subscribers left, no event-args object is built.
				if (handler == null)
				{
					return;
				}

				handler(sender, new AlertStopChangedEventArgs(alertID, symbol, stopPrice));
			}
		}

		/// <summary>
		/// A triggered key that starts with this prefix marks a global news alert.
		/// TriggeredAlertClear clears such keys by the part before NEWS_GLOBAL_SEP rather than by
		/// exact match.
		/// </summary>
		public const string NEWS_GLOBAL_PREFIX = "GLNEWSID:";
		public const string NEWS_GLOBAL_SEP = ":!:";

		/// <summary>
		/// Set from DirtyCount after every Update, so observers can compare it with a value they
		/// saw earlier to detect changes since then.
		/// </summary>
		[XmlIgnore, JsonIgnore]
		public int LastDirty = 1;

		// don't lock, ok if we're off by one
		private int DirtyCount = 1;

        [XmlIgnore, JsonIgnore]
		public MTAlertManager AlertManager = null;

		[XmlIgnore, JsonIgnore]
		public MTAlertLog AlertLog = null;

		[XmlIgnore, JsonIgnore]
		public HLAlertLog HLAlertLog = null;

		/// <summary>
		/// Created lazily per symbol by SubscribeAlertStopChanged. Unsubscribing leaves the record
		/// in place, so later subscribers for that symbol reuse it.
		/// </summary>
		private TDictionary<string, _alertStopEventRec> _stopPriceEventHandlers = new TDictionary<string, _alertStopEventRec>();
		/// <summary>
		/// Live triggered payloads, read under ConfigLock read mode and changed under write mode
		/// (or by callers already holding it). A payload is identified by Key, alert ID, news item
		/// ID and alert type.
		/// </summary>
		private readonly List<AlertTriggerPayload> TriggeredAlerts = new List<AlertTriggerPayload>();

		/// <summary>Keyed by "AlertID"</summary>
		public MTConfigDictionary<string, MTAlertBase> Items = new MTConfigDictionary<string, MTAlertBase>();

		/// <summary>
		/// Each helper is given this instance. Items has ManualNotify turned on, so changes made
		/// through CopyToNotify in Update must raise OnValueChanged explicitly.
		/// </summary>
		public MTAlerts()
		{
			AlertManager = new MTAlertManager(this);
			AlertLog = new MTAlertLog(this);
			HLAlertLog = new HLAlertLog(this);

			Items.ManualNotify = true;
		}

		/// <summary>
		/// Same setup as the default constructor, but the base class is built with a lock supplied
		/// by the caller.
		/// </summary>
		public MTAlerts(System.Threading.ReaderWriterLockSlim newLock)
			: base(newLock)
		{
			AlertManager = new MTAlertManager(this);
			AlertLog = new MTAlertLog(this);
			HLAlertLog = new HLAlertLog(this);
			Items.ManualNotify = true;
		}

		public void RemoveBadClassRecords()
		{
			// Drops every alert whose runtime type is not exactly the class GetAlertClassType maps
			// its AlertType to. For example, a TrendlineUp alert stored as a plain MTAlertBase is
			// removed, and so is a subclass instance whose type maps to MTAlertBase.
			if (Items != null && Items.Count > 0)
			{
				Items.RemoveAll(A => A.GetType() != GetAlertClassType(A.AlertType));
			}
		}

		public void RemoveExpiredAlerts()
		{
			try
			{
				// finds any alert found in the AlertList with and expired expireDT, and removes it from the AlertList
				long currentTimeTicks = MTSettings.UtcNowSynced.Ticks;
				// A DeleteAfterTicks of 0 or less means the alert never expires. Otherwise it is
				// compared against the synced UTC clock, not the local machine clock.
				var found = Items.Values.Cast<MTAlertBase>().Where(A => A.DeleteAfterTicks > 0 && A.DeleteAfterTicks < currentTimeTicks);
				List<string> removedIDs = new List<string>();

				foreach (var alert in found)
				{
					Trace.WriteLine(string.Format("MTAlerts: RemoveExpiredAlerts - REMOVED EXPIRED ALERT: ID={0}, Desc={1}, ExpireDT={2}", alert.ID, alert.Desc, alert.DeleteAfterDT));
					// Remove returns a non-null ID only for trendline alerts. Those IDs are
					// gathered so their drawings can be deleted in one batch afterwards.
					var tlID = Remove(alert.ID);
					if (tlID != null)
					{
						removedIDs.Add(tlID);
						Trace.WriteLine("MTAlerts: RemoveExpiredAlerts - REMOVED EXPIRED ALERT TRENDLINE: ID=" + alert.ID + ", trendlineID=" + tlID);
					}
				}
				// Drawings are removed under SDRAWLock, which is a separate lock from ConfigLock.
				// By this point Remove has already released ConfigLock for each alert.
				if (removedIDs.Count > 0)
				{
					lock (MTSettings.SDRAWLock)
					{
						var sDraw = MTSettings.SDRAW;
						sDraw.RemoveTrendlinesForAlertIDs(removedIDs);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure during the sweep is reported as a high-severity error shown to the
				// user instead of being thrown to the caller.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e);
			}
		}

		/// <summary>
		/// Maps an alert type to the concrete class its record must have. Trendline and Fib types
		/// share MTAlertTrendline, and every type not listed falls back to MTAlertBase.
		/// RemoveBadClassRecords relies on this mapping.
		/// </summary>
		public static Type GetAlertClassType(MTAlertType value)
		{
			switch (value)
			{
				case MTAlertType.TrendlineUp:
				case MTAlertType.TrendlineDown:
				case MTAlertType.TrendlineUpDown:
				case MTAlertType.FibRetracementUp:
				case MTAlertType.FibRetracementDown:
				case MTAlertType.FibRetracementUpDown:
				case MTAlertType.FibExpansionUp:
				case MTAlertType.FibExpansionDown:
				case MTAlertType.FibExpansionUpDown:
					return typeof(MTAlertTrendline);
				case MTAlertType.PivotPointUp:
				case MTAlertType.PivotPointDown:
				case MTAlertType.PivotPointUpDown:
					return typeof(MTAlertPivotPoints);
				case MTAlertType.VolumeInc:
					return typeof(MTAlertVolumeInc);
				case MTAlertType.Paintbar:
					return typeof(MTAlertPaintbar);
				default:
					return typeof(MTAlertBase);
			}
		}

		public event AlertTriggeredEventHandler AlertTriggered;
		/// <summary>
		/// The triggered flag is true for an add or replace and false for a clear or removal, so
		/// one event serves both directions.
		/// </summary>
		protected virtual void OnAlertTriggered(AlertTriggerPayload payload, bool triggered)
		{
			AlertTriggered?.Invoke(this, new AlertTriggeredEventArgs(payload, triggered));
		}

		public void SubscribeAlertStopChanged(string symbol, AlertStopChangedEventHandler handler)
		{
			// Blank symbols and null handlers are ignored without error, so callers need not check
			// them first.
			if (handler == null || string.IsNullOrWhiteSpace(symbol)) return;
			_alertStopEventRec rec = _stopPriceEventHandlers.GetValueAddIfNotExist(symbol, delegate() { return new _alertStopEventRec(); });
			rec.Event += handler;
		}

		public void UnsubscribeAlertStopChanged(string symbol, AlertStopChangedEventHandler handler)
		{
			if (handler == null || string.IsNullOrWhiteSpace(symbol)) return;
			_alertStopEventRec rec = null;
			// Unsubscribing from a symbol that never had subscribers is a no-op.
			if (!_stopPriceEventHandlers.TryGetValue(symbol, out rec)) return;
			rec.Event -= handler;
		}

		/// <summary>
		/// Called by whatever computes a new stop. Listeners registered for other symbols are not
		/// invoked, and a symbol nobody subscribed to produces no event.
		/// </summary>
		public void OnAlertStopChanged(string alertID, string symbol, double stopPrice)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return;
			_alertStopEventRec rec = null;
			if (!_stopPriceEventHandlers.TryGetValue(symbol, out rec)) return;
			rec.OnEvent(this, alertID, symbol, stopPrice);
		}

		[XmlIgnore, JsonIgnore]
		public int TriggeredAlertCount
		{
			get
			{
				ConfigLock.EnterReadLock();
				try
				{
					return TriggeredAlerts.Count;
				}
				finally
				{
					ConfigLock.ExitReadLock();
				}
			}
		}

		public bool TriggeredAlertExistsSymbol(MTSymbol symbol)
		{
			return TriggeredAlertExistsSymbol(symbol.Symbol);
		}

		public bool TriggeredAlertExistsSymbol(string symbol)
		{
			return TriggeredAlertExists(X => X.SymbolStr == symbol);
		}

		/// <summary>
		/// The trailing colon keeps prefixes from overlapping. With PBInstanceID 42 the search key
		/// is "PB:42:", which matches "PB:42:..." but not "PB:420:...". Payloads with a null Key
		/// are skipped.
		/// </summary>
		public bool TriggeredAlertExistsPaintbar(long PBInstanceID)
		{
			string searchKey = string.Format("PB:{0}:", PBInstanceID);
			return TriggeredAlertExists(X => X.Key != null && X.Key.StartsWith(searchKey));
		}

		/// <summary>
		/// Matches on the same four fields as TriggeredAlertFirstOrDefault(payload). Pass noLock
		/// only when the caller already holds ConfigLock.
		/// </summary>
		public bool TriggeredAlertExists(AlertTriggerPayload payload, bool noLock = false)
		{
			bool found = TriggeredAlertFirstOrDefault(payload, noLock) != null;
			return found;
		}

		public bool TriggeredAlertExists(Predicate<AlertTriggerPayload> match)
		{
			bool found = false;

			ConfigLock.EnterReadLock();
			try
			{
				found = TriggeredAlerts.Exists(match);
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}

			return found;
		}

		public List<AlertTriggerPayload> TriggeredAlertFindSymbol(MTSymbol symbol)
		{
			return TriggeredAlertFindSymbol(symbol.Symbol);
		}

		/// <summary>
		/// FindAll returns a new list, so callers can iterate the result after the read lock is
		/// released while other threads change TriggeredAlerts.
		/// </summary>
		public List<AlertTriggerPayload> TriggeredAlertFindSymbol(string symbol)
		{
			List<AlertTriggerPayload> found = null;
			ConfigLock.EnterReadLock();
			try
			{
				found = TriggeredAlerts.FindAll(X => X.SymbolStr == symbol);
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}
			return found;
		}

		public AlertTriggerPayload TriggeredAlertFirstOrDefaultSymbol(MTSymbol symbol)
		{
			return TriggeredAlertFirstOrDefault(X => X.SymbolStr == symbol.Symbol);
		}

		public AlertTriggerPayload TriggeredAlertFirstOrDefaultSymbol(string symbol)
		{
			return TriggeredAlertFirstOrDefault(X => X.SymbolStr == symbol);
		}

		/// <summary>
		/// Two payloads count as the same trigger when Key, alert definition ID, news item ID and
		/// alert type all match. Other payload fields are ignored, so a new payload with those same
		/// values replaces the old one.
		/// </summary>
		public AlertTriggerPayload TriggeredAlertFirstOrDefault(AlertTriggerPayload payload, bool noLock = false)
		{
			return TriggeredAlertFirstOrDefault(delegate(AlertTriggerPayload X)
			{
				return X.Key == payload.Key && X.AlertDef.ID == payload.AlertDef.ID && X.NewsItemID == payload.NewsItemID && X.AlertType == payload.AlertType;
			}, noLock);
		}

		public int TriggeredAlertIndexOf(AlertTriggerPayload payload, bool noLock = false)
		{
			return TriggeredAlertIndexOf(delegate(AlertTriggerPayload X)
			{
				return X.Key == payload.Key && X.AlertDef.ID == payload.AlertDef.ID && X.NewsItemID == payload.NewsItemID && X.AlertType == payload.AlertType;
			}, noLock);
		}

		/// <summary>
		/// noLock lets callers that already hold ConfigLock (such as TriggeredAlertAdd under the
		/// write lock) reuse this lookup without re-entering the lock.
		/// </summary>
		public AlertTriggerPayload TriggeredAlertFirstOrDefault(Func<AlertTriggerPayload, bool> predicate, bool noLock = false)
		{
			if (!noLock) ConfigLock.EnterReadLock();
			try
			{
				return TriggeredAlerts.FirstOrDefault(predicate);
			}
			finally
			{
				if (!noLock) ConfigLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Returns -1 when nothing matches, as List.FindIndex does.
		/// </summary>
		public int TriggeredAlertIndexOf(Predicate<AlertTriggerPayload> predicate, bool noLock = false)
		{
			if (!noLock) ConfigLock.EnterReadLock();
			try
			{
				return TriggeredAlerts.FindIndex(predicate);
			}
			finally
			{
				if (!noLock) ConfigLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Returns true only when no matching payload existed. A match is removed and the new
		/// payload is appended, so a re-triggered alert moves to the end of the list carrying its
		/// new payload.
		/// </summary>
		public bool TriggeredAlertAdd(AlertTriggerPayload payload)
		{
			bool newEntry = false;
			// replace any existing matching entry
			ConfigLock.EnterWriteLock();
			try
			{
				// noLock is true here because the write lock is already held.
				AlertTriggerPayload item = TriggeredAlertFirstOrDefault(payload, true);
				if (item != null)
				{
					TriggeredAlerts.Remove(item);     
				}
				else
					newEntry = true;
				TriggeredAlerts.Add(payload);
			}
			finally
			{
				ConfigLock.ExitWriteLock();
			}

			// Raised after the write lock is released and for replacements as well as new entries,
			// so handlers can call back into this class.
			OnAlertTriggered(payload, true);
			return newEntry;
		}

		/// <summary>
		/// Raises the untriggered event only when List.Remove found this exact payload instance.
		/// </summary>
		public void TriggeredAlertRemove(AlertTriggerPayload payload, bool noLocks = false)
		{
			bool result = false;
			if (noLocks) ConfigLock.EnterWriteLock();
			try
			{
				result = TriggeredAlerts.Remove(payload);
			}
			finally
			{
				if (noLocks) ConfigLock.ExitWriteLock();
			}
			if (result)
				OnAlertTriggered(payload, false);
		}

		public void TriggeredAlertRemove(string alertID)
		{
			// Matching payloads are copied out under the read lock and cleared afterwards, because
			// TriggeredAlertClear takes its own locks.
			ConfigLock.EnterReadLock();
			List<AlertTriggerPayload> found;
			try
			{
				found = TriggeredAlerts.FindAll(X => X.AlertDef.ID == alertID);
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}

			if (found == null) return;

			foreach (AlertTriggerPayload payload in found)
			{
				// Entries that are null or not IsValid are skipped. The rest go through
				// TriggeredAlertClear, which clears every payload sharing that alert ID and key,
				// not only this instance.
				if (payload == null || !payload.IsValid) continue;
				TriggeredAlertClear(payload.AlertDef.ID, payload.Key);
			}
		}

		public void TriggeredAlertClearSymbol(MTSymbol symbol)
		{
			TriggeredAlertClearSymbol(symbol.Symbol);
		}

		public void TriggeredAlertClear(IEnumerable<MTSymbol> symbols)
		{
			if (symbols == null) return;
			foreach (var symbol in symbols)
			{
				TriggeredAlertClearSymbol(symbol.Symbol);
			}
		}

		/// <summary>
		/// Works on a snapshot from TriggeredAlertFindSymbol. One alert/key pair may be cleared
		/// more than once if several payloads share it, and a repeat clear finds nothing left to
		/// remove.
		/// </summary>
		public void TriggeredAlertClearSymbol(string symbol)
		{
			var found = TriggeredAlertFindSymbol(symbol);
			if (found != null)
			{
				foreach (var item in found)
				{
					TriggeredAlertClear(item.AlertDef.ID, item.Key);
				}
			}
		}

		/// <summary>
		/// Order of steps: the manager's trigger state is cleared first, matching payloads are
		/// found under an upgradeable read lock, and the lock is upgraded to write only to remove
		/// them. Sounds, popups and events are handled after every lock is released.
		/// </summary>
		public void TriggeredAlertClear(string alertID, string key)
		{
			List<AlertTriggerPayload> payloads = null;
			List<AlertTriggerPayload> notifyList = null;

			AlertManager.ClearTrigger(alertID, key);
			ConfigLock.EnterUpgradeableReadLock();
			try
			{
				// For a global news key, every payload of this alert whose key starts with the
				// text before NEWS_GLOBAL_SEP is cleared, so all news items under that prefix go
				// together. Any other key must match exactly.
				if (key.StartsWith(NEWS_GLOBAL_PREFIX))
				{
					var search = key.SubstringBefore(NEWS_GLOBAL_SEP);
					payloads = TriggeredAlerts.FindAll(X => X.AlertDef.ID == alertID && X.Key.StartsWith(search));
				}
				else
					payloads = TriggeredAlerts.FindAll(X => X.AlertDef.ID == alertID && X.Key == key);

				if (payloads != null && payloads.Count > 0)
				{
					notifyList = new List<AlertTriggerPayload>();
					ConfigLock.EnterWriteLock();
					try
					{
						// Only payloads actually removed here go into notifyList, so a payload
						// another thread removed in the meantime doesn't produce a second
						// untriggered event.
						foreach (AlertTriggerPayload payload in payloads)
						{
							if (TriggeredAlerts.Remove(payload))
								notifyList.Add(payload);
						}
					}
					finally
					{
						ConfigLock.ExitWriteLock();
					}
					foreach (AlertTriggerPayload payload in payloads)
					{
						// Logging is suppressed for alerts that clear immediately after notifying,
						// which keeps routine clears out of the trace at this level.
						if (MTLogging.Level(10) && !payload.AlertDef.IsNotifyImmediateClear) Trace.WriteLine(string.Format("MTAlerts: ALERT CLEARED ID={0}, Desc={1}, Key={2}", payload.AlertDef.ID, payload.AlertDef.GetTriggeredDesc(payload, false), payload.Key));
						
					}
				}
			}
			finally
			{
				ConfigLock.ExitUpgradeableReadLock();
			}
			// performed outside of lock
			if (payloads != null && payloads.Count > 0)
			{
				// Sounds are stopped and popups removed for every payload found, while untriggered
				// events go only to those in notifyList.
				foreach (AlertTriggerPayload payload in payloads)
				{
					if (!string.IsNullOrWhiteSpace(payload.TriggeredSoundID))
					{
						Sounds.Stop(payload.TriggeredSoundID);
					}

					MTSettings.CurrentApp.NotifyManager.RemoveEvent(payload);
				}
				if (notifyList != null)
				{
					foreach (AlertTriggerPayload payload2 in notifyList)
					{
						OnAlertTriggered(payload2, false);
					}
				}
			}
		}

		public void TriggeredAlertClearAll(bool Prompt = true)
		{
			// The count is read without the lock, only to skip the prompt when nothing is
			// triggered.
			if (TriggeredAlerts.Count == 0) return;

			if (Prompt)
			{
				DialogResult result = DialogResult.Yes;
				string strMsg = string.Format("You are about to Clear all triggered alerts in {0}. Are you sure you want to continue?", MTSettings.BUILD_NAME);
				result = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("Confirm Alert Clear - {0}", MTSettings.BUILD_NAME), strMsg, null, null, null, null, null, null, TaskDialog.eTaskDialogButtons.YesNo, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question);
				if (result != DialogResult.Yes) return;
			}

			List<AlertTriggerPayload> TriggeredAlertsCopy = new List<AlertTriggerPayload>();

			ConfigLock.EnterUpgradeableReadLock();

			try
			{
				// Works from a copy because TriggeredAlertClear removes entries from
				// TriggeredAlerts while this loop runs.
				TriggeredAlertsCopy = TriggeredAlerts.ToList();
				// we want to remove them from the popupmanager all at once
				MTSettings.CurrentApp.NotifyManager.PauseShowingEvents = true;
				try
				{
					foreach (var payload in TriggeredAlertsCopy)
					{
						TriggeredAlertClear(payload.AlertDef.ID, payload.Key);
						MTSettings.CurrentApp.NotifyManager.RemoveEvent(payload);

						if (MTLogging.Level(10)) Trace.WriteLine(string.Format("MTAlerts: ALERT CLEARED ID={0}, Desc={1}, Key={2}", payload.AlertDef.ID, payload.AlertDef.GetTriggeredDesc(payload, false), payload.Key));
					}
				}
				finally
				{
					// Reset in finally so a failure part-way through can't leave popups paused for
					// good.
					MTSettings.CurrentApp.NotifyManager.PauseShowingEvents = false;
				}
				// now show the next popup, if present
				MTSettings.CurrentApp.NotifyManager.ShowNextEvent();

				// Clears anything still in the list after the per-payload clears, for example
				// payloads added by other threads after the copy was taken.
				ConfigLock.EnterWriteLock();

				try
				{
					TriggeredAlerts.Clear();
				}
				finally
				{
					ConfigLock.ExitWriteLock();
				}
			}
			finally
			{
				ConfigLock.ExitUpgradeableReadLock();
			}

			// any events left here should have persisted...
			foreach (var item in TriggeredAlertsCopy)
				OnAlertTriggered(item, false);
		}

		public void TriggeredAlertCloseAllPopups(bool Prompt = true)
		{
			// Skips when nothing is triggered or no popup is open. Fewer than 3 popups close
			// without asking.
			if (TriggeredAlerts.Count == 0 || MTSettings.CurrentApp.NotifyManager.Count == 0) return;
			if (MTSettings.CurrentApp.NotifyManager.Count < 3) Prompt = false;   // don't bother prompting, if not many entries

			if (Prompt)
			{
				DialogResult result = DialogResult.Yes;
				string strMsg = "You are about to close all alert Popups.  The alerts will remain \"Triggered\". Are you sure you want to continue?";
				result = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(null, "Confirm Close Alert Popups - " + MTSettings.BUILD_NAME, strMsg,
					null, null, null, null, null, null, TaskDialog.eTaskDialogButtons.YesNo, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question);
				if (result != DialogResult.Yes) return;
			}

			// Only the popups are removed. TriggeredAlerts is left intact, so the alerts stay
			// triggered.
			List<object> PopupKeysCopy = new List<object>();
			ConfigLock.EnterReadLock();
			try
			{
				foreach (var payload in TriggeredAlerts)
				{
					PopupKeysCopy.Add(payload);
					if (MTLogging.Level(10)) Trace.WriteLine(string.Format("MTAlerts: ALERT CLOSE POPUP ID={0}, Desc={1}, Key={2}", payload.AlertDef.ID, payload.AlertDef.GetTriggeredDesc(payload, false), payload.Key));
				}
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}

			MTSettings.CurrentApp.NotifyManager.RemoveEvents(PopupKeysCopy);
		}

		/// <summary>
		/// Only Trendline gets a specialised class. TradeFills and every other category get a plain
		/// MTAlertBase, and the requested category is stamped on the result in every case.
		/// </summary>
		public static MTAlertBase NewAlert(MTAlertCategory alertCategory)
		{
			MTAlertBase alert = null;

			switch (alertCategory)
			{
				case MTAlertCategory.Trendline:
					alert = new MTAlertTrendline();
					break;
				case MTAlertCategory.TradeFills:
					alert = new MTAlertBase();
					break;
				default:
					alert = new MTAlertBase();
					break;
			}
			if (alert != null)
				alert.AlertCategory = alertCategory;

			return alert;
		}


		/// <summary>
		/// Returns true when defaults for the alert's master type exist and were applied. Returns
		/// false, after applying built-in notification settings, when they don't exist or the alert
		/// is null or of type None.
		/// </summary>
		public bool SetAlertDefaults(MTAlertBase alert, MTAlertType prevType = MTAlertType.None)
		{
			if (alert == null || alert.AlertType == MTAlertType.None)
				return false;

			MTAlertBase prevDefaults = null;
			MTAlertBase newDefaults = null;

			// The previous type's defaults tell whether a field still holds an untouched default.
			// A field that still equals the old default is treated as not customised and may be
			// replaced.
			MTAlertType prevMasterType = MTAlertBase.GetAlertMasterType(prevType);
			MTSettings.AlertDefaults.TryGetValue(EnumUtil.GetEnumString(prevMasterType), out prevDefaults);
			if (MTSettings.AlertDefaults.TryGetValue(EnumUtil.GetEnumString(alert.AlertMasterType), out newDefaults))
			{   // if new defaults exist for our alert master type, let's apply
				newDefaults.CopyToNotify(alert);
				// The concrete type is switched to the stored default's type only when the master
				// type changed, so an edit inside the same master type keeps the user's direction
				// choice.
				if (prevMasterType != alert.AlertMasterType)
					alert.AlertType = newDefaults.AlertType;
				alert.Notify_NoteDescAdd = true;
                // When the alert has an expiry set, it is recalculated from the current time
                // instead of keeping an older date.
                if (alert.DeleteAfterTicks != 0)
                    alert.DeleteAfterDT = MTAlerts.GetDefaultDeleteAfterDT();

				// Example: if the old defaults had MainDuration 5 and the alert still has 5, a new
				// default of 10 replaces it; a user-entered 7 stays 7. A 0 is always replaced.
				if (alert.MainDuration == 0 || (prevDefaults != null && alert.MainDuration == prevDefaults.MainDuration))
					alert.MainDuration = newDefaults.MainDuration;
				// The BasedOn bits are swapped as a group, and only when the defaults set at least
				// one, so other flag bits on the alert are untouched.
				if ((newDefaults.AlertFlags & MTAlertFlags.BasedOnMASK) != 0)
				{
                    alert.AlertFlags &= ~MTAlertFlags.BasedOnMASK;
                    alert.AlertFlags |= newDefaults.AlertFlags & MTAlertFlags.BasedOnMASK;
				}

				// Only the price-based types (the MainPrice group) and News take extra fields from
				// the defaults. Every other listed type needs nothing more.
				switch (newDefaults.AlertType)
				{
					case MTAlertType.MovingUp:
					case MTAlertType.MovingDown:
					case MTAlertType.MovingUpDown:
					case MTAlertType.MovingUpPT:
					case MTAlertType.MovingDownPT:
					case MTAlertType.MovingUpDownPT:
					case MTAlertType.NewHigh:
					case MTAlertType.NewLow:
					case MTAlertType.NewHighLow:
					case MTAlertType.NewHigh52:
					case MTAlertType.NewLow52:
					case MTAlertType.NewHighLow52:
					case MTAlertType.TrailingStopUp:
					case MTAlertType.TrailingStopDown:
					case MTAlertType.TrailingStopUpDown:
					case MTAlertType.TradeSize:
						if (alert.MainPrice == 0d || (prevDefaults != null && alert.MainPrice == prevDefaults.MainPrice))
							alert.MainPrice = newDefaults.MainPrice;
						break;
					case MTAlertType.News:
						// The headline and source filters each follow the same rule: replace when
						// blank or still equal to the previous defaults.
						if (string.IsNullOrWhiteSpace(alert.FilterHeadline) || (prevDefaults != null && alert.FilterHeadline == prevDefaults.FilterHeadline))
							alert.FilterHeadline = newDefaults.FilterHeadline;
						if (string.IsNullOrWhiteSpace(alert.FilterSource) || (prevDefaults != null && alert.FilterSource == prevDefaults.FilterSource))
							alert.FilterSource = newDefaults.FilterSource;
						break;
					case MTAlertType.PivotPointUp:
					case MTAlertType.PivotPointDown:
					case MTAlertType.PivotPointUpDown:
					case MTAlertType.PriceUp:
					case MTAlertType.PriceDown:
					case MTAlertType.PriceUpDown:
					case MTAlertType.CrossingUp:
					case MTAlertType.CrossingDown:
					case MTAlertType.CrossingUpDown:
					case MTAlertType.CrossingUpRangePercent:
					case MTAlertType.CrossingDownRangePercent:
					case MTAlertType.CrossingUpDownRangePercent:
					case MTAlertType.Volume:
					case MTAlertType.Column:
					case MTAlertType.Reminder:
					case MTAlertType.TrendlineUp:
					case MTAlertType.TrendlineDown:
					case MTAlertType.TrendlineUpDown:
					case MTAlertType.FibRetracementUp:
					case MTAlertType.FibRetracementDown:
					case MTAlertType.FibRetracementUpDown:
					case MTAlertType.FibExpansionUp:
					case MTAlertType.FibExpansionDown:
					case MTAlertType.FibExpansionUpDown:
					case MTAlertType.Custom:
					case MTAlertType.VolumeInc:
					case MTAlertType.TradeFillFull:
					case MTAlertType.TradeFillPartial:
					case MTAlertType.TradeFill:
						break;
				}
				return true;
			}

			// else

			if ((alert.AlertFlags & MTAlertFlags.BasedOnMASK) == 0)
				alert.AlertFlags |= MTAlertFlags.BasedOnLAST;

			alert.NotifyFlags |= MTAlertNotifyFlags.NoteDescAdd;
			alert.NotifyUpColor = Color.LightGreen; // greenish 
			alert.NotifyDownColor = Color.Pink; // reddish
			alert.Notify_PopupWindow = true;
			alert.Notify_HighlightRow = true;
			alert.Notify_FlashWindow = true;

			// Alerts built from these built-in settings don't expire.
			alert.DeleteAfterTicks = 0;

			return false;
		}

		/// <summary>
		/// Builds the expiry from the default timeframe. It first asks for the weeks-out milestone
		/// with forward fill, then picks a different target depending on which milestone
		/// GetMilestone reports it found.
		/// </summary>
		public static DateTime GetDefaultDeleteAfterDT()
		{
			TimeFrame expireTF = MTSettings.CurrentApp.GetTimeFrame(MTSettings.DefaultTimeframeID);
			TimeFrameMilestone foundMS;
			DateTime FutureDate = expireTF.GetMilestone(DateTime.UtcNow, out foundMS, 0 /* forward fill*/, TimeFrameMilestone.XXWeeksOut, 0);
			switch (foundMS)
			{
				// When the lookup stopped at a new market day or was forward-filled, a days-out
				// milestone from now is used instead of the weeks-out one.
				case TimeFrameMilestone.NewMarketDayStart:
				case TimeFrameMilestone.ForwardFilled:
					// return XX days, but not any farther into the future if it's part of a marketDay
					FutureDate = expireTF.GetMilestone(DateTime.UtcNow, out foundMS, 0 /* forward fill*/, TimeFrameMilestone.XXDaysOut, 0);
					break;
				// When days-out was reported, the count starts at the beginning of the next market
				// day rather than at the current time.
				case TimeFrameMilestone.XXDaysOut:
					// count out from beginning of next market day
					var nextDayStart = expireTF.GetMilestone(DateTime.UtcNow, out foundMS, 0 /* forward fill*/, TimeFrameMilestone.NewMarketDayStart, 0);
					FutureDate = expireTF.GetMilestone(nextDayStart, out foundMS, 0 /* forward fill*/, TimeFrameMilestone.XXDaysOut, 0);
					break;
			}

            return FutureDate;
		}

		/// <summary>
		/// Stores what Copy() returns, keyed by the master type string that SetAlertDefaults looks
		/// up, so the saved defaults are not the caller's instance.
		/// </summary>
		public bool StoreAlertDefaults(MTAlertBase alert)
		{
			if (alert == null || alert.AlertType == MTAlertType.None)
				return false;

			MTAlertBase alertCopy = alert.Copy();
			MTSettings.AlertDefaults[EnumUtil.GetEnumString(alert.AlertMasterType)] = alertCopy; 
			return true;
		}

		[XmlIgnore, JsonIgnore]
		public int Count
		{
			// Reads Items.Count without taking ConfigLock, unlike EnabledCount.
			get { return Items.Count; }
		}

		[XmlIgnore, JsonIgnore]
		public int EnabledCount
		{
			get
			{
				ConfigLock.EnterReadLock();
				try
				{
					return Items.Values.Count(X => X.Enabled);
				}
				finally
				{
					ConfigLock.ExitReadLock();
				}
			}
		}

		public List<MTAlertBase> FindSymbol(string symbol, bool enabledOnly = false)
		{
			ConfigLock.EnterReadLock();
			try
			{
				// ToList runs inside the lock so the lazy query is fully evaluated before the read
				// lock is released.
				var found = Items.Values.Cast<MTAlertBase>().Where(A => A.HasSymbol(symbol) && (!enabledOnly || A.Enabled));
				return found.ToList();
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}
		}

		public bool HasSymbol(string symbol, bool enabledOnly = false)
		{
			ConfigLock.EnterReadLock();
			try
			{
				var found = Items.Values.FirstOrDefault(A => A.HasSymbol(symbol) && (!enabledOnly || A.Enabled));
				return found != null;
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}
		}

		[XmlIgnore, JsonIgnore]
		public MTAlertBase this[string alertID]
		{
			get
			{
				// Uses an upgradeable read lock. A blank or unknown ID returns null instead of
				// throwing.
				ConfigLock.EnterUpgradeableReadLock();
				try
				{
					if (Items != null && !string.IsNullOrWhiteSpace(alertID) && Items.ContainsKey(alertID))
					{
						return Items[alertID];
					}
					return null;
				}
				finally
				{
					ConfigLock.ExitUpgradeableReadLock();
				}
			}
			set
			{	
				// Assigning through the indexer runs the full Update path (stop, store, restart).
				// The ID comes from the value itself, not from the index argument.
				Update(value);
			}
		}

		public bool ContainsKey(string alertID)
		{
			ConfigLock.EnterReadLock();
			try
			{
				if (Items != null && !string.IsNullOrWhiteSpace(alertID))
				{
					return Items.ContainsKey(alertID);
				}
				return false;
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Stops the alert in the manager and drops its session before removing it. The alert ID is
		/// returned only when the removed alert is a trendline, so callers know to delete its
		/// drawing. Otherwise, and for blank IDs, null is returned.
		/// </summary>
		public string Remove(string alertID)
		{
			string tlID = null;
			ConfigLock.EnterWriteLock();
			try
			{
				if (Items != null && !string.IsNullOrWhiteSpace(alertID))
				{
					AlertManager.Stop(alertID);
					AlertManager.Sessions.Remove(alertID);
					var alert = this[alertID];
					if (alert != null)
					{
						if (alert is MTAlertTrendline)
						{
							tlID = alertID;
						}
					}
					bool removed = 0 < Items.RemoveAll(A => A.ID == alertID);
					if (MTLogging.Level(10)) Trace.WriteLine(string.Format("MTAlerts - REMOVE ALERT {0}  result={1}", alertID, removed), "~INF~");
					return tlID;
				}
			}
			finally
			{
				ConfigLock.ExitWriteLock();
			}
			return null;
		}

		/// <summary>
		/// Three cases: a new ID is stored and started; an existing alert whose core differs is
		/// stopped, replaced and restarted; an existing alert with an equal core keeps running and
		/// only has the new notify settings copied into it.
		/// </summary>
		public void Update(MTAlertBase newAlert)
		{
			if (Items == null || newAlert == null)
				return;

			MTAlertBase oldAlert = null;
            
			bool update = false;
			bool restart = true;

			// This lookup runs before the write lock is taken, so Stop is called without
			// ConfigLock held.
			if (Items.TryGetValue(newAlert.ID, out oldAlert))
			{
				if (!oldAlert.IsEqualCore(newAlert))
				{
					if (MTLogging.Level(10)) Trace.WriteLine(string.Format("MTAlertManager - UPDATE EXISTING ALERT {0}", newAlert.ID), "~INF~");
					AlertManager.Stop(newAlert);
				}
				else
				{
					update = true;
					restart = false;
				}
			}

			bool updatedCore = false;
			ConfigLock.EnterWriteLock();
			try
			{
				// The run-once and triggered flags are cleared on the new alert before it is
				// stored or copied.
				newAlert.AlertFlags &= ~MTAlertFlags.RunOnce;
				newAlert.AlertFlags &= ~MTAlertFlags.Triggered;
				
				if (update)
				{
					newAlert.CopyToNotify(oldAlert);
					updatedCore = true;
				}
				else
					Items[newAlert.ID] = newAlert;

				if (oldAlert == null && MTLogging.Level(10))
					Trace.WriteLine(string.Format("MTAlertManager - CREATED NEW ALERT {0}", newAlert.ID), "~INF~");
			}
			finally
			{
				ConfigLock.ExitWriteLock();

				// Because Items uses ManualNotify, an in-place CopyToNotify raises no change by
				// itself, so the Updated notification is raised here after the lock is released.
				if (updatedCore)
				{
					AlertManager.UpdateAlertStats(oldAlert.ID);
					Items.OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Updated, oldAlert.ID));
				}

				if (restart)
					AlertManager.Start(newAlert);

				// Runs on every Update, including in-place ones, so LastDirty always moves forward
				// after a save.
				LastDirty = ++DirtyCount;
			}
		}
    
		public void ResetSession(string alertID)
		{
			if (Items == null || string.IsNullOrWhiteSpace(alertID))
				return;

			MTAlertBase alert = null;
			if (!Items.TryGetValue(alertID, out alert))
				return;

			// Stop's result decides whether the alert is started again once its session is reset.
			bool restart = AlertManager.Stop(alert);

			MTConfigDictionary<string, MTConfigRecBase> sessions = AlertManager.Sessions;
			sessions.ConfigLock.EnterWriteLock();
			try
			{
				(sessions[alertID] as MTAlertSessionTStop)?.Init();
			}
			finally
			{
				sessions.ConfigLock.ExitWriteLock();
				// Restart happens in finally after the sessions lock is released, so the alert
				// runs again even if Init throws.
				if (restart)
					AlertManager.Start(alert);
			}
		}

		/// <summary>
		/// Returns 0 for a blank or unknown alert ID, the same value callers get when no stop can
		/// be computed.
		/// </summary>
		public double GetStopPrice(string alertID, string symbol)
		{
			if (string.IsNullOrWhiteSpace(alertID))
				return 0;

			MTAlertBase alert = null;
			if (!Items.TryGetValue(alertID, out alert))
				return 0;

			return GetStopPrice(alert, symbol);
		}

		public double GetStopPrice(MTAlertBase AlertDef, string symbol)
		{
			// Types sharing no bits with TrailingStopUpDown return 0, as do a blank symbol and an
			// alert without a trailing-stop session.
			if (Items == null || 0 == (AlertDef.AlertType & MTAlertType.TrailingStopUpDown) || string.IsNullOrWhiteSpace(symbol))
				return 0;

			var sessions = AlertManager.Sessions;
			sessions.ConfigLock.EnterWriteLock();
			try
			{
				MTAlertSessionTStop tsess = sessions[AlertDef.ID] as MTAlertSessionTStop;
				if (tsess == null)
					return 0;

				TickQuote tickQuote;
				// An up stop trails the recorded low tick and a down stop trails the recorded high
				// tick for the symbol. The tick may be missing, and it is passed to GetHistPrice
				// either way.
				bool lowStop = (AlertDef.AlertType & MTAlertType.TrailingStopUp) != 0;
				if (lowStop)
					tsess.LookupLowTick.TryGetValue(symbol, out tickQuote);
				else
					tsess.LookupHighTick.TryGetValue(symbol, out tickQuote);

				double histPrice = MTAlertHandler.GetHistPrice(AlertDef, tickQuote);
				
				// Example: a low of 50 with MainPrice 2 flagged as percent gives a delta of 1, so
				// an up stop is 51. Without the percent flag the delta is 2, so the stop is 52. A
				// down stop from a high of 50 would be 49 or 48.
				double delta = 0 != (AlertDef.AlertFlags & MTAlertFlags.MainValuePercent)
					? histPrice * AlertDef.MainPrice / 100.0
					: AlertDef.MainPrice;

				return lowStop ? histPrice + delta : histPrice - delta;
			}
			finally
			{
				sessions.ConfigLock.ExitWriteLock();
			}
		}

		public override void Save(ICrypto CryptObj, string FileName)
		{
			base.Save(CryptObj, FileName);
			// Session state is saved through the manager with the same crypto object, after the
			// alert list itself.
			AlertManager.SaveSessionInfo(CryptObj);
		}

		/// <summary>
		/// Pass only enabled AlertList
		/// </summary>
		public void RemoveOrphanAlerts(List<string> symbolList)
		{
			RemoveOrphanAlerts(null, MTAlertCategory.SingleSymbol | MTAlertCategory.MultiSymbol | MTAlertCategory.Trendline, symbolList);
		}

		/// <summary>
		/// Pass only enabled AlertList
		/// </summary>
		public List<string> RemoveOrphanAlerts(List<MTAlertBase> alertList, MTAlertCategory categories, List<string> symbolList = null)
		{
			List<MTAlertBase> removeList = new List<MTAlertBase>();
			bool local = false;

			// Without a supplied list, this call takes the read lock itself, works from a
			// snapshot, and is the only case in which matches are actually removed. A
			// caller-supplied list just gets the orphan IDs back.
			if (alertList == null)
			{
				ConfigLock.EnterReadLock();
				alertList = ToList();
				local = true;
			}

			try
			{
				if ((categories & MTAlertCategory.Portfolio) != 0)
				{
					// A portfolio alert is orphaned when its symbols string is not a key in
					// MTSettings.Portfolios. A null symbols string is checked as an empty string.
					var found = alertList.Cast<MTAlertBase>().Where(A => (A.AlertCategory & MTAlertCategory.Portfolio) != 0 && !MTSettings.Portfolios.ContainsKey(A.GetSymbols() ?? ""));
					removeList.AddRange(found);
				}

				if ((categories & MTAlertCategory.TradeFills) != 0)
				{
					// Trade-fill alerts whose symbols are GLOBAL are kept. Any other is orphaned
					// when no trade account matches its symbols string.
					var found = Items.Values.Cast<MTAlertBase>().Where(A => (A.AlertCategory & MTAlertCategory.TradeFills) > 0 && A.GetSymbols() != "GLOBAL" && MTSettings.GetTradeAccountByKey(A.GetSymbols()) == null);
					removeList.AddRange(found);
				}

				if ((categories & MTAlertCategory.Trendline) != 0)
				{
					// remove matching trendline alerts
					List<string> IDs = new List<string>();

					// Trendline alerts are picked up only when symbolList is given. IDs is ordered
					// by ID so the BinarySearch below gives correct results.
					if (symbolList != null)
					{
						IDs = Items.Values.Cast<MTAlertBase>().Where(A => (A.AlertCategory & MTAlertCategory.Trendline) != 0 && symbolList.Contains(A.GetSymbols())).OrderBy(A => A.ID).Select(A => A.ID).ToList();
					}
					// remove trendlines for victim alertIDs
					lock (MTSettings.SDRAWLock)
					{
						var sDraw = MTSettings.SDRAW;
						sDraw.RemoveTrendlinesForAlertIDs(IDs);
					}
					var found = Items.Values.Cast<MTAlertBase>().Where(A => (A.AlertCategory & MTAlertCategory.Trendline) > 0 && IDs.BinarySearch(A.ID) >= 0);
					removeList.AddRange(found);
				}

				// Caches each symbol's use count so a symbol shared by many alerts is counted once
				// for the whole pass.
				var checkedSymbols = new Dictionary<string, int>();
				if ((categories & MTAlertCategory.SingleSymbol) != 0)
				{
					foreach (var alert in Items.Values)
					{
						if ((alert.AlertCategory & MTAlertCategory.SingleSymbol) == 0)
							continue;

						string alertSymbol = alert.GetSymbols();
						if (string.IsNullOrWhiteSpace(alertSymbol) || (symbolList != null && !symbolList.Contains(alertSymbol)))
						{
							continue;
						}

						int featureCount = 0;
						if (checkedSymbols.ContainsKey(alertSymbol))
							featureCount = checkedSymbols[alertSymbol];
						else
						{
							// Use count = portfolios holding the symbol + windows indexing it
							// within the last 7 days + open intraday chart windows for it. A total
							// of 0 makes the single-symbol alert an orphan.
							featureCount = MTSettings.GetPortfoliosWithSymbol(alertSymbol).Count + MTSettings.GetWindowsWithIndexSymbol(alertSymbol, DateTime.UtcNow.AddDays(-7), true).Count + MTSettings.CurrentApp.RWinManager.GetRegWindowAll(typeof(ChartWindowIntraday), alertSymbol).Count;
							checkedSymbols[alertSymbol] = featureCount;
						}
						if (featureCount == 0)
							removeList.Add(alert);
					}
				}
				if ((categories & MTAlertCategory.MultiSymbol) != 0)
				{
					string[] alertSymbols = null;
					foreach (var alert in Items.Values)
					{
						if ((alert.AlertCategory & MTAlertCategory.MultiSymbol) == 0)
							continue;

						alertSymbols = MTUtil.ParseSymbolsToArray(alert.GetSymbols());
						// With a symbolList, only multi-symbol alerts that share at least one
						// symbol with it are checked.
						if (alertSymbols.Length == 0 || (symbolList != null && symbolList.Intersect(alertSymbols).Count() == 0))
						{
							continue;
						}

						// A multi-symbol alert is removed only when every non-blank symbol it
						// watches has a use count of 0. One symbol still in use keeps the whole
						// alert.
						bool remove = true;
						foreach (var alertSymbol in alertSymbols)
						{
							if (string.IsNullOrWhiteSpace(alertSymbol))
							{
								continue;
							}

							int featureCount = 0;
							if (checkedSymbols.ContainsKey(alertSymbol))
								featureCount = checkedSymbols[alertSymbol];
							else
							{
								featureCount = MTSettings.GetPortfoliosWithSymbol(alertSymbol).Count + MTSettings.GetWindowsWithIndexSymbol(alertSymbol, DateTime.UtcNow.AddDays(-7), true).Count + MTSettings.CurrentApp.RWinManager.GetRegWindowAll(typeof(ChartWindowIntraday), alertSymbol).Count;
								checkedSymbols[alertSymbol] = featureCount;
							}
							if (featureCount != 0)
								remove = false;
						}
						if (remove)
							removeList.Add(alert);
					}
				}
			}
			finally
			{
				if (local)
					ConfigLock.ExitReadLock();
			}

			// Now remove the alert entryies outside of the ConfigLock
			if (local)
			{
				// Removal happens after the read lock is released because Remove takes the write
				// lock.
				foreach (MTAlertBase alert in removeList)
				{
					Remove(alert.ID);
				}
			}

			var IDs2 = removeList.Select(X => X.ID).ToList();
			return IDs2;
		}

		public List<string> GetOrphanAlertSymbols()
		{
			return GetOrphanAlertSymbols(null, MTAlertCategory.SingleSymbol | MTAlertCategory.MultiSymbol);
		}

		/// <summary>
		/// Uses the same use-count test as RemoveOrphanAlerts but removes nothing; it returns each
		/// unused symbol once. Trendline alerts are checked like single-symbol ones.
		/// </summary>
		public List<string> GetOrphanAlertSymbols(List<MTAlertBase> alertList, MTAlertCategory categories)
		{
			Dictionary<string, int> checkedSymbols = new Dictionary<string, int>();
			Dictionary<string, int> removeSymbols = new Dictionary<string, int>();
			if (alertList == null)
				alertList = ToList();

			// Not supported:  MTAlertCategory.Portfolio | MTAlertCategory.TradeFills

			if ((categories & (MTAlertCategory.SingleSymbol | MTAlertCategory.Trendline)) != 0)
			{
				foreach (var alert in alertList)
				{
					if ((alert.AlertCategory & (MTAlertCategory.SingleSymbol | MTAlertCategory.Trendline)) == 0)
						continue;

					string alertSymbol = alert.GetSymbols();
					if (string.IsNullOrWhiteSpace(alertSymbol))
					{
						continue;
					}

					int featureCount = 0;
					if (checkedSymbols.ContainsKey(alertSymbol))
						featureCount = checkedSymbols[alertSymbol];
					else
					{
						featureCount = MTSettings.GetPortfoliosWithSymbol(alertSymbol).Count + MTSettings.GetWindowsWithIndexSymbol(alertSymbol, DateTime.UtcNow.AddDays(-7), true).Count + MTSettings.CurrentApp.RWinManager.GetRegWindowAll(typeof(ChartWindowIntraday), alertSymbol).Count;
						checkedSymbols[alertSymbol] = featureCount;

					}
					if (featureCount == 0)
						removeSymbols[alertSymbol] = 1;
				}
			}
			if ((categories & MTAlertCategory.MultiSymbol) != 0)
			{
				string[] alertSymbols = null;
				foreach (var alert in alertList)
				{
					if ((alert.AlertCategory & MTAlertCategory.MultiSymbol) == 0)
						continue;

					alertSymbols = MTUtil.ParseSymbolsToArray(alert.GetSymbols());
					if (alertSymbols.Length == 0)
					{
						continue;
					}

					bool remove = true;
					foreach (var alertSymbol in alertSymbols)
					{
						if (string.IsNullOrWhiteSpace(alertSymbol))
						{
							continue;
						}

						int featureCount = 0;
						if (checkedSymbols.ContainsKey(alertSymbol))
							featureCount = checkedSymbols[alertSymbol];
						else
						{
							featureCount = MTSettings.GetPortfoliosWithSymbol(alertSymbol).Count + MTSettings.GetWindowsWithIndexSymbol(alertSymbol, DateTime.UtcNow.AddDays(-7), true).Count + MTSettings.CurrentApp.RWinManager.GetRegWindowAll(typeof(ChartWindowIntraday), alertSymbol).Count;
							checkedSymbols[alertSymbol] = featureCount;

						}
						if (featureCount != 0)
							remove = false;
					}
					// When a multi-symbol alert is entirely unused, all of its parsed symbols are
					// listed, since the dictionary keys keep each symbol only once.
					if (remove)
					{
						foreach (var alertSymbol in alertSymbols)
						{
							removeSymbols[alertSymbol] = 1;
						}
					}
				}
			}

			return removeSymbols.Keys.ToList();
		}

		public List<MTAlertBase> ToList()
		{
			// Returns null rather than an empty list when Items is null.
			if (Items == null) return null;

			ConfigLock.EnterReadLock();
			try
			{
				return Items.Values.ToList();
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}
		}

		protected override void PostOpen(bool forStoreOnly)
		{
			// Items is pointed at this object's ConfigLock so dictionary operations and this
			// class's locked sections guard the same data.
			Items.ConfigLock = ConfigLock;
			VersionUpdateLayout(this);
		}

		public static readonly Version SPREAD_RenameVer = new Version(1, 1, 8802, 148);
		public static readonly Version MP3_RenameVer = new Version(1, 1, 9255, 5);
		public static readonly Version FILLS_BuySellVer = new Version(1, 1, 9790, 302);

		/// <summary>
		/// Each block runs when the file's LastAppVersion is older than its threshold. A missing
		/// version runs them all. The blocks are ordered, so a very old file gets every upgrade in
		/// turn.
		/// </summary>
		public static void VersionUpdateLayout(MTAlerts alerts)
		{
			if (alerts.Items != null && (alerts.LastAppVersion == null || alerts.LastAppVersion < SPREAD_RenameVer))
			{
				foreach (var item in alerts.Items)
				{
					// [SPREAD] and [SPREAD%] tags in the note and speech text are rewritten to the
					// day-range tags, and blank texts are skipped.
					const string NewDayRangeTag = "[DAYRANGE]";
					const string NewDayRange_P_TBLTag = "[DAYRANGE%]";

					if (!string.IsNullOrWhiteSpace(item.Value.Note))
						item.Value.Note = item.Value.Note.ReplaceAll("[SPREAD]", NewDayRangeTag).ReplaceAll("[SPREAD%]", NewDayRange_P_TBLTag);
					if (!string.IsNullOrWhiteSpace(item.Value.SpeechNote))
						item.Value.SpeechNote = item.Value.SpeechNote.ReplaceAll("[SPREAD]", NewDayRangeTag).ReplaceAll("[SPREAD%]", NewDayRange_P_TBLTag);
				}
			}

			if (alerts.Items != null && (alerts.LastAppVersion == null || alerts.LastAppVersion < MP3_RenameVer))
			{
				foreach (var item in alerts.Items)
				{
					// Only these two built-in sound names move from .wav to .mp3, matched without
					// regard to case. Custom paths are left as they are.
					if (item.Value.NotifyAudioCustPath?.Equals("Tone.wav", StringComparison.InvariantCultureIgnoreCase) == true) item.Value.NotifyAudioCustPath = "Tone.mp3";
					if (item.Value.NotifyAudioCustPath?.Equals("Train Bell.wav", StringComparison.InvariantCultureIgnoreCase) == true) item.Value.NotifyAudioCustPath = "Train Bell.mp3";
					if (item.Value.NotifyDownAudioCustPath?.Equals("Tone.wav", StringComparison.InvariantCultureIgnoreCase) == true) item.Value.NotifyDownAudioCustPath = "Tone.mp3";
					if (item.Value.NotifyDownAudioCustPath?.Equals("Train Bell.wav", StringComparison.InvariantCultureIgnoreCase) == true) item.Value.NotifyDownAudioCustPath = "Train Bell.mp3";
					if (item.Value.NotifyUpAudioCustPath?.Equals("Tone.wav", StringComparison.InvariantCultureIgnoreCase) == true) item.Value.NotifyUpAudioCustPath = "Tone.mp3";
					if (item.Value.NotifyUpAudioCustPath?.Equals("Train Bell.wav", StringComparison.InvariantCultureIgnoreCase) == true) item.Value.NotifyUpAudioCustPath = "Train Bell.mp3";
				}
			}

			if (alerts.Items != null && (alerts.LastAppVersion == null || alerts.LastAppVersion < FILLS_BuySellVer))
			{
				foreach (var item in alerts.Items)
				{
					// Trade-fill alerts copy their up colour and up sound into the down settings,
					// and only when highlighting or a custom sound is turned on.
					if ((item.Value.AlertType & MTAlertType.TradeFill) == 0)
						continue;

					if (item.Value.Notify_HighlightRow)
					{
						item.Value.NotifyDownColorValue = item.Value.NotifyColorValue;
					}
					if (item.Value.Notify_AudioCust)
					{
						item.Value.NotifyDownAudioCustPath = item.Value.NotifyUpAudioCustPath;
					}
				}
			}
		}

		/// <summary>
		/// Lists the types offered for a category, using the combined up/down forms. A category not
		/// listed here, such as a combination of category flags, gives null.
		/// </summary>
		public static List<MTAlertType> GetTypes(MTAlertCategory AlertCategory)
		{
			List<MTAlertType> alertTypes = null;
			switch (AlertCategory)
			{
				case MTAlertCategory.Trendline:
					alertTypes = new List<MTAlertType>()
					{
						MTAlertType.TrendlineUpDown,
						MTAlertType.FibRetracementUpDown,
						MTAlertType.FibExpansionUpDown
					};
					break;
				case MTAlertCategory.TradeFills:
					alertTypes = new List<MTAlertType>()
					{
						MTAlertType.TradeFill
					};
					break;
				case MTAlertCategory.SingleSymbol:
					alertTypes = new List<MTAlertType>()
					{
						MTAlertType.PriceUpDown,
						MTAlertType.CrossingUpDown,
						MTAlertType.CrossingUpDownRangePercent,
						MTAlertType.MovingUpDown,
						MTAlertType.MovingUpDownPT,
						MTAlertType.NewHighLow,
						MTAlertType.NewHighLow52,
						MTAlertType.TrailingStopUpDown,
						MTAlertType.PivotPointUpDown,
						MTAlertType.TradeSize,
						MTAlertType.News,
						MTAlertType.Reminder,
						MTAlertType.Volume,
						MTAlertType.VolumeInc
					};
					break;
				case MTAlertCategory.MultiSymbol:
				// Multi-symbol, portfolio and global alerts share one list, which lacks the
				// single-symbol price and crossing types.
				case MTAlertCategory.Portfolio:
				case MTAlertCategory.Global:
					alertTypes = new List<MTAlertType>()
					{
						MTAlertType.MovingUpDown,
						MTAlertType.MovingUpDownPT,
						MTAlertType.NewHighLow,
						MTAlertType.NewHighLow52,
						MTAlertType.TrailingStopUpDown,
						MTAlertType.PivotPointUpDown,
						MTAlertType.TradeSize,
						MTAlertType.News,
						MTAlertType.Reminder,
						MTAlertType.Volume,
						MTAlertType.VolumeInc
					};
					break;
			}


			return alertTypes;
		}

		/// <summary>
		/// Returns null for types without an icon (trailing stop up/down, volume, column, volume
		/// increase, custom) and for any type not listed.
		/// </summary>
		public static Image GetAlertTypeImage(MTAlertType alertType)
		{
			switch (alertType)
			{
				case MTAlertType.PivotPointUp:
					return PRIRONOR.Properties.Resources.alert_pivotup;
				case MTAlertType.PivotPointDown:
					return PRIRONOR.Properties.Resources.alert_pivotdown;
				case MTAlertType.PivotPointUpDown:
					return PRIRONOR.Properties.Resources.alert_pivotupdown;
				case MTAlertType.PriceUp:
					return PRIRONOR.Properties.Resources.alert_priceup;
				case MTAlertType.PriceDown:
					return PRIRONOR.Properties.Resources.alert_pricedown;
				case MTAlertType.PriceUpDown:
					return PRIRONOR.Properties.Resources.alert_priceupdown;
				case MTAlertType.CrossingUp:
					return PRIRONOR.Properties.Resources.alert_crossup;
				case MTAlertType.CrossingDown:
					return PRIRONOR.Properties.Resources.alert_crossdown;
				case MTAlertType.CrossingUpDown:
					return PRIRONOR.Properties.Resources.alert_crossupdown;
				case MTAlertType.CrossingUpRangePercent:
					return PRIRONOR.Properties.Resources.alert_crossup;
				case MTAlertType.CrossingDownRangePercent:
					return PRIRONOR.Properties.Resources.alert_crossdown;
				case MTAlertType.CrossingUpDownRangePercent:
					return PRIRONOR.Properties.Resources.alert_crossupdown;
				case MTAlertType.MovingUp:
					return PRIRONOR.Properties.Resources.alert_moveup;
				case MTAlertType.MovingDown:
					return PRIRONOR.Properties.Resources.alert_movedown;
				case MTAlertType.MovingUpDown:
					return PRIRONOR.Properties.Resources.alert_movingupdown;
				case MTAlertType.MovingUpPT:
					return PRIRONOR.Properties.Resources.alert_moveuppt;
				case MTAlertType.MovingDownPT:
					return PRIRONOR.Properties.Resources.alert_movedownpt;
				case MTAlertType.MovingUpDownPT:
					return PRIRONOR.Properties.Resources.alert_movingupdownpt;
				case MTAlertType.NewHigh:
					return PRIRONOR.Properties.Resources.alert_newhigh;
				case MTAlertType.NewLow:
					return PRIRONOR.Properties.Resources.alert_newlow;
				case MTAlertType.NewHighLow:
					return PRIRONOR.Properties.Resources.alert_newhighlow;
				case MTAlertType.NewHigh52:
					return PRIRONOR.Properties.Resources.alert_newhigh52;
				case MTAlertType.NewLow52:
					return PRIRONOR.Properties.Resources.alert_newlow52;
				case MTAlertType.NewHighLow52:
					return PRIRONOR.Properties.Resources.alert_newhighlow52;
				case MTAlertType.TrailingStopUp:
					return PRIRONOR.Properties.Resources.alert_trailingstopup;
				case MTAlertType.TrailingStopDown:
					return PRIRONOR.Properties.Resources.alert_trailingstopdown;
				case MTAlertType.TrailingStopUpDown:
					break;	// no image
				case MTAlertType.Volume:   // no image
					break;
				case MTAlertType.TradeSize:
					return PRIRONOR.Properties.Resources.alert_tradesize;
				case MTAlertType.TrendlineUp:
					return PRIRONOR.Properties.Resources.alert_trendlineup;
				case MTAlertType.TrendlineDown:
					return PRIRONOR.Properties.Resources.alert_trendlinedown;
				case MTAlertType.TrendlineUpDown:
					return PRIRONOR.Properties.Resources.alert_trendlineupdown;
				case MTAlertType.FibRetracementDown:
					return PRIRONOR.Properties.Resources.alert_fibtracedown;
				case MTAlertType.FibRetracementUp:
					return PRIRONOR.Properties.Resources.alert_fibtraceup;
				case MTAlertType.FibRetracementUpDown:
					return PRIRONOR.Properties.Resources.alert_fibtraceupdown;
				case MTAlertType.FibExpansionUp:
					return PRIRONOR.Properties.Resources.alert_fibexpup;
				case MTAlertType.FibExpansionDown:
					return PRIRONOR.Properties.Resources.alert_fibexpdown;
				case MTAlertType.FibExpansionUpDown:
					return PRIRONOR.Properties.Resources.alert_fibexpupdown;
				case MTAlertType.News:
					return PRIRONOR.Properties.Resources.alert_news;
				case MTAlertType.Column:   // no image
					break;
				case MTAlertType.Reminder:
					return PRIRONOR.Properties.Resources.alert_reminder;
				case MTAlertType.TradeFillFull:
					return PRIRONOR.Properties.Resources.alert_tradefill;
				case MTAlertType.TradeFillPartial:
					return PRIRONOR.Properties.Resources.alert_parttradefill;
				case MTAlertType.TradeFill:
					return PRIRONOR.Properties.Resources.alert_tradefill;
				case MTAlertType.VolumeInc:   // no image
					break;
				case MTAlertType.Custom:   // no image
					break;
			}
			return null;
		}

		public string DebugLogTriggered()
		{
			// Writes one indented line per triggered payload while holding the read lock. Paintbar
			// payloads add their chart, instance, index, name and message fields.
			StringBuilder sw = new StringBuilder();
			ConfigLock.EnterReadLock();
			try
			{
				foreach (var payload in TriggeredAlerts)
				{
					if (payload is AlertTriggerPayloadPB)
					{
						var plPB = payload as AlertTriggerPayloadPB;
						sw.AppendLine(string.Format("\t\tTRIGGERED PAYLOAD: KEY={0}, AlertDef.ID={1}, AlertType={2}, Symbol={3}, ChartStoredID={4}, PaintbarInstanceID={5}, PaintbarAlertIndex={6}, PaintbarName={7}, AlertMessage={8}", payload.Key, payload.AlertDef.ID, payload.AlertType, payload.SymbolStr, plPB.ChartStoredID, plPB.PaintbarInstanceID, plPB.PaintbarAlertIndex, plPB.PaintbarName, plPB.AlertMessage));
						continue;
					}
					sw.AppendLine(string.Format("\t\tTRIGGERED PAYLOAD: KEY={0}, AlertDef.ID={1}, AlertType={2}, Symbol={3}", payload.Key, payload.AlertDef.ID, payload.AlertType, payload.SymbolStr));
				}
				return sw.ToString();
			}
			finally
			{
				ConfigLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Finds trendline alerts that no longer have a chart drawing and creates a selected line
		/// drawing for each from the alert's stored coordinates.
		/// </summary>
		public void GenerateOrphanedTrendlines()
		{
			var newTLs = new List<MTAlertTrendline>();
			var alertIDs = new List<string>();
			ConfigLock.EnterUpgradeableReadLock();
			try
			{
				var keys = Items.Keys.ToList();
				// IDs are collected under the upgradeable read lock and the lock is released
				// before the drawing store is touched.
				for (int x = keys.Count - 1; x >= 0; x--)
				{
					MTAlertBase alert = Items[keys[x]];
					if (alert != null && alert is MTAlertTrendline)
					{
						alertIDs.Add(keys[x]);
					}
				}
			}
			finally
			{
				ConfigLock.ExitUpgradeableReadLock();
			}

			// The IDs are handed over sorted. LeaveOnlyOrphanedAlertIDs prunes the list in place,
			// through ref, down to the IDs that have no drawing.
			alertIDs.Sort();
			MTSettings.SDRAW.LeaveOnlyOrphanedAlertIDs(ref alertIDs);

			foreach (var ID in alertIDs)
			{
				MTAlertBase alert;
				Items.TryGetValue(ID, out alert);
				var tl = alert as MTAlertTrendline;

				var drawID = tl.GenerateChartLineID();
				// Alerts for which GenerateChartLineID returns a blank ID get no drawing.
				if (!string.IsNullOrWhiteSpace(drawID))
				{
					ChartDrawItem_Line newDrawItem = new ChartDrawItem_Line();
					newDrawItem.Flags |= DrawItemFlags.Selected;
					if (tl.ExtendRight)
						newDrawItem.Flags |= DrawItemFlags.ExtendRight;
					newDrawItem.Coords[0].XDT = tl.LeftX;
					newDrawItem.Coords[0].Y = tl.LeftY;
					newDrawItem.Coords[1].XDT = tl.RightX;
					newDrawItem.Coords[1].Y = tl.RightY;
					newDrawItem.AlertID = ID;
					// The index returned by the drawing store is saved in the alert's LineID,
					// linking the alert to the new drawing.
					int drawItemIndex = MTSettings.SDRAW.AddDrawItem(drawID, newDrawItem, 0);
					tl.LineID = drawItemIndex;
				}
			}
		}
	}




}	// END NAMESPACE=PRIRONOR
