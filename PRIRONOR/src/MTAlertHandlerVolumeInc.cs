using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using System.Diagnostics;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
	/// <summary>
	/// Core Volume Inc alert handler
	/// </summary>
	class MTAlertHandlerVolumeInc : MTAlertHandler
	{
		/// <summary>
		/// Per-symbol state: a queue over the full alert duration, a queue over the last 60
		/// seconds, the session offset in use, and the index of the last tick taken in.
		/// </summary>
		private class PerSymbol
		{
			public TimeVolumeQueue timevolumes = null;
			public TimeVolumeQueue oneminutevolumes = null;
			public TimeOffset LastOffset = new TimeOffset();
			public DateTime NextRecalcTime = new DateTime(0);
			public int LastTickAdded = 0;
		}

		/// <summary>
		/// Dropping the entry makes the next QuoteChanged for the symbol rebuild its queues with a
		/// full calculation.
		/// </summary>
		public override void ClearCache(string key)
		{
			string symbol = key;
			Cache.Remove(symbol);
		}

		/// <summary>
		/// Keep track of the volume queues of each SYMBOL
		/// </summary>
		private TDictionary<string, PerSymbol> Cache = new TDictionary<string, PerSymbol>();

		/// <summary>
		/// Arming replaces the symbol's cached state with an empty record, so the next quote forces
		/// a full recalculation. The tick lookup below does not affect what is stored.
		/// </summary>
		public override void ArmAlert(string key)
		{
			string symbol = key;
			base.ArmAlert(key);
			if (!string.IsNullOrWhiteSpace(symbol))
			{
				SymbolData sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbol, true);
				if (sd != null)
				{
					int lastIndex = 0;
					VirtualTicks testAgainst = new VirtualTicks(sd, MTSettings.CurrentApp.SDATA.TicksPerPage);
					if (testAgainst.Count > 0)
						lastIndex = testAgainst.GetLastTickIndex(testAgainst.Count - 1);
					TickQuote tickQuote;
					if (lastIndex < testAgainst.Count)
						tickQuote = testAgainst[lastIndex];
					else
					{
						lastIndex = -1;
						tickQuote = new TickQuote();
					}
					// A new record has NextRecalcTime at zero, which QuoteChanged treats as a
					// reason to recalculate fully.
					Cache.AddIfNotExistsElseUpdate(symbol, new PerSymbol());
				}
			}
		}

		/// <summary>
		/// Constructor for the Alert Handler class.
		/// </summary>
		/// <param name="newManager">The alert manager object that is to use this alert handler.</param>
		/// <param name="newAlertDef">The alert definition for this alert instance.</param>
		public MTAlertHandlerVolumeInc(MTAlertManager newManager, MTAlertBase newAlertDef)
			: base(newManager, newAlertDef)
		{
			DoAsyncUpdates = true;
			AlertVolChange = AlertDef.MainValue;
			// MainDuration is in DateTime ticks and is converted to seconds here. For example, 30
			// minutes is 18,000,000,000 ticks, which becomes 1800 seconds.
			AlertDuration = AlertDef.MainDuration / TimeSpan.TicksPerSecond;
			AlertMinVol = ((MTAlertVolumeInc)AlertDef).MinVolume;

			// A zero duration falls back to one full day (86400 seconds).
			if (AlertDuration == 0)
				AlertDuration = 86400;
		}

		#region State Variables

		/// <summary>
		/// Store the volume change (in percent) for this alert
		/// </summary>
		private readonly double AlertVolChange = 0;

		/// <summary>
		/// Store the duration for this alert (in seconds)
		/// </summary>
		private readonly long AlertDuration = 0;
		/// <summary>
		/// Min. volume used for triggering a vol alert
		/// </summary>
		private readonly double AlertMinVol = 0;
		#endregion

		/// <summary>
		/// Handles incoming quote changes
		/// </summary>
		/// <param name="dataSource">The current data.</param>
		/// <param name="e">The symbol event arguments (from the event handler).</param>
		/// <param name="callType">How does the caller want this event handled: Always, Queued End-of-Event, or IF A CHART IS PAGING A MAIN EVENT (The callback will call the Always version after paging is complete)</param>
		/// <returns>AlertUpdateResponses.Handled if the Update was processed or AlertUpdateResponses.AddToRecalcQueue if it should be placed on a recalc queue to be processed later.</returns>
		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			if (!CanTrigger(dataSource.Symbol))
				return AlertUpdateResponse.Handled;

			// A symbol with no ticks cannot be measured and is reported as handled.
			if (dataSource.NumTicks < 1)
				return AlertUpdateResponse.Handled;

			int recalcReason = 0;
			PerSymbol rec;
			int startIndex = 0;
			long ThisDateTicks = dataSource.TimeStamp.Ticks;

			bool CheckTrigger = false;

			// A new tick or a Replace is added to the queues and checked; every other
			// change type forces a full recalculation (reason 5).
			switch (e.ChangeType)
			{
				case SymbolDataChangeType.Added:
				case SymbolDataChangeType.Replace:
					CheckTrigger = true; // If this is a replace if might have missed a trigger (EOD)
					break;
				default:
					recalcReason = 5;
					break;
			}

			// A symbol with no cached record gets a new one and a full recalculation (reason 6); a
			// record that has never been calculated forces one as well (reason 7).
			if (!Cache.TryGetValue(dataSource.Symbol, out rec))
			{
				rec = Cache.GetValueAddIfNotExist(dataSource.Symbol, () => { return new PerSymbol(); });
				recalcReason = 6;
			}
			else if (rec.NextRecalcTime.Ticks == 0)
				recalcReason = 7;

			// The record lock keeps a full rebuild and an incremental update for the same symbol
			// from running at once.
			lock (rec)
			{
				// Only reached for a new tick or a Replace on a record already set up. A full
				// recalculation is forced only when the timestamp is past the current session
				// offset and has reached NextRecalcTime.
				if (recalcReason == 0)
				{
					// if we triggered a recalc by our NextRecalcTime, there is no need to search timestamps
					if (ThisDateTicks > rec.LastOffset.OrigTo)
					{
						recalcReason = 1;
						if (ThisDateTicks >= rec.NextRecalcTime.Ticks - 1)
						{
							if (MTLogging.Level(10))
								Trace.WriteLine(string.Format("MTAlertHandlerVolumeInc recalc reason 1 for ID:{0} symbol {1}. LastDT={2} LastOffset={3}", AlertID, dataSource.Symbol, new DateTime(ThisDateTicks), rec.LastOffset.ForShow), "~INF~");
						}
						else
						{
							recalcReason = 0;
						}
					}
				}

				if (recalcReason > 0)
				{
					// When the caller does not ask for immediate handling, the full recalculation
					// is handed back to be queued instead of run on this thread.
					if (callType == AlertUpdateResponse.None)
					{
						if (CheckTrigger)
							return AlertUpdateResponse.QueueFullRecalcWAlerts;
						else
							return AlertUpdateResponse.QueueFullRecalc;
					}
					FullCalc(dataSource, rec, startIndex, CheckTrigger);
				}
				else
					UpdateCalc(dataSource, rec);
			}
			return AlertUpdateResponse.Handled;
		}

		/// <summary>
		/// Rebuilds both volume queues from the start of the alert duration, limited to the current
		/// session, up to the newest tick. NextRecalcTime is then set to the session end.
		/// </summary>
		private void FullCalc(SymbolData dataSource, PerSymbol rec, int startIndex = 0, bool CheckTrigger = false)
		{
			try
			{
				VirtualTicks testAgainst = new VirtualTicks(dataSource, MTSettings.CurrentApp.SDATA.TicksPerPage);
				int i, newestBarIndex = testAgainst.GetLastTickIndex(testAgainst.Count - 1);
				TickQuote newestBar = testAgainst[newestBarIndex];
				DateTime newDateTime = testAgainst[newestBarIndex].QuoteTime;
				long newest = newDateTime.Ticks;
				TimeFrame tf = MTUtil.GetTimeFrameOrDefault(dataSource.TimeFrameID);
				// When no offset contains the newest tick, the last offset is used.
				TimeOffset[] Offsets = MTUtil.CalcTimeOffsets(newDateTime, 2, tf, ChartExtendedHoursDisplay.Include_ExclseGaps, 1);
				bool FoundSessionMatch = false;
				for (i = 0; i < Offsets.Length; i++)
				{
					if (Offsets[i].OrigFrom <= newest && Offsets[i].OrigTo >= newest)
					{
						rec.LastOffset = Offsets[i];
						FoundSessionMatch = true;
						break;
					}
				}
				if (!FoundSessionMatch)
				{
					rec.LastOffset = Offsets[Offsets.Length - 1];
				}
				rec.timevolumes = new TimeVolumeQueue(rec.LastOffset.OrigFrom, Convert.ToInt32(AlertDuration));
				rec.oneminutevolumes = new TimeVolumeQueue(rec.LastOffset.OrigFrom, 60);
				// The window starts AlertDuration seconds before the newest tick, clamped at zero.
				// If that start falls before the session start, the session start is used instead.
				long durStart = Math.Max(0, newestBar.QuoteTimeTicks - AlertDuration * TimeSpan.TicksPerSecond);
				bool durFound = false;
				if (durStart < rec.LastOffset.OrigFrom)
				{
					durFound = true;
					durStart = rec.LastOffset.OrigFrom;
				}
				int aboveDur = startIndex, belowDur = 0;
				// The binary search for the window start gives the indexes just above and just
				// below that time.
				testAgainst.BinarySearchTime(durStart, ref aboveDur, ref belowDur);
				// Sometimes the new durStart may be older that the LastOffset.OrigFrom
				if (!durFound)
				{
					// Scans back from the upper index. It stops at the first tick before the
					// session start, or at the first tick that is not deleted.
					startIndex = aboveDur;
					for (; startIndex >= 0; startIndex--)
					{
						if (testAgainst[startIndex].QuoteTimeTicks < rec.LastOffset.OrigFrom)
						{
							durFound = true;
							break;
						}
						else if (!testAgainst[startIndex].IsDeleted)
						{
							break;
						}
					}
				}
				if (durFound)
				{
					startIndex = belowDur;
					// Moves forward to the first tick that is not deleted, without going past the
					// newest bar.
					for (; startIndex < newestBarIndex; startIndex++)
					{
						if (!testAgainst[startIndex].IsDeleted)
						{
							break;
						}
					}
				}

				// Both indexes are clamped to the tick range before the copy loop.
				newestBarIndex = Math.Min(newestBarIndex, testAgainst.Count - 1);
				startIndex = Math.Min(startIndex, testAgainst.Count - 1);
				startIndex = Math.Max(0, startIndex);
				for (; startIndex <= newestBarIndex; startIndex++)
				{
					if (!testAgainst[startIndex].IsDeleted)
					{
						TimeVolume tv = new TimeVolume(testAgainst[startIndex], rec.timevolumes.TBase);
						rec.timevolumes.Add(tv);
						rec.oneminutevolumes.Add(tv);
					}
				}
				rec.LastTickAdded = newestBarIndex;
				// The record is not rebuilt again until a tick reaches the end of this session.
				rec.NextRecalcTime = rec.LastOffset.OrigToDT;
				if (CheckTrigger)
					CheckAlertTrigger(dataSource, rec, newestBar);
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e, string.Format("MTAlertHandlerVolumeInc.DATA_QuoteChanged , numTicks={0}: {1}", dataSource.NumTicks, dataSource.Symbol));
			}
		}

		/// <summary>
		/// Handle an update to the quote and determine if an alert should be generated
		/// </summary>
		/// <param name="dataSource">The current data.</param>
		/// <param name="rec">The old instance record.</param>
		/// <returns>True if successful</returns>
		private bool UpdateCalc(SymbolData dataSource, PerSymbol rec)
		{
			// Adds only the ticks that came in after LastTickAdded, under the symbol's read lock,
			// then checks the trigger outside the lock.
			int lastIndex;
			TickQuote newestTick;
			try
			{
				dataSource.SymbolLock.EnterReadLock();
				try
				{
					lastIndex = dataSource.NumTicks - 1;
					newestTick = dataSource.GetTick(lastIndex, true);
					int i = rec.LastTickAdded + 1;
					rec.LastTickAdded = lastIndex;
					for (; i < dataSource.NumTicks; i++)
					{
						TickQuote tq = dataSource.GetTick(i, true);
						TimeVolume tv = new TimeVolume(tq, rec.timevolumes.TBase);
						rec.timevolumes.Add(tv);
						rec.oneminutevolumes.Add(tv);
					}
				}
				finally
				{
					dataSource.SymbolLock.ExitReadLock();
				}

				CheckAlertTrigger(dataSource, rec, newestTick);
			}
			catch (ArgumentOutOfRangeException e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, string.Format("MTAlertHandlerVolumeInc.DATA_QuoteChanged , numTicks={0}: {1}", dataSource.NumTicks, dataSource.Symbol));
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, e, string.Format("MTAlertHandlerVolumeInc.DATA_QuoteChanged , numTicks={0}: {1}", dataSource.NumTicks, dataSource.Symbol));
			}

			return true;
		}

		private void CheckAlertTrigger(SymbolData dataSource, PerSymbol rec, TickQuote newestTick)
		{
			// No trigger until the duration queue covers at least half the alert duration. For a
			// 1800 second alert that means 900 seconds.
			if (rec.timevolumes.MaxTime - rec.timevolumes.MinTime < AlertDuration / 2)
				return;

			if (rec.timevolumes.Count <= 1 || rec.oneminutevolumes.Count <= 1)
				return;

			// The one-minute queue must span at least 5 seconds before its volume counts.
			if (rec.oneminutevolumes.MaxTime - rec.oneminutevolumes.MinTime < 5)
				return;

			// 60 second average
			double averageOverDuration = rec.timevolumes.TotVol / (AlertDuration / 60);

			// 1 minute window
			double curVol = rec.oneminutevolumes.TotVol;

			// Check Min Daily Vol
			if (curVol < AlertMinVol)
				return;

			// finally, check the trigger condition
			if (averageOverDuration != 0 && curVol > averageOverDuration * (100 + AlertVolChange) / 100)
			{
				if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
				{
					if (MTLogging.Level(1) && MTSettings.IsDeveloper)
						Debug.WriteLine(string.Format("ALERT HANDLER={0}, ID={1}, TRIGGERED VOLUME INC: Alert={2}, Source.TYPE={3}, " + "Symbol={4}, AlertVolChange={5}, totvol={6}", GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, AlertVolChange, rec.timevolumes.TotVol));
					AlertManager.AlertTrigged(this, new AlertTriggerPayload()
					{
						Key = dataSource.Symbol,
						AlertType = MTAlertType.VolumeInc,
						Symbol = new MTSymbol(dataSource),
						RefQuote = new TickQuote(0, 0, 0, 0, newestTick.QuoteTimeTicks - AlertDef.MainDuration),
						RefValue = rec.timevolumes.TotVol,
						TriggerQuote = newestTick,
						TriggerValue = curVol * 100 / averageOverDuration - 100
					});

				}
			}
		}
	}
}
