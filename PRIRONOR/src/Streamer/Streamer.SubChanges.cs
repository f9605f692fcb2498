/*
 * Applies pending subscription changes and starts queued backfills for one streamer instance.
 * DoStreamingSubChanges runs only when _symlist reports a change. It pulls capped L1, L2 and
 * other-L1 lists plus add and delete lists, rebuilds the per-streamer L1, other-L1 and L2
 * collections under locks while re-registering data sources with NotifySubManager, drops adds
 * whose data is already held, and passes the remaining adds and deletes to the script's
 * SymbolsChanged. DoBackfills takes the oldest queued backfill requests while the script reports
 * free slots, picks a start date for each and tracks each running task through
 * ActiveBackfillManager. Both methods can stop early and request a logout when an inactivity login
 * is needed.
 */
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRONOR.Streamer
{
	// Instances of the streamer class run in threads, initiated from Core.
	// Any global changes in here must be locked, this applies to statics and instance vars
	public partial class Streamer : IStreamer, IBaseStreamer, IDisposable, IWebLoginStreamer
	{
		void DoStreamingSubChanges()
		{

			List<MTSymbol> L1OtherList;
			// The four caps are read on each call and passed to GetSymbolLists; the L1 cap is also
			// quoted in the over-limit prompt at the end.
			int maxConcurrentChartFago = StreamerScript.GetMaxConcurrentSymbols(StreamerSymbolSubType.L1);
			int maxConcurrentChartHago = StreamerScript.GetMaxConcurrentSymbols(StreamerSymbolSubType.L2);
			int maxConcurrentChartMago = StreamerScript.GetMaxConcurrentSymbols(StreamerSymbolSubType.News);
			int maxConcurrentChartEago = StreamerScript.GetMaxConcurrentSymbols(StreamerSymbolSubType.AccountData);

			// Just used for Trace...
			int totalCurrentL1 = 0;
			int totalCurrentL2 = 0;
			int totalCurrentNews = 0;
			int totalCurrentImplied = 0;
			// Set from the GetSymbolLists result; together with _lastExceededMaxL1PromptTTL it
			// decides whether the over-limit notification is shown.
			bool hasNewHit = false;

			try
			{
				// this method returns the symbol lists for L1, and L2 AND the symbol that should STOP streaming
				if (_symlist.Changed)
				{
					List<StreamerSymbol> addList = new List<StreamerSymbol>();
					List<StreamerSymbol> deleteList = new List<StreamerSymbol>();

					// Fills addList and deleteList and returns the current L1, L2 and other-L1
					// symbol lists plus running totals; in this method the totals only feed the
					// level-10 log line.
					hasNewHit = _symlist.GetSymbolLists(StreamerSymbolSubType.Any, 
						maxConcurrentChartFago,
						maxConcurrentChartHago,
						maxConcurrentChartMago,
						maxConcurrentChartEago,
						ref addList,
						ref deleteList,
						out List<MTSymbol> L1list, out List<MTSymbol> L2list, out L1OtherList,
						out totalCurrentL1, out totalCurrentL2, out totalCurrentNews, out totalCurrentImplied);		// both L1 and L2

					if (MTLogging.Level(10) && ( (addList.Count + deleteList.Count) > 0))
					{

						string _implied_ = null;
						_implied_ = $" current Imb={totalCurrentImplied}";

						MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"STREAMER.DoSTreamingSubChanges: InstanceID={InstanceID}, ForTrading={ForTrading}, current L1={totalCurrentL1}, current L2={totalCurrentL2},{_implied_} MAX L1 | 2 | News={maxConcurrentChartFago} | {maxConcurrentChartHago} | {maxConcurrentChartMago} \r\n\t ADD LIST={StreamerSymbol.GetListString(addList, 2, "~")},\r\n\t DELETE LIST={StreamerSymbol.GetListString(deleteList, 2, "`")}\r\n", null, this.StreamerID);
					}

					// Collects symbols requested as both L1 and L1NoStore in this add list; these
					// keep their add entry later even when data is already held. The add list is
					// copied sorted by Symbol then Sub so both entries of a symbol sit next to
					// each other.
					List<string> impliedQuotesInNeeded = new List<string>();

					// have to make 1 combined list

					List<StreamerSymbol> allRemovedList = addList.OrderBy(x => x.Symbol).ThenBy(x => x.Sub).ToList();

					for (int i=1; i < allRemovedList.Count; i++)
					{
						// A symbol is recorded only when its L1NoStore entry directly follows its
						// L1 entry, so this relies on L1 sorting before L1NoStore; e.g. adds
						// [AAA/L1, AAA/L1NoStore, BBB/L1] record only AAA.
						if (allRemovedList[i].Sub == StreamerSymbolSubType.L1NoStore && allRemovedList[i - 1].Sub == StreamerSymbolSubType.L1
							&& allRemovedList[i - 1].Symbol == allRemovedList[i].Symbol)
							impliedQuotesInNeeded.Add(allRemovedList[i].Symbol);
					}

					// All other-L1 data sources are unregistered first; the rebuild below
					// registers again only the entries that are still wanted.
					lock (L1OtherSymbolsAndData)
					{
						foreach (var symData in L1OtherSymbolsAndData.Values)
						{
							if (symData != null)
								NotifySubManager.Current.UnregisterDataSource(this, new MTSymbol(symData.Symbol), typeof(SymbolData));
						}
					}

					if ((StreamerScript is IL2StreamerScript))
					{
						lock (L2SymbolList)
						{
							foreach (var symData in L2RecordList)
							{
								if (symData != null)
								{
									// The flag is cleared together with the unregistration,
									// marking the record as no longer tied to notifications.
									symData.NotifyEventAssigned = false;
									NotifySubManager.Current.UnregisterDataSource(this, new MTSymbol(symData.Symbol), typeof(L2FullRecord));
								}
							}
						}
					}

					// L1 quote data used for comparison below
					List<SymbolData> oldL1OtherSD = L1SymbolsAndData.Values.ToList(); ;
					// L1SymbolsAndData is rebuilt from L1list under the other-L1 lock, reusing the
					// previous SymbolData object per symbol (a null entry stays null); the
					// snapshot taken just before Clear is what makes that reuse possible.
					lock (L1OtherSymbolsAndData)
					{
						L1SymbolsAndData.Clear();
						if (L1list != null) 
						{
							foreach (MTSymbol S in L1list)
							{
								var existing = oldL1OtherSD.Find(SD => SD != null && SD.Symbol == S.Symbol);
								L1SymbolsAndData.Add(S.Symbol, existing);

								// When the streamer held no object for the symbol, the shared
								// store is searched so a fresher other-L1 quote can still be
								// copied into it.
								SymbolData current = existing != null ? existing : SData.Current.FindSymbolItem(S, true);

								if (current != null)
								{
									// Copy to chart ONLY if newer
									if (L1OtherSymbolsAndData.TryGetValue(S.Symbol, out SymbolData sd) && sd != null)
									{
										// Equal timestamps count as newer, so a tie still copies
										// the quote and raises a notification.
										if (sd.TimeStamp >= current.TimeStamp)
										{
											sd.CopyTo(current, CopyType.Quote, true);
											current.Notify(SymbolDataChangeType.Other);
										}
									}
								}
							}
						}
					}

					lock (L1OtherSymbolsAndData)
					{
						// Snapshot before Clear so entries still listed in L1OtherList keep their
						// existing SymbolData objects.
						var localOldL1OtherSD = L1OtherSymbolsAndData.Values.ToList();
						L1OtherSymbolsAndData.Clear();
						List<SymbolData> notInOld = new List<SymbolData>();
						if (L1OtherList != null)
						{
							// notInOld receives the old entries whose symbols are still present in
							// L1OtherList, i.e. the entries carried over.
							notInOld = localOldL1OtherSD
								.FindAll(OLD => OLD != null && (L1OtherList != null && L1OtherList.Exists(O => O != null && O.Symbol == OLD.Symbol)));

							foreach (var symData in notInOld)
							{
								try
								{
									L1OtherSymbolsAndData.Add(symData.Symbol, symData);
								}
								catch (ArgumentException ae)
								{
									// A symbol appearing twice in the old snapshot ends up here;
									// the first entry stays and the duplicate is only logged.
									MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ae, "DoStreamingSubChanges - DUP L1OtherSymbolsAndData!! for " + symData.Symbol);
								}

								// If in new list, still need to register
								if (L1OtherList.Contains(symData))
								{
									NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(symData.Symbol), symData);
								}

								// Every carried-over entry is notified, whether or not it was
								// registered again.
								symData.Notify(SymbolDataChangeType.Other);
							}

							foreach (var S in L1OtherList)
							{
								// Symbols not carried over get a fresh entry: a copy of the shared
								// SymbolData without MMF is registered only when the shared store
								// has data and the symbol is also in L1list; otherwise a null
								// placeholder is stored so the key still exists.
								if (!L1OtherSymbolsAndData.ContainsKey(S.Symbol))
								{
									SymbolData sd = SData.Current.FindSymbolItem(new MTSymbol(S.Symbol), true);
									MTSymbol exists = L1list.Find(item => item.Symbol == S.Symbol);

									if (sd != null && exists != null)
									{
										sd = sd.CopyWithNoMMF();

										L1OtherSymbolsAndData.Add(S.Symbol, sd);
										NotifySubManager.Current.RegisterDataSource(this, new MTSymbol(S.Symbol), sd);
										sd.Notify(SymbolDataChangeType.Other);
									}
									else
										L1OtherSymbolsAndData.Add(S.Symbol, null);
								}
							}
						}
					}



					if (StreamerScript is IL2StreamerScript)
					{
						lock (L2SymbolList)
						{
							// L2SymbolList and L2RecordList are rebuilt in step, index for index,
							// from L2list; an earlier record is reused by symbol and a symbol
							// without one gets a null slot.
							List<L2FullRecord> tempL2FullRecordList = new List<L2FullRecord>(L2RecordList);
							L2SymbolList.Clear();
							L2RecordList.Clear();
							if (L2list != null)
							{
								foreach (var S in L2list)
								{
									L2SymbolList.Add(S.Symbol);

									L2FullRecord L2Rec = tempL2FullRecordList.Find(R => R != null && R.Symbol == S.Symbol);
									L2RecordList.Add(L2Rec);
								}
							}
						}
					}


					// validatedList holds the L1 and L1NoStore adds whose data is already in one
					// of the two L1 maps; for other-L1 data a Last of zero counts as no data and
					// is not validated.
					var validatedList = new List<StreamerSymbol>();

					// Notify if found && cache data if symbol not valid to clear
					lock (L1OtherSymbolsAndData)
					{
						foreach (var S in addList)
						{
							if (S.Sub == StreamerSymbolSubType.L1 || S.Sub == StreamerSymbolSubType.L1NoStore)
							{
								SymbolData data = null;
								if (L1SymbolsAndData.TryGetValue(S.Symbol, out data) && (data != null))
								{
									validatedList.Add(S);
								}
								else if (L1OtherSymbolsAndData.TryGetValue(S.Symbol, out data) && (data != null))
								{
									if (data?.Last != 0)					// Don't stream NODATA
										validatedList.Add(S);
								}
							}
						}
					}

					foreach (var S in validatedList)
					{
						// Each validated symbol is notified so consumers get the data already
						// held; when the L1 lookup returns null or data marked IsInCache, the
						// L1-only lookup is tried as well.
						SymbolData symData = GetSymbolDataForL1(S.Symbol, true);

						if (symData != null)
							symData.Notify(SymbolDataChangeType.Other);

						if (symData == null || symData.IsInCache)
						{
							symData = GetSymbolDataForL1Only(S.Symbol, true);
							if (symData != null)
								symData.Notify(SymbolDataChangeType.Other);
						}


						// IMPLIED QUOTE
						if (!impliedQuotesInNeeded.Contains(S.Symbol))
						{
							// A validated symbol needs no new subscription, so its add entry is
							// dropped unless it is one of the implied-quote pairs found earlier;
							// Remove takes out only the first equal entry.
							addList.Remove(S);
						}

					}

					// remove duplicates
					if (addList.Count > 1)
					{
						// Sorting by Sub then Symbol brings duplicates next to each other, and
						// walking backwards keeps lower indices valid after RemoveAt; e.g. [L1
						// AAA, L1 AAA, L2 AAA] becomes [L1 AAA, L2 AAA].
						addList.Sort((x, y) => x.Sub != y.Sub ? x.Sub.CompareTo(y.Sub) : x.Symbol.CompareTo(y.Symbol));

						for (int i = addList.Count - 1; i >= 1; --i)
						{
							if (addList[i].Sub == addList[i - 1].Sub && addList[i].Symbol == addList[i - 1].Symbol)
							{
								addList.RemoveAt(i);
							}
						}
					}

					// Deletes get the same sort and adjacent-duplicate removal as adds.
					if (deleteList.Count > 1)
					{
						deleteList.Sort((x, y) => x.Sub != y.Sub ? x.Sub.CompareTo(y.Sub) : x.Symbol.CompareTo(y.Symbol));

						for (int i = deleteList.Count - 1; i >= 1; --i)
						{
							if (deleteList[i].Sub == deleteList[i - 1].Sub && deleteList[i].Symbol == deleteList[i - 1].Symbol)
								deleteList.RemoveAt(i);
						}
					}

					// The user lacks News rights when any required flag is missing from
					// UserLoginFlags; then every News add is removed from the batch and handed to
					// SymbolDelete.
					var ply = GetRequiredUserPermissions(StreamerSymbolSubType.News);
					if (!((ply & MTSettings.UserLoginFlags) == ply))
					{
						var templist = addList.FindAll(X => X.Sub == StreamerSymbolSubType.News);
						if (templist.Count > 0)
						{
							// The access prompt is tried while newsRestrictedPrompted is false;
							// the flag is set only when ACCOUNT_AccessPrompt returns false, which
							// stops later prompts.
							if (!newsRestrictedPrompted && !MTSettings.ACCOUNT_AccessPrompt(MTSettings.CurrentApp.Logo.Dashboard, LoginFlags.AccountAccessNews, 0, 0, false, true, false, true, StreamerID))
								newsRestrictedPrompted = true;

							addList.RemoveAll(X => X.Sub == StreamerSymbolSubType.News);
							SymbolDelete(templist);
						}
					}


					// In close-only mode no new subscriptions are sent, but deletes still go
					// through.
					if (MTSettings.CurrentApp.InCloseOnly)
						addList.Clear();

					if ((addList.Count + deleteList.Count) != 0)
					{
						// Only adds trigger the logout request; a batch with deletes alone still
						// reaches SymbolsChanged.
						if (InactivityLoginNeeded && addList.Count > 0)
						{
							if (MTLogging.Level(10))
							{
								MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"STREAMER.DoSTreamingSubChanges: InactivityLoginNeeded!! LastActivityTimeTicks={StreamerScript.LastActivityTimeTicks}  InactivityLoginTime={StreamerScript.InactivityLoginTime}", null, StreamerID);
							}

							// will notify SubManager so that when we are back this will be handled...
							ScriptNotify(StreamerNotify.LogoutRequested);
							return;
						}

						foreach (var sri in addList)
						{
							// Before an L1 subscription starts, the shared symbol's next tick is
							// flagged as first and its LULD high, low and received flag are reset.
							if (sri.Sub == StreamerSymbolSubType.L1)
							{
								var symbolItem = SData.Current.FindSymbolItem(sri.Symbol, true);
								if (symbolItem != null)
								{
									symbolItem.NextTickIsFirst = true;
									symbolItem.LULDHigh = 0;
									symbolItem.LULDLow = 0;
									symbolItem.LULDReceived = false;
								}
							}
						}

						// This shutdown check comes after the LULD reset, so those resets still
						// happen on a shutdown pass while SymbolsChanged is skipped.
						if (MTSettings.CurrentApp.InShutdown)
						{
							addList.Clear();
							Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} DlStreamingSubChanges CLEARED AddList - IN SHUTDOWN", "~INF~");
							return;
						}

						StreamerScript.SymbolsChanged(addList, deleteList);
					}

					// The prompt fires at most once per 120 seconds because the TTL is moved ahead
					// before the notification is built.
					if (hasNewHit && DateTime.UtcNow > _lastExceededMaxL1PromptTTL)
					{
						_lastExceededMaxL1PromptTTL = DateTime.UtcNow.AddSeconds(120);

						// newCount is the subscription count for the None, L1 and L2 flags
						// combined, shown in the message against the L1 cap alone.
						int newCount = GetSubCount(StreamerSymbolSubTypeFlags.None | StreamerSymbolSubTypeFlags.L1 | StreamerSymbolSubTypeFlags.L2);
						var ni = new Shared.ScriptPrompt.NotificationEventRec()
						{
							EventID = "OVERLIMIT",
							StreamerID = this.StreamerID,
							Title = "Exceeded max # of Symbols",
							Message = $"You exceeded the maximum # of quotes you can get from {SiteConfig.ShortName} datafeed. Max allowed is {maxConcurrentChartFago}. You are requesting {newCount}.  Some symbols will not get quotes until you reduce the number being requested.",
							DelayStaying = 15000
						};
						ScriptPrompt.NotifyEvent(ni);
					}

				}
			}
			catch (IOException e) 
			{
				// Errors raised while the streamer is being killed are dropped without logging.
				if (_killit)
					return;

				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e, "DoStreamingSubChanges");
			}
			catch (Exception e)
			{
				if (_killit)
					return;

				// Both branches of the expression leave Log set, so the error is logged at High
				// severity whether or not the app is shutting down.
				MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
				actions |=
					  !MTSettings.CurrentApp.InShutdown ? MTErrorObj.Actions.Log : MTErrorObj.Actions.None;
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, e, "DoStreamingSubChanges");
			}
		}


		// has to be called from server login and all symbol calls to get required flags
		LoginFlags GetRequiredUserPermissions(StreamerSymbolSubType subType)
		{
			// The flags are fetched once and cached in _requiredUserPermissions; the subType given
			// on that first call decides the cached value, and later calls return it for any
			// subType.
			if (_requiredUserPermissions == null)
				_requiredUserPermissions = streamerBase.GetRequiredUserPermissions(this.ScriptClass, subType);

			return _requiredUserPermissions.Value;
		}


		/// <summary>
		/// Starts queued backfills up to the script's concurrency limit. Nothing runs for scripts
		/// without backfill support, during startup or layout reload, or while Backfill is
		/// throttled; pending requests stay in _symlist for a later call.
		/// </summary>
		private void DoBackfills()
		{
			if (!(StreamerScript is IBackfillStreamerScript))
				return;

			if (MTSettings.CurrentApp.InStartup || MTSettings.CurrentApp.InLayoutReload) {
				if (backfillRequested && MTLogging.Level(10)) {
					if (DateTime.UtcNow > _backfillSkippedNextLog) {
						// The skip message is written at most once every 10 seconds.
						_backfillSkippedNextLog = DateTime.UtcNow.AddSeconds(10);
						Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} DoBackfills SKIPPED: InStartup={MTSettings.CurrentApp.InStartup}  InLayoutReload={MTSettings.CurrentApp.InLayoutReload}", "~INF~");
					}
				}

				return;
			}

			if (StreamerScript.Throttle(StreamerSymbolSubType.Backfill))
			{
				if (backfillRequested && MTLogging.Level(10))
					Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} DoBackfills SKIPPED: THROTTLED!", "~INF~");

				return;
			}

			IBackfillStreamerScript bfs = (IBackfillStreamerScript)StreamerScript;
			int maxConcurrentBF = bfs.GetMaxConcurrentBackfills();

			if (backfillRequested)
			{
				if (MTLogging.Level(10))
				{
					MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"STREAMER.DoBackfills: CHECKING: NumActiveBackfills={bfs.NumActiveBackfills}, maxConcurrentBF={maxConcurrentBF}", null, StreamerID);
				}
				// In this method backfillRequested only controls logging, and it is cleared once
				// checked.
				backfillRequested = false;
			}

			if (bfs.NumActiveBackfills < maxConcurrentBF)
			{
				// NumActiveBackfills is read again on each pass; the loop ends on an empty queue,
				// an inactivity login, shutdown or a missing request.
				while (bfs.NumActiveBackfills < maxConcurrentBF)
				{
					if (_symlist.GetSubSymbolCount(StreamerSymbolSubType.Backfill) == 0)
						return;

					if (InactivityLoginNeeded && !MTSettings.CurrentApp.InShutdown)
					{
						if (MTLogging.Level(10))
						{
							MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"STREAMER.DoBackfills: InactivityLoginNeeded!! LastActivityTimeTicks={StreamerScript.LastActivityTimeTicks}  InactivityLoginTime={StreamerScript.InactivityLoginTime}", null, StreamerID);
						}

						// will notify SubManager so that when we are back this will be handled...
						ScriptNotify(StreamerNotify.LogoutRequested);
						return;
					}

					// The request is taken off the queue before the shutdown and already-active
					// checks, so a request skipped by either is not put back.
					StreamerSymbol BF = _symlist.GetOldestSubSymbolAndRemove(StreamerSymbolSubType.Backfill);

					if (MTSettings.CurrentApp.InShutdown)
					{
						if (backfillRequested && MTLogging.Level(10))
							Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} DoBackfills SKIPPED: IN SHUTDOWN", "~INF~");

						return;
					}

					if (BF != null)
					{
						// A request already running for this instance is skipped and the loop
						// moves on to the next one.
						if (ActiveBackfillManager.Current.IsBackfillActive(BF, InstanceID))
						{
							if (MTLogging.Level(10))
							{
								MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"SKIPPING (Already Active) REQ {BF.Sub} for {BF.Symbol} {BF.BackfillStartDate}, {bfs.NumActiveBackfills}, {maxConcurrentBF}", null, "STREAMER (" + StreamerID + "): DoBackfill");
							}

							continue;
						}

						DateTime dt = DateTime.MinValue;

						SymbolData symdata = SData.Current.FindSymbolItem(BF.Alias, true);
						if (symdata != null)
						{
							// HIST requests, and any request on the H.EVENTS streamer, start at
							// the explicit start date or else at LastHistBackfillDataDate, a day
							// count; e.g. 3 gives 3 × TicksPerDay ticks, three days after
							// DateTime.MinValue. The range check keeps the ticks inside DateTime,
							// and the derived date is written back to the request.
							if (BF.Sub == StreamerSymbolSubType.BackfillHIST || StreamerID == "H.EVENTS")
							{
								if (BF.BackfillStartDate > DateTime.MinValue)
									dt = BF.BackfillStartDate;

								else
								{
									if (symdata.LastHistBackfillDataDate*TimeSpan.TicksPerDay >= DateTime.MinValue.Ticks && symdata.LastHistBackfillDataDate * TimeSpan.TicksPerDay <= DateTime.MaxValue.Ticks)
									{
										dt = BF.BackfillStartDate = new DateTime(symdata.LastHistBackfillDataDate*TimeSpan.TicksPerDay);
									}
								}
							}

							else if (BF.Sub != StreamerSymbolSubType.MULTI_SYM_TIMEFRAME)
							{
								// Other single-symbol requests start from the last stored bar
								// date, and a MinValue result means a full backfill. Example: last
								// date day 10, request start day 5, first stored date day 7: the
								// second test holds (5 < 10 and 5 < 7), so dt becomes day 5.
								dt = symdata.LastBackfillDataDate;
								// No explicit start while the symbol already has stored bars
								// switches to a full backfill.
								if (BF.BackfillStartDate == DateTime.MinValue && symdata.FirstBackfillDataDate != DateTime.MinValue)
									dt = DateTime.MinValue;

								else if (BF.BackfillStartDate != DateTime.MinValue && BF.BackfillStartDate < dt && BF.BackfillStartDate < symdata.FirstBackfillDataDate)
									dt = BF.BackfillStartDate;

								else if (dt < BF.BackfillStartDate) // DT is not auto, its a set date
									dt = BF.BackfillStartDate;

								// For a dated start, GetOldestDataGap is asked from dt:
								// DateTime.MaxValue means no gap, so the request is marked
								// finished without running; a gap later than dt moves the start
								// forward to it.
								if (dt > DateTime.MinValue)
								{
									// The symbol's own timeframe is preferred over
									// StreamerTimeframe; with neither, the gap check is skipped
									// and dt stays as computed.
									TimeFrame symTimeframe = MTUtil.GetTimeFrame(symdata.TimeFrameID) ?? StreamerTimeframe;

									if (symTimeframe != null)
									{
										var gapDate = symdata.GetOldestDataGap(symTimeframe, dt);
										if (gapDate == DateTime.MaxValue)
										{
											if (MTLogging.Level(10))
											{
												MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"DOBACKFILLS: SKIPPING AUTO BACKFILL for {BF.Symbol}. No Gaps. MinStartDate={dt}", null, StreamerID);
											}

											ActiveBackfillManager.Current.BackfillFinished(BF, InstanceID, true);
											continue;
										}

										if (gapDate > dt)
											dt = gapDate;
									}
								}
								else if (BF.Sub != StreamerSymbolSubType.BackfillHIST)
									dt = BF.BackfillStartDate;
							}

							else
							{
								// Multi-symbol timeframe requests start at the day start of
								// ret[0], the first of the two market days MarketDays returns for
								// the synced current time.
								TimeFrame symTimeframe = MTUtil.GetTimeFrame(symdata.TimeFrameID) ?? StreamerTimeframe;

								if (symTimeframe != null)
								{
									List<DateTime> ret = symTimeframe.MarketDays(MTSettings.UtcNowSynced, 2);
									dt = symTimeframe.GetDayStart(ret[0]);
								}
							}
						}
						else
						{
							// Without stored data, multi-symbol requests use the streamer
							// timeframe the same way and all other requests use the explicit start
							// date.
							if (BF.Sub == StreamerSymbolSubType.MULTI_SYM_TIMEFRAME) {
								TimeFrame symTimeframe = StreamerTimeframe;
								if (symTimeframe != null)
								{
									List<DateTime> ret = symTimeframe.MarketDays(MTSettings.UtcNowSynced, 2);
									dt = symTimeframe.GetDayStart(ret[0]);
								}
							}
							else
								dt = BF.BackfillStartDate;
						}

						if (MTLogging.Level(10))
						{
							MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"Starting REQ {BF.Sub} for {BF.Symbol}, {bfs.NumActiveBackfills}, {maxConcurrentBF}, {(dt == DateTime.MinValue ? "FULL" : "AUTO " + dt)} ORIGBFStartDate={BF.BackfillStartDate}", null, $"STREAMER ({StreamerID}): DoBackfill");
						}

						CancellationTokenSource cts = new CancellationTokenSource();

						// The request is recorded as started with its cancellation source before
						// the script runs, so IsBackfillActive sees it for the rest of this loop.
						ActiveBackfillManager.Current.BackfillStarted(BF, InstanceID, cts);

						Task task = bfs.DoBackfills(BF, dt, cts.Token);

						if (task != null)
						{
							// The continuation runs however the task ends, so the request is
							// marked finished whether it succeeded, failed or was cancelled; a
							// null task is marked finished at once.
							task.ContinueWith(ant =>
							{
								ActiveBackfillManager.Current.BackfillFinished(BF, InstanceID);
							}).LogExceptions();
						}
						else
						{
							ActiveBackfillManager.Current.BackfillFinished(BF, InstanceID);
						}

						if (MTLogging.Level(10))
						{
							// This message is written right after the task is started, not when it
							// completes.
							MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"Finished REQ {BF.Sub} for {BF.Symbol}, {bfs.NumActiveBackfills}, {maxConcurrentBF}", null, $"STREAMER ({StreamerID}): DoBackfill");
						}
					}
					else
					{
						// GetSubSymbolCount reported a queued request, so a null here ends the
						// loop.
						if (MTLogging.Level(10))
							MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"STREAMER.DoBackfills: NO SYMBOL FOUND!!! should not happen since count was > 0", null, StreamerID);

						return;
					}

				
				}
			}
		}

			

	}
}
