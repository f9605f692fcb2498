/*
 * Wraps one alert definition with trigger state for each key and price-picking delegates, and
 * routes quote updates to the overridable QuoteChanged. The constructor chooses bid, ask, last, or
 * last-clamped-to-spread functions from the definition's price-basis flags. Subscribe builds a
 * subscriber by category that calls DATA_QuoteChanged, which either runs QuoteChanged at once or,
 * when DoAsyncUpdates is set, hands it to the manager's update queue. Each key's stats in
 * TriggerStats cycle through armed, triggered and cleared. SetTriggered makes the state changes,
 * while CheckStats, UpdateAlertStats and CanTrigger compare NextClearDate and NextArmDate with UTC
 * now to clear or rearm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public class MTAlertHandler
	{
		public MTAlertHandler(MTAlertManager newManager, MTAlertBase newAlertDef)
		{
			// IsDeveloper is static, so each new handler overwrites the value seen by all
			// handlers.
			IsDeveloper = MTSettings.IsDeveloper && MTSettings.IsDevEnvironment;
			// Interlocked.Increment returns the incremented value, so the first handler gets 2 and
			// concurrent constructions never share an ID.
			AlertID = Interlocked.Increment(ref nextAlertID);
			AlertManager = newManager;
			AlertDef = newAlertDef;

			// Only the price-basis bits matter here; a definition with none of them set is treated
			// as last-inside-spread.
			var alertFlags = AlertDef.AlertFlags & MTAlertFlags.BasedOnMASK;
			if (alertFlags == MTAlertFlags.None)
				alertFlags |= MTAlertFlags.BasedOnLASTInsideSpread;

			// A masked value matching none of these four cases leaves all three price delegates
			// null.
			switch (alertFlags)
			{
				case MTAlertFlags.BasedOnBID:
					ActionPrice = ActionPriceBid;
					ActionTickPrice = ActionTickPriceBid;
					HistPrice = HistPriceBid;
					break;
				case MTAlertFlags.BasedOnASK:
					ActionPrice = ActionPriceAsk;
					ActionTickPrice = ActionTickPriceAsk;
					HistPrice = HistPriceAsk;
					break;
				case MTAlertFlags.BasedOnLAST:
					ActionPrice = ActionPriceLast;
					ActionTickPrice = ActionTickPriceLast;
					HistPrice = HistPriceLast;
					break;
				case MTAlertFlags.BasedOnLASTInsideSpread:
					ActionPrice = ActionPriceSpread;
					ActionTickPrice = ActionTickPriceSpread;
					HistPrice = HistPriceSpread;
					break;
			}

			if (!String.IsNullOrWhiteSpace(AlertDef.IgnoreSymbols))
			{
				// Distinct keeps Dictionary.Add below from throwing on a repeated symbol; if
				// nothing parses, IgnoreSymbols stays null, which DATA_QuoteChanged reads as
				// ignoring no symbol.
				string[] ary = MTUtil.ParseSymbolsToArray(AlertDef.IgnoreSymbols).Distinct().ToArray();

				if(ary != null && ary.Length > 0)
				{
					IgnoreSymbols = new Dictionary<string, bool>();
					foreach (string symbol in ary)
					{
						IgnoreSymbols.Add(symbol, true);
					}
				}
			}
		}

		/// <summary>
		/// Static form of the constructor's HistPrice choice, except that an unmatched flag
		/// combination falls back to the last price instead of leaving no function.
		/// </summary>
		public static double GetHistPrice(MTAlertBase AlertDef, TickQuote tick)
		{
			var alertFlags = AlertDef.AlertFlags & MTAlertFlags.BasedOnMASK;

			if (alertFlags == MTAlertFlags.None)
				alertFlags |= MTAlertFlags.BasedOnLASTInsideSpread;

			switch (alertFlags)
			{
				case MTAlertFlags.BasedOnBID:
					return HistPriceBid(tick);
				case MTAlertFlags.BasedOnASK:
					return HistPriceAsk(tick);
				case MTAlertFlags.BasedOnLASTInsideSpread:
					return HistPriceSpread(tick);
				case MTAlertFlags.BasedOnLAST:
				default:
					return HistPriceLast(tick);
			}
		}

		/// <summary>
		/// A key not yet present gets a new stats object on first lookup, so every query through
		/// here also registers that key.
		/// </summary>
		protected MTAlertHandlerStats GetTriggerStats(string key)
		{
			return TriggerStats.GetValueAddIfNotExist(key, () => new MTAlertHandlerStats(true));
		}

		public virtual void ArmAlert()
		{
			// Only keys already registered in TriggerStats are armed; with none, nothing happens.
			var keyList = TriggerStats.KeyList;
			foreach (var key in keyList)
			{
				ArmAlert(key);
			}
		}

		public virtual void ArmAlert(string key)
		{
			// Empty or whitespace keys all share the "**NA**" entry; SetTriggered, CanTrigger and
			// IsTriggered map them the same way.
			if (String.IsNullOrWhiteSpace(key))
				key = "**NA**";

			MTAlertHandlerStats stats = GetTriggerStats(key);
			// Resetting NextArmDate to MinValue marks that no rearm is pending, which CheckStats
			// and CanTrigger test for.
			lock (stats)
			{
				stats.IsArmed = true;
				stats.IsTriggered = false;
				stats.NextArmDate = DateTime.MinValue;
				stats.NextClearDate = DateTime.MinValue;
			}

			if (MTLogging.Level(10) && !AlertDef.IsNotifyImmediateClear)
				Trace.WriteLine($"ALERT ARMED ID={AlertDef.ID}, Desc={AlertDef.GetDesc()}, Key={key}, NotifyFlags={AlertDef.NotifyFlags} ");
		}

		/// <summary>
		/// Returns (definition ID, key) pairs for triggered keys whose clear time has passed, or
		/// null when there are none; unlike UpdateAlertStats it does not clear them. Untriggered
		/// keys whose scheduled rearm time has passed are rearmed in place.
		/// </summary>
		public virtual List<KeyValuePair<string, string>> CheckStats()
		{
			// Works on a snapshot so keys added by other calls during the loop do not disturb the
			// iteration.
			List<KeyValuePair<string, MTAlertHandlerStats>> statsColl = TriggerStats.ToList();
			List<KeyValuePair<string, string>> clearedList = null;

			foreach (var trigStat in statsColl)
			{
				bool doClear = false;
				lock (trigStat.Value)
				{
					if (trigStat.Value.IsTriggered)
					{
						if (trigStat.Value.NextClearDate <= DateTime.UtcNow)
							doClear = true;
					}
					else
					{
						// ArmAlert takes the same lock again; C# locks are reentrant on one
						// thread, so this does not block.
						if (trigStat.Value.NextArmDate > DateTime.MinValue && trigStat.Value.NextArmDate <= DateTime.UtcNow)
							ArmAlert(trigStat.Key);
					}
				}
				if (doClear)
				{
					if (clearedList == null)
						clearedList = new List<KeyValuePair<string, string>>();
					
					clearedList.Add(new KeyValuePair<string, string>(AlertDef.ID, trigStat.Key));
				}
			}
			return clearedList;
		}

		/// <summary>
		/// Returns false when the key is already in the requested state. Triggering schedules the
		/// auto-clear; clearing disarms, schedules the rearm, calls ClearCache, and rearms at once
		/// if no delay is left.
		/// </summary>
		public virtual bool SetTriggered(string key, bool value)
		{
			DateTime now = DateTime.UtcNow;

			if (String.IsNullOrWhiteSpace(key))
				key = "**NA**";

			MTAlertHandlerStats stats = GetTriggerStats(key);
			lock (stats)
			{
				if (value)
				{
					if (stats.IsTriggered)
						return false;

					stats.IsTriggered = true;
					stats.LastTriggeredDate = now;
					stats.NextArmDate = DateTime.MinValue;

					// long.MaxValue means never auto-clear; it is mapped straight to
					// DateTime.MaxValue because AddTicks with that many ticks would overflow and
					// throw. Otherwise, a trigger at 10:00 with five minutes of ticks clears at
					// 10:05.
					if (AlertDef.NotifyAutoClearTicks == long.MaxValue)
						stats.NextClearDate = DateTime.MaxValue;
					else
						stats.NextClearDate = stats.LastTriggeredDate.AddTicks(AlertDef.NotifyAutoClearTicks);
				}
				else
				{
					if (!stats.IsTriggered)
						return false;

					if(MTLogging.Level(10) && !AlertDef.IsNotifyImmediateClear)
						Trace.WriteLine($"MTAlertHandler: ALERT CLEARING ID={AlertDef.ID}, Desc={AlertDef.GetDesc()}, Key={key}");

					stats.IsTriggered = false;
					stats.IsArmed = false;
					stats.LastClearedDate = now;
					stats.NextArmDate = stats.LastClearedDate.AddTicks(AlertDef.NotifyRestartTicks);
					stats.NextClearDate = DateTime.MinValue;
					ClearCache(key);

					// With NotifyRestartTicks of zero, NextArmDate equals now and the key is
					// rearmed in the same call.
					if (stats.NextArmDate <= now)
						ArmAlert(key);
				}
			}

			return true;
		}

		/// <summary>
		/// Recomputes pending dates from the definition's current timing values, so edited settings
		/// apply to keys already tracked. Due clears go through the manager's TriggeredAlertClear
		/// after the lock is released.
		/// </summary>
		public virtual void UpdateAlertStats()
		{
			var statsColl = TriggerStats.ToList();

			foreach (var trigStat in statsColl)
			{
				bool doClear = false;
				lock (trigStat.Value)
				{
					if (trigStat.Value.IsTriggered)
					{
						if (AlertDef.NotifyAutoClearTicks == long.MaxValue)
							trigStat.Value.NextClearDate = DateTime.MaxValue;
						else
							trigStat.Value.NextClearDate = trigStat.Value.LastTriggeredDate.AddTicks(AlertDef.NotifyAutoClearTicks);

						if (trigStat.Value.NextClearDate <= DateTime.UtcNow)
							doClear = true;
					}
					else
					{
						// Only a rearm still in the future is recomputed; one already due keeps
						// its date and is armed just below.
						if (trigStat.Value.NextArmDate > DateTime.UtcNow)
							trigStat.Value.NextArmDate = trigStat.Value.LastClearedDate.AddTicks(AlertDef.NotifyRestartTicks);
						if (trigStat.Value.NextArmDate > DateTime.MinValue && trigStat.Value.NextArmDate <= DateTime.UtcNow)
							ArmAlert(trigStat.Key);
					}
				}
				if (doClear)
					AlertManager.Alerts.TriggeredAlertClear(AlertDef.ID, trigStat.Key);
			}
		}

		/// <summary>
		/// Returns false while the key is triggered and its clear time has not passed, or while a
		/// rearm is scheduled in the future. For example, with a one-minute restart delay and a
		/// clear just done, NextArmDate is a minute ahead, so this returns false.
		/// </summary>
		public virtual bool CanTrigger(string key)
		{
			bool canTrigger = true;

			if (String.IsNullOrWhiteSpace(key))
				key = "**NA**";

			MTAlertHandlerStats stats = GetTriggerStats(key);

			bool doClear = false;
			DateTime nextArmDate = DateTime.MinValue;
			DateTime now = DateTime.UtcNow;

			lock (stats)
			{
				nextArmDate = stats.NextArmDate;
				if (stats.IsTriggered)
				{
					// Uses a strict comparison, so a clear time equal to now still blocks here,
					// while CheckStats and UpdateAlertStats treat it as due.
					if (stats.NextClearDate < now)
					{
						doClear = true;
					}
					else
						canTrigger = false;
				}

			}

			if (doClear)
			{
				AlertManager.Alerts.TriggeredAlertClear(AlertDef.ID, key);
				lock (stats)
				{
					// NextArmDate is read again because the manager's clear may have scheduled a
					// new rearm for this key.
					nextArmDate = stats.NextArmDate;
				}
			}

			if (canTrigger && nextArmDate > DateTime.MinValue)
			{
				if (nextArmDate > now)
				{
					canTrigger = false;
				}
				else
					ArmAlert(key);
			}


			return canTrigger;
		}

		public virtual bool IsTriggered(string key)
		{
			if (String.IsNullOrWhiteSpace(key))
				key = "**NA**";
			MTAlertHandlerStats stats = GetTriggerStats(key);
			// Reads the flag without taking the stats lock, and registers the key if it is new.
			return stats.IsTriggered;
		}

		/// <summary>
		/// Checks MTSymbol flags to see if symbol should generate alerts
		/// </summary>
		/// <returns></returns>
		public bool IsAlertableSymbol(SymbolData dataSource)
		{
			return (!dataSource.IsSeparator && !dataSource.IsPortfolio && !dataSource.IsCash);
		}

		/// <summary>
		/// Returns true when RTH-only is off or when the symbol or its time frame cannot be found,
		/// so missing data never suppresses an alert.
		/// </summary>
		protected bool IsRTH(string symbol, DateTime date = default)
		{
			if (!AlertDef.NotifyRTHOnly)
				return true;

			SymbolData symData = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbol, true);
			if (symData == null)
				return true;

			TimeFrame timeFrame = MTUtil.GetTimeFrameOrDefault(symData.TimeFrameID);
			if (timeFrame == null)
				return true;

			return timeFrame.IsRTH(date, AlertDef.NotifyIgnoreSessionStartDuration);
		}

		/// <summary>
		/// IsRTH at the current synced time, which is handed back.
		/// </summary>
		protected bool IsRTH(string symbol, out DateTime currentTime)
		{
			currentTime = Shared.MTUtil.UtcNowSynced;
			return IsRTH(symbol, currentTime);
		}

		public static bool IsDeveloper = false;

		public MTAlertBase AlertDef
		{
			get => _alertDef;
			protected set => _alertDef = value;
		}

		/// <summary>
		/// Assigned once in the constructor from the price-basis flags; subclasses call these so
		/// they do not depend on which basis was chosen.
		/// </summary>
		public Func<SymbolData, double> ActionPrice;
		public Func<TickQuote, float> ActionTickPrice;
		public Func<TickQuote, double> HistPrice;

		private double ActionPriceBid(SymbolData symData)
		{
			return ((SymbolPersistentData)symData).Bid;
		}
		private double ActionPriceAsk(SymbolData symData)
		{
			return ((SymbolPersistentData)symData).Ask;
		}
		private double ActionPriceLast(SymbolData symData)
		{
			return ((SymbolPersistentData)symData).Last;
		}
		private double ActionPriceSpread(SymbolData symData)
		{
			// Takes the higher of bid and last, then caps it at the ask when an ask exists. For
			// example, bid 10.00, last 10.05 and ask 10.03 give 10.03; with ask 0 the result is
			// 10.05.
			double price = Math.Max(((SymbolPersistentData)symData).Bid, ((SymbolPersistentData)symData).Last);
			if (((SymbolPersistentData)symData).Ask != 0)
				price = Math.Min(((SymbolPersistentData)symData).Ask, price);

			return price;
		}
		private float ActionTickPriceBid(TickQuote tick)
		{
			return tick.Bid;
		}
		private float ActionTickPriceAsk(TickQuote tick)
		{
			return tick.Ask;
		}
		private float ActionTickPriceLast(TickQuote tick)
		{
			return tick.Price;
		}
		private float ActionTickPriceSpread(TickQuote tick)
		{
			float price = Math.Max(tick.Bid, tick.Price);
			if (tick.Ask != 0)
				price = Math.Min(tick.Ask, price);

			return price;
		}
		public static double HistPriceBid(TickQuote tick)
		{
			// A zero bid falls back to the trade price; HistPriceAsk does the same for a zero ask.
			if (tick.Bid != 0)
				return tick.Bid.ToDouble();
			else
				return tick.Price.ToDouble();
		}
		public static double HistPriceAsk(TickQuote tick)
		{
			if (tick.Ask != 0)
				return tick.Ask.ToDouble();
			else
				return tick.Price.ToDouble();
		}
		public static double HistPriceLast(TickQuote tick)
		{
			return tick.Price.ToDouble();
		}
		public static double HistPriceSpread(TickQuote tick)
		{
			float price = Math.Max(tick.Bid, tick.Price);
			if (tick.Ask != 0)
				price = Math.Min(tick.Ask, price);

			return price.ToDouble();
		}
		/// <summary>
		/// Advances tickIndex, with negatives clamped to 0, to the first tick whose QuoteTimeTicks
		/// is at least minTime; a minTime of 0 takes the tick at the index as is. Returns false if
		/// the last tick is reached without a match. On an exception it logs, sets tickIndex to -1
		/// and returns a default tick.
		/// </summary>
		protected bool GetHistTick(SymbolData symData, ref int tickIndex, long minTime, out TickQuote tick)
		{
			bool retVal;
			try
			{
				if (tickIndex < 0)
					tickIndex = 0;
				tick = symData.GetTick(tickIndex, false);

				while (minTime != 0 && tick.QuoteTimeTicks < minTime)
				{
					if (tickIndex == symData.NumTicks - 1)
					{
						return false;
					}
					tick = symData.GetTick(++tickIndex, false);
				}
				retVal = true;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, $"MTAlertHandler.GetHistTick for {GetType()}: {symData.Symbol}, tickIndex={tickIndex}, minTime={minTime}");
				tick = default;
				tickIndex = -1;
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// When true, DATA_QuoteChanged may queue recalculation on the manager instead of relying
		/// on the synchronous call alone.
		/// </summary>
		protected bool DoAsyncUpdates { get; set; }

		/// <summary>
		/// Adds a subscription for each symbol in the alert
		/// </summary>
		public virtual void Start()
		{
			// Subscriptions are made before arming, so keys registered while subscribing are
			// included in the arm pass.
			Subscribe();

			ArmAlert();
		}

		/// <summary>
		/// Removed any subscriptions
		/// </summary>
		public virtual void Stop()
		{
			if (AlertSubscriber != null)
				AlertSubscriber.Unsubscribe();
		}

		public virtual void ClearCache(string key) { }

		public MTAlertSubscriberBase AlertSubscriber = null;
		protected readonly MTAlertManager AlertManager = null;
		public Dictionary<string, bool> IgnoreSymbols = null;

		private MTAlertBase _alertDef;
		private TDictionary<string, MTAlertHandlerStats> TriggerStats = new TDictionary<string, MTAlertHandlerStats>();

		public readonly long AlertID;
		private static long nextAlertID = 1;

		public virtual void TimerCallback(object state)
		{
		}

		public virtual void Subscribe()
		{
			try
			{
				// A handler creates at most one subscriber; repeated calls keep the existing one.
				if (AlertSubscriber == null)
				{
					switch (AlertDef.AlertCategory)
					{
						case MTAlertCategory.SingleSymbol:
						case MTAlertCategory.Trendline:
							AlertSubscriber = new MTAlertSubscriberSingleQuote(this, AlertDef.GetSymbols(), DATA_QuoteChanged);
							break;
						case MTAlertCategory.MultiSymbol:
							AlertSubscriber = new MTAlertSubscriberMultiQuote(this, AlertDef.GetSymbols(), DATA_QuoteChanged);
							break;
						case MTAlertCategory.Portfolio:
							AlertSubscriber = new MTAlertSubscriberPortQuote(this, AlertDef.GetSymbols(), DATA_QuoteChanged);
							break;
						case MTAlertCategory.Global:
							AlertSubscriber = new MTAlertSubscriberGlobalQuote(this, DATA_QuoteChanged);
							break;
					}

					AlertSubscriber.Subscribe();
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null,
					ex, $"Alert Details: ID: {AlertDef.ID}, {AlertDef.GetDebugDesc()}");
			}
		}

		public void DATA_QuoteChanged(Shared.IMTData dataSource, EventArgs e)
		{
			SymbolData symData = dataSource as SymbolData;
			try
			{
				SymbolDataEventArgs args = e as SymbolDataEventArgs;

				if (args == null)
					return;
				if (symData == null)
					return;

				switch (AlertDef.AlertCategory)
				{
					case MTAlertCategory.Portfolio:
					case MTAlertCategory.Global:
						// Portfolio and Global alerts drop portfolio symbols and any symbol listed
						// in IgnoreSymbols.
						if (symData.IsPortfolio || (IgnoreSymbols != null && IgnoreSymbols.ContainsKey(symData.Symbol)))
							return;
						break;
				}
				
				if (DoAsyncUpdates)
				{
					// Skips the update when this handler and symbol already have a queued entry,
					// so at most one pending recalculation exists per pair.
					bool alreadyQueued = AlertManager.UpdateQueue.Contains(X => X.AlertID == AlertID && X.SymData.Symbol == symData.Symbol);
					if (!alreadyQueued)
					{
						// QuoteChanged runs synchronously first; only the queue-type responses
						// below add a queued follow-up, and any other response ends here.
						AlertUpdateResponse response = QuoteChanged(symData, args, AlertUpdateResponse.None);

						switch (response)
						{
							case AlertUpdateResponse.Queued:
							case AlertUpdateResponse.HandledQueued:
							case AlertUpdateResponse.QueueFullRecalc:
							case AlertUpdateResponse.QueueFullRecalcWAlerts:
								if(MTLogging.Level(10))
									Trace.WriteLine($"ALERT RECALC QUEUED: ALERT DEF ID={AlertDef.ID}, AlertID={AlertID}, Symbol={symData.Symbol}, response={response} Desc={AlertDef.GetDesc()} UpdateQueue.Count={AlertManager.UpdateQueue.Count}");
								AlertManager.UpdateQueue.Enqueue(new MTAlertQueRec { AlertHandler = this, args = args, SymData = symData, UpdateType = response });
								AlertManager.HandeUpdatesAsync();
								break;
							default:
								break;
						}
					}
				}
				else
					QuoteChanged(symData, args, AlertUpdateResponse.None);
			}
			catch (Exception ex)
			{
				// Set when the source has no ticks or is not SymbolData; it only adds a note to
				// the logged message.
				bool badData = !(symData?.NumTicks > 0);
				var actions = MTErrorObj.Actions.Log;
				if (!badData)
					actions |= MTErrorObj.Actions.Log;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions,
							null, null, ex, $"MTAlertHandler.DATA_QuoteChanged for {GetType()}: {dataSource.Symbol} {(badData ? "ZERO TICKS - no big deal" : "")}");
			}
		}

		/// <summary>
		/// The base version does no work and reports Handled; subclasses override it with their
		/// trigger logic.
		/// </summary>
		public virtual AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			return AlertUpdateResponse.Handled;
		}

		public virtual void NewsChanged(object sender, NewsChangedEventArgs e)
		{
			SNews sNews = sender as SNews;
			if (sNews == null)
				return;

		}
	}
}
